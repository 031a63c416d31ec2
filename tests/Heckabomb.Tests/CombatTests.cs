using System;
using System.Linq;
using InControl;
using UnityEngine;
using Xunit;

// The fight on the play scene: a campaign level launched as the title does, its waves emptied so only a test's foes fly.
public static class Fight
{
	public static Player player;

	public static InputDevice Pad { get { return InputManager.ActiveDevice; } }

	public static void Launch(int level, Action prefs = null)
	{
		// These statics outlive a scene, so each launch sets them back; Until below waits for
		// phase to reach PHASE_PLAY, which needs phase to start at 0.
		Crosshair.usingMouse = false;
		PauseMode.paused = false;
		Phases.phase = 0;
		Time.timeScale = 1f;
		PlayScene.Register();
		// Every wave prefab is registered again as one built from its own name, with "Waves/" (6
		// characters) cut off; ToArray copies the keys before any registering.
		foreach (string k in PlayScene.Prefabs.Keys.Where(k => k.StartsWith("Waves/")).ToArray())
			UnityHost.RegisterPrefab(k, PlayScene.MakeWave(k.Substring(6)));
		PlayScene.SetCampaignPrefs(level);
		// Runs after SetCampaignPrefs, so a test's own prefs overwrite the campaign's.
		if (prefs != null) prefs();
		UnityHost.LoadScene("loadplay");
		// Up to 8 s of game time in 0.1 s steps; the player is looked up only once play has begun.
		Until(() => Phases.phase == Phases.PHASE_PLAY, 8f, 0.1f);
		player = GameObject.Find("Player").GetComponent<Player>();
	}

	public static void Run(float seconds, float dt = 0.05f)
	{
		// About seconds / dt steps: Run(0.5f) makes 10 at 0.05, though float sums can add one
		// more.
		for (float t = 0; t < seconds; t += dt) UnityHost.Step(dt);
	}

	public static void Until(Func<bool> done, float maxSeconds, float dt = 0.05f)
	{
		// done is checked before each step, so a condition already met costs no step; the assert
		// checks it once more and reports the phase and the first two exceptions.
		for (float t = 0; t < maxSeconds && !done(); t += dt) UnityHost.Step(dt);
		Assert.True(done(), "not reached (phase " + Phases.phase + ") " + string.Join("\n", UnityHost.exceptions.Take(2)));
	}

	// a foe that holds its place (a Pattern of speed 0), snapped there by Gidrah's startup override
	public static Gidrah Foe(Vector3 at, int hp, GameObject pattern = null)
	{
		// Speed 0 keeps the foe where the mark puts it.
		if (pattern == null)
		{
			pattern = PlayScene.MakePattern<Pattern>("HoldPattern", null, PlayScene.Prefabs["GidrahBullet"]);
			pattern.GetComponent<Pattern>().maxSpeed = 0f;
		}
		Gidrah g = UnityEngine.Object.Instantiate(PlayScene.MakeGidrah("GTarget", hp, pattern)).GetComponent<Gidrah>();
		Transform mark = new GameObject("Mark").transform;
		mark.position = at;
		g.OverridePatternStartup(mark);
		return g;
	}

	public static Bullet Shot(Vector3 from, Vector3 to, int damage, int pen)
	{
		Bullet b = ((GameObject)UnityEngine.Object.Instantiate(PlayScene.Prefabs["GidrahBullet"], from, Quaternion.identity)).GetComponent<Bullet>();
		b.damage = damage;
		b.armorPenetration = pen;
		// Fire takes the x and z deltas: play is on the x-z plane and y is not used.
		b.Fire(to.x - from.x, to.z - from.z);
		return b;
	}

	public static void Stick(InputControlType x, InputControlType y, float vx, float vy)
	{
		Pad.SetValue(x, vx);
		Pad.SetValue(y, vy);
	}

	public static void Aim(float x, float z) { Stick(InputControlType.RightStickX, InputControlType.RightStickY, x, z); }

