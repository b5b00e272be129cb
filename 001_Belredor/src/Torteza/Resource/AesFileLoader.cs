/*
 * Loads an encrypted asset bundle from the local cache over several frames. Request records the
 * path and options and arms a short random frame delay. Update then reads the file, opens it as an
 * outer bundle, decrypts the TextAsset inside named after the file, and opens the decrypted bytes
 * as the real bundle. Depending on the options, that bundle is kept as is, loaded whole and sorted
 * into textures, texts and clips, or searched for one named texture. IsDone and IsError report the
 * outcome, OnDoneResult passes it to registered callbacks, and Dispose releases the bundle and
 * cached objects.
 */
using System;
using System.Collections.Generic;
using System.IO;
using AvoEx;
using Ionic.Zip;
using UnityEngine;

namespace Torteza.Resource
{
	// スクリプトファイルを扱うバッチ処理
	public abstract class AesBaseFileLoader
	{
		public abstract bool IsDone();											// ダウンロードしたか
		public abstract bool IsError();											// ダウンロードエラーはないか
		public abstract bool IsCacheInScene();									// シーン中でキャッシュしているか
		public abstract string GetErrorMessage();								// エラーメッセージを取り出す
		public abstract bool IsTimeOut();										// ダウンロードがタイムアウトしたか
		public abstract void Dispose(bool unloadFromManager = true);			// キャッシュしていたファイルを廃棄する
		public abstract void Update();											// ファイルローダーのアップデート
		public abstract void Request(string _filePath, string _fileName = null, bool _cacheInScene = false, bool _cacheBundle = false);	// ファイルを読み込む
		public abstract string GetFilePath();									// ファイル名を取得したい
		public abstract string GetURL();										// URLを取得したい
		public abstract AssetBundle GetAssetBundle();							// アセットバンドルを取り出す
		public abstract Texture2D GetImage();									// 画像を返す
		public abstract Texture2D GetImageByName(string name);					// 画像を名前指定で返す
		public abstract Texture2D[] GetImages();								// 画像を返す
		public abstract TextAsset[] GetTextAssets();							// テキストを返す
		public abstract AudioClip[] GetAudioClips();							// 音声を返す
		public abstract List<int> GetColorNumberList();
		public abstract int IncrementReference();
		public abstract int DecrementReference();
		public abstract int GetReferenceCount();
		public abstract void OnDoneResult();
		public abstract float GetProgress();                                            // 現在のプログレスを返す
		public abstract void AddResultCallback(Action<bool, AesBaseFileLoader> action);	// Resultのコールバックを追加する
	}


	/// <summary>
	/// Each stage lives in a nullable request field, and which of cacheBundleRequest,
	/// decodeBundleRequest and textureBundleRequest is set tells Update which stage to poll.
	/// </summary>
	public class AesCacheFileLoader : AesBaseFileLoader
	{
		public List<Action<bool, AesBaseFileLoader>> OnResult = new List<Action<bool, AesBaseFileLoader>>();

		/// <summary>
		/// Starts true, so a loader that has not been given a Request reports as finished and its
		/// Update does nothing.
		/// </summary>
		bool isDone = true;																// ダウンロード処理が終了したか
		bool isError = false;															// 失敗したか
		string errorMsg = string.Empty;													// エラーメッセージ
		bool isCacheInScene = false;													// シーン中キャッシュか
		bool isCacheBundle = false;														// キャッシュバンドルとして使用するか
		/// <summary>
		/// The first texture stored under a given name is kept; GetImage, GetImages and
		/// GetImageByName all read from this table.
		/// </summary>
		Dictionary<string, Texture2D> textureNameTable = new Dictionary<string, Texture2D>();	// Textureの名前記憶テーブル
		bool isTimeOut = false;															// タイムアウトか
		TextAsset[] textAssets;															// 使用するテキスト
		AudioClip[] audioClips;															// オーディオクリップ
		List<int> colorList = new List<int>();											// カラーの番号を記録しておく useNewSpriteKeyを用いると純正LoadしないとcolorNumberを決められないので、ここでいれておく
		float progress = 0;																// プログレス

		// ダウンロード中の情報
		string filePath = string.Empty;
		string assetName = string.Empty;
		string fullPath = string.Empty;

		// 使われているファイル
		AssetBundleCreateRequest cacheBundleRequest = null;	// キャッシュバンドル
		AssetBundleCreateRequest decodeBundleRequest = null;// 複合化したバンドル
		AssetBundle decodeBundle = null;                    // バンドル
		AssetBundleRequest textureBundleRequest = null;		// 中身を展開するバンドルリクエスト

