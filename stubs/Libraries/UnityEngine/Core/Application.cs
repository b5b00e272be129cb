// Stand-in for UnityEngine's Application, PlayerPrefs, Resources, TextAsset, QualitySettings and inspector attributes (the engine is not here).
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Text.Json;

namespace UnityEngine
{
	public enum RuntimePlatform { IPhonePlayer = 8, Android = 11 }

	public static class Application
	{
		// STANDIN_DATA_DIR (default <current directory>/.data), read at each call; folders are made on use.
		internal static string DataDir()
		{
			string d = Environment.GetEnvironmentVariable("STANDIN_DATA_DIR");
			return Path.GetFullPath(string.IsNullOrEmpty(d) ? Path.Combine(Directory.GetCurrentDirectory(), ".data") : d);
		}
		static string Folder(string name) => Directory.CreateDirectory(Path.Combine(DataDir(), name)).FullName;

		public static string persistentDataPath => Folder("persistent");
		public static string temporaryCachePath => Folder("cache");
		public static string dataPath => Folder("data");
		public static string streamingAssetsPath => Folder("streaming");
		/// <summary>
		/// Always Android here, whatever machine runs the code. Unity reports the platform the
		/// player actually runs on.
		/// </summary>
		public static RuntimePlatform platform => RuntimePlatform.Android;
		public static int targetFrameRate { get; set; } = -1;

		public static void Quit()
		{
			Debug.Log("[Application] Quit");
			EngineHost.QuitRequested = true;
		}
	}

	public static class QualitySettings
	{
		public static int vSyncCount { get; set; } = 1;
	}

	// Kept as JSON in <data folder>/playerprefs.json: loaded on first use, written on each Set and on Save.
	public static class PlayerPrefs
	{
		sealed class Store
		{
			public Dictionary<string, int> ints { get; set; } = new Dictionary<string, int>();
			public Dictionary<string, float> floats { get; set; } = new Dictionary<string, float>();
			public Dictionary<string, string> strings { get; set; } = new Dictionary<string, string>();
		}
		static Store store;
		static string storePath;
		static readonly object gate = new object();

		static string FilePath() => Path.Combine(Application.DataDir(), "playerprefs.json");
		static Store Get()
		{
			string p = FilePath();
			if (store == null || storePath != p) {
				storePath = p;
				store = File.Exists(p) ? JsonSerializer.Deserialize<Store>(File.ReadAllText(p)) ?? new Store() : new Store();
			}
			return store;
		}
		static void Set(Action<Store> change)
		{
			lock (gate) { change(Get()); Write(); }
		}
		static void Write()
		{
			Directory.CreateDirectory(Path.GetDirectoryName(storePath));
			File.WriteAllText(storePath, JsonSerializer.Serialize(store));
		}
		internal static void ResetCache() { lock (gate) store = null; }

		public static void SetInt(string key, int value) => Set(s => { Remove(s, key); s.ints[key] = value; });
		public static void SetFloat(string key, float value) => Set(s => { Remove(s, key); s.floats[key] = value; });
		public static void SetString(string key, string value) => Set(s => { Remove(s, key); s.strings[key] = value; });
		public static int GetInt(string key, int defaultValue = 0) { lock (gate) return Get().ints.TryGetValue(key, out int v) ? v : defaultValue; }
		public static float GetFloat(string key, float defaultValue = 0f) { lock (gate) return Get().floats.TryGetValue(key, out float v) ? v : defaultValue; }
		public static string GetString(string key, string defaultValue = "") { lock (gate) return Get().strings.TryGetValue(key, out string v) ? v : defaultValue; }
		public static bool HasKey(string key) { lock (gate) { Store s = Get(); return s.ints.ContainsKey(key) || s.floats.ContainsKey(key) || s.strings.ContainsKey(key); } }
		public static void DeleteKey(string key) => Set(s => Remove(s, key));
		public static void DeleteAll() => Set(s => { s.ints.Clear(); s.floats.Clear(); s.strings.Clear(); });
		public static void Save() { lock (gate) { Get(); Write(); } }
		static void Remove(Store s, string key) { s.ints.Remove(key); s.floats.Remove(key); s.strings.Remove(key); }
	}