	// lets go of the move stick as a real one comes back: Player keeps its last non-zero input as its velocity
	public static void Settle()
	{
		// A tiny push first makes that kept velocity almost zero, then the stick goes to rest.
		Stick(InputControlType.LeftStickX, InputControlType.LeftStickY, 0.001f, 0.001f);
		UnityHost.Step(0.05f);
		Stick(InputControlType.LeftStickX, InputControlType.LeftStickY, 0f, 0f);
	}

	// the last level-stats row Hiscores.CommitLevelStats kept: account, gameidx, level, score, ..., initSecondary (24), ..., won (27)
	public static string[] LastStats() { return PlayerPrefs.GetString("levelstats", "").Split('\n').Last().Split(','); }

	// waits out the death spin, then a key ends the game (Player.EndGame)
	public static void PassDeath()
	{
		// 1 s to die, 2.1 s of spin, then Return held for one step.
		Until(() => Phases.phase == Phases.PHASE_DEAD, 1f);
		Run(2.1f);
		UnityHost.PressKey(KeyCode.Return);
		UnityHost.Step(0.05f);
		UnityHost.ReleaseKey(KeyCode.Return);
	}

	/// <summary>
	/// An offset on the x-z plane from the ship; its y is kept.
	/// </summary>
	public static Vector3 At(float x, float z) { return player.transform.position + new Vector3(x, 0, z); }
}

// Flying and fighting (Player, Bullet, Health, Crosshair and the HUD) and the secondary weapons.
public class CombatTests
{
	public CombatTests() { UnityHost.Reset(); }

	[Fact]
	public void FlyByKeysAndStickThenShootAGidrahDown()
	{
		Fight.Launch(3, () => PlayerPrefs.SetInt("current_multifire", 2));
		Player p = Fight.player;
		Vector3 start = p.transform.position;
		UnityHost.PressKey(KeyCode.D);
		Fight.Run(0.5f);
		UnityHost.ReleaseKey(KeyCode.D);
		Fight.Settle();
		// More than 1 unit in 0.5 s of key or stick.
		Assert.True(p.transform.position.x > start.x + 1f);
		start = p.transform.position;
		Fight.Stick(InputControlType.LeftStickX, InputControlType.LeftStickY, 0f, 1f);
		Fight.Run(0.5f);
		Fight.Settle();
		Assert.True(p.transform.position.z > start.z + 1f);

		Gidrah foe = Fight.Foe(Fight.At(0, 10), 20);
		Fight.Aim(0f, 1f);
		Fight.Until(() => foe == null, 5f);
		Fight.Aim(0f, 0f);
		Assert.Equal(1, p.GetKills()); // a three-shot volley (multifire 2) whose shots land in one physics step kills once
		// The score is 5 per hit point of the foe killed: 20 x 5.
		Assert.Equal(20 * 5, p.GetScore());
		Assert.Equal(16, Player.primaryDamageDealt);
		Fight.Run(1.5f);
		// The meter is read only after 1.5 s more of play.
		Assert.Equal("100", GameObject.Find("ScoreMeter").GetComponent<TextMesh>().text);
		Assert.StartsWith("ScoreCaption", GameObject.Find("ScoreCaption").GetComponent<Renderer>().sharedMaterial.name);
	}

