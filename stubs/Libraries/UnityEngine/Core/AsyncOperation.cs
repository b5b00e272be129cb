// Stand-in for UnityEngine.AsyncOperation and AssetBundle: Unity's bundle format cannot be read here, so no bundle ever loads.
namespace UnityEngine
{
	public class AsyncOperation : YieldInstruction
	{
		public bool isDone { get; internal set; }
		public float progress => isDone ? 1f : 0f;
	}

	public class AssetBundleCreateRequest : AsyncOperation
	{
		public AssetBundle assetBundle => null;
	}

	public class AssetBundleRequest : AsyncOperation
	{
		public Object[] allAssets { get; internal set; } = new Object[0];
	}

	public class AssetBundle : Object
	{
		AssetBundle() { }

		// Completes at once with assetBundle null, as Unity does for data it cannot read.
		public static AssetBundleCreateRequest LoadFromMemoryAsync(byte[] binary)
		{
			Debug.LogError("AssetBundle.LoadFromMemoryAsync: Unity asset bundles cannot be read by the stand-in engine");
			return new AssetBundleCreateRequest { isDone = true };
		}
		public Object LoadAsset(string name) => null;
		public T LoadAsset<T>(string name) where T : Object => null;
		public AssetBundleRequest LoadAllAssetsAsync() => new AssetBundleRequest { isDone = true };
		public void Unload(bool unloadAllLoadedObjects) => Destroy(this);
	}
}
