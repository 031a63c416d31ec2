/*
 * Removes a bullet once it is more than 50 units from the player; during the duel-victory phase it
 * reports its collision point to DuelMode and is removed.
 */
using UnityEngine;

public class StagedBullet : MonoBehaviour {
    Transform player;
	// Use this for initialization
	void Start () {
        player = GameObject.Find("Player").transform;
	}
	
	// Update is called once per frame
	void Update () {
	    if(Vector3.Distance(transform.position, player.position) > 50f)
        {
            Destroy(gameObject);
        }
	}
    void OnCollisionEnter(Collision c)
    {
        // In any other phase, a collision leaves the bullet alone.
        if(Phases.phase == Phases.PHASE_END_DUELVICTORY)
        {
            GameObject.Find("Duel").GetComponent<DuelMode>().DollHit(transform.position);
            Destroy(gameObject);
        }
    }
}
