/*
 * Shows a two-line bonus banner through one static instance. Enact sets the text and moves the
 * panel on screen. Update then scales and fades the text and shade in over 0.8 seconds, holds them
 * for 1.75 seconds, fades them out over 1 second and parks the panel off screen. Start must have
 * run before Enact, because Start stores the instance.
 */
using UnityEngine;

public class BonusUI:MonoBehaviour {

	private static int MODE_IDLE = 0;
	private static int MODE_ENTER = 1;
	private static int MODE_WAIT = 2;
	private static int MODE_EXIT = 3;
	private static int MODE_HIDE = 4;

	/// <summary>
	/// Set in Start, so the last BonusUI to start becomes the target of Enact.
	/// </summary>
	private static BonusUI instance;

	public AudioClip bonusSound;

	private int mode = MODE_HIDE;
	private float tick = 0f;

	private Vector3 onScreenPos = new Vector3(0, 0, 2);
	private Vector3 offScreenPos = new Vector3(0, 5, 2);

	private Transform scaler;
	
	private TextMesh large;
	private TextMesh small;
	private Renderer shade;
	private ParticleSystem parts;

	private Color largeColor;
	private Color smallColor;
	private Color shadeColor;
	
	void Start () {
		instance = this;
		scaler = transform.Find("SMUIScaler");
		large = scaler.Find("SMLarge").GetComponent<TextMesh>();
		small = scaler.Find("SMSmall").GetComponent<TextMesh>();
		shade = transform.Find("SMUIShade").GetComponent<Renderer>();
		parts = transform.Find("SMParticles").GetComponent<ParticleSystem>();
		largeColor = Color.white;
		smallColor = Color.yellow;
		shadeColor = shade.material.GetColor("_TintColor");
	}

	void Update () {
		
		if (mode == MODE_IDLE) {
			
		} else if (mode == MODE_ENTER) {
			float xp = Mathf.SmoothStep(0f, 1f, tick);
			scaler.localScale = Vector3.one * xp;
			largeColor.a = xp;
			large.color = largeColor;
			smallColor.a = xp;
			small.color = smallColor;
			shadeColor.a = xp;
			shade.material.SetColor("_TintColor", shadeColor);
			
			tick += Time.deltaTime * 1.25f;
			if (tick >= 1f) {
				// The sound and particles play once, when the banner is fully shown.
				GetComponent<AudioSource>().Play();
				parts.Play();
				tick = 0f;
				mode = MODE_WAIT;
			}
		} else if (mode == MODE_WAIT) {
			tick += Time.deltaTime;
			if (tick >= 1.75f) {
				tick = 0f;
				mode = MODE_EXIT;
			}
		} else if (mode == MODE_EXIT) {
			float xp = Mathf.SmoothStep(1f, 0f, tick);
			scaler.localScale = Vector3.one * xp;
			largeColor.a = xp;
			large.color = largeColor;
			smallColor.a = xp;
			small.color = smallColor;
			shadeColor.a = xp;
			shade.material.SetColor("_TintColor", shadeColor);
			
			tick += Time.deltaTime;
			if (tick >= 1f) {
				tick = 0f;
				mode = MODE_HIDE;
			}
		} else if (mode == MODE_HIDE) {
			// The hide state lasts one frame: it moves the panel off screen and switches to idle,
			// which does nothing until SetText is called.
			mode = MODE_IDLE;
			transform.localPosition = offScreenPos;
		}
	}
	
	public void SetText(string largeText, string smallText) {
		large.text = largeText;
		small.text = smallText;
		// tick is not reset here, so a call made during wait or exit enters with the tick that
		// state left behind.
		mode = MODE_ENTER;
		transform.localPosition = onScreenPos;
	}

	public static void Enact(string largeText, string smallText) {
		instance.SetText(largeText, smallText);
	}

}
