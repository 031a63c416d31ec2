/*
 * Runs the upgrade shop between levels. Start reads saved progress from PlayerPrefs, applies
 * display tweaks and any personal-best salvage bonus, and Load paints the button grid from the
 * saved upgrade levels. Each frame, Update moves a cursor over the grid (columns 0-5, rows 0-6) by
 * stick or mouse ray and animates it between cells. When the cursor lands, CursorArrived fills the
 * info panel. Update routes the buy input to Buy and the confirm input to the exit flow. Buy
 * spends salvage, writes the new level or unlock to PlayerPrefs and reloads through Load, so the
 * display is rebuilt from the saved values. Leaving slides the UI away, stores salvage, advances
 * the level and loads the next scene additively.
 */
using UnityEngine;
using InControl;

public class Shop : MonoBehaviour {
	
	/// <summary>
	/// One array per upgrade track, ordered by tier; SetupLevelButtons marks index i checked,
	/// staged or void by comparing i with the saved level for that track.
	/// </summary>
	public GameObject[]	multifireButtons;
	public GameObject[]	powerButtons;
	public GameObject[]	rateButtons;
	public GameObject[]	speedButtons;
	public GameObject[]	slurpButtons;
	public GameObject[]	smartButtons;
	public GameObject[]	shieldButtons;
	public GameObject[]	armorButtons;
	
	/// <summary>
	/// Overlay that UpdateButtons adds as a second material slot on checked, unlocked and equipped
	/// buttons.
	/// </summary>
	public Material		checkmarkMaterial;
	public Material		lockedMaterial;
	public Material		unlockedMaterial;
	
	/// <summary>
	/// SetCursor maps a grid cell to a local position as x = gx * cursorGridX + gridOffsetX and y =
	/// -(gy * cursorGridY); these are static, so every Shop instance shares them.
	/// </summary>
	static public float	gridOffsetY = 0f;
	static public float	cursorGridX = 1.5f;
	static public float	cursorGridY = 1.5f;
	static public float	gridOffsetX = -5.0f;
	
	Ray					ray = new Ray();
	RaycastHit			hit = new RaycastHit();
	
	/// <summary>
	/// Cached copies of the saved current_* values. Load overwrites them from PlayerPrefs, so a
	/// change made to a field without also writing PlayerPrefs is lost on the next Load.
	/// </summary>
	private int			salvage;
	private int			multifire;
	private int			power;
	private int			rate;
	private int			speed;
	private int			slurp;
	private int			smarts;
	private int			shields;
	private int			armor;
	
	private bool		unlockMissile;
	private bool		unlockMiningBeam;
	private bool		unlockArcChain;
	private bool		unlockHeavyCannon;
	
	/// <summary>
	/// Grid cell under the cursor. The column range 0-5 and row range 0-6 are enforced by the stick
	/// movement in Update; mouse hover takes the cell straight from the button's grid position.
	/// </summary>
	private int			cursorX;
	private int			cursorY;
	
	private	int			lastMoveX = 1;
	private	int			lastMoveY		= 0;
	private Transform	cursor;
	private	float		originalCursorX;
	private	float		originalCursorY;
	private	float		targetCursorX;
	private	float		targetCursorY;
	/// <summary>
	/// Progress of the cursor glide from 0 to 1; the buy, confirm and stick branches act only at
	/// exactly 1, so that input is ignored while the cursor is still moving.
	/// </summary>
	private	float		cursorStep		= 0f;
	private	float		exitStep		= 0f;
	private	bool		controlsZeroed	= false;
	/// <summary>
	/// Latched after a buy or an exit press so that holding the button does not repeat purchases;
	/// cleared only when Action3 is released.
	/// </summary>
	private	bool		aPressed		= false;
	private	GameObject	actionCaption;
	private	GameObject	actionIcon;
	private	LensFlare	flare;
	
	/// <summary>
	/// Once PressExit sets this, Update only animates the exit and returns before reading any
	/// input.
	/// </summary>
	private bool		leavingShop 	= false;
	private float		leaveStep 		= 0f;
	
	/// <summary>
	/// ShopUI slides from baseShopPosn to exitShopPosn as leaveStep goes from 0 to 1.
	/// </summary>
	private Vector3		baseShopPosn	= new Vector3(0f, 0f, 5f);
	private Vector3		exitShopPosn	= new Vector3(25f, 0f, 5f);
	
	/// <summary>
	/// Alpha fed to the ship's second material; it ramps from 0 to 1 while scintillate is set, and
	/// Shimmer starts the ramp.
	/// </summary>
	private float		scintillation;
	private bool		scintillate;
	private Renderer	shipRenderer;
	
