/*
 * Drives in-app purchases between the game and a native purchase layer. A request first checks
 * that no purchase is running, then starts the native payment or restore and stores the caller's
 * callback. The native side answers with string messages to the public one-argument methods. These
 * parse the query-style text, post it to the server through ApiConnect and register each call with
 * a shared polling routine. When a call succeeds, its handler passes the server response back to
 * the native side. The native layer then reports success, failure or cancel, which sets the stored
 * result, and closing its dialog delivers that result once.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// 課金用管理マネージャー
/// </summary>
public class PurchaseManager : MonoBehaviour
{
	// 課金状態を受け取る
	public enum Result
	{
		/// <summary>
		/// A request starts in this state, and it reaches the caller unchanged if the dialog closes
		/// before any success, failure or cancel message arrives.
		/// </summary>
		None,
		Success,
		Failed,
		Cancel,
	}

	/// <summary>
	/// Refreshed from the native layer every frame in Update, so it can lag that layer by up to one
	/// frame; CanPurchase and isBackKey both read it.
	/// </summary>
	bool isPlayingPurchase = false;							// 課金中か
	Action<Result> callbackPurcahse;						// 課金時のコールバック
	Result resultPurchase;									// 課金結果
	/// <summary>
	/// ApiConnect calls still in flight; the two tables below are keyed by the same objects and
	/// hold each call's optional parameters and success handler.
	/// </summary>
	List<Torteza.Net.ApiConnect> nativeCallApiList = new List<Torteza.Net.ApiConnect>();
	Dictionary<Torteza.Net.ApiConnect, IDictionary> purchaseParamTable = new Dictionary<Torteza.Net.ApiConnect, IDictionary>();
	Dictionary<Torteza.Net.ApiConnect, Action<string, IDictionary>> callbackApiDone = new Dictionary<Torteza.Net.ApiConnect, Action<string, IDictionary>>();
	/// <summary>
	/// Scratch list reused by OnProcessPurchasePayment, because entries cannot be removed from
	/// nativeCallApiList while it is being enumerated.
	/// </summary>
	List<Torteza.Net.ApiConnect> removeApiList = new List<Torteza.Net.ApiConnect>();

	// IAP開始の認証用
	private string PublicKey = "ObxBkuxqUZduxKeq5K4UtgJRE1OU+gWttgldVJTGPWSj2u2T1URYm4XJWuzYKL7AjmGZ4xNRU98Fsny+lsSU/VZFkt2/ck5xScJRIxuNBy4M/0cHk6DrHPlApafcSy+ypoHF2VxzuxivNU5I/Af+eDDrB0ZAYAVmZ0yJPl3D68PGe6nYZRX1zXIBmLepmxVFjAVlR3RxCbhaDkPxdbOW9mK/MHfYGwHWCrcZaz6Pu6s2Dru0Va6kUqbW97Df2bRPnYohLAiePLLTpsj0sgUEFDLb9lXNX7r0I385/x9Fg4cd3OYluRy7Q0fwbldF/uOFn/jgwWAcyURyUV0NvlK8lpO4JklR9Sj3N70ujeghS3y7bWxckMbbVBL1KaZGqAgvRixtBs2716wOM5WriPiet0OcbALIDgFGwzcrDi+CLIkE/jNGNmmHbMmDEx20kIFuQEgdHRZ8Sc7wOi1UByfVUNqrhcBwE9xT6jrnFCYuUZNjXUBa7qLG+VlX5cNIQTtwZSs9BzvEDL292xwUbT+g98q/ka08GLRHMfVTnnNRNAs=";

	/// <summary>
	/// Set in Awake, so GetInstance returns the most recently awakened instance, and null before
	/// any Awake has run.
	/// </summary>
	private static PurchaseManager instance = null;
	public static PurchaseManager GetInstance() { return instance; }

	void Awake ()
	{
		instance = this;
		// Renames the GameObject to the fixed name "PurchaseManager", whatever it was called in
		// the scene.
		this.name = "PurchaseManager";
		// The key string is decrypted here and handed to the native layer once, when the component
		// wakes.
		NativePurchaseBridge.Initialized(AvoEx.AesEncryptor.DecryptString(PublicKey));
	}
	
	void Update()
	{
		isPlayingPurchase = NativePurchaseBridge.getIsPlaying();
	}

	// APIを登録していく
	void RegistApi(Torteza.Net.ApiConnect api, IDictionary paramDic, Action<string, IDictionary> callback)
	{
		nativeCallApiList.Add(api);
		if(paramDic != null) { purchaseParamTable.Add(api, paramDic); }
		if(callback != null) { callbackApiDone.Add(api, callback); }
		// The polling routine is registered only when the list goes from empty to one entry; calls
		// started while it is pending join the same routine instead of registering a second one.
		if(nativeCallApiList.Count == 1)
		{
			Main.RegistProceses(OnProcessPurchasePayment);
		}
	}

	// 課金処理
	bool OnProcessPurchasePayment()
	{
		// Cleared first because it still holds the previous pass's removals.
		removeApiList.Clear();
		foreach(Torteza.Net.ApiConnect api in nativeCallApiList)
		{
			if(api.IsDone)
			{
				// The callback runs only in the STATE_SUCCESS state. A finished API in any other state is
				// dropped without a callback, but it is still removed.
				if(api.State == Torteza.Net.ApiConnect.STATE_SUCCESS)
				{
					if(callbackApiDone.ContainsKey(api))
					{
						IDictionary paramDic = null;
						if(purchaseParamTable.ContainsKey(api)) { paramDic = purchaseParamTable[api]; }
						callbackApiDone[api].Invoke(api.ResponseJson, paramDic);
					}
				}
				removeApiList.Add(api);
			}
		}
		// Removal happens in a second loop because changing nativeCallApiList inside the first
		// foreach would throw InvalidOperationException.
		foreach(Torteza.Net.ApiConnect removeApi in removeApiList)
		{
			nativeCallApiList.Remove(removeApi);
			if(callbackApiDone.ContainsKey(removeApi))
			{
				callbackApiDone.Remove(removeApi);
			}
		}
		// True only when every pending call has finished; a later RegistApi then registers the
		// routine again, since the list once more goes from zero to one.
		if(nativeCallApiList.Count == 0) { return true; }
		return false;
	}


	/// <summary>
	/// 課金が可能か確認を行います.
	/// </summary>
	public bool CanPurchase()
	{
		// Refuses while the native layer reports a purchase in progress, so a second request
		// cannot replace the stored callback mid-purchase.
		if(isPlayingPurchase) { return false; }
		return NativePurchaseBridge.CanPayment();
	}

	/// <summary>
	/// 課金リクエストを発行します.
	/// </summary>
	public void RequestPurchaseItemFromUnity(string productId, Action<Result> callback)
	{
		// When purchasing is not possible the method returns without calling back, so the caller
		// hears nothing for this request.
		if(!CanPurchase()) { return; }
		NativePurchaseBridge.StartPayment(productId);
		// The result is reset after the native payment starts and before the callback is stored;
		// the callback fires later, from OnCloseNativeDialog.
		resultPurchase = Result.None;
		callbackPurcahse = callback;
	}

	/// <summary>
	/// 過去課金情報をリストアする.
	/// </summary>
	public void RequestStore(Action<Result> callback)
	{
		if(!CanPurchase()) { return; }
		// Restore uses the same result and callback slots as a purchase, so its outcome reaches
		// the caller the same way.
		NativePurchaseBridge.StartRestore();
		resultPurchase = Result.None;
		callbackPurcahse = callback;
	}

	// パラメータテーブルを辞書型で返す
	IDictionary GetNativeParamTable(string msg)
	{
		// Parses query-style text: "product_id=gem10&locale=ja&count=3" gives {product_id:
		// "gem10", locale: "ja", count: 3}, with count stored as an int because it parses as one.
		// Segments without exactly one '=' are skipped, and a key that appears twice makes
		// Dictionary.Add throw.
		string[] allParams = msg.Split('&');
		Dictionary<string, System.Object> paramTable = new Dictionary<string,object>();
		foreach(string paramBuf in allParams)
		{
			string[] keyValue = paramBuf.Split('=');
			if(keyValue.Length == 2)
			{
				string key = keyValue[0];
				string val = keyValue[1];

				// intに変換できるならint指定する
				int intVal = 0;
				if(int.TryParse(val, out intVal))
				{
					paramTable.Add(key, intVal);
				}
				else
				{
					paramTable.Add(key, val);
				}
			}
		}
		return paramTable;
	}


	/// <summary>
	/// 課金情報開始応答api
	/// </summary>
	public void RequestPaymentStartApi(string msg)
	{
		// The message must contain product_id and locale; for a missing key the indexer returns
		// null and the ToString call below throws.
		IDictionary param = GetNativeParamTable(msg);

		Torteza.Net.ApiConnect apiConnect = new Torteza.Net.ApiConnect();

		apiConnect.Init(global::Web.ApiUrl.API_ID.PURCHASE_START, true);

		// 決済手段ID パラメータ取得
		apiConnect.AddPostParam("payment_type_id", 1);
		apiConnect.AddPostParam("product_id", param["product_id"].ToString());
		apiConnect.AddPostParam("product_type_id", 1);  // 課金固定
		apiConnect.AddPostParam("locale", param["locale"].ToString());

		apiConnect.Start();

		// No parameter table is stored for this call; on success the server response goes straight
		// back to the native layer.
		RegistApi(apiConnect, null, OnDonePaymentStartApi);
	}

	// 開始通知APIから戻ってきた
	void OnDonePaymentStartApi(string response, IDictionary paramTable)
	{
		NativePurchaseBridge.OnEndApiPaymentStart(response);
	}

	// ネイティブダイアログが閉じられた
	public void OnCloseNativeDialog(string msg)
	{
		// Delivers whatever result the success, failure or cancel messages set, then clears the
		// callback so a second close message does not call it again.
		if(callbackPurcahse != null)
		{
			callbackPurcahse(resultPurchase);
			callbackPurcahse = null;
		}
	}
	
	/// <summary>
	/// 課金成功ダイアログ
	/// </summary>
	void OpenSuccessDialog()
	{
		string title = Torteza.Localize.GetWord("purchase_success_title");
		string message = Torteza.Localize.GetWord("purchase_success_message");
		NativePurchaseBridge.OpenDialog(title, message);
	}

	/// <summary>
	/// 課金失敗ダイアログ
	/// </summary>
	void OpenFailedDialog()
	{
		string title = Torteza.Localize.GetWord("purchase_failed_title");
		string message = Torteza.Localize.GetWord("purchase_failed_message");
		NativePurchaseBridge.OpenDialog(title, message);
	}

	/// <summary>
	/// 課金キャンセルダイアログ
	/// </summary>
	void OpenCancelDialog()
	{
		string title = Torteza.Localize.GetWord("purchase_cancel_title");
		string message = Torteza.Localize.GetWord("purchase_cancel_message");
		NativePurchaseBridge.OpenDialog(title, message);
	}

	/// <summary>
	/// 課金支払いAPI
	/// </summary>
	public void RequestPaymentPurchaseApiForAndroid(string msg)
	{
		IDictionary param = GetNativeParamTable(msg);

		Torteza.Net.ApiConnect apiConnect = new Torteza.Net.ApiConnect();

		// UnEscapeURL turns escapes such as %2B back into their characters before data and
		// signature are posted.
		apiConnect.Init(global::Web.ApiUrl.API_ID.PURCHASE_PAYMENT_ANDROID, true);

		// 決済手段ID パラメータ取得
		apiConnect.AddPostParam("data", WWW.UnEscapeURL(param["data"].ToString()));
		apiConnect.AddPostParam("signature", WWW.UnEscapeURL(param["signature"].ToString()));
		apiConnect.AddPostParam("locale", param["locale"].ToString());

		apiConnect.Start();

		RegistApi(apiConnect, null, OnDonePaymentPurchaseApiForAndroid);
	}
	
	// 支払いAPIから戻ってきた
	public void OnDonePaymentPurchaseApiForAndroid(string response, IDictionary paramTable)
	{
		// The Android path always reports app payment id 1 to the native layer, whereas the iOS
		// path carries its own id through the side table.
		NativePurchaseBridge.OnEndApiPaymentPurchase(response, 1);
	}

	// 課金成功ダイアログ
	public void OnCompleteRequestPurchaseForAndroid(string msg)
	{
		// Only the result is set and the dialog opened; the caller's callback waits for
		// OnCloseNativeDialog.
		resultPurchase = Result.Success;
		OpenSuccessDialog();
	}
	
	// 課金失敗ダイアログ
	public void OnErrorRequestPurchaseForAndroid(string msg)
	{
		resultPurchase = Result.Failed;
		OpenFailedDialog();
	}
	
	// 課金キャンセルダイアログ
	public void OnCancelRequestPurchaseForAndroid(string msg)
	{
		resultPurchase = Result.Cancel;
		string title = Torteza.Localize.GetWord("purchase_failed_title");
		string message = Torteza.Localize.GetWord("purchase_failed_message");
		OpenCancelDialog();
	}
	
	// 課金はしたがURLではどのボタンが押されたか判定できなかった場合
	public void OnNoneRequestPurchaseForAndroid(string msg)
	{
	}


	/// <summary>
	/// 課金支払いAPI
	/// </summary>
	public void RequestPaymentPurchaseForIos(string msg)
	{
		IDictionary param = GetNativeParamTable(msg);

		Torteza.Net.ApiConnect apiConnect = new Torteza.Net.ApiConnect();

		apiConnect.Init(global::Web.ApiUrl.API_ID.PURCHASE_PAYMENT_IOS, true);

		// 決済手段ID パラメータ取得
		apiConnect.AddPostParam("receipt_data", param["receipt_data"].ToString());
		apiConnect.AddPostParam("locale", param["locale"].ToString());

		apiConnect.Start();

		// The app payment id is kept in a side table so OnDonePaymentPurchaseApiForIos receives it
		// with the server response.
		int app_payment_id = Torteza.JsonAccessor.TryGetValueJ(param, "app_payment_id", 1);
		
		IDictionary paymentTable = new Dictionary<object, object>();
		paymentTable.Add("app_payment_id", app_payment_id);
		RegistApi(apiConnect, paymentTable, OnDonePaymentPurchaseApiForIos);
	}
	
	// 支払いAPIから戻ってきた
	public void OnDonePaymentPurchaseApiForIos(string response, IDictionary paramTable)
	{
		// Falls back to 1 when no table or key was stored, the same value the Android path always
		// sends.
		int app_payment_id = 1;
		if(paramTable != null && paramTable.Contains("app_payment_id"))
		{
			app_payment_id = (int)paramTable["app_payment_id"];
		}
		NativePurchaseBridge.OnEndApiPaymentPurchase(response, app_payment_id);
	}

	// 課金成功ダイアログ
	public void OnCompleteRequestPurchaseForIos(string msg)
	{
		resultPurchase = Result.Success;
		OpenSuccessDialog();
	}
	
	// 課金失敗ダイアログ
	public void OnErrorRequestPurchaseForIos(string msg)
	{
		resultPurchase = Result.Failed;
		OpenFailedDialog();
	}
	
	// 課金キャンセルダイアログ
	public void OnCancelRequestPurchaseForIos(string msg)
	{
		resultPurchase = Result.Cancel;
		OpenCancelDialog();
	}
	
	// 課金はしたがURLではどのボタンが押されたか判定できなかった場合
	public void OnNoneRequestPurchaseForIos(string msg)
	{
	}

	/// <summary>
	/// Returns the in-progress flag refreshed in Update, which is true while the native layer
	/// reports a purchase running.
	/// </summary>
	public bool isBackKey()
	{
		return isPlayingPurchase;
	}
}
