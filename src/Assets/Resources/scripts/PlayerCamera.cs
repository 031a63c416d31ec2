/*
 * Runs the in-level camera, HUD and level setup for one play scene, and exposes itself to other
 * scripts through the static Instance. Start reads PlayerPrefs to choose campaign, survival or
 * duel mode, finds the HUD and scene objects by name, and then builds the level. Campaign levels
 * come from the skyboxes, planets and levels XML resources; survival and duel pick a random skybox
 * that has no saucers attribute. Each frame, Update advances the Phases state machine through the
 * intro, play and ending phases, and refreshes meters, shield dits, alert text, spawning and
 * continue input. LateUpdate then places the camera for the current phase and turns the skybox
 * camera to match, using the skyboxForward/skyboxUp basis the level loader stored.
 */
using UnityEngine;
using System.IO;
using System.Xml;

public class PlayerCamera : MonoBehaviour
{
	
	/// <summary>
	/// Set by Awake, so the last PlayerCamera to wake is the one other scripts reach; OnValidate
	/// fills it only while it is still null.
	/// </summary>
	static PlayerCamera instance;
	/// <summary>
	/// Used by other scripts to reach the active camera; it reads null until an instance has woken
	/// or been validated.
	/// </summary>
	public static PlayerCamera Instance
	{
		get { return instance; }
	}

	// this isn't a cinematic cam, it's the default version; the cinematic camera need not move in an orchestrated manner with the leading player
	// also runs the HUD and animates most things in the scene
	
	public static float playStartTime;
	public static float shake;
	public static float maxShake;
	public static float shakeDamping = 6.0f;
	
	/// <summary>
	/// Used as the camera's height above the tracked point during play, and as the backward
	/// distance for the planet-level opening zoom.
	/// </summary>
	public float cameraElevation = 15.0f; // official elevation, regardless of intro or outro
	private float cameraElevationOffset;
	private float originalCamX = 90.0f;
	private float originalCamY;
	private float targetCamX = 67.0f;
	private float targetCamY = 45.0f;
	public float hudTilt;
	private bool hudReady;
	private GameObject shieldContainer;
	/// <summary>
	/// The shield gauge draws this value rather than the real HP, so changes are animated instead
	/// of jumping.
	/// </summary>
	private float displayedHP;
	/// <summary>
	/// Rate in HP per second at which displayedHP moves toward the real HP; a 10 HP hit drains on
	/// the gauge over 0.4 seconds.
	/// </summary>
	private float deltaDisplayedHP = 25.0f;
	/// <summary>
	/// Last whole number of tens of HP, compared with the current value to choose the shield
	/// refresh or shield lost sound. It starts at 0, so the first play frame with 10 or more HP
	/// plays the refresh sound.
	/// </summary>
	private int lastBestDit;

	// fonts, hud items, level configuration and other settings imported from the editor
	public Font countdownFont;
	public AudioClip shieldRefreshSound;
	public AudioClip shieldLostSound;
	public AudioClip heckaBombSound;
	public AudioClip enterLevelSound;
	public AudioClip homestretchAlarmSound;
	public AudioClip warpSound;
	public AudioClip grinderSound;

	public Transform tinyCashPickup;
	public Transform commonCashPickup;
	public Transform uncommonCashPickup;
	public Transform rareCashPickup;
	public Transform uncommonPickup;
	public Transform rarePickup;
	
	public GameObject fillerGidrahPrefab;
	public Transform planetoidPrefab;
	
	/// <summary>
	/// Main light intensities; LIGHT_NORMAL_INTENSITY is applied first and a sun colour may then
	/// replace it.
	/// </summary>
	public static readonly float LIGHT_NORMAL_INTENSITY = 1f;
	public static readonly float LIGHT_YELLOWSUN_INTENSITY = 1.5f;
	public static readonly float LIGHT_REDSUN_INTENSITY = 1.5f;
	public static readonly float LIGHT_BLUESUN_INTENSITY = 1.9f;
	public static readonly float LIGHT_WHITESUN_INTENSITY = 1.9f;
	
	/// <summary>
	/// The nine shield gauge segments Dit1..Dit9; each stands for 10 HP and is filled in by the
	/// PLAY branch of Update.
	/// </summary>
	GameObject[] dits = new GameObject[9];
	public Texture[] ditTexture;
	/// <summary>
	/// Full size of a segment; a partly filled segment keeps x and z and scales only y.
	/// </summary>
	Vector3 ditScale = new Vector3(0.07f,0.3f,0.2f);
	Vector3 ditPart = Vector3.zero;
	Vector3 ditPosition = Vector3.zero;
	GameObject hudNode;

	private bool leavingScene;
	private Player playerLogic;
	private Transform player;
	private Transform planet;
	private bool exploded;
	private bool gidrahsFled;
	private Gidrah warship;
	private int current_level;

	private GameObject counterMeter;
	private GameObject salvageMeter;
	private TextMesh salvageMeterText;
	private GameObject counterCaption;
	private TextMesh counterMeterText;
	private GameObject salvageCaption;
	private GameObject shieldsCaption;
	private GameObject hazeBright;
	private GameObject hazeDark;

	// waves and asteroid drops will not alert you
	private int waveCount;
	private float waveHide;
	
	/// <summary>
	/// Recomputed each Update as |planet.y| - 500; LoadLevel places the planet at -(distance+500),
	/// so this starts equal to the level's distance attribute. The end-of-level checks compare it
	/// with 150, 110 and 100.
	/// </summary>
	private float distanceToPlanet;
	/// <summary>
	/// The level's distance attribute, kept so saucer levels can show progress as a percentage.
	/// </summary>
	private float planetStartDistance;

	/// <summary>
	/// Constant unit vector along -z, handed out by GetAsteroidForce.
	/// </summary>
	Vector3 asteroidForce = Vector3.zero;

	// sometimes used instead of updating directly to avoid GC spam
	private Color col = new Color(0,0,0,0);
	private Vector2 vec2 = Vector2.zero;
	private Vector3 vec3 = Vector3.zero;
	private Vector3 vec4 = Vector3.zero;
	/// <summary>
	/// Looks straight down; it is the resting rotation of the overhead play camera.
	/// </summary>
	private Quaternion normalRotation = Quaternion.Euler(90,0,0);
	private Vector3 shakeOffset = Vector3.zero;

	// gauge graphics
	private GameObject smartCaption;
	private GameObject smart1;
	private GameObject smart2;
	private GameObject smart3;
	
	private GameObject alertHealth;
	/// <summary>
	/// Working vector for the alert health bar's scale; SetAlertHealth rewrites its x for each
	/// call.
	/// </summary>
	private Vector3 alertHealthBaseScale = new Vector3(5.2f,0.08f,1);
	private Renderer alertHealthRenderer;
	/// <summary>
	/// Salvage needed on a campaign asteroid level; it stays 0 unless that level's dropTarget
	/// attribute is set.
	/// </summary>
	private int salvageTarget;
	
	private Renderer screenShade;
	private GameObject mainLight;

	private GameObject topTint;
	private GameObject bottomTint;

	// used by the regular HUD pane
	private int salvageMeterValue = -1;
	private int counterMeterValue = -1;
	
	private GameObject continuePane;
	private GameObject scoresPane;
	private bool continuePaneOpen;
	
	private ParticleSystem dustField;
	private float blurbClear = 0.1f;
	
	// used by PHASE_END_EXPLODE and PHASE_END_DISTANCE to control the randomness of where the camera should go and other similar features
	private Transform explosionsNode;
	private AudioSource pcAudio;
	/// <summary>
	/// Random camera offset from the player for the bomb explosion shots, chosen once in Start and
	/// shared by the END_DISTANCE and END_EXPLODE phases.
	/// </summary>
	private Vector3 explosionCameraOffset;
	private float explodeBloomIntensity;
	private bool explosionTrackPlayer;
	private bool explosionRotates;
	private float explosionRotationSpeed;
	private float explosionWorldUpAngle;
	
	private Color hazeColor;
	private TextMesh alertText;
	/// <summary>
	/// Current alpha of the alert text, moved toward alertTarget by Update at one unit per second.
	/// </summary>
	private float alertState;
	private float alertTarget;
	
	private string levelIntro;
	
	private Transform wavesTransform;
	private Transform gidrahsTransform;
	private Transform asteroidsTransform;
	private GameObject reinforcerWave;
	/// <summary>
	/// Minimum number of counted enemies in the Gidrahs node before reinforcerWave is spawned; 0
	/// unless the level sets threshold.
	/// </summary>
	private int reinforcerThreshold;
	/// <summary>
	/// Countdown in seconds until the next reinforcement check.
	/// </summary>
	private float reinforcerTick = 1.0f;
	/// <summary>
	/// Countdown in seconds until the next planetoid spawn check on planet levels.
	/// </summary>
	private float planetoidTick = 1.0f;
	
	private GameObject skyboxCamera;
	/// <summary>
	/// Base orientation of the skybox camera. LateUpdate multiplies it by the main camera's
	/// rotation, so the sky turns with the view.
	/// </summary>
	private Vector3 skyboxForward;
	private Vector3 skyboxUp;
	/// <summary>
	/// Spacing timer and count for the home stretch alarm, which beeps at most three times, half a
	/// second apart.
	/// </summary>
	private float homestretchTick;
	private float homestretchBeepCount;
	
	private Color fogColor;
	private float fogIntensity;
	
	private MonoBehaviour shafts;
	private SunShafts sunShafts;
	/// <summary>
	/// From the OppositeLock preference; when set and the mouse is in use, the play camera leans
	/// toward the cursor instead of chasing the ship.
	/// </summary>
	private bool oppositeLock;
	private bool inertiaMode; // briefly incapacitates camera shifting when the player moves
	
	/// <summary>
	/// Seconds left before the grinder sound may play again; PlayGrinderSound sets it to 1 and
	/// Update counts it down to 0.
	/// </summary>
	float grinderTick;
	
	[HideInInspector]
	public bool staging;
	private float stagingLerp;
	private Vector3 stageV1 = Vector3.zero;
	private Vector3 stageV2 = Vector3.zero;
	private bool entered;
	/// <summary>
	/// Point on the ground plane that the play camera hovers above; the ending phases also start
	/// their moves from it.
	/// </summary>
	private Vector3 tracker = Vector3.zero;
	/// <summary>
	/// The value 9 marks "not yet snapped": on the first play frame the tracker jumps onto the
	/// player and this drops to 1, then falls by one per second to a floor of 0.05.
	/// </summary>
	private float trackerSnap = 9f;
	private float trackerEnd;
	/// <summary>
	/// Counts down in seconds, starting at 45. While it is positive, both drop methods force their
	/// roll to 100, which rules out the rare and uncommon refill pickups, so early drops are cash
	/// only. Each refill drop sets it to 60.
	/// </summary>
	private float generousPickupDelay = 45f;
	
	void Awake() {
		instance = this;
	}
	
	/// <summary>
	/// OnValidate also runs in the editor, so Instance is filled there without waiting for Awake.
	/// </summary>
	void OnValidate() {
		if (instance == null) {
			instance = this;
		}
	}
	
