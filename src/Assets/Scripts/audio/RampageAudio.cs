/*
 * Plays a looping sound while the player fires. Pitch and volume ramp up but are capped by a
 * rampage level taken from the player's rampage duration. When the capped volume drops to 0.1 the
 * sound stops. When the player is not firing and it first falls to 0.75, a stop clip plays once.
 */
using UnityEngine;

public class RampageAudio : MonoBehaviour {
	
	public AudioClip rampageStop;
	
	bool activated;
	bool fading;
	float pitch;
	float volume;
	Player player;
	float rampage;
	
	void Start () {
		player = GameObject.Find("Player").GetComponent<Player>();		activated = false;
		pitch = 0.5f;
		volume = 0f;
	}
	
	void Update () {
		bool firing = player.GetFiring();

		if(Phases.phase != Phases.PHASE_PLAY) {
			rampage = Mathf.Max(0, rampage - Time.smoothDeltaTime);
			if(rampage > 0.75f) fading = false;
		} else if(firing == true) {
			rampage = player.GetRampageDuration();
			if(rampage > 0.75f) fading = false;
		} else {
			// Decays by 5% per frame, so the fade speed depends on frame rate.
			rampage = Mathf.Min(1, rampage * 0.95f);
		}
				
		if(activated == false) {
			if(firing == true && rampage > 0) {
				activated = true;
				pitch = 0;
				volume = 0.5f;
				GetComponent<AudioSource>().Play();
			}
		} else {
						
			if(pitch < 1) pitch += 10 * Time.deltaTime;
			else pitch = 1;
			// Pitch climbs 0→1 and volume 0.5→1, each in about 0.1 s, before the rampage cap
			// applies.
			float f = Mathf.Min(rampage, pitch);
			GetComponent<AudioSource>().pitch = f;
			
			if(volume < 1) volume += 5 * Time.deltaTime;
			else volume = 1;
			f = Mathf.Min(rampage, volume);
			GetComponent<AudioSource>().volume = f;
			
			if(f <= 0.1f) {
				GetComponent<AudioSource>().Stop();
				activated = false;
			} else if(firing == false && fading == false && f <= 0.75d) {
				fading = true;
				player.gameObject.GetComponent<AudioSource>().PlayOneShot(rampageStop);
			}
		}
	}
}
