/*
 * A projectile that travels across the XZ plane along a unit heading (vx, vz), or detonates as a
 * bomb at once if bombRadius is set. Update grows the bullet and its halo in, shuts off player
 * trails once they leave the screen, counts down the lifetime, steers through rampage or homing,
 * then moves. Collisions, DealDamage, DoBomb and timeouts all end in Hit, which spawns an impact
 * and calls Defuse. The shared defused flag then stops all further hits and movement until the
 * object is destroyed.
 */
using UnityEngine;
using InControl;

public class Bullet : MonoBehaviour, Hittable
{
    public float bulletSpeed = 0;
    public float varySpeed = 0;
    public float bulletDuration = 1;
    public int damage = 1;
    public int upgradedDamage = 1;
    public int armorPenetration = 1;
    public float baseFireTime = 1;
    public bool smartWeapon = false;
    public float maxTurnRate = 0.1f;
    public float varyTurnRate = 0.05f;
    public bool hitOnTimeout = true;
    public bool beamWeapon = false;
    public LayerMask homingLayer;
    public int triggerOnLayer = 0;
    public float triggerOnRadius = 0;
    public string targetTag;
    public float snakeAmplitude = 0;
    public GameObject hitPrefab;
    public GameObject hitPrefabUpgraded;
    public float bombRadius = 0;
    public bool reversed = false;
    public bool fountain = false;
    public float serpentineAmplitude = 0;
    public float serpentineFrequency = 1;
    public bool activateOnStrike = false;
    public string grantsAchievement;
    public bool fadeOut = false;
    public bool shrinkOut = false;
    public bool playerPrimary;
    public bool playerSecondary;
    public bool blastRadius;
    public bool hitOnLevelEnd;

	Transform explosionsNode;

    Health health;

    bool    upgraded = false;

    int bonusDamage = 0;
    float effectiveTurnRate = 0;
    float effectiveSpeed = 0;
    
    Vector3 vec = Vector3.zero;
    Vector2 vec2 = Vector2.zero;
    
    /// <summary>
    /// Unit heading on the XZ plane; x pairs with Vector3.right and z with Vector3.forward.
    /// </summary>
    float vx = 0;
    float vz = 0;

    bool defused = false;
    
    float va = 0;
    float duration = 0;

    Ray ray;
    RaycastHit hit;

    Color       c;

    bool        rampage     = false;
    float       rampageFactor   = 0;
    
    GameObject  player;

    Vector3     baseScale;

    /// <summary>
    /// The upgraded flag must be set before firing, because a bomb calls Hit inside Fire and picks
    /// its impact prefab right away.
    /// </summary>
    public void Fire(float startIX, float startIZ, bool isUpgraded)
    {
        upgraded = isUpgraded;
        Fire(startIX, startIZ);
    }

    public void Fire(float startIX, float startIZ)
    {
        if(bombRadius > 0)
        {
            DoBomb();
        }
        else
        {
            vec2 = new Vector2(startIX, startIZ);
            if(reversed)
                vec2 = -vec2;
            vec2.Normalize();
            vx = vec2.x;
            vz = vec2.y;
            duration = bulletDuration;
            effectiveSpeed = bulletSpeed;
            // Enemy bullets scale speed and damage by difficulty: at 1.0 bonusDamage is -2 + 4 =
            // 2, at 0.5 it is 0, and at 0.25 it is -1.
            if(this.gameObject.layer == LayerMask.NameToLayer("gidrahbullet"))
            {
                effectiveSpeed *= Phases.difficulty;
                bonusDamage = -2 + Mathf.FloorToInt(4 * Phases.difficulty);
            }
            else
            {
                // Other bullets are nudged 0.2 along the raw, unnormalised start vector, so longer
                // input vectors spawn them further out.
                transform.position += (Vector3.right * startIX * 0.2f) + (Vector3.forward * startIZ * 0.2f);
            }
            // Both values are drawn uniformly within plus or minus their variation: maxTurnRate
            // 0.1 with varyTurnRate 0.05 gives a turn rate between 0.05 and 0.15.
            effectiveTurnRate = maxTurnRate - varyTurnRate + (2 * Random.value * varyTurnRate);
            effectiveSpeed = effectiveSpeed - varySpeed + (2 * Random.value * varySpeed);
        }   
    }
    
