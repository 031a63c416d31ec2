/*
 * Animates a shattered planet. At Start every child renderer becomes a chunk with an outward
 * drift, biased toward the explosion camera's point, and a random spin; each chunk also gets
 * particles and may have its first material replaced. Update moves and turns the chunks each
 * frame, and 1.5 seconds in it attaches a second particle prefab to each chunk still present.
 */
using UnityEngine;

public class FrakAndGo : MonoBehaviour {
	public Material outerMaterialOverride;
	
	private Transform[] chunks;
	private Vector3[] drift;
	private Quaternion[] spin;
	private Vector3 vec3 = Vector3.zero;
	private float lateParticlesTick = 1.5f;
	private PublicPrefabs publicPrefabs;
	
	void Start () {
		publicPrefabs = Camera.main.GetComponent<PublicPrefabs>();
		
		// the chunks fly out from the centre, and the whole cloud heads for the explosion camera
		Transform player = GameObject.Find("Player").transform;
		Vector3 offset = PlayerCamera.Instance.GetExplosionCameraOffset();
		// The offset is in the player's local axes, turned here into a world point.
		Vector3 cameraPoint = player.position + player.forward*offset.z + player.up*offset.y + player.right*offset.x;
		Vector3 towardCamera = (cameraPoint - transform.position).normalized;
		
		Renderer[] renders = GetComponentsInChildren<Renderer>();
		chunks = new Transform[renders.Length];
		drift = new Vector3[renders.Length];
		spin = new Quaternion[renders.Length];
		
		for (int i = 0; i < renders.Length; i++) {
			Renderer r = renders[i];
			// The root's own renderer is skipped, leaving a null slot that Update steps over.
			if (r.transform == transform) {
				continue;
			}
			
			// the outer faces take the planet's own surface
			if (outerMaterialOverride != null) {
				Material[] mats = r.materials;
				// r.materials returns a copy, so the changed array must be assigned back; only
				// slot 0 changes.
				mats[0] = outerMaterialOverride;
				r.materials = mats;
			}
			
			chunks[i] = r.transform;
			vec3 = r.transform.position - transform.position;
			// A chunk at the centre gets a random direction so it still moves.
			if (vec3.sqrMagnitude < 0.0001f) {
				vec3.Set(-1 + 2 * Random.value, -1 + 2 * Random.value, -1 + 2 * Random.value);
			}
			// Outward speed is 0.25 to 0.75 of the chunk's distance per second, plus a quarter of
			// that distance toward the camera: a chunk 4 units out moves 1 to 3 units/s outward
			// and 1 unit/s camera-ward.
			drift[i] = vec3 * (0.25f + 0.5f * Random.value) + towardCamera * vec3.magnitude * 0.25f;
			spin[i] = Quaternion.Euler(-90 + 180 * Random.value, -90 + 180 * Random.value, -90 + 180 * Random.value);
			
			Transform particles = (Transform)Instantiate(publicPrefabs.fracturedChunkParticles, r.transform.position, Quaternion.identity);
			particles.parent = r.transform;
		}
		
		// the sun shafts stream from the shattering planet
		PlayerCamera.Instance.SetShafts(transform, 4f);
	}
	
	void Update () {
		for (int i = 0; i < chunks.Length; i++) {
			if (chunks[i] == null) {
				continue;
			}
			chunks[i].position += drift[i] * Time.deltaTime;
			// At 45 degrees a second toward a target always one spin step ahead, so the chunk
			// keeps tumbling.
			chunks[i].localRotation = Quaternion.RotateTowards(chunks[i].localRotation, chunks[i].localRotation * spin[i], 45f * Time.deltaTime);
		}
		
		if (lateParticlesTick > 0) {
			lateParticlesTick -= Time.deltaTime;
			// Runs once, because the tick stays at or below zero afterwards.
			if (lateParticlesTick <= 0) {
				for (int i = 0; i < chunks.Length; i++) {
					if (chunks[i] != null) {
						Transform particles = (Transform)Instantiate(publicPrefabs.fracturedChunkLateParticles, chunks[i].position, Quaternion.identity);
						particles.parent = chunks[i];
					}
				}
			}
		}
	}
}
