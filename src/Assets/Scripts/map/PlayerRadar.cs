/*
 * Keeps a radar pointer on the player and turns it toward a target chosen every 0.25 s during
 * play. On planet levels the target is the camera's warship. Failing that, and with no layer 9
 * collider (mask 512) within 20 units, it is the nearest Gidrahs child. On asteroid and saucer
 * levels, with no layer 12 collider (mask 4096) within 20 units, it is the nearest asteroid-tagged
 * child. Between checks the pointer swings from the old target's position to the new one and
 * grows. Outside play, or with no target, it shrinks and hides.
 */
using UnityEngine;

public class PlayerRadar : MonoBehaviour {
	
	Vector3 oldPosition = Vector3.zero;
	Vector2 texOff = Vector2.zero;
	Transform player;
	float tick;
	Renderer pointer;
	Transform target;
	Transform oldTarget;
	bool state;
	float alter;
	float anim;
	Transform gidrahNode;
	Transform asteroidNode;
	PlayerCamera cameraLogic;
	
	/// <summary>
	/// LateUpdate runs after every Update, so the copied player position is this frame's.
	/// </summary>
	void LateUpdate () {
		if(player == null) {
			player = GameObject.Find("Player").transform;
			pointer = (Renderer)transform.FindChild("RadarPointer").GetComponent(typeof(Renderer));
			gidrahNode = GameObject.Find("Gidrahs").transform;
			asteroidNode = GameObject.Find("Asteroids").transform;
			cameraLogic = (PlayerCamera)GameObject.Find("Main Camera").GetComponent(typeof(PlayerCamera));
		}
		transform.position = player.transform.position; 
		
		if(Phases.phase != Phases.PHASE_PLAY) {
			tick = 1;
			state = false;
			// Shrinks 2 units per second; below 0.01 it snaps to zero and the renderer is
			// disabled.
			if(pointer.transform.localScale.x > 0.01f) {
				pointer.transform.localScale = Vector3.one * Mathf.Max(0, pointer.transform.localScale.x - 2 * Time.deltaTime);
			} else {
				pointer.transform.localScale = Vector3.zero;
				pointer.enabled = false;
			}
		} else {
			// Every 0.05 s the texture offset steps by 0.25 and wraps to 0 after 0.75, cycling
			// four frames.
			anim += Time.deltaTime*20;
			if(anim >= 1.0f) {
				anim = 0.0f;
				pointer.material.mainTextureOffset = texOff;
				texOff.Set(texOff.x + 0.25f >= 1.0f ? 0 : texOff.x + 0.25f, 0);	
			}

			tick -= 4 * Time.deltaTime;
			if(tick <= 0) {
				tick = 1;
				if(Phases.levelType == Phases.LEVEL_TYPE_PLANET && cameraLogic.GetWarship() != null) {
					oldTarget = target;
					target = cameraLogic.GetWarship().transform;
					pointer.enabled = true;
					state = true;
					// A new target restarts the swing by resetting alter to 0.
					if(oldTarget != null && oldTarget != target) {
						alter = 0;	
					}
				} else if(Phases.levelType == Phases.LEVEL_TYPE_PLANET && !Physics.CheckSphere(transform.position, 20, 512)) {
					// point at the nearest gidrah
					GameObject nearest = null;
					float nearestDistance = 999;
					int i = -1;
					while(++i < gidrahNode.childCount) {
						float d = Vector3.Distance(transform.position, gidrahNode.GetChild(i).position);
						if(d < nearestDistance) {
							nearestDistance = d;
							nearest = gidrahNode.GetChild(i).gameObject;
						}
					}
					// Retargets only when alter is 0 or 1, so a swing already under way finishes
					// first.
					if(nearest != null && (alter == 0 || alter == 1)) {
						oldTarget = target;
						target = nearest.transform;
						pointer.enabled = true;
						state = true;
						if(oldTarget != null && oldTarget != target) {
							alter = 0;	
						}
					}
				} else if((Phases.levelType == Phases.LEVEL_TYPE_ASTEROIDS || Phases.levelType == Phases.LEVEL_TYPE_SAUCER) && !Physics.CheckSphere(transform.position, 20, 4096)) {
					// point at the nearest asteroid
					GameObject nearest = null;
					float nearestDistance = 999;
					int i = -1;
					while(++i < asteroidNode.childCount) {
						if(asteroidNode.GetChild(i).tag == "asteroid") {
							float d = Vector3.Distance(transform.position, asteroidNode.GetChild(i).position);
							if(d < nearestDistance) {
								nearestDistance = d;
								nearest = asteroidNode.GetChild(i).gameObject;
							}
						}
					}
					if(nearest != null && (alter == 0 || alter == 1)) {
						oldTarget = target;
						target = nearest.transform;
						pointer.enabled = true;
						state = true;
						if(oldTarget != null && oldTarget != target) {
							alter = 0;	
						}
					}
				} else {
					state = false;
				}
			} else if(pointer.enabled == true) {
				if(oldTarget != null) oldPosition = oldTarget.position;
				if(target != null) {
					pointer.transform.localScale = Vector3.one * Mathf.Min(0.5f, pointer.transform.localScale.x + 0.5f * Time.deltaTime);
					// alter rises 0→1 over one second; at 0.5 the pointer faces the midpoint
					// between the old and new positions.
					transform.LookAt(Vector3.Lerp(oldPosition, target.position, alter));
					alter = Mathf.Min(1, alter + Time.deltaTime);
				} else {
					target = null;	
					state = false;
				}
				
				// fade out pointer
				if(state == false) {
					if(pointer.transform.localScale.x > 0.01f) {
						pointer.transform.localScale = Vector3.one * Mathf.Max(0, pointer.transform.localScale.x - 2 * Time.deltaTime);
					} else {
						pointer.transform.localScale = Vector3.zero;
						pointer.enabled = false;
						// With oldTarget cleared, the next target found doesn't reset alter.
						oldTarget = null;
					}
				}
			}
		}
	}
}
