/*
 * Loads a localized word table once, picking the file from serverTarget. When a cached JSON exists
 * it loads asynchronously and registers a Main per-frame job that fills the table when done;
 * otherwise it reads the bundled text at once. Until an async load completes, HasWord is false and
 * GetWord returns its fallback.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

namespace Torteza
{
	using Torteza.Net;
	using Torteza.Resource;

	internal class Localize
	{
		private static Dictionary<int, string> fileDictionary = new Dictionary<int, string>
		{
			{NativeSystemInfo.SERVER_TARGET_JAPAN, "Japanese"},
			{NativeSystemInfo.SERVER_TARGET_AMERICA, "English"}
		};

		private static bool isInitialized = false;
		private static IDictionary wordDictionary = null;
		/// <summary>
		/// Assigned only here, so Initialize always looks up the Japanese entry.
		/// </summary>
		private static int serverTarget = NativeSystemInfo.SERVER_TARGET_JAPAN;

		private static AesBaseFileLoader cacheFileLoader = null;

		public static void Initialize()
		{
			if (isInitialized)
				return;

			string fileName = fileDictionary[serverTarget];
			string cacheFileName = "json/" + fileName + ".json";
			string localFileName = "Json/Localize/" + fileName;

			// A cached file takes priority over the bundled asset.
			if (ResourceManager.ExitsCache(cacheFileName, false))
			{
				cacheFileLoader = ResourceManager.LoadCacheAsync(cacheFileName);

				Main.RegistProceses(_UpdateCacheJson);
			}
			else
			{
				TextAsset text = ResourceManager.LoadLocalText(localFileName) as TextAsset;
				wordDictionary = MiniJSON.Json.Deserialize(text.text) as IDictionary;
			}

			isInitialized = true;
		}

		public static bool HasWord(string key)
		{
			return wordDictionary != null && wordDictionary.Contains(key);
		}

		/// <summary>
		/// Example: a missing key with default "OK" returns "OK", and with a null or empty default
		/// returns "[Warning] None Word".
		/// </summary>
		public static string GetWord(string key, string defaultWord = null)
		{
			if (!isInitialized)
				Initialize();

			if (HasWord(key))
				return wordDictionary[key] as string;

			if (!string.IsNullOrEmpty(defaultWord))
				return defaultWord;

			return "[Warning] None Word";
		}

		// 強制リロードデータファイルを再ロードする
		public static void ReloadDictionary()
		{
			// 初期化しなおす
			isInitialized = false;
			// Rebuilds the word table from scratch, going through the cache check again.
			Initialize();
		}

		// 読み込みが終わるまでfalseを返し 終わると true を返す
		private static bool _UpdateCacheJson()
		{
			// Returning true removes the job from Main's list. A failed load keeps the previous
			// table, and only the first TextAsset is parsed.
			if (cacheFileLoader != null)
			{
				if (cacheFileLoader.IsDone())
				{
					if (cacheFileLoader.IsError())
					{
					}
					else
					{
						TextAsset[] textAssets = cacheFileLoader.GetTextAssets();

						if (textAssets != null)
						{
							string jsonStr = textAssets[0].text;
							wordDictionary = MiniJSON.Json.Deserialize(jsonStr) as IDictionary;
						}
					}

					cacheFileLoader = null;
				}
				else
				{
					return false;
				}
			}

			return true;
		}
	}
}
