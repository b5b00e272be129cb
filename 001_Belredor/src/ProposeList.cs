/*
 * Proposal history screen. On Start it polls an API request for the received-proposal history,
 * parses the JSON into ProposeData entries, places one ProposeTemplate row per entry and opens the
 * dialog. UiDarkFlag and the close callback are static and are set by a caller before the screen
 * exists, because Awake reads the flag. Closing or destroying the screen resets both, so they
 * apply to one opening only.
 */
using UnityEngine;
using System.Collections;
using System;
using System.Collections.Generic;
using Web;

public class ProposeList : MonoBehaviour
{
    /// <summary>
    /// Fields hold strings straight from the response; success is 1 for a proposal that succeeded,
    /// which makes ProposeTemplate show its icon.
    /// </summary>
    public class ProposeData
    {
        public string fromUserName;
        public string generationCnt;
        public string sendAt;
        public int success;
    }

    [SerializeField]
    private UISprite UiDark; // ポイントショップ・ガチャメニュー背面ダーク有り無し切替用

    [SerializeField]
    private OmModalDialog ProposeDialog;        // プロポーズ画面
    [SerializeField]
    private UILabel NumberLabel;        // プロポーズ履歴件数ラベル
    [SerializeField]
    private GameObject ScrollView;
    [SerializeField]
    private GameObject ScrollBar;
    [SerializeField]
    private GameObject ProposeTemplate;         // プロポーズ履歴リスト　アイテムプレハブ
    [SerializeField]
    private GameObject NonePropose;             // プロポーズ履歴がない場合に、文字が付与されたGameObject

    public List<ProposeData> Propose = new List<ProposeData>();

    private Torteza.Net.ApiConnect ConnectApiPropose = new Torteza.Net.ApiConnect();

    private Vector3 StartPosition = new Vector3(24 , -76 , 0);
    private float TemplateSpace = 88;
    private bool apiAccessProposeFlag = true;

    /// <summary>
    /// Shared by all instances and read in Awake, so SetUiDarkFlag must be called before the screen
    /// is created; it goes back to true on close.
    /// </summary>
    private static bool UiDarkFlag = true;

    private static System.Action ProposeCloseCallback = null;

    public static void SetProposeCloseCallback(System.Action _ProposeCloseCallback)
    {
        // While a callback is pending, later calls are ignored; it is cleared only after it runs
        // or the screen is destroyed.
        if (ProposeCloseCallback == null)
        {
            ProposeCloseCallback = _ProposeCloseCallback;
        }
    }

    public static void SetUiDarkFlag(bool _UiDarkFlag)
    {
        UiDarkFlag = _UiDarkFlag;
    }

