/*
 * Yes moves the shared popup set on to KANRYOU_POPUP, and No goes back to SEIKAKU_POPUP, both
 * through ChangePopup.
 */
using UnityEngine;

public class PopupNewSeikaku : MonoBehaviour {
	[SerializeField] private ChangeGenerationSeikaku ChangeSeikakuPopup;

	public void OnYes(){
		ChangeSeikakuPopup.ChangePopup (ChangeGenerationSeikaku.Popup.KANRYOU_POPUP);
	}

	public void OnNo(){
		ChangeSeikakuPopup.ChangePopup (ChangeGenerationSeikaku.Popup.SEIKAKU_POPUP);
	}
}
