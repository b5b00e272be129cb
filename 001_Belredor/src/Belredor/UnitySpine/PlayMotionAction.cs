/*
 * Defines the battle actions that a SpineActionController steps through for one Spine sprite:
 * plain and repeated motions, attacks with a combo input window and timed damage, skill motions
 * followed by effect animations, alpha fades and plain delays. Each action receives the
 * controller's shared info dictionary in Start, is then polled through Execute every frame, and
 * reports its outcome by calling EndAction, CancelAction or InterruptAction. Actions timed with
 * iTween aim the tween's update and complete callbacks at the game object passed to Start, and the
 * controller on that object forwards them to whichever action is current. Motion names are
 * rewritten through GetFixMotionName whenever the info holds the custom prefix key.
 */
using System;
using System.Collections;
using System.Collections.Generic;

using UnityEngine;
using Spine;
using Spine.Unity;

namespace Belredor.UnitySpine {

// モーション再生アクション
	public class PlayMotionAction : SpineBaseAction {
		/// <summary>
		/// When false, OnActionInput never sets isInput, so Execute can only end the action
		/// normally and never interrupts the chain.
		/// </summary>
		protected bool  isEnabledInterrupt;		// 割り込み再生を有効にするかどうか
		/// <summary>
		/// Checked once the motion stops: true makes Execute call InterruptAction instead of
		/// EndAction.
		/// </summary>
		protected bool  isInput;				// 入力されたか判定
		/// <summary>
		/// A looping motion never reports that it stopped, so Start ends the action immediately and
		/// the motion keeps looping on the sprite.
		/// </summary>
		protected bool  isLoop;
		
		protected SpineBaseSprite		sprite;
		protected string				motionName = string.Empty;
		
		/// <summary>
		/// Kept after Start so PlayAnimation, which PlayMotionLoopAction calls again for each
		/// repeat, can reapply the custom prefix.
		/// </summary>
		protected IDictionary actionInfo;
		/// <summary>
		/// A value of 0 means no sound effect is played.
		/// </summary>
		protected Sound.SE_ID			seId;
	
		public PlayMotionAction() {
			type = Type.Motion;
		}
		
		/// <summary>
		/// Interrupt and looping default to off, and an _seId of 0 plays no sound.
		/// </summary>
		public PlayMotionAction( string _motionName, bool _enabledInterrupt = false, bool _isLoop = false, Sound.SE_ID _seId = 0 ) {
			motionName = _motionName;
			isEnabledInterrupt = _enabledInterrupt;
			isLoop = _isLoop;
			seId = _seId;
		}
		
		/// <summary>
		/// If no sprite is found nothing plays and the action ends at once.
		/// </summary>
		public override void Start( GameObject gameObj, IDictionary info ) {
			actionInfo = info;
			
			sprite = GetMyselfSprite( info );
			string playMotionName = this.motionName;
			if ( info.Contains(SpineAnimationPreset.INFO_KEY_CUSTOM_PREFIX) ) {
				// カスタムプリフィックスがあるなら名前を書き換える
				playMotionName = GetFixMotionName( playMotionName, info[SpineAnimationPreset.INFO_KEY_CUSTOM_PREFIX].ToString() );
			}
			// The sound starts before the motion, so both begin on the same frame.
			if( sprite != null ) {
				// SE再生
				if ( this.seId != 0 ) {
					Sound.GetInstance().PlaySE( this.seId );
				}
				PlayAnimation();
				// Ending here hands control to the next action on the controller while the looping
				// motion continues in the background.
				if ( this.isLoop == true ) {
					EndAction();
				}
			} else {
				EndAction();
			}
		}
		
		/// <summary>
		/// Rebuilds the prefixed name from actionInfo on every call, so each repeat plays the same
		/// motion Start did; does nothing until Start has stored actionInfo and found a sprite.
		/// </summary>
		protected void PlayAnimation() {
			if ( actionInfo != null && sprite != null ) {
				string playMotionName = this.motionName;
				if ( actionInfo.Contains(SpineAnimationPreset.INFO_KEY_CUSTOM_PREFIX) ) {
					// カスタムプリフィックスがあるなら名前を書き換える
					playMotionName = GetFixMotionName( playMotionName, actionInfo[SpineAnimationPreset.INFO_KEY_CUSTOM_PREFIX].ToString() );
				}
				sprite.PlayAnimation( playMotionName, this.isLoop );
			}
		}
		
		/// <summary>
		/// Polled every frame; nothing happens while the motion is still playing.
		/// </summary>
		public override void Execute() {
			if( sprite != null ) {
				// 動作が終わったか判定
				if( !sprite.IsPlayingAnimation() ) {
					// Input received during the motion (possible only with interrupt enabled)
					// makes the controller drop the rest of its list and fire its interrupt
					// callback, instead of moving on to the next action.
					if (isInput) {
						InterruptAction();
					} else {
						EndAction();
					}
				}
			} else {
				EndAction();
			}
		}

