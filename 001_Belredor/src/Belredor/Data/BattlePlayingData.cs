/*
 * Holds the state of one battle: players keyed by seat position, players waiting to join keyed by
 * user id, the current wave's enemies, and counters for own seat, wave index and combo counts kept
 * as encrypted strings through AvoEx.AesEncryptor. A roster is built either by a LoadDummy method
 * or by one AddStartBattlePlayer or AddStartBattlePlayer2 call per player followed by
 * FinishStartBattlePlayer. The local player's seat is the one whose user id equals
 * Account.Controller.LoginID, and the special-gauge helpers reach that player through
 * GetMyselfData. IsDone is true after construction, and Parse clears it.
 */
using UnityEngine;
using Torteza;
using System;
using System.Collections;
using System.Collections.Generic;

namespace Belredor.Data
{
public class BattlePlayingData
{
	public enum Mode						// バトルモード
	{
		None		= -1,		// なし
		Solo		= 1,		// ソロ
		Honeymoon	= 2,		// 新婚
		Multi		= 3,		// 4人マルチ
		Tutorial	= 4,		// チュートリアル
	}

	/// <summary>
	/// Every value is stored only as an encrypted string; each read decrypts it, so "++" and "+="
	/// decrypt, change and encrypt again.
	/// </summary>
	public class Info
	{
		private string		_aesMyselfIndex = string.Empty;
		private string		_aesWaveIndex = string.Empty;
		private string		_aesCurrntComboCount = string.Empty;
		private string		_aesQteComboCount = string.Empty;

		public Info()
		{
			// Going through the setters makes each field hold an encrypted zero instead of an
			// empty string.
			MyselfPos = 0;
			WaveIndex = 0;
			CurrntComboCount = 0;
			QteComboCount = 0;
		}

		//---------------------------------------------
		public int MyselfPos
		{
			get { return AvoEx.AesEncryptor.DecryptInt( _aesMyselfIndex ); }
			set { _aesMyselfIndex = AvoEx.AesEncryptor.Encrypt( value ); }
		}

		//---------------------------------------------
		public int WaveIndex
		{
			get { return AvoEx.AesEncryptor.DecryptInt( _aesWaveIndex ); }
			set { _aesWaveIndex = AvoEx.AesEncryptor.Encrypt( value ); }
		}

		//---------------------------------------------
		public int CurrntComboCount
		{
			get { return AvoEx.AesEncryptor.DecryptInt( _aesCurrntComboCount ); }
			set { _aesCurrntComboCount = AvoEx.AesEncryptor.Encrypt( value ); }
		}

		//---------------------------------------------
		public int QteComboCount
		{
			get { return AvoEx.AesEncryptor.DecryptInt( _aesQteComboCount ); }
			set { _aesQteComboCount = AvoEx.AesEncryptor.Encrypt( value ); }
		}
	}

	public class Wave
	{
		public int					backgroundId = 1;
		public List<EnemyData>		enemyList = new List<EnemyData>();

		public Wave()
		{

		}

		//---------------------------------------------
		public void Parse( IDictionary dic )
		{
		}
	}

	/// <summary>
	/// Read and written only through BattleGroupId, which encrypts and decrypts.
	/// </summary>
	private string												_aesBattleGroupId = string.Empty;
	private Info												info = new Info();
	/// <summary>
	/// Keys are seat positions; Add throws if a position is already taken.
	/// </summary>
	private Dictionary<int, PlayerData>							playerDataTable = new Dictionary<int, PlayerData>();
	/// <summary>
	/// Keys are user ids; a repeated id is not added.
	/// </summary>
	private Dictionary<string, PlayerData>						waitPlayerDataTable = new Dictionary<string, PlayerData>();
	private List<EnemyData>										waveEnemyDataList = new List<EnemyData>();
	/// <summary>
	/// Filled by GetSynchroResultPercent; the same array is returned on every call.
	/// </summary>
	private int[]												synchroPlayerPercent = new int[SYNCHRO_RESULT_MAX];

	public const int											BATTLE_PLAYER_MAX = 4;			// 最大4人まで
	public const int											SYNCHRO_RESULT_MAX = 6;		// ６人分の相性結果 0:1-2, 1:1-3, 2:1-4, 3:2-3, 4:2-4, 5:3-4

	public BattlePlayingData()
	{
		// The group id defaults to "1".
		BattleGroupId = "1";
		info = new Info();
		IsDone = true;
	}

