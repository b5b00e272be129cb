/*
 * Drives a present box screen in a Unity scene: it fetches the player's presents, the receive
 * history, and the results of receiving one present or all of them from server APIs, then shows
 * the modal popup that matches each result. Each request has its own ApiConnect, an access flag
 * and a login flag. A public Access method resets them, and Update polls the four ApiAccess
 * methods every frame: each sends its request once the account is logged on, then parses the JSON
 * once IsDone turns true. Parsed data goes into PresentData and PreReceive, which the popup
 * components read after their Init is called, while wallet, stamina and footer values are pushed
 * into Header and Footer. Two static fields, the close callback and the dark-background flag,
 * outlive any instance and are reset when the box is destroyed.
 */
using System.Collections;
using System.Collections.Generic;

using UnityEngine;

public class PresentBox : MonoBehaviour
{
    //---------------------------------------------
    // public変数

    public enum Popup
    {
        /// <summary>
        /// These values double as indexes into DialogList, so their order must match the order of
        /// the dialogs assigned in the Inspector.
        /// </summary>
        PRESENT_BOX_POPUP,      //プレゼントBOX
        PRESENT_HISTORY_POPUP,  //プレゼント受け取り履歴
        PRESENT_RECEIPT_POPUP,  //プレゼント受け取り
        PRESENT_RECEIPT_ALL_POPUP,  //プレゼント一括受け取り
        PRESENT_RECEIPT_ERROR_POPUP,//プレゼント上限オーバー
        PRESENT_RECEIPT_STAMINA_UP_POPUP,//プレゼント受け取り　スタミナ
        /// <summary>
        /// END follows the six popup values, so its int value equals their count; nothing in this
        /// class opens or closes it.
        /// </summary>
        END,
    }


    //---------------------------------------------
    // static public変数

    //プレゼントボックス前のセンサー
    private static System.Action PresentBoxCloseCallback;
    //プレゼント受け取り後のセンサー
    private static System.Action PresentReceiveCallback;

    //---------------------------------------------
    // serialize変数

    [HideInInspector] public LobbyNoticeAPI NoticeAPI;

    /// <summary>
    /// Its enabled state is set once, in Awake, from the static UiDarkFlag.
    /// </summary>
    [SerializeField] private UISprite          UiDark;                             //暗くする
    [SerializeField] private PresentBoxPopup BoxPopup;							//プレゼントボックス
    [SerializeField] private PresentHistoryPopup HistoryPopup;					//受け取り履歴
    [SerializeField] private PresentReceiptPopup HistoryReceipt;					//プレゼント受け取り
    [SerializeField] private PresentReceiptAllPopup HistoryReceiptAll;			//プレゼント一括受け取り
    [SerializeField] private PresentReceiptErrorPopup ReceiptError;				//プレゼント受取オーバー
    [SerializeField] private PresentStaminaUpPopup StaminaUp;						//プレゼントスタミナ回復

    /// <summary>
    /// Indexed by (int)Popup in OpenPopup, ClosePopup and OnPresentBoxClose, so it needs one dialog
    /// for each value before END, in enum order.
    /// </summary>
    [SerializeField] private OmModalDialog[] DialogList;

    //現在開いているポップアップ
    [SerializeField] private Popup nowSelectPopup = Popup.PRESENT_BOX_POPUP;

    /// <summary>
    /// Sent as the page parameter of the present list request, and compared with
    /// selectPresentPageBefore after each response to decide whether the box popup is opened again.
    /// </summary>
    [HideInInspector] public int selectPresentPage = 1;         //現在選択しているページ数
    /// <summary>
    /// Holds the page of the previous completed list response; it is set to selectPresentPage once
    /// each list response has been handled.
    /// </summary>
    [HideInInspector] public int selectPresentPageBefore = 1;   //過去のページ数
    /// <summary>
    /// Sent as the id parameter of a single receive, so it must hold the chosen present before
    /// AccessPresentReceive is called and the next Update sends the request.
    /// </summary>
    [HideInInspector] public int selectPresentID;           //選択したPresentのID

    [HideInInspector] public int selectNumber;                  //受け取りに渡す選択番号

    /// <summary>
    /// Read from Header just before a receive or receive-all request goes out, so the stamina from
    /// before the server's update stays available after Header is overwritten by the response.
    /// </summary>
    [HideInInspector] public int beforeStamina;
    /// <summary>
    /// Also overwritten while parsing history when an entry carries max_stamina, just before Header
    /// takes the new maximum.
    /// </summary>
    [HideInInspector] public int beforeStaminaMax;

    /// <summary>
    /// Rebuilt from recovery_list in a receive response, in the order its keys are enumerated.
    /// </summary>
    [HideInInspector] public List<Header.StaminaAutoRecovery> StaminaRecovery = new List<Header.StaminaAutoRecovery>();

    /// <summary>
    /// Filled by the list and history responses; each response clears only its own list first, so
    /// this holds one page of presents plus the latest history.
    /// </summary>
    public Present PresentData = new Present();


    //---------------------------------------------
    // private. 変数