	// Use this for initialization
	void Awake () {
        // These are cached for Defuse and SetTexture, which can run before Start.
        myRenderer = GetComponent<Renderer>();
        myCollider = GetComponent<Collider>();
	}

	void Start ()
    {
		if (explosionsNode == null) {
			explosionsNode = GameObject.Find ("Explosions").transform;
        }
        ray = new Ray();
        hit = new RaycastHit();
        health = new Health(1, 0);
        duration = bulletDuration;
        player = GameObject.Find("Player");
        baseScale = transform.localScale;

        if (transform.childCount > 0)
        {
            halo = transform.Find("Halo");
            if (halo != null)
            {
                // allowHalos is static and false by default, so halos are hidden and dropped
                // unless something turns it on for every bullet.
                if (Bullet.allowHalos)
                {
                    haloBaseScale = halo.localScale.x;
                    haloScale = 0.01f;
                    halo.localScale = Vector3.one * haloScale;
                    haloColor = haloColor * haloIntensity;
                    haloColor.a = 255;
                    halo.GetComponent<Renderer>().material.SetColor("_TintColor", haloColor);
                }
                else
                {
                    halo.gameObject.SetActive(false);
                    halo = null;
                    haloScale = 0;
                }
            }
        }
        particleSystem = GetComponent<ParticleSystem>();
    }
    

    /// <summary>
    /// Spawn scale factor, which grows from 0.01 to 1 and is then locked by scaleLocked.
    /// </summary>
    float scaleUp = 0.01f;

    Transform halo;
    float haloScale;
    float haloBaseScale;
    public Color haloColor;
    float haloFalloffSpeed = 25;

    static bool allowHalos;
    static float haloIntensity = 0.03f;
    
    private bool            particleShutdown = false;
    ParticleSystem          particleSystem;

    Renderer                myRenderer;
    Collider                myCollider;

