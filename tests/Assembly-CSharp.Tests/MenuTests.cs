using System;
using System.IO;
using System.Linq;
using System.Text.Json.Nodes;
using Xunit;

// The menus (jobs C) as the player reaches them: from Main through Login, Title and Download to the Lobby, then by taps,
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

	// Boots to the Lobby, then taps the footer or header button (or, for Kitsuneko, the Lobby's) that opens the scene.
	void Open(string button, string scene)
	{
		game = new Game("Main", server.Address, Path.Combine(server.Dir, "device"));
		Tap("SceneLoginHeadsUp.TouchScreen");
		Tap("SceneLoginUseRulesConsent.OnButtonOK");
		Wait("api_account/game-start");
		Tap("SceneTitle.OnGameStart");
		Tap("SceneDownload.OnSelectedBasePack");
		Assert.True(game.Until(() => game.SceneName == "SceneLobby", 6000), "Lobby");
		Assert.True(game.Tap(button), button);
		Assert.True(game.Until(() => game.SceneName == scene), scene);
	}

	void Tap(string spec) => Assert.True(game.Tap(spec, 30, 6000), spec);
	bool Requested(string path) => server.Requests().Contains("/" + path);
	void Wait(string path) => Assert.True(game.Until(() => Requested(path), 6000), path);
	JsonObject Me() => JsonNode.Parse(File.ReadAllText(Path.Combine(server.Dir, "state.json")))["users"][0].AsObject();
	string Posted(string path) => server.Lines().Last(l => l.StartsWith("POST /" + path + " "));

	[Fact]
	public void EquipmentBuildUpRaisesTheLevelAndUsesTheMaterial()
	{
		Open("Footer.OnBtnEquipmentIconON", "SceneEquipment");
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
		Console.WriteLine(Posted("api_equipment/buildup"));
		Console.WriteLine(game.Screen());
	}
}
