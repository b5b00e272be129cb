/*
 * Runs the tutorial multiplayer battle scene as a state machine. UpdateState steps it once per
 * frame, and socket messages arriving in OnRecieve move it past each wait. It starts at
 * ConnectSocket, the enum's default value, and passes through connect, loading, a start request,
 * stage data, user data, model loading, a ready notice, and wave play. After the last wave it sits
 * in End until "toClearResult" switches to the result scene; ClearStage then closes the socket.
 * Stage and playing data are built from incoming messages and shared with battleManager for model
 * loading and wave progress.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using MiniJSON;
using Belredor.Socket;
using Belredor.Battle;
using Torteza;
using Belredor;
using System;
using Belredor.Data;
using Belredor.Gui;

public class SceneMultiBattleTutorial : BattleBaseScene,
    Torteza.SocketIO.IReceiveMessageObserver
{   
    private enum State 
    {
        ConnectSocket,
        WaitConnectSocket,
        StartLoading,
        WaitFade,
        Initialize,
        WaitReserveBattle,
        RequestStageData,
        WaitRequestStageData,
        WaitLoadStageData,
        RequestUserData,
        WaitRequestUserData,
        WaitLoadUserData,
        WaitModelData,
        Ready,
        WaitStart,
        SetupWave,
        StartWave,
        PlayingWave,
        ClearStage,
        FailedStage,
        End,
    }

    /// <summary>
    /// The id from the latest "openPanel" message. It chooses which panel to show and is sent back
    /// in "closeTutorialPanel".
    /// </summary>
    private int openPaneId;
    const int PANEL_ID_USE_SKILL = 1;
    const int PANEL_ID_SYNCHRO = 2;
    const int PANEL_ID_SYNCHRO_SUCCESS = 3;
    const int PANEL_ID_QTE = 4;
    const int PANEL_ID_USE_SPECIAL_SKILL = 5;
    OmModalDialog panelDialog;

    /// <summary>
    /// Loading-bar values shown while each wait state is active; they rise in the order the states
    /// are passed.
    /// </summary>
    private static float LOADING_PERCENT_CONNECT            =  5f;
    private static float LOADING_PERCENT_RESERVE_BATTLE     = 10f;
    private static float LOADING_PERCENT_RECIEVE_STAGE_DATA = 30f;
    private static float LOADING_PERCENT_LOAD_STAGE_DATA    = 35f;
    private static float LOADING_PERCENT_RECIEVE_USER_DATA  = 40f;
    private static float LOADING_PERCENT_LOAD_USER_DATA     = 60f;
    private static float LOADING_PERCENT_LOAD_MODEL_DATA    = 80f;
    private static float LOADING_PERCENT_AUTO               = 80f;
    private static float LOADING_PERCENT_LOADING_ALL        = 100f;

    public BattleManager battleManager;

    [SerializeField]
    Transform panelRoot;

    private BattlePlayingData playingData;
    private BattleStageData stageData;

    // ステート
    private State state;
    /// <summary>
    /// Starts at 0 and is raised only in WaitModelData.
    /// </summary>
    private float autoLoadingPercent;

    public void Start()
    {
        // Registers this scene so that it receives the socket's connect and message callbacks.
        BattleSocketManager.socketBattle.addObserver(this);
    }

    public override void OnBackKey()
    {
        // The back key counts as choosing yes on an open tutorial panel. With no panel open it
        // does nothing.
        if (panelDialog != null && panelDialog.IsOpened())
        {
            panelDialog.OnSelectedYes();
            panelDialog = null;
        }
    }

    /// <summary>
    /// Socket切断
    /// </summary>
    private void OnApplicationPause(bool pauseStatus)
    {
        // On resume only: if the socket was lost meanwhile, it is closed, its observers are
        // cleared, and an error dialog opens.
        if (pauseStatus == false)
        { 
            if (!BattleSocketManager.socketBattle.IsConnected())
            {
                BattleSocketManager.socketBattle.SocketClose();
                BattleSocketManager.socketBattle.clearObserver();
                OmErrorDialogManager.Open(3000, null);
            }
        }
    }

    private void LoadModelData()
    {
    }
    private void ToClearResuleScene()
    {
        Dictionary<string, object> param = new Dictionary<string, object>();
        // Pushed before ChangeScene so that the result scene can read the quest type.
        param["questType"] = BattleResultData.QUEST_TYPE_MUITI;
        GameManager.PushSceneParams(param);

        GameManager.ChangeScene( GameManager.Scene.MultiBattleResultTutorial, GameManager.Fade.None,0.5f);
        // While this scene is still updating, ClearStage closes the socket and removes this
        // observer on each frame.
        state = State.ClearStage;
    }

    private void ToFailedResuleScene()
    {
    }


    void Update ()
    {
        UpdateState();
    }

    private void UpdateState()
    {
        switch (state)
        {
            case State.ConnectSocket:
                // Connects only if not already connected, and moves to the wait state either way.
                if (!BattleSocketManager.socketBattle.IsConnected())
                {
                    string url = Torteza.SocketIO.SocketIOSettings.GetBattleUrl();
                    BattleSocketManager.GetInstance().CurrentBattleType(BATTLE_TYPE_TUTORIAL);
                    BattleSocketManager.socketBattle.SocketConnect(url);
                }
                state = State.WaitConnectSocket;
                break;

            case State.WaitConnectSocket:
                // Only the loading bar is updated here. Leaving this state needs a
                // "connectedBattle" message.
                ToLoadingPercent (LOADING_PERCENT_CONNECT);
                break;

            case State.StartLoading:
                ShowLoading();
                SetStatusMessage(OmLoadingLong.Status.Downloading);

                state = State.WaitFade;
                break;

            case State.WaitFade:
                
                // Setup waits until the fade started by ShowLoading has finished.
                if (GameManager.IsPlayingFade() == false)
                {
                    state = State.Initialize;
                }
                break;

            case State.Initialize:
                {
                    // Keeps a manager assigned in the inspector, otherwise creates one on this
                    // object.
                    if (battleManager == null)
                    {
                        battleManager = BattleManager.Create(gameObject);
                    }
                    // Starts the tutorial battle session; the reply "reserveBattle" moves on from
                    // WaitReserveBattle.
                    battleManager.Initialize(BattlePlayingData.Mode.Tutorial, 1,1,false);
                }

                state = State.WaitReserveBattle;

                Dictionary<string, string> startMessage = new Dictionary<string, string>();
                startMessage.Add ("sessionId", Account.Controller.SessionID);
                BattleSocketManager.socketBattle.Emit ("startTutorialBattle3", startMessage);
                break;

            case State.WaitReserveBattle:
                ToLoadingPercent (LOADING_PERCENT_RESERVE_BATTLE);
                break;

            // Not reached from the messages handled below, because "reserveBattle" goes straight
            // to WaitRequestStageData.
            case State.RequestStageData:
                Dictionary<string, string> rs = new Dictionary<string, string>();
                BattleSocketManager.socketBattle.Emit ("requestStageData", rs);

                state = State.WaitRequestStageData;

                break;
            case State.WaitRequestStageData:
                ToLoadingPercent (LOADING_PERCENT_RECIEVE_STAGE_DATA);
                break;

            case State.WaitLoadStageData:
                // stageData exists here because only LoadStageData enters this state, right after
                // it has built stageData.
                if (stageData.IsDone)
                {
                    state = State.RequestUserData;
                }
                else
                {
                    ToLoadingPercent (LOADING_PERCENT_LOAD_STAGE_DATA);
                }
              
                break;

            case State.RequestUserData:
                Dictionary<string, string> ru = new Dictionary<string, string>();
                BattleSocketManager.socketBattle.Emit ("requestUserData", ru);
                state = State.WaitRequestUserData;
                break;

            case State.WaitRequestUserData:
                ToLoadingPercent (LOADING_PERCENT_RECIEVE_USER_DATA);
                break;

            // Model loading starts only after both the stage data and the user data have finished
            // loading.
            case State.WaitLoadUserData:
                if (playingData.IsDone)
                {
                    SetStatusMessage(OmLoadingLong.Status.Downloading);
                    battleManager.LoadModelData(playingData, stageData);
                    state = State.WaitModelData;
                }
                else
                {
                    ToLoadingPercent (LOADING_PERCENT_LOAD_USER_DATA);
                }
                break;

            case State.WaitModelData:
                if (battleManager.IsDoneModelData)
                {
                    CloseLoading();
                    GameManager.PlayFadeNow(GameManager.Fade.BlackOut);
                    state = State.Ready;
                }
                else
                {
                    // Creeps up 0.02 each frame, up to LOADING_PERCENT_AUTO.
                    // Example: base 80 and manager progress 50 give 80 + 20/100*50 = 90.
                    autoLoadingPercent += 0.02f;
                    autoLoadingPercent = Mathf.Min(autoLoadingPercent, LOADING_PERCENT_AUTO);
                    float percent = autoLoadingPercent + (LOADING_PERCENT_LOADING_ALL - autoLoadingPercent) / 100f * battleManager.GetLoadingPercent();
                    // Capped at 99, so the bar reaches full only through the branch that closes
                    // loading.
                    percent = Mathf.Min(percent, 99f);
                    ToLoadingPercent (percent);
                }
                break;

            // Reached once after loading and again before each later wave. Each time it announces
            // readiness and then waits for "startBattle".
            case State.Ready:
                Dictionary<string, string> g = new Dictionary<string, string>();
                g.Add ("sessionId", Account.Controller.SessionID);
                BattleSocketManager.socketBattle.Emit ("preparationedBattle", g);
                state = State.WaitStart;
                break;

            case State.WaitStart:
                // Left only when a message arrives; "startBattle" leads to SetupWave.
                break;
            case State.SetupWave:
                {
                    battleManager.SetupWave();
                    state = State.StartWave;
                }
                break;

            case State.StartWave:
                {
                    battleManager.PlayWave();
                    state = State.PlayingWave;
                }
                break;

            case State.PlayingWave:

                if (battleManager.IsEndWave())
                {
                    // Example with 3 waves: at index 1, 2 < 3 moves to the next wave; at index 2,
                    // 3 < 3 fails and the state becomes End.
                    int index = playingData.GetWaveIndex() + 1;
                    if (index < stageData.WaveDataTable.Count)
                    {
                        playingData.ToNextWave();
                        // Returning to Ready sends "preparationedBattle" again, so the next wave
                        // waits for another "startBattle".
                        state = State.Ready;
                    }
                    else
                    {
                        // Waits, listening, for "toClearResult".
                        state = State.End;
                    }
                }
                break;

            case State.ClearStage:
                BattleSocketManager.socketBattle.SocketClose();
                BattleSocketManager.socketBattle.delObserver (this);

                break;

            case State.FailedStage:
                break;
        }
    }

    /// <summary>
    /// パネルを閉じた時
    /// </summary>
    public void OnClosePanel()
    {
        // Closing the synchro-success panel also opens the synchronized cut-in tips before the
        // server is told.
        if (openPaneId == PANEL_ID_SYNCHRO_SUCCESS)
        {
            battleManager.OpenCutInSynchronizedTips();
        }

        Dictionary<string, string> g = new Dictionary<string, string>();
        g.Add ("sessionId", Account.Controller.SessionID);
        // The panel id is sent as a string, the same as every other value in this dictionary.
        g.Add("panelId", ""+openPaneId);
        BattleSocketManager.socketBattle.Emit ("closeTutorialPanel", g);
    }
    /// <summary>
    /// Sends the login payload with the session, the home group and the battle type set before
    /// SocketConnect.
    /// </summary>
    public void OnConnect()
    {
        Dictionary<string, string> g = new Dictionary<string, string>();
        g.Add ("sessionId", Account.Controller.SessionID);
        g.Add ("groupId", HomeSocketManager.GetHomeGroupId().ToString());
        g.Add("battleType", BattleSocketManager.GetInstance().GetBattleType().ToString());
        BattleSocketManager.socketBattle.Emit ("login", g);
    }

    public void OnDisconnect()
    {
    }

    public void OnRecieve (string jsonValue)
    {
        IDictionary rs = Json.Deserialize(jsonValue) as IDictionary;
        if (rs.Contains ("type") == false) {
            return;
        }

        // Messages that arrive after another scene has become current are ignored.
        if (!(GameManager.GetCurrentScene() is SceneMultiBattleTutorial)) {
            return;
        }

        string type = rs["type"] as string;
        // The message type alone picks the transition; any other payload fields are read only by
        // the loaders.
        if (type.Equals("connectedBattle")) {
            state = State.StartLoading;
        }
        else if (type.Equals("reserveBattle")) {
            state = State.WaitRequestStageData;
        }
        else if (type.Equals("stageData")){
            LoadStageData(rs);
        }
        else if (type.Equals("userData")) {
            LoadUserData (rs);
        }
        else if (type.Equals("startBattle")) {
            state = State.SetupWave;
            // Skills start off disabled when the battle begins. The special-skill panel disables
            // them again.
            battleManager.setEnabledSkill(false);
        } else if (type.Equals("openPanel")) {
            // A missing panelId reads as 0, which matches no case. obj then stays null and
            // panelDialog keeps its old value, but the battle still waits for a panel to close.
            openPaneId = JsonAccessor.TryGetValueJ(rs, "panelId", 0);
            GameObject obj = null;
            switch(openPaneId){
                case PANEL_ID_USE_SKILL:
                    obj = TutorialPanelController.getInstance().setTutorialPanel(-2, panelRoot, OnClosePanel);
                    break;
                case PANEL_ID_SYNCHRO:
                    obj = TutorialPanelController.getInstance().setTutorialPanel(15, panelRoot, OnClosePanel);
                    break;
                case PANEL_ID_SYNCHRO_SUCCESS:
                    obj = TutorialPanelController.getInstance().setTutorialPanel(16, panelRoot, OnClosePanel);
                    battleManager.CloseCutInSkillTips();
                    break;
                case PANEL_ID_QTE:
                    obj = TutorialPanelController.getInstance().setTutorialPanel(-3, panelRoot, OnClosePanel);
                    break;
                case PANEL_ID_USE_SPECIAL_SKILL:
                    obj = TutorialPanelController.getInstance().setTutorialPanel(-4, panelRoot, OnClosePanel);
                    battleManager.setEnabledSkill(false);
                    BattleManager.GetInstance().OpenBurstTutorialTips();
                    break;
            }
            if(obj != null){
                // Kept so that OnBackKey can confirm this panel.
                panelDialog = obj.GetComponent<OmModalDialog> ();
            }
            battleManager.toWaitClosePanelForTutorial();
        }
        else if (type.Equals("useSpecialSkill")) {
        }
        else if (type.Equals("toClearResult")) {
            ToClearResuleScene();
        }
    }

    /// <summary>
    /// Recieves error.
    /// </summary>
    /// <param name="jsonData">Json data.</param>
    public override void OnReceiveError(IDictionary jsonData)
    {
        // Any reported error moves to End, which UpdateState handles with no action, so the flow
        // stops there.
        state = State.End;
    }

    /// <summary>
    /// Recieves error.
    /// </summary>
    /// <param name="jsonValue">Json value.</param>
    public void OnError (string jsonValue)
    {
    }

    /// <summary>
    /// ステージ情報を受信する
    /// </summary>
    void LoadStageData (IDictionary dic)
    {
        // Accepted only while waiting, so a duplicate or late "stageData" is ignored.
        if (state != State.WaitRequestStageData) {
            return;
        }

        if (dic.Contains ("battle") == false) {
            return;
        }

        
        IDictionary battle = dic["battle"] as IDictionary;
        playingData = new BattlePlayingData();
        // playingData is replaced even if stage_data turns out to be missing. In that case the
        // state stays in WaitRequestStageData.
        playingData.BattleGroupId = battle ["battle_group_id"] as string;

        if (battle.Contains ("stage_data") == false) {
            return;
        }

        IDictionary dungeon = battle ["stage_data"] as IDictionary;
        stageData = new BattleStageData();
        stageData.Parse (dungeon);

        IList backgroundArray = JsonAccessor.TryGetValueJ<IList>(dungeon, "background_ids", null);
        if (backgroundArray != null)
        {
            for (int i = 0; i < backgroundArray.Count; i++)
            {
                IDictionary background = backgroundArray[i] as IDictionary;
                if (background == null)
                {
                    continue;
                }

                // Defaults are wave 0 and background 1. Entries that are not dictionaries, or that
                // have a negative wave, are skipped.
                int wave         = JsonAccessor.TryGetValueJ(background, "wave",          0);
                int backgroundId = JsonAccessor.TryGetValueJ(background, "background_id", 1);

                if (wave < 0)
                {
                    continue;
                }
                stageData.AddBackgroundId(wave, backgroundId);
            }
        }

        // Reached only when stage_data is present, whether or not there are background entries.
        state = State.WaitLoadStageData;
    }

    /// <summary>
    /// ユーザー情報を受信する
    /// </summary>
    private void LoadUserData (IDictionary dic)
    {
        // Accepted only while waiting, so a repeated "userData" cannot add the players twice.
        if (state != State.WaitRequestUserData) {
            return;
        }
        IDictionary users = dic["users"] as IDictionary;
        IDictionary characterList = dic["characterList"] as IDictionary;
        if (users != null)
        {
            foreach (string playerKey in users.Keys)
            {
                IDictionary user = users[playerKey] as IDictionary;
                if (user == null)
                {
                    continue;
                }
                // Users are matched to characterList by user_id, not by their key in users. Users
                // with no character entry are skipped.
                string userId = JsonAccessor.TryGetValueJ(user, "user_id", "0");
                if (characterList.Contains(userId) == false)
                {
                    continue;
                }
                playingData.AddStartBattlePlayer2(user, characterList[userId] as IDictionary);

            }
            // Called only when a users dictionary was present.
            playingData.FinishStartBattlePlayer();
        }

        int waveIndex = JsonAccessor.TryGetValueJ(dic, "currentWave", 0);
        int startWaveId = JsonAccessor.TryGetValueJ(dic, "startWave", 0);
        // The current wave is set even when users is missing; it defaults to index 0.
        playingData.SetWaveIndex(waveIndex);
        state = State.WaitLoadUserData;
    }



    public override bool Equals(object o) 
    {
        // Any two instances of this scene compare equal, whatever their state.
        return (o is SceneMultiBattleTutorial);
    }
}
