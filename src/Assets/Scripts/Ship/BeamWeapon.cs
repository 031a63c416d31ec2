/*
 * Base class for a beam that locks onto the nearest target in range of the player and damages it
 * each frame while the beam lasts. Setup must run first to supply damage, range, the hit effect
 * and the line renderer. Activate fires only when fireDelay is zero. AttemptFire links beamStart
 * to the player and beamEnd to the chosen target. DoUpdate redraws the beam, spawns hit effects
 * and deals damage until sustain runs out or an end is lost, and then Defuse clears the beam.
 */
using UnityEngine;

public class BeamWeapon:MonoBehaviour {

	protected GameObject hitPrefab;
	protected string targetTag;
	protected float maxTargettingDistance = 10f;
	protected int damage;
	protected int armorPenetration;

	protected Transform beamStart;
	protected Transform beamEnd;
	
	protected bool activated = false;
	protected float fireDelay = 0;
	protected float fireInterval = 0.5f;

	protected float sustain = 0;
	protected float maxSustain = 0.5f;

	protected Transform strikeTarget;

	protected int dealtToTarget = 0;

	protected GameObject player;
	protected LineRenderer line;
	protected Transform target;
	protected Vector3 point = Vector3.zero;

	protected Collider[] validTargets;
	/// <summary>
	/// SelectTarget only considers colliders on layers 9 and 12.
	/// </summary>
	protected int validTargetLayers = (1 << 9) + (1 << 12);

	public virtual void Setup(string targetTag, float maxRange, int damage, int armorPenetration, GameObject hitPrefab, float setSustain = 0.5f, Transform strikeTarget = null) {
		this.damage = damage;
		maxTargettingDistance = maxRange;
		this.armorPenetration = armorPenetration;
		this.targetTag = targetTag;
		this.hitPrefab = hitPrefab;
		line = gameObject.GetComponent<LineRenderer>();
		line.enabled = false;
		maxSustain = setSustain;
		fireInterval = setSustain;
		this.strikeTarget = strikeTarget;
	}

	void Update() {
		if (player == null) {
			player = GameObject.Find("Player");
			transform.position = player.transform.position;
		}
		DoUpdate();
	}

	public void Activate () {
		if (fireDelay == 0) AttemptFire();
	}
	
	public virtual void DoUpdate () {
		if (player == null) {
			player = GameObject.Find("Player");
		}
		fireDelay = Mathf.Max(0, fireDelay - Time.deltaTime);
		if (beamStart == null || beamEnd == null) {
			Defuse();
			return;
		}
		if (line == null) line = gameObject.GetComponent<LineRenderer>();
		line.SetPosition(0, beamStart.position);
		target = beamEnd;
		if (target != null) {
			line.enabled = true;
			point = beamEnd.position;
			// The struck point jitters within a square whose side equals the smallest collider
			// extent, centred on the target in x and z. For example, extents of 2, 4 and 6 give
			// offsets between -1 and 1.
			float halfSize = 0.5f * Mathf.Min(Mathf.Min(target.GetComponent<Collider>().bounds.extents.x, target.GetComponent<Collider>().bounds.extents.y), target.GetComponent<Collider>().bounds.extents.z);
			float newX = point.x - halfSize + (Random.value * 2f * halfSize);
			float newZ = point.z - halfSize + (Random.value * 2f * halfSize);
			point.Set(newX, point.y, newZ);
			line.SetPosition(1, point);
			// Per-frame damage is damage times deltaTime rounded up, so 30 damage at 0.016 seconds
			// deals 1. Damage is applied only while the running total stays below damage, so one
			// beam applies less than damage in total.
			int damageToDeal = Mathf.CeilToInt(damage * Time.deltaTime);
			if (target != null) {
				Hit();
				dealtToTarget += damageToDeal;
				if (dealtToTarget < damage) {
					Player.secondaryDamageDealt += damageToDeal;
					// A true result stops the sound and zeroes sustain, so the beam defuses on
					// this same frame.
					if (((Hittable)target.GetComponent(typeof(Hittable))).DealDamage(damageToDeal, armorPenetration)) {
						GetComponent<AudioSource>().Stop();
						sustain = 0;
					}
				}
			} else {
				sustain = 0;
			}
			sustain -= Time.deltaTime;
			if (sustain <= 0) Defuse();
		} else {
			Defuse();
		}
	}

	public virtual void AttemptFire () {
		// A new shot is blocked while sustain remains or while either end of the beam is still
		// set.
		if (sustain > 0 || beamStart != null || beamEnd != null) return;
		if (player == null) player = GameObject.Find("Player");
		target = SelectTarget();
		if (target != null) {
			Vector3 pos = target.transform.position;
			if (target != null && target.GetComponent<Collider>() != null) {
				float halfSize = 0.5f * Mathf.Min(Mathf.Min(target.GetComponent<Collider>().bounds.extents.x, target.GetComponent<Collider>().bounds.extents.y), target.GetComponent<Collider>().bounds.extents.z);
				float newX = pos.x - halfSize + (Random.value * 2f * halfSize);
				float newZ = pos.z - halfSize + (Random.value * 2f * halfSize);
				pos.Set(newX, pos.y, newZ);

				LineRenderer line = gameObject.GetComponent<LineRenderer>();
				line.SetPosition(0, player.transform.position);
				line.SetPosition(1, target.transform.position);
				beamStart = player.transform;
				beamEnd = target.transform;
				line.enabled = true;
				GetComponent<AudioSource>().Play();
				sustain = maxSustain;
				// Each Hit during the beam resets fireDelay to fireInterval, so the delay counts
				// down only fireInterval from the last hit.
				fireDelay = fireInterval + sustain;
				dealtToTarget = 0;
			} else {
				Defuse();
			}
		} else {
			Defuse();
		}
	}
	
	protected virtual void Defuse () {
        if (beamStart != null || beamEnd != null)
        {
			beamStart = null;
			beamEnd = null;
			sustain = 0;
			line.enabled = false;
		}
	}

	protected void Hit () {
		float avgSize = (beamEnd.gameObject.GetComponent<Collider>().bounds.extents.x + beamEnd.gameObject.GetComponent<Collider>().bounds.extents.y + beamEnd.gameObject.GetComponent<Collider>().bounds.extents.z) / 3f;
		GameObject fx = Instantiate(hitPrefab);
		Vector3 pos = beamEnd.position;
		// The hit effect lands at the beam end, shifted along x by up to the average collider
		// extent in either direction.
		pos.Set(pos.x - avgSize + 2 * avgSize * Random.value, pos.y, pos.z);
		fx.transform.position = pos;
		fireDelay = fireInterval;
		Destroy(fx, 5f);
	}

	protected virtual Transform SelectTarget () {
		validTargets = Physics.OverlapSphere(player.transform.position, maxTargettingDistance, validTargetLayers);
		Transform target = null;
		// Starting closest at the range excludes any overlapping collider whose centre lies beyond
		// the range. The strict comparison keeps the first of two equally close colliders.
		float closest = maxTargettingDistance;
		for (int i = 0; i < validTargets.Length; i++) {
			float dist = Vector3.Distance(player.transform.position, validTargets[i].transform.position);
			if (dist < closest) {
				closest = dist;
				target = validTargets[i].transform;
			}
		}
		return target;
	}
}
