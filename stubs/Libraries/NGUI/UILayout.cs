// Stand-in for NGUI's layout helpers (NGUITools, UITable, UIScrollView, UICenterOnChild); positions only, nothing is drawn.
using System.Collections.Generic;
using UnityEngine;

public static class NGUITools
{
	public static GameObject AddChild(GameObject parent)
	{
		return Attach(parent, new GameObject("GameObject"));
	}

	// Instantiates the prefab under the parent with a reset local transform and the parent's layer.
	public static GameObject AddChild(GameObject parent, GameObject prefab)
	{
		return Attach(parent, (GameObject)Object.Instantiate(prefab));
	}

	static GameObject Attach(GameObject parent, GameObject go)
	{
		if (parent != null) {
			Transform t = go.transform;
			t.parent = parent.transform;
			t.localPosition = Vector3.zero;
			t.localRotation = Quaternion.identity;
			t.localScale = Vector3.one;
			go.layer = parent.layer;
		}
		return go;
	}

	public static T FindInParents<T>(GameObject go) where T : Component
	{
		for (Transform t = go != null ? go.transform : null; t != null; t = t.parent) {
			T c = t.GetComponent<T>();
			if (c != null) return c;
		}
		return null;
	}

	// Position of t in root's local space (translations only: NGUI layouts here are unrotated, unscaled).
	internal static Vector3 LocalIn(Transform root, Transform t)
	{
		Vector3 p = Vector3.zero;
		for (; t != null && t != root; t = t.parent) p += t.localPosition;
		return p;
	}

	// Bounds of the active widgets under t, in t's local space; false when there are none.
	internal static bool WidgetBounds(Transform t, out Vector2 min, out Vector2 max)
	{
		min = new Vector2(float.MaxValue, float.MaxValue);
		max = new Vector2(float.MinValue, float.MinValue);
		bool any = false;
		foreach (UIWidget w in t.GetComponentsInChildren<UIWidget>()) {
			if (!w.enabled) continue;
			Vector3 c = LocalIn(t, w.transform);
			min = new Vector2(Mathf.Min(min.x, c.x - w.width * 0.5f), Mathf.Min(min.y, c.y - w.height * 0.5f));
			max = new Vector2(Mathf.Max(max.x, c.x + w.width * 0.5f), Mathf.Max(max.y, c.y + w.height * 0.5f));
			any = true;
		}
		return any;
	}
}

public class UITable : MonoBehaviour
{
	public delegate void OnReposition();
	public enum Sorting { None, Alphabetic }
	// Size given to a child that holds no widget.
	public static readonly Vector2 DefaultCell = new Vector2(100f, 100f);

	public int columns;
	public Sorting sorting = Sorting.None;
	public bool hideInactive = true;
	public Vector2 padding = Vector2.zero;
	public bool repositionNow;
	public OnReposition onReposition;

	protected void Start() { Reposition(); }

	protected void LateUpdate()
	{
		if (!repositionNow) return;
		repositionNow = false;
		Reposition();
	}

	public List<Transform> GetChildList()
	{
		List<Transform> list = new List<Transform>();
		foreach (Transform t in transform) {
			if (!hideInactive || t.gameObject.activeSelf) list.Add(t);
		}
		if (sorting == Sorting.Alphabetic) list.Sort((a, b) => string.CompareOrdinal(a.name, b.name));
		return list;
	}

	// Lays the children out left to right, top to bottom, `columns` per row (0: one row),
	// each column as wide and each row as tall as its largest child.
	public void Reposition()
	{
		List<Transform> list = GetChildList();
		int cols = columns > 0 ? columns : Mathf.Max(list.Count, 1);
		int rows = (list.Count + cols - 1) / cols;
		Vector2[] mins = new Vector2[list.Count], maxs = new Vector2[list.Count];
		float[] colW = new float[cols], rowH = new float[Mathf.Max(rows, 1)];
		for (int i = 0; i < list.Count; i++) {
			if (!NGUITools.WidgetBounds(list[i], out mins[i], out maxs[i])) {
				mins[i] = DefaultCell * -0.5f;
				maxs[i] = DefaultCell * 0.5f;
			}
			colW[i % cols] = Mathf.Max(colW[i % cols], maxs[i].x - mins[i].x);
			rowH[i / cols] = Mathf.Max(rowH[i / cols], maxs[i].y - mins[i].y);
		}
		for (int i = 0; i < list.Count; i++) {
			int c = i % cols, r = i / cols;
			float x = padding.x * (2 * c + 1), y = padding.y * (2 * r + 1);
			for (int k = 0; k < c; k++) x += colW[k];
			for (int k = 0; k < r; k++) y += rowH[k];
			Vector3 p = list[i].localPosition;
			list[i].localPosition = new Vector3(x - mins[i].x, -y - maxs[i].y, p.z);
		}
		if (onReposition != null) onReposition();
	}
}

