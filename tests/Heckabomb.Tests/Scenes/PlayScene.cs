using System;
using System.Collections.Generic;
using UnityEngine;

// The play scene that "loadplay" leads to, built as the Unity scene would hold it, with the prefabs its scripts read.
// Use: PlayScene.Register(); PlayScene.SetCampaignPrefs(3); UnityHost.LoadScene("loadplay"); then UnityHost.Step(dt).
// It holds each object the play scene's scripts find (the "Survival" and "Duel" modes among them) and each prefab with its own
// scripts and inspector values, so any level of levels.xml runs on it as registered.
// Extend: add to PlayScene.Extras (run at the end of the build, before Awake) or re-register a prefab path after Register().
public static class PlayScene
{
	// the play scene's own name (it never appears in src/; the loaders lead to it)
	public const string Name = "play";

	// extra scene objects a test or helper wants in the play scene (built last, before Awake runs)
	public static readonly List<Action> Extras = new List<Action>();

	// prefabs made by Register(), by role, for tests to read or tune before loading the scene
	public static readonly Dictionary<string, GameObject> Prefabs = new Dictionary<string, GameObject>();

	// the wave prefabs levels.xml and groups.xml name, with what each spawns (gidrah prefab name x count)
	static readonly string[][] waves =
	{
		new[] { "WeakAsteroids5", "Asteroid", "5" },
		new[] { "WeakIronoids3", "Asteroid", "3" },
		new[] { "WeakDiamondoids3", "Asteroid", "3" },
		new[] { "Pursuit5", "GChaser", "5" },
		new[] { "PursuitElite5", "GChaserElite", "5" },
		new[] { "PursuitSuperElite5", "GChaserSuperElite", "5" },
		new[] { "UFOFighter3", "GUFOFighter", "3" },
		new[] { "UFO", "GUFO", "1" },
		new[] { "Warship10", "GWarship30", "1" },
		new[] { "Warship20", "GWarship40", "1" },
		new[] { "Warship30", "GWarship50", "1" },
		new[] { "Warship40", "GWarship50", "1" },
		new[] { "Warship50", "GWarship50", "1" },
		new[] { "Baron", "Baron", "1" },
		new[] { "SmartMine24", "SmartMine", "24" },
		new[] { "SmartMine6", "SmartMine", "6" },
	};

	// ---- registration and prefs ----

	// Registers "loadplay" (the loader: it loads the play scene in place of the current one), the play scene, and the prefabs.
	public static void Register()
	{
		// Register empties Extras, so a test must add to Extras after calling Register.
		Extras.Clear();
		Prefabs.Clear();
		SalvageTargetUI.mode = SalvageTargetUI.MODE_IDLE;	// a static the last game may have left mid-banner
		// The prefabs are made before the scenes are registered, because Build reads Prefabs by
		// name. Looking up a missing key throws KeyNotFoundException.
		MakePrefabs();
		UnityHost.RegisterScene(Name, Build);
		UnityHost.RegisterScene("loadplay", () => UnityHost.LoadScene(Name));
	}

	// The prefs the title's campaign launch sets (TitleCamera.NewGameLaunch: a new hiscore game, a fresh ship), then the level to play.
	public static void SetCampaignPrefs(int level)
	{
		// The game index comes from Hiscores for the given level.
		PlayerPrefs.SetInt("current_gameidx", Hiscores.GetNewGameIDX(level));
		PlayerPrefs.SetString("current_secondary", "none");
		PlayerPrefs.SetString("game_mode", "campaign");
		PlayerPrefs.SetInt("allow_stats", 1);
		PlayerPrefs.SetInt("casual", 0);
		PlayerPrefs.SetInt("hardcore", 0);
		PlayerPrefs.SetInt("continues", 0);
		foreach (string w in new[] { "miningbeam", "missile", "arcchain", "cannon", "serpentine", "satellites" })
		{
			PlayerPrefs.SetInt("unlock_" + w, 0);
			PlayerPrefs.SetInt("current_" + w + "_upgrade", 0);
		}
		foreach (string k in new[] { "speed", "rate", "power", "armor", "smarts", "multifire", "slurp", "salvage", "score", "kills", "asteroids" })
			PlayerPrefs.SetInt("current_" + k, 0);
		// Shields start at 3, while every other current_ stat starts at 0.
		PlayerPrefs.SetInt("current_shields", 3);
		foreach (string b in new[] { "buff_smartpower", "buff_shieldrecharge", "buff_turborecharge", "buff_chaff", "buff_tailgun" })
			PlayerPrefs.SetInt(b, 0);
		PlayerPrefs.SetInt("current_level", level);
		PlayerPrefs.SetInt("current_planetindex", 0);
		PlayerPrefs.SetInt("gameover", 0);
		PlayerPrefs.SetString("pilotname", "TESTER");
		PlayerPrefs.SetInt("pilotname_done", 1);
		PlayerPrefs.Save();
	}

	// ---- the scene ----

	// Builds every object of the play scene; called by the scene load, so Awake runs after the values are set.
	public static void Build()
	{
		// Objects are made in this order, but their Awake runs only after Build returns. Any
		// script can therefore find objects made later in the list.
		new GameObject("Phases").AddComponent<Phases>();
		new GameObject("GraphicsSettings").AddComponent<GraphicsSettings>();
		BuildCamera();
		BuildPlayer();
		foreach (string n in new[] { "Bullets", "Gidrahs", "Waves", "Patterns", "Asteroids", "Explosions", "Penetrators", "Fragments" }) new GameObject(n);
		new GameObject("DestructionModerator").AddComponent<DestructionModerator>();
		BuildBackdrop();
		BuildHud();
		BuildPanes();
		BuildWidgets();
		BuildModes();
		// Extras run last so they can find and change anything built above, such as
		// SurvivalMode.waves.
		foreach (Action a in Extras) a();
	}

