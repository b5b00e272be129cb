/*
 * Matching room scene that shows up to four players, the room word and a countdown. It leaves the
 * room on timeout, on the player's request, or when the server starts the battle. StartScene reads
 * the word, the time limit in milliseconds and the member JSON from scene parameters; the entry
 * under key "0" is the leader, and the player's own entry is skipped. Socket callbacks add and
 * remove members through OnEnterRoomInUser and OnExitRoomInUser, which keep viewUserIdList
 * (display order) and playerInfoTable (data by user id) in step and redraw the slots. Update
 * counts down, opens the auto-exit dialog at zero and leaves three seconds later.
 */
using System.Collections.Generic;
using UnityEngine;
using Belredor;
using Belredor.Gui;
using Belredor.Matching;
using Belredor.Socket;

// マッチング
public class SceneMatching : NativeBaseScene
{
    // 合言葉のキー
    public const string PARAM_MATCHING_WORD = "param_matching_word";

    // パーティメンバーの状況
    public const string PARAM_MATCHING_MEMBER = "param_matching_member";

    // タイムリミット[ミリ秒]
    public const string PARAM_MATCHING_TIME_LIMIT = "param_matching_time_limit";

    // マッチングプレイヤー数最大
    private const int MATCHING_PLAYER_MAX = 4;

    // 自動退出までのタイムラグ
    private const double AUTO_EXIT_SECONDS = 3;

    // タイムリミットまでの時間
    private const double REMAINING_SECONDS = 180;

    /// <summary>
    /// Parent for the shared header and footer attached in StartScene.
    /// </summary>
    [SerializeField]
    private Transform commonUiRoot;

    // 残り時間
    [SerializeField]
    private UILabel timeLabel;

    // ワード
    [SerializeField]
    private UILabel wordLabel;

    // プレイヤー情報
    [SerializeField]
    private List<MatchingPlayerInfoUI> playerInfoUiList = new List<MatchingPlayerInfoUI>();

    // 表示中UI
    private List<int> viewUserIdList = new List<int>();

    // プレイヤー情報
    private Dictionary<int, System.Collections.IDictionary> playerInfoTable = new Dictionary<int, System.Collections.IDictionary>();

    // ダイアログ用フィルター
    [SerializeField]
    private GameObject dialogBgGameObj;

    // マッチングルーム退出確認用
    [SerializeField]
    private OmModalDialog exitConfirmDialog;

    // 自動退出用ダイアログ
    [SerializeField]
    private OmModalDialog exitAutoDialog;

    // スタミナ不足ダイアログ
    [SerializeField]
    private OmModalDialog shortageStaminaDialog;

    // 自動退出までのタイム
    private double autoExitSeconds;

    // 残り時間
    private double remainingSeconds = REMAINING_SECONDS;

    // ポーズ時間
    private System.DateTime pauseTime = System.DateTime.Now;

    /// <summary>
    /// Runs in two phases: first the room countdown, then, once that reaches zero, the delay set by
    /// OpenExitAutoDialog. The label shows whole seconds, so 12.7 shows as 12.
    /// </summary>
    private void Update()
    {
        // 残り時間があれば経過させる
        if (remainingSeconds > 0)
        {
            remainingSeconds -= Time.deltaTime;
            int seconds = (int)remainingSeconds;
            timeLabel.text = seconds.ToString();

            // タイムオーバーなら自動退出モードに移行させる
            if (remainingSeconds <= 0)
            {
                // Clamped to 0 so the countdown branch stops and the dialog opens only once from
                // here.
                remainingSeconds = 0;
                OpenExitAutoDialog();
            }
        }
        else if (autoExitSeconds > 0)
        {
            autoExitSeconds -= Time.deltaTime;

            // 自動退出
            if (autoExitSeconds <= 0)
            {
                // Runs once, because afterwards autoExitSeconds is no longer positive. Before
                // OpenExitAutoDialog sets the delay, autoExitSeconds is 0 and this branch does
                // nothing.
                OnExitRoomInMyself();
            }
        }
    }

