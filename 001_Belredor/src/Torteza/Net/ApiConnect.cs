/*
 * Sends one game Web-API request per Init/Start cycle and turns the HTTP outcome into status
 * values that callers poll. A caller runs Init to pick the endpoint and reset state, may then call
 * AddUrl, AddGetParam or AddPostParam, and finally calls Start. Start fills in session and device
 * defaults, can AES-wrap both parameter sets, and passes them to Http.Request along with three
 * callbacks. The success and error callbacks decode the JSON body, check its "result" field, and
 * set State, ErrorCode and IsDone. When dialogs are enabled and the error-dialog manager knows the
 * code, a failure opens a dialog and IsDone stays false.
 */
using AvoEx;
using MiniJSON;
using Belredor.Gui;
using Belredor.Notification;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Text;
using UnityEngine;
using Web;

namespace Torteza.Net
{
	/// <summary>
	/// Web-API接続クラス
	/// </summary>
	public class ApiConnect
	{
		#region Const

		/// <summary>
		/// API要求パラメータキー:アプリID
		/// </summary>
		public const string PARAM_KEY_APP_ID = "app_id";

		/// <summary>
		/// API要求パラメータキー:セッションID
		/// </summary>
		public const string PARAM_KEY_SESSION_ID = "session_id";

		/// <summary>
		/// API要求パラメータキー:UUID
		/// </summary>
		public const string PARAM_KEY_UUID = "uuid";

		/// <summary>
		/// API要求パラメータキー:IDFA
		/// </summary>
		public const string PARAM_KEY_IDFA = "idfa";

		/// <summary>
		/// API要求パラメータキー:端末モデル
		/// </summary>
		public const string PARAM_KEY_DEVICE_MODEL = "device_model";

		/// <summary>
		/// API要求パラメータキー:OSバージョン
		/// </summary>
		public const string PARAM_KEY_DEVICE_OS = "device_os_version";

		/// <summary>
		/// API要求パラメータキー:アプリバージョン
		/// </summary>
		public const string PARAM_KEY_APP_VERSION = "app_version";

		/// <summary>
		/// API要求パラメータキー:脱獄/root
		/// </summary>
		public const string PARAM_KEY_DEVICE_ROOT = "is_root";

		/// <summary>
		/// API返答パラメータ要素:エラーコード
		/// </summary>
		public const string PARAM_KEY_ERROR_CODE = "error_code";

		/// <summary>
		/// API返答パラメータ要素:エラータイトル
		/// </summary>
		public const string PARAM_KEY_ERROR_TITLE = "err_title";

		/// <summary>
		/// ステータスCode:無し
		/// </summary>
		public const int STATE_NONE = 0;

		/// <summary>
		/// ステータスCode:通信開始
		/// </summary>
		public const int STATE_START = 1;

		/// <summary>
		/// ステータスCode:通信中
		/// </summary>
		public const int STATE_CONNECTING = 2;

		/// <summary>
		/// ステータスCode:成功
		/// </summary>
		public const int STATE_SUCCESS = 3;

		/// <summary>
		/// ステータスCode:失敗
		/// </summary>
		public const int STATE_ERROR = 4;

		/// <summary>
		/// エラーCode:無し
		/// </summary>
		public const int ERROR_CODE_NONE = 0;

		/// <summary>
		/// エラーCode:bad request
		/// </summary>
		public const int ERROR_CODE_BAD_REQUEST = 400;

		/// <summary>
		/// エラーCode:Unauthorized
		/// </summary>
		public const int ERROR_CODE_UNAUTHORIZED = 401;

		/// <summary>
		/// エラーCode:Payment required
		/// </summary>
		public const int ERROR_CODE_PAYMENT_REQUIRED = 402;

		/// <summary>
		/// エラーCode:Not found
		/// </summary>
		public const int ERROR_CODE_NOT_FOUND = 404;

		/// <summary>
		/// エラーCode:Request TimeOut
		/// </summary>
		public const int ERROR_CODE_REQUEST_TIMEOUT = 408;

		/// <summary>
		/// エラーCode:Gone
		/// </summary>
		public const int ERROR_CODE_GONE = 410;

		/// <summary>
		/// エラーCode:Update required
		/// </summary>
		public const int ERROR_CODE_UPGRADE_REQUIRED = 426;

