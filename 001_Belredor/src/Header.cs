/*
 * Holds the header bar's player figures in HeaderParam. It fills them from a header API call and
 * pushes each change to the HeaderPanel component through Init or Renewal. Setter calls made after
 * ColliderUpdate and before the next Update are buffered in the inti fields, then replayed in a
 * fixed order on that Update. Each frame, Update also polls the header and menu API connections,
 * converts the header's colliders between 2D and 3D when its parent layer changes (finished in
 * LateUpdate), and ticks stamina auto-recovery. The rest opens the coin shop, the stamina shop and
 * the header menu so that only one is up at a time, and routes back-key presses to whichever page
 * or popup is showing.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

/// <summary>
/// Other scripts and this class's own recovery tick reach the shared instance through GetInstance,
/// which is filled in Awake.
/// </summary>
public class Header : MonoBehaviour {

    // UIレイヤー定義↓
    // Bg:、TransBg3D:、AppScene:、AppScene3D:、Default:、Character3D:、Menu:、ParcelMap3D:10
    // MenuUI:11、TransBg:、Character:、ThreeDSettings:、UserInterface:、AppScene2D:5、AppScene3D2D:6、ParcelMap2D:7
    // Header2D:8、Header3D:9
    private const int CAMERA_LAYER_2DUI = 8;
    private const int CAMERA_LAYER_3DUI = 9;

    /// <summary>
    /// Set by the first Header to run Awake. Later instances leave it unchanged.
    /// </summary>
    private static Header Instance = null;
    
    //ヘッダー2DのPanel情報
    [SerializeField]
    private UIPanel HeaderPanel = null;

    //ヘッダー2DのMenuPanel情報
    [SerializeField]
    private UIPanel HeaderMenuPanel = null;

    //ヘッダー2DのPanel情報
    [SerializeField]
    private HeaderPanel HeaderPanelCs = null;

    //ヘッダーオブジェクト
    [SerializeField]
    private GameObject HeaderPanelObj = null;

    //ヘッダーメニューオブジェクト
    public GameObject HeaderMenuObj = null;

    //スタミナ回復画面
    [SerializeField]
    private GameObject StaminaRecovery;
    /// <summary>
    /// Live copy of the StaminaRecovery prefab, non-null while that shop is open. Unity's == treats
    /// a destroyed object as null, so the open checks below see it as closed once it is destroyed.
    /// </summary>
    private GameObject instanceStaminaRecovery;

    //コイン購入画面
    [SerializeField]
    private GameObject CoinBuyTop;
    /// <summary>
    /// Live copy of the CoinBuyTop prefab, tested the same way as instanceStaminaRecovery to keep
    /// only one popup open.
    /// </summary>
    private GameObject instanceCoinBuyTop;

	//ヘッダー情報
	[System.Serializable]//面倒だがさわるので追加。つけないとunity上で標示されない
	public class HeaderData
	{
		public int stamina;					//スタミナ
		public int staminaMax;				//スタミナマックス
		public int gameMoney;				//ゲーム内通貨
		public int generationCnt;			//世代カウント
		public int proposeGeuge;			//vip経験値
        /// <summary>
        /// Starts at 100. The header API response never writes this field; in this class only
        /// SetProposeGeugeMax and SetCalculaProposeGeugeMax change it.
        /// </summary>
        public int proposeGeugeMax = 100;	//vip経験値のMAX
        public int freeCoin;                //フリーコイン  
		public int coin;					//コイン
        public int totalCoin;               //コイン累計（アイコン上では未使用）
        public string name;					//ユーザー名
		public int totalPower;				//戦闘力
        /// <summary>
        /// Filled from "user_id" in the header response.
        /// </summary>
        public int userID;                  //UserID
    }
    /// <summary>
    /// The single source of values the panel draws from. Every setter writes here and the getters
    /// read it back.
    /// </summary>
    public HeaderData HeaderParam = new HeaderData();		//ホーム画面の情報を管理

	//API情報
	private Torteza.Net.ApiConnect ConnectApiHeader = new Torteza.Net.ApiConnect();
	/// <summary>
	/// startHeaderCheckLoginFlag lets the request start only once per AccessHeader(true).
	/// apiAccessHeaderFlag keeps ApiAccessHeader polling until the connection reports done.
	/// </summary>
	private bool startHeaderCheckLoginFlag = false;
	private bool apiAccessHeaderFlag = false;

    //スタミナ回復API更新
    public class StaminaAutoRecovery
    {
        /// <summary>
        /// endSeconds is compared against the time elapsed since the first list entry began, so
        /// later entries carry cumulative end times. speed is the number of seconds per recovered
        /// point.
        /// </summary>
        public int endSeconds;			//終了秒
        public int endStamina;			//終了スタミナ
        public int speed;               //回復間隔
        /// <summary>
        /// The Time.realtimeSinceStartup at which this entry became active. It is set when the
        /// header response is parsed, and reset by the recovery tick when the list moves on to this
        /// entry.
        /// </summary>
        public float startRealtimeSinceStartup;		//開始時間
    }
    /// <summary>
    /// Ordered recovery stages. StaminaRecoveryUpdate works through them by index, starting at 0.
    /// </summary>
    public List<StaminaAutoRecovery> StaminaRecoveryList = new List<StaminaAutoRecovery>();
    [HideInInspector]
    public int nowStaminaList = 0;                  //現在のリストNo
    [HideInInspector]
    public int nowStaminaRecovery = 0;              //現在回復しているスタミナ
    [HideInInspector]
    public bool StaminaRecoveryFlag = false;

    //API更新
    private string uuidMenu = string.Empty;
    /// <summary>
    /// In this class only birthday is written, by ApiAccessMenu.
    /// </summary>
    public class MenuData
    {
        public string birthday;         //誕生日
        public string userCode;         //UserCode
        public int personAbility;       //精神力
        public int hp;                  //HP
        public int maxHp;               //MaxHP
        public int gameMoney;           //入手金
        public int generationCnt;       //世代
        public int proposeGeuge;        //VIP経験値
        public int freeCoin;            //通常コイン
        public int coin;                //有償コイン
        public int totalCoin;           //累計購入コイン
    }
    public MenuData MenuParam = new MenuData();		//ホーム画面の情報を管理
    private Torteza.Net.ApiConnect ConnectApiMenu = new Torteza.Net.ApiConnect();
    [HideInInspector]
    public bool apiAccessMenuFlag = true;
    /// <summary>
    /// startMenuStartLoginFlag limits StartLogin to one attempt, and startMenuCheckLoginFlag limits
    /// the request start to once, until AccessMenu sets both again.
    /// </summary>
    private bool startMenuStartLoginFlag = true;
    private bool startMenuCheckLoginFlag = true;

    //プッシュ通知情報
    public class PushNotification
    {
        public enum TYPE
        {
            INFO  = 1,  //運営からのお知らせ
            REPAYMENT = 2,  //返済デッドラインのお知らせ
            EVENT = 3,  //イベント開始、終了のお知らせ
            WILLPOWER = 4,  //精神コマンド回復のお知らせ
        }
        public int id;              //プッシュ通知の設定項目
        public int value;           //設定項目の値 0:OFF 1:ON
    }
    /// <summary>
    /// Rebuilt from each successful menu response, one entry per object found under
    /// "push_notification".
    /// </summary>
    public List<PushNotification> ListPushNotification = new List<PushNotification>();

    //初期化用の一時退避
    private bool intiFlag = false;
    private bool intiApiAccess = false;             //falseでデータ取得API〜指定することにより字ｋ田に更新できる
    /// <summary>
    /// Each Flag marks that its value was set while buffering, so intiReflect replays only those
    /// calls.
    /// </summary>
    private bool intiApiAccessFlag;
    private bool intiDisplay = true;            //ヘッダーの表示非表示 true:表示
    private bool intiDisplayFlag;
    /// <summary>
    /// This default is restored by intiReset, but it is applied only if SetPanelDepth was called
    /// while buffering.
    /// </summary>
    private int intiPanelDepth = 7;             //3DUIにて使用している最小デプスより小さい値を入れること
    private bool intiPanelDepthFlag = false;
    private int intiStamina = 0;                //現在のスタミナ
    private int intiStaminaMax = 0;             //スタミナ最大値
    private int intiGameMoney = 0;              //入手金
    private int intiGenerationCnt = 0;          //世代
    private int intiProposeGeuge = 0;           //VIP経験値
    private int intiProposeGeugeMax = 0;        //VIP経験値のMAX
    private int intiFreeCoin = 0;               //通常コイン
    private int intiCoin = 0;                   //コイン
    private int intiTotalCoin = 0;              //累計コイン購入数
    private string intiName = string.Empty;     //ユーザー名
    private int intiTotalPower = 0;             //戦闘力
    
    private bool intiStaminaFlag = false;
    private bool intiStaminaMaxFlag = false;
    private bool intiGameMoneyFlag = false;
    private bool intiGenerationCntFlag = false;
    private bool intiProposeGeugeFlag = false;
    private bool intiProposeGeugeMaxFlag = false;
    private bool intiFreeCoinFlag = false;
    private bool intiCoinFlag = false;
    private bool intiNameFlag = false;
    private bool intiTotalPowerFlag = false;

    //引数が数字
    private int intiCalculaStamina = 0;             //現在のスタミナ
    private int intiCalculaStaminaMax = 0;          //スタミナ最大値
    private int intiCalculaGameMoney = 0;           //入手金
    private int intiCalculaGenerationCnt = 0;       //世代
    private int intiCalculaProposeGeuge = 0;        //VIP経験値
    private int intiCalculaProposeGeugeMax = 0;     //VIP経験値のMAX
    private int intiCalculaFreeCoin = 0;            //フリーコイン
    private int intiCalculaCoin = 0;                //コイン
    private int intiCalculaTotalCoin = 0;           //累計
    private string intiCalculaName = string.Empty;  //ユーザー名
    private int intiCalculaTotalPower = 0;          //戦闘力

    private bool intiCalculaStaminaFlag = false;
    private bool intiCalculaStaminaMaxFlag = false;
    private bool intiCalculaGameMoneyFlag = false;
    private bool intiCalculaGenerationCntFlag = false;
    private bool intiCalculaProposeGeugeFlag = false;
    private bool intiCalculaProposeGeugeMaxFlag = false;
    private bool intiCalculaFreeCoinFlag = false;
    private bool intiCalculaCoinFlag = false;
    private bool intiCalculaTotalPowerFlag = false;

    //ヘッダー2Dの表示非表示を3D対応するに収集するコライダー
    private bool colliderUpdateFlag = true;
    /// <summary>
    /// Sizes and centers read from the removed BoxCollider2D components, keyed by their GameObject,
    /// waiting for ColliderSet to add BoxColliders. The two 2D tables below hold the reverse
    /// conversion.
    /// </summary>
    private Dictionary<GameObject, Vector3> HeaderSizeTable = new Dictionary<GameObject, Vector3>();
    private Dictionary<GameObject, Vector3> HeaderCenterTable = new Dictionary<GameObject, Vector3>();
    private Dictionary<GameObject, Vector2> HeaderSizeTable2D = new Dictionary<GameObject, Vector2>();
    private Dictionary<GameObject, Vector2> HeaderCenterTable2D = new Dictionary<GameObject, Vector2>();

    //スマホが一時停止した場合の経過時間
    private double diffSec = 0;
    private System.DateTime pauseTime = System.DateTime.Now;
    /// <summary>
    /// True when no pause is in progress. It stops a repeated pause notice from moving pauseTime
    /// forward.
    /// </summary>
    private bool pauseStatusComebackFlag = true;

    //コンストラクタ
    public Header()
    {

    }

    /// <summary>
    /// インスタンスを取得する
    /// </summary>
    /// <returns></returns>
    public static Header GetInstance()
    {
        // Returns the instance registered in Awake. If there is none yet, it creates one with new
        // and keeps it.
        if (Instance == null)
        {
            Instance = new Header();
        }
        return Instance;
    }

    //ゲーム起動時に実行
    void Awake()
    {
        // A second Header that wakes later does not replace the first.
        if (Instance == null)
        {
            Instance = this;
        }
    }

    //ココのフレームでコライダーを取得しないとUIElementエラーが発生するのでUpdate中で初期化呼び出し
    void ColliderConvert()
    {
        // Runs every frame while the flag is set. If the parent is on neither layer, or no
        // colliders are found, nothing is collected, the flag stays set and the next frame tries
        // again.
        if (colliderUpdateFlag)
        {
            GameObject parentObj = transform.parent.gameObject;
            // The parent's layer is copied to the whole header first, so the colliders added later
            // end up on the same layer as the parent.
            if(parentObj.layer == CAMERA_LAYER_3DUI)
            {
                //2Dから切り替える場合に必ず呼び出すためここでレイヤーを設定する
                GameObjectUtility.SetLayer(this.gameObject, parentObj.layer);

                //Collider2Dを取得
                var findCol2Ds = this.gameObject.GetComponentsInChildren<BoxCollider2D>(true);
                foreach (var findCol2D in findCol2Ds)
                {
                    var obj = findCol2D.gameObject;
                    // A 2D box has no depth, so it gets depth 1 and center z 0. For example, size
                    // (200, 60) with offset (0, 5) becomes size (200, 60, 1) and center (0, 5, 0).
                    var size = new Vector3(findCol2D.size.x, findCol2D.size.y, 1f);
                    var center = new Vector3(findCol2D.offset.x, findCol2D.offset.y, 0f);
                    // Dictionary.Add throws ArgumentException on a repeated key, which happens if
                    // one object carries two BoxCollider2D components.
                    HeaderSizeTable.Add(obj, size);
                    HeaderCenterTable.Add(obj, center);

                    // The component is removed at once rather than at frame end, because
                    // ColliderSet adds its replacement in LateUpdate of this same frame.
                    DestroyImmediate(findCol2D);//取得したら不要なので削除しちゃう
                }
            }
            else if(parentObj.layer == CAMERA_LAYER_2DUI)
            {
                //3Dから切り替える場合に必ず呼び出すためここでレイヤーを設定する
                GameObjectUtility.SetLayer(this.gameObject, parentObj.layer);

                //BoxColliderを取得
                var findCol3Ds = this.gameObject.GetComponentsInChildren<BoxCollider>(true);
                foreach (var findCol3D in findCol3Ds)
                {
                    var obj = findCol3D.gameObject;
                    // The z parts of size and center are dropped. For example, size (200, 60, 1)
                    // becomes (200, 60).
                    var size = new Vector2(findCol3D.size.x, findCol3D.size.y);
                    var center = new Vector2(findCol3D.center.x, findCol3D.center.y);
                    HeaderSizeTable2D.Add(obj, size);
                    HeaderCenterTable2D.Add(obj, center);

                    DestroyImmediate(findCol3D);//取得したら不要なので削除しちゃう
                }
            }
        }
    }

    //Updateの後のタイミングで取得したコライダー情報を登録する
    //親のレイヤーと異なるレイヤーにオブジェクトを追加するとうまく動かないため
    void ColliderSet()
    {
        // Only one direction runs per call, and the 3D tables are checked first. Both tables of a
        // pair must be non-empty.
        if (HeaderSizeTable.Count > 0 && HeaderCenterTable.Count > 0)
        {
            foreach (GameObject obj in HeaderSizeTable.Keys)
            {
                // Each recorded object gets a fresh BoxCollider sized from the table. Its center
                // is set only when a center was recorded.
                BoxCollider col = obj.AddComponent<BoxCollider>();
                col.size = HeaderSizeTable[obj];
                if (HeaderCenterTable.ContainsKey(obj))
                {
                    col.center = HeaderCenterTable[obj];
                }
            }
            // Clearing the tables and the flag ends conversion until ColliderUpdate sets the flag
            // again.
            HeaderSizeTable.Clear();
            HeaderCenterTable.Clear();
            colliderUpdateFlag = false;
        }
        else if (HeaderSizeTable2D.Count > 0 && HeaderCenterTable2D.Count > 0)
        {
            foreach (GameObject obj in HeaderSizeTable2D.Keys)
            {
                BoxCollider2D col = obj.AddComponent<BoxCollider2D>();
                col.size = HeaderSizeTable2D[obj];
                if (HeaderCenterTable2D.ContainsKey(obj))
                {
                    col.offset = HeaderCenterTable2D[obj];
                }
            }
            HeaderSizeTable2D.Clear();
            HeaderCenterTable2D.Clear();
            colliderUpdateFlag = false;
        }
    }

    //親のレイヤーが変わった場合はコライダーの取得を行い直したいのでフラグをtrueにして初期化呼び出し
    public void ColliderUpdate()
    {
        // Also calls intiReset, so setter calls made from now until the next Update are buffered,
        // then replayed at the start of that Update.
        colliderUpdateFlag = true;
        intiReset();
    }

    //ヘッダーデータの更新
    void ApiAccessHeader()
    {
        if (apiAccessHeaderFlag)
        {
            // Until the connection is done, the request is started once, and only after the
            // account reports a logon. Before that, this branch just waits each frame.
            if (ConnectApiHeader.IsDone == false)
            {
                if (Account.Controller.IsLogon() && startHeaderCheckLoginFlag)
                {
                    startHeaderCheckLoginFlag = false;
                    ConnectApiHeader.Init(Web.ApiUrl.API_ID.HEADER_GET, true);
                    ConnectApiHeader.Start(true, true);
                }
            }
            else
            {
                // Any finished state clears apiAccessHeaderFlag below. A failed request is
                // therefore dropped, not retried, until AccessHeader is called again.
                if (ConnectApiHeader.State == Torteza.Net.ApiConnect.STATE_SUCCESS)
                {
                    string json = ConnectApiHeader.ResponseJson;
                    var result = (System.Collections.IDictionary)MiniJSON.Json.Deserialize(json);

                    //取得したデータを格納
                    HeaderParam.stamina = Torteza.JsonAccessor.TryGetValueJ(result, "stamina", 0);
                    HeaderParam.staminaMax = Torteza.JsonAccessor.TryGetValueJ(result, "max_stamina", 0);
                    HeaderParam.gameMoney = Torteza.JsonAccessor.TryGetValueJ(result, "game_money", 0);
                    HeaderParam.generationCnt = Torteza.JsonAccessor.TryGetValueJ(result, "generation_cnt", 0);
                    HeaderParam.proposeGeuge = Torteza.JsonAccessor.TryGetValueJ(result, "propose_geuge", 0);
                    HeaderParam.freeCoin = Torteza.JsonAccessor.TryGetValueJ(result, "free_coin", 0);
                    HeaderParam.coin = Torteza.JsonAccessor.TryGetValueJ(result, "coin", 0);
                    HeaderParam.totalCoin = Torteza.JsonAccessor.TryGetValueJ(result, "total_coin", 0);
                    HeaderParam.name = Torteza.JsonAccessor.TryGetValueJ(result, "name", string.Empty);
                    HeaderParam.totalPower = Torteza.JsonAccessor.TryGetValueJ(result, "total_power", 0);
                    HeaderParam.userID = Torteza.JsonAccessor.TryGetValueJ(result, "user_id", 0);

                    //キャラクター情報に格納
                    Belredor.Data.PlayerData chara = OmGlobalValues.GetInstance().GetMyselfPlayerData();
                    if (chara != null)
                    {
                        chara.PlayerName = string.Copy(HeaderParam.name);
                        chara.Generation = HeaderParam.generationCnt;
                        var myselfGender = Torteza.JsonAccessor.TryGetValueJ(result, "gender", 0);
                        // Gender only overrides Sex when the response holds a positive value. A
                        // value of 0 or less keeps the current Sex.
                        if (myselfGender > 0)
                        {
                            chara.Sex = (Belredor.Data.PlayerData.PlayerSex)myselfGender;
                        }
                    }

                    //スタミナ自動回復情報
                    StaminaRecoveryInit();
                    // Recovery stages are read only while stamina is below its maximum. At full
                    // stamina the list stays empty and no recovery runs.
                    if (HeaderParam.stamina < HeaderParam.staminaMax)
                    {
                        if( result.Contains("recovery_list") )
                        {
                            var recoveryList = result["recovery_list"] as System.Collections.IDictionary;
                            foreach (var key in recoveryList.Keys)
                            {
                                // Stages are appended in the order the parsed object yields its
                                // keys, and each starts its clock now. Non-object values are
                                // skipped.
                                var recoveryInfo = recoveryList[key.ToString()] as System.Collections.IDictionary;
                                if (recoveryInfo != null)
                                {
                                    var recovery = new StaminaAutoRecovery();
                                    recovery.endSeconds = Torteza.JsonAccessor.TryGetValueJ(recoveryInfo, "end_seconds", 0);
                                    recovery.endStamina = Torteza.JsonAccessor.TryGetValueJ(recoveryInfo, "end_stamina", 0);
                                    recovery.speed = Torteza.JsonAccessor.TryGetValueJ(recoveryInfo, "speed", 0);
                                    recovery.startRealtimeSinceStartup = Time.realtimeSinceStartup;
                                    StaminaRecoveryList.Add(recovery);
                                    StaminaRecoveryFlag = true;
                                }
                            }
                        }
                    }
                    // Runs only on success, after HeaderParam and the recovery list are filled, so
                    // the panel is built from the new values.
                    HeaderPanelCs.Init();
                }
                apiAccessHeaderFlag = false;
            }
        }
    }

    //外部スタミナ自動回復更新
    public void StaminaRecoverySet(List<StaminaAutoRecovery> StaminaRecovery)
    {
        // Replaces the recovery list with the caller's stages, keeping their
        // startRealtimeSinceStartup as given. Elapsed time is measured from the first stage's
        // value, so the caller must set it. An empty list sets the flag but nothing ticks, because
        // the tick also needs a non-empty list.
        StaminaRecoveryInit();
        StaminaRecoveryFlag = true;
        for (var i = 0; i < StaminaRecovery.Count; i++)
        {
            StaminaRecoveryList.Add(StaminaRecovery[i]);
        }
        HeaderPanelCs.Renewal();
    }

    //各スクリプトから呼ぶ
    public void AccessHeader( bool apiAccess)
    {
        //初期化前は呼び出し順序が変わるため初期値のみ格納する
        if (intiFlag == false)
        {
            // A fresh connection is created so that IsDone starts false and the request can run
            // again. Passing false only stops polling, including any request already in flight.
            ConnectApiHeader = new Torteza.Net.ApiConnect();
            startHeaderCheckLoginFlag = apiAccess;
            apiAccessHeaderFlag = apiAccess;
        }
        else
        {
            intiApiAccess = apiAccess;
            intiApiAccessFlag = true;
        }
    }

    //Panelのデプス変更
    public void SetPanelDepth( int depth )
    {
        //初期化前は呼び出し順序が変わるため初期値のみ格納する
        if (intiFlag == false)
        {
            // For example, depth 7 puts the bar at 7 and the menu at 10.
            HeaderPanel.depth = depth;
            HeaderMenuPanel.depth = depth + 3;
        }
        else
        {
            intiPanelDepth = depth;
            intiPanelDepthFlag = true;
        }
    }

    //ヘッダーの表示非表示変更
    public void SetDisplay(bool active)
    {
        //初期化前は呼び出し順序が変わるため初期値のみ格納する
        if (intiFlag == false)
        {
            // Toggles the whole header GameObject. While it is inactive, Unity does not call
            // Update, so API polling, buffered replays and recovery ticks all pause.
            this.gameObject.SetActive(active);
        }
        else
        {
            intiDisplay = active;
            intiDisplayFlag = true;
        }
    }

    //外部スタミナをセットする｜引数１：スタミナ
    public void SetStamina( int stamina )
    {
        //初期化前は呼び出し順序が変わるため初期値のみ格納する
        if (intiFlag == false)
        {
            // Every setter below follows this pattern: outside buffering it writes HeaderParam and
            // calls Renewal to redraw; while intiFlag is set it only stores the value. No clamping
            // is done, so values above the maximum or below zero are kept as given.
            HeaderParam.stamina = stamina;
            HeaderPanelCs.Renewal();
        }
        else
        {
            intiStamina = stamina;
            intiStaminaFlag = true;
        }
    }

    //外部スタミナを加算する｜引数１：スタミナ
    public void SetCalculaStamina( int stamina )
    {
        //初期化前は呼び出し順序が変わるため初期値のみ格納する
        if (intiFlag == false)
        {
            // Adds a signed amount, so a negative argument spends stamina. The recovery tick calls
            // this with +1.
            HeaderParam.stamina += stamina;
            HeaderPanelCs.Renewal();
        }
        else
        {
            intiCalculaStamina += stamina;
            intiCalculaStaminaFlag = true;
        }
    }

    //現在のスタミナを取得する
    public int GetStamina()
    {
        return HeaderParam.stamina;
    }

    //外部スタミナ最大値をセットする｜引数１：スタミナ最大値
    public void SetStaminaMax(int staminaMax)
    {
        //初期化前は呼び出し順序が変わるため初期値のみ格納する
        if (intiFlag == false)
        {
            HeaderParam.staminaMax = staminaMax;
            HeaderPanelCs.Renewal();
        }
        else
        {
            intiStaminaMax = staminaMax;
            intiStaminaMaxFlag = true;
        }
    }

    //外部スタミナ最大値を加算する｜引数１：スタミナ最大値
    public void SetCalculaStaminaMax(int staminaMax)
    {
        //初期化前は呼び出し順序が変わるため初期値のみ格納する
        if (intiFlag == false)
        {
            // Raises or lowers the maximum without touching current stamina, so stamina can end up
            // above a lowered maximum.
            HeaderParam.staminaMax += staminaMax;
            HeaderPanelCs.Renewal();
        }
        else
        {
            intiCalculaStaminaMax += staminaMax;
            intiCalculaStaminaMaxFlag = true;
        }
    }

    //現在のスタミナ最大値を取得する
    public int GetStaminaMax()
    {
        return HeaderParam.staminaMax;
    }

    //外部入手金変更｜引数１：入手金
    public void SetGameMoney(int gameMoney)
    {
        //初期化前は呼び出し順序が変わるため初期値のみ格納する
        if (intiFlag == false)
        {
            HeaderParam.gameMoney = gameMoney;
            HeaderPanelCs.Renewal();
        }
        else
        {
            intiGameMoney = gameMoney;
            intiGameMoneyFlag = true;
        }
    }

    //外部入手金変更｜引数１：入手金
    public void SetCalculaGameMoney(int gameMoney)
    {
        //初期化前は呼び出し順序が変わるため初期値のみ格納する
        if (intiFlag == false)
        {
            // Signed like the other SetCalcula methods: for example, gameMoney 500 with -120 gives
            // 380.
            HeaderParam.gameMoney += gameMoney;
            HeaderPanelCs.Renewal();
        }
        else
        {
            intiCalculaGameMoney += gameMoney;
            intiCalculaGameMoneyFlag = true;
        }
    }

    //現在の入手金を取得する
    public int GetGameMoney()
    {
        return HeaderParam.gameMoney;
    }

    //外部世代変更｜引数１：世代
    public void SetGenerationCnt(int generationCnt)
    {
        //初期化前は呼び出し順序が変わるため初期値のみ格納する
        if (intiFlag == false)
        {
            HeaderParam.generationCnt = generationCnt;
            HeaderPanelCs.Renewal();
        }
        else
        {
            intiGenerationCnt = generationCnt;
            intiGenerationCntFlag = true;
        }
    }

    //外部世代変更｜引数１：世代
    public void SetCalculaGenerationCnt(int generationCnt)
    {
        //初期化前は呼び出し順序が変わるため初期値のみ格納する
        if (intiFlag == false)
        {
            HeaderParam.generationCnt += generationCnt;
            HeaderPanelCs.Renewal();
        }
        else
        {
            intiCalculaGenerationCnt += generationCnt;
            intiCalculaGenerationCntFlag = true;
        }
    }

    //現在の世代を取得する
    public int GetGenerationCnt()
    {
        return HeaderParam.generationCnt;
    }

    //外部VIP経験値変更｜引数１：VIP経験値
    public void SetProposeGeuge(int proposeGeuge)
    {
        //初期化前は呼び出し順序が変わるため初期値のみ格納する
        if (intiFlag == false)
        {
            HeaderParam.proposeGeuge = proposeGeuge;
            HeaderPanelCs.Renewal();
        }
        else
        {
            intiProposeGeuge = proposeGeuge;
            intiProposeGeugeFlag = true;
        }
    }

    //外部VIP経験値変更｜引数１：VIP経験値
    public void SetCalculaProposeGeuge(int proposeGeuge)
    {
        //初期化前は呼び出し順序が変わるため初期値のみ格納する
        if (intiFlag == false)
        {
            HeaderParam.proposeGeuge += proposeGeuge;
            HeaderPanelCs.Renewal();
        }
        else
        {
            intiCalculaProposeGeuge += proposeGeuge;
            intiCalculaProposeGeugeFlag = true;
        }
    }

    //現在のVIP経験値を取得する
    public int GetProposeGeuge()
    {
        return HeaderParam.proposeGeuge;
    }

    //外部VIP経験値のMAXを変更｜引数１：VIP経験値のMAX
    public void SetProposeGeugeMax(int proposeGeugeMax)
    {
        //初期化前は呼び出し順序が変わるため初期値のみ格納する
        if (intiFlag == false)
        {
            // This is the only way, along with its additive twin, to change the gauge maximum from
            // its starting value of 100.
            HeaderParam.proposeGeugeMax = proposeGeugeMax;
            HeaderPanelCs.Renewal();
        }
        else
        {
            intiProposeGeugeMax = proposeGeugeMax;
            intiProposeGeugeMaxFlag = true;
        }
    }

    //外部VIP経験値のMAXを変更｜引数１：VIP経験値のMAX
    public void SetCalculaProposeGeugeMax(int proposeGeugeMax)
    {
        //初期化前は呼び出し順序が変わるため初期値のみ格納する
        if (intiFlag == false)
        {
            HeaderParam.proposeGeugeMax += proposeGeugeMax;
            HeaderPanelCs.Renewal();
        }
        else
        {
            intiCalculaProposeGeugeMax += proposeGeugeMax;
            intiCalculaProposeGeugeMaxFlag = true;
        }
    }

    //現在のVIP経験値のMAXを取得する
    public int GetProposeGeugeMax()
    {
        return HeaderParam.proposeGeugeMax;
    }

    //外部フリーコインを変更｜引数１：フリーコイン
    public void SetFreeCoin(int freeCoin)
    {
        //初期化前は呼び出し順序が変わるため初期値のみ格納する
        if (intiFlag == false)
        {
            HeaderParam.freeCoin = freeCoin;
            HeaderPanelCs.Renewal();
        }
        else
        {
            intiFreeCoin = freeCoin;
            intiFreeCoinFlag = true;
        }
    }

    //外部フリーコインを変更｜引数１：フリーコイン
    public void SetCalculaFreeCoin(int freeCoin)
    {
        //初期化前は呼び出し順序が変わるため初期値のみ格納する
        if (intiFlag == false)
        {
            HeaderParam.freeCoin += freeCoin;
            HeaderPanelCs.Renewal();
        }
        else
        {
            intiCalculaFreeCoin += freeCoin;
            intiCalculaFreeCoinFlag = true;
        }
    }

    //現在のフリーコインを取得する
    public int GetFreeCoin()
    {
        return HeaderParam.freeCoin;
    }

    //外部コインを変更｜引数１：コイン
    public void SetCoin(int coin)
    {
        //初期化前は呼び出し順序が変わるため初期値のみ格納する
        if (intiFlag == false)
        {
            HeaderParam.coin = coin;
            HeaderPanelCs.Renewal();
        }
        else
        {
            intiCoin = coin;
            intiCoinFlag = true;
        }
    }

    //外部コインを変更｜引数１：コイン
    public void SetCalculaCoin(int coin)
    {
        //初期化前は呼び出し順序が変わるため初期値のみ格納する
        if (intiFlag == false)
        {
            HeaderParam.coin += coin;
            HeaderPanelCs.Renewal();
        }
        else
        {
            intiCalculaCoin += coin;
            intiCalculaCoinFlag = true;
        }
    }

    //現在のコインを取得する
    public int GetCoin()
    {
        return HeaderParam.coin;
    }

    //現在の累計コインを取得する
    public int GetTotalCoin()
    {
        return HeaderParam.totalCoin;
    }

    //外部累計コイン購入数を変更｜引数１：累計コイン購入数
    public void SetTotalCoin(int totalCoin)
    {
        // Unlike the other setters, this writes straight through even while buffering and does not
        // call Renewal.
        HeaderParam.totalCoin = totalCoin;
    }


    //外部ユーザー名を変更｜引数１：ユーザー名
    public void SetName(string name)
    {
        //初期化前は呼び出し順序が変わるため初期値のみ格納する
        if (intiFlag == false)
        {
            HeaderParam.name = name;
            HeaderPanelCs.Renewal();
        }
        else
        {
            intiName = name;
            intiNameFlag = true;
        }
    }

    //ユーザー名を取得する
    public string GetName()
    {
        return HeaderParam.name;
    }

    //外部戦闘力を変更｜引数１：戦闘力
    public void SetTotalPower(int totalPower)
    {
        //初期化前は呼び出し順序が変わるため初期値のみ格納する
        if (intiFlag == false)
        {
            HeaderParam.totalPower = totalPower;
            HeaderPanelCs.Renewal();
        }
        else
        {
            intiTotalPower = totalPower;
            intiTotalPowerFlag = true;
        }
    }

    //外部戦闘力を変更｜引数１：戦闘力
    public void SetCalculaTotalPower(int totalPower)
    {
        //初期化前は呼び出し順序が変わるため初期値のみ格納する
        if (intiFlag == false)
        {
            HeaderParam.totalPower += totalPower;
            HeaderPanelCs.Renewal();
        }
        else
        {
            intiCalculaTotalPower += totalPower;
            intiCalculaTotalPowerFlag = true;
        }
    }

    //現在の戦闘力を取得する
    public int GetTotalPower()
    {
        return HeaderParam.totalPower;
    }

    //初期値をリセットする
    private void intiReset()
    {
        // Every buffered value and flag returns to its default, so leftovers from an earlier
        // buffering period are not replayed.
        intiFlag = true;        //changeStateで変数が使用できないので遅延実行をする
        intiApiAccess = false;
        intiApiAccessFlag = false;
        intiDisplay = true;
        intiPanelDepth = 7;
        intiDisplayFlag = false;
        intiPanelDepthFlag = false;

        intiStamina = 0;
        intiStaminaMax = 0;
        intiGameMoney = 0;
        intiGenerationCnt = 0;
        intiProposeGeuge = 0;
        intiProposeGeugeMax = 0;
        intiFreeCoin = 0;
        intiCoin = 0;
        intiTotalCoin = 0;
        intiName = string.Empty;
        intiTotalPower = 0;

        intiStaminaFlag = false;
        intiStaminaMaxFlag = false;
        intiGameMoneyFlag = false;
        intiGenerationCntFlag = false;
        intiProposeGeugeFlag = false;
        intiProposeGeugeMaxFlag = false;
        intiFreeCoinFlag = false;
        intiCoinFlag = false;
        intiNameFlag = false;
        intiTotalPowerFlag = false;
        
        intiCalculaStamina = 0;
        intiCalculaStaminaMax = 0;
        intiCalculaGameMoney = 0;
        intiCalculaGenerationCnt = 0;
        intiCalculaProposeGeuge = 0;
        intiCalculaProposeGeugeMax = 0;
        intiCalculaFreeCoin = 0;
        intiCalculaCoin = 0;
        intiCalculaTotalCoin = 0;
        intiCalculaTotalPower = 0;

        intiCalculaStaminaFlag = false;
        intiCalculaStaminaMaxFlag = false;
        intiCalculaGameMoneyFlag = false;
        intiCalculaGenerationCntFlag = false;
        intiCalculaProposeGeugeFlag = false;
        intiCalculaProposeGeugeMaxFlag = false;
        intiCalculaFreeCoinFlag = false;
        intiCalculaCoinFlag = false;
        intiCalculaTotalPowerFlag = false;
    }

    //初期値で実行された命令を反映する処理
    private void intiReflect()
    {
        // Runs after intiFlag has been cleared, so each call below applies directly. All absolute
        // setters run before all additive ones: buffering SetCalculaStamina(3) and then
        // SetStamina(10) ends at 13, not 10.
        if( intiApiAccessFlag )
        {
            // Replaying AccessHeader here creates a new connection, which ApiAccessHeader can
            // start later in this same Update.
            AccessHeader(intiApiAccess);
        }
        if( intiDisplayFlag )
        {
            SetDisplay(intiDisplay);
        }
        if (intiPanelDepthFlag)
        {
            SetPanelDepth(intiPanelDepth);
        }
        if (intiStaminaFlag)
        {
            SetStamina(intiStamina);
        }
        if (intiStaminaMaxFlag)
        {
            SetStaminaMax(intiStaminaMax);
        }
        if (intiGameMoneyFlag)
        {
            SetGameMoney(intiGameMoney);
        }
        if (intiGenerationCntFlag)
        {
            SetGenerationCnt(intiGenerationCnt);
        }
        if (intiProposeGeugeFlag)
        {
            SetProposeGeuge(intiProposeGeuge);
        }
        if (intiProposeGeugeMaxFlag)
        {
            SetProposeGeugeMax(intiProposeGeugeMax);
        }
        if (intiFreeCoinFlag)
        {
            SetFreeCoin(intiFreeCoin);
        }
        if (intiCoinFlag)
        {
            SetCoin(intiCoin);
        }
        if (intiNameFlag)
        {
            SetName(intiName);
        }
        if (intiTotalPowerFlag)
        {
            SetTotalPower(intiTotalPower);
        }
        if (intiCalculaStaminaFlag)
        {
            SetCalculaStamina(intiCalculaStamina);
        }
        if (intiCalculaStaminaMaxFlag)
        {
            SetCalculaStaminaMax(intiCalculaStaminaMax);
        }
        if (intiCalculaGameMoneyFlag)
        {
            SetCalculaGameMoney(intiCalculaGameMoney);
        }
        if (intiCalculaGenerationCntFlag)
        {
            SetCalculaGenerationCnt(intiCalculaGenerationCnt);
        }
        if (intiCalculaProposeGeugeFlag)
        {
            SetCalculaProposeGeuge(intiCalculaProposeGeuge);
        }
        if (intiCalculaProposeGeugeMaxFlag)
        {
            SetCalculaProposeGeugeMax(intiCalculaProposeGeugeMax);
        }
        if (intiCalculaFreeCoinFlag)
        {
            SetCalculaFreeCoin(intiCalculaFreeCoin);
        }
        if (intiCalculaCoinFlag)
        {
            SetCalculaCoin(intiCalculaCoin);
        }
        if (intiCalculaTotalPowerFlag)
        {
            SetCalculaTotalPower(intiCalculaTotalPower);
        }
    }

    //毎フレーム更新
	void Update () 
    {
        // intiFlag must be cleared before intiReflect. Otherwise the replayed setters would see it
        // set and buffer their values again instead of applying them.
        if (intiFlag)
        {
            intiFlag = false;
            intiReflect();
        }

        // Polling runs after the replay, so a replayed AccessHeader or depth change takes effect
        // within this frame.
        ApiAccessHeader();
        ApiAccessMenu();
        // Colliders are read and removed here. LateUpdate adds their replacements in the same
        // frame.
        ColliderConvert();
        StaminaRecoveryUpdate();
	}

    //Updateの後に毎フレーム更新
    void LateUpdate()
    {
        // Runs after every Update, so the converted colliders are in place before the next frame's
        // input.
        ColliderSet();
    }

    //メニューAPIをアクセスする
    public void AccessMenu()
    {
        // Resets the connection and all three flags, so the login check and the request start both
        // run once more.
        ConnectApiMenu = new Torteza.Net.ApiConnect();
        apiAccessMenuFlag = true;
        startMenuStartLoginFlag = true;
        startMenuCheckLoginFlag = true;
    }

    //メニューAPI取得
    public void ApiAccessMenu()
    {
        if (apiAccessMenuFlag)
        {
            if (ConnectApiMenu.IsDone == false)
            {
                //未ログインの場合はログインを行う
                if (Account.Controller.SessionID == null && startMenuStartLoginFlag)
                {
                    Account.Controller.StartLogin(false);
                    startMenuStartLoginFlag = false;
                }
                else
                {
                    if (Account.Controller.IsLogon() && startMenuCheckLoginFlag)
                    {
                        // The UUID is read just before the request starts.
                        uuidMenu = NativeSystemInfo.GetInstance().GetUUID();
                        ConnectApiMenu.Init(Web.ApiUrl.API_ID.CONNECT_MENU, true);
                        ConnectApiMenu.Start(true, true);
                        startMenuCheckLoginFlag = false;
                    }
                }
            }
            else
            {
                // A finished state other than success leaves apiAccessMenuFlag set. Each frame
                // then re-reads the same finished connection without starting a new request.
                if (ConnectApiMenu.State == Torteza.Net.ApiConnect.STATE_SUCCESS)
                {
                    string json = ConnectApiMenu.ResponseJson;
                    var result = (System.Collections.IDictionary)MiniJSON.Json.Deserialize(json);

                    //取得したデータを格納
                    MenuParam.birthday = Torteza.JsonAccessor.TryGetValueJ(result, "birthday", string.Empty);

                    // The list is emptied first, so each successful response replaces the settings
                    // rather than adding to them. Non-object entries are skipped.
                    ListPushNotification.Clear();
                    var dayList = (System.Collections.IDictionary)result["push_notification"];
                    foreach (var key in dayList.Keys)
                    {
                        var day = dayList[key.ToString()] as System.Collections.IDictionary;
                        if (day != null)
                        {
                            var push = new PushNotification();
                            push.id = Torteza.JsonAccessor.TryGetValueJ(day, "id", 0);
                            push.value = Torteza.JsonAccessor.TryGetValueJ(day, "value", 0);
                            ListPushNotification.Add(push);
                        }
                    }

                    // The panel receives the current stamina and maximum from HeaderParam once the
                    // menu data has arrived.
                    HeaderPanelCs.StaminaLimitBreak(HeaderParam.stamina, HeaderParam.staminaMax);

                    apiAccessMenuFlag = false;
                }
            }
        }
    }

    //スタミナ自動回復初期化
    public void StaminaRecoveryInit()
    {
        //すでに格納してあったら閉じる
        StaminaRecoveryList.Clear();
        nowStaminaList = 0;
        nowStaminaRecovery = 0;
        StaminaRecoveryFlag = false;
        // diffSec is cleared along with the list, so pause time counted before this point is
        // dropped.
        diffSec = 0;
    }

    //スタミナ自動回復管理
    public void StaminaRecoveryUpdate()
    {
        //自動回復のリストが存在する場合（リストが3つある場合）
        if (StaminaRecoveryFlag && StaminaRecoveryList.Count > 0)
        {
            //自動回復の全体経過時間
            float endTotalTime = Time.realtimeSinceStartup - StaminaRecoveryList[0].startRealtimeSinceStartup;
            //自動回復NOごとの経過時間
            float endTime = Time.realtimeSinceStartup - StaminaRecoveryList[nowStaminaList].startRealtimeSinceStartup;

            //全体の終了秒以内の場合（0以上の場合）
            if ((int)endTotalTime < StaminaRecoveryList[nowStaminaList].endSeconds)
            {
                //回復間隔 * NOを足算 し、係数に達した場合に行う
                if ((int)endTime >= ((nowStaminaRecovery + 1) * StaminaRecoveryList[nowStaminaList].speed ))
                {
                    //スタミナが最大値以上になることはないように抑える
                    if (GetInstance().GetStamina() < GetInstance().GetStaminaMax())
                    {
                        //スタミナを増加
                        GetInstance().SetCalculaStamina(1);
                        // Works on the registered instance through GetInstance. For example, with
                        // stamina 10 of 20, speed 300, endSeconds 900 and endStamina 13, points
                        // are added once the stage has run 300 s and 600 s, and at 900 s of total
                        // time the else branch sets stamina to 13. At most one point is added per
                        // frame, since the threshold rises by speed after each point.
                        nowStaminaRecovery++;
                    }
                    else
                    {
                        //回復処理の終了
                        StaminaRecoveryInit();
                    }
                }
            }
            else
            {
                //スタミナを回復終了値に更新する
                //スタミナを増加
                var stamina = StaminaRecoveryList[nowStaminaList].endStamina;
                // When the stage's time is up, stamina is set to endStamina, whatever the
                // per-point ticks reached.
                GetInstance().SetStamina(stamina);

                //次のリストが存在し現在のスタミナが最大値に達していない場合は次の回復に移る
                if (StaminaRecoveryList.Count > nowStaminaList + 1 &&
                    GetInstance().GetStamina() < GetInstance().GetStaminaMax())
                {
                    // Moving on restarts only the per-stage clock. endTotalTime still counts from
                    // stage 0, so the next stage's endSeconds is compared against the total
                    // elapsed time.
                    nowStaminaList++;
                    StaminaRecoveryList[nowStaminaList].startRealtimeSinceStartup = Time.realtimeSinceStartup;
                    // With the counter back at 0, the first point of the new stage is due after
                    // speed seconds.
                    nowStaminaRecovery = 0;
                }
                else
                {
                    //回復処理の終了
                    StaminaRecoveryInit();
                }
            }
        }
    }

    //ゲームを一時停止・再開する時
    void OnApplicationPause(bool pauseStatus)
    {
        // Unity calls this with true when the app is paused and with false when it resumes.
        if( pauseStatus )
        {
            //スマホの一時停止の初回のみ時間を取得
            if (pauseStatusComebackFlag)
            {
                // Recorded only on the first pause notice. A repeated true before a resume keeps
                // the earlier time.
                pauseTime = System.DateTime.Now;
                pauseStatusComebackFlag = false;
            }
        }
        else
        {
            if( !pauseStatusComebackFlag )
            {
                //スマホが一時停止から戻った時にタイムを取得し経過時間の加算する
                System.DateTime nowTime = System.DateTime.Now;
                System.TimeSpan diff = nowTime.Subtract(pauseTime);
                // Added to the running total. For example, pauses of 30 s and 45 s leave diffSec
                // at 75 until StaminaRecoveryInit clears it.
                diffSec += diff.TotalSeconds;        
                pauseStatusComebackFlag = true;
            }
        }
    }

    public bool isOpenHeaderMenu()
    {
        // activeSelf reflects only the menu object's own flag, not whether its parents are active.
        return HeaderMenuObj.activeSelf;
    }

    public void closeHeaderMenu()
    {
        HeaderMenuObj.SetActive(false);
    }

    internal void OnBackKeyHeaderMenu()
    {
        // The action depends on the menu's current page. Pages not listed in the switch do
        // nothing.
        switch (getPage())
        {
            // 閉じる
            case HeaderMenu.Page.MENU_LIST:
                closeHeaderMenu();
                Sound.GetInstance().PlaySE(Sound.SE_ID.ID_02);
                break;

            // ヘルプの戻る
            case HeaderMenu.Page.HELP:
                OnBackKeyHelp();
                Sound.GetInstance().PlaySE(Sound.SE_ID.ID_02);
                break;

            // メニューに戻る
            case HeaderMenu.Page.CREDIT:
            case HeaderMenu.Page.COIN_DETAIL:
            case HeaderMenu.Page.EXCHANGE_LAW:
            case HeaderMenu.Page.SETTLEMENT:
            case HeaderMenu.Page.TITLE_BACK:
                backMenuList();
                Sound.GetInstance().PlaySE(Sound.SE_ID.ID_02);
                break;

            // オプションの場合メニューを戻す
            case HeaderMenu.Page.OPTION:

                //ダウンロード中なら戻らせない
                if (HeaderMenuObj.activeSelf == true && HeaderMenuObj.GetComponent<HeaderMenu>().CloseBulkDownloadCloseButton()==false)
                {
                    // On the option page, the back key returns to the list only when
                    // CloseBulkDownloadCloseButton returns false. Otherwise nothing happens and no
                    // sound plays.
                    backMenuList();
                    Sound.GetInstance().PlaySE(Sound.SE_ID.ID_02);
                }
                break;

            // プロフィールを閉じる
            case HeaderMenu.Page.PROFILE:
                // Closing the profile plays no sound from here.
                closeProfile();
                break;

            // 利用規約
            case HeaderMenu.Page.TERMS_SERVICE:
                OnBackKeyTermsService();
                Sound.GetInstance().PlaySE(Sound.SE_ID.ID_02);
                break;
        }
    }

    public HeaderMenu.Page getPage()
    {
        // The page is read from the HeaderMenu component on every call.
        return HeaderMenuObj.GetComponent<HeaderMenu>().getPage();
    }

    public void backMenuList()
    {
        HeaderMenuObj.GetComponent<HeaderMenu>().ChangePage(HeaderMenu.Page.MENU_LIST);
    }

    public void closeProfile()
    {
        HeaderMenuObj.GetComponent<HeaderMenu>().closeProfile();
    }

    public void OnBackKeyHelp()
    {
        HeaderMenuObj.GetComponent<HeaderMenu>().OnBackKeyHelp();
    }

    public void OnBackKeyTermsService()
    {
        HeaderMenuObj.GetComponent<HeaderMenu>().OnBackKeyTermsService();
    }

    public void OnCoinBuyTopBtn()
    {
        // Opens the coin shop only when no coin shop, stamina shop or header menu is open. The
        // same three checks guard OnStaminaRecoveryBtn and OnMenuOpenButton, so at most one of the
        // three is up.
        if (instanceCoinBuyTop == null )
        {
            if (instanceStaminaRecovery == null)
            {
                if (!HeaderMenuObj.activeSelf)
                {
                    instanceCoinBuyTop = Instantiate(CoinBuyTop);
                    // Passing false to SetParent keeps the prefab's local position, rotation and
                    // scale under the header.
                    instanceCoinBuyTop.transform.SetParent(this.gameObject.transform, false);
                }
            }
        }
    }

    public bool isStaminaRecovery()
    {
        // Relies on Unity's == against null, which also treats a destroyed popup as closed.
        return instanceStaminaRecovery != null ? true : false;
    }
    internal ShopStaminaRecovery.Popup getStaminaPopUpID()
    {
        // Reads the open shop's current page, so instanceStaminaRecovery must be set.
        return instanceStaminaRecovery.GetComponent<ShopStaminaRecovery>().nowPage;
    }

    internal void destroyShopStaminaRecovery()
    {
        instanceStaminaRecovery.GetComponent<ShopStaminaRecovery>().OnCloseButton();
    }

    public void OnStaminaRecoveryBtn()
    {
        if (instanceCoinBuyTop == null)
        {
            if (instanceStaminaRecovery == null)
            {
                if (!HeaderMenuObj.activeSelf)
                {
                    instanceStaminaRecovery = Instantiate(StaminaRecovery);
                    instanceStaminaRecovery.transform.SetParent(this.gameObject.transform, false);
                }
            }
        }
    }

    //ヘッダーメニューを開く
    public void OnMenuOpenButton()
    {
        if (instanceCoinBuyTop == null)
        {
            if (instanceStaminaRecovery == null)
            {
                if (!HeaderMenuObj.activeSelf)
                {
                    // The menu object is switched on before MenuOpen is called on its HeaderMenu.
                    HeaderMenuObj.SetActive(true);
                    HeaderMenuObj.GetComponent<HeaderMenu>().MenuOpen();
                }
            }
        }
    }

    internal bool isCoinBuyTop()
    {
        return instanceCoinBuyTop != null ? true : false;
    }

    public GameObject ShopCoinBuyCoinHistory()
    {
        // Unity's bool conversion is false for both null and destroyed objects. If the coin
        // history screen is open, it is sent a back key and returned; otherwise null comes back.
        // The call therefore has a side effect, which OnBackKeyCoinBuyTop uses to back out of the
        // history first.
        if ( instanceCoinBuyTop)
        {
            GameObject instCoinHis = instanceCoinBuyTop.GetComponent<ShopCoinBuyTop>().instanceCoinHistory;
            if (instCoinHis)
            {
                instCoinHis.GetComponent<CoinUseHistory>().OnBackKey();
                return instCoinHis;
            }
            return null;
        }
        return null;
    }

    public void closeCoinBuyTop()
    {
        // Needs the coin shop to be open, as does backCoinBuyTop.
        instanceCoinBuyTop.GetComponent<ShopCoinBuyTop>().OnClaseButton();
    }

    public void backCoinBuyTop()
    {
        instanceCoinBuyTop.GetComponent<ShopCoinBuyTop>().OnPopupBackKey();
    }

    public ShopCoinBuyPopup.Popup getShopCoinBuyPopupNum()
    {
        // Passes on the popup state that the coin shop reports.
        return instanceCoinBuyTop.GetComponent<ShopCoinBuyTop>().getShopCoinBuyPopupNum();
    }

    internal void OnBackKeyStaminaRecovery()
    {
        // Every listed popup closes the whole stamina shop. Only the confirmation popup plays
        // ID_01 instead of ID_02. Unlisted values do nothing.
        switch (getStaminaPopUpID())
        {
            // スタミナ(TOP-Webスタミナカフェ)
            case ShopStaminaRecovery.Popup.STAMINA_KITSUNEKO:
                destroyShopStaminaRecovery();
                Sound.GetInstance().PlaySE(Sound.SE_ID.ID_02);
                break;

            // スタミナ(使用情報)
            case ShopStaminaRecovery.Popup.STAMINA_USE:
                destroyShopStaminaRecovery();
                Sound.GetInstance().PlaySE(Sound.SE_ID.ID_02);
                break;

            // スタミナ(コイン不足)
            case ShopStaminaRecovery.Popup.STAMINA_COIN_LACK:
                destroyShopStaminaRecovery();
                Sound.GetInstance().PlaySE(Sound.SE_ID.ID_02);
                break;

            // スタミナ(使用確認)
            case ShopStaminaRecovery.Popup.STAMINA_CONFIRMATION:
                destroyShopStaminaRecovery();
                Sound.GetInstance().PlaySE(Sound.SE_ID.ID_01);
                break;

            // スタミナ(回復不可エラー)
            case ShopStaminaRecovery.Popup.STAMINA_MAX_ERROR:
                destroyShopStaminaRecovery();
                Sound.GetInstance().PlaySE(Sound.SE_ID.ID_02);
                break;
        }
    }

    internal void OnBackKeyCoinBuyTop()
    {
        // コイン履歴が表示されていない場合は閉じる処理を行う
        if (ShopCoinBuyCoinHistory() == null)
        {
            switch (getShopCoinBuyPopupNum())
            {
                // コイン購入トップを閉じる
                case ShopCoinBuyPopup.Popup.END:
                    closeCoinBuyTop();
                    Sound.GetInstance().PlaySE(Sound.SE_ID.ID_02);
                    break;

                // コイン購入を閉じる
                case ShopCoinBuyPopup.Popup.EXCHANGE_LAW:
                    // The exchange-law and settlement popups step back within the shop rather than
                    // closing it.
                    backCoinBuyTop();
                    Sound.GetInstance().PlaySE(Sound.SE_ID.ID_02);
                    break;

                // 購入完了を閉じる
                case ShopCoinBuyPopup.Popup.SETTLEMENT:
                    backCoinBuyTop();
                    Sound.GetInstance().PlaySE(Sound.SE_ID.ID_02);
                    break;
            }
        }

    }
}
