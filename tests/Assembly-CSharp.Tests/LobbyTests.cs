using System.Collections.Generic;
using System.Reflection;
using UnityEngine;
using Xunit;

[Collection("Engine")]
public class LobbyTests : System.IDisposable
{
	public LobbyTests() { Reset(); }
	public void Dispose() { Reset(); }

	static void Reset()
	{
		EngineHost.Reset();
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
			box.Set("ConnectApiPresentReceive", Replied(json)).Set("apiAccessPresentReceiveFlag", true).Call("ApiAccessPresentReceive");
		}
		Assert.Equal(new[] { 30 }, box.StaminaRecovery.ConvertAll(r => r.endStamina));
	}

	[Fact]
	public void HistoryTotalCoinIsTheTotal()
	{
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
		menu.Set("sendData", send).Set("optionApi", Replied("{\"result\":\"0\"}", 4));
		for (int i = 0; i < 2; i++) menu.UpdateOption();	// two frames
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
			for (int i = 0; i < 100; i++) { EngineHost.RunFrame(0.1f); System.Threading.Thread.Sleep(5); }
			Assert.False(window.activeSelf);
		} finally {
			field.SetValue(null, null);
			Account.Controller.SessionID = null;
			Torteza.AppConfig.SetCustomAppDomain(null);
		}
	}
}
