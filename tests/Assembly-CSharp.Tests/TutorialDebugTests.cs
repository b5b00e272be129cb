/*
 * These are two test classes. TutorialDebugTests builds single scene components on inactive
 * GameObjects, sets their private fields by reflection, and calls their methods directly to check
 * one behaviour at a time. TutorialRunTests drives the whole game from Main against a Server with
 * Game.Tap and Game.Until, and reads the tutorial_step the server keeps in state.json. Restart
 * stops that server, rewrites the step in the state file and starts a new server on it, so the
 * game logs in again and resumes wherever the edited step sends it.
 */
using System.Collections;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text.Json.Nodes;
using UnityEngine;
using Xunit;

// The tutorial chain and the debug scenes (jobs F), and the faults mended in them.
[Collection("Engine")]
public class TutorialDebugTests : System.IDisposable
{
	/// <summary>
	/// These flags reach the private static fields, GameManager.instance and
	/// SceneDebugMenu.isFirstScene.
	/// </summary>
	const BindingFlags Static = BindingFlags.Static | BindingFlags.NonPublic;

	public TutorialDebugTests() { EngineHost.Reset(); }
	/// <summary>
	/// Dispose undoes what the tests set globally: the GameManager singleton, the logged-on player
	/// (put back to empty values at step 0) and both custom domains. It then resets the engine
	/// host.
	/// </summary>
	public void Dispose()
	{
		typeof(GameManager).GetField("instance", Static).SetValue(null, null);
		OmGlobalValues.GetInstance().OnLogonPlayer("", "0", 0);
		Torteza.AppConfig.SetCustomAppDomain(null);
		Torteza.AppConfig.SetCustomResourceDomain(null);
		EngineHost.Reset();
	}

	/// <summary>
	/// The component comes back on an inactive object, so tests can wire its fields before any
	/// lifecycle call and then invoke Boot, Update or other methods themselves.
	/// </summary>
	static T Inactive<T>(string name) where T : Component
	{
		var go = new GameObject(name);
		go.SetActive(false);	// Awake waits until the scene's wiring is in
		return go.AddComponent<T>();
	}

	[Fact]
	public void ResumingAtNameDecisionOpensTheNamePage()
	{
		new GameObject("Sound").AddComponent<Sound>().Set("bgmSettingTable", new Hashtable());
		// Logging on at NAME_DECISION is what Boot reads, so it opens the name page rather than
		// the gender choice.
		OmGlobalValues.GetInstance().OnLogonPlayer("s", "1", (int)OmGlobalValues.Tutorial.NAME_DECISION);
		var setting = new GameObject("setting").AddComponent<ChangeGenerationTutorialUserSetting>().Fill();
		setting.Boot(Inactive<SceneChangeGenerationTutorial1>("SceneRoot"));
		Assert.True(((GameObject)setting.Get("registUserNameObject")).activeSelf);
		Assert.False(((GameObject)setting.Get("selectGenderObject")).activeSelf);
	}

	[Fact]
	public void TutorialResultSceneIsItselfToTheBattleSocket()
	{
		var scene = Inactive<SceneMultiBattleResultTutorial>("SceneRoot");
		var socket = new Torteza.SocketIO.SocketIOManager();
		socket.addObserver(scene);
		socket.addObserver(scene);	// StartScene and the base StartScene both register it
		// The list can be empty after a single delObserver only if the second addObserver left no
		// extra entry behind.
		socket.delObserver(scene);
		Assert.Empty((IList)socket.Get("observers"));

		var manager = Inactive<GameManager>("Main");
		// OnRecieve is tested through a GameManager whose currentSceneClass is this scene. The
		// private static instance is set here and cleared again in Dispose.
		typeof(GameManager).GetField("instance", Static).SetValue(null, manager);
		manager.currentSceneClass = scene;
		scene.Set("isReceivedPropose", false);
		// A message of type "proposed" must turn isReceivedPropose from false to true.
		scene.OnRecieve("{\"type\":\"proposed\"}");
		Assert.True((bool)scene.Get("isReceivedPropose"));
	}

