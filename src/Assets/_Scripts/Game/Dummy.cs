/*
 * Component whose Start and Update methods are both empty.
 */
using UnityEngine;

public class Dummy : MonoBehaviour {
	void Start () {
	
	}
	
	void Update () {
	}
}
