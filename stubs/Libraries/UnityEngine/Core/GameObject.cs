// Stand-in for UnityEngine.GameObject: components, active flags, Find, scene membership (the engine is not here).
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	/// <summary>
	/// Keeps each object's components in a list and registers every new object and MonoBehaviour
	/// with EngineHost. SetActive tells EngineHost only when activeInHierarchy actually changes,
	/// and Attach activates a behaviour at once if its object is already active in the hierarchy.
	/// Lookups walk the object's own components first and then its children in order. When a lookup
	/// finds nothing on a placeholder object, Placeholder.Answer supplies a blank component
	/// instead.
	/// </summary>
	public sealed class GameObject : Object
	{
		internal readonly List<Component> components = new List<Component>();
		internal bool activeSelfFlag = true;
		internal SceneData ownScene;	// meaningful for root objects only
		internal bool placeholder, asset;	// a blank object of a scene or prefab that is not here (see Placeholder)
		public int layer;
		public string tag = "Untagged";
		public Transform transform { get; }
		public GameObject gameObject => this;

		public GameObject() : this("New Game Object") { }
		public GameObject(string name)
		{
			this.name = name;
			transform = new Transform();
			Attach(transform);
			ownScene = SceneData.ForNewObject();
			EngineHost.objects.Add(this);
		}

		internal SceneData scene => transform.root.gameObject.ownScene;
		public bool activeSelf => activeSelfFlag;
		public bool activeInHierarchy {
			get {
				for (Transform t = transform; t != null; t = t.parentT) if (!t.gameObject.activeSelfFlag) return false;
				return true;
			}
		}

		public void SetActive(bool value)
		{
			if (activeSelfFlag == value) return;
			bool was = activeInHierarchy;
			activeSelfFlag = value;
			if (was != activeInHierarchy) EngineHost.ActiveChanged(this, !was);
		}

		internal void Attach(Component c)
		{
			c.gameObject = this;
			c.ResetEngineState();
			components.Add(c);
			if (c is MonoBehaviour mb) {
				EngineHost.behaviours.Add(mb);
				if (activeInHierarchy) EngineHost.Activate(mb);
			}
		}

		public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));
		public Component AddComponent(Type type)
		{
			if (type == typeof(Transform)) return transform;
			var c = (Component)Activator.CreateInstance(type, true);
			Attach(c);
			return c;
		}

		// A placeholder gives a blank component of the asked class on first ask.
		public T GetComponent<T>()
		{
			foreach (Component c in components) if (c is T t) return t;
			return placeholder && Placeholder.Answer(this, typeof(T)) is T blank ? blank : default;
		}
		public T[] GetComponents<T>() { var l = new List<T>(); foreach (Component c in components) if (c is T t) l.Add(t); return l.ToArray(); }

		public T GetComponentInChildren<T>() => GetComponentInChildren<T>(false);
		public T GetComponentInChildren<T>(bool includeInactive)
		{
			if (!includeInactive && !activeInHierarchy) return default;
			foreach (Component c in components) if (c is T own) return own;
			foreach (Transform ch in transform.children) {
				T r = ch.gameObject.GetComponentInChildren<T>(includeInactive);
				if (r != null) return r;
			}
			return placeholder && Placeholder.Answer(this, typeof(T)) is T blank ? blank : default;
		}
		public T[] GetComponentsInChildren<T>() => GetComponentsInChildren<T>(false);
		public T[] GetComponentsInChildren<T>(bool includeInactive)
		{
			var l = new List<T>();
			Collect(this, l, includeInactive);
			return l.ToArray();
		}
		static void Collect<T>(GameObject go, List<T> l, bool includeInactive)
		{
			if (!includeInactive && !go.activeInHierarchy) return;
			foreach (Component c in go.components) if (c is T t) l.Add(t);
			foreach (Transform ch in go.transform.children) Collect(ch.gameObject, l, includeInactive);
		}

		// Calls the named method on every MonoBehaviour of this object (reflection; errors are logged).
		public void SendMessage(string methodName, object value)
		{
			foreach (Component c in components.ToArray())
				if (c is MonoBehaviour mb && Alive(mb)) EngineHost.CallByName(mb, methodName, value);
		}

		// Finds an active object by name; a name with '/' is a path from a root object.
		public static GameObject Find(string name)
		{
			string first = name, rest = null;
			int slash = name.TrimStart('/').IndexOf('/');
			if (slash >= 0) { string n = name.TrimStart('/'); first = n.Substring(0, slash); rest = n.Substring(slash + 1); }
			foreach (GameObject go in EngineHost.objects.ToArray()) {
				if (!Alive(go) || go.name != first || !go.activeInHierarchy) continue;
				if (rest == null) return go;
				Transform t = go.transform.Find(rest);
				if (t != null && t.gameObject.activeInHierarchy) return t.gameObject;
			}
			return null;
		}
	}
}