	/// <summary>
	/// Set by any purchase, unlock or equip and by the first exit press; once set, the next Action1
	/// press exits straight away instead of asking for confirmation.
	/// </summary>
	private bool		spent;
	/// <summary>
	/// True from the first exit press until Action1 is released; while it is set and Action1 is
	/// held, Update returns early.
	/// </summary>
	private bool		confirming;
	// Use this for initialization
	void Start () {
		// Start reconciles Phases.gameMode with the saved game_mode string, positions the deck and
		// finds the UI objects. It calls Load before SetCursor so the button states exist before
		// the cursor first arrives.
		Phases.SetPhase(Phases.PHASE_SHOP);
		InputManager.ActiveDevice.Vibrate(0f);
		
		if( PlayerPrefs.GetInt("ReduceDetail", 0) == 1 ) {
			GameObject.Find("Hyperspace").GetComponent<ParticleSystem>().emissionRate = 25f;
		}
		shipRenderer = GameObject.Find ("Box001").GetComponent<Renderer>();
		// In campaign this shows the level about to be played, current_level + 1; a saved 3 shows
		// PREPARE FOR LEVEL 4.
		GameObject.Find("LevelCaption").GetComponent<TextMesh>().text = 
			PlayerPrefs.GetString("game_mode", "campaign") == "campaign" ?
			"PREPARE FOR LEVEL " + (PlayerPrefs.GetInt("current_level", 1) + 1) :
			"PREPARE YOUR SHIP";
		
		string	curGameMode	= PlayerPrefs.GetString("game_mode", "campaign");
		if( curGameMode == "survival" ) {
			Phases.gameMode = Phases.GAMEMODE_SURVIVAL;
		}
		else {
			Phases.gameMode = Phases.GAMEMODE_CAMPAIGN;
		}
		
		// Adjust vehicle deck to match letterbox factor
		float	lfactor = (((float)Screen.width / (float)Screen.height) - 1.3f) * 2f;
		// lfactor maps the aspect ratio to a deck offset. At 4:3 (1.333) it is about 0.07, giving
		// an offset near 2.33; at 16:9 (1.778) it is about 0.96, giving an offset near 0.11.
		// Mathf.Lerp clamps t, so offsets stay between 0 and 2.5.
		GameObject.Find("AspectOffset").transform.localPosition = new Vector3(0f, 0f, Mathf.Lerp(2.5f, 0, lfactor));
		
		cursor = GameObject.Find("Cursor").transform;
		// Parks the cursor off to the side so the first SetCursor glides it onto the grid.
		cursor.transform.localPosition = new Vector3(-10f, 5f, 0f);
		actionCaption = GameObject.Find("ActionCaption");
		actionIcon = GameObject.Find("ActionIcon");
		
		Load();
		// targetCursorX starts at 0 while cell (0,0) maps to (-5, 0), so SetCursor's same-target
		// check does not skip this call, and a glide begins from (-10, 5).
		SetCursor(0, 0);
		// Each buff display is removed unless its flag is saved as nonzero; GetInt defaults to 0,
		// so a missing key also removes it.
		if( PlayerPrefs.GetInt("buff_turborecharge") == 0 ) {
			Destroy(GameObject.Find("BuffTurbo"));
		}
		if( PlayerPrefs.GetInt("buff_shieldrecharge") == 0 ) {
			Destroy(GameObject.Find("BuffShields"));
		}
		if( PlayerPrefs.GetInt("buff_smartpower") == 0 ) {
			Destroy(GameObject.Find("BuffSmarts"));
		}
		if( PlayerPrefs.GetInt("buff_chaff") == 0 ) {
			Destroy(GameObject.Find("BuffChaff"));
		}
		if( PlayerPrefs.GetInt("buff_tailgun") == 0 ) {
			Destroy(GameObject.Find("BuffTailgun"));
		}
		if( Phases.gameMode == Phases.GAMEMODE_SURVIVAL ) {
			GameObject.Find("Title").GetComponent<TextMesh>().text = "SURVIVAL MODE";
		}
		
		flare = GameObject.Find("LensFlare").GetComponent<LensFlare>();
		
		Hiscores.Setup();
		
		// The personal-best bonus applies only in campaign with neither hardcore nor casual set
		// and demonstration_mode not 1; in every other case the Bonus display is destroyed.
		if( PlayerPrefs.GetString("game_mode", "campaign") != "survival" && Hiscores.IsBestLevelScore()
			&& PlayerPrefs.GetInt("hardcore", 0) == 0 && PlayerPrefs.GetInt("casual", 0) == 0 && PlayerPrefs.GetInt("demonstration_mode", 0) != 1) {
			TextMesh	bonustm		= GameObject.Find("Bonus").GetComponentInChildren<TextMesh>();
			int			curLevel	= PlayerPrefs.GetInt("current_level", 0);
			string		pblevel		= "player_" + Hiscores.accountid + "_pbestbonus_" + curLevel;
			// attempt counts how often this account has reached this branch on this level; the
			// stored value goes up by one every time, including the first.
			int			attempt		= PlayerPrefs.GetInt(pblevel, 0);
			
			int			bonus		= 0;
			// Tiers: 0 gives the first-time message and no salvage, 1-4 pays 25, 5-9 pays 50,
			// 10-24 pays 75, and 25 or more pays 100. A stored 7 pays 50 and is saved back as 8.
			if( attempt == 0 ) {
				bonustm.text = "COMPLETED LEVEL " + curLevel + " FOR THE FIRST TIME";
			}
			else if( attempt >= 1 && attempt < 5 ) {
				bonus = 25;
			}
			else if( attempt >= 5 && attempt < 10 ) {
				bonus = 50;
			}
			else if( attempt >= 10 && attempt < 25 ) {
				bonus = 75;
			}
			else if( attempt >= 25 ) {
				bonus = 100;
			}
			
			if( bonus > 0 ) {
				bonustm.text = "PERSONAL BEST ON LEVEL " + curLevel + " - BONUS " + bonus + " SALVAGE!";
				// Load has already run with the amount before the bonus, so the new total is
				// written to current_salvage at once and the meter and buttons are refreshed.
				salvage += bonus;
				PlayerPrefs.SetInt("current_salvage", salvage);
				GameObject.Find("SalvageMeter").GetComponent<TextMesh>().text = "" + salvage;
				FullUpdateButtons();
			}
			
			attempt++;
			PlayerPrefs.SetInt(pblevel, attempt);
		}
		else {
			Destroy(GameObject.Find("Bonus"));
		}
	}
	
