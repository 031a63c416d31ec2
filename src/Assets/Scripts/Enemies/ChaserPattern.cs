/*
 * An enemy pattern in which every object tagged "chaserpattern" shares one ring around the origin.
 * The shared angles sit in static fields, and each chaser takes an even slice of the ring by its
 * index among the tagged objects. InitialPosition parks the enemy far off at x = -1000 until its
 * first DoUpdatePattern finds the group and places it. Each update then steers toward its point on
 * a slowly turning, shrinking ring, turns to face its heading and fires leading shots at the
 * player on a timer.
 */
using UnityEngine;

public class ChaserPattern : Pattern {

    private float iamStep = 1f;
    /// <summary>
    /// Minimum distance of the target point from the origin; it shrinks at 5 per second down to 10.
    /// </summary>
    private float spawnRadius = 75f;

    private float orbitSpeed;
    private float orbitAngle;
    private float orbitRadius;
    private Bullet bulletLogic;
    private Transform player;
    private bool dead;
    private float aiming;
    private Player playerLogic;
    private bool gotOthers;
    private int iam;
    private GameObject[] others;
    private Transform bulletTransform;
    private int otherCount;
    private float newIam;
    private float oldIam;

    /// <summary>
    /// Shared by all chasers. Only the instance whose index is 0 advances the rotations, so they
    /// move once per frame rather than once per chaser.
    /// </summary>
    private static float orbitRotation1;
    private static float orbitRotation2;
    private static float orbitDirectionSign = 0;
    private static float masterAngle;

    public override void InitialPosition(Transform gidrah) {
        
		gidrahTransform = gidrah;
		// A GUID makes the name unique, so the group lookup can recognise this instance by name.
		name = this.GetType () + "_" + System.Guid.NewGuid ().ToString ();

        orbitSpeed = Phases.difficulty * maxSpeed;
        orbitAngle = 0;
        orbitRadius = 100;
        // iam is still 0 until the first update, so each InitialPosition call here re-randomises
        // the shared angles.
        if(iam==0) {
            masterAngle = 2*Mathf.PI* Random.value;
            orbitRotation1 = 2*Mathf.PI*Random.value;
            orbitRotation2 = 2*Mathf.PI*Random.value;
            orbitDirectionSign = -1;
            if(Random.value>=.5f) {
                orbitDirectionSign = -orbitDirectionSign;
            }
        }

        // With fireInterval 2 and a random value of 0.5, the first shot comes after 0.1 + 0.8 *
        // 0.5 * 2 = 0.9 seconds.
        fireDelay = .1f + .8f *Random.value*fireInterval;
		vec3.Set(-1000,0,0);
        gidrah.position = vec3;
        startMovement = vec3;
        finishMovement = vec3*.5f;
	}

    
	public override void DoUpdatePattern(Transform gidrah) {
        // orbitAngle is in degrees and advances 2 * maxSpeed per second.
        orbitAngle += Time.smoothDeltaTime*2*maxSpeed;
        
        if(iam==0) {
            orbitRotation1 +=.1f*Time.smoothDeltaTime;
            orbitRotation2 +=.07f*Time.smoothDeltaTime;
        }

        if(player==null) {
            player = GameObject.Find("Player").transform;
            playerLogic = player.GetComponent<Player>();
            bulletLogic = bulletPrefab.GetComponent<Bullet>();
        }

        // Runs once; the index is this object's position in the array FindGameObjectsWithTag
        // returns.
        if(!gotOthers) {

            gotOthers = true;

            others = GameObject.FindGameObjectsWithTag("chaserpattern");
            for(var i=0; i<others.Length;++i)
            {
                if(others[i].name==name) {
                    iam = i;
                }
            }
            otherCount = others.Length;
            
            // Chasers are spaced evenly: with 4 of them, index 2 starts masterAngle + 180 degrees.
            orbitAngle = (masterAngle*Mathf.Rad2Deg + (360f/otherCount)*iam);
            
            //Calculate new spawn ring
            float angle = (orbitAngle + orbitRotation1)*Mathf.Deg2Rad;
            // Scaling x and z by sines of the two rotations flattens the circle into a tilted
            // ellipse; points inside spawnRadius are pushed out to it.
            float x = orbitRadius*Mathf.Sin(angle)*Mathf.Sin(orbitRotation2);
            float z = orbitRadius*Mathf.Cos(angle)*Mathf.Sin(orbitRotation1 + orbitRotation2);
            finishMovement = new Vector3(x,0,z);
            if(finishMovement.magnitude<spawnRadius) {
                finishMovement = finishMovement.normalized*spawnRadius;
            }
            
            // The start is placed 1% further out than the target, so the chaser appears just
            // beyond its ring point.
            startMovement = finishMovement*1.01f;
            gidrah.position = startMovement;
            
            // Renamed only after the index lookup, which relied on the GUID name.
            gidrah.gameObject.name = "GChaser_" + iam + "_" + otherCount + "_" + orbitAngle;

        }
        
        
        CalcRoll(gidrah);
        gidrah.position = Vector3.MoveTowards(gidrah.position, finishMovement, orbitSpeed*Time.smoothDeltaTime);
		gidrah.localRotation = Quaternion.RotateTowards(gidrah.localRotation, finishRotation, turnFactor*Time.smoothDeltaTime);
        ApplyRoll(gidrah);
		SetDestination (gidrah);
		
		fireDelay -= Time.smoothDeltaTime;
		// A failed shot leaves the timer expired, so the following frames try again.
		if (fireDelay <= 0) {
			float backupFireDelay = fireDelay;
			if (FireWeapon (gidrah)) {
				fireDelay += backupFireDelay;
			} else {
				fireDelay += Time.smoothDeltaTime;
			}
		}

	}

