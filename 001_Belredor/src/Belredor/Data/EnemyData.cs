/*
 * Describes one battle enemy: its stats, scale class, hit box, damage affinities, buff/debuff
 * icons, drop rewards and Spine skeleton assets. Almost every stat is held only as a string from
 * AesEncryptor.Encrypt and is decoded again on each property read. The constructor seeds the main
 * stats through their setters. Parse fills an instance from a server dictionary, while Load and
 * the LoadDummy methods fill it with fixed values. Each of these loads the character skeleton
 * asset; all but LoadDummyTreasurebox also load the effect asset and build the attribute texture
 * path that GetAttributeTexturePath returns.
 */
using AvoEx;
using System.Collections.Generic;
using System.Collections;
using Torteza.Resource;
using Spine.Unity;
using UnityEngine;
using Torteza;

namespace Belredor.Data
{
    /// <summary>
    /// エネミーデータ
    /// </summary>
    public class EnemyData
    {
        #region 各種ステータス

        // 素材サイズ
        public const int SCALE_TYPE_NONE = 0;
        /// <summary>
        /// Scale classes come from model_size. They are the keys of boxSizeTable, and Parse uses
        /// them to choose SMALL_SCALE, LARGE_SCALE or SPECIAL_SCALE. SCALE_TYPE_NONE has no box
        /// entry, so BoxBounds keeps its previous box for it.
        /// </summary>
        public const int SCALE_TYPE_SMALL = 1;
        public const int SCALE_TYPE_LARGE = 2;
        public const int SCALE_TYPE_SPECIAL = 3;

        // 敵Spineデータ保持直上階層パス
        private const string SCALE_PREFIX_SMALL = "s_";
        /// <summary>
        /// Parse keeps a model name only if it starts with one of these prefixes or equals the
        /// treasure box name. Any other name falls back to s_fight with the small class.
        /// </summary>
        private const string SCALE_PREFIX_LARGE = "l_";
        private const string SCALE_PREFIX_SPECIAL = "b_";

        // 宝箱
        private const string SKELETON_TREASURE_BOX = "treasurebox";

        // 中ボス
        public const int POSITION_SPECIAL_BOSS = 7;

        // 素材比
        public static Vector3 SMALL_SCALE = new Vector3(2.5f, 2.5f, 2.5f);
        /// <summary>
        /// Uniform scale vectors that go with the three scale classes. Parse and the dummy loaders
        /// copy one of them into ModelScale, which stores each component separately.
        /// </summary>
        public static Vector3 LARGE_SCALE = new Vector3(3.5f, 3.5f, 3.5f);
        public static Vector3 SPECIAL_SCALE = new Vector3(5.5f, 5.5f, 5.5f);

        // box当たり判定大
        private static Vector3 BOUNDS_SMALL = new Vector3(150, 150, 1);
        /// <summary>
        /// Hit box sizes per scale class, as width, height and depth. BoxBounds raises the box by
        /// half its height, so its bottom edge lies at y 0.
        /// </summary>
        private static Vector3 BOUNDS_LARGE = new Vector3(200, 200, 1);
        private static Vector3 BOUNDS_SPECIAL = new Vector3(400, 800, 1);

        // box当たり判定デフォルト
        private static Dictionary<int, Vector3> boxSizeTable = new Dictionary <int, Vector3> (){
                { EnemyData.SCALE_TYPE_SMALL, BOUNDS_SMALL},
                { EnemyData.SCALE_TYPE_LARGE, BOUNDS_LARGE},
                { EnemyData.SCALE_TYPE_SPECIAL, BOUNDS_SPECIAL},
        };


        // SpineSkeletonAsset
        private const string SPINE_DIRECTORY_PATH = "Prefabs/Spine/Enemy/";
        /// <summary>
        /// Path pieces that GetSkeletonDataCharaPath, GetSkeletonDataEffectPath and
        /// LoadAttributeTexture join together. Those methods show the full resulting paths.
        /// </summary>
        private const string SPINE_TEXTURE_ASSET_PATH = "enemy/spine/";
        private const string SKELETON_SUFFIX = "_SkeletonData.asset";
        public const string EFFECT_SUFFIX = "_ef";
        /// <summary>
        /// Each asset is assigned only when its load returns non-null. A failed load therefore
        /// keeps whatever asset was there before, or null on a fresh instance.
        /// </summary>
        public SkeletonDataAsset SkeletonAssetChara;
        public SkeletonDataAsset SkeletonAssetEffect;

        // ステータス文字列
        private string _aesName;                    // 敵名

