/*
 * Drives whole campaign levels through the simulated Unity host. Each test seeds campaign prefs,
 * loads "loadplay" and steps time in fixed slices until a phase or condition holds, then checks
 * scene objects, texts and saved prefs. The helpers share the static state of Phases, PauseMode,
 * PlayerPrefs and UnityHost, so the constructor resets it before every test. Travel skips distance
 * by moving the planet, Press taps a control for one step, and StatsRows parses the saved
 * per-level statistics.
 */
using System.IO;
using System.Linq;
using InControl;
using UnityEngine;
using Xunit;

// Campaign levels (PlayerCamera, Phases, Wave, LateGameLevel) and pause (PauseMode), on the play scene "loadplay" leads to.
public class CampaignTests
{
	/// <summary>
	/// xUnit makes a new instance for each test, so this runs before every test, and the play
	/// scene's prefabs are registered before any test overrides one or loads a scene.
	/// </summary>
	public CampaignTests()
	{
		UnityHost.Reset();
		PauseMode.paused = false;
		PlayScene.Register();
	}

	/// <summary>
	/// Steps in slices of dt while t &lt; seconds, with no tolerance, so float rounding of t can
	/// add one extra step at the end.
	/// </summary>
	static void Run(float seconds, float dt = 0.05f)
	{
		for (float t = 0; t < seconds; t += dt) UnityHost.Step(dt);
	}

	/// <summary>
	/// done is tested before each step, so the run stops within one step of the condition. The
	/// assert message carries the phase and the first three host exceptions to show where a level
	/// stalled.
	/// </summary>
	static void RunUntil(System.Func<bool> done, float maxSeconds, float dt = 0.05f)
	{
		for (float t = 0; t < maxSeconds && !done(); t += dt) UnityHost.Step(dt);
		Assert.True(done(), "not reached in " + maxSeconds + " s (phase " + Phases.phase + ") " + string.Join("\n", UnityHost.exceptions.Take(3)));
	}

	// launches the campaign at a level as the title does, and plays the intro (zoom, HUD up) into PHASE_PLAY
	static void Launch(int level, int continues = 0)
	{
		// Prefs go in before the load because the scene reads them, as the checks on Phases after
		// loading show.
		PlayScene.SetCampaignPrefs(level);
		PlayerPrefs.SetInt("continues", continues);
		UnityHost.LoadScene("loadplay");
		// One step starts the scene in PHASE_START_ZOOM; the intro then gets up to 7 s to reach
		// play.
		UnityHost.Step(0.05f);
		RunUntil(() => Phases.phase == Phases.PHASE_PLAY, 7f);
	}

	static GameObject Find(string path) { return GameObject.Find(path); }
	static string Text(string path) { return Find(path).GetComponent<TextMesh>().text; }
	static Player ThePlayer() { return Find("Player").GetComponent<Player>(); }
	/// <summary>
	/// Counts direct children only; anything nested deeper is not counted.
	/// </summary>
	static int Count(string container) { return Find(container).transform.childCount; }

	// the distance travelled: the planet stands this far below the playfield (PlayerCamera's distanceToPlanet + 500)
	static void Travel(float distanceLeft) { Find("Planet").transform.position = new Vector3(0, -(distanceLeft + 500), 0); }

	/// <summary>
	/// The control is held for exactly one 0.05 s step and released after it, with no further step,
	/// so the press is seen on a single frame.
	/// </summary>
	static void Press(InputControlType c) { InputManager.ActiveDevice.Press(c); UnityHost.Step(0.05f); InputManager.ActiveDevice.Release(c); }

	// the rows Hiscores.CommitLevelStats kept: account, gameidx, level, score, ..., won
	static string[][] StatsRows()
	{
		string s = PlayerPrefs.GetString("levelstats", "");
		// A missing key gives "" and so no rows, rather than one row holding an empty field.
		return s == "" ? new string[0][] : s.Split('\n').Select(r => r.Split(',')).ToArray();
	}