	/// <summary>
	/// Shields default to 3 while every other track defaults to 0; after reading, the grid is
	/// repainted so the buttons reflect the values just read.
	/// </summary>
	void Load() {
		salvage				= PlayerPrefs.GetInt("current_salvage", 0);
		multifire			= PlayerPrefs.GetInt("current_multifire", 0);
		power				= PlayerPrefs.GetInt("current_power", 0);
		rate				= PlayerPrefs.GetInt("current_rate", 0);
		speed				= PlayerPrefs.GetInt("current_speed", 0);
		slurp				= PlayerPrefs.GetInt("current_slurp", 0);
		smarts				= PlayerPrefs.GetInt("current_smarts", 0);
		shields				= PlayerPrefs.GetInt("current_shields", 3);
		armor				= PlayerPrefs.GetInt("current_armor", 0);
		
		FullUpdateButtons();
	}
	
	/// <summary>
	/// The level tracks are set first because UpdateButtons reads each button's state to choose
	/// materials and to price the secondaries.
	/// </summary>
	void FullUpdateButtons() {
		SetupLevelButtons(multifireButtons, multifire);
		SetupLevelButtons(powerButtons, power);
		SetupLevelButtons(rateButtons, rate);
		SetupLevelButtons(speedButtons, speed);
		SetupLevelButtons(slurpButtons, slurp);
		SetupLevelButtons(smartButtons, smarts);
		SetupLevelButtons(shieldButtons, shields);
		SetupLevelButtons(armorButtons, armor);
		UpdateButtons();
	}
	
	/// <summary>
	/// The order matters. The shimmer ramp runs every frame, and the exit animation returns before
	/// any input. Mouse hover moves the cursor next, followed by exit confirmation, buying and
	/// stick movement, with the cursor glide running last.
	/// </summary>
	void Update () {
		
		if( scintillate ) {
			// The alpha rises 0.5 per second, so a full shimmer takes two seconds; the ramp stops
			// once it clamps to exactly 1.
			scintillation = Mathf.Min(1f, scintillation + 0.5f * Time.deltaTime);
			shipRenderer.materials[1].SetFloat("_Alpha", scintillation);
			if( scintillation == 1f ) {
				scintillate = false;
			}
		}
		
		if( leavingShop ) {
			
			leaveStep += Time.smoothDeltaTime;
			GameObject	shopUI = GameObject.Find("ShopUI");
			// SmoothStep eases the slide, which finishes after one second of smoothed frame time.
			shopUI.transform.localPosition = Vector3.Lerp(baseShopPosn, exitShopPosn, Mathf.SmoothStep(0, 1f, leaveStep));
			if( leaveStep >= 1f ) {
				// Salvage is stored here before Exit loads the next scene.
				PlayerPrefs.SetInt("current_salvage", salvage);
				Destroy(shopUI.gameObject);
				Exit();
			}
			
			// The lens flare brightens in step with the slide.
			flare.brightness = leaveStep;
			return;
		}
		
		InputDevice device = InputManager.ActiveDevice;
		
		if( Crosshair.usingMouse ) {
			ray = Camera.main.ScreenPointToRay(Crosshair.mousePosition);
			// Hovering a hud-tagged collider within 20 units snaps the cursor to that button's
			// cell; the ShopButton is used without a null check, so hud objects hit here need one.
			if( Physics.Raycast(ray, out hit, 20f, 256) ) {
				GameObject	foundObject = hit.collider.gameObject;
				if( foundObject != null && foundObject.tag == "hud" ) {
					ShopButton	shopbutton = foundObject.GetComponent<ShopButton>();
					Vector2		gxy = shopbutton.GetGridPosition();
					cursorX = (int)gxy.x;
					cursorY = (int)gxy.y;
					SetCursor(cursorX, cursorY);
				}
			}
		}
		
		// Holding Action1 after the first press keeps confirming set and skips the rest of the
		// frame, so one hold cannot both arm and fire the exit.
		if( confirming && device.Action1 ) {
			return;
		}
		
		// With nothing bought, the first press arms confirmation; a press after any purchase, or
		// after an earlier armed press, calls PressExit. Any frame without this press clears
		// confirming.
		if( cursorStep == 1f && !aPressed && device.GetControl(InputControlType.Action1).IsPressed) {
			
			if( spent ) {
				PressExit();
			}
			else {
				spent = true;
				confirming = true;
				
				// play a sound
				GameObject.Find("Main Camera").GetComponent<AudioSource>().PlayOneShot(GameObject.Find("Main Camera").GetComponent<PublicPrefabs>().caretSound);
				GameObject.Find("ExitCaption").GetComponent<TextMesh>().text = "CONFIRM EXIT";
			}
		}
		else {
			confirming = false;
		}
		
		// A buy needs a left click or Action3, a settled cursor and a clear latch; the caption
		// goes back to CONTINUE, which drops any pending exit confirmation.
		if( cursorStep == 1f && !aPressed && (Input.GetMouseButtonDown(0) || device.GetControl(InputControlType.Action3).IsPressed) ) {
			confirming = false;
			GameObject.Find("ExitCaption").GetComponent<TextMesh>().text = "CONTINUE";
			Buy();
			aPressed = true;
		}
		else if( !device.GetControl(InputControlType.Action3).IsPressed ) {
			aPressed = false;
		}
		else {
			return;
		}
		
		float x, y;
		
		// The direction input and the right stick are summed, so either one can steer.
		x = device.Direction.Vector.x + device.RightStickX;
		y = device.Direction.Vector.y + device.RightStickY;
		
		// A move is read only after the previous glide has finished, giving at most one cell step
		// per glide while a stick is held.
		if( x == 0f && y == 0f ) {
			controlsZeroed = true;
		}
		else if( cursorStep == 1f ) {
			
			confirming = false;
			GameObject.Find("ExitCaption").GetComponent<TextMesh>().text = "CONTINUE";
			
			// Each axis becomes -1, 0 or 1, and only a magnitude above 0.75 counts. y is negated
			// because rows count downward while stick-up is positive, so y = 0.9 steps one row up.
			x = Mathf.Sign(x) * (Mathf.Abs(x) > 0.75f ? 1 : 0);
			y = -Mathf.Sign(y) * (Mathf.Abs(y) > 0.75f ? 1 : 0);
			
			// If the next X or Y is invalid, zero the motion out (so that we can wall stop in case we are bracing a wall that is going to disappear and we want to stay put)
			if( (cursorX + x > 5) | (cursorX + x < 0) ) {
				x = 0f;
			}
			if( (cursorY + y > 6) | (cursorY + y < 0) ) {
				y = 0f;
			}
			
			if( x != 0f || y != 0f ) {
				controlsZeroed = false;
				cursorX += (int)x;
				cursorY += (int)y;
				
				SetCursor(cursorX, cursorY);
				lastMoveX = (int)x;
				lastMoveY = (int)y;
			}
		}
		
		// cursorStep rises at 5 per second, so a glide lasts 0.2 s; SetCursor resets it to 0, and
		// CursorArrived runs once when it clamps to 1.
		if( cursorStep < 1f ) {
			cursorStep += Time.deltaTime * 5f;
			cursorStep = Mathf.Min(1f, cursorStep);
			float	newX = Mathf.SmoothStep(originalCursorX, targetCursorX, cursorStep);
			float	newY = Mathf.SmoothStep(originalCursorY, targetCursorY, cursorStep);
			cursor.transform.localPosition = new Vector3(newX, newY, -0.1f);
			
			if( cursorStep == 1f ) {
				CursorArrived();
			}
		}
	}
	
