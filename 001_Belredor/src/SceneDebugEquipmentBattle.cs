/*
 * Debug menu that starts an emulated multi-battle with a chosen weapon. Start builds one clickable
 * label per weapon by cloning the baseLabel template under menuRoot, stacking the clones downward
 * through the menuY field, and then destroys the template. Each label's click is wired by method
 * name to a handler that passes a weapon motion type and a manage ID string to startMultiBattle.
 * That method queues the weapon type, the ID and the emulator flag as scene parameters, then
 * switches to the MultiBattle scene.
 */
using UnityEngine;
using System.Collections.Generic;

using Torteza;
using Torteza.Resource;
using Web;

using Belredor.Gui;
using Belredor.Data;

/// <summary>
/// シーン：Debug用Menu（調整用）
/// </summary>
public class SceneDebugEquipmentBattle : NativeBaseScene {
    //********************************************
    [SerializeField] public UIPanel panel;     // Panel
    /// <summary>
    /// Parent for the generated labels; the menu is built only when both this and baseLabel are
    /// assigned.
    /// </summary>
    [SerializeField] public Transform menuRoot;    // メニュー
    /// <summary>
    /// Template cloned for every entry. It must stay alive until the last AddMenuLabel call, after
    /// which InitializeMenu destroys it and clears the reference.
    /// </summary>
    [SerializeField] public UILabel baseLabel;        // 基準ラベル（ほかのラベルを生成するために使用）
    //********************************************
    float menuY = 0.0f;    // メニュー表示のY
    //********************************************
    public List<UILabel> labelList = new List<UILabel>();  // ラベルリスト
    [SerializeField] private List<UIToggle> serverToggleList = new List<UIToggle>();   // サーバートグルリスト
    //********************************************

    /// <summary>
    /// Sceneを初期化する.
    /// ・自動ログインが有効な場合、ログインが行われたタイミングで呼ばれる
    /// ・自動ログインが無効な場合、start とほぼ同タイミングで呼ばれる
    /// 
    /// ※Resourcesにある prefab を使用する
    /// </summary>
    protected override void InitializeScene( bool isAutoLogin )
    {
        //********************************************
        // ベースの初期化
        base.InitializeScene( isAutoLogin );
        //********************************************
    }
    //********************************************
    /// <summary>
    /// Sceneを破棄する
    /// </summary>
    public override void DestroyScene()
    {
        //********************************************
        // ベースの削除
        base.DestroyScene();
        //********************************************
    }

    /// <summary>
    /// メニューを初期化
    /// </summary>
    void InitializeMenu()
    {
        //========================================
        AddMenuLabel( "呪装建機 連王", "OnDoubleAxe" );
        // Entries appear top to bottom in call order. The second argument must match a handler
        // name exactly, because the EventDelegate is built from that string.
        AddMenuLabel( "活火之双剣", "OnDoubleDagger" );
        AddMenuLabel( "グンセン★スター", "OnDoubleFan" );
        AddMenuLabel( "火ノ修練武具・双剣", "OnDoubleSword" );
        AddMenuLabel( "海破改良枴", "OnDoubleTonfa" );
        AddMenuLabel( "火ノ修練武具・籠手", "OnFightFist" );
        AddMenuLabel( "活火之脚甲", "OnFightKick" );
        AddMenuLabel( "火ノ修練武具・操具", "OnMagicFloat" );
        AddMenuLabel( "試作型毒島製射出機", "OnMagicShoot" );
        AddMenuLabel( "火ノ修練武具・槍", "OnPolearmLance" );
        AddMenuLabel( "活火乃薙刀", "OnPolearmNaginata" );
        AddMenuLabel( "金杖　霊感灯", "OnPolearmRod" );
        AddMenuLabel( "大波鎌 鯱", "OnPolearmScythe" );
        AddMenuLabel( "制毒斧　決清", "OnTwoHandedAxe" );
        AddMenuLabel( "對槌大鼓　どきどき", "OnTwoHandedHammer" );
        AddMenuLabel( "活火之太刀", "OnTwoHandedKatana" );
        AddMenuLabel( "火ノ修練武具・剣", "OnTwoHandedSword" );

        //========================================
        // ベースラベルを破棄
        if( baseLabel != null )
        {
            // Destroying the template has to be the last step; done earlier, AddMenuLabel would
            // clone a destroyed object and read its height.
            GameObject.Destroy( baseLabel.gameObject );
            baseLabel = null;
        }
    }
    /// <summary>
    /// ラベル生成
    /// </summary>
    void AddMenuLabel( string labelName, string callbackMethod )
    {
        // オブジェクト生成
        GameObject cgObj = GameObject.Instantiate( baseLabel.gameObject ) as GameObject;    // cgObj ... character generate object
        // The clone is reparented under menuRoot, its scale is reset to one, and it is placed at
        // the current menuY.
        cgObj.transform.parent = menuRoot;
        cgObj.transform.localScale = Vector3.one;
        cgObj.transform.localPosition = new Vector3( 0.0f, menuY, 0.0f );
        // ラベル取得
        UILabel label = cgObj.GetComponent<UILabel>();
        label.name = labelName;// 名前を設定
        label.text = labelName;// テキスト表示

        // Without a callback name, the label is still shown and listed but does nothing when
        // clicked.
        if( !string.IsNullOrEmpty(callbackMethod) ) // コールバックが設定されていればイベントをセット
        {
            UIEventTrigger trigger = cgObj.GetComponent<UIEventTrigger>();
            // A trigger is created and wired only when the clone has none. If the template already
            // carried a UIEventTrigger, the clone keeps it as is and no delegate for
            // callbackMethod is added.
            if( trigger == null )
            {
                trigger = cgObj.AddComponent<UIEventTrigger>();
                var eventDeterget = new EventDelegate( this, callbackMethod );
                trigger.onClick.Add( (EventDelegate)eventDeterget );
            }
        }
        
        // labelList keeps every generated label in menu order.
        labelList.Add( label );

        // Each entry moves the next one down by the template height plus 10; with a height of 30,
        // labels land at y = 0, -40, -80 and so on. menuY is a field, so it is not reset between
        // calls.
        menuY -= ( baseLabel.height + 10 );
    }
    //********************************************




