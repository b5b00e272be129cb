using UnityEngine;
using System;
using System.Collections.Generic;
using System.IO;
using Ionic.Zip;
using AvoEx;

namespace Torteza.Resource
{
	/// <summary>
	/// Downloads every pack file sharing one base name in sequence, decrypts each, saves it to the
	/// cache and then extracts its zip entries a few per frame from Update. Progress is split into
	/// a download share and an unpack share per pack.
	/// </summary>
	public class AesPackFileLoader : AesBaseFileLoader
	{
		private const int RETRY_REQUEST_MAX = 3;
		/// <summary>
		/// Number of zip entries extracted per Update call, so unpacking a large pack is spread
		/// over many frames.
		/// </summary>
		private const int UNPACK_ONE_SET_COUNT = 5;
		/// <summary>
		/// Share of one pack's progress given to the download; the unpack share below fills the
		/// rest, so the two add up to 1.
		/// </summary>
		private const float DOWNLOAD_PROGRESS_WAIT = 0.7f;
		private const float UNPACK_PROGRESS_WAIT = 0.3f;


		/// <summary>
		/// コールバック
		/// Callback
		/// </summary>
		public List<Action< bool, AesBaseFileLoader >> OnResult = new List<Action<bool, AesBaseFileLoader>>();

		/// <summary>
		/// 終了フラグ
		/// End Flag
		/// </summary>
		bool isDone = true;
		/// <summary>
		/// エラー
		/// error
		/// </summary>
		bool isError;
		/// <summary>
		/// エラー内容
		/// Error message
		/// </summary>
		string errorMsg = string.Empty;
		/// <summary>
		/// シーン毎にキャッシュする
		/// Cache In Scene
		/// </summary>
		bool isCacheInScene;
		/// <summary>
		/// Bundle でキャッシュする
		/// Cache In Bundle
		/// </summary>
		bool isCacheBundle;
		/// <summary>
		/// 色数係数リスト
		/// Color number factor list
		/// </summary>
		List<int> colorList = new List<int>();
		/// <summary>
		/// テキストアセット
		/// Text Assets
		/// </summary>
		TextAsset[] textAssets;
		/// <summary>
		/// オーディオクリップ
		/// Audio Clips
		/// </summary>
		AudioClip[] audioClips;
		/// <summary>
		/// raw直接
		/// row file
		/// </summary>
		Texture2D[] textures;
		/// <summary>
		/// 
		/// base path of load file
		/// </summary>
		private string basePath = string.Empty;
		/// <summary>
		/// タイムアウトしていたか
		/// is time out
		/// </summary>
		bool isTimeOut;
		/// <summary>
		/// ファイルパス
		/// File Path
		/// </summary>
		private string filePath = string.Empty;
		/// <summary>
		/// フルURL
		/// Full Path
		/// </summary>
		private string fullPath = string.Empty;

		/// <summary>
		/// Assetの WWW
		/// WWW of asset
		/// </summary>
		WWW assetWWW;
		/// <summary>
		/// ローカルキャッシュパス(プラットフォーム＋バージョン)
		/// Local cache path ( platform + version )
		/// </summary>
		private string localCachePath = string.Empty;
		/// <summary>
		/// タイムアウト
		/// time out
		/// </summary>
		DateTime timeOut = DateTime.MaxValue;
		/// <summary>
		/// リトライカウント
		/// retry count
		/// </summary>
		int retryCount;
		/// <summary>
		/// 進捗保存用
		/// Save progress
		/// </summary>
		float beforeProgress;
		/// <summary>
		/// パックファイルリスト
		/// pack file list
		/// </summary>
		List<string> packFilePathList = new List<string>();
		/// <summary>
		/// パックファイルインデックス
		/// pack file index
		/// </summary>
		int packFileIndex;
		/// <summary>
		/// 参照カウント
		/// reference count
		/// </summary>
		int referenceCnt = 0;
		/// <summary>
		/// Wwwリクエストの遅延対策用カウンタ
		/// Wait request counter
		/// </summary>
		int waitRequestFrame = 0;
		/// <summary>
		/// ダウンロードバイト
		/// download bytes
		/// </summary>
		byte[] downloadBytes;
		/// <summary>
		/// パックファイル進捗テーブル
		/// pack file progress table
		/// </summary>
		Dictionary<string, float> packFileProgressTable = new Dictionary<string, float>();
		/// <summary>
		/// 現在の進捗
		/// current progress
		/// </summary>
		float currentProgress;
		/// <summary>
		/// 一つのパックファイルの進捗の待ち時間
		/// Waiting time of progress of one pack file
		/// </summary>
		float onePackProgressWait = 1;
		/// <summary>
		/// Zip解凍パスファイル
		/// Zip decompression pass file
		/// </summary>
		ZipFile zipFileObj;
		/// <summary>
		/// デバック用の進行度
		/// Progress for debugging
		/// </summary>
		float debugProgress = 0f;