    protected override void InitializeScene(bool isAutoLogin)
    {
        // Always passes false, whatever isAutoLogin is.
        base.InitializeScene(false);
    }

    public override void StartScene()
    {
        base.StartScene();

        AttachHeaderObject(commonUiRoot);
        AttachFooterObject(commonUiRoot);

        // "dummy" is shown when no word was passed.
        string word = GetParamString(PARAM_MATCHING_WORD, "dummy");

        // 合言葉設定
        wordLabel.text = word;

        // タイムリミット
        remainingSeconds = GetParamInt(PARAM_MATCHING_TIME_LIMIT, (int)remainingSeconds) / 1000;
        // The parameter is in milliseconds and is divided by 1000, so 120000 becomes 120 seconds.
        timeLabel.text = remainingSeconds.ToString();

        // メンバーの情報を取得(リーダーの情報)
        string memberInfo = GetParamString(PARAM_MATCHING_MEMBER, "dummy");

        System.Collections.IDictionary json = MiniJSON.Json.Deserialize(memberInfo) as System.Collections.IDictionary;

        // 更新
        foreach (string key in json.Keys)
        {
            System.Collections.IDictionary info = json[key] as System.Collections.IDictionary;

            // Entries with no userId (0) are skipped.
            int userId = Torteza.JsonAccessor.TryGetValueJ(info, "userId", 0);
            if (userId == 0)
            {
                continue;
            }

            string name = info["name"] as string;
            int gender = Torteza.JsonAccessor.TryGetValueJ(info, "gender", 0);
            int generation = Torteza.JsonAccessor.TryGetValueJ(info, "generationCnt", 0);

            // The leader is the entry under key "0". It is added directly, bypassing both the
            // four-player limit and the own-player check.
            bool isLeader = (key.Equals("0"));

            System.Collections.IDictionary userInfo = CreateInfo(name, gender, generation, userId, isLeader);

            if (isLeader == true)
            {
                // リーダーは表示リストに入れる
                viewUserIdList.Add(userId);

                playerInfoTable.Add(userId, userInfo);
            }
            else
            {
                // 自分自身は無視する
                if (Account.Controller.LoginID == userId.ToString())
                {
                    // The player's own entry is left out, found by comparing LoginID with the user
                    // id as text.
                    continue;
                }

                // Other members go through OnEnterRoomInUser, which stores them only while fewer
                // than four players are stored.
                OnEnterRoomInUser(userInfo);
            }
        }

        // Redraws once more so empty slots show as waiting even when no member was added.
        UpdateRoomPlayerInfo();
    }

    /// <summary>
    /// On resume, if the home socket is disconnected it opens error 3000 and leaves the timer as it
    /// is. Otherwise it subtracts the paused time, clamped at 0; for example, 60 s left and a 25 s
    /// pause leave 35.
    /// </summary>
    private void OnApplicationPause(bool pause)
    {
        if (pause == true)
        {
            pauseTime = System.DateTime.Now;
        }
        else
        {
            // サーバー切れていたら復帰できない
            if (HomeSocketManager.IsConnected() == false)
            {
                // 通信エラー(サーバー)
                OmErrorDialogManager.Open(3000, null);
                return;
            }

            // 差をチェックする
            System.TimeSpan spanTime = System.DateTime.Now.Subtract(pauseTime);

            double seconds = spanTime.TotalSeconds;
            remainingSeconds -= seconds;

            if (remainingSeconds < 0)
            {
                remainingSeconds = 0;
            }

            int resultTime = (int)remainingSeconds;
            timeLabel.text = resultTime.ToString();
        }
    }

    /// <summary>
    /// The back key toggles the exit confirmation only while time remains. After the timeout it
    /// does nothing.
    /// </summary>
    public override void OnBackKey()
    {
        if (remainingSeconds > 0)
        {
            if (exitConfirmDialog.IsOpened() == true)
            {
                CloseExitConfirmDialog();
            }
            else
            {
                OpenExitConfirmDialog();
            }
        }
    }

