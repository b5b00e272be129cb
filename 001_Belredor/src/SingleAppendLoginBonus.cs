/*
 * Fills a one-reward login bonus panel and forwards the decide press through callbackDecide. Boot
 * starts the icon load and sets the count label. It then picks the day and info texts by bonus
 * type: the Total type shows either a notice about the next highlight reward or the item just
 * received, and other types show a titled day count.
 */
using System;
using System.Collections;
using System.Collections.Generic;

using UnityEngine;

// 補助アイテム用
public class SingleAppendLoginBonus : MonoBehaviour
{
    private LoginBonusMain loginBonusMain;

    // 共通
    [Header("共通"), SerializeField]
    private UITexture appendItemTexture;
    [SerializeField]
    private UILabel appendItemCountLabel;
    [SerializeField]
    private UILabel appendItemInfoLabel;

    // イベント,連続
    [Header("連続ログボ,イベントログボ"), SerializeField]
    private UILabel loginDayCountLabel;

    // 通常ログボ
    [Header("通常ログボ"), SerializeField]
    private UILabel totalLoginDayCountLabel;

    /// <summary>
    /// Set by whoever shows this panel. OnDecideButton calls it with no arguments, and a press does
    /// nothing while it is null.
    /// </summary>
    [HideInInspector]
    public Action callbackDecide;

    /// <summary>
    /// ボード情報設定
    /// </summary>
    public void Boot(LoginBonusMain _main, LoginBonusReward bonus)
    {
        // メイン
        loginBonusMain = _main;

        // アイコンテクスチャのロード
        OmIconTextureAttach textureAttach = appendItemTexture.GetComponent<OmIconTextureAttach>();
        if (textureAttach != null)
        {
            // OmIconTextureAttach.Load chooses the icon from these keys; item_type and item_id are
            // always present.
            IDictionary iconInfo = new Dictionary<string, object>();
            iconInfo.Add("item_type", bonus.type);
            iconInfo.Add("item_id", bonus.id);

            // Equipment icons also need the management id, sex, category and rarity. Here the sex
            // comes from the local player data, not from LoginBonusMain.
            if (bonus.type == (int)OmGlobalValues.ParamType.Equipment)
            {
                // レア度、性別、カテゴリ追加
                iconInfo.Add("mng_id", bonus.manageId);
                iconInfo.Add("gender", (int)OmGlobalValues.GetInstance().GetMyselfPlayerData().Sex);
                iconInfo.Add("avatar_category", bonus.equipmentType);
                iconInfo.Add("rarity", bonus.rarity);
            }
            
            textureAttach.Load(iconInfo);
        }

        // アイテム数
        appendItemCountLabel.text = string.Format(Torteza.Localize.GetWord("login_bonus_item_count"), bonus.count);

        // bonus.loginBonusType counts from one while the enum cast counts from zero, so a value of
        // 1 maps to the member whose value is 0.
        LoginBonusMain.LoginBonusType type = (LoginBonusMain.LoginBonusType)(bonus.loginBonusType - 1);
        // アイテム名
        string itemName = OmGlobalValues.GetInstance().GetParamNameById((OmGlobalValues.ParamType)bonus.type, bonus.id.ToString());
        // A missing name becomes an empty string before it is formatted into the info label.
        if (string.IsNullOrEmpty(itemName))
        {
            itemName = string.Empty;
        }

        // 連続100ログボ用
        if (type == LoginBonusMain.LoginBonusType.Total)
        {
            // ログイン日数
            if (totalLoginDayCountLabel != null)
            {
                // The Total type shows the bare day number. The null check lets a prefab omit this
                // label.
                totalLoginDayCountLabel.text = bonus.day.ToString();
            }
            // When a next highlight reward exists, the info label announces that reward's day,
            // name and count instead of the item just received.
            if (bonus.nextHighlight != null)
            {
                // アイテム名
                string nextName = OmGlobalValues.GetInstance().GetParamNameById((OmGlobalValues.ParamType)bonus.nextHighlight.type, bonus.nextHighlight.id.ToString());
                if (string.IsNullOrEmpty(nextName))
                {
                    nextName = string.Empty;
                }
                // 次回100のお知らせ
                appendItemInfoLabel.text = string.Format(Torteza.Localize.GetWord("login_bonus_next_total_append_single"), bonus.nextHighlight.day, nextName, bonus.nextHighlight.count);
            }
            else
            {
                // 9日以下終わりのログボ
                appendItemInfoLabel.text = "[000000]" + string.Format(Torteza.Localize.GetWord("login_bonus_get_info"), itemName, bonus.count) + "[-]";
            }
        }
        // 連続,イベントログボ用
        else
        {
            // ログイン日数
            if (loginDayCountLabel != null)
            {
                // Only Succession and Event have a title format; any other type leaves the day
                // label unchanged.
                if (type == LoginBonusMain.LoginBonusType.Succession)
                {
                    loginDayCountLabel.text = string.Format(Torteza.Localize.GetWord("login_bonus_append_succession_title"), bonus.day);
                }
                else if (type == LoginBonusMain.LoginBonusType.Event)
                {
                    loginDayCountLabel.text = string.Format(Torteza.Localize.GetWord("login_bonus_append_event_title"), bonus.day);
                }
            }

            // アイテム名
            appendItemInfoLabel.text = string.Format(Torteza.Localize.GetWord("login_bonus_get_info"), itemName, bonus.count);
        }
    }

    /// <summary>
    /// 決定ボタンを押した時
    /// </summary>
    public void OnDecideButton()
    {
        if (callbackDecide != null)
        {
            callbackDecide();
        }
    }
}
