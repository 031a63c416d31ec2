using UnityEngine;

public class Pattern : MonoBehaviour {
	
    /// <summary>
    /// Which is the maximum speed the gidrah will travel between setDestination calls
    /// </summary>
    public float maxSpeed;
    /// <summary>
    /// How fast the Gidrah turns on its axis (slerp)
    /// </summary>
    public float turnFactor;
    /// <summary>
    /// How much time does the gidrah is required to spend before firing again
    /// </summary>
    public float fireInterval;
    /// <summary>
    /// Ammount of bullets fired with a smaller interval between each one
    /// </summary>
    public int salvoSize;
    /// <summary>
    /// How much time does the gidrah spend between each shot
    /// </summary>
    public float salvoInterval;
    /// <summary>
    /// How much deviation (in degrees of a circle) the bullet spawns to be fired from the gidrah muzzle
    /// </summary>
    public float angularDeviation;
    /// <summary>
    /// How much deviation (in world units, like meters) the bullet is right now
    /// </summary>
    public float translationalDeviation;
    /// <summary>
    /// Do all guns fire towards the gidrah forward vector when the gidrah is rolling? (this should be enabled only on boss gidrahs)
    /// </summary>
    public bool fixedGuns;
    /// <summary>
    /// And... the prefab that is being used in gidrah casting
    /// </summary>
    public GameObject bulletPrefab;
    
    protected Transform gidrahTransform;
    protected float fireDelay;
    protected int salvoCount;

    protected Vector3 setPosition = Vector3.zero;
    protected Quaternion setRotation = Quaternion.identity;
    protected float directionSign;
    protected bool shutdownFeature;
    public float standoffRange;

    protected Vector3 startMovement = Vector3.zero;
    protected Vector3 finishMovement = Vector3.zero;
    protected Quaternion startRotation = Quaternion.identity;
    protected Quaternion finishRotation = Quaternion.identity;
    protected float movementStep = 1f;
    protected float movementStepRate = 1f;
    protected bool fleeing = false;

    protected float fleeLerp = 0;
    protected Vector3 ultimateFleeDestination = Vector3.zero;
    protected Vector3 vec3 = Vector3.zero;
    protected Vector2 vec2 = Vector2.zero;

    protected Gidrah gidrahLogic;
    protected Gidrah myLeader;
    protected int wingMan;

    public bool isWarship;
    protected float roll;
    protected float maxRoll = 30;
    public bool forbidRoll = false;

    public void Awake() {
        // Runs once per instance. For example, weaponLag 1.5 triples fireInterval.
        if (Phases.weaponLag > 1f) fireInterval *= Phases.weaponLag*2;
    }

    /// <summary>
    /// Set the initial position for the Gidrah with this pattern. By default, this generates the gidrah on a 75 meters radius circle. Also sets the first finishMovement.
    /// </summary>
    /// <param name="gidrah">Gidrah.</param>
    public virtual void InitialPosition(Transform gidrah) {
        gidrahTransform = gidrah;
        // Type name plus a fresh GUID.
        gameObject.name = GetType() + "_" + System.Guid.NewGuid().ToString();
        
        float rot = Random.value * 2 * Mathf.PI;
        float x = 75f * Mathf.Sin(rot);
        float z = 75f * Mathf.Cos(rot);
        
        gidrah.position = new Vector3(x,0,z);
        startMovement = gidrah.position;
        finishMovement = gidrah.position;
        startRotation = gidrah.localRotation;
        finishRotation = gidrah.localRotation;

        salvoCount = salvoSize;
        // movementStep 1 marks the current move as finished.
        movementStep = 1.0f;

        // The first shot comes after 50% to 100% of fireInterval, so Gidrahs spawned together are
        // staggered.
        fireDelay = 0.5f * fireInterval + 0.5f * fireInterval * Random.value;
    }

    public Transform GetGidrah() {
        return gidrahTransform;
    }

