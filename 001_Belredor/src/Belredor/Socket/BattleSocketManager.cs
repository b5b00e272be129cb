/*
 * Keeps one socket connection for a battle and relays its messages to the current scene. Awake
 * publishes the component as the static instance that the accessors read. The connection itself
 * lives in a static SocketIOManager shared by every instance, and Update, OnDestroy and
 * OnApplicationQuit forward Unity's lifecycle to it. UpdateSocketManager steps a four-state
 * machine from connect request to live connection. OnConnect logs in with the session, battle type
 * and group id, and OnRecieve parses incoming JSON and dispatches stamps and errors to the scene.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using Torteza.SocketIO;
using MiniJSON;
using Torteza;
using Belredor;

using Belredor.Data;

namespace Belredor.Socket
{
    public class BattleSocketManager : MonoBehaviour, IReceiveMessageObserver
    {
        /// <summary>
        /// Set in Awake and read by every accessor; null until a component has woken.
        /// </summary>
        private static BattleSocketManager instance = null;

        /// <summary>
        /// Static, so the connection outlives any single component and is shared by every instance
        /// of this class.
        /// </summary>
        public static SocketIOManager socketBattle = new SocketIOManager();

        // バトルあいさつSocket状態
        public enum SocketBattleState
        {
            Initialize,
            WaitConnect,
            Connecting,
            Closing,
        }

        [SerializeField] private SocketBattleState socketBattleState;
        [SerializeField] private int currentBattleType = -1;        // 挑戦しているバトルの種類
        /// <summary>
        /// -1 means no battle. UpdateSocketManager stays idle while the group id is negative, and
        /// the getters also return -1 when no instance exists.
        /// </summary>
        [SerializeField] private int currentBattleGroupId = -1;     // 挑戦しているバトルのID

        private BattleSocketManager()
        {
        }

        public static BattleSocketManager GetInstance()
        {
            return instance;
        }

        /// <summary>
        /// Writes to the static instance rather than to this object, and does nothing before Awake
        /// has run.
        /// </summary>
        public void CurrentBattleGroupId(int groupId)
        {
            if (instance != null && groupId != instance.currentBattleGroupId)
            {
                instance.currentBattleGroupId = groupId;
            }
        }
        public int GetBattleGroupId()
        {
            if (instance != null)
            {
                return instance.currentBattleGroupId;
            }
            return -1;
        }
        public void CurrentBattleType(int type)
        {
            if (instance != null && type != instance.currentBattleType)
            {
                instance.currentBattleType = type;
            }
        }
        public int GetBattleType()
        {
            if (instance != null)
            {
                return instance.currentBattleType;
            }
            return -1;
        }

        public void SendStampMessage(PlayerData.PlayerSex sex, int stampNumber)
        {
            // Emits only while the state is Connecting; in any other state the stamp is dropped
            // without error.
            if (instance != null && instance.socketBattleState == SocketBattleState.Connecting)
            {
                Dictionary<string, string> data = new Dictionary<string, string>();
                data.Add("stampId", stampNumber.ToString());
                socketBattle.Emit("chatStamp", data);
            }
        }

        private void Awake() {
            instance = this;
        }

        private void Update() {
            socketBattle.Update();
        }

        public void OnDestroy()
        {
            socketBattle.OnDestroy();
        }

        public void OnApplicationQuit()
        {
            socketBattle.OnApplicationQuit();
        }

        private void UpdateSocketManager()
        {
            // Does nothing until the account is logged on and a battle group id of 0 or more is
            // set.
            if (!Account.Controller.IsLogon() || currentBattleGroupId < 0)
            {
                return;
            }

            switch (socketBattleState)
            {
                case SocketBattleState.Initialize:
                    // SocketCloseが通知された場合
                    socketBattle.addObserver(this);
                    // A socket still open from an earlier session is closed first. Closing then
                    // waits for it to drop before coming back here to reconnect.
                    if (socketBattle.IsConnected())
                    {
                        socketBattle.SocketClose();
                        socketBattleState = SocketBattleState.Closing;
                        break;
                    }
                    // This is reached only when no connection exists, so each pass through
                    // Initialize makes exactly one connect attempt before moving to WaitConnect.
                    string url = SocketIOSettings.GetBattleUrl();
                    socketBattle.SocketConnect(url);
                    socketBattleState = SocketBattleState.WaitConnect;
                    break;
                case SocketBattleState.WaitConnect:
                    // Advances only once the manager reports the connection; until then the state
                    // is checked again on the next call.
                    if (socketBattle.IsConnected()) {
                        socketBattleState = SocketBattleState.Connecting;
                    }
                    break;
                // Steady state. SendStampMessage sends only while the machine is here.
                case SocketBattleState.Connecting:
                    break;
                case SocketBattleState.Closing:
                    if (!socketBattle.IsConnected()) {
                        socketBattleState = SocketBattleState.Initialize;
                    }
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// Called after the socket connects. The login carries the current battle type and group
        /// id, and either one is sent as -1 if it is unset.
        /// </summary>
        public void OnConnect()
        {
            Dictionary<string, string> data = new Dictionary<string, string>();
            data.Add("sessionId", Account.Controller.SessionID);
            data.Add("battleType", GetBattleType().ToString());
            data.Add("battleGroupId", GetBattleGroupId().ToString());
            socketBattle.Emit("login", data);
        }
        public void OnDisconnect()  {}
        public void OnRecieve(string jsonValue)
        {
            // Anything that is not a JSON object with a type key is ignored, and so is every
            // message that arrives while no scene is current.
            IDictionary jsonData = Json.Deserialize(jsonValue) as IDictionary;

            if (jsonData == null || !jsonData.Contains("type"))
            {
                return;
            }
            NativeBaseScene scene = GameManager.GetCurrentScene();
            if (scene == null)
            {
                return;
            }

            string type = JsonAccessor.TryGetValueJ(jsonData, "type", string.Empty);
            if (string.IsNullOrEmpty(type))
            {
                return;
            }

            // A message counts as the player's own when its userId equals the local UserId. A
            // missing userId reads as an empty string.
            string myUserId = OmGlobalValues.GetInstance().GetMyselfPlayerData().UserId;
            string reciveUserId = JsonAccessor.TryGetValueJ(jsonData, "userId", string.Empty);
            bool isMyMessage = false;
            IDictionary characterList = null;

            if (jsonData.Contains("characterList"))
            {
                characterList = jsonData["characterList"] as IDictionary;
            }

            if (myUserId.Equals(reciveUserId))
            {
                isMyMessage = true;
            }

            switch (type)
            {
                case "connected":
                    break;
                case "chatStamp":
                    // The player's own stamps are skipped here, so only other players' stamps
                    // reach the scene.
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
                    break;
                case "delCharacter":
                    break;
                case "changeCharacterStatus":
                    if (characterList != null)
                    {
                    }
                    break;

                case "changeHomeGroup":
                    break;

                // バトルがタイムアウトを迎えました
                case "expiredBattle":
                    // A timeout is reported through the same path as a server error, passing the
                    // whole message to the scene.
                    _OnReceiveError(jsonData);
                    break;

                // エラーが発生しました
                case "error":
                    _OnReceiveError(jsonData);
                    break;

                default:
                    break;
            }
        }

        public void OnError(string jsonValue) {}

        private void _OnReceiveChatStamp(string userId, IDictionary jsonData)
        {
            // Relies on OnRecieve having already checked for a current scene. A missing stampId is
            // passed as 0.
            NativeBaseScene scene = GameManager.GetCurrentScene();
            int stampId = JsonAccessor.TryGetValueJ(jsonData, "stampId", 0);

            scene.OnReceiveStampForHome(userId, stampId);
        }

        private void _OnReceiveError(IDictionary jsonData)
        {
            NativeBaseScene scene = GameManager.GetCurrentScene();
            scene.OnReceiveError(jsonData);
        }

        /// <summary>
        /// Any two BattleSocketManager objects compare equal whatever their state, so Equals-based
        /// lookups or removals match whichever instance is present.
        /// </summary>
        public override bool Equals(object o)
        {
            return o is BattleSocketManager;
        }
	}
}
