// Stand-in for Unity's player loop (frame loop, life cycle, coroutines, destroys), Time and Debug; EngineHost is the host's handle.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
	public static class EngineHost
	{
		public static Action<string> SceneBuilder;	// set by the start: builds the objects of a scene by name
		public static bool QuitRequested { get; internal set; }

		internal static readonly List<GameObject> objects = new List<GameObject>();
		internal static readonly List<MonoBehaviour> behaviours = new List<MonoBehaviour>();
		static readonly List<Coroutine> routines = new List<Coroutine>();
		static readonly List<(Object obj, float time)> destroyQueue = new List<(Object, float)>();
		static readonly Queue<Action> posted = new Queue<Action>();
		static readonly Dictionary<(Type, string), MethodInfo> methods = new Dictionary<(Type, string), MethodInfo>();
		static List<MonoBehaviour> batch = new List<MonoBehaviour>();
		static int batchDepth;
		static long stamp;
		static bool quitSent;
		enum Phase { Fixed, AfterUpdate, EndOfFrame }

		// The live behaviours, and whether one is active and has had its Start (for the start's taps and screen).
		public static MonoBehaviour[] Behaviours() => behaviours.FindAll(b => !b.destroyed).ToArray();
		public static bool IsStarted(MonoBehaviour mb) => mb.started && !mb.destroyed && mb.enabled && mb.gameObject.activeInHierarchy;

		// Runs an action on the frame loop's thread at the start of the next frame (thread-safe).
		public static void Post(Action action) { lock (posted) posted.Enqueue(action); }

		public static void RunFrame(float deltaTime)
		{
			Time.BeginFrame(deltaTime);
			while (true) {
				Action a;
				lock (posted) { if (posted.Count == 0) break; a = posted.Dequeue(); }
				try { a(); } catch (Exception e) { Debug.LogException(e); }
			}
			SceneManager.ProcessPending();
			RunStarts();
			// FixedUpdate and WaitForFixedUpdate run exactly once in each frame here, whatever
			// deltaTime is. Unity runs its fixed step zero or more times a frame, as often as
			// scaled time has advanced by fixedDeltaTime.
			Time.inFixed = true;
			ForEach("FixedUpdate");
			Resume(Phase.Fixed);
			Time.inFixed = false;
			RunStarts();
			ForEach("Update");
			Resume(Phase.AfterUpdate);
			ForEach("LateUpdate");
			RunDestroys();
			Resume(Phase.EndOfFrame);
			RunDestroys();
			if (QuitRequested && !quitSent) {
				quitSent = true;
				foreach (MonoBehaviour mb in behaviours.ToArray()) if (mb.awoken && !mb.destroyed) Call(mb, "OnApplicationQuit");
			}
			behaviours.RemoveAll(b => b.destroyed);
			objects.RemoveAll(o => o.destroyed);
			routines.RemoveAll(r => r.done);
		}

		// Destroys every object (with OnDisable/OnDestroy), unloads the scenes and clears time and queues.
		public static void Reset()
		{
			foreach (GameObject go in objects.ToArray()) if (Object.Alive(go) && go.transform.parentT == null) DestroyNow(go);
			objects.Clear();
			behaviours.Clear();
			routines.Clear();
			destroyQueue.Clear();
			lock (posted) posted.Clear();
			batch.Clear();
			batchDepth = 0;
			QuitRequested = quitSent = false;
			SceneManager.ResetAll();
			Time.Reset();
			PlayerPrefs.ResetCache();
		}

		static void RunStarts()
		{
			foreach (MonoBehaviour mb in behaviours.ToArray()) {
				if (mb.started || !mb.awoken || mb.destroyed || !mb.enabled || !mb.gameObject.activeInHierarchy) continue;
				mb.started = true;
				if (Call(mb, "Start") is IEnumerator e) StartCoroutine(mb, e);
			}
		}

		static void ForEach(string message)
		{
			foreach (MonoBehaviour mb in behaviours.ToArray())
				if (mb.started && !mb.destroyed && mb.enabled && mb.gameObject.activeInHierarchy) Call(mb, message);
		}

		static MethodInfo Method(Type type, string name, int args)
		{
			if (!methods.TryGetValue((type, name + args), out MethodInfo m)) {
				const BindingFlags all = BindingFlags.DeclaredOnly | BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;
				for (Type t = type; m == null && t != null && t != typeof(MonoBehaviour); t = t.BaseType)
					foreach (MethodInfo mi in t.GetMethods(all))
						if (mi.Name == name && mi.GetParameters().Length == args && !mi.ContainsGenericParameters) { m = mi; break; }
				methods[(type, name + args)] = m;
			}
			return m;
		}

		static object Invoke(MethodInfo m, MonoBehaviour mb, object[] args)
		{
			try { return m.Invoke(mb, BindingFlags.DoNotWrapExceptions, null, args, null); }
			catch (Exception e) { Debug.LogException(e); return null; }
		}

		internal static object Call(MonoBehaviour mb, string name)
		{
			MethodInfo m = Method(mb.GetType(), name, 0);
			return m == null ? null : Invoke(m, mb, null);
		}

		// SendMessage: a method with one parameter gets the value, one without parameters is called as is.
		internal static void CallByName(MonoBehaviour mb, string name, object value)
		{
			MethodInfo m = Method(mb.GetType(), name, 1);
			if (m != null) Invoke(m, mb, new[] { value });
			else if ((m = Method(mb.GetType(), name, 0)) != null) Invoke(m, mb, null);
		}

		// Awake (once) and OnEnable for a behaviour whose object is active; deferred while a hierarchy is being built.
		internal static void Activate(MonoBehaviour mb)
		{
			if (batchDepth > 0) { batch.Add(mb); return; }
			if (!Object.Alive(mb) || !mb.gameObject.activeInHierarchy) return;
			if (!mb.awoken) { mb.awoken = true; Call(mb, "Awake"); }
			if (Object.Alive(mb) && mb.enabled && !mb.enabledState && mb.gameObject.activeInHierarchy) {
				mb.enabledState = true;
				Call(mb, "OnEnable");
			}
		}

		internal static void BeginBatch() => batchDepth++;
		internal static void EndBatch()
		{
			if (--batchDepth > 0) return;
			List<MonoBehaviour> list = batch;
			batch = new List<MonoBehaviour>();
			foreach (MonoBehaviour mb in list) Activate(mb);
		}

		internal static void ActiveChanged(GameObject go, bool active)
		{
			foreach (Component c in go.components.ToArray()) {
				if (!(c is MonoBehaviour mb) || mb.destroyed) continue;
				if (active) Activate(mb);
				else Deactivate(mb);
			}
			foreach (Transform ch in go.transform.children.ToArray())
				if (ch.gameObject.activeSelfFlag) ActiveChanged(ch.gameObject, active);
		}

		static void Deactivate(MonoBehaviour mb)
		{
			StopCoroutines(mb, null);
			if (mb.enabledState) { mb.enabledState = false; Call(mb, "OnDisable"); }
		}

		internal static void QueueDestroy(Object obj, float time) => destroyQueue.Add((obj, time));

		static void RunDestroys()
		{
			for (int guard = 0; guard < 100; guard++) {
				List<(Object obj, float time)> due = destroyQueue.FindAll(d => d.time <= Time.time);
				if (due.Count == 0) return;
				destroyQueue.RemoveAll(d => d.time <= Time.time);
				foreach ((Object obj, float _) in due) if (Object.Alive(obj)) DestroyNow(obj);
			}
		}

		internal static void DestroyNow(Object obj)
		{
			switch (obj) {
			case GameObject go:
				Transform p = go.transform.parentT;
				DestroyTree(go);
				if (p != null) p.children.Remove(go.transform);
				break;
			case Transform _:
				Debug.LogError("Destroying the transform component is not permitted. Destroy the GameObject instead.");
				break;
			case Component c:
				DestroyComponent(c);
				c.gameObject.components.Remove(c);
				break;
			default:
				obj.destroyed = true;
				break;
			}
		}

		static void DestroyTree(GameObject go)
		{
			foreach (Component c in go.components.ToArray()) if (!(c is Transform)) DestroyComponent(c);
			foreach (Transform ch in go.transform.children.ToArray()) DestroyTree(ch.gameObject);
			go.transform.destroyed = true;
			go.destroyed = true;
		}

		static void DestroyComponent(Component c)
		{
			if (c.destroyed) return;
			if (c is MonoBehaviour mb) {
				StopCoroutines(mb, null);
				if (mb.enabledState) { mb.enabledState = false; Call(mb, "OnDisable"); }
				if (mb.awoken) Call(mb, "OnDestroy");
			}
			c.destroyed = true;
		}

		// Coroutines: the first step runs at once; a nested IEnumerator runs inside the same coroutine.
		internal static Coroutine StartCoroutine(MonoBehaviour mb, IEnumerator routine)
		{
			if (routine == null) throw new NullReferenceException("routine is null");
			if (!mb.gameObject.activeInHierarchy) {
				Debug.LogError("Coroutine couldn't be started because the the game object '" + mb.name + "' is inactive!");
				return null;
			}
			var co = new Coroutine { owner = mb, root = routine };
			co.stack.Push(routine);
			routines.Add(co);
			Step(co);
			return co;
		}

		internal static void StopCoroutines(MonoBehaviour mb, IEnumerator root)
		{
			foreach (Coroutine co in routines) if (co.owner == mb && (root == null || co.root == root)) co.done = true;
		}

		static void Step(Coroutine co)
		{
			co.wait = null;
			while (!co.done) {
				IEnumerator top = co.stack.Peek();
				bool more;
				try { more = top.MoveNext(); } catch (Exception e) { Debug.LogException(e); co.done = true; return; }
				if (co.done) return;
				if (!more) {
					co.stack.Pop();
					if (co.stack.Count > 0) continue;
					co.done = true;
					if (co.waiters != null) foreach (Coroutine w in co.waiters) if (!w.done && w.wait == co) Step(w);
					return;
				}
				object y = top.Current;
				if (y is IEnumerator nested) { co.stack.Push(nested); continue; }
				if (y is Coroutine child) {
					if (child.done) continue;
					(child.waiters ??= new List<Coroutine>()).Add(co);
				} else if (y is CustomYieldInstruction cy && !cy.keepWaiting) continue;
				co.wait = y;
				co.waitFrame = Time.frameCount;
				co.waitStamp = stamp;
				if (y is WaitForSeconds ws) co.resumeAt = Time.time + ws.seconds;
				return;
			}
		}

		static void Resume(Phase phase)
		{
			stamp++;
			foreach (Coroutine co in routines.ToArray())
				if (!co.done && !(co.wait is Coroutine) && Ready(co, phase)) Step(co);
		}

		static bool Ready(Coroutine co, Phase phase)
		{
			bool nextFrame = Time.frameCount > co.waitFrame;
			switch (co.wait) {
			case WaitForEndOfFrame _: return phase == Phase.EndOfFrame && co.waitStamp < stamp;
			case WaitForFixedUpdate _: return phase == Phase.Fixed && nextFrame;
			case WaitForSeconds _: return phase == Phase.AfterUpdate && nextFrame && Time.time >= co.resumeAt;
			case AsyncOperation op: return phase == Phase.AfterUpdate && op.isDone;
			case CustomYieldInstruction c: return phase == Phase.AfterUpdate && !c.keepWaiting;
			default: return phase == Phase.AfterUpdate && nextFrame;
			}
		}
	}

	public static class Time
	{
		static float step;
		internal static bool inFixed;
		public static float deltaTime => inFixed ? fixedDeltaTime : step;
		public static float time { get; private set; }
		public static float realtimeSinceStartup { get; private set; }
		public static int frameCount { get; private set; }
		public static float fixedDeltaTime { get; set; } = 0.02f;
		public static float maximumDeltaTime { get; set; } = 1f / 3f;
		public static float timeScale { get; set; } = 1f;

		internal static void BeginFrame(float dt)
		{
			frameCount++;
			step = Math.Min(dt, maximumDeltaTime) * timeScale;
			time += step;
			// Here realtimeSinceStartup only adds up the deltas the host passes in, neither scaled
			// nor capped. Unity reads it from the real clock.
			realtimeSinceStartup += dt;
		}
		internal static void Reset()
		{
			step = time = realtimeSinceStartup = 0;
			frameCount = 0;
			fixedDeltaTime = 0.02f;
			maximumDeltaTime = 1f / 3f;
			timeScale = 1f;
		}
	}

	public static class Debug
	{
		public static void Log(object message) => Console.WriteLine(message);
		public static void LogWarning(object message) => Console.WriteLine("[Warning] " + message);
		public static void LogError(object message) => Console.WriteLine("[Error] " + message);
		public static void LogException(Exception e)
		{
			// This prints only the exception's type, its message on one line and the first line of
			// its stack trace. Unity's LogException logs the whole stack trace.
			string at = e.StackTrace?.Split('\n')[0].Trim() ?? "";
			if (at.StartsWith("at ")) at = at.Substring(3);
			Console.WriteLine("[Exception] " + e.GetType().Name + ": " + e.Message.Replace('\n', ' ').Replace("\r", "") + (at.Length > 0 ? " at " + at : ""));
		}
	}
}
