/*
 * Runs a collectible's lifetime. It floats for a time set by difficulty and can be pulled toward
 * the player according to the saved "current_slurp" level, then blinks and shrinks for two seconds
 * before destroying itself. End-of-round phases either force that fade or remove the pickup at
 * once.
 */
using UnityEngine;

public class Pickup : MonoBehaviour
{
	const int MODE_FLOAT = 1;
	const int MODE_FADE = 2;
	int mode = MODE_FLOAT;
	Transform player;
	public bool alwaysSlurp;
	Vector3 baseScale;
	float duration;
	bool shouldShrink;
	float speed;
	float slurp;
	float slurpDistance;

	void Start()
	{
		slurp = (float)PlayerPrefs.GetInt("current_slurp", 0);
		baseScale = transform.localScale;
		// A higher difficulty shortens the float time: difficulty 2 gives 5 seconds. An
		// alwaysSlurp pickup effectively never expires on its own.
		duration = 10f / Phases.difficulty;
		if (alwaysSlurp)
			duration = 999f;
		if (PlayerPrefs.GetInt("current_slurp", 0) > 0)
			shouldShrink = true;
		if (tag != "coin")
			shouldShrink = false;
		if (player == null && GameObject.Find("Player") != null)
			player = GameObject.Find("Player").transform;
		if (slurp > 0)
			slurpDistance = 2f + (3 * slurp);
	}

	void Update()
	{
		if (Phases.phase == Phases.PHASE_END_PREP | Phases.phase == Phases.PHASE_END_SWEEP)
		{
			if (mode != MODE_FADE)
			{
				GetComponent<ParticleSystem>().Stop();
				mode = MODE_FADE;
				duration = 2;
			}
		}
		else if (Phases.phase == Phases.PHASE_END_PAN | Phases.phase == Phases.PHASE_END_DISTANCE | Phases.phase == Phases.PHASE_END_EXPLODE | Phases.phase == Phases.PHASE_END_JUMP)
		{
			Destroy(gameObject);
		}

		switch (mode)
		{
			case MODE_FLOAT:
				if (alwaysSlurp)
				{
					// speed starts at zero and builds up every frame, so the pull accelerates from
					// rest.
					transform.position = Vector3.MoveTowards(transform.position, player.transform.position, speed * Time.smoothDeltaTime);
					speed += Time.smoothDeltaTime * 5f;
				}
				else if (slurp > 0 && tag != "rampage" && Vector3.Distance(player.position, transform.position) < slurpDistance)
				{
					transform.position = Vector3.MoveTowards(transform.position, player.transform.position, speed * Time.smoothDeltaTime);
					speed += 25f * Time.smoothDeltaTime;
				}
				if (shouldShrink)
					transform.localScale = baseScale * Mathf.Min(1, Vector3.Distance(player.position, transform.position) / 2.5f);
				else
					transform.localScale = baseScale;

				// Past 25 units from the origin, the pickup drifts back inward at one unit per
				// second.
				if (transform.position.magnitude > 25f)
				{
					transform.position -= transform.position.normalized * Time.deltaTime;
				}

				// The lifetime only counts down at full scale, so a coin that is shrinking near
				// the player does not expire.
				if (transform.localScale.x >= baseScale.x)
				{
					duration -= Time.deltaTime;
					if (duration < 0f)
					{
						GetComponent<ParticleSystem>().Stop();
						mode = MODE_FADE;
						duration = 2;
					}
				}
				break;
			case MODE_FADE:
				if (slurp > 0 && tag != "rampage" && Vector3.Distance(player.position, transform.position) < slurpDistance)
				{
					transform.position = Vector3.MoveTowards(transform.position, player.transform.position, speed * Time.smoothDeltaTime);
					speed += 25f * Time.smoothDeltaTime;
				}
				// duration starts the fade at 2, so the scale falls from full to zero over two
				// seconds while the renderer toggles every frame to blink.
				transform.localScale = baseScale * Mathf.Min(1, duration * 0.5f);
				GetComponent<Renderer>().enabled = !GetComponent<Renderer>().enabled;
				duration -= Time.deltaTime;
				if (duration <= 0f)
					Destroy(gameObject);
				break;
		}

	}
}