	/// <summary>
	/// Tiers below level are checked, the tier at level is staged as the next purchase, and later
	/// tiers are void. Level 2 over four buttons gives checked, checked, staged, void; a level at
	/// or past the length checks them all.
	/// </summary>
	void SetupLevelButtons(GameObject[] buttons, int level) {
		for( int i = 0; i < buttons.Length; ++i ) {
			if( i < level ) {
				buttons[i].GetComponent<ShopButton>().SetState(ShopButton.STATE_CHECKED);
			}
			else if( i == level ) {
				buttons[i].GetComponent<ShopButton>().SetState(ShopButton.STATE_STAGED);
			}
			else {
				buttons[i].GetComponent<ShopButton>().SetState(ShopButton.STATE_VOID);
			}
		}
	}
	
	/// <summary>
	/// Refreshes the salvage meter, the equipped secondary's label (found through the object named
	/// B_ plus current_secondary), every hud button's material slots and the shared secondary
	/// price.
	/// </summary>
	void UpdateButtons() {
		GameObject.Find("SalvageMeter").GetComponent<TextMesh>().text = "" + salvage;
		string	secondary = "NONE";
		if( PlayerPrefs.GetString("current_secondary", "none") != "none" ) {
			ShopButton	sb = GameObject.Find("B_" + PlayerPrefs.GetString("current_secondary", "none")).GetComponent<ShopButton>();
			secondary = sb.label;
		}
		GameObject.Find("CurrentSecondary").GetComponent<TextMesh>().text = secondary;
		
		int		numSecondariesUnlocked = 0;
		GameObject[] gobs = GameObject.FindGameObjectsWithTag("hud");
		for( int i = 0; i < gobs.Length; ++i ) {
			GameObject	gob		= gobs[i];
			int			state	= gob.GetComponent<ShopButton>().GetState();
			
			// Materials are rebuilt from the renderer's current first material. Checked, unlocked
			// and equipped buttons get checkmarkMaterial as a second slot, locked buttons are cut
			// back to the first slot alone, and staged and void buttons are left unchanged.
			switch( state ) {
			default:
			case ShopButton.STATE_STAGED:
			case ShopButton.STATE_VOID:
				break;
			case ShopButton.STATE_CHECKED:
				Material[]	checkedMaterials	= new Material[2];
				checkedMaterials[0] = gobs[i].GetComponent<Renderer>().material;
				checkedMaterials[1] = checkmarkMaterial;
				gobs[i].GetComponent<Renderer>().materials = checkedMaterials;
				break;
			case ShopButton.STATE_LOCKED:
				Material[]	lockedMaterials	= new Material[1];
				lockedMaterials[0] = gobs[i].GetComponent<Renderer>().material;
				gobs[i].GetComponent<Renderer>().materials = lockedMaterials;
				break;
			case ShopButton.STATE_UNLOCKED:
				Material[]	unlockedMaterials	= new Material[2];
				unlockedMaterials[0] = gobs[i].GetComponent<Renderer>().material;
				unlockedMaterials[1] = checkmarkMaterial;
				gobs[i].GetComponent<Renderer>().materials = unlockedMaterials;
				numSecondariesUnlocked++;
				break;
			case ShopButton.STATE_SPECIAL:
				Material[]	equippedMaterials	= new Material[2];
				equippedMaterials[0] = gobs[i].GetComponent<Renderer>().material;
				equippedMaterials[1] = checkmarkMaterial;
				gobs[i].GetComponent<Renderer>().materials = equippedMaterials;
				numSecondariesUnlocked++;
				break;
			}
		}
		// All six secondaries get the same price, which rises with how many are already unlocked
		// or equipped: none gives 1000, two gives 4000.
		int	cost = 1000 + 1500 * numSecondariesUnlocked;
		GameObject.Find("B_miningbeam").GetComponent<ShopButton>().cost = cost;
		GameObject.Find("B_missile").GetComponent<ShopButton>().cost = cost;
		GameObject.Find("B_arcchain").GetComponent<ShopButton>().cost = cost;
		GameObject.Find("B_cannon").GetComponent<ShopButton>().cost = cost;
		GameObject.Find("B_serpentine").GetComponent<ShopButton>().cost = cost;
		GameObject.Find("B_satellites").GetComponent<ShopButton>().cost = cost;
		
		// These buttons are refreshed after the base prices above change.
		GameObject.Find("B_miningbeam2").GetComponent<ShopButton>().UpdateButton();
		GameObject.Find("B_missile2").GetComponent<ShopButton>().UpdateButton();
		GameObject.Find("B_arcchain2").GetComponent<ShopButton>().UpdateButton();
		GameObject.Find("B_cannon2").GetComponent<ShopButton>().UpdateButton();
		GameObject.Find("B_serpentine2").GetComponent<ShopButton>().UpdateButton();
		GameObject.Find("B_satellites2").GetComponent<ShopButton>().UpdateButton();
	}
	
