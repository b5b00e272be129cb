/*
 * Fills the single reward popup from the lobby's reward data. The category picks which message is
 * shown, and the reward icon is loaded from a dictionary of reward fields plus the player's sex. A
 * count label is set, one of five mission type markers is shown, and the description text is
 * looked up by achievement ID. OK closes through MissionReward.
 */
using UnityEngine;
using Torteza;
using Torteza.Net;
using Web;
using System.Collections;
using System.Collections.Generic;

public class MissionRewardSinglePopup : MonoBehaviour {
	[SerializeField]
	private SceneLobby			Lobby;
	[SerializeField]
    private MissionReward       Reward;
	[SerializeField]
    private GameObject       	MessageToday;
	[SerializeField]
	private GameObject       	MessageNomal;
	[SerializeField]
	private GameObject       	ItemIcon;
	[SerializeField]
	private UILabel				ItemPoint;
	[SerializeField]
	private GameObject       	MittionTypeNot;
	[SerializeField]
	private GameObject       	MittionTypeEvent;
	[SerializeField]
	private GameObject       	MittionTypeEasy;
	[SerializeField]
	private GameObject       	MittionTypeNomal;
	[SerializeField]
	private GameObject       	MittionTypeHard;
	[SerializeField]
	private UILabel				Details;
	
	private OmIconTextureAttach	textureAttach;
	private IDictionary         iconInfo = new Dictionary<string, object>();

    public void Init()
    {
    	// Category 0 shows the normal mission message; any other value shows the daily one,
    	// matching the category_0 and category_1 split of the mission list.
    	if(Lobby.MissionReward.category == 0)
    	{
     		MessageToday.SetActive(false);
     		MessageNomal.SetActive(true);
    	}
    	else
    	{
     		MessageToday.SetActive(true);
     		MessageNomal.SetActive(false);
    	}
     	  
    	//報酬アイテムアイコン
     	textureAttach = ItemIcon.GetComponent<OmIconTextureAttach>();
        // Without an OmIconTextureAttach on ItemIcon, no icon is loaded and the rest of the popup
        // is still filled.
        if (textureAttach != null) {
			IDictionary jsonDic = new Dictionary<string, object>();

			jsonDic.Add("item_type", Lobby.MissionReward.itemType);
			jsonDic.Add("item_id", Lobby.MissionReward.itemId);
			jsonDic.Add("mng_id", Lobby.MissionReward.mngID);
			jsonDic.Add("avatar_category", Lobby.MissionReward.avatarCategory); // アバターのカテゴリ
			jsonDic.Add("rarity", Lobby.MissionReward.rarity);            // レア度
			// The player's own sex is passed along with the reward fields.
			jsonDic.Add("gender", OmGlobalValues.GetInstance().GetMyselfPlayerData().Sex); // 性別
	    
		    textureAttach.Load(jsonDic, null);
    	}
     
    	// For example, itemCnt 5 shows "×5".
    	ItemPoint.text = "×" + Lobby.MissionReward.itemCnt.ToString();

    	// An event ID takes precedence over level: eventID 2 with level 3 shows the event marker,
    	// not the hard one. Levels 1, 2 and 3 map to easy, normal and hard, and any other level
    	// shows MittionTypeNot. Each branch turns on exactly one of the five markers.
    	if(Lobby.MissionReward.eventID >= 1)
    	{
			MittionTypeNot.SetActive(false);
			MittionTypeEvent.SetActive(true);
			MittionTypeEasy.SetActive(false);
			MittionTypeNomal.SetActive(false);
			MittionTypeHard.SetActive(false);
		}
		else if(Lobby.MissionReward.level == 1)
		{
			MittionTypeNot.SetActive(false);
			MittionTypeEvent.SetActive(false);
			MittionTypeEasy.SetActive(true);
			MittionTypeNomal.SetActive(false);
			MittionTypeHard.SetActive(false);
		}
		else if(Lobby.MissionReward.level == 2)
		{
			MittionTypeNot.SetActive(false);
			MittionTypeEvent.SetActive(false);
			MittionTypeEasy.SetActive(false);
			MittionTypeNomal.SetActive(true);
			MittionTypeHard.SetActive(false);
		}
		else if(Lobby.MissionReward.level == 3)
		{
			MittionTypeNot.SetActive(false);
			MittionTypeEvent.SetActive(false);
			MittionTypeEasy.SetActive(false);
			MittionTypeNomal.SetActive(false);
			MittionTypeHard.SetActive(true);
		}
		else
		{
			MittionTypeNot.SetActive(true);
			MittionTypeEvent.SetActive(false);
			MittionTypeEasy.SetActive(false);
			MittionTypeNomal.SetActive(false);
			MittionTypeHard.SetActive(false);
		}

		// The description is looked up with the achievement ID converted to a string.
		Details.text = OmGlobalValues.GetInstance().GetParamDescriptionById(
			OmGlobalValues.ParamType.Achievement,
			Lobby.MissionReward.id.ToString());
    }
    
    void Start()
    {
		// Runs once per object, so a reused popup needs Init called again to show new reward data.
		Init();
    }

    public void OnButtonOk()
    {
    	Reward.MissionRewardClose();
    }
}