    void Update()
    {
        // A defused bullet only shrinks its halo at 25 units per second and returns, so it no
        // longer moves, steers or times out while it waits for destruction.
        if (defused)
        {
            if (haloScale > 0)
            {
                haloScale = Mathf.Max(0, haloScale - (Time.deltaTime * haloFalloffSpeed));
                if (haloScale == 0)
                {
                    halo.gameObject.SetActive(false);
                }
                else
                {
                    halo.localScale = haloScale * Vector3.one;
                }
            }
            return;
        }

        if (halo != null && haloScale < haloBaseScale)
        {
            haloScale = Mathf.Min(haloBaseScale, haloScale + (Time.deltaTime * haloFalloffSpeed));
            halo.localScale = Vector3.one * haloScale;
        }

        if (particleSystem && !particleShutdown)
        {
            if(!particleSystem.isPlaying)
            {
                particleSystem.Play();
            }
            else
            {
                // Player trails stop the first time the bullet leaves the 0..1 viewport;
                // particleShutdown keeps them from restarting if the bullet comes back on screen.
                if (playerPrimary || playerSecondary)
                {
                    vec = PlayerCamera.Instance.GetMainCamera().WorldToViewportPoint(transform.position);
                    if (vec.x < 0 || vec.x > 1 || vec.y < 0 || vec.y > 1)
                    {
                        particleShutdown = true;
                        particleSystem.Stop();
                    }
                }
            }
        }

        if (!scaleLocked)
        {
            // It grows at 5 per second of smoothed time, so a bullet reaches full size in about
            // 0.2 seconds.
            scaleUp = Mathf.Min(1, scaleUp + 5 * Time.smoothDeltaTime);
            transform.localScale = baseScale * scaleUp;
            if (scaleUp >= 1)
            {
                scaleLocked = true;
            }
        }

        // Stationary bullets, such as lingering hazards, are removed as soon as play ends.
        if(bulletSpeed == 0 && Phases.phase > Phases.PHASE_PLAY)
        {
            Destroy(gameObject);
        }

        duration -= Time.deltaTime;
        if(duration < 0)
        {
            if(hitOnTimeout)
                Hit();
            else
                Defuse();
        }
        va = Mathf.Atan2(vx, vz) * Mathf.Rad2Deg;
        // Rampage adds a spin of rampageFactor radians per frame and decays it by 0.9 each frame;
        // from 1.05 it drops below 0.03 after about 34 frames, and then homing takes over.
        if (rampage)
        {
            rampageFactor *= 0.9f;
            if(Mathf.Abs(rampageFactor) < 0.03f)
            {
                rampage = false;
                smartWeapon = true;
            }
            va += rampageFactor * Mathf.Rad2Deg;
            vx = Mathf.Sin(Mathf.Deg2Rad * va);
            vz = Mathf.Cos(Mathf.Deg2Rad * va);
        }
        else if(!smartWeapon && fountain && !rampage && Random.value > 0.5 && Vector3.Distance(player.transform.position, transform.position) > 6)
        {
            if(Random.value >= 0.5)
            {
                smartWeapon = true;
            }
            else
            {
                rampage = true;
                rampageFactor = 0.05f + 1 * Random.value;
                if (Random.value >= 0.5)
                    rampageFactor = - rampageFactor;
            }
        }
        if(hitOnLevelEnd && Phases.phase > Phases.PHASE_PLAY)
        {
            Hit();
        }
        // Serpentine bullets skip this straight-line step entirely; the 90-degree X rotation lays
        // the sprite flat, and va points it along the heading.
        if (serpentineAmplitude == 0)
        {
            transform.position += Vector3.right * vx * effectiveSpeed * Time.deltaTime
                             + Vector3.forward * vz * effectiveSpeed * Time.deltaTime;
            transform.localRotation = Quaternion.Euler(90, va, 0);
        }
        if (smartWeapon)
        {
            vec.Set(vx, 0, vz);
            ray.direction = vec;
            ray.direction.Normalize();
            ray.origin = transform.position + 2.5f * ray.direction;
            // It sphere-casts with radius 5 for up to 25 units, starting 2.5 units ahead, against
            // homingLayer. The turn rate is in turns per second, so 0.1 allows 0.2π radians (36°)
            // per second toward the target found.
            if (Physics.SphereCast(ray, 5, out hit, 25, homingLayer))
            {
                ray.origin = hit.collider.gameObject.transform.position - transform.position;
                ray.origin.Normalize();
                ray.direction = Vector3.RotateTowards(ray.direction, ray.origin,
                    effectiveTurnRate * 2 * Mathf.PI * Time.deltaTime, 1);
                vx = ray.direction.x;
                vz = ray.direction.z;
            }
        }

    }

    public void Hit()
    {
		// This guard makes repeated hits within the same frame or later frames produce only one
		// impact.
		if (defused) {
			return;
        }
        GameObject impact;
        if (!upgraded)
        {
            impact = Instantiate(hitPrefab);
        }
        else
        {
            impact = Instantiate(hitPrefabUpgraded);
        }
        impact.transform.parent = explosionsNode;
        impact.transform.position = transform.position;
        Destroy(impact, 5f);
        Defuse();
    }

	public void Defuse()
	{
		if (defused) {
			return;
		}
		defused = true;
        myCollider.enabled = false;
        if (GetComponent<ParticleSystem>() != null)
        {
            GetComponent<ParticleSystem>().Stop();
        }
        if (!fountain)
        {
            if (gameObject.GetComponent<Renderer>() != null)
            {
                gameObject.GetComponent<Renderer>().enabled = false;
            }
        }
        // The loop runs backwards because reparenting removes each child from the list. Particle
        // children move under Explosions, so their trails can finish for 10 seconds while the
        // bullet itself goes after 5.
        for (int i = transform.childCount - 1; i >= 0; i--)
        {
            Transform child = transform.GetChild(i);
            if(child.GetComponent<ParticleSystem>() != null)
            {
                child.GetComponent<ParticleSystem>().Stop();
                child.transform.parent = explosionsNode;
                Destroy(child.gameObject, 10);
            }
        }
        Destroy (gameObject, 5f);
	}