		public override void OnActionInput( PlayerInput input ) {
			base.OnActionInput( input );
			// Input is recorded only when this action allows interruption; otherwise it is
			// ignored.
			if ( isEnabledInterrupt == true ) {
				isInput = true;
			}
		}
	}


    // モーションを指定回数再生して終了
    public class PlayMotionLoopAction : PlayMotionAction {
        /// <summary>
        /// Total number of plays, including the one Start begins.
        /// </summary>
        int loopCount = 1;

        /// <summary>
        /// The base constructor leaves looping off, so each play stops on its own and Execute can
        /// count it.
        /// </summary>
        public PlayMotionLoopAction(string _motionName, int _loopCount ) : base( _motionName ) {
            this.loopCount = _loopCount;
            type = Type.Motion;
        }

		public override void Execute() {
			if (sprite != null)
			{
				// 動作が終わったか判定
				if( !sprite.IsPlayingAnimation() )
				{
                    // Counts one play each time the motion stops; with loopCount 3, Start plays
                    // once, the first stop leaves 2 and replays, the second leaves 1 and replays,
                    // the third reaches 0 and ends, giving three plays. A count of 0 or less still
                    // plays once.
                    loopCount -= 1;
                    if (loopCount <= 0)
                    {
                        EndAction();
					}
                    else
                    {
                        PlayAnimation();
                    }
				}
			}
			else
			{
				EndAction();
			}
		}

        public override void OnActionInput(PlayerInput input)
        {
            base.OnActionInput(input);
            if (isEnabledInterrupt == true)
            {
                isInput = true;
            }
        }
    }
	
	// モーション再生＋MoveToアクション
	public class PlayMotionWithMoveToAction : SpineBaseAction {
		protected SpineBaseSprite sprite;
		protected string motionName = string.Empty;
		/// <summary>
		/// Only the constructor sets this, to true, so the move runs whenever a sprite is found.
		/// </summary>
		private bool isUseMoveToPos;
		
		public PlayMotionWithMoveToAction( string _motionName ) {
			type = Type.Motion;
			motionName = _motionName;
			isUseMoveToPos = true;
		}
		
		/// <summary>
		/// The move and the motion start on the same frame, and the action ends when the motion
		/// ends, not when the move does.
		/// </summary>
		public override void Start( GameObject gameObj, IDictionary info ) {
			sprite = GetMyselfSprite( info );
			string playMotionName = this.motionName;
			if ( info.Contains(SpineAnimationPreset.INFO_KEY_CUSTOM_PREFIX) ) {
				// カスタムプリフィックスがあるなら名前を書き換える
				playMotionName = GetFixMotionName( playMotionName, info[SpineAnimationPreset.INFO_KEY_CUSTOM_PREFIX].ToString() );
			}
			if( sprite != null ) {
				if (isUseMoveToPos) {
					Vector3 pos = GetTargetPosition(info);
					// The motion's length is passed as GetActionSeconds' fallback, so the move's
					// duration can follow the motion.
					float animTime = sprite.GetAnimationTime(playMotionName);
					float seconds = GetActionSeconds(info, animTime);
					// The target is applied in local coordinates because islocal is true.
					iTween.MoveTo( sprite.gameObject, iTween.Hash( "x", pos.x, "y", pos.y, "z", pos.z, "islocal", true, "time", seconds ));
				}
				sprite.PlayAnimation( playMotionName, false );
			} else {
				EndAction();
			}
		}
		
		/// <summary>
		/// Finishes on the motion alone; any move still running is not waited for.
		/// </summary>
		public override void Execute() {
			if( sprite != null ) {
				// 動作が終わったか判定
				if( !sprite.IsPlayingAnimation() ) {
					EndAction();
				}
			} else {
				EndAction();
			}
		}
	}

	// 待機アニメーション再生アクション
	public class PlayIdleAction : SpineBaseAction {
		/// <summary>
		/// Never assigned here, so it starts at 0 and the first Execute ends the action while the
		/// idle motion keeps playing.
		/// </summary>
		private float delay;
		public PlayIdleAction() {
			type = Type.Motion;
		}
		public override void Start( GameObject gameObj, IDictionary info ) {
			SpineBaseSprite sprite = GetMyselfSprite( info );
			if ( sprite != null ) {
				sprite.PlayIdling ( false  );
			} else {
				EndAction();
			}
		}
		
		public override void Execute() {
			delay -= Time.deltaTime;
			if ( delay <= 0.0f ) {
				EndAction();
			}
		}
	}

	// 攻撃アクション
	public class PlayAttackAction : SpineBaseAction {
		protected IDictionary actionInfo;
		protected string motionName = string.Empty;
	
		// Attackアクションは最後の通常攻撃モーションか判定
		private bool isLastAttack;
		/// <summary>
		/// Every constructor overwrites both window bounds through Initialize, whose defaults give
		/// a window from 0.1 to 0.5 seconds.
		/// </summary>
		private float comboEndTime = 1.0f;
		private float comboStTime = 0.1f;
		
