/*
 * Runs the generation-change flow as a set of pages backed by server requests. Booting waits for
 * logon, fetches the generation info, fades in, optionally sends the gender request when resuming,
 * and then activates the start page. Each page is a pair of GameObjects in FrontPageList and
 * BackPageList at the index of its Page value; page components get this scene through Boot and
 * call its request coroutines. Every request shares the connect field and the isConnecting flag,
 * and each one waits while another is in flight, so requests run one at a time. Parsed results are
 * kept in properties and lists that the page components read.
 */
using UnityEngine;
using MiniJSON;
using System.Collections;
using System.Collections.Generic;
using Torteza;
using Torteza.Net;
using Web;

//間に合せ
public class SceneChangeGeneration : NativeBaseScene
{
	//swfからHomeへの戻り先を参照するパラメータ
	public const string KEY_CONTINUE = "continue_page";
	public const int CONTINUE_NONE = 0;
	public const int CONTINUE_GENDER = 1;
	public const int CONTINUE_SKILL = 2;

	/// <summary>
	/// Both arrays are indexed by (int)Page, so they must follow the enum's order, and BackPageList
	/// must be at least as long as FrontPageList.
	/// </summary>
	[SerializeField]GameObject[] FrontPageList = new GameObject[0];
	[SerializeField]GameObject[] BackPageList = new GameObject[0];

	private Page nowPage;
	private Page startPage;
	/// <summary>
	/// Set only for CONTINUE_SKILL; BootChangeGeneration runs it before the first page is shown.
	/// </summary>
	private System.Func<IEnumerator> continueApiFunc;

	/// <summary>
	/// Shared by all four request coroutines; each request replaces it with a new ApiConnect.
	/// </summary>
	ApiConnect connect = null;
	private bool _isConnecting = false;

	/// <summary>
	/// SetChangeGenerationGender appends to this list on each successful call and never clears it.
	/// </summary>
	public List<ChangeGenerationNewAvatar> newGenAvatar = new List<ChangeGenerationNewAvatar>();
	/// <summary>
	/// These are filled from the info response only when "my_avatar" and "fiance_avatar" are
	/// present; otherwise they stay null.
	/// </summary>
	public IDictionary myUserData;
	public IDictionary fianceUserData;
	/// <summary>
	/// Filled by ExecChangeGeneration from "self_character".
	/// </summary>
	public IDictionary newGenerationData;

	//Enum.
	public enum Page {
		Staging1,   //画面①　～変身開始直前～
		Gender,     //画面②　社員タイプ設定
		Staging2,   //画面③　演出
		Result,     //画面④　変身
		Seikaku,    //画面⑤　主人公　⇒　性格
		Skill,      //画面⑥　主人公　⇒　動体視力　⇒　スキル画面
		Weapon,     //画面⑦　主人公　⇒　初期装備種類　
		Shikiban,   //画面⑧　主人公　⇒　式Bの習得と閲覧のみ
		END,
	}

	/// <summary>
	/// Set together with _selectedGender from the info response's "gender".
	/// </summary>
	private int _beforeGender = 1;
	/// <summary>
	/// Sent to the server as "gender"; the info's gender until the gender page sets it, so resuming
	/// at the skill page posts the gender the server holds.
	/// </summary>
	private int _selectedGender = 0;
	/// <summary>
	/// These recommendation defaults hold until the info response replaces them; the three bonus
	/// values change only when "gender_bonus" is present.
	/// </summary>
	private int _recommendGender = 2;
	private int _recommendBonusType = 1;
	private int _recommendBonusId = 1000;
	private int _recommendBonusCnt = 1000;
	/// <summary>
	/// SkillConfirmSkill and SkillResult read 1, 2 and 3 as the my, fiance and new skill ids;
	/// ExecChangeGeneration posts this value as "personal_ability".
	/// </summary>
	private int _selectedSkill = 0;
	private int _mySkillId = 1;
	private int _fianceSkillId = 1;
	private int _newSkillId = 1;
	/// <summary>
	/// Filled by SetChangeGenerationGender; UseAttributeChangeItem lowers an item's count after a
	/// successful use.
	/// </summary>
	public List<ChangeAttributeItem> attributeItems = new List<ChangeAttributeItem>();
	/// <summary>
	/// The before and after values below are set only by ExecChangeGeneration.
	/// </summary>
	private int _beforeDexterityCnt = 0;
	private int _beforeStamina = 0;
	private int _beforeHP = 0;
	private int _beforeSubEquipCnt = 0;
	private int _afterDexterityCnt = 0;
	private int _afterStamina = 0;
	private int _afterHP = 0;
	private int _afterSubEquipCnt = 0;
	private int _generationCnt = 0;
	private int _dexterityType = 0;
	private int _money = 0;
	private string _name = string.Empty;

