/*
 * Runs the ability board scene: it loads every ability's record and the player's totals, fills the
 * AbilityObject rows and status labels, and lets the player spend points to raise one ability.
 * Start hides both tabs and starts LoadAbilityBordList, which waits for the network, fetches the
 * list, shows an optional tutorial panel and restores the selected tab. A level-up button stores
 * its ability in m_SelectIndex and opens the release popup. That popup's Yes runs
 * UpDateAbilityBord, which posts the row's id, plays a Spine animation, redraws every row and
 * opens the level-up popup. m_IsConnecting and the shared m_ApiConnect keep the two requests from
 * overlapping.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using MiniJSON;
using Torteza;
using Torteza.Net;
using Web;
using Account;
using Belredor.UnitySpine;

public class SceneAbilityBord : NativeBaseScene
{
	[SerializeField]
	private GameObject m_ParentCamera;

	/// <summary>
	/// Indexed directly by ABILITY_ID value (ATK = 2, FIRE = 7, STAMINA_MAX = 12), and responses
	/// index it by their ability_id. Slots may be null, and every loop and lookup skips null slots.
	/// </summary>
	[SerializeField]
	private AbilityObject[] m_AbilityObjectList;
	/// <summary>
	/// Seven values stored under the numeric keys of all_attribute; setStatusLabel shows slots 2 to
	/// 6.
	/// </summary>
	private int[] m_AllAttribute = new int[7];

	[SerializeField]
	private UIScrollBar m_ScrollBar;
	[SerializeField]
	private UILabel[] m_StatusLabel;
	[SerializeField]
	private UILabel m_TotalPowerLabel;
	[SerializeField]
	private UILabel m_ShikidamaLabel;

	[SerializeField]
	private GameObject[] m_Status;
	[SerializeField]
	private GameObject[] m_TabButton;
	[SerializeField]
	private GameObject[] m_ScrollView;

	[SerializeField]
	private UIWidget m_Widget;
	/// <summary>
	/// Widget height for each TAB_TYPE, applied when that tab opens.
	/// </summary>
	[SerializeField]
	private int[] m_WidgetHeight;

	[SerializeField]
	private AbilityReleasePopup m_ReleasePopup;
	[SerializeField]
	private AbilityLevelUpPopup m_LevelUpPopup;

	[SerializeField]	private SpineProductionUtility m_SkeletonAnimation;
	[SerializeField]	private GameObject m_SkeletonAnimationMask;


	[SerializeField]	private GameObject tutopanelParentObject;
	private bool isShowTutorialPanel = false;
	private GameObject tutorialPanel = null;

	private ApiConnect m_ApiConnect = null;
	/// <summary>
	/// True while either request is in flight; each request waits for it to clear before starting.
	/// </summary>
	private bool m_IsConnecting = false;

	private int m_AbilityPoint = 0;
	private int m_Atk = 0;
	private int m_Def = 0;
	private int m_Hp = 0;
	private int m_Matk = 0;
	private int m_MDef = 0;
	private int m_MaxStamina = 0;
	private int m_TotalPower = 0;
	private int m_GenerationCnt = 0;

	/// <summary>
	/// Ability picked by the last level-up button; the update request and the level-up popup both
	/// read it later.
	/// </summary>
	private ABILITY_ID m_SelectIndex;

	/// <summary>
	/// Starts as STATUS, the enum's first value, so the first load opens the status tab unless a
	/// tab button was pressed earlier.
	/// </summary>
	private TAB_TYPE m_SelectTab;

	void Start(){
		this.AttachHeaderObject( m_ParentCamera.transform );
		this.AttachFooterObject( m_ParentCamera.transform );

		Header.GetInstance().SetPanelDepth(7);
		Header.GetInstance().AccessHeader(true);
		Footer.GetInstance().SetPanelDepth(7);
		// Picks the BGM from the header gauge: a value from 60 to 70 inclusive plays ID_03,
		// anything else plays ID_02.
		if(Header.GetInstance().GetProposeGeuge() >= 60 && Header.GetInstance().GetProposeGeuge() <= 70)
		{
			Sound.GetInstance().PlayBGM(Sound.BGM_ID.ID_03);
		}
		else
		{
			Sound.GetInstance().PlayBGM(Sound.BGM_ID.ID_02);
		}

		// The labels and both tabs stay hidden until LoadAbilityBordList has data to show.
		m_TotalPowerLabel.gameObject.SetActive(false);
		m_ShikidamaLabel.gameObject.SetActive(false);

		setView(TAB_TYPE.STATUS, false);
		setView(TAB_TYPE.ATTRIBUTE, false);

		m_SkeletonAnimationMask.SetActive(false);

		StartCoroutine(LoadAbilityBordList());
	}

	public override
	void OnBackKey() {
		Sound.GetInstance().PlaySE(Sound.SE_ID.ID_02);

		// Back goes to the innermost layer first: header, tutorial panel, release popup (closed as
		// No), level-up popup (closed as Yes), then a playing animation (skipped to its last
		// frame). Only if none of these applies does it leave the scene.
		if(OnBackKeyHeader()){
			return;
		}

		// While a tutorial panel exists, the back key never reaches the popups. It confirms the
		// panel if it is open, and returns in either case.
		if (tutorialPanel != null)
		{
			OmModalDialog tutorialPanelController = tutorialPanel.GetComponent<OmModalDialog>();

			if(tutorialPanelController != null && tutorialPanelController.IsOpened())
			{
				tutorialPanelController.OnSelectedYes();
				tutorialPanel = null;
			}
			return;
		}

		if (m_ReleasePopup.isBackKey())
		{
			OnReleasePopupNoBtn();
		}
		else if (m_LevelUpPopup.isBackKey())
		{
			OnLevelPopupYesBtn();
		}
		else if (m_SkeletonAnimation.Sprite.IsPlayIdling())
		{
			m_SkeletonAnimation.Sprite.StopAnimationOnLastFrame();
		}
		else
		{
			OnBackBtn();
		}

	}

	
	private void ChengeScene() {
		GameManager.ChangeScene(GameManager.Scene.Lobby, GameManager.Fade.None, 0.5f, 0f, true);
	}

	/// <summary>
	/// Shows or hides one tab. Each tab owns two buttons: type*2 is shown while closed and type*2+1
	/// while open, so ATTRIBUTE uses 2 and 3. Height changes only on opening, and the scroll bar
	/// resets either way.
	/// </summary>
	private void setView(TAB_TYPE type, bool p)
	{
		m_TabButton[(int)type*2].SetActive(!p);
		m_TabButton[(int)type * 2 + 1].SetActive(p);
		m_Status[(int)type].SetActive(p);
		m_ScrollView[(int)type].SetActive(p);
		if (p)
		{
			m_Widget.height = m_WidgetHeight[(int)type];
		}
		m_ScrollBar.value = 0;
	}

	/// <summary>
	/// The row is found by the id's numeric value, and its cost goes to the popup together with the
	/// current balance.
	/// </summary>
	private void startReleasePopup(ABILITY_ID id)
	{
		m_SelectIndex = id;
		m_ReleasePopup.Open(m_AbilityPoint, m_AbilityObjectList[(int)id].nowData.abilityPoint);
	}

	/// <summary>
	/// Fixed label slots: 0 to 5 take atk, m_atk, hp, def, m_def and max_stamina. Slots 6 to 10
	/// take all_attribute slots 2, 4, 6, 3 and 5, in that order, so m_StatusLabel needs at least
	/// eleven entries.
	/// </summary>
	private void setStatusLabel()
	{
		m_TotalPowerLabel.text = m_TotalPower.ToString();
		m_TotalPowerLabel.gameObject.SetActive(true);
		m_ShikidamaLabel.text = m_AbilityPoint.ToString();
		m_ShikidamaLabel.gameObject.SetActive(true);
		m_StatusLabel[0].text = m_Atk.ToString();
		m_StatusLabel[1].text = m_Matk.ToString();
		m_StatusLabel[2].text = m_Hp.ToString();
		m_StatusLabel[3].text = m_Def.ToString();
		m_StatusLabel[4].text = m_MDef.ToString();
		m_StatusLabel[5].text = m_MaxStamina.ToString();
		m_StatusLabel[6].text = m_AllAttribute[2].ToString();
		m_StatusLabel[7].text = m_AllAttribute[4].ToString();
		m_StatusLabel[8].text = m_AllAttribute[6].ToString();
		m_StatusLabel[9].text = m_AllAttribute[3].ToString();
		m_StatusLabel[10].text = m_AllAttribute[5].ToString();
	}

    /// <summary>
    /// Values double as indices into m_AbilityObjectList and match the server's ability_id. NONE =
    /// 0 is why both responses require ability_id &gt; 0.
    /// </summary>
    private enum ABILITY_ID
    {
        NONE = 0,
        HP,
        ATK,
        DEF,
        M_ATK,
        M_DEF,
        NON_ATTRIBUTE,
        FIRE,
        WATER,
        WOOD,
        METAL,
        EARTH,
		STAMINA_MAX,
		STAMINA_SPEED,
    }

	private enum TAB_TYPE
	{
		STATUS,
		ATTRIBUTE,
	}

	/// <summary>
	/// Runs once from Start. The view is built after the fetch finishes whether it succeeded or
	/// not, so a failed fetch shows the initial zeros.
	/// </summary>
	private IEnumerator LoadAbilityBordList()
	{
		while(GameManager.IsConnectingArrive())
		{
			yield return null;
		}

		yield return StartCoroutine(ConnectGetAbilityBordList());

		if (isShowTutorialPanel)
		{
			// The panel's close callback clears the field, which OnBackKey relies on to stop
			// intercepting the back key.
			this.tutorialPanel = TutorialPanelController.getInstance().setTutorialPanel(1, tutopanelParentObject.transform, () => {
				this.tutorialPanel = null;
			});
		}
		else if(this.tutorialPanel != null)
		{
			this.tutorialPanel = null;
		}
		
		setStatusLabel();

		foreach (AbilityObject ao in m_AbilityObjectList)
		{
			if (ao != null)
			{
				ao.Init(m_GenerationCnt, m_AbilityPoint);
			}
		}
				
		// Reapplies m_SelectTab, which also sets the widget height for the open tab.
		if (m_SelectTab == TAB_TYPE.STATUS)
		{
			setView(TAB_TYPE.STATUS, true);
			setView(TAB_TYPE.ATTRIBUTE, false);
		}
		else
		{
			setView(TAB_TYPE.STATUS, false);
			setView(TAB_TYPE.ATTRIBUTE, true);
		}
	}

	/// <summary>
	/// Fetches the whole board. The indicator opens once the request starts and closes at the end
	/// on every path.
	/// </summary>
	private IEnumerator ConnectGetAbilityBordList()
	{
		while (!Account.Controller.IsLogon() || m_IsConnecting)
		{
			yield return null;
		}

		if (m_ApiConnect != null)
		{
			m_ApiConnect = null;
		}

		m_ApiConnect = new ApiConnect();

		m_ApiConnect.Init(ApiUrl.API_ID.ABILITY_BORD_LIST);
		m_ApiConnect.Start();

		m_IsConnecting = true;
		GameManager.OpenIndicator();

		while (!m_ApiConnect.IsDone)
		{
			yield return null;
		}

		if (m_ApiConnect.State == ApiConnect.STATE_SUCCESS)
		{
			string jsonStr = m_ApiConnect.ResponseJson;

			IDictionary data = (IDictionary)Json.Deserialize(jsonStr);

			if (data != null)
			{
				IDictionary abilityList = JsonAccessor.TryGetValueJ<IDictionary>(data, "ability_list", null);

				if (abilityList != null)
				{
					// Each entry carries its own ability_id, which picks the row, so the
					// dictionary keys are not used. An entry with no ability_id reads as -1 and is
					// skipped.
					foreach (string key in abilityList.Keys)
					{
						IDictionary itemDic = abilityList[key] as IDictionary;

						if (itemDic != null)
						{
							int ability_id = JsonAccessor.TryGetValueJ(itemDic, "ability_id", -1);
							if (ability_id > 0 && m_AbilityObjectList[ability_id] != null)
							{
								m_AbilityObjectList[ability_id].SetData(itemDic);
							}
						}
					}

					IDictionary allAttribute = JsonAccessor.TryGetValueJ<IDictionary>(data, "all_attribute", null);

					if (allAttribute != null)
					{
						// Keys that fail to parse as integers are ignored; a parsed key becomes
						// the array index.
						foreach (string key in allAttribute.Keys)
						{
							int keyOut;
							if (int.TryParse(key, out keyOut))
							{
								m_AllAttribute[keyOut] = JsonAccessor.TryGetValueJ(allAttribute, key, 0);
							}
						}
					}

					// These totals sit inside the ability_list check, so they are read only when
					// that list is present; missing keys become 0 or false.
					this.isShowTutorialPanel = JsonAccessor.TryGetValueJ(data, "is_tutorial", false);

					m_AbilityPoint = JsonAccessor.TryGetValueJ(data, "ability_point", 0);
					m_Atk = JsonAccessor.TryGetValueJ(data, "atk", 0);
					m_Def = JsonAccessor.TryGetValueJ(data, "def", 0);
					m_Hp = JsonAccessor.TryGetValueJ(data, "hp", 0);
					m_Matk = JsonAccessor.TryGetValueJ(data, "m_atk", 0);
					m_MDef = JsonAccessor.TryGetValueJ(data, "m_def", 0);
					m_MaxStamina = JsonAccessor.TryGetValueJ(data, "max_stamina", 0);
					m_TotalPower = JsonAccessor.TryGetValueJ(data, "total_power", 0);

					m_GenerationCnt = JsonAccessor.TryGetValueJ(data, "generation_cnt", 0);
				}
			}
		}

		m_IsConnecting = false;
		GameManager.CloseIndicator();
	}

	/// <summary>
	/// Performs one level-up. A failed or missing reply ends the coroutine before the animation and
	/// leaves the view unchanged.
	/// </summary>
	private IEnumerator UpDateAbilityBord()
	{
		yield return StartCoroutine(ConnectUpDateAbilityBord());
		if (m_ApiConnect == null || m_ApiConnect.State != ApiConnect.STATE_SUCCESS)
		{
			yield break;
		}
		
		// The mask goes up with the animation and stays up after it ends; CloseLevelPopup lowers
		// it when the level-up popup closes.
		m_SkeletonAnimation.gameObject.SetActive(true);
		m_SkeletonAnimationMask.SetActive(true);
		m_SkeletonAnimation.Sprite.PlayAnimationAt(m_SkeletonAnimation.animationNumber, false);
		while(m_SkeletonAnimation.Sprite.IsPlayingAnimation())
		{
			yield return null;
		}
		m_SkeletonAnimation.gameObject.SetActive(false);

		setStatusLabel();
		foreach (AbilityObject ao in m_AbilityObjectList)
		{
			if (ao != null)
			{
				ao.Init(m_GenerationCnt, m_AbilityPoint);
			}
		}
		Header.GetInstance().SetTotalPower(m_TotalPower);
		// When the reply carried next_ability_list for this row, its oldData and nowData now hold
		// the records from before and after the update.
		m_LevelUpPopup.Open(m_AbilityObjectList[(int)m_SelectIndex]);
	}


	/// <summary>
	/// Sends the selected row's record id (nowData.id, not the ability id) and applies the reply.
	/// </summary>
	private IEnumerator ConnectUpDateAbilityBord()
	{
		while (!Account.Controller.IsLogon() || m_IsConnecting)
		{
			yield return null;
		}

		if (m_ApiConnect != null)
		{
			m_ApiConnect = null;
		}

		m_ApiConnect = new ApiConnect();

		m_ApiConnect.Init(ApiUrl.API_ID.ABILITY_BORD_UPDATE);
		m_ApiConnect.AddPostParam("id", m_AbilityObjectList[(int)m_SelectIndex].nowData.id);
		m_ApiConnect.Start();

		m_IsConnecting = true;
		GameManager.OpenIndicator();

		while (!m_ApiConnect.IsDone)
		{
			yield return null;
		}

		if (m_ApiConnect.State == ApiConnect.STATE_SUCCESS)
		{
			string jsonStr = m_ApiConnect.ResponseJson;

			IDictionary data = (IDictionary)Json.Deserialize(jsonStr);

			if (data != null)
			{
				// setOld runs before SetData so the previous record stays in oldData.
				int ability_id = JsonAccessor.TryGetValueJ(data, "ability_id", -1);
				if (ability_id > 0 && m_AbilityObjectList[ability_id] != null)
				{
					IDictionary nextAbilityList = JsonAccessor.TryGetValueJ<IDictionary>(data, "next_ability_list", null);
					if (nextAbilityList != null)
					{
						m_AbilityObjectList[ability_id].setOld();
						m_AbilityObjectList[ability_id].SetData(nextAbilityList);
					}
				}

                // Header stamina values change only for keys that are present in the reply.
                if (data.Contains("stamina"))
                {
                    Header.GetInstance().SetStamina(JsonAccessor.TryGetValueJ(data, "stamina", 0));
                }

                if (data.Contains("max_stamina"))
                {
                    Header.GetInstance().SetStaminaMax(JsonAccessor.TryGetValueJ(data, "max_stamina", 0));
                }

                if (data.Contains("recovery_list"))
                {
                    List<Header.StaminaAutoRecovery> StaminaRecovery = new List<Header.StaminaAutoRecovery>();

                    if (!data.Contains("false"))
                    {
                        IDictionary receiveds = data["recovery_list"] as IDictionary;

                        if (receiveds != null)
                        {
                            foreach (object key in receiveds.Keys)
                            {
                                string keyStr = key.ToString();

                                IDictionary presents = receiveds[keyStr] as IDictionary;

                                if (presents != null)
                                {
                                    Header.StaminaAutoRecovery StaminaRec = new Header.StaminaAutoRecovery();
                                    if (presents.Contains("end_seconds"))
                                    {
                                        StaminaRec.endSeconds = JsonAccessor.TryGetValueJ(presents, "end_seconds", 0);
                                    }
                                    if (presents.Contains("end_stamina"))
                                    {
                                        StaminaRec.endStamina = JsonAccessor.TryGetValueJ(presents, "end_stamina", 0);
                                    }
                                    if (presents.Contains("speed"))
                                    {
                                        StaminaRec.speed = JsonAccessor.TryGetValueJ(presents, "speed", 0);
                                    }

                                    // Each entry is stamped with the current real time, so its
                                    // seconds count from when the reply was handled.
                                    StaminaRec.startRealtimeSinceStartup = Time.realtimeSinceStartup;

                                    StaminaRecovery.Add(StaminaRec);
                                }
                            }
                        }
                    }

                    // The header's recovery list is replaced only when at least one entry was
                    // parsed.
                    if (StaminaRecovery.Count > 0)
                    {
                        Header.GetInstance().StaminaRecoverySet(StaminaRecovery);
                    }
                }
				if (data.Contains("exist_be_able_get_board_parts"))
				{
					// Stores the footer's flag, then redraws its board icon from that flag.
					Footer.GetInstance().getFooterApi().FooterData.existBeAbleGetBoardParts = JsonAccessor.TryGetValueJ(data, "exist_be_able_get_board_parts", 0);
					
					Footer.GetInstance().getFooterApi().SetAbirityBordIconExc();
				}

                IDictionary allAttribute = JsonAccessor.TryGetValueJ<IDictionary>(data, "all_attribute", null);

				if (allAttribute != null)
				{
					foreach (string key in allAttribute.Keys)
					{
						int keyOut;
						if (int.TryParse(key, out keyOut))
						{
							m_AllAttribute[keyOut] = JsonAccessor.TryGetValueJ(allAttribute, key, 0);
						}
					}
				}

				// Unlike in the list request, these totals are read whenever the reply parses, and
				// default to 0 when absent.
				m_AbilityPoint = JsonAccessor.TryGetValueJ(data, "ability_point", 0);
				m_Atk = JsonAccessor.TryGetValueJ(data, "atk", 0);
				m_Def = JsonAccessor.TryGetValueJ(data, "def", 0);
				m_Hp = JsonAccessor.TryGetValueJ(data, "hp", 0);
				m_Matk = JsonAccessor.TryGetValueJ(data, "m_atk", 0);
				m_MDef = JsonAccessor.TryGetValueJ(data, "m_def", 0);
				m_MaxStamina = JsonAccessor.TryGetValueJ(data, "max_stamina", 0);
				m_TotalPower = JsonAccessor.TryGetValueJ(data, "total_power", 0);
			}
		}

		m_IsConnecting = false;
		GameManager.CloseIndicator();
	}
	
	/// <summary>
	/// Stores the tab choice, which LoadAbilityBordList reapplies if it has not finished yet.
	/// </summary>
	public void OnStatusBtn()
	{
		m_SelectTab = TAB_TYPE.STATUS;

		setView(TAB_TYPE.STATUS, true);
		setView(TAB_TYPE.ATTRIBUTE, false);

		Sound.GetInstance().PlaySE(Sound.SE_ID.ID_03);
	}

	public void OnAttributeBtn()
	{
		m_SelectTab = TAB_TYPE.ATTRIBUTE;

		setView(TAB_TYPE.STATUS, false);
		setView(TAB_TYPE.ATTRIBUTE, true);

		Sound.GetInstance().PlaySE(Sound.SE_ID.ID_03);
	}

	/// <summary>
	/// Jump buttons move the scroll bar to fixed positions: the status list in steps of 0.2 (attack
	/// 0 through stamina 1), the attribute list in steps of 0.25 (fire 0 through earth 1).
	/// </summary>
	public void OnStatusAtkBtn()
	{
		m_ScrollBar.value = 0f;
		Sound.GetInstance().PlaySE(Sound.SE_ID.ID_03);
	}

	public void OnStatusDefBtn()
	{
		m_ScrollBar.value = 0.2f;
		Sound.GetInstance().PlaySE(Sound.SE_ID.ID_03);
	}

	public void OnStatusMAtkBtn()
	{
		m_ScrollBar.value = 0.4f;
		Sound.GetInstance().PlaySE(Sound.SE_ID.ID_03);
	}

	public void OnStatusMDefBtn()
	{
		m_ScrollBar.value = 0.6f;
		Sound.GetInstance().PlaySE(Sound.SE_ID.ID_03);
	}

	public void OnStatusHpBtn()
	{
		m_ScrollBar.value = 0.8f;
		Sound.GetInstance().PlaySE(Sound.SE_ID.ID_03);
	}

	public void OnStatusStaminaBtn()
	{
		m_ScrollBar.value = 1f;
		Sound.GetInstance().PlaySE(Sound.SE_ID.ID_03);
	}

	public void OnStatusFireBtn()
	{
		m_ScrollBar.value = 0f;
		Sound.GetInstance().PlaySE(Sound.SE_ID.ID_03);
	}

	public void OnStatusWaterBtn()
	{
		m_ScrollBar.value = 0.25f;
		Sound.GetInstance().PlaySE(Sound.SE_ID.ID_03);
	}

	public void OnStatusWoodBtn()
	{
		m_ScrollBar.value = 0.5f;
		Sound.GetInstance().PlaySE(Sound.SE_ID.ID_03);
	}

	public void OnStatusMetalBtn()
	{
		m_ScrollBar.value = 0.75f;
		Sound.GetInstance().PlaySE(Sound.SE_ID.ID_03);
	}

	public void OnStatusEarthBtn()
	{
		m_ScrollBar.value = 1f;
		Sound.GetInstance().PlaySE(Sound.SE_ID.ID_03);
	}

	/// <summary>
	/// Each level-up button passes its ABILITY_ID, which selects the row whose nowData.id is sent
	/// later.
	/// </summary>
	public void OnLvUpAtkBtn()
	{
		startReleasePopup(ABILITY_ID.ATK);
		Sound.GetInstance().PlaySE(Sound.SE_ID.ID_01);
	}

	public void OnLvUpDefBtn()
	{
		startReleasePopup(ABILITY_ID.DEF);
		Sound.GetInstance().PlaySE(Sound.SE_ID.ID_01);
	}

	public void OnLvUpMAtkBtn()
	{
		startReleasePopup(ABILITY_ID.M_ATK);
		Sound.GetInstance().PlaySE(Sound.SE_ID.ID_01);
	}

	public void OnLvUpMDefBtn()
	{
		startReleasePopup(ABILITY_ID.M_DEF);
		Sound.GetInstance().PlaySE(Sound.SE_ID.ID_01);
	}

	public void OnLvUpHpBtn()
	{
		startReleasePopup(ABILITY_ID.HP);
		Sound.GetInstance().PlaySE(Sound.SE_ID.ID_01);
	}

	public void OnLvStaminaBtn()
	{
		startReleasePopup(ABILITY_ID.STAMINA_MAX);
		Sound.GetInstance().PlaySE(Sound.SE_ID.ID_01);
	}

	public void OnLvUpFireBtn()
	{
		startReleasePopup(ABILITY_ID.FIRE);
		Sound.GetInstance().PlaySE(Sound.SE_ID.ID_01);
	}

	public void OnLvUpWaterBtn()
	{
		startReleasePopup(ABILITY_ID.WATER);
		Sound.GetInstance().PlaySE(Sound.SE_ID.ID_01);
	}

	public void OnLvUpWoodBtn()
	{
		startReleasePopup(ABILITY_ID.WOOD);
		Sound.GetInstance().PlaySE(Sound.SE_ID.ID_01);
	}

	public void OnLvUpMetalBtn()
	{
		startReleasePopup(ABILITY_ID.METAL);
		Sound.GetInstance().PlaySE(Sound.SE_ID.ID_01);
	}

	public void OnLvUpEarthBtn()
	{
		startReleasePopup(ABILITY_ID.EARTH);
		Sound.GetInstance().PlaySE(Sound.SE_ID.ID_01);
	}

	/// <summary>
	/// Fades to black over 0.15 seconds, then ChengeScene loads the lobby.
	/// </summary>
	public void OnBackBtn()
	{
		Sound.GetInstance().PlaySE(Sound.SE_ID.ID_02);

		GameManager.EndFade();
		GameManager.PlayFade(GameManager.Fade.BlackOut, 0.15f, ChengeScene);
	}

	/// <summary>
	/// No only closes the popup; Yes closes it and starts the level-up coroutine.
	/// </summary>
	public void OnReleasePopupNoBtn()
	{
		m_ReleasePopup.Close();
	}
	public void OnReleasePopupYesBtn()
	{
		m_ReleasePopup.Close();
		StartCoroutine(UpDateAbilityBord());
	}

	public void OnLevelPopupYesBtn()
	{
		m_LevelUpPopup.Close(CloseLevelPopup);
	}

	/// <summary>
	/// Close callback for the level-up popup; it lowers the mask raised in UpDateAbilityBord.
	/// </summary>
	void CloseLevelPopup()
	{
		m_SkeletonAnimationMask.SetActive(false);
	}
}
