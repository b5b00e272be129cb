/*
 * Schedules and cancels three local notifications through AppLocalNotification, one for each
 * recovery kind, each under a fixed id and message. AppLocalNotification does nothing when the
 * user has rejected local notifications, and it schedules only on Android. Register updates all
 * three kinds. Each RegisterRecover method replaces the notification for its kind by cancelling
 * its id and setting it again, then remembers the time it set.
 */
using System;

using UnityEngine;

/// <summary>
/// ローカルプッシュの登録部分
/// 登録タイミングは要求なしなので、現状は呼び出しのタイミングが没入時
/// に固定している
/// </summary>
public static class LocalPushRegister {

	// 攻P回復
	private const string KEY_LOCAL_PUSH_ATTACK_RECOVER = "SEPHI001_ATK_RECOV";
	
	// 体力回復
	private const string KEY_LOCAL_PUSH_HP_RECOVER = "SEPHI001_HP_RECOV";
	
	// 世界樹収穫情報
	private const string KEY_LOCAL_PUSH_GATHER_RECOVER = "SEPHI001_GATHER_RECOV";
	
	
	private const string MESSAGE_ATK_RECOVER = "攻Pが全回復しております。";
	
	private const string MESSAGE_HP_RECOVER = "体力が全回復しております。探索へ向かいましょう!";
	
	private const string MESSAGE_GATHER_RECOVER = "世界樹で収穫できますよ。";

	
	/// <summary>
	/// These hold the last time set for each kind, and only in memory. The Cancel methods leave
	/// them unchanged, so re-registering the same time after a cancel is skipped until a different
	/// time arrives.
	/// </summary>
	private static DateTime CurrentAtkRecoverTime;
	private static DateTime CurrentHpRecoverTime;
	private static DateTime CurrentGatherRecoverTime;
	
	public static void Register(DateTime mAtkRecoverTime, DateTime mHpRecoverTime, DateTime mGatherRecoverTime) {
		RegisterRecoverAtk(mAtkRecoverTime);
		RegisterRecoverHp(mHpRecoverTime);
		RegisterRecoverGather(mGatherRecoverTime);
	}
	
	public static void RegisterRecoverAtk(DateTime mAtkRecoverTime) {
		// DateTime.MinValue means there is no time, and an unchanged time skips both native calls.
		// Cancelling first keeps at most one pending notification per id.
		if(mAtkRecoverTime != DateTime.MinValue && CurrentAtkRecoverTime != mAtkRecoverTime) {
			cancelLocalNotification(KEY_LOCAL_PUSH_ATTACK_RECOVER);
			setLocalNotification(KEY_LOCAL_PUSH_ATTACK_RECOVER, mAtkRecoverTime, MESSAGE_ATK_RECOVER);
			CurrentAtkRecoverTime = mAtkRecoverTime;
		}
	}
	
	public static void CancelRecoverAtk() {
		cancelLocalNotification(KEY_LOCAL_PUSH_ATTACK_RECOVER);
	}
	
	public static void RegisterRecoverHp(DateTime mHpRecoverTime) {
		if(mHpRecoverTime != DateTime.MinValue && CurrentHpRecoverTime != mHpRecoverTime) {
			cancelLocalNotification(KEY_LOCAL_PUSH_HP_RECOVER);
			setLocalNotification(KEY_LOCAL_PUSH_HP_RECOVER, mHpRecoverTime, MESSAGE_HP_RECOVER);
			CurrentHpRecoverTime = mHpRecoverTime;
		}
	}
	
	public static void CancelRecoverHp() {
		cancelLocalNotification(KEY_LOCAL_PUSH_HP_RECOVER);
	}
	
	public static void RegisterRecoverGather(DateTime time) {
		if(time != DateTime.MinValue && CurrentGatherRecoverTime != time) {
            cancelLocalNotification(KEY_LOCAL_PUSH_GATHER_RECOVER);
            setLocalNotification(KEY_LOCAL_PUSH_GATHER_RECOVER, time, MESSAGE_GATHER_RECOVER);
            CurrentGatherRecoverTime = time;
		}
	}
	
	public static void CancelRecoverGather() {
		cancelLocalNotification(KEY_LOCAL_PUSH_GATHER_RECOVER);
	}
	
	
	
	private static void setLocalNotification(string id, DateTime time, string mes ){
		AppLocalNotification.Notify(id, time, mes);
	}
	
	private static void cancelLocalNotification(string id) {
		AppLocalNotification.Cancel(id);
	}
	
	public static void deleteBadge() {
	}
}
