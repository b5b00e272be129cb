// Stand-in for NGUI's EventDelegate (a callback, or a method named on a target, with parameters).
using System;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;

public class EventDelegate
{
	public delegate void Callback();

	public class Parameter
	{
		public object value;
		public Type expectedType = typeof(void);
	}

	MonoBehaviour mTarget;
	string mMethodName;
	Callback mCallback;
	Parameter[] mParameters;
	MethodInfo mMethod;
	bool mBound;

	public EventDelegate() { }
	public EventDelegate(Callback call) { mCallback = call; }
	public EventDelegate(MonoBehaviour target, string methodName) { mTarget = target; mMethodName = methodName; }

	public MonoBehaviour target { get { return mTarget; } set { mTarget = value; mBound = false; } }
	public string methodName { get { return mMethodName; } set { mMethodName = value; mBound = false; } }

	// One entry per parameter of the named method; callers fill in .value before Execute.
	public Parameter[] parameters { get { Bind(); return mParameters; } }

	void Bind()
	{
		if (mBound) return;
		mBound = true;
		mMethod = null;
		mParameters = null;
		if ((object)mTarget == null || string.IsNullOrEmpty(mMethodName)) return;
		mMethod = FindMethod(mTarget.GetType(), mMethodName);
		if (mMethod == null) return;
		ParameterInfo[] ps = mMethod.GetParameters();
		if (ps.Length == 0) return;
		mParameters = new Parameter[ps.Length];
		for (int i = 0; i < ps.Length; i++) mParameters[i] = new Parameter { expectedType = ps[i].ParameterType };
	}

	// The first instance method of that name, any access, inherited too.
	static MethodInfo FindMethod(Type type, string name)
	{
		for (Type t = type; t != null; t = t.BaseType) {
			foreach (MethodInfo m in t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)) {
				if (m.Name == name && !m.IsGenericMethodDefinition) return m;
			}
		}
		return null;
	}

	static object Convert(object value, Type type)
	{
		if (value == null || type.IsInstanceOfType(value)) return value;
		if (value is IConvertible && typeof(IConvertible).IsAssignableFrom(type)) return System.Convert.ChangeType(value, type);
		return value;
	}

	public bool Execute()
	{
		if (mCallback != null) { mCallback(); return true; }
		Bind();
		// A destroyed target (Unity null) is skipped.
		if (mMethod == null || mTarget == null) return false;
		object[] args = null;
		if (mParameters != null) {
			args = new object[mParameters.Length];
			for (int i = 0; i < args.Length; i++) args[i] = Convert(mParameters[i].value, mParameters[i].expectedType);
		}
		mMethod.Invoke(mTarget, BindingFlags.DoNotWrapExceptions, null, args, null);
		return true;
	}

	// Runs every delegate of the list in order (a copy, so callbacks may change the list).
	public static void Execute(List<EventDelegate> list)
	{
		if (list == null) return;
		foreach (EventDelegate d in list.ToArray()) {
			if (d != null) d.Execute();
		}
	}

	public static EventDelegate Add(List<EventDelegate> list, Callback callback)
	{
		EventDelegate d = new EventDelegate(callback);
		list.Add(d);
		return d;
	}
}
