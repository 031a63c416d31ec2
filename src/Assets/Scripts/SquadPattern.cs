/*
 * Drives one enemy ship (the gidrah transform) around the player through four modes. In engage it
 * orbits a lagged copy of the player's position and fires aimed shots. In standoff it parks at an
 * offset point and, after a spin-up, fires the boss weapon; in evade it runs to a point 75 units
 * from the origin, and in escape it heads 150 units out once the home stretch begins.
 * InitialPosition sets up gidrahLogic, the shield and the random offsets, so it must run before
 * DoUpdatePattern, which each frame moves and turns the ship toward finishMovement and then calls
 * SetDestination to pick the next target. Mode changes in SetDestination and TriggerCountermeasure
 * share one blend (changingMode, modeLerp, oldMode/newMode, oldSpeed/newSpeed), and damage
 * triggers evasion, a delayed omnidirectional panic burst and a brief fading shield.
 */
using UnityEngine;
using System;

public class SquadPattern : Pattern {
    #region Vec3 & Quat Caches
    /// <summary>
    /// Scratch targets rebuilt in each SetDestination call: ptVec is the engage orbit point, soVec
    /// the standoff point, evVec the evade point and esVec the escape point; the blend lerps
    /// between two of them.
    /// </summary>
    private    Vector3 ptVec = Vector3.zero;
    private    Vector3 soVec = Vector3.zero;
    private    Vector3 evVec = Vector3.zero;
    private    Vector3 esVec = Vector3.zero;
    /// <summary>
    /// quat is the per-frame look-at-player rotation; rotateObjective is the rotation actually
    /// steered toward after mixing quat with the travel heading.
    /// </summary>
    private Quaternion rotateObjective = Quaternion.identity;
    private Quaternion quat = Quaternion.identity;
    #endregion

    #region Weapon Prefabs
    public    GameObject bossWeaponPrefab; // Darts
    #endregion
    public    float bossWeaponInterval;

    public      float standoffOffsetRadius;
    public        float fluctuationFrequency;
    public   float standoffVelocityFactor;       // vs maxSpeed
    public    GameObject panicWeaponPrefab; // Darts - omnidirectional
    private   bool panicking = false;
    private   float panicTick = 0f;
    /// <summary>
    /// orbitOffset is the current angle in radians on the engage orbit; orbitDirection is +1 or -1
    /// and is added per second, so the ship circles at one radian per second.
    /// </summary>
    private   float orbitOffset;
    private   float orbitDirection;
    private   Transform player;
    private   Bullet bulletLogic;
    private   Bullet bossWeaponLogic;
    private   Vector3 objective;
    private float lagFactor;
    /// <summary>
    /// Engage orbit radius: standoffRange plus a sin-squared term of up to 50, recomputed each
    /// frame from fluctuationSeed.
    /// </summary>
    private float fluctuatingStandoffRange;
    private float fluctuationSeed;
    /// <summary>
    /// Player position smoothed with a lag; the orbit and standoff points are placed around this
    /// rather than around the live position.
    /// </summary>
    private   Vector3 playerTracker;
    private   Vector3 standoffOffset;
    private   Vector3 standoffTracker;
    private   Vector3 evadeTracker;
    private float surgeSpeed = 0f;
    public   float alertHealth = 0.33f; // if health down this much, evade
    /// <summary>
    /// mode is the settled mode; during a blend oldMode and newMode are its two ends, and mode only
    /// takes newMode once the blend completes.
    /// </summary>
    private    int mode = ENGAGE;
    private    int oldMode = ENGAGE;
    private    int newMode = ENGAGE;
    private float oldSpeed;
    private float newSpeed;
    private float modeLerp = 0f;
    private   bool changingMode = false;
    private   bool engageTactic = true; // change from closing (true) to standoff
    /// <summary>
    /// Health threshold: once the health fraction falls below it, evasion starts and the threshold
    /// moves alertHealth lower.
    /// </summary>
    private   float lastHealth;
    private float evadeCooldown;
    private float escapeFraction = 0f;
    private float standoffReadyTick;
    /// <summary>
    /// standoffReadyTick counts time spent in standoff before spin-up begins; standoffSpinup then
    /// runs from 0 upward as the speed ramp factor.
    /// </summary>
    private float standoffSpinup;
    private   bool spinning;
    private   float bossWeaponDelay;
    private  GameObject[] gos;
    private float closingTick = 0f;
    private float lastRange = 0f;
    private Renderer invulnerabilityShield;
    private float invulnerabilityTick = 0f;
        private Color col = Color.clear;
    private    PlayerCamera cameraLogic;

