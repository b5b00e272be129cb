/*
 * Static bridge from Unity to two Android Java classes, one for billing and one for transaction
 * callbacks. Initialized creates each class handle once and gives the billing class its public
 * key. Later calls forward their strings to static Java methods on those shared handles. Payment
 * start, restore and playing-state calls do nothing, or return false, until Initialized has run.
 */
using UnityEngine;

public class NativePurchaseBridge
{

	private static AndroidJavaClass pluginTransaction = null;
	private static AndroidJavaClass pluginBilling;


	public static void Initialized( string publicKey )
	{
		if( pluginTransaction == null )
		{
			pluginTransaction = new AndroidJavaClass( "jp.co.torteza.norratro_alliance.TransactionManager" );
		}

		if( pluginBilling == null )
		{
			pluginBilling = new AndroidJavaClass( "jp.co.torteza.billing.v3.BillingManager" );
			// The key reaches Java only when the handle is first created, so a later Initialized
			// with another key is not passed on.
			pluginBilling.CallStatic( "staticInitilalize", new object[] { publicKey } );
		}
	}

	public static bool CanPayment()
	{
		return true;
	}

	public static void StartPayment( string productId )
	{
		if( pluginBilling != null )
		{
			pluginBilling.CallStatic( "start", new object[] { productId } );
		}
	}

	public static void StartRestore(){
		if( pluginBilling != null )
		{
			pluginBilling.CallStatic( "restore" );
		}
	}

	public static void OnEndApiPaymentStart( string response )
	{
		// This needs Initialized to have run, because the handle is used without a null check.
		pluginTransaction.CallStatic( "_onEndApiPaymentStart", new object[] { response } );
	}

	public static void OnEndApiPaymentPurchase( string response, int appPaymentId = 1 )
	{
		pluginTransaction.CallStatic( "_onEndApiPaymentPurchase", new object[] { response } );
	}

	public static void OpenDialog( string title, string message )
	{
		pluginBilling.CallStatic( "openAlertDialog", new object[] { title , message } );
	}

	public static bool getIsPlaying()
	{
		if( pluginBilling != null )
		{
			return pluginBilling.CallStatic<bool>( "getIsPlaying" );
		}
		return false;
	}
}
