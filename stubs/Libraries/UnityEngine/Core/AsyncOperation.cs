// Stand-in for UnityEngine.AsyncOperation and AssetBundle, reading the stand-in bundle: a zip with one entry per asset.
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;

namespace UnityEngine
{
	public class AsyncOperation : YieldInstruction
	{
		public bool isDone { get; internal set; }
		public float progress => isDone ? 1f : 0f;
	}

	public class AssetBundleCreateRequest : AsyncOperation
	{
		public AssetBundle assetBundle { get; internal set; }
	}

	public class AssetBundleRequest : AsyncOperation
	{
		public Object[] allAssets { get; internal set; } = new Object[0];
	}

	// Each zip entry is one asset, named as Unity names it: the entry's file name without extension.
	// .png is a Texture2D, .wav/.ogg an AudioClip, anything else a TextAsset. An asset is made on its first load
	// and the same object is handed out after that; Unload(true) destroys the loaded assets.
	public class AssetBundle : Object
	{
		readonly List<(string path, byte[] data)> entries = new List<(string, byte[])>();
		readonly Dictionary<string, Object> loaded = new Dictionary<string, Object>();

		AssetBundle() { }

		// Data that is not a stand-in bundle gives null, as Unity does for data it cannot read.
		internal static AssetBundle Read(byte[] binary)
		{
			var bundle = new AssetBundle();
			try {
				using (var zip = new ZipArchive(new MemoryStream(binary ?? new byte[0]), ZipArchiveMode.Read)) {
					foreach (ZipArchiveEntry e in zip.Entries) {
						if (e.FullName.EndsWith("/")) continue;
						var ms = new MemoryStream();
						using (Stream s = e.Open()) s.CopyTo(ms);
						bundle.entries.Add((e.FullName, ms.ToArray()));
					}
				}
			} catch (Exception e) when (e is InvalidDataException || e is IOException) {
				Debug.LogError("AssetBundle: the data is not an asset bundle");
				return null;
			}
			return bundle;
		}

		public static AssetBundleCreateRequest LoadFromMemoryAsync(byte[] binary) => new AssetBundleCreateRequest { isDone = true, assetBundle = Read(binary) };

		// Unity matches an asset by its name or its path in the bundle, ignoring case.
		Object Load(string name, Type type)
		{
			foreach ((string path, byte[] data) in entries) {
				string noExt = Path.ChangeExtension(path, null);
				if (!string.Equals(Path.GetFileName(noExt), name, StringComparison.OrdinalIgnoreCase)
					&& !string.Equals(noExt, name, StringComparison.OrdinalIgnoreCase)
					&& !string.Equals(path, name, StringComparison.OrdinalIgnoreCase)) continue;
				Object asset = Asset(path, data);
				if (type.IsInstanceOfType(asset)) return asset;
			}
			return null;
		}

		Object Asset(string path, byte[] data)
		{
			if (loaded.TryGetValue(path, out Object asset)) return asset;
			string name = Path.GetFileNameWithoutExtension(path);
			switch (Path.GetExtension(path).ToLowerInvariant()) {
			case ".png":
				var tex = new Texture2D(2, 2);
				if (data.Length > 0) tex.LoadImage(data);
				tex.name = name;
				asset = tex;
				break;
			case ".wav":
			case ".ogg":
				asset = new AudioClip { name = name };
				break;
			default:
				asset = new TextAsset(name, data);
				break;
			}
			return loaded[path] = asset;
		}

		public Object LoadAsset(string name) => Load(name, typeof(Object));
		public T LoadAsset<T>(string name) where T : Object => (T)Load(name, typeof(T));
		public AssetBundleRequest LoadAllAssetsAsync() => new AssetBundleRequest { isDone = true, allAssets = entries.ConvertAll(e => Asset(e.path, e.data)).ToArray() };

		public void Unload(bool unloadAllLoadedObjects)
		{
			if (unloadAllLoadedObjects)
				foreach (Object asset in loaded.Values) asset.destroyed = true;
			entries.Clear();
			loaded.Clear();
			destroyed = true;
		}
	}
}
