/*
 * Drives a battle result screen through a per-frame state machine: Update runs UpdateState, then
 * the time-up countdown, the socket timeout and the auto-exit timer. Result data comes either from
 * an HTTP API request in emulator mode or from the battle socket, where OnRecieve hands each
 * message to a coroutine that switches the shared state field. Once the player's own data has
 * reloaded, SetResultInfo fills the screen and starts icon loads, then a money count-up and
 * staggered icon pop-ins run until WaitNext. Leaving the scene closes the socket and removes this
 * observer, and subclasses fill in the propose and time-up hooks.
 */
using UnityEngine;
using System.Collections;
using MiniJSON;
using System.Linq;
using System.Collections.Generic;
using System;

/// <summary>
/// Implements IReceiveMessageObserver so the battle socket can call OnConnect, OnRecieve and the
/// other handlers below; StartScene registers this instance.
/// </summary>
public class SceneBaseBattleResult : NativeBaseScene, Torteza.SocketIO.IReceiveMessageObserver {
	///////////////////////////////////////////////////////////////////////
	// 静的なもの
	///////////////////////////////////////////////////////////////////////

	public const string KEY_QUEST_TYPE					= "questType";
	public const string KEY_PROPOSE_TYPE				= "proposeType";
	public const string KEY_DEBUG_SYNCHRO_TARGET		= "synchroTaregeDebug";
	public const string KEY_DEBUG_SYNCHRO_NONE			= "synchroNoneDebug";
	public const string KEY_DEBUG_SYNCHRO_FREND			= "synchroFrendDebug";
	public const string KEY_QUEST_SYNCHRO_TARGET_DATA	= "synchroTaregetData";
	public const string KEY_DEBUG_API					= "debugApi";
	public const string BATTLE_PLAYING_DATA				= "battlePlayingData";

	public const int PROPOSE_TYPE_DEFAULT				= 1;
	public const int PROPOSE_TYPE_RECEIVE				= 2;

	/// <summary>
	/// Steps of the result flow in the order UpdateState walks them; WaitConnectSocket and
	/// WaitResultSocket are left only through socket messages, and the propose states have no case
	/// in this class's UpdateState, so they fall to its default.
	/// </summary>
	protected enum State {
		WaitLogin = 0, 
		Initialized,
		ConnectSocket,
		WaitConnectSocket,

		RequestResultSocket,
		WaitResultSocket,
		WaitResultApi,

		SetResultInfo,

		PlayOpenBonus,
		PlayMoney,
		PlayIcons,

		WaitNext,

		ToProposeFind,
		ToProposeNone,
		OpenedPropose,
		WaitResponse,
		ReceiveAppeal,

		End,
	}
	
	private const string BG_MULTI_PATH					= "Atlas/Popup/UI_hishigata_BG";
	private const string BG_HONEY_MOON_PATH				= "Atlas/BattleResult/Bg/ResultBgHoneymoon";

	private const double TIME_UP_SECONDS				= 30.0d;	// マルチで結果演出に入ってから自動的に戻るまでの時間
	protected const float EXIT_AUTO_SECONDS				= 3.0f;
	private const float TIME_OUT_SOCKET					= 30.0f;	// ソケットが繋がらない場合のタイムアウト時間

	///////////////////////////////////////////////////////////////////////
	// 通信なし時のダミー動作設定
	///////////////////////////////////////////////////////////////////////
	// ----- デバッグ用共通
	private int questType = 2;		// デバッグ用:ヘルプ
	
	[SerializeField]
	protected UIPanel fadePanel;
	public UILabel resultTimeLabel;
	public UILabel proposeTimeLabel;
	public UITexture resultBaseTexture;					// リザルトベーステクスチャ
	public UILabel questNameLabel;						// クエスト名ラベル

	public UILabel moneyLabel;							// 拾ったゼニ
	public List<UITexture> itemClearIcons;				// 拾ったアイテムアイコン
	public List<UITexture> itemDropIcons;				// ドロップアイテムアイコン
	public UISprite closeToNextButton;
	public OmModalDialog itemOverDialog;				// アイテム所持数オーバーのダイアログ

	protected Belredor.Data.BattleResultData resultData;		// リザルト情報

	/// <summary>
	/// Starts at Initialized, so the first Update calls Initialized(), which picks the API or
	/// socket path; nothing in this class sets WaitLogin.
	/// </summary>
	protected State state = State.Initialized;			// ステート