    private float blurbClear = 5f;

    /// <summary>
    /// Mode identifiers compared against mode, oldMode and newMode.
    /// </summary>
    public static int   ENGAGE = 1;
    public static int STANDOFF = 2;
    public static int     EVADE = 3;
    public static int    ESCAPE = 4;

    public override void InitialPosition(Transform gidrah)
    {
        this.gidrahTransform = gidrah;

        // Appends a GUID so each pattern object gets a distinct name.
        name = GetType() + "_" + Guid.NewGuid().ToString();

        maxRoll = 50f; // degrees

        escapeFraction = 0f;

        // The player lookup and trackers are set only once per component; evadeTracker starts on
        // the far side of the origin from the player, 55 units out. Example: a player at (10,0,0)
        // gives (-55,0,0).
        if (player == null)
        {
            player = GameObject.Find("Player").transform;
            playerTracker = player.position;
            float standoffAngle = ((2f * Mathf.PI) * UnityEngine.Random.value);
            // Random point on a circle of radius standoffOffsetRadius around the player, kept in
            // the ground plane.
            standoffOffset = new Vector3(standoffOffsetRadius * Mathf.Sin(standoffAngle), 0f, standoffOffsetRadius * Mathf.Cos(standoffAngle));
            standoffTracker = player.position + standoffOffset;
            evadeTracker = player.position.normalized * -55f;
        }

        orbitOffset = (2f * Mathf.PI) * UnityEngine.Random.value;
        orbitDirection = (UnityEngine.Random.value >= 0.5f) ? 1 : (-1);

        cameraLogic = GameObject.Find("Main Camera").GetComponent<PlayerCamera>();

        gidrahLogic = gidrah.gameObject.GetComponent<Gidrah>();
        // Example: full health 1.0 with alertHealth 0.33 puts the first evade threshold at 0.67.
        lastHealth = gidrahLogic.GetHealthFraction() - alertHealth;

        // The shield renderer and its starting tint are cached, and the shield stays hidden until
        // invulnerabilityTick is set.
        Transform shieldObject = transform.FindChild("Invulnerability");
        invulnerabilityShield = shieldObject.GetComponent<Renderer>();
        col = invulnerabilityShield.material.GetColor("_TintColor");
        invulnerabilityTick = 0f;
        shieldObject.GetComponent<Renderer>().enabled = false;

        surgeSpeed = maxSpeed;

        // Spawn point at a random angle; x and z draw separate radii in 35..45, so the spot is not
        // exactly on a circle.
        float angle = 2f * Mathf.PI * UnityEngine.Random.value;
        float x = (35f + (10f * UnityEngine.Random.value)) * Mathf.Sin(angle);
        float z = (35f + (10f * UnityEngine.Random.value)) * Mathf.Cos(angle);

        gidrah.position = new Vector3(x, 0f, z);

        fluctuationSeed = UnityEngine.Random.value * 2f * Mathf.PI;

        lagFactor = 0.1f + (0.9f * UnityEngine.Random.value);
        objective = player.position;

        salvoCount = salvoSize;

        // The first shot waits a random 10% to 100% of fireInterval.
        fireDelay = 0.1f * fireInterval + (0.9f * fireInterval * UnityEngine.Random.value);
        // SetDestination flattens the spawn point into startMovement; the ship is then placed
        // there, with its first move target 10% closer to the origin.
        SetDestination(gidrah);

        gidrah.position = startMovement;
        finishMovement = gidrah.position * 0.9f;

        // Start and finish rotations both take the current rotation, replacing the heading
        // SetDestination just computed.
        startRotation = gidrah.localRotation;
        finishRotation = gidrah.localRotation;
    }

