using System;
using System.Linq;
using InControl;
using UnityEngine;
using Xunit;

// A campaign level on the play scene, launched as the title does, where only the waves a test fills bring foes.
public static class Arena
{
	public static Player player;

	// Registers the play scene with every wave emptied and a sturdy pilot (9 shields, armour 3) on the given level.
	public static void Setup(int level)
	{
		Crosshair.usingMouse = false;
		PauseMode.paused = false;
		PlayScene.Register();
		foreach (string k in PlayScene.Prefabs.Keys.Where(k => k.StartsWith("Waves/")).ToArray())
			UnityHost.RegisterPrefab(k, PlayScene.MakeWave(k.Substring(6)));
		PlayScene.SetCampaignPrefs(level);
		PlayerPrefs.SetInt("current_shields", 9);
		PlayerPrefs.SetInt("current_armor", 3);
	}

	// The wave prefab "Waves/<name>" brings these spawners.
	public static void Wave(string name, params GameObject[] spawners) { UnityHost.RegisterPrefab("Waves/" + name, PlayScene.MakeWave(name, spawners)); }

	// Loads the level as "loadplay" does and plays its intro.
	public static void Start()
	{
		UnityHost.LoadScene("loadplay");
		UnityHost.Step(0.1f);
		Until(() => Phases.phase == Phases.PHASE_PLAY, 8f);
		player = GameObject.Find("Player").GetComponent<Player>();
	}

	public static void Run(float seconds, float dt = 0.1f)
	{
		for (float t = 0; t < seconds - 1e-4f; t += dt) UnityHost.Step(dt);
	}

	public static void Until(Func<bool> done, float maxSeconds, float dt = 0.1f)
	{
		for (float t = 0; t < maxSeconds && !done(); t += dt) UnityHost.Step(dt);
		Assert.True(done(), "not reached (phase " + Phases.phase + ") " + string.Join("\n", UnityHost.exceptions.Take(2)));
	}

	// The planet rises by dy at once (as the approach would in dy/11 seconds): the waves riding with it that far enact.
	public static void Approach(float dy) { GameObject.Find("Planet").transform.position += Vector3.up * dy; }

	public static GameObject Shot { get { return PlayScene.Prefabs["GidrahBullet"]; } }

	// The pilot's stick (left: fly, right: fire) pushed toward d on the ground plane.
	public static void Steer(Vector3 d, bool fire = false)
	{
		d = d.normalized;
		InputManager.ActiveDevice.SetValue(fire ? InputControlType.RightStickX : InputControlType.LeftStickX, d.x);
		InputManager.ActiveDevice.SetValue(fire ? InputControlType.RightStickY : InputControlType.LeftStickY, d.z);
	}

	// A child carrying one component.
	public static GameObject Part<T>(GameObject parent, string name) where T : Component
	{
		return PlayScene.Child(parent, name).AddComponent<T>().gameObject;
	}

	// Direct children of the scene object `parent` whose names start with `name`.
	public static int Clones(string parent, string name) { return GameObject.Find(parent).transform.Cast<Transform>().Count(t => t.name.StartsWith(name)); }

	public static Gidrah Foe(string name) { return GameObject.Find("Gidrahs").GetComponentsInChildren<Gidrah>().Single(g => g.name.StartsWith(name)); }

	public static float Distance(Component a, Component b) { return Vector3.Distance(a.transform.position, b.transform.position); }
}

// J14 saucer boss, J15 warship boss, J16 enemy ace.
public class BossTests
{
	public BossTests() { UnityHost.Reset(); }

	// The saucer: UFOPattern (tag ufopattern) with UFOFighterPattern wingmen; drain-beam LineRenderer, UFO's core and lamps.
	static GameObject Saucer()
	{
		GameObject fighter = PlayScene.MakeGidrah("GUFOFighter", 10, PlayScene.MakePattern<UFOFighterPattern>("UFOFighterPattern", null, Arena.Shot));
		GameObject pat = PlayScene.MakePattern<UFOPattern>("UFOPattern", "ufopattern", Arena.Shot);
		UFOPattern up = pat.GetComponent<UFOPattern>();
		up.maxSpeed = 20f; up.turnFactor = 180f; up.fireInterval = 1f; up.standoffRange = 4f;
		up.spawnPrefab = fighter;
		GameObject g = PlayScene.MakeGidrah("GUFO", 200, pat);
		UnityEngine.Object.DestroyImmediate(g.GetComponent<MeshRenderer>());
		g.AddComponent<LineRenderer>().enabled = false;
		Arena.Part<MeshRenderer>(g, "Shockwave");
		Arena.Part<ParticleSystem>(g, "BeamParticles");
		Arena.Part<ParticleSystem>(g, "IconParticles");
		foreach (string n in new[] { "Core", "LampA1", "LampA2", "LampB1", "LampB2", "TopLamp" }) Arena.Part<MeshRenderer>(g, n);
		g.AddComponent<UFO>();
		return g;
	}

