using UnityEngine;

/// <summary>
/// 装備セットに保存確認ポップアップの表示クラス.
/// </summary>
public class PopupMainSaveConfirm : MonoBehaviour {

	/// <summary>
	/// Decideボタン押下時のコールバック.
	/// </summary>
	[HideInInspector]
	public System.Action callbackDecide;
	/// <summary>
	/// Called by OnCancelButton; null means the press does nothing.
	/// </summary>
	[HideInInspector]
	public System.Action callbackCancel;

	/// <summary>
	/// 保存する確認ポップアップ OKボタン.
	/// </summary>
	public void OnDecideButton()
	{
		// Both buttons only forward to the callbacks set by the caller; closing the popup is the
		// caller's job.
		if ( callbackDecide != null )
		{
			callbackDecide();
		}
	}

	/// <summary>
	/// 保存する確認ポップアップ Cancelボタン.
	/// </summary>
	public void OnCancelButton()
	{
		if ( callbackCancel != null )
		{
			callbackCancel();
		}
	}
}
