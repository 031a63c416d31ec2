/*
 * Spins the child quads q1 and q2 about their local z axes at 1.17 and 3.33 degrees per second.
 * The children are looked up on the first update.
 */
using UnityEngine;

public class Blackhole:MonoBehaviour {

	public float speed;

	private Transform q1;
	private Transform q2;

	void Update () {
		if (q1 == null) {
			q1 = transform.Find("q1");
			q2 = transform.Find("q2");
		}

		Vector3 euler1 = q1.transform.localEulerAngles;
		euler1.z += Time.deltaTime * 1.17f;
		q1.transform.localEulerAngles = euler1;

		Vector3 euler2 = q2.transform.localEulerAngles;
		euler2.z += Time.deltaTime * 3.33f;
		q2.transform.localEulerAngles = euler2;
	}
}