	[Fact]
	public void SaucerSurgesFiresLaunchesWingmenOnceAndItsDrainHealsAt120Fps()
	{
		Arena.Setup(9);
		Arena.Wave("UFO", Saucer());
		Arena.Start();
		Arena.Approach(610f);
		Arena.Run(0.2f);
		Gidrah ufo = Arena.Foe("GUFO");
		Assert.True(Arena.Distance(ufo, Arena.player) > 60f);
		Arena.Until(() => Arena.Distance(ufo, Arena.player) < 8f, 10f);
		Arena.Until(() => Arena.Clones("Bullets", "GidrahBullet") > 0, 3f);
		Assert.NotEqual(Quaternion.identity, ufo.transform.Find("Core").localRotation);
		Assert.Equal(0, Arena.Clones("Gidrahs", "GUFOFighter"));

		ufo.DealDamage(120, 99);
		Arena.Run(0.2f);
		int wingmen = Arena.Clones("Gidrahs", "GUFOFighter");
		Assert.True(wingmen >= 4, wingmen + " wingmen");
		Assert.All(GameObject.Find("Gidrahs").GetComponentsInChildren<Gidrah>().Where(g => g.name.StartsWith("GUFOFighter")), g => Assert.IsType<UFOFighterPattern>(g.GetPattern()));

		// the drain beam, after its cooldown, at 120 frames a second: it heals the saucer and bleeds the player
		const float dt = 1f / 120f;
		Arena.Until(() => ufo.GetComponent<LineRenderer>().enabled, 5f, dt);
		float hurt = ufo.GetHealthFraction();
		int hp = Arena.player.GetHP();
		Arena.Run(1f, dt);
		Assert.True(ufo.GetHealthFraction() > hurt + 0.3f, "healed to " + ufo.GetHealthFraction());
		Assert.True(Arena.player.GetHP() < hp);
		Arena.Run(2f);
		Assert.Equal(wingmen, Arena.Clones("Gidrahs", "GUFOFighter"));
		Assert.Empty(UnityHost.exceptions);
	}

	// A warship (GWarship30, scale 1): WarshipPattern with escorts and a missile sweep, BossShip, mounts, ShieldBubble, launch
	// tubes, the alert lamp (a grandchild) and, with a shield, its two shield generators.
	static GameObject Warship(bool shield)
	{
		GameObject escort = PlayScene.MakeGidrah("GEscort", 10, PlayScene.MakePattern<Pattern>("EscortPattern", null, Arena.Shot));
		GameObject pat = PlayScene.MakePattern<WarshipPattern>("WarshipPattern", null, PlayScene.MakeBullet("WarshipShot", "gidrahbullet", "bullet"));
		WarshipPattern wp = pat.GetComponent<WarshipPattern>();
		wp.isWarship = true; wp.maxSpeed = 6f; wp.turnFactor = 30f; wp.fireInterval = 2f;
		wp.spawninterval = 3f; wp.commonSpawnPrefab = wp.uncommonSpawnPrefab = wp.rareSpawnPrefab = escort;
		wp.missilePrefab = PlayScene.MakeBullet("WarshipMissile", "gidrahmissile", "missile");
		wp.hasShield = shield; wp.shieldUpDuration = 3f; wp.shieldDownDuration = 3f;
		GameObject g = PlayScene.MakeGidrah("GWarship30", 300, pat);
		g.AddComponent<BossShip>();
		PlayScene.Child(g, "MountPoint1").transform.localPosition = new Vector3(-3, 0, 2);
		PlayScene.Child(g, "MountPoint2").transform.localPosition = new Vector3(3, 0, 2);
		GameObject bubble = Arena.Part<MeshRenderer>(PlayScene.Child(g, "Hull"), "ShieldBubble");
		bubble.AddComponent<SphereCollider>().radius = 2f;
		bubble.AddComponent<ShieldBubble>();
		GameObject hull = PlayScene.Child(PlayScene.Child(g, "WarshipPrefab"), "Warship");
		PlayScene.Child(hull, "!mount_shoot_5");
		PlayScene.Child(hull, "!mount_shoot_6");
		Arena.Part<MeshRenderer>(PlayScene.Child(g, "Bridge"), "AlertLamp").AddComponent<WarshipAlert>().beep = Resources.Load("Music/track1") as AudioClip;
		for (int i = 0; shield && i < 2; i++)
		{
			GameObject gen = Arena.Part<MeshRenderer>(g, "ShieldGenerator" + i);
			gen.GetComponent<MeshRenderer>().materials = new[] { PlayScene.Mat("Generator"), PlayScene.Mat("GeneratorDamage") };
			gen.AddComponent<SphereCollider>().isTrigger = true;
			WarshipShieldGenerator sg = gen.AddComponent<WarshipShieldGenerator>();
			sg.left = i == 0; sg.hitPrefab = PlayScene.Prefabs["Hit"]; sg.explodePrefab = PlayScene.Prefabs["Explosion"];
		}
		return g;
	}

