// Stand-in for what the scene files hold that a job reaches: lists the code indexes by position, and components a scene fetches from its own root.
using System.Collections.Generic;

public static class Scenes
{
	// "Class.field" -> one placeholder per position, carrying the class named (null: a plain placeholder object).
	// For a field of a component type the class is that component's (or a subclass of it).
	public static readonly Dictionary<string, string[]> Lists = new Dictionary<string, string[]> {
		{ "SceneLogin.PageList", new[] { "SceneLoginSplash", "SceneLoginHeadsUp", "SceneLoginUseRulesConsent", "SceneLoginUseRules", "SceneLoginNoConsent" } },
		// Lobby: popups by their enums (PresentBox.Popup, LobbyNotice.Popup, HomeStampInput.Popup, Profile.Popup, HeaderMenu.Page),
		// login bonus sheets by LoginBonusType / AppendType, a sheet's days.
		{ "PresentBox.DialogList", new string[6] },
		{ "LobbyNotice.PopupList", new string[2] },
		{ "HomeStampInput.PopupList", new string[2] },
		{ "Profile.PopupList", new string[3] },
		{ "HeaderMenu.PageList", new string[11] },
		{ "LoginBonusMain.loginBonusSheetObject", new[] { "SuccessionLoginBonus", "EventLoginBonus", "TotalLoginBonus", null } },
		{ "LoginBonusMain.appendLoginBonusSheetObject", new[] { "SingleAppendLoginBonus", "SingleAppendLoginBonus", "SingleAppendLoginBonus", "SingleAppendLoginBonus", "SingleAppendLoginBonus", "MultiAppendLoginBonus" } },
		{ "TotalLoginBonus.loginBonusItemTexture", new string[7] },
		{ "TotalLoginBonus.loginAddedIcon", new string[7] },
		{ "TotalLoginBonus.loginBonusCountLabel", new string[7] },
		{ "TotalLoginBonus.loginBonusDayCountLabel", new string[7] },
		{ "TotalLoginBonus.loginRandomFlash", new string[7] },
	};

	// Scene name -> the components its SceneRoot carries beside the scene's class.
	public static readonly Dictionary<string, string[]> RootComponents = new Dictionary<string, string[]> {
		{ "Lobby", new[] { "HomePlayerManager", "LobbyNoticeAPI" } },
	};
}
