/*
 * Drives a honeymoon battle scene through a per-frame state machine whose waits are ended by
 * socket messages. It shows loading, creates the BattleManager and connects the battle socket;
 * after the connection is confirmed, it asks to start the battle. The loadBattle reply is parsed
 * into playing and stage data and the models load. Each wave is then readied, started by the
 * server, played and advanced until the stage clears. OnRecieve moves state forward, and
 * LoadBattle accepts data only while state is waiting for it.
 */
using System;
using System.IO;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using MiniJSON;
using Account;
using Torteza;
using Torteza.Net;
using Torteza.SocketIO;
using Belredor.Socket;
using Belredor.Data;
using Belredor.Gui;
using Belredor.Battle;

public class SceneHoneymoonQuest : BattleBaseScene , IReceiveMessageObserver {
	public enum State {
		StartLoading = 0		,
		WaitFade						,
		Initialize					, // 初期化
		RequestStartApi			, // 開始api
		WaitStartApi				,
		ConnectSocket				, // ソケット

		WaitConnectSocket		,
		CompleteConnectSocket	,
		LoadStageData			,
		WaitStageData			, // データロード
		LoadModelData			,
		WaitModelData			,
		Ready					, // 開始準備
		WaitStart				,
		SetupWave				,
		StartWave				, // 演出
		PlayingWave				,
		ClearStage				,
		FailedStage				,
		End
	}

	// 最初のローディング完了の値%
	private static float LOADING_PERCENT_AUTO = 30.0f;
	// 全体ローディング完了の値%
	private static float LOADING_PERCENT_LOADING_ALL = 100.0f;

	[SerializeField]
	private State state = State.StartLoading;
  
	public BattleManager battleManager;
	private BattlePlayingData playingData;
	private BattleStageData stageData;
	private float autoLoadingPercent = 0;

	public void Start() {
		BattleSocketManager.socketBattle.addObserver(this);//コンストラクタで通信勝手につないでくれない
  }
  
  private void LoadModelData()
	{
   }
  
  /// <summary>
  /// Clears continue data and pushes questType 3 and the playing data before the scene change, so
  /// the result scene receives them. It then parks the machine in ClearStage, where it does
  /// nothing.
  /// </summary>
  private void ToClearResuleScene() {
		
		DeleteContinueData();
		
		GameManager.PushSceneParams(new Dictionary<string, object>(){
			{"questType", 3}
		});
		GameManager.PushSceneParam("battlePlayingData", playingData);
		GameManager.ChangeScene(GameManager.Scene.HoneymoonQuestResult, GameManager.Fade.None, 0.5f, 0, true);
		state = State.ClearStage;
  }
  
  private void ToFailedResuleScene() {
  }

	public override void DestroyScene() {
		BattleSocketManager.socketBattle.delObserver(this);
		base.DestroyScene();
	}

	// Update is called once per frame
	private void Update () {
		UpdateState();
	}
	
