/*
 * Drives one player sprite against the enemy sprites. In emulator mode UpdateState runs a local
 * loop: wait a random 4 to 7 seconds, start a special when the sprite is waiting for one, or else
 * hit a random attackable enemy while idle, then wait for the action to end and think again.
 * Outside emulator mode UpdateState returns at once, and attacks come only from server "attackNpc"
 * messages, which also write the target's HP and play its death motion. Execute steps the loop
 * once per update when the AI is enabled, playing and has a sprite.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System;
using MiniJSON;
using Belredor.UnitySpine;
using Torteza.SocketIO;
using Belredor.Socket;

namespace Belredor
{
    namespace Battle
    {
        public class PlayerBattleAi : BaseBattleAi, IReceiveMessageObserver
        {
            /// <summary>
            /// Only Think, NormalAttack and WaitAction are handled by UpdateState.
            /// </summary>
            private enum State : int
            {
                Think = 0,
                SelectTarget,
                NormalAttack,
                Skill,
                WaitAction,
            }

            private const float WAIT_ATTACK_TIME = 2f;

            /// <summary>
            /// Null when Start received a sprite of another type; Execute then does nothing.
            /// </summary>
            private SpineBattlePlayerSprite myselfSprite;

            /// <summary>
            /// 攻撃対象情報テーブル.
            /// </summary>
            private Dictionary<int, SpineEnemySprite> targetSpriteTable;


            bool isPlaying;			//再生中

            private State state;

            private float deltaThinkTime;
            private float executeTime;

            /// <summary>
            /// Bounds of the random think delay, in seconds.
            /// </summary>
            private float baseStartThinkTime = 4.0f;
            private float baseEndThinkTime = 7.0f;

            private int addAttackCount = 1;

            public override void Start( Belredor.UnitySpine.SpineBaseSprite _myselfSprite, System.Collections.IDictionary _targetSpriteTable )
            {
                myselfSprite = _myselfSprite as SpineBattlePlayerSprite;
                targetSpriteTable = _targetSpriteTable as Dictionary<int, SpineEnemySprite>;

                isPlaying = true;
                NextThink();

                // Registers after the first state is set, so server messages can arrive from then
                // on.
                BattleSocketManager.socketBattle.addObserver( this );
            }

            public override void Execute()
            {
                if( isEnabled == true && isPlaying == true && myselfSprite != null ) {
                    UpdateState();
                }
            }

            public override void Resume()
            {
                isPlaying = true;
            }

            public override void Pause()
            {
                isPlaying = false;
            }

            public override void Restart()
            {
                isPlaying = true;
                NextThink();
            }

            public override void SetEnabled( bool _enabled )
            {
                isEnabled = _enabled;
            }


            void UpdateState()
            {
                // Outside emulator mode the local loop never runs, and only server messages move
                // the sprite.
                if( BattleManager.GetInstance().IsEmulatorMode == false ) {
                    return;
                }

                switch( state ) {
                    case State.Think:
                        deltaThinkTime += Time.deltaTime;
                        if( deltaThinkTime >= executeTime ) {
                            ExecuteAction();
                        }
                        break;
                    // Both attack states wait for the sprite's action to end, then start a new
                    // wait.
                    case State.NormalAttack:
                    case State.WaitAction:
                        if( myselfSprite.IsEndAction() == true ) {
                            NextThink();
                        }
                        break;
                }
            }

            void NextThink()
            {
                // Always Think, unlike the enemy AI, because UpdateState already blocks this loop
                // outside emulator mode.
                state = State.Think;

                deltaThinkTime = 0f;
                executeTime = UnityEngine.Random.Range( baseStartThinkTime, baseEndThinkTime );
            }

            void ExecuteAction()
            {
                BattleManager manager = BattleManager.GetInstance();
                if( manager == null ) {
                    // Returning leaves the state at Think with the timer already expired, so it is
                    // tried again on the next update.
                    return;
                }

                // エミュレーション.
                if( myselfSprite.state == SpinePlayerSprite.State.WaitInputSpecial ) {
                    // 蜜月.
                    if( myselfSprite.CanUsedSpecial() == true ) {
                        // Starts the special for this member; the state stays Think with an
                        // expired timer, so this branch runs again on each later update until the
                        // sprite leaves WaitInputSpecial.
                        manager.StartSetupSpecial( myselfSprite.GetPlayerData().battleStatus.MemberIndex );
                    }
                }
                else {
                    if( myselfSprite.state == SpinePlayerSprite.State.Idle ) {
                        // 待機中の場合.

                        int randomIndex = UnityEngine.Random.Range( 0, targetSpriteTable.Count );
                        int index = 0;
                        SpineEnemySprite enemySprite = null;
                        foreach( KeyValuePair<int, SpineEnemySprite> pair in targetSpriteTable ) {
                            if( index == randomIndex ) {
                                enemySprite = pair.Value; 
                                break;
                            }
                            index += 1;
                        }

                        myselfSprite.TargetEnemy = enemySprite;
                        // An unattackable enemy is simply skipped until the next think; unlike the
                        // enemy AI, no candidate list is kept.
                        if( myselfSprite.TargetEnemy.CanReceivedAttack() == true ) {
                            addAttackCount = 4;
                            // Local attacks send 0 damage with an extra count of 4.
                            myselfSprite.PlayNormalAttack( 0, addAttackCount, false, 0.0f );
                            executeTime = 0.5f;
                            state = State.NormalAttack;
                        } else {
                            //戦闘不能ならもう1回考える.
                            NextThink();
                        }
                    } else {
                        // A sprite that is neither idle nor waiting for a special waits another
                        // random delay.
                        NextThink();
                    }
                }
            }


            /// <summary>
            /// Resets the timers and switches to WaitAction, so UpdateState waits for the current
            /// action to end before thinking again.
            /// </summary>
            void WaitAction()
            {
                executeTime = 0.0f;
                deltaThinkTime = 0.0f;
                state = State.WaitAction;
            }


            #region サーバー受信処理.

            public void OnConnect()
            {
            }

            public void OnDisconnect()
            {
            }

            public void OnRecieve( string jsonValue )
            {
                IDictionary rootDic = MiniJSON.Json.Deserialize( jsonValue ) as IDictionary;

                // Messages without a type field, and every type other than "attackNpc", are
                // ignored.
                if( rootDic.Contains( "type" ) == false ) {
                    return;
                }

                string type = rootDic["type"].ToString();
                if( type.Equals( "attackNpc" ) == true ) {
                    AttackNpc( rootDic );
                }
            }

            void AttackNpc( IDictionary dic )
            {
                // Each player AI sees the same message and acts only when npcPos, 0 by default,
                // matches its own position.
                int npcPos = Torteza.JsonAccessor.TryGetValueJ( dic, "npcPos", 0 );
                if( myselfSprite.GetPlayerData().PositionNumber != npcPos ) {
                    // 自分の番じゃないとき抜けます.
                    return;
                }

                int targetPos = Torteza.JsonAccessor.TryGetValueJ( dic, "targetPos", 0 );
                SpineEnemySprite enemySprite = null;
                // An unknown target position ignores the message.
                if( targetSpriteTable.ContainsKey( targetPos ) == true ) {
                    enemySprite = targetSpriteTable[targetPos];
                }
                if( enemySprite == null ) {
                    return;
                }

                int damage = Torteza.JsonAccessor.TryGetValueJ( dic, "damage", 0 );

                myselfSprite.TargetEnemy = enemySprite;
                // The animation plays only if the enemy can be hit, but the HP below is written
                // either way.
                if( myselfSprite.TargetEnemy.CanReceivedAttack() == true ) {
                    addAttackCount = 0;
                    myselfSprite.PlayNormalAttack( damage, addAttackCount, false, 0.0f );
                    executeTime = 0.5f;
                    state = State.NormalAttack;
                }

                // The missing-hp default is the current HP, so a message without hp leaves it
                // unchanged; 0 or less plays the death motion with the same damage.
                int targetHp = Torteza.JsonAccessor.TryGetValueJ( dic, "hp", myselfSprite.TargetEnemy.enemyData.CurrentHp );
                myselfSprite.TargetEnemy.enemyData.CurrentHp = targetHp;
                if( targetHp <= 0 ) {
                    myselfSprite.TargetEnemy.PlayDeadMotion( damage );
                }
            }

            public void OnError( string jsonValue )
            {
            }

            #endregion


            /// <summary>
            /// Equality is by the player's UserId; a missing sprite, player data or UserId on
            /// either side gives false.
            /// </summary>
            public override bool Equals( object o )
            {
                if( !(o is PlayerBattleAi) ) {
                    return false;
                }
                PlayerBattleAi tempPlayerBattleAi = (PlayerBattleAi)o;

                if( myselfSprite == null || myselfSprite.GetPlayerData() == null || myselfSprite.GetPlayerData().UserId == null ) {
                    return false;
                }
                if( tempPlayerBattleAi.myselfSprite == null || tempPlayerBattleAi.myselfSprite.GetPlayerData() == null || tempPlayerBattleAi.myselfSprite.GetPlayerData().UserId == null ) {
                    return false;
                }
                return myselfSprite.GetPlayerData().UserId.Equals( tempPlayerBattleAi.myselfSprite.GetPlayerData().UserId );
            }
        }
    }
}
