/*
 * A Unity component that owns one native WebViewObject, creates it in Start or when re-enabled
 * after Start, destroys it on disable or destroy, and forwards most calls to it. LoadURL rewrites
 * the address onto the app domain, turns design-resolution coordinates into screen margins, and
 * loads the page with the login and session IDs. Native callbacks enter through the CallFrom
 * methods and reach the matching Receive handlers. A load start sets a 60-second deadline that
 * Update checks every frame. The Visibility, TouchLock and LoadFinish flags are shared by most
 * methods and reach the native view only through SetVisibility.
 */
using System;
using UnityEngine;
using Torteza;

namespace Gui
{
	public class WebViewParts : MonoBehaviour
	{
		// タイムアウト時間(秒)
		private const double TIME_OUT_SECONDS = 60;

		/// <summary>
		/// Null before Start and after OnDisable or OnDestroy; the forwarding methods dereference
		/// it with no check, so they need an enabled, started component.
		/// </summary>
		protected WebViewObject webViewObject;

		/// <summary>
		/// Only takes effect when a camera on the parent's layer was found; LoadURL then offsets
		/// the view by the screen point of this transform's local position.
		/// </summary>
		[SerializeField] private bool useLocalPosition = false;

		/// <summary>
		/// Top-left position in the 640x1136 design space; LoadURL scales it by the screen ratios.
		/// </summary>
		public int x;
		public int y;

		/// <summary>
		/// Cached on the first LoadURL that finds a match; it stays null and the search repeats
		/// when no camera matches.
		/// </summary>
		Camera targetCamera = null;

		/// <summary>
		/// Holds the rewritten address of the last LoadURL, and CreateWebViewObject reloads it when
		/// the view is rebuilt after a re-enable.
		/// </summary>
		public string url = string.Empty;
		/// <summary>
		/// Size in design units, scaled and then clipped to the screen in LoadURL.
		/// </summary>
		public int width = 600;
		public int height = 1096;

		/// <summary>
		/// Used as-is by ReloadWebView and as the cookie scope in ClearCookie.
		/// </summary>
		private string LastRequestedUrl = string.Empty;

		/// <summary>
		/// Sent with Visibility on every SetVisibility call; true blocks touches on the native
		/// view.
		/// </summary>
		bool TouchLock = false;
		private bool LoadFinish = false;
		protected int partsType;

		/// <summary>
		/// DateTime.MaxValue means no pending load, so the comparison in Update can never fire.
		/// </summary>
		protected DateTime loadTimeOut = DateTime.MaxValue;
		public bool Visibility { get; protected set; }
		/// <summary>
		/// Unity runs OnEnable before Start, so this flag keeps the first OnEnable from creating
		/// the view that Start creates.
		/// </summary>
		public bool isStarted = false;

		/// <summary>
		/// The argument is not stored, and partsType keeps its default of zero.
		/// </summary>
		public WebViewParts(int type)
			: base()
		{
		}

		void Start()
		{
			Visibility = false;
			loadTimeOut = DateTime.MaxValue;

			if (webViewObject == null)
			{
				CreateWebViewObject();
			}

			isStarted = true;
		}

		/// <summary>
		/// Rebuilds the view that OnDisable destroyed, and CreateWebViewObject then reloads the
		/// stored url.
		/// </summary>
		void OnEnable()
		{
			if (isStarted && webViewObject == null)
			{
				CreateWebViewObject();
			}
		}

		void OnDisable()
		{
			if (webViewObject != null)
			{
				webViewObject.OnDestroy();
				webViewObject = null;
			}
		}

		void OnDestroy()
		{
			if (webViewObject != null)
			{
				webViewObject.OnDestroy();
				webViewObject = null;
			}
		}

		/// <summary>
		/// The native view is initialised with this GameObject's name, and the stored url is loaded
		/// at once when it is not empty.
		/// </summary>
		private void CreateWebViewObject()
		{
			// WebViewオブジェクトの作成
			webViewObject = new WebViewObject();

			webViewObject.Init(this.name, 0, AppConfig.BuildTarget, null);
			if (!string.IsNullOrEmpty(this.url))
			{
				this.LoadURL(this.url);
			}
		}

		public virtual void Update()
		{
			// Fires at most once per deadline, because SetLoadFinish resets loadTimeOut to
			// MaxValue. It shows the view and closes the indicator before cancelling the load and
			// running the network-error command.
			if (loadTimeOut < DateTime.Now)
			{
				this.SetLoadFinish();
				this.CancelLoadWebView();

				// 通信エラー通知
				AppCommand _appCommand = new AppCommand("appcommand://state=webnetworkerror");
				_appCommand.Execute();
			}
		}

