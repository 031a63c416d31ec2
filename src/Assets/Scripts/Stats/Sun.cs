/*
 * Scrolls three texture offsets on the material every frame, and stops the particle system when
 * ReduceDetail is set.
 */
using UnityEngine;

public class Sun : MonoBehaviour {

	// Use this for initialization
	void Start () {
        bool reduceDetail = PlayerPrefs.GetInt("ReduceDetail", 0) == 1;
            if (reduceDetail)
        {
            GetComponent<ParticleSystem>().Stop();
        }
	}

    Vector2 offset;
	// Update is called once per frame
	void Update ()
    {
        offset = GetComponent<Renderer>().material.GetTextureOffset("_MainTex");
        float x = offset.x;
        float y = offset.y;

        // Offsets wrap into 0..1. The interpolator texture scrolls the opposite way and the
        // secondary texture swaps x and y.
        x += 0.0033f * Time.smoothDeltaTime;
        while (x >= 1.0f) x--;

        y += 0.0021f * Time.smoothDeltaTime;
        while (y >= 1.0f) y--;

        offset.Set(x, y);
        GetComponent<Renderer>().material.SetTextureOffset("_MainTex", offset);

        offset.Set(-x, -y);
        GetComponent<Renderer>().material.SetTextureOffset("_InterpolatorTex", offset);

        offset.Set(y, x);
        GetComponent<Renderer>().material.SetTextureOffset("_SecondaryTex", offset);
    }
}
