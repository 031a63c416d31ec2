/*
 * Shrinks the object linearly as its local z passes -500, reaching zero at -600.
 */
using UnityEngine;

public class Avoideroid : MonoBehaviour
{
	Vector3 baseScale;
	
	void Start()
	{
		baseScale = transform.localScale;
	}
	
	void Update()
	{
		float dist = -transform.localPosition.z;
		
		if(dist>500) {
			dist -= 500;
			dist /= 100f;
			dist = 1f-dist;
			transform.localScale = Vector3.Lerp(Vector3.zero, baseScale, dist);
		}
	}
}
