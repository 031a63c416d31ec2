/*
 * Moves a crosshair object under the front camera from mouse motion, and decides about once a
 * second whether the mouse or a controller is in use. Setup reads PlayerPrefs and checks which
 * devices are present, then sets the disabled and always flags. Update keeps the cursor locked and
 * finds the player and camera when they are missing. It builds an activity score, moveCount, from
 * the input; while mouse mode is on, it moves a clamped screen position and places the crosshair
 * at that point. The static fields publish that position, the viewport point, the mouse mode flag
 * and the raw and screen-scaled deltas for other code to read.
 */
using UnityEngine;
using InControl;

public class Crosshair : MonoBehaviour {
	public static readonly float SENSITIVITY_FACTOR = 1.25f;
	public static bool usingMouse = false;
	public static Vector2 mousePosition = new Vector2(0, 0);
	public static Vector2 mouseViewportPoint = new Vector2(0, 0);
	public static Vector2 mouseDelta = new Vector2 (0, 0);
	public static Vector2 scaledMouseDelta = new Vector2 (0, 0);

	bool state;

	Camera frontCamera;

	float lastX;
	float lastY;
	float testTick;
	float moveCount;
	GameObject player;
	Player playerLogic;
	Vector2 pos;
	Vector2 vec2 = Vector2.zero;
	Vector3 vec3 = Vector3.zero;

	bool disabled;
	bool always;
	bool setup;
	float sensitivity = 10.0f;

	void Start () {
		Screen.lockCursor = true;
		GetComponent<Renderer> ().enabled = false;
		Setup ();
		setup = true;
	}

	void Setup() {
		string levelname = Application.loadedLevelName;

		if (PlayerPrefs.GetInt ("DisableMouse", 0) == 1) {
			disabled = true;
		}
		if (PlayerPrefs.GetInt ("DisableController", 0) == 1) {
			always = true;
			Debug.Log ("Config disable_controller is set. Forcing crosshair on [" + levelname + "]");
		}

		frontCamera = GameObject.Find ("Front Camera").GetComponent<Camera> ();

		pos = new Vector2 (Screen.width/2, Screen.height/2);

		state = Input.mousePresent;

		if (InputManager.Devices.Count == 0) {
			always = true;
			Debug.Log ("No controller detected. Forcing crosshair on [" + levelname + "]");
		}

		if (!Input.mousePresent) {
			disabled = true;
			Debug.Log ("No mouse detected. Disabling crosshair [" + levelname + "]");
		}

		// The stored preference is scaled, so the default of 10 gives 12.5 pixels of crosshair
		// travel per unit of mouse axis.
		sensitivity = PlayerPrefs.GetFloat("MouseSensitivity", 10.0f) * SENSITIVITY_FACTOR;
		Debug.Log ("Mouse sensitivity: " + sensitivity);
		GetComponent<Renderer> ().enabled = !disabled;
	}

	void Update () {
		if (!Screen.lockCursor) {
			Screen.lockCursor = true;
		}

		if (disabled) {
			return;
		}

		if (player == null) {
			player = GameObject.Find ("Player");
			if (player != null) {
				playerLogic = player.GetComponent<Player> ();
			}
		}

		if (frontCamera == null) {
			frontCamera = GameObject.Find ("Front Camera").GetComponent<Camera> ();
		}

		// The crosshair is attached to the front camera once, so the local rotation set below is
		// relative to that camera.
		if (transform.parent == null) {
			transform.parent = frontCamera.transform;
			transform.localPosition = Vector3.zero;
		}

		InputDevice device = InputManager.ActiveDevice;

		bool enableCrosshair = false;

		if (always) {
			enableCrosshair = true;
		} else if (!disabled) {
			if (Phases.phase == Phases.PHASE_PLAY) {
				enableCrosshair = true;
			}
			else if (Phases.phase == Phases.PHASE_DEAD) {
				enableCrosshair = true;
			}
			else if (Phases.phase == Phases.PHASE_TITLE) {
				enableCrosshair = true;
			}
			else if (Phases.phase == Phases.PHASE_SHOP) {
				enableCrosshair = true;	
			}
			else if (Phases.phase == Phases.PHASE_NAME) {
				enableCrosshair = true;
			}
			else if (PauseMode.paused) {
				enableCrosshair = true;
			}
		}

		float deltaTime = PauseMode.paused ? PauseMode.deltaTime : Time.deltaTime;

		if (enableCrosshair) {
			float x = Input.GetAxis ("mouse x");
			float y = Input.GetAxis ("mouse y");

			// Any controller stick or button input resets the score to zero. Mouse buttons add 10
			// per frame, and a changed mouse axis adds 10 per second. With no input the score
			// decays by one per second and is clamped into 0..5; the other branches do not clamp
			// it.
			if (InputManager.ActiveDevice.Direction.X != 0f || InputManager.ActiveDevice.Direction.Y != 0f) {
				moveCount = 0f;
			} else if (InputManager.ActiveDevice.RightStickX != 0f || InputManager.ActiveDevice.RightStickY != 0f) {
				moveCount = 0f;
			} else if (InputManager.ActiveDevice.AnyButton.IsPressed) {
				moveCount = 0f;
			} else if (Input.GetMouseButton(0) || Input.GetMouseButton(1)) {
				moveCount += 10f;
			} else if (x != lastX || y != lastY) {
				lastX = x;
				lastY = y;
				moveCount += 10f * deltaTime;
			}
			else {
				moveCount = Mathf.Max (0f, Mathf.Min (5f, moveCount - deltaTime));
			}


			if (PauseMode.paused) {
				testTick -= PauseMode.deltaTime;
			} else {
				testTick -= Time.deltaTime;
			}
			if (always) {
				state = true;
				usingMouse = true;
			}else if (testTick <= 0f) {
				if (moveCount > 0.2f) {
					state = true;
					usingMouse = state;
				} else if (moveCount < 0.1f) {
					state = false;
					usingMouse = state;
				}
				testTick = 1f;
			}

			if (state) {
				mouseDelta.Set (x, y);
				scaledMouseDelta.Set (mouseDelta.x / Screen.width, mouseDelta.y / Screen.height);

				// The position builds up from the axis deltas and is clamped to the screen, e.g. x
				// 400 with sensitivity 12.5 and an axis of 2 gives 425.
				pos.Set (Mathf.Max (0f, Mathf.Min (Screen.width, pos.x + sensitivity * x)), Mathf.Max (0f, Mathf.Min (Screen.height, pos.y + sensitivity * y)));
				vec3.Set (pos.x, pos.y, 1f);

				mousePosition = pos;
				mouseViewportPoint = frontCamera.ScreenToViewportPoint (pos);
				vec3 = frontCamera.ScreenToWorldPoint (vec3);
				// A crosshair that actually moved adds 1 to the score, which helps keep mouse mode
				// on.
				if (!transform.position.Equals (vec3)) {
					moveCount++;
				}
				transform.position = vec3;
				transform.localRotation = Quaternion.LookRotation (Vector3.forward, Vector3.up);

				GetComponent<Renderer> ().enabled = true;

			} else {
				GetComponent<Renderer>().enabled = false;
			}
		}else{
			GetComponent<Renderer>().enabled = false;
		}


	}

	/// <summary>
	/// Starts at the screen centre and changes only while mouse mode is on.
	/// </summary>
	public Vector2 GetMousePosition() {
		return pos;
	}
}
