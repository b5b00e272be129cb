/*
 * Runs the proposal result scene as a per-frame state machine. StartScene reads the partner id and
 * success flag from scene parameters, builds a default NPC when no id is given, and sets
 * RequestApi. Update then drives UpdateState, which checks logon, sends the info requests, polls
 * IsDoneApi until both PlayerData objects exist, and builds the player sprite. Once the avatar
 * loads, it starts the success or failure production on productionCtrl. After that, the scene
 * advances through productionCtrl polling, the back key and button handlers, which leave for the
 * lobby, battle select or the honeymoon quest.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using Belredor.Gui;
using Belredor.UnitySpine;
using Belredor.Data;
using MiniJSON;
using Account;

public class ScenePropose : NativeBaseScene
{	    
	/// <summary>
	/// Applied to the player sprite in Initialize, replacing the position and scale it had after
	/// creation.
	/// </summary>
	static Vector3 MYSELF_ROOM_POS = new Vector3(0, -350, 0);
	static Vector3 MYSELF_SCALE = new Vector3(1.8f, 1.8f, 1.8f);

    /// <summary>
    /// UpdateState acts on RequestApi, WaitApi, InitializeObject, WaitAvatar and PlayFailed.
    /// OnBackKey acts on PlaySuccess, PlayFailed and EndFailed. In other states both leave the
    /// scene as it is.
    /// </summary>
    public enum State
    {
        None,

		RequestApi,
		WaitApi,

		InitializeObject,
		WaitAvatar,

		StartSuccess,

		WaitTargetIn,
        PlaySuccess,
		EndSuccess,

		StartFailed,
		PlayFailed,
		EndFailed,

        EndScene,
    }

	public enum PlayerType
	{
		Propose,
		Receive,
	}

    /// <summary>
    /// Starts at None, which UpdateState ignores, so no per-frame work happens until StartScene
    /// sets RequestApi.
    /// </summary>
    public State state = State.None;

    private const float EXIT_AUTO_SECONDS = 3f;

    [SerializeField]
	private Camera frontCamera;
    [SerializeField]
	private OmPlayerStatusWindow statusWindow;
	[SerializeField]
	private GameObject dialogObj;											// 告白断ったダイアログ
    public OmModalDialog timeUpDialog;                                      // ダイアログ制限時間タイムアップ用
	
	public Transform spineBackTransform;									// パーティクルを配置するための親
    public GameObject messageRootGameObj; // 吹き出し
	public UILabel messageLabel;
    public UILabel timeUpLabel;                                             // ダイアログ制限時間表示用
    public UIButton agreedButton;                                          // ダイアログOKボタン
    public UIButton rejectButton;                                          // ダイアログ断るボタン

	public UISprite targetOkSprite;										// ○アンマーク

	[SerializeField]
	private ProposeProduction productionCtrl;							// ProposeProduction 参照

	/// <summary>
	/// Keys read in StartScene. Missing values fall back to Propose, an empty id and failure.
	/// </summary>
	public static string PARAM_PLAYER_TYPE = "playerType";
	public static string PARAM_TARGET_CHARACTER_ID = "targetData";
	public static string PARAM_IS_SUCCESS = "isSuccess";

	private PlayerType playerType;
	/// <summary>
	/// An empty id means the locally built default NPC is the partner. In that case no character
	/// request is sent and OnToHoneymoon passes fiance id 0.
	/// </summary>
	private string targetCharaId;
	
	private Torteza.Net.ApiConnect myselfInfoApi;
	private Torteza.Net.ApiConnect targetInfoApi;

	/// <summary>
	/// Both sprites are parented to this transform, with shadows attached to spineBackTransform;
	/// DestroyScene detaches those shadows.
	/// </summary>
	private SpinePlayerSprite myselfSprite;								// プレイヤー
	private SpinePlayerSprite taregetSprite;							// NPC

	private PlayerData myselfData;										// プレイヤーのユーザーデータ
	private PlayerData targetData;										// NPCのユーザーデータ

	/// <summary>
	/// Read in WaitAvatar: true plays the success production and false the failure production.
	/// </summary>
	private bool isSuccessPropose;										//　告白結果

	/// <summary>
	/// Auto-exit countdown in seconds. UpdateExitAuto only counts while it is above zero, and it
	/// starts at -1.
	/// </summary>
	private float exitSec = -1.0f;

    private static float TIME_UP_SECONDS = 10.0f;
    private float timeUpSec = TIME_UP_SECONDS;

	void Start()
	{

	}

    public override void StartScene()
    {
        base.StartScene();

		// ローディング表示
		GameManager.OpenIndicator();

		//　遷移元の情報をロード
		this.playerType = GetParamEnum<PlayerType>(PARAM_PLAYER_TYPE, PlayerType.Propose);
		this.targetCharaId = GetParamObject<string>(PARAM_TARGET_CHARACTER_ID, string.Empty);
		this.isSuccessPropose = GetParamBool(PARAM_IS_SUCCESS, false);

		//　告白相手がnullの場合、デフォルトキャラを用意する。
		if (string.IsNullOrEmpty(this.targetCharaId))
		{
			// Building the partner here makes targetData non-null before WaitApi, so IsDoneApi
			// skips the partner block and waits only for the player.
			this.targetData = new PlayerData();
			this.targetData.Sex = PlayerData.PlayerSex.Woman;
			this.targetData.LoadDummyNpc("NPC3");
			this.targetData.LoadCommonSkeletonAsset();
			this.targetData.LoadAvatarSeries("j00001");
			this.taregetSprite = SpinePlayerSprite.Create(this.targetData, transform);
			this.taregetSprite.AttachShadow(this.spineBackTransform, true);
			this.taregetSprite.SetVisible(false);
		}

		// 次の状態に遷移する
        this.state = State.RequestApi;
    }

    public override void DestroyScene()
    {
        // Each sprite is checked because the scene can end before it exists, for example after a
        // login error sets EndScene. Shadows are detached before base teardown.
        if (myselfSprite != null)
		{
            myselfSprite.DetachShadow();
        }
		if (taregetSprite != null)
		{	
            taregetSprite.DetachShadow();
        }
        base.DestroyScene();
    }

	public override void OnBackKey()
	{
		// The back key leaves a finished failure for the lobby and skips a running production.
		// While the success production shows its honeymoon window, it goes straight to the
		// honeymoon quest instead.
		switch(this.state)
		{
		case State.EndFailed:
            this.OnBackLobby();
			break;
        case State.PlaySuccess:
            if (this.productionCtrl != null) {
                if (this.productionCtrl.IsPlayingHoneymoonWindow()) {
                    this.OnToHoneymoon();
                } else {
                    this.productionCtrl.OnClickSkip();
                }
            }
			break;
		case State.PlayFailed:
			if (this.productionCtrl != null) {
                this.productionCtrl.OnClickSkip();
            }
			break;
		}
	}

	// APIリクエスト
	private void RequestApi ()
	{
		// 情報をリクエスト
        if (string.IsNullOrEmpty(Controller.LoginID) == false)
        {
			// With no login id, no player request is made; myselfData then stays null and
			// IsDoneApi keeps returning false.
			this.myselfInfoApi = new Torteza.Net.ApiConnect();
			this.myselfInfoApi.Init(Web.ApiUrl.API_ID.AVATAR_USER_INFO, true);
			this.myselfInfoApi.AddPostParam("user_id", Controller.LoginID);
			this.myselfInfoApi.Start(true, true);
		}

		// A partner request is only needed when an id was given; otherwise StartScene has already
		// built the partner.
		if (string.IsNullOrEmpty(this.targetCharaId) == false)
		{
			this.targetInfoApi = new Torteza.Net.ApiConnect();
			this.targetInfoApi.Init(Web.ApiUrl.API_ID.AVATAR_CACHE_INFO, true);
			this.targetInfoApi.AddPostParam("character_id", this.targetCharaId);
			this.targetInfoApi.Start(true, true);
		}
		
		// Moves on at once; completion is checked every frame in WaitApi rather than awaited here.
		this.state = State.WaitApi;
	}
	
	// APIが完了しているか
	private bool IsDoneApi ()
	{
		// プレイヤー情報を作る
		if (this.myselfData == null && this.myselfInfoApi != null)
		{
			// Runs on every WaitApi frame. The null check on myselfData means a response is parsed
			// only once, and an unfinished or failed request leaves the data null for the next
			// poll.
			if (this.myselfInfoApi.IsDone && this.myselfInfoApi.State == Torteza.Net.ApiConnect.STATE_SUCCESS) 
			{
				IDictionary content = Json.Deserialize(this.myselfInfoApi.ResponseJson) as IDictionary;
				if (content != null) 
				{
					this.myselfData = new PlayerData();
					this.myselfData.Parse(content);
					OmGlobalValues.GetInstance().SetMyselfPlayerData(this.myselfData);
				}
			}
		}
		
		// NPC情報を作る
		if (this.targetData == null && this.targetInfoApi != null)
		{
			if (this.targetInfoApi.IsDone && this.targetInfoApi.State == Torteza.Net.ApiConnect.STATE_SUCCESS) 
			{
				IDictionary content = Json.Deserialize(this.targetInfoApi.ResponseJson) as IDictionary;
				if (content != null) 
				{
					this.targetData = new PlayerData();
					this.targetData.Parse(content);
					this.targetData.LoadCommonSkeletonAsset();
					// The partner sprite is created hidden as soon as its data arrives, so
					// Initialize can start its animation.
					this.taregetSprite = SpinePlayerSprite.Create(this.targetData, transform);
					this.taregetSprite.AttachShadow(this.spineBackTransform, true);
					this.taregetSprite.SetVisible(false);
				}
			}
		}

		// 全ての情報が揃っていたら、リソースローディングへ進む
		if (this.myselfData != null && this.targetData != null)
		{
			return true;
		}

		// If either side is still missing, the scene stays in WaitApi.
		return false;
	}
	
	// 初期化。
	private void Initialize ()
	{
		// The sprite is built from the global player data, which IsDoneApi has replaced with the
		// fetched myselfData.
		this.myselfSprite = SpinePlayerSprite.Create(OmGlobalValues.GetInstance().GetMyselfPlayerData(), this.transform);  
		Vector3 pos = this.myselfSprite.gameObject.transform.localPosition;
		this.myselfSprite.transform.localPosition = MYSELF_ROOM_POS;
		this.myselfSprite.transform.localScale = MYSELF_SCALE;
		// The player sprite is moved to the front camera's layer and left hidden with its weapon
		// off; this method does not show it.
		this.myselfSprite.SetGameObjectLayer(frontCamera.gameObject.layer);
		this.myselfSprite.Layer = 1;
        this.myselfSprite.gameObject.SetActive(true);
		this.myselfSprite.LoadCommonSkeletonData();
		this.myselfSprite.AttachShadow(this.spineBackTransform, true);
        this.myselfSprite.SetVisible (false);
        this.myselfSprite.SetVisibleWeapon (false);

		// NPCはとりあえずステージ終了時モーション
		this.taregetSprite.PlayAnimation("common_propose_idle_w",true,1);
		this.taregetSprite.SetVisibleWeapon(false);

		// The state change makes Initialize run on a single frame.
		this.state = State.WaitAvatar;

		Sound.GetInstance().StopBGM();
	}

	// 告白成功エフェクトを開始する
	private void StartSuccessEffect ()
	{
		// ラウンドメニュー非表示
		if (this.statusWindow != null)
		{
			// Each UI object is optional and skipped when null. The failure path runs the same
			// three UI steps before its own production.
			this.statusWindow.Close();
		}

		// ○マーク表示
		if (this.targetOkSprite != null)
		{
			this.targetOkSprite.gameObject.SetActive(true);
		}

		// 吹き出し非表示
		if (this.messageRootGameObj != null)
		{
			this.messageRootGameObj.SetActive(false);
		}

		// エフェクト設定
		SetupSuccessEffect();
		
		// エフェクト再生
		PlaySuccessProduction();
	}
	
	// 成功エフェクトを設定する
	private void SetupSuccessEffect ()
	{
        // ミニゲーム中に、アバターを着替えた場合でもスプライトをアタッチさせるため、
        // 今回は、samepleの参照が切れていてもアタッチさせるよう、ここで処理を行っている。
		this.productionCtrl.SetupSuccessPlayers(this.myselfSprite, this.taregetSprite, this.frontCamera.gameObject.layer);
	}
	
	// プロダクションを再生する
	private void PlaySuccessProduction ()
	{
		// In PlaySuccess, UpdateState stays idle, so leaving this production depends on the back
		// key or button handlers.
		this.productionCtrl.Play();

		this.state = State.PlaySuccess;
	}

	// 告白失敗エフェクトを開始する
	private void StartFailedEffect ()
	{
		// ラウンドメニュー非表示
		if (this.statusWindow != null)
		{
			this.statusWindow.Close();
		}

		// ○マーク表示
		if (this.targetOkSprite != null)
		{
			this.targetOkSprite.gameObject.SetActive(true);
		}

		// 吹き出し非表示
		if (this.messageRootGameObj != null)
		{
			this.messageRootGameObj.SetActive(false);
		}

		// エフェクト設定
		SetupFailedEffect();

		// エフェクト再生
		PlayFailedProduction();
	}

	// 失敗エフェクトを設定
	private void SetupFailedEffect ()
	{
        // ミニゲーム中に、アバターを着替えた場合でもスプライトをアタッチさせるため、
        // 今回は、samepleの参照が切れていてもアタッチさせるよう、ここで処理を行っている。
		this.productionCtrl.SetupFailedPlayers(this.myselfSprite, this.frontCamera.gameObject.layer);			
	}
	
	// 失敗プロダクションを再生する
	private void PlayFailedProduction ()
	{	
		// PlayFailed makes UpdateState poll IsEndFailedAnimation every frame.
		this.productionCtrl.Play();

		this.state = State.PlayFailed;
	}
	
	// 失敗アニメーションが終わったかどうか
	private bool IsEndFailedAnimation ()
	{
		return this.productionCtrl.IsEndFailed();
    }

    public void OnBackLobby()
    {
        // Goes to the lobby with no fade.
        GameManager.ChangeScene(GameManager.Scene.Lobby, GameManager.Fade.None, 0.5f, 0f, true);
    }

    public void OnToHoneymoon()
    {
    	// The default NPC has no real user id, so 0 is pushed. Otherwise the partner's UserId is
    	// parsed, and int.Parse throws if it is not an integer string.
    	if(string.IsNullOrEmpty(this.targetCharaId))
    	{
    		GameManager.PushSceneParam(BattleBaseScene.PARAM_FIANCE_ID, 0);
    	}
    	else
    	{
    		GameManager.PushSceneParam (BattleBaseScene.PARAM_FIANCE_ID, int.Parse (this.taregetSprite.GetPlayerData ().UserId));
    	}
		GameManager.ChangeScene(GameManager.Scene.HoneymoonQuest, GameManager.Fade.WhiteOut, 0.5f, 0f, false);
	}

	// 告白失敗演出スキップ
	public void OnSkipEffectFailed ()
	{
	}

	// 告白を断った
	public void OnRejectPropose ()
	{
		// Shows the rejection dialog; OnCloseDialog hides it again.
		if(dialogObj != null)
		{
			this.dialogObj.SetActive(true);
		}
	}
    // 戦いに戻る
    public void OnChangeBattleSelect()
    {
        GameManager.ChangeScene(GameManager.Scene.BattleSelect, GameManager.Fade.WhiteOut, 0.5f, 0f, true);
    }

    public void OnCloseDialog()
    {
        if (dialogObj != null)
        {
            dialogObj.SetActive(false);
        }
    }

	/// <summary>
	/// State handling runs before the auto-exit countdown within the same frame.
	/// </summary>
	void Update ()
    {
        this.UpdateState ();
        this.UpdateExitAuto();
	}

    private void UpdateExitAuto()
    {
        if (this.exitSec > 0f)
        {
            // Example: exitSec 0.01 with a 0.016 s frame drops to -0.006 and fires OnExitAuto
            // once. It is then reset to 0, so the above-zero check stops further calls.
            this.exitSec -= Time.deltaTime;
            if (this.exitSec <= 0f)
            {
                this.OnExitAuto ();
                this.exitSec = 0f;
            }
        }
    }

    private void UpdateState()
	{
		switch (this.state)
		{
		case State.RequestApi:
			// Without logon, an error dialog opens and EndScene, which UpdateState ignores, halts
			// the state machine.
			if (!Controller.IsLogon())
			{
                Belredor.Gui.OmErrorDialogManager.OpenLoginError();
                this.state = State.EndScene;
			}
			else
			{
				this.RequestApi();
			}
			break;
		case State.WaitApi:
			if (this.IsDoneApi())
			{
				this.state = State.InitializeObject;
			}
			break;
		case State.InitializeObject:
			this.Initialize ();
			break;
		case State.WaitAvatar:
			// アバターまでロードしていることが分かったから、初期化する
			if (this.myselfSprite.IsDoneAvatar ()) {

				// The indicator opened in StartScene closes only after the player's avatar has
				// loaded.
				GameManager.CloseIndicator();
				// 成功なら成功ミニゲームにいく
				if(this.isSuccessPropose)
				{
                    this.StartSuccessEffect();
				}
				// 失敗なら失敗ミニゲームにいく
				else
				{
					this.StartFailedEffect();
				}
			}
			break;
		case State.PlaySuccess:
			// スキップは別メソッドで呼んでいます
			break;
		case State.PlayFailed:
			this.UpdatePlayFailed ();
			break;
		default:
			break;
		}
	}

	private void UpdateWaitRoom ()
	{
	}

	private void UpdatePlayFailed ()
	{
		// 失敗プロダクション
		if (this.IsEndFailedAnimation ())
        {
			// From EndFailed on, UpdateState no longer acts, and OnBackKey sends the player to the
			// lobby.
			this.state = State.EndFailed;
		}
	}

    public void OnExitAuto()
    {
        // The auto exit leads to battle select.
        this.OnChangeBattleSelect ();
    }
}
