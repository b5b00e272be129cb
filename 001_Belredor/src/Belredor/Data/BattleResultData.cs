/*
 * Holds what a finished battle reports: quest name, money and ability-point bonuses, clear and
 * drop rewards, and the pairwise synchro values between party members. Parse fills these from a
 * server dictionary, and LoadDummy fabricates them. Both fill memberUserTable first and then
 * synchroResultList, whose entries point at those member objects, and both sort that list by
 * value, highest first. The query methods read the player's own id from OmGlobalValues, so that
 * data must be set before they run, either by ReloadMyselfData's polled request or by
 * ReloadMyselfDataForSocket. Propose and friend targets are computed once and cached in
 * myselfProposeResult and myselfFrendResult.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

using MiniJSON;

using Belredor.Avatar;
using Web;
using Torteza.Net;
using Torteza;

namespace Belredor.Data
{
    /// <summary>
    /// 戦闘結果各種データ
    /// </summary>
	public class BattleResultData
	{
        /// <summary>
        /// Quest type codes. LoadDummy picks the honeymoon quest name for 3 and the multi name for
        /// any other value, and only 2 builds dummy members and synchro pairs.
        /// </summary>
        public const int QUEST_TYPE_SOLO = 1;
        public const int QUEST_TYPE_MUITI = 2;
        public const int QUEST_TYPE_HONEYMOON = 3;
        public const int QUEST_TYPE_TUTORIAL = 4;
        public const int QUEST_ITEM_TYPE_MAX = 6;

        //--- Combat Info ---

        public string			BattleGroupId = string.Empty;
        public string QuestName = string.Empty;

        //--- Clear Data ---
        public PlayerData myselfData;
        /// <summary>
        /// Pending request for the player's own data. ReloadMyselfData sets it,
        /// ProcessRequestMyself polls it, and it is cleared back to null once that request
        /// finishes.
        /// </summary>
        private ApiConnect _myselfInfoConnect;

        /// <summary>
        /// Backing store for IsDummy, kept only in its encrypted string form through
        /// AvoEx.AesEncryptor.
        /// </summary>
        private string _aesIsDummy;

        //--- Money Data ---
        public int			Money;
        /// <summary>
        /// Set from err_max_number_item in Parse and set to false by LoadDummy.
        /// </summary>
        public bool			IsOverItem;

        //--- Ability Point Data ---
        public int			AbilityPointTotal;
        public int			BoostBonusAbilityPoint;
        public int			RepaymentBonusAbilityPoint;


        //--- Item Data ---
        public List<ItemInfo> ClearItemList = new List<ItemInfo>();	// クリア報酬リスト
        /// <summary>
        /// Parse fills this from the rewards dictionary, while ClearItemList comes from
        /// clear_rewards.
        /// </summary>
        public List<ItemInfo> DropItemList = new List<ItemInfo>();	// ドロップアイテムリスト

        //--- Synchro Ranking Data ---
        private Dictionary<string, MemberUserInfo> memberUserTable = new Dictionary<string, MemberUserInfo>();
        /// <summary>
        /// Sorted by value, highest first, once filled. Each entry's left and right members are the
        /// same objects held in memberUserTable, which is keyed by the user id string.
        /// </summary>
        private List<SynchroResult> synchroResultList = new List<SynchroResult>();
        /// <summary>
        /// Cached propose pair. Once it is non-null, GetMyselfProposeTargetResult returns it
        /// without searching, and every later assignment in this class keeps it.
        /// </summary>
        private SynchroResult myselfProposeResult;
        /// <summary>
        /// Cached friend pair, filled by GetMyselfFrendTargetResult and checked first by
        /// HasFrendInfo.
        /// </summary>
        private SynchroResult myselfFrendResult;

        //--- Debug Data ---
        public BattleResultData()
		{
			// Writing through the property stores an encrypted value, so the backing string is
			// filled before any IsDummy read.
			IsDummy = false;
		}

        /// <summary>
        /// Each read decrypts the backing string and each write encrypts it again. LoadDummy sets
        /// it to true.
        /// </summary>
        public bool IsDummy
        {
            get { return AvoEx.AesEncryptor.DecryptBool(_aesIsDummy); }
            set { _aesIsDummy = AvoEx.AesEncryptor.Encrypt(value); }
        }
        /// <summary>
        /// Read from friend_bonus_ability_point by Parse with 0 as the fallback, and returned by
        /// getFriendBonus.
        /// </summary>
        private int friend_bonus = 0;
        /// <summary>
        /// JSON デシリアライズ
        /// </summary>
		public void Parse( IDictionary dic )
		{
			// A null dictionary leaves every field as it was.
			if ( dic == null ) { return; }

            // The localized multi-quest name, used as the fallback when the response has no name.
            string name = Localize.GetWord("dummy_quest_multi");

            BattleGroupId = JsonAccessor.TryGetValueJ( dic, "battle_group_id", string.Empty );
            QuestName     = JsonAccessor.TryGetValueJ( dic, "name",            name );

            AbilityPointTotal         = JsonAccessor.TryGetValueJ( dic, "marriage_bonus_ability_point", 0 );    // 夫婦特権ボーナス
            RepaymentBonusAbilityPoint   = JsonAccessor.TryGetValueJ( dic, "kitsuneko_bonus_ability_point",  0 );    // きつねこボーナス
            BoostBonusAbilityPoint    = JsonAccessor.TryGetValueJ( dic, "propose_bonus_ability_point", 0 );    // 告白ボーナス

			Money            = JsonAccessor.TryGetValueJ( dic, "game_money",                     0 );
            friend_bonus = JsonAccessor.TryGetValueJ(dic, "friend_bonus_ability_point", 0);

            // A positive marriage bonus replaces the money value. With game_money 500 and
            // marriage_bonus_ability_point 30, Money ends at 30; with a bonus of 0 it stays 500.
            if ( AbilityPointTotal > 0 ) {
                Money = AbilityPointTotal;
			}

            IsOverItem	= JsonAccessor.TryGetValueJ( dic, "err_max_number_item", false );

			// Reward entries are appended, not replaced, so a second Parse on the same object adds
			// to the lists from the first. Entries that aren't dictionaries are skipped.
			IDictionary rewardListDic = JsonAccessor.TryGetValueJ<IDictionary>( dic, "rewards", null );
			if ( rewardListDic != null ) {
				foreach ( string key in rewardListDic.Keys ) {	// 0 からあるとは限らない？
					IDictionary rewardDic = rewardListDic[ key ] as IDictionary;

                    if ( rewardDic != null ) {
						ItemInfo rewItem = new ItemInfo();
						rewItem.Parse( rewardDic );

						DropItemList.Add( rewItem );
					}
				}
			}

            // Same walk as for rewards, but these entries land in ClearItemList.
            IDictionary clearListDic = JsonAccessor.TryGetValueJ<IDictionary>( dic, "clear_rewards", null );
            if ( clearListDic != null ) {
                foreach ( string key in clearListDic.Keys ) {	// 0 からあるとは限らない？
                    IDictionary clearDic = clearListDic[ key ] as IDictionary;
                    if ( clearDic != null ) {
                        ItemInfo clearItem = new ItemInfo();
                        clearItem.Parse( clearDic );

                        ClearItemList.Add( clearItem );
                    }
                }
            }

            // Members must be loaded before synchro_list, because pairs are resolved against this
            // table. A user id that repeats, within one response or across two Parse calls, makes
            // Dictionary.Add throw ArgumentException.
            IDictionary userListDic = JsonAccessor.TryGetValueJ<IDictionary>( dic, "user_list", null );
            if( userListDic != null ) {
                foreach( string key in userListDic.Keys ) {
                    IDictionary userDic = userListDic[key] as IDictionary;
                    if( userDic != null ) {
                        MemberUserInfo memberInfo = new MemberUserInfo();
                        memberInfo.Parse( userDic );
                        memberUserTable.Add( memberInfo.userId, memberInfo );
                    }
                }
            }


            // Each pair names its users as integers, which are turned back into strings to match
            // the table keys. For example, user_id_a 12 becomes "12", and a missing id gives "0".
            IDictionary synchroListDic = JsonAccessor.TryGetValueJ<IDictionary>( dic, "synchro_list", null );
            if( synchroListDic != null ) {
                foreach( string key in synchroListDic.Keys ) {
                    IDictionary synchroDic = synchroListDic[key] as IDictionary;

                    if( synchroDic != null ) {
                        

                        string leftUserId;
                        string rightUserId;
                        MemberUserInfo leftMemberInfo, rightMemberInfo;

                        {
                            int tempInt = JsonAccessor.TryGetValueJ(synchroDic, "user_id_a", 0);
                            leftUserId = tempInt.ToString();
                        }

                        {
                            int tempInt = JsonAccessor.TryGetValueJ(synchroDic, "user_id_b", 0);
                            rightUserId = tempInt.ToString();
                        }

                        leftMemberInfo = FindMemberUserInfo( leftUserId );
                        rightMemberInfo = FindMemberUserInfo( rightUserId );

                        // A pair is kept only when both users were found in user_list; otherwise
                        // it is dropped without notice.
                        if( leftMemberInfo != null && rightMemberInfo != null ) {
                            SynchroResult synchroResult = new SynchroResult();
                            {
                                synchroResult.leftUserInfo = leftMemberInfo;
                                synchroResult.rightUserInfo = rightMemberInfo;
                                synchroResult.value = JsonAccessor.TryGetValueJ(synchroDic, "value", 0);
                            }
                            synchroResultList.Add(synchroResult);
                        }
                    }
                }

                // Comparing y against x sorts highest first. With x=300 and y=150 the result is
                // -150, so 300 stays ahead; equal values compare as 0.
                synchroResultList.Sort(delegate(SynchroResult x, SynchroResult y) {
                    return y.value - x.value;
                });
            }
        }

        /// <summary>
        /// Rebuilds the player's own data at once from a dictionary that has already been received,
        /// and publishes it globally so the propose and friend lookups see it immediately.
        /// </summary>
        public void ReloadMyselfDataForSocket(IDictionary dic) {
            myselfData = new PlayerData();
            myselfData.Parse(dic);
            OmGlobalValues.GetInstance().SetMyselfPlayerData(myselfData);
        }

        /// <summary>
        /// Starts a request for the logged-in user's avatar info and registers ProcessRequestMyself
        /// with Main to collect the answer. IsDoneMyselfData reports true as soon as myselfData is
        /// non-null, which an earlier load also satisfies.
        /// </summary>
        public void ReloadMyselfData() {
            _myselfInfoConnect = new ApiConnect();
            _myselfInfoConnect.Init(ApiUrl.API_ID.AVATAR_USER_INFO);
            _myselfInfoConnect.AddPostParam("user_id", Account.Controller.LoginID);
            _myselfInfoConnect.Start(false);

            Main.RegistProceses(ProcessRequestMyself);
        }
        public bool IsDoneMyselfData() {
            if (myselfData != null)
                return true;
            return false;
        }

        /// <summary>
        /// Returns false while the request is still running. Once it is done, a successful response
        /// is parsed and published, a failed one leaves myselfData as it was, and in both cases the
        /// connection is dropped and true is returned.
        /// </summary>
        private bool ProcessRequestMyself()
        {
            if ( _myselfInfoConnect.IsDone ) {
                //--- プレイヤーデータ読み込み完了 ---
                if ( _myselfInfoConnect.State == ApiConnect.STATE_SUCCESS ) {
                    IDictionary _dictionary = Json.Deserialize(_myselfInfoConnect.ResponseJson) as IDictionary;
                
                

                    myselfData = new PlayerData();
                    myselfData.Parse(_dictionary);

                    // マイセルフを保持
                    OmGlobalValues.GetInstance().SetMyselfPlayerData(myselfData);
                }
            }
            else
            {
                return false;
            }
            _myselfInfoConnect = null;
            return true;
        }

        /// <summary>
        /// Fills the result with random test data instead of a server response and marks it with
        /// IsDummy. Unity's integer Random.Range excludes its upper bound, so Money falls in
        /// 1000..99998 and each item list gets 1 to 6 entries.
        /// </summary>
        public void LoadDummy( int questType, bool hasDebugFindTarget ) {
            IsDummy = true;

            switch( questType ) {
                case QUEST_TYPE_HONEYMOON: QuestName = Localize.GetWord("dummy_quest_honeymoon"); break;
                default: QuestName = Localize.GetWord("dummy_quest_multi"); break;
            }

            Money = Random.Range( 1000, 99999 );

            int randCount = Random.Range( 1, 7 );
            for ( int i = 0; i < randCount; i++ ) {
                ItemInfo item = new ItemInfo();

                // The first two clear rewards get fixed type, id and category values. The rest,
                // and every drop item, get a random type from 3 to 12, and every item gets a count
                // from 1 to 99.
                if ( i == 0 ) {		// なんか入れとこ
                    item.ItemType = 1;
                    item.ItemId = 1;
                    item.ManageId = "j00051";
                    item.AvatarCategory = 1;
                    item.Rarity = 3;
                }
                else if ( i == 1 ) {
                    item.ItemType = 2;
                    item.ItemId = 1;
                    item.ManageId = "f00001";
                    item.AvatarCategory = 6;
                }
                else {
                    item.ItemType = Random.Range( 3, 13 );
                    item.ItemId = 1;
                }
                   
                item.Count = Random.Range( 1, 100 );
                ClearItemList.Add( item );
            }

            randCount = Random.Range( 1, 7 );
            for ( int i = 0; i < randCount; i++ ) {
                ItemInfo item = new ItemInfo();

                item.ItemType = Random.Range( 3, 13 );
                item.ItemId = 1;
                item.Count = Random.Range( 1, 100 );

                DropItemList.Add( item );
            }

            
            IsOverItem = false;

            // Only the multi type builds members and synchro pairs. It reads the player from
            // OmGlobalValues, so that data must already exist, and the local myselfData declared
            // here hides the field of the same name.
            if( questType == QUEST_TYPE_MUITI ) {

                // ユーザー リスト
                PlayerData myselfData = OmGlobalValues.GetInstance().GetMyselfPlayerData();
                MemberUserInfo memberInfo = new MemberUserInfo();
                {
                    memberInfo.userName = "Player1";
                    memberInfo.userId = myselfData.UserId;
                    memberInfo.gender = PlayerData.PlayerSex.Woman;
                    memberInfo.generationCount = Random.Range( 1, 50 );
                    memberInfo.position = 0;

                    // The first member carries the player's real id and the others use the fixed
                    // ids 2, 3 and 4, so a player id equal to one of those makes a later Add
                    // throw. Every dummy member is Woman, so no dummy pair passes the
                    // opposite-gender propose check, although the friend check can pass.
                    memberUserTable.Add( memberInfo.userId, memberInfo );

                    memberInfo = new MemberUserInfo();
                    memberInfo.userName = "Player2";
                    memberInfo.userId = "2";
                    memberInfo.gender = PlayerData.PlayerSex.Woman;
                    memberInfo.generationCount = Random.Range( 1, 50 );
                    memberInfo.position = 1;

                    memberUserTable.Add( memberInfo.userId, memberInfo );

                    memberInfo = new MemberUserInfo();
                    memberInfo.userName = "Player3";
                    memberInfo.userId = "3";
                    memberInfo.gender = PlayerData.PlayerSex.Woman;
                    memberInfo.generationCount = Random.Range( 1, 50 );
                    memberInfo.position = 2;
                    
                    memberUserTable.Add( memberInfo.userId, memberInfo );

                    memberInfo = new MemberUserInfo();
                    memberInfo.userName = "Player4";
                    memberInfo.userId = "4";
                    memberInfo.gender = PlayerData.PlayerSex.Woman;
                    memberInfo.generationCount = Random.Range( 1, 50 );
                    memberInfo.position = 3;
                    
                    memberUserTable.Add( memberInfo.userId, memberInfo );
                }

                // 相性
                for ( int i = 0; i < 6; i++ ) {
                    string leftUserId;
                    string rightUserId;
                    int randomIntLeft, randomIntRight;
                    {
                        // randLeft is 2, 3 or 4, and its partner is the next id, except that 4
                        // pairs with the player's own id. The six random draws therefore produce
                        // pairs 2-3, 3-4 or 4-player, and duplicates are allowed.
                        int randLeft = Random.Range(2, 5);
                        randomIntLeft   = randLeft;
                        // The player id goes through int.Parse and back to a string, so it must be
                        // a plain integer in canonical form, both to parse and to find its table
                        // key again.
                        randomIntRight  = randLeft+1>=5?int.Parse(myselfData.UserId) : randLeft + 1;
                        leftUserId  = "" + randomIntLeft;
                        rightUserId  = "" + randomIntRight;
                    }

                    SynchroResult result = new SynchroResult();
                    {
                        result.leftUserInfo   = memberUserTable[leftUserId];
                        result.rightUserInfo  = memberUserTable[rightUserId];

                        
                        
                        // With the debug flag each value falls in 100..999. Without it, every pair
                        // sits at exactly 100, the lowest value the propose and friend checks
                        // accept.
                        if (hasDebugFindTarget) {
                                result.value = Mathf.FloorToInt(Random.Range(100, 1000));
                        } else {
                            result.value = Mathf.FloorToInt(100);
                        }
                    }
                    
                    synchroResultList.Add( result );

                    
                }

                // 相性度が高い順に並び替え
                synchroResultList.Sort( delegate( SynchroResult x, SynchroResult y ) {
                    return y.value - x.value;
                } );
            }
		}

        /// <summary>
        /// Returns true when a propose pair is already cached or can be found now.
        /// </summary>
        public bool HasProposeInfo() {
            if( myselfProposeResult != null ) return true;

            myselfProposeResult = GetMyselfProposeTargetResult();
            if( myselfProposeResult != null )
                return true;
            return false;
        }

        /// <summary>
        /// 自分の告白相手を取得
        /// </summary>
        /// <returns>自分の告白相手のユーザーアカウント</returns>
        public string GetMyselfProposeTargetUserId() {
            // The three target getters share one pattern: they take the cached or newly chosen
            // pair and return whichever side is not the player, or an empty string when there is
            // no pair.
            PlayerData myselfData = OmGlobalValues.GetInstance().GetMyselfPlayerData();
            myselfProposeResult = GetMyselfProposeTargetResult();

            if( myselfProposeResult != null ) {
                if ( myselfData.UserId.Equals( myselfProposeResult.leftUserInfo.userId ) ) {
                    return myselfProposeResult.rightUserInfo.userId;
                }
                else {
                    return myselfProposeResult.leftUserInfo.userId;
                }
            }
            return string.Empty;
        }


        /// <summary>
        /// Same lookup as GetMyselfProposeTargetUserId, but returns the partner's display name.
        /// </summary>
        public string GetMyselfProposeTargetUserName() {
            PlayerData myselfData = OmGlobalValues.GetInstance().GetMyselfPlayerData();
            myselfProposeResult = GetMyselfProposeTargetResult();

            if( myselfProposeResult != null ) {
                if ( myselfData.UserId.Equals( myselfProposeResult.leftUserInfo.userId ) ) {
                    return myselfProposeResult.rightUserInfo.userName;
                }
                else {
                    return myselfProposeResult.leftUserInfo.userName;
                }
            }
            return string.Empty;
        }

            /// <summary>
        /// 自分の告白相手を取得
        /// </summary>
        /// <returns>自分の告白相手のキャラクタアカウント</returns>
        public string GetMyselfProposeTargetCharacterId() {
            // Same lookup again, returning the partner's character id instead of the user id.
            PlayerData myselfData = OmGlobalValues.GetInstance().GetMyselfPlayerData();
            myselfProposeResult = GetMyselfProposeTargetResult();

            if( myselfProposeResult != null ) {
                if ( myselfData.UserId.Equals( myselfProposeResult.leftUserInfo.userId ) ) {
                    return myselfProposeResult.rightUserInfo.characterId;
                }
                else {
                    return myselfProposeResult.leftUserInfo.characterId;
                }
            }
            return string.Empty;
        }

        /// <summary>
        /// Returns null for an id that isn't in the table instead of throwing, which lets Parse
        /// drop pairs with unknown users.
        /// </summary>
        public MemberUserInfo FindMemberUserInfo( string userId ) {
            if( memberUserTable.ContainsKey( userId ) ) {
                return memberUserTable[userId];
            }
            return null;
        }

        /// <summary>
        /// 自分が告白出来る相性結果
        /// </summary>
        /// <returns></returns>
        public SynchroResult GetMyselfProposeTargetResult() {
            // A cached pair is returned without checking whether the list or the player has
            // changed since.
            if( myselfProposeResult != null ) {
                return myselfProposeResult;
            }
            SynchroResult maxResult = null;

            string targetUserId = string.Empty;
            // Because qualifying values are at least 100, starting at 0 lets the first qualifying
            // pair always win. Later pairs replace it only with a strictly higher value, so ties
            // keep the earlier entry.
            int maxValue = 0;
            
            PlayerData myselfData = OmGlobalValues.GetInstance().GetMyselfPlayerData();
            // Requires the player's data in OmGlobalValues; without it, this line throws
            // NullReferenceException.
            string myselfUserId = myselfData.UserId;

            if ( synchroResultList.Count > 0 ) {
                foreach ( SynchroResult result in synchroResultList ) {
                    string leftUserId = result.leftUserInfo.userId;
                    string rightUserId = result.rightUserInfo.userId;

                    if ( myselfUserId.Equals( leftUserId ) || myselfUserId.Equals( rightUserId ) ) {
                        string otherUserId;

                        if ( myselfUserId.Equals( leftUserId ) ) {
                            otherUserId = rightUserId;
                        } else {
                            otherUserId = leftUserId;
                        }

                        // 告白可能判定
                        if ( result.value >= 100 && result.leftUserInfo.gender != result.rightUserInfo.gender ) {
                            if ( maxValue < result.value ) {
                                maxValue = result.value;
                                targetUserId = otherUserId;
                                maxResult = result;
                            }
                        } else {
                            continue;
                        }
                        
                    }
                }

                // The best pair is cached only if the partner has no stronger opposite-gender pair
                // with someone else. For example, player-A at 150 and A-B at 200 leaves nothing
                // cached and returns null, so the next call searches again.
                if ( !string.IsNullOrEmpty( targetUserId ) ) {
                    if ( !IsUpperOtherSynchronized( maxResult, targetUserId ) ) {
                        myselfProposeResult = maxResult;
                    }
                }
            }
            return myselfProposeResult;
        }

        #region フレンド
        /// <summary>
        /// Returns true when targetUserId has a pair with someone other than the player whose value
        /// is strictly above myselfResult's; equal values don't count. Without isFrend, that other
        /// pair must also be opposite-gender. A null result or an empty id also returns true, which
        /// blocks the caller.
        /// </summary>
        public bool IsUpperOtherSynchronized( SynchroResult myselfResult, string targetUserId, bool isFrend = false ) {
            if ( myselfResult == null || string.IsNullOrEmpty( targetUserId ) ) {
                return true;
            }
            PlayerData myselfData = OmGlobalValues.GetInstance().GetMyselfPlayerData();
            string myselfUserId = myselfData.UserId;
            foreach ( SynchroResult result in synchroResultList ) {
                string leftUserId = result.leftUserInfo.userId;
                string rightUserId = result.rightUserInfo.userId;

                if ( targetUserId.Equals( leftUserId ) || targetUserId.Equals( rightUserId ) ) {
                    string otherUserId;

                    if ( targetUserId.Equals( leftUserId ) ) {
                        otherUserId = rightUserId;
                    } else {
                        otherUserId = leftUserId;
                    }
                    if ( !otherUserId.Equals( myselfUserId ) ) {
                        if( isFrend ) {
                            if( result.value > myselfResult.value ) {
                                return true;
                            }
                        } else {
                            if ( result.value > myselfResult.value && result.leftUserInfo.gender != result.rightUserInfo.gender ) {
                                return true;
                            }
                        }
                    }
                }
            }
            return false;
        }
        #endregion フレンド

        /// <summary>
        /// Returns the list itself, so a caller that changes it changes this object's data too.
        /// </summary>
        public List<SynchroResult> GetSynchronizedResultList() {
            return synchroResultList;
        }

        /// <summary>
        /// Finds the strongest opposite-gender pair of 100 or more between two other members,
        /// skipping any pair that includes the player's propose partner. Returns null when none
        /// remain.
        /// </summary>
        public SynchroResult GetAchievedOtherSynchronized() {
            PlayerData myselfData = OmGlobalValues.GetInstance().GetMyselfPlayerData();
            List<SynchroResult> achievedSynchroResultList = new List<SynchroResult>();
            foreach ( SynchroResult result in synchroResultList ) {
                if ( !myselfData.UserId.Equals( result.leftUserInfo.userId ) && !myselfData.UserId.Equals( result.rightUserInfo.userId ) && result.value >= 100 && result.leftUserInfo.gender != result.rightUserInfo.gender ) {
                    achievedSynchroResultList.Add( result );
                }
            }

            string myselfUserId = myselfData.UserId;

            // This call also fills the propose cache as a side effect.
            string myselfProposeTargetUserId = GetMyselfProposeTargetUserId();

            // Removals are collected first and applied afterwards, because removing from a list
            // inside its own foreach throws InvalidOperationException.
            List<SynchroResult> removeList = new List<SynchroResult>();

            // リストから除去するものを対象リストへ登録
            foreach( SynchroResult result in achievedSynchroResultList ) {
                bool isRemoved = false;

                if  ( !string.IsNullOrEmpty( myselfUserId ) ) {
                    if ( result.leftUserInfo.userId.Equals( myselfUserId ) || result.rightUserInfo.userId.Equals( myselfUserId ) ) {
                        removeList.Add( result );
                        isRemoved = true;
                    }
                }

                if ( !isRemoved ) {
                    if ( !string.IsNullOrEmpty( myselfProposeTargetUserId ) ) {
                        if ( result.leftUserInfo.userId.Equals( myselfProposeTargetUserId ) || result.rightUserInfo.userId.Equals( myselfProposeTargetUserId ) ) {
                            removeList.Add( result );
                            isRemoved = true;
                        }
                    }
                }
            }

            foreach ( SynchroResult item in removeList ) {
                achievedSynchroResultList.Remove( item );
            }

            // 一番目のユーザーを取得
            SynchroResult maxValueSynchroResult = null;
            // Picks the highest value; among equal values the earlier entry is kept.
            foreach ( SynchroResult result in achievedSynchroResultList ) {
                if ( maxValueSynchroResult == null ) {
                    maxValueSynchroResult = result;
                    continue;
                }

                if ( result.value > maxValueSynchroResult.value ) {
                    maxValueSynchroResult = result;
                }
            }

            return maxValueSynchroResult;
        }
        /// <summary>
        /// Same caching pattern as HasProposeInfo, applied to the friend search.
        /// </summary>
        internal bool HasFrendInfo()
        {
            if (myselfFrendResult != null) return true;

            myselfFrendResult = GetMyselfFrendTargetResult();
            if (myselfFrendResult != null)
                return true;
            return false;
        }
        /// <summary>
        /// This picks the highest same-gender pair that includes the player and has a value of at
        /// least 100. It reads and writes the friend cache, so an existing friend result is
        /// returned here unchanged.
        /// </summary>
        public SynchroResult GetMyselfFrendTargetResult()
        {
            if (myselfFrendResult != null)
            {
                return myselfFrendResult;
            }
            SynchroResult maxResult = null;

            string targetUserId = string.Empty;
            int maxValue = 0;

            PlayerData myselfData = OmGlobalValues.GetInstance().GetMyselfPlayerData();
            string myselfUserId = myselfData.UserId;

            if (synchroResultList.Count > 0)
            {
                foreach (SynchroResult result in synchroResultList)
                {
                    string leftUserId = result.leftUserInfo.userId;
                    string rightUserId = result.rightUserInfo.userId;

                    if (myselfUserId.Equals(leftUserId) || myselfUserId.Equals(rightUserId))
                    {
                        string otherUserId;

                        if (myselfUserId.Equals(leftUserId))
                        {
                            otherUserId = rightUserId;
                        }
                        else
                        {
                            otherUserId = leftUserId;
                        }

                        // 友達可能判定
                        if (result.value >= 100 && result.leftUserInfo.gender == result.rightUserInfo.gender)
                        {
                            if (maxValue < result.value)
                            {
                                maxValue = result.value;
                                targetUserId = otherUserId;
                                maxResult = result;
                            }
                        }
                        else
                        {
                            continue;
                        }
                    }
                }
                // Unlike the propose search, this makes no check against the partner's other
                // pairs. The result, possibly null, is assigned only when the list has entries.
                myselfFrendResult = maxResult;
            }
            return myselfFrendResult;
        }

        public int getFriendBonus() {
            return friend_bonus;
        }


        //--- Data Class ---
        /// <summary>
        /// アイテム表示用情報
        /// </summary>
		public class ItemInfo
		{
			public int ItemType;
			public int ItemId;
			public int Count;		// アイテムの個数

            //--- varios data ---
            // アバター系
            public string ManageId;			// 管理ID
            public int AvatarCategory;		// アバターアイテム系の場合のカテゴリ（髪は含まない）
            public int Rarity;				// レアリティ

			/// <summary>
			/// These defaults apply to items built in code, such as LoadDummy's. AvatarCategory
			/// starts at 0 here, but Parse falls back to 1.
			/// </summary>
			public ItemInfo()
			{
				ItemType = 1;
				ItemId = 1;
				Count = 1;
                ManageId       = null;
                AvatarCategory = 0;
                Rarity         = 1;
			}

			public void Parse( IDictionary info )
			{
				ItemType = JsonAccessor.TryGetValueJ( info, "item_type", 1 );
				ItemId   = JsonAccessor.TryGetValueJ( info, "item_id",   1 );
				Count    = JsonAccessor.TryGetValueJ( info, "item_cnt",  1 );
                ManageId = JsonAccessor.TryGetValueJ<string>( info, "mng_id",    null );
                AvatarCategory = JsonAccessor.TryGetValueJ( info, "avatar_category", 1 );
                Rarity = JsonAccessor.TryGetValueJ( info, "rarity", 1 );
			}

			/// <summary>
			/// Writes the fields under the same keys Parse reads, so running Parse on the result
			/// restores every field. ManageId is stored even when it is null.
			/// </summary>
			public IDictionary Deserialize()
			{
                IDictionary info = new Dictionary<string, object>();

                info.Add( "item_type", ItemType );  
                info.Add( "item_id", ItemId );
                info.Add( "item_cnt", Count );
                info.Add( "mng_id", ManageId );
                info.Add( "avatar_category", AvatarCategory );
                info.Add( "rarity", Rarity );

                return info;
			}
		}

        /// <summary>
        /// ユーザー情報表示用
        /// </summary>
        public class MemberUserInfo
        {
            public string characterId;

            public int generationCount;
            public string userName;
            /// <summary>
            /// Key into memberUserTable; synchro pairs are matched against this string.
            /// </summary>
            public string userId;
            public PlayerData.PlayerSex gender;
            /// <summary>
            /// Members built in code start at 1, but Parse falls back to -1 when pos is missing,
            /// and LoadDummy assigns 0 to 3.
            /// </summary>
            public int position = 1;
            public AvatarEquipmentInfo avatarInfo;
            public int userType;

            public void Parse( IDictionary info ) {
                characterId       = JsonAccessor.TryGetValueJ( info, "character_id", string.Empty );
                generationCount = JsonAccessor.TryGetValueJ( info, "generation_cnt", 1 );
                userName = JsonAccessor.TryGetValueJ<string>( info, "name", string.Empty );
                userId = JsonAccessor.TryGetValueJ<string>( info, "user_id", string.Empty );
                gender = JsonAccessor.TryGetEnumJ<PlayerData.PlayerSex>( info, "gender", PlayerData.PlayerSex.None );
                position = JsonAccessor.TryGetValueJ(info, "pos", -1);
                userType = JsonAccessor.TryGetValueJ(info, "user_type", 0);

                // avatarInfo is built only when an avatar entry is present, so it can stay null.
                // The gender read just above is passed in, so that line must come first.
                IDictionary avatarDic = JsonAccessor.TryGetValueJ<IDictionary>( info, "avatar", null );

                if( avatarDic != null ) {
                    avatarInfo = new AvatarEquipmentInfo();
                    avatarInfo.Initialize(gender, avatarDic);
                }
            }
        }

        public class SynchroResult
        {
            /// <summary>
            /// Both sides reference member objects from memberUserTable, so a change to a member
            /// shows in every pair that contains it.
            /// </summary>
            public MemberUserInfo leftUserInfo;
            public MemberUserInfo rightUserInfo;
            public int value;
            public bool canPropose = true;

            /// <summary>
            /// Builds two new PlayerData objects from the member fields alone. With isDummy set,
            /// each also loads a fixed avatar series.
            /// </summary>
            public void GetPairPlayerData( out PlayerData leftData, out PlayerData rightData, bool isDummy = false) {
                leftData = new PlayerData();
                leftData.UserId = leftUserInfo.userId;
                leftData.PlayerName = leftUserInfo.userName;
                leftData.Generation = leftUserInfo.generationCount;
                leftData.Sex = leftUserInfo.gender;
                leftData.UserType = leftUserInfo.userType;

                rightData = new PlayerData();
                rightData.UserId = rightUserInfo.userId;
                rightData.PlayerName = rightUserInfo.userName;
                rightData.Generation = rightUserInfo.generationCount;
                rightData.Sex = rightUserInfo.gender;
                rightData.UserType = rightUserInfo.userType;

                if (isDummy) {
                    leftData.LoadAvatarSeries("j00001");
                    rightData.LoadAvatarSeries("j00003");
                }
            }

            /// <summary>
            /// In the tutorial the user ids are returned in place of character ids.
            /// </summary>
            public void GetPairCharacterIds(out string leftCharaId, out string rightCharaId, bool isTutorial = false) {
                if (isTutorial) {
                    leftCharaId = leftUserInfo.userId;
                    rightCharaId = rightUserInfo.userId;
                } else {
                    leftCharaId = leftUserInfo.characterId;
                    rightCharaId = rightUserInfo.characterId;
                }
            }

            /// <summary>
            /// Fills the localized text_generation word with the left member's generation count.
            /// </summary>
            public string GetLeftGenerationText() {
                string generationString = string.Format(Localize.GetWord("text_generation"), leftUserInfo.generationCount);

                return generationString;
            }
            public string GetRightGenerationText() {
                string generationString = string.Format(Localize.GetWord("text_generation"), rightUserInfo.generationCount);
                return generationString;
            }

            /// <summary>
            /// Returns each side's userType.
            /// </summary>
            internal void GetPairCharacterTypes(out int leftCharacter_type, out int rightCharacter_type) {
                leftCharacter_type = leftUserInfo.userType;
                rightCharacter_type = rightUserInfo.userType;
            }
        }
	}
}