	[Fact]
	public void TurboBoostsForItsLengthThenCoolsDownOnTheMeter()
	{
		Fight.Launch(3, () => PlayerPrefs.SetInt("current_speed", 1));
		Player p = Fight.player;
		Assert.True(GameObject.Find("TurboCaption").GetComponent<Renderer>().enabled);
		Fight.Stick(InputControlType.LeftStickX, InputControlType.LeftStickY, 1f, 0f);
		// The first 0.2 s brings the ship up to speed; cruise is the distance of the next 0.2 s.
		Fight.Run(0.2f);
		float x = p.transform.position.x;
		Fight.Run(0.2f);
		float cruise = p.transform.position.x - x;
		Fight.Pad.Press(InputControlType.LeftBumper);
		Fight.Aim(0f, 1f);
		// Fire is held from here, so an unchanged bullet count shows the boost stops shooting.
		int shots = GameObject.Find("Bullets").transform.childCount;
		UnityHost.Step(0.05f);
		Assert.True(p.GetTurboActive());
		x = p.transform.position.x;
		Fight.Run(0.15f);
		Assert.True(p.transform.position.x - x > 2f * cruise); // 9 more speed for 0.2 s, no shots meanwhile
		Assert.Equal(shots, GameObject.Find("Bullets").transform.childCount);
		Assert.True(GameObject.Find("TurboTrail").GetComponent<Renderer>().enabled);
		Assert.False(GameObject.Find("TurboMeter").GetComponent<Renderer>().enabled);
		Fight.Run(0.1f);
		Assert.False(p.GetTurboActive()); // held bumper: no new boost while it recharges
		// The third argument rounds both values to 0 decimal places.
		Assert.Equal(10f, p.GetTurboTick(), 0);
		Assert.True(GameObject.Find("TurboMeter").GetComponent<Renderer>().enabled);
		Fight.Run(2f);
		Assert.False(p.GetTurboActive());
		// After 2 s the meter has refilled to between 0.7 and 0.85.
		Assert.InRange(p.GetTurboMeter(), 0.7f, 0.85f);
		Assert.False(GameObject.Find("TurboTrail").GetComponent<Renderer>().enabled);
	}

	[Fact]
	public void InertiaThrustsTowardTheMouseAndDriftsOn()
	{
		Fight.Launch(3, () => PlayerPrefs.SetInt("DisableController", 1));
		Player p = Fight.player;
		// DisableController turns the mouse on.
		Assert.True(Crosshair.usingMouse);
		UnityHost.SetAxis("mouse x", 20f); // the crosshair right of the ship
		Fight.Run(0.5f);
		UnityHost.SetAxis("mouse x", 0f);
		Vector3 a = p.transform.position;
		// The right button thrusts toward the crosshair; b to c is the drift after release.
		UnityHost.PressMouse(1);
		Fight.Run(1f);
		UnityHost.ReleaseMouse(1);
		Vector3 b = p.transform.position;
		Fight.Run(0.5f);
		Vector3 c = p.transform.position;
		Assert.True(b.x - a.x > 0.5f && c.x - b.x > 0.5f);
	}

	[Fact]
	public void ArmourAndShieldsTakeTheHitsAndTheShieldRegenerates()
	{
		Fight.Launch(3, () => { PlayerPrefs.SetInt("current_armor", 1); PlayerPrefs.SetInt("buff_shieldrecharge", 1); });
		Player p = Fight.player;
		Assert.Equal(30, p.GetHP());
		Assert.Equal(3, p.GetArmor());
		Fight.Shot(Fight.At(0, 6), Fight.At(0, 0), 5, 1); // 5 + 1 difficulty bonus - (3 armour - 1 pen)
		Fight.Run(0.5f);
		// 30 - 4 = 26.
		Assert.Equal(26, p.GetHP());
		Assert.True(GameObject.Find("HitWarning").GetComponent<Renderer>().enabled);
		Fight.Run(2.5f); // the shield perk regenerates after 2 s, not 4
		Assert.Equal(30, p.GetHP());
		Assert.False(p.DealDamage(12, 0));
		Assert.Equal(21, p.GetHP());
		Assert.False(p.DealDamage(5, 0)); // a lost shield: a moment of invulnerability
		Assert.Equal(19, p.GetHP());
		Assert.False(p.DealDamage(12, 0));
		Assert.Equal(19, p.GetHP());
		UnityHost.Step(0.05f);
		Assert.True(GameObject.Find("Player/Invulnerability").GetComponent<Renderer>().enabled);
		Fight.Run(5f);
		Assert.Equal(20, p.GetHP()); // only the broken shield regenerates
	}

