/*
 * Builds a ring of randomly chosen, scaled and tumbling asteroid prefabs as children of this
 * object at start, then slowly turns the whole ring about its y axis.
 */
using UnityEngine;

public class StagedAsteroidRing : MonoBehaviour {
    public  GameObject[] prefabs;
    public     Material replacementMaterial;

    private float torque = 50f;

	// Use this for initialization
	void Start () {
        float angle = 0f;
        while(angle < (2f * Mathf.PI))
        {
            float warpScale = 0.67f + (0.33f * Random.value);
            // Random.value can return 1, so the index is clamped to the last prefab.
            int prefabIndex = Mathf.Min(Mathf.FloorToInt(Random.value * prefabs.Length), prefabs.Length - 1);
            GameObject newAsteroid = GameObject.Instantiate(prefabs[prefabIndex]);
            newAsteroid.transform.parent = gameObject.transform;
            // Each asteroid sits at radius warpScale (0.67..1) in local x/z, starting a quarter
            // turn back so the first lands at x = -warpScale, with a random height in -1..1.
            float ampX = (warpScale * Mathf.Sin((angle - (0.5f*Mathf.PI))));
            float ampY = -1f + (Random.value * 2f);
            float ampZ = (warpScale * Mathf.Cos((angle - (0.5f*Mathf.PI))));
            float scale = (0.1f + Random.value) * 0.1f;
            newAsteroid.transform.localPosition = new Vector3(ampX, ampY, ampZ);
            newAsteroid.transform.localScale = Vector3.one * scale * 0.005f;
            newAsteroid.AddComponent(typeof(TumbleRandomly));
            // With this angle step, the loop places about 90 asteroids around the ring.
            angle += 0.0698131701f;

            if(replacementMaterial != null)
            {
                newAsteroid.GetComponentInChildren<MeshRenderer>().material = replacementMaterial;
            }
        }

    }
	
	// Update is called once per frame
	void Update () {
        // Turns half a degree per second.
        transform.localRotation *= Quaternion.Euler(0f, 0.5f * Time.deltaTime, 0f);
	}
}