    public override void DoUpdatePattern(Transform gidrah)
    {
        // Re-finds the player if the reference was lost.
        if(player == null)
        {
            player = GameObject.Find("Player").transform;
            playerTracker = player.position;
        }

        // The prefabs' Bullet components are cached once, for the bullet speeds used by the fire
        // methods.
        if (bulletLogic == null)
        {
            bulletLogic = bulletPrefab.GetComponent<Bullet>();
            bossWeaponLogic = bossWeaponPrefab.GetComponent<Bullet>();
        }

        // Shield fade: with invulnerabilityTick set to 0.5, the tint alpha starts at 0.5 and falls
        // linearly to 0 over half a second, when the renderer is hidden again.
        if(invulnerabilityTick > 0f)
        {

            Renderer shield = invulnerabilityShield.GetComponent<Renderer>();
            shield.enabled = true;
            invulnerabilityTick = Mathf.Max(0f, invulnerabilityTick - Time.deltaTime);
            col.a = Mathf.Min(1f, invulnerabilityTick);
            invulnerabilityShield.material.SetColor("_TintColor", col);
            if(invulnerabilityTick == 0f)
            {
                shield.enabled = false;
            }

        }

        // Blends facing the player with the travel heading. Slerp clamps t at 1, so at half
        // maxSpeed or above the ship faces its travel direction, and at a quarter of maxSpeed it
        // turns halfway between the two.
        quat = Quaternion.LookRotation(player.gameObject.transform.position - gidrah.gameObject.transform.position);
        rotateObjective = Quaternion.Slerp(quat, finishRotation, 2f * surgeSpeed / maxSpeed);
        fluctuationSeed += fluctuationFrequency * Time.deltaTime;
        // sin² keeps the extra term in 0..50, so with standoffRange 20 the orbit radius swings
        // between 20 and 70.
        fluctuatingStandoffRange = standoffRange + 
            (Mathf.Abs(Mathf.Sin(fluctuationSeed) * Mathf.Sin(fluctuationSeed) * 50f));

        // Roll is scaled by the speed fraction only for this frame's ApplyRoll and is put back
        // afterwards, so the stored value stays unscaled.
        CalcRoll(gidrah);
        float oldRoll = roll;
        roll *= surgeSpeed / maxSpeed;
        
        // Moves at most surgeSpeed*deltaTime toward the target chosen by the previous
        // SetDestination call, since SetDestination runs after movement.
        gidrah.position = Vector3.MoveTowards(gidrah.position, finishMovement, surgeSpeed * Time.deltaTime);
        gidrah.localRotation = Quaternion.RotateTowards(gidrah.localRotation, rotateObjective, 
            turnFactor * Time.deltaTime);
        ApplyRoll(gidrah);
        roll = oldRoll;

        SetDestination(gidrah);

        // The panic burst fires once its short delay runs out, clearing the flag first so it fires
        // only once.
        if(panicking)
        {
            panicTick -= Time.deltaTime;
            if(panicTick < 0f)
            {
                panicking = false;
                FirePanicWeapon(gidrah);
            }
        }
        
        if(mode == ENGAGE)
        {
            // The delay is clamped at 0, and the aimed weapon only fires within 2×orbit radius+1
            // of the player; with a radius of 30 that is 61 units.
            fireDelay = Mathf.Max(0f, (fireDelay - Time.deltaTime));
            float range = Vector3.Distance(gidrah.position, player.position);
            
            if(range < ((fluctuatingStandoffRange * 2f) + 1f))
            {
                if(fireDelay <= 0f)
                {
                    // On a failed shot fireDelay becomes one frame's deltaTime, which the next
                    // frame's subtraction removes, so the shot is retried a frame later.
                    float savedFireDelay = fireDelay;
                    if(FireWeapon(gidrah))
                    {
                        fireDelay += savedFireDelay;
                    } else
                    {
                        fireDelay += Time.deltaTime;
                    }
                }
            }
        } else if(mode == STANDOFF)
        {
            // After 2.5 s in standoff the spin sound starts once, and speed eases toward
            // standoffVelocityFactor×maxSpeed as standoffSpinup grows. From standoffSpinup 1 the
            // boss weapon fires whenever its delay has run down; a shot with no firing solution
            // leaves the delay at 0 and is tried again next frame.
            standoffReadyTick += Time.deltaTime;
            if(standoffReadyTick > 2.5f)
            {
                if(! spinning)
                {
                    spinning = true;
                    gameObject.GetComponent<AudioSource>().Play();
                }
                standoffSpinup += Time.deltaTime;
                surgeSpeed = Mathf.Lerp(surgeSpeed, maxSpeed * standoffVelocityFactor, standoffSpinup);
                if(standoffSpinup >= 1f)
                {
                    if(bossWeaponDelay <= 0f)
                    {
                        FireBossWeapon(gidrah);
                    } else
                    {
                        bossWeaponDelay -= Time.deltaTime;
                    }
                }
            }
        }


        // In case RUPERT did the dying deed...
        //
        if (Phases.phase != Phases.PHASE_DEAD && Phases.phase > Phases.PHASE_PLAY)
        {
            // Both the ship and this pattern object are removed once the phase has moved past play
            // to anything but the dead phase.
            Destroy(gidrah.gameObject);
            Destroy(gameObject);
        }
    }