	/// <summary>
	/// Acts on the cell under the cursor according to its state. Staged buys the next tier, locked
	/// unlocks a secondary, and unlocked equips it. Any other state only refreshes the meter and
	/// achievements, and an empty cell does nothing.
	/// </summary>
	void Buy() {
		GameObject	gob	= GetButtonFromGrid(cursorX, cursorY);
		if( gob == null ) {
			return;
		}
		string		cost = gob.GetComponent<ShopButton>().GetCost();
		
		if( gob.GetComponent<ShopButton>().GetState() == ShopButton.STATE_STAGED ) {
			
			// int.Parse needs the cost text of a staged or locked button to be numeric.
			int intCost = int.Parse(cost);
			if( salvage >= intCost ) {
				Spend(intCost);
				GameObject.Find("Main Camera").GetComponent<AudioSource>().PlayOneShot(GameObject.Find("Main Camera").GetComponent<PublicPrefabs>().okSound);
				
				// We need to increment the appropriate PlayerPrefs entry by one
				string	stype = gob.GetComponent<ShopButton>().valueKey;
				// valueKey names the track; a key of power advances current_power by one, and the
				// Load below reads it back into the field.
				int		value = PlayerPrefs.GetInt("current_" + stype, 0);
				value++;
				PlayerPrefs.SetInt("current_" + stype, value);
				gob.GetComponent<ShopButton>().SetState(ShopButton.STATE_CHECKED);
				
				// Load repaints every track, so the next tier of this track becomes the staged
				// one.
				Load();	// Reload main variables
				Shimmer();
				spent = true;
			}
			else {
				GameObject.Find("Main Camera").GetComponent<AudioSource>().PlayOneShot(GameObject.Find("Main Camera").GetComponent<PublicPrefabs>().cancelSound);
			}
		}
		else if( gob.GetComponent<ShopButton>().GetState() == ShopButton.STATE_LOCKED ) {
			// See if the player has enough salvage
			int intCost = int.Parse(cost);
			if( salvage >= intCost ) {
				Spend(intCost);
				GameObject.Find("Main Camera").GetComponent<AudioSource>().PlayOneShot(GameObject.Find("Main Camera").GetComponent<PublicPrefabs>().okSound);
				
				string	unlockKey = gob.GetComponent<ShopButton>().unlockKey;
				// Unlocking also resets that weapon's upgrade counter to 0, which CheckCheevos
				// sums later.
				PlayerPrefs.SetInt("unlock_" + unlockKey, 1);
				PlayerPrefs.SetInt("current_" + unlockKey + "_upgrade", 0);
				gob.GetComponent<ShopButton>().SetState(ShopButton.STATE_UNLOCKED);
				
				Load();	// Reload main variables
				// This re-enters Buy on the same cell; if GetState now reports UNLOCKED, the equip
				// branch runs, so buying a secondary also equips it. The nested call starts the
				// shimmer first, so the Shimmer call after it returns early.
				Buy();	// For ease of use we'll just move to the next state (!!!)
				
				Shimmer();
				Camera.main.GetComponent<AudioSource>().PlayOneShot(Camera.main.GetComponent<PublicPrefabs>().teleportSound);
				spent = true;
			}
			else {
				GameObject.Find("Main Camera").GetComponent<AudioSource>().PlayOneShot(GameObject.Find("Main Camera").GetComponent<PublicPrefabs>().cancelSound);
			}
		}
		else if( gob.GetComponent<ShopButton>().GetState() == ShopButton.STATE_UNLOCKED ) {
			Camera.main.GetComponent<AudioSource>().PlayOneShot(Camera.main.GetComponent<PublicPrefabs>().teleportSound);
			// Remove existing equipped secondary and put it back to UNLOCKED
			ShopButton	noButton;
			// Every SPECIAL secondary among these six is reverted to UNLOCKED before the chosen
			// button is marked, which leaves the chosen one as the only equipped secondary among
			// them.
			noButton = GameObject.Find("B_arcchain").GetComponent<ShopButton>();
			if( noButton.GetState() == ShopButton.STATE_SPECIAL ) {
				noButton.SetState(ShopButton.STATE_UNLOCKED);
			}
			noButton = GameObject.Find("B_miningbeam").GetComponent<ShopButton>();
			if( noButton.GetState() == ShopButton.STATE_SPECIAL ) {
				noButton.SetState(ShopButton.STATE_UNLOCKED);
			}
			noButton = GameObject.Find("B_missile").GetComponent<ShopButton>();
			if( noButton.GetState() == ShopButton.STATE_SPECIAL ) {
				noButton.SetState(ShopButton.STATE_UNLOCKED);
			}
			noButton = GameObject.Find("B_cannon").GetComponent<ShopButton>();
			if( noButton.GetState() == ShopButton.STATE_SPECIAL ) {
				noButton.SetState(ShopButton.STATE_UNLOCKED);
			}
			noButton = GameObject.Find("B_serpentine").GetComponent<ShopButton>();
			if( noButton.GetState() == ShopButton.STATE_SPECIAL ) {
				noButton.SetState(ShopButton.STATE_UNLOCKED);
			}
			noButton = GameObject.Find("B_satellites").GetComponent<ShopButton>();
			if( noButton.GetState() == ShopButton.STATE_SPECIAL ) {
				noButton.SetState(ShopButton.STATE_UNLOCKED);
			}
			// Set the current secondary:
			gob.GetComponent<ShopButton>().SetState(ShopButton.STATE_SPECIAL);
			
			GameObject.Find("Main Camera").GetComponent<AudioSource>().PlayOneShot(GameObject.Find("Main Camera").GetComponent<PublicPrefabs>().okSound);
			// current_secondary stores the unlockKey, which UpdateButtons turns back into the B_
			// object name to show the label.
			PlayerPrefs.SetString("current_secondary", gob.GetComponent<ShopButton>().unlockKey);
			
			Load();	// Reload main variables
			// These are set after Load so they override the panel until the cursor next arrives at
			// a cell.
			GameObject.Find("UpgradeCost").GetComponent<TextMesh>().text = string.Empty;
			GameObject.Find("UpgradeCostCaption").GetComponent<TextMesh>().text = "EQUIPPED";
			
			Shimmer();
			spent = true;
		}
		
		GameObject.Find("SalvageMeter").GetComponent<TextMesh>().text = "" + salvage;
		
		CheckCheevos();
	}
	
