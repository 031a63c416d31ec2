/*
 * Sets up an explosion whose child rigidbodies fly apart. On Start it schedules its own
 * destruction, moves under the camera's explosions node, optionally rumbles the player, adds
 * camera shake and pushes each light shard in a random direction.
 */
using UnityEngine;

public class ComplexExplosion : MonoBehaviour {

	public float rumbleAmount;
    public float destroyTime = 10;

    private Vector3 vec = Vector3.zero;

	// Use this for initialization
	void Start () {

		GameObject.Destroy (gameObject, destroyTime);

        transform.parent = PlayerCamera.Instance.GetExplosionsNode();

		if (rumbleAmount > 0) {
			GameObject.Find ("Player").GetComponent<Player> ().Rumble (rumbleAmount);
		}

		// Shake grows by 0.05 per child, capped at maxShake; ten shards add 0.5.
		PlayerCamera.shake = Mathf.Min (PlayerCamera.maxShake, PlayerCamera.shake + .05f * transform.childCount);

        foreach (Transform shard in transform) {
            float x = -1f + 2f * Random.value;
            float y = -1f + 2f * Random.value;
            float z = -1f + 2f * Random.value;
            vec.Set(x, y, z);
			vec.Normalize ();
			// Shards of mass 1000 or more get no push.
			if (shard.GetComponent<Rigidbody> ().mass < 1000) {
				shard.GetComponent<Rigidbody> ().AddForce (vec * 750f);
			}
		}
	}
}