		/// <summary>
		/// Set when the motion finished without combo input; Execute then waits for late input,
		/// auto cancellation or the window to close.
		/// </summary>
		private bool isEndMotion;
		private bool isInput;			// 入力されているか判定
		/// <summary>
		/// Set in Start when queued auto attacks remain; such an attack always counts as having
		/// input.
		/// </summary>
		private bool isAuto;			// 3回以内の自動通常攻撃か判定
		
		/// <summary>
		/// Seconds since Start, advanced in ExecuteBase and compared against the combo window and
		/// the damage delay.
		/// </summary>
		private float actionTime;
		
		// ダメージ遅延時間
		protected float damageDelay;
		/// <summary>
		/// True while damage is still held back until actionTime reaches damageDelay.
		/// </summary>
		protected bool isDelayDamage;
		
		
		protected SpineBaseSprite		myselfSprite;
		protected SpineBaseSprite		targetSprite;
		
		//==================================================
		// Constructor
		//==================================================
		public PlayAttackAction( string _motionName ) {
			Initialize( _motionName, false, false );
		}
		/// <summary>
		/// Passing true for _isDefaultInput pre-arms the combo, so the attack chains to the next
		/// action without waiting for input.
		/// </summary>
		public PlayAttackAction( string _motionName, bool _isLastAttack, bool _isDefaultInput ) {
			Initialize( _motionName, _isLastAttack, _isDefaultInput );
		}
		public PlayAttackAction( string _motionName, float _comboStTime, float _comboEndTime, bool _isLastAttack ) {
			Initialize( _motionName, _isLastAttack, false, _comboStTime, _comboEndTime );
		}
		
		//==================================================
		// 初期化
		//==================================================
		private void Initialize( string _motionName, bool _isLastAttack, bool _isDefaultInput, float _comboStTime = 0.1f, float _comboEndTime = 0.5f ) {
			type = Type.NormalAttack;
			motionName = _motionName;
			isLastAttack = _isLastAttack;
			comboStTime = _comboStTime;
			comboEndTime = _comboEndTime;
			
			isInput = _isDefaultInput;
		}
		
		/// <summary>
		/// Returns an empty name until Start has stored actionInfo.
		/// </summary>
		protected string GetPlayMotionName() {
			if ( actionInfo == null ) {
				return string.Empty;
			}
			
			string playMotionName = this.motionName;
			if ( actionInfo.Contains( SpineAnimationPreset.INFO_KEY_CUSTOM_PREFIX ) ) {
				// カスタムプリフィックスがあるなら名前を書き換える
				playMotionName = GetFixMotionName( playMotionName, actionInfo[SpineAnimationPreset.INFO_KEY_CUSTOM_PREFIX].ToString() );
			}
			return playMotionName;
		}
		
		public override bool IsLastAttack() {
			return isLastAttack;
		}
		
		//==================================================
		// 開始＆更新
		//==================================================
		public override void Start( GameObject gameObj, IDictionary info ) {
			actionInfo = info;
			myselfSprite = GetMyselfSprite( info );
			if( myselfSprite != null ) {
				string playMotionName = GetPlayMotionName();
				
				int autoAttackCount = GetAutoAttackCount(info);
				int comboInputCount = GetComboInputCount(info);
				
				// 通常攻撃モーションの再生速度1.0
				// 攻撃速度に関係なく伝達します
				float animSpd = 1.0f;
				// Each queued auto attack arms input and writes back one fewer, so a count of 3
				// makes this attack and the next two chain without input, the next one reading 2.
				if ( autoAttackCount > 0 ) {
					isInput = true;
					isAuto = true;
					SetAutoAttackCount( info, autoAttackCount - 1 );
				} else if ( comboInputCount > 0 ) {
				}

				// Played at speed 1.0 whatever the attack speed.
				myselfSprite.PlayAnimation( playMotionName, false, animSpd );
				
				actionTime = 0.0f;
				// With the default of 0 damage lands this frame; a positive delay defers it to
				// ExecuteBase.
				damageDelay = GetDelayDamageSeconds( info, 0.0f );
				if (damageDelay <= 0.0f ) {
					ExecuteTargetDamage();
				} else {
					isDelayDamage = true;
				}
			} else {
				EndAction();
			}
		}
		
		public override void Execute() {
			// Runs first so timing and any delayed damage advance even on frames where the action
			// then ends.
			ExecuteBase();
			
			if ( myselfSprite != null ) {
				if (isEndMotion ) {
					// Once the motion has finished, a target that can no longer be hit cancels an
					// auto attack before input is considered; late input continues the chain, and
					// reaching comboEndTime without input cancels.
					if (isAuto && targetSprite != null && !targetSprite.CanReceivedAttack() ) {
						CancelAction();
					} else if ( isInput ) {
						EndAction();
					} else if (actionTime >= comboEndTime) {
						CancelAction();
					}
				} else if( !myselfSprite.IsPlayingAnimation() ) {
					if( isInput ) {
						// A last attack entered by hand interrupts the controller's list; auto
						// attacks and earlier combo steps end normally so the next action starts.
						if ( !isAuto && isLastAttack) {
							InterruptAction();
						} else {
							EndAction();
						}
					} else {
						isEndMotion = true;
					}
				}
			} else {
				EndAction();
			}
		}
		
		
		//==================================================
		// 入力判定
		//==================================================
		public override void OnActionInput( PlayerInput input ) {
			base.OnActionInput( input );
			// Only the first NORMAL input inside the window counts; with the defaults, input at
			// 0.05 seconds is ignored, at 0.3 it is accepted, after 0.5 it is ignored.
			if (isInput == false && actionTime >= comboStTime && actionTime <= comboEndTime ) {
				if ( input.type == PlayerInput.NORMAL ) {
					// 通常攻撃入力
					isInput = true;
				}
			}
		}
		
