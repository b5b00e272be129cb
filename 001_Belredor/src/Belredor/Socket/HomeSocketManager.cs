/*
 * Holds the home-lobby socket connection, sends the player's movement, stamps and matching
 * requests, and turns incoming messages into calls on the current scene. Static methods give the
 * rest of the game access through the instance that Awake stores, while the connection is a static
 * SocketIOManager shared by all instances. Each frame, Update first steps the connection state
 * machine and then pumps the socket manager. Matching messages also maintain a local list of
 * candidate opponents and a flag recording whether a user-code search has answered; a new search,
 * a time-out and some errors reset both. Pausing and resuming the app call Close or Initialize
 * when the socket is not connected.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using Torteza.SocketIO;
using MiniJSON;
using Torteza;
using Belredor;
using Belredor.Gui;

using Belredor.Data;

namespace Belredor.Socket
{
    public class HomeSocketManager : MonoBehaviour, IReceiveMessageObserver
    {
        private static HomeSocketManager instance = null;

        /// <summary>
        /// Static, so one connection is shared by every instance and survives the component being
        /// replaced.
        /// </summary>
        private static SocketIOManager socketHome = new SocketIOManager();

        // ホームSocket状態
        public enum SocketHomeState
        {
            Initialize,
            WaitConnect,
            Connecting,
            Closing,
        }

        /// <summary>
        /// Gates every send. Each Send, Input, Exit and Start method emits only while this is
        /// Connecting and silently drops its message otherwise.
        /// </summary>
        [SerializeField] private SocketHomeState socketHomeState;
        /// <summary>
        /// -1 keeps UpdateSocketManager idle. A value of 0 or more lets it connect, and the value
        /// is sent as groupId in the login.
        /// </summary>
        [SerializeField] private int currentHomeGroupId = -1;
        /// <summary>
        /// Set when an inputedUserCode reply arrives. It is cleared by a new search, a matching
        /// time-out, errors 1028 and 1002, and by resuming after the connection has dropped.
        /// </summary>
        [SerializeField] private bool isInputedUserCode = false;
        /// <summary>
        /// Maps each candidate's numeric userId to that user's entry, re-serialised as JSON text.
        /// </summary>
        [SerializeField] private Dictionary<int, string> matchingList = new Dictionary<int, string>();

        public static HomeSocketManager GetInstance()
        {
            return instance;
        }

        /// <summary>
        /// Reports the shared socket's own state, independent of the state machine, so it can be
        /// true while socketHomeState is still WaitConnect.
        /// </summary>
        public static bool IsConnected()
        {
            bool isConnected = false;

            if (socketHome != null)
            {
                isConnected = socketHome.IsConnected();
            }
            return isConnected;
        }

        /// <summary>
        /// Only stores the id. In this code the id reaches the server only in the login sent by
        /// OnConnect, so a change applies from the next connection.
        /// </summary>
        public static void ChangeHomeGroupId(int groupId)
        {
            if (instance != null && groupId != instance.currentHomeGroupId)
            {
                instance.currentHomeGroupId = groupId;
            }
        }
        public static int GetHomeGroupId()
        {
            if (instance != null)
            {
                return instance.currentHomeGroupId;
            }
            return -1;
        }

        public static bool IsInputedUserCode()
        {
            if (instance != null)
            {
                return instance.isInputedUserCode;
            }
            return false;
        }

        /// <summary>
        /// Returns the live dictionary, not a copy, so changes made by callers alter this manager's
        /// list. Returns null when no instance exists.
        /// </summary>
        public static Dictionary<int, string> GetMatchingList()
        {
            if (instance != null)
            {
                return instance.matchingList;
            }
            return null;
        }

        /// <summary>
        /// Coordinates are sent as text formatted with float.ToString in the invariant
        /// culture.
        /// </summary>
        public static void SendMovePosition(Vector3 pos)
        {
            // Only the x and y components are sent; z is dropped.
            if (instance != null && instance.socketHomeState == SocketHomeState.Connecting)
            {
                Dictionary<string, string> data = new Dictionary<string, string>();
                data.Add("worldX", pos.x.ToString(System.Globalization.CultureInfo.InvariantCulture));
                data.Add("worldY", pos.y.ToString(System.Globalization.CultureInfo.InvariantCulture));
                socketHome.Emit("moveCharacter", data);
            }
        }

        public static void SendStampMessage(int stampNumber)
        {
            if (instance != null && instance.socketHomeState == SocketHomeState.Connecting)
            {
                Dictionary<string, string> data = new Dictionary<string, string>();
                data.Add("stampId", stampNumber.ToString());
                socketHome.Emit("chatStamp", data);
            }
        }

        public static void InputUserCode(string userCode)
        {
            // Sends the opponent's code together with the player's own UserCode.
            if (instance != null && instance.socketHomeState == SocketHomeState.Connecting)
            {
                Dictionary<string, string> data = new Dictionary<string, string>();
                data.Add("userCode", userCode);
                string myUserCode = OmGlobalValues.GetInstance().GetMyselfPlayerData().UserCode;
                data.Add("myUserCode", myUserCode);
                socketHome.Emit("inputUserCode", data);
            }
        }

        public static void ExitMatchingRoom(string userCode)
        {
            if (instance != null && instance.socketHomeState == SocketHomeState.Connecting)
            {
                Dictionary<string, string> data = new Dictionary<string, string>();
                data.Add("userCode", userCode);
                socketHome.Emit("leaveMatchingRoom", data);
            }
        }

        public static void StartSearchMatcingBattle(string battleGroupId, string userCode, int questId, int questStageId)
        {
            if (instance != null && instance.socketHomeState == SocketHomeState.Connecting)
            {
                // Clears the previous search's result flag and candidates before asking, so stale
                // entries cannot carry over into the new search.
                instance.isInputedUserCode = false;
                instance.matchingList.Clear();
                Dictionary<string, string> data = new Dictionary<string, string>();
                data.Add("battleGroupId", battleGroupId);
                data.Add("userCode", userCode);
                data.Add("questId", questId.ToString());
                data.Add("questStageId", questStageId.ToString());
                socketHome.Emit("startSearchMatchingBattle", data);
            }
        }

        public static void SendStartMatchingStatus(int questId, int questStageId)
        {
            if (instance != null && instance.socketHomeState == SocketHomeState.Connecting)
            {
                Dictionary<string, string> data = new Dictionary<string, string>();
                data.Add("questId", questId.ToString());
                data.Add("questStageId", questStageId.ToString());
                socketHome.Emit("matchingStatus", data);
            }
        }
        /// <summary>
        /// Emits the same matchingStatus event as SendStartMatchingStatus, but without any quest
        /// fields.
        /// </summary>
        public static void SendEndMatchingStatus()
        {
            if (instance != null && instance.socketHomeState == SocketHomeState.Connecting)
            {
                Dictionary<string, string> data = new Dictionary<string, string>();
                socketHome.Emit("matchingStatus", data);
            }
        }

        private void Awake() {
            instance = this;
        }

        private void Update() {
            // The state machine is stepped before the socket manager's own Update on every frame.
            UpdateSocketManager();
            socketHome.Update();
        }

        private void OnApplicationPause(bool pauseStatus)
        {
            // Both branches act only when the socket is already disconnected. Pausing moves to
            // Closing; resuming clears the user-code flag and restarts from Initialize so that
            // later frames reconnect.
            if (pauseStatus)
            {
                if (!IsConnected())
                {
                    GetInstance().Close();
                    return;
                }
            }
            else {
                if (!IsConnected())
                {
                    isInputedUserCode = false;
                    GetInstance().Initialize();
                }
            }
        }

        /// <summary>
        /// Returns the state machine to its start. Closing and unregistering an open socket here
        /// means UpdateSocketManager will register again and open a fresh connection.
        /// </summary>
        public void Initialize()
        {
            if (socketHome.IsConnected())
            {
                socketHome.SocketClose();
                socketHome.delObserver(this);
            }
            socketHomeState = SocketHomeState.Initialize;
        }
        /// <summary>
        /// Closes unconditionally and leaves the state at Closing, where UpdateSocketManager only
        /// keeps the socket closed. Initialize is needed to reconnect.
        /// </summary>
        public void Close()
        {
            socketHome.SocketClose();
            socketHome.delObserver(this);
            socketHomeState = SocketHomeState.Closing;
        }

        public void OnDestroy()
        {
            socketHome.OnDestroy();
        }

        public void OnApplicationQuit()
        {
            socketHome.OnApplicationQuit();
        }

        private void UpdateSocketManager()
        {
            // Nothing happens before logon or while no home group id has been set.
            if (!Account.Controller.IsLogon() || currentHomeGroupId < 0)
            {
                return;
            }

            switch (socketHomeState)
            {
                case SocketHomeState.Initialize:
                    // SocketCloseが通知された場合
                    socketHome.addObserver(this);
                    // The state stays Initialize. Each following frame registers the observer
                    // again, closes once more while the socket still reports connected, and
                    // connects once it no longer does.
                    if (socketHome.IsConnected())
                    {
                        socketHome.SocketClose();
                        socketHome.delObserver(this);
                        break;
                    }
                    // Leaves Initialize immediately after one connect request, so one attempt is
                    // made per entry into this state.
                    string url = SocketIOSettings.GetLobbyUrl();
                    socketHome.SocketConnect(url);
                    socketHomeState = SocketHomeState.WaitConnect;
                    break;
                case SocketHomeState.WaitConnect:
                    if (socketHome.IsConnected()) {
                        socketHomeState = SocketHomeState.Connecting;
                    }
                    break;
                case SocketHomeState.Connecting:
                    break;
                case SocketHomeState.Closing:
                    // Closing never moves on by itself: it keeps closing any socket that reports
                    // connected until Initialize is called.
                    if (socketHome.IsConnected()) {
                        socketHome.SocketClose();
                        socketHome.delObserver(this);
                    }
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// The login carries only the session id and the home group id; GetHomeGroupId gives -1
        /// when no instance exists.
        /// </summary>
        public void OnConnect()
        {
            Dictionary<string, string> data = new Dictionary<string, string>();
            data.Add("sessionId", Account.Controller.SessionID);
            data.Add("groupId", GetHomeGroupId().ToString());
            socketHome.Emit("login", data);
        }
        public void OnDisconnect()  {}
        public void OnRecieve(string jsonValue)
        {
            // Input that is not a JSON object, or that has a missing or empty type, is ignored.
            IDictionary jsonData = Json.Deserialize(jsonValue) as IDictionary;

            if (jsonData == null || !jsonData.Contains("type"))
            {
                return;
            }
            string type = JsonAccessor.TryGetValueJ(jsonData, "type", string.Empty);
            if (string.IsNullOrEmpty(type))
            {
                return;
            }
            NativeBaseScene scene = GameManager.GetCurrentScene();
            // inputedUserCode is let through without a scene because its handler waits in a
            // coroutine until one exists. Every other type is dropped while no scene is current.
            if (scene == null && !type.Equals("inputedUserCode"))
            {
                return;
            }

            string myUserId = OmGlobalValues.GetInstance().GetMyselfPlayerData().UserId;
            string reciveUserId = JsonAccessor.TryGetValueJ(jsonData, "userId", string.Empty);
            bool isMyMessage = false;
            IDictionary characterList = null;

            if (jsonData.Contains("characterList"))
            {
                characterList = jsonData["characterList"] as IDictionary;
            }

            // A missing userId reads as empty, so such a message counts as someone else's.
            if (myUserId.Equals(reciveUserId))
            {
                isMyMessage = true;
            }

            switch (type)
            {
                case "connected":
                    break;
                case "chatStamp":
                    if (!isMyMessage)
                    {
                        _OnReceiveChatStamp(reciveUserId, jsonData);
                    }
                    break;
                case "moveCharacter":
                    if (!isMyMessage)
                    {
                    }
                    break;
                case "homeGroupCharacterList":
                    break;

                case "addCharacter":
                    // Join and leave notices are checked against the player's own id again inside
                    // their handlers.
                    _OnReceiveAddCharactor(reciveUserId);
                    break;
                case "delCharacter":
                    _OnReceiveRemoveCharactor(reciveUserId);
                    break;
                case "changeCharacterStatus":
                    // A changeCharacterStatus without a characterList object is ignored.
                    if (characterList != null)
                    {
                        _OnReceiveChangeCharactorStatus(characterList);
                    }
                    break;

                case "changeHomeGroup":
                    break;

                // マッチングルームへようこそ
                case "toMatchingRoom":
                    _OnReceiveToMatchingRoom(jsonData);
                    break;
                // ユーザーコードで対戦相手を検索しました
                case "inputedUserCode":
                    _OnReceiveInputedUserCode(jsonData);
                    break;
                // マッチングルームにユーザーが新規参加しました
                case "addMatchingRoom":
                    _OnReceiveAddMatchingRoom(jsonData);
                    break;
                // マッチングルームからユーザーが抜けました
                case "delMatchingRoom":
                    _OnReceiveDelMatchingRoom(jsonData);
                    break;
                // マッチングルームタイムアウト
                case "timeOverMatching":
                    _OnReceiveTimeOverMatching();
                    break;
                // マッチング対戦を始めます
                case "toSearchMatchingBattle":
                    _OnReceiveToMatchingBattle(jsonData);
                    break;

                // メンバーへマッチングステータスの変更
                case "matchingStatus":
                    _OnReceiveMatchingStatus(jsonData);
                    break;

                // エラーが発生しました
                case "error":
                    _OnReceiveError(jsonData);
                    break;

                default:
                    break;
            }
        }

        private void _OnReceiveChatStamp(string userId, IDictionary jsonData)
        {
            NativeBaseScene scene = GameManager.GetCurrentScene();
            int stampId = JsonAccessor.TryGetValueJ(jsonData, "stampId", 0);

            scene.OnReceiveStampForHome(userId, stampId);
        }

        private void _OnReceiveAddCharactor(string userId)
        {
            string myUserId = OmGlobalValues.GetInstance().GetMyselfPlayerData().UserId;
            // 自信の参加は除外
            if (!myUserId.Equals(userId))
            {
                NativeBaseScene scene = GameManager.GetCurrentScene();
                // 他人の参加を送る
                scene.OnReceiveAddPlayerForHome(userId);
            }
        }
        private void _OnReceiveRemoveCharactor(string userId)
        {
            string myUserId = OmGlobalValues.GetInstance().GetMyselfPlayerData().UserId;
            // 自信の退場は除外
            if (!myUserId.Equals(userId))
            {
                NativeBaseScene scene = GameManager.GetCurrentScene();
                // 他人の退場を送る
                scene.OnReceiveRemovePlayerForHome(userId);
            }
        }
        /// <summary>
        /// Each characterList entry is keyed by user id, and the player's own entry is skipped. An
        /// entry with worldX is treated as a move and otherwise one with stampId as a stamp, so a
        /// move wins when both are present.
        /// </summary>
        private void _OnReceiveChangeCharactorStatus(IDictionary characterList)
        {
            NativeBaseScene scene = GameManager.GetCurrentScene();
            string myUserId = OmGlobalValues.GetInstance().GetMyselfPlayerData().UserId;

            // 辞書の全件チェック（対象１件）
            Vector3 position = Vector3.zero;
            // position is reused across entries and its z is never written, so every move is
            // passed with z = 0. A missing worldY reads as 0.
            foreach (string reciveUserId in characterList.Keys)
            {
                // 他人の changeCharacterStatus を送る
                if (!myUserId.Equals(reciveUserId))
                {
                    IDictionary data = characterList[reciveUserId] as IDictionary;
                    // 座標更新
                    if (data.Contains("worldX"))
                    {
                        position.x = JsonAccessor.TryGetValueJ(data, "worldX", 0.0f);
                        position.y = JsonAccessor.TryGetValueJ(data, "worldY", 0.0f);
                        scene.OnReceiveMoveToForHome(reciveUserId, position);
                    }
                    // スタンプ
                    else if (data.Contains("stampId"))
                    {
                        // Int32.Parse throws a FormatException if the stampId text is not an
                        // integer.
                        scene.OnReceiveStampForHome(reciveUserId, Int32.Parse(data["stampId"].ToString()));
                    }
                }
            }
        }

        /// <summary>
        /// Rebuilds matchingList from scratch on each reply. For example, with LoginID "7", an
        /// entry with userId 7 is dropped and one with userId 42 is stored under key 42; a second
        /// entry for 42 overwrites the first.
        /// </summary>
        private void _OnReceiveInputedUserCode(IDictionary jsonData)
        {
            isInputedUserCode = true;

            matchingList.Clear();

            // matchingList がクライアントに送られてきたとき、matchingListに格納する
            IDictionary matchingUserList = jsonData["matchingList"] as IDictionary;
            // 辞書の全件チェック
            foreach (string reciveUserId in matchingUserList.Keys)
            {
                IDictionary data = matchingUserList[reciveUserId] as IDictionary;
                int userId = JsonAccessor.TryGetValueJ(data, "userId", 0);
                // 同一UserId、自分とのマッチング拒否
                if (userId == 0 || Account.Controller.LoginID.Equals(userId.ToString()))
                {
                    continue;
                }

                // The entry is stored as JSON text, not as the parsed dictionary.
                string userData = Json.Serialize(data);
                matchingList[userId] = userData;
            }

            // Delivery to the scene goes through a coroutine because OnRecieve lets this message
            // through even when no scene is current.
            StartCoroutine(receiveInputedUserCode(jsonData));
        }

        /// <summary>
        /// Waits at least one frame, then polls every frame until a current scene exists and hands
        /// it the original message exactly once.
        /// </summary>
        private IEnumerator receiveInputedUserCode(IDictionary jsonData)
        {
            while (true)
            {
                yield return null;
                NativeBaseScene curretnScene = GameManager.GetCurrentScene();
                if (curretnScene != null)
                {
                    curretnScene.OnReceiveMatchingRequest(jsonData);
                    break;
                }
            }
            yield break;
        }

        private void _OnReceiveToMatchingRoom(IDictionary jsonData)
        {
            NativeBaseScene scene = GameManager.GetCurrentScene();
            scene.OnReceiveToMatchingRoom(jsonData);
        }

        /// <summary>
        /// A nonzero userId inside addMatchingUser adds or replaces that candidate. The scene is
        /// notified either way, even when the key is absent.
        /// </summary>
        private void _OnReceiveAddMatchingRoom(IDictionary jsonData)
        {
            // matchingList がクライアントに送られてきたとき、matchingListに格納する
            if (jsonData.Contains("addMatchingUser"))
            {
                IDictionary addMatchingUser = jsonData["addMatchingUser"] as IDictionary;
                int userId = JsonAccessor.TryGetValueJ(addMatchingUser, "userId", 0);
                if (userId != 0)
                {
                    string userData = Json.Serialize(addMatchingUser);
                    matchingList[userId] = userData;
                }
            }

            NativeBaseScene scene = GameManager.GetCurrentScene();
            scene.OnReceiveAddMatchingRoom(jsonData);
        }

        /// <summary>
        /// Removing an id that is not in the list does nothing, and the scene is notified either
        /// way.
        /// </summary>
        private void _OnReceiveDelMatchingRoom(IDictionary jsonData)
        {
            if (jsonData.Contains("delMatchingUser"))
            {
                IDictionary delMatchingUser = jsonData["delMatchingUser"] as IDictionary;
                int userId = JsonAccessor.TryGetValueJ(delMatchingUser, "userId", 0);
                if (userId != 0)
                {
                    matchingList.Remove(userId);
                }
            }

            NativeBaseScene scene = GameManager.GetCurrentScene();
            scene.OnReceiveDelMatchingRoom(jsonData);
        }

        /// <summary>
        /// Resets the same matching state that a new search resets, then tells the scene.
        /// </summary>
        private void _OnReceiveTimeOverMatching()
        {
            isInputedUserCode = false;
            matchingList.Clear();

            NativeBaseScene scene = GameManager.GetCurrentScene();
            scene.OnReceiveTimeOverMatching();
        }

        /// <summary>
        /// Missing fields fall back to an empty battleGroupId and quest ids of 0.
        /// </summary>
        private void _OnReceiveToMatchingBattle(IDictionary jsonData)
        {
            NativeBaseScene scene = GameManager.GetCurrentScene();
            string battleGroupId = JsonAccessor.TryGetValueJ(jsonData, "battleGroupId", string.Empty);
            int questId = JsonAccessor.TryGetValueJ(jsonData, "questId", 0);
            int questStageId = JsonAccessor.TryGetValueJ(jsonData, "questStageId", 0);
            scene.OnReceiveToMatchingBattle(battleGroupId, questId, questStageId);
        }

        /// <summary>
        /// isEnable must be exactly 1 to count as on. Any other value, including a missing field
        /// read as 0, switches the user's status off.
        /// </summary>
        private void _OnReceiveMatchingStatus(IDictionary jsonData)
        {
            NativeBaseScene scene = GameManager.GetCurrentScene();
            string reciveUserId = JsonAccessor.TryGetValueJ(jsonData, "userId", string.Empty);
            bool isEnable = JsonAccessor.TryGetValueJ(jsonData, "isEnable", 0) == 1 ? true : false;

            if (isEnable)
            {
                int questId = JsonAccessor.TryGetValueJ(jsonData, "questId", 0);
                int questStageId = JsonAccessor.TryGetValueJ(jsonData, "questStageId", 0);
                string questName = JsonAccessor.TryGetValueJ(jsonData, "questName", string.Empty);
                string userCode = JsonAccessor.TryGetValueJ(jsonData, "userCode", string.Empty);
                scene.OnReceiveMatchingStatusOn(reciveUserId, questName, userCode);
            }
            else
            {
                scene.OnReceiveMatchingStatusOff(reciveUserId);
            }
        }

        /// <summary>
        /// A missing error_code reads as 0 and falls through to the default branch.
        /// </summary>
        private void _OnReceiveError(IDictionary jsonData)
        {
            int errorCode = JsonAccessor.TryGetValueJ(jsonData, "error_code", 0);
            switch (errorCode)
            {
                // This group hands the whole message to the scene without touching local state.
                case 3001:
                case 3002:
                case 3003:
                case 3004:
                case 3005:
                case 3006:
                case 3007:
                case 3008:
                case 3009:
                case 3010:
                case 3011:
                case 3012:
                case 1029:
                case 400:
                case 1018:
                case 1023:
                case 1038:
                {
                    NativeBaseScene scene = GameManager.GetCurrentScene();
                    scene.OnReceiveError(jsonData);
                }
                break;
                case 1028:
                case 1002:
                // These two codes also drop the search result flag and the candidate list, and
                // they pass the scene only the numeric code.
                this.isInputedUserCode = false;
                matchingList.Clear();
                NativeBaseScene currentScene = GameManager.GetCurrentScene();
                currentScene.OnReceiveError(errorCode);
                break;
                default:
                    // Any other code opens a dialog only if the dialog manager knows it; unknown
                    // codes are ignored.
                    if (OmErrorDialogManager.HasErrorCode(errorCode))
                    {
                        OmErrorDialogManager.Open(errorCode, jsonData);
                    }
                    break;
            }
        }
        public void OnError(string msg)
        {
        }

        /// <summary>
        /// Any two HomeSocketManager objects compare equal regardless of their state.
        /// </summary>
        public override bool Equals(object o)
        {
            return o is HomeSocketManager;
        }
   }
}
