/*
 * Drives the pilot and title scenes through the simulated Unity host frame by frame. Helpers press
 * keys and pad buttons, hold sticks, click icons or send menu tokens, then step frames until the
 * title's transitions settle. Assertions read text meshes, the title's current page, PlayerPrefs
 * and the Hiscores tables. Network traffic goes through the http_proxy environment variable: the
 * shared GameServerProcess fixture by default, or a FakeProxy with canned replies for the news
 * feed. Each test sets the variable in the constructor, and Dispose puts the earlier value back.
 */
using System;
using System.Diagnostics;
using System.Net;
using System.Net.Http;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using InControl;
using UnityEngine;
using Xunit;

// Pilot name, title menu and options, launching a game, game over, hiscore tables (scenes: Scenes/TitleScene.cs).
public class MenuTests : IClassFixture<GameServerProcess>, IDisposable
{
	/// <summary>
	/// Every step lasts one frame of 1/30 s, so Run(0.25f) steps about 8 frames.
	/// </summary>
	const float Dt = 1f / 30f;
	readonly GameServerProcess server;
	/// <summary>
	/// Field initializers run before the constructor body, so this captures the value from before
	/// the test changes it.
	/// </summary>
	readonly string proxyBefore = Environment.GetEnvironmentVariable("http_proxy");

	public MenuTests(GameServerProcess server)
	{
		this.server = server;
		UnityHost.Reset();
		TitleScene.Register();
		Environment.SetEnvironmentVariable("http_proxy", server.proxy);
	}

	public void Dispose() { Environment.SetEnvironmentVariable("http_proxy", proxyBefore); }

	static void Run(float seconds) { for (float t = 0f; t < seconds; t += Dt) UnityHost.Step(Dt); }

	static void Tap(KeyCode key)
	{
		UnityHost.PressKey(key);
		UnityHost.Step(Dt);
		UnityHost.ReleaseKey(key);
		// The quarter second after release gives the scene frames to react before the next input.
		Run(0.25f);
	}

	/// <summary>
	/// Each character is parsed as a KeyCode name, so this works for letters but throws on
	/// characters that aren't key names.
	/// </summary>
	static void Keys(string keys) { foreach (char c in keys) Tap((KeyCode)Enum.Parse(typeof(KeyCode), c.ToString())); }

	static void Button(InputControlType b)
	{
		InputManager.ActiveDevice.Press(b);
		UnityHost.Step(Dt);
		InputManager.ActiveDevice.Release(b);
		Settle();
	}

	/// <summary>
	/// Null when there is no main camera or it has no TitleCamera, which is how Settle notices the
	/// title is gone.
	/// </summary>
	static TitleCamera Title { get { Camera c = Camera.main; return c == null ? null : c.GetComponent<TitleCamera>(); } }

	// steps until the title's pan and fade are over (or the title is gone)
	static void Settle()
	{
		// Bounded at 300 frames, 10 s of game time; if the title never settles, it simply returns.
		for (int i = 0; i < 300; i++)
		{
			UnityHost.Step(Dt);
			if (Title == null || !Title.IsTransitioning()) return;
		}
	}

	static void OpenTitle() { UnityHost.LoadScene("title"); Settle(); }
	/// <summary>
	/// Icons are found by their path in the scene hierarchy, so renaming a parent object breaks the
	/// lookup.
	/// </summary>
	static void Click(string icon) { GameObject.Find(icon).GetComponent<PlatformIcon>().DoClick(); Settle(); }
	// a menu entry's token, sent to the listener as SelectGroup sends it
	static void Select(string token) { (Camera.main.GetComponent(typeof(IconListener)) as IconListener).ClickIcon(token); Settle(); }

	// steps frames until the condition holds, in real time (network answers)
	static bool Await(Func<bool> done)
	{
		// Unlike the other helpers, this waits up to 8 s of wall-clock time, and the short sleep
		// gives network threads time to answer; the final check is returned so the caller can
		// assert on it.
		Stopwatch clock = Stopwatch.StartNew();
		while (!done() && clock.ElapsedMilliseconds < 8000) { UnityHost.Step(Dt); Thread.Sleep(5); }
		return done();
	}

