/*
 * Makes a text label click on behalf of its PlatformIcon. It adds its own box collider, mirrors
 * the icon collider's enabled state each frame and forwards clicks to the icon's DoClick.
 */
using UnityEngine;

public class PlatformIconLabel : MonoBehaviour {
	public PlatformIcon icon;
	Ray ray;
	RaycastHit hit;
	Camera frontCamera;
	
	void Start() {
		gameObject.AddComponent<BoxCollider>();
		
		ray = new Ray();
		hit = new RaycastHit();
		
		if (GameObject.Find("Front Camera") != null) {
			frontCamera = GameObject.Find("Front Camera").GetComponent<Camera>();
		}
	}

	void Update () {
		GetComponent<Collider>().enabled = icon.GetComponent<Collider>().enabled;
	
		if (Input.GetMouseButtonDown(0)) {
			if (gameObject.layer != LayerMask.NameToLayer("front")) {
				ray = Camera.main.ScreenPointToRay(Crosshair.mousePosition);
				
			} else if (frontCamera != null) {
				ray = frontCamera.ScreenPointToRay(Crosshair.mousePosition);
			}
			
			Debug.DrawLine(ray.origin, ray.origin + 100 * ray.direction, Color.green, 1);

			// Unlike the icon, this uses Physics.Raycast, so the label fires only when it is the
			// first collider hit within 100 units.
			if (Physics.Raycast(ray, out hit, 100)) {
				if (hit.collider == GetComponent<Collider>()) {
					icon.DoClick();
				}
			}
		}
	}
}
