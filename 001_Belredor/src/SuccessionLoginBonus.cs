/*
 * Shows a consecutive-login stamp sheet, animates today's stamp, and on the decide press either
 * reports the next bonus type or first slides in the following sheet. Boot starts
 * CreateLoginBonusSheet, which fills one slot per non-append entry and the separate append panel,
 * starts every icon load, and waits until loadedCount equals the entry count before the stamp
 * animation. OnDecideButton starts ShowNextSheet only when the day fills the last slot and
 * nextSheet1 has entries. That coroutine fills a copy of this object through NextSheetMaking,
 * waits on the copy's loadedCount_next, slides both sheets, then calls callbackDecide.
 */
using Torteza;

using System.Collections;
using System.Collections.Generic;
using System.Linq;

using UnityEngine;
using System;

// 連続ログインボーナス
public class SuccessionLoginBonus : MonoBehaviour
{
    /// <summary>
    /// Used to pass gender into icon loads and to ask GetNextLoginBonusType which type comes next.
    /// ShowNextSheet also assigns it to the clone.
    /// </summary>
    private LoginBonusMain loginBonusMain;

    // ログボシート
    [Header("ログボシート"), SerializeField]
	private UILabel successionCountLabel;
    [SerializeField]
    private UILabel loginBonusGetInfoLabel;
    /// <summary>
    /// The four slot lists are indexed by position among non-append entries, so each needs at least
    /// that many elements. loginAddedIcon.Count also serves as the number of days on one sheet in
    /// the stamp arithmetic.
    /// </summary>
    [SerializeField]
    private List<UITexture> loginBonusItemTexture;
    [SerializeField]
    private List<GameObject> loginAddedIcon;
    [SerializeField]
    private List<UILabel> loginBonusCountLabel;
    [SerializeField]
    private List<UILabel> loginBonusDayCountLabel;
    [SerializeField]
    private GameObject nextSheetArrow;
    
    // 追加アイテム情報
    [Header("追加アイテム情報"), SerializeField]
    private GameObject appendBonusObject;
    [SerializeField]
    private UILabel appendBonusDayCountLabel;
    [SerializeField]
    private UITexture appendBonusGetItemTexture;
    [SerializeField]
    private UILabel appendBonusGetItemCountLabel;

    [SerializeField]
    private GameObject decideButton;
	/// <summary>
	/// Receives the type returned by GetNextLoginBonusType with Succession as the current type.
	/// </summary>
	[HideInInspector]
	public Action<LoginBonusMain.LoginBonusType> callbackDecide;

    /// <summary>
    /// Zero-based slot of today's stamp.
    /// </summary>
    private int dayCount;                           // ログボ取得日
    private LoginBonusReward loginBonus;            // ログボ情報
    private LoginBonusSheetInfo loginSheetInfo;     // 現在,次のシート情報

    /// <summary>
    /// Completed icon loads for the current sheet. CreateLoginBonusSheet polls it until it reaches
    /// currentSheet.Count.
    /// </summary>
    private int loadedCount = 0;                    // ローカルロード完了カウント
    /// <summary>
    /// Same counter for a copy filled by NextSheetMaking. The original object reads the copy's
    /// value in ShowNextSheet.
    /// </summary>
    private int loadedCount_next = 0;               // ローカルロード完了カウント(次)

    /// <summary>
    /// ボード情報設定
    /// </summary>
	public void Boot(LoginBonusMain _main, LoginBonusReward bonus, LoginBonusSheetInfo sheetInfo)
	{
        // メイン
        loginBonusMain = _main;
        // ログボ情報
        loginBonus = bonus;
        // ログボのシート情報
        loginSheetInfo = sheetInfo;

        // A coroutine, because the stamp animation must wait for asynchronous icon loads.
        StartCoroutine(CreateLoginBonusSheet());
	}