	/// <summary>
	/// Counted down by UpdateTimeUp and by time spent paused; set from the socket's time_limit or,
	/// in emulator mode, to 31 seconds.
	/// </summary>
	protected double timeUpSec;							// マルチでリザルト演出の時間切れ(いまだにどうしてこれを実装したのかわからない)
	/// <summary>
	/// UpdateExitAuto counts only while this is positive, so -1 and 0 both leave the auto exit
	/// idle.
	/// </summary>
	protected float exitSec = -1;						// リザルトの演出が終わったら一定時間してシーン遷移を自動的に行う

	private bool isDebugApi = false;					// 通信は行わずにダミーデータで動作する
	private bool isDebugSynchronizedTareget = false;	// ダミーの同調している相手データを使うかどうか
	private Belredor.Data.PlayerData synchronizedTaregetData;	// 戦った敵

	/// <summary>
	/// Seconds left of the icon pop-in animation; PlayBonusIcons sets it and the PlayIcons state
	/// counts it down to OnEndResultView.
	/// </summary>
	protected float iconSecons = 0;

	protected Torteza.Net.ApiConnect resultApi;

	protected UILabel timeUpLabel;						// タイムアップ用のラベル

	private GameManager.Scene exitScene = GameManager.Scene.BattleSelect;	// 帰るシーン
	/// <summary>
	/// Rearmed to 30 seconds on entering each socket wait state and counted down only there by
	/// UpdateTimeout.
	/// </summary>
	private float timeoutSocket;						// ソケットが繋がらない場合のタイムアウト用

	/// <summary>
	/// Set in StartScene; when true, Initialized fetches the result over the HTTP API instead of
	/// the socket.
	/// </summary>
	protected bool isEmulatorMode;
	private DateTime pauseTime = DateTime.Now;

	/// <summary>
	/// Runs once from the Initialized state: hides every item icon and chooses the data path. In
	/// emulator mode it starts the result API request, passing !isDebugApi as the first Start
	/// argument, and waits in WaitResultApi; otherwise it moves to ConnectSocket.
	/// </summary>
	protected virtual void Initialized( ) {
		{	// デバッグ
			isDebugApi = GetParamBool(KEY_DEBUG_API, false);

			// UIを登録
			if(fadePanel != null) {
				fadePanel.gameObject.SetActive(true);
			}
		}

		// UpdateTimeUp and OnApplicationPause write the countdown into whichever label this holds.
		timeUpLabel = resultTimeLabel;

		foreach( UITexture itemClearIcon in itemClearIcons ) {
			itemClearIcon.gameObject.SetActive( false );
		}

		foreach( UITexture itemDropIcon in itemDropIcons ) {
			itemDropIcon.gameObject.SetActive( false );
		}

		if( isEmulatorMode ) {
			resultApi = new Torteza.Net.ApiConnect();
			resultApi.Init( Web.ApiUrl.API_ID.BATTLE_SCENE_RESULT, true );
			resultApi.Start( !isDebugApi, true );
			state = State.WaitResultApi;
		} else {
			state = State.ConnectSocket;
		}
	}

	/// <summary>
	/// Registers this scene as the battle socket observer first, so messages from here on reach
	/// OnRecieve. Then reads the quest type (default 2), the debug flags and emulator mode from the
	/// scene params; Initialized depends on isEmulatorMode set here.
	/// </summary>
	public override void StartScene() {
		// バトルソケットの通信のオーバーザーをこのクラスに登録する。
		Belredor.Socket.BattleSocketManager.socketBattle.addObserver( this );

		// Socket通信ではこのタイミングで通信を行い、結果を待たずにシーンを始めることとする
		Sound.GetInstance().PlayBGM(Sound.BGM_ID.ID_13);

		base.StartScene();
		
		questType = GetParamInt(KEY_QUEST_TYPE, 2);
		
		{	// 同調していないデバック

			isDebugSynchronizedTareget = GetParamBool(KEY_DEBUG_SYNCHRO_TARGET, false);	// 自分の前の層をデバッグで行っている。

			bool isDebugSynchronizedNone = GetParamBool(KEY_DEBUG_SYNCHRO_NONE, false);
			bool isDebugSynchronizedFrend = GetParamBool(KEY_DEBUG_SYNCHRO_FREND, false);	// フレンドをデバッグで行ける。
			isEmulatorMode = GetParamBool(BattleBaseScene.PARAM_EMULATOR, false);
			// The target flag wins over the none flag; with neither set, the target comes from the
			// scene params and is null if absent.
			if( isDebugSynchronizedTareget ) {
				// ダミーデータは必要なとき以外は生成しない
				synchronizedTaregetData = new Belredor.Data.PlayerData();
				synchronizedTaregetData.LoadDummyNpc("NPC3");
				synchronizedTaregetData.LoadWeaponSkeletonAsset();
				synchronizedTaregetData.Sex = Belredor.Data.PlayerData.PlayerSex.Woman;
				synchronizedTaregetData.SetMemberSynchronizedAt(0, 100);
			} else if(isDebugSynchronizedNone) {
				synchronizedTaregetData = null;
			} else {
				synchronizedTaregetData = this.GetParamObject<Belredor.Data.PlayerData>(
					KEY_QUEST_SYNCHRO_TARGET_DATA, null);
			}
		}



		// Quest type 3 returns to ChangeGeneration and every other type, including the default 2,
		// returns to BattleSelect. Only OnChangeBattleSelectScene uses this; OnExitAuto goes to
		// BattleSelect regardless.
		switch(questType) {
		case 3:								// 行動ノルマチェンジクエストなら、
			exitScene = GameManager.Scene.ChangeGeneration;
			break;
		default:														// それ以外なら
			exitScene = GameManager.Scene.BattleSelect;
			break;
		}
	}