	public class TextAsset : Object
	{
		readonly byte[] data;
		internal TextAsset(string name, byte[] data) { this.name = name; this.data = data; }
		public byte[] bytes => data;
		public string text => new UTF8Encoding(false).GetString(data).TrimStart('\uFEFF');
	}

	// Reads STANDIN_RESOURCES_DIR (default: the 001_Belredor/Resources folder found above the program or the
	// current directory). Text files come back as TextAsset; anything else (prefabs, art) is not here: null.
	public static class Resources
	{
		static readonly string[] textExtensions = { ".txt", ".json", ".bytes", ".csv", ".xml", ".html", ".htm", ".yaml", ".fnt" };
		static string found;

		static string Root()
		{
			string d = Environment.GetEnvironmentVariable("STANDIN_RESOURCES_DIR");
			if (!string.IsNullOrEmpty(d)) return d;
			if (found != null) return found;
			foreach (string start in new[] { AppContext.BaseDirectory, Directory.GetCurrentDirectory() })
				for (DirectoryInfo dir = new DirectoryInfo(start); dir != null; dir = dir.Parent) {
					string r = Path.Combine(dir.FullName, "001_Belredor", "Resources");
					if (Directory.Exists(r)) return found = r;
				}
			return null;
		}

		public static Object Load(string path) => Load(path, typeof(Object));
		public static Object Load(string path, Type systemTypeInstance)
		{
			string root = Root();
			if (string.IsNullOrEmpty(path)) return null;
			if (root != null && systemTypeInstance.IsAssignableFrom(typeof(TextAsset)))
				foreach (string ext in textExtensions) {
					string f = Path.Combine(root, path + ext);
					if (File.Exists(f)) return new TextAsset(Path.GetFileName(path), File.ReadAllBytes(f));
				}
			// Not here (art, prefabs): a blank asset of the asked type; an untyped load is asked for by what its
			// caller returns (LoadLocalImage: Texture2D, LoadLocalPrefab: GameObject, ...).
			Type asked = systemTypeInstance != typeof(Object) ? systemTypeInstance : Asked();
			string name = Path.GetFileName(path);
			if (asked != typeof(GameObject)) return Placeholder.Blank(asked, name);
			GameObject prefab = Placeholder.Make(name);
			prefab.activeSelfFlag = false;	// an asset, not in any scene; its instances are active
			prefab.asset = true;
			prefab.ownScene = null;
			return prefab;
		}

		static Type Asked()
		{
			foreach (System.Diagnostics.StackFrame f in new System.Diagnostics.StackTrace(2, false).GetFrames()) {
				if (!(f.GetMethod() is System.Reflection.MethodInfo m) || m.DeclaringType == typeof(Resources)) continue;
				return typeof(Object).IsAssignableFrom(m.ReturnType) && m.ReturnType != typeof(Object) ? m.ReturnType : typeof(GameObject);
			}
			return typeof(GameObject);
		}

		/// <summary>
		/// Returns an operation that is already done and frees nothing. In Unity, this call unloads
		/// assets that nothing references any more.
		/// </summary>
		public static AsyncOperation UnloadUnusedAssets() => new AsyncOperation { isDone = true };
	}

	[AttributeUsage(AttributeTargets.Field)] public sealed class SerializeField : Attribute { }
	[AttributeUsage(AttributeTargets.Field)] public sealed class HideInInspector : Attribute { }
	[AttributeUsage(AttributeTargets.Field, AllowMultiple = true)] public class HeaderAttribute : Attribute
	{
		public readonly string header;
		public HeaderAttribute(string header) { this.header = header; }
	}
}
