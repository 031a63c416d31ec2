/*
 * Runs the pilot-name entry screen, where a cursor moves over an on-screen keyboard whose keys are
 * child objects named by their character. The cursor is driven by mouse hover, by directional
 * controls on a 7×4 grid, or the name is typed directly with A–Z and Backspace. Input builds a
 * name of up to 12 characters in the PilotName text. Submit saves it only if it has at least 3
 * characters, then loads the title scene additively after half a second. A shared cooldown
 * throttles input, and a very large cooldown locks it once the screen is being left.
 * Alt+Shift+F1–F6 writes preset checkpoint data to PlayerPrefs.
 */
using UnityEngine;
using System.Collections;

public class PilotCamera : MonoBehaviour {
	/// <summary>
	/// This is the cursor speed in keyboard-local units per second.
	/// </summary>
	[Range(10, 100)] public float cursorSpeed;
	Transform cursor;
	Vector3 cursorTarget;
	/// <summary>
	/// tx and ty are the grid column (0–6) and row (0–3). They map to a local target of (-15 +
	/// 5·tx, 8 − 4·ty), so tx=2, ty=1 gives (-5, 4).
	/// </summary>
	int tx, ty;
	float cooldown;
	Transform keyboard;
	Ray ray;
	RaycastHit hit;
	bool settled;
	Vector3 oldPos;
	TextMesh pilotName;
	TextMesh caption;
	public AudioClip typeSound, submitSound, badSound;

