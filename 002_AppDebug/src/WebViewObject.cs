/*
 * Wraps an Android Java plugin object and forwards Unity calls to it through AndroidJavaObject.
 * Each instance owns one Java object, which Init creates and the other instance methods then use.
 * OpenBrowser and OpenMarket instead call static Java methods through a shared object that is
 * created lazily. A single static lock serializes the instance calls across all instances. Most
 * methods return quietly when Init has not run, but the cookie, capture and indicator methods need
 * Init first.
 */
using UnityEngine;
using System.Collections;
using System;
using System.Collections.Generic;
using System.Net.Sockets;

public class WebViewObject
{
    /// <summary>
    /// Integer message codes: 0 to 10 run consecutively and the rest sit in separate blocks from 40
    /// up, so a new code needs a value not already taken.
    /// </summary>
    public const int RECEIVE_JS = 0;
    public const int RECEIVE_COOKIE = 1;
    public const int RECEIVE_URL = 2;
    public const int RECEIVE_BUTTON = 3;
    public const int RECEIVE_WEB_LOAD_FINISH = 4;
    public const int RECEIVE_WEB_LOAD_START = 5;
    public const int RECEIVE_PAYMENT_PROCESS = 6;
    public const int RECEIVE_PAYMENT_CLOSE = 7;
    public const int RECEIVE_SNS = 8;
    public const int RECEIVE_CAPTURE_SUCCESS = 9;
    public const int RECEIVE_CAPTURE_FAILED = 10;

    public const int RECEIVE_IOS_URL = 40;
    public const int RECEIVE_FOOTER_BANNER = 41;
    public const int RECEIVE_PAYMENT_FINISH_STORE = 50;
    public const int RECEIVE_CLIPBOARD = 60;
    public const int RECEIVE_FADE_IN_END = 70;
    public const int RECEIVE_FADE_OUT_END = 71;

    /// <summary>
    /// Shared by OpenBrowser and OpenMarket, created on first use and then kept; it is assigned
    /// without taking the lock.
    /// </summary>
    static AndroidJavaObject staticJavaObj = null;
    /// <summary>
    /// One monitor for every instance, so instance-method calls into Java never overlap, even when
    /// they come from different WebViewObject instances.
    /// </summary>
    static UnityEngine.Object lockObject = new UnityEngine.Object();
    const string PACKAGE_NAME = "net.gree.unitywebview.WebViewPlugin";

    /// <summary>
    /// Set by Init to the same type value it passes to the Java object.
    /// </summary>
    int m_type = 0;
    /// <summary>
    /// Null until Init runs; most methods test it and return without effect.
    /// </summary>
    AndroidJavaObject webView;

    public static void OpenBrowser(string url)
    {
        if (staticJavaObj == null)
        {
            staticJavaObj = new AndroidJavaObject(PACKAGE_NAME);
        }
        // The static Java method is reached through an instance, so the plugin constructor must
        // succeed before the call can happen.
        staticJavaObj.CallStatic("openBrowser", url);
    }
    public static void OpenMarket(string url)
    {
        if (staticJavaObj == null)
        {
            staticJavaObj = new AndroidJavaObject(PACKAGE_NAME);
        }
        staticJavaObj.CallStatic("openMarket", url);
    }

    /// <summary>
    /// Creates the Java object inside the lock and hands it only the game object name and the type.
    /// </summary>
    public void Init(string gameObjName, int type, int target,
        Action<int, string> cb = null)
    {
        m_type = type;
        lock (lockObject)
        {
            this.webView = new AndroidJavaObject(PACKAGE_NAME);
            this.webView.Call("Init", gameObjName, type);
        }
    }

    /// <summary>
    /// Sends Destroy to the Java object but keeps the reference, so webView stays non-null
    /// afterwards.
    /// </summary>
    public void OnDestroy()
    {
        if (this.webView == null)
        {
            return;
        }
        lock (lockObject)
        {
            this.webView.Call("Destroy");
        }
    }
    public AndroidJavaObject GetAndroidJavaObject()
    {
        return this.webView;
    }
    public void SetMargins(int left, int top, int right, int bottom)
    {
        if (this.webView == null)
        {
            return;
        }
        lock (lockObject)
        {
            this.webView.Call("SetMargins", left, top, right, bottom);
        }
    }

    public void SetVisibility(bool v, bool touchLock)
    {
        if (this.webView == null)
        {
            return;
        }
        lock (lockObject)
        {
            this.webView.Call("SetVisibility", v, touchLock);
        }
    }
    /// <summary>
    /// Waits delaySec seconds, then calls callback with v before SetVisibility, so the callback
    /// runs while the old visibility still shows; this class is not a MonoBehaviour, so a
    /// MonoBehaviour must start it with StartCoroutine.
    /// </summary>
    IEnumerator _SetVisibilityDelay(bool v, bool touchLock, float delaySec, Action<bool> callback = null)
    {
        yield return new WaitForSeconds(delaySec);

        if (callback != null)
        {
            callback(v);
        }

        SetVisibility(v, touchLock);
    }

