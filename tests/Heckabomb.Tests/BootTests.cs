using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using UnityEngine;
using Xunit;

// The game server stand-in (stubs/GameServer, built beside the tests) run as its own process on a free port.
public sealed class GameServerProcess : IDisposable
{
	public readonly string proxy;
	readonly Process server;

	public GameServerProcess()
	{
		int port = BootTests.FreePort();
		// DOTNET_HOST_PATH, when set, names the dotnet executable that is running the tests;
		// otherwise "dotnet" is looked up on the PATH.
		ProcessStartInfo psi = new ProcessStartInfo(Environment.GetEnvironmentVariable("DOTNET_HOST_PATH") ?? "dotnet");
		psi.ArgumentList.Add(Path.Combine(AppContext.BaseDirectory, "GameServer.dll"));
		psi.ArgumentList.Add(port.ToString());
		psi.RedirectStandardOutput = true;
		psi.UseShellExecute = false;
		server = Process.Start(psi);
		ManualResetEventSlim listening = new ManualResetEventSlim();
		// Lines only arrive because output is redirected and BeginOutputReadLine is called. The
		// first line containing "listening" releases the wait, and later lines are read and
		// ignored.
		server.OutputDataReceived += (s, e) => { if (e.Data != null && e.Data.Contains("listening")) listening.Set(); };
		server.BeginOutputReadLine();
		// If the server prints nothing within 10 seconds, it is killed and the fixture throws, so
		// every test in the class fails.
		if (!listening.Wait(TimeSpan.FromSeconds(10)))
		{
			Dispose();
			throw new InvalidOperationException("the game server stand-in did not start");
		}
		proxy = "http://127.0.0.1:" + port;
	}

	public void Dispose()
	{
		if (!server.HasExited)
		{
			server.Kill();
			server.WaitForExit(5000);
		}
		server.Dispose();
	}
}

// The boot through PreStartup, Startup and SteamKit to the menus, online (server stand-in) and offline.
public class BootTests : IClassFixture<GameServerProcess>, IDisposable
{
	readonly GameServerProcess server;
	/// <summary>
	/// xUnit builds a new instance for each test, so this captures the value from before each test.
	/// </summary>
	readonly string proxyBefore = Environment.GetEnvironmentVariable("http_proxy");
	TextMesh tease;
	Transform bar;

	public BootTests(GameServerProcess server)
	{
		this.server = server;
		// Every test starts from a freshly reset host, because the constructor runs once per test.
		UnityHost.Reset();
	}

	public void Dispose() { Environment.SetEnvironmentVariable("http_proxy", proxyBefore); }

	public static int FreePort()
	{
		// Port 0 asks the system for an unused port. The listener is stopped at once so the number
		// can be handed to someone else.
		TcpListener l = new TcpListener(IPAddress.Loopback, 0);
		l.Start();
		int port = ((IPEndPoint)l.LocalEndpoint).Port;
		l.Stop();
		return port;
	}

	// the scenes as example/Program.cs builds them
	void BuildStartup()
	{
		GameObject precacheWave = UnityHost.CreatePrefab("PrecacheWave");
		precacheWave.AddComponent<Wave>().spawners = new GameObject[0];
		new GameObject("Startup").AddComponent<Startup>().precacheWave = precacheWave;
		new GameObject("Steam").AddComponent<SteamKit>();
		// Kept so that tests can read the progress bar's scale and the tease text after boot.
		bar = new GameObject("ProgressBar").transform;
		tease = new GameObject("TeaseText").AddComponent<TextMesh>();
	}

	// boots from "prestartup" and returns the menu scene the game asks for; WWW answers in real time, so frames wait a little
	string Boot(string proxy)
	{
		Environment.SetEnvironmentVariable("http_proxy", proxy);
		string reached = null;
		UnityHost.MissingScene += name => reached = name;
		UnityHost.RegisterScene("prestartup", () => new GameObject("PreStartup").AddComponent<PreStartup>());
		UnityHost.RegisterScene("Startup", BuildStartup);
		UnityHost.LoadScene("prestartup");
		Stopwatch clock = Stopwatch.StartNew();
		// The 9-second wall-clock cap leaves reached null if boot stalls, and the caller's
		// Assert.Equal then fails.
		while (reached == null && clock.ElapsedMilliseconds < 9000)
		{
			UnityHost.Step(1f / 60f);
			Thread.Sleep(5);
		}
		// Any exception the host recorded while stepping fails the test here, before the scene
		// name is checked.
		Assert.Empty(UnityHost.exceptions);
		return reached;
	}