	/// <summary>
	/// On pause, stores the time. On resume, a multi result scene whose socket dropped closes it,
	/// clears observers, opens error 3000 and ends; otherwise the paused seconds come off
	/// timeUpSec, clamped at 0. Example: 25.4 seconds left and a 10 second pause leave 15.4, shown
	/// as 15.
	/// </summary>
	void OnApplicationPause(bool pause) {
		if (pause) {
			pauseTime = DateTime.Now;
		} else {
			if (this is SceneMultiBattleResult
				&& ! Belredor.Socket.BattleSocketManager.socketBattle.IsConnected()) {
				Belredor.Socket.BattleSocketManager.socketBattle.SocketClose();
				Belredor.Socket.BattleSocketManager.socketBattle.clearObserver();

				Belredor.Gui.OmErrorDialogManager.Open(3000, null);
				
				this.state = State.End;
				return;
			}
			
			var diff = DateTime.Now.Subtract(pauseTime);
			double diffSec = diff.TotalSeconds;
			
			timeUpSec -= diffSec;
			if (timeUpSec < 0)
				timeUpSec = 0;
			
			if (timeUpLabel != null) {
				timeUpLabel.text = ((int) timeUpSec).ToString();
			}
		}
	}
	

	/// <summary>
	/// State transitions run first, so a state entered this frame already counts for the timers
	/// that follow.
	/// </summary>
	void Update( ) {
		UpdateState( );
		UpdateTimeUp( );
		UpdateTimeout( );
		UpdateExitAuto( );
	}


	protected virtual void UpdateState( ) {
		switch( state ) {
		case State.WaitLogin:
			if( Account.Controller.IsLogon( ) ) {
				state = State.Initialized;
			}
			break;
			
		// Initialized() sets the next state itself, so this case runs only once.
		case State.Initialized:
			Initialized( );
			break;

		case State.ConnectSocket:
			if( Belredor.Socket.BattleSocketManager.socketBattle.IsConnected( ) ) {
				state = State.RequestResultSocket;
			} else {
				// web.jsonのWebScoketIO.battleUrl参照


				int battleType = BattleBaseScene.BATTLE_TYPE_MULTI;
				// Maps the quest type to the battle type used when connecting to the socket. Types
				// with no case here use the multi battle type.
				switch( questType ) {
				case 1:					// レイドボスクエスト
					battleType = BattleBaseScene.BATTLE_TYPE_SOLO;
					break;
				case 3:			// 行動ノルマチェンジクエスト
					battleType = BattleBaseScene.BATTLE_TYPE_HONEYMOON;
					break;
				case 4:	// 防衛戦シングルクエスト
					battleType = BattleBaseScene.BATTLE_TYPE_TUTORIAL;
					break;
				default:									// それ以外
					battleType = BattleBaseScene.BATTLE_TYPE_MULTI;
					break;
				}

				{
					// The battle type is stored in the manager before connecting because OnConnect
					// reads it back for the login message.
					string url = Torteza.SocketIO.SocketIOSettings.GetBattleUrl();

					Belredor.Socket.BattleSocketManager.GetInstance().CurrentBattleType( battleType );

					Belredor.Socket.BattleSocketManager.socketBattle.SocketConnect( url );
				}

				// Arms the 30 second timeout that UpdateTimeout counts down while
				// WaitConnectSocket lasts.
				timeoutSocket = TIME_OUT_SOCKET;
				state = State.WaitConnectSocket;
			}

			break;
		
		case State.WaitConnectSocket:
			// ソケットが繋がるのを待っている間は何もしない
			// State.RequestResultSocketへはOnRecieveのrecieveコルーチン内で切り替わる
			break;

		// Sends the request with an empty payload; the state moves on in the same frame, so the
		// request goes out once per entry.
		case State.RequestResultSocket:
			{
				// 結果情報のリクエスト
				Dictionary<string, string> dic = new Dictionary<string, string>();
				Belredor.Socket.BattleSocketManager.socketBattle.Emit( "requestBattleResult", dic );
			}

			timeoutSocket = TIME_OUT_SOCKET;
			state = State.WaitResultSocket;
			break;

		case State.WaitResultSocket:
			// バトル結果を返してきて、自分のキャラクター情報を取ってきたら切り替わる
			// State.SetResultInfoと切り替わる
			// マルチのシーン利用の際は切り替えるようシーン内で操作する
			// また、シングルはサーバー側から返してくるが、マルチの場合切り替える必要あり。
			break;

		case State.WaitResultApi:
			UpdateWaitResultApi();
			break;

		case State.SetResultInfo:
			SetResultInfo();
			break;

		// Waits for the white fade-in started by SetResultInfo to finish before the money count-up
		// begins.
		case State.PlayOpenBonus:
			if (IsOpenedBonus()) {
				PlayBonusMoney();
			}
			break;

		// Nothing happens per frame here; OnCompleteMoneyValue moves on when the money tween ends.
		case State.PlayMoney:
			break;

		// Counts down the time PlayBonusIcons reserved for its staggered tweens; OnEndResultView
		// switches to WaitNext, so this fires once.
		case State.PlayIcons:
			iconSecons -= Time.deltaTime;

			if (iconSecons <= 0) {			
				OnEndResultView();	
				iconSecons = 0;	
			}
			break;

		// Runs on every frame spent in End, closing the socket and removing this observer each
		// time.
		case State.End:
			Belredor.Socket.BattleSocketManager.socketBattle.SocketClose();
			Belredor.Socket.BattleSocketManager.socketBattle.delObserver(this);
			break;

		default:
			break;
		}
	}

