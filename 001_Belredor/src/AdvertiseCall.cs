using UnityEngine;
using System.Collections;
using System.Collections.Generic;

/// <summary>
/// 広告、計測コールのクラス
/// </summary>
public class AdvertiseCall
{
	/// <summary>
	/// キー情報
	/// </summary>
	const string KEY_BOOT_FIRST_DATE = "boot_first_date";
	
	/// <summary>
	/// 初期化クラスです。
	/// </summary>
	public AdvertiseCall()
	{
		// 最初に呼ばれる処理
		this.IsFirstBoot = false;

	}
	
	/// <summary>
	/// 最初に起動したかどうか
	/// </summary>
	/// <value><c>true</c> if this is el first boot; otherwise, <c>false</c>.</value>
	public bool IsFirstBoot
	{
		get;
		private set;
	}
	
	/// <summary>
	/// 広告連携の開始
	/// </summary>
	/// <returns>The ads.</returns>
	public IEnumerator StartAds()
	{
		// Starts the Adjust SDK; IsFirstBoot stays false from the constructor.
		OmAdjust.SetAdjust();
		yield break;
	}


	/// <summary>
	/// 課金時の処理
	/// </summary>
	/// <param name="productId">Product identifier.</param>
	/// <param name="price">Price.</param>
	/// <param name="currency">Currency.</param>
	public static void TrackPurchase(string productId, double price, string currency = "JPY")
	{
		// Adjustに通知.
		OmAdjust.SetRevenueAdjust(price, currency);

		// PlayerInfoにも支払い記録.
		Belredor.PlayerInfo.AddPayment(price);
	}
}