	[Fact]
	public void TutorialBattleLoadingGaugeAutoPartStopsAtItsMaximum()
	{
		var bm = new GameObject("battleManager").AddComponent<Belredor.Battle.BattleManager>().Set("refPlayingData", new Belredor.Data.BattlePlayingData())
			.Set("refStageData", new Belredor.Data.BattleStageData());
		// The gauge starts at 79.99, just below 80. After three Update calls in WaitModelData the
		// test expects exactly 80f, the auto part's top.
		var scene = Inactive<SceneMultiBattleTutorial>("SceneRoot").Set("battleManager", bm).Set("autoLoadingPercent", 79.99f);
		FieldInfo state = typeof(SceneMultiBattleTutorial).GetField("state", BindingFlags.Instance | BindingFlags.NonPublic);
		// The private state enum is set from its name through the field's own type.
		state.SetValue(scene, System.Enum.Parse(state.FieldType, "WaitModelData"));
		for (int i = 0; i < 3; i++) scene.Call("Update");
		Assert.Equal(80f, (float)scene.Get("autoLoadingPercent"));
	}

	[Fact]
	public void DebugMenuSwitchesServerAfterItsStartUp()
	{
		typeof(SceneDebugMenu).GetField("isFirstScene", Static).SetValue(null, true);
		var dev = new GameObject("dev").AddComponent<UIToggle>();
		var stg = new GameObject("stg").AddComponent<UIToggle>();
		var menu = Inactive<SceneDebugMenu>("SceneRoot").Set("serverToggleList", new System.Collections.Generic.List<UIToggle> { dev, stg });
		menu.OnChangeServerDev1();	// the toggle's own start-up call
		menu.Call("Update");
		dev.value = true;
		menu.OnChangeServerDev1();
		// The second OnChangeServerDev1, coming after Update with the dev toggle on, must switch
		// the app domain to the dev1 host.
		Assert.Equal("app-test-dev1.example", Torteza.AppConfig.GetCustomAppDomain());
	}
}

// The tutorial chain and the debug scenes, as the Player runs them with taps, against the game server stand-in.
[Collection("Engine")]
public class TutorialRunTests : System.IDisposable
{
	/// <summary>
	/// This field is not readonly because Restart replaces the server with a new one.
	/// </summary>
	Server server = new Server();
	readonly string state, device;

	public TutorialRunTests()
	{
		// state.json is read after the server is disposed, so Restart depends on the file
		// outliving the server. The game's device folder sits beside it, so its saved login
		// carries across restarts.
		state = Path.Combine(server.Dir, "state.json");
		device = Path.Combine(server.Dir, "a");
	}

	public void Dispose() => server.Dispose();

	// From Main by taps through Login (first run), Title and Download (first run) to the scene of the player's step.
	Game Start(bool first = false)
	{
		var game = new Game("Main", server.Address, device);
		if (first) Assert.True(game.Tap("SceneLoginUseRulesConsent.OnButtonOK"));
		// The game-start button answers once the title's own requests are done.
		Assert.True(game.Until(() => game.SceneName == "SceneTitle" && new[] { "isPlayingLogin", "isPlayingGetUrl", "isGetVerUp" }
			.All(f => !(bool)game.Scene.GetType().GetField(f, BindingFlags.Instance | BindingFlags.NonPublic).GetValue(game.Scene))));
		Assert.True(game.Tap("SceneTitle.OnGameStart"));
		// Only a first run stops at Download for the base pack choice.
		if (first) Assert.True(game.Tap("SceneDownload.OnSelectedBasePack"));
		return game;
	}

