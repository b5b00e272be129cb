// Stand-in for Unity's bundle build: writes the stand-in asset bundle and the game's encrypted file chain (linked into the Player and the game server).
using System;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Security.Cryptography;
using System.Text;

// The stand-in asset bundle is a zip with one entry per asset; the reader (the engine stand-in's AssetBundle)
// names each asset after its entry's file name without extension and types it by extension
// (.png Texture2D, .wav/.ogg AudioClip, anything else TextAsset).
internal static class AssetBundleWriter
{
	// A zip of the given entries (path in the zip, bytes), in that order.
	public static byte[] Zip(params (string path, byte[] data)[] entries)
	{
		var ms = new MemoryStream();
		using (var zip = new ZipArchive(ms, ZipArchiveMode.Create, true)) {
			foreach ((string path, byte[] data) in entries) {
				using (Stream s = zip.CreateEntry(path, CompressionLevel.Fastest).Open()) s.Write(data, 0, data.Length);
			}
		}
		return ms.ToArray();
	}

	// AvoEx's byte format with the stand-in key (setting STANDIN_AES_KEY, default text "stand-in aes key"):
	// a random 16-byte IV, then AES-128-CBC/PKCS7 with the first 16 bytes of SHA-256 of the key text.
	public static byte[] Encrypt(byte[] plain)
	{
		string text = Environment.GetEnvironmentVariable("STANDIN_AES_KEY");
		if (string.IsNullOrEmpty(text)) text = "stand-in aes key";
		using (var aes = Aes.Create()) {
			aes.Key = SHA256.HashData(Encoding.UTF8.GetBytes(text)).AsSpan(0, 16).ToArray();
			aes.GenerateIV();
			return aes.IV.Concat(aes.EncryptCbc(plain, aes.IV, PaddingMode.PKCS7)).ToArray();
		}
	}

	// The game's encrypted asset file at path, as its loaders read it: a bundle holding a TextAsset named after the
	// file (name without extension) whose bytes are the encryption of an inner bundle of the given assets.
	public static byte[] AesAsset(string path, params (string path, byte[] data)[] assets)
	{
		return Zip((Path.GetFileNameWithoutExtension(path) + ".bytes", Encrypt(Zip(assets))));
	}

	// The folder 001_Belredor/<folder> found above the program or the current directory; null if there is none.
	public static string Source(string folder)
	{
		foreach (string start in new[] { AppContext.BaseDirectory, Directory.GetCurrentDirectory() })
			for (DirectoryInfo dir = new DirectoryInfo(start); dir != null; dir = dir.Parent) {
				string d = Path.Combine(dir.FullName, "001_Belredor", folder);
				if (Directory.Exists(d)) return d;
			}
		return null;
	}
}