    /// <summary>
    /// 開始
    /// </summary>
    void Start()
    {
        //========================================
        // メニューを生成
        //========================================
        if( menuRoot != null && baseLabel != null )
        {
            // Skipped entirely when either reference is missing, which leaves the scene with no
            // menu.
            InitializeMenu();
        }
    }

    /// <summary>
    /// 更新
    /// </summary>
    void Update()
    {
    }









    //--------------------------------------------
    private void OnDoubleAxe()
    {
        // Each handler pairs one WeaponMotionType with a fixed manage ID string and does nothing
        // else. All seventeen handlers below follow this same pattern, one per menu label.
        this.startMultiBattle( PlayerEquipmentInfo.WeaponMotionType.DoubleAxe, "00056" );
    }
    //--------------------------------------------
    private void OnDoubleDagger()
    {
        this.startMultiBattle( PlayerEquipmentInfo.WeaponMotionType.DoubleDagger, "80029" );
    }
    //--------------------------------------------
    private void OnDoubleFan()
    {
        this.startMultiBattle( PlayerEquipmentInfo.WeaponMotionType.DoubleFan, "00054" );
    }
    //--------------------------------------------
    private void OnDoubleSword()
    {
        this.startMultiBattle( PlayerEquipmentInfo.WeaponMotionType.DoubleSword, "80004" );
    }
    //--------------------------------------------
    private void OnDoubleTonfa()
    {
        this.startMultiBattle( PlayerEquipmentInfo.WeaponMotionType.DoubleTonfa, "00006" );
    }
    //--------------------------------------------
    private void OnFightFist()
    {
        this.startMultiBattle( PlayerEquipmentInfo.WeaponMotionType.FightFist, "80002" );
    }
    //--------------------------------------------
    private void OnFightKick()
    {
        this.startMultiBattle( PlayerEquipmentInfo.WeaponMotionType.FightKick, "80027" );
    }
    //--------------------------------------------
    private void OnMagicFloat()
    {
        this.startMultiBattle( PlayerEquipmentInfo.WeaponMotionType.MagicFloat, "80001" );
    }
    //--------------------------------------------
    private void OnMagicShoot()
    {
        this.startMultiBattle( PlayerEquipmentInfo.WeaponMotionType.MagicShoot, "00013" );
    }
    //--------------------------------------------
    private void OnPolearmLance()
    {
        this.startMultiBattle( PlayerEquipmentInfo.WeaponMotionType.PolearmLance, "80003" );
    }
    //--------------------------------------------
    private void OnPolearmNaginata()
    {
        this.startMultiBattle( PlayerEquipmentInfo.WeaponMotionType.PolearmNaginata, "80028" );
    }
    //--------------------------------------------
    private void OnPolearmRod()
    {
        this.startMultiBattle( PlayerEquipmentInfo.WeaponMotionType.PolearmRod, "00017" );
    }
    //--------------------------------------------
    private void OnPolearmScythe()
    {
        this.startMultiBattle( PlayerEquipmentInfo.WeaponMotionType.PolearmScythe, "00058" );
    }
    //--------------------------------------------
    private void OnTwoHandedAxe()
    {
        this.startMultiBattle( PlayerEquipmentInfo.WeaponMotionType.TwoHandedAxe, "00015" );
    }
    //--------------------------------------------
    private void OnTwoHandedHammer()
    {
        this.startMultiBattle( PlayerEquipmentInfo.WeaponMotionType.TwoHandedHammer, "00020" );
    }
    //--------------------------------------------
    private void OnTwoHandedKatana()
    {
        this.startMultiBattle( PlayerEquipmentInfo.WeaponMotionType.TwoHandedKatana, "80030" );
    }
    //--------------------------------------------
    private void OnTwoHandedSword()
    {
        this.startMultiBattle( PlayerEquipmentInfo.WeaponMotionType.TwoHandedSword, "80005" );
    }
    //--------------------------------------------

    /// <summary>
    /// MultiBattle検証.
    /// </summary>
    /// <param name="type"></param>
    private void startMultiBattle( PlayerEquipmentInfo.WeaponMotionType type, string manageId )
    {
        // All three parameters are pushed before ChangeScene, so they are already queued when
        // MultiBattle is requested. The plain emulator entry in SceneDebugMenu pushes only the
        // emulator flag.
        GameManager.PushSceneParam( BattleBaseScene.PARAM_DEBUG_WEAPON_MOTION_TYPE, type );
        GameManager.PushSceneParam( BattleBaseScene.PARAM_DEBUG_MANAGE_ID, manageId );
        GameManager.PushSceneParam( BattleBaseScene.PARAM_EMULATOR, true );

        // No fade, with the same 0.5f and 0.0f arguments used by the other debug scene changes.
        GameManager.ChangeScene( GameManager.Scene.MultiBattle, GameManager.Fade.None, 0.5f, 0.0f );
    }
}