		/// <summary>
		/// Only counted here: IncrementReference and DecrementReference return the new value, and
		/// nothing in this class acts on it.
		/// </summary>
		int referenceCnt = 0;								// 参照カウント 0になったら削除するだけです
		/// <summary>
		/// Set to a value from 1 to 9 by Request, because Random.Range with ints excludes its upper
		/// bound; Update counts it down before opening the file.
		/// </summary>
		int waitRequestFrame = 0;							// 一応ファイルを開くなら待つ

		public AesCacheFileLoader()
		{

		}


		public override bool IsDone()
		{
			return isDone;
		}

		public override bool IsError()
		{
			return isError;
		}

		public override bool IsCacheInScene()
		{
			return isCacheInScene;
		}

		public override string GetErrorMessage()
		{
			return errorMsg;
		}

		public override bool IsTimeOut()
		{
			return isTimeOut;
		}

		public override Texture2D GetImage()
		{
			Texture2D[] currentImages = GetCurrentImages();
			// Returns whichever texture the table enumerates first, or null when nothing has been
			// loaded.
			if(currentImages != null) { return currentImages[0]; }
			return null;
		}

		public override Texture2D[] GetImages()
		{
			// 全部返す
			return GetCurrentImages();
		}

		public override Texture2D GetImageByName(string name)
		{
			// On a table miss, falls back to the decoded bundle and caches any texture found; with
			// no decoded bundle the result is null.
			if(textureNameTable.ContainsKey(name)) { return textureNameTable[name]; }
			if(decodeBundle != null)
			{
				Texture2D returnTexture = decodeBundle.LoadAsset<Texture2D>(name);
				if(returnTexture != null)
				{
					textureNameTable.Add(returnTexture.name, returnTexture);
				}
				return returnTexture;
			}
			return null;
		}

		public override TextAsset[] GetTextAssets()
		{
			return textAssets;
		}

		public override AudioClip[] GetAudioClips()
		{
			return audioClips;
		}

		public override List<int> GetColorNumberList()
		{
			return colorList;
		}

		public override float GetProgress()
		{
			return progress;
		}

		public override AssetBundle GetAssetBundle()
		{
			return decodeBundle;
		}


		// 手動でDisposeすることは２通り存在、リソースマネージャー管理からはずされるパターンと、ファイルそのもののdisposeを行うパターン
		public override void Dispose(bool unloadFromManager = true)
		{
			// リソースマネージャーから削除を行うパターン
			if(unloadFromManager)
			{
				// When the manager's UnloadAssetFile returns false, the loader keeps everything
				// and returns.
				bool canDispose = ResourceManager.UnloadAssetFile(this);
				if(!canDispose) { return; }
			}

			// ここ以降はリソースマネージャーの管理下につかなくなる キャッシュファイルの削除

			if(cacheBundleRequest != null)
			{
				cacheBundleRequest = null;
			}

			if(decodeBundleRequest != null)
			{
				decodeBundleRequest = null;
			}

			if(decodeBundle != null)
			{
				// Unload(true) also destroys objects already loaded from the bundle, so textures
				// handed out earlier stop being usable.
				decodeBundle.Unload(true);
				decodeBundle = null;
			}

			if(textureBundleRequest != null)
			{
				textureBundleRequest = null;
			}

			// テクスチャーの名前登録テーブルを削除する
			if(textureNameTable.Count > 0)
			{
				textureNameTable.Clear();
			}

			if(textAssets != null)
			{
				for(int i=0; i<textAssets.Length; i++)
				{
					textAssets[i] = null;
				}
				textAssets = null;
			}

			colorList.Clear();

			// Marking the loader done stops Update from driving any stage after disposal.
			isDone = true;
		}




		public override void Request(string _filePath, string _assetName = null, bool _cacheInScene = false, bool _cacheBundle = false)
		{
			// アセットバンドルのファイル名が指定されればそれが有効

			filePath = _filePath;
			assetName = _assetName;
			isCacheInScene = _cacheInScene;
			isCacheBundle = _cacheBundle;

			// The path is resolved against the cache directory when the request is made.
			fullPath = ResourceManager.GetCachePath() + filePath;

			// Clearing the stage fields lets the same loader be requested again after an earlier
			// load.
			cacheBundleRequest = null;
			decodeBundleRequest = null;
			textureBundleRequest = null;

			isDone = false;
			isError = false;

			// A fresh delay for each request spreads the file reads of loaders requested in the
			// same frame over several frames.
			waitRequestFrame = UnityEngine.Random.Range(1, 10);
		}

