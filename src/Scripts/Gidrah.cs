/*
 * Runs one enemy from spawn to destruction. Start builds its Health (HP scaled by
 * Phases.difficulty, swapped for duel HP in duel mode) and either attaches a motion Pattern at
 * once or first plays a launch from a warship tube. Update then ticks timers, animates the launch
 * or a death, keeps the unit on the flat play plane, lifts it near a warship and drives the
 * pattern. Hits arrive through OnTriggerEnter or OnCollisionEnter and go to DealDamage, then to
 * Health, and on a kill to Die. Die either starts a spin-out animation, explodes at once, or marks
 * the unit dead for a timed debris burn. Explode drops pickups, spawns effects and destroys the
 * pattern and the unit.
 */
using System;
using UnityEngine;
using System.Collections.Generic;

public class Gidrah : MonoBehaviour, Hittable {
	public bool allowSpawnEffect = true;
	/// <summary>
	/// Shared by every instance. It adds the raw damage of each hit that gets past the
	/// vulnerability and shield checks, before Health applies armor.
	/// </summary>
	public static int damageReceived = 0;
	// Enemy's HP
	public int initialHP;
	// Enemy's armor
	public int initialArmor;
	// Enemy's HP in duel mode
	public int initialDuelHP;

	/// <summary>
	/// Copied into vulnerable in Start. SetVulnerable can change it later.
	/// </summary>
	public bool spawnsInvulnerable = false;
	// Whether we're launching from a warship
	public bool warshipLaunch;
	// What the enemy emits when hit
	public Transform hitPrefab;
	// What the enemy emits when exploded
	public GameObject explodePrefab;
	// Motion pattern to move the enemy around
	public GameObject patternPrefab;
	// Not necessarily defined -- if we want to spawn enemies as they die, we'll
	// need a way to attach them to the model at a given vertex
	public string flareAttachmentNode;
	// Apply a single flare after a short delay once health drops low,
	// instead of flaring as damage accumulates.
	public bool delayFlareApplication = false;
	// Damage prefab to instantiate and attach to the model
	public GameObject flarePrefab;
	/// <summary>
	/// Also picks the death path. Without it (or with rareSpinOut), a death that isn't a spin-out
	/// explodes at once. With it, the unit burns for two seconds of debris first.
	/// </summary>
	public GameObject blastPrefab;
	// Something bigger than salvagePrefab we can drop
	public GameObject uniqueDropPrefab;
	// Something to squirt out the top of us when we blow
	public GameObject squirtDropPrefab;
	// Debris to squirt off us when we blow
	public GameObject debrisPrefab;
	// Flaming effect
	public GameObject flamingPrefab;
	// allow this drop to be special to the campaign?
	public bool campaignDropOnly;
	// does this guy grant a cheevo on death?
	public string grantsAchievement = null;
	// does this guy grant bonus points on death?
	public int specialScore;
	public bool grantsOnStrike;
	// does this guy have a special bag of tricks?
	public bool smartCountermeasure;

	/// <summary>
	/// Added to the global Phases.difficulty on every call to Die. This raises the starting HP of
	/// units whose Start runs afterwards.
	/// </summary>
	public float difficultyBumpOnDie = 0f;