	// ---- campaign level ----

	[Fact]
	public void PlanetLevelRunsFromIntroToShop()
	{
		// Set up by hand rather than through Launch so the phase can be checked right after the
		// first step, before the intro runs.
		PlayScene.SetCampaignPrefs(2);
		UnityHost.LoadScene("loadplay");
		UnityHost.Step(0.05f);
		Assert.Equal(Phases.PHASE_START_ZOOM, Phases.phase);
		Assert.Equal(Phases.LEVEL_TYPE_PLANET, Phases.levelType);
		// Level 10's 0.975 below, together with this value, fits 0.725 plus 0.025 per level.
		Assert.Equal(0.775f, Phases.difficulty, 3);
		GameObject planet = Find("Planet");
		// By Travel's rule (y = -(distance + 500)), the planet starts 1200 from Heckabomb range.
		Assert.Equal(-1700f, planet.transform.position.y, 1);
		Assert.StartsWith("PlanetRock", planet.GetComponent<Renderer>().sharedMaterial.name);
		Assert.StartsWith("BlueHalo", Find("Halo").GetComponent<Renderer>().sharedMaterial.name);
		Assert.StartsWith("SkyboxRed", Find("Skybox Camera").GetComponent<Skybox>().material.name);
		Assert.Equal(4, Count("Waves"));
		Texture caption = Find("HUD/CounterCaption").GetComponent<Renderer>().material.GetTexture("_MainTex");
		Assert.Equal("PlanetCaption", caption == null ? "none" : caption.name);

		RunUntil(() => Phases.phase == Phases.PHASE_START_HUDUP, 6f);
		RunUntil(() => Phases.phase == Phases.PHASE_PLAY, 2f);
		Assert.Equal("LEVEL 2", Text("Flyer/FlyerTitle"));
		Assert.Equal("REACH HECKABOMB RANGE", Text("Flyer/FlyerObjective"));
		Assert.Equal("ETA 100 SECONDS", Text("Flyer/FlyerDetail"));

		// the first wave (range 100) reaches the playfield at once, the next (range 400) not before the planet closes 300 more
		Run(1f);
		// After 1 s only the first wave's five chasers are in play.
		Assert.Equal(5, Find("Gidrahs").GetComponentsInChildren<Gidrah>().Count(g => g.name.StartsWith("GChaser")));

		// closing in: the other three waves reach the playfield, then the home stretch
		Travel(145);
		RunUntil(() => Phases.homeStretch, 0.5f);
		Run(0.1f);
		Assert.Equal(20, Find("Gidrahs").GetComponentsInChildren<Gidrah>().Count(g => g.name.StartsWith("GChaser")));
		RunUntil(() => Phases.phase == Phases.PHASE_END_PREP, 10f);
		RunUntil(() => Phases.phase == Phases.PHASE_END_EXPLODE, 11f);
		RunUntil(() => Phases.phase == Phases.PHASE_END_SCORE_PLANET, 11f);
		Assert.True(Phases.exploded);
		Run(6f);
		Assert.Equal("LEVEL 2 COMPLETE", Text("FinalScores/FinalTitle"));
		Assert.Equal("PRESS FIRE OR CLICK TO CONTINUE", Text("FinalScores/FinalPrompt"));
		// Nothing leaves the score screen until the player presses.
		Assert.Null(UnityHost.lastRequestedScene);

		int score = ThePlayer().GetScore();
		Press(InputControlType.Action1);
		Assert.Equal("shop", UnityHost.lastRequestedScene);
		string[] row = StatsRows().Single();
		// Fields 1 and 2 are gameidx and level; the last field, won, is 1.
		Assert.Equal(new[] { "1", "2" }, row.Skip(1).Take(2));
		Assert.Equal("1", row.Last());
		Assert.Equal(1, PlayerPrefs.GetInt("continues"));
		Assert.Equal(score, PlayerPrefs.GetInt("current_score"));
		Assert.Empty(UnityHost.exceptions);
	}

