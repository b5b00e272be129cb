/*
 * Opens tutorial help panels by numeric id and reports completion of the regular ones to the
 * server. A static table maps each id to a prefab name under Prefabs/Scene/TutorialPanel/;
 * negative ids are tutorial-only panels and positive ids are regular ones. setTutorialPanel
 * instantiates that prefab under the given parent, opens it as a modal dialog with the supplied
 * callbacks, sends a clear request for a positive id, and refreshes the scene's sprite atlas. An
 * id missing from the table, such as 0 or 13, makes the dictionary lookup throw
 * KeyNotFoundException.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using Torteza;
using Torteza.Net;
using Torteza.Resource;
using Web;
using static Web.ApiUrl;

/// チュートリアル用のパネル処理
public class TutorialPanelController {

    // 管理ID

    // ----- チュートリアル専用ID -----
    /// 通常攻撃の説明パネル
    public const int PANEL_ID_NOMAL_ATK = -1;
    /// スキルの説明パネル
    public const int PANEL_ID_SKILL = -2;
    /// QTEの説明パネル
    public const int PANEL_ID_QTE = -3;
    /// 共鳴の説明パネル
    public const int PANEL_ID_RESONANCE = -4;
    /// 仲人の説明パネル
    public const int PANEL_ID_PROPOSE = -5;
    /// 世代変更の説明パネル
    public const int PANEL_ID_CHANGE_GENERATION = -6;
    /// ヒーロー行動の説明パネル
    public const int PANEL_ID_HERO_APPEARANCE = -7;
    /// 手順パネル
    public const int PANEL_ID_PROCEDURE = -8;

    // ----- 通常ID -----
    /// 枝掲示板
    public const int PANEL_ID_ABILITY_BORD = 1;
    /// 専用武器
    public const int PANEL_ID_EQUIPMENT = 2;
    /// 特訓
    public const int PANEL_ID_BUILDUP = 3;
    /// エクスパート
    public const int PANEL_ID_PROMOTER = 4;
    /// 対戦選択
    public const int PANEL_ID_BATTLE_SELECT = 5;
    //ソロバトル
    public const int PANEL_ID_SOLO_BATTLE = 6;
    //マルチバトル
    public const int PANEL_ID_MULTI_BATTLE = 7;
    /// 任務
    public const int PANEL_ID_ACHIEVEMENT = 8;
    /// 成人ゲージ
    public const int PANEL_ID_PROPOSE_GAUGE = 9;
    /// ガチャ1ページ目
    public const int PANEL_ID_GACHA_1 = 10;
    /// ガチャ2ページ目
    public const int PANEL_ID_GACHA_2 = 11;
    /// ガチャ絆壊
    public const int PANEL_ID_KITSUNEKO = 12;
    /// ガチャの拡張版
    public const int PANEL_ID_GACHA_FEVER = 14;
    /// バトル同期
    public const int PANEL_ID_BATTLE_SYNCRONIZE = 15;
    /// バトル同期ポイント購入
    public const int PANEL_ID_BATTLE_SYNCRONIZE_POINT = 16;

    /// <summary>
    /// One request object is held by the singleton and re-initialised for every clear request.
    /// </summary>
    private Torteza.Net.ApiConnect ConnectApiAbirity = new Torteza.Net.ApiConnect();

    // シングルトン変数
    private static TutorialPanelController instance = null;

    // プレハブ一覧
    static private Dictionary<int, string> prefabNameList = new Dictionary<int, string>()
        {
            // ----- チュートリアル用ウィンドウ -----
            { PANEL_ID_NOMAL_ATK, "NomalAtk" },
            { PANEL_ID_SKILL, "SkillInvocation" },
            { PANEL_ID_QTE, "QTE" },
            { PANEL_ID_RESONANCE, "Resonance" },
            { PANEL_ID_PROPOSE, "Propose" },
            { PANEL_ID_CHANGE_GENERATION, "ChangeGeneration" },
            { PANEL_ID_HERO_APPEARANCE, "HeroAppearance" },
            { PANEL_ID_PROCEDURE, "Procedure" },

            // ----- 通常 -----
            { PANEL_ID_ABILITY_BORD, "AbilityBord" },
            { PANEL_ID_EQUIPMENT, "Installing" },
            { PANEL_ID_BUILDUP, "Strengthen" },
            { PANEL_ID_PROMOTER, "Awake" },
            { PANEL_ID_BATTLE_SELECT, "BatteleSerect" },
            { PANEL_ID_SOLO_BATTLE, "SoloBattele" },
            { PANEL_ID_MULTI_BATTLE, "MultiBattele" },
            { PANEL_ID_ACHIEVEMENT, "Mission" },
            { PANEL_ID_PROPOSE_GAUGE, "AdultGage" },
            { PANEL_ID_GACHA_1, "GasyaPnl1" },
            { PANEL_ID_GACHA_2, "GasyaPnl2" },
            { PANEL_ID_KITSUNEKO, "Kitsuneko" },
            { PANEL_ID_GACHA_FEVER, "GasyaKakuhen" },
            { PANEL_ID_BATTLE_SYNCRONIZE, "Synchronize" },
            { PANEL_ID_BATTLE_SYNCRONIZE_POINT, "SynchronizePt" },
        };

    /**
        シングルトンで取得
    */
    public static TutorialPanelController getInstance()
    {
        // Created lazily on the first call. This is a plain class, not a component, so it is not
        // tied to any scene.
        if (instance == null)
        {
            instance = new TutorialPanelController();
        }
        return instance;
    }

    /**
        プレハブからパネルを開く
        @param    id              タッチされたボタンに設定されたパネルID
        @param    parent          親トランスフォーム
        @param    _callbackOk     Ok処理
        @param    _callbackNo     No処理
        @return                   開いたダイアログ
    */
    public GameObject setTutorialPanel(int id, Transform parent, Action _callbackOk = null , Action _callbackNo = null, Action _callbackCloseWindow = null, bool _isAutoClose = true)
    {
        // ローカルプレハブを読み込み
        GameObject prefab = ResourceManager.LoadLocalPrefab("Prefabs/Scene/TutorialPanel/" + prefabNameList[id]);

        // インスタンス化
        GameObject instObj = (GameObject)UnityEngine.Object.Instantiate(prefab);

        // 親を設定
        instObj.transform.parent = parent;
        // Assigning transform.parent keeps the world transform and adjusts localScale to match, so
        // this resets the panel to unit scale relative to its new parent.
        instObj.transform.localScale = Vector3.one;

        // OpenDefaultを利用してダイアログを開く
        instObj.GetComponent<OmModalDialog>().OpenDefault(_callbackOk, _callbackNo, _callbackCloseWindow, _isAutoClose);

        // チュートリアル完了APIを発行
        // 通常IDのパネルなら
        if (-0 < id)
        {
            // -0 < id is the same as 0 < id, so only regular panels (ids 1 and up) send
            // TUTORIAL_CLEAR with the id as a post parameter. Tutorial-only panels send nothing.
            ConnectApiAbirity.Init(API_ID.TUTORIAL_CLEAR, true);
            ConnectApiAbirity.AddPostParam("id", id);
            ConnectApiAbirity.Start(true, true);            
        }

        // シーンのインスタンスを取得
        NativeBaseScene scene = GameManager.GetCurrentScene();
        // The atlas refresh is skipped when no scene is current; the panel is still returned.
        if (scene != null)
        {
            // シーン単位で利用するアトラスを読み込む
            scene.UpdateSpriteAtlas();
        }

        return instObj;
    }
}