	// Use this for initialization
	void Start() {
		// The master volume preference is halved; the default 0.75 gives a listener volume of
		// 0.375.
		AudioListener.volume = 0.5f*PlayerPrefs.GetFloat("mastervolume",0.75f);
		pcAudio = gameObject.GetComponent<AudioSource>();
		explosionsNode = GameObject.Find("Explosions").transform;
		
		oppositeLock = PlayerPrefs.GetInt("OppositeLock",1) == 1;
		inertiaMode = PlayerPrefs.GetInt("InertiaMode",1) == 1;

		// Both fields point at the same SunShafts component: one to tune intensity and one to
		// toggle it. Shafts stay off until the bomb explosion or SetShafts.
		sunShafts = GetComponent("SunShafts") as SunShafts;
		shafts = (GetComponent("SunShafts") as MonoBehaviour);
		shafts.enabled = false;
		
		Cheevo.ClearAwards();
		
		// Every level opens with the zoom-in phase, given 5.0 as its duration argument; the static
		// exploded flag is reset because statics outlive scene loads.
		Phases.SetPhase(Phases.PHASE_START_ZOOM,5.0f);
		Phases.exploded = false;
		
		// Warns on a campaign level other than 1, outside hardcore, when the continue count is 0.
		if ((PlayerPrefs.GetString("game_mode","campaign") == "campaign") && (PlayerPrefs.GetInt("current_level",0) != 1) && (PlayerPrefs.GetInt("hardcore",0) == 0) && (PlayerPrefs.GetInt("continues",0) == 0)) {
			Notification.Notify("FINAL ATTEMPT","You have no\nmore continues");
		}
		
		// x is 3 to 6 units to a random side, y is 1 to 3.5 up and z is 5 to 10 forward, all in
		// the player's local axes.
		explosionCameraOffset = new Vector3(
			(3.0f+3.0f*Random.value)*(Random.value<0.5f?1f:-1f),
			(1.0f+(2.5f*Random.value)),
			(5.0f+(5.0f*Random.value))
		);

		// Peak sun shaft intensity for the explosion, between 4 and 12.
		explodeBloomIntensity = 4f + Random.value*8f;
		
		// 40% of runs aim the explosion shots at the player and 50% roll the camera. The roll
		// speed is up to 30 degrees per second when tracking the player, otherwise up to 15, with
		// a random sign.
		explosionTrackPlayer = (Random.value < 0.4f);
		explosionRotates = (Random.value < 0.5f);
		explosionRotationSpeed = Random.value *
			(explosionTrackPlayer?30f:15f) *
			(Random.value < 0.5f? 1f : -1f);
		
		// The loop runs j from 0 to 8. Each dit starts hidden and takes the texture for the
		// current armor level, so ditTexture needs an entry for every armor value the preference
		// can hold.
		for (int j = -1; ++j < 9;) {
			dits[j] = GameObject.Find("Dit"+(j+1));
			dits[j].GetComponent<Renderer>().enabled = false;
			dits[j].GetComponent<Renderer>().material.SetTexture("_MainTex",ditTexture[PlayerPrefs.GetInt("current_armor",0)]);
		}

		hudNode = GameObject.Find("HUD");
		counterMeter = GameObject.Find("CounterMeter");
		counterMeterText = counterMeter.GetComponent<TextMesh>();
		salvageMeter = GameObject.Find("CashMeter");
		salvageMeterText = salvageMeter.GetComponent<TextMesh>();
		counterCaption = GameObject.Find("CounterCaption");
		salvageCaption = GameObject.Find("CashCaption");
		shieldsCaption = GameObject.Find("ShieldsCaption");
		
		hazeBright = GameObject.Find("HazeBright");
		hazeDark = GameObject.Find("HazeDark");
		
		smartCaption = GameObject.Find("SmartCaption");
		smart1 = GameObject.Find("Smart1");
		smart2 = GameObject.Find("Smart2");
		smart3 = GameObject.Find("Smart3");
		
		alertText = GameObject.Find("AlertText").GetComponent<TextMesh>();
		alertHealth = GameObject.Find("AlertHealth");
		alertHealthRenderer = alertHealth.GetComponent<Renderer>();
		
		screenShade = GameObject.Find("Shade").GetComponent<Renderer>();

		topTint = GameObject.Find("HUD_TopTint");
		bottomTint = GameObject.Find("HUD_BottomTint");
		
		continuePane = GameObject.Find("Continue");
		// Found before being deactivated because GameObject.Find does not return inactive objects;
		// OfferContinue and the end phases reuse these stored references.
		continuePane.SetActive(false);
		
		scoresPane = GameObject.Find("FinalScores");
		scoresPane.SetActive(false);
		
		// Any mode string other than survival or duel falls back to campaign.
		string mode = PlayerPrefs.GetString("game_mode","campaign");
		if (mode == "survival") {
			Phases.gameMode = Phases.GAMEMODE_SURVIVAL;
			print("SURVIVAL");
		} else if (mode == "duel") {
			Phases.gameMode = Phases.GAMEMODE_DUEL;
			print("DUEL");
		} else {
			Phases.gameMode = Phases.GAMEMODE_CAMPAIGN;
			print("CAMPAIGN");
		}
		Debug.Log("GAME MODE: "+Phases.gameMode);
		
		// Survival and duel have no salvage or counter meters, and duel has no score either.
		// Update only touches the meters in campaign mode, so the destroyed objects are never read
		// again.
		if (Phases.gameMode == Phases.GAMEMODE_SURVIVAL) {
			Destroy(counterMeter);
			Destroy(counterCaption);
			Destroy(salvageMeter);
			Destroy(salvageCaption);
		} else if (Phases.gameMode == Phases.GAMEMODE_DUEL) {
			Destroy(counterMeter);
			Destroy(counterCaption);
			Destroy(salvageMeter);
			Destroy(salvageCaption);
			Destroy(GameObject.Find("ScoreCaption"));
			Destroy(GameObject.Find("ScoreMeter"));
		}
		
		asteroidForce = new Vector3(0,0,-1);
		asteroidForce.Normalize(); // may not be necessary, but we want a constant force
		
		gidrahsTransform = GameObject.Find("Gidrahs").transform;
		wavesTransform = GameObject.Find("Waves").transform;
		skyboxCamera = GameObject.Find("Skybox Camera");
		
		player = GameObject.Find("Player").transform;
		playerLogic = player.gameObject.GetComponent<Player>();
		planet = GameObject.Find("Planet").transform; // the real planet, not the halo
		
		shieldContainer = hudNode.transform.Find("ShieldContainer").gameObject;
		
		dustField = GameObject.Find("Dustfield").GetComponent<ParticleSystem>();
		
		// Level building comes after every lookup above because the loaders use alertText,
		// alertHealthRenderer, hazeBright, skyboxCamera and playerLogic.
		if (Phases.gameMode == Phases.GAMEMODE_CAMPAIGN) {
			LoadLevel();
		} else if (Phases.gameMode == Phases.GAMEMODE_SURVIVAL) {
			SurvivalLevel();
		} else if (Phases.gameMode == Phases.GAMEMODE_DUEL) {
			DuelLevel();
		}
		// BlastLight is kept only on campaign asteroid levels other than 1. Warp is kept on all
		// campaign asteroid levels, because the HUD fade-in phase plays its particle systems.
		if (!((Phases.levelType == Phases.LEVEL_TYPE_ASTEROIDS) && (Phases.gameMode == Phases.GAMEMODE_CAMPAIGN) && (current_level != 1))) {
			Destroy(GameObject.Find("BlastLight"));
		}
		if (!((Phases.levelType == Phases.LEVEL_TYPE_ASTEROIDS) && (Phases.gameMode == Phases.GAMEMODE_CAMPAIGN))) {
			Destroy(GameObject.Find("Warp"));
		}
		
		Shader.WarmupAllShaders();
	}