	[Fact]
	public void AsteroidLevelEndsWithTheJumpAndTheSpaceScores()
	{
		Launch(3);
		Assert.Equal(Phases.LEVEL_TYPE_ASTEROIDS, Phases.levelType);
		Assert.Equal("COLLECT 1000 SALVAGE", Text("Flyer/FlyerObjective"));
		Assert.Equal("PLANETARY DEBRIS IN 100 SECONDS", Text("Flyer/FlyerDetail"));
		Assert.NotNull(Find("BlastLight"));
		Run(1f);
		Assert.Equal(5, Find("Asteroids").GetComponentsInChildren<Asteroid>().Length);

		// the jump does nothing before the home stretch
		UnityHost.PressKey(KeyCode.Return);
		UnityHost.Step(0.05f);
		UnityHost.ReleaseKey(KeyCode.Return);
		Assert.Equal(Phases.PHASE_PLAY, Phases.phase);

		Travel(145);
		RunUntil(() => Phases.homeStretch, 0.5f);
		Run(1f);
		Assert.Equal("PLANETARY DEBRIS", Text("HUD/AlertText"));
		// The warp effect is not yet playing in the home stretch before the jump.
		Assert.False(Find("Warp").GetComponent<ParticleSystem>().isPlaying);

		UnityHost.PressKey(KeyCode.Return);
		UnityHost.Step(0.05f);
		UnityHost.ReleaseKey(KeyCode.Return);
		// The jump switches the phase within the same step it is read.
		Assert.Equal(Phases.PHASE_END_SWEEP, Phases.phase);
		RunUntil(() => Phases.phase == Phases.PHASE_END_ORIENT, 2f);
		// By PHASE_END_ORIENT no object tagged asteroid is left.
		Assert.Empty(GameObject.FindGameObjectsWithTag("asteroid"));
		RunUntil(() => Phases.phase == Phases.PHASE_END_SCORE_SPACE, 6f);
		Run(6f);
		Assert.Contains("SALVAGE TARGET", Text("FinalScores/FinalCaptions"));
		Assert.Contains("MISSED", Text("FinalScores/FinalValues"));

		// A left click continues as well as fire does.
		UnityHost.PressMouse(0);
		UnityHost.Step(0.05f);
		Assert.Equal("shop", UnityHost.lastRequestedScene);
		// The level counts as won even though the salvage target was missed.
		Assert.Equal("1", StatsRows().Single().Last());
	}

	[Fact]
	public void ReinforcementsComeOnTheLevelsThresholdAndFillersOtherwise()
	{
		Launch(4);
		Run(1.5f);
		// five chasers are at or above the threshold (1): a planet level then sends one melee filler
		Assert.Equal(5, Find("Gidrahs").GetComponentsInChildren<Gidrah>().Count(g => g.name.StartsWith("GChaser")));
		Assert.Single(Find("Gidrahs").GetComponentsInChildren<Gidrah>().Where(g => g.name.StartsWith("GFiller")));

		// The damage is far above any gidrah's HP, so everything dies, the filler included.
		foreach (Gidrah g in Find("Gidrahs").GetComponentsInChildren<Gidrah>()) g.DealDamage(999, 99);
		UnityHost.Step(0.05f);
		// One step later the container is empty; within 2 s five chasers are back.
		Assert.Equal(0, Count("Gidrahs"));
		RunUntil(() => Count("Gidrahs") >= 5, 2f);
		Assert.Equal(5, Find("Gidrahs").GetComponentsInChildren<Gidrah>().Count(g => g.name.StartsWith("GChaser")));
	}

