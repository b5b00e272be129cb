/*
 * Fills the multi reward popup's three labels from the lobby's daily, normal and stamp counts,
 * blanking a label whose count is 0 or below. OK closes through MissionReward.
 */
using UnityEngine;
using Torteza;
using Torteza.Net;
using Web;

public class MissionRewardMultiPopup : MonoBehaviour {
	[SerializeField]
	private SceneLobby			Lobby;
	[SerializeField]
    private MissionReward       Reward;
	[SerializeField]
	private UILabel				TodayNumber;
	[SerializeField]
	private UILabel				NomalNumber;
	[SerializeField]
	private UILabel				PresentMessage;
	[SerializeField]
	private UILabel				StampNumber;

    public void Init()
    {
    	if (Lobby.MissionReward.dailyCnt > 0) {
     		// For example, dailyCnt 3 puts 3 into the message; 0 leaves the label empty.
     		TodayNumber.text = "「本日の任務」を" + Lobby.MissionReward.dailyCnt.ToString() + "件達成";
    	}
     	else {
			TodayNumber.text = string.Empty;
    	}
     	
    	if (Lobby.MissionReward.normalCnt > 0) {
     		NomalNumber.text = "「通常任務」を" + Lobby.MissionReward.normalCnt.ToString() + "件達成";
    	}
     	else {
			NomalNumber.text = string.Empty;
    	}
    	
    	if (Lobby.MissionReward.stampCnt > 0) {
     		StampNumber.text = "使用可能スタンプが" + Lobby.MissionReward.stampCnt.ToString() + "個ふえました。";
      	}
      	else {
			StampNumber.text = string.Empty;
       	}
    }
    
    void Start()
    {
		// Start runs once per object, so later openings keep these texts unless Init is called
		// again.
		Init();
    }

    public void OnButtonOk()
    {
        Reward.MissionRewardClose();
    }
}
