using System.Linq;
using UnityEngine;
using Xunit;

// Asteroids and debris, the planet approach and finale, on the play scene (Arena, in BossTests.cs).
public class WorldTests
{
	public WorldTests() { UnityHost.Reset(); }

	static T[] Under<T>(string parent) where T : Component { return GameObject.Find(parent).GetComponentsInChildren<T>(); }

	[Fact]
	public void AsteroidLevelRocksDriftBreakUnderFireIntoSmallerOnesAndDropSalvage()
	{
		Arena.Setup(3);
		Arena.Wave("WeakAsteroids5", PlayScene.Prefabs["Asteroid"]);
		// Only the prefab at the first placeholder's path carries a texture. Pool child 0 gets it
		// and child 1 has none.
		GameObject first = UnityHost.CreatePrefab("1_4");
		Texture skin = new Texture2D(4, 4);
		first.AddComponent<MeshRenderer>().sharedMaterial.SetTexture("_MainTex", skin);
		UnityHost.RegisterPrefab("Asteroid Assets/Asteroids Set 1/1/1_4", first);
		Arena.Start();
		// the backdrop pool: 60 tumbling rocks from the placeholders, tinted by the skybox's hint (level 3: "blue"), each keeping its own texture
		Transform pool = GameObject.Find("AsteroidPool").transform;
		Assert.Equal(60, pool.childCount);
		Assert.Equal("60_4(Clone)", pool.GetChild(59).name);
		Assert.All(pool.Cast<Transform>(), r => Assert.NotNull(r.GetComponent<TumbleRandomly>()));
		Assert.Null(pool.GetChild(0).GetComponent<EvasiveBackgroundoid>());
		Assert.Equal(new Color(0.125f, 0.125f, 1f), pool.GetChild(0).GetComponentInChildren<MeshRenderer>().sharedMaterial.GetColor("_TintColor"));
		Assert.Same(skin, pool.GetChild(0).GetComponentInChildren<MeshRenderer>().sharedMaterial.GetTexture("_MainTex"));
		Assert.Null(pool.GetChild(1).GetComponentInChildren<MeshRenderer>().sharedMaterial.GetTexture("_MainTex"));

		// the wave's rock enters upstream and drifts along the field
		Arena.Until(() => Under<Asteroid>("Asteroids").Length > 0, 1f);
		Asteroid rock = Under<Asteroid>("Asteroids")[0];
		// With 0 digits of precision this checks z rounds to 60.
		Assert.Equal(60f, rock.transform.position.z, 0);
		Arena.Run(1f);
		Assert.True(rock.transform.position.z < 59f);
		Assert.True(rock.GetComponent<Rigidbody>().velocity.z < -2f);

		// the player closes in firing: the rock breaks in two of the next size, awards the player and drops BigCash
		Transform p = Arena.player.transform;
		Vector3 at = Vector3.zero;
		// The loop runs at most 12 s and ends once the rock is destroyed; `at` keeps its last
		// position.
		for (float t = 0; t < 12f && rock; t += 0.1f)
		{
			at = rock.transform.position;
			Arena.Steer(at - p.position);
			Arena.Steer(at - p.position, true);
			UnityHost.Step(0.1f);
		}
		Arena.Steer(Vector3.zero);
		Arena.Steer(Vector3.zero, true);
		Assert.False(rock);
		Assert.Equal(1, Arena.player.GetAsteroids());
		Assert.Equal(40, Arena.player.GetScore());
		Asteroid[] halves = Under<Asteroid>("Asteroids");
		Assert.Equal(2, halves.Length);
		Assert.All(halves, h => { Assert.Equal(2, h.level); Assert.Equal(0.6f, h.transform.localScale.x, 3); Assert.True(Vector3.Distance(h.transform.position, at) < 3f); });
		GameObject cash = GameObject.Find("BigCash(Clone)");
		Assert.True(Vector3.Distance(cash.transform.position, at) < 3f);
		// Player and cash meet at a corner away from the rocks, so only the pickup is measured.
		p.position = cash.transform.position = new Vector3(-20, 0, -20);
		Arena.Run(0.2f);
		Assert.Equal(50, Arena.player.GetSalvage());

		// the next size down splits once more; the smallest breaks without splitting and drops TinyCash
		halves[0].DealDamage(99, 99);
		UnityHost.Step(0.1f);
		Asteroid smallest = Under<Asteroid>("Asteroids").First(a => a.level == 3);
		// One level-2 half is left, plus the two level-3 pieces from the split.
		Assert.Equal(3, Under<Asteroid>("Asteroids").Length);
		smallest.DealDamage(99, 99);
		UnityHost.Step(0.1f);
		// The smallest broke without splitting, leaving 2.
		Assert.Equal(2, Under<Asteroid>("Asteroids").Length);
		Assert.NotNull(GameObject.Find("TinyCash(Clone)"));
		// The original rock, one half and the smallest make 3.
		Assert.Equal(3, Arena.player.GetAsteroids());
		Assert.Empty(UnityHost.exceptions);
	}

