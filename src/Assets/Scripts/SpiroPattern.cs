/*
 * Flight pattern that walks a gidrah along a randomized hypotrochoid around a point near the
 * origin. InitialPosition picks the curve's radii and direction, then aims at the curve point at
 * the gidrah's bearing. Each SetDestination call advances the curve angle until the next point is
 * at least a unit away, unless the gidrah is fleeing. Formation members keep firing at the player
 * on their own delay.
 */
using UnityEngine;

public class SpiroPattern : Pattern {

	// spirograph (hypotrochoid) traced by the leader; its wingmen keep the base formation on it
	private Vector3 loopCentre = Vector3.zero;
	private float ringRadius;
	private float wheelRadius;
	private float penRadius;
	private float theta;
	private float thetaStep;

	public override void InitialPosition(Transform gidrah){
		base.InitialPosition(gidrah);

		// Centre within 10 units of the origin on x and z; ring 30 to 40, wheel 0.3 to 0.45 of the
		// ring, pen 0.75 to 1.25 of the wheel.
		loopCentre = new Vector3(-10f+20f*Random.value, 0, -10f+20f*Random.value);
		ringRadius = 30f+10f*Random.value;
		wheelRadius = ringRadius*(0.3f+0.15f*Random.value);
		penRadius = wheelRadius*(0.75f+0.5f*Random.value);
		directionSign = (Random.value<0.5f)? -1f : 1f;

		// small enough that the fastest part of the loop moves about a unit per step
		float k = (ringRadius-wheelRadius)/wheelRadius;
		// At the fastest point the curve moves (R-r) + p*k per unit of theta; its inverse gives
		// about one unit per step. With R 30, r 10 and p 10, k is 2 and the step is 1/(20+20) =
		// 0.025.
		thetaStep = 1f/((ringRadius-wheelRadius)+penRadius*k);

		// enter from the rim toward the nearest part of the loop
		vec3 = gidrah.position-loopCentre;
		// theta starts at the gidrah's bearing from the centre, so the first leg heads for the
		// curve point at that angle.
		theta = Mathf.Atan2(vec3.z, vec3.x);
		finishMovement = SpiroPoint(theta);
		FaceDestination(gidrah);
	}

	public override void SetDestination(Transform gidrah){
		if(fleeing){
			SetFleeDestination(gidrah);
			return;
		}
		startMovement = gidrah.position;
		// Steps at most 50 times, so a slow stretch of the curve still gives a move of about a
		// unit.
		int safety = 50;
		do{
			theta += directionSign*thetaStep;
			finishMovement = SpiroPoint(theta);
		}while(--safety>0 && Vector3.Distance(startMovement, finishMovement)<1f);
		FaceDestination(gidrah);
	}

	public override void DoUpdateFormation(Transform gidrah){
		base.DoUpdateFormation(gidrah);

		// wingmen hold station but still shoot
		fireDelay -= Time.deltaTime;
		if(fireDelay<=0){
			// The negative overshoot is added back to the delay FireWeapon leaves; if no shot went
			// out, the delay creeps toward zero by one frame's time and is tried again.
			float backupFireDelay = fireDelay;
			if(FireWeapon(gidrah)){
				fireDelay += backupFireDelay;
			}else{
				fireDelay += Time.deltaTime;
			}
		}
	}

	public override bool FireWeapon(Transform gidrah){
		if(fleeing){
			return false;
		}
		if(IsOutOfBounds()){
			return false;
		}
		Transform target = GameObject.Find("Player").transform;
		float xDelta = target.position.x-gidrah.position.x;
		float zDelta = target.position.z-gidrah.position.z;
		// Directly under the player there is no aim direction, so there is no shot.
		if((xDelta==0)&&(zDelta==0)){
			return false;
		}
		// Atan2(x, z) measures from +z toward +x, matching Fire(sin, cos) as an (x, z) direction.
		float angle = Mathf.Atan2(xDelta,zDelta)*Mathf.Rad2Deg;
		if(angularDeviation>0){
			// Uniform spread of up to angularDeviation degrees either way.
			angle+=(-angularDeviation+2*Random.value*angularDeviation);
		}
		angle*=Mathf.Deg2Rad;
		GameObject bullet = Object.Instantiate(bulletPrefab);
		bullet.transform.parent = GameObject.Find("Bullets").transform;
		bullet.transform.position = gidrah.position;
		bullet.GetComponent<Bullet>().Fire(Mathf.Sin(angle), Mathf.Cos(angle));
		FiredWeapon();
		return true;
	}

	private Vector3 SpiroPoint(float t){
		// The wheel centre circles at R-r while the pen turns the other way k times as fast.
		float k = (ringRadius-wheelRadius)/wheelRadius;
		float x = (ringRadius-wheelRadius)*Mathf.Cos(t)+penRadius*Mathf.Cos(k*t);
		float z = (ringRadius-wheelRadius)*Mathf.Sin(t)-penRadius*Mathf.Sin(k*t);
		return loopCentre+new Vector3(x, 0, z);
	}

	private void FaceDestination(Transform gidrah){
		float x = finishMovement.x-gidrah.position.x;
		float z = finishMovement.z-gidrah.position.z;
		startRotation = gidrah.localRotation;
		// When already on the target, finishRotation keeps its previous value.
		if((x!=0)||(z!=0)){
			finishRotation = Quaternion.Euler(0f, Mathf.Atan2(x,z)*Mathf.Rad2Deg, 0f);
		}
	}
}
