/*
 * Models timed sprite actions that report how they finished through flags. SpineBaseAction reads
 * every parameter from an info dictionary keyed by SpineAnimationPreset constants. It exposes
 * isEndAction, which all three end helpers raise, alongside isInterruptAction and isCancelAction
 * for the two special endings. MoveToDefaultAction and MoveToTargetAction start an iTween move in
 * Start and end only when OnCompleteiTween is invoked on the action itself. WaitInterruptAction
 * counts down in Execute and ends early, as an interrupt, on any OnActionInput.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using UnityEngine;

namespace Belredor.UnitySpine {
	/// <summary>
	/// プレイヤーの入力を受信する
	/// </summary>
	public class PlayerInput {

		public const int NORMAL = 1;
		public const int ABILITY = 2;

		public int type;
		
		public PlayerInput(int _type){
			type = _type;
		}



	}



	/// <summary>
	/// Subclasses override Start, Execute, OnActionInput or OnCompleteiTween and finish through the
	/// protected end helpers. For a missing key, the Get methods return null, zero, Vector3.zero,
	/// "linear" or the caller's default instead of throwing.
	/// </summary>
	public class SpineBaseAction {

		/// <summary>
		/// Stays at Default unless a subclass constructor assigns it; WaitInterruptAction never
		/// does.
		/// </summary>
		public Type type;

		//---------------------------------

		/// <summary>
		/// このフレーム以降を強制的に残し中断した遷移タイプ。
		/// </summary>
		public bool isInterruptAction;
		/// <summary>
		/// 入力待ちでキャンセルした送り状態
		/// </summary>
		public bool isCancelAction;
		/// <summary>
		/// アクションの終了(どんな終わり方でも終了していることだけがわかる)
		/// </summary>
		public bool isEndAction;
		
		//-----------------------------

		public SpineBaseAction(){
		}

		/// <summary>
		/// 超基本的な処理
		/// </summary>
		public virtual void Start(GameObject gameObj, IDictionary info){	}

		public virtual void Execute(){}

		/// <summary>
		/// playerからの入力を受け取る関数
		/// </summary>
		public virtual void OnActionInput(PlayerInput input){}

		public virtual void OnUpdteValueFloatiTween(float val) {}
		public virtual void OnCompleteiTween(){}

		public virtual bool IsLastAttack() {
			return false;
		}

		//ディープクローン用に
		public SpineBaseAction Clone(){
			// MemberwiseClone copies every field, so the copy keeps any end flags already raised
			// and a subclass's own fields, such as a partly spent waitTime. Objects that those
			// fields reference stay shared.
			return (SpineBaseAction)this.MemberwiseClone ();
		}

		//由来　吐いたｔｙｐｅによって実行
		//プレイヤーが攻撃範囲外から走ってきたなどに使う
		protected void InterruptAction(){
			// Raising isEndAction as well means code that watches only that flag still sees an
			// interrupted action as finished.
			isInterruptAction = true;
			isEndAction = true;
		}
		//由来　アクティブパッシブの切れ間に
		protected void CancelAction(){
			isCancelAction = true;
			isEndAction = true;
		}
		//自発　アクションの終了に合わせて
		protected void EndAction(){
			// Leaves the interrupt and cancel flags false, which is how a normal finish is told
			// apart from the other two endings.
			isEndAction = true;
		}




		/// <summary>
		/// 自身のスプライト情報が含まれているか
		/// </summary>
		protected SpineBaseSprite GetMyselfSprite(IDictionary info){
			// A missing key gives null, but a stored value of another type throws
			// InvalidCastException because this is a direct cast, unlike the as-casts in the
			// sprite and data getters below.
			if (info.Contains (SpineAnimationPreset.INFO_KEY_MYSELF_SPRITE)) {
				
				return (SpineBaseSprite)info [SpineAnimationPreset.INFO_KEY_MYSELF_SPRITE];
			} else {
				return null;
			}
		}

		protected Dictionary<int, SpineEnemySprite> GetTargetEnemySprites(IDictionary info){

			if (info.Contains (SpineAnimationPreset.INFO_KEY_TARGET_SPRITE)) {
				// Enemy and player targets share one key. The as-cast returns null when the stored
				// dictionary holds the other sprite type, so the getter must match the kind of
				// target.
				Dictionary<int, SpineEnemySprite> dictionaryInfo = info[SpineAnimationPreset.INFO_KEY_TARGET_SPRITE]as Dictionary<int, SpineEnemySprite>;
				if (dictionaryInfo != null) {
					return dictionaryInfo;
				} else {
					return null;
				}
			} else {
				return null;
			}
		}

		protected Dictionary<int, SpinePlayerSprite> GetTargetPlayerSprites(IDictionary info){
			
			if (info.Contains (SpineAnimationPreset.INFO_KEY_TARGET_SPRITE)) {
				Dictionary<int, SpinePlayerSprite> dictionaryInfo = info[SpineAnimationPreset.INFO_KEY_TARGET_SPRITE]as Dictionary<int, SpinePlayerSprite>;
				if (dictionaryInfo != null) {
					return dictionaryInfo;
				} else {
					return null;
				}
			} else {
				return null;
			}
		}

		
		
		protected Vector3 GetDefaultPosition(IDictionary info){
			if (info.Contains (SpineAnimationPreset.INFO_KEY_DEFAULT_POSITION)) {
				// A missing key yields Vector3.zero, which with islocal in the moves below is the
				// parent's origin. A stored non-Vector3 throws on unboxing.
				return (Vector3)info [SpineAnimationPreset.INFO_KEY_DEFAULT_POSITION];
			} else {
				return Vector3.zero;
			}
		}
		
		protected Vector3 GetTargetPosition(IDictionary info){
			if (info.Contains (SpineAnimationPreset.INFO_KEY_TARGET_POSITION)) {
				return (Vector3)info [SpineAnimationPreset.INFO_KEY_TARGET_POSITION];
			} else {
				return Vector3.zero;
			}
		}
		
		protected Dictionary<int, int> GetDamageAll(IDictionary info){
			if (info.Contains (SpineAnimationPreset.INFO_KEY_DAMAGE_ALL)) {
				return info [SpineAnimationPreset.INFO_KEY_DAMAGE_ALL] as Dictionary<int, int>;
			} else {
				return null;
			}
		}
		
		protected int GetComboInputCount(IDictionary info){
			if (info.Contains (SpineAnimationPreset.INFO_KEY_COMBO_INPUT_COUNT)) {
				// ToString plus int.Parse accepts a boxed int, a long or numeric text alike. A
				// non-numeric value throws FormatException rather than falling back to 0.
				return int.Parse(info [SpineAnimationPreset.INFO_KEY_COMBO_INPUT_COUNT].ToString());
			} else {
				return 0;
			}
		}

		protected int GetAutoAttackCount(IDictionary info){
			if (info.Contains (SpineAnimationPreset.INFO_KEY_AUTO_ATTACK_COUNT)) {
				return int.Parse(info [SpineAnimationPreset.INFO_KEY_AUTO_ATTACK_COUNT].ToString());
			} else {
				return 0;
			}
		}
		
		protected void SetAutoAttackCount(IDictionary info , int count)
		{
			// Only overwrites an existing entry; with no key present nothing is added, and
			// GetAutoAttackCount keeps returning 0.
			if (info.Contains (SpineAnimationPreset.INFO_KEY_AUTO_ATTACK_COUNT)) {
				info[SpineAnimationPreset.INFO_KEY_AUTO_ATTACK_COUNT] = count;
			}
		}
		
		protected float GetActionSeconds(IDictionary info, float defSeconds){
			if (info.Contains (SpineAnimationPreset.INFO_KEY_ACTION_SECONDS)) {
				// defSeconds is used only when the key is absent; a present value is parsed from
				// its text and throws if it is not numeric.
				return float.Parse(info [SpineAnimationPreset.INFO_KEY_ACTION_SECONDS].ToString());
			} else {
				return defSeconds;
			}
		}
		
		protected float GetDelaySeconds(IDictionary info, float defSeconds){
			if (info.Contains (SpineAnimationPreset.INFO_KEY_DELAY_SECONDS)) {
				return float.Parse(info [SpineAnimationPreset.INFO_KEY_DELAY_SECONDS].ToString());
			} else {
				return defSeconds;
			}
		}
		
		protected float GetDelayDamageSeconds(IDictionary info, float defSeconds){
			if (info.Contains (SpineAnimationPreset.INFO_KEY_DELAY_DAMAGE_SECONDS)) {
				return float.Parse(info [SpineAnimationPreset.INFO_KEY_DELAY_DAMAGE_SECONDS].ToString());
			} else {
				return defSeconds;
			}
		}

		protected string GetEaseType(IDictionary info){
			if (info.Contains (SpineAnimationPreset.INFO_KEY_EASE_TYPE)) {
				return info [SpineAnimationPreset.INFO_KEY_EASE_TYPE].ToString();
			} else {
				return "linear";
			}
		}
		
		//抽出した４で分割した足りないパーツをprefixNameで補い、motionNameを返します
		protected string GetFixMotionName( string baseName, string prefixName){
			// Drops one more leading underscore segment from baseName than prefixName has
			// underscores, then prepends prefixName. For example, prefix "a_b" removes two
			// segments, so "x_y_z_w" becomes "z_w" and the result is "a_b_z_w".
			string motionName = string.Copy(baseName);
			
			//スキルデータから始まっているような様々な文字列が、
			//なるべく直接的にモーション再生に繋がらないように
			//出来る限り抽象的かつ分割して渡されるのが鉄則
			int splitCount = prefixName.Length - prefixName.Replace("_","").Length;
			//分割数を回数に変換
			splitCount++;
			//ベース文字列をfix文字列に従うように切り貼りする
			for( int i = 0 ; i < splitCount ; i++ ){
				// With no underscore left, IndexOf returns -1, so Substring(0) keeps the remainder
				// and further passes change nothing.
				baseName = baseName.Substring( baseName.IndexOf("_") + 1 ); 
			}

			//切りはらったベース文字列はfix文字列と当然結合
			motionName = prefixName + "_" + baseName;
			
			return motionName;
		}
		
		protected Belredor.Data.PlayerSkillInfo.Data GetSkillData(IDictionary info){
			if (info.Contains (SpineAnimationPreset.INFO_KEY_SKILL_DATA)) {
				return info [SpineAnimationPreset.INFO_KEY_SKILL_DATA] as Belredor.Data.PlayerSkillInfo.Data;
			} else {
				return null;
			}
		}
		
		protected SpineProductionSprite GetAttackSkillSprite(IDictionary info){
			if (info.Contains (SpineAnimationPreset.INFO_KEY_ATTACK_SKILL_SPRITE)) {
				return info [SpineAnimationPreset.INFO_KEY_ATTACK_SKILL_SPRITE] as SpineProductionSprite;
			} else {
				return null;
			}
		}
		
		protected SpineBoostPlayerSprite GetBoostSkillSprite(IDictionary info){
			if (info.Contains (SpineAnimationPreset.INFO_KEY_BOOST_SKILL_SPRITE)) {
				return info [SpineAnimationPreset.INFO_KEY_BOOST_SKILL_SPRITE] as SpineBoostPlayerSprite;
			} else {
				return null;
			}
		}



		public enum Type {
			Default,		//おそらくはなし
			Move,
			Motion,
			NormalAttack,
			AllAttack,
		}





	}


	/*
	 * ベースオブジェクトの位置まで移動する処理
	 */ 
	public class MoveToDefaultAction : SpineBaseAction{

		public MoveToDefaultAction () {
			type = Type.Move;
		}

		public override void Start(GameObject gameObj, IDictionary info){
			Vector3 defaultPosition = GetDefaultPosition(info);
			// iTween sends OnCompleteiTween to gameObj after 0.5 seconds, not to this action, so
			// isEndAction stays false until OnCompleteiTween is invoked on this action.
			iTween.MoveTo (gameObj, iTween.Hash (
				"x", defaultPosition.x, 
				"y", defaultPosition.y,
				"z", defaultPosition.z,
				"islocal", true,
				"time", 0.5f,
				"oncomplete", "OnCompleteiTween",
				"oncompletetarget", gameObj));

			SpineBaseSprite sprite = GetMyselfSprite (info);
			// The idle animation starts at once, during the move; with no own sprite in info, the
			// move still runs.
			if (sprite != null) {
				sprite.PlayIdling (false);
			}
		}

		public override void OnCompleteiTween(){
			EndAction ();
		}
	}





	/*
	 * ターゲットの位置まで移動する処理
	 */ 
	public class MoveToTargetAction : SpineBaseAction{

		private String easeType;

		private Sound.SE_ID seId;
		
		public MoveToTargetAction () {
			type = Type.Move;
			easeType="linear";
		}

		public MoveToTargetAction (String _easeType, Sound.SE_ID _seId = Sound.SE_ID.ID_NONE) {
			type = Type.Move;
			easeType = _easeType;
			seId = _seId;
		}
		
		public override void Start(GameObject gameObj, IDictionary info){
			float delaSeconds = GetDelaySeconds (info , 0.0f);
			// Duration comes from info, or 0.25 seconds; the ease type is the one fixed at
			// construction.
			float actionSeconds = GetActionSeconds (info , 0.25f);
			Vector3 targetPosition = GetTargetPosition(info);
			iTween.MoveTo (gameObj, iTween.Hash (
				"x", targetPosition.x,
				"y", targetPosition.y,
				"z", targetPosition.z,
				"easetype", easeType,
				"islocal", true,
				"time", actionSeconds,
				"oncomplete", "OnCompleteiTween",
				"oncompletetarget", gameObj));

			//後はアニメおいてくるからSEに鳴らす
			if ((int)seId != 0) {
				Sound.GetInstance ().PlaySE (seId);
			}
		}
		
		public override void OnCompleteiTween(){
			EndAction ();
		}
	}

	/// <summary>
	/// Waits for the time given at construction and then ends normally. Any player input before
	/// that ends it as an interrupt, and a missing own sprite ends it in Start.
	/// </summary>
	public class WaitInterruptAction : SpineBaseAction{

		//パッシブ系統のバトル時間を想定
		private float waitTime;

		private SpineBaseSprite sprite;
		
		public WaitInterruptAction (float _waitTime) {
			waitTime = _waitTime;
		}

		public override void Start(GameObject gameObj, IDictionary info){

			sprite = GetMyselfSprite(info);
			if (sprite == null) {
				EndAction();
				return;
			}
		}


		public override void Execute(){
			// Decrements the field in place, so spent time is kept per instance: 0.5 seconds at a
			// steady 60 frames per second ends on about the 30th call.
			waitTime -= Time.deltaTime;

			if (waitTime <= 0) {
				EndAction();
				return;
			}
		}	

		/// <summary>
		/// The input's type is not checked, so NORMAL and ABILITY both interrupt.
		/// </summary>
		public override void  OnActionInput(PlayerInput input){
			InterruptAction ();
		}
	}

}