    public void OverrideStartup(Transform t) {
        gameObject.name = GetType() + "_" + System.Guid.NewGuid().ToString();
        salvoCount = salvoSize;
        startMovement = t.position;
        // Aims one unit ahead so the Gidrah keeps going forward. The vector overload below stays
        // in place.
        finishMovement = t.position + t.forward;
        startRotation = t.localRotation;
        finishRotation = t.localRotation;
        movementStep = 1f;
    }

    public void OverrideStartup(Vector3 pos, Vector3 euler) {
        gameObject.name = GetType() + "_" + System.Guid.NewGuid().ToString();
        salvoCount = salvoSize;
        startMovement = pos;
        finishMovement = pos;
        startRotation = Quaternion.Euler(euler);
        finishRotation = startRotation;
        movementStep = 1f;
    }

    protected bool IsOutOfBounds() {
        // Without a Gidrah component the pattern is never out of bounds.
        if (gidrahLogic == null) {
            return false;
        }
        return gidrahLogic.IsOutOfBounds();
    }

    // update the Gidrah based on the pattern (a pattern may not move if it's "standing the ground")
    public void UpdatePattern(Transform gidrah) {
        if (gidrahLogic == null) {
            gidrahLogic = gidrah.gameObject.GetComponent<Gidrah>();
        }

        // Wingmen hold formation unless fleeing, and fleeing always uses the pattern movement.
        if (!fleeing && myLeader != null) {
            DoUpdateFormation(gidrah);
        } else {
            DoUpdatePattern(gidrah);
        }

        // update your existance for the pool
        transform.position = gidrah.position;
        transform.localRotation = gidrah.localRotation;
    }

    // method used when sending a wingman to protect a leader
    public void SetWingMan(Gidrah leader, int index) {
        myLeader = leader;
        wingMan = index;
    }

    public virtual void DoUpdateFormation(Transform gidrah) {
        Transform t = myLeader.gameObject.transform;
        gidrah.localRotation = t.localRotation;
        // Wingman 1 sits 3 units behind and 5 to the right of the leader. Any other index sits 5
        // to the left.
        if (wingMan == 1) {
            vec3 = t.transform.forward;
            float a = Mathf.Atan2(vec3.x, vec3.z);
            a += 1.5707964f; // Pi / 2 = 90 degrees to the right
            vec3.Set(Mathf.Sin(a),0,Mathf.Cos(a));
            vec3.Normalize();
            gidrah.position = t.transform.position - 3 * t.transform.forward + 5 * vec3;
        } else {
            vec3 = t.transform.forward;
            float a = Mathf.Atan2(vec3.x, vec3.z);
            a -= 1.5707964f; // Pi / 2 = 90 degrees to the left
            vec3.Set(Mathf.Sin(a),0,Mathf.Cos(a));
            vec3.Normalize();
            gidrah.position = t.transform.position - 3 * t.transform.forward + 5 * vec3;
        }
    }

    // some patterns will just lock position and face towards somewhere in the map
    // by default, patterns will move around and try to position the gun facing towards the player
    public virtual void DoUpdatePattern(Transform gidrah) {
        // Roll is measured before the move, against the current destination.
        CalcRoll(gidrah);

        vec3 = gidrah.position;
        gidrah.position = Vector3.MoveTowards(gidrah.position, finishMovement, maxSpeed*Time.deltaTime);
        float moved = Vector3.Distance(vec3, gidrah.position);
        gidrah.localRotation = Quaternion.RotateTowards(gidrah.localRotation, finishRotation, turnFactor * Time.deltaTime);

        // Must follow RotateTowards, because it overwrites the z angle that RotateTowards just
        // set.
        ApplyRoll(gidrah);

        // Arrival is when the remaining distance is less than this frame's step. While fleeing,
        // the destination is refreshed every frame.
        if (fleeing || Vector3.Distance(gidrah.position, finishMovement) < moved) {
            SetDestination(gidrah);
        }

        fireDelay -= Time.deltaTime;
        if (fireDelay <= 0) {
            float backupFireDelay = fireDelay;

            // if fired, set fire delay and reset salvo. Otherwise, retry on the next frame
            if (FireWeapon(gidrah)) {
                // FireWeapon reloads fireDelay through FiredWeapon. Adding the overshoot keeps the
                // rhythm. For example, interval 2 and overshoot -0.03 give 1.97.
                fireDelay += backupFireDelay;
            } else {
                // After this frame's subtraction the delay is back at or below zero, so firing is
                // retried next frame.
                fireDelay += Time.deltaTime;
            }
        }
    }

