/*
 * Wraps a SocketIOComponent for one server connection and fans its events out to registered
 * observers. SocketConnect points the socket at a URL and binds connect, subscribe, error and
 * disconnect to the matching On methods, each of which calls every observer in turn. Subscribe and
 * error payloads have their value field decrypted first. Emit with values adds default fields,
 * encrypts the JSON and sends it with an IV. The class is not a MonoBehaviour, so its owner must
 * call Update, OnDestroy and OnApplicationQuit.
 */
using AvoEx;
using SocketIO;
using System;
using System.Collections.Generic;
using System.Text;

namespace Torteza.SocketIO{
    public class SocketIOManager{
        private bool isConnect;
        private string url;
        private SocketIOComponent socket;
        public SocketIOManager(){
            socket = new SocketIOComponent();
            socket.Init();
        }

        #region 소켓 설정
        /** 소켓 서버 접속 **/
        private List<IReceiveMessageObserver> observers = new List<IReceiveMessageObserver>();

        /// <summary>
        /// Connecting again to the URL already connected returns true without touching the socket.
        /// A different URL closes the current connection before the socket is re-initialised, and
        /// any exception yields false.
        /// </summary>
        public bool SocketConnect(string url){
            try{
                if (socket == null){
                    socket = new SocketIOComponent();
                }else
                if (socket.IsConnected){
                    if (this.url.Equals(url)){
                        return true;
                    }
                    socket.Close();
                }
                socket.SetUrl(url);
                socket.Init();
                this.url = url;
                socket.On("connect", OnConnect);
                socket.On("subscribe", OnRecieve);
                socket.On("error", OnError);
                socket.On("disconnect", OnDisconnect);
                socket.Connect();
            }catch (Exception e){
                return false;
            }
            return true;
        }

        /** 소켓 서버 접속 종료 **/
        public bool SocketClose(){
            try{
                if (socket != null){
                    socket.Close();
                }
            }catch (Exception e){
                return false;
            }
            return true;
        }

        /** 소켓 서버 접속 상태 **/
        public bool IsConnected(){
            if (socket == null){
                return false;
            }
            // The Socket.IO flag and the WebSocket flag must both be set for the connection to
            // count as open.
            return socket.IsConnected && socket.IsWsConnected;
        }
        #endregion

        #region METHOD : 패킷 전송
        public void Emit(string type){
            // Messages are dropped silently while disconnected.
            if (!IsConnected()){
                return;
            }

            socket.Emit(type);
        }

        public void Emit(string type, Dictionary<string, string> values){
            if (!IsConnected()){
                return;
            }

            //앱 버전
            if (!values.ContainsKey("appVer")){
                values.Add("appVer", "1.0.1");
            }

            //세션아이디
            if (!values.ContainsKey("sessionId")){
                values.Add("sessionId", Account.Controller.SessionID);
            }

            //유저아이디
            if (!values.ContainsKey("userId")){
                values.Add("userId", Account.Controller.LoginID);
            }

            //시간
            if (!values.ContainsKey("time")){
                long time = GetUnixTime();
                values.Add("time", time.ToString());
            }

            //signature 값 만듦
            StringBuilder plainsignature = new StringBuilder();
            foreach (var v in values){
                plainsignature.Append(v.Key + "=" + v.Value);
            }

            //데이터 암호화
            JSONObject jsObject = new JSONObject(values);
            Dictionary<string, string> valuesEncrypted = new Dictionary<string, string>(){
                                                { "params", AesEncryptor.Encrypt(jsObject.ToString()) },
                                                { "IV", Encoding.UTF8.GetString(AesEncryptor.GenerateIV()) }
                                            };

            JSONObject eparams = new JSONObject(valuesEncrypted);
            socket.Emit(type, eparams);
        }
        #endregion

        #region METHOD : Client EventHandler
        public void clearObserver(){
            observers.Clear();
        }

        public void addObserver(IReceiveMessageObserver observer){
            // Adding the same observer twice has no effect.
            if (!observers.Contains(observer)){
                observers.Add(observer);
            }
        }

        public void delObserver(IReceiveMessageObserver observer){
            observers.Remove(observer);
        }

        public void OnConnect(SocketIOEvent sioe){
            foreach (var observer in observers){
                observer.OnConnect();
            }
        }

        public void OnRecieve(SocketIOEvent sioe){
            //data 내부의 값 복호하
            String jsonVal = AesEncryptor.DecryptString(sioe.data.GetField("value").str);

            foreach (var observer in observers){
                observer.OnRecieve(jsonVal);
            }
        }

        public void OnError(SocketIOEvent sioe){
            String jsonVal = AesEncryptor.DecryptString(sioe.data.GetField("value").str);
            foreach (var observer in observers){
                observer.OnError(jsonVal);
            }
        }

        public void OnDisconnect(SocketIOEvent sioe){
            foreach (var observer in observers){
                observer.OnDisconnect();
            }
        }
        #endregion

        #region METHOD : 기타 메소드
        private string getCurrentTimeValue(){
            return DateTime.Now.ToString() + "." + DateTime.Now.Millisecond;
        }

        private static DateTime UNIX_EPOCH = new DateTime(1970, 1, 1, 0, 0, 0, 0);
        private long GetUnixTime(){
            // Local time is converted to UTC, and the whole seconds since the Unix epoch are
            // returned with the fraction truncated: 90.7 seconds becomes 90.
            DateTime utcNow = DateTime.Now;
            utcNow = utcNow.ToUniversalTime();
            return (long)(utcNow - UNIX_EPOCH).TotalSeconds;
        }
        #endregion

        #region MonoBehaviour 핸들러 생성
        public void Update(){
            // Forwards the owner's per-frame call to the socket.
            socket.Update();
        }

        public void OnDestroy(){
            socket.OnDestroy();
        }

        public void OnApplicationQuit(){
            socket.OnApplicationQuit();
        }
        #endregion
    }
}