		//==================================================
		// ダメージ処理
		//==================================================
		protected void ExecuteBase()
		{
			// Delayed damage fires once, on the first frame whose accumulated time reaches
			// damageDelay.
			actionTime += Time.deltaTime;
			if (isDelayDamage == true && actionTime >= damageDelay) {
				ExecuteTargetDamage();
				isDelayDamage = false;
			}
		}
		
		/// <summary>
		/// Applies small-damage motions with amounts taken from the damage dictionary; nothing
		/// happens when that dictionary is missing.
		/// </summary>
		protected virtual void ExecuteTargetDamage()
		{
			Dictionary<int,int> damageDic = GetDamageAll(actionInfo);
			Dictionary<int,SpineEnemySprite> enemyDic = GetTargetEnemySprites(actionInfo);
			Dictionary<int,SpinePlayerSprite> playerDic = GetTargetPlayerSprites(actionInfo);

			if (damageDic == null ) {
				return;
			}
			
			// Player targets take precedence: when a player dictionary exists, enemy targets are
			// not processed at all.
			if ( playerDic != null ) {
				foreach( KeyValuePair<int, SpinePlayerSprite> pair in playerDic ) {
					SpinePlayerSprite sprite = pair.Value;
					if (damageDic.ContainsKey(pair.Key) ==  false) {
						continue;
					}
					int damage = damageDic[ sprite.GetPlayerData().PositionNumber ];
					sprite.PlayDamageSmallMotion( damage, 0, true );
				}
			} else if ( enemyDic != null ) {
				foreach( KeyValuePair<int, SpineEnemySprite> pair in enemyDic) {
					SpineEnemySprite sprite = pair.Value;
					// Enemies without an entry for their position number are skipped rather than
					// hit for zero.
					if (damageDic.ContainsKey(sprite.enemyData.PositionNumber) ==  false) {
						continue;
					}
					int damage = damageDic[ sprite.enemyData.PositionNumber ];
					sprite.PlayDamageSmallMotion( damage, 0, true );
				}
			}
		}
	}

	
	
	// 特定敵専用攻撃アクション
	public class PlayEnemyAttackAction : PlayAttackAction {
		/// <summary>
		/// Name of the Spine animation event that marks the moment damage should land.
		/// </summary>
		protected const string SPINE_KEY_DAMAGE = "play_damage";
		
		/// <summary>
		/// Guards against applying damage twice, since both the event and the motion's end can
		/// trigger it.
		/// </summary>
		protected bool isDoneDamage;
		
		public PlayEnemyAttackAction( string _motionName ) : base( _motionName ) {
		}
		
		public PlayEnemyAttackAction( string _motionName, bool _isLastAttack, bool _isDefaultInput ) : base( _motionName, _isLastAttack, _isDefaultInput ) {
		}

		/// <summary>
		/// Unlike the parent, no auto attack or combo counting and no delayed damage are set up;
		/// damage timing comes from the Spine event instead.
		/// </summary>
		public override void Start( GameObject gameObj, IDictionary info ) {
			actionInfo = info;
			myselfSprite = GetMyselfSprite( info );
			if ( myselfSprite != null ) {
				string playMotionName = GetPlayMotionName();
				myselfSprite.PlayAnimation( playMotionName, false );
				myselfSprite.AddEventDelegate( SPINE_KEY_DAMAGE, OnSpineEventDamage );
			} else {
				EndAction();
			}
		}
		
		protected void OnSpineEventDamage( Spine.AnimationState state, int trackIndex, Spine.Event e ) {
			ExecuteToPlayerDamage();
		}
		
		public override void Execute() {
			ExecuteBase();
			// If the event never fired, damage is applied when the motion ends, so it always lands
			// once before the action finishes.
			if ( myselfSprite != null && !myselfSprite.IsPlayingAnimation() ) {
				ExecuteToPlayerDamage();
				EndAction();
			}
		}
		
		/// <summary>
		/// Removes the event delegate before applying damage, so a later event cannot trigger it
		/// again.
		/// </summary>
		protected void ExecuteToPlayerDamage() {
			if (isDoneDamage == false ) {
				myselfSprite.RemoveEventDelegate( SPINE_KEY_DAMAGE );
				ExecuteTargetDamage();
				isDoneDamage = true;
			}
		}
	}

	// 全体攻撃
	public class PlayEnemyAllAttackAction : PlayEnemyAttackAction {

