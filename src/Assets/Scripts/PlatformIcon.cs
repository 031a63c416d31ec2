/*
 * Makes an icon clickable and reports its token to the IconListener on Main Camera. Start shows
 * the xbox texture. When the parent has two children and a TextMesh under it, Start attaches a
 * PlatformIconLabel to that text so clicks on the text also count.
 */
using UnityEngine;

public class PlatformIcon : MonoBehaviour {
	public Texture xboxIcon;
	public Texture playstationIcon;
	public Texture mouseIcon;
	public string token;
	
	Transform includeCaption;
	Ray ray = new Ray();
	RaycastHit hit = new RaycastHit();
	float tick = 1.0f;
	Camera frontCamera;

	void Start () {
		GetComponent<Renderer>().material.SetTexture(0, xboxIcon);
		
		if (transform.parent.childCount == 2 && transform.parent.GetComponentInChildren<TextMesh>() != null) {
			GameObject go = transform.parent.GetComponentInChildren<TextMesh>().gameObject;
			go.AddComponent<PlatformIconLabel>();
			go.GetComponent<PlatformIconLabel>().icon = this;
		}
		
		if (GameObject.Find("Front Camera") != null) {
			frontCamera = GameObject.Find("Front Camera").GetComponent<Camera>();
		}
	}
	
	void Update () {
		if (GetComponent<Renderer>().enabled && GetComponent<Collider>() != null && Input.GetMouseButtonDown(0)) {
			// Icons on the front layer cast from the Front Camera. If that camera is absent, the
			// ray from the previous click is reused.
			if (gameObject.layer != LayerMask.NameToLayer("front")) {
				ray = Camera.main.ScreenPointToRay(Crosshair.mousePosition);
				
			} else if (frontCamera != null) {
				ray = frontCamera.ScreenPointToRay(Crosshair.mousePosition);
			}
			
			Debug.DrawLine(ray.origin, ray.origin + 100 * ray.direction, Color.green, 1);

			// Collider.Raycast tests only this collider, so objects in front of it do not block a
			// click within 100 units.
			if (GetComponent<Collider>().Raycast(ray, out hit, 100)) {
				if (hit.collider == GetComponent<Collider>()) {
					DoClick();
				}
			}
		}
	}
	
	/// <summary>
	/// Requires an IconListener component on the object named Main Camera.
	/// </summary>
	public void DoClick() {
		IconListener listenerScript = GameObject.Find("Main Camera").GetComponent(typeof(IconListener)) as IconListener;
		listenerScript.ClickIcon(token);
	}
}
