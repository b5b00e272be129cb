/*
 * Builds a static table that maps action-name keys to ordered lists of SpineBaseAction steps, and
 * starts one of those sequences on a sprite. Initialized fills the table once, guarded by a flag.
 * Play looks up a key and clones every step, so each run gets its own step objects rather than the
 * table's templates. It then drops any controller already on the sprite, adds the sprite to the
 * info dictionary, and attaches a new SpineActionController that receives the info and the cloned
 * list. Play has to run after Initialized; before that, every lookup misses and Play returns null.
 */
using UnityEngine;

using System;
using System.Collections;
using System.Collections.Generic;

using Belredor.Battle;

namespace Belredor.UnitySpine
{
//-------------------------------------
/// <summary>
/// Spineアニメーションのプリセット管理クラス.
/// </summary>
//-------------------------------------
public class SpineAnimationPreset
{
	//-------------------------------------------------
	/// <summary>
	/// アクションの種類.
	/// </summary>
	//-------------------------------------------------
	public const string ATTACK_NORMAL = "attack_normal";
	public const string ATTACK_NORMAL_COMBO = "attack_normal_combo";
	public const string ATTACK_CANCEL = "attack_cancel";
	public const string ATTACK_COMBO_CANCEL = "attack_combo_cancel";
	/// <summary>
	/// No list is registered in Initialized under this key, the next one or QTE_INSERT, so Play
	/// returns null for these three names.
	/// </summary>
	public const string ABILITY_TEST_MOVE = "ability_test_with_move";
	public const string ABILITY_TEST_CONTINUE = "ability_test_continue";
	public const string SKILL_ATTACK = "skill_attack";
	public const string SKILL_CAST = "skill_cast";
	public const string MOVE_TO = "move_to";
	public const string MOVE_TO_IN_WAVE = "move_to_in_wave";
	public const string MOVE_TO_NEXT_WAVE = "move_to_next_wave";
	public const string MOVE_TO_TARGET = "move_to_target";
	public const string BLOW_OFF = "blow_off";
	public const string DAMAGE_SMALL = "damage_s";
	public const string DAMAGE_SMALL_WITH_DEAD = "damage_s_with_dead";
	public const string DAMAGE_BIG = "damage_b";
	public const string DAMAGE_BIG_WITH_DEAD = "damage_b_with_dead";
	public const string DEAD_TO = "dead_to";
	public const string SPECIAL_SETUP = "special_setup";
	public const string SPECIAL_ATTACK = "special_attack";
	public const string SPECIAL_BOOST_BOOT = "special_recover_boot";
	public const string SPECIAL_BOOST_RECEIVE = "special_recover_receive";
	public const string QTE_ATTACK_01 = "qte_attack_01";
	public const string QTE_ATTACK_02 = "qte_attack_02";
	public const string QTE_ATTACK_03 = "qte_attack_03";
	public const string QTE_ATTACK_04 = "qte_attack_04";
	public const string QTE_EXIT = "qte_exit";
	public const string QTE_INSERT = "qte_insert";
	public const string PROPOSE_PRAY = "propose_pray";
	public const string ENEMY_DAMAGE = "enemy_damage";
	public const string ENEMY_DEAD = "enemy_damage_dead";
	public const string ENEMY_DAMAGE_WITH_DEAD = "enemy_damage_width_dead";
	public const string ENEMY_POP = "enemy_pop";
	public const string ENEMY_ATTACK_NORMAL = "enemy_attack_normal";
	public const string ENEMY_ATTACK_ALL = "enemy_attack_all";
	//-------------------------------------------------
	/// <summary>
	/// Actionに渡す情報を設定するキー.
	/// </summary>
	//-------------------------------------------------
	public static string INFO_KEY_MYSELF_SPRITE = "myselfSprite";
	/// <summary>
	/// Callers put per-run values under these keys in the info dictionary passed to Play. Play
	/// itself writes only INFO_KEY_MYSELF_SPRITE. These fields are static but not const, so they
	/// can be reassigned at runtime.
	/// </summary>
	public static string INFO_KEY_DEFAULT_POSITION = "defaultPosition";
	public static string INFO_KEY_TARGET_SPRITE = "targetSprite";
	public static string INFO_KEY_TARGET_POSITION = "targetPosition";
	public static string INFO_KEY_CUSTOM_PREFIX = "customPrefix";
	public static string INFO_KEY_DAMAGE_ALL = "damageAll";
	public static string INFO_KEY_EASE_TYPE = "easeType";
	public static string INFO_KEY_ACTION_SECONDS = "actionSeconds";
	public static string INFO_KEY_DELAY_SECONDS = "delaySeconds";
	public static string INFO_KEY_DELAY_DAMAGE_SECONDS = "delayDamageSeconds";
	public static string INFO_KEY_AUTO_ATTACK_COUNT = "autoAttackCount";
	public static string INFO_KEY_COMBO_INPUT_COUNT = "comboInputCount";
	public static string INFO_KEY_SKILL_DATA = "skillData";
	public static string INFO_KEY_ATTACK_SKILL_SPRITE = "attackSkillSprite";
	public static string INFO_KEY_BOOST_SKILL_SPRITE = "boostSkillSprite";