	// Death mode
	public bool spinOut = false;
	/// <summary>
	/// In Start, gives a 25% chance (Random.value &gt;= .75) of turning spinOut on with a random
	/// death mode.
	/// </summary>
	public bool rareSpinOut = false;
	// Shatter mode
	public Transform fracturedPrefab;
	/// <summary>
	/// Death modes 1–5. Units that aren't rareSpinOut keep SPIRAL. DEBRIS has no Update case
	/// because Die explodes it immediately.
	/// </summary>
	private const int DEATHMODE_SPIRAL = 1;
	private const int DEATHMODE_DEBRIS = 2;
	private const int DEATHMODE_SPIN = 3;
	private const int DEATHMODE_SPARKS = 4;
	private const int DEATHMODE_RISER = 5;
	private Transform flareNode;
	private Vector3[] vertices;
	private int flaresEmitted = 0;
	private bool flareCountdown = false;
	private float flareTick;
	/// <summary>
	/// 1 is the "not yet triggered" sentinel for the delayed flare. The large absolute value keeps
	/// the 25 HP gap rule from blocking the first flare.
	/// </summary>
	private float lastFlareHealth = 1f;
	private float lastFlareHealthAbsolute = 999999f;
	private Health health;
	private Pattern pattern;
	private Transform patternStartupOverride;
	private float shieldAudioCooldown = 0f;
	private bool vulnerable = true;
	private float frozenTime;
	private Gidrah myLeader;
	private int formationIndex;
	private float spinOutSpeed;
	private float spinOutAngle;
	private float spinOutRange;
	/// <summary>
	/// Used only by SPARKS: the forward direction frozen at death.
	/// </summary>
	private Vector3 spinOutVector = Vector3.zero;
	private float spinOutSign;
	private int deathmode = DEATHMODE_SPIRAL;
	private bool droppedPickup;
	private Player playerLogic;
	private PlayerCamera cameraLogic;
	private float squirtTick;
	private List<GameObject> dummyGOL = new List<GameObject>();
	private bool spawned = false;
	/// <summary>
	/// Scratch vector reused by Update and the spawn helpers. Its value doesn't carry meaning
	/// between uses.
	/// </summary>
	private Vector3 vec3 = Vector3.zero;
	private Vector2 vec2 = Vector2.zero;
	private bool outOfBounds = false;
	private float blastStep;
	private bool dead;
	private Transform explosionNode;
	private bool hasDamageLayer;
	private float warshipLaunchPhase = 0f;
	/// <summary>
	/// World-unit distance from the warship's collider bounds within which units are lifted and
	/// rolled.
	/// </summary>
	private const float warshipSkirt = 5f;
	private Vector3 baseScale;
	private Vector3 launchScale;
	private Vector3 basePosn;
	/// <summary>
	/// Runs from 0 to 1 during a warship launch. Otherwise Update decays it by 1 per second toward
	/// 0, and it damps the skirt lift. At its default of 2, SmoothStep clamps and the lift is 0
	/// until it has decayed below 1.
	/// </summary>
	private float launchLerp = 2f;
	private PublicPrefabs publicPrefabs;
	private AudioSource myAudio;

	void Start() {
		myAudio = GetComponent<AudioSource>();
		playerLogic = GameObject.Find("Player").GetComponent<Player>();
		cameraLogic = GameObject.Find("Main Camera").GetComponent<PlayerCamera>();
		dead = false;
		blastStep = 0;
		publicPrefabs = Camera.main.GetComponent<PublicPrefabs>();

		if (rareSpinOut && UnityEngine.Random.value >= .75f) {
			spinOut = true;
			// Maps the random value onto modes 1..5, e.g. 0.5 gives 1 + 2 = 3 (SPIN).
			deathmode = 1 + Mathf.FloorToInt(UnityEngine.Random.value * 5f);
		}

		// Adjust HP according to game mode
		if(Phases.gameMode == Phases.GAMEMODE_DUEL) {
			// Overwriting initialHP means scoring and the shatter check later see the duel value
			// too.
			initialHP = initialDuelHP;
		}

		if(health == null) {
			// Keeps an existing Health. Example: difficulty 1.5 and initialHP 40 give 60 HP, with
			// the cast truncating any fraction.
			health = new Health((int)(Phases.difficulty * initialHP), initialArmor);
		}

		spinOutSign = UnityEngine.Random.value >= .5f ? 1 : -1;

		if (!warshipLaunch) {
			StartPattern();
		} else {
			baseScale = transform.localScale;

			// Picks one of two launch tubes 50/50, starts at half scale and sets launchLerp to 0
			// so Update plays the launch.
			Gidrah ship = cameraLogic.GetWarship();
			string launchTube = "!mount_shoot_5";

			if (UnityEngine.Random.value >= .5f) {
				launchTube = "!mount_shoot_6";
			}

			Transform launchNode = ship.
				transform.
				FindChild("WarshipPrefab").
				FindChild("Warship").
				FindChild(launchTube);
				
			transform.position = launchNode.position;
			transform.rotation = ship.transform.rotation;
			transform.localScale = baseScale * .5f;
			launchScale = transform.localScale;
			launchLerp = 0f;
			basePosn = transform.position;
		}

		// Set up damage prefab on our meat
		if(flareAttachmentNode != null && flarePrefab != null) {
			// Searches depth-first below this transform. A second material on the node is treated
			// as a damage overlay whose _Alpha Update drives.
			flareNode = FindChildGameObject(transform, flareAttachmentNode).transform;
			if(flareNode.GetComponent<Renderer>().materials.Length > 1) {
				hasDamageLayer = true;
			}
		}

		if (spawnsInvulnerable) {
			vulnerable = false;
		}

		if (playerLogic == null) {
			playerLogic = GameObject.Find("Player").GetComponent<Player>();
		}

		// Unparented units are gathered under the scene object "Gidrahs".
		if(transform.parent == null) {
			transform.parent = GameObject.Find("Gidrahs").transform;
		}
	}

