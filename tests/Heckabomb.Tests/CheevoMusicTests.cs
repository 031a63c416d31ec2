/*
 * Builds in code the scenes that the achievement, stats, casual-ending and music code expect:
 * cameras, a notification toast, a stats list with row prefabs, a wreck, and the boot Music
 * object. Tests drive Cheevo progress and awards through Player and PlayerPrefs, then step
 * UnityHost to watch the toast move, the stats list fill and scroll, the casual ending burn, and
 * tracks fade. The constructor clears awards and sets Phases to a campaign planet level in play;
 * the music tests then change phase and mode themselves.
 */
using System.Collections.Generic;
using System.Linq;
using InControl;
using UnityEngine;
using Xunit;

// The scenes of the achievement, casual ending and music tests as their scene files would hold them.
static class CheevoMusicScenes
{
	/// <summary>
	/// Tagging "MainCamera" makes the camera Camera.main; a null tag leaves the default.
	/// </summary>
	public static GameObject Camera(string name, string tag)
	{
		GameObject g = new GameObject(name);
		if (tag != null) g.tag = tag;
		g.AddComponent<Camera>();
		return g;
	}

	static TextMesh Text(string name, Transform parent)
	{
		GameObject g = new GameObject(name);
		g.transform.parent = parent;
		return g.AddComponent<TextMesh>();
	}

	// the play scene's toast: "Front Camera" and Notification with its two texts; "Steam" takes the awards
	public static void Toast()
	{
		Camera("Main Camera", "MainCamera");
		Camera("Front Camera", null);
		// The toast's two texts are children looked up by name, so these names must match.
		GameObject n = new GameObject("Notification");
		n.AddComponent<Notification>();
		Text("NotificationTitle", n.transform);
		Text("NotificationText", n.transform);
		new GameObject("Steam").AddComponent<SteamKit>();
	}

	// "stats": StatsCamera on Main Camera, its row prefabs carry FSElement with a Renderer or a TextMesh
	public static void Stats()
	{
		// Icon and text rows are made from these prefabs; each carries FSElement and one visual.
		GameObject icon = UnityHost.CreatePrefab("CheevoIcon");
		icon.AddComponent<MeshRenderer>();
		icon.AddComponent<FSElement>();
		GameObject text = UnityHost.CreatePrefab("CheevoText");
		text.AddComponent<TextMesh>();
		text.AddComponent<FSElement>();
		StatsCamera sc = Camera("Main Camera", "MainCamera").AddComponent<StatsCamera>();
		sc.iconPrefab = icon.transform;
		sc.textPrefab = text.transform;
		// An empty "List" object receives the rows; Rows reads its direct children.
		new GameObject("List");
		Camera("Skybox Camera", null);
	}

	// the boot scene's Music: its own AudioSource plays the game tracks, children "ShopMusic" and "TitleMusic"
	public static Music Music()
	{
		Camera("Main Camera", "MainCamera");
		// The Music object's own AudioSource plays game tracks; its two children hold the shop and
		// title sources, found as "Music/ShopMusic" and "Music/TitleMusic".
		GameObject m = new GameObject("Music");
		m.AddComponent<AudioSource>();
		foreach (string child in new[] { "ShopMusic", "TitleMusic" })
		{
			GameObject c = new GameObject(child);
			c.transform.parent = m.transform;
			c.AddComponent<AudioSource>();
		}
		return m.AddComponent<Music>();
	}

	public static Player Player() { return UnityHost.CreatePrefab("Player").AddComponent<Player>(); }
}

public class CheevoMusicTests
{
	/// <summary>
	/// Each test starts with no awards, in PHASE_PLAY of a campaign planet level.
	/// </summary>
	public CheevoMusicTests()
	{
		UnityHost.Reset();
		Cheevo.ClearAwards();
		Phases.SetPhase(Phases.PHASE_PLAY);
		Phases.gameMode = Phases.GAMEMODE_CAMPAIGN;
		Phases.levelType = Phases.LEVEL_TYPE_PLANET;
	}

