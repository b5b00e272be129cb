/*
 * Drives one enemy sprite against the player sprites with a small state machine stepped by
 * Execute. In emulator mode the enemy waits a random 5 to 15 seconds in Think, then attacks one
 * random player or all players depending on its model scale type, waits in WaitAction for the
 * animation to end and thinks again. Otherwise NextThink parks it in WaitOrder, and attacks come
 * only from server "attackEnemy" messages received through the socket observer, which carry the
 * target and damage. Both paths end in WaitAction, which returns the enemy to idling and calls
 * NextThink.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using MiniJSON;
using Torteza.SocketIO;
using Belredor.UnitySpine;
using Belredor.Socket;

namespace Belredor
{
    namespace Battle
    {
        public class EnemyBattleAi : BaseBattleAi, IReceiveMessageObserver
        {
            /// <summary>
            /// Think counts down to a local attack, WaitAction waits for the attack animation to
            /// end, and WaitOrder waits for a server message.
            /// </summary>
            private enum State : int
            {
                Think = 0,
                WaitAction,
                WaitOrder,
            }

            private const float WAIT_ATTACK_TIME = 2f;

            /// <summary>
            /// Values of the server message's targetType field.
            /// </summary>
            private const int TARGET_TYPE_SINGLE = 0;
            private const int TARGET_TYPE_ALL = 1;

            private SpineEnemySprite myselfSprite;

            /// <summary>
            /// 攻撃対象情報テーブル.
            /// </summary>
            protected Dictionary<int, SpineBattlePlayerSprite> targetSpriteTable;


            bool isPlaying;			//再生中

            private State state;

            private float deltaThinkTime;
            private float executeTime;

            /// <summary>
            /// ターゲットのindexリスト
            /// </summary>
            private List<int> targetIndexList = new List<int>();

            /// <summary>
            /// Bounds of the random delay chosen by NextThink, in seconds.
            /// </summary>
            private float baseStartThinkTime = 5.0f;
            private float baseEndThinkTime = 15.0f;

            /// <summary>
            /// Extra count passed to the attack calls: 4 for locally chosen attacks and 0 for
            /// server-ordered ones.
            /// </summary>
            private int addAttackCount = 1;

            public override void Start( Belredor.UnitySpine.SpineBaseSprite _myselfSprite, System.Collections.IDictionary _targetSpriteTable )
            {
                // The casts give null for sprites or tables of other types.
                myselfSprite = _myselfSprite as SpineEnemySprite;
                targetSpriteTable = _targetSpriteTable as Dictionary<int, SpineBattlePlayerSprite>;

                for( int i = 0; i < targetSpriteTable.Count; i++ ) {
                    targetIndexList.Add( i );
                }

                isPlaying = true;
                // Picks the first state and delay before registering for server messages.
                NextThink();

                BattleSocketManager.socketBattle.addObserver( this );
            }

            public override void Execute()
            {
                // Does nothing unless the AI is both enabled and playing.
                if( isEnabled == true && isPlaying == true ) {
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
                // Unlike Resume, Restart also picks a new state and a new delay.
                isPlaying = true;
                NextThink();
            }

            public override void SetEnabled( bool _enabled )
            {
                isEnabled = _enabled;
            }


            void UpdateState()
            {
                switch( state ) {
                    case State.Think:
                        // A dead enemy pauses itself and stays paused until Resume or Restart.
                        if( myselfSprite.IsDead() == true ) {
                            Pause();
                            break;
                        }
                        deltaThinkTime += Time.deltaTime;
                        // executeTime comes from NextThink, e.g. 7.3 s, so the attack fires on the
                        // first frame after 7.3 s of accumulated deltaTime.
                        if( deltaThinkTime >= executeTime ) {
                            ExecuteAction();
                        }
                        break;
                    case State.WaitAction:
                        if( myselfSprite.IsEndAction() == true ) {
                            // After an attack ends, the enemy goes back to idling before the next
                            // wait starts.
                            myselfSprite.PlayIdling( true );
                            NextThink();
                        }
                        break;
                    case State.WaitOrder:
                        // Left only when AttackEnemy sets WaitAction.
                        break;
                }
            }

            void NextThink()
            {
                // Local thinking happens only in emulator mode.
                if( BattleManager.GetInstance().IsEmulatorMode == true ) {
                    state = State.Think;
                }
                else {
                    state = State.WaitOrder;
                }

                deltaThinkTime = 0f;
                // Chosen in both modes, but only counted down in Think.
                executeTime = UnityEngine.Random.Range( baseStartThinkTime, baseEndThinkTime );
            }

            void ExecuteAction()
            {
                int modelScaleType = myselfSprite.enemyData.ModelScaleType;
                // Model scale type 1 attacks a single player; every other value attacks all
                // players.
                switch( modelScaleType ) {
                    case 1:
                        // 単体に攻撃.
                        AttackRandomSinglePlayer();
                        break;

                    default:
                        // 全員に攻撃.
                        AttackAllPlayers();
                        break;
                }
            }


            void AttackRandomSinglePlayer()
            {
                // With no targets left the enemy just waits again.
                if( targetIndexList.Count == 0 ) {
                    NextThink();
                    return;
                }
                // The int overload of Random.Range excludes its upper bound, so this picks an
                // existing entry: with list {0, 2}, Range(0, 2) gives 0 or 1, giving target 0 or
                // 2.
                int targetIndex = targetIndexList[UnityEngine.Random.Range( 0, targetIndexList.Count )];
                SpineBattlePlayerSprite playerSprite = targetSpriteTable[targetIndex];
                myselfSprite.SetTargetPlayer( playerSprite );

                if( playerSprite.CanReceivedAttack() == true ) {
                    addAttackCount = 4;
                    // Local attacks send 0 damage.
                    myselfSprite.PlayNormalAttack( 0, addAttackCount, false,0.42f);
                    executeTime = 0.5f;
                    state = State.WaitAction;
                }
                else {
                    BattleManager manager = BattleManager.GetInstance();
                    if( manager == null ) {
                        // Returns still in Think with the timer already past executeTime, so the
                        // attack is tried again on the next update.
                        return;
                    }

                    BattleManager.State secondState = manager.GetState();
                    switch( secondState ) {
                        // During a burst skill the player is only briefly unattackable, so it
                        // stays in the target list.
                        case BattleManager.State.WaitBurstSkill:
                        case BattleManager.State.PlayingBurstSkill:
                            NextThink();
                            break;
                        default:
                            // 戦闘不能なのでターゲットリストから削除.
                            targetIndexList.Remove( targetIndex );
                            NextThink();
                            break;
                    }
                }
            }

            void AttackAllPlayers()
            {
                // Attacks all players only when at least one can be hit; otherwise waits again.
                if( CanAttackAllPlayers() == true ) {
                    myselfSprite.SetTargetPlayerAll();

                    addAttackCount = 4;
                    // A null damage table is passed for local attacks.
                    myselfSprite.PlayAllAttack( null, 0.42f );
                    executeTime = 0.5f;
                    state = State.WaitAction;
                }
                else {
                    NextThink();
                }
            }

            bool CanAttackAllPlayers()
            {
                int attackCount = 0;
                // Checks positions 0 to Count-1 of the target table.
                for( int i = 0; i < targetSpriteTable.Count; i++ ) {
                    if( targetSpriteTable[i].CanReceivedAttack() == true ) {
                        attackCount += 1;
                    }
                }

                if( attackCount > 0 ) {
                    return true;
                }
                return false;
            }


            SpinePlayerSprite GetTargetPlayer( int playerPos )
            {
                // Searches the sprite's own target table instead of targetSpriteTable; returns
                // null when no player has that position.
                Dictionary<int, SpinePlayerSprite> playerSpriteTable = myselfSprite.GetTargetPlayers();
                foreach( KeyValuePair<int, SpinePlayerSprite> pair in playerSpriteTable ) {
                    if( pair.Key == playerPos ) {
                        return pair.Value;
                    }
                }

                return null;
            }

            #region サーバー受信処理.

            public void OnConnect()
            {
            }

            public void OnDisconnect()
            {
            }

            /// <summary>
            /// Messages without a type field, and every type other than "attackEnemy", are ignored.
            /// </summary>
            public void OnRecieve( string jsonValue )
            {
                IDictionary rootDic = MiniJSON.Json.Deserialize( jsonValue ) as IDictionary;

                if( rootDic.Contains( "type" ) == false ) {
                    return;
                }

                string type = rootDic["type"].ToString();
                if( type.Equals( "attackEnemy" ) == true ) {
                    AttackEnemy( rootDic );
                }
            }

            void AttackEnemy( IDictionary dic )
            {
                // Every enemy AI receives the same broadcast, so each compares enemyPos with its
                // own position, which defaults to 0 when the field is missing.
                int enemyPos = Torteza.JsonAccessor.TryGetValueJ( dic, "enemyPos", 0 );
                if( myselfSprite.enemyData.PositionNumber != enemyPos ) {
                    // 自分の番じゃないとき抜けます.
                    return;
                }

                // A missing targetType counts as a single-target attack.
                int targetType = Torteza.JsonAccessor.TryGetValueJ( dic, "targetType", 0 );
                switch( targetType ) {
                    case TARGET_TYPE_SINGLE: {
                            // 1人攻撃.
                            int targetPos = Torteza.JsonAccessor.TryGetValueJ( dic, "targetPos", 0 );
                            int damage = Torteza.JsonAccessor.TryGetValueJ( dic, "damage", 0 );

                            SpineBattlePlayerSprite playerSprite = targetSpriteTable[targetPos];
                            myselfSprite.SetTargetPlayer( playerSprite );

                            // When the target cannot be hit, nothing is played and the state stays
                            // unchanged.
                            if( playerSprite.CanReceivedAttack() == true ) {
                                addAttackCount = 0;
                                myselfSprite.PlayNormalAttack( damage, addAttackCount, false, 0.42f );
                                executeTime = 0.5f;
                                state = State.WaitAction;
                            }
                        }
                        break;
                    case TARGET_TYPE_ALL: {
                            // 全員攻撃.

                            myselfSprite.SetTargetPlayerAll();

                            // Built from the message's damageList object, keyed by player position
                            // as a string, e.g. {"0":{"damage":120},"3":{}} gives {0: 120} when a
                            // sprite exists at position 0. Positions without a sprite or without a
                            // damage field are left out.
                            Dictionary<int, int> damageList = new Dictionary<int, int>();
                            IDictionary damageListDic = dic["damageList"] as IDictionary;

                            foreach( string playerPosKey in damageListDic.Keys ) {
                                IDictionary targetDic = damageListDic[playerPosKey] as IDictionary;

                                SpinePlayerSprite playerSprite = GetTargetPlayer( int.Parse( playerPosKey ) );
                                if( playerSprite == null ) {
                                    continue;
                                }
                                if( targetDic.Contains( "damage" ) == true ) {
                                    int damage = Torteza.JsonAccessor.TryGetValueJ( targetDic, "damage", -1 );
                                    damageList.Add( int.Parse( playerPosKey ), damage );
                                }
                            }

                            // Plays the all-target attack with the server damages and waits for it
                            // to end, even when damageList is empty.
                            addAttackCount = 0;
                            myselfSprite.PlayAllAttack( damageList, 0.42f );
                            executeTime = 0.5f;
                            state = State.WaitAction;
                        }
                        break;
                }
            }

            public void OnError( string jsonValue )
            {
            }

            #endregion


            /// <summary>
            /// Two AIs are equal when both have enemy data and that data is equal; a missing sprite
            /// or enemy data on either side gives false.
            /// </summary>
            public override bool Equals( object o )
            {
                if( !(o is EnemyBattleAi) ) {
                    return false;
                }
                EnemyBattleAi tempEnemyBattleAi = (EnemyBattleAi)o;

                if( myselfSprite == null || myselfSprite.enemyData == null ) {
                    return false;
                }
                if( tempEnemyBattleAi.myselfSprite == null || tempEnemyBattleAi.myselfSprite.enemyData == null ) {
                    return false;
                }
                return myselfSprite.enemyData.Equals( tempEnemyBattleAi.myselfSprite.enemyData );
            }
        }
    }
}