	// Update is called once per frame
	void Update() {
		// Plays the entry sound once, on the first frame rather than in Start.
		if (!entered) {
			entered = true;
			pcAudio.PlayOneShot(enterLevelSound);
		}
		
		// While the continue pane is open, Action1 retries and Action2 ends the game. leavingScene
		// latches after the first choice, so holding a button cannot start both.
		if (continuePaneOpen) {
			InControl.InputDevice device = InControl.InputManager.ActiveDevice;
			if (!leavingScene) {
				if (device.Action1) {
					leavingScene = true;
					RetryLevel();
				} else if (device.Action2) {
					leavingScene = true;
					playerLogic.GameOver();
				}
			}
		}
		
		// Runs for any phase whose value lies strictly between PHASE_DEAD and PHASE_SHOP;
		// GidrahsFlee acts only on its first call.
		if ((Phases.phase > Phases.PHASE_DEAD) && (Phases.phase < Phases.PHASE_SHOP)) {
			GidrahsFlee();
		}
		
		grinderTick = Mathf.Max(0,grinderTick-Time.deltaTime);
		
		// Fades the alert text toward alertTarget at one alpha unit per second. The renderer is
		// switched off only once a fade-out reaches exactly 0.
		if (alertState < alertTarget) {
			alertState = Mathf.Min(alertTarget,alertState+Time.smoothDeltaTime);
			col = alertText.color;
			col.a = alertState;
			alertText.color = col;
			alertText.GetComponent<Renderer>().enabled = true;
		} else if (alertState > alertTarget) {
			alertState = Mathf.Max(alertTarget,alertState-Time.smoothDeltaTime);
			col = alertText.color;
			col.a = alertState;
			alertText.color = col;
			if (alertState == 0) {
				alertText.GetComponent<Renderer>().enabled = false;
			}
		}
		
		// compute various important distances that need to be checked during phase transitions
		distanceToPlanet = Mathf.Abs(planet.position.y) - 500;
		
		// Home stretch alarm: homestretchTick starts at 0, so the first beep sounds on the next
		// play frame and two more follow at 0.5 second spacing.
		if (Phases.homeStretch && (Phases.phase == Phases.PHASE_PLAY)) {
			homestretchTick -= Time.deltaTime;
			if ((homestretchBeepCount < 3) && (homestretchTick < 0)) {
				homestretchTick = 0.5f;
				pcAudio.PlayOneShot(homestretchAlarmSound,0.5f);
				homestretchBeepCount++;
			}
		}
		
		generousPickupDelay = Mathf.Max(0,generousPickupDelay - Time.smoothDeltaTime);
		
		// On death the HUD fades out as the phase progresses.
		if (Phases.phase == Phases.PHASE_DEAD) {
			fadeHUD(1-Phases.phaseStep);
		} else if (Phases.phase == Phases.PHASE_START_ZOOM) {
			// SmoothStep applied twice gives a stronger ease in and out than once; the black
			// screen shade fades from alpha 0.5 to 0 over the zoom.
			float ice = Mathf.SmoothStep(
				0.0f,1.0f,Mathf.SmoothStep(0.0f,1.0f,Phases.phaseStep)
			);
			col.r = 0; col.g = 0; col.b = 0;
			col.a = 0.5f * (1-ice);
			screenShade.enabled = true;
			screenShade.material.SetColor("_TintColor",col);
			hideHUD(); // just to be safe
			if (Phases.phaseOver) {
				screenShade.enabled = false;
				Phases.SetPhase(Phases.PHASE_START_HUDUP);
			}
		} else if (Phases.phase == Phases.PHASE_START_HUDUP) {
			fadeHUD(Phases.phaseStep);
			if (Phases.phaseOver) {
				playStartTime = Time.realtimeSinceStartup;
				if (Phases.gameMode == Phases.GAMEMODE_CAMPAIGN) {
					string lp = "LEVEL "+current_level;
					if (Phases.levelType == Phases.LEVEL_TYPE_ASTEROIDS) {
						pcAudio.PlayOneShot(warpSound);
						GameObject.Find("Warp").GetComponent<ParticleSystem>().Play();
						GameObject.Find("WarpFizz").GetComponent<ParticleSystem>().Play();
						GameObject.Find("WarpPulse").GetComponent<ParticleSystem>().Play();
						if (Phases.current_level == 1) {
							Flyer.DoFlyer(lp,"COLLECT "+salvageTarget+" SALVAGE","SALVAGE BUYS UPGRADES IN THE SHOP");
						} else {
							// The ETA is (distanceToPlanet - 100) / 11, floored; a distance of
							// 1200 reads 100 seconds. The same formula feeds the asteroid-level
							// counter meter.
							Flyer.DoFlyer(lp,"COLLECT "+salvageTarget+" SALVAGE","PLANETARY DEBRIS IN "+Mathf.FloorToInt((distanceToPlanet-100)/11)+" SECONDS");
						}
					} else if (Phases.levelType == Phases.LEVEL_TYPE_PLANET) {
						Flyer.DoFlyer(lp,"REACH HECKABOMB RANGE","ETA "+Mathf.FloorToInt((distanceToPlanet-100)/11)+" SECONDS");
					} else if (Phases.levelType == Phases.LEVEL_TYPE_SAUCER) {
						Flyer.DoFlyer(lp,"SURVIVE ALIEN AMBUSH","JUMP DRIVE REACTIVATION IN "+Mathf.FloorToInt((distanceToPlanet-100)/11)+" SECONDS");
					}
				}
				Phases.SetPhase(Phases.PHASE_PLAY);
				// Checkpoint notices for levels 11, 21 and 31. Level 10 notifies the survival
				// unlock only when Cheevo.Progress returns true for it.
				if (PlayerPrefs.GetString("game_mode","campaign") == "campaign") {
					if (current_level == 11) {
						Cheevo.Notify(Cheevo.CHECKPOINT1);
					} else if (current_level == 21) {
						Cheevo.Notify(Cheevo.CHECKPOINT2);
					} else if (current_level == 31) {
						Cheevo.Notify(Cheevo.CHECKPOINT3);
					} else if ((current_level == 10) && Cheevo.Progress(Cheevo.UNLOCKSURVIVAL)) {
						Cheevo.Notify(Cheevo.UNLOCKSURVIVAL);
					}
				}
				ClearAlertText();
				hudReady = true;
			}
		} else if (Phases.phase == Phases.PHASE_END_PREP) {
			
			// clear away hazes from view, clear away medals, and let the ship get ready for jump through position
			col.r = 0.5f; col.g = 0.5f; col.b = 0.5f;
			col.a = Mathf.Lerp(0.5f, 0, Phases.phaseStep);
			hazeDark.GetComponent<Renderer>().material.SetColor("_TintColor",col);
			col.r = hazeColor.r; col.g = hazeColor.g; col.b = hazeColor.b;
			col.a = Mathf.Lerp(0.25f, 0, Phases.phaseStep);
			hazeBright.GetComponent<Renderer>().material.SetColor("_TintColor",col);
			fadeHUD(1-10*Phases.phaseStep);
			// When the prep ends, the pan begins and a bomb is spawned one unit below the player.
			if (Phases.phaseOver) {
				if (Cheevo.Progress(Cheevo.PLANETLEVEL)) {
					Cheevo.Notify(Cheevo.PLANETLEVEL);
				}
				Phases.SetPhase(Phases.PHASE_END_PAN,3);
				GameObject newBomb = Instantiate(playerLogic.bombPrefab);
				newBomb.transform.position = GameObject.Find("Player").transform.position + Vector3.down;
			}
		} else if (Phases.phase == Phases.PHASE_END_SWEEP) { // special sweep for asteroid & saucer levels only
			
			fadeHUD(1-Phases.phaseStep);
			if (Phases.phaseOver) {
				if (Phases.levelType == Phases.LEVEL_TYPE_ASTEROIDS) {
					if (Cheevo.Progress(Cheevo.ASTEROIDLEVEL)) {
						Cheevo.Notify(Cheevo.ASTEROIDLEVEL);
					}
				} else {
					if (Cheevo.Progress(Cheevo.SAUCERLEVEL)) {
						Cheevo.Notify(Cheevo.SAUCERLEVEL);
					}
				}
				Phases.SetPhase(Phases.PHASE_END_ORIENT,2);
				GameObject hspace = GameObject.Find("Hyperspace");
				if (PlayerPrefs.GetInt("ReduceDetail",0) == 1) {
					hspace.GetComponent<ParticleSystem>().emissionRate = 100;
				}
				hspace.GetComponent<AudioSource>().Play();
				
				GameObject[] ga;
				ga = GameObject.FindGameObjectsWithTag("gidrah");
				int k = ga.Length;
				while (--k >= 0) {
					Destroy(ga[k]);
				}
				ga = GameObject.FindGameObjectsWithTag("asteroid");
				k = ga.Length;
				while (--k >= 0) {
					Destroy(ga[k]);
				}
			}
		} else if (Phases.phase == Phases.PHASE_END_ORIENT) {
			
			col.r = hazeColor.r; col.g = hazeColor.g; col.b = hazeColor.b;
			col.a = Mathf.Lerp(0.25f, 0, Phases.phaseStep);
			hazeBright.GetComponent<Renderer>().material.SetColor("_TintColor",col);
			col.r = 0.5f; col.g = 0.5f; col.b = 0.5f;
			col.a = Mathf.Lerp(0.5f, 0, Phases.phaseStep);
			hazeDark.GetComponent<Renderer>().material.SetColor("_TintColor",col);
			if (Phases.phaseOver) {
				GameObject hspace = GameObject.Find("Hyperspace");
				hspace.GetComponent<ParticleSystem>().Play();
				Phases.SetPhase(Phases.PHASE_END_JUMP,3);
			}
		} else if (Phases.phase == Phases.PHASE_END_JUMP) {
			
			if (Phases.phaseOver) {
				Phases.SetPhase(Phases.PHASE_END_SCORE_SPACE);
				scoresPane.SetActive(true);
				scoresPane.GetComponent<FinalScores>().Run();
			}
		} else if (Phases.phase == Phases.PHASE_END_PAN) {
			if (Phases.phaseOver) {
				hideHUD();
				GameObject.Find("Directional light").transform.LookAt(Vector3.back);
				Phases.SetPhase(Phases.PHASE_END_DISTANCE,2);
				hideHUD();
			}
		} else if (Phases.phase == Phases.PHASE_END_DISTANCE) {
			// intense flushing in the center
			if (Phases.phaseStep > 0.37f && !exploded) {
				exploded = true;
				pcAudio.PlayOneShot(heckaBombSound);
			} else if (Phases.phaseOver) {
				// Sun shafts are switched on for the explosion only when the bloom option is on.
				if (PlayerPrefs.GetInt("option_bloom",1) == 1) {
					shafts.enabled = true;
				}
				Phases.SetPhase(Phases.PHASE_END_EXPLODE,10);
			}
		} else if (Phases.phase == Phases.PHASE_END_EXPLODE) {
			// shockwave
			if (PlayerPrefs.GetInt("option_bloom",1) == 1) {
				sunShafts.sunShaftIntensity = explodeBloomIntensity*(1f-Phases.phaseStep);
			}
			col.r = col.g = col.b = 1;
			col.a = 0.25f*((1.0f-Phases.phaseStep)*(1.0f-Phases.phaseStep));
			screenShade.enabled = true;
			screenShade.material.SetColor("_TintColor",col);
			if (Phases.phaseOver) {
				shafts.enabled = false;
				Phases.SetPhase(Phases.PHASE_END_SCORE_PLANET,5);
				scoresPane.SetActive(true);
				scoresPane.GetComponent<FinalScores>().Run();
			}
		} else if (Phases.phase == Phases.PHASE_END_SCORE_PLANET | Phases.phase == Phases.PHASE_END_SCORE_SPACE) {
			
			col.r = 0; col.g = 0; col.b = 0;
			col.a = Mathf.Min(0.2f,Phases.phaseStep);
			screenShade.enabled = true;
			screenShade.material.SetColor("_TintColor",col);
			
		} else if (Phases.phase == Phases.PHASE_END_DUELVICTORY) {
			fadeHUD(1-Phases.phaseStep);
			if (PlayerPrefs.GetInt("option_bloom",1) == 1) {
				sunShafts.sunShaftIntensity = Mathf.Max(0f,sunShafts.sunShaftIntensity - 5f*Time.deltaTime);
				shafts.enabled = sunShafts.sunShaftIntensity > 0f;
			}
		} else if (Phases.phase == Phases.PHASE_PLAY) {

			// The health bar's green and blue drain by 10 per second toward pure red.
			// SetAlertHealth sets them to white, so each call shows a white flash that lasts about
			// 0.1 seconds.
			col = alertHealthRenderer.material.GetColor("_TintColor");
			col.r = 1.0f; col.g = Mathf.Max(0,col.g - 10.0f*Time.smoothDeltaTime); col.b = Mathf.Max(0,col.b - 10.0f*Time.smoothDeltaTime);
			alertHealthRenderer.material.SetColor("_TintColor",col);
			
			// Reinforcement check. Counted enemies are the Gidrahs node's children minus every
			// object tagged smartmine or orbitpattern. Below the threshold a reinforcement wave
			// spawns at the player and the next check is in 2 seconds. Otherwise a planet level
			// with no meleepattern object gets a filler enemy at (-60,0,0) and a 1 second wait;
			// any other case rechecks in 0.5 seconds.
			reinforcerTick -= Time.smoothDeltaTime;
			if (reinforcerTick <= 0) {
				int smartmines = GameObject.FindGameObjectsWithTag("smartmine").Length;
				int orbitpatterns = GameObject.FindGameObjectsWithTag("orbitpattern").Length;
				
				if (gidrahsTransform.childCount - smartmines - orbitpatterns < reinforcerThreshold) {
					GameObject newWave = Instantiate(reinforcerWave);
					newWave.transform.position = player.transform.position;
					newWave.transform.parent = wavesTransform;
					reinforcerTick = 2;
				} else if ((Phases.levelType == Phases.LEVEL_TYPE_PLANET) && GameObject.FindGameObjectsWithTag("meleepattern").Length == 0) {
					GameObject newFiller = Instantiate(fillerGidrahPrefab);
					newFiller.transform.position = new Vector3(-60f,0f,0f);
					reinforcerTick = 1;
				} else {
					reinforcerTick = 0.5f;
				}
			}
			
			waveHide = Mathf.Max(0,waveHide-Time.deltaTime);
			
			if (Phases.gameMode == Phases.GAMEMODE_CAMPAIGN) {
				// Meter text is rebuilt only when the value changes, to avoid allocating a string
				// every frame.
				int salvageValue = playerLogic.GetSalvage();
				if (salvageMeterValue != salvageValue) {
					salvageMeterValue = salvageValue;
					salvageMeterText.text = salvageValue.ToString();
				}
				
				if (Phases.levelType == Phases.LEVEL_TYPE_PLANET) {
					// The planet counter shows the distance left above 100, floored and never
					// below 0.
					int mt = Mathf.FloorToInt(Mathf.Max(0,distanceToPlanet-100));
					if (mt != counterMeterValue) {
						counterMeterValue = mt;
						counterMeterText.text = mt.ToString();
					}
					
					// The Asteroids node is looked up lazily on the first planet-level play frame.
					if (asteroidsTransform == null) {
						asteroidsTransform = GameObject.Find("Asteroids").transform;
					}
					planetoidTick -= Time.deltaTime;
					// Every 0.25 seconds a planetoid is spawned if the Asteroids node has fewer
					// children than Planetoid.planetoidCount, outside the home stretch, and while
					// no warship is registered.
					if (planetoidTick <= 0) {
						planetoidTick = 0.25f;
						if ((asteroidsTransform.childCount < Planetoid.planetoidCount) && (!Phases.homeStretch) && (warship == null)) {
							Instantiate(planetoidPrefab);
						}
					}
				} else if (Phases.levelType == Phases.LEVEL_TYPE_ASTEROIDS) {
					if (Phases.current_level != 1) {
						float nf = Mathf.Max(0,distanceToPlanet-100)/11;
						int mt = Mathf.FloorToInt(nf);
						if (mt != counterMeterValue) {
							counterMeterValue = mt;
							counterMeterText.text = mt.ToString();
						}
					}
				} else if (Phases.levelType == Phases.LEVEL_TYPE_SAUCER) {
					// Saucer progress percentage: 100 / (start - 100) * (start - current). With a
					// start of 1100 and a current distance of 600, that is 0.1 * 500 = 50%; it
					// reaches 100% at distance 100, where the level ends.
					float nf = ((100f / (planetStartDistance-100f)) * (planetStartDistance - distanceToPlanet));
					int mt = Mathf.FloorToInt(nf);
					if (mt != counterMeterValue) {
						counterMeterValue = mt;
						counterMeterText.text = mt.ToString()+"%";
					}
				}
			}
			
			int hp = playerLogic.GetHP();
			// hp is an int, so hp/10 is already whole; the sound plays each time HP crosses a
			// multiple of 10 in either direction.
			int newBestDit = Mathf.FloorToInt(hp/10);
			if (newBestDit > lastBestDit) {
				pcAudio.PlayOneShot(shieldRefreshSound);
				lastBestDit = newBestDit;
			} else if (newBestDit < lastBestDit) {
				pcAudio.PlayOneShot(shieldLostSound);
				lastBestDit = newBestDit;
			}
			
			if (displayedHP > hp) {
				displayedHP = Mathf.Max(hp,displayedHP - deltaDisplayedHP*Time.deltaTime);
			} else if (displayedHP < hp) {
				displayedHP = Mathf.Min(hp,displayedHP + deltaDisplayedHP*Time.deltaTime);
			}
			
			// Example: a displayedHP of 47.5 gives four full white dits and a fifth at 0.75
			// height, tinted yellow. That dit moves down by (0.3 - 0.225) * 0.5, so its bottom
			// stays level with the full ones, and its texture is cropped to 0.75 rather than
			// squashed. From 90 up all nine dits are full.
			int dispDits = displayedHP >= 90? 9 : Mathf.FloorToInt(displayedHP / 10.0f);
			float partialDit = (displayedHP-(dispDits*10))/10f;
			
			for (int j = -1; ++j < 9;) {
				GameObject dit = dits[j];
				int un = j+1;
				if (un <= dispDits) {
					dit.transform.localScale = ditScale;
					ditPosition = dit.transform.localPosition;
					ditPosition.Set(ditPosition.x,0f,0f);
					dit.transform.localPosition = ditPosition;
					dit.GetComponent<Renderer>().enabled = true;
					dit.GetComponent<Renderer>().material.SetColor("_TintColor",Color.white);
				} else if (un == dispDits+1) {
					// show fraction
					ditPart.Set(ditScale.x,partialDit * ditScale.y,ditScale.z);
					dit.transform.localScale = ditPart;
					ditPosition = dit.transform.localPosition;
					ditPosition.Set(ditPosition.x,(ditScale.y-ditPart.y)*-0.5f,0f);
					dit.transform.localPosition = ditPosition;
					vec2.Set(1,partialDit); dit.GetComponent<Renderer>().material.mainTextureScale = vec2;
					dit.GetComponent<Renderer>().enabled = true;
					dit.GetComponent<Renderer>().material.SetColor("_TintColor",Color.yellow);
				} else {
					dit.GetComponent<Renderer>().enabled = false;
				}
			}
			
			if (Phases.gameMode == Phases.GAMEMODE_CAMPAIGN) {
				
				if (Phases.levelType == Phases.LEVEL_TYPE_PLANET) {
					
					// Planet level: below 100 the play record is closed, the ending prep starts
					// and the ship's pitch and roll are cleared so the follow shots use a level
					// forward. Below 150 the home stretch begins and the dust stops.
					if ((distanceToPlanet < 100) && (Phases.phase == Phases.PHASE_PLAY)) {
						playerLogic.RecordEndOfPlay();
						Phases.SetPhase(Phases.PHASE_END_PREP,5);
						player.transform.localRotation = Quaternion.Euler(0,player.transform.localRotation.eulerAngles.y,0);
						blurbClear = Mathf.Min(1,blurbClear);
						
					} else if ((distanceToPlanet < 150) && (Phases.phase == Phases.PHASE_PLAY)) {
						Phases.homeStretch = true;
						dustField.Stop();
					}
				} else if (Phases.levelType == Phases.LEVEL_TYPE_SAUCER) {
					// Saucer level: the same distance thresholds, but the ending goes through the
					// sweep instead of the bomb sequence.
					if ((distanceToPlanet < 100) && (Phases.phase == Phases.PHASE_PLAY)) {
						playerLogic.RecordEndOfPlay();
						Phases.SetPhase(Phases.PHASE_END_SWEEP,2);
						player.transform.localRotation = Quaternion.Euler(0,player.transform.localRotation.eulerAngles.y,0);
						blurbClear = Mathf.Min(1,blurbClear);
					} else if ((distanceToPlanet < 150) && (Phases.phase == Phases.PHASE_PLAY)) {
						Phases.homeStretch = true;
						dustField.Stop();
					}
				} else if (distanceToPlanet < 110) {
					ClearAlertText();
				} else if (!Phases.homeStretch && (distanceToPlanet < 150)) {
					// home stretch alert
					if (current_level > 1) {
						SetAlertText("PLANETARY DEBRIS");
						dustField.Stop();
					}
					Phases.homeStretch = true;
					
					GameObject.Find("Warp").GetComponent<ParticleSystem>().Stop();
					GameObject.Find("WarpFizz").GetComponent<ParticleSystem>().Stop();
				}
			}
		}
		
	}
	
