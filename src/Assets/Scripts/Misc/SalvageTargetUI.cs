/*
 * Slides a text label from off-screen (x -10) to on-screen, holds it about four seconds, then
 * slides it back. The static mode and label fields are set from outside and drive it. tick runs
 * 1→0 over one second on entry and 0→1 on exit, and Lerp(onScreenPos, offScreenPos, tick) turns it
 * into a position.
 */
using UnityEngine;

public class SalvageTargetUI : MonoBehaviour {
	
	public static int MODE_IDLE = 0;
	public static int MODE_ENTER = 1;
	public static int MODE_WAIT = 2;
	public static int MODE_EXIT = 3;
	
	public static int mode = MODE_IDLE;
	public static int oldMode = MODE_IDLE;
	public static string label;
	
	TextMesh mesh;
	float tick = 1;
	float delay = 4;
	Vector3 offScreenPos = new Vector3(-10, 0, 2);
	Vector3 onScreenPos = new Vector3(0, 0, 2);
	
	void Start () {
		// Outside campaign mode the object is removed; Destroy takes effect after this frame, so
		// the rest of Start still runs.
		if(Phases.gameMode != Phases.GAMEMODE_CAMPAIGN) Destroy(gameObject);
		mesh = (TextMesh)GetComponentInChildren(typeof(TextMesh));
		transform.position = offScreenPos;
	}
	
	void Update () {
		if(oldMode != MODE_IDLE) {
			oldMode = MODE_IDLE;
		}
		if(mode == MODE_IDLE) {
			delay = 4;
			return;
		}
		if(mode == MODE_ENTER) {
			if(oldMode == MODE_IDLE) mesh.text = label;
			tick -= Time.deltaTime*1.0f;
			transform.localPosition = Vector3.Lerp(onScreenPos, offScreenPos, tick);
			if(tick <= 0) {
				tick = 0;
				mode = MODE_WAIT;
			}
		} else if(mode == MODE_WAIT) {
			delay -= Time.deltaTime;
			if(delay < 0) mode = MODE_EXIT;
		} else if(mode == MODE_EXIT) {
			tick += Time.deltaTime*1.0f;
			transform.localPosition = Vector3.Lerp(onScreenPos, offScreenPos, tick);
			if(tick >= 1) mode = MODE_IDLE;
		}
	}
}
