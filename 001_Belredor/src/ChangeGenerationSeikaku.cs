/*
 * Shows one popup of a set at a time: ChangePopup activates the PopupList entry whose index equals
 * the enum value and hides every other entry.
 */
using UnityEngine;

public class ChangeGenerationSeikaku : MonoBehaviour {

    public enum Popup
	{
		SEIKAKU_POPUP,
		NEW_SEIKAKU_POPUP,
        KANRYOU_POPUP,
		SAISYU_POPUP,
		END,
	};

	/// <summary>
	/// Entries are matched to Popup by index, so their order must follow the enum.
	/// </summary>
	[SerializeField] private GameObject[]  PopupList = new GameObject[0];

	void Start(){
		ChangePopup(Popup.SEIKAKU_POPUP);
	}

	public void ChangePopup(Popup selectPopup)
	{
		for (int idx = 0; idx < PopupList.Length; idx++)
		{
			if (idx == (int)selectPopup){
				PopupList[idx].SetActive(true);
			} else {
				PopupList[idx].SetActive(false);
			}
		}
	}
}