	void Start()
	{
		Phases.SetPhase(Phases.PHASE_NAME);
		cursor = GameObject.Find("Cursor").transform;
		// The starting target is grid cell (0,0), which matches tx = ty = 0.
		cursorTarget = new Vector3(-15f, 8f, 0f);
		keyboard = GameObject.Find("Keyboard").transform;
		ray = new Ray();
		pilotName = GameObject.Find("PilotName").GetComponent<TextMesh>();
		caption = GameObject.Find("Caption").GetComponent<TextMesh>();
		// Parenting the cursor to the keyboard puts cursor.localPosition, cursorTarget and each
		// key's localPosition in the same keyboard space.
		cursor.parent = keyboard;

		GameObject.Find("Previous").GetComponent<TextMesh>().text = "CURRENT NAME: " + PlayerPrefs.GetString("pilotname", "HECKABOMBER");

	}
	void Update()
	{
		if (Controls.WasCancelPressed())
		{
			Application.LoadLevelAdditive("loadtitle");
			// Returning here and setting a huge cooldown stop any further key handling while the
			// title scene loads.
			cooldown = 999999f;
			return;
		}


		oldPos = cursor.localPosition;
		cursor.localPosition = Vector3.MoveTowards(cursor.localPosition, cursorTarget, cursorSpeed * Time.deltaTime);
		// settled means the cursor moved less than about 0.32 units this frame, which is the
		// square root of 0.1. Confirm is ignored until then, so a key is never chosen while the
		// cursor is still gliding.
		settled = Vector3.SqrMagnitude(oldPos - cursor.localPosition) < 0.1f;
		// Mouse hover casts up to 25 units, and only colliders whose parent is the keyboard
		// retarget the cursor. This does not update tx and ty, so the next directional step jumps
		// from the last grid cell, not from the hovered key.
		if (Crosshair.usingMouse && Physics.Raycast(Camera.main.ScreenPointToRay(Crosshair.mousePosition), out hit, 25) && hit.collider.transform.parent.Equals(keyboard))
		{
			cursorTarget = hit.collider.transform.localPosition;
		}

		cooldown -= Time.deltaTime;
		// While the cooldown runs, the cursor still glides, but every key, direction and confirm
		// below is skipped.
		if (cooldown > 0f)
			return;

		// The else-if chain handles at most one of these keys per frame, and letters take
		// precedence over Backspace and Enter.
		if (Input.GetKeyDown(KeyCode.A))
			Press("A");
		else if (Input.GetKeyDown(KeyCode.B))
			Press("B");
		else if (Input.GetKeyDown(KeyCode.C))
			Press("C");
		else if (Input.GetKeyDown(KeyCode.D))
			Press("D");
		else if (Input.GetKeyDown(KeyCode.E))
			Press("E");
		else if (Input.GetKeyDown(KeyCode.F))
			Press("F");
		else if (Input.GetKeyDown(KeyCode.G))
			Press("G");
		else if (Input.GetKeyDown(KeyCode.H))
			Press("H");
		else if (Input.GetKeyDown(KeyCode.I))
			Press("I");
		else if (Input.GetKeyDown(KeyCode.J))
			Press("J");
		else if (Input.GetKeyDown(KeyCode.K))
			Press("K");
		else if (Input.GetKeyDown(KeyCode.L))
			Press("L");
		else if (Input.GetKeyDown(KeyCode.M))
			Press("M");
		else if (Input.GetKeyDown(KeyCode.N))
			Press("N");
		else if (Input.GetKeyDown(KeyCode.O))
			Press("O");
		else if (Input.GetKeyDown(KeyCode.P))
			Press("P");
		else if (Input.GetKeyDown(KeyCode.Q))
			Press("Q");
		else if (Input.GetKeyDown(KeyCode.R))
			Press("R");
		else if (Input.GetKeyDown(KeyCode.S))
			Press("S");
		else if (Input.GetKeyDown(KeyCode.T))
			Press("T");
		else if (Input.GetKeyDown(KeyCode.U))
			Press("U");
		else if (Input.GetKeyDown(KeyCode.V))
			Press("V");
		else if (Input.GetKeyDown(KeyCode.W))
			Press("W");
		else if (Input.GetKeyDown(KeyCode.X))
			Press("X");
		else if (Input.GetKeyDown(KeyCode.Y))
			Press("Y");
		else if (Input.GetKeyDown(KeyCode.Z))
			Press("Z");
		else if (Input.GetKeyDown(KeyCode.Backspace))
			Delete();
        else if (Input.GetKeyDown(KeyCode.Return)) {
            // Returning after Submit keeps a direction or confirm in the same frame from also
            // being handled.
            Submit();
            return;
        }
        else if (Input.GetKeyDown(KeyCode.KeypadEnter)) {
            Submit();
            return;
        }

        // This runs independently of the letter chain, so with Alt+Shift held each F1–F6 key
        // applies the matching preset 1–6.
        if (Input.GetKey(KeyCode.LeftAlt) && Input.GetKey(KeyCode.LeftShift)) {
            if (Input.GetKeyDown(KeyCode.F1))
                Setup(1);
            else if (Input.GetKeyDown(KeyCode.F2))
                Setup(2);
            else if (Input.GetKeyDown(KeyCode.F3))
                Setup(3);
            else if (Input.GetKeyDown(KeyCode.F4))
                Setup(4);
            else if (Input.GetKeyDown(KeyCode.F5))
                Setup(5);
            else if (Input.GetKeyDown(KeyCode.F6))
                Setup(6);
        }        

        // Each direction is checked separately, so two directions pressed in one frame both apply.
        // The bounds keep tx in 0–6 and ty in 0–3, and each step sets a 0.2-second cooldown.
        if (Controls.WasCursorRightPressed() && tx < 6) {
            tx++;
            cursorTarget.Set(-15 + tx * 5, 8 - ty * 4, 0);
            cooldown = 0.2f;
        }

        if (Controls.WasCursorLeftPressed() && tx > 0) {
            tx--;
            cursorTarget.Set(-15 + tx * 5, 8 - ty * 4, 0);
            cooldown = 0.2f;
        }

        if (Controls.WasCursorUpPressed() && ty > 0) {
            ty--;
            cursorTarget.Set(-15 + tx * 5, 8 - ty * 4, 0);
            cooldown = 0.2f;
        }

        if (Controls.WasCursorDownPressed() && ty < 3) {
            ty++;
            cursorTarget.Set(-15 + tx * 5, 8 - ty * 4, 0);
            cooldown = 0.2f;
        }

        // The cooldown is set before Press so a held confirm cannot fire again on the next frame.
        if (Controls.WasConfirmPressed() && settled) {
            cooldown = 0.2f;
            Press();
        }
	}