	// "Main Camera": Camera, PlayerCamera, PauseMode, PublicPrefabs, AudioSource and the image effects; "Front Camera" for the HUD overlay.
	static void BuildCamera()
	{
		GameObject cam = new GameObject("Main Camera");
		// The MainCamera tag is what lets Camera.main find this object.
		cam.tag = "MainCamera";
		cam.AddComponent<Camera>();
		cam.AddComponent<AudioSource>();
		PlayerCamera pc = cam.AddComponent<PlayerCamera>();
		pc.ditTexture = new Texture[] { Tex("Dit0"), Tex("Dit1"), Tex("Dit2"), Tex("Dit3") };
		pc.tinyCashPickup = Prefabs["TinyCash"].transform;
		pc.commonCashPickup = Prefabs["Cash"].transform;
		pc.uncommonCashPickup = Prefabs["BigCash"].transform;
		pc.rareCashPickup = Prefabs["HugeCash"].transform;
		pc.uncommonPickup = Prefabs["Health"].transform;
		pc.rarePickup = Prefabs["Rampage"].transform;
		pc.fillerGidrahPrefab = Prefabs["GFiller"];
		pc.planetoidPrefab = Prefabs["Planetoid"].transform;
		cam.AddComponent<PauseMode>();
		PublicPrefabs pp = cam.AddComponent<PublicPrefabs>();
		pp.missile = Prefabs["Missile"];
		pp.miningBeam = Prefabs["MiningBeamShot"];
		pp.miningBeamRenderer = Prefabs["MiningBeam"];
		pp.arcChain = Prefabs["ArcChainShot"];
		pp.arcChainRenderer = Prefabs["ArcChain"];
		pp.cannon = Prefabs["Cannon"];
		pp.serpentine = Prefabs["Serpentine"];
		pp.chaff = Prefabs["Chaff"];
		pp.tailgun = Prefabs["Tailgun"];
		pp.spawnInEffect = Prefabs["SpawnIn"];
		pp.fracturedChunkParticles = Prefabs["ChunkSparks"].transform;
		pp.fracturedChunkLateParticles = Prefabs["ChunkEmbers"].transform;
		cam.AddComponent<SunShafts>();
		cam.AddComponent<Bloom>();
		cam.AddComponent<ContrastEnhance>();
		cam.AddComponent<AntialiasingAsPostEffect>();
		// 15 units above the origin, rotated 90 degrees about x so it looks straight down on the
		// play plane.
		cam.transform.position = new Vector3(0, 15, 0);
		cam.transform.rotation = Quaternion.Euler(90, 0, 0);

		GameObject front = new GameObject("Front Camera");
		front.layer = LayerMask.NameToLayer("front");
		front.AddComponent<Camera>();
		GameObject cross = Child(front, "Crosshair");
		cross.AddComponent<MeshRenderer>();
		cross.AddComponent<Crosshair>();
		GameObject note = new GameObject("Notification");
		Text(note, "NotificationTitle");
		Text(note, "NotificationText");
		note.AddComponent<Notification>();
	}

	// "Player": tag Player, layer player, Rigidbody without gravity, a collider, Player with its inspector values and named children.
	static void BuildPlayer()
	{
		GameObject p = new GameObject("Player");
		p.tag = "Player";
		p.layer = LayerMask.NameToLayer("player");
		Rigidbody body = p.AddComponent<Rigidbody>();
		body.useGravity = false;
		// A solid collider, not a trigger. Enemy bullets are solid spheres as well, and reach the
		// player through collision.
		p.AddComponent<SphereCollider>().radius = 0.75f;
		p.AddComponent<AudioSource>();
		Child(p, "BlasterSound").AddComponent<AudioSource>();
		Child(p, "Invulnerability").AddComponent<MeshRenderer>();
		Child(p, "Box001").AddComponent<MeshRenderer>();
		foreach (string n in new[] { "PrimaryFire", "Jets_Left", "Jets_Main", "Jets_Right" }) Child(p, n).AddComponent<ParticleSystem>();
		Player pl = p.AddComponent<Player>();
		pl.bulletPrefab = Prefabs["PlayerBullet"];
		pl.rampagePrefab = Prefabs["RampageBullet"];
		pl.collisionEffectPrefab = Prefabs["CollisionEffect"];
		pl.collectEffect = Prefabs["Collect"];
		pl.playerDeathExplosion = Prefabs["PlayerDeath"];
		pl.bombPrefab = Prefabs["HeckaBomb"];
		pl.smartBombPrefab = Prefabs["SmartBomb"];
		// These arrays hold null clips. Only their lengths are set.
		pl.hitSounds = new AudioClip[] { null, null };
		pl.turboSounds = new AudioClip[] { null, null, null };
		pl.bulletMaterial = Mat("Bullet");
		pl.bulletTextures = new Texture[] { Tex("Bullet0"), Tex("Bullet1"), Tex("Bullet2"), Tex("Bullet3") };
		// The player starts 1 unit behind the origin, under the camera.
		p.transform.position = new Vector3(0, 0, -1);
	}

