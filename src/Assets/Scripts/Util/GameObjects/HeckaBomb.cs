using UnityEngine;

public class HeckaBomb : MonoBehaviour
{
    private float speed;

    public HeckaBomb()
    {
    }

    private void Start()
    {
        this.speed = 5f;
    }

    private void Update()
    {
        if (Phases.phase == Phases.PHASE_END_PAN)
        {
            this.speed += this.speed;
            Vector3 vector = GameObject.Find("Main Camera").transform.position - base.transform.position;
            base.transform.rotation = Quaternion.Slerp(base.transform.rotation, Quaternion.LookRotation(vector), 10f);
            base.transform.eulerAngles = new Vector3(base.transform.eulerAngles.x, base.transform.eulerAngles.y, base.transform.eulerAngles.z);
        }
        else if (Phases.phase == Phases.PHASE_END_DISTANCE)
        {
            UnityEngine.Object.Destroy(base.gameObject);
        }
    }
}
