/*
 * Brings a warship from a random point far out and below onto a circular orbit around the origin,
 * then runs its weapons and spawning while it circles. InitialPosition sets the entry path and
 * caches mount points and the player. DoUpdatePattern eases the entry with SmoothStep and returns
 * early until it ends, then follows orbit hops from SetDestination. While orbiting, it fires
 * bullets and periodic missile sweeps between the two mount points, toggles an optional shield
 * that pauses all firing and spawning, and spawns weighted random enemies. At the end-explosion
 * phase it kills its own Gidrah once.
 */
using UnityEngine;

public class WarshipPattern : Pattern
{
    public GameObject commonSpawnPrefab, uncommonSpawnPrefab, rareSpawnPrefab, missilePrefab;
	public float spawninterval;
	public bool hasShield;
	public float shieldUpDuration, shieldDownDuration;
	float spawnDuration;
	/// <summary>
	/// Set to maxSpeed/10; each hop advances orbitAngle by directionSign*orbitSpeed*0.01 radians.
	/// </summary>
	float orbitSpeed;
	float orbitAngle;
	/// <summary>
	/// 40 plus the x scale, so larger ships circle farther out.
	/// </summary>
	float orbitRadius;
	GameObject shield;
	float shieldDuration;
	/// <summary>
	/// True means the shield is up. Since shieldDuration starts at 0, the first timer check after
	/// the entry lowers it and opens fire.
	/// </summary>
	bool shieldState = true;
	bool dead = false;
	Transform mountPoint1, mountPoint2;
	Bullet bulletLogic;
	Transform player;
	Player playerLogic;
	float missileDelay = 0;
	/// <summary>
	/// Fraction from 0 to 1 along the line from mountPoint1 to mountPoint2 where the next missile
	/// launches.
	/// </summary>
	float missilePortStep = 0;
	bool missilesFiring = false;
	/// <summary>
	/// True only during the entry glide; SetDestination clears it on the first orbit hop.
	/// </summary>
	bool smoothStep = true;

	public override void InitialPosition(Transform gidrah)
	{
		//	Randomize movement and position
		float angle = Random.value * Mathf.PI * 2;
		float x = Mathf.Sin (angle);
		float z = Mathf.Cos (angle);
		angle = Mathf.Atan2 (x, z) * Mathf.Rad2Deg;
		
		spawnDuration = spawninterval;
		
		orbitSpeed = maxSpeed / 10;
		orbitAngle = angle;
		orbitRadius = 40 + gidrah.localScale.x;
		directionSign = SetDirectionSIgn();
		
		// Entry depth is half the planet's y, or -500 in survival mode.
		float y = GameObject.Find ("Planet").transform.position.y / 2;
		if (Phases.gameMode == Phases.GAMEMODE_SURVIVAL)
		{
			y = -500;
		}
		
		//	Entering the battle
		transform.position = new Vector3 (15 * x, y, 15 * z);
		
		//	And final position for entering
		startMovement = new Vector3 (transform.position.x * 25, transform.position.y, transform.position.z * 25);
		movementStep = 0;
		
		startRotation = Quaternion.Euler (-90, 0, 0);
		finishRotation = startRotation;
		
		// In radians here: the first orbit point is a quarter turn around from the entry bearing,
		// in the direction of directionSign.
		orbitAngle = Mathf.Atan2 (startMovement.x, startMovement.z) + (directionSign * Mathf.PI/2);
		x = orbitRadius * (Mathf.Sin (orbitAngle));
		z = orbitRadius * (Mathf.Cos (orbitAngle));
		finishMovement = new Vector3 (x, 0, z);
		// Entry runs at five times maxSpeed over the path length, before the depth boost below.
		movementStepRate = (maxSpeed * 5) / (Vector3.Distance (startMovement, finishMovement));
		angle = Mathf.Atan2 (x, z) * Mathf.Rad2Deg;
		// The extra 90 degrees faces the ship along the orbit tangent rather than toward the
		// centre.
		angle += directionSign * 90;
		finishRotation = Quaternion.Euler (0, angle, 0);
		
		mountPoint1 = gidrah.Find ("MountPoint1");
		mountPoint2 = gidrah.Find ("MountPoint2");
		bulletLogic = (Bullet) bulletPrefab.GetComponent ("Bullet");
		player = GameObject.Find ("Player").transform;
		playerLogic = (Player) player.GetComponent ("Player");
		missileDelay = 5;
		missilePortStep = 0;
	}

