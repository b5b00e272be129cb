using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using Xunit;

// Download and the parameter tables, from Main with taps against the game server stand-in and its file host.
[Collection("Engine")]
public class ResourceTests : IDisposable
{
	readonly Server server = new Server();
	readonly string data;

	public ResourceTests() { data = Path.Combine(server.Dir, "data"); }
	public void Dispose() => server.Dispose();

	// Login (terms agreed on a first run), Title's game start, until the Download scene is up.
	Game ToDownload(bool firstRun)
	{
		var game = new Game("Main", server.Address, data);
		Assert.True(game.Tap("SceneLoginHeadsUp.TouchScreen", 120));
		if (firstRun) Assert.True(game.Tap("SceneLoginUseRulesConsent.OnButtonOK"));
		Assert.True(game.Until(() => server.Requests().Contains("/api_account/game-start")));
		Assert.True(game.Tap("SceneTitle.OnGameStart"));
		Assert.True(game.Until(() => game.SceneName == "SceneDownload"));
		return game;
	}

	string[] Files() => server.Requests().Where(r => r.StartsWith("/img/")).ToArray();

	static object Tables(Game game) => game.GameType("OmGlobalValues").GetMethod("GetInstance").Invoke(null, null);
	// The game's encrypted asset file at path holding one asset, made by the Player's bundle writer.
	static byte[] Writer(Game game, string path, (string, byte[]) asset) =>
		(byte[])game.Type("Player", "AssetBundleWriter").GetMethod("AesAsset").Invoke(null, new object[] { path, new[] { asset } });
	static object Call(object o, string method, params object[] args) => o.GetType().GetMethod(method).Invoke(o, args);

	[Fact]
	public void FirstDownloadFetchesTheListAndPackAndReloadsTheTablesFromTheCacheASecondFetchesOnlyTheList()
	{
		Game game = ToDownload(true);
		// The tips: each tap moves the images one place, the slot that leaves the row taking the image beyond.
		foreach ((string tap, string shown) in new[] { ("OnRightButton", "TipsImageObject0: texture img_download_tips_003"),
			("OnRightButton", "TipsImageObject1: texture img_download_tips_004"), ("OnLeftButton", "TipsImageObject1: texture img_download_tips_001") }) {
			Assert.True(game.Tap("SceneDownload." + tap));
			Assert.True(game.Until(() => game.Screen().Contains(shown), 60), shown);
		}
		Assert.True(game.Tap("SceneDownload.OnSelectedBasePack", 10));
		Assert.True(game.Until(() => game.SceneName == "SceneTutorialPrologue", 3000));	// a new account begins the tutorial
		Assert.Equal(new[] { "/img/android/1_0/download_files.bin", "/img/android/1_0/pack_boot_01.bin" }, Files().Take(2));
		Assert.True(File.Exists(Path.Combine(data, "cache/params/t_equipment.bin")));
		object equipment = Enum.Parse(game.GameType("OmGlobalValues+ParamType"), "Equipment");
		Assert.Equal("ブロンズソード", Call(Tables(game), "GetParamNameById", equipment, "1001"));

		// The word table is read from the cache once it is there: a cached one of other words shows them.
		var words = ("Japanese.json", Encoding.UTF8.GetBytes("{\"download_file_check\": \"cached words\"}"));
		File.WriteAllBytes(Path.Combine(data, "cache/json/Japanese.json"), Writer(game, "json/Japanese.json", words));

		server.Clear();
		game = ToDownload(false);	// the saved choice starts the download at once
		Assert.True(game.Until(() => game.Screen().Contains("StatusLabel: label \"cached words\"")));
		Assert.True(game.Until(() => game.SceneName == "SceneTutorialPrologue", 3000));	// a new account begins the tutorial
		Assert.Equal(new[] { "/img/android/1_0/download_files.bin" }, Files().Take(2));
		Assert.Equal("ブロンズソード", Call(Tables(game), "GetParamNameById", equipment, "1001"));
	}

	// A damaged cached table ends its loader in the file error dialog (OK goes back to Title) instead of never ending.
	[Fact]
	public void DamagedCacheFileEndsInTheFileError()
	{
		Directory.CreateDirectory(Path.Combine(data, "cache/params"));
		File.WriteAllText(Path.Combine(data, "cache/params/t_item.bin"), "damaged");
		var game = new Game("Main", server.Address, data);
		Assert.True(game.Until(() => (bool)Call(Tables(game), "IsDoneParamsTable") && game.Screen().Contains("ErrorDialog404")));
		Assert.True(game.Tap("ErrorDialog404(Clone)/OmModalDialog.OnSelectedYes"));
		Assert.True(game.Until(() => game.SceneName == "SceneTitle"));
	}

	// A download list that cannot be read is a failed download, not an empty list that clears the cache.
	[Fact]
	public void UnreadableListFailsTheDownload()
	{
		Game game = ToDownload(true);
		string host = Path.Combine(server.Dir, "host");
		Directory.CreateDirectory(Path.Combine(host, "android/1_0"));
		File.WriteAllBytes(Path.Combine(host, "android/1_0/download_files.bin"), Writer(game, "download_files.bin", ("download_files.json", Encoding.UTF8.GetBytes("not a list"))));
		game.GameType("Torteza.AppConfig").GetMethod("SetCustomResourceDomain").Invoke(null, new object[] { "file://" + host });
		Assert.True(game.Tap("SceneDownload.OnSelectedBasePack", 10));
		object scene = game.Scene;
		FieldInfo state = scene.GetType().GetField("state", BindingFlags.Instance | BindingFlags.NonPublic);
		Assert.True(game.Until(() => state.GetValue(scene).ToString() == "ErrorPlaying", 600));
		Assert.True(game.Until(() => game.Screen().Contains("ErrorDialog404"), 60));	// the download error's dialog is up
	}
}
