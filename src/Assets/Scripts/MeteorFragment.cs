/*
 * A pooled debris piece that switches itself off in Start unless Launch has already run. Launch
 * places, enables and pushes it, adding a random spin scaled by the force. A launched fragment
 * flies for lifetime seconds and shrinks from its Awake size over its last second, so a relaunch
 * starts at full size. It then deactivates until the next Launch.
 */
using UnityEngine;
using System;

public class MeteorFragment : MonoBehaviour {
  // Inspector fields

  public float lifetime = 3f;//seconds a launched fragment flies before it is put away

  // Internal fields

  private bool launched;
  private float life;
  private Vector3 baseScale;
  private Vector3 torque = Vector3.zero;

  void Awake() {
    baseScale = transform.localScale;
  }

  void Start() {
    // idle in the pool until launched
    if(!launched) {
      gameObject.SetActive(false);
    }
  }

  public void Launch(Vector3 point, Vector3 force) {
    launched = true;
    life = lifetime;
    transform.position = point;
    transform.localScale = baseScale;
    gameObject.SetActive(true);
    Rigidbody body = GetComponent<Rigidbody>();
    body.velocity = Vector3.zero;
    body.AddForce(force);
    torque.Set(-1f+2*UnityEngine.Random.value,
               -1f+2*UnityEngine.Random.value,
               -1f+2*UnityEngine.Random.value);
    body.AddTorque(torque*force.magnitude);
  }

  void Update() {
    if(!launched) return;
    life -= Time.deltaTime;
    if(life < 1f) {
      transform.localScale = baseScale*Mathf.Max(0, life);
    }
    if(life <= 0) {
      launched = false;
      gameObject.SetActive(false);
    }
  }
}