	static string Text(string name) { return GameObject.Find(name).GetComponent<TextMesh>().text; }
	static string Line(string name, int i) { return Text(name).Split('\n')[i]; }
	static int Page { get { return Title.CurrentPage(); } }
	static int Pref(string key) { return PlayerPrefs.GetInt(key); }
	/// <summary>
	/// Stores the name together with its done flag, as the pilot screen stores them on submit.
	/// </summary>
	static void Pilot(string name) { PlayerPrefs.SetString("pilotname", name); PlayerPrefs.SetInt("pilotname_done", 1); }

	static void PilotScreen()
	{
		UnityHost.LoadScene("pilot");
		// One frame lets the scene run its start code before any text is read.
		UnityHost.Step(Dt);
	}

	[Fact]
	public void NameTypedAndPickedOnTheKeyboardIsStoredAndLeadsToTheTitle()
	{
		PilotScreen();
		Assert.Equal("CURRENT NAME: HECKABOMBER", Text("Previous"));
		Keys("ZEX");
		// Backspace removes the X, leaving "ZE" for the cursor pick below.
		Tap(KeyCode.Backspace);
		Tap(KeyCode.DownArrow);                 // the cursor keyboard: row 2, column 2 is "I"
		Tap(KeyCode.RightArrow);
		// Half a second passes after moving the cursor before Space picks the key.
		Run(0.5f);
		Tap(KeyCode.Space);
		Assert.Equal("ZEI", Text("PilotName"));
		Tap(KeyCode.Return);
		Assert.Equal("ZEI", PlayerPrefs.GetString("pilotname", ""));
		Assert.Equal(1, Pref("pilotname_done"));
		Run(0.5f);
		// The pilot screen asks for "loadtitle", and the host ends up with "title" loaded.
		Assert.Equal("loadtitle", UnityHost.lastRequestedScene);
		Assert.Equal("title", Application.loadedLevelName);
		Assert.Equal("[ ZEI ]", Text("PlayerName"));
		Assert.Empty(UnityHost.exceptions);
	}

	[Fact]
	public void EmptyOrShortNameIsRefusedAndTheKeysKeepTheirLimits()
	{
		PilotScreen();
		Tap(KeyCode.Backspace);                 // nothing to delete
		Tap(KeyCode.Return);                    // the harmless mistake: an empty name
		Assert.Equal("TOO SHORT! MINIMUM 3 CHARACTERS", Text("Caption"));
		Keys("ZE");
		Tap(KeyCode.KeypadEnter);
		// Two letters are refused as well: nothing is stored and no scene is requested.
		Assert.Null(PlayerPrefs.GetString("pilotname", null));
		Assert.Null(UnityHost.lastRequestedScene);
		Keys("XXXXXXXXXXX");                    // 13 letters typed, 12 kept
		Assert.Equal("ZEXXXXXXXXXX", Text("PilotName"));
		// Three rows down and five keys right put the cursor on the key that deletes.
		for (int i = 0; i < 3; i++) Tap(KeyCode.DownArrow);
		for (int i = 0; i < 5; i++) Tap(KeyCode.RightArrow);
		Run(0.5f);
		Tap(KeyCode.Space);                     // "!" deletes
		Assert.Equal("ZEXXXXXXXXX", Text("PilotName"));
		Tap(KeyCode.RightArrow);
		Tap(KeyCode.RightArrow);                // the last column holds: "_" submits
		Run(0.5f);
		Tap(KeyCode.Space);
		Assert.Equal("ZEXXXXXXXXX", PlayerPrefs.GetString("pilotname", ""));
	}