    public virtual void SetDestination(Transform gidrah) {
        if (fleeing) {
            SetFleeDestination(gidrah);
            return;
        }

        startMovement = gidrah.position;

        // New destination at a random point within 40 units of the origin, faced head-on.
        float rot = Random.value * 360f * Mathf.Deg2Rad;
        float r = 40f * Random.value;

        float x = r * Mathf.Sin(rot);
        float z = r * Mathf.Cos(rot);
        finishMovement = new Vector3(x,0,z);

        float dirx = finishMovement.x-startMovement.x;
        float dirz = finishMovement.z-startMovement.z;
        float heading = Mathf.Rad2Deg*Mathf.Atan2(dirx, dirz);

        startRotation = gidrah.localRotation;
        finishRotation = Quaternion.Euler(0, heading, 0);

        movementStep = 0;
        movementStepRate = maxSpeed / Vector3.Distance(startMovement, finishMovement);
    }

    public virtual bool FireWeapon(Transform gidrah) {
        return false;
    }

    /// <summary>
    /// Reduces the salvo counter, sets the appropriate fire delay and resets salvo if necessary
    /// </summary>
    public virtual void FiredWeapon() {
        salvoCount--;

        // The last shot of a salvo waits fireInterval and the others wait salvoInterval. For
        // example, salvoSize 3 gives salvo, salvo, full.
        if (salvoCount <= 0) {
            fireDelay = fireInterval;
            salvoCount = salvoSize;
        } else {
            fireDelay = salvoInterval;
        }
    }

    /// <summary>
    /// Set this Gidrah logic to flee from the player
    /// </summary>
    public void Flee() {
        fleeing = true;
        // Flee speed is 50% to 100% of maxSpeed, capped at 90% of the player's maxSpeed.
        maxSpeed = 0.5f * maxSpeed + 0.5f * Random.value * maxSpeed;
        maxSpeed = Mathf.Min(maxSpeed, GameObject.Find("Player").GetComponent<Player>().maxSpeed * 0.9f);
        // The flee target has x in -10..10, y in -25..25 and z at 150.
        ultimateFleeDestination = new Vector3(-10f + 20f*Random.value, 25-50f*Random.value, 150f);
    }

    public void SetFleeDestination(Transform gidrah) {
        startMovement = gidrah.position;
        
        if (Phases.phase <= Phases.PHASE_END_PREP) {
            // Up to PHASE_END_PREP the Gidrah heads forward and tilts up as phaseStep grows.
            finishMovement = Vector3.Lerp(startMovement+gidrah.forward, startMovement+gidrah.forward+0.1f*Vector3.up, Phases.phaseStep);
        } else {
            // Vector3.Lerp clamps fleeLerp to 1, so after about a second the step aims straight at
            // the flee target.
            finishMovement = Vector3.Lerp(startMovement+gidrah.forward, Vector3.MoveTowards(startMovement, ultimateFleeDestination, 1f), fleeLerp);
            fleeLerp += Time.deltaTime;
        }

        // A zero direction would leave LookRotation undefined, so it steps away from the camera
        // instead.
        if (finishMovement == startMovement) finishMovement = startMovement - Camera.main.transform.forward;

        startRotation = gidrah.localRotation;
        finishRotation = Quaternion.LookRotation((finishMovement - startMovement).normalized);
    }

    public virtual bool IsShieldUp() {
        return false;
    }