	/// <summary>
	/// Polls the API each frame. On success it parses result_data once, since the null check stops
	/// reparsing while the reload coroutine runs, and the reload later moves to SetResultInfo. A
	/// failed request, or a response without result_data, leaves the state in WaitResultApi.
	/// </summary>
	private void UpdateWaitResultApi() {
		if (resultApi.IsDone) {
			if (resultApi.State == Torteza.Net.ApiConnect.STATE_SUCCESS) {
				// result_dataを取ってくる
				if (resultData == null) {
					var dic = Json.Deserialize(resultApi.ResponseJson) as IDictionary;

					if (dic.Contains("result_data")) {
						var resultDic = dic["result_data"] as IDictionary;

						resultData = new Belredor.Data.BattleResultData();
						resultData.Parse(resultDic);
						
						// 戦闘後の情報をセットする
						StartCoroutine(ReloadMyselfPlayerInfo());
					}
				}
			}
		}
	}
	
	/// <summary>
	/// Reloads the player's own data, yields one frame at a time until it is done, then schedules
	/// the fade panel to hide and hands over to SetResultInfo.
	/// </summary>
	IEnumerator ReloadMyselfPlayerInfo() {

		resultData.ReloadMyselfData();

		while (!resultData.IsDoneMyselfData( )) {
			yield return null;
		}

		StartCoroutine( HiddenFadePanelDelay() );

		state = State.SetResultInfo;
		
		yield break;
	}

	/// <summary>
	/// Socket variant of ReloadMyselfPlayerInfo that passes the self_character dictionary from the
	/// socket message into the reload.
	/// </summary>
	private IEnumerator ReloadMyselfPlayerInfoForSocket( IDictionary dic ) {
		resultData.ReloadMyselfDataForSocket( dic );

		while( !resultData.IsDoneMyselfData( ) ) {
			yield return null;
		}

		StartCoroutine( HiddenFadePanelDelay() );

		state = State.SetResultInfo;

		yield break;
	}

	/// <summary>
	/// Hides the fade panel shown in Initialized after 0.1 seconds; a missing panel is skipped.
	/// </summary>
	IEnumerator HiddenFadePanelDelay() {
		yield return new WaitForSeconds( 0.1f );

		if(fadePanel != null) {
			fadePanel.gameObject.SetActive(false);
		}
	}
	
	/// <summary>
	/// Only the two socket wait states count down. When the timer drops below zero, error 400 opens
	/// and the state goes to End, where UpdateState closes the socket.
	/// </summary>
	private void UpdateTimeout() {
		if( state != State.WaitConnectSocket && state != State.WaitResultSocket ) {
			return;
		}

		timeoutSocket -= Time.deltaTime;
		if( timeoutSocket < 0.0f ) {		// タイムアウトしました。
			Belredor.Gui.OmErrorDialogManager.Open(400, null);

			state = State.End;
		}
	}

