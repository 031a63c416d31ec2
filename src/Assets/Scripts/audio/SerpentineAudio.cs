/*
 * Drives the serpentine weapon loop: the object is removed unless serpentine is the saved
 * secondary, and the clip is chosen by the upgrade flag. While firing, pitch and volume rise 2 per
 * second to 0.6. Once 0.25 s has passed after firing ends, or outside play, both fall 1 per
 * second, and the sound stops when pitch reaches zero.
 */
using UnityEngine;

public class SerpentineAudio : MonoBehaviour {

	const float volumeCap = 0.6f;
	
	public AudioClip basicSound;
	public AudioClip upgradedSound;
	
	bool activated;
	bool fading;
	float pitch;
	float volume;
	float tick;
	
	Player player;
	
	void Start () {
		if(PlayerPrefs.GetString("current_secondary", "none") != "serpentine") {
			// Destroy only takes effect after this frame, so Update is disabled and Start returns
			// before player is looked up.
			Destroy(gameObject);
			enabled = false;
			return;
		}

		if(PlayerPrefs.GetInt("current_serpentine_upgrade", 0) == 1) {
			GetComponent<AudioSource>().clip = upgradedSound;
		} else {
			GetComponent<AudioSource>().clip = basicSound;
		}
		player = GameObject.Find("Player").GetComponent<Player>();

		activated = false;
		pitch = 0;
		volume = 0;
	}
	
	void Update () {
		bool firing = player.GetFiring();
		
		if(Phases.phase != Phases.PHASE_PLAY) {
			fading = true;
		} else if(firing == true) {
			activated = true;
			fading = false;
			tick = 0.25f;
		} else if(tick > 0) {
			tick -= Time.smoothDeltaTime;
		} else {
			fading = true;
		}

		// Values from the previous frame are applied before this frame's ramp step.
		GetComponent<AudioSource>().volume = volume;
		GetComponent<AudioSource>().pitch = pitch;
		
		if(fading == true) {
			pitch = Mathf.Max(0, pitch - Time.smoothDeltaTime * 1);
			volume = Mathf.Max(0, volume - Time.smoothDeltaTime * 1);
			if(pitch == 0) {
				fading = false;
				activated = false;
				GetComponent<AudioSource>().Stop();
			}
		} else if(activated == true) {
			pitch = Mathf.Min(volumeCap, pitch + Time.smoothDeltaTime * 2);
			volume = Mathf.Min(volumeCap, volume + Time.smoothDeltaTime * 2);
			if(GetComponent<AudioSource>().isPlaying == false) GetComponent<AudioSource>().Play();
		}
	}
}
