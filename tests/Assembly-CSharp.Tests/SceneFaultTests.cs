/*
 * Three engine tests build scenes from bare GameObjects, set their fields with the Fill/Set/Get
 * helpers, and then either run frames through EngineHost.RunFrame or call scene methods directly.
 * The constructor and Dispose both call EngineHost.Reset, so no test starts with or leaves behind
 * objects from another test. The Engine collection keeps these tests from running in parallel with
 * other tests that share the host.
 */
using UnityEngine;
using Cat = Belredor.Avatar.AvatarEquipmentInfo.Category;
using Xunit;

[Collection("Engine")]
public class SceneFaultTests : System.IDisposable
{
	public SceneFaultTests() { EngineHost.Reset(); }
	public void Dispose() { EngineHost.Reset(); }

	/// <summary>
	/// The Animator and the "Bg" child with its UIWidget are attached before OmModalDialog is
	/// added, so they already exist when the dialog component arrives.
	/// </summary>
	static OmModalDialog Dialog(string name)
	{
		var go = new GameObject(name);
		go.AddComponent<Animator>();
		new GameObject("Bg").AddComponent<UIWidget>().transform.parent = go.transform;
		return go.AddComponent<OmModalDialog>();
	}

	[Fact]
	public void MatchingTimeOverOpensAutoExitDialog()
	{
		var bg = new GameObject("bg");
		bg.SetActive(false);
		OmModalDialog exitAuto = Dialog("auto");
		new GameObject("SceneRoot").AddComponent<SceneMatching>()
			.Fill().Set("dialogBgGameObj", bg)
			.Set("exitAutoDialog", exitAuto).Set("exitConfirmDialog", Dialog("confirm"));
		// Unity clamps deltaTime to maximumDeltaTime, which is 1/3 s by default. Raising it to 60
		// lets each 50 s frame count in full: 4 × 50 = 200 s, which is past the room's 180 s.
		Time.maximumDeltaTime = 60f;
		for (int i = 0; i < 4; i++) EngineHost.RunFrame(50f);	// the room's 180 s run out
		// bg was deactivated on creation, so an active bg means the time-over path turned the
		// dialog background on.
		Assert.True(bg.activeSelf);
		Assert.True(exitAuto.IsPlaying() || exitAuto.IsOpened());
	}

	[Fact]
	public void LaterAreaPagesNameRewardAndLastArea()
	{
		new GameObject("Sound").AddComponent<Sound>();
		var solo = new GameObject("SceneRoot").AddComponent<SceneSoloSelect>();
		solo.nowStageListNum = 0;
		solo.StageList.Add(new SceneSoloSelect.Stage());
		var areas = new System.Collections.Generic.List<SceneSoloSelect.Area>();
		// There are 23 areas. Indices 0 to 19 are cleared and 20 to 22 are not, and index 21 (the
		// 22nd area) is the one with stageType 2.
		for (int i = 0; i < 23; i++) areas.Add(new SceneSoloSelect.Area { isClear = i < 20 ? 1 : 0, stageType = i == 21 ? 2 : 0 });
		solo.AreaList.Add(areas);
		var select = new GameObject("area").AddComponent<SoloAreaSelect>().Fill().Set("SoloSelect", solo);
		select.Init(0);
		select.OnLeftButton();
		select.OnLeftButton();	// third page: areas 21 to 23, the reward two areas on
		Assert.Equal("21～23", ((UILabel)select.Get("SelectAreaLabel")).text);
		Assert.StartsWith("※2エリア", ((UILabel)select.Get("WordCaution")).text);
	}

	[Fact]
	public void DecorationListOpensItsLastPage()
	{
		var data = new Belredor.Data.PlayerData { avatarInfo = new Belredor.Avatar.AvatarEquipmentInfo() };
		data.avatarInfo.AddCategoryParts(Cat.FaceDeco, "f99999", 1);
		var sprite = new GameObject("player").AddComponent<Belredor.UnitySpine.SpinePlayerSprite>();
		sprite.SetPlayerData(data);
		var avatar = new GameObject("SceneRoot").AddComponent<SceneAvatar>().Set("playerSprite", sprite);
		avatar.sortBase = SceneAvatar.Sort.Number;
		avatar.partsCategory = Cat.FaceDeco;
		var parts = (System.Collections.Generic.List<Belredor.Avatar.AvatarEquipmentInfo.PartsInfo>)avatar.Get("partsInfoList");
		// Fifteen parts, f0 to f14, none of them the f99999 the player wears.
		for (int i = 0; i < 15; i++) parts.Add(new Belredor.Avatar.AvatarEquipmentInfo.PartsInfo(Cat.FaceDeco, Belredor.Data.PlayerData.PlayerSex.None, "f" + i));
		var deco = new GameObject("deco").AddComponent<SceneAvatarDecorate>().Fill(8);
		deco.Boot(avatar);
		deco.SetDecorateList();	// page 0 shows items 0 to 6, page 1 items 7 to 14
		Assert.True(((GameObject)deco.Get("arrowBtnRight")).activeSelf);
	}
}
