/*
 * Runs the lobby's login bonus screens one after another. Boot sorts the scene's reward and sheet
 * lists, picks out the extra rewards and starts with Succession. ShowNextLoginBonus hides every
 * sheet, boots the one for the given type and hands it ShowNextLoginBonus as callbackDecide, so
 * each decide press moves the chain through Succession, Event, Total, Append and End. Among the
 * first three types, one with no sheet data, no component or no regular reward is skipped at once
 * by a recursive call with the next type. The Append step shows the extra rewards and ends in the
 * scene's CloseLoginBonus; CallOnBackKey forwards the back key to the current sheet.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Linq;

public class LoginBonusMain : MonoBehaviour
{
    //--------------
    //親シーン
    //--------------
    private SceneLobby sceneLobby;

    /// <summary>
    /// Indexed by (int)LoginBonusType: Succession 0, Event 1, Total 2, and the Append container at
    /// 3, so it needs at least four entries.
    /// </summary>
    [SerializeField]
    private List<GameObject> loginBonusSheetObject;

    /// <summary>
    /// Indexed by AppendType. Indexes 0 to 4 are single sheets matching a reward's loginBonusType -
    /// 1, and 5 is the sheet for several rewards.
    /// </summary>
    [SerializeField]
    private List<GameObject> appendLoginBonusSheetObject;

    /// <summary>
    /// Copied from the scene in Boot; sheets add it to icon requests for item types 1 and 2.
    /// </summary>
    [HideInInspector]
    public int gender;

    /// <summary>
    /// Display order of the chain. For the first three values, the number plus one equals the
    /// loginBonusType used in the scene's sheet and reward lists.
    /// </summary>
    public enum LoginBonusType
    {
        Succession,
        Event,
        Total,
        Append,
        End
    }

    /// <summary>
    /// A reward's loginBonusType minus one gives its AppendType; for example, 4 gives First. Multi
    /// matches no reward type and only picks the sheet used for several rewards.
    /// </summary>
    public enum AppendType
    {
        Succession,
        Event,
        Total,
        First,
        ComeBack,
        Multi
    }

    // シート上の報酬の isHighlite の値 (1 は追加ボーナスの報酬)
    public enum SheetType
    {
        Normal,
        Append
    }
    /// <summary>
    /// Last type passed to ShowNextLoginBonus, skipped ones included. CallOnBackKey uses it to find
    /// the sheet on screen; nowAppendType is set only in the Append step.
    /// </summary>
    private LoginBonusType nowType;
    private AppendType nowAppendType;
    private List<LoginBonusReward> appendRewards = new List<LoginBonusReward>();

    /// <summary>
    /// The sort orders rewards by loginBonusType, then loginBonusId, then isHighlight, so within
    /// one bonus the regular reward (isHighlight 0) comes before its highlight. List.Find in
    /// ShowNextLoginBonus returns the first match in this order.
    /// </summary>
    public void Boot(SceneLobby _scene)
    {
        sceneLobby = _scene;
        gender = sceneLobby.gender;
        //ログインボーナスの受け取りリストをソートする
        sceneLobby.loginBonusRewardList = sceneLobby.loginBonusRewardList
            .OrderBy(x => x.loginBonusType).ThenBy(x => x.loginBonusId).ThenBy(x => x.isHighlight)
            .ToList();

        sceneLobby.loginBonusSheetInfoList = sceneLobby.loginBonusSheetInfoList
            .OrderBy(x => x.loginBonusType).ThenBy(x => x.loginBonusId)
            .ToList();

        // Extra rewards are all highlight rewards plus every reward of type 4 or more, regular or
        // not; their count decides between the single and multi sheets.
        appendRewards = sceneLobby.loginBonusRewardList.FindAll(x => x.isHighlight == 1 || x.loginBonusType >= 4);

        ShowNextLoginBonus(LoginBonusType.Succession);
    }

    /// <summary>
    /// 次のログボの種類を取得する
    /// </summary>
    public LoginBonusType GetNextLoginBonusType(LoginBonusType type)
    {
        // Maps each type to the one after it. End and any unknown value map to End, so the chain
        // stops there.
        switch (type)
        {
            case LoginBonusType.Succession:
                return LoginBonusType.Event;
            case LoginBonusType.Event:
                return LoginBonusType.Total;
            case LoginBonusType.Total:
                return LoginBonusType.Append;
            case LoginBonusType.Append:
				return LoginBonusType.End;
            default:
                return LoginBonusType.End;
        }
    }
    
    /// <summary>
    /// 次のログボを表示させる
    /// </summary>
    private void ShowNextLoginBonus(LoginBonusType type)
    {
        // Regular and append sheets are all hidden first, so only the sheet booted below is
        // visible.
        foreach (GameObject sheet in loginBonusSheetObject)
        {
            sheet.SetActive(false);
        }
        foreach (GameObject sheet in appendLoginBonusSheetObject)
        {
            sheet.SetActive(false);
        }

        // Recorded before any skip, so after a run of skips it holds the type finally reached.
        nowType = type;
        switch (type)
        {
            case LoginBonusType.Succession:
                {
                    // (int)type + 1 converts the enum to the list's loginBonusType, so Succession
                    // looks for type 1. A missing sheet, component or regular reward each skip
                    // straight to Event with nothing shown.
                    LoginBonusSheetInfo sheetInfo = sceneLobby.loginBonusSheetInfoList.Find(x => x.loginBonusType == (int)type+1);
                    if (sheetInfo != null)
                    {
                        GameObject sheet = loginBonusSheetObject[(int)type];
                        LoginBonusReward bonus = sceneLobby.loginBonusRewardList.Find(x => x.loginBonusType == (int)type + 1 && x.isHighlight == 0);
                        SuccessionLoginBonus successionBonus = sheet.GetComponent<SuccessionLoginBonus>();
                        
                        if (successionBonus != null)
                        {
                            if (bonus != null)
                            {
                                sheet.SetActive(true);

                                successionBonus.Boot(this, bonus, sheetInfo);
                                // Set after Boot; the sheet calls it only on a later decide press,
                                // with the type that follows.
                                successionBonus.callbackDecide = ShowNextLoginBonus;
                            }
                            else
                            {
                                ShowNextLoginBonus(GetNextLoginBonusType(type));
                            }
                        }
                        else
                        {
                            ShowNextLoginBonus(GetNextLoginBonusType(type));
                        }
                    }
                    else
                    {
                        ShowNextLoginBonus(GetNextLoginBonusType(type));
                    }
                }
                break;
            case LoginBonusType.Event:
                {
                    // Same steps as Succession, with EventLoginBonus at index 1; that sheet may
                    // slide in a following sheet before calling back.
                    LoginBonusSheetInfo sheetInfo = sceneLobby.loginBonusSheetInfoList.Find(x => x.loginBonusType == (int)type+1);
                    if (sheetInfo != null)
                    {
                        GameObject sheet = loginBonusSheetObject[(int)type];
                        LoginBonusReward bonus = sceneLobby.loginBonusRewardList.Find(x => x.loginBonusType == (int)type + 1 && x.isHighlight == 0);
                        EventLoginBonus eventBonus = sheet.GetComponent<EventLoginBonus>();
                        if (eventBonus != null)
                        {
                            if (bonus != null)
                            {
                                sheet.SetActive(true);

                                eventBonus.Boot(this, bonus, sheetInfo);
                                eventBonus.callbackDecide = ShowNextLoginBonus;
                            }
                            else
                            {
                                ShowNextLoginBonus(GetNextLoginBonusType(type));
                            }
                        }
                        else
                        {
                            ShowNextLoginBonus(GetNextLoginBonusType(type));
                        }
                    }
                    else
                    {
                        ShowNextLoginBonus(GetNextLoginBonusType(type));
                    }
                }
                break;
            case LoginBonusType.Total:
                {
                    // Same pattern with TotalLoginBonus at index 2; its callback leads to Append.
                    LoginBonusSheetInfo sheetInfo = sceneLobby.loginBonusSheetInfoList.Find(x => x.loginBonusType == (int)type + 1);
                    if (sheetInfo != null)
                    {
                        GameObject sheet = loginBonusSheetObject[(int)type];
                        LoginBonusReward bonus = sceneLobby.loginBonusRewardList.Find(x => x.loginBonusType == (int)type + 1 && x.isHighlight == 0);
                        TotalLoginBonus totalBonus = sheet.GetComponent<TotalLoginBonus>();
                        if (totalBonus != null)
                        {
                            if (bonus != null)
                            {
                                sheet.SetActive(true);

                                totalBonus.Boot(this, bonus, sheetInfo);
                                totalBonus.callbackDecide = ShowNextLoginBonus;
                            }
                            else
                            {
                                ShowNextLoginBonus(GetNextLoginBonusType(type));
                            }
                        }
                        else
                        {
                            ShowNextLoginBonus(GetNextLoginBonusType(type));
                        }
                    }
                    else
                    {
                        ShowNextLoginBonus(GetNextLoginBonusType(type));
                    }
                }
                break;
            case LoginBonusType.Append:
                {
                    // The Append container is shown even when there are no extra rewards and the
                    // screen closes at once.
                    loginBonusSheetObject[(int)type].SetActive(true);

                    // Two or more extra rewards go into one list on the multi sheet, whose decide
                    // press closes the screen.
                    if (appendRewards.Count > 1)
                    {
                        nowAppendType = AppendType.Multi;
                        GameObject appendObject = appendLoginBonusSheetObject[(int)AppendType.Multi];
                        appendObject.SetActive(true);
                        MultiAppendLoginBonus multiBonus = appendObject.GetComponent<MultiAppendLoginBonus>();
                        if (multiBonus != null)
                        {
                            multiBonus.Boot(this, appendRewards);
                            multiBonus.callbackDecide = sceneLobby.CloseLoginBonus;
                        }

                    }
                    else
                    {
                        if (appendRewards.Count > 0)
                        {
                            // A single reward picks its sheet by loginBonusType - 1; for example,
                            // type 5 selects ComeBack at index 4.
                            nowAppendType = (AppendType)(appendRewards[0].loginBonusType - 1);
                            GameObject appendObject = appendLoginBonusSheetObject[appendRewards[0].loginBonusType - 1];
                            appendObject.SetActive(true);
                            SingleAppendLoginBonus singleBonus = appendObject.GetComponent<SingleAppendLoginBonus>();
                            if (singleBonus != null)
                            {
                                singleBonus.Boot(this, appendRewards[0]);
                                singleBonus.callbackDecide = sceneLobby.CloseLoginBonus;
                            }
                        }
                        else
                        {
                            sceneLobby.CloseLoginBonus();
                        }
                    }
                }
                break;
            case LoginBonusType.End:
                {
                    // End closes the screen; GetNextLoginBonusType never leads past it.
                    sceneLobby.CloseLoginBonus();
                }
                break;
            default:
                break;
        }
    }

    /// <summary>
    /// バックキー押下時の処理
    /// </summary>
    public void CallOnBackKey()
    {
        // The back key acts as a decide press on the sheet currently shown; at End it does
        // nothing.
        if (nowType != LoginBonusType.End)
        {
            if (nowType == LoginBonusType.Append)
            {
                switch (nowAppendType)
                {
                    case AppendType.Multi:
                        {
                            MultiAppendLoginBonus eventBonus = appendLoginBonusSheetObject[(int)AppendType.Multi].GetComponent<MultiAppendLoginBonus>();
                            if (eventBonus != null)
                            {
                                eventBonus.OnDecideButton();
                            }
                        }
                        break;
                    default:
                        {
                            // The single sheet is found again from appendRewards[0], the same
                            // index used when it was shown.
                            SingleAppendLoginBonus eventBonus = appendLoginBonusSheetObject[appendRewards[0].loginBonusType - 1].GetComponent<SingleAppendLoginBonus>();
                            if (eventBonus != null)
                            {
                                eventBonus.OnDecideButton();
                            }
                        }
                        break;
                }
            }
            else
            {
                switch (nowType)
                {
                    case LoginBonusType.Succession:
                        {
                            // Indexes 0, 1 and 2 are the Succession, Event and Total sheets,
                            // matching their enum values.
                            SuccessionLoginBonus eventBonus = loginBonusSheetObject[0].GetComponent<SuccessionLoginBonus>();
                            if (eventBonus != null)
                            {
                                eventBonus.OnDecideButton();
                            }
                        }
                        break;
                    case LoginBonusType.Event:
                        {
                            EventLoginBonus eventBonus = loginBonusSheetObject[1].GetComponent<EventLoginBonus>();
                            if (eventBonus != null)
                            {
                                eventBonus.OnDecideButton();
                            }
                        }
                        break;
                    case LoginBonusType.Total:
                        {
                            TotalLoginBonus eventBonus = loginBonusSheetObject[2].GetComponent<TotalLoginBonus>();
                            if (eventBonus != null)
                            {
                                eventBonus.OnDecideButton();
                            }
                        }
                        break;
                    default:
                        break;
                }
            }
        }
    }
}