    public override void SetDestination(Transform gidrah)
    {
        // When fleeing, targeting is handed to the base class's flee logic.
        if(fleeing)
        {
            SetFleeDestination(gidrah);
            return;
        }

        // More than 125 units from the origin, the ship and the pattern are destroyed and nothing
        // else runs.
        if (gidrah.position.magnitude > 125f)
        {
            Destroy(gidrah.gameObject);
            Destroy(this.gameObject);
            return;
        }

        // Keeps the ship in the ground plane; startMovement is the flattened position that the
        // heading is measured from.
        startMovement = gidrah.position;
        startMovement.Set(startMovement.x, 0f, startMovement.z);
        gidrah.position = startMovement;

        gidrah.name = "BaronSquad";
        // Sets lagFactor to 0.5 on every call, replacing the random value from InitialPosition.
        lagFactor = 0.5f;

        // The tracker closes 1.25% of its gap to the player per call, so the lag depends on frame
        // rate.
        playerTracker = Vector3.Lerp(playerTracker, player.position, 0.025f * lagFactor);

        standoffTracker = playerTracker + standoffOffset;

        // The engage target is the point at angle orbitOffset on a circle of the current orbit
        // radius around the tracker. Example: radius 30 and angle 0 give tracker + (0,0,30).
        float fX = fluctuatingStandoffRange * Mathf.Sin(orbitOffset);
        float fZ = fluctuatingStandoffRange * Mathf.Cos(orbitOffset);

        ptVec = playerTracker + (fX * Vector3.right) + (fZ * Vector3.forward);
        soVec = standoffTracker;
        evVec = evadeTracker;
        // Outside duel mode, the home stretch starts one blend into escape at 1.5×maxSpeed. The
        // target is 150 units out along this object's direction from the origin, or along +x when
        // it sits at the origin. Checking newMode keeps the blend from restarting each frame.
        if(Phases.homeStretch)
        {
            if(Phases.gameMode != Phases.GAMEMODE_DUEL)
            {
                if(mode != ESCAPE && newMode != ESCAPE)
                {
                    oldMode = mode;
                    newMode = ESCAPE;
                    modeLerp = 0f;
                    oldSpeed = surgeSpeed;
                    newSpeed = maxSpeed * 1.5f;
                    changingMode = true;
                    if(transform.position.x == 0f)
                    {
                        if(transform.position.z == 0f)
                        {
                            esVec.Set(150f, 0f, 0f);                            
                        } else
                        {
                            esVec = transform.position.normalized * 150f;
                        }
                    } else
                    {
                        esVec = transform.position.normalized * 150f;
                    }
                    esVec.Set(esVec.x, 0f, esVec.z);
                }
            }
        }

        // Mode triggers are read only when no blend is running.
        if(!changingMode)
        {
            if(mode != EVADE && mode != ESCAPE)
            {
                // Example: with a threshold of 0.67, health dropping to 0.6 starts evasion and
                // lowers the threshold to 0.27; later hits that leave health above 0.27 do not
                // retrigger it.
                float health = gidrahLogic.GetHealthFraction();
                if(health < lastHealth)
                {
                    // Also queues a panic burst in 0.1 s, stops the standoff spin sound and starts
                    // a half-second shield fade.
                    panicking = true;
                    panicTick = 0.1f;
                    gameObject.GetComponent<AudioSource>().Stop();
                    lastHealth = health - alertHealth;
                    oldMode = mode;
                    // Evade target: a point 50 units ahead of the ship, pushed out to 75 units
                    // from the origin in that direction.
                    evadeTracker = gidrah.transform.position + (gidrah.forward * 50f);
                    evadeTracker = evadeTracker.normalized * 75f;
                    newMode = EVADE;
                    modeLerp = 0f;
                    oldSpeed = surgeSpeed;
                    newSpeed = maxSpeed * 1.25f;
                    changingMode = true;
                    evadeCooldown = 5f;
                    invulnerabilityTick = 0.5f;
                }
            }
            // After 5 s of evasion the ship blends back out, alternating between engage and
            // standoff each time through engageTactic; the first exit goes to engage.
            if(mode == EVADE)
            {
                evadeCooldown -= Time.deltaTime;
                if(evadeCooldown < 0f)
                {
                    oldMode = EVADE;
                    oldSpeed = surgeSpeed;
                    
                    if(engageTactic)
                    {
                        newMode = ENGAGE;
                        newSpeed = maxSpeed;
                        modeLerp = 0f;
                        changingMode = true;
                    } else
                    {
                        // Standoff gets a fresh random offset point, and its spin-up counters and
                        // boss weapon delay are reset.
                        float standoffAngle = (2f * Mathf.PI) * UnityEngine.Random.value;
                        
                        standoffOffset = new Vector3(standoffOffsetRadius * Mathf.Sin(standoffAngle), 0f, standoffOffsetRadius * Mathf.Cos(standoffAngle));
                        standoffTracker = player.position + standoffOffset;

                        newMode = STANDOFF;
                        newSpeed = maxSpeed * 0.75f;
                        modeLerp = 0f;
                        changingMode = true;
                        standoffReadyTick = 0f;
                        standoffSpinup = 0f;
                        spinning = false;
                        bossWeaponDelay = 0f;
                    }
                    engageTactic = !engageTactic;
                }
            }
        }
        
        if(changingMode)
        {
            // Speed eases between the two modes' speeds with SmoothStep, while the target slides
            // linearly from the old mode's point to the new one's; mode pairs with no branch keep
            // vec3 from the previous call.
            surgeSpeed = Mathf.SmoothStep(oldSpeed, newSpeed, modeLerp);
            if(oldMode == ENGAGE)
            {
                if(newMode == STANDOFF)
                {
                    vec3 = Vector3.Lerp(ptVec, soVec, modeLerp);
                } else if(newMode == EVADE)
                {
                    vec3 = Vector3.Lerp(ptVec, evVec, modeLerp);
                } else if(newMode == ESCAPE)
                {
                    vec3 = Vector3.Lerp(ptVec, esVec, modeLerp);
                } // else error
            } else if(oldMode == STANDOFF)
            {
                if(newMode == ENGAGE)
                {
                    vec3 = Vector3.Lerp(soVec, ptVec, modeLerp);
                } else if(newMode == EVADE)
                {
                    vec3 = Vector3.Lerp(soVec, evVec, modeLerp);
                } else if(newMode == ESCAPE)
                {
                    vec3 = Vector3.Lerp(soVec, esVec, modeLerp);
                } // else error
            } else if(oldMode == EVADE)
            {
                if(newMode == ENGAGE)
                {
                    vec3 = Vector3.Lerp(evVec, ptVec, modeLerp);
                } else if(newMode == STANDOFF)
                {
                    vec3 = Vector3.Lerp(evVec, soVec, modeLerp);
                } else if(newMode == ESCAPE)
                {
                    vec3 = Vector3.Lerp(evVec, esVec, modeLerp);
                } // else error
            } 
            // modeLerp advances in seconds, so each blend takes about one second before mode and
            // speed settle on the new values.
            modeLerp += Time.deltaTime;
            if(modeLerp >= 1f)
            {
                modeLerp = 0f;
                changingMode = false;
                mode = newMode;
                surgeSpeed = newSpeed;
            } 
        } else
        {
            if(mode == ENGAGE)
            {
                vec3 = ptVec;
            } else if(mode == STANDOFF)
            {
                vec3 = soVec;
            } else if(mode == EVADE)
            {
                vec3 = evVec;
            } else if(mode == ESCAPE)
            {
                vec3 = esVec;
            } // else error
        }
        // The objective moves 5% of the way to the mode target each call, giving a soft approach
        // rather than a jump.
        objective = Vector3.Lerp(objective, vec3, 0.1f * lagFactor);
        objective.Set(objective.x, 0f, objective.z);
        finishMovement = objective; // lerp it so it slow-min/outs towards that short range goodness



        // The orbit angle advances one radian per second in orbitDirection.
        orbitOffset += (orbitDirection * Time.deltaTime);

        // Heading from the current position to the target: Atan2(x, z) measures yaw from +z, and
        // 57.29578 converts radians to degrees for Euler.
        float x = (finishMovement.x - startMovement.x);
        float y = (finishMovement.z - startMovement.z);
        float rot = Mathf.Atan2(x, y) * 57.29578F;
        startRotation = gidrah.localRotation;
        finishRotation = Quaternion.Euler(0f, rot, 0f);
    }

