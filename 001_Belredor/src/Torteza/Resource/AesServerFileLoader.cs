using UnityEngine;
using System;
using System.Collections.Generic;
using AvoEx;

namespace Torteza.Resource
{
	/// <summary>
	/// Downloads one asset bundle that wraps an encrypted TextAsset, decrypts it into a second
	/// bundle and loads either the whole bundle, all of its assets, or one named texture.
	/// </summary>
	public class AesServerFileLoader : AesBaseFileLoader
	{
		/// <summary>
		/// リクエスト失敗時にリトライする最大回数
		/// </summary>
		private const int RETRY_REQUEST_MAX = 1;
		

		/// <summary>
		/// コールバック
		/// </summary>
		public List< Action< bool, AesBaseFileLoader >> OnResult = new List<Action<bool, AesBaseFileLoader>>();


		/// <summary>
		/// 進捗
		/// </summary>
		float progress;
		/// <summary>
		/// 終了フラグ
		/// </summary>
		bool isDone = true;
		/// <summary>
		/// エラー
		/// </summary>
		bool isError;
		/// <summary>
		/// エラー内容
		/// </summary>
		string errorMsg = string.Empty;
		
		/// <summary>
		/// シーン毎にキャッシュする
		/// </summary>
		bool isCacheInScene;
		/// <summary>
		/// Bundle でキャッシュする
		/// </summary>
		bool isCacheBundle;
		/// <summary>
		/// テクスチャテーブル
		/// </summary>
		Dictionary<string, Texture2D> textureNameTable = new Dictionary<string, Texture2D>();
		/// <summary>
		/// 色数係数リスト
		/// </summary>
		List<int> colorList = new List<int>();
		/// <summary>
		/// テキストアセット
		/// </summary>
		TextAsset[] textAssets;
		/// <summary>
		/// オーディオクリップ
		/// </summary>
		AudioClip[] audioClips;


		/// <summary>
		/// タイムアウトしていたか
		/// </summary>
		bool isTimeOut;


		/// <summary>
		/// ファイルパス
		/// </summary>
		private string filePath = string.Empty;
		/// <summary>
		/// アセット名
		/// </summary>
		private string assetName = string.Empty;

		/// <summary>
		/// フルURL
		/// </summary>
		private string fullPath = string.Empty;


		/// <summary>
		/// Assetの WWW
		/// </summary>
		WWW assetWWW;
		/// <summary>
		/// デコードの バンドル請求
		/// </summary>
		AssetBundleCreateRequest decodeBundleRequest;
		/// <summary>
		/// テクスチャのバンドル請求
		/// </summary>
		AssetBundleRequest textureBundleRequest;
		/// <summary>
		/// デコードの Assetバンドル
		/// </summary>
		AssetBundle decodeBundle;


		/// <summary>
		/// ローカルキャッシュパス(プラットフォーム＋バージョン)
		/// </summary>
		private string localCachePath = string.Empty;
		/// <summary>
		/// タイムアウト
		/// </summary>
		DateTime timeOut = DateTime.MaxValue;
		/// <summary>
		/// リトライカウント
		/// </summary>
		int retryCount;
		/// <summary>
		/// 進捗保存用
		/// </summary>
		float beforeProgress;
		/// <summary>
		/// 参照カウント
		/// </summary>
		int referenceCnt = 0;
		/// <summary>
		/// Wwwリクエストの遅延対策用カウンタ
		/// </summary>
		int waitRequestFrame = 0;

		byte[] downloadBytes;

		/// <summary>
		/// Set by Dispose so that a download still running after disposal is only disposed when it
		/// finishes, not processed.
		/// </summary>
		bool isDisposed;