		public PlayEnemyAllAttackAction( string _motionName ) : base( _motionName ) {
		}

		public override void Start( GameObject gameObj, IDictionary info ) {
			actionInfo = info;
			// The cast yields null for anything but an enemy sprite, which ends the action
			// immediately.
			myselfSprite = GetMyselfSprite( info ) as SpineEnemySprite;
			if ( myselfSprite != null ) {
				string playMotionName = GetPlayMotionName();
				myselfSprite.PlayAnimation( playMotionName, false );
				myselfSprite.AddEventDelegate( SPINE_KEY_DAMAGE, OnSpineEventDamage );
			} else {
				EndAction();
			}
		}
		
		/// <summary>
		/// Unlike the parent's Execute, a missing sprite also ends the action here.
		/// </summary>
		public override void Execute() {
			ExecuteBase();
			if ( myselfSprite != null ) {
				if( !myselfSprite.IsPlayingAnimation() ) {
					ExecuteToPlayerDamage();
					EndAction();
				}
			} else {
				EndAction();
			}
		}
			
		/// <summary>
		/// Hits player sprites only; enemy targets in the info are ignored.
		/// </summary>
		protected override void ExecuteTargetDamage()
		{
			Dictionary<int,int> damageDic = GetDamageAll(actionInfo);
			Dictionary<int,SpinePlayerSprite> playerDic = GetTargetPlayerSprites(actionInfo);

			if (damageDic != null && playerDic != null ) {
				foreach( KeyValuePair<int, SpinePlayerSprite> pair in playerDic ) {
					SpinePlayerSprite sprite = pair.Value;
					// Positions past the dictionary's size are skipped; with three damage entries,
					// position 3 is skipped before any key lookup.
					if ( damageDic.Count <= sprite.GetPlayerData().PositionNumber ) {
						// ダメージ配列外の場合はスキップ
						continue;
					}
					int positionNumber = sprite.GetPlayerData().PositionNumber;
					if (damageDic.ContainsKey(positionNumber) ==  false) {
						continue;
					}
					int damage = damageDic[ positionNumber ];
					// Blow-off takes priority over the small damage motion; a player able to
					// receive neither gets no damage motion.
					if (sprite.CanReceivedBlowOff() == true) {
						sprite.PlayBlowOffMotion(damage);
					} else if (sprite.CanReceivedAttack() == true) {
						sprite.PlayDamageSmallMotion( damage, 0, true );
					}
				}
			}
		}
	}

	// スキルアクション
	public class PlaySkillAction : SpineBaseAction {
		private const float MOVE_TO_DELAY = 0.566f;
		private const float MOVE_TO_TIME = 0.1f;
		
		private SpinePlayerSprite		myselfSprite;
		private Belredor.Data.PlayerSkillInfo.Data skillData;
		private SpineProductionSprite attackEffectSprite = null;
		private SpineBoostPlayerSprite boostEffectSprite = null;

		/// <summary>
		/// True while the skill's own motion list is still being played; effects wait until it
		/// ends.
		/// </summary>
		private bool           			isWaitMotion;
		
		private bool					canDamage;
		
		/// <summary>
		/// Index into EffectAnimationNumberList of the effect animation currently shown.
		/// </summary>
		private int						playEffectIndex;
		
		private string motionName = string.Empty;
		/// <summary>
		/// Stays -1 when the skill has no motion list and the generic motion is used.
		/// </summary>
		private int playMotionIndex = -1;
		/// <summary>
		/// Remembered so PlayNextMotion can prefix later motions the same way as the first.
		/// </summary>
		private string animPrefix = string.Empty;
		
		IDictionary actionInfo;
		
		public PlaySkillAction( string _motionName ) {
			motionName = _motionName;
		}
		
		public override void Start( GameObject gameObj, IDictionary info ) {
			actionInfo = info;
			myselfSprite = GetMyselfSprite( info ) as SpinePlayerSprite;
			if ( myselfSprite != null ) {
				skillData = GetSkillData( info );
				string playMotionName;
				bool isLoop = false;
				if ( skillData.EquipSkillMotionList.Count == 0 ) {
					// コンテキスト使ってモーションを登録してない場合は汎用モーション
					playMotionName = this.motionName;
					// ループモーションにしておき後で終了するなど管理
					isLoop = true;
				} else {
					// スキル専用のモーションを再生
					playMotionIndex = 0;
					// Skill motions are looked up under the th_ prefix, before any custom prefix
					// is applied.
					playMotionName = "th_" + skillData.EquipSkillMotionList[playMotionIndex];
					isLoop = false;
					isWaitMotion = true;
				}
				if ( info.Contains(SpineAnimationPreset.INFO_KEY_CUSTOM_PREFIX) ) {
					// カスタムプリフィックスがあるなら名前を書き換える
					animPrefix = info[SpineAnimationPreset.INFO_KEY_CUSTOM_PREFIX].ToString();
					playMotionName = GetFixMotionName( playMotionName, animPrefix );
				}
				myselfSprite.PlayAnimation( playMotionName, isLoop );
				
				// A boost skill uses the boost effect sprite and an attack skill uses the attack
				// effect sprite; PlayEffectMotion and Execute branch on which one is set.
				if ( SpineBoostPlayerSprite.IsBoostSkill(skillData) ) {
					this.boostEffectSprite = GetBoostSkillSprite( info );
				} else {
					this.attackEffectSprite = GetAttackSkillSprite( info );
				}
				
					// Without skill motions the effect starts at once, alongside the looping
					// generic motion.
					if ( !isWaitMotion ) {
						PlayEffectMotion();
					}
			} else {
				EndAction();
			}
		}
		
