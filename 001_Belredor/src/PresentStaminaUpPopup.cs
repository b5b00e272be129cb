/*
 * Shows the stamina maximum before the present (kept on PresentBox) and after it (read from the
 * header); OK closes the popup and reopens the box.
 */
using UnityEngine;

public class PresentStaminaUpPopup : MonoBehaviour
{

	[SerializeField]
	private PresentBox PreBox;
	[SerializeField]
	private UILabel StaminaBefore;
	[SerializeField]
	private UILabel StaminaAfter;

	public void Init()
	{
		StaminaBefore.text = PreBox.beforeStaminaMax.ToString();
		StaminaAfter.text = Header.GetInstance().GetStaminaMax().ToString();
	}

	public void OnBtnOK()
	{
		PreBox.ClosePopup(PresentBox.Popup.PRESENT_RECEIPT_STAMINA_UP_POPUP);
		PreBox.AccessPresentBox();
	}
}