    // プレゼントBOX表示
    Torteza.Net.ApiConnect ConnectApiPresentBox = new Torteza.Net.ApiConnect();
    /// <summary>
    /// Starts true, so the first Start or Update begins the list request without any Access call.
    /// </summary>
    bool apiAccessPresentBoxFlag = true;
    /// <summary>
    /// Guards the send: it is cleared the moment the request is issued, so later frames only wait
    /// for IsDone instead of sending again.
    /// </summary>
    bool loginPresentBoxFlag = true;
    //受け取り履歴
    private Torteza.Net.ApiConnect ConnectApiPresentHistory = new Torteza.Net.ApiConnect();
    /// <summary>
    /// Starts false, so history is fetched only after AccessPresentHistory raises it.
    /// </summary>
    private bool apiAccessPresentHistoryFlag = false;	            //APIアクセスするかどうか
    private bool loginPresentHistoryFlag = false;

    /// <summary>
    /// Shared by single and all receives; ItemList is cleared at the start of each parse, but
    /// errMaxNumberItem and receivedAt keep their last values unless the response sets them.
    /// </summary>
    public PresentReceive PreReceive = new PresentReceive();
    //アイテム受け取り
    private Torteza.Net.ApiConnect ConnectApiPresentReceive = new Torteza.Net.ApiConnect();
    /// <summary>
    /// Starts false; AccessPresentReceive raises it together with the login flag.
    /// </summary>
    private bool apiAccessPresentReceiveFlag = false;	            //APIアクセスするかどうか
    private bool loginPresentReceiveFlag = false;

    //アイテム一括受け取り
    private Torteza.Net.ApiConnect ConnectApiPresentReceiveAll = new Torteza.Net.ApiConnect();
    /// <summary>
    /// Starts false; AccessPresentReceiveAll raises it together with the login flag.
    /// </summary>
    private bool apiAccessPresentReceiveAllFlag = false;	        //APIアクセスするかどうか
    private bool loginPresentReceiveAllFlag = false;
    //---------------------------------------------
    // 関数

    public class Present
    {
        /// <summary>
        /// Both lists are rebuilt from scratch by their own responses and are never merged across
        /// pages.
        /// </summary>
        public List<Presents> PresentList = new List<Presents>();
        public List<Receiveds> ReceivedList = new List<Receiveds>();
        /// <summary>
        /// Taken from page_size and page in the list response, with 1 passed as the fallback for
        /// each.
        /// </summary>
        public int pageSize;
        public int page = 1;
    }

    //プレゼントBoxの構造体
    public class Presents
    {
        public int ID;
        public int itemID;
        public int itemType;
        public int cnt;
        public string createdAt;
        public int receivableSeconds;
        public int isNew;
        public string message;
        /// <summary>
        /// Stays empty unless the entry has mng_id; avatarCategory and rarity likewise stay 0 when
        /// their keys are missing.
        /// </summary>
        public string mngID = string.Empty;
        public int avatarCategory;
        public int rarity;
    }

    //プレゼント受け取り履歴
    public class Receiveds
    {
        public int itemID;
        public int itemType;
        public int cnt;
        public string message;
        public string createdAt;
        /// <summary>
        /// Only history entries carry received_at; list entries carry receivable_seconds instead.
        /// </summary>
        public string receivedAt;
        public string mngID = string.Empty;
        public int avatarCategory;
        public int rarity;
    }

    public class PresentReceive
    {
        public int result;
        /// <summary>
        /// Set from err_max_number_item; in a single receive, the presence of this key also gates
        /// all the other parsing.
        /// </summary>
        public int errMaxNumberItem;
        public string receivedAt;
        public int gameMoney;
        public int stamina;
        public int maxStamina;
        public int coin;
        public int freeCoin;
        public int totalCoin;
        /// <summary>
        /// Holds the presents just received; whether it has any entries decides between the receipt
        /// popup and the error popup.
        /// </summary>
        public List<PresentItem> ItemList = new List<PresentItem>();
    }

    public class PresentItem
    {
        public int itemID;
        public int itemType;
        public int itemCnt;
        public string mngID = string.Empty;
        public int avatarCategory;
        public int rarity;
    }

    //プレゼントボックス, ライト背景の有無
    static bool UiDarkFlag = true;

    /// <summary>
    /// Only the first callback is kept; later calls are ignored until it is used or OnDestroy clears it.
    /// </summary>
    public static void SetPresentBoxCloseCallback(System.Action _PresentBoxCloseCallback)
    {
        // The null check keeps the first registered callback; only OnPresentBoxClose, myDestroy
        // and OnDestroy set it back to null.
        if (PresentBoxCloseCallback == null)
        {
            PresentBoxCloseCallback = _PresentBoxCloseCallback;
        }
    }
    /// <summary>
    /// Awake reads the flag once, so it must be set before the box is instantiated. Example:
    /// SetUiDarkFlag(false) makes the next box's Awake disable UiDark, and destroying that box sets
    /// the flag back to true, so a later box is dark again.
    /// </summary>
    public static void SetUiDarkFlag(bool _UiDarkFlag)
    {
        UiDarkFlag = _UiDarkFlag;
    }

