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
