/*
 * Shows the result of receiving a single present. It uses the first entry of PreReceive.ItemList
 * for the icon, name and count, PreReceive's receive time, and the message of the present picked
 * in the box. OK returns to the present box, or, if that first item has type 12, fills and opens
 * the stamina-max-up screen and passes any stamina recovery data to the header.
 */
using UnityEngine;
using System.Collections;

public class PresentReceiptPopup : MonoBehaviour
{
	private const int TYPE_MAX_STAMINA = 12;     // スタミナ最大値UPパラメータタイプ

	[SerializeField]
	private PresentBox PreBox;
	[SerializeField]
	private PresentStaminaUpPopup StaminaUpPopup;    // スタミナ最大値UP画面

	[SerializeField]
	private GameObject ItemIcon;
	[SerializeField]
	private UILabel PointLabel;
	[SerializeField]
	private UILabel Name;
	[SerializeField]
	private UILabel Day;
	[SerializeField]
	private UILabel Comment;
    private OmIconTextureAttach textureAttach;

	//=============================================
	//============ ポップアップ画面起動時の動作 ============
	//=============================================
	public void Init()
	{
		// With an empty result list nothing is filled in, and the labels keep their previous text.
		if (PreBox.PreReceive.ItemList.Count > 0)
		{
            textureAttach = ItemIcon.GetComponent<OmIconTextureAttach>();
            if (textureAttach != null)
            {
                System.Collections.IDictionary data = new System.Collections.Generic.Dictionary<string, object>();
                data.Add("item_type", PreBox.PreReceive.ItemList[0].itemType);
                data.Add("item_id", PreBox.PreReceive.ItemList[0].itemID);
                data.Add("mng_id", PreBox.PreReceive.ItemList[0].mngID);
                data.Add("avatar_category", PreBox.PreReceive.ItemList[0].avatarCategory);
                data.Add("rarity", PreBox.PreReceive.ItemList[0].rarity);
                data.Add("gender", OmGlobalValues.GetInstance().GetMyselfPlayerData().Sex);
                textureAttach.Load(data, null);
            }
			Name.text = OmGlobalValues.GetInstance()
				.GetParamNameById(
					  (OmGlobalValues.ParamType)PreBox.PreReceive.ItemList[0].itemType,
					  PreBox.PreReceive.ItemList[0].itemID.ToString()
						);
			Day.text = PreBox.PreReceive.receivedAt;
			// selectNumber was set by PresentBoxItem.ReceiptButton, so this reads the message of
			// the row that was tapped.
			Comment.text = PreBox.PresentData.PresentList[PreBox.selectNumber].message;
			PointLabel.text = "×" + PreBox.PreReceive.ItemList[0].itemCnt.ToString();
		}

	}

	public void  OnBtnOk()
	{
        if (PreBox != null)
        {
            PreBox.NoticeAPI.AccessLobbyNotice();
        }
		// Only the first received item decides which screen comes next.
		if (PreBox.PreReceive.ItemList[0].itemType != TYPE_MAX_STAMINA)
		{
			PreBox.AccessPresentBox();
			PreBox.ClosePopup(PresentBox.Popup.PRESENT_RECEIPT_POPUP);
		}
		else
		{
			// Init runs before the popup opens, so the before and after values are in place when
			// it appears.
			StaminaUpPopup.Init();
			PreBox.ClosePopup(PresentBox.Popup.PRESENT_RECEIPT_POPUP);
			PreBox.OpenPopup(PresentBox.Popup.PRESENT_RECEIPT_STAMINA_UP_POPUP);
            if (PreBox.StaminaRecovery.Count > 0)
            {
                Header.GetInstance().StaminaRecoverySet(PreBox.StaminaRecovery);
            }
		}
	}
}