	/// <summary>
	/// Starts a glide from the cursor's present position to the cell's position; cell (2,3) targets
	/// (-2, -4.5). Re-targeting the same cell returns early, so repeated mouse hovers do not
	/// restart a glide.
	/// </summary>
	void SetCursor(int gx, int gy) {
		if( targetCursorX == (gx * cursorGridX + gridOffsetX) && targetCursorY == -(gy * cursorGridY) ) {
			return;
		}
		originalCursorX = cursor.transform.localPosition.x;
		originalCursorY = cursor.transform.localPosition.y;
		targetCursorX = gx * cursorGridX + gridOffsetX;
		targetCursorY = -(gy * cursorGridY);
		
		cursorStep = 0f;
	}
	
	/// <summary>
	/// Finds the button at the cursor cell, taking the last match if several share it, and fills
	/// the info panel. Void shows the cost, checked shows INSTALLED, and other states show EQUIP,
	/// EQUIPPED or a cost with BUY according to the GetCost text. An empty cell leaves the panel
	/// unchanged.
	/// </summary>
	void CursorArrived() {
		GameObject	selectGob = null;
		GameObject[] gobs = GameObject.FindGameObjectsWithTag("hud");
		for( int i = 0; i < gobs.Length; ++i ) {
			Vector2 test = gobs[i].GetComponent<ShopButton>().GetGridPosition();
			if( test.x == cursorX && test.y == cursorY ) {
				selectGob = gobs[i];
			}
		}
		
		if( selectGob == null ) {
			return;
		}
		
		int	state = selectGob.GetComponent<ShopButton>().GetState();
		if( state == ShopButton.STATE_VOID ) {
			actionCaption.GetComponent<Renderer>().enabled = false;
			actionIcon.GetComponent<Renderer>().enabled = false;
			
			string	cost = selectGob.GetComponent<ShopButton>().GetCost();
			string	name = selectGob.GetComponent<ShopButton>().label;
			string	description = selectGob.GetComponent<ShopButton>().description;
			GameObject.Find("UpgradeName").GetComponent<TextMesh>().text = name;
			GameObject.Find("UpgradeDescription").GetComponent<TextBlurb>().SetText(description);
			GameObject.Find("UpgradeCost").GetComponent<TextMesh>().text = cost;
			GameObject.Find("UpgradeCostCaption").GetComponent<TextMesh>().text = "COST";
		}
		else if( state == ShopButton.STATE_CHECKED ) {
			actionCaption.GetComponent<Renderer>().enabled = false;
			actionIcon.GetComponent<Renderer>().enabled = false;
			
			string	name = selectGob.GetComponent<ShopButton>().label;
			string	description = selectGob.GetComponent<ShopButton>().description;
			GameObject.Find("UpgradeName").GetComponent<TextMesh>().text = name;
			GameObject.Find("UpgradeDescription").GetComponent<TextBlurb>().SetText(description);
			GameObject.Find("UpgradeCost").GetComponent<TextMesh>().text = string.Empty;
			GameObject.Find("UpgradeCostCaption").GetComponent<TextMesh>().text = "INSTALLED";
		}
		else {
			string	cost = selectGob.GetComponent<ShopButton>().GetCost();
			string	name = selectGob.GetComponent<ShopButton>().label;
			string	description = selectGob.GetComponent<ShopButton>().description;
			GameObject.Find("UpgradeName").GetComponent<TextMesh>().text = name;
			GameObject.Find("UpgradeDescription").GetComponent<TextBlurb>().SetText(description);
			if( cost == "UNLOCKED" ) {
				actionCaption.GetComponent<TextMesh>().text = "EQUIP";
				actionCaption.GetComponent<Renderer>().enabled = true;
				actionIcon.GetComponent<Renderer>().enabled = true;
				GameObject.Find("UpgradeCost").GetComponent<TextMesh>().text = string.Empty;
				GameObject.Find("UpgradeCostCaption").GetComponent<TextMesh>().text = "UNLOCKED";
			}
			else if( cost == "EQUIPPED" ) {
				actionCaption.GetComponent<Renderer>().enabled = false;
				actionIcon.GetComponent<Renderer>().enabled = false;
				GameObject.Find("UpgradeCost").GetComponent<TextMesh>().text = string.Empty;
				GameObject.Find("UpgradeCostCaption").GetComponent<TextMesh>().text = "EQUIPPED";
			}
			else {
				actionCaption.GetComponent<TextMesh>().text = "BUY";
				actionCaption.GetComponent<Renderer>().enabled = true;
				actionIcon.GetComponent<Renderer>().enabled = true;
				GameObject.Find("UpgradeCost").GetComponent<TextMesh>().text = cost;
				GameObject.Find("UpgradeCostCaption").GetComponent<TextMesh>().text = "COST";
			}
		}
	} 
	