		public override string GetFilePath()
		{
			return filePath;
		}

		public override string GetURL()
		{
			return fullPath;
		}


		public override int IncrementReference()
		{
			referenceCnt++;
			return referenceCnt;
		}

		public override int DecrementReference()
		{
			referenceCnt--;
			return referenceCnt;
		}

		public override int GetReferenceCount()
		{
			return referenceCnt;
		}

		// イベントをコールバックする
		public override void OnDoneResult()
		{
			// Every registered callback gets success as !isError; the list is not cleared, so
			// calling this again repeats every call.
			foreach(Action<bool, AesBaseFileLoader> act in OnResult)
			{
				act(!isError, this);
			}
		}

		public override void Update()
		{
			if(isDone) { return; }

			// フレームがすごい回る可能性があるので、こうしておく
			// 一応ファイルを開くならLoad待ってほしい
			if(waitRequestFrame > 0)
			{
				waitRequestFrame--;

				// The file is read synchronously on the frame the count reaches zero, and the
				// outer bundle starts loading from those bytes.
				if(waitRequestFrame <= 0)
				{
					byte[] buffer = File.Load(fullPath);
					cacheBundleRequest = AssetBundle.LoadFromMemoryAsync(buffer);
				}
				else
				{
					// 指定数フレーム待たないと起動しない
					return;
				}
			}
			else if(cacheBundleRequest != null)
			{
				UpdateCacheBundleRequest();
			}
			
			// Checked after the outer stage on every frame, so the decode stage is first polled on
			// the same frame the outer stage hands over.
			if(decodeBundleRequest != null)
			{
				UpdateAssetBundleRequest();
			}
		}


		// キャッシュバンドルの更新
		private void UpdateCacheBundleRequest()
		{
			if(cacheBundleRequest != null)
			{
				if(cacheBundleRequest.isDone)
				{
					if(cacheBundleRequest.assetBundle == null)
					{
						cacheBundleRequest = null;
						errorMsg = "AssetBundle Error: " + filePath;
						isError = true;
						isDone = true;
					}
					else
					{
						// アセットの取り出しを行う
						string assetName = System.IO.Path.GetFileNameWithoutExtension(filePath);
						// The outer bundle must hold a TextAsset named after the file: for
						// "chara/face_01.unity3d" the name looked up is "face_01".
						TextAsset textAsset = cacheBundleRequest.assetBundle.LoadAsset<TextAsset>(assetName);
						if(textAsset != null)
						{
							try
							{
								byte[] bytes = textAsset.bytes;
								// An exception while decrypting ends the load with an error
								// through the catch below.
								byte[] data = AesEncryptor.Decrypt(bytes);
							
								// 格納用Assetbundleを廃棄する
								cacheBundleRequest.assetBundle.Unload(true);
								cacheBundleRequest = null;

								// The decrypted bytes are opened as the real bundle, which
								// UpdateAssetBundleRequest polls from now on.
								decodeBundleRequest = AssetBundle.LoadFromMemoryAsync(data);
							}
							catch(Exception e)
							{
								// The outer bundle is unloaded here too, unless it already was.
								if(cacheBundleRequest != null)
								{
									cacheBundleRequest.assetBundle.Unload(true);
									cacheBundleRequest = null;
								}
								errorMsg = "AssetBundle Decode Break: " + filePath + "," + e.Message;
								isError = true;
								isDone = true;
							}
						}
						else
						{
							cacheBundleRequest.assetBundle.Unload(true);
							cacheBundleRequest = null;
							// The message names the file name without extension computed above,
							// not the requested asset name.
							errorMsg = "AssetBundle None TextAsset : " + assetName;
							isError = true;
							isDone = true;
						}
					}
				}
			}
		}


