/*
 * Lists several extra login bonus rewards on one sheet. Boot clones a template label into a table
 * for each reward, picks the localized text by the reward's type, and adds a second label for the
 * next total-login bonus when a Total reward has one. OnDecideButton only forwards the press to
 * callbackDecide, which LoginBonusMain sets to the scene's close method.
 */
using UnityEngine;
using System.Collections.Generic;
using Torteza;

public class MultiAppendLoginBonus : MonoBehaviour
{
    private LoginBonusMain loginBonusMain;

    [SerializeField]
    private UITable table;                  //表示用テーブル
    [SerializeField]
    private GameObject multiAppendLabelBase;

    /// <summary>
    /// お知らせ終了時のアクション
    /// </summary>
    [HideInInspector]
    public System.Action callbackDecide;

    /// <summary>
    /// multiBonusCount numbers every cloned label, extra ones included, so names follow creation
    /// order: a Total reward with a next bonus followed by a First reward gives _1, _2 and _3.
    /// </summary>
    public void Boot(LoginBonusMain _main, List<LoginBonusReward> bonusList)
    {
        loginBonusMain = _main;
        int multiBonusCount = 0;
        foreach (LoginBonusReward reward in bonusList)
        {
            multiBonusCount++;
            // Clones are made while the template is still active, so they start active; the
            // template is hidden only after the loop.
            GameObject appendLabel = GameObject.Instantiate(multiAppendLabelBase) as GameObject;
            appendLabel.transform.parent = table.transform;
            appendLabel.transform.localScale = Vector3.one;
            appendLabel.transform.localPosition = Vector3.zero;
            appendLabel.name = "AppendMultiLabelBase_" + multiBonusCount;
            UILabel label = appendLabel.GetComponent<UILabel>();
            if (label != null)
            {
                // The item name is looked up by the reward's type and id, and null becomes an
                // empty string so the format still works.
                string itemName = OmGlobalValues.GetInstance().GetParamNameById((OmGlobalValues.ParamType)reward.type, reward.id.ToString());
                if (string.IsNullOrEmpty(itemName))
                {
                    itemName = string.Empty;
                }

                // loginBonusType - 1 is compared with AppendType, and only the Total text takes
                // the day as its first argument. A type with no case leaves the label with the
                // template's text.
                switch (reward.loginBonusType - 1)
                {
                    case (int)LoginBonusMain.AppendType.Succession:
                        {
                            label.text = string.Format(Localize.GetWord("login_bonus_append_succession_multi"), itemName, reward.count);
                        }
                        break;
                    case (int)LoginBonusMain.AppendType.Event:
                        {
                            label.text = string.Format(Localize.GetWord("login_bonus_append_event_multi"), itemName, reward.count);
                        }
                        break;
                    case (int)LoginBonusMain.AppendType.Total:
                        {
                            label.text = string.Format(Localize.GetWord("login_bonus_append_total_multi"), reward.day, itemName, reward.count);
                        }
                        break;
                    case (int)LoginBonusMain.AppendType.First:
                        {
                            label.text = string.Format(Localize.GetWord("login_bonus_append_first_multi"), itemName, reward.count);
                        }
                        break;
                    case (int)LoginBonusMain.AppendType.ComeBack:
                        {
                            label.text = string.Format(Localize.GetWord("login_bonus_append_comeback_multi"), itemName, reward.count);
                        }
                        break;
                    default:
                        break;
                }
            }

            // Only Total rewards get the extra label for nextHighlight, showing its day, item name
            // and count.
            if (reward.nextHighlight != null && reward.loginBonusType - 1 == (int)LoginBonusMain.AppendType.Total)
            {
                multiBonusCount++;
                GameObject nextAppendLabel = GameObject.Instantiate(multiAppendLabelBase) as GameObject;
                nextAppendLabel.transform.parent = table.transform;
                nextAppendLabel.transform.localScale = Vector3.one;
                nextAppendLabel.transform.localPosition = Vector3.zero;
                nextAppendLabel.name = "AppendMultiLabelBase_" + multiBonusCount;

                UILabel nextLabel = nextAppendLabel.GetComponent<UILabel>();
                if (nextLabel != null)
                {
                    string itemName = OmGlobalValues.GetInstance().GetParamNameById((OmGlobalValues.ParamType)reward.nextHighlight.type, reward.nextHighlight.id.ToString());
                    if (string.IsNullOrEmpty(itemName))
                    {
                        itemName = string.Empty;
                    }
                    nextLabel.text = string.Format(Localize.GetWord("login_bonus_next_total_append_multi"), reward.nextHighlight.day, itemName, reward.nextHighlight.count);
                }
            }
        }

        // Reposition lays out the added labels once, after all of them exist.
        table.Reposition();
        multiAppendLabelBase.SetActive(false);
    }

    /// <summary>
    /// 決定ボタン
    /// </summary>
    public void	OnDecideButton()
    {
        // With no callback set, the press does nothing.
        if(callbackDecide != null)
        {
            callbackDecide();
        }
    }
}
