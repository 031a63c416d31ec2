/*
 * Runs each test on the play scene set up by Fight.Launch: the enemies, pickups, mines and shatter
 * effects are built from PlayScene's prefab makers or its prefab table, then placed by Spawn or
 * Fight.Foe. Time moves only through UnityHost.Step, directly or through Fight.Run and
 * Fight.Until. The tests then read the results from the Player getters, the HUD's TextMesh and
 * Renderer components, the "Bullets" and "Explosions" containers and PlayerPrefs. Anything a test
 * changes on a shared prefab before spawning it is carried by every copy spawned afterwards.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Xunit;

// Pickups and perks, and enemies: on the play scene of Fight (CombatTests.cs).
public class EnemyTests
{
	/// <summary>
	/// xUnit builds a new instance for each test, so each test starts from a reset host.
	/// </summary>
	public EnemyTests() { UnityHost.Reset(); }

	/// <summary>
	/// The position is set on the clone after Instantiate, so the prefab passed in keeps its own
	/// transform and can be spawned again, as the MassiveCash pickup is four times.
	/// </summary>
	static GameObject Spawn(GameObject prefab, Vector3 at)
	{
		GameObject g = UnityEngine.Object.Instantiate(prefab);
		g.transform.position = at;
		return g;
	}

	/// <summary>
	/// The path is a slash-separated hierarchy path, as in "BonusUI/SMUIScaler/SMLarge".
	/// </summary>
	static TextMesh Text(string path) { return GameObject.Find(path).GetComponent<TextMesh>(); }

	/// <summary>
	/// The pattern is named after T, so ZigPattern builds a "ZigPattern" prefab that fires
	/// GidrahBullet. Speed defaults to 8, but the centipede passes 3 and the tractor passes 20. A
	/// fireInterval of 1 gives each pattern a shot a second over the tests' 5-second loops.
	/// </summary>
	static GameObject Pattern<T>(string tag, float speed = 8f) where T : Pattern
	{
		GameObject g = PlayScene.MakePattern<T>(typeof(T).Name, tag, PlayScene.Prefabs["GidrahBullet"]);
		Pattern p = g.GetComponent<Pattern>();
		p.maxSpeed = speed; p.turnFactor = 180f; p.fireInterval = 1f;
		return g;
	}

	// ---- pickups and perks ----

	[Fact]
	public void AKillDropsSalvageThatSlurpsToTheShip()
	{
		// The slurp perk is what pulls the coin in, unlike the unslurped Cash further down, which
		// stays where it was spawned.
		Fight.Launch(3, () => PlayerPrefs.SetInt("current_slurp", 1));
		Gidrah foe = Fight.Foe(Fight.At(4, 0), 130);
		UnityHost.Step(0.05f);
		foe.DealDamage(999, 99);
		UnityHost.Step(0.05f);
		// The drop is looked up one step after the kill, by its "coin" tag.
		GameObject coin = GameObject.FindGameObjectWithTag("coin");
		Assert.NotNull(coin);
		Fight.Until(() => coin == null, 2f);
		int salvage = Fight.player.GetSalvage();
		// Any of the three amounts passes, since which drop a kill gives is not fixed by the test.
		Assert.Contains(salvage, new[] { 15, 50, 100 });
		Fight.Run(0.1f);
		// The extra 0.1 s lets the HUD meter catch up before its text is read.
		Assert.Equal(salvage.ToString(), Text("CashMeter").text);
	}

	[Fact]
	public void PickupsPayByKindAndTheSalvageTargetPaysABonus()
	{
		Fight.Launch(3);
		Player p = Fight.player;
		p.DealDamage(8, 0);
		Fight.Run(0.1f);
		Spawn(PlayScene.Prefabs["Health"], p.transform.position);
		Spawn(PlayScene.Prefabs["TinyCash"], p.transform.position);
		Fight.Run(0.1f);
		Assert.Equal(33, p.GetHP()); // 30 - (8 - 1 armour) + 10
		Assert.Equal(5, p.GetSalvage());
		// Salvage rises to 1005, from the 5 paid by TinyCash plus four of these, so each pays 250.
		// After two the total is 505, just over half of the level's 1000 target, and the "half
		// way" text shows.
		GameObject massive = PlayScene.MakePickup("MassiveCash", "coin");
		Spawn(massive, p.transform.position);
		Spawn(massive, p.transform.position);
		Fight.Run(0.1f);
		Assert.Equal("HALF WAY TO BONUS!", Text("SalvageTarget/SalvageTargetText").text);
		Spawn(massive, p.transform.position);
		Spawn(massive, p.transform.position);
		Fight.Run(0.1f);
		Assert.Equal(1005, p.GetSalvage());
		Assert.Equal(3000, p.GetScore()); // level 3 x 1000 for the level's 1000 salvage
		Assert.Equal("3000", Text("BonusUI/SMUIScaler/SMLarge").text);
		Assert.Equal("SCORE BONUS!", Text("BonusUI/SMUIScaler/SMSmall").text);

		// This launch sets no slurp perk, so the Cash stays 10 units off and expires on its own.
		GameObject far = Spawn(PlayScene.Prefabs["Cash"], Fight.At(10, 0)); // no slurp: it floats, blinks, goes
		Fight.Run(12f);
		Assert.True(far != null);
		// At 12.5 s its particles have stopped. Its renderer then flips between two consecutive
		// steps, which is the blink.
		Fight.Run(0.5f);
		Assert.False(far.GetComponent<ParticleSystem>().isPlaying);
		bool shown = far.GetComponent<Renderer>().enabled;
		UnityHost.Step(0.05f);
		Assert.NotEqual(shown, far.GetComponent<Renderer>().enabled);
		// It is gone by 14.5 s.
		Fight.Run(2f);
		Assert.True(far == null);
	}

	[Fact]
	public void RampageFiresItsShotsAndItsSoundWindsDownAfterThePlay()
	{
		Fight.Launch(3);
		Player p = Fight.player;
		Spawn(PlayScene.Prefabs["Rampage"], p.transform.position);
		Fight.Aim(0f, 1f);
		Fight.Run(0.5f);
		// After 0.5 s of play the rampage has between 9 and 10 s left.
		Assert.InRange(p.GetRampageDuration(), 9f, 10f);
		Bullet[] shots = GameObject.Find("Bullets").GetComponentsInChildren<Bullet>();
		Assert.NotEmpty(shots);
		// While the rampage lasts, every shot in the Bullets container is a rampage bullet.
		Assert.All(shots, b => Assert.Equal("RampageBullet(Clone)", b.name));
		Assert.All(shots, b => Assert.Equal(8, b.GetDamage())); // 10 x difficulty 0.8
		AudioSource loop = GameObject.Find("RampageAudio").GetComponent<AudioSource>();
		Assert.True(loop.isPlaying);
		// The ship is killed mid-rampage, and the loop must still be playing once the phase turns
		// dead.
		p.DealDamage(99, 99);
		Fight.Run(0.5f);
		Assert.Equal(Phases.PHASE_DEAD, Phases.phase);
		Assert.True(loop.isPlaying);
	}

	[Fact]
	public void FiveBuffsInstallTheirPerksAndARetryUndoesTheLast()
	{
		Fight.Launch(3, () => PlayerPrefs.SetInt("current_speed", 1));
		Player p = Fight.player;
		// Each pickup is given 0.1 s to be collected before the next one spawns. The perk label at
		// 522 therefore shows the last buff, the tail gun.
		foreach (string buff in new[] { "buff_smarts", "buff_shields", "buff_turbo", "buff_chaff", "buff_tailgun" })
		{
			Spawn(PlayScene.Prefabs[buff], p.transform.position);
			Fight.Run(0.1f);
		}
		// The prefs follow the order of the buffs: the smarts buff sets buff_smartpower, the
		// shields buff sets buff_shieldrecharge and the turbo buff sets buff_turborecharge.
		foreach (string pref in new[] { "buff_smartpower", "buff_shieldrecharge", "buff_turborecharge", "buff_chaff", "buff_tailgun" })
			Assert.Equal(1, PlayerPrefs.GetInt(pref));
		Assert.Equal("TAIL GUN", SalvageTargetUI.label);
		Assert.Equal(5f, p.GetTurboInterval()); // halved from 10
		Fight.Aim(0f, 1f);
		Fight.Run(0.2f);
		Fight.Aim(0f, 0f);
		// The aim points +z, and the tail gun shot's direction has y below -0.9, so it flies
		// backwards. GetDirection's y holds the z part, just as Fire takes (x, z).
		Assert.Contains(GameObject.Find("Bullets").GetComponentsInChildren<Bullet>(), b => b.name == "Tailgun(Clone)" && b.GetDirection().y < -0.9f);

		// The missile is slowed to 4 and fired at the ship from 9 ahead, so it takes about two
		// seconds to arrive and the chaff has time to act first.
		Bullet missile = Spawn(PlayScene.Prefabs["WarshipMissile"], Fight.At(0, 9)).GetComponent<Bullet>();
		missile.bulletSpeed = 4f;
		missile.Fire(0f, -1f);
		Fight.Until(() => missile.IsDefused(), 2f); // the chaff cloud took it
		Assert.NotNull(GameObject.Find("Chaff(Clone)"));
		Assert.Equal(30, p.GetHP());

		// A retry undoes only the buff taken last, the tail gun, while the earlier buffs such as
		// chaff stay set.
		Camera.main.GetComponent<PlayerCamera>().RetryLevel();
		Assert.Equal(0, PlayerPrefs.GetInt("buff_tailgun"));
		Assert.Equal(1, PlayerPrefs.GetInt("buff_chaff"));
	}

	// ---- enemies ----

	[Fact]
	public void AFighterFliesInFiresThenDiesDropsAndScores()
	{
		Fight.Launch(3, () => { PlayerPrefs.SetInt("current_power", 3); PlayerPrefs.SetInt("current_multifire", 2); });
		Player p = Fight.player;
		// The fighter is spawned at the origin, but its ZigPattern runs it in from the edge.
		GameObject g = Spawn(PlayScene.MakeGidrah("GDrake", 130, Pattern<ZigPattern>(null, 3f)), Vector3.zero);
		Gidrah foe = g.GetComponent<Gidrah>();
		UnityHost.Step(0.05f);
		Assert.InRange(g.transform.position.magnitude, 49f, 51f); // runs in from radius 50
		Fight.Until(() => p.GetHP() < 30, 10f); // its shots (2 s of flight) reach the ship as it closes in
		// Every step re-aims from the ship to the fighter, for at most 200 steps (10 s). The loop
		// stops once the destroyed foe compares as null.
		for (int i = 0; i < 200 && foe; i++)
		{
			Vector3 d = (g.transform.position - p.transform.position).normalized;
			Fight.Aim(d.x, d.z);
			UnityHost.Step(0.05f);
		}
		Fight.Aim(0f, 0f);
		Assert.True(foe == null);
		// The score is the foe's HP times 5, the same rule as 20 * 5 in CombatTests.
		Assert.Equal(130 * 5, p.GetScore());
		Assert.Equal(1, p.GetKills());
		Assert.NotNull(GameObject.FindGameObjectWithTag("coin")); // HP 130 x 0.8 always drops
		Assert.NotNull(GameObject.Find("Explosion(Clone)"));
	}

	// each pattern moves its gidrah on its own path and aims its shots at the ship
	[Theory]
	[InlineData("zig")]
	[InlineData("orbit")]
	[InlineData("chaser")]
	[InlineData("centipede")]
	[InlineData("tractor")]
	[InlineData("squad")]
	[InlineData("spiro")]
	public void PatternMovesItsGidrahAndAimsAtTheShip(string kind)
	{
		Fight.Launch(3);
		Player p = Fight.player;
		GameObject pattern, ship;
		int count = 1;
		// Most kinds fly one gidrah, but orbit flies 2, and centipede and spiro fly 3. The tag
		// handed to Pattern is null where the pattern needs none.
		switch (kind)
		{
			case "zig": pattern = Pattern<ZigPattern>(null); break;
			case "orbit": pattern = Pattern<OrbitPattern>("orbitpattern"); count = 2; break;
			case "chaser": pattern = Pattern<ChaserPattern>("chaserpattern"); break;
			case "centipede": pattern = Pattern<CentipedePattern>("centipedepattern", 3f); count = 3; break;
			case "tractor": pattern = Pattern<TractorPattern>(null, 20f); break;
			case "squad":
				pattern = Pattern<SquadPattern>(null);
				// The squad pattern gets an Invulnerability child with a renderer, and both of its
				// extra weapons fire plain bullets. Its panic burst can then be counted among the
				// gidrah bullets.
				PlayScene.Child(pattern, "Invulnerability").AddComponent<MeshRenderer>();
				SquadPattern sq = pattern.GetComponent<SquadPattern>();
				sq.bossWeaponPrefab = sq.panicWeaponPrefab = sq.bulletPrefab;
				sq.standoffRange = 20f; sq.standoffOffsetRadius = 10f; sq.fluctuationFrequency = 1f; sq.standoffVelocityFactor = 1f;
				break;
			default: pattern = Pattern<SpiroPattern>(null); count = 3; break;
		}
		// The ship is named "G" + kind, which gives the GCentipede_0..2 names checked below. The
		// spiro is named "GSpiro" for its wave.
		ship = PlayScene.MakeGidrah(kind == "spiro" ? "GSpiro" : "G" + kind, 100, pattern);
		// Gun mounts, tractor particles and a line renderer go on every ship, so whichever pattern
		// runs finds the parts it uses.
		GameObject mounts = PlayScene.Child(ship, "sphereship");
		PlayScene.Child(mounts, "!mount_gun_1");
		PlayScene.Child(mounts, "!mount_gun_2");
		PlayScene.Child(ship, "TractorParticles").AddComponent<ParticleSystem>();
		ship.AddComponent<LineRenderer>();
		List<Gidrah> foes = new List<Gidrah>();
		if (kind == "spiro")
		{
			// The spiro's three ships come from enacting a wave, so the gidrahs are collected
			// afterwards by their tag.
			GameObject wave = Spawn(PlayScene.MakeWave("GSpiroWave", ship, ship, ship), Vector3.zero);
			wave.GetComponent<Wave>().EnactWave();
			foes.AddRange(GameObject.FindGameObjectsWithTag("gidrah").Select(o => o.GetComponent<Gidrah>()));
		}
		else for (int i = 0; i < count; i++) foes.Add(Spawn(ship, Vector3.zero).GetComponent<Gidrah>());
		UnityHost.Step(0.05f);
		// Start points are taken after one step, once each pattern has placed its ship.
		Vector3[] start = foes.Select(f => f.transform.position).ToArray();
		if (kind == "tractor") // the ship waits on the tractor's path
			p.transform.position = start[0] + foes[0].transform.forward * Vector3.Dot(-start[0], foes[0].transform.forward);
		HashSet<Bullet> seen = new HashSet<Bullet>();
		int aimed = 0, shots = 0;
		bool beam = false;
		for (int i = 0; i < 100; i++)
		{
			UnityHost.Step(0.05f);
			foreach (Bullet b in GameObject.Find("Bullets").GetComponentsInChildren<Bullet>())
			{
				// Only gidrah shots count, and each one only once, because HashSet.Add returns
				// false for a bullet already seen.
				if (b.gameObject.layer != LayerMask.NameToLayer("gidrahbullet") || !seen.Add(b)) continue;
				shots++;
				Vector2 d = b.GetDirection();
				Vector3 to = (p.transform.position - b.transform.position).normalized;
				// A dot product above 0.9 means the shot points within about 26 degrees of the
				// ship.
				if (d.x * to.x + d.y * to.z > 0.9f) aimed++;
			}
			// The beam only has to show on one step, while the first foe is still alive.
			beam |= foes[0] && foes[0].GetComponent<LineRenderer>().enabled;
		}
		Assert.All(foes, f => Assert.InRange(f.transform.position.y, -1e-3f, 1e-3f));
		// Every ship must have moved more than 2 units in the 5 s.
		for (int i = 0; i < foes.Count; i++) Assert.True((foes[i].transform.position - start[i]).magnitude > 2f);
		// Centipede segments are left out of the aim check.
		if (kind != "centipede") Assert.True(aimed > 0 && aimed == shots, aimed + "/" + shots);
		switch (kind)
		{
			case "orbit":
				Assert.True((foes[0].transform.position - foes[1].transform.position).magnitude > 60f); // opposite slots
				break;
			case "chaser":
				Assert.True(foes[0].transform.position.magnitude < start[0].magnitude - 15f); // the ring tightens
				break;
			case "centipede":
				Assert.Equal(new[] { "GCentipede_0", "GCentipede_1", "GCentipede_2" }, foes.Select(f => f.name).OrderBy(n => n));
				foes[0].DealDamage(999, 99);
				Fight.Run(0.2f);
				// Whichever segment foes[0] was, the two that remain carry the names _0 and _1.
				Assert.Equal(new[] { "GCentipede_0", "GCentipede_1" }, foes.Where(f => f).Select(f => f.name).OrderBy(n => n));
				break;
			case "tractor":
				Assert.True(beam);
				break;
			case "squad":
				Assert.Equal(SquadPattern.ENGAGE, foes[0].GetPattern().GetComponent<SquadPattern>().GetMode());
				// Damage of 40 raises the squad's shield, and the next hit is refused while the
				// shield is up.
				foes[0].DealDamage(40, 99);
				Fight.Run(0.2f);
				Assert.True(foes[0].GetPattern().IsShieldUp());
				Assert.False(foes[0].DealDamage(40, 99));
				// Bullets not in the seen set are the ones fired since the loop ended.
				Assert.Equal(16, GameObject.Find("Bullets").GetComponentsInChildren<Bullet>().Count(b => !seen.Contains(b))); // panic burst
				SquadPattern squad = foes[0].GetPattern().GetComponent<SquadPattern>();
				Fight.Until(() => squad.GetMode() == SquadPattern.EVADE, 2f);
				Fight.Until(() => squad.GetMode() == SquadPattern.ENGAGE, 8f);
				foes[0].TriggerSmartCountermeasure(); // after that evade, a countermeasure brings a full evade of its own
				Fight.Until(() => squad.GetMode() == SquadPattern.EVADE, 2f);
				Fight.Run(2f);
				Assert.Equal(SquadPattern.EVADE, squad.GetMode());
				break;
			case "spiro":
				foreach (Gidrah w in foes.Skip(1)) Assert.Equal((float)Math.Sqrt(34), Vector3.Distance(w.transform.position, foes[0].transform.position), 1);
				break;
		}
	}

	// a gidrah whose death is staged: a damage node (flare) with a mesh, a blast, and a drop
	static Gidrah Doomed(Vector3 at, bool spin)
	{
		GameObject pat = PlayScene.MakePattern<Pattern>("HoldPattern", null, PlayScene.Prefabs["GidrahBullet"]);
		pat.GetComponent<Pattern>().maxSpeed = 0f;
		GameObject ship = PlayScene.MakeGidrah("GDoomed", 50, pat);
		GameObject hull = PlayScene.Child(ship, "Hull");
		hull.AddComponent<MeshFilter>().mesh = new Mesh { vertices = new[] { Vector3.up, Vector3.left, Vector3.right } };
		hull.AddComponent<MeshRenderer>().materials = new[] { PlayScene.Mat("Hull"), PlayScene.Mat("Damage") };
		Gidrah g = ship.GetComponent<Gidrah>();
		g.flareAttachmentNode = "Hull";
		g.flarePrefab = g.blastPrefab = PlayScene.Prefabs["Hit"];
		g.spinOut = spin;
		if (spin) g.uniqueDropPrefab = PlayScene.Prefabs["BigCash"];
		GameObject squirt = PlayScene.MakePickup("TinyCash", "coin");
		squirt.AddComponent<Rigidbody>().useGravity = false;
		g.squirtDropPrefab = squirt;
		g = Spawn(ship, at).GetComponent<Gidrah>();
		Transform mark = new GameObject("Mark").transform;
		mark.position = at;
		g.OverridePatternStartup(mark);
		return g;
	}

	[Fact]
	public void ShieldedFoesReboundShotsAndDoomedOnesBurnOrSpinDown()
	{
		Fight.Launch(3);
		Gidrah shielded = Fight.Foe(Fight.At(0, 8), 20);
		// Invulnerability is switched on after the foe exists, so the primary shots come back as
		// gidrah-layer bullets.
		shielded.spawnsInvulnerable = true;
		Fight.Aim(0f, 1f);
		Fight.Run(1f);
		Fight.Aim(0f, 0f);
		Assert.Equal(1f, shielded.GetHealthFraction());
		Assert.Contains(GameObject.Find("Bullets").GetComponentsInChildren<Bullet>(), b => b.gameObject.layer == LayerMask.NameToLayer("gidrahbullet"));
		UnityEngine.Object.Destroy(shielded.gameObject);

		Gidrah burner = Doomed(Fight.At(-15, 10), false), spinner = Doomed(Fight.At(15, 10), true);
		Gidrah plain = Doomed(Fight.At(-15, 20), false), rare = Doomed(Fight.At(15, 20), true);
		// The materials are replaced on the spawned copy only, so the other doomed gidrahs keep
		// their Damage layer.
		plain.transform.Find("Hull").GetComponent<Renderer>().materials = new[] { PlayScene.Mat("Hull") }; // no damage layer
		UnityHost.Step(0.05f);
		// These flags are set only after a step, on the spawned copy, just before the kill.
		rare.rareSpinOut = true; // its spin-out rolled, and it has no blast
		rare.blastPrefab = null;
		burner.DealDamage(999, 99);
		spinner.DealDamage(999, 99);
		plain.DealDamage(999, 99);
		rare.DealDamage(999, 99);
		Assert.NotNull(GameObject.Find("BigCash(Clone)")); // the spinner's own drop, at once
		Assert.False(spinner.GetComponent<Collider>().enabled);
		Fight.Run(1.5f);
		Assert.True(burner != null); // burns for 2 s, squirting salvage
		// More than 5 coins means the burner keeps squirting salvage while it burns.
		Assert.True(GameObject.FindGameObjectsWithTag("coin").Length > 5);
		Assert.True(spinner.transform.position.y < -5f); // spirals down out of the play
		// All four gidrahs, whether burning, spinning, plain or rare, must be gone within 10 s.
		Fight.Until(() => burner == null && spinner == null && plain == null && rare == null, 10f);
	}

	[Fact]
	public void ShattersAreModeratedAndSkippedOnReducedDetail()
	{
		Fight.Launch(3);
		GameObject shatter = UnityHost.CreatePrefab("Shatter");
		shatter.AddComponent<ComplexExplosion>().destroyTime = 3f;
		// Each shatter has two gravity-free shards, so their rigidbody speed at 746 comes only
		// from the blast.
		for (int i = 0; i < 2; i++) PlayScene.Child(shatter, "Shard" + i).AddComponent<Rigidbody>().useGravity = false;
		List<Gidrah> foes = new List<Gidrah>();
		// Eight foes sit 4 apart from x -14 to +14, and only the last has 100 HP.
		for (int i = 0; i < 8; i++) foes.Add(Fight.Foe(Fight.At(-14 + 4 * i, 15), i == 7 ? 100 : 10));
		foreach (Gidrah f in foes) f.fracturedPrefab = shatter.transform;
		UnityHost.Step(0.05f);
		foreach (Gidrah f in foes) f.DealDamage(999, 99);
		UnityHost.Step(0.05f);
		Transform blasts = GameObject.Find("Explosions").transform;
		ComplexExplosion[] shards = blasts.GetComponentsInChildren<ComplexExplosion>();
		Assert.Equal(6, shards.Length); // 5 in the moderator's budget, and the big one
		Fight.Run(0.1f);
		Assert.True(shards[0].transform.GetChild(0).GetComponent<Rigidbody>().velocity.magnitude > 1f);
		Fight.Run(3f);
		// After 3.1 s the shatters are gone, in line with their destroyTime of 3.
		Assert.Empty(blasts.GetComponentsInChildren<ComplexExplosion>());

		PlayerPrefs.SetInt("ReduceDetail", 1); // as Startup and the title write it
		Gidrah last = Fight.Foe(Fight.At(0, 15), 100);
		last.fracturedPrefab = shatter.transform;
		UnityHost.Step(0.05f);
		last.DealDamage(999, 99);
		Fight.Run(0.1f);
		// With reduced detail set, a kill leaves no shatter at all.
		Assert.Empty(blasts.GetComponentsInChildren<ComplexExplosion>());
	}

	[Fact]
	public void AMineFusesNearTheShipAndItsWarheadBurnsThroughArmour()
	{
		Fight.Launch(3, () => PlayerPrefs.SetInt("current_armor", 3));
		Player p = Fight.player;
		GameObject warhead = PlayScene.MakeEffect("Warhead");
		WarheadDOT dot = warhead.AddComponent<WarheadDOT>();
		// The warhead's 3 damage is dealt through armour, so the ship goes from 30 to 21.
		dot.radius = 4f; dot.duration = 1.6f; dot.damage = 3; dot.damageInterval = 0.5f;
		GameObject mine = PlayScene.MakeBullet("Mine", "gidrahbullet", "bullet");
		Bullet mb = mine.GetComponent<Bullet>();
		// The mine has no speed and a long life, so it waits until its fuse sets off the warhead.
		mb.bulletSpeed = 0f; mb.bulletDuration = 999f; mb.hitPrefab = warhead;
		PlayScene.Child(mine, "Pulse").AddComponent<MeshRenderer>();
		mine.AddComponent<Mine>().animateMaterials = new[] { PlayScene.Mat("Mine0"), PlayScene.Mat("Mine1") };
		// The fuse's radius of 3 leaves the mine alone at 6 units, and it fires once the mine is
		// moved to 2.5.
		mine.AddComponent<ProximityFuse>().radius = 3f;
		GameObject m = Spawn(mine, Fight.At(6, 0));
		m.GetComponent<Bullet>().Fire(0f, 0f);
		// Both effects get SelfDestructObject: the non-looping 0.5 s sparks are expected to go,
		// while the playing hum is expected to stay.
		GameObject spent = Spawn(PlayScene.MakeEffect("Sparks"), Fight.At(0, 20)), sounding = Spawn(PlayScene.MakeEffect("Hum"), Fight.At(0, 20));
		spent.GetComponent<ParticleSystem>().loop = false;
		spent.GetComponent<ParticleSystem>().duration = 0.5f;
		spent.AddComponent<SelfDestructObject>();
		sounding.GetComponent<AudioSource>().Play();
		sounding.AddComponent<SelfDestructObject>();
		Fight.Run(1f);
		Assert.True(m != null); // 6 away: the fuse waits
		m.transform.position = Fight.At(2.5f, 0);
		Fight.Run(1.7f);
		Assert.True(m == null);
		Assert.Equal(21, p.GetHP()); // 3 ticks of 3, armour 7 pierced
		Fight.Run(2f);
		Assert.Equal(21, p.GetHP()); // the warhead's burn is over
		Fight.Run(3f);
		Assert.True(spent == null);
		Assert.True(sounding != null);
	}
}