	/// <summary>
	/// Template sequences keyed by the action-name constants. List order is playback order. Play
	/// never hands these instances out, only clones made by CloneActionList.
	/// </summary>
	static Dictionary<string, List <SpineBaseAction>>	actionTable = new Dictionary<string, List<SpineBaseAction>>();
	/// <summary>
	/// Makes Initialized idempotent. Without it, a second call would throw from Dictionary.Add on
	/// the first duplicate key.
	/// </summary>
	static bool isInitialized = false;

	/// <summary>
	/// Must be called before Play. Each block creates a fresh List, so no two keys share a list
	/// instance even where their steps look identical.
	/// </summary>
	public static void Initialized()
	{
		if ( isInitialized ) {
			return;
		}
		
		List <SpineBaseAction>		actionList;
		actionList = new List<SpineBaseAction>();
		// Full normal attack: approach the target, three attack levels, idle, then return to the
		// default position.
		actionList.Add( new MoveToTargetAction("easeOutQuint", Sound.SE_ID.ID_NONE) );
		actionList.Add( new PlayAttackAction("th_atk_lv1") );
		actionList.Add( new PlayAttackAction("th_atk_lv2") );
		actionList.Add( new PlayAttackAction("th_atk_lv3", true, false) ); //最後は自動でボタン処理を再生しない
		actionList.Add( new PlayIdleAction() );
		actionList.Add( new MoveToDefaultAction() );
		actionTable.Add( ATTACK_NORMAL, actionList );
		
		actionList = new List<SpineBaseAction>();
		// Unlike ATTACK_NORMAL, this list has no approach or return step, only the three hits. It
		// uses the four-argument overload, whose last flag is true only on the final hit.
		actionList.Add( new PlayAttackAction("th_atk_lv1", 0.0f, 0.30F, false) );
		actionList.Add( new PlayAttackAction("th_atk_lv2", 0.0f, 0.30F, false) );
		actionList.Add( new PlayAttackAction("th_atk_lv3", 0.0f, 0.30F, true) ); //最後は自動でボタン処理を再生しない
		actionTable.Add( ATTACK_NORMAL_COMBO, actionList );

		//通常攻撃中にキャンセルされた時の動き
		actionList = new List<SpineBaseAction>();
		// ATTACK_CANCEL and ATTACK_COMBO_CANCEL hold the same two steps: go idle, then move back
		// to the default position.
		actionList.Add( new PlayIdleAction() );
		actionList.Add( new MoveToDefaultAction() );
		actionTable.Add( ATTACK_CANCEL, actionList );
		
		//通常攻撃コンボ中にキャンセルされた時の動き
		actionList = new List<SpineBaseAction>();
		actionList.Add( new PlayIdleAction() );
		actionList.Add( new MoveToDefaultAction() );	// 一応待機戻しとく
		actionTable.Add( ATTACK_COMBO_CANCEL, actionList );

		actionList = new List<SpineBaseAction>();
		// Differs from SKILL_CAST only by this leading approach step, which carries sound ID_40.
		actionList.Add( new MoveToTargetAction("easeOutQuint", Sound.SE_ID.ID_40) );
		actionList.Add( new PlaySkillAction("th_cast_loop") );
		actionList.Add( new MoveToDefaultAction() );
		actionTable.Add( SKILL_ATTACK, actionList );

		actionList = new List<SpineBaseAction>();
		actionList.Add( new PlaySkillAction("th_cast_loop") );
		actionList.Add( new MoveToDefaultAction() );
		actionTable.Add( SKILL_CAST, actionList );

		actionList = new List<SpineBaseAction>();
		// A single default-constructed move step, with no motion played alongside it.
		actionList.Add( new MoveToTargetAction() );
		actionTable.Add( MOVE_TO, actionList );

		actionList = new List<SpineBaseAction>();
		// MOVE_TO_IN_WAVE and MOVE_TO_NEXT_WAVE differ only in the sound passed with the run
		// motion (ID_40 here, ID_41 next).
		actionList.Add( new PlayMotionAction("th_run", false, true, Sound.SE_ID.ID_40) );
		actionList.Add( new MoveToTargetAction() );
		actionTable.Add( MOVE_TO_IN_WAVE, actionList );

		actionList = new List<SpineBaseAction>();
		actionList.Add( new PlayMotionAction("th_run", false, true, Sound.SE_ID.ID_41) );
		actionList.Add( new MoveToTargetAction() );
		actionTable.Add( MOVE_TO_NEXT_WAVE, actionList );

		actionList = new List<SpineBaseAction>();
		actionList.Add( new PlayIdleAction() );
		actionList.Add( new MoveToTargetAction() );
		actionTable.Add( MOVE_TO_TARGET, actionList );

		actionList = new List<SpineBaseAction>();
		// Every damage and death list below, player and enemy, starts with DelayDamageAction;
		// DEAD_TO is the one that does not. BLOW_OFF then plays start, loop and end phases of one
		// motion.
		actionList.Add( new DelayDamageAction() );
		actionList.Add( new PlayMotionWithMoveToAction("da_damage_b_start") );
		actionList.Add( new PlayMotionLoopAction("da_damage_b_loop", 3) );
		actionList.Add( new PlayMotionAction("da_damage_b_end") );
		actionTable.Add( BLOW_OFF, actionList );

		actionList = new List<SpineBaseAction>();
		actionList.Add( new DelayDamageAction() );
		actionList.Add( new DamageMotionAction("th_damage_s") );
		actionTable.Add( DAMAGE_SMALL, actionList );

		actionList = new List<SpineBaseAction>();
		actionList.Add( new DelayDamageAction() );
		// The small and big lethal variants both play the same die motion; only the non-lethal
		// ones use different damage motions.
		actionList.Add( new PlayMotionAction("th_die") );
		actionTable.Add( DAMAGE_SMALL_WITH_DEAD, actionList );

		actionList = new List<SpineBaseAction>();
		actionList.Add( new DelayDamageAction() );
		actionList.Add( new DamageMotionAction("th_damage_b") );
		actionTable.Add( DAMAGE_BIG, actionList );

		actionList = new List<SpineBaseAction>();
		actionList.Add( new DelayDamageAction() );
		actionList.Add( new PlayMotionAction("th_die") );
		actionTable.Add( DAMAGE_BIG_WITH_DEAD, actionList );

		actionList = new List<SpineBaseAction>();
		// Plays the death motion immediately, with no damage-delay step before it.
		actionList.Add( new PlayMotionAction("th_die") );
		actionTable.Add( DEAD_TO, actionList );

		//必殺技準備
		actionList = new List<SpineBaseAction>();
		actionList.Add( new PlayIdleAction() );
		actionList.Add( new MoveToDefaultAction() );
		// The setup ends on the cast motion with its third flag set, after idling and returning to
		// the default position.
		actionList.Add( new PlayMotionAction("th_cast_loop", false, true) );
		actionTable.Add( SPECIAL_SETUP, actionList );

		//必殺技攻撃実行
		actionList = new List<SpineBaseAction>();
		// Approach, four attack hits, then a forward, loop and back phase for the fifth hit.
		// Unlike ATTACK_NORMAL, there is no return to the default position at the end.
		actionList.Add( new MoveToTargetAction() );
		actionList.Add( new PlayAttackAction("th_atk1", false, true) );
		actionList.Add( new PlayAttackAction("th_atk2", false, true) );
		actionList.Add( new PlayAttackAction("th_atk3", false, true) );
		actionList.Add( new PlayAttackAction("th_atk4", false, true) );
		actionList.Add( new PlayMotionAction("th_atk5_forward") );
		actionList.Add( new PlayAttackAction("th_atk5_loop", false, true) );
		actionList.Add( new PlayMotionAction("th_atk5_back") );
		actionTable.Add( SPECIAL_ATTACK, actionList );

		actionList = new List<SpineBaseAction>();
		actionList.Add( new PlayMotionAction("th_sup_skill") );
		actionTable.Add( SPECIAL_BOOST_BOOT, actionList );

		actionList = new List<SpineBaseAction>();
		// Identical to SPECIAL_BOOST_BOOT except for this zero-valued DelayAction placed first.
		actionList.Add( new DelayAction(0) );
		actionList.Add( new PlayMotionAction("th_sup_skill") );
		actionTable.Add( SPECIAL_BOOST_RECEIVE, actionList );

		actionList = new List<SpineBaseAction>();
		// Every QTE attack list has the same shape: idle, delay 0.4, three evade steps, idle,
		// delay 0.1. Only the evade motion prefix differs.
		actionList.Add( new PlayIdleAction() );
		actionList.Add( new DelayAction(0.4f) );
		actionList.Add( new PlayAttackAction("th_evade_u", false, true) );
		actionList.Add( new PlayAttackAction("th_evade_u_atk", false, true) );
		actionList.Add( new PlayAttackAction("th_evade_u_back", false, true) );
		actionList.Add( new PlayIdleAction() );
		actionList.Add( new DelayAction(0.1f) );
		actionTable.Add( QTE_ATTACK_01, actionList );

		actionList = new List<SpineBaseAction>();
		// Same steps and motion names as QTE_ATTACK_01.
		actionList.Add( new PlayIdleAction() );
		actionList.Add( new DelayAction(0.4f) );
		actionList.Add( new PlayAttackAction("th_evade_u", false, true) );
		actionList.Add( new PlayAttackAction("th_evade_u_atk", false, true) );
		actionList.Add( new PlayAttackAction("th_evade_u_back", false, true) );
		actionList.Add( new PlayIdleAction() );
		actionList.Add( new DelayAction(0.1f) );
		actionTable.Add( QTE_ATTACK_02, actionList );

		actionList = new List<SpineBaseAction>();
		actionList.Add( new PlayIdleAction() );
		actionList.Add( new DelayAction(0.4f) );
		actionList.Add( new PlayAttackAction("th_evade_l", false, true) );
		actionList.Add( new PlayAttackAction("th_evade_l_atk", false, true) );
		actionList.Add( new PlayAttackAction("th_evade_l_back", false, true) );
		actionList.Add( new PlayIdleAction() );
		actionList.Add( new DelayAction(0.1f) );
		actionTable.Add( QTE_ATTACK_03, actionList );

		actionList = new List<SpineBaseAction>();
		actionList.Add( new PlayIdleAction() );
		actionList.Add( new DelayAction(0.4f) );
		actionList.Add( new PlayAttackAction("th_evade_o", false, true) );
		actionList.Add( new PlayAttackAction("th_evade_o_atk", false, true) );
		actionList.Add( new PlayAttackAction("th_evade_o_back", false, true) );
		actionList.Add( new PlayIdleAction() );
		actionList.Add( new DelayAction(0.1f) );
		actionTable.Add( QTE_ATTACK_04, actionList );

		actionList = new List<SpineBaseAction>();
		actionList.Add( new PlayIdleAction() );
		// Approach, one attack motion, then idle; there is no return to the default position.
		actionList.Add( new MoveToTargetAction() );
		actionList.Add( new PlayMotionAction("th_atk1") );
		actionList.Add( new PlayIdleAction() );
		actionTable.Add( QTE_EXIT, actionList );

		actionList = new List<SpineBaseAction>();
		actionList.Add( new PlayMotionAction("common_propose_propose_start_m") );
		// The prayer start motion plays once, then the loop motion runs with its third flag set.
		actionList.Add( new PlayMotionAction("common_propose_propose_loop_m", false, true) );
		actionTable.Add( PROPOSE_PRAY, actionList );

		//敵のダメージ
		actionList = new List<SpineBaseAction>();
		actionList.Add( new DelayDamageAction() );
		// Unlike the player damage lists, the enemy damage sequence ends by returning to idle.
		actionList.Add( new DamageMotionAction("m_fight_damage") );
		actionList.Add( new PlayIdleAction() );
		actionTable.Add( ENEMY_DAMAGE, actionList );

		//敵の死亡
		actionList = new List<SpineBaseAction>();
		actionList.Add( new DelayDamageAction() );
		actionList.Add( new PlayMotionAction( "m_fight_die") );
		actionTable.Add( ENEMY_DEAD, actionList );
		
		//敵のダメージ(死亡あり)
		actionList = new List<SpineBaseAction>();
		actionList.Add( new DelayDamageAction() );
		// Combines the two lists above: the damage motion plays first, then the die motion.
		actionList.Add( new DamageMotionAction( "m_fight_damage") );
		actionList.Add( new PlayMotionAction( "m_fight_die") );
		actionTable.Add( ENEMY_DAMAGE_WITH_DEAD, actionList );

		//敵の登場アクション
		actionList = new List<SpineBaseAction>();
		actionList.Add( new PlayPopEnemyAction() );
		actionTable.Add( ENEMY_POP, actionList );

		//敵の単体攻撃
		actionList = new List<SpineBaseAction>();
		// Both enemy attack lists pair an attack step with a matching "_back" motion.
		actionList.Add( new PlayEnemyAttackAction("m_fight_atk1") );
		actionList.Add( new PlayMotionAction("m_fight_atk1_back") );
		actionTable.Add( ENEMY_ATTACK_NORMAL, actionList );

		//敵の全体攻撃
		actionList = new List<SpineBaseAction>();
		actionList.Add( new PlayEnemyAllAttackAction("m_fight_atk2") );
		actionList.Add( new PlayMotionAction("m_fight_atk2_back") );
		actionTable.Add( ENEMY_ATTACK_ALL, actionList );

		// Set only after every Add above has run.
		isInitialized = true;
	}

