/*
 * Keeps a player's equipped skills keyed by equipment slot, turns server JSON into per-slot Data
 * records, and manages the textures and Spine skeleton assets their battle effects need. Parse or
 * the dummy builders fill DataTable. LoadResources then attaches loaders from three static caches,
 * keyed by guardian id, guardian attribute and effect id, so every PlayerSkillInfo instance in the
 * process shares them. IsDoneResources and IsErrorResources poll those caches while the
 * asynchronous loads finish, and DisposeResources releases them all together. During battle,
 * StartRecastTime, UpdateRecastTime and ResetParams drive each skill's cooldown, and most scalar
 * fields of the data classes exist only as AesEncryptor ciphertext that is decrypted on every
 * read.
 */
using System;
using System.Collections.Generic;
using AvoEx;
using Torteza;
using Torteza.Resource;
using Belredor.UnitySpine;
using UnityEngine;
using Spine.Unity;

namespace Belredor.Data
{
    /// <summary>
    /// プレイヤー所持スキル情報のデータ構造。
    /// </summary>
    public class PlayerSkillInfo
    {
        /// <summary> 装備スキル種別：武器。 </summary>
        public const int EQUIPMENT_TYPE_WEAPON = 1;
        /// <summary> 装備スキル種別：頭部。 </summary>
        public const int EQUIPMENT_TYPE_HEAD = 2;
        /// <summary> 装備スキル種別：胴体。 </summary>
        public const int EQUIPMENT_TYPE_TOPS = 3;
        /// <summary> 装備スキル種別：脚部。 </summary>
        public const int EQUIPMENT_TYPE_BOTTOMS = 4;
        /// <summary> 装備スキル種別：人奥義。 </summary>
        public const int EQUIPMENT_TYPE_GENERATION = 5;
        
        /// <summary> 攻撃スキルのスケルトンデータのリソースパスの接頭語。 </summary>
        private const string SKELETON_ATTACK_DATA_PATH_PREFIX = "Prefabs/Spine/Battle/AttackSkill";
        /// <summary> 装備スキルのスケルトン・データ名のフォーマット。 </summary>
        private const string EQUIPMENT_SKELETON_NAME_FORMAT = "jusou_skill_{0:D4}_SkeletonData";
        /// <summary> 装備スキルのテクスチャのリソースパスのフォーマット。 </summary>
        private const string EQUIPMENT_SKILL_TEXTURE_PATH_FORMAT = "battle_skill/jusou_skill_{0:D4}{1}";
        /// <summary> 人奥義のスケルトン・データ名(全員共通)。 </summary>
        private const string GENERATION_SKELETON_NAME = "hiden_skill_SkeletonData";
        /// <summary> 人奥義のスキルテクスチャのリソースパスのフォーマット。 </summary>
        private const string GENERATION_SKILL_TEXTURE_PATH_FORMAT = "battle_skill/hiden_skill{0}{1}";
        /// <summary> 神化バーストのテクスチャのリソースパスのフォーマット。 </summary>
        private const string BURST_TEXTURE_PATH_FORMAT = "burst_skill/burst_skill_{0}{1}";
        /// <summary> 神格のリソースパスのフォーマット。 </summary>
        private const string GUARDIAN_PATH_FORMAT = "guardian/j{0:D5}/standing_j{1:D5}{2}";
        /// <summary> カットインのリソースパスのフォーマット。 </summary>
        private const string CUTIN_PATH_FORMAT = "guardian/cutin{0}_guardian{1}";

        /// <summary> 攻撃対象範囲:単体。 </summary>
        public const int RANGE_POP_ENEMY_SINGLE = 1;
        /// <summary> 攻撃対象範囲:群体。 </summary>
        public const int RANGE_POP_ENEMY_GROUP = 2;
        /// <summary> 攻撃対象範囲:自分。 </summary>
        public const int RANGE_MYSELF = 3;
        /// <summary> 攻撃対象範囲:味方。 </summary>
        public const int RANGE_PARTY = 4;
        /// <summary> 人奥義のアニメーションの属性化の種別。 </summary>
        private const int GENERATION_ANIM_ATTRIBUTE = 1;
        /// <summary> 人奥義のアニメーションの融合化の種別。 </summary>
        private const int GENERATION_ANIM_MIX = 2;
        /// <summary> 人奥義の表示開始アニメーションのフォーマット。 </summary>
        private const string GENERATION_ANIM_BEGIN_FORMAT = "hiden_{0}_{1}_begin";
        /// <summary> 人奥義の表示終了アニメーションのフォーマット。 </summary>
        private const string GENERATION_ANIM_FINISH_FORMAT = "hiden_{0}_{1}_finish";
    
        /// <summary> 人奥義の効果種別：属性化・単体用・小。 </summary>
        public const int EFFECT_TYPE_GENERATION_ATTRIBUTE_SINGLE_S = 1;
        /// <summary> 人奥義の効果種別：属性化・全体用・小。 </summary>
        public const int EFFECT_TYPE_GENERATION_ATTRIBUTE_ALL_S = 2;
        /// <summary> 人奥義の効果種別：属性化・単体用・大。 </summary>
        public const int EFFECT_TYPE_GENERATION_ATTRIBUTE_SINGLE_L = 3;
        /// <summary> 人奥義の効果種別：属性化・全体用・大。 </summary>
        public const int EFFECT_TYPE_GENERATION_ATTRIBUTE_ALL_L = 4;
        /// <summary> 人奥義の効果種別：融合化・単体用。 </summary>
        public const int EFFECT_TYPE_GENERATION_MIX_SINGLE = 5;
        /// <summary> 人奥義の効果種別：融合化・全体用 。</summary>
        public const int EFFECT_TYPE_GENERATION_MIX_ALL = 6;
        /// <summary> 装備スキルの効果種別：攻撃・単体用・小。 </summary>
        public const int EFFECT_TYPE_DAMAGE_SINGLE_S = 1000;
        /// <summary> 装備スキルの効果種別：攻撃・単体用・大。 </summary>
        public const int EFFECT_TYPE_DAMAGE_SINGLE_L = 1001;
        /// <summary> 装備スキルの効果種別：攻撃・全体用・小。 </summary>
        public const int EFFECT_TYPE_DAMAGE_ALL_S = 1002;
        /// <summary> 装備スキルの効果種別：攻撃・全体用・大。 </summary>
        public const int EFFECT_TYPE_DAMAGE_ALL_L = 1003;
        /// <summary> 装備スキルの効果種別：回復・単体用・小。 </summary>
        public const int EFFECT_TYPE_RECOVER_SINGLE_S = 1004;
        /// <summary> 装備スキルの効果種別：回復・単体用・大。 </summary>
        public const int EFFECT_TYPE_RECOVER_SINGLE_L = 1005;
        /// <summary> 装備スキルの効果種別：回復・全体用・小。 </summary>
        public const int EFFECT_TYPE_RECOVER_ALL_S = 1006;
        /// <summary> 装備スキルの効果種別：回復・全体用・大。 </summary>
        public const int EFFECT_TYPE_RECOVER_ALL_L = 1007;
        /// <summary> 装備スキルの効果種別：解除。 </summary>
        public const int EFFECT_TYPE_CANCEL_SINGLE = 1008;
        /// <summary> 装備スキルの効果種別：解除・全体用。 </summary>
        public const int EFFECT_TYPE_CANCEL_ALL = 1009;
        /// <summary> 装備スキルの効果種別：防御・単体用。 </summary>
        public const int EFFECT_TYPE_DEFENSE_SINGLE = 1010;
        /// <summary> 装備スキルの効果種別：防御・全体用。 </summary>
        public const int EFFECT_TYPE_DEFENSE_ALL = 1011;
        /// <summary> 装備スキルの効果種別：強化・単体用。 </summary>
        public const int EFFECT_TYPE_BOOST_SINGLE = 1012;
        /// <summary> 装備スキルの効果種別：強化・全体用。 </summary>
        public const int EFFECT_TYPE_BOOST_ALL = 1013;
        /// <summary> 装備スキルの効果種別：弱体・単体用。 </summary>
        public const int EFFECT_TYPE_WEAKEN_SINGLE = 1014;
        /// <summary> 装備スキルの効果種別：弱体・全体用。 </summary>
        public const int EFFECT_TYPE_WEAKEN_ALL = 1015;
        
        //--------------------------------------------
        // クールタイム調整用の定数

        /// <summary> スキル発動までの待機時間。 </summary>
        private const float DEFAULT_RECAST_WAIT_TIME = 1f;
        /// <summary> スキルのクールタイムの標準時間。 </summary>
        private const float DEFAULT_RECAST_MAX_SECONDS = 5.0f;

        /// <summary>
        /// 装備種別ごとの所持スキルデータ。
        /// </summary>
        public Dictionary<int, Data> DataTable = new Dictionary<int, Data>();
        
        //--------------------------------------------
        // 演出位置調整用の定数 
        
        private static Vector3 EFFECT_POSITION_PARTY       = new Vector3(-180, 30, 0);
        /// <summary>
        /// Play positions for group-range effects, returned by Data.GetTargetGroupPosition.
        /// RANGE_PARTY gets the party position declared just above, RANGE_POP_ENEMY_GROUP gets this
        /// one, and every other range gets Vector3.zero.
        /// </summary>
        private static Vector3 EFFECT_POSITION_ENEMY_GROUP = new Vector3( 220, 100, 0);
        
        /// <summary>
        /// 神格カットインのリソースコレクション。
        /// </summary>
        static private Dictionary<OmProjectSettings.Attribute, CutinAttributeResource> cutinResourceTable = new Dictionary<OmProjectSettings.Attribute, CutinAttributeResource>();        
        /// <summary>
        /// リソースコレクション(神格用)
        /// </summary>
        static private Dictionary<int, GuardianResource> guardianResourceTable = new Dictionary<int, GuardianResource>();
        /// <summary>
        /// リソースコレクション(装備スキル・人奥義)
        /// </summary>
        static private Dictionary<int, SkillResource> skillResourceTable = new Dictionary<int, SkillResource>();
        
