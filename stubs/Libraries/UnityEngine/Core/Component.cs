// Stand-in for UnityEngine.Component, Behaviour, MonoBehaviour and the coroutine yield types (the engine is not here).
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
	public class Component : Object
	{
		public GameObject gameObject { get; internal set; }
		public Transform transform => gameObject.transform;
		internal virtual void ResetEngineState() { destroyed = false; }

		public T GetComponent<T>() => gameObject.GetComponent<T>();
		public T[] GetComponents<T>() => gameObject.GetComponents<T>();
		public T GetComponentInChildren<T>() => gameObject.GetComponentInChildren<T>(false);
		public T GetComponentInChildren<T>(bool includeInactive) => gameObject.GetComponentInChildren<T>(includeInactive);
		public T[] GetComponentsInChildren<T>() => gameObject.GetComponentsInChildren<T>(false);
		public T[] GetComponentsInChildren<T>(bool includeInactive) => gameObject.GetComponentsInChildren<T>(includeInactive);
	}

	public class Behaviour : Component
	{
		bool enabledFlag = true;
		public bool enabled {
			get { return enabledFlag; }
			set { if (enabledFlag != value) { enabledFlag = value; EnabledChanged(); } }
		}
		internal virtual void EnabledChanged() { }
	}

	// Life-cycle methods (Awake, OnEnable, Start, FixedUpdate, Update, LateUpdate, OnDisable, OnDestroy,
	// OnApplicationQuit) are found by reflection, public or not, and called by EngineHost.
	public class MonoBehaviour : Behaviour
	{
		internal bool awoken, started, enabledState;

		internal override void ResetEngineState() { base.ResetEngineState(); awoken = started = enabledState = false; }
		internal override void EnabledChanged()
		{
			if (!awoken || destroyed || !gameObject.activeInHierarchy) return;
			if (enabled && !enabledState) { enabledState = true; EngineHost.Call(this, "OnEnable"); }
			else if (!enabled && enabledState) { enabledState = false; EngineHost.Call(this, "OnDisable"); }
		}

		public Coroutine StartCoroutine(IEnumerator routine) => EngineHost.StartCoroutine(this, routine);
		public void StopCoroutine(Coroutine routine) { if (routine != null && routine.owner == this) routine.done = true; }
		public void StopCoroutine(IEnumerator routine) => EngineHost.StopCoroutines(this, routine);
	}

	public class YieldInstruction { }

	public sealed class Coroutine : YieldInstruction
	{
		internal MonoBehaviour owner;
		internal IEnumerator root;
		internal readonly Stack<IEnumerator> stack = new Stack<IEnumerator>();
		internal object wait;
		internal int waitFrame;
		internal long waitStamp;
		internal float resumeAt;
		internal bool done;
		internal List<Coroutine> waiters;
	}

	public sealed class WaitForSeconds : YieldInstruction
	{
		internal readonly float seconds;
		public WaitForSeconds(float seconds) { this.seconds = seconds; }
	}
	public sealed class WaitForEndOfFrame : YieldInstruction { }
	public sealed class WaitForFixedUpdate : YieldInstruction { }

	// Waited on until keepWaiting is false (checked after Update each frame).
	public abstract class CustomYieldInstruction
	{
		/// <summary>
		/// Unlike Unity's CustomYieldInstruction, this class does not implement IEnumerator, so
		/// code cannot step it with MoveNext itself; only the host reads keepWaiting.
		/// </summary>
		public abstract bool keepWaiting { get; }
	}
}