		string packFilePrefix = string.Empty;

		string zipFilePath = string.Empty;
		int zipFileIndex = -1;


		/// <summary>
		/// 処理が終わっているかを返します
		/// It returns isDone is already done 
		/// </summary>
		/// <returns><c>true</c> if this instance is done; otherwise, <c>false</c>.</returns>
		public override bool IsDone()
		{
			return isDone;
		}
		/// <summary>
		/// エラーがありますかを返します
		/// It returns isError is already done 
		/// </summary>
		/// <returns><c>true</c> if this instance is error; otherwise, <c>false</c>.</returns>
		public override bool IsError()
		{
			return isError;
		}
		/// <summary>
		/// シーン毎かを返します
		/// It returns is it cache in scene already done 
		/// </summary>
		/// <returns><c>true</c> if this instance is cache in scene; otherwise, <c>false</c>.</returns>
		public override bool IsCacheInScene()
		{
			return isCacheInScene;
		}
		/// <summary>
		/// エラー内容を返します
		/// It returns the already done error details
		/// </summary>
		/// <returns>The error message.</returns>
		public override string GetErrorMessage()
		{
			return errorMsg;
		}
		/// <summary>
		/// タイムアウトはありますか
		/// is timeout
		/// </summary>
		/// <returns><c>true</c> if this instance is time out; otherwise, <c>false</c>.</returns>
		public override bool IsTimeOut()
		{
			return isTimeOut;
		}

