/*
 * Drives a campaign planet from the shared Phases state. Start sets the approach speed from the
 * game mode, prewarms wave spawner prefabs and finds the BlastLight and Directional light objects.
 * Each frame, Update moves the planet and its markers upward toward the player during play,
 * cross-fades the two lights on asteroid levels, and in the end phases poses the planet and ramps
 * its overlay alpha. The first frame of the explode phase swaps the planet for fracture and
 * explosion prefabs. FixedUpdate animates the surface in every mode, scrolling textures on gas
 * planets or spinning the others.
 */
using UnityEngine;

public class Planet : MonoBehaviour {
	public GameObject planetExplosionPrefab;
	public bool gasPlanet;
	public bool cloudLayer;
	public bool bumpMap;
	public bool detailTexture;
	public float closingSpeed = 1.0f;
	public Transform fracturingPrefab;
	private float currentSpeed;
	private GameObject markers;
	private bool exploded;
	private Vector2 vec2;
	private Light blastLight;
	private Light mainLight;
	private ParticleSystem blastParticles;
	private Renderer myRenderer;

	void Awake() {
		myRenderer = GetComponent<Renderer>();
	}
	
	void Start () {
		if (Phases.gameMode == Phases.GAMEMODE_CAMPAIGN) {
		    currentSpeed = closingSpeed;
		} else {
			currentSpeed = 0;
		}

		Precache();
		blastLight = GameObject.Find("BlastLight").GetComponent<Light>();
		mainLight = GameObject.Find("Directional light").GetComponent<Light>();
		blastParticles = blastLight.GetComponent<ParticleSystem>();
		// These inspector flags are overwritten here from the material, so any values set
		// beforehand do not survive Start.
		bumpMap = myRenderer.material.HasProperty("_BumpMap");
		detailTexture = myRenderer.material.HasProperty("_Detail");
	}
	
	void Update () {
		// planet movement and rotation only happen in the campaign
		if (Phases.gameMode != Phases.GAMEMODE_CAMPAIGN) { return; }

		// show lighting on the asteroids level by ramping up the Directional light and the blast light
		if (Phases.gameMode == Phases.GAMEMODE_CAMPAIGN && Phases.levelType == Phases.LEVEL_TYPE_ASTEROIDS) {
			// After play ends, in any later phase except dead, the main light rises by 1 per
			// second up to 1 and the blast light fades to 0. Level 1 is excluded from both
			// branches.
			if (Phases.phase > Phases.PHASE_PLAY && Phases.phase != Phases.PHASE_DEAD && Phases.current_level != 1) {
				mainLight.intensity = Mathf.Min(1.0f, mainLight.intensity + Time.deltaTime);
				blastLight.intensity = Mathf.Max(0.0f, blastLight.intensity - Time.deltaTime);
				if (blastParticles.isPlaying) {
					blastParticles.Stop();
				}

			} else if (Phases.homeStretch && Phases.current_level != 1) {
				// During the home stretch the main light dims at 0.1 per second while the blast
				// light climbs 1 per second, capped at 8.
				mainLight.intensity = Mathf.Max(0.0f, mainLight.intensity - 0.1f * Time.deltaTime);
				blastLight.intensity = Mathf.Min(8.0f, blastLight.intensity += Time.deltaTime);
				if (!blastParticles.isPlaying) {
					blastParticles.Play();
				}
			}
		}

		if (Phases.phase == Phases.PHASE_PLAY) {
			// move toward the player
			transform.position += (Vector3.up * currentSpeed * Time.deltaTime);
			if (markers != null && Phases.levelType != Phases.LEVEL_TYPE_ASTEROIDS) {
				markers.transform.position += (Vector3.up * currentSpeed * Time.deltaTime);
			}
			// Above y = -600 the speed decays by 1 per second, so a closingSpeed of 1 stops the
			// planet about half a unit past that line. Below it the speed holds.
			if (transform.position.y > -600) {
				currentSpeed = Mathf.Max(0.0f, currentSpeed - Time.deltaTime);
			}
			
		} else if (Phases.phase == Phases.PHASE_END_DISTANCE) {
			// bring planet to an offset
			transform.position = Phases.PHASE_END_DISTANCE_Planet_position;
			transform.localRotation = Phases.PHASE_END_DISTANCE_Planet_rotation;
			transform.localScale = Phases.PHASE_END_DISTANCE_Planet_scale;
			
			// overlay shows through the same planet
			float alpha = Mathf.Lerp(-0.5f, 2, Phases.phaseStep);
			myRenderer.materials[1].SetFloat("_Alpha", alpha);

		} else if (Phases.phase == Phases.PHASE_END_EXPLODE) {
			// Continues the ramp from 2 to 50; at phaseStep 0.5 alpha is 26.
			float alpha = Mathf.Lerp(2, 50, Phases.phaseStep);
			myRenderer.materials[1].SetFloat("_Alpha", alpha);
			
			// blast apart the planet
			if (!exploded) {
				// spawn the fracturing prefab
				if (fracturingPrefab != null && PlayerPrefs.GetInt("ReduceDetail", 0) == 0) {
					// The referenced prefab gets the planet's first material before instancing, so
					// the copy uses that material. The whole step is skipped when the ReduceDetail
					// preference is nonzero.
					fracturingPrefab.GetComponent<FrakAndGo>().outerMaterialOverride = GetComponent<Renderer>().materials[0];
					Transform fracture = Instantiate(fracturingPrefab);
					fracture.transform.position = transform.position;
					// 25 * 0.5 gives a uniform scale of 12.5.
					fracture.transform.localScale = Vector3.one * 25 * 0.5f;
					fracture.transform.rotation = transform.rotation;
				}

				// create the small explosion prefab where the planet is
				GameObject explosion = Instantiate(planetExplosionPrefab);
				explosion.transform.position = transform.position;
				
				// turn off the planet
				myRenderer.enabled = false;
				
				exploded = true;
				Phases.exploded = true;
			}
		}

	}
	
