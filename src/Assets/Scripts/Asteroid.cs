/*
 * Drives one drifting rock of the asteroid field. It enters upstream of the camera's asteroid
 * force, is pushed along that force on each physics step with drag capping its speed, and wraps
 * round when it drifts past the far edge. It takes damage from player bullets and missiles; when
 * its Health runs out it scores, may drop a pickup, explodes and clones itself into two smaller
 * fragments until the smallest level. Both Start and DealDamage call Init, so damage dealt before
 * Start still finds the scene objects and a Health.
 */
using UnityEngine;

public class Asteroid : MonoBehaviour, Hittable
{
	/// <summary>
	/// Shared by every asteroid; each DealDamage call adds the raw dmg it was given, whatever
	/// Health then does with armor.
	/// </summary>
	public static int damageReceived = 0;
	
	// size step: 0 is the largest rock, 3 the smallest
	public int level;
	public int initialHP = 8;
	public int initialArmor;
	public float speed = 3f;
	public Transform hitPrefab;
	public GameObject explodePrefab;
	
	private const int smallestLevel = 3;
	private const float fieldEdge = 60f;
	
	private Health health;
	private Player playerLogic;
	private PlayerCamera cameraLogic;
	private Transform asteroidsNode;
	private Transform explosionsNode;
	/// <summary>
	/// Set on clones made by Break, so Start leaves them beside the broken parent instead of
	/// placing them at the field edge.
	/// </summary>
	private bool fragment;
	/// <summary>
	/// Once true, later hits and DealDamage calls are ignored, so a rock struck twice in one step
	/// breaks only once.
	/// </summary>
	private bool broken;
	private float sqrSpeed;
	/// <summary>
	/// Scratch vector used by Start, FixedUpdate and Break; each use overwrites it first.
	/// </summary>
	private Vector3 vec3 = Vector3.zero;
	
	void Start()
	{
		Init();
		
		transform.parent = asteroidsNode;
		
		if (!fragment) {
			// enter the field upstream of the drift, beyond the player's reach
			Vector3 force = cameraLogic.GetAsteroidForce();
			// (force.z, 0, -force.x) is the force turned 90 degrees in the ground plane; for a
			// force of (0,0,1) the rock starts at z = -60 with x anywhere in -40..40.
			vec3.Set(force.z, 0, -force.x);
			transform.position = -force * fieldEdge + vec3 * (-40f + 80f * Random.value);
		}
		
		Rigidbody body = GetComponent<Rigidbody>();
		// Random axis drawn from a cube with components in -1..1, then normalized; the kick of 50
		// is scaled by mass.
		Vector3 randRot = new Vector3(-1 + Random.value * 2, -1 + Random.value * 2, -1 + Random.value * 2);
		randRot.Normalize();
		body.AddTorque(randRot * body.mass * 50f);
		
		// Squared once, so FixedUpdate can compare it with sqrMagnitude without a square root.
		sqrSpeed = speed * speed;
	}
	
	void Init()
	{
		if (playerLogic == null) {
			playerLogic = GameObject.Find("Player").GetComponent<Player>();
			cameraLogic = GameObject.Find("Main Camera").GetComponent<PlayerCamera>();
			asteroidsNode = GameObject.Find("Asteroids").transform;
			explosionsNode = GameObject.Find("Explosions").transform;
		}
		if (health == null) {
			// HP scales with the global difficulty but is at least 1: initialHP 8 at difficulty
			// 0.1 gives (int)0.8 = 0, raised to 1, and at 1.5 gives 12.
			health = new Health(Mathf.Max(1, (int)(Phases.difficulty * initialHP)), initialArmor);
		}
	}
	
	void FixedUpdate()
	{
		Rigidbody body = GetComponent<Rigidbody>();
		Vector3 force = cameraLogic.GetAsteroidForce();
		
		// drift with the field, no faster than our speed
		body.AddForce(force * speed * body.mass);
		// Drag is zero while under speed and grows with the excess squared speed: speed 3 moving
		// at 4 gives drag 16 - 9 = 7.
		body.drag = Mathf.Max(0, body.velocity.sqrMagnitude - sqrSpeed);
		
		// keep the rock on the game surface
		vec3 = transform.position;
		// Physics can push a rock off y = 0, so it is put back and its vertical velocity removed.
		if (vec3.y != 0) {
			vec3.Set(vec3.x, 0, vec3.z);
			transform.position = vec3;
			vec3 = body.velocity;
			vec3.Set(vec3.x, 0, vec3.z);
			body.velocity = vec3;
		}
		
		// drifted out of the field: come round again, unless the planet's debris is on its way
		if (Vector3.Dot(transform.position, force) > fieldEdge) {
			if (Phases.homeStretch) {
				Destroy(gameObject);
			} else {
				// Same placement as Start: fieldEdge behind the drift, up to 40 units to either
				// side.
				vec3.Set(force.z, 0, -force.x);
				transform.position = -force * fieldEdge + vec3 * (-40f + 80f * Random.value);
			}
		}
	}
	
