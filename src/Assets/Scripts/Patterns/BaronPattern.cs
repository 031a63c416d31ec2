/*
 * Drives a boss enemy that moves between engage, standoff, evade and escape modes. InitialPosition
 * places it on a ring around the origin, sets its escape threshold, smartbomb ammo and salvo size
 * from duel mode or the saved level, and shows an alert. DoUpdatePattern then runs each frame:
 * shield fade, smartbomb spin-up, chaff against close missiles, movement toward finishMovement and
 * firing for the current mode. It ends by calling SetDestination, which reacts to health loss and
 * the homestretch, blends between mode target points over about a second, and sets the next
 * heading.
 */
using UnityEngine;
using System;

public class BaronPattern : Pattern {
	public static readonly float SMART_SPINUP_TIME_SLOW = 1.5f;
	public static readonly float SMART_SPINUP_TIME_FAST = 0.8f;
	/// <summary>
	/// Mode codes, compared against mode, oldMode and newMode.
	/// </summary>
	public static int ENGAGE = 1;
	public static int STANDOFF = 2;
	public static int EVADE = 3;
	public static int ESCAPE = 4;

	public GameObject bossWeaponPrefab;
	public float bossWeaponInterval;
	public GameObject chaffPrefab;
	public GameObject dronePrefab;
	public GameObject smartPrefab;
	public AudioClip smartSpinupSound;
	public AudioClip chaffSound;
	public AudioClip announceSound;

	public float standoffOffsetRadius;

	/// <summary>
	/// Static, so it is shared by every instance, and each instance's SetDestination call advances
	/// it.
	/// </summary>
	private static float orbitOffset;
	
	private Transform player;
	private Bullet bulletLogic;
	private Bullet bossWeaponLogic;
	private Vector3 objective;
	private float lagFactor;
	private float fluctuatingStandoffRange;
	private float fluctuationSeed;
	private Vector3 playerTracker;
	private Vector3 standoffOffset;
	private Vector3 standoffTracker;
	private Vector3 evadeTracker;
	private float surgeSpeed;
	
	/// <summary>
	/// Per-mode target points, rebuilt on each SetDestination call and blended into vec3.
	/// </summary>
	private Vector3 ptVec = Vector3.zero;
	private Vector3 soVec = Vector3.zero;
	private Vector3 evVec = Vector3.zero;
	private Vector3 esVec = Vector3.zero;
	/// <summary>
	/// During a change, modeLerp runs from 0 to 1 between oldMode and newMode, and mode takes
	/// newMode only at the end.
	/// </summary>
	private int	mode = ENGAGE;
	private int oldMode = ENGAGE;
	private int newMode = ENGAGE;
	private float oldSpeed;
	private float newSpeed;
	private float modeLerp;
	private bool changingMode;
	/// <summary>
	/// A hit that drops health below lastHealth changes mode; the threshold then moves alertHealth
	/// below current health, e.g. 1.0 hit to 0.9 gives 0.775, so smaller follow-up hits do not
	/// retrigger.
	/// </summary>
	private float lastHealth;
	private float alertHealth;
	private float evadeCooldown;
	/// <summary>
	/// A damaging hit below this health fraction escapes instead of evading; with 0 the test fails
	/// for any non-negative fraction.
	/// </summary>
	private float escapeFraction;

	private bool engageTactic = true;
	private float standoffReadyTick;
	private float standoffSpinup;
	private float proximitySpinUp;
	private bool spinning;
	/// <summary>
	/// Shrinks by 5 after each spawn: 20, then 15, then 10.
	/// </summary>
	private int droneCount = 20;
	private float bossWeaponDelay;
	private float chaffCooldown;
	private GameObject[] gos;
	private AudioSource engineSound;
	private float pitchTarget;
	private float currentPitch;

	private bool drones;
	private bool smartFiring;
	private bool smartFired;
	private float smartSpinup;
	private float closingTick;
	private float lastRange;
	private bool smartArmed;
	private int smartbombAmmo = 1;

