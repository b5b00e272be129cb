/*
 * Loads an AES-encrypted asset bundle from the Android streaming-assets folder and exposes its
 * textures, text assets and audio clips. Request starts a WWW read, and Update, called once per
 * frame, moves the work through three stages: downloading the outer bundle, decrypting its single
 * TextAsset into an inner bundle loaded from memory, and loading that inner bundle's assets.
 * isDone, isError and progress carry the state between frames, and OnDoneResult reports the
 * outcome to the registered callbacks. Loaded textures are kept in a name table that GetImage,
 * GetImages and GetImageByName all read.
 */
using AvoEx;
using System;
using System.IO;
using UnityEngine;
using System.Collections.Generic;

namespace Torteza.Resource
{
    /// <summary>
    /// ストリーミングアセットAESファイルロード処理クラス
    /// </summary>
	public class AesStreamingFileLoader : AesBaseFileLoader
	{
		/// <summary>
		/// Starts as true so Update does nothing until Request resets it.
		/// </summary>
		private bool isDone = true;
		private bool isError;
		private bool isCacheInScene;
		private bool isCacheBundle;
		private bool isTimeOut;
		private string errorMsg = string.Empty;
		private TextAsset[] textAssets;
		private AudioClip[] audioClips;
		private float progress;
		private WWW assetWWW;
		private AssetBundleCreateRequest decodeBundleRequest;
		private AssetBundle decodeBundle;
		private AssetBundleRequest textureBundleRequest;
		private int referenceCnt;
		private int waitRequestFrame;

		public List<Action<bool, AesBaseFileLoader>> OnResult = new List<Action<bool, AesBaseFileLoader>>();

		/// <summary>
		/// 読込完了？
		/// </summary>
		public override bool IsDone()
		{
			return this.isDone;
		}

        /// <summary>
        /// エラー発生？
        /// </summary>
		public override bool IsError()
		{
			return this.isError;
		}

		public override bool IsCacheInScene()
		{
			return this.isCacheInScene;
		}

		public override string GetErrorMessage()
		{
			return this.errorMsg;
		}

		public override bool IsTimeOut()
		{
			return this.isTimeOut;
		}

		public override AssetBundle GetAssetBundle()
		{
			return this.decodeBundle;
		}

		public override Texture2D GetImage()
		{
			// Returns whichever texture the name table enumerates first, so when several are
			// loaded the result is not tied to a particular name; null when the table is empty.
			Texture2D[] textures = this.GetCurrentImages();
			if (textures != null)
			{
				return textures[0];
			}
			return null;
		}

		public override Texture2D[] GetImages()
		{
			return this.GetCurrentImages();
		}

		/// <summary>
		/// Textures keyed by their own name; filled by a load-all pass, a named-asset load or
		/// GetImageByName, and emptied by Dispose.
		/// </summary>
		private Dictionary<string, Texture2D> textureNameTable = new Dictionary<string, Texture2D>();

		public override Texture2D GetImageByName(string name)
		{
			// A hit returns the cached texture; otherwise a retained inner bundle is asked
			// synchronously, and a texture it finds is cached under its own name for later calls.
			if (this.textureNameTable.ContainsKey(name))
			{
				return this.textureNameTable[name];
			}
			else if (this.decodeBundle != null)  // AssetBundleが読み込まれていたら
			{
				Texture2D texture = this.decodeBundle.LoadAsset<Texture2D>(name);
				if (texture != null)
				{
					this.textureNameTable.Add(texture.name, texture);
				}
				return texture;
			}
			return null;
		}

		public override TextAsset[] GetTextAssets()
		{
			return this.textAssets;
		}

		public override AudioClip[] GetAudioClips()
		{
			return this.audioClips;
		}

		/// <summary>
		/// Distinct numbers taken from the last two characters of texture names during a load-all
		/// pass; cleared by Dispose.
		/// </summary>
		private List<int> colorList = new List<int>();

		public override List<int> GetColorNumberList()
		{
			return this.colorList;
		}

		public override float GetProgress()
		{
			return this.progress;
		}

		public override void Dispose(bool unloadFromManager = true)
		{
			// When the manager reports that it did not unload this loader, nothing is released;
			// passing false skips the manager and releases directly.
			if (unloadFromManager)
			{
				bool ret = ResourceManager.UnloadAssetFile(this);
				if (ret == false)
				{
					return;
				}
			}

			if (this.assetWWW != null)
			{
				this.assetWWW.Dispose();
				this.assetWWW = null;
			}

			if (this.decodeBundleRequest != null)
			{
				this.decodeBundleRequest = null;
			}

			if (this.decodeBundle != null)
			{
				// Unload(true) also destroys every object loaded from the inner bundle, so
				// textures handed out earlier stop being usable.
				this.decodeBundle.Unload(true);
				this.decodeBundle = null;
			}

			if (this.textureBundleRequest != null)
			{
				this.textureBundleRequest = null;
			}

			if (this.textureNameTable.Count > 0)
			{
				this.textureNameTable.Clear();
			}

			if (this.textAssets != null)
			{
				for (int j = 0; j < this.textAssets.Length; j++)
				{
					this.textAssets[j] = null;
				}
				this.textAssets = null;
			}

			this.colorList.Clear();

			return;
		}

