using System;
using System.Linq;
using InControl;
using UnityEngine;
using Xunit;

// A campaign level on the play scene, launched as the title does, where only the waves a test keeps or fills bring foes.
public static class Arena
{
	public static Player player;

	// Registers the play scene with every wave but the kept ones emptied and a sturdy pilot (9 shields, armour 3) on the given level.
	public static void Setup(int level, params string[] keep)
	{
		// These are static fields, so they outlive a test; they are cleared here so an earlier
		// test's pause or mouse mode does not carry into this level.
		Crosshair.usingMouse = false;
		PauseMode.paused = false;
		PlayScene.Register();
		// ToArray takes the keys before any RegisterPrefab call, so the loop never enumerates the
		// table while wave prefabs are being replaced. Substring(6) drops "Waves/", so "Waves/UFO"
		// is matched against "UFO".
		foreach (string k in PlayScene.Prefabs.Keys.Where(k => k.StartsWith("Waves/") && !keep.Contains(k.Substring(6))).ToArray())
			UnityHost.RegisterPrefab(k, PlayScene.MakeWave(k.Substring(6)));
		PlayScene.SetCampaignPrefs(level);
		// The shield and armour prefs are written after SetCampaignPrefs, so these values stand
		// whatever that call sets.
		PlayerPrefs.SetInt("current_shields", 9);
		PlayerPrefs.SetInt("current_armor", 3);
	}

	// The wave prefab "Waves/<name>" brings these spawners.
	public static void Wave(string name, params GameObject[] spawners) { UnityHost.RegisterPrefab("Waves/" + name, PlayScene.MakeWave(name, spawners)); }

	// Loads the level as "loadplay" does and plays its intro.
	public static void Start()
	{
		UnityHost.LoadScene("loadplay");
		// One step lets the loaded scene start before Until polls Phases.phase.
		UnityHost.Step(0.1f);
		Until(() => Phases.phase == Phases.PHASE_PLAY, 8f);
		// The player is looked up only once play has begun; `player` is null before Start.
		player = GameObject.Find("Player").GetComponent<Player>();
	}

	public static void Run(float seconds, float dt = 0.1f)
	{
		// The 1e-4 allowance keeps round-off in the summed t from adding an extra step, so Run(1f)
		// takes ten steps of 0.1, not eleven.
		for (float t = 0; t < seconds - 1e-4f; t += dt) UnityHost.Step(dt);
	}

	public static void Until(Func<bool> done, float maxSeconds, float dt = 0.1f)
	{
		// done() is tested before each step, so the loop returns as soon as the condition holds.
		// The assert after it reports the phase and the first two exceptions on a timeout.
		for (float t = 0; t < maxSeconds && !done(); t += dt) UnityHost.Step(dt);
		Assert.True(done(), "not reached (phase " + Phases.phase + ") " + string.Join("\n", UnityHost.exceptions.Take(2)));
	}

	// The planet rises by dy at once (as the approach would in dy/11 seconds): the waves riding with it that far enact.
	public static void Approach(float dy) { GameObject.Find("Planet").transform.position += Vector3.up * dy; }

	// The pilot's stick (left: fly, right: fire) pushed toward d on the ground plane.
	public static void Steer(Vector3 d, bool fire = false)
	{
		// Only the direction counts. A zero vector stays zero, which is how Steer(Vector3.zero)
		// centres the stick. The ground plane's z drives the stick's Y axis.
		d = d.normalized;
		InputManager.ActiveDevice.SetValue(fire ? InputControlType.RightStickX : InputControlType.LeftStickX, d.x);
		InputManager.ActiveDevice.SetValue(fire ? InputControlType.RightStickY : InputControlType.LeftStickY, d.z);
	}

	// Direct children of the scene object `parent` whose names start with `name`.
	public static int Clones(string parent, string name) { return GameObject.Find(parent).transform.Cast<Transform>().Count(t => t.name.StartsWith(name)); }