        /// <summary> リソースコレクションのロードが完了したか判定する。 </summary>
        public static bool IsDoneResources()
        {
            // The three caches are static, so their entries come from every instance's
            // LoadResources. With all three empty this returns true, which means polling before
            // any LoadResources call reports completion at once. A single entry still waiting on
            // its callback makes the whole check false.
            foreach(var item in cutinResourceTable){
                if(!item.Value.IsDone() ){
                    return false;
                }
            }
            
            foreach(var item in guardianResourceTable){
                if(!item.Value.IsDone() ){
                    return false;
                }
            }

            foreach(var item in skillResourceTable){
                if(!item.Value.IsDone() ){
                    return false;
                }
            }
            // Reached only when every entry in all three caches has reported completion, whether
            // that load succeeded or failed.
            return true;
        }

        /// <summary> リソースコレクションのロード失敗が起きたか判定する。 </summary>
        public static bool IsErrorResources()
        {
            // One failed entry is enough to make this true, even while other entries are still
            // loading, so it does not wait for IsDoneResources. Empty caches report no error.
            foreach(var item in cutinResourceTable){
                if(item.Value.IsError()) return true;
            }
            
            foreach(var item in guardianResourceTable){
                if(item.Value.IsError()) return true;
            }
            
            foreach(var item in skillResourceTable){
                if(item.Value.IsError()) return true;
            }
            return false;
        }

        /// <summary> リソースコレクションの解放(loader)を行う。 </summary>
        public static void DisposeResources()
        {
            // Each cached loader is disposed and its cache emptied, so the next LoadResources
            // builds fresh entries. Data records that were given these resources keep their
            // references to the disposed objects until LoadResources assigns them new ones.
            foreach(var item in cutinResourceTable){
                item.Value.Dispose();
            }
            cutinResourceTable.Clear();
            
            foreach(var item in guardianResourceTable){
                item.Value.Dispose();
            }
            guardianResourceTable.Clear();
            
            foreach(var item in skillResourceTable){
                item.Value.Dispose();
            }
            skillResourceTable.Clear();
        }

        /// <summary> 所持スキル情報全体を複製する。 </summary>
        public PlayerSkillInfo Clone()
        {
            // Deep copy built from Data.Clone for each slot. The copied records carry no resource
            // references, so LoadResources has to run on the copy before its effects can be drawn.
            PlayerSkillInfo clsPlayerSkillInfo = new PlayerSkillInfo();
            
            foreach(int key in DataTable.Keys)
            {
                Data sName = DataTable[key];
                Data sWork = sName.Clone();
                clsPlayerSkillInfo.DataTable.Add(key, sWork);
            }

            return clsPlayerSkillInfo;
        }
        
        /// <summary> プレイヤー所持スキル情報を取込む。 </summary>
        /// <param name="jsonData">クライアントAPI結果からUserData.player_skillsを指定する。</param>
        public void Parse(System.Collections.IDictionary jsonData)
        {
            //--------------------
            // 武器スキル
            if(jsonData.Contains("weapon_skill"))
            {
                // Every slot follows the same pattern. A missing key, or a value that is not a
                // dictionary, leaves any existing entry for that slot untouched. Otherwise the old
                // entry is removed and a freshly parsed Data takes its place. For example, JSON
                // holding only weapon_skill and head_skill replaces those two slots and keeps the
                // earlier tops, bottoms and person entries.
                System.Collections.IDictionary weaponDictionary = jsonData["weapon_skill"] as System.Collections.IDictionary;
                if(weaponDictionary != null)
                {
                    // The removal has to come before Add, because Dictionary.Add throws
                    // ArgumentException when the key already exists.
                    if(DataTable.ContainsKey(EQUIPMENT_TYPE_WEAPON) ){
                        //--------------------
                        // 離脱／再加入したとき、古いデータは破棄
                        DataTable.Remove(EQUIPMENT_TYPE_WEAPON);
                    }
                    Data sWork = new Data();
                    // Data.Parse receives the slot constant so that the record knows its own
                    // EquipmentType. For person_skill this is what later turns on the
                    // generation-only paths.
                    sWork.Parse(EQUIPMENT_TYPE_WEAPON, weaponDictionary);
                    DataTable.Add(EQUIPMENT_TYPE_WEAPON, sWork);
                }
            }
            
            //--------------------
            // 頭部スキル
            if(jsonData.Contains("head_skill"))
            {
                System.Collections.IDictionary headDictionary = jsonData["head_skill"] as System.Collections.IDictionary;
                if(headDictionary != null)
                {
                    if(DataTable.ContainsKey(EQUIPMENT_TYPE_HEAD) ){
                        //--------------------
                        // 離脱／再加入したとき、古いデータは破棄
                        DataTable.Remove(EQUIPMENT_TYPE_HEAD);
                    }
                    Data sWork = new Data();
                    sWork.Parse(EQUIPMENT_TYPE_HEAD, headDictionary);
                    DataTable.Add(EQUIPMENT_TYPE_HEAD, sWork);
                }
            }

            //--------------------
            // 胸部スキル
            if(jsonData.Contains("tops_skill"))
            {
                System.Collections.IDictionary topsDictionary = jsonData["tops_skill"] as System.Collections.IDictionary;
                if(topsDictionary != null)
                {
                    if(DataTable.ContainsKey(EQUIPMENT_TYPE_TOPS) ){
                        //--------------------
                        // 離脱／再加入したとき、古いデータは破棄
                        DataTable.Remove(EQUIPMENT_TYPE_TOPS);
                    }
                    Data sWork = new Data();
                    sWork.Parse(EQUIPMENT_TYPE_TOPS, topsDictionary);
                    DataTable.Add(EQUIPMENT_TYPE_TOPS, sWork);
                }
            }
            
            //--------------------
            // 下半身スキル
            if(jsonData.Contains("bottoms_skill"))
            {
                System.Collections.IDictionary bottomsDictionary = jsonData["bottoms_skill"] as System.Collections.IDictionary;
                if(bottomsDictionary != null)
                {
                    if(DataTable.ContainsKey(EQUIPMENT_TYPE_BOTTOMS) ){
                        //--------------------
                        // 離脱／再加入したとき、古いデータは破棄
                        DataTable.Remove(EQUIPMENT_TYPE_BOTTOMS);
                    }
                    Data sWork = new Data();
                    sWork.Parse(EQUIPMENT_TYPE_BOTTOMS, bottomsDictionary);
                    DataTable.Add(EQUIPMENT_TYPE_BOTTOMS, sWork);
                }            
            }
            
            //--------------------
            // 人奥義(メインキャラ固有)
            if(jsonData.Contains("person_skill"))
            {
                // person_skill maps to EQUIPMENT_TYPE_GENERATION (5). Data.Parse rebuilds
                // EffectAnimationNumberList for this slot only when an equipment_skill block is
                // present.
                System.Collections.IDictionary personDictionary = jsonData["person_skill"] as System.Collections.IDictionary;
                if(personDictionary != null)
                {
                    if(DataTable.ContainsKey(EQUIPMENT_TYPE_GENERATION) ){
                        //--------------------
                        // 離脱／再加入したとき、古いデータは破棄
                        DataTable.Remove(EQUIPMENT_TYPE_GENERATION);
                    }
                    Data sWork = new Data();
                    sWork.Parse(EQUIPMENT_TYPE_GENERATION, personDictionary);
                    DataTable.Add(EQUIPMENT_TYPE_GENERATION, sWork);
                }
            }
        }

        /// <summary>
        /// ダミーデータを作成する。(開発用)
        /// </summary>
        public void ParseDummyMyself()
        {
            // Fills all five slots with fixed values through Dictionary.Add, so it must run on an
            // empty DataTable; any slot already present makes Add throw.
            Data sWork;
            
            //--------------------
            // 武器スキル
            sWork = new Data();
            sWork.EquipmentType = EQUIPMENT_TYPE_WEAPON;
            sWork.GuardianId = 34;
            sWork.GuardianAttribute = OmProjectSettings.Attribute.Metal;
            sWork.EquipSkillAttribute = OmProjectSettings.Attribute.Metal;
            sWork.EquipSkillId = 1;
            sWork.ClearSkillMotionName();
            sWork.AddSkillMotionName("atk_lv1");
            sWork.EffectId = 1;
            // Creates burst data with Id 28 and texture effect 101. With the motion name special,
            // CreateBurstSkill's format makes the burst motion th_special_00028.
            sWork.CreateBurstSkill(28, 101, "special");
            DataTable.Add(sWork.EquipmentType, sWork);
            
            //--------------------
            // 頭部(統率)
            sWork = new Data();
            sWork.EquipmentType = EQUIPMENT_TYPE_HEAD;
            sWork.GuardianId = 67;
            sWork.GuardianAttribute = OmProjectSettings.Attribute.None;
            // EquipSkillId reuses the value of EFFECT_TYPE_BOOST_SINGLE, 1012. That value falls in
            // 1000..1999, so IsAttackType and IsLongRangeAttackType both return true for this head
            // skill.
            sWork.EquipSkillId = EFFECT_TYPE_BOOST_SINGLE;
            sWork.EffectId = 3001;
            sWork.RangeType = RANGE_POP_ENEMY_GROUP;
            sWork.IconId = 2;
            sWork.ClearSkillMotionName();
            sWork.AddSkillMotionName("cast_start");
            sWork.AddSkillMotionName("cast_loop");
            DataTable.Add(sWork.EquipmentType, sWork);

            sWork = new Data();
            sWork.EquipmentType = EQUIPMENT_TYPE_TOPS;
            sWork.GuardianId = 75;
            sWork.GuardianAttribute = OmProjectSettings.Attribute.None;
            sWork.EquipSkillId = 3042;
            sWork.EffectId = 3004;
            sWork.RangeType = RANGE_MYSELF;
            sWork.IconId = 3;
            sWork.ClearSkillMotionName();
            sWork.AddSkillMotionName("cast_start");
            sWork.AddSkillMotionName("cast_loop");
            DataTable.Add(sWork.EquipmentType, sWork);
            
            sWork = new Data();
            sWork.EquipmentType = EQUIPMENT_TYPE_BOTTOMS;
            sWork.GuardianId = 85;
            sWork.GuardianAttribute = OmProjectSettings.Attribute.None;
            sWork.EquipSkillId = 4071;
            sWork.EffectId = 4001;
            sWork.RangeType = RANGE_POP_ENEMY_SINGLE;
            sWork.IconId = 4;
            sWork.ClearSkillMotionName();
            sWork.AddSkillMotionName("cast_start");
            sWork.AddSkillMotionName("cast_loop");
            DataTable.Add(sWork.EquipmentType, sWork);
            

            //--------------------
            // 人奥義
            sWork = new Data();
            sWork.EquipmentType = EQUIPMENT_TYPE_GENERATION;
            sWork.GuardianId = 34;
            sWork.EquipSkillId = 1;
            sWork.RangeType = 1;
            sWork.EffectId = 1;
            sWork.GuardianAttribute = OmProjectSettings.Attribute.Water;
            sWork.Level = 1;
            sWork.ClearSkillMotionName();
            sWork.AddSkillMotionName("cast_start");
            sWork.AddSkillMotionName("cast_loop");            
            sWork.IconId = 90001;
            // The rebuild switches on EquipSkillAttribute, not on the Water guardian attribute.
            // This record leaves EquipSkillAttribute at the constructor's None, so with RangeType
            // 1 the list becomes [16, 17].
            sWork.RemakeGenerationAnimations();
            DataTable.Add(sWork.EquipmentType, sWork);
        }
        