		// ログイン時のリクエストを記憶
		public void SetLastRequestedUrl(string url)
		{
			// A URL containing "view/" or "assets/" clears the stored value; for example
			// ".../assets/a.png" leaves it empty, and a later ReloadWebView then loads an empty
			// string.
			if (url.Contains("view/") || url.Contains("assets/"))
			{
				LastRequestedUrl = string.Empty;
			}
			else
			{
				LastRequestedUrl = string.Copy(url);
			}
		}
		public string GetLastRequestedUrl()
		{
			return LastRequestedUrl;
		}

		//	ローディング中か
		public bool IsLoading()
		{
			// True only while the view is shown and unfinished; a load that SetLoadStart hid
			// reports false.
			bool bRet = false;
			if ( Visibility == true && IsLoadFinish() == false ) {
				bRet = true;
			}

			return bRet;
		}

		public virtual bool IsLoadFinish()
		{
			return LoadFinish;
		}

		/// <summary>
		/// Unlike LoadURL, this skips the domain rewrite and margin update and reuses the stored
		/// URL and the current margins. Credentials are re-read at each call.
		/// </summary>
		public void ReloadWebView()
		{
			string uid = Account.Controller.LoginID;
			string skey = Account.Controller.SessionID;
			string reloadUrl = LastRequestedUrl;

			this.webViewObject.LoadURL(reloadUrl, uid, skey);
			Visibility = true;
			TouchLock = false;
			LoadFinish = false;
			SetVisibility();
		}

		public void CancelLoadWebView()
		{
			webViewObject.CancelLoad();
		}

		/// <summary>
		/// The url argument is not read. The view is hidden only on OS versions below 5.0 with
		/// hardware acceleration on, and it stays hidden until SetLoadFinish or LoadURL shows it
		/// again.
		/// </summary>
		public void SetLoadStart( string url )
		{
			loadTimeOut = DateTime.Now.AddSeconds(TIME_OUT_SECONDS);

			// HWAが有効＆OSが4.4以下の場合にWebViewでオーバーレイが起らないように一端WebViewを非表示に
			if (NativeSystemInfo.GetInstance().CompareDeviceVersion("5.0") < 0 &&
				NativeSystemInfo.GetInstance().IsEnabledHardwareAcceleration())
			{
				Visibility = false;
				SetVisibility();
			}

			LoadFinish = false;
		}

		/// <summary>
		/// Clears the deadline, unlocks touch, shows the view and closes the indicator, in that
		/// order.
		/// </summary>
		public void SetLoadFinish()
		{
			loadTimeOut = DateTime.MaxValue;
			LoadFinish = true;
			TouchLock = false;
			Visibility = true;
			SetVisibility();
			CloseIndicator();
		}

		/// <summary>
		/// Unlike SetLoadFinish, this leaves visibility and the indicator unchanged and pushes
		/// nothing to the native view.
		/// </summary>
		public void CancelLoadFinish()
		{
			loadTimeOut = DateTime.MaxValue;

			LoadFinish = true;
			TouchLock = false;
		}

		/// <summary>
		/// 決済終了時にリダイレクトされたURLを監視開始
		/// </summary>
		public void StartPaymentObserver(string sid)
		{
			this.webViewObject.StartPaymentObserver(sid);
		}

		public void CallJavaScript(string cmd, float delay)
		{
			webViewObject.EvaluateJS(cmd, delay);
		}

