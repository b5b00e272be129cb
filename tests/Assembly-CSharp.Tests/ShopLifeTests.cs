using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Json.Nodes;
using Belredor.Socket;
using UnityEngine;
using Xunit;

// The shop and the life events (jobs D): the purchase guard, the honeymoon scenes on the battle socket, the change of generation.
[Collection("Engine")]
public class ShopLifeTests : System.IDisposable
{
	static IList Observers => (IList)BattleSocketManager.socketBattle.Get("observers");

	public ShopLifeTests() { EngineHost.Reset(); Observers.Clear(); }
	public void Dispose() { EngineHost.Reset(); Observers.Clear(); }

	// The game (Game.cs) against the server, with what these jobs ask of it: the server's line per request, the game's
	// statics and objects.
	sealed class Run : IDisposable
	{
		Server server = new Server();
		public Game Game;
		readonly string device;	// the device's data folder, kept across server restarts

		public Run() { device = server.Dir; }

		public void Dispose() => server.Dispose();

		public void Start(string scene, params string[] taps)
		{
			Game = new Game(scene, server.Address, device);
			// The file and battle socket addresses, as the login splash sets them from api_account/get-domain.
			Static("Torteza.AppConfig", "SetCustomResourceDomain", "https://" + server.Address + "/img");
			Static("Torteza.SocketIO.SocketIOSettings", "SetCustomBattleUrl", "wss://" + server.Address + "/system-multi/battle/?EIO=3&transport=websocket");
			Assert.True(Game.Until(LoggedOn));
			Tap(taps);
		}

		public void Tap(params string[] taps) { foreach (string t in taps) Assert.True(Game.Tap(t), t); }
		public bool Frames(Func<bool> until) => Game.Until(until, 3000);
		// A tap inside a frame, as a finger's is (Game.Tap's runs between frames, so a Destroy it makes lands a frame later
		// than a coroutine it starts expects).
		public void TapInFrame(string spec)
		{
			object tap = Activator.CreateInstance(T("Player+Tap"), spec);
			Assert.True(Game.Until(() => tap.GetType().GetMethod("Target").Invoke(tap, null) != null));
			Static("UnityEngine.EngineHost", "Post", (Action)(() => tap.GetType().GetMethod("TryRun").Invoke(tap, null)));
		}

		public Type T(string name) => Game.Assemblies.Select(a => a.GetType(name)).First(t => t != null);
		public object Static(string type, string method, params object[] args) =>
			T(type).GetMethods().First(m => m.Name == method && m.GetParameters().Length == args.Length).Invoke(null, args);
		public bool LoggedOn() => (bool)Static("Account.Controller", "IsLogon");

		// The server's line (path, parameters, answer) for each request of this path.
		public string[] Lines() => server.Lines();
		public string[] Sent(string path) => server.Lines().Where(l => l.StartsWith("POST /" + path + " ")).ToArray();
		public bool Answered(string path, string what) => Sent(path).Any(l => l.Substring(l.IndexOf(" -> ")).Contains(what));
		public string Screen() => Game.Screen();

		public object Component(object go, string type) =>
			go.GetType().GetMethods().First(m => m.Name == "GetComponent" && m.IsGenericMethod).MakeGenericMethod(T(type)).Invoke(go, null);
		// The popup the Shop instantiated for this button (its field instance...).
		public object Popup(string field, string type) => Component(Game.Scene.Get(field), type);

		// The player's numbers as play leaves them (battles spend stamina, the gasha coins): the server is stopped, its
		// state file edited, and started again on it; the game then logs in again with its saved token.
		public void Spend(int stamina, int freeCoin)
		{
			string path = Path.Combine(device, "state.json");
			server.Dispose();
			JsonNode state = JsonNode.Parse(File.ReadAllText(path));
			foreach (JsonNode u in state["users"].AsArray()) { u["stamina"] = stamina; u["free_coin"] = freeCoin; }
			File.WriteAllText(path, state.ToJsonString());
			server = new Server("--state", path);
			Start("Shop");
		}
	}

	static bool Observing(object scene) => Observers.Cast<object>().Any(o => ReferenceEquals(o, scene));