		/// <summary>
		/// パックファイルではこれが Nullです
		/// Null for that.
		/// </summary>
		/// <returns>The asset bundle.</returns>
		public override AssetBundle GetAssetBundle()
		{
			return null;
		}
		/// <summary>
		/// すでにデコードされたイメージを返します
		/// get image
		/// 1枚目を返します
		/// return the first one
		/// </summary>
		/// <returns>The image.</returns>
		public override Texture2D GetImage()
		{
			if( textures != null )
			{
				return textures[0];
			}
			return null;
		}
		/// <summary>
		/// packfile には無効。
		/// </summary>
		/// <returns>The image by name.</returns>
		public override Texture2D GetImageByName(string name)
		{
			return null;
		}
		/// <summary>
		/// すでにデコードされた配列イメージを返します
		/// get image List
		/// </summary>
		/// <returns>The images.</returns>
		public override Texture2D[] GetImages()
		{
			return textures;
		}
		/// <summary>
		/// テキストアセットを返します
		/// get Text Assets
		/// </summary>
		/// <returns>The text asset.</returns>
		public override TextAsset[] GetTextAssets()
		{
			return textAssets;
		}
		/// <summary>
		/// オーディオクリップを返します
		/// get Audio Clips
		/// </summary>
		/// <returns>The audio clips.</returns>
		public override AudioClip[] GetAudioClips()
		{
			return audioClips;
		}
		/// <summary>
		/// 色数リストを返します
		/// Get Color number list
		/// </summary>
		/// <returns>The color number list.</returns>
		public override List<int> GetColorNumberList()
		{
			return colorList;
		}
		/// <summary>
		/// 進捗を返します
		/// get progress
		/// </summary>
		/// <returns>The progress.</returns>
		public override float GetProgress()
		{
			// Each finished pack counts as 1 and the current pack adds its 0..1 progress. Example:
			// 4 packs, 2 finished, current at 0.5 gives (2 + 0.5) / 4 = 0.625. With no packs the
			// raw current progress is returned.
			float progress = 0f;
			if (packFilePathList.Count > 0)
			{
				float max = (float)(1f * packFilePathList.Count);

				// The table gets one entry per finished pack, so once it reaches the list size all
				// packs are done and progress is pinned to 1.
				if (packFileProgressTable.Count < packFilePathList.Count)
				{
					float current = (float)((float)packFileProgressTable.Count * 1) + currentProgress;
					progress = current / max;
				}
				else
				{
					progress = 1f;
				}
			}
			else
			{
				progress = currentProgress;
			}
			debugProgress = progress;

			return progress;
		}
		/// <summary>
		/// 設定している現在のpackFile数を返します
		/// ダウンロード用
		/// </summary>
		public int GetPackFileCurrentCount()
		{
			return packFileIndex;
		}
		/// <summary>
		/// 設定しているpackFile数を返します
		/// ダウンロード用
		/// </summary>
		public int GetPackFileMaxCount()
		{
			return packFilePathList.Count;
		}

		/// <summary>
		/// zipFileIndex is -1 whenever no zip is open, since DisposeZipFile resets it.
		/// </summary>
		public bool IsUnpacking()
		{
			if (zipFileIndex < 0)
				return false;
			return true;
		}