	/// <summary>
	/// LateUpdate runs after every Update, so the camera is placed from the player's final position
	/// for the frame.
	/// </summary>
	void LateUpdate() {
		// Free camera: the HUD is hidden, the cursor keys move the camera at 10 units per second
		// of PauseMode time, and the view stays on the player.
		if (Phases.staging) {
			
			// debug freecam
			fadeHUD(0f);
			
			vec3.Set(0,0,0);
			if (Controls.IsCursorLeftPressed()) {
				vec3.Set(-1,vec3.y,vec3.z);
			} else if (Controls.IsCursorRightPressed()) {
				vec3.Set(1,vec3.y,vec3.z);
			}
			if (Controls.IsCursorDownPressed()) {
				vec3.Set(vec3.x,vec3.y,-1);
			} else if (Controls.IsCursorUpPressed()) {
				vec3.Set(vec3.x,vec3.y,1);
			}
			transform.position += vec3 * 10 * PauseMode.deltaTime;
			
			transform.LookAt(player.transform.position);
			
			// If no skybox basis was stored yet, the main camera's current axes are captured;
			// otherwise the skybox camera takes the stored basis times the main camera's rotation.
			if (skyboxForward.magnitude == 0) {
				skyboxForward = Camera.main.transform.forward;
				skyboxUp = Camera.main.transform.up;
			} else {
				skyboxCamera.transform.localRotation = Quaternion.LookRotation(skyboxForward,skyboxUp) * transform.localRotation;
			}
			
			return;
		} else if (staging) {
			// At time scale 0.25, stagingLerp grows by deltaTime*0.25, so the slide takes 4
			// seconds of game time, which is 16 seconds of real time, before normal play resumes
			// overhead.
			Time.timeScale = 0.25f;
			transform.position = Vector3.Lerp(stageV2,stageV1,stagingLerp);
			stagingLerp += Time.deltaTime*0.25f;
			if (stagingLerp >= 1) {
				staging = false;
				transform.rotation = normalRotation;
				transform.position = player.transform.position + (Vector3.up*cameraElevation);
				Time.timeScale = 1;
			}
			tracker = Vector3.Lerp(tracker,player.transform.position,5*Time.deltaTime);
			transform.LookAt(tracker + player.transform.forward*5);
			
			if (skyboxForward.magnitude == 0) {
				skyboxForward = Camera.main.transform.forward;
				skyboxUp = Camera.main.transform.up;
			} else {
				skyboxCamera.transform.localRotation = Quaternion.LookRotation(skyboxForward,skyboxUp) * transform.localRotation;
			}
			
			return;
		}
		
		if (Phases.phase == Phases.PHASE_START_ZOOM) {
			float ice = Mathf.SmoothStep(
				0.0f,1.0f,Mathf.SmoothStep(0.0f,1.0f,Phases.phaseStep)
			);
			// The zoom starts low behind the player. On planet levels it is cameraElevation back,
			// 1 unit up and 5 units to the right, or to the left on levels divisible by 4. It ends
			// cameraElevation above the player, turning from the ship's forward view to straight
			// down.
			if (Phases.levelType == Phases.LEVEL_TYPE_PLANET) {
				vec3 = (player.position + player.up - cameraElevation*player.forward + player.right*(current_level%4==0? -1f : 1f)*5f);
			} else {
				vec3 = (player.position + Vector3.down + Vector3.forward);
			}
			
			vec4 = (player.position + Vector3.up * cameraElevation);
			transform.position = Vector3.Lerp(vec3,vec4,ice);
			
			transform.rotation = Quaternion.Lerp(Quaternion.LookRotation(player.forward),normalRotation,ice);
		} else if (Phases.phase == Phases.PHASE_PLAY) {
			// Mouse lean: a cursor at the top-right viewport corner gives vec3 = (-0.5, 0, -0.5),
			// so the tracker sits 10 units toward +x and +z of the player; a centred cursor puts
			// it on the player.
			if (Crosshair.usingMouse && oppositeLock) {
				vec3.Set(1f-Crosshair.mouseViewportPoint.x-0.5f,0,1f-Crosshair.mouseViewportPoint.y-0.5f);
				tracker = player.position - 20f*vec3;
			} else {
				vec3.Set(transform.position.x,0,transform.position.z);
				if (trackerSnap == 9) {
					trackerSnap = 1;
					tracker = player.position; tracker.Set(tracker.x,0,tracker.z);
				} else {
					trackerSnap = Mathf.Max(0.05f,trackerSnap - Time.deltaTime);
					trackerEnd = trackerSnap;
				}
				// Follow speed is the squared horizontal gap between camera and player, times
				// trackerSnap, times deltaTime. A far camera catches up fast, and Vector3.Lerp
				// clamps any factor above 1 to a full snap.
				vec3 -= player.position;
				tracker = Vector3.Lerp(tracker,player.position,(vec3.sqrMagnitude)*trackerSnap*Time.deltaTime);
			}
			transform.position = tracker + Vector3.up*cameraElevation;
		} else if (Phases.phase == Phases.PHASE_END_PREP) {
			float ice = Mathf.SmoothStep(
				0.0f,1.0f,Mathf.SmoothStep(0.0f,1.0f,Phases.phaseStep)
			);
			// The camera slerps from overhead to 15 units behind and 2 below the ship, while the
			// field of view narrows from 60 to 30.
			vec3 = tracker + player.transform.up*cameraElevation;
			vec4 = (player.position - player.transform.forward*(15) - player.transform.up*2);
			transform.position = Vector3.Slerp(vec3,vec4,ice);
			transform.rotation = Quaternion.Lerp(normalRotation,Quaternion.LookRotation(player.transform.forward),ice);
			
			Camera.main.fieldOfView = Mathf.SmoothStep(60f,30f,Phases.phaseStep);
		} else if (Phases.phase == Phases.PHASE_END_PAN) {
			
			// Blends eased and linear progress, weighted by progress itself. The camera keeps
			// pulling back up to 10 more units, 4 up and 5 to the left, always facing the ship's
			// forward.
			float ssts = Mathf.Lerp(
				Mathf.SmoothStep(0.0f,1.0f,Mathf.SmoothStep(0.0f,1.0f,Phases.phaseStep)),
				Mathf.Lerp(0.0f,1.0f,Phases.phaseStep),
				Phases.phaseStep
			);
			transform.position = (player.position - player.transform.forward*(15f) - player.transform.up*2) +
				player.transform.up*(4f*(ssts)) -
				player.transform.right*(5f*(ssts)) -
				player.transform.forward*(10f*(ssts));
			transform.rotation = Quaternion.LookRotation(
				player.transform.forward
			);
		} else if (Phases.phase == Phases.PHASE_END_DISTANCE) {
			
			// Points the main light toward far +z during the distance shot.
			mainLight.transform.LookAt(Vector3.forward*10000);
			
			vec3 = player.position + ( player.forward*(explosionCameraOffset.z) + player.up*(explosionCameraOffset.y) + player.right*(explosionCameraOffset.x) );
			
			// Moves from the position Phases recorded for this phase to the random explosion
			// offset, eased, while the field of view widens back from 30 to 60.
			transform.position = Vector3.Lerp(
				Phases.PHASE_END_DISTANCE_Camera_startPosition,
				vec3,
				Mathf.SmoothStep(0,1,Phases.phaseStep)
			);
			
			// Rolling shots accumulate an angle about world z and use it as the LookAt up vector.
			// Tracking shots move their aim from the planet to the player over the phase.
			if (explosionRotates) {
				if (explosionTrackPlayer) {
					explosionWorldUpAngle += explosionRotationSpeed*Time.deltaTime;
					Vector3 vup = Quaternion.Euler(0,0,explosionWorldUpAngle) * Vector3.up;
					transform.LookAt(Vector3.Lerp(planet.position,player.position,Mathf.SmoothStep(0,1,Phases.phaseStep)),vup);
				} else {
					explosionWorldUpAngle += explosionRotationSpeed*Time.deltaTime;
					Vector3 vup = Quaternion.Euler(0,0,explosionWorldUpAngle) * Vector3.up;
					transform.LookAt(planet.position,vup);
				}
			} else {
				transform.rotation = Phases.PHASE_END_DISTANCE_Camera_rotation;
				if (explosionTrackPlayer) {
					transform.LookAt(Vector3.Lerp(planet.position,player.position,Mathf.SmoothStep(0,1,Phases.phaseStep)));
				} else {
					transform.LookAt(planet.position);
				}
			}
			
			Camera.main.fieldOfView = Mathf.Lerp(30,60,Phases.phaseStep);
		} else if (Phases.phase == Phases.PHASE_END_EXPLODE) {
			
			// Goes from the explosion offset to the recorded end position, the reverse of the
			// distance move. Any roll slows as its speed decays toward 0.
			vec3 = player.position + ( player.forward*(explosionCameraOffset.z) + player.up*(explosionCameraOffset.y) + player.right*(explosionCameraOffset.x) );
			transform.position = Vector3.Lerp(
				vec3,
				Phases.PHASE_END_DISTANCE_Camera_endPosition,
				Mathf.SmoothStep(0,1,Phases.phaseStep)
			);
			
			if (explosionRotates) {
				if (explosionTrackPlayer) {
					explosionWorldUpAngle += explosionRotationSpeed*Time.deltaTime;
					Vector3 vup = Quaternion.Euler(0,0,explosionWorldUpAngle) * Vector3.up;
					transform.LookAt(player.position,vup);
				} else {
					explosionWorldUpAngle += explosionRotationSpeed*Time.deltaTime;
					Vector3 vup = Quaternion.Euler(0,0,explosionWorldUpAngle) * Vector3.up;
					transform.LookAt(planet.position,vup);
				}
				explosionRotationSpeed = Mathf.Lerp(explosionRotationSpeed,0,Time.deltaTime);
			} else {
				transform.rotation = Phases.PHASE_END_DISTANCE_Camera_rotation;
				if (explosionTrackPlayer) {
					transform.LookAt(player.position);
				} else {
					transform.LookAt(planet.position);
				}
			}
			
		} else if (Phases.phase == Phases.PHASE_END_SWEEP) { // saucer or asteroid
			
			// The tracker drifts onto the player while the camera drops from cameraElevation
			// overhead to 6 above and 1 forward of the ship.
			float ssts = Mathf.SmoothStep(0,1,Phases.phaseStep);
			vec3 = Vector3.Lerp(tracker, player.position, ssts) + Vector3.up*cameraElevation;
			vec4 = (player.position + Vector3.up*6 + Vector3.forward*1);
			transform.position = Vector3.Lerp(vec3,vec4,ssts);

		} else if (Phases.phase == Phases.PHASE_END_ORIENT) {
			float ssts = Mathf.SmoothStep(0,1,Phases.phaseStep);
			// The camera stays 6 above the ship and rises one more unit over the orient phase.
			transform.position = player.position + Vector3.up*6 + Vector3.up*Phases.phaseStep + Vector3.forward*1;
		} else if (Phases.phase == Phases.PHASE_END_JUMP) {
			float ssts = Mathf.SmoothStep(0,1,Phases.phaseStep);
			// The camera rises from 7 to 8 above and from 1 to 2 forward while it tilts from
			// straight down to the ship's forward view.
			transform.position = player.position + Vector3.up*7 + Vector3.up*Phases.phaseStep + Vector3.forward*1 + Vector3.forward*Phases.phaseStep;
			transform.rotation = Quaternion.Lerp(normalRotation,Quaternion.LookRotation(player.forward),ssts);
		} else if (Phases.phase == Phases.PHASE_END_SCORE_SPACE) {
			transform.position = player.position + Vector3.up*8 + Vector3.forward*2 /* camera is tilted to it's easier to see everything (and you're flying vertical) */;
		} else if (Phases.phase == Phases.PHASE_END_DUELVICTORY) {
			// Uses phaseFreeStep. The offset moves from 7.5 right, 10 back and 8 up at step 0 to
			// 1.5 right, 5.5 back and 1 up at step 1, always looking 10 units ahead of the ship.
			float ssts_inv = Phases.phaseFreeStep;
			transform.position = (player.position + 7.5f*player.transform.right - 6f*ssts_inv*player.transform.right) +
				(-10*player.transform.forward + 4.5f*player.transform.forward*ssts_inv) +
				(8*player.transform.up - 7*player.transform.up*ssts_inv);
			transform.LookAt(player.position + 10f * player.transform.forward);
		}
		
		// Shared by every non-staging phase: the skybox camera follows the main camera's rotation
		// on top of the stored basis.
		if (skyboxForward.magnitude == 0) {
			skyboxForward = Camera.main.transform.forward;
			skyboxUp = Camera.main.transform.up;
		} else {
			skyboxCamera.transform.localRotation = Quaternion.LookRotation(skyboxForward,skyboxUp) * transform.localRotation;
		}
	}
	
	/// <summary>
	/// Stores the wave count and sets waveHide to 2 seconds, which the PLAY branch counts down.
	/// </summary>
	public void SetWaveCount(int n) {
		waveCount = n;
		waveHide = 2;
	}
	
	/// <summary>
	/// Size levels 0 to 3 map to rare, uncommon, common and tiny cash; other levels produce no
	/// cash. For level 2 and up a refill may replace the cash. At HP 0 the rare check passes for r
	/// &lt;= 5 (5%); it is allowed only in survival or after campaign level 5. The uncommon check
	/// passes for r &lt;= 20. At HP 31 or more these become r &lt;= 1 and r &lt;= 5.
	/// </summary>
	public void DropAsteroidPickup(Vector3 p,int level) {
		float r = Random.value*100f;
		if (generousPickupDelay > 0) {
			r = 100f;
		}
		if (level >= 2) {
			float ul = Mathf.InverseLerp(29,0,playerLogic.GetHP());
			float rl = Mathf.Lerp(0f,4f,ul);
			// A roll that passes the rare test when the mode does not allow rare falls through to
			// the wider uncommon test with the same r.
			if (r-rl <= 1) {
				if (Phases.gameMode.Equals(Phases.GAMEMODE_SURVIVAL) || (Phases.gameMode.Equals(Phases.GAMEMODE_CAMPAIGN) && (current_level > 5))) {
					Transform tx = rarePickup;
					generousPickupDelay = 60;
					Instantiate(tx,p,Quaternion.Euler(90,0,0));
					return;
				}
			}
			ul = Mathf.InverseLerp(31,0,playerLogic.GetHP());
			rl = Mathf.Lerp(0,15,ul);
			if (r-rl <= 5) {
				Transform tx = uncommonPickup;
				generousPickupDelay = 60;
				Instantiate(tx,p,Quaternion.Euler(90,0,0));
				return;
			}
		}
		switch (level) {
		case 0:
			Instantiate(rareCashPickup,p,Quaternion.Euler(90,0,0));
			break;
		case 1:
			Instantiate(uncommonCashPickup,p,Quaternion.Euler(90,0,0));
			break;
		case 2:
			Instantiate(commonCashPickup,p,Quaternion.Euler(90,0,0));
			break;
		case 3:
			Instantiate(tinyCashPickup,p,Quaternion.Euler(90,0,0));
			break;
		}
	}
	
	/// <summary>
	/// At HP 5 or less, a rare refill needs r &lt;= 4 (survival or campaign after level 5), else an
	/// uncommon refill needs r &lt;= 10. At HP 29 or more both bounds are r &lt;= 2. Otherwise a
	/// fresh roll gives common cash 80%, uncommon cash 15% and rare cash 5%.
	/// </summary>
	public void DropPickup(Vector3 p) {
		float r = Random.value*100f;
		if (generousPickupDelay > 0) {
			r = 100f;
		}
		float ul = 1f - Mathf.InverseLerp(5,29,playerLogic.GetHP());
		float rl = Mathf.Lerp(0f,2f,ul);
		if (r-rl <= 2) {
			if (Phases.gameMode.Equals(Phases.GAMEMODE_SURVIVAL) || (Phases.gameMode.Equals(Phases.GAMEMODE_CAMPAIGN) && (current_level > 5))) {
				Transform tx = rarePickup;
				generousPickupDelay = 60;
				Instantiate(tx,p,Quaternion.Euler(90,0,0));
				return;
			}
		}
		ul = 1f - Mathf.InverseLerp(5,29,playerLogic.GetHP());
		rl = Mathf.Lerp(0,8,ul);
		if (r-rl <= 2) {
			// uncommon standard refill
			Transform tx = uncommonPickup;
			generousPickupDelay = 60;
			Instantiate(tx,p,Quaternion.Euler(90,0,0));
			return;
		}
		r = Random.value*100f;
		Transform t;
		if (r < 80) {
			t = commonCashPickup;
		} else if (r < 95) {
			t = uncommonCashPickup;
		} else {
			t = rareCashPickup;
		}
		Instantiate(t,p,Quaternion.Euler(90,0,0));
	}
	
	/// <summary>
	/// Runs only once per scene. It tells every object both tagged and layered gidrah that has a
	/// Gidrah component to flee.
	/// </summary>
	void GidrahsFlee() {
		if (gidrahsFled) {
			return;
		}
		gidrahsFled = true;
		GameObject[] ga = GameObject.FindGameObjectsWithTag("gidrah");
		int j = -1;
		while (++j < ga.Length) {
			if (ga[j].gameObject.layer == LayerMask.NameToLayer("gidrah")) {
				Gidrah g = ga[j].GetComponent<Gidrah>();
				if (g != null) {
					g.Flee();
				}
			}
		}
	}
	