	[Fact]
	public void PlanetLevelKeepsTwentyPlanetoidsAndFarRocksSlideOutOfTheCamerasWay()
	{
		Arena.Setup(2);
		PlayScene.Extras.Add(() => new GameObject("AsteroidField").AddComponent<AsteroidField>().prefabs = new[] { Resources.Load("Asteroid Assets/Asteroids Set 1/7/7_4") as GameObject, Resources.Load("Asteroid Assets/Asteroids Set 1/8/8_4") as GameObject });
		Arena.Start();
		Transform pool = GameObject.Find("AsteroidPool").transform;
		Assert.Equal("1_3(Clone)", pool.GetChild(0).name);
		Assert.All(pool.Cast<Transform>(), r => Assert.NotNull(r.GetComponent<EvasiveBackgroundoid>()));
		// this level's roll (three in four) rings them round the descent at most 115 out (some slide aside from the camera); the rest lie farther
		Assert.All(pool.Cast<Transform>(), r => Assert.InRange(new Vector3(r.localPosition.x, 0, r.localPosition.z).magnitude, 0f, 116f));
		// the distant field: a tumbling ring of 90 rocks 800 to 1800 out, from each of its prefabs
		Transform field = GameObject.Find("AsteroidField").transform;
		Assert.Equal(90, field.childCount);
		Assert.Contains(field.Cast<Transform>(), r => r.name == "7_4(Clone)");
		Assert.Contains(field.Cast<Transform>(), r => r.name == "8_4(Clone)");
		Assert.All(field.Cast<Transform>(), r => { Assert.InRange(new Vector3(r.localPosition.x, 0, r.localPosition.z).magnitude, 800f, 1800f); Assert.NotNull(r.GetComponent<TumbleRandomly>()); });
		Arena.Until(() => Under<Planetoid>("Asteroids").Length == 20, 7f);
		Arena.Run(1f);
		Planetoid[] rocks = Under<Planetoid>("Asteroids");
		Assert.Equal(20, rocks.Length);
		Assert.All(rocks, r => Assert.NotNull(r.transform.Find("Model").GetComponent<MeshFilter>().sharedMesh));
		// a planetoid survives one hit and breaks on the second
		Assert.False(rocks[0].DealDamage(1, 0));
		Assert.True(rocks[0].DealDamage(1, 0));
		UnityHost.Step(0.1f);
		// A destroyed object tests false after the frame ends.
		Assert.False(rocks[0]);
		// a far rock the camera comes upon slides out of its way
		Transform cam = Camera.main.transform;
		Transform far = pool.GetChild(0);
		far.position = cam.position + new Vector3(5, -5, 0);
		Arena.Run(1f);
		// The rock started about 7 units from the camera.
		Assert.True(Vector3.Distance(far.position, cam.position) > 35f);
		Assert.Empty(UnityHost.exceptions);
	}

