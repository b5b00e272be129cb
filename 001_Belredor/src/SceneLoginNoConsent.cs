/*
 * No-consent page whose Yes button goes back to the consent page when returnPage is 2, and to the
 * terms page otherwise.
 */
using UnityEngine;

public class SceneLoginNoConsent : MonoBehaviour {

    [SerializeField]
    private SceneLogin Login;

    /// <summary>
    /// はい押下時の処理
    /// </summary>
    public void OnBtnYes()
    {
        if (Login.returnPage == 2)
        {
            Login.ChangePage(SceneLogin.Page.USE_RULES_CONSENT);
        }
        else
        {
            Login.ChangePage(SceneLogin.Page.USE_RULES);
        }
    }
}