	[Fact]
	public void SpiroFormationsPairEachLeaderWithTwoWingmen()
	{
		// Registering under "Waves/Pursuit5" before Launch overrides the prefab that Register put
		// under that key, so level 2's wave brings six Spiros.
		GameObject spiro = PlayScene.MakeGidrah("GSpiro", 10, PlayScene.MakePattern<SpiroPattern>("SpiroPattern", null, PlayScene.Prefabs["GidrahBullet"]));
		GameObject wave = PlayScene.MakeWave("Pursuit5", spiro, spiro, spiro, spiro, spiro, spiro);
		UnityHost.RegisterPrefab("Waves/Pursuit5", wave);
		Launch(2);
		Run(1f);
		Gidrah[] g = Find("Gidrahs").GetComponentsInChildren<Gidrah>();
		Assert.Equal(6, g.Length);
		float wing = (float)System.Math.Sqrt(34); // 3 behind and 5 beside the leader
		// sqrt(34) is about 5.83, compared to two decimals. This relies on the child order putting
		// each leader before its two wingmen.
		foreach (int leader in new[] { 0, 3 })
			foreach (int w in new[] { 1, 2 })
				Assert.Equal(wing, Vector3.Distance(g[leader].transform.position, g[leader + w].transform.position), 2);
	}

	[Fact]
	public void LevelElevenSavesTheFirstCheckpoint()
	{
		// The run's state is seeded by hand so the checkpoint copy of each pref can be compared
		// with its source.
		PlayScene.SetCampaignPrefs(11);
		PlayerPrefs.SetInt("continues", 4);
		PlayerPrefs.SetInt("current_score", 12345);
		PlayerPrefs.SetInt("current_power", 2);
		PlayerPrefs.SetInt("unlock_missile", 1);
		PlayerPrefs.SetString("current_secondary", "missile");
		PlayerPrefs.SetInt("buff_tailgun", 1);
		UnityHost.LoadScene("loadplay");
		// The checkpoint is saved by the first step after load, before the intro plays.
		UnityHost.Step(0.05f);
		Assert.Equal(1, PlayerPrefs.GetInt("max_checkpoint"));
		Assert.Equal(11, PlayerPrefs.GetInt("checkpoint1_level"));
		Assert.Equal(4, PlayerPrefs.GetInt("checkpoint1_continues"));
		Assert.Equal(12345, PlayerPrefs.GetInt("checkpoint1_score"));
		Assert.Equal(2, PlayerPrefs.GetInt("checkpoint1_power"));
		Assert.Equal(1, PlayerPrefs.GetInt("checkpoint1_missile"));
		Assert.Equal("missile", PlayerPrefs.GetString("checkpoint1_secondary", ""));
		Assert.Equal(1, PlayerPrefs.GetInt("checkpoint1_buff_tailgun"));
	}

	[Fact]
	public void CasualRunEndsAfterLevelTen()
	{
		PlayScene.SetCampaignPrefs(10);
		PlayerPrefs.SetInt("casual", 1);
		UnityHost.LoadScene("loadplay");
		UnityHost.Step(0.05f);
		RunUntil(() => Phases.phase == Phases.PHASE_PLAY, 7f);
		// Travel(90) below puts the planet at y -590.
		Assert.Equal(0.875f, Phases.difficulty, 3); // level 10's 0.975, less 0.1 for casual
		Travel(90);
		RunUntil(() => Phases.phase == Phases.PHASE_END_PAN, 7f);
		// Action2 leads to the "casual" scene, and continues is then 10.
		Press(InputControlType.Action2);
		Assert.Equal("casual", UnityHost.lastRequestedScene);
		Assert.Equal(10, PlayerPrefs.GetInt("continues"));
	}

