/*
 * Slowly raises the _Seed float on the renderer's second material every frame, animating that
 * material.
 */
using UnityEngine;

public class TitleClouds : MonoBehaviour  
{		
	Vector2 v;
	
	void Update () 
	{			
		float seed = GetComponent<Renderer>().materials[1].GetFloat("_Seed");
		seed += (0.005f * Time.smoothDeltaTime);						
		GetComponent<Renderer>().materials[1].SetFloat("_Seed", seed);		
	}
}
