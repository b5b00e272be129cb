using Torteza;
using System;

namespace Web {
public static class ApiUrl
{
	/*
	 * @brief WebのAPIのIDを定義
	 */
	public enum API_ID{
		/// <summary>
		/// NONE is 0 and each later member counts up by one. That number is the ApiAddress index
		/// GetUrl reads, so a new member needs its path inserted at the same position in the array.
		/// </summary>
		NONE=0, 
		SEPHI_SESSION_INFO,
		SEPHI_RECOVERY_INFO,
		SEPHI_NOTICEBOARD_INFO,
		BOOT_DOMAIN,
		URL_LIST,
		URL_GAMESTART,
		ERROR_LOG,
		CONNECT_MAINTENANCE,
		CONNECT_LOGIN,
		CONNECT_NEWLOGIN,
		CONNECT_EXISTLOGIN,
		/// <summary>
		/// Value 12. Its path carries a query string, which GetUrl appends unchanged after the
		/// domain.
		/// </summary>
		CONNECT_DEBUGLOGIN,
		CONNECT_MENU,
		CONNECT_MENU_PUSH_NOTICE,
		CONNECT_REGIST_NOTIFICATION,		/* プッシュ通知のトークン登録用 */
		CONNECT_TOUCH_NOTIFICATION,			/* プッシュ通知からの呼び出し用 */
		CONNECT_CREATE_MIGRATION_KEY,		/* データ引継ぎ用 */
		CONNECT_GET_MIGRATION_DATA,			/* データ引継ぎ用 */
		HEADER_GET,
		FOOTER_GET,
		NAME_INPUT,
		COMMENT_INPUT,
		MATCHING_INPUT,
		LOBBY_PRESENT_LIST,
		LOBBY_PRESENT_LIST_RECEIVE,
		LOBBY_PRESENT_RECEIVE,
		LOBBY_NOTICE,
		STAMP_LIST,
		STAMP_SET,
		STAMP_UPDATE_NEW,
		NOTICE_INFO_GET,
		MISSION_ACHIEVEMENT_LIST,
		PROPOSE_RECEIVED_HISTORY,
		CATALOG_LIST,
		CATALOG_CARD_IMAGE,
		CATALOG_CARD_DETAIL,
		AVATAR_PARTS_LIST,
		AVATAR_SAVE,
		AVATAR_LOAD_FAVORITE,
		AVATAR_LOAD_DEFAULT,
		AVATAR_HOLD,
		AVATAR_USER_INFO,
		AVATAR_CACHE_INFO,
		PURCHASE_START,
		PURCHASE_PAYMENT_ANDROID,
		PURCHASE_PAYMENT_IOS,
		CHANGE_GENERATION_INFO,
		CHANGE_GENERATION_SET_GENDER,
		CHANGE_GENERATION_EXEC,
		CHANGE_GENERATION_USE_ITEM,

