using System;
using System.IO;
using System.Linq;
using Xunit;

// Battles (jobs E) as the Player runs them against the game server stand-in. Started on the battle select scenes,
// which log in by themselves; the file and socket addresses are the game's own settings, as the login splash sets them from
// api_account/get-domain.
[Collection("Engine")]
public class BattleTests : IDisposable
{
	/// <summary>
	/// xUnit makes a new instance for each test, so each test gets a fresh server, state file and
	/// log.
	/// </summary>
	readonly Server server = new Server();

	/// <summary>
	/// Kills the server process and waits for it to exit after each test.
	/// </summary>
	public void Dispose() => server.Dispose();

	/// <summary>
	/// Each device gets its own data folder under the server's folder, so games started with
	/// different device names do not share saved data.
	/// </summary>
	Game Start(string scene, string device = "a")
	{
		var game = new Game(scene, server.Address, Path.Combine(server.Dir, device));
		game.GameType("Torteza.AppConfig").GetMethod("SetCustomResourceDomain").Invoke(null, new object[] { "https://" + server.Address + "/img" });
		Type settings = game.GameType("Torteza.SocketIO.SocketIOSettings");
		// EIO=3 and transport=websocket are the Socket.IO query parameters the battle and lobby
		// sockets connect with.
		settings.GetMethod("SetCustomBattleUrl").Invoke(null, new object[] { "wss://" + server.Address + "/system-multi/battle/?EIO=3&transport=websocket" });
		settings.GetMethod("SetCustomLobbyUrl").Invoke(null, new object[] { "wss://" + server.Address + "/system-multi/home/?EIO=3&transport=websocket" });
		return game;
	}

	/// <summary>
	/// Searches every line logged since the server started, so text from an earlier step still
	/// matches; each wait therefore looks for text that only the awaited step logs.
	/// </summary>
	bool Logged(string text) => server.Lines().Any(l => l.Contains(text));

	// Runs frames until the condition holds; fails with the server's last lines and the screen.
	void Wait(Game game, Func<bool> condition, int max = 1500)
	{
		// Until checks the condition once more after its last frame; on failure the message holds
		// the last 25 log lines, each cut to 400 characters, then the screen dump.
		if (!game.Until(condition, max)) Assert.Fail(string.Join("\n", server.Lines().TakeLast(25).Select(l => l.Length > 400 ? l.Substring(0, 400) : l)) + "\n" + game.Screen());
	}

	/// <summary>
	/// Game.Tap gets max 1 here, so each attempt gives the target one frame to appear; Wait repeats
	/// the attempt until a tap has actually run.
	/// </summary>
	void Tap(Game game, string spec, int wait = 30) => Wait(game, () => game.Tap(spec, wait, 1));

	[Fact]
	public void SoloBattleRunsToItsResult()
	{
		Game game = Start("SoloSelect");
		Wait(game, () => Logged("POST /api_base/header"));
		Tap(game, "SoloStageSelect.OnBtnAreaFire");
		Wait(game, () => Logged("POST /api_quest/list-stage"));
		Tap(game, "SoloAreaSelect.OnAreaButton01");
		Tap(game, "SoloConfirmation.OnStartButton");
		Wait(game, () => game.SceneName == "SceneSoloBattle", 600);
		Wait(game, () => Logged("\"type\":\"startBattle\""), 1500);
		// Taps skill button 1 at most 150 times, 15 frames apart, and stops as soon as the scene
		// leaves SceneSoloBattle.
		for (int i = 0; i < 150 && game.SceneName == "SceneSoloBattle"; i++) game.Tap("BattleManager.OnTapSkillButton:1", 15, 1);
		Wait(game, () => game.SceneName == "SceneSoloBattleResult", 900);
		// useSkill names the battle the room gave (BattleManager read it where nothing set it).
		string room = System.Text.RegularExpressions.Regex.Match(string.Join("\n", server.Lines()), "\"battle_group_id\":\"(\\d+)\"").Groups[1].Value;
		// The battle group id is the first one found in the whole log.
		Assert.Contains(server.Lines(), l => l.Contains(" useSkill {") && l.Contains("\"battleGroupId\":\"" + room + "\""));
		Wait(game, () => game.Screen().Contains("moneyLabel: label \"135\""), 600);	// the stage's 100 and its three enemies'
		Assert.Contains("\"1-1\"", File.ReadAllText(Path.Combine(server.Dir, "state.json")));	// cleared
	}

