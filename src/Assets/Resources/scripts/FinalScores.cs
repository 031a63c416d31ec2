/*
 * Shows a level's results on a pane of five child text meshes. Run gathers every tally row and the
 * achievements text up front, blanks the texts and restarts the fade; Update then fades the pane
 * in and reveals one more row each rowInterval seconds. One interval after the last row, the
 * awards and the prompt appear and the reveal stops, so with ten rows and the default 0.4 s the
 * prompt shows after about 4.4 s. Rows are revealed only after Run, since it is the only place
 * that sets running.
 */
using UnityEngine;
using System.Collections;

public class FinalScores : MonoBehaviour {
	
	// the results pane at the end of a campaign level: the level's tallies come in one row at a time,
	// then the achievements won during the level, then the prompt (Player ends the level on fire or click)
	
	public float rowInterval = 0.4f;
	
	private TextMesh titleText;
	private TextMesh captionsText;
	private TextMesh valuesText;
	private TextMesh awardsText;
	private TextMesh promptText;
	
	private ArrayList captions = new ArrayList();
	private ArrayList values = new ArrayList();
	private string awards;
	
	private bool running;
	private int shown;
	private float tick;
	private float alpha;
	
	// called by PlayerCamera right after it reactivates the pane, before this component's Start
	public void Run() {
		titleText = FindText("FinalTitle");
		captionsText = FindText("FinalCaptions");
		valuesText = FindText("FinalValues");
		awardsText = FindText("FinalAwards");
		promptText = FindText("FinalPrompt");
		
		Player player = GameObject.Find("Player").GetComponent<Player>();
		PlayerCamera cameraLogic = PlayerCamera.Instance;
		
		captions.Clear();
		values.Clear();
		AddRow("SCORE", player.GetScoreThisPeriod().ToString());
		AddRow("KILLS", player.GetKillsThisPeriod().ToString());
		AddRow("ASTEROIDS", player.GetAsteroidsThisPeriod().ToString());
		AddRow("PICKUPS", player.GetPIckupsThisPeriod().ToString());
		AddRow("SALVAGE", player.GetSalvageThisPeriod().ToString());
		// Only an asteroid level with a positive salvage target gets the MET/MISSED row; a missing
		// PlayerCamera skips it.
		if (Phases.levelType == Phases.LEVEL_TYPE_ASTEROIDS && cameraLogic != null && cameraLogic.GetSalvageTarget() > 0) {
			AddRow("SALVAGE TARGET", cameraLogic.MetSalvageTarget() ? "MET" : "MISSED");
		}
		// The blank row separates the level's tallies from the running totals and still takes one
		// reveal interval.
		AddRow("", "");
		AddRow("TOTAL SCORE", player.GetScore().ToString());
		AddRow("TOTAL KILLS", player.GetKills().ToString());
		AddRow("TOTAL ASTEROIDS", player.GetAsteroids().ToString());
		
		awards = string.Empty;
		ArrayList won = Cheevo.GetAwards();
		if (won.Count > 0) {
			awards = "ACHIEVEMENTS";
			foreach (string k in won) {
				awards += "\n" + Cheevo.GetTitle(k);
			}
		}
		
		SetText(titleText, "LEVEL " + Phases.current_level + " COMPLETE");
		SetText(captionsText, string.Empty);
		SetText(valuesText, string.Empty);
		SetText(awardsText, string.Empty);
		SetText(promptText, string.Empty);
		
		shown = 0;
		tick = 0f;
		alpha = 0f;
		SetAlpha(alpha);
		running = true;
	}
	
	void Update() {
		if (alpha < 1f) {
			// Fades in over half a second: at 60 frames per second each frame adds about 0.033,
			// reaching 1 after 30 frames.
			alpha = Mathf.Min(1f, alpha + Time.deltaTime * 2f);
			SetAlpha(alpha);
		}
		
		if (!running) {
			return;
		}
		
		tick += Time.deltaTime;
		if (tick < rowInterval) {
			return;
		}
		tick = 0f;
		
		if (shown < captions.Count) {
			shown++;
			string c = string.Empty;
			string v = string.Empty;
			// Both columns are rebuilt from the first shown rows on each step, which keeps caption
			// and value lines aligned; shown 3 gives three lines in each.
			for (int i = 0; i < shown; ++i) {
				c += (string)captions[i] + "\n";
				v += (string)values[i] + "\n";
			}
			SetText(captionsText, c);
			SetText(valuesText, v);
		} else {
			SetText(awardsText, awards);
			SetText(promptText, "PRESS FIRE OR CLICK TO CONTINUE");
			running = false;
		}
	}
	
	void AddRow(string caption, string value) {
		captions.Add(caption);
		values.Add(value);
	}
	
	TextMesh FindText(string n) {
		Transform t = transform.Find(n);
		if (t == null) {
			return null;
		}
		return t.GetComponent<TextMesh>();
	}
	
	void SetText(TextMesh tm, string s) {
		if (tm != null) {
			tm.text = s;
		}
	}
	
	void SetAlpha(float a) {
		SetAlpha(titleText, Color.white, a);
		SetAlpha(captionsText, Color.gray, a);
		SetAlpha(valuesText, Color.white, a);
		SetAlpha(awardsText, Color.yellow, a);
		SetAlpha(promptText, Color.white, a);
	}
	
	void SetAlpha(TextMesh tm, Color col, float a) {
		if (tm != null) {
			col.a = a;
			tm.color = col;
		}
	}
}