public class UIScrollView : MonoBehaviour
{
	public UIScrollBar horizontalScrollBar, verticalScrollBar;
	[HideInInspector] public UICenterOnChild centerOnChild;	// set by the UICenterOnChild below it
	Vector3 mStart;
	bool mInit;

	public UIPanel panel { get { return GetComponent<UIPanel>(); } }

	void Init()
	{
		if (mInit) return;
		mInit = true;
		mStart = transform.localPosition;
	}

	protected void Awake() { Init(); }

	// Moves the content by rel; the panel's clip area moves the other way, so the view stays on screen.
	public void MoveRelative(Vector3 rel)
	{
		Init();
		transform.localPosition += rel;
		UIPanel p = panel;
		if (p != null) p.clipOffset -= new Vector2(rel.x, rel.y);
	}

	// The view and the content, in this transform's space; false when the panel does not clip.
	bool Measure(out Vector4 view, out Vector2 min, out Vector2 max)
	{
		UIPanel p = panel;
		view = p != null ? p.finalClipRegion : Vector4.zero;
		if (!NGUITools.WidgetBounds(transform, out min, out max)) return false;
		return view.z > 0f || view.w > 0f;
	}

	public void ResetPosition()
	{
		Init();
		MoveRelative(mStart - transform.localPosition);
		UpdateScrollbars();
	}

	// 0..1 per axis: 0 shows the content's left/top edge, 1 its right/bottom edge.
	public void SetDragAmount(float x, float y, bool updateScrollbars)
	{
		Vector4 v; Vector2 min, max;
		if (!Measure(out v, out min, out max)) return;
		Vector3 rel = Vector3.zero;
		if (max.x - min.x > v.z) rel.x = (v.x - v.z * 0.5f) - (min.x + Mathf.Clamp01(x) * (max.x - min.x - v.z));
		if (max.y - min.y > v.w) rel.y = (v.y + v.w * 0.5f) - (max.y - Mathf.Clamp01(y) * (max.y - min.y - v.w));
		MoveRelative(rel);
		if (updateScrollbars) UpdateScrollbars();
	}

	// Follows the scroll bars.
	public void UpdatePosition()
	{
		float x = horizontalScrollBar != null ? horizontalScrollBar.value : 0f;
		float y = verticalScrollBar != null ? verticalScrollBar.value : 0f;
		SetDragAmount(x, y, false);
	}

	public void UpdateScrollbars()
	{
		Vector4 v; Vector2 min, max;
		if (!Measure(out v, out min, out max)) return;
		Bar(horizontalScrollBar, max.x - min.x, v.z, (v.x - v.z * 0.5f) - min.x);
		Bar(verticalScrollBar, max.y - min.y, v.w, max.y - (v.y + v.w * 0.5f));
	}

	static void Bar(UIScrollBar bar, float content, float view, float scrolled)
	{
		if (bar == null) return;
		bool fits = content <= view || view <= 0f;
		bar.barSize = fits ? 1f : view / content;
		bar.value = fits ? 0f : scrolled / (content - view);
	}
}

public class UICenterOnChild : MonoBehaviour
{
	public delegate void OnCenterCallback(GameObject centeredObject);
	public OnCenterCallback onCenter;
	public GameObject centeredObject { get; private set; }

	UIScrollView scrollView { get { return NGUITools.FindInParents<UIScrollView>(gameObject); } }

	protected void OnEnable()
	{
		UIScrollView sv = scrollView;
		if (sv != null) sv.centerOnChild = this;
	}

	// Moves the scroll view at once so that the target sits in the middle of the panel's view.
	public void CenterOn(Transform target)
	{
		UIScrollView sv = scrollView;
		if (sv == null || target == null) return;
		UIPanel p = sv.panel;
		Vector4 v = p != null ? p.finalClipRegion : Vector4.zero;
		Vector3 pos = NGUITools.LocalIn(sv.transform, target);
		sv.MoveRelative(new Vector3(v.x - pos.x, v.y - pos.y, 0f));
		sv.UpdateScrollbars();
		centeredObject = target.gameObject;
		if (onCenter != null) onCenter(centeredObject);
	}
}