	//---------------------------------------------
	public string BattleGroupId
	{
		get { return AvoEx.AesEncryptor.DecryptString( _aesBattleGroupId ); }
		set { _aesBattleGroupId = AvoEx.AesEncryptor.Encrypt( value ); }
	}
	public bool IsDone { get; private set; }

	//---------------------------------------------
	public void Parse( IDictionary dic )
	{
		IsDone = false;
	}

	//---------------------------------------------
	public void LoadDummySolo()
	{
		// Puts the local player at seat 0. The table must not already hold seat 0, or Add throws.
		PlayerData playerData = OmGlobalValues.GetInstance().GetMyselfPlayerData();
		playerData.ResetBattleParams();
		playerData.LoadAvatarSeries( "j80001" );
		playerData.PositionNumber = 0;
		playerDataTable.Add( playerData.PositionNumber, playerData );

		// This runs after all players are added so that each one receives the final count, here 1.
		foreach(KeyValuePair<int, PlayerData> kv in playerDataTable )
		{
			kv.Value.SetMemberInfo( kv.Key, playerDataTable.Count );
		}

		IsDone = true;
	}

	//---------------------------------------------
	public void LoadDummyMulti(PlayerEquipmentInfo.WeaponMotionType motiontype, string manageid)
	{
		// Fixed four-seat roster: NPCs at seats 0, 2 and 3 and the local player at seat 1.
		// MyselfPos is set to 1 so that GetMyselfData returns the local player.
		PlayerData playerData0 = new PlayerData();
		playerData0.LoadDummyNpc("NPC1");
		playerData0.LoadAvatarSeries( "j80001" );
		playerData0.PositionNumber = 0;
		playerData0.UserId = "1";
		playerData0.UserType = 3;
		playerData0.Atk = 1;

		playerDataTable.Add( playerData0.PositionNumber, playerData0 );

		PlayerData playerData = OmGlobalValues.GetInstance().GetMyselfPlayerData();
		playerData.ResetBattleParams();
		playerData.LoadAvatarSeries( "j80001" );

		// A None motion type falls back to TwoHandedSword, and an empty manageid falls back to a
		// fixed weapon id.
		if (motiontype == PlayerEquipmentInfo.WeaponMotionType.None)
		{
			playerData.LoadDummyEquipmentWeapon(PlayerEquipmentInfo.WeaponMotionType.TwoHandedSword);
		}
		else
		{
			playerData.LoadDummyEquipmentWeapon(motiontype);
		}
        if (string.IsNullOrEmpty(manageid))
        {
            playerData.ReplaceWeapon("80012", 0);
		}
        else
        {
            playerData.ReplaceWeapon(manageid, 0);
        }

		playerData.LoadDummySkillMyself();
		playerData.PositionNumber = 1;
		playerData.Atk = 1;
		info.MyselfPos = 1;
		
		playerDataTable.Add( playerData.PositionNumber, playerData );

		PlayerData playerData2 = new PlayerData();
		playerData2.LoadDummyNpc("NPC2");
		playerData2.LoadAvatarSeries( "j80001" );
		playerData2.PositionNumber = 2;
		playerData2.UserId = "2";
		playerData2.UserType = 3;
		playerData2.Atk = 1;
		
		playerDataTable.Add( playerData2.PositionNumber, playerData2 );

		PlayerData playerData3 = new PlayerData();
		playerData3.Sex = PlayerData.PlayerSex.Woman;
		playerData3.LoadDummyNpc("NPC3");
		playerData3.LoadAvatarSeries( "j80001" );
		playerData3.UserId = "3";
		playerData3.PositionNumber = 3;
		playerData3.Atk = 1;
		playerData3.UserType = 3;
		
		playerDataTable.Add( playerData3.PositionNumber, playerData3 );

		foreach(KeyValuePair<int, PlayerData> kv in playerDataTable )
		{
			kv.Value.SetMemberInfo( kv.Key, playerDataTable.Count );
		}

		IsDone = true;
	}