	public static void Load(IDictionary dic)
	{
	}

	/// <summary>
	/// Returns the controller now driving the sequence, or null when actionName has no entry, in
	/// which case the sprite and info are left untouched. The info dictionary must be non-null, and
	/// the caller's own dictionary is modified. If it already holds a value under
	/// INFO_KEY_MYSELF_SPRITE, that value is kept even if it is a different sprite.
	/// </summary>
	public static SpineActionController Play(SpineBaseSprite myselfSprite, string actionName, IDictionary info)
	{
		if ( actionTable.ContainsKey(actionName) ) {
			// Cloning happens before the sprite is touched, so the table's templates are never
			// handed to a controller.
			List<SpineBaseAction>	actionList = CloneActionList(actionName);

			//ActionControllerが付いていた場合は削除
			myselfSprite.RemoveAnimationController();

			//Actionに渡す情報の設定
			if ( !info.Contains(INFO_KEY_MYSELF_SPRITE) ) {
				info.Add(INFO_KEY_MYSELF_SPRITE, myselfSprite);
			}

			SpineActionController	ctrl;
			// Each successful call adds a fresh component to the sprite's GameObject.
			ctrl = myselfSprite.gameObject.AddComponent<SpineActionController>();
			ctrl.SetActionInfo(info);
			ctrl.SetActionList(actionName, actionList);

			return ctrl;
		}

		return null;
	}

	/// <summary>
	/// Expects actionName to be in the table; the Dictionary indexer throws KeyNotFoundException
	/// otherwise, which Play avoids by checking first. The result has one clone per template step,
	/// in the same order.
	/// </summary>
	static List<SpineBaseAction> CloneActionList(string actionName)
	{
		List <SpineBaseAction>	orgList = actionTable[actionName];
		List <SpineBaseAction>	list = new List<SpineBaseAction>();
		foreach ( var org in orgList ) {
			SpineBaseAction	cloneAction = org.Clone();
			list.Add( cloneAction );
		}
		return list;
	}
}
} //namespace Belredor.UnitySpine
