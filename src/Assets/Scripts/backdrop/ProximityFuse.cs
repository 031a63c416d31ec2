/*
 * Calls the Bullet's Hit once the Player comes within radius; finished prevents a second trigger.
 */
using UnityEngine;

public class ProximityFuse : MonoBehaviour {

	public float radius;
	
	Transform player;
	bool finished;
	
	void Update () {
		if(finished == true) return;
		if(player == null) {
			player = GameObject.Find("Player").transform;
		}
		if(Vector3.Distance(player.position, transform.position) < radius) {
			finished = true;
			gameObject.GetComponent<Bullet>().Hit();
		}
	}
}
