/*
 * Animates a UFO's spinning core and lamps each frame. Spin speed is scaled by its Gidrah's health
 * fraction, and a top lamp grows and brightens as its pattern's fire delay runs down.
 */
using UnityEngine;

public class UFO : MonoBehaviour
{
	
	private Transform lampA1, lampA2, lampB1, lampB2, core;
	private GameObject topLamp;
	private float lampA1angle = 0, lampA2angle = 0, lampB1angle = 0, lampB2angle = 0;
	private float coreAngle = 0, varyAngle = 0, spinAngle = 0;
	private Gidrah gidrah;
	
	void Start () {
		gidrah = gameObject.GetComponent<Gidrah>();
	}
	
	void Update ()
	{
		// Without a Gidrah the spin runs at full rate and the top lamp is left alone.
		float x = gidrah == null ? 1 : gidrah.GetHealthFraction();
		spinAngle += Time.deltaTime * 720 * x;
		// Child parts are looked up once, on the first Update.
		if (core == null) {
			core = transform.Find ("Core");
			lampA1 = transform.Find ("LampA1");
			lampA2 = transform.Find ("LampA2");
			lampB1 = transform.Find ("LampB1");
			lampB2 = transform.Find ("LampB2");
			topLamp = transform.Find ("TopLamp").gameObject;
		}
		// vary swings between -1 and 1, so the A lamps and B lamps rock back and forth in opposite
		// directions on top of the shared spin.
		float vary = Mathf.Sin (varyAngle);
		varyAngle += Time.deltaTime * 8;
		lampA1angle += vary * 360 * Time.deltaTime;
		lampA2angle += vary * 360 * Time.deltaTime;
		lampB1angle += vary * -360 * Time.deltaTime;
		lampB2angle += vary * -360 * Time.deltaTime;
		coreAngle -= 1540 * x * Time.deltaTime;
		core.localRotation = Quaternion.Euler (0, coreAngle, 0);
		lampA1.localRotation = Quaternion.Euler (90, spinAngle + lampA1angle, 0);
		lampA2.localRotation = Quaternion.Euler (90, spinAngle + lampA2angle, 0);
		lampB1.localRotation = Quaternion.Euler (90, spinAngle + lampB1angle, 0);
		lampB2.localRotation = Quaternion.Euler (90, spinAngle + lampB2angle, 0);
		if (gidrah != null) {
			x = 1 - gidrah.GetPattern().GetFireDelayFraction();
			// Squaring keeps the lamp small until the shot is close: at fraction 0.5, x is 0.25,
			// giving alpha 0.125 and scale 0.125.
			x *= x;
			topLamp.GetComponent<Renderer>().material.SetColor ("_TintColor", new Color (0, 1, 0, 0.5f * x));
			topLamp.transform.localScale = Vector3.one * 0.5f * x;
		}
	}
}
