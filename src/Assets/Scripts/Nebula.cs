/*
 * Pins the nebula at its starting local depth with x and y held at zero, and spins it about its
 * local z axis by turn degrees per second.
 */
using UnityEngine;

public class Nebula : MonoBehaviour {
  public float turn;
  public float depth;

  private Transform cam;

  void Start() {
    cam = Camera.main.transform;
    depth = transform.localPosition.z;
  }

  Vector3 vec3= Vector3.zero;
  void Update() {
    float xPos = cam.transform.position.x;
    float zPos = cam.transform.position.z;
    // So nebulae don't shift.
    xPos = 0;
    zPos = 0;
    vec3.Set(xPos,zPos,depth);
    transform.localPosition = vec3;
    transform.localRotation = Quaternion.Euler(0,0,
      transform.localRotation.eulerAngles.z+(turn*Time.deltaTime));
  }
}