    //--------------------------　プレゼントBOXアクセス　　---------------------------
    public void AccessPresentBox()
    {
        // Replacing the connection and raising both flags makes the next Update send a new list
        // request for the current selectPresentPage.
        ConnectApiPresentBox = new Torteza.Net.ApiConnect();
        apiAccessPresentBoxFlag = true;
        loginPresentBoxFlag = true;
    }
    //プレゼントBOX受信
    void ApiAccessPresentBox()
    {
        // Polled from Start and from every Update; it does nothing until a list request is
        // pending.
        if (apiAccessPresentBoxFlag == true)
        {
            //アクセスが完了するまでUpdateを回し続ける
            if (ConnectApiPresentBox.IsDone == false)
            {
                // While the account is not logged on, nothing is sent and the check repeats on the
                // next frame; the login flag drops right after sending, so the request goes out
                // only once.
                if (Account.Controller.IsLogon() && loginPresentBoxFlag)
                {
                    loginPresentBoxFlag = false;
                    ConnectApiPresentBox.Init(Web.ApiUrl.API_ID.LOBBY_PRESENT_LIST, true);


                    ConnectApiPresentBox.AddPostParam("page", selectPresentPage);                   //現在のページ
                    ConnectApiPresentBox.Start(true, true);
                }

            }
            //受信終了
            else
            {
                // Cleared before parsing, so the list holds only the page just received, and ends
                // up empty when presents is missing from the response.
                PresentData.PresentList.Clear();

                //通信した値を格納する
                string json = ConnectApiPresentBox.ResponseJson;
                IDictionary jdata = (IDictionary)MiniJSON.Json.Deserialize(json);

                PresentData.page = Torteza.JsonAccessor.TryGetValueJ(jdata, "page", 1);
                PresentData.pageSize = Torteza.JsonAccessor.TryGetValueJ(jdata, "page_size", 1);
                // presents is an object keyed by entry, and each value that is not itself an
                // object is skipped.
                IDictionary jPresents = (IDictionary)jdata["presents"];

                if (jPresents != null)
                {
                    foreach (var key in jPresents.Keys)
                    {
                        string sKey = key.ToString();
                        IDictionary Present = jPresents[sKey] as IDictionary;

                        if (Present == null)
                        {
                            continue;
                        }

                        Presents presents = new Presents();
                        presents.ID = Torteza.JsonAccessor.TryGetValueJ(Present, "id", 0);
                        presents.itemID = Torteza.JsonAccessor.TryGetValueJ(Present, "item_id", 0);
                        presents.itemType = Torteza.JsonAccessor.TryGetValueJ(Present, "item_type", 0);
                        presents.cnt = Torteza.JsonAccessor.TryGetValueJ(Present, "cnt", 0);
                        presents.createdAt = Torteza.JsonAccessor.TryGetValueJ(Present, "created_at", string.Empty);
                        presents.receivableSeconds = Torteza.JsonAccessor.TryGetValueJ(Present, "receivable_seconds", 0);
                        presents.isNew = Torteza.JsonAccessor.TryGetValueJ(Present, "is_new", 0);
                        presents.message = Torteza.JsonAccessor.TryGetValueJ(Present, "message", string.Empty);

                        // Optional keys are read only when present, so missing ones leave the
                        // class defaults in place.
                        if(Present.Contains("mng_id"))
                        {
                            presents.mngID = Torteza.JsonAccessor.TryGetValueJ(Present, "mng_id", string.Empty);
                        }
                        if(Present.Contains("avatar_category"))
                        {
                            presents.avatarCategory = Torteza.JsonAccessor.TryGetValueJ(Present, "avatar_category", 0);
                        }
                        if(Present.Contains("rarity"))
                        {
                            presents.rarity = Torteza.JsonAccessor.TryGetValueJ(Present, "rarity", 0);
                        }
                        PresentData.PresentList.Add(presents);
                    }
                }
                apiAccessPresentBoxFlag = false;
                // On the first load both page values are 1, so the box popup opens. When the user
                // moves to page 2, selectPresentPageBefore is still 1, so the popup is not
                // reopened and only BoxPopup.Init redraws it; afterwards selectPresentPageBefore
                // becomes 2.
                if (selectPresentPageBefore == selectPresentPage)
                {
                    OpenPopup(PresentBox.Popup.PRESENT_BOX_POPUP);
                }
                selectPresentPageBefore = selectPresentPage;
                // Init runs after PresentData is filled and the page values are updated, so the
                // popup reads the new page.
                BoxPopup.Init();
            }
        }
    }
    //-----------------------------------------------------------------------------


