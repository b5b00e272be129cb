// Stand-in for Unity's player: loads the first scene, builds the objects the game's code looks up by name, runs the frame loop.
using System;
using System.Collections.Generic;
using System.Threading;
using UnityEngine;
using UnityEngine.SceneManagement;

public static class Player
{
	public const float FrameStep = 1f / 60f;

	// Scenes whose NativeBaseScene class is not "Scene" + the scene's name.
	static readonly Dictionary<string, string> sceneClassNames = new Dictionary<string, string> {
		{ "AbirityBord", "SceneAbilityBord" },
		{ "ApiTest", "SceneDebugApi" },
		{ "WebViewTest", "SceneDebugWebView" },
		{ "TextTest", "SceneDebugText" },
		{ "AvatarTest", "SceneDebugAvatar" },
	};

	// usage: Player [scene=Main] [server address host:port] [frames=600]
	public static int Main(string[] args)
	{
		Start(args.Length > 0 ? args[0] : "Main", args.Length > 1 ? args[1] : null);
		int frames = args.Length > 2 ? int.Parse(args[2]) : 600;
		for (int i = 0; i < frames && !EngineHost.QuitRequested; i++) {
			EngineHost.RunFrame(FrameStep);
			Thread.Sleep((int)(FrameStep * 1000));
		}
		return 0;
	}

	public static void Start(string sceneName, string address)
	{
		if (address != null) {
			Torteza.AppConfig.SetCustomAppDomain(address);
		}
		StreamingAssets.Build();
		EngineHost.SceneBuilder = Build;
		SceneManager.LoadScene(sceneName);
	}

	static void Build(string sceneName)
	{
		if (sceneName != "Main") {
			string className;
			if (!sceneClassNames.TryGetValue(sceneName, out className)) {
				className = "Scene" + sceneName;
			}
			GameObject root = new GameObject("SceneRoot");
			Type sceneClass = typeof(NativeBaseScene).Assembly.GetType(className);
			if (sceneClass != null) {
				root.AddComponent(sceneClass);
			}
			return;
		}
		GameObject main = new GameObject("Main");
		main.AddComponent<Sound>();
		main.AddComponent<Main>();
		new GameObject("MainRoot");
		GameObject nguiRoot = new GameObject("MainNGUIRoot");
		nguiRoot.AddComponent<UIRoot>();
		GameObject camera = new GameObject("MainUICamera");
		camera.transform.parent = nguiRoot.transform;
		camera.AddComponent<Camera>();
		new GameObject("FadeSprite").AddComponent<UISprite>();
		new GameObject("FlashConnectingWindow");
		new GameObject("HitWidgetObj");
		new GameObject("OmSystemDialog").AddComponent<OmSystemDialog>();
	}
}