	// The world behind the play: planet and halo, skybox camera and nebula, lights, the shock-wave rig, particle effects, fog,
	// black hole, galaxy, suns, the dead world, the altitude markers and playfield edge, and the asteroid pool.
	static void BuildBackdrop()
	{
		GameObject planet = new GameObject("Planet");
		MeshRenderer pr = planet.AddComponent<MeshRenderer>();
		// The planet's renderer carries two materials.
		pr.materials = new Material[] { new Material((Shader)null), new Material((Shader)null) };
		Planet pl = planet.AddComponent<Planet>();
		pl.closingSpeed = 11f;
		pl.planetExplosionPrefab = Prefabs["PlanetExplosion"];
		pl.fracturingPrefab = Prefabs["PlanetFracture"].transform;
		planet.transform.localScale = Vector3.one * 25f;
		GameObject halo = new GameObject("Halo");
		halo.AddComponent<MeshRenderer>();
		halo.AddComponent<PlanetaryHalo>();
		Text(new GameObject("LeftBlurb"), null);
		GameObject sky = new GameObject("Skybox Camera");
		sky.AddComponent<Camera>();
		sky.AddComponent<Skybox>();
		Part<Nebula>(sky, "Nebula").GetComponent<Nebula>().turn = 5f;
		new GameObject("Directional light").AddComponent<Light>();
		// "BlastLight" under its pivot, with the BlastWave and the wave's sound; the ShockScroll and FarShade it fades in
		GameObject blast = Child(new GameObject("BlastPivot"), "BlastLight");
		// The blast light starts dark.
		blast.AddComponent<Light>().intensity = 0f;
		blast.AddComponent<ParticleSystem>();
		Child(blast, "BlastWave");
		Part<AudioSource>(blast, "WaveSound");
		blast.AddComponent<BlastLight>().penetratorPrefab = Prefabs["Penetrator"].transform;
		// The ShockScroll renderer starts disabled and is faded in by the blast.
		new GameObject("ShockScroll").AddComponent<MeshRenderer>().enabled = false;
		new GameObject("FarShade").AddComponent<MeshRenderer>();
		foreach (string n in new[] { "Dustfield", "Starfield", "Warp", "WarpFizz", "WarpPulse", "InterruptedHyperspace" }) new GameObject(n).AddComponent<ParticleSystem>();
		GameObject hyper = new GameObject("Hyperspace");
		hyper.AddComponent<ParticleSystem>();
		hyper.AddComponent<AudioSource>();
		// "Fog": rotating sheets and the lightning that flashes them (PlayerCamera tags it "effect" where a level has fog)
		GameObject fog = new GameObject("Fog");
		fog.AddComponent<MeshRenderer>();
		fog.AddComponent<AudioSource>();
		// Eight sheets, each with its own FogElement.
		for (int i = 0; i < 8; i++) Part<MeshRenderer>(fog, "FogSheet").AddComponent<FogElement>();
		// The array always holds one entry. If the clip is not found, Resources.Load returns null
		// and so does the cast.
		fog.AddComponent<FogLightning>().sounds = new[] { Resources.Load("Sounds/Thunder") as AudioClip };
		GameObject hole = new GameObject("Blackhole");
		hole.AddComponent<MeshRenderer>();
		Part<MeshRenderer>(hole, "q1");
		Part<MeshRenderer>(hole, "q2");
		hole.AddComponent<Blackhole>();
		new GameObject("Galaxy").AddComponent<MeshRenderer>();
		foreach (string n in new[] { "Sun_Yellow", "Sun_Blue", "Sun_Red", "Sun_White" })
		{
			GameObject sun = new GameObject(n);
			sun.AddComponent<MeshRenderer>();
			sun.AddComponent<ParticleSystem>();
			sun.AddComponent<Sun>();
		}
		Part<DeadWorld>(new GameObject("DeadWorldPivot"), "DeadWorld").AddComponent<MeshRenderer>();
		TrajectoryEdges edges = new GameObject("TrajectoryEdges").AddComponent<TrajectoryEdges>();
		edges.edgePrefab = Prefabs["TrajectoryMarker"].transform;
		edges.step = 100f;
		GameObject fence = new GameObject("PlayfieldEdgePivot");
		Part<MeshRenderer>(fence, "Buffer").AddComponent<AudioSource>();
		fence.AddComponent<TrajectoryLine>();
		GameObject pool = new GameObject("AsteroidPool");
		pool.AddComponent<AsteroidPool>().tintMaterial = new Material((Shader)null);
	}

	// The HUD ("hud"-tagged, layer hud): shield dits, counters and captions, smart bombs, alerts, tints, turbo caption and hit warning.
	static void BuildHud()
	{
		GameObject hud = new GameObject("HUD");
		GameObject shields = Child(hud, "ShieldContainer");
		// Nine shield dits in a row, at x = 0.1 up to 0.9.
		for (int i = 1; i <= 9; i++) Hud(shields, "Dit" + i, false).transform.localPosition = new Vector3(0.1f * i, 0, 0);
		Hud(hud, "CounterMeter", true);
		// ModeTests expects survival to leave no CashMeter to be found, and the duel no
		// ScoreMeter.
		Hud(hud, "CashMeter", true);
		CounterCaption cc = Hud(hud, "CounterCaption", false).AddComponent<CounterCaption>();
		cc.asteroidLevelCaption = Tex("AsteroidCaption");
		cc.planetLevelCaption = Tex("PlanetCaption");
		cc.saucerLevelCaption = Tex("SaucerCaption");
		Hud(hud, "CashCaption", false);
		Hud(hud, "ShieldsCaption", false);
		ScoreCaption sc = Hud(hud, "ScoreCaption", false).AddComponent<ScoreCaption>();
		sc.scoreCaption = Mat("ScoreCaption");
		sc.casualCaption = Mat("CasualCaption");
		sc.hardcoreCaption = Mat("HardcoreCaption");
		Hud(hud, "ScoreMeter", true).AddComponent<ScoreMeter>();
		Hud(hud, "SmartCaption", false);
		for (int i = 1; i <= 3; i++) Hud(hud, "Smart" + i, false);
		Hud(hud, "AlertText", true);
		Hud(hud, "AlertHealth", false);
		Hud(hud, "HUD_TopTint", false);
		Hud(hud, "HUD_BottomTint", false);
		Hud(hud, "TurboCaption", false);
		Hud(hud, "HitWarning", false);
		new GameObject("HazeBright").AddComponent<MeshRenderer>();
		new GameObject("HazeDark").AddComponent<MeshRenderer>();
		new GameObject("Shade").AddComponent<MeshRenderer>();
	}