	[Theory]
	[InlineData(31, 1, "WeakAsteroids5")] // odd: asteroids, and the third checkpoint
	[InlineData(39, 3, "WeakAsteroids5")] // ending in 9: saucers, behind a few rocks
	[InlineData(40, 2, "Warship40")] // even: a planet, with the warship every tenth level
	public void LevelsPastThirtyComeFromLateGameLevel(int level, int type, string wave)
	{
		Launch(level);
		Assert.Equal(type, Phases.levelType);
		// For example, 31 gives 1.51, 39 gives 1.59 and 40 gives 1.60.
		Assert.Equal(1.5f + 0.01f * (level - 30), Phases.difficulty, 3);
		// By Travel's rule the planet starts 1800 away on level 39 and 2000 away on the others,
		// within 1.
		Assert.InRange(Find("Planet").transform.position.y, (level == 39 ? -2300f : -2500f) - 1f, (level == 39 ? -2300f : -2500f) + 1f);
		// Instantiated waves carry Unity's "(Clone)" suffix.
		Assert.Contains(Find("Waves").GetComponentsInChildren<Wave>(), w => w.name == wave + "(Clone)");
		// Only level 31 saves a checkpoint, the third; 39 and 40 leave max_checkpoint at 0.
		Assert.Equal(level == 31 ? 3 : 0, PlayerPrefs.GetInt("max_checkpoint"));
		Assert.Empty(UnityHost.exceptions);
	}

	[Fact]
	public void LateGameLevelStopsWhenItsGroupsRunOutOfWaves()
	{
		// three groups of one wave each that comes only once, none worth under 7
		string res = Path.Combine(UnityHost.persistentDataPath, "Assets", "Resources");
		// The file sits under a Resources folder below dataPath, and the counts below depend on
		// Generate loading it from there.
		Directory.CreateDirectory(res);
		File.WriteAllText(Path.Combine(res, "groups.xml"), "<groups><group name=\"a\"/><group name=\"b\"/><group name=\"c\"/><a wave=\"Pursuit5\" value=\"20\" norepeat=\"true\"/>"
			+ "<b wave=\"PursuitElite5\" value=\"25\" norepeat=\"true\"/><c wave=\"PursuitSuperElite5\" value=\"35\" norepeat=\"true\"/></groups>");
		UnityHost.dataPath = Path.Combine(UnityHost.persistentDataPath, "Assets");
		// level 42 takes each once, short of its target; frantic level 36 finds none to take
		Assert.Equal(3, LateGameLevel.Generate(42)[0].SelectNodes("wave[@prefab!='SmartMine24']").Count);
		Assert.Equal(0, LateGameLevel.Generate(36)[0].SelectNodes("wave[@prefab!='SmartMine24']").Count);
	}

	[Theory]
	[InlineData(5, "2 CONTINUES REMAINING", 1)]
	[InlineData(21, "CHECKPOINT RESTART IS AVAILABLE", 2)] // a checkpoint level's retry is free
	public void DeathOffersAContinueAndRetryReloadsTheLevel(int level, string prompt, int continuesAfter)
	{
		// The run starts with two continues.
		Launch(level, 2);
		Run(0.5f);
		ThePlayer().DealDamage(999, 99);
		// A killing hit moves to PHASE_DEAD within the same call, with no step.
		Assert.Equal(Phases.PHASE_DEAD, Phases.phase);
		RunUntil(() => Find("Continue") != null, 6f);
		Assert.Equal(prompt, Text("Continue/Prompt1"));
		// The level's stats row is written at death with won 0.
		Assert.Equal("0", StatsRows().Single().Last());

		Press(InputControlType.Action1);
		Assert.Equal("loadplay", UnityHost.lastRequestedScene);
		// Level 5 spends one of the two continues; level 21 keeps both.
		Assert.Equal(continuesAfter, PlayerPrefs.GetInt("continues"));
		// Time scale is back to 1 before the reloaded scene's first step.
		Assert.Equal(1f, Time.timeScale);
		UnityHost.Step(0.05f);
		Assert.Equal(Phases.PHASE_START_ZOOM, Phases.phase);
		Assert.Null(Find("Continue"));
		// The reload runs the same level again from the zoom, without the continue pane.
		Assert.Equal(level, Phases.current_level);
	}

