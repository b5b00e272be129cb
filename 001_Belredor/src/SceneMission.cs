/*
 * Runs the mission screen: it attaches the shared header and footer to the scene camera, fetches
 * the mission list from the server and sorts it into four lists for the list view. Start calls
 * AccessMission, which starts a coroutine. The coroutine sends the request once the account is
 * logged on, waits for the response, parses the JSON into MissionAchievement records and then
 * initialises MissionListCs and starts the BGM. The parser also sets the tutorial and campaign
 * values and the two icon flags that other code can read. The back button and back key fade out
 * and return to the Lobby scene.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using MiniJSON;

public class SceneMission : NativeBaseScene {
	[SerializeField]
	GameObject ParentCamera;				//メインカメラ

	[SerializeField]
	MissionList	MissionListCs;				//ミッション一覧スクリプト取得

	/// <summary>
	/// Set to true while parsing if any mission has a campaign value of 1 or more; nothing here
	/// ever resets it to false.
	/// </summary>
	[HideInInspector]
	public bool iconCampaignFlag; // キャンペーンアイコン表示
	/// <summary>
	/// Set to true while parsing if any mission has an eventID of 1 or more; like the campaign
	/// flag, it is never reset here.
	/// </summary>
	[HideInInspector]
	public bool iconEventFlag;    // イベントアイコン表示

	#region ミッション情報管理

	/// <summary>
	/// ミッション情報管理
	/// </summary>
	public MissionAll Mission = new MissionAll();

	/// <summary>
	/// The four lists are only appended to while parsing and are never cleared here, so a second
	/// AccessMission call adds its records to those already stored.
	/// </summary>
	public class MissionAll
	{
		public int isTutorial;					//チュートリアルフラグ

		public int isCampaign;					//キャンペーンフラグ

		public int nowPageAchievementToday;		//[本日]達成済みミッション　表示ページ数
		public int nowPageAchievementNomal;		//[通常]達成済みミッション　表示ページ数
		public int nowPageNotAchievementToday;	//[本日]未達成ミッション　　表示ページ数
		public int nowPageNotAchievementNomal;	//[通常]未達成ミッション　　表示ページ数

		//情報リスト
		public List<MissionAchievement> AchievementTodayList = new List<MissionAchievement>();		//本日の達成済みミッションリスト
		public List<MissionAchievement> AchievementNomalList = new List<MissionAchievement>();		//通常の達成済みミッションリスト
		public List<MissionAchievement> NotAchievementTodayList = new List<MissionAchievement>();	//本日の未達成ミッションリスト
		public List<MissionAchievement> NotAchievementNomalList = new List<MissionAchievement>();	//通常の未達成ミッションリスト

		public int ListCountMax = 20;			//リストの表示数
	}

	/// <summary>
	/// ミッションのタイプ
	/// </summary>
	public enum MissionType
	{
		/// <summary>
		/// Each value pairs a category with a clear state, and MissionTemplate.Init branches on it
		/// to pick a row layout.
		/// </summary>
		Today = 0,		//日替わりミッション
		Nomal = 1,		//通常ミッション

		TodayNot = 2,	//未達成の日替わりミッション
		NomalNot = 3,	//未達成の通常ミッション
	}

	/// <summary>
	/// 各ミッション情報
	/// </summary>
	public class MissionAchievement
	{
		/// <summary>
		/// Assigned by the parser from the source category and isClear; it is not read from the
		/// JSON.
		/// </summary>
		public MissionType				myType;							//ミッションリストの種別

		public int						id;								//ミッションID
		public int						type;							//ミッション種別
		/// <summary>
		/// Only exactly 1 counts as cleared; 0 or any other value puts the mission in an uncleared
		/// list.
		/// </summary>
		public int						isClear;						//クリア状態
		public int						cnt;							//ミッションの現在の達成数
		public int						clearCnt;						//ミッションをクリアする条件数
		public int						rewardType;						//ミッションクリア時の報酬 
		public int						rewardID;						//ミッションクリア時の報酬 
		public int						rewardCnt;						//ミッションクリア時の報酬数
		public int						avatarCategory;					//ミッションクリア時の報酬：アバターＩＤ（報酬がアバターの時）
		public int						rarity;							//レアリティ（報酬が背景の時）
		/// <summary>
		/// 1 or more marks the mission as an event mission, both for the badge and for
		/// iconEventFlag.
		/// </summary>
		public int						eventID;						//イベントＩＤ（イベントの時）
		/// <summary>
		/// MissionTemplate maps 1 to easy, 2 to normal and anything else to hard.
		/// </summary>
		public int						level;							//レベル
		/// <summary>
		/// A negative value means no deadline label; 0 or more is shown and counted down in the
		/// row.
		/// </summary>
		public int						receivableSeconds;				//ミッションの受取り可能期間
		public int						campaign;						//キャンペーン
		public string					mngID = string.Empty;			//管理ＩＤ
	}

	#endregion

	/// <summary>
	/// Replaced by a fresh instance on each AccessMission call, and polled by the coroutine.
	/// </summary>
	Torteza.Net.ApiConnect ConnectApiMission = new Torteza.Net.ApiConnect();			//ミッションリスト　アクセス用
	/// <summary>
	/// Makes sure the request is started only once per coroutine run, even though the poll loop
	/// keeps running.
	/// </summary>
	bool						apiMissionAccessFlag		= true;		//ミッションリスト　アクセスフラグ


	/// <summary>
	/// 通信：ミッションリスト
	/// </summary>
	public void AccessMission()
	{
		// A new connection object is created before the coroutine starts, so it polls that
		// connection and not one used by an earlier call.
		ConnectApiMission = new Torteza.Net.ApiConnect();
		StartCoroutine (ApiAccessMission());
	}
	private IEnumerator ApiAccessMission()
	{
		// Reset here so that every new coroutine run can send its request once.
		apiMissionAccessFlag = true;

		while(true)
		{
			// Polls once per fixed update step instead of blocking.
			yield return new WaitForFixedUpdate();
			if( ConnectApiMission.IsDone == false )
			{
				// While the account is not logged on, the loop just keeps waiting; the request
				// goes out on the first poll after logon.
				if( Account.Controller.IsLogon() && apiMissionAccessFlag )
				{
					apiMissionAccessFlag = false;
					ConnectApiMission.Init(Web.ApiUrl.API_ID.MISSION_ACHIEVEMENT_LIST, true);
					ConnectApiMission.Start(true, true);
				}
			}
			else
			{
				string jsonStr = ConnectApiMission.ResponseJson;
				// If the body is not a JSON object, the cast yields null and parsing is skipped,
				// but the list is still initialised below.
				IDictionary json = (IDictionary)Json.Deserialize(jsonStr);

				if( json != null )
				{
					//チュートリアルフラグ抜き出し
					if( json.Contains("is_tutorial"))
					{
						// When the key is missing, the value from any earlier parse is kept, or
						// the default 0.
						Mission.isTutorial = Torteza.JsonAccessor.TryGetValueJ(json, "is_tutorial", 0);
					}

					//チュートリアルフラグによるチュートリアルメッセージの表示制御
					if( Mission.isTutorial > 0 )
					{
						// The tutorial panel is parented to the scene camera's transform.
						TutorialPanelController.getInstance ().setTutorialPanel (TutorialPanelController.PANEL_ID_ACHIEVEMENT, ParentCamera.transform);
					}

					//キャンペーンフラグ抜き出し
					if( json.Contains("is_campaign"))
					{
						Mission.isCampaign = Torteza.JsonAccessor.TryGetValueJ(json, "is_campaign", 0);
					}

					//ミッションリストを抜き出し
					if( json.Contains("achievement_list"))
					{
						// category_0 holds the normal missions and category_1 the daily ones. Each
						// is an object keyed by entry, and only its values are read.
						IDictionary dic = json["achievement_list"] as IDictionary;
						if (dic != null) {
							//通常ミッション：展開
							if (dic.Contains ("category_0")) {
								IDictionary category0 = dic ["category_0"] as IDictionary;
								if (category0 != null) {
									foreach (var key in category0.Keys) {
										string keyStr = key.ToString ();
										IDictionary valueData = category0 [keyStr] as IDictionary;
										
										MissionAchievement Mis = new MissionAchievement ();
										Mis.id							= Torteza.JsonAccessor.TryGetValueJ (valueData, "id", 0);
										Mis.type						= Torteza.JsonAccessor.TryGetValueJ (valueData, "type", 0);
										Mis.isClear						= Torteza.JsonAccessor.TryGetValueJ (valueData, "is_clear", 0);
										Mis.cnt							= Torteza.JsonAccessor.TryGetValueJ (valueData, "cnt", 0);
										Mis.clearCnt					= Torteza.JsonAccessor.TryGetValueJ (valueData, "clear_cnt", 0);
										Mis.rewardType					= Torteza.JsonAccessor.TryGetValueJ (valueData, "reward_type", 0);
										Mis.rewardID					= Torteza.JsonAccessor.TryGetValueJ (valueData, "reward_id", 0);
										Mis.rewardCnt					= Torteza.JsonAccessor.TryGetValueJ (valueData, "reward_cnt", 0);
										Mis.mngID						= Torteza.JsonAccessor.TryGetValueJ (valueData, "mng_id", string.Empty);
										Mis.avatarCategory				= Torteza.JsonAccessor.TryGetValueJ (valueData, "avatar_category", 0);
										Mis.rarity						= Torteza.JsonAccessor.TryGetValueJ (valueData, "rarity", 0);
										Mis.eventID						= Torteza.JsonAccessor.TryGetValueJ (valueData, "event_id", 0);
										Mis.level						= Torteza.JsonAccessor.TryGetValueJ (valueData, "level", 0);
										Mis.receivableSeconds			= Torteza.JsonAccessor.TryGetValueJ (valueData, "receivable_seconds", 0);
										Mis.campaign					= Torteza.JsonAccessor.TryGetValueJ (valueData, "campaign", 0);

										//リストに格納
										if (Mis.isClear == 1) {
											Mis.myType = MissionType.Nomal;
											Mission.AchievementNomalList.Add (Mis);
										} else {
											Mis.myType = MissionType.NomalNot;
											Mission.NotAchievementNomalList.Add (Mis);
										}

										//キャンペーンアイコン表示判定
										if(Mis.campaign >= 1){
											iconCampaignFlag = true;
										}

										//イベントアイコン表示判定
										if(Mis.eventID >= 1){
											iconEventFlag = true;
										}
									}
								}
							}
							//日替わりミッション：展開
							if (dic.Contains ("category_1")) {
								IDictionary category1 = dic ["category_1"] as IDictionary;
								if (category1 != null) {
									foreach (var key in category1.Keys) {
										string keyStr = key.ToString ();
										IDictionary valueData = category1 [keyStr] as IDictionary;
										
										MissionAchievement Mis = new MissionAchievement ();
										Mis.id							= Torteza.JsonAccessor.TryGetValueJ (valueData, "id", 0);
										Mis.type						= Torteza.JsonAccessor.TryGetValueJ (valueData, "type", 0);
										Mis.isClear						= Torteza.JsonAccessor.TryGetValueJ (valueData, "is_clear", 0);
										Mis.cnt							= Torteza.JsonAccessor.TryGetValueJ (valueData, "cnt", 0);
										Mis.clearCnt					= Torteza.JsonAccessor.TryGetValueJ (valueData, "clear_cnt", 0);
										Mis.rewardType					= Torteza.JsonAccessor.TryGetValueJ (valueData, "reward_type", 0);
										Mis.rewardID					= Torteza.JsonAccessor.TryGetValueJ (valueData, "reward_id", 0);
										Mis.rewardCnt					= Torteza.JsonAccessor.TryGetValueJ (valueData, "reward_cnt", 0);
										Mis.mngID						= Torteza.JsonAccessor.TryGetValueJ (valueData, "mng_id", string.Empty);
										Mis.avatarCategory				= Torteza.JsonAccessor.TryGetValueJ (valueData, "avatar_category", 0);
										Mis.rarity						= Torteza.JsonAccessor.TryGetValueJ (valueData, "rarity", 0);
										Mis.eventID						= Torteza.JsonAccessor.TryGetValueJ (valueData, "event_id", 0);
										Mis.level						= Torteza.JsonAccessor.TryGetValueJ (valueData, "level", 0);
										Mis.receivableSeconds			= Torteza.JsonAccessor.TryGetValueJ (valueData, "receivable_seconds", 0);
										Mis.campaign					= Torteza.JsonAccessor.TryGetValueJ (valueData, "campaign", 0);

										//リストに格納
										if (Mis.isClear == 1) {
											Mis.myType = MissionType.Today;
											Mission.AchievementTodayList.Add (Mis);
										} else {
											Mis.myType = MissionType.TodayNot;
											Mission.NotAchievementTodayList.Add (Mis);
										}

										//キャンペーンアイコン表示判定
										if(Mis.campaign >= 1){
											iconCampaignFlag = true;
										}

										//イベントアイコン表示判定
										if(Mis.eventID >= 1){
											iconEventFlag = true;
										}
									}
								}
							}
						}
					}
				}

				//リストの初期化
				MissionListCs.Init();

				//BGMの再生
				Sound.GetInstance ().PlayBGM (Sound.BGM_ID.ID_02);

				// Reached only once the response has arrived. The list init and BGM above run
				// whether or not parsing succeeded, and break ends the polling coroutine.
				break;
			}
		}
	}

	#region ヘッダー周り

	void Start(){
		//ヘッダー＆フッターの親が確定するように設定
		AttachHeaderObject(ParentCamera.transform);
		// The header and footer are parented to the scene camera before their depth is set and the
		// header is fetched, so they render under this scene.
		AttachFooterObject(ParentCamera.transform);

		//ヘッダー
		Header.GetInstance().SetPanelDepth(7);
		// The mission request is started last, after the header and footer are set up.
		Header.GetInstance().AccessHeader(true);

		//フッター
		Footer.GetInstance ().SetPanelDepth (7);

		//ミッション一覧通信
		AccessMission ();
	}
	/// <summary>
	/// バックキー
	/// </summary>
	public void OnBackButton(){
		// Any fade still running is ended first so that the new black-out fade starts cleanly, and
		// ChengeScene runs as its callback after 0.15 seconds.
		GameManager.EndFade();// すべてのフェードを終了させる。
		GameManager.PlayFade(GameManager.Fade.BlackOut, 0.15f, ChengeScene);
	}
	/// <summary>
	/// シーン遷移
	/// </summary>
	void ChengeScene(){
		// Loads the Lobby without a fade of its own, since the black-out has already covered the
		// screen.
		GameManager.ChangeScene (GameManager.Scene.Lobby, GameManager.Fade.None, 0.5f);
	}

	#endregion

	#region ゲームセンター

	/// <summary>
	/// ゲームセンター
	/// </summary>
	public void OnGameCenterButton(){
		// Opens the platform's achievements screen; this does not touch the mission lists.
		AchievementController.getInstance().showAchievementsUI();
	}

	#endregion

	public override void OnBackKey()
	{
		// The header gets the first chance to handle the back key; only when it returns false does
		// the scene go back to the Lobby.
		if( OnBackKeyHeader() == false ) {
			//戻る
			OnBackButton();
		}
	}

}
