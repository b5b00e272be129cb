/*
 * A two-button popup with no content of its own: decide and cancel each invoke the matching public
 * callback if one is assigned, and otherwise the press is ignored.
 */
using UnityEngine;
using System;

/// <summary>
/// おつきうらら用汎用ボタンのみの確認用ポップアップ.
/// </summary>
public class KitsunekoPopupOnlyButton : MonoBehaviour {
	
	#region property

	/// <summary>決定用のコールバック</summary>
	[HideInInspector]
	public Action callbackDecide;
	/// <summary>キャンセル処理用のコールバック</summary>
	[HideInInspector]
	public Action callbackCancel;
	
	#endregion

	/// <summary>
	/// 決定ボタンのタッチ
	/// </summary>
	public void OnDecideButton(){
		if (callbackDecide != null){
			callbackDecide();
		}
	}

	/// <summary>
	/// キャンセルボタンのタッチ
	/// </summary>
	public void OnCancelButton(){
		if (callbackCancel != null){
			callbackCancel();
		}
	}
}
