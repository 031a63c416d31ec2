/*
 * Each frame, slides the main texture horizontally by 0.001 and sets two other textures to twice
 * and three times its offset, so all three scroll at different speeds.
 */
using UnityEngine;

public class ShieldBubble : MonoBehaviour {    
    void Update () {
            Vector2 offset = GetComponent<Renderer>().material.GetTextureOffset("_MainTex");

            float x = offset.x;
            x += 0.001f;
            // The empty loop wraps x back into [0, 1); for example, 1.0005 becomes 0.0005.
            // Vertical offsets are reset to 0.
            for(;x >= 1f; x--) {
            }
            offset.Set (x, 0);
            GetComponent<Renderer>().material.SetTextureOffset("_MainTex", offset);

            offset.Set (x*2, 0);
            GetComponent<Renderer>().material.SetTextureOffset("_InterpolatorTex", offset);

            offset.Set (x*3, 0);
            GetComponent<Renderer>().material.SetTextureOffset("_SecondaryTex", offset);
	}
}