    /// <summary>
    /// マッチングのデバッグ用
    /// </summary>
    private void UpdateMatchingDebugEvent()
    {
        // マッチング中
        // F4で追加入室
        if (Input.GetKeyDown(KeyCode.F1))
        {
            if (playerInfoTable.Count < MATCHING_PLAYER_MAX)
            {
                int userId = playerInfoTable.Count + 1;
                System.Collections.IDictionary userInfo = CreateInfo("dummy" + playerInfoTable.Count, UnityEngine.Random.Range(1, 3), UnityEngine.Random.Range(1, 2000), userId, false);

                OnEnterRoomInUser(userInfo);
            }
        }
        // F5で退出
        else if (Input.GetKeyDown(KeyCode.F2))
        {
            int userId = playerInfoTable.Count;

            // リーダー以外が退出できる
            if (playerInfoTable.Count > 1)
            {
                // UserIdは単純に追加された順番になっているので
                OnExitRoomInUser(userId);
            }
        }
        // F6でスタミナ切れ
        else if (Input.GetKeyDown(KeyCode.F3))
        {
            OpenShortageDialog();
        }
        else if (Input.GetKeyDown(KeyCode.F4))
        {
            // リーダー強制退出
            OnBreakRoom();
        }
        // 残り時間短縮
        else if (Input.GetKeyDown(KeyCode.F5))
        {
            if (remainingSeconds > 5)
            {
                remainingSeconds = 5;
            }
        }
    }

    /// <summary>
    /// 表示中のプレイヤー情報の表示を更新
    /// </summary>
    private void UpdateRoomPlayerInfo()
    {
        // Key UserId : Value userInfo
        for (int i = 0; i < viewUserIdList.Count; i++)
        {
            // Slot i shows the player at position i of viewUserIdList, so removing a player moves
            // every later player up one slot.
            int userId = viewUserIdList[i];
            if (playerInfoTable.ContainsKey(userId) == true)
            {
                // 情報更新
                MatchingPlayerInfoUI playerInfo = playerInfoUiList[i];
                System.Collections.IDictionary userInfo = playerInfoTable[userId];

                playerInfo.Parse(userInfo);
            }
        }

        // 残りは待機フレームの開始
        for (int i = 0; i < MATCHING_PLAYER_MAX; i++)
        {
            // playerInfoUiList must hold at least four entries. Slots from viewUserIdList.Count up
            // to the fourth get Parse(null) and show as waiting.
            MatchingPlayerInfoUI playerInfo = playerInfoUiList[i];

            // 空いている
            if (i >= viewUserIdList.Count)
            {
                playerInfo.Parse(null);
            }
        }
    }

    // 退出確認ダイアログを開く
    private void OpenExitConfirmDialog()
    {
        if (exitConfirmDialog != null)
        {
            // フォーカスを奪う
            dialogBgGameObj.SetActive(true);

            // Confirming leaves the room. Cancelling only hides the background filter.
            exitConfirmDialog.OpenDefault(OnExitRoomInMyself, OnSelectedCancelDialog);
        }
    }

    // ダイアログを閉じる
    private void CloseExitConfirmDialog()
    {
        if (exitConfirmDialog != null)
        {
            exitConfirmDialog.Close(OnSelectedCancelDialog);
        }
    }

    /// <summary>
    /// 退出情報のお知らせ
    /// </summary>
    private void OpenExitAutoDialog()
    {
        if (exitAutoDialog != null)
        {
            // 自動退出までのタイムラグ
            autoExitSeconds = AUTO_EXIT_SECONDS;

            // フォーカスを奪う
            dialogBgGameObj.SetActive(true);

            // お知らせを開く
            exitAutoDialog.OpenDefault();

            // 確認は閉める
            if (exitConfirmDialog.IsOpened() == true)
            {
                // The confirmation and any error dialog are closed so that only the auto-exit
                // notice stays open.
                exitConfirmDialog.CloseNow();
            }

            // サーバーエラー開いていても閉める
            OmErrorDialogManager.Close();
        }
    }