		/// <summary>
		/// 廃棄する
		/// Dispose this instance
		/// </summary>
		/// <returns>The dispose.</returns>
		public override void Dispose(bool unloadFromManager = true)
		{
			// When the manager reports that this was not the last release, the instance keeps its
			// resources and returns early.
			if (unloadFromManager)
			{
				bool singleUnload = ResourceManager.UnloadAssetFile(this);
				if(!singleUnload)
					return;
			}

			if (assetWWW != null)
			{
				assetWWW.Dispose();
				assetWWW = null;
			}
			if (textures != null)
			{
				for (int i = 0; i < textures.Length; ++i)
				{
					textures[i] = null;
				}
				textures = null;
			}
			if (textAssets != null)
			{
				for (int i = 0; i < textAssets.Length; ++i)
				{
					textAssets[i] = null;
				}
				textAssets = null;
			}

			colorList.Clear();
		}
		/// <summary>
		/// 要求を行います
		/// Request
		/// </summary>
		/// <param name="_filePath">
		/// パックファイルのパス。最後の "_" 以降を除いた名前で、更新対象のパックファイルを全て要求します。
		/// Pack file path. All pack files sharing the name before the last "_" are requested.
		/// </param>
		/// <param name="_cacheInScene">Cache type</param>
		/// <param name="_fileName">file name in bundle</param>
		/// <param name="_cacheBundle">is cache bundle file</param> 
		public override void Request(string _filePath, string _fileName = null, bool _cacheInScene = false, bool _cacheBundle = false)
		{
			basePath = _filePath;
			isCacheInScene = _cacheInScene;
			isCacheBundle = _cacheBundle;

			// The suffix after the last "_" is dropped to get the shared name. A name with no "_"
			// makes LastIndexOf return -1 and Substring throw.
			string fileName = System.IO.Path.GetFileNameWithoutExtension(_filePath);
			fileName = fileName.Substring(0,fileName.LastIndexOf("_"));

			string firstRequestFilePath = string.Empty;

			string directoryName = System.IO.Path.GetDirectoryName(_filePath);
			if(string.IsNullOrEmpty(directoryName)){
				firstRequestFilePath = fileName;
			}else{
				firstRequestFilePath = directoryName +"/"+ fileName;
			}

			// An empty list ends the request at once as done without error, so callers see success
			// with nothing loaded.
			packFilePathList = ResourceManager.GetUpdateAssetPathList(firstRequestFilePath);

			if (packFilePathList.Count > 0)
			{
				// The first download starts before isDone is cleared, so Update picks it up on the
				// next frame.
				RequestPackFileAt(0);
				isDone = false;
				packFileProgressTable.Clear();
				// Example: 4 packs gives 0.25 per pack.
				onePackProgressWait = 1f / (float)packFilePathList.Count;

				isError = false;
			}
			else
			{
				isDone = true;
				isError = false;
			}
		}
		/// <summary>
		/// パックファイルを indexで要求
		/// </summary>
		private void RequestPackFileAt(int index)
		{
			packFileIndex = index;
			filePath = packFilePathList[packFileIndex];
			
			string url = AppConfig.ResourceFileURL + "/";
			// The platform folder and version segment are fixed here, unlike the server loader,
			// which asks AppConfig for the platform folder.
			localCachePath = "android" + "/";
			localCachePath = localCachePath + "1_0/" + filePath;
			fullPath = url + localCachePath;
				
			assetWWW = new WWW(fullPath);
			// The 30 second timeout is pushed forward in UpdateWWW whenever download progress
			// grows, so it only fires after 30 seconds with no progress.
			timeOut = DateTime.Now.AddSeconds(30);
			beforeProgress = 0f;
		}
		/// <summary>
		/// ファイルパスを返します
		/// get file path
		/// </summary>
		/// <returns>The file path.</returns>
		public override string GetFilePath()
		{
			return basePath;
		}
		/// <summary>
		/// URLを返します
		/// Get URL
		/// </summary>
		/// <returns>The UR.</returns>
		public override string GetURL()
		{
			return fullPath;
		}
		/// <summary>
		/// 参照カウントを増やす
		/// Increment Reference
		/// </summary>
		/// <returns>The reference.</returns>
		public override int IncrementReference()
		{
			referenceCnt += 1;
			return referenceCnt;
		}
		/// <summary>
		/// 参照カウントを減らす
		/// Decrement Reference
		/// </summary>
		/// <returns>The reference.</returns>
		public override int DecrementReference()
		{
			referenceCnt -= 1;
			return referenceCnt;
		}

		/// <summary>
		/// 参照カウントを返します
		/// Get Reference count
		/// </summary>
		/// <returns>The reference.</returns>
		public override int GetReferenceCount()
		{
			return referenceCnt;
		}
		/// <summary>
		/// コールバック実行用
		/// 参照されているActionを完了時に呼びます
		/// </summary>
		public override void OnDoneResult()
		{
			foreach (Action<bool, AesBaseFileLoader> action in OnResult)
			{
				action((!isError), this);
			}
		}


		/// <summary>
		/// 更新を行います
		/// Update
		/// </summary>
		public override void Update()
		{
			// The order of checks matters: a pending retry delay comes first, then an active
			// download, then unpacking. Only one stage runs per frame.
			if (isDone)
				return;

			if (waitRequestFrame > 0)
			{
				waitRequestFrame --;
				if (waitRequestFrame <= 0)
				{
					// The retry request is created only when the frame countdown reaches zero;
					// until then the frame returns without doing anything else.
					assetWWW = new WWW(fullPath);
					timeOut = DateTime.Now.AddSeconds(30);
					beforeProgress = 0f;
				}
				else
				{
					return;
				}
			}
			else if (assetWWW != null)
			{
				UpdateWWW();
			}
			else if (zipFileObj != null)
			{
				UpdateZipUnpack();
			}
		}

