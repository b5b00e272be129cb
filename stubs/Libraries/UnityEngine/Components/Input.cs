// Stand-in for UnityEngine.Input: no input device is attached, so nothing is ever pressed or touched.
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
		static readonly Touch[] none = new Touch[0];
		public static int touchCount => none.Length;
		public static Touch[] touches => (Touch[])none.Clone();
		public static Vector3 mousePosition => Vector3.zero;
		public static bool GetMouseButton(int button) => false;
		public static bool GetMouseButtonDown(int button) => false;
		public static bool GetKeyDown(KeyCode key) => false;
	}
}
