/*
 * Asteroid that spawns on a ring of radius 75, spins under a random torque and is held inside
 * radius 25 during play. The static Asteroids parent and Player references are found once by the
 * first planetoid to update. Each instance's first Update reparents it and gives it a random pool
 * mesh. A contact with any non-planetoid, a second damage hit or the end of play removes it
 * through Die.
 */
using UnityEngine;

public class Planetoid : MonoBehaviour, Hittable {
	public static int planetoidCount = 20;
	public static Transform asteroidTransform;
	public static Player playerLogic;
	
	public float speed;
	public Transform splashPrefab;
	public Transform explodePrefab;
	public Transform salvagePrefab;
	
	private Renderer modelRenderer;
	private float sqrSpeed;
	private bool ready;
	private int hits = 0;
	
	void Start() {
		// A random angle around Y places it 75 units from the origin in the XZ plane at y 0.
		float t = Random.value * 2 * Mathf.PI;
		float x = 75 * Mathf.Sin(t);
		float z = 75 * Mathf.Cos(t);
		
		transform.position = new Vector3(x, 0, z);
		
		float sqrMass = GetComponent<Rigidbody>().mass * GetComponent<Rigidbody>().mass;
		
		float rotSpeed = sqrMass * speed;
		// Components in -1..1 give a random axis. Normalizing and scaling sets the torque to mass
		// squared times speed; for example, mass 2 and speed 3 give 12.
		Vector3 randRot = new Vector3(-1 + Random.value * 2, -1 + Random.value * 2, -1 + Random.value * 2);
		randRot.Normalize();
		randRot *= rotSpeed;
		
		GetComponent<Rigidbody>().AddTorque(randRot);
		
		sqrSpeed = speed * speed;
	}
	
	void Update() {
		if (asteroidTransform == null) {
			asteroidTransform = GameObject.Find("Asteroids").transform;
			playerLogic = GameObject.Find("Player").GetComponent<Player>();
		}
		
		// move it under asteroid parent, visual cleanliness
		if (!ready) {
			transform.parent = asteroidTransform;
			modelRenderer = transform.FindChild("Model").GetComponent<Renderer>();
			modelRenderer.GetComponent<MeshFilter>().mesh = AsteroidPool.GetRandomMesh();
			ready = true;
		}
		
		// Once play ends, every planetoid dies on its next frame. During the home stretch each has
		// a 1% chance per frame.
		if (Phases.phase > Phases.PHASE_PLAY && Phases.phase != Phases.PHASE_DEAD) {
			Die();
		
		} else if (Phases.homeStretch) {
			// occasionally kill it on homestretch
			if (Random.value > 0.99f) { Die(); }
		}
	}
	
	void FixedUpdate() {
		if (Phases.phase == Phases.PHASE_PLAY) {
			// pull it back toward the center when it drifts too far out
			if (transform.position.sqrMagnitude > 625) {
				GetComponent<Rigidbody>().AddForce(-transform.position.normalized * speed);
			}
			
			// drag past a certain max speed
			GetComponent<Rigidbody>().drag = Mathf.Max(0, GetComponent<Rigidbody>().velocity.sqrMagnitude - sqrSpeed);
		
		} else if (Phases.phase > Phases.PHASE_END_PREP) {
			GameObject.Destroy(gameObject);
		}
	}
	
	void OnTriggerEnter(Collider col) {
		if (col.gameObject.CompareTag("planetoid")) {
			return;
		
		} else {
			Die();
		}
	}
	
	void OnCollisionEnter(Collision col) {
		if (col.collider.CompareTag("planetoid")) {
			return;
		
		} else {
			Die();
		}
	}
	
	/// <summary>
	/// The first hit only sets the counter and returns false; the second returns true after Die.
	/// </summary>
	public bool DealDamage(int dmg, int pen) {
		// asteroids survive a single hit
		if (hits == 0) {
			hits = 1;
			return false;
		
		// they die on the second
		} else {
			Die();
			return true;
		}
	}
	
	public void Die() { // for Laserbeam script
		Instantiate(splashPrefab, transform.position, Quaternion.identity);
		Instantiate(explodePrefab, transform.position, Quaternion.identity);
		
		// Salvage appears with 20% probability.
		if (Random.value >= 0.8f) {
			Instantiate(salvagePrefab, transform.position, Quaternion.Euler(90, 0, 0));
		}
		
		GameObject.Destroy(gameObject);
	}
}
