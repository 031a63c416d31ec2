/*
 * Drives an enemy that chases the player in short hops whose speed surges over time, turns to face
 * its heading, and fires salvos whose shot directions sweep round a circle. Once health drops
 * below half, it spawns wingmen one time and unlocks a beam. When the beam is in range and off
 * cooldown, it heals this gidrah while slowly damaging the player, with particles, a line renderer
 * and sound following the beam's rise and fade. DoUpdatePattern runs each frame in a set order:
 * wingmen, shockwave, beam, speed ramp, movement, then firing. SetDestination, FireWeapon and Beam
 * share the speed, salvo, beam and shockwave fields that it updates.
 */
using UnityEngine;

public class UFOPattern : Pattern
{
	public AudioClip warmupSound, raygunSound;
	public GameObject spawnPrefab;
	Transform player;
	/// <summary>
	/// Sign of the salvo sweep (+1 or -1) once FireWeapon starts a salvo. Before that,
	/// SetDestination seeds it from the bullet prefab's snakeAmplitude. While it is zero, shots aim
	/// along movement plus player direction instead.
	/// </summary>
	float snakeAmp;
	float snakeSeed;
	float snakeOffset;
	/// <summary>
	/// Chase speed in units per second: raised by maxSpeed/50 every surgeInterval up to maxSpeed,
	/// and cut by SetDestination inside standoffRange.
	/// </summary>
	float surgeSpeed = 3.0f;
	float surgeDuration = 0.25f;
	float surgeInterval = 0.25f;
	bool spawnedFighters = false;
	float beamRange = 15.0f;
	float beamFluctuate;
	float beamIntensity;
	Color c1;
	/// <summary>
	/// Counts down from 1 between beam hits, draining at twice beamIntensity per second, so at the
	/// 0.67 intensity cap a hit lands about every 0.75 s.
	/// </summary>
	float beamDamageTick;
	/// <summary>
	/// Whole HP restored during the current beam; reset to 0 only when the beam is fully off.
	/// </summary>
	int beamRestoreCount = 0;
	/// <summary>
	/// Seconds before the beam may fire again: 2.5 when first unlocked, 10 after a beam has healed
	/// enough.
	/// </summary>
	float beamCooldown;
	bool beamEnable;
	/// <summary>
	/// Carries fractional healing between frames so AddHealth only ever receives whole points.
	/// </summary>
	float healing = 0.0f;
	bool firstTimeFiring = true;
	bool warm = false;
	GameObject beamParticles, iconParticles;
	Transform shockwave;
	bool shockwaveActive;
	float shockwaveTick;
	float beamRestoreTarget;

	/// <summary>
	/// Caches the player and the Shockwave child on first use and picks the first hop. The beam
	/// stops healing after half of initialHP is restored, and its range is 10 times
	/// Phases.difficulty (difficulty 1.5 gives 15 units).
	/// </summary>
	public override void InitialPosition(Transform gidrah)
	{
		base.InitialPosition (gidrah);
		if (player == null)
		{
			player = GameObject.Find ("Player").transform;
			shockwave = gidrah.transform.Find ("Shockwave");
		}
		SetDestination (gidrah);
		movementStep = 0.0f;
		gidrahLogic = (Gidrah) gidrah.gameObject.GetComponent ("Gidrah");
		beamRestoreTarget = gidrahLogic.initialHP / 2;
		beamRange = 10 * Phases.difficulty;
	}