	/// <summary>
	/// Counts timeUpSec down in every state except the listed setup states and End, socket waits
	/// included, so it can go below zero. The label stops updating below 1, so it keeps showing 1,
	/// never 0; nothing here acts on reaching zero.
	/// </summary>
	private void UpdateTimeUp() {

		switch( state ) {
		case State.Initialized:
		case State.ConnectSocket:
		case State.RequestResultSocket:
		case State.WaitResultApi:
		case State.SetResultInfo:
		case State.End:
			return;
		}

		// マルチで結果画面に入ったら戦闘結果画面に入った時から30秒でドロップ選択の画面を終了します。
		// 戻ります
		timeUpSec -= Time.deltaTime;

		if(timeUpLabel != null) {
			if(timeUpSec >= 1) {
				timeUpLabel.text = ((int)timeUpSec).ToString();	// 1秒未満になったらもうカウントしない。
			}
		}
	}

	/// <summary>
	/// Once armed with a positive value, calls OnExitAuto on the frame it reaches zero, then parks
	/// at 0 so it does not fire again.
	/// </summary>
	private void UpdateExitAuto( ) {
		if( exitSec > 0 ) {
			exitSec -= Time.deltaTime;
			if( exitSec <= 0 ){
				OnExitAuto( );

				exitSec = 0;
			}
		}
	}


	/// <summary>
	/// Fills the screen from resultData, loading dummy data for the quest type when no result
	/// arrived. Each icon gets an OmIconTextureAttach and is hidden, then the slots that have items
	/// start loading their textures. Starts a 0.2 second white fade-in and moves to PlayOpenBonus.
	/// </summary>
	protected virtual void SetResultInfo( ) {



		if (resultData == null) {
			// デバッグデータの読み込み。

			resultData = new Belredor.Data.BattleResultData();
			resultData.LoadDummy( questType, isDebugSynchronizedTareget );
		}

		if (isEmulatorMode) {
			// 31 seconds makes the label show 30 after the first frame's decrement, for example 31
			// - 0.02 = 30.98 shown as 30.
			timeUpSec = TIME_UP_SECONDS + 1;
		}
		
		// クエスト名
		if (questNameLabel != null) {
			questNameLabel.text = resultData.QuestName;
		}

		moneyLabel.text = string.Empty;


		// アイドルを閉じているのに結果画面にくるとクリアアイテムがないときにバグる恐れあります。。
		foreach( UITexture itemClearIcon in itemClearIcons ) {
			itemClearIcon.gameObject.AddComponent<OmIconTextureAttach>( );
			itemClearIcon.gameObject.SetActive( false );
		}

		foreach( UITexture itemDropIcon in itemDropIcons ) {
			itemDropIcon.gameObject.AddComponent<OmIconTextureAttach>( );
			itemDropIcon.gameObject.SetActive( false );
		}

		// ボタン非表示
		if (closeToNextButton != null) {
			closeToNextButton.gameObject.SetActive(false);
		}

		// ゲットアイテム
		for( int i = 0; i < resultData.ClearItemList.Count; i++ ) {
			if( i >= itemClearIcons.Count ) {
				break;
			}

			OmIconTextureAttach omIconTextureAttach = itemClearIcons[i].GetComponent<OmIconTextureAttach>( );
			if( omIconTextureAttach != null ) {
				omIconTextureAttach.Load( resultData.ClearItemList[i].Deserialize( ), OnDoneIcon );
			}
		}

		// ドロップアイテム
		for( int i = 0; i < resultData.DropItemList.Count; i++ ) {
			if( i >= itemDropIcons.Count ) {
				break;
			}

			OmIconTextureAttach omIconTextureAttach = itemDropIcons[i].GetComponent<OmIconTextureAttach>( );
			if( omIconTextureAttach != null ) {
				omIconTextureAttach.Load( resultData.DropItemList[i].Deserialize( ), OnDoneIcon );
			}
		}

		GameManager.PlayFade( GameManager.Fade.WhiteIn, 0.2f, null );
		state = State.PlayOpenBonus;
	}

	private void OnDoneIcon( ) {
	}

	/// <summary>
	/// Tweens a value from 0 to the money total over 0.5 seconds. iTween calls OnUpdteMoneyValue
	/// and OnCompleteMoneyValue by name, so those method names must match these strings.
	/// </summary>
	private void PlayBonusMoney( ) {
		int val = resultData.Money;

		// ゼニ演出
		iTween.ValueTo( gameObject, iTween.Hash(
			"from", 0, "to", val, "time", 0.5f,
			"onupdate", "OnUpdteMoneyValue", "onupdatetarget", gameObject,
			"oncomplete", "OnCompleteMoneyValue", "oncompletetarget", gameObject ) );

		state = State.PlayMoney;
	}