	/// <summary>
	/// Single fails the test if no foe, or more than one foe, has the prefix, instead of quietly
	/// picking one.
	/// </summary>
	public static Gidrah Foe(string name) { return GameObject.Find("Gidrahs").GetComponentsInChildren<Gidrah>().Single(g => g.name.StartsWith(name)); }

	public static float Distance(Component a, Component b) { return Vector3.Distance(a.transform.position, b.transform.position); }
}

// The saucer boss, the warship boss and the enemy ace.
public class BossTests
{
	/// <summary>
	/// xUnit builds a new instance for each test, so each test starts from a reset host.
	/// </summary>
	public BossTests() { UnityHost.Reset(); }

	[Fact]
	public void SaucerSurgesFiresLaunchesWingmenOnceAndItsDrainHealsAt120Fps()
	{
		Arena.Setup(9, "UFO");
		Arena.Start();
		// 610 is about 55 seconds of approach at 11 a second.
		Arena.Approach(610f);
		Arena.Run(0.2f);
		Gidrah ufo = Arena.Foe("GUFO");
		// It enters far from the pilot (over 60) and must then surge to within 8.
		Assert.True(Arena.Distance(ufo, Arena.player) > 60f);
		Arena.Until(() => Arena.Distance(ufo, Arena.player) < 8f, 10f);
		Arena.Until(() => Arena.Clones("Bullets", "GidrahBullet") > 0, 3f);
		Assert.NotEqual(Quaternion.identity, ufo.transform.Find("Core").localRotation);
		// No wingmen before the hit, so the launch below is caused by the damage.
		Assert.Equal(0, Arena.Clones("Gidrahs", "GUFOFighter"));

		ufo.DealDamage(120, 99);
		Arena.Run(0.2f);
		int wingmen = Arena.Clones("Gidrahs", "GUFOFighter");
		Assert.Equal(4, wingmen);
		Assert.All(GameObject.Find("Gidrahs").GetComponentsInChildren<Gidrah>().Where(g => g.name.StartsWith("GUFOFighter")), g => Assert.IsType<UFOFighterPattern>(g.GetPattern()));

		// the drain beam, after its cooldown, at 120 frames a second: it heals the saucer and bleeds the player
		const float dt = 1f / 120f;
		// 1/120 s steps check that the drain does not depend on frame rate. Until waits for the
		// beam's renderer to come on after its cooldown.
		Arena.Until(() => ufo.GetComponent<LineRenderer>().enabled, 5f, dt);
		float hurt = ufo.GetHealthFraction();
		int hp = Arena.player.GetHP();
		Arena.Run(1f, dt);
		// One second of drain must restore more than 0.3 of the saucer's health.
		Assert.True(ufo.GetHealthFraction() > hurt + 0.3f, "healed to " + ufo.GetHealthFraction());
		Assert.True(Arena.player.GetHP() < hp);
		Arena.Run(2f);
		// The count is unchanged two seconds later, so the wingmen were launched only once.
		Assert.Equal(wingmen, Arena.Clones("Gidrahs", "GUFOFighter"));
		Assert.Empty(UnityHost.exceptions);
	}

	// The level's warship wave (range 399, 300 past the first) brings the warship up from halfway to the planet; returns it
	// once it has surfaced. Level 10 brings GWarship30, level 30 the shielded GWarship50.
	static Gidrah Surface(int level, string name)
	{
		Arena.Setup(level, "Warship" + level);
		Arena.Start();
		Arena.Approach(300f);
		Arena.Run(0.2f);
		Gidrah ship = Arena.Foe(name);
		// Right after the approach it is still deep below, at y < -600.
		Assert.True(ship.transform.position.y < -600f);
		Arena.Until(() => GameObject.Find("AlertText").GetComponent<TextMesh>().text == "INCOMING WARSHIP", 8f);
		// When the alert shows, it has risen partway, between -250 and -10.
		Assert.InRange(ship.transform.position.y, -250f, -10f);
		Assert.Same(ship, PlayerCamera.Instance.GetWarship());
		// This is an exact comparison, so the rise has to stop at y 0 exactly.
		Arena.Until(() => ship.transform.position.y == 0f, 12f);
		return ship;
	}

