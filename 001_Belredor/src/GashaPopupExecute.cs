/*
 * Confirmation popup for a draw. Boot picks the single or multi play mode from the detail, sets
 * the title from the gacha name table, shows the user's count before and after the charge, and
 * names the charge item in the info text. The decide button passes that play mode to the callback;
 * if no mode matched it passes null. For example, a userCount of 300 and a chargedCount of 50 show
 * 300 and 250.
 */
using System;
using UnityEngine;

public class GashaPopupExecute : MonoBehaviour
{
	[SerializeField]
	private UILabel gashaTitleLabel;

	[SerializeField]
	private UILabel gashaDrawInfoLabel;

	[SerializeField]
	private UITexture beforeItemTexture;

	[SerializeField]
	private UITexture afterItemTexture;

	[SerializeField]
	private UILabel beforeCoinLabel;

	[SerializeField]
	private UILabel afterCoinLabel;

	[HideInInspector]
	public Action callbackCancel;

	[HideInInspector]
	public Action<GashaPlayMode> callbackDecide;

	private GashaPlayMode playMode;

	public void Boot(GashaDetail detail, bool isMulti)
	{
		if (isMulti)
		{
			// List.Find returns the first match or null, and the label block below is skipped when
			// it is null.
			playMode = detail.playMode.Find((GashaPlayMode x) => x.playCount > 1);
		}
		else
		{
			playMode = detail.playMode.Find((GashaPlayMode x) => x.playCount == 1);
		}
		string tmpName = OmGlobalValues.GetInstance().GetParamNameById(OmGlobalValues.ParamType.Gacha, detail.id.ToString());
		if (string.IsNullOrEmpty(tmpName))
		{
			tmpName = string.Empty;
		}
		gashaTitleLabel.text = tmpName;
		if (playMode != null)
		{
			beforeCoinLabel.text = playMode.userCount.ToString();
			afterCoinLabel.text = (playMode.userCount - playMode.chargedCount).ToString();
			string chargeItemName = string.Empty;
			// Types 2 and 4 take the name from the coin table and type 3 from the item table plus
			// a newline; any other type leaves the name empty.
			if (playMode.chargedType == 2 || playMode.chargedType == 4)
			{
				chargeItemName = OmGlobalValues.GetInstance().GetParamNameById(OmGlobalValues.ParamType.Coin, playMode.chargedId.ToString());
			}
			else if (playMode.chargedType == 3)
			{
				chargeItemName = OmGlobalValues.GetInstance().GetParamNameById(OmGlobalValues.ParamType.Item, playMode.chargedId.ToString()) + "\n";
			}
			gashaDrawInfoLabel.text = string.Format(Torteza.Localize.GetWord("gasha_draw_execute_item_name"), chargeItemName);
		}
	}

	public void OnDecideButton()
	{
		if (callbackDecide != null)
		{
			callbackDecide(playMode);
		}
	}

	public void OnCancelButton()
	{
		if (callbackCancel != null)
		{
			callbackCancel();
		}
	}
}