	static string ConfigFile { get { return Path.Combine(Application.persistentDataPath, "config.txt"); } }

	// a local row from an earlier run, and a stored pilot name
	static void EarlierRun()
	{
		// The stored pilot name is what lets boot end at "title". The tests without it end at
		// "pilot".
		PlayerPrefs.SetString("pilotname", "MAVERICK");
		Hiscores.Setup();
		// Offline, this shows up as GetScore(1, 1) with 5000 and as GetBestIndexSelf(1) of 1.
		Hiscores.InsertScore(1, 5000, 1);
	}

	[Fact]
	public void OnlineBootReadsConfigShowsNewsImportsServerTablesAndGoesToTitle()
	{
		EarlierRun();
		// Config values become prefs: DisableMouse true gives 1, AllowEffects false gives
		// option_bloom 0, and the numbers are copied over.
		File.WriteAllText(ConfigFile, "<Configuration><DisableMouse value=\"true\"/><MouseSensitivity value=\"3\"/>" +
			"<AllowEffects value=\"false\"/><InertiaMode value=\"true\"/><InertiaDrag value=\"2\"/></Configuration>");
		Assert.Equal("title", Boot(server.proxy));
		Assert.Equal(1, PlayerPrefs.GetInt("DisableMouse"));
		Assert.Equal(3f, PlayerPrefs.GetFloat("MouseSensitivity", 0f));
		Assert.Equal(0, PlayerPrefs.GetInt("option_bloom", 1));
		Assert.Equal(1, PlayerPrefs.GetInt("InertiaMode", -1));     // the key PlayerCamera and Player read
		Assert.Equal(2f, PlayerPrefs.GetFloat("InertiaDrag", 0f));
		Assert.Equal(GameServer.News, tease.text);
		Assert.Equal(8f, bar.localScale.x);
		for (int tk = 1; tk <= 3; tk++)                                 // the server's seeded rows replace the local ones
		{
			Assert.Equal("ACE", Hiscores.GetScore(1, tk).player);
			Assert.Equal(30000f * tk, Hiscores.GetScore(1, tk).score);
			Assert.Equal("ROOKIE", Hiscores.GetScore(3, tk).player);
			Assert.Equal(0f, Hiscores.GetScore(4, tk).score);
		}
		// -1 because the earlier local row was replaced by the server's tables.
		Assert.Equal(-1, Hiscores.GetBestIndexSelf(1));
	}

	[Fact]
	public void OnlineBootWithoutConfigOrPilotWritesTheConfigAndGoesToPilot()
	{
		Assert.Equal("pilot", Boot(server.proxy));
		// With no config file present, boot writes one, with MouseSensitivity 1.0 and UseXinput 1.
		Assert.Contains("<MouseSensitivity value=\"1.0\" />", File.ReadAllText(ConfigFile));
		Assert.Equal(1f, PlayerPrefs.GetFloat("MouseSensitivity", 0f));
		Assert.Equal(1, PlayerPrefs.GetInt("UseXinput"));
	}

	[Fact]
	public void UnreadableNumbersInTheConfigTakeTheirDefaults()
	{
		File.WriteAllText(ConfigFile, "<Configuration><MouseSensitivity value=\"\"/><InertiaDrag value=\"fast\"/></Configuration>");
		// The port was free and is closed again, so nothing answers and boot runs offline.
		Assert.Equal("pilot", Boot("http://127.0.0.1:" + FreePort()));
		// An unreadable value falls back to 10, not the 1.0 that a freshly written config gets.
		Assert.Equal(10f, PlayerPrefs.GetFloat("MouseSensitivity", 0f));
		Assert.Equal(0.75f, PlayerPrefs.GetFloat("InertiaDrag", 0f));
	}

	[Fact]
	public void OfflineBootKeepsTheLocalTablesAndReachesTheMenu()
	{
		EarlierRun();
		Assert.Equal("title", Boot("http://127.0.0.1:" + FreePort()));    // nothing listens there
		Assert.Equal("Follow @TalmerexUK for news and offers", tease.text);
		Assert.Equal(1, Hiscores.GetBestIndexSelf(1));
		Assert.Equal(5000f, Hiscores.GetScore(1, 1).score);
		// Only the first row holds the earlier score; the second stays empty at 0.
		Assert.Equal(0f, Hiscores.GetScore(1, 2).score);
	}
}
