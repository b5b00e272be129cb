// Stand-in for UnityEngine.SceneManagement: scenes are built by the start through EngineHost.SceneBuilder (the engine is not here).
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	internal sealed class SceneData
	{
		internal string name;
		internal static SceneData ForNewObject() => SceneManagement.SceneManager.loading ?? SceneManagement.SceneManager.ActiveOrDefault();
	}
}

namespace UnityEngine.SceneManagement
{
	public enum LoadSceneMode { Single, Additive }

	public struct Scene
	{
		readonly SceneData data;
		internal Scene(SceneData data) { this.data = data; }
		public string name => data?.name;
	}

	// Loads happen at the start of the next frame: Single unloads the other scenes, then SceneBuilder
	// makes the scene's objects, whose Awake/OnEnable follow once it returns.
	public static class SceneManager
	{
		static readonly List<SceneData> scenes = new List<SceneData>();
		static readonly List<(string name, LoadSceneMode mode, AsyncOperation op)> pending = new List<(string, LoadSceneMode, AsyncOperation)>();
		static SceneData active;
		/// <summary>
		/// Until a load or ActiveOrDefault adds a scene, this list is empty and sceneCount is 0,
		/// unlike Unity, where at least one scene is always loaded.
		/// </summary>
		internal static SceneData loading;

		public static int sceneCount => scenes.Count;
		public static Scene GetSceneAt(int index) => new Scene(scenes[index]);
		public static Scene GetActiveScene() => new Scene(ActiveOrDefault());

		public static void LoadScene(string sceneName) => LoadSceneAsync(sceneName, LoadSceneMode.Single);
		public static void LoadScene(string sceneName, LoadSceneMode mode) => LoadSceneAsync(sceneName, mode);
		public static AsyncOperation LoadSceneAsync(string sceneName) => LoadSceneAsync(sceneName, LoadSceneMode.Single);
		public static AsyncOperation LoadSceneAsync(string sceneName, LoadSceneMode mode)
		{
			var op = new AsyncOperation();
			pending.Add((sceneName, mode, op));
			return op;
		}

		public static bool UnloadScene(string sceneName)
		{
			SceneData s = scenes.Find(x => x.name == sceneName);
			if (s == null || scenes.Count == 1) return false;
			Unload(s);
			return true;
		}

		internal static SceneData ActiveOrDefault()
		{
			if (active == null) scenes.Add(active = new SceneData { name = "Untitled" });
			return active;
		}

		internal static void ProcessPending()
		{
			while (pending.Count > 0) {
				(string name, LoadSceneMode mode, AsyncOperation op) = pending[0];
				pending.RemoveAt(0);
				if (mode == LoadSceneMode.Single) foreach (SceneData s in scenes.ToArray()) Unload(s);
				var sd = new SceneData { name = name };
				scenes.Add(sd);
				EngineHost.BeginBatch();
				loading = sd;
				try {
					EngineHost.SceneBuilder?.Invoke(name);
				} catch (Exception e) {
					Debug.LogException(e);
				} finally {
					loading = null;
					if (mode == LoadSceneMode.Single || active == null) active = sd;
					Debug.Log("[Scene] loaded " + name + " (" + mode + ")");
					EngineHost.EndBatch();
				}
				op.isDone = true;
			}
		}

		static void Unload(SceneData s)
		{
			foreach (GameObject go in EngineHost.objects.ToArray())
				if (Object.Alive(go) && go.transform.parentT == null && go.ownScene == s) EngineHost.DestroyNow(go);
			scenes.Remove(s);
			if (active == s) active = scenes.Count > 0 ? scenes[0] : null;
			Debug.Log("[Scene] unloaded " + s.name);
		}

		internal static void ResetAll()
		{
			scenes.Clear();
			pending.Clear();
			active = loading = null;
		}
	}
}