	// The HUD widgets and weapon objects: bonus and salvage-target banners, turbo meter and trail, radar, ring, rampage sound,
	// the satellites' OrbiterHub (Player destroys it unless "satellites" is the secondary) and SerpentineAudio (its Start destroys
	// it unless "serpentine" is).
	static void BuildWidgets()
	{
		GameObject bonus = new GameObject("BonusUI");
		bonus.AddComponent<AudioSource>();
		GameObject scaler = Child(bonus, "SMUIScaler");
		Text(scaler, "SMLarge");
		Text(scaler, "SMSmall");
		Child(bonus, "SMUIShade").AddComponent<MeshRenderer>();
		Child(bonus, "SMParticles").AddComponent<ParticleSystem>();
		bonus.AddComponent<BonusUI>();
		GameObject salvage = new GameObject("SalvageTarget");
		Text(salvage, "SalvageTargetText");
		salvage.AddComponent<SalvageTargetUI>();
		new GameObject("TurboMeter").AddComponent<LineRenderer>().gameObject.AddComponent<TurboMeter>();
		new GameObject("TurboTrail").AddComponent<MeshRenderer>().gameObject.AddComponent<TurboTrail>();
		GameObject radar = new GameObject("PlayerRadar");
		Child(radar, "RadarPointer").AddComponent<MeshRenderer>();
		radar.AddComponent<PlayerRadar>();
		new GameObject("Ring").AddComponent<Ring>();
		new GameObject("RampageAudio").AddComponent<AudioSource>().gameObject.AddComponent<RampageAudio>();
		new GameObject("SerpentineAudio").AddComponent<AudioSource>().gameObject.AddComponent<SerpentineAudio>();
		GameObject hub = new GameObject("OrbiterHub");
		for (int i = 0; i < 2; i++)
		{
			GameObject arm = Child(hub, "Orbiter" + i);
			GameObject sat = Child(arm, "Satellite");
			sat.tag = "satellite";
			// Each satellite's collider starts disabled.
			sat.AddComponent<SphereCollider>().enabled = false;
			sat.AddComponent<TrailRenderer>();
			Orbiter o = arm.AddComponent<Orbiter>();
			// Orbiter0 starts at 0 degrees and Orbiter1 at 180, so the two satellites sit opposite
			// each other.
			o.startAngle = new[] { 180f * i, 180f * i };
			o.minimumUpgrade = 0;
			o.speed = 0.5f;
			o.bulletPrefab = Prefabs["SatelliteShot"];
		}
		hub.transform.localScale = Vector3.one * 3f;
		hub.AddComponent<OrbiterHub>().hitPrefab = Prefabs["Hit"];
	}

	// The modes' objects: "Survival" (the waves it draws from, easiest first) and "Duel" (the ace, its beaten hull, the victory shots).
	// Each disables itself outside its own mode.
	static void BuildModes()
	{
		// The order matters: the first survival stage must not yet draw the PursuitSuperElite5
		// wave.
		new GameObject("Survival").AddComponent<SurvivalMode>().waves = new[] { "Pursuit5", "PursuitElite5", "PursuitSuperElite5" };
		DuelMode duel = new GameObject("Duel").AddComponent<DuelMode>();
		duel.acePrefab = Prefabs["Baron"];
		duel.dollPrefab = Prefabs["BaronDoll"];
		duel.stagedBulletPrefab = Prefabs["StagedBullet"];
		duel.hitPrefab = Prefabs["Hit"].transform;
	}

	// The panes: pause (with its resume/quit icons), continue (prompts and continue/game-over icons), the Flyer card, FinalScores.
	static void BuildPanes()
	{
		GameObject pause = new GameObject("Pause");
		Text(pause, "Pause_caption").text = "PAUSED";
		Child(pause, "Pause_Shade").AddComponent<MeshRenderer>();
		Icon(pause, "Resume", "Pause_continue", "unpause");
		Icon(pause, "Quit", "Pause_exit", "quit");

		GameObject cont = new GameObject("Continue");
		Text(cont, "Prompt1");
		Text(cont, "Prompt2");
		Icon(cont, "Retry", "RetryCaption", "continue");
		Icon(cont, "GiveUp", "GiveUpCaption", "gameover");

		GameObject flyer = new GameObject("Flyer");
		Text(flyer, "FlyerTitle");
		Text(flyer, "FlyerObjective");
		Text(flyer, "FlyerDetail");
		flyer.AddComponent<Flyer>();

		GameObject scores = new GameObject("FinalScores");
		foreach (string n in new[] { "FinalTitle", "FinalCaptions", "FinalValues", "FinalAwards", "FinalPrompt" }) Text(scores, n);
		scores.AddComponent<FinalScores>();
	}

	// ---- prefabs ----

