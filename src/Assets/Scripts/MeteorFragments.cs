/*
 * Keeps a pool of fragment objects created once in Start. Each Launch call fires free ones outward
 * from a point, with random directions and speeds. A bool per slot marks which pooled fragments
 * are still free, and Launch clears the flag for each fragment it sends.
 */
using UnityEngine;
using System;

public class MeteorFragments : MonoBehaviour {
  // Inspector fields

  public GameObject fragmentPrefab;
  public int capacity;//how many fragment objects to create on Start.

  // Internal fields

  private MeteorFragment[] fragments;
  private bool[] readiness;
  private Vector3 force = Vector3.zero;

  void Start() {
    GameObject frags = GameObject.Find("Fragments");
    readiness = new bool[capacity];
    fragments = new MeteorFragment[capacity];
    int j = -1;
    while(++j < capacity) {
      GameObject fragment = Instantiate(fragmentPrefab);
      fragment.transform.parent = frags.transform;
      fragments[j] = fragment.GetComponent<MeteorFragment>();
      readiness[j] = true;
    }
  }

  public void Launch(Vector3 point, Vector3 parentVelocity) {
    int j = -1;
    int safety = 25;
    // Walks the slots in order and stops after 25 launches, so one call sends at most 25 fragments
    // even when the pool is larger.
    while(safety > 0 && ++j < readiness.Length) {
      if(readiness[j]) {
        readiness[j] = false;
        force.Set(-1f+2*UnityEngine.Random.value,
                  -1f+2*UnityEngine.Random.value,
                  -1f+2 * UnityEngine.Random.value);
        force.Normalize();
        force *= Mathf.Lerp(200f,1000f, UnityEngine.Random.value);
        fragments[j].Launch(point, force+0.1f*parentVelocity);
        safety--;
      }
    }
  }
}
