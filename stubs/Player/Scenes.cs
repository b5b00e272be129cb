// Stand-in for what the scene files hold that a job reaches: lists the code indexes by position, and components a scene fetches from its own root.
using System.Collections.Generic;

public static class Scenes
{
	// "Class.field" -> one placeholder per position, carrying the class named (null: a plain placeholder object).
	// For a field of a component type the class is that component's (or a subclass of it).
	public static readonly Dictionary<string, string[]> Lists = new Dictionary<string, string[]> {
		{ "SceneLogin.PageList", new[] { "SceneLoginSplash", "SceneLoginHeadsUp", "SceneLoginUseRulesConsent", "SceneLoginUseRules", "SceneLoginNoConsent" } },
		{ "SceneDownload.pageGameObjs", new string[] { null, null } },	// select type, download
		{ "DownloadTipsImage.TipsImageObject", new string[] { null, null, null } },	// previous, current, next
	};

	// Scene name -> the components its SceneRoot carries beside the scene's class.
	public static readonly Dictionary<string, string[]> RootComponents = new Dictionary<string, string[]> {
	};
}