	static void Run(float seconds, float dt = 0.1f)
	{
		// The 1e-4 tolerance keeps float drift from adding a step, so 2 s at 0.1 is exactly 20
		// steps.
		for (float t = 0; t < seconds - 1e-4f; t += dt) UnityHost.Step(dt);
	}

	static TextMesh Mesh(string name) { return GameObject.Find(name).GetComponent<TextMesh>(); }

	static List<Transform> Rows() { return GameObject.Find("List").transform.Cast<Transform>().ToList(); }

	static Transform Row(string title)
	{
		// Child 1 is the title text; StartsWith lets "ACE" match "ACE (3 of 1000)".
		return Rows().First(r => r.GetChild(1).GetComponent<TextMesh>().text.StartsWith(title));
	}

	// kills progress through the prefs, kill100 is awarded once with its toast, and the stats screen lists it
	[Fact]
	public void KillsAwardHunterOnceWithToastAndStatsListsIt()
	{
		UnityHost.RegisterScene("play", CheevoMusicScenes.Toast);
		UnityHost.RegisterScene("stats", CheevoMusicScenes.Stats);
		UnityHost.LoadScene("play");
		UnityHost.Step(0.1f);
		Player player = CheevoMusicScenes.Player();
		string id = Hiscores.accountid;
		// Seeding 98 makes the three kills 99, 100 and 101; only the one reaching 100 awards.
		PlayerPrefs.SetInt("kill100_" + id, 98);
		player.AwardKill();
		Assert.Empty(Cheevo.GetAwards());
		player.AwardKill();
		player.AwardKill();
		UnityHost.Step(0.1f);
		Assert.Equal(new object[] { Cheevo.KILL100 }, Cheevo.GetAwards().ToArray());
		// The counter keeps counting past the threshold, while the award is given once.
		Assert.Equal(101, PlayerPrefs.GetInt("kill100_" + id));
		Assert.Equal("HUNTER", Mesh("NotificationTitle").text);
		Assert.Equal("100 ENEMIES\nDESTROYED", Mesh("NotificationText").text);

		UnityHost.LoadScene("stats");
		Run(2f);
		// The stats list shows 46 rows.
		Assert.Equal(46, Rows().Count);
		Transform hunter = Row("HUNTER");
		Assert.Equal("HUNTER", hunter.GetChild(1).GetComponent<TextMesh>().text);
		Assert.Equal(Color.white, hunter.GetChild(1).GetComponent<TextMesh>().color);
		Assert.Equal("Destroy 100 enemies", hunter.GetChild(2).GetComponent<TextMesh>().text);
		// Child 0, the icon, sits 5 units left of the row.
		Assert.Equal(Vector3.left * 5f, hunter.GetChild(0).localPosition);
		// The three kills also count toward ACE, shown unearned as progress in dark gray.
		Assert.Equal("ACE (3 of 1000)", Row("ACE").GetChild(1).GetComponent<TextMesh>().text);
		Assert.Equal(StatsCamera.darkGray, Row("ACE").GetChild(1).GetComponent<TextMesh>().color);
		Assert.Empty(UnityHost.exceptions);
	}

	// the thresholds come from cheevos.xml on a fresh profile; per-level salvage progress is cleared unless complete
	[Fact]
	public void ThresholdsFromDataOnFreshProfileAndPerLevelSalvage()
	{
		Player player = CheevoMusicScenes.Player();
		player.AwardKill();
		player.AwardAsteroid();
		Assert.Empty(Cheevo.GetAwards());
		// With no prefs, one kill and one asteroid complete nothing.
		foreach (string k in new[] { Cheevo.KILL100, Cheevo.KILL1000, Cheevo.KILL10000, Cheevo.BREAK100 }) Assert.False(Cheevo.Success(k));

		player.AwardSalvage(600);
		Assert.Empty(Cheevo.GetAwards());
		// 600 + 600 = 1200 passes 1000, so SALVAGE1000 is awarded on the second call.
		player.AwardSalvage(600);
		Assert.Equal(new object[] { Cheevo.SALVAGE1000 }, Cheevo.GetAwards().ToArray());
		player.ResetScorePeriod();
		string id = Hiscores.accountid;
		Assert.Equal(1200, PlayerPrefs.GetInt("salvage1000_" + id));
		// SALVAGE5000 is not complete, so its counter reads 0 after the reset.
		Assert.Equal(0, PlayerPrefs.GetInt("salvage5000_" + id));
		Assert.True(Cheevo.Success(Cheevo.SALVAGE1000));
	}