        /// <summary>
        /// ダミーデータを作成する。(開発用)
        /// </summary>
        public void ParseDummyNpc()
        {
            // Has the same contract as ParseDummyMyself, so Add throws on any occupied slot. Only
            // the weapon record gets burst data; the others keep burstSkillData null, so their
            // Burst* properties return the fallback values.
            Data sWork;
            
            //--------------------
            // 武器スキル
            sWork = new Data();
            sWork.EquipmentType = EQUIPMENT_TYPE_WEAPON;
            sWork.GuardianId = 67;
            sWork.GuardianAttribute = OmProjectSettings.Attribute.Water;
            sWork.EffectId = PlayerSkillInfo.EFFECT_TYPE_DAMAGE_SINGLE_L;
            sWork.GuardianPositionY = 100;
            // An id of 0 is not above zero, so the new BurstSkillData keeps its constructor Id of
            // 1. Effect id 4 is stored, and with no motion name given MotionName stays th_atk_lv1.
            sWork.CreateBurstSkill(0, 4);
            DataTable.Add(sWork.EquipmentType, sWork);
            
            //--------------------
            // 頭部(統率)
            sWork = new Data();
            sWork.EquipmentType = EQUIPMENT_TYPE_HEAD;
            sWork.GuardianId = 34;
            sWork.GuardianAttribute = OmProjectSettings.Attribute.None;
            sWork.EffectId = PlayerSkillInfo.EFFECT_TYPE_DAMAGE_SINGLE_L;
            DataTable.Add(sWork.EquipmentType, sWork);

            sWork = new Data();
            sWork.EquipmentType = EQUIPMENT_TYPE_TOPS;
            sWork.GuardianId = 75;
            sWork.GuardianAttribute = OmProjectSettings.Attribute.None;
            sWork.EffectId = PlayerSkillInfo.EFFECT_TYPE_DAMAGE_SINGLE_L;
            DataTable.Add(sWork.EquipmentType, sWork);

            sWork = new Data();
            sWork.EquipmentType = EQUIPMENT_TYPE_BOTTOMS;
            sWork.GuardianId = 85;
            sWork.GuardianAttribute = OmProjectSettings.Attribute.None;
            sWork.EffectId = PlayerSkillInfo.EFFECT_TYPE_DAMAGE_SINGLE_L;
            DataTable.Add(sWork.EquipmentType, sWork);

            //--------------------
            // 人奥義
            sWork = new Data();
            sWork.EquipmentType = EQUIPMENT_TYPE_GENERATION;
            sWork.GuardianId = 34;
            sWork.EffectId = PlayerSkillInfo.EFFECT_TYPE_DAMAGE_SINGLE_L;
            sWork.GuardianAttribute = OmProjectSettings.Attribute.Earth;
            DataTable.Add(sWork.EquipmentType, sWork);
        }
        
        /// <summary> リソースコレクションを更新する。 </summary>
        public void LoadResources()
        {            
            // Walks every slot and attaches resources from the static caches. A cache hit reuses
            // the existing object, so records with the same key share one loader and one Dispose.
            // The loads started here finish asynchronously, so IsDoneResources has to be polled
            // afterwards.
            foreach(var item in DataTable)
            {
                Data sPlayerSkill = item.Value;
                int eumEquipmentType = item.Value.EquipmentType;
                
                //--------------------
                // 神格用のリソースをロードする
                if(eumEquipmentType == PlayerSkillInfo.EQUIPMENT_TYPE_WEAPON)
                {
                    // Only the weapon slot gets guardian and cut-in resources. The guardian cache
                    // is keyed by GuardianId alone, so the first record loaded for an id decides
                    // the burst texture. A later record with the same guardian but a different
                    // BurstSkillEffectId reuses that earlier burst image.
                    GuardianResource sResource;
                    int guardianId = sPlayerSkill.GuardianId;
                    if(guardianResourceTable.ContainsKey(guardianId)){
                        sResource = guardianResourceTable[guardianId];
                    }else{
                        sResource = new GuardianResource();
                        sResource.Load(guardianId, sPlayerSkill.BurstSkillEffectId);
                        guardianResourceTable.Add(guardianId, sResource);
                    }
                    sPlayerSkill.GuardianResource = sResource;              
                }
                
                //--------------------
                // カットイン用のリソースをロードする                
                if(eumEquipmentType == PlayerSkillInfo.EQUIPMENT_TYPE_WEAPON)
                {
                    // Cut-in images depend only on the guardian attribute, so all weapon records
                    // with, for example, Fire share a single CutinAttributeResource.
                    CutinAttributeResource sResource;
                    OmProjectSettings.Attribute eumAttr = sPlayerSkill.GuardianAttribute;
                    if(cutinResourceTable.ContainsKey(eumAttr)){
                        sResource = cutinResourceTable[eumAttr];
                    }else{
                        sResource = new CutinAttributeResource();
                        sResource.Load(eumAttr);
                        cutinResourceTable.Add(eumAttr, sResource);
                    }
                    sPlayerSkill.CutinAttrResource = sResource;                
                }
                
                //--------------------
                // 奥義の再生なら、無条件にテクスチャは使用しないので何もしない
                if(SpineBoostPlayerSprite.IsBoostSkill(sPlayerSkill)) continue;
                
                //--------------------
                // 装備スキル／人奥義用のリソースをロードする
                SkillResource sEffectRes = null;
                // Records for which SpineBoostPlayerSprite.IsBoostSkill is true were skipped just
                // above and keep whatever EffectResource they already had. Other equipment skills
                // are cached by EffectId, so skills with the same effect id share one skeleton and
                // texture.
                int iKey = sPlayerSkill.EffectId;
                // Generation records use the key 100000 plus the integer value of
                // EquipSkillAttribute instead. Each attribute therefore gets its own SkillResource
                // and attribute texture, and the offset keeps these keys apart from effect-id keys
                // below 100000.
                if(eumEquipmentType == PlayerSkillInfo.EQUIPMENT_TYPE_GENERATION)
                {
                    // なぜかテクスチャが重なって使用される為、属性を足して差し替えて毎度ロードするようにしておく
                    iKey = 100000 + (int)sPlayerSkill.EquipSkillAttribute;
                }
                
                if(skillResourceTable.ContainsKey(iKey))
                {
                    sEffectRes = skillResourceTable[iKey];
                }else{
                    sEffectRes = new SkillResource();
                    sEffectRes.Load(sPlayerSkill);
                    skillResourceTable.Add(iKey, sEffectRes);
                }
                sPlayerSkill.EffectResource = sEffectRes;
            }
        }
        
        /// <summary> コレクション全体のパラメータを初期化する。 </summary>
        public void ResetParams()
        {
            // Zeroes the current cooldown and the pre-cast wait of every slot; RecastMaxSeconds is
            // left as it is.
            foreach(var item in DataTable)
            {
                item.Value.ResetParams();
            }
        }

        /// <summary> コレクション全体のパラメータを更新する。 </summary>
        public void UpdateRecastTime()
        {
            // Each record subtracts UnityEngine.Time.deltaTime from its own timers, so one call
            // per frame advances every slot's cooldown by that frame's time.
            foreach(var item in DataTable)
            {
                item.Value.UpdateRecastTime();
            }
        }
        
        /// <summary> 属性カットインで使用するリソースコレクション。</summary>
        public class CutinAttributeResource
        {
            /// <summary>
            /// Loader for the attribute cut-in image. It is null until Load and null again after
            /// Dispose.
            /// </summary>
            private AesBaseFileLoader cutinLoader;
            
            /// <summary>
            /// isDone starts false, so an entry whose load callback has not yet arrived keeps
            /// IsDoneResources false.
            /// </summary>
            private bool isDone = false;
            private bool isError = false;
            
            /// <summary> コンストラクタ </summary>
            public CutinAttributeResource()
            {
            }

            /// <summary> 属性カットインのリソースのロードを行う。</summary>
            /// <param name="attr"> 神格の属性。</param>
            public void Load(OmProjectSettings.Attribute attr)
            {
                // The suffix fills both halves of the name. A suffix X gives
                // guardian/cutinX_guardian followed by AppConfig.AesAssetBundleExtension.
                string attrSuffix = OmProjectSettings.GetAttributeSuffix(attr);

                //----------------------
                // カットイン用画像
                string path = string.Format(CUTIN_PATH_FORMAT, attrSuffix, AppConfig.AesAssetBundleExtension);
                cutinLoader = ResourceManager.LoadAssetFile(path, null, OnDoneResource);
            }
            
            /// <summary>
            /// Completion callback passed to ResourceManager.LoadAssetFile. Done is set on failure
            /// too, so IsDone alone cannot tell success from failure, and IsError must also be
            /// checked.
            /// </summary>
            public void OnDoneResource(bool result, AesBaseFileLoader fileLoaders)
            {
                isDone = true;
                
                if(!result){
                    isError = true;
                }
            }
            