    /// <summary>
    /// Press finds the key under the cursor target rather than the cursor's current position.
    /// </summary>
    void Press()
    {
        // The keyboard-local target is converted to world space and probed with a 0.5-unit sphere.
        // When spheres overlap, the first collider returned decides the key, and if nothing is
        // there the press does nothing.
        Collider[] hits = Physics.OverlapSphere(keyboard.TransformPoint(cursorTarget), 0.5f);
        if (hits.Length > 0)
        {
            string c = hits[0].gameObject.name;
            // A key named "!" acts as delete instead of adding a character.
            if (c.Equals("!"))
            {
                Delete();
                return;
            }
            if (c.Equals("_"))
                c = "_";
            Press(c);
        }
    }

    void Press(string c) 
    {
        // Any edit clears the error caption left by a failed submit.
        caption.text = string.Empty;
        // "_" submits instead of typing. Any other character is appended only while the name is
        // under 12 characters; at 12, the bad sound plays and the text is unchanged.
        if (c.Equals("_")) {
            Submit();
        } else if (pilotName.text.Length < 12) {
            GetComponent<AudioSource>().PlayOneShot(typeSound);
            pilotName.text += c;
        } else {
            GetComponent<AudioSource>().PlayOneShot(badSound);
        }
    }

    void Delete()
    {
        caption.text = string.Empty;
        // Lengths 1 and above both remove the last character. An empty name plays the bad sound
        // instead.
        if (pilotName.text.Length == 1) {
            GetComponent<AudioSource>().PlayOneShot(typeSound);
            pilotName.text = string.Empty;
        } else if (pilotName.text.Length > 0) {
            GetComponent<AudioSource>().PlayOneShot(typeSound);
            pilotName.text =  pilotName.text.Substring(0, pilotName.text.Length-1);
        } else {
            GetComponent<AudioSource>().PlayOneShot(badSound);
        }
    }

	void Submit()
	{
		// Names shorter than 3 characters are rejected with a caption, and the screen stays open
		// for more input.
		if (pilotName.text==null || pilotName.text.Length<3) {
			caption.text = "TOO SHORT! MINIMUM 3 CHARACTERS";
			GetComponent<AudioSource>().PlayOneShot(badSound);
		} else {
            PlayerPrefs.SetString("pilotname", pilotName.text);
            pilotName.color = Color.yellow;
            // The huge cooldown locks input during the half-second delay before the title scene
            // loads.
            cooldown = 999999f;
            GetComponent<AudioSource>().PlayOneShot(submitSound);
            // The first successful submit also stores pilotname_done = 1, and both paths then
            // return to the title.
            if (PlayerPrefs.GetInt("pilotname_done", 0) == 1)
                StartCoroutine("Title");
            else {
                PlayerPrefs.SetInt("pilotname_done", 1);
                StartCoroutine("Title");
            }
        }
    }

    /// <summary>
    /// The coroutine is started by name from Submit, waits half a second after the submit sound
    /// starts, and then loads the title scene on top of the current one.
    /// </summary>
    IEnumerator Title()
    {
        yield return new WaitForSeconds(0.5f);
        Application.LoadLevelAdditive("loadtitle");
    }

    IEnumerator Play()
    {
        yield return new WaitForSeconds(0.5f);
        Application.LoadLevelAdditive("loadplay");
    }

