/*
 * Opens the mission reward popup in single or multi form, chosen from the lobby's reward counts,
 * or closes at once when the lobby has no reward flagged. Closing runs the callback, hides every
 * popup and deactivates this object. The back key forwards to the visible popup's OK handler,
 * which leads back to MissionRewardClose.
 */
using System;
using UnityEngine;
using Torteza;
using Torteza.Net;
using Web;

public class MissionReward : MonoBehaviour
{
    /// <summary>
    /// Values double as indices into PopupList: SINGLE is 0 and MULTI is 1. With two entries in
    /// PopupList, END matches none, so it hides all of them.
    /// </summary>
    public enum Popup
    {
        MISSION_REWARD_SINGLE_POPUP,
        MISSION_REWARD_MULTI_POPUP,
        END
    };

	[SerializeField]
	private SceneLobby Lobby;
    [SerializeField]
	private GameObject[]		PopupList		= new GameObject[0];

	[HideInInspector]
	public System.Action		CallBack;

    /// <summary>
    /// ポップアップを外部から切り替える
    /// </summary>
    /// <param name="selectPopup">ポップアップ種類</param>
	public void ChangePopup(Popup selectPopup)
    {
		// Only the entry whose index equals the enum's value is shown; for example, MULTI shows
		// PopupList[1] and hides the rest.
		for(int i = 0; i < PopupList.Length; i++)
        {
			if(i == (int)selectPopup)
            {
				PopupList[i].SetActive(true);
            }
            else
            {
				PopupList[i].SetActive(false);
            }
        }
    }

    /// <summary>
    /// ミッション報酬ポップアップを開く。
    /// </summary>
	public void Open()
    {
		// With no reward flagged, the popup is never shown and the close path runs the callback
		// right away.
		if (Lobby.MissionReward.flag != false) {
        	this.gameObject.SetActive(true);

			// The single popup is used only when both counts are 0; dailyCnt 2 selects the multi
			// popup.
			if (Lobby.MissionReward.normalCnt == 0 && Lobby.MissionReward.dailyCnt == 0) {
				ChangePopup(Popup.MISSION_REWARD_SINGLE_POPUP);
			} else {
				ChangePopup(Popup.MISSION_REWARD_MULTI_POPUP);
			}
		}
		else{
			MissionRewardClose();
		}
    }

	public void MissionRewardClose()
	{
		// The callback runs before the popups are hidden.
		if (this.CallBack != null) {
			this.CallBack();
		}
		ChangePopup(Popup.END);
		this.gameObject.SetActive(false);
	}
    
    //戻るキー用
    public bool isBackKey() {
    		// The back key is claimed only while this object is active.
    		return this.gameObject.activeSelf;
    }

    public void OnBackKey() {

			if (PopupList[0].activeSelf == true) {
				PopupList[0].GetComponent<MissionRewardSinglePopup>().OnButtonOk();
			} else if (PopupList[1].activeSelf == true) {
				PopupList[1].GetComponent<MissionRewardMultiPopup>().OnButtonOk();
			}
  }
}