	[Fact]
	public void HomeStretchShockWaveDimsTheLightsAndLaunchesPenetratorsAndRocksNoLongerComeRound()
	{
		Arena.Setup(3);
		Arena.Wave("WeakAsteroids5", PlayScene.Prefabs["Asteroid"]);
		GameObject penetrator = PlayScene.Prefabs["Penetrator"];
		Arena.Start();
		Light blastLight = GameObject.Find("BlastLight").GetComponent<Light>();
		Light sun = GameObject.Find("Directional light").GetComponent<Light>();
		float daylight = sun.intensity;
		Arena.Until(() => Under<Asteroid>("Asteroids").Length > 0, 1f);
		Asteroid rock = Under<Asteroid>("Asteroids")[0];
		// before the home stretch a rock that drifts out comes round again upstream
		rock.transform.position = new Vector3(0, 0, -61);
		Arena.Run(0.1f);
		// The rock reappears back at z = 60.
		Assert.Equal(60f, rock.transform.position.z, 0);
		Assert.False(GameObject.Find("ShockScroll").GetComponent<Renderer>().enabled);

		Arena.Approach(1060f);
		Arena.Run(0.2f);
		Assert.True(Phases.homeStretch);
		Assert.Equal("PLANETARY DEBRIS", GameObject.Find("AlertText").GetComponent<TextMesh>().text);
		Arena.Run(3f);
		Transform debris = GameObject.Find("Penetrators").transform.GetChild(0);
		Vector3 launched = debris.position;
		Arena.Run(0.5f);
		Assert.True(Vector3.Distance(debris.position, launched) > 3f);	// pushed across the playfield, faster than the rocks drift
		Assert.True(blastLight.enabled && blastLight.intensity > 2f);
		Assert.True(sun.intensity < daylight);
		Assert.True(GameObject.Find("ShockScroll").GetComponent<Renderer>().enabled);
		Assert.True(GameObject.Find("WaveSound").GetComponent<AudioSource>().isPlaying);
		// now a rock that drifts out is gone for good
		rock.transform.position = new Vector3(0, 0, -61);
		Arena.Run(0.1f);
		Assert.False(rock);
		// debris that strikes the player hurts through its armour
		int hp = Arena.player.GetHP();
		UnityEngine.Object.Instantiate(penetrator).transform.position = Arena.player.transform.position;
		Arena.Run(0.1f);
		Assert.Equal(hp - 20, Arena.player.GetHP());
		// one strike in four bursts into a MeteorSmart, which meets the ship in the next physics step of the frame (20 fps)
		for (int i = 0; i < 12 && !GameObject.Find("MeteorSmart(Clone)"); i++)
		{
			UnityEngine.Object.Instantiate(penetrator).transform.position = Arena.player.transform.position;
			Arena.Run(0.05f, 0.05f);
		}
		Assert.NotNull(GameObject.Find("MeteorSmart(Clone)"));
		// its smart blast breaks the rocks it reaches in an asteroid level
		Asteroid target = Under<Asteroid>("Asteroids")[0];
		int broken = Arena.player.GetAsteroids();
		// Placed one unit beside the target so the blast reaches it.
		UnityEngine.Object.Instantiate(penetrator.GetComponent<Penetrator>().smartPrefab, target.transform.position + Vector3.right, Quaternion.identity);
		Arena.Run(1f);
		Assert.False(target);
		Assert.True(Arena.player.GetAsteroids() > broken);
		Assert.Empty(UnityHost.exceptions);
	}