	/// <summary>
	/// Creates the pattern object under "Patterns". Wingman data must be applied before
	/// InitialPosition. A startup override is then applied and snapped to.
	/// </summary>
	void StartPattern() {
		GameObject go = GameObject.Instantiate(patternPrefab);
		go.transform.parent = GameObject.Find("Patterns").transform;
		pattern = go.GetComponent<Pattern>();
		if(myLeader != null) {
			pattern.SetWingMan(myLeader, formationIndex);
		}
		pattern.InitialPosition(transform);

		if(patternStartupOverride != null) {
			pattern.OverrideStartup(patternStartupOverride);

			// forcibly snap to it to prevent visible jitter
			transform.position = patternStartupOverride.position;
			transform.localRotation = patternStartupOverride.localRotation;

			// Cleared so the override applies only once.
			patternStartupOverride = null;
		}
	}

	/// <summary>
	/// Order matters here. Launch and dead spin-out branches end the frame early or skip pattern
	/// movement. The final launchLerp decay runs only when no early return happens.
	/// </summary>
	void Update() {
		if(frozenTime > 0) {
			frozenTime -= Time.deltaTime;
		}

		// Before the play phase nothing else runs, including the one-time spawn effect.
		if (Phases.phase < Phases.PHASE_PLAY) {
			return;
		}

		// Set by MaybeSpawnFlare in delayed mode. The flare appears one second later.
		if (flareCountdown) {
			flareTick -= Time.deltaTime;
			if(flareTick <= 0) {
				flareCountdown = false;
				SpawnFlare();
			}
		}

		if (warshipLaunch) {
			// If play ends mid-launch, the unit is removed without exploding.
			if(Phases.phase != Phases.PHASE_PLAY) {
				Destroy(gameObject);
				return;
			}
			// Forward speed 20*(1-s) falls to 0, height eases from the tube to 0, and scale
			// reaches full size at lerp 0.5. At 0.3 per second the launch takes about 3.3 seconds,
			// then a new pattern takes over from the current transform.
			float lerp = Mathf.SmoothStep(0f, 1f, launchLerp);
			transform.position += transform.forward.normalized * (20f - 20f * lerp) * Time.smoothDeltaTime;
			vec3 = transform.position;
			vec3.Set(transform.position.x,
			         Mathf.SmoothStep(basePosn.y, 0f, lerp),
			         transform.position.z);
			transform.position = vec3;

			transform.localScale = Vector3.Lerp(launchScale, baseScale, lerp*2);
			launchLerp += .3f * Time.smoothDeltaTime;
			if (launchLerp >= 1f) {
				warshipLaunch = false;

				Vector3 pos = transform.position;
				Vector3 rot = transform.rotation.eulerAngles;
				GameObject go = GameObject.Instantiate(patternPrefab);
				go.transform.parent = GameObject.Find("Patterns").transform;
				pattern = go.GetComponent<Pattern>();
				pattern.OverrideStartup(transform);
			}
			return;
		} else if (dead) {
			if (spinOut) {
				// Past the play phase, dying units explode at once instead of animating.
				if(Phases.phase > Phases.PHASE_PLAY) {
					Explode();
					return;
				}
				// Die with style
				switch(deathmode) {
				// Moves up to spinOutSpeed along forward each frame. It turns toward a point
				// circling at radius 2 and sinking by spinOutRange. It explodes once it is 25–125
				// units below the player, with the threshold rerolled every frame.
				case DEATHMODE_SPIRAL:
					// naive death spiral
					transform.
						position = Vector3.MoveTowards(transform.position, 
					                               transform.position + transform.forward, 
				                                   spinOutSpeed);
					vec3 = transform.position +
						Vector3.right * 2f * Mathf.Sin(spinOutAngle) +
						Vector3.forward * 2f * Mathf.Cos(spinOutAngle) +
						Vector3.down * spinOutRange;
					transform.rotation = Quaternion.RotateTowards(
						transform.localRotation,
						Quaternion.LookRotation(vec3 - transform.position),
						270f * Time.deltaTime);
					spinOutRange += 5f*Time.deltaTime;
					spinOutAngle += spinOutSign * Time.deltaTime;
					spinOutSpeed = Mathf.Min(15f, spinOutSpeed + Time.deltaTime);
					if (blastPrefab != null && UnityEngine.Random.value > .95f) {
						SpawnFlare();
						SpawnBlast();
					}
					if(playerLogic.transform.position.y - transform.position.y > 25f + 100f * UnityEngine.Random.value) {
						Explode();
					}
					break;
				// Starts at the pattern's speed, capped at twice pattern.maxSpeed. spinOutRange
				// starts at 0.1 and grows by 1 per second, so it explodes after about 0.9 seconds,
				// or earlier at a 1% chance per frame.
				case DEATHMODE_SPIN:
					// Natural death spiral
					transform.position = Vector3.MoveTowards(transform.position,
					                                         transform.position + transform.forward,
					                                         spinOutSpeed * Time.deltaTime);
					vec3 = transform.position +
						Vector3.right * 2f * Mathf.Sin(spinOutAngle) +
							Vector3.forward * 2f * Mathf.Cos(spinOutAngle);
					transform.rotation = Quaternion.RotateTowards(
						transform.localRotation,
						Quaternion.LookRotation(vec3 - transform.position),
						270f * Time.deltaTime);
					spinOutRange += Time.deltaTime;
					spinOutAngle += spinOutSign * Time.deltaTime;		
					spinOutSpeed = Mathf.Min(pattern.maxSpeed * 2f, spinOutSpeed + Time.deltaTime);
					if (blastPrefab != null && UnityEngine.Random.value > .95f) {
						SpawnFlare();
						SpawnBlast();
					}
					if (spinOutRange > 1f || UnityEngine.Random.value > .99f) {
						Explode();
					}
					break;
				// Drifts along the frozen forward vector while the speed lerps toward 0.
				// spinOutRange starts random in 0–1, so it explodes after 0.5–1.5 seconds.
				case DEATHMODE_SPARKS:
					// Burn up in the atmosphere
					transform.position = Vector3.MoveTowards(transform.position, 
					                                         transform.position + spinOutVector,
					                                         spinOutSpeed * Time.deltaTime);
					vec3 = transform.position +
						Vector3.right * 2f * Mathf.Sin(spinOutAngle) +
							Vector3.forward * 2f * Mathf.Cos(spinOutAngle);
					transform.rotation = Quaternion.RotateTowards(
						transform.localRotation,
						Quaternion.LookRotation(vec3 - transform.position),
						270f * Time.deltaTime);
					spinOutSpeed = Mathf.Lerp(spinOutSpeed, 0f, Time.deltaTime);
					spinOutAngle += spinOutSign * Time.deltaTime;
					spinOutRange += Time.deltaTime;
					if(spinOutRange > 1.5f) {
						Explode();
					}
					break;
				// The aim point rises by spinOutRange, and turn rate and circling scale with
				// speed, which is capped at 5. It explodes when the height difference from the
				// player exceeds 10–20.
				case DEATHMODE_RISER:
					// Rocket up into the heavens
					transform.position = Vector3.MoveTowards(transform.position,
					                                             transform.position + transform.forward,
					                                             spinOutSpeed);
					vec3 = transform.position +
						Vector3.right * 2f * Mathf.Sin(spinOutAngle) +
						Vector3.forward * 2f * Mathf.Cos(spinOutAngle) +
						Vector3.up * spinOutRange;
					transform.rotation = Quaternion.RotateTowards(
						transform.localRotation,
						Quaternion.LookRotation(vec3 - transform.position),
						Mathf.Max(1f, spinOutSpeed) * 270f * Time.deltaTime);
					spinOutRange += 2.5f*Time.deltaTime;
					spinOutAngle += spinOutSign * Time.deltaTime * Mathf.Max(1f, spinOutSpeed);
					spinOutSpeed = Mathf.Min(5f, spinOutSpeed + Time.deltaTime*.33f);
					if (blastPrefab != null && UnityEngine.Random.value > .95f) {
						SpawnFlare();
						SpawnBlast();
					}
					if(Mathf.Abs(playerLogic.transform.position.y - transform.position.y) > 10f + 10f * UnityEngine.Random.value) {
						Explode();
					}
					break;
				}
			} else if(!rareSpinOut && blastPrefab != null) {
				// Death by debris
				blastStep += Time.smoothDeltaTime;
				float val = 0.8f + blastStep;
				if (hasDamageLayer) {
					flareNode.GetComponent<Renderer>().materials[1].SetFloat( "_Alpha", val );
				}
				if(blastStep > 2f) {
					Explode();
				} else {
					MaybeSquirtSalvage();
					MaybeSpawnBlast();
				}
			}
		} else if (Phases.exploded &&
		           Vector3.Distance(Camera.main.transform.position, transform.position) > 80f &&
		           UnityEngine.Random.value > .99) {
			// heaven help the CD player who got this guy far away
			Die();
		}

		shieldAudioCooldown = Mathf.Max(0f, shieldAudioCooldown - Time.deltaTime);

		// On the first play-phase frame: freeze for 3 seconds and show a 3-second spawn effect.
		if (!spawned) {
			frozenTime = 3;
			if(allowSpawnEffect) {
				GameObject go = GameObject.Instantiate(publicPrefabs.spawnInEffect);
				go.transform.position = transform.position;
				GameObject.Destroy(go.gameObject, 3f);
			}
			spawned = true;
		}

		if (hasDamageLayer && flareNode != null) {
			// Alpha is 2*(0.8-h)^2. At full health it is 0; at h = 0.3 it is 2*0.25 = 0.5.
			float val = Mathf.Max(0f, 0.8f - GetHealthFraction());
			val *= val;
			val *= 2f;
			flareNode.GetComponent<Renderer>().materials[1].SetFloat( "_Alpha", val );
		}
		// Spin-out deaths leave movement to the death animation. Living units and debris-burning
		// units keep following the pattern.
		if (!dead || !spinOut) {
			if(Phases.phase <= Phases.PHASE_PLAY && !pattern.isWarship) {
				vec3 = transform.position;
				// Leaving the plane by more than 2 units during play, with no warship present,
				// kills the unit. Otherwise height, pitch and roll are zeroed.
				if(Mathf.Abs(vec3.y) > 2 && Phases.phase == Phases.PHASE_PLAY &&
					cameraLogic.GetWarship() == null) {
					// planet busted our shit up!
					Die();
				} else {
					// keep obliterated things off the game surface
					vec3.Set(vec3.x, 0f, vec3.z);
					transform.position = vec3;
					vec3 = transform.localRotation.eulerAngles;
					vec3.Set(0f, vec3.y, 0f);
					transform.localRotation = Quaternion.Euler(vec3);
				}
			}
			pattern.UpdatePattern(transform);

			if (Phases.phase <= Phases.PHASE_PLAY) {
				if(!pattern.isWarship && cameraLogic.GetWarship() != null) {
					GameObject warship = cameraLogic.GetWarship().gameObject;
					vec3 = transform.position;
					// keep obliterated things off the game surface
					vec3.Set(vec3.x, 0f, vec3.z);

					// Inside the skirt, the lift scalar (5-d)/5 is smoothed twice. Height becomes
					// warship localScale.x times the scalar, damped toward 0 by launchLerp.
					// Example: d = 2.5 gives 0.5, which stays 0.5 after smoothing. The flag feeds
					// IsOutOfBounds.
					float distance = Vector3.Distance(vec3, warship.GetComponent<Collider>().ClosestPointOnBounds(vec3));
					float scalar = 0;
					if (distance < warshipSkirt) {
						scalar = (warshipSkirt - distance) / warshipSkirt;
						scalar = Mathf.SmoothStep(0f, 1f, scalar);
						scalar = Mathf.SmoothStep(0f, 1f, scalar);
						vec3.Set(vec3.x, 
							     Mathf.SmoothStep(warship.transform.localScale.x * scalar, 0f, launchLerp),
							     vec3.z);
						transform.position = vec3;
						outOfBounds = true;
					} else {
						outOfBounds = false;
					}

					vec3 = transform.localRotation.eulerAngles;
					vec3.Set(0f, vec3.y, 0f);

					// Roll is set the same way from the warship's localScale.y.
					if(distance < warshipSkirt) {
						vec3.Set(0f, 
						         vec3.y, 
						         Mathf.SmoothStep(warship.transform.localScale.y * scalar, 0f, launchLerp)
						         );
						transform.localRotation = Quaternion.Euler(vec3);				
					}
				} else {
					outOfBounds = false;
				}

			}
		}
		
		launchLerp = Mathf.Max(0f, launchLerp-Time.smoothDeltaTime);
	}