	[Fact]
	public void WarshipRisesUnderItsAlertThenOrbitsFiresSpawnsAndSweepsMissiles()
	{
		Gidrah ship = Surface(10, "GWarship30");
		Assert.Equal(5.5f, GameObject.Find("AlertHealth").transform.localScale.x, 3);
		Assert.Null(GameObject.Find("AlertLamp"));
		// It surfaces 41 from the origin and, per the later check, still orbits at that radius.
		Assert.Equal(41f, ship.transform.position.magnitude, 1);
		// on arrival it holds fire for its fire interval (2 s), then fires from its mount
		Arena.Run(1.5f);
		// After 1.5 s of its 2 s hold, no shot may exist yet; the next Until allows the remaining
		// second.
		Assert.Equal(0, Arena.Clones("Bullets", "WarshipShot"));
		Arena.Until(() => Arena.Clones("Bullets", "WarshipShot") > 0, 1f);
		Arena.Until(() => Arena.Clones("Gidrahs", "GChaser") > 0, 2f);
		Gidrah escort = GameObject.Find("Gidrahs").GetComponentsInChildren<Gidrah>().First(g => g.name.StartsWith("GChaser"));
		Assert.True(Arena.Distance(escort, ship) < 3f);	// out of a launch tube
		Arena.Until(() => Arena.Clones("Bullets", "WarshipMissile") >= 5, 4f);	// the sweep (the first missiles strike the ship)
		Arena.Until(() => escort.GetPattern() != null, 2f);	// launched, it flies on from where it left the tube
		Vector3 left = escort.transform.position;
		UnityHost.Step(0.1f);
		// One step after launch it has moved under 1; 1.5 s later it has moved over 2, so it flies
		// on from the tube instead of jumping.
		Assert.True(Vector3.Distance(escort.transform.position, left) < 1f);
		Arena.Run(1.5f);
		Assert.True(Vector3.Distance(escort.transform.position, left) > 2f);
		Assert.Equal(41f, ship.transform.position.magnitude, 0);
		Assert.Empty(UnityHost.exceptions);
	}

	[Fact]
	public void ShieldGeneratorsShotDownStopTheShieldRising()
	{
		Gidrah ship = Surface(30, "GWarship50");
		Renderer bubble = ship.transform.Find("Hull/ShieldBubble").GetComponent<Renderer>();
		// It waits for the bubble to drop and then rise, so the damage check below hits a fresh
		// shield.
		Arena.Until(() => !bubble.enabled, 1f);
		Arena.Until(() => bubble.enabled, 4f);
		// While the shield is up, DealDamage returns false and health stays full.
		Assert.False(ship.DealDamage(10, 99));
		Assert.Equal(1f, ship.GetHealthFraction());
		GameObject shell = PlayScene.MakeBullet("Shell", "playerbullet", "bullet");
		shell.GetComponent<Bullet>().damage = 500;	// a generator has its warship's HP
		foreach (string n in new[] { "ShieldGenerator0", "ShieldGenerator1" })
		{
			Transform gen = GameObject.Find(n).transform;
			// The generators are scene roots, not children of the ship, yet they sit 3.82 from it.
			Assert.Null(gen.parent);
			Assert.Equal(3.82f, Vector3.Distance(gen.position, ship.transform.position), 1);
			// Each generator gets its own copy; the template shell is never placed.
			UnityEngine.Object.Instantiate(shell).transform.position = gen.position;
		}
		Arena.Run(0.2f);
		Assert.False(GameObject.Find("ShieldGenerator0").GetComponent<Collider>().enabled);
		Assert.False(GameObject.Find("ShieldGenerator1").GetComponent<Collider>().enabled);
		Arena.Until(() => !bubble.enabled, 4f);
		Arena.Run(4f);
		// After the bubble drops, 4 more seconds must pass without it rising again.
		Assert.False(bubble.enabled);
		ship.DealDamage(10, 99);
		Assert.True(ship.GetHealthFraction() < 1f);
		Assert.Empty(UnityHost.exceptions);
	}