		public void LoadURL(string _url)
		{
			// 論理座標系化
			if (targetCamera == null)
			{ 
				// 親カメラ探し
                Transform parent = transform.parent;
				// Needs a non-null parent transform. The first camera on the parent's layer wins.
				foreach (Camera camera in Camera.allCameras)
				{
					if (camera.gameObject.layer == parent.gameObject.layer)
					{
						targetCamera = camera;
						break;
					}
				}
			}
			
			//相対Urlを対応する絶対Urlに変換
			if ((!String.IsNullOrEmpty(_url)) && _url.StartsWith("https://"))
			{
				string relativeUrl = _url.Substring("https://".Length);
				relativeUrl = relativeUrl.Substring( relativeUrl.IndexOf("/") +1);  
				
				url = "https://" + AppConfig.GetAppDomain() + "/" + relativeUrl;
			}
			else
			{
				url = _url;
			}

			if (!url.StartsWith("https://"))
			{
				url = "https://" + url;
			}

			LoadFinish = false;
			// 念のためリロード前に明示的に表示してみる
			Visibility = true ;
			TouchLock = false;
			SetVisibility();


			int marginX;
			int marginY;
			// Example: on a 1080x1920 screen the ratios are 1080/640 = 1.6875 and 1920/1136 ≈
			// 1.690, so the 600x1096 default size becomes 1012x1852 pixels after flooring.
			float ScreenRate = Screen.width / (float)Main.BASE_SCREEN_WIDTH;
			float ScreenRateH = Screen.height / (float)Main.BASE_SCREEN_HEIGHT;
			marginX = 0;
			marginY = 0;
			
			if(useLocalPosition && targetCamera != null )
			{
				// In this branch the height ratio scales both axes, and y is negated. Camera.main,
				// not targetCamera, does the projection.
				ScreenRate = ScreenRateH;
				
				Vector3 pos = Camera.main.WorldToScreenPoint(transform.localPosition);

				marginX = (int)pos.x + (int)(x * ScreenRate);
				marginY = (int)pos.y + (int)(-y * ScreenRateH);
			}
			else
			{
				marginX = (int)(x * ScreenRate);
				marginY = (int)(y * ScreenRateH);
			}

			int marginW = (int)System.Math.Floor((double)(width * ScreenRate));
			int marginH = (int)System.Math.Floor((double)(height * ScreenRateH));

			// メインからはみ出さないように調整
			if (marginX + marginW > Screen.width)
			{
				marginW = Screen.width - marginX;
			}

			if (marginY + marginH > Screen.height)
			{
				marginH = Screen.height - marginY;
			}

			// SetMargins takes distances from each screen edge; in the example above the right
			// margin is 1080 - (168 + 912) = 0.
			int offsetLeft		= marginX;
			int offsetRight		= Screen.width -  (offsetLeft + marginW);
			int offsetTop		= marginY;
			int offsetBottom	= Screen.height - (offsetTop + marginH) ;
			
			webViewObject.SetMargins(offsetLeft, offsetTop, offsetRight, offsetBottom);

			string uid = Account.Controller.LoginID;
			string skey = Account.Controller.SessionID;

			webViewObject.LoadURL(url, uid, skey);
		}

		public void Clear()
		{
			// Hides the view and locks touch; the next LoadURL, ReloadWebView or SetLoadFinish
			// unlocks it.
			Visibility = false;
			TouchLock = true;
			LoadFinish = false;
			SetVisibility();
		}

		public void OpenIndicator()
		{
			webViewObject.OpenIndicator();
		}
		public void OpenIndicatorByTypeAndUrl(int type, string url)
		{
			webViewObject.OpenIndicatorByTypeAndUrl(type, url);
		}

		public void CloseIndicator()
		{
			webViewObject.CloseIndicator();
		}

		public void TouchEventLock(bool flag)
		{
			// A hidden view ignores the request, and later loads reset TouchLock to false in any
			// case.
			if (Visibility == true)
			{
				TouchLock = flag;
				SetVisibility();
			}
		}

		public void SetVisibility()
		{
			webViewObject.SetVisibility(Visibility, TouchLock);
		}

		private void CallbackVisibilityDelay(bool v)
		{
			// Changes only the flag; the native view sees it at the next SetVisibility.
			Visibility = v;
		}

		public void PutCookie(string cookieStr)
		{
			// Only input with exactly one '=' is sent: "a=b" becomes name "a", value "b", while
			// "a" or "a=b=c" is ignored.
			string[] cookieArray = cookieStr.Split('=');
			
			if (cookieArray.Length == 2)
			{
				webViewObject.PutCookie(cookieArray[0], cookieArray[1], AppConfig.BuildTarget);
			}
		}

		//スナップを設定
		public void Capture()
		{
			webViewObject.Capture();
		}

		~WebViewParts()
		{
		}
		
		/// <summary>
		/// WebViewバージョンを取得
		/// </summary>
		/// <returns></returns>
		public string GetWebViewVersion()
		{
			return webViewObject.GetWebViewVersion();
		}

		/// <summary>
		/// ソケット通信用のCookieセット
		/// </summary>
		/// <param name="cookieStr"></param>
		public void PutCookieToConnect(string cookieStr)
		{
			string[] cookieArray = cookieStr.Split('=');

			if (cookieArray.Length == 2)
			{
				webViewObject.PutCookieToConnect(cookieArray[0], cookieArray[1], AppConfig.BuildTarget);
			}
		}

		//クッキーを破棄
		public void ClearCookie(string key)
		{
			// Scoped to the remembered URL, which may be empty after SetLastRequestedUrl.
			webViewObject.ClearCookie(GetLastRequestedUrl(), key, AppConfig.BuildTarget);
		}

		public void ClearWebCache()
		{
			webViewObject.ClearWebCache();
		}

		public void ShowBackButton()
		{
			webViewObject.ShowBackButton();
		}
		public void HideBackButton()
		{
			webViewObject.HideBackButton();
		}
		