	// Level 10's Warship10 wave brings the warship up from halfway to the planet; returns it once it has surfaced.
	static Gidrah Surface(bool shield)
	{
		Arena.Setup(10);
		Arena.Wave("Warship10", Warship(shield));
		Arena.Start();
		Arena.Approach(300f);
		Arena.Run(0.2f);
		Gidrah ship = Arena.Foe("GWarship30");
		Assert.True(ship.transform.position.y < -600f);
		Arena.Until(() => GameObject.Find("AlertText").GetComponent<TextMesh>().text == "INCOMING WARSHIP", 8f);
		Assert.InRange(ship.transform.position.y, -250f, -10f);
		Assert.Same(ship, PlayerCamera.Instance.GetWarship());
		Arena.Until(() => ship.transform.position.y == 0f, 12f);
		return ship;
	}

	[Fact]
	public void WarshipRisesUnderItsAlertThenOrbitsFiresSpawnsAndSweepsMissiles()
	{
		Gidrah ship = Surface(false);
		Assert.Equal(5.5f, GameObject.Find("AlertHealth").transform.localScale.x, 3);
		Assert.Null(GameObject.Find("AlertLamp"));
		Assert.Equal(41f, ship.transform.position.magnitude, 1);
		// on arrival it holds fire for its fire interval (2 s), then fires from its mount
		Arena.Run(1.5f);
		Assert.Equal(0, Arena.Clones("Bullets", "WarshipShot"));
		Arena.Until(() => Arena.Clones("Bullets", "WarshipShot") > 0, 1f);
		Arena.Until(() => Arena.Clones("Gidrahs", "GEscort") > 0, 2f);
		Arena.Until(() => Arena.Clones("Bullets", "WarshipMissile") == 10, 4f);
		Assert.Equal(41f, ship.transform.position.magnitude, 0);
		Assert.Empty(UnityHost.exceptions);
	}

	[Fact]
	public void ShieldGeneratorsShotDownStopTheShieldRising()
	{
		Gidrah ship = Surface(true);
		Renderer bubble = ship.transform.Find("Hull/ShieldBubble").GetComponent<Renderer>();
		Arena.Until(() => !bubble.enabled, 1f);
		Arena.Until(() => bubble.enabled, 4f);
		Assert.False(ship.DealDamage(10, 99));
		Assert.Equal(1f, ship.GetHealthFraction());
		GameObject shell = PlayScene.MakeBullet("Shell", "playerbullet", "bullet");
		shell.GetComponent<Bullet>().damage = 400;
		foreach (string n in new[] { "ShieldGenerator0", "ShieldGenerator1" })
		{
			Transform gen = GameObject.Find(n).transform;
			Assert.Null(gen.parent);
			Assert.Equal(3.33f, Vector3.Distance(gen.position, ship.transform.position), 1);
			((GameObject)UnityEngine.Object.Instantiate(shell)).transform.position = gen.position;
		}
		Arena.Run(0.2f);
		Assert.False(GameObject.Find("ShieldGenerator0").GetComponent<Collider>().enabled);
		Assert.False(GameObject.Find("ShieldGenerator1").GetComponent<Collider>().enabled);
		Arena.Until(() => !bubble.enabled, 4f);
		Arena.Run(4f);
		Assert.False(bubble.enabled);
		ship.DealDamage(10, 99);
		Assert.True(ship.GetHealthFraction() < 1f);
		Assert.Empty(UnityHost.exceptions);
	}

