/*
 * Rate-limits destruction through a singleton. The level drains by one per second. Attempt
 * succeeds only while the level is below half the limit, adding size capped at 10.
 */
using UnityEngine;

public class DestructionModerator : MonoBehaviour{
	float level = 0;
	float cutoff = 0;
	float limit = 10f;

	private static DestructionModerator instance = null;
	public static DestructionModerator Instance {
		get { return instance;}
	}

	void Awake(){
		instance = this;
	}

	void OnValidate(){
		if (instance == null) {
			instance = this;
		}
	}
	
	void Start(){
		cutoff = limit / 2f;
	}
	
	void Update(){
		level = Mathf.Max (0, level - Time.deltaTime);
	}

	public bool Attempt(float size){
		if (level < cutoff) {
			level = Mathf.Min (limit, level + size);
			return true;
		}
		return false;
	}
}
