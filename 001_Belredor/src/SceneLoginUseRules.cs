/*
 * Terms-of-use page that loads the rule page from the app domain into a web view and offers back,
 * decline and agree buttons. Declining records USE_RULES in returnPage before showing the
 * no-consent page. Agreeing saves the agreement flag and moves to the Title scene with a relogin
 * flag.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class SceneLoginUseRules : MonoBehaviour {

    [SerializeField]
    private SceneLogin Login;
    [SerializeField]
    private Gui.WebViewParts TermsServiceWebView;

    /************************
     * 
     * メソッド
     * 
     ************************/

    void Start()
    {
        StartCoroutine(WebViewSetup());

    }
    public IEnumerator WebViewSetup()
    {
        // Waits one fixed update, then loads only if the page is still active and a web view is
        // assigned.
        yield return new WaitForFixedUpdate();

        if (true == gameObject.activeSelf && TermsServiceWebView != null)
        {
            // The URL is the app domain, which the splash may have replaced, followed by
            // /help/rule/.
            string webViewURL = Torteza.AppConfig.GetAppDomain() + "/help/rule/";
            TermsServiceWebView.LoadURL(webViewURL);
        }
    }

    /// <summary>
    /// 同意画面へ戻る
    /// </summary>
    public void ButtonReturn()
    {
        Login.ChangePage(SceneLogin.Page.USE_RULES_CONSENT);
    }

    /// <summary>
    /// 利用規約に同意しない場合の処理
    /// </summary>
    public void OnButtonNG()
    {
        Login.returnPage = (int)SceneLogin.Page.USE_RULES;
        Login.ChangePage(SceneLogin.Page.NO_CONSENT);
    }

    /// <summary>
    /// 利用規約に同意する場合の処理
    /// </summary>
    public void OnButtonOK()
    {
        OmPlayerPrefs.SetInt(SceneLogin.KEY_RULE_AGREED, 1, true);
        OmPlayerPrefs.Save();

        GameManager.PushSceneParam("relogin", true);
        GameManager.ChangeScene(GameManager.Scene.Title, GameManager.Fade.WhiteOut, 0.5f, 0.0f, true);
    }
}
