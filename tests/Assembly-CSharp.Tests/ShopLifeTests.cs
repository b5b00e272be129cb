using System.Collections;
using System.Linq;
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
}