	/// <summary>
	/// Read only by StartPattern. It has an effect only if set before the pattern is created.
	/// </summary>
	public void OverridePatternStartup(Transform t) {
		patternStartupOverride = t;
	}

	/// <summary>
	/// Returns true only when this hit kills. An invulnerable unit or a raised pattern shield plays
	/// the shield sound (at most every 0.1 seconds) and takes no damage.
	/// </summary>
	public bool DealDamage(int dmg, int pen) {
		if (!vulnerable) {
			// launch sound!
			if(shieldAudioCooldown == 0) {
				shieldAudioCooldown = 0.1f;
				myAudio.PlayOneShot(GameObject.Find("Main Camera")
					.GetComponent<PublicPrefabs>().shieldHitSound);
			}
			return false;
		}

		if (pattern != null && pattern.IsShieldUp()) {
			if(shieldAudioCooldown == 0) {
				shieldAudioCooldown = 0.1f;
				myAudio.PlayOneShot(GameObject.Find("Main Camera")
					.GetComponent<PublicPrefabs>().shieldHitSound);
			}
			return false;
		}
		damageReceived += dmg;
		bool death = health.DealDamage(dmg, pen);
		if (death) {
			Die ();
			return true;
		} else if (flarePrefab != null) {
			MaybeSpawnFlare();
		}
		return false;
	}

