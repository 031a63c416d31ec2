/*
 * Moves its object toward the point given to SetTarget at speed units per second in local space,
 * snapping onto the target on the final frame so it never overshoots, then idles until the next
 * target.
 */
using UnityEngine;

public class FSElement : MonoBehaviour
{
    public float speed = 25f;

    Vector3 target;
    bool moving = false;

    // slide from wherever the element is now to t (local to its parent)
    public void SetTarget(Vector3 t)
    {
        target = t;
        moving = true;
    }

    void Update()
    {
        if (!moving)
        {
            return;
        }

        float step = speed * Time.deltaTime;
        if (Vector3.Distance(transform.localPosition, target) <= step)
        {
            transform.localPosition = target;
            moving = false;
        }
        else
        {
            transform.localPosition = Vector3.MoveTowards(transform.localPosition, target, step);
        }
    }
}
