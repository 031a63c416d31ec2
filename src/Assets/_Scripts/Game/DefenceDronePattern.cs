/*
 * Drone movement that holds each drone on a circle of radius 5 around the baron while the baron is
 * in STANDOFF. On the first update a drone finds its index among the tagged drones by name and
 * records their count. After that, each frame it moves toward its slot, and the slot is recomputed
 * from the baron's current position.
 */
using UnityEngine;


public class DefenceDronePattern : Pattern {
	float surgeSpeed = 1.0f;
	float surgeDuration = 0.5f;
	float surgeInterval = 0.5f;

	Transform player;
	Bullet bulletLogic;

	bool dead = false;

	BaronPattern baron;
	int droneAmount;
	int iam = -1;
	bool gotOthers;

	float deadTick;
	public override void InitialPosition(Transform gidrah){
		if (player == null) {
			player = GameObject.Find ("Player").transform;
		}

		startMovement = gidrah.position;
		finishMovement = gidrah.position;
		startRotation = gidrah.localRotation;
		finishRotation = gidrah.localRotation;

		movementStep = 0;
		movementStepRate = 0.5f;

		baron = GameObject.FindGameObjectWithTag("baronpattern").GetComponent<BaronPattern>();
	}

	public override void DoUpdatePattern(Transform gidrah){
		// Once the baron is gone, leaves STANDOFF or the end explosion phase begins, drones die in
		// turn: index 2 dies after 0.2 seconds.
		if (baron == null || baron.GetMode() != BaronPattern.STANDOFF || Phases.phase == Phases.PHASE_END_EXPLODE) {
			deadTick += Time.deltaTime;

			if (deadTick > iam * 0.1f && !dead) {
				dead = true;
				gidrah.gameObject.GetComponent<Gidrah> ().Die ();
			}
			return;
		}

		if (player == null) {
			player = GameObject.Find ("Player").transform;
		}

		if (!gotOthers) {
			iam = -1;
			GameObject[] drones = GameObject.FindGameObjectsWithTag("defencedronepattern");
			for(int i = -1; ++ i < drones.Length;){
				if(drones[i].name == name){
					iam = i;
					break;
				}
			}
			droneAmount = drones.Length;
			gotOthers = true;

			SetDestination(gidrah);

		}else{
			gidrah.position = Vector3.MoveTowards (gidrah.position, finishMovement, maxSpeed * Time.smoothDeltaTime);
			SetDestination(gidrah);

		}
	}

	public override void SetDestination(Transform gidrah){
		startMovement = gidrah.position;
		// Slots are spread evenly: with 4 drones the spacing is π/2, so index 1 sits 5 units along
		// +x from the baron.
		float radian = 2*Mathf.PI/droneAmount ;
		float dir = radian * iam;

		float x = 5f * Mathf.Sin (dir );
		float z = 5f * Mathf.Cos (dir);

		vec3.Set (baron.transform.position.x + x, 0, baron.transform.position.z + z);
		finishMovement = vec3;
	}

	public override bool FireWeapon(Transform gidrah){
		return false;
	}
}
