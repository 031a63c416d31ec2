/*
 * Draws the player's turbo recharge as an arc on a LineRenderer. The arc is hidden when the player
 * has no turbo length or while turbo is active.
 */
using UnityEngine;

public class TurboMeter : MonoBehaviour
{
	
	private Player playerLogic = null;
	private LineRenderer line;
	private Vector3 v = Vector3.zero;
	
	void Update ()
	{
		if (playerLogic == null) {
			playerLogic = GameObject.Find ("Player").GetComponent<Player> ();
			line = gameObject.GetComponent<LineRenderer> ();
		}
		float turboLen = playerLogic.GetTurboLength ();
		if (turboLen == 0) {
			line.GetComponent<Renderer> ().enabled = false;
		} else {
			if (playerLogic.GetTurboActive ()) {
				line.GetComponent<Renderer> ().enabled = false;
			} else {
				float frac = 1 - playerLogic.GetTurboMeter ();
				line.GetComponent<Renderer> ().enabled = true;
				// Up to 31 vertices 12 degrees apart on the unit circle, clockwise from the top;
				// 31 vertices close the circle. A fraction of 0.5 gives 15 vertices spanning 168
				// degrees.
				float meter = Mathf.FloorToInt (frac * 31);
				float inc = 2 * Mathf.PI / 30;
				int p = 0;
				float ang = 0;
				line.SetVertexCount (Mathf.FloorToInt (meter));
				while (meter-- > 0) {
					v.Set (Mathf.Sin (ang), Mathf.Cos (ang), 0);
					line.SetPosition (p, v);
					ang -= inc;
					p++;
				}
			}
		}
	}
	
}
