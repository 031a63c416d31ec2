using UnityEngine;

public class StagingRendererToggle : MonoBehaviour {

	// Update is called once per frame
	void Update () {
        // GetKeyDown fires once per press, so holding Space flips visibility only once.
        if(Input.GetKeyDown(KeyCode.Space))
        {
            gameObject.GetComponent<Renderer>().enabled = ! gameObject.GetComponent<Renderer>().enabled;
        }
	}
}
