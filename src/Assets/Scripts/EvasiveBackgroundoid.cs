using UnityEngine;

public class EvasiveBackgroundoid : MonoBehaviour
{
	// a far background rock keeps at least this far from the camera
	private const float safeDistance = 40f;
	
	private Transform cameraTransform;
	private Vector3 vec3 = Vector3.zero;
	
	void Start()
	{
		cameraTransform = Camera.main.transform;
	}
	
	void Update()
	{
		vec3 = transform.position - cameraTransform.position;
		float distance = vec3.magnitude;
		if(distance < safeDistance) {
			// slide sideways out of the camera's way
			vec3.Set(vec3.x, 0, vec3.z);
			if(vec3.sqrMagnitude < 0.0001f) {
				vec3 = Vector3.right;
			}
			vec3.Normalize();
			transform.position += vec3 * (safeDistance - distance) * Mathf.Min(1f, 5f*Time.deltaTime);
		}
	}
}
