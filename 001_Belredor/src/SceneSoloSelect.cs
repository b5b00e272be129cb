/*
 * Solo stage selection scene with three pages. Start and every Update poll two request state
 * machines. The first fetches the stage list once after login. For each quest entry it builds a
 * Stage, plus an empty area list, an ApiConnect and two flags at the same index. When
 * SetStageListNumber picks an index, the second fetches that stage's areas once, caches them and
 * shows the area page. Indices in StageList, AreaList, ConnecApiArea and both flag lists must stay
 * aligned, since one number addresses all of them.
 */
using UnityEngine;
using MiniJSON;
using System.Collections;
using System.Collections.Generic;
using Torteza;
using Torteza.Net;
using Web;

/// <summary>
/// ソロバトルステージ選択画面
/// </summary>
public class SceneSoloSelect : NativeBaseScene
{
	#region variables

	#region parent objects

	/// <summary> 親オブジェクト </summary>
	[SerializeField] private GameObject ParentCamera = null;
	/// <summary> ステージ選択画面 </summary>
	[SerializeField] private SoloStageSelect StageSelect = null;
	/// <summary> 前提エリア選択画面 </summary>
	[SerializeField] private SoloAreaSelect AreaSelect = null;
	/// <summary> ショップ拡張 </summary>
	[SerializeField] private GameObject StaminaRecovery = null;

	/// <summary>
	/// Created lazily by StaminaRecoveryOpen and reused while the reference is non-null, so
	/// repeated taps do not stack copies.
	/// </summary>
	private GameObject instanceStaminaRecovery;

	#endregion

	/// <summary> 各ページ配列 </summary>
	public GameObject[] PageList = new GameObject[0];
	/// <summary> コンテンツ番号配列 （0 = ステージ選択画面, 1 = エリア選択画面, 2 = 確認画面） </summary>
	public enum Page
	{
		/// <summary>
		/// Values are indexes into PageList. ChangePage activates only the element whose index
		/// matches, and OnBackKey reads activeSelf at these three indexes.
		/// </summary>
		STAGE_SELECT = 0,
		/// <summary>
		/// Whenever index 1 is activated, ChangePage runs AreaSelect.Init with setStageListNum, so
		/// the area page is initialized each time it is shown.
		/// </summary>
		AREA_SELECT,
		CONFIRMATION,
		END,
	}

	/// <summary> 現在のステージリスト管理番号 </summary>
	[HideInInspector]
	public int nowStageListNum = -1;
	/// <summary> エリア選択時のステージリスト管理番号 </summary>
	[HideInInspector]
	public int setStageListNum = -1;

	#region for stage

	/// <summary> ステージ情報用リスト </summary>
	public List<Stage> StageList = new List<Stage>();
	/// <summary> ステージ API接続用インスタンス </summary>
	private ApiConnect ConnectApiStage = new ApiConnect();
	/// <summary> 通信開始フラグ </summary>
	private bool startSoloSelectFlag = true;
	/// <summary> ログイン終了後の通信フラグ </summary>
	private bool loginSoloSelectFlag = true;
	/// <summary> ステージ取得通信許可フラグ </summary>
	private bool apiStageAccessFlag = true;

	#endregion

	#region for area

	/// <summary> エリア情報用リスト </summary>
	public List<List<Area>> AreaList = new List<List<Area>>();
	/// <summary> エリア API接続用インスタンスリスト </summary>
	private List<ApiConnect> ConnecApiArea = new List<ApiConnect>();
	/// <summary> 通信開始フラグリスト </summary>
	private List<bool> startAreaSelectFlag = new List<bool>();
	/// <summary> ログイン終了後の通信フラグリスト </summary>
	private List<bool> loginAreaSelectFlag= new List<bool>();

	#endregion

	/// <summary> 選択したステージ情報 </summary>
	public Stage SelectStage = new Stage();

	/// <summary> 選択したエリア情報 </summary>
	public Area SelectArea = new Area();

	#endregion


	#region inner classes

	#region ステージ

	/// <summary>
	/// ステージ一覧
	/// </summary>
	public class Stage
	{
		/// <summary> マスタID(クエストマスタ) </summary>
		public int id;
		/// <summary> クエストタイプ </summary>
		public int questType;
		/// <summary> 優先度 </summary>
		public int priority;
		/// <summary> ユーザステージID </summary>
		public int userStageID;
		/// <summary> プレイ可能フラグ </summary>
		public int enabledPlay;
		/// <summary> ステージ名 </summary>
		public string name;
		/// <summary> 背景ID </summary>
		public int backgroundID;
		/// <summary> 推奨属性ID </summary>
		public int attribute;
		/// <summary> 条件数 </summary>
		public int openConditionCnt;
		/// <summary> エリア取得フラグ </summary>
		public bool areaLoadFlag = false;
	}

