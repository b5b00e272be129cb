/*
 * Closing this popup returns the shared ChangeGenerationSeikaku set to its SEIKAKU_POPUP.
 */
using UnityEngine;

public class PopupKanryou : MonoBehaviour {
	[SerializeField] private ChangeGenerationSeikaku ChangeSeikakuPopup;

    public void OnClose() {
		ChangeSeikakuPopup.ChangePopup (ChangeGenerationSeikaku.Popup.SEIKAKU_POPUP);
	}
}
