/*
 * Colors a rotating marker. Outside campaign mode it holds the filter color, opaque. In campaign
 * each frame multiplies the color by the filter and lowers alpha by speed down to a 0.2 floor;
 * from 1 at 0.01 that takes 80 frames. The marker is destroyed at zero once closing.
 */
using UnityEngine;

public class Trajectory : MonoBehaviour 
{	
	Transform player;	
	Quaternion turn;
	float tick;
	bool closing;
	Color color = Color.cyan;
	Color full = Color.white;
	Color filter = new Color (0.5f, 1f, 0.5f);
	float speed = 0.01f;
	float delay = 1f;
	
	void Start () 
	{							
		color = full;
	}
	
	void Update () 
	{				
		if (player == null)
		{
			player = GameObject.Find ("Player").transform;
		}		
			
		// The renderer shows the color from the previous frame; the new value is applied on the
		// next Update.
		GetComponent<Renderer>().material.color = color;
		if (Phases.gameMode != Phases.GAMEMODE_CAMPAIGN)
		{				
			color = filter;
			color.a = 1f;
			return;
		}
		
		if (Phases.levelType == Phases.LEVEL_TYPE_ASTEROIDS)
		{
			color = filter;
			color.a = 0.25f;
		}				
		
		float r = color.r * filter.r;
		float g = color.g * filter.g;
		float b = color.b * filter.b;
		float a = Mathf.Max (closing ? 0f : 0.2f, color.a - speed);
		
		color.r = r;
		color.g = g;
		color.b = b;
		color.a = a;
		if (color.a <= 0)
		{	
			Destroy(gameObject);
		}
		else
		{
			GetComponent<Renderer>().enabled = true;
		}
		
		transform.localRotation *= Quaternion.Euler (0, 0, 10 * Time.deltaTime);
		
		// Mathf.Max returns exactly 0.2 at the floor, so the equality holds. After delay seconds
		// there, a marker above the player closes at doubled speed; otherwise it flashes back to
		// full and repeats slightly faster.
		if (color.a == 0.2f)
		{
			tick += Time.deltaTime;
			if (tick > delay)
			{
				if (transform.position.y > player.position.y)
				{					
					closing = true;
					speed *= 2f;
				}
				else
				{
					speed += 0.00025f;					
					delay -= 0.00025f;
					tick = 0f;
					color = full;
				}
			}
		}				
	}
	
	public void SetColor (Color c)
	{
		filter = c;		
		color = full;		
	}
	
	public void SetClosing ()
	{
		closing = true;
	}
}