	/// <summary>
	/// The top and bottom tints go to black at half the given alpha, capped at 0.5. Every other
	/// hud-tagged text or tint goes to white at that same alpha, except the Smart* gauges and
	/// AlertText, which keep their own colours. It overwrites the shared col, so callers set col
	/// again after calling it.
	/// </summary>
	void fadeHUD(float alpha) {
		col.a = Mathf.Min(0.5f,alpha * 0.5f);
		col.r = 0;
		col.g = 0;
		col.b = 0;
		topTint.GetComponent<Renderer>().material.SetColor("_TintColor",col);
		bottomTint.GetComponent<Renderer>().material.SetColor("_TintColor",col);
		col.r = 1;
		col.g = 1;
		col.b = 1;
		GameObject[] ga = GameObject.FindGameObjectsWithTag("hud");
		int j = -1;
		while (++j < ga.Length) {
			GameObject go = ga[j];
			
			if ((go.name.StartsWith("Smart"))) { continue; }
			if ((go.name == "AlertText")) {
				continue;
			}
			if (go.GetComponent<TextMesh>()) {
				go.GetComponent<TextMesh>().color = col;
			} else {
				go.GetComponent<Renderer>().material.SetColor("_TintColor",col);
			}
		}
	}
	
	/// <summary>
	/// Sets the same hud objects as fadeHUD to fully clear at once, keeping the same two
	/// exceptions, and leaves the top and bottom tints alone.
	/// </summary>
	void hideHUD() {
		GameObject[] ga = GameObject.FindGameObjectsWithTag("hud");
		int j = -1;
		while (++j < ga.Length) {
			GameObject go = ga[j];
			
			if ((go.name.StartsWith("Smart"))) { continue; }
			if ((go.name == "AlertText")) {
				continue;
			}
			if (go.GetComponent<TextMesh>()) {
				go.GetComponent<TextMesh>().color = Color.clear;
			} else {
				go.GetComponent<Renderer>().material.SetColor("_TintColor",Color.clear);
			}
		}
	}
	
	public void SetBlurbText(string t, int bc) {
	}
	
	/// <summary>
	/// Only sets the text and the target; Update carries out the fade-in.
	/// </summary>
	public void SetAlertText(string t) {
		alertText.text = t;
		alertTarget = 1f;
	}
	
	public void ClearAlertText() {
		// Update fades the alert out and disables its renderer once it reaches 0.
		alertTarget = 0;
	}
	
	/// <summary>
	/// The bar is 5.5*f wide, and a white tint is set that the PLAY branch drains back to red.
	/// </summary>
	public void SetAlertHealth(float f) {
		alertHealthRenderer.enabled = true;
		alertHealthBaseScale.Set(5.5f * f,0.08f,1);
		alertHealth.transform.localScale = alertHealthBaseScale;
		col = alertHealthRenderer.material.GetColor("_TintColor");
		col.r = 1.0f; col.g = 1.0f; col.b = 1.0f;
		alertHealthRenderer.material.SetColor("_TintColor",col);
	}
	
	public Vector3 GetAsteroidForce() {
		return asteroidForce;
	}
	
	/// <summary>
	/// Survival setup. The object containers are emptied and a random skybox without a saucers
	/// attribute is used; sun, fog, black hole, galaxy, sky rotation and haze come from its
	/// attributes, and the planet and its halo are hidden.
	/// </summary>
	void SurvivalLevel() {
		ClearTransform("Asteroids");
		ClearTransform("Gidrahs");
		ClearTransform("Bullets");
		ClearTransform("Waves");
		ClearTransform("Explosions");
		ClearTransform("Patterns");
		
		Phases.levelType = Phases.LEVEL_TYPE_SURVIVAL;
		
		SetAlertText("SURVIVAL MODE");
		GameObject planet = GameObject.Find("Planet");
		GameObject halo = GameObject.Find("Halo");
		GameObject blurb = GameObject.Find("LeftBlurb");
		
		salvageTarget = 0;
		
		bool found = false;
		
		XmlReader reader;
		
		int safety = 1000;
		
		TextAsset skyboxesText = Resources.Load("skyboxes") as TextAsset;
		reader = XmlReader.Create(new StringReader(skyboxesText.text));
		XmlDocument skyboxesXml = new XmlDocument();
		skyboxesXml.Load(reader);
		XmlNodeList skyboxes = skyboxesXml.GetElementsByTagName("skybox");
		if (skyboxes.Count <= 0) {
			Debug.Log("BAD SKYBOX DATA!");
			return;
		}
		
		int randomBgIndex = 0;
		// ignore saucer skyboxes because we just want background randomness, not an easy route through enemy waves
		XmlNode skyboxNode = null;
		// Draws until a skybox lacks the saucers attribute.
		do {
			randomBgIndex = Random.Range(0, skyboxes.Count);
			skyboxNode = skyboxes.Item(randomBgIndex);
		} while (skyboxNode.Attributes.GetNamedItem("saucers") != null);
		
		// With no sun attribute, toggleSun is "none" and all four sun objects are destroyed below.
		string toggleSun = (skyboxNode.Attributes.GetNamedItem("sun") != null? skyboxNode.Attributes.GetNamedItem("sun").InnerXml : "none");
		bool toggleBlackhole = ((skyboxNode.Attributes.GetNamedItem("blackhole") != null) && (skyboxNode.Attributes.GetNamedItem("blackhole").InnerText == "true"));
		bool toggleGalaxy = ((skyboxNode.Attributes.GetNamedItem("galaxy") != null) && (skyboxNode.Attributes.GetNamedItem("galaxy").InnerText == "true"));
		string toggleFog = (skyboxNode.Attributes.GetNamedItem("fog") != null? skyboxNode.Attributes.GetNamedItem("fog").InnerXml : null);
		// ReduceDetail drops fog whatever the skybox says.
		if (PlayerPrefs.GetInt("ReduceDetail",0) == 1) {
			toggleFog = null;
		}
		if (toggleFog != null) {
			bool allowLightning = false;
			if (skyboxNode.Attributes.GetNamedItem("lightning") != null) {
				if (skyboxNode.Attributes.GetNamedItem("lightning").InnerText == "true") {
					GameObject.Find("Fog").tag = "effect";
					GameObject.Find("Fog").GetComponent<FogLightning>().allowLightning = true;
				}
			}
			// A skybox with a fog attribute must also carry fogintensity, because it is read
			// without a null check.
			fogIntensity = float.Parse(skyboxNode.Attributes.GetNamedItem("fogintensity").InnerText);
			// Red fog also presets the alert text and health bar to transparent yellow.
			if (toggleFog == "red") {
				fogColor = Color.red;
				
				Color tcol = Color.yellow;
				tcol.a = 0;
				alertText.color = tcol;
				alertHealthRenderer.material.SetColor("_TintColor",tcol);
			} else if (toggleFog == "blue") {
				fogColor = Color.blue;
			} else if (toggleFog == "green") {
				fogColor = Color.green;
			} else if (toggleFog == "orange") {
				fogColor = new Color(1f,0.5f,0f,0);
			} else if (toggleFog == "gray") {
				fogColor = new Color(0.33f,0.33f,0.33f,(1f/2f));
			} else if (toggleFog == "black") {
				fogColor = Color.black;
			} else if (toggleFog == "purple") {
				fogColor = new Color(0.1f,0f,0.2f,0f);
			}
		}

		// The light is reset to white at normal intensity before a sun may recolour it.
		mainLight = GameObject.Find("Directional light");
		
		mainLight.GetComponent<Light>().color = Color.white;
		mainLight.GetComponent<Light>().intensity = LIGHT_NORMAL_INTENSITY;
		
		// The black hole and galaxy use fixed placements; when the skybox does not request them
		// they are destroyed.
		if (toggleBlackhole) {
			GameObject blackhole = GameObject.Find("Blackhole");
			blackhole.transform.position = new Vector3(-4000,-7000,1500);
			blackhole.transform.localRotation = Quaternion.Euler(305,125,313);
			blackhole.transform.localScale = new Vector3(7500,7500,1);
		} else {
			Destroy(GameObject.Find("Blackhole"));
		}
		if (toggleGalaxy) {
			GameObject galaxy = GameObject.Find("Galaxy");
			galaxy.transform.position = new Vector3(2000,-4000,1000);
			galaxy.transform.localRotation = Quaternion.Euler(40,90,15);
			galaxy.transform.localScale = new Vector3(5500,5500,1);
		} else {
			Destroy(GameObject.Find("Galaxy"));
		}
		// The sun sits at sunx/suny/sunz. The light is tinted unless white is "true", and it is
		// moved to height 1000 above the sun's x and z to shine at the origin. Each sun colour not
		// chosen is destroyed.
		if (toggleSun == "yellow") {
			vec3 = new Vector3(float.Parse(skyboxNode.Attributes.GetNamedItem("sunx").InnerXml),float.Parse(skyboxNode.Attributes.GetNamedItem("suny").InnerXml),float.Parse(skyboxNode.Attributes.GetNamedItem("sunz").InnerXml));
			GameObject.Find("Sun_Yellow").transform.position = vec3;
			
			if ((skyboxNode.Attributes.GetNamedItem("white") == null) || (skyboxNode.Attributes.GetNamedItem("white").InnerText == "false")) {
				mainLight.GetComponent<Light>().color = new Color(1f,1f,0.75f);
				mainLight.GetComponent<Light>().intensity = LIGHT_YELLOWSUN_INTENSITY;
			}

			vec3.Set(vec3.x,1000,vec3.z);
			mainLight.transform.position = vec3;
			mainLight.transform.LookAt(Vector3.zero);
		} else {
			Destroy(GameObject.Find("Sun_Yellow"));
		}
		if (toggleSun == "blue") {
			vec3 = new Vector3(float.Parse(skyboxNode.Attributes.GetNamedItem("sunx").InnerXml),float.Parse(skyboxNode.Attributes.GetNamedItem("suny").InnerXml),float.Parse(skyboxNode.Attributes.GetNamedItem("sunz").InnerXml));
			GameObject.Find("Sun_Blue").transform.position = vec3;
			
			if ((skyboxNode.Attributes.GetNamedItem("white") == null) || (skyboxNode.Attributes.GetNamedItem("white").InnerText == "false")) {
				mainLight.GetComponent<Light>().color = new Color(0.5f,0.75f,1f);
				mainLight.GetComponent<Light>().intensity = LIGHT_BLUESUN_INTENSITY;
			}

			vec3.Set(vec3.x,1000,vec3.z);
			mainLight.transform.position = vec3;
			mainLight.transform.LookAt(Vector3.zero);
		} else {
			Destroy(GameObject.Find("Sun_Blue"));
		}
		if (toggleSun == "red") {
			vec3 = new Vector3(float.Parse(skyboxNode.Attributes.GetNamedItem("sunx").InnerXml),float.Parse(skyboxNode.Attributes.GetNamedItem("suny").InnerXml),float.Parse(skyboxNode.Attributes.GetNamedItem("sunz").InnerXml));
			GameObject.Find("Sun_Red").transform.position = vec3;
			
			if ((skyboxNode.Attributes.GetNamedItem("white") == null) || (skyboxNode.Attributes.GetNamedItem("white").InnerText == "false")) {
				mainLight.GetComponent<Light>().color = new Color(1f,0.5f,0.5f);
				mainLight.GetComponent<Light>().intensity = LIGHT_REDSUN_INTENSITY;
			}
			
			vec3.Set(vec3.x,1000,vec3.z);
			mainLight.transform.position = vec3;
			mainLight.transform.LookAt(Vector3.zero);

		} else {
			Destroy(GameObject.Find("Sun_Red"));
		}
		if (toggleSun == "white") {
			vec3 = new Vector3(float.Parse(skyboxNode.Attributes.GetNamedItem("sunx").InnerXml),float.Parse(skyboxNode.Attributes.GetNamedItem("suny").InnerXml),float.Parse(skyboxNode.Attributes.GetNamedItem("sunz").InnerXml));
			GameObject.Find("Sun_White").transform.position = vec3;
			
			if ((skyboxNode.Attributes.GetNamedItem("white") == null) || (skyboxNode.Attributes.GetNamedItem("white").InnerText == "false")) {
				mainLight.GetComponent<Light>().intensity = LIGHT_WHITESUN_INTENSITY;
			}
			
			vec3.Set(vec3.x,1000,vec3.z);
			mainLight.transform.position = vec3;
			mainLight.transform.LookAt(Vector3.zero);
		} else {
			Destroy(GameObject.Find("Sun_White"));
		}
		
		TextAsset planetsText = Resources.Load("planets") as TextAsset;
		reader = XmlReader.Create(new StringReader(planetsText.text));
		XmlDocument planetsXml = new XmlDocument();
		planetsXml.Load(reader);
		
		// The skybox material name comes from the material attribute under Materials/, and rotx
		// has 90 added before the rotation is applied.
		skyboxCamera.GetComponent<Skybox>().material = Resources.Load("Materials/"+skyboxNode.Attributes.GetNamedItem("material").InnerText) as Material;
		
		skyboxCamera.transform.localRotation = Quaternion.Euler(float.Parse(skyboxNode.Attributes.GetNamedItem("rotx").InnerXml)+90,float.Parse(skyboxNode.Attributes.GetNamedItem("roty").InnerXml),float.Parse(skyboxNode.Attributes.GetNamedItem("rotz").InnerXml));
		// Stores the basis that LateUpdate combines with the main camera's rotation.
		skyboxForward = skyboxCamera.transform.forward;
		skyboxUp = skyboxCamera.transform.up;
		
		// Survival haze uses alpha 0.25; duel and campaign use 0.5.
		hazeColor = new Color(
			float.Parse(skyboxNode.Attributes.GetNamedItem("hazer").InnerXml),
			float.Parse(skyboxNode.Attributes.GetNamedItem("hazeg").InnerXml),
			float.Parse(skyboxNode.Attributes.GetNamedItem("hazeb").InnerXml),
			0.25f
		);
		hazeBright.GetComponent<Renderer>().material.SetColor("_TintColor",hazeColor);
		
		planet.GetComponent<Renderer>().enabled = false;
		halo.GetComponent<Renderer>().enabled = false;
	}
	
