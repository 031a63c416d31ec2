/*
 * Steers a UFO enemy along short straight legs and fires at the player on a timer. DoUpdatePattern
 * moves the transform toward finishMovement each frame and asks SetDestination for a new leg once
 * the current one is used up. SetDestination keeps the craft weaving within 25 units of the origin
 * and turns it back when it strays further out. The fire countdown in DoUpdatePattern calls
 * FireWeapon, which shoots a bullet along the ground plane toward the object named Player.
 */
using UnityEngine;

public class UFOFighterPattern : Pattern
{

	private float orbitRadiusBase = 75;
	private float orbitSpeed;
	private float orbitAngle;
	private float radiusSeed;
	private int mountFire = 1;
	private float maxSpinUp = 0.250f;
	private float spinUp = 0.250f;
	private Vector3 scanDirection = Vector3.zero;
	private Transform player;
	private float scanAngle;
	private float deviation;
	private Vector3 extraStart;
	private Vector3 extraFinish;
	private float orbitOffset;

	public UFOFighterPattern ()
	{
		
	}
	
	public override void InitialPosition (Transform gidrah)
	{
		base.InitialPosition (gidrah);
		orbitAngle = 0;
		SetDestination (gidrah);
		gidrah.position = finishMovement;
		movementStep = 1;
	}
	
	public override void DoUpdatePattern (Transform gidrah)
	{
		vec3 = gidrah.position;
		gidrah.position = Vector3.MoveTowards (gidrah.position, finishMovement, maxSpeed * Time.smoothDeltaTime);
		gidrah.localRotation = Quaternion.RotateTowards (gidrah.localRotation, finishRotation, turnFactor * Time.smoothDeltaTime);
		float d = Vector3.Distance (vec3, gidrah.position);
		// d is how far the craft actually moved this frame. A new leg starts when it did not move,
		// or when less than one more such step remains, e.g. a 0.5 step with 0.3 left.
		if (d == 0 || Vector3.Distance (gidrah.position, finishMovement) < d) {
			SetDestination (gidrah);
		}
		
		//	FIRE DELAY
		fireDelay -= Time.smoothDeltaTime;
		if (fireDelay <= 0) {
			float oldDelay = fireDelay;
			// oldDelay is zero or negative, so after a shot it takes this frame's overshoot off
			// whatever delay the shot leaves.
			if (FireWeapon (gidrah)) {
				fireDelay += oldDelay;
			} else {
				// Adding back this frame's decrement holds the countdown where it was, so a
				// refused shot is retried next frame.
				fireDelay += Time.smoothDeltaTime;
			}
		}
	}
	
	public override void SetDestination (Transform gidrah)
	{
		if (fleeing) {
			SetFleeDestination (gidrah);
			return;
		}

		// The previous leg's vector sets the heading of the next one. It is not normalized, so its
		// length carries into the outer branch below.
		Vector3 oldDirection = finishMovement - startMovement;
		extraStart = finishMovement;
		extraFinish = finishMovement + oldDirection;

		// With no previous leg, the craft heads toward the origin with a length of 5.
		if (oldDirection.magnitude == 0) {
			oldDirection = gidrah.position.normalized * -5;
		}
		// At 25 units or more from the origin the craft turns back. The straight leg is 2.5 times
		// the old vector, and it is replaced by a 2.5-unit leg turned 15 degrees whenever 5 units
		// along that turn ends nearer the origin.
		if (gidrah.position.magnitude >= 25) {
			startMovement = gidrah.position;
			startRotation = gidrah.localRotation;
			finishMovement = startMovement + oldDirection * 2.5f;
			float ang = Mathf.Atan2 (oldDirection.x, oldDirection.z);
			ang *= Mathf.Rad2Deg;
			ang += 15;
			ang *= Mathf.Deg2Rad;
			oldDirection = new Vector3 (Mathf.Sin (ang), 0, Mathf.Cos (ang));
			if ((startMovement + oldDirection * 5f).magnitude < finishMovement.magnitude) {
				finishMovement = startMovement + oldDirection * 2.5f;
			}
			
			// Picks a new weaving turn of 3 to 20 degrees, with a random sign, for when the craft
			// is back inside 25 units.
			deviation = 3 + 17f * Random.value;
			if (Random.value >= 0.5f) {
				deviation = -deviation;
			}
		} else {
			// Inside the radius each leg is 2.5 units long and turned by deviation degrees from
			// the last, so the path curves steadily. The small random drift keeps the curve from
			// repeating exactly.
			float ang = Mathf.Atan2 (oldDirection.x, oldDirection.z);
			ang *= Mathf.Rad2Deg;
			ang += deviation;
			ang *= Mathf.Deg2Rad;
			oldDirection = new Vector3 (Mathf.Sin (ang), 0, Mathf.Cos (ang));
			startMovement = gidrah.position;
			startRotation = gidrah.localRotation;
			finishMovement = startMovement + oldDirection * 2.5f;
			deviation += Random.value * 0.02f;
		}
		float x = finishMovement.x - startMovement.x;
		float z = finishMovement.z - startMovement.z;
		// Atan2(x, z) gives the yaw from +Z toward +X, matching the Sin/Cos order used to build
		// the directions, so the craft faces along the leg.
		float a = Mathf.Atan2 (x, z) * Mathf.Rad2Deg;
		finishRotation = Quaternion.Euler (0, a, 0);
		movementStep = 0.0f;
		// The rate is maxSpeed over the leg length, e.g. 5 / 2.5 = 2.
		movementStepRate = maxSpeed / Vector3.Distance (startMovement, finishMovement);
	}
	
	public override bool FireWeapon (Transform gidrah)
	{
		if (fleeing) {
			return false;
		}
		if (fireDelay <= 0) {
			float x, z;
			
			Vector3 pos;
			
			// Aim is taken on the X-Z plane only; any height difference is ignored.
			Transform player = GameObject.Find ("Player").transform;
			x = player.position.x - gidrah.position.x;
			z = player.position.z - gidrah.position.z;
			Vector3 newDirection = new Vector3 (x, 0, z);
			newDirection.Normalize ();
			x = newDirection.x;
			z = newDirection.z;
			// Directly above or below the player the normalized aim is zero, so no bullet is
			// spawned.
			if (x == 0 && z == 0) {
				return false;
			}
			pos = gidrah.position;
			
			GameObject bullet = Instantiate (bulletPrefab);
			bullet.transform.parent = GameObject.Find ("Bullets").transform;
			bullet.transform.position = pos;
			
			bullet.GetComponent<Bullet> ().Fire (x, z);
			
			// mountFire alternates between 1 and 2 on each shot.
			if (++mountFire > 2) {
				mountFire = 1;
			}

			FiredWeapon ();

			return true;
		}
		return false;
	}
}
