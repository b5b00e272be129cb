using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.Loader;
using System.Threading;

// The game server stand-in as a process on a free loopback port, with its own state file; its log lines are kept.
public sealed class Server : IDisposable
{
	public readonly string Dir = Path.Combine(Path.GetTempPath(), "game-" + Guid.NewGuid().ToString("N"));
	public readonly string Address;
	readonly Process process;
	readonly List<string> lines = new List<string>();

	// args: more of the server's options (--maintenance SECONDS).
	public Server(params string[] args)
	{
		Directory.CreateDirectory(Dir);
		string config = AppContext.BaseDirectory.Contains("/Release/") ? "Release" : "Debug";
		var info = new ProcessStartInfo("dotnet") { RedirectStandardOutput = true, UseShellExecute = false };
		foreach (string a in new[] { Path.Combine(Root, "stubs/GameServer/bin", config, "net10.0/GameServer.dll"), "--port", "0", "--state", Path.Combine(Dir, "state.json") }.Concat(args)) info.ArgumentList.Add(a);
		process = Process.Start(info);
		string first = process.StandardOutput.ReadLine();
		Address = first.Substring(first.LastIndexOf("//") + 2);
		new Thread(() => {
			for (string line; (line = process.StandardOutput.ReadLine()) != null;) lock (lines) lines.Add(line);
		}) { IsBackground = true }.Start();
	}

	public static string Root {
		get {
			string root = AppContext.BaseDirectory;
			while (!File.Exists(Path.Combine(root, "Assembly-CSharp.sln"))) root = Path.GetDirectoryName(root);
			return root;
		}
	}

	// The log lines, and the API paths requested ("/api_account/regist", ...).
	public string[] Lines() { lock (lines) return lines.ToArray(); }
	public string[] Requests() => Lines().Where(l => l.StartsWith("POST ") || l.StartsWith("GET ")).Select(l => l.Split(' ')[1]).ToArray();
	public void Clear() { lock (lines) lines.Clear(); }

	public void Dispose()
	{
		process.Kill();
		process.WaitForExit();
	}
}

// The game started as the Player starts it, in a load context of its own so that its static state starts fresh
// like a new process; the data folder is the device's.
public sealed class Game : AssemblyLoadContext
{
	readonly MethodInfo frame;

	public Game(string scene, string address, string dataDir) : base(true)
	{
		Environment.SetEnvironmentVariable("STANDIN_DATA_DIR", dataDir);
		Type("Player", "Player").GetMethod("Start").Invoke(null, new object[] { scene, address });
		frame = Type("Libraries", "UnityEngine.EngineHost").GetMethod("RunFrame");
	}

	protected override Assembly Load(AssemblyName name)
	{
		string path = Path.Combine(AppContext.BaseDirectory, name.Name + ".dll");
		return name.Name != "System.Private.CoreLib" && File.Exists(path) && !name.Name.StartsWith("xunit") ? LoadFromAssemblyPath(path) : null;
	}

	public Type Type(string assembly, string name) => LoadFromAssemblyName(new AssemblyName(assembly)).GetType(name, true);
	public Type GameType(string name) => Type("Assembly-CSharp", name);

	// Runs frames until the condition holds (at most `max`); true if it did.
	public bool Until(Func<bool> condition, int max = 1500)
	{
		for (int i = 0; i < max; i++) {
			if (condition()) return true;
			frame.Invoke(null, new object[] { 1f / 60f });
			Thread.Sleep(2);
		}
		return condition();
	}

	public void Frames(int n) => Until(() => false, n);

	// The player's tap, as `--tap Class.Method:args`: waits until the class is there, then `wait` more frames.
	public bool Tap(string spec, int wait = 30, int max = 1500)
	{
		object tap = Activator.CreateInstance(Type("Player", "Player+Tap"), spec);
		if (!Until(() => tap.GetType().GetMethod("Target").Invoke(tap, null) != null, max)) return false;
		Frames(wait);
		bool ran = (bool)tap.GetType().GetMethod("TryRun").Invoke(tap, null);
		Frames(1);
		return ran;
	}

	public object Scene => GameType("GameManager").GetMethod("GetCurrentScene").Invoke(null, null);
	public string SceneName => Scene?.GetType().Name;
	public string Screen() => (string)Type("Player", "Player").GetMethod("Screen").Invoke(null, null);
}
