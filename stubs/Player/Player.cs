// Stand-in for Unity's player: loads the first scene, builds the objects the game's code looks up by name, runs the frame loop, taps buttons and prints the screen.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Text;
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

	// usage: Player [scene=Main] [server address host:port] [frames=600] [--tap [Path/]Class.Method[:arg,...]]... [--tap-wait N]
	public static int Main(string[] args)
	{
		var plain = new List<string>();
		var taps = new List<Tap>();
		int wait = 30;
		for (int i = 0; i < args.Length; i++) {
			if (args[i] == "--tap" && i + 1 < args.Length) taps.Add(new Tap(args[++i]));
			else if (args[i] == "--tap-wait" && i + 1 < args.Length) wait = int.Parse(args[++i]);
			else plain.Add(args[i]);
		}
		Start(plain.Count > 0 ? plain[0] : "Main", plain.Count > 1 ? plain[1] : null);
		int frames = plain.Count > 2 ? int.Parse(plain[2]) : 600;
		var tapper = new Tapper(taps, wait);
		for (int i = 0; i < frames && !EngineHost.QuitRequested; i++) {
			EngineHost.RunFrame(FrameStep);
			tapper.Frame();
			Thread.Sleep((int)(FrameStep * 1000));
		}
		tapper.End();
		Console.Write(Screen());
		return 0;
	}

	public static void Start(string sceneName, string address)
	{
		if (address != null) {
			Torteza.AppConfig.SetCustomAppDomain(address);
		}
		Placeholder.Lists = key => Scenes.Lists.TryGetValue(key, out string[] l) ? l : null;
		Placeholder.Components = key => Scenes.Components.TryGetValue(key, out string[] c) ? c : null;
		Placeholder.Names = key => Scenes.Names.TryGetValue(key, out string n) ? n : null;
		Placeholder.Same = key => Scenes.Same.TryGetValue(key, out string s) ? s : null;
		Placeholder.Saved = key => Scenes.Saved.TryGetValue(key, out string[] v) ? v : null;
		Placeholder.Built = Scenes.Built;
		Animator.Transitions = Scenes.Transitions;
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
			GameObject root = Placeholder.Make("SceneRoot");
			foreach (string c in new[] { className }.Concat(Scenes.RootComponents.TryGetValue(sceneName, out string[] more) ? more : new string[0])) {
				Type t = typeof(NativeBaseScene).Assembly.GetType(c);
				if (t != null) {
					Placeholder.Add(root, t);
				}
			}
			return;
		}
		GameObject main = Placeholder.Make("Main");
		Placeholder.Add(main, typeof(Sound));
		Placeholder.Add(main, typeof(Main));
		Placeholder.Make("MainRoot");
		GameObject nguiRoot = Placeholder.Make("MainNGUIRoot");
		Placeholder.Add(nguiRoot, typeof(UIRoot));
		Placeholder.Add(Placeholder.Make("MainUICamera", nguiRoot.transform), typeof(Camera));
		Placeholder.Add(Placeholder.Make("FadeSprite"), typeof(UISprite));
		Placeholder.Make("FlashConnectingWindow");
		Placeholder.Make("HitWidgetObj");
		Placeholder.Add(Placeholder.Make("OmSystemDialog"), typeof(OmSystemDialog));
	}

	// The player's finger on a button: Class.Method with its arguments, converted to the parameter types; as NGUI's
	// event delegates, a handler a menu built in code names may be private.
	public sealed class Tap
	{
		public readonly string Class, Method;
		public readonly string[] Args;

		public Tap(string spec)
		{
			int colon = spec.IndexOf(':');
			string name = colon < 0 ? spec : spec.Substring(0, colon);
			Args = colon < 0 ? new string[0] : spec.Substring(colon + 1).Split(',');
			int dot = name.LastIndexOf('.');
			Class = name.Substring(0, dot);
			Method = name.Substring(dot + 1);
		}

		public override string ToString() => Class + "." + Method;

		// An active, started instance of the class, or null. "Path/Class" picks the instance whose object's path
		// ends with Path (one of many dialogs, say).
		public MonoBehaviour Target()
		{
			int slash = Class.LastIndexOf('/');
			string cls = Class.Substring(slash + 1), path = slash < 0 ? null : "/" + Class.Substring(0, slash);
			return EngineHost.Behaviours().FirstOrDefault(b => b.GetType().Name == cls && EngineHost.IsStarted(b)
				&& (path == null || ("/" + Path(b.transform)).EndsWith(path)));
		}

		// Calls the method on the instance within the next frame, as input is handled (before Update, so that what it
		// destroys goes at that frame's end); false while there is none.
		public bool TryRun()
		{
			MonoBehaviour target = Target();
			if (target == null) {
				return false;
			}
			MethodInfo m = target.GetType().GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)
				.First(x => x.Name == Method && x.GetParameters().Length == Args.Length);
			EngineHost.Post(() => {
				object[] values = m.GetParameters().Select((p, i) => Convert(Args[i], p.ParameterType)).ToArray();
				Console.WriteLine("[Tap] " + this + "(" + string.Join(",", Args) + ")");
				Input.finger = new Vector2(UnityEngine.Screen.width / 2f, UnityEngine.Screen.height / 2f);	// the finger, at the screen's centre
				try {
					m.Invoke(target, BindingFlags.DoNotWrapExceptions, null, values, null);
				} finally {
					Input.finger = null;
				}
			});
			return true;
		}

		static object Convert(string a, Type t)
		{
			if (t == typeof(GameObject)) return Placeholder.Make(a);
			if (t.IsEnum) return Enum.Parse(t, a);
			return System.Convert.ChangeType(a, t, CultureInfo.InvariantCulture);
		}
	}

	// Runs the taps in order: each once its class has been there for `wait` frames since the previous tap
	// (a finger waits for the button to show).
	public sealed class Tapper
	{
		readonly Queue<Tap> taps;
		readonly int wait;
		int frames;

		public Tapper(IEnumerable<Tap> taps, int wait)
		{
			this.taps = new Queue<Tap>(taps);
			this.wait = wait;
		}

		public bool Done => taps.Count == 0;

		public void Frame()
		{
			if (taps.Count == 0) return;
			frames = taps.Peek().Target() == null ? 0 : frames + 1;
			if (frames >= wait && taps.Peek().TryRun()) {
				taps.Dequeue();
				frames = 0;
			}
		}

		public void End()
		{
			foreach (Tap t in taps) Console.WriteLine("[Tap] never ready: " + t);
		}
	}

	// The renderer's stand-in: every active label with text, sprite and texture with an image (path and what it shows).
	public static string Screen()
	{
		var sb = new StringBuilder("[Screen]");
		for (int i = 0; i < SceneManager.sceneCount; i++) sb.Append(' ').Append(SceneManager.GetSceneAt(i).name);
		sb.Append('\n');
		foreach (UIWidget w in EngineHost.Behaviours().OfType<UIWidget>()) {
			if (!w.gameObject.activeInHierarchy) continue;
			string what = w is UILabel l && l.text != "" ? "label \"" + l.text.Replace("\n", "\\n") + "\""
				: w is UISprite s && !string.IsNullOrEmpty(s.spriteName) ? "sprite " + s.spriteName
				: w is UITexture t && t.mainTexture != null && t.mainTexture.name != "" ? "texture " + t.mainTexture.name : null;
			if (what != null) sb.Append("  ").Append(Path(w.transform)).Append(": ").Append(what).Append('\n');
		}
		return sb.ToString();
	}

	static string Path(Transform t) => t.parent == null ? t.name : Path(t.parent) + "/" + t.name;
}