		void PlayEffectMotion() {
			if ( this.boostEffectSprite != null) {
				PlayBoostEffect();
			} else {
				PlayAttackEffect();
			}
		}
		
		/// <summary>
		/// Plays one effect animation, chosen by playEffectIndex, at a spot set by the skill's
		/// range type.
		/// </summary>
		void PlayAttackEffect() {
			if( attackEffectSprite != null ) {
				attackEffectSprite.SetActive( true );
				attackEffectSprite.SetVisible( true );
				
				int effectAnimNum = skillData.EffectAnimationNumberList[playEffectIndex];
				int rangeType = skillData.RangeType;
				// 遠距離だけど、連続起動発動数のスキルは自分の位置で再生する
				if (skillData.IsGenerationSkill() == true && playEffectIndex == 0) {
					rangeType = Belredor.Data.PlayerSkillInfo.RANGE_MYSELF;
				}
				// A range type without a case below starts no effect animation.
				switch( rangeType ) {
				// 自分の位置
				case Belredor.Data.PlayerSkillInfo.RANGE_MYSELF:
					// Placed in world space here, while the other cases set a local position.
					attackEffectSprite.transform.position = myselfSprite.GetHitEffectWorldPosition( true );
					attackEffectSprite.PlayAnimationAt( effectAnimNum, false );
					break;
	
				// 単体敵
				case Belredor.Data.PlayerSkillInfo.RANGE_POP_ENEMY_SINGLE:
					Dictionary<int, SpineEnemySprite> enemyDic = GetTargetEnemySprites(actionInfo);
					if ( enemyDic != null ) {
						// Only the first target in the dictionary gets the effect.
						foreach( KeyValuePair<int, SpineEnemySprite> pair in enemyDic ) {
							SpineEnemySprite targetSprite = pair.Value;
							attackEffectSprite.transform.localPosition = targetSprite.GetHitEffectLocalPosition( false );
							attackEffectSprite.PlayAnimationAt( effectAnimNum, false );
	                        			break;
						}
					}
					break;
				// グループ表示常置
				case Belredor.Data.PlayerSkillInfo.RANGE_PARTY:
					attackEffectSprite.transform.localPosition = skillData.GetTargetGroupPosition();
					attackEffectSprite.PlayAnimationAt( effectAnimNum, false );
					break;
				// グループ再生
				case Belredor.Data.PlayerSkillInfo.RANGE_POP_ENEMY_GROUP:
					attackEffectSprite.transform.localPosition = skillData.GetTargetGroupPosition();
					attackEffectSprite.PlayAnimationAt( effectAnimNum, false );
					break;
				}
			}
		}
		
		void PlayBoostEffect() {
			if( boostEffectSprite != null ) {
				boostEffectSprite.SetActive( true );
				// ブーストエフェクトは依存関係外すので、バトルループで削除する
				boostEffectSprite.transform.parent = this.myselfSprite.transform.parent;
				boostEffectSprite.transform.position = this.myselfSprite.rootTransform.position;
				boostEffectSprite.transform.localScale = Vector3.one;
				boostEffectSprite.SetGameObjectLayer( myselfSprite.gameObject.layer );
				
				switch( skillData.RangeType ) {
				// 自分の位置
				case Belredor.Data.PlayerSkillInfo.RANGE_MYSELF:
					boostEffectSprite.SetTargetPosition( myselfSprite.transform.localPosition );
					// レイヤ再設定
					boostEffectSprite.SetGameObjectLayer( myselfSprite.gameObject.layer );
					boostEffectSprite.Play();
					break;
				// 単体敵
				case Belredor.Data.PlayerSkillInfo.RANGE_POP_ENEMY_SINGLE:
					Dictionary<int, SpineEnemySprite> enemyDic = GetTargetEnemySprites(actionInfo);
					if ( enemyDic != null ) {
						// SetTargetPosition and Play run once per target entry.
						foreach( KeyValuePair<int, SpineEnemySprite> pair in enemyDic ) {
							SpineEnemySprite targetSprite = pair.Value;
							boostEffectSprite.SetTargetPosition( targetSprite.gameObject.transform.localPosition );
							boostEffectSprite.Play();
						}
					}
					break;
				// グループ表示常置
				case Belredor.Data.PlayerSkillInfo.RANGE_PARTY:
					boostEffectSprite.SetTargetPosition( skillData.GetTargetGroupPosition() );
					boostEffectSprite.Play();
					break;
				// グループ再生
				case Belredor.Data.PlayerSkillInfo.RANGE_POP_ENEMY_GROUP:
					boostEffectSprite.SetTargetPosition( skillData.GetTargetGroupPosition() );
					boostEffectSprite.Play();
					break;
				}
			}
		}