		/// <summary>
		/// The blank line above is only layout; numbering continues at 51, which matches the blank
		/// line in ApiAddress.
		/// </summary>
		BATTLE_SELECT,
		SOLO_BATTLE_STAGE,
		SOLO_BATTLE_AREA,
		MULTI_BATTLE_STAGE,
		MULTI_BATTLE_AREA,
		BATTLE_SCENE_COMMON_QUEST_START,
		BATTLE_SCENE_MULTI_QUEST_CREATE,
		BATTLE_SCENE_MULTI_SEARCH_START,
		BATTLE_SCENE_MULTI_QUEST_START,
		BATTLE_SCENE_LEAVE,
		BATTLE_SCENE_STAGE_INFO,
		BATTLE_SCENE_USER_INFO,
		BATTLE_SCENE_BOSS_START,
		BATTLE_SCENE_QUEST_CLEAR,
		BATTLE_SCENE_GAME_OVER,
		BATTLE_SCENE_RESULT,
		/// <summary>
		/// Value 67, which resolves to api_change-generation/start rather than an api_battle path.
		/// </summary>
		BATTLE_HONEYMOON_START,
		EQUIP_LIST,
		EQUIP_SET,
		EQUIP_LOOKING_SET,
		EQUIP_PARTS_LOCK,
		EQUIP_LOAD,
		EQUIP_SELL,
		EQUIP_BUILDUP,
		EQUIP_EVOLUTION,
		ABILITY_BORD_LIST,
		ABILITY_BORD_UPDATE,
		SHOP_COIN_BUY_ITEM_LIST,
		SHOP_ABLE_BUY_INFO,
		SHOP_BIRTHBAY_UPDATE,        /* 誕生日入力 */
		SHOP_STAMINA_CONFIRM,
		SHOP_STAMINA_RECOVERY,
		SHOP_EXPANSION_CONFIRM,       /* プレイヤー名を消費する装備枠拡張かくにん  */
		SHOP_EXPANSION_BUY,           /* プレイヤー名を消費する装備枠拡張実行 */
		SHOP_LOG_BYU,                 /* 購入履歴 */
		SHOP_LOG_USE,                 /* 消費履歴 */
		HOME_TOP,
		HOME_GROUP_USER_IDS,
		HOME_BANNER,
		DEBUG_ERROR_DIALOG,
		GASHA_LIST,
		GASHA_EXECUTE,
		ITEM_LIST,
		KITSUNEKO_INFO,
		KITSUNEKO_GROWTH,
		KITSUNEKO_EXTEND,
		DATA_TAKEOVER_CONFRIM,
		DATA_TAKEOVER_EXECUTE,
		DATA_TAKEOVER_FINISH,
		TUTORIAL_CLEAR,
		TUTORIAL_RESULT,
		TUTORIAL_BATTLE_USER_INFO,
		TUTORIAL_GEN_LOAD,
		TUTORIAL_GEN_GENDER,
		TUTORIAL_GEN_NAME,
		TUTOTIAL_GEN_AVATAR,
		TUTOTIAL_GEN_AVATAR_SAVE,
		TUTOTIAL_GEN_CHANGE_GENERATION,
		TUTOTIAL_FINISH,
		HEAD_EQUIP_VIEW_SETTING,
		/// <summary>
		/// END equals the number of ApiAddress entries, 111, so it has no path of its own.
		/// </summary>
		END
	};
	/*
	 * @brief WebのAPIのアドレスを定義
	 */
	static private readonly string[] ApiAddress =
	{
		string.Empty, 														// NONE
		"session-info-api",													//セッション情報(改ざん防止)
		"recovery-info-api",												//復旧情報
		"noticeboard-info-api",												//お知らせ情報
		"api_account/get-domain",
		"api_account/get-url",
		"api_account/game-start",
		"api_error/platform",
		"api_maintenance/notice",
		"api_account/login",
		"api_account/regist",
		string.Empty,														// ログインユニバーサル
		"ja/index.php?branchId=Relay&leafId=AuthForApplication",	 		// ログインTHビリング経由
		"api_menu",
		"api_menu/set-push-notice",
		"api_push-notice/register",											// 端末トークン登録
		"index_api.php?branchId=SurveyLoggerApi&leafId=Push",				// 通知から起動したことを通知
		"index_api.php?branchId=ConnectApi&leafId=CreateMigrationKey",		// ユーザー引継ぎキー生成
		"index_api.php?branchId=ConnectApi&leafId=GetMigrationData",		// ユーザー引継ぎ操作
		"api_base/header",
		"api_base/footer",
		"api_tutorial_config/set-name",
		"api_status/introduction",
		"api_status/user-code",
		"api_present/list",
		"api_present/list-received",
		"api_present/receive",
		"api_lobby/notice",
		"api_stamp/list",
		"api_stamp/set",
		"api_stamp/update-new",
		"api_information/list",
		"api_achievement/list",
		"api_propose/received-history",
		"catalog-api/info",
		"catalog-api/card-image",
		"catalog-api/card-detail",
		"api_avatar/edit",
		"api_avatar/set",
		"api_avatar/load",
		"api_avatar/load-default",
		"api_avatar/enabled-avatar-change",
		"api_avatar/info",
		"api_avatar/info-by-character",
		"api_coin/purchase-init",
		"api_coin/purchase-android",
		"api_coin/purchase-ios",
		"api_change-generation/info",
		"api_change-generation/set-gender",
		"api_change-generation/execute",
		"api_change-generation/use-person-ability-item",

		"api_battle/last-play-info",
		"api_quest/list",
		"api_quest/list-stage",
		"api_quest/list-multi",
		"api_quest/list-stage-multi",
		"api_battle/start",
		"api_battle/start-matching",
		"api_battle/search-matching",
		"api_battle/start-multi",
		"api_battle/leave",
		"api_battle/info",
		"api_battle/user-info",
		"api_battle/start-boss",
		"api_battle/clear",
		"api_battle/gameover",
		"api_battle/result",
		"api_change-generation/start",
		"api_equipment/list",
		"api_equipment/set",
		"api_equipment/update-set-id",
		"api_equipment/lock",
		"api_equipment/load",
		"api_equipment/sell",
		"api_equipment/buildup",
		"api_equipment/promoter",
		"api_ability-bord/list",
		"api_ability-bord/update",
		"api_coin/item-list",
		"api_coin/able-buy-info",
		"api_birthday/update",
		"api_status/confirm-stamina",
		"api_status/recovery-stamina",
		"api_equipment/confirm-equipment-max-count",
		"api_equipment/buy-equipment-max-count",
		"api_coin/buy-history",
		"api_coin/used-history",
		"api_lobby/top",
		"api_lobby/group-user-ids",
		"api_lobby/banner",
		"api_debug_error/id",
		"api_gacha/list",
		"api_gacha/execute",
		"api_item/list",
		"api_kitsuneko/info",
		"api_kitsuneko/add-point",
		"api_kitsuneko/buy",
		"api_migration/confrim",
		"api_migration/execute",
		"api_migration/finish",
		"api_tutorial_panel/clear",
		"api_tutorial_first/battle-clear",
		"api_tutorial_first/battle-user-info",
		"api_tutorial_first/change-generation-start",
		"api_tutorial_first/gender",
		"api_tutorial_first/name",
		"api_tutorial_first/avatar",
		"api_tutorial_first/avatar-set",
		"api_tutorial_first/change-generation",
		"api_tutorial_first/finish",
		"api_equipment/visible-head",
	};

	public static string GetUrl( API_ID apiID)
	{
		string ret = string.Empty;
		// The array is indexed directly, so a value outside 0 to 110, such as END or a cast
		// integer, throws IndexOutOfRangeException.
		string _api = ApiAddress[(int)apiID];

		if ( _api.IndexOf("https://") == -1 )
		{
			string _domain = AppConfig.GetAppDomain();
			ret = "https://" + _domain + "/" + _api;
		} 
		else
		{
			ret = _api;
		}

		return ret;
	}
}
}
