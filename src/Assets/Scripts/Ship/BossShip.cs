/*
 * After Begin, mirrors a warship's health on the player camera's alert bar, moving the shown
 * fraction toward the real one by at most one unit per second. When the ship is destroyed, it
 * clears the alert text and the warship registration.
 */
using UnityEngine;

public class BossShip:MonoBehaviour {

	private PlayerCamera cameraLogic;
	private Gidrah gidrahLogic;
	private float targetValue = 0;
	private float displayValue = 0;
	private bool began = false;

	void Update () {
		// The references are filled one per frame, the camera first and then the Gidrah, and
		// health is tracked only after both are set.
		if (cameraLogic == null) {
			cameraLogic = GameObject.Find("Main Camera").GetComponent<PlayerCamera>();
		} else if (gidrahLogic == null) {
			gidrahLogic = gameObject.GetComponent<Gidrah>();
		} else if (began) {
			targetValue = gidrahLogic.GetHealthFraction();
			if (displayValue < targetValue) {
				displayValue = Mathf.Min(targetValue, displayValue + Time.deltaTime);
				cameraLogic.SetAlertHealth(displayValue);
			} else if (displayValue > targetValue) {
				displayValue = Mathf.Max(targetValue, displayValue - Time.deltaTime);
				cameraLogic.SetAlertHealth(displayValue);
			}
		}
	}

	public void Begin() {
		began = true;
		cameraLogic = GameObject.Find("Main Camera").GetComponent<PlayerCamera>();
		cameraLogic.SetAlertText("INCOMING WARSHIP");
		cameraLogic.RegisterWarship(gidrahLogic);
	}

	void OnDestroy () {
		if (cameraLogic != null) {
			cameraLogic.ClearAlertText();
			cameraLogic.RegisterWarship(null);
		}
	}
	
}