	public override void SetDestination (Transform gidrah) {

		if (player == null) {
            player = GameObject.Find ("Player").transform;
            playerLogic = player.GetComponent<Player>();
            bulletLogic = bulletPrefab.GetComponent<Bullet>();
		}

		// At the end explosion phase the chaser calls Die once, guarded by dead, and stops
		// steering.
		if (Phases.phase == Phases.PHASE_END_EXPLODE) {
			if (!dead) {
				dead = true;
				gidrah.gameObject.GetComponent<Gidrah> ().Die ();
			}
			return;
		}
        
        if(player==null) {
            player = GameObject.Find("Player").transform;
        }
        
        startMovement = gidrah.position;
        
        
        float angle = (orbitAngle + orbitRotation1)*Mathf.Deg2Rad;
        float x = orbitRadius*Mathf.Sin(angle)*Mathf.Sin(orbitRotation2);
        float z = orbitRadius*Mathf.Cos(angle)*Mathf.Sin(orbitRotation1 + orbitRotation2);
        // The radius drops 5 per second to a floor of 35, so from 100 it bottoms out after 13
        // seconds.
        orbitRadius = Mathf.Max(35, orbitRadius-5*Time.smoothDeltaTime);
 
        finishMovement = new Vector3(x,0,z);
        if(finishMovement.magnitude<spawnRadius) {
            finishMovement = finishMovement.normalized*spawnRadius;
        }
        spawnRadius = Mathf.Max(10, spawnRadius-5*Time.smoothDeltaTime);
           
        
        // Speed is capped at three times the remaining distance: at distance 2 it moves at most 6
        // units per second, easing in near the target.
        orbitSpeed = Mathf.Min(maxSpeed, Vector3.Distance(startMovement, finishMovement)*3);
        
        
		vec3 = (finishMovement - startMovement).normalized;
		// Atan2(x, z) gives a yaw in degrees measured from +z, matching Quaternion.Euler about y.
		float heading = Mathf.Atan2 (vec3.x, vec3.z) * Mathf.Rad2Deg;
		startRotation = gidrah.localRotation;
		finishRotation = Quaternion.Euler (0, heading, 0);

	}

	public override bool FireWeapon (Transform gidrah) {
        if (fleeing) {
            return false;
        }
        if (IsOutOfBounds()) {
            return false;
        }
        float shootHeading;
        float shootElevation;

        // GetFiringSolution returns the heading in x and the elevation in z; both being zero means
        // no solution, and nothing is fired.
        float speed = bulletLogic.bulletSpeed * Phases.difficulty;
        vec3 = player.gameObject.GetComponent<Player>().GetFiringSolution(gidrah.position, speed);
        shootHeading = vec3.x;
        shootElevation = vec3.z;

        if (shootHeading != 0 ||
			shootElevation != 0) {

			vec3 = new Vector3 (gidrah.position.x, gidrah.position.y, gidrah.position.z);
            if(bulletTransform==null) {
                bulletTransform = GameObject.Find("Bullets").transform;
            }
            
			GameObject bullet = GameObject.Instantiate(bulletPrefab);
			bullet.transform.parent = bulletTransform;
			bullet.transform.position = vec3;

			bullet.GetComponent<Bullet> ().Fire (shootHeading, shootElevation);
			FiredWeapon ();

			return true;

		}


		return false;

	}

}