    //------------------------　プレゼント受け取り履歴受信　---------------------------
    public void AccessPresentHistory()
    {
        // Replacing the connection and raising both flags makes the next Update send a fresh
        // history request, which carries no page parameter.
        ConnectApiPresentHistory = new Torteza.Net.ApiConnect();
        apiAccessPresentHistoryFlag = true;
        loginPresentHistoryFlag = true;
    }
    private void ApiAccessPresentHistory()
    {
        if (apiAccessPresentHistoryFlag == true)
        {
            //アクセスが完了するまでUpdateを回し続ける
            if (ConnectApiPresentHistory.IsDone == false)
            {
                // The same logon gate as the list request: the send waits for logon and happens
                // only once per Access call.
                if (Account.Controller.IsLogon() && loginPresentHistoryFlag)
                {
                    loginPresentHistoryFlag = false;
                    ConnectApiPresentHistory.Init(Web.ApiUrl.API_ID.LOBBY_PRESENT_LIST_RECEIVE, true);
                    ConnectApiPresentHistory.Start(true, true);
                }

            }
            //受信終了
            else
            {
                // Cleared first, so only the entries of this response remain.
                PresentData.ReceivedList.Clear();

                //通信した値を格納する
                string json = ConnectApiPresentHistory.ResponseJson;
                IDictionary jdata = (IDictionary)MiniJSON.Json.Deserialize(json);
                IDictionary jReceiveds = (IDictionary)jdata["receiveds"];

                if (jReceiveds != null)
                {
                    foreach (var key in jReceiveds.Keys)
                    {
                        string sKey = key.ToString();

                        IDictionary Receiveds = jReceiveds[sKey] as IDictionary;

                        if (Receiveds == null)
                        {
                            continue;
                        }
                        // Wallet and stamina keys inside an entry are pushed to Header as soon as
                        // they are met, so when several entries carry them, the one enumerated
                        // last wins.
                        if (Receiveds.Contains("game_money"))
                        {
                            Header.GetInstance().SetGameMoney(Torteza.JsonAccessor.TryGetValueJ(Receiveds, "game_money", 0));
                        }
                        if (Receiveds.Contains("stamina"))
                        {
                            Header.GetInstance().SetStamina(Torteza.JsonAccessor.TryGetValueJ(Receiveds, "stamina", 0));
                        }
                        if (Receiveds.Contains("max_stamina"))
                        {
                            // The current maximum is saved to beforeStaminaMax before Header takes
                            // the entry's value.
                            beforeStaminaMax = Header.GetInstance().GetStaminaMax();
                            Header.GetInstance().SetStaminaMax(Torteza.JsonAccessor.TryGetValueJ(Receiveds, "max_stamina", 0));
                        }
                        if (Receiveds.Contains("total_coin"))
                        {
                            Header.GetInstance().SetTotalCoin(Torteza.JsonAccessor.TryGetValueJ(Receiveds, "total_coin", 0));
                        }
                        Receiveds receiveds = new Receiveds();
                        receiveds.itemID = Torteza.JsonAccessor.TryGetValueJ(Receiveds, "item_id", 0);
                        receiveds.itemType = Torteza.JsonAccessor.TryGetValueJ(Receiveds, "item_type", 0);
                        receiveds.cnt = Torteza.JsonAccessor.TryGetValueJ(Receiveds, "cnt", 0);
                        receiveds.message = Torteza.JsonAccessor.TryGetValueJ(Receiveds, "message", string.Empty);
                        receiveds.createdAt = Torteza.JsonAccessor.TryGetValueJ(Receiveds, "created_at", string.Empty);
                        receiveds.receivedAt = Torteza.JsonAccessor.TryGetValueJ(Receiveds, "received_at", string.Empty);

                        if(Receiveds.Contains("mng_id"))
                        { 
                            receiveds.mngID = Torteza.JsonAccessor.TryGetValueJ(Receiveds, "mng_id", string.Empty);
                        }
                        if(Receiveds.Contains("avatar_category"))
                        { 
                            receiveds.avatarCategory = Torteza.JsonAccessor.TryGetValueJ(Receiveds, "avatar_category", 0);
                        }
                        if(Receiveds.Contains("rarity"))
                        { 
                            receiveds.rarity = Torteza.JsonAccessor.TryGetValueJ(Receiveds, "rarity", 0);
                        }
                        PresentData.ReceivedList.Add(receiveds);
                    }
                }

                apiAccessPresentHistoryFlag = false;
                // The history popup opens after every history response, even an empty one, and
                // then Init fills it from ReceivedList.
                OpenPopup(PresentBox.Popup.PRESENT_HISTORY_POPUP);
                HistoryPopup.Init();
            }
        }
    }
    //-----------------------------------------------------------------------------