	//---------------------------------------------
	public void LoadDummyHoneymoon()
	{
		// Local player at seat 0 and one NPC at seat 1. MyselfPos is left unchanged, so it points
		// to seat 0 only while it still holds its initial value.
		PlayerData playerData = OmGlobalValues.GetInstance().GetMyselfPlayerData();
		playerData.ResetBattleParams();
		playerData.LoadAvatarSeries( "j80001" );
		playerData.PositionNumber = 0;
		playerData.UserId = Account.Controller.LoginID;
		playerDataTable.Add( playerData.PositionNumber, playerData );


		PlayerData playerData2 = new PlayerData();
		playerData2.LoadDummyNpc("NPC3");
		playerData2.PositionNumber = 1;
		playerData2.LoadAvatarSeries( "j00001" );
		playerData2.UserId = "0";

		playerDataTable.Add( playerData2.PositionNumber, playerData2 );

		foreach(KeyValuePair<int, PlayerData> kv in playerDataTable )
		{
			kv.Value.SetMemberInfo( kv.Key, playerDataTable.Count );
		}

		IsDone = true;
	}

	//---------------------------------------------
	public void ToNextWave()
	{
		// Decrypts, adds one and encrypts again.
		info.WaveIndex ++;
	}

	//---------------------------------------------
	public void SetWaveIndex(int waveIndex)
	{
		info.WaveIndex = waveIndex;
	}

	//---------------------------------------------
	public int GetWaveIndex()
	{
		return info.WaveIndex;
	}

	//---------------------------------------------
	public Dictionary<int, PlayerData> GetPlayerData()
	{
		return playerDataTable;
	}

	//---------------------------------------------
	public int GetMyselfPosition()
	{
		return info.MyselfPos;
	}

	//---------------------------------------------
	public PlayerData GetMyselfData()
	{
		// Throws KeyNotFoundException when no player sits at MyselfPos, unlike GetPlayerDataByPos,
		// which returns null.
		return playerDataTable[GetMyselfPosition()];
	}

	//---------------------------------------------
	public PlayerData GetPlayerDataByPos( int pos )
	{
		if( playerDataTable.ContainsKey( pos ) == true )
		{
			return playerDataTable[pos];
		}
		return null;
	}

	//---------------------------------------------
	public void AddWaveEnemyData( EnemyData data )
	{
		waveEnemyDataList.Add( data );
	}

	//---------------------------------------------
	public void ClearWaveEnemyData()
	{
		waveEnemyDataList.Clear();
	}

	//---------------------------------------------
	public int AddComboCount( int count )
	{
		// The current combo count has no limit, but the QTE count is capped; for example, 995 + 10
		// gives 1005, which is clamped to 1000.
		info.CurrntComboCount += count;
		info.QteComboCount += count;
		if( info.QteComboCount > 1000 )
		{// ＱＴＥで計算するコンボ数は、1000を限界にしておく
			info.QteComboCount = 1000;
		}
		return GetComboCount();
	}

	//---------------------------------------------
	public int GetComboCount()
	{
		return info.CurrntComboCount;
	}

	//---------------------------------------------
	// 1000で最大と見做す。
	public float GetQtePercent()
	{
		// For example, a QTE count of 250 gives 0.25, returned as 25.
		float rate = info.QteComboCount / 1000.0f;
		if( rate > 1.0f )
		{
			rate = 1.0f;
		}
		return rate * 100.0f;
	}

	//---------------------------------------------
	public void ResetQteParams()
	{
		// The current combo count is kept; only the QTE count and each player's selected QTE
		// number are reset.
		info.QteComboCount = 0;
		foreach( KeyValuePair<int, PlayerData> kv in playerDataTable )
		{
			kv.Value.battleStatus.SelectedQteNumber = 0;
		}
	}

	//---------------------------------------------
	public float AddMyselfSpecialGauge( float percent )
	{
		PlayerData playerData = GetMyselfData();
		if( playerData != null )
		{
			// Clamped to 100; for example, 95 + 10 gives 100.
			playerData.battleStatus.SpecialGaugePercent += percent;
			if (playerData.battleStatus.SpecialGaugePercent > 100.0f )
			{
				playerData.battleStatus.SpecialGaugePercent = 100.0f;
			}
			return playerData.battleStatus.SpecialGaugePercent;
		}
		return 0;
	}

	//---------------------------------------------
	public float GetMyselfSpecialGauge()
	{
		PlayerData playerData = GetMyselfData();
		if( playerData != null )
		{
			return playerData.battleStatus.SpecialGaugePercent;
		}
		return 0;
	}

	//---------------------------------------------
	public void ResetMyselfSpecialGauge()
	{
		PlayerData playerData = GetMyselfData();
		if( playerData != null )
		{
			playerData.battleStatus.SpecialGaugePercent = 0;
		}
	}