	// casual and hardcore runs make no progress; a completed achievement is not awarded again
	[Fact]
	public void NoProgressInCasualOrHardcoreAndAwardGivenOnce()
	{
		string id = Hiscores.accountid;
		foreach (string mode in new[] { "casual", "hardcore" })
		{
			// Each mode flag is set, checked and cleared in turn, so the later checks run in a
			// normal game.
			PlayerPrefs.SetInt(mode, 1);
			Assert.False(Cheevo.Progress(Cheevo.DUEL));
			Assert.Equal(0, PlayerPrefs.GetInt("duel_" + id, 0));
			PlayerPrefs.SetInt(mode, 0);
		}
		// One call completes DUEL and returns true; the second returns false and adds no award.
		Assert.True(Cheevo.Progress(Cheevo.DUEL));
		Assert.False(Cheevo.Progress(Cheevo.DUEL));
		Assert.True(Cheevo.Success(Cheevo.DUEL));
		Assert.Equal(new object[] { Cheevo.DUEL }, Cheevo.GetAwards().ToArray());
	}

	// the toast slides in over 2 s, holds until 5 s after the notice, then slides back out
	[Fact]
	public void ToastSlidesInHoldsFiveSecondsAndSlidesOut()
	{
		UnityHost.RegisterScene("play", CheevoMusicScenes.Toast);
		UnityHost.LoadScene("play");
		Cheevo.Notify(Cheevo.MINE);
		UnityHost.Step(0.1f);
		Transform toast = GameObject.Find("Notification").transform;
		Assert.Same(Camera.main.transform, toast.parent);
		Assert.Equal("OOPS", toast.Find("NotificationTitle").GetComponent<TextMesh>().text);
		Assert.Equal("YOU HIT\nA MINE", toast.Find("NotificationText").GetComponent<TextMesh>().text);
		Camera front = GameObject.Find("Front Camera").GetComponent<Camera>();
		// The on-screen spot is the front camera's top right corner, 0.01 in from each edge (the
		// horizontal inset divided by aspect), 5 units deep; off-screen is 2 units above it along
		// the camera's up.
		Vector3 on = front.ViewportToWorldPoint(new Vector3(1f - 0.01f / front.aspect, 0.99f, 5f));
		Vector3 off = on + front.transform.up * 2f;
		Assert.True(Vector3.Distance(toast.position, off) < 1e-3f);
		Run(1f);
		// At 1.1 s the toast is partway in.
		Assert.InRange(Vector3.Distance(toast.position, on), 0.1f, 1.9f);
		Run(1.5f);
		// At 2.6 s it has arrived; at 4.9 s it still holds; by 7.7 s it is fully out.
		Assert.True(Vector3.Distance(toast.position, on) < 1e-3f);
		Run(2.3f);
		Assert.True(Vector3.Distance(toast.position, on) < 1e-3f);
		Run(2.8f);
		Assert.True(Vector3.Distance(toast.position, off) < 1e-3f);
	}

