/*
 * Stamina recovery popup driven by two polled requests. The stamina data request is sent once
 * after login, with no outside call needed. Its result picks the first popup: the kitsuneko popup
 * when free plays remain, otherwise the use popup, or the coin-lack popup when coins are below
 * enableBuy. The recovery request waits for StaminaRecoveryAccess. On success it updates the
 * header and shows the confirmation popup; on failure it maps known error codes to popups.
 * ChangePopup records nowPage, which OnBackKey uses to pick the close sound.
 */
using MiniJSON;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Web;
using Torteza;
using Torteza.Net;

public class ShopStaminaRecovery : MonoBehaviour
{
	[SerializeField]
	private ShopStaminaKitsuneko StaminaKitsuneko;
	[SerializeField]
	private ShopStaminaUse StaminaUse;
	public class StaminaData
	{
		public int chargedCnt;
		public int coin;				//現在の獣玉数
		public int enableBuy;			//購入可能数
		public int fullStamina;
		public int isFull;				
		public int recoveryStaminaCnt;	//回復スタミナ数
		public int freePlayCnt;			//キツネコチャレンジ数
	}
	/// <summary>
	/// Filled from the stamina data response and read by ShopStaminaUse.Init.
	/// </summary>
	public StaminaData StaData = new StaminaData();
	private Torteza.Net.ApiConnect ConnectApiStaminaData = new Torteza.Net.ApiConnect();
	/// <summary>
	/// Both data flags start true, so the confirm request goes out as soon as the account is logged
	/// on.
	/// </summary>
	private bool loginStaminaDataFlag = true;
	private bool apiStaminaDataFlag = true;

	public class StaminaRecovery
	{
		public int result;				//結果
		public int stamina;				//現在のスタミナ数
		public int coin;				//現在の獣玉数
		public int freeCoin;			//現在の無料獣玉数
		public int totalCoin;			//現在の獣玉総数
		public string errMsg;			//エラーメッセージ
		public int errType;				//エラー種別
		public int errorCode;			//エラーコード
	}
	public StaminaRecovery StaRecovary = new StaminaRecovery();
	private Torteza.Net.ApiConnect ConnectApiStaminaRecovery = new Torteza.Net.ApiConnect();
	/// <summary>
	/// Both recovery flags default to false, so Update does nothing for recovery until
	/// StaminaRecoveryAccess sets them.
	/// </summary>
	private bool loginStaminaRecoveryFlag;
	private bool apiStaminaRecoveryFlag;
	public enum Popup
	{
		/// <summary>
		/// Values index PopupList in ChangePopup.
		/// </summary>
		STAMINA_KITSUNEKO = 0,
		STAMINA_USE,
		STAMINA_COIN_LACK,
		STAMINA_CONFIRMATION,
		STAMINA_MAX_ERROR,
		END,
	}
	public Popup nowPage;
	[SerializeField]
	private GameObject[] PopupList = new GameObject[0];

	public ShopStaminaRecovery()
	{
	}

	public void StaminaDataAccess()
	{
		// A fresh ApiConnect plus reset flags makes the next Update send the confirm request
		// again.
		ConnectApiStaminaData = new ApiConnect();

		apiStaminaDataFlag = true;
		loginStaminaDataFlag = true;
	}

	private void ApiStaminaDataAccess()
	{
		if (apiStaminaDataFlag == true)
		{
			if (ConnectApiStaminaData.IsDone == false)
			{
				if (Account.Controller.IsLogon() == true && loginStaminaDataFlag == true)
				{
					loginStaminaDataFlag = false;
					ConnectApiStaminaData.Init(ApiUrl.API_ID.SHOP_STAMINA_CONFIRM);
					ConnectApiStaminaData.Start(true);
				}
			}
			else
			{
				// On a non-success state nothing is parsed and no popup changes, but the flag
				// below still ends polling.
				if (ConnectApiStaminaData.State == ApiConnect.STATE_SUCCESS)
				{
					string resonse = ConnectApiStaminaData.ResponseJson;
					IDictionary data = (IDictionary)MiniJSON.Json.Deserialize(resonse);

					StaData.chargedCnt = data.TryGetValueJ("charged_cnt", 0);
					StaData.coin = data.TryGetValueJ("coin", 0);
					StaData.enableBuy = data.TryGetValueJ("enable_buy", 0);
					StaData.fullStamina = data.TryGetValueJ("full_stamina", 0);
					StaData.isFull = data.TryGetValueJ("is_full", 0);
					StaData.recoveryStaminaCnt = data.TryGetValueJ("recovery_stamina_cnt", 0);
					StaData.freePlayCnt = data.TryGetValueJ("free_play_cnt", 0);

					// Example: freePlayCnt 1 shows the kitsuneko popup whatever the coins. With
					// freePlayCnt 0, coin 3 and enableBuy 5 the coin-lack popup shows; coin 5
					// shows the use popup. StaminaUse.Init runs in both of those cases.
					if (StaData.freePlayCnt > 0){
						StaminaKitsuneko.Init();
						ChangePopup(Popup.STAMINA_KITSUNEKO);
					}else{
						StaminaUse.Init();
						if (StaData.coin < StaData.enableBuy){
							ChangePopup(Popup.STAMINA_COIN_LACK);
						}else{
							ChangePopup(Popup.STAMINA_USE);
						}
					}
				}
				apiStaminaDataFlag = false;
			}
		}
	}

