/*
 * Shows one event login bonus sheet. Boot stores the shared LoginBonusMain, today's reward and the
 * sheet data, then a coroutine fills the reward slots, starts each icon load, waits until every
 * entry is counted as loaded and plays a stamp animation on today's slot. Entries with isHighlite
 * == 1 take no slot; the first of them fills the separate bonus panel instead. When the decide
 * button is pressed on the last day of a sheet that has a following sheet, a clone of this object
 * is filled with the next sheet through NextSheetMaking and slid in before control passes on
 * through callbackDecide. The counters loadedCount and loadedCount_next are how the coroutines
 * know that icon loading has finished.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using Torteza;

public class EventLoginBonus : MonoBehaviour
{
    //---------------
    //ログボメイン
    //---------------
    private LoginBonusMain loginBonusMain;

    //---------------
    //ログボ画面
    //---------------
    [SerializeField]
    private UILabel loginBonusNameLabel;
    [SerializeField, Header("ログボシート")]
    private UILabel loginDayCountLabel;                     //現在の○日前
    [SerializeField]
    private UILabel loginBonusGetInfoLabel;                 //●● ×● 獲得！
    [SerializeField]
    private UILabel loginBonusPeriodLabel;                  //開催期間
    [SerializeField]
    private List<UITexture> loginBonusItemTexture;
    [SerializeField]
    private List<GameObject> loginAddedIcon;
    [SerializeField]
    private List<UILabel> loginBonusCountLabel;             //獲得個数
    [SerializeField]
    private List<UILabel> loginBonusDayCountLabel;          //獲得日数
    [SerializeField]
    private GameObject nextSheetArrow;

    [SerializeField, Header("追加アイテム情報")]
    private GameObject appendBonusObject;                      //おまけログボ
    [SerializeField]
    private UILabel appendBonusDayCountLabel;               //●●日目になると
    [SerializeField]
    private UITexture  appendBonusGetItemTexture;           //ハイライト画像
    [SerializeField]
    private UILabel appendBonusGetItemCountLabel;           //×●個


    [SerializeField]
    private GameObject decideButton;                        //決定ボタン

    /// <summary>
    /// お知らせ終了時のアクション
    /// </summary>
    [HideInInspector]
    public System.Action<LoginBonusMain.LoginBonusType> callbackDecide;

    //--------------------
    //ログボ関連
    //--------------------
    private int dayCount;

    //現在表示しているシートの今までのログボ
    private LoginBonusReward loginBonus;                    //ボーナス一覧
    private LoginBonusSheetInfo loginSheetInfo;             //シート内容一覧

    //ロード完了カウント
    private int loadedCount = 0;
    /// <summary>
    /// loadedCount counts the current sheet's entries that are ready, and CreateLoginBonusSheet
    /// waits until it reaches currentSheet.Count; this one plays the same role on a clone, where
    /// ShowNextSheet reads it.
    /// </summary>
    private int loadedCount_next = 0;

    /// <summary>
    /// Called by LoginBonusMain. The fields must be set before the coroutine starts, because
    /// StartCoroutine runs CreateLoginBonusSheet up to its first yield at once, and that part reads
    /// all three.
    /// </summary>
    public void Boot(LoginBonusMain _main, LoginBonusReward bonus, LoginBonusSheetInfo sheetInfo)
    {
        loginBonusMain = _main;

        loginBonus = bonus;
        loginSheetInfo = sheetInfo;

        //ログボシートの作成
        StartCoroutine(CreateLoginBonusSheet());
    }

    /// <summary>
    /// Fills the visible sheet from loginSheetInfo.currentSheet, yields once per frame until
    /// loadedCount reaches the entry count, then starts the stamp animation.
    /// </summary>
    private IEnumerator CreateLoginBonusSheet()
    {
        if(!string.IsNullOrEmpty(loginSheetInfo.name))
        {
            loginBonusNameLabel.text = loginSheetInfo.name;
        }

        //次のシートの存在の有無
        if (loginSheetInfo.nextSheet1 == null || loginSheetInfo.nextSheet1.Count <= 0)
        {
            nextSheetArrow.SetActive(false);
        }

        //シートの作成
        foreach (GameObject stamp in loginAddedIcon)
        {
            stamp.SetActive(false);
        }

        // adjust counts the highlight entries seen so far, so entry i is drawn in slot i - adjust.
        // With entries normal, highlight, normal, the second normal entry (i = 2) lands in slot 1.
        int adjust = 0;
        for (int i = 0; i < loginSheetInfo.currentSheet.Count; i++)
        {
            if (loginSheetInfo.currentSheet[i].isHighlite == 1)
            {
                adjust++;
                // Highlights after the first have no icon to load, so they count as loaded here.
                if (adjust > 1)
                {
                    loadedCount++;
                }
                continue;
            }

            loginBonusCountLabel[i - adjust].text = string.Format(Localize.GetWord("login_bonus_item_count"), loginSheetInfo.currentSheet[i].count);
            loginBonusDayCountLabel[i - adjust].text = string.Format(Localize.GetWord("login_bonus_day_count"), loginSheetInfo.currentSheet[i].day);
            // Stamps of cleared days show at once; StartStampAnimation later switches on today's
            // stamp with a scale tween.
            loginAddedIcon[i - adjust].SetActive(loginSheetInfo.currentSheet[i].isClear);

            // Without an OmIconTextureAttach no load starts, and nothing adds to loadedCount for
            // this entry.
            OmIconTextureAttach textureAttach = loginBonusItemTexture[i -adjust].GetComponent<OmIconTextureAttach>();
            if (textureAttach != null)
            {
                // The slot is blanked before the request, so it shows no texture until the load
                // fills it.
                loginBonusItemTexture[i - adjust].mainTexture = null;
                IDictionary iconInfo = new Dictionary<string, object>();
                iconInfo.Add("item_type", loginSheetInfo.currentSheet[i].type);
                iconInfo.Add("item_id", loginSheetInfo.currentSheet[i].id);
                // Only item types 1 and 2 send the extra keys; gender comes from LoginBonusMain,
                // not from the entry.
                if (loginSheetInfo.currentSheet[i].type == 1 || loginSheetInfo.currentSheet[i].type == 2)
                {
                    iconInfo.Add("mng_id", loginSheetInfo.currentSheet[i].manageId);
                    iconInfo.Add("gender", loginBonusMain.gender);
                    iconInfo.Add("avatar_category", loginSheetInfo.currentSheet[i].equipmentType);
                    iconInfo.Add("rarity", loginSheetInfo.currentSheet[i].rarity);
                }

                // Each finished load raises loadedCount by one, and the wait at the end of this
                // coroutine depends on that.
                textureAttach.Load(iconInfo, () =>
                {
                    loadedCount++;
                });
            }
        }

        // Find returns the first highlight entry, which is the one the bonus panel shows. Its load
        // callback supplies the count that the loop skipped for it. With no highlight entry, the
        // panel's labels keep their previous text.
        LoginBonusSheetReward appendReward = loginSheetInfo.currentSheet.Find(x => x.isHighlite == 1);
        if (appendReward != null)
        {
            appendBonusDayCountLabel.text = string.Format(Localize.GetWord("login_bonus_append_info"), appendReward.day);
            appendBonusGetItemCountLabel.text = string.Format(Localize.GetWord("login_bonus_item_count"), appendReward.count);

            OmIconTextureAttach appendAttach = appendBonusGetItemTexture.GetComponent<OmIconTextureAttach>();
            if (appendAttach != null)
            {
                appendBonusGetItemTexture.mainTexture = null;
                IDictionary iconInfo = new Dictionary<string, object>();
                iconInfo.Add("item_type", appendReward.type);
                iconInfo.Add("item_id", appendReward.id);
                if (appendReward.type == 1 || appendReward.type == 2)
                {
                    iconInfo.Add("mng_id", appendReward.manageId);
                    iconInfo.Add("gender", loginBonusMain.gender);
                    iconInfo.Add("avatar_category", appendReward.equipmentType);
                    iconInfo.Add("rarity", appendReward.rarity);
                }

                appendAttach.Load(iconInfo, () =>
                {
                    loadedCount++;
                });
            }
        }

        // GetDateString switches the get-info label on as a side effect.
        loginBonusPeriodLabel.text = GetDateString(loginSheetInfo.startTime) + "～" + GetDateString(loginSheetInfo.endTime);
        loginDayCountLabel.text = loginBonus.day.ToString();

        // This must come after the GetDateString calls above, which switch the label on. It stays
        // hidden until StartStampAnimation shows it.
        loginBonusGetInfoLabel.gameObject.SetActive(false);
        // The reward's type is cast to OmGlobalValues.ParamType to look up the item name. A null
        // or empty name becomes an empty string, so the format still works.
        string itemName = OmGlobalValues.GetInstance().GetParamNameById((OmGlobalValues.ParamType)loginBonus.type, loginBonus.id.ToString());
        if(string.IsNullOrEmpty(itemName))
        {
            itemName = string.Empty;
        }
        
        loginBonusGetInfoLabel.text = string.Format(Localize.GetWord("login_bonus_get_info"), itemName, loginBonus.count);
        // Zero-based slot of today's stamp. With 7 slots, day 10 gives 10 % 7 = 3, which is slot
        // 2; day 14 gives a remainder of 0, which is the last slot, 6. This local hides the field
        // of the same name.
        int dayCount = loginBonus.day % loginAddedIcon.Count != 0 ? loginBonus.day % loginAddedIcon.Count - 1 : loginAddedIcon.Count-1;
        
        // Each entry must add one to loadedCount: through a load callback for normal entries and
        // the first highlight, or through the direct increment for later highlights. With 4 normal
        // entries and 1 highlight, four slot loads plus the panel load end the wait.
        while (loadedCount < loginSheetInfo.currentSheet.Count)
        {
            yield return null;
        }

        StartCoroutine(StartStampAnimation(dayCount));
    }

    /// <summary>
    /// Builds a localized date from DateTime.Parse(_date), which throws on null or unreadable
    /// input. Month, day, hour and minute are padded to two digits with {0:00}: month 3 gives "03",
    /// and 9:05 gives "09:05". The weekday word comes from the key day_of_week_ plus the DayOfWeek
    /// name, such as day_of_week_Monday.
    /// </summary>
    public string GetDateString(string _date)
    {
        string dateString = string.Empty;
        // This side effect is why CreateLoginBonusSheet hides the label again after the period
        // text is built.
        loginBonusGetInfoLabel.gameObject.SetActive(true);
        //日にち表示
        //1桁の日付でも0を付けて表示
        System.DateTime date = System.DateTime.Parse(_date);
        dateString += string.Format(Localize.GetWord("date_time_month"), string.Format("{0:00}", date.Month));
        dateString += string.Format(Localize.GetWord("date_time_day"), string.Format("{0:00}", date.Day));
        dateString += Torteza.Localize.GetWord("day_of_week_" + date.DayOfWeek.ToString());
        dateString += string.Format("{0:00}", date.Hour) + ":";
        dateString += string.Format("{0:00}", date.Minute);
        return dateString;
    }

    /// <summary>
    /// スタンプのアニメーション
    /// </summary>
    /// <param name="dayCount"></param>
    /// <returns></returns>
    private IEnumerator StartStampAnimation(int dayCount)
    {
        // After a half-second pause, the get-info label appears. Today's stamp, whose slot index
        // is dayCount, is set to scale from five times its size down to normal over half a second
        // as it is switched on.
        yield return new WaitForSeconds(0.5f);
        loginBonusGetInfoLabel.gameObject.SetActive(true);
        TweenScale tweenScale = loginAddedIcon[dayCount].AddComponent<TweenScale>();
        tweenScale.from = new Vector3(5, 5, 1);
        tweenScale.to = Vector3.one;
        tweenScale.duration = 0.5f;
        loginAddedIcon[dayCount].SetActive(true);
    }

    /// <summary>
    /// Runs on the clone made by ShowNextSheet to draw the following sheet. All stamps are off,
    /// slots are filled with the same highlight offset as in CreateLoginBonusSheet, and loads add
    /// to loadedCount_next. isAfterSheet decides whether the next-sheet arrow shows.
    /// </summary>
    public void NextSheetMaking(int loginDayCount, List<LoginBonusSheetReward> nextSheet,bool isAfterSheet)
    {
        //シートの作成
        foreach (GameObject stamp in loginAddedIcon)
        {
            stamp.SetActive(false);
        }

        if(!string.IsNullOrEmpty(loginSheetInfo.name))
        {
            loginBonusNameLabel.text = loginSheetInfo.name;
        }

        int hilighteCount = 0;
        for (int i = 0; i < nextSheet.Count; i++)
        {
            if (nextSheet[i].isHighlite == 1)
            {
                hilighteCount++;
                // Highlights after the first have no icon to load, so they count as loaded here.
                if (hilighteCount > 1)
                {
                    loadedCount_next++;
                }
                continue;
            }
            loginBonusCountLabel[i - hilighteCount].text = string.Format(Localize.GetWord("login_bonus_item_count"), nextSheet[i].count);
            loginBonusDayCountLabel[i - hilighteCount].text = string.Format(Localize.GetWord("login_bonus_day_count"), nextSheet[i].day);
            loginAddedIcon[i - hilighteCount].SetActive(false);

            OmIconTextureAttach textureAttach = loginBonusItemTexture[i - hilighteCount].GetComponent<OmIconTextureAttach>();
            if (textureAttach != null)
            {
                loginBonusItemTexture[i - hilighteCount].mainTexture = null;
                IDictionary iconInfo = new Dictionary<string, object>();
                iconInfo.Add("item_type", nextSheet[i].type);
                iconInfo.Add("item_id", nextSheet[i].id);
                if (nextSheet[i].type == 1 || nextSheet[i].type == 2)
                {
                    iconInfo.Add("mng_id", nextSheet[i].manageId);
                    iconInfo.Add("gender", loginBonusMain.gender);
                    iconInfo.Add("avatar_category", nextSheet[i].equipmentType);
                    iconInfo.Add("rarity", nextSheet[i].rarity);
                }

                textureAttach.Load(iconInfo, () =>
                {
                    loadedCount_next++;
                });
            }
        }

        LoginBonusSheetReward appendReward = nextSheet.Find(x => x.isHighlite == 1);
        if (appendReward != null)
        {
            OmIconTextureAttach appendAttach = appendBonusGetItemTexture.GetComponent<OmIconTextureAttach>();
            if (appendAttach != null)
            {
                appendBonusGetItemTexture.mainTexture = null;
                IDictionary iconInfo = new Dictionary<string, object>();
                iconInfo.Add("item_type", appendReward.type);
                iconInfo.Add("item_id", appendReward.id);
                if (appendReward.type == 1 || appendReward.type == 2)
                {
                    iconInfo.Add("mng_id", appendReward.manageId);
                    iconInfo.Add("gender", loginBonusMain.gender);
                    iconInfo.Add("avatar_category", appendReward.equipmentType);
                    iconInfo.Add("rarity", appendReward.rarity);
                }

                appendAttach.Load(iconInfo, () =>
                {
                    loadedCount_next++;
                });
            }
            appendBonusDayCountLabel.text = string.Format(Localize.GetWord("login_bonus_append_info"), appendReward.day);
            appendBonusGetItemCountLabel.text = string.Format(Localize.GetWord("login_bonus_item_count"), appendReward.count);
        }

        // The caller passes whether nextSheet2 has entries, so the arrow shows only when yet
        // another sheet follows.
        nextSheetArrow.SetActive(isAfterSheet);
        loginDayCountLabel.text = loginDayCount.ToString();

        loginBonusGetInfoLabel.gameObject.SetActive(false);
        // The clone shows no decide button while it slides in.
        decideButton.gameObject.SetActive(false);
    }

    /// <summary>
    /// 次のシートを表示する
    /// </summary>
    /// <returns></returns>
    private IEnumerator ShowNextSheet()
    {
        //決定ボタンを非アクティブにする
        decideButton.SetActive(false);

        // Hiding the button first keeps it from being pressed again during the transition. The
        // clone is a full copy of this sheet, placed under the same parent at x = 700 with this
        // sheet's y and z.
        GameObject nextSheet = Object.Instantiate(this.gameObject);
        nextSheet.transform.parent = this.gameObject.transform.parent;
        nextSheet.transform.localScale = Vector3.one;
        nextSheet.transform.localPosition = new Vector3(700, this.transform.localPosition.y, this.transform.localPosition.z);

        EventLoginBonus eventSheet = nextSheet.GetComponent<EventLoginBonus>();
        if (eventSheet != null)
        {
            // Private fields are not copied by Instantiate, so the copy is given them here.
            eventSheet.loginBonusMain = loginBonusMain;
            eventSheet.loginSheetInfo = loginSheetInfo;
            // The clone gets today's day count, the first following sheet, and whether a second
            // following sheet has entries.
            eventSheet.NextSheetMaking(loginBonus.day, loginSheetInfo.nextSheet1, loginSheetInfo.nextSheet2.Count > 0);
        }

        // Waits until the clone has counted every entry of nextSheet1 as loaded; if the clone has
        // no EventLoginBonus, the wait is skipped.
        while (eventSheet != null && eventSheet.loadedCount_next < loginSheetInfo.nextSheet1.Count)
        {
            yield return null;
        }

        // Both sheets slide together over 1.5 seconds: this one moves from its position to x =
        // -700, and the clone moves from x = 700 to the parent's origin.
        TweenPosition nowSheetTween = this.gameObject.AddComponent<TweenPosition>();
        nowSheetTween.from = this.transform.localPosition;
        nowSheetTween.to = new Vector3(-700, this.transform.localPosition.y, this.transform.localPosition.z);
        nowSheetTween.duration = 1.5f;

        TweenPosition nextSheetTween = nextSheet.AddComponent<TweenPosition>();
        nextSheetTween.from = new Vector3(700, this.transform.localPosition.y, this.transform.localPosition.z);
        nextSheetTween.to = Vector3.zero;
        nextSheetTween.duration = 1.5f;
        
        // Three seconds is twice the slide time. Only after it is the clone destroyed and the next
        // type passed on.
        yield return new WaitForSeconds(3);

        Destroy(nextSheet);
        if(callbackDecide != null)
        {
            callbackDecide(loginBonusMain.GetNextLoginBonusType(LoginBonusMain.LoginBonusType.Event));
        }
    }

    /// <summary>
    /// 決定ボタンの押下
    /// </summary>
    public void OnDecideButton()
    {
        // A remainder of zero means today filled the sheet's last slot, for example day 7 or 14
        // with 7 slots. Only then, and only if a following sheet exists, is the transition shown;
        // every other case calls back at once.
        if (loginBonus.day % loginAddedIcon.Count == 0)
        {
            //次のシートが存在するかどうか
            if (loginSheetInfo.nextSheet1 != null && loginSheetInfo.nextSheet1.Count > 0)
            {
                StartCoroutine(ShowNextSheet());
            }
            else
            {
                if (callbackDecide != null)
                {
                    callbackDecide(loginBonusMain.GetNextLoginBonusType(LoginBonusMain.LoginBonusType.Event));
                }
            }
        }
        else
        {
            if (callbackDecide != null)
            {
                callbackDecide(loginBonusMain.GetNextLoginBonusType(LoginBonusMain.LoginBonusType.Event));
            }
        }
    }
}
