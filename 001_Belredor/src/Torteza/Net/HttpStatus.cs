namespace Torteza.Net
{
	/// <summary>
	/// Http 通信の状態.
	/// </summary>
	public enum HttpStatus
	{
		NONE,				// 未通信
		COMMUNICATING,		// 通信中
		OK,					// 成功
		ERROR_ROUTE,		// 経路エラー (空の応答・キャンセル)
		ERROR_SERVER,		// サーバーエラー (WWW.error あり)
		ERROR_TIME_OUT,		// タイムアウト
		ERROR_APP,			// アプリ側の例外
	}
}
