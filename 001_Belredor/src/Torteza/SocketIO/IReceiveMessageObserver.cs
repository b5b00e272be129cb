namespace Torteza.SocketIO{
    /// <summary>
    /// SocketIOManager から接続・受信・エラー・切断を受け取る側.
    /// </summary>
    public interface IReceiveMessageObserver{
        void OnConnect();
        /** jsonValue : 復号済みの JSON 文字列 **/
        void OnRecieve(string jsonValue);
        void OnError(string jsonValue);
        void OnDisconnect();
    }
}