	// A run stopped and started again: the server restarted on its kept state, with the player at that step.
	Game Restart(int step)
	{
		server.Dispose();
		JsonNode s = JsonNode.Parse(File.ReadAllText(state));
		// Only the first user's tutorial_step is changed; everything else in the kept state stays
		// as it was.
		s["users"][0]["tutorial_step"] = step;
		File.WriteAllText(state, s.ToJsonString());
		server = new Server("--state", state);
		return Start();
	}

	int Step() => (int)JsonNode.Parse(File.ReadAllText(state))["users"][0]["tutorial_step"];

	/// <summary>
	/// This counts the server's battle-socket log lines that carry a message of the given type.
	/// </summary>
	int Sent(string type) => server.Lines().Count(l => l.StartsWith("WS battle ") && l.Contains("{\"type\":\"" + type + "\""));

	[Fact]
	public void NewAccountRunsTheWholeTutorialToTheLobby()
	{
		Game game = Start(true);
		Assert.True(game.Until(() => game.SceneName == "SceneTutorialPrologue"));
		// A new account reaches the prologue at step 1.
		Assert.Equal(1, Step());
		// The prologue ends with its animation, or with the skip button.
		Assert.True(game.Until(() => game.SceneName != "SceneTutorialPrologue" || game.Tap("SceneTutorialPrologue.OnSlipBtn", 30, 1) && false));
		// Each wave opens its tutorial panel, which holds the battle until it is closed; skills win the wave.
		string[] panels = { "SkillInvocation", "Synchronize", "QTE" };
		for (int wave = 0; wave < 3; wave++) {
			Assert.True(game.Tap(panels[wave] + "(Clone)/OmModalDialog.OnSelectedYes", 1, 3000));
			// The server holds step 200 through all three battle waves.
			Assert.Equal(200, Step());
			// The "Tap && false" form keeps tapping the skill button on each poll without ending
			// the wait itself. The wait ends only when more toNextWave messages have been sent
			// than the wave index; for wave 0, the first one ends it.
			Assert.True(game.Until(() => Sent("toNextWave") > wave || game.Tap("BattleManager.OnTapSkillButton:1", 60, 1) && false, 3000));
		}
		Assert.True(game.Until(() => game.SceneName == "SceneMultiBattleResultTutorial" && game.Scene.Get("state").ToString() == "WaitNext", 3000));
		Assert.Equal(400, Step());	// battle-clear
		Assert.True(game.Tap("SceneMultiBattleResultTutorial.OnToNextFromResult"));
		Assert.True(game.Tap("Propose(Clone)/OmModalDialog.OnSelectedYes"));
		Assert.True(game.Tap("SceneMultiBattleResultTutorial.OnConfirmPropose"));
		Assert.True(game.Tap("ChangeGenerationTutorialStagingParent.OnSkipButton", 30, 3000));
		Assert.True(game.Tap("ChangeGenerationTutorialStagingBaby.OnSkipButton"));
		Assert.True(game.Tap("ChangeGenerationTutorialUserSetting.CallBackKey"));	// the tutorial panel's OK
		Assert.True(game.Tap("ChangeGenerationTutorialUserSetting.OnSelectWoman"));
		Assert.True(game.Tap("ChangeGenerationTutorialUserSetting.OnGenderDecideButton"));
		Assert.True(game.Tap("nameInputObject/UIInput.set_value:Aoi"));
		Assert.True(game.Tap("ChangeGenerationTutorialUserSetting.InputUserName"));
		Assert.True(game.Tap("ChangeGenerationTutorialUserSetting.OnUserNameDecideButton"));
		Assert.True(game.Until(() => game.SceneName == "SceneAvatarTutorial"));
		Assert.Equal(600, Step());
		Assert.True(game.Tap("SceneAvatarTutorial.OnBackKey"));	// the tutorial panel's OK
		Assert.True(game.Tap("SceneAvatarTutorial.OnAvatarDecideButton"));
		Assert.True(game.Tap("Save/AvatarTutorialDecidePopup.OnDecideButton"));
		Assert.True(game.Tap("SceneChangeGenerationTutorial2.OnSkipButton"));
		Assert.True(game.Tap("SceneLobbyTutorial.OnBackKey"));
		Assert.True(game.Until(() => game.SceneName == "SceneLobby"));
		// The second argument prints the screen if the check fails.
		Assert.True(game.Until(() => game.Screen().Contains("PlayerName: label \"Aoi\"") && game.Screen().Contains("RankText: label \"2\""), 3000), game.Screen());
		// Reaching the Lobby ends the tutorial at step 0, and OnSelectWoman is stored as gender 2.
		Assert.Equal(0, Step());
		Assert.Equal(2, (int)JsonNode.Parse(File.ReadAllText(state))["users"][0]["gender"]);
	}

