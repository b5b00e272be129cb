/*
 * Holds one player's profile, stats and battle state. Most scalar values live in private string
 * fields that are passed through AesEncryptor on every set and get, so the readable value exists
 * only inside the accessors. Data comes in through one of the two Parse overloads (a JSON-style
 * dictionary or a battle-result member) or through the LoadDummy methods. After a parse, the
 * weapon equipment entry is rebuilt from the avatar's weapon part and the matching Spine skeleton
 * asset is loaded. Equipment, avatar, skill and battle-status objects are created on demand here
 * and queried for weapon type, guardian data and recast updates. An encrypted per-member table
 * tracks sync values for other party members.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using AvoEx;
using Belredor.Avatar;
using Belredor.UnitySpine;
using Spine.Unity;
using Torteza;
using Torteza.Resource;

namespace Belredor.Data
{
  /// <summary>
  /// プレイヤーデータ.
  /// </summary>
  public class PlayerData
  {
    //----------------------------------------------
    // 定数.

    //ユーザ種別：オーナー
    public const int USER_TYPE_OWNER = 1;

    //ユーザ種別：ゲスト
    public const int USER_TYPE_GUEST = 2;

    //ユーザ種別：NPC
    public const int USER_TYPE_NPC = 3;

    //ユーザ種別：フィアンセ（５人用対戦レイドフロアのキャラたま高難度用）
    public const int USER_TYPE_FIANCE = 4;

    /// <summary>
    /// 性別の種別.
    /// </summary>
    public enum PlayerSex
    {
      //指定なし.
      None = 0,

      //男性.
      Man = 1,

      //女性.
      Woman = 2,
    }

    //----------------------------------------------

    /// <summary>
    /// プレイヤーが使用しているアセット参照.
    /// </summary>
    public SkeletonDataAsset SkeletonAsset;

    /// <summary>
    /// キャラクターの行動状態　(AES暗号化対応).
    /// </summary>
    private string _aesState;

    /// <summary>
    /// ユーザID　(AES暗号化対応).
    /// プレイヤー毎に変わるユーザー固有のID.
    /// </summary>
    private string _aesUserId;

    /// <summary>
    /// ユーザー種別.
    /// owner=1, guest=2, npc=3, fiance_npc=4
    /// </summary>
    private string _aesUserType;

    /// <summary>
    /// 戦闘中の立ち位置.座標のようなもの　(AES暗号化対応).
    /// </summary>
    private string _aesPositionNumber;

    /// <summary>
    /// 名前　(AES暗号化対応).
    /// </summary>
    private string _aesPlayerName;

    /// <summary>
    /// 性別の種別.
    /// </summary>
    private string _aesSex;

    /// <summary>
    /// プレイヤーのスタミナ　(AES暗号化対応).
    /// </summary>
    private string _aesStamina;

    /// <summary>
    /// 攻撃力.
    /// </summary>
    private string _aesAtk;

    /// <summary>
    /// 防御力.
    /// </summary>
    private string _aesDef;

    /// <summary>
    /// 物理魔法攻撃力.
    /// </summary>
    private string _aesMatk;

    /// <summary>
    /// 物理魔法防御力.
    /// </summary>
    private string _aesMdef;

    /// <summary>
    /// 戦闘力値　(AES暗号化対応).
    /// </summary>
    private string _aesPower;

    /// <summary>
    /// 代数　(AES暗号化対応).
    /// </summary>
    private string _aesGeneration;

    /// <summary>
    /// 自己紹介　(AES暗号化対応).
    /// </summary>
    private string _aesIntroduction;

    /// <summary>
    /// 頭装備の表示オプション.
    /// </summary>
    private string _IsShowHeadParts;

    /// <summary>
    /// プレイヤーID　(AES暗号化対応).
    /// プレイヤーコードのようなもの　
    /// </summary>
    private string _aesUserCode;

    /// <summary>
    /// メインに設定している武器アイコンのEquipmentType.
    /// </summary>
    private string _aesEquipmentType;

    /// <summary>
    /// ロビーで使われているグループ.
    /// </summary>
    private string _aesLobbyGroup;

    /// <summary>
    /// 基本属性.
    /// </summary>
    private string _aesMainAttribute;

    /// <summary>
    /// フォックスキャットの属性.
    /// </summary>
    private string _aesFoxCatAttribute;

    /// <summary>
    /// クエスト名.
    /// </summary>
    private string _aesQuestName;

    /// <summary>
    /// 対象のユーザコード.
    /// </summary>
    private string _aesTargetUserCode;

    //----------------------------------------------

    /// <summary>
    /// 武器熟練度.
    /// </summary>
    public Dictionary<OmProjectSettings.WeaponType, int> DexterityTable = new Dictionary<OmProjectSettings.WeaponType, int>();

    /// <summary>
    /// 属性熟練度.
    /// </summary>
    public Dictionary<OmProjectSettings.Attribute, int> AttributeTable = new Dictionary<OmProjectSettings.Attribute, int>();

    /// <summary>
    /// 装備情報.
    /// </summary>
    public PlayerEquipmentInfo equipmentInfo;

    /// <summary>
    /// アバター装備情報.
    /// </summary>
    public AvatarEquipmentInfo avatarInfo;

    /// <summary>
    /// スキル情報.
    /// </summary>
    public PlayerSkillInfo skillInfo;

    /// <summary>
    /// 戦闘中状態.
    /// </summary>
    public PlayerBattleStatus battleStatus
    {
      // Created in the constructor and only assigned there, so most methods use it without a null
      // check; SetBattleStatusIcon and GetBattleStatusIcon check anyway.
      get;
      private set;
    }

    /// <summary>
    /// メンバー同期済み一覧.
    /// </summary>
    private Dictionary<int, string> memberSynchronizedList = new Dictionary<int, string>();

    /// <summary>
    /// バトルスタンプ.
    /// </summary>
    public BattleStampData battleStampData;

    //----------------------------------------------
    // キャッシュ用.
    private Dictionary<string, object> cacheJsonData = new Dictionary<string, object>();

    /// <summary>
    /// 準備完了状態かどうか.
    /// </summary>
    public bool IsDone
    {
      get;
      private set;
    }
    //----------------------------------------------

    /// <summary>
    /// コンストラクタ.
    /// </summary>
    public PlayerData()
    {
      //--------------------------------
      // リセット.
      this.State = SpinePlayerSprite.State.Initialize;
      // Each accessor assigned here stores an encrypted value before any getter reads it; the int
      // getters such as Stamina or Atk decrypt without an empty check. LobbyGroup,
      // FoxCatAttribute, QuestName and TargetUserCode are not assigned here, and their getters
      // fall back to 0, Fire or an empty string while the backing field is empty.
      this.PositionNumber = 0;
      this.UserId = string.Empty;
      this.UserType = USER_TYPE_OWNER;
      this.PlayerName = "Player";
      this.Sex = PlayerSex.Man;
      this.Stamina = 10;
      this.Atk = 1;
      this.Def = 0;
      this.Matk = 0;
      this.Mdef = 0;
      this.TotalPower = 0;
      this.Generation = 1;
      this.Introduction = string.Empty;
      this.UserCode = string.Empty;
      this.IsShowHeadParts = true;
      this.MainEquipmentType = 5;
      this.MainAttribute = OmProjectSettings.Attribute.Fire;

      //--------------------------------
      // 戦闘中状態.
      this.battleStatus = new PlayerBattleStatus();
      // Reset gives the new battle status its starting values; ResetBattleParams calls the same
      // method again before each battle use.
      this.battleStatus.Reset();

      //--------------------------------
      // スキル情報.
      this.skillInfo = new PlayerSkillInfo();

      //--------------------------------
      // バトルスタンプ.
      this.battleStampData = new BattleStampData();
    }

    /// <summary>
    /// 武器種別名を取得.
    /// </summary>
    /// <param name="type">武器種類.</param>
    /// <returns>名称.</returns>
    public static string GetWeaponTypeName(OmProjectSettings.WeaponType type)
    {
      // Maps each of the five named weapon types to a lower-case key. None, or any other value,
      // falls through to the empty string, so callers must treat an empty result as no type.
      string weaponType = string.Empty;
      switch (type) {
      case OmProjectSettings.WeaponType.TwoHanded:
        weaponType = "twohanded";
        break;
      case OmProjectSettings.WeaponType.Fight:
        weaponType = "fight";
        break;
      case OmProjectSettings.WeaponType.Polearm:
        weaponType = "polearm";
        break;
      case OmProjectSettings.WeaponType.Magic:
        weaponType = "magic";
        break;
      case OmProjectSettings.WeaponType.Double:
        weaponType = "double";
        break;
      default:
        break;
      }

      return weaponType;
    }

    /// <summary>
    /// キャラクターの行動状態のアクセサー.
    /// </summary>
    public SpinePlayerSprite.State State
    {
      get
      {
        // The enum is stored as its int value, and the cast back does not check that the decrypted
        // int is a defined State member.
        int stateInt = AesEncryptor.DecryptInt(_aesState);
        return (SpinePlayerSprite.State)stateInt;
      }
      set
      {
        int stateInt = (int)value;
        // Only the int form is encrypted, so State values round-trip through the same DecryptInt
        // path as the numeric stats.
        _aesState = AesEncryptor.Encrypt(stateInt);
      }
    }

    /// <summary>
    /// ユーザIDのアクセサー.
    /// </summary>
    public string UserId
    {
      get
      {
        // An empty backing field is how a null or empty id is stored, so it is returned directly
        // instead of being decrypted.
        if (string.IsNullOrEmpty(_aesUserId)) {
          return string.Empty;
        }

        string ret = AesEncryptor.DecryptString(_aesUserId);
        // Trailing NUL characters are stripped from the decrypted text so callers such as IsMyself
        // compare plain text; for example a decrypted "abc\0\0" becomes "abc".
        ret = ret.TrimEnd('\0');
        return ret;
      }
      set
      {
        // Null and empty both store an empty string, so reading back after a null assignment gives
        // string.Empty, never null.
        if (string.IsNullOrEmpty(value)) {
          _aesUserId = string.Empty;
        } else {
          _aesUserId = AesEncryptor.Encrypt(value);
        }
      }
    }

    /// <summary>
    /// 種別のアクセサー.
    /// </summary>
    public int UserType
    {
      get
      {
        // Decrypted without an empty check; IsNpcType compares the result against the USER_TYPE
        // constants.
        return AesEncryptor.DecryptInt(_aesUserType);
      }
      set
      {
        _aesUserType = AesEncryptor.Encrypt(value);
      }
    }

    /// <summary>
    /// 戦闘中の立ち位置.
    /// </summary>
    public int PositionNumber
    {
      get
      {
        // Set to 0 by the constructor; nothing in this class changes it afterwards, so a caller
        // must assign the battle position.
        return AesEncryptor.DecryptInt(_aesPositionNumber);
      }
      set
      {
        _aesPositionNumber = AesEncryptor.Encrypt(value);
      }
    }

    /// <summary>
    /// プレイヤーネームのアクセサー.
    /// </summary>
    public string PlayerName
    {
      get
      {
        // Same empty-field convention as UserId: empty stays empty, and anything else is decrypted
        // and NUL-trimmed.
        if (string.IsNullOrEmpty(_aesPlayerName)) {
          return string.Empty;
        }

        string value = AesEncryptor.DecryptString(_aesPlayerName);
        value = value.TrimEnd('\0');
        return value;
      }
      set
      {
        if (string.IsNullOrEmpty(value)) {
          _aesPlayerName = string.Empty;
        } else {
          // Any non-empty name, including one copied from JSON or a battle result, is encrypted
          // before it is stored.
          _aesPlayerName = AesEncryptor.Encrypt(value);
        }
      }
    }

    /// <summary>
    /// 性別の種別のアクセサー.
    /// </summary>
    public PlayerSex Sex
    {
      get
      {
        // The gender enum round-trips as an int; Parse and LoadAvatarSeries read this value to
        // choose avatar parts, so it must be set first.
        int sexInt = AesEncryptor.DecryptInt(_aesSex);
        return (PlayerSex)sexInt;
      }
      set
      {
        int sexInt = (int)value;
        _aesSex = AesEncryptor.Encrypt(sexInt);
      }
    }

    /// <summary>
    /// プレイヤーのスタミナのアクセサー.
    /// </summary>
    public int Stamina
    {
      get
      {
        return AesEncryptor.DecryptInt(_aesStamina);
      }
      set
      {
        _aesStamina = AesEncryptor.Encrypt(value);
      }
    }

    /// <summary>
    /// 攻撃力のアクセサー.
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
    /// 防御力のアクセサー.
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
    /// 物理魔法攻撃力のアクセサー.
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
    /// 魔法防御力のアクセサー.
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
    /// 戦闘力値のアクセサー.
    /// </summary>
    public ulong TotalPower
    {
      get
      {
        // Stored through the ulong overloads, so values above int.MaxValue keep their full size,
        // matching the TryGetValueUlong read in Parse.
        return AesEncryptor.DecryptULong(_aesPower);
      }
      set
      {
        _aesPower = AesEncryptor.Encrypt(value);
      }
    }

    /// <summary>
    /// 代数のアクセサー.
    /// </summary>
    public int Generation
    {
      get
      {
        return AesEncryptor.DecryptInt(_aesGeneration);
      }
      set
      {
        _aesGeneration = AesEncryptor.Encrypt(value);
      }
    }

    /// <summary>
    /// 自己紹介のアクセサー.
    /// </summary>
    public string Introduction
    {
      get
      {
        if (string.IsNullOrEmpty(_aesIntroduction)) {
          return string.Empty;
        }

        string value = AesEncryptor.DecryptString(_aesIntroduction);
        value = value.TrimEnd('\0');
        return value;
      }
      set
      {
        if (string.IsNullOrEmpty(value)) {
          _aesIntroduction = string.Empty;
        } else {
          _aesIntroduction = AesEncryptor.Encrypt(value);
        }
      }
    }

    /// <summary>
    /// 頭装備の表示オプションのアクセサー.
    /// </summary>
    public bool IsShowHeadParts
    {
      get
      {
        // The bool is encrypted like the other fields; the constructor sets true, and Parse
        // defaults a missing visible_head to true.
        return AesEncryptor.DecryptBool(_IsShowHeadParts);
      }
      set
      {
        _IsShowHeadParts = AesEncryptor.Encrypt(value);
      }
    }

    /// <summary>
    /// プレイヤーIDのアクセサー.
    /// </summary>
    public string UserCode
    {
      get
      {
        if (string.IsNullOrEmpty(_aesUserCode)) {
          return string.Empty;
        }

        string value = AesEncryptor.DecryptString(_aesUserCode);
        value = value.TrimEnd('\0');
        return value;
      }
      set
      {
        if (string.IsNullOrEmpty(value)) {
          _aesUserCode = string.Empty;
        } else {
          _aesUserCode = AesEncryptor.Encrypt(value);
        }
      }
    }

    /// <summary>
    /// メインに設定している武器アイコンのEquipmentTypeのアクセサー.
    /// </summary>
    public int MainEquipmentType
    {
      get
      {
        // Unlike the plain int stats, this getter returns 0 for an empty backing field instead of
        // decrypting it.
        if (string.IsNullOrEmpty(_aesEquipmentType)) {
          return 0;
        }
        return AesEncryptor.DecryptInt(_aesEquipmentType);
      }
      set
      {
        _aesEquipmentType = AesEncryptor.Encrypt(value);
      }
    }

    /// <summary>
    /// ロビーグループのアクセサー.
    /// </summary>
    public int LobbyGroup
    {
      get
      {
        // The constructor never sets this, so a new instance reads 0 here until Parse stores
        // lobby_group. Parse uses -1 when the key is missing.
        if (string.IsNullOrEmpty(_aesLobbyGroup)) {
          return 0;
        }
        return AesEncryptor.DecryptInt(_aesLobbyGroup);
      }
      set
      {
        _aesLobbyGroup = AesEncryptor.Encrypt(value);
      }
    }

    /// <summary>
    /// 基本属性のアクセサー.
    /// </summary>
    public OmProjectSettings.Attribute MainAttribute
    {
      get
      {
        // Fire is returned only when nothing has been stored. Parse stores Attribute.Default when
        // the key is missing, so an unparsed instance and a parsed one without the key give
        // different values.
        if (string.IsNullOrEmpty(_aesMainAttribute)) {
          return OmProjectSettings.Attribute.Fire;
        }
        return (OmProjectSettings.Attribute)AesEncryptor.DecryptInt(_aesMainAttribute);
      }
      set
      {
        int attr = (int)value;
        _aesMainAttribute = AesEncryptor.Encrypt(attr);
      }
    }

    /// <summary>
    /// フォックスキャットの属性のアクセサー.
    /// </summary>
    public OmProjectSettings.Attribute FoxCatAttribute
    {
      get
      {
        // Same fallback rule as MainAttribute: Fire while unset, and whatever Parse stored
        // (Default when kitsuneko_attribute is missing) afterwards.
        if (string.IsNullOrEmpty(_aesFoxCatAttribute)) {
          return OmProjectSettings.Attribute.Fire;
        }
        return (OmProjectSettings.Attribute)AesEncryptor.DecryptInt(_aesFoxCatAttribute);
      }
      set
      {
        int attr = (int)value;
        _aesFoxCatAttribute = AesEncryptor.Encrypt(attr);
      }
    }

    /// <summary>
    /// クエスト名.
    /// </summary>
    public string QuestName
    {
      get
      {
        // Neither Parse nor Clone assigns this, so it holds only what a caller sets directly, and
        // a clone starts empty.
        if (string.IsNullOrEmpty(_aesQuestName)) {
          return string.Empty;
        }

        string value = AesEncryptor.DecryptString(_aesQuestName);
        value = value.TrimEnd('\0');
        return value;
      }
      set
      {
        if (string.IsNullOrEmpty(value)) {
          _aesQuestName = string.Empty;
        } else {
          _aesQuestName = AesEncryptor.Encrypt(value);
        }
      }
    }

    /// <summary>
    /// 対象ユーザコード.
    /// </summary>
    public string TargetUserCode
    {
      get
      {
        // Like QuestName, this is never filled by Parse or copied by Clone; an unset value reads
        // as an empty string.
        if (string.IsNullOrEmpty(_aesTargetUserCode)) {
          return string.Empty;
        }

        string value = AesEncryptor.DecryptString(_aesTargetUserCode);
        value = value.TrimEnd('\0');
        return value;
      }
      set
      {
        if (string.IsNullOrEmpty(value)) {
          _aesTargetUserCode = string.Empty;
        } else {
          _aesTargetUserCode = AesEncryptor.Encrypt(value);
        }
      }
    }

    /// <summary>
    /// インスタンスを複製.
    /// </summary>
    /// <returns>インスタンス.</returns>
    public PlayerData Clone()
    {
      // The clone starts from constructor defaults, and only the values listed below are copied.
      // UserType, PositionNumber, Stamina, State, QuestName and TargetUserCode keep their defaults
      // in the clone.
      PlayerData clone = new PlayerData();

      clone.PlayerName = string.Copy(this.PlayerName);
      clone.TotalPower = this.TotalPower;
      clone.Atk = this.Atk;
      clone.Def = this.Def;
      clone.Matk = this.Matk;
      clone.Mdef = this.Mdef;
      // Only MaxHp is carried over from the battle status; CurrentHp and the other battle values
      // are those produced by Reset in the constructor.
      clone.battleStatus.MaxHp = this.battleStatus.MaxHp;
      clone.Generation = this.Generation;
      clone.Introduction = this.Introduction;
      clone.UserCode = this.UserCode;
      clone.MainEquipmentType = this.MainEquipmentType;
      clone.LobbyGroup = this.LobbyGroup;
      clone.MainAttribute = this.MainAttribute;
      clone.UserId = this.UserId;
      clone.FoxCatAttribute = this.FoxCatAttribute;
      clone.Sex = this.Sex;
      clone.IsShowHeadParts = this.IsShowHeadParts;

      // Clear does nothing on a fresh instance. The entries are copied one by one, so later edits
      // to either table do not reach the other.
      clone.DexterityTable.Clear();
      foreach (OmProjectSettings.WeaponType key in this.DexterityTable.Keys) {
        clone.DexterityTable.Add(key, this.DexterityTable[key]);
      }

      clone.AttributeTable.Clear();
      foreach (OmProjectSettings.Attribute key in this.AttributeTable.Keys) {
        clone.AttributeTable.Add(key, this.AttributeTable[key]);
      }

      // 複製した方がよさそう.
      clone.skillInfo = skillInfo.Clone();

      // 複製した方がよさそう.
      if (this.avatarInfo != null) {
        // When the source has no avatar, the clone's avatarInfo stays null, and the rebuild below
        // returns at once.
        clone.avatarInfo = this.avatarInfo.Clone();
      }

      if (this.battleStampData != null) {
        clone.battleStampData = this.battleStampData.Clone();
      }

      // The order matters: the weapon entry must be rebuilt from the avatar before a skeleton
      // asset is chosen from its motion type. Since equipmentInfo is not copied, the clone only
      // gets equipment, and so a skeleton asset, when its avatar has a weapon part.
      clone.RemakeWeaponEquipInfoForAvatar();

      // 使用するキャラデータのSpineアセット読込.
      clone.LoadWeaponSkeletonAsset();

      return clone;
    }

    /// <summary>
    /// パース.
    /// </summary>
    /// <param name="jsonData">データ.</param>
    public void Parse(IDictionary jsonData)
    {
      // The player may arrive wrapped under self_character or user. The first key found is used,
      // and that nested dictionary replaces jsonData for the rest of the method.
      if (jsonData != null) {
        if (jsonData.Contains("self_character")) {
          jsonData = jsonData["self_character"] as IDictionary;
        } else if (jsonData.Contains("user")) {
          jsonData = jsonData["user"] as IDictionary;
        }

        // The second argument of each TryGetValueJ call is the fallback for a missing key. A
        // partial payload therefore resets absent stats to 0 or empty rather than keeping earlier
        // values.
        this.PlayerName = jsonData.TryGetValueJ("name", string.Empty);
        this.TotalPower = jsonData.TryGetValueUlong("total_power", (ulong)0);
        this.Atk = jsonData.TryGetValueJ("atk", 0);
        this.Def = jsonData.TryGetValueJ("def", 0);
        this.Matk = jsonData.TryGetValueJ("m_atk", 0);
        this.Mdef = jsonData.TryGetValueJ("m_def", 0);

        // 所持最大HPのセット.
        this.battleStatus.MaxHp = jsonData.TryGetValueJ("hp", 0);

        // current_hp is applied only when present, so a payload without it leaves the previous
        // CurrentHp in place.
        if (jsonData.Contains("current_hp")) {
          // 現在HPのセット.
          this.battleStatus.CurrentHp = jsonData.TryGetValueJ("current_hp", 0);
        }

        // max_hpのjsonがあれば、セットする.
        if (jsonData.Contains("max_hp")) {
          // When present, max_hp overrides the hp value just stored. For example, hp 500 with
          // max_hp 800 leaves MaxHp at 800.
          this.battleStatus.MaxHp = jsonData.TryGetValueJ("max_hp", 0);
        }

        // A missing generation count becomes 1, the same value the constructor uses.
        this.Generation = jsonData.TryGetValueJ("generation_cnt", 1);
        this.Introduction = jsonData.TryGetValueJ("self_introduction", string.Empty);
        this.UserCode = jsonData.TryGetValueJ("user_code", string.Empty);

        // A missing equipment_type becomes 1 here, while the constructor starts the field at 5.
        this.MainEquipmentType = jsonData.TryGetValueJ("equipment_type", 1);

        // A missing lobby group is stored as -1, which differs from the 0 an unset field reads as.
        this.LobbyGroup = jsonData.TryGetValueJ("lobby_group", -1);

        this.MainAttribute = jsonData.TryGetEnumJ<OmProjectSettings.Attribute>("attribute", OmProjectSettings.Attribute.Default);
        // A missing user_id is stored as the string "0", not empty, so IsMyself then compares the
        // login id against "0".
        this.UserId = jsonData.TryGetValueJ("user_id", "0");

        this.FoxCatAttribute = jsonData.TryGetEnumJ<OmProjectSettings.Attribute>("kitsuneko_attribute", OmProjectSettings.Attribute.Default);

        // 性別
        this.Sex = jsonData.TryGetEnumJ<PlayerSex>("gender", PlayerSex.Woman);
        // Gender is read before the avatar block below because avatarInfo.Parse takes Sex as
        // input.
        this.IsShowHeadParts = jsonData.TryGetValueJ("visible_head", true);

        if (jsonData.Contains("dexterity_list")) {
          IDictionary dexList = jsonData["dexterity_list"] as IDictionary;
          if (dexList != null) {
            // The table is cleared only when dexterity_list is a dictionary, so a missing or
            // malformed list keeps the earlier entries. Two entries with the same type make
            // Dictionary.Add throw an ArgumentException.
            this.DexterityTable.Clear();
            foreach (string key in dexList.Keys) {
              IDictionary list = dexList[key] as IDictionary;
              // Each entry's type is cast to WeaponType without a range check, and a missing type
              // counts as 1.
              int typeInt = list.TryGetValueJ("type", 1);
              int pnt = list.TryGetValueJ("pnt", 0);
              OmProjectSettings.WeaponType type = (OmProjectSettings.WeaponType)typeInt;

              this.DexterityTable.Add(type, pnt);
            }
          }
        }

        if (jsonData.Contains("attribute_list")) {
          IDictionary attrList = jsonData["attribute_list"] as IDictionary;
          if (attrList != null) {
            // Same rule as the dexterity table, but the key comes from id. Duplicate ids also
            // throw on Add.
            this.AttributeTable.Clear();
            foreach (string key in attrList.Keys) {
              IDictionary list = attrList[key] as IDictionary;
              int typeInt = list.TryGetValueJ("id", 1);
              int pnt = list.TryGetValueJ("pnt", 0);
              OmProjectSettings.Attribute type = (OmProjectSettings.Attribute)typeInt;

              this.AttributeTable.Add(type, pnt);
            }
          }
        }

        // スキル.
        if (jsonData.Contains("skill")) {
          IDictionary skill = jsonData["skill"] as IDictionary;
          // An existing skillInfo is reused and parses the new data in place; a new one is created
          // only when none exists.
          if (this.skillInfo == null) {
            this.skillInfo = new PlayerSkillInfo();
          } 
          this.skillInfo.Parse(skill);
        }

        //----------------------------------------
        // アバター.
        if (jsonData.Contains("avatar")) {
          IDictionary avatar = jsonData["avatar"] as IDictionary;
          if (this.avatarInfo == null) {
            this.avatarInfo = new AvatarEquipmentInfo();
          }
          // The avatar parser takes the just-parsed Sex, which is why gender is read earlier in
          // this method.
          this.avatarInfo.Parse(this.Sex, avatar);
        }
        //----------------------------------------

        // スタンプ.
        if (jsonData.Contains("stamp_list")) {
          IDictionary stamps = jsonData["stamp_list"] as IDictionary;
          if (stamps != null) {
            // battleStampData is created in the constructor and replaced only by non-null clones,
            // so it is used here without a null check.
            this.battleStampData.Parse(stamps);
          }
        }

        // The rebuild-then-load order is the same as in Clone. LoadWeaponSkeletonAsset repeats the
        // rebuild when avatarInfo is set, and that gives the same weapon entry again.
        this.RemakeWeaponEquipInfoForAvatar();
        this.LoadWeaponSkeletonAsset();
      }
    }

    /// <summary>
    /// 死亡状態かどうか取得.
    /// </summary>
    /// <returns><c>死亡状態である</c>戦闘状態中の現在HPが0以下の状態.</returns>
    public bool IsDead()
    {
      // A player counts as dead at zero HP or below.
      return (this.battleStatus.CurrentHp <= 0);
    }

    /// <summary>
    /// パースユーザー情報.
    /// </summary>
    /// <param name="memberUserInfo">ユーザー情報.</param>
    internal void Parse(BattleResultData.MemberUserInfo memberUserInfo)
    {
      // Only name, generation, user id, gender and avatar come from a battle-result member; stats,
      // HP and skills keep their current values.
      if (memberUserInfo != null) {
        this.PlayerName = memberUserInfo.userName;
        this.Generation = memberUserInfo.generationCount;
        this.UserId = memberUserInfo.userId;
        this.Sex = memberUserInfo.gender;


        if (this.avatarInfo == null) {
          this.avatarInfo = new AvatarEquipmentInfo();
        }
        // The member's avatar object is assigned by reference, so both share it from here on, and
        // a null avatarInfo here makes the next line throw.
        this.avatarInfo = memberUserInfo.avatarInfo;

        // This repeats the weapon rebuild from RemakeWeaponEquipInfoForAvatar inline, then
        // ReloadEquipmentInfo loads the skeleton asset and effect images for the new weapon.
        AvatarEquipmentInfo.PartsInfo weaponInfo = this.avatarInfo.GetCategoryParts(AvatarEquipmentInfo.Category.Weapon);
        if (weaponInfo != null) {
          if (this.equipmentInfo == null) {
            this.equipmentInfo = new PlayerEquipmentInfo();
          }

          this.equipmentInfo.RemovePartsInfo(PlayerEquipmentInfo.EquipmentCategory.Weapon);
          PlayerEquipmentInfo.PartsInfo newInfo = new PlayerEquipmentInfo.PartsInfo();
          newInfo.Category = PlayerEquipmentInfo.EquipmentCategory.Weapon;
          newInfo.WeaponMotion = (PlayerEquipmentInfo.WeaponMotionType)weaponInfo.GetWeaponMotion();
          // The attribute comes from MainAttribute as it stands now; this overload never updates
          // it from the member info.
          newInfo.Attribute = this.MainAttribute;
          this.equipmentInfo.AddPartsInfo(newInfo);

          this.ReloadEquipmentInfo();
        }
      }
    }

    /// <summary>
    /// プレイヤーの武器を再構築.
    /// </summary>
    public void RemakeWeaponEquipInfoForAvatar()
    {
      // Without an avatar nothing changes, and any existing equipment keeps its current weapon
      // entry.
      if (this.avatarInfo == null) {
        return;
      }

      AvatarEquipmentInfo.PartsInfo weaponInfo = this.avatarInfo.GetCategoryParts(AvatarEquipmentInfo.Category.Weapon);
      if (weaponInfo != null) {
        if (this.equipmentInfo == null) {
          this.equipmentInfo = new PlayerEquipmentInfo();
        }
        // The old weapon entry is removed before the new one is added, so a previous weapon does
        // not sit beside the rebuilt one.
        this.equipmentInfo.RemovePartsInfo(PlayerEquipmentInfo.EquipmentCategory.Weapon);
        PlayerEquipmentInfo.PartsInfo newInfo = new PlayerEquipmentInfo.PartsInfo();
        newInfo.Category = PlayerEquipmentInfo.EquipmentCategory.Weapon;
        // The avatar part's motion value is cast straight to WeaponMotionType. The attribute is
        // copied from MainAttribute, so that must be set before this runs.
        newInfo.WeaponMotion = (PlayerEquipmentInfo.WeaponMotionType)weaponInfo.GetWeaponMotion();
        newInfo.Attribute = this.MainAttribute;
        this.equipmentInfo.AddPartsInfo(newInfo);
      }
    }

    /// <summary>
    /// 自分のプレイヤーかどうかを判定.
    /// </summary>
    /// <returns>自分かどうか.</returns>
    public bool IsMyself()
    {
      // Requires a logged-in account. The login id is compared with the decrypted, trimmed UserId,
      // so an instance with no id matches only an empty login id.
      if (Account.Controller.IsLogon() && Account.Controller.LoginID.Equals(this.UserId)) {
        return true;
      }

      return false;
    }

    /// <summary>
    /// NPCタイプかどうか.
    /// キャラたま系のNPC.
    /// </summary>
    /// <returns>NPCタイプかどうか.</returns>
    public bool IsNpcType()
    {
      // The NPC and fiance types both count; owner, guest and any other value return false.
      switch (this.UserType) {
      case USER_TYPE_NPC:
      case USER_TYPE_FIANCE:
        return true;
      default:
        return false;
      }
    }

    /// <summary>
    /// 仮のNPC設定にする.
    /// </summary>
    /// <param name="_playerName">プレイヤー名.</param>
    public void LoadDummyNpc(string _playerName)
    {
      // string.Copy throws on null, so a name must be given. The dummy default equipment then
      // replaces any current equipmentInfo.
      this.PlayerName = string.Copy(_playerName);
      this.battleStatus.IsUsedAutoMode = true;

      this.LoadDummyEquipmentDefault();
    }

    /// <summary>
    /// プレイヤー装備情報のダミーデフォルトを読み込み.
    /// </summary>
    public void LoadDummyEquipmentDefault()
    {
      // A fresh equipment object is filled by its own dummy loader and passed through
      // LoadEquipmentInfo, so the skeleton asset is reloaded as well.
      PlayerEquipmentInfo equippedInfo = new PlayerEquipmentInfo();
      equippedInfo.LoadDummy();
      this.LoadEquipmentInfo(equippedInfo);
    }

    /// <summary>
    /// プレイヤー装備情報のダミーの武器を読み込み.
    /// </summary>
    /// <param name="motionType">武器モーションの種別.</param>
    public void LoadDummyEquipmentWeapon(PlayerEquipmentInfo.WeaponMotionType motionType)
    {
      // This builds equipment with a single weapon part of the given motion. The attribute is
      // always Water, whatever MainAttribute holds.
      PlayerEquipmentInfo equippedInfo = new PlayerEquipmentInfo();

      PlayerEquipmentInfo.PartsInfo weaponInfo = new PlayerEquipmentInfo.PartsInfo();
      weaponInfo.Category = PlayerEquipmentInfo.EquipmentCategory.Weapon;
      weaponInfo.WeaponMotion = motionType;
      weaponInfo.Attribute = OmProjectSettings.Attribute.Water;

      equippedInfo.AddPartsInfo(weaponInfo);
      this.LoadEquipmentInfo(equippedInfo);
    }

    /// <summary>
    /// プレイヤー装備情報のダミー近接武器（フリーバトルにいるパンダ）を読み込み.
    /// </summary>
    public void LoadDummyEquipmentFight()
    {
      // The weapon is fixed to FightKick with the Default attribute; like the other dummy loaders,
      // it replaces equipmentInfo and reloads assets.
      PlayerEquipmentInfo equippedInfo = new PlayerEquipmentInfo();

      PlayerEquipmentInfo.PartsInfo weaponInfo = new PlayerEquipmentInfo.PartsInfo();
      weaponInfo.Category = PlayerEquipmentInfo.EquipmentCategory.Weapon;
      weaponInfo.WeaponMotion = PlayerEquipmentInfo.WeaponMotionType.FightKick;
      weaponInfo.Attribute = OmProjectSettings.Attribute.Default;

      equippedInfo.AddPartsInfo(weaponInfo);
      this.LoadEquipmentInfo(equippedInfo);
    }

    /// <summary>
    /// プレイヤー装備情報のダミー遠距離武器（フリーバトルにいるパンダ）を読み込み.
    /// </summary>
    public void LoadDummyEquipmentLongRange()
    {
      // Same as the fight dummy, but with the MagicShoot motion, so the loaded skeleton comes from
      // the magic-shoot path.
      PlayerEquipmentInfo equippedInfo = new PlayerEquipmentInfo();

      PlayerEquipmentInfo.PartsInfo weaponInfo = new PlayerEquipmentInfo.PartsInfo();
      weaponInfo.Category = PlayerEquipmentInfo.EquipmentCategory.Weapon;
      weaponInfo.WeaponMotion = PlayerEquipmentInfo.WeaponMotionType.MagicShoot;
      weaponInfo.Attribute = OmProjectSettings.Attribute.Default;

      equippedInfo.AddPartsInfo(weaponInfo);
      this.LoadEquipmentInfo(equippedInfo);
    }

    /// <summary>
    /// プレイヤースキル情報の自分（プレイヤー）でのダミーデータを読み込み.
    /// </summary>
    public void LoadDummySkillMyself()
    {
      // The skill info is replaced with a new object rather than reset, so earlier skill state is
      // dropped.
      this.skillInfo = new PlayerSkillInfo();
      this.skillInfo.ParseDummyMyself();
    }

    /// <summary>
    /// プレイヤースキル情報の戦闘NPCでのダミーデータを読み込み.
    /// </summary>
    public void LoadDummySkillNpc()
    {
      // Same replacement as LoadDummySkillMyself, filled with the NPC dummy data instead.
      this.skillInfo = new PlayerSkillInfo();
      this.skillInfo.ParseDummyNpc();
    }

    /// <summary>
    /// プレイヤーのアバター装備情報シリーズを読み込み.
    /// </summary>
    /// <param name="manageId">アバター装備シリーズの管理ID.</param>
    public void LoadAvatarSeries(string manageId)
    {
      //----------------------------------------------
      // 武器は装備している武器の種類に依って適用を変える.
      IDictionary equippedList = new Dictionary<string, IDictionary>();

      // 武器.
      if (this.equipmentInfo != null &&
        this.equipmentInfo.HasPartsInfoByCategory(PlayerEquipmentInfo.EquipmentCategory.Weapon)) {
        // The weapon part id comes from the equipped motion type: motion 1 gives "j99980", and
        // each step up adds one, so motion 4 gives "j99983". A weapon is added only when equipment
        // already has a weapon part, so equipment must be loaded before this call.
        int motion = (int)this.equipmentInfo.GetWeaponMotionType();
        int attrByWeapon = 99980 + (motion - 1);
        IDictionary weapon = new Dictionary<string, object>();
        weapon.Add("type", AvatarEquipmentInfo.Category.Weapon);
        weapon.Add("mng_id", "j" + attrByWeapon.ToString());
        equippedList.Add("weapon", weapon);
      }

      // 頭.
      IDictionary head = new Dictionary<string, object>();
      // Head, tops and bottoms all use the series id passed in; the skin, hair, eye, brow, mouth
      // and face parts below use fixed ids.
      head.Add("type", AvatarEquipmentInfo.Category.Head);
      head.Add("mng_id", manageId);
      equippedList.Add("head", head);

      // 上半身.
      IDictionary tops = new Dictionary<string, object>();
      tops.Add("type", AvatarEquipmentInfo.Category.Tops);
      tops.Add("mng_id", manageId);
      equippedList.Add("tops", tops);

      // 下半身.
      IDictionary btms = new Dictionary<string, object>();
      btms.Add("type", AvatarEquipmentInfo.Category.Bottoms);
      btms.Add("mng_id", manageId);
      equippedList.Add("bottoms", btms);

      // 肌.
      IDictionary skin = new Dictionary<string, object>();
      skin.Add("type", AvatarEquipmentInfo.Category.Skin);
      skin.Add("mng_id", "b00001");
      equippedList.Add("skin", skin);

      // 前髪.
      IDictionary front = new Dictionary<string, object>();
      front.Add("type", AvatarEquipmentInfo.Category.HairFront);
      front.Add("mng_id", "f00001");
      equippedList.Add("hairFront", front);

      // 後ろ髪.
      IDictionary style = new Dictionary<string, object>();
      style.Add("type", AvatarEquipmentInfo.Category.HairStyle);
      style.Add("mng_id", "f00027");
      equippedList.Add("hairStyle", style);

      // 目.
      IDictionary eye = new Dictionary<string, object>();
      eye.Add("type", AvatarEquipmentInfo.Category.Eye);
      eye.Add("mng_id", "f00061");
      equippedList.Add("eye", eye);

      // 眉毛.
      IDictionary eyebrow = new Dictionary<string, object>();
      eyebrow.Add("type", AvatarEquipmentInfo.Category.EyeBrow);
      eyebrow.Add("mng_id", "f00053");
      equippedList.Add("eyebrow", eyebrow);

      // 口.
      IDictionary mouth = new Dictionary<string, object>();
      mouth.Add("type", AvatarEquipmentInfo.Category.Mouth);
      mouth.Add("mng_id", "f99996");
      equippedList.Add("mouth", mouth);

      // 顔装飾.
      IDictionary faceDeco = new Dictionary<string, object>();
      faceDeco.Add("type", AvatarEquipmentInfo.Category.FaceDeco);
      faceDeco.Add("mng_id", "f99999");
      equippedList.Add("faceDeco", faceDeco);

      // Any existing avatar is replaced. Initialize takes Sex, so gender must be set before this
      // call.
      this.avatarInfo = new AvatarEquipmentInfo();
      this.avatarInfo.Initialize(this.Sex, equippedList);
    }

    /// <summary>
    /// 武器部位を別の武器部位に入れ替える.
    /// </summary>
    /// <param name="manageId">管理ID.</param>
    /// <param name="motionType">武器モーション種別.</param>
    public void ReplaceWeapon(string manageId, int motionType = 0)
    {
      // avatarInfo is used without a null check, so an avatar must exist. The "j" prefix matches
      // the weapon ids built in LoadAvatarSeries. Only the avatar changes here; equipmentInfo
      // keeps its old weapon until RemakeWeaponEquipInfoForAvatar or a load runs.
      this.avatarInfo.RemoveCategoryParts(AvatarEquipmentInfo.Category.Weapon);
      this.avatarInfo.AddCategoryParts(AvatarEquipmentInfo.Category.Weapon, "j" + manageId, 0, motionType);
    }

    /// <summary>
    /// プレイヤー装備情報のロードと反映.
    /// </summary>
    /// <param name="_equipmentInfo">Equipment info.</param>
    public void LoadEquipmentInfo(PlayerEquipmentInfo _equipmentInfo)
    {
      // The passed object is stored by reference, then reloaded, which rebuilds the weapon from
      // the avatar if one exists and loads the skeleton asset.
      this.equipmentInfo = _equipmentInfo;
      this.ReloadEquipmentInfo();
    }

    /// <summary>
    /// プレイヤー装備情報の再ロード.
    /// </summary>
    public void ReloadEquipmentInfo()
    {
      if (this.equipmentInfo != null) {
        // LoadWeaponSkeletonAsset already requests effect images when it finds an asset. The
        // second request below runs whenever any SkeletonAsset is set, including one kept from an
        // earlier load after this one failed.
        this.LoadWeaponSkeletonAsset();

        if (this.SkeletonAsset != null) {
          // 武器エフェクト用の画像をロード.
          this.equipmentInfo.LoadWeaponEffectImages();
        }
      }
    }

    /// <summary>
    /// プレイヤー装備情報が全て揃ってるか.
    /// </summary>
    /// <returns>The done equipment info.</returns>
    public bool IsDoneEquipmentInfo()
    {
      // No equipment counts as done, so callers that wait on this are not held up by players
      // without equipment.
      if (this.equipmentInfo != null) {
        return this.equipmentInfo.IsDone();
      }

      return true;
    }

    /// <summary>
    /// プレイヤー装備情報から武器エフェクトテクスチャを取得.
    /// </summary>
    /// <returns>武器エフェクトテクスチャ.</returns>
    public Dictionary<string, UnityEngine.Texture2D> GetWeaponEffectImages()
    {
      // Returns null rather than an empty dictionary when there is no equipment, so callers must
      // check for null.
      if (this.equipmentInfo != null) {
        return this.equipmentInfo.GetWeaponEffectImages();
      }
      return null;
    }

    /// <summary>
    /// 共通オブジェクトを含んだSkeletonアセットをロード.
    /// </summary>
    public void LoadCommonSkeletonAsset()
    {
      string resourcePath = "PlayerCommon/AVT_common_SkeletonData.asset";
      // The asset is replaced only when the load returns non-null, so a failed load keeps the
      // previous SkeletonAsset.
      SkeletonDataAsset loadAssetCommon = ResourceManager.LoadLocalSkeletonDataAsseet("Prefabs/Spine/" + resourcePath);
      if (loadAssetCommon != null) {
        this.SkeletonAsset = loadAssetCommon;
      }
    }

    /// <summary>
    /// プレイヤー装備情報の武器モーション種別から、ローカルの対象Skeletonアセットをロード.
    /// </summary>
    /// <returns>ロードしたかどうか.</returns>
    public bool LoadWeaponSkeletonAsset()
    {
      if (this.equipmentInfo != null) {
        if (avatarInfo != null) {
          // プレイヤーの武器を再構築.
          this.RemakeWeaponEquipInfoForAvatar();
        }
        // A None motion, or an asset that fails to load, returns false and leaves SkeletonAsset
        // unchanged. True means a weapon skeleton was assigned and effect images were requested.
        // Without equipment, even an avatar weapon is not rebuilt here.
        PlayerEquipmentInfo.WeaponMotionType motionType = this.equipmentInfo.GetWeaponMotionType();
        if (motionType != PlayerEquipmentInfo.WeaponMotionType.None) {
          // 武器モーションのパスを取得.
          string weaponMotionPath = PlayerEquipmentInfo.GetWeaponSkeletonPath(motionType);

          // The per-motion file name from PlayerEquipmentInfo is appended to the weapon-motion
          // folder under Prefabs/Spine.
          SkeletonDataAsset loadAsset = ResourceManager.LoadLocalSkeletonDataAsseet("Prefabs/Spine/WeaponMotion/" + weaponMotionPath);
          if (loadAsset != null) {
            this.SkeletonAsset = loadAsset;

            // 武器エフェクト用の画像をロード.
            this.equipmentInfo.LoadWeaponEffectImages();

            return true;
          }

          return false;
        }
      }

      return false;
    }

    /// <summary>
    /// メンバー情報のセット.
    /// </summary>
    /// <param name="_memberPos">メンバー位置番号.</param>
    /// <param name="_memberMax">メンバー最大数.</param>
    public void SetMemberInfo(int _memberPos, int _memberMax)
    {
      // The member index is stored before the synchronization keys are prepared.
      this.battleStatus.MemberIndex = _memberPos;

      // キーの初期化.
      for (int i = 0; i < _memberMax; ++i) {
        // 同じ番号じゃないなら.
        if (i != _memberPos &&
          this.memberSynchronizedList.ContainsKey(i) == false
        ) {
          // Every other member slot starts with an encrypted zero, and existing keys are kept.
          // Calling this again therefore does not wipe synchronization that has already built up.
          this.memberSynchronizedList.Add(i, AesEncryptor.Encrypt(0));
        }
      }
    }

    /// <summary>
    /// 指定したインデックスの同期値を設定.
    /// </summary>
    /// <param name="_memberPos">指定するメンバー番号.</param>
    /// <param name="_val">置き換えたい値.</param>
    public void SetMemberSynchronizedAt(int _memberPos, int _val)
    {
      // Remove followed by Add acts as an upsert, so any position can be written, including the
      // player's own index that SetMemberInfo skips.
      if (this.memberSynchronizedList.ContainsKey(_memberPos)) {
        this.memberSynchronizedList.Remove(_memberPos);
      }
      this.memberSynchronizedList.Add(_memberPos, AesEncryptor.Encrypt(_val));
    }

    /// <summary>
    /// 指定したインデックスの同期値を取得.
    /// </summary>
    /// <param name="_memberPos">指定するメンバー番号.</param>
    /// <returns>同期率.</returns>
    public int GetMemberSynchronizedAt(int _memberPos)
    {
      // A position with no entry reads as 0, the same as a freshly initialized member slot.
      if (this.memberSynchronizedList.ContainsKey(_memberPos)) {
        int val = AesEncryptor.DecryptInt(this.memberSynchronizedList[_memberPos]);
        return val;
      }

      return 0;
    }

    /// <summary>
    /// 指定したインデックスに同期値を加算.
    /// </summary>
    /// <param name="_memberPos">指定するメンバー番号.</param>
    /// <param name="_add">加算する値.</param>
    /// <returns>加算後の値.</returns>
    public int AddMemberSynchronized(int _memberPos, int _add)
    {
      // There is no clamp; for example, a stored 70 plus 35 stores and returns 105.
      int nowVal = this.GetMemberSynchronizedAt(_memberPos);
      nowVal += _add;
      this.SetMemberSynchronizedAt(_memberPos, nowVal);

      return nowVal;
    }

    /// <summary>
    /// 同期率が100以上のメンバーのインデックスを取得.
    /// </summary>
    /// <returns>The member index in most synchronized.</returns>
    public int GetMemberIndexInMostSynchronized()
    {
      // Returns the first key, in dictionary enumeration order, whose value is at least 100, not
      // the key with the highest value. Returns -1 when none qualifies.
      foreach (KeyValuePair<int, string> values in this.memberSynchronizedList) {
        int val = AesEncryptor.DecryptInt(values.Value);
        if (val >= 100) {
          return values.Key;
        }
      }

      return -1;
    }

    /// <summary>
    /// 代ステータスのテキストを取得.
    /// </summary>
    /// <returns>テキスト.</returns>
    public string GetGenerationText()
    {
      // The localized word is used as a format string, with Generation passed as argument 0.
      string text = string.Format(Localize.GetWord("text_generation"), this.Generation);

      return text;
    }

    /// <summary>
    /// 武器種類を取得.
    /// </summary>
    /// <returns>武器種類.</returns>
    public OmProjectSettings.WeaponType GetWeaponType()
    {
      // Maps each motion to its weapon family. Missing equipment, None or an unlisted motion give
      // WeaponType.None.
      OmProjectSettings.WeaponType type = OmProjectSettings.WeaponType.None;
      if (this.equipmentInfo != null) {
        PlayerEquipmentInfo.WeaponMotionType motion = this.equipmentInfo.GetWeaponMotionType();
        switch (motion) {
        case PlayerEquipmentInfo.WeaponMotionType.DoubleAxe:
        case PlayerEquipmentInfo.WeaponMotionType.DoubleDagger:
        case PlayerEquipmentInfo.WeaponMotionType.DoubleFan:
        case PlayerEquipmentInfo.WeaponMotionType.DoubleSword:
        case PlayerEquipmentInfo.WeaponMotionType.DoubleTonfa:
          type = OmProjectSettings.WeaponType.Double;
          break;
        case PlayerEquipmentInfo.WeaponMotionType.TwoHandedKatana:
        case PlayerEquipmentInfo.WeaponMotionType.TwoHandedHammer:
        case PlayerEquipmentInfo.WeaponMotionType.TwoHandedAxe:
        case PlayerEquipmentInfo.WeaponMotionType.TwoHandedSword:
          type = OmProjectSettings.WeaponType.TwoHanded;
          break;
        case PlayerEquipmentInfo.WeaponMotionType.FightFist:
        case PlayerEquipmentInfo.WeaponMotionType.FightKick:
          type = OmProjectSettings.WeaponType.Fight;
          break;
        case PlayerEquipmentInfo.WeaponMotionType.PolearmLance:
        case PlayerEquipmentInfo.WeaponMotionType.PolearmNaginata:
        case PlayerEquipmentInfo.WeaponMotionType.PolearmRod:
        case PlayerEquipmentInfo.WeaponMotionType.PolearmScythe:
          type = OmProjectSettings.WeaponType.Polearm;
          break;
        case PlayerEquipmentInfo.WeaponMotionType.MagicShoot:
        case PlayerEquipmentInfo.WeaponMotionType.MagicFloat:
          type = OmProjectSettings.WeaponType.Magic;
          break;
        default:
          break;
        }
      }

      return type;
    }

    /// <summary>
    /// プレイヤー装備情報から武器属性を取得.
    /// </summary>
    /// <returns>属性の種類.</returns>
    public OmProjectSettings.Attribute GetWeaponAttribute()
    {
      if (this.equipmentInfo != null) {
        return this.equipmentInfo.GetWeaponAttribute();
      }
      // Default is returned when there is no equipment; otherwise the equipment's weapon attribute
      // is used.
      return OmProjectSettings.Attribute.Default;
    }

    /// <summary>
    /// 性別の文字列を取得.
    /// </summary>
    /// <returns>性別の文字列.</returns>
    public string GetSexString()
    {
      // Anything other than Woman, including None, is treated as man in all three sex helpers.
      if (this.Sex == PlayerSex.Woman) {
        return "w";
      }
      return "m";
    }

    /// <summary>
    /// 性別のフルワードを取得.
    /// </summary>
    /// <returns>性別のフルワード.</returns>
    public string GetSexStringFull()
    {
      if (this.Sex == PlayerSex.Woman) {
        return "woman";
      }
      return "man";
    }

    /// <summary>
    /// 性別のローカライズ済みテキストを取得.
    /// </summary>
    /// <returns>性別のローカライズ済みテキスト.</returns>
    public string GetSexWord()
    {
      if (this.Sex == PlayerSex.Woman) {
        return Localize.GetWord("player_sex_woman");
      }
      return Localize.GetWord("player_sex_man");
    }

    /// <summary>
    /// バトルパラメータをリセット.
    /// 進行中の戦闘用.
    /// </summary>
    public void ResetBattleParams()
    {
      // Battle status and skill counters are reset together; the skill reset is skipped when
      // skillInfo is null.
      this.battleStatus.Reset();
      this.ResetSkillParams();
    }

    /// <summary>
    /// スキルのカウントなどをリセット.
    /// </summary>
    public void ResetSkillParams()
    {
      if (this.skillInfo != null) {
        this.skillInfo.ResetParams();
      }
    }

    /// <summary>
    /// 代スキル名を取得.
    /// </summary>
    /// <returns>代スキル名.</returns>
    public string GetGenerationSkillName()
    {
      if (this.skillInfo != null) {
        // Reads skill-table key 5. A missing entry, or missing skill info, gives an empty name.
        if (this.skillInfo.DataTable.ContainsKey(5)) {
          PlayerSkillInfo.Data generationData = this.skillInfo.DataTable[5];
          return generationData.GetEquipSkillName();
        }
      }

      return string.Empty;
    }

    /// <summary>
    /// プレイヤー情報から守護精霊情報を取得.
    /// </summary>
    /// <param name="standingTex">守護精霊立ち絵テクスチャ.</param>
    /// <param name="attrTex">守護精霊属性テクスチャ.</param>
    /// <param name="guardianName">守護精霊名.</param>
    /// <param name="skillName">守護精霊スキル名.</param>
    /// <param name="viewPosY">立ち絵の中心点Y座標.</param>
    /// <param name="burstTex">バーストテクスチャ立ち絵.</param>
    /// <param name="burstId">バーストエフェクトID.</param>
    /// <param name="burstMotion">バーストモーション名.</param>
    public void GetGuardianInfo(ref UnityEngine.Texture2D standingTex, ref UnityEngine.Texture2D attrTex, ref string guardianName, ref string skillName, ref float viewPosY, ref UnityEngine.Texture2D burstTex, ref int burstId, ref string burstMotion)
    {
      // Reads skill-table slot 1. When that slot is missing, only the two textures and two names
      // are written, and the names get a fixed text. viewPosY, burstTex, burstId and burstMotion
      // keep the caller's values, so callers should initialize them.
      int slot = 1;
      if (this.skillInfo != null && this.skillInfo.DataTable.ContainsKey(slot)) {
        PlayerSkillInfo.Data data = this.skillInfo.DataTable[slot];
        standingTex = data.GuardianResource.GetStandingImage();
        attrTex = data.CutinAttrResource.GetImage();
        guardianName = data.GetGuardianName();
        skillName = data.GetGuardianBurstName();
        viewPosY = data.GuardianPositionY;

        burstTex = data.GuardianResource.GetBurstImage();
        burstId = data.BurstSkillEffectId;
        burstMotion = data.BurstSkillMotionName;
      } else {
        standingTex = null;
        attrTex = null;
        guardianName = "ABCDEFGHIJKLMN";
        skillName = "ABCDEFGHIJKLMN";
      }
    }

    /// <summary>
    /// バーストモーションスキルのモーション名を取得.
    /// </summary>
    /// <returns>モーション名.</returns>
    public string GetBurstMotion()
    {
      // Uses the same slot 1 as GetGuardianInfo and returns an empty string when there is no
      // entry.
      int slot = 1;
      if (this.skillInfo != null) {
        if (this.skillInfo.DataTable.ContainsKey(slot)) {
          PlayerSkillInfo.Data data = this.skillInfo.DataTable[slot];
          return data.BurstSkillMotionName;
        }
      }

      return string.Empty;
    }

    /// <summary>
    /// バトルステータスアイコンをセット.
    /// </summary>
    /// <param name="list">リスト.</param>
    public void SetBattleStatusIcon(IList list)
    {
      // When battleStatus is null the list is ignored, and GetBattleStatusIcon likewise leaves the
      // caller's list untouched.
      if (this.battleStatus != null) {
        this.battleStatus.SetBuffDebuffList(list);
      }
    }

    /// <summary>
    /// バトルステータスアイコンを取得.
    /// </summary>
    /// <param name="list">リスト.</param>
    public void GetBattleStatusIcon(ref List<int> list)
    {
      if (this.battleStatus != null) {
        this.battleStatus.GetBuffDebuffList(ref list);
      }
    }

    /// <summary>
    /// バトルJSONの情報に変換.
    /// </summary>
    /// <returns>JSONデータ.</returns>
    public IDictionary ToBattleJson()
    {
      // The same cached dictionary is cleared and returned on every call, so an earlier result is
      // overwritten. Only state is included, stored as the enum value rather than an int.
      this.cacheJsonData.Clear();
      this.cacheJsonData.Add("state", this.State);

      return this.cacheJsonData;
    }


    /// <summary>
    /// バトル時のスキル進行更新.
    /// </summary>
    /// <returns>更新できたかどうか.</returns>
    public bool UpdateBattleSkill()
    {
      // Returns false only when there is no skill info; otherwise UpdateRecastTime runs once on
      // every call.
      if (this.skillInfo != null) {
        this.skillInfo.UpdateRecastTime();
        return true;
      }

      return false;
    }
  }
}
