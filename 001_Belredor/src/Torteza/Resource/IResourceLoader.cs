/*
 * Lets code treat either loader alike, reading its state, its bytes or a texture made from them,
 * which is ARGB4444 unless another format is passed.
 */
using UnityEngine;

namespace Torteza.Resource
{
	/// <summary>
	/// ファイル読み込み (FileDownLoader, FileLocalAsyncLoader) の共通部分.
	/// </summary>
	public interface IResourceLoader
	{
		bool IsDone { get; }
		bool IsError { get; }
		byte[] Bytes { get; }
		void Dispose();
		string GetFilePath();
		Texture2D CreateImageTexture(TextureFormat format = TextureFormat.ARGB4444);
	}
}
