/*
 * Drives the Lobby two ways. Most tests start the whole game in its own load context against a
 * game server process, tap through it, and check the screen text, the server's request log and its
 * state file. The later tests build single components (PresentBox, HeaderMenu, LobbyNotice)
 * directly and hand them an already finished ApiConnect. Reset runs when a test object is made and
 * again when it is disposed, so no test sees another's engine objects or header.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text.Json.Nodes;
using UnityEngine;
using Xunit;

[Collection("Engine")]
public class LobbyTests : System.IDisposable
{
	Server server;
	/// <summary>
	/// The server is made on first use of S, so the component tests start no process, and Dispose
	/// only kills one that was made.
	/// </summary>
	Server S => server ??= new Server();

	public LobbyTests() { Reset(); }
	public void Dispose() { Reset(); server?.Dispose(); }

	// The Lobby started by itself (it logs in on its own), with the file host's and home socket's addresses that the
	// Login's get-domain gives.
	Game Lobby(string device = "a")
	{
		// Each device name gets its own data folder under the server's directory; calling this
		// twice with the same name reuses that folder, as the once-a-day test does.
		var g = new Game("Lobby", S.Address, Path.Combine(S.Dir, device));
		// The Game constructor only calls Player.Start and frames run only inside Until, so these
		// addresses are set before the first frame runs.
		g.GameType("Torteza.AppConfig").GetMethod("SetCustomResourceDomain").Invoke(null, new object[] { "https://" + S.Address + "/img" });
		g.GameType("Torteza.SocketIO.SocketIOSettings").GetMethod("SetCustomLobbyUrl").Invoke(null, new object[] { "wss://" + S.Address + "/system-multi/home/?EIO=3&transport=websocket" });
		g.GameType("Torteza.SocketIO.SocketIOSettings").GetMethod("SetCustomBattleUrl").Invoke(null, new object[] { "wss://" + S.Address + "/system-multi/battle/?EIO=3&transport=websocket" });
		return g;
	}

	// The first visit of the day: login bonus, mission reward, login notice, each closed by its button.
	static void LoginChain(Game g)
	{
		// The popups are closed in the order they appear; Tap waits for each class to exist, so a
		// wrong order fails at that tap after its frame limit, with the tap's name as the message.
		foreach (string t in new[] { "TotalLoginBonus.OnDecideButton", "MissionRewardMultiPopup.OnButtonOk", "LobbyNotice.OnListPopupCloseButton" })
			Assert.True(g.Tap(t), t);
	}

	bool Requested(Game g, string path) => g.Until(() => S.Requests().Contains(path));

	JsonNode Player(int i = 0) => JsonNode.Parse(File.ReadAllText(Path.Combine(S.Dir, "state.json")))["users"][i];

	// The user ids the player's lobby holds (its own first), from its HomePlayerManager.
	static List<string> Group(Game g)
	{
		System.Type t = g.GameType("HomePlayerManager");
		// Looks the manager up among that game's own live behaviours, by the type from its load
		// context; First throws while the lobby has no manager yet.
		object pm = ((System.Collections.IEnumerable)g.Type("Libraries", "UnityEngine.EngineHost").GetMethod("Behaviours").Invoke(null, null)).Cast<object>().First(b => b.GetType() == t);
		// Copies the private list so later frames cannot change what the caller holds.
		return new List<string>((List<string>)t.GetField("groupUserIdList", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(pm));
	}

	// The player's avatars in its lobby (loaded), by user id.
	static System.Collections.IDictionary Shown(Game g)
	{
		System.Type t = g.GameType("HomePlayerManager");
		// FirstOrDefault with an empty dictionary lets callers poll this before the manager
		// exists, where Group would throw.
		object pm = ((System.Collections.IEnumerable)g.Type("Libraries", "UnityEngine.EngineHost").GetMethod("Behaviours").Invoke(null, null)).Cast<object>().FirstOrDefault(b => b.GetType() == t);
		return pm == null ? new Dictionary<string, object>() : (System.Collections.IDictionary)t.GetField("playerSpriteTable", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(pm);
	}

	// Where an avatar stands in a player's lobby (x, y).
	static (float, float) Position(Game g, string userId)
	{
		// Read through reflection because the sprite's types belong to the game's load context,
		// not the test's; x and y are fields of the position value.
		object sprite = Shown(g)[userId], transform = sprite.GetType().GetProperty("transform").GetValue(sprite);
		object p = transform.GetType().GetProperty("localPosition").GetValue(transform);
		return ((float)p.GetType().GetField("x").GetValue(p), (float)p.GetType().GetField("y").GetValue(p));
	}

	// Two devices in one lobby group, their frames taken in turn (each with its own data folder).
	bool Both(Game a, Game b, System.Func<bool> until)
	{
		// The condition is checked before each pair of frames and once more after the last, and a
		// and b get one frame each per turn.
		for (int i = 0; i < 1500 && !until(); i++) {
			// The variable is process-wide and the last Game made left it on its own folder, so it
			// is pointed at each device's folder before that device's frame; a must be device a
			// and b device b.
			System.Environment.SetEnvironmentVariable("STANDIN_DATA_DIR", Path.Combine(S.Dir, "a"));
			a.Frames(1);
			System.Environment.SetEnvironmentVariable("STANDIN_DATA_DIR", Path.Combine(S.Dir, "b"));
			b.Frames(1);
		}
		return until();
	}

	[Fact]
	public void HomeSocketSeesAnotherPlayerArriveAndLeave()
	{
		Game a = Lobby("a");
		// Runs a alone until the server logs a login socket connection, before b is even created.
		Assert.True(a.Until(() => S.Lines().Any(l => l.Contains(" login ") && l.Contains("connected"))));
		Game b = Lobby("b");
		Assert.True(Both(a, b, () => Group(a).Contains("2")));
		Assert.Equal(new[] { "2", "1" }, Group(b));
		// b's stamp over b's avatar in a's lobby; a's tap on the background walks a's avatar there in b's.
		Assert.True(Both(a, b, () => Shown(a).Contains("2") && Shown(b).Contains("1")));
		Assert.True(b.Tap("HomeStampInput.OnSelectedStamp:2"));
		// Waits for a line of a's screen under its copy of the attach UI whose sprite is stamp_2.
		Assert.True(Both(a, b, () => a.Screen().Split('\n').Any(l => l.Contains("SpinePlayerAttachUI(Clone)/") && l.EndsWith("sprite stamp_2"))));
		Assert.True(a.Tap("HomePlayerManager.OnTapBackground"));
		// The tuples are compared exactly, so the walk must end with a's avatar at the same local
		// position in both lobbies.
		Assert.True(Both(a, b, () => Position(b, "1") == Position(a, "1")));
		// The socket manager is reached through its GetInstance in b's load context; after the
		// close, a's group is polled until 2 leaves it.
		b.GameType("Belredor.Socket.HomeSocketManager").GetMethod("Close").Invoke(b.GameType("Belredor.Socket.HomeSocketManager").GetMethod("GetInstance").Invoke(null, null), null);
		Assert.True(Both(a, b, () => !Group(a).Contains("2")));
	}

	// a starts a multi battle: b's lobby shows a waiting for co-op; b's tap on a's avatar asks, and yes enters a's battle.
	[Fact]
	public void APlayerWaitingForCoopOpensTheMatchingDialog()
	{
		Game a = Lobby("a");
		// The name Aoi set here is what the later tap selects the avatar by and what the dialog
		// text must include.
		foreach (string t in new[] { "Header.OnMenuOpenButton", "HeaderMenu.OnProfile", "Profile.AccessNameInput:Aoi" })
			Assert.True(a.Tap(t), t);
		Assert.True(Requested(a, "/api_tutorial_config/set-name"));
		Game b = Lobby("b");
		Assert.True(Both(a, b, () => Shown(b).Contains("1")));
		foreach (string t in new[] { "SceneLobby.OnBattleButton", "SceneBattleSelect.OnBtnMulti", "MultiSelectEventSelect.OnMainEventTouch", "MultiSelectStageItem.StageItemTouch", "MultiSelectConfirmation.OnStartButton" })
			Assert.True(a.Tap(t), t);
		// The co-op wait shows in the server's log as a matchingStatus message with isEnable 1.
		Assert.True(Both(a, b, () => S.Lines().Any(l => l.Contains("\"type\":\"matchingStatus\"") && l.Contains("\"isEnable\":1"))));
		// The part before the slash picks the sprite under the object named Aoi.
		Assert.True(b.Tap("Aoi/SpinePlayerSprite.OnClickPlayer"));
		Assert.Contains("1代目 Aoiさんと「竜の巣」で共闘しますか？", b.Screen());
		Assert.True(b.Tap("confirmDialog/OmModalDialog.OnSelectedYes"));
		Assert.True(Both(a, b, () => S.Lines().Any(l => l.Contains("\"type\":\"newCommer\""))));
	}

	[Fact]
	public void LobbyTopShowsTheLoginChainThenBanners()
	{
		Game g = Lobby();
		Assert.True(g.Until(() => g.Screen().Contains("TotalLoginBonus/loginDayCountLabel: label \"1\"")));
		LoginChain(g);
		Assert.True(Requested(g, "/api_lobby/banner"));
		string[] r = S.Requests();
		// The lobby's top must be requested before the information list.
		Assert.True(System.Array.IndexOf(r, "/api_lobby/top") < System.Array.IndexOf(r, "/api_information/list"));
		Assert.Contains("HeaderPanelCs/StaminaNow: label \"20\"", g.Screen());
	}

	[Fact]
	public void LoginBonusComesOnceADayIntoThePresentBox()
	{
		LoginChain(Lobby());
		Game g = Lobby();
		// Both games share one server log, so the second start is known by the second
		// /api_lobby/top.
		Assert.True(g.Until(() => S.Requests().Count(x => x == "/api_lobby/top") == 2));
		Assert.True(g.Tap("HomeNoticePopup.OnBtnPresentBox"));
		Assert.True(g.Until(() => g.Screen().Contains("累計ログインボーナス 1日目")));
		Assert.DoesNotContain("TotalLoginBonus", g.Screen());
	}

	[Fact]
	public void HeaderMenuKeepsPushTogglesAndProfileName()
	{
		Game g = Lobby();
		LoginChain(g);
		// One touch of a toggle sends it (the menu's own setting of the toggles was taken by their handlers, which the scene wires).
		foreach (string t in new[] { "Header.OnMenuOpenButton", "HeaderMenu.OnOption", "IconOperationOn/UIToggle.OnClick" })
			Assert.True(g.Tap(t), t);
		Assert.True(Requested(g, "/api_menu/set-push-notice"));
		Assert.True(g.Tap("HeaderMenu.OnProfile"));
		Assert.True(g.Tap("Profile.AccessNameInput:A"));	// one character: the server refuses it
		Assert.True(g.Tap("Profile.AccessNameInput:Alice"));
		// Both names are sent, the refused one and the accepted one, so the count must reach 2.
		Assert.True(g.Until(() => S.Requests().Count(x => x == "/api_tutorial_config/set-name") == 2));
		g.Frames(30);
		Assert.Equal("Alice", (string)Player()["name"]);
		Assert.Equal(1, (int)Player()["lobby"]["push_notification"]["1"]);
		Assert.Contains("ProfiPopup/MatchingLabel: label \"" + (string)Player()["user_code"] + "\"", g.Screen());
	}

	// The footer's ability board badge, hidden in the scene, shows while the player has ability points to spend.
	[Fact]
	public void FooterShowsTheAbilityBoardBadgeWhilePointsRemain()
	{
		Game g = Lobby();
		Assert.True(Requested(g, "/api_base/footer"));
		System.Type t = g.GameType("FooterApi");
		// Found by exact type among this game's live behaviours; the badge field is then read by
		// its name.
		object api = ((System.Collections.IEnumerable)g.Type("Libraries", "UnityEngine.EngineHost").GetMethod("Behaviours").Invoke(null, null)).Cast<object>().First(b => b.GetType() == t);
		object badge = t.GetField("AbirityBordIconExc", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(api);
		Assert.True(g.Until(() => (bool)badge.GetType().GetProperty("activeSelf").GetValue(badge)));
	}

	[Theory]
	[InlineData("SceneLobby.OnAbilityBordButton", "SceneAbilityBord")]
	[InlineData("SceneLobby.OnChangeKitsunekoScene", "SceneKitsuneko")]
	public void LobbyButtonsChangeScene(string tap, string scene)
	{
		Game g = Lobby();
		LoginChain(g);
		Assert.True(g.Tap(tap));
		// SceneName is the current scene object's type name, null while there is none.
		Assert.True(g.Until(() => g.SceneName == scene));
	}

	[Fact]
	public void NoticeListOpensItsDetailAndBadgeCountsPresents()
	{
		Game g = Lobby();
		Assert.True(g.Tap("TotalLoginBonus.OnDecideButton"));
		Assert.True(g.Tap("MissionRewardMultiPopup.OnButtonOk"));
		// The chain is taken only up to the notice list, where an item is tapped instead of the
		// close button.
		Assert.True(g.Tap("LobbyNoticeItem.OnLobbyNoticeItemTouch"));
		Assert.True(g.Until(() => g.Screen().Contains("LobbyNoticeDetail/Detail: label \"メンテナンスのお知らせ\"")));
		Assert.Contains("SceneRoot/ReceiptLabel: label \"8\"", g.Screen());
	}

	[Fact]
	public void PresentsReceiveOneThenAllIntoCoinsMoneyAndStamina()
	{
		Game g = Lobby();
		LoginChain(g);
		foreach (string t in new[] { "HomeNoticePopup.OnBtnPresentBox", "PresentBoxItem.ReceiptButton" })
			Assert.True(g.Tap(t), t);
		// Receiving the first row alone takes the header's MagatamaText to 150 before receive-all
		// is tried.
		Assert.True(g.Until(() => g.Screen().Contains("HeaderPanelCs/MagatamaText: label \"150\"")));
		foreach (string t in new[] { "PresentReceiptPopup.OnBtnOk", "PresentBoxPopup.OnBtnReceiptAll" })
			Assert.True(g.Tap(t), t);
		Assert.True(g.Until(() => g.Screen().Contains("HeaderPanelCs/StaminaMax: label \"/30\"")));
		Assert.Contains("HeaderPanelCs/CoineText: label \"6800\"", g.Screen());
		// A row of the list still shown, already received: the server refuses, the box shows its error popup.
		Assert.True(g.Tap("PresentBoxItem.ReceiptButton"));
		System.Type box = g.GameType("PresentBox");
		object shown() => box.GetField("nowSelectPopup", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(
			((System.Collections.IEnumerable)g.Type("Libraries", "UnityEngine.EngineHost").GetMethod("Behaviours").Invoke(null, null)).Cast<object>().Last(b => b.GetType() == box));	// the box opened (not its prefab)
		Assert.True(g.Until(() => shown().ToString() == "PRESENT_RECEIPT_ERROR_POPUP"));
		Assert.Contains(S.Lines(), l => l.Contains("already been received"));
		Assert.True(g.Tap("PresentReceiptErrorPopup.OnBtnOK"));
		Assert.True(g.Tap("PresentReceiptAllPopup.OnBtnOK"));
		Assert.True(g.Tap("PresentBoxPopup.OnBtnReceiptHistory"));
		Assert.True(g.Until(() => S.Requests().Contains("/api_present/list-received")));
		Assert.True(g.Until(() => g.Screen().Contains("PresentHistoryItem(Clone)")));
		Assert.Empty(Player()["lobby"]["presents"].AsArray());
	}

	[Fact]
	public void StampListShowsWhatIsEnabledAndClosingMarksItRead()
	{
		Game g = Lobby();
		LoginChain(g);
		Assert.True(g.Until(() => g.Screen().Contains("stampIconRoot/stamp_4_graw: sprite stamp_4_graw")));
		Assert.Contains("stampIconRoot/stamp_1: sprite stamp_1", g.Screen());
		Assert.True(g.Tap("HomeStampInput.OnOpenStampInputWindow"));
		Assert.True(g.Tap("HomeStampInput.OnCloseStampInputWindow"));
		// Closing the window sends update-new; 30 more frames pass before the state file is read.
		Assert.True(Requested(g, "/api_stamp/update-new"));
		g.Frames(30);
		Assert.Equal(0, (int)Player()["lobby"]["stamp_new"]["1"]);	// the window opens on the normal stamps' tab
		Assert.Equal(1, (int)Player()["lobby"]["stamp_new"]["2"]);
	}

	[Fact]
	public void ReceivedProposalsListOpens()
	{
		Game g = Lobby();
		LoginChain(g);
		Assert.True(g.Tap("HomeNoticePopup.OnBtnPropose"));
		Assert.True(Requested(g, "/api_propose/received-history"));
		Assert.True(g.Until(() => g.Screen().Contains("NumberLabel: label \"0\"")));
	}

	[Fact]
	public void MissionsListNormalAndDailyFromTheLobby()
	{
		Game g = Lobby();
		LoginChain(g);
		Assert.True(g.Tap("HomeMissionListButton.OnHomeMissionListButton"));
		// The completed panel first, on its first page; each tab shows its panel's rows alone, each with its text.
		Assert.True(g.Until(() => g.Screen().Contains("AchievementTodayScroll/MissionTemplate(Clone)/ItemPoint: label \"×300\"")));
		Assert.Contains("AchievementTodayScroll/MissionTemplate(Clone)/Details: label \"今日ログインする\"", g.Screen());
		Assert.DoesNotContain("NotAchievementScroll/", g.Screen());
		Assert.True(g.Tap("MissionList.OnBtnAchievementScroll"));
		// The :1 and :3 suffixes tell apart clones of the same name; 1/7 is that row's progress
		// label.
		Assert.Contains("NotAchievementNomalScroll/MissionTemplate(Clone):1/RewardPoint: label \"1/7\"", g.Screen());
		Assert.Contains("NotAchievementNomalScroll/MissionTemplate(Clone):3/Details: label \"2世代目になる\"", g.Screen());
		Assert.DoesNotContain("/AchievementScroll/", g.Screen());
	}

	static void Reset()
	{
		EngineHost.Reset();
		// Header's private static Instance is cleared so no header of an earlier test stays
		// reachable through it.
		typeof(Header).GetField("Instance", BindingFlags.Static | BindingFlags.NonPublic).SetValue(null, null);
	}

	// A request that has ended with this reply (State 3 success, 4 failure), as ApiConnect leaves it.
	static Torteza.Net.ApiConnect Replied(string json, int state = 3) =>
		new Torteza.Net.ApiConnect().Set("<IsDone>k__BackingField", true).Set("<State>k__BackingField", state).Set("<ResponseJson>k__BackingField", json);

	// The box as its prefab wires it: a dialog per popup, the popups and the history row pointing back at the box.
	static PresentBox Box()
	{
		var box = new GameObject("PresentBox").AddComponent<PresentBox>().Fill();
		var dialogs = new OmModalDialog[(int)PresentBox.Popup.END];
		for (int i = 0; i < dialogs.Length; i++) dialogs[i] = new GameObject("dialog" + i).AddComponent<OmModalDialog>().Fill();
		var row = new GameObject("row").AddComponent<PresentHistoryItem>().Fill().Set("PreBox", box);
		return box.Set("DialogList", dialogs)
			.Set("HistoryPopup", new GameObject("history").AddComponent<PresentHistoryPopup>().Fill().Set("PreBox", box).Set("PresentHistoryItem", row.gameObject))
			.Set("HistoryReceipt", new GameObject("receipt").AddComponent<PresentReceiptPopup>().Fill().Set("PreBox", box));
	}

	[Fact]
	public void SingleClaimsKeepOnlyTheLatestRecoveryList()
	{
		var box = Box();
		box.PresentData.PresentList.Add(new PresentBox.Presents());
		foreach (int end in new[] { 25, 30 }) {
			string json = "{\"result\":\"1\",\"err_max_number_item\":0,\"receiveds\":{\"0\":{\"item_id\":1,\"item_type\":12,\"item_cnt\":5}},"
				+ "\"recovery_list\":{\"1\":{\"end_seconds\":600,\"end_stamina\":" + end + ",\"speed\":300}}}";
			// Setting the flag next to a finished request lets ApiAccessPresentReceive handle the
			// reply at once; each round gets a new reply, end_stamina 25 then 30.
			box.Set("ConnectApiPresentReceive", Replied(json)).Set("apiAccessPresentReceiveFlag", true).Call("ApiAccessPresentReceive");
		}
		// Only [30] is expected: the second reply's list replaces the first's instead of adding to
		// it.
		Assert.Equal(new[] { 30 }, box.StaminaRecovery.ConvertAll(r => r.endStamina));
	}

	[Fact]
	public void HistoryTotalCoinIsTheTotal()
	{
		// Total coin starts at 0 and the coin count is kept, so the reply's total_coin of 150 must
		// become the total while the coin count stays as it was.
		Header.GetInstance().SetTotalCoin(0);
		int coin = Header.GetInstance().GetCoin();
		string json = "{\"result\":\"1\",\"receiveds\":{\"0\":{\"item_id\":1,\"item_type\":4,\"cnt\":10,\"total_coin\":150}}}";
		Box().Set("ConnectApiPresentHistory", Replied(json)).Set("apiAccessPresentHistoryFlag", true).Call("ApiAccessPresentHistory");
		Assert.Equal(150, Header.GetInstance().GetTotalCoin());
		Assert.Equal(coin, Header.GetInstance().GetCoin());
	}

	[Fact]
	public void FailedPushToggleIsRevertedOnce()
	{
		var menu = new GameObject("HeaderMenu").AddComponent<HeaderMenu>().Fill();
		var send = new Header.PushNotification { id = 1, value = 0 };
		// value starts at 0 and the reply is a failure, state 4 with result 0.
		menu.Set("sendData", send).Set("optionApi", Replied("{\"result\":\"0\"}", 4));
		for (int i = 0; i < 2; i++) menu.UpdateOption();	// two frames
		// After two updates value is 1: reverted once, where a second revert would have put it
		// back to 0.
		Assert.Equal(1, send.value);
	}

	[Fact]
	public void UnknownNoticeLinkClosesTheIndicator()
	{
		var window = new GameObject("FlashConnectingWindow");
		window.SetActive(false);
		FieldInfo field = typeof(GameManager).GetField("flashConnectingWindow", BindingFlags.Static | BindingFlags.NonPublic);
		field.SetValue(null, window);
		Torteza.AppConfig.SetCustomAppDomain("127.0.0.1:1");	// nobody answers: the notice list comes back empty
		Account.Controller.SessionID = "session";
		try {
			new GameObject("LobbyNotice").AddComponent<LobbyNotice>().Fill().BootWithLink("information/404");
			// 100 frames of 0.1 seconds with short sleeps give the failed request time to come
			// back.
			for (int i = 0; i < 100; i++) { EngineHost.RunFrame(0.1f); System.Threading.Thread.Sleep(5); }
			Assert.False(window.activeSelf);
		} finally {
			// The statics are put back so later tests in the collection see neither this
			// indicator, nor the session, nor the domain.
			field.SetValue(null, null);
			Account.Controller.SessionID = null;
			Torteza.AppConfig.SetCustomAppDomain(null);
		}
	}
}
