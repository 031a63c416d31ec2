/*
 * Drives one satellite that circles its parent pivot. Start reads the saved satellites upgrade
 * level. If the level is below minimumUpgrade, the satellite removes itself; otherwise it picks
 * its start angle from that level. Each frame, Update spins the pivot, grows or shrinks the child
 * body with the play phase, and fires bulletPrefab inward on a timer. An intensity value rises
 * during play outside asteroid levels, which speeds the orbit and widens the child's collider.
 * Strike drops intensity back to zero.
 */
using UnityEngine;

public class Orbiter : MonoBehaviour {
    /// <summary>
    /// Start angle depends on the upgrade level, one entry per level
    /// </summary>
    public float[] startAngle;
    public int minimumUpgrade;
    public float speed;
    public GameObject bulletPrefab;

    /// <summary>
    /// The child sits at positionOffset * 2 * scale, so at the full scale of 0.5 it is 1.25 units
    /// out along local -z.
    /// </summary>
    private static Vector3 positionOffset = new Vector3(0, 0, -1.25f);

    private Bullet bulletLogic;
    private float fireInterval;
    private float fireDelay;
    private float intensity;
    private float angle;
    private int upgrade;
    private GameObject child;
    private TrailRenderer trail;
    private SphereCollider hull;

    void Start() {
        upgrade = PlayerPrefs.GetInt("current_satellites_upgrade", 0);
        if (minimumUpgrade > upgrade) {
            Object.Destroy(gameObject);
            enabled = false;
            return;
        }

        // startAngle needs an entry at index upgrade for every level this satellite can appear at.
        angle = startAngle[upgrade];
        child = transform.GetChild(0).gameObject;
        // The cast assumes the child's collider is a SphereCollider, whose radius Update drives
        // from intensity.
        hull = (SphereCollider)child.GetComponent<Collider>();
        trail = child.GetComponent<TrailRenderer>();
        trail.enabled = false;
        if (bulletPrefab != null) {
            bulletLogic = bulletPrefab.GetComponent<Bullet>();
            fireInterval = bulletLogic.baseFireTime;
            // The first shot waits one full baseFireTime, which is read from the prefab's Bullet
            // component.
            fireDelay = fireInterval;
        }
    }

    void Update() {
        transform.localRotation = Quaternion.Euler(0,angle, 0);
        // Angular speed blends smoothly from half to double speed by intensity. For example, with
        // speed 0.5 it is 360*0.25 = 90 degrees per second at intensity 0, and 360 degrees per
        // second at intensity 1.
        angle += (360 * Mathf.SmoothStep(speed * 0.5f, speed * 2f, intensity) * Time.smoothDeltaTime);

        if (Phases.levelType != Phases.LEVEL_TYPE_ASTEROIDS && Phases.phase == Phases.PHASE_PLAY) {
            // At difficulty 0.75, intensity grows about 0.25 per second. From zero, the collider
            // turns on after roughly 2 s and reaches radius 1 after about 4 s.
            intensity = Mathf.Min(1.0f, intensity + 0.33f * Phases.difficulty * Time.smoothDeltaTime);
            if (intensity > 0.5f) {
                hull.radius = intensity;
                hull.enabled = true;
            } else {
                hull.enabled = false;
            }
        } else {
            // Outside these conditions intensity decays by one per second, easing the orbit back
            // toward half speed.
            intensity = Mathf.Max(0.0f, intensity - Time.smoothDeltaTime);
        }

        float v = child.transform.localScale.x;
        if (Phases.phase == Phases.PHASE_PLAY) {
            // Scale grows at 5 per second up to 0.5 and shrinks at 10 per second to 0. So the
            // satellite appears in 0.1 s and vanishes in 0.05 s.
            v = Mathf.Min(0.5f, v + 5f*Time.smoothDeltaTime);
        } else {
            v = Mathf.Max(0, v - 10f * Time.smoothDeltaTime);
        }
        child.transform.localPosition = positionOffset * 2f * v;
        child.transform.localScale = Vector3.one * v;
        if (v >= 0.5f) trail.enabled = true; else trail.enabled = false;

        if (Phases.phase == Phases.PHASE_PLAY && bulletPrefab != null) {
            if (fireDelay <= 0) {
                // The delay is reset before firing, so any overshoot below zero is dropped rather
                // than carried over.
                fireDelay = fireInterval;

                // while in world space, compute the direction from the satellite towards the center
                float dx = transform.position.x - child.transform.position.x;
                float dz = transform.position.z - child.transform.position.z;
                // dx and dz point from the satellite toward the pivot, so the bullet heads inward.
                float heading = Mathf.Atan2(dx, dz);

                GameObject g = Object.Instantiate(bulletPrefab);

                // now move the bullet to the satellite and turn the direction from world to local
                g.transform.position = child.transform.position;
                // Setting parent after position keeps the world position. A scene object named
                // Bullets must exist here.
                g.transform.parent = GameObject.Find("Bullets").transform;
                g.transform.localRotation = Quaternion.AngleAxis(heading * Mathf.Rad2Deg, Vector3.up);

                Bullet blip = g.GetComponent<Bullet>();
                blip.Fire(dx, dz);
            } else {
                fireDelay -= Time.smoothDeltaTime;
            }
        }
    }

    // animate on strike!
    public void Strike() {
        intensity = 0.0f;
    }
}