	// Makes the prefabs the scene and the levels use, and registers the wave prefabs under "Waves/<name>".
	static void MakePrefabs()
	{
		// The effects come first because MakeBullet and MakeGidrah read Prefabs["Hit"] and
		// Prefabs["Explosion"].
		foreach (string n in new[] { "SpawnIn", "CollisionEffect", "PlayerDeath", "HeckaBomb", "SmartBomb", "PlanetExplosion", "Explosion", "Hit", "Collect", "ChunkSparks", "ChunkEmbers" })
			Prefabs[n] = MakeEffect(n);
		Prefabs["HeckaBomb"].AddComponent<HeckaBomb>();
		BlastRadius smart = Prefabs["SmartBomb"].AddComponent<BlastRadius>();
		// The smart bomb hits everything within 12 units for 50, ignoring up to 5 armour.
		smart.radius = 12f; smart.damage = 50; smart.armorPenetration = 5;
		GameObject enemyShot = MakeBullet("GidrahBullet", "gidrahbullet", "bullet");	// solid: Player takes shots in OnCollisionEnter only
		Prefabs["GidrahBullet"] = enemyShot;
		GameObject shot = MakeBullet("PlayerBullet", "playerbullet", "bullet");
		Bullet b = shot.GetComponent<Bullet>();
		// The player's primary does 2 damage (3 upgraded) and fires every 0.2 s, against the 1 s
		// default.
		b.baseFireTime = 0.2f; b.damage = 2; b.upgradedDamage = 3; b.playerPrimary = true;
		Prefabs["PlayerBullet"] = shot;
		Prefabs["RampageBullet"] = MakeBullet("RampageBullet", "playerbullet", "bullet");
		Bullet sat = (Prefabs["SatelliteShot"] = MakeBullet("SatelliteShot", "playerbullet", "bullet")).GetComponent<Bullet>();
		sat.reversed = true; sat.playerSecondary = true; sat.baseFireTime = 0.1f;
		MakeSecondaries();
		// All four cash sizes share the tag coin.
		Prefabs["TinyCash"] = MakePickup("TinyCash", "coin");
		Prefabs["Cash"] = MakePickup("Cash", "coin");
		Prefabs["BigCash"] = MakePickup("BigCash", "coin");
		Prefabs["HugeCash"] = MakePickup("HugeCash", "coin");
		Prefabs["Health"] = MakePickup("Health", "health");
		Prefabs["Rampage"] = MakePickup("Rampage", "rampage");
		// Each buff pickup is tagged with its own name.
		foreach (string t in new[] { "buff_smarts", "buff_shields", "buff_turbo", "buff_chaff", "buff_tailgun" }) Prefabs[t] = MakePickup(t, t);

		GameObject planetoid = UnityHost.CreatePrefab("Planetoid");
		planetoid.tag = "planetoid";
		planetoid.layer = LayerMask.NameToLayer("obstacle");
		planetoid.AddComponent<Rigidbody>().useGravity = false;
		planetoid.AddComponent<SphereCollider>();
		Child(planetoid, "Model").AddComponent<MeshRenderer>().gameObject.AddComponent<MeshFilter>();
		Planetoid pd = planetoid.AddComponent<Planetoid>();
		pd.speed = 3f;
		pd.splashPrefab = Prefabs["Hit"].transform;
		pd.explodePrefab = Prefabs["Explosion"].transform;
		pd.salvagePrefab = Prefabs["Cash"].transform;
		Prefabs["Planetoid"] = planetoid;
		MakeWorldPrefabs();

		// The saucer comes before the chasers, because the escorts reuse the GUFOFighter's pattern
		// prefab as their wingman pattern.
		MakeSaucer(enemyShot);
		// the waves' chasers, and the warship's escorts, which leave its launch tubes and fly on from there as the saucer's wingmen do
		GameObject wingman = Prefabs["GUFOFighter"].GetComponent<Gidrah>().patternPrefab;
		string[] chasers = { "GChaser", "GChaserElite", "GChaserSuperElite" };
		for (int i = 0; i < chasers.Length; i++)
		{
			// Chasers get 10, 20 and 30 HP in order. Each escort has its chaser's HP.
			Prefabs[chasers[i]] = MakeGidrah(chasers[i], 10 * (i + 1), MakePattern<ChaserPattern>("ChaserPattern", "chaserpattern", enemyShot));
			(Prefabs[chasers[i] + "Escort"] = MakeGidrah(chasers[i] + "Escort", 10 * (i + 1), wingman)).GetComponent<Gidrah>().warshipLaunch = true;
		}
		Prefabs["GFiller"] = MakeGidrah("GFiller", 10, MakePattern<ZigPattern>("ZigPattern", "meleepattern", enemyShot));
		Prefabs["WarshipShot"] = MakeBullet("WarshipShot", "gidrahbullet", "bullet");
		Prefabs["WarshipMissile"] = MakeBullet("WarshipMissile", "gidrahmissile", "bullet");
		// These must follow the escorts, which MakeWarship reads. GWarship30 gets 300 HP,
		// GWarship40 gets 400, and GWarship50 gets 500 and the shield.
		for (int i = 3; i <= 5; i++) MakeWarship("GWarship" + i + "0", i * 100, i == 5);
		// MakeBaron registers "BaronShot" itself.
		MakeBaron(enemyShot);
		GameObject mine = MakeGidrah("SmartMine", 5, MakePattern<Pattern>("MinePattern", null, enemyShot));
		mine.tag = "smartmine";
		Prefabs["SmartMine"] = mine;
		// Every gidrah name in the wave table must be made by this point, or the lookup below
		// throws.
		Prefabs["Asteroid"] = MakeAsteroid("Asteroid", 1);

		foreach (string[] w in waves)
		{
			// The count is parsed from the table. For example, "SmartMine24" holds 24 references
			// to the same SmartMine prefab.
			GameObject[] spawners = new GameObject[int.Parse(w[2])];
			for (int i = 0; i < spawners.Length; i++) spawners[i] = Prefabs[w[1]];
			GameObject wave = MakeWave(w[0], spawners);
			Prefabs["Waves/" + w[0]] = wave;
			UnityHost.RegisterPrefab("Waves/" + w[0], wave);
		}
	}

	// A projectile: Bullet on the given layer and tag, a solid sphere (it hits the player's body and gidrahs' triggers), a kinematic Rigidbody, sound, renderer.
	public static GameObject MakeBullet(string name, string layer, string tag)
	{
		GameObject g = UnityHost.CreatePrefab(name);
		g.tag = tag;
		g.layer = LayerMask.NameToLayer(layer);
		g.AddComponent<MeshRenderer>();
		g.AddComponent<AudioSource>();
		g.AddComponent<SphereCollider>().radius = 0.25f;
		Rigidbody r = g.AddComponent<Rigidbody>();
		r.useGravity = false;
		// Kinematic, so physics does not move the bullet; the Bullet script does.
		r.isKinematic = true;
		Bullet b = g.AddComponent<Bullet>();
		// The default shot moves at 20 for 2 s, a range of 40 units.
		b.bulletSpeed = 20f; b.bulletDuration = 2f; b.baseFireTime = 1f; b.damage = 1; b.upgradedDamage = 2;
		b.hitPrefab = b.hitPrefabUpgraded = Prefabs["Hit"];
		return g;
	}

