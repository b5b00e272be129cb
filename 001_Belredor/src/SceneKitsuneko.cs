/*
 * Runs the kitsuneko screen: on start it attaches the shared header and footer, picks background
 * music, loads the screen's state from the server and then boots the rank-up and extension
 * sub-panels, handing them this object. The sub-panels read the public state fields and call back
 * into ExecuteGrowth, ExecuteExtension, OpenPopup, ClosePopup and OpenShopDialog. Three request
 * coroutines (info, growth, extension) share one ApiConnect and wait on the isConnecting flag, so
 * only one request is in flight at a time. Popups are children shown under one parent object,
 * chosen by PopupType. After a successful growth or extension the state is refreshed and both
 * sub-panels are rebooted so they redraw from it.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Torteza.Net;

/// <summary>
/// 稲子画面.
/// </summary>
public class SceneKitsuneko : NativeBaseScene
{
    /// <summary>
    /// The header, footer and tutorial panel are all attached under this object's transform.
    /// </summary>
    [SerializeField]
    private GameObject parentCamera;
    [SerializeField, Header("ランクアップ画面")]
    private SceneKitsunekoRankUp rankup;
    [SerializeField, Header("期間延長画面")]
    private SceneKitsunekoExtension extension;

    /// <summary>
    /// One connection object is reused by every request coroutine here; the isConnecting gate stops
    /// one request from re-initialising it while another is running.
    /// </summary>
    Torteza.Net.ApiConnect connect = new Torteza.Net.ApiConnect();

    [Header("ポップアップ")]
    [SerializeField]
    private GameObject popupObject;
    /// <summary>
    /// Indexed by the PopupType value, so the list order must match the enum: element 0 is
    /// CheckVipBonus and element 5 is ResultExtension.
    /// </summary>
    [SerializeField]
    private List<GameObject> popupList;

    [SerializeField, Header("勾玉購入画面表示関連")]
    private GameObject coinBuyObjectParent;
    [SerializeField]
    private GameObject coinBuyPrefab;
    /// <summary>
    /// Holds the open shop dialog; OpenShopDialog polls it until Unity reports the destroyed object
    /// as null.
    /// </summary>
    private GameObject coinBuyObject;

    /// <summary>
    /// Set once a request has started and cleared after its response is handled; each request
    /// coroutine waits while it is true.
    /// </summary>
    private bool isConnecting = false;
    public enum PopupType
    {
        CheckVipBonus,       //　コイン保持効果確認ポップアップ
        KitsunekoRankUp,     //　稲子ランクアップ効果増減結果ポップアップ
        CannotExtension,     //　効果延長禁止ポップアップ
        ExtensionConfirm,    //　効果延長購入確認ポップアップ
        MagatamaCountLess,   //　勾玉不足ポップアップ
        ResultExtension,     //　効果延長効果ポップアップ
    };

    [HideInInspector]
    public bool isTutorial = false;

    [HideInInspector]
    public int id = 0;
    [HideInInspector]
    public int attribute = 0;                   // 属性
    /// <summary>
    /// Remaining bonus time in seconds; BootVipBonus raises it locally, and the extension panel
    /// checks it against its cap.
    /// </summary>
    [HideInInspector]
    public int bonusRemainTime = 0;             // VIPボーナス残り時間
    [HideInInspector]
    public bool enabledVipBonus = false;        // VIPボーナスの有効フラグ
    [HideInInspector]
    public int evolutionCount = 0;              // 進化回数
    [HideInInspector]
    public int rank = 0;                        // 現在のランク
    /// <summary>
    /// Also sent as the point amount of the growth request.
    /// </summary>
    [HideInInspector]
    public int nextRankUpCount = 0;             // 次のランクアップまで必要な神使の数
    /// <summary>
    /// Replaced on each successful growth request; its rank picks the bonus effect shown in the
    /// rank-up popup.
    /// </summary>
    public KitsunekoGrowthResult growthResult;

    /// <summary>
    /// LoadKitsunekoInfo only appends to this list and the next two, so they must be cleared before
    /// a reload.
    /// </summary>
    public List<SakanaageInfo> sakanaageInfo = new List<SakanaageInfo>();    // 神使の数が入ってくる
    public List<VipBonusEffect> bonusEffectInfo = new List<VipBonusEffect>();
    public List<VipShopList> ShopCoinBuyItemList = new List<VipShopList>();
    /// <summary>
    /// Refilled only when an extension response carries an extra_reward object.
    /// </summary>
    public List<ExtraReward> extraRewardList = new List<ExtraReward>();  // 勾魂購入報酬

    /// <summary>
    /// 初期化.
    /// </summary>
    void Start()
    {
        AttachHeaderObject(parentCamera.transform);
        AttachFooterObject(parentCamera.transform);
        Header.GetInstance().SetPanelDepth(1);
        Footer.GetInstance().SetPanelDepth(1);

        // A gauge value inside 60..70 inclusive selects ID_03; for example, 65 plays ID_03 and 71
        // plays ID_02.
        if (Header.GetInstance().GetProposeGeuge() >= 60 &&
            Header.GetInstance().GetProposeGeuge() <= 70)
        {
            Sound.GetInstance().PlayBGM(Sound.BGM_ID.ID_03);
        }
        else
        {
            Sound.GetInstance().PlayBGM(Sound.BGM_ID.ID_02);
        }

        // Setup waits on a server response, so it runs as a coroutine instead of inside Start.
        StartCoroutine(CreateScene());

    }
    /// <summary>
    /// 画面の初期化.
    /// </summary>
    IEnumerator CreateScene()
    {
        if (rankup != null)
            rankup.DummyDisactive();

        // 稲子情報読み込み
        yield return StartCoroutine(LoadKitsunekoInfo());

        // The tutorial flag comes from the info response and is reset so the panel is shown once
        // per scene creation.
        if (isTutorial)
        {
            TutorialPanelController.getInstance().setTutorialPanel(TutorialPanelController.PANEL_ID_KITSUNEKO, parentCamera.transform);
            isTutorial = false;
        }

        // Sorts the loaded effects by rank in ascending order.
        bonusEffectInfo = bonusEffectInfo.OrderBy(x => x.rank).ToList();

        // Hides every popup and the popup parent before the sub-panels boot, so the screen starts
        // with no popup open.
        ClosePopup();
        if (rankup != null)
            rankup.Boot(this);
        if (extension != null)
            extension.Boot(this);

        yield return null;
    }
    /// <summary>
    /// ポップアップ表示処理.
    /// </summary>
    public GameObject OpenPopup(PopupType _type)
    {
        popupObject.SetActive(true);

        // Activates the parent before the chosen entry and returns the entry, so the caller can
        // attach button callbacks to it.
        var popup = popupList[(int)_type];
        popup.SetActive(true);

        return popup;
    }
    /// <summary>
    /// ポップアップを非表示にする
    /// </summary>
    public void ClosePopup()
    {
        // Deactivates every entry and then the parent; OnBackKey treats an active parent as "a
        // popup is open".
        foreach (var popup in popupList)
        {
            popup.SetActive(false);
        }
        popupObject.SetActive(false);
    }
    /// <summary>
    /// 勾玉購入画面を開く
    /// </summary>
    public IEnumerator OpenShopDialog()
    {
        ClosePopup();

        // The dialog is placed under its parent with a reset local position and scale.
        coinBuyObject = GameObject.Instantiate(coinBuyPrefab);
        coinBuyObject.transform.parent = coinBuyObjectParent.transform;
        coinBuyObject.transform.localPosition = Vector3.zero;
        coinBuyObject.transform.localScale = Vector3.one;

        // Waits until the dialog destroys itself, then rebuilds the extension panel so its coin
        // label and item list are refreshed.
        while (coinBuyObject != null)
        {
            yield return null;
        }

        extension.Reboot(this);

        yield break;
    }


    /// <summary>
    /// 延長実行依頼.
    /// </summary>
    public void ExecuteExtension(VipShopList _shop)
    {
        StartCoroutine(Co_ExecuteExtension(_shop));
    }
    IEnumerator Co_ExecuteExtension(VipShopList _shop)
    {
        // BootVipBonus reports its outcome through bootIsSuccess; the confirm popup is closed
        // whether it succeeded or not.
        yield return StartCoroutine(BootVipBonus(_shop));

        ClosePopup();

        if (bootIsSuccess)
        {
            var popup = OpenPopup(PopupType.ResultExtension);

            var pop = popup.GetComponent<KitsunekoPopupOnlyButton>();
            if (pop != null)
                pop.callbackDecide = ClosePopup;

            // The result popup's button calls ClosePopup, which deactivates it and ends this wait;
            // both panels are then rebooted with the new remaining time.
            while (popup.activeSelf)
                yield return null;
            rankup.Reboot(this);
            extension.Reboot(this);
        }
    }
    // 実行
    public void ExecuteGrowth()
    {
        StartCoroutine(Co_ExecuteGrowth());
    }
    IEnumerator Co_ExecuteGrowth()
    {
        // Sends the whole amount still needed for the next rank; on a failed request nothing is
        // animated or shown.
        yield return StartCoroutine(KitsunekoGrowth(nextRankUpCount));
        if (connect.State != ApiConnect.STATE_SUCCESS)
        {
            yield break;
        }

        yield return StartCoroutine(rankup.PlayRankUpAnimation());

        var resultPopup =  OpenPopup(PopupType.KitsunekoRankUp);
        var pop = resultPopup.GetComponent<KitsunekoPopupCheckBonus>();
        if (pop != null)
        {
            // Find returns null if no effect has the new rank.
            VipBonusEffect effect = bonusEffectInfo.Find(x => x.rank == growthResult.rank);
            pop.Boot(effect);
            // Pressing OK reloads the screen state and redraws both panels.
            pop.callbackOk = Co_CloseResultPopup;
        }
    }
    private void Co_CloseResultPopup()
    {
        StartCoroutine(CloseResultPopup());
    }
    IEnumerator CloseResultPopup()
    {
        // The three lists are cleared because LoadKitsunekoInfo appends to them; without this step
        // every entry would appear twice after a rank-up.
        ClosePopup();

        // 情報をクリア
        sakanaageInfo.Clear();
        bonusEffectInfo.Clear();
        ShopCoinBuyItemList.Clear();

        yield return StartCoroutine(LoadKitsunekoInfo());

        rankup.Reboot(this);
        extension.Reboot(this);
    }
    /// <summary>
    /// 戻るボタン押下.
    /// </summary>
    public void OnBackButton()
    {
        // Fades to black over 0.15 seconds and changes to the lobby scene in the fade callback.
        GameManager.PlayFade(GameManager.Fade.BlackOut, 0.15f, () =>
        {
            GameManager.ChangeScene(GameManager.Scene.Lobby, GameManager.Fade.None, 0.5f, 0, true);
        });
    }
    /// <summary>
    /// バックキー押下.
    /// </summary>
    public override void OnBackKey()
    {
        // The header handles the key first, then an open popup is closed; the scene is left only
        // when neither applies.
        if ( OnBackKeyHeader() ){ return; }

        if (popupObject.activeSelf)
        {
            ClosePopup();
            return;
        }

        OnBackButton();
    }

    // 稲子情報取得
    IEnumerator LoadKitsunekoInfo()
    {
        // Waits until the user is logged on and no other request is running; nothing yields
        // between the loop exit and setting isConnecting, so two coroutines on Unity's main thread
        // cannot both get past this gate.
        while ( Account.Controller.IsLogon() == false || isConnecting ) { yield return 0; }
        connect.Init(Web.ApiUrl.API_ID.KITSUNEKO_INFO, true);
        connect.Start(true, true);
        isConnecting = true;
        // The indicator opened here is closed at the end of the method whether or not the request
        // succeeded.
        GameManager.OpenIndicator();

        while ( !connect.IsDone ) { yield return 0; }
        if ( connect.State == ApiConnect.STATE_SUCCESS )
        {
            //受信文字列
            string jsonStr = connect.ResponseJson;
            IDictionary data = (IDictionary)MiniJSON.Json.Deserialize(jsonStr);

            if (data != null)
            {
                // Flag fields are numbers where 1 means true and any other value means false.
                isTutorial = int.Parse(data["is_tutorial"].ToString()) == 1;
                id = int.Parse(data["id"].ToString());
                attribute = int.Parse(data["attribute"].ToString());
                bonusRemainTime = int.Parse(data["bonus_effects_seconds"].ToString());
                enabledVipBonus = int.Parse(data["enabled_vip_bonus"].ToString()) == 1;
                evolutionCount = int.Parse(data["evolution_cnt"].ToString());
                nextRankUpCount = int.Parse(data["next_rank_up_exp"].ToString());
                rank = int.Parse(data["rank"].ToString());

                IDictionary dic = MiniJSON.Json.Deserialize(jsonStr) as IDictionary;
                if (dic != null)
                {
                    // 神使の情報を取得
                    if (dic.Contains("kitsuneko_point"))
                    {
                        IDictionary sakaageDic = dic["kitsuneko_point"] as IDictionary;
                        if (sakaageDic != null)
                        {
                            // Adds one entry for each key of the object; the key text itself is
                            // not used.
                            foreach (string sakaageStr in sakaageDic.Keys)
                            {
                                IDictionary sakaageInfo = sakaageDic[sakaageStr] as IDictionary;
                                if (sakaageInfo != null)
                                {
                                    SakanaageInfo info = new SakanaageInfo();
                                    info.type = int.Parse(sakaageInfo["type"].ToString());
                                    info.count = int.Parse(sakaageInfo["cnt"].ToString());

                                    this.sakanaageInfo.Add(info);
                                }
                            }
                        }
                    }

                    // 勾魂のエフェクト情報を取得
                    if (dic.Contains("bonus_effects"))
                    {
                        IDictionary bonusDic = dic["bonus_effects"] as IDictionary;
                        if (bonusDic != null)
                        {
                            foreach (string bonusStr in bonusDic.Keys)
                            {
                                IDictionary bonusInfo = bonusDic[bonusStr] as IDictionary;

                                if (bonusInfo != null)
                                {
                                    VipBonusEffect bonus = new VipBonusEffect();
                                    List<VipBonusEffectInfo> effList = new List<VipBonusEffectInfo>();
                                    bonus.rank = int.Parse(bonusInfo["rank"].ToString());

                                    IDictionary effectDic = bonusInfo["effects"] as IDictionary;
                                    if (effectDic != null)
                                    {
                                        foreach (string effectStr in effectDic.Keys)
                                        {
                                            IDictionary effectInfo = effectDic[effectStr] as IDictionary;

                                            if (effectInfo != null)
                                            {
                                                VipBonusEffectInfo effect = new VipBonusEffectInfo();
                                                effect.type = int.Parse(effectInfo["type"].ToString());

                                                // An effect of type 1 carries a fractional value,
                                                // such as "1.5", stored in valueFloat; any other
                                                // type is parsed as an int into value.
                                                if (effect.type == 1)
                                                {
                                                    effect.valueFloat = float.Parse(effectInfo["value"].ToString());
                                                }
                                                else
                                                {
                                                    effect.value = int.Parse(effectInfo["value"].ToString());
                                                }
                                                effList.Add(effect);
                                            }
                                        }
                                    }
                                    bonus.effects = effList;
                                    bonusEffectInfo.Add(bonus);
                                }
                            }
                        }
                    }

                    // 勾魂購入情報を取得
                    if (dic.Contains("shop_list"))
                    {
                        IDictionary shopDic = dic["shop_list"] as IDictionary;
                        if (shopDic != null)
                        {
                            foreach (string shopStr in shopDic.Keys)
                            {
                                IDictionary shopInfo = shopDic[shopStr] as IDictionary;

                                if (shopInfo != null)
                                {
                                    VipShopList shop = new VipShopList();
                                    // add_hour is used later both in the cap check and to extend
                                    // bonusRemainTime; charged_cnt is the coin price.
                                    shop.addHour = int.Parse(shopInfo["add_hour"].ToString());
                                    shop.chargedCount = int.Parse(shopInfo["charged_cnt"].ToString());
                                    shop.itemName = shopInfo["name"].ToString();
                                    shop.shopItemId = int.Parse(shopInfo["shop_item_id"].ToString());
                                    shop.userCount = int.Parse(shopInfo["user_cnt"].ToString());

                                    ShopCoinBuyItemList.Add(shop);
                                }
                            }
                        }
                    }
                }
            }
        }
        // Cleared even on failure, so waiting requests can proceed.
        isConnecting = false;
        GameManager.CloseIndicator();
    }

    // 稲子の育成
    IEnumerator KitsunekoGrowth(int count)
    {
        while ( Account.Controller.IsLogon() == false || isConnecting ) { yield return 0; }
        connect.Init(Web.ApiUrl.API_ID.KITSUNEKO_GROWTH, true);
        // The growth request always sends type 1, together with the point amount passed in.
        connect.AddPostParam("type", 1);
        connect.AddPostParam("point", count);

        connect.Start(true, true);
        isConnecting = true;
        GameManager.OpenIndicator();
        while ( !connect.IsDone ) { yield return 0; }
        if ( connect.State == ApiConnect.STATE_SUCCESS )
        {
            // 情報をクリア
            if (growthResult != null)
            {
                growthResult = null;
            }

            // A fresh result is built for each successful response; after a failed request
            // growthResult keeps its previous value.
            growthResult = new KitsunekoGrowthResult();
            string jsonStr = connect.ResponseJson;
            IDictionary data = (IDictionary)MiniJSON.Json.Deserialize(jsonStr);

            if (data != null)
            {
                growthResult.rank = id = int.Parse(data["rank"].ToString());
                growthResult.nextCount = id = int.Parse(data["next_rank_up_exp"].ToString());
                growthResult.evoluteCount = id = int.Parse(data["evolution_cnt"].ToString());

                IDictionary dic = MiniJSON.Json.Deserialize(jsonStr) as IDictionary;
                if (dic != null)
                {
                    // 神使の情報を取得
                    if (dic.Contains("kitsuneko_point"))
                    {
                        IDictionary sakaageDic = dic["kitsuneko_point"] as IDictionary;
                        if (sakaageDic != null)
                        {
                            foreach (string sakaageStr in sakaageDic.Keys)
                            {
                                IDictionary sakaageInfo = sakaageDic[sakaageStr] as IDictionary;
                                if (sakaageInfo != null)
                                {
                                    SakanaageInfo info = new SakanaageInfo();
                                    info.type = int.Parse(sakaageInfo["type"].ToString());
                                    info.count = int.Parse(sakaageInfo["cnt"].ToString());

                                    // Point counts from a growth response go into the result, not
                                    // into sakanaageInfo; the screen's list is only refreshed by
                                    // the later reload.
                                    growthResult.ageInfo.Add(info);
                                }
                            }
                        }
                    }
                }
            }
        }
        isConnecting = false;
        GameManager.CloseIndicator();
    }

    bool bootIsSuccess = false;
    // 勾魂購入
    IEnumerator BootVipBonus(VipShopList shop)
    {
        // Reset first so that a failed or unparsable response leaves it false for
        // Co_ExecuteExtension.
        bootIsSuccess = false;
        while (Account.Controller.IsLogon() == false || isConnecting) { yield return 0; }
        connect.Init(Web.ApiUrl.API_ID.KITSUNEKO_EXTEND, true);
        connect.AddPostParam("shop_item_id", shop.shopItemId);

        connect.Start(true, true);
        isConnecting = true;
        GameManager.OpenIndicator();
        while (connect.IsDone == false) { yield return 0; }
        if (connect.State == ApiConnect.STATE_SUCCESS)
        {
            string jsonStr = connect.ResponseJson;

            IDictionary data = (IDictionary)MiniJSON.Json.Deserialize(jsonStr);

            if (data != null)
            {
                IDictionary dic = MiniJSON.Json.Deserialize(jsonStr) as IDictionary;

                if (dic != null)
                {
                    // エキストラ報酬の処理
                    if (dic.Contains("extra_reward"))
                    {
                        IDictionary extraDic = dic["extra_reward"] as IDictionary;

                        if (extraDic != null)
                        {
                            // The previous rewards are dropped only when the new response carries
                            // a reward object.
                            if (extraRewardList.Count > 0) extraRewardList.Clear();

                            foreach (string extraStr in extraDic.Keys)
                            {
                                IDictionary extraInfo = extraDic[extraStr] as IDictionary;

                                if (extraInfo != null)
                                {
                                    ExtraReward extra = new ExtraReward();
                                    extra.itemId = int.Parse(extraInfo["item_id"].ToString());
                                    extra.itemType = int.Parse(extraInfo["item_type"].ToString());
                                    extra.itemCount = int.Parse(extraInfo["cnt"].ToString());

                                    extraRewardList.Add(extra);
                                }
                            }
                        }
                    }

                    // Deducts the price from free coins first and takes the rest from paid coins;
                    // for example, a price of 100 with 30 free coins gives free -30 and paid -70,
                    // while 150 free coins gives free -100 and no paid change.
                    int useCount = 0;
                    int useFreeCount = 0;
                    int freeCount = Header.GetInstance().GetFreeCoin();

                    if (freeCount >= shop.chargedCount)
                    {
                        useFreeCount = shop.chargedCount * -1;
                        Header.GetInstance().SetCalculaFreeCoin(useFreeCount);
                    }
                    else
                    {
                        useFreeCount = freeCount * -1;
                        Header.GetInstance().SetCalculaFreeCoin(useFreeCount);

                        useCount = (shop.chargedCount - freeCount) * -1;
                        Header.GetInstance().SetCalculaCoin(useCount);
                    }

                    // Converts the purchased hours to seconds; for example, 12 hours adds 43200.
                    bonusRemainTime += shop.addHour * 3600;

                    // Set only after a successful, parsed response, which is what makes
                    // Co_ExecuteExtension show the result popup.
                    bootIsSuccess = true;
                }
            }
        }
        isConnecting = false;
        GameManager.CloseIndicator();
    }
}
