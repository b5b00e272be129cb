/*
 * Drives the multiplayer selection scene: event list, then stage list, then confirmation, shown
 * one at a time through BackPageList. Start and Update call ApiStageAccess and ApiAreaAccess every
 * frame, and each is a small state machine around an ApiConnect. The stage request runs once after
 * logon and fills StageList. After that, any selectStageID set by a touch starts an area request
 * that fills AreaList and opens the stage list. The child page components read StageList,
 * AreaList, SelectArea and the selection fields directly, and write the selection fields back.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using Torteza;
using Torteza.Net;


public class SceneMultiSelect : NativeBaseScene
{
    /// <summary>
    /// 遷移ページ
    /// </summary>
    public enum Page
    {
        EVENT_SELECT,
        STAGE_SELECT,
        CONFIRMATION,
        END
    }

    [SerializeField]    GameObject                              ParentCamera;                   // 親カメラ
    [SerializeField]    MultiSelectEventSelect                  EventSelect;                    // イベント選択
    [SerializeField]    MultiSelectStageSelect                  StageSelect;                    // ステージ選択
    public MultiSelectConfirmation                              Confirmation;                   // 確認

    /// <summary>
    /// ホームへの遷移ページ
    /// </summary>
    [SerializeField] GameObject[] BackPageList = new GameObject[0];

    /// <summary>
    /// Set while a tutorial panel is open and cleared by the panel's close callback or by
    /// OnBackKey.
    /// </summary>
    GameObject tutorialPanel;

    [SerializeField] GameObject StaminaRecovery;  // AP回復ダイアログ
    /// <summary>
    /// The single open recovery dialog, if any.
    /// </summary>
    GameObject instanceStaminaRecovery;  // AP回復ダイアログ

    /// <summary>
    /// A value above 0 starts an area request in ApiAreaAccess, which sets it back to 0 once the
    /// request ends.
    /// </summary>
    [HideInInspector] public int selectStageID;
    /// <summary>
    /// Index into StageList of the chosen stage, used by MultiSelectStageSelect for the title and
    /// banner.
    /// </summary>
    [HideInInspector] public int selectStageListNumber;

    // APIにアクセスしてステージ情報を取ってくる
    public List<Stage> StageList = new List<Stage>();
    // ステージのクラス
    public class Stage
    {
        public int id;                                                          // ID
        public int questType;                                                   // イベントの種類
        public int userStageID;                                                 // ユーザーステージID
        public int enabledPlay;                                                 // 項目状態
        public string name;                                                     // クエスト名
        public int backgroundID;                                                // 背景ID
        public int isNew;                                                       // 新規開放フラグ
        public string bannerName = string.Empty;                                // バナー画像
        public string bannerNameTop = string.Empty;                             // TOPバナー画像
        public int highlight;                                                   // 強調フラグ
        /// <summary>
        /// Equals the stage's position in StageList because ApiStageAccess counts up as it adds.
        /// </summary>
        public int ListNumber;                                                  // StageListの何番目か
    }
    /// <summary>
    /// The last stage in the response with highlight above 0; stays an empty default Stage if none
    /// has it.
    /// </summary>
    public Stage highlightStage = new Stage();

    // ステージ情報APIを取る
    Torteza.Net.ApiConnect ConnectApiStage = new Torteza.Net.ApiConnect();
    /// <summary>
    /// Makes sure the stage request is started only once.
    /// </summary>
    bool loginStageSelectFlag = true;
    /// <summary>
    /// True until the stage response has been handled; while true, ApiAreaAccess does nothing.
    /// </summary>
    bool apiStageAccessFlag = true;

    // APIにアクセスしてエリア情報を取ってくる
    public List<Area> AreaList = new List<Area>();
    /// <summary>
    /// Set by MultiSelectStageItem on touch and read by MultiSelectConfirmation.
    /// </summary>
    public Area SelectArea = new Area();

    public class Area
    {
        public int id;                                                          // ステージID
        public int enabledPlay;                                                 // 項目状態
        /// <summary>
        /// Holds the raw value from the response.
        /// </summary>
        public int highlightType;                                               // 注目値：0:注目なし, 1:注目, 2:NEW
        public int stamina;                                                     // 消費BP
        public int isClear;                                                     // クエストクリア済みフラグ
        public int isNew;                                                       // ステージ新規開放フラグ
        public int progress;                                                    // 挑戦中フラグ
        public int questID;                                                     // クエストID
        public int waveSize;                                                    // 総ウェーブ数
        public string name;                                                     // ステージ名
        public string bannerName;                                               // 御札タート画像
        public List<int> Attributes = new List<int>();                          // 有効属性
        public List<productRewards> Rewards = new List<productRewards>();       // 報酬アイテム
    }
    
    /// <summary>
    /// One reward entry as parsed from the area response.
    /// </summary>
    public class productRewards
    {
        public int type;
        public int id;
        public int cnt;
        public int avatarCategory;
        public int rarity;
        /// <summary>
        /// Empty string when the response has no mng_id.
        /// </summary>
        public string mngID = string.Empty;
    }

    Torteza.Net.ApiConnect ConnecApiArea = new Torteza.Net.ApiConnect();
    /// <summary>
    /// True when a new area request may be started; reset once a request has ended.
    /// </summary>
    bool loginAreaSelectFlag = true;

    /// <summary>
    /// Called every frame; does nothing once apiStageAccessFlag is false.
    /// </summary>
    void ApiStageAccess()
    {
        if (apiStageAccessFlag == true)
        {

            if (!ConnectApiStage.IsDone)
            {
                // Waits, doing nothing, until the account is logged on.
                if (Account.Controller.IsLogon() == true)
                {
                    if (loginStageSelectFlag == true)
                    {
                        loginStageSelectFlag = false;
                        ConnectApiStage.Init(Web.ApiUrl.API_ID.MULTI_BATTLE_STAGE, true);
                        ConnectApiStage.Start(true);
                    }
                }
            }
            else
            {

                // Any finished state other than success skips parsing but still ends the stage
                // phase below, so a failed request is not retried.
                if (ConnectApiStage.State == ApiConnect.STATE_SUCCESS)
                {
                    string jsonString = ConnectApiStage.ResponseJson;
                    // The response is parsed with MiniJSON into nested dictionaries.
                    IDictionary deserial = MiniJSON.Json.Deserialize(jsonString) as IDictionary;

                    if (deserial.Contains("quest"))
                    {
                        int is_tutorial = 0;
                        // Missing is_tutorial counts as 0, which shows no tutorial.
                        if(deserial.Contains("is_tutorial"))
                        {
                            is_tutorial = JsonAccessor.TryGetValueJ(deserial, "is_tutorial", 0);
                        }
                        // チュートリアルフラグ
                        if (is_tutorial > 0)
                        {
                            // The close callback clears tutorialPanel so OnBackKey goes back to
                            // page handling.
                            tutorialPanel = TutorialPanelController.getInstance().setTutorialPanel(7, ParentCamera.transform, () => { tutorialPanel = null; }
                            , null);
                        }

                        // Counts stages in the order the quest keys are enumerated, giving each
                        // its index in StageList.
                        int ListNumber = 0;

                        IDictionary quest = deserial["quest"] as IDictionary;
                        foreach (object key in quest.Keys)
                        {
                            string keyStr = key.ToString();
                            IDictionary stage = quest[keyStr] as IDictionary;

                            Stage addStage = new Stage();
                            // TryGetValueJ falls back to the given default (0 or empty string) for
                            // a missing key.
                            addStage.id                = JsonAccessor.TryGetValueJ(stage, "id", 0);                                                     // ID
                            addStage.questType         = JsonAccessor.TryGetValueJ(stage, "quest_type", 0);                                             // クエスト種類
                            addStage.userStageID       = JsonAccessor.TryGetValueJ(stage, "user_stage_id", 0);                                          // ユーザー達成済みステージID
                            addStage.enabledPlay       = JsonAccessor.TryGetValueJ(stage, "enabled_play", 0);                                           // 項目状態
                            addStage.name              = JsonAccessor.TryGetValueJ(stage, "name", string.Empty);                                        // クエスト名
                            addStage.backgroundID      = JsonAccessor.TryGetValueJ(stage, "background_id", 0);                                          // 背景ID
                            addStage.isNew             = JsonAccessor.TryGetValueJ(stage, "is_new", 0);                                                 // 新規開放フラグ
                            addStage.bannerName        = JsonAccessor.TryGetValueJ(stage, "banner_name", string.Empty);                                 // バナー画像
                            addStage.bannerNameTop     = JsonAccessor.TryGetValueJ(stage, "banner_name_top", string.Empty);                             // TOPバナー画像
                            addStage.highlight         = JsonAccessor.TryGetValueJ(stage, "highlight", 0);                                              // 強調フラグ
                            addStage.ListNumber        = ListNumber;                                                                                    // ListNumber

                            StageList.Add(addStage);

                            if (addStage.highlight > 0)
                            {
                                // A later highlighted stage replaces an earlier one.
                                highlightStage = addStage;
                            }

                            ListNumber++;
                        }
                    }
                    // The event page is built only after a successful response.
                    EventSelect.Init();
                }
                // Ends the stage phase whether or not the request succeeded, which lets
                // ApiAreaAccess run.
                apiStageAccessFlag = false;
                Sound.GetInstance().PlayBGM(Sound.BGM_ID.ID_04);

            }
        }
    }

    /// <summary>
    /// Runs every frame but acts only after the stage phase and while a stage is selected; each
    /// selection starts one request.
    /// </summary>
    void ApiAreaAccess()
    {
        if (apiStageAccessFlag == false)
        {
            if (selectStageID > 0)
            {
                if (!ConnecApiArea.IsDone)
                {
                    if (loginAreaSelectFlag == true)
                    {
                        // Clearing here, at request start, keeps AreaList from holding areas of
                        // two stages.
                        AreaList.Clear();

                        loginAreaSelectFlag = false;
                        ConnecApiArea.Init(Web.ApiUrl.API_ID.MULTI_BATTLE_AREA, true);
                        // selectStageID is sent as quest_id, so the response holds that stage's
                        // areas.
                        ConnecApiArea.AddPostParam("quest_id", selectStageID);
                        ConnecApiArea.Start(true);
                    }
                }
                else
                {

                    if (ConnecApiArea.State == ApiConnect.STATE_SUCCESS)
                    {

                        string jsonString = ConnecApiArea.ResponseJson;
                        IDictionary deserial = MiniJSON.Json.Deserialize(jsonString) as IDictionary;

                        if (deserial.Contains("stage"))
                        {
                            IDictionary stage = deserial["stage"] as IDictionary;

                            foreach (object skey in stage.Keys)
                            {
                                string skeyStr = skey.ToString();
                                IDictionary sdata = stage[skeyStr] as IDictionary;

                                Area addArea = new Area();
                                addArea.id               = JsonAccessor.TryGetValueJ(sdata, "id", 0);                                                   // ステージID
                                addArea.enabledPlay      = JsonAccessor.TryGetValueJ(sdata, "enabled_play", 0);                                         // 項目状態
                                addArea.highlightType    = JsonAccessor.TryGetValueJ(sdata, "highlight_type", 0);                                       // 注目値：0:注目なし, 1:注目, 2:NEW
                                addArea.stamina          = JsonAccessor.TryGetValueJ(sdata, "stamina", 0);                                              // 消費BP
                                addArea.isClear          = JsonAccessor.TryGetValueJ(sdata, "is_clear", 0);                                             // ステージクリア済みフラグ
                                addArea.isNew            = JsonAccessor.TryGetValueJ(sdata, "is_new", 0);                                               // ステージ新規開放フラグ
                                addArea.progress         = JsonAccessor.TryGetValueJ(sdata, "progress", 0);                                             // プレイ中フラグ
                                addArea.questID          = JsonAccessor.TryGetValueJ(sdata, "quest_id", 0);                                             // クエストID
                                addArea.waveSize         = JsonAccessor.TryGetValueJ(sdata, "wave_size", 0);                                            // 総ウェーブ数
                                addArea.name             = JsonAccessor.TryGetValueJ(sdata, "name", string.Empty);                                      // ステージ名
                                addArea.bannerName       = JsonAccessor.TryGetValueJ(sdata, "banner_name", string.Empty);                               // 御札バナー画像

                                // 有効属性
                                if (sdata.Contains("advantageous_attributes"))
                                {
                                    IDictionary adv_attributes = sdata["advantageous_attributes"] as IDictionary;

                                    if (adv_attributes != null)
                                    {
                                        // Keeps only the values, in key order; each is later an
                                        // index into the attribute sprite tables.
                                        foreach (object atrkey in adv_attributes.Keys)
                                        {
                                            int atrvalue = JsonAccessor.TryGetValueJ(adv_attributes, atrkey.ToString(), 0);
                                            addArea.Attributes.Add(atrvalue);
                                            
                                        }
                                    }
                                }


                                // 報酬アイテム
                                if (sdata.Contains("rewards"))
                                {
                                    IDictionary rewards_data = sdata["rewards"] as IDictionary;

                                    if (rewards_data != null)
                                    {
                                        // Each value under rewards is one reward dictionary; the
                                        // keys themselves are not kept.
                                        foreach (object rewardkey in rewards_data.Keys)
                                        {
                                            string key1td = rewardkey.ToString();
                                            IDictionary rdata = rewards_data[key1td] as IDictionary;

                                            productRewards rewards = new productRewards();
                                            rewards.cnt           = JsonAccessor.TryGetValueJ(rdata, "item_cnt", 0);
                                            rewards.id            = JsonAccessor.TryGetValueJ(rdata, "item_id", 0);
                                            rewards.type          = JsonAccessor.TryGetValueJ(rdata, "item_type", 0);
                                            rewards.mngID         = JsonAccessor.TryGetValueJ(rdata, "mng_id", string.Empty);
                                            rewards.avatarCategory = JsonAccessor.TryGetValueJ(rdata, "avatar_category", 0);
                                            rewards.rarity        = JsonAccessor.TryGetValueJ(rdata, "rarity", 0);
                                            addArea.Rewards.Add(rewards);

                                        }
                                    }
                                }

                                AreaList.Add(addArea);
                            }
                        }

                        // StageSelect.Init reads AreaList, so it must run after the list is
                        // filled, and the page is switched only after that.
                        StageSelect.Init();
                        ChengePage(Page.STAGE_SELECT);

                    }
                    // A new ApiConnect, the reset flag and selectStageID = 0 get ready for the
                    // next touch. This runs on failure too, where the page does not change.
                    ConnecApiArea = new ApiConnect();
                    loginAreaSelectFlag = true;
                    selectStageID = 0;
                }
            }
        }
    }

    // Use this for initialization
    void Start()
    {
        // Header and footer are attached under the scene camera before their panel depth is set.
        AttachHeaderObject( ParentCamera.transform );
        AttachFooterObject( ParentCamera.transform );

        Header.GetInstance().SetPanelDepth(7);
        Header.GetInstance().AccessHeader(true);
        Footer.GetInstance().SetPanelDepth(7);
        
        // Shows the event page straight away; its contents are filled later by EventSelect.Init
        // when the stage data arrives.
        ChengePage(Page.EVENT_SELECT);

        ApiStageAccess();
        ApiAreaAccess();
    }

    // Update is called once per frame
    void Update()
    {
        ApiStageAccess();
        ApiAreaAccess();
    }

    /// <summary>
    /// ページ遷移
    /// </summary>
    public void ChengePage(Page selectPage)
    {
        // Activates only the entry whose index equals the page value; passing CONFIRMATION (2)
        // shows BackPageList[2] and hides the rest, and a value with no matching index hides every
        // entry.
        for (int i = 0; i < BackPageList.Length; i++)
        {
            if (i == (int)selectPage)
            {
                BackPageList[i].SetActive(true);
            }
            else
            {
                BackPageList[i].SetActive(false);
            }
        }
    }

    public void StaminaRecoveryOpen()
    {
        // Only one dialog exists at a time; once it is destroyed the field compares equal to null
        // in Unity, so a later call makes a new one.
        if (instanceStaminaRecovery == null)
        {
            instanceStaminaRecovery = Instantiate(StaminaRecovery) as GameObject;
            instanceStaminaRecovery.transform.SetParent(ParentCamera.transform, false);
            Torteza.Resource.ResourceManager.SetupAtlasImage(instanceStaminaRecovery);
        }
       
    }

    override public void OnBackKey()
    {
        // The header gets the back key first; pages react only when OnBackKeyHeader returns false.
        if (!OnBackKeyHeader())
        {
            // While a tutorial panel exists, back only closes it, and only when its dialog is
            // open.
            if (tutorialPanel != null)
            {
                OmModalDialog tutorialOmModalDialog = tutorialPanel.GetComponent<OmModalDialog>();
                if (tutorialOmModalDialog != null)
                {
                    if (tutorialOmModalDialog.IsOpened())
                    {
                        tutorialOmModalDialog.OnSelectedYes();
                        tutorialPanel = null;
                    }
                }
            }
            else
            {
                // Picks the back action of the page that is active; each branch plays the same
                // sound.
                if (BackPageList[(int)Page.STAGE_SELECT].activeSelf)
                {
                    StageSelect.OnBackButton();
                    Sound.GetInstance().PlaySE(Sound.SE_ID.ID_02, -1.0f);
                }
                else if (BackPageList[(int)Page.CONFIRMATION].activeSelf)
                {
                    MultiSelectConfirmation confirmation = BackPageList[(int)Page.CONFIRMATION].GetComponent<MultiSelectConfirmation>();
                    confirmation.OnBackButton();
                    Sound.GetInstance().PlaySE(Sound.SE_ID.ID_02, -1.0f);
                }
                else
                {
                    // Event select is the fallback, which leaves the scene.
                    EventSelect.OnBackButton();
                    Sound.GetInstance().PlaySE(Sound.SE_ID.ID_02, -1.0f);
                }
            }
        }        
    }
}
