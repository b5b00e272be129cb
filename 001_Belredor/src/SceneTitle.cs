/*
 * Drives the title screen's startup and its account takeover. On scene start it either runs a
 * login, then a URL-list request and a game-start request, or, when already logged on, goes
 * straight to the game-start request; Update moves between these stages by polling the shared
 * urlGetApi connection and three flags. The game-start button is ignored while any stage is
 * pending; after that it logs in, initializes the home socket manager, and either changes to the
 * download scene or shows a no-data dialog. Takeover runs as three chained coroutines: confirm
 * fills Confrim and opens a secret-code popup; execute posts a user ID and key and, when it gets
 * an auth token, starts finish; finish replaces the stored login data and opens the completion
 * popup. Each coroutine sends its request only once the account is logged on, and only once per
 * call, using its own flag. The back key goes to the cache-clear popup first, then to the takeover
 * popup, then to the base scene.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System;

/// <summary>
/// タイトル画面クラス
/// </summary>
public class SceneTitle : NativeBaseScene
{

	// --------------------------------------------------------------
	// 引き継ぎクラス
	// --------------------------------------------------------------
	public class DataTakeoverConfrim
	{
		/// <summary>
		/// Stays empty unless the confirm response carries migration_key, and ApiAccessConfrim
		/// opens the error popup whenever it is null or empty.
		/// </summary>
		public string	migrationKey	= string.Empty;
		/// <summary>
		/// nextActiveTimeAt and registDate stay null, and userID stays 0, when the confirm response
		/// lacks the matching key.
		/// </summary>
		public string	nextActiveTimeAt;
		public string	registDate;
		public int		userID;
	}
	/// <summary>
	/// Filled from the execute response's migration object; a non-empty authTokenId is what starts
	/// the finish call and becomes the saved login data.
	/// </summary>
	public class DataTakeoverExecute
	{
		public string	authTokenId;
		public string	sessionId;
	}


    // --------------------------------------------------------------
    // 定数宣言
    // --------------------------------------------------------------
    // エラーID
    private const int           ERROR_CODE_MIGRATION_SAME_DEVICE_ID = 1030;
    /// <summary>
    /// ApiAccessExecute opens CODE_INPUT_ERROR for this code and COMPLET_ERROR for the one above;
    /// any other error_code opens no popup.
    /// </summary>
    private const int           ERROR_CODE_MIGRATION_FAILURE_CODE   = 1032;
    // 再起動キー
    public  const string        KEY_RELOGIN                         = "relogin";

    // --------------------------------------------------------------
    // 変数宣言
    // --------------------------------------------------------------
    // ポップアップ
    [SerializeField]    private TitlePopupDataTakeover          PopupDataTakeover;
    /// <summary>
    /// SecretCode and SecretCodeError get DisplayUpdate called right after ApiAccessConfrim opens
    /// their popup.
    /// </summary>
    [SerializeField]    private TitleDataTakeoverSecretCode     SecretCode;
    [SerializeField]    private TitleDataTakeoverSecretCodeError   SecretCodeError;
    [SerializeField]    private TitlePopupCacheClear            PopupCacheClear;
    /// <summary>
    /// Opened by GameStartAccess when the logged-on account has no user data.
    /// </summary>
    [SerializeField]    private OmModalDialog                   ErrorNoneData;
    [SerializeField]    private UILabel                         Version;
    [SerializeField]    private GameObject                      BtnData;
    [SerializeField]    private UITexture                       OpenBeta;
    /// <summary>
    /// Hidden in Start and shown for the whole of GameStartAccess, including the login wait.
    /// </summary>
    [SerializeField]    private GameObject                      ModalGameStart;

    // 引き継ぎデータ
    [HideInInspector]   public  string                              inputUserID         = string.Empty;
    [HideInInspector]   public  string                              inputMigrationKey   = string.Empty;
    /// <summary>
    /// Replaced with a fresh instance on each successful confirm response, so values from an
    /// earlier response do not carry over.
    /// </summary>
    public                      DataTakeoverConfrim                 Confrim             = new DataTakeoverConfrim();
    /// <summary>
    /// Each Access method swaps in a new connection before starting its coroutine, so the loop
    /// polls that fresh connection rather than one that has already finished.
    /// </summary>
    private                     Torteza.Net.ApiConnect             ConnectApiConfrim   = new Torteza.Net.ApiConnect();
    /// <summary>
    /// Set true when the coroutine starts and false once Init and Start run, so the request is sent
    /// once even though the loop keeps polling until IsDone.
    /// </summary>
    private                     bool                                apiAccessConfrimFlag;

    /// <summary>
    /// Unlike Confrim, Execute is not recreated per call, so a key missing from a later response
    /// leaves the earlier value in place.
    /// </summary>
    public                      DataTakeoverExecute                 Execute             = new DataTakeoverExecute();
    private                     Torteza.Net.ApiConnect             ConnectApiExecute   = new Torteza.Net.ApiConnect();
    private                     bool                                apiAccessExecuteFlag;

    private                     Torteza.Net.ApiConnect             ConnectApiFinish    = new Torteza.Net.ApiConnect();
    private                     bool                                apiAccessFinishFlag;

    // フェード待ち時間
    private float titleFadeOutTime = 2f;


    // --------------------------------------------------------------
    /// <summary>
    /// 引き継ぎ情報をチェック
    /// </summary>
    // --------------------------------------------------------------
    public void AccessConfrim()
    {
        ConnectApiConfrim = new Torteza.Net.ApiConnect();
        StartCoroutine( ApiAccessConfrim() ) ;
    }
    /// <summary>
    /// Before the connection is done, it starts the request the first time the account is logged
    /// on; once done, it reads the migration object, picks a popup and ends.
    /// </summary>
    IEnumerator ApiAccessConfrim()
    {
        apiAccessConfrimFlag = true;
        while ( true )
        {
            // Paced by the physics step, whereas the execute and finish loops yield null and poll
            // every frame.
            yield return new WaitForFixedUpdate();
            if ( ! ConnectApiConfrim.IsDone )
            {
                if ( Account.Controller.IsLogon() && apiAccessConfrimFlag )
                {
                    apiAccessConfrimFlag = false;
                    ConnectApiConfrim.Init( Web.ApiUrl.API_ID.DATA_TAKEOVER_CONFRIM , true ) ;
                    ConnectApiConfrim.Start( true , true ) ;
                }
            }
            else
            {
                // A finished request that did not reach STATE_SUCCESS falls through to the break with
                // no popup shown.
                if ( ConnectApiConfrim.State == Torteza.Net.ApiConnect.STATE_SUCCESS )
                {
                    Confrim = new DataTakeoverConfrim();
                    string  jsonStr = ConnectApiConfrim.ResponseJson;
                    // A body that does not deserialize to a dictionary leaves json null, so
                    // Confrim keeps an empty key and the error popup opens.
                    IDictionary json = MiniJSON.Json.Deserialize(jsonStr) as IDictionary;
                    if ( json != null )
                    {
                        if ( json.Contains("migration") )
                        {
                            // Precondition: when present, migration must be a JSON object, because
                            // the lookups below use it without a null check.
                            IDictionary migration = json["migration"] as IDictionary;
                            if ( migration.Contains("next_active_time_at") )
                            {
                                Confrim.nextActiveTimeAt = Torteza.JsonAccessor.TryGetValueJ( migration , "next_active_time_at" , string.Empty ) ;
                            }
                            if ( migration.Contains("migration_key") )
                            {
                                Confrim.migrationKey = Torteza.JsonAccessor.TryGetValueJ( migration , "migration_key" , string.Empty ) ;
                            }
                            if ( migration.Contains("regist_date") )
                            {
                                Confrim.registDate = Torteza.JsonAccessor.TryGetValueJ( migration , "regist_date" , string.Empty ) ;
                            }
                            if ( migration.Contains("user_id") )
                            {
                                // userID falls back to 0 when the value cannot be read.
                                Confrim.userID = Torteza.JsonAccessor.TryGetValueJ( migration , "user_id" , 0 ) ;
                            }
                        }
                    }
                    // An empty key, whether absent, empty in the response or never parsed, opens
                    // SECRET_CODE_ERROR; otherwise SECRET_CODE opens. In both cases the popup's
                    // panel gets DisplayUpdate after it opens.
                    if(  string.IsNullOrEmpty(Confrim.migrationKey) )
                    {
                        this.PopupDataTakeover.OpenPopup(TitlePopupDataTakeover.Popup.SECRET_CODE_ERROR);
                        SecretCodeError.DisplayUpdate();
                    }
                    else
                    {
                        this.PopupDataTakeover.OpenPopup(TitlePopupDataTakeover.Popup.SECRET_CODE);
                        SecretCode.DisplayUpdate();
                    }
 
                }
                break;
            }
        }
    }


    // --------------------------------------------------------------
    /// <summary>
    /// 引き継ぎ
    /// </summary>
    // --------------------------------------------------------------
    public void AccessExecute( string userID , string migrationKey )
    {
        ConnectApiExecute = new Torteza.Net.ApiConnect();
        StartCoroutine( ApiAccessExecute( userID , migrationKey ) ) ;
    }
    /// <summary>
    /// Parses ResponseJson whatever State the connection ends in, so an error_code body is handled
    /// here. A migration object leads to the finish call; an error_code picks an error popup
    /// instead.
    /// </summary>
    IEnumerator ApiAccessExecute( string userID , string migrationKey )
    {
        apiAccessExecuteFlag = true;
        while ( true )
        {
            yield return null;
            if ( ! ConnectApiExecute.IsDone )
            {
                if ( Account.Controller.IsLogon() && apiAccessExecuteFlag )
                {
                    apiAccessExecuteFlag = false;
                    ConnectApiExecute.Init( Web.ApiUrl.API_ID.DATA_TAKEOVER_EXECUTE , true ) ;
                    // Both values are posted as given, so whatever the popups collected goes
                    // straight to the server.
                    ConnectApiExecute.AddPostParam( "user_id" , userID  );
                    ConnectApiExecute.AddPostParam( "migration_key" , migrationKey  );
                    ConnectApiExecute.Start( true , true ) ;
                }
            }
            else
            {
  
                string  jsonStr = ConnectApiExecute.ResponseJson;
                IDictionary json = MiniJSON.Json.Deserialize(jsonStr) as IDictionary;
                if ( json != null )
                {
                    if ( json.Contains("migration") )
                    {
                        IDictionary migration = json["migration"] as IDictionary;
                        if ( migration.Contains("auth_token_id") )
                        {
                            Execute.authTokenId = Torteza.JsonAccessor.TryGetValueJ( migration , "auth_token_id" , string.Empty ) ;
                        }
                        if ( migration.Contains("session_id") )
                        {
                            Execute.sessionId = Torteza.JsonAccessor.TryGetValueJ( migration , "session_id" , string.Empty ) ;
                        }
                        // The finish call runs only when auth_token_id yielded a non-empty value.
                        if(  ! string.IsNullOrEmpty( Execute.authTokenId ) )
                        {
                            AccessFinish( Execute.authTokenId );
                        }
                    } 
                    else if ( json.Contains("error_code") )
                    {
                        // A missing or unreadable error_code becomes 0, which matches no case, so
                        // no popup opens.
                        int errorCode = Torteza.JsonAccessor.TryGetValueJ( json , "error_code" , 0 );
                        switch ( errorCode )
                        {
                            case ERROR_CODE_MIGRATION_SAME_DEVICE_ID:
                                this.PopupDataTakeover.OpenPopup(TitlePopupDataTakeover.Popup.COMPLET_ERROR);
                                break;
                            case ERROR_CODE_MIGRATION_FAILURE_CODE:
                                this.PopupDataTakeover.OpenPopup(TitlePopupDataTakeover.Popup.CODE_INPUT_ERROR);
                                break;
                            default:
                                break;
                        }
                    }
                }
                break;
            }
        }
    }


    // --------------------------------------------------------------
    /// <summary>
    /// 引き継ぎ終了
    /// </summary>
    // --------------------------------------------------------------
    public void AccessFinish( string migrationKey )
    {
        ConnectApiFinish = new Torteza.Net.ApiConnect();
        StartCoroutine( ApiAccessFinish( migrationKey ) ) ;
    }
    /// <summary>
    /// Same polling pattern as the execute loop, but the response is read only on STATE_SUCCESS.
    /// </summary>
    IEnumerator ApiAccessFinish( string migrationKey )
    {
        apiAccessFinishFlag = true;
        while ( true )
        {
            yield return null;
            if ( ! ConnectApiFinish.IsDone )
            {
                if ( Account.Controller.IsLogon() && apiAccessFinishFlag )
                {       
                    apiAccessFinishFlag = false;
                    ConnectApiFinish.Init( Web.ApiUrl.API_ID.DATA_TAKEOVER_FINISH , true ) ;
                    // The migrationKey parameter carries Execute.authTokenId as passed by
                    // ApiAccessExecute, and is posted as auth_token_id.
                    ConnectApiFinish.AddPostParam( "auth_token_id" , migrationKey );
                    ConnectApiFinish.Start( true , true ) ;
                }
            }
            else
            {
                if ( ConnectApiFinish.State == Torteza.Net.ApiConnect.STATE_SUCCESS )
                {
                    string  jsonStr = ConnectApiFinish.ResponseJson;
                    IDictionary json = MiniJSON.Json.Deserialize(jsonStr) as IDictionary;
                    if ( json != null )
                    {
                        if ( json.Contains("result") )
                        {
                            int resultValue = Torteza.JsonAccessor.TryGetValueJ( json , "result" , 0 ) ;
                            // Only a result of exactly 1 switches accounts; any other value, a
                            // missing key or a failed State ends the coroutine with no popup
                            // change.
                            if( resultValue == 1 )
                            {
                                // Old login data is deleted before the token is set and saved.
                                // KEY_RELOGIN is then pushed as a scene parameter, which
                                // StartScene reads to force a fresh login.
                                Account.Controller.DeleteLoginData();
                                Account.Controller.SetLoginData( migrationKey );
                                Account.Controller.SaveLoginData( migrationKey );
                                GameManager.PushSceneParam( KEY_RELOGIN , true );
                                // Closing CONFILRMATION first resets nowPopup to END when it is
                                // the open popup, and opening COMPLET then records COMPLET.
                                this.PopupDataTakeover.ClosePopup(TitlePopupDataTakeover.Popup.CONFILRMATION);
                                this.PopupDataTakeover.OpenPopup(TitlePopupDataTakeover.Popup.COMPLET);
                            }
                        }
                    }
                }
                break;
            }
        }
    }

    // 初期化
    void Start()
    {
        //BGMをかける
        Sound.GetInstance().PlayBGM( Sound.BGM_ID.ID_01 );

        Version.text = "Ver:1.0.1";
        ModalGameStart.SetActive( false );
    }

    /// <summary>
    /// Advances startup each frame. Login done leads to the URL-list request, or to closing the
    /// indicator if no URL fetch is pending. URL list done leads to the game-start request.
    /// Game-start done closes the indicator.
    /// </summary>
    void Update()
    {

        // ログインが完了したとき
        if ( isPlayingLogin && Account.Controller.IsLogon() )
        {
            // Cleared first so this branch, and the URL-list request, run only once per login.
            isPlayingLogin = false;
            if ( isPlayingGetUrl )
            {
                urlGetApi = new Torteza.Net.ApiConnect();
                urlGetApi.Init( Web.ApiUrl.API_ID.URL_LIST , true );
                urlGetApi.Start( true , true );
            }
            else
            {
                GameManager.CloseIndicator();
            }
        }
        // urlGetApi is shared by the URL-list and game-start requests; isPlayingGetUrl and
        // isGetVerUp tell which one it currently holds.
        if ( isPlayingGetUrl && urlGetApi != null && urlGetApi.IsDone )
        {
            if ( urlGetApi.State == Torteza.Net.ApiConnect.STATE_SUCCESS )
            {
                IDictionary json = MiniJSON.Json.Deserialize( urlGetApi.ResponseJson ) as IDictionary;
                if ( json != null )
                {
                    // A missing key stores an empty string. A failed request leaves both URLs
                    // unchanged but still goes on to the game-start request.
                    Torteza.AppConfig.StoreURL = WWW.UnEscapeURL( Torteza.JsonAccessor.TryGetValueJ( json , "store_url" , string.Empty ) );
                    Torteza.AppConfig.InquiryURL = WWW.UnEscapeURL( Torteza.JsonAccessor.TryGetValueJ( json , "inquiry_url" , string.Empty ) );
                }
            }
            urlGetApi = null;
            isPlayingGetUrl = false;
            connectGameStart();
        }

        // The game-start response body is not read; its completion only closes the indicator and
        // clears isGetVerUp, which unblocks OnGameStart.
        if ( isGetVerUp && urlGetApi != null && urlGetApi.IsDone )
        {
            GameManager.CloseIndicator();
            urlGetApi = null;
            isGetVerUp = false;
        }
    }

    /// <summary>
    /// Startup stage flags: when all three are false, startup is finished and OnGameStart may
    /// proceed.
    /// </summary>
    bool isPlayingLogin = false;
    bool isPlayingGetUrl = false;
    Torteza.Net.ApiConnect urlGetApi = null;

    bool isGetVerUp = false;

    /// <summary>
    /// Reuses urlGetApi and sets isGetVerUp, so Update's last branch closes the indicator once the
    /// request is done.
    /// </summary>
    void connectGameStart ()
    {
        urlGetApi = new Torteza.Net.ApiConnect();
        urlGetApi.Init( Web.ApiUrl.API_ID.URL_GAMESTART , true );
        urlGetApi.Start( true , true );
        isGetVerUp = true;
    }


    //シーン開始
    public override void StartScene()
    {
        base.StartScene();

        // 再起動
        bool relogin = GetParamBool( KEY_RELOGIN , false );

        // ゲーム起動
        if ( relogin || ! Account.Controller.IsLogon() )
        {
            // A relogin parameter or a missing logon runs the full chain: indicator, login, then
            // URL list and game start driven from Update.
            GameManager.OpenIndicator();
            Account.Controller.StartLogin( false );
            isPlayingLogin = true;
            isPlayingGetUrl = true;
            isGetVerUp = false;
        }
        else
        {
            connectGameStart();
        }
    }

    // ゲーム開始
    public void OnGameStart()
    {
        // Presses during any startup stage are dropped, not queued.
        if (isPlayingLogin || isPlayingGetUrl || isGetVerUp)
        {
            return;
        }
        StartCoroutine(GameStartAccess());
    }
    /// <summary>
    /// StartLogin is called even when the account is already logged on; the loop then waits frame
    /// by frame until IsLogon is true.
    /// </summary>
    IEnumerator GameStartAccess()
    {
        ModalGameStart.SetActive(true);
        // ログイン
        Account.Controller.StartLogin( false );
        while ( ! Account.Controller.IsLogon() )
        {
            yield return null;
        }
        Belredor.Socket.HomeSocketManager    homeSocketMgr = Belredor.Socket.HomeSocketManager.GetInstance();
        homeSocketMgr.Initialize();
        if (Account.Controller.IsFoundUserData)
        {
            PurchaseManager.GetInstance().RequestStore(null);
            // The achievement sign-in is skipped while the tutorial is playing.
            if ( ! OmGlobalValues.GetInstance().IsPlayingTutorial() ) AchievementController.getInstance().startSignIn();
            GameManager.ChangeScene(GameManager.Scene.Download, GameManager.Fade.WhiteOut, titleFadeOutTime, 0f);
        }
        else
        {
            this.ErrorNoneData.OpenDefault( null );
        }
        // Reached on both branches, so the modal is hidden whether the scene changes or the
        // no-data dialog opens.
        ModalGameStart.SetActive( false );
    }


    // 引き継ぎ開始
    public void OnInheritanceData()
    {
  
    }


    // 戻る処理
    public override void OnBackKey()
    {
        // Only one popup handler gets the key, with cache clear taking priority over takeover.
        if ( PopupCacheClear.isOpenPopup() )
        {
            PopupCacheClear.OnBackKey();
        }
        else if ( PopupDataTakeover.isOpenPopup() )
        {
            PopupDataTakeover.OnBackKey();
        }
        else
        {
            base.OnBackKey();
        }
    }

}
