/*
 * Shows coins before and after a stamina purchase using the owning ShopStaminaRecovery's data, and
 * sends its recovery request when Yes is pressed.
 */
using UnityEngine;
using MiniJSON;
using Torteza;
using Torteza.Net;

/// <summary>
/// 使用ショップ（コイン不足以外）用PUP
/// </summary>
public class ShopStaminaUse : MonoBehaviour 
{
	[SerializeField]
	private ShopStaminaRecovery StaminaRecovery;
	[SerializeField]
	private UILabel BeforeCoin;
	[SerializeField]
	private UILabel AfterCoin;

	public ShopStaminaUse()
	{
	}

	public void Init()
	{
		BeforeCoin.text = StaminaRecovery.StaData.coin.ToString();

		// マイナス防止
		if (0 < (StaminaRecovery.StaData.coin - StaminaRecovery.StaData.chargedCnt))
		{
			// Clamped at zero: coin 3 with chargedCnt 5, or equal values, shows "0".
			AfterCoin.text = (StaminaRecovery.StaData.coin - StaminaRecovery.StaData.chargedCnt).ToString();
		}else{
			AfterCoin.text = "0";
		}
	}

	public void OnBtnYes()
	{
		StaminaRecovery.StaminaRecoveryAccess();
	}
}