	private Renderer invulnerabilityShield;
	private float invulnerabilityTick;

	private Color col = Color.clear;
	
	private Quaternion rotateObjective = Quaternion.identity;
	private Quaternion quat = Quaternion.identity;
	
	private float blurbClear = 5;
	
	private PlayerCamera cameraLogic;

	override public void InitialPosition(Transform gidrah) {
		gidrahTransform = gidrah;
		gameObject.name = GetType() + "_" + Guid.NewGuid().ToString();
		
		if (Cheevo.Progress(Cheevo.UNLOCKDUEL))
			Cheevo.Notify(Cheevo.UNLOCKDUEL);
		
		maxRoll = 60;
		
		// Example: saved level 15 fails the "> 20" test and passes "> 10", giving 0.5.
		if (Phases.gameMode == Phases.GAMEMODE_DUEL) {
			escapeFraction = 0;
			smartbombAmmo = 3;
		}
		else if (PlayerPrefs.GetInt("current_level", 0) > 20)
            escapeFraction = 0.0F;
		else	if (PlayerPrefs.GetInt("current_level", 0) > 10)
			escapeFraction = 0.5F;
		else
			escapeFraction = 0.8F;
		
		// The standoff offset sits at a random angle on a circle of standoffOffsetRadius, and the
		// evade point lies 55 units from the origin, opposite the player.
		if (player == null) {
			player = GameObject.Find("Player").transform;
			playerTracker = player.position;
			float standoffAngle = UnityEngine.Random.value * Mathf.PI * 2;
			standoffOffset = new Vector3(standoffOffsetRadius * Mathf.Sin(standoffAngle), 0, standoffOffsetRadius * Mathf.Cos(standoffAngle));
			standoffTracker = player.position + standoffOffset;
			evadeTracker = player.position.normalized * -55;
		}
		
		cameraLogic = GameObject.Find("Main Camera").GetComponent<PlayerCamera>();
		gidrahLogic = gidrah.gameObject.GetComponent<Gidrah>();
		lastHealth = gidrahLogic.GetHealthFraction();
		alertHealth = 0.125F;
		
		engineSound = gidrah.FindChild("EngineDrone").GetComponent<AudioSource>();

		invulnerabilityShield = transform.FindChild("Invulnerability").GetComponent<Renderer>();
		col = invulnerabilityShield.material.GetColor("_TintColor");
		invulnerabilityTick = 0;
		invulnerabilityShield.GetComponent<Renderer>().enabled = false;
		
		surgeSpeed = maxSpeed;
		
		pitchTarget = 0.8F;
		currentPitch = 0.5F;
		
		// x and z take separate radius samples in 35–45, so the spawn point is only roughly on a
		// ring.
		float angle = UnityEngine.Random.value * Mathf.PI * 2;
		float x = (35 + UnityEngine.Random.value * 10) * Mathf.Sin(angle);
		float z = (35 + UnityEngine.Random.value * 10) * Mathf.Cos(angle);
		gidrah.position = new Vector3(x, 0, z);
		
		fluctuationSeed = UnityEngine.Random.value * Mathf.PI * 2;
		
		lagFactor = 0.1F + 0.9F * UnityEngine.Random.value;
		
		objective = player.position;
		
		// Bonus shots per salvo: duel +3, level above 30 +3, above 20 +2, above 10 +1.
		if (Phases.gameMode == Phases.GAMEMODE_DUEL)
			salvoSize += 3;
		else if (PlayerPrefs.GetInt("current_level", 0) > 30)
			salvoSize += 3;
		else if (PlayerPrefs.GetInt("current_level", 0) > 20)
			salvoSize += 2;
		else if (PlayerPrefs.GetInt("current_level", 0) > 10)
			salvoSize += 1;

		salvoCount = salvoSize;
		// Between 10% and 100% of fireInterval, so the first shot is staggered.
		fireDelay = 0.1F * fireInterval + 0.9F * fireInterval * UnityEngine.Random.value;
		
		// SetDestination stores the flattened position in startMovement, which then becomes the
		// real position; finishMovement is set 10% closer to the origin.
		SetDestination(gidrah);
		gidrah.position = startMovement;

		finishMovement = gidrah.position * 0.9F;
		startRotation = gidrah.localRotation;
		finishRotation = gidrah.localRotation;
		
		cameraLogic.SetAlertText("DANGER - ENEMY ACE");
		blurbClear = 6;
		cameraLogic.gameObject.GetComponent<AudioSource>().PlayOneShot(announceSound);
	}