	private void UpdateState() {
		switch(state) {
		case State.StartLoading: // 最初
			ShowLoading();
			SetStatusMessage(OmLoadingLong.Status.Downloading);
			state = State.WaitFade;
			break;
		case State.WaitFade:
			if ( GameManager.IsPlayingFade() == false ) {
				state = State.Initialize;
			}
			break;
		case State.Initialize:
			battleManager = BattleManager.Create( this.gameObject );
			battleManager.Initialize(BattlePlayingData.Mode.Honeymoon, 1, 1, false);
			state = State.ConnectSocket;
			break;
		case State.ConnectSocket:
			// Socket起動
			if( BattleSocketManager.socketBattle.IsConnected() ) {
				BattleSocketManager.socketBattle.SocketClose();
			}
			// Any open battle socket was closed just above, so this connects fresh with the
			// honeymoon battle type set. The state then idles until OnRecieve sees
			// connectedBattle.
			string url = SocketIOSettings.GetBattleUrl();
			BattleSocketManager.GetInstance ().CurrentBattleType (BATTLE_TYPE_HONEYMOON);
			BattleSocketManager.socketBattle.SocketConnect( url );
			state = State.WaitConnectSocket;
			break;
		case State.WaitConnectSocket:
			// Socketの応答待ち
			break;
		// Reached only through the connectedBattle message. It sends the session and fianceId,
		// then waits in LoadStageData for loadBattle.
		case State.CompleteConnectSocket:
			Dictionary<string, string> bhmParam = new Dictionary<string, string>();
			bhmParam.Add ("sessionId", Controller.SessionID);
			bhmParam.Add ("fianceId", fianceId.ToString());
			BattleSocketManager.socketBattle.Emit("startHoneymoonBattle", bhmParam);
			state = State.LoadStageData;
			break;
		case State.LoadStageData:
			// 応答待ち
			break;
		case State.WaitStageData:

			if ( this.playingData.IsDone
			    && this.stageData.IsDone ) {
				
				battleManager.LoadModelData( this.playingData, this.stageData );
				state = State.WaitModelData;
			}
			break;
		case State.WaitModelData: {
			if ( battleManager.IsDoneModelData ) {
				CloseLoading();
				GameManager.PlayFadeNow( GameManager.Fade.BlackOut );
				state = State.Ready;
			} else {
				// The automatic part rises by 1 per frame up to 30, and the rest of the bar
				// follows the manager's progress. With auto at 30 and a reported 50, rate = 30 +
				// 70 / 100 × 50 = 65; a reported 100 gives 100.
				autoLoadingPercent++;
				autoLoadingPercent = Mathf.Min( autoLoadingPercent, LOADING_PERCENT_AUTO );
				float rate = autoLoadingPercent + ( LOADING_PERCENT_LOADING_ALL - autoLoadingPercent ) / 100.0f * battleManager.GetLoadingPercent();
				ToLoadingPercent( rate );
			}
			break;
		}
		case State.Ready:
			Dictionary<string, string> readyparam = new Dictionary<string, string>();
			readyparam.Add ("sessionId", Controller.SessionID);
			// Sent before every wave, later ones included; WaitStart then idles until startBattle
			// arrives.
			BattleSocketManager.socketBattle.Emit("preparationedBattle", readyparam);
			state = State.WaitStart;
			break;
		case State.WaitStart:
			// サーバー指示待ち
			break;
		case State.SetupWave:
			battleManager.SetupWave();
			state = State.StartWave;
			break;
		case State.StartWave:
			battleManager.PlayWave();
			state = State.PlayingWave;
			break;
		case State.PlayingWave:
			if ( battleManager.IsEndWave() == true ) {
				
				// With three waves, finishing index 0 or 1 advances and returns to Ready to wait
				// for the server's next start. Finishing index 2 gives 3, which is not below 3, so
				// the stage is cleared.
				int nextWaveIndex = playingData.GetWaveIndex() + 1;
				if ( nextWaveIndex < stageData.WaveDataTable.Count ) {
					// ウエーブ進め、再開始
					playingData.ToNextWave();
					state = State.Ready;
				} else {
					state = State.ClearStage;
				}
			}
			break;
		case State.ClearStage:
			break;
		case State.FailedStage:
			break;
		default:
			break;
		}
	}