		/// <summary>
		/// Does nothing once the index passes the end of the motion list.
		/// </summary>
		void PlayNextMotion() {
			if ( playMotionIndex >= skillData.EquipSkillMotionList.Count ) {
				return;
			}
			string playMotionName = "th_" + skillData.EquipSkillMotionList[playMotionIndex];
			playMotionName = GetFixMotionName( playMotionName, animPrefix );
			bool isLoop = false;
			// Motions whose name contains _loop keep looping instead of stopping.
			if (playMotionName.Contains("_loop") ) {
				isLoop = true;
			}
			myselfSprite.PlayAnimation( playMotionName, isLoop );
			
		}

		/// <summary>
		/// Runs in phases: skill motions first, then the boost effect or the chain of attack
		/// effects, ending the action when the last one stops.
		/// </summary>
		public override void Execute() {
			if ( isWaitMotion ) {
				if ( !myselfSprite.IsPlayingAnimation() ) {
					playMotionIndex ++;
					// With three motions, Start plays index 0; its end plays 1; the next end
					// reaches 2, which is count minus one, so motion 2 plays together with the
					// first effect. With one motion the index reaches 1, PlayNextMotion returns
					// early, and only the effect starts.
					if ( playMotionIndex >= skillData.EquipSkillMotionList.Count - 1 ) {
						// 全てのスキルモーションの終了で、エフェクトの再生開始
						PlayNextMotion();
						PlayEffectMotion();
						isWaitMotion = false;
					} else {
						PlayNextMotion();
					}
				}
			} else if( boostEffectSprite != null ) {
				// 動作が終わったか判定
				if( !boostEffectSprite.IsPlaying() ) {
					boostEffectSprite.SetActive( false );
					EndAction();
				}
			} else if( attackEffectSprite != null ) {
				// 動作が終わったか判定
				if( !attackEffectSprite.IsPlayingAnimation() ) {
					playEffectIndex ++;
					// 全てのアニメーションが終了していない場合次の再生
					if (playEffectIndex < skillData.EffectAnimationNumberList.Count ) {
						PlayAttackEffect();
					} else	{
						// Damage is applied once, after the last effect animation, and only for
						// attack-type skills.
						if ( this.skillData.IsAttackType() ) {
							ExecuteTargetDamage();
						}

						attackEffectSprite.SetActive( false );
						attackEffectSprite.SetVisible( false );
						EndAction();
					}
				}
			} else {
				EndAction();
			}
		}
		
			
		protected void ExecuteTargetDamage()
		{
			Dictionary<int,SpineEnemySprite> enemyDic = GetTargetEnemySprites(actionInfo);

			if ( enemyDic != null ) {
				foreach( KeyValuePair<int, SpineEnemySprite> pair in enemyDic ) {
					SpineEnemySprite sprite = pair.Value;
					// Enemies with no damage entry take 0 through GetDamageTarget.
					int damage = GetDamageTarget(sprite.enemyData.PositionNumber);
					// Only enemies able to receive an attack get the damage motion and a hit
					// effect from the caster.
					if ( sprite.CanReceivedAttack() ) {
						sprite.PlayDamageSmallMotion( damage, 0, true );
						if (myselfSprite != null) {
							myselfSprite.PlayHitEffectToTarget( Belredor.Battle.BattleManager.HitType.Small, 0 );
						}
					}
				}
			}
		}
		
		protected int GetDamageTarget(int positionNumber) {
			Dictionary<int,int> damageDic = GetDamageAll(actionInfo);
			if (damageDic != null && damageDic.ContainsKey(positionNumber) == true) {
				return damageDic[positionNumber];
			}
			return 0;
		}
	}

	//==================================================
	// 敵死亡演出
	//==================================================
	public class PlayDeadEnemyAction : SpineBaseAction {
		private SpineBaseSprite myselfSprite;
		public PlayDeadEnemyAction() {
		}
		
		public override void Start( GameObject gameObj, IDictionary info ) {
			this.myselfSprite = GetMyselfSprite(info);
			SkeletonRenderer sr = myselfSprite.skeletonRenderer;
			if (sr != null ) {
				// Fades the skeleton's alpha from 1 to 0 over one second; the tween calls methods
				// by name on gameObj, whose controller forwards them to this action, and its
				// completion ends the action.
				iTween.ValueTo( gameObj, iTween.Hash(
					"from", 1.0f,
					"to", 0.0f,
					"time", 1.0f,
					"onupdate", "OnUpdteValueFloatiTween",
					"onupdatetarget", gameObj, 
						"oncomplete", "OnCompleteiTween",
						"oncompletetarget", gameObj
				));
			}
		}
		
		public override void OnUpdteValueFloatiTween( float val ) {
			SkeletonRenderer sr = myselfSprite.skeletonRenderer;
			if (sr != null) {
				sr.skeleton.A = val;
			}
		}
		