		/// <summary>
		/// エラーCode:Internal Server Error
		/// </summary>
		public const int ERROR_CODE_INTERNAL_SERVER_ERROR = 500;

		/// <summary>
		/// エラーCode:Service unavailable.
		/// </summary>
		public const int ERROR_CODE_SERVICE_UNAVAILABLE = 503;

		/// <summary>
		/// エラーCode:ユーザアイテムが存在しない.
		/// </summary>
		public const int ERROR_CODE_NOT_FOUND_ITEM = 1000;
		/// <summary>
		/// エラーCode:報酬が受け取り済み.
		/// </summary>
		public const int ERROR_CODE_RECEIVED_ITEM = 1001;

		/// <summary>
		/// エラーCode:バトルが終了していない.
		/// </summary>
		public const int ERROR_CODE_FINISHED_BATTLE = 1002;
		
		/// <summary>
		/// エラーCode:バトル終了済み.
		/// </summary>
		public const int ERROR_CODE_INTERRUPTION_BATTLE = 1003;

		/// <summary>
		/// エラーCode:目的地選択
		/// </summary>
		public const int ERROR_CODE_GOTO_HOME = 1004;
		
		/// <summary>
		/// エラーCode:実行済み.
		/// </summary>
		public const int ERROR_CODE_EXECUTED = 1005;
		
		/// <summary>
		/// エラーCode:アイテムが不足している.
		/// </summary>
		public const int ERROR_CODE_SHORTAGE_ITEM = 1006;
		
		/// <summary>
		/// エラーCode:禁止ワードが含まれている.
		/// </summary>
		public const int ERROR_CODE_FORBIDDEN_WORD = 1007;
		
		/// <summary>
		/// エラーCode:第三者への誹謗・中傷など.
		/// </summary>
		public const int ERROR_CODE_BAD_WORD = 1008;
		
		/// <summary>
		/// エラーCode:上限を超えた値.
		/// </summary>
		public const int ERROR_CODE_MAX_NUMBER_ITEM = 1009;
		
		/// <summary>
		/// エラーCode:selling が false のアイテムを譲渡しようとしている.
		/// </summary>
		public const int ERROR_CODE_NOT_SELL_BY_EQUIPPED = 1010;
		
		/// <summary>
		/// エラーCode:ゲームマネーが不足している.
		/// </summary>
		public const int ERROR_CODE_SHORTAGE_GAME_MONEY = 1011;

		/// <summary>
		/// エラーCode:プロモーションの行き先が利用不能な状態.
		/// </summary>
		public const int ERROR_CODE_UNAVAILABLE_PROMOTION = 1012;

		/// <summary>
		/// エラーCode:能力ボードが解放済み.
		/// </summary>
		public const int ERROR_CODE_ABILITY_BORD_CLEARED = 1013;

		/// <summary>
		/// エラーCode:能力ポイントが足りない.
		/// </summary>
		public const int ERROR_CODE_ABILITY_BORD_NOT_POINT = 1014;

		/// <summary>
		/// エラーCode:フィアンセが存在しない.
		/// </summary>
		public const int ERROR_CODE_NOT_FOUND_FIANCE = 1015;

		/// <summary>
		/// エラーCode:ゲーム機能が利用できない.
		/// </summary>
		public const int ERROR_CODE_ONE_SERVICE_UNAVAILABLE = 1016;

		/// <summary>
		/// エラーCode:イベントが存在しない.
		/// </summary>
		public const int ERROR_CODE_NOT_FOUND_EVENT = 1017;

		/// <summary>
		/// エラーCode:ライフポイントが足りない.
		/// </summary>
		public const int ERROR_CODE_SHORTAGE_HP = 1018;

		/// <summary>
		/// エラーCode:ライフポイントが上限.
		/// </summary>
		public const int ERROR_CODE_OVERFLOW_HP = 1019;

		/// <summary>
		/// エラーCode:スタンプが存在しない.
		/// </summary>
		public const int ERROR_CODE_NOT_FOUND_STAMP = 1020;

		/// <summary>
		/// エラーCode:lockされているアイテムを売ろうとした.
		/// </summary>
		public const int ERROR_CODE_NOT_SELL_BY_LOCK = 1021;

		/// <summary>
		/// エラーCode:変更前と同じユーザコードを入力した.
		/// </summary>
		public const int ERROR_CODE_NOT_CHANGE_USER_CODE = 1022;

