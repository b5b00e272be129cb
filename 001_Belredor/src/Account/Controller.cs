/*
 * Manages the login session as static state. It looks for a stored auth token, first in memory and
 * then on disk. With no token, or when a new account is asked for, it sends a new-login request
 * carrying the device UUID; otherwise it sends a token login. ProcessLogin, registered with Main,
 * then drives the request. A successful reply fills SessionID and LoginID, saves any returned
 * token and calls the logon delegates, and ErrorLoginState records the result. Every load, save
 * and delete uses currentFileName, which SetDebugDomain can change, so that should happen before
 * the first load.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using Torteza;
using Torteza.Net;
using Torteza.Utility;
using MiniJSON;

namespace Account {
	public static class Controller {
		//--------------------------------------------
		//メンバ変数
		//--------------------------------------------
		/// <summary>ログインIDを取得します</summary>
		public static string LoginID { get; set; }

		// ログイン時のエラー状態. 0: なし  1: ログイン不可(新規登録画面へ)
		public const int LOGIN_ERROR_STATE_NONE     = 0;
		public const int LOGIN_ERROR_STATE_NOTLOGIN = 1;
		/// <summary>
		/// Set only by ProcessLogin when a login request finishes; it stays 0 until then.
		/// </summary>
		private static int ErrorLoginState = 0;

		public static int GetLoginErrorState() {
			return ErrorLoginState;
		}

		// accountファイルの名前
		private const string ACCOUNT_FILE_NAME_DEFAULT = "Account.dat";
		private const string ACCOUNT_FILE_NAME_REVIEW = "Account_Review.dat";
		/// <summary>
		/// Changing this after a token is cached does not reload it, because LoadAccountData
		/// returns the cached token before touching any file.
		/// </summary>
		private static string currentFileName = ACCOUNT_FILE_NAME_DEFAULT;

		// ファイルの読み込みをアトミック処理する回数
		private const int RETRYCOUNT = 3;

		// ログインする際のセッションID
		public static string SessionID = null;

		// 検索したデータが見つかったか.
		public static bool IsFoundUserData = true;

		// ログインしている際の通信時に入れるMapのcookies
		public static string cookies { set; get; }
		public static string cookiePhpSesIdAndroid { set; get; }

		//ログイン時のコールバック
		public delegate void LogonDelegate(string sessionId, string loginId, int tutorialProgress);
		/// <summary>
		/// Delegates are added and never removed. Each one is called on every successful login that
		/// ends with no error state.
		/// </summary>
		private static List<LogonDelegate> CallbackLogOnList = new List<LogonDelegate>();

		// レビュー用アカウントか.
		private static bool isReviewAccount = false;

		//通信用
		public static ApiConnect ConnectApiAccount = new ApiConnect();

		// token.
		private static string accountToken = null;

		// ログイン中フラグ.
		private static bool isPlayingLogin = false;

		//--------------------------------------------
		//メソッド
		//--------------------------------------------
		/// <summary>ログイン状態か</summary>
		/// <returns>ログイン状態であればtrue</returns>
		public static bool IsLogon() {
			return (!string.IsNullOrEmpty(SessionID));
		}

		//Logon通知コールバックを登録
		public static void AddLogonDelegate(LogonDelegate del) {
			CallbackLogOnList.Add(del);
		}

		// ログイン中か.
		public static bool IsPlayingLogin() {
			return isPlayingLogin;
		}

		/// <summary>
		/// ログインを確認し必要に応じてログインを始める.
		/// </summary>
		/// <returns>ログイン状態であればtrue</returns>
		public static bool CheckLogin() {
			// When no session exists and no login is running, this starts one. Repeated calls
			// therefore start at most one request at a time, and the result shows up only after
			// ProcessLogin finishes.
			if (IsLogon()) {
				return true;
			}
			else{
				if (!IsPlayingLogin()) {
					// ログイン開始.
					StartLogin();
				}
				return false;
			}
		}

		/// <summary>サインつきリクエストの送信</summary>
		/// <param name="url">URL</param>
		/// <param name="getParam">GET送信</param>
		/// <param name="postParam">POST送信</param>
		/// <param name="onSuccess">サインリクエスト送信成功処理</param>
		/// <param name="onFailure">サインリクエスト送信失敗処理</param>
		public static void SendSignRequest(string url, Dictionary<string, string> getParam, Dictionary<string, string> postParam, Action<int, Hashtable, string> onFailure_unused_placeholder_never, Action<int, Hashtable, string> onFailure) {
			// 現状サーバー対応してないので直接失敗処理を返してます.
			onFailure(0, null, "error");
		}

		public static void StartLogin(bool newAccount = false) {
			// Clearing SessionID makes IsLogon false, so _StartLogin gets past its first check
			// even when a session already exists.
			SessionID = null; // デバッグ用
			_StartLogin(newAccount);
		}

		/// <summary>
		/// ログインを始める.
		/// </summary>
		/// <param name="newAccount">新規でログインする場合か</param>
		/// <returns>ログイン中か.</returns>
		private static bool _StartLogin(bool newAccount = false) {
			// Returns false on every path. The outcome arrives later through ProcessLogin,
			// ErrorLoginState and the logon delegates.
			if (IsLogon ()) {
				return false;
			}
			if (isPlayingLogin) {
				return false;
			}

			// Reads the disk only when no token is cached in memory.
			if (string.IsNullOrEmpty(accountToken)) {
				// メモリになければ本体を検索
				accountToken = LoadAccountData();
				if(string.IsNullOrEmpty(accountToken)){
					accountToken = null;
				}
			}

			// newAccount forces the new-login request even when a stored token exists.
			if (string.IsNullOrEmpty(accountToken) || newAccount) {
				// IDがない.
				//起動時
				string uuid = NativeSystemInfo.GetInstance().GetUUID();
				ConnectApiAccount.Init(Web.ApiUrl.API_ID.CONNECT_NEWLOGIN, true);
				ConnectApiAccount.AddPostParam("app_id", ConnectPlatform.GetConnectAppId().ToString());
				ConnectApiAccount.AddPostParam("device_id", uuid);
				ConnectApiAccount.Start(true, true);
				isPlayingLogin = true;
			}
			else{
				// IDがある.
				ConnectApiAccount.Init(Web.ApiUrl.API_ID.CONNECT_LOGIN, true);
				ConnectApiAccount.AddPostParam("app_id", ConnectPlatform.GetConnectAppId().ToString());
				ConnectApiAccount.AddPostParam("token_id", accountToken);
				ConnectApiAccount.Start(true, true);
				isPlayingLogin = true;
			}
			if (isPlayingLogin) {
				// From here ProcessLogin drives the request, and it clears isPlayingLogin when the
				// request finishes.
				Main.RegistProceses(ProcessLogin);
			}
			return false;
		}

		//--------------------------------------
		// auth_token.
		//--------------------------------------
		public static string GetAccountToken() {
			if (string.IsNullOrEmpty(accountToken)) {
				accountToken = LoadAccountData();
			}
			return accountToken;
		}
		public static void StartLogout() {
			ClearCurrentLoginData();
		}

		//--------------------------------------
		// SaveLoadProcess.
		//--------------------------------------

		public static string LoadAccountData() {
			if (string.IsNullOrEmpty (accountToken)) {
				// Document版と分ける
				string filepath = GetAccountPath() + currentFileName;
				bool	is_loaded = false;
				if (System.IO.File.Exists(filepath)) {
					Storage store = new Storage (512);
					int i;
					store.init(filepath);
					// Tries up to RETRYCOUNT (3) times with a fresh Storage each time, blocking
					// the calling thread for 800 ms after each failed load. The worst case is 3 ×
					// 800 = 2400 ms before falling back to the old location.
					for(i = 0; i < RETRYCOUNT; ++i)
					{
						is_loaded = store.load();
						if(is_loaded)
						{
							accountToken = store.popString ();
							break;
						}
						System.Threading.Thread.Sleep(800);
						store = new Storage (512);
						store.init (GetAccountPath() + currentFileName);
					}
				}
				// Only a failed load from the current path falls through to here. On iOS the old
				// location is the same folder, so the same file is simply tried again.
				if (!is_loaded) {
					// 古い場所を参照.
					string pathOld = GetOldAccountPath() + currentFileName;
					if (System.IO.File.Exists(pathOld)) {
						Storage store = new Storage (512);
						store.init(pathOld);
						int i;
						for(i = 0; i < RETRYCOUNT; ++i){
							if(store.load()){
								accountToken = store.popString();
								break;
							}
							System.Threading.Thread.Sleep(800);
							store = new Storage (512);
							store.init (GetOldAccountPath() + currentFileName);
						}
					}
				}
				// An empty token is normalized to null, so callers only need a null check.
				if (string.IsNullOrEmpty(accountToken)) {
					accountToken = null;
				}
			}
			return accountToken;
		}

		public static string GetAccountFileCreateDateTime() {
			string filepath = GetAccountPath() + currentFileName;
			string pathOld = GetOldAccountPath() + currentFileName;
			// The current location is checked before the old one. The creation time is formatted
			// by DateTime.ToString in the current culture, and null means neither file exists.
			if (System.IO.File.Exists(filepath)) {
				System.IO.FileInfo file = new System.IO.FileInfo (filepath);
				return file.CreationTime.ToString();
			} else if (System.IO.File.Exists (pathOld)) {
				System.IO.FileInfo file = new System.IO.FileInfo (pathOld);
				return file.CreationTime.ToString();
			} else {
				return null;
			}
		}

		public static bool SaveLoginData (string _token) {
			bool	result = false;
			// An empty token is refused without touching the file. Only the current path is
			// written, never the old location.
			if (string.IsNullOrEmpty (_token)) {
				return false;
			}

			// Document版と分ける
			Storage store = new Storage (512);
			store.init (GetAccountPath() + currentFileName);
			store.pushString (_token);
			if(store.save()){
				result = true;
			}
			return result;
		}
	
		/// <summary>
		/// Unlike SaveLoginData, this does not reject an empty token, and it writes through
		/// saveoverwrite.
		/// </summary>
		public static bool SaveLoginDataOverwrite (string _token) {
			bool	result = false;
			
			// Document版と分ける
			Storage store = new Storage (512);
			store.init (GetAccountPath() + currentFileName);
			store.pushString (_token);
			if(store.saveoverwrite()){
				result = true;
			}
			return result;
		}

		public static void SetLoginData(string _token) {
			// Sets the in-memory token only; nothing is written to disk.
			accountToken = _token;
		}

		public static void DeleteLoginData() {
			ClearCurrentLoginData();
			// Memory is cleared first, so a later LoadAccountData reads the disk again instead of
			// returning the old token. Then both the internal-storage copy and the current-path
			// copy are deleted.
			var accountFilePath = GetLoadAccountFileFullPath();
			foreach(var paths in accountFilePath){
				if(System.IO.File.Exists(paths)){
					System.IO.File.Delete(paths);
				}
			}
		}

		public static void ClearCurrentLoginData() {
			LoginID = null;
			SessionID = null;
			accountToken = null;
			// Re-initializes the shared connection for the token-login endpoint.
			ConnectApiAccount.Init(Web.ApiUrl.API_ID.CONNECT_LOGIN, true);
		}

		////////////////////////////////////
		// 内部関連.
		////////////////////////////////////
		private static string GetInternalStorageAccountPath() {
			string internalStoragePath = null;
			// Returns null on every platform except Android, and on Android too when the native
			// call gives null.
			if (Application.platform == RuntimePlatform.Android) {
				internalStoragePath = NativeSystemInfo.GetInstance().GetAndroidDataPath();
				if (internalStoragePath != null) {
					internalStoragePath = internalStoragePath + "/";
				}
			}
			return internalStoragePath;
		}


		// 読み込み用.
		private static string[] GetLoadAccountFileFullPath () {
			string[] savePath = null;
			// 内部.
			string internalStoragePath = GetInternalStorageAccountPath() + currentFileName;
			savePath = new string[2];
			savePath[0] = internalStoragePath;
			// 保存時はDocuments（なければData）
			savePath[savePath.Length-1] = GetAccountPath() + currentFileName;

			string path = string.Empty;
			foreach(var str in savePath){
				path = path + str + "\n";
			}

			return savePath;
		}

		//ファイルパスを返す
		private static string GetAccountPath() {
			// Outside iOS and Android, the trailing "Assets" is cut from dataPath and the folder
			// is appended. For example, /p/Proj/Assets becomes /p/Proj/Connect/.
			string folderName = "Connect";

			// Documentsディレクトリに保存 
			if (Application.platform == RuntimePlatform.IPhonePlayer) {
				return NativeSystemInfo.DocumentsPath + "/";
			}
			// Androidはドキュメントがないので内部ストレージのデータ格納ディレクトリに変更
			else if (Application.platform == RuntimePlatform.Android) {
				string filepath = NativeSystemInfo.GetInstance().GetDataDirectory();
				return filepath + "/";
			}
			// Assetsディレクトリと同じ場所
			else {
				// プロジェクト直下のConnectフォルダに格納
				return Application.dataPath.Substring(0, Application.dataPath.Length - "Assets".Length) + folderName + "/";
			}
		}

		// 古い場所. OSにより判定
		private static string GetOldAccountPath() {
			string folderName = "Connect";
			
			// Documentsディレクトリに保存 
			if (Application.platform == RuntimePlatform.IPhonePlayer) {
				return GetAccountPath();
			}
			// Androidはドキュメントがないので内部ストレージのデータ格納ディレクトリに変更
			else if (Application.platform == RuntimePlatform.Android) {
				// On Android the old location is persistentDataPath, while the current one is the
				// native data directory.
				return Application.persistentDataPath	+ "/";
			}
			// Assetsディレクトリと同じ場所
			else {
				// プロジェクト直下のConnectフォルダに格納
				return Application.dataPath.Substring(0, Application.dataPath.Length - "Assets".Length) + folderName + "/";
			}
		}

		public static void SetDebugDomain(string domain) {
			if (string.IsNullOrEmpty(domain)) {
				return;
			}
			
			// For a domain containing "-dev3", the four characters after the hyphen ("dev3") give
			// SephiAccount-dev3.dat. Substring needs at least one character after "-dev".
			int index = domain.LastIndexOf("-dev");
			if (index >= 0) {
				string str = domain.Substring(index + 1, 4);
				currentFileName = "SephiAccount-" + str + ".dat";
			}
			else {
				// Any domain without "-dev" restores the default file name.
				currentFileName = string.Copy(ACCOUNT_FILE_NAME_DEFAULT);
			}
		}

		/// <summary>
		/// 初回ログイン処理.
		/// </summary>
		private static bool ProcessLogin() {
			// Returns true once the request has finished, or at once when there is no connection
			// object, and false while the request is still running.
			if (ConnectApiAccount == null) {
				return true;
			}

			ConnectApiAccount.Process();

			if (ConnectApiAccount.IsDone) {
				if (ConnectApiAccount.State == ApiConnect.STATE_SUCCESS) {
					// 成功処理.
					string jsonStr = ConnectApiAccount.ResponseJson;
					IDictionary jsonDict = Json.Deserialize(jsonStr) as IDictionary;
					// A reply without session_id counts as a failed login and leaves SessionID
					// unset.
					if (jsonDict.Contains("session_id")) {
						Controller.SessionID = jsonDict["session_id"].ToString();
						Controller.LoginID = jsonDict["user_id"].ToString();
						int tutorialProgress = JsonAccessor.TryGetValueJ(jsonDict, "tutorial_step", 0);
						// A missing not_found_user reads as 0, so IsFoundUserData stays true
						// unless the server sends a non-zero value. A missing tutorial_step
						// likewise reads as 0.
						IsFoundUserData = JsonAccessor.TryGetValueJ(jsonDict, "not_found_user", 0) == 0 ? true : false;
						// チュートリアル後ガーディアンガチャの場合に再ログインしても開けるので補完.
						if (jsonDict.Contains ("guardian_ids_for_loading")) {
							OmGlobalValues.GetInstance().GuardianIdsForLoading = jsonDict["guardian_ids_for_loading"] as IDictionary;
						}
						// AuthToken保存.
						if (jsonDict.Contains("auth_token_id")) {
							accountToken = jsonDict["auth_token_id"].ToString();
							// If the returned token cannot be saved, SessionID is already set.
							// IsLogon then reports true while ErrorLoginState is NOTLOGIN and no
							// delegate runs.
							bool isSaveAccount = Account.Controller.SaveLoginData(accountToken);
							if (isSaveAccount) {
								ErrorLoginState = LOGIN_ERROR_STATE_NONE;
							} else {
								ErrorLoginState = LOGIN_ERROR_STATE_NOTLOGIN;
							}
						} else {
							ErrorLoginState = LOGIN_ERROR_STATE_NONE;
						}
						// ここが初回ログイン.
						if(ErrorLoginState == LOGIN_ERROR_STATE_NONE) {
							foreach(LogonDelegate del in CallbackLogOnList){
								del (SessionID, LoginID, tutorialProgress);
							}
						}
					} else {
						ErrorLoginState = LOGIN_ERROR_STATE_NOTLOGIN;
					}
				}
				else{
					ErrorLoginState = LOGIN_ERROR_STATE_NOTLOGIN;
				}
				// Cleared on every finished request, successful or not, so after a failure
				// CheckLogin or StartLogin can start another login.
				isPlayingLogin = false;
				return true;
			}
			return false;
		}

	}
}
