/*
 * Destroys its parent unless the game is in campaign mode on level 1; otherwise spins slowly about
 * the vertical axis.
 */
using UnityEngine;


public class DeadWorld : MonoBehaviour {
	void Start () {
		if(!Phases.gameMode.Equals(Phases.GAMEMODE_CAMPAIGN)){
			Destroy(transform.parent.gameObject);
		}else if(Phases.current_level != 1){
  			Destroy(transform.parent.gameObject);
		}
	}
	
	void Update () {
		transform.localRotation *= Quaternion.Euler(0, 4*Time.deltaTime, 0);
	}
}