    //--------------------------　プレゼント受け取り　　---------------------------
    public void AccessPresentReceive()
    {
        // Replacing the connection and raising both flags makes the next Update send a receive
        // request for whatever selectPresentID holds at that moment.
        ConnectApiPresentReceive = new Torteza.Net.ApiConnect();

        apiAccessPresentReceiveFlag = true;
        loginPresentReceiveFlag = true;
    }
    //プレゼント受け取り受信
    void ApiAccessPresentReceive()
    {
        if (apiAccessPresentReceiveFlag == true)
        {
            //アクセスが完了するまでUpdateを回し続ける
            if (ConnectApiPresentReceive.IsDone == false)
            {
                // beforeStamina and beforeStaminaMax are read from Header before sending, because
                // the response may overwrite both values.
                if (Account.Controller.IsLogon() && loginPresentReceiveFlag)
                {
                    //　スタミナ情報を受信する
                    beforeStamina = Header.GetInstance().GetStamina();
                    beforeStaminaMax = Header.GetInstance().GetStaminaMax();

                    loginPresentReceiveFlag = false;
                    ConnectApiPresentReceive.Init(Web.ApiUrl.API_ID.LOBBY_PRESENT_RECEIVE, true);

                    // all=0 together with id selects a single present; the receive-all request
                    // uses the same API with all=1 and no id.
                    ConnectApiPresentReceive.AddPostParam("all", 0);
                    ConnectApiPresentReceive.AddPostParam("id", selectPresentID);
                    ConnectApiPresentReceive.Start(true, true);
                    // The indicator opened here is closed after the response is parsed, on both
                    // the receipt path and the error path.
                    GameManager.OpenIndicator();

                }

            }
            //受信終了
            else
            {
                PreReceive.ItemList.Clear();

                //通信した値を格納する
                string json = ConnectApiPresentReceive.ResponseJson;
                IDictionary jdata = MiniJSON.Json.Deserialize(json) as IDictionary;

                // All parsing below depends on err_max_number_item being in the response; without
                // it, ItemList stays empty and the error popup opens.
                if (jdata.Contains("err_max_number_item"))
                {
                    PreReceive.errMaxNumberItem = Torteza.JsonAccessor.TryGetValueJ(jdata, "err_max_number_item", 0);
                    if (jdata.Contains("game_money"))
                    {
                        Header.GetInstance().SetGameMoney(Torteza.JsonAccessor.TryGetValueJ(jdata, "game_money", 0));
                    }
                    if (jdata.Contains("stamina"))
                    {
                        Header.GetInstance().SetStamina(Torteza.JsonAccessor.TryGetValueJ(jdata, "stamina", 0));
                    }
                    if (jdata.Contains("max_stamina"))
                    {
                        Header.GetInstance().SetStaminaMax(Torteza.JsonAccessor.TryGetValueJ(jdata, "max_stamina", 0));
                    }
                    if (jdata.Contains("coin"))
                    {
                        Header.GetInstance().SetCoin(Torteza.JsonAccessor.TryGetValueJ(jdata, "coin", 0));
                    }
                    if (jdata.Contains("free_coin"))
                    {
                        Header.GetInstance().SetFreeCoin(Torteza.JsonAccessor.TryGetValueJ(jdata, "free_coin", 0));
                    }
                    if (jdata.Contains("total_coin"))
                    {
                        Header.GetInstance().SetTotalCoin(Torteza.JsonAccessor.TryGetValueJ(jdata, "total_coin", 0));
                    }
                    // Writes the footer's board parts value and then refreshes its icon, in that
                    // order, so the icon reflects the new value.
                    if (jdata.Contains("exist_be_able_get_board_parts"))
                    {
                        Footer.GetInstance().getFooterApi().FooterData.existBeAbleGetBoardParts = Torteza.JsonAccessor.TryGetValueJ(jdata, "exist_be_able_get_board_parts", 0);
                        Footer.GetInstance().getFooterApi().SetAbirityBordIconExc();
                    }

                    // StaminaRecovery is cleared whenever recovery_list is present in the
                    // response, and rebuilt from its object entries.
                    if (jdata.Contains("recovery_list"))
                    {
                        StaminaRecovery.Clear();
                        if (!jdata.Contains("false"))
                        {
                            IDictionary RecoveryList = jdata["recovery_list"] as IDictionary;
                            if (RecoveryList != null)
                            {
                                foreach (var key in RecoveryList.Keys)
                                {
                                    string sKey = key.ToString();

                                    IDictionary StaminaRecover = RecoveryList[sKey] as IDictionary;

                                    if (StaminaRecover == null)
                                    {
                                        continue;
                                    }
                                    Header.StaminaAutoRecovery staminaRecovery = new Header.StaminaAutoRecovery();

                                    // Each recovery field is read only when its key exists, so a
                                    // missing key leaves that field at its default.
                                    if (StaminaRecover.Contains("end_seconds"))
                                    {
                                        staminaRecovery.endSeconds = Torteza.JsonAccessor.TryGetValueJ(StaminaRecover, "end_seconds", 0);
                                    }
                                    if (StaminaRecover.Contains("end_stamina"))
                                    {
                                        staminaRecovery.endStamina = Torteza.JsonAccessor.TryGetValueJ(StaminaRecover, "end_stamina", 0);
                                    }
                                    if (StaminaRecover.Contains("speed"))
                                    {
                                        staminaRecovery.speed = Torteza.JsonAccessor.TryGetValueJ(StaminaRecover, "speed", 0);
                                    }

                                    // Each entry records Time.realtimeSinceStartup at parse time,
                                    // which gives later code the moment this response was handled.
                                    staminaRecovery.startRealtimeSinceStartup = Time.realtimeSinceStartup;
                                    StaminaRecovery.Add(staminaRecovery);
                                }
                            }
                        }
                    }
                    //受け取ったプレゼントがある場合
                    IDictionary jReceiveds = (IDictionary)jdata["receiveds"];
                    // receivedAt is updated only when receiveds is present, so an earlier value
                    // can remain otherwise.
                    if (jReceiveds != null)
                    {
                        PreReceive.receivedAt = Torteza.JsonAccessor.TryGetValueJ(jdata, "received_at", string.Empty);
                        foreach (var key in jReceiveds.Keys)
                        {
                            string sKey = key.ToString();

                            IDictionary receivedPresent = jReceiveds[sKey] as IDictionary;

                            if (receivedPresent == null)
                            {
                                continue;
                            }

                            PresentItem presentItem = new PresentItem();

                            presentItem.itemID = Torteza.JsonAccessor.TryGetValueJ(receivedPresent, "item_id", 0);
                            presentItem.itemType = Torteza.JsonAccessor.TryGetValueJ(receivedPresent, "item_type", 0);
                            // The count comes from item_cnt here, while list and history entries
                            // use cnt.
                            presentItem.itemCnt = Torteza.JsonAccessor.TryGetValueJ(receivedPresent, "item_cnt", 0);

                            if(receivedPresent.Contains("mng_id"))
                            { 
                                presentItem.mngID = Torteza.JsonAccessor.TryGetValueJ(receivedPresent, "mng_id", string.Empty);
                            }
                            if(receivedPresent.Contains("avatar_category"))
                            { 
                                presentItem.avatarCategory = Torteza.JsonAccessor.TryGetValueJ(receivedPresent, "avatar_category", 0);
                            }
                            if(receivedPresent.Contains("rarity"))
                            { 
                                presentItem.rarity = Torteza.JsonAccessor.TryGetValueJ(receivedPresent, "rarity", 0);
                            }

                            PreReceive.ItemList.Add(presentItem);
                        }
                    }
                }

                apiAccessPresentReceiveFlag = false;
                // Example: a response with two entries in receiveds gives a count of 2 and the
                // receipt popup, while a response without err_max_number_item or without receiveds
                // gives 0 and the error popup.
                if (PreReceive.ItemList.Count > 0)
                {
                    OpenPopup(PresentBox.Popup.PRESENT_RECEIPT_POPUP);
                    // Init runs after the popup is opened and after ItemList is complete.
                    HistoryReceipt.Init();
                }
                else
                {
                    OpenPopup(PresentBox.Popup.PRESENT_RECEIPT_ERROR_POPUP);
                }

                GameManager.CloseIndicator();
            }
        }
    }
    //-----------------------------------------------------------




