/*
 * On Start, deals one hit to every collider within radius on layers 9, 11, 12 or 14 that has one
 * of the four handled tags. It then shows a randomly rotated sphere that shrinks and fades out
 * over about a third of a second.
 */
using UnityEngine;

public class BlastRadius:MonoBehaviour {

	public float radius;
	public int damage;
	public int armorPenetration;

	private float effect;

	void Start () {
		Collider[] targets = Physics.OverlapSphere(transform.position, radius, (1 << 9) + (1 << 11) + (1 << 12) + (1 << 14));
		for (int t = -1; ++t < targets.Length; ) {
			if (targets[t].CompareTag("gidrah")) {
				targets[t].GetComponent<Gidrah>().DealDamage(damage, armorPenetration);

			} else if (targets[t].CompareTag("asteroid")) {
				targets[t].GetComponent<Asteroid>().DealDamage(damage, armorPenetration);

			} else if (targets[t].CompareTag("bullet")) {
				targets[t].GetComponent<Bullet>().DealDamage(damage, armorPenetration);

			} else if (targets[t].CompareTag("missile")) {
				targets[t].GetComponent<Bullet>().DealDamage(damage, armorPenetration);
			}
		}
		effect = 1f;
		transform.localRotation = Quaternion.Euler(Random.value * 360, Random.value * 360, Random.value * 360);
	}
	
	void Update () {
		if (effect > 0) {
			// Alpha falls from 3 at effect 1 to -1 at effect 0, so an effect of 0.5 gives 0. The
			// scale is the blast diameter multiplied by effect.
			GetComponent<Renderer>().material.SetFloat("_Alpha", -1 + 4f * effect * effect);
			transform.localScale = Vector3.one * 2 * radius * effect;
		} else {
			GetComponent<Renderer>().enabled = false;
			transform.localScale = Vector3.one;
		}
		effect -= Time.deltaTime * 3;
	}
}