    void OnCollisionEnter(Collision c)
    {
        Collide(c.collider);
    }

    void OnCollisionStay(Collision c)
    {
        Collide(c.collider);
    }

    void OnTriggerEnter(Collider c)
    {
        Collide(c);
    }

    void OnTriggerStay(Collider c)
    {
        Collide(c);
    }
    
    /// <summary>
    /// Every collision and trigger callback, Enter and Stay alike, routes here. Apart from
    /// planetoids, only bullets on the gidrahmissile layer react; they can also destroy a tagged
    /// bullet they touch and score 5.
    /// </summary>
    void Collide(Collider c)
    {
        if (c.gameObject.CompareTag("planetoid"))
        {
            Hit();
            player.GetComponent<Player>().AwardPlanetoid();
        }
        else if(gameObject.layer != LayerMask.NameToLayer( "gidrahmissile"))
        {
            return;
        }
        Hit();
        if (c.gameObject.CompareTag("bullet"))
        {
            player.GetComponent<Player>().Score(5);
            c.gameObject.GetComponent<Bullet>().Hit();
        }
    }

    /// <summary>
    /// The damage amounts are ignored, and any hit kills the bullet. It returns false once the
    /// bullet is defused, so callers can tell the hit did not count.
    /// </summary>
    public bool DealDamage(int d, int p)
    {
        if (defused)
        {
            return false;
        }
        Die();
        return true;
    }

    public void Die()
    {
        Hit();
    }

    public void DoBomb()
    {
        // The player is looked up here because Fire, and with it DoBomb, can run before Start has
        // cached it.
        if(player == null)
        {
            player = GameObject.Find("Player");
        }
        // The player takes damage only within bombRadius, but the bomb always explodes.
        float dist = Vector3.Distance(player.transform.position, transform.position);
        if(dist < bombRadius)
        {
            player.GetComponent<Player>().DealDamage(damage, armorPenetration);
        }
        Hit();
    }

    public bool IsDefused()
    {
        return defused;
    }
    
    public void SetBonusDamage(int d)
    {
        bonusDamage = d;
    }

    public void SetTexture(Material material)
    {
        myRenderer.material = material;
    }

    public int GetDamage()
    {
        return damage + bonusDamage;
    }

    bool scaleLocked = false;

    public void Rebound()
    {
        if(smartWeapon)
        {
            Hit();
        }
        else
        {
            // It reverses the heading and then picks a random angle within ±90° of the reversed
            // direction. Heading (0, 1) gives a reverse angle of π, so the new angle falls between
            // π/2 and 3π/2.
            float ang = Mathf.Atan2(-vx, -vz);
            ang -= Mathf.PI / 2;
            ang += Mathf.PI * Random.value;
            vx = Mathf.Sin(ang);
            vz = Mathf.Cos(ang);
        }
    }

    public void Reflect()
    {
        // Homing bullets are destroyed instead of bounced, here and in Rebound.
        if (smartWeapon)
        {
            Hit();
        }
        else
        {
            vx = -vx;
            vz = -vz;
        }
    }

    public Vector2 GetDirection()
    {
        return new Vector2(vx, vz);
    }

    public void Upgrade()
    {
        upgraded = true;
    }

    void OnCollision(Collision c)
    {
        // The mask's raw integer value is compared against a layer index, not a layer bit.
        if((int)homingLayer == LayerMask.NameToLayer("gidrahbullet"))
        {
            if (c.gameObject.name == "Player")
            {
                if (grantsAchievement != null && grantsAchievement != string.Empty)
                {
                    if (Cheevo.Progress(grantsAchievement))
                    {
                        Cheevo.Notify(grantsAchievement);
                    }
                }
            }
        }
    }
}
