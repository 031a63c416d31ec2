/*
 * Shows one pop-up notification at a time. The static Notify stores a title and text, and the next
 * Update copies them into the text meshes. The panel then slides in from above the top-right
 * corner of the front camera's view, holds for five seconds and slides back out. A second Notify
 * before that Update replaces the first.
 */
using UnityEngine;

public class Notification : MonoBehaviour {
  void Start() {
    transform.parent = Camera.main.transform;
    aspect = (float)Screen.width/(float)Screen.height;
    titleMesh = transform.FindChild("NotificationTitle").GetComponent<TextMesh>();
    mainMesh = transform.FindChild("NotificationText").GetComponent<TextMesh>();
    frontCamera = GameObject.Find("Front Camera").GetComponent<Camera>();
  }
  private static string receiveNotificationTitle = null;
  private static string receiveNotificationMain = null;
  private Vector3 onPosition;
  private Vector3 offPosition;
  Vector2 vec2 = Vector2.zero;
  Vector3 vec3 = new Vector3(6,5,5);
  private float aspect;
  private TextMesh titleMesh;
  private TextMesh mainMesh;
  private Camera frontCamera;
  private float tick;
  private float posn;
  private float target;
  
  void Update() {

    // Adjusts so that it always looks the same relative to Camera.main
    transform.rotation = Camera.main.transform.rotation;
    frontCamera.fieldOfView = Camera.main.fieldOfView;

    if(receiveNotificationTitle != null) {
      titleMesh.text = receiveNotificationTitle;
      mainMesh.text = receiveNotificationMain;
      receiveNotificationTitle = null;
      receiveNotificationMain = null;
      tick = 5;
      target = 1;
    }

    if(tick > 0) {
      tick = Mathf.Max(0, tick - Time.smoothDeltaTime);
      if(tick == 0) {
        target = 0;
      }
    }

    // Insets the right edge by a fixed share of the screen height, e.g. aspect 16/9 gives h of
    // about 0.994, placed 5 units in front of the front camera.
    float h = 1f - (0.01f/aspect);
    float v = 0.99f;
    vec3.Set(h,v,5);
    vec3 = frontCamera.ViewportToWorldPoint(vec3);
    onPosition = vec3;
    offPosition = vec3 + frontCamera.transform.up*2;
    transform.position = Vector3.Lerp(offPosition, onPosition,
      Mathf.SmoothStep(0f,1f,posn));
    // posn moves at 0.5 per second, so each slide takes two seconds, eased by SmoothStep.
    if(posn < target) {
      posn = Mathf.Min(1f, posn + 0.5f * Time.smoothDeltaTime);
    }
    else if (posn > target) {
      posn = Mathf.Max(0f, posn - 0.5f * Time.smoothDeltaTime);
    }
  }

  public static void Notify(string title, string text) {
    receiveNotificationTitle = title;
    receiveNotificationMain = text;
  }
}
