/*
 * Spins the object about its local z axis at a speed that oscillates around baseSpeed. At random
 * intervals it adds one full 360-degree turn about y, eased with SmoothStep over one second.
 */
using UnityEngine;
public class ContinuousRotate : MonoBehaviour {

    public float baseSpeed;
    private float speed;
    private float angle;
    private float varianceAngle;
    private float spinDuration;
    private float spinStep;
    private bool spinning;

    // Use this for initialization
    void Start () {
        speed = baseSpeed * 30f;
        angle = 0;
        varianceAngle = 0;

        spinDuration = 3f+Random.value*3f;
        spinStep = 0f;

        spinning = false;

    }
    
    // Update is called once per frame
    void Update () {
        // The sine term swings speed between -baseSpeed and 3*baseSpeed, so the z spin can briefly
        // reverse.
        speed = baseSpeed + 2 * baseSpeed * Mathf.Sin(varianceAngle);
        varianceAngle += Time.deltaTime*baseSpeed*.25f;
        spinDuration -= Time.deltaTime;
        if(spinDuration<=0) {
            // The 99-second value keeps the timer from firing again mid-spin; after a spin it is
            // reset to 3–33 seconds.
            spinDuration = 99;
            spinning = true;
            spinStep = 0;
        }
        float extraAngle = 0;
        if(spinning) {
            spinStep = Mathf.Min(1,spinStep + Time.deltaTime);
            
            // spinStep rises by deltaTime and is clamped at 1, so the extra turn lasts about one
            // second.
            extraAngle = Mathf.SmoothStep(0,360,spinStep);
            if(spinStep>=1) {
                spinning = false;
                spinDuration = 3 + Random.value*30f;
            }
        }
        
        transform.localRotation = Quaternion.Euler(0,extraAngle,angle);
        angle += Time.deltaTime*speed*10;
    }
}