	[Fact]
	public void MultiBattleTakesANewcomerAndRunsToItsResult()
	{
		Game a = Start("MultiSelect", "a");
		Wait(a, () => Logged("POST /api_base/header"));
		Tap(a, "MultiSelectEventSelect.OnMainEventTouch");
		Wait(a, () => Logged("POST /api_quest/list-stage-multi"));
		Tap(a, "MultiSelectStageItem.StageItemTouch");
		Tap(a, "MultiSelectConfirmation.OnStartButton");
		Wait(a, () => Logged("\"type\":\"startBattle\""), 1500);
		// b is started straight into the battle scene with its own device folder, so it logs in
		// separately and joins a's room as a newcomer.
		Game b = Start("MultiBattle", "b");
		Wait(b, () => Logged("\"type\":\"newCommer\""), 1500);
		// Each game runs frames only when driven, so b is given 10 frames after each of a's taps
		// to keep both sides of the battle moving.
		for (int i = 0; i < 200 && a.SceneName == "SceneMultiBattle"; i++) {
			a.Tap("BattleManager.OnTapSkillButton:1", 10, 1);
			b.Frames(10);
		}
		Wait(a, () => a.SceneName == "SceneMultiBattleResult", 3000);
		Wait(a, () => Logged("\"type\":\"battleResultData\""), 600);
	}

	/// <summary>
	/// Reads an instance field, public or not, from the object's runtime type; a missing name makes
	/// GetField return null and GetValue then throws.
	/// </summary>
	static object Field(object o, string name) => o.GetType().GetField(name, System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Public).GetValue(o);

	[Fact]
	public void CoopCodeMeetsInAMatchingRoomAndEntersOneBattle()
	{
		Game a = Start("Lobby", "a");
		// a's connection is awaited before b starts, so the two connected lines can be told apart
		// by user id.
		Wait(a, () => Logged("\"type\":\"connected\",\"userId\":\"1\""));
		Game b = Start("Lobby", "b");
		Wait(b, () => Logged("\"type\":\"connected\",\"userId\":\"2\""));
		Tap(b, "SceneLobby.OnBattleButton");
		Wait(b, () => b.SceneName == "SceneBattleSelect");
		// The user code is read from a's own load context, since each game has separate static
		// state.
		object me = a.GameType("OmGlobalValues").GetMethod("GetInstance").Invoke(null, null);
		object myData = me.GetType().GetMethod("GetMyselfPlayerData").Invoke(me, null);
		string code = (string)myData.GetType().GetProperty("UserCode").GetValue(myData);
		Tap(b, "SceneBattleSelect.OnSelectedInputUserCode");
		object label = Field(b.Scene, "userCodeLabel");
		// Setting the label's text stands in for typing; the dialog's Yes handler then reads it.
		label.GetType().GetProperty("text").SetValue(label, code);	// the player types the code
		Tap(b, "userCodeDialog/OmModalDialog.OnSelectedYes");
		Wait(b, () => b.SceneName == "SceneMatching");
		Wait(a, () => Logged("\"type\":\"inputedUserCode\""));
		// While a is tapped here, b runs no frames; b only moves on again in its waits below.
		Tap(a, "FightButton.OnFightButton");
		Tap(a, "HomeEncounterDialog.OnToMatchingBattle");
		Wait(a, () => Logged("POST /api_quest/list-multi"));
		Tap(a, "MultiSelectEventSelect.OnMainEventTouch");
		Wait(a, () => Logged("POST /api_quest/list-stage-multi"));
		Tap(a, "MultiSelectStageItem.StageItemTouch");
		Tap(a, "MultiSelectConfirmation.OnStartButton");
		Wait(a, () => Logged("\"type\":\"toSearchMatchingBattle\""));
		Wait(b, () => b.SceneName == "SceneMultiBattle");
		Wait(b, () => Logged("\"type\":\"newCommer\""));
	}

