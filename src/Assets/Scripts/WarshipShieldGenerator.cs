/*
 * Runs a detachable shield piece that follows a parent Gidrah warship at a fixed offset, absorbs
 * bullet and missile hits, and shows its damage through a material alpha value. Start reads the
 * parent's initial HP, picks the scale and offset from the parent's name, and then unparents
 * itself. After that, Update places the shield by hand each frame from the stored Gidrah
 * transform, and destroys the shield once that Gidrah is gone. Collisions and triggers both feed
 * Collide. When hit points reach zero, Die calls ShutdownFeature on the parent's pattern and
 * spawns an explosion.
 */
using UnityEngine;

public class WarshipShieldGenerator : MonoBehaviour {

	public GameObject hitPrefab, explodePrefab;
	public bool left;
	private Gidrah gidrahLogic;
	private Transform explosionNode;
	private Vector3 offset,euler=Vector3.zero;
	private int initHP, hp;
	private float damageLevel;
	private Collider myCollider;
	// Use this for initialization
	void Start () {
		myCollider = GetComponent<Collider>();
		gidrahLogic = transform.parent.GetComponent<Gidrah>();
		explosionNode = GameObject.Find ("Explosions").transform;
		initHP = gidrahLogic.initialHP;
		hp = initHP;
		// The Gidrah reference and its HP are read before unparenting, because transform.parent is
		// the only link to the ship.
		transform.parent = null;
		// A name matching none of these prefixes keeps the prefab scale and a zero offset.
		if(gidrahLogic.gameObject.name.StartsWith("GWarship30")){
			transform.localScale = new Vector3 (1.8f, 1.8f, 1.8f);
			offset = new Vector3(2.52f, 0.51f, 2.13f);
		}else if(gidrahLogic.gameObject.name.StartsWith("GWarship40")){
			transform.localScale = new Vector3 (2.5f, 2.5f, 2.5f);
			offset = new Vector3(2.88f, 0.57f, 2.36f);
		}else if(gidrahLogic.gameObject.name.StartsWith("GWarship50")){
			transform.localScale = new Vector3 (3f, 3f, 3f);
			offset = new Vector3(2.65f, 0.6f, 2.68f);
		}else if(gidrahLogic.gameObject.name.StartsWith("GWarshipSRV")){
			transform.localScale = new Vector3 (3f, 3f, 3f);
			offset = new Vector3(2.65f, 0.6f, 2.68f);
		}
		if(left){
			// Mirrors the offset across the ship's right axis, so (2.52, 0.51, 2.13) becomes
			// (-2.52, 0.51, 2.13) for the left shield.
			offset.Set(-offset.x, offset.y, offset.z);
		}
	}

	// Update is called once per frame
	void Update () {
		if((gidrahLogic!=null)&&(gidrahLogic.gameObject!=null)){
			// The offset is applied along the ship's own axes, so the shield stays in the same
			// place relative to the ship as the ship turns.
			transform.position = gidrahLogic.transform.position + gidrahLogic.transform.right*offset.x + gidrahLogic.transform.up*offset.y + gidrahLogic.transform.forward*offset.z;
			euler = gidrahLogic.transform.localRotation.eulerAngles;
			// Pitch and yaw follow the ship, but roll is always forced to 90 degrees.
			euler.Set(euler.x, euler.y, 90f);
			transform.localRotation = Quaternion.Euler(euler);
			if(GetComponent<Renderer>().enabled){
				// The renderer needs a second material that has an _Alpha property.
				GetComponent<Renderer>().materials[1].SetFloat ("_Alpha", damageLevel);
			}
		}else{
			Destroy(gameObject);
		}
	}

	private void DealDamage(int dmg){
		hp-=dmg;
		if(hp<=0){
			Die();
		}
		// Gives 0 at full health and rises toward 1 as HP falls: with initHP 100 and hp 25 the
		// value is 0.75. Overkill pushes it past 1.
		damageLevel = (1f-((float)hp/initHP))*1f;
	}

	private void Die(){
		// Turning off the collider stops later hits from reaching DealDamage again.
		GetComponent<Collider>().enabled = false;
		gidrahLogic.GetPattern().ShutdownFeature();
		GameObject blast = Instantiate(explodePrefab);
		blast.transform.position= transform.position;
		blast.transform.parent = explosionNode;
		Destroy(blast, 10f);
		GetComponent<Renderer>().enabled = false;
		Destroy (gameObject, 10f);
	}

	void OnCollisionEnter(Collision c){
		Collide(c.collider);
	}
	void OnTriggerEnter(Collider c){
		Collide(c);
	}

	void Collide(Collider c){
		// Every object tagged bullet or missile is expected to carry a Bullet component.
		if(c.gameObject.CompareTag("bullet")|c.gameObject.CompareTag("missile")){
			Bullet bulletLogic = c.gameObject.GetComponent<Bullet>();
			DealDamage(bulletLogic.GetDamage());
			Destroy(bulletLogic.gameObject);
			GameObject hit = Instantiate(hitPrefab);
			// The hit effect appears on the shield's bounds at the point nearest the projectile.
			hit.transform.position = myCollider.ClosestPointOnBounds(c.transform.position);
			hit.transform.parent = explosionNode;
			Destroy(hit, 5f);
		}
	}
}
