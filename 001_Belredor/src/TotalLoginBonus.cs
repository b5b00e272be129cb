/*
 * Shows a cumulative-login stamp sheet with optional hidden random rewards, animates today's
 * stamp, and on the decide press either reports the next bonus type or slides in the following
 * sheet. CreateLoginBonusSheet removes the first append entry, sorts the rest by day, fills and
 * loads each slot, and waits for loadedCount before StartStampAnimation. When today's entry is a
 * random item, StartStampAnimation first runs a reveal that swaps the "????" count and icon for
 * the received reward. OnDecideButton and ShowNextSheet follow the same path as the consecutive
 * sheet, filling a copy through NextSheetMaking and waiting on its loadedCount_next.
 */
using Torteza;

using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

using UnityEngine;

// 累計ログインボーナス
public class TotalLoginBonus : MonoBehaviour
{
    private const string LOGIN_BONUS_RANDOM = "Atlas/Popup/Thumbnail_Item/thumbnail_Question";

    /// <summary>
    /// Supplies gender for icon loads and the GetNextLoginBonusType lookup for the callback.
    /// ShowNextSheet assigns it to the copy.
    /// </summary>
    private LoginBonusMain loginBonusMain;

    // ログボシート
    [SerializeField]
    private UILabel loginDayCountLabel;
    [SerializeField]
    private UILabel loginBonusGetInfoLabel;
    /// <summary>
    /// Slot lists are indexed by position among non-append entries. loginAddedIcon.Count is also
    /// the number of days per sheet.
    /// </summary>
    [SerializeField]
    private List<UITexture> loginBonusItemTexture;
    [SerializeField]
    private List<GameObject> loginAddedIcon;
    [SerializeField]
    private List<UILabel> loginBonusCountLabel;
    [SerializeField]
    private List<UILabel> loginBonusDayCountLabel; // 日付ラベル
    /// <summary>
    /// One flash texture per slot. RandomLoginBonusAnimation indexes it by today's stamp slot.
    /// </summary>
    [SerializeField]
    private List<UITexture> loginRandomFlash;
    [SerializeField]
    private GameObject nextSheetArrow;

    [SerializeField]
    private GameObject decideButton;
	[HideInInspector]
	public Action<LoginBonusMain.LoginBonusType> callbackDecide;

    private int dayCount; // ログボ取得日
    private LoginBonusReward loginBonus; // ログボ情報
    private LoginBonusSheetInfo loginSheetInfo; // 現在,次のシート情報

    /// <summary>
    /// Completed icon loads for the current sheet. CreateLoginBonusSheet waits until it equals the
    /// length of the reduced currentSheet.
    /// </summary>
    private int loadedCount = 0; // ローカルロード完了カウント
    /// <summary>
    /// Completion count on a copy filled by NextSheetMaking, read by ShowNextSheet on the original
    /// object.
    /// </summary>
    private int loadedCount_next = 0; // ローカルロード完了カウント(次)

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