            /// <summary> リソースの解放を行う。</summary>
            public void Dispose()
            {
                // Calls Dispose(true) on the loader and clears the field, so a second call to
                // Dispose does nothing.
                if(cutinLoader != null)
                {
                    cutinLoader.Dispose(true);
                    cutinLoader = null;
                }
            }
            
            /// <summary> ロード済み判定。 </summary>
            public bool IsDone(){ return isDone; }

            /// <summary>
            /// リソースのロード失敗が起きたか？
            /// </summary>
            public bool IsError(){ return isError; }
            
            /// <summary> ロード済みのスプライトを取得する。</summary>
            public Texture2D GetImage()
            {
                // Reads the image straight from the loader, so it needs Load to have run. The
                // image means something only after OnDoneResource has reported success.
                return cutinLoader.GetImage();
            }
        }  
        
        /// <summary> 神格用に使用するリソースコレクション。</summary>
        public class GuardianResource
        {
            /// <summary>
            /// Runs two independent loads, the standing picture and the burst image, each with its
            /// own completion flag. A failure in either one sets the shared error flag.
            /// </summary>
            private AesBaseFileLoader standingLoader;
            private AesBaseFileLoader burstLoader;
            
            private bool isStandingDone = false;
            private bool isBurstDone = false;
            private bool isError = false;
            
            /// <summary> インスタンスを構築する。 </summary>
            public GuardianResource()
            {
            }
            
            /// <summary> 神格・神化演出のリソースのロードを行う。 </summary>
            /// <param name="guardianMngId"> 神格マスタ管理ID。</param>
            /// <param name="burstEffectId"> 神化情報・テクスチャ演出。</param>
            public void Load(int guardianMngId, int burstEffectId)
            {
                //----------------------
                // 立絵の画像
                string standingPath = string.Format(GUARDIAN_PATH_FORMAT, guardianMngId, guardianMngId, AppConfig.AesAssetBundleExtension);
                // D5 pads to five digits, so guardian id 34 gives guardian/j00034/standing_j00034
                // plus the extension.
                standingLoader = ResourceManager.LoadAssetFile(standingPath, null, OnDoneStandingResource);

                //----------------------
                // 神化バーストの画像
                string burstPath = string.Format(BURST_TEXTURE_PATH_FORMAT, burstEffectId, AppConfig.AesAssetBundleExtension);
                // The burst path has no padding, so effect id 101 gives
                // burst_skill/burst_skill_101 plus the extension. Both loads start at once and may
                // finish in either order.
                burstLoader = ResourceManager.LoadAssetFile(burstPath, null, OnDoneBurstResource);
            }
            
            public void OnDoneStandingResource(bool result, AesBaseFileLoader fileLoader)
            {
                // The flag is set on success and failure alike; IsDone needs both this callback
                // and OnDoneBurstResource to have run.
                isStandingDone = true;
                if(!result){ isError = true; }
            }

            public void OnDoneBurstResource(bool result, AesBaseFileLoader fileLoader)
            {
                isBurstDone = true;
                if(!result){ isError = true; }
            }

            /// <summary> リソースの解放を行う。</summary>
            public void Dispose()
            {
                if(standingLoader != null)
                {
                    standingLoader.Dispose(true);
                    standingLoader = null;
                }

                if(burstLoader != null)
                {
                    burstLoader.Dispose(true);
                    burstLoader = null;
                }
            }
            
            /// <summary> ロード済み判定。 </summary>
            public bool IsDone(){ return isStandingDone && isBurstDone ? true : false; }

            /// <summary> リソースのロード失敗が起きたか？ </summary>
            public bool IsError(){ return isError; }

            /// <summary> 立絵のロード済みスプライトを取得する。 </summary>
            public Texture2D GetStandingImage()
            {
                return standingLoader.GetImage();
            }

            /// <summary> 神化バーストのロード済みスプライトを取得する。 </summary>
            public Texture2D GetBurstImage()
            {
                return burstLoader.GetImage();
            }
        }

        /// <summary> スキル用に使用するリソースコレクション。</summary>
        public class SkillResource
        {
            /// <summary>
            /// Spine skeleton asset loaded synchronously from local resources. When the asset is
            /// not found it stays null and no texture load is started.
            /// </summary>
            public SkeletonDataAsset dataAsset;
            /// <summary>
            /// Set by OnDoneTexture when the asynchronous texture load finishes, and null before
            /// that.
            /// </summary>
            public Texture2D texture;

            private AesBaseFileLoader textureLoader;
            
            private bool isError = false;
            /// <summary>
            /// isDone starts true and is cleared only when a texture load actually starts. Records
            /// with no skeleton asset, and boost skills, therefore count as done at once and never
            /// hold back IsDoneResources.
            /// </summary>
            private bool isDone = true;
            
            /// <summary> コンストラクタ。 </summary>
            public SkillResource()
            {
            }

            /// <summary> スキルスキル演出のリソースのロードを行う。</summary>
            /// <param name="data"> 装備スキル／人奥義。</param>
            public void Load(PlayerSkillInfo.Data data)
            {
                string path;
                
                //--------------------
                // 人奥義なら共通リソースを使用する
                if(data.EquipmentType == PlayerSkillInfo.EQUIPMENT_TYPE_GENERATION)
                {
                    // Every generation record uses this one skeleton asset; only the texture
                    // differs, chosen by the suffix of EquipSkillAttribute.
                    path = SKELETON_ATTACK_DATA_PATH_PREFIX + "/" + GENERATION_SKELETON_NAME + ".asset";
                    dataAsset = ResourceManager.LoadLocalSkeletonDataAsseet(path);
                    if(dataAsset != null)
                    {
                        //--------------------
                        // 人奥義のテクスチャ用意
                        string attrSuffix = OmProjectSettings.GetAttributeSuffix(data.EquipSkillAttribute);
                        string texturePath = string.Format(GENERATION_SKILL_TEXTURE_PATH_FORMAT, attrSuffix, AppConfig.AesAssetBundleExtension);
                        textureLoader = ResourceManager.LoadAssetFile(texturePath, null, OnDoneTexture);
                        isDone = false;
                    }
                    // Returns whether or not the skeleton was found, so generation records never
                    // reach the boost check or the equipment path below.
                    return;
                }
                
                //--------------------
                // 奥義の再生なら、無条件にテクスチャは使用しないので何もしない
                if(SpineBoostPlayerSprite.IsBoostSkill(data)){
                    // isDone is already true from the field initializer. Setting it again keeps
                    // this record from holding back load polling.
                    isDone = true;
                    return;
                }
                
                //--------------------
                // 装備スキルのリソースを用意する
                path = SKELETON_ATTACK_DATA_PATH_PREFIX + "/" + string.Format(EQUIPMENT_SKELETON_NAME_FORMAT, data.EffectId) + ".asset";
                // D4 pads the effect id to four digits. EffectId 7 gives
                // Prefabs/Spine/Battle/AttackSkill/jusou_skill_0007_SkeletonData.asset, and 1000
                // gives jusou_skill_1000_SkeletonData.asset.
                dataAsset = ResourceManager.LoadLocalSkeletonDataAsseet(path);
                if(dataAsset != null)
                {
                    //--------------------
                    // 装備スキルのテクスチャ
                    string texturePath = string.Format(EQUIPMENT_SKILL_TEXTURE_PATH_FORMAT, data.EffectId, AppConfig.AesAssetBundleExtension);
                    textureLoader = ResourceManager.LoadAssetFile(texturePath, null, OnDoneTexture);
                    isDone = false;
                }
            }

            /// <summary> リソースの解放を行う。</summary>
            public void Dispose()
            {
                if(textureLoader != null)
                {
                    textureLoader.Dispose(true);
                    textureLoader = null;
                }
            }
            
            /// <summary> ロード済み判定。 </summary>
            public bool IsDone(){ return isDone; }

            /// <summary> リソースのロード失敗が起きたか？ </summary>
            public bool IsError(){ return isError; }
            
            /// <summary> テクスチャのリソースロードが完了した時のイベントハンドラ。 </summary>
            private void OnDoneTexture(bool result, AesBaseFileLoader fileLoader)
            {
                // The image is read before result is checked, so after a failure texture holds
                // whatever the loader returned. IsError is the flag that tells the two cases
                // apart.
                texture = textureLoader.GetImage();

                isDone = true;
                if(!result){
                    isError = true;
                }
            }            
        }


        //--------------------------------------------------------------------------------
        // プレイヤー所持スキルデータ本体
        //--------------------------------------------------------------------------------
        
        /// <summary>
        /// プレイヤー所持スキルデータ。
        /// </summary>
        public class Data
        {
            /// <summary> 攻撃スキルの攻撃対象が通常の最小ID。 </summary>
            private const int ATTACK_DEFAULT_SKILL_ID_START = 1;
            /// <summary> 攻撃スキルの攻撃対象が通常の最大ID。 </summary>
            private const int ATTACK_DEFAULT_SKILL_ID_END   = 999;
            /// <summary> 攻撃スキルの攻撃対象が遠距離の最小ID。 </summary>
            private const int ATTACK_LONG_RANGE_SKILL_ID_START = 1000;
            /// <summary> 攻撃スキルの攻撃対象が遠距離の最大ID。 </summary>
            private const int ATTACK_LONG_RANGE_SKILL_ID_END   = 1999;
            /// <summary> 攻撃専用特殊スキルの最小ID。 </summary>
            private const int ATTACK_SPECIAL_SKILL_ID_START = 5000;
            
            /// <summary> 装備パッシブ特性1。 </summary>
            public PlayerSkillInfo.PassiveData PassiveAbility1 = null;
            /// <summary> 装備パッシブ特性2。 </summary>
            public PlayerSkillInfo.PassiveData PassiveAbility2 = null;                        
            
            /// <summary> 属性カットインのリソース。 </summary>
            public PlayerSkillInfo.CutinAttributeResource CutinAttrResource;
            /// <summary> 神格のリソース。 </summary>
            public PlayerSkillInfo.GuardianResource GuardianResource;
            /// <summary> スキル演出のリソース。 </summary>
            public PlayerSkillInfo.SkillResource EffectResource;