	public override void DoUpdatePattern(Transform gidrah)
	{
		if (player == null)
		{
			player = GameObject.Find ("Player").transform;
			shockwave = gidrah.transform.Find ("Shockwave");
		}

		// The beam unlocks only once at half health, but still waits 2.5 s of cooldown before it
		// can fire.
		if (!beamEnable && gidrahLogic.GetHealthFraction () <= 0.5f)
		{
			beamEnable = true;
			beamCooldown = 2.5f;
		}

		//	Spawn wingmen
		if ((!spawnedFighters) & (gidrahLogic.GetHealthFraction () < 0.5f))
		{
			// Set before the prefab check, so the spawn is tried a single time even when no prefab
			// is assigned.
			spawnedFighters = true;

			if (spawnPrefab != null)
			{
				// Quarter-turn steps place wingmen 6 units out around the gidrah, on the y = 0
				// plane.
				for (float i = 0; i < Mathf.PI * 2; i += Mathf.PI/2)
				{
					float spawnX = gidrah.position.x + 6 * Mathf.Sin (i);
					float spawnZ = gidrah.position.z + 6 * Mathf.Cos (i);

					GameObject wingman = Instantiate (spawnPrefab);
					wingman.transform.position = new Vector3 (spawnX, 0, spawnZ);
					Gidrah wingmanLogic = (Gidrah) wingman.GetComponent ("Gidrah");
					wingmanLogic.OverridePatternStartup (gidrah);
				}
			}
		}

		//	Shockwave fx
		if (shockwaveActive)
		{
			shockwave.position = gidrah.position;
			shockwave.gameObject.GetComponent<Renderer>().enabled = true;
			// Over a quarter second (the tick grows 4 per second), scale eases out as 1-(1-t)^2
			// from 0 to 20, and alpha falls from 0.5 at t=0 to 0 at t=1. Dividing by the gidrah's
			// x scale offsets the parent scale, since the shockwave is a child.
			shockwave.localScale = Vector3.one * 20 * (1 - ((1 - shockwaveTick) * (1 - shockwaveTick))) / gidrah.localScale.x;
			shockwave.gameObject.GetComponent<Renderer>().material.SetColor("_TintColor", new Color(1, 1, 1, 0.5f - (0.5f * (1 - (shockwaveTick - 1) * (shockwaveTick - 1)))));
			shockwaveTick += 4 * Time.smoothDeltaTime;
			if (shockwaveTick >= 1)
			{
				shockwaveActive = false;
				shockwaveTick = 0;
			}
		} else {
			shockwave.gameObject.GetComponent<Renderer>().enabled = false;
		}

		// The cooldown equality works because it is clamped to exactly 0 further down.
		if (!fleeing && beamCooldown == 0 && beamEnable && Vector3.Distance (gidrah.position, player.position) < beamRange)
		{
			//	Play beam sound as it starts
			if (beamIntensity == 0)
			{
				// Sound starts only when the beam rises from zero intensity, not on every frame it
				// stays on.
				gidrah.gameObject.GetComponent<AudioSource>().Play();
			}
			Beam (player, gidrah);
			// Intensity climbs at 1 per second and caps at 0.67, reached after about 0.67 s.
			beamIntensity = Mathf.Min (0.67f, beamIntensity + Time.smoothDeltaTime);
		}
		else if (beamIntensity > 0)
		{
			//	Beam fading out
			if (beamParticles == null)
			{
				beamParticles = gidrah.Find ("BeamParticles").gameObject;
			}
			if (iconParticles == null)
			{
				iconParticles = gidrah.Find ("IconParticles").gameObject;
			}

			beamParticles.transform.position = player.position;
			if (beamParticles.GetComponent<ParticleSystem> ().isPlaying)
			{
				beamParticles.GetComponent<ParticleSystem> ().Stop ();
			}
			if (iconParticles.GetComponent<ParticleSystem> ().isPlaying)
			{
				iconParticles.GetComponent<ParticleSystem> ().Stop ();
			}

			beamIntensity = Mathf.Max (0, beamIntensity - Time.smoothDeltaTime);
			// Beam keeps being called while intensity falls, so the line alpha fades out, and
			// healing and damage ticks continue through the fade.
			Beam (player, gidrah);
			if (beamIntensity == 0)
			{
				gidrah.gameObject.GetComponent<AudioSource>().Stop();
			}
		} else {
			if (beamParticles == null)
			{
				beamParticles = gidrah.Find ("BeamParticles").gameObject;
			}
			if (iconParticles == null)
			{
				iconParticles = gidrah.Find ("IconParticles").gameObject;
			}

			beamParticles.GetComponent<ParticleSystem> ().Stop ();
			((LineRenderer)gidrah.gameObject.GetComponent (typeof (LineRenderer))).enabled = false;
			// Fully idle: hides the line and resets the restore count, so the next beam can heal
			// another half of initialHP.
			beamRestoreCount = 0;
		}

		// Clamped at zero, which the beamCooldown == 0 test above relies on.
		beamCooldown = Mathf.Max (0, beamCooldown - Time.smoothDeltaTime);

		//	Ramp movementspeed
		surgeDuration -= Time.smoothDeltaTime;
		if (surgeDuration < 0)
		{
			// Adding the interval rather than resetting keeps the 0.25 s rhythm. Each step adds
			// maxSpeed/50, so at most 50 steps (12.5 s) reach maxSpeed.
			surgeDuration += surgeInterval;
			if (surgeSpeed < maxSpeed)
			{
				surgeSpeed = Mathf.Min (maxSpeed, surgeSpeed + (maxSpeed / 50));
			}
		}
		movementStepRate = surgeSpeed / Vector3.Distance (startMovement, finishMovement);

		// Saves the position so the distance moved this frame can be measured.
		vec3 = gidrah.position;
		gidrah.position = Vector3.MoveTowards (gidrah.position, finishMovement, surgeSpeed * Time.smoothDeltaTime);
		gidrah.localRotation = Quaternion.RotateTowards (gidrah.localRotation, finishRotation, turnFactor * Time.smoothDeltaTime);
		float d = Vector3.Distance (vec3, gidrah.position);

		// If the remaining distance is shorter than one frame's travel, the next frame would reach
		// the target, so a new hop is chosen now.
		if (Vector3.Distance (gidrah.position, finishMovement) < d)
		{
			SetDestination (gidrah);
		}

		float x = finishMovement.x - startMovement.x;
		float y = finishMovement.z - startMovement.z;
		// Atan2(x, z) gives the yaw measured from +z, matching Unity's Euler Y rotation.
		float a = Mathf.Atan2 (x, y) * Mathf.Rad2Deg;

		startRotation = gidrah.localRotation;
		finishRotation = Quaternion.Euler (0, a, 0);

		//	Blasting
		if (standoffRange == 0)
		{
			//	Skirmish mode
			FireWeapon (gidrah);
		} else {
			//	Defensive posture
			fireDelay = Mathf.Max (0, fireDelay - Time.smoothDeltaTime);

			// The warm-up sound plays once when the delay drops below 15% of the interval. It is
			// re-armed only after the delay is back above 90%, that is after a shot.
			if (fireDelay < 0.15f * fireInterval)
			{
				if (!warm)
				{
					warm = true;
					gidrah.GetComponent<AudioSource>().PlayOneShot(warmupSound);
				}
			} else if (fireDelay > 0.9f * fireInterval)
			{
				warm = false;
			}

			float dist = Vector3.Distance (gidrah.position, player.position);
			// Shoots only within twice standoffRange plus one unit. After a failed shot, one
			// frame's time is added back, so the attempt repeats after another frame.
			if (dist < ((standoffRange * 2) + 1) && fireDelay <= 0)
			{
				float oldDelay = fireDelay;
				if (FireWeapon (gidrah))
				{
					fireDelay += oldDelay;
				} else
					fireDelay += Time.smoothDeltaTime;
			}
		}
	}