	#endregion

	#region エリア

	/// <summary>
	/// エリア報酬
	/// </summary>
	public class productRewards
	{
		/// <summary>
		/// Filled from item_type, item_id, item_cnt, mng_id, avatar_category and rarity of each
		/// reward entry in ApiAreaAccess; a missing key gives 0 or an empty string.
		/// </summary>
		public int type;			//報酬アイテムの種類
		public int id;				//報酬アイテムID
		public int cnt;				//報酬アイテムの所持数
		public string mngID = string.Empty;			//報酬アバターの管理ID
		public int avatarCategory;	//報酬アバターのカテゴリ
		public int rarity;			//報酬アバターのレアリティ
	}

	/// <summary>
	/// エリア一覧
	/// </summary>
	public class Area
	{
		/// <summary> マスタID(ステージマスタ) </summary>
		public int id;
		/// <summary> プレイ可能フラグ </summary>
		public int enabledPlay;
		/// <summary> ハイライト対象フラグ </summary>
		public int highlightType;
		/// <summary> 消費スタミナ </summary>
		public int stamina;
		/// <summary> クリアフラグ </summary>
		public int isClear;
		/// <summary> New 表示フラグ </summary>
		public int isNew;
		/// <summary> 道中の進捗度合い </summary>
		public int progress;
		/// <summary> クエストID </summary>
		public int questID;
		/// <summary> ウェーブ数 </summary>
		public int waveSize;
		/// <summary> ステージタイプ </summary>
		public int stageType;
		/// <summary> 背景ID </summary>
		public int backgroundId;
		/// <summary> ステージ名 </summary>
		public string name;
		/// <summary> 特効属性リスト </summary>
		public List<int> Attributes = new List<int>();
		/// <summary> エリア攻略報酬リスト </summary>
		public List<productRewards> Rewards = new List<productRewards>();
		/// <summary> エリア初回攻略報酬リスト </summary>
		public List<productRewards> FirstRewards = new List<productRewards>();
	}

	#endregion

	#endregion


	#region referenses methods