    public void LoadURL(string url, string gid, string sid, string bk = "")
    {
        if (this.webView == null)
        {
            return;
        }
        // Null ids become a single space so the Java call always gets a string; for example
        // LoadURL(url, null, "abc") sends gid " " and sid "abc".
        if (gid == null)
            gid = " ";
        if (sid == null)
            sid = " ";
        lock (lockObject)
        {
            this.webView.Call("LoadURL", url, gid, sid, bk);
        }
    }

    public void CancelLoad()
    {
        if (this.webView == null)
        {
            return;
        }
        lock (lockObject)
        {
            this.webView.Call("CancelLoad");
        }
    }

    public void PutCookie(string key, string val, int target)
    {
        lock (lockObject)
        {
            // The pair is sent as one string, key=val, so key "sid" and value "42" give "sid=42";
            // webView is used unchecked, so Init must run first.
            string cookie = key + "=" + val;
            this.webView.Call("PutCookie", cookie);
        }
    }
    public void PutCookieToConnect(string key, string val, int target)
    {
        lock (lockObject)
        {
            string cookie = key + "=" + val;
            this.webView.Call("PutCookieToConnect", cookie);
        }
    }

    public void ClearCookie(string url, string key, int target)
    {
        lock (lockObject)
        {
            this.webView.Call("ClearCookie", url, key);
        }
    }

    public void ClearWebCache()
    {
        if (this.webView == null)
        {
            return;
        }
        lock (lockObject)
        {
            this.webView.Call("clearWebViewCache");
        }
    }

    public void StartPaymentObserver(string sid)
    {

    }

    /// <summary>
    /// Only a delay of zero or less reaches the Java call; a positive delay returns at once, and
    /// EvaluateJSDelay waits first and then calls this with 0.
    /// </summary>
    public void EvaluateJS(string js, float delay)
    {
        if (delay > 0f)
        {
            return;
        }
        if (this.webView == null)
        {
            return;
        }
        lock (lockObject)
        {
            this.webView.Call("EvaluateJS", js);
        }
    }
    IEnumerator EvaluateJSDelay(string js, float delay)
    {
        yield return new WaitForSeconds(delay);
        EvaluateJS(js, 0);
    }
    public void SetFinishedTutorialFlag(bool flag)
    {
        if (this.webView == null)
        {
            return;
        }
        lock (lockObject)
        {
            this.webView.Call("setFinishedTutorialFlag", flag);
        }
    }

    /// <summary>
    /// Uses webView without a null check, so Init must run before capture.
    /// </summary>
    public void Capture()
    {
        lock (lockObject)
        {
            this.webView.Call("capture");
        }
    }

    public static void SetRetryMode(int mode)
    {

    }

    /// <summary>
    /// WebViewのバージョンを取得する(Webview.PackageName.VersionName)
    /// </summary>
    public string GetWebViewVersion()
    {
        if (this.webView == null)
        {
            return string.Empty;
        }
        string result = string.Empty;
        lock (lockObject)
        {
            // The static Java method is called through the instance object under the lock, and the
            // value is held in result so it is returned after the lock is released.
            result = this.webView.CallStatic<string>("GetWebViewVersion");
        }
        return result;
    }

    /// <summary>
    /// WebViewのエラー表示
    /// </summary>
    public void OpenIndicator()
    {
        lock (lockObject)
        {
            this.webView.Call("OpenIndicator");
        }
    }

    /// <summary>
    /// Passes the type code and URL straight to the Java side under the shared lock; like
    /// OpenIndicator, it needs Init first.
    /// </summary>
    public void OpenIndicatorByTypeAndUrl(int type, string url)
    {
        lock (lockObject)
        {
            this.webView.Call("OpenIndicatorByTypeAndUrl", type, url);
        }
    }

    /// <summary>
    /// WebViewのエラー表示を閉じる
    /// </summary>
    public void CloseIndicator()
    {
        lock (lockObject)
        {
            this.webView.Call("CloseIndicator");
        }
    }

    public void ToggleSubMenu()
    {
        if (this.webView == null)
        {
            return;
        }
        lock (lockObject)
        {
            this.webView.Call("ToggleSubMenu");
        }
    }

    public void CloseSubMenu()
    {
        if (this.webView == null)
        {
            return;
        }
        lock (lockObject)
        {
            this.webView.Call("CloseSubMenu");
        }
    }

    public void ShowBackButton()
    {
        if (this.webView == null)
        {
            return;
        }
        lock (lockObject)
        {
            this.webView.Call("ShowBackButton");
        }
    }

    public void HideBackButton()
    {
        if (this.webView == null)
        {
            return;
        }
        lock (lockObject)
        {
            this.webView.Call("HideBackButton");
        }
    }

    /// <summary>
    /// ボイス関連
    /// </summary>
    public void ShowPlayingVoice()
    {
        if (this.webView == null)
        {
            return;
        }
        lock (lockObject)
        {
            this.webView.Call("showPlayingVoice");
        }
    }

    public void HidePlayingVoice()
    {
        if (this.webView == null)
        {
            return;
        }
        lock (lockObject)
        {
            this.webView.Call("hidePlayingVoice");
        }
    }
}