		/// <summary>
		/// エラーCode:バトル満員状態
		/// </summary>
		public const int ERROR_CODE_BATTLE_FULL_USER_CNT = 1023;

		/// <summary>
		/// エラーCode:ユーザー名が無効なデータ.
		/// </summary>
		public const int ERROR_CODE_FAILURE_USER_CODE = 1028;

		/// <summary>
		/// エラーCode:バトルに参加できない.
		/// </summary>
		public const int ERROR_CODE_FAILURE_ENTRY_BATTLE = 1029;

		/// <summary>
		/// エラーCode:バトルの提供期間終了済み.
		/// </summary>
		public const int ERROR_CODE_BATTLE_EXPIRED = 1037;

		/// <summary>
		/// エラーCode:未解放のステージ.
		/// </summary>
		public const int ERROR_CODE_UNRELEASED_STAGE = 1038;

		// アカウントシステム関連
		/// <summary>
		/// エラーCode:ログイン関連.
		/// </summary>
		public const int ERROR_CODE_LOGIN = 2000;

		#endregion

		#region Field

		/// <summary>
		/// Handle of the request in flight. The error callback compares against it, so nulling it
		/// here makes any late callback from an older request do nothing.
		/// </summary>
		private IHttpData		HttpObj;
		/// <summary>
		/// Built by Init from ApiUrl.GetUrl and extended by AddUrl. Because Init overwrites it,
		/// call AddUrl only after Init.
		/// </summary>
		private string			SendUrl;
		private ApiUrl.API_ID	apiID;
		/// <summary>
		/// Regenerated on every Init and sent as the "nonce" POST entry. Restart does not
		/// regenerate it.
		/// </summary>
		private string			nonce;
		/// <summary>
		/// Caller-supplied POST values. Start adds its defaults directly into this map, so after
		/// Start it still holds them.
		/// </summary>
		private Dictionary<string, object> postParam = new Dictionary<string, object>();
		private Dictionary<string, object> getParam = new Dictionary<string, object>();
		private Action<ApiConnect> callbackRetry;

		/// <summary>
		/// These start as true, so the callbacks behave as they would under the default Start
		/// arguments until Start stores the caller's choices.
		/// </summary>
		private bool isUsedOmErrorDialog	= true;
		private bool isEnabledAes			= true;
		private bool isAutoRetry			= true;
		private bool hasAlertInfo;

		#endregion
		#region Constructor
		/// <summary>
		/// 初期化を行います.
		/// </summary>
		public ApiConnect()
		{
			// Fields are set to the same idle values that Init and Restart restore, so a fresh
			// instance reports STATE_NONE with no error.
			IsDone = false;
			State = STATE_NONE;
			SendUrl = string.Empty;
			ResponseStatus = HttpStatus.NONE;
			ErrorCode = 0;
			resultCode = false;
			isAutoRetry = true;

			callbackRetry = null;
			hasAlertInfo = false;
		}
		#endregion

		#region Property
		/// <summary>
		/// 処理が終了しているかを返却します.
		/// </summary>
		/// <value>true: 処理終了済み, false: 未処理, 処理中</value>
		public bool IsDone { get; private set; }

		/// <summary>
		/// 現在の状態を返却します.
		/// </summary>
		/// <value>state: 状態種別に関してはSTATE_*を参照してください.</value>
		public int State { get; private set; }

		/// <summary>
		/// 問い合わせの成否を返却します.
		/// </summary>
		/// <value><c>true</c> if result code; otherwise, <c>false</c>.</value>
		public bool resultCode { get; private set; }

		/// <summary>
		/// 受信したJSON形式の文字列を返却する.
		/// </summary>
		/// <value>The response json.</value>
		public string ResponseJson { get; private set; }

		/// <summary>
		/// エラーコードを返却する.
		/// </summary>
		/// <value>The error code.</value>
		public int ErrorCode { get; private set; }

		/// <summary>
		/// レスポンスstatusを返却する.
		/// </summary>
		/// <value>The response status.</value>
		public HttpStatus ResponseStatus { get; private set; }
		#endregion