	/// <summary>
	/// Duel setup matches survival, except for the haze alpha of 0.5 and a fallback to +z for a
	/// zero skybox forward vector.
	/// </summary>
	void DuelLevel() {
		ClearTransform("Asteroids");
		ClearTransform("Gidrahs");
		ClearTransform("Bullets");
		ClearTransform("Waves");
		ClearTransform("Explosions");
		ClearTransform("Patterns");
		
		Phases.levelType = Phases.LEVEL_TYPE_DUEL;
		
		SetAlertText("DUEL MODE");
		
		GameObject planet = GameObject.Find("Planet");
		GameObject halo = GameObject.Find("Halo");
		GameObject blurb = GameObject.Find("LeftBlurb");
		
		salvageTarget = 0;
		
		bool found = false;
		
		XmlReader reader;
		
		int safety = 1000;
		
		TextAsset skyboxesText = Resources.Load("skyboxes") as TextAsset;
		reader = XmlReader.Create(new StringReader(skyboxesText.text));
		XmlDocument skyboxesXml = new XmlDocument();
		skyboxesXml.Load(reader);
		XmlNodeList skyboxes = skyboxesXml.GetElementsByTagName("skybox");
		if (skyboxes.Count <= 0) {
			Debug.Log("BAD SKYBOX DATA!");
			return;
		}
		
		int randomBgIndex = 0;
		// ignore saucer skyboxes because we just want background randomness, not an easy route through enemy waves
		XmlNode skyboxNode = null;
		do {
			randomBgIndex = Random.Range(0, skyboxes.Count);
			skyboxNode = skyboxes.Item(randomBgIndex);
		} while (skyboxNode.Attributes.GetNamedItem("saucers") != null);
		
		string toggleSun = (skyboxNode.Attributes.GetNamedItem("sun") != null? skyboxNode.Attributes.GetNamedItem("sun").InnerXml : "none");
		bool toggleBlackhole = ((skyboxNode.Attributes.GetNamedItem("blackhole") != null) && (skyboxNode.Attributes.GetNamedItem("blackhole").InnerText == "true"));
		bool toggleGalaxy = ((skyboxNode.Attributes.GetNamedItem("galaxy") != null) && (skyboxNode.Attributes.GetNamedItem("galaxy").InnerText == "true"));
		string toggleFog = (skyboxNode.Attributes.GetNamedItem("fog") != null? skyboxNode.Attributes.GetNamedItem("fog").InnerXml : null);
		if (PlayerPrefs.GetInt("ReduceDetail",0) == 1) {
			toggleFog = null;
		}
		if (toggleFog != null) {
			bool allowLightning = false;
			if (skyboxNode.Attributes.GetNamedItem("lightning") != null) {
				if (skyboxNode.Attributes.GetNamedItem("lightning").InnerText == "true") {
					GameObject.Find("Fog").tag = "effect";
					GameObject.Find("Fog").GetComponent<FogLightning>().allowLightning = true;
				}
			}
			fogIntensity = float.Parse(skyboxNode.Attributes.GetNamedItem("fogintensity").InnerText);
			if (toggleFog == "red") {
				fogColor = Color.red;
				
				Color tcol = Color.yellow;
				tcol.a = 0;
				alertText.color = tcol;
				alertHealthRenderer.material.SetColor("_TintColor",tcol);
			} else if (toggleFog == "blue") {
				fogColor = Color.blue;
			} else if (toggleFog == "green") {
				fogColor = Color.green;
			} else if (toggleFog == "orange") {
				fogColor = new Color(1f,0.5f,0f,0);
			} else if (toggleFog == "gray") {
				fogColor = new Color(0.33f,0.33f,0.33f,(1f/2f));
			} else if (toggleFog == "black") {
				fogColor = Color.black;
			} else if (toggleFog == "purple") {
				fogColor = new Color(0.1f,0f,0.2f,0f);
			}
		}

		mainLight = GameObject.Find("Directional light");
		
		mainLight.GetComponent<Light>().color = Color.white;
		mainLight.GetComponent<Light>().intensity = LIGHT_NORMAL_INTENSITY;
		
		if (toggleBlackhole) {
			GameObject blackhole = GameObject.Find("Blackhole");
			blackhole.transform.position = new Vector3(-4000,-7000,1500);
			blackhole.transform.localRotation = Quaternion.Euler(305,125,313);
			blackhole.transform.localScale = new Vector3(7500,7500,1);
		} else {
			Destroy(GameObject.Find("Blackhole"));
		}
		if (toggleGalaxy) {
			GameObject galaxy = GameObject.Find("Galaxy");
			galaxy.transform.position = new Vector3(2000,-4000,1000);
			galaxy.transform.localRotation = Quaternion.Euler(40,90,15);
			galaxy.transform.localScale = new Vector3(5500,5500,1);
		} else {
			Destroy(GameObject.Find("Galaxy"));
		}
		if (toggleSun == "yellow") {
			vec3 = new Vector3(float.Parse(skyboxNode.Attributes.GetNamedItem("sunx").InnerXml),float.Parse(skyboxNode.Attributes.GetNamedItem("suny").InnerXml),float.Parse(skyboxNode.Attributes.GetNamedItem("sunz").InnerXml));
			GameObject.Find("Sun_Yellow").transform.position = vec3;
			
			if ((skyboxNode.Attributes.GetNamedItem("white") == null) || (skyboxNode.Attributes.GetNamedItem("white").InnerText == "false")) {
				mainLight.GetComponent<Light>().color = new Color(1f,1f,0.75f);
				mainLight.GetComponent<Light>().intensity = LIGHT_YELLOWSUN_INTENSITY;
			}

			vec3.Set(vec3.x,1000,vec3.z);
			mainLight.transform.position = vec3;
			mainLight.transform.LookAt(Vector3.zero);
		} else {
			Destroy(GameObject.Find("Sun_Yellow"));
		}
		if (toggleSun == "blue") {
			vec3 = new Vector3(float.Parse(skyboxNode.Attributes.GetNamedItem("sunx").InnerXml),float.Parse(skyboxNode.Attributes.GetNamedItem("suny").InnerXml),float.Parse(skyboxNode.Attributes.GetNamedItem("sunz").InnerXml));
			GameObject.Find("Sun_Blue").transform.position = vec3;
			
			if ((skyboxNode.Attributes.GetNamedItem("white") == null) || (skyboxNode.Attributes.GetNamedItem("white").InnerText == "false")) {
				mainLight.GetComponent<Light>().color = new Color(0.5f,0.75f,1f);
				mainLight.GetComponent<Light>().intensity = LIGHT_BLUESUN_INTENSITY;
			}

			vec3.Set(vec3.x,1000,vec3.z);
			mainLight.transform.position = vec3;
			mainLight.transform.LookAt(Vector3.zero);
		} else {
			Destroy(GameObject.Find("Sun_Blue"));
		}
		if (toggleSun == "red") {
			vec3 = new Vector3(float.Parse(skyboxNode.Attributes.GetNamedItem("sunx").InnerXml),float.Parse(skyboxNode.Attributes.GetNamedItem("suny").InnerXml),float.Parse(skyboxNode.Attributes.GetNamedItem("sunz").InnerXml));
			GameObject.Find("Sun_Red").transform.position = vec3;
			
			if ((skyboxNode.Attributes.GetNamedItem("white") == null) || (skyboxNode.Attributes.GetNamedItem("white").InnerText == "false")) {
				mainLight.GetComponent<Light>().color = new Color(1f,0.5f,0.5f);
				mainLight.GetComponent<Light>().intensity = LIGHT_REDSUN_INTENSITY;
			}

			vec3.Set(vec3.x,1000,vec3.z);
			mainLight.transform.position = vec3;
			mainLight.transform.LookAt(Vector3.zero);

		} else {
			Destroy(GameObject.Find("Sun_Red"));
		}
		if (toggleSun == "white") {
			vec3 = new Vector3(float.Parse(skyboxNode.Attributes.GetNamedItem("sunx").InnerXml),float.Parse(skyboxNode.Attributes.GetNamedItem("suny").InnerXml),float.Parse(skyboxNode.Attributes.GetNamedItem("sunz").InnerXml));
			GameObject.Find("Sun_White").transform.position = vec3;
			
			if ((skyboxNode.Attributes.GetNamedItem("white") == null) || (skyboxNode.Attributes.GetNamedItem("white").InnerText == "false")) {
				mainLight.GetComponent<Light>().intensity = LIGHT_WHITESUN_INTENSITY;
			}

			vec3.Set(vec3.x,1000,vec3.z);
			mainLight.transform.position = vec3;
			mainLight.transform.LookAt(Vector3.zero);
		} else {
			Destroy(GameObject.Find("Sun_White"));
		}

		TextAsset planetsText = Resources.Load("planets") as TextAsset;
		reader = XmlReader.Create(new StringReader(planetsText.text));
		XmlDocument planetsXml = new XmlDocument();
		planetsXml.Load(reader);
		
		skyboxCamera.GetComponent<Skybox>().material = Resources.Load("Materials/"+skyboxNode.Attributes.GetNamedItem("material").InnerText) as Material;
		skyboxCamera.transform.localRotation = Quaternion.Euler(float.Parse(skyboxNode.Attributes.GetNamedItem("rotx").InnerXml)+90,float.Parse(skyboxNode.Attributes.GetNamedItem("roty").InnerXml),float.Parse(skyboxNode.Attributes.GetNamedItem("rotz").InnerXml));
		skyboxForward = skyboxCamera.transform.forward.normalized;
		if ((skyboxForward.x == 0) && (skyboxForward.y == 0) && (skyboxForward.z == 0)) {
			skyboxForward = Vector3.forward;
		}
		skyboxUp = skyboxCamera.transform.up;

		hazeColor = new Color(
			float.Parse(skyboxNode.Attributes.GetNamedItem("hazer").InnerXml),
			float.Parse(skyboxNode.Attributes.GetNamedItem("hazeg").InnerXml),
			float.Parse(skyboxNode.Attributes.GetNamedItem("hazeb").InnerXml),
			0.5f
		);
		hazeBright.GetComponent<Renderer>().material.SetColor("_TintColor",hazeColor);
		
		planet.GetComponent<Renderer>().enabled = false;
		halo.GetComponent<Renderer>().enabled = false;
	}
	
	
	/// <summary>
	/// Campaign setup. The level number picks the skybox and planet, the matching level entry sets
	/// distance, type, waves and difficulty, and finally fog and the skybox basis are settled.
	/// </summary>
	void LoadLevel() {
		
		ClearTransform("Asteroids");
		ClearTransform("Gidrahs");
		ClearTransform("Bullets");
		ClearTransform("Waves");
		ClearTransform("Explosions");
		ClearTransform("Patterns");
		
		// homeStretch is static and carries over from the previous scene, so it is reset here.
		Phases.homeStretch = false;
		
		// With no stored current_level this reads 0.
		current_level = PlayerPrefs.GetInt("current_level");
		Phases.current_level = current_level;
		
		// Checkpoints are saved and awarded only on levels 11, 21 and 31 of a standard campaign,
		// with neither casual nor hardcore set.
		if ((PlayerPrefs.GetString("game_mode","campaign") == "campaign") && ((PlayerPrefs.GetInt("casual",0)+PlayerPrefs.GetInt("hardcore",0)) == 0)) {
			if (current_level == 11) {
				SetCheckpoint(1);
				Cheevo.Award(Cheevo.CHECKPOINT1);
			} else if (current_level == 21) {
				SetCheckpoint(2);
				Cheevo.Award(Cheevo.CHECKPOINT2);
			} else if (current_level == 31) {
				SetCheckpoint(3);
				Cheevo.Award(Cheevo.CHECKPOINT3);
			}
		}
		
		GameObject planet = GameObject.Find("Planet");
		GameObject halo = GameObject.Find("Halo");
		GameObject blurb = GameObject.Find("LeftBlurb");
		
		salvageTarget = 0;
		
		bool found = false;
		
		XmlReader reader;
		
		int safety = 1000;
		
		TextAsset skyboxesText = Resources.Load("skyboxes") as TextAsset;
		reader = XmlReader.Create(new StringReader(skyboxesText.text));
		XmlDocument skyboxesXml = new XmlDocument();
		skyboxesXml.Load(reader);
		XmlNodeList skyboxes = skyboxesXml.GetElementsByTagName("skybox");
		if (skyboxes.Count <= 0) {
			Debug.Log("BAD SKYBOX DATA!");
			return;
		}
		
		// Skybox index is level - 1, wrapped by repeated subtraction; with 25 skyboxes, level 30
		// uses index 4. safety caps the loop at 999 passes.
		int randomBgIndex = current_level-1;
		while (--safety > 0) {
			if (randomBgIndex < skyboxes.Count) {
				break;
			}
			randomBgIndex -= skyboxes.Count;
		}
		
		XmlNode skyboxNode = skyboxes.Item(randomBgIndex);
		
		string toggleSun = (skyboxNode.Attributes.GetNamedItem("sun") != null? skyboxNode.Attributes.GetNamedItem("sun").InnerXml : "none");
		string glarePosition = (skyboxNode.Attributes.GetNamedItem("glarepos") != null? skyboxNode.Attributes.GetNamedItem("glarepos").InnerXml : "none");
		bool toggleBlackhole = ((skyboxNode.Attributes.GetNamedItem("blackhole") != null) && (skyboxNode.Attributes.GetNamedItem("blackhole").InnerText == "true"));
		bool toggleGalaxy = ((skyboxNode.Attributes.GetNamedItem("galaxy") != null) && (skyboxNode.Attributes.GetNamedItem("galaxy").InnerText == "true"));
		// glarepos names a corner at ±25 on x and z; glareradius must then be present.
		if ((glarePosition != null) && (glarePosition != "none")) {
			float glareRadius = float.Parse(skyboxNode.Attributes.GetNamedItem("glareradius").InnerText);
			if (glarePosition == "sw") {
				playerLogic.RegisterGlare(new Vector3(-25,0,-25),glareRadius);
			} else if (glarePosition == "nw") {
				playerLogic.RegisterGlare(new Vector3(-25,0,25),glareRadius);
			} else if (glarePosition == "ne") {
				playerLogic.RegisterGlare(new Vector3(25,0,25),glareRadius);
			} else if (glarePosition == "se") {
				playerLogic.RegisterGlare(new Vector3(25,0,-25),glareRadius);
			}
		}
		string toggleFog = (skyboxNode.Attributes.GetNamedItem("fog") != null? skyboxNode.Attributes.GetNamedItem("fog").InnerXml : null);
		if (PlayerPrefs.GetInt("ReduceDetail",0) == 1) {
			toggleFog = null;
		}
		if (toggleFog != null) {
			bool allowLightning = false;
			if (skyboxNode.Attributes.GetNamedItem("lightning") != null) {
				if (skyboxNode.Attributes.GetNamedItem("lightning").InnerText == "true") {
					GameObject.Find("Fog").tag = "effect";
					GameObject.Find("Fog").GetComponent<FogLightning>().allowLightning = true;
				}
			}
			fogIntensity = float.Parse(skyboxNode.Attributes.GetNamedItem("fogintensity").InnerText);
			if (toggleFog == "red") {
				fogColor = Color.red;
				Color tcol = Color.yellow;
				tcol.a = 0;
				alertText.color = tcol;
				alertHealthRenderer.material.SetColor("_TintColor",tcol);
			} else if (toggleFog == "blue") {
				fogColor = Color.blue;
			} else if (toggleFog == "green") {
				fogColor = Color.green;
			} else if (toggleFog == "orange") {
				fogColor = new Color(1f,0.5f,0f,0);
			} else if (toggleFog == "gray") {
				fogColor = new Color(0.33f,0.33f,0.33f,(1f/2f));
			} else if (toggleFog == "black") {
				fogColor = Color.black;
			} else if (toggleFog == "purple") {
				fogColor = new Color(0.1f,0f,0.2f,0f);
			}
		}

		mainLight = GameObject.Find("Directional light");
		
		mainLight.GetComponent<Light>().color = Color.white;
		mainLight.GetComponent<Light>().intensity = LIGHT_NORMAL_INTENSITY;
		
		if (toggleBlackhole) {
			GameObject blackhole = GameObject.Find("Blackhole");
			blackhole.transform.position = new Vector3(-4000,-7000,1500);
			blackhole.transform.localRotation = Quaternion.Euler(305,125,313);
			blackhole.transform.localScale = new Vector3(7500,7500,1);
		} else {
			Destroy(GameObject.Find("Blackhole"));
		}
		if (toggleGalaxy) {
			GameObject galaxy = GameObject.Find("Galaxy");
			galaxy.transform.position = new Vector3(2000,-4000,1000);
			galaxy.transform.localRotation = Quaternion.Euler(40,90,15);
			galaxy.transform.localScale = new Vector3(5500,5500,1);
		} else {
			Destroy(GameObject.Find("Galaxy"));
		}
		if (toggleSun == "yellow") {
			vec3 = new Vector3(float.Parse(skyboxNode.Attributes.GetNamedItem("sunx").InnerXml),float.Parse(skyboxNode.Attributes.GetNamedItem("suny").InnerXml),float.Parse(skyboxNode.Attributes.GetNamedItem("sunz").InnerXml));
			GameObject.Find("Sun_Yellow").transform.position = vec3;
			
			if ((skyboxNode.Attributes.GetNamedItem("white") == null) || (skyboxNode.Attributes.GetNamedItem("white").InnerText == "false")) {
				mainLight.GetComponent<Light>().color = new Color(1f,1f,0.75f);
				mainLight.GetComponent<Light>().intensity = LIGHT_YELLOWSUN_INTENSITY;
			}

			vec3.Set(vec3.x,1000,vec3.z);
			mainLight.transform.position = vec3;
			mainLight.transform.LookAt(Vector3.zero);
		} else {
			Destroy(GameObject.Find("Sun_Yellow"));
		}
		if (toggleSun == "blue") {
			vec3 = new Vector3(float.Parse(skyboxNode.Attributes.GetNamedItem("sunx").InnerXml),float.Parse(skyboxNode.Attributes.GetNamedItem("suny").InnerXml),float.Parse(skyboxNode.Attributes.GetNamedItem("sunz").InnerXml));
			GameObject.Find("Sun_Blue").transform.position = vec3;
			
			if ((skyboxNode.Attributes.GetNamedItem("white") == null) || (skyboxNode.Attributes.GetNamedItem("white").InnerText == "false")) {
				mainLight.GetComponent<Light>().color = new Color(0.5f,0.75f,1f);
				mainLight.GetComponent<Light>().intensity = LIGHT_BLUESUN_INTENSITY;
			}
			
			vec3.Set(vec3.x,1000,vec3.z);
			mainLight.transform.position = vec3;
			mainLight.transform.LookAt(Vector3.zero);
		} else {
			Destroy(GameObject.Find("Sun_Blue"));
		}
		if (toggleSun == "red") {
			vec3 = new Vector3(float.Parse(skyboxNode.Attributes.GetNamedItem("sunx").InnerXml),float.Parse(skyboxNode.Attributes.GetNamedItem("suny").InnerXml),float.Parse(skyboxNode.Attributes.GetNamedItem("sunz").InnerXml));
			GameObject.Find("Sun_Red").transform.position = vec3;
			
			if ((skyboxNode.Attributes.GetNamedItem("white") == null) || (skyboxNode.Attributes.GetNamedItem("white").InnerText == "false")) {
				mainLight.GetComponent<Light>().color = new Color(1f,0.5f,0.5f);
				mainLight.GetComponent<Light>().intensity = LIGHT_REDSUN_INTENSITY;
			}

			vec3.Set(vec3.x,1000,vec3.z);
			mainLight.transform.position = vec3;
			mainLight.transform.LookAt(Vector3.zero);
		} else {
			Destroy(GameObject.Find("Sun_Red"));
		}
		if (toggleSun == "white") {
			vec3 = new Vector3(float.Parse(skyboxNode.Attributes.GetNamedItem("sunx").InnerXml),float.Parse(skyboxNode.Attributes.GetNamedItem("suny").InnerXml),float.Parse(skyboxNode.Attributes.GetNamedItem("sunz").InnerXml));
			GameObject.Find("Sun_White").transform.position = vec3;
			
			if ((skyboxNode.Attributes.GetNamedItem("white") == null) || (skyboxNode.Attributes.GetNamedItem("white").InnerText == "false")) {
				mainLight.GetComponent<Light>().intensity = LIGHT_WHITESUN_INTENSITY;
			}

			vec3.Set(vec3.x,1000,vec3.z);
			mainLight.transform.position = vec3;
			mainLight.transform.LookAt(Vector3.zero);
		} else {
			Destroy(GameObject.Find("Sun_White"));
		}
		
		TextAsset planetsText = Resources.Load("planets") as TextAsset;
		reader = XmlReader.Create(new StringReader(planetsText.text));
		XmlDocument planetsXml = new XmlDocument();
		planetsXml.Load(reader);
		XmlNodeList planets = planetsXml.GetElementsByTagName("planet");
		if (planets.Count <= 0) {
			Debug.Log("BAD PLANET DATA!");
			return;
		}
		
		XmlNode planetNode = null;
		// level/2 is integer division, so level 7 uses planet index 2; indices past the list wrap
		// by subtraction.
		int randomPlanetIndex = Mathf.FloorToInt(current_level/2)-1;

		while (randomPlanetIndex >= planets.Count) {
			randomPlanetIndex -= planets.Count;
		}
		planetNode = planets.Item(randomPlanetIndex);
		
		reinforcerThreshold = 0;
		
		XmlNodeList levels;
		// Levels up to 30 come from the levels XML; later levels are built by
		// LateGameLevel.Generate.
		if (current_level <= 30) {
			TextAsset levelsText = Resources.Load("levels") as TextAsset;
			reader = XmlReader.Create(new StringReader(levelsText.text));
			XmlDocument levelsXml = new XmlDocument();
			levelsXml.Load(reader);
			levels = levelsXml.GetElementsByTagName("level");
		} else {
			levels = LateGameLevel.Generate(current_level);
		}
		foreach (XmlNode levelNode in levels) {
			
			int level = int.Parse(levelNode.Attributes.GetNamedItem("index").InnerText);
			string levelType = levelNode.Attributes.GetNamedItem("type").InnerText;
			
			// Only the first entry whose index equals the level is used; the break below stops the
			// scan.
			if (!found && (level == current_level)) {
				found = true;
				
				// threshold and reinforce go together: the wave prefab is loaded from Waves/ only
				// when threshold is present.
				if (levelNode.Attributes.GetNamedItem("threshold") != null) {
					reinforcerThreshold =  int.Parse(levelNode.Attributes.GetNamedItem("threshold").InnerText);
					reinforcerWave = (GameObject) Resources.Load("Waves/"+levelNode.Attributes.GetNamedItem("reinforce").InnerText);
				}
				
				int distance = int.Parse(levelNode.Attributes.GetNamedItem("distance").InnerText);
				levelIntro = levelNode.Attributes.GetNamedItem("intro").InnerText;
				
				// An empty intro falls back to "LEVEL n" as the alert text.
				if (levelIntro == string.Empty) {
					levelIntro = null;
					SetAlertText("LEVEL "+current_level);
				} else {
					SetAlertText(levelIntro);
				}
				
				// Planet depth is the distance plus 500, matching the 500 subtracted when Update
				// computes distanceToPlanet.
				planet.transform.position = new Vector3(0, -(distance+500), 0);
				
				planetStartDistance = distance;
				
				// Skyboxes marked saucers do not apply their own material, rotation or haze here;
				// saucer levels set theirs further down.
				if (skyboxNode.Attributes.GetNamedItem("saucers") == null) {
					skyboxCamera.GetComponent<Skybox>().material = Resources.Load("Materials/"+skyboxNode.Attributes.GetNamedItem("material").InnerText) as Material;
					float rx = float.Parse(skyboxNode.Attributes.GetNamedItem("rotx").InnerXml);
					float ry = float.Parse(skyboxNode.Attributes.GetNamedItem("roty").InnerXml);
					float rz = float.Parse(skyboxNode.Attributes.GetNamedItem("rotz").InnerXml);
					Quaternion qua = Quaternion.identity;
					rx += 90;
					// rx already has 90 added, so identity is kept only when rotx is -90 and roty
					// and rotz are 0.
					if ((rx != 0) || (ry != 0) || (rz != 0)) {
						qua = Quaternion.Euler(rx,ry,rz);
					}
					skyboxCamera.transform.localRotation = qua;
					skyboxForward = skyboxCamera.transform.forward.normalized;
					if ((skyboxForward.x == 0) && (skyboxForward.y == 0) && (skyboxForward.z == 0)) {
						skyboxForward = Vector3.forward;
					}

					hazeColor = new Color(
						float.Parse(skyboxNode.Attributes.GetNamedItem("hazer").InnerXml),
						float.Parse(skyboxNode.Attributes.GetNamedItem("hazeg").InnerXml),
						float.Parse(skyboxNode.Attributes.GetNamedItem("hazeb").InnerXml),
						0.5f
					);
					hazeBright.GetComponent<Renderer>().material.SetColor("_TintColor",hazeColor);
				}
				
				// Asteroid level: the planet and halo are hidden, the salvage target comes from
				// dropTarget, and the skybox hint picks the asteroid tint. An unknown hint is
				// printed and leaves the tint unchanged.
				if (levelType == "ASTEROID") {
					Phases.levelType = Phases.LEVEL_TYPE_ASTEROIDS;
					planet.GetComponent<Renderer>().enabled = false;
					halo.GetComponent<Renderer>().enabled = false;
					if (levelNode.Attributes.GetNamedItem("dropTarget") != null) {
						salvageTarget = int.Parse(levelNode.Attributes.GetNamedItem("dropTarget").InnerText);
					}

					string hint = skyboxNode.Attributes.GetNamedItem("hint").InnerText;
					AsteroidPool ap = GameObject.Find("AsteroidPool").GetComponent<AsteroidPool>();
					if (hint.Equals("red")) {
						ap.tintColor = new Color(1f,0.125f,0.125f);
					} else if (hint.Equals("blue")) {
						ap.tintColor = new Color(0.125f,0.125f,1f);
					} else if (hint.Equals("yellow")) {
						ap.tintColor = new Color(1f,1f,0.125f);
					} else if (hint.Equals("paleblue")) {
						ap.tintColor = new Color(0.5f,0.67f,0.75f);
					} else if (hint.Equals("orange")) {
						ap.tintColor = new Color(1f,0.5f,0.125f);
					} else if (hint.Equals("bluegreen")) {
						ap.tintColor = new Color(0.125f,0.67f,1f);
					} else if (hint.Equals("yellocyan")) {
						ap.tintColor = new Color(0.67f,0.67f,0.75f);
					} else if (hint.Equals("magenta")) {
						ap.tintColor = new Color(0.9f,0.125f,0.9f);
					} else if (hint.Equals("graypink")) {
						ap.tintColor = new Color(0.67f,0.45f,0.67f);
					} else if (hint.Equals("stars")) {
						ap.tintColor = new Color(0.67f,0.67f,0.67f);
					} else if (hint.Equals("salmon")) {
						ap.tintColor = new Color(1f,0.75f,1f);
					} else if (hint.Equals("teal")) {
						ap.tintColor = new Color(0.5f,1f,0.9f);
					} else {
						print("HINT: "+hint);
					}

				} else if (levelType == "PLANET") {
					Phases.levelType = Phases.LEVEL_TYPE_PLANET;
					planet.GetComponent<Renderer>().enabled = true;
					halo.GetComponent<Renderer>().enabled = true;
					planet.GetComponent<Renderer>().material = Resources.Load("Materials/"+planetNode.Attributes.GetNamedItem("material").InnerText) as Material;
					// Late planets are recoloured by level: level 34 gives r = frac(34/17) = 0, g
					// = frac(34/23) ≈ 0.478 and b = 34/37 ≈ 0.919.
					if (current_level > 30) {
						col.r = Mathf.Repeat(current_level/17f,1f);
						col.g = Mathf.Repeat(current_level/23f,1f);
						col.b = Mathf.Repeat(current_level/37f,1f);
						col.a = 1;
						planet.GetComponent<Renderer>().material.color = col;
					}
					bool isGasGiant = false;
					bool isCloudy = false;
					if (planetNode.Attributes.GetNamedItem("halo") != null) {
						GameObject.Find("Halo").GetComponent<Renderer>().material = Resources.Load("Materials/"+planetNode.Attributes.GetNamedItem("halo").InnerText+"Halo") as Material;
					}
					if ((planetNode.Attributes.GetNamedItem("gas") != null) && (planetNode.Attributes.GetNamedItem("gas").InnerText.ToLower() == "true")) {
						planet.GetComponent<Planet>().gasPlanet = true;
					}
					// The cloud layer becomes a third material next to the renderer's first two,
					// so the planet renderer needs at least two materials.
					if ((planetNode.Attributes.GetNamedItem("clouds") != null) && (planetNode.Attributes.GetNamedItem("clouds").InnerText.ToLower() == "true")) {
						planet.GetComponent<Planet>().cloudLayer = true;
						Material[] mats = new Material[3];
						mats[0] = planet.GetComponent<Renderer>().materials[0];
						mats[1] = planet.GetComponent<Renderer>().materials[1];
						mats[2] = Resources.Load("Materials/CloudLayer") as Material;
						planet.GetComponent<Renderer>().materials = mats;
					}
					
					string hint = skyboxNode.Attributes.GetNamedItem("hint").InnerText;
					AsteroidPool ap = GameObject.Find("AsteroidPool").GetComponent<AsteroidPool>();
					if (hint.Equals("red")) {
						ap.tintColor = new Color(1f,0.125f,0.125f);
					} else if (hint.Equals("blue")) {
						ap.tintColor = new Color(0.125f,0.125f,1f);
					} else if (hint.Equals("yellow")) {
						ap.tintColor = new Color(1f,1f,0.125f);
					} else if (hint.Equals("paleblue")) {
						ap.tintColor = new Color(0.5f,0.67f,0.75f);
					} else if (hint.Equals("orange")) {
						ap.tintColor = new Color(1f,0.5f,0.125f);
					} else if (hint.Equals("bluegreen")) {
						ap.tintColor = new Color(0.125f,0.67f,1f);
					} else if (hint.Equals("yellocyan")) {
						ap.tintColor = new Color(0.67f,0.67f,0.75f);
					} else if (hint.Equals("magenta")) {
						ap.tintColor = new Color(0.9f,0.125f,0.9f);
					} else if (hint.Equals("graypink")) {
						ap.tintColor = new Color(0.67f,0.45f,0.67f);
					} else if (hint.Equals("stars")) {
						ap.tintColor = new Color(0.67f,0.67f,0.67f);
					} else if (hint.Equals("salmon")) {
						ap.tintColor = new Color(1f,0.75f,1f);
					} else if (hint.Equals("teal")) {
						ap.tintColor = new Color(0.5f,1f,0.9f);
					} else {
						print("HINT: "+hint);
					}
				} else if (levelType == "SAUCER") {
					Phases.levelType = Phases.LEVEL_TYPE_SAUCER;
					planet.GetComponent<Renderer>().enabled = false;
					halo.GetComponent<Renderer>().enabled = false;
					
					skyboxCamera.GetComponent<Skybox>().material = Resources.Load("Materials/"+"Skybox1") as Material;
					hazeColor = new Color(0.25f,0f,0.5f,0.25f);
					hazeBright.GetComponent<Renderer>().material.SetColor("_TintColor",hazeColor);
					
					GameObject.Find("InterruptedHyperspace").GetComponent<ParticleSystem>().Play();
					
					GameObject.Find("Fog").tag = "effect";
					if (PlayerPrefs.GetInt("ReduceDetail",0) == 0) {
						fogIntensity = 0.13f;
						fogColor = new Color(0.25f,0f,0.5f,0);
						toggleFog = "magenta";
					} else {
						fogIntensity = 0.00f;
						fogColor = Color.clear;
						toggleFog = null;
					}
					
					AsteroidPool ap = GameObject.Find("AsteroidPool").GetComponent<AsteroidPool>();
					ap.tintColor = new Color(0.25f,0f,0.5f);
				}
				
				Transform wavesNode = GameObject.Find("Waves").transform;
				
				bool firstWave = true;
				int earliest = 0;
				
				// Wave depths are relative to the first wave's range minus 1, so the first wave
				// lands at y = -1. Ranges 50 and 80 give positions -1 and -31.
				XmlNodeList waveCues = ((XmlElement) levelNode).GetElementsByTagName("wave");
				foreach (XmlNode waveNode in waveCues) {
					
					int trackerOffset = int.Parse(waveNode.Attributes.GetNamedItem("range").InnerText);
					string planetLevelsWavePrefabName = waveNode.Attributes.GetNamedItem("prefab").InnerText;
					
					if (firstWave) {
						earliest = trackerOffset-1;
						firstWave = false;
					}
					
					trackerOffset -= earliest;
					
					GameObject newWave_prefab = (GameObject) Resources.Load("Waves/"+planetLevelsWavePrefabName);
					// A missing wave prefab is logged and skipped; the remaining waves still load.
					if (newWave_prefab == null) {
						Debug.Log("LEVEL CONFIG ERROR: level="+levelNode+" wave="+waveNode.OuterXml);
						continue;
					}
					GameObject newWave = Instantiate(newWave_prefab);
					newWave.transform.position = new Vector3(0,-trackerOffset,0);
					newWave.transform.parent = wavesNode;
				}
				
				// Hardcore adds 0.25 to the level difficulty and casual subtracts 0.1. Without the
				// attribute, Phases.difficulty keeps whatever value it already had.
				if (levelNode.Attributes.GetNamedItem("difficulty") != null) {
					Phases.difficulty = float.Parse(levelNode.Attributes.GetNamedItem("difficulty").InnerText);
					
					if (PlayerPrefs.GetInt("hardcore",0) == 1) {
						Phases.difficulty += 0.25f;
					} else if (PlayerPrefs.GetInt("casual",0) == 1) {
						Phases.difficulty -= 0.1f;
					}
				}
				
				// weaponLag defaults to 1 when the level does not set it.
				if (levelNode.Attributes.GetNamedItem("weaponLag") != null) {
					Phases.weaponLag = float.Parse(levelNode.Attributes.GetNamedItem("weaponLag").InnerText);
					print("Level has WeaponLag = "+Phases.weaponLag);
 				} else {
					Phases.weaponLag = 1;
				}
				
				Debug.Log("Load Level: "+current_level+"          Difficulty: "+Phases.difficulty);

				break; // we found our level
			}
		}
		
		// Fog is removed when no fog was chosen, including under ReduceDetail.
		if (toggleFog == null) {
			Destroy(GameObject.Find("Fog"));
		}
		
		// The skybox basis is stored again from the final skybox camera rotation, for whichever
		// branch ran.
		skyboxForward = skyboxCamera.transform.forward;
		skyboxUp = skyboxCamera.transform.up;

		System.GC.Collect(); // clear all garbage left behind by level generation to minimize the risk of hiccups
	}
	
