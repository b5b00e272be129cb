/*
 * Base scene for battles. StartScene reads the quest, stage, fiance, emulator and debug values
 * from the scene parameters, and outside the tutorial stores the quest, stage and fiance ids in
 * player prefs as continue data. The back key is forwarded to the battle manager. A long loading
 * screen is wrapped by helpers that do nothing when no loading screen is shown. CloseLoading also
 * destroys loadingRoot, so the helpers are meant to run between ShowLoading and CloseLoading.
 */
using UnityEngine;
using Belredor;
using Belredor.Data;
using Belredor.Gui;

/// <summary>
/// バトルシーンの基礎となるクラス.
/// </summary>
public class BattleBaseScene : NativeBaseScene
{
    /// <summary>
    /// Battle type identifiers shared as plain ints.
    /// </summary>
    public const int BATTLE_TYPE_TUTORIAL    = 0;
    public const int BATTLE_TYPE_SOLO        = 1;
    public const int BATTLE_TYPE_HONEYMOON   = 2;
    public const int BATTLE_TYPE_MULTI       = 3;

    /// <summary>
    /// Server error codes that subclasses can compare against.
    /// </summary>
    protected static int ERROR_CODE_CONTINUE = 1003;                                       // コンティニュー不可.
    protected static int ERROR_CODE_NOT_FOUND_FIANCE = 1015;                               // 指定した蜜月が見つからない. (課金要素によるコンテンツ停止済み等).

    /// <summary>
    /// Parent for the loading screen; CloseLoading destroys this object and clears the field.
    /// </summary>
    [SerializeField] protected Transform loadingRoot;         // ローディングの親.

    public static string PARAM_BATTLE_GROUP_ID = "battle_group_id";
    public static string PARAM_QUEST_ID = "quest_id";
    public static string PARAM_QUEST_STAGE_ID = "quest_stage_id";
    public static string PARAM_FIANCE_ID = "fiance_id";
    public static string PARAM_EMULATOR = "is_emulator";

    public static string PARAM_DEBUG_WEAPON_MOTION_TYPE = "weapon_motion_type";
    public static string PARAM_DEBUG_MANAGE_ID = "manage_id";

    /// <summary>
    /// Player-prefs keys under which SaveContinueData stores the ids and DeleteContinueData removes
    /// them.
    /// </summary>
    public static string KEY_CONTINUE_QUEST_ID = "key_continue_quest_id";
    public static string KEY_CONTINUE_QUEST_STAGE_ID = "key_continue_quest_stage_id";
    public static string KEY_CONTINUE_FIANCE_ID = "key_continue_fiance_id";

    protected PlayerEquipmentInfo.WeaponMotionType debugWeaponMotionType = PlayerEquipmentInfo.WeaponMotionType.None;
    protected bool isEmulatorMode = false;                    // テスト用通信ストップモード.
    protected string battleGroupId = string.Empty;            // サーバー上でのクエスト識別ID(ガチャバトル等)
    protected int questId = 1;                                // クエストID.
    protected int questStageId = 1;                           // クエストステージID.
    protected OmLoadingLong loading = null;                   // ローディング画面.
    protected int fianceId = -1;                              // 蜜月ID.
    protected string debugManageId = string.Empty;            // デバッグ用のマネージ番号 (アイテムリストウィンドウで取得する). 

    protected override void InitializeScene( bool isAutoLogin )
    {
        // Set before calling the base so the base initialization sees that this scene has no
        // header or footer.
        isUsedHeaderAndFooter = false;

        base.InitializeScene( isAutoLogin );
    }

