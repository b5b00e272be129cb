/*
 * Main debug menu that leads to the other scenes and offers account, cache and server tools. Start
 * clones baseLabel under menuRoot into eight clickable entries, each bound by method name to a
 * handler. It then destroys the template and hides the server menu object. Every Update refreshes
 * the login status label and clears the static isFirstScene flag, which the server toggle handlers
 * check to ignore calls made before the first Update of the first menu load. Most handlers push
 * scene parameters and then call GameManager.ChangeScene, and several return early when no account
 * is logged on.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

using Torteza;
using Torteza.Resource;
using Web;

using Belredor.Gui;
using Belredor.Data;


/// <summary>
/// シーン：Debug用Menu（調整用）
/// </summary>
public class SceneDebugMenu : NativeBaseScene {
    //********************************************
    private const string KEY_SERVER_TARGET = "debug_server_target";
    /// <summary>
    /// Shows the login status text, which UpdateLoginState rewrites every frame; it may be left
    /// unassigned.
    /// </summary>
    public UILabel loginStateLabel;    // ログイン状態ラベル
    public Transform menuRoot;    // メニュー
    /// <summary>
    /// Template for the generated entries; it is destroyed and set to null at the end of
    /// InitializeMenu.
    /// </summary>
    public UILabel baseLabel;        // 基準ラベル（ほかのラベルを生成するために使用）
    /// <summary>
    /// Y position of the next entry; each entry lowers it by the template height plus 10.
    /// </summary>
    float menuY = 0.0f;    // メニュー表示のY
    //********************************************
    public List<UILabel> labelList = new List<UILabel>();  // ラベルリスト
    /// <summary>
    /// Indexed directly by the server handlers: element 0 belongs to OnChangeServerDev1 and element
    /// 1 to OnChangeServerStaging, so the list needs at least two toggles in that order.
    /// </summary>
    [SerializeField] private List<UIToggle> serverToggleList = new List<UIToggle>();   // サーバートグルリスト
    //********************************************
    [SerializeField] private GameObject serverMenuRootObj;      // サーバー用Menu.
    /// <summary>
    /// Target of SetLog; each log call replaces the previous text.
    /// </summary>
    [SerializeField] private UILabel logLabel;                  // ログ用ラベル.
    //********************************************
    private static bool isFirstScene = true;
    //********************************************

    /// <summary>
    /// Sceneを初期化する.
    /// ・自動ログインが有効な場合、ログインが行われたタイミングで呼ばれる
    /// ・自動ログインが無効な場合、start とほぼ同タイミングで呼ばれる
    /// 
    /// ※Resourcesにある prefab を使用する
    /// </summary>
    protected override void InitializeScene(bool isAutoLogin)
    {
        //********************************************
        // ベースの初期化
        base.InitializeScene(isAutoLogin);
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
    /// 開始
    /// </summary>
    void Start()
    {
        //========================================
        // メニューを生成
        //========================================
        if (menuRoot != null && baseLabel != null)
        {
            // Requires both menuRoot and baseLabel; otherwise no entries are built.
            InitializeMenu();
        }

        // サーバー用Menu無効化.
        if (serverMenuRootObj != null)
        {
            // The server menu starts hidden each time this scene starts.
            serverMenuRootObj.SetActive(false);
        }
    }

    /// <summary>
    /// 更新
    /// </summary>
    void Update()
    {
        // Runs every frame, so the label follows login changes while the menu is open.
        UpdateLoginState();
        // The server toggles' own start-up calls (before the first Update) are the ones skipped.
        isFirstScene = false;
    }

    /// <summary>
    /// メニュー初期化.
    /// </summary>
    /// <returns></returns>
    private void InitializeMenu()
    {
        //========================================
        AddMenuLabel("ゲーム開始", "OnSelectedLogin");
        AddMenuLabel("ホーム(要ログイン)", "OnSelectedLobby");
        AddMenuLabel("キャッシュクリア", "OnSelectedCacheClear");
        AddMenuLabel("Torteza開発メニュー(要ログイン)", "OnSelectedDebugTorteza");
        AddMenuLabel("前のシーンに戻る(1回のみ)", "OnSelectedBeforeScene");
        AddMenuLabel("エミュ:マルチバトル(要ログイン)", "OnSelectedMultiBattleEmulator");
        AddMenuLabel("エミュ:装備を選んでマルチバトル(要ログイン)", "OnSelectedEquipmentMultiBattleEmulator");
        // Only these eight handlers are wired from here; the other public handlers in this class
        // are not bound by InitializeMenu.
        AddMenuLabel("ﾛｰｶﾙPUSH通知登録(1分後に届きます)", "OnSelectedAddLocalNotification");


        //========================================
        // ベースラベルを破棄
        if (baseLabel != null)
        {
            // Must run after the last AddMenuLabel call, because that method clones the template
            // and reads its height.
            GameObject.Destroy(baseLabel.gameObject);
            baseLabel = null;
        }
    }
    /// <summary>
    /// ラベル生成
    /// </summary>
    private void AddMenuLabel(string labelName, string callbackMethod)
    {
        // オブジェクト生成
        GameObject cgObj = GameObject.Instantiate(baseLabel.gameObject) as GameObject;    // cgObj ... character generate object
        cgObj.transform.parent = menuRoot;
        cgObj.transform.localScale = Vector3.one;
        cgObj.transform.localPosition = new Vector3(0.0f, menuY, 0.0f);
        // ラベル取得
        UILabel label = cgObj.GetComponent<UILabel>();
        label.name = labelName;// 名前を設定
        label.text = labelName;// テキスト表示

        if (!string.IsNullOrEmpty(callbackMethod)) // コールバックが設定されていればイベントをセット
        {
            // If the clone already has a UIEventTrigger, it is left unchanged and no delegate for
            // callbackMethod is added.
            UIEventTrigger trigger = cgObj.GetComponent<UIEventTrigger>();
            if (trigger == null)
            {
                trigger = cgObj.AddComponent<UIEventTrigger>();
                var eventDeterget = new EventDelegate(this, callbackMethod);
                trigger.onClick.Add((EventDelegate)eventDeterget);
            }
        }

        labelList.Add(label);

        // For example, with a template height of 40 the entries sit at y = 0, -50, -100 and so on.
        menuY -= (baseLabel.height + 10);
    }

    //--------------------------------------------
    #region Actions
    //--------------------------------------------
    /// <summary>
    /// ログイン状態を更新
    /// </summary>
    private void UpdateLoginState()
    {
        if (loginStateLabel != null)
        {
            // A completed logon takes priority over a login in progress; any other state shows as
            // logged out.
            if (Account.Controller.IsLogon() == true)
            {
                loginStateLabel.text = "Login State: Log On - " + Account.Controller.LoginID;
            }
            else if (Account.Controller.IsPlayingLogin() == true)
            {
                loginStateLabel.text = "Login State: Login Playing";
            }
            else
            {
                loginStateLabel.text = "Login State: Log Out";
            }
        }
    }

    /// <summary>
    /// ログイン
    /// </summary>
    public void OnLoginExecute()
    {
        // Starts a login only when none is active or running, so repeated calls do not start a
        // second one.
        if (!Account.Controller.IsLogon() && !Account.Controller.IsPlayingLogin())
        {
            // ログイン開始（非同期）
            Account.Controller.StartLogin(false);
        }
    }

    /// <summary>
    /// アカウント削除
    /// </summary>
    public void OnDeleteAccount()
    {
        // 保持データを削除
        Account.Controller.DeleteLoginData();
        // Login data is removed first, then every stored preference is deleted and saved, and
        // finally the global values are cleared.
        OmPlayerPrefs.DeleteAll();
        OmPlayerPrefs.Save();

        // GlobalValueのデータも削除.
        OmGlobalValues.GetInstance().ClearValues();

        this.SetLog("Account Delete Complete");
    }

    //********************************************

    /// <summary>
    /// サーバー変更
    /// </summary>
    public void OnChangeServerDev1()
    {
        // 初回は処理しない.
        if (isFirstScene == true)
        {
            // While the flag is still true, this returns without reading the toggle.
            return;
        }

        // Acts only when its toggle is now on; a call for the toggle turning off changes nothing.
        // Index 0 selects the first custom app and resource domain and stores 0 under
        // KEY_SERVER_TARGET.
        if (serverToggleList[0].value == true)
        {
            //変更予約セット.
            OmPlayerPrefs.SetInt(KEY_SERVER_TARGET, 0, false);
            OmPlayerPrefs.Save();

            AppConfig.SetCustomAppDomainAt(0);
            AppConfig.SetCustomResourceDomainAt(0);
        }
    }
    /// <summary>
    /// Same as OnChangeServerDev1 but for index 1, except that AppConfig is updated before the
    /// preference is written.
    /// </summary>
    public void OnChangeServerStaging()
    {
        // 初回は処理しない.
        if (isFirstScene == true)
        {
            return;
        }

        if (serverToggleList[1].value == true)
        {
            AppConfig.SetCustomAppDomainAt(1);
            AppConfig.SetCustomResourceDomainAt(1);
            OmPlayerPrefs.SetInt(KEY_SERVER_TARGET, 1, false);
            OmPlayerPrefs.Save();
        }
    }
    /// <summary>
    /// WL開発メニュー
    /// </summary>
    private void OnSelectedDebugTorteza()
    {
        GameManager.ChangeScene(GameManager.Scene.DebugTortezaMember, GameManager.Fade.None, 0.5f, 0.0f);
    }

    //********************************************
    /// <summary>
    /// ログイン
    /// </summary>
    public void OnSelectedLogin()
    {
        GameManager.ChangeScene(GameManager.Scene.Login, GameManager.Fade.None, 0.5f, 0.0f);
    }

    /// <summary>
    /// 前のシーンに戻る
    /// </summary>
    public void OnSelectedBeforeScene()
    {
        // ChangeBeforeScene takes no target scene, only the fade arguments.
        GameManager.ChangeBeforeScene(GameManager.Fade.None, 0.5f, 0.0f);
    }

    /// <summary>
    /// ダウンロード
    /// </summary>
    public void OnSelectedDownload()
    {
        GameManager.ChangeScene(GameManager.Scene.Download, GameManager.Fade.None, 0.5f, 0.0f);
    }

    /// <summary>
    /// メンテナンス
    /// </summary>
    public void OnSelectedMaintenance()
    {
        GameManager.ChangeScene(GameManager.Scene.Maintenance, GameManager.Fade.None, 0.5f, 0.0f);
    }

    /// <summary>
    /// タイトル
    /// </summary>
    public void OnSelectedTitle()
    {
        GameManager.ChangeScene(GameManager.Scene.Title, GameManager.Fade.None, 0.5f, 0.0f);
    }
    //********************************************

    //********************************************
    /// <summary>
    /// ロビー
    /// </summary>
    public void OnSelectedLobby()
    {
        // Does nothing when not logged on, with no message; both emulator entries use the same
        // guard.
        if (!Account.Controller.IsLogon())
            return;

        GameManager.ChangeScene(GameManager.Scene.Lobby, GameManager.Fade.None, 0.5f, 0.0f);
    }
    //********************************************


    /// <summary>
    /// キャッシュクリア
    /// </summary>
    public void OnSelectedCacheClear()
    {
        ResourceManager.ClearAllCacheAssetFile();
        // The message is set as soon as the call returns; OnEndCacheClear writes the same text.
        SetLog("Cache Clear End");
    }
    //********************************************
    /// <summary>
    /// キャッシュクリア
    /// </summary>
    public void OnEndCacheClear()
    {
        SetLog("Cache Clear End");
    }


    /// <summary>
    /// クエスト選択
    /// </summary>
    public void OnBattleSelect()
    {
        GameManager.ChangeScene( GameManager.Scene.BattleSelect, GameManager.Fade.None, 0.5f, 0.0f );
    }

    /// <summary>
    /// クエスト選択(ソロ)
    /// </summary>
    public void OnSoloSelect()
    {
        GameManager.ChangeScene( GameManager.Scene.SoloSelect, GameManager.Fade.None, 0.5f, 0.0f );
    }

    /// <summary>
    /// クエスト選択(マルチ)
    /// </summary>
    public void OnMultiSelect()
    {
        GameManager.ChangeScene( GameManager.Scene.MultiSelect, GameManager.Fade.None, 0.5f, 0.0f );
    }
    /// <summary>
    /// ショップ
    /// </summary>
    public void OnShop()
    {
        // Unlike the handlers above, this one and several below pass only three arguments to
        // ChangeScene.
        GameManager.ChangeScene( GameManager.Scene.Shop, GameManager.Fade.None, 0.5f );
    }

    /// <summary>
    /// スタンプ
    /// </summary>
    public void OnStamp()
    {
        GameManager.ChangeScene( GameManager.Scene.Stamp, GameManager.Fade.None, 0.5f );
    }

    public void OnAbirityBord()
    {
        GameManager.ChangeScene(GameManager.Scene.AbirityBord, GameManager.Fade.None, 0.5f);
    }


    public void OnChangeGeneration()
    {
        GameManager.ChangeScene(GameManager.Scene.ChangeGeneration, GameManager.Fade.None, 0.5f);
    }


    /// <summary>
    /// ソロバトル
    /// </summary>
    public void OnSoloBattle()
    {
        GameManager.ChangeScene(GameManager.Scene.SoloBattle, GameManager.Fade.None, 0.5f);
    }

    /// <summary>
    /// ソロバトル結果テスト
    /// </summary>
    public void OnSoloBattleResult()
    {
        GameManager.ChangeScene(GameManager.Scene.SoloBattleResult, GameManager.Fade.None, 0.5f);
    }


    /// <summary>
    /// マルチバトル
    /// </summary>
    public void OnSelectedMultiBattle()
    {
        GameManager.ChangeScene( GameManager.Scene.MultiBattle, GameManager.Fade.None, 0.5f,0.0f );
    }

    /// <summary>
    /// マルチバトル(エミュ)
    /// </summary>
    public void OnSelectedMultiBattleEmulator()
    {
        if ( !Account.Controller.IsLogon() )
            return;
        
        // Only the emulator flag is pushed; the weapon motion type and manage ID that
        // SceneDebugEquipmentBattle pushes are not set from here.
        GameManager.PushSceneParam(BattleBaseScene.PARAM_EMULATOR, true );
        GameManager.ChangeScene( GameManager.Scene.MultiBattle, GameManager.Fade.None, 0.5f, 0.0f );
    }

    /// <summary>
    /// 装備を選んでマルチバトル(エミュ)
    /// </summary>
    public void OnSelectedEquipmentMultiBattleEmulator()
    {
        if ( !Account.Controller.IsLogon() )
            return;
        
        // Goes to the weapon picker scene instead of straight into battle.
        GameManager.ChangeScene( GameManager.Scene.DebugEquipmentBattle, GameManager.Fade.None, 0.5f, 0.0f );
    }

    /// <summary>
    /// マルチバトルリザルトテスト(ターゲットあり)
    /// </summary>
    public void OnSelectedMultiResultFindTarget()
    {
        // The three result tests push the same debugApi and questType values and differ only in
        // which synchro debug flag is set.
        GameManager.PushSceneParams( new Dictionary<string,object>()
        {
            { "debugApi", true },
            { "questType", 2 },
            { "synchroTaregeDebug", true },
        } );
        GameManager.ChangeScene( GameManager.Scene.MultiBattleResult, GameManager.Fade.None, 0.5f, 0.0f );
    }

    /// <summary>
    /// マルチバトルリザルトテスト(ターゲットなし)
    /// </summary>
    public void OnSelectedMultiResultNoneTarget()
    {
        GameManager.PushSceneParams( new Dictionary<string,object>()
        {
            { "debugApi", true },
            { "questType", 2 },
            { "synchroNoneDebug", true },
        } );
        GameManager.ChangeScene( GameManager.Scene.MultiBattleResult, GameManager.Fade.None, 0.5f, 0.0f );
    }

    /// <summary>
    /// マルチバトルリザルトテスト(フレンドターゲット)
    /// </summary>
    public void OnSelectedMultiResultFrendTarget()
    {
        GameManager.PushSceneParams( new Dictionary<string,object>()
        {
            { "debugApi", true },
            { "questType", 2 },
            { "synchroFrendDebug", true },
        } );
        GameManager.ChangeScene( GameManager.Scene.MultiBattleResult, GameManager.Fade.None, 0.5f, 0.0f );
    }


    /// <summary>
    /// ハネムーン
    /// </summary>
    public void OnSelectedHoneymoonQuest()
    {
        GameManager.ChangeScene( GameManager.Scene.HoneymoonQuest, GameManager.Fade.None, 0.5f, 0.0f );
    }

    public void OnSelectedHoneymoonResult()
    {
        // questType is 3 here, against 2 in the multi-battle result tests.
        GameManager.PushSceneParams( new Dictionary<string,object>()
        {
            { "questType", 3 },
        } );
        GameManager.ChangeScene( GameManager.Scene.HoneymoonQuestResult, GameManager.Fade.None, 0.5f, 0.0f );
    }

    //--------------------------------------------

    /// <summary>
    /// プロポーズ(成功)
    /// </summary>
    public void OnSelectedProposeSuccess()
    {
        // The success and failure entries differ only in the PARAM_IS_SUCCESS value passed to the
        // Propose scene.
        GameManager.PushSceneParams( new Dictionary<string,object>()
        {
            { ScenePropose.PARAM_IS_SUCCESS, true },
        } );
        GameManager.ChangeScene( GameManager.Scene.Propose, GameManager.Fade.None, 0.5f, 0.0f );
    }

    /// <summary>
    /// プロポーズ(失敗)
    /// </summary>
    public void OnSelectedProposeFailed()
    {
        GameManager.PushSceneParams( new Dictionary<string,object>()
        {
            { ScenePropose.PARAM_IS_SUCCESS, false },
        } );
        GameManager.ChangeScene( GameManager.Scene.Propose, GameManager.Fade.None, 0.5f, 0.0f );
    }
    //--------------------------------------------

    /// <summary>
    /// アバター外見_部位選択
    /// </summary>
    public void OnSelectedFaceAvatarParts()
    {
        GameManager.ChangeScene(GameManager.Scene.Avatar, GameManager.Fade.None, 0.5f, 0.0f);
    }
    /// <summary>
    /// アバター外見_アイテム一覧
    /// </summary>
    public void OnSelectedFaceAvatarItemList()
    {
        GameManager.ChangeScene(GameManager.Scene.ItemList, GameManager.Fade.None, 0.5f, 0.0f);
    }

    /// <summary>
    /// マルチチュートリアルシーン遷移
    /// </summary>
    public void OnMultiBattleTutorial()
    {
        GameManager.ChangeScene(GameManager.Scene.MultiBattleTutorial, GameManager.Fade.None, 0.5f);
    }

    //--------------------------------------------

    /// <summary>
    /// アチーブメント
    /// </summary>
    public void OnSelectedArchivementBoard()
    {
        // Shows the achievement UI in place, without a scene change.
        AchievementController.getInstance().showAchievementsUI();
    }

    public void OnSelectedAddLocalNotification()
    {
        // ローカル通知の設定
        DateTime notifyTime = DateTime.Now.AddMinutes(1);
        // Seconds are cut to zero, so the notice fires between 0 and 60 seconds from now rather
        // than a full minute later. For example, at 10:15:42 the target is 10:16:42 truncated to
        // 10:16:00, which is 18 seconds away.
        AppLocalNotification.Notify("1", new DateTime(notifyTime.Year, notifyTime.Month, notifyTime.Day, notifyTime.Hour, notifyTime.Minute, 0), "1:test", null);
    }

	//===========================================

	public void OnSelectedMarket()
	{
		// Opens the store through WebViewObject.OpenMarket with a fixed address.
		WebViewObject.OpenMarket( "sample-store://market%3a%2f%2fdetails%3fid%3dcom%2eexample%2egame" );
	}

	//===========================================
	
    /// <summary>
    /// マルチバトルリザルトシーン(チュートリアル)遷移
    /// </summary>
    public void OnSelectedTutorialMBR()
    {
        GameManager.ChangeScene(GameManager.Scene.MultiBattleResultTutorial, GameManager.Fade.None, 0.5f);
    }

    //--------------------------------------------
    #endregion
    //--------------------------------------------

    /// <summary>
    /// ログにセット.
    /// </summary>
    /// <param name="log"></param>
    private void SetLog(string log)
    {
        // Does nothing when logLabel is not assigned.
        if (logLabel != null)
        {
            logLabel.text = log;
        }
    }
}
