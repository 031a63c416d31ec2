/*
 * Moves a gidrah into a ring around the origin and has it circle there while firing at the player.
 * InitialPosition places it on a random bearing 75 units out. On the first update each instance
 * finds its index among objects tagged orbitpattern and snaps to an evenly spaced slot 55 units
 * out. Each frame it then steps toward finishMovement and calls SetDestination on arrival, which
 * advances the orbit angle.
 */
using UnityEngine;
using System;

public class OrbitPattern : Pattern {
  /// <summary>
  /// Shared by every instance. Each one overwrites it with its own directionSign when it snaps, so
  /// all of them orbit in the direction of the last one to snap.
  /// </summary>
  private static float orbitDirectionSign = 0;
  private float orbitSpeed;
  private float orbitAngle;
  private float orbitRadius;
  private Bullet bulletLogic;
  private Transform player;
  private bool dead;
  private bool inserted;
  private float aiming;
  private Player playerLogic;
  private Transform mountTransform;
  private int mountFire = 1;
  private bool snappedAngle;

  public override void InitialPosition(Transform gidrah) {
    gidrahTransform = gidrah;
    name = this.GetType().ToString() + "_" + Guid.NewGuid();
    float launchAngle = UnityEngine.Random.value*2*Mathf.PI;
    float sinAngle = Mathf.Sin(launchAngle);
    float cosAngle = Mathf.Cos(launchAngle);
    // Speed is difficulty times maxSpeed plus a random offset between -1 and +1, e.g. difficulty 1
    // and maxSpeed 3 give a speed from 2 to 4.
    orbitSpeed = Phases.difficulty*maxSpeed-1f + 2f*UnityEngine.Random.value;
    orbitAngle = launchAngle;
    orbitRadius = 40;
    directionSign= 1f;
    if(UnityEngine.Random.value >= 0.5) {
      directionSign = -directionSign;
    }
    Vector3 pointAlong = new Vector3(sinAngle, 0, cosAngle);
    startMovement = pointAlong*75f;
    finishMovement = pointAlong*55f;
    startRotation = Quaternion.Euler(0,launchAngle*Mathf.Rad2Deg,0);
    finishRotation = Quaternion.Euler(0,launchAngle*Mathf.Rad2Deg,0);
    gidrah.position = startMovement;
    gidrah.localRotation = startRotation;
    // The first shot comes after a random 10% to 100% of fireInterval.
    fireDelay = 0.1f*fireInterval + 0.9f*fireInterval*UnityEngine.Random.value;
  }

  public override void DoUpdatePattern(Transform gidrah) {
    if(player == null) {
      player = GameObject.Find("Player").transform;
      playerLogic = player.GetComponent<Player>();
      bulletLogic = bulletPrefab.GetComponent<Bullet>();
    }
    if(!snappedAngle) {
      snappedAngle = true;
      // Find index, assume it is unique
      int idx = -1;
      GameObject[] candidates = GameObject.FindGameObjectsWithTag("orbitpattern");
      int j = -1;
      while(++j < candidates.Length) {
        if(candidates[j].name == this.name) {
          idx = j;
        }
      }
      // Snap to the location for its index
      orbitDirectionSign = directionSign;
      // Slot spacing depends on how many tagged objects exist at that moment, e.g. 4 objects give
      // 90°, and index 2 lands at (0, 0, -55). If no name matches, idx stays -1 and the angle sits
      // one interval below zero.
      float degreeInterval = 360f/candidates.Length;
      orbitAngle = degreeInterval*idx*Mathf.Deg2Rad;
      finishMovement = new Vector3(55*Mathf.Sin(orbitAngle),
                                 0,
                                 55*Mathf.Cos(orbitAngle));
      startMovement = finishMovement*1.05f;
      gidrah.position = finishMovement;
    }
    gidrah.position = Vector3.MoveTowards(gidrah.position, finishMovement, 
        maxSpeed * Time.deltaTime);
    // Faces along the vector from the player to the gidrah, whatever finishRotation holds.
    gidrah.localRotation = Quaternion.LookRotation((gidrah.position-player.position).normalized);

    if(gidrah.position == finishMovement) {
      SetDestination(gidrah);
    }
    
    fireDelay -= Time.deltaTime;
    if(fireDelay <= 0) {
      // overFire holds the negative overshoot, and after a shot it is added to whatever fireDelay
      // then holds. After a miss, this frame's subtraction is undone so the gidrah retries on the
      // next frame.
      float overFire = fireDelay;
      if(FireWeapon(gidrah)) {
        fireDelay += overFire;
      }
      else {
        fireDelay += Time.deltaTime;
      }
    }
  }

