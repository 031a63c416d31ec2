/*
 * Turns this object every frame so its forward axis faces the camera named "Main Camera", or faces
 * away from it when inverse is set. If the cached camera reference is lost, it looks the camera up
 * by name again.
 */
using UnityEngine;

public class BillboardQuad:MonoBehaviour {

	public bool inverse = false;
	private Transform cameraTransform;
	private Vector3 vec = Vector3.zero;

	public void Start () {
		cameraTransform = GameObject.Find("Main Camera").transform;
	}

	void Update () {
		if (cameraTransform == null) {
			cameraTransform = GameObject.Find("Main Camera").transform;
		}
		if (inverse) vec = transform.position - cameraTransform.position;
		else vec = cameraTransform.position - transform.position;
		// Slerp clamps its factor to 1, so a factor of 10 makes the rotation jump straight to the
		// look direction on every frame.
		transform.rotation = Quaternion.Slerp(transform.rotation, Quaternion.LookRotation(vec), 10f);
		Vector3 euler = transform.eulerAngles;
		euler.Set(transform.eulerAngles.x, transform.eulerAngles.y, transform.eulerAngles.z);
	}

}
