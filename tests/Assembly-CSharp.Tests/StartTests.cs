using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.Loader;
using System.Threading;
using Xunit;

// The start, as the Player runs it, against the game server stand-in on a free loopback port.
// Each run loads the game into its own load context, so its static state starts fresh like a new process.
[Collection("Engine")]
public class StartTests : IDisposable
{
	readonly string dir = Path.Combine(Path.GetTempPath(), "start-" + Guid.NewGuid().ToString("N"));
	readonly Process server;
	readonly List<string> requests = new List<string>();
	readonly string address;

	public StartTests()
	{
		Directory.CreateDirectory(dir);
		string root = AppContext.BaseDirectory;
		while (!File.Exists(Path.Combine(root, "Assembly-CSharp.sln"))) root = Path.GetDirectoryName(root);
		string config = AppContext.BaseDirectory.Contains("/Release/") ? "Release" : "Debug";
		var info = new ProcessStartInfo("dotnet") { RedirectStandardOutput = true, UseShellExecute = false };
		foreach (string a in new[] { Path.Combine(root, "stubs/GameServer/bin", config, "net10.0/GameServer.dll"), "--port", "0", "--state", Path.Combine(dir, "state.json") }) info.ArgumentList.Add(a);
		server = Process.Start(info);
		string first = server.StandardOutput.ReadLine();
		address = first.Substring(first.LastIndexOf("//") + 2);
		new Thread(() => {
			for (string line; (line = server.StandardOutput.ReadLine()) != null;) lock (requests) requests.Add(line.Split(' ')[1]);
		}) { IsBackground = true }.Start();
	}

	public void Dispose()
	{
		server.Kill();
		server.WaitForExit();
	}

	class Run : AssemblyLoadContext
	{
		public Run() : base(true) { }
		protected override Assembly Load(AssemblyName name)
		{
			string path = Path.Combine(AppContext.BaseDirectory, name.Name + ".dll");
			return name.Name != "System.Private.CoreLib" && File.Exists(path) && !name.Name.StartsWith("xunit") ? LoadFromAssemblyPath(path) : null;
		}
		public Type Type(string assembly, string name) => LoadFromAssemblyName(new AssemblyName(assembly)).GetType(name, true);
	}

	// Starts the game on a scene in a fresh load context and runs frames until the condition holds.
	Run Start(string scene, Func<Run, bool> until)
	{
		Environment.SetEnvironmentVariable("STANDIN_DATA_DIR", dir);
		var run = new Run();
		run.Type("Player", "Player").GetMethod("Start").Invoke(null, new object[] { scene, address });
		MethodInfo frame = run.Type("Libraries", "UnityEngine.EngineHost").GetMethod("RunFrame");
		for (int i = 0; i < 1500 && !until(run); i++) {
			frame.Invoke(null, new object[] { 1f / 60f });
			Thread.Sleep(2);
		}
		return run;
	}

	string[] Requests()
	{
		lock (requests) return requests.ToArray();
	}

	static object SceneClass(Run run) => run.Type("Assembly-CSharp", "GameManager").GetMethod("GetCurrentScene").Invoke(null, null);

	[Fact]
	public void MainBootsToTheLoginScene()
	{
		Run run = Start("Main", r => SceneClass(r)?.GetType().Name == "SceneLogin");
		object scene = SceneClass(run);
		Assert.Equal("SceneLogin", scene?.GetType().Name);
		Assert.Equal("Login", scene.GetType().GetMethod("GetSceneName").Invoke(scene, null));
	}

	[Fact]
	public void TitleRegistersThenStartsTheGame()
	{
		Start("Title", r => Requests().Contains("/api_account/game-start"));
		Assert.Equal(new[] { "/api_account/regist", "/api_avatar/info", "/api_account/get-url", "/api_account/game-start" }, Requests());
	}

	[Fact]
	public void SecondRunLogsInWithTheSavedTokenAndNewAccountRegisters()
	{
		Start("Title", r => Requests().Contains("/api_account/game-start"));
		lock (requests) requests.Clear();
		Run run = Start("Title", r => Requests().Contains("/api_account/game-start"));
		Assert.Equal("/api_account/login", Requests()[0]);
		Assert.DoesNotContain("/api_account/regist", Requests());

		Type controller = run.Type("Assembly-CSharp", "Account.Controller");
		lock (requests) requests.Clear();
		controller.GetMethod("StartLogin").Invoke(null, new object[] { true });
		MethodInfo frame = run.Type("Libraries", "UnityEngine.EngineHost").GetMethod("RunFrame");
		for (int i = 0; i < 600 && Requests().Length == 0; i++) {
			frame.Invoke(null, new object[] { 1f / 60f });
			Thread.Sleep(2);
		}
		Assert.Equal("/api_account/regist", Requests().FirstOrDefault());
	}
}