	[Fact]
	public void SmartBombBlastsTheFoesAroundAndIsSpent()
	{
		Fight.Launch(3, () => PlayerPrefs.SetInt("current_smarts", 1));
		Player p = Fight.player;
		Fight.Run(1f); // no smart bomb in the first second of play
		// The near foe is 6 away, the far one 25; the shot is a foe's, heading away from the ship.
		Gidrah near = Fight.Foe(Fight.At(6, 0), 20), far = Fight.Foe(Fight.At(-25, 0), 20);
		Bullet shot = Fight.Shot(Fight.At(0, 9), Fight.At(0, 30), 5, 1);
		UnityHost.PressKey(KeyCode.Space);
		UnityHost.Step(0.05f);
		UnityHost.ReleaseKey(KeyCode.Space);
		Fight.Run(0.2f);
		Assert.True(near == null);
		Assert.True(far != null);
		Assert.True(shot.IsDefused());
		Assert.Equal(0, p.GetSmarts());
		// A second press, with no bomb left, must not touch the far foe.
		Fight.Run(3f);
		UnityHost.PressKey(KeyCode.Space);
		UnityHost.Step(0.05f);
		Assert.Equal(1f, far.GetHealthFraction());
	}

	[Fact]
	public void DeathStopsTheShipItsJetsAndTheStarfield() // the continue that follows is CampaignTests'
	{
		Fight.Launch(3, () => PlayerPrefs.SetInt("continues", 2));
		// 99 damage with 99 penetration kills whatever the armour.
		Fight.Shot(Fight.At(0, 6), Fight.At(0, 0), 99, 99);
		Fight.Until(() => Phases.phase == Phases.PHASE_DEAD, 1f);
		Assert.False(GameObject.Find("Player/Box001").GetComponent<Renderer>().enabled);
		Assert.False(GameObject.Find("Player/Jets_Main").GetComponent<ParticleSystem>().isPlaying);
		Assert.NotNull(GameObject.Find("PlayerDeath(Clone)"));
		Fight.PassDeath();
		Assert.False(GameObject.Find("Starfield").GetComponent<ParticleSystem>().isPlaying); // the Ring leaves with the play
		Assert.NotNull(GameObject.Find("Continue"));
	}

	[Fact]
	public void HudCaptionsAndRadarFollowTheLevel()
	{
		Fight.Launch(2, () => PlayerPrefs.SetInt("hardcore", 1));
		Assert.Equal("PlanetCaption", GameObject.Find("CounterCaption").GetComponent<Renderer>().material.GetTexture("_MainTex").name);
		Assert.StartsWith("HardcoreCaption", GameObject.Find("ScoreCaption").GetComponent<Renderer>().sharedMaterial.name);
		// A foe 30 to the right: the radar's forward must turn to +x.
		Fight.Foe(Fight.At(30, 0), 50);
		Fight.Run(1.5f);
		Assert.True(GameObject.Find("PlayerRadar/RadarPointer").GetComponent<Renderer>().enabled);
		Assert.True(GameObject.Find("PlayerRadar").transform.forward.x > 0.95f);
	}

