/*
 * Once a second, destroys its game object unless an attached particle system or audio source is
 * still playing.
 */
using UnityEngine;

public class SelfDestructObject : MonoBehaviour {
	
	float tick;
	
	void Update () {
		tick += 1 * Time.deltaTime;
		if(tick >= 1) {
			tick = 0;
			bool pulse = false;
			if(GetComponent<ParticleSystem>() && GetComponent<ParticleSystem>().isPlaying) pulse = true;
			if(GetComponent<AudioSource>() && GetComponent<AudioSource>().isPlaying) pulse = true;
			if(pulse == false) Destroy(gameObject);
		}		
	}
}