    /// <summary>
    /// ログインシートを作る
    /// </summary>
    /// <returns></returns>
    private IEnumerator CreateLoginBonusSheet()
    {
        // 次のシートがあるかチェック
        if (loginSheetInfo.nextSheet1 == null || loginSheetInfo.nextSheet1.Count <= 0)
        {
            // The arrow is only ever hidden here, so when a next sheet exists it keeps the state
            // it has in the prefab.
            nextSheetArrow.SetActive(false);
        }

        // ログボシートを作る
        foreach (GameObject stamp in loginAddedIcon)
        {
            // Every stamp starts hidden; the loop then shows those whose entry has isClear set.
            stamp.SetActive(false);
        }

        // adjust counts the append entries seen so far, so i - adjust is the slot index. For
        // entries normal, append, normal, the slots used are 0 and 1.
        int adjust = 0;
        for (int i = 0; i < loginSheetInfo.currentSheet.Count; i++)
		{
            // 追加報酬(月末報酬)評価
            if (loginSheetInfo.currentSheet[i].isHighlite == (int)LoginBonusMain.SheetType.Append)
			{
                adjust++;
                // Append rewards after the first have no icon to load, so they count as loaded here.
                if (adjust > 1)
                {
                    loadedCount++;
                }
                continue;
			}

            // カウント
            loginBonusCountLabel[(i - adjust)].text = string.Format(Torteza.Localize.GetWord("login_bonus_item_count"), loginSheetInfo.currentSheet[i].count);
            loginBonusDayCountLabel[(i - adjust)].text = string.Format(Torteza.Localize.GetWord("login_bonus_day_count"), loginSheetInfo.currentSheet[i].day);
            
            // スタンプ
            loginAddedIcon[(i - adjust)].SetActive(loginSheetInfo.currentSheet[i].isClear);
            
            // アイテム画像読込
            OmIconTextureAttach textureAttach = loginBonusItemTexture[(i - adjust)].GetComponent<OmIconTextureAttach>();
            if (textureAttach != null)
            {
                // Clearing the texture first means the slot shows no earlier icon while the new
                // one loads.
                loginBonusItemTexture[(i - adjust)].mainTexture = null;
                IDictionary iconInfo = new Dictionary<string, object>();
                iconInfo.Add("item_type", loginSheetInfo.currentSheet[i].type);
                iconInfo.Add("item_id", loginSheetInfo.currentSheet[i].id);
                // Equipment and avatar body icons need extra keys. The gender comes from
                // LoginBonusMain here.
                if (loginSheetInfo.currentSheet[i].type == (int)OmGlobalValues.ParamType.Equipment
                    || loginSheetInfo.currentSheet[i].type == (int)OmGlobalValues.ParamType.AvatarBody)
                {
                    // レア度、性別、カテゴリ追加
                    iconInfo.Add("mng_id", loginSheetInfo.currentSheet[i].manageId);
                    iconInfo.Add("gender", loginBonusMain.gender);
                    iconInfo.Add("avatar_category", loginSheetInfo.currentSheet[i].equipmentType);
                    iconInfo.Add("rarity", loginSheetInfo.currentSheet[i].rarity);
                }
                
                // デリゲート設定
                textureAttach.Load(iconInfo, () =>
                {
                    // ロードカウントプラス
                    loadedCount += 1;
                });
            }
		}

        // 追加アイテム評価
        LoginBonusSheetReward appendReward = loginSheetInfo.currentSheet.Find(x => x.isHighlite == (int)LoginBonusMain.SheetType.Append);
        // The first append entry fills the separate append panel, and its load callback supplies
        // the completion that its skipped slot did not. With seven normal entries and one append
        // entry, seven slot callbacks plus this one bring loadedCount to 8, which matches the list
        // length.
        if (appendReward != null)
        {
            // 月末補助報酬の日付
            appendBonusDayCountLabel.text = string.Format(Torteza.Localize.GetWord("login_bonus_append_info"), appendReward.day);
            appendBonusGetItemCountLabel.text = string.Format(Torteza.Localize.GetWord("login_bonus_item_count"), appendReward.count);

            OmIconTextureAttach appendAttach = appendBonusGetItemTexture.GetComponent<OmIconTextureAttach>();
            if (appendAttach != null)
            {
                appendBonusGetItemTexture.mainTexture = null;
                IDictionary iconInfo = new Dictionary<string, object>();
                iconInfo.Add("item_type", appendReward.type);
                iconInfo.Add("item_id", appendReward.id);
                if (appendReward.type == (int)OmGlobalValues.ParamType.Equipment
                    || appendReward.type == (int)OmGlobalValues.ParamType.AvatarBody)
                {
                    // レア度、性別、カテゴリ追加
                    iconInfo.Add("mng_id", appendReward.manageId);
                    iconInfo.Add("gender", loginBonusMain.gender);
                    iconInfo.Add("avatar_category", appendReward.equipmentType);
                    iconInfo.Add("rarity", appendReward.rarity);
                }
                appendAttach.Load(iconInfo, () =>
                {
                    // ロードカウントプラス
                    loadedCount += 1;
                });
            }
        }

        // 現在の経過日数
        successionCountLabel.text = loginBonus.day.ToString();

        // アイテム名
        loginBonusGetInfoLabel.gameObject.SetActive(false);
        // The name comes from the received bonus, not from a sheet entry. The label stays hidden
        // until StartStampAnimation shows it.
        string itemName = OmGlobalValues.GetInstance().GetParamNameById((OmGlobalValues.ParamType)loginBonus.type, loginBonus.id.ToString());
        if (string.IsNullOrEmpty(itemName))
        {
            itemName = string.Empty;
        }
        // 獲得アイテム名
        loginBonusGetInfoLabel.text = string.Format(Torteza.Localize.GetWord("login_bonus_get_info"), itemName, loginBonus.count);

        // スタンプの位置
        dayCount = ((loginBonus.day % loginAddedIcon.Count) != 0) ? (loginBonus.day % loginAddedIcon.Count) - 1 : loginAddedIcon.Count - 1;

        // dayCount maps the day onto a slot. With seven stamps, day 9 gives 9 % 7 - 1 = 1, and day
        // 14 gives remainder 0, which selects the last slot, 6. The loop then yields one frame at
        // a time until every load completion has been counted.
        while (loadedCount < loginSheetInfo.currentSheet.Count)
        {
            yield return null;
        }

        // The stamp animation starts only after all sheet icons have loaded.
        StartCoroutine(StartStampAnimation(dayCount));
    }

