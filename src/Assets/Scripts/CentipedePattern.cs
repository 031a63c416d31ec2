/*
 * This pattern moves centipede segments along a shrinking looped path. Each segment finds its
 * index among all objects tagged centipedepattern by matching its own unique name, and that index
 * offsets both its position on the path and its first shot. The orbit direction sign is shared as
 * a static by every segment. When segments die, the survivors re-index and slide smoothly to their
 * new places, the head keeps the particle effect, and each of the others faces the next segment.
 * DoUpdatePattern moves a segment toward the point SetDestination computed and fires on a
 * staggered delay.
 */
using UnityEngine;

public class CentipedePattern : Pattern {
	private	float	iamStep = 1;
	
	private float orbitSpeed = 0;
	private static float orbitDirectionSign = 0;
	private float orbitAngle = 0;
	private float orbitRadius = 0;
	
	private Bullet bulletLogic;
	private Transform player;
	
	private bool dead = false;
	private float aiming = 0;
	private Player playerLogic;
	
	private bool gotOthers = false;
	private int iam;
	
	private GameObject[] others;
	
	private Transform bulletTransform;
	
	private int	otherCount;
	private float newIam;
	private float	oldIam;
	
	private ParticleSystem parts;
	
	public override void InitialPosition(Transform gidrah)
	{
		gidrahTransform = gidrah;
		// The GUID makes each name unique, so the name lookup finds exactly this segment's index.
		this.name = GetType () + "_" + System.Guid.NewGuid ();
		orbitSpeed = Phases.difficulty * maxSpeed;
		orbitAngle = 0;
		orbitRadius = 100;
		others = GameObject.FindGameObjectsWithTag("centipedepattern");
		
		int i = -1;
		while (++i < others.Length) {
			if (others[i].name == this.name) {
				iam = i;
			}
		}
		
		otherCount = others.Length;
		// The first shots are staggered in proportion to the index, so segments spread across one
		// fire interval.
		fireDelay = fireInterval / otherCount * iam;
		
		float previousAngle = orbitAngle;
		orbitDirectionSign = directionSign;
		
		orbitAngle = orbitDirectionSign * Mathf.Deg2Rad * (iam * 5);
		orbitAngle += previousAngle;
		// Each index adds π/72 (2.5°) along the path. For index 0 at angle 0, x is 0 and z is 100,
		// so the head starts at (0, 0, 101) and moves inward to (0, 0, 100).
		float ia =	orbitAngle + 0.5f * 2 * Mathf.PI / 72f * iam;
		float beta = Mathf.Sin (ia*0.5f);	
		float gamma = Mathf.Cos (ia*0.13f);	
		
		float x = orbitRadius * beta * Mathf.Sin (ia);
		float z = orbitRadius * gamma * Mathf.Cos (ia);
		finishMovement = new Vector3(x,0,z);
		startMovement = finishMovement*1.01f;
		
		gidrah.transform.position = startMovement;
		gidrah.gameObject.name = "GCentipede_" + iam;
		
		parts = gidrah.gameObject.GetComponentInChildren<ParticleSystem>();
		if (iam == 0) {
			parts.Play ();
		} else {
			parts.Stop ();
		}
		
	}
	
	public override void DoUpdatePattern(Transform gidrah)
	{
		orbitAngle += Time.smoothDeltaTime*Mathf.Deg2Rad*30;
		
		if (player == null) {
			player = GameObject.Find ("Player").transform;
			playerLogic = player.GetComponent<Player>();
			
			bulletLogic = bulletPrefab.GetComponent<Bullet>();
		}

		gidrah.transform.position = Vector3.MoveTowards (gidrah.transform.position, finishMovement, orbitSpeed * Time.smoothDeltaTime) ;

		// The last segment turns gradually toward its travel direction, while each of the others
		// looks at the next segment.
		if(iam == others.Length-1) {
			gidrah.transform.localRotation = Quaternion.RotateTowards (gidrah.localRotation, finishRotation, turnFactor * Time.smoothDeltaTime);
		} else if(iam+1 < others.Length && others[iam+1]!=null) {
			gidrah.LookAt(others[iam+1].transform.position);
		}
		
		SetDestination(gidrah);
		
		fireDelay -= Time.deltaTime;
		// If a shot is fired, the negative remainder saved before firing is added to whatever
		// delay FireWeapon leaves. If no shot goes out, the delay grows by one frame so a retry
		// comes soon.
		if(fireDelay<=0) {
			float backupFireDelay = fireDelay;
			if(FireWeapon(gidrah)){
				fireDelay += backupFireDelay;
			}else{
				fireDelay += Time.deltaTime;
			}
		}
	}

