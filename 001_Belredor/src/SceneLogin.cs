/*
 * Login scene controller that keeps exactly one page object active at a time and handles the back
 * key between the terms-of-use pages. The page components call ChangePage to move through the
 * flow. Before showing the no-consent page, they record in returnPage which page opened it, so
 * both the back key and that page's Yes button can return there.
 */
using UnityEngine;

public class SceneLogin : NativeBaseScene
{
    public const string KEY_RULE_AGREED = "key_rule_agreed";

    public enum Page
    {
        SPLASH,
        HEADS_UP,
        USE_RULES_CONSENT,
        USE_RULES,
        NO_CONSENT,
        END
    }

    /// <summary>
    /// Entries are indexed by Page value, so their order must match the enum, with SPLASH at 0
    /// through NO_CONSENT at 4.
    /// </summary>
    [SerializeField]
    private GameObject[] PageList = new GameObject[0];
    /// <summary>
    /// 2 is the index of USE_RULES_CONSENT. Any other value sends the player back to USE_RULES
    /// instead.
    /// </summary>
    [HideInInspector]
    public int returnPage = 2;

    /************************
     * 
     * メソッド
     * 
     ************************/

    // Use this for initialization
    void Start()
    {
        ChangePage(Page.SPLASH);
    }

    /// <summary>
    /// ページ切替
    /// </summary>
    /// <param name="selectPage"></param>
    public void ChangePage(Page selectPage)
    {
        for (int i = 0; i < PageList.Length; i++)
        {
            if (i == (int)selectPage)
            {
                PageList[i].SetActive(true);
            }
            else
            {
                PageList[i].SetActive(false);
            }
        }
    }

    /// <summary>
    /// 親クラスのOnBackKeyをオーバーライドする
    /// </summary>
    public override void OnBackKey()
    {
        // Only the no-consent and terms pages handle the back key here. All other pages fall
        // through to the base handling.
        if (PageList[(int)Page.NO_CONSENT].activeSelf)
        {
            if (returnPage == 2)
            {
                ChangePage(Page.USE_RULES_CONSENT);
            }
            else
            {
                ChangePage(Page.USE_RULES);
            }
        }
        else if (PageList[(int)Page.USE_RULES].activeSelf)
        {
            ChangePage(Page.USE_RULES_CONSENT);
        }
        else
        {
            base.OnBackKey();
        }
    }
}