	// go through node, destroy every child
	void ClearTransform(string n) {
		// Destroy is deferred until the end of the frame, so childCount stays fixed during the
		// loop and every child is visited.
		Transform t = GameObject.Find(n).transform;
		int j = -1;
		while (++j < t.childCount) {
			Destroy(t.GetChild(j).gameObject);
		}
	}
	
	/// <summary>
	/// True once the salvage gathered this period reaches salvageTarget; the target is 0 unless set
	/// by an asteroid level.
	/// </summary>
	public bool MetSalvageTarget() {
		return playerLogic.GetSalvageThisPeriod() >= salvageTarget;
	}
	
	public int GetSalvageTarget() {
		return salvageTarget;
	}
	
	/// <summary>
	/// Copies the current run's prefs into the checkpointN_ keys; max_checkpoint only ever grows.
	/// </summary>
	void SetCheckpoint(int n) {
		string m = "checkpoint"+n+"_";
		PlayerPrefs.SetInt("max_checkpoint",Mathf.Max(n,PlayerPrefs.GetInt("max_checkpoint",0)));
		PlayerPrefs.SetInt(m+"continues",PlayerPrefs.GetInt("continues",0));
		PlayerPrefs.SetInt(m+"level",PlayerPrefs.GetInt("current_level",1));
		PlayerPrefs.SetInt(m+"score",PlayerPrefs.GetInt("current_score",0));
		PlayerPrefs.SetInt(m+"salvage",PlayerPrefs.GetInt("current_salvage",0));
		PlayerPrefs.SetInt(m+"kills",PlayerPrefs.GetInt("current_kills",0));
		PlayerPrefs.SetInt(m+"asteroids",PlayerPrefs.GetInt("current_asteroids",0));
		PlayerPrefs.SetInt(m+"rate",PlayerPrefs.GetInt("current_rate",0));
		PlayerPrefs.SetInt(m+"multifire",PlayerPrefs.GetInt("current_multifire",0));
		PlayerPrefs.SetInt(m+"power",PlayerPrefs.GetInt("current_power",0));
		PlayerPrefs.SetInt(m+"speed",PlayerPrefs.GetInt("current_speed",0));
		PlayerPrefs.SetInt(m+"slurp",PlayerPrefs.GetInt("current_slurp",0));
		PlayerPrefs.SetInt(m+"armor",PlayerPrefs.GetInt("current_armor",0));
		PlayerPrefs.SetInt(m+"smarts",PlayerPrefs.GetInt("current_smarts",0));
		PlayerPrefs.SetInt(m+"shields",PlayerPrefs.GetInt("current_shields",0));
		PlayerPrefs.SetString(m+"secondary",PlayerPrefs.GetString("current_secondary","none"));
		PlayerPrefs.SetInt(m+"miningbeam",PlayerPrefs.GetInt("unlock_miningbeam",0));
		PlayerPrefs.SetInt(m+"missile",PlayerPrefs.GetInt("unlock_missile",0));
		PlayerPrefs.SetInt(m+"arcchain",PlayerPrefs.GetInt("unlock_arcchain",0));
		PlayerPrefs.SetInt(m+"cannon",PlayerPrefs.GetInt("unlock_cannon",0));
		PlayerPrefs.SetInt(m+"serpentine",PlayerPrefs.GetInt("unlock_serpentine",0));
		PlayerPrefs.SetInt(m+"satellites",PlayerPrefs.GetInt("unlock_satellites",0));
		PlayerPrefs.SetInt(m+"miningbeam_upgrade",PlayerPrefs.GetInt("current_miningbeam_upgrade",0));
		PlayerPrefs.SetInt(m+"missile_upgrade",PlayerPrefs.GetInt("current_missile_upgrade",0));
		PlayerPrefs.SetInt(m+"arcchain_upgrade",PlayerPrefs.GetInt("current_arcchain_upgrade",0));
		PlayerPrefs.SetInt(m+"cannon_upgrade",PlayerPrefs.GetInt("current_cannon_upgrade",0));
		PlayerPrefs.SetInt(m+"serpentine_upgrade",PlayerPrefs.GetInt("current_serpentine_upgrade",0));
		PlayerPrefs.SetInt(m+"satellites_upgrade",PlayerPrefs.GetInt("current_satellites_upgrade",0));
		PlayerPrefs.SetInt(m+"buff_smartpower",PlayerPrefs.GetInt("buff_smartpower",0));
		PlayerPrefs.SetInt(m+"buff_shieldrecharge",PlayerPrefs.GetInt("buff_shieldrecharge",0));
		PlayerPrefs.SetInt(m+"buff_turborecharge",PlayerPrefs.GetInt("buff_turborecharge",0));
		PlayerPrefs.SetInt(m+"buff_chaff",PlayerPrefs.GetInt("buff_chaff",0));
		PlayerPrefs.SetInt(m+"buff_tailgun",PlayerPrefs.GetInt("buff_tailgun",0));
	}
	