	// each secondary, chosen by "current_secondary", fires at its target while the player shoots (satellites and serpentine upgraded)
	[Theory]
	[InlineData("missile")]
	[InlineData("cannon")]
	[InlineData("serpentine")]
	[InlineData("miningbeam")]
	[InlineData("arcchain")]
	[InlineData("satellites")]
	public void SecondaryWeaponFiresAtItsTarget(string weapon)
	{
		Fight.Launch(3, () =>
		{
			PlayerPrefs.SetString("current_secondary", weapon);
			PlayerPrefs.SetInt("current_satellites_upgrade", 1);
			PlayerPrefs.SetInt("current_serpentine_upgrade", 1);
		});
		Player p = Fight.player;
		// The orbiter hub exists only for the satellites.
		Assert.Equal(weapon == "satellites", GameObject.Find("OrbiterHub") != null);
		Gidrah foe = null, aside = null;
		Asteroid rock = null;
		if (weapon == "missile") foe = Fight.Foe(Fight.At(4, 12), 300); // off the line of fire: homing only
		else if (weapon == "miningbeam")
		{
			// The rock is moved into place only after a step has run.
			foe = Fight.Foe(Fight.At(-4, 0), 300);
			rock = UnityEngine.Object.Instantiate(PlayScene.Prefabs["Asteroid"]).GetComponent<Asteroid>();
			UnityHost.Step(0.05f);
			rock.transform.position = Fight.At(5, 0);
		}
		else foe = Fight.Foe(Fight.At(0, weapon == "satellites" ? 6 : 10), 300);
		if (weapon == "cannon") aside = Fight.Foe(Fight.At(3, 10), 300);
		// Fire goes along -z for the mining beam and the satellites, off the target, so only the
		// secondary can hurt it.
		Fight.Aim(0f, weapon == "miningbeam" || weapon == "satellites" ? -1f : 1f);
		bool weaves = false, beam = false;
		int shotDamage = 0;
		// 60 steps of 0.05 s: 3 s of firing.
		for (int i = 0; i < 60; i++)
		{
			UnityHost.Step(0.05f);
			// Serpentine shots are the ones with an amplitude; 0.3 off the ship's x counts as
			// weaving.
			foreach (Bullet b in GameObject.Find("Bullets").GetComponentsInChildren<Bullet>().Where(b => b.serpentineAmplitude > 0))
			{
				if (Mathf.Abs(b.transform.position.x - p.transform.position.x) > 0.3f) weaves = true;
				shotDamage = b.GetDamage();
			}
			BeamWeapon w = p.GetComponentInChildren<BeamWeapon>();
			if (w && w.GetComponent<LineRenderer>().enabled) beam = true;
			if (rock) Assert.Equal(1f, foe.GetHealthFraction()); // the mining beam takes the rock before the nearer ship
		}
		Assert.True(Player.secondaryDamageDealt > 0);
		if (weapon == "missile") Assert.Equal(0, Player.primaryDamageDealt);
		if (weapon == "cannon") Assert.True(aside.GetHealthFraction() < 1f); // the shell's blast
		if (weapon == "serpentine")
		{
			Assert.True(weaves);
			Assert.Equal(15, shotDamage);	// upgraded: 10 + (15 - 10)
			Assert.True(GameObject.Find("SerpentineAudio").GetComponent<AudioSource>().isPlaying);
			Assert.Empty(UnityHost.exceptions);	// the upgraded shells' hits
		}
		else Assert.Null(GameObject.Find("SerpentineAudio"));
		if (weapon == "miningbeam" || weapon == "arcchain") Assert.True(beam);
		if (weapon == "miningbeam") Assert.True(Asteroid.damageReceived > 0 && !rock);
		if (weapon == "satellites")
		{
			// The death commits the level stats read below.
			p.DealDamage(99, 99);
			Fight.PassDeath();
			Assert.Equal("16", Fight.LastStats()[24]); // satellites, upgraded
			Assert.Null(GameObject.Find("OrbiterHub"));
		}
	}

	// the mining beam takes the nearer of two rocks of one size, whichever it sees first
	[Fact]
	public void MiningBeamTakesTheNearerOfTwoSameSizeRocks()
	{
		Fight.Launch(3, () => PlayerPrefs.SetString("current_secondary", "miningbeam"));
		Asteroid near = UnityEngine.Object.Instantiate(PlayScene.Prefabs["Asteroid"]).GetComponent<Asteroid>();
		Asteroid far = UnityEngine.Object.Instantiate(PlayScene.Prefabs["Asteroid"]).GetComponent<Asteroid>();
		// One size, but the near rock dies to a touch; aiming along +x keeps the primary off both,
		// which sit on the ship's z line.
		near.initialHP = 1;
		far.initialHP = 1000;
		UnityHost.Step(0.05f);
		near.transform.position = Fight.At(0, -5);
		far.transform.position = Fight.At(0, 7);
		Fight.Aim(1f, 0f);
		Fight.Run(0.5f);
		Assert.True(near == null);
	}