        /// <summary>
        /// Each _aes field holds the encoded form of one property below. Always read and write them
        /// through those properties, because the raw strings are not usable values.
        /// </summary>
        private string _aesModelId;                 // 特定ポジションから読み込むキャラのモデルID
        private string _aesPositionNumber;          // 敵位置
        private string _aesLayerNumber;             // 敵階層
        private string _aesModelScaleX;             // 素材サイズX
        private string _aesModelScaleY;             // 素材サイズY
        private string _aesModelScaleZ;             // 素材サイズZ
        private string _aesModelScaleType;          // 素材サイズ区分
        public Vector3 defaultPosition = new Vector3(200, -100, 0);
        /// <summary>
        /// A scratch vector that the ModelScale getter overwrites on every read. Vector3 is a
        /// struct, so callers get a copy, and changing that copy does not change the stored scale.
        /// </summary>
        private Vector3 _aesModelScale = Vector3.one;   // 素材サイズ

        private string _aesCurrentHp;               // 現在HP
        private string _aesMaxHp;                   // 最大HP
        private string _aesAttribute;               // 属性
        private string _aesAtk;                     // 物理攻撃
        private string _aesDef;                     // 物理防御
        private string _aesMatk;                    // 魔法攻撃
        private string _aesMdef;                    // 魔法防御
        private string _aesGameMoney;               // 獲得ゲームマネー
        private string _aesAttackSpeed;             // 攻撃間隔(秒)
        /// <summary>
        /// These lists hold encoded enum values in insertion order. Parse appends one entry per
        /// affinity on each call and never clears the lists, so after two Parse calls index 0 still
        /// returns the first call's value.
        /// </summary>
        private List<string> attackWeaponTypes = new List<string>();       // 攻撃武器種
        private List<string> weakWeaponTypes = new List<string>();         // 被ダメUP武器種
        private List<string> attackAttrTypes = new List<string>();         // 攻撃属性種
        private List<string> weakAttrTypes = new List<string>();           // 被ダメUP属性種
        private List<string> registWeaponTypes = new List<string>();       // 被ダメDown武器種
        private List<string> registAttrTypes = new List<string>();         // 被ダメDown属性種
        private string _aesSkillId1;                // 所持スキルID1
        private string _aesSkillId1Rate;            // 所持スキルID1の発動率

        private string _aesEnabledAi;               // AI有効化
        private string _aesCustomPrefix;            // Prefab用名称変更

        private string _aesSkeletonName;            // スケール : small, large, vbig

        // バフデバフ保持
        private List<string> aesBuffDebuffList = new List<string>();

        public string Name
        {
            get
            {
                // Any trailing NUL characters in the decoded text are removed before the name is
                // returned.
                string name = AesEncryptor.DecryptString(_aesName);

                string str = name.TrimEnd('\0');

                return str;
            }
            set
            {
                _aesName = AesEncryptor.Encrypt(value);
            }
        }

        /// <summary>
        /// モデルID
        /// </summary>
        public int ModelId
        {
            get
            {
                int val = AesEncryptor.DecryptInt(_aesModelId);
                return val;
            }
            set
            {
                _aesModelId = AesEncryptor.Encrypt(value);
            }
        }

        /// <summary>
        /// 敵位置
        /// </summary>
        public int PositionNumber
        {
            get
            {
                int val = AesEncryptor.DecryptInt(_aesPositionNumber);
                return val;
            }
            set
            {
                _aesPositionNumber = AesEncryptor.Encrypt(value);
            }
        }

        /// <summary>
        /// 敵階層
        /// </summary>
        public int LayerNumber
        {
            get
            {
                int val = AesEncryptor.DecryptInt(_aesLayerNumber);
                return val;
            }
            set
            {
                _aesLayerNumber = AesEncryptor.Encrypt(value);
            }
        }

        /// <summary>
        /// 素材サイズ
        /// </summary>
        public Vector3 ModelScale
        {
            get
            {
                // All three components are decoded on every read. The setter stores x, y and z
                // separately, so SMALL_SCALE (2.5, 2.5, 2.5) reads back the same, component by
                // component.
                _aesModelScale.x = AesEncryptor.DecryptFloat(_aesModelScaleX);
                _aesModelScale.y = AesEncryptor.DecryptFloat(_aesModelScaleY);
                _aesModelScale.z = AesEncryptor.DecryptFloat(_aesModelScaleZ);
                
                return _aesModelScale;
            }
            set
            {
                _aesModelScaleX = AesEncryptor.Encrypt(value.x);
                _aesModelScaleY = AesEncryptor.Encrypt(value.y);
                _aesModelScaleZ = AesEncryptor.Encrypt(value.z);
            }
        }

        /// <summary>
        /// 素材サイズタイプ
        /// </summary>
        public int ModelScaleType
        {
            get
            {
                int val = AesEncryptor.DecryptInt(_aesModelScaleType);
                return val;
            }
            set
            {
                _aesModelScaleType = AesEncryptor.Encrypt(value);
            }
        }