    //-------------------　プレゼント一括受け取り　　------------------------
    public void AccessPresentReceiveAll()
    {
        // Replacing the connection and raising both flags makes the next Update send one request
        // that receives every present.
        ConnectApiPresentReceiveAll = new Torteza.Net.ApiConnect();

        apiAccessPresentReceiveAllFlag = true;
        loginPresentReceiveAllFlag= true;
    }
    //プレゼント一括受け取り受信
    void ApiAccessPresentReceiveAll()
    {
        if (apiAccessPresentReceiveAllFlag == true)
        {
            //アクセスが完了するまでUpdateを回し続ける
            if (ConnectApiPresentReceiveAll.IsDone == false)
            {
                // As in the single receive, stamina is read before sending and the login flag
                // drops right after, so the request goes out once.
                if (Account.Controller.IsLogon() && loginPresentReceiveAllFlag)
                {
                    //　スタミナ情報を受信する
                    beforeStamina = Header.GetInstance().GetStamina();
                    beforeStaminaMax = Header.GetInstance().GetStaminaMax();

                    loginPresentReceiveAllFlag = false;
                    ConnectApiPresentReceiveAll.Init(Web.ApiUrl.API_ID.LOBBY_PRESENT_RECEIVE, true);

                    ConnectApiPresentReceiveAll.AddPostParam("all", 1);
                    ConnectApiPresentReceiveAll.Start(true, true);
                    GameManager.OpenIndicator();
                }

            }
            //受信終了
            else
            {
                PreReceive.ItemList.Clear();

                //通信した値を格納する
                string json = ConnectApiPresentReceiveAll.ResponseJson;
                IDictionary jdata = MiniJSON.Json.Deserialize(json) as IDictionary;
                // Unlike the single receive, errMaxNumberItem is always assigned here, and the
                // other keys are read whether or not err_max_number_item is present.
                PreReceive.errMaxNumberItem = Torteza.JsonAccessor.TryGetValueJ(jdata, "err_max_number_item", 0);
                if(jdata.Contains("game_money"))
                { 
                    Header.GetInstance().SetGameMoney(Torteza.JsonAccessor.TryGetValueJ(jdata, "game_money", 0));
                }
                if(jdata.Contains("stamina"))
                { 
                    Header.GetInstance().SetStamina(Torteza.JsonAccessor.TryGetValueJ(jdata, "stamina", 0));
                }
                if(jdata.Contains("max_stamina"))
                { 
                    Header.GetInstance().SetStaminaMax(Torteza.JsonAccessor.TryGetValueJ(jdata, "max_stamina", 0));
                }
                if(jdata.Contains("coin"))
                { 
                    Header.GetInstance().SetCoin(Torteza.JsonAccessor.TryGetValueJ(jdata, "coin", 0));
                }
                if(jdata.Contains("free_coin"))
                { 
                    Header.GetInstance().SetFreeCoin(Torteza.JsonAccessor.TryGetValueJ(jdata, "free_coin", 0));
                }
                if(jdata.Contains("total_coin"))
                { 
                    Header.GetInstance().SetTotalCoin(Torteza.JsonAccessor.TryGetValueJ(jdata, "total_coin", 0));

                }
                if(jdata.Contains("exist_be_able_get_board_parts"))
                {
                    Footer.GetInstance().getFooterApi().FooterData.existBeAbleGetBoardParts = Torteza.JsonAccessor.TryGetValueJ(jdata, "exist_be_able_get_board_parts", 0);
                    Footer.GetInstance().getFooterApi().SetAbirityBordIconExc();
                }
                // The same recovery handling as the single receive: the list is cleared whenever
                // recovery_list is present, then rebuilt with the parse-time clock.
                if(jdata.Contains("recovery_list"))
                {
                    StaminaRecovery.Clear();
                    if (!jdata.Contains("false"))
                    {
                        IDictionary RecoveryList = jdata["recovery_list"] as IDictionary;
                        if (RecoveryList != null)
                        {
                            foreach (var key in RecoveryList.Keys)
                            {
                                string sKey = key.ToString();

                                IDictionary StaminaRecover = RecoveryList[sKey] as IDictionary;

                                if (StaminaRecover == null)
                                {
                                    continue;
                                }
                                Header.StaminaAutoRecovery staminaRecovery = new Header.StaminaAutoRecovery();

                                if (StaminaRecover.Contains("end_seconds"))
                                {
                                    staminaRecovery.endSeconds = Torteza.JsonAccessor.TryGetValueJ(StaminaRecover, "end_seconds", 0);
                                }
                                if(StaminaRecover.Contains("end_stamina"))
                                {
                                    staminaRecovery.endStamina = Torteza.JsonAccessor.TryGetValueJ(StaminaRecover, "end_stamina", 0);
                                }
                                if(StaminaRecover.Contains("speed"))
                                {
                                    staminaRecovery.speed = Torteza.JsonAccessor.TryGetValueJ(StaminaRecover, "speed", 0);
                                }
                                staminaRecovery.startRealtimeSinceStartup = Time.realtimeSinceStartup;
                                StaminaRecovery.Add(staminaRecovery);

                            }
                        }
                    }
                }
                //受け取ったプレゼントがある場合
                IDictionary jReceiveds = (IDictionary)jdata["receiveds"];
                // Each object entry of receiveds becomes a PresentItem; receivedAt is not read on
                // this path.
                if (jReceiveds != null)
                {
                    foreach (var key in jReceiveds.Keys)
                    {
                        string sKey = key.ToString();

                        IDictionary receivedPresent = jReceiveds[sKey] as IDictionary;

                        if (receivedPresent == null)
                        {
                            continue;
                        }

                        PresentItem presentItem = new PresentItem();

                        presentItem.itemID = Torteza.JsonAccessor.TryGetValueJ(receivedPresent, "item_id", 0);
                        presentItem.itemType = Torteza.JsonAccessor.TryGetValueJ(receivedPresent, "item_type", 0);
                        presentItem.itemCnt = Torteza.JsonAccessor.TryGetValueJ(receivedPresent, "item_cnt", 0);
                        if(receivedPresent.Contains("mng_id"))
                        { 
                            presentItem.mngID = Torteza.JsonAccessor.TryGetValueJ(receivedPresent, "mng_id", string.Empty);
                        }
                        if(receivedPresent.Contains("avatar_category"))
                        { 
                            presentItem.avatarCategory = Torteza.JsonAccessor.TryGetValueJ(receivedPresent, "avatar_category", 0);
                        }
                        if(receivedPresent.Contains("rarity"))
                        { 
                            presentItem.rarity = Torteza.JsonAccessor.TryGetValueJ(receivedPresent, "rarity", 0);
                        }
                        PreReceive.ItemList.Add(presentItem);
                    }
                }

                apiAccessPresentReceiveAllFlag = false;
                // Example: three received entries open the receipt-all popup, and an empty or
                // missing receiveds opens the error popup.
                if (PreReceive.ItemList.Count > 0)
                {
                    OpenPopup(PresentBox.Popup.PRESENT_RECEIPT_ALL_POPUP);
                    HistoryReceiptAll.Init();
                }
                else
                {
                    OpenPopup(PresentBox.Popup.PRESENT_RECEIPT_ERROR_POPUP);
                }

                GameManager.CloseIndicator();
                // Set after every receive-all response, whichever popup was opened.
                BoxPopup.ButtonReceiptAllFlag = true;
            }
        }
    }
    //-----------------------------------------



