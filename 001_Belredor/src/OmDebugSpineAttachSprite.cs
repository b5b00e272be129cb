using UnityEngine;
using Spine.Unity.Modules;

/// <summary>
/// コードでアタッチする
/// </summary>
public class OmDebugSpineAttachSprite : MonoBehaviour
{

	/// <summary>
	/// アタッチするスロット名
	/// </summary>
	public string slotName;
	
	/// <summary>
	/// アタッチするスプライト
	/// </summary>
	public Sprite sprite;

	/// <summary>
	/// 一回だけ実行する判定
	/// </summary>
	private bool isFirstUpdate = true;

	void Start()
	{
	}
	
	/// <summary>
	/// スロットにスプライトをアタッチする
	/// </summary>
	void AddUnitySprite()
	{
		var spine = GetComponent<Spine.Unity.SkeletonAnimation>();

		if (spine != null && this.sprite != null)
		{
			// Shader name is passed as is; the returned attachment is not kept.
			var atta = spine.skeleton.AttachUnitySprite(slotName, sprite, "Unlit/Transparent Colored");
		}
	}

	/// <summary>
	/// 更新時
	/// </summary>
	void Update()
	{
		// Attaching is deferred to the first Update, after Start of other components.
		if (this.isFirstUpdate)
		{
			this.AddUnitySprite();
			this.isFirstUpdate = false;
		}
	}
}
