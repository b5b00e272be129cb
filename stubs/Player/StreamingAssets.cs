// Stand-in for what Unity's build puts in StreamingAssets: the game's parameter tables, made from the plain CSVs.
using System.IO;
using UnityEngine;

public static class StreamingAssets
{
	// streamingAssetsPath/android/1_0/params/X.bin from each 001_Belredor/StreamingAssets/params/X.csv:
	// the encrypted chain the table loaders follow, around an inner bundle holding the table as the TextAsset X.
	public static void Build()
	{
		string source = AssetBundleWriter.Source("StreamingAssets/params");
		if (source == null) {
			Debug.LogError("StreamingAssets: no 001_Belredor/StreamingAssets/params folder found");
			return;
		}
		string target = Path.Combine(Application.streamingAssetsPath, "android", "1_0", "params");
		Directory.CreateDirectory(target);
		foreach (string csv in Directory.GetFiles(source, "*.csv")) {
			string name = Path.GetFileNameWithoutExtension(csv);
			File.WriteAllBytes(Path.Combine(target, name + ".bin"), AssetBundleWriter.AesAsset(name + ".bin", (name + ".csv", File.ReadAllBytes(csv))));
		}
	}
}
