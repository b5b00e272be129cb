/*
 * Tracks the player's state through a battle: HP, wave and auto-mode flags, party member index,
 * special gauge, the special-used flag, the selected QTE number and the active buff/debuff ids.
 * Each of these is stored as a string from AesEncryptor.Encrypt and decoded on every property
 * read. The constructor sets HP and then calls Reset, which puts the remaining fields back to
 * their start values. Buff/debuff ids are replaced all at once by SetBuffDebuffList and read back
 * without duplicates by GetBuffDebuffList.
 */
using Torteza;
using System.Collections.Generic;
using System.Collections;
using AvoEx;

namespace Belredor.Data
{
    /// <summary>
    /// プレイヤー戦闘ステータス情報
    /// </summary>
    public class PlayerBattleStatus
    {

        /// <summary>
        /// バフデバフ列挙型
        /// </summary>
        public enum BuffDebuff
        {
            /// <summary>
            /// Ids 1 to 9. The buff/debuff list holds plain ints, so SetBuffDebuffList also stores
            /// ids outside this range.
            /// </summary>
            Type1 = 1,
            Type2 = 2,
            Type3 = 3,

            Type4 = 4,
            Type5 = 5,
            Type6 = 6,

            Type7 = 7,
            Type8 = 8,
            Type9 = 9,
        }

        // ステータス情報
        private string _aesCurrentHp = string.Empty;        // プレイヤー現在HP値
        private string _aesMaxHp = string.Empty;            // プレイヤー最大HP値
        private string _aesIsFirstWave = string.Empty;      // 戦闘開始判定
        private string _aesIsUsedAutoMode = string.Empty;   // クエスト開始時のみ更新判定
        private string _aesMemberIndex = string.Empty;      // パーティメンバー配列番号
        private string _aesSpecialGauge = string.Empty;     // スペシャルゲージ
        private string _aesIsUsedSpecial = string.Empty;    // スペシャルのシナリオで使った判定
        private string _aesSelectedQteNumber = string.Empty;// 選択中のQte番号


        // バフデバフ保持
        private Dictionary<BuffDebuff, double> buffDebuffTimeTable = new Dictionary<BuffDebuff, double>();
        /// <summary>
        /// Holds ids from SetBuffDebuffList, each encoded separately, in input order. Reset empties
        /// it.
        /// </summary>
        private List<string> aesBuffDebuffList = new List<string>();

        /// <summary>
        /// プレイヤー戦闘ステータス情報の生成
        /// </summary>
        public PlayerBattleStatus()
        {
            // The setters run before Reset, so every encrypted field holds a value before its
            // first read. HP starts full, 15 of 15.
            CurrentHp = 15;
            MaxHp = 15;

            Reset();
        }

        /// <summary>
        /// プレイヤーの現在HP値取得プロパティです。
        /// </summary>
        public int CurrentHp
        {
            get
            {
                return AesEncryptor.DecryptInt(_aesCurrentHp);
            }
            set
            {
                // A negative value is stored as 0, so 4 HP minus 6 damage stores 0. There is no
                // upper limit, so 20 stays 20 even when MaxHp is 15.
                if (value >= 0)
                {
                    _aesCurrentHp = AesEncryptor.Encrypt(value);
                }
                else
                {
                    _aesCurrentHp = AesEncryptor.Encrypt(0);
                }
            }
        }

        /// <summary>
        /// プレイヤーの最大HP値取得プロパティです。
        /// </summary>
        public int MaxHp
        {
            get
            {
                return AesEncryptor.DecryptInt(_aesMaxHp);
            }
            set
            {
                _aesMaxHp = AesEncryptor.Encrypt(value);
            }
        }

        /// <summary>
        /// 戦闘開始判定プロパティです。
        /// </summary>
        public bool IsFirstWave
        {
            get
            {
                return AesEncryptor.DecryptBool(_aesIsFirstWave);
            }
            set
            {
                _aesIsFirstWave = AesEncryptor.Encrypt(value);
            }
        }

