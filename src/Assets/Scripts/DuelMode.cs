/*
 * Runs the duel game mode when the saved game_mode is duel. Once play begins it spawns one enemy
 * ace and watches it until it is gone or its health fraction reaches zero, then switches to the
 * duel victory phase. During that phase the player can fire staged shots at a tumbling hull that a
 * spring force holds near its spawn point, and DollHit knocks the hull about and shows a hit
 * effect. When Phases reports the victory phase over, the player's GameOver is called once.
 */
using UnityEngine;

public class DuelMode : MonoBehaviour {
	// the enemy ace: a gidrah whose patternPrefab carries BaronPattern
	public GameObject acePrefab;
	// the beaten ace's hull, knocked about by the victory shots (Rigidbody and Collider)
	public GameObject dollPrefab;
	// the victory shots (Rigidbody, Collider and StagedBullet)
	public GameObject stagedBulletPrefab;
	public Transform hitPrefab;
	public float victoryDuration = 6f;
	public float shotInterval = 0.15f;
	public float shotSpeed = 40f;
	public float knockForce = 100f;

	private Transform player;
	private Player playerLogic;
	private PlayerCamera cameraLogic;
	private Transform bulletsNode;
	private Gidrah ace;
	private bool aceLaunched;
	private bool beaten;
	private bool leaving;
	private Quaternion aceRotation = Quaternion.identity;
	private GameObject doll;
	private Vector3 dollAnchor;
	private float fireTick;
	private Vector3 vec3 = Vector3.zero;

	// Use this for initialization
	void Start () {
		if (PlayerPrefs.GetString("game_mode","campaign") != "duel") {
			// Disabled in any other mode, so Update and FixedUpdate never run and the lookups
			// below are skipped.
			enabled = false;
			return;
		}
		Phases.homeStretch = false;
		Phases.weaponLag = 1f;

		player = GameObject.Find("Player").transform;
		playerLogic = player.GetComponent<Player>();
		cameraLogic = GameObject.Find("Main Camera").GetComponent<PlayerCamera>();
		bulletsNode = GameObject.Find("Bullets").transform;
	}
	
	// Update is called once per frame
	void Update () {
		if (Phases.phase == Phases.PHASE_PLAY) {
			// LaunchAce sets aceLaunched even without a prefab, so it runs once; with no acePrefab
			// the watch below never starts.
			if (!aceLaunched) {
				LaunchAce();
			} else if (!beaten && acePrefab != null) {
				if (ace == null) {
					// shot down and already gone
					Victory();
				} else if (ace.GetPattern() != null) {
					aceRotation = ace.transform.rotation;
					// Health can reach zero before the object is gone; beaten, set in Victory,
					// stops a second call.
					if (ace.GetHealthFraction() <= 0) {
						Victory();
					}
				}
			}
		} else if (Phases.phase == Phases.PHASE_END_DUELVICTORY) {
			// Rate limit: the tick counts down every frame, and a held fire input at or below zero
			// shoots and resets it, so 0.15 gives about 6 or 7 shots a second.
			fireTick -= Time.deltaTime;
			if (fireTick <= 0 && IsFirePressed()) {
				fireTick = shotInterval;
				FireAtDoll();
			}
			// leaving makes GameOver happen only once.
			if (Phases.phaseOver && !leaving) {
				leaving = true;
				playerLogic.GameOver();
			}
		}
	}

	void FixedUpdate () {
		// a loose tether keeps the knocked-about hull in front of the victory camera
		if (doll != null) {
			Rigidbody body = doll.GetComponent<Rigidbody>();
			// Damped spring: 4 per unit of offset toward dollAnchor and 2 per unit of velocity
			// against motion, both times mass, so 1 unit off at rest accelerates at 4 toward the
			// anchor.
			body.AddForce(((dollAnchor - doll.transform.position) * 4f - body.velocity * 2f) * body.mass);
		}
	}

	void LaunchAce () {
		aceLaunched = true;
		if (acePrefab == null) {
			Debug.Log("DUEL CONFIG ERROR: no ace");
			return;
		}
		GameObject go = Instantiate(acePrefab);
		go.transform.parent = GameObject.Find("Gidrahs").transform;
		// ace stays null if the prefab has no Gidrah, which Update then treats as already shot
		// down.
		ace = go.GetComponent<Gidrah>();
	}

	void Victory () {
		beaten = true;
		Phases.SetPhase(Phases.PHASE_END_DUELVICTORY, victoryDuration);
		cameraLogic.SetAlertText("ENEMY ACE DEFEATED");
		if (Cheevo.Progress(Cheevo.DUEL)) {
			Cheevo.Notify(Cheevo.DUEL);
		}

		// the beaten hull tumbles in front of the player, where the victory camera looks
		if (dollPrefab != null) {
			// 10 units ahead of the player; FixedUpdate also pulls the hull back toward this
			// point.
			dollAnchor = player.position + 10f * player.forward;
			doll = (GameObject)Instantiate(dollPrefab, dollAnchor, aceRotation);
			vec3.Set(-1 + 2 * Random.value, -1 + 2 * Random.value, -1 + 2 * Random.value);
			doll.GetComponent<Rigidbody>().AddTorque(vec3 * 50f);
			cameraLogic.SetShafts(doll.transform, 4f);
		}
	}

	bool IsFirePressed () {
		InControl.InputDevice device = InControl.InputManager.ActiveDevice;
		float fx = device.RightStickX;
		float fz = device.RightStickY;
		// Any source counts: Controls, left mouse, Action1, or any right-stick deflection.
		return Controls.IsFirePressed() | Input.GetMouseButton(0) | device.Action1 | fx != 0 | fz != 0;
	}

	void FireAtDoll () {
		if (stagedBulletPrefab == null) {
			return;
		}
		if (doll != null) {
			// Aims at the hull, or straight ahead when there is no hull.
			vec3 = doll.transform.position - player.position;
		} else {
			vec3 = player.forward;
		}
		vec3.Normalize();
		// start clear of the player's own hull
		GameObject shot = (GameObject)Instantiate(stagedBulletPrefab, player.position + 2f * vec3, Quaternion.LookRotation(vec3));
		shot.transform.parent = bulletsNode;
		shot.GetComponent<Rigidbody>().velocity = vec3 * shotSpeed;
	}

	public void DollHit (Vector3 p) {
		if (doll == null) {
			return;
		}
		Rigidbody body = doll.GetComponent<Rigidbody>();
		// Explosion force scaled by mass within a radius of 5 of the hit, plus a random spin of a
		// tenth of knockForce.
		body.AddExplosionForce(knockForce * body.mass, p, 5f);
		vec3.Set(-1 + 2 * Random.value, -1 + 2 * Random.value, -1 + 2 * Random.value);
		body.AddTorque(vec3 * knockForce * 0.1f);
		if (hitPrefab != null) {
			Transform hit = (Transform)Instantiate(hitPrefab, p, Quaternion.identity);
			Destroy(hit.gameObject, 2);
		}
	}
}