		private string filePath = string.Empty;
		private string assetName = string.Empty;
		private string fullPath = string.Empty;

		public override void Request(string _filePath, string _fileName = null, bool _cacheInScene = false, bool _cacheBundle = false)
		{
			this.filePath = _filePath;

			this.assetName = _fileName;

			this.isCacheInScene = _cacheInScene;

			this.isCacheBundle = _cacheBundle;

			// The URL always uses the android and 1_0 subfolders, e.g. filePath "ui/icon.unity3d"
			// becomes streamingAssetsPath + "/android/1_0/ui/icon.unity3d".
			string streamingAssetRoots = Application.streamingAssetsPath + "/";
			this.fullPath = streamingAssetRoots + "android/";
			this.fullPath = this.fullPath + "1_0/" + this.filePath;

			// Clears the stages of any earlier run and resets the flags so that Update starts
			// again from the download stage.
			this.decodeBundleRequest = null;
			this.textureBundleRequest = null;
			this.isDone = false;
			this.progress = 0f;
			this.isError = false;
			this.assetWWW = new WWW(this.fullPath);

			return;
		}

		public override string GetFilePath()
		{
			return this.filePath;
		}

		public override string GetURL()
		{
			return this.fullPath;
		}

		public override int IncrementReference()
		{
			// Plain counter with no lower bound; this class only reports it and never acts on its
			// value.
			this.referenceCnt += 1;
			return this.referenceCnt;
		}

		public override int DecrementReference()
		{
			this.referenceCnt -= 1;
			return this.referenceCnt;
		}

		public override int GetReferenceCount()
		{
			return this.referenceCnt;
		}

		/// <summary>
		/// 完了時処理
		/// </summary>
		public override void OnDoneResult()
		{
			// Callbacks run in registration order, with true meaning success; the list is not
			// cleared here, so a second call repeats every callback.
			foreach (var action in OnResult)
			{
				action(!this.isError, this);
			}
			return;
		}

		/// <summary>
		/// フレーム毎アップデート
		/// </summary>
		public override void Update()
		{
			if (this.isDone)
			{ // 終了しているなら
				return;
			}

			if (this.waitRequestFrame > 0)
			{
				this.waitRequestFrame -= 1;
				if (this.waitRequestFrame <= 0)
				{ // ストリーミング終了待ち時間が終了
					this.assetWWW = new WWW(this.fullPath);
				}
				else
				{ // まだストリーミング終了待ち中
					return;
				}
			}
			else
			{
				if (this.assetWWW != null)
				{ // 通常ストリーミング
					this.UpdateWWW();
				}
			}

			// Also runs in the same frame in which UpdateWWW starts the memory load, so the bundle
			// stage is polled without waiting a frame.
			if (this.decodeBundleRequest != null)
			{ // 画像取得中なら
				this.UpdateAssetBundleRequest();
			}

			return;
		}

		private void UpdateWWW()
		{
			// WWW progress is shifted down by 0.1, e.g. 0.6 is reported as 0.5, so the value stays
			// below 1 until the asset stage finishes and sets it to 1.
			if (this.assetWWW.progress > 0.1f)
			{
				this.progress = this.assetWWW.progress - 0.1f;
			}

			if (this.assetWWW.isDone)
			{ // 読込完了
				if (!string.IsNullOrEmpty(this.assetWWW.error))
				{ // エラー発生
					this.isError = true;
				}

				if (!this.isError
					&& this.assetWWW.assetBundle != null)
				{
					// The encrypted payload is a TextAsset named after the file without its
					// extension, e.g. "ui/icon.unity3d" looks for "icon".
					string gotName = Path.GetFileNameWithoutExtension(this.filePath);
					var bytesAsset = this.assetWWW.assetBundle.LoadAsset<TextAsset>(gotName);
					if (bytesAsset != null)
					{
						try
						{
							byte[] bundleCompress = bytesAsset.bytes;
							// A failure in decryption or in starting the memory load ends the
							// request as an error instead of leaving it pending.
							byte[] decryptData = AesEncryptor.Decrypt(bundleCompress);

							this.decodeBundleRequest = AssetBundle.LoadFromMemoryAsync(decryptData);
						}
						catch (Exception)
						{
							this.isDone = true;
							this.isError = true;
						}
					}
					else
					{
						this.isDone = true;
						this.isError = true;
					}
					// The outer bundle and its objects are unloaded once the encrypted bytes have
					// been read, whether or not decryption worked.
					this.assetWWW.assetBundle.Unload(true);
				}
				else
				{
					// Covers both a WWW error and a response that holds no asset bundle.
					this.isDone = true;
					this.isError = true;
				}
				// The WWW is released in every completed case, which also stops Update from
				// polling it again.
				this.assetWWW.Dispose();
				this.assetWWW = null;
			}
			else
			{ // 読込中
			}
		}