	override public void DoUpdatePattern(Transform gidrah) {
		if (player == null) {
			player = GameObject.Find("Player").transform;
			playerTracker = player.position;
		}
		
		if (bulletLogic == null) {
			bulletLogic = bulletPrefab.GetComponent<Bullet>();
			bossWeaponLogic = bossWeaponPrefab.GetComponent<Bullet>();
		}
		
		cameraLogic.SetAlertHealth(gidrahLogic.GetHealthFraction());
		
		// Pitch climbs at 0.5 per second and falls at 0.2, e.g. 0.5 to 0.8 takes 0.6 s.
		engineSound.pitch = currentPitch;
		if (currentPitch < pitchTarget)
			currentPitch = Mathf.Min(pitchTarget, currentPitch + 0.5F * Time.deltaTime);
		else if (currentPitch > pitchTarget)
			currentPitch = Mathf.Max(pitchTarget, currentPitch - 0.2F * Time.deltaTime);
		
		if (blurbClear > 0) {
			blurbClear -= Time.deltaTime;
			if (blurbClear < 0) {
				cameraLogic.ClearAlertText();
				cameraLogic.SetAlertText("ENEMY ACE");
			}
		}
		
		// Alpha follows the remaining seconds capped at 1, so a 2-second shield shows fully for
		// one second and fades over the last.
		if (invulnerabilityTick > 0) {
			invulnerabilityShield.GetComponent<Renderer>().enabled = true;
			invulnerabilityTick = Mathf.Max(0, invulnerabilityTick - Time.deltaTime);
			col.a = Mathf.Min(1, invulnerabilityTick);
			invulnerabilityShield.material.SetColor("_TintColor", col);
			if (invulnerabilityTick == 0)
				invulnerabilityShield.GetComponent<Renderer>().enabled = false;
		}
		
		// After SMART_SPINUP_TIME_FAST seconds a smart prefab spawns at the boss. Spending the
		// last round sets smartFired, which stops further spin-ups; otherwise the bomb is disarmed
		// and reset until an evade ends and rearms it.
		if (smartFiring) {
			smartSpinup += Time.deltaTime;
			if (smartSpinup >= SMART_SPINUP_TIME_FAST) {
				smartFiring = false;
				if ((smartbombAmmo -= 1) <= 0)
					smartFired = true;
				else {
					smartFiring = false;
					smartArmed = false;
					smartSpinup = 0;
				}
				GameObject bombGO = Instantiate(smartPrefab);
				bombGO.transform.position = gidrah.transform.position;
			}
		}
			
		// Scans every 0.1 s; chaff is dropped at the first missile within 5 units, followed by a
		// 7.5-second cooldown.
		chaffCooldown -= Time.deltaTime;
		if (chaffCooldown < 0) {
			chaffCooldown = 0.1F;
			gos = GameObject.FindGameObjectsWithTag("missile");
			int i = -1;
			while (++i < gos.Length)
				if (Vector3.Distance(gos[i].transform.position, gidrah.position) < 5) {
					GetComponent<AudioSource>().PlayOneShot(chaffSound);
					GameObject chaff = Instantiate(chaffPrefab);
					chaff.transform.position = gos[i].transform.position;
					Destroy(chaff, 20);
					chaffCooldown = 7.5F;
					break;
				}
		}
		
		// Slerp clamps t, so from half of maxSpeed upward the boss takes the travel heading.
		// Slower, as in standoff spin-up, it turns toward the player.
		quat = Quaternion.LookRotation(player.transform.position - gidrah.transform.position);
		rotateObjective = Quaternion.Slerp(quat, finishRotation, 2 * surgeSpeed / maxSpeed);
		
		fluctuationSeed += 0.5F * Time.deltaTime;
		// sin² keeps the range between standoffRange and 50 more, cycling about every 6.3 s at 0.5
		// rad/s.
		fluctuatingStandoffRange = standoffRange + Mathf.Abs(Mathf.Sin(fluctuationSeed) * Mathf.Sin(fluctuationSeed) * 50);
		
		CalcRoll(gidrah);
		
		// Roll is scaled by speed only for this frame's ApplyRoll; restoring it keeps CalcRoll
		// working from the unscaled value.
		float oldRoll = roll;
		roll *= surgeSpeed / maxSpeed;
		
		// proximitySpinUp slows travel: 0 gives full surge speed, 1 or more gives 10%.
		gidrah.position = Vector3.MoveTowards(gidrah.position, finishMovement, Mathf.Lerp(surgeSpeed, surgeSpeed * 0.1F, proximitySpinUp) * Time.deltaTime);
		gidrah.localRotation = Quaternion.RotateTowards(gidrah.localRotation, rotateObjective, turnFactor * Time.deltaTime);

		ApplyRoll(gidrah);
		roll = oldRoll;
		
		SetDestination(gidrah);
		
		// While armed and closing on the player, lastRange tracks the shrinking distance. Closing
		// for over 0.25 s within 10 units starts a spin-up, and each frame adds at most 0.25, so
		// that takes at least two frames. Any frame that is not closing resets the count.
		if (smartArmed && !smartFired && !smartFiring) {
			float newRange = Vector3.Distance(gidrah.position, player.position);
			if (newRange < lastRange) {

				lastRange = newRange;
				if (lastRange <= 10)
					proximitySpinUp = 2 * smartSpinup;
				else
					proximitySpinUp = 0;
				
				closingTick += Mathf.Min(0.25F, Time.deltaTime);
				if (closingTick > 0.25F && newRange < 10) {
					GetComponent<AudioSource>().PlayOneShot(smartSpinupSound);
					smartFiring = true;
				}
			}
			else {
				closingTick = 0;
				// 999 makes the next frame count as closing.
				lastRange = 999;
				proximitySpinUp = 0;
			}
		} else {
			closingTick = 0;
			proximitySpinUp = 0;
		}
		
		// Engage fires only within twice the fluctuating range plus one and after fireDelay runs
		// out; a failed shot retries after about one frame.
		if (mode == ENGAGE) {
			fireDelay = Mathf.Max(0, fireDelay - Time.deltaTime);
			float range = Vector3.Distance(gidrah.position, player.position);
			if (range < fluctuatingStandoffRange * 2 + 1 && fireDelay <= 0) {
				float savedFireDelay = fireDelay;
				if (FireWeapon(gidrah))
					fireDelay += savedFireDelay;
				else
					fireDelay += Time.deltaTime;
			}
		} else if (mode == STANDOFF) {
			// Standoff waits 2.5 s, then spins up: surge speed falls from 0.8 to 0.1 over one
			// second, drones spawn once at 0.5 s, and from 1 s on the boss weapon fires every
			// bossWeaponInterval.
			standoffReadyTick += Time.deltaTime;
			if (standoffReadyTick > 2.5F) {
				if (!spinning) {
					spinning = true;
					GetComponent<AudioSource>().Play();
					pitchTarget = 0.6F;
				}
				
				standoffSpinup += Time.deltaTime;
				surgeSpeed = Mathf.Lerp(0.8F, 0.1F, standoffSpinup);
				
				if (!drones)
					if (standoffSpinup >= 0.5F)
						SpawnDrones(gidrah);
				
				if (standoffSpinup >= 1.0F)
					if (bossWeaponDelay <= 0)
						FireBossWeapon(gidrah);
					else
						bossWeaponDelay -= Time.deltaTime;
			}
		}
		
		// Removes the boss once the phase is past play, unless the phase is dead.
		if (Phases.phase != Phases.PHASE_DEAD && Phases.phase > Phases.PHASE_PLAY) {
			Destroy(gidrah.gameObject);
			Destroy(gameObject);
		}
	}
	