	//---------------------------------------------
	public bool IsMaxMyselfSpecialGauge()
	{
		PlayerData playerData = GetMyselfData();
		if( playerData != null )
		{
			return (playerData.battleStatus.SpecialGaugePercent >= 100.0f);
		}
		return false;
	}

	//---------------------------------------------
	public int[] GetSynchroResultPercent()
	{
		// Scans seats 0 to 3 and switches on each player's PositionNumber. The player at 0 fills
		// pairs 0 to 2, the player at 1 fills pairs 3 and 4, and the player at 2 fills pair 5.
		// Entries for absent players keep the values from earlier calls.
		for( int i = 0; i < BATTLE_PLAYER_MAX; i++ )
		{
			if( playerDataTable.ContainsKey( i ) == true )
			{
				switch( playerDataTable[i].PositionNumber )
				{
				case 0:		// 1、に対する相性値
					synchroPlayerPercent[0] = playerDataTable[i].GetMemberSynchronizedAt( 1 );
					synchroPlayerPercent[1] = playerDataTable[i].GetMemberSynchronizedAt( 2 );
					synchroPlayerPercent[2] = playerDataTable[i].GetMemberSynchronizedAt( 3 );
					break;
				case 1:		// 2、に対する相性値
					synchroPlayerPercent[3] = playerDataTable[i].GetMemberSynchronizedAt( 2 );
					synchroPlayerPercent[4] = playerDataTable[i].GetMemberSynchronizedAt( 3 );
					break;
				case 2:		// 3、に対する相性値
					synchroPlayerPercent[5] = playerDataTable[i].GetMemberSynchronizedAt( 3 );
					break;
				default:
					break;
				}
			}
		}
		return synchroPlayerPercent;
	}

	//---------------------------------------------
	public void AddStartBattlePlayer( IDictionary dic )
	{
		// The count before adding chooses the dummy data: the first player added gets a weapon and
		// skill, the second to fourth get NPC data, and later ones get neither. Missing JSON
		// fields default to user "0", type 1 and seat 0.
		int count = playerDataTable.Count;
		PlayerData playerData = new PlayerData();
		playerData.UserId = JsonAccessor.TryGetValueJ (dic, "user_id", "0");
		playerData.UserType = JsonAccessor.TryGetValueJ (dic, "user_type", 1);
		playerData.PositionNumber = JsonAccessor.TryGetValueJ (dic, "pos", 0);
		playerData.ResetBattleParams();

		// The local player sets MyselfPos; every other player is switched to auto mode.
		if( playerData.UserId.Equals( Account.Controller.LoginID ) == true )
		{
			info.MyselfPos = playerData.PositionNumber;
		}
		else
		{
			playerData.battleStatus.IsUsedAutoMode = true;
		}

		switch (count)
		{
			case 0:
				playerData.LoadDummyEquipmentWeapon(PlayerEquipmentInfo.WeaponMotionType.TwoHandedAxe);
				playerData.LoadDummySkillMyself();	// 固有スキルのダミー情報を付与
				playerData.LoadAvatarSeries("j80001");
				break;
			case 1:
				playerData.LoadDummyNpc("NPC1");
				playerData.LoadAvatarSeries("j80001");
				break;
			case 2:
				playerData.LoadDummyNpc("NPC2");
				playerData.LoadAvatarSeries("j80001");
				break;
			case 3:
				playerData.LoadDummyNpc("NPC3");
				playerData.LoadAvatarSeries("j80001");
				break;
			default:
				break;
		}

		// Throws if the seat is already taken.
		playerDataTable.Add( playerData.PositionNumber, playerData );
	}

