/*
 * Runs a blast effect during the home stretch. While the phase is play, a scrolling shock texture
 * and a far shade fade in, and penetrator prefabs are launched at a shrinking interval with
 * growing force; in any other phase the shading fades out. A wave mesh grows and restarts
 * throughout. Start picks one random heading and applies it to the parent, the scroll quad and the
 * penetrator node, so launches line up with the scroll.
 */
using UnityEngine;

public class BlastLight:MonoBehaviour {

	public Transform penetratorPrefab;
	
	private Transform shockwave;
	private Transform penetratorNode;
	private AudioSource waveSound;
	private Renderer shockScroll;
	private float scrollAlpha = 0;
	private Color fade;
	private Color tint;
	private Renderer farShade;
	private Light myLight;
	/// <summary>
	/// launchTick counts down to the next launch, and launchDelay shrinks by 0.2 after each launch
	/// down to 0.1 seconds, giving intervals of 2, 1.8, 1.6 and so on, plus up to 0.1 of random
	/// extra.
	/// </summary>
	private float launchTick = 1f;
	private float launchDelay = 2;

	private float waveScale = 1f;
	private float waveRate = 1f;
	private float scrollSpeed = 1f;
	private Vector2 vec2 = Vector2.zero;
	private float forceScale = 1;

	void Start () {
		float rot = Random.value * 360f;
		shockwave = transform.Find("BlastWave");
		penetratorNode = GameObject.Find("Penetrators").transform;
		waveSound = gameObject.GetComponentInChildren<AudioSource>();
		shockScroll = GameObject.Find("ShockScroll").GetComponent<Renderer>();
		farShade = GameObject.Find("FarShade").GetComponent<Renderer>();
		farShade.GetComponent<Renderer>().enabled = false;
		fade = Color.gray;
		tint = farShade.material.GetColor("_TintColor");
		myLight = gameObject.GetComponent<Light>();
		myLight.enabled = false;
		transform.parent.localRotation = Quaternion.Euler(0, rot, 0);
		shockScroll.transform.localRotation = Quaternion.Euler(0, 0, (rot + 90));
		penetratorNode.transform.localRotation = Quaternion.Euler(0, rot, 0);
	}
	
	void Update () {
		if (!Phases.homeStretch) return;
		myLight.enabled = myLight.intensity > 0;
		// Whenever the wave sound is not playing it is started again and both renderers are
		// switched on, so the first home-stretch frame reveals them.
		if (!waveSound.isPlaying) {
			waveSound.Play();
			shockScroll.enabled = true;
			farShade.enabled = true;
		}
		// dual fade/intensify states
		if (Phases.phase == Phases.PHASE_PLAY) {
			scrollAlpha = Mathf.Min(0.05f, scrollAlpha + 0.003f * Time.deltaTime);
			scrollSpeed = Mathf.Min(5f, scrollSpeed + 0.1f * Time.deltaTime);
			fade.a = scrollAlpha;
			tint.a = Mathf.Min(0.0625f, tint.a + Time.deltaTime * 0.01f);
			launchTick -= Time.deltaTime;
			if (launchTick <= 0) {
				launchTick = launchDelay + 0.1f * Random.value;
				launchDelay = Mathf.Max(0.1f, launchDelay - 0.2f);
				// The node holds at most 50 penetrators. A launch that falls due beyond that count
				// is skipped, but the timer still resets.
				if (penetratorNode.childCount < 50) {
					Transform penetrator = Instantiate(penetratorPrefab);
					penetrator.transform.parent = penetratorNode;
					// The spawn point lies in a 50 by 50 square starting 25 left and 75 back of
					// the parent's local position. For example, random values of 0.5 for both axes
					// give 0 right and 50 back.
					penetrator.transform.localPosition = (transform.parent.localPosition - (25 * Vector3.right + 75 * Vector3.forward) + 50 * Random.value * Vector3.right + 50 * Random.value * Vector3.forward);
					penetrator.GetComponent<Rigidbody>().AddForce(penetratorNode.transform.forward * 30000 * forceScale);
					penetrator.GetComponent<Rigidbody>().AddForce(penetratorNode.transform.right * -5000 * forceScale + penetratorNode.transform.right * Random.value * 10000 * forceScale);
				}
			}
			forceScale = Mathf.Min(3f, forceScale + Time.deltaTime * 0.025f);
		} else {
			scrollAlpha = Mathf.Max(0f, scrollAlpha - Time.deltaTime);
			fade.a = Mathf.Max(0f, fade.a - Time.deltaTime);
			tint.a = Mathf.Max(0, tint.a - Time.deltaTime);
		}
		vec2 = shockScroll.material.GetTextureOffset("_MainTex");
		vec2.Set(vec2.x + scrollSpeed * Time.deltaTime, 0);
		shockScroll.material.SetTextureOffset("_MainTex", vec2);
		shockScroll.material.SetColor("_TintColor", fade);
		farShade.material.SetColor("_TintColor", tint);
		shockwave.localScale = Vector3.one * waveScale;
		// Lerping toward 3.33 times the current scale grows the wave by about 2.33 times deltaTime
		// times waveRate each frame. Once the scale passes 1000 it resets to 1, and each later
		// cycle runs 5% faster, up to a rate of 3.33.
		waveScale = Mathf.Lerp(waveScale, waveScale * 3.33f, Time.deltaTime * waveRate);
		if (waveScale > 1000) {
			waveScale = 1f;
			waveRate = Mathf.Min(3.33f, waveRate * 1.05f);
		}
			
	}
}