	public override void DoUpdatePattern(Transform gidrah)
    {
		if (hasShield && shield == null)
		{
			shield = FindChildGameObject (gidrah, "ShieldBubble");
		}

        //  Smooth step left or right movement
        if (smoothStep)
        {
			// Deep below, the step is sped up by y/-25: at y = -100 it advances 4 times faster,
			// and above y = -25 at the normal rate.
			movementStep += movementStepRate * Time.smoothDeltaTime * Mathf.Max (1, gidrah.position.y / -25);

            gidrah.position = new Vector3(Mathf.SmoothStep (startMovement.x, finishMovement.x, movementStep),
			                              Mathf.SmoothStep (startMovement.y, finishMovement.y, movementStep),
			                              Mathf.SmoothStep (startMovement.z, finishMovement.z, movementStep));
            gidrah.localRotation = Quaternion.Lerp(startRotation, finishRotation, movementStep);

            if (movementStep >= 1)
            {
                SetDestination(gidrah);
				movementStep = 0;
            }

            // Nothing fires, spawns or toggles the shield during the entry glide.
            return;
        }
        
        //  Normal movement
		gidrah.position = Vector3.MoveTowards (gidrah.position, finishMovement, maxSpeed * Time.smoothDeltaTime);
		gidrah.localRotation = Quaternion.RotateTowards (gidrah.localRotation, finishRotation, turnFactor * Time.smoothDeltaTime);
		movementStep += movementStepRate * Time.smoothDeltaTime;
		// MoveTowards lands exactly on the target, so exact equality detects arrival.
		if (gidrah.position == finishMovement)
		{
			SetDestination (gidrah);
		}

		//	Missiles trigger
		if (missilePrefab != null)
		{
			missileDelay -= Time.smoothDeltaTime;
			if (missileDelay < 0)
			{
				// The first expiry only arms the sweep. Later expiries fire every 0.1 s, stepping
				// 0.1 along the mounts (about ten missiles), then wait 20 s.
				if (!missilesFiring)
				{
					missilesFiring = true;
					missilePortStep = 0;
				} else 
				{
					FireMissile (gidrah);

					missileDelay = 0.1f;
					missilePortStep += 0.1f;

					if (missilePortStep >= 1)
					{
						missilesFiring = false;
						missileDelay = 20;
					}
				}
			}
		}

		if (hasShield)
		{
			shieldDuration -= Time.smoothDeltaTime;

			if (shieldDuration < 0)
			{
				if (fleeing)
				{
					// While fleeing, the shield is dropped and the 999 timers stop bullets,
					// missiles and further shield cycles.
					fireDelay = 999;
					missileDelay = 999;
					salvoCount = 0;
					shield.GetComponent<Renderer>().enabled = false;
					shield.GetComponent<Collider>().enabled = false;
					shieldDuration = 999;
					shieldState = false;
				} else
					
				if (shieldState)
				{
					// Shield drops: spawning and bullets resume at once, missiles after half the
					// down time, and the salvo is refilled.
					spawnDuration = 0;
					fireDelay = 0;
					missileDelay = shieldDownDuration * 0.50f;
					
					//	Start firing again
					salvoCount = salvoSize;
					
					shield.GetComponent<Renderer>().enabled = false;
					shield.GetComponent<Collider>().enabled = false;
					shieldDuration = shieldDownDuration;
					shieldState = false;
				} else {
					//	Stop firing temporarily
					if (!shutdownFeature)
					{
						shield.GetComponent<Renderer>().enabled = true;
						shield.GetComponent<Collider>().enabled = true;
						shieldDuration = shieldUpDuration;
						shieldState = !shieldState;
						fireDelay = 999;
						spawnDuration = 999;
						missileDelay = 999;
					}
				}
			}
		}
		//  Fire bullets
        if (bulletPrefab != null)
        {
            fireDelay -= Time.smoothDeltaTime;
            if (fireDelay <= 0)
            {
                FireWeapon(gidrah);
            }
        }
        
        //  Spawn enemies
        spawnDuration -= Time.smoothDeltaTime;
        if (spawnDuration <= 0)
        {
            // Adding the interval keeps a steady spawn rhythm even if a frame overshoots.
            spawnDuration += spawninterval;
            
            float chance = Random.value * 100;

			// 85% common, 13% uncommon and 2% rare.
			if (chance < 85)
			{
            	DoSpawn (gidrah, commonSpawnPrefab);
			} else if (chance < 98) {
				DoSpawn (gidrah, uncommonSpawnPrefab);
			} else {
				DoSpawn (gidrah, rareSpawnPrefab);
			}
        }

		if (Phases.phase == Phases.PHASE_END_EXPLODE)
		{
			// The flag makes Die run only once, although this phase lasts many frames.
			if (!dead)
			{
				dead = true;
				Gidrah gidrahLogic = (Gidrah) gidrah.gameObject.GetComponent ("Gidrah");
				gidrahLogic.Die ();
			}
		}
	}
    