	[Fact]
	public void AHeldStickMovesTheCursorOneKey()
	{
		PilotScreen();
		// Held for a full second, about 30 frames, the stick still moves the cursor by just one
		// key.
		InputManager.ActiveDevice.SetValue(InputControlType.LeftStickX, 1f);
		Run(1f);
		InputManager.ActiveDevice.SetValue(InputControlType.LeftStickX, 0f);
		Run(0.5f);
		Tap(KeyCode.Space);
		Assert.Equal("B", Text("PilotName"));
	}

	[Fact]
	public void PagesOptionsAboutNewsAndExit()
	{
		Pilot("ZED");
		OpenTitle();
		Assert.Equal(1, Page);
		Assert.Equal("[ ZED ]", Text("PlayerName"));
		Assert.Equal("SkyboxBlue", GameObject.Find("Skybox Camera").GetComponent<Skybox>().material.name);
		Assert.StartsWith("PlanetRock", GameObject.Find("Planet_Front").GetComponent<Renderer>().materials[0].name);
		// The feed text comes from the fixture server, so this waits in real time.
		Assert.True(Await(() => Text("NewsFeed") == GameServer.News));
		Click("UI/Options/Icon");
		Assert.Equal(3, Page);
		Click("OptionsUI/Graphics/Icon");
		Assert.Equal(9, Page);
		Click("GraphicsUI/Bloom/BloomIcon");
		Run(0.3f);
		// The pref and the camera effect change together, after a few frames.
		Assert.Equal(0, Pref("option_bloom"));
		Assert.False(Camera.main.GetComponent<Bloom>().enabled);
		Click("GraphicsUI/Back/Icon");
		Click("OptionsUI/Back/Icon");
		Click("UI/About/Icon");
		Assert.Equal(5, Page);
		Assert.StartsWith("HECKABOMB from TALMEREX GAMES  -  @StudioNewsUK\n\nThe alien armada", Text("AboutText"));
		Click("AboutUI/Back/Icon");
		Assert.Equal(1, Page);
		Click("UI/Exit/Icon");
		// Exit requests a quit from the host instead of loading a scene.
		Assert.True(UnityHost.quitRequested);
		Assert.Empty(UnityHost.exceptions);
	}

	[Fact]
	public void EachOptionKeepsItsPrefItsCheckAndItsCameraEffect()
	{
		// The two arrays are parallel: index i pairs an option's name with its camera effect type.
		string[] names = { "AntiAliasing", "Bloom", "PostProcessing" };
		Type[] effects = { typeof(AntialiasingAsPostEffect), typeof(Bloom), typeof(ContrastEnhance) };
		Func<int, Renderer> icon = i => GameObject.Find(names[i] + "Icon").GetComponent<Renderer>();
		Func<int, bool> effect = i => ((Behaviour)Camera.main.GetComponent(effects[i])).enabled;
		OpenTitle();
		Click("UI/Options/Icon");
		// An unchecked icon has a single material; a checked one gains a second "Check (Instance)"
		// material.
		Assert.Single(GameObject.Find("SwapSticksIcon").GetComponent<Renderer>().materials);    // off by default
		Click("OptionsUI/SwapSticks/SwapSticksIcon");
		Assert.Equal(1, Pref("option_swapsticks"));
		// Holding the stick right half a second drives the slider to the top.
		InputManager.ActiveDevice.SetValue(InputControlType.LeftStickX, 1f);                 // the volume slider
		Run(0.5f);
		InputManager.ActiveDevice.SetValue(InputControlType.LeftStickX, 0f);
		Assert.Equal(1f, PlayerPrefs.GetFloat("mastervolume", 0f));
		Assert.Equal("100%", Text("SoundValue"));
		// The listener volume ends at 0.5 while the pref reads 1, so what is applied is not the
		// pref copied over.
		Assert.Equal(0.5f, AudioListener.volume);
		Click("OptionsUI/Graphics/Icon");
		for (int i = 0; i < 3; i++)
		{
			Assert.Equal("Check (Instance)", icon(i).materials[1].name);                      // on by default
			Assert.True(effect(i));
			Click("GraphicsUI/" + names[i] + "/" + names[i] + "Icon");
			Run(0.25f);
			Assert.Equal(0, Pref("option_" + names[i].ToLower()));
			Assert.Single(icon(i).materials);
			Assert.False(effect(i));
			// Turning option i off leaves the next option's effect on, so each toggle touches only
			// its own effect.
			if (i < 2) Assert.True(effect(i + 1));
		}
		// Reopening the title rebuilds the scene, so the unchecked icons and disabled effects must
		// come from the stored prefs.
		OpenTitle();                                                                          // kept for the next visit
		Run(0.25f);
		for (int i = 0; i < 3; i++)
		{
			Assert.Single(icon(i).materials);
			Assert.False(effect(i));
		}
		// The play scene reads the same prefs, so the effects stay off there too.
		PlayScene.Register();                                                                 // and applied in play
		PlayScene.SetCampaignPrefs(3);
		UnityHost.LoadScene("loadplay");
		Run(0.25f);
		for (int i = 0; i < 3; i++) Assert.False(effect(i));
	}

