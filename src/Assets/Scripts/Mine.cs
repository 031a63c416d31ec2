/*
 * Animates a mine. A pulse child grows from zero to five units while fading out over each
 * one-second cycle, and the mine's material steps through animateMaterials every 0.75 s.
 */
using UnityEngine;

public class Mine : MonoBehaviour {
  public Material[] animateMaterials;
  private GameObject pulse;
  private float pulseScale;
  private Color full = new Color(1,0,0,0.5f);
  private Color tint;
  private float animTick;
  private int animFrame;

  void Start() {
    pulse = transform.Find("Pulse").gameObject;
    pulseScale = 0.1f;
  }

  void Update() {
    if(pulse == null) {
      pulse = transform.Find("Pulse").gameObject;
    }
    float a = Mathf.Max(0,Mathf.Min(1,pulseScale));
    pulse.transform.localScale = Vector3.one*5*a;
    tint = new Color(full.r,full.g,full.b,1-a);
    pulse.GetComponent<Renderer>().material.SetColor("_TintColor",tint);
    pulseScale += Time.deltaTime;
    // The defuse check only runs at the end of a pulse cycle, so a defused mine lingers until its
    // current pulse finishes.
    if(pulseScale > 1) {
      if(gameObject.GetComponent<Bullet>().IsDefused()) {
        Destroy(gameObject);
      }
      else {
        pulseScale -= 1;
      }
    }
    animTick -= Time.deltaTime;
    if(animTick < 0) {
      animTick = 0.75f;
      GetComponent<Renderer>().material = animateMaterials[animFrame++];
      if(animFrame >= animateMaterials.Length) animFrame = 0;
    }
  }
}