	// The player's secondaries (PublicPrefabs) with their values: homing missile, cannon shell with its blast, serpentine with
	// its guide, mining-beam and arc-chain shots with their beam renderers, the chaff cloud and the reversed tail gun.
	static void MakeSecondaries()
	{
		foreach (string n in new[] { "Missile", "MiningBeamShot", "ArcChainShot", "Cannon", "Serpentine", "Chaff", "Tailgun" })
			Prefabs[n] = MakeBullet(n, "playerbullet", n == "Missile" ? "missile" : "bullet");
		foreach (string n in new[] { "Missile", "Cannon", "Serpentine", "MiningBeamShot", "ArcChainShot" })
		{
			Bullet b = Prefabs[n].GetComponent<Bullet>();
			// The secondaries share these values: 10 damage (15 upgraded), speed 14 for 3 s, and
			// one shot per 0.8 s.
			b.playerSecondary = true; b.damage = 10; b.upgradedDamage = 15; b.bulletSpeed = 14f; b.bulletDuration = 3f; b.baseFireTime = 0.8f;
		}
		Bullet m = Prefabs["Missile"].GetComponent<Bullet>();
		// The homing mask has only layer 9 set (512).
		m.smartWeapon = true; m.maxTurnRate = 0.5f; m.varyTurnRate = 0f; m.homingLayer = 1 << 9;
		GameObject blast = MakeEffect("CannonBlast");
		BlastRadius br = blast.AddComponent<BlastRadius>();
		br.radius = 4f; br.damage = 10; br.armorPenetration = 1;
		Bullet shell = Prefabs["Cannon"].GetComponent<Bullet>();
		// The shell's hit effect is the CannonBlast: radius 4, damage 10, penetration 1.
		shell.hitPrefab = shell.hitPrefabUpgraded = blast;
		Bullet s = Prefabs["Serpentine"].GetComponent<Bullet>();
		s.serpentineAmplitude = 2f; s.serpentineFrequency = 10f;
		Part<SerpentineGuide>(s.gameObject, "Guide");
		Prefabs["MiningBeamShot"].GetComponent<Bullet>().beamWeapon = true;
		Bullet arc = Prefabs["ArcChainShot"].GetComponent<Bullet>();
		arc.activateOnStrike = true; arc.triggerOnRadius = 15f; arc.damage = 3; arc.upgradedDamage = 5;
		Bullet c = Prefabs["Chaff"].GetComponent<Bullet>();
		c.triggerOnLayer = LayerMask.NameToLayer("gidrahmissile"); c.triggerOnRadius = 10f; c.targetTag = "bullet";
		// Chaff drifts at 4 for 3 s, about 12 units, and does no hit when it times out.
		c.bulletSpeed = 4f; c.bulletDuration = 3f; c.baseFireTime = 3f; c.hitOnTimeout = false;
		c.gameObject.AddComponent<ParticleSystem>();
		c.gameObject.AddComponent<Chaff>();
		c.transform.localScale = Vector3.one * 8f;
		Prefabs["Tailgun"].GetComponent<Bullet>().reversed = true;
		Prefabs["MiningBeam"] = MakeBeam<MiningBeam>("MiningBeam");
		Prefabs["ArcChain"] = MakeBeam<ChainLightning>("ArcChain");
		Prefabs["ArcChain"].GetComponent<ChainLightning>().sounds = new AudioClip[0];
		Prefabs["ArcChain"].GetComponent<LineRenderer>().SetVertexCount(5);	// from the weapon to the target's jittered end, three swaying points between
	}

	// The backdrop's prefabs: the planet's debris (a penetrator light enough for the blast's push, whose smart prefab is a MeteorSmart blast), the altitude
	// marker, the planet's fracture (chunks whose first material is the outer surface, the second the inner), and the duel's
	// beaten hull (a free body) and victory shot (on the player's bullet layer, which the player's own body ignores).
	static void MakeWorldPrefabs()
	{
		GameObject smart = UnityHost.CreatePrefab("MeteorSmart");
		smart.AddComponent<MeshRenderer>();
		smart.AddComponent<SphereCollider>().radius = 0.5f;
		Part<MeshRenderer>(smart, "Shockwave");
		MeteorSmart ms = smart.AddComponent<MeteorSmart>();
		// Penetration 99 exceeds any armour set here, since gidrahs have 0.
		ms.maxScale = 12f; ms.damage = 4; ms.armorPenetration = 99;
		GameObject p = Prefabs["Penetrator"] = UnityHost.CreatePrefab("Penetrator");
		p.tag = "penetrator";
		p.AddComponent<MeshRenderer>();
		p.AddComponent<SphereCollider>().radius = 0.5f;
		p.AddComponent<Rigidbody>().useGravity = false;
		p.GetComponent<Rigidbody>().mass = 60f;
		p.AddComponent<Penetrator>().smartPrefab = smart.transform;

		GameObject marker = Prefabs["TrajectoryMarker"] = UnityHost.CreatePrefab("TrajectoryMarker");
		marker.AddComponent<MeshRenderer>();
		marker.AddComponent<Trajectory>();
		marker.AddComponent<TrajectoryLine>().lineThickness = 2f;

		GameObject frak = Prefabs["PlanetFracture"] = UnityHost.CreatePrefab("PlanetFracture");
		for (int i = 0; i < 4; i++)
		{
			GameObject chunk = Part<MeshRenderer>(frak, "Chunk" + i);
			chunk.GetComponent<MeshRenderer>().materials = new[] { Mat("Outer"), Mat("Inner") };
			// The four chunks sit at the corners (-1,-1), (1,-1), (-1,1) and (1,1).
			chunk.transform.localPosition = new Vector3(i % 2 == 0 ? -1 : 1, i < 2 ? -1 : 1, 0);
		}
		frak.AddComponent<FrakAndGo>();

		GameObject doll = Prefabs["BaronDoll"] = UnityHost.CreatePrefab("BaronDoll");
		doll.AddComponent<MeshRenderer>();
		doll.AddComponent<SphereCollider>().radius = 2f;
		// A free body without gravity, so the victory shots can knock it and give it velocity.
		doll.AddComponent<Rigidbody>().useGravity = false;
		GameObject staged = Prefabs["StagedBullet"] = UnityHost.CreatePrefab("StagedBullet");
		// On the player's bullet layer, which the player's own body ignores.
		staged.layer = LayerMask.NameToLayer("playerbullet");
		staged.AddComponent<MeshRenderer>();
		staged.AddComponent<SphereCollider>().radius = 0.25f;
		staged.AddComponent<Rigidbody>().useGravity = false;
		staged.AddComponent<StagedBullet>();
	}

	// The saucer (GUFO): UFOPattern (tag ufopattern) launching GUFOFighter wingmen (UFOFighterPattern); the drain-beam
	// LineRenderer, shockwave, beam and icon particles, UFO's core and lamps.
	static void MakeSaucer(GameObject shot)
	{
		GameObject fighter = Prefabs["GUFOFighter"] = MakeGidrah("GUFOFighter", 10, MakePattern<UFOFighterPattern>("UFOFighterPattern", null, shot));
		GameObject pat = MakePattern<UFOPattern>("UFOPattern", "ufopattern", shot);
		UFOPattern up = pat.GetComponent<UFOPattern>();
		up.maxSpeed = 20f; up.turnFactor = 180f; up.fireInterval = 1f; up.standoffRange = 4f;
		up.spawnPrefab = fighter;
		GameObject g = Prefabs["GUFO"] = MakeGidrah("GUFO", 200, pat);
		// Removed at once rather than at the end of a frame, so the prefab keeps no renderer of
		// its own. Its look comes from the named parts below.
		UnityEngine.Object.DestroyImmediate(g.GetComponent<MeshRenderer>());
		// The drain beam's LineRenderer starts disabled.
		g.AddComponent<LineRenderer>().enabled = false;
		Part<MeshRenderer>(g, "Shockwave");
		Part<ParticleSystem>(g, "BeamParticles");
		Part<ParticleSystem>(g, "IconParticles");
		foreach (string n in new[] { "Core", "LampA1", "LampA2", "LampB1", "LampB2", "TopLamp" }) Part<MeshRenderer>(g, n);
		g.AddComponent<UFO>();
	}

