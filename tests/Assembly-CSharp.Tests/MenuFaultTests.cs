/*
 * Tests that build single menu components on the engine host, set their fields by name, call one
 * method and check the resulting state or callback. Each test resets the engine host before and
 * after, so objects from one test are not found by the next.
 */
using System.Collections.Generic;
using UnityEngine;
using Xunit;

[Collection("Engine")]
public class MenuFaultTests : System.IDisposable
{
	/// <summary>
	/// Reset runs in both the constructor and Dispose, so a failing test still leaves a reset host
	/// behind.
	/// </summary>
	public MenuFaultTests() { EngineHost.Reset(); }
	public void Dispose() { EngineHost.Reset(); }

	[Fact]
	public void CampaignFlagShowsCampaignIcon()
	{
		var scene = new GameObject("SceneRoot").AddComponent<SceneMission>();
		scene.iconCampaignFlag = true;
		var go = new GameObject("list");
		go.SetActive(false);	// Awake runs once the scene's wiring is in
		var list = go.AddComponent<MissionList>().Fill().Set("Mission", scene);
		// The scroll views are added while the list object is still inactive, so they exist before
		// its Awake runs on activation.
		foreach (string s in new[] { "AchievementTodayScroll", "AchievementNomalScroll", "NotAchievementTodayScroll", "NotAchievementNomalScroll" })
			((GameObject)list.Get(s)).AddComponent<UIScrollView>();
		go.SetActive(true);
		list.Init();
		Assert.True(((GameObject)list.Get("IconUp")).activeSelf);
		Assert.False(((GameObject)list.Get("IconEvent")).activeSelf);
	}

	[Fact]
	public void WomansDesignAsksForTheWomansManageId()
	{
		var item = new GameObject("item").AddComponent<EquipListItem>().Fill()
			.Set("detail", new EquipmentDetail { equipmentType = 1, rarity = 1, manageId_man = "f00001", manageId_woman = "f00002" })
			.Set("textureAttach", new GameObject("icon").AddComponent<OmIconTextureAttach>());
		// Passing false picks the woman's design, so the icon request must carry manageId_woman
		// rather than manageId_man.
		item.ChangeGenderDesign(false);
		Assert.Equal("f00002", ((Dictionary<string, object>)item.Get("iconInfo"))["mng_id"]);
	}

	[Fact]
	public void CloseCallbackFiresOnce()
	{
		int fired = 0;
		var dialog = new GameObject("dialog");
		var animator = dialog.AddComponent<Animator>();
		new GameObject("Bg").AddComponent<UIWidget>().transform.parent = dialog.transform;
		// The close callback is registered statically before the box exists, and every firing
		// increments the counter.
		PresentBox.SetPresentBoxCloseCallback(() => fired++);
		var box = new GameObject("PresentBox").AddComponent<PresentBox>().Fill()
			.Set("BoxPopup", new GameObject("box").AddComponent<PresentBoxPopup>()).Set("DialogList", new[] { dialog.AddComponent<OmModalDialog>() });
		EngineHost.RunFrame(0.1f);
		box.OnPresentBoxClose();
		animator.Play("End");	// the close animation has ended
		// Two frames run after the close animation ends, so a second firing of the callback would
		// push the count to 2.
		EngineHost.RunFrame(0.1f);
		EngineHost.RunFrame(0.1f);
		Assert.Equal(1, fired);
	}

	[Fact]
	public void BackKeyClosesLimitPopup()
	{
		new GameObject("Sound").AddComponent<Sound>();
		var popup = new GameObject("popup").AddComponent<ShopCoinBuyPopup>().Fill(20);
		popup.ChangePopup(ShopCoinBuyPopup.Popup.UPPER_LIMIT);
		// The back key reaches the popup through the shop top that holds it, not through the popup
		// itself.
		new GameObject("shop").AddComponent<ShopCoinBuyTop>().Set("BuyPopup", popup).Call("OnBackKey");
		Assert.Equal(ShopCoinBuyPopup.Popup.END, popup.nowPopup);
	}

	[Fact]
	public void ShortfallIsFilledInOnEveryRedraw()
	{
		var row = new GameObject("row").AddComponent<AbilityObject>().Fill();
		var label = (UILabel)row.Get("m_NotShikidama");
		label.text = "{num} short";
		row.nowData = new AbilityObject.AbilityData { abilityPoint = 150 };
		// The first redraw fills in 150 - 120 = 30; the second must fill in 150 - 100 = 50 again,
		// so the placeholder cannot be lost on the first pass.
		row.Call("Init", 1, 120);
		row.Call("Init", 1, 100);
		Assert.Equal("50 short", label.text);
	}

	[Fact]
	public void SetPopupsListOnlyTheCurrentSets()
	{
		var scene = new GameObject("SceneRoot").AddComponent<SceneEquipment>();
		scene.equipmentList.Add(new EquipmentDetail { id = 1, equipmentType = 2 });
		scene.equipSetData.Add(new EquipmentSetData { id = 1, setId = 2 });
		scene.equipSetData.Add(new EquipmentSetData { id = 1, setId = 5 });
		List<EquipmentDetail> main = null, look = null;
		var mainSet = new GameObject("main").AddComponent<PopupMainSetInfomation>().Fill(6);
		var lookSet = new GameObject("look").AddComponent<PopupAppearanceSetInfomation>().Fill(6);
		// Booting twice must not pile up set entries: each callback must still get one equipment
		// for the pressed set.
		for (int i = 0; i < 2; i++) {	// the popups are booted again on each open
			mainSet.Boot(scene, null, null, (n, m, all) => main = all);
			lookSet.Boot(scene, null, null, (n, all) => look = all);
		}
		// A button named BtnCall1 stands for the first set's call button.
		mainSet.OnCallSetButton(new GameObject("BtnCall1"));
		lookSet.OnCallSetButton(new GameObject("BtnCall1"));
		Assert.Single(main);
		Assert.Single(look);
	}
}