	[Fact]
	public void NewsFeedRetriesAfterAPortalPageAndFallsBackOffline()
	{
		// The first request gets an HTML page and every later one gets "Fresh news"; the feed only
		// shows the news if it asks again after the HTML reply.
		using (FakeProxy portal = new FakeProxy("<html><script>location='/login'</script></html>", "Fresh news"))
		{
			Environment.SetEnvironmentVariable("http_proxy", portal.proxy);
			OpenTitle();
			Assert.True(Await(() => Text("NewsFeed") == "Fresh news"), "the retry after the portal page was never read");
		}
		// Nothing listens on a just-freed port, so the request fails and the feed falls back to
		// its built-in line.
		Environment.SetEnvironmentVariable("http_proxy", "http://127.0.0.1:" + BootTests.FreePort());
		OpenTitle();
		Assert.True(Await(() => Text("NewsFeed") == "Follow @StudioNewsUK for news and offers"));
	}

	[Fact]
	public void ChangePilotOpensThePilotScreenAndCancelComesBack()
	{
		Pilot("ZED");
		OpenTitle();
		Click("UI/Options/Icon");
		Click("OptionsUI/ChangePilot/Icon");
		// One frame lets the requested pilot scene load.
		UnityHost.Step(Dt);
		Assert.Equal("pilot", Application.loadedLevelName);
		Assert.Equal("CURRENT NAME: ZED", Text("Previous"));
		Keys("BOB");
		// Escape goes back to the title without storing the typed "BOB", so the name stays ZED.
		Tap(KeyCode.Escape);
		Assert.Equal("title", Application.loadedLevelName);
		Assert.Equal("[ ZED ]", Text("PlayerName"));
	}

	[Fact]
	public void NewCampaignFromTheStartMenu()
	{
		Pilot("ZED");
		PlayerPrefs.SetInt("current_score", 999);                 // left from an earlier run
		OpenTitle();
		Click("UI/Start/Icon");
		Assert.Equal(2, Page);
		Button(InputControlType.Action1);                          // the first open entry: the others are locked
		Assert.Equal("loadplay", UnityHost.lastRequestedScene);
		// On a fresh host the first new game takes index 1, and leftover run state such as the
		// score is reset.
		Assert.Equal(1, Pref("current_gameidx"));
		Assert.Equal("campaign", PlayerPrefs.GetString("game_mode", ""));
		Assert.Equal(0, Pref("current_score"));
		Assert.Equal(0, Pref("gameover"));
		Assert.Empty(UnityHost.exceptions);
	}