	public void AddStartBattlePlayer2( IDictionary userInfoDic, IDictionary userDataDic )
	{
		int count = playerDataTable.Count;
		PlayerData playerData = new PlayerData();
		playerData.UserId = JsonAccessor.TryGetValueJ (userInfoDic, "user_id", "0");
		playerData.UserType = JsonAccessor.TryGetValueJ (userInfoDic, "user_type", 1);
		playerData.PositionNumber = JsonAccessor.TryGetValueJ (userInfoDic, "pos", 0);

		// Without user data, the NPC name and avatar series are built from the seat; for example,
		// seat 2 gives "NPC2" and "j00002".
		if( userDataDic == null )
		{
			playerData.LoadDummyNpc("NPC" + playerData.PositionNumber);
			playerData.LoadAvatarSeries("j0000" + playerData.PositionNumber);
		}
		else
		{
			playerData.Parse( userDataDic );
		}
		// This reset comes after Parse and before the auto-mode flag is set, so parsed data is
		// reset but the flag survives.
		playerData.ResetBattleParams();

		if( playerData.UserId.Equals( Account.Controller.LoginID ) == true )
		{
			info.MyselfPos = playerData.PositionNumber;
		}
		else
		{
			playerData.battleStatus.IsUsedAutoMode = true;
		}

		playerDataTable.Add( playerData.PositionNumber, playerData );
	}
	//---------------------------------------------
	/// <summary>
	/// 対象ポジションのプレイヤーデータを上書きする処理(メモリ確保は後者で行ってほしい)
	/// </summary>
	/// <param name="pos">対象ポジション</param>
	/// <param name="replaceData">上書き代替用PlayerData</param>
	public void ReplacePlayerData(int pos, PlayerData replaceData, bool overrideUserType = false)
	{
		// An unknown seat is ignored. Unless overrideUserType is true, the replacement takes over
		// the original's user id, type and seat.
		if( playerDataTable.ContainsKey( pos ) == true )
		{
			PlayerData originalData = playerDataTable[pos];
			if( overrideUserType == false )
			{
				replaceData.UserId = originalData.UserId;
				replaceData.UserType = originalData.UserType;
				replaceData.PositionNumber = originalData.PositionNumber;
			}
			playerDataTable.Remove(pos);
			playerDataTable.Add(pos, replaceData);
		}
	}

	//---------------------------------------------
	public void FinishStartBattlePlayer()
	{
		foreach( KeyValuePair<int, PlayerData> kv in playerDataTable )
		{
			kv.Value.SetMemberInfo( kv.Key, playerDataTable.Count );
		}
	}

	//---------------------------------------------
	// 外部から出撃予約メンバーを追加する処理
	public bool AddWaitBattlePlayer(IDictionary dic, int positionNumber, bool isDummy=false)
	{
		// Capacity counts players with UserType 1 or 2 in both tables; for example, 3 seated plus
		// 1 waiting gives 4, so the new player is refused.
		if( CanAddBattlePlayer() )
		{
			PlayerData playerData = new PlayerData();
			playerData.Parse (dic);
			playerData.PositionNumber = positionNumber;

			// Dummy mode sets seated NPC-type players to UserType 2, so they count toward capacity
			// on later calls.
			if( isDummy )
			{
				foreach( KeyValuePair<int, PlayerData> kv in playerDataTable )
				{
					if( kv.Value.IsNpcType() )
					{
						kv.Value.UserType = 2;
					}
				}
			}

			// A user id that is already waiting is not added again, but the call still returns
			// true.
			if( !waitPlayerDataTable.ContainsKey( playerData.UserId ) )
			{
				waitPlayerDataTable.Add( playerData.UserId, playerData);
			}

			return true;
		}
		else
		{
			return false;
		}
	}

	//---------------------------------------------
	public void ClearWaitBattlePlayer()
	{
		waitPlayerDataTable.Clear();
	}

	//---------------------------------------------
	public bool HasPlayerDataByUserId( string userId )
	{
		foreach( KeyValuePair<int, PlayerData> kv in playerDataTable )
		{
			if( kv.Value.UserId.Equals( userId ) )
			{
				return true;
			}
		}
		return false;
	}

	//---------------------------------------------
	public Dictionary<string, PlayerData> GetWaitBattlePlayer()
	{
		return waitPlayerDataTable;
	}

	//---------------------------------------------
	// 追加する余裕があるかのチェック
	private bool CanAddBattlePlayer()
	{
		int count = 0;
		foreach( KeyValuePair<int, PlayerData> kv in playerDataTable )
		{
			if (kv.Value.UserType == 1 || kv.Value.UserType == 2)
			{
				count++;
			}
		}
		foreach( KeyValuePair<string, PlayerData> kv in waitPlayerDataTable )
		{
			PlayerData data = kv.Value;
			if (data.UserType == 1 || data.UserType == 2)
			{
				count++;
			}
		}

		if( count >= BATTLE_PLAYER_MAX )
		{
			return false;
		}
		
		return true;
	}
}
}
