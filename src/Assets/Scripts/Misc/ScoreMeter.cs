/*
 * Rolls the shown score up toward Player.GetScore() about every 0.05 s, taking the largest step
 * that doesn't overshoot.
 */
using UnityEngine;

public class ScoreMeter : MonoBehaviour {
	
	Player player;
	int displayedScore;
	float displayTick;
	TextMesh display;
	
	void Update () {
		if(player == null) player = GameObject.Find("Player").GetComponent<Player>();
		if(display == null) display = (TextMesh)gameObject.GetComponent(typeof(TextMesh));
		
		displayTick -= Time.deltaTime;
		if(displayTick < 0) {
			// Leftover negative time carries into the next interval, floored at 0.01 s so one long
			// frame doesn't queue several steps.
			displayTick = Mathf.Max(0.01f, displayTick + 0.05f);
			int score = player.GetScore();
			if(displayedScore != score) {
				// Counts up only; e.g. shown 0, score 20000: +15000 gives 15000, then the
				// remaining gap of 5000 is not above 5000, so the next step is +750.
				if(displayedScore < score - 15000) displayedScore += 15000;
				else if(displayedScore < score - 5000) displayedScore += 5000;
				else if(displayedScore < score - 750) displayedScore += 750;
				else if(displayedScore < score - 100) displayedScore += 100;
				else if(displayedScore < score - 25) displayedScore += 25;
				else if(displayedScore < score - 2) displayedScore += 2;
				else if(displayedScore < score) displayedScore++;
				display.text = displayedScore.ToString();
			}
		}
	}
}