	[Fact]
	public void PurchaseGuardHoldsWhileAPurchaseRunsAndEndsWithIt()
	{
		Torteza.AppConfig.SetCustomAppDomain("127.0.0.1:9");	// nothing answers the start API
		var purchase = new GameObject("pm").AddComponent<PurchaseManager>();
		var results = new System.Collections.Generic.List<PurchaseManager.Result>();
		purchase.RequestPurchaseItemFromUnity("coin_100", results.Add);
		for (int i = 0; i < 3; i++) EngineHost.RunFrame(1f / 60f);
		Assert.False(purchase.CanPurchase());
		Assert.True(purchase.isBackKey());
		for (int i = 0; i < 70; i++) EngineHost.RunFrame(1f);	// the billing's wait for the API answer runs out
		Assert.Equal(new[] { PurchaseManager.Result.Failed }, results);
		Assert.True(purchase.CanPurchase());
	}

	[Fact]
	public void HoneymoonResultLeavesTheBattleSocketToTheNextResult()
	{
		var result = new GameObject("SceneRoot").AddComponent<SceneHoneymoonQuestResult>();
		BattleSocketManager.socketBattle.addObserver(result);
		result.OnToNextFromResult();
		var solo = new GameObject("solo").AddComponent<SceneSoloBattleResult>();
		BattleSocketManager.socketBattle.addObserver(solo);
		Assert.True(Observing(solo));
	}

	[Fact]
	public void LeftHoneymoonQuestLetsTheNextOneObserve()
	{
		var first = new GameObject("SceneRoot").AddComponent<SceneHoneymoonQuest>();
		first.Start();
		first.DestroyScene();	// GameManager leaving the scene
		var again = new GameObject("SceneRoot").AddComponent<SceneHoneymoonQuest>();
		again.Start();
		Assert.True(Observing(again));
	}

	static readonly string[] ToTheSkillPage = { "ChangeGenerationStaging1.OnSkipButton", "ChangeGenerationSeibetu.OnSelectOnnaButton",
		"ChangeGenerationSeibetu.OnNextPage", "ChangeGenerationStaging2.OnSkipButton" };

	[Fact]
	public void ChangeOfGenerationRaisesTheGenerationAndKeepsTheNewborn()
	{
		using var run = new Run();
		run.Start("ChangeGeneration", ToTheSkillPage.Concat(new[] { "SkillSelectSkill.OnZokuseiHenkou", "SkillSelectItem.OnUseItem:Item1",
			"SkillConfirmItem.OnYes", "SkillSelectSkill.OnAddSkillIcon", "SkillSelectSkill.OnKakunin", "SkillConfirmSkill.OnYes",
			"SkillResult.OnNextScene" }).ToArray());
		Assert.True(run.Frames(() => run.Screen().Contains("Sikiban")));
		Assert.True(run.Answered("api_change-generation/set-gender", "\"person_ability\""));
		Assert.True(run.Answered("api_change-generation/use-person-ability-item", "\"my\":"));
		Assert.True(run.Answered("api_change-generation/execute", "\"generation_cnt\":2"));
		Assert.True(run.Answered("api_change-generation/execute", "\"hairStyle\":{\"type\":7,\"mng_id\":\"f00028\""));	// the fiance's hair, kept
		run.Tap("ChangeGenerationSikiban.OnHomeButton");
		Assert.True(run.Frames(() => run.Sent("api_lobby/top").Length > 0));
	}

	// The coin list opened from the Shop's button.
	static object CoinList(Run run)
	{
		run.Start("Shop", "SceneShop.OnCoinBuyButton");
		Assert.True(run.Frames(() => run.Screen().Contains("コイン100個")));
		return run.Popup("instanceCoinBuyTop", "ShopCoinBuyTop");
	}

	static string Popup(object top) => top.Get("BuyPopup").Get("nowPopup").ToString();

	// Types a birthday into the age input page and confirms it.
	static void EnterBirthday(Run run, object top, string date)
	{
		Assert.True(run.Frames(() => Popup(top) == "AGE_INPUT"));
		run.Tap("CoinBuyPopupAgeInput/InputBox/UIInput.set_value:" + date, "CoinBuyPopupAgeInput.InputKey", "CoinBuyPopupAgeInput.OnBtnYes");
	}

	// A pack row's buy button.
	static void Buy(object top, int row)
	{
		top.Set("selectItemNubmer", row).Set("selectItemProductID", ((IList)top.Get("BuyItem").Get("ItemList"))[row].Get("productID"));
		top.Call("CoinBuyInfoAccess");
	}

