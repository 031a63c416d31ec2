/*
 * Runs a beam weapon whose arc jumps from the player to the nearest tagged enemy and then from
 * each struck target to a newly selected one. AttemptFire clears the chain list and calls
 * ChainFire. ChainFire picks a target, lays out a jagged five-point line and records that target.
 * DoUpdate then runs every frame, redrawing the arc with random jitter. Each time chainSustain
 * passes maxChainSustain, it deals damage and chains onward from the struck target. Defuse resets
 * the arc source, beam ends, sustain and chain list, so the next ChainFire starts from the player
 * again.
 */
using UnityEngine;
using System.Collections;

public class ChainLightning : BeamWeapon
{

	public AudioClip[] sounds;
	
	private Transform arcSource;
	
	/// <summary>
	/// Time gathered toward the next damage tick; once it exceeds maxChainSustain (0.1 s) one hit
	/// lands, so at 60 fps a hit comes about every six or seven frames.
	/// </summary>
	private float chainSustain = 0f;
	private float maxChainSustain = 0.1f;
	
	/// <summary>
	/// Endpoints the three jittered middle points are spread between; sink keeps the last target
	/// point.
	/// </summary>
	private Vector3 rise = Vector3.zero;
	private Vector3 sink = Vector3.zero;
	
	/// <summary>
	/// Targets struck in the current chain; cleared by AttemptFire and Defuse, appended by each
	/// successful ChainFire.
	/// </summary>
	private ArrayList chains = new ArrayList();
	
	void Awake()
	{
	    // Caps both the sphere SelectTarget searches and its starting nearest distance, so only
	    // targets strictly closer than 15 units are picked.
	    maxTargettingDistance = 15f;
	}
	
    public override void DoUpdate()
    {
		// sustain is the whole chain's lifetime; when it runs out the chain is defused before any
		// drawing.
		if ( sustain > 0 )
		{
			sustain -= Time.deltaTime;
		   	if ( sustain <= 0 ) 
		    {
		    	Defuse ();
		   	   return;
		   	}
		}
		
    	// With no active arc the fire cooldown still counts down, floored at zero.
    	if ( beamStart == null || beamEnd == null )
		{
    		Defuse();
    		fireDelay = Mathf.Max(0, fireDelay -= Time.deltaTime);
    		return;
    	}

		if ( line == null ) line = gameObject.GetComponent<LineRenderer>();
		
		transform.position = beamStart.position;
		line.SetPosition(0, beamStart.position);
		
		target = beamEnd;
		if ( target != null || chainSustain > 0 )
		{
			line.enabled = true;
			Vector3 here;
			if ( target != null )
			{
				here = beamEnd.position;
				sink = here;
				rise = beamStart.position;
				// Jitter radius is half the collider's smallest extent, e.g. extents (2, 1, 4)
				// give 0.5, so the end point wanders within plus or minus 0.5 on x and z.
				float range = 0.5f * Mathf.Min(Mathf.Min(target.GetComponent<Collider>().bounds.extents.x,target.GetComponent<Collider>().bounds.extents.y),target.GetComponent<Collider>().bounds.extents.z);
				float x = here.x - range + Random.value * 2* range;
				float z = here.z - range + Random.value * 2* range;
				here.Set(x, 0, z);
				line.SetPosition(4, here);
			}
			else
			{
				here = sink;
				float range = -0.5f + Random.value;
				float x = here.x - range + Random.value * 2* range;
				float z = here.z - range + Random.value * 2* range;
				here.Set(x, 0, z);
				line.SetPosition(4, here);
			}
			// sway is 10% of the arc length; each middle point at a quarter, half and three
			// quarters is shifted by -sway on x and z plus a random 0..sway back, e.g. a 10-unit
			// arc gives offsets in [-1, 0].
			float length = Vector3.Distance(rise, here);
			float sway = length * 0.1f;
			Vector3 mid = Vector3.Lerp(rise, here, 0.25f);
			mid += Vector3.left*sway + Vector3.back*sway + Vector3.right*sway*Random.value + Vector3.forward*sway*Random.value;
			line.SetPosition(1, mid);
			mid = Vector3.Lerp(rise, here, 0.5f);
			mid += Vector3.left*sway + Vector3.back*sway + Vector3.right*sway*Random.value + Vector3.forward*sway*Random.value;
			line.SetPosition(2, mid);
			mid = Vector3.Lerp(rise, here, 0.75f);
			mid += Vector3.left*sway + Vector3.back*sway + Vector3.right*sway*Random.value + Vector3.forward*sway*Random.value;
			line.SetPosition(3, mid);
			
			chainSustain += Time.deltaTime;
			if ( chainSustain > maxChainSustain )
			{
            	// Subtracting instead of zeroing keeps the leftover time, so hits stay on a steady
            	// 0.1 s rhythm.
            	chainSustain -= maxChainSustain;
				
  		    	if ( target != null )
  		    	{
            		// The struck target becomes the next arc's source, so ChainFire draws from it
            		// rather than from the player.
            		arcSource = target;
            		Hit ();

            		Player.secondaryDamageDealt += damage;
		            // A true result from DealDamage ends the chain; otherwise ChainFire must find
		            // another target or the chain is defused.
		            if ( ((Hittable)target.GetComponent(typeof(Hittable))).DealDamage ( damage, armorPenetration ) ) 
		            {
		                Defuse ();
		            }
		            else if ( !ChainFire() )
		    	    {
		    			Defuse ();
		    	    }
  		    	}
  		    	else
  		    	{
            		Defuse();
  		    	}
			}
		}
		else
		{
			line.enabled = false;
		}
   }
    
