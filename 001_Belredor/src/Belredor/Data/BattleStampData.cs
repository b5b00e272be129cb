/*
 * Keeps a map from slot position to stamp id. Parse fills it from a JSON-style dictionary, and
 * SetDummyData fills it with fixed values. GetStampNumber reads it back one slot at a time. Clone
 * copies every pair into a new instance, so a later Parse on one copy leaves the other unchanged.
 */
using System.Collections.Generic;
using System.Collections;
using Torteza;

namespace Belredor.Data
{
    /// <summary>
    /// スタンプデータ
    /// </summary>
    public class BattleStampData
    {
        /// <summary>
        /// Keys are slot positions and values are stamp ids. Both fillers store only ids above
        /// zero, so a missing key means an empty slot.
        /// </summary>
        private Dictionary<int, int> stampNumberTable = new Dictionary<int, int>();

        /// <summary>
        /// 冒険user_battle_status 
        /// </summary>
        public BattleStampData()
        {

        }

        public BattleStampData Clone()
        {
            BattleStampData clone = new BattleStampData();
            foreach (KeyValuePair<int, int> pair in stampNumberTable)
            {
               // Add cannot meet a duplicate key here, because the new instance starts empty and
               // the source keys are unique.
               clone.stampNumberTable.Add(pair.Key, pair.Value);
            }
            return clone;
        }

        public void SetDummyData()
        {
            stampNumberTable.Clear();
            stampNumberTable.Add(1,1);
            stampNumberTable.Add(2, 2);
            stampNumberTable.Add(3, 3);
        }

        /// <summary>
        /// スタンプNumber取得
        /// </summary>
        /// <returns></returns>
        public int GetStampNumber(int pos)
        {
            // An unfilled position gives 0. For example, with the table {1:1}, pos 2 returns 0 and
            // pos 1 returns 1.
            if (stampNumberTable.ContainsKey(pos))
            {
                return stampNumberTable[pos];
            }
            return 0;
        }

        /// <summary>
        /// 解析
        /// </summary>
        /// <param name="jsonData"></param>
        public void Parse(IDictionary jsonData)
        {
            // A null input leaves the earlier stamps in place. Any other input, even an empty one,
            // clears them first.
            if (jsonData == null)
            {
                return;
            }
            stampNumberTable.Clear();
            foreach (string key in jsonData.Keys)
            {
                // Values that are not themselves dictionaries are skipped, and so are entries
                // whose stamp_id is missing or not above zero.
                IDictionary val = jsonData[key] as IDictionary;
                if (val != null)
                {
                    int stampId = JsonAccessor.TryGetValueJ(val, "stamp_id", 0);
                    // An entry with no pos goes to slot 1, and a later entry for the same slot
                    // replaces an earlier one. With {a:{stamp_id:5}, b:{stamp_id:7}}, slot 1 ends
                    // as whichever entry the dictionary enumerates last.
                    int pos = JsonAccessor.TryGetValueJ(val, "pos", 1);
                    if (stampId > 0)
                    {
                        if (stampNumberTable.ContainsKey(pos))
                        {
                            stampNumberTable.Remove(pos);
                        }
                        stampNumberTable.Add(pos, stampId);
                    }
                }
            }
        }

        void Start()
        {

        }

        void Update()
        {

        }

    }
}