    /// <summary>
    /// スタンプアニメーション
    /// </summary>
    /// <param name="dayCount">スタンプ位置</param>
    /// <returns></returns>
    private IEnumerator StartStampAnimation(int dayCount)
    {
        // A half-second pause before the info label appears and the stamp animates.
        yield return new WaitForSeconds(0.5f);
        loginBonusGetInfoLabel.gameObject.SetActive(true);
        // teween
        TweenScale tweenScale = loginAddedIcon[dayCount].AddComponent<TweenScale>();
        tweenScale.from = new Vector3(5.0f, 5.0f, 1.0f);
        tweenScale.to = Vector3.one;
        tweenScale.duration = 0.5f;
        loginAddedIcon[dayCount].SetActive(true);
    }
    
    /// <summary>
    /// スライド用シート作成
    /// </summary>
    /// <param name="isAfterSheet">次のシートの有無</param>
    public void NextSheetMaking(int loginDayCount, List<LoginBonusSheetReward> nextSheet, bool isAfterSheet)
    {
        // Runs on the copy made in ShowNextSheet. Every stamp stays hidden on this sheet, even for
        // entries flagged isClear.
        foreach (GameObject stamp in loginAddedIcon)
        {
            stamp.SetActive(false);
        }

        // Uses the same slot mapping and load counting as CreateLoginBonusSheet, but completions
        // go to loadedCount_next.
        int adjust = 0;
        for (int i = 0; i < nextSheet.Count; i++)
        {
            // 追加報酬(月末報酬)評価
            if (nextSheet[i].isHighlite == (int)LoginBonusMain.SheetType.Append)
			{
                adjust++;
                // Append rewards after the first have no icon to load, so they count as loaded here.
                if (adjust > 1)
                {
                    loadedCount_next++;
                }
                continue;
			}

            loginBonusCountLabel[(i - adjust)].text = string.Format(Torteza.Localize.GetWord("login_bonus_item_count"), nextSheet[i].count);
            loginBonusDayCountLabel[(i - adjust)].text = string.Format(Torteza.Localize.GetWord("login_bonus_day_count"), nextSheet[i].day);
            loginAddedIcon[(i - adjust)].SetActive(false);

            // 画像読込
            OmIconTextureAttach textureAttach = loginBonusItemTexture[(i - adjust)].GetComponent<OmIconTextureAttach>();
            if (textureAttach != null)
            {
                loginBonusItemTexture[(i - adjust)].mainTexture = null;
                IDictionary iconInfo = new Dictionary<string, object>();
                iconInfo.Add("item_type", nextSheet[i].type);
                iconInfo.Add("item_id", nextSheet[i].id);
                if (nextSheet[i].type == (int)OmGlobalValues.ParamType.Equipment
                    || nextSheet[i].type == (int)OmGlobalValues.ParamType.AvatarBody)
                {
                    // レア度、性別、カテゴリ追加
                    iconInfo.Add("mng_id", nextSheet[i].manageId);
                    iconInfo.Add("gender", loginBonusMain.gender);
                    iconInfo.Add("avatar_category", nextSheet[i].equipmentType);
                    iconInfo.Add("rarity", nextSheet[i].rarity);
                }

                // デリゲート設定
                textureAttach.Load(iconInfo, () =>
                {
                    // ロードカウントプラス
                    loadedCount_next += 1;
                });
            }
        }

        // 追加報酬(月末報酬)
        LoginBonusSheetReward appendReward = nextSheet.Find(x => x.isHighlite == (int)LoginBonusMain.SheetType.Append);
        // Only the first append entry refreshes the append panel, and its load callback adds its
        // one completion.
        if (appendReward != null)
        {
            OmIconTextureAttach appendAttach = appendBonusGetItemTexture.GetComponent<OmIconTextureAttach>();
            if (appendAttach != null)
            {
                appendBonusGetItemTexture.mainTexture = null;
                IDictionary iconInfo = new Dictionary<string, object>();
                iconInfo.Add("item_type", appendReward.type);
                iconInfo.Add("item_id", appendReward.id);
                if (appendReward.type == (int)OmGlobalValues.ParamType.Equipment
                    || appendReward.type == (int)OmGlobalValues.ParamType.AvatarBody)
                {
                    // レア度、性別、カテゴリ追加
                    iconInfo.Add("mng_id", appendReward.manageId);
                    iconInfo.Add("gender", loginBonusMain.gender);
                    iconInfo.Add("avatar_category", appendReward.equipmentType);
                    iconInfo.Add("rarity", appendReward.rarity);
                }

                // デリゲート設定
                appendAttach.Load(iconInfo, () =>
                {
                    // ロードカウントプラス
                    loadedCount_next += 1;
                });
            }

            // 月末補助報酬の日付
            appendBonusDayCountLabel.text = string.Format(Torteza.Localize.GetWord("login_bonus_append_info"), appendReward.day);
            appendBonusGetItemCountLabel.text = string.Format(Torteza.Localize.GetWord("login_bonus_item_count"), appendReward.count);
        }

        // 矢印
        nextSheetArrow.SetActive(isAfterSheet);

        // 現在の経過日数
        successionCountLabel.text = loginDayCount.ToString();

        // アイテム名
        loginBonusGetInfoLabel.gameObject.SetActive(false);

        // 決定ボタンを消す
        decideButton.SetActive(false);
    }