	// Offline: the dummy party and waves, no battle socket. Nothing in the code leads from the emulator's battle to its
	// result (the last wave goes to the debug menu), so the result scene is entered as the battle's clear enters it, with
	// the emulator flag the debug scenes push: it asks api_battle/result.
	[Fact]
	public void EmulatorBattleRunsOfflineAndItsResultUsesTheResultApi()
	{
		Game game = Start("DebugEquipmentBattle");
		Wait(game, () => game.SceneName == "SceneDebugEquipmentBattle" && Logged("POST /api_avatar/info"));
		game.Frames(30);
		// The menu label's click: its UIEventTrigger calls the scene's handler by name.
		game.Scene.GetType().GetMethod("OnTwoHandedSword", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic).Invoke(game.Scene, null);
		Type manager = game.GameType("Belredor.Battle.BattleManager");
		// The pattern binds bm only when GetInstance returns non-null, and the state enum is
		// compared by its name.
		Wait(game, () => manager.GetMethod("GetInstance").Invoke(null, null) is object bm && Field(bm, "state").ToString() == "Playing");
		// The battle runs offline, so the battle socket URL must never have been requested.
		Assert.DoesNotContain(server.Lines(), l => l.Contains("/system-multi/battle/"));
		Type gm = game.GameType("GameManager");
		// The parameters are pushed before ChangeScene so the result scene finds them when it
		// starts.
		gm.GetMethod("PushSceneParam").Invoke(null, new object[] { "questType", 2 });
		gm.GetMethod("PushSceneParam").Invoke(null, new object[] { "is_emulator", true });
		Type sceneEnum = game.GameType("GameManager+Scene");
		gm.GetMethod("ChangeScene").Invoke(null, new object[] { Enum.Parse(sceneEnum, "MultiBattleResult"), Enum.Parse(game.GameType("GameManager+Fade"), "None"), 0.5f, 0f, true });
		Wait(game, () => game.SceneName == "SceneMultiBattleResult" && Logged("POST /api_battle/result"));
		Wait(game, () => game.Screen().Contains("moneyLabel"));
	}
}

// Faults of the battle code (E §4), each through the class that had it.
[Collection("Engine")]
public class BattleFaultTests : IDisposable
{
	public BattleFaultTests() { UnityEngine.EngineHost.Reset(); }
	public void Dispose() { UnityEngine.EngineHost.Reset(); }

	/// <summary>
	/// Serves both battle scene types: the private state field is parsed from its name into that
	/// scene's own enum type, and an unknown name throws.
	/// </summary>
	static object Scene(Type t, string state)
	{
		var scene = new UnityEngine.GameObject("SceneRoot").AddComponent(t);
		var bm = new UnityEngine.GameObject("battleManager").AddComponent<Belredor.Battle.BattleManager>().Set("refPlayingData", new Belredor.Data.BattlePlayingData())
			.Set("refStageData", new Belredor.Data.BattleStageData());
		scene.Set("battleManager", bm);
		System.Reflection.FieldInfo f = t.GetField("state", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic);
		f.SetValue(scene, Enum.Parse(f.FieldType, state));
		return scene;
	}

	[Fact]
	public void LoadingGaugeAutoPartStopsAtItsMaximum()
	{
		object solo = Scene(typeof(SceneSoloBattle), "WaitModelData");
		// A hundred updates leave the automatic part of the gauge at its cap rather than past it.
		for (int i = 0; i < 100; i++) solo.Call("Update");
		Assert.Equal(20f, (float)solo.Get("autoLoadingPercent"));	// 自動進行最大値
		object multi = Scene(typeof(SceneMultiBattle), "WaitModelData");
		multi.Call("Update");
		// Compared to three decimal places, since the value is a float.
		Assert.Equal(70.02f, (float)multi.Get("autoLoadingPercent"), 3);
	}