	/// <summary>
	/// Scans every hud object in turn; returns null when no button has this grid position, and the
	/// last match when several do.
	/// </summary>
	GameObject GetButtonFromGrid(int x, int y) {
		GameObject	selectGob = null;
		GameObject[] gobs = GameObject.FindGameObjectsWithTag("hud");
		for( int i = 0; i < gobs.Length; ++i ) {
			Vector2 test = gobs[i].GetComponent<ShopButton>().GetGridPosition();
			if( test.x == x && test.y == y ) {
				selectGob = gobs[i];
			}
		}
		
		return selectGob;
	}
	
	/// <summary>
	/// A cell is valid when it holds a button that is neither void nor checked.
	/// </summary>
	bool IsCellValid(int x, int y) {
		GameObject	gob = GetButtonFromGrid(x, y);
		
		if( gob == null ) {
			return false;
		}
		
		if( gob.GetComponent<ShopButton>().GetState() == ShopButton.STATE_VOID ) {
			return false;
		}
		if( gob.GetComponent<ShopButton>().GetState() == ShopButton.STATE_CHECKED ) {
			return false;
		}
		
		return true;
	}
	
	/// <summary>
	/// Counts the valid cells in rows 0-5 of one column.
	/// </summary>
	int HowManyValidOnColumn(int x) {
		int	result = 0;
		
		for( int yy = 0; yy < 6; ++yy ) {
			result += IsCellValid(x, yy) ? 1 : 0;
		}
		
		return result;
	}
	
	/// <summary>
	/// Counts the valid cells in columns 0-5 of one row.
	/// </summary>
	int HowManyValidOnRow(int y) {
		int	result = 0;
		
		for( int xx = 0; xx < 6; ++xx ) {
			result += IsCellValid(xx, y) ? 1 : 0;
		}
		
		return result;
	}
	
	/// <summary>
	/// The saved value is rewritten on every spend, so PlayerPrefs matches the field after each
	/// purchase.
	/// </summary>
	void Spend(int c) {
		salvage -= c;
		PlayerPrefs.SetInt("current_salvage", salvage);
	}
	
	/// <summary>
	/// Latches aPressed so no buy fires, hides the action and exit groups, and starts the slide
	/// that Update carries through to Exit.
	/// </summary>
	public void PressExit() {
		aPressed = true;
		
		GameObject.Find("ActionGroup").SetActive(false);
		GameObject.Find("ExitGroup").SetActive(false);
		GameObject.Find("Title").GetComponent<TextMesh>().text = "ENTERING LEVEL";
		
		leaveStep = 0f;
		leavingShop = true;
	}
	
	/// <summary>
	/// The level advances only here. PlayerPrefs.Save flushes the shop's changes before loadplay is
	/// loaded additively, which keeps this scene's objects in place.
	/// </summary>
	void Exit() {
		
		int	currentLevel = PlayerPrefs.GetInt("current_level", 1);
		currentLevel++;
		PlayerPrefs.SetInt("current_level", currentLevel);
		PlayerPrefs.Save();
		
		Application.LoadLevelAdditive("loadplay");
	}
	