	// The enemy ace: BaronPattern (tag baronpattern, child Invulnerability) with aimed shots, darts, chaff, drones
	// (DefenceDronePattern) and its smart bomb (BaronSmart with a Shockwave); an EngineDrone child on the ship.
	static GameObject Baron()
	{
		GameObject pat = PlayScene.MakePattern<BaronPattern>("BaronPattern", "baronpattern", PlayScene.MakeBullet("BaronShot", "gidrahbullet", "bullet"));
		Arena.Part<MeshRenderer>(pat, "Invulnerability");
		BaronPattern bp = pat.GetComponent<BaronPattern>();
		bp.maxSpeed = 8f; bp.turnFactor = 180f; bp.fireInterval = 1f; bp.standoffRange = 10f; bp.standoffOffsetRadius = 20f;
		bp.bossWeaponPrefab = PlayScene.MakeBullet("BaronDart", "gidrahbullet", "bullet");
		bp.bossWeaponInterval = 0.5f;
		bp.bulletPrefab.GetComponent<Bullet>().bulletDuration = 0.1f;	// short shots: the pilot's shield stays down for the bomb
		GameObject chaff = PlayScene.MakeEffect("BaronChaff");
		chaff.tag = "gidrahchaff";
		chaff.transform.localScale = Vector3.one * 4f;
		chaff.AddComponent<Chaff>();
		bp.chaffPrefab = chaff;
		GameObject drone = PlayScene.MakePattern<DefenceDronePattern>("DronePattern", "defencedronepattern", Arena.Shot);
		drone.GetComponent<Pattern>().maxSpeed = 10f;
		bp.dronePrefab = PlayScene.MakeGidrah("GDrone", 5, drone);
		GameObject smart = UnityHost.CreatePrefab("BaronSmart");
		smart.AddComponent<MeshRenderer>();
		smart.AddComponent<SphereCollider>().radius = 0.5f;
		Arena.Part<MeshRenderer>(smart, "Shockwave");
		BaronSmart bs = smart.AddComponent<BaronSmart>();
		bs.damage = 10; bs.armorPenetration = 99;
		bp.smartPrefab = smart;
		GameObject g = PlayScene.MakeGidrah("GBaron", 100, pat);
		Arena.Part<AudioSource>(g, "EngineDrone");
		return g;
	}

	[Fact]
	public void AceChaffsMissilesEvadesBombsStandsOffWithDronesAndEscapes()
	{
		// level 18's Baron wave (range 550, 451 past the first) brings the ace; it escapes below half health past level 10
		Arena.Setup(18);
		Arena.Wave("Baron", Baron());
		Arena.Start();
		Arena.Approach(460f);
		Arena.Run(0.2f);
		Gidrah baron = Arena.Foe("Baron");
		BaronPattern bp = (BaronPattern)baron.GetPattern();
		Assert.Equal("DANGER - ENEMY ACE", GameObject.Find("AlertText").GetComponent<TextMesh>().text);
		Assert.Equal(BaronPattern.ENGAGE, bp.GetMode());
		Arena.Until(() => Arena.Clones("Bullets", "BaronShot") > 0, 3f);

		// a player missile within 5: chaff, which defuses it
		GameObject missile = (GameObject)UnityEngine.Object.Instantiate(PlayScene.Prefabs["Missile"]);
		missile.transform.position = baron.transform.position * 1.08f;
		Arena.Until(() => missile.GetComponent<Bullet>().IsDefused(), 1f);
		Assert.NotNull(GameObject.Find("BaronChaff(Clone)"));

		// hit: evades behind its shield, then engages again; the pilot closes in, it drops its smart bomb, the blast hurts
		baron.DealDamage(20, 99);
		Arena.Until(() => bp.GetMode() == BaronPattern.EVADE, 2f);
		float hp = baron.GetHealthFraction();
		Assert.False(baron.DealDamage(20, 99));
		Assert.Equal(hp, baron.GetHealthFraction());
		Arena.Until(() => bp.GetMode() == BaronPattern.ENGAGE, 8f);
		int php = Arena.player.GetHP();
		Func<GameObject> bomb = () => GameObject.Find("BaronSmart(Clone)");
		Arena.Until(() =>
		{
			Arena.Steer((bomb() ?? baron.gameObject).transform.position - Arena.player.transform.position);
			if (!bomb()) php = Arena.player.GetHP();	// a shot taken on the way in is not the bomb's
			return bomb() && Arena.player.GetHP() <= php - 10;
		}, 12f);
		Arena.Steer(Vector3.zero);
		Assert.Equal(php - 10, Arena.player.GetHP());

		// hit again: evades, then stands off, spins up 20 drones around it and fires darts
		baron.DealDamage(20, 99);
		Arena.Until(() => bp.GetMode() == BaronPattern.STANDOFF, 9f);
		Arena.Until(() => Arena.Clones("Gidrahs", "GDrone") == 20, 4f);
		Arena.Until(() => Arena.Clones("Bullets", "BaronDart") > 0, 2f);
		Assert.All(GameObject.Find("Gidrahs").GetComponentsInChildren<Gidrah>().Where(g => g.name.StartsWith("GDrone")), d => Assert.InRange(Arena.Distance(d, baron), 3f, 7f));

		// below its escape fraction (0.5 past level 10): it runs, the drones die one by one, and it leaves the field
		baron.DealDamage(60, 99);
		Arena.Until(() => bp.GetMode() == BaronPattern.ESCAPE, 2f);
		Arena.Until(() => Arena.Clones("Gidrahs", "GDrone") == 0, 4f);
		Arena.Until(() => !baron, 15f);
		Assert.Empty(UnityHost.exceptions);
	}
}