	[Fact]
	public void CoinPackPurchaseEndsUnpaidUnlessATestSetsItThrough()
	{
		using var run = new Run();
		object top = CoinList(run);
		run.Tap("ShopCoinBuyItemTemplate.OnBuyButton", "CoinBuyPopupAgeConfirmation.OnBtnOK");
		EnterBirthday(run, top, "19900101");
		Assert.True(run.Frames(() => Popup(top) == "AGE_INPUT_CONFIRMATION"));
		run.Tap("CoinBuyPopupAgeInputConfirmation.OnBtnYes");
		object purchase = run.Static("PurchaseManager", "GetInstance");
		Assert.True(run.Frames(() => run.Sent("api_coin/purchase-init").Length == 1 && purchase.Get("resultPurchase").ToString() == "Failed"));
		Assert.True(run.Answered("api_coin/able-buy-info", "\"birthday\":\"19900101\""));	// kept by the server
		Assert.Empty(run.Sent("api_coin/purchase-android"));

		run.Static("UnityEngine.AndroidBilling", "SetPurchaseForTest", "{\"productId\":\"coin_100\",\"orderId\":\"test-1\"}", "test");
		run.Tap("ShopCoinBuyItemTemplate.OnBuyButton");
		Assert.True(run.Frames(() => run.Answered("api_coin/purchase-android", "\"coin\":100")));
		Assert.True(run.Frames(() => purchase.Get("resultPurchase").ToString() == "Success"));
	}

	[Fact]
	public void EligibilityChecksAgeConsentAndLimits()
	{
		using var run = new Run();
		object top = CoinList(run);
		run.Tap("ShopCoinBuyItemTemplate.OnBuyButton", "CoinBuyPopupAgeConfirmation.OnBtnOK");
		EnterBirthday(run, top, "20171332");
		Assert.True(run.Frames(() => Popup(top) == "AGE_INPUT_ERROR"));
		Assert.Empty(run.Sent("api_birthday/update"));
		run.Tap("CoinBuyPopupAgeInputError.OnBtnOK");
		EnterBirthday(run, top, "20120101");	// under 16: parents must consent, 5000 a month
		run.Tap("CoinBuyPopupAgeInputConfirmation.OnBtnYes");
		Assert.True(run.Frames(() => Popup(top) == "PARENTAL_CONSENT"));
		run.Tap("CoinBuyPopupParentalConsent.OnBtnNo");
		Assert.True(run.Frames(() => Popup(top) == "PARENTAL_PERMISSION"));
		Buy(top, 3);	// 9800
		Assert.True(run.Frames(() => Popup(top) == "PARENTAL_CONSENT"));
		run.Tap("CoinBuyPopupParentalConsent.OnBtnYes");
		Assert.True(run.Frames(() => Popup(top) == "UPPER_LIMIT"));
		Buy(top, 0);	// 120
		Assert.True(run.Frames(() => run.Sent("api_coin/purchase-init").Length == 1));
		Assert.Empty(run.Sent("api_coin/purchase-android"));
	}

	// A player with 10 of 20 stamina and 7 coins recovers once from the Shop's stamina popup (5 coins).
	static void Recover(Run run)
	{
		run.Start("Shop");
		run.Spend(10, 7);
		run.Tap("SceneShop.OnCoinStaminaRecoveryButton");
		object popup = run.Popup("instanceStaminaRecovery", "ShopStaminaRecovery");
		Assert.True(run.Frames(() => popup.Get("nowPage").ToString() == "STAMINA_USE"));
		run.Tap("ShopStaminaUse.OnBtnYes");
		Assert.True(run.Frames(() => popup.Get("nowPage").ToString() == "STAMINA_CONFIRMATION"));
		popup.Call("OnCloseButton");
	}

	[Fact]
	public void StaminaRecoverySpendsCoinsThenSendsToTheCoinList()
	{
		using var run = new Run();
		Recover(run);
		Assert.True(run.Answered("api_status/recovery-stamina", "\"stamina\":20,\"coin\":0,\"free_coin\":2,\"total_coin\":2"));
		run.Start("Shop", "SceneShop.OnCoinStaminaRecoveryButton");	// a later visit
		object again = run.Popup("instanceStaminaRecovery", "ShopStaminaRecovery");
		Assert.True(run.Frames(() => again.Get("nowPage").ToString() == "STAMINA_COIN_LACK"));
		run.TapInFrame("ShopStaminaCoinLack.OnBtnYes");
		Assert.True(run.Frames(() => run.Screen().Contains("コイン100個")));	// the coin list
	}