	public List<GetAvatarPartsInfo> newGetAvatarPartsInfoList = new List<GetAvatarPartsInfo>();

	/// <summary>
	/// Holds one entry of "person_ability_items", built from "item_id", "cnt" and "max".
	/// </summary>
	public class ChangeAttributeItem
	{
		public  int id;
		public int count;
		public int max;
	}

	/// <summary>
	/// Holds one entry of "get_avatar"; category comes from the entry's "type".
	/// </summary>
	public class GetAvatarPartsInfo
	{
		public int id;
		public string manageId;
		public int category;
		public int rarity;
	}

	/// <summary>
	/// Holds one entry of "avatar"; category and colorNum come from "type" and "color".
	/// </summary>
	public class ChangeGenerationNewAvatar
	{
		public int category;
		public string manageId;
		public int colorNum;
	}


	//-------------------------------

	void Start()
	{
		// The boot coroutine does its own waiting for logon inside LoadNewGenerationInfo.
		StartCoroutine(BootChangeGeneration());
	}

	public override void StartScene()
	{
		base.StartScene();

		int continueInt = GetParamInt(KEY_CONTINUE, CONTINUE_NONE);
		switch (continueInt)
		{
			case CONTINUE_GENDER:
				startPage = Page.Gender;
				break;
			case CONTINUE_SKILL:
				startPage = Page.Skill;
				// Resuming at Skill sends the gender first, so attributeItems, the skill ids and
				// newGenAvatar are filled before the skill page boots.
				continueApiFunc = SetChangeGenerationGender;
				break;
			default:
				startPage = Page.Staging1;
				break;
		}
	}

	private IEnumerator BootChangeGeneration()
	{

		// The info is loaded before the fade-in, so every page starts with the gender data
		// available.
		yield return StartCoroutine(LoadNewGenerationInfo());

		GameManager.EndFade();
		GameManager.PlayFade(GameManager.Fade.BlackIn, 0.2f, null);

		//再開時のAPIリクエスト
		if (continueApiFunc != null)
		{
			yield return StartCoroutine(continueApiFunc());
		}

		//ページ開始.
		ChangePage(startPage);

	}

