/*
 * Past the play phase, stops the Starfield particles and drops this object, its speed falling 100
 * units per second from zero.
 */
using UnityEngine;

public class Ring : MonoBehaviour {
	
	float removeSpeed;
	
	void Update () {
		if(Phases.phase > Phases.PHASE_PLAY) {
			((ParticleSystem)GameObject.Find("Starfield").gameObject.GetComponent(typeof(ParticleSystem))).Stop();
			transform.position += Vector3.up * removeSpeed * Time.deltaTime;
			removeSpeed -= 100 * Time.deltaTime;
		}
	}
}
