using System;
using System.IO;
using System.Linq;
using System.Text.Json.Nodes;
using Xunit;

// The menus (jobs C) as the player reaches them: from the Lobby by taps,
// against the game server stand-in; what the server kept is read from its state file.
[Collection("Engine")]
public class MenuTests : IDisposable
{
	readonly Server server = new Server();
	Game game;

	public void Dispose()
	{
		game?.Unload();
		server.Dispose();
	}

	// Starts on the Lobby (it logs in by itself; a new account's tutorial is the tutorial's part), with the file host's and
	// home socket's addresses that the Login's get-domain gives, then taps the footer or header button (or, for Kitsuneko,
	// the Lobby's) that opens the scene.
	void Open(string button, string scene)
	{
		game = new Game("Lobby", server.Address, Path.Combine(server.Dir, "device"));
		game.GameType("Torteza.AppConfig").GetMethod("SetCustomResourceDomain").Invoke(null, new object[] { "https://" + server.Address + "/img" });
		game.GameType("Torteza.SocketIO.SocketIOSettings").GetMethod("SetCustomLobbyUrl").Invoke(null, new object[] { "wss://" + server.Address + "/system-multi/home/?EIO=3&transport=websocket" });
		Assert.True(game.Until(() => game.SceneName == "SceneLobby", 6000), "Lobby");
		Wait("api_avatar/info");
		Tap(button);
		Assert.True(game.Until(() => game.SceneName == scene, 6000), scene);
	}

	void Tap(string spec) => Assert.True(game.Tap(spec, 30, 6000), spec);
	bool Requested(string path) => server.Requests().Contains("/" + path);
	void Wait(string path) => Assert.True(game.Until(() => Requested(path), 6000), path);
	JsonObject Me() => JsonNode.Parse(File.ReadAllText(Path.Combine(server.Dir, "state.json")))["users"][0].AsObject();
	string Posted(string path) => server.Lines().Last(l => l.StartsWith("POST /" + path + " "));
	static bool Active(object c)
	{
		object go = c.GetType().GetProperty("gameObject").GetValue(c);
		return (bool)go.GetType().GetProperty("activeInHierarchy").GetValue(go);
	}

	// A field of the first active instance of a game class, as the screen holds it.
	object Field(string cls, string field)
	{
		var all = (System.Collections.IEnumerable)game.Type("Libraries", "UnityEngine.EngineHost").GetMethod("Behaviours").Invoke(null, null);
		object o = all.Cast<object>().First(b => b.GetType().Name == cls && Active(b));
		return o.GetType().GetField(field, System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic).GetValue(o);
	}

	[Fact]
	public void EquipmentBuildUpRaisesTheLevelAndUsesTheMaterial()
	{
		TakePresents();	// the presents' game money pays for the build-up
		Tap("Footer.OnBtnEquipmentIconON");
		Assert.True(game.Until(() => game.SceneName == "SceneEquipment", 6000), "Equipment");
		Wait("api_equipment/load");
		int before = Me()["menus"]["equipments"].AsArray().Count;
		Tap("SceneEquipment.OnSelectBuildUp");
		Tap("EquipListItem.OnListItemSelect");	// the base: the worn weapon, first in the list
		Tap("EquipPartsListView.OnSortButton");	// the materials without the base's element (fire)
		Tap("EquipListSortPopup.OnFilterButton:FireCheckBox");
		Tap("EquipListSortPopup.OnDecideButton");
		Tap("EquipListItem.OnListItemSelect");
		Tap("EquipPartsListView.OnDecideButton");
		Wait("api_equipment/buildup");
		game.Frames(60);
		Assert.Equal(before - 1, Me()["menus"]["equipments"].AsArray().Count);
		Assert.Contains("buildUpObject/levelLabel: label \"3/20\"", game.Screen());
	}

	[Fact]
	public void SlotExpansionSpendsCoinsAndRaisesTheMaximum()
	{
		Open("Footer.OnBtnShopIconON", "SceneShop");
		Tap("SceneShop.OnExtensionButton");
		Tap("PossessionExpansionPopup.OnBtnYes");
		Wait("api_equipment/buy-equipment-max-count");
		Assert.True(game.Until(() => Field("PossessionExpansion", "nowPage").ToString() == "EXPANSION_COMPLETION"), "completion page");
		Assert.Equal(60, (int)Me()["menus"]["possession_max"]);
		Assert.Equal(0, (int)Me()["free_coin"]);
	}

