/*
 * Runs a multiplayer battle scene as a state machine that advances one step per frame, with Update
 * calling UpdateState, which moves `state` through loading, socket connection, stage and model
 * loading, wave setup, play and results. Battle-socket messages arrive through OnRecieve and the
 * other observer callbacks, which write `state` directly. For example, connectedBattle moves to
 * LoadStageData, loadBattle fills playingData and stageData and moves to WaitLoadingStageData, and
 * startBattle or currentBattle release WaitStart. Emulator mode skips the socket, builds dummy
 * data and goes from SetupWave straight to StartWave. Leaving goes through ToClearResuleScene,
 * ToBattleSelectScene or ToDebugMenu, which change scene and set a terminal state.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Torteza;
using Torteza.Net;
using MiniJSON;
using Torteza.SocketIO;
using Belredor.Gui;
using Belredor.Battle;
using Belredor.Data;
using Web;
using Account;
using Belredor.Socket;

/// <summary>
/// Outside emulator mode, StartScene registers the scene as an observer on the battle socket, so
/// its OnConnect, OnDisconnect, OnRecieve and OnError callbacks are called by the socket.
/// </summary>
public class SceneMultiBattle : BattleBaseScene,IReceiveMessageObserver
{	
	/// <summary>
	/// Member order matters because newCommer handling tests `state &gt; State.SetupWave`. Ready,
	/// WaitNextWave and WaitStart are declared before SetupWave and so count as not past it, so
	/// inserting members changes that test.
	/// </summary>
	public enum State
	{
		/// <summary>
		/// ConnectSocket is declared first, but the machine starts at StartLoading and reaches
		/// ConnectSocket from Initialize.
		/// </summary>
		ConnectSocket,
		WaitConnectSocket,

		StartLoading,
		WaitFade,

		Initialize,
		WaitMatchingRoom,
		StartMatchingPlay,
		WaitMatchingPlay,
		RequestStageData,
		WaitReceiveStageData,
		RequestUserData,
		WaitReceiveUserData,
		LoadStageData,
		WaitLoadingStageData,
		LoadModelData,
		WaitModelData,
		Ready,
		WaitNextWave,
		WaitStart,
		SetupWave,
		StartWave,
		PlayingWave,
		WaitClearResult,

		ClearStage,
		GameOver,
		FailedStage,
		End,
	}
	#region Const Parameters.
	/// <summary>
	/// Seconds counted down in UpdateWaitNextWave. Only ToWaitNextWave sets it. The SetupWave case
	/// enters WaitNextWave without setting it, and with the field at its default 0 the first
	/// countdown step already drops below zero.
	/// </summary>
	private const float DELAY_NEXT_WAVE = 5.0f;
	
	/// <summary>
	/// Progress-bar milestones, as percentages, passed to ToLoadingPercent or SetLoadingPercent as
	/// loading advances.
	/// </summary>
	private static float LOADING_PERCENT_CREATE_ROOM = 2.5f;
	private static float LOADING_PERCENT_MATCHING_PLAY = 5f;
	
	private static float LOADING_PERCENT_WATI_MATCHING = 50f;
	private static float LOADING_PERCENT_USER_DATA = 50f;
	private static float LOADING_PERCENT_STAGE_DATA = 60f;
	private static float LOADING_PERCENT_LOADING_DATA_START = 70f;
	/// <summary>
	/// Cap on autoLoadingPercent's per-frame rise in WaitModelData.
	/// </summary>
	private static float LOADING_PERCENT_LOADING_DATA_AUTO = 85f;
	/// <summary>
	/// Top of the model-loading blend: at manager progress 100 the shown value reaches 99, so the
	/// bar stays short of 100 until IsDoneModelData.
	/// </summary>
	private static float LOADING_PERCENT_LOADING_ALL = 99f;

	/// <summary>
	/// Scene-parameter key read in StartScene. A non-empty code makes connectedBattle send it with
	/// battleGroupId, and makes RequestCreateMatchingRoom use the search API instead of create.
	/// </summary>
	public const string PARAM_MULTI_USER_CODE = "multi_user_code";
	#endregion

	#region Inspecter Fields.
	[SerializeField] private BattleManager battleManager;
	/// <summary>
	/// Written both by UpdateState and by the socket callbacks. StartScene resets it to
	/// StartLoading.
	/// </summary>
	[SerializeField] private State state = State.StartLoading;
	[SerializeField] private MultiMatchingViewController matchingViewCtrl;
	#endregion

	#region Private Fields.
	/// <summary>
	/// Null until LoadBattle builds it from the loadBattle message, or until dummy data is built in
	/// emulator mode. Its wave index decides which wave SetupWave prepares.
	/// </summary>
	private BattlePlayingData playingData;
	private BattleStageData stageData;
	private ApiConnect connectApi;
	/// <summary>
	/// Starts at 70, rises by 0.02 per frame while models load, and is capped at 85.
	/// </summary>
	private float autoLoadingPercent = LOADING_PERCENT_LOADING_DATA_START;
	/// <summary>
	/// Player-dictionary key of the next user fetch. It advances by one per finished response or
	/// per key absent from the dictionary.
	/// </summary>
	private int loadingPlayerIndex;
	private float waitNextWaveTime;

	/// <summary>
	/// Set by loadBattle on a comeback at the current wave, or by currentBattle when joining
	/// mid-wave. It is sent once with preparationedBattle in Ready and then cleared.
	/// </summary>
	private bool isDirectStart;
	#endregion

	/// <summary>
	/// Emptied after it is sent with a battleGroupId or passed to
	/// HomeSocketManager.StartSearchMatcingBattle. OnReceiveMatchingRequest and connectedBattle can
	/// set it again from the local player's user code.
	/// </summary>
	private string multiUserCode = string.Empty;

	/// <summary>
	/// The socket's observers are cleared before this one is added. In emulator mode nothing is
	/// registered, so no socket callbacks drive the scene.
	/// </summary>
	public override void StartScene()
	{
		base.StartScene();

		multiUserCode = GetParamString(PARAM_MULTI_USER_CODE, string.Empty);
		state = State.StartLoading;
		
		this.playingData = null;
		this.stageData = null;
		this.isDirectStart = false;
		if (!this.isEmulatorMode)
		{
			Belredor.Socket.BattleSocketManager.socketBattle.clearObserver();
			Belredor.Socket.BattleSocketManager.socketBattle.addObserver(this);
		}
	}

	/// <summary>
	/// Pausing closes the socket and ends the state machine. Resuming only opens error dialog 3000,
	/// so the battle does not continue.
	/// </summary>
	private void OnApplicationPause( bool pauseStatus )
	{
		if (pauseStatus)
		{
			Belredor.Socket.BattleSocketManager.socketBattle.SocketClose();
			Belredor.Socket.BattleSocketManager.socketBattle.clearObserver();
			this.state = State.End;
		}
		else
		{
			OmErrorDialogManager.Open(3000, null);
		}
	}

	private void OnDestroy()
	{
	}

	private void LoadModelData()
	{
      }

	/// <summary>
	/// Called on toClearResult. It pushes the quest type, the most synchronized member's PlayerData
	/// when there is one, and the whole playingData to MultiBattleResult. ClearStage then only
	/// detaches the observer each frame.
	/// </summary>
	void ToClearResuleScene()
	{
		DeleteContinueData();

		Dictionary<string, object> paramDict = new Dictionary<string, object>();
		paramDict.Add("questType", (System.Int32)BattleResultData.QUEST_TYPE_MUITI);
		// A negative index skips the entry, so the result scene receives no synchroTaregetData
		// key.
		int memberIndex = this.playingData.GetMyselfData().GetMemberIndexInMostSynchronized();
		if (memberIndex >= 0)
		{
			PlayerData synchroData = this.playingData.GetPlayerData()[memberIndex];
			paramDict.Add("synchroTaregetData", synchroData);
		}
		GameManager.PushSceneParams(paramDict);
		 
		GameManager.PushSceneParam("battlePlayingData", this.playingData);
		GameManager.ChangeScene(GameManager.Scene.MultiBattleResult, GameManager.Fade.None);
		this.state = State.ClearStage;
	}

	void ToDebugMenu()
	{
		GameManager.ChangeScene(GameManager.Scene.DebugMenu, GameManager.Fade.None);
		this.state = State.End;
	}

	void ToFailedResuleScene()
	{
	}

	/// <summary>
	/// Shared exit for retire messages, the battle manager's exit flag and game over. The socket is
	/// closed and this observer detached before the scene changes.
	/// </summary>
	void ToBattleSelectScene()
	{
		DeleteContinueData();

		Belredor.Socket.BattleSocketManager.socketBattle.SocketClose();
		Belredor.Socket.BattleSocketManager.socketBattle.delObserver(this);

		GameManager.ChangeScene(GameManager.Scene.BattleSelect, GameManager.Fade.None); 
		this.state = State.End;
	}

	void Update()
	{
		this.UpdateState();
	}

	/// <summary>
	/// Waiting states such as WaitConnectSocket, WaitMatchingRoom, WaitReceiveStageData, WaitStart
	/// and WaitClearResult do nothing here; a socket callback must write `state` to leave them.
	/// </summary>
	void UpdateState()
	{
		switch (this.state)
		{
			case State.StartLoading:
				ShowLoading();
				this.SetStatusMessage(OmLoadingLong.Status.Matching);
				this.state = State.WaitFade;
				break;

			case State.WaitFade:
				// Waits until the fade started by ShowLoading has finished and Controller.IsLogon
				// reports a logon.
				if (!GameManager.IsPlayingFade() && Controller.IsLogon())
				{
					this.state = State.Initialize;
				}
				break;

			case State.Initialize:
				if (this.battleManager == null)
				{
					this.battleManager = BattleManager.Create(this.gameObject);
				}
				// Emulator mode goes straight to dummy stage data; otherwise the socket must
				// connect first.
				this.battleManager.Initialize(BattlePlayingData.Mode.Multi, this.questId, this.questStageId, this.isEmulatorMode);
				if( isEmulatorMode ) {
					this.state = State.LoadStageData;
				} else {
					this.state = State.ConnectSocket;
				}
				break;
				
			case State.ConnectSocket:
				
				// An open connection is closed so SocketConnect starts fresh. OnConnect then emits
				// login, and connectedBattle later moves the machine on.
				if(BattleSocketManager.socketBattle.IsConnected()) {
					BattleSocketManager.socketBattle.SocketClose();
				}
				
				// Battle server.
				string url = SocketIOSettings.GetBattleUrl();

				BattleSocketManager.GetInstance().CurrentBattleType(BATTLE_TYPE_MULTI);
				// Socket connect.
				BattleSocketManager.socketBattle.SocketConnect(url);
				
				this.state = State.WaitConnectSocket;
				
				break;
				
			case State.WaitConnectSocket:
				break;
			case State.WaitMatchingRoom:
				break;

			case State.StartMatchingPlay:
				this.SetStatusMessage(OmLoadingLong.Status.Matching);
				ToLoadingPercent(LOADING_PERCENT_MATCHING_PLAY, 1f);
				break;

			case State.WaitReceiveStageData:
				break;

			// Without playingData, user fetching is skipped. Otherwise each RequestUserData call
			// either starts one request, moving to WaitReceiveUserData, or steps past a key absent
			// from the player dictionary.
			case State.RequestUserData:
				if (this.playingData != null)
				{
					RequestUserData();
				}
				else
				{
					ToLoadingPercent(LOADING_PERCENT_USER_DATA, 1f);
					this.state = State.LoadStageData;
				}
				break;

			case State.WaitReceiveUserData:
				if (WaitRequestUserData())
				{
					ToLoadingPercent(LOADING_PERCENT_USER_DATA, 1f);
					this.state = State.LoadStageData;
				}
				break;

			// Outside emulator mode this case only waits; LoadBattle, run on the loadBattle
			// message, fills the data and moves on. In emulator mode dummy data is built, and an
			// existing stageData is reloaded with Load instead.
			case State.LoadStageData:
				if (isEmulatorMode)
				{
					if (this.playingData == null)
					{
						this.playingData = new BattlePlayingData();
						this.playingData.LoadDummyMulti(debugWeaponMotionType, debugManageId);
					}
					if (this.stageData == null)
					{
						this.stageData = new BattleStageData();
						this.stageData.LoadDummyMulti();
					}
					else
					{
						this.stageData.Load();
					}
					this.state = State.WaitLoadingStageData;
					this.ToLoadingPercent(LOADING_PERCENT_STAGE_DATA, 1f);
				}
				break;

			case State.WaitLoadingStageData:
				// Both loaders must report IsDone before model loading starts.
				if (this.playingData.IsDone && this.stageData.IsDone)
				{
					this.SetStatusMessage(OmLoadingLong.Status.Downloading);
					this.battleManager.LoadModelData(this.playingData, this.stageData );
					this.state = State.WaitModelData;
				}
				break;

			case State.WaitModelData:
				if (this.battleManager.IsDoneModelData)
				{
					this.ToLoadingPercent(100f, 1f);
					this.state = State.SetupWave;
				}
				else if (this.battleManager.IsErrorModelData)
				{
					OmErrorDialogManager.Open(404, null);
					this.state = State.End;
				}
				else
				{
					// Adds 0.02 per frame, up to LOADING_PERCENT_LOADING_DATA_AUTO.
					this.autoLoadingPercent += 0.02f ;
					this.autoLoadingPercent = Mathf.Min(this.autoLoadingPercent, LOADING_PERCENT_LOADING_DATA_AUTO);

					// The remaining span up to 99 is scaled by the manager's progress. With
					// autoLoadingPercent at 80 and progress at 50, this gives 80 + 19 / 100 * 50 =
					// 89.5.
					float loadingPercent = this.autoLoadingPercent + (LOADING_PERCENT_LOADING_ALL - this.autoLoadingPercent) / 100f * this.battleManager.GetLoadingPercent();
					loadingPercent = Mathf.Min(loadingPercent, 99f);
					this.ToLoadingPercent(loadingPercent, 1f);
				}
				break;

			// Online, waiting players are loaded and the path runs through WaitNextWave and Ready,
			// so the server can signal the start. Emulator mode starts the wave at once.
			case State.SetupWave:
				this.battleManager.SetupWave();
				if (this.isEmulatorMode)
				{
					this.state = State.StartWave;
				}
				else
				{
					this.battleManager.LoadWaitingPlayer();
					this.state = State.WaitNextWave;
				}
				break;

			case State.WaitNextWave:
				this.UpdateWaitNextWave();
				break;

			// Tells the server this client is prepared. While in WaitStart, the server answers
			// with startBattle or currentBattle.
			case State.Ready:
				this.SetStatusMessage(OmLoadingLong.Status.WaitBattle);
				Dictionary<string, string> paramDic = new Dictionary<string, string>();
				
				paramDic.Add("sessionId", Controller.SessionID);
				paramDic.Add("isDirectStart", this.isDirectStart ? "1" : "0");
				BattleSocketManager.socketBattle.Emit("preparationedBattle", paramDic);
				this.isDirectStart = false;
				this.state = State.WaitStart;
				break;
				
			case State.WaitStart:
			case State.WaitClearResult:
				break;

			case State.StartWave:
				this.CloseLoading();
				SetLoadingPercent(100f);

				this.battleManager.PlayWave();
				this.state = State.PlayingWave;
				break;

			case State.PlayingWave:
				// The exit flag is checked before end of wave, so an exit wins when both hold.
				if (this.battleManager.IsExit())
				{
					ToBattleSelectScene();
				}
				else if (this.battleManager.IsEndWave())
				{
					// Moves to the next wave while any remain in the stage's wave table; after the
					// last wave it waits, listening, for the server's clear result, or in emulator
					// mode returns to the debug menu.
					int nextWave = this.playingData.GetWaveIndex() + 1;
					if (nextWave < this.stageData.WaveDataTable.Count)
					{
						this.playingData.ToNextWave();
						this.state = State.SetupWave;
					}
					else
					{
						if (this.isEmulatorMode)
						{
							ToDebugMenu();
						}
						else
						{
							this.state = State.WaitClearResult;
						}
					}
				}
				break;

			// The scene change was already requested in ToClearResuleScene; this case detaches the
			// observer on every frame until the scene goes.
			case State.ClearStage:
				if (!this.isEmulatorMode)
				{
					BattleSocketManager.socketBattle.delObserver(this);
				}
				break;

			case State.GameOver:
				// Waits for the battle manager to report the wave ended before leaving for battle
				// select.
				if (this.battleManager.IsEndWave())
				{
					ToBattleSelectScene();
				}
				break;

			// FailedStage, End and states with no case of their own, such as WaitMatchingPlay and
			// RequestStageData, close the socket and detach the observer on every frame outside
			// emulator mode.
			case State.FailedStage:
			default:
				if (!this.isEmulatorMode)
				{
					Belredor.Socket.BattleSocketManager.socketBattle.SocketClose();
					Belredor.Socket.BattleSocketManager.socketBattle.delObserver(this);
				}
				break;
		}
	}

	/// <summary>
	/// The presence of multiUserCode chooses between create and search. WaitMatchingRoom polls the
	/// result.
	/// </summary>
	void RequestCreateMatchingRoom()
	{
		this.connectApi = new ApiConnect();
		if (string.IsNullOrEmpty(this.multiUserCode))
		{
			this.connectApi.Init(ApiUrl.API_ID.BATTLE_SCENE_MULTI_QUEST_CREATE);
			this.connectApi.AddPostParam(PARAM_QUEST_ID, this.questId);
			this.connectApi.AddPostParam(PARAM_QUEST_STAGE_ID, this.questStageId);
		}
		else
		{
			this.connectApi.Init(ApiUrl.API_ID.BATTLE_SCENE_MULTI_SEARCH_START);
			this.connectApi.AddPostParam("user_code", this.multiUserCode);
		}
		this.connectApi.Start();
		this.state = State.WaitMatchingRoom;
	}

	/// <summary>
	/// Returns false while the request is in flight, and true on success or ERROR_CODE_CONTINUE.
	/// Any other error sets End and still returns false.
	/// </summary>
	bool WaitMatchingRoom()
	{
		if (this.connectApi.IsDone)
		{
			if (this.connectApi.State == ApiConnect.STATE_SUCCESS)
			{
				return true;
			}
			else
			{
				int errorCode = connectApi.ErrorCode;
				if (errorCode == ERROR_CODE_CONTINUE)
				{
					return true;
				}
				this.state = State.End;
			}
		}
		return false;
	}

	void RequestMatchingPlay()
	{
		this.connectApi = new ApiConnect();
		this.connectApi.Init(ApiUrl.API_ID.BATTLE_SCENE_MULTI_QUEST_START);
		this.connectApi.AddPostParam(PARAM_QUEST_ID, this.questId);
		this.connectApi.AddPostParam(PARAM_QUEST_STAGE_ID, this.questStageId);
		this.connectApi.Start();
		this.state = State.WaitMatchingPlay;
	}

	/// <summary>
	/// Same polling rule as WaitMatchingRoom, for the quest-start request.
	/// </summary>
	bool WaitMatchingPlay()
	{
		if (this.connectApi.IsDone)
		{
			if (this.connectApi.State == ApiConnect.STATE_SUCCESS)
			{
				return true;
			}
			else
			{
				int errorCode = connectApi.ErrorCode;
				if (errorCode == ERROR_CODE_CONTINUE)
				{
					return true;
				}
				this.state = State.End;
			}
		}
		return false;
	}

	void RequestStageData()
	{
		this.connectApi = new ApiConnect();
		this.connectApi.Init(ApiUrl.API_ID.BATTLE_SCENE_STAGE_INFO);
		this.connectApi.Start();
		this.state = State.WaitReceiveStageData;
	}

	/// <summary>
	/// Returns true once the request is done, even on failure or when the response has no battle
	/// key. In that case playingData stays as it was, and the RequestUserData case treats null as
	/// nothing to fetch.
	/// </summary>
	bool WaitRequestStageData()
	{
		if (this.connectApi.IsDone)
		{
			if (this.connectApi.State == ApiConnect.STATE_SUCCESS)
			{
				IDictionary json = Json.Deserialize(this.connectApi.ResponseJson) as IDictionary;
				if (json != null && json.Contains("battle"))
				{
					IDictionary battleDict = json["battle"] as IDictionary;
					this.playingData = new BattlePlayingData();
					this.playingData.BattleGroupId = battleDict["battle_group_id"] as string;

					IDictionary stageDataDict = battleDict["stage_data"] as IDictionary;
					this.stageData = new BattleStageData();
					this.stageData.Parse(stageDataDict);

					IDictionary backgroundDict = JsonAccessor.TryGetValueJ<IDictionary>(battleDict, "background_ids");
					if (backgroundDict != null)
					{
						foreach (string key in backgroundDict.Keys)
						{
							IDictionary data = backgroundDict[key] as IDictionary;
							if (data != null)
							{
								// A wave of 0, or a missing wave, is skipped, and a missing
								// background_id defaults to 1.
								int wave = JsonAccessor.TryGetValueJ(data, "wave", 0);
								int backgroundId = JsonAccessor.TryGetValueJ(data, "background_id", 1);
								if (wave > 0)
								{
									this.stageData.AddBackgroundId(wave, backgroundId);
								}
							}
						}
					}

					// The player list is read from stage_data, not from the battle object.
					IDictionary starterListDict = stageDataDict["users"] as IDictionary;
					if (starterListDict != null)
					{
						foreach (string key in starterListDict.Keys)
						{
							IDictionary data = starterListDict[key] as IDictionary;
							if (data != null)
							{
								this.playingData.AddStartBattlePlayer(data);
							}
							this.playingData.FinishStartBattlePlayer();
						}
					}
				}
			}
			return true;
		}
		return false;
	}

	/// <summary>
	/// Treats player keys as 0 to Count-1. A missing key only increments the index, and the state
	/// case calls again next frame.
	/// </summary>
	void RequestUserData()
	{
		Dictionary<int, PlayerData> playerDataDict = this.playingData.GetPlayerData();
		if (this.loadingPlayerIndex < playerDataDict.Count)
		{
			if (playerDataDict.ContainsKey(this.loadingPlayerIndex))
			{
				PlayerData playerData = playerDataDict[this.loadingPlayerIndex];
				
				this.connectApi = new ApiConnect();
				this.connectApi.Init(ApiUrl.API_ID.BATTLE_SCENE_USER_INFO);
				this.connectApi.AddPostParam("battle_group_id", this.playingData.BattleGroupId);
				this.connectApi.AddPostParam("user_type", playerData.UserType);
				this.connectApi.AddPostParam("user_id", playerData.UserId);
				this.connectApi.Start();

				this.state = State.WaitReceiveUserData;
			}
			else
			{
				this.loadingPlayerIndex++;
			}
		}
		else
		{
			this.connectApi = null;
		}
	}

	/// <summary>
	/// A null connectApi means nothing is pending. On success, the response's player replaces the
	/// entry at its PositionNumber and the next request is chained at once. With keys 0 to 2, the
	/// index goes 1, 2, 3, and the third response returns true.
	/// </summary>
	bool WaitRequestUserData()
	{
		if (this.connectApi == null)
		{
			return true;
		}
		if (this.connectApi.IsDone)
		{
			if (this.connectApi.State == ApiConnect.STATE_SUCCESS)
			{
				IDictionary json = Json.Deserialize(this.connectApi.ResponseJson) as IDictionary;
				if (json != null && json.Contains("user"))
				{
					IDictionary userDict = json["user"] as IDictionary;
					PlayerData playerData = new PlayerData();
					playerData.Parse(userDict);
					this.playingData.ReplacePlayerData(playerData.PositionNumber, playerData,false);
				}

				Dictionary<int, PlayerData> playerDataDict = this.playingData.GetPlayerData();
				this.loadingPlayerIndex++;
				if (this.loadingPlayerIndex < playerDataDict.Count)
				{
					RequestUserData();
				}
				else
				{
					return true;
				}
			}
			else
			{
				int errorCode = connectApi.ErrorCode;
				if (errorCode == ERROR_CODE_CONTINUE)
				{
					// ERROR_CODE_CONTINUE ends user loading early and counts as finished.
					return true;
				}
				this.state = State.End;
			}
		}
		return false;
	}

	/// <summary>
	/// The only place the five-second countdown is set.
	/// </summary>
	void ToWaitNextWave()
	{
		this.battleManager.LoadWaitingPlayer();
		this.waitNextWaveTime = DELAY_NEXT_WAVE;
		this.state = State.WaitNextWave;
	}

	/// <summary>
	/// Both the countdown dropping below zero and IsDoneLoadWaitPlayer are needed before
	/// ClearWaitBattlePlayer runs and the wave proceeds.
	/// </summary>
	void UpdateWaitNextWave()
	{
		this.waitNextWaveTime -= Time.deltaTime;
		if (this.waitNextWaveTime < 0f && this.battleManager.IsDoneLoadWaitPlayer())
		{
			this.playingData.ClearWaitBattlePlayer();
			if (isEmulatorMode)
			{
				this.state = State.SetupWave;
			}
			else
			{
				this.state = State.Ready;
			}
		}
	}

	/// <summary>
	/// The view is shown only when the manager reports waiting players loading and a view is
	/// assigned.
	/// </summary>
	void ShowMatchingInfo()
	{
		if (battleManager.isLoadWaitPlayer() && this.matchingViewCtrl != null)
		{
			this.matchingViewCtrl.gameObject.SetActive(true);
			StartCoroutine(UpdateMatchingInfo());
		}
	}

	/// <summary>
	/// The black-out fade starts at once, and the view is hidden 0.1 seconds later.
	/// </summary>
	void HiddenMatchingInfo()
	{
		GameManager.PlayFadeNow(GameManager.Fade.BlackOut);
		StartCoroutine(HiddenMatchingInfoDelay());
	}

	IEnumerator HiddenMatchingInfoDelay()
	{
		yield return new WaitForSeconds(0.1f);
		if (this.matchingViewCtrl != null)
		{
			this.matchingViewCtrl.gameObject.SetActive(false);
		}
		yield break;
	}

	/// <summary>
	/// Refreshes the view once per frame while `state` stays WaitNextWave, and ends on the first
	/// check in any other state.
	/// </summary>
	IEnumerator UpdateMatchingInfo()
	{
		// 初回の１フレーム表示を回避する
		yield return new WaitForSeconds(0.1f);
		
		while (true)
		{
			bool isBreak = false;
			switch (this.state)
			{
			case State.WaitNextWave:
				yield return null;
				if (this.playingData != null)
				{
					this.matchingViewCtrl.UpdateView(this.playingData.GetPlayerData());
				}
				break;

			default:
				isBreak = true;
				break;
			}
			
			if (isBreak)
			{
				break;
			}
		}
		yield break;
	}

	#region OnReceive.
	/// <summary>
	/// Stores the local user code so the next connectedBattle or loadBattle passes it on.
	/// </summary>
	public override void OnReceiveMatchingRequest(IDictionary jsonData)
	{
		multiUserCode = OmGlobalValues.GetInstance().GetMyselfPlayerData().UserCode;
	}

	/// <summary>
	/// The battleType sent here was set by the ConnectSocket case before connecting.
	/// </summary>
	public void OnConnect()
	{
		Dictionary<string, string> paramDic = new Dictionary<string, string>();
		
		paramDic.Add("sessionId", Controller.SessionID);
		paramDic.Add("groupId", HomeSocketManager.GetHomeGroupId().ToString());
		paramDic.Add("battleType", BattleSocketManager.GetInstance().GetBattleType().ToString());
		
		BattleSocketManager.socketBattle.Emit("login", paramDic);
	}
	
	/// <summary>
	/// A dropped connection ends the machine and opens error dialog 3000.
	/// </summary>
	public void OnDisconnect()
	{
		BattleSocketManager.socketBattle.SocketClose();
		BattleSocketManager.socketBattle.clearObserver();
		this.state = State.End;
		
		OmErrorDialogManager.Open(3000, null);
	}

	/// <summary>
	/// Dispatches on "type". Messages arriving while another scene is current are dropped. Several
	/// handlers check `state` first, so a message arriving in the wrong state is ignored rather
	/// than queued.
	/// </summary>
	public void OnRecieve(string jsonValue)
	{
		IDictionary json = Json.Deserialize(jsonValue) as IDictionary;
		
		if (!json.Contains("type"))
		{
			return;
		}
		
		if (!(GameManager.GetCurrentScene() is SceneMultiBattle))
		{
			return ;
		}
		
		string type = json["type"] as string;	
		
		// サーバとの接続後のデータ受信
		if(type.Equals("connectedBattle"))
		{
			this.ToLoadingPercent(LOADING_PERCENT_USER_DATA, 100f);
			Dictionary<string, string> paramDic = new Dictionary<string, string>();
			if (HomeSocketManager.IsInputedUserCode())
			{
				multiUserCode = OmGlobalValues.GetInstance().GetMyselfPlayerData().UserCode;
				paramDic.Add("userCode", multiUserCode);
				paramDic.Add("questId", "" + this.questId);
				paramDic.Add("questStageId", "" + this.questStageId);

			}
			else
			{
				// A pending code joins the group from notifyStartSearchMatchingBattle and is then
				// emptied, so it is sent once. Without one, the quest ids start matching.
				if (!string.IsNullOrEmpty(multiUserCode))
				{
					paramDic.Add("userCode", multiUserCode);
					paramDic.Add("battleGroupId", battleGroupId);
					multiUserCode = string.Empty;
				}
				else
				{
					paramDic.Add("questId", "" + this.questId);
					paramDic.Add("questStageId", "" + this.questStageId);
				}
			}
			
			BattleSocketManager.socketBattle.Emit("startMatching",  paramDic);
			
			// LoadStageData then waits until loadBattle arrives.
			this.state = State.LoadStageData;
		}
		else if(type.Equals("notifyStartSearchMatchingBattle"))
		{
			// battleGroupId is an inherited field, reused by the next connectedBattle.
			this.battleGroupId = JsonAccessor.TryGetValueJ(json, "battleGroupId", string.Empty);
			HomeSocketManager.StartSearchMatcingBattle(battleGroupId, multiUserCode, questId, questStageId);
			multiUserCode = string.Empty;
		}
		else if(type.Equals("endMatchingStatus"))
		{
			HomeSocketManager.SendEndMatchingStatus();
		}
		else if(type.Equals("loadBattle"))
		{
			LoadBattle(json);
			
			// After loading, a pending code is forwarded with the new group id and then emptied.
			if (!string.IsNullOrEmpty(multiUserCode))
			{
				HomeSocketManager.StartSearchMatcingBattle(this.playingData.BattleGroupId, multiUserCode, this.questId, this.questStageId);
				multiUserCode = string.Empty;
			}
		}
		else if(type.Equals("startBattle"))
		{	
			// Accepted only in WaitStart, after Ready has emitted preparationedBattle.
			if (this.state != State.WaitStart)
			{
				return;
			}
			this.state = State.StartWave;
		}
		else if(type.Equals("currentBattle"))
		{
			if (this.state != State.WaitStart)
			{
				return;
			}
			int currentWave = JsonAccessor.TryGetValueJ(json, "currentWave", 0);
			// A matching wave starts normally. Otherwise the wave advances and setup reruns with
			// isDirectStart. For example, local wave 2 and server wave 3 lead to ToNextWave,
			// SetupWave, WaitNextWave, and then Ready sending "1".
			if (currentWave == this.playingData.GetWaveIndex())
			{
				// 通常通りゲーム開始
				this.state = State.StartWave;
			}
			else
			{
				// 途中参加で武器と敵がすでにいる状態にしてゲーム開始
				this.battleManager.InvisibleWaveEnemy();
				this.isDirectStart = true;
				this.playingData.ToNextWave();
				this.state = State.SetupWave;
			}
		}
		else if(type.Equals("toClearResult"))
		{
			this.ToClearResuleScene();
		}
		else if(type.Equals("newCommer"))
		{
			// Only the first entry that has a character model is added, because the loop breaks
			// there.
			IDictionary userListDict = json["users"] as IDictionary;
			IDictionary characterModelListDict = json["characterList"] as IDictionary;
			if (userListDict != null)
			{
				foreach (string key in userListDict.Keys)
				{
					IDictionary userData = userListDict[key] as IDictionary;
					if (userData == null)
					{
						continue;
					}

					int positionNumber = JsonAccessor.TryGetValueJ(userData, "pos", -1);
					string userId = JsonAccessor.TryGetValueJ(userData, "user_id", "0");
					if (!characterModelListDict.Contains(userId))
					{
						continue;
					}
					IDictionary characterModelData = characterModelListDict[userId] as IDictionary;
					bool isNewCommer = this.playingData.AddWaitBattlePlayer(characterModelData, positionNumber, false);
					int startWave = JsonAccessor.TryGetValueJ(json, "startWave", -1);
					if (startWave == this.playingData.GetWaveIndex())
					{
						// Relies on enum order. Before setup, the LoadWaitingPlayer call in
						// SetupWave covers these players.
						if (this.state > State.SetupWave)
						{
							this.battleManager.LoadWaitingPlayer();
						}
					}
					break;
				}
			}
		}
		else if(type.Equals("retire"))
		{
			this.ToBattleSelectScene();
		}
		else if(type.Equals("gameOver"))
		{
			this.state = State.GameOver;
		}
		else if(type.Equals("error"))
		{	
			OnReceiveError(json);
		}
	}
	
	/// <summary>
	/// Closes the socket and detaches before the dialog opens. play_mode is added to the received
	/// dictionary itself, so the dialog sees the mode.
	/// </summary>
	public override void OnReceiveError (IDictionary jsonData)
	{
		GameManager.CloseIndicator();
		DeleteContinueData();
		Belredor.Socket.BattleSocketManager.socketBattle.SocketClose();
		Belredor.Socket.BattleSocketManager.socketBattle.delObserver(this);
		int errorCode = JsonAccessor.TryGetValueJ(jsonData, "error_code", 0);
		jsonData.Add("play_mode", (System.Int32)BattlePlayingData.Mode.Multi);
		OmErrorDialogManager.Open(errorCode, jsonData);
		GameManager.CloseIndicator();
	}
	
	/// <summary>
	/// Only ends the machine; the End case then closes the socket and detaches on each frame.
	/// </summary>
	public void OnError(string jsonValue)
	{
		this.state = State.End;		
	}
	
	/// <summary>
	/// Acts only in LoadStageData. A missing battle or stage_data returns without changing state,
	/// though playingData may already be replaced.
	/// </summary>
	void LoadBattle(IDictionary dic)
	{
		if (this.state != State.LoadStageData)
		{
			return;
		}

		if (!dic.Contains("battle"))
		{
			return;
		}
		IDictionary battleData = dic["battle"] as IDictionary;

		this.playingData = new BattlePlayingData() ;
		this.playingData.BattleGroupId = battleData["battle_group_id"] as string;

		if (!battleData.Contains("stage_data"))
		{
			return;
		}
		IDictionary stageDataDict = battleData["stage_data"] as IDictionary;
		this.stageData = new BattleStageData();
		this.stageData.Parse(stageDataDict);

		IList backgroundList = JsonAccessor.TryGetValueJ<IList>(stageDataDict, "background_ids");
		if (backgroundList != null)
		{
			for (int i = 0; i < backgroundList.Count; i++)
			{
				IDictionary data = backgroundList[i] as IDictionary;
				if (data != null)
				{
					int wave = JsonAccessor.TryGetValueJ(data, "wave", 0);
					int backgroundId = JsonAccessor.TryGetValueJ(data, "background_id", 1);
					// Unlike the stage-info path, wave 0 is kept here, and a missing wave also
					// reads as 0.
					if (wave >= 0)
					{
						this.stageData.AddBackgroundId(wave, backgroundId);
					}
				}
			}
		}

		IDictionary starterListDict = stageDataDict["users"] as IDictionary;
		IDictionary characterModelListDict = dic["characterList"] as IDictionary;
		if (starterListDict != null)
		{
			foreach (string key in starterListDict.Keys)
			{
				IDictionary data = starterListDict[key] as IDictionary;
				if (data != null) {

					// A user_id of "undefined" stops loading with error dialog 404 and ends the
					// machine.
					if (data.Contains("user_id") && data["user_id"].ToString().Equals("undefined")) {
						
						StopLoadingPercent();

						OmErrorDialogManager.Open(404, null);

						this.state = State.End ;
						return;
					}

					string userId = JsonAccessor.TryGetValueJ(data, "user_id", "0");
					// Players with no entry in characterList are skipped.
					if (!characterModelListDict.Contains(userId))
					{
						continue;
					}
					this.playingData.AddStartBattlePlayer2(data, characterModelListDict[userId] as IDictionary);
				}
			}
			this.playingData.FinishStartBattlePlayer();
		}
		int currentWave = JsonAccessor.TryGetValueJ(dic, "currentWave", 0);
		int startWave = JsonAccessor.TryGetValueJ(dic, "startWave", 0);
		bool isComeback = JsonAccessor.TryGetValueJ(dic, "isComeback", 0) == 1;
		// isComeback 1 with startWave and currentWave both 3 gives true. With startWave 2 and
		// currentWave 3 it gives false, and currentBattle later handles the gap.
		this.isDirectStart = isComeback && startWave == currentWave;
		this.playingData.SetWaveIndex(startWave);
		this.state = State.WaitLoadingStageData;
		this.SetLoadingPercent(LOADING_PERCENT_LOADING_DATA_START);
	}
	#endregion
	
	#region Overrides of Object.
	/// <summary>
	/// Any SceneMultiBattle equals any other, whatever its state.
	/// </summary>
	public override bool Equals(object o)
	{
		return o is SceneMultiBattle;
	}
	#endregion
}