	[Fact]
	public void EachModeAndDuelSecondarySetsItsRunAndLoadsItsScene()
	{
		Pilot("ZED");
		foreach (string key in new[] { "asteroidlevel", "unlocksurvival", "unlockhardcore", "unlockduel" })
			PlayerPrefs.SetInt(key + "_" + Hiscores.accountid, 1);
		string[] tokens = { "casual", "survival", "hardcore" };
		// idx counts launches, so each mode in turn must take the next game index: 1, 2, 3.
		for (int i = 0, idx = 0; i < tokens.Length; i++)
		{
			OpenTitle();
			// The locked version of an entry carries a Dummy component; once unlocked, it has
			// none.
			Assert.Null(GameObject.Find(TitleScene.StartNodes[4 + i]).GetComponent<Dummy>());   // unlocked by its achievement
			Select(tokens[i]);
			bool survival = i == 1;
			// Survival goes to the shop first with 30000 salvage; the other modes load play
			// directly.
			Assert.Equal(survival ? "shop" : "loadplay", UnityHost.lastRequestedScene);
			Assert.Equal(survival ? "survival" : "campaign", PlayerPrefs.GetString("game_mode", ""));
			Assert.Equal(survival ? 30000 : 0, Pref("current_salvage"));
			Assert.Equal(++idx, Pref("current_gameidx"));
			if (survival) continue;
			Assert.Equal(i == 0 ? 1 : 0, Pref("casual"));
			Assert.Equal(i == 2 ? 1 : 0, Pref("hardcore"));
		}
		foreach (string secondary in TitleScene.Secondaries)
		{
			OpenTitle();
			// The duel entry for this secondary is only reached after "readyduel" opens page 8.
			if (secondary == "miningbeam")
			{
				Select("readyduel");
				Assert.Equal(8, Page);
			}
			Select("duel" + secondary);
			Assert.Equal("loadplay", UnityHost.lastRequestedScene);
			Assert.Equal("duel", PlayerPrefs.GetString("game_mode", ""));
			Assert.Equal(secondary, PlayerPrefs.GetString("current_secondary", ""));
			// A duel grants its secondary unlocked at upgrade level 1.
			Assert.Equal(1, Pref("unlock_" + secondary));
			Assert.Equal(1, Pref("current_" + secondary + "_upgrade"));
		}
		Assert.Empty(UnityHost.exceptions);
	}

	[Fact]
	public void NoPilotNameAsksForOneAndCheckpointTokensRestoreTheSavedRuns()
	{
		OpenTitle();
		// With no pilot name stored, picking a level sends the player to the pilot screen first.
		Select("level1");
		UnityHost.Step(Dt);
		Assert.Equal("pilot", Application.loadedLevelName);
		UnityHost.PressKey(KeyCode.LeftAlt);                       // the pilot screen's cheat saves three checkpoints
		UnityHost.PressKey(KeyCode.LeftShift);
		Tap(KeyCode.F2);
		UnityHost.ReleaseKey(KeyCode.LeftShift);
		UnityHost.ReleaseKey(KeyCode.LeftAlt);
		Assert.Equal("APPLIED 2", Text("Hint"));
		Keys("ACE");
		Tap(KeyCode.Return);
		Run(0.5f);
		// Checkpoint n sets game index n + 1, level 10n + 1 and armor n; for example, n = 2 gives
		// index 3, level 21, armor 2, with the missile upgrade and shield-recharge buff at 1.
		for (int n = 1; n <= 3; n++)
		{
			OpenTitle();
			Assert.NotNull(GameObject.Find(TitleScene.StartNodes[n]).GetComponent<Collider>());
			Select(TitleScene.StartTokens[n]);
			Assert.Equal("loadplay", UnityHost.lastRequestedScene);
			Assert.Equal(n + 1, Pref("current_gameidx"));
			Assert.Equal(10 * n + 1, Pref("current_level"));
			Assert.Equal("missile", PlayerPrefs.GetString("current_secondary", ""));
			Assert.Equal(n == 1 ? 0 : 1, Pref("current_missile_upgrade"));
			Assert.Equal(n, Pref("current_armor"));
			Assert.Equal(n == 1 ? 0 : 1, Pref("buff_shieldrecharge"));
			Assert.Equal(999, Pref("continues"));
			Assert.Equal(100000, Pref("current_salvage"));
		}
	}

