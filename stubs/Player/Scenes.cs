// Stand-in for what the scene files hold that a job reaches: lists the code indexes by position, saved positions, parents, values and wired events, and components a scene fetches from its own root.
using System.Collections.Generic;
using System.Linq;

public static class Scenes
{
	// "Class.field" -> one placeholder per position, carrying the class named (null: a plain placeholder object);
	// "Name:Class" also names the placeholder; "@field" is the object of another serialized field of the same component;
	// "!entry": the object is saved inactive.
	// For a field of a component type the class is that component's (or a subclass of it); an empty entry for a single
	// component: None in the scene (the code makes its own).
	// For a GameObject field (a scene object the code shows, "!Class" if saved inactive, or with "prefab" first a prefab it
	// instantiates): the scripts it carries.
	public static readonly Dictionary<string, string[]> Lists = new Dictionary<string, string[]> {
		{ "SceneLogin.PageList", new[] { "SceneLoginSplash", "SceneLoginHeadsUp", "SceneLoginUseRulesConsent", "SceneLoginUseRules", "SceneLoginNoConsent" } },
		{ "TitlePopupDataTakeover.PopupList", new[] { "EXPLANATION:OmModalDialog", "TAKEOVER_SELECT:OmModalDialog", "SECRET_CODE_JUDGE:OmModalDialog",
			"SECRET_CODE:OmModalDialog", "SECRET_CODE_ERROR:OmModalDialog", "CODE_INPUT:OmModalDialog", "CONFILRMATION:OmModalDialog",
			"COMPLET:OmModalDialog", "COMPLET_ERROR:OmModalDialog", "CODE_INPUT_ERROR:OmModalDialog" } },
		{ "TitlePopupCacheClear.PopupList", new[] { "CACHE_CLEAR:OmModalDialog" } },
		{ "SceneMaintenance.PageList", new[] { "@Maintenance", "!@Notice" } },
		{ "SceneDownload.pageGameObjs", new string[] { null, null } },	// select type, download
		{ "DownloadTipsImage.TipsImageObject", new string[] { null, null, null } },	// previous, current, next
		// Lobby: popups by their enums (PresentBox.Popup, LobbyNotice.Popup, HomeStampInput.Popup, Profile.Popup, HeaderMenu.Page), the
		// stamp tabs (0 normal, 1 special),
		// login bonus sheets by LoginBonusType / AppendType, a sheet's days, MissionReward.Popup, the notice carousel's
		// three images (left, now, right), a banner's dots.
		{ "PresentBox.DialogList", new string[6] },
		{ "LobbyNotice.PopupList", new string[2] },
		{ "HomeStampInput.PopupList", new string[2] },
		{ "HomeStampInput.stampTabToggles", new string[2] },
		{ "HomeStampInput.PopupObject", new[] { "!" } },	// the popups' holder, hidden until one opens
		{ "Profile.PopupList", new string[3] },
		{ "HeaderMenu.PageList", new string[11] },
		{ "LoginBonusMain.loginBonusSheetObject", new[] { "SuccessionLoginBonus", "EventLoginBonus", "TotalLoginBonus", null } },
		{ "LoginBonusMain.appendLoginBonusSheetObject", new[] { "SingleAppendLoginBonus", "SingleAppendLoginBonus", "SingleAppendLoginBonus", "SingleAppendLoginBonus", "SingleAppendLoginBonus", "MultiAppendLoginBonus" } },
		{ "TotalLoginBonus.loginBonusItemTexture", new string[7] },
		{ "TotalLoginBonus.loginAddedIcon", new string[7] },
		{ "TotalLoginBonus.loginBonusCountLabel", new string[7] },
		{ "TotalLoginBonus.loginBonusDayCountLabel", new string[7] },
		{ "TotalLoginBonus.loginRandomFlash", new string[7] },
		{ "HomeNoticePopup.PresentBoxPrefab", new[] { "prefab", "PresentBox" } },
		{ "HomeNoticePopup.ProposeListPrefab", new[] { "prefab", "ProposeList" } },
		{ "HomeNoticePopup.LobbyNoticePrefab", new[] { "prefab", "LobbyNotice", "LobbyNoticeScroll" } },
		{ "SceneLobby.NoticePrefab", new[] { "prefab", "LobbyNotice", "LobbyNoticeScroll" } },
		{ "SceneLobby.infomationObject", new[] { "prefab", "LobbyNotice", "LobbyNoticeScroll" } },
		{ "SceneLobby.ProfilePrefab", new[] { "prefab", "Profile" } },
		{ "HeaderMenu.ProfilePrefab", new[] { "prefab", "Profile" } },
		{ "Header.HeaderMenuObj", new[] { "!HeaderMenu" } },
		{ "MissionReward.PopupList", new[] { "!MissionRewardSinglePopup", "!MissionRewardMultiPopup" } },
		{ "LobbyNoticeTipsImage.TipsImageObject", new string[3] },
		{ "Banner.bannerCountObject", new string[5] },
		{ "Banner.bannerActiveIconObject", new string[5] },
		// Menus (jobs C): equipment, slot expansion, avatar, gasha, ability board, kitsuneko.
		{ "SceneEquipment.viewObjectList", new[] { null, "EquipWeaponEquipment", "EquipPartsListView", "EquipBuildEvo", "EquipBuildEvo", "EquipSale", null, null } },
		{ "EquipWeaponEquipment.mainPopupList", new[] { "PopupMainChangeEquipment", "PopupMainSetInfomation", "PopupMainCallEquipSet", "PopupMainSaveEquipSet", "PopupMainAppSetSaveFinish", "PopupMainRandom", "PopupMainNoneEquipment", "PopupMainSaveConfirm", "PopupMainSaveConfirm" } },
		{ "EquipWeaponEquipment.appearancePopupList", new[] { "PopupAppearanceAlert", "PopupAppearanceRefConfirm", "PopupAppearanceSetInfomation", "PopupAppearanceCallEquipSet", "PopupAppearanceSaveEquipSet", "PopupMainAppSetSaveFinish" } },
		{ "EquipWeaponEquipment.mainWeaponTexture", new string[4] },
		{ "EquipWeaponEquipment.mainWeaponLevelLabel", new string[4] },
		{ "EquipWeaponEquipment.mainWeaponLevelNumLabel", new string[4] },
		{ "EquipWeaponEquipment.subEquipmentCategory", new string[4] },
		{ "EquipWeaponEquipment.subEquipment", new string[4] },
		{ "EquipWeaponEquipment.subNoEquipment", new string[4] },
		{ "EquipWeaponEquipment.subWeaponTexture", new string[4] },
		{ "EquipWeaponEquipment.subWeaponLevelLabel", new string[4] },
		{ "EquipWeaponEquipment.subWeaponLevelNumLabel", new string[4] },
		{ "EquipWeaponEquipment.subEquipmentLock", new string[3] },
		{ "EquipWeaponEquipment.subWeaponOpenGenCountLabel", new string[3] },
		{ "EquipWeaponEquipment.lookWeaponTexture", new string[3] },
		{ "EquipWeaponEquipment.lookWeaponLevelLabel", new string[3] },
		{ "EquipWeaponEquipment.lookWeaponLevelNumLabel", new string[3] },
		{ "EquipWeaponEquipmentList.CategoryObject", new string[4] },
		{ "EquipWeaponEquipmentList.selectedCategoryObject", new string[4] },
		{ "EquipPartsListView.tabButtonOff", new string[4] },
		{ "EquipPartsListView.tabButtonOn", new string[4] },
		{ "EquipPartsListView.popupList", new[] { "EquipListPopupGenderDesign", "EquipListSortPopup", "EquipListNoneEquipPopup" } },
		{ "EquipListSortPopup.sortIcon", new string[5] },
		{ "EquipListSortPopup.sortTypeIcon", new string[2] },
		{ "EquipListSortPopup.filterIcon", new string[5] },
		{ "EquipWeaponSortPopup.sortIcon", new string[5] },
		{ "EquipWeaponSortPopup.sortTypeIcon", new string[2] },
		{ "EquipWeaponSortPopup.filterIcon", new string[5] },
		{ "EquipSale.popupList", new[] { "EquipSaleConfirm", "EquipSaleConfirm", "EquipSaleConfirm", "EquipSaleConfirm", "EquipSaleMoneyOver" } },
		{ "EquipSaleConfirm.sellEquipTexture", new string[10] },
		{ "EquipSaleConfirm.noneEquipObject", new string[10] },
		{ "EquipEvolution.boosterCountLabelList", new string[4] },
		{ "PopupMainRandom.selectedThemeObject", new string[6] },
		{ "PopupMainCallEquipSet.equipmentTexture", new string[4] },
		{ "PopupMainCallEquipSet.equipmentNameLabel", new string[4] },
		{ "PopupMainSaveEquipSet.equipmentTexture", new string[4] },
		{ "PopupMainSaveEquipSet.equipmentNameLabel", new string[4] },
		{ "PopupMainSetInfomation.equipmentTexture1", new string[4] },
		{ "PopupMainSetInfomation.equipmentTexture2", new string[4] },
		{ "PopupAppearanceSetInfomation.equipmentTexture1", new string[3] },
		{ "PopupAppearanceSetInfomation.equipmentTexture2", new string[3] },
		{ "EquipGuardianDetail.attributeObject", new string[5] },
		{ "EquipGuardianDetail.guardianNameLabel", new string[5] },
		{ "EquipGuardianDetail.guardianFuriganaLabel", new string[5] },
		{ "EquipGuardianDetail.guardianTexture", new string[5] },
		{ "EquipGuardianDetail.guardianDescription", new string[5] },
		{ "SceneShop.PossessionExtension", new[] { "prefab", "PossessionExpansion" } },
		{ "PossessionExpansion.PageList", new[] { "@ExpansionPopup", "PossessionExpansionCompletion", "PossessionExpansionCoinLack", "PossessionExpansionImpossible" } },
		{ "SceneAvatar.avatarPopupList", new string[14] },
		{ "SceneAvatarBodyColor.bodyColorList", new string[4] },
		{ "SceneAvatarPopupSort.selectedSortIcon", new string[2] },
		{ "SceneAvatarPopupSort.selectedFilterIcon", new string[4] },
		{ "SceneAvatarHair.partsParentList", new string[8] },
		{ "SceneAvatarHair.partsThumbnailTexture", Enumerable.Repeat("@partsParentList", 8).ToArray() },	// the icon inside each slot
		{ "SceneAvatarHair.partsSelectFrameList", new string[8] },
		{ "SceneAvatarEye.partsParentList", new string[8] },
		{ "SceneAvatarEye.partsSelectFrameList", new string[8] },
		{ "SceneAvatarEye.partsThumbnailTexture", Enumerable.Repeat("@partsParentList", 8).ToArray() },	// the icon inside each slot
		{ "SceneAvatarMouth.partsParentList", new string[8] },
		{ "SceneAvatarMouth.mouthPartsList", new string[8] },
		{ "SceneAvatarMouth.partsThumbnailTexture", Enumerable.Repeat("@partsParentList", 8).ToArray() },	// the icon inside each slot
		{ "SceneAvatarDecorate.partsParentList", new string[8] },
		{ "SceneAvatarDecorate.decoPartsList", new string[8] },
		{ "SceneAvatarDecorate.partsThumbnailTexture", Enumerable.Repeat("@partsParentList", 8).ToArray() },	// the icon inside each slot
		{ "SceneAvatarHair.colorSelectObjList", new string[11] },
		{ "SceneAvatarEye.colorSelectObjList", new string[11] },
		{ "GashaDrawAnimation.orbAnimation", new string[10] },
		{ "GashaDrawAnimation.getGashaResultTexture_multi", new string[10] },
		{ "GashaDrawAnimation.rotateFlashAnimation_multi", new string[10] },
		{ "GashaDrawAnimation.newIconAnimation_multi", new string[10] },
		{ "GashaPopupGashaResult.rarityIconList", new string[3] },
		{ "GashaPopupGashaResult.guardianBackgroundList", new string[5] },
		{ "SceneAbilityBord.m_AbilityObjectList", new string[14] },
		{ "SceneAbilityBord.m_StatusLabel", new string[11] },
		{ "SceneAbilityBord.m_Status", new string[2] },
		{ "SceneAbilityBord.m_TabButton", new string[4] },
		{ "SceneAbilityBord.m_ScrollView", new string[2] },
		{ "SceneAbilityBord.m_WidgetHeight", new string[2] },
		{ "SceneKitsuneko.popupList", new[] { "KitsunekoPopupCheckBonus", "KitsunekoPopupCheckBonus", "KitsunekoPopupOnlyButton", "KitsunekoPopupConfirmBuyItem", "KitsunekoPopupOnlyButton", "KitsunekoPopupOnlyButton" } },
		// Shop and life events (jobs D)
		{ "ShopCoinBuyPopup.PopupList", new[] { "!CoinBuyPopupAgeConfirmation", "!CoinBuyPopupAgeInput", "!CoinBuyPopupAgeInputConfirmation",
			"!CoinBuyPopupAgeInputError", "!CoinBuyPopupParentalConsent", "!CoinBuyPopupParentalPermission", null, "!CoinBuyPopupUpperLimit",
			null, null } },
		{ "ShopStaminaRecovery.PopupList", new[] { "!@StaminaKitsuneko", "!@StaminaUse", "!ShopStaminaCoinLack", null, "!ShopStaminaMaxError" } },
		{ "CoinUseHistory.PopupList", new[] { "OmModalDialog" } },
		// The shop's popups are prefabs (the Shop's buttons, the header's, a stage confirm's); a pack row and a history row
		// are templates inside them.
		{ "SceneShop.CoinBuyTop", new[] { "prefab", "ShopCoinBuyTop" } },
		{ "SceneShop.StaminaRecovery", new[] { "prefab", "ShopStaminaRecovery" } },
		{ "SceneShop.CoinUseHistory", new[] { "prefab", "CoinUseHistory" } },
		{ "ShopCoinBuyTop.CoinHistory", new[] { "prefab", "CoinUseHistory" } },
		{ "Header.CoinBuyTop", new[] { "prefab", "ShopCoinBuyTop" } },
		{ "Header.StaminaRecovery", new[] { "prefab", "ShopStaminaRecovery" } },
		{ "SceneSoloSelect.StaminaRecovery", new[] { "prefab", "ShopStaminaRecovery" } },
		{ "SceneMultiSelect.StaminaRecovery", new[] { "prefab", "ShopStaminaRecovery" } },
		{ "ShopCoinBuyItemList.ItemTemplate", new[] { "ShopCoinBuyItemTemplate" } },
		{ "CoinUseHistory.CoinUseHistoryTemplate", new[] { "CoinUseHistoryTemplate" } },
		{ "SceneHoneymoonQuest.battleManager", new string[0] },	// made by Initialize
		{ "SceneChangeGeneration.FrontPageList", new string[8] },
		{ "SceneChangeGeneration.BackPageList", new[] { "!ChangeGenerationStaging1", "!ChangeGenerationSeibetu", "!ChangeGenerationStaging2", null, null,
			"!ChangeGenerationSkill", null, "!ChangeGenerationSikiban" } },
		{ "ChangeGenerationSkill.FrontStepList", new string[5] },
		{ "ChangeGenerationSikiban.newAvatarIconBg", new string[4] },
		{ "ChangeGenerationSikiban.newAvatarIconTexture", new string[4] },
		{ "SkillSelectItem.itemTexture", new string[5] },
		{ "SkillSelectItem.itemCountLabel", new string[5] },
		{ "ChangeGenerationSkill.BackStepList", new[] { "SkillSelectSkill", "SkillSelectItem", "SkillConfirmItem", "SkillConfirmSkill", "SkillResult" } },
		// Tutorial scenes: the generation change pages by Page, the avatar popups by Popup, the avatar pages' slots.
		{ "SceneChangeGenerationTutorial1.frontPageList", new string[3] },	// staging parent, staging baby, user setting
		{ "SceneChangeGenerationTutorial1.backPageList", new[] { "!ChangeGenerationTutorialStagingParent", "!ChangeGenerationTutorialStagingBaby", "!ChangeGenerationTutorialUserSetting" } },
		{ "SceneAvatarTutorial.avatarPopupList", new[] { "Sort:OmModalDialog", "NoneItem:OmModalDialog", "Save:OmModalDialog" } },
		{ "AvatarTutorialBodyColor.bodyColorList", new string[4] },
		{ "AvatarTutorialHair.partsParentList", new string[8] },
		{ "AvatarTutorialHair.partsSelectFrameList", new string[8] },
		{ "AvatarTutorialHair.partsThumbnailTexture", new string[8] },
		{ "AvatarTutorialHair.colorSelectObjList", new string[11] },
		{ "AvatarTutorialEye.partsParentList", new string[8] },
		{ "AvatarTutorialEye.partsSelectFrameList", new string[8] },
		{ "AvatarTutorialEye.partsThumbnailTexture", new string[8] },
		{ "AvatarTutorialEye.colorSelectObjList", new string[11] },
		{ "AvatarTutorialMouth.partsParentList", new string[8] },
		{ "AvatarTutorialMouth.mouthPartsList", new string[8] },
		{ "AvatarTutorialMouth.partsThumbnailTexture", new string[8] },
		{ "AvatarTutorialDecorate.partsParentList", new string[8] },
		{ "AvatarTutorialDecorate.decoPartsList", new string[8] },
		{ "AvatarTutorialDecorate.partsThumbnailTexture", new string[8] },
		{ "AvatarTutorialSortPopup.selectedSortIcon", new string[2] },
		{ "AvatarTutorialSortPopup.selectedFilterIcon", new string[4] },
		// Battles (jobs E): pages by SceneSoloSelect.Page, the six quest buttons (Fire .. Special), ten areas a page.
		{ "SceneSoloSelect.PageList", new string[3] },
		{ "SoloStageSelect.grayBG", new string[6] },
		{ "SoloStageSelect.AreaPoint", new[] { "UILabel", "UILabel", "UILabel", "UILabel", "UILabel", "UILabel" } },
		{ "SoloAreaSelect.AreaButton", new string[10] },
		{ "SoloAreaSelect.AreaWhite", new string[10] },
		{ "SoloAreaSelect.AreaOrange", new string[10] },
		{ "SoloAreaSelect.AreaPurple", new string[10] },
		{ "SoloAreaSelect.BtnAreaGray", new string[10] },
		{ "SoloAreaSelect.AreaNumber", new[] { "UILabel", "UILabel", "UILabel", "UILabel", "UILabel", "UILabel", "UILabel", "UILabel", "UILabel", "UILabel" } },
		{ "SoloAreaSelect.ImgClear", new string[10] },
		{ "SoloAreaSelect.ImgNew", new string[10] },
		{ "SoloConfirmation.Attribute", new string[5] },
		{ "SoloConfirmation.textureAttach", new[] { "OmIconTextureAttach", "OmIconTextureAttach", "OmIconTextureAttach" } },
		// Multi select: pages by SceneMultiSelect.Page; attribute icons and reward icons of a stage.
		{ "SceneMultiSelect.BackPageList", new string[3] },
		{ "MultiSelectStageItem.Attribute", new[] { "UISprite", "UISprite", "UISprite", "UISprite", "UISprite" } },
		{ "MultiSelectConfirmation.Attribute", new[] { "UISprite", "UISprite", "UISprite", "UISprite", "UISprite" } },
		{ "MultiSelectConfirmation.textureAttach", new[] { "OmIconTextureAttach", "OmIconTextureAttach", "OmIconTextureAttach" } },
		// Matching room: the four members (the leader first); the lobby's encounter dialog: the three who entered the code.
		{ "SceneMatching.playerInfoUiList", new[] { "MatchingPlayerInfoUI", "MatchingPlayerInfoUI", "MatchingPlayerInfoUI", "MatchingPlayerInfoUI" } },
		{ "HomeEncounterDialog.playerInfoUiList", new[] { "EncounterPlayerInfoUI", "EncounterPlayerInfoUI", "EncounterPlayerInfoUI" } },
		{ "SceneLobby.matchingRequst", new[] { "FightButton" } },
		// Battle results: the icons of the first-clear and the dropped rewards.
		{ "SceneBaseBattleResult.itemClearIcons", new[] { "UITexture", "UITexture", "UITexture" } },
		{ "SceneBaseBattleResult.itemDropIcons", new[] { "UITexture", "UITexture", "UITexture", "UITexture", "UITexture" } },
		{ "OmLoadingLong.dispGuardianData", new string[2] },	// the two guardians the long loading shows
		{ "ResultNoticeUI.messageLabelList", new string[3] },	// the notice's scrolling labels
		{ "SceneKitsunekoRankUp.rankUpAnimation", new[] { "!" } },	// the growth animation, hidden until it plays
		{ "MissionList.NotAchievementScroll", new[] { "!" } },	// the missions open on the completed panel
		{ "FooterApi.AbirityBordIconExc", new[] { "!" } },	// the footer's badge, hidden until the server's footer shows it
	};

