/*
 * Test helpers that use reflection to reach non-public members and to stand in for the scene by
 * populating serialized fields. Field searches a type and its bases. Set, Get and Call use lookups
 * by name to write, read and invoke members. Fill creates GameObjects or components for unset
 * widget fields and empty collections, and recurses into nested serializable classes.
 */
using System;
using System.Collections;
using System.Reflection;
using UnityEngine;

// Does the scene's part for the tests: wires [SerializeField] fields, which nothing in code sets.
static class Wiring
{
	const BindingFlags All = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;

	static FieldInfo Field(Type t, string name)
	{
		// Each level is searched with DeclaredOnly, so private fields declared on base classes are
		// also found.
		for (; t != null; t = t.BaseType) { FieldInfo f = t.GetField(name, All | BindingFlags.DeclaredOnly); if (f != null) return f; }
		throw new MissingFieldException(name);
	}

	public static T Set<T>(this T o, string field, object value) { Field(o.GetType(), field).SetValue(o, value); return o; }
	public static object Get(this object o, string field) => Field(o.GetType(), field).GetValue(o);
	/// <summary>
	/// DoNotWrapExceptions lets the invoked method's own exception reach the test instead of a
	/// TargetInvocationException.
	/// </summary>
	public static object Call(this object o, string method, params object[] args) =>
		o.GetType().GetMethod(method, All).Invoke(o, BindingFlags.DoNotWrapExceptions, null, args, null);

	// Fills every unset serialized widget/object field (arrays and lists with n entries), as the scene would.
	public static T Fill<T>(this T o, int n = 10)
	{
		foreach (FieldInfo f in o.GetType().GetFields(All)) {
			if (!f.IsPublic && f.GetCustomAttribute<SerializeField>() == null) continue;
			// For example, Button[] or List<Button> gives Button as the element type, and a plain
			// field gives null.
			Type t = f.FieldType, e = t.IsArray ? t.GetElementType() : t.IsGenericType ? t.GetGenericArguments()[0] : null;
			object v = f.GetValue(o);
			// Only null or empty collections are replaced, so entries a test has already set are
			// kept.
			if (e != null && Widget(e) && (v == null || ((ICollection)v).Count == 0)) {
				IList l = t.IsArray ? Array.CreateInstance(e, n) : (IList)Activator.CreateInstance(t);
				// With n = 10, a field named buttons gets objects named buttons0 through buttons9.
				for (int i = 0; i < n; i++) { if (t.IsArray) l[i] = Make(e, f.Name + i); else l.Add(Make(e, f.Name + i)); }
				f.SetValue(o, l);
			} else if (v == null && Widget(t)) f.SetValue(o, Make(t, f.Name));
			else if (v == null && t.IsClass && t.IsSerializable && t.IsNested) f.SetValue(o, Activator.CreateInstance(t).Fill(n));
		}
		return o;
	}

	/// <summary>
	/// Only types from GameObject's own assembly count, so components from other assemblies stay
	/// unset.
	/// </summary>
	static bool Widget(Type t) => t == typeof(GameObject) || (typeof(Component).IsAssignableFrom(t) && t.Assembly == typeof(GameObject).Assembly);
	/// <summary>
	/// Each component gets its own new GameObject.
	/// </summary>
	static object Make(Type t, string name) => t == typeof(GameObject) ? new GameObject(name) : (object)new GameObject(name).AddComponent(t);
}