	/// <summary>
	/// Picks the next hop: straight toward the player, one surgeSpeed long, slowed near the player
	/// and pushed away from other objects tagged ufopattern. While fleeing, it uses the base flee
	/// movement instead.
	/// </summary>
	public override void SetDestination(Transform gidrah)
	{
		if (fleeing)
		{
			base.SetFleeDestination (gidrah);
			return;
		}

		if (snakeAmp == 0)
		{
			snakeAmp = bulletPrefab.GetComponent<Bullet>().snakeAmplitude;
		}

		if (player == null)
			return;
		
		//	Stagger the firing
		if (firstTimeFiring) {
			// Random first delay in [0, fireInterval), so several of these do not fire in step.
			fireDelay = Random.value * fireInterval;
			firstTimeFiring = false;
		}
		
		Vector3 fleePoint = player.position;
		
		startMovement = gidrah.position;
		float dist = Vector3.Distance (fleePoint, gidrah.position);
		if (dist <= standoffRange)
		{
			//	Quickly attenuate
			surgeSpeed = Mathf.Lerp (0, surgeSpeed, dist / (1.5f * standoffRange));
		}
		
		Vector3 moveDirection = (fleePoint - gidrah.position).normalized;
		// The hop length equals the current speed, so it covers about one second of travel.
		finishMovement = startMovement + moveDirection * surgeSpeed;
		
		GameObject[] packmates = GameObject.FindGameObjectsWithTag ("ufopattern");
		for (int i = 0; i < packmates.Length; i++)
		{
			GameObject packmate = packmates[i];
			// Skips any object sharing this object's name, which includes itself.
			if (packmate.name != this.name)
			{
				dist = Vector3.Distance (finishMovement, packmate.transform.position);
				if (dist < standoffRange)
				{
					// Each close packmate adds a shift of standoffRange away from it, minus
					// standoffRange along the hop direction, so several neighbours stack their
					// pushes.
					finishMovement += (gidrah.position - packmate.transform.position).normalized * standoffRange - (finishMovement - startMovement).normalized * standoffRange;
				}
			}
		}
		
		// Also undoes any speed above maxSpeed before the step rate is derived.
		surgeSpeed = Mathf.Min (maxSpeed, surgeSpeed);
		movementStep = 0;
		movementStepRate = surgeSpeed / Vector3.Distance (startMovement, finishMovement);
	}
	