    /// <summary>
    /// プロポーズ履歴情報取得API
    /// </summary>
    public void AccessProposeList()
    {
        // A new connection each time, so IsDone left over from an earlier request cannot end the
        // polling loop at once.
        this.ConnectApiPropose = new Torteza.Net.ApiConnect();

        StartCoroutine(ApiAccessProposeList());
    }
    /// <summary>
    /// Polls once per frame. Until the request is done it starts the request a single time, once
    /// the account is logged on; if logon never happens, the loop keeps waiting.
    /// </summary>
    private IEnumerator ApiAccessProposeList()
    {
        this.apiAccessProposeFlag = true;
        while (true)
        {
            yield return null;
            if (!this.ConnectApiPropose.IsDone)
            {
                if (Account.Controller.IsLogon() && apiAccessProposeFlag)
                {
                    this.apiAccessProposeFlag = false;
                    this.ConnectApiPropose.Init(ApiUrl.API_ID.PROPOSE_RECEIVED_HISTORY, true);
                    this.ConnectApiPropose.Start(true, true);
                }
            }
            else
            {
                string jsonStr = this.ConnectApiPropose.ResponseJson;
                System.Collections.IDictionary json = (System.Collections.IDictionary)MiniJSON.Json.Deserialize(jsonStr);
                if (json != null)
                {
                    System.Collections.IDictionary dic = MiniJSON.Json.Deserialize(jsonStr) as System.Collections.IDictionary;
                    if (dic != null)
                    {
                        if (dic.Contains("history_size"))
                        {
                            // The count label shows history_size as the server sent it, not the
                            // number of entries parsed.
                            this.NumberLabel.text = Torteza.JsonAccessor.TryGetValueJ(dic, "history_size", string.Empty);
                        }
                        if (dic.Contains("histories"))
                        {
                            System.Collections.IDictionary histories = dic["histories"] as System.Collections.IDictionary;
                            // Each value that is a dictionary becomes one entry, in key
                            // enumeration order; other values are skipped.
                            foreach (var key in histories.Keys)
                            {
                                string keyStr = key.ToString();
                                System.Collections.IDictionary valueData = histories[keyStr] as System.Collections.IDictionary;
                                if (valueData != null)
                                {
                                    ProposeData Pro = new ProposeData();
                                    Pro.fromUserName = Torteza.JsonAccessor.TryGetValueJ(valueData, "from_user_name", string.Empty);
                                    Pro.generationCnt = Torteza.JsonAccessor.TryGetValueJ(valueData, "generation_cnt", string.Empty);
                                    Pro.sendAt = Torteza.JsonAccessor.TryGetValueJ(valueData, "send_at", string.Empty);
                                    // Missing fields fall back to an empty string, or to 0 for
                                    // success.
                                    Pro.success = Torteza.JsonAccessor.TryGetValueJ(valueData, "success", 0);
                                    Propose.Add(Pro);
                                }
                            }
                        }

                    }
                }
                // The rows are displayed and the dialog opened even when the response could not be
                // parsed; an empty list then shows the none notice.
                ProposeDisplay();
                break;
            }
        }
    }

    /// <summary>
    /// Row i is placed at y = -76 - 88 × i, so the fourth row (i = 3) is at -340.
    /// </summary>
    public void ProposeDisplay()
    {
        if (Propose.Count > 0)
        {
            for (int i = 0; i < Propose.Count; i++)
            {
                GameObject Template = Instantiate(ProposeTemplate);
                Template.SetActive(true);
                Template.transform.SetParent(ScrollView.transform, false);
                Template.transform.localPosition = new Vector3(StartPosition.x, StartPosition.y - (TemplateSpace * i), StartPosition.z);
                Template.GetComponent<ProposeTemplate>().Init(Propose[i]);
                NonePropose.SetActive(false);
            }
        }
        else
        {
            NonePropose.SetActive(true);
        }

        // Up to five rows fit, so scrolling and the bar are turned on only from six entries up.
        if (Propose.Count <= 5)
        {
            ScrollView.GetComponent<UIScrollView>().enabled = false;
            ScrollBar.SetActive(false);
        }
        else
        {
            ScrollView.GetComponent<UIScrollView>().enabled = true;
            ScrollBar.SetActive(true);
        }
        // The dialog opens only after the rows exist; Awake had hidden it.
        ProposeDialog.OpenDefault();
    }

    private void Awake()
    {
        UiDark.enabled = UiDarkFlag;

        ProposeDialog.gameObject.SetActive(false);
    }

    private void Start()
    {
        AccessProposeList();
    }


    /// <summary>
    /// 閉じるボタン押下処理
    /// </summary>
    public void OnBtnClose()
    {
        // myDestroy runs after the dialog finishes closing.
        ProposeDialog.Close(myDestroy);
    }

    private void myDestroy()
    {
        // The callback runs once and is cleared, so a later opening needs a new one.
        if (ProposeCloseCallback != null)
        {
            ProposeCloseCallback();
            ProposeCloseCallback = null;
        }

        UiDarkFlag = true;

        Destroy(gameObject);
    }

    /// <summary>
    /// Also resets the static state when the object is destroyed without going through close.
    /// </summary>
    private void OnDestroy()
    {
        UiDarkFlag = true;

        ProposeCloseCallback = null;
    }

    /// <summary>
    /// The back key plays the button sound and then closes the screen just as the close button
    /// does.
    /// </summary>
    internal void OnBackKey()
    {
        // SE再生
        Sound.GetInstance().PlaySE(Sound.SE_ID.ID_02);

        OnBtnClose();
    }
}