	// "Class.field" (a list's entry: "Class.field[i]") -> what the scene saved on that field's object: "parent=field" or
	// "parent=list[i]" (it sits below the object of another field of the same component), "position=x,y,z" (its local position), "member=value" (of its
	// component; for an event list, the method of the component being filled that it calls).
	public static readonly Dictionary<string, string[]> Saved = new Dictionary<string, string[]> {
		// Download: the tips carousel's slots (previous, current, next), one move apart.
		{ "DownloadTipsImage.TipsImageObject[0]", new[] { "position=-500,0,0" } },
		{ "DownloadTipsImage.TipsImageObject[2]", new[] { "position=500,0,0" } },
		// Lobby: the options' push toggles sit in the options (on the menu's option page) and call the menu's handlers; the
		// stamp window opens on its first tab; the missions' lists sit in their panels, with their scroll bars at the top.
		{ "HeaderMenu.OptionPopup", new[] { "parent=PageList[2]" } },
		{ "HeaderMenu.IconOperationOn", new[] { "parent=OptionPopup", "onChange=OnOperationNoticeTouch" } },
		{ "HeaderMenu.IconFavorReturnOn", new[] { "parent=OptionPopup", "onChange=OnFavorReturnNoticeTouch" } },
		{ "HeaderMenu.IconEventOn", new[] { "parent=OptionPopup", "onChange=OnEventNoticeTouch" } },
		{ "HeaderMenu.IconStaminaOn", new[] { "parent=OptionPopup", "onChange=OnStaminaNoticeTouch" } },
		{ "HomeStampInput.stampTabToggles[0]", new[] { "value=true" } },
		{ "MissionList.AchievementTodayScroll", new[] { "parent=AchievementScroll" } },
		{ "MissionList.AchievementNomalScroll", new[] { "parent=AchievementScroll" } },
		{ "MissionList.NotAchievementTodayScroll", new[] { "parent=NotAchievementScroll" } },
		{ "MissionList.NotAchievementNomalScroll", new[] { "parent=NotAchievementScroll" } },
		{ "MissionList.AchievementTodayScrollBar", new[] { "value=0" } },
		{ "MissionList.AchievementNomalScrollBar", new[] { "value=0" } },
		{ "MissionList.NotAchievementTodayScrollBar", new[] { "value=0" } },
		{ "MissionList.NotAchievementNomalScrollBar", new[] { "value=0" } },
		// Propose tutorial: its production is the tutorial's, which ends with the success production.
		{ "SceneProposeTutorial.productionCtrl", new[] { "isTutorial=true" } },
		// Kitsuneko: the growth's skeleton, inside the hidden animation object, saved with its animation.
		{ "SceneKitsunekoRankUp.kitsunekoRenderer", new[] { "parent=rankUpAnimation", "AnimationName=neko_evolution_end" } },
	};

