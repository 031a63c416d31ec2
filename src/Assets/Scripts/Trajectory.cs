using UnityEngine;

public class Trajectory : MonoBehaviour 
{	
	Transform player;	
	Quaternion turn;
	float tick;
	bool closing;
	Color alpha = Color.cyan;
	Color full = Color.white;
	Color filter = new Color (0.5f, 1f, 0.5f);
	float speed = 0.01f;
	float delay = 1f;
	
	void Start () 
	{							
		alpha = full;
	}
	
	void Update () 
	{				
		if (player == null)
		{
			player = GameObject.Find ("Player").transform;
		}		
			
		GetComponent<Renderer>().material.color = alpha;
		if (Phases.gameMode != Phases.GAMEMODE_CAMPAIGN)
		{				
			alpha = filter;
			alpha.a = 1f;
			return;
		}
		
		if (Phases.levelType == Phases.LEVEL_TYPE_ASTEROIDS)
		{
			alpha = filter;
			alpha.a = 0.25f;
		}				
		
		float r = alpha.r * filter.r;
		float g = alpha.g * filter.g;
		float b = alpha.b * filter.b;
		float a = Mathf.Max (closing ? 0f : 0.2f, alpha.a - speed);
		
		alpha.r = r;
		alpha.g = g;
		alpha.b = b;
		alpha.a = a;
		if (alpha.a <= 0)
		{	
			Destroy(gameObject);
		}
		else
		{
			GetComponent<Renderer>().enabled = true;
		}
		
		transform.localRotation *= Quaternion.Euler (0, 0, 10 * Time.deltaTime);
		
		if (alpha.a == 0.2f)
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
					alpha = full;
				}
			}
		}				
	}
	
	public void SetColor (Color c)
	{
		filter = c;		
		alpha = full;		
	}
	
	public void SetClosing ()
	{
		closing = true;
	}
}