		#region Public Method
		/// <summary>
		/// 通信の初期化を行います.
		/// </summary>
		/// <param name="_apiID">API ID.</param>
		public bool Init(ApiUrl.API_ID _apiID, bool _isAutoRetry = true)
		{
			var ret = false;
			var initFlag = false;

			// Each Init starts a new request description. The retry callback and the flags from
			// the previous cycle are cleared so none of them carry over.
			apiID			= _apiID;
			isAutoRetry		= _isAutoRetry;
			resultCode		= false;

			callbackRetry = null;
			hasAlertInfo = false;

			// Both branches set initFlag, so the reset below runs whatever the current state is,
			// including STATE_CONNECTING.
			if(State == STATE_CONNECTING)
			{
				initFlag = true;
			}
			else
			{
				initFlag = true;
			}

			if(initFlag)
			{
				SendUrl 		= ApiUrl.GetUrl(apiID);

				ret = true;
				// STATE_START is the only state in which Start will send anything. This is why
				// Init must come first.
				State			= STATE_START;
				IsDone			= false;
				ResponseStatus	= HttpStatus.NONE;
				ErrorCode		= 0;

				// Clearing both maps here makes parameters added before Init disappear. Add
				// parameters after Init and before Start.
				ClearGetParam();
				ClearPostParam();
			}

			CreateNonce();

			return ret;
		}

		/// <summary>
		/// 通信開始.
		/// </summary>
		/// <returns>The start.</returns>
		public bool Start(bool _isUsedOmErrorDialog = true, bool _isEnabledAes = true)
		{
			bool ret = false;

			// Start returns false and sends nothing in any other state, for example a second Start
			// before Restart.
			if(State == STATE_START)
			{
				string url = SendUrl;

				// "format" acts as a marker that the defaults were already added. On Restart it is
				// present, so the same nonce and device values are sent again instead of being
				// refreshed. Any default key the caller set beforehand is kept, because each one
				// is added only when missing.
				if (!postParam.ContainsKey ("format")) {
					postParam.Add ("format", "json");
					postParam.Add ("nonce", nonce);
					if (!postParam.ContainsKey(PARAM_KEY_APP_ID)) {
						postParam.Add(PARAM_KEY_APP_ID, 1);
					}
					if (!postParam.ContainsKey(PARAM_KEY_SESSION_ID)) {
						postParam.Add(PARAM_KEY_SESSION_ID, Account.Controller.SessionID);
					}
					if (!postParam.ContainsKey(PARAM_KEY_UUID)) {
						postParam.Add(PARAM_KEY_UUID, NativeSystemInfo.GetInstance().GetUUID());
					}
					if (!postParam.ContainsKey(PARAM_KEY_IDFA)) {
						postParam.Add(PARAM_KEY_IDFA, NativeSystemInfo.GetInstance().GetAdvertisingIdentifier());
					}
					if (!postParam.ContainsKey(PARAM_KEY_DEVICE_MODEL)) {
						postParam.Add(PARAM_KEY_DEVICE_MODEL, SystemInfo.deviceModel);
					}
					if (!postParam.ContainsKey(PARAM_KEY_APP_VERSION)) {
						postParam.Add(PARAM_KEY_APP_VERSION, "1.0.1");
					}
					if (!postParam.ContainsKey(PARAM_KEY_DEVICE_OS)) {
						postParam.Add(PARAM_KEY_DEVICE_OS, NativeSystemInfo.DeviceOsValue);
					}
					if (!postParam.ContainsKey(PARAM_KEY_DEVICE_ROOT)) {
						bool isTerminalIllegal = NativeSystemInfo.GetInstance().CheckTerminalIllegal();
						// The flag is sent as 1 or 0 rather than as a bool.
						postParam.Add(PARAM_KEY_DEVICE_ROOT, isTerminalIllegal ? 1 : 0);
					}
				}

				// Copies are serialized rather than the fields, so the sent data is a snapshot of
				// the parameters at this moment.
				Dictionary<string, object> postParams = new Dictionary<string, object>();
				Dictionary<string, object> getParams = new Dictionary<string, object>();

				var postLog = new StringBuilder();
				foreach(var key in postParam.Keys)
				{
					postParams.Add(key, postParam[key]);
					postLog.Append(key + "=" + postParam[key] + ",");
				}
				foreach(var key in getParam.Keys)
				{
					getParams.Add(key, getParam[key]);
				}

				// With AES on, the request carries a single "getPrms" entry and a single
				// "postPrms" entry, each holding the encrypted JSON of its map, plus an "IV"
				// string in the POST data.
				if(_isEnabledAes)
				{
					var encryptPost = encryptAes("postPrms", Json.Serialize(postParams));
					var encryptGet  = encryptAes("getPrms", Json.Serialize(getParams));

					var iv = Encoding.UTF8.GetString(AesEncryptor.GenerateIV());

					encryptPost.Add("IV", iv);

					HttpObj = Http.Request(url,
								 encryptGet,
								 encryptPost,
								 callbackHttpConnectSuccess,
								 callbackHttpConnectProcess,
								 callbackHttpConnectError,
								 isAutoRetry);
				}
				else
				{
					HttpObj = Http.Request(url,
								 getParams,
								 postParams,
								 callbackHttpConnectSuccess,
								 callbackHttpConnectProcess,
								 callbackHttpConnectError,
								 isAutoRetry);
				}

				// These values are stored after the request is created. The callbacks read
				// isUsedOmErrorDialog and isEnabledAes from the fields, so the Start arguments
				// decide how the response is handled.
				IsDone = false;

				isUsedOmErrorDialog	= _isUsedOmErrorDialog;
				isEnabledAes		= _isEnabledAes;

				State = STATE_CONNECTING;
				ret = true;
			}

			return ret;
		}

