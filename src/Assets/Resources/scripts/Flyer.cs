/*
 * Runs a level's intro card as a four-mode state machine stepped by Update. DoFlyer fills the
 * three texts and starts the entry, which slides the card in from offScreenOffset while fading it
 * up; the card then holds for holdTime seconds, slides and fades back out, and blanks its texts.
 * The static instance is the last Flyer to wake, and Setup does its work once, from whichever of
 * Start or Show comes first, so a card shown before Start still gets its positions and texts.
 */
using UnityEngine;

public class Flyer : MonoBehaviour {
	
	// the level's intro card: slides in with its three lines, holds, then slides away
	
	private static int MODE_IDLE = 0;
	private static int MODE_ENTER = 1;
	private static int MODE_WAIT = 2;
	private static int MODE_EXIT = 3;
	
	private static Flyer instance;
	
	public float holdTime = 3f;
	public Vector3 offScreenOffset = new Vector3(-10f, 0f, 0f);
	
	private int mode = MODE_IDLE;
	private float tick;
	private bool ready;
	
	private Vector3 onScreenPos;
	private Vector3 offScreenPos;
	
	private TextMesh titleText;
	private TextMesh objectiveText;
	private TextMesh detailText;
	
	void Awake() {
		instance = this;
	}
	
	void Start() {
		Setup();
	}
	
	void Setup() {
		if (ready) {
			return;
		}
		ready = true;
		// The position set in the scene is taken as the on-screen spot, and it is captured only
		// once, before the card is moved away.
		onScreenPos = transform.localPosition;
		offScreenPos = onScreenPos + offScreenOffset;
		titleText = FindText("FlyerTitle");
		objectiveText = FindText("FlyerObjective");
		detailText = FindText("FlyerDetail");
		SetText(titleText, string.Empty);
		SetText(objectiveText, string.Empty);
		SetText(detailText, string.Empty);
		SetAlpha(0f);
		transform.localPosition = offScreenPos;
	}
	
	void Update() {
		if (mode == MODE_IDLE) {
			
		} else if (mode == MODE_ENTER) {
			// The entry lasts half a second, and SmoothStep eases both the start and the end of
			// the slide.
			tick = Mathf.Min(1f, tick + Time.deltaTime * 2f);
			float xp = Mathf.SmoothStep(0f, 1f, tick);
			transform.localPosition = Vector3.Lerp(offScreenPos, onScreenPos, xp);
			SetAlpha(xp);
			if (tick >= 1f) {
				tick = 0f;
				mode = MODE_WAIT;
			}
		} else if (mode == MODE_WAIT) {
			tick += Time.deltaTime;
			if (tick >= holdTime) {
				tick = 0f;
				mode = MODE_EXIT;
			}
		} else if (mode == MODE_EXIT) {
			tick = Mathf.Min(1f, tick + Time.deltaTime * 2f);
			// Running SmoothStep from 1 to 0 between the same Lerp endpoints plays the entry
			// backwards.
			float xp = Mathf.SmoothStep(1f, 0f, tick);
			transform.localPosition = Vector3.Lerp(offScreenPos, onScreenPos, xp);
			SetAlpha(xp);
			if (tick >= 1f) {
				tick = 0f;
				mode = MODE_IDLE;
				SetText(titleText, string.Empty);
				SetText(objectiveText, string.Empty);
				SetText(detailText, string.Empty);
			}
		}
	}
	
	void Show(string title, string objective, string detail) {
		Setup();
		SetText(titleText, title);
		SetText(objectiveText, objective);
		SetText(detailText, detail);
		SetAlpha(0f);
		transform.localPosition = offScreenPos;
		tick = 0f;
		mode = MODE_ENTER;
	}
	
	public static void DoFlyer(string title, string objective, string detail) {
		if (instance != null) {
			instance.Show(title, objective, detail);
		}
	}
	
	TextMesh FindText(string n) {
		Transform t = transform.Find(n);
		if (t == null) {
			return null;
		}
		return t.GetComponent<TextMesh>();
	}
	
	void SetText(TextMesh tm, string s) {
		if (tm != null) {
			tm.text = s;
		}
	}
	
	void SetAlpha(float a) {
		SetAlpha(titleText, Color.white, a);
		SetAlpha(objectiveText, Color.yellow, a);
		SetAlpha(detailText, Color.white, a);
	}
	
	void SetAlpha(TextMesh tm, Color col, float a) {
		if (tm != null) {
			col.a = a;
			tm.color = col;
		}
	}
}