	public void StaminaRecoveryAccess()
	{
		ConnectApiStaminaRecovery = new ApiConnect();
		
		loginStaminaRecoveryFlag = true;
		apiStaminaRecoveryFlag = true;
	}
	
	private void ApiStaminaRecoveryAccess()
	{
		if (apiStaminaRecoveryFlag == true)
		{
			if (ConnectApiStaminaRecovery.IsDone == false)
			{
				if (Account.Controller.IsLogon() == true &&	loginStaminaRecoveryFlag == true)
				{
					loginStaminaRecoveryFlag = false;
					ConnectApiStaminaRecovery.Init(ApiUrl.API_ID.SHOP_STAMINA_RECOVERY);
					ConnectApiStaminaRecovery.Start(true);
					
					GameManager.OpenIndicator();
				}
			}
			else
			{
				if (ConnectApiStaminaRecovery.State == ApiConnect.STATE_SUCCESS)
				{
					string responseJson = ConnectApiStaminaRecovery.ResponseJson;
					IDictionary dictionary = MiniJSON.Json.Deserialize(responseJson) as IDictionary;
					
					StaRecovary.result = dictionary.TryGetValueJ("result", 0);
					// Only result 1 counts as success. A key missing from the response leaves that
					// StaRecovary field at its previous value, and the header is still set from
					// it.
					if (StaRecovary.result == 1)
					{
						if (dictionary.Contains("stamina"))
						{
							StaRecovary.stamina = dictionary.TryGetValueJ("stamina", 0);
						}
						if (dictionary.Contains("coin"))
						{
							StaRecovary.coin = dictionary.TryGetValueJ("coin", 0);
						}
						if (dictionary.Contains("free_coin"))
						{
							StaRecovary.freeCoin = dictionary.TryGetValueJ("free_coin", 0);
						}
						if (dictionary.Contains("total_coin"))
						{
							StaRecovary.totalCoin = dictionary.TryGetValueJ("total_coin", 0);
						}
						
						ChangePopup(Popup.STAMINA_CONFIRMATION);
						Header.GetInstance().SetCoin(StaRecovary.coin);
						Header.GetInstance().SetFreeCoin(StaRecovary.freeCoin);
						Header.GetInstance().SetStamina(StaRecovary.stamina);
						Header.GetInstance().SetTotalCoin(StaRecovary.totalCoin);
					}
					else
					{
						StaRecovary.errMsg = dictionary.TryGetValueJ("err_msg", string.Empty);
						StaRecovary.errType = dictionary.TryGetValueJ("err_type", 0);
						StaRecovary.errorCode = dictionary.TryGetValueJ("error_code", 0);
						// Only error codes 1006 and 1019 change the popup; any other code leaves
						// the current popup in place.
						ErrorPopup(StaRecovary.errorCode);
					}
				}
				apiStaminaRecoveryFlag = false;
				// Closes the indicator opened when the request was sent, whatever the response
				// state.
				GameManager.CloseIndicator();
			}
		}
	}

	private void ErrorPopup(int errorNumber)
	{
		switch(errorNumber)
		{
			case 1006:
				ChangePopup(Popup.STAMINA_COIN_LACK);
				break;
			
			case 1019:
				ChangePopup(Popup.STAMINA_MAX_ERROR);
				break;
		}
	}

	private void Start()
	{
		ApiStaminaDataAccess();
	}

	private void Update()
	{
		ApiStaminaDataAccess();
		ApiStaminaRecoveryAccess();
	}

	public void ChangePopup(Popup selectPage)
	{
		nowPage = selectPage;

		for (int i = 0; i < PopupList.Length; i++)
		{
			if (i == (int)selectPage)
			{
				PopupList[i].SetActive(true);
			}
			else
			{
				PopupList[i].SetActive(false);
			}
		}
	}
	
	public void OnCloseButton()
	{
		// Destroying this object also ends both polling loops, since they run in its Update.
		Destroy(gameObject);
	}

	internal void ToShop()
	{
		// ショップ画面へ遷移処理
		GameObject NowScene = GameObject.Find("SceneRoot");
		// If no SceneRoot is found, the popup still closes without opening the coin purchase list.
		// A found SceneRoot must carry a SceneShop component.
		if( NowScene )
		{
			// 獣玉購入一覧へ
			NowScene.GetComponent<SceneShop>().CoinBuyTopOpen();
		}
		
		// 閉じる
		OnCloseButton();
	}

	internal void OnBackKey()
	{
		// Every popup closes on back; only the confirmation popup plays ID_01 instead of ID_02.
		switch (nowPage)
		{
			case Popup.STAMINA_KITSUNEKO:
				OnCloseButton();
				Sound.GetInstance().PlaySE(Sound.SE_ID.ID_02);
				break;

			case Popup.STAMINA_USE:
				OnCloseButton();
				Sound.GetInstance().PlaySE(Sound.SE_ID.ID_02);
				break;

			case Popup.STAMINA_COIN_LACK:
				OnCloseButton();
				Sound.GetInstance().PlaySE(Sound.SE_ID.ID_02);
				break;

			case Popup.STAMINA_CONFIRMATION:
				OnCloseButton();
				Sound.GetInstance().PlaySE(Sound.SE_ID.ID_01);
				break;

			case Popup.STAMINA_MAX_ERROR:
				OnCloseButton();
				Sound.GetInstance().PlaySE(Sound.SE_ID.ID_02);
				break;
		}

	}
}
