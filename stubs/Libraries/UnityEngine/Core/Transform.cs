// Stand-in for UnityEngine.Transform: hierarchy, child order, Find by name/path, local and world placement (the engine is not here).
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
	public class Transform : Component, IEnumerable
	{
		internal Transform parentT;
		internal readonly List<Transform> children = new List<Transform>();
		Vector3 lp = Vector3.zero, ls = Vector3.one;
		Quaternion lr = Quaternion.identity;

		internal Transform() { }

		public Vector3 localPosition { get { return lp; } set { lp = value; } }
		public Quaternion localRotation { get { return lr; } set { lr = value; } }
		public Vector3 localScale { get { return ls; } set { ls = value; } }

		public Vector3 position {
			get { return parentT == null ? lp : parentT.TransformPoint(lp); }
			set { lp = parentT == null ? value : parentT.InverseTransformPoint(value); }
		}
		public Quaternion rotation {
			get { return parentT == null ? lr : parentT.rotation * lr; }
			set { lr = parentT == null ? value : Quaternion.Inverse(parentT.rotation) * value; }
		}
		/// <summary>
		/// This multiplies the scales axis by axis and ignores rotation, unlike Unity, which reads
		/// the scale from the world matrix, so the two differ for a rotated child under an unevenly
		/// scaled parent.
		/// </summary>
		public Vector3 lossyScale => parentT == null ? ls : Vector3.Scale(parentT.lossyScale, ls);

		public Vector3 TransformPoint(Vector3 p)
		{
			Vector3 w = lr * Vector3.Scale(ls, p) + lp;
			return parentT == null ? w : parentT.TransformPoint(w);
		}
		public Vector3 InverseTransformPoint(Vector3 p)
		{
			if (parentT != null) p = parentT.InverseTransformPoint(p);
			return Div(Quaternion.Inverse(lr) * (p - lp), ls);
		}
		static Vector3 Div(Vector3 a, Vector3 b) => new Vector3(b.x == 0 ? 0 : a.x / b.x, b.y == 0 ? 0 : a.y / b.y, b.z == 0 ? 0 : a.z / b.z);

		internal void CopyLocal(Transform t) { lp = t.lp; lr = t.lr; ls = t.ls; }

		public Transform parent { get { return parentT; } set { SetParent(value, true); } }
		public void SetParent(Transform p) => SetParent(p, true);
		public void SetParent(Transform p, bool worldPositionStays)
		{
			if ((object)p != null && p.destroyed) p = null;
			if (p == parentT) return;
			for (Transform t = p; t != null; t = t.parentT)
				if (t == this) { Debug.LogError("Cannot make a transform a child of itself or of its own child: " + name); return; }
			Vector3 wp = position, ws = lossyScale;
			Quaternion wr = rotation;
			GameObject go = gameObject;
			bool wasActive = go.activeInHierarchy;
			SceneData oldScene = go.scene;
			if (parentT != null) parentT.children.Remove(this);
			parentT = p;
			if (p != null) p.children.Add(this); else go.ownScene = oldScene;
			if (worldPositionStays) {
				position = wp;
				rotation = wr;
				ls = p == null ? ws : Div(ws, p.lossyScale);
			}
			if (wasActive != go.activeInHierarchy) EngineHost.ActiveChanged(go, !wasActive);
		}

		public Transform root { get { Transform t = this; while (t.parentT != null) t = t.parentT; return t; } }
		public bool IsChildOf(Transform p) { for (Transform t = this; t != null; t = t.parentT) if (t == p) return true; return false; }

		// Direct child by name, or a path "a/b/c" through direct children; inactive children count.
		// Below a placeholder a missing child is a blank placeholder of that name.
		public Transform Find(string n)
		{
			Transform cur = this;
			foreach (string part in n.Split('/')) {
				Transform next = null;
				foreach (Transform c in cur.children) if (c.gameObject.name == part) { next = c; break; }
				if (next == null && cur.gameObject.placeholder) next = Placeholder.Make(part, cur).transform;
				if (next == null) return null;
				cur = next;
			}
			return cur;
		}
		public Transform FindChild(string n) => Find(n);

		public IEnumerator GetEnumerator() => children.ToArray().GetEnumerator();
	}
}
