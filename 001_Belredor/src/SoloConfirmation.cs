/*
 * Fills the confirmation panel from the stage and area already stored on SoloSelect, then starts a
 * battle on request. Init loads a banner, labels, centred attribute icons and reward icons with
 * press-and-hold details. OnStartButton checks stamina, pushes the quest IDs as scene parameters
 * and runs RequestBattleStart. That coroutine posts the same IDs and fades into the solo battle
 * scene only when the response's result is 1. With too little stamina, the recovery dialog opens
 * instead.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class SoloConfirmation : MonoBehaviour {

	[SerializeField]
	private SceneSoloSelect SoloSelect;

	[SerializeField]
	private UILabel TitleStage;
	[SerializeField]
	private OmBannerTextureAttach areaImageBanner;

	[SerializeField]
	private UILabel StaminaLabel;
	[SerializeField]
	private UILabel WaveLabel;

	private const float attributeIconSpace = 68.0f;
	[SerializeField]
	private GameObject[] Attribute = new GameObject[0];
	private Vector3 attributeIconStart = new Vector3(-127, -113, 0);
	/// <summary>
	/// Indexed directly by attribute value: values 2 to 6 have sprite names, and 0 and 1 map to
	/// empty names.
	/// </summary>
	string[] attributeSprite = new string[] { string.Empty ,string.Empty, 
												"icon_att_fire",
												"icon_att_water",
												"icon_att_wood",
												"icon_att_metal",
												"icon_att_earth",
	};

	[SerializeField]
	private OmIconTextureAttach[] textureAttach;

	Torteza.Net.ApiConnect apiConnect;
	IDictionary iconInfo = new Dictionary<string, object>();

	/// <summary>
	/// {1:D5} pads the background ID to five digits, so 12 becomes 00012.
	/// </summary>
	private static string IMAGE_NAME_FOMART = "banner_solo_bg_{0}_{1:D5}";

	public void Init()
	{
		string bannerName = string.Format (IMAGE_NAME_FOMART, SoloSelect.SelectStage.attribute, SoloSelect.SelectArea.backgroundId );
		areaImageBanner.Load (bannerName, null);

		TitleStage.text = SoloSelect.SelectArea.name;
		StaminaLabel.text = SoloSelect.SelectArea.stamina.ToString ();
		WaveLabel.text = SoloSelect.SelectArea.waveSize.ToString ();

		for (int i = 0; i < Attribute.Length; i++) {
			// Every icon returns to the start position first, so the offsets below don't pile up
			// across repeated Init calls.
			Attribute [i].transform.localPosition = attributeIconStart;
			Attribute [i].SetActive (false);
		}

		float offset = 0;
		if (SoloSelect.SelectArea.Attributes.Count > 0) {
			// Half the total gap width, so the row centres on the start x: three icons give offset
			// 68 and x values -195, -127 and -59.
			offset = ((SoloSelect.SelectArea.Attributes.Count - 1) * attributeIconSpace) / 2;
		}
		for (int i = 0; i < SoloSelect.SelectArea.Attributes.Count; i++) {
			Attribute [i].SetActive (true);
			Attribute [i].GetComponent<UISprite> ().spriteName = attributeSprite [SoloSelect.SelectArea.Attributes [i]];
			
			Attribute [i].transform.localPosition = new Vector3 (Attribute [i].transform.localPosition.x - offset + (attributeIconSpace * i), Attribute [i].transform.localPosition.y, Attribute [i].transform.localPosition.z);
		}

		for( int i = 0 ; i < textureAttach.Length ; i++ )
		{
			// Found with includeInactive true, because the slot may already be hidden from an
			// earlier Init.
			SoloSelectItemInfo iteminfo = textureAttach[i].GetComponentInChildren<SoloSelectItemInfo>(true);
			if( i < SoloSelect.SelectArea.Rewards.Count )
			{
				textureAttach[i].gameObject.SetActive( true );
				IDictionary prm = new Dictionary<string, object>();
				prm.Add("item_type", SoloSelect.SelectArea.Rewards[i].type);
				prm.Add("item_id", SoloSelect.SelectArea.Rewards[i].id);
				prm.Add("mng_id", SoloSelect.SelectArea.Rewards[i].mngID);
				prm.Add("avatar_category",SoloSelect.SelectArea.Rewards[i].avatarCategory);
				prm.Add("rarity",SoloSelect.SelectArea.Rewards[i].rarity);
				prm.Add("gender",OmGlobalValues.GetInstance().GetMyselfPlayerData().Sex);
				
				textureAttach[i].Load( prm , null);
				// 説明文
				iteminfo.setName( OmGlobalValues.GetInstance().GetParamNameById( (OmGlobalValues.ParamType)SoloSelect.SelectArea.Rewards[i].type , SoloSelect.SelectArea.Rewards[i].id.ToString()) );
				iteminfo.setText( OmGlobalValues.GetInstance().GetParamDescriptionById( (OmGlobalValues.ParamType)SoloSelect.SelectArea.Rewards[i].type , SoloSelect.SelectArea.Rewards[i].id.ToString()) );
				
			}
			else
			{
				textureAttach[i].gameObject.SetActive( false );
			}	
			// Runs for every slot, shown or not, so a popup left open from a previous area is
			// hidden.
			iteminfo.Init();     
		}

	}


	public void OnStartButton()
	{
		Sound.GetInstance ().PlaySE (Sound.SE_ID.ID_01);

		// Stamina is only compared here; nothing in this method deducts it.
		if (Header.GetInstance().GetStamina() >= SoloSelect.SelectArea.stamina) {

			Dictionary<string, object> queryPram = new Dictionary<string, object> ();
			queryPram.Add (BattleBaseScene.PARAM_QUEST_ID, SoloSelect.SelectArea.questID);
			queryPram.Add (BattleBaseScene.PARAM_QUEST_STAGE_ID, SoloSelect.SelectArea.id);
			// Scene parameters are pushed before the request, so they are already in place when
			// ChangeScene runs after a successful reply.
			GameManager.PushSceneParams (queryPram);
			GameManager.EndFade ();

			StartCoroutine (RequestBattleStart ());
		}else{
			SoloSelect.StaminaRecoveryOpen();			// スタミナ回復を開く
		}
	}
	private void ChangeScene()
	{
		GameManager.ChangeScene (GameManager.Scene.SoloBattle, GameManager.Fade.None, 0.5f, 0, true);
	}

	public void OnBackButtion()
	{
		Sound.GetInstance ().PlaySE (Sound.SE_ID.ID_02);

		SoloSelect.ChangePage( SceneSoloSelect.Page.AREA_SELECT  );
	}

	//バトル開始時通信
	IEnumerator RequestBattleStart()
	{
		apiConnect = new Torteza.Net.ApiConnect();
		//通信前設定
		apiConnect.Init(Web.ApiUrl.API_ID.BATTLE_SCENE_COMMON_QUEST_START, true);
		apiConnect.AddPostParam("quest_id", SoloSelect.SelectArea.questID);
		apiConnect.AddPostParam("quest_stage_id", SoloSelect.SelectArea.id);
		//通信開始
		apiConnect.Start(true, true);
		
		GameManager.OpenIndicator();
		//通信完了まで待機
		while (!apiConnect.IsDone)
		{
			yield return null;
		}
		//成功
		bool isOk = false;
		// Both branches parse the body the same way, so the result field decides even when the
		// request state is not success.
		if (apiConnect.State == Torteza.Net.ApiConnect.STATE_SUCCESS)
		{
			IDictionary dic = MiniJSON.Json.Deserialize(apiConnect.ResponseJson) as IDictionary;
			if ( dic != null && dic.Contains("result"))
			{
				isOk = (Torteza.JsonAccessor.TryGetValueJ(dic, "result", 0) == 1);
			}
		}
		else
		{
			IDictionary dic = MiniJSON.Json.Deserialize(apiConnect.ResponseJson) as IDictionary;
			if (dic != null && dic.Contains("result"))
			{
				isOk = (Torteza.JsonAccessor.TryGetValueJ(dic, "result", 0) == 1);
			}
		}
		
		// The indicator closes whatever the outcome; when result is not 1, the panel simply stays
		// open.
		GameManager.CloseIndicator();
		//戦闘を開始する
		if (isOk)
		{
			GameManager.PlayFade (GameManager.Fade.BlackOut, 0.15f, ChangeScene);
		}

		yield return null;
	}
}