	[Fact]
	public void MeteorFragmentsLaunchFromTheirPoolAndPutThemselvesAway()
	{
		Arena.Setup(3);
		GameObject frag = UnityHost.CreatePrefab("Fragment");
		frag.AddComponent<MeshRenderer>();
		frag.AddComponent<Rigidbody>().useGravity = false;
		frag.AddComponent<MeteorFragment>().lifetime = 1.5f;
		MeteorFragments meteor = null;
		PlayScene.Extras.Add(() =>
		{
			meteor = new GameObject("Meteor").AddComponent<MeteorFragments>();
			meteor.fragmentPrefab = frag;
			meteor.capacity = 6;
		});
		Arena.Start();
		Transform pool = GameObject.Find("Fragments").transform;
		Assert.Equal(6, pool.childCount);
		Assert.All(pool.Cast<Transform>(), f => Assert.False(f.gameObject.activeSelf));
		Vector3 point = new Vector3(3, 0, 4);
		meteor.Launch(point, Vector3.forward * 10f);
		Assert.All(pool.Cast<Transform>(), f => { Assert.True(f.gameObject.activeSelf); Assert.Equal(point, f.position); });
		Arena.Run(0.5f);
		Assert.All(pool.Cast<Transform>(), f => Assert.True(Vector3.Distance(f.position, point) > 1f));
		Arena.Run(1.2f);
		Assert.All(pool.Cast<Transform>(), f => Assert.False(f.gameObject.activeSelf));
		Assert.Empty(UnityHost.exceptions);
	}