	/// <summary>
	/// Runs in campaign only. Each maxed track counts toward upgradeTotal, with shields maxed at 9
	/// and the others at 3; rate, multifire and power also count as primaries. All three primaries
	/// earn MAXPRIMARY, and all eight tracks earn MAXUPGRADES. Notify is called only when Progress
	/// returns true.
	/// </summary>
	void CheckCheevos() {
		if( Phases.gameMode != Phases.GAMEMODE_CAMPAIGN ) {
			return;
		}
		
		int	primaries = 0;
		int	upgradeTotal = 0;
		if( PlayerPrefs.GetInt("current_shields", 0) == 9 ) {
			++upgradeTotal;
			if( Cheevo.Progress(Cheevo.MAXSHIELDS) ) {
				Cheevo.Notify(Cheevo.MAXSHIELDS);
			}
		}
		
		if( PlayerPrefs.GetInt("current_slurp", 0) == 3 ) {
			++upgradeTotal;
			if( Cheevo.Progress(Cheevo.MAXSLURP) ) {
				Cheevo.Notify(Cheevo.MAXSLURP);
			}
		}
		
		if( PlayerPrefs.GetInt("current_speed", 0) == 3 ) {
			++upgradeTotal;
			if( Cheevo.Progress(Cheevo.MAXSPEED) ) {
				Cheevo.Notify(Cheevo.MAXSPEED);
			}
		}
		
		if( PlayerPrefs.GetInt("current_rate", 0) == 3 ) {
			++primaries;
			++upgradeTotal;
			if( Cheevo.Progress(Cheevo.MAXRATE) ) {
				Cheevo.Notify(Cheevo.MAXRATE);
			}
		}
		
		if( PlayerPrefs.GetInt("current_multifire", 0) == 3 ) {
			++primaries;
			++upgradeTotal;
			if( Cheevo.Progress(Cheevo.MAXMULTI) ) {
				Cheevo.Notify(Cheevo.MAXMULTI);
			}
		}
		
		if( PlayerPrefs.GetInt("current_power", 0) == 3 ) {
			++primaries;
			++upgradeTotal;
			if( Cheevo.Progress(Cheevo.MAXPOWER) ) {
				Cheevo.Notify(Cheevo.MAXPOWER);
			}
		}
		
		if( PlayerPrefs.GetInt("current_armor", 0) == 3 ) {
			++upgradeTotal;
			if( Cheevo.Progress(Cheevo.MAXARMOR) ) {
				Cheevo.Notify(Cheevo.MAXARMOR);
			}
		}
		
		if( PlayerPrefs.GetInt("current_smarts", 0) == 3 ) {
			++upgradeTotal;
			if( Cheevo.Progress(Cheevo.MAXSMARTS) ) {
				Cheevo.Notify(Cheevo.MAXSMARTS);
			}
		}
		
		if( primaries == 3 ) {
			if( Cheevo.Progress(Cheevo.MAXPRIMARY) ) {
				Cheevo.Notify(Cheevo.MAXPRIMARY);
			}
		}
		
		if( upgradeTotal == 8 ) {
			if( Cheevo.Progress(Cheevo.MAXUPGRADES) ) {
				Cheevo.Notify(Cheevo.MAXUPGRADES);
			}
		}
		
		// Counts the unlocked secondaries; only a count of exactly 2 or exactly 3 triggers an
		// award here.
		int	totalUnlocked = PlayerPrefs.GetInt("unlock_miningbeam", 0) +
						 PlayerPrefs.GetInt("unlock_arcchain", 0) +
						 PlayerPrefs.GetInt("unlock_cannon", 0) +
						 PlayerPrefs.GetInt("unlock_serpentine", 0) +
						 PlayerPrefs.GetInt("unlock_missile", 0) +
						 PlayerPrefs.GetInt("unlock_satellites", 0);
		
		if( totalUnlocked == 2 ) {
			if( Cheevo.Progress(Cheevo.TWOSECONDARIES) ) {
				Cheevo.Notify(Cheevo.TWOSECONDARIES);
			}
		}
		else if( totalUnlocked == 3 ) {
			if( Cheevo.Progress(Cheevo.THREESECONDARIES) ) {
				Cheevo.Notify(Cheevo.THREESECONDARIES);
			}
		}
		
		// upgradeTotal is reused for the summed secondary upgrade levels; a sum of exactly 1
		// drives UNLOCKHARDCORE.
		upgradeTotal = PlayerPrefs.GetInt("current_miningbeam_upgrade", 0) +
					   PlayerPrefs.GetInt("current_missile_upgrade", 0) +
					   PlayerPrefs.GetInt("current_arcchain_upgrade", 0) +
					   PlayerPrefs.GetInt("current_cannon_upgrade", 0) +
					   PlayerPrefs.GetInt("current_serpentine_upgrade", 0) +
					   PlayerPrefs.GetInt("current_satellites_upgrade", 0);
		
		if( upgradeTotal == 1 ) {
			if( Cheevo.Progress(Cheevo.UNLOCKHARDCORE) ) {
				Cheevo.Notify(Cheevo.UNLOCKHARDCORE);
			}
		}
	}
	
	/// <summary>
	/// Ignored while a shimmer is already running, so back-to-back purchases do not restart the
	/// ramp.
	/// </summary>
	void Shimmer() {
		if( scintillate ) {
			return;
		}
		
		scintillation = 0f;
		scintillate = true;
	}
	
	/// <summary>
	/// Returns the cached salvage field rather than reading PlayerPrefs.
	/// </summary>
	public int GetCurrentSalvage() {
		return salvage;
	}
}
