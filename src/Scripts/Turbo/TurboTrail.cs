/*
 * Shows a scrolling trail while the player's turbo is active during play. The trail fades in over
 * a tenth of a second and fades out over about three quarters of a second after turbo ends, and
 * then the renderer is disabled.
 */
using UnityEngine;

public class TurboTrail : MonoBehaviour {

	private Player playerLogic = null;
	private float alpha = 0;
	private Vector2 o = Vector2.zero;
	
	void Update ()
	{
		if (playerLogic == null) {
			playerLogic = GameObject.Find ("Player").GetComponent<Player> ();
		}
		if (Phases.phase == Phases.PHASE_PLAY && playerLogic.GetTurboActive ()) {
			GetComponent<Renderer>().enabled = true;
			// The three textures scroll at one, two and three times the main offset's rate.
			o = GetComponent<Renderer>().material.GetTextureOffset ("_MainTex");
			float offsetX = o.x;
			offsetX -= Time.deltaTime;
			// Wrapping keeps the offset above 1 and at most 2, e.g. 1.0 minus 0.02 becomes 1.98.
			while (offsetX <= 1f) {
				offsetX += 1f;
			}
			o.Set (offsetX, 0);
			GetComponent<Renderer>().material.SetTextureOffset ("_MainTex", o);
			o.Set (offsetX * 2, 0);
			GetComponent<Renderer>().material.SetTextureOffset ("_InterpolatorTex", o);
			o.Set (offsetX * 3, 0);
			GetComponent<Renderer>().material.SetTextureOffset ("_SecondaryTex", o);
			// Alpha is written before it is stepped, so the material shows the previous frame's
			// value.
			GetComponent<Renderer>().material.SetFloat ("_Alpha", alpha);
			alpha = Mathf.Min (1, alpha + 10 * Time.deltaTime);
		} else if (alpha > 0) {
			GetComponent<Renderer>().enabled = true;
			o = GetComponent<Renderer>().material.GetTextureOffset ("_MainTex");
			float offsetX = o.x;
			offsetX -= Time.deltaTime;
			while (offsetX <= 1f) {
				offsetX += 1f;
			}
			o.Set (offsetX, 0);
			GetComponent<Renderer>().material.SetTextureOffset ("_MainTex", o);
			o.Set (offsetX * 2, 0);
			GetComponent<Renderer>().material.SetTextureOffset ("_InterpolatorTex", o);
			o.Set (offsetX * 3, 0);
			GetComponent<Renderer>().material.SetTextureOffset ("_SecondaryTex", o);
			GetComponent<Renderer>().material.SetFloat ("_Alpha", alpha);
			// Fades out at 1.33 per second; once alpha reaches 0, the final branch hides the
			// renderer.
			alpha = Mathf.Max (0, alpha - 1.33f * Time.deltaTime);
		} else {
			GetComponent<Renderer>().enabled = false;
		}
	}

}
