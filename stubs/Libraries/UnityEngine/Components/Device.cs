// Stand-in for UnityEngine's device classes (Screen, SystemInfo, Handheld): a fixed 1280x720 landscape screen; facts from this machine.
using System;

namespace UnityEngine
{
	public enum ScreenOrientation { Unknown = 0, Portrait = 1, PortraitUpsideDown = 2, LandscapeLeft = 3, LandscapeRight = 4, AutoRotation = 5 }

	public static class Screen
	{
		static ScreenOrientation current = ScreenOrientation.LandscapeLeft;
		static bool Portrait => current == ScreenOrientation.Portrait || current == ScreenOrientation.PortraitUpsideDown;
		public static int width => Portrait ? 720 : 1280;
		public static int height => Portrait ? 1280 : 720;
		public static bool fullScreen { get; set; } = true;
		// AutoRotation lets the device choose; this device stays as it is.
		public static ScreenOrientation orientation {
			get { return current; }
			set { if (value != ScreenOrientation.AutoRotation && value != ScreenOrientation.Unknown) current = value; }
		}
	}

	public static class SystemInfo
	{
		public static string deviceModel => Environment.MachineName;
		public static int systemMemorySize => (int)(GC.GetGCMemoryInfo().TotalAvailableMemoryBytes / (1024 * 1024));
	}

	public enum FullScreenMovieControlMode { Full = 0, Minimal = 1, CancelOnInput = 2, Hidden = 3 }
	public enum FullScreenMovieScalingMode { None = 0, AspectFit = 1, AspectFill = 2, Fill = 3 }

	public static class Handheld
	{
		public static bool PlayFullScreenMovie(string path, Color bgColor, FullScreenMovieControlMode controlMode, FullScreenMovieScalingMode scalingMode)
		{
			Debug.Log("Handheld.PlayFullScreenMovie(" + path + ", " + controlMode + ", " + scalingMode + "): no movie player here");
			// Returns true at once without showing anything. In Unity, this call pauses the player
			// until the movie has finished.
			return true;
		}
	}
}