	public Color GetFogColor() {
		return fogColor;
	}
	
	public float GetFogIntensity() {
		return fogIntensity;
	}
	
	/// <summary>
	/// Passing null clears the warship. While one is set, planet levels spawn no planetoids.
	/// </summary>
	public void RegisterWarship(Gidrah g) {
		if (g == null) {
			Debug.Log("DEREGISTERED WARSHIP");
		} else {
			Debug.Log("REGISTERED WARSHIP "+(g.GetHashCode()));
		}
		warship = g;
	}
	
	public Gidrah GetWarship() {
		return warship;
	}
	
	/// <summary>
	/// Duel shows GAME OVER. Levels 1, 11, 21 and 31 show restart text; others show the continue
	/// count, with "CONTINUE" singular for exactly 1. Setting continuePaneOpen lets Update start
	/// polling the retry and quit buttons.
	/// </summary>
	public void OfferContinue() {
		if (Phases.gameMode == Phases.GAMEMODE_DUEL) {
			continuePane.transform.FindChild("Prompt1").GetComponent<TextMesh>().text = "GAME OVER";
		} else if (!continuePaneOpen) {
			if ((current_level != 1) && (current_level != 11) && (current_level != 21) && (current_level != 31)) {
				continuePane.transform.FindChild("Prompt1").GetComponent<TextMesh>().text = PlayerPrefs.GetInt("continues",0).ToString()+" CONTINUE"+((PlayerPrefs.GetInt("continues",0) == 1)? "" : "S")+" REMAINING";
			} else {
				if (current_level == 1) {
					continuePane.transform.FindChild("Prompt1").GetComponent<TextMesh>().text = "RESTART FROM START";
				} else {
					continuePane.transform.FindChild("Prompt1").GetComponent<TextMesh>().text = "CHECKPOINT RESTART IS AVAILABLE";
				}
			}
			continuePane.transform.FindChild("Prompt1").transform.localScale = new Vector3(0.15f,0.15f,0.15f);
		}
		continuePane.transform.FindChild("Prompt2").GetComponent<TextMesh>().text = "HAVE ANOTHER TRY!";
		continuePane.SetActive(true);
		continuePane.transform.localPosition = new Vector3(0,2f,2f);
		continuePaneOpen = true;
	}
	
	/// <summary>
	/// In campaign the buff is undone, and a continue is spent except on levels 1, 11, 21 and 31.
	/// Prefs are saved before the phase is reset, time is set back to normal speed and loadplay is
	/// loaded additively.
	/// </summary>
	public void RetryLevel() {
		if (Phases.gameMode == Phases.GAMEMODE_CAMPAIGN) {
			playerLogic.UndoBuff();
			if ((current_level != 1) && (current_level != 11) && (current_level != 21) && (current_level != 31)) {
				PlayerPrefs.SetInt("continues",PlayerPrefs.GetInt("continues",0)-1);
			}
			PlayerPrefs.Save();
		}

		Phases.SetPhase(Phases.PHASE_START_ZOOM);
		Time.timeScale = 1.0f;
		PlayerPrefs.SetInt("gameover",0);
		Application.LoadLevelAdditive("loadplay");
	}
	
	/// <summary>
	/// Ignored when the bloom option is off.
	/// </summary>
	public void SetShafts(Transform t, float f) {
		if (PlayerPrefs.GetInt("option_bloom",1) == 1) {
			sunShafts.sunTransform = t;
			sunShafts.sunShaftIntensity = f;
		}
	}
	
	/// <summary>
	/// Plays at most once per second, because grinderTick is set to 1 here and counted down to 0 in
	/// Update.
	/// </summary>
	public void PlayGrinderSound() {
		if (grinderTick == 0) {
			pcAudio.PlayOneShot(grinderSound);
			grinderTick = 1;
		}
	}
	
	public Camera GetMainCamera() {
		return Camera.main;
	}
	
	public Transform GetExplosionsNode() {
		return explosionsNode;
	}
	
	public Vector3 GetExplosionCameraOffset() {
		return explosionCameraOffset;
	}
}
