using System.Collections;
using System.Reflection;
using UnityEngine;
using Xunit;

// The tutorial chain and the debug scenes (jobs F), and the faults mended in them.
[Collection("Engine")]
public class TutorialDebugTests : System.IDisposable
{
	const BindingFlags Static = BindingFlags.Static | BindingFlags.NonPublic;

	public TutorialDebugTests() { EngineHost.Reset(); }
	public void Dispose()
	{
		typeof(GameManager).GetField("instance", Static).SetValue(null, null);
		OmGlobalValues.GetInstance().OnLogonPlayer("", "0", 0);
		Torteza.AppConfig.SetCustomAppDomain(null);
		Torteza.AppConfig.SetCustomResourceDomain(null);
		EngineHost.Reset();
	}

	static T Inactive<T>(string name) where T : Component
	{
		var go = new GameObject(name);
		go.SetActive(false);	// Awake waits until the scene's wiring is in
		return go.AddComponent<T>();
	}

	[Fact]
	public void ResumingAtNameDecisionOpensTheNamePage()
	{
		new GameObject("Sound").AddComponent<Sound>().Set("bgmSettingTable", new Hashtable());
		OmGlobalValues.GetInstance().OnLogonPlayer("s", "1", (int)OmGlobalValues.Tutorial.NAME_DECISION);
		var setting = new GameObject("setting").AddComponent<ChangeGenerationTutorialUserSetting>().Fill();
		setting.Boot(Inactive<SceneChangeGenerationTutorial1>("SceneRoot"));
		Assert.True(((GameObject)setting.Get("registUserNameObject")).activeSelf);
		Assert.False(((GameObject)setting.Get("selectGenderObject")).activeSelf);
	}

	[Fact]
	public void TutorialResultSceneIsItselfToTheBattleSocket()
	{
		var scene = Inactive<SceneMultiBattleResultTutorial>("SceneRoot");
		var socket = new Torteza.SocketIO.SocketIOManager();
		socket.addObserver(scene);
		socket.addObserver(scene);	// StartScene and the base StartScene both register it
		socket.delObserver(scene);
		Assert.Empty((IList)socket.Get("observers"));

		var manager = Inactive<GameManager>("Main");
		typeof(GameManager).GetField("instance", Static).SetValue(null, manager);
		manager.currentSceneClass = scene;
		scene.Set("isReceivedPropose", false);
		scene.OnRecieve("{\"type\":\"proposed\"}");
		Assert.True((bool)scene.Get("isReceivedPropose"));
	}

	[Fact]
	public void DebugMenuSwitchesServerAfterItsStartUp()
	{
		typeof(SceneDebugMenu).GetField("isFirstScene", Static).SetValue(null, true);
		var dev = new GameObject("dev").AddComponent<UIToggle>();
		var stg = new GameObject("stg").AddComponent<UIToggle>();
		var menu = Inactive<SceneDebugMenu>("SceneRoot").Set("serverToggleList", new System.Collections.Generic.List<UIToggle> { dev, stg });
		menu.OnChangeServerDev1();	// the toggle's own start-up call
		menu.Call("Update");
		dev.value = true;
		menu.OnChangeServerDev1();
		Assert.Equal("app-test-dev1.example", Torteza.AppConfig.GetCustomAppDomain());
	}
}