		public void ShowPlayingVoice()
		{
			webViewObject.ShowPlayingVoice();
		}
		public void HidePlayingVoice()
		{
			webViewObject.HidePlayingVoice();
		}
		public void ToggleSubMenu()
		{
			webViewObject.ToggleSubMenu();
		}
		public void CloseSubMenu()
		{
			webViewObject.CloseSubMenu();
		}

		public void CallFromJS(string message)
		{
			ReceiveJS(message);
		}

		public void CallFromCookie(string cookie)
		{
			ReceiveCookie(cookie);
		}

		public void CallFromUrl(string url)
		{
			ReceiveUrl(url);
		}

		public void CallFromButton(string url)
		{
			ReceiveButton(url);
		}

		public void CallFromWebViewLoadFinish(string partsId)
		{
			ReceiveWebLoadFinish(partsId);
		}

		public void CallFromWebViewLoadStart(string partsId)
		{
			ReceiveWebLoadStart(partsId);
		}

		public void CallFromPayment(string url)
		{
			ReceivePayment(url);
		}

		public void CallFromPaymentClose(string param)
		{
			ReceivePaymentFinishByStore(url);
		}

		public void CallFromCaptureSucceeded(string param)
		{
			ReceiveCaptureResult(true, param);
		}

		public void CallFromCaptureFailed(string param)
		{
			ReceiveCaptureResult(false, param);
		}

		public void CallFromPaymentFinishByStore(string param)
		{
			ReceivePaymentFinishByStore(param);
		}

		public void CallFromClipboard(string param)
		{
			ReceiveClipboard(param);
		}

		public void CallFromFadeInEnd(string param)
		{
			ReceiveFadeInEnd(param);
		}

		public void CallFromFadeOutEnd(string param)
		{
			ReceiveFadeOutEnd(param);
		}

		//	Webページ読み込み開始Iコール
		public void ReceiveWebLoadStart(string msg)
		{
			// The message is comma-separated, and the second field is used when present. An empty
			// message splits into one empty field, so parameter[0] always exists.
			string[] parameter = msg.Split(',');

			//	loadStartは引数2を解析
			if(parameter.Length >= 2 )
			{
				SetLoadStart(parameter[1]);
			} else {
				SetLoadStart(parameter[0]);
			}
		}
		public void ReceiveWebLoadFinish(string msg)
		{
			// The message is ignored; any finish notice ends the current load.
			SetLoadFinish();
		}

		public void ReceiveCookie(string msg)
		{
		}

		public static void ReceiveUrl(string msg)
		{
			// The raw callback string is run as an AppCommand.
			AppCommand _appCommand = new AppCommand(msg);
			_appCommand.Execute();
		}

		public static void ReceivePayment(string msg)
		{
			AppCommand _appCommand = new AppCommand(msg);
			_appCommand.Execute();
		}

		public static void ReceiveButton(string msg)
		{
		}

		public static void ReceiveJS(string msg)
		{
		}

		public static void ReceiveSNS(string msg)
		{
		}

		public static void ReceiveCapture()
		{
		}

		public static void ReceiveCaptureResult(bool isSucceeded, string msg = "")
		{
		}

		/// <summary>
		/// 決済終了時にリダイレクトされた結果
		/// </summary>
		public static void ReceivePaymentFinishByStore(string msg)
		{
			// Pairs are split on '&' and matched by prefix, and a later pair overwrites an earlier
			// one. Example: "product=gem&price=￥480" tracks "gem" at 480 JPY. An unparsable price
			// counts as 0, and a null or empty message tracks nothing.
			if (!string.IsNullOrEmpty(msg))
			{
				string product = string.Empty;
				double price = 0;

				string[] values = msg.Split('&');
				foreach (string value in values)
				{
					if (value.StartsWith("product"))
					{
						string[] words = value.Split('=');
						product = words[1];
					}
					else if (value.StartsWith("price"))
					{
						string[] words = value.Split('=');
						string strPrice = words[1].Replace("￥", string.Empty);
						bool ret = double.TryParse(strPrice, out price);
						if (!ret)
						{
							price = 0;
						}
					}
				}
				AdvertiseCall.TrackPurchase(product, price, "JPY");
			}
		}

		/// <summary>
		/// クリップボードコピー要求を受けた時のコールバック
		/// </summary>
		/// <param name="msg">value="クリップボードにコピーする文字列"&$$="portalappcommand://CopyClipBordToWord()", value="対象プラットフォームのBuildTarget名"</param>
		static void ReceiveClipboard(string msg)
		{
			if (!string.IsNullOrEmpty(msg))
			{
				string[] strArray = msg.Split(',');
				if (strArray.Length >= 2 && !string.IsNullOrEmpty(strArray[1]))
				{
				}
			}
		}

		static void ReceiveFadeInEnd(string msg)
		{
		}

		static void ReceiveFadeOutEnd(string msg)
		{
		}
	}
}