	// After its last wave the scene waits for the server's clear result, which may come later, still observing the socket.
	[Fact]
	public void MultiBattleListensForTheClearResultAfterItsLastWave()
	{
		object scene = Scene(typeof(SceneMultiBattle), "PlayingWave");
		var stage = new Belredor.Data.BattleStageData();
		stage.WaveDataTable.Add(0, new Belredor.Data.BattleStageData.Wave());
		scene.Set("playingData", new Belredor.Data.BattlePlayingData()).Set("stageData", stage);
		object bm = scene.Get("battleManager");
		// The manager is put straight into EndWave, so the scene's updates take the path that
		// follows its last wave.
		bm.Set("state", Enum.Parse(bm.Get("state").GetType(), "EndWave"));
		Belredor.Socket.BattleSocketManager.socketBattle.addObserver((Torteza.SocketIO.IReceiveMessageObserver)scene);
		for (int i = 0; i < 3; i++) scene.Call("Update");
		var observers = (System.Collections.IList)Belredor.Socket.BattleSocketManager.socketBattle.Get("observers");
		// After three updates the scene must still be registered as an observer of the battle
		// socket.
		Assert.Contains(scene, observers.Cast<object>());
	}

	[Fact]
	public void MatchingRoomSkipsTheLoggedInPlayer()
	{
		// LoginID 7 matches the second member's userId, so that member is the logged-in player.
		Account.Controller.LoginID = "7";
		var slots = new System.Collections.Generic.List<Belredor.Matching.MatchingPlayerInfoUI>();
		for (int i = 0; i < 4; i++) slots.Add(new UnityEngine.GameObject("slot" + i).AddComponent<Belredor.Matching.MatchingPlayerInfoUI>().Fill());
		var room = new UnityEngine.GameObject("SceneRoot").AddComponent<SceneMatching>().Fill(4).Set("playerInfoUiList", slots);
		room.SetParams(new System.Collections.Generic.Dictionary<string, object> {
			{ SceneMatching.PARAM_MATCHING_WORD, "ABCD" }, { SceneMatching.PARAM_MATCHING_TIME_LIMIT, 60000 },
			{ SceneMatching.PARAM_MATCHING_MEMBER, "{\"0\":{\"userId\":3,\"name\":\"L\",\"gender\":1,\"generationCnt\":1},\"1\":{\"userId\":7,\"name\":\"Me\",\"gender\":2,\"generationCnt\":1}}" } });
		room.StartScene();
		var members = (System.Collections.IDictionary)room.Get("playerInfoTable");
		Assert.True(members.Contains(3));
		// The member table is keyed by userId: the other player, 3, is kept and the player's own
		// entry, 7, is skipped.
		Assert.False(members.Contains(7));
	}

	[Fact]
	public void BattleAiStopsObservingTheSocketWithItsSprite()
	{
		new UnityEngine.GameObject("battleManager").AddComponent<Belredor.Battle.BattleManager>();
		// The manager's Start only runs once a frame has run.
		UnityEngine.EngineHost.RunFrame(1f / 60f);	// its Start makes it the battle's manager
		var enemy = new UnityEngine.GameObject("enemy").AddComponent<Belredor.UnitySpine.SpineEnemySprite>();
		enemy.enemyData = new Belredor.Data.EnemyData();
		enemy.StartAi(new System.Collections.Generic.Dictionary<int, Belredor.UnitySpine.SpineBattlePlayerSprite>());
		var observers = (System.Collections.IList)Belredor.Socket.BattleSocketManager.socketBattle.Get("observers");
		object ai = enemy.Get("battleAi");
		Assert.Contains(ai, observers.Cast<object>());
		UnityEngine.Object.Destroy(enemy.gameObject);
		// Removal is checked only after the next frame, which completes the destroy of the enemy's
		// object.
		UnityEngine.EngineHost.RunFrame(1f / 60f);
		Assert.DoesNotContain(ai, observers.Cast<object>());
	}
}
