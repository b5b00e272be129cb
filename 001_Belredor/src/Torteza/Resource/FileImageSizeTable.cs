/*
 * Keeps a path-to-size table for cached images, loaded lazily from imagesize.json in the cache
 * folder on the first GetSize or AddSize call. The downloader adds a size and calls Save for each
 * image it stores, and the local loader reads sizes back with GetSize to build its textures.
 */
using UnityEngine;
using System.IO;
using System.Text;
using System.Collections.Generic;
using MiniJSON;

namespace Torteza.Resource
{

	/// <summary>
	/// ファイルキャッシュをしたimage型のサイズを記録して取得できるクラス
	/// </summary>
	public class FileImageSizeTable
	{
		// パスから画像サイズを取得
		static Dictionary<string , Vector2> table = null;

		public static Vector2 GetSize(string path)
		{
			if (table == null)
			{
				LoadTableInfo();
			}

			// An unknown path gives (0, 0), which makes the loaders' CreateImageTexture return
			// null.
			if (table.ContainsKey(path))
			{
				return table[path];
			}
			return Vector2.zero;
		}

		/// <summary>
		/// キャッシュテーブルへ保存する、既存の場合は上書き。
		/// </summary>
		/// <param name="path">Path.</param>
		/// <param name="size">Size.</param>
		public static void AddSize(string path , Vector2 size)
		{
			if (table == null)
			{
				LoadTableInfo();
			}

			if (table.ContainsKey(path))
			{
				table.Remove(path);
			}
			table.Add(path , size);
		}

		/// <summary>
		/// 画像サイズのテーブルをキャッシュ場所へ保存する
		/// </summary>
		public static void Save()
		{
			if (table == null)
			{
				return;
			}

			// The JSON is built by hand as {"path":{"x":w,"y":h}, ...}, one entry per line, with
			// keys written as given.
			StringBuilder data = new StringBuilder();

			if (table != null)
			{
				data.Append("{\n");
				int count = 0;
				foreach (var dat in table)
				{
					if (count > 0)
					{
						data.Append( ",\n");
					}

					data.Append("\"");
					data.Append(dat.Key);
					data.Append("\"");
					data.Append(":{");
					data.Append("\"x\":");
					data.Append(dat.Value.x);
					data.Append(",");
					data.Append("\"y\":");
					data.Append(dat.Value.y);
					data.Append("}");

					count++;	
				}
				data.Append("\n}");
			}
			string jsonString = data.ToString();

			//json保存
			string path = GetFilePath();
			// The old file is deleted before writing and write errors are ignored, so after a
			// failed Save the table exists only in memory.
			if (System.IO.File.Exists(path))
				File.Delete(path);

			try
			{
				FileStream fs = System.IO.File.Create(path);
				StreamWriter sw = new StreamWriter( fs );
				sw.Write( jsonString );
				sw.Close();
				fs.Close();
			}
			catch (System.Exception)
			{
				//保存失敗
			}
		}


		/// <summary>
		/// ディレクトリにjsonで保存されたサイズテーブルを読み込んで、キャッシュしておく
		/// </summary>
		private static void LoadTableInfo()
		{
			// The table is created before reading, so a missing file or a non-object JSON still
			// leaves an empty table and no reload later.
			table = new Dictionary<string, Vector2>();

			string saveFilePath = GetFilePath();
			if (System.IO.File.Exists(saveFilePath))
			{
				string jsonString = System.IO.File.ReadAllText(saveFilePath, System.Text.Encoding.UTF8);
				object json = MiniJSON.Json.Deserialize(jsonString);
				var jsonDictionary = json as System.Collections.IDictionary;
				if (jsonDictionary == null)
				{
					return;
				}

				// An empty table is kept if the file is not a JSON object.
				foreach (var key in jsonDictionary.Keys)
				{
					string filepath = key.ToString();
					System.Collections.IDictionary sizejson = jsonDictionary[filepath] as System.Collections.IDictionary;
					// Values that are not objects are skipped; a missing x or y reads as 0.
					if (sizejson != null)
					{
						Vector2 size = new Vector2(JsonAccessor.TryGetValueJ(sizejson, "x", 0),JsonAccessor.TryGetValueJ(sizejson, "y", 0));
						table.Add(filepath, size);
					}
				}
			}
		}

		/// <summary>
		/// キャッシュ場所の取得
		/// </summary>
		/// <returns>The file path.</returns>
		private static string GetFilePath()
		{
			string path = ResourceManager.GetCachePath() + "imagesize.json";
			return path;
		}
	}
}
