/*
 * Drives the battle selection screen. StartScene closes any battle socket still connected, fades
 * in, restores the last matching code into the input label and, when a scene parameter asks for
 * it, opens stamina recovery. A coroutine waits for logon, fetches home banners from the API,
 * plays the BGM and spawns a Banner whose links lead to the notice window, the gacha scene or the
 * multi button. The solo, multi and back buttons start a connecting transition to their scenes. An
 * entered code is sent through HomeSocketManager; socket callbacks then move to the Matching or
 * MultiBattle scene with pushed parameters, or open one of the error dialogs.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using MiniJSON;
using Torteza.Net;
using Torteza;
using Torteza.SocketIO;
using Web;
using Belredor.Socket;
using Account;

/// <summary>
/// 難易度選択シーン.
/// </summary>
public class SceneBattleSelect : NativeBaseScene{

    /** スタミナ回復ダイアログを開くかのパラメータ */
    public const string PARAM_WITH_OPEN_STAMINA_DIALOG	= "param_open_stamina_dialog";

	#region ChangeUnity5 列挙型移動用
	private static System.Action ahd;
	#endregion


	/*****************************************************
	*　クラス定義
	*****************************************************/
	/// <summary>
	/// バナーデータ.
	/// </summary>
	public class BattleSelectData{
		/// <summary>
		/// Filled from the "is_tutorial" integer in the battle select response; 0 when the key is
		/// present but unreadable.
		/// </summary>
		public int	isTutorial;
		public int	questType;
		public int	questID;
		public int	stageID;

		public BattleSelectData(){
		}
	}

	/*****************************************************
	*　public変数
	*****************************************************/
    //---カメラレイヤー情報-------------------
    [SerializeField]
    private GameObject  ContentsCameraFront = null;

    //---ポップアップ情報-----------------------
    [SerializeField]
    private GameObject  popupRootObj;                   // ポップアップパネル
    [SerializeField]
    private GameObject  popupBgObj;                     // ポップアップ背景
    [SerializeField]
	private OmModalDialog  userCodeDialog;              // マルチ用のユーザーコードダイアログ
    [SerializeField]
	private OmModalDialog  errorMatchingDialog;         // マルチ用のユーザーコードエラーダイアログ
    [SerializeField]
	private OmModalDialog errorWordDialog;              // マルチ用のユーザーコード文字数オーバーエラーダイアログ
    [SerializeField]
    private UILabel     userCodeLabel;                  // ダイアログ用のユーザーコードラベル

	//---バナー情報-----------------
    [SerializeField,Header("バナー関連")]
    private GameObject  bannerParent;                   // バナーの親オブジェクト
    [SerializeField]
    private GameObject  bannerObject;                   // バナー本体

    [SerializeField]
    private GameObject  infomationParent;               // 詳細ウィンドウの親オブジェクト
    [SerializeField]
    private GameObject  infomationObject;               // 詳細ウィンドウ本体

    /*****************************************************
	*　private変数
	*****************************************************/

    //---バナー情報-----------------
    private List<BannerInfo>            bannerInfo;     // バナー情報
	/// <summary>
	/// Shortest code OnSelectedUserCode will send: "abc" (3 characters) is rejected as
	/// ERROR_CODE_WORD, while "abcd" goes to the socket.
	/// </summary>
	private	const int CODE_LENGTH = 4;

    // 入室失敗のエラーコード
	private const int ERROR_CODE_WORD		= 1028;     // 存在しないルームの合言葉が入力された場合	
	private const int ERROR_CODE_MATCHING	= 1029;     // マッチング人数達している場合、試合が始まっている場合
	private const int ERROR_FINISHED_BATTLE = 1002;     // モニター募集終了

    /// <summary>
    /// プレイヤーが入力したマッチングコードを保存するキー
	/// NCM-270
	/// UserDataの値に影響しないので保存はPlayerPrefsを使う
	/// 80起動後会員ユーザはFlashDataの値を引き継がないので正常に動作しない
    /// </summary>
    private const string KEY_SAVE_MATCHING_CODE		= "key_matching_code";

	/*****************************************************
	*　等
	*****************************************************/
    /// 通信
    private	Torteza.Net.ApiConnect	battleSelectConnect	= null;

    //各モードの選択情報
    public BattleSelectData		BattleSelect;


	/// <summary>
	/// Constructor.
	/// </summary>
	public SceneBattleSelect(){
		//バナー.
		BattleSelect = new BattleSelectData();

		// The banner list is created here so LoadBannerData can append to it and ShowBannerObject
		// can count it.
		bannerInfo				= new List<BannerInfo>();
	}

	void Start () {

		// Header and footer are attached under the front contents camera and get panel depth 7.
		AttachHeaderObject( ContentsCameraFront.transform );
		AttachFooterObject( ContentsCameraFront.transform );

		// Header PanelDepth 他を設定
		Header.GetInstance().SetPanelDepth( 7 );
		Header.GetInstance().AccessHeader( true );
		Footer.GetInstance().SetPanelDepth( 7 );
	}

	public override void StartScene(){
        // A battle socket still connected is closed before the screen starts.
        if( BattleSocketManager.socketBattle.IsConnected() ){
            BattleSocketManager.socketBattle.SocketClose();
        }

		GameManager.EndFade();
		// Any running fade is ended first, then a 0.2 second black fade-in plays.
		GameManager.PlayFade( GameManager.Fade.BlackIn, 0.2f, null );
        // Banners load in a coroutine, so StartScene returns before the API answers.
        StartCoroutine(ShowBannerObject());

        if( userCodeLabel != null )
        {
            // Restores the code last saved by OnReceiveToMatchingRoom; an empty string is shown
            // when none is saved.
            userCodeLabel.text = OmPlayerPrefs.GetString( KEY_SAVE_MATCHING_CODE, string.Empty, true );
        }

        // バトルセレクトに戻った時.スタミナなしダイアログが表示する
        bool isOpenStaminaDialog = GetParamBool( PARAM_WITH_OPEN_STAMINA_DIALOG, false );
        // The parameter defaults to false when the previous scene did not push it.
        if( isOpenStaminaDialog )
        {
            Header.GetInstance().OnStaminaRecoveryBtn();
        }
	}

	/// <summary>
	/// ソロボタン
	/// </summary>
	public void OnBtnSolo(){
		GameManager.EndFade();

		// Each navigation button ends the current fade before starting the connecting transition
		// to its target scene.
		GameManager.StartConnectting ( GameManager.Scene.SoloSelect );
	}
	
	/// <summary>
	/// マルチボタン
	/// </summary>
	public void OnBtnMulti(){
		GameManager.EndFade();

		GameManager.StartConnectting ( GameManager.Scene.MultiSelect );
	}


	public void OnBtnBack(){
		GameManager.EndFade();
		GameManager.StartConnectting ( GameManager.Scene.Lobby );
	}

    // ユーザーコード入力エリアを選択した時	- NCM-264
    // 別途専用のコードを監視する. インプットイベント内にOnTapとDragの2種類あるので余計なコードを監視しないように専用の監視スクリプトを定義するのが好ましい
    // 今回は別々にする匠な知恵が望めなかったのでこうした
    public void OnSelectedInputUserCode()
    {
        // Only the code dialog is null-checked. The popup root and background are shown before it
        // opens, with OnSelectedUserCode and OnCancelDialog passed as its callbacks.
        if( userCodeDialog != null )
        {
            popupRootObj.SetActive( true );
            popupBgObj.SetActive( true );
            userCodeDialog.OpenDefaultOnClose(OnSelectedUserCode,null,OnCancelDialog);
        }
    }

    public void OnChangeValueUserCode()
    {
    }

    // ユーザーコード入力完了ボタン選択
    private void OnSelectedUserCode()
    {
        // A null, empty or too-short code never reaches the socket. It is reported as
        // ERROR_CODE_WORD, which OnReceiveError(int) sends to the word error dialog through its
        // default branch.
        if( string.IsNullOrEmpty( userCodeLabel.text ) || userCodeLabel.text.Length < CODE_LENGTH )
        {
            OnReceiveError( ERROR_CODE_WORD );
        }
        else
        {
	        // After sending, the background is hidden and the indicator opened. The reply comes
	        // back as OnReceiveToMatchingRoom or OnReceiveError, and both close the indicator.
	        HomeSocketManager.InputUserCode( userCodeLabel.text );
			popupBgObj.SetActive( false );
            GameManager.OpenIndicator();
	        // ソケット情報により処理は>>Om.Socket.OmSocketAction.OnReceiveToMatchingRoom()に移動
        }
    }

    /******************/
    /* 通信イベント群   */
    /******************/


    /// <summary>
    /// マッチングルーム（待機画面）に入る.
    /// </summary>
    public override void OnReceiveToMatchingRoom( System.Collections.IDictionary jsonData )
    {
		// NCM-270, UserDataの値に影響しないので保存はPlayerPrefsを使う
		// 80起動後会員ユーザはFlashDataの値を引き継がないので正常に動作しない		
		OmPlayerPrefs.SetString(KEY_SAVE_MATCHING_CODE, userCodeLabel.text, true );
		// Save writes the matching code at once, so StartScene can restore it when this screen is
		// next entered.
		OmPlayerPrefs.Save();

        // マッチング人数や時間を保存する
        GameManager.PushSceneParam("param_matching_word",       userCodeLabel.text );
        GameManager.PushSceneParam("param_matching_member",     MiniJSON.Json.Serialize( jsonData[ "matchingList" ] ) ); // 数値がincludeされているのでIDictionary型に置換してからシリアライズしてプッシュする
        // The time limit defaults to 0 when the response has no "timeLimit".
        GameManager.PushSceneParam("param_matching_time_limit", JsonAccessor.TryGetValueJ(jsonData, "timeLimit", 0 ) );

		// The scene change is requested before the indicator is closed.
		GameManager.ChangeScene( GameManager.Scene.Matching, GameManager.Fade.WhiteOut );
		GameManager.CloseIndicator();
    }

    /// <summary>
    /// マッチングコード間違いによるエラーダイアログ
    /// </summary>
    public override void OnReceiveError( int errorCode )
    {
		// 同時接続時の対応と試合が始まった所為で入室不可能な場合
		GameManager.CloseIndicator();
		// 1029 and 1002 share the matching dialog. Every other code, including the 1028 raised
		// locally for a short code, opens the word dialog.
		switch (errorCode) {
		case ERROR_CODE_MATCHING:
		case ERROR_FINISHED_BATTLE:

			popupRootObj.SetActive( true );
			popupBgObj.SetActive( true );
			errorMatchingDialog.OpenDefault( OnCancelDialog );

			break;

			//WordがDBに登録できていなかった場合
		default:
			
			popupRootObj.SetActive( true );
			popupBgObj.SetActive( true );
			errorWordDialog.OpenDefault( OnCancelDialog );
			break;
		}
        GameManager.CloseIndicator();
    }
    /// <summary>
    /// エラー時Dialogハンドリング
    /// </summary>
    public override void OnReceiveError( System.Collections.IDictionary jsonData )
    {
        GameManager.CloseIndicator();
        // errorCodeはOmSocketActionか、それか外部で定義したものか、
        // OmSocketActionで定義して無い場合は下にcaseを定義せず他のシーンから引数で投げるとよい

        // 切り替えエラーダイアログ
        int code = JsonAccessor.TryGetValueJ( jsonData ,"error_code", 0 );
        // Only the listed codes open an OmErrorDialogManager dialog; any other code just closes
        // the indicator. A missing "error_code" reads as 0 and is ignored.
        switch( code )
        {
            case 3000:
            case 3001:
            case 3002:
            case 3003:
            case 3004:
            case 3010:
            case 3011:
            case ERROR_CODE_WORD:
	        case ERROR_CODE_MATCHING:			// マルチ用合言葉が不正（レコードがないか、他人のレコードを使用している）
            case 400:
            case 1018:
            case 1023:
            case 1038:
                Belredor.Gui.OmErrorDialogManager.Open( code, jsonData );
                break;
            default:
                break;
        }

        GameManager.CloseIndicator();
    }



	/// <summary>
	/// Raises the cancel dialog event.
	/// </summary>
	private void OnCancelDialog(){

		// Cancelling hides only the background; the popup root stays active.
		popupBgObj.SetActive( false );
	}

    /// <summary>
    /// LoadBannerData runs as a nested coroutine and is awaited, so the banner list is complete
    /// before it is counted.
    /// </summary>
    private IEnumerator ShowBannerObject()
    {
        /*****************************************************************************/
        /* 1. 表示すべきバナーの取得 */
        /*****************************************************************************/
        yield return StartCoroutine( LoadBannerData() );

        /*****************************************************************************/
        /* 2. バナー */
        /*****************************************************************************/
        if( bannerInfo.Count > 0 )
        {
            // バナー表示
            GameObject bannerObj                        = NGUITools.AddChild(bannerParent, bannerObject );
            // The banner gets its parent's layer and sits 340 units below the parent's origin.
            GameObjectUtility.SetLayer(bannerObj, bannerParent.layer );
            bannerObj.transform.localPosition           = new Vector3(0, -340, 0);

            // バナー情報BOOT
            Banner banner = bannerObj.GetComponent<Banner>();
            if( banner != null )
            {
                banner.Boot( bannerInfo );
                banner.callbackLinkInfo = Co_SelectBannerInfomation;
                banner.callbackLinkGasha = Co_SelectBannerGasha;
                // A quest link goes the same way as the multi button.
                banner.callbackLinkQuest = () => OnBtnMulti();
            }
        }
    }


    // バナー情報取得
    private IEnumerator LoadBannerData()
    {
        while( !Controller.IsLogon() ) yield return null;
        
        // The request is built only after the loop above has polled each frame until the account
        // is logged on.
        var connect = new ApiConnect();
        connect.Init(ApiUrl.API_ID.HOME_BANNER, true);
        connect.AddPostParam("type", "home");
        connect.Start(true, true);
        
        while( !connect.IsDone ) yield return null;
        
        // On a failed request the banner list stays empty, so no banner is spawned, but the BGM
        // below still starts.
        if( connect.State == ApiConnect.STATE_SUCCESS )
        {
            var jsonStr = connect.ResponseJson;
            var data = (IDictionary)Json.Deserialize(jsonStr);
            if( data != null )
            {
                // 現在表示可能なバナー情報を取得
                var dic = Json.Deserialize( jsonStr ) as IDictionary;
                if( dic != null )
                {
                    // バナー**************************
                    if( dic.Contains("banner") )
                    {
                        var bannerDic = dic["banner"] as IDictionary;
                        if( bannerDic != null )
                        {
                            // Keys of the "banner" object are not used, only their values.
                            // Highlight is true only when the value parses to 1, so "1" gives true
                            // and "0" or "2" false; int.Parse throws on a non-integer string.
                            foreach( var bannerStr in bannerDic.Keys )
                            {
                                var info = bannerDic[bannerStr] as IDictionary;
                                var banner = new BannerInfo();
                                banner.type         = (string)info["type"].ToString();
                                banner.bannerName   = (string)info["banner"].ToString();
                                banner.link         = (string)info["link"].ToString();
                                banner.highlight    = (int.Parse(info["highlight"].ToString()) == 1);   // ハイライトかどうか
                                bannerInfo.Add(banner);
                            }
                        }
                    }
                }
            }
        }
        Sound.GetInstance().PlayBGM( Sound.BGM_ID.ID_04 );	// バナーが無くてもBGMが止まらないように
        yield break;
    }

    // バナーからお知らせにリンクさせる場合の処理
    private void Co_SelectBannerInfomation( string linkStr )
    {
        // The link string is passed through unchanged to the notice window.
        CallInfomationObject( linkStr );
    }

    // バナーからガシャにリンクさせる場合の処理
    private void Co_SelectBannerGasha()
    {
        // A 0.15 second black fade-out plays first; the gacha scene is entered with no further
        // fade.
        GameManager.PlayFade( GameManager.Fade.BlackOut, 0.15f, () => 
        {
            GameManager.ChangeScene( GameManager.Scene.Gasha, GameManager.Fade.None );
        } );
    }

    // 通知ウィンドウ
    private void CallInfomationObject( string linkStr = null )
    {
        // A new notice window is instantiated under its parent on each call.
        GameObject infoObj = NGUITools.AddChild( infomationParent, infomationObject );
        if( infoObj != null )
        {
            infoObj.transform.localPosition = Vector3.zero;
            var lobbyNotice = infoObj.GetComponent<LobbyNotice>();
            if( lobbyNotice != null )
            {
                // A null or empty link boots the plain notice list; any other link boots straight
                // to that entry.
                if( string.IsNullOrEmpty( linkStr ) ) lobbyNotice.Boot();
                else lobbyNotice.BootWithLink( linkStr );
            }
        }
    }

	public override void OnBackKey(){
		// The header handles the key first. Otherwise the code dialog, then the matching error
		// dialog, then the word error dialog are checked, and the first that reports isBackKey is
		// closed. When none does, the screen goes back to the lobby. Each path plays the same
		// sound.
		if ( !OnBackKeyHeader() ) {
			if( userCodeDialog.isBackKey() )
			{
				userCodeDialog.OnCloseWindow();
				Sound.GetInstance().PlaySE( Sound.SE_ID.ID_02 );
			}
			else if( errorMatchingDialog.isBackKey() )
			{
				errorMatchingDialog.OnCloseWindow();
				Sound.GetInstance().PlaySE( Sound.SE_ID.ID_02 );
			}
			else if( errorWordDialog.isBackKey() )
			{
				errorWordDialog.OnCloseWindow();
				Sound.GetInstance().PlaySE( Sound.SE_ID.ID_02 );
			}
			else
			{
				OnBtnBack ();
				Sound.GetInstance ().PlaySE ( Sound.SE_ID.ID_02 );
			}
		}
	}

    /// <summary>
    /// マルチバトルに進む
    /// </summary>
    /// <param name="battleGroupId">Battle group.</param>
	public override void OnReceiveToMatchingBattle( string battleGroupId, int questId, int questStageId )
    {
        // Parameters are pushed before the scene change so MultiBattle can read them; quest ids go
        // as strings, and the user code comes from the label.
        GameManager.PushSceneParam( BattleBaseScene.PARAM_BATTLE_GROUP_ID, battleGroupId );
		GameManager.PushSceneParam( BattleBaseScene.PARAM_QUEST_ID, questId.ToString() );
		GameManager.PushSceneParam( BattleBaseScene.PARAM_QUEST_STAGE_ID, questStageId.ToString() );
		GameManager.PushSceneParam( "multi_user_code", userCodeLabel.text.ToString() );
		GameManager.ChangeScene( GameManager.Scene.MultiBattle, GameManager.Fade.WhiteOut );
    }


    /// <summary>
    /// バトルセレクトデータが必要な場合にはこれを通す
    /// /battle_selectではこれだけ使うようにはしたくないので変更
    /// </summary>
    /// <returns>The battle select data.</returns>
	public IEnumerator LoadBattleSelectData()
    {
        while( !Account.Controller.IsLogon() ) yield return null;
        
        // Any earlier connection reference is dropped and a fresh ApiConnect is used for each
        // load.
        if( battleSelectConnect != null ) {
            battleSelectConnect = null;
        }
        battleSelectConnect = new ApiConnect();
        battleSelectConnect.Init(ApiUrl.API_ID.BATTLE_SELECT, true);
        battleSelectConnect.Start(true, true);
        // The indicator opens after the request starts and is closed below on success and failure
        // alike.
        GameManager.OpenIndicator();
        while( !battleSelectConnect.IsDone ){
            yield return null;
        }
        
        if( battleSelectConnect.State == ApiConnect.STATE_SUCCESS )
        {
            var jsonStr = battleSelectConnect.ResponseJson;
            var data = MiniJSON.Json.Deserialize(jsonStr) as IDictionary;
            // Each field is written only when its key is present, so a missing key keeps the
            // earlier value; a "quest" without "stage_id" leaves stageID as it was.
            if( data != null ){
                // ストーリーチュートリアル時のリダイレクトフラグ
                if (data.Contains ("is_tutorial")) {
                    BattleSelect.isTutorial = JsonAccessor.TryGetValueJ( data , "is_tutorial" , 0 );
                }
                
                //クエストの選択情報
                if (data.Contains ("quest")) {
                    IDictionary quest = data ["quest"] as IDictionary;
                    if (quest.Contains ("quest_id")) {
                        BattleSelect.questID = JsonAccessor.TryGetValueJ( quest , "quest_id" , 0 );
                    }
                    if (quest.Contains ("quest_type")) {
                        BattleSelect.questType = JsonAccessor.TryGetValueJ( quest , "quest_type" , 0 );
                    }
                    if (quest.Contains ("stage_id")) {
                        BattleSelect.stageID = JsonAccessor.TryGetValueJ( quest , "stage_id" , 0 );
                    }
                }
            }
        }
        GameManager.CloseIndicator();
        yield break;
    }
}