    /// <summary>
    /// Setup writes three checkpoint save blocks with rising levels (11, 21, 31) and rising stat
    /// values. It also sets "modified", max_checkpoint 4 and 999 continues. Account-specific keys
    /// are built by appending Hiscores.accountid.
    /// </summary>
    void Setup(int w) 
    {
        PlayerPrefs.SetInt("modified", 1);
        PlayerPrefs.SetInt("max_checkpoint", 4);
        PlayerPrefs.SetInt("continues", 999);        
        PlayerPrefs.SetInt("checkpoint1_"+Hiscores.accountid, 1);
        PlayerPrefs.SetInt("checkpoint1_arcchain", 1);        
        PlayerPrefs.SetInt("checkpoint1_arcchain_upgrade", 0);        
        PlayerPrefs.SetInt("checkpoint1_armor", 1);        
        PlayerPrefs.SetInt("checkpoint1_buff_turborecharge", 1);        
        PlayerPrefs.SetInt("checkpoint1_cannon", 1);        
        PlayerPrefs.SetInt("checkpoint1_cannon_upgrade", 0);        
        PlayerPrefs.SetInt("checkpoint1_continues", 999);        
        PlayerPrefs.SetInt("checkpoint1_level", 11);        
        PlayerPrefs.SetInt("checkpoint1_miningbeam", 1);        
        PlayerPrefs.SetInt("checkpoint1_miningbeam_upgrade", 0);        
        PlayerPrefs.SetInt("checkpoint1_missile", 1);        
        PlayerPrefs.SetInt("checkpoint1_missile_upgrade", 0);        
        PlayerPrefs.SetInt("checkpoint1_multifire", 2);        
        PlayerPrefs.SetInt("checkpoint1_power", 2);        
        PlayerPrefs.SetInt("checkpoint1_rate", 2);        
        PlayerPrefs.SetInt("checkpoint1_salvage", 100000);        
        PlayerPrefs.SetInt("checkpoint1_satellites", 1);        
        PlayerPrefs.SetInt("checkpoint1_satellites_upgrade", 0);        
        PlayerPrefs.SetInt("checkpoint1_serpentine", 1);        
        PlayerPrefs.SetInt("checkpoint1_serpentine_upgrade", 0);        
        PlayerPrefs.SetInt("checkpoint1_shields", 9);        
        PlayerPrefs.SetInt("checkpoint1_slurp", 1);        
        PlayerPrefs.SetInt("checkpoint1_speed", 1);        
        PlayerPrefs.SetInt("checkpoint1_smarts", 3);        
        // w selects the secondary weapon stored for the checkpoint. Values outside 1–6 leave any
        // existing secondary untouched.
        switch (w) {
            case 1: PlayerPrefs.SetString("checkpoint1_secondary", "miningbeam"); break;
            case 2: PlayerPrefs.SetString("checkpoint1_secondary", "missile"); break;
            case 3: PlayerPrefs.SetString("checkpoint1_secondary", "arcchain"); break;
            case 4: PlayerPrefs.SetString("checkpoint1_secondary", "cannon"); break;
            case 5: PlayerPrefs.SetString("checkpoint1_secondary", "serpentine"); break;
            case 6: PlayerPrefs.SetString("checkpoint1_secondary", "satellites"); break;
        }
        PlayerPrefs.SetInt("checkpoint2_" + Hiscores.accountid, 1);
        PlayerPrefs.SetInt("checkpoint2_arcchain", 1);
        PlayerPrefs.SetInt("checkpoint2_arcchain_upgrade", 1);
        PlayerPrefs.SetInt("checkpoint2_armor", 2);
        PlayerPrefs.SetInt("checkpoint2_buff_turborecharge", 1);
        PlayerPrefs.SetInt("checkpoint2_buff_shieldrecharge", 1);
        PlayerPrefs.SetInt("checkpoint2_cannon", 1);
        PlayerPrefs.SetInt("checkpoint2_cannon_upgrade", 1);
        PlayerPrefs.SetInt("checkpoint2_continues", 999);
        PlayerPrefs.SetInt("checkpoint2_level", 21);
        PlayerPrefs.SetInt("checkpoint2_miningbeam", 1);
        PlayerPrefs.SetInt("checkpoint2_miningbeam_upgrade", 1);
        PlayerPrefs.SetInt("checkpoint2_missile", 1);
        PlayerPrefs.SetInt("checkpoint2_missile_upgrade", 1);
        PlayerPrefs.SetInt("checkpoint2_multifire", 3);
        PlayerPrefs.SetInt("checkpoint2_power", 2);
        PlayerPrefs.SetInt("checkpoint2_rate", 3);
        PlayerPrefs.SetInt("checkpoint2_salvage", 100000);
        PlayerPrefs.SetInt("checkpoint2_satellites", 1);
        PlayerPrefs.SetInt("checkpoint2_satellites_upgrade", 1);
        PlayerPrefs.SetInt("checkpoint2_serpentine", 1);
        PlayerPrefs.SetInt("checkpoint2_serpentine_upgrade", 1);
        PlayerPrefs.SetInt("checkpoint2_shields", 9);
        PlayerPrefs.SetInt("checkpoint2_slurp", 2);
        PlayerPrefs.SetInt("checkpoint2_speed", 2);
        PlayerPrefs.SetInt("checkpoint2_smarts", 3);
        switch (w) {
            case 1: PlayerPrefs.SetString("checkpoint2_secondary", "miningbeam"); break;
            case 2: PlayerPrefs.SetString("checkpoint2_secondary", "missile"); break;
            case 3: PlayerPrefs.SetString("checkpoint2_secondary", "arcchain"); break;
            case 4: PlayerPrefs.SetString("checkpoint2_secondary", "cannon"); break;
            case 5: PlayerPrefs.SetString("checkpoint2_secondary", "serpentine"); break;
            case 6: PlayerPrefs.SetString("checkpoint2_secondary", "satellites"); break;
        }
        PlayerPrefs.SetInt("checkpoint3_" + Hiscores.accountid, 1);
        PlayerPrefs.SetInt("checkpoint3_arcchain", 1);
        PlayerPrefs.SetInt("checkpoint3_arcchain_upgrade", 1);
        PlayerPrefs.SetInt("checkpoint3_armor", 3);
        PlayerPrefs.SetInt("checkpoint3_buff_turborecharge", 1);
        PlayerPrefs.SetInt("checkpoint3_buff_shieldrecharge", 1);
        PlayerPrefs.SetInt("checkpoint3_buff_smartpower", 1);
        PlayerPrefs.SetInt("checkpoint3_cannon", 1);
        PlayerPrefs.SetInt("checkpoint3_cannon_upgrade", 1);
        PlayerPrefs.SetInt("checkpoint3_continues", 999);
        PlayerPrefs.SetInt("checkpoint3_level", 31);
        PlayerPrefs.SetInt("checkpoint3_miningbeam", 1);
        PlayerPrefs.SetInt("checkpoint3_miningbeam_upgrade", 1);
        PlayerPrefs.SetInt("checkpoint3_missile", 1);
        PlayerPrefs.SetInt("checkpoint3_missile_upgrade", 1);
        PlayerPrefs.SetInt("checkpoint3_multifire", 3);
        PlayerPrefs.SetInt("checkpoint3_power", 3);
        PlayerPrefs.SetInt("checkpoint3_rate", 3);
        PlayerPrefs.SetInt("checkpoint3_salvage", 100000);
        PlayerPrefs.SetInt("checkpoint3_satellites", 1);
        PlayerPrefs.SetInt("checkpoint3_satellites_upgrade", 1);
        PlayerPrefs.SetInt("checkpoint3_serpentine", 1);
        PlayerPrefs.SetInt("checkpoint3_serpentine_upgrade", 1);
        PlayerPrefs.SetInt("checkpoint3_shields", 9);
        PlayerPrefs.SetInt("checkpoint3_slurp", 3);
        PlayerPrefs.SetInt("checkpoint3_speed", 3);
        PlayerPrefs.SetInt("checkpoint3_smarts", 3);
        switch (w) {
            case 1: PlayerPrefs.SetString("checkpoint3_secondary", "miningbeam"); break;
            case 2: PlayerPrefs.SetString("checkpoint3_secondary", "missile"); break;
            case 3: PlayerPrefs.SetString("checkpoint3_secondary", "arcchain"); break;
            case 4: PlayerPrefs.SetString("checkpoint3_secondary", "cannon"); break;
            case 5: PlayerPrefs.SetString("checkpoint3_secondary", "serpentine"); break;
            case 6: PlayerPrefs.SetString("checkpoint3_secondary", "satellites"); break;
        }
        // Each account unlock key is set to the value stored under its matching "_requires" key,
        // or 0 if that key is absent.
        PlayerPrefs.SetInt("unlockduel_" + Hiscores.accountid, PlayerPrefs.GetInt("unlockduel_requires", 0));
        PlayerPrefs.SetInt("unlocksurvival_" + Hiscores.accountid, PlayerPrefs.GetInt("unlocksurvival_requires", 0));
        PlayerPrefs.SetInt("unlockhardcore_" + Hiscores.accountid, PlayerPrefs.GetInt("unlockhardcore_requires", 0));
        PlayerPrefs.SetInt("duel_" + Hiscores.accountid, PlayerPrefs.GetInt("duel_requires", 0));
        PlayerPrefs.SetInt("duel_" + Hiscores.accountid, PlayerPrefs.GetInt("duel_requires", 0));
        // The Hint text confirms which preset number was written.
        GameObject.Find("Hint").GetComponent<TextMesh>().text = "APPLIED " + w.ToString();
    }
}
