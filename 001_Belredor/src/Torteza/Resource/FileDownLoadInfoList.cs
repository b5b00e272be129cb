/*
 * Tracks which downloadable resource files need fetching by comparing a server file list with a
 * cached copy. Initialize reads the cached list into downloadFileInfo. UpdateFileList fetches the
 * server list, saves it as a temporary cache file and reads it into tempFileInfo, marking in
 * updateFileInfo every file that is new or has a later updatedAt. Loaders that ask while the list
 * is downloading are queued and started once it succeeds or fails. RemoveUpdatedFile moves a
 * file's server entry into the cached list and rewrites that list on disk.
 */
using System;
using System.IO;
using UnityEngine;
using System.Text;
using System.Globalization;
using MiniJSON;
using System.Collections;
using System.Collections.Generic;
using Torteza.Net;

namespace Torteza.Resource
{
	public class FileDownLoadInfoList
	{
		private class FileInfo
		{
			public string hash;
			public DateTime updatedAt = DateTime.MinValue;
			public double fileSizeMB;

			public void Parse(IDictionary dic)
			{
				this.hash = JsonAccessor.TryGetValueJ(dic, "hash", string.Empty);
				string timeStr = JsonAccessor.TryGetValueJ(dic, "updatedAt", string.Empty);
				if (!string.IsNullOrEmpty(timeStr))
				{
					// A timestamp the current culture cannot read is parsed with the invariant
					// culture; an empty one leaves DateTime.MinValue, which any real time compares
					// as later than.
					if (!DateTime.TryParse(timeStr, out this.updatedAt))
					{
						this.updatedAt = DateTime.Parse(timeStr, CultureInfo.InvariantCulture);
					}
				}
				else
				{
					this.updatedAt = DateTime.MinValue;
				}

				string fileSizeMBStr = JsonAccessor.TryGetValueJ(dic, "fileSizeMB", string.Empty);
				if(!string.IsNullOrEmpty(fileSizeMBStr))
				{
					double fileSizeMB = 0;
					// An unreadable size keeps the previous value, which is 0 for a new entry.
					if(double.TryParse(fileSizeMBStr, out fileSizeMB))
					{
						this.fileSizeMB = fileSizeMB;
					}
				}
				else
				{
					this.fileSizeMB = 0;
				}
			}
		}

		const string LIST_FILE_NAME = "download_files.json";
		const string TEMP_FILE_NAME = "download_files_temp.json";

		/// <summary>
		/// Entries from the saved list; this is the baseline that server timestamps are compared
		/// against.
		/// </summary>
		private static Dictionary<string, FileInfo> downloadFileInfo = new Dictionary<string, FileInfo>();
		private static Dictionary<string, FileInfo> tempFileInfo = new Dictionary<string, FileInfo>();
		/// <summary>
		/// Set of files that need downloading; only the keys are used.
		/// </summary>
		private static Dictionary<string, bool> updateFileInfo = new Dictionary<string, bool>();

		private static bool isDownloadingFileList = false;
		private static IHttpData listData = null;

		private static List<FileDownLoader> cacheLoaderList = new List<FileDownLoader>();

		private static bool hasListInCache = false;

		public static void Initialize()
		{
			DeleteTemp();
			// The load runs with isFirstLoad true after hasListInCache is set, so this pass fills
			// downloadFileInfo without marking any file for update.
			if (ResourceManager.ExitsCache(LIST_FILE_NAME, false) == true)
			{ // ファイルリストキャッシュが存在するなら
				hasListInCache = true;
				LoadFileInfoFromCache(true, false);
			}
		}

		public static void DeleteTemp()
		{
			if(ResourceManager.ExitsCache(TEMP_FILE_NAME, false) == true)
			{ // テンポラリが存在するなら
				ResourceManager.DeleteCache(TEMP_FILE_NAME, true);
			}
		}

		public static bool isUpdatedFile(string fileName)
		{
			bool isUpdated = updateFileInfo.ContainsKey(fileName);
			return isUpdated;
		}

		public static void RemoveUpdatedFile(string fileName)
		{
			string file = fileName;
			// Promotion needs an entry in tempFileInfo: a file that is marked but absent there is
			// only unmarked, and the saved list keeps its old entry.
			if(updateFileInfo.ContainsKey(file) == true)
			{ // ファイルがアップデート対象に含まれているなら
				updateFileInfo.Remove(file);
				if(tempFileInfo.ContainsKey(file) == true)
				{ // テンポラリ側から情報が取れるなら
					if (downloadFileInfo.ContainsKey(file) == true)
					{
						downloadFileInfo.Remove(file);
					}
					// Replacing the entry and rewriting the list file records the file as current,
					// so a later server list marks it again only if its timestamp moves on.
					downloadFileInfo.Add(file, tempFileInfo[file]);
					RemakeInfoFile();
					tempFileInfo.Remove(fileName);
				}
			}
		}

		public static void UpdateFileList(FileDownLoader _startLoader)
		{
			// While a list request is in flight, further loaders are queued and started with the
			// first one, and no second request is made.
			if (isDownloadingFileList)
			{
				cacheLoaderList.Add(_startLoader);
				return;
			}

			cacheLoaderList.Clear();

			if (_startLoader != null)
			{
				cacheLoaderList.Add(_startLoader);
			}

			// ファイルリスト更新のリクエスト、リクエスト中のフラグを立てておく
			string reqURL = AppConfig.ResourceFileURL  + "/" + AppConfig.GetPlatformFolderName()  + "/download_files.json";
			listData = Torteza.Net.Http.Request(reqURL, null, null, OnListSuccess, null, OnListError, true);

			isDownloadingFileList = true;
		}