	// The animator controllers' exit transitions (state -> the state it leads to), for the states the code waits on.
	public static readonly Dictionary<string, string> Transitions = new Dictionary<string, string> {
		{ "Open", "Stop" },
		{ "Close", "End" },
	};

	// "Class.field" -> the other components the object of that field carries.
	public static readonly Dictionary<string, string[]> Components = new Dictionary<string, string[]> {
		{ "SceneTitle.ErrorNoneData", new[] { "TitlePopupErrorNoneData" } },
		{ "SceneKitsunekoRankUp.scrollViewObject", new[] { "UICenterOnChild" } },
		{ "SceneGasha.gashaBannerScrollView", new[] { "UICenterOnChild" } },
		{ "SceneLobby.HomeNoticePopupObj", new[] { "HomeNoticePopup" } },
	};

	// "Class.field" -> the name of that field's object, where the code finds it by name.
	public static readonly Dictionary<string, string> Names = new Dictionary<string, string> {
		{ "DownloadTipsDot.DotObject", "DotOff[0]" },
	};

	// "Class.field" -> "Outer.field": the same object as that field of a component it sits below.
	public static readonly Dictionary<string, string> Same = new Dictionary<string, string> {
		{ "DownloadTipsImage.TipsDot", "SceneDownload.downloadTipsDot" },
		{ "DownloadTipsImage.TipsText", "SceneDownload.downloadTipsText" },
	};

	// The game's classes that only its code adds (AddComponent on objects it builds): a placeholder has none of them
	// (the header and footer, parked with the cached player sprites, are not taken for unfinished sprites and dropped).
	public static readonly string[] Built = { "SpinePlayerSprite" };

	// Scene name -> the components its SceneRoot carries beside the scene's class.
	public static readonly Dictionary<string, string[]> RootComponents = new Dictionary<string, string[]> {
		// Lobby: fetched from the root (HomePlayerManager, LobbyNoticeAPI), and the mission button's scene object, which no field reaches.
		{ "Lobby", new[] { "HomePlayerManager", "LobbyNoticeAPI", "HomeMissionListButton" } },
	};
}