	// A warship (scale 1): WarshipPattern spawning escorts and sweeping missiles, BossShip, mounts, ShieldBubble, launch tubes,
	// the alert lamp (a grandchild) and, on the shielded one, its two shield generators.
	static void MakeWarship(string name, int hp, bool shield)
	{
		GameObject pat = MakePattern<WarshipPattern>("WarshipPattern", null, Prefabs["WarshipShot"]);
		WarshipPattern wp = pat.GetComponent<WarshipPattern>();
		wp.isWarship = true; wp.maxSpeed = 6f; wp.turnFactor = 30f; wp.fireInterval = 2f;
		wp.spawninterval = 3f;
		wp.commonSpawnPrefab = Prefabs["GChaserEscort"]; wp.uncommonSpawnPrefab = Prefabs["GChaserEliteEscort"]; wp.rareSpawnPrefab = Prefabs["GChaserSuperEliteEscort"];
		wp.missilePrefab = Prefabs["WarshipMissile"];
		// The shield cycles 3 s up and 3 s down, but only when shield is true.
		wp.hasShield = shield; wp.shieldUpDuration = 3f; wp.shieldDownDuration = 3f;
		GameObject g = Prefabs[name] = MakeGidrah(name, hp, pat);
		g.AddComponent<BossShip>();
		Child(g, "MountPoint1").transform.localPosition = new Vector3(-3, 0, 2);
		Child(g, "MountPoint2").transform.localPosition = new Vector3(3, 0, 2);
		GameObject bubble = Part<MeshRenderer>(Child(g, "Hull"), "ShieldBubble");
		bubble.AddComponent<SphereCollider>().radius = 2f;
		bubble.AddComponent<ShieldBubble>();
		GameObject hull = Child(Child(g, "WarshipPrefab"), "Warship");
		Child(hull, "!mount_shoot_5");
		Child(hull, "!mount_shoot_6");
		Part<MeshRenderer>(Child(g, "Bridge"), "AlertLamp").AddComponent<WarshipAlert>().beep = Resources.Load("Sounds/WarshipBeep") as AudioClip;
		// When shield is false, the loop condition fails at once and no generators are made.
		for (int i = 0; shield && i < 2; i++)
		{
			GameObject gen = Part<MeshRenderer>(g, "ShieldGenerator" + i);
			gen.GetComponent<MeshRenderer>().materials = new[] { Mat("Generator"), Mat("GeneratorDamage") };
			// The generators have trigger colliders, like the gidrah bodies.
			gen.AddComponent<SphereCollider>().isTrigger = true;
			WarshipShieldGenerator sg = gen.AddComponent<WarshipShieldGenerator>();
			sg.left = i == 0; sg.hitPrefab = Prefabs["Hit"]; sg.explodePrefab = Prefabs["Explosion"];
		}
	}

	// The enemy ace (campaign wave and duel): BaronPattern (tag baronpattern, child Invulnerability) with aimed shots, darts,
	// chaff, drones (DefenceDronePattern) and its smart bomb (BaronSmart with a Shockwave); an EngineDrone child on the ship.
	static void MakeBaron(GameObject shot)
	{
		// The assignment inside the call also registers the shot as "BaronShot".
		GameObject pat = MakePattern<BaronPattern>("BaronPattern", "baronpattern", Prefabs["BaronShot"] = MakeBullet("BaronShot", "gidrahbullet", "bullet"));
		Part<MeshRenderer>(pat, "Invulnerability");
		BaronPattern bp = pat.GetComponent<BaronPattern>();
		bp.maxSpeed = 8f; bp.turnFactor = 180f; bp.fireInterval = 1f; bp.standoffRange = 10f; bp.standoffOffsetRadius = 20f;
		bp.bossWeaponPrefab = MakeBullet("BaronDart", "gidrahbullet", "bullet");
		bp.bossWeaponInterval = 0.5f;
		GameObject chaff = MakeEffect("BaronChaff");
		chaff.tag = "gidrahchaff";
		chaff.transform.localScale = Vector3.one * 4f;
		chaff.AddComponent<Chaff>();
		bp.chaffPrefab = chaff;
		GameObject drone = MakePattern<DefenceDronePattern>("DronePattern", "defencedronepattern", shot);
		drone.GetComponent<Pattern>().maxSpeed = 10f;
		bp.dronePrefab = MakeGidrah("GDrone", 5, drone);
		GameObject smart = UnityHost.CreatePrefab("BaronSmart");
		smart.AddComponent<MeshRenderer>();
		smart.AddComponent<SphereCollider>().radius = 0.5f;
		Part<MeshRenderer>(smart, "Shockwave");
		BaronSmart bs = smart.AddComponent<BaronSmart>();
		bs.damage = 10; bs.armorPenetration = 99;
		bp.smartPrefab = smart;
		// Registered as "Baron", the name the wave table and the duel use, although the object is
		// named "GBaron".
		GameObject g = Prefabs["Baron"] = MakeGidrah("GBaron", 100, pat);
		// MakeGidrah set both HP values to 100. Only the duel HP is raised, to 300.
		g.GetComponent<Gidrah>().initialDuelHP = 300;
		Part<AudioSource>(g, "EngineDrone");
	}

	// A one-off effect: particles, sound and a renderer.
	public static GameObject MakeEffect(string name)
	{
		GameObject g = UnityHost.CreatePrefab(name);
		g.AddComponent<ParticleSystem>();
		g.AddComponent<AudioSource>();
		g.AddComponent<MeshRenderer>();
		return g;
	}

