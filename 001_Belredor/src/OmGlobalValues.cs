/*
 * A process-wide singleton holding the local player's PlayerData, the online and tutorial flags, a
 * name-keyed GameObject cache, and the parameter tables loaded from CSV files. Initialize resets
 * the values and rebuilds a placeholder player from PlayerPrefs. It then subscribes OnLogonPlayer
 * to account logons and loads every table listed in paramFileNameTable. IsDoneParamsTable reports
 * when all of them have finished. Lookups by ParamType and id go to the matching CsvTable, with
 * localized fallback names for four types that have no file. SetMyselfPlayerData persists the
 * gender and avatar info that InitializeMyselfData reads back on the next start.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using Torteza;
using Belredor.Data;
using Belredor.Avatar;
using Belredor.UnitySpine;
using MiniJSON;

public class OmGlobalValues
{
	public const string KEY_SPINE_MYSELF = "spine_myself";
	public const string KEY_HEADER_OBJ = "header_obj";
	public const string KEY_FOOTER_OBJ = "footer_obj";
	public const string KEY_MYSELF_GENDER = "myself_gender";
	public const string KEY_MYSELF_AVATAR_INFO = "myself_avatar_info";

	private static OmGlobalValues instance;
	/// <summary>
	/// Objects kept by name. CacheGameObjects parks them under the cache root, and
	/// CreatePlayerSpineSprite reuses them.
	/// </summary>
	private Dictionary<string, GameObject> cacheObjectTable = new Dictionary<string, GameObject>();
	private PlayerData myselfData;
	private bool onlineMode;
	/// <summary>
	/// Starts at START (1), so IsPlayingTutorial is true until a logon reports step 0 or
	/// ClearTutorialStep runs.
	/// </summary>
	private int tutorialStep = (int)Tutorial.START;
	private bool canMakeHeaderFooter = false;

	private IDictionary guardianIdsForLoading;

	/// <summary>
	/// Only Coin, GameMoney, AbilityPoint and MaxStamina receive a default name in LoadParamsTable,
	/// and none of those four has a table file.
	/// </summary>
	public enum ParamType
	{
		// Base
		Equipment					= 1,
		AvatarBody					= 2,
		Item						= 3,
		Coin						= 4,
		GameMoney					= 5,
		AbilityPoint				= 6,
		KitsunekoPoint				= 7,
		EquipmentBuildUpBooster		= 8,
		EquipmentPromoterBooster	= 9,
		AttributeItem				= 10,
		MaxStamina					= 12,
		Stamp						= 13,
		// Other
		Achievement		= 1000,
		Attribute		= 1001,
		BurstSkill		= 1002,
		EffectType		= 1003,
		EquipmentSkill	= 1004,
		ErrorMsg		= 1005,
		Guardian		= 1006,
		PassiveAbility	= 1007,
		PersonAbility	= 1008,
		Tips			= 1009,
		TutorialPanel	= 1010,
		PresentDescription = 1011,
		Gacha			= 1012,
		Enemy			= 1013,
		QuestStageSolo	= 1014,
		QuestStageMulti	= 1015,
	}

	/// <summary>
	/// Maps each file-backed type to the file LoadParamsTable loads. Types absent here never get a
	/// CsvTable, so their lookups return fallbacks.
	/// </summary>
	private static Dictionary<ParamType, string> paramFileNameTable = new Dictionary<ParamType, string>
	{
		{ ParamType.Achievement,				"t_achievement" },
		{ ParamType.Attribute,					"t_attribute" },
		{ ParamType.AttributeItem,				"t_attribute_item" },
		{ ParamType.AvatarBody,					"t_avatar_body" },
		{ ParamType.BurstSkill,					"t_burst_skill" },
		{ ParamType.EffectType,					"t_effect_type" },
		{ ParamType.Equipment,					"t_equipment" },
		{ ParamType.EquipmentBuildUpBooster,	"t_equipment_buildup_booster" },
		{ ParamType.EquipmentPromoterBooster,	"t_equipment_promoter_booster" },
		{ ParamType.EquipmentSkill,				"t_equipment_skill" },
		{ ParamType.ErrorMsg,					"t_error_msg" },
		{ ParamType.Guardian,					"t_guardian" },
		{ ParamType.Item,						"t_item" },
		{ ParamType.KitsunekoPoint,				"t_kitsuneko_point" },
		{ ParamType.PassiveAbility,				"t_passive_ability" },
		{ ParamType.PersonAbility,				"t_person_ability" },
		{ ParamType.Stamp,						"t_stamp" },
		{ ParamType.Tips,						"t_tips" },
		{ ParamType.TutorialPanel,				"t_tutorial_panel" },
		{ ParamType.PresentDescription,			"t_present_description" },
		{ ParamType.Gacha,						"t_gacha" },
		{ ParamType.Enemy,						"t_enemy" },
		{ ParamType.QuestStageSolo,				"t_quest_stage" },
		{ ParamType.QuestStageMulti,			"t_quest_stage_multi" },
	};

	/// <summary>
	/// These types' tables are loaded in multi-key mode and read with GetParamStringAllByMultiKey.
	/// </summary>
	private static List<ParamType> paramMultiKeyTypeList = new List<ParamType>
	{
		ParamType.QuestStageSolo,
		ParamType.QuestStageMulti,
	};

	private Dictionary<ParamType, CsvTable> paramsTable = new Dictionary<ParamType, CsvTable>();

	/// <summary>
	/// Static, but cleared and refilled on each LoadParamsTable call, so its names follow the
	/// localization active at that moment.
	/// </summary>
	private static Dictionary<ParamType, string> defaultParamTable = new Dictionary<ParamType, string>{};

	public enum Tutorial
	{
		START = 1,
		PROLOGUE = 100,
		BATTLE_START = 200,
		BATTLE_END = 300,
		SEX_DECISION = 400,
		NAME_DECISION = 500,
		AVATAR_CHANGE = 600,
		AVATAR_DECISION = 700,
		CHANGE_GENERATION = 800,
		END = 801,		// 機能開放最終ステップ
	}

	public static OmGlobalValues GetInstance()
	{
		if (instance == null) {
			instance = new OmGlobalValues();
		}
		return instance;
	}

	public IDictionary GuardianIdsForLoading
	{
		get{ return guardianIdsForLoading; }
		set{ guardianIdsForLoading = value; }
	}

	public void Initialize()
	{
		ClearValues();
		InitializeMyselfData();
		Account.Controller.AddLogonDelegate( OnLogonPlayer );
		LoadParamsTable();
	}

	public void ClearValues()
	{
		// Nulling first matters because InitializeMyselfData returns early when data already
		// exists.
		myselfData = null;
		InitializeMyselfData();
		onlineMode = false;
		tutorialStep = (int)Tutorial.START;
		canMakeHeaderFooter = false;
	}

	/// <summary>
	/// Builds a placeholder player with a dummy name, weapon, skills and avatar series. It then
	/// applies the saved gender (default 1) and, when present, the avatar JSON that
	/// SetMyselfPlayerData wrote.
	/// </summary>
	private void InitializeMyselfData()
	{
		if (myselfData != null) {
			return;
		}
		myselfData = new PlayerData();
		myselfData.PlayerName = Torteza.Localize.GetWord("dummy_player_name");
		myselfData.LoadDummyEquipmentWeapon(PlayerEquipmentInfo.WeaponMotionType.DoubleSword);
		myselfData.LoadDummySkillMyself();
		myselfData.LoadAvatarSeries("j00004");

		myselfData.Sex = (PlayerData.PlayerSex)OmPlayerPrefs.GetInt(KEY_MYSELF_GENDER, 1, true);
		string avatarInfoStr = OmPlayerPrefs.GetString(KEY_MYSELF_AVATAR_INFO, null, true);
		if (!string.IsNullOrEmpty(avatarInfoStr)) {
			IDictionary avatarInfo = Json.Deserialize(avatarInfoStr) as IDictionary;
			myselfData.avatarInfo = new AvatarEquipmentInfo();
			myselfData.avatarInfo.Parse(myselfData.Sex, avatarInfo);
		}
	}

	/// <summary>
	/// Runs on each account logon. Besides the header and footer rule below, note that
	/// IsPlayingTutorial still reads true for any step above 0, such as 800.
	/// </summary>
	public void OnLogonPlayer( string _sessionId, string _loginId, int _tutorialStep )
	{
		if (myselfData != null) myselfData.UserId = _loginId;
		tutorialStep = _tutorialStep;
		if (tutorialStep == 0 || tutorialStep >= 800) { // 0は機能開放済み,800はTutorialStepがEndじゃないユーザ救済
			SetUsedHeaderFooter(true);
		}
	}

	/// <summary>
	/// Parks cached objects under the cache root and deactivates them. Spine sprites whose avatar
	/// has not finished are destroyed instead. Their keys are collected first because the
	/// dictionary cannot change during enumeration.
	/// </summary>
	public void CacheGameObjects()
	{
		Transform root = GameManager.GetCacheRoot();
		List<string> removeKeys = new List<string>();

		foreach (KeyValuePair<string, GameObject> pair in cacheObjectTable) {
			GameObject gameObj = pair.Value;
			SpinePlayerSprite sprite = pair.Value.GetComponent<SpinePlayerSprite>();
			if (sprite != null) {
				if (sprite.IsDoneAvatar()) {
					gameObj.transform.parent = root;
					gameObj.SetActive(false);
					iTween.Stop(gameObj);
					sprite.DetachShadow();
				} else {
					removeKeys.Add(pair.Key);
				}
			} else {
				gameObj.transform.parent = root;
				gameObj.SetActive(false);
			}
		}

		foreach (string key in removeKeys) {
			// Object.Destroy takes effect at the end of the frame, but the table entry is removed
			// at once.
			Object.Destroy(cacheObjectTable[key]);
			cacheObjectTable.Remove(key);
		}
	}

	/// <summary>
	/// Also writes the gender and avatar JSON to PlayerPrefs and flushes, so the next
	/// InitializeMyselfData can rebuild this player. The avatarInfo must be non-null here.
	/// </summary>
	public void SetMyselfPlayerData( PlayerData _myselfData )
	{
		myselfData = _myselfData;

		OmPlayerPrefs.SetInt(KEY_MYSELF_GENDER, (int)myselfData.Sex, true);
		IDictionary avatarInfo = myselfData.avatarInfo.GetCacheInfo();
		if (avatarInfo != null) {
			string avatarInfoStr = Json.Serialize(avatarInfo);
			OmPlayerPrefs.SetString(KEY_MYSELF_AVATAR_INFO, avatarInfoStr, true);
		}
		OmPlayerPrefs.Save();
	}

	public PlayerData GetMyselfPlayerData()
	{
		return myselfData;
	}

	public bool IsMyselfPlayerData( PlayerData _data )
	{
		if (myselfData == _data) return true;
		return false;
	}

	public void LoadAvatarInfo()
	{
	}

	/// <summary>
	/// A cached object reused here must carry a SpinePlayerSprite component. A new sprite is stored
	/// under name, so a later call with the same name reuses it.
	/// </summary>
	public SpinePlayerSprite CreatePlayerSpineSprite( string name, PlayerData data )
	{
		SpinePlayerSprite playerModel;

		//CacheにあったらLoadPlayerDataだけ使う
		if (cacheObjectTable.ContainsKey(name)) {
			playerModel = cacheObjectTable[name].GetComponent<SpinePlayerSprite>();
			playerModel.LoadPlayerData(data);
		} else {
			playerModel = SpinePlayerSprite.Create(data, null);
			cacheObjectTable.Add(name, playerModel.gameObject);
		}
		return playerModel;
	}

	public bool HasCacheGameObject( string name )
	{
		return cacheObjectTable.ContainsKey(name);
	}

	/// <summary>
	/// A name already present keeps its first object, and the new one is neither stored nor
	/// destroyed.
	/// </summary>
	public void AddCacheGameObject( string name, GameObject gameObj )
	{
		if (!cacheObjectTable.ContainsKey(name)) {
			cacheObjectTable.Add(name, gameObj);
		}
	}

	public void RemoveCacheGameObject( string name )
	{
		if (cacheObjectTable.ContainsKey(name)) {
			GameObject gameObj = cacheObjectTable[name];
			cacheObjectTable.Remove(name);
			// DestroyImmediate removes the object within this call rather than at the end of the
			// frame.
			Object.DestroyImmediate(gameObj);
		}
	}

	public void changeOnline(){
		onlineMode = true;
	}
	public void changeOffline(){
		onlineMode = false;
	}
	public bool isOnline(){
		return onlineMode;
	}

	public bool IsPlayingTutorial()
	{
		// Step 0 means the tutorial is cleared. ClearTutorialStep sets it, and so can a logon.
		return tutorialStep > 0;
	}

	public int GetTutorialStep()
	{
		return tutorialStep;
	}

	public void ClearTutorialStep()
	{
		tutorialStep = 0;
	}

	public void SetUsedHeaderFooter( bool used )
	{
		canMakeHeaderFooter = used;
	}

	/// <summary>
	/// The stored flag applies only when GameManager reports coming from the main scene. Otherwise
	/// header and footer are always allowed.
	/// </summary>
	public bool CanUsedHeaderFooter()
	{
		if (GameManager.IsFromMainScene()) {
			return canMakeHeaderFooter;
		}
		return true;
	}

	/// <summary>
	/// Rebuilds the localized defaults, disposes every previously loaded CsvTable, then loads a
	/// fresh table per file. Quest stage types are loaded in multi-key mode.
	/// </summary>
	public void LoadParamsTable()
	{
		defaultParamTable.Clear();
		defaultParamTable.Add(ParamType.Coin, Localize.GetWord("param_table_default_coin"));
		defaultParamTable.Add(ParamType.GameMoney, Localize.GetWord("param_table_default_game_money"));
		defaultParamTable.Add(ParamType.AbilityPoint, Localize.GetWord("param_table_default_ability_point"));
		defaultParamTable.Add(ParamType.MaxStamina, Localize.GetWord("param_table_default_max_stamina"));
		foreach (KeyValuePair<ParamType, CsvTable> pair in paramsTable) {
			pair.Value.Dispose();
		}
		paramsTable.Clear();

		foreach (KeyValuePair<ParamType, string> pair in paramFileNameTable) {
			bool isMultiKey = paramMultiKeyTypeList.Contains(pair.Key);
			CsvTable table = ParamTableUtility.Load(pair.Value, isMultiKey);
			paramsTable.Add(pair.Key, table);
		}
	}

	/// <summary>
	/// Also returns true when no tables exist, as before the first LoadParamsTable.
	/// </summary>
	public bool IsDoneParamsTable()
	{
		foreach (KeyValuePair<ParamType, CsvTable> pair in paramsTable) {
			if (pair.Value.IsDone == false) {
				return false;
			}
		}
		return true;
	}

	/// <summary>
	/// Returns the id unchanged for every type.
	/// </summary>
	private string GetConvertId( ParamType param, string id )
	{
		return id;
	}

	/// <summary>
	/// Falls back to the type's localized default, or to string.Empty when it has none. Example:
	/// Coin with any id has no table, so it returns the default coin word. Item with a null id, or
	/// with an id whose name is empty, returns string.Empty.
	/// </summary>
	public string GetParamNameById( ParamType param, string id = null )
	{
		string defaultStr = string.Empty;
		if (defaultParamTable.ContainsKey(param)) {
			defaultStr = defaultParamTable[param];
		}
		if (id == null) {
			return defaultStr;
		}

		if (paramsTable.ContainsKey(param)) {
			id = GetConvertId(param, id);
			string nameStr = paramsTable[param].GetName(id);
			if (!string.IsNullOrEmpty(nameStr)) {
				return nameStr;
			}
		}
		return defaultStr;
	}

	/// <summary>
	/// Types without a table give string.Empty. Otherwise the table's result is returned as is,
	/// even when it is empty.
	/// </summary>
	public string GetParamDescriptionById( ParamType param, string id )
	{
		if (paramsTable.ContainsKey(param)) {
			id = GetConvertId(param, id);
			return paramsTable[param].GetDescription(id);
		}
		return string.Empty;
	}

	public string GetParamStringAtById( ParamType param, string id, int column )
	{
		if (paramsTable.ContainsKey(param)) {
			id = GetConvertId(param, id);
			return paramsTable[param].GetStringAt(id, column);
		}
		return string.Empty;
	}

	/// <summary>
	/// Types without a table get a new empty list rather than null.
	/// </summary>
	public List<string> GetParamStringAll( ParamType param, string id )
	{
		if (paramsTable.ContainsKey(param)) {
			id = GetConvertId(param, id);
			return paramsTable[param].GetParams(id);
		}
		return new List<string>();
	}

	/// <summary>
	/// The two ids are passed in order to the table's two-key lookup. The quest stage types are the
	/// ones loaded in multi-key mode.
	/// </summary>
	public List<string> GetParamStringAllByMultiKey( ParamType param, string id1, string id2 )
	{
		if (paramsTable.ContainsKey(param)) {
			id1 = GetConvertId(param, id1);
			id2 = GetConvertId(param, id2);
			return paramsTable[param].GetParamsByMultiKey(id1, id2);
		}
		return new List<string>();
	}
}