	[Fact]
	public void RestartsResumeAtTheirStep()
	{
		Game game = Start(true);
		Assert.True(game.Until(() => game.SceneName == "SceneTutorialPrologue"));

		// Resuming at 300 opens the battle result and moves the step to 400.
		game = Restart(300);
		Assert.True(game.Until(() => game.SceneName == "SceneMultiBattleResultTutorial"));
		Assert.True(game.Until(() => game.Screen().Contains("label \"Tutorial\"")));
		Assert.Equal(400, Step());

		// The steps are not restarted in rising order (800, then 600), so each resume follows the
		// stored step, not earlier progress.
		game = Restart(800);
		Assert.True(game.Until(() => game.SceneName == "SceneChangeGenerationTutorial2"));

		game = Restart(600);
		Assert.True(game.Until(() => game.SceneName == "SceneAvatarTutorial"));
	}

	[Fact]
	public void DebugScenesOpenTheServersErrorClearTutorialPanelsAndFetchTheFullPack()
	{
		var game = new Game("DebugErrorDialog", server.Address, device);
		// The dialog for code 3002 must show that code in its text.
		Assert.True(game.Tap("SceneDebugErrorDialog.OnSelectedDialog:3002", 120));
		Assert.True(game.Until(() => game.Screen().Contains("3002[-]")));

		var panels = new Game("DebugTutorialPanel", server.Address, device);
		Assert.True(panels.Until(() => (bool)panels.GameType("Account.Controller").GetMethod("IsLogon").Invoke(null, null) && panels.Screen().Contains("PANEL_ID_KITSUNEKO")));
		// OnPanelIdKituneko is private, so it is invoked by reflection, as the panel list's button
		// would.
		panels.Scene.GetType().GetMethod("OnPanelIdKituneko", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(panels.Scene, null);
		Assert.True(panels.Until(() => server.Requests().Contains("/api_tutorial_panel/clear")));
		// Thirty frames pass before state.json is read, and its cleared_tutorial_panels must then
		// hold panel 12.
		panels.Frames(30);
		Assert.Contains(12, JsonNode.Parse(File.ReadAllText(state))["users"][0]["cleared_tutorial_panels"].AsArray().Select(n => (int)n));

		var resources = new Game("DebugResourceManager", server.Address, device);
		// The resource domain points at the server's /img host before any fetch is tapped.
		resources.GameType("Torteza.AppConfig").GetMethod("SetCustomResourceDomain").Invoke(null, new object[] { "https://" + server.Address + "/img" });
		Assert.True(resources.Tap("SceneDebugResourceManager.OnSelectedResourceFileList", 120));	// the list first: a pack fetches what it lists
		Assert.True(resources.Until(() => resources.Screen().Contains("State:Done File List")));
		Assert.True(resources.Tap("SceneDebugResourceManager.OnSelectedPackFullLoad"));
		Assert.True(resources.Until(() => resources.Screen().Contains("State:Success Pack File")));
		// The full pack's file must be among the requests the server logged.
		Assert.Contains("/img/android/1_0/pack_full_01.bin", server.Requests());
	}
}
