using UnityEngine;
using com.adjust.sdk;

/// <summary>
/// 広告：トラッキングツール：Adjustのクラス
/// </summary>
public class OmAdjust
{
	/// <summary>
	/// The enum values index eventToken, so the order here must match that array.
	/// </summary>
	public enum EVENT_TOKEN_INDEX
	{
		PURCHASE,	// 初回決済時
		TUTORIAL,	// チュートリアル実行時
	}

	/// <summary>
	/// The app token.
	/// </summary>
	private static string appToken = "YOUR_ADJUST_APP_TOKEN";
	
	/// <summary>
	/// The event token.
	/// </summary>
	private static string[] eventToken = new string[]{"YOUR_PURCHASE_EVENT_TOKEN", "YOUR_TUTORIAL_EVENT_TOKEN"};
	
	/// <summary>
	/// Sets the Adjust.
	/// </summary>
	public static void SetAdjust()
	{
		// Initializing the library
		AdjustConfig config = new AdjustConfig(appToken, AdjustEnvironment.Production);
		// Sends in the background and opens deferred deep links. The Production environment is
		// fixed here.
		config.setSendInBackground(true);
		config.setLaunchDeferredDeeplink(true);
		Adjust.start(config);
	}
	
	
	/// <summary>
	/// 課金発生時に呼ばれます。
	/// </summary>
	/// <param name="price">Price.</param>
	/// <param name="currency">Currency.</param>
	public static void SetRevenueAdjust(double price, string currency)
	{
		// Every purchase is tracked with the PURCHASE token, whatever the product.
		AdjustEvent adjustEvent = new AdjustEvent(eventToken[(int)EVENT_TOKEN_INDEX.PURCHASE]);
		adjustEvent.setRevenue(price, currency);
		Adjust.trackEvent(adjustEvent);
	}
	
	/// <summary>
	/// Sets the Adjust event.
	/// </summary>
	/// <param name="index">Index.</param>
	public static void SetAdjustEvent(EVENT_TOKEN_INDEX index)
	{
		// An index outside the enum range throws IndexOutOfRangeException.
		AdjustEvent adjustEvent = new AdjustEvent(eventToken[(int)index]);
		Adjust.trackEvent(adjustEvent);
	}
}