	/// <summary>
	/// Shows one icon per item, clear items first and then drop items, each scaling up from zero
	/// over 0.2 seconds with a delay 0.1 seconds longer than the one before. Example: 3 clear and 2
	/// drop items give delays 0 to 0.4, secons ends at 0.5 and PlayIcons waits 0.7 seconds. Spare
	/// slots are hidden.
	/// </summary>
	private void PlayBonusIcons( ) {
		float secons = 0;
		
		// アイテム
		int i = 0;
		foreach( UITexture icon in itemClearIcons ) {
			if( i < resultData.ClearItemList.Count ) {
				icon.gameObject.SetActive( true );

				UILabel countLabel = icon.GetComponentInChildren<UILabel>();

				int countNum = resultData.ClearItemList[i].Count;
				if(countLabel != null) {
					// Only counts above 1 show an xN label; a count of 1 hides it.
					if(countNum > 1) {
						countLabel.gameObject.SetActive(true);
						countLabel.text = "x" + resultData.ClearItemList[i].Count;
						countLabel.effectStyle = UILabel.Effect.Outline;
						countLabel.effectColor = new Color(1f, 1f, 1f, 1f);
						countLabel.effectDistance = new Vector2(1, 1);
					} else {
						countLabel.gameObject.SetActive(false);
					}
				}

				// 変身さぎょうしん
				int type = resultData.ClearItemList[i].ItemType;
				// Type 1 icons are drawn at 91x93 and moved one unit right and down from their
				// current position; other types use 84x87.
				if(type == 1) {	// マテリアルアイテム
					icon.width = 91;
					icon.height = 93;
					icon.transform.localPosition = new Vector3(
						icon.transform.localPosition.x + 1f, icon.transform.localPosition.y - 1f);
				} else {	// アイテムアイテム
					icon.width = 84;
					icon.height = 87;
				}


				// Starting at zero scale keeps each icon invisible until its delayed tween begins.
				icon.transform.localScale = Vector3.zero;
				iTween.ScaleTo( icon.gameObject, iTween.Hash(
					"x", 1, "y", 1, "z", 1, "delay", secons, "time", 0.2f,
					"islocal", true ) );

				secons += 0.1f;
			} else {
				icon.gameObject.SetActive( false );
			}

			++i;
		}

		// ドロップアイテム
		i = 0;
		foreach( UITexture icon in itemDropIcons ) {
			if( i < resultData.DropItemList.Count ) {
				icon.gameObject.SetActive( true );

				// カウント
				int countNum = resultData.DropItemList[i].Count;

				UILabel countLabel = icon.GetComponentInChildren<UILabel>();
				if(countLabel != null) {
					if(countNum > 1) {
						countLabel.gameObject.SetActive(true);
						countLabel.text = "x" + resultData.DropItemList[i].Count;
						countLabel.effectStyle = UILabel.Effect.Outline;
						countLabel.effectColor = new Color(1f, 1f, 1f, 1f);
						countLabel.effectDistance = new Vector2(1, 1);
					} else {
						countLabel.gameObject.SetActive(false);
					}
				}

				// 変身さぎょうしん
				int type = resultData.DropItemList[i].ItemType;
				if(type == 1) {	// マテリアルアイテム
					icon.width = 91;
					icon.height = 93;
					icon.transform.localPosition = new Vector3(
						icon.transform.localPosition.x + 1f, icon.transform.localPosition.y - 1f);
				} else {	// アイテムアイテム
					icon.width = 84;
					icon.height = 87;
				}


				icon.transform.localScale = Vector3.zero;
				iTween.ScaleTo(icon.gameObject, iTween.Hash(
					"x", 1, "y", 1, "z", 1, "delay", secons, "time", 0.2f,
					"islocal", true));

				secons += 0.1f;
			} else {
				icon.gameObject.SetActive( false );
			}

			++i;
		}

		// The last tween starts at secons - 0.1 and runs 0.2 seconds, so it ends at secons + 0.1,
		// inside this wait.
		iconSecons = secons + 0.2f;	// ちょっとマージン
		state = State.PlayIcons;
	}


	/// <summary>
	/// Opens the item-over dialog when the result reports too many items, then waits in WaitNext;
	/// subclasses can extend this.
	/// </summary>
	protected virtual void OnEndResultView() {

		if (resultData.IsOverItem) {
			if(itemOverDialog != null) {
				itemOverDialog.OpenDefault(null, null, null, true);
			}
		}


		state = State.WaitNext;
	}

	public virtual void OnToNextFromResult() {

	}