	override public void SetDestination(Transform gidrah) {		
		// The boss is removed beyond 125 units from the origin; escape aims at 150, so an escape
		// ends here.
		if (gidrah.position.magnitude > 125) {
			Destroy(gidrah.gameObject);
			Destroy(gameObject);
			cameraLogic.ClearAlertText();
		} else {
		startMovement = gidrah.position;
		startMovement.Set(startMovement.x, 0, startMovement.z);
		gidrah.position = startMovement;
		
		gidrah.name = "Baron";
		lagFactor = 0.5F;
		// With lagFactor 0.5 the tracker closes 1.25% of the gap to the player on each call.
		playerTracker = Vector3.Lerp(playerTracker, player.position, 0.025F * lagFactor);
		standoffTracker = playerTracker + standoffOffset;
		
		// fluctuate target positions somewhat
		float fX = fluctuatingStandoffRange * Mathf.Sin(orbitOffset);
		float fZ = fluctuatingStandoffRange * Mathf.Cos(orbitOffset);
		// The engage point orbits the tracked player at the fluctuating range.
		ptVec = playerTracker + fX * Vector3.right + fZ * Vector3.forward;
		
		soVec = standoffTracker;
		evVec = evadeTracker;
		
		// if we're in the homestretch, turn tail and run
		
		if (Phases.homeStretch && Phases.gameMode != Phases.GAMEMODE_DUEL) {
			if (mode != ESCAPE && newMode != ESCAPE) {
				oldMode = mode;
				newMode = ESCAPE;
				pitchTarget = 1.0F;
				modeLerp = 0;
				oldSpeed = surgeSpeed;
				newSpeed = maxSpeed * 1.5F;
				changingMode = true;
				
				if (transform.position.x == 0 && transform.position.z == 0)
					esVec.Set(150, 0, 0);
				else {
					esVec = transform.position.normalized * 150;
					esVec.Set(esVec.x, 0, esVec.z);
				}
			}
		}
		
		// Damage reactions are checked only when no mode change is running and the boss is not
		// already evading or escaping.
		if (!changingMode) {
			if (mode != EVADE && mode != ESCAPE) {
				float hp = gidrahLogic.GetHealthFraction();
				if (hp < lastHealth) {
					GetComponent<AudioSource>().Stop();
					
					lastHealth = hp - alertHealth;
					oldMode = mode;
					if (hp < escapeFraction && Phases.gameMode != Phases.GAMEMODE_DUEL) {
						if (transform.position.x == 0 && transform.position.z == 0)
							esVec.Set(150, 0, 0);
						else {
							esVec = transform.position.normalized * 150;
							esVec.Set(esVec.x, 0, esVec.z);
						}
						
						
						newMode = ESCAPE;
						pitchTarget = 1.0F;
						modeLerp = 0;
						oldSpeed = surgeSpeed;
						newSpeed = maxSpeed * 1.33F;
						changingMode = true;
						
						smartArmed = false;
						// The smartbomb fires on escape only if ammo remains and the game is a
						// duel or the saved level is above 10.
						if (!smartFired)
							if (Phases.gameMode == Phases.GAMEMODE_DUEL || PlayerPrefs.GetInt("current_level", 0) > 10) {
								smartFiring = true;
								GetComponent<AudioSource>().PlayOneShot(smartSpinupSound);
							}
						
						invulnerabilityTick = 2;
					} else {
						smartArmed = false;
						// Aims 50 units ahead, then moves that point to radius 75 from the origin.
						evadeTracker = gidrah.transform.position + gidrah.forward * 50;
						evadeTracker = evadeTracker.normalized * 75;
						newMode = EVADE;
						pitchTarget = 1.0F;
						modeLerp = 0;
						oldSpeed = surgeSpeed;
						newSpeed = maxSpeed * 1.25F;
						changingMode = true;
						evadeCooldown = 5.0F;
						
						invulnerabilityTick = 2;
					}
				}
			}
			
			// Evade lasts 5 s, then alternates between engage and standoff.
			if (mode == EVADE) {
				evadeCooldown -= Time.deltaTime;
				if (evadeCooldown < 0) {
					oldMode = EVADE;
					oldSpeed = surgeSpeed;
					if (engageTactic) {
						newMode = ENGAGE;
						pitchTarget = 0.9F;
						newSpeed = maxSpeed;
						modeLerp = 0;
						changingMode = true;
						smartArmed = true;
					} else {
						// A standoff gets a fresh random offset, and its timers and drone flag are
						// reset.
						float standoffAngle = (UnityEngine.Random.value) * Mathf.PI * 2;
						standoffOffset = new Vector3(standoffOffsetRadius * Mathf.Sin(standoffAngle), 0, standoffOffsetRadius * Mathf.Cos(standoffAngle));
						standoffTracker = player.position + standoffOffset;
						newMode = STANDOFF;
						pitchTarget = 0.8F;
						newSpeed = maxSpeed * 0.75F;
						modeLerp = 0;
						changingMode = true;
						standoffReadyTick = 0;
						standoffSpinup = 0;
						spinning = false;
						bossWeaponDelay = 0;
						
						drones = false;
						smartArmed = true;
					}

					engageTactic = !engageTactic; // switch to opposite tactic next time
				}
			}
		}
		
		if (changingMode) {
			// Speed and target both blend from the old mode to the new one; the endpoints are
			// rebuilt each call, so the blend follows moving targets.
			surgeSpeed = Mathf.SmoothStep(oldSpeed, newSpeed, modeLerp);
			if (oldMode == ENGAGE) {
				if (newMode == STANDOFF)
					vec3 = Vector3.Lerp(ptVec, soVec, modeLerp);
				else if (newMode == EVADE)
					vec3 = Vector3.Lerp(ptVec, evVec, modeLerp);
				else if (newMode == ESCAPE)
					vec3 = Vector3.Lerp(ptVec, esVec, modeLerp);
			}
			
			if (oldMode == STANDOFF) {
				if (newMode == ENGAGE)
					vec3 = Vector3.Lerp(soVec, ptVec, modeLerp);
				else if (newMode == EVADE)
					vec3 = Vector3.Lerp(soVec, evVec, modeLerp);
				else if (newMode == ESCAPE)
					vec3 = Vector3.Lerp(soVec, esVec, modeLerp);
			}
			
			if (oldMode == EVADE) {
				if (newMode == ENGAGE)
					vec3 = Vector3.Lerp(evVec, ptVec, modeLerp);
				else if (newMode == STANDOFF)
					vec3 = Vector3.Lerp(evVec, soVec, modeLerp);
				else if (newMode == ESCAPE)
					vec3 = Vector3.Lerp(evVec, esVec, modeLerp);
			}
			
			modeLerp += Time.deltaTime;
			if (modeLerp >= 1) {
				modeLerp = 0;
				changingMode = false;
				mode = newMode;
				surgeSpeed = newSpeed;
			}
		} else if (mode == ENGAGE)
			vec3 = ptVec;
		else if (mode == STANDOFF)
			vec3 = soVec;
		else if (mode == EVADE)
			vec3 = evVec;
		else if (mode == ESCAPE)
			vec3 = esVec;

		// Eases the objective 5% per call toward vec3, with lagFactor at 0.5, and keeps it on the
		// y = 0 plane.
		objective = Vector3.Lerp(objective, vec3, 0.1F * lagFactor);
		objective.Set(objective.x, 0, objective.z);
		finishMovement = objective;
		
		orbitOffset += Time.deltaTime;
		
		float toPointX = finishMovement.x - startMovement.x;
		float toPointZ = finishMovement.z - startMovement.z;
		// Heading in degrees from +z, e.g. a target due +x gives 90.
		float newHeading = Mathf.Atan2(toPointX, toPointZ) * 180.0F / Mathf.PI;
		
		startRotation = gidrah.localRotation;
		finishRotation = Quaternion.Euler(0, newHeading, 0);
		}
	}
	