		// 解凍用バンドルの更新
		private void UpdateAssetBundleRequest()
		{
			// Works in two phases: while textureBundleRequest is null it waits for the decrypted
			// bundle to open, and once that is set it waits for all assets to load.
			if(textureBundleRequest != null)
			{
				// そしてぜんぶのリソースを持って来る処理を待つ
				if(textureBundleRequest.isDone)
				{
					UnityEngine.Object[] objs = textureBundleRequest.allAssets;
					if(objs != null)
					{
						List<TextAsset> textAssetList = new List<TextAsset>();
						List<AudioClip> audioClipList = new List<AudioClip>();
						foreach(var obj in objs)
						{
							Texture2D texture = obj as Texture2D;
							TextAsset textAsset = obj as TextAsset;
							AudioClip audioClip = obj as AudioClip;
							if(texture != null)
							{
								// The last two characters are taken as a colour number: "face_01"
								// adds 1 and "face_12" adds 12, each number only once. "icon" ends
								// in "on", fails to parse and adds nothing, and names under three
								// characters are skipped.
								if(texture.name.Length >= 3)
								{
									// □_01 みたいな感じで後ろから引いていきます
									string colorString = texture.name.Substring(texture.name.Length - 2, 2);	// 01の部分
									int colorNumber = 0;
									if(int.TryParse(colorString, out colorNumber)) 
									{
										// カラー番号をいれる
										if(!colorList.Contains(colorNumber)) { colorList.Add(colorNumber); }
									}
								}

								// Textureは内部的にデコードされているようです 名前登録しておく 名前は登録されていれば上書きしない
								if(!textureNameTable.ContainsKey(texture.name))
								{
									textureNameTable.Add(texture.name, texture);
								}
							}
							// テキストも併存する場合
							else if(textAsset != null)
							{
								// Objects that are neither texture, text nor audio are dropped.
								textAssetList.Add(textAsset);
							}
							else if(audioClip != null)
							{
								audioClipList.Add(audioClip);
							}
						}

						// The arrays are replaced only when something of that kind was found, so
						// an empty result leaves the earlier array in place.
						if(textAssetList.Count > 0)
						{
							textAssets = textAssetList.ToArray();
						}
						if(audioClipList.Count > 0)
						{
							audioClips = audioClipList.ToArray();
						}
					}

					// 使用したら破棄を行う
					decodeBundleRequest = null;
					// Clearing decodeBundleRequest ends polling, while decodeBundle itself stays
					// loaded for GetAssetBundle and GetImageByName.
					textureBundleRequest = null;
					isDone = true;
				}
			}
			// 複合化リクエストが完了しているので次の処理へ
			else if(decodeBundleRequest.isDone)
			{
				if(decodeBundleRequest.assetBundle != null)
				{
					// アセットバンドルを覚えておく
					decodeBundle = decodeBundleRequest.assetBundle;

					// キャッシュのみのAssetBundleであれば、ここで処理を終了させて
					// 何もせずに終了します。
					if(isCacheBundle)
					{
						// A cache-only request stops with the bundle open and loads nothing from
						// it.
						isDone = true;
						isError = false;
					}
					// アセットファイル名の指定がない場合は全部吸い出す
					else if(string.IsNullOrEmpty(assetName))
					{
						textureBundleRequest = decodeBundle.LoadAllAssetsAsync();
					}
					// 名前が指定されていたら、そのファイルだけ登録する 読み込みのキャッシュテーブルをつくっておいて、それが登録されていなければ登録する
					else if(!textureNameTable.ContainsKey(assetName))
					{
						// Only the named texture is loaded, synchronously, and a name already in
						// the table skips loading and finishes at once.
						Texture2D returnTexture = decodeBundle.LoadAsset<Texture2D>(assetName);
						if(returnTexture != null)
						{
							textureNameTable.Add(returnTexture.name, returnTexture);
							isDone = true;
							isError = false;
						}
						// 画像がない場合はエラー
						else
						{
							isDone = true;
							isError = true;
							errorMsg = "AssetBundle None Texture : " + assetName;
							decodeBundleRequest.assetBundle.Unload(true);
							decodeBundleRequest = null;
						}
					}
					// A name already in the table is loaded; the request ends there.
					else
					{
						isDone = true;
						isError = false;
					}
				}
				else
				{
					// Decrypted bytes that do not open as a bundle end the load with an error.
					errorMsg = "AssetBundle Error: " + filePath;
					isDone = true;
					isError = true;
				}
			}
		}

		// コールバックを加える
		public override void AddResultCallback(Action<bool, AesBaseFileLoader> action)
		{
			OnResult.Add(action);
		}

		/// <summary>
		/// 現在のイメージ画像を返す
		/// </summary>
		/// <returns>The current image.</returns>
		private Texture2D[] GetCurrentImages()
		{
			// Copies the table's values, in enumeration order, into a new array on each call; an
			// empty table gives null, not an empty array.
			if(textureNameTable.Count > 0)
			{
				Texture2D[] textures = new Texture2D[textureNameTable.Count];
				int i = 0;
				foreach(var textureTable in textureNameTable)
				{
					textures[i] = textureTable.Value;
					i++;
				}

				return textures;
			}
			return null;
		}
	}
}
