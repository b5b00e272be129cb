/*
 * Polls the mission achievement API once per frame until a response arrives, splits the two
 * returned categories into cleared and uncleared lists on Mission, then activates and initializes
 * the list popup. Each Update also checks the parent's layer and, on a pending collider pass,
 * strips the children's box colliders of one kind while recording their size and center.
 * LateUpdate then re-adds the other kind from those records and ends the pass. MissionListAccess
 * restarts the fetch, and ColliderUpdate requests another collider pass.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Torteza;
using Torteza.Net;
using Web;

public class MissionList_ : MonoBehaviour
{
	private const int CAMERA_LAYER_2DUI = 8;
	private const int CAMERA_LAYER_3DUI = 9;

	[SerializeField]
	private GameObject MissionListPopupObj;		//ミッションリストポップアップ
	[SerializeField]
	private MissionListPopup ListPopup;			//ミッションリストポップアップクラス

	[HideInInspector]
	public bool iconEventFlag = false;			//0:4件ずつ表示　1:防具2件＋任務2件

	public class MissionAll
	{
		public int		isTutorial					= 0;
		public int 		nowPageAchievementToday 	= 0;
		public int 		nowPageAchievementNomal 	= 0;
		public int 		nowPageNotAchievementToday 	= 0;
		public int 		nowPageNotAchievementNomal 	= 0;
		public int 		itemCountMax 				= 20;

		/// <summary>
		/// category_1 entries fill the Today lists and category_0 entries fill the Nomal lists,
		/// each split by is_clear.
		/// </summary>
		public List<MissionAchievement> AchievementTodayList 		= new List<MissionAchievement>();
		public List<MissionAchievement> AchievementNomalList 		= new List<MissionAchievement>();
		public List<MissionAchievement> NotAchievementTodayList 	= new List<MissionAchievement>();
		public List<MissionAchievement> NotAchievementNomalList 	= new List<MissionAchievement>();
	};
	
	public class MissionAchievement
	{
		public int id				= 0;
		public int type				= 0;
		public int isClear			= 0;
		public int cnt				= 0;
		public int clearCnt			= 0;
		public int rewardType		= 0;
		public int rewardID			= 0;
		public int rewardCnt		= 0;
		public int eventID			= 0;
		public int level			= 0;
		public int receivableSeconds= 0;
	};

	public MissionAll Mission = new MissionAll();

	/// <summary>
	/// Keyed by the child object that held a BoxCollider2D, so LateUpdate can give that same object
	/// a 3D BoxCollider with the recorded size and center.
	/// </summary>
	private Dictionary<GameObject, Vector3> FooterSizeTable 	= new Dictionary<GameObject, Vector3>();
	private Dictionary<GameObject, Vector3> FooterCenterTable 	= new Dictionary<GameObject, Vector3>();

	/// <summary>
	/// Keyed by the child object that held a 3D BoxCollider, so LateUpdate can give it a
	/// BoxCollider2D with the recorded size and offset.
	/// </summary>
	private Dictionary<GameObject, Vector2> FooterSizeTable2D 	= new Dictionary<GameObject, Vector2>();
	private Dictionary<GameObject, Vector2> FooterCenterTable2D = new Dictionary<GameObject, Vector2>();
	/// <summary>
	/// Starts true so the first Update converts colliders without an explicit ColliderUpdate call.
	/// </summary>
	private bool colliderUpdateFlag = true;

	private void ColliderConvert()
	{
		if (colliderUpdateFlag) {
			// The object needs a parent; with none, transform.parent is null and this line throws.
			GameObject parentObj = base.gameObject.transform.parent.gameObject;
			// On the 3D UI layer, 2D colliders are swapped for 3D ones; on the 2D UI layer the
			// reverse happens.
			if (parentObj.layer == CAMERA_LAYER_3DUI) {
				GameObjectUtility.SetLayer(base.gameObject, parentObj.layer);
				BoxCollider2D[] boxs = base.gameObject.GetComponentsInChildren<BoxCollider2D>();
				foreach (BoxCollider2D temp in boxs) {
					GameObject work = temp.gameObject;
					// A 2D collider has no depth, so the 3D box is given a depth of 1 and a center
					// at z 0.
					Vector3 size = new Vector3(temp.size.x,temp.size.y,1.0f);
					Vector3 center = new Vector3(temp.offset.x,temp.offset.y,0);
					FooterSizeTable.Add(work,size);
					FooterCenterTable.Add(work,center);
					Destroy(temp);
				}
			}
			else if (parentObj.layer == CAMERA_LAYER_2DUI) {
				GameObjectUtility.SetLayer(base.gameObject, parentObj.layer);
				BoxCollider[] boxs = base.gameObject.GetComponentsInChildren<BoxCollider>();
				foreach (BoxCollider temp in boxs) {
					GameObject work = temp.gameObject;
					Vector2 size = new Vector2(temp.size.x,temp.size.y);
					Vector2 center = new Vector2(temp.center.x,temp.center.y);
					FooterSizeTable2D.Add(work,size);
					FooterCenterTable2D.Add(work,center);
					Destroy(temp);
				}
			}
		}
	}

	private void ColliderSet()
	{
		// Only one branch runs per call, the 3D one first; the flag is cleared only when some
		// collider was restored, so if none were found ColliderConvert scans again next frame.
		if (FooterSizeTable.Count > 0 && FooterCenterTable.Count > 0) {
			foreach (GameObject work in FooterSizeTable.Keys){
				BoxCollider col = work.AddComponent<BoxCollider>();
				col.size = FooterSizeTable[work];
				if (FooterCenterTable.ContainsKey(work)) {
					col.center = FooterCenterTable[work];
				}
			}
			FooterSizeTable.Clear();
			FooterCenterTable.Clear();
			colliderUpdateFlag = false;
		}
		else if (FooterSizeTable2D.Count > 0 && FooterCenterTable2D.Count > 0) {
			foreach (GameObject work in FooterSizeTable2D.Keys){
				BoxCollider2D col = work.AddComponent<BoxCollider2D>();
				col.size = FooterSizeTable2D[work];
				if (FooterCenterTable2D.ContainsKey(work)) {
					col.offset = FooterCenterTable2D[work];
				}
			}
			FooterSizeTable2D.Clear();
			FooterCenterTable2D.Clear();
			colliderUpdateFlag = false;
		}
	}
    
    /// <summary>
    /// コライダーアップデートリクエスト
    /// </summary>
    public void ColliderUpdate()
    {
		colliderUpdateFlag = true;
    }

	/// <summary>
	/// Restarts the mission fetch: a new connection plus set flags, so the next poll sends the
	/// request again.
	/// </summary>
	public void MissionListAccess()
	{
		// A fresh connection reports IsDone as false again, so polling restarts from the request
		// step.
		ConnectApiMission = new ApiConnect();
		loginMissionFlag = true;
		apiMissionAccessFlag = true;
	}


	/// <summary>
	/// Polled each frame by ApiMissionListAccess; replaced by MissionListAccess to restart the
	/// fetch.
	/// </summary>
	private ApiConnect		ConnectApiMission 			= new ApiConnect();
	bool					loginMissionFlag 			= true;	// ログイン処理を行うかどうか
	bool					apiMissionAccessFlag 		= true;	// APIアクセスをするかどうか

	private void ApiMissionListAccess()
	{
		// While not done, the request is started once, and only after logon; before logon this
		// does nothing and retries next frame, and loginMissionFlag keeps a pending request from
		// being started twice.
		if (apiMissionAccessFlag) {
			if (!ConnectApiMission.IsDone) {
				if (Account.Controller.IsLogon() && loginMissionFlag){
					loginMissionFlag = false;
					ConnectApiMission.Init(ApiUrl.API_ID.MISSION_ACHIEVEMENT_LIST, true);
					ConnectApiMission.Start(true, true);
				}
			}
			else{
				string JsonString = ConnectApiMission.ResponseJson;
				IDictionary data = MiniJSON.Json.Deserialize(JsonString) as IDictionary;
				IDictionary achievementList = (IDictionary)data["achievement_list"];
				// Every field read here and below passes 0 as the fallback value.
				Mission.isTutorial = JsonAccessor.TryGetValueJ(data, "is_tutorial", 0);

				IDictionary category0 = (IDictionary)achievementList["category_0"];
				// A missing category is skipped, so a response with only one category still fills
				// its lists.
				if(category0!=null)
				{
					foreach(object key in category0.Keys)
					{
						string p = key.ToString();
						IDictionary cdata = category0[p] as IDictionary;
						
						MissionAchievement tA = new MissionAchievement();
						tA.id = JsonAccessor.TryGetValueJ(cdata, "id", 0);
						tA.type = JsonAccessor.TryGetValueJ(cdata, "type", 0);
						tA.isClear = JsonAccessor.TryGetValueJ(cdata, "is_clear", 0);
						tA.cnt = JsonAccessor.TryGetValueJ(cdata, "cnt", 0);
						tA.clearCnt = JsonAccessor.TryGetValueJ(cdata, "clear_cnt", 0);
						tA.rewardType = JsonAccessor.TryGetValueJ(cdata, "reward_type", 0);
						tA.rewardID = JsonAccessor.TryGetValueJ(cdata, "reward_id", 0);
						tA.rewardCnt = JsonAccessor.TryGetValueJ(cdata, "reward_cnt", 0);
						tA.eventID = JsonAccessor.TryGetValueJ(cdata, "event_id", 0);
						tA.level = JsonAccessor.TryGetValueJ(cdata, "level", 0);
						tA.receivableSeconds = JsonAccessor.TryGetValueJ(cdata, "receivable_seconds", 0);

						// Only is_clear equal to 1 counts as cleared; for example, is_clear 0
						// sends the entry to NotAchievementNomalList.
						if (tA.isClear == 1) {
							Mission.AchievementNomalList.Add(tA);
						}
						else {
							Mission.NotAchievementNomalList.Add(tA);
						}
						if (tA.eventID >= 1) {
							iconEventFlag = true;
						}
					}
				}
				
				// Parsed the same way as category_0, but into the Today lists.
				IDictionary category1 = (IDictionary)achievementList["category_1"];
				if(category1!=null)
				{
					foreach(object key in category1.Keys)
					{
						string p = key.ToString();
						IDictionary cdata = category1[p] as IDictionary;
						
						MissionAchievement tB = new MissionAchievement();
						tB.id = JsonAccessor.TryGetValueJ(cdata, "id", 0);
						tB.type = JsonAccessor.TryGetValueJ(cdata, "type", 0);
						tB.isClear = JsonAccessor.TryGetValueJ(cdata, "is_clear", 0);
						tB.cnt = JsonAccessor.TryGetValueJ(cdata, "cnt", 0);
						tB.clearCnt = JsonAccessor.TryGetValueJ(cdata, "clear_cnt", 0);
						tB.rewardType = JsonAccessor.TryGetValueJ(cdata, "reward_type", 0);
						tB.rewardID = JsonAccessor.TryGetValueJ(cdata, "reward_id", 0);
						tB.rewardCnt = JsonAccessor.TryGetValueJ(cdata, "reward_cnt", 0);
						tB.eventID = JsonAccessor.TryGetValueJ(cdata, "event_id", 0);
						tB.level = JsonAccessor.TryGetValueJ(cdata, "level", 0);
						tB.receivableSeconds = JsonAccessor.TryGetValueJ(cdata, "receivable_seconds", 0);
						
						if (tB.isClear == 1) {
							Mission.AchievementTodayList.Add(tB);
						}
						else {
							Mission.NotAchievementTodayList.Add(tB);
						}
						if (tB.eventID >= 1) {
							iconEventFlag = true;
						}
					}
				}
				
				//ミッションポップアップ表示
				apiMissionAccessFlag = false;
				MissionListPopupObj.SetActive(true);
				ListPopup.Init();
			}
		}
	}

    void Start ()
    {
		// First poll happens here; with logon done it may already start the request before the
		// first Update.
		ApiMissionListAccess();
    }
	
	void Update()
    {
		ApiMissionListAccess();
		// Runs after the API poll in the same frame; the recorded colliders are restored in
		// LateUpdate.
		ColliderConvert();
	}
    
    void LateUpdate()
    {
		ColliderSet();
	}
}