	/// <summary>
	/// A bomb-type bullet only goes off within 1 unit and destroys the boss. Otherwise the shot
	/// leads the player using bullet speed scaled by difficulty, and a zero solution means no shot.
	/// </summary>
	override public bool FireWeapon(Transform gidrah) {
		if (fleeing) return false;
		if (IsOutOfBounds()) return false;
		if (bulletPrefab.GetComponent<Bullet>().bombRadius > 0) {
			float distance = Vector3.Distance(gidrah.position, player.position);
			if (distance >= 1.0F)
				return false;
			
			GameObject bombGO = Instantiate(bulletPrefab);
			bombGO.transform.parent = GameObject.Find("Bullets").transform;
			bombGO.transform.position = gidrah.position;
			bombGO.GetComponent<Bullet>().Fire(0.0F, 0.0F);
			gidrah.gameObject.GetComponent<Gidrah>().Die();
			return true;
		}
		float deltaX, deltaZ;
		float speed = bulletLogic.bulletSpeed * Phases.difficulty;
		vec3 = player.gameObject.GetComponent<Player>().GetFiringSolution(gidrah.position, speed);
		deltaX = vec3.x; deltaZ = vec3.z;
		Vector3 firingPoint = gidrah.position;
		if (fireDelay <= 0 && !(deltaX == 0 && deltaZ == 0)) {
			GameObject bulletGO = Instantiate(bulletPrefab);
			bulletGO.transform.parent = GameObject.Find("Bullets").transform;
			bulletGO.transform.position = firingPoint;
			bulletGO.GetComponent<Bullet>().Fire(deltaX, deltaZ);
			FiredWeapon();
			return true;
		}
		return false;
	}
	