    public override void AttemptFire()
    {
    	// Firing is refused while either beam end is still set, that is while a chain is active.
    	if ( beamStart != null | beamEnd != null ) return;
	    chains.Clear ();
		if ( ChainFire () )
        {
			// A successful first link starts the chain lifetime and the fire cooldown together.
			sustain = maxSustain;
            fireDelay = fireInterval;
        }
        else
        {
            Defuse ();
        }
    }
    
    /// <summary>
    /// Picks the next target and draws a fresh arc to it; returns false after defusing when no
    /// target is found.
    /// </summary>
    private bool ChainFire()
    {
    	if ( player == null ) player = GameObject.Find ("Player");
    	// A null arcSource marks a new chain, so the arc starts at the player and the hit timer
    	// restarts.
    	if ( arcSource == null ) 
    	{
    		arcSource = player.transform;
    		chainSustain = 0;
    	}
    	// A preset strikeTarget wins once and is then consumed.
    	if ( strikeTarget != null )
		{
		    target = strikeTarget;
		    strikeTarget = null;
		}
		else
		{
   			target = SelectTarget ();
		}
    	if ( target != null )
		{
            Vector3 here = target.transform.position;
            float range = 0.5f * Mathf.Min(Mathf.Min(target.GetComponent<Collider>().bounds.extents.x,target.GetComponent<Collider>().bounds.extents.y),target.GetComponent<Collider>().bounds.extents.z);
            float x = here.x - range + Random.value * 2* range;
            float z = here.z - range + Random.value * 2* range;
            here.Set(x, here.y, z);
		    	
		    beamStart = arcSource.transform;
            beamEnd = target.transform;
			float length = Vector3.Distance(beamStart.transform.position, target.transform.position);
			float sway = length * 0.1f;
			line.SetPosition(0, beamStart.transform.position);
			here = Vector3.Lerp(beamStart.transform.position, target.transform.position, 0.25f);
			here += Vector3.left*sway + Vector3.back*sway + Vector3.right*sway*Random.value + Vector3.forward*sway*Random.value;
			line.SetPosition(1, here);
			here = Vector3.Lerp(beamStart.transform.position, target.transform.position, 0.5f);
			here += Vector3.left*sway + Vector3.back*sway + Vector3.right*sway*Random.value + Vector3.forward*sway*Random.value;
			line.SetPosition(2, here);
			here = Vector3.Lerp(beamStart.transform.position, target.transform.position, 0.75f);
			here += Vector3.left*sway + Vector3.back*sway + Vector3.right*sway*Random.value + Vector3.forward*sway*Random.value;
			line.SetPosition(3, here);
			line.SetPosition(4, target.transform.position);
			
            line.enabled = true;

    		// With clips assigned one random clip plays; otherwise the AudioSource plays its own
    		// clip.
    		if ( sounds.Length > 0 )
			{
    			int which = Random.Range(0, sounds.Length);
    			GetComponent<AudioSource>().PlayOneShot ( sounds[which] );
			}
			else
			{
    			GetComponent<AudioSource>().Play ();
			}

			chains.Add (target);
			return true;
		}
        Defuse ();
        return false;
    }
    
    override protected void Defuse()
    {
    	arcSource = null;
    	beamStart = null;
    	beamEnd = null;
		sustain = 0;
		line.enabled = false;
		chains.Clear();
    }
    
    /// <summary>
    /// Searches around the player, not the arc source, for the nearest collider that passes the tag
    /// filter; a null targetTag accepts any collider, and null is returned when none qualifies.
    /// </summary>
    override protected Transform SelectTarget ()
    {
    	validTargets = Physics.OverlapSphere ( player.transform.position, maxTargettingDistance, validTargetLayers );
    	Transform victim = null;
    	float nearest = maxTargettingDistance;
    	foreach ( Collider target in validTargets )
    	{
    		if (  targetTag == null || target.CompareTag(targetTag) )
    		{
	    		float distance = Vector3.Distance ( player.transform.position, target.transform.position);
	    		if( distance < nearest ) 
	    		{
	    			nearest = distance;
	    			victim = target.transform;
	    		}
	   		}
	    }
	    return victim;
    }
}
