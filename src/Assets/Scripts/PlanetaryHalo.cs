/*
 * Turns a halo to face the main camera until the explode or planet-score phase. In those phases it
 * holds a fixed rotation while it grows and fades out. The camera is found by name on the first
 * Update.
 */
using UnityEngine;

public class PlanetaryHalo : MonoBehaviour {
	private Transform mainCamera;
	
	Vector3 vec;
	
	float explodeScale = 2;
	float explodeExpand = 12.5f;
	Quaternion explodeQuat = Quaternion.Euler(30, 290, 5);
	Color alpha = new Color(1, 1, 1, 1);
	
	void Update () {
		// get a pointer to the camera
		if (mainCamera == null) {
			mainCamera = GameObject.Find("Main Camera").transform;
		}
		
		if (Phases.phase != Phases.PHASE_END_EXPLODE && Phases.phase != Phases.PHASE_END_SCORE_PLANET) {
			// turn to face the planet/camera (distance doesn't matter)
			vec.Set(mainCamera.transform.position.x, mainCamera.transform.position.y, mainCamera.transform.position.z);
			vec -= transform.position;
			// Quaternion.Slerp clamps t to 1, so a t of 10 snaps straight to the look rotation.
			transform.rotation = Quaternion.Slerp(transform.rotation, Quaternion.LookRotation(vec), 10);
			
			Vector3 euler = transform.eulerAngles;
			euler.Set(transform.eulerAngles.x, transform.eulerAngles.y, transform.eulerAngles.z);
		
		} else {
			// The halo starts at scale 2 and grows at 12.5 units per second, a rate that falls by
			// 1 per second to a floor of 5.
			transform.localRotation = explodeQuat;
			transform.localScale = Vector3.one * explodeScale;
			explodeScale += explodeExpand * Time.deltaTime;
			explodeExpand = Mathf.Max(5, explodeExpand - Time.deltaTime);
			
			// Alpha drops 0.1 per second, reaching 0 after 10 seconds.
			alpha.a = Mathf.Max(0, alpha.a - 0.1f * Time.deltaTime);
			GetComponent<Renderer>().material.SetColor("_TintColor", alpha);
		}
	}
}