	[Fact]
	public void RestoreContinuesTheRunAndAbandonEndsIt()
	{
		Pilot("ZED");
		// These prefs describe a saved run that is still going: gameover 0 at level 7.
		PlayerPrefs.SetInt("gameover", 0);
		PlayerPrefs.SetInt("current_level", 7);
		PlayerPrefs.SetInt("current_score", 4200);
		PlayerPrefs.SetInt("current_gameidx", 3);
		PlayerPrefs.SetInt("continues", 2);
		OpenTitle();
		Click("UI/Start/Icon");
		// With a saved run present, Start opens the restore page (6) instead of the start menu
		// (2).
		Assert.Equal(6, Page);
		Click("RestoreGameUI/Restore/Icon");
		Assert.Equal("loadplay", UnityHost.lastRequestedScene);
		Assert.Equal(7, Pref("current_level"));
		Assert.Equal(3, Pref("current_gameidx"));
		OpenTitle();
		Click("UI/Start/Icon");
		// Abandoning ends the run as a game over: it zeroes the continues, shows the run's score
		// and files it in table 1.
		Click("RestoreGameUI/Abandon/Icon");
		Assert.Equal(7, Page);
		Assert.Equal(1, Pref("gameover"));
		Assert.Equal(0, Pref("continues"));
		Assert.Equal("SAVE DELETED", Text("NotificationTitle"));
		Assert.Equal("4200", Text("ScoreValue"));
		Assert.Equal(4200f, Hiscores.GetScore(1, 1).score);
		Assert.Equal("NEW GAME", Text("OverUI/Back/Caption"));
		Click("OverUI/Back/Icon");
		Assert.Equal(2, Page);
	}

	static void GameOver(string mode, int hardcore, int score, int level, int gameidx)
	{
		// The title treats gameover 2 as a finished run: it opens the game over page and sets the
		// pref to 1.
		PlayerPrefs.SetInt("gameover", 2);
		PlayerPrefs.SetInt("continues", 0);
		PlayerPrefs.SetString("game_mode", mode);
		PlayerPrefs.SetInt("hardcore", hardcore);
		PlayerPrefs.SetInt("current_score", score);
		PlayerPrefs.SetInt("current_level", level);
		PlayerPrefs.SetInt("current_kills", 77);
		PlayerPrefs.SetInt("current_gameidx", gameidx);
		OpenTitle();
	}

	string ServerTable(int tk)
	{
		// This goes through the fixture's proxy, as the game's own requests do, and blocks on
		// Result to fetch the raw table text.
		using (HttpClient c = new HttpClient(new HttpClientHandler { Proxy = new WebProxy(server.proxy), UseProxy = true }))
			return c.GetStringAsync("http://game.example/hs.php?op=g&tk=" + tk).Result;
	}

	[Fact]
	public void GameOverShowsTheRunFilesItLocallyAndOnTheServer()
	{
		Pilot("OVERLORD");
		GameOver("campaign", 0, 31337, 14, 9);
		Assert.Equal(7, Page);
		Assert.Equal("31337", Text("ScoreValue"));
		Assert.Equal("14", Text("LevelValue"));
		Assert.Equal("77", Text("KillsValue"));
		Assert.Equal(1, Pref("gameover"));
		// Level 14 leaves only the Stage2 marker; the other stages, the enemy ace and the best
		// caption are removed.
		Assert.NotNull(GameObject.Find("Stage2"));                 // the stage reached; the others and the personal best go
		foreach (string gone in new[] { "Stage1", "Stage3", "Stage4", "Baron", "BestCaption" }) Assert.Null(GameObject.Find(gone));
		Hiscore row = Hiscores.GetScore(1, 1);
		Assert.Equal(31337f, row.score);
		Assert.Equal("OVERLORD", row.player);
		Assert.Equal(Hiscores.accountid, row.accountid);
		string expected = "a=\"" + Hiscores.accountid + "\" name=\"OVERLORD\" primary=\"31337\"";
		// Submitting to the server is asynchronous, so the server's table is polled until it holds
		// the row's attributes.
		Assert.True(Await(() => ServerTable(1).Contains(expected)), "the server's table never got the run");
		Assert.Empty(UnityHost.exceptions);
	}