		/// <summary>
		/// 更新処理
		/// </summary>
		private void UpdateWWW()
		{
			// While downloading, progress only climbs to DOWNLOAD_PROGRESS_WAIT; UpdateZipUnpack
			// covers the rest.
			currentProgress = assetWWW.progress * DOWNLOAD_PROGRESS_WAIT;
			if (assetWWW.isDone)
			{
				if (!string.IsNullOrEmpty(assetWWW.error))
				{
					// A retry clears assetWWW and returns, so the dispose step below is skipped
					// for that request.
					bool isRequestRetry = ProcessRetry();
					if (isRequestRetry)
						return;

					errorMsg = string.Copy(assetWWW.error);
					ProcessErrorWWW();
				}

				if (!isError && assetWWW.bytes != null)
				{
					// The decrypted zip is written to the cache first and then opened from disk,
					// so unpacking reads the saved file rather than the download buffer.
					try
					{
						byte[] decryptedBytes = AvoEx.AesEncryptor.Decrypt(assetWWW.bytes);
						ResourceManager.SaveCache(filePath, decryptedBytes);
						Resources.UnloadUnusedAssets();
						string savePath = ResourceManager.GetCachePath() + filePath;
						zipFileObj = ZipFile.Read(savePath);
						zipFilePath = savePath;
						zipFileIndex = 0;
					}
					catch (Exception e)
					{
						DisposeZipFile();
						// Forgotten, so a later request downloads the pack again.
						ResourceManager.DeleteCache(filePath);
						isDone = true;
						isError = true;
						errorMsg = "Can't Read Pack File : " + e.Message;
					}
				}

				if (assetWWW != null)
				{
					assetWWW.Dispose();
					assetWWW = null;
				}
			}
			else
			{
				if (assetWWW.progress > beforeProgress)
				{
					timeOut = DateTime.Now.AddSeconds(30);
					beforeProgress = assetWWW.progress;
				}

				if (DateTime.Now > timeOut)
				{
					bool isRequestRetry = ProcessRetry();
					if (!isRequestRetry)
					{
						ProcessErrorWWW();
						errorMsg = "File ,TimeOut: " + filePath;
						isTimeOut = true;
					}
				}
			}
		}
		/// <summary>
		/// リトライ処理
		/// Process retry
		/// </summary>
		/// <returns><c>true</c>, if retry was processed, <c>false</c> otherwise.</returns>
		private bool ProcessRetry()
		{
			// retryCount is never reset between packs, so all packs of one request share the
			// budget of RETRY_REQUEST_MAX retries.
			if (retryCount < RETRY_REQUEST_MAX)
			{
				// The retry waits 10 frames before the request is recreated; timeOut is set to
				// MaxValue so no timeout fires during the wait.
				waitRequestFrame = 10;
				timeOut = DateTime.MaxValue;
				assetWWW = null;
				retryCount++;
				return true;
			}
			return false;
		}
		/// <summary>
		/// エラー処理
		/// </summary>
		private void ProcessErrorWWW()
		{
			isDone = true;
			isError = true;

			if (assetWWW != null)
			{
				assetWWW = null;
			}
		}