		/// <summary>
		/// Wraps the ciphertext in a one-entry dictionary under the given key, producing the
		/// {"postPrms": ...} shape that decryptAes looks for in responses.
		/// </summary>
		public Dictionary<string, object> encryptAes(string key, string json)
		{
			var aesResult = new Dictionary<string, object>();

			aesResult.Add(key, AesEncryptor.Encrypt(json));

			return aesResult;
		}

		/// <summary>
		/// リスタートします.
		/// </summary>
		public bool Restart()
		{
			// The old handle is dropped without being cancelled. Its later error callback no
			// longer matches HttpObj, so it is ignored.
			HttpObj					= null;
			State					= STATE_START;
			ResponseJson			= null;
			ResponseStatus			= HttpStatus.NONE;
			ErrorCode				= 0;

			Resources.UnloadUnusedAssets();
			GC.Collect();

			// The resend always uses error dialogs and AES, whatever the original Start call asked
			// for.
			return Start(true, true);
		}

		/// <summary>
		/// 通信をキャンセルします.
		/// </summary>
		public void CancelConnection()
		{
			// Cleared first, so the error callback that cancelling fires is ignored.
			IHttpData cancelObj = HttpObj;
			HttpObj			= null;
			if(cancelObj != null)
			{
				Http.CancelRequest(cancelObj);
			}
			// IsDone is left unchanged here. CloseConnection, by contrast, sets it to true.
			State			= STATE_ERROR;
			ResponseJson	= null;
			ResponseStatus	= HttpStatus.ERROR_APP;
			ErrorCode		= 0;

			Resources.UnloadUnusedAssets();
		}

		/// <summary>
		/// 通信を終了します.
		/// </summary>
		public void CloseConnection()
		{
			// Marks the connection finished as a failure, so pollers stop waiting. ErrorCode and
			// ResponseStatus keep their previous values.
			State			= STATE_ERROR;
			ResponseJson	= null;

			IsDone = true;

			IHttpData cancelObj = HttpObj;
			HttpObj = null;
			if(cancelObj != null)
			{
				Http.CancelRequest(cancelObj);
			}
		}

		public void SetCallbackRetry(Action<ApiConnect> action)
		{
			callbackRetry = action;
		}

		#endregion

		#region Method

		private void CreateNonce()
		{
			// The nonce joins three values as decimal text: local time as yyyyMMddHHmmss,
			// milliseconds since game start, and a random value from 0 to 65535. For example, if
			// Time.time is 12.3456 and the random value is 42, "12345" and then "42" are appended
			// after the 14-digit timestamp.
			int tick = (int)(Time.time * 1000);
			var randomBytes = new byte[2];
			using (var rng = new System.Security.Cryptography.RNGCryptoServiceProvider())
			{
				rng.GetBytes(randomBytes);
			}
			int rdm = BitConverter.ToUInt16(randomBytes, 0);
			nonce = System.DateTime.Now.ToString("yyyyMMddHHmmss");
			nonce += tick.ToString();
			nonce += rdm.ToString();
		}

		/// <summary>
		/// 更新処理.
		/// </summary>
		public void Process()
		{
		}

