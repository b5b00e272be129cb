/*
 * Button handlers for the first popup: one opens NEW_SEIKAKU_POPUP, and the other two both open
 * SAISYU_POPUP through the shared ChangeGenerationSeikaku.
 */
using UnityEngine;

public class PopupSeikaku : MonoBehaviour {
	[SerializeField] private ChangeGenerationSeikaku ChangeSeikakuPopup;

	public void OnNewSeikaku(){
		ChangeSeikakuPopup.ChangePopup (ChangeGenerationSeikaku.Popup.NEW_SEIKAKU_POPUP);
	}
	public void OnSeikakunisuru(){
		ChangeSeikakuPopup.ChangePopup (ChangeGenerationSeikaku.Popup.SAISYU_POPUP);
	}
	public void OnSendaiwohikitugu(){
		ChangeSeikakuPopup.ChangePopup (ChangeGenerationSeikaku.Popup.SAISYU_POPUP);
	}
}
