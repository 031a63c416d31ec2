/*
 * An expanding blast sphere that grows from near zero to scale 19 while fading over about 1.4 s,
 * then disables its renderers and collider and is destroyed 10 seconds later. Each object it
 * touches is affected only once.
 */
using UnityEngine;
using System.Collections;

public class BaronSmart : MonoBehaviour {
	public int damage;
	public int armorPenetration;
	
	private GameObject shockwave;
	/// <summary>
	/// Objects already hit, so repeated collisions are ignored.
	/// </summary>
	private ArrayList victims;
	
	private bool done;
    private float maxScale;
	
	private bool upgraded;
	private int effectiveDamage;
	private float alpha = 1;
	private float scaleUp = 5;
	private bool struck;

	private void Start() {
		shockwave = transform.Find("Shockwave").gameObject;
		transform.localScale = Vector3.one * 0.01F;
		victims = new ArrayList();
		maxScale = 19;
		effectiveDamage = damage;
	}
	
	private void Update() {
		if (done)
			return;
		
		if (alpha == 0) {
			done = true;
			Destroy(gameObject, 10);
			GetComponent<Renderer>().enabled = false;
			shockwave.GetComponent<Renderer>().enabled = false;
			GetComponent<Collider>().enabled = false;
			return;
		}
		
		// Scale is 19 × (1 − alpha³), so growth is fast early: alpha 0.5 gives about 16.6.
		transform.localScale = Vector3.one * maxScale * (1 - alpha * alpha * alpha);
		
		// Alpha drops 0.7 per second, reaching 0 after about 1.43 s.
		alpha = Mathf.Max(0, alpha - Time.deltaTime * 0.7F);
		
		GetComponent<Renderer>().material.SetFloat("_Alpha", Mathf.Min(1, 10 * alpha));
		
		shockwave.GetComponent<Renderer>().material.SetColor("_TintColor", new Color(1, 1, 1, alpha));
	}

	private void OnCollisionEnter(Collision c) {
		if (victims.Contains(c.gameObject))
			return;
		
		victims.Add(c.gameObject);
		
		if (c.gameObject.layer == LayerMask.NameToLayer("player"))
			c.gameObject.GetComponent<Player>().DealDamage(effectiveDamage, armorPenetration);
		else if (c.gameObject.layer == LayerMask.NameToLayer("gidrah")) {
			// Other gidrahs take damage except ones named Baron, and none take damage in duel
			// mode.
			if (c.gameObject.name != "Baron" && Phases.gameMode != Phases.GAMEMODE_DUEL)
				c.gameObject.GetComponent<Gidrah>().DealDamage(effectiveDamage, armorPenetration);
		} else if (c.gameObject.layer == LayerMask.NameToLayer("playerbullet"))
			c.gameObject.GetComponent<Bullet>().Hit();
		else if (c.gameObject.layer == LayerMask.NameToLayer("gidrahbullet"))
			c.gameObject.GetComponent<Bullet>().Hit();
		else if (c.gameObject.layer == LayerMask.NameToLayer("pickup"))
			Destroy(c.gameObject);
		
	}
}