    public override bool FireWeapon(Transform gidrah)
    {
        // Never fires while fleeing or out of bounds.
        if(fleeing) { return false; }
        if(IsOutOfBounds()) { return false; }


        // A bomb-type bullet (bombRadius above 0) is only dropped within 1 unit of the player, and
        // the carrier then dies.
        if (bulletPrefab.GetComponent<Bullet>().bombRadius > 0f)
        {
            /// Bomb
            float rearDistance = Vector3.Distance(gidrah.position, player.position);
            if (rearDistance < 1f)
            {
                /// Fire Bomb

                GameObject newBomb = GameObject.Instantiate(bulletPrefab);
                newBomb.transform.parent = GameObject.Find("Bullets").transform;
                newBomb.transform.position = gidrah.position;
                newBomb.GetComponent<Bullet>().Fire(0f, 0f);
                gidrah.gameObject.GetComponent<Gidrah>().Die();
                return true;
            } else
            {
                return false;
            }
        } else
        {

            // else find firing solution & fire
            float bulletSpeed = bulletLogic.bulletSpeed * Phases.difficulty;
            // Aim comes from the player's firing solution for the difficulty-scaled bullet speed;
            // a result with zero x and z means no shot is fired.
            vec3 = player.gameObject.GetComponent<Player>().GetFiringSolution(gidrah.position, bulletSpeed);
            float x = vec3.x;
            float y = vec3.z;

            Vector3 origin = gidrah.position;
            if(fireDelay <= 0f)
            {
                if((x != 0f) | (y != 0f))
                {
                    // FIRE!!
                    GameObject newBullet = GameObject.Instantiate(bulletPrefab);
                    newBullet.transform.parent = GameObject.Find("Bullets").transform;
                    newBullet.transform.position = origin;

                    newBullet.GetComponent<Bullet>().Fire(x, y);
                    FiredWeapon();
                    return true;
                }
            }
            return false;
        }
    }

