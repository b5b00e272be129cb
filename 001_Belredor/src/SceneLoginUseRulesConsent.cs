/*
 * Consent page with three buttons. One opens the full terms. Decline records USE_RULES_CONSENT in
 * returnPage and shows the no-consent page. Agree saves the agreement flag and moves to the Title
 * scene with a relogin flag.
 */
using UnityEngine;

public class SceneLoginUseRulesConsent : MonoBehaviour {

    [SerializeField]
    private SceneLogin Login;

    private float UseRulesConsentFadeInTime = 0.5f;

    /// <summary>
    /// 利用規約を読みにいく場合の処理
    /// </summary>
    public void ButtonUseRules()
    {
        Login.ChangePage(SceneLogin.Page.USE_RULES);
    }

    /// <summary>
    /// 利用規約に同意しない場合の処理
    /// </summary>
    public void OnButtonNG()
    {
        Login.returnPage = (int)SceneLogin.Page.USE_RULES_CONSENT;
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