    public override void StartScene()
    {
        // The base StartScene runs first, then the fields are filled from parameters; a missing
        // parameter gives quest and stage 1, fiance -1 and emulator mode off.
        base.StartScene();

        battleGroupId = GetParamString( PARAM_BATTLE_GROUP_ID, string.Empty );
        questId = GetParamInt( PARAM_QUEST_ID, 1 );
        questStageId = GetParamInt( PARAM_QUEST_STAGE_ID, 1 );
        fianceId = GetParamInt( PARAM_FIANCE_ID, -1 );
        isEmulatorMode = GetParamBool( PARAM_EMULATOR, false );

        debugWeaponMotionType = GetParamEnum( PARAM_DEBUG_WEAPON_MOTION_TYPE, PlayerEquipmentInfo.WeaponMotionType.None );
        debugManageId = GetParamString( PARAM_DEBUG_MANAGE_ID, string.Empty );

        // Continue data is not written during the tutorial.
        if( OmGlobalValues.GetInstance().IsPlayingTutorial() == false ) {
            SaveContinueData();
        }
    }


    /// <summary>
    /// コンティニュー情報を保存します.
    /// </summary>
    public void SaveContinueData()
    {
        OmPlayerPrefs.SetInt( KEY_CONTINUE_QUEST_ID, questId, true );                                                              // クエストID.
        OmPlayerPrefs.SetInt( KEY_CONTINUE_QUEST_STAGE_ID, questStageId, true );                                                   // ステージID.
        OmPlayerPrefs.SetInt( KEY_CONTINUE_FIANCE_ID, fianceId, true );                                                            // 蜜月ID.
        // Save flushes the three values written above.
        OmPlayerPrefs.Save();
    }

    /// <summary>
    /// コンティニュー情報を削除します.
    /// </summary>
    public void DeleteContinueData()
    {
        OmPlayerPrefs.Delete( KEY_CONTINUE_QUEST_ID );
        OmPlayerPrefs.Delete( KEY_CONTINUE_QUEST_STAGE_ID );
        OmPlayerPrefs.Delete( KEY_CONTINUE_FIANCE_ID );
        // Save makes the removal persistent.
        OmPlayerPrefs.Save();
    }

    /// <summary>
    /// 戻るキーが押されたとき.
    /// </summary>
    public override void OnBackKey()
    {
        Belredor.Battle.BattleManager manager = Belredor.Battle.BattleManager.GetInstance();
        // Does nothing when no BattleManager instance exists.
        if( manager != null ) {
            manager.OnBackKey();
        }
    }


    /// <summary>
    /// ローディングを表示します.
    /// </summary>
    protected void ShowLoading()
    {
        // Calling it again while a loading screen exists neither creates a second one nor replays
        // the fade.
        if( loading == null ) {
            loading = OmLoadingLong.Create( loadingRoot );
            // Starts the gauge animation at 0 percent with normal speed.
            loading.SetGaugePercentAnim( 0.0f, 1.0f );
            GameManager.PlayFadeNow( GameManager.Fade.WhiteIn );
        }
    }

    /// <summary>
    /// ローディングを閉じます.
    /// </summary>
    protected void CloseLoading()
    {
        if( loading != null ) {
            loading.Destroy();
            loading = null;
        }

        if( loadingRoot != null ) {
            Destroy( loadingRoot.gameObject );
            loadingRoot = null;
        }

        // Runs after the loading objects are destroyed so their assets can be released.
        Resources.UnloadUnusedAssets();
    }

    /// <summary>
    /// ロードゲージを進行させます.
    /// </summary>
    protected void ToLoadingPercent( float percent, float speedScale = 1.0f )
    {
        // Animates the gauge toward percent; speedScale scales the animation speed, 1 by default.
        if( loading != null ) {
            loading.SetGaugePercentAnim( percent, speedScale );
        }
    }

    protected void SetLoadingPercent( float percent )
    {
        // Same as ToLoadingPercent with a speed scale of 1.
        if( loading != null ) {
            loading.SetGaugePercentAnim( percent, 1.0f );
        }
    }

    protected void StopLoadingPercent()
    {
        if( loading != null ) {
            loading.StopGaugePercent();
        }
    }

    protected void SetStatusMessage( OmLoadingLong.Status status )
    {
        if( loading != null ) {
            loading.SetStatusMessage( status );
        }
    }
}