	/// <summary>
	/// ステージAPI通信
	/// </summary>
	private void ApiStageAccess()
	{
		// Cleared once a response is handled and never set again, so stage polling ends for the
		// scene's life and ApiAreaAccess is allowed to run.
		if (apiStageAccessFlag == true)
		{
			if (ConnectApiStage.IsDone == false)
			{
				// Until the account is logged on nothing is sent. loginSoloSelectFlag then lets
				// Init and Start run only once, and later frames just wait for IsDone.
				if (Account.Controller.IsLogon() == true && loginSoloSelectFlag == true)
				{
					loginSoloSelectFlag = false;
					
					ConnectApiStage.Init(ApiUrl.API_ID.SOLO_BATTLE_STAGE);
					ConnectApiStage.Start(true);

					// The indicator stays open until the response branch closes it.
					GameManager.OpenIndicator();
				}
			}
			else
			{
				string responseJson = ConnectApiStage.ResponseJson;
				IDictionary jsonDictionary = MiniJSON.Json.Deserialize(responseJson) as IDictionary;
				
				// If the JSON does not parse to a dictionary or lacks "quest", no stages are
				// added. The branch still clears the flag, initializes StageSelect with an empty
				// list, closes the indicator and starts the BGM.
				if (jsonDictionary != null && jsonDictionary.Contains("quest") == true)
				{
					// チュートリアルかどうかを取得
					int isTutorial = 0;
					
					if(jsonDictionary.Contains("is_tutorial"))
					{
						// is_tutorial defaults to 0, so only a positive value shows the solo
						// battle tutorial panel under ParentCamera.
						isTutorial = jsonDictionary.TryGetValueJ("is_tutorial", 0);
					}
					
					// チュートリアルならナビパネル表示制御
					if(isTutorial > 0)
					{
						TutorialPanelController.getInstance().setTutorialPanel(TutorialPanelController.PANEL_ID_SOLO_BATTLE,
						                                                       ParentCamera.transform,
						                                                       null,
						                                                       null,
						                                                       null,
						                                                       true);
					}

					IDictionary questDictionary = jsonDictionary["quest"] as IDictionary;
					// Each quest entry becomes one Stage in key enumeration order. That order
					// fixes the list index later passed to SetStageListNumber.
					foreach (object questKey in questDictionary.Keys)
					{
						string keyString = questKey.ToString();
						IDictionary questData= questDictionary[keyString] as IDictionary;

						// ステージ情報格納クラスの生成
						Stage stageInfo = new Stage();
						stageInfo.id				= questData.TryGetValueJ("id", 0);
						stageInfo.questType			= questData.TryGetValueJ("quest_type", 0);
						stageInfo.priority			= questData.TryGetValueJ("priority", 0);
						stageInfo.userStageID 		= questData.TryGetValueJ("user_stage_id", 0);
						stageInfo.enabledPlay		= questData.TryGetValueJ("enabled_play", 0);
						stageInfo.name				= questData.TryGetValueJ("name", string.Empty);
						stageInfo.backgroundID		= questData.TryGetValueJ("background_id", 0);
						// attribute falls back to 2, not 0, when the key is missing.
						stageInfo.attribute			= questData.TryGetValueJ("attribute", 2);
						stageInfo.openConditionCnt	= questData.TryGetValueJ("open_condition_cnt", 0);
						
						// ステージ情報リストへ追加
						StageList.Add(stageInfo);

						// エリアリストの生成
						List<Area> areaInfo = new List<Area>();
						// AreaList, ConnecApiArea and both flag lists each get exactly one entry
						// per stage at the same index, so setStageListNum can address all of them.
						AreaList.Add(areaInfo);

						// エリア API 通信用インスタンス生成
						ApiConnect connectArea = new ApiConnect();
						ConnecApiArea.Add(connectArea);

						bool startSelectFlag = false;
						startSelectFlag = true;
						startAreaSelectFlag.Add(startSelectFlag);

						bool loginSelectFlag = false;
						loginSelectFlag = true;
						// Each stage starts with its login flag true; ApiAreaAccess consumes it to
						// send that stage's request once.
						loginAreaSelectFlag.Add(loginSelectFlag);
					}
				}

				// Cleared whether or not the quest data parsed, so a response without stages is
				// not requested again.
				apiStageAccessFlag = false;
				
				// ステージ選択画面の初期化
				StageSelect.Init();
				
				GameManager.CloseIndicator();
				Sound.GetInstance().PlayBGM(Sound.BGM_ID.ID_04);
			}
		}	
	}