            private Dictionary<string, object> cachJsonData = new Dictionary<string, object>();

            /// <summary> コンストラクタ。 </summary>
            public Data()
            {
                // Gives every new record working defaults: one motion atk_lv1, the weapon slot, a
                // Fire guardian attribute, single-enemy range and the standard cooldown from
                // DEFAULT_RECAST_MAX_SECONDS. Parse and the dummy builders then overwrite the
                // fields they need.
                ClearSkillMotionName();
                AddSkillMotionName("atk_lv1");
                PassiveAbility1 = null;
                PassiveAbility2 = null;
                GuardianId = 1;
                GuardianPositionY = 150f;
                EquipmentType = EQUIPMENT_TYPE_WEAPON;
                GuardianAttribute = OmProjectSettings.Attribute.Fire;
                Value = 1;
                Rank = 1;
                Level = 1;
                // This clears only the decrypted work list behind the EquipSkillMotionList getter,
                // not the encrypted list. The atk_lv1 entry added above stays, so a new record
                // starts with one motion.
                EquipSkillMotionList.Clear();
                EquipSkillId = 0;
                EquipSkillAttribute = OmProjectSettings.Attribute.None;
                EffectId = EFFECT_TYPE_DAMAGE_SINGLE_S;
                RecastCurrntSeconds = 0f;
                RecastMaxSeconds = DEFAULT_RECAST_MAX_SECONDS;
                RecastWaitSeconds = 0f;
                RangeType = RANGE_POP_ENEMY_SINGLE;
                IconId = 1;
                EfficacySeconds = 1f;
            }
            
            private string _aesGuardianId;
            /// <summary> 紐づけされている神格のID。 </summary>
            public int GuardianId
            {
                // Like the properties below, the value exists only as AesEncryptor ciphertext:
                // each set encrypts and each get decrypts. Compound updates such as -= therefore
                // decrypt and re-encrypt every time.
                get{ return (AesEncryptor.DecryptInt(_aesGuardianId)); }
                set{ _aesGuardianId = AesEncryptor.Encrypt(value); }
            }


            private string _aesGuardianPositionY;
            /// <summary> 紐づけされている神格の立ち絵調整用のY座標。 </summary>
            public float GuardianPositionY
            {
                get{ return (AesEncryptor.DecryptFloat(_aesGuardianPositionY)); }
                set{ _aesGuardianPositionY = AesEncryptor.Encrypt(value); }
            }

            private string _aesType;
            /// <summary>
            /// 装備スキル種別。
            /// EQUIPMENT_TYPE_なんとか。
            /// </summary>
            public int EquipmentType
            {
                get{ return (AesEncryptor.DecryptInt(_aesType)); }
                set{ _aesType = AesEncryptor.Encrypt(value); }
            }
            
            private string _aesAttribute;
            /// <summary> 紐づけされている神格の属性。 </summary>
            public OmProjectSettings.Attribute GuardianAttribute
            {
                get {
                    // The enum is stored as its integer value and cast back on read, so values
                    // outside the enum's named members still round-trip unchanged.
                    int v = AesEncryptor.DecryptInt(_aesAttribute);
                    return (OmProjectSettings.Attribute)v;
                }
                set {
                    int v = (int)value;
                    _aesAttribute = AesEncryptor.Encrypt(v);
                }
            }

            private string _aesSkillValue;
            /// <summary> 装備スキルにプレイヤーが登録したランク効果値。 </summary>
            public int Value
            {
                get{ return AesEncryptor.DecryptInt(_aesSkillValue); }
                set{ _aesSkillValue = AesEncryptor.Encrypt(value); }
            }
            
            private string _aesRank;
            /// <summary> 装備スキルのランク。 </summary>
            public int Rank
            {
                get{ return AesEncryptor.DecryptInt(_aesRank); }
                set{ _aesRank = AesEncryptor.Encrypt(value); }
            }

            private string _aesRarity;
            /// <summary> 装備スキルのレア度。 </summary>
            public int Rarity
            {
                get{ return AesEncryptor.DecryptInt(_aesRarity); }
                set{ _aesRarity = AesEncryptor.Encrypt(value); }
            }

            private string _aesLevel;
            /// <summary> 紐づけされている神格のレベル。</summary>
            public int Level
            {
                get{ return AesEncryptor.DecryptInt(_aesLevel); }
                set{ _aesLevel = AesEncryptor.Encrypt(value); }
            }
            
            private string _aesEquipSkillId;
            /// <summary> 装備スキルのマスタ管理ID。 </summary>
            public int EquipSkillId
            {
                get{ return AesEncryptor.DecryptInt(_aesEquipSkillId); }
                set{ _aesEquipSkillId = AesEncryptor.Encrypt(value); }
            }
            
            private string _aesEquipSkillAttribute;
            /// <summary>
            /// 装備スキル属性。
            /// 神格属性とは異なる。
            /// </summary>
            public OmProjectSettings.Attribute EquipSkillAttribute
            {
                // Stored the same way as GuardianAttribute but independent of it.
                // RemakeGenerationAnimations, the generation texture and the generation cache key
                // read this attribute, not the guardian attribute.
                get { return (OmProjectSettings.Attribute)AesEncryptor.DecryptInt(_aesEquipSkillAttribute); }
                set { _aesEquipSkillAttribute = AesEncryptor.Encrypt((int)value); }
            }

            /// <summary>
            /// 暗号化済みの装備スキルモーション名リスト。
            /// </summary>
            private List<string> aesEquipSkillMotionList = new List<string>();

            /// <summary>
            /// 作業用の装備スキルモーション名リスト。
            /// </summary>
            private List<string> workEquipSkillMotionList = new List<string>();

            /// <summary>
            /// 装備スキルモーション名前リスト。
            /// </summary>
            public List<string> EquipSkillMotionList
            {
                get
                {
                    // Rebuilds the shared work list from the encrypted list on every read and
                    // returns the same list object each time. A caller holding a reference sees it
                    // change on the next read, and edits to it never reach the stored names. Null
                    // or empty ciphertext is skipped, and trailing NUL characters are stripped
                    // from each decrypted name.
                    workEquipSkillMotionList.Clear();
                    foreach (string aesName in aesEquipSkillMotionList)
                    {
                        if (string.IsNullOrEmpty(aesName))
                            continue;
                        
                        string name = AesEncryptor.DecryptString(aesName);
                        string str = name.TrimEnd('\0');
                        workEquipSkillMotionList.Add(str);
                    }
                    return workEquipSkillMotionList;
                }
            }
            
            public void ClearSkillMotionName()
            {
                aesEquipSkillMotionList.Clear();
            }
            
            /// <summary>
            /// Encrypts before storing. Names added here come back from EquipSkillMotionList in the
            /// order they were added.
            /// </summary>
            public void AddSkillMotionName(string name)
            {
                string encoded = AesEncryptor.Encrypt(name);
                aesEquipSkillMotionList.Add(encoded);
            }

            private string _aesEffectNumber;
            /// <summary> スキル演出番号。 </summary>
            public int EffectId
            {
                get{ return AesEncryptor.DecryptInt(_aesEffectNumber); }
                set{ _aesEffectNumber = AesEncryptor.Encrypt(value); }
            }


            /// <summary>
            /// Animation numbers for generation skills. The list starts as [0], and
            /// RemakeGenerationAnimations clears and refills it.
            /// </summary>
            public List<int> EffectAnimationNumberList = new List<int>{ 0 };

            private string _aesEfficacySeconds;
            /// <summary> 標準の効果持続秒数。 </summary>
            public float EfficacySeconds
            {
                get{ return AesEncryptor.DecryptFloat(_aesEfficacySeconds); }
                set{ _aesEfficacySeconds = AesEncryptor.Encrypt(value); }
            }            

            private string _aesRecastCurrentSeconds;
            /// <summary> 現在発動リキャストまでの秒数。 </summary>
            public float RecastCurrntSeconds
            {
                // Remaining cooldown. It counts down from RecastMaxSeconds after StartRecastTime
                // and rests at 0 when the skill is ready.
                get{ return AesEncryptor.DecryptFloat(_aesRecastCurrentSeconds); }
                set{ _aesRecastCurrentSeconds = AesEncryptor.Encrypt(value); }
            }

            private string _aesRecasMaxSeconds;
            /// <summary> 標準の発動リキャストまでの秒数。 </summary>
            public float RecastMaxSeconds
            {
                get{ return AesEncryptor.DecryptFloat(_aesRecasMaxSeconds); }
                set{ _aesRecasMaxSeconds = AesEncryptor.Encrypt(value); }
            }
            
            private string _aesRecastWaitSeconds;
            /// <summary> 標準の発動待機秒数。 </summary>
            public float RecastWaitSeconds
            {
                // Pre-cast delay. While it is above 0, UpdateRecastTime leaves the cooldown
                // untouched.
                get{ return AesEncryptor.DecryptFloat(_aesRecastWaitSeconds); }
                set{ _aesRecastWaitSeconds = AesEncryptor.Encrypt(value); }
            }
            
            private string _aesRangeType;
            /// <summary> スキルの効果範囲。 </summary>
            public int RangeType
            {
                get{ return AesEncryptor.DecryptInt(_aesRangeType); }
                set{ _aesRangeType = AesEncryptor.Encrypt(value); }
            }
            
            private string _aesIconId;
            /// <summary> 使用時のスキルアイコンID。</summary>
            public int IconId
            {
                get{ return AesEncryptor.DecryptInt(_aesIconId); }
                set{ _aesIconId = AesEncryptor.Encrypt(value); }
            }

