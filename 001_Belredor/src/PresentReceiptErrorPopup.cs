/*
 * OK on the receive-error popup refreshes the lobby notice, closes it and reopens the present box.
 */
using UnityEngine;

public class PresentReceiptErrorPopup : MonoBehaviour
{

	[SerializeField]
	private PresentBox PreBox;

	public void OnBtnOK()
	{
        if (PreBox != null)
        {
            PreBox.NoticeAPI.AccessLobbyNotice();
        }
		PreBox.ClosePopup(PresentBox.Popup.PRESENT_RECEIPT_ERROR_POPUP);
		PreBox.AccessPresentBox();
	}
}
