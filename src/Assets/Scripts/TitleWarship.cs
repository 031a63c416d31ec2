/*
 * Moves the object along its facing at 50 units per second.
 */
using UnityEngine;

public class TitleWarship : MonoBehaviour 
{	
	void Update () 
	{
		transform.position += (Time.smoothDeltaTime * transform.forward * 50f);		
	}
}