    /// <summary>
    /// 次のログボシートに移動
    /// </summary>
    /// <returns></returns>
    private IEnumerator ShowNextSheet()
    {
        // Hiding the button first keeps it from starting the transition again while this coroutine
        // runs.
        decideButton.SetActive(false);

        // 次のシート作成
        GameObject nextSheet = Instantiate(gameObject);
        // The copy goes under the same parent, 700 units to the right at the same height and
        // depth.
        nextSheet.transform.parent = gameObject.transform.parent;
        nextSheet.transform.localScale = Vector3.one;
        nextSheet.transform.localPosition = new Vector3(700, transform.localPosition.y, transform.localPosition.z);

        SuccessionLoginBonus succession = nextSheet.GetComponent<SuccessionLoginBonus>();
        if (succession != null)
        {
            // 次のシートの生成
            // Private fields are not copied by Instantiate, so the copy is given them here.
            succession.loginBonusMain = loginBonusMain;
            // The copy receives the day, the first next sheet, and whether the second next sheet
            // has any entries.
            succession.NextSheetMaking(loginBonus.day, loginSheetInfo.nextSheet1, loginSheetInfo.nextSheet2.Count > 0);
        }

        // Waits frame by frame until the copy has counted one completion per entry of nextSheet1.
        while (succession != null && succession.loadedCount_next < loginSheetInfo.nextSheet1.Count)
        {
            yield return null;
        }

        // 現在シートスライド
        TweenPosition nowSheetTween = gameObject.AddComponent<TweenPosition>();
        // Both sheets move left over 1.5 seconds: this one from its position to x = -700, and the
        // copy from x = 700 to the origin.
        nowSheetTween.from = transform.localPosition;
        nowSheetTween.to = new Vector3(-700, transform.localPosition.y, transform.localPosition.z);
        nowSheetTween.duration = 1.5f;

        // 次のシートにスライド
        TweenPosition nextSheetTween = nextSheet.AddComponent<TweenPosition>();
        nextSheetTween.from = new Vector3(700, transform.localPosition.y, transform.localPosition.z);
        nextSheetTween.to = Vector3.zero;
        nextSheetTween.duration = 1.5f;
        
        // 時間経過後シート破棄 総当り
        yield return new WaitForSeconds(3);
        // The 3-second wait outlasts both 1.5-second slides before the copy is destroyed and the
        // callback fires.
        Destroy(nextSheet);

		// ボーナスの終了
		if (callbackDecide != null)
		{
			callbackDecide(loginBonusMain.GetNextLoginBonusType(LoginBonusMain.LoginBonusType.Succession));
		}
    }

    /// <summary>
    /// ログボ終了
    /// </summary>
    public void OnDecideButton()
    {
        // A day that is a multiple of the stamp count fills the last slot. With seven stamps, day
        // 14 leads to the sheet transition when a next sheet exists, while day 15 ends at once.
        if (((loginBonus.day % loginAddedIcon.Count) == 0))
        {
            // 次のシートがある場合はシート遷移
            if (loginSheetInfo.nextSheet1 != null && loginSheetInfo.nextSheet1.Count > 0)
            {
                StartCoroutine(ShowNextSheet());
            }
            // 次のシートがない場合はログボ終了
            else
            {
                if (callbackDecide != null)
                {
                    callbackDecide(loginBonusMain.GetNextLoginBonusType(LoginBonusMain.LoginBonusType.Succession));
                }
            }
        }
        // スタンプで終わってないときは終了
        else
        {
            if (callbackDecide != null)
            {
                callbackDecide(loginBonusMain.GetNextLoginBonusType(LoginBonusMain.LoginBonusType.Succession));
            }
        }
    }
}
