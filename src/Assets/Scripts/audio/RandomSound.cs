/*
 * Plays one random clip from sounds on this object's AudioSource if it is enabled; objects tagged
 * effect play on Start.
 */
using UnityEngine;

public class RandomSound : MonoBehaviour {

	public AudioClip[] sounds;
	
	void Start() {
		if(gameObject.tag == "effect") Play();
	}
	
	public void Play() {
		int index = Random.Range(0, sounds.Length);
		AudioSource a = gameObject.GetComponent<AudioSource>();
		if(a != null && a.enabled == true) a.PlayOneShot(sounds[index]);
	}
}