		/// <summary>
		/// 処理が終わっているかを返します
		/// </summary>
		/// <returns><c>true</c> if this instance is done; otherwise, <c>false</c>.</returns>
		public override bool IsDone()
		{
			return isDone;
		}
		/// <summary>
		/// エラーがありますかを返します
		/// </summary>
		/// <returns><c>true</c> if this instance is error; otherwise, <c>false</c>.</returns>
		public override bool IsError()
		{
			return isError;
		}
		/// <summary>
		/// シーン毎かを返します
		/// </summary>
		/// <returns><c>true</c> if this instance is cache in scene; otherwise, <c>false</c>.</returns>
		public override bool IsCacheInScene()
		{
			return isCacheInScene;
		}
		/// <summary>
		/// タイムアウトはありますか
		/// </summary>
		/// <returns><c>true</c> if this instance is time out; otherwise, <c>false</c>.</returns>
		public override bool IsTimeOut()
		{
			return isTimeOut;
		}
		/// <summary>
		/// エラー内容を返します
		/// </summary>
		/// <returns>The error message.</returns>
		public override string GetErrorMessage()
		{
			return errorMsg;
		}
		/// <summary>
		/// バンドルを返します
		/// </summary>
		/// <returns>The asset bundle.</returns>
		public override AssetBundle GetAssetBundle()
		{
			return decodeBundle;
		}
		/// <summary>
		/// 現在のイメージを返します
		/// get image
		/// 1枚目を返します
		/// </summary>
		/// <returns>The image.</returns>
		public override Texture2D GetImage()
		{	
			Texture2D[] tmp = GetCurrentImages();
			if( tmp != null )
			{
				return tmp[0];
			}
			return null;
		}
		/// <summary>
		/// 現在のイメージを返します
		/// get imageList
		/// 全部
		/// </summary>
		/// <returns>The images.</returns>
		public override Texture2D[] GetImages()
		{
			return GetCurrentImages();
		}
		/// <summary>
		/// イメージに名称が与えられている場合にはこちらで名称に一致するイメージを返す
		/// </summary>
		/// <returns>The image by name.</returns>
		public override Texture2D GetImageByName(string name)
		{
			// Textures loaded by name are cached under their asset name, so later calls skip the
			// bundle lookup.
			if( textureNameTable.ContainsKey( name ) )
			{
				return textureNameTable[ name ];
			}
			else 
			{
				if( decodeBundle != null )
				{
					Texture2D tmp = decodeBundle.LoadAsset<Texture2D>( name );
					if( tmp != null && !textureNameTable.ContainsKey( tmp.name ) )
					{
						textureNameTable.Add( tmp.name, tmp );
					}
					return tmp;
				}
			}
			return null;
		}
		/// <summary>
		/// テキストアセットを返します
		/// </summary>
		/// <returns>The text asset.</returns>
		public override TextAsset[] GetTextAssets()
		{
			return textAssets;
		}
		/// <summary>
		/// オーディオクリップを返します
		/// </summary>
		/// <returns>The audio clips.</returns>
		public override AudioClip[] GetAudioClips()
		{
			return audioClips;
		}
		/// <summary>
		/// 色数リストを返します
		/// </summary>
		/// <returns>The color number list.</returns>
		public override List<int> GetColorNumberList()
		{
			return colorList;
		}
		/// <summary>
		/// 進捗を返します
		/// </summary>
		/// <returns>The progress.</returns>
		public override float GetProgress()
		{
			return progress;
		}
		/// <summary>
		/// 廃棄する
		/// Dispose this instance
		/// </summary>
		/// <returns>The dispose.</returns>
		public override void Dispose(bool unloadFromManager = true)
		{
			if (unloadFromManager)
			{
				bool singleUnload = ResourceManager.UnloadAssetFile(this);
				if(!singleUnload)
					return;
			}

			// Unload(true) also destroys the objects loaded from the bundle, so textures and
			// assets handed out earlier stop being valid.
			if (decodeBundle != null)
			{
				decodeBundle.Unload(true);
				decodeBundle = null;
			}
			if (decodeBundleRequest != null)
			{
				if (decodeBundleRequest.assetBundle != null)
				{
					decodeBundleRequest.assetBundle.Unload(true);
				}
				decodeBundleRequest = null;
			}
			if (textureBundleRequest != null)
			{
				textureBundleRequest = null;
			}
			if (textureNameTable.Count > 0)
			{
				textureNameTable.Clear();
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

			// isDone is set so that Update stops driving this instance after disposal.
			isDone = true;
			isDisposed = true;
		}
		/// <summary>
		/// 要求を行います
		/// </summary>
		/// <param name="_filePath">File path.</param>
		/// <param name="_fileName">file name in bundle</param>
		/// <param name="_cacheInScene">Cache type</param>
		/// <param name="_cacheBundle">is cache bundle file</param>
		public override void Request(string _filePath, string _fileName = null, bool _cacheInScene = false, bool _cacheBundle = false)
		{
			filePath = _filePath;
			assetName = _fileName;
			isCacheInScene = _cacheInScene;
			isCacheBundle = _cacheBundle;
			
			string url = AppConfig.ResourceFileURL + "/";
			localCachePath = AppConfig.GetPlatformFolderName() + "/";
			localCachePath = localCachePath + "1_0/" + filePath;
			fullPath = url + localCachePath;
			
			decodeBundleRequest = null;
			textureBundleRequest = null;
			isDone = false;
			progress = 0f;
			isError = false;
			assetWWW = new WWW(fullPath);
			timeOut = DateTime.Now.AddSeconds(30);
		}
		/// <summary>
		/// ファイルパスを返します
		/// </summary>
		/// <returns>The file path.</returns>
		public override string GetFilePath()
		{
			return filePath;
		}
		/// <summary>
		/// URLを返します
		/// </summary>
		/// <returns>The UR.</returns>
		public override string GetURL()
		{
			return fullPath;
		}
		/// <summary>
		/// 参照カウントを増やす
		/// </summary>
		/// <returns>The reference.</returns>
		public override int IncrementReference()
		{
			referenceCnt += 1;
			return referenceCnt;
		}
		/// <summary>
		/// 参照カウントを減らす
		/// </summary>
		/// <returns>The reference.</returns>
		public override int DecrementReference()
		{
			referenceCnt -= 1;
			return referenceCnt;
		}

		/// <summary>
		/// 参照カウントを返します
		/// </summary>
		/// <returns>The reference.</returns>
		public override int GetReferenceCount()
		{
			return referenceCnt;
		}
		/// <summary>
		/// コールバック
		/// Result
		/// </summary>
		public override void OnDoneResult()
		{
			foreach( Action<bool, AesBaseFileLoader> action in OnResult )
			{
				action( ( !isError ), this );
			}
		}
		

		/// <summary>
		/// 更新を行います
		/// </summary>
		public override void Update()
		{
			if (isDone)
				return;

			if (waitRequestFrame > 0)
			{
				waitRequestFrame --;
				if (waitRequestFrame <= 0)
				{
					assetWWW = new WWW(fullPath);
					beforeProgress = 0f;
					timeOut = DateTime.Now.AddSeconds(30);
				}
				else
				{
					return;
				}
			}
			else if (assetWWW != null)
			{
				// After Dispose, the download is only released once it completes and is never
				// decoded.
				if (isDisposed && assetWWW.isDone)
				{
					assetWWW.Dispose();
					assetWWW = null;
				}
				else
				{
					UpdateWWW();
				}
			}
			
			if (decodeBundleRequest != null)
			{
				UpdateAssetBundleRequest();
			}
		}
		/// <summary>
		/// 更新処理
		/// </summary>
		private void UpdateWWW()
		{
			// Progress lags the download by 0.1 and reaches at most 0.9; only the end of bundle
			// loading sets it to 1.
			if (assetWWW.progress > 0.1f)
			{
				progress = assetWWW.progress - 0.1f;
			}

			if (assetWWW.isDone)
			{	
				if (!string.IsNullOrEmpty(assetWWW.error))
				{
					// The message is set before the retry check, so a retried error leaves its
					// text in errorMsg.
					errorMsg = "File ,Error: " + string.Copy(assetWWW.error);
					bool isRequestRetry = ProcessRetry();
					if (isRequestRetry)
						return;

					ProcessErrorWWW();
				}	
				if (!isError && assetWWW.assetBundle != null)
				{
					string assetFileName = System.IO.Path.GetFileNameWithoutExtension(filePath);
					// The outer bundle must hold a TextAsset named after the file name without
					// extension; its bytes are the encrypted inner bundle.
					TextAsset tmp = assetWWW.assetBundle.LoadAsset<TextAsset>(assetFileName);
					if( tmp != null )
					{
						try 
						{
							byte[] bytes = tmp.bytes;
							byte[] decryptedBytes = AvoEx.AesEncryptor.Decrypt(bytes);
							decodeBundleRequest = AssetBundle.LoadFromMemoryAsync(decryptedBytes);

							// The raw downloaded bytes are copied because assetWWW is disposed
							// below, and they are written to the cache only after the inner bundle
							// loads.
							downloadBytes = new byte[assetWWW.bytes.Length];
							assetWWW.bytes.CopyTo(downloadBytes, 0);
						} 
						catch (System.Exception ex) 
						{
							errorMsg = "File ,Error: " + ex.Message;
							isError = true;
							isDone = true;
						}
					}
					else 
					{
						isError = true;
						isDone = true;
						errorMsg = "File ,Error: None Binary Data";	
					}
					// The outer bundle is unloaded once the inner bundle has started loading from
					// the decrypted bytes.
					assetWWW.assetBundle.Unload(true);
				}
				else
				{
					isError = true;
					isDone = true;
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
						isTimeOut = true;
						errorMsg = "File ,TimeOut: " + filePath;
					}
				}
			}
		}
		/// <summary>
		/// リトライ処理
		/// </summary>
		/// <returns><c>true</c>, if retry was processed, <c>false</c> otherwise.</returns>
		private bool ProcessRetry()
		{
			// retryCount is never reset, so a second Request on the same instance has no retry
			// left.
			if (retryCount < RETRY_REQUEST_MAX)
			{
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
			assetWWW = null;
		}

		/// <summary>
		/// リクエストを更新します
		/// Update AssetBundle Request
		/// </summary>
		private void UpdateAssetBundleRequest()
		{
			if (textureBundleRequest != null)
			{
				if (textureBundleRequest.isDone)
				{
					UnityEngine.Object[] assets = textureBundleRequest.allAssets;
					if (assets != null)
					{
						List<TextAsset> textAssetList = new List<TextAsset>();
						List<AudioClip> audioClipList = new List<AudioClip>();
						foreach (UnityEngine.Object asset in assets)
						{
							Texture2D texture = asset as Texture2D;
							TextAsset text = asset as TextAsset;
							AudioClip audio = asset as AudioClip;

							if (texture != null)
							{
								if(texture.name.Length >= 3)
								{
									// A texture name ending in two digits adds that number once to
									// colorList. Example: "face_12" adds 12. The length check of 3
									// or more keeps at least one character before the digits.
									string fullCount = texture.name.Substring(texture.name.Length - 2, 2);
									int count;
									if( int.TryParse( fullCount, out count ) )
									{
										if( !colorList.Contains( count ) )
										{
											colorList.Add( count );
										}
									}
								}
								// Duplicate texture names keep the first texture only.
								if( !textureNameTable.ContainsKey( texture.name ) )
								{
									textureNameTable.Add(texture.name, texture);
								}
							}

							else if (text != null)
							{
								textAssetList.Add(text);
							}
							else if (audio != null)
							{
								audioClipList.Add(audio);
							}
						}

						if (textAssetList.Count > 0)
						{
							textAssets = textAssetList.ToArray();
						}
						if (audioClipList.Count > 0)
						{
							audioClips = audioClipList.ToArray();
						}
					}
					decodeBundleRequest = null;
					textureBundleRequest = null;
					if (downloadBytes != null)
					{
						ResourceManager.SaveCache(filePath, downloadBytes);
						downloadBytes = null;
					}
					isDone = true;
					progress = 1;
				}
			}
			else
			{
				if (decodeBundleRequest.isDone)
				{
					if (decodeBundleRequest.assetBundle != null)
					{
						decodeBundle = decodeBundleRequest.assetBundle;
						// In bundle cache mode only the bundle is kept; no assets are loaded and
						// callers use GetAssetBundle.
						if (isCacheBundle)
						{
							if (!ResourceManager.ExitsCache(filePath, false) && downloadBytes != null)
							{
								ResourceManager.SaveCache(filePath, downloadBytes);
								downloadBytes = null;
							}
							isDone = true;
							isError = false;
						}
						else if (string.IsNullOrEmpty(assetName))
						{
							textureBundleRequest = decodeBundle.LoadAllAssetsAsync();
						}
						else 
						{
							if( ! textureNameTable.ContainsKey( assetName ) )
							{
								var tmp = decodeBundle.LoadAsset<Texture2D>( assetName );
								if( tmp != null )
								{
									textureNameTable.Add( tmp.name, tmp );
									if (!ResourceManager.ExitsCache(filePath, false) && downloadBytes != null)
									{
										ResourceManager.SaveCache(filePath, downloadBytes);
										downloadBytes = null;
									}
									
									isDone = true;
									isError = false;
								}
								else 
								{
									isDone = true;
									isError = true;
									decodeBundleRequest.assetBundle.Unload(true);
									decodeBundleRequest = null;
								}
							}
							else
							{
								isDone = true;
								isError = false;
							}
						}
					}
					else
					{
						isDone = true;
						isError = true;
					}
				}
			}
		}

		public override void AddResultCallback( Action< bool, AesBaseFileLoader > action )
		{
			OnResult.Add( action );
		}



		/// <summary>
		/// 現在のトレクスチャの配列。
		/// Get current image List
		/// </summary>
		/// <returns>The current images.</returns>
		private Texture2D[] GetCurrentImages()
		{
			// The order of the array follows the dictionary enumeration, so GetImage's "first"
			// image has no guaranteed name.
			if( textureNameTable.Count > 0 )
			{
				Texture2D[] tmp = new Texture2D[ textureNameTable.Count ];
				int i = 0;
				foreach( KeyValuePair< string, Texture2D > pair in textureNameTable )
				{
					tmp[ i ] = pair.Value;
					++i;
				}
				return tmp;
			}
			return null;
		}
	}


}