	/// <summary>
	/// Returns true only when a bullet is spawned. The default aim is the hop vector divided by
	/// movementStepRate plus a unit vector toward the player; a nonzero snakeAmp replaces it with
	/// the salvo sweep direction.
	/// </summary>
	public override bool FireWeapon(Transform gidrah)
	{
		if (fleeing)
		{
			return false;
		}

		float x, y;								//	Make default ammo go forward
		float playerDir_x = finishMovement.x - startMovement.x;
		float playerDir_y = finishMovement.z - startMovement.z;
		playerDir_x /= movementStepRate;
		playerDir_y /= movementStepRate;

		Transform player = GameObject.Find ("Player").transform;
		x = player.position.x - gidrah.position.x;
		y = player.position.z - gidrah.position.z;
		Vector3 toPlayer = new Vector3 (x, 0, y);
		toPlayer.Normalize ();

		x = playerDir_x + toPlayer.x;
		y = playerDir_y + toPlayer.z;

		// At a salvo's first shot (salvoCount equal to salvoSize, for salvos larger than one), it
		// triggers the shockwave and sound and picks a random sweep direction and start angle.
		if (salvoSize > 1)
		if (salvoCount == salvoSize)
		{
			shockwaveActive = true;
			gidrah.gameObject.GetComponent<AudioSource>().PlayOneShot (raygunSound);
			snakeSeed = 0;
			snakeAmp = (Random.value >= 0.5f ? 1 : -1);
			snakeOffset = Mathf.PI * 2 * Random.value;
		}

		if (snakeAmp != 0)
		{
			// Each salvoCount value maps to an even fraction of a full turn. With snakeAmp ±1 and
			// a salvo of 8, shots fall 45 degrees apart, offset by snakeOffset.
			snakeSeed = snakeAmp * ((Mathf.PI * 2) / salvoSize) * (salvoCount);
			
			x = Mathf.Sin (snakeSeed + snakeOffset);
			y = Mathf.Cos (snakeSeed + snakeOffset);
		}

		Vector3 firingpoint = gidrah.position;

		// Skips the shot while the delay runs or the direction is zero.
		if (fireDelay <= 0 && !(x == 0 && y == 0))
		{
			GameObject ammo = Instantiate (bulletPrefab);
			ammo.transform.parent = (GameObject.Find ("Bullets")).transform;
			ammo.transform.position = firingpoint;
			Bullet bulletLogic = (Bullet) ammo.GetComponent ("Bullet");
			bulletLogic.Fire (x, y);		//	Fire target direction is adjusted relative forward
			FiredWeapon ();
			return true;
		}
		return false;
	}