	/// <summary>
	/// 画面遷移処理.
	/// </summary>
	/// <param name="selectPage">Select page.</param>
	public void ChangePage(Page selectPage)
	{
		// Only the index equal to the selected page is activated, and every other pair is
		// deactivated.
		for (int pageIndex = 0; pageIndex < FrontPageList.Length; pageIndex++)
		{
			if (pageIndex == (int)selectPage)
			{
				FrontPageList[pageIndex].SetActive(true);
				BackPageList[pageIndex].SetActive(true);
			}
			else
			{
				FrontPageList[pageIndex].SetActive(false);
				BackPageList[pageIndex].SetActive(false);
			}
		}

		// nowPage is recorded before Boot, so the back key is routed to the new page.
		nowPage = selectPage;
		
		// Only five pages get Boot; Result, Seikaku, Weapon and END only change which objects are
		// active. The fixed BackPageList indices match the enum values.
		switch (selectPage) {
		case Page.Staging1 : 
			ChangeGenerationStaging1 changeGenerationStaging1 = BackPageList[0].GetComponent<ChangeGenerationStaging1>();
			if( changeGenerationStaging1 != null ){
				changeGenerationStaging1.Boot(this);
			}
			break;
		case Page.Gender :
			ChangeGenerationSeibetu changeGenerationSeibetu = BackPageList[1].GetComponent<ChangeGenerationSeibetu>();
			if( changeGenerationSeibetu != null ){
				changeGenerationSeibetu.Boot(this);
			}
			break;
		case Page.Staging2 : 
			ChangeGenerationStaging2 changeGenerationStaging2 = BackPageList[2].GetComponent<ChangeGenerationStaging2>();
			if( changeGenerationStaging2 != null ){
				changeGenerationStaging2.Boot(this);
			}
			break;
		
		case Page.Skill : 
			ChangeGenerationSkill changeGenerationSkill = BackPageList[5].GetComponent<ChangeGenerationSkill>();
			if( changeGenerationSkill != null ){
				changeGenerationSkill.Boot(this);
			}
			break;
		
		case Page.Shikiban : 
			ChangeGenerationSikiban changeGenerationShikiban = BackPageList[7].GetComponent<ChangeGenerationSikiban>();
			if( changeGenerationShikiban != null ){
				changeGenerationShikiban.Boot(this);
			}
			break;
		
		default : 
			break;
		}
	}

	public override void OnBackKey ()
	{
		switch (nowPage) {
		case Page.Staging1 :
			ChangeGenerationStaging1 staging1 = BackPageList[0].GetComponent<ChangeGenerationStaging1>();
			if( staging1 != null ){
				staging1.CallBackKey();
			}
			break;
		case Page.Gender : 
			ChangeGenerationSeibetu seibetu = BackPageList[1].GetComponent<ChangeGenerationSeibetu>();
			if( seibetu != null ){
				seibetu.CallBackKey();
			}
			break;
		case Page.Staging2 : 
			ChangeGenerationStaging2 staging2 = BackPageList[2].GetComponent<ChangeGenerationStaging2>();
			if( staging2 != null ){
				staging2.CallBackKey();
			}
			break;

		case Page.Skill : 
			ChangeGenerationSkill changeGenerationSkill = BackPageList[5].GetComponent<ChangeGenerationSkill>();
			// The skill page's CallBackKey returns whether it handled the key; when it returns
			// false, or the component is missing, the base scene handles it.
			if( changeGenerationSkill != null && changeGenerationSkill.CallBackKey()){
			}else{
				base.OnBackKey();	
			}
			break;

		case Page.Shikiban : 
			ChangeGenerationSikiban sikiban = BackPageList[7].GetComponent<ChangeGenerationSikiban>();
			if( sikiban != null ){
				sikiban.CallBackKey();
			}
			break;
		default : 
			break;
		}
	}

	public bool isConnecting
	{
		get { return _isConnecting; }
		private set { _isConnecting = value; }
	}

