/*
 * Flies an enemy (gidrah) along straight chords across a 75-unit circle and, within range, locks a
 * tractor beam onto the Player while firing bullets or dropping spawns. InitialPosition picks the
 * first chord; DoUpdatePattern moves along it each frame and calls SetDestination on arrival.
 * beamIntensity is the shared state between DoUpdatePattern and TractorBeam: it ramps up in range,
 * drains out of it, and drives the line alpha, the particles and the sound.
 */
using UnityEngine;

public class TractorPattern : Pattern
{		
	public bool enableTractorBeam = true;
	
	public bool varyPassthru;
	
	bool pathInitialized;
	Vector3 pathStart;
	Vector3 pathFinish;
	
	float beamFluctuate;	
	float beamIntensity;
	bool hasTractorBeam;
	Color c1;
	
	//Clientside
	LineRenderer line;
	GameObject particles;
	Transform player;
	
	//Beam stuff	
	public GameObject spawnPrefab;
	
	float tractorBeamRange = 15f;
	
	Vector2 offset = Vector2.zero;
	
	public override void InitialPosition (Transform gidrah)
	{
		// Start and finish lie on the 75-unit circle; the finish angle is the start plus the fixed
		// offset plus up to one radian.
		float angle = Random.value * 2 * Mathf.PI;
		float startX = 75 * Mathf.Sin(angle);
		float startZ = 75 * Mathf.Cos(angle);
		
		angle += 2.6415927f + Random.value;
		float finishX = 75 * Mathf.Sin(angle);
		float finishZ = 75 * Mathf.Cos(angle);
		
		pathStart = new Vector3 (startX, 0, startZ);
		pathFinish = new Vector3 (finishX, 0, finishZ);
		
		float dx = finishX - startX;
		float dz = finishZ - startZ;		
		// Atan2(dx, dz) gives the yaw from +Z, so the enemy faces along its chord.
		angle = Mathf.Atan2(dx, dz) * 180 / Mathf.PI;
		
		gidrah.localRotation = Quaternion.Euler (0, angle, 0);
		gidrah.position = pathStart;
		
		startMovement = pathStart;
		finishMovement = pathFinish;
		startRotation = gidrah.localRotation;
		finishRotation = gidrah.localRotation;
		
		salvoCount = salvoSize;
		movementStep = 0;
		// Steps per second equal difficulty times maxSpeed over the chord length.
		movementStepRate = Phases.difficulty * maxSpeed / Vector3.Distance (startMovement, finishMovement);
		// The first shot comes after half to all of fireInterval, so enemies do not fire together.
		fireDelay = (0.5f * fireInterval) + (0.5f * fireInterval * Random.value);
	
		// Range grows with difficulty; difficulty 1.5 gives 15 units.
		tractorBeamRange = 10 * Phases.difficulty;
	}		
		
	public override void SetDestination (Transform gidrah) 
	{			
		if (fleeing)
		{
			SetFleeDestination (gidrah);
			return;
		}
		
		// With varyPassthru each pass picks a fresh random chord; otherwise the enemy jumps back
		// to pathStart and repeats the same chord.
		if (varyPassthru)
		{
			float angle = Random.value * 2 * Mathf.PI;
			float startX = 75 * Mathf.Sin(angle);
			float startZ = 75 * Mathf.Cos(angle);
			
			angle += 2.6415927f + Random.value;
			float finishX = 75 * Mathf.Sin(angle);
			float finishZ = 75 * Mathf.Cos(angle);
			
				
			pathStart = new Vector3 (startX, 0, startZ);
			pathFinish = new Vector3 (finishX, 0, finishZ);			
			
			gidrah.position = pathStart;	
			startMovement = pathStart;
			finishMovement = pathFinish;			
			
			float dx = finishMovement.x - startMovement.x;
			float dz = finishMovement.z - startMovement.z;
			float angle2 = Mathf.Atan2(dx, dz) * 180 / Mathf.PI;
			
			gidrah.LookAt (finishMovement);
			startRotation = gidrah.rotation;
			finishRotation = gidrah.rotation;
			
			roll = 0;
		}
		else
		{		
			gidrah.position = new Vector3(pathStart.x, 0, pathStart.z);
			startMovement = new Vector3(pathStart.x, 0, pathStart.z);
			finishMovement = new Vector3 (pathFinish.x, 0, pathFinish.z);			
			
			float dx = finishMovement.x - startMovement.x;
			float dz = finishMovement.z - startMovement.z;
			float angle = Mathf.Atan2(dx, dz) * 180 / Mathf.PI;
		
			gidrah.LookAt (finishMovement);
			startRotation = gidrah.localRotation;
			finishRotation = gidrah.localRotation;
			
			roll = 0;
		}
	}
	