		/// <summary>
		/// POSTパラメータを追加する.
		/// </summary>
		/// <param name="key">Key.</param>
		/// <param name="value">Value.</param>
		public void AddPostParam(string key, object value)
		{
			// Overwrites any earlier value for the key, and null is accepted. GET parameters
			// behave differently: a null value is skipped.
			postParam[key] = value;
		}

		/// <summary>
		/// POSTパラメータをクリアする.
		/// </summary>
		public void ClearPostParam()
		{
			postParam.Clear();
		}

		/// <summary>
		/// GETパラメータを追加する.
		/// </summary>
		/// <param name="key">Key.</param>
		/// <param name="value">Value.</param>
		public void AddGetParam(string key, object value)
		{
			if(value == null) return;
			getParam[key] = value;
		}

		/// <summary>
		/// GETパラメータをクリアする.
		/// </summary>
		public void ClearGetParam()
		{
			getParam.Clear();
		}

		public void AddUrl(string url)
		{
			// Adds a path segment. A base URL "X" followed by AddUrl("5") and AddUrl("a") becomes
			// "X/5/a".
			SendUrl += "/" + url;
		}

		/// <summary>
		/// エラーコードを取得.
		/// </summary>
		/// <returns>The error code.</returns>
		/// <param name="data">Data.</param>
		private int GetErrorCode(IDictionary data)
		{
			// A body that is missing or not a JSON object counts as 400. A body without
			// "error_code" gives 0.
			if(data == null) return ERROR_CODE_BAD_REQUEST;

			if(data.Contains(PARAM_KEY_ERROR_CODE))
			{
				var code = JsonAccessor.TryGetValueJ(data, PARAM_KEY_ERROR_CODE, 0);
				return code;
			}

			return 0;
		}

		/// <summary>
		/// resultを見て成功しているか調べる.
		/// </summary>
		/// <returns><c>true</c>, if succeeded result code was ised, <c>false</c> otherwise.</returns>
		/// <param name="data">Data.</param>
		private bool IsSucceededResultCode(IDictionary data)
		{
			// Sets resultCode and ErrorCode as side effects. Only a "result" of "1" counts as
			// success. A failure whose "error_code" is missing or 0 is reported as 500; for
			// example, {"result":"0","error_code":1006} gives 1006, while {"result":"0"} gives
			// 500.
			bool ret = false;

			try
			{
				if(data != null && data.Contains("result"))
				{
					string res = JsonAccessor.TryGetValueJ(data, "result", "0");

					resultCode = (res == "1") ? true : false;
					if(!resultCode)
					{
						if(data.Contains(PARAM_KEY_ERROR_CODE))
						{
							ErrorCode = JsonAccessor.TryGetValueJ(data, PARAM_KEY_ERROR_CODE, 0);
							if(ErrorCode == 0)
								ErrorCode = ERROR_CODE_INTERNAL_SERVER_ERROR; // 想定外
						}
						else
						{
							ErrorCode = ERROR_CODE_INTERNAL_SERVER_ERROR; // 想定外
						}
					}
					else
					{
						ret = true;
						ErrorCode = ERROR_CODE_NONE;
					}
				}
				else
				{
					ErrorCode = ERROR_CODE_INTERNAL_SERVER_ERROR; // 想定外
				}
			}
			catch(Exception)
			{
				ErrorCode = ERROR_CODE_INTERNAL_SERVER_ERROR;
			}

			return ret;
		}

		public string decryptAes(string encryptData)
		{
			// Any body that is not a JSON object containing both "IV" and "postPrms" is returned
			// unchanged, so plain responses pass through.
			IDictionary aes = Json.Deserialize(encryptData) as IDictionary;
			if(aes == null)
			{
				return encryptData;
			}

			if(!aes.Contains("IV"))
			{
				return encryptData;
			}
			
			if(!aes.Contains("postPrms"))
			{
				return encryptData;
			}
			
			string IV = JsonAccessor.TryGetValueJ(aes, "IV", string.Empty);
			string postPrms = JsonAccessor.TryGetValueJ(aes, "postPrms", string.Empty);
			string decodeBase64 = AesEncryptor.DecryptIV(postPrms, Encoding.UTF8.GetBytes(IV));
			// The decrypted text begins with as many characters as the IV string has, and these
			// are cut off. For example, a 16-character IV removes the first 16 characters.
			string decryptData = decodeBase64.Substring(IV.Length);

			return decryptData;
		}
		
		#endregion

		#region Callback

