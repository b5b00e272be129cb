/*
 * Drives the game's start-up flow end to end through xUnit tests. Each test starts a Game against
 * a local Server, taps named buttons or calls game types by reflection, then checks the scene
 * reached and the ordered request paths the server recorded. Both classes share the "Engine"
 * collection, so xUnit runs them one after another and never in parallel. StartTests disposes its
 * server after each test. Device data lives in subfolders of the server's directory, so reusing a
 * device name within a test reuses that device's saved state.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using Xunit;

// The start, Login, Title and Maintenance, as the Player runs them with taps, against the game server stand-in.
[Collection("Engine")]
public class StartTests : IDisposable
{
	/// <summary>
	/// xUnit creates a new instance for each test, so each test gets its own server and request
	/// log.
	/// </summary>
	readonly Server server = new Server();
	/// <summary>
	/// Gives each device its own data folder, so "a" and "b" behave as two devices on one server.
	/// </summary>
	string Data(string device) => Path.Combine(server.Dir, device);

	public void Dispose() => server.Dispose();

	/// <summary>
	/// Reads an instance field of any visibility by name, because the game's fields are reached
	/// only through reflection.
	/// </summary>
	static object Field(object o, string name) => o.GetType().GetField(name, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic).GetValue(o);

	/// <summary>
	/// Returns only after game-start has reached the server, so callers can inspect the complete
	/// request list.
	/// </summary>
	Game Title(string device)
	{
		var game = new Game("Title", server.Address, Data(device));
		Assert.True(game.Until(() => server.Requests().Contains("/api_account/game-start")));
		return game;
	}

	[Fact]
	public void MainBootsToTheLoginScene()
	{
		var game = new Game("Main", server.Address, Data("a"));
		Assert.True(game.Until(() => game.SceneName == "SceneLogin"));
		Assert.Equal("Login", game.Scene.GetType().GetMethod("GetSceneName").Invoke(game.Scene, null));
	}

	// A fade asked for while a scene change's fade runs does not stop the change.
	[Fact]
	public void AFadeDuringASceneChangeLetsTheChangeGoOn()
	{
		var game = new Game("Main", server.Address, Data("a"));
		Assert.True(game.Until(() => game.SceneName == "SceneLogin"));
		Type gm = game.GameType("GameManager"), fade = game.GameType("GameManager+Fade");
		// The WhiteOut fade is requested right after this change starts, while its 0.5-second
		// BlackOut fade is still running.
		gm.GetMethod("ChangeScene").Invoke(null, new object[] { Enum.Parse(game.GameType("GameManager+Scene"), "Title"), Enum.Parse(fade, "BlackOut"), 0.5f, 0f, true });
		gm.GetMethod("PlayFade").Invoke(null, new object[] { Enum.Parse(fade, "WhiteOut"), 0.3f, null });
		Assert.True(game.Until(() => game.SceneName == "SceneTitle"));
	}

	[Fact]
	public void LoginPagesLeadToTitleAndAgreedTermsGoStraightThere()
	{
		var game = new Game("Main", server.Address, Data("a"));
		Assert.True(game.Tap("SceneLoginHeadsUp.TouchScreen"));
		Assert.True(game.Tap("SceneLoginUseRulesConsent.OnButtonNG"));
		Assert.True(game.Tap("SceneLoginNoConsent.OnBtnYes"));
		Assert.True(game.Tap("SceneLoginUseRulesConsent.OnButtonOK"));
		Assert.True(game.Until(() => server.Requests().Contains("/api_account/game-start")));
		// get-domain must be the very first request, sent before registration.
		Assert.Equal("/api_account/get-domain", server.Requests()[0]);
		Assert.Contains("/api_account/regist", server.Requests());

		// This second run uses the same device folder, so the terms agreed in the first run should
		// skip the login pages.
		var again = new Game("Main", server.Address, Data("a"));
		Assert.True(again.Until(() => again.SceneName == "SceneTitle"));
	}

	[Fact]
	public void TitleRegistersThenStartsTheGame()
	{
		Title("a");
		// On a fresh device the requests are exactly these four, in this order.
		Assert.Equal(new[] { "/api_account/regist", "/api_avatar/info", "/api_account/get-url", "/api_account/game-start" }, server.Requests());
	}

	[Fact]
	public void SecondRunLogsInWithTheSavedTokenAndNewAccountRegisters()
	{
		Title("a");
		// Clearing the log lets the second run's requests be checked on their own.
		server.Clear();
		Game game = Title("a");
		Assert.Equal("/api_account/login", server.Requests()[0]);
		Assert.DoesNotContain("/api_account/regist", server.Requests());

		server.Clear();
		// Called with true, the next request must be regist rather than login, even though a token
		// is saved.
		game.GameType("Account.Controller").GetMethod("StartLogin").Invoke(null, new object[] { true });
		Assert.True(game.Until(() => server.Requests().Length > 0, 600));
		Assert.Equal("/api_account/regist", server.Requests()[0]);
	}

	[Fact]
	public void TakeoverMovesThePlayerToAnotherDevice()
	{
		Game first = Title("a");
		Assert.True(first.Tap("SceneTitle.AccessConfrim"));
		object confrim = null;
		// Polls until the migration key is filled in, keeping the latest Confrim object for the
		// next line.
		Assert.True(first.Until(() => (string)Field(confrim = Field(first.Scene, "Confrim"), "migrationKey") != ""));
		string user = Field(confrim, "userID").ToString(), key = (string)Field(confrim, "migrationKey");
		Assert.Contains("label \"" + key + "\"", first.Screen());

		server.Clear();
		Game second = Title("b");
		object takeover = Field(second.Scene, "PopupDataTakeover");
		// An empty key after the comma must produce CODE_INPUT_ERROR before the real key is tried.
		Assert.True(second.Tap("SceneTitle.AccessExecute:" + user + ","));
		Assert.True(second.Until(() => Field(takeover, "nowPopup").ToString() == "CODE_INPUT_ERROR"));
		Assert.True(second.Tap("SceneTitle.AccessExecute:" + user + "," + key));
		Assert.True(second.Until(() => Field(takeover, "nowPopup").ToString() == "COMPLET"));

		server.Clear();
		// After the takeover, device b logs in under the first device's user ID instead of
		// registering.
		Game moved = Title("b");
		Assert.Equal("/api_account/login", server.Requests()[0]);
		Assert.Equal(user, moved.GameType("Account.Controller").GetProperty("LoginID").GetValue(null));
	}

	[Fact]
	public void CacheClearDialogEmptiesTheCache()
	{
		Game game = Title("a");
		// A file placed in the params cache shows whether the dialog's Yes really removes cached
		// data.
		string cache = Path.Combine(Data("a"), "cache", "params");
		Directory.CreateDirectory(cache);
		File.WriteAllText(Path.Combine(cache, "t_old.bin"), "old");
		Assert.True(game.Tap("TitlePopupCacheClear.OnOpenCacheClear"));
		Assert.True(game.Tap("CACHE_CLEAR/OmModalDialog.OnSelectedYes"));
		Assert.False(File.Exists(Path.Combine(cache, "t_old.bin")));
	}

	[Fact]
	public void ClosingATakeoverPopupWithItsButtonFreesTheBackKey()
	{
		Game game = Title("a");
		object takeover = Field(game.Scene, "PopupDataTakeover");
		Assert.True(game.Tap("TitlePopupDataTakeover.OnOpenTakeoverSelect"));
		Assert.True(game.Tap("TitlePopupDataTakeover.OnCloseTakeoverSelect"));
		// isOpenPopup is non-public and must report false once the popup is closed with its own
		// button.
		Assert.False((bool)takeover.GetType().GetMethod("isOpenPopup", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(takeover, null));
	}

	[Fact]
	public void AnOsVersionWithoutADotIsRead()
	{
		var game = new Game("Title", server.Address, Data("a"));
		Type info = game.Type("Assembly-CSharp", "NativeSystemInfo");
		Assert.True(game.Until(() => info.GetMethod("GetInstance", Type.EmptyTypes).Invoke(null, null) != null));
		// Sets a version string with no dot: DeviceOsValue must read it as 10, and comparing it
		// with "5.0" returns 1.
		info.GetField("_DeviceOs", BindingFlags.Static | BindingFlags.NonPublic).SetValue(null, "10");
		Assert.Equal(10d, info.GetProperty("DeviceOsValue").GetValue(null));
		object instance = info.GetMethod("GetInstance", Type.EmptyTypes).Invoke(null, null);
		Assert.Equal(1, info.GetMethod("CompareDeviceVersion").Invoke(instance, new object[] { "5.0" }));
	}
}

// Maintenance: the server is in maintenance for its first seconds.
[Collection("Engine")]
public class MaintenanceTests
{
	[Fact]
	public void MaintenanceErrorLeadsToItsSceneAndReconnectToTitle()
	{
		// end is taken before the server starts, so sleeping until end covers the server's
		// 12-second maintenance window.
		DateTime end = DateTime.Now.AddSeconds(12);
		using var maintenance = new Server("--maintenance", "12");
		var game = new Game("Main", maintenance.Address, Path.Combine(maintenance.Dir, "a"));
		Assert.True(game.Tap("SceneLoginUseRulesConsent.OnButtonOK"));
		// The 503 dialog appears because the server is still in maintenance, and its Yes leads to
		// the maintenance scene.
		Assert.True(game.Tap("ErrorDialog503(Clone)/OmModalDialog.OnSelectedYes"));
		Assert.True(game.Until(() => game.SceneName == "SceneMaintenance"));
		Assert.True(game.Until(() => game.Screen().Contains("SceneRoot/Maintenance/Time: label")));
		Assert.True(game.Tap("PopupMaintenance.OnDetailButton"));
		Assert.True(game.Tap("PopupNotice.OnCloseButton"));
		System.Threading.Thread.Sleep(end - DateTime.Now + TimeSpan.FromSeconds(1));	// maintenance ends
		Assert.True(game.Tap("PopupMaintenance.OnReconnectButton"));
		Assert.True(game.Until(() => game.SceneName == "SceneTitle"));
	}
}