		/// <summary>
		/// 更新処理
		/// </summary> 
		private void UpdateZipUnpack()
		{
			//アプリからアクセスーるときのファイル名
			//the name of the file when I come to the app
			string saveZipPath = ResourceManager.GetCachePath() + filePath;
			//キャッシュ展開ディレクトリ
			//Cache expansion directory
			string unpackDirectory = Path.GetDirectoryName(saveZipPath);
			//相対パス
			//Relative path
			string relativeDir = Path.GetDirectoryName(filePath);
			int startIndex = zipFileIndex;
			// Example: at index 10 with 12 entries, endIndex is first 14 and is then clamped to
			// 11, so this frame extracts entries 10 to 11.
			int endIndex = zipFileIndex + UNPACK_ONE_SET_COUNT - 1;
			if (endIndex >= zipFileObj.Entries.Count)
				endIndex = zipFileObj.Entries.Count - 1;

			try
			{
				for (int i = startIndex; i <= endIndex; ++i)
				{
					var item = zipFileObj[i];
					// Every entry is checked before any write, so a name that resolves outside the
					// unpack directory stops the whole pack with an error.
					if (!IsInsideDirectory(unpackDirectory, item.FileName))
					{
						throw new IOException("Invalid entry path: " + item.FileName);
					}
					var path = unpackDirectory + "/" + item.FileName;
					var relativePath = relativeDir +"/"+ item.FileName;
					var sourcePath = path;
					// An existing file is deleted first so that Extract does not fail on a file
					// that is already there.
					if (System.IO.File.Exists(path))
					{
						File.Delete(path);
					}
					item.Extract(unpackDirectory);

					string fileName = relativeDir +"/"+ item.FileName;
					// relativePath and fileName are built the same way, so this rename branch does
					// not run with the current code.
					if (!relativePath.Equals(fileName))
					{
						var renameToPath = ResourceManager.GetCachePath() + fileName;
						if(System.IO.File.Exists(renameToPath))
						{
							File.Delete(renameToPath);
						}
						System.IO.File.Move(path, renameToPath);
						sourcePath = renameToPath;
					}

					ResourceManager.AddToCacheAssetList(item.FileName, false);
					zipFileIndex++;
				}
				// Example: 6 of 12 entries done gives 0.7 + 0.5 * 0.3 = 0.85.
				currentProgress = DOWNLOAD_PROGRESS_WAIT + ((float)zipFileIndex / (float)zipFileObj.Entries.Count * UNPACK_PROGRESS_WAIT);
				if( currentProgress > 1f )
					currentProgress = 1f;
				System.GC.Collect();
				Resources.UnloadUnusedAssets();
			}
			catch (Exception e)
			{
				// Any extraction failure ends the whole request; packs that were already unpacked
				// stay in the cache.
				DisposeZipFile();
				isDone = true;
				isError = true;
				errorMsg = "Can't Unpack Files : " + e.Message;
				return;
			}

			if (zipFileIndex >= zipFileObj.Entries.Count)
			{
				DisposeZipFile();
				// Add throws if the same path appears twice in the pack list.
				packFileProgressTable.Add(filePath, 1f);
				currentProgress = 0f;
				packFileIndex ++;
				if( packFileIndex < packFilePathList.Count )
				{
					RequestPackFileAt( packFileIndex );
				}
				else
				{
					// The cache asset list is saved only after the last pack has been unpacked.
					ResourceManager.SaveCacheAssetList();

					isDone = true;
					isError = false;
				}
			}
		}

		/// <summary>
		/// Both paths are made full and end with a separator, so a sibling such as "base2" does not
		/// pass as inside "base". Backslashes are turned into "/" before combining, so ".."
		/// segments written with either separator are resolved.
		/// </summary>
		private static bool IsInsideDirectory(string baseDirectory, string entryName)
		{
			char sep = Path.DirectorySeparatorChar;
			string baseFull = Path.GetFullPath(string.IsNullOrEmpty(baseDirectory) ? "." : baseDirectory);
			string baseWithSep = baseFull.TrimEnd(sep, Path.AltDirectorySeparatorChar) + sep;
			string normalizedName = entryName.Replace('\\', '/');
			string target = Path.GetFullPath(Path.Combine(baseWithSep, normalizedName));
			string targetWithSep = target.TrimEnd(sep, Path.AltDirectorySeparatorChar) + sep;
			return targetWithSep.StartsWith(baseWithSep, StringComparison.Ordinal);
		}

		private void DisposeZipFile()
		{
			if (zipFileObj != null)
			{
				zipFileObj.Dispose();
				zipFileObj = null;
			}
			zipFileIndex = -1;
			zipFilePath = string.Empty;
		}

		public override void AddResultCallback( Action< bool, AesBaseFileLoader > action )
		{
			OnResult.Add( action );
		}
	}
}
