/*
 * Chaff destroys nearby enemy projectiles while its particles play. Chaff tagged gidrahchaff hunts
 * objects tagged missile on the playerbullet layer; any other chaff hunts objects tagged bullet on
 * the gidrahmissile layer.
 */
using UnityEngine;

public class Chaff : MonoBehaviour {
	private string	findTag;
	private int	checkLayer;

	// Use this for initialization
	void Start () {
		if(this.gameObject.tag == "gidrahchaff") {
			findTag = "missile";
			checkLayer = LayerMask.NameToLayer("playerbullet");
		} else {
			findTag = "bullet";
			checkLayer = LayerMask.NameToLayer("gidrahmissile");
		}
	}
	
	// Update is called once per frame
	void Update () {
		if(this.gameObject.GetComponent<ParticleSystem>().isPlaying) {
			GameObject[] bullets = GameObject.FindGameObjectsWithTag (findTag);
			int i=-1;
			while(bullets.Length > ++i) {
				// Each candidate passes a coin flip and must be within the chaff's X scale and not
				// yet defused. At most one projectile is destroyed per frame.
				if((bullets[i].layer == checkLayer) && (Random.value > 0.5f)) {
					if(Vector3.Distance(this.gameObject.transform.position, 
					   bullets[i].transform.position) < this.gameObject.transform.localScale.x && 
					   false == bullets[i].GetComponent<Bullet>().IsDefused()) {
						bullets[i].GetComponent<Bullet>().DealDamage(1, 1);
						return;
					}
				}
			}
		}
	
	}
}
