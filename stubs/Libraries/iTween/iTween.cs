// Stand-in for the iTween library: tweens a value, position or scale over frames and calls its targets by name.
using System;
using System.Collections;
using UnityEngine;

// One component per tween on the tweened object. After "delay" it takes its start value, moves by
// Time.deltaTime / "time" along "easetype", sends "onupdate" (float tweens) every frame and "oncomplete"
// when done (not for looping tweens), then destroys itself. Argument names are matched ignoring case.
public class iTween : MonoBehaviour
{
	enum Kind { Value, Move, Scale }
	enum Loop { None, Loop, PingPong }

	Kind kind;
	Hashtable args;
	float time = 1f, delay, elapsed, dir = 1f;
	bool started, paused, stopped, local;
	Loop loop;
	Func<float, float> ease;
	Vector3 vFrom, vTo;
	float fFrom, fTo;

	public static Hashtable Hash(params object[] args)
	{
		Hashtable h = new Hashtable(args.Length / 2);
		if (args.Length % 2 != 0) throw new ArgumentException("iTween.Hash needs name/value pairs");
		for (int i = 0; i < args.Length; i += 2) h[args[i]] = args[i + 1];
		return h;
	}

	public static void ValueTo(GameObject target, Hashtable args) { Launch(target, args, Kind.Value); }
	public static void MoveTo(GameObject target, Hashtable args) { Launch(target, args, Kind.Move); }
	public static void ScaleTo(GameObject target, Hashtable args) { Launch(target, args, Kind.Scale); }

	public static void Stop(GameObject target)
	{
		foreach (iTween t in target.GetComponents<iTween>()) t.Kill();
	}

	public static void Pause(GameObject target)
	{
		foreach (iTween t in target.GetComponents<iTween>()) t.paused = true;
	}

	public static void Resume(GameObject target)
	{
		foreach (iTween t in target.GetComponents<iTween>()) t.paused = false;
	}

	static void Launch(GameObject target, Hashtable args, Kind kind)
	{
		iTween t = target.AddComponent<iTween>();
		t.kind = kind;
		t.args = new Hashtable(args, StringComparer.OrdinalIgnoreCase);
		if (t.args["time"] != null) t.time = Convert.ToSingle(t.args["time"]);
		if (t.args["delay"] != null) t.delay = Convert.ToSingle(t.args["delay"]);
		if (t.args["islocal"] != null) t.local = Convert.ToBoolean(t.args["islocal"]);
		string lt = t.args["looptype"] as string;
		t.loop = string.Equals(lt, "loop", StringComparison.OrdinalIgnoreCase) ? Loop.Loop
			: string.Equals(lt, "pingpong", StringComparison.OrdinalIgnoreCase) ? Loop.PingPong : Loop.None;
		t.ease = Ease(t.args["easetype"] as string ?? "easeOutExpo");
	}

	void Kill()
	{
		stopped = true;
		Destroy(this);
	}

	float F(string key, float def) { object o = args[key]; return o != null ? Convert.ToSingle(o) : def; }

	// Takes the start value when the delay is over; a newer tween of the same kind stops older ones.
	void Begin()
	{
		started = true;
		foreach (iTween o in GetComponents<iTween>()) {
			if (o != this && o.started && !o.stopped && o.kind == kind) o.Kill();
		}
		if (kind == Kind.Value) {
			fFrom = F("from", 0f);
			fTo = F("to", 0f);
			return;
		}
		Transform t = transform;
		vFrom = kind == Kind.Scale ? t.localScale : local ? t.localPosition : t.position;
		Vector3 to = vFrom;
		object whole = args[kind == Kind.Scale ? "scale" : "position"];
		if (whole is Vector3) to = (Vector3)whole;
		else if (whole is Transform) to = kind == Kind.Scale ? ((Transform)whole).localScale : ((Transform)whole).position;
		vTo = new Vector3(F("x", to.x), F("y", to.y), F("z", to.z));
	}

	protected void Update()
	{
		if (stopped || paused) return;
		if (!started) {
			delay -= Time.deltaTime;
			if (delay > 0f) return;
			Begin();
		}
		elapsed += Time.deltaTime;
		bool done = time <= 0f || elapsed >= time;
		float p = time > 0f ? Mathf.Clamp01(elapsed / time) : 1f;
		Apply(ease(dir > 0f ? p : 1f - p));
		if (!done) return;
		if (loop != Loop.None) {
			elapsed = 0f;
			if (loop == Loop.PingPong) dir = -dir;
			return;
		}
		Kill();
		Send("oncomplete", "oncompletetarget", args["oncompleteparams"]);
	}

	void Apply(float e)
	{
		if (kind == Kind.Value) {
			Send("onupdate", "onupdatetarget", fFrom + (fTo - fFrom) * e);
			return;
		}
		Vector3 v = vFrom + (vTo - vFrom) * e;
		if (kind == Kind.Scale) transform.localScale = v;
		else if (local) transform.localPosition = v;
		else transform.position = v;
	}

	// Calls the named method on the target object (default: the tweened object) by SendMessage.
	void Send(string methodKey, string targetKey, object value)
	{
		string name = args[methodKey] as string;
		if (string.IsNullOrEmpty(name)) return;
		object o = args[targetKey];
		GameObject target = o == null ? gameObject : o as GameObject;
		// A destroyed target gets nothing.
		if (target != null) target.SendMessage(name, value);
	}

	static Func<float, float> Ease(string name)
	{
		string n = name.ToLowerInvariant();
		int power = n.EndsWith("quad") ? 2 : n.EndsWith("cubic") ? 3 : n.EndsWith("quart") ? 4 : n.EndsWith("quint") ? 5 : 0;
		Func<float, float> @in;
		if (power > 0) @in = x => Mathf.Pow(x, power);
		else if (n.EndsWith("sine")) @in = x => 1f - Mathf.Cos(x * Mathf.PI / 2f);
		else if (n.EndsWith("expo")) @in = x => x <= 0f ? 0f : Mathf.Pow(2f, 10f * (x - 1f));
		else if (n.EndsWith("circ")) @in = x => 1f - Mathf.Sqrt(1f - x * x);
		else return x => x;
		if (n.StartsWith("easeinout")) return x => x < 0.5f ? @in(2f * x) / 2f : 1f - @in(2f - 2f * x) / 2f;
		if (n.StartsWith("easeout")) return x => 1f - @in(1f - x);
		return @in;
	}
}
