/*
 * Drives a one-shot blast. The sphere grows to maxScale as alpha falls, its shockwave ring widens
 * and fades, and once the shockwave alpha reaches zero the object hides itself and is destroyed.
 * OnCollisionEnter collects touching objects into victims until the strike, and Update then calls
 * StrikeVictims once to damage or push them by layer. Every frame it also damages enemy missiles
 * inside the blast radius.
 */
using UnityEngine;
using System;

public class MeteorSmart : MonoBehaviour {
  public float maxScale;
  public int damage;
  public int armorPenetration;

  private GameObject shockwave;
  private System.Collections.ArrayList victims;
  private bool done;
  private bool upgraded;
  private int effectiveDamage;

  // Animation properties
  private float alpha = 1;//object alpha
  private float scaleUp = 5;
  private float shockAlpha = 1;
  private float shockScale = 0.9f;
  private bool struck;

  void Start() {
    shockwave = transform.Find("Shockwave").gameObject;
    victims = new System.Collections.ArrayList();
    transform.localScale = Vector3.one * 0.01f;
    // Damage scales with difficulty and is rounded down, e.g. damage 10 at difficulty 1.5 gives
    // 15.
    effectiveDamage = Mathf.FloorToInt(damage * Phases.difficulty);
  }

  void Update() {
    if(done) return;
    if(shockAlpha == 0) {
      done = true;
      Destroy(gameObject,10);
      GetComponent<Renderer>().enabled = false;
      shockwave.GetComponent<Renderer>().enabled = false;
      return;
    }
    if(alpha == 0) {
      GetComponent<Collider>().enabled = false;
    }
    // Cubic ease: alpha 1 gives scale 0 and alpha 0.5 gives 0.875 of maxScale. At 1.9 per second
    // alpha reaches zero after about 0.53 s, and the shockwave at 1.1 per second after about 0.91
    // s.
    transform.localScale = Vector3.one * maxScale * ( 1-(alpha*alpha*alpha));
    shockwave.transform.localScale = Vector3.one * (1-alpha*alpha*alpha+shockScale);
    shockScale = Mathf.Min(2, shockScale + Time.deltaTime);
    alpha = Mathf.Max(0, alpha - 1.9f*Time.deltaTime);
    shockAlpha = Mathf.Max(0, shockAlpha - 1.1f*Time.deltaTime);
    // Only asteroid and saucer levels strike, and elsewhere victims are gathered but never hit.
    // The struck flag limits this to one strike, made once the blast is past about 96% of
    // maxScale.
    if((Phases.levelType == Phases.LEVEL_TYPE_ASTEROIDS |
        Phases.levelType == Phases.LEVEL_TYPE_SAUCER) &&
        alpha < 0.33f && struck == false) {
      struck = true;
      StrikeVictims();
    }
    GetComponent<Renderer>().material.SetFloat("_Alpha",alpha*3);
    shockwave.GetComponent<Renderer>().material.SetColor("_TintColor",
      new Color(1,0.33f,0, shockAlpha*shockAlpha));

    // Check all special bullets in range
    GameObject[] bullets = GameObject.FindGameObjectsWithTag("bullet");
    int bulletIndex= -1;
    while(++bulletIndex < bullets.Length) {
      if(bullets[bulletIndex].layer == LayerMask.NameToLayer("gidrahmissile")) {
        // The radius check uses half the current uniform scale, so a missile takes damage on every
        // frame it stays inside, not just once.
        if(Vector3.Distance(transform.position,
                            bullets[bulletIndex].transform.position)
           < 0.5f * transform.localScale.x) {
          // Indirect hit happens.
          bullets[bulletIndex].GetComponent<Bullet>().DealDamage(
            effectiveDamage, armorPenetration);
        }
      }
    }
  }

  void OnCollisionEnter(Collision c) {
    if(struck) return;
    // Each object is recorded once. Pickups are destroyed on contact instead of waiting for the
    // strike.
    if(victims.Contains(c.gameObject)) return;
    victims.Add(c.gameObject);
    if(c.gameObject.layer == LayerMask.NameToLayer("pickup")) {
      Destroy(c.gameObject);
    }
  }

  void StrikeVictims() {
    int j = -1;
    while(++j < victims.Count) {
      GameObject victim = (GameObject)victims[j];
      if(victim == null) continue;
      if (victim.gameObject.tag == "penetrator") continue;
      if(victim.gameObject.layer == LayerMask.NameToLayer("player")) {
        victim.gameObject.GetComponent<Player>().DealDamage(effectiveDamage, armorPenetration);
      }
      else if(victim.gameObject.layer == LayerMask.NameToLayer("gidrah")) {
        victim.gameObject.GetComponent<Gidrah>().DealDamage(effectiveDamage, armorPenetration);
      }
      else if(victim.gameObject.layer == LayerMask.NameToLayer("gidrahbullet")) {
        victim.gameObject.GetComponent<Bullet>().Hit();
      }
      else if(victim.gameObject.layer == LayerMask.NameToLayer("obstacle")) {
        // Obstacles are pushed with a force proportional to their mass and to maxScale, over a
        // radius of twice the current scale, and they take five times the normal damage.
        victim.GetComponent<Rigidbody>().AddExplosionForce(
          victim.GetComponent<Rigidbody>().mass*500f*maxScale,
          transform.position,
          transform.localScale.x*2);
        victim.gameObject.GetComponent<Asteroid>().
          DealDamage(5*effectiveDamage,armorPenetration);
      }
    }
  }
}
