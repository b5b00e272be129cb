using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using MiniJSON;
using Account;
using System.Security.Cryptography.X509Certificates;
using Torteza;
using System.Xml.Serialization;

namespace Torteza {
	public static class AppConfig {
		public const int APP_ID = 1;
		public const string BUILD_VERSION = "1.0.1";
		public const int BUNDLE_VERSION_CODE = 7;
		public const string BUILD_COUNT = "a";
		public const string RESOURCE_ASSET_VERSION = "1_0";
		public const int LOCALIZE_TARGET = 0;
		public const float RESOURCE_TIME_OUT_SECONDS_DEFAULT = 10f;
		public const float RESOURCE_TIME_OUT_SECONDS_LONG = 30f;
		private static readonly string[] DomainList = {
			"app-test-dev1.example",
			"app-stg.example",
			"app.example",
		};
		private static string _customAppDomain = null;
		private static string _customResDomain = null;
		public static readonly string[] ResourceDomainList = new string[]{
			"i.app-test-dev1.example",
			"s3-ap-northeast-1.amazonaws.com/example-bucket-stg/assets",
			"s3-ap-northeast-1.amazonaws.com/example-bucket-stg/assets",
		};
		public static readonly int[] ConnectDomainList = {
			0,
			1,
			2,
		};
		
		public static string GetAppDomain() {
			if (_customAppDomain != null) {
				return _customAppDomain;
			}
			return DomainList[BuildTarget];
		}
		public static void SetCustomAppDomain(string domain) {
			_customAppDomain = domain;
		}
		public static void SetCustomAppDomainAt(int index) {
			if (index < DomainList.Length) {
				_customAppDomain = DomainList[index];
			}
		}
		public static string GetCustomAppDomain() {
			return _customAppDomain;
		}

		public static void SetCustomResourceDomain(string domain) {
			_customResDomain = domain;
		}
		public static void SetCustomResourceDomainAt(int index) {
			if (index < ResourceDomainList.Length) {
				_customResDomain = "https://" + ResourceDomainList[index];
			}
		}

		public static bool IsReviewMode { get; set; } // レビュー用フラグ
		public static int FrameRate { get; private set; } // 想定FPS = 60.0
		public static bool EnableStorageCache { get; private set; } // ストレージキャッシュが有効かどうか
		public static int StorageCacheSize { get; private set; } // キャッシュ済みバンドルを保存するストレージのサイズ、byte
		public static bool EnableMemoryCache { get; private set; } // メモリキャッシュが有効かどうか
		public static int MemoryCacheSize { get; private set; } // キャッシュ済みバンドルを保存するメモリのサイズ、KB
		public static string ResourceFileURL {  // アセットファイルのアップロード先URL
			get {
				if(string.IsNullOrEmpty(_customResDomain)){
					string res = "https://" + "i."+GetAppDomain();
					return res;
				}
				return _customResDomain;
			}
		}
		public static string StoreURL { get; set; } // ストアのurl
		public static string InquiryURL { get; set; }
		public static int BuildTarget{get; private set;}
		public static string AssetBundleExtension{ get; private set; } 	// PC用アセットバンドルの拡張子
		public static string AesAssetBundleExtension{ get; private set; } // iOS Android用のバンドル拡張子
		public static bool IsEnabledSettingBgmServer{get; private set;} // サーバー側のBGM編成を有効にするかどうか
		private static bool _isFirstSpec = true;
		private static bool _isLowSpec = false;
		public static bool isLowSpec {
			get{
				if(_isFirstSpec){
					// メモリが2GB以下のスマホかどうか.
					if(SystemInfo.systemMemorySize < 2048 || NativeSystemInfo.DeviceOsValue < 6.0d){
						_isLowSpec = true;
					} else {
						_isLowSpec = false;
					}
					_isFirstSpec = false;
					return _isLowSpec;
				}else{
					return _isLowSpec;
				}
			}
		}
		
		static AppConfig() {
			Init();
		}
		
		private static void Init() {
			IsReviewMode = false;
			
			FrameRate = 60;
			
			EnableStorageCache = true;
			StorageCacheSize = 524288000;
			
			EnableMemoryCache = false;
			MemoryCacheSize = 1024;
			
			AssetBundleExtension = ".unity3d";
			AesAssetBundleExtension = ".bin";
			
			StoreURL = string.Empty;
			InquiryURL = string.Empty;
			
			IsEnabledSettingBgmServer = false;
			
#if UNITY_EDITOR
			BuildTarget = 2;
#else
			BuildTarget = 2;
#endif
		}
		
		public static string GetPlatformFolderName() {
#if UNITY_EDITOR || UNITY_ANDROID
			return "android";
#elif UNITY_IPHONE
			return "ios";
#else
			return "pc";
#endif
		}

		private static bool isLoadedServerSetting = false;
		private static WWW wwwSetting = null;
		private static DateTime settingEndTime = DateTime.MinValue;
		private static List<Action> settingCallbackList = new List<Action>();
		/// <summary>
		/// サーバー設定情報を読み込みます。重複読み込みは行われません.
		/// </summary>
		public static void LoadServerSetting() {
			if (isLoadedServerSetting) {
				return;
			}
			
			string url = ResourceFileURL + "/json/app_config.json";
			wwwSetting = new WWW(url);
			Main.RegistProceses(ProcessServerSetting);
			settingEndTime = DateTime.Now.AddSeconds(15);
			
			isLoadedServerSetting = true;
		}


		/// <summary>
		/// サーバー設定読み込み終了時のコールバックを登録します.
		/// </summary>
		/// <param name="callback">コールバック.</param>
		public static void AddCallbackServerSetting(Action callback) {
			settingCallbackList.Add (callback);
		}
		
		// サーバー設定情報の読み込み処理
		private static bool ProcessServerSetting() {
			bool isComp = false;
			if (wwwSetting == null) {
				isComp = true;
			}
			else if (wwwSetting.isDone) {
				if (string.IsNullOrEmpty(wwwSetting.error)) {
					IDictionary jsonDict = Json.Deserialize(wwwSetting.text) as IDictionary;
					if (jsonDict != null) {
						IsEnabledSettingBgmServer = JsonAccessor.TryGetValueJ(jsonDict, "bgm", 0) > 0;
					}
				}
				
				wwwSetting.Dispose();
				wwwSetting = null;
				isComp = true;
			}
			else if (DateTime.Now > settingEndTime) {
				wwwSetting.Dispose();
				wwwSetting = null;
				isComp = true;
			}
			
			if (isComp) {
				foreach (Action action in settingCallbackList) {
					action.Invoke();
				}
				settingCallbackList.Clear();
			}
			
			return isComp;
		}
	}
}