    /// <summary>
    /// スタミナ切れのダイアログを開く
    /// </summary>
    private void OpenShortageDialog()
    {
        if (shortageStaminaDialog != null)
        {
            // フォーカスを奪う
            dialogBgGameObj.SetActive(true);

            // Its button leaves for battle select with the parameter that opens the stamina dialog
            // there.
            shortageStaminaDialog.OpenDefault(OnExitRoomInMyselfWithShortage);
        }
    }

    public void OnSelectedExitRoom()
    {
        OpenExitConfirmDialog();
    }

    /// <summary>
    /// Hides the filter that blocks input behind the dialogs.
    /// </summary>
    public void OnSelectedCancelDialog()
    {
        dialogBgGameObj.SetActive(false);
    }

    private System.Collections.IDictionary CreateInfo(string name, int gender, int generation, int userId, bool isLeader)
    {
        // Uses the snake_case keys that MatchingPlayerInfoUI.Parse reads, not the server's
        // camelCase names. leader is stored as 1 or 0.
        System.Collections.IDictionary ret = new Dictionary<string, object>()
        {
            { "name", name },
            { "gender", gender },
            { "generation_cnt", generation },
            { "user_id", userId },
            { "leader", (isLeader == true) ? 1 : 0 }
        };

        return ret;
    }

    public override void OnReceiveChangeStatusForMatching(System.Collections.IDictionary statusInfo)
    {
    }

    /// <summary>
    /// マッチングルームに入室した場合のリアクション ※将来的Socket.IOになるが今はここ
    /// </summary>
    private void OnEnterRoomInMyself(System.Collections.IDictionary info)
    {
    }

    /// <summary>
    /// マッチングルームに退室する場合のリアクション ※将来的Socket.IOになるが今はここ
    /// </summary>
    private void OnExitRoomInMyself()
    {
        // マッチングルームから退出
        HomeSocketManager.ExitMatchingRoom(wordLabel.text);

        // シーン遷移　
        dialogBgGameObj.SetActive(false);
        // The exit message sent above names the room by the word shown in wordLabel.
        GameManager.ChangeScene(GameManager.Scene.BattleSelect, GameManager.Fade.WhiteOut, 0.5f, 0.0f, true);
    }

    /// <summary>
    /// マッチングルームに他ユーザーが入室した場合のリアクション
    /// </summary>
    private void OnEnterRoomInUser(System.Collections.IDictionary userInfo)
    {
        if (userInfo == null)
        {
            return;
        }

        // Info without user_id is ignored. Otherwise the lookup below would fall back to id 1.
        if (userInfo.Contains("user_id") == false)
        {
            return;
        }

        int userId = Torteza.JsonAccessor.TryGetValueJ(userInfo, "user_id", 1);

        // 空きに入れる
        if (playerInfoTable.Count < MATCHING_PLAYER_MAX)
        {
            // Both collections are filled together. When four players are already stored, the
            // newcomer is dropped. An id that is already stored makes Dictionary.Add throw
            // ArgumentException.
            viewUserIdList.Add(userId);
            playerInfoTable.Add(userId, userInfo);

            UpdateRoomPlayerInfo();
        }
    }

    /// <summary>
    /// マッチングルームに他ユーザーが退室した場合のリアクション
    /// </summary>
    private void OnExitRoomInUser(int userId)
    {
        // Userのみ消せる
        if (playerInfoTable.ContainsKey(userId))
        {
            // Both collections are updated together. An id that is not stored changes nothing.
            playerInfoTable.Remove(userId);
            viewUserIdList.Remove(userId);

            UpdateRoomPlayerInfo();
        }
    }

    /// <summary>
    /// マッチングルームが閉じられた場合のリアクション ※リーダーがいない場合、退室させられる
    /// </summary>
    private void OnBreakRoom()
    {
        OpenExitAutoDialog();
    }

    /// <summary>
    /// 残り時間の更新
    /// </summary>
    private void OnUpdateRemainingSeconds(System.Collections.IDictionary info)
    {
        remainingSeconds = Torteza.JsonAccessor.TryGetValueJ(info, "time", 0.0);
    }