	#region SocketEvent
	/// <summary>
	/// Runs when the socket connects and logs in with the session, home group and battle type set
	/// in ConnectSocket. The connectedBattle message, handled in OnRecieve, then advances the
	/// state.
	/// </summary>
	public void OnConnect() {
		Dictionary<string, string> param = new Dictionary<string, string>();
		param.Add ("sessionId", Controller.SessionID);
		param.Add ("groupId", HomeSocketManager.GetHomeGroupId().ToString());
		param.Add ("battleType", BattleSocketManager.GetInstance().GetBattleType().ToString());
		BattleSocketManager.socketBattle.Emit ("login", param);

	}
	public void OnDisconnect() {

	}
	public void OnRecieve(string jsonValue) {
		IDictionary dic = Json.Deserialize( jsonValue ) as IDictionary;
	
		
	
		// Drops messages that have no type or that arrive while another scene is current; unknown
		// types fall through without effect.
		if ( dic.Contains ("type") == false ) {
			return;
		}
		if ( GameManager.GetCurrentScene() is SceneHoneymoonQuest == false ) {
			return;
		}
		string type = dic["type"].ToString();
		if ( type.Equals ("connectedBattle") ) {
				state = State.CompleteConnectSocket;
		} else if ( type.Equals ("loadBattle") ) {
			LoadBattle( dic );
		} else if ( type.Equals ("startBattle") ) {
			state = State.SetupWave;
		} else if ( type.Equals ("toClearResult" ) ) {
			ToClearResuleScene();
		}
	}
	/// <summary>
	/// Any error parks the machine in End, which UpdateState treats as idle.
	/// </summary>
	public override void OnReceiveError(IDictionary jsonData) {
		state = State.End;
	}
	public void OnError(string jsonValue) {

	}
	
	private void LoadBattle(IDictionary dic) {
		// Ignored outside LoadStageData, so repeated or late loadBattle messages cannot rebuild
		// data mid-battle. An early return leaves the state unchanged and the scene keeps waiting.
		if (state != State.LoadStageData) {
			return;
		}
	
		if ( dic.Contains( "battle" ) == false ) {
			return;
		}
		
		IDictionary battle = dic["battle"] as IDictionary;
		this.playingData = new BattlePlayingData();
		this.playingData.BattleGroupId = battle["battle_group_id"] as string;
		
		// 通常クエストのstageData
		if ( battle.Contains ("stage_data" ) == false ) {
			return;
		}
		
		// This local dictionary shadows the stageData field; the field is set through
		// this.stageData.
		IDictionary stageData = battle["stage_data"] as IDictionary;
		this.stageData = new BattleStageData();
		this.stageData.Parse( stageData );
		IList backgroundIdDataTable = JsonAccessor.TryGetValueJ<IList>( stageData, "background_ids", null );
		if ( backgroundIdDataTable != null ) {
			for ( int i = 0; i < backgroundIdDataTable.Count; i ++ ) {
				IDictionary backgroundIdData = backgroundIdDataTable[i] as IDictionary;
				if ( backgroundIdData == null ) {
					continue;
				}
				// A missing wave defaults to 0 and a missing background to 1; entries with a
				// negative wave are skipped.
				int wave = JsonAccessor.TryGetValueJ( backgroundIdData, "wave", 0 );
				int backgroundId = JsonAccessor.TryGetValueJ( backgroundIdData, "background_id", 1 );
				if ( wave < 0 ) {
					continue;
				}
				this.stageData.AddBackgroundId( wave, backgroundId );
			}
		}
		
		// 味方の情報取得
		IDictionary users = stageData["users"] as IDictionary;
		IDictionary characterList = dic["characterList"] as IDictionary;
		if ( users != null ) {
			foreach(string userId in users.Keys) {
				IDictionary userData = users[userId] as IDictionary;
				if ( userData == null ) {
					continue;
				}
				// A player is added only when their user_id (default "0") also keys characterList,
				// which pairs their stage data with their character data.
				string key = JsonAccessor.TryGetValueJ( userData, "user_id", "0" );
				if ( characterList.Contains( key ) == false ) {
					continue;
				}
				this.playingData.AddStartBattlePlayer2( userData, characterList[ key ] as IDictionary );
			}
			this.playingData.FinishStartBattlePlayer();
		}
		
		int currentWave = JsonAccessor.TryGetValueJ(dic, "currentWave", 0);
		int startWave = JsonAccessor.TryGetValueJ(dic, "startWave", 0);
		this.playingData.SetWaveIndex( currentWave );
		state = State.WaitStageData;
	}
	#endregion


	public override bool Equals( object o ) {
		return o is SceneHoneymoonQuest;
	}
}
