/*
 * During the end-pan phase the object turns to face the main camera each frame, and it destroys
 * itself once the end-distance phase begins.
 */
using UnityEngine;

public class HeckaBomb : MonoBehaviour
{
    private float speed;

    private void Start()
    {
        this.speed = 5f;
    }

    private void Update()
    {
        if (Phases.phase == Phases.PHASE_END_PAN)
        {
            this.speed += this.speed;
            Vector3 toCamera = GameObject.Find("Main Camera").transform.position - transform.position;
            // Slerp clamps its factor to 1, so a factor of 10 snaps straight to facing the camera.
            transform.rotation = Quaternion.Slerp(transform.rotation, Quaternion.LookRotation(toCamera), 10f);
            transform.eulerAngles = new Vector3(transform.eulerAngles.x, transform.eulerAngles.y, transform.eulerAngles.z);
        }
        else if (Phases.phase == Phases.PHASE_END_DISTANCE)
        {
            Destroy(gameObject);
        }
    }
}