	[Fact]
	public void DeathWithoutContinuesIsGameOver()
	{
		Launch(5, 0);
		// Set after launch; the saved score below is 500, the player's own score, not 777 plus it.
		PlayerPrefs.SetInt("current_score", 777);
		ThePlayer().Score(500);
		ThePlayer().DealDamage(999, 99);
		RunUntil(() => UnityHost.lastRequestedScene != null, 6f);
		Assert.Equal("loadtitle", UnityHost.lastRequestedScene);
		// A death with no continues left stores gameover 2 and requests the title.
		Assert.Equal(2, PlayerPrefs.GetInt("gameover"));
		Assert.Equal(500, PlayerPrefs.GetInt("current_score"));
		Assert.Null(Find("Continue"));
	}

	// ---- pause ----

	[Fact]
	public void PauseFreezesThePlayAndResumeRestoresIt()
	{
		Launch(5);
		Run(0.5f);
		UnityHost.PressKey(KeyCode.P);
		UnityHost.Step(0.05f);
		UnityHost.ReleaseKey(KeyCode.P);
		Assert.True(PauseMode.paused);
		Assert.NotNull(Find("Pause"));
		// The time scale drops to 0.001 rather than 0.
		Assert.Equal(0.001f, Time.timeScale, 4);
		Assert.Equal(0f, AudioListener.volume);

		// the player does not move while paused
		Vector3 at = Find("Player").transform.position;
		// D held for 0.5 s while paused leaves the player exactly where it stood.
		UnityHost.PressKey(KeyCode.D);
		Run(0.5f);
		UnityHost.ReleaseKey(KeyCode.D);
		Assert.Equal(at, Find("Player").transform.position);

		Run(0.6f); // the pause button's cooldown (1 s of real time)
		Find("Pause/Resume/Icon").GetComponent<PlatformIcon>().DoClick();
		UnityHost.Step(0.05f);
		Assert.False(PauseMode.paused);
		Assert.Null(Find("Pause"));
		Assert.Equal(1f, Time.timeScale);
		Assert.Equal(0.375f, AudioListener.volume); // the level's half of the master volume (0.75)

		// right after resuming, the cooldown keeps the pause key from pausing again
		UnityHost.PressKey(KeyCode.Escape);
		UnityHost.Step(0.05f);
		UnityHost.ReleaseKey(KeyCode.Escape);
		Assert.False(PauseMode.paused);
	}

	[Fact]
	public void QuitFromPauseGoesBackToTheTitle()
	{
		Launch(5);
		Run(0.5f);
		// The Back control also pauses.
		Press(InputControlType.Back);
		Assert.True(PauseMode.paused);
		// The 1.1 s run passes the pause menu's 1 s cooldown before Quit is clicked.
		Run(1.1f);
		Find("Pause/Quit/Icon").GetComponent<PlatformIcon>().DoClick();
		UnityHost.Step(0.05f);
		Assert.Equal("loadtitle", UnityHost.lastRequestedScene);
		Assert.False(PauseMode.paused);
		// Quitting clears the pause and restores the time scale before the title loads.
		Assert.Equal(1f, Time.timeScale);
	}

	[Theory]
	[InlineData("Continue/Retry/Icon", "loadplay", 1)]
	[InlineData("Continue/GiveUp/Icon", "loadtitle", 2)]
	public void DeadPlayersChooseContinueOrGameOverOnThePane(string icon, string scene, int continuesAfter)
	{
		// Retry spends one continue (2 to 1) and reloads the level; Give Up keeps both and goes to
		// the title.
		Launch(5, 2);
		Run(0.5f);
		ThePlayer().DealDamage(999, 99);
		RunUntil(() => Find("Continue") != null, 6f);
		Find(icon).GetComponent<PlatformIcon>().DoClick();
		UnityHost.Step(0.05f);
		Assert.Equal(scene, UnityHost.lastRequestedScene);
		Assert.Equal(continuesAfter, PlayerPrefs.GetInt("continues"));
	}
}