        public bool IsUsedAutoMode
        {
            get
            {
                return AesEncryptor.DecryptBool(_aesIsUsedAutoMode);
            }
            set
            {
                _aesIsUsedAutoMode = AesEncryptor.Encrypt(value);
            }
        }

        public int MemberIndex
        {
            get
            {
                return AesEncryptor.DecryptInt(_aesMemberIndex);
            }
            set
            {
                _aesMemberIndex = AesEncryptor.Encrypt(value);
            }
        }

        /// <summary>
        /// スペシャルゲージ（ハッピーチャンスゲージ）パーセント値
        /// </summary>
        public float SpecialGaugePercent
        {
            get
            {
                return AesEncryptor.DecryptFloat(_aesSpecialGauge);
            }
            set
            {
                _aesSpecialGauge = AesEncryptor.Encrypt(value);
            }
        }

        /// <summary>
        /// スペシャル使った判定プロパティ
        /// </summary>
        public bool IsUsedSpecial
        {
            get
            {
                return AesEncryptor.DecryptBool(_aesIsUsedSpecial);
            }
            set
            {
                _aesIsUsedSpecial = AesEncryptor.Encrypt(value);
            }
        }

        /// <summary>
        /// 選択中のQte番号プロパティ
        /// </summary>
        public int SelectedQteNumber
        {
            get
            {
                return AesEncryptor.DecryptInt(_aesSelectedQteNumber);
            }
            set
            {
                _aesSelectedQteNumber = AesEncryptor.Encrypt(value);
            }
        }

        /// <summary>
        /// 最初のWAVE
        /// </summary>
        public void Reset()
        {
            // Reset leaves CurrentHp and MaxHp unchanged, so damage taken before the call remains.
            // It sets IsFirstWave back to true, sets the gauge to 0 and the QTE number to 0, and
            // empties the buff list.
            IsFirstWave = true;
            IsUsedAutoMode = false;
            MemberIndex = 0;
            SpecialGaugePercent = 0f;
            IsUsedSpecial = false;
            SelectedQteNumber = 0;
            
            aesBuffDebuffList.Clear();
        }

        /// <summary>
        /// HPパーセント取得
        /// </summary>
        /// <returns></returns>
        public float GetHpPercent()
        {
            // Returns 0 when HP is zero; otherwise the percentage of MaxHp. For example, 6 of 15
            // gives 40.
            if (CurrentHp <= 0)
            {
                return 0f;
            }
            return ((float)CurrentHp / (float)MaxHp) * 100f;
        }

        /// <summary>
        /// 更新
        /// </summary>
        /// <param name="deltaTime"></param>
        public void Update(double deltaTime)
        {

        }


        /// <summary>
        /// バフデバフセットプロパティ。
        /// </summary>
        public void SetBuffDebuffList(IList list)
        {
            aesBuffDebuffList.Clear();
            for (int i = 0; i < list.Count; i++)
            {
                int bId;

                // Items whose ToString does not parse as an int are skipped, so [1, "a", 2] stores
                // 1 and 2. The previous contents were cleared above.
                if (int.TryParse(list[i].ToString(), out bId))
                {
                    // AES暗号化後にリストに追加
                    string aesId = AesEncryptor.Encrypt(bId);
                    aesBuffDebuffList.Add(aesId);
                }
            }
        }


        /// <summary>
        /// バフデバフgetプロパティ。
        /// </summary>
        public void GetBuffDebuffList(ref List<int> list)
        {
            // リストのクリア
            list.Clear();
            for (int i = 0; i < aesBuffDebuffList.Count; i++)
            {
                // AES復号後にリストに追加
                int bId = AesEncryptor.DecryptInt(aesBuffDebuffList[i]);
                // Duplicate ids are dropped and the first occurrence keeps its place, so stored 3,
                // 1, 3 returns 3, 1. Each Contains check scans the caller's list, so the cost
                // grows with the square of its length.
                if (!list.Contains(bId))
                {
                    list.Add(bId);
                }
            }
        }
    }
}