	// the stats list scrolls down and up within its bounds; exit returns to the title
	[Fact]
	public void StatsListScrollsWithinBoundsAndExits()
	{
		UnityHost.RegisterScene("stats", CheevoMusicScenes.Stats);
		UnityHost.LoadScene("stats");
		UnityHost.Step(0.1f);
		StatsCamera sc = Camera.main.GetComponent<StatsCamera>();
		Transform list = GameObject.Find("List").transform;
		// Up at the top leaves the list at 0.
		sc.ClickIcon("up");
		UnityHost.Step(0.1f);
		Assert.Equal(0f, list.position.y);
		for (int i = 0; i < 30; i++) { sc.ClickIcon("down"); UnityHost.Step(0.1f); }
		float y = list.position.y;
		Assert.InRange(y, 10f, 45f);
		// One step of wheel input 1 scrolls the list back by about 5.
		UnityHost.SetAxis("mouse z", 1f);
		UnityHost.Step(0.1f);
		UnityHost.SetAxis("mouse z", 0f);
		Assert.InRange(y - list.position.y, 4.9f, 5.1f);
		UnityHost.SetAxis("mouse z", -1f);
		Run(1.5f);
		// Fifteen steps of wheel -1 stop at the lower bound, between 45 and 50.
		Assert.InRange(list.position.y, 45f, 50f);
		Assert.Null(UnityHost.lastRequestedScene);
		int loads = 0;
		// The counter shows how many times the title scene is actually loaded.
		UnityHost.RegisterScene("loadtitle", () => loads++);
		InputManager.ActiveDevice.Press(InputControlType.Action2);
		UnityHost.Step(0.1f);
		Assert.Equal("loadtitle", UnityHost.lastRequestedScene);
		Run(0.2f);
		Assert.Equal(1, loads);	// held down, it asks for the title once
	}

	// the casual ending sets the wreck burning, marks the game over and returns to the title on Action2
	[Fact]
	public void CasualEndingBurnsTheWarshipAndReturnsToTitle()
	{
		UnityHost.RegisterScene("casual", () =>
		{
			GameObject war = new GameObject("SF_WAR");
			war.transform.position = new Vector3(0, 0, 20);
			Mesh mesh = new Mesh();
			// Four vertices give the wreck four spots for its effects.
			mesh.vertices = new[] { new Vector3(1, 0, 0), new Vector3(0, 1, 0), new Vector3(0, 0, 1), new Vector3(-1, 0, 0) };
			war.AddComponent<MeshFilter>().mesh = mesh;
			war.AddComponent<MeshRenderer>().materials = new[] { new Material((Shader)null), new Material((Shader)null) };
			CasualCamera cc = CheevoMusicScenes.Camera("Main Camera", "MainCamera").AddComponent<CasualCamera>();
			cc.sparksPrefab = UnityHost.CreatePrefab("Sparks").transform;
			cc.firePrefab = UnityHost.CreatePrefab("Fire").transform;
			cc.smokePrefab = UnityHost.CreatePrefab("Smoke").transform;
		});
		UnityHost.LoadScene("casual");
		UnityHost.Step(0.1f);
		Transform war = GameObject.Find("SF_WAR").transform;
		// The second material's _Alpha reads 1 after the first step.
		Assert.Equal(1f, war.GetComponent<Renderer>().materials[1].GetFloat("_Alpha"));
		// 72 children: 24 each of sparks, fire and smoke.
		Assert.Equal(72, war.childCount);
		foreach (string n in new[] { "Sparks", "Fire", "Smoke" })
			Assert.Equal(24, war.Cast<Transform>().Count(c => c.name.StartsWith(n)));
		Vector3[] spots = war.GetComponent<MeshFilter>().mesh.vertices.Select(v => war.TransformPoint(v)).ToArray();
		// Every effect sits on one of the mesh's vertices, in world space.
		Assert.All(war.Cast<Transform>(), c => Assert.Contains(spots, v => Vector3.Distance(v, c.position) < 1e-4f));
		Assert.Equal(1, PlayerPrefs.GetInt("gameover", 0));
		UnityHost.Step(0.1f);
		// Without input the ending stays put.
		Assert.Null(UnityHost.lastRequestedScene);
		int loads = 0;
		UnityHost.RegisterScene("loadtitle", () => loads++);
		InputManager.ActiveDevice.Press(InputControlType.Action2);
		UnityHost.Step(0.1f);
		Assert.Equal("loadtitle", UnityHost.lastRequestedScene);
		Run(0.2f);
		Assert.Equal(1, loads);	// held down, it asks for the title once
		Assert.Empty(UnityHost.exceptions);
	}