	[Fact]
	public void PlanetClosesInUnderItsMarkersThenTheHeckaBombFracturesItWithItsOuterMaterial()
	{
		Arena.Setup(6);	// planets.xml's third planet: a cloudy one
		Arena.Start();
		Transform planet = GameObject.Find("Planet").transform;
		Renderer surface = planet.GetComponent<Renderer>();
		Transform halo = GameObject.Find("Halo").transform;
		Transform edges = GameObject.Find("TrajectoryEdges").transform;
		Assert.Null(GameObject.Find("DeadWorldPivot"));	// only level 1 keeps the dead world
		Assert.StartsWith("CloudLayer", surface.materials[2].name);
		Assert.Equal(19, edges.childCount);	// altitude markers every 25, 50 then 100 down to 500 above the planet
		Assert.True(GameObject.Find("PlayfieldEdgePivot"));

		// the approach: the planet rises at its closing speed, spins, its clouds drift; the halo faces the camera
		float y = planet.position.y;
		float seed = surface.materials[2].GetFloat("_Seed");
		Quaternion spin = planet.localRotation;
		Vector2 sun = GameObject.Find("Sun_Yellow").GetComponent<Renderer>().material.mainTextureOffset;
		Transform nebula = GameObject.Find("Skybox Camera/Nebula").transform;
		float turn = nebula.localEulerAngles.z;
		Arena.Run(2f);
		// Over 2 s this is a rise of roughly 10 to 12 per second.
		Assert.InRange(planet.position.y - y, 20f, 24f);
		Assert.True(surface.materials[2].GetFloat("_Seed") > seed + 0.008f);
		Assert.NotEqual(spin, planet.localRotation);
		Assert.NotEqual(sun, GameObject.Find("Sun_Yellow").GetComponent<Renderer>().material.mainTextureOffset);
		Assert.True(Vector3.Dot(halo.forward, (Camera.main.transform.position - halo.position).normalized) > 0.999f);
		// A turn of about 10 degrees over the 2 s.
		Assert.InRange(nebula.localEulerAngles.z - turn, 9.5f, 10.5f);	// the nebula turns slowly

		// in range: the markers it has passed are gone; the HeckaBomb faces the pan, then the planet shatters
		Arena.Approach(1090f);
		Arena.Run(0.5f);
		Assert.Equal(Phases.PHASE_END_PREP, Phases.phase);
		// Some markers are gone, but not all 19.
		Assert.InRange(edges.childCount, 1, 18);
		Assert.All(edges.Cast<Transform>(), m => Assert.True(m.position.y > planet.position.y));
		Arena.Until(() => Phases.phase == Phases.PHASE_END_PAN, 6f);
		Arena.Run(0.5f);
		Assert.NotNull(GameObject.Find("HeckaBomb(Clone)"));
		Arena.Until(() => Phases.phase == Phases.PHASE_END_DISTANCE, 3f);
		Arena.Run(0.2f);
		Assert.Null(GameObject.Find("HeckaBomb(Clone)"));
		// The planet stays pinned at the fixed end position.
		Assert.Equal(Phases.PHASE_END_DISTANCE_Planet_position, planet.position);
		Arena.Until(() => Phases.phase == Phases.PHASE_END_EXPLODE, 3f);
		Arena.Run(0.3f);
		GameObject frak = GameObject.Find("PlanetFracture(Clone)");
		Assert.True(Phases.exploded);
		Assert.False(surface.enabled);
		Assert.NotNull(GameObject.Find("PlanetExplosion(Clone)"));
		Assert.Same(frak.transform, Camera.main.GetComponent<SunShafts>().sunTransform);
		// Starting distances, so the later check measures how far each chunk moved.
		float[] spread = frak.transform.Cast<Transform>().Select(c => Vector3.Distance(c.position, frak.transform.position)).ToArray();
		Assert.All(frak.transform.Cast<Transform>(), c =>
		{
			Assert.Same(surface.materials[0], c.GetComponent<Renderer>().sharedMaterial);
			Assert.StartsWith("Inner", c.GetComponent<Renderer>().materials[1].name);
		});
		// the chunks fly apart with sparks, and embers after 1.5 s; the halo swells and fades
		Assert.All(frak.transform.Cast<Transform>(), c => Assert.NotNull(c.Find("ChunkSparks(Clone)")));
		float haloScale = halo.localScale.x;
		Arena.Run(1f);
		// About 1.3 s have passed, before the 1.5 s embers appear.
		Assert.Null(frak.transform.GetChild(0).Find("ChunkEmbers(Clone)"));
		Assert.All(frak.transform.Cast<Transform>().Select((c, i) => Vector3.Distance(c.position, frak.transform.position) - spread[i]), d => Assert.True(d > 1f));
		Assert.True(halo.localScale.x > haloScale + 5f);
		Assert.True(halo.GetComponent<Renderer>().sharedMaterial.GetColor("_TintColor").a < 0.9f);
		Arena.Run(0.3f);
		// At 1.6 s the embers are on every chunk.
		Assert.All(frak.transform.Cast<Transform>(), c => Assert.NotNull(c.Find("ChunkEmbers(Clone)")));
		Assert.Empty(UnityHost.exceptions);
	}

	[Fact]
	public void SaucerLevelFogGathersAndFlashesWithLightningThenClearsAfterPlay()
	{
		Arena.Setup(9);
		Arena.Start();
		GameObject fog = GameObject.Find("Fog");
		Assert.Equal("effect", fog.tag);
		Material[] sheets = fog.GetComponentsInChildren<FogElement>().Select(f => f.GetComponent<Renderer>().sharedMaterial).ToArray();
		// thick while the planet is far (the saucer level's 0.13, thinning as it nears); lightning while it is below 750
		Assert.All(sheets, m => Assert.Equal(0.13f * 1600f / 1700f, m.GetColor("_TintColor").a, 2));
		// A red channel above 0.9 marks a lightning flash.
		Arena.Until(() => sheets.Any(m => m.GetColor("_TintColor").r > 0.9f), 3f);
		Assert.Null(GameObject.Find("LightningFlasher"));
		Arena.Approach(1110f);
		Arena.Run(0.3f);
		Assert.Equal(Phases.PHASE_END_SWEEP, Phases.phase);
		Arena.Run(2f);
		Assert.All(sheets, m => Assert.Equal(0f, m.GetColor("_TintColor").a));
		Assert.Empty(UnityHost.exceptions);
	}
}