        // 当たり判定
        private Bounds _bounds = new Bounds();
        /// <summary>
        /// The box is rebuilt from the current scale class on each read. For SCALE_TYPE_LARGE the
        /// size is 200x200x1 and the center is (0, 100, 0.5). For a class with no table entry, the
        /// last box built is returned, or an empty default Bounds if none has been built yet.
        /// </summary>
        public Bounds BoxBounds
        {
            get
            {
                if (boxSizeTable.ContainsKey(ModelScaleType))
                {
                    Vector3 box = boxSizeTable[ModelScaleType];
                    _bounds = new Bounds(new Vector3(0, box.y/2, box.z/2), new Vector3(box.x, box.y, box.z));
                    
                }
                return _bounds;
            }
        }


        /// <summary>
        /// 現在HP
        /// </summary>
        public int CurrentHp
        {
            get
            {
                int hp = AesEncryptor.DecryptInt(_aesCurrentHp);
                return hp;
            }
            set
            {
                // A negative value is stored as 0. For example, 5 HP minus 8 damage stores 0, so
                // HP never goes below zero. There is no upper limit against MaxHp.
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
        /// 最大HP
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
        /// 属性
        /// </summary>
        public int Attribute
        {
            get
            {
                return AesEncryptor.DecryptInt(_aesAttribute);
            }
            set
            {
                _aesAttribute = AesEncryptor.Encrypt(value);
            }
        }

        /// <summary>
        /// 物理攻撃
        /// </summary>
        public int Atk
        {
            get
            {
                return AesEncryptor.DecryptInt(_aesAtk);
            }
            set
            {
                _aesAtk = AesEncryptor.Encrypt(value);
            }
        }

        /// <summary>
        /// 物理防御
        /// </summary>
        public int Def
        {
            get
            {
                return AesEncryptor.DecryptInt(_aesDef);
            }
            set
            {
                _aesDef = AesEncryptor.Encrypt(value);
            }
        }

        /// <summary>
        /// 魔法攻撃
        /// </summary>
        public int Matk
        {
            get
            {
                return AesEncryptor.DecryptInt(_aesMatk);
            }
            set
            {
                _aesMatk = AesEncryptor.Encrypt(value);
            }
        }

        /// <summary>
        /// 魔法防御
        /// </summary>
        public int Mdef
        {
            get
            {
                return AesEncryptor.DecryptInt(_aesMdef);
            }
            set
            {
                _aesMdef = AesEncryptor.Encrypt(value);
            }
        }
        
        /// <summary>
        /// ゲームマネー獲得
        /// </summary>
        public int GameMoney
        {
            get
            {
                return AesEncryptor.DecryptInt(_aesGameMoney);
            }
            set
            {
                _aesGameMoney = AesEncryptor.Encrypt(value);
            }
        }

        /// <summary>
        /// 攻撃間隔（秒）
        /// </summary>
        public float AttackSpeedSeconds
        {
            get
            {
                return AesEncryptor.DecryptFloat(_aesAttackSpeed);
            }
            set
            {
                _aesAttackSpeed = AesEncryptor.Encrypt(value);
            }
        }

        /// <summary>
        /// Each Add/Get pair stores the enum as its int value and casts it back on read. A Get with
        /// an index past the list end throws, as List indexing does.
        /// </summary>
        public void AddAttackWeaponType(OmProjectSettings.WeaponType type)
        {
            int ivType = (int)type;
            string aesType = AesEncryptor.Encrypt(ivType);
            attackWeaponTypes.Add(aesType);
        }

        public OmProjectSettings.WeaponType GetAttackWeaponTypeAt(int index)
        {
            string aesType = attackWeaponTypes[index];
            int ivType = AesEncryptor.DecryptInt(aesType);
            return (OmProjectSettings.WeaponType)ivType;
        }

        public void AddWeakWeaponType(OmProjectSettings.WeaponType type)
        {
            int ivType = (int)type;
            string aesType = AesEncryptor.Encrypt(ivType);
            weakWeaponTypes.Add(aesType);
        }

        public OmProjectSettings.WeaponType GetWeakWeaponTypeAt(int index)
        {
            string aesType = weakWeaponTypes[index];
            int ivType = AesEncryptor.DecryptInt(aesType);
            return (OmProjectSettings.WeaponType)ivType;
        }

        public void AddAttackAttribute(OmProjectSettings.Attribute type)
        {
            int ivType = (int)type;
            string aesType = AesEncryptor.Encrypt(ivType);
            attackAttrTypes.Add(aesType);
        }

        public OmProjectSettings.Attribute GetAttackAttributeAt(int index)
        {
            string aesType = attackAttrTypes[index];
            int ivType = AesEncryptor.DecryptInt(aesType);
            return (OmProjectSettings.Attribute)ivType;
        }

        public void AddWeakAttribute(OmProjectSettings.Attribute type)
        {
            int ivType = (int)type;
            string aesType = AesEncryptor.Encrypt(ivType);
            weakAttrTypes.Add(aesType);
        }

        public OmProjectSettings.Attribute GetWeakAttributeAt(int index)
        {
            string aesType = weakAttrTypes[index];
            int ivType = AesEncryptor.DecryptInt(aesType);
            return (OmProjectSettings.Attribute)ivType;
        }

        public void AddRegistWeaponType(OmProjectSettings.WeaponType type)
        {
            int ivType = (int)type;
            string aesType = AesEncryptor.Encrypt(ivType);
            registWeaponTypes.Add(aesType);
        }

        public OmProjectSettings.WeaponType GetRegistWeaponTypeAt(int index)
        {
            string aesType = registWeaponTypes[index];
            int ivType = AesEncryptor.DecryptInt(aesType);
            return (OmProjectSettings.WeaponType)ivType;
        }

        public void AddRegistAttribute(OmProjectSettings.Attribute type)
        {
            int ivType = (int)type;
            string aesType = AesEncryptor.Encrypt(ivType);
            registAttrTypes.Add(aesType);
        }

        public OmProjectSettings.Attribute GetRegistAttributeAt(int index)
        {
            string aesType = registAttrTypes[index];
            int ivType = AesEncryptor.DecryptInt(aesType);
            return (OmProjectSettings.Attribute)ivType;
        }

        /// <summary>
        /// 所持スキルID1
        /// </summary>
        public int SkillId1
        {
            get
            {
                return AesEncryptor.DecryptInt(_aesSkillId1);
            }
            set
            {
                _aesSkillId1 = AesEncryptor.Encrypt(value);
            }
        }

        /// <summary>
        /// 所持スキルID1発動率
        /// </summary>
        public int SkillId1AttackRate
        {
            get
            {
                return AesEncryptor.DecryptInt(_aesSkillId1Rate);
            }
            set
            {
                _aesSkillId1Rate = AesEncryptor.Encrypt(value);
            }
        }

        /// <summary>
        /// AIデータ有効化
        /// </summary>
        public bool EnabledAi
        {
            get
            {
                return AesEncryptor.DecryptBool(_aesEnabledAi);
            }
            set
            {
                _aesEnabledAi = AesEncryptor.Encrypt(value);
            }
        }

        /// <summary>
        /// プレファブ名称取得プロパティ。
        /// </summary>
        public string CustomMotionPrefix
        {
            get
            {
                // An empty prefix is stored as a plain empty string, not encoded, and the getter
                // returns early on it. Null and empty therefore both read back as empty without
                // any decoding.
                if (string.IsNullOrEmpty(_aesCustomPrefix))
                {
                    return string.Empty;
                }

                string name = AesEncryptor.DecryptString(_aesCustomPrefix);

                string str = name.TrimEnd('\0');

                return str;
            }
            set
            {
                if (string.IsNullOrEmpty(value))
                {
                    _aesCustomPrefix = string.Empty;
                }
                else
                {
                    _aesCustomPrefix = AesEncryptor.Encrypt(value);
                }
            }
        }

        /// <summary>
        /// 敵のサイズ情報取得プロパティ。
        /// </summary>
        public string SkeletonName
        {
            get
            {
                // Empty names are handled the same way as in CustomMotionPrefix.
                // LoadAttributeTexture depends on an empty name to skip building a path.
                if (string.IsNullOrEmpty(_aesSkeletonName))
                {
                    return string.Empty;
                }

                string name = AesEncryptor.DecryptString(_aesSkeletonName);

                string str = name.TrimEnd('\0');

                return str;
            }
            set
            {
                if (string.IsNullOrEmpty(value))
                {
                    _aesSkeletonName = string.Empty;
                }
                else
                {
                    _aesSkeletonName = AesEncryptor.Encrypt(value);
                }
            }
        }

        /// <summary>
        /// A plain auto-property, not encoded. Within this class only the constructor sets it, to
        /// false.
        /// </summary>
        public bool IsBoss
        {
            get;
            set;
        }

        #endregion

        /// <summary>
        /// Stays empty until LoadAttributeTexture builds a path. It keeps its last value when a
        /// later call returns early.
        /// </summary>
        private string attrTexPath = string.Empty;

        /// <summary>
        /// デフォルトコンストラクタ
        /// </summary>
        public EnemyData()
        {
            // 名前
            Name = "Enemy";

            // 初期位置の設定
            PositionNumber = 0;
            LayerNumber = 0;

            // キャラモデルIDの設定
            ModelId = 1;

            // スケールの設定
            ModelScale = SMALL_SCALE;
            // Setting the small class together with SMALL_SCALE means BoxBounds gives the 150x150
            // box until Parse or a dummy loader changes the class.
            ModelScaleType = EnemyData.SCALE_TYPE_SMALL;
            
            // HPの設定
            CurrentHp = MaxHp = 10;

            // 属性
            Attribute = (int)OmProjectSettings.Attribute.None;

            // 物理攻撃力
            Atk = 0;

            // 物理防御力
            Def = 0;

            // 魔法攻撃力
            Matk = 0;

            // 魔法防御力
            Mdef = 0;

            // AI有効化
            EnabledAi = true;

            // プレファブ名称
            CustomMotionPrefix = string.Empty;

            OmProjectSettings.Attribute weakAttr = GetRandomAttribute();
            attackAttrTypes.Clear();
            // attackAttrTypes begins with one entry, None, so GetAttackAttributeAt(0) has a value
            // from the start. Parse adds no attack attribute, so that entry remains after Parse.
            AddAttackAttribute(OmProjectSettings.Attribute.None);

            // スケール
            SkeletonName = string.Empty;

            // ボス判定
            IsBoss = false;
        }

        /// <summary>
        /// 解析
        /// </summary>
        /// <param name="dic"></param>
        public void Parse(IDictionary dic)
        {
            // プレイヤーへのクロスの位置
            PositionNumber = JsonAccessor.TryGetValueJ(dic, "pos", 1);

            // キャラモデルID
            ModelId = JsonAccessor.TryGetValueJ(dic, "enemy_id", 1);

            // キャラ名
            OmGlobalValues glob = OmGlobalValues.GetInstance();
            // The name is looked up in the global tables by enemy_id, so ModelId must be assigned
            // before this line.
            Name = glob.GetParamNameById(OmGlobalValues.ParamType.Enemy, ModelId.ToString());

            // スプライト名称
            string prefix = string.Empty;
            // If model_name is missing, s_fight is used. CustomMotionPrefix stores the raw value,
            // because it is set before the prefix check below.
            prefix = JsonAccessor.TryGetValueJ(dic, "model_name", "s_fight");
            CustomMotionPrefix = prefix;

            // 素材サイズ
            ModelScaleType = JsonAccessor.TryGetValueJ(dic, "model_size", EnemyData.SCALE_TYPE_SMALL);

            // Any model_size other than LARGE or SPECIAL gets SMALL_SCALE, including NONE and
            // unknown numbers. ModelScaleType still keeps the raw number, so for those values
            // BoxBounds returns its earlier box.
            switch (ModelScaleType)
            {
                case EnemyData.SCALE_TYPE_LARGE:
                    ModelScale = EnemyData.LARGE_SCALE;
                    break;
                case EnemyData.SCALE_TYPE_SPECIAL:
                    ModelScale = EnemyData.SPECIAL_SCALE;
                    break;
                default:
                    ModelScale = EnemyData.SMALL_SCALE;
                    break; 
            }

            // A name that is not the treasure box and has none of the three prefixes becomes
            // s_fight, forced to the small class. For example, model_name fight with model_size 2
            // ends as s_fight, small class and 2.5 scale. The treasure box name passes unchanged,
            // along with whatever scale model_size chose.
            if(!prefix.Equals(EnemyData.SKELETON_TREASURE_BOX) && !prefix.StartsWith(SCALE_PREFIX_SMALL) && !prefix.StartsWith(SCALE_PREFIX_LARGE) && !prefix.StartsWith(SCALE_PREFIX_SPECIAL)){
                prefix = "s_fight";
                ModelScale = EnemyData.SMALL_SCALE;
                ModelScaleType = EnemyData.SCALE_TYPE_SMALL;
            }
            SkeletonName = prefix;

            // 属性
            Attribute = JsonAccessor.TryGetValueJ(dic, "attribute", 0);
            
            // 物理攻撃力
            Atk = JsonAccessor.TryGetValueJ(dic, "atk", 0);

            // 物理防御力
            Def = JsonAccessor.TryGetValueJ(dic, "def", 0);

            // 魔法攻撃力
            Matk = JsonAccessor.TryGetValueJ(dic, "m_atk", 0);

            // 魔法防御力
            Mdef = JsonAccessor.TryGetValueJ(dic, "m_def", 0);

            // HP
            int iHp = JsonAccessor.TryGetValueJ(dic, "hp", 1);
            // HP defaults to 1 when the key is missing, and the enemy starts at full HP. Because
            // CurrentHp clamps, a negative hp value gives MaxHp below zero but CurrentHp of 0.
            MaxHp = iHp;
            CurrentHp = iHp;

            // ゲーム内通貨
            GameMoney = JsonAccessor.TryGetValueJ(dic, "game_money", 0);

            // 攻撃間隔（秒）
            AttackSpeedSeconds = JsonAccessor.TryGetValueJ(dic, "attack_speed", 0);

            // 攻撃有効武器タイプ
            int weaponType = JsonAccessor.TryGetValueJ(dic, "weapon_type", 0);
            // Each of the five affinity reads appends exactly one entry, using 0 when the key is
            // missing. After Parse, index 0 of each of those five lists is therefore filled.
            AddAttackWeaponType((OmProjectSettings.WeaponType)weaponType);


            // 被ダメージUP武器タイプ
            int weakWeapon = JsonAccessor.TryGetValueJ(dic, "weak_weapon_type", 0);
            AddWeakWeaponType((OmProjectSettings.WeaponType)weakWeapon);

            // 被ダメージUP属性タイプ
            int weakAttr = JsonAccessor.TryGetValueJ(dic, "weak_attribute", 0);
            AddWeakAttribute((OmProjectSettings.Attribute)weakAttr);

            // 被ダメージDown武器タイプ
            int registWeap = JsonAccessor.TryGetValueJ(dic, "resist_weapon_type", 0);
            AddRegistWeaponType((OmProjectSettings.WeaponType)registWeap);

            // 被ダメージDown属性タイプ
            int registAttr = JsonAccessor.TryGetValueJ(dic, "resist_attribute", 0);
            AddRegistAttribute((OmProjectSettings.Attribute)registAttr);

            // ドロップ品
            if(dic.Contains("rewards")){
                // rewards is enumerated as a list of dictionaries, and each element becomes a
                // DropReward. dropRewordList is never cleared here, so repeated Parse calls add to
                // the drops already there.
                IList list = dic["rewards"] as IList;
                foreach(IDictionary dropDic in list)
                {
                    EnemyData.DropReward drop = new EnemyData.DropReward();
                    drop.Parse(dropDic);
                    dropRewordList.Add(drop);
                }
            }

            
            // hpアセットファイルロード
            string path1 = GetSkeletonDataCharaPath(prefix);
            // The load uses the checked prefix, not the raw model_name, so an unknown name loads
            // the s_fight skeleton. The effect asset for the same name is tried next, with the
            // suffix _ef.
            SkeletonDataAsset asset1 = ResourceManager.LoadLocalSkeletonDataAsseet(path1);
            if (asset1 != null)
            {
                SkeletonAssetChara = asset1;
            }
            // hpアセットファイルロード
            string path2 = GetSkeletonDataEffectPath(prefix);
            SkeletonDataAsset asset2 = ResourceManager.LoadLocalSkeletonDataAsseet(path2);
            if (asset2 != null)
            {
                SkeletonAssetEffect = asset2;
            }
            // This runs last because it needs both Attribute and SkeletonName, which are assigned
            // above.
            LoadAttributeTexture();
        }

        /// <summary>
        /// レスポンスを使わずにクラスだけ生成する時の読み込み処理（ダミーデータ含む）
        /// </summary>
        public void Load()
        {
            // プレファブ名称
            SkeletonName = "s_fight";

            // ロードパス
            string path1 = GetSkeletonDataCharaPath(SkeletonName);

            // ロードとアセット設定
            SkeletonDataAsset asset1 = ResourceManager.LoadLocalSkeletonDataAsseet(path1);
            // Load changes only SkeletonName before loading. Every other stat keeps the value the
            // constructor or an earlier call gave it.
            if (asset1 != null)
            {
                SkeletonAssetChara = asset1;
            }

            // hpアセットファイルロード
            string path2 = GetSkeletonDataEffectPath(SkeletonName);
            SkeletonDataAsset asset2 = ResourceManager.LoadLocalSkeletonDataAsseet(path2);
            if (asset2 != null)
            {
                SkeletonAssetEffect = asset2;
            }

            // Unless Attribute was changed earlier, it is still the constructor's None here, so
            // the path gets the None suffix.
            LoadAttributeTexture();
        }

        /// <summary>
        /// ダミーmob
        /// </summary>
        public void LoadDummyMob(int positionNumber)
        {
            // Builds a small s_fight enemy at the given position with attack 1. HP, defence and
            // the other stats keep their current values.
            PositionNumber = positionNumber;

            // キャラモデルIDの設定
            ModelId = 1;

            // スケールの設定
            ModelScale = EnemyData.SMALL_SCALE;
            ModelScaleType = EnemyData.SCALE_TYPE_SMALL;
            
            // 攻撃
            Atk = 1;

            // プレファブ名称
            SkeletonName = "s_fight";

            // ロードパス
            string path1 = GetSkeletonDataCharaPath(SkeletonName);

            // ロードとアセット設定
            SkeletonDataAsset asset1 = ResourceManager.LoadLocalSkeletonDataAsseet(path1);
            if (asset1 != null)
            {
                SkeletonAssetChara = asset1;
            }

            // hpアセットファイルロード
            string path2 = GetSkeletonDataEffectPath(SkeletonName);
            SkeletonDataAsset asset2 = ResourceManager.LoadLocalSkeletonDataAsseet(path2);
            if (asset2 != null)
            {
                SkeletonAssetEffect = asset2;
            }

            // The attack attribute is drawn at random from None up to the value before Max. The
            // list is cleared first, so exactly one attack attribute remains.
            OmProjectSettings.Attribute weakAttr = GetRandomAttribute();
            attackAttrTypes.Clear();
            AddAttackAttribute(weakAttr);

            LoadAttributeTexture();
        }
        
        /// <summary>
        /// ダミー宝箱
        /// </summary>
        public void LoadDummyTreasurebox()
        {
            // キャラモデルIDの設定
            ModelId = 10000;

            // スケールの設定
            ModelScale = EnemyData.LARGE_SCALE;
            ModelScaleType = EnemyData.SCALE_TYPE_LARGE;
            
            // HPの設定
            CurrentHp = MaxHp = 40;

            // プレファブ名称
            CustomMotionPrefix = EnemyData.SKELETON_TREASURE_BOX;
            SkeletonName = EnemyData.SKELETON_TREASURE_BOX;

            // ロードパス
            string path1 = GetSkeletonDataCharaPath(EnemyData.SKELETON_TREASURE_BOX);

            // ロードとアセット設定
            SkeletonDataAsset asset1 = ResourceManager.LoadLocalSkeletonDataAsseet(path1);
            // Only the character asset is loaded. There is no effect asset and no attribute
            // texture step, so attrTexPath and SkeletonAssetEffect keep their earlier values.
            if (asset1 != null)
            {
                SkeletonAssetChara = asset1;
            }

        }

        /// <summary>
        /// ダミーBossL
        /// </summary>
        public void LoadDummyLarge(int positionNumber)
        {
            // Builds a large l_fight enemy with 10 HP at the given position. Its BoxBounds is
            // 200x200 with the center at (0, 100, 0.5).
            PositionNumber = positionNumber;

            // キャラモデルIDの設定
            ModelId = 2;

            // スケールの設定
            ModelScale = EnemyData.LARGE_SCALE;
            ModelScaleType = EnemyData.SCALE_TYPE_LARGE;
            
            // HPの設定
            CurrentHp = MaxHp = 10;

            // 攻撃
            Atk = 1;

            OmProjectSettings.Attribute weakAttr = GetRandomAttribute();
            attackAttrTypes.Clear();
            AddAttackAttribute(weakAttr);

            // プレファブ名称
            SkeletonName = "l_fight";

            // ロードパス
            string path1 = GetSkeletonDataCharaPath(SkeletonName);

            // ロードとアセット設定
            SkeletonDataAsset asset1 = ResourceManager.LoadLocalSkeletonDataAsseet(path1);
            if (asset1 != null)
            {
                SkeletonAssetChara = asset1;
            }

            // hpアセットファイルロード
            string path2 = GetSkeletonDataEffectPath(SkeletonName);
            SkeletonDataAsset asset2 = ResourceManager.LoadLocalSkeletonDataAsseet(path2);
            if (asset2 != null)
            {
                SkeletonAssetEffect = asset2;
            }

            LoadAttributeTexture();
        }

        /// <summary>
        /// ダミー中ボス
        /// </summary>
        public void LoadDummySpecial()
        {
            // Placed at POSITION_SPECIAL_BOSS (7) with the special class, so BoxBounds gives a
            // 400x800 box centered at (0, 400, 0.5), and the scale is 5.5.
            PositionNumber = EnemyData.POSITION_SPECIAL_BOSS;

            // キャラモデルIDの設定
            ModelId = 3;

            // スケールの設定
            ModelScale = EnemyData.SPECIAL_SCALE;
            ModelScaleType = EnemyData.SCALE_TYPE_SPECIAL;
            
            // HPの設定
            CurrentHp = MaxHp = 70;

            // 攻撃
            Atk = 2;

            // Unlike the mob and large dummies, the attack attribute here is fixed to None rather
            // than random.
            attackAttrTypes.Clear();
            OmProjectSettings.Attribute weakAttr = OmProjectSettings.Attribute.None;
            AddAttackAttribute(weakAttr);

            // プレファブ名称
            SkeletonName = "b_bigman";

            // ロードパス
            string path1 = GetSkeletonDataCharaPath(SkeletonName);

            // ロードとアセット設定
            SkeletonDataAsset asset1 = ResourceManager.LoadLocalSkeletonDataAsseet(path1);
            if (asset1 != null)
            {
                SkeletonAssetChara = asset1;
            }

            // hpアセットファイルロード
            string path2 = GetSkeletonDataEffectPath(SkeletonName);
            SkeletonDataAsset asset2 = ResourceManager.LoadLocalSkeletonDataAsseet(path2);
            if (asset2 != null)
            {
                SkeletonAssetEffect = asset2;
            }

            LoadAttributeTexture();

        }

        /// <summary>
        /// HP割合を取得する
        /// </summary>
        /// <returns></returns>
        public float GetHpPercent()
        {
            // Returns 0 when HP is zero; otherwise current divided by max, times 100. For example,
            // 3 of 12 gives 25.
            if (CurrentHp > 0)
            {
                float result = (float)CurrentHp / (float)MaxHp;
                return result * 100f;
            }
            return 0;
        }

        private string GetSkeletonDataCharaPath(string skeletonName)
        {
            // For example, s_fight gives Prefabs/Spine/Enemy/s_fight/s_fight_SkeletonData.asset.
            return SPINE_DIRECTORY_PATH + skeletonName + "/" + skeletonName + SKELETON_SUFFIX;
        }
        private string GetSkeletonDataEffectPath(string skeletonName)
        {
            // For example, s_fight gives
            // Prefabs/Spine/Enemy/s_fight/s_fight_ef_SkeletonData.asset.
            return SPINE_DIRECTORY_PATH + skeletonName + "/" + skeletonName + EFFECT_SUFFIX + SKELETON_SUFFIX;
        }

        private void LoadAttributeTexture()
        {
            // Returns early, leaving attrTexPath unchanged, when Attribute is below Attribute.None
            // or the skeleton name is empty.
            if (Attribute < (int)OmProjectSettings.Attribute.None || string.IsNullOrEmpty(SkeletonName))
            {
                return;
            }

            OmProjectSettings.Attribute attr = (OmProjectSettings.Attribute)Attribute;
            // The path is enemy/spine/, then the name, a slash, the name again, the suffix
            // GetAttributeSuffix gives for the attribute, and the extension from AppConfig.
            attrTexPath = SPINE_TEXTURE_ASSET_PATH + SkeletonName + "/" + SkeletonName + OmProjectSettings.GetAttributeSuffix(attr) + AppConfig.AesAssetBundleExtension;

        }

        private OmProjectSettings.Attribute GetRandomAttribute()
        {
            int attrId = (int)OmProjectSettings.Attribute.None;
            int upMax = (int)OmProjectSettings.Attribute.Max;

            // Unity's integer Range excludes its upper bound. The result runs from None up to the
            // value just before Max, so Max is never returned.
            int randId = UnityEngine.Random.Range(attrId, upMax);
            return (OmProjectSettings.Attribute)randId;
        }

        /// <summary>
        /// 属性テクスチャパスの取得
        /// </summary>
        /// <returns>属性テクスチャパス</returns>
        public string GetAttributeTexturePath()
        {
            return attrTexPath;
        }


        /// <summary>
        /// バフデバフステータスアイコンsetプロパティ。
        /// </summary>
        public void SetBattleStatusIcon(IList list)
        {
            // The whole icon list is replaced. Items whose ToString does not parse as an int are
            // dropped, so [3, "x", 5] stores 3 and 5.
            aesBuffDebuffList.Clear();
            for (int i = 0; i < list.Count; i++)
            {
                int bId;

                if (int.TryParse(list[i].ToString(), out bId))
                {
                    // AES暗号化後にリストに追加
                    string aesId = AesEncryptor.Encrypt(bId);
                    aesBuffDebuffList.Add(aesId);
                }
            }
        }


        /// <summary>
        /// バフデバフステータスアイコンgetプロパティ。
        /// </summary>
        public void GetBattleStatusIcon(ref List<int> list)
        {
            // リストのクリア
            list.Clear();
            // Clears the caller's list and then appends the ids in stored order, keeping
            // duplicates. PlayerBattleStatus.GetBuffDebuffList drops them instead.
            for (int i = 0; i < aesBuffDebuffList.Count; i++)
            {
                // AES復号後にリストに追加
                int bId = AesEncryptor.DecryptInt(aesBuffDebuffList[i]);
                list.Add(bId);
            }
        }


        // ドロップ品保持
        public List<DropReward> dropRewordList = new List<DropReward>();



        /// <summary>
        /// A plain, unencoded record of one drop. The field defaults are 0, 0 and 1, but Parse sets
        /// itemCount to 0 when item_cnt is missing.
        /// </summary>
        public class DropReward
        {
            // アイテムタイプID
            public int itemType = 0;

            // アイテムID
            public int itemId = 0;

            // 個数
            public int itemCount = 1;

            /// <summary>
            /// 解析
            /// </summary>
            /// <param name="dic"></param>
            public void Parse(IDictionary dic)
            {
                itemType = JsonAccessor.TryGetValueJ(dic, "item_type", 0);
                itemId = JsonAccessor.TryGetValueJ(dic, "item_id", 0);
                itemCount = JsonAccessor.TryGetValueJ(dic, "item_cnt", 0);
            }
        }


    }
}