	public override void DoUpdatePattern (Transform gidrah)
	{		
		//This is going to fire once, the first time DoUpdatePattern is run.
		if (player == null)
		{			
			if (enableTractorBeam && gidrah.FindChild ("TractorParticles") != null)
			{
				line = gidrah.gameObject.GetComponent<LineRenderer>();
				particles = gidrah.FindChild ("TractorParticles").gameObject;			
				hasTractorBeam = true;
			}				
			
			player = GameObject.Find ("Player").transform;
		}
		
		if (hasTractorBeam)
		{
			offset = line.material.GetTextureOffset ("_MainTex");
			float x = offset.x;
			x -= 1f * Time.smoothDeltaTime;						
			// The scroll offset is kept above 1, so 0.98 becomes 1.98; the other two textures
			// scroll at twice and four times that rate.
			while (x <= 1f){x+=1f;}
			offset.Set (x, 0f);		
			line.material.SetTextureOffset ("_MainTex", offset);
			offset.Set (x * 2f, 0f);		
			line.material.SetTextureOffset ("_InterpolatorTex", offset);
			offset.Set (x * 4f, 0f);		
			line.material.SetTextureOffset ("_SecondaryTex", offset);
			line.material.SetFloat ("_Alpha", Mathf.Max (0f, Mathf.Min (1f, beamIntensity)));		
			
			if (beamIntensity <= 0f && particles.GetComponent<ParticleSystem>().isPlaying)
			{
				particles.GetComponent<ParticleSystem>().Stop ();				
			}
		}
		
		// Bullets take priority over spawns. On a failed attempt the frame time is added back, so
		// fireDelay stays where it was and firing is retried every frame.
		if (bulletPrefab != null)
		{		
			fireDelay -= Time.smoothDeltaTime;		
			if (fireDelay <= 0)
			{		
				if (FireWeapon (gidrah))
				{
					fireDelay = fireInterval;
				}
				else
				{
					fireDelay += Time.smoothDeltaTime;
				}					
			}		
		}
		else if (spawnPrefab)
		{		
			fireDelay -= Time.smoothDeltaTime;		
			if (fireDelay <= 0)
			{		
				
				if (CreateSpawn (gidrah))
				{
					fireDelay = fireInterval;
				}
				else
				{
					fireDelay += Time.smoothDeltaTime;
				}					
			}				
		}			
		
		// MoveTowards lands exactly on finishMovement, so the equality check below catches
		// arrival.
		gidrah.position = Vector3.MoveTowards (gidrah.position, finishMovement, maxSpeed * Time.smoothDeltaTime);
		gidrah.localRotation = Quaternion.RotateTowards (gidrah.localRotation, finishRotation, turnFactor * Time.smoothDeltaTime);
		
		movementStep += movementStepRate * Time.smoothDeltaTime;
		if (gidrah.position == finishMovement)
		{
			SetDestination (gidrah);
		}
		
		if (hasTractorBeam)
		{
			// Beam only while not fleeing, in bounds, at or before the play phase, and within
			// range. Sound starts on the first frame from zero, and intensity climbs at one per
			// second up to 0.67.
			if (!fleeing && !IsOutOfBounds () && Phases.phase <= Phases.PHASE_PLAY && Vector3.Distance (gidrah.position, player.position) < tractorBeamRange)
			{
				if (beamIntensity == 0f)
				{
					gidrah.gameObject.GetComponent<AudioSource>().Play ();
				}
			
				TractorBeam (player, gidrah);
				beamIntensity = Mathf.Min (0.67f, beamIntensity + Time.smoothDeltaTime);
			}
			else if (beamIntensity > 0f)
			{
				particles.transform.position = player.position;
				beamIntensity = Mathf.Max (0f, beamIntensity - Time.smoothDeltaTime);				
				TractorBeam (player, gidrah);
				if (beamIntensity == 0f)
				{
					gidrah.gameObject.GetComponent<AudioSource>().Stop ();
				}
			}
			else
			{
				line.enabled = false;			
			}
		}
	}
	
