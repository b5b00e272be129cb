// Stand-in for what the scene files hold that a job reaches: lists the code indexes by position, and components a scene fetches from its own root.
using System.Collections.Generic;

public static class Scenes
{
	// "Class.field" -> one placeholder per position, carrying the class named (null: a plain placeholder object).
	// For a field of a component type the class is that component's (or a subclass of it).
	public static readonly Dictionary<string, string[]> Lists = new Dictionary<string, string[]> {
		{ "SceneLogin.PageList", new[] { "SceneLoginSplash", "SceneLoginHeadsUp", "SceneLoginUseRulesConsent", "SceneLoginUseRules", "SceneLoginNoConsent" } },
		// Shop and life events (jobs D)
		{ "ShopCoinBuyPopup.PopupList", new[] { "CoinBuyPopupAgeConfirmation", "CoinBuyPopupAgeInput", "CoinBuyPopupAgeInputConfirmation", "CoinBuyPopupAgeInputError",
			"CoinBuyPopupParentalConsent", "CoinBuyPopupParentalPermission", null, "CoinBuyPopupUpperLimit", null, null } },
		{ "ShopStaminaRecovery.PopupList", new[] { "@StaminaKitsuneko", "@StaminaUse", "ShopStaminaCoinLack", null, "ShopStaminaMaxError" } },
		{ "CoinUseHistory.PopupList", new[] { "OmModalDialog" } },
		{ "SceneChangeGeneration.FrontPageList", new string[8] },
		{ "SceneChangeGeneration.BackPageList", new[] { "ChangeGenerationStaging1", "ChangeGenerationSeibetu", "ChangeGenerationStaging2", null, null,
			"ChangeGenerationSkill", null, "ChangeGenerationSikiban" } },
		{ "ChangeGenerationSkill.FrontStepList", new string[5] },
		{ "ChangeGenerationSikiban.newAvatarIconBg", new string[4] },
		{ "ChangeGenerationSikiban.newAvatarIconTexture", new string[4] },
		{ "SkillSelectItem.itemTexture", new string[5] },
		{ "SkillSelectItem.itemCountLabel", new string[5] },
		{ "ChangeGenerationSkill.BackStepList", new[] { "SkillSelectSkill", "SkillSelectItem", "SkillConfirmItem", "SkillConfirmSkill", "SkillResult" } },
	};

	// Scene name -> the components its SceneRoot carries beside the scene's class.
	public static readonly Dictionary<string, string[]> RootComponents = new Dictionary<string, string[]> {
	};
}
