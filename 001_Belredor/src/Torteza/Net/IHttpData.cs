using UnityEngine;

namespace Torteza.Net
{
	/// <summary>
	/// Http.Request が返す通信データ (実体は Http.HttpData).
	/// </summary>
	public interface IHttpData
	{
		int Progress { get; }				// 0～100
		HttpStatus Status { get; }
		string ErrorString { get; }
		byte[] Bytes { get; }
		string Text { get; }
		Texture2D Image { get; set; }		// 受け取った側が null にして手放す
	}
}
