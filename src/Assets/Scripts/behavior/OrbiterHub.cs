/*
 * Shield hub that follows the player and handles collisions with the satellite ring. Start gathers
 * every object tagged satellite, along with the Orbiter on each one's parent. At upgrade 0,
 * OnCollisionEnter reflects an incoming bullet as a player bullet. At higher upgrades it reflects
 * the bullet, clones it at every satellite along the bounced direction, and destroys the original.
 * Every collision then calls Strike, which resets each Orbiter's intensity. Enable and Disable
 * toggle the satellite colliders directly.
 */
using UnityEngine;

public class OrbiterHub : MonoBehaviour {
    public GameObject hitPrefab;

    private GameObject cam;
    private Transform player;
    private GameObject[] orbiters;
    private Orbiter[] orbiterLogic;
    private AudioClip sound;
    private int upgrade;
    private Vector2 dir = new Vector2();

    void Start() {
        upgrade = PlayerPrefs.GetInt("current_satellites_upgrade", 0);
        player = GameObject.Find("Player").transform;
        cam = GameObject.Find("Main Camera");
        sound = cam.GetComponent<PublicPrefabs>().shieldHitSound;
        
        orbiters = GameObject.FindGameObjectsWithTag("satellite");
        int i = -1;
        orbiterLogic = new Orbiter[orbiters.Length];
        while (++i < orbiters.Length) {
            // Each satellite's Orbiter is on its parent, the rotating pivot, so orbiterLogic[i]
            // pairs with orbiters[i].
            orbiterLogic[i] = orbiters[i].transform.parent.GetComponent<Orbiter>();
        }
    }

    void Update() {
        // Only position follows the player; the hub's rotation is left alone.
        transform.position = player.position;
    }

    void OnCollisionEnter(Collision c) {
        // try reflect incoming bullets
        if (c.gameObject != null && c.gameObject.CompareTag("bullet")) {
            if (upgrade == 0) {
                // the simple reflector
                Bullet blip = c.gameObject.GetComponent<Bullet>();
                if (blip != null) {
                    blip.Reflect();
                    // Moving the bullet to the playerbullet layer changes which colliders it can
                    // hit after the bounce.
                    blip.gameObject.layer = LayerMask.NameToLayer("playerbullet");
                }

                cam.GetComponent<AudioSource>().PlayOneShot(sound);
                GameObject g = Object.Instantiate(hitPrefab);
                // The hit effect spawns at the first contact point and is removed two seconds
                // later.
                g.transform.position = c.contacts[0].point;
                Object.Destroy(g, 2f);
            } else {
                // the momentum synthesizer!
                Bullet blip = c.gameObject.GetComponent<Bullet>();
                if (blip != null) {
                    blip.Reflect();
                    // dir is read after Reflect, so the clones travel along the bounced direction.
                    dir = blip.GetDirection();

                    int i = -1;
                    while (++i < orbiters.Length) {
                        // If bulletSpeed is not positive, no clones are made, but the original is
                        // still destroyed below.
                        if (blip.bulletSpeed > 0) {
                            // create a fire ball at each satellite
                            GameObject g = Object.Instantiate(c.gameObject);
                            g.transform.position = orbiters[i].transform.position;
                            g.layer = LayerMask.NameToLayer("playerbullet");
                            // Each clone copies the original's components, is moved to its
                            // satellite, is marked as a player bullet and is fired along dir.
                            g.tag = "bullet";
                            Bullet b = g.GetComponent<Bullet>();
                            b.Fire(dir.x, dir.y);
                        }
                    }
                }

                // destroy that bullet!
                Object.Destroy(c.gameObject);
            }
        }
        // Runs for any collision, not only bullets.
        Strike();
    }

    /// <summary>
    /// Enable the collider of each individual satellite
    /// </summary>
    public void Enable() {
        int i = -1;
        while (++i < orbiters.Length) {
            orbiters[i].GetComponent<Collider>().enabled = true;
        }
    }

    public void Disable() {
        int i = -1;
        while (++i < orbiters.Length) {
            orbiters[i].GetComponent<Collider>().enabled = false;
        }
    }

    public void Strike() {
        int i = -1;
        while (++i < orbiterLogic.Length) {
            orbiterLogic[i].Strike();
        }
    }
}