            /// <summary> 神化情報を作成する。 </summary>
            /// <param name="id">バースト演出ID。</param>
            /// <param name="effectId">テクスチャ演出ID。</param>
            public void CreateBurstSkill(int id, int effectId, string motionName = null)
            {
                // Burst data is created on the first call; later calls update the existing object
                // instead of replacing it.
                if(burstSkillData == null){
                    burstSkillData = new PlayerSkillInfo.BurstSkillData();
                }
                
                // バースト演出、テクスチャ演出ＩＤ
                if(id > 0){
                    // An id of 0 or less keeps the current Id, which is 1 on a fresh
                    // BurstSkillData. The effect id is stored on every call.
                    burstSkillData.Id = id;
                }
                burstSkillData.EffectId = effectId;
                
                if(!string.IsNullOrEmpty(motionName)){
                    // The name uses the Id as it is now, so a skipped id still contributes the
                    // earlier value: CreateBurstSkill(0, 4, "atk") on fresh data gives
                    // th_atk_00001. A null or empty motionName leaves MotionName unchanged.
                    burstSkillData.MotionName = string.Format("th_{0}_{1:D5}", motionName, burstSkillData.Id);
                }                
            }
            
            
            /// <summary>
            /// Stays null until CreateBurstSkill runs, or Parse finds a burst_skill dictionary.
            /// While it is null, the Burst* properties below return 1 or an empty string and ignore
            /// sets.
            /// </summary>
            public PlayerSkillInfo.BurstSkillData burstSkillData = null;
            
            /// <summary> 神化情報・テクスチャ演出。 </summary>
            public int BurstSkillEffectId
            {
                get{ return burstSkillData == null ? 1 : burstSkillData.EffectId; }
                set{ if(burstSkillData != null) burstSkillData.EffectId = value; }
            }

            /// <summary> 神化情報・パワー。 </summary>
            public int BurstPower
            {
                get{ return burstSkillData == null ? 1 : burstSkillData.Power; }
                set{ if(burstSkillData != null) burstSkillData.Power = value; }
            }

            /// <summary> 神化情報・モーション名。 </summary>
            public string BurstSkillMotionName
            {
                get{ return burstSkillData == null ? string.Empty : burstSkillData.MotionName; }
                set{ if(burstSkillData != null) burstSkillData.MotionName = value; }
            }

            /// <summary> データの複製を作成する。 </summary>
            public PlayerSkillInfo.Data Clone()
            {
                // Copies the scalar fields through their properties, so each value is decrypted
                // and re-encrypted. The current cooldown, pre-cast wait, GuardianPositionY and the
                // three resource references are not copied, so the copy has constructor values and
                // null references.
                PlayerSkillInfo.Data clsPlayerSkill = new PlayerSkillInfo.Data();
                
                clsPlayerSkill.EquipmentType = this.EquipmentType;
                clsPlayerSkill.GuardianAttribute = this.GuardianAttribute;
                clsPlayerSkill.GuardianId = this.GuardianId;
                clsPlayerSkill.Rank = this.Rank;
                clsPlayerSkill.Rarity = this.Rarity;
                clsPlayerSkill.Level = this.Level;
                clsPlayerSkill.EquipSkillId = this.EquipSkillId;
                clsPlayerSkill.EquipSkillAttribute = this.EquipSkillAttribute;
                clsPlayerSkill.EffectId = this.EffectId;
                clsPlayerSkill.Value = this.Value;
                clsPlayerSkill.RecastMaxSeconds = this.RecastMaxSeconds;
                clsPlayerSkill.RangeType = this.RangeType;
                clsPlayerSkill.EfficacySeconds = this.EfficacySeconds;
                clsPlayerSkill.IconId = this.IconId;
                clsPlayerSkill.Value = this.Value;
                
                // Encrypted motion names are appended as stored, without being decrypted.
                foreach (var name in aesEquipSkillMotionList)
                {
                    clsPlayerSkill.aesEquipSkillMotionList.Add(name);
                }
                // Runs for every slot type, so even non-generation copies get an
                // EffectAnimationNumberList computed from attribute, level and range.
                clsPlayerSkill.RemakeGenerationAnimations();
                
                if(this.PassiveAbility1 != null){
                    // Passive and burst data are cloned rather than shared, so editing the copy
                    // leaves the source untouched.
                    clsPlayerSkill.PassiveAbility1 = this.PassiveAbility1.Clone();
                }
                if(this.PassiveAbility2 != null){
                    clsPlayerSkill.PassiveAbility2 = this.PassiveAbility2.Clone();
                }
                if(this.burstSkillData != null){
                    clsPlayerSkill.burstSkillData = this.burstSkillData.Clone();
                }
                
                return clsPlayerSkill;
            }

            /// <summary> プレイヤー所持スキル情報を取込む。 </summary>
            /// <param name="jsonData">クライアントAPI結果から対象スキルのemement_のスキルを指定する。</param>
            public void Parse(int equipmentType, System.Collections.IDictionary jsonData)
            {
                // Missing keys fall back to the defaults passed to TryGetValueJ, mostly 1.
                // Equipment fields change only when an equipment_skill dictionary is present;
                // without it the constructor defaults remain, including the atk_lv1 motion.
                EquipmentType = equipmentType;
                GuardianAttribute = (OmProjectSettings.Attribute)jsonData.TryGetValueJ("attribute", 1);
                GuardianId = jsonData.TryGetValueJ("guardian_id", 1);
                Rank = jsonData.TryGetValueJ("rank", 1);
                Rarity = jsonData.TryGetValueJ("rarity", 1);
                Level = jsonData.TryGetValueJ("lv", 1);
                
                if(jsonData.Contains("equipment_skill"))
                {
                    System.Collections.IDictionary equipmentDictionary = jsonData.TryGetValueJ<System.Collections.IDictionary>("equipment_skill", null);
                    if(equipmentDictionary != null)
                    {
                        // A missing id falls back to EFFECT_TYPE_DAMAGE_SINGLE_S (1000). The
                        // integer cooldown is widened to float when stored in RecastMaxSeconds.
                        EquipSkillId = equipmentDictionary.TryGetValueJ("id", EFFECT_TYPE_DAMAGE_SINGLE_S);
                        EquipSkillAttribute = (OmProjectSettings.Attribute)equipmentDictionary.TryGetValueJ("attribute", 1);
                        EffectId = equipmentDictionary.TryGetValueJ("effect_id", 1);
                        Value = equipmentDictionary.TryGetValueJ("rank_power", 1);
                        RecastMaxSeconds = equipmentDictionary.TryGetValueJ("cooldown", 1);
                        RangeType = equipmentDictionary.TryGetValueJ("range_type", 1);
                        EfficacySeconds = equipmentDictionary.TryGetValueJ("seconds", 1f);
                        IconId = equipmentDictionary.TryGetValueJ("icon_id", 1);
                        aesEquipSkillMotionList.Clear();
                        string motion = equipmentDictionary.TryGetValueJ("motion", string.Empty);
                        // The comma-separated motion string replaces the list cleared above, with
                        // one encrypted entry per piece; cast_start,cast_loop gives two entries.
                        string[] motionNames = motion.Split(',');
                        foreach (string motionName in motionNames) 
                        {
                            string aesName = AesEncryptor.Encrypt(motionName);
                            aesEquipSkillMotionList.Add(aesName);
                        }
                        // Only generation records rebuild their animation numbers here. The
                        // rebuild comes after EquipSkillAttribute, RangeType and Level have all
                        // been read, because it depends on them.
                        if (EquipmentType == PlayerSkillInfo.EQUIPMENT_TYPE_GENERATION) {
                            RemakeGenerationAnimations();
                        }
                    }
                }

                // Passives and burst data are replaced only when their dictionaries are present.
                // Calling Parse again on the same record keeps an earlier passive if the new JSON
                // lacks it.
                System.Collections.IDictionary dict = jsonData.TryGetValueJ<System.Collections.IDictionary>("passive_1", null);
                if(dict != null)
                {
                    PassiveAbility1 = new PlayerSkillInfo.PassiveData();
                    PassiveAbility1.Parse(dict);
                }

                dict = jsonData.TryGetValueJ<System.Collections.IDictionary>("passive_2", null);
                if(dict != null)
                {
                    PassiveAbility2 = new PlayerSkillInfo.PassiveData();
                    PassiveAbility2.Parse(dict);
                }
                
                if(jsonData.Contains("burst_skill"))
                {
                    dict = jsonData.TryGetValueJ<System.Collections.IDictionary>("burst_skill", null);
                    if(dict != null)
                    {
                        burstSkillData = new BurstSkillData();
                        burstSkillData.Parse(dict);
                    }
                }
            }
            
            /// <summary>
            /// 標準攻撃のスキルかを判断する。
            /// </summary>
            public bool IsAttackType()
            {
                // 通常攻撃スキルがセットされている
                if( (EquipSkillId >= ATTACK_DEFAULT_SKILL_ID_START  && EquipSkillId <= ATTACK_DEFAULT_SKILL_ID_END) ||   // 攻撃スキル
                    (EquipSkillId >= ATTACK_LONG_RANGE_SKILL_ID_START  && EquipSkillId <= ATTACK_LONG_RANGE_SKILL_ID_END) ||   // 攻撃スキル（遠距離）
                    (EquipSkillId >= ATTACK_SPECIAL_SKILL_ID_START)     // 攻撃専用特殊スキル
                ){
                    // The ranges are 1..999, 1000..1999 and 5000 upward. An id of 0 (the
                    // constructor default), negative ids and 2000..4999 give false. For example,
                    // 1012 returns true and 3042 returns false.
                    return (true);
                }
                return (false);
            }
            
            /// <summary>
            /// 遠距離攻撃モーションかを判断する。
            /// </summary>
            public bool IsLongRangeAttackType()
            {
                // 人奥義
                if(EquipmentType == EQUIPMENT_TYPE_GENERATION)
                {
                    // Generation records count as long range whatever their EquipSkillId. For
                    // other slots only 1000..1999 qualifies, so ids of 5000 and above return false
                    // here.
                    return (true);
                }
                
                // 通常攻撃スキルがセットされている
                if( (EquipSkillId >= ATTACK_LONG_RANGE_SKILL_ID_START  && EquipSkillId <= ATTACK_LONG_RANGE_SKILL_ID_END))   // 攻撃スキル（長距離）
                {
                    return (true);
                }
                return (false);
            }
            
            /// <summary> 人奥義かを判断する。 </summary>
            public bool IsGenerationSkill()
            {
                return (EquipmentType == EQUIPMENT_TYPE_GENERATION) ? true : false;
            }

