/*
 * On Start, sets its renderer's main texture to the caption matching Phases.levelType; any other
 * level type leaves the material unchanged.
 */
using UnityEngine;

public class CounterCaption : MonoBehaviour {

	public Texture asteroidLevelCaption;
	public Texture planetLevelCaption;
	public Texture saucerLevelCaption;

	// Use this for initialization
	void Start () {
		if (Phases.levelType == Phases.LEVEL_TYPE_ASTEROIDS) {
			GetComponent<Renderer>().material.SetTexture("_MainTex", asteroidLevelCaption);
		} else if (Phases.levelType == Phases.LEVEL_TYPE_PLANET) {
			GetComponent<Renderer>().material.SetTexture("_MainTex", planetLevelCaption);
		} else if (Phases.levelType == Phases.LEVEL_TYPE_SAUCER) {
			GetComponent<Renderer>().material.SetTexture("_MainTex", saucerLevelCaption);
		}
	}
}