	static AudioSource Source(string name) { return GameObject.Find(name).GetComponent<AudioSource>(); }

	// silent at startup, title music, crossfade to the shop after a scene change, the level's track in play, Backspace skips
	[Fact]
	public void MusicCrossfadesTitleShopGameAndSkipsTracks()
	{
		// Overrides the constructor's play phase so the music starts silent.
		Phases.SetPhase(Phases.PHASE_STARTUP);
		UnityHost.RegisterScene("Startup", () => CheevoMusicScenes.Music());
		UnityHost.RegisterScene("shop", () => CheevoMusicScenes.Camera("Main Camera", "MainCamera"));
		UnityHost.LoadScene("Startup");
		Run(0.5f);
		AudioSource title = Source("Music/TitleMusic"), shop = Source("Music/ShopMusic"), main = Source("Music");
		Assert.False(title.isPlaying);

		Phases.SetPhase(Phases.PHASE_TITLE);
		Run(0.5f);
		Assert.True(title.isPlaying);
		// Half a second into the fade-in the title volume is between 0.3 and 0.45; by 1.5 s it is
		// 0.75.
		Assert.InRange(title.volume, 0.3f, 0.45f);
		Run(1f);
		Assert.Equal(0.75f, title.volume, 3);

		UnityHost.LoadScene("shop");
		Phases.SetPhase(Phases.PHASE_SHOP);
		Run(0.5f);
		Assert.True(shop.isPlaying && title.isPlaying);
		// Halfway through the crossfade both sources play at 0.375, half of 0.75; by 1.5 s only
		// the shop plays, at 0.75.
		Assert.Equal(0.375f, shop.volume, 3);
		Assert.Equal(0.375f, title.volume, 3);
		Run(1f);
		Assert.False(title.isPlaying);
		Assert.Equal(0.75f, shop.volume, 3);

		// Level 5 plays track2.
		PlayerPrefs.SetInt("current_level", 5);
		Phases.SetPhase(Phases.PHASE_PLAY);
		Run(1.5f);
		Assert.False(shop.isPlaying);
		Assert.True(main.isPlaying);
		Assert.Equal("track2", main.clip.name);
		Assert.Equal(0.75f, main.volume, 3);
		// Backspace moves to the next track, wrapping from track3 to track1, and keeps it playing.
		foreach (string next in new[] { "track3", "track1" })
		{
			UnityHost.PressKey(KeyCode.Backspace);
			UnityHost.Step(0.1f);
			UnityHost.ReleaseKey(KeyCode.Backspace);
			Assert.Equal(next, main.clip.name);
			Assert.True(main.isPlaying);
		}
		Assert.Empty(UnityHost.exceptions);
	}

	// game music by mode: duel has its own track, survival a random one; death fades everything out
	[Fact]
	public void GameTrackByModeAndDeathFadesOut()
	{
		UnityHost.RegisterScene("Startup", () => CheevoMusicScenes.Music());
		UnityHost.LoadScene("Startup");
		// The master volume is set after loading; 0.8 gives the 0.4 checked below.
		PlayerPrefs.SetFloat("mastervolume", 0.8f);
		AudioSource main = Source("Music");
		Phases.gameMode = Phases.GAMEMODE_DUEL;
		Run(0.5f);
		Assert.Equal("duel", main.clip.name);

		Phases.SetPhase(Phases.PHASE_DEAD);
		Run(1.1f);
		// 1.1 s after death the music has stopped and the listener volume is 0.
		Assert.False(main.isPlaying);
		Assert.Equal(0f, AudioListener.volume);

		Phases.gameMode = Phases.GAMEMODE_SURVIVAL;
		Phases.SetPhase(Phases.PHASE_PLAY);
		Run(0.5f);
		Assert.True(main.isPlaying);
		// Survival picks one of the three tracks at random.
		Assert.Contains(main.clip.name, new[] { "track1", "track2", "track3" });
		Assert.Equal(0.4f, AudioListener.volume, 3);	// back up to half the master volume
		Run(1f);
		Assert.Equal(0.4f, AudioListener.volume, 3);
	}
}
