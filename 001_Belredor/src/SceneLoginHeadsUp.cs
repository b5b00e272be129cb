/*
 * Heads-up page that fades in from white and leaves either after its display time or on a touch
 * once the fade-in has finished. Leaving goes to the Title scene with a relogin flag if the terms
 * were already agreed, and otherwise to the consent page. changePageFlag makes Update and
 * TouchScreen trigger the change only once between them.
 */
using UnityEngine;

public class SceneLoginHeadsUp : MonoBehaviour {

    [SerializeField]
    private SceneLogin Login;

    private float HeadsUpFadeInTime = 0.5f;
    private float HeadsUpFadeOutTime = 0.5f;
    private float HeadsUpTime = 5.0f;

    private float nowHeadsUpTime = 0.0f;
    private bool changePageFlag = true;

    /************************
     * 
     * メソッド
     * 
     ************************/

    // Use this for initialization
    void Start()
    {
        GameManager.EndFade();
        GameManager.PlayFade(GameManager.Fade.WhiteIn, HeadsUpFadeInTime, null);
    }

    // Update is called once per frame
    void Update () {
        nowHeadsUpTime += Time.deltaTime;
        // 指定時間が経過するとページを切り替える
        if (changePageFlag)
        {
            // With a 0.5 s fade-in and a 5 s display time, the page changes by itself once 5.5 s
            // have passed.
            if (nowHeadsUpTime >= (HeadsUpTime + HeadsUpFadeInTime))
            {
                ChangePage();
                changePageFlag = false;
            }
        }
	}

    /// <summary>
    /// 画面クリック時の処理(SceneLoginTouchから呼ばれる)
    /// </summary>
    public void TouchScreen()
    {
        if (changePageFlag)
        {
            // Touches during the first 0.5 s, while the fade-in runs, are ignored.
            if (nowHeadsUpTime >= HeadsUpFadeInTime)
            {
                ChangePage();
                changePageFlag = false;
            }
        }
    }

    /// <summary>
    /// ページ切替(SceneLoginTouch, SceneLoginConnectから呼ばれる)
    /// </summary>
    public void ChangePage()
    {
        // The stored value is 1 only after a consent button has saved it. The default of 0 means
        // the terms have not been agreed yet.
        int isRuleAgreed = OmPlayerPrefs.GetInt(SceneLogin.KEY_RULE_AGREED, 0, true);

        if (isRuleAgreed == 1)
        {
            GameManager.PushSceneParam("relogin", true);
            GameManager.ChangeScene(GameManager.Scene.Title, GameManager.Fade.WhiteOut, 0.5f, 0.0f, true);
        }
        else
        {
            Login.ChangePage(SceneLogin.Page.USE_RULES_CONSENT);
        }
    }
}
