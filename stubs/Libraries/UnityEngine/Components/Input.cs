// Stand-in for UnityEngine.Input: no input device is attached; only the Player's tap touches the screen, with one finger while the tapped handler runs.
using System;

namespace UnityEngine
{
	public enum TouchPhase { Began, Moved, Stationary, Ended, Canceled }

	public struct Touch
	{
		public Vector2 position { get; set; }
		public TouchPhase phase { get; set; }
	}

	// KeyCode.Escape is also the Android back key.
	public enum KeyCode { None = 0, Escape = 27, F1 = 282, F2 = 283, F3 = 284, F4 = 285, F5 = 286 }

	public static class Input
	{
		// Set by the Player while a tap runs: the screen point its finger touches (null: no finger).
		public static Vector2? finger;
		public static int touchCount => finger == null ? 0 : 1;
		public static Touch[] touches => finger == null ? new Touch[0] : new[] { new Touch { position = finger.Value, phase = TouchPhase.Began } };
		public static Vector3 mousePosition => Vector3.zero;
		public static bool GetMouseButton(int button) => false;
		public static bool GetMouseButtonDown(int button) => false;
		public static bool GetKeyDown(KeyCode key) => false;
	}
}
