// Stand-in for what Unity's deserializer gives a scene or prefab that is not here: blank placeholder objects, serialized fields filled before Awake.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
	public static class Placeholder
	{
		// Set by the start: "Class.field" -> the classes of the placeholders a positional list holds (null entry: none),
		// or for a GameObject field the scripts its placeholder carries ("prefab" first: a prefab, not in the scene;
		// "!Class": a scene object saved inactive).
		public static Func<string, string[]> Lists;
		// Set by the start: "Class.field" -> the other components the object of that field carries in the scene.
		public static Func<string, string[]> Components;
		// Set by the start: "Class.field" -> the name of that field's object, where the code finds it by name.
		public static Func<string, string> Names;
		// Set by the start: "Class.field" -> "Outer.field": the same object as that field of a component being filled above.
		public static Func<string, string> Same;
		// Set by the start: "Class.field" (a list's entry: "Class.field[i]") -> what the scene saved on that field's object.
		public static Func<string, string[]> Saved;
		// Set by the start: the game's classes that only its code adds to objects it builds, which no scene or prefab carries.
		public static string[] Built = new string[0];

		const BindingFlags Fields = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;

		// A blank object that answers lookups (GetComponent, Find) with blank placeholders.
		public static GameObject Make(string name, Transform parent = null)
		{
			var go = new GameObject(name) { placeholder = true };
			if (parent != null) go.transform.SetParent(parent, false);
			return go;
		}

		// A placeholder's answer to GetComponent: a blank of the asked class, none of a class no saved object carries.
		internal static Component Answer(GameObject go, Type type) => Array.IndexOf(Built, type.Name) < 0 ? Add(go, type) : null;

		// Puts a component in place as a scene would: its serialized fields are filled before its Awake.
		public static Component Add(GameObject go, Type type) => Add(go, type, new Dictionary<Type, Component>());

		// chain: the components being filled above this one; a reference to one of their classes points back at it.
		static Component Add(GameObject go, Type type, Dictionary<Type, Component> chain)
		{
			if (type.IsAbstract || !typeof(Component).IsAssignableFrom(type)) return null;
			if (type == typeof(Transform)) return go.transform;
			EngineHost.BeginBatch();
			try {
				var c = (Component)New(type);
				c.gameObject = go;
				chain = new Dictionary<Type, Component>(chain) { [type] = c };
				go.Attach(c);	// before its fields' objects, so that it starts before them as a scene's script does
				Fill(c, go, chain);
				return c;
			} finally {
				EngineHost.EndBatch();
			}
		}

		// As the engine makes a script: with its parameterless constructor, else the one with fewest parameters, given defaults.
		internal static object New(Type t)
		{
			ConstructorInfo[] ctors = t.GetConstructors(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
			ConstructorInfo ctor = ctors.OrderBy(x => x.GetParameters().Length).First();
			return ctor.Invoke(ctor.GetParameters().Select(p => p.ParameterType.IsValueType ? Activator.CreateInstance(p.ParameterType) : null).ToArray());
		}

		static void Fill(object o, GameObject go, Dictionary<Type, Component> chain)
		{
			var lists = new List<(FieldInfo f, Type et, string[] classes)>();	// filled last, so that "@field" finds its object
			var saved = new List<(string key, object v)>();	// restored after the lists, so that "parent=list[i]" finds its object
			for (Type t = o.GetType(); t != null && t != typeof(MonoBehaviour) && t != typeof(Behaviour) && t != typeof(Component) && t != typeof(object); t = t.BaseType) {
				foreach (FieldInfo f in t.GetFields(Fields)) {
					if (f.IsInitOnly || f.IsLiteral || f.IsNotSerialized || !(f.IsPublic || f.IsDefined(typeof(SerializeField)))) continue;
					if (f.Name.Contains("<")) continue;	// compiler-made backing fields are not serialized
					bool hidden = f.IsDefined(typeof(HideInInspector));
					object v = f.GetValue(o);
					Type ft = f.FieldType;
					string[] list = Lists?.Invoke(t.Name + "." + f.Name);
					if (list != null && ElementType(ft) is Type et) {
						lists.Add((f, et, list));
					} else if (list != null && ft == typeof(GameObject) && v == null) {
						// A scene object the code shows ("!Class": saved inactive), or ("prefab" first) a prefab it instantiates:
						// it carries the scripts named.
						bool prefab = list.Length > 0 && list[0] == "prefab";
						GameObject carrier = prefab ? Make(list.Length > 1 ? list[1] : f.Name) : Make(f.Name, go.transform);	// a prefab is named after its script
						if (list.Length > 0 && list[0].StartsWith("!")) carrier.activeSelfFlag = false;
						if (prefab) {
							carrier.activeSelfFlag = false;	// an asset, not in any scene; its instances are active
							carrier.asset = true;
							carrier.ownScene = null;
						}
						foreach (string c in list) if (c.TrimStart('!') != "" && Find(c.TrimStart('!')) is Type ct) Add(carrier, ct, chain);
						f.SetValue(o, carrier);
						saved.Add((t.Name + "." + f.Name, carrier));
					} else if (list != null && list.Length == 0) {
						continue;	// None in the scene: the code makes its own
					} else if (v != null) {
						continue;
					} else if (ft == typeof(string)) {
						f.SetValue(o, "");
					} else if (ft.IsArray) {
						f.SetValue(o, Array.CreateInstance(ft.GetElementType(), 0));
					} else if (ft.IsGenericType && ft.GetGenericTypeDefinition() == typeof(List<>)) {
						f.SetValue(o, Activator.CreateInstance(ft));
					} else if (hidden) {
						continue;	// nobody could assign it in the editor: it stays as code left it
					} else if (typeof(Object).IsAssignableFrom(ft)) {
						string key = t.Name + "." + f.Name;
						object r = Same?.Invoke(key) is string same ? Outer(same, chain) : Reference(ft, Names?.Invoke(key) ?? f.Name, go, chain);
						f.SetValue(o, r);
						GameObject held = r as GameObject ?? (r as Component)?.gameObject;
						foreach (string c in Components?.Invoke(t.Name + "." + f.Name) ?? new string[0]) Add(held, Find(c), chain);
						saved.Add((key, r));
					} else if (ft.IsClass && ft.IsSerializable && !typeof(Delegate).IsAssignableFrom(ft) && ft.GetConstructor(Type.EmptyTypes) != null && !chain.ContainsKey(ft)) {
						object n = Activator.CreateInstance(ft);
						Fill(n, go, new Dictionary<Type, Component>(chain) { [ft] = null });
						f.SetValue(o, n);
					}
				}
			}
			foreach ((FieldInfo f, Type et, string[] classes) in lists) f.SetValue(o, Positional(o, f.FieldType, et, f.DeclaringType.Name, f.Name, classes, go, chain));
			foreach ((string key, object v) in saved) Restore(o, key, v);
		}

		static Type ElementType(Type t) => t.IsArray ? t.GetElementType() : t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>) ? t.GetGenericArguments()[0] : null;

		static object Positional(object o, Type ft, Type et, string owner, string field, string[] classes, GameObject go, Dictionary<Type, Component> chain)
		{
			IList l = ft.IsArray ? Array.CreateInstance(et, classes.Length) : (IList)Activator.CreateInstance(ft);
			for (int i = 0; i < classes.Length; i++) {
				// "!entry": the object is saved inactive in the scene.
				bool inactive = classes[i] != null && classes[i].StartsWith("!");
				string entry = inactive ? classes[i].Substring(1) : classes[i];
				if (!typeof(Object).IsAssignableFrom(et)) {
					// a list of a plain class: its entries, filled as a field of that class is
					object n = Activator.CreateInstance(et, true);
					Fill(n, go, chain);
					if (ft.IsArray) l[i] = n; else l.Add(n);
					continue;
				}
				if (entry != null && entry.StartsWith("@")) {
					// "@field": the object another serialized field of the same component holds (of a list, its entry at this position).
					object v = o.GetType().GetField(entry.Substring(1), BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic).GetValue(o);
					if (v is IList vl) v = vl[i];
					GameObject held = v as GameObject ?? (v as Component)?.gameObject;
					if (inactive) held.activeSelfFlag = false;
					object e0 = et == typeof(GameObject) ? held : et == typeof(Transform) ? held.transform : held.GetComponents<Component>().FirstOrDefault(et.IsInstanceOfType) ?? Add(held, et, chain);
					if (ft.IsArray) l[i] = e0; else l.Add(e0);
					continue;
				}
				// "Name:Class" names the placeholder; "Class" alone names it after its class.
				string[] nc = entry?.Split(':');
				GameObject child = Make(nc == null ? field + i : nc[0], go.transform);
				if (inactive) child.activeSelfFlag = false;
				Type ct = nc == null ? null : Find(nc[nc.Length - 1]);
				Component c = ct != null ? Add(child, ct, chain) : null;
				object e = et == typeof(GameObject) ? child : et == typeof(Transform) ? child.transform : c ?? (object)Add(child, et, chain);
				Restore(o, owner + "." + field + "[" + i + "]", e);
				if (ft.IsArray) l[i] = e; else l.Add(e);
			}
			return l;
		}

		// A field the outer component declares after the one being filled is filled now, as it will hold the same object.
		static object Outer(string key, Dictionary<Type, Component> chain)
		{
			int dot = key.LastIndexOf('.');
			Component outer = chain.Values.First(c => c != null && c.GetType().Name == key.Substring(0, dot));
			FieldInfo f = outer.GetType().GetField(key.Substring(dot + 1), BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
			if (f.GetValue(outer) == null) f.SetValue(outer, Reference(f.FieldType, Names?.Invoke(key) ?? f.Name, outer.gameObject, chain));
			return f.GetValue(outer);
		}

		// What the scene saved on a field's object: "parent=field" or "parent=list[i]" (it sits below the object of another
		// field of the component being filled), "position=x,y,z" (its local position), "member=value" (a property or field of the field's component, or of the
		// first component on its object that has it; an event list field calls the named method of the component being filled).
		static void Restore(object o, string key, object v)
		{
			GameObject held = v as GameObject ?? (v as Component)?.gameObject;
			foreach (string s in (held == null ? null : Saved?.Invoke(key)) ?? new string[0]) {
				string name = s.Substring(0, s.IndexOf('=')), value = s.Substring(s.IndexOf('=') + 1);
				if (name == "parent") {
					string[] at = value.TrimEnd(']').Split('[');
					object p = o.GetType().GetField(at[0], BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic).GetValue(o);
					if (at.Length > 1) p = ((IList)p)[int.Parse(at[1])];
					held.transform.SetParent((p as GameObject)?.transform ?? ((Component)p).transform, false);
				} else if (name == "position") {
					float[] xyz = value.Split(',').Select(x => float.Parse(x, CultureInfo.InvariantCulture)).ToArray();
					held.transform.localPosition = new Vector3(xyz[0], xyz[1], xyz[2]);
				} else {
					object target = v is Component && Member(v.GetType(), name) != null ? v : held.components.First(c => Member(c.GetType(), name) != null);
					MemberInfo m = Member(target.GetType(), name);
					if (m is FieldInfo fi && fi.GetValue(target) is List<EventDelegate> events) events.Add(new EventDelegate((MonoBehaviour)o, value));
					else if (m is FieldInfo sf) sf.SetValue(target, Convert.ChangeType(value, sf.FieldType, CultureInfo.InvariantCulture));
					else ((PropertyInfo)m).SetValue(target, Convert.ChangeType(value, ((PropertyInfo)m).PropertyType, CultureInfo.InvariantCulture));
				}
			}
		}

		static MemberInfo Member(Type t, string name)
		{
			for (; t != null; t = t.BaseType) {
				MemberInfo m = (MemberInfo)t.GetField(name, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
					?? t.GetProperty(name, BindingFlags.Instance | BindingFlags.Public | BindingFlags.DeclaredOnly);
				if (m != null) return m;
			}
			return null;
		}

		static object Reference(Type ft, string field, GameObject go, Dictionary<Type, Component> chain)
		{
			if (ft == typeof(GameObject)) return Make(field, go.transform);
			if (ft == typeof(Transform)) return Make(field, go.transform).transform;
			if (!typeof(Component).IsAssignableFrom(ft)) return Blank(ft, "");
			foreach (Component up in chain.Values) if (ft.IsInstanceOfType(up)) return up;
			// A prefab's part refers to the game's script beside it or on a parent it was instantiated under (a row to its box).
			if (ft.Assembly != typeof(Placeholder).Assembly)
				for (Transform t = go.transform; t != null; t = t.parent)
					foreach (Component c in t.gameObject.components) if (ft.IsInstanceOfType(c)) return c;
			return chain.ContainsKey(ft) || ft.IsAbstract ? null : Add(Make(field, go.transform), ft, chain);
		}

		// A blank asset of the asked type (missing art, sound, skeleton data, text).
		public static Object Blank(Type t, string name)
		{
			Object o;
			if (t == typeof(Texture2D) || t == typeof(Texture)) o = new Texture2D(2, 2);
			else if (t == typeof(Material)) o = new Material((Shader)null);
			else if (t == typeof(TextAsset)) o = new TextAsset(name, new byte[0]);
			else if (!t.IsAbstract && t.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null) != null) o = (Object)Activator.CreateInstance(t, true);
			else return null;
			o.name = name;
			return o;
		}

		// A class of the game or of the stand-ins, by its full name.
		public static Type Find(string name)
		{
			foreach (Assembly a in System.Runtime.Loader.AssemblyLoadContext.GetLoadContext(typeof(Placeholder).Assembly).Assemblies) {
				Type t = a.GetType(name);
				if (t != null) return t;
			}
			return null;
		}
	}
}
