/*
 * Downloads one file, or a numbered series of files, over HTTP into the resource cache, and
 * unpacks .zip downloads entry by entry into the same cache folder. Request starts a transfer, and
 * its success or error callback decides the next step. Plain files are saved at once. Zip files
 * are saved, reopened from disk and handed to UpdateUnpack through Main.RegistProceses, which
 * extracts up to 20 entries per call. For a series, RequestMulti queues the parts, and each
 * finished unpack requests the next part through NextMultiFileRequest. Failures end in
 * ToErrorStatus and successes in the WaitFinishDownload countdown; each calls the finish callback
 * at most once and then clears it.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using System.IO;
using Torteza.Net;
using Ionic.Zip;


namespace Torteza.Resource
{
	/// <summary>
	/// ファイルのダウンロード.zipもオッケーなやつ
	/// </summary>
	public class FileDownLoader : IResourceLoader
	{
		/// <summary>
		/// Maximum number of zip entries UpdateUnpack extracts in one call; 45 entries take three
		/// calls (20, 20, 5).
		/// </summary>
		private const int UNPACK_ONE_SET_COUNT = 20;
		/// <summary>
		/// Number of WaitFinishDownload calls that only count down before success is reported.
		/// </summary>
		private const int FINISH_DELAY_FRAME = 5;

		private bool isDone;
		private bool isError;
		private bool isFileNotFound;
		private IHttpData httpData;
		private ZipFile zipFileObj;
		private Action<bool, string> finishCallback;
		private int multiFileNumber;
		private int multiFileCount;
		private string filePath = string.Empty;
		private string zipFilePath = string.Empty;
		/// <summary>
		/// Index of the next zip entry to extract; -1 while no zip is open, 0 right after opening
		/// one.
		/// </summary>
		private int zipFileIndex = -1;
		/// <summary>
		/// Parts from RequestMulti still waiting to be requested; the head is removed as each part
		/// is requested.
		/// </summary>
		private List<MultiFileData> multiFileList = new List<MultiFileData>();
		private bool isEnabledJs = true;
		private string cacheCustomSaveDir = string.Empty;
		/// <summary>
		/// Width and height of the last image saved or unpacked; stays zero for non-image files,
		/// which makes CreateImageTexture return null.
		/// </summary>
		private Vector2 imageSize = Vector2.zero;

		protected internal FileDownLoader()
		{
		}

		#region プロパティ 

		/// <summary>
		/// ロード終了しているか
		/// </summary>
		public bool IsDone
		{ 
			get{return isDone;}
		}
			
		/// <summary>
		/// ロード中にエラーがあったか
		/// </summary>
		public bool IsError
		{ 
			get{return isError;} 
		}

		/// <summary>
		/// ファイルが見つからなかったか　※onerrorが呼ばれた要因が
		/// </summary>
		public bool IsFileNotFound
		{ 
			get{return isFileNotFound;} 
		}

		/// <summary>
		/// 取得したバイト情報
		/// </summary>
		public byte[] Bytes
		{ 
			// Always null; downloaded data is written to the cache, not kept here.
			get{return null;} 
		}
		#endregion

		/// <summary>
		/// 廃棄
		/// </summary>
		public void Dispose()
		{
			httpData = null;
		}


		/// <summary>
		/// 現在のマルチ番号を取得
		/// </summary>
		/// <returns>The current multi number.</returns>
		public int GetCurrentMultiNumber()
		{
			return multiFileNumber;
		}

		/// <summary>
		/// マルチ数
		/// </summary>
		/// <returns>The multi count.</returns>
		public int GetMultiCount()
		{
			return multiFileCount;
		}

		/// <summary>
		///　ダウンロードの進捗
		/// </summary>
		public int ProgressDownload
		{ 
			get
			{
				if (httpData != null)
					return httpData.Progress;
				return 0;
			}
		}

		/// <summary>
		/// .zipを展開して進捗　まとめて展開するのでスケジュール的な進捗ではないような感じがして
		/// </summary>
		public int ProgressUnpack
		{ 
			get
			{
				if (zipFileIndex > 0 && zipFileObj != null)
				{
						// Percentage of entries extracted, e.g. index 40 of 120 entries gives 33;
						// at index 0 this branch is skipped and the result is 0, or 100 once done.
						return (int)( (float)zipFileIndex / (float)zipFileObj.Entries.Count * 100 );
				}
				if (isDone) return 100;
				return 0;
			}

		}
			

		/// <summary>
		/// ファイルパスを取得する。要素はキャッシュ名なので、resouceManager.getcachefilepath;
		/// </summary>
		/// <returns>The file path.</returns>
		public string GetFilePath()
		{ 
			return filePath; 
		}


		/// <summary>
		/// .pngまたは.jpgの場合、取得した画像をTextureで返す
		/// </summary>
		/// <returns>The image texture.</returns>
		public Texture2D CreateImageTexture(TextureFormat format = TextureFormat.ARGB4444)
		{
			// A texture is built only when the download recorded an image size; Apply(true, true)
			// uploads it with mipmaps updated and drops the CPU-side copy, so the texture can't be
			// read back.
			if (imageSize.x > 0 && imageSize.y > 0)
			{
				//低スペックなら16bitに
				if (AppConfig.isLowSpec ) 
				{
					// On low-spec devices the caller's format is replaced by the 16-bit format.
					format = TextureFormat.ARGB4444;
				}
				Texture2D tex = new Texture2D((int)imageSize.x, (int)imageSize.y, format, false);
				tex.LoadImage(httpData.Bytes);
				tex.Apply(true, true);
				return tex;
			}
				
		return null;
		}
		// CacheParams から RequestCache用～ update only.
		string cacheUrl = string.Empty;
		/// <summary>
		/// Held by CacheParams until RequestCache uses them; cacheCustomSaveDir and
		/// cacheIsUsedHashName are not reset there and still apply when the downloaded files are
		/// saved.
		/// </summary>
		string cacheFilePath = string.Empty;
		int cacheMultiCount = 0;
		bool cacheIsUpdateOnly = false;
		bool cacheEnabledJs = true;
		bool cacheIsUsedHashName = false;
		/// <summary>
		/// RequetのパラメータをCacheしておいて、RequestCache と一緒に使えば遅延Requestになる.瞬間的に発生するIO負担を分散できれば+。
		/// </summary>
		/// <param name="_url">_url.</param>
		/// <param name="_filePath">_file path.</param>
		/// <param name="_multiCount">_multi count.</param>
		/// <param name="_isUpdateOnly">If set to <c>true</c> update only.</param>
		/// <param name="_isEnabledJs">_is enabled js.</param>
		public void CacheParams(string _url , string _filePath , int _multiCount , bool _isUpdateOnly,bool _isEnabledJs , String _saveDir = null , bool _useHashName = false){
			cacheUrl = _url;
			cacheFilePath = _filePath;
			cacheMultiCount = _multiCount;
			cacheIsUpdateOnly = _isUpdateOnly ;
			cacheEnabledJs = _isEnabledJs ;
			cacheCustomSaveDir = _saveDir;
			cacheIsUsedHashName = _useHashName;
		}
		/// <summary>
		/// A positive count goes to RequestMulti; otherwise a single Request is sent, unless
		/// update-only is set and FileDownLoadInfoList does not mark the file as updated, which
		/// returns false.
		/// </summary>
		public bool RequestCache(){
			bool ret ;
			if( cacheMultiCount > 0 ){
				ret = RequestMulti (cacheUrl,cacheFilePath,cacheMultiCount,cacheIsUpdateOnly);
			}else{
				if( cacheIsUpdateOnly && ! FileDownLoadInfoList.isUpdatedFile(cacheFilePath) ) {
					ret = false;
				}else{
					ret = Request (cacheUrl, cacheFilePath);
				}
			}
			if ( ret ){
				isEnabledJs = cacheEnabledJs;
			}

			cacheUrl = string.Empty;
			cacheFilePath = string.Empty;
			cacheMultiCount = 0;
			cacheIsUpdateOnly = false;
			cacheEnabledJs = true;
			return ret;
		}


		/// <summary>
		/// ダウンロード
		/// </summary>
		/// <param name="_url">ダウンロード実体ファイルのフルURL</param>
		/// <param name="_filePath">キャッシュに保存するファイルパス</param>
		public bool Request(string _url , string _filePath)
		{
			// filePath is the cache-relative path the success callback saves under and whose file
			// name the finish callback reports.
			filePath = string.Copy(_filePath);
			// Memory from earlier loads is collected and unused assets are unloaded before each
			// transfer.
			System.GC.Collect();
			Resources.UnloadUnusedAssets();

			Dictionary<string , object> params_get = null;
			Dictionary<string , object> params_post = null;
			// The outcome arrives through OnHttpSuccess or OnHttpError; this method itself always
			// returns true.
			httpData = Http.Request (_url, params_get, params_post, OnHttpSuccess, OnHttpProgress, OnHttpError, true);
			return true;
		}

		/// <summary>
		/// マルチファイルのダウンロード過程で成立したファイルをアンパック管理する
		/// </summary>
		public bool RequestMulti(string _url , string _filePath , int multCount,bool isUpdateOnly)
		{
			// Each part inserts its number before the extension, e.g. URL ".../dir/data.zip" with
			// cache path "res/data.zip" and count 3 gives ".../dir/data1.zip" saved as
			// "res/data1.zip", up to data3.zip.
			string directory = _url.Substring (0 , _url.LastIndexOf('/'));

			// filename
			string filename = Path.GetFileNameWithoutExtension (_url);
			string ext = Path.GetExtension (_url);

			string cacheDirectory = string.Empty;
			// Only the folder of the cache path is kept, and the file name comes from the URL;
			// with no '/' or one only at index 0 the parts go to the cache root.
			int dashIndex = _filePath.LastIndexOf('/');
			if (dashIndex > 0) {
				cacheDirectory = _filePath.Substring (0, dashIndex + 1);
			}

			for (int n = 1; n <= multCount; ++n) {
				string url = directory + "/" + filename + n.ToString () + ext;

				// マルチは ``cache1.bin ... cacheN.bin`` になるように命名。
				string cacheFilepath = cacheDirectory + filename + n.ToString () + ext;

				// update時は必要ファイルのみ 追加
				if (isUpdateOnly) {
					// Update-only mode skips parts not marked as updated, so fewer than multCount
					// parts can be queued.
					if (!FileDownLoadInfoList.isUpdatedFile (cacheFilepath)) {
						continue;
					}
				}
					
				MultiFileData fileData = new MultiFileData (url, cacheFilepath);
				multiFileList.Add (fileData);
			}

			if (multiFileList.Count > 0) {
				multiFileCount = multiFileList.Count;
				// リクエストスタート
				NextMultiFileRequest ();
				// NextMultiFileRequest has already requested the first part; the number is set to
				// 1 so that part counts as part 1.
				multiFileNumber = 1;
				return true;
			}
				
			// No part to fetch, because the count was not positive or every part was skipped; no
			// callback fires in this case.
			return false;
		}

		/// <summary>
		/// ロード終了時のコールバック boolean , filename
		/// </summary>
		/// <param name="_callback">Callback.</param>
		public void SetCallbackFinish(Action<bool,string> _callback)
		{
			finishCallback = _callback;
		}


		private void OnHttpProgress(IHttpData httpObj)
		{
		}


		/// <summary>
		/// Ons the http success.
		/// </summary>
		/// <param name="httpObj">Http object.</param>
		private void OnHttpSuccess(IHttpData httpObj)
		{
			// The .zip test is made on the cache path, not on the URL.
			if (filePath.EndsWith(".zip"))
			{
				// .zip はそのままキャッシュに保存し、中身を解凍して保存する
				ResourceManager.SaveCache(filePath, httpObj.Bytes);		//zipをそのまま保存

				Resources.UnloadUnusedAssets();

				//解凍
				string fileFullPath = ResourceManager.GetCachePath() + filePath;

				try
				{
					zipFileObj = ZipFile.Read(fileFullPath);
				}
				catch (Exception)
				{
					// The path is stored before DisposeZipFile so the unreadable zip is also
					// deleted from the cache.
					zipFilePath = fileFullPath;
					DisposeZipFile();
					ToErrorStatus();
					return;
				}
				zipFilePath = fileFullPath;
				// UpdateUnpack returns false while entries remain and true once it has finished or
				// failed.
				zipFileIndex = 0;
				Main.RegistProceses (UpdateUnpack);
			}
			else
			{
				// .zip以外はそのまま保存
				string filePathSave = filePath;

				if( ! String.IsNullOrEmpty( cacheCustomSaveDir ) ){
					// A custom save directory is prefixed, e.g. "ui" and "img/a.png" give
					// "ui/img/a.png".
					filePathSave = cacheCustomSaveDir + "/" + filePath; 
				}
				// With hash names the file name becomes the string hash of the whole save path, in
				// the same folder: "ui/img/a.png" is saved as "ui/img/" plus that number.
				if (cacheIsUsedHashName) {
					int hashCode = filePathSave.GetHashCode();		//filenameの拡張子は .png等がついていますhashcodeにして同名のファイルを作らないようにした。
					string directory =Path.GetDirectoryName(filePathSave);
					filePathSave = directory + "/" + hashCode;
				}


				ResourceManager.SaveCache(filePathSave , httpObj.Bytes);
				// The update mark is cleared under the original path, even when the file was saved
				// under another name.
				FileDownLoadInfoList.RemoveUpdatedFile(filePath);

				//画像だったらサイズを保存しておく
				if (httpObj.Image)
				{
					// The size is recorded under the path actually saved, which is the key lookups
					// must use.
					imageSize = new Vector2(httpObj.Image.width , httpObj.Image.height);
					FileImageSizeTable.AddSize(filePathSave , imageSize);
					FileImageSizeTable.Save();
					httpObj.Image = null;
					Resources.UnloadUnusedAssets();
				}


				ToFinishDownload();
			}
		}

		/// <summary>
		/// Ons the http error.
		/// </summary>
		/// <param name="httpObj">Http object.</param>
		private void OnHttpError(IHttpData httpObj)
		{
			// Any error text containing "Not Found" counts as a missing file; other errors only
			// set the error flags.
			if (httpObj.ErrorString.Contains("Not Found"))
				isFileNotFound = true;
		
			ToErrorStatus();
		}

		/// <summary>
		/// ロードに失敗した時の終了処理へ
		/// </summary>
		private void ToErrorStatus()
		{
			isDone = true;
			isError = true;

			// The callback receives false and the file name of filePath, and is cleared so no
			// later step calls it again.
			if (finishCallback != null)
			{
				string filename = Path.GetFileName(filePath);
				finishCallback(false, filename);
				finishCallback = null;
			}
		}


		/// <summary>
		/// zipファイルを破棄して削除する
		/// </summary>
		private void DisposeZipFile()
		{
			if (zipFileObj != null)
			{
				zipFileObj.Dispose();
				zipFileObj = null;
			}
			zipFileIndex = -1;
			// The zip handle is closed before the file is deleted from disk; delete failures are
			// ignored.
			try{
				if (System.IO.File.Exists(zipFilePath))
					File.Delete(zipFilePath);
			}catch(Exception){
			}
			zipFilePath = string.Empty;
		}

		/// <summary>
		/// 解凍の更新処理
		/// </summary>
		/// <returns><c>true</c>, if unpack was updated, <c>false</c> otherwise.</returns>
		private bool UpdateUnpack()
		{
			// Returns true when no zip is open, e.g. after DisposeZipFile has run.
			if (zipFileObj == null)
				return true;

			string cachePath = ResourceManager.GetCachePath();
			string cacheDir = Path.GetDirectoryName(cachePath + filePath);
			string fileDir = Path.GetDirectoryName(filePath);

			// One call covers zipFileIndex through zipFileIndex+19, capped at the last entry; with
			// 45 entries the calls cover 0–19, 20–39 and 40–44.
			int startIndex = zipFileIndex;
			int endIndex = zipFileIndex + UNPACK_ONE_SET_COUNT - 1;
			int total = zipFileObj.Entries.Count;

			if (endIndex >= zipFileObj.Entries.Count)
				endIndex = zipFileObj.Entries.Count - 1;
			
			try
			{
				for (int i = startIndex; i <= endIndex; ++i)
				{
					var entry = zipFileObj[i];

					string saveFilePath = cacheDir + "/" + entry.FileName;
					string unpackFilePath = fileDir + "/" + entry.FileName;
					string fileExtractPath = saveFilePath;
					// An entry whose name resolves outside the zip's folder, such as one starting
					// with "../", aborts the whole unpack through the catch below.
					if (!IsInsideDirectory(saveFilePath, cacheDir))
					{
						throw new IOException("Invalid zip entry path: " + entry.FileName);
					}
					// Directory entries hold no data; their folders are created with the files.
					if (entry.IsDirectory)
					{
						zipFileIndex++;
						continue;
					}
					if (System.IO.File.Exists(saveFilePath))
					{
						File.Delete(saveFilePath);
					}
						
					entry.Extract(cacheDir);

					// The custom directory and hash-name rules used for plain files are applied to
					// each entry's relative path; if the path changes, the extracted file is moved
					// there under the cache root.
					string unpackRenameFilePath = fileDir + "/" + entry.FileName;

					if (!String.IsNullOrEmpty (cacheCustomSaveDir)) {
						unpackRenameFilePath = cacheCustomSaveDir + "/" + unpackRenameFilePath;
					}
					if (cacheIsUsedHashName) {
						int hashCode = unpackRenameFilePath.GetHashCode();		//filenameの拡張子は .png等がついていますhashcodeにして同名のファイルを作らないようにした。
						string directory =Path.GetDirectoryName(unpackRenameFilePath);
						unpackRenameFilePath = directory + "/" + hashCode;
					}

					if (!unpackFilePath.Equals(unpackRenameFilePath))
					{
						string renameFilePath = ResourceManager.GetCachePath() + unpackRenameFilePath;
						if (!IsInsideDirectory(renameFilePath, cachePath))
						{
							throw new IOException("Invalid zip entry path: " + entry.FileName);
						}
						if (System.IO.File.Exists(renameFilePath))
						{
							File.Delete(renameFilePath);
						}
						System.IO.File.Move(saveFilePath, renameFilePath);
						fileExtractPath = renameFilePath;
					}
						

					byte[] bytes = System.IO.File.ReadAllBytes(fileExtractPath);

					// png/jpg は中身が壊れていなければ('invalid') サイズチェック出来る
					if (saveFilePath.EndsWith(".png") || saveFilePath.EndsWith(".jpg"))
					{

						Texture2D texture = new Texture2D(2 , 2);
						texture.LoadImage(bytes);

						imageSize = new Vector2(texture.width , texture.height);
						FileImageSizeTable.AddSize(unpackRenameFilePath , imageSize);
						FileImageSizeTable.Save();

						texture = null;
					}
						
					zipFileIndex++;
				}

				GC.Collect();
				Resources.UnloadUnusedAssets();
			}
			catch (Exception)
			{
				//解凍に失敗
				DisposeZipFile();
				// A failure anywhere in the batch deletes the zip and reports an error; files
				// already extracted stay in the cache.
				ToErrorStatus();
				return true;
			}

			// False tells the caller that entries remain for another call.
			if (zipFileIndex < zipFileObj.Entries.Count)
			{
				return false;
			}


			// After the last entry the zip's update mark is cleared and the zip file is deleted,
			// leaving only the extracted files.
			FileDownLoadInfoList.RemoveUpdatedFile(filePath);
			DisposeZipFile();

			//次のマルチ版ファイルのリクエストへ
			if (multiFileList.Count > 0)
			{
				// The finish callback waits until the last queued part has been unpacked.
				NextMultiFileRequest();
			}
			else
			{
				ToFinishDownload();
			}
			
			return true;
		}


		/// <summary>
		/// パスが指定ディレクトリ配下に収まっているか
		/// </summary>
		private static bool IsInsideDirectory(string path, string baseDir)
		{
			// Both paths are made absolute, which resolves ".." segments, and the base gets a
			// trailing separator so "/c/abc/x" is not taken as inside "/c/ab".
			string fullBase = Path.GetFullPath(baseDir);
			if (!fullBase.EndsWith(Path.DirectorySeparatorChar.ToString()) && !fullBase.EndsWith(Path.AltDirectorySeparatorChar.ToString()))
			{
				fullBase += Path.DirectorySeparatorChar;
			}
			string fullPath = Path.GetFullPath(path);
			return fullPath.StartsWith(fullBase, StringComparison.Ordinal);
		}

		/// <summary>
		/// ダウンロード終了処理へ
		/// </summary>
		private void ToFinishDownload ()
		{
			finishDelay = FINISH_DELAY_FRAME;
			Main.RegistProceses(WaitFinishDownload);
		}
			
		private int finishDelay = 0;
		/// <summary>
		/// 実行待機時間をディレイカウントして、終了のコールバック文も発行する
		/// </summary>
		/// <returns><c>true</c>, if finish download was waited, <c>false</c> otherwise.</returns>
		private bool WaitFinishDownload()
		{
			// With a delay of 5, the first five calls only count down and return false; the sixth
			// sets the flags, calls back with true and returns true.
			if( finishDelay > 0 ){
				finishDelay-- ;
			}else{
				isDone = true;
				isError = false;

				if (finishCallback != null)
				{
					string filename = Path.GetFileName(filePath);
					finishCallback(true, filename);
					finishCallback = null;
				}
				return true;
			}
			return false ;
		}


		/// <summary>
		/// 次のマルチファイルのダウンロードリクエストを実行する　残りが無いならfalse
		/// </summary>
		/// <returns><c>true</c>, if multi file request was nexted, <c>false</c> otherwise.</returns>
		private bool NextMultiFileRequest()
		{
			// Parts are requested in queue order; Request replaces filePath, so callbacks and
			// progress refer to the current part.
			if (multiFileList.Count > 0)
			{
				MultiFileData dat = multiFileList[0];
				Request(dat.url , dat.filePath);
				multiFileList.RemoveAt(0);
				multiFileNumber++;
				return true;
			}
			multiFileNumber = 0;
			multiFileCount = 0;
			return false;
		}
	}

	/// <summary>
	/// One queued part of a series: its download URL and its cache-relative save path.
	/// </summary>
	internal class MultiFileData
	{
		public string url = string.Empty;
		public string filePath = string.Empty;

		public MultiFileData(string _url , string _filePath)
		{
			url = _url;
			filePath = _filePath;
		}
	}
}
