/*
 * Fills one row of the mission list from a single mission record and keeps that row's
 * remaining-time label counting down each frame. Init picks one of four layouts from the record's
 * list type: cleared or uncleared, crossed with normal or daily. Each layout loads the reward
 * icon, sets the reward count, badge and description, and either hides the progress widgets and
 * shows the cleared mark, or fills in the progress and the deadline. The countdown lives in
 * nowLimitTime: Init sets it, Update lowers it by the frame time while it is positive, and
 * LimitConversion turns it into the label text.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class MissionTemplate : MonoBehaviour
{
	IDictionary iconInfo = new Dictionary<string, object>();

	/// <summary>
	/// The reward icon is drawn only if this object carries an OmIconTextureAttach component; if it
	/// has none, the icon load is skipped and the rest of the row is still filled.
	/// </summary>
	[SerializeField]
	GameObject	ItemIcon;		//報酬画像
	[SerializeField]
	UILabel		ItemPoint;		//報酬初期所持数/クリア条件報酬数
	/// <summary>
	/// Five badge objects of which Init leaves exactly one active: the plain one, the event one, or
	/// one of the three daily difficulty levels.
	/// </summary>
	[SerializeField]
	GameObject	MittionTypeNot;	//ミッション種別表示(全て非表示)
	[SerializeField]
	GameObject	MittionTypeEvent;	//ミッション種別表示(イベント)
	[SerializeField]
	GameObject	MittionTypeEasy;	//ミッション種別表示(かんたん)
	[SerializeField]
	GameObject	MittionTypeNomal;	//ミッション種別表示(ふつう)
	[SerializeField]
	GameObject	MittionTypeHard;	//ミッション種別表示(むずかしい)
	[SerializeField]
	UILabel		Details;		//ミッション詳細
	[SerializeField]
	UILabel		RewardPoint;	//現在の達成数/クリア条件達成数
	[SerializeField]
	UISlider	RewardBar;		//ミッション達成度合い
	[SerializeField]
	GameObject	RewardBarBG;	//ゲージ背景画像
	[SerializeField]
	UILabel		TimeLimit;		//達成期限数
	[SerializeField]
	GameObject  ClearIcon;      //達成済みアイコン

	/// <summary>
	/// Looked up again on every Init call rather than cached once, so it follows whatever component
	/// ItemIcon has at that moment.
	/// </summary>
	private OmIconTextureAttach textureAttach;

	/// <summary>
	/// Replaced by the record passed to Init; the default instance only stands until the first Init
	/// call.
	/// </summary>
	private SceneMission.MissionAchievement myMission = new SceneMission.MissionAchievement();

	/// <summary>
	/// Remaining seconds as a float, so Update can subtract fractional frame times. A value of 0 or
	/// less turns the countdown off; the cleared layouts set it to 0 for that reason.
	/// </summary>
	private float nowLimitTime;//現在の期限数

	/// <summary>
	/// 初期化：リストに表示する情報の格納
	/// </summary>
	/// <param name="Mission">Mission.</param>
	public void Init(SceneMission.MissionAchievement Mission)
	{
		myMission = Mission;
		// Nomal and Today are cleared missions; NomalNot and TodayNot are uncleared ones. Any
		// other value leaves the row unchanged.
		if (myMission.myType == SceneMission.MissionType.Nomal)
		{
			//報酬アイコンの作成
			textureAttach = ItemIcon.GetComponent<OmIconTextureAttach>();
			if (textureAttach != null)
			{
                IDictionary param = new Dictionary<string, object>();
                // The keys are the ones read by OmIconTextureAttach.Load. Gender comes from the
                // current player's data, not from the mission record.
                param.Add("item_type", myMission.rewardType);
                param.Add("item_id", myMission.rewardID);
                param.Add("mng_id", myMission.mngID);
                param.Add("avatar_category", myMission.avatarCategory);
                param.Add("rarity", myMission.rarity);
                param.Add("gender", OmGlobalValues.GetInstance().GetMyselfPlayerData().Sex);
                textureAttach.Load(param);
			}

			//ミッション報酬数
			ItemPoint.text = "×" + myMission.rewardCnt.ToString();

			//ミッション種別の表示
			if (myMission.eventID >= 1) {
				// Normal missions get only two badges: an eventID of 1 or more shows the event
				// badge, and any other value, including the default 0, shows the plain badge.
				MittionTypeNot.SetActive (false);
				MittionTypeEvent.SetActive (true);
				MittionTypeEasy.SetActive (false);
				MittionTypeNomal.SetActive (false);
				MittionTypeHard.SetActive (false);
			} else {
				MittionTypeNot.SetActive (true);
				MittionTypeEvent.SetActive (false);
				MittionTypeEasy.SetActive (false);
				MittionTypeNomal.SetActive (false);
				MittionTypeHard.SetActive (false);
			}

			//ミッション内容
			Details.text = OmGlobalValues.GetInstance().GetParamDescriptionById(OmGlobalValues.ParamType.Achievement, myMission.id.ToString());

			//ミッション条件達成数の表示
			RewardPoint.gameObject.SetActive(false);
			//ミッション達成状況のバー表示
			RewardBar.gameObject.SetActive(false);
			//バー表示の背景
			RewardBarBG.SetActive(false);

			//ミッション期限の表示
			nowLimitTime = 0;
			// Clearing the text and zeroing nowLimitTime together keeps Update from writing a
			// countdown back into this cleared row.
			TimeLimit.text = string.Empty;

			//達成済みアイコン表示
			ClearIcon.SetActive (true);
		}
		else if (myMission.myType == SceneMission.MissionType.NomalNot)
		{
			//報酬アイコンの作成
			textureAttach = ItemIcon.GetComponent<OmIconTextureAttach>();
			if (textureAttach != null)
			{
                IDictionary param = new Dictionary<string, object>();
                param.Add("item_type", myMission.rewardType);
                param.Add("item_id", myMission.rewardID);
                param.Add("mng_id", myMission.mngID);
                param.Add("avatar_category", myMission.avatarCategory);
                param.Add("rarity", myMission.rarity);
                param.Add("gender", OmGlobalValues.GetInstance().GetMyselfPlayerData().Sex);
                textureAttach.Load(param);
			}

			//ミッション報酬数
			ItemPoint.text = "×" + myMission.rewardCnt.ToString();

			//ミッション種別の表示
			if (myMission.eventID >= 1){
				MittionTypeNot.SetActive(false);
				MittionTypeEvent.SetActive(true);
				MittionTypeEasy.SetActive(false);
				MittionTypeNomal.SetActive(false);
				MittionTypeHard.SetActive(false);
			} else {
				MittionTypeNot.SetActive(true);
				MittionTypeEvent.SetActive(false);
				MittionTypeEasy.SetActive(false);
				MittionTypeNomal.SetActive(false);
				MittionTypeHard.SetActive(false);
			}

			//ミッション内容
			Details.text = OmGlobalValues.GetInstance().GetParamDescriptionById(OmGlobalValues.ParamType.Achievement, myMission.id.ToString());

			//ミッション条件達成数の表示
			RewardPoint.text = myMission.cnt.ToString() + "/" + myMission.clearCnt.ToString();
			//ミッション達成状況のバー表示
			RewardBar.value = (float)myMission.cnt / (float)myMission.clearCnt;

			//ミッション期限の表示
			if (myMission.eventID >= 1 && myMission.receivableSeconds >= 0) {
				// Uncleared normal missions show a deadline only if they belong to an event and
				// the seconds are not negative. For example, 7200 seconds gives 2 hours. With 0
				// seconds the label reads 0 minutes and Update never changes it, because
				// nowLimitTime is not positive.
				nowLimitTime = (float)myMission.receivableSeconds;
				TimeLimit.text = LimitConversion ((int)nowLimitTime);
			} else {
				nowLimitTime = 0;
				TimeLimit.text = string.Empty;
			}

			//達成済みアイコン非表示
			ClearIcon.SetActive (false);
		}
		else if (myMission.myType == SceneMission.MissionType.Today)
		{
			//報酬アイコンの作成
			textureAttach = ItemIcon.GetComponent<OmIconTextureAttach>();
			if (textureAttach != null)
			{
                IDictionary param = new Dictionary<string, object>();
                param.Add("item_type", myMission.rewardType);
                param.Add("item_id", myMission.rewardID);
                param.Add("mng_id", myMission.mngID);
                param.Add("avatar_category", myMission.avatarCategory);
                param.Add("rarity", myMission.rarity);
                param.Add("gender", OmGlobalValues.GetInstance().GetMyselfPlayerData().Sex);
                textureAttach.Load(param);
			}

			//ミッション報酬数
			ItemPoint.text = "×" + myMission.rewardCnt.ToString();

			//ミッション種別の表示
			if (myMission.level == 1) {
				// Daily missions are badged by level: 1 is easy, 2 is normal, and every other
				// value, including 0 and 3 or more, falls through to hard.
				MittionTypeNot.SetActive (false);
				MittionTypeEvent.SetActive (false);
				MittionTypeEasy.SetActive (true);
				MittionTypeNomal.SetActive (false);
				MittionTypeHard.SetActive (false);
			} else if (myMission.level == 2) {
				MittionTypeNot.SetActive (false);
				MittionTypeEvent.SetActive (false);
				MittionTypeEasy.SetActive (false);
				MittionTypeNomal.SetActive (true);
				MittionTypeHard.SetActive (false);
			} else {
				MittionTypeNot.SetActive (false);
				MittionTypeEvent.SetActive (false);
				MittionTypeEasy.SetActive (false);
				MittionTypeNomal.SetActive (false);
				MittionTypeHard.SetActive (true);
			}

			//ミッション内容
			Details.text = OmGlobalValues.GetInstance().GetParamDescriptionById(OmGlobalValues.ParamType.Achievement, myMission.id.ToString());

			//ミッション条件達成数の表示
			RewardPoint.gameObject.SetActive(false);
			//ミッション達成状況のバー表示
			RewardBar.gameObject.SetActive(false);
			//バー表示の背景
			RewardBarBG.SetActive(false);

			//ミッション期限の表示
			nowLimitTime = 0;
			TimeLimit.text = string.Empty;

			//達成済みアイコン表示
			ClearIcon.SetActive (true);
		}
		else  if (myMission.myType == SceneMission.MissionType.TodayNot)
		{
			//報酬アイコンの作成
			textureAttach = ItemIcon.GetComponent<OmIconTextureAttach>();
			if (textureAttach != null)
			{
                IDictionary param = new Dictionary<string, object>();
                param.Add("item_type", myMission.rewardType);
                param.Add("item_id", myMission.rewardID);
                param.Add("mng_id", myMission.mngID);
                param.Add("avatar_category", myMission.avatarCategory);
                param.Add("rarity", myMission.rarity);
                param.Add("gender", OmGlobalValues.GetInstance().GetMyselfPlayerData().Sex);
                textureAttach.Load(param);
			}

			//ミッション報酬数
			ItemPoint.text = "×" + myMission.rewardCnt.ToString();

			//ミッション種別の表示
			if (myMission.level == 1) {
				MittionTypeNot.SetActive (false);
				MittionTypeEvent.SetActive (false);
				MittionTypeEasy.SetActive (true);
				MittionTypeNomal.SetActive (false);
				MittionTypeHard.SetActive (false);
			} else if (myMission.level == 2) {
				MittionTypeNot.SetActive (false);
				MittionTypeEvent.SetActive (false);
				MittionTypeEasy.SetActive (false);
				MittionTypeNomal.SetActive (true);
				MittionTypeHard.SetActive (false);
			} else {
				MittionTypeNot.SetActive (false);
				MittionTypeEvent.SetActive (false);
				MittionTypeEasy.SetActive (false);
				MittionTypeNomal.SetActive (false);
				MittionTypeHard.SetActive (true);
			}

			//ミッション内容
			Details.text = OmGlobalValues.GetInstance().GetParamDescriptionById(OmGlobalValues.ParamType.Achievement, myMission.id.ToString());

			//ミッション条件達成数の表示
			RewardPoint.text = myMission.cnt.ToString() + "/" + myMission.clearCnt.ToString();
			//ミッション達成状況のバー表示
			RewardBar.value = (float)myMission.cnt / (float)myMission.clearCnt;

			//ミッション期限の表示
			if (myMission.receivableSeconds >= 0) {
				// Unlike the normal branch, daily missions show a deadline whenever the seconds
				// are not negative, with no check on eventID.
				nowLimitTime = (float)myMission.receivableSeconds;
				TimeLimit.text = LimitConversion ((int)nowLimitTime);
			} else {
				nowLimitTime = 0;
				TimeLimit.text = string.Empty;
			}

			//達成済みアイコン非表示
			ClearIcon.SetActive (false);
		}
	}

	/// <summary>
	/// 時間表記文字変換：秒数受け取って、第１位のみを◯ーー表記する
	/// ただし１以上の値が帰ってきた場合は1を表示する
	/// </summary>
	/// <returns>The conversion.</returns>
	/// <param name="receivableSeconds">Receivable seconds.</param>
	private string LimitConversion(int receivableSeconds){
		// Minutes are wrapped to 0–59 and hours below to 0–23 because each holds only its own part
		// of the total. For example, 3725 seconds gives 62 minutes, which wraps to 2.
		int Minute = receivableSeconds / 60;
		if( Minute >= 60 )
		{
			Minute = Minute % 60;
		}
		
		// For 90061 seconds this gives 25 hours, which wraps to 1, while Days below is 1.
		int Hour = receivableSeconds / 3600;
		if( Hour >= 24 )
		{
			Hour = Hour % 24;
		}
		
		// Days is not wrapped, so 864000 seconds gives 10 days.
		int Days = receivableSeconds / 86400;
		// Rounds any remaining time from 1 to 59 seconds up to 1 minute, so a short remaining time
		// does not read as 0. An input of exactly 0 is left alone.
		if(receivableSeconds >= 1 && receivableSeconds <= 59 && Minute == 0 && Hour == 0 && Days == 0){
			Minute = 1;
		}

		string limitStr = string.Empty;
		// Only the largest non-zero unit is shown and the rest is dropped. For example, 90061
		// seconds shows 1 day, and 7260 seconds (2 hours and 1 minute) shows 2 hours.
		if (Days > 0) {
			limitStr += Days.ToString() + "日";
		} else if (Hour > 0) {
			limitStr += Hour.ToString() + "時間";
		} else if (Minute > 0) {
			limitStr += Minute.ToString() + "分";
		} else if (string.IsNullOrEmpty(limitStr)) {
			// Reached only when every unit is zero, which means 0 or a negative input. Because of
			// integer division, any input from -59 to 0 ends up here.
			limitStr = "0分";
		}
		
		return "あと" + limitStr;
	}

	/// <summary>
	/// ミッション期限表示値更新
	/// </summary>
	private void Update(){
		// Runs every frame but does work only while time is left. On the frame the time drops just
		// below zero, (int) truncates toward zero, so the label reads 0 minutes and then stops
		// changing.
		if (nowLimitTime > 0) {
			nowLimitTime -= Time.deltaTime;
			TimeLimit.text = LimitConversion ((int)nowLimitTime);
		}
	}
}
