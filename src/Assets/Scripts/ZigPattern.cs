/*
 * Sets up a Pattern that starts a gidrah on a radius-50 circle at a random bearing and moves it
 * inward toward that bearing. InitialPosition picks the start and finish points, the heading, a
 * random first fire delay and a step rate scaled by difficulty and path length. FireWeapon either
 * shoots along the fixed travel direction when a sphere cast ahead finds something on layer 8, or
 * aims at "Player" with optional spread. It then spawns a bullet under "Bullets" and calls
 * FiredWeapon.
 */
using UnityEngine;

public class ZigPattern : Pattern {

	Ray ray;
	RaycastHit hit;

	public override void InitialPosition(Transform gidrah){
		float radians = Random.value*360*Mathf.Deg2Rad;
		float x=Mathf.Sin(radians)*50;
		float z=Mathf.Cos(radians)*50;
		startMovement = new Vector3(x, 0, z);
		// The finish x and z use separate random factors between 5 and 25, so the finish point
		// lies near, not exactly on, the start bearing.
		x=Mathf.Sin(radians)*(5f+Random.value*20f);
		z=Mathf.Cos(radians)*(5f+Random.value*20f);
		finishMovement = new Vector3(x, 0, z);
		gidrah.position = startMovement;
		x = finishMovement.x-startMovement.x;
		z = finishMovement.z-startMovement.z;
		float heading = Mathf.Atan2(x,z)*Mathf.Rad2Deg;
		finishRotation = Quaternion.Euler(0f, heading, 0f);
		// The first delay falls between 10% and 100% of fireInterval.
		fireDelay = 0.1f*fireInterval+0.9f*fireInterval*Random.value;
		movementStep = 0;
		// The rate is inversely proportional to path length: difficulty 1, maxSpeed 10 and
		// distance 40 give 0.25.
		movementStepRate = Phases.difficulty*maxSpeed/(Vector3.Distance(startMovement, finishMovement));
	}
	
	public override bool FireWeapon(Transform gidrah){
		if(fleeing){
			return false;
		}
		if(IsOutOfBounds()){
			return false;
		}
		float xDelta, zDelta;

		if(fixedGuns){
			// Fixed guns hold fire until movementStep*turnFactor*10 reaches 1, checking again
			// after 0.1.
			if((movementStep*turnFactor*10)<1){
				fireDelay = 0.1f;
				return false;
			}
			float x=finishMovement.x-startMovement.x;
			float z=finishMovement.z-startMovement.z;
			Vector3 direction = new Vector3(x, 0, z);
			direction.Normalize();
			xDelta = direction.x;
			zDelta = direction.z;
			ray.direction = direction;

			ray.direction.Normalize();
			ray.origin = gidrah.transform.position+2.5f*ray.direction;
			// The cast has radius 5 and a reach of 10, starts 2.5 units ahead of the gidrah, and
			// only tests layer 8.
			if(!Physics.SphereCast(ray, 5f, out hit, 10, 1<<8)){
				return false;
			}
		}else{
			Transform target = GameObject.Find("Player").transform;
			xDelta = target.position.x-gidrah.position.x;
			zDelta = target.position.z-gidrah.position.z;
			float angle = Mathf.Atan2(xDelta,zDelta)*Mathf.Rad2Deg;
			if(angularDeviation>0){
				if(salvoSize>1){
					// Across a salvo the aim sweeps from -deviation upward: deviation 10,
					// salvoSize 4 and salvoCount 2 give an offset of 0.
					angle+=(-angularDeviation+2*(salvoCount/(float)salvoSize)*angularDeviation);
				}else{
					angle+=(-angularDeviation+2*Random.value*angularDeviation);
				}
			}
			angle*=Mathf.Deg2Rad;
			Vector3 aim = new Vector3(Mathf.Sin(angle), 0, Mathf.Cos(angle));
			aim.Normalize();
			xDelta = aim.x;
			zDelta = aim.z;
		}
		Transform muzzle = gidrah;
		// When a DrakePrefab child exists, shots come from its named gun mount instead.
		if(gidrah.Find("DrakePrefab")!=null){
			muzzle = gidrah.Find("DrakePrefab").Find("drake").Find("!mount_gun");
		}
		Vector3 origin = new Vector3(muzzle.position.x, muzzle.position.y, muzzle.position.z);
		// Each axis first shifts by half the deviation and then adds a random 0 to deviation, so
		// each axis ends within ±deviation/2 of the muzzle.
		if(translationalDeviation>0){
			origin+=Vector3.left*translationalDeviation*0.5f;
			origin+=Vector3.down*translationalDeviation*0.5f;
			origin+=Vector3.back*translationalDeviation*0.5f;
			origin+=Vector3.right*translationalDeviation*Random.value;
			origin+=Vector3.forward*translationalDeviation*Random.value;
			origin+=Vector3.up*translationalDeviation*Random.value;
		}
		// A zero direction fires nothing and returns false.
		if((xDelta!=0)||(zDelta!=0)){
			GameObject bullet = Object.Instantiate(bulletPrefab);
			bullet.transform.parent = GameObject.Find("Bullets").transform;
			bullet.transform.position = origin;
			bullet.GetComponent<Bullet>().Fire(xDelta, zDelta);
			FiredWeapon();
			return true;
		}
		return false;
	}
}