	// the upgraded serpentine shot weaves alike at 20 and at 100 frames a second
	[Fact]
	public void SerpentineWeavesAlikeAtAnyFrameRate()
	{
		// The counts of crossings at the two rates may differ by one at most.
		Assert.InRange(SerpentineSwings(0.05f) - SerpentineSwings(0.01f), -1, 1);
	}

	// one upgraded serpentine shot fired ahead, stepped at dt for 2 s: how often it crosses the line of fire
	static int SerpentineSwings(float dt)
	{
		// Reset here, since this runs twice in one test.
		UnityHost.Reset();
		Fight.Launch(3, () => { PlayerPrefs.SetString("current_secondary", "serpentine"); PlayerPrefs.SetInt("current_serpentine_upgrade", 1); });
		Fight.Run(0.5f, dt);
		// x is the line of fire: the shot goes straight along +z from the ship.
		float x = Fight.player.transform.position.x, last = 0f;
		Fight.Aim(0f, 1f);
		// One step of aim fires one shot; Single throws unless exactly one serpentine shot exists.
		UnityHost.Step(dt);
		Fight.Aim(0f, 0f);
		Bullet shot = GameObject.Find("Bullets").GetComponentsInChildren<Bullet>().Single(b => b.serpentineAmplitude > 0);
		int swings = 0;
		for (float t = 0; t < 2f; t += dt)
		{
			UnityHost.Step(dt);
			float side = shot.transform.position.x - x;
			// A change of sign is a crossing; last keeps the last non-zero side, so a step exactly
			// on the line neither counts nor loses one.
			if (side * last < 0) swings++;
			if (side != 0) last = side;
		}
		return swings;
	}

	// an auto-targeting secondary fires once per fire time while a foe stays in its reach
	[Fact]
	public void AutoTargetingSecondaryKeepsItsFireTime()
	{
		Fight.Launch(3, () =>
		{
			PlayerPrefs.SetString("current_secondary", "missile");
			// The prefab is changed here, before the scene loads and clones it.
			Bullet m = PlayScene.Prefabs["Missile"].GetComponent<Bullet>();
			m.triggerOnLayer = 9; m.triggerOnRadius = 10f; m.targetTag = "gidrah";
		});
		Gidrah foe = Fight.Foe(Fight.At(0, 6), 300);
		Fight.Run(2f);
		Assert.InRange(foe.GetHealthFraction(), 0.8f, 0.95f); // three 10-damage shots (at 0, 0.8 and 1.6 s), not one a frame
	}

	// the arc chain's end follows its target as it moves
	[Fact]
	public void ArcChainEndFollowsItsTarget()
	{
		Fight.Launch(3, () => PlayerPrefs.SetString("current_secondary", "arcchain"));
		Gidrah foe = Fight.Foe(Fight.At(0, 8), 300);
		Fight.Aim(0f, 1f);
		LineRenderer line = null;
		Fight.Until(() => (line = Fight.player.GetComponentInChildren<LineRenderer>()) != null && line.enabled, 3f);
		Fight.Aim(0f, 0f);
		// The line's private positions array; point 4 is the chain's end.
		var points = typeof(LineRenderer).GetField("positions", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance);
		for (int i = 0; i < 4 && line.enabled; i++)
		{
			// 1.5 a step; the end must stay within 1 of the foe. The loop stops if the chain lets
			// go.
			foe.transform.position += new Vector3(1.5f, 0, 0);
			UnityHost.Step(0.05f);
			Vector3 end = ((Vector3[])points.GetValue(line))[4];
			Assert.InRange(end.x - foe.transform.position.x, -1f, 1f);
		}
	}
}
