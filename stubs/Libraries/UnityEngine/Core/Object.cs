// Stand-in for UnityEngine.Object: names, destroyed-means-null identity, Destroy and Instantiate (the engine is not here).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
	public class Object
	{
		string objName = "";
		internal bool destroyed, destroyQueued;

		public string name {
			get { return this is Component c ? c.gameObject?.objName : objName; }
			set { if (this is Component c) c.gameObject.objName = value; else objName = value; }
		}

		internal static bool Alive(Object o) => (object)o != null && !o.destroyed;

		public static bool operator ==(Object a, Object b)
		{
			if ((object)a == null) return !Alive(b);
			if ((object)b == null) return !Alive(a);
			return ReferenceEquals(a, b);
		}
		public static bool operator !=(Object a, Object b) => !(a == b);
		public static implicit operator bool(Object o) => Alive(o);
		public override bool Equals(object o) => (o == null || o is Object) && this == (Object)o;
		public override int GetHashCode() => base.GetHashCode();
		public override string ToString() => name + " (" + GetType().FullName + ")";

		// Destroy takes effect at the end of the frame (or after t seconds of scaled time).
		public static void Destroy(Object obj) => Destroy(obj, 0f);
		public static void Destroy(Object obj, float t)
		{
			if (!Alive(obj) || obj.destroyQueued) return;
			if (t <= 0) obj.destroyQueued = true;
			EngineHost.QueueDestroy(obj, Time.time + t);
		}
		public static void DestroyImmediate(Object obj)
		{
			if (Alive(obj)) EngineHost.DestroyNow(obj);
		}

		public static T Instantiate<T>(T original) where T : Object => (T)Instantiate((Object)original);

		// Clones a GameObject hierarchy (or the hierarchy of a component) with all components: fields are copied
		// shallowly, references into the cloned hierarchy point at the clones, lists/arrays are copied.
		// Awake/OnEnable of the clones run once the whole hierarchy exists.
		public static Object Instantiate(Object original)
		{
			if (!Alive(original)) throw new ArgumentException("The Object you want to instantiate is null.");
			GameObject src = original as GameObject ?? (original as Component)?.gameObject;
			if (src == null) {
				Object o = (Object)original.MemberwiseClone();
				o.objName = original.objName + "(Clone)";
				o.destroyQueued = false;
				return o;
			}
			var map = new Dictionary<Object, Object>(ReferenceEqualityComparer.Instance);
			EngineHost.BeginBatch();
			try {
				GameObject copy = CloneTree(src, null, map);
				copy.objName = src.objName + "(Clone)";
				foreach (Object o in map.Values) if (o is Component c && !(o is Transform)) Remap(c, map);
				return map[original];
			} finally {
				EngineHost.EndBatch();
			}
		}

		static GameObject CloneTree(GameObject src, Transform parent, Dictionary<Object, Object> map)
		{
			var go = new GameObject(src.objName) { layer = src.layer, tag = src.tag, activeSelfFlag = src.activeSelfFlag || src.asset, placeholder = src.placeholder };
			map[src] = go;
			map[src.transform] = go.transform;
			go.transform.CopyLocal(src.transform);
			if (parent != null) go.transform.SetParent(parent, false);
			foreach (Component c in src.components) {
				if (c is Transform) continue;
				Component n = c.GetType().Assembly == typeof(Object).Assembly ? (Component)c.MemberwiseClone() : Fresh(c);
				n.destroyQueued = false;
				map[c] = n;
				go.Attach(n);
			}
			foreach (Transform child in src.transform.children.ToArray()) CloneTree(child.gameObject, go.transform, map);
			return go;
		}

		// A game script is made anew, so that what is not serialized has its first value, and given the serialized
		// fields of the original (public or [SerializeField], not [NonSerialized]), as Unity copies a script.
		static Component Fresh(Component c)
		{
			var n = (Component)Placeholder.New(c.GetType());
			for (Type t = c.GetType(); t != null && !IsEngineBase(t); t = t.BaseType)
				foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
					if (!f.IsInitOnly && !f.IsNotSerialized && (f.IsPublic || f.IsDefined(typeof(SerializeField)))) f.SetValue(n, f.GetValue(c));
			return n;
		}

		static void Remap(Component c, Dictionary<Object, Object> map)
		{
			for (Type t = c.GetType(); t != null && !IsEngineBase(t); t = t.BaseType) {
				foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)) {
					object v = f.GetValue(c);
					if (v is Object o) {
						if (map.TryGetValue(o, out Object n)) f.SetValue(c, n);
					} else if (v is Array a) {
						Array na = (Array)a.Clone();
						if (f.FieldType.GetElementType() is Type et && typeof(Object).IsAssignableFrom(et))
							for (int i = 0; i < na.Length; i++) if (na.GetValue(i) is Object e && map.TryGetValue(e, out Object ne)) na.SetValue(ne, i);
						f.SetValue(c, na);
					} else if (v is IList l && v.GetType().IsGenericType && v.GetType().GetGenericTypeDefinition() == typeof(List<>)) {
						IList nl = (IList)Activator.CreateInstance(v.GetType(), v);
						for (int i = 0; i < nl.Count; i++) if (nl[i] is Object e && map.TryGetValue(e, out Object ne)) nl[i] = ne;
						f.SetValue(c, nl);
					}
				}
			}
		}

		static bool IsEngineBase(Type t) => t == typeof(MonoBehaviour) || t == typeof(Behaviour) || t == typeof(Component) || t == typeof(Object);
	}
}