    /// <summary>
    /// マッチングルーム(退出)→マルチ選択画面【スタミナ不足】
    /// </summary>
    private void OnExitRoomInMyselfWithShortage()
    {
        // 非アクティブに
        dialogBgGameObj.SetActive(false);

        // スタミナダイアログで開く
        GameManager.PushSceneParam("param_open_stamina_dialog", true);

        // シーン遷移　
        GameManager.ChangeScene(GameManager.Scene.BattleSelect, GameManager.Fade.WhiteOut, 0.5f, 0.0f, true);
    }

    /// <summary>
    /// マッチングルーム(退出)→マルチバトル画面
    /// </summary>
    private void OnToBattleStage(string battleGroupId, int questId, int questStageId)
    {
        // Battle parameters are pushed before the scene change. Quest ids go as strings, and the
        // room word goes as multi_user_code.
        GameManager.PushSceneParam(BattleBaseScene.PARAM_BATTLE_GROUP_ID, battleGroupId);
        GameManager.PushSceneParam(BattleBaseScene.PARAM_QUEST_ID, questId.ToString());
        GameManager.PushSceneParam(BattleBaseScene.PARAM_QUEST_STAGE_ID, questStageId.ToString());
        GameManager.PushSceneParam("multi_user_code", wordLabel.text);

        // シーン遷移　
        GameManager.ChangeScene(GameManager.Scene.MultiBattle, GameManager.Fade.WhiteOut, 0.5f, 0.0f, true);
    }

    public override void OnReceiveAddMatchingRoom(System.Collections.IDictionary jsonData)
    {
        // 入室ユーザー情報
        if (jsonData.Contains("addMatchingUser") == true)
        {
            System.Collections.IDictionary addMatchingUser = jsonData["addMatchingUser"] as System.Collections.IDictionary;

            // Server fields use camelCase (userId, generationCnt) and are converted by CreateInfo.
            // An entry with no userId returns before any redraw.
            int userId = Torteza.JsonAccessor.TryGetValueJ(addMatchingUser, "userId", 0);
            if (userId == 0)
            {
                // ヌルポ
                return;
            }

            string name = addMatchingUser["name"] as string;
            int gender = Torteza.JsonAccessor.TryGetValueJ(addMatchingUser, "gender", 0);
            int generationCnt = Torteza.JsonAccessor.TryGetValueJ(addMatchingUser, "generationCnt", 0);
            
            System.Collections.IDictionary info = CreateInfo(name, gender, generationCnt, userId, false);

            OnEnterRoomInUser(info);
        }

        // Redraws even when the message had no addMatchingUser, but not after the early return
        // above.
        UpdateRoomPlayerInfo();
    }

    public override void OnReceiveDelMatchingRoom(System.Collections.IDictionary jsonData)
    {
        // 退出ユーザー情報
        if (jsonData.Contains("delMatchingUser") == true)
        {
            System.Collections.IDictionary delMatchingUser = jsonData["delMatchingUser"] as System.Collections.IDictionary;

            // A missing or zero userId returns before anything is removed or redrawn.
            int userId = Torteza.JsonAccessor.TryGetValueJ(delMatchingUser, "userId", 0);
            if (userId == 0)
            {
                // ヌルポ
                return;
            }

            OnExitRoomInUser(userId);
        }

        UpdateRoomPlayerInfo();
    }

    public override void OnReceiveTimeOverMatching()
    {
        // Setting 0 makes Update skip the countdown and wait for the auto-exit delay set by the
        // dialog.
        remainingSeconds = 0;

        OpenExitAutoDialog();
    }

    public override void OnReceiveToMatchingBattle(string battleGroupId, int questId, int questStageId)
    {
        OnToBattleStage(battleGroupId, questId, questStageId);
    }

    public override void OnReceiveError(System.Collections.IDictionary jsonData)
    {
        GameManager.CloseIndicator();

        // これを使って情報を解析
        int errorCode = Torteza.JsonAccessor.TryGetValueJ(jsonData, "error_code", 0);

        OmErrorDialogManager.Open(errorCode, jsonData);

        // インジケーターを止める
        GameManager.CloseIndicator();
    }
}