		/// <summary>
		/// 接続成功時の処理
		/// </summary>
		/// <param name="data">HTTP通信レスポンス.</param>
		void callbackHttpConnectSuccess(IHttpData data)
		{
			// If the body is empty, ResponseJson keeps whatever value it already had.
			if(!string.IsNullOrEmpty(data.Text))
			{
				ResponseJson = string.Copy(data.Text);
			}

			if(isEnabledAes)
			{
				ResponseJson = decryptAes(ResponseJson);
			}

			var jsonData = Json.Deserialize(ResponseJson) as IDictionary;

			// IsSucceededResultCode treats a null jsonData as a failure, which sends that case to
			// the dialog path with error 400.
			if(IsSucceededResultCode(jsonData))
			{
				if(jsonData.Contains("push_notice"))
				{
					var push_notice = jsonData["push_notice"] as IDictionary;
					// Only on success is an optional "push_notice" object passed on for
					// notification handling.
					OmNotification.ParseNotice(push_notice);
				}

				State		= STATE_SUCCESS;
				IsDone = true;
			}
			else
			{
				ProcessOmErrorDialog(jsonData);
			}
		}

		/// <summary>
		/// 接続エラー時の処理
		/// </summary>
		/// <param name="data">HTTP通信レスポンス.</param>
		void callbackHttpConnectError(IHttpData data)
		{
			// A cancelled request reports here too; only the current one counts.
			if(data != HttpObj)
			{
				return;
			}
			State			= STATE_ERROR;
			ResponseStatus	= data.Status;

			// Timeouts become 408 and every other transport failure becomes 500. A server body, if
			// present, can still override this below.
			if(ResponseStatus == HttpStatus.ERROR_TIME_OUT)
			{
				ErrorCode 	= ERROR_CODE_REQUEST_TIMEOUT;
			}
			else
			{
				ErrorCode	= ERROR_CODE_INTERNAL_SERVER_ERROR;
			}

			if(!String.IsNullOrEmpty(data.Text))
			{
				ResponseJson		= String.Copy(data.Text);
				var jsonData	= Json.Deserialize(ResponseJson) as IDictionary;

				// An error status whose body still reports "result" as "1" is treated as a
				// success.
				if(IsSucceededResultCode(jsonData))
				{
					State		= STATE_SUCCESS;
					IsDone		= true;
				}
				else
				{
					ProcessOmErrorDialog(jsonData);
				}
			}
			else
			{
				// With no body, a failure JSON is built from the transport code (408 or 500) so
				// the dialog lookup below still has a code.
				var jsonData = new Dictionary<string, object>();
				jsonData.Add("result", "0");
				jsonData.Add(PARAM_KEY_ERROR_CODE, ErrorCode);
				ProcessOmErrorDialog(jsonData);
			}
		}

		/// <summary>
		/// 接続中の処理
		/// </summary>
		/// <param name="data">HTTP通信レスポンス.</param>
		void callbackHttpConnectProcess(IHttpData data)
		{
		}
		#endregion

		#region Private Method

		/// <summary>
		/// Processes the om error dialog.
		/// </summary>
		/// <param name="jsonData">Json data.</param>
		private void ProcessOmErrorDialog(IDictionary jsonData)
		{
			// For a null jsonData this returns 400, and a minimal dictionary is then built to hold
			// that code for the dialog.
			var errCode = GetErrorCode(jsonData);
			if(isUsedOmErrorDialog && OmErrorDialogManager.HasErrorCode(errCode))
			{
				if(jsonData == null)
				{
					jsonData = new Dictionary<string, object>();
					jsonData.Add(PARAM_KEY_ERROR_CODE, errCode.ToString());
				}
				// The connection puts itself into the dialog data, which gives the dialog side a
				// reference to this request.
				if(!jsonData.Contains("ApiConnect"))
				{
					// 自分は利用するので含ませる.
					jsonData.Add("ApiConnect", this);
				}
				OmErrorDialogManager.Open(errCode, jsonData);
				GameManager.SendErrorLog("[URL] " + SendUrl + "\n" + "[JSON] " + Json.Serialize(jsonData));
				// In this branch IsDone stays false, so a poller keeps waiting while the dialog is
				// open. When no dialog opens, the call finishes as an error.
				State = STATE_ERROR;
			}
			else
			{
				State		= STATE_ERROR;
				IsDone		= true;
			}
		}
		#endregion

	}
}
