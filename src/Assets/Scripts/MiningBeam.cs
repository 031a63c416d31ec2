/*
 * Chooses the mining beam's target from colliders within 7.5 units of the player. Asteroids and
 * planetoids come first, and gidrahs are chosen only when neither is found.
 */
using UnityEngine;

public class MiningBeam : BeamWeapon {
  protected override Transform SelectTarget() {
    validTargets = Physics.OverlapSphere(player.transform.position,
                                              maxTargettingDistance,
                                              validTargetLayers);

    // Find largest asteroid, then nearest planetoid
    Transform selection = null;
    Transform alternateSelection = null;
    float minDistance = maxTargettingDistance;
    float alternateMinDistance = maxTargettingDistance;
    int maxSize = 0;
    // The result depends on iteration order. A higher-level asteroid always replaces the current
    // pick, while an equal level wins only if it is nearer. A planetoid wins if it is nearer than
    // whatever minDistance holds at that moment, which may belong to an asteroid. Level-0
    // asteroids never pass the first test because maxSize starts at 0, so they compete on distance
    // alone.
    foreach(Collider c in validTargets) {
      if(c.CompareTag("asteroid")) {
        int level = c.GetComponent<Asteroid>().level;
        if(level > maxSize) {
          selection = c.transform;
          maxSize = level;
          minDistance = Vector3.Distance(player.transform.position, c.transform.position);
        }
        else if (level == maxSize) {
          float distanceToAsteroid = Vector3.Distance(player.transform.position, c.transform.position);
          if (distanceToAsteroid < minDistance) {
            minDistance = distanceToAsteroid;
            selection = c.transform;
          }
        }
      }
      else if(c.CompareTag("planetoid")) {
        float distanceToPlanetoid = Vector3.Distance(player.transform.position, c.transform.position);
        if (distanceToPlanetoid < minDistance) {
          minDistance = distanceToPlanetoid;
          selection = c.transform;
        }
      }
      else if(c.CompareTag("gidrah")) {
        float distanceToGidrah = Vector3.Distance(player.transform.position, c.transform.position);
        if (distanceToGidrah < alternateMinDistance) {
          alternateMinDistance = distanceToGidrah;
          alternateSelection = c.transform;
        }
      }
    }

    return (selection != null) ? selection : alternateSelection;
  }

  void Awake() {
    maxTargettingDistance = 7.5f;
  }
}
