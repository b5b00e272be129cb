/*
 * Holds the enemy waves of one battle stage in WaveDataTable, keyed by zero-based wave index. The
 * table is filled by Parse from a stage dictionary, by the four mode loaders that all go through
 * LoadStageData, or by the fixed dummy loaders. Load then asks every enemy in every wave to load
 * its assets, so it belongs after filling. QuestId and StageId are kept only in encrypted form and
 * read back as floats.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using Torteza.Net;
using Torteza;
using MiniJSON;
using Belredor.Data;

namespace Belredor.Data
{
    /// <summary>
    /// 戦闘で使用する各種ステージイベントデータ
    /// </summary>
    public class BattleStageData
    {
		#region クラス定義
        
        /// <summary>
        /// Keys start at 0, although wave numbers in the data start at 1. Adding a key that already
        /// exists throws, so the dummy loaders and LoadStageData expect an empty table.
        /// </summary>
        public Dictionary<int, Wave> WaveDataTable = new Dictionary<int, Wave>();
        public string battleGroupId;

		private string _aesQuestId;
		private string _aesStageId;

		/// <summary>
		/// クエストID
		/// </summary>
		public float QuestId {
			// Each get decrypts the stored string and each set encrypts the new value.
			get { return AvoEx.AesEncryptor.DecryptFloat( _aesQuestId ); }
			set { _aesQuestId = AvoEx.AesEncryptor.Encrypt( value ); }
		}

		/// <summary>
		/// ステージID
		/// </summary>
		public float StageId {
			get { return AvoEx.AesEncryptor.DecryptFloat( _aesStageId ); }
			set { _aesStageId = AvoEx.AesEncryptor.Encrypt( value ); }
		}

		/// <summary>
		/// マックスウェーブ数
		/// </summary>
        public int MaxWave { get; private set; }

        public bool IsDone { get; private set; }

		#endregion クラス定義

		/// <summary>
		/// コンストラクタ
		/// </summary>
		public BattleStageData()
		{
			QuestId = 1f;
			StageId = 1f;
            IsDone = true;
		}

		/// <summary>
		/// ステージ情報のパース
		/// </summary>
		public void Parse( IDictionary dic )
		{
            // とりあえず追加データだけ保持する
            MaxWave = JsonAccessor.TryGetValueJ(dic, "max_wave", 1);

            // The integer read here is widened to float by the property's type.
            QuestId = JsonAccessor.TryGetValueJ( dic, "quest_id", 1 );
            StageId = JsonAccessor.TryGetValueJ( dic, "stage_id", 1 );

            // When the wave entry isn't a dictionary, the table is left as it was; otherwise it is
            // cleared and rebuilt.
            IDictionary waves = dic["wave"] as IDictionary;
            if (waves != null) {
                WaveDataTable.Clear();
                foreach (string key in waves.Keys) {
                    IDictionary waveDic = waves[key] as IDictionary;
                    if (waveDic != null) {
                        // Wave numbers in the data are one-based, so wave 1 goes to key 0.
                        int waveId = JsonAccessor.TryGetValueJ(waveDic, "wave", 1) - 1;

                        // MaxWave is read first because the boss flag depends on it. With max_wave
                        // 3, wave 3 maps to key 2, and 2 >= 2 makes it a boss wave, as does any
                        // higher number.
                        bool isBossWeave = (waveId >= this.MaxWave - 1) ? true : false;

                        Wave waveData = null;
                        // Several entries with the same wave number add enemies to one Wave rather
                        // than replacing it.
                        if (WaveDataTable.ContainsKey(waveId))
                        {
                            waveData = WaveDataTable[waveId];
                        }
                        else
                        {
                            waveData = new Wave();
                            WaveDataTable.Add(waveId, waveData);
                        }
                        waveData.AddEnemyData(waveDic, isBossWeave);
                    }
                }
            }
            this.IsDone = true;
		}
        /// <summary>
        /// 指定のウェーブにバックグラウンドIDを追加する
        /// </summary>
        /// <param name="waveId">Wave identifier.</param>
        /// <param name="backgroundId">Background identifier.</param>
        public void AddBackgroundId( int waveId, int backgroundId ) {
            // Wave ids not in the table are ignored.
            if( WaveDataTable.ContainsKey( waveId ) ) {
                Wave waveData = WaveDataTable[waveId];
                waveData.backgroundId = backgroundId;
            }
        }

        /// <summary>
        /// ステージに必要なアセットの読み込み
        /// </summary>
        public void Load()
        {
            // Loads every enemy of every wave, in table order.
            foreach (KeyValuePair<int, Wave> item in WaveDataTable)
            {//ウェーブ数ループ
                Wave waveData = item.Value;
                List<EnemyData> enemyDataList = waveData.EnemyList;
                foreach (EnemyData eData in enemyDataList)
                {//敵オブジェクト数ループ
                    eData.Load();
                }
            }
        }
		#region 各種ダミー
        /// <summary>
        /// Fixed test stages. Solo gives two waves, multi gives three with a boss alone in the
        /// last, and honeymoon gives one treasure box with its AI off. All of them add keys from 0,
        /// so they expect an empty table.
        /// </summary>
        public void LoadDummySolo()
        {
            Wave waveData1 = new Wave();
            waveData1.backgroundId = 10001;//ダミーで大して意味はない。
            EnemyData eData1 = new EnemyData();
            eData1.LoadDummyMob(0);
            waveData1.EnemyList.Add(eData1);
            EnemyData eData2 = new EnemyData();
            eData2.LoadDummyMob(1);
            waveData1.EnemyList.Add(eData2);
            EnemyData eData3 = new EnemyData();
            eData3.LoadDummyMob(2);
            waveData1.EnemyList.Add(eData3);
            WaveDataTable.Add(0, waveData1);

            Wave waveData2 = new Wave();
            waveData2.backgroundId = 10001;//ダミーで大して意味はない。
            EnemyData eData4 = new EnemyData();
            eData4.LoadDummyLarge(2);
            waveData2.EnemyList.Add(eData4);
            EnemyData eData5 = new EnemyData();
            eData5.LoadDummyLarge(3);
            waveData2.EnemyList.Add(eData5);
            WaveDataTable.Add(1, waveData2);
        }

        public void LoadDummyMulti()
        {
            Wave waveData1 = new Wave();
            waveData1.backgroundId = 10001;//ダミーで大して意味はない。
            EnemyData eData1 = new EnemyData();
            eData1.LoadDummyMob(0);
            waveData1.EnemyList.Add(eData1);
            EnemyData eData2 = new EnemyData();
            eData2.LoadDummyMob(1);
            waveData1.EnemyList.Add(eData2);
            EnemyData eData3 = new EnemyData();
            eData3.LoadDummyMob(2);
            waveData1.EnemyList.Add(eData3);
            WaveDataTable.Add(0, waveData1);

            Wave waveData2 = new Wave();
            waveData2.backgroundId = 10002;//ダミーで大して意味はない。
            EnemyData eData4 = new EnemyData();
            eData4.LoadDummyLarge(1);
            waveData2.EnemyList.Add(eData4);
            EnemyData eData5 = new EnemyData();
            eData5.LoadDummyLarge(2);
            waveData2.EnemyList.Add(eData5);
            WaveDataTable.Add(1, waveData2);

            Wave waveData3 = new Wave();
            waveData3.backgroundId = 10003;//ダミーで大して意味はない。
            EnemyData eData6 = new EnemyData();
            eData6.LoadDummySpecial();
            eData6.IsBoss = true;
            waveData3.EnemyList.Add(eData6);
            WaveDataTable.Add(2, waveData3);

            IsDone = true;
        }

        public void LoadDummyHoneymoon()
        {
            Wave waveData1 = new Wave();
            waveData1.backgroundId = 10000;//ダミーで大して意味はない。
            EnemyData eData1 = new EnemyData();
            eData1.LoadDummyTreasurebox();
            eData1.EnabledAi = false;
            waveData1.EnemyList.Add(eData1);
            WaveDataTable.Add(0, waveData1);

            IsDone = true;
        }
        #endregion

        /// <summary>
        /// ステージデータ読み込み
        /// </summary>
        /// <param name="battleGroupId">Battle group identifier.</param>
        /// <param name="maxWave">Max wave.</param>
        /// <param name="stageId">Stage identifier.</param>
        /// <param name="waveEnemys">Wave enemys.</param>
		private void LoadStageData( string battleGroupId, int maxWave, int stageId, IDictionary waveEnemys ) {
            // Creates maxWave empty waves, each using stageId as its background, then adds one
            // enemy per waveEnemys entry to the wave named by its one-based number. For example,
            // maxWave 2 with entries for waves 1, 2 and 2 gives key 0 one enemy and key 1 two.
            this.battleGroupId = battleGroupId;

            for (var i = 0; i < maxWave; i++) {
                Wave waveData = new Wave();
                waveData.backgroundId = stageId;
                WaveDataTable.Add(i, waveData);
            }

            foreach ( string key in waveEnemys.Keys ) {
                IDictionary waveEnemy = waveEnemys[key] as IDictionary;

                // A missing wave number reads as 0 and gives key -1, and a number above maxWave
                // also has no key; either case throws KeyNotFoundException. Unlike Parse, this
                // marks no enemy as boss.
                Wave waveData = WaveDataTable[JsonAccessor.TryGetValueJ(waveEnemy, "wave", 0) - 1];
                waveData.Parse(waveEnemy);
            }

            this.IsDone = true;
        }

        /// <summary>
        /// All four mode loaders pass their arguments unchanged to LoadStageData.
        /// </summary>
        public void LoadTutorial ( string battleGroupId, int maxWave, int stageId, IDictionary waveEnemys ) {
            LoadStageData( battleGroupId, maxWave, stageId, waveEnemys );
		}

        public void LoadSolo( string battleGroupId, int maxWave, int stageId, IDictionary waveEnemys ) {
            LoadStageData(battleGroupId, maxWave, stageId, waveEnemys);
		}

        public void LoadMulti(string battleGroupId, int maxWave, int stageId, IDictionary waveEnemys)
        {
            LoadStageData(battleGroupId, maxWave, stageId, waveEnemys);
		}

        public void LoadHoneymoon(string battleGroupId, int maxWave, int stageId, IDictionary waveEnemys)
        {
            LoadStageData(battleGroupId, maxWave, stageId, waveEnemys);
		}

        public class Wave
        {
            /// <summary>
            /// Background used when none is assigned; LoadStageData overwrites it with the stage
            /// id.
            /// </summary>
            public int backgroundId = 10001;
            public List<EnemyData> EnemyList = new List<EnemyData>();

            /// <summary>
            /// Appends one enemy parsed from dic without touching IsBoss; AddEnemyData does the
            /// same but also sets IsBoss.
            /// </summary>
            public void Parse(IDictionary dic)
            {
                EnemyData enemyData1 = new EnemyData();
                enemyData1.Parse(dic);
                EnemyList.Add(enemyData1);
            }

            public void AddEnemyData(IDictionary enemyData, bool isBossWave )
            {
                EnemyData addEnemyData = new EnemyData();
                addEnemyData.Parse(enemyData);
                addEnemyData.IsBoss = isBossWave;

                EnemyList.Add(addEnemyData);
            }
        }
	}
}