	public IEnumerator LoadNewGenerationInfo()
	{
		// Waits both for logon and for any other request to finish.
		while (!Account.Controller.IsLogon() || isConnecting)
		{
			yield return null;
		}

		if (connect != null)
		{
			connect = null;
		}

		connect = new ApiConnect();
		connect.Init(ApiUrl.API_ID.CHANGE_GENERATION_INFO, true);
		connect.Start(true, true);

		isConnecting = true;

		while (!connect.IsDone)
		{
			yield return null;
		}

		// On a failed request nothing is parsed and the fields keep their earlier values, but
		// isConnecting is still cleared.
		if (connect.State == ApiConnect.STATE_SUCCESS)
		{
			string jsonStr = connect.ResponseJson;

			IDictionary data = (IDictionary)Json.Deserialize(jsonStr);
			if (data != null)
			{
				// "gender" and "recommend_gender" are read unconditionally, unlike the optional
				// keys below; for example, "2" sets both selectedGender and beforeGender to 2.
				string gender = data["gender"].ToString();
				selectedGender = beforeGender = int.Parse(gender);

				string recGender = data["recommend_gender"].ToString();
				recommendGender = int.Parse(recGender);

				if (data.Contains("my_avatar"))
				{
					myUserData = data["my_avatar"] as IDictionary;
				}

				if (data.Contains("fiance_avatar"))
				{
					fianceUserData = data["fiance_avatar"] as IDictionary;
				}

				// "gender_bonus" is read from a second parse of the same response string.
				IDictionary dic = Json.Deserialize(jsonStr) as IDictionary;
				if(dic != null && dic.Contains("gender_bonus")){
					IDictionary recoBonus = dic["gender_bonus"] as IDictionary;
					if(recoBonus != null){
						recommendBonusType = int.Parse( recoBonus["item_type"].ToString());
						recommendBonusId = int.Parse( recoBonus["item_id"].ToString());
						recommendBonusCnt = int.Parse( recoBonus["item_cnt"].ToString());
					}
				}

			}
		}
		isConnecting = false;
		yield break;
	}

	public int beforeGender
	{
		get { return _beforeGender; }
		private set { _beforeGender = value; }
	}

	public int selectedGender
	{
		get { return _selectedGender; }
		set { _selectedGender = value; }
	}

	public int recommendGender
	{
		get { return _recommendGender; }
		private set { _recommendGender = value; }
	}
	public int recommendBonusType
	{
		get { return _recommendBonusType; }
		private set { _recommendBonusType = value; }
	}
	public int recommendBonusId
	{
		get { return _recommendBonusId; }
		private set { _recommendBonusId = value; }
	}
	public int recommendBonusCnt
	{
		get { return _recommendBonusCnt; }
		private set { _recommendBonusCnt = value; }
	}
	
	/// <summary>
	/// Posts selectedGender with the indicator shown and parses three optional sections: ability
	/// items, skill ids and new avatar parts.
	/// </summary>
	public IEnumerator SetChangeGenerationGender()
	{
		while (isConnecting)
		{
			yield return null;
		}

		if (connect != null)
		{
			connect = null;
		}
		
		connect = new ApiConnect();
		connect.Init(ApiUrl.API_ID.CHANGE_GENERATION_SET_GENDER, true);
		connect.AddPostParam("gender", selectedGender);
		connect.Start(true, true);

		isConnecting = true;
		
		GameManager.OpenIndicator();
		
		while (!connect.IsDone)
		{
			yield return null;
		}
		
		if (connect.State == ApiConnect.STATE_SUCCESS)
		{
			string jsonStr = connect.ResponseJson;

			IDictionary data = (IDictionary)Json.Deserialize(jsonStr);
			if (data != null)
			{
				IDictionary dic = Json.Deserialize(jsonStr) as IDictionary;

				if(dic != null){

					if(dic.Contains("person_ability_items")){
						IDictionary abiItemDic = dic["person_ability_items"] as IDictionary;
						if(abiItemDic != null){
							// Each entry becomes one ChangeAttributeItem; the entry keys are not
							// used.
							foreach(string partsStr in abiItemDic.Keys){
								IDictionary abiItemInfo = abiItemDic[partsStr] as IDictionary;
								
								ChangeAttributeItem attItem = new ChangeAttributeItem();
								attItem.id = int.Parse(abiItemInfo["item_id"].ToString());
								attItem.count = int.Parse(abiItemInfo["cnt"].ToString());
								attItem.max =  int.Parse(abiItemInfo["max"].ToString());
								attributeItems.Add(attItem);
							}
						}
					}

					if(dic.Contains("person_ability")){
						IDictionary abilityDic = dic["person_ability"] as IDictionary;
						if(abilityDic != null){
							// These ids are the ones shown for selectedSkill values 1, 2 and 3.
							mySkillId = int.Parse(abilityDic["my"].ToString());
							fianceSkillId = int.Parse(abilityDic["fiance"].ToString());
							newSkillId = int.Parse(abilityDic["new"].ToString());
						}
					}

					if(dic.Contains("avatar")){
						IDictionary avatarDic = dic["avatar"] as IDictionary;

						if(avatarDic != null){
							foreach(string partsStr in avatarDic.Keys){
								IDictionary partsInfo = avatarDic[partsStr] as IDictionary;

								ChangeGenerationNewAvatar parts = new ChangeGenerationNewAvatar();
								parts.category = int.Parse(partsInfo["type"].ToString());
								parts.manageId = partsInfo["mng_id"].ToString();
								parts.colorNum = int.Parse(partsInfo["color"].ToString());
								newGenAvatar.Add(parts);
							}
						}
					}
				}
			}
		}

		// The indicator is closed and the flag is cleared whether or not the request succeeded.
		GameManager.CloseIndicator();

		isConnecting = false;
		yield break;
	}

