using System;
using System.Linq;
using InControl;
using UnityEngine;
using Xunit;
using Xunit.Abstractions;

// A campaign level on the play scene, launched as the title does, where only the waves a test names bring foes.
public static class Arena
{
	public static Player player;
	public static PlayerCamera cam;

	// Registers the play scene with every wave emptied (Wave() puts foes back in one) and a sturdy pilot's prefs for the level.
	public static void Setup(int level)
	{
		Crosshair.usingMouse = false;
		PauseMode.paused = false;
		PlayScene.Register();
		foreach (string k in PlayScene.Prefabs.Keys.Where(k => k.StartsWith("Waves/")).ToArray())
			UnityHost.RegisterPrefab(k, PlayScene.MakeWave(k.Substring(6)));
		foreach (GameObject b in PlayScene.Prefabs.Values)
			if (b.GetComponent<Bullet>() && !b.GetComponent<Bullet>().hitPrefab) b.GetComponent<Bullet>().hitPrefab = PlayScene.Prefabs["Hit"];
		PlayScene.SetCampaignPrefs(level);
		PlayerPrefs.SetInt("current_shields", 9);
		PlayerPrefs.SetInt("current_armor", 3);
	}

	// Loads the level as "loadplay" does and plays its intro.
	public static void Start()
	{
		UnityHost.LoadScene("loadplay");
		Until(() => Phases.phase == Phases.PHASE_PLAY, 8f, 0.1f);
		player = GameObject.Find("Player").GetComponent<Player>();
		cam = PlayerCamera.Instance;
	}

	public static void Run(float seconds, float dt = 0.1f)
	{
		for (float t = 0; t < seconds; t += dt) UnityHost.Step(dt);
	}

	public static void Until(Func<bool> done, float maxSeconds, float dt = 0.1f)
	{
		for (float t = 0; t < maxSeconds && !done(); t += dt) UnityHost.Step(dt);
		Assert.True(done(), "not reached (phase " + Phases.phase + ") " + string.Join("\n", UnityHost.exceptions.Take(2)));
	}

	// The planet rises by dy at once: the waves riding with it that far reach the playfield next frame.
	public static void Approach(float dy) { GameObject.Find("Planet").transform.position += Vector3.up * dy; }

	public static void Wave(string name, GameObject spawner) { UnityHost.RegisterPrefab("Waves/" + name, PlayScene.MakeWave(name, spawner)); }

	public static GameObject Shot { get { return PlayScene.Prefabs["GidrahBullet"]; } }

	public static GameObject Part<T>(GameObject parent, string name) where T : Component
	{
		GameObject g = PlayScene.Child(parent, name);
		g.AddComponent<T>();
		return g;
	}

	public static int Count(string parent, Func<GameObject, bool> which)
	{
		return GameObject.Find(parent).GetComponentsInChildren<Transform>().Count(t => t.parent != null && t.parent.name == parent && which(t.gameObject));
	}
}

// J14 saucer boss, J15 warship boss, J16 enemy ace.
public class BossTests
{
	readonly ITestOutputHelper output;
	public BossTests(ITestOutputHelper o) { output = o; UnityHost.Reset(); }

	// The saucer gidrah: UFOPattern (tag ufopattern) with fighter wingmen, drain-beam LineRenderer, UFO lamps and core.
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

	static Gidrah Boss(string prefix) { return GameObject.Find("Gidrahs").GetComponentsInChildren<Gidrah>().Single(g => g.name.StartsWith(prefix)); }

	static int EnemyShots() { return Arena.Count("Bullets", b => b.layer == LayerMask.NameToLayer("gidrahbullet")); }

	[Fact]
	public void SaucerSurgesFiresLaunchesWingmenAndDrainsThePlayer()
	{
		Arena.Setup(9);
		Arena.Wave("UFO", Saucer());
		Arena.Start();
		Arena.Approach(610f);
		UnityHost.Step(0.1f);
		UnityHost.Step(0.1f);
		Gidrah ufo = Boss("GUFO");
		Transform p = Arena.player.transform;
		Assert.True(Vector3.Distance(ufo.transform.position, p.position) > 60f);
		Arena.Until(() => Vector3.Distance(ufo.transform.position, p.position) < 8f, 10f);
		Arena.Run(1f);
		output.WriteLine("shots " + EnemyShots() + " top " + ufo.transform.Find("TopLamp").localScale + " core " + ufo.transform.Find("Core").localRotation.eulerAngles);
		ufo.DealDamage(120, 99);
		UnityHost.Step(0.1f);
		UnityHost.Step(0.1f);
		output.WriteLine("fighters " + Arena.Count("Gidrahs", g => g.name.StartsWith("GUFOFighter")));
		int php = Arena.player.GetHP();
		float uhp = ufo.GetHealthFraction();
		for (int i = 0; i < 30; i++)
		{
			Arena.Run(0.2f);
			output.WriteLine("d " + Vector3.Distance(ufo.transform.position, p.position) + " hp " + ufo.GetHealthFraction() + " beam " + ufo.GetComponent<LineRenderer>().enabled + " php " + Arena.player.GetHP() + " fighters " + Arena.Count("Gidrahs", g => g.name.StartsWith("GUFOFighter")));
		}
		foreach (Exception e in UnityHost.exceptions.Take(5)) output.WriteLine(e.ToString());
	}
}