	[Fact]
	public void AceChaffsMissilesEvadesBombsStandsOffWithDronesAndEscapes()
	{
		// level 18's Baron wave (range 550, 451 past the first) brings the ace; it escapes below half health past level 10
		Arena.Setup(18, "Baron");
		PlayScene.Prefabs["BaronShot"].GetComponent<Bullet>().bulletDuration = 0.1f;	// short shots: the pilot's shield stays down for the bomb
		Arena.Start();
		// 460 is past the Baron wave's 451, so that wave enacts.
		Arena.Approach(460f);
		Arena.Run(0.2f);
		Gidrah baron = Arena.Foe("Baron");
		BaronPattern bp = (BaronPattern)baron.GetPattern();
		Assert.Equal("DANGER - ENEMY ACE", GameObject.Find("AlertText").GetComponent<TextMesh>().text);
		Assert.Equal(BaronPattern.ENGAGE, bp.GetMode());
		Arena.Until(() => Arena.Clones("Bullets", "BaronShot") > 0, 3f);

		// a player missile within 5: chaff, which defuses it
		GameObject missile = UnityEngine.Object.Instantiate(PlayScene.Prefabs["Missile"]);
		// The missile is placed 8% farther out from the origin along the ace's own direction.
		missile.transform.position = baron.transform.position * 1.08f;
		Arena.Until(() => missile.GetComponent<Bullet>().IsDefused(), 1f);
		Assert.NotNull(GameObject.Find("BaronChaff(Clone)"));

		// hit: evades behind its shield, then engages again; the pilot closes in, it drops its smart bomb, the blast hurts
		baron.DealDamage(20, 99);
		Arena.Until(() => bp.GetMode() == BaronPattern.EVADE, 2f);
		float hp = baron.GetHealthFraction();
		// While evading, its shield takes the hit: false, and health unchanged.
		Assert.False(baron.DealDamage(20, 99));
		Assert.Equal(hp, baron.GetHealthFraction());
		Arena.Until(() => bp.GetMode() == BaronPattern.ENGAGE, 8f);
		int php = Arena.player.GetHP();
		Func<GameObject> bomb = () => GameObject.Find("BaronSmart(Clone)");
		Arena.Until(() =>
		{
			// It steers at the bomb once it exists, otherwise at the ace.
			Arena.Steer((bomb() ?? baron.gameObject).transform.position - Arena.player.transform.position);
			if (!bomb()) php = Arena.player.GetHP();	// a shot taken on the way in is not the bomb's
			// Done only when a bomb exists and HP has fallen at least 10 since the last reading
			// taken without a bomb.
			return bomb() && Arena.player.GetHP() <= php - 10;
		}, 12f);
		Arena.Steer(Vector3.zero);
		// The bomb costs exactly 10.
		Assert.Equal(php - 10, Arena.player.GetHP());

		// hit again: evades, then stands off, spins up 20 drones around it and fires darts
		baron.DealDamage(20, 99);
		Arena.Until(() => bp.GetMode() == BaronPattern.STANDOFF, 9f);
		Arena.Until(() => Arena.Clones("Gidrahs", "GDrone") == 20, 4f);
		Arena.Until(() => Arena.Clones("Bullets", "BaronDart") > 0, 2f);
		// Every drone orbits between 3 and 7 from the ace.
		Assert.All(GameObject.Find("Gidrahs").GetComponentsInChildren<Gidrah>().Where(g => g.name.StartsWith("GDrone")), d => Assert.InRange(Arena.Distance(d, baron), 3f, 7f));

		// below its escape fraction (0.5 past level 10): it runs, the drones die one by one, and it leaves the field
		baron.DealDamage(60, 99);
		Arena.Until(() => bp.GetMode() == BaronPattern.ESCAPE, 2f);
		Arena.Until(() => Arena.Clones("Gidrahs", "GDrone") == 0, 4f);
		// Unity's bool conversion treats a destroyed object as false, so this waits for the ace to
		// be gone.
		Arena.Until(() => !baron, 15f);
		Assert.Empty(UnityHost.exceptions);
	}
}