		public override void OnCompleteiTween() {
			EndAction();
		}
	}

	//==================================================
	// 敵表示演出
	//==================================================
	public class PlayPopEnemyAction : SpineBaseAction {
		private SpineBaseSprite myselfSprite;
		public PlayPopEnemyAction() {
		}
		
		public override void Start( GameObject gameObj, IDictionary info ) {
			this.myselfSprite = GetMyselfSprite(info);
			SkeletonRenderer sr = myselfSprite.skeletonRenderer;
			float delay = GetDelaySeconds(info, 0.0f);
			// The fade-in lasts 0.2 seconds unless the info supplies another duration.
			float seconds = GetActionSeconds(info, 0.2f);
			if (sr != null ) {
				// Mirrors the death fade in reverse, with alpha going from 0 to 1.
				iTween.ValueTo( gameObj, iTween.Hash(
					"from", 0.0f,
					"to", 1.0f,
					"time", seconds,
					"onupdate", "OnUpdteValueFloatiTween",
					"onupdatetarget", gameObj, 
						"oncomplete", "OnCompleteiTween",
						"oncompletetarget", gameObj
				));
			}
		}
		
		public override void OnUpdteValueFloatiTween( float val ) {
			SkeletonRenderer sr = myselfSprite.skeletonRenderer;
			if (sr != null) {
				sr.skeleton.A = val;
			}
		}
		
		public override void OnCompleteiTween() {
			EndAction();
		}
	}
	

	// ダメージモーション再生
	public class DamageMotionAction : SpineBaseAction {
		string					motionName;
		SpineBaseSprite		myselfSprite;
		
		//==================================================
		// Constructor
		//==================================================
		public DamageMotionAction( string _motionName ) {
			motionName = _motionName;
		}
		
		
		//==================================================
		// 開始＆更新
		//==================================================
		public override void Start( GameObject gameObj, IDictionary info ) {
			myselfSprite = GetMyselfSprite( info );
			if( myselfSprite != null ) {
				// The name is used as given, without the custom prefix.
				myselfSprite.PlayAnimation( motionName, false );
			} else {
				EndAction();
			}
		}
		
		public override void Execute() {
			if( !myselfSprite.IsPlayingAnimation() ) {
				EndAction();
			}
		}
	}


	// deltaTime分遅らせるアクション
	public class DelayAction : SpineBaseAction {
		private float defaultDelay;
		public DelayAction(float delay) {
			defaultDelay = delay;
		}
		
		public override void Start( GameObject gameObj, IDictionary info ) {
			// A non-positive delay ends the action at once instead of starting a tween.
			float seconds = GetDelaySeconds(info, defaultDelay);
			if ( seconds > 0.0f ) {
				iTween.ValueTo( gameObj, iTween.Hash(
						"from", 0.0f,
						"to", 1.0f,
						"time", seconds,
						"onupdate", "OnUpdteValueFloatiTween",
						"onupdatetarget", gameObj, 
							"oncomplete", "OnCompleteiTween",
							"oncompletetarget", gameObj
					));
			} else {
				EndAction();
			}
		}
		
		/// <summary>
		/// The tween serves only as a timer, so its value is ignored.
		/// </summary>
		public override void OnUpdteValueFloatiTween( float val ) {
			
		}
		
		public override void OnCompleteiTween() {
			EndAction();
		}
	}
	
	// deltaTime分遅らせてダメージ処理をするアクション
	public class DelayDamageAction : SpineBaseAction {
		/// <summary>
		/// Stays -1 when no damage data or enemy sprite was found, so nothing is displayed.
		/// </summary>
		private int damage = -1;
		private SpineEnemySprite		enemySprite;
		public DelayDamageAction() {
		}
		
		public override void Start( GameObject gameObj, IDictionary info ) {
			Dictionary<int,int> damageDic = GetDamageAll(info);
			enemySprite = GetMyselfSprite( info ) as SpineEnemySprite;
			if (damageDic != null && enemySprite != null) {
				// Damage is read by the enemy's position number at Start, before the delay begins.
				damage = damageDic[enemySprite.enemyData.PositionNumber];
			}
			
			float seconds = GetDelayDamageSeconds(info, 0.0f);
			if ( seconds > 0.0f ) {
				iTween.ValueTo( gameObj, iTween.Hash(
						"from", 0.0f,
						"to", 1.0f,
						"time", seconds,
						"onupdate", "OnUpdteValueFloatiTween",
						"onupdatetarget", gameObj, 
							"oncomplete", "OnCompleteiTween",
							"oncompletetarget", gameObj
					));
			} else {
				// With no delay, completion runs synchronously inside Start.
				OnCompleteiTween();
			}
		}
		
		public override void OnUpdteValueFloatiTween( float val ) {
			
		}
		
		public override void OnCompleteiTween() {
			// Only positive amounts are shown on the enemy's attached UI.
			if ( damage > 0 && enemySprite != null ) {
				enemySprite.GetAttachUI().PlayDamage(damage);
			}
			
			EndAction();
		}
	}
}