	void OnCollisionEnter(Collision c)
	{
		// Solid contacts go through the trigger path, so non-trigger bullets hit the same way.
		OnTriggerEnter(c.collider);
	}
	
	void OnCollisionStay(Collision c)
	{
		if (c.gameObject.CompareTag("Player")) {
			cameraLogic.PlayGrinderSound();
		}
	}
	
	void OnTriggerEnter(Collider c)
	{
		if (c.gameObject.CompareTag("Player")) {
			cameraLogic.PlayGrinderSound();
		} else if (!broken && (c.gameObject.CompareTag("bullet") | c.gameObject.CompareTag("missile")) && c.gameObject.layer == LayerMask.NameToLayer("playerbullet")) {
			Bullet b = c.gameObject.GetComponent<Bullet>();
			// A shot with no Bullet, or one already defused, does nothing and is not destroyed.
			if (b == null || b.IsDefused()) {
				return;
			}
			Hit(c.transform.position);
			playerLogic.FireBeamWeapon(transform);
			
			// A bullet with neither flag adds only to damageReceived.
			if (b.playerPrimary) {
				Player.primaryDamageDealt += b.GetDamage();
			} else if (b.playerSecondary) {
				Player.secondaryDamageDealt += b.GetDamage();
			}
			b.Hit();
			DealDamage(b.GetDamage(), b.armorPenetration);
			
			Destroy(c.gameObject);
		}
	}
	
	void Hit(Vector3 p)
	{
		if (hitPrefab != null) {
			Transform hit = (Transform)Instantiate(hitPrefab, p, Quaternion.identity);
			hit.parent = explosionsNode;
			Destroy(hit.gameObject, 2);
		}
	}
	
	/// <summary>
	/// Returns true only for the hit that breaks the rock; it runs Init so a call that comes before
	/// Start still has a Health.
	/// </summary>
	public bool DealDamage(int dmg, int pen)
	{
		if (broken) {
			return false;
		}
		Init();
		damageReceived += dmg;
		if (health.DealDamage(dmg, pen)) {
			Break();
			return true;
		}
		return false;
	}
	
	void Break()
	{
		broken = true;
		
		playerLogic.AwardAsteroid();
		// Score uses the authored stats, not the difficulty-scaled HP: 8 HP and 1 armor give 8*5 +
		// 25*1 = 65.
		playerLogic.Score(initialHP * 5 + initialArmor * 25);
		
		if (!Phases.noMoreDrops) {
			cameraLogic.DropAsteroidPickup(transform.position, level);
		}
		
		if (explodePrefab != null) {
			GameObject explosion = (GameObject)Instantiate(explodePrefab, transform.position, Quaternion.identity);
			explosion.transform.parent = explosionsNode;
			Destroy(explosion, 10f);
		}
		
		// split into two rocks of the next size down
		if (level < smallestLevel) {
			Rigidbody body = GetComponent<Rigidbody>();
			int j = -1;
			// Two fragments, each placed half the parent's scale out along a random ground-plane
			// direction and given the parent's velocity plus speed in that direction.
			while (++j < 2) {
				float a = Random.value * 2 * Mathf.PI;
				vec3.Set(Mathf.Sin(a), 0, Mathf.Cos(a));
				GameObject rock = (GameObject)Instantiate(gameObject, transform.position + vec3 * transform.localScale.x * 0.5f, transform.rotation);
				rock.transform.parent = asteroidsNode;
				// Each level is 0.6 of its parent's scale, so level 3 is 0.216 of a level 0 rock.
				rock.transform.localScale = transform.localScale * 0.6f;
				
				Asteroid rockLogic = rock.GetComponent<Asteroid>();
				rockLogic.level = level + 1;
				// HP halves per level but stays at least 1: 8, 4, 2, 1.
				rockLogic.initialHP = Mathf.Max(1, initialHP / 2);
				rockLogic.fragment = true;
				rockLogic.broken = false;
				// Cleared so the fragment's Init builds a Health from its halved initialHP.
				rockLogic.health = null;
				
				Rigidbody rockBody = rock.GetComponent<Rigidbody>();
				rockBody.mass = body.mass * 0.5f;
				rockBody.velocity = body.velocity + vec3 * speed;
			}
		}
		
		Destroy(gameObject);
	}
}