	/// <summary>
	/// Draws the beam for one frame, heals this gidrah at 100 HP per second in whole points, and
	/// damages the player on beamDamageTick. It is called both while the beam rises and while it
	/// fades.
	/// </summary>
	public void Beam(Transform player, Transform gidrah)
	{
		if (beamParticles == null)
		{
			beamParticles = gidrah.Find ("BeamParticles").gameObject;
		}
		if (iconParticles == null)
		{
			iconParticles = gidrah.Find ("IconParticles").gameObject;
		}

		if (!iconParticles.GetComponent<ParticleSystem> ().isPlaying)
		{
			iconParticles.GetComponent<ParticleSystem> ().Play ();
		}
		if (!beamParticles.GetComponent<ParticleSystem> ().isPlaying)
		{
			beamParticles.GetComponent<ParticleSystem> ().Play ();
		}
		beamParticles.transform.position = player.position;

		LineRenderer lineRend = (LineRenderer) gidrah.gameObject.GetComponent (typeof (LineRenderer));

		//	Regeneration
		healing += 100 * Time.smoothDeltaTime;
		if (healing >= 1)
		{
			// For example, at 60 fps each frame adds about 1.67: 1 point is applied and 0.67
			// carries over.
			gidrahLogic.AddHealth (Mathf.FloorToInt (healing));
			beamRestoreCount += Mathf.FloorToInt (healing);
			healing -= Mathf.Floor (healing);
		}

		// Near-full health or half of initialHP restored sets a 10 s cooldown, which makes
		// DoUpdatePattern move to the fade branch.
		if (gidrahLogic.GetHealthFraction () > 0.95f || beamRestoreCount >= beamRestoreTarget)
		{
			beamCooldown = 10.0f;
		}

		if (!fleeing)
		{
			//	Damage the player over time
			if (beamDamageTick <= 0)
			{
				// Pitch rises with the amount restored this beam: 1 point gives 0.5 and 2 points
				// give 0.75.
				gidrah.gameObject.GetComponent<AudioSource> ().pitch = 1f - (0.5f * (1f / beamRestoreCount));
				beamDamageTick = 1;
				// Each hit deals 2 through SilentDamage, then the tick restarts from 1.
				player.gameObject.GetComponent<Player>().SilentDamage (2, 999);
			} else {
				beamDamageTick -= Time.smoothDeltaTime * beamIntensity * 2;
			}
		}

		lineRend.enabled = true;
		lineRend.SetPosition (0, gidrah.position);
		lineRend.SetPosition (1, player.position);

		Vector2 offset = lineRend.material.GetTextureOffset ("_MainTex");
		float x = offset.x;
		// Scrolls the UVs one texture width per second, wrapped back into [0, 1); the other two
		// texture layers move at 2 and 3 times that offset.
		x += 1 * Time.smoothDeltaTime;

		//	Animate UV Mapping to simulate moving laser
		while (x >= 1)
		{
			x -= 1;
		}
		offset.Set (x, 0);
		lineRend.material.SetTextureOffset ("_MainTex", offset);
		offset.Set (x * 2, 0);
		lineRend.material.SetTextureOffset ("_InterpolatorTex", offset);
		offset.Set (x * 3, 0);
		lineRend.material.SetTextureOffset ("_SecondaryTex", offset);

		// Line alpha follows beamIntensity, which tops out at 0.67.
		lineRend.material.SetFloat ("_Alpha", Mathf.Min (1f, beamIntensity));

		beamFluctuate += 0.7f;
	}
}
