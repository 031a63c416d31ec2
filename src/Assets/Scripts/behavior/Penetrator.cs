/*
 * Projectile that takes a random size and removes itself once it is more than sqrt(8000), about
 * 89.4 units, from the origin. On impact it detaches its exhaust trail and dies. Hits on the
 * player or a bullet end it only about one time in four, and then spawn smartPrefab where it was.
 */
using UnityEngine;

public class Penetrator : MonoBehaviour {
    public Transform smartPrefab;

    void Start() {
        // Uniform scale falls between 1 and 2.
        transform.localScale = Vector3.one * (1f + Random.value);
    }

    void Update() {
        if (transform.position.sqrMagnitude > 8000f) {
            GetComponent<Collider>().enabled = false;
            DetachTrail();
            Object.Destroy(gameObject);
        }
    }

    void OnCollisionEnter(Collision col) {
        // Penetrators pass through each other without effect.
        if (col.gameObject.tag == "penetrator") return;
        
        // descends
        if (col.gameObject.tag == "Player" || col.gameObject.tag == "bullet") {

            // randomly descends
            if (Random.value > 0.75f) {
                Transform smart = Object.Instantiate(smartPrefab);
                smart.transform.position = transform.position;
            } else {
                return;
            }
        }

        // detach the trail, which fades out on its own, and die
        DetachTrail();
        Object.Destroy(gameObject);
    }

    void DetachTrail() {
        Transform exhaust = transform.Find("Exhaust");
        if (exhaust != null) {
            // Unparenting lets the stopped particles fade after the projectile is gone; the
            // detached exhaust is destroyed 2.1 s later.
            exhaust.parent = null;
            exhaust.GetComponent<ParticleSystem>().Stop();
            Object.Destroy(exhaust.gameObject, 2.1f);
        }
    }
}
