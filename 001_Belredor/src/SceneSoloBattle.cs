/*
 * Runs a single-player battle as a per-frame state machine that socket messages move along.
 * UpdateState connects the battle socket, shows loading after "connectedBattle", initialises the
 * BattleManager and emits "startSoloBattle". LoadBattle parses the "loadBattle" reply into play
 * and stage data, after which model loading, readiness ("preparationedBattle") and the waves
 * follow. Several states wait for OnRecieve to move them on, for instance from WaitStart to
 * SetupWave on "startBattle". Clear, retire and game over leave through ToClearResuleScene or
 * ToBattleSelectScene, which close the socket and detach the observer either directly or through
 * the ClearStage state.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using Belredor.Data;
using Belredor.Battle;
using MiniJSON;
using Torteza;
using Torteza.SocketIO;
using Belredor.Socket;

/// <summary>
/// ひとりプレイ用バトルシーン.
/// </summary>
public class SceneSoloBattle : BattleBaseScene, IReceiveMessageObserver {

	/** 状態. */
	private enum State{
		/// <summary>
		/// The state field starts at this first value. WaitConnectSocket, LoadStageData and
		/// WaitStart do nothing in UpdateState and are left only from socket handlers:
		/// "connectedBattle", LoadBattle and "startBattle" in turn.
		/// </summary>
		ConnectSocket,
		WaitConnectSocket,
		StartLoading,
		WaitFade,
		Initialize,
		LoadStageData,
		WaitStageData,
		LoadModelData,
		WaitModelData,
		Ready,
		WaitStart,
		SetupWave,
		StartWave,
		PlayingWave,
		ClearStage,
		GameOver,
		FailedStage,
		End,
	}

	/*****************************************************
	*　public変数
	*****************************************************/

	/** バトルマネージャ. */
	public BattleManager battleManager = null;

	/*****************************************************
	*　private変数
	*****************************************************/

	/** データ. */
	private BattlePlayingData playingData = null;
	private BattleStageData stageData = null;

	/** 状態管理. */
	private State state;

	/** 自動進行ゲージ. */
	private float autoLoadingPercent;

	/*****************************************************
	*　クラス定義
	*****************************************************/
	/** ローディング時自動進行最大値. */
	private static float LOADING_PERCENT_AUTO = 20.0f;
	/** ローディング時全体ローディングの最大値. */
	private static float LOADING_PERCENT_LOADING_ALL = 100.0f;

	/*****************************************************
	* 関数定義
	*****************************************************/

	/// <summary>
	/// Start this instance.
	/// </summary>
	new public void Start(){
		// Registers this scene for socket callbacks before the first Update runs the ConnectSocket
		// state.
		BattleSocketManager.socketBattle.addObserver( this );
	}

	/// <summary>
	/// ゲーム用データのロード.
	/// </summary>
	private void LoadModelData() {

	}

	/// <summary>
	/// クリアしたので次のシーンへ.
	/// </summary>
	private void ToClearResuleScene()
	{
		//連続クエスト用データを削除
		DeleteContinueData ();
		// Continue data is deleted first. Quest type 1 and the play data are then pushed for the
		// result scene.
		Dictionary<string, object> param = new Dictionary<string, object> ();
		param ["questType"] = 1;
		GameManager.PushSceneParams ( param );
		GameManager.PushSceneParam ( "battlePlayingData", playingData );
		GameManager.ChangeScene ( GameManager.Scene.SoloBattleResult, GameManager.Fade.None );
		
		// Setting ClearStage lets the next Update close the socket and detach this observer.
		this.state = State.ClearStage;
	}

	
	/// <summary>
	/// ゲームオーバーしたので次のシーンへ.
	/// </summary>
	private void ToFailedResuleScene()
	{
	}
	
	
	/// <summary>
	/// スキップして最初に戻る.
	/// </summary>
	private void ToBattleSelectScene()
	{
		DeleteContinueData ();
		// The socket is closed and this observer removed before leaving, and End stops UpdateState
		// from doing further work.
		BattleSocketManager.socketBattle.SocketClose ();
		BattleSocketManager.socketBattle.delObserver ( this );
		GameManager.ChangeScene ( GameManager.Scene.BattleSelect, GameManager.Fade.None );
		state = State.End;
	}

	/// <summary>
	/// 更新.
	/// </summary>
	private void Update(){
		UpdateState ();
	}

	private void UpdateState()
	{
		switch ( this.state ) {
		case State.ConnectSocket:
		
			//WebSocketに未接続.
			if ( !BattleSocketManager.socketBattle.IsConnected() ) {
		
				//接続.
				string url = SocketIOSettings.GetBattleUrl();
				// The solo battle type is set before connecting so OnConnect's login message
				// carries it.
				BattleSocketManager.GetInstance().CurrentBattleType( BATTLE_TYPE_SOLO );
		
				BattleSocketManager.socketBattle.SocketConnect ( url );
			}
			state = State.WaitConnectSocket;
			break;
			
		case State.WaitConnectSocket:
			
			// Nothing.
			break;
			
			
		case State.StartLoading:

			//ロード画面
			ShowLoading();

			//状態遷移
			state = State.WaitFade;
			break;

		case State.WaitFade:

			//フェード終了で次へ.
			if ( !GameManager.IsPlayingFade() ) {
				state = State.Initialize;
			}

			break;

		case State.Initialize:

			//バトルマネージャ
			if ( battleManager == null ) {
				//バトルマネージャ.
				this.battleManager = BattleManager.Create( this.gameObject );
			}

			//初期化
			this.battleManager.Initialize( BattlePlayingData.Mode.Solo, questId, questStageId, false );
	
			//状態遷移
			state = State.LoadStageData;

			Dictionary<string,string> postParam = new Dictionary<string, string>();
			postParam.Add("sessionId", Account.Controller.SessionID );
			postParam.Add("questId", questId.ToString() );
			postParam.Add("questStageId", questStageId.ToString() );

			// The request is emitted after the state becomes LoadStageData, so LoadBattle's state
			// check accepts the reply.
			BattleSocketManager.socketBattle.Emit ( "startSoloBattle", postParam );
			break;


		case State.LoadStageData:
			// Nothing.
			break;

		case State.WaitStageData:

			//いずれかのデータが無ければ.
			if ( !playingData.IsDone || !stageData.IsDone) {
				break;
			}

			//バトルマネージャーにステージデータを参照させる.
			this.battleManager.LoadModelData( playingData, stageData );

			//状態遷移
			this.state = State.WaitModelData;
			break;

		case State.WaitModelData:

			//ゲームデータを読み込み終わるのを待つ.
			if ( this.battleManager.IsDoneModelData ) {
				this.CloseLoading();
				GameManager.PlayFadeNow ( GameManager.Fade.BlackOut );

				this.state = State.Ready;

			}
			else {

				//残りローディング量に対して現在のゲージの割合計算.
				this.autoLoadingPercent++;
				this.autoLoadingPercent = Mathf.Min( this.autoLoadingPercent, LOADING_PERCENT_AUTO );

				// The auto part rises by 1 per frame up to 20, and the manager's percent fills the
				// rest. With auto at 20 and the manager at 50, the gauge shows 20 + 80 / 100 × 50
				// = 60; at manager 100 it reaches 100.
				float percent = this.autoLoadingPercent + (LOADING_PERCENT_LOADING_ALL - this.autoLoadingPercent) / 100.0f * this.battleManager.GetLoadingPercent();
				this.ToLoadingPercent( percent, 1.0f );
			}

			break;
			
		case State.Ready:
		
			// Ready is entered before the first wave and again after each wave that is not the
			// last, so the server is told each time.
			Dictionary<string,string> readyParam = new Dictionary<string, string>();
			readyParam.Add("sessionId", Account.Controller.SessionID );
			
			BattleSocketManager.socketBattle.Emit ( "preparationedBattle", readyParam );

			state = State.WaitStart;
			break;
			
		case State.WaitStart:
			
			//共通で待つので何もすることはない
			break;
			
			
		case State.SetupWave:

			//セットアップとスキル取得
			this.battleManager.SetupWave();

			this.state = State.StartWave;
			break;

		case State.StartWave:
			
			//ウェーブ状態になります
			this.battleManager.PlayWave();
			
			this.state = State.PlayingWave;
			break;
			
		case State.PlayingWave:
			
			//ウエーブが終わるのを待つ.
			if (this.battleManager.IsEndWave()) {
				
				// With 3 waves, index 1 gives 2 < 3 and moves to the next wave; index 2 gives 3,
				// which is not less, so the state ends and waits for "toClearResult".
				int nextWave = playingData.GetWaveIndex() + 1;
				
				//最終ウェーブでなければ.
				if (nextWave < this.stageData.WaveDataTable.Count) {
					
					//次のウェーブへ.
					this.playingData.ToNextWave();
					
					//状態遷移
					this.state = State.Ready;
				} else {
					
					//状態遷移（『toClearResult』の受信を待つ）
					this.state = State.End;
				}
			}

			break;
			
		case State.ClearStage:
			BattleSocketManager.socketBattle.SocketClose ();
			BattleSocketManager.socketBattle.delObserver ( this );
			
			// メモ：クリアリザルトへの遷移はここではなく、ライフがタイムアウトするのを検知した時に発行される『toClearResult』というsocket通信で行います
			break;
			
		case State.GameOver:
		
			// Game over waits for the current wave to end before returning to battle select.
			if ( this.battleManager.IsEndWave()) {
				//連続クエスト用データを削除
				ToBattleSelectScene();
			}
			break;
			
		case State.FailedStage:
			break;
		}
	}
	/// <summary>
	/// Raises the connect event.
	/// </summary>
	public void OnConnect(){

		// The login carries the session, the home group id and the battle type set before
		// connecting.
		Dictionary<string,string> postParam = new Dictionary<string, string>();
		postParam.Add("sessionId", Account.Controller.SessionID );
		postParam.Add("groupId", HomeSocketManager.GetHomeGroupId().ToString() );
		postParam.Add("battleType", BattleSocketManager.GetInstance().GetBattleType().ToString() );
		
		BattleSocketManager.socketBattle.Emit ( "login", postParam );
	}

	/// <summary>
	/// Raises the disconnect event.
	/// </summary>
	public void OnDisconnect(){
	}

	/// <summary>
	/// Raises the receive event.
	/// </summary>
	/// <param name="jsonValue">Json value.</param>
	public void OnRecieve(string jsonValue){

		IDictionary jsonData = MiniJSON.Json.Deserialize(jsonValue) as IDictionary;
		// Messages without a "type" are ignored, as are any arriving once the current scene is not
		// a SceneSoloBattle.
		if (!jsonData.Contains("type") ) {
			return;
		}
		if (!(GameManager.GetCurrentScene () is SceneSoloBattle)) {
			return;
		}

		string eventName = jsonData["type"] as string;

		if ( eventName.Equals ( "connectedBattle" ) ){

			//接続完了
			state = State.StartLoading;
		}

		//ロード
		else if( eventName.Equals ( "loadBattle") ){
			LoadBattle(jsonData);
		}

		//開始
		else if( eventName.Equals ( "startBattle") ){

			//バトルの開始処理
			state = State.SetupWave;
		}

		//クリアリアサルト（リザルトに移る）
		else if( eventName.Equals ( "toClearResult") ){

			ToClearResuleScene();
		}

		//リタイア（途中でゲームを辞退する）
		else if( eventName.Equals ( "retire" ) ){

			ToBattleSelectScene();
		}

		//ゲームオーバー時に戻るボタンを押す
		else if ( eventName.Equals ( "gameOver" ) ) {
			state = State.GameOver;
		}
	}

	/// <summary>
	/// エラー受信時はリザルトへ.
	/// </summary>
	public override void OnReceiveError(IDictionary jsonData){
		// Any error dictionary sends the player to the clear result path, just as "toClearResult"
		// does.
		ToClearResuleScene();
	}

	/// <summary>
	/// Raises the error event.
	/// </summary>
	public void OnError(string jsonValue){
	}


	/// <summary>
	/// Battleをロード
	/// </summary>
	/// <param name="jsonData">Battle json.</param>
	private void LoadBattle(IDictionary jsonData)
	{
		// "loadBattle" is only taken in LoadStageData, so a repeated message after the state has
		// moved on is ignored.
		if ( state != State.LoadStageData ) {
			return;
		}

		if(!jsonData.Contains("battle") ){
			return;
		}

		// バトルデータ取得
		IDictionary battle = jsonData["battle"] as IDictionary;
		
		//プレイデータ
		this.playingData = new BattlePlayingData();
		// A battle_group_id that is not a string becomes null here.
		this.playingData.BattleGroupId = battle["battle_group_id"] as string;

		//クエストデータ
		if ( !battle.Contains ( "stage_data" ) ) return;
		IDictionary stageJson = battle["stage_data"] as IDictionary;

		this.stageData = new BattleStageData ();
		this.stageData.Parse ( stageJson );

		// Entries default to wave 0 and background 1, and negative waves are skipped; {"wave": 2}
		// adds background 1 for wave 2.
		IList jsonBgList = JsonAccessor.TryGetValueJ<IList>( stageJson, "background_ids", null );
		if ( jsonBgList != null ) {
			for ( int i=0, count=jsonBgList.Count; i<count; ++i ) {
				IDictionary bgJson = jsonBgList[ i ] as IDictionary;
				if ( bgJson != null ) {
					int waveIndex = JsonAccessor.TryGetValueJ( bgJson, "wave", 0 );
					int bgId = JsonAccessor.TryGetValueJ( bgJson, "background_id", 1 );

					if ( waveIndex >= 0 ) {
						this.stageData.AddBackgroundId( waveIndex, bgId );
					}
				}
			}
		}

		IDictionary jsonUsers = stageJson[ "users" ] as IDictionary;
		IDictionary jsonCharacterList = jsonData[ "characterList" ] as IDictionary;

		if ( jsonUsers != null ) {
			foreach ( string userIndex in jsonUsers.Keys ) {
				IDictionary jsonUser = jsonUsers[ userIndex ] as IDictionary;
				if ( jsonUser == null ) {
					continue;
				}

				// A user without "user_id" is looked up as "0"; users missing from characterList
				// are skipped.
				string userId = JsonAccessor.TryGetValueJ( jsonUser, "user_id", "0" );

				if ( !jsonCharacterList.Contains( userId ) ) {
					continue;
				}

				this.playingData.AddStartBattlePlayer2( jsonUser, jsonCharacterList[ userId ] as IDictionary );
			}

			// Players are finalised once after the loop, and only when a users object was present.
			this.playingData.FinishStartBattlePlayer();
		}

		//現在のウェーブ数.
		int currentWave = JsonAccessor.TryGetValueJ ( jsonData, "currentWave", 0 );
		// The wave index defaults to 0 when "currentWave" is absent.
		this.playingData.SetWaveIndex ( currentWave );

		this.state = State.WaitStageData;
	}

	/// <summary>
	/// 2016/04/06 検査補助追加
	/// </summary>
	/// <returns><c>true</c>, if equals was objed, <c>false</c> otherwise.</returns>
	public override bool Equals(object o){
		// Any SceneSoloBattle compares equal to any other, whatever its state; any other object,
		// including null, does not.
		if (o is SceneSoloBattle) {
			return true;
		}

		return false;
	}

}