    private void DoSpawn(Transform gidrah, GameObject prefab)
    {
        if (fleeing)
            return;

        GameObject spawn;
        // Skips spawning once more than 40 gidrah-tagged objects exist; the new spawn starts at
        // the ship's position and plays its spawn sound.
        if (GameObject.FindGameObjectsWithTag("gidrah").Length <= 40)
        {
            spawn = Instantiate(prefab);
			spawn.transform.position = gidrah.transform.position;
			Gidrah gidrahLogic = (Gidrah) spawn.GetComponent ("Gidrah");
            gidrahLogic.OverridePatternStartup (gidrah);
			gidrah.gameObject.GetComponent<AudioSource>().Play ();	//	Play spawn sound
        }
    }

	public override void SetDestination(Transform gidrah)
	{
		//	Formula for calculating final x and z
		//	Essentially it is the Unit Circle
		//	x = r * ( sin (angle));
		//	z = r * ( cos (angle));
		//	where angle is in radians, or in degrees ( theta_degrees * PI / 180)
		
		if (fleeing)
		{
			base.SetFleeDestination (gidrah);
			return;
		}
		
		// The first hop after the entry restarts the spawn and fire timers at their full
		// intervals.
		if (smoothStep)
		{
			smoothStep = false;
			spawnDuration = spawninterval;
			fireDelay = fireInterval;
		}
		
		startMovement = gidrah.position;
		// For example, maxSpeed 20 gives orbitSpeed 2, so each hop moves 0.02 radians along the
		// orbit.
		orbitAngle += directionSign * orbitSpeed * 0.01f;
		float x = orbitRadius * Mathf.Sin (orbitAngle);
		float z = orbitRadius * Mathf.Cos (orbitAngle);
		finishMovement = new Vector3 (x, 0, z);
		float angle = Mathf.Atan2 (x, z) * Mathf.Rad2Deg;
		angle += directionSign * 90;
		
		startRotation = gidrah.localRotation;
		finishRotation = Quaternion.Euler (0, angle, 0);
		
		// Subtracting rather than zeroing keeps any overshoot past 1.
		movementStep -= 1;
		movementStepRate = maxSpeed / (Vector3.Distance (startMovement, finishMovement));
	}
	
	/// <summary>
	/// Aims from the ship's centre toward the player but spawns the bullet at mountPoint1. Returns
	/// true when a bullet is spawned.
	/// </summary>
	public override bool FireWeapon(Transform gidrah)
	{
		if (fleeing)
		{
			return false;
		}
		
		float x,y;
		float c = bulletLogic.bulletSpeed * Phases.difficulty;
		
		vec3 = (player.position - gidrah.position).normalized;
		
		x = vec3.x;
		y = vec3.z;
		
		if (!(x == 0 && y == 0))
		{
			GameObject ammo = Instantiate (bulletPrefab);
			ammo.transform.parent = (GameObject.Find ("Bullets")).transform;
			ammo.transform.position = mountPoint1.position;
			Bullet bulletLogic = (Bullet) ammo.GetComponent ("Bullet");
			bulletLogic.Fire (x, y);		//	Fire target direction is adjusted relative forward

			FiredWeapon ();
			return true;
		}
		return false;
	}

	public void FireMissile(Transform gidrah)
	{
		if (fleeing)
		{
			return;
		}
		
		float x,y;
		float c = this.bulletLogic.bulletSpeed * Phases.difficulty;
		
		// Both aim and spawn point use the same spot between the mounts, chosen by
		// missilePortStep.
		vec3 = (player.position - Vector3.Lerp (mountPoint1.position, mountPoint2.position, missilePortStep)).normalized;
		
		x = vec3.x;
		y = vec3.z;

		GameObject ammo = Instantiate (missilePrefab);
		ammo.transform.parent = (GameObject.Find ("Bullets")).transform;
		ammo.transform.position = Vector3.Lerp (mountPoint1.position, mountPoint2.position, missilePortStep);
		Bullet bulletLogic = (Bullet) ammo.GetComponent ("Bullet");
		bulletLogic.Fire (x, y);		//	Fire target direction is adjusted relative forward

		FiredWeapon ();
		return;
	}
	
	/// <summary>
	/// Reports no shield once the phase is past play; otherwise it gives shieldState, but only for
	/// shielded ships.
	/// </summary>
	public override bool IsShieldUp()
	{
		if (Phases.phase > Phases.PHASE_PLAY)
			return false;
		
		if (hasShield)
			return shieldState;
		
		return false;
	}

	/// <summary>
	/// Depth-first search returning the first descendant with the given name, or null when none
	/// matches.
	/// </summary>
	private GameObject FindChildGameObject(Transform node, string find)
	{
		GameObject result = null;

		for (int i = 0; i < node.childCount; i++)
		{
			if (node.GetChild (i).gameObject.name == find)
			{
				return node.GetChild (i).gameObject;
			} else if (node.GetChild (i).childCount > 0) {
				result = FindChildGameObject (node.GetChild (i), find);
				if (result != null)
					return result;
			}
		}

		return result;
	}
}