	[Fact]
	public void SurvivalKeepsItsBestAndEachModeFilesItsOwnTable()
	{
		Pilot("ZED");
		PlayerPrefs.SetInt("survival_pbest", 3000);
		// 5000 beats the stored best of 3000: the best caption shows and the best pref is raised.
		GameOver("survival", 0, 5000, 6, 1);
		Assert.Equal("SURVIVAL STAGE", Text("LevelCaption"));
		Assert.NotNull(GameObject.Find("BestCaption"));
		Assert.Equal(5000, Pref("survival_pbest"));
		Assert.NotNull(GameObject.Find("Stage1"));
		GameOver("survival", 0, 4000, 6, 2);                       // below the best
		Assert.Null(GameObject.Find("BestCaption"));
		Assert.Equal(5000, Pref("survival_pbest"));
		GameOver("campaign", 1, 8000, 26, 3);                      // hardcore, lost to the enemy ace of level 26
		Assert.NotNull(GameObject.Find("Baron"));
		for (int n = 1; n <= 4; n++) Assert.Null(GameObject.Find("Stage" + n));
		GameOver("campaign", 0, 6000, 3, -1);                      // no game index: shown, not filed
		Assert.Equal("6000", Text("ScoreValue"));
		// Survival runs go to table 2 and hardcore runs to table 3, while table 1 stays empty
		// because the only plain campaign run had no game index.
		Assert.Equal(new[] { 5000f, 4000f }, new[] { Hiscores.GetScore(1, 2).score, Hiscores.GetScore(2, 2).score });
		Assert.Equal(8000f, Hiscores.GetScore(1, 3).score);
		Assert.Equal(-1, Hiscores.GetBestIndexSelf(1));
	}

	// campaign: 30 rows, this pilot 12th; survival: 5 rows, this pilot 2nd; hardcore: 3 rows of others
	static void ScoresPage()
	{
		Pilot("ZED");
		Hiscores.Setup();
		Hiscores.ImportLocalHiscoreBegin();
		for (int i = 1; i <= 30; i++)
			Hiscores.ImportLocalHiscoreA(i == 12 ? Hiscores.accountid : "o" + i, i == 12 ? "ZED" : "P" + i, (31 - i) * 1000, 0, 1);
		for (int i = 1; i <= 5; i++)
			Hiscores.ImportLocalHiscoreA(i == 2 ? Hiscores.accountid : "o" + i, i == 2 ? "ZED" : "S" + i, (6 - i) * 100, 0, 2);
		for (int i = 1; i <= 3; i++) Hiscores.ImportLocalHiscoreA("o" + i, "H" + i, i * 10, 0, 3);
		Hiscores.ImportLocalHiscoreCommit();
		OpenTitle();
		Click("UI/Hiscores/Icon");
	}

	static void Scroll(float stick)
	{
		// One and a half seconds of stick is enough to scroll all the way; one more frame after
		// release lets the view update.
		InputManager.ActiveDevice.SetValue(InputControlType.LeftStickY, stick);
		Run(1.5f);
		InputManager.ActiveDevice.SetValue(InputControlType.LeftStickY, 0f);
		UnityHost.Step(Dt);
	}

	[Fact]
	public void CampaignTableScrollsAndShowsTheBlockNearThePilot()
	{
		ScoresPage();
		Assert.Equal(4, Page);
		Assert.Equal("CAMPAIGN", Text("HiscoreTitle"));
		Assert.Equal("1", Line("HiscoreIndexes", 0));
		// The table view shows 20 rows, while the close block shows ranks 10 to 14, centred on the
		// pilot's rank 12.
		Assert.Equal("20", Line("HiscoreIndexes", 19));
		Assert.Equal("ZED", Line("HiscoreNames", 11));
		Assert.Equal("30000", Line("HiscoreScores", 0));
		Assert.Equal("10\n11\n12\n13\n14\n", Text("CloseIndexes"));
		Assert.Equal("P10\nP11\nZED\nP13\nP14\n", Text("CloseNames"));
		Scroll(-1f);                                               // down to the end of the table, no further
		// With 30 rows and 20 visible, the furthest scroll shows ranks 11 to 30.
		Assert.Equal("11", Line("HiscoreIndexes", 0));
		Assert.Equal("P30", Line("HiscoreNames", 19));
		Scroll(1f);
		Assert.Equal("1", Line("HiscoreIndexes", 0));
		Assert.Empty(UnityHost.exceptions);
	}