	public int selectedSkill
	{
		get { return _selectedSkill; }
		set { _selectedSkill = value; }
	}

	public int mySkillId
	{
		get { return _mySkillId; }
		private set { _mySkillId = value; }
	}
	public int fianceSkillId
	{
		get { return _fianceSkillId; }
		private set { _fianceSkillId = value; }
	}
	public int newSkillId
	{
		get { return _newSkillId; }
		private set { _newSkillId = value; }
	}
	public int beforeDexterityCnt
	{
		get { return _beforeDexterityCnt; }
		private set { _beforeDexterityCnt = value; }
	}
	public int beforeStamina
	{
		get { return _beforeStamina; }
		private set { _beforeStamina = value; }
	}
	public int beforeHP
	{
		get { return _beforeHP; }
		private set { _beforeHP = value; }
	}
	public int beforeSubEquipCnt
	{
		get { return _beforeSubEquipCnt; }
		private set { _beforeSubEquipCnt = value; }
	}
	public int afterDexterityCnt
	{
		get { return _afterDexterityCnt; }
		private set { _afterDexterityCnt = value; }
	}
	public int afterStamina
	{
		get { return _afterStamina; }
		private set { _afterStamina = value; }
	}
	public int afterHP
	{
		get { return _afterHP; }
		private set { _afterHP = value; }
	}
	public int afterSubEquipCnt
	{
		get { return _afterSubEquipCnt; }
		private set { _afterSubEquipCnt = value; }
	}
	public int generationCnt
	{
		get { return _generationCnt; }
		private set { _generationCnt = value; }
	}
	public int dexterityType
	{
		get { return _dexterityType; }
		private set { _dexterityType = value; }
	}
	public int money
	{
		get { return _money; }
		private set { _money = value; }
	}
	public string name
	{
		get { return _name; }
		private set { _name = value; }
	}
	/// <summary>
	/// Posts selectedSkill and, on success, stores the before and after stats. All of these
	/// top-level keys are read unconditionally.
	/// </summary>
	public IEnumerator ExecChangeGeneration()
	{
		while (isConnecting)
		{
			yield return null;
		}
		
		if (connect != null)
		{
			connect = null;
		}
		
		connect = new ApiConnect();
		connect.Init(ApiUrl.API_ID.CHANGE_GENERATION_EXEC, true);
		connect.AddPostParam("personal_ability", selectedSkill);
		connect.Start(true, true);
		
		isConnecting = true;
		
		GameManager.OpenIndicator();
		
		while (!connect.IsDone)
		{
			yield return null;
		}
		
		if (connect.State == ApiConnect.STATE_SUCCESS)
		{
			string jsonStr = connect.ResponseJson;
			
			IDictionary data = (IDictionary)Json.Deserialize(jsonStr);
			if (data != null)
			{
				beforeDexterityCnt = int.Parse(data["before_dexterity_cnt"].ToString());
				beforeStamina = int.Parse(data["before_stamina"].ToString());
				beforeHP = int.Parse(data["before_hp"].ToString());
				beforeSubEquipCnt = int.Parse(data["before_sub_equipment_cnt"].ToString());
				afterDexterityCnt = int.Parse(data["after_dexterity_cnt"].ToString());
				afterStamina = int.Parse(data["after_stamina"].ToString());
				afterHP = int.Parse(data["after_hp"].ToString());
				afterSubEquipCnt = int.Parse(data["after_sub_equipment_cnt"].ToString());
				generationCnt = int.Parse(data["generation_cnt"].ToString());
				dexterityType = int.Parse(data["dexterity_type"].ToString());
				money =  int.Parse(data["money"].ToString());
				name = data["name"].ToString();

				// The new character is parsed into PlayerData and stored as the global self data.
				newGenerationData = data["self_character"] as IDictionary;
				if (newGenerationData != null)
				{
					Belredor.Data.PlayerData plData = new Belredor.Data.PlayerData();
					plData.Parse(newGenerationData);
					OmGlobalValues.GetInstance().SetMyselfPlayerData(plData);
				}

				IDictionary dic = Json.Deserialize(jsonStr) as IDictionary;
				
				if(dic != null){
					// Obtained avatar parts are appended to newGetAvatarPartsInfoList.
					if(dic.Contains("get_avatar")){
						IDictionary getAvatDic = dic["get_avatar"] as IDictionary;
						if(getAvatDic != null){
							foreach(string getAvatStr in getAvatDic.Keys){
								IDictionary getAvatarInfo = getAvatDic[getAvatStr] as IDictionary;
								
								GetAvatarPartsInfo getAvatar = new GetAvatarPartsInfo();
								getAvatar.id = int.Parse(getAvatarInfo["id"].ToString());
								getAvatar.manageId =  getAvatarInfo["mng_id"].ToString();
								getAvatar.category =  int.Parse(getAvatarInfo["type"].ToString());
								getAvatar.rarity =  int.Parse(getAvatarInfo["rarity"].ToString());
								
								newGetAvatarPartsInfoList.Add(getAvatar);
							}
						}
					}
				}
			}
		}
		
		GameManager.CloseIndicator();
		
		isConnecting = false;
		yield break;
	}
	/// <summary>
	/// Posts the item id; the response's "my" replaces mySkillId, and a missing "new" sets
	/// newSkillId to 0.
	/// </summary>
	public IEnumerator UseAttributeChangeItem(int itemId)
	{
		while (isConnecting)
		{
			yield return null;
		}
		
		if (connect != null)
		{
			connect = null;
		}
		
		connect = new ApiConnect();
		connect.Init(ApiUrl.API_ID.CHANGE_GENERATION_USE_ITEM, true);
		connect.AddPostParam("id", itemId);
		connect.Start(true, true);
		
		isConnecting = true;
		
		GameManager.OpenIndicator();
		
		while (!connect.IsDone)
		{
			yield return null;
		}
		
		if (connect.State == ApiConnect.STATE_SUCCESS)
		{
			string jsonStr = connect.ResponseJson;
			
			IDictionary data = (IDictionary)Json.Deserialize(jsonStr);
			if (data != null)
			{
				mySkillId = int.Parse(data["my"].ToString());

				if(data.Contains("new")){
					newSkillId = int.Parse(data["new"].ToString());
				}else{
					newSkillId = 0;
				}

				// Find returns the first item with this id; for example, a count of 3 becomes 2.
				// Nothing changes if the id is not in the list.
				ChangeAttributeItem attItem = attributeItems.Find(x => x.id == itemId);
				if(attItem != null )
				{ 
					attItem.count -= 1; 
				}

			}
		}
		
		GameManager.CloseIndicator();
		
		isConnecting = false;
		yield break;
	}

}