	public override void SetDestination(Transform gidrah)
	{
		
		if (player == null) {
			player = GameObject.Find ("Player").transform;
			playerLogic = player.GetComponent<Player>();
			
			bulletLogic = bulletPrefab.GetComponent<Bullet>();
		}
		if(Phases.phase == Phases.PHASE_END_EXPLODE) {
			if(false==dead) {
				dead = true;
				gidrah.gameObject.GetComponent<Gidrah>().Die();
			}
			return;
		}

		if (player == null) {
			player = GameObject.Find ("Player").transform;
		}

		
		float place = iam;
		GameObject[] tagged = GameObject.FindGameObjectsWithTag("centipedepattern");
		// A change in the tagged count means a segment was added or removed, so the index is
		// recomputed. A new index resets iamStep, which eases the segment's place from the old
		// slot to the new one over about one second.
		if(otherCount != tagged.Length) {
			others = tagged;
			oldIam = iam;
			int i = -1;
			while (++i < others.Length) {
				if (others[i].name == this.name) {
					iam = i;
				}
			}
			newIam = iam;
			if(newIam!=oldIam) {
				iamStep = 0f;
			}
			otherCount = others.Length;
			gidrah.gameObject.name = "GCentipede_" + iam;

			if (iam == 0) {
				parts.Play ();
			} else {
				parts.Stop ();
			}
		} else if(iamStep<1) {
			float previousAngle = orbitAngle;
			orbitDirectionSign = directionSign;
			
			// Only this frame's change in the smoothed place is turned into an angle step of 5°
			// per slot, so the orbit angle shifts gradually instead of jumping.
			orbitAngle = orbitDirectionSign * Mathf.Deg2Rad * ((Mathf.SmoothStep(oldIam,newIam,iamStep + Time.smoothDeltaTime) - Mathf.SmoothStep(oldIam,newIam,iamStep)) * 5);
			orbitAngle += previousAngle;

			iamStep += Time.smoothDeltaTime;
			place = Mathf.SmoothStep(oldIam,newIam,iamStep);
		}
		
		startMovement = gidrah.transform.position;
		float ia =	orbitAngle + 0.5f * 2 * Mathf.PI / 72f * place;
		float beta = Mathf.Sin (ia*0.5f);	
		float gamma = Mathf.Cos (ia*0.13f);	
		float x = orbitRadius * beta * Mathf.Sin (ia);
		float z = orbitRadius * gamma * Mathf.Cos (ia);

		// The radius shrinks by 5 per second down to 35, so it takes 13 seconds to come in from
		// 100.
		orbitRadius = Mathf.Max (35, orbitRadius - 5*Time.smoothDeltaTime);

		finishMovement = new Vector3(x,0,z);
		// Speed is set to three times the gap, so the segment covers each new gap in about a third
		// of a second.
		orbitSpeed = Vector3.Distance(startMovement, finishMovement) * 3;
		
		vec3 = (finishMovement - startMovement).normalized;

		float a = Mathf.Atan2 (vec3.x, vec3.z) * Mathf.Rad2Deg;
		startRotation = gidrah.localRotation;
		finishRotation = Quaternion.Euler (0, a, 0);
	}

	public override bool FireWeapon(Transform gidrah)
	{
		if(fleeing) {
			return false;
		}
	
		if(IsOutOfBounds()){
			return false;
		}
	
		// Shots are fired only within 30 units of the origin, and each goes in a uniformly random
		// direction.
		if(gidrah.transform.position.magnitude > 30) {
			return false;
		}
	
		float vx;
		float vz;
		float va = Mathf.PI*2 * Random.value;
		vx = Mathf.Sin(va);
		vz = Mathf.Cos(va);
		
		if((vx==0) && (vz==0)){
			return false;
		}
	
		vec3.Set(gidrah.transform.position.x, gidrah.transform.position.y, gidrah.transform.position.z);
		
		if (bulletTransform == null) {
			bulletTransform = GameObject.Find ("Bullets").transform;
		}

		GameObject bullet = Instantiate(bulletPrefab);
		bullet.transform.parent = bulletTransform;
		bullet.transform.position = vec3;
		
		bullet.GetComponent<Bullet>().Fire(vx,vz);
		
		FiredWeapon();

		return true;
	}

}
