/*
 * Runs lightning storms over the FogElement children by switching on random timers between a quiet
 * mode and a bright mode. Entering bright plays a random clip. While bright, a burst fires every
 * 0.05 to 0.25 s. Each burst picks about a quarter of the elements to flash or dim, and may move
 * an optional point light. In avoider mode the children are instead spread along z, and the planet
 * is never looked up.
 */
using UnityEngine;

public class FogLightning : MonoBehaviour 
{
	private float tick = 0f;
	private float flashTick = 0f;
	
	public bool allowLightning = false;
	public AudioClip[] sounds;
	
	private const int QUIET = 1;
	private const int BRIGHT = 2;
	
	private int mode = QUIET;
	
	private FogElement[] elements;
	private RandomSound sound;
	
	private Transform planet;
	
	private Light flasher;
	
	void Start() {		
		
		elements = GetComponentsInChildren<FogElement>();
		sound = GetComponent<RandomSound>();
		if( Phases.gameMode!=Phases.GAMEMODE_AVOIDER)
			planet = GameObject.Find("Planet").transform;
		else
		{
			float dist = 50f;
			// Children are placed at z 50, 55, 60 and so on, in child order.
			for(int i=0;i<transform.childCount; i++)
			{
				Vector3 pos = transform.GetChild(i).transform.position;
				pos.Set(pos.x, pos.y,dist);
				transform.GetChild(i).transform.position=pos;
				dist +=5f;
			}
		}
		
		// The light exists only when lightning is allowed and the ReduceDetail preference is 0.
		// Otherwise flasher stays null, and Update checks for that.
		if( allowLightning && PlayerPrefs.GetInt("ReduceDetail", 0) == 0) {
			GameObject lf = new GameObject();
			lf.name = "LightningFlasher";			
			lf.AddComponent<Light>();
			flasher = lf.GetComponent<Light>();
			flasher.enabled = false;
			flasher.transform.parent = null;
			flasher.range = 100f;
			flasher.intensity = 0f;
		}
	}
	
	void Update() {
		
		// Survival mode keeps running in every phase. Other modes run only during play.
		if(Phases.gameMode!=Phases.GAMEMODE_SURVIVAL && Phases.phase != Phases.PHASE_PLAY) return;
		
		if( tag != "effect") return;
 
		if( allowLightning && flasher != null) {
			// From the burst intensity of 8 at 30 per second, the light goes dark after about 0.27
			// s.
			flasher.intensity = Mathf.Max( 0f, flasher.intensity - 30f * Time.deltaTime);
			if( flasher.intensity == 0f) 
				flasher.enabled = false;
		}
		
		if( flashTick > 0f) {
			flashTick -= Time.smoothDeltaTime;
			if( flashTick <= 0f && mode == BRIGHT) {
				
				// One roll per burst, so every element picked in that burst does the same thing:
				// below 0.5 it flashes, otherwise it dims.
				float f = Random.value;
				for( int i = 0; i < elements.Length; i++) {
					if( Random.value <= 0.25f) {
						
						if( f < 0.5f) {
							elements[i].Flash();
					
							if( allowLightning && flasher != null) {							
								flasher.enabled = true;
								flasher.intensity = 8f;
								// The light is moved again for each flashed element, so the last
								// one picked sets its position.
								flasher.transform.localPosition = new Vector3( -35f+  70f * Random.value, -105f + 70f * Random.value, -35f + 70f * Random.value);
							}
						}
						else {
							elements[i].Dim();
						}
					}
				}
				
				flashTick = 0.05f + 0.20f * Random.value;
			}
		}
		
		tick -= Time.smoothDeltaTime;
		
		if( tick > 0f) return;
		
		switch( mode) {
			case QUIET:
				//make some lightning
				if(Phases.gameMode==Phases.GAMEMODE_AVOIDER ||  planet.position.y < -750f) {
					// Bright lasts 0.33 to 1 s. A flashTick of 0.1 schedules the first burst.
					tick = 0.33f + 0.67f * Random.value;
					mode = BRIGHT;
					flashTick = 0.1f;
					int index = Random.Range(0, sounds.Length);
                    GetComponent<AudioSource>().PlayOneShot(sounds[index]);
				}
				break;
				
			case BRIGHT:
				// Quiet lasts 5 to 15 s before lightning can start again.
				tick = 5f + 10f * Random.value;
				mode = QUIET;
				break;
		}
	}
}
