using UnityEngine;
using System.Collections;
using Torteza.Resource;
using Belredor.Avatar;
using System.Collections.Generic;
using Belredor.Data;

/// <summary>
/// アイテムの画像用の処理
/// </summary>
public class OmIconTextureAttach : MonoBehaviour
{
	/// <summary>
	///　画像を取得するテクスチャー
	/// </summary>
	[SerializeField]
	private UITexture texture;
	
	/// <summary>
	/// The file loader.
	/// </summary>
	private AesBaseFileLoader fileLoader;
	
	/// <summary>
	/// The is done.
	/// </summary>
	private bool isDone;
	
	/// <summary>
	/// The callback done.
	/// </summary>
	private System.Action callbackDone;

	private bool isDestroyed;
	
	/// <summary>
	/// Raises the destroy event.
	/// </summary>
	void OnDestroy()
	{
		// The loader is disposed so its asset is freed. isDestroyed makes any later loader
		// callback do nothing.
		if (this.fileLoader != null)
		{
			this.fileLoader.Dispose(true);
			this.fileLoader = null;
		}
		
		this.isDone = false;

		this.isDestroyed = true;
	}

	/// <summary>
	/// Raises the awake event.
	/// </summary>
	void Awake()
	{
		if (this.texture == null)
		{
			this.texture = base.GetComponent<UITexture>();
		}
	}
	
	/// <summary>
	/// Raises the start event.
	/// </summary>
	void Start()
	{
		// 既に取得済みだった場合は、直接指定する.
		if (this.texture != null && this.fileLoader != null && this.fileLoader.IsDone())
		{
			this.texture.mainTexture = this.fileLoader.GetImage();
		}
	}
	
	/// <summary>
	/// Load the specified itemInfo and callback.
	/// </summary>
	/// <param name="itemInfo">Item info.</param>
	/// <param name="callback">Callback.</param>
	public void Load(IDictionary itemInfo, System.Action callback = null)
	{
		// Any earlier load is disposed before replacing it, so only the newest request fills the
		// texture.
		if (this.fileLoader != null)
		{
			this.fileLoader.Dispose(true);
			this.fileLoader = null;
		}
		
		// ロード完了時のコール登録.
		this.callbackDone = callback;
		
		this.fileLoader = OmIconImageManager.LoadItemAsync(itemInfo, false, this.OnDoneLoadTexture);
		// Turns the component back on, because Update sets enabled to false after it finishes.
		this.enabled = true;
		this.isDone = false;
	}

	/// <summary>
	/// テクスチャ画像ロード完了時、呼ばれます。
	/// </summary>
	/// <param name="result">ロード結果です。</param>
	/// <param name="doneLoader">DDLoader.</param>
	private void OnDoneLoadTexture(bool result, AesBaseFileLoader doneLoader)
	{
		// The callback can arrive after destruction, and it must not touch the texture or call
		// callbackDone then.
		if (this.isDestroyed)
		{
			return;
		}

		if (this.texture == null)
		{
			this.texture = this.GetComponent<UITexture>();
		}
		if (result && doneLoader != null && !doneLoader.IsError() && this.texture != null)
		{
			this.texture.mainTexture = doneLoader.GetImage();
		}
		
		// callbackDone runs whether or not the load succeeded.
		if (this.callbackDone != null)
		{
			this.callbackDone();
		}
		
		// ロード完了.
		this.isDone = true;
	}
	
	/// <summary>
	/// Determines if this instance is done.
	/// </summary>
	/// <returns><c>true</c> if this instance is done; otherwise, <c>false</c>.</returns>
	public bool IsDone()
	{
		return isDone;
	}
	
	/// <summary>
	/// Update this instance.
	/// </summary>
	void Update()
	{
		// Polling backs up the callback. Whichever of the two sees completion first sets isDone.
		if (!this.isDone)
		{
			if (this.fileLoader != null)
			{
				if (this.fileLoader.IsDone())
				{
					if (!this.fileLoader.IsError() && this.texture != null)
					{
						this.texture.mainTexture = this.fileLoader.GetImage();
					}
					this.isDone = true;

					this.enabled = false;
				}
			}
		}
	}
}