	// The refusal (error 1006, not enough coins) shows the coin-lack page instead of leaving the confirm page.
	[Fact]
	public void SlotExpansionRefusalShowsTheCoinLackPage()
	{
		Open("Footer.OnBtnShopIconON", "SceneShop");
		Tap("SceneShop.OnExtensionButton");
		Tap("PossessionExpansionPopup.OnBtnYes");
		Tap("PossessionExpansionCompletion.OnBtnYes");
		Tap("PossessionExpansionPopup.OnBtnYes");	// no coins left
		Assert.True(game.Until(() => server.Lines().Any(l => l.Contains("\"error_code\":1006"))), "refusal");
		Assert.True(game.Until(() => Field("PossessionExpansion", "nowPage").ToString() == "EXPANSION_COIN_LACK"), "coin-lack page");
	}

	void OpenAvatar()
	{
		Open("Footer.OnBtnEquipmentIconON", "SceneEquipment");
		Wait("api_equipment/load");
		Tap("SceneEquipment.OnSelectEquip");
		Tap("EquipWeaponEquipment.OnAvatarSceneChangeButton");
		Assert.True(game.Until(() => game.SceneName == "SceneAvatar", 6000), "Avatar");
		Wait("api_avatar/edit");
		Assert.True(game.Until(() => game.Scene.GetType().GetField("playerSprite", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic).GetValue(game.Scene) != null
			&& (bool)game.Scene.GetType().GetMethod("AvatarChangeIsDone").Invoke(game.Scene, null), 6000), "avatar built");
	}

	void SaveAvatar()
	{
		Tap("SceneAvatar.OnAvatarDecideButton");
		Tap("avatarPopupList11/OmModalDialog.OnSelectedYes");
		Wait("api_avatar/set");
	}

	[Fact]
	public void AvatarSavesTheChangedColour()
	{
		OpenAvatar();
		Tap("SceneAvatar.OnBodyColorButton");
		Tap("SceneAvatarBodyColor.OnBodyColorButton:Color3");
		Tap("SceneAvatar.OnHairButton");
		Tap("SceneAvatarHair.OnCategoryBackButton");
		Tap("SceneAvatar.OnColorButton");
		Tap("SceneAvatarHair.OnColorSelectButton:Color4");	// one of the part's colours (the game data's), kept as chosen
		SaveAvatar();
		Assert.Equal(3, (int)Me()["avatar"]["skin"]["color"]);
		Assert.Equal(4, (int)Me()["avatar"]["hairStyle"]["color"]);
	}

	// The menu's "default" applies the server's default look (api_avatar/load-default), parts kept with their ids.
	[Fact]
	public void AvatarDefaultAppliesTheServersDefault()
	{
		OpenAvatar();
		Tap("SceneAvatar.OnAvatarMenuButton");
		Tap("SceneAvatar.OnDefaultButton");
		Wait("api_avatar/load-default");
		Tap("avatarPopupList4/OmModalDialog.OnSelectedYes");
		SaveAvatar();
		Assert.Contains("\"avatar_id\":[502,602,702,802,902,1002,1101]", Posted("api_avatar/set"));
		Assert.Equal("f00028", Me()["avatar"]["hairStyle"]["mng_id"].ToString());
	}