	/// <summary>
	/// Can raise difficulty and grant an achievement. An achievement is granted only in the play
	/// phase and only when Cheevo.Progress returns true.
	/// </summary>
	public void Die() {
		if (difficultyBumpOnDie > 0f) {
			Phases.difficulty += difficultyBumpOnDie;
		}
		if(Phases.phase == Phases.PHASE_PLAY && grantsAchievement != null && grantsAchievement != string.Empty 
			&& Cheevo.Progress(grantsAchievement)) {
			Cheevo.Notify(grantsAchievement);
		}

		if (spinOut) {
			// droppedPickup limits the unique drop to once. Explode skips the unique drop for
			// spin-outs, so it isn't dropped twice.
			if(!droppedPickup && uniqueDropPrefab != null) {
				droppedPickup = true;
				GameObject go = GameObject.Instantiate(uniqueDropPrefab);
				go.transform.position = transform.position;
			}
			if (blastPrefab != null) {
				GameObject blast = GameObject.Instantiate(blastPrefab);
				blast.transform.position = transform.position;
				GameObject.Destroy(blast, 10f);
			}
			dead = true;
			// Disabling the collider stops further hits during the death animation.
			gameObject.GetComponent<Collider>().enabled = false;
			spinOutSpeed = 0f;
			spinOutAngle = UnityEngine.Random.value * Mathf.PI * 2;
			spinOutRange = 1f;

			switch(deathmode) {
			case DEATHMODE_SPIRAL:
				myAudio.PlayOneShot(publicPrefabs.deathSpiralSound);
				break;
			case DEATHMODE_SPIN:
				myAudio.PlayOneShot(publicPrefabs.spinOutSound);
				spinOutRange = .1f;
				// SPIN and SPARKS read the pattern's current speed, so they need a pattern.
				spinOutSpeed = pattern.CurrentSpeed();
				break;
			case DEATHMODE_DEBRIS:
				GameObject debrisShower = (GameObject)GameObject.Instantiate(
					debrisPrefab, transform.position, Quaternion.identity);
				GameObject.Destroy(debrisShower, 10f);
				Explode();
				break;
			case DEATHMODE_SPARKS:
				myAudio.PlayOneShot(publicPrefabs.burnOutSound);
				spinOutVector = transform.forward;
				spinOutSpeed = pattern.CurrentSpeed() * 2f;
				spinOutRange = UnityEngine.Random.value;
				if (blastPrefab != null) {
					SpawnBlast();
				}
				SpawnFlaming();
				break;
			case DEATHMODE_RISER:
				// Choose either spin out or burnout!
				if(UnityEngine.Random.value >= .5f) {
					myAudio.PlayOneShot(publicPrefabs.burnOutSound);
				} else {
					myAudio.PlayOneShot(publicPrefabs.spinOutSound);
				}
				break;
			};
		} else if(rareSpinOut |
			blastPrefab == null
			) {
			dead = true;
			Explode();
		} else {
			dead = true;
		}
	}

