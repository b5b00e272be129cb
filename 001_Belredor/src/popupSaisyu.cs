/*
 * Yes leaves the popups and switches the scene page to Skill. No returns the popup set to
 * SEIKAKU_POPUP.
 */
using UnityEngine;

public class PopupSaisyu : MonoBehaviour {
	[SerializeField] private SceneChangeGeneration ChangeGeneration;
	[SerializeField] private ChangeGenerationSeikaku ChangeSeikakuPopup;

	public void OnYes(){
		ChangeGeneration.ChangePage (SceneChangeGeneration.Page.Skill);
	}
	
	public void OnNo(){
		ChangeSeikakuPopup.ChangePopup (ChangeGenerationSeikaku.Popup.SEIKAKU_POPUP);
	}
}