    private void SceneLobbySet()
    {
        // Scans every loaded scene; NoticeAPI is assigned only when one of them is named Lobby and
        // a SceneRoot object exists, otherwise it keeps its previous value.
        for (int i = 0; i < UnityEngine.SceneManagement.SceneManager.sceneCount; ++i)
        {
            var scene = UnityEngine.SceneManagement.SceneManager.GetSceneAt(i);

            if (scene.name == "Lobby")
            {
                GameObject obj = GameObject.Find("SceneRoot");
                if (obj != null)
                {
                    NoticeAPI = obj.GetComponent<LobbyNoticeAPI>();
                }
            }
        }
    }

    void Awake()
    {
        // Applies the static flag that SetUiDarkFlag set before this box was created.
        UiDark.enabled = UiDarkFlag;
    }

    void Start()
    {
        // NoticeAPI is resolved first, and then one poll of the list request runs, so the request
        // can go out before the first Update.
        SceneLobbySet();
        ApiAccessPresentBox();
    }

    // Update is called once per frame
    void Update()
    {
        // All four requests are polled every frame, each gated by its own access flag and
        // connection, so more than one can be pending at once.
        ApiAccessPresentBox();      //プレゼントBOXAPI
        ApiAccessPresentHistory();  //プレゼント受け取り履歴API
        ApiAccessPresentReceive();

        ApiAccessPresentReceiveAll();
    }

    //====================================　ボタン関数　===================================
    //ポップアップ
    public void OpenPresentBoxPopup()
    {
        OpenPopup(PresentBox.Popup.PRESENT_BOX_POPUP);
    }
    public void OpenPresentHistoryPopup()
    {
        OpenPopup(PresentBox.Popup.PRESENT_HISTORY_POPUP);
    }
    public void OpenPresentReceiptPopup()
    {
        OpenPopup(PresentBox.Popup.PRESENT_RECEIPT_POPUP);
    }
    public void OpenPresentReceiptAllPopup()
    {
        OpenPopup(PresentBox.Popup.PRESENT_RECEIPT_ALL_POPUP);
    }
    public void OpenPresentReceiptErrorPopup()
    {
        OpenPopup(PresentBox.Popup.PRESENT_RECEIPT_ERROR_POPUP);
    }
    public void OpenPresentStaminaUpPopup()
    {
        OpenPopup(PresentBox.Popup.PRESENT_RECEIPT_STAMINA_UP_POPUP);
    }
    public void OpenPopup(Popup selectDialog)
    {
        // nowSelectPopup is updated only here and not in ClosePopup, so after a close it still
        // names the last popup opened; OnBackKey dispatches on this value.
        nowSelectPopup = selectDialog;
        // The enum value is used directly as the array index.
        DialogList[(int)selectDialog].OpenDefault(null, null);
    }
    //--------------------------