    private bool FireBossWeapon(Transform gidrah)
    {
        if(fleeing) { return false; }

        // Aims the same way as FireWeapon, using the boss bullet's speed but with no fireDelay
        // check. The bullet takes this object's rotation, and each shot restarts bossWeaponDelay
        // at bossWeaponInterval.
        float bulletSpeed = bossWeaponLogic.bulletSpeed * Phases.difficulty;
        vec3 = player.gameObject.GetComponent<Player>().GetFiringSolution(gidrah.position, bulletSpeed);
        float x = vec3.x;
        float y = vec3.z;

        Vector3 origin = gidrah.position;
        if((x != 0f) | (y != 0f))
        {
            // FIRE!!
            GameObject newBullet = GameObject.Instantiate(bossWeaponPrefab);
            newBullet.transform.parent = GameObject.Find("Bullets").transform;
            newBullet.transform.localRotation = transform.localRotation;
            newBullet.transform.position = origin;

            newBullet.GetComponent<Bullet>().Fire(x, y);
            bossWeaponDelay = bossWeaponInterval;
            return true;
        }
        return false;
    }

    private bool FirePanicWeapon(Transform gidrah)
    {
        if(fleeing) { return false; }
        float x;
        float y;
        Vector3 origin = gidrah.position;
        float bulletSpeed = bossWeaponLogic.bulletSpeed * Phases.difficulty;

        // Steps a sixteenth of a turn at a time, spreading darts in a ring around the ship with no
        // aiming.
        for (float i = 0f; i < (2f * Mathf.PI); i += 0.0625f * 2f * Mathf.PI )
        {
            x = Mathf.Sin(i);
            y = Mathf.Cos(i);

            GameObject newBullet = GameObject.Instantiate(panicWeaponPrefab);
            newBullet.transform.parent = GameObject.Find("Bullets").transform;
            newBullet.transform.localRotation = transform.localRotation;
            newBullet.transform.position = origin;

            newBullet.GetComponent<Bullet>().Fire(x, y);
        }
        return true;
    }

    public int GetMode()
    {
        return mode;
    }

    public override void TriggerCountermeasure(Transform gidrah)
    {
        // Damage applies only while the shield is hidden and no panic burst is pending.
        if(! invulnerabilityShield.enabled)
        {
            if (!panicking)
            {
                gidrahLogic.DealDamage(25, 10);
            }
        }

        // Unless a blend is running or the ship is already evading or escaping, this forces an
        // evade blend at 1.5×maxSpeed with a 5 s cooldown and a panic burst after 0.2 s;
        // evadeTracker is left where it was.
        if (! changingMode && mode != EVADE && mode != ESCAPE)
        {
            oldMode = mode;
            newMode = EVADE;
            modeLerp = 0f;
            oldSpeed = surgeSpeed;
            newSpeed = maxSpeed * 1.5f;
            changingMode = true;
            evadeCooldown = 5f;
            panicking = true;
            panicTick = 0.2f;
        }
    }

    public override bool IsShieldUp()
    {
        // The shield counts as up only while more than 0.1 s is left, so the last tenth of its
        // fade does not count.
        return invulnerabilityTick > 0.1f;
    }

    public override float CurrentSpeed()
    {
        return surgeSpeed;
    }
}
