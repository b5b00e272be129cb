/*
 * Runs the coin shop screen as three polled request state machines, all stepped from Start and
 * every Update. They load the product list once, run the purchase-eligibility check started
 * through CoinBuyInfoAccess, and send the birthday update started through BirthdayInputAccess.
 * Each machine keeps an api flag that keeps it polling and a login flag that makes it send its
 * request once, after the user is logged on. The eligibility response either opens a popup on
 * BuyPopup or hands the selected product to PurchaseManager. OnBackKey steps back through popups
 * and finally closes the screen.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using System.Collections;

public class ShopCoinBuyTop : MonoBehaviour {



    [SerializeField]
    private ShopCoinBuyItemList BuyItemList;
    [SerializeField]
    private ShopCoinBuyPopup BuyPopup;
    [SerializeField]
    private GameObject CoinBuyTopPanel;

    [SerializeField]
    private GameObject CoinHistory;
    [HideInInspector]
    public GameObject instanceCoinHistory;
    private bool InstanceCoinHistoryFlag = false;

    // ------------------------------------------------------------------------
  
    // ------------------------------------------------------------------------
    [HideInInspector]
    public string selectItemProductID;
    [HideInInspector]
    public int selectItemNubmer;

    /// <summary>
    /// Sent as the "birthday" parameter and copied into the header's menu parameters once the
    /// server accepts it.
    /// </summary>
    [HideInInspector]
    public string selectBirthdayInput;

    /// <summary>
    /// The login flag lets the request be sent once; the api flag keeps ApiCoinBuyInfoAccess
    /// polling until the response or an error arrives.
    /// </summary>
    private bool loginCoinBuyInfoFlag = false;
    private bool apiCoinBuyInfoFlag = false;

    [HideInInspector]
    public int birthdayResult;
    
    private bool loginBirthdayInputFlag = false;
    private bool apiBirthdayInputFlag = false;

    /// <summary>
    /// While true, a response with is_notice equal to 1 opens the parental consent popup instead of
    /// buying. It is set back to true each time a purchase is started.
    /// </summary>
    [HideInInspector]
    public bool selectParentalConsentFlag = true;


    // ------------------------------------------------------------------------

    public class CoinBuyItem {

        public int paymentTypeID;
        public int productTypeID;
        public string locale;
        public int userCoin;
        public int respondFlag;

        /// <summary>
        /// Filled in the key order of product_data. A row's position here is both its display index
        /// and selectItemNubmer.
        /// </summary>
        public List<CoinBuyItemList> ItemList = new List<CoinBuyItemList>();

    }
    public CoinBuyItem BuyItem = new CoinBuyItem();

    public class CoinBuyItemList {

        public int productTypeID;
        public string productID;
        public string productName;
        public string productPrice;
        public int productPriceNum;
        public int addPoint;
        public int addPointFree;
        public int addPointTotal;
        public string dataText;
    }

    private Torteza.Net.ApiConnect ConnectApiCoinBuyItem = new Torteza.Net.ApiConnect();

    /// <summary>
    /// Both start true, so the list request goes out on the first frame the user is logged on.
    /// Clearing apiCoinBuyItemFlag after the response means the list loads once per screen
    /// instance.
    /// </summary>
    private bool loginCoinBuyItemFlag = true;
    private bool apiCoinBuyItemFlag = true;


    private void ApiCoinBuyItemAccess() {

        if (apiCoinBuyItemFlag) {

            if (!ConnectApiCoinBuyItem.IsDone) {

                // While the user is not logged on, nothing is sent, and the check repeats on the
                // next frame.
                if (Account.Controller.IsLogon() && loginCoinBuyItemFlag) {

                    loginCoinBuyItemFlag = false;
                    ConnectApiCoinBuyItem.Init(Web.ApiUrl.API_ID.SHOP_COIN_BUY_ITEM_LIST, true);
                    // Payment type and product type are both fixed at 1.
                    ConnectApiCoinBuyItem.AddPostParam("payment_type_id", 1);
                    ConnectApiCoinBuyItem.AddPostParam("product_type_id", 1);
                    ConnectApiCoinBuyItem.Start(true, true);
                    // The indicator opened here is closed once the connection is done, on success
                    // or failure.
                    GameManager.OpenIndicator();
                }

            } else {

                // On any state other than success nothing is parsed and BuyItemList.Init is not
                // called, so no rows are built.
                if (ConnectApiCoinBuyItem.State == Torteza.Net.ApiConnect.STATE_SUCCESS) {

                    // 成功
                    string json = ConnectApiCoinBuyItem.ResponseJson;
                    IDictionary response = (IDictionary)MiniJSON.Json.Deserialize(json);

                    // Each value under product_data that is a dictionary becomes one item; values
                    // of other kinds are skipped.
                    IDictionary itemList = (IDictionary)response ["product_data"];                    
                    if (itemList != null)
                    {
                        foreach (System.Object st in itemList.Keys)
                        {
                            string key = st.ToString();
                            IDictionary itemData = itemList [key] as IDictionary;
                            
                            if (itemData != null)
                            {
                                CoinBuyItemList Item = new CoinBuyItemList();

                                // Fields missing from an item fall back to 0 or an empty string.
                                Item.productTypeID  = Torteza.JsonAccessor.TryGetValueJ(itemData, "product_type_id",      0);
                                Item.productID      = Torteza.JsonAccessor.TryGetValueJ(itemData, "product_id",           string.Empty);
                                Item.productName    = Torteza.JsonAccessor.TryGetValueJ(itemData, "product_name",         string.Empty);
                                Item.productPrice   = Torteza.JsonAccessor.TryGetValueJ(itemData, "product_price",        string.Empty);
                                Item.productPriceNum = Torteza.JsonAccessor.TryGetValueJ(itemData, "product_price_num", 0);
                                Item.addPoint       = Torteza.JsonAccessor.TryGetValueJ(itemData, "add_point",            0);
                                Item.addPointFree   = Torteza.JsonAccessor.TryGetValueJ(itemData, "add_point_free",       0);
                                Item.addPointTotal  = Torteza.JsonAccessor.TryGetValueJ(itemData, "add_point_total",      0);
                                Item.dataText       = Torteza.JsonAccessor.TryGetValueJ(itemData, "data_text",            string.Empty);

                                BuyItem.ItemList.Add(Item);

                            }
                        }
                    }

                    // Rows are built only after the whole list is filled, since each row reads its
                    // item by index. A response without product_data still calls this with zero
                    // items, which leaves scrolling disabled.
                    BuyItemList.Init();


                }

                GameManager.CloseIndicator();
                // Clearing the flag stops all later polling of this connection.
                apiCoinBuyItemFlag = false;

            }

        }

    }

    // ------------------------------------------------------------------------

    private Torteza.Net.ApiConnect ConnectApiCoinBuyInfo = new Torteza.Net.ApiConnect();

    // ------------------------------------------------------------------------
    
    public class CoinBuyInfo {

        /// <summary>
        /// A value of -1 in ableBuyCoin or ableBuyEn is treated below as no limit of that kind.
        /// </summary>
        public int ableBuyCoin;
        public int ableBuyEn;
        public int age;
        public string birthday;
        public int buyEnThisMonth;
        public int isNotice;

    }
    public CoinBuyInfo BuyInfo = new CoinBuyInfo();

    // ------------------------------------------------------------------------
    
    public void CoinBuyInfoAccess() {

        GameManager.OpenIndicator();

        // A fresh connection resets IsDone, so the polling in ApiCoinBuyInfoAccess sends a new
        // request. The indicator opened above is closed when a response is handled or an error
        // code appears.
        ConnectApiCoinBuyInfo = new Torteza.Net.ApiConnect();

        loginCoinBuyInfoFlag = true;
        apiCoinBuyInfoFlag = true;

    }

    private void ApiCoinBuyInfoAccess() {

        if (apiCoinBuyInfoFlag) {

            if (!ConnectApiCoinBuyInfo.IsDone) {

                if (Account.Controller.IsLogon() && loginCoinBuyInfoFlag) {

                    loginCoinBuyInfoFlag = false;
                    ConnectApiCoinBuyInfo.Init(Web.ApiUrl.API_ID.SHOP_ABLE_BUY_INFO, true);                    
                    // Sends the device's local clock in the "yyyy/MM/dd HH:mm:ss" format.
                    ConnectApiCoinBuyInfo.AddPostParam("now_time", System.DateTime.Now.ToString("yyyy/MM/dd HH:mm:ss"));
                    ConnectApiCoinBuyInfo.Start(true, true);

                }

            } else {

                // Unlike the list request, this branch does not check State; the outcome rests on
                // the "result" field, which counts as 0 when missing.
                string json = ConnectApiCoinBuyInfo.ResponseJson;
                IDictionary response = MiniJSON.Json.Deserialize(json) as IDictionary;
                int resultState = Torteza.JsonAccessor.TryGetValueJ(response, "result", 0);

                if (resultState == 1) {

                    BuyInfo.ableBuyCoin     = Torteza.JsonAccessor.TryGetValueJ(response, "able_buy_coin", 0);
                    BuyInfo.ableBuyEn       = Torteza.JsonAccessor.TryGetValueJ(response, "able_buy_en", 0);
                    BuyInfo.age             = Torteza.JsonAccessor.TryGetValueJ(response, "age", 0);
                    BuyInfo.birthday        = Torteza.JsonAccessor.TryGetValueJ(response, "birthday", string.Empty);
                    BuyInfo.buyEnThisMonth  = Torteza.JsonAccessor.TryGetValueJ(response, "buy_en_this_month", 0);
                    BuyInfo.isNotice        = Torteza.JsonAccessor.TryGetValueJ(response, "is_notice", 0);

                    // The checks run in this order: an empty birthday asks for the age, then
                    // parental consent, then the coin limit and the yen limit.
                    if (string.IsNullOrEmpty(BuyInfo.birthday)) {
                        
                        // 年齢確認
                        BuyPopup.ChangePopup(ShopCoinBuyPopup.Popup.AGE_CONFIRMATION);
                        
                    } else if(BuyInfo.isNotice == 1 && selectParentalConsentFlag) {

                        BuyPopup.ChangePopup(ShopCoinBuyPopup.Popup.PARENTAL_CONSENT);

                    } else if (BuyInfo.ableBuyCoin == -1) {

                        // With no coin limit, only the yen limit applies; -1 there allows the
                        // purchase outright.
                        if (BuyInfo.ableBuyEn == -1) {
                            
                            PurchaseAccess(selectItemProductID);
                            selectParentalConsentFlag = true;

                        } else {

                            // The price may equal the limit. With ableBuyEn 3000, a product at
                            // 3000 is bought, while one at 3600 opens UPPER_LIMIT.
                            if (BuyItem.ItemList[selectItemNubmer].productPriceNum <= BuyInfo.ableBuyEn) {

                                PurchaseAccess(selectItemProductID);
                                selectParentalConsentFlag = true;

                            } else {

                                BuyPopup.ChangePopup(ShopCoinBuyPopup.Popup.UPPER_LIMIT);

                            }

                        }

                    } else if (Header.GetInstance().GetCoin() < BuyInfo.ableBuyCoin) { // 保持コイン数の確認

                        if (BuyInfo.ableBuyEn == -1) {

                            PurchaseAccess(selectItemProductID);
                            selectParentalConsentFlag = true;

                        } else {

                            if (BuyItem.ItemList[selectItemNubmer].productPriceNum <= BuyInfo.ableBuyEn) {

                                PurchaseAccess(selectItemProductID);
                                selectParentalConsentFlag = true;

                            } else {

                                BuyPopup.ChangePopup(ShopCoinBuyPopup.Popup.UPPER_LIMIT);

                            }

                        }

                    } else {

                        BuyPopup.ChangePopup(ShopCoinBuyPopup.Popup.UPPER_LIMIT);

                    }
                    
                } else {

                    if (response != null && response.Contains("error_code")) {

                    }

                }

                // Whatever the result, a completed response ends polling and closes the indicator.
                loginCoinBuyInfoFlag = false;
                apiCoinBuyInfoFlag = false;
                GameManager.CloseIndicator();

            }

            // This runs on every polled frame, even before IsDone, so a connection error also
            // stops polling and closes the indicator.
            if (ConnectApiCoinBuyInfo.ErrorCode != 0) {
                loginCoinBuyInfoFlag = false;
                apiCoinBuyInfoFlag = false;
                GameManager.CloseIndicator();
            }
        }

    }

    // ------------------------------------------------------------------------
    
    public void BirthdayInputAccess() {

        // Unlike CoinBuyInfoAccess, no indicator is opened here.
        ConnectApiBirthdayInput = new Torteza.Net.ApiConnect();

        loginBirthdayInputFlag = true;
        apiBirthdayInputFlag = true;

    }

    private Torteza.Net.ApiConnect ConnectApiBirthdayInput = new Torteza.Net.ApiConnect();

    private void ApiBirthdayInputAccess() {

        if (apiBirthdayInputFlag) {

            if (!ConnectApiBirthdayInput.IsDone) {

                if (Account.Controller.IsLogon() && loginBirthdayInputFlag) {

                    loginBirthdayInputFlag = false;
                    ConnectApiBirthdayInput.Init(Web.ApiUrl.API_ID.SHOP_BIRTHBAY_UPDATE, true);
                    ConnectApiBirthdayInput.AddPostParam("birthday", selectBirthdayInput);
                    ConnectApiBirthdayInput.Start(true, true);
                }

            } else {

                // If the state is not success, no popup changes and polling simply stops.
                if (ConnectApiBirthdayInput.State == Torteza.Net.ApiConnect.STATE_SUCCESS) {
                    // 成功

                    string json = ConnectApiBirthdayInput.ResponseJson;
                    IDictionary response = (IDictionary)MiniJSON.Json.Deserialize(json);
                    // The result is kept in a public field as well as used for the branch below.
                    birthdayResult = Torteza.JsonAccessor.TryGetValueJ(response, "result", 0);

                    if (birthdayResult == 1) {

                        // On acceptance the birthday is stored in the header. The eligibility
                        // check is rerun for the item still selected, and the popups are closed.
                        Header.GetInstance().MenuParam.birthday = selectBirthdayInput;

                        CoinBuyInfoAccess();

                        BuyPopup.ChangePopup(ShopCoinBuyPopup.Popup.END);

                    } else {

                        BuyPopup.ChangePopup(ShopCoinBuyPopup.Popup.AGE_INPUT_ERROR);

                    }

                }

                apiBirthdayInputFlag = false;

            }

        }

    }   

    // ------------------------------------------------------------------------

    public void PurchaseAccess(string productID){

        // The store purchase runs in PurchaseManager, which reports back through
        // PurchaseAccessEndCallBack.
        PurchaseManager.GetInstance().RequestPurchaseItemFromUnity(productID, PurchaseAccessEndCallBack);

    }

    public void PurchaseAccessEndCallBack(PurchaseManager.Result result){

        // The header is refreshed for every result, so the displayed coin count can update. None
        // of the cases below takes further action.
        Header.GetInstance().AccessHeader(true);

        switch (result) {
        case PurchaseManager.Result.None:
            break;
        case PurchaseManager.Result.Success:
            break;

        case PurchaseManager.Result.Failed:
            break;

        case PurchaseManager.Result.Cancel:
            break;

        default:
            break;
        }

    }

    // ------------------------------------------------------------------------

    private void Start() {

        // The first poll runs before the first Update, so a logged-on user's list request starts
        // at once.
        ApiCoinBuyItemAccess();

    }

    private void Update() {

        // The three machines are independent, and each returns early when its api flag is clear.
        ApiCoinBuyItemAccess();
        ApiCoinBuyInfoAccess();
        ApiBirthdayInputAccess();

    }

    // ------------------------------------------------------------------------
    
    public void OnCoinHistoryButton() {

        // Only one history view exists at a time. It is a child of this screen, the top panel is
        // hidden while it is open, and CoinHistoryCallback shows the panel again.
        if (instanceCoinHistory == null) {

            instanceCoinHistory = Instantiate(CoinHistory);
            instanceCoinHistory.transform.SetParent(this.gameObject.transform, false);

            CoinUseHistory.CoinUseHistoryCallback = CoinHistoryCallback;
            CoinBuyTopPanel.SetActive(false);

        }

    }

    public void CoinHistoryCallback() {
        CoinBuyTopPanel.SetActive(true);
    }


    // ------------------------------------------------------------------------

    public void OnExchangeLawButton() {

        BuyPopup.ChangePopup(ShopCoinBuyPopup.Popup.EXCHANGE_LAW);

    }

    public void OnSettlementButton() {

        BuyPopup.ChangePopup(ShopCoinBuyPopup.Popup.SETTLEMENT);

    }

    // ------------------------------------------------------------------------

    public void OnClaseButton() {

        // While PurchaseManager's isBackKey returns true, the screen is not closed.
        if (PurchaseManager.GetInstance().isBackKey()){
            return;
        }

        // Destroying this object also removes its children, including an open history view.
        Destroy(this.gameObject);

    }

    // ------------------------------------------------------------------------

    public ShopCoinBuyPopup.Popup getShopCoinBuyPopupNum() {
        return BuyPopup.nowPopup;
    }

    // ------------------------------------------------------------------------
    
    public void OnPopupBackKey() {
        BuyPopup.CloseButton();
    }


    // ------------------------------------------------------------------------

    internal void OnBackKey() {

        // A destroyed history object counts as false here, so the back key goes to the history
        // view only while it exists.
        if (instanceCoinHistory) {
            instanceCoinHistory.GetComponent<CoinUseHistory>().OnBackKey();
            return;
        }

        // AGE_CONFIRMATION moves forward to age input with sound ID_01; every other popup steps
        // back or closes with ID_02. END falls to the default case, which closes the screen. Its
        // sound still plays even when OnClaseButton returns early.
        switch (BuyPopup.nowPopup) {

        case ShopCoinBuyPopup.Popup.AGE_CONFIRMATION:
            BuyPopup.ChangePopup(ShopCoinBuyPopup.Popup.AGE_INPUT);
            Sound.GetInstance().PlaySE(Sound.SE_ID.ID_01, -1f);
            break;
        case ShopCoinBuyPopup.Popup.AGE_INPUT:
            BuyPopup.ChangePopup(ShopCoinBuyPopup.Popup.END);
            Sound.GetInstance().PlaySE(Sound.SE_ID.ID_02, -1f);
            break;
        case ShopCoinBuyPopup.Popup.AGE_INPUT_CONFIRMATION:
            BuyPopup.ChangePopup(ShopCoinBuyPopup.Popup.AGE_INPUT);
            Sound.GetInstance().PlaySE(Sound.SE_ID.ID_02, -1f);

            break;
        case ShopCoinBuyPopup.Popup.AGE_INPUT_ERROR:
            BuyPopup.ChangePopup(ShopCoinBuyPopup.Popup.AGE_INPUT);
            Sound.GetInstance().PlaySE(Sound.SE_ID.ID_02, -1f);

            break;
        case ShopCoinBuyPopup.Popup.PARENTAL_CONSENT:
            BuyPopup.ChangePopup(ShopCoinBuyPopup.Popup.PARENTAL_PERMISSION);
            Sound.GetInstance().PlaySE(Sound.SE_ID.ID_02, -1f);

            break;
        case ShopCoinBuyPopup.Popup.PARENTAL_PERMISSION:
            BuyPopup.ChangePopup(ShopCoinBuyPopup.Popup.END);
            Sound.GetInstance().PlaySE(Sound.SE_ID.ID_02, -1f);

            break;
        case ShopCoinBuyPopup.Popup.TERMS_SERVICE:
            BuyPopup.ChangePopup(ShopCoinBuyPopup.Popup.PARENTAL_CONSENT);
            Sound.GetInstance().PlaySE(Sound.SE_ID.ID_02, -1f);
            break;
        case ShopCoinBuyPopup.Popup.UPPER_LIMIT:
            BuyPopup.ChangePopup(ShopCoinBuyPopup.Popup.END);
            Sound.GetInstance().PlaySE(Sound.SE_ID.ID_02, -1f);
            break;
        case ShopCoinBuyPopup.Popup.EXCHANGE_LAW:
            BuyPopup.ChangePopup(ShopCoinBuyPopup.Popup.END);
            Sound.GetInstance().PlaySE(Sound.SE_ID.ID_02, -1f);

            break;
        case ShopCoinBuyPopup.Popup.SETTLEMENT:
            BuyPopup.ChangePopup(ShopCoinBuyPopup.Popup.END);
            Sound.GetInstance().PlaySE(Sound.SE_ID.ID_02, -1f);

            break;

        default:
            OnClaseButton();
            Sound.GetInstance().PlaySE(Sound.SE_ID.ID_02, -1f);
            break;
        }

    }

}
