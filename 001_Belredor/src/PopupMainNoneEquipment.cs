using UnityEngine;

/// <summary>
/// 装備なし画面の表示クラス.
/// </summary>
public class PopupMainNoneEquipment : MonoBehaviour {

	/// <summary>
	/// 無い時は武具ボタンでウインドウを閉じる.
	/// </summary>
	[HideInInspector]
	public System.Action callbackClose;

	/// <summary>
	/// 武具がないポップアップクローズボタン.
	/// </summary>
	public void OnCloseButton()
	{
		// Closing is left to the caller; with no callback set the button does nothing.
		if ( callbackClose != null )
		{
			callbackClose();
		}
	}
}