	[Fact]
	public void CoinHistoryListsTheCoinsUsed()
	{
		using var run = new Run();
		Recover(run);
		run.Tap("SceneShop.OnCoinHistoryButton");
		Assert.True(run.Frames(() => run.Screen().Contains("label \"-5\"") && run.Screen().Contains("スタミナ回復")));
		Assert.True(run.Answered("api_coin/used-history", "\"exist_next_page\":0"));
	}

	[Fact]
	public void ResumingAtTheSkillPagePostsTheChosenGender()
	{
		using var run = new Run();
		run.Start("ChangeGeneration", ToTheSkillPage);
		Assert.True(run.Frames(() => run.Sent("api_change-generation/set-gender").Length == 1));
		run.Static("Belredor.Gui.OmErrorDialogManager", "GetInstance").Call("OnToChangeGenerationSkill");	// the skill error dialog's way on
		Assert.True(run.Frames(() => run.Sent("api_change-generation/set-gender").Length == 2));
		string resumed = run.Sent("api_change-generation/set-gender")[1];
		Assert.Contains("post={\"gender\":2,", resumed);
		Assert.Contains("-> {\"result\":\"1\"", resumed);
	}

	[Fact]
	public void HoneymoonResultGoesOnToTheChangeOfGeneration()
	{
		using var run = new Run();
		run.Start("DebugMenu", "SceneDebugMenu.OnSelectedHoneymoonResult");
		Assert.True(run.Frames(() => run.Game.SceneName == "SceneHoneymoonQuestResult"));
		run.Tap("SceneHoneymoonQuestResult.OnBackKey");
		Assert.True(run.Frames(() => run.Game.SceneName == "SceneChangeGeneration" && run.Sent("api_change-generation/info").Length == 1));
	}

	// What the multi battle's result does on the answer (resultPropose) to a proposal to its NPC member 900102.
	static void Propose(Run run, bool yes)
	{
		Type propose = run.T("ScenePropose");
		run.Static("GameManager", "PushSceneParams", new Dictionary<string, object> { [(string)propose.GetField("PARAM_TARGET_CHARACTER_ID").GetValue(null)] = "900102",
			[(string)propose.GetField("PARAM_IS_SUCCESS").GetValue(null)] = yes });
		run.Static("GameManager", "ChangeScene", Enum.Parse(run.T("GameManager+Scene"), "Propose"), Enum.Parse(run.T("GameManager+Fade"), "None"), 0.5f, 0f, true);
		Assert.True(run.Frames(() => run.Game.SceneName == "ScenePropose" && run.Game.Scene.Get("state").ToString() == (yes ? "PlaySuccess" : "EndFailed")));
	}

	// A yes: the success production, the honeymoon battle with that fiance on the battle socket, its result, the change of
	// generation with the fiance. A no: the failure production, back to the Lobby.
	[Fact]
	public void ProposalLeadsThroughTheHoneymoonBattleToTheChangeOfGeneration()
	{
		using var run = new Run();
		run.Start("BattleSelect");
		Propose(run, true);
		Assert.True(run.Answered("api_avatar/info-by-character", "\"name\":\"Briar\""));
		run.Tap("ScenePropose.OnToHoneymoon");
		Assert.True(run.Frames(() => run.Lines().Any(l => l.Contains("\"type\":\"startBattle\""))));
		Assert.Contains(run.Lines(), l => l.Contains(" startHoneymoonBattle {") && l.Contains("\"fianceId\":\"900102\""));
		for (int i = 0; i < 200 && run.Game.SceneName == "SceneHoneymoonQuest"; i++) run.Game.Tap("BattleManager.OnTapSkillButton:1", 15, 15);
		Assert.True(run.Frames(() => run.Game.SceneName == "SceneHoneymoonQuestResult" && run.Lines().Any(l => l.Contains("\"type\":\"battleResultData\""))));
		run.Tap("SceneHoneymoonQuestResult.OnToNextFromResult");
		Assert.True(run.Frames(() => run.Answered("api_change-generation/info", "\"fiance_avatar\":{") && run.Answered("api_change-generation/info", "\"name\":\"Briar\"")));
		Propose(run, false);
		run.Tap("ScenePropose.OnBackKey");
		Assert.True(run.Frames(() => run.Game.SceneName == "SceneLobby"));
	}
}