            /// <summary>
            /// 人奥義の演出番号を作り直す。
            /// 属性×単体／全体分を算出する。
            /// </summary>
            public void RemakeGenerationAnimations()
            {
                // Produces two consecutive numbers from a block of four: the first pair for
                // single-enemy range and the second pair for every other range. Fire at Level 3
                // with RangeType 2 gives iStart 8 and the list [10, 11]. None uses the fixed block
                // starting at 16, and any other attribute leaves the list empty.
                int iStart = 0;
                EffectAnimationNumberList.Clear();
                switch(EquipSkillAttribute)
                {
                case OmProjectSettings.Attribute.Fire:
                case OmProjectSettings.Attribute.Water:
                case OmProjectSettings.Attribute.Wood:
                case OmProjectSettings.Attribute.Metal:
                case OmProjectSettings.Attribute.Earth:
                    iStart = (Level-1)*4; // 1:0  2:4  3:8  4:12  5:16
                    if(RangeType == RANGE_POP_ENEMY_SINGLE){
                        EffectAnimationNumberList.Add(iStart + 0);
                        EffectAnimationNumberList.Add(iStart + 1);
                    }else{
                        EffectAnimationNumberList.Add(iStart + 2);
                        EffectAnimationNumberList.Add(iStart + 3);
                    }
                    break;
                    
                case OmProjectSettings.Attribute.None:
                    // 無属性
                    iStart = 16;
                    if(RangeType == RANGE_POP_ENEMY_SINGLE){
                        EffectAnimationNumberList.Add(iStart + 0);
                        EffectAnimationNumberList.Add(iStart + 1);
                    }else{
                        EffectAnimationNumberList.Add(iStart + 2);
                        EffectAnimationNumberList.Add(iStart + 3);
                    }                    
                    break;
                    
                default:break;
                }
            }            
            
            /// <summary> 装備スキル名を取得する。 </summary>
            public string GetEquipSkillName()
            {
                string strName = string.Empty;
                
                OmGlobalValues instance = OmGlobalValues.GetInstance();
                // Generation records look their name up in the PersonAbility table and every other
                // record in EquipmentSkill, both keyed by EquipSkillId as a string.
                if(EquipmentType == PlayerSkillInfo.EQUIPMENT_TYPE_GENERATION) {
                    strName = instance.GetParamNameById(OmGlobalValues.ParamType.PersonAbility, EquipSkillId.ToString() );
                }else{
                    strName = instance.GetParamNameById(OmGlobalValues.ParamType.EquipmentSkill, EquipSkillId.ToString() );
                }

                return (strName);
            }
                  
            /// <summary> 装備スキルモーション名を取得する。 </summary>
            public string GetEquipMotionNames()
            {
                string strName = string.Empty;
                
                // Every name is followed by a comma, including the last one. [cast_start,
                // cast_loop] gives cast_start,cast_loop, and an empty list gives an empty string.
                foreach(string motionName in EquipSkillMotionList){
                    strName += motionName + ",";
                }
                return strName;
            }            
            
            /// <summary> 複数対象に効果を発揮するスキルなら真を返す。 </summary>
            public bool IsTargetGroup()
            {
                // True only for RANGE_POP_ENEMY_GROUP and RANGE_PARTY. IsTargetMyself and
                // IsTargetEnemy below test RANGE_MYSELF and RANGE_POP_ENEMY_SINGLE, so each of the
                // four range constants matches exactly one of the three tests.
                switch(RangeType)
                {
                case PlayerSkillInfo.RANGE_POP_ENEMY_GROUP:
                case PlayerSkillInfo.RANGE_PARTY:
                    return (true);
                
                default:break;
                }
                
                return (false);
            }
            
            /// <summary> 自分に効果を発揮するスキルなら真を返す。 </summary>
            public bool IsTargetMyself()
            {
                switch(RangeType)
                {
                case PlayerSkillInfo.RANGE_MYSELF:
                    return (true);

                default:break;
                }

                return (false);
            }

            /// <summary> 単体攻撃のスキルなら真を返す。 </summary>
            public bool IsTargetEnemy()
            {
                switch(RangeType)
                {
                case PlayerSkillInfo.RANGE_POP_ENEMY_SINGLE:
                    return (true);

                default:break;
                }
                
                return (false);              
            }
            
            /// <summary> 効果範囲Typeに合わせて再生位置を取得する。 </summary>
            public Vector3 GetTargetGroupPosition()
            {
                // RANGE_MYSELF, RANGE_POP_ENEMY_SINGLE and any unknown value fall through to
                // Vector3.zero.
                switch(RangeType)
                {
                case PlayerSkillInfo.RANGE_PARTY:
                    return (EFFECT_POSITION_PARTY);
                
                case PlayerSkillInfo.RANGE_POP_ENEMY_GROUP:
                    return (EFFECT_POSITION_ENEMY_GROUP);
                
                default:break;
                }

                return(Vector3.zero);
            }            
            
            /// <summary> 人奥義の表示開始アニメーション名を取得する。 </summary>
            public string GetBeginAnimationName()
            {
                // Returns a name only for generation records whose EffectId is 1 through 6. Any
                // other id leaves type and target at 0 and yields an empty string. For example,
                // EffectId 4 gives type 2 and target 2, so the result is hiden_2_2_begin.
                if(EquipmentType == PlayerSkillInfo.EQUIPMENT_TYPE_GENERATION)
                {
                    int type = 0, target = 0;
                    this.GetGenerationAnimationInfo(ref type, ref target);
                    if(type != 0 && target != 0){
                        return string.Format(GENERATION_ANIM_BEGIN_FORMAT, type, target);
                    }
                }
                
                return (string.Empty);
            }

            /// <summary> 人奥義の表示終了アニメーション名を取得する。 </summary>
            public string GetFinishAnimationName()
            {
                // Uses the same lookup as GetBeginAnimationName with the finish format; EffectId 1
                // gives hiden_1_1_finish.
                if(EquipmentType == PlayerSkillInfo.EQUIPMENT_TYPE_GENERATION)
                {
                    int type = 0, target = 0;
                    this.GetGenerationAnimationInfo(ref type, ref target);
                    if(type != 0 && target != 0){
                        return string.Format(GENERATION_ANIM_FINISH_FORMAT, type, target);
                    }
                }
                return (string.Empty);
            }

            // 人奥義のアニメーション種別と対象を演出番号から決定する
            private void GetGenerationAnimationInfo(ref int type, ref int target)
            {
                // Maps EffectId 1..6 to an animation type and a target range, with odd ids
                // targeting a single enemy and even ids the group. Other ids leave the ref
                // arguments untouched, so callers start them at 0 and treat 0 as no match.
                switch(EffectId)
                {
                case EFFECT_TYPE_GENERATION_ATTRIBUTE_SINGLE_S:
                    type = GENERATION_ANIM_ATTRIBUTE;
                    target  = RANGE_POP_ENEMY_SINGLE; // 単体
                    break;
                        
                case EFFECT_TYPE_GENERATION_ATTRIBUTE_ALL_S:
                    type = GENERATION_ANIM_ATTRIBUTE;
                    target  = RANGE_POP_ENEMY_GROUP; // 全体
                    break;
                        
                case EFFECT_TYPE_GENERATION_ATTRIBUTE_SINGLE_L:
                    type = GENERATION_ANIM_MIX;
                    target  = RANGE_POP_ENEMY_SINGLE; // 単体
                    break;
                        
                case EFFECT_TYPE_GENERATION_ATTRIBUTE_ALL_L:
                    type = GENERATION_ANIM_MIX;
                    target  = RANGE_POP_ENEMY_GROUP; // 全体
                    break;

                case EFFECT_TYPE_GENERATION_MIX_SINGLE:
                    type = 3;
                    target  = RANGE_POP_ENEMY_SINGLE; // 単体
                    break;
                        
                case EFFECT_TYPE_GENERATION_MIX_ALL:
                    type = 3;
                    target  = RANGE_POP_ENEMY_GROUP; // 全体
                    break;
                                            
                default:break;
                }
            }
            
            /// <summary> 発動リキャストパラメータを初期化する。 </summary>
            public void ResetParams()
            {
                // Only the running timers are cleared; RecastMaxSeconds keeps its parsed value.
                this.RecastCurrntSeconds = 0;
                this.RecastWaitSeconds = 0;
            }

            /// <summary> パラメータを更新する。 </summary>
            public void UpdateRecastTime()
            {
                float delta = UnityEngine.Time.deltaTime;
                
                //--------------------
                // 発動待機パラメータを更新する
                if(RecastWaitSeconds > 0)
                {
                    // The pre-cast wait is spent first; while it stays above 0 the method returns
                    // and the cooldown is frozen. On the frame the wait reaches 0 it is clamped to
                    // 0, and the cooldown starts counting in that same frame. For example, a wait
                    // of 0.01 with a delta of 0.016 clamps to 0, and the cooldown also drops by
                    // 0.016.
                    RecastWaitSeconds -= delta;
                    if(RecastWaitSeconds <= 0)
                    {
                        RecastWaitSeconds = 0;
                    }else{
                        return;
                    }
                }
                
                //--------------------
                // 発動リキャストパラメータを更新する
                if(RecastCurrntSeconds > 0)
                {
                    // Clamped at 0 so the remaining cooldown, and with it GetRecastPercent, does
                    // not go below zero.
                    RecastCurrntSeconds -= delta;
                    if(RecastCurrntSeconds <= 0)
                    {
                        RecastCurrntSeconds = 0;
                    }
                }
            }
            
            /// <summary>
            /// リキャスト時間リセット
            /// </summary>
            public void StartRecastTime()
            {
                // Starts a cycle: the full cooldown plus DEFAULT_RECAST_WAIT_TIME (1 second) of
                // pre-cast wait, during which UpdateRecastTime holds the cooldown at its maximum.
                RecastCurrntSeconds = RecastMaxSeconds;
                RecastWaitSeconds = DEFAULT_RECAST_WAIT_TIME;
            }

            /// <summary> 現在発動リキャストまでの、現在時間／標準時間の割合を取得する。 </summary>
            public float GetRecastPercent()
            {
                // Gives the remaining share of the cooldown in percent: 100 just after
                // StartRecastTime, 50 with 2.5 of 5 seconds left, and 0 once the skill is ready.
                return (RecastCurrntSeconds / RecastMaxSeconds * 100f);
            }