    /// decides on a random orientation for the gidrah on its parter
    /// if this gidrah is the first on the queue (uncommon but fine), then cast a direction
    protected float SetDirectionSIgn() {
        // Copies directionSign from another object under Patterns with the same name. When there
        // is none, picks -1 or 1 at random.
        GameObject pool = GameObject.Find("Patterns");
        int i = -1;
        while (++i < pool.transform.childCount) {
            string name = pool.transform.GetChild(i).gameObject.name;
            if (pool.transform.GetChild(i).gameObject.GetHashCode() != gameObject.GetHashCode() && name == gameObject.name) {
                return pool.transform.GetChild(i).gameObject.GetComponent<Pattern>().GetDirectionSign();
            }
        }
        return (Random.value <= 0.5f) ? -1 : 1;
    }

    protected float GetDirectionSign() {
        return directionSign;
    }

    public float GetFireDelayFraction() {
        // 1 right after a full reload, and 0 or less once ready to fire.
        return fireDelay/fireInterval;
    }

    /// <summary>
    /// Helper method that forbids the pattern to have a certain feature active. Overridable.
    /// </summary>
    public virtual void ShutdownFeature() {
        shutdownFeature = true;
    }

    /// <summary>
    /// Simulates a roll. 
    /// </summary>
    /// <param name="gidrah">Gidrah.</param>
    protected void CalcRoll(Transform gidrah) {
        // Dead or paused, roll keeps 75% of its value each frame.
        if (Phases.phase == Phases.PHASE_DEAD | PauseMode.paused) {
            roll = 0.75f * roll;
        } else if (forbidRoll && Phases.phase == Phases.PHASE_PLAY) {
            roll = 0;
        } else {
            // Sideways offset to the destination in this object's local space, which UpdatePattern
            // copies from the Gidrah.
            vec3 = finishMovement - gidrah.position;
            vec3.Set(vec3.x, 0, vec3.z);
            vec3 = transform.InverseTransformDirection(vec3);
            float r = vec3.x / Time.deltaTime;
            r *= 0.5f;
            // Halved per-second offset with a dead zone of 2. For example, 0.1 units at dt 0.02
            // gives 2.5, and the dead zone leaves 0.5.
            r = Mathf.Sign(r) * Mathf.Max(0, Mathf.Abs(r) - 2f);
            
            if (r != 0) {
                // Rolls against the sideways offset, clamped to plus or minus maxRoll.
                roll = Mathf.Max(-maxRoll, Mathf.Min(maxRoll, roll - r));
            } else {
                roll = roll * (1 - 10f * Time.deltaTime);
            }
        }
    }

    /// <summary>
    /// Applies the roll with the appropriate exponential damping when the Gidrah is dying
    /// </summary>
    /// <param name="gidrah">Gidrah.</param>
    protected void ApplyRoll(Transform gidrah) {
        if (Phases.phase == Phases.PHASE_DEAD) {
            // While dead, small rolls die off fastest, because the factor is at most half the
            // roll's own size.
            roll *= Mathf.Min(1-Phases.phaseStep, Mathf.Abs(roll)*0.5f);
        } else if (Phases.phase == Phases.PHASE_END_PREP) {
            roll *= 1-Phases.phaseStep;
        }

        // Rotation is written only in phases before PHASE_END_PREP, and never to an exactly zero
        // euler rotation.
        if (Phases.phase >= Phases.PHASE_END_PREP) return;

        vec3 = gidrah.localRotation.eulerAngles;
        if (vec3.sqrMagnitude > 0) {
            vec3.Set(vec3.x, vec3.y, roll);
            gidrah.localRotation = Quaternion.Euler(vec3);
        }
    }

    /// <summary>
    /// A countermeasure is cast when the Gidrah logic wants to inform the pattern what to do
    /// </summary>
    /// <param name="gidrah">Gidrah.</param>
    public virtual void TriggerCountermeasure(Transform gidrah) {

    }

    /// <summary>
    /// Overridable method to calculate the approximated speed this gidrah is at a given mowment
    /// </summary>
    /// <returns>The speed.</returns>
    public virtual float CurrentSpeed() {
        return maxSpeed;
    }
}