	private bool IsOpenedBonus( ) {
		// 幕が上がって
		if( GameManager.IsPlayingFade( ) ) {
			return false;
		}

		return true;
	}

	/// <summary>
	/// Closes the socket and unregisters before changing to exitScene, so no further messages reach
	/// this scene.
	/// </summary>
	public void OnChangeBattleSelectScene( ) {
		Belredor.Socket.BattleSocketManager.socketBattle.SocketClose();
		Belredor.Socket.BattleSocketManager.socketBattle.delObserver(this);
		GameManager.ChangeScene( exitScene, GameManager.Fade.WhiteOut, 0.5f, 0.0f, true );
	}

	public virtual void OnTimeUp( ) {
	}

	/// <summary>
	/// Always returns to BattleSelect, unlike OnChangeBattleSelectScene, which uses exitScene.
	/// </summary>
	public void OnExitAuto( ) {
		Belredor.Socket.BattleSocketManager.socketBattle.SocketClose();
		Belredor.Socket.BattleSocketManager.socketBattle.delObserver(this);
		GameManager.ChangeScene( GameManager.Scene.BattleSelect, GameManager.Fade.WhiteOut, 0.5f, 0.0f, true );
	}

	/// <summary>
	/// Called by iTween with the tweened float, truncated to whole money for display.
	/// </summary>
	private void OnUpdteMoneyValue( float val ) {
		moneyLabel.text = ((int)val).ToString();
	}

	/// <summary>
	/// Writes the exact total, since the last tween step may fall short, then starts the icons
	/// unless a skip has already reached WaitNext.
	/// </summary>
	private void OnCompleteMoneyValue( ) {
		moneyLabel.text = resultData.Money.ToString();

		switch( state ) {
		case State.WaitNext:
			// 先にスキップが入った場合は、何もしない
			return;
		}

		PlayBonusIcons( );
	}


	private bool IsPlayingBonus( ) {
		switch( state ) {
		case State.PlayMoney:
		case State.PlayIcons:
			return true;
		}

		return false;
	}

	/// <summary>
	/// Acts only during the money or icon animation. It stops the tweens, writes the final money,
	/// and puts every icon straight into its end state at full scale, then ends the view as
	/// PlayIcons would.
	/// </summary>
	public void OnSkipBonus( ) {
		if( !IsPlayingBonus( ) ) {
			return;
		}
		

		// ゼニ
		iTween.Stop( moneyLabel.gameObject );
		// If the money tween is still running, its completion callback later sees WaitNext and
		// does not start the icons.
		moneyLabel.text = resultData.Money.ToString();

		// アイテム
		int i = 0;
		foreach( UITexture icon in itemClearIcons) {
			if( i < resultData.ClearItemList.Count ) {
				iTween.Stop( icon.gameObject );
				icon.gameObject.SetActive( true );

				// カウント
				UILabel countLabel = icon.GetComponentInChildren<UILabel>();

				int countNum = resultData.ClearItemList[i].Count;
				if(countLabel != null) {
					if(countNum > 1) {
						countLabel.gameObject.SetActive(true);
						countLabel.text = "x" + resultData.ClearItemList[i].Count;
					} else {
						countLabel.gameObject.SetActive(false);
					}
				}

				icon.transform.localScale = Vector3.one;

				// 変身さぎょうしん
				int type = resultData.ClearItemList[i].ItemType;
				if(type == 1) {	// マテリアルアイテム
					icon.width = 91;
					icon.height = 93;
					icon.transform.localPosition = new Vector3(
						icon.transform.localPosition.x + 1f, icon.transform.localPosition.y - 1f);
				} else {	// アイテムアイテム
					icon.width = 84;
					icon.height = 87;
				}
			} else {
				icon.gameObject.SetActive( false );
			}

			++i;
		}

		// ドロップアイテム
		i = 0;
		foreach( UITexture icon in itemDropIcons ) {
			if( i < resultData.DropItemList.Count ) {
				iTween.Stop( icon.gameObject );
				icon.gameObject.SetActive( true );

				// カウント
				int countNum = resultData.DropItemList[i].Count;

				UILabel countLabel = icon.GetComponentInChildren<UILabel>();
				if(countLabel != null) {
					if(countNum > 1) {
						countLabel.gameObject.SetActive(true);
						countLabel.text = "x" + resultData.DropItemList[i].Count;
					} else {
						countLabel.gameObject.SetActive(false);
					}
				}

				icon.transform.localScale = Vector3.one;

				// 変身さぎょうしん
				int type = resultData.DropItemList[i].ItemType;
				if(type == 1) {	// マテリアルアイテム
					icon.width = 91;
					icon.height = 93;
					icon.transform.localPosition = new Vector3(
						icon.transform.localPosition.x + 1f, icon.transform.localPosition.y - 1f);
				} else {	// アイテムアイテム
					icon.width = 84;
					icon.height = 87;
				}

			} else {
				icon.gameObject.SetActive( false );
			}

			++i;
		}

		OnEndResultView();
	}