    public void ClosePresentBoxPopup()
    {
        ClosePopup(PresentBox.Popup.PRESENT_BOX_POPUP);
    }
    public void ClosePresentHistoryPopup()
    {
        ClosePopup(PresentBox.Popup.PRESENT_HISTORY_POPUP);
    }
    public void ClosePresentReceiptPopup()
    {
        ClosePopup(PresentBox.Popup.PRESENT_RECEIPT_POPUP);
    }
    public void ClosePresentReceiptAllPopup()
    {
        ClosePopup(PresentBox.Popup.PRESENT_RECEIPT_ALL_POPUP);
    }
    public void ClosePresentReceiptErrorPopup()
    {
        ClosePopup(PresentBox.Popup.PRESENT_RECEIPT_ERROR_POPUP);
    }
    public void ClosePresentStaminaUpPopup()
    {
        ClosePopup(PresentBox.Popup.PRESENT_RECEIPT_STAMINA_UP_POPUP);
    }
    public void ClosePopup(Popup selectDialog)
    {
        // Closes without a completion argument, so closing a single popup never destroys the box.
        DialogList[(int)selectDialog].Close(null);
    }

    // 閉じるボタン
    public void OnPresentBoxClose()
    {
        // The close callback fires here and is cleared, so myDestroy does not fire it again.
        if(PresentBoxCloseCallback != null)
        {
            PresentBoxCloseCallback();
            PresentBoxCloseCallback = null;
        }
        // PresentReceiveCallback is cleared without being called.
        PresentReceiveCallback = null;

        // Only one dialog is closed: the box if its popup is active, otherwise the history popup;
        // if neither is active, nothing is closed and myDestroy is not passed on.
        if (BoxPopup.gameObject.activeSelf)
        {
            // myDestroy is passed as the argument to Close; it resets the static state and
            // destroys this object.
            DialogList[(int)Popup.PRESENT_BOX_POPUP].Close(myDestroy);
        }
        else if (HistoryPopup.gameObject.activeSelf)
        {
            DialogList[(int)Popup.PRESENT_HISTORY_POPUP].Close(myDestroy);
        }
    }

    /// <summary>
    /// Resets both static callbacks and UiDarkFlag before destroying the object, so the next box
    /// starts with the defaults.
    /// </summary>
    private void myDestroy()
    {
        if (PresentBoxCloseCallback != null)
        {
            PresentBoxCloseCallback();
            PresentBoxCloseCallback = null;
        }
        PresentReceiveCallback = null;

        UiDarkFlag = true;
        Destroy(gameObject);
    }

    //プレゼントBOXが生成されて、一度もアクティブにならなかった場合にOnDestroyが呼ばれる
    void OnDestroy()
    {
        // The same resets as in myDestroy, so the static state is also cleared when the object is
        // destroyed by some other route.
        UiDarkFlag = true;
        PresentBoxCloseCallback = null;
        PresentReceiveCallback = null;
    }
    //======================================================================================

    // 端末のBackKeyが押されたら
    internal void OnBackKey()
    {
        // Dispatches on nowSelectPopup; every case plays the same sound and then does what that
        // popup's own button does.
        switch (nowSelectPopup)
        {
            // プレゼントBOX
            case Popup.PRESENT_BOX_POPUP:
                Sound.GetInstance().PlaySE(Sound.SE_ID.ID_02);
                // For the box popup, the back key runs the same close path as the close button,
                // including the callback.
                OnPresentBoxClose();
                break;

            // プレゼントHistory
            case Popup.PRESENT_HISTORY_POPUP:
                Sound.GetInstance().PlaySE(Sound.SE_ID.ID_02);
                HistoryPopup.OnBtnBack();
                break;

            // プレゼントhreceipt
            case Popup.PRESENT_RECEIPT_POPUP:
                Sound.GetInstance().PlaySE(Sound.SE_ID.ID_02);
                HistoryReceipt.OnBtnOk();
                break;

            // プレゼントhreceipt All
            case Popup.PRESENT_RECEIPT_ALL_POPUP:
                Sound.GetInstance().PlaySE(Sound.SE_ID.ID_02);
                HistoryReceiptAll.OnBtnOK();
                break;
            // プレゼントError
            case Popup.PRESENT_RECEIPT_ERROR_POPUP:
                Sound.GetInstance().PlaySE(Sound.SE_ID.ID_02);
                // The error popup has no component of its own here: the lobby notice is refreshed,
                // the popup closed, and the list fetched again through AccessPresentBox.
                NoticeAPI.AccessLobbyNotice();
                ClosePopup(Popup.PRESENT_RECEIPT_ERROR_POPUP);
                AccessPresentBox();
                break;
            // プレゼントスタミナUP
            case Popup.PRESENT_RECEIPT_STAMINA_UP_POPUP:
                Sound.GetInstance().PlaySE(Sound.SE_ID.ID_02);
                // Stamina-up is reached only through OpenPresentStaminaUpPopup or OpenPopup; none
                // of the parsing paths here open it.
                StaminaUp.OnBtnOK();
                break;
        }
    }
}
