/*
 * Loads game assets from three places: Unity Resources, asset bundles kept in a local cache
 * folder, and files fetched through the Aes*FileLoader classes. It also tracks which downloaded
 * files are current. Loaders are shared by file path. A new request goes into
 * aesProcessLoaderTable, and the Process pump registered with Main updates it each frame. A
 * finished loader that still holds references moves to aesDoneLoaderTable, where later requests
 * reuse it and add a reference. Freshness comes from comparing updatedAt in cacheAssetTable (read
 * from an encrypted list file) with serverAssetTable (read from a downloaded list), so
 * LoadServerAssetList must finish before update checks or cache registration have data.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

namespace Torteza.Resource
{
    /// <summary>
    /// 動的リソース管理クラス.
    /// </summary>
    public static class ResourceManager
    {
        //--------------------------------------------
        // 定数, enum, subclass
        //--------------------------------------------
        private const string CACHE_LIST_NAME = "download_files_cache"; //!< iosは保存出来ないのでCacheDirectoryに設置
        /// <summary>
        /// Name of the server-side list of files and their update info, fetched through
        /// LoadServerAsync by LoadServerAssetList.
        /// </summary>
        private const string SERVER_LIST_NAME = "download_files.bin";

        /// <summary>
        /// These names are static fields rather than constants because they are built at run time
        /// from AppConfig's bundle extension.
        /// </summary>
        private static string CACHE_ATLAS_NAME = "resources_atlas" + AppConfig.AesAssetBundleExtension;
        private static string CACHE_SPINE_NAME = "resources_spine" + AppConfig.AesAssetBundleExtension;
        private static string CACHE_SE_NAME = "resources_se" + AppConfig.AesAssetBundleExtension;
        private static string CACHE_BGM_00_NAME = "resources_bgm_00" + AppConfig.AesAssetBundleExtension;
        private static string CACHE_BGM_01_NAME = "resources_bgm_01" + AppConfig.AesAssetBundleExtension;
        /// <summary>
        /// Boot bundle named per platform folder. It is the fallback in every cache-bundle lookup
        /// and is not part of cacheDownloadKeys.
        /// </summary>
        private static string CACHE_BOOT_IOS_NAME = "resources_boot_" + AppConfig.GetPlatformFolderName() + AppConfig.AesAssetBundleExtension;

        /// <summary>
        /// Static initializers run in textual order, so this array must stay below the name fields
        /// it reads; placed above them it would hold nulls.
        /// </summary>
        private static string[] cacheDownloadKeys = new string[]
        {
            CACHE_ATLAS_NAME,
            CACHE_SPINE_NAME,
            CACHE_SE_NAME,
            CACHE_BGM_00_NAME,
            CACHE_BGM_01_NAME
        };

        /// <summary>
        /// 直ダウンロードファイル情報.
        /// </summary>
        class AssetInfo
        {
            public string hash;
            /// <summary>
            /// MinValue means "no date known", so any dated server entry compares as newer in the
            /// freshness checks.
            /// </summary>
            public System.DateTime updatedAt = System.DateTime.MinValue;
            public double fileSizeMB;

            /// <summary>
            /// Entry for one file in either asset table; Parse fills it from list JSON and
            /// ToDictonary writes it back.
            /// </summary>
            public AssetInfo()
            {
                hash = string.Empty;
                fileSizeMB = 0.0f;
            }

            public AssetInfo(AssetInfo baseInfo)
            {
                // The copy constructor gives cacheAssetTable its own object, so later changes to
                // the server entry don't alter the cached record.
                hash = string.Copy(baseInfo.hash);
                updatedAt = baseInfo.updatedAt;
                fileSizeMB = baseInfo.fileSizeMB;
            }

            /// <summary>
            /// A missing or empty updatedAt becomes MinValue, so any dated server entry counts as
            /// newer. Text that neither the current nor the invariant culture reads throws.
            /// </summary>
            public void Parse(System.Collections.IDictionary dic)
            {
                // Missing keys fall back to the given default through JsonAccessor, so a list
                // entry with no hash gets an empty hash.
                hash = JsonAccessor.TryGetValueJ(dic, "hash", string.Empty);

                string day = JsonAccessor.TryGetValueJ(dic, "updatedAt", string.Empty);
                if (!string.IsNullOrEmpty(day))
                {
                    // Reads with the current culture first, matching ToDictonary, which writes
                    // with the current culture; the invariant culture is only a second try.
                    if (!System.DateTime.TryParse(day, out updatedAt))
                    {
                        updatedAt = System.DateTime.Parse(day, System.Globalization.CultureInfo.InvariantCulture);
                    }
                }
                else 
                { 
                    updatedAt = System.DateTime.MinValue;
                }

                string strSize = JsonAccessor.TryGetValueJ(dic, "fileSizeMB", string.Empty);
                if (!string.IsNullOrEmpty(strSize))
                {
                    double n;
                    // Non-empty text that does not parse as a number leaves fileSizeMB unchanged,
                    // which is 0 for a new instance.
                    if (double.TryParse(strSize, out n))
                    {
                        fileSizeMB = n;
                    }
                }
                else
                {
                    fileSizeMB = 0.0f;
                }
            }

            /// <summary>
            /// Every value is written as text, e.g. fileSizeMB 1.5 becomes "1.5", and Parse reads
            /// it back from that text.
            /// </summary>
            public System.Collections.IDictionary ToDictonary()
            {

                return new Dictionary<string, string>
                {
                    {"hash", hash},
                    {"updatedAt", updatedAt.ToString()}, 
                    {"fileSizeMB", fileSizeMB.ToString()}
                };
            }
        }


        //--------------------------------------------
        // UNITY コールバック
        //--------------------------------------------
        //--------------------------------------------
        // パブリック
        //--------------------------------------------
        public delegate void DoneDelegate();
        /// <summary>
        /// False until Initialize runs, and false again while ReloadCacheResourceLoaders is
        /// reloading bundles.
        /// </summary>
        public static bool IsDone() { return isDone; }

        /// <summary>
        /// 初期化
        /// </summary>
        public static void Initialize()
        {
            // Reading the cache list here is what later freshness checks and SaveCacheAssetList
            // build on.
            LoadCacheAssetList();

            isDone = true;
        }

        /// <summary>
        /// キャッシュ保持型のリソースを再読込する.
        /// </summary>
        public static bool ReloadCacheResourceLoaders()
        {
            //既に最新版をDLしていれば削除して再DL
            if (ExitsCacheDownLoaderKeys())
            {
                // Old entries must go first, because ProcessWaitCacheLoader adds each reloaded
                // loader with Dictionary.Add, which throws on a key that is already present.
                RemoveCacheDownLoaderKeys();

                // Bundles load one at a time: the atlas now, then the names queued below in order,
                // each started by ProcessWaitCacheLoader when the previous one finishes.
                currentLoader = LoadCacheAsync(CACHE_ATLAS_NAME, null, null, true, true);
                stackLoaderNameList.Add(CACHE_SPINE_NAME);
                stackLoaderNameList.Add(CACHE_SE_NAME);
                stackLoaderNameList.Add(CACHE_BGM_00_NAME);
                stackLoaderNameList.Add(CACHE_BGM_01_NAME);

                // The reload counts as not done until the last queued bundle finishes; the done
                // delegates fire then.
                isDone = false;
                Main.RegistProceses(ProcessWaitCacheLoader);

                //非同期ダウンロード開始
                return true;
            }
            return false;
        }

        ///<summary>
        ///キャッシュ取得ダウンロード用ディクショナリ削除
        ///</summary>
        static private void RemoveCacheDownLoaderKeys()
        {
            // Boot bundle entries are left alone, so lookups keep falling back to it while the
            // five bundles reload.
            foreach (var key in cacheDownloadKeys)
            {
                if (resourceCacheLoaders.ContainsKey(key))
                {
                    resourceCacheLoaders.Remove(key);
                }
            }
        }

        /// <summary>
        /// True only when every one of the five bundle files exists in the cache folder; one
        /// missing file makes the reload a no-op that returns false.
        /// </summary>
        static private bool ExitsCacheDownLoaderKeys()
        {
            foreach (var key in cacheDownloadKeys)
            {
                if (!ExitsCache(key))
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// When loading is already done, the delegate runs at once and is also kept, so it runs
        /// again after the next reload finishes.
        /// </summary>
        public static void AddDoneDelegate(DoneDelegate del)
        {
            if (IsDone())
                del();

            doneDelegates += del;
        }

        public static void RemoveDoneDelegate(DoneDelegate del)
        {
            // Removal is deferred: the delegate still runs at the next completion and is
            // unsubscribed right after it.
            removeDelegateList.Add(del);
        }

        #region 非同期完了待機処理....
        /// <summary>
        /// Per-frame step for the reload: returns false while a bundle is pending or another
        /// remains queued, and true after the last one is stored and the done delegates have run.
        /// </summary>
        private static bool ProcessWaitCacheLoader()
        {
            // Storing the finished loader in resourceCacheLoaders keeps it reachable for the
            // LoadLocal* lookups.
            if (currentLoader.IsDone())
            {
                //リストに登録しアンロードを避ける
                resourceCacheLoaders.Add(currentLoader.GetFilePath(), currentLoader);

                //起動時のアセットバンドルアンロード時覚え
                System.GC.Collect();
                // A collection and unused-asset unload run after each bundle, so memory is
                // released between loads instead of only at the end.
                Resources.UnloadUnusedAssets();

                if (stackLoaderNameList.Count > 0)
                {
                    // Dequeue from the front keeps the order spine, SE, BGM 00, BGM 01.
                    currentLoader = LoadCacheAsync(stackLoaderNameList[0], null, null, true, true);
                    stackLoaderNameList.RemoveAt(0);
                    return false;
                }
                else
                {
                    // Reached only when the queue is empty; control then falls through to the
                    // completion steps below.
                    currentLoader = null;
                }
            }
            else
            {
                return false;
            }

            ExecuteDoneDelegate();

            isDone = true;

            return true;
        }

        /// <summary>
        /// Runs the whole multicast chain once, then applies removals requested through
        /// RemoveDoneDelegate.
        /// </summary>
        private static void ExecuteDoneDelegate()
        {
            if (doneDelegates != null)
                doneDelegates();

            // Removals are applied after the call, never during it.
            foreach (DoneDelegate del in removeDelegateList)
            {
                doneDelegates -= del;
            }

            removeDelegateList.Clear();
        }

        #endregion

        #region Load Local Asset

        /// <summary>
        /// Returns false as written, so every LoadLocal* method that checks it takes its
        /// Resources.Load branch.
        /// </summary>
        public static bool IsUsedCacheAssetBundle()
        {
            return false;
        }

        /// <summary>
        /// Builds the bundle asset name from a lowercase path, e.g. "UI/Icon" with ext "png" gives
        /// "assets/resources/ui/icon.png", then looks it up in a loaded cache bundle or the boot
        /// bundle; returns null if neither is loaded.
        /// </summary>
        static private Object _LoadLocalAsset(string path, string ext, bool isSpineRes = false)
        {        
            var srcPath = path.ToLower();
            var cachePath = "assets/resources/" + srcPath;
            if (!string.IsNullOrEmpty(ext))
            {
                cachePath += "." + ext;
            }

            Object result = null;
            if (isSpineRes)
            {
                // Spine assets come from the spine bundle, and null is returned while that loader
                // is still running.
                if (resourceCacheLoaders.ContainsKey(CACHE_SPINE_NAME))
                {
                    var loader = resourceCacheLoaders[CACHE_SPINE_NAME];
                    if (loader.IsDone())
                    {
                        result = loader.GetAssetBundle().LoadAsset(cachePath);
                    }
                    else
                    {
                        return null;
                    }
                }
                else if (resourceCacheLoaders.ContainsKey(CACHE_BOOT_IOS_NAME))
                {
                    var loader = resourceCacheLoaders[CACHE_BOOT_IOS_NAME];
                    if (loader.IsDone())
                    {
                        result = loader.GetAssetBundle().LoadAsset(cachePath);
                    }
                    else
                    {
                        return null;
                    }
                }
            }
            else
            {
                // Non-spine assets use the atlas bundle without an IsDone check, so it must
                // already be loaded.
                if (resourceCacheLoaders.ContainsKey(CACHE_ATLAS_NAME))
                {
                    result = resourceCacheLoaders[CACHE_ATLAS_NAME].GetAssetBundle().LoadAsset(cachePath);
                }
                else if (resourceCacheLoaders.ContainsKey(CACHE_BOOT_IOS_NAME))
                {
                    result = resourceCacheLoaders[CACHE_BOOT_IOS_NAME].GetAssetBundle().LoadAsset(cachePath);
                }
            }

            return result;
        }

        /// <summary>
        /// 端末内のリソースをパスで分離して読み込む.
        /// </summary>
        public static Object LoadLocalFullPath(string path)
        {
            // In the bundle branch the "assets/resources/" prefix is removed from the lowercase
            // path, because _LoadLocalAsset adds it back.
            if (IsUsedCacheAssetBundle())
            {
                var srcPath = path.ToLower();
                srcPath = srcPath.Replace("assets/resources/",string.Empty);
                return _LoadLocalAsset(srcPath, null);
            }
            else
            {
                // Resources.Load takes paths without an extension, so everything from the last dot
                // is dropped, e.g. "Assets/Resources/UI/atlas.png" becomes "UI/atlas" after the
                // next step.
                int dotIndex = path.LastIndexOf(".");
				if (dotIndex != -1) {
					path = path.Substring (0, dotIndex);
				}
                // This match is case-sensitive and needs the exact "Assets/Resources/" spelling.
                path = path.Replace("Assets/Resources/", string.Empty);

                Object result = Resources.Load(path);
                return result;
            }
        }

        /// <summary>
        /// Direct Resources.Load with no path changes; the path must already be relative to a
        /// Resources folder and have no extension.
        /// </summary>
        public static Object LoadLocalAsset(string path)
        {
            Object result = Resources.Load(path);
            return result;
        }

        public static Spine.Unity.SkeletonDataAsset LoadLocalSkeletonDataAsseet(string path)
        {
            if (IsUsedCacheAssetBundle())
            {
                var srcPath = path.ToLower();
                srcPath = srcPath.Replace("assets/resources/", string.Empty);
                return _LoadLocalAsset(srcPath, null, true) as Spine.Unity.SkeletonDataAsset;
            }
            else
            {
                // Strips the extension like LoadLocalFullPath, but leaves any "Assets/Resources/"
                // prefix in place.
                int dotIndex = path.LastIndexOf(".");
                if (dotIndex != -1)
                {
                    path = path.Substring(0, dotIndex);
                }
                Object result = Resources.Load(path);
                return result as Spine.Unity.SkeletonDataAsset;
            }
        }

        /// <summary>
        /// 端末内のリソースをパスで分離して読み込む.
        /// </summary>
        public static Texture2D LoadLocalImage(string path, bool isSpineRes = false)
        {
            // The bundle branch adds ".png"; isSpineRes selects the spine bundle instead of the
            // atlas bundle.
            if (IsUsedCacheAssetBundle())
            {
                return _LoadLocalAsset(path, "png", isSpineRes) as Texture2D;
            }
            else
            {
                Object result = Resources.Load(path);
                return result as Texture2D;
            }
        }

        /// <summary>
        /// 端末内のリソースをパスで分離して読み込む.
        /// </summary>
        public static GameObject LoadLocalPrefab(string path)
        {
            // Atlas textures referenced by the prefab's sprites are bound before the prefab is
            // returned.
            GameObject obj = Resources.Load(path) as GameObject;
            SetupAtlasImage(obj);
            return obj;
        }

        /// <summary>
        /// 端末内BGMのリソースをパスで分離して読み込む.
        /// </summary>
        public static AudioClip LoadLocalBgm(string path)
        {
            if (IsUsedCacheAssetBundle())
            {
                Object result = null;
                var srcPath = path.ToLower();
                var cachePath = "assets/resources/" + srcPath + ".ogg";
                // The lowercase file name chooses the bundle: "Bgm/00_title" gives "00_title",
                // which selects the BGM 00 bundle and the name
                // "assets/resources/bgm/00_title.ogg".
                var fileName = System.IO.Path.GetFileNameWithoutExtension(srcPath);
                if (resourceCacheLoaders.ContainsKey(CACHE_BGM_00_NAME) &&
                    resourceCacheLoaders.ContainsKey(CACHE_BGM_01_NAME))
                {
                    var key = string.Empty;
                    // Any name not starting with "00" goes to the BGM 01 bundle.
                    if (fileName.StartsWith("00"))
                    {
                        key = CACHE_BGM_00_NAME;
                    }
                    else
                    {
                        key = CACHE_BGM_01_NAME;
                    }
                    result = resourceCacheLoaders[key].GetAssetBundle().LoadAsset(cachePath);
                }
                else if (resourceCacheLoaders.ContainsKey(CACHE_BOOT_IOS_NAME))
                {
                    // Used when either BGM bundle is absent, even if the other one is loaded.
                    result = resourceCacheLoaders[CACHE_BOOT_IOS_NAME].GetAssetBundle().LoadAsset(cachePath);
                }

                return result as AudioClip;
            }
            else
            {
                Object result = Resources.Load(path);
                return result as AudioClip;
            }
        }

        /// <summary>
        /// 端末内SEのリソースをパスで分離して読み込む.
        /// </summary>
        public static AudioClip LoadLocalSe(string path)
        {
            if (IsUsedCacheAssetBundle())
            {
                Object result = null;
                var srcPath = path.ToLower();
                var cachePath = "assets/resources/" + srcPath + ".ogg";
                // SE clips come from the single SE bundle as ".ogg" entries, falling back to the
                // boot bundle.
                if (resourceCacheLoaders.ContainsKey(CACHE_SE_NAME))
                {
                    result = resourceCacheLoaders[CACHE_SE_NAME].GetAssetBundle().LoadAsset(cachePath);
                }
                else if (resourceCacheLoaders.ContainsKey(CACHE_BOOT_IOS_NAME))
                {
                    result = resourceCacheLoaders[CACHE_BOOT_IOS_NAME].GetAssetBundle().LoadAsset(cachePath);
                }

                return result as AudioClip;
            }
            else
            {
                Object result = Resources.Load(path);
                return result as AudioClip;
            }
        }

        /// <summary>
        /// 端末内のリソースをパスで分離して読み込む.
        /// </summary>
        public static Object LoadLocalJson(string path)
        {
            // Returns the raw loaded object; callers cast it, e.g. to TextAsset.
            Object obj = Resources.Load(path);
            return obj;
        }

        /// <summary>
        /// 端末内のリソースをパスで分離して読み込む.
        /// </summary>
        public static Object LoadLocalText(string path)
        {
            Object obj = Resources.Load(path);
            return obj;
        }

        /// <summary>
        /// キャッシュのテキスト読み込み
        /// </summary>
        public static string LoadCacheText(string filename)
        {
            // A missing file gives an empty string rather than an exception, so callers cannot
            // tell a missing file from an empty one.
            if (ExitsCache(filename))
            {
                string path = GetCachePath() + filename;
                string str = System.IO.File.ReadAllText(path, System.Text.Encoding.UTF8);

                return str;
            }
            else
            {
                return string.Empty;
            }
        }

        /// <summary>
        /// UIのSpriteにあるAtlas画像をセットアップする.
        /// AtlasInfoが加えられているAtlasの場合はアセットバンドルの場所から.
        /// </summary>
        public static void SetupAtlasImage(GameObject gameObj)
        {
            // The true argument includes inactive children, so hidden sprites get their atlas
            // texture too.
            var sprites = gameObj.GetComponentsInChildren<UISprite>(true);
            if (sprites != null)
            {
                foreach (var sp in sprites)
                {
                    // Atlasのマテリアルから探す
                    if (sp.atlas != null && sp.atlas.spriteMaterial.mainTexture == null)
                    {
                        // Only atlases whose material lost its main texture and that carry an
                        // OmAtlasInfo are reloaded, using the full path stored in that component.
                        var info = sp.atlas.gameObject.GetComponent<OmAtlasInfo>();
                        if (info != null)
                        {
                            // A path that does not resolve to a Texture2D assigns null.
                            var tex = LoadLocalFullPath(info.texturePath) as Texture2D;
                            sp.atlas.spriteMaterial.mainTexture = tex;
                        }
                    }

                    //Spriteの見た目を再描画
                    sp.MarkAsChanged();
                }
            }
        }

        #endregion

        //--------------------------------------------
        // 直DL

        /// <summary>
        /// キャッシュファイルを探してなければサーバーのファイルを非同期でダウンロードし保存する.
        /// （完了時のみコールバックを返す）
        /// </summary>
        /// <param name="cacheInScene">シーン単位キャッシュ（シーン移動時に自動で破棄するか否か）</param>
        /// <param name="cacheBundle">開放を任せるかどうか（falseでも必要時のみLoadOrDownloadでメモリに乗る）</param>
        public static AesBaseFileLoader LoadAssetFile(string filePath, string fileName = null, System.Action<bool, AesBaseFileLoader> callback = null, bool cacheInScene = false, bool cacheBundle = false)
        {
            // A loader already in memory gains one reference here; UnloadAssetFile releases it.
            AesBaseFileLoader loader = GetMemoryAesFileLoader(filePath);
            if (loader != null)
            {
                if (callback != null)
                {
                    // A finished loader's callback is queued for a later frame instead of running
                    // inside this call, so callers see the same timing as for a fresh load.
                    if (loader.IsDone())
                    {
                        AddMemoryLoaderCallback(loader, callback);
                    }
                    else
                    {
                        loader.AddResultCallback(callback);
                    }
                }
                return loader;
            }

            //キャッシュ中か調べる
            if (ExitsCache(filePath))
            {
                // Cached files are read locally; everything else is requested from the server.
                return LoadCacheAsync(filePath, fileName, callback, cacheInScene, cacheBundle);
            }
            else
            {
                return LoadServerAsync(filePath, fileName, callback, cacheInScene, cacheBundle);
            }
        }

        /// <summary>
        /// Returns true only when the loader is dropped from the done table: its reference count
        /// reached zero and it is not scene-cached. It is not disposed here.
        /// </summary>
        public static bool UnloadAssetFile(AesBaseFileLoader loader)
        {
            string path = loader.GetFilePath();
            if (aesDoneLoaderTable.ContainsKey(path))
            {
                // Scene-cached loaders stay in the table at zero references until
                // UnloadSceneCacheAssetFile disposes them.
                int count = loader.DecrementReference();
                if (count <= 0 && !loader.IsCacheInScene())
                {
                    aesDoneLoaderTable.Remove(path);
                    return true;
                }
            }
            // A loader still in flight only loses a reference; Process disposes it when it
            // finishes with none left.
            if (aesProcessLoaderTable.ContainsKey(path))
            {
                int count = loader.DecrementReference();
            }
            return false;
        }

        /// <summary>
        /// Disposes finished scene-cached loaders that no longer hold references; referenced ones
        /// survive the scene change.
        /// </summary>
        public static void UnloadSceneCacheAssetFile()
        {
            // Paths are gathered first because removing from a dictionary while enumerating it
            // throws.
            List<string> cl = new List<string>();
            foreach (string path in aesDoneLoaderTable.Keys)
            {
                AesBaseFileLoader loader = aesDoneLoaderTable[path];
                if (loader.GetReferenceCount() <= 0 && loader.IsCacheInScene())
                {
                    cl.Add(path);
                }
            }
            foreach (string path in cl)
            {
                AesBaseFileLoader loader = aesDoneLoaderTable[path];
                loader.Dispose(false);
                aesDoneLoaderTable.Remove(path);
            }
        }



        /// <summary>
        /// 古くなったキャッシュファイルをすべて破棄する
        /// </summary>
        public static void ClearOldCacheAssetFileAsync(System.Action callback = null)
        {
            // A call made while a removal is still pending is ignored, and its callback never
            // runs.
            if (removeFileList.Count > 0)
            {
                return;
            }
            
            // Stale entries are cached files whose server date is newer or that the server list
            // does not mention. If the server list is not loaded, every cached file qualifies.
            List<string> list = new List<string>();
            foreach (KeyValuePair<string, AssetInfo> i in cacheAssetTable)
            {
                if (serverAssetTable.ContainsKey(i.Key))
                {
                    AssetInfo info = serverAssetTable[i.Key];
                    if (info.updatedAt > i.Value.updatedAt)
                    {
                        //更新されているので対象
                        list.Add(i.Key);
                    }
                }
                else
                {
                    //更新情報がないので対象
                    list.Add(i.Key);
                }
            }

            // Deletion runs over later frames through ProcessRemoveFilesAsync rather than inside
            // this call.
            removeFileList = list;
            removeCallback = callback;
            Main.RegistProceses(ProcessRemoveFilesAsync);
        }

        /// <summary>
        /// Deletes up to 101 files per call and returns false until the list is empty; then it
        /// saves the list once and runs the callback.
        /// </summary>
        static private bool ProcessRemoveFilesAsync()
        {
            List<string> tempList = new List<string>();
            foreach (var filepath in removeFileList)
            {
                // The list file is not saved per file here; SaveCacheAssetList runs once at the
                // end.
                DeleteCache(filepath, false);
                tempList.Add(filepath);
                // The check runs after adding, so the batch stops at 101 files, not 100.
                if (tempList.Count > 100) break;
            }
            foreach (var path in tempList)
            {
                removeFileList.Remove(path);
            }

            if (removeFileList.Count > 0) return false;

            //キャッシュリスト更新
            SaveCacheAssetList();

            if (removeCallback != null)
            {
                removeCallback();
                removeCallback = null;
            }

            return true;
        }


        /// <summary>
        /// キャッシュフォルダを全て破棄する.
        /// </summary>
        public static void ClearAllCacheAssetFile()
        {
            // Removes the whole cache folder and resets both tables, so IsDoneServerAssetList
            // reports false afterwards.
            string path = GetCachePath();

            if (System.IO.Directory.Exists(path))
            {
                try
                {
                    // Exceptions from the delete are swallowed, so files that could not be removed
                    // may remain while the tables are cleared.
                    System.IO.Directory.Delete(path, true);
                }
                catch (System.Exception)
                {
                }
            }

            // With the table empty, SaveCacheAssetList deletes the list file if it still exists
            // instead of writing one.
            cacheAssetTable.Clear();
            SaveCacheAssetList();

            serverAssetTable.Clear();
        }

        /// <summary>
        /// Always goes to the server unless the path is already in memory; the new loader is
        /// registered so the Process pump drives it.
        /// </summary>
        public static AesBaseFileLoader LoadServerAsync(string filePath, string fileName = null, System.Action<bool, AesBaseFileLoader> callback = null, bool cacheInScene = false, bool cacheBundle = false)
        {
            AesBaseFileLoader serverLoader = GetMemoryAesFileLoader(filePath);
            if (serverLoader != null)
            {
                if (callback != null)
                {
                    if (serverLoader.IsDone())
                    {
                        AddMemoryLoaderCallback(serverLoader, callback);
                    }
                    else
                    {
                        serverLoader.AddResultCallback(callback);
                    }
                }
                return serverLoader;
            }

            AesServerFileLoader loader = new AesServerFileLoader();
            if (callback != null)
                loader.AddResultCallback(callback);
            loader.Request(filePath, fileName, cacheInScene, cacheBundle);
            RegistAesLoader(filePath, loader);
            return loader;
        }

        /// <summary>
        /// Returns null when the path is neither in memory nor in the cache folder; callers must
        /// check for that.
        /// </summary>
        public static AesBaseFileLoader LoadCacheAsync(string filePath, string fileName = null, System.Action<bool, AesBaseFileLoader> callback = null, bool cacheInScene = false, bool cacheBundle = false)
        {
            AesBaseFileLoader cacheLoader = GetMemoryAesFileLoader(filePath);
            if (cacheLoader != null)
            {
                if (callback != null)
                {
                    if (cacheLoader.IsDone())
                    {
                        AddMemoryLoaderCallback(cacheLoader, callback);
                    }
                    else
                    {
                        cacheLoader.AddResultCallback(callback);
                    }
                }
                return cacheLoader;
            }

            if (ExitsCache(filePath))
            {
                AesCacheFileLoader loader = new AesCacheFileLoader();

                if (callback != null)
                    loader.AddResultCallback(callback);
                loader.Request(filePath, fileName, cacheInScene, cacheBundle);
                RegistAesLoader(filePath, loader);
                return loader;
            }
            return null;
        }

        /// <summary>
        /// Streaming loaders are never scene-cached; cacheInScene is always passed as false.
        /// </summary>
        public static AesBaseFileLoader LoadStreamingAsync(string filePath, string fileName = null, System.Action<bool, AesBaseFileLoader> callback = null, bool cacheBundle = false)
        {
            AesBaseFileLoader sLoader = GetMemoryAesFileLoader(filePath);
            if (sLoader != null)
            {
                if (callback != null)
                {
                    if (sLoader.IsDone())
                    {
                        AddMemoryLoaderCallback(sLoader, callback);
                    }
                    else
                    {
                        sLoader.AddResultCallback(callback);
                    }
                }
                return sLoader;
            }

            AesStreamingFileLoader loader = new AesStreamingFileLoader();
            if (callback != null)
                loader.AddResultCallback(callback);
            loader.Request(filePath, fileName, false, cacheBundle);
            RegistAesLoader(filePath, loader);
            return loader;
        }

        /// <summary>
        /// Reuses only a finished loader for the pack path; otherwise it creates and registers a
        /// new pack loader.
        /// </summary>
        public static AesBaseFileLoader DownloadPackFile(string packFilePath, System.Action callback = null)
        {
            if (aesDoneLoaderTable.ContainsKey(packFilePath))
            {
                AesBaseFileLoader doneLoader = aesDoneLoaderTable[packFilePath];
                doneLoader.IncrementReference();
                return doneLoader;
            }
            AesBaseFileLoader loader = new AesPackFileLoader();
            loader.Request(packFilePath, null, false, false);
            RegistAesLoader(packFilePath, loader);
            return loader;
        }

        /// <summary>
        /// Finished loaders are looked up before in-flight ones, and either hit adds one reference
        /// that the caller owns.
        /// </summary>
        private static AesBaseFileLoader GetMemoryAesFileLoader(string filePath)
        {
            if (aesDoneLoaderTable.ContainsKey(filePath))
            {
                AesBaseFileLoader doneLoader = aesDoneLoaderTable[filePath];
                doneLoader.IncrementReference();
                return doneLoader;
            }
            if (aesProcessLoaderTable.ContainsKey(filePath))
            {
                AesBaseFileLoader processLoader = aesProcessLoaderTable[filePath];
                processLoader.IncrementReference();
                return processLoader;
            }
            return null;
        }

        /// <summary>
        /// URL is ResourceFileURL, then "/" plus the platform folder when userPlatform is true,
        /// then "/" plus fileName, e.g. ".../android/list.bin".
        /// </summary>
        public static FileDownLoader DownloadNativeFile(string fileName, System.Action<bool, string> callback = null, bool userPlatform = true, int multiPackCount = 0, bool isUpdateOnly = false, bool isEnabledJs = true, string _saveDir = null, bool _useHashName = false)
        {
            FileDownLoader loader = new FileDownLoader();
            //URL登録
            string fileUrl = AppConfig.ResourceFileURL;
            if(userPlatform) { fileUrl += "/" + AppConfig.GetPlatformFolderName(); }
            fileUrl += "/" + fileName;
            loader.CacheParams(fileUrl, fileName, multiPackCount, isUpdateOnly, isEnabledJs, _saveDir, _useHashName);

            loader.SetCallbackFinish(callback);

            // Update-only requests are handed to FileDownLoadInfoList; other requests start the
            // cache request at once.
            if (isUpdateOnly)
            {
                FileDownLoadInfoList.UpdateFileList(loader);
            }
            else
            {
                loader.RequestCache();
            }
            return loader;
        }

        //--------------------------------------------
        // キャッシュファイル
        //--------------------------------------------
        /// <summary>
        /// ディクショナリを変換.
        /// </summary>
        static void ToAssetListTable(System.Collections.IDictionary srcTable, System.Collections.IDictionary targetTable)
        {
            // Entries whose value is not a JSON object are skipped, and keys already in the target
            // keep their first value.
            foreach (string key in srcTable.Keys)
            {
                System.Collections.IDictionary dic = srcTable[key] as System.Collections.IDictionary;
                if (dic != null && !targetTable.Contains(key))
                {
                    AssetInfo info = new AssetInfo();
                    info.Parse(dic);
                    targetTable.Add(key, info);
                }
            }
        }

        /// <summary>
        /// キャッシュされてるファイルリストをロード.
        /// </summary>
        static void LoadCacheAssetList()
        {
            // Clearing first means a missing or unreadable list file leaves the table empty.
            cacheAssetTable.Clear();

            string path = GetCachePath() + CACHE_LIST_NAME;
            if (System.IO.File.Exists(path))
            {
                // The file holds an encrypted JSON string, which is decrypted before parsing.
                string encodingStr = System.IO.File.ReadAllText(path);
                string decodingStr = AvoEx.AesEncryptor.DecryptString(encodingStr);

                System.Collections.IDictionary dic = MiniJSON.Json.Deserialize(decodingStr) as System.Collections.IDictionary;
                if (dic != null)
                {
                    ToAssetListTable(dic, cacheAssetTable);
                }
            }
        }

        /// <summary>
        /// キャッシュ作成時のキャッシュリストに追加
        /// </summary>
        public static void AddToCacheAssetList(string filename, bool withSave = true)
        {
            // Only files listed in the server table are recorded, with a copy of the server's
            // info; other saved files do not enter the cache list.
            if (serverAssetTable.ContainsKey(filename))
            {
                if (cacheAssetTable.ContainsKey(filename))
                {
                    cacheAssetTable.Remove(filename);
                }
                AssetInfo info = serverAssetTable[filename];
                AssetInfo new_info = new AssetInfo(info);
                cacheAssetTable.Add(filename, new_info);

                if (withSave)
                {
                    SaveCacheAssetList();
                }
            }
        }

        /// <summary>
        /// キャッシュリスト保存.
        /// </summary>
        public static void SaveCacheAssetList()
        {
            string path = GetCachePath() + CACHE_LIST_NAME;
            // An empty table deletes the list file, so LoadCacheAssetList then starts from an
            // empty table.
            if (cacheAssetTable.Count > 0)
            {
                System.Collections.IDictionary dic = new Dictionary<string, System.Collections.IDictionary>();
                foreach (KeyValuePair<string, AssetInfo> i in cacheAssetTable)
                {
                    dic.Add(i.Key, i.Value.ToDictonary());
                }

                //セーブデータの暗号化（バイナリは暗号化失敗するため文字列にしてから暗号化処理）
                string saveDataStr = MiniJSON.Json.Serialize(dic);
                string saveDataEnc = AvoEx.AesEncryptor.Encrypt(saveDataStr);
                
                System.IO.File.WriteAllText(path, saveDataEnc);
            }
            else if(System.IO.File.Exists(path))
            {
                File.Delete(path);
            }
        }

        /// <summary>
        /// サーバー側のキャッシュリストをロードする.
        /// </summary>
        public static void LoadServerAssetList(System.Action<bool, AesBaseFileLoader> callback = null)
        {
            // A list download already in progress is disposed, so only the newest request reports
            // back.
            if (serverListLoader != null)
            {
                serverListLoader.Dispose(true);
                serverListLoader = null;
            }
            // Clearing right away makes IsDoneServerAssetList false until the new list arrives.
            serverAssetTable.Clear();

            serverListLoader = LoadServerAsync(SERVER_LIST_NAME, null, OnLoadServerAssetList);
            // Storing the callback after the request starts is safe because OnLoadServerAssetList
            // is never called synchronously: memory hits are delayed a frame, and new loads report
            // from the Process pump.
            serverListCallback = callback;
        }

        /// <summary>
        /// Uses table size as the done flag, so a server list with no entries also reads as not
        /// done.
        /// </summary>
        public static bool IsDoneServerAssetList()
        {
            return serverAssetTable.Count > 0;
        }

        /// <summary>
        /// パス名から取得出来るパスリストを取得します。
        /// </summary>
        public static List<string> GetAssetPathList(string targetPath)
        {
            // Prefix match on the server keys, e.g. "bgm/" matches "bgm/00_title.ogg".
            List<string> result = new List<string>();
            foreach (KeyValuePair<string, AssetInfo> i in serverAssetTable)
            {
                string path = i.Key;
                if (path.StartsWith(targetPath))
                {
                    result.Add(path);
                }
            }
            return result;
        }

        /// <summary>
        /// アップデートになるパスを取得します。
        /// </summary>
        public static List<string> GetUpdateAssetPathList(string targetPath)
        {
            // Same prefix match as GetAssetPathList, keeping only paths that are not cached or
            // whose server date is newer than the cached one.
            List<string> result = new List<string>();
            foreach (KeyValuePair<string, AssetInfo> i in serverAssetTable)
            {
                string path = i.Key;
                AssetInfo info = i.Value;

                if (path.StartsWith(targetPath))
                {
                    if (cacheAssetTable.ContainsKey(path))
                    {
                        AssetInfo cacheInfo = cacheAssetTable[path];
                        if (info.updatedAt > cacheInfo.updatedAt)
                        {
                            //更新されているので対象
                            result.Add(path);
                        }
                        else 
                        {
                            //既に持っているので対象外.
                        }
                    }
                    else
                    {
                        //キャッシュ情報がないので対象
                        result.Add(path);
                    }
                }
            }
            return result;
        }

        /// <summary>
        /// The callback runs even when the data cannot be parsed, then with result false. The
        /// loader is disposed right after, so the callback must use its data synchronously.
        /// </summary>
        private static void OnLoadServerAssetList(bool result, AesBaseFileLoader loader)
        {
            // Ignores the call once LoadServerAssetList has replaced or cleared the loader; the
            // incoming result flag is discarded and recomputed from the parsed data.
            if (serverListLoader != null)
            {
                result = false;
                // Only the first text asset is read as the list.
                TextAsset[] assets = serverListLoader.GetTextAssets();
                if (assets != null && assets.Length > 0)
                {
                    System.Collections.IDictionary orgDic = MiniJSON.Json.Deserialize(assets[0].text) as System.Collections.IDictionary;
                    if (orgDic != null)
                    {
                        // The table is replaced only when the JSON parses into an object;
                        // otherwise it stays empty from LoadServerAssetList.
                        serverAssetTable.Clear();
                        ToAssetListTable(orgDic, serverAssetTable);
                        result = true;
                    }
                }

                if (serverListCallback != null)
                {
                    serverListCallback(result, loader);
                    serverListCallback = null;
                }

                serverListLoader.Dispose(true);
                serverListLoader = null;
            }
        }

        /// <summary>
        /// Every new loader starts with one reference, taken here for the caller that created it;
        /// Dictionary.Add throws if the path is already registered.
        /// </summary>
        internal static void RegistAesLoader(string filePath, AesBaseFileLoader loader)
        {
            lock (LockObj)
            {
                aesProcessLoaderTable.Add(filePath, loader);
                loader.IncrementReference();
                // The pump is registered only when the table goes from empty to one entry, because
                // Process returns true and stops once the table drains.
                if (aesProcessLoaderTable.Count == 1)
                {
                    Main.RegistProceses(Process);
                }
            }
        }
        /// <summary>
        /// Callbacks for loaders that are already finished are batched and run together on a later
        /// frame.
        /// </summary>
        private static void AddMemoryLoaderCallback(AesBaseFileLoader loader, System.Action<bool, AesBaseFileLoader> callback)
        {
            if (callback == null)
            {
                return;
            }
            memoryLoaderList.Add(loader);
            memoryCallback.Add(callback);
            // The first queued item starts the batch; later items join it until
            // ProcessMemoryCallback runs.
            if (memoryCallback.Count == 1)
            {
                memoryDelayFrame = 1;
                Main.RegistProceses(ProcessMemoryCallback);
            }
        }

        /// <summary>
        /// Advances every in-flight loader once per frame and returns true when none remain, which
        /// ends this registration.
        /// </summary>
        static private bool Process()
        {
            List<string> list = new List<string>();
            foreach (KeyValuePair<string, AesBaseFileLoader> i in aesProcessLoaderTable)
            {
                AesBaseFileLoader loader = i.Value;
                loader.Update();
                if (loader.IsDone())
                {
                    list.Add(i.Key);
                    // A failed loader opens an error dialog and sends an error log that includes
                    // its URL; it never enters the done table.
                    if (loader.IsError())
                    {
                        Belredor.Gui.OmErrorDialogManager.OpenFileError(loader);                      
                        GameManager.SendErrorLog(loader.GetErrorMessage() + "\n[URL] " + i.Value.GetURL() + "\n");
                    }
                    else if (loader.GetReferenceCount() > 0 && !aesDoneLoaderTable.ContainsKey(i.Key))
                    {
                        // Only successful loaders that still have a reference are kept for reuse.
                        aesDoneLoaderTable.Add(i.Key, i.Value);
                    }
                }
            }

            // Finished loaders are removed after the enumeration, because the table cannot change
            // while it is being enumerated.
            foreach (string path in list)
            {
                AesBaseFileLoader loader = aesProcessLoaderTable[path];
                aesProcessLoaderTable.Remove(path);
                // Referenced loaders, failed ones included, deliver their callbacks; loaders left
                // with no references are disposed instead.
                if (loader.GetReferenceCount() > 0)
                {
                    loader.OnDoneResult();
                }
                else
                {
                    loader.Dispose(false);
                }
            }
         
            if (aesProcessLoaderTable.Count == 0)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// The first call after registration only counts down the one-frame delay, so queued
        /// callbacks never run in the frame they were requested.
        /// </summary>
        static private bool ProcessMemoryCallback()
        {
            if (memoryDelayFrame > 0)
            {
                --memoryDelayFrame;
                return false;
            }
            // The two lists are parallel: index i pairs a loader with its callback, and each
            // callback receives success true.
            for( int i = 0; i < memoryLoaderList.Count; ++i)
            {
                memoryCallback[i](true, memoryLoaderList[i]);
            }
            memoryLoaderList.Clear();
            memoryCallback.Clear();
            return true;
        }

        //--------------------------------------------
        //　キャッシュファイル
        //--------------------------------------------
        /// <summary>
        /// キャッシュに保存.
        /// </summary>
        public static bool SaveCache(
            string filename,
            byte[] data
            )
        {
            // Cache files sit directly under GetCachePath, so filename may contain subfolders.
            string path =
                GetCachePath() + filename;

			// On a failed write nothing is recorded in the cache list.
			if ( !File.Save( path, data ) )
            {
                return false;
            }
            //登録
            AddToCacheAssetList(filename, true);
            return true;
        }

        /// <summary>
        /// キャッシュを削除.
        /// </summary>
        public static void DeleteCache(
            string filename,
            bool withListSave = true
            )
        {
            // Deletes the file if it exists and drops its list entry; withListSave false lets
            // batch deletions save the list once at the end.
            string path =
                GetCachePath() + filename;
            if (System.IO.File.Exists(path))
            {
                System.IO.File.Delete(path);
            }

            if (cacheAssetTable.ContainsKey(filename))
            {
                cacheAssetTable.Remove(filename);
                if (withListSave)
                {
                    SaveCacheAssetList();
                }
            }
        }

        /// <summary>
        /// キャッシュがあるかどうか取得.
        /// </summary>
        public static bool ExitsCache(string filename, bool useHashName = false)
        {
            // With useHashName, the file is looked up under the name from GetFileHashName instead
            // of the plain name.
            string path = GetCachePath() + filename;
            if (useHashName)
            {
                path = GetCachePath() + GetFileHashName(filename);
            }
            return System.IO.File.Exists(path);    
        }

        ///<summary>
        ///キャッシュをコピー
        ///</summary>
        public static void MoveCache(string fromFilename, string toFilename)
        {
            // Moves the file only; cacheAssetTable entries for either name stay as they are.
            string fromPath = GetCachePath() + fromFilename;
            if (System.IO.File.Exists(fromPath))
            {
                string toPath = GetCachePath() + toFilename;
                // File.Move throws when the target exists, so the target is deleted first.
                if (System.IO.File.Exists(toPath))
                {
                    System.IO.File.Delete(toPath);
                }
                System.IO.File.Move(fromPath, toPath);
            }
        }

        public static bool ExitsCacheDirectory(string dirname)
        {
            string path = GetCachePath() + dirname;
            return System.IO.Directory.Exists(path);
        }

		/// <summary>
		/// Keeps the directory part and replaces the file name with the string's hash code, e.g.
		/// "bgm/00.ogg" becomes "bgm/" followed by a number.
		/// </summary>
		public static string GetFileHashName(string filename)
		{
            //端末によって同じファイルがハッシュ値が違うので、ディレクトリ名のハッシュ値を共通にして判定する
            string dir = System.IO.Path.GetDirectoryName(filename);
            string hashName = dir + "/" + filename.GetHashCode();
			return hashName;
		}

        /// <summary>
        /// キャッシュが保存される場所.
        /// </summary>
        private static string _cachePath = string.Empty;
        /// <summary>
        /// Computed once and then cached, and it always ends in a slash, so callers append file
        /// names directly.
        /// </summary>
        public static string GetCachePath()
        {
            if (!string.IsNullOrEmpty(_cachePath))
            {
                return _cachePath;
            }
            
            // On iOS and Android the platform's temporary cache folder is used.
            if (UnityEngine.Application.platform == RuntimePlatform.IPhonePlayer || UnityEngine.Application.platform == RuntimePlatform.Android)
            {
                _cachePath = UnityEngine.Application.temporaryCachePath + "/";
            }
            else
            {
                // Other platforms drop the trailing "Assets" from the data path and add a
                // CacheData folder.
                _cachePath = UnityEngine.Application.dataPath.Substring(0, UnityEngine.Application.dataPath.Length - "Assets".Length) + "/CacheData/";
            }

            return _cachePath;
        }

		/// <summary>
		/// Debug subfolder inside the cache path.
		/// </summary>
		public static string GetCacheDebugPath()
		{
			return GetCachePath () + "_debug/";
		}

        /// <summary>
        /// キャッシュ時のバージョン情報リストファイル.
        /// </summary>
        private static Dictionary<string, AssetInfo> cacheAssetTable = new Dictionary<string, AssetInfo>();

        /// <summary>
        /// サーバー側のバージョン情報リストファイル.
        /// </summary>
        private static Dictionary<string, AssetInfo> serverAssetTable = new Dictionary<string, AssetInfo>();
        /// <summary>
        /// サーバーのリストのダウンロード読み込み.
        /// </summary>
        private static AesBaseFileLoader serverListLoader = null;
        /// <summary>
        /// Callback for the current server list request; it is cleared after it runs once.
        /// </summary>
        private static System.Action<bool, AesBaseFileLoader> serverListCallback = null;
        /// <summary>
        /// アセットファイルのダウンロード読み込み.
        /// </summary>
        private static Dictionary<string, AesBaseFileLoader> aesProcessLoaderTable = new Dictionary<string, AesBaseFileLoader>();
        /// <summary>
        /// Finished loaders kept for reuse by path; in-flight ones stay in aesProcessLoaderTable
        /// until Process moves or disposes them.
        /// </summary>
        private static Dictionary<string, AesBaseFileLoader> aesDoneLoaderTable = new Dictionary<string, AesBaseFileLoader>();
        /// <summary>
        /// Parallel to memoryCallback, index for index.
        /// </summary>
        private static List<AesBaseFileLoader> memoryLoaderList = new List<AesBaseFileLoader>();
        private static List<System.Action<bool, AesBaseFileLoader>> memoryCallback = new List<System.Action<bool, AesBaseFileLoader>>();
        /// <summary>
        /// Frames to wait before the queued memory callbacks run; reset to 1 for each new batch.
        /// </summary>
        private static int memoryDelayFrame = 1;

        /// <summary>
        /// キャシュから除外するリスト
        /// </summary>
        private static List<string> removeFileList = new List<string>();
        /// <summary>
        /// Runs once when ProcessRemoveFilesAsync finishes, then is cleared.
        /// </summary>
        private static System.Action removeCallback = null;

        /// <summary>
        /// キャッシュ形式のリソースを保存するローダー
        /// </summary>
        private static Dictionary<string, AesBaseFileLoader> resourceCacheLoaders = new Dictionary<string, AesBaseFileLoader>();

        /// <summary>
        /// Multicast chain run by ExecuteDoneDelegate when a bundle reload completes.
        /// </summary>
        private static DoneDelegate doneDelegates = null;
        /// <summary>
        /// Delegates to unsubscribe after the next ExecuteDoneDelegate call.
        /// </summary>
        private static List<DoneDelegate> removeDelegateList = new List<DoneDelegate>();

        /// <summary>
        /// Bundle loader the reload is waiting on; null when no reload is running.
        /// </summary>
        private static AesBaseFileLoader currentLoader = null;
        private static List<string> stackLoaderNameList = new List<string>();

        /// <summary>
        /// Read through IsDone; set by Initialize and by the end of a bundle reload.
        /// </summary>
        private static bool isDone = false;

        /// <summary>
        /// Taken only in RegistAesLoader.
        /// </summary>
        private static object LockObj = new object();
    }
}