	public void Explode() {
		if(uniqueDropPrefab != null) {
			// campaignDropOnly restricts the unique drop to campaign mode.
			if (!spinOut &&((Phases.gameMode == Phases.GAMEMODE_CAMPAIGN) | !campaignDropOnly)) {
				GameObject go = GameObject.Instantiate(uniqueDropPrefab);
				go.transform.position = transform.position;
			}
		} else if (!spinOut) {
			// Drop law of shittiness
			if ((health.GetInitialHP() + UnityEngine.Random.value * 100) >= 100) {
				GameObject.Find("Main Camera").GetComponent<PlayerCamera>().DropPickup(transform.position);
			}
		}

		// swipe engines, place and detonate
		Transform engines = transform.FindChild("Exhaust");
		if (engines != null) {
			engines.transform.parent = null;
			engines.gameObject.GetComponent<ParticleSystem>().Stop();
			GameObject.Destroy(engines.gameObject, engines.GetComponent<ParticleSystem>().duration);
		}

		GameObject explosion = GameObject.Instantiate(explodePrefab);
		explosion.transform.position = transform.position;
		// Explosions last 10 seconds for immediate deaths and 30 seconds otherwise.
		if(rareSpinOut |
			blastPrefab == null) {
			GameObject.Destroy(explosion, 10f);
		} else {
			GameObject.Destroy(explosion, 30f);
		}
		transform.parent = null;

		if (pattern != null) {
			// This takes care of the shield too, if it's still up
			GameObject.Destroy(pattern.gameObject);
		}

		// Maybe shatter!
		if(fracturedPrefab != null &&
		   PlayerPrefs.GetInt("ReduceDetail") == 0) {
			if(initialHP >= 100 || DestructionModerator.Instance.Attempt(1)) {
				if(!Phases.gameMode.Equals(Phases.GAMEMODE_DUEL)) {
					Instantiate(fracturedPrefab, transform.position, transform.localRotation);
				} else if(initialHP < 1000) {
					Instantiate(fracturedPrefab, transform.position, transform.localRotation);			       
			    }
			}
		}
		
		GameObject.Destroy(this.gameObject);
	}

