// Stand-in for the game's file host (img_url): the download list, the packs and the files, made at request time from plain files.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text.Json.Nodes;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Http;

namespace GameServer {
	// Paths: /img/<platform>/1_0/<relative path>. The listed files are the word tables of 001_Belredor/Resources/Json/Localize
	// (json/<name>.json) and the parameter tables of 001_Belredor/StreamingAssets/params (params/<name>.bin from <name>.csv),
	// each as the game's encrypted asset; the packs hold them all under their relative paths. Any other path is missing art:
	// an encrypted asset holding blank textures (Blank).
	public static class Files {
		static readonly string[] Packs = { "pack_boot_01.bin", "pack_all_01.bin", "pack_full_01.bin" };	// Download's two, the debug resource manager's full pack

		public static async Task Handle(HttpContext ctx) {
			string[] parts = ctx.Request.Path.Value.Split('/', 5);
			if (parts.Length < 5 || parts[3] != "1_0" || parts[4] == "") {
				ctx.Response.StatusCode = 404;
				Program.Log(ctx.Request.Method + " " + ctx.Request.Path + " -> 404");
				return;
			}
			string rel = parts[4], what;
			SortedDictionary<string, string> listed = Listed();
			byte[] body;
			if (rel == "download_files.bin") {
				body = AssetBundleWriter.AesAsset(rel, ("download_files.json", System.Text.Encoding.UTF8.GetBytes(List(listed).ToJsonString())));
				what = "list of " + (listed.Count + Packs.Length) + " files";
			} else if (Packs.Contains(rel)) {
				body = AssetBundleWriter.Encrypt(AssetBundleWriter.Zip(listed.Select(f => (f.Key, Asset(f.Key, f.Value))).ToArray()));
				what = "pack of " + listed.Count + " files";
			} else if (listed.TryGetValue(rel, out string source)) {
				body = Asset(rel, source);
				what = "file";
			} else {
				body = AssetBundleWriter.AesAsset(rel, Blank(rel));
				what = "blank asset";
			}
			Program.Log(ctx.Request.Method + " " + ctx.Request.Path + " -> " + what + ", " + body.Length + " bytes");
			ctx.Response.StatusCode = 200;
			ctx.Response.ContentType = "application/octet-stream";
			await ctx.Response.Body.WriteAsync(body);
		}

		// Missing art: a blank texture named after the file. An avatar part's (avatar/spine/<mng_id>/<kind>_<mng_id>...) holds a
		// blank layer for each colour the part has in the game data, named as the loader reads colours (<kind>_NN), or one
		// layer without a colour.
		static (string, byte[])[] Blank(string rel) {
			string name = Path.GetFileNameWithoutExtension(rel);
			string[] dirs = rel.Split('/');
			if (dirs.Length != 4 || dirs[0] != "avatar" || dirs[1] != "spine" || !name.Contains("_" + dirs[2])) return new[] { (name + ".png", new byte[0]) };
			string kind = name.Substring(0, name.IndexOf("_" + dirs[2]));
			JsonNode part = State.Data["avatar_parts"].AsObject().Select(p => p.Value).FirstOrDefault(p => p["mng_id"].ToString() == dirs[2]);
			int[] colors = part?["colors"].AsArray().Select(c => c.GetValue<int>()).ToArray() ?? new int[0];
			return colors.Length == 0 ? new[] { (kind + ".png", new byte[0]) } : colors.Select(c => (kind + "_" + c.ToString("D2") + ".png", new byte[0])).ToArray();
		}

		// Relative path -> plain source file.
		static SortedDictionary<string, string> Listed() {
			var files = new SortedDictionary<string, string>(StringComparer.Ordinal);
			string words = AssetBundleWriter.Source("Resources/Json/Localize"), tables = AssetBundleWriter.Source("StreamingAssets/params");
			if (words != null)
				foreach (string f in Directory.GetFiles(words, "*.json")) files["json/" + Path.GetFileName(f)] = f;
			if (tables != null)
				foreach (string f in Directory.GetFiles(tables, "*.csv")) files["params/" + Path.GetFileNameWithoutExtension(f) + ".bin"] = f;
			return files;
		}

		static byte[] Asset(string rel, string source) {
			return AssetBundleWriter.AesAsset(rel, (Path.GetFileName(source), File.ReadAllBytes(source)));
		}

		// {path: {hash, updatedAt, fileSizeMB}}: updatedAt is the source file's time, so a file changes in the list when it is
		// edited and stays the same from run to run otherwise; a pack carries the newest time of the files it holds.
		static JsonObject List(SortedDictionary<string, string> listed) {
			var list = new JsonObject();
			DateTime newest = DateTime.MinValue;
			long total = 0;
			string hashes = "";
			foreach (var f in listed) {
				DateTime at = File.GetLastWriteTime(f.Value);
				long size = new FileInfo(f.Value).Length;
				string hash = Hash(File.ReadAllBytes(f.Value));
				if (at > newest) newest = at;
				total += size;
				hashes += hash;
				list[f.Key] = Info(hash, at, size);
			}
			foreach (string pack in Packs) list[pack] = Info(Hash(System.Text.Encoding.ASCII.GetBytes(hashes)), newest, total);
			return list;
		}

		static string Hash(byte[] data) {
			return Convert.ToHexString(SHA1.HashData(data)).ToLowerInvariant();
		}

		static JsonObject Info(string hash, DateTime updatedAt, long size) {
			return new JsonObject { ["hash"] = hash, ["updatedAt"] = updatedAt.ToString("yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture), ["fileSizeMB"] = (size / 1048576.0).ToString("0.######", CultureInfo.InvariantCulture) };
		}
	}
}