	/// <summary>
	/// Aims like FireWeapon, but without the fireDelay check, and sets bossWeaponDelay after each
	/// shot.
	/// </summary>
	bool FireBossWeapon(Transform gidrah) {
		if (fleeing) return false;
		float deltaX, deltaZ;
		float speed = bossWeaponLogic.bulletSpeed * Phases.difficulty;
		vec3 = player.gameObject.GetComponent<Player>().GetFiringSolution(gidrah.position, speed);
		deltaX = vec3.x; deltaZ = vec3.z;
		Vector3 firingPoint = gidrah.position;
		if (!(deltaX == 0 && deltaZ == 0)) {
			GameObject bulletGO = Instantiate(bossWeaponPrefab);
			bulletGO.transform.parent = GameObject.Find("Bullets").transform;
			bulletGO.transform.localRotation = transform.localRotation;
			bulletGO.transform.position = firingPoint;
			bulletGO.GetComponent<Bullet>().Fire(deltaX, deltaZ);
			bossWeaponDelay = bossWeaponInterval;
			return true;
		}
		return false;
	}
	
	/// <summary>
	/// Spawns droneCount drones at the boss and hands each one the boss transform.
	/// </summary>
	void SpawnDrones(Transform gidrah) {
		int i = 0;
		while (++i <= droneCount) {
			GameObject droneGO = Instantiate(dronePrefab);
			droneGO.transform.position = gidrah.transform.position;
			droneGO.GetComponent<Gidrah>().OverridePatternStartup(gidrah);
		}
		drones = true;
		droneCount -= 5;
	}
	
	public int GetMode() {
		return mode;
	}
	
	/// <summary>
	/// Raises the shield for 2 s and starts a spin-up if ammo remains.
	/// </summary>
	public override void TriggerCountermeasure(Transform gidrah) {
		invulnerabilityTick = 2;
		if (!smartFired) {
			smartFiring = true;
			GetComponent<AudioSource>().PlayOneShot(smartSpinupSound);
		}
	}
	
	/// <summary>
	/// The last 0.1 s of the shield fade is visible but does not count as up.
	/// </summary>
	public override bool IsShieldUp() {
		return invulnerabilityTick > 0.1F;
	}
}