	void Hit() {
		Hit(transform.position);
	}
	
	/// <summary>
	/// The effect is parented to explosionNode, which stays null (scene root) until SpawnBlast
	/// first sets it.
	/// </summary>
	void Hit(Vector3 p) {
		Transform hit = (Transform)Instantiate(hitPrefab, p, Quaternion.identity);
		hit.transform.parent = explosionNode;
		GameObject.Destroy(hit.gameObject, 2);
	}
	
	void OnCollisionEnter(Collision c) {
		OnTriggerEnter(c.collider);
	}
	
	/// <summary>
	/// Planetoids deal 2 damage with 0 penetration. Bullets on the "gidrahbullet" layer are
	/// ignored. Against an invulnerable unit, a bullet rebounds and is moved to that layer so it no
	/// longer passes this check.
	/// </summary>
	void OnTriggerEnter(Collider c) {
		if(dead) {
			return;
		}
		if (c.gameObject.CompareTag("planetoid")) {
			Hit(c.transform.position);
			DealDamage(2, 0);
		} else if((c.gameObject.CompareTag("bullet") | c.gameObject.CompareTag("missile")) && c.gameObject.layer
            != LayerMask.NameToLayer("gidrahbullet")) {

			if(!vulnerable) {
				// launch sound!
				c.gameObject.GetComponent<Bullet>().Rebound();
				c.gameObject.layer = LayerMask.NameToLayer("gidrahbullet");
				if(shieldAudioCooldown == 0) {
					shieldAudioCooldown = 0.1f;
					myAudio.PlayOneShot(GameObject.Find("Main Camera")
						.GetComponent<PublicPrefabs>().shieldHitSound);
				}
				return;
			}
			Hit(c.transform.position);
			playerLogic.FireBeamWeapon(this.transform);
			gameObject.GetComponent<RandomSound>().Play();

			Bullet b = c.gameObject.GetComponent<Bullet>();
			if(b.playerPrimary) {
				Player.primaryDamageDealt += b.GetDamage();
			} else if(b.playerSecondary) {
				Player.secondaryDamageDealt += b.GetDamage();
			}
			b.Hit();
			// On a kill, the score is specialScore if set, otherwise initialHP*5 +
			// initialArmor*25. Example: 40 HP and 2 armor give 250.
			if (DealDamage(b.GetDamage(), b.armorPenetration)) {
				// maybe hand out some money/signals
				if(specialScore > 0) {
					playerLogic.Score(specialScore);
					BonusUI.Enact(specialScore.ToString(), "BONUS!");
				} else {
					playerLogic.Score(initialHP*5 + initialArmor*25);
				}
				playerLogic.AwardKill();
			}

			GameObject.Destroy(c.gameObject);// DO THIS LAST
		}
	}
	
	// Expose current Pattern
	public Pattern GetPattern() {
		return pattern;
	}
	
	public void Flee() {
		if (pattern != null) {
			pattern.Flee();
		}
	}
	
	public void AddHealth(int h) {
		health.AddHP(h);
	}
	
	/// <summary>
	/// Both values come from Health, so this fraction is relative to the difficulty-scaled starting
	/// HP.
	/// </summary>
	public float GetHealthFraction() {
		return (float)health.GetHP() / (float)health.GetInitialHP();
	}

	/// <summary>
	/// Depth-first search in child order that returns the first name match. The starting node
	/// itself isn't tested, and the result is null if nothing matches.
	/// </summary>
	GameObject FindChildGameObject(Transform node, string find) {
		GameObject result = null;

		int i = -1;
		while (++i < node.childCount) {
			if(node.GetChild(i).gameObject.name == find) {
				return node.GetChild(i).gameObject;
			}
			if(node.GetChild(i).childCount > 0) {
				result = FindChildGameObject(node.GetChild(i), find);
				if(result != null) {
					return result;
				}
			}
		}

		return result;
	}