	[Fact]
	public void TablesCycleAndAShortTableDoesNotCapTheLongOne()
	{
		ScoresPage();
		Scroll(-1f);                                               // the campaign table scrolled, then the next table from its top
		Button(InputControlType.DPadRight);
		Assert.Equal("SURVIVAL", Text("HiscoreTitle"));
		// The five survival rows are followed by blank lines, where the first eleven characters
		// end in an empty line.
		Assert.Equal("1\n2\n3\n4\n5\n\n", Text("HiscoreIndexes").Substring(0, 11));
		Assert.Equal("1\n2\n3\n4\n5\n", Text("CloseIndexes"));
		Assert.Equal("ZED", Line("CloseNames", 1));
		Click("ScoresUI/Prev/Icon");
		// Prev wraps: from survival it goes to campaign, then to hardcore.
		Click("ScoresUI/Prev/Icon");
		Assert.Equal("HARDCORE", Text("HiscoreTitle"));
		// Imported with ascending scores, the hardcore rows are still listed highest first.
		Assert.Equal("H3", Line("HiscoreNames", 0));
		Assert.Null(GameObject.Find("CloseNames"));               // no score of this pilot: no block
		Click("ScoresUI/Next/Icon");
		Assert.Equal("CAMPAIGN", Text("HiscoreTitle"));
		Assert.NotNull(GameObject.Find("CloseNames"));
		Scroll(-1f);
		// Campaign still scrolls to rank 11 after the five-row table was shown.
		Assert.Equal("11", Line("HiscoreIndexes", 0));
		Click("ScoresUI/Next/Icon");                               // the icons, too, open the next table at its top
		Assert.Equal("1", Line("HiscoreIndexes", 0));
	}

	// A proxy that answers each request with the next of its replies (the last one repeats).
	sealed class FakeProxy : IDisposable
	{
		public readonly string proxy;
		/// <summary>
		/// Port 0 lets the system pick a free port, which is then read back for the proxy address.
		/// </summary>
		readonly TcpListener listener = new TcpListener(IPAddress.Loopback, 0);

		public FakeProxy(params string[] replies)
		{
			listener.Start();
			proxy = "http://127.0.0.1:" + ((IPEndPoint)listener.LocalEndpoint).Port;
			// A background thread serves one connection at a time and doesn't keep the test
			// process alive.
			new Thread(() =>
			{
				try
				{
					for (int n = 0; ; n++)
						using (TcpClient c = listener.AcceptTcpClient())
						{
							NetworkStream s = c.GetStream();
							System.IO.StreamReader r = new System.IO.StreamReader(s, Encoding.ASCII);
							// The request headers are read up to the blank line and ignored; every
							// request gets the same kind of reply.
							while (!string.IsNullOrEmpty(r.ReadLine())) { }
							// Reply n goes to the nth connection, and once the list runs out, the
							// last reply repeats.
							string body = replies[Math.Min(n, replies.Length - 1)];
							byte[] answer = Encoding.UTF8.GetBytes("HTTP/1.1 200 OK\r\nContent-Length: " + body.Length + "\r\nConnection: close\r\n\r\n" + body);
							s.Write(answer, 0, answer.Length);
						}
				}
				catch (Exception) { }
			}) { IsBackground = true }.Start();
		}

		/// <summary>
		/// Stopping the listener makes the blocked AcceptTcpClient throw, which ends the thread
		/// through the empty catch.
		/// </summary>
		public void Dispose() { listener.Stop(); }
	}
}