	public float GetCurrentSpeed() { return currentSpeed; }
	
	void FixedUpdate() {
		// spin the planet
		Vector2 vec2 = myRenderer.material.GetTextureOffset("_MainTex");
		float x = vec2.x;
		x += 0.0003f;
		while (x >= 1) {
			x--;
		}
		if (gasPlanet) {
			vec2.Set(x, 0);
			myRenderer.material.SetTextureOffset("_MainTex", vec2);
			vec2.Set(x * 2, 0);
			myRenderer.material.SetTextureOffset("_InterpolatorTex", vec2);
			vec2.Set(x * 3, 0);
			myRenderer.material.SetTextureOffset("_SecondaryTex", vec2);
			
		} else if (cloudLayer) {
			// Other planets turn 4 degrees per second about local Y.
			transform.localRotation *= Quaternion.Euler(0, 4.0f * Time.fixedDeltaTime, 0);
			// Cloud planets also advance the third material's _Seed by 0.005 per second, so that
			// slot must exist.
			float seed = myRenderer.materials[2].GetFloat("_Seed");
			seed += 0.005f * Time.deltaTime;
			myRenderer.materials[2].SetFloat("_Seed", seed);
		
		} else {
			transform.localRotation *= Quaternion.Euler(0, 4.0f * Time.fixedDeltaTime, 0);
		}
	}
	
	// load-against-lag for tweening effects
	void Precache() {
		// for each wave group
		GameObject[] waveGroups = GameObject.FindGameObjectsWithTag("wave");
		
		// Instantiating and at once destroying each spawner prefab of every wave-tagged object
		// loads its assets before play, and the forced collection afterward clears the resulting
		// garbage. Each wave object must carry a Wave component.
		for (int i = 0; i < waveGroups.Length; i++) {
			// pre-create each spawned enemy type (to pre-load)
			Wave waveScript = waveGroups[i].GetComponent<Wave>();
			
			for (int j = 0; j < waveScript.spawners.Length; j++) {
				GameObject spawned = Instantiate(waveScript.spawners[j]);
				GameObject.Destroy(spawned);
			}
		}
		
		// force garbage collection...
		System.GC.Collect();
	}
}