		private void UpdateAssetBundleRequest()
		{
			// Second stage: once the load-all request is running, this branch only waits for it to
			// complete.
			if (this.textureBundleRequest != null)
			{ // テクスチャ非同期読込中なら
				if (this.textureBundleRequest.isDone)
				{ // テクスチャ非同期読込終了
                    UnityEngine.Object[] objects = this.textureBundleRequest.allAssets;
                    if (objects != null)
					{
						List<TextAsset> tempList = new List<TextAsset>();
						List<AudioClip> audioList = new List<AudioClip>();

						foreach (var asset in objects)
						{
                            Texture2D tex = asset as Texture2D;
							TextAsset text = asset as TextAsset;
							AudioClip zAudio = asset as AudioClip;

							if (tex != null)
							{
								// バリエーション番号は後ろから2文字取得*
								{
									// Names of three or more characters whose last two characters
									// parse as an int add that number once, e.g. "face_03" adds 3,
									// while "ab" and "face_x1" add nothing.
									if (tex.name.Length >= 3)
									{
										var varString = tex.name.Substring(tex.name.Length - 2, 2);

										int varNumber;
										if (int.TryParse(varString, out varNumber))
										{
                                            if (!this.colorList.Contains(varNumber))
                                            {
                                                this.colorList.Add(varNumber);
                                            }
                                        }
									}
								}

								// When two textures share a name, the first one seen is kept.
								if (this.textureNameTable.ContainsKey(tex.name) == false)
								{ // テーブルにまだ追加されていないなら
									this.textureNameTable.Add(tex.name, tex);
								}
							}
							else if (text != null)
							{
								tempList.Add(text);
							}
							else if (zAudio != null)
							{
								audioList.Add(zAudio);
							}
						}

						// An array is replaced only when assets of that kind were found, so a
						// bundle without text or audio leaves the earlier arrays as they were.
						if (tempList.Count > 0)
						{ // テキストが追加されていたなら
							this.textAssets = tempList.ToArray();
						}

						if (audioList.Count > 0)
						{
							this.audioClips = audioList.ToArray();
						}
					}
                    if (!isCacheBundle)
                    {
                        // Unload(false) frees the bundle data but keeps the objects already
                        // loaded, which the table and arrays still reference.
                        this.decodeBundleRequest.assetBundle.Unload(false);
                    }
					this.decodeBundleRequest = null;
					this.textureBundleRequest = null;
					this.isDone = true;
					this.progress = 1f;
				}
			}
			else if (this.decodeBundleRequest.isDone)
			{
				if (this.decodeBundleRequest.assetBundle != null)
				{ // AssetBundleの取得に成功したなら
					// Kept so that Dispose can unload it and GetAssetBundle or GetImageByName can
					// use it.
					this.decodeBundle = this.decodeBundleRequest.assetBundle;
					// With bundle caching the request ends here without loading any assets;
					// callers pull them from the bundle themselves.
					if (this.isCacheBundle)
					{
						this.isDone = true;
						this.isError = false;
					}
					else if (string.IsNullOrEmpty(this.assetName))
					{ // アセット名の指定が無いなら
                        // With no asset name, every asset is loaded asynchronously, and the second
                        // stage above collects the result.
                        this.textureBundleRequest = this.decodeBundle.LoadAllAssetsAsync();
					}
					else if (this.textureNameTable.ContainsKey(this.assetName) == false)
					{ // アセット名の指定があり、そのアセットがテーブルにまだ追加されていないなら
						// Only this one named texture is loaded and the request then finishes; a name
						// the bundle holds no texture for is an error.
						Texture2D texture = this.decodeBundle.LoadAsset<Texture2D>(this.assetName);
						if (texture != null)
						{
							this.textureNameTable.Add(texture.name, texture);
						}
						this.isDone = true;
						this.isError = (texture == null);
					}
					else
					{ // the asset is already in the table
						this.isDone = true;
						this.isError = false;
					}
				}
				else
				{ // AssetBundleの取得に失敗したなら
					// A decrypted payload that does not form a bundle ends the request as an
					// error.
					this.isDone = true;
					this.isError = true;
				}
			}
		}

		public override void AddResultCallback(Action<bool, AesBaseFileLoader> action)
		{
			this.OnResult.Add(action);
		}

		private Texture2D[] GetCurrentImages()
		{

			// Builds a new array from the table on each call, in dictionary enumeration order;
			// returns null rather than an empty array when no texture is loaded.
			if (this.textureNameTable.Count > 0)
			{
				Texture2D[] textures = new Texture2D[this.textureNameTable.Count];
				int cnt = 0;

				foreach (var keyVal in this.textureNameTable)
				{
					textures[cnt] = keyVal.Value;
					cnt += 1;
				}

				return textures;
			}
			else
			{
				return null;
			}
		}
	}
}