	[Fact]
	public void GashaDrawSpendsCoinsAndAddsTheEquipment()
	{
		Open("Footer.OnBtnGasyaIconON", "SceneGasha");
		Wait("api_gacha/list");
		int owned = Me()["menus"]["equipments"].AsArray().Count;
		Tap("SceneGasha.OnMultiButton");	// 270 coins: not enough, the coin-lack popup
		Assert.True(game.Until(() => (bool)Field("SceneGasha", "popupItemLessObject").GetType().GetProperty("activeSelf").GetValue(Field("SceneGasha", "popupItemLessObject"))), "coin-lack popup");
		Tap("GashaPopupCoinLess.OnCancelButton");
		Tap("SceneGasha.OnSingleButton");
		Tap("GashaPopupExecute.OnDecideButton");
		Wait("api_gacha/execute");
		Assert.Equal(20, (int)Me()["free_coin"]);
		Assert.Equal(owned + 1, Me()["menus"]["equipments"].AsArray().Count);
		for (int i = 0; i < 5; i++) Tap("GashaDrawAnimation.OnOrbFlashTrigger");	// the draw waits for the five orbs
		Assert.True(game.Until(() => game.Screen().Contains("gashaResultPopup/equipmentNameLabel"), 1200), "result popup");
	}

	[Fact]
	public void AbilityBoardLevelUpSpendsPoints()
	{
		Open("Footer.OnBtnAbirityBordIconON", "SceneAbilityBord");
		Wait("api_ability-bord/list");
		Tap("SceneAbilityBord.OnLvUpAtkBtn");
		Tap("SceneAbilityBord.OnReleasePopupYesBtn");
		Wait("api_ability-bord/update");
		Assert.Equal(90, (int)Me()["menus"]["ability_point"]);
		Assert.Equal(1, (int)Me()["menus"]["ability"]["2"]);
	}

	void TakePresents()
	{
		Open("HomeNoticePopup.OnBtnPresentBox", "SceneLobby");
		Wait("api_present/list");
		Tap("PresentBoxPopup.OnBtnReceiptAll");
		Wait("api_present/receive");
	}

	// A ticket received as a present counts among the items (one item store: 2 to start with, 3 from the box).
	[Fact]
	public void ItemListShowsTheItemsAndTheirDetail()
	{
		TakePresents();
		Tap("Header.OnMenuOpenButton");
		game.Frames(120);
		Tap("HeaderMenu.OnItemList");
		Assert.True(game.Until(() => game.SceneName == "SceneItemList", 20000), "ItemList");
		Wait("api_item/list");
		Tap("ItemListItem.OnOpenDetail");
		game.Frames(30);
		Assert.Contains("強化の小石", game.Screen());
		Tap("SceneItemList.OnChangeOtherButton");
		Assert.Contains("itemCountLabel: label \"5\"", game.Screen());
	}

	[Fact]
	public void KitsunekoGrowthRanksUp()
	{
		Open("SceneLobby.OnChangeKitsunekoScene", "SceneKitsuneko");
		Wait("api_kitsuneko/info");
		Tap("SceneKitsunekoRankUp.OnGrowthButton");
		Wait("api_kitsuneko/add-point");
		Assert.Equal(2, (int)Me()["menus"]["kitsuneko_rank"]);
		Assert.Equal(200, (int)Me()["lobby"]["items"]["7:1"]);
		Tap("KitsunekoPopupCheckBonus.OnOKButton");	// the result popup, once the growth animation has played
		Assert.True(game.Until(() => game.Screen().Contains("rankup/kitsunekoRankLabel: label \"2\"")), "new rank shown");
		Assert.Contains("rankup/sakanaageCountLabel: label \"200\"", game.Screen());
		Assert.Contains("rankup/vipEffectDetail: label \"ご縁ゲージの下がりにくさ1.2倍\\n", game.Screen());	// the rank's effects as words
		Assert.DoesNotContain("[Warning] None Word", game.Screen());
	}

	// The coin count is the header's (kept across scenes): 50 coins buy the 30-coin day.
	[Fact]
	public void KitsunekoBonusExtensionSpendsCoins()
	{
		Open("SceneLobby.OnChangeKitsunekoScene", "SceneKitsuneko");
		Wait("api_kitsuneko/info");
		Tap("BonusExtensionItem.OnDecideButton");
		Assert.Contains("extension/magatamaCountLabel: label \"50\"", game.Screen());
		Tap("KitsunekoPopupConfirmBuyItem.OnDecideButton");
		Wait("api_kitsuneko/buy");
		Assert.Equal(20, (int)Me()["free_coin"]);
		Assert.True((long)Me()["menus"]["bonus_end"] > DateTimeOffset.UtcNow.ToUnixTimeSeconds() + 86000);
	}
}