	/// <summary>
	/// Delayed mode schedules one flare the first time health falls below 25%. Otherwise a flare
	/// needs health ≤ 85%, more than 1% below the last flare's fraction, and at least 25 HP below
	/// the last flare's HP. Example with 200 HP: at 160 a flare appears, and the next needs HP
	/// below 135.
	/// </summary>
	void MaybeSpawnFlare() {
		float h = GetHealthFraction();
		if (delayFlareApplication) {
			if (h < 0.25f && lastFlareHealth == 1.0f) {
				lastFlareHealth = h;
				flareCountdown = true;
				flareTick = 1f;
			}
		} else if(h <= .85 && h < lastFlareHealth-0.01f && health.GetHP() < (lastFlareHealthAbsolute - 25f)) {
			lastFlareHealthAbsolute = health.GetHP();
			lastFlareHealth = h;
			SpawnFlare();
			flaresEmitted++;
		}
	}

	/// <summary>
	/// Places the flare at a random mesh vertex in world space, parented so it moves with the
	/// model. It needs flareNode, which Start sets only when both flare fields are present.
	/// </summary>
	void SpawnFlare() {
		// bad, but we should cache.
		MeshFilter filter = flareNode.GetComponent<MeshFilter>();

		int which = (int)(UnityEngine.Random.value * (filter.mesh.vertexCount-1));
		vec3 = flareNode.TransformPoint(filter.mesh.vertices[which]);		
		GameObject go = GameObject.Instantiate(flarePrefab);
		go.transform.position = vec3;
		go.transform.parent = flareNode.transform;
	}

	/// <summary>
	/// Every 0.1 seconds in campaign, launches salvage facing down. It gets a velocity change of
	/// 4–8 along the negated, normalized, jittered position, which points roughly toward the world
	/// origin on the plane.
	/// </summary>
	void MaybeSquirtSalvage() {
		if(Phases.gameMode.Equals(Phases.GAMEMODE_CAMPAIGN)) {
			if(squirtTick < 0) {
				GameObject go = GameObject.Instantiate(squirtDropPrefab);
				go.transform.position = transform.position;
				go.transform.rotation = Quaternion.Euler(90, 0, 0);
				vec3 = go.transform.position;
				vec3.Set(vec3.x - 10 + 20 * UnityEngine.Random.value, 
				         0f,
				         vec3.z - 10 + 20 * UnityEngine.Random.value);
				vec3.Normalize();
				go.GetComponent<Rigidbody>().AddForce(
					-(4 + 4 * UnityEngine.Random.value) * vec3,
					ForceMode.VelocityChange);
				squirtTick = 0.1f;
			} else {
				squirtTick -= Time.deltaTime;
			}
		}
	}

	void MaybeSpawnBlast() {
		// The per-frame chance grows with burn time, e.g. about 0.5 at 1.5 seconds.
		if(UnityEngine.Random.value < blastStep * 0.33f) {
			SpawnBlast();
		}
	}

	/// <summary>
	/// Blasts go under "Explosions" rather than the model, so they stay where they appeared. They
	/// also need flareNode.
	/// </summary>
	void SpawnBlast() {
		if(explosionNode == null) {
			explosionNode = GameObject.Find("Explosions").transform;
       	}
		// bad, but we should cache.
		MeshFilter filter = flareNode.GetComponent<MeshFilter>();

		int which = (int)(UnityEngine.Random.value * (filter.mesh.vertexCount-1));
		vec3 = flareNode.TransformPoint(filter.mesh.vertices[which]);		
		GameObject go = GameObject.Instantiate(blastPrefab);
		go.transform.position = vec3;
		go.transform.parent = explosionNode;
	}

	void SpawnFlaming() {
		// bad, but we should cache.
		MeshFilter filter = flareNode.GetComponent<MeshFilter>();
		
		int which = (int)(UnityEngine.Random.value * (filter.mesh.vertexCount-1));
		vec3 = flareNode.TransformPoint(filter.mesh.vertices[which]);		
		GameObject go = GameObject.Instantiate(flamingPrefab);
		go.transform.position = vec3;
		go.transform.parent = flareNode.transform;
	}

	public void SetVulnerable(bool b) {
		vulnerable = b;
	}
	
	/// <summary>
	/// Stored for StartPattern if no pattern exists yet; otherwise applied to the current pattern
	/// immediately.
	/// </summary>
	public void SetLeader(Gidrah g, int i) {
		myLeader = g;
		formationIndex = i;
		if(pattern != null) {
			((SpiroPattern)pattern).SetWingMan(g, i);
		}
	}

	/// <summary>
	/// Reflects the warship skirt test from the most recent Update.
	/// </summary>
	public bool IsOutOfBounds() {
		return outOfBounds;
	}

	// If true, when strike team arrives, 
	// spawn countermeasures again for this to aim at
	public void TriggerSmartCountermeasure() {
		pattern.TriggerCountermeasure(transform);
	}
}