		private static void OnListSuccess(IHttpData httpObj)
		{
			ResourceManager.SaveCache(TEMP_FILE_NAME, httpObj.Bytes);

			// With no saved list, every file in the server list is marked for update; otherwise
			// entries are compared with downloadFileInfo.
			if (!hasListInCache)
			{
				LoadFileInfoFromCache(true, true);
			}
			else
			{
				LoadFileInfoFromCache(false, true);
			}
			// Queued loaders start only after the new markings exist, so their checks see the
			// current list.
			StartCacheLoaders();
			isDownloadingFileList = false;
		}

		private static void OnListError(IHttpData httpObj)
		{
			// A failed list download still starts the queued loaders, which then work from
			// whatever was marked before.
			StartCacheLoaders();
			isDownloadingFileList = false;
		}

		private static void LoadFileInfoFromCache(bool isFirstLoad, bool isUseTemp)
		{
			string path;
			if (isUseTemp)
			{ // テンポラリを使うなら
				path = ResourceManager.GetCachePath() + TEMP_FILE_NAME;
			}
			else
			{
				path = ResourceManager.GetCachePath() + LIST_FILE_NAME;
			}

			if (System.IO.File.Exists(path) == false)
			{
				return;
			}

			string dataJson = System.IO.File.ReadAllText(path, Encoding.UTF8);
			IDictionary dic = Json.Deserialize(dataJson) as IDictionary;

			if (dic != null)
			{
				// 一時記録用辞書
				Dictionary<string, FileInfo> all = new Dictionary<string, FileInfo>();

				// ファイル毎の判定
				foreach (var key in dic.Keys)
				{
					string fileName = key.ToString();
					IDictionary fileDic = dic[fileName] as IDictionary;
					FileInfo info = null;
					if (fileDic != null)
					{
						info = new FileInfo();
						info.Parse(fileDic);
						all.Add(fileName, info);
					}

					if (info != null)
					{ // 情報が取得できたなら
						if (isFirstLoad == false)
						{ // 最初の読み込みじゃないなら
							if (downloadFileInfo.ContainsKey(fileName) == true)
							{ // 登録済みの情報が存在するなら
                                DateTime cachedTime = downloadFileInfo[fileName].updatedAt;
								// For example, a cached 10:00 and a server 11:00 mark the file,
								// while an equal or earlier server time does not.
								if (info.updatedAt > cachedTime)
								{ // 時間で比較
									if (updateFileInfo.ContainsKey(fileName) == false)
									{ // 登録されていなかったら
										updateFileInfo.Add(fileName, true);
									}
								}

							} // ダウンロードするとき
							else if (updateFileInfo.ContainsKey(fileName) == false)
							{ // まだ登録されていなかったら
								// A file the saved list does not know yet is marked.
								updateFileInfo.Add(fileName, true);
							}
						}
						else if (hasListInCache == false
							&& updateFileInfo.ContainsKey(fileName) == false)
						{ // 初回起動でキャッシュが無いなら
							updateFileInfo.Add(fileName, true);
						}
					}
				}
				// 記録用辞書に記録しておく
				if (isUseTemp)
				{
					// The whole dictionary is replaced, so entries missing from the newly read
					// list are dropped.
					tempFileInfo = all;
				}
				else
				{
					downloadFileInfo = all;
				}
			}

		}

		private static void StartCacheLoaders()
		{
			int loaderCnt = 0;
			foreach (FileDownLoader loader in cacheLoaderList)
			{
				bool result = loader.RequestCache();
				if (result)
				{
					loaderCnt += 1;
				}
			}
			cacheLoaderList.Clear();

			// When no queued loader returned true, the temporary list file is deleted;
			// tempFileInfo in memory is kept.
			if (loaderCnt == 0)
			{
				DeleteTemp();
			}
		}

		public static void RemoveVoiceFileInfo()
		{
			if(downloadFileInfo.Count > 0)
			{
				Dictionary<string, FileInfo> next = new Dictionary<string, FileInfo>();
				foreach(var file in downloadFileInfo.Keys)
				{
                    // Entries under the voice/ prefix are dropped and the list file is rewritten,
                    // so those files are no longer recorded as downloaded.
                    if (!file.StartsWith ("voice/")) {
						next.Add (file, downloadFileInfo[file]);
					}
				}
				downloadFileInfo = next;
				RemakeInfoFile();
			}
		}

		private static void RemakeInfoFile()
		{
			Dictionary<string, IDictionary> writeDic = new Dictionary<string, IDictionary>();
			foreach (var key in downloadFileInfo.Keys)
			{
				FileInfo fileInfo = downloadFileInfo[key];
				Dictionary<string, System.Object> dic = new Dictionary<string, object>();
				dic.Add("hash", fileInfo.hash);
				// Timestamps are written with DateTime.ToString in the current culture and read back
				// with it first, then with the invariant culture.
				dic.Add("updatedAt", fileInfo.updatedAt.ToString());
				dic.Add ("fileSizeMB", fileInfo.fileSizeMB.ToString ());
				writeDic.Add(key, dic);
			}

			string dataJson = Json.Serialize(writeDic);

			string path = ResourceManager.GetCachePath() + LIST_FILE_NAME;

			// The old file is deleted before WriteAllText creates it again.
			if (System.IO.File.Exists(path) == true)
			{ // ファイルリストキャッシュが存在するなら削除
				System.IO.File.Delete(path);
			}
			// ファイルリストのキャッシュを作りなおす
			System.IO.File.WriteAllText(path, dataJson, Encoding.UTF8);
			// Later server lists are then compared against this file instead of marking every
			// file.
			hasListInCache = true;
		}
	}
}