	// A pickup: layer pickup, the tag Player reads (coin/health/rampage/buff_*), a collider, particles and Pickup.
	public static GameObject MakePickup(string name, string tag)
	{
		GameObject g = UnityHost.CreatePrefab(name);
		g.tag = tag;
		g.layer = LayerMask.NameToLayer("pickup");
		g.AddComponent<SphereCollider>().radius = 0.5f;
		g.AddComponent<ParticleSystem>();
		g.AddComponent<MeshRenderer>();
		g.AddComponent<Pickup>();
		return g;
	}

	// A beam weapon renderer (MiningBeam or ChainLightning) with its LineRenderer and sound.
	public static GameObject MakeBeam<T>(string name) where T : BeamWeapon
	{
		GameObject g = UnityHost.CreatePrefab(name);
		g.AddComponent<LineRenderer>();
		g.AddComponent<AudioSource>();
		g.AddComponent<T>();
		return g;
	}

	// A pattern prefab of type T with its tag (or none), an AudioSource and the enemy bullet it fires.
	public static GameObject MakePattern<T>(string name, string tag, GameObject bullet) where T : Pattern
	{
		GameObject g = UnityHost.CreatePrefab(name);
		// A null tag leaves the prefab's default tag.
		if (tag != null) g.tag = tag;
		g.AddComponent<AudioSource>();
		T p = g.AddComponent<T>();
		// Shared defaults. Callers override them after the call.
		p.maxSpeed = 3f; p.turnFactor = 2f; p.fireInterval = 3f; p.salvoSize = 1; p.salvoInterval = 0.2f;
		p.bulletPrefab = bullet;
		return g;
	}

	// An enemy ship: tag gidrah, layer gidrah, trigger collider and Rigidbody, Gidrah with HP and its pattern, hit sound, renderer.
	public static GameObject MakeGidrah(string name, int hp, GameObject pattern)
	{
		GameObject g = UnityHost.CreatePrefab(name);
		g.tag = "gidrah";
		g.layer = LayerMask.NameToLayer("gidrah");
		g.AddComponent<MeshRenderer>();
		g.AddComponent<AudioSource>();
		SphereCollider c = g.AddComponent<SphereCollider>();
		c.radius = 1f;
		// Gidrah bodies are triggers, so solid bullets register hits on them.
		c.isTrigger = true;
		Rigidbody r = g.AddComponent<Rigidbody>();
		r.useGravity = false;
		r.isKinematic = true;
		g.AddComponent<RandomSound>().sounds = new AudioClip[] { null };
		Gidrah gd = g.AddComponent<Gidrah>();
		// Armour 0, so a hit loses only the minimum of 1 and otherwise deals its full damage.
		gd.initialHP = hp; gd.initialDuelHP = hp; gd.initialArmor = 0;
		gd.patternPrefab = pattern;
		gd.explodePrefab = Prefabs["Explosion"];
		gd.hitPrefab = Prefabs["Hit"].transform;
		return g;
	}

	// A rock: tag asteroid, layer obstacle (the asteroids' layer 12), Rigidbody without gravity, collider, Asteroid of the given size step.
	public static GameObject MakeAsteroid(string name, int level)
	{
		GameObject g = UnityHost.CreatePrefab(name);
		g.tag = "asteroid";
		g.layer = LayerMask.NameToLayer("obstacle");
		g.AddComponent<MeshRenderer>();
		g.AddComponent<Rigidbody>().useGravity = false;
		g.AddComponent<SphereCollider>().radius = 2f;
		Asteroid a = g.AddComponent<Asteroid>();
		a.level = level;
		a.explodePrefab = Prefabs["Explosion"];
		return g;
	}

	// A wave: tag wave, an AudioSource (its arrival sound) and Wave with the spawners it enacts at the playfield.
	public static GameObject MakeWave(string name, params GameObject[] spawners)
	{
		GameObject g = UnityHost.CreatePrefab(name);
		g.tag = "wave";
		g.AddComponent<AudioSource>();
		g.AddComponent<Wave>().spawners = spawners;
		return g;
	}

	// ---- small builders ----

	// A child GameObject under parent (prefab or scene object), added before any component so nothing wakes early.
	public static GameObject Child(GameObject parent, string name)
	{
		GameObject g = new GameObject(name);
		// Setting the parent keeps the world position, so the local position is reset afterwards
		// to put the child at the parent's origin.
		g.transform.parent = parent.transform;
		g.transform.localPosition = Vector3.zero;
		// The layer is copied once, at creation. A later change to the parent's layer does not
		// reach existing children.
		g.layer = parent.layer;
		return g;
	}

	// A child carrying one component.
	public static GameObject Part<T>(GameObject parent, string name) where T : Component
	{
		return Child(parent, name).AddComponent<T>().gameObject;
	}

	// A TextMesh child of parent named name (or a TextMesh on parent itself when name is null).
	public static TextMesh Text(GameObject parent, string name)
	{
		// With a null name, the TextMesh goes on the parent itself, as LeftBlurb uses it.
		GameObject g = name == null ? parent : Child(parent, name);
		return g.AddComponent<TextMesh>();
	}

	// A named blank material and texture (the art the inspector would hold).
	public static Material Mat(string name) { Material m = new Material((Shader)null); m.name = name; return m; }
	public static Texture2D Tex(string name) { Texture2D t = new Texture2D(4, 4); t.name = name; return t; }

	// A "hud"-tagged HUD element on layer hud, with a TextMesh or a plain renderer.
	static GameObject Hud(GameObject parent, string name, bool text)
	{
		GameObject g = Child(parent, name);
		g.tag = "hud";
		g.layer = LayerMask.NameToLayer("hud");
		if (text) g.AddComponent<TextMesh>();
		else g.AddComponent<MeshRenderer>();
		return g;
	}

	// A clickable icon group: parent/group with a caption TextMesh and an "Icon" PlatformIcon sending token to Main Camera's listener.
	static void Icon(GameObject parent, string group, string caption, string token)
	{
		GameObject g = Child(parent, group);
		Text(g, caption);
		GameObject icon = Hud(g, "Icon", false);
		// The collider gives the icon something for a click to hit.
		icon.AddComponent<BoxCollider>();
		icon.AddComponent<PlatformIcon>().token = token;
	}
}