	/// <summary>
	/// Aims the particles and line from the enemy to the player. Unless fleeing, it passes
	/// Player.Tractor a vector of length 0.5 that points toward the enemy when the player is
	/// farther than 5 units and away from it when closer.
	/// </summary>
	public void TractorBeam (Transform player, Transform gidrah)
	{	
		GameObject tractorParticles = gidrah.Find ("TractorParticles").gameObject;
		if (!tractorParticles.GetComponent<ParticleSystem>().isPlaying)
		{
			tractorParticles.GetComponent<ParticleSystem>().Play ();
		}
		
		if (line == null)
		{
			line = gidrah.gameObject.GetComponent<LineRenderer>();		
		}		
		
		tractorParticles.transform.position = player.position;
		
		vec3 = player.position - gidrah.position;
		if (!fleeing)
		{
			if (vec3.magnitude > 5f)
			{
				vec3 = vec3.normalized * 0.5f;
				player.gameObject.GetComponent<Player>().Tractor (beamIntensity, -vec3);
			}
			else
			{
				vec3 = vec3.normalized * 0.5f;
				player.gameObject.GetComponent<Player>().Tractor (beamIntensity, vec3);
			}
		}		
		
		line.enabled = true;
		line.SetPosition (0, gidrah.position);
		line.SetPosition (1, player.position);
		
		beamFluctuate += 0.7f * 1;
	}
	
	public override bool FireWeapon (Transform gidrah)
	{
		// No shot while fleeing, out of bounds, or beyond a positive standoffRange.
		if (fleeing)
		{
			return false;
		}
		
		if (IsOutOfBounds ())
		{
			return false;		
		}
		
		if (standoffRange > 0 && Vector3.Distance (player.position, gidrah.position) > standoffRange)
		{			
			return false;
		}
		
		//Prevents the '00' fire direction at 0 angle
		float vx = player.position.x - gidrah.position.x;
		float vz = player.position.z - gidrah.position.z;
		// The flat direction is normalized; it is zero when the enemy is straight above the
		// player, and then nothing fires.
		Vector3 vec = new Vector3(vx, 0, vz);				
		vec.Normalize();
		vx = vec.x;
		vz = vec.z;		
		
		Vector3 spawnPos = gidrah.position;		
		
		if (vx != 0 |vz != 0)
		{			
			GameObject bullet = Instantiate (bulletPrefab);
			bullet.transform.parent = GameObject.Find ("Bullets").transform;
			bullet.transform.position = spawnPos; 
		
			bullet.GetComponent<Bullet>().Fire (vx, vz);	
			
			FiredWeapon ();
			return true;			
		}									
		return false;	
	}
	
	/// <summary>
	/// Spawns are placed only within 30 units of the world origin.
	/// </summary>
	bool CreateSpawn (Transform gidrah)
	{
		//Larger spawn range, Tracker isn't the killer it's meant to be.
		if (gidrah.position.magnitude > 30)
		{
			return false;
		}
	
		GameObject spawn = Instantiate (spawnPrefab);
		spawn.transform.position = gidrah.position;	
		return true;
	}
}