	/// <summary>
	/// エリアAPI通信
	/// </summary>
	private void ApiAreaAccess()
	{
		// Runs only after stages are loaded and while the chosen index differs from the one last
		// shown. For example, SetStageListNumber(2) with nowStageListNum at -1 keeps this active
		// until nowStageListNum becomes 2. setStageListNum must be a valid StageList index by
		// then.
		if (apiStageAccessFlag == false && nowStageListNum != setStageListNum)
		{
			// エリア情報取得ずみかどうか
			if (StageList[setStageListNum].areaLoadFlag == false)
			{
				if (ConnecApiArea[setStageListNum].IsDone == false)
				{
					// Unlike the stage request, this does not check login state. The per-stage
					// flag makes Init, the quest_id parameter and Start happen once for that
					// index.
					if (loginAreaSelectFlag[setStageListNum])
					{
						loginAreaSelectFlag[setStageListNum] = false;

						ConnecApiArea[setStageListNum].Init(ApiUrl.API_ID.SOLO_BATTLE_AREA);
						// quest_id is the Stage.id taken from the stage response for this index.
						ConnecApiArea[setStageListNum].AddPostParam("quest_id", StageList[setStageListNum].id);
						ConnecApiArea[setStageListNum].Start(true);
						
						GameManager.OpenIndicator();
					}
				}
				else
				{
					string responseJson = ConnecApiArea[setStageListNum].ResponseJson;
					IDictionary data = (IDictionary)MiniJSON.Json.Deserialize(responseJson);

					// Areas are read only when the JSON parses to a dictionary holding a "stage"
					// key. Otherwise the area list stays empty, areaLoadFlag stays false, and the
					// area page is still shown below.
					if (data != null)
					{
						// エリア情報の格納
						IDictionary responseData = MiniJSON.Json.Deserialize(responseJson) as IDictionary;
						if (responseData != null && responseData.Contains("stage") == true)
						{
							IDictionary stageDictionary = data["stage"] as IDictionary;

							if( stageDictionary!= null )
							{
								// Each entry becomes one Area appended in key order. areaLoadFlag
								// is set inside this loop, so it turns true only if at least one
								// area was stored.
								foreach (object stageKey in stageDictionary.Keys)
								{
									string keyString = stageKey.ToString();
									IDictionary stageData= stageDictionary[keyString] as IDictionary;

									// エリア情報格納クラスの生成
									Area areaInfo = new Area();
									areaInfo.id				= stageData.TryGetValueJ("id", 0);
									areaInfo.enabledPlay	= stageData.TryGetValueJ("enabled_play", 0);
									areaInfo.highlightType	= stageData.TryGetValueJ("highlight_type", 0);
									areaInfo.stamina		= stageData.TryGetValueJ("stamina", 0);
									areaInfo.isClear		= stageData.TryGetValueJ("is_clear", 0);
									areaInfo.isNew			= stageData.TryGetValueJ("is_new", 0);
									areaInfo.progress		= stageData.TryGetValueJ("progress", 0);
									areaInfo.questID		= stageData.TryGetValueJ("quest_id", 0);
									areaInfo.waveSize		= stageData.TryGetValueJ("wave_size", 0);
									areaInfo.name			= stageData.TryGetValueJ("name", string.Empty);
									areaInfo.stageType		= stageData.TryGetValueJ("stage_type", 0);
									// background_id falls back to 1, while the other numeric
									// fields fall back to 0.
									areaInfo.backgroundId	= stageData.TryGetValueJ("background_id", 1);

									// 特効属性リスト格納
									IDictionary attributeList = (IDictionary)stageData["advantageous_attributes"];
									// Each value of the advantageous_attributes object is
									// appended, falling back to 0; its keys are only used for
									// lookup.
									if (attributeList != null)
									{
										foreach (object attributeKey in attributeList.Keys)
										{
											int attributeID = attributeList.TryGetValueJ(attributeKey.ToString(), 0);

											areaInfo.Attributes.Add(attributeID);
										}
									}

									// エリア攻略報酬リストの作成
									IDictionary rewardsList = (IDictionary)stageData["rewards"];
									// Each reward entry maps to one productRewards; first_rewards
									// below is parsed the same way into FirstRewards.
									if (rewardsList != null)
									{
										foreach (object rewardsKey in rewardsList.Keys)
										{
											string keyStringRewards = rewardsKey.ToString();
											IDictionary rewardsData = rewardsList[keyStringRewards] as IDictionary;

											productRewards productData = new productRewards();
											productData.cnt = rewardsData.TryGetValueJ("item_cnt", 0);
											productData.id = rewardsData.TryGetValueJ("item_id", 0);
											productData.type = rewardsData.TryGetValueJ("item_type", 0);
											productData.mngID = rewardsData.TryGetValueJ("mng_id", string.Empty);
											productData.avatarCategory = rewardsData.TryGetValueJ("avatar_category", 0);
											productData.rarity = rewardsData.TryGetValueJ("rarity", 0);

											areaInfo.Rewards.Add(productData);
										}
									}

									// エリア初回攻略報酬リストの作成
									IDictionary firstRewardsList = (IDictionary)stageData["first_rewards"];
									if (firstRewardsList != null)
									{
										foreach (object rewardsKey in firstRewardsList.Keys)
										{
											string keyStringRewards = rewardsKey.ToString();
											IDictionary rewardsData = firstRewardsList[keyStringRewards] as IDictionary;
											
											productRewards productData = new productRewards();
											productData.cnt = rewardsData.TryGetValueJ("item_cnt", 0);
											productData.id = rewardsData.TryGetValueJ("item_id", 0);
											productData.type = rewardsData.TryGetValueJ("item_type", 0);
											productData.mngID = rewardsData.TryGetValueJ("mng_id", string.Empty);
											productData.avatarCategory = rewardsData.TryGetValueJ("avatar_category", 0);
											productData.rarity = rewardsData.TryGetValueJ("rarity", 0);
											
											areaInfo.FirstRewards.Add(productData);
										}
									}

									// エリア情報リストへ格納
									AreaList[setStageListNum].Add(areaInfo);

									// エリアの取得完了
									StageList[setStageListNum].areaLoadFlag = true;
								}
							}
						}
					}

					// エリア選択画面の初期化
					AreaSelect.Init(setStageListNum);

					// ステージの管理番号保存
					nowStageListNum = setStageListNum;

					// エリア選択画面への遷移
					ChangePage(Page.AREA_SELECT);

					// On every completed response, whether it parsed or not, nowStageListNum is
					// updated, the page switches and the indicator closes. The inequality check at
					// the top then stops further polling.
					GameManager.CloseIndicator();
				}
			}
			// エリア情報取得ずみ
			else
			{
				// エリア選択画面の初期化
				AreaSelect.Init(setStageListNum);
				
				// ステージの管理番号保存
				nowStageListNum = setStageListNum;
				
				// エリア選択画面への遷移
				ChangePage(Page.AREA_SELECT);
				
				// Cached areas skip the request and go straight to initializing and showing the
				// area page.
				GameManager.CloseIndicator();
			}
		}
	}
	#endregion