	/// <summary>
	/// Called from the socket coroutine for proposed messages; empty here.
	/// </summary>
	protected virtual void proposed() {	// 受け取った応援に対して受け答えをする

	}

	/// <summary>
	/// Receives the whole resultPropose message dictionary; empty here.
	/// </summary>
	protected virtual void resultPropose(IDictionary dic) {	// 参加の意思の结果

	}

	// ----- ----- ----- -----
	// 以下interface実装
	// ----- ----- ----- -----

	public void OnConnect( ) {
		// Sends login with the session id, the home group id and the battle type stored before
		// connecting; a reply of type connectedBattle then moves the scene to RequestResultSocket.
		Dictionary<string, string> dic = new Dictionary<string, string>();
		dic.Add( "sessionId", Account.Controller.SessionID );
		dic.Add( "groupId", Belredor.Socket.HomeSocketManager.GetHomeGroupId( ).ToString( ) );
		dic.Add("battleType", Belredor.Socket.BattleSocketManager.GetInstance().GetBattleType().ToString() );
		Belredor.Socket.BattleSocketManager.socketBattle.Emit("login", dic);
	}
	public void OnDisconnect( ) {
	}
	/// <summary>
	/// Parses each message and drops any without a type; the rest are handled from the next frame
	/// on in a coroutine.
	/// </summary>
	public void OnRecieve( string jsonValue ) {
		IDictionary dic = Json.Deserialize( jsonValue ) as IDictionary;
		if( !dic.Contains( "type" ) ) {
			return;
		}
	
		StartCoroutine( recieve( dic ) );
	}

	/// <summary>
	/// Waits a frame at a time until a current scene exists, stops if that scene is not a result
	/// scene, then dispatches on type once. For battleResultData it builds resultData and starts
	/// the reload, using the socket variant when self_character is present. Error codes open a
	/// dialog only when the manager has them.
	/// </summary>
	IEnumerator recieve( IDictionary dic ) {
		while(true) {
			yield return null;

			NativeBaseScene currentScene = GameManager.GetCurrentScene();
			if(currentScene != null) {
				if(!(currentScene is SceneBaseBattleResult)) {
					yield break;
				}

				string type = dic["type"].ToString( );

				if( type.Equals( "connectedBattle" ) ) {
					state = State.RequestResultSocket;
				} else if( type.Equals( "battleResultData" ) ) {
					// result-data
					if( dic.Contains( "result_data" ) ) {
						var resultDic = dic["result_data"] as IDictionary;

						resultData = new Belredor.Data.BattleResultData( );
						resultData.Parse( resultDic );


						// 戦闘後の情報をセットする
						if( dic.Contains( "self_character" ) ) {
							var characterDic = dic["self_character"] as IDictionary;
							StartCoroutine( ReloadMyselfPlayerInfoForSocket( characterDic ) );
						} else {
							StartCoroutine( ReloadMyselfPlayerInfo( ) );
						}
					}

					if( dic.Contains( "time_limit" ) ) {
						timeUpSec = Torteza.JsonAccessor.TryGetValueJ( dic, "time_limit", 0 );
					}

				} else if( type.Equals( "synchroResultTimeUp" ) ) {
					OnTimeUp( );
					state = State.End;
				} else if( type.Equals( "proposed" ) ) {
					proposed( );
				} else if( type.Equals( "resultPropose" ) ) {
					resultPropose( dic );
				} else if( type.Equals( "error" ) ) {
                    int errorCode = Torteza.JsonAccessor.TryGetValueJ( dic, "error_code", 0 );
					if( Belredor.Gui.OmErrorDialogManager.HasErrorCode( errorCode ) ) {
						Belredor.Gui.OmErrorDialogManager.Open( errorCode, dic );
					}
				}

				yield break;
			}
		}
	}
	/// <summary>
	/// Any receive error reported to the scene ends it, and UpdateState then closes the socket.
	/// </summary>
	public override void OnReceiveError( IDictionary jsonData ) {
		state = State.End;
	}

	public void OnError( string jsonValue ) {
	}

	// ----- ----- ----- -----
	// Equals
	// ----- ----- ----- -----
	public override bool Equals( System.Object o ) {
		// Treats every SceneBaseBattleResult, subclasses included, as equal to this one, whatever
		// its state.
		return o is SceneBaseBattleResult;
	}

}
