/*
 * Turns the object continuously about a random axis chosen at start, until the game phase first
 * reaches PHASE_DEAD; after that it stays still.
 */
using UnityEngine;

public class TumbleRandomly : MonoBehaviour {

	private Quaternion turn;
	private bool dead = false;

	// Use this for initialization
	void Start () {
		turn = Quaternion.Euler( -100 + 200 * Random.value, -100 + 200 * Random.value, -100 + 200 * Random.value );
	}
	
	// Update is called once per frame
	void Update () {
		if (Phases.phase == Phases.PHASE_DEAD) {
			dead = true;
		}
		if (!dead) {
			// The target is always one turn ahead, so the object keeps moving at 10 degrees per
			// second about the same local axis.
			transform.localRotation = Quaternion.RotateTowards( transform.localRotation, transform.localRotation * turn, Time.deltaTime * 10.0f );
		}
	}

}