	#region method

	/// <summary>
	/// 選択したステージの管理番号
	/// </summary>
	public void SetStageListNumber(int listNumber)
	{
		// Only records the choice; the next ApiAreaAccess call in Update does the fetch or the
		// cached page switch.
		setStageListNum = listNumber;
	}

	/// <summary>
	/// 取得したステージの管理番号
	/// </summary>
	public int GetStageListNumber()
	{
		// Returns -1 until the first area page has been shown.
		return nowStageListNum;
	}

	#endregion

	#region Monobehaviours

	/// <summary>
	/// Header and footer are attached under ParentCamera at panel depth 7, and the stage page is
	/// shown before polling. Start also polls once, so the stage request can go out without waiting
	/// for the first Update.
	/// </summary>
	private void Start()
	{
		AttachHeaderObject(ParentCamera.transform);
		AttachFooterObject(ParentCamera.transform);
		
		Header.GetInstance().SetPanelDepth(7);
		Header.GetInstance().AccessHeader(true);
		
		Footer.GetInstance().SetPanelDepth(7);
		
		ChangePage(Page.STAGE_SELECT);

		// ステージ取得
		ApiStageAccess();

		// エリア取得
		ApiAreaAccess();
	}

	/// <summary>
	/// Stage handling runs before area handling, so a frame that finishes the stage list can begin
	/// the area check in the same frame.
	/// </summary>
	private void Update()
	{
		// ステージ取得
		ApiStageAccess();

		// エリア取得
		ApiAreaAccess();
	}

	#endregion



	#region public methods

	/// <summary>
	/// ページ遷移
	/// </summary>
	/// <param name="selectPage">表示するページ</param>
	public void ChangePage(Page selectPage)
	{		
		// Every PageList entry is toggled, so none may be null. A selectPage outside the array
		// hides every page.
		for(int i = 0; i < PageList.Length; i++)
		{
			if(i == (int)selectPage)
			{
				PageList[i].SetActive(true);
				
				if(i == 1)
				{
					AreaSelect.Init(setStageListNum);
				}
			}
			else
			{
				PageList[i].SetActive(false);
			}
		}
    }

	/// <summary>
	/// ショップ拡張生成
	/// </summary>
	public void StaminaRecoveryOpen()
	{
		Sound.GetInstance().PlaySE(Sound.SE_ID.ID_01);
		
		// Instantiated under ParentCamera with worldPositionStays false, so it takes the camera's
		// local layout.
		if (instanceStaminaRecovery == null)
		{
			instanceStaminaRecovery = Instantiate(StaminaRecovery) as GameObject;  
			instanceStaminaRecovery.transform.SetParent(ParentCamera.transform, false);
		}
    }

	public override void OnBackKey()
	{
		// The back sound plays before the header gets the key, so it plays even when the header
		// consumes it.
		Sound.GetInstance().PlaySE(Sound.SE_ID.ID_02);
		
		// Only when OnBackKeyHeader returns false is the key passed to the first active page,
		// checked in STAGE_SELECT, AREA_SELECT, CONFIRMATION order.
		if(OnBackKeyHeader() == false)
		{
			// ステージ選択画面
			if (PageList[(int)Page.STAGE_SELECT].activeSelf)
			{
				StageSelect.OnBackButtion();
			}
			// 前提エリア選択画面
			else if (PageList[(int)Page.AREA_SELECT].activeSelf)
			{
				AreaSelect.OnBackButtion();
			}
			// 確認画面
			else if (PageList[(int)Page.CONFIRMATION].activeSelf)
			{
				// The confirmation page's SoloConfirmation component is looked up on each back
				// press.
				SoloConfirmation comp = PageList[(int)Page.CONFIRMATION].GetComponent<SoloConfirmation>();
				comp.OnBackButtion();
			}
		}
	}

	#endregion
}
