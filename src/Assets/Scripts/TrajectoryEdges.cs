/*
 * On campaign planet levels, stacks edge copies downward from y 0 until 500 above the planet:
 * every step/4 down to -100, step/2 down to -500, then every step. Other levels get one edge at
 * the origin. step must be positive for the loop to end.
 */
using UnityEngine;

public class TrajectoryEdges : MonoBehaviour 
{	
	public Transform edgePrefab;
	public float step;
	
	Transform planet;

	void Start () 
	{		
		planet = GameObject.Find ("Planet").transform; 
		
		if (Phases.gameMode == Phases.GAMEMODE_CAMPAIGN && Phases.levelType == Phases.LEVEL_TYPE_PLANET)
		{
			float y = 0;
			while (y > planet.transform.position.y + 500)
			{
				if (y >= -100)
				{
					y -= step / 4;
				}
				else if (y >= -500)
				{
					y -= step / 2;
				}
				else 
				{
					y -= step;
				}
				
				Transform edge = Instantiate (edgePrefab);
				edge.parent = this.transform;
				edge.localPosition = new Vector3 (0, y, 0);			
			}
		}
		else
		{
			Transform edge = Instantiate (edgePrefab);
			edge.parent = this.transform;
			edge.localPosition = new Vector3 (0, 0, 0);				
		} 				
	}
}
