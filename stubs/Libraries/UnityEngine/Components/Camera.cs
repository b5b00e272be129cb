// Stand-in for UnityEngine.Camera: keeps its settings and does the screen/world maths; draws nothing.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
	public class Camera : Behaviour
	{
		public bool orthographic;
		public float orthographicSize = 5f;
		public float fieldOfView = 60f;
		public float nearClipPlane = 0.3f;
		public float depth;
		public int cullingMask = -1;
		public Rect rect = new Rect(0, 0, 1, 1);

		// Cameras of live, active objects, enabled, by depth.
		public static Camera[] allCameras {
			get {
				var list = new List<Camera>();
				foreach (GameObject go in EngineHost.objects.ToArray())
					if (go != null && go.activeInHierarchy) list.AddRange(Array.FindAll(go.GetComponents<Camera>(), c => c != null && c.enabled));
				return list.OrderBy(c => c.depth).ToArray();
			}
		}
		public static Camera main => Array.Find(allCameras, c => c.gameObject.tag == "MainCamera");

		public Rect pixelRect => new Rect(rect.x * Screen.width, rect.y * Screen.height, rect.width * Screen.width, rect.height * Screen.height);
		/// <summary>
		/// Read-only here and always derived from the pixel rect. In Unity, aspect can also be set,
		/// which overrides this ratio until ResetAspect is called.
		/// </summary>
		public float aspect => pixelRect.width / pixelRect.height;
		float HalfHeightAt(float z) => orthographic ? orthographicSize : z * (float)Math.Tan(fieldOfView * Mathf.Deg2Rad / 2f);

		public Vector3 ScreenToWorldPoint(Vector3 p)
		{
			Rect px = pixelRect;
			float nx = (p.x - px.x) / px.width * 2f - 1f, ny = (p.y - px.y) / px.height * 2f - 1f, h = HalfHeightAt(p.z);
			return transform.position + transform.rotation * new Vector3(nx * h * aspect, ny * h, p.z);
		}
		public Vector3 WorldToScreenPoint(Vector3 w)
		{
			Vector3 l = Quaternion.Inverse(transform.rotation) * (w - transform.position);
			Rect px = pixelRect;
			float h = HalfHeightAt(l.z);
			if (h == 0f) return new Vector3(px.x + px.width / 2f, px.y + px.height / 2f, l.z);
			return new Vector3(px.x + (l.x / (h * aspect) + 1f) / 2f * px.width, px.y + (l.y / h + 1f) / 2f * px.height, l.z);
		}
		public Ray ScreenPointToRay(Vector3 p)
		{
			Vector3 o = ScreenToWorldPoint(new Vector3(p.x, p.y, nearClipPlane));
			return new Ray(o, orthographic ? transform.rotation * Vector3.forward : o - transform.position);
		}
	}
}
