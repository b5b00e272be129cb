/*
 * Shows one purchasable entry's name and price, and when its decide button is pressed it hands
 * that same entry back to the callback given to Boot; before Boot the button does nothing.
 */
using UnityEngine;
using System;

/// <summary>
/// 御利益アイテム項目.
/// </summary>
public class BonusExtensionItem : MonoBehaviour {

	#region inspector

	/// <summary>項目名</summary>
	[SerializeField]
	private UILabel extensionNameLabel;
	/// <summary>項目値段</summary>
	[SerializeField]
	private UILabel extensionPriceLabel;

	#endregion

	/// <summary>購入対象御利益アイテム情報</summary>
	private VipShopList shop;
	private Action<VipShopList> callbackDecide;

	/// <summary>
	/// 表示内容をセットする
	/// </summary>
	/// <param name="shopData">御利益アイテム情報</param>
	/// <param name="callback">決定ボタンコールバック</param>
	public void Boot(VipShopList shopData, Action<VipShopList> callback){
		shop = shopData;
		callbackDecide = callback;

		extensionNameLabel.text = shop.itemName;
		// Prints the price with digit grouping and no decimals, e.g. 12345 becomes 12,345 where
		// the current culture groups with commas.
		extensionPriceLabel.text = string.Format("{0:#,0}", shop.chargedCount);
	}

	/// <summary>
	/// 決定ボタンタッチ
	/// </summary>
	public void OnDecideButton(){
		if (callbackDecide != null){
			callbackDecide(shop);
		}
	}
}
