/*
 * Damages the player by damage every damageInterval seconds spent within radius, for duration
 * seconds. A zero damageInterval makes it a single hit on the first in-range frame. When finished,
 * it stops a looping particle system, fades its audio out at 4 volume per second and destroys
 * itself 5 seconds later.
 */
using UnityEngine;

public class WarheadDOT : MonoBehaviour 
{
	public float radius;
	public float duration;
	public int damage;
	public float damageInterval;

	private float tick;
	private Transform player;
	private Player playerLogic;
	private float timeout;
	private bool finished = false;

	// Use this for initialization
	void Start () 
	{
		// The first hit comes only after a full interval inside the radius.
		tick = damageInterval;
		timeout = duration;
	}
	
	// Update is called once per frame
	void Update () 
	{
		if (finished)
		{
			GetComponent<AudioSource>().volume -= 4.0f * Time.deltaTime;
		} else {
			if (player == null)
			{
				player = GameObject.Find ("Player").transform;
				playerLogic = (Player) player.GetComponent ("Player");
			}
			
			if (Vector3.Distance (player.position, transform.position) <= radius)
			{
				tick -= Time.deltaTime;
				
				if (tick <= 0)
				{
					tick = damageInterval;
					playerLogic.DealDamage (damage, 99);
					
					if (damageInterval == 0)
					{
						finished = true;
						if (GetComponent<ParticleSystem>().loop)
						{
							GetComponent<ParticleSystem>().Stop ();
						}
						Destroy (gameObject, 5);
					}
				}
			}
			
			// The lifetime counts down whether or not the player is in range.
			duration -= Time.deltaTime;
			if (duration <= 0)
			{
				finished = true;
				if (GetComponent<ParticleSystem>().loop)
				{
					GetComponent<ParticleSystem>().Stop ();
				}
				Destroy (gameObject, 5);
			}
		}
	}
}