        // A coroutine, so the stamp animation can wait for asynchronous icon loads.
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
            // Only hidden here; otherwise the arrow keeps its prefab state.
            nextSheetArrow.SetActive(false);
        }

        // ログボシートを作る
        foreach (GameObject stamp in loginAddedIcon)
        {
            stamp.SetActive(false);
        }

        // 追加報酬(月末報酬)抜いて
        LoginBonusSheetReward highlightReward = loginSheetInfo.currentSheet.Find(x => x.isHighlite == (int)LoginBonusMain.SheetType.Append);
        // The first append entry is removed from currentSheet itself, so it gets no slot, no load
        // and no share of the count the loader waits for.
        if (highlightReward != null)
        {
            loginSheetInfo.currentSheet.Remove(highlightReward);
        }

        // 昇順に並び替える
        loginSheetInfo.currentSheet = loginSheetInfo.currentSheet.OrderBy(x => x.day).ToList();

        // After sorting by day, entries fill slots in day order. Any further append entries are
        // skipped, counted as loaded at once, and shift later slots down by one.
        int adjust = 0;
        for (int i = 0; i < loginSheetInfo.currentSheet.Count; i++)
        {
            // 追加報酬(月末報酬)除外
            if (loginSheetInfo.currentSheet[i].isHighlite == (int)LoginBonusMain.SheetType.Append)
            {
                adjust++;
                loadedCount += 1;
                continue;
            }

            // カウント
            if (loginSheetInfo.currentSheet[i].type == OmIconImageManager.TYPE_RANDOM_ITEM)
            {
                // ?
                loginBonusCountLabel[(i - adjust)].text = string.Format(Torteza.Localize.GetWord("login_bonus_item_count"), "????");
            }
            else
            {
                // Random-item entries get the "????" placeholder in the branch above; every other
                // entry shows its real count.
                loginBonusCountLabel[(i - adjust)].text = string.Format(Torteza.Localize.GetWord("login_bonus_item_count"), loginSheetInfo.currentSheet[i].count);
            }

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

            // The day and stamp are set after the load starts; the stamp shows only for entries
            // with isClear.
            loginBonusDayCountLabel[(i - adjust)].text = string.Format(Torteza.Localize.GetWord("login_bonus_day_count"), loginSheetInfo.currentSheet[i].day);
            loginAddedIcon[(i - adjust)].SetActive(loginSheetInfo.currentSheet[i].isClear);
        }

        // 現在の経過日数
        loginDayCountLabel.text = loginBonus.day.ToString();

        // スタンプの位置
        dayCount = ((loginBonus.day % loginAddedIcon.Count) != 0) ? (loginBonus.day % loginAddedIcon.Count) - 1 : loginAddedIcon.Count - 1;

        // dayCount is a zero-based slot. With ten stamps, day 23 gives 23 % 10 - 1 = 2, and day 30
        // gives remainder 0, so slot 9. The info label stays hidden until the animation.
        loginBonusGetInfoLabel.gameObject.SetActive(false);

        // アイテム名
        if (loginSheetInfo.currentSheet[dayCount].type != OmIconImageManager.TYPE_RANDOM_ITEM)
        {
            // For a random item, the name is filled in only after the reveal. In both cases it
            // comes from the received bonus, not from the sheet entry.
            string itemName = OmGlobalValues.GetInstance().GetParamNameById((OmGlobalValues.ParamType)loginBonus.type, loginBonus.id.ToString());
            if (string.IsNullOrEmpty(itemName))
            {
                itemName = string.Empty;
            }
            // 獲得アイテム名
            loginBonusGetInfoLabel.text = string.Format(Torteza.Localize.GetWord("login_bonus_get_info"), itemName, loginBonus.count);
        }

        // Waits for one completion per remaining entry. With ten entries of which one append was
        // removed, that is nine.
        while (loadedCount < loginSheetInfo.currentSheet.Count)
        {
            yield return null;
        }

        StartCoroutine(StartStampAnimation(dayCount));
    }

    /// <summary>
    /// スタンプアニメーション
    /// </summary>
    /// <param name="dayCount">スタンプ位置</param>
    /// <returns></returns>
    private IEnumerator StartStampAnimation(int dayCount)
    {
        yield return new WaitForSeconds(0.5f);

        // ラスト ランダムボーナス対応
        if (loginSheetInfo.currentSheet[dayCount].type == OmIconImageManager.TYPE_RANDOM_ITEM)
        {
            // Yielding the reveal holds back the stamp tween until it ends, about four seconds
            // after the loads complete: 0.5 + 1 + 1 + 1.5.
            yield return StartCoroutine(RandomLoginBonusAnimation(dayCount));
        }
        else
        {
            // A normal item shows its prepared info label straight away.
            loginBonusGetInfoLabel.gameObject.SetActive(true);
        }

        // teween
        TweenScale tweenScale = loginAddedIcon[dayCount].AddComponent<TweenScale>();
        tweenScale.from = new Vector3(5.0f, 5.0f, 1.0f);
        tweenScale.to = Vector3.one;
        tweenScale.duration = 0.5f;
        loginAddedIcon[dayCount].SetActive(true);
    }

    /// <summary>
    /// 累計ログボの ? 演出
    /// </summary>
    private IEnumerator RandomLoginBonusAnimation(int dayCount)
    {
        yield return new WaitForSeconds(1.0f);

        // After one second, the flash over the slot appears and grows from zero to five times its
        // size over one second.
        loginRandomFlash[dayCount].gameObject.SetActive(true);

        TweenScale tweenScale = loginRandomFlash[dayCount].gameObject.AddComponent<TweenScale>();
        tweenScale.from = Vector3.zero;
        tweenScale.to = new Vector3(5.0f, 5.0f, 1.0f);
        tweenScale.duration = 1.0f;

        yield return new WaitForSeconds(1.0f);

        // Once the flash has grown, the "????" count is replaced by the real count and the slot
        // icon is reloaded with the received item.
        loginBonusCountLabel[dayCount].text = string.Format(Torteza.Localize.GetWord("login_bonus_item_count"), loginBonus.count);

        // アイテム画像読込
        OmIconTextureAttach textureAttach = loginBonusItemTexture[dayCount].GetComponent<OmIconTextureAttach>();
        if (textureAttach != null)
        {
            IDictionary iconInfo = new Dictionary<string, object>();
            iconInfo.Add("item_type", loginBonus.type);
            iconInfo.Add("item_id", loginBonus.id);
            if (loginBonus.type == (int)OmGlobalValues.ParamType.Equipment
                || loginBonus.type == (int)OmGlobalValues.ParamType.AvatarBody)
            {
                // レア度、性別、カテゴリ追加
                iconInfo.Add("mng_id", loginBonus.manageId);
                iconInfo.Add("gender", loginBonusMain.gender);
                iconInfo.Add("avatar_category", loginBonus.equipmentType);
                iconInfo.Add("rarity", loginBonus.rarity);
            }

            // This load has no callback, so loadedCount is not touched.
            textureAttach.Load(iconInfo);
        }

        // PlayReverse runs the same tween backwards, shrinking the flash from five times its size
        // to zero.
        tweenScale.PlayReverse();
        tweenScale.duration = 1.0f;

        // The item name appears 1.5 seconds after the shrink starts.
        yield return new WaitForSeconds(1.5f);

        loginBonusGetInfoLabel.gameObject.SetActive(true);
        // 獲得アイテム名
        string itemName = OmGlobalValues.GetInstance().GetParamNameById((OmGlobalValues.ParamType)loginBonus.type, loginBonus.id.ToString());
        if (string.IsNullOrEmpty(itemName))
        {
            itemName = string.Empty;
        }
        loginBonusGetInfoLabel.text = string.Format(Torteza.Localize.GetWord("login_bonus_get_info"), itemName, loginBonus.count);
    }

    /// <summary>
    /// スライド用シート作成
    /// </summary>
    /// <param name="isAfterSheet">次のシートの有無</param>
    public void NextSheetMaking(int loginDayCount, List<LoginBonusSheetReward> nextSheet, bool isAfterSheet)
    {
        // Runs on the copy made in ShowNextSheet; every stamp stays hidden on the next sheet.
        foreach (GameObject stamp in loginAddedIcon)
        {
            stamp.SetActive(false);
        }

        // No entry is removed here, so every append entry adds one completion directly. Together
        // with one load callback per slot, this lets the count reach nextSheet1.Count.
        int adjust = 0;
        for (int i = 0; i < nextSheet.Count; i++)
        {
            // 追加報酬(月末報酬)評価
            if (nextSheet[i].isHighlite == (int)LoginBonusMain.SheetType.Append)
            {
                adjust++;
                loadedCount_next += 1;
                continue;
            }

            // Random items keep the placeholder count on the next sheet, since nothing is revealed
            // there.
            if (nextSheet[i].type == OmIconImageManager.TYPE_RANDOM_ITEM)
            {
                // ???に設定する
                loginBonusCountLabel[(i - adjust)].text = string.Format(Torteza.Localize.GetWord("login_bonus_item_count"), "????");
            }
            else
            {
                loginBonusCountLabel[(i - adjust)].text = string.Format(Torteza.Localize.GetWord("login_bonus_item_count"), nextSheet[i].count);
            }

            // 画像読込
            OmIconTextureAttach textureAttach = loginBonusItemTexture[(i - adjust)].GetComponent<OmIconTextureAttach>();
            if (textureAttach != null)
            {
                // Cleared before loading so no earlier icon stays in the slot.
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

            loginBonusDayCountLabel[(i - adjust)].text = string.Format(Torteza.Localize.GetWord("login_bonus_day_count"), nextSheet[i].day);
            // Stamps stay off for every entry on the next sheet.
            loginAddedIcon[(i - adjust)].SetActive(false);
        }

        // 矢印
        nextSheetArrow.SetActive(isAfterSheet);

        // 現在の経過日数
        loginDayCountLabel.text = loginDayCount.ToString();

        // アイテム名
        loginBonusGetInfoLabel.gameObject.SetActive(false);

        // 決定ボタンを消す
        decideButton.gameObject.SetActive(false);
    }

    /// <summary>
    /// 次のログボシートに移動
    /// </summary>
    /// <returns></returns>
    private IEnumerator ShowNextSheet()
    {
        // Hiding the button first keeps the transition from starting twice.
        decideButton.SetActive(false);

        // 次のシート作成
        GameObject nextSheet = Instantiate(gameObject);
        // The copy sits under the same parent, 700 units right at the same height and depth.
        nextSheet.transform.parent = gameObject.transform.parent;
        nextSheet.transform.localScale = Vector3.one;
        nextSheet.transform.localPosition = new Vector3(700, transform.localPosition.y, transform.localPosition.z);

        TotalLoginBonus total = nextSheet.GetComponent<TotalLoginBonus>();
        if (total != null)
        {
            // 次のシートの生成
            int loginDayCount = loginBonus.day;
            // The arrow on the copy shows only when the second next sheet has entries.
            bool isAfterSheet = loginSheetInfo.nextSheet2.Count > 0;
            total.loginBonusMain = loginBonusMain;
            total.NextSheetMaking(loginDayCount, loginSheetInfo.nextSheet1, isAfterSheet);
        }

        // Polls the copy until each entry of nextSheet1 has counted one completion.
        while (total != null && total.loadedCount_next < loginSheetInfo.nextSheet1.Count)
        {
            yield return null;
        }

        // 現在シートスライド
        TweenPosition nowSheetTween = gameObject.AddComponent<TweenPosition>();
        // Both sheets move left over 1.5 seconds: this one to x = -700, and the copy from x = 700
        // to the origin.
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
        // After 3 seconds, longer than both slides, the copy is destroyed before the callback
        // fires.
        Destroy(nextSheet);

        // ボーナスの終了
        if (callbackDecide != null)
        {
            // Passes the type that GetNextLoginBonusType returns after Total.
            callbackDecide(loginBonusMain.GetNextLoginBonusType(LoginBonusMain.LoginBonusType.Total));
        }
    }

    /// <summary>
    /// ログボ終了
    /// </summary>
    public void OnDecideButton()
    {
        // Only a day that fills the last slot can move to a next sheet. With ten stamps, day 20
        // transitions when nextSheet1 has entries, while day 21 ends at once.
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
                // ボーナスの終了
                if (callbackDecide != null)
                {
                    callbackDecide(loginBonusMain.GetNextLoginBonusType(LoginBonusMain.LoginBonusType.Total));
                }
            }
        }
        // スタンプで終わってないときは終了
        else
        {
            if (callbackDecide != null)
            {
                callbackDecide(loginBonusMain.GetNextLoginBonusType(LoginBonusMain.LoginBonusType.Total));
            }
        }
    }
}
