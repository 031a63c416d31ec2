/*
 * Makes a bullet snake along its straight path by moving a separate guide point forward along the
 * bullet's direction and placing the bullet beside it at a sine-wave offset each frame. Static
 * fields shared by all guides alternate each new guide's starting side and scale its offset.
 */
using UnityEngine;

public class SerpentineGuide : MonoBehaviour {

	private static float secondSeed;
	private Transform bullet;
	private Bullet bulletLogic;
	private float bulletSpeed;
	private float amplitude;
	private float frequency;
	private float angle;
	private float side = 1.0f;
	private Vector3 movement;
	private Vector3 ortho;
	private Quaternion baseRotation;
	private int upgrade;
	private float falloffRate;
	private float frequencyFalloff;
	
	
	void Start () {
	
		upgrade = PlayerPrefs.GetInt("current_serpentine_upgrade", 0);
		bullet = transform.parent;
		// Detaching the guide from the bullet keeps the bullet's per-frame offset from also
		// shifting the guide.
		transform.parent = GameObject.Find("Bullets").transform;
		bulletLogic = bullet.GetComponent<Bullet>();
		
		bulletSpeed = bulletLogic.bulletSpeed;
		amplitude = bulletLogic.serpentineAmplitude;
		frequency = bulletLogic.serpentineFrequency;
		angle = 0.0f;
		baseRotation = bullet.transform.localRotation;
		
		if (upgrade == 1) {
			amplitude *= 1.1f;
			frequency *= 0.5f;
			falloffRate = 1.1f;
			// A negative falloff makes the frequency rise over time, so the wave tightens under
			// this upgrade.
			frequencyFalloff = -0.1f;
		} else {
			falloffRate = 5.0f;
			frequencyFalloff = 0.1f;
		}

		// Successive guides get sides 1, -1, 1, and so on, so consecutive bullets start their
		// waves on opposite sides.
		side = direction;
		direction = -direction;
		
		Vector2 dir = bulletLogic.GetDirection();
		movement = new Vector3(dir.x, 0.0f, dir.y);
		movement.Normalize();
		movement *= bulletSpeed;
		
		// Gives a unit vector perpendicular to dir on the XZ plane. For dir (0,1), atan2 gives 0,
		// and adding pi/2 yields ortho (1,0,0).
		float orthoAngle = Mathf.Atan2(dir.x, dir.y);
		orthoAngle += Mathf.PI / 2;
		ortho = new Vector3(Mathf.Sin(orthoAngle), 0.0f, Mathf.Cos(orthoAngle));
	}
	
	private static int direction = 1;
	
	// Update is called once per frame
	void Update () {
	
		if (bullet == null || bulletLogic == null || bullet.transform == null || bulletLogic.IsDefused()) {
			Destroy(this.gameObject);
			return;
		}
	
		transform.position += movement * Time.smoothDeltaTime;
		bullet.transform.position = transform.position + ortho * side * amplitude * Mathf.Sin(angle) * Mathf.Cos(secondSeed);
		
		amplitude = Mathf.Max(0.1f, amplitude - falloffRate * Time.smoothDeltaTime);
		angle += frequency * Time.smoothDeltaTime;
		frequency = Mathf.Max(0.0f, frequency - frequencyFalloff * Time.smoothDeltaTime);
		if (upgrade == 1)
			secondSeed += 0.23f * Time.smoothDeltaTime;
	}
}