            /// <summary>
            /// 神格のデフォルト装備アイコンを読み込む
            /// </summary>
            /// <returns>The guardian default icon.</returns>
            public AesBaseFileLoader LoadGuardianDefaultIcon()
            {
                // GuardianId 34 in the head slot (2) gives guardian/j00034/ability_2_btn_j00034
                // plus the extension. The loader goes into no cache, so DisposeResources does not
                // release it and the caller holds the only reference kept here.
                string path = String.Format("guardian/j{0:D5}/ability_{1}_btn_j{2:D5}{3}", GuardianId, EquipmentType, GuardianId, AppConfig.AesAssetBundleExtension);
                AesBaseFileLoader loader = ResourceManager.LoadAssetFile(path);
                
                return loader;
            }
            
            /// <summary>
            /// バーストゲージに表示する
            /// </summary>
            /// <returns>The guardian gauge icon.</returns>
            public AesBaseFileLoader LoadGuardianGaugeIcon()
            {
                // Builds the same path as the default icon with btn_g in place of btn, and the
                // returned loader likewise stays with the caller.
                string path = String.Format("guardian/j{0:D5}/ability_{1}_btn_g_j{2:D5}{3}", GuardianId, EquipmentType, GuardianId, AppConfig.AesAssetBundleExtension);
                AesBaseFileLoader loader = ResourceManager.LoadAssetFile(path);
                
                return loader;
            }

            /// <summary>
            /// 立ち絵を読み込む
            /// </summary>
            /// <returns>The guardian standing image.</returns>
            public AesBaseFileLoader LoadGuardianStandingImage()
            {
                // Uses the same standing-picture path as GuardianResource.Load, but starts a
                // separate, uncached load on every call.
                string path = string.Format(GUARDIAN_PATH_FORMAT, GuardianId, GuardianId, AppConfig.AesAssetBundleExtension);
                AesBaseFileLoader loader = ResourceManager.LoadAssetFile(path);
                
                return loader;
            }
            
            /// <summary> 紐づいた神格の名称を取得する。 </summary>
            /// <returns>紐づいた神格の名称。</returns>
            public string GetGuardianName()
            {
                string strName = OmGlobalValues.GetInstance().GetParamNameById(OmGlobalValues.ParamType.Guardian, GuardianId.ToString() );
                return strName;
            }
            
            /// <summary>
            /// 神化バーストの名称を取得する。
            /// </summary>
            public string GetGuardianBurstName()
            {
                int index = 3;
                // Reads the string at column index 3 of the guardian's parameter entry, instead of
                // the name lookup that GetGuardianName uses.
                string strName = OmGlobalValues.GetInstance().GetParamStringAtById(OmGlobalValues.ParamType.Guardian, GuardianId.ToString(), index );
                return strName;
            }
        }
        
        /// <summary>
        /// 神化情報
        /// </summary>
        public class BurstSkillData
        {
            /// <summary>
            /// Every field is kept encrypted, and while a field is null or empty its getter returns
            /// 1, or an empty string for the motion name.
            /// </summary>
            private string _aesId;
            private string _aesEffectId;
            private string _aesPower;
            private string _aesRangeType;
            private string _aesSeconds;
            private string _aesType;            
            private string _aesMotion;
            
            /// <summary>
            /// MotionName starts as th_atk_lv1, so burst data created by CreateBurstSkill without a
            /// motion name keeps that value.
            /// </summary>
            public BurstSkillData()
            {
                Id = 1;
                EffectId = 1;
                Power = 0;
                RangeType = 1;
                Seconds = 1;
                Type = 1;
                MotionName = "th_atk_lv1";
            }
            
            public int Id
            {
                get {
                    if(string.IsNullOrEmpty(_aesId)) return 1;
                    return AesEncryptor.DecryptInt(_aesId);
                }
                set{ _aesId = AesEncryptor.Encrypt(value); }
            }
            
            public int EffectId
            {
                get {
                    if(string.IsNullOrEmpty(_aesEffectId)) return 1;
                    return AesEncryptor.DecryptInt(_aesEffectId);
                }
                set{ _aesEffectId = AesEncryptor.Encrypt(value); }
            }
            
            public int Power
            {
                get {
                    if(string.IsNullOrEmpty(_aesPower)) return 1;
                    return AesEncryptor.DecryptInt(_aesPower);
                }
                set{ _aesPower = AesEncryptor.Encrypt(value); }
            }
            
            public int RangeType
            {
                get {
                    if(string.IsNullOrEmpty(_aesRangeType)) return 1;
                    return AesEncryptor.DecryptInt(_aesRangeType);
                }
                set{ _aesRangeType = AesEncryptor.Encrypt(value); }
            }
            
            public int Seconds
            {
                get {
                    if(string.IsNullOrEmpty(_aesSeconds)) return 1;
                    return AesEncryptor.DecryptInt(_aesSeconds);
                }
                set{ _aesSeconds = AesEncryptor.Encrypt(value); }
            }
            
            public int Type
            {
                get {
                    if(string.IsNullOrEmpty(_aesType)) return 1;
                    return AesEncryptor.DecryptInt(_aesType);
                }
                set{ _aesType = AesEncryptor.Encrypt(value); }
            }            

            public string MotionName
            {
                get{
                    if(string.IsNullOrEmpty(_aesMotion)) return string.Empty;
                    string s = AesEncryptor.DecryptString(_aesMotion);
                    string ss = s.TrimEnd('\0');
                    return ss;
                }
                set{ _aesMotion = AesEncryptor.Encrypt(value); }
            }

            /// <summary>
            /// 神化情報を複製を作成する。
            /// </summary>
            /// <returns>The clone.</returns>
            public PlayerSkillInfo.BurstSkillData Clone()
            {
                // Copies through the properties, so each value is decrypted and re-encrypted into
                // the new object; string.Copy gives the motion name its own string instance.
                return new PlayerSkillInfo.BurstSkillData {
                    Id = this.Id,
                    EffectId = this.EffectId,
                    Power = this.Power,
                    RangeType = this.RangeType,
                    Seconds = this.Seconds,
                    Type = this.Type,
                    MotionName = string.Copy(this.MotionName)
                };
            }
            
            public void Parse(System.Collections.IDictionary json)
            {
                // Missing keys fall back to 1, Power included, even though the constructor starts
                // Power at 0.
                Id          = json.TryGetValueJ("id", 1);
                EffectId    = json.TryGetValueJ("effect_id", 1);
                Power       = json.TryGetValueJ("power", 1);
                RangeType   = json.TryGetValueJ("range_type", 1);
                Seconds     = json.TryGetValueJ("seconds", 1);
                Type        = json.TryGetValueJ("type", 1);
                // The server motion gets the th_ prefix: atk_lv1 becomes th_atk_lv1, and a missing
                // motion becomes just th_. Unlike CreateBurstSkill, no id suffix is added.
                MotionName  = "th_" + json.TryGetValueJ("motion", string.Empty);
            }
        }
        
        /// <summary> 所持パッシブスキル </summary>
        public class PassiveData
        {
            /// <summary>
            /// Uses the same storage scheme as BurstSkillData: values exist only as ciphertext, and
            /// a getter returns 1 for a field that was never set.
            /// </summary>
            private string _aesId;
            private string _aesPower;
            private string _aesRangeType;
            private string _aesRank;
            private string _aesType;           

            /// <summary> コンストラクタ。 </summary>
            public PassiveData()
            {
                Id = 1;
                Power = 0;
                RangeType = 1;
                Rank = 1;
                Type = 1;
            }

            /// <summary> 一意の管理ID。 </summary>
            public int Id
            {
                get {
                    if(string.IsNullOrEmpty(_aesId)) return 1;
                    return AesEncryptor.DecryptInt(_aesId);
                }
                set{ _aesId = AesEncryptor.Encrypt(value); }
            }
            
            /// <summary> 効果のパワー(計算に直接使用する値)。 </summary>
            public int Power
            {
                get {
                    if(string.IsNullOrEmpty(_aesPower)) return 1;
                    return AesEncryptor.DecryptInt(_aesPower);
                }
                set{ _aesPower = AesEncryptor.Encrypt(value); }
            }
            
            /// <summary> 効果範囲区分。 </summary>
            public int RangeType
            {
                get {
                    if(string.IsNullOrEmpty(_aesRangeType)) return 1;
                    return AesEncryptor.DecryptInt(_aesRangeType);
                }
                set{ _aesRangeType = AesEncryptor.Encrypt(value); }
            }
            
            /// <summary> 標準の効果値。 </summary>
            public int Rank
            {
                get {
                    if(string.IsNullOrEmpty(_aesRank)) return 1;
                    return AesEncryptor.DecryptInt(_aesRank);
                }
                set{ _aesRank = AesEncryptor.Encrypt(value); }
            }
            
            /// <summary> パッシブ効果区分</summary>
            public int Type
            {
                get {
                    if(string.IsNullOrEmpty(_aesType)) return 1;
                    return AesEncryptor.DecryptInt(_aesType);
                }
                set{ _aesType = AesEncryptor.Encrypt(value); }
            }

            /// <summary> データの複製を作成する。</summary>
            public PlayerSkillInfo.PassiveData Clone()
            {
                // Builds an independent copy, so Data.Clone never leaves two records sharing one
                // passive object.
                return new PlayerSkillInfo.PassiveData {
                    Id = this.Id,
                    Power = this.Power,
                    RangeType = this.RangeType,
                    Rank = this.Rank,
                    Type = this.Type
                };
            }
            
            /// <summary>
            /// Every field is overwritten, and missing keys become 1. A passive parsed from JSON
            /// without a power key therefore has Power 1, not the constructor's 0.
            /// </summary>
            public void Parse(System.Collections.IDictionary json)
            {
                Id          = json.TryGetValueJ("id", 1);
                Power       = json.TryGetValueJ("power", 1);
                RangeType   = json.TryGetValueJ("range_type", 1);
                Rank        = json.TryGetValueJ("rank", 1);
                Type        = json.TryGetValueJ("type", 1);
            }
        }
    }
}