  public override void SetDestination(Transform gidrah) {
    if(player == null) {
      player = GameObject.Find("Player").transform;
      playerLogic = player.GetComponent<Player>();
      bulletLogic = bulletPrefab.GetComponent<Bullet>();
    }
    // In the end-explode phase the gidrah dies once and takes no new destinations.
    if(Phases.phase == Phases.PHASE_END_EXPLODE) {
      if (dead == false) {
        dead = true;
        gidrah.gameObject.GetComponent<Gidrah>().Die();
      }
      return;
    }
    if(player == null) {
      player = GameObject.Find("Player").transform;
    }
    inserted = true;
    startMovement = gidrah.position;
    // Each arrival advances the angle by one frame's worth of speed on the 40-unit ring, so the
    // first call after the snap pulls the gidrah in from 55 units.
    orbitAngle += orbitDirectionSign*Time.deltaTime*orbitSpeed;
    float x = orbitRadius * Mathf.Sin(orbitAngle);
    float z = orbitRadius * Mathf.Cos(orbitAngle);
    finishMovement = new Vector3(x,
                                 0,
                                 z);
    float targetAngle = Mathf.Atan2(x,z)*Mathf.Rad2Deg;
    startRotation = gidrah.localRotation;
    finishRotation = Quaternion.Euler(0,targetAngle,0);
  }

  public override bool FireWeapon(Transform gidrah) {
    if(fleeing) return false;
    if(IsOutOfBounds()) return false;
    
    float bulletCalcSpeed = bulletLogic.bulletSpeed * Phases.difficulty;
    vec3 = playerLogic.GetFiringSolution(gidrah.position,
                                                                bulletCalcSpeed);
    float bulletSpeedX = vec3.x;
    float bulletSpeedZ = vec3.z;
    float bulletAngle = Mathf.Atan2(bulletSpeedX,bulletSpeedZ)*Mathf.Rad2Deg;
    float aimingAngle = Mathf.Atan2(-gidrah.position.x, -gidrah.position.z)*Mathf.Rad2Deg;

    // Fire only if the gun can target the player, and it is mid-salvo or aimed close to the centre.
    if( (bulletSpeedX != 0 | bulletSpeedZ != 0) & (salvoCount < salvoSize |
        Mathf.Abs(Mathf.Repeat(bulletAngle-aimingAngle+180,360)-180) < 15) ) {
      mountTransform = gidrah.Find("sphereship").Find("!mount_gun_"+mountFire);
      vec3 = new Vector3(mountTransform.position.x,
                                   mountTransform.position.y,
                                   mountTransform.position.z);
      GameObject newBullet = Instantiate(bulletPrefab);
      newBullet.transform.parent = GameObject.Find("Bullets").transform;
      newBullet.transform.position = vec3;
      newBullet.GetComponent<Bullet>().Fire(bulletSpeedX,bulletSpeedZ);
      
      // Add muzzle flash
      Transform muzzleFlash = newBullet.transform.Find("MuzzleFlash");
      if(muzzleFlash != null) {
        // The flash is reparented to the mount so it moves with the ship, and it is removed after
        // half a second.
        muzzleFlash.parent = mountTransform;
        muzzleFlash.position = vec3;
        Destroy(muzzleFlash.gameObject,0.5f);
      }

      // Alternate between mounts
      mountFire++;
      if(mountFire > 2) {
       mountFire = 1;
      }
      FiredWeapon();
      return true;
    }
    else {
      return false;
    }
  }
}
