/*
 * Spins the object about its local Y axis at a rate scaled by speed.
 */
using UnityEngine;

public class TitlePlanet : MonoBehaviour{
	
	public float speed;
	Vector3 v;
	
	void Update () {	
		v = transform.localRotation.eulerAngles;
		float y = v.y + Time.deltaTime * Mathf.Deg2Rad * speed;
		v.Set (v.x, y, v.z);
		transform.localRotation = Quaternion.Euler (v);
	}
}
