/*
 * Shows the caption material for the saved difficulty: the hardcore flag takes precedence over
 * casual, and with neither set the plain score caption is used.
 */
using UnityEngine;

public class ScoreCaption : MonoBehaviour {
	
	public Material scoreCaption;
	public Material casualCaption;
	public Material hardcoreCaption;
	
	// Use this for initialization
	void Start () {
		if(PlayerPrefs.GetInt("hardcore") == 1) {
			GetComponent<Renderer>().material = hardcoreCaption;
		} else if(PlayerPrefs.GetInt("casual") == 1) {
			GetComponent<Renderer>().material = casualCaption;
		} else {
			GetComponent<Renderer>().material = scoreCaption;
		}
	}
}
