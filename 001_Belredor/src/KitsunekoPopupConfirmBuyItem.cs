/*
 * Purchase confirmation for one shop entry. Boot shows the current total coin count and what would
 * remain after paying the entry's price, and the decide and cancel buttons forward to callbacks
 * set by the opener, with decide passing the stored entry.
 */
using UnityEngine;
using System;

/// <summary>
/// のここの御利益アイテムを購入する確認用ポップアップ.
/// </summary>
public class KitsunekoPopupConfirmBuyItem : MonoBehaviour {

	#region inspector

	/// <summary>購入前の魔法玉</summary>
	[SerializeField]
	private UILabel beforeMagatamaLabel;
	/// <summary>購入後の魔法玉</summary>
	[SerializeField]
	private UILabel afterMagatamaLabel;

	#endregion

	/// <summary>キャンセル処理用コールバック</summary>
	[HideInInspector]
	public Action callbackCancel;
	/// <summary>購入処理用コールバック</summary>
	[HideInInspector]
	public Action<VipShopList> callbackDecide;

	/// <summary>購入対象御利益アイテム情報</summary>
	private VipShopList shopData;

	/// <summary>
	/// 表示するデータをセットする
	/// </summary>
	/// <param name="_shop">御利益アイテムデータ</param>
	public void Boot(VipShopList _shop){
		shopData = _shop;
		
		beforeMagatamaLabel.text = Header.GetInstance().GetTotalCoin().ToString();
		// The remainder is a plain subtraction with no lower bound, e.g. 500 owned and a price of
		// 120 shows 380.
		int afterCount = Header.GetInstance().GetTotalCoin() - _shop.chargedCount;
		afterMagatamaLabel.text = afterCount.ToString();
	}

	/// <summary>
	/// 決定ボタンのタッチ
	/// </summary>
	public void OnDecideButton(){
		if (callbackDecide != null){
			callbackDecide(shopData);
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
