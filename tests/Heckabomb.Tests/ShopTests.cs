/*
 * Tests the between-levels shop, driven through a mouse and a pad simulated by the test host. The
 * constructor resets the host and the crosshair statics before each test and registers
 * ShopScene.Build as "shop". Each test writes the run's prefs with ShopScene.Prefs, loads the
 * scene, steps fixed 1/30 s frames, then drives input with MouseTo, Pad or Go. It asserts on
 * PlayerPrefs, on text found by object name and on button states. ShopScene lays each button at a
 * position computed from its grid cell. It tracks the pad cursor's cell in atX/atY, which Build
 * resets and Go alone advances.
 */
using InControl;
using UnityEngine;
using Xunit;

// The shop between levels (Shop with ShopButton and TextBlurb), driven by the mouse and the pad.
public class ShopTests
{
	/// <summary>
	/// xUnit creates a new instance per test, so this runs before every test. The scene is
	/// registered after Reset so it survives the reset.
	/// </summary>
	public ShopTests()
	{
		UnityHost.Reset();
		Crosshair.usingMouse = false;	// the project's statics, as a fresh start has them
		Crosshair.mousePosition = Vector2.zero;
		UnityHost.RegisterScene("shop", ShopScene.Build);
	}

	/// <summary>
	/// Reads the first TextMesh on the object or its children, so Text("Bonus") reads the child
	/// "BonusText".
	/// </summary>
	static string Text(string name) { return GameObject.Find(name).GetComponentInChildren<TextMesh>().text; }
	static ShopButton Button(string name) { return GameObject.Find(name).GetComponent<ShopButton>(); }

	[Fact]
	public void BuysAPrimaryWithTheMouseAndExitsToTheNextLevel()
	{
		// Stored level 4 with 500 salvage. The caption shows one level ahead.
		ShopScene.Prefs("campaign", 4, 500);
		PlayerPrefs.SetInt("buff_chaff", 1);
		UnityHost.LoadScene("shop");
		ShopScene.Frames(10);
		Assert.Equal("PREPARE FOR LEVEL 5", Text("LevelCaption"));
		Assert.Null(GameObject.Find("Bonus"));	// no level stats: no best-level bonus
		Assert.NotNull(GameObject.Find("BuffChaff"));
		Assert.Null(GameObject.Find("BuffTurbo"));
		Assert.Equal("500", Text("SalvageMeter"));
		Assert.Equal("NONE", Text("CurrentSecondary"));
		// current_shields = 3 from Prefs marks Shields1-3 checked and makes Shields4 the next to
		// buy.
		Assert.Equal(ShopButton.STATE_CHECKED, Button("Shields3").GetState());	// three shields to start with
		Assert.Equal(ShopButton.STATE_STAGED, Button("Shields4").GetState());

		ShopScene.MouseTo(GameObject.Find("Power1"));
		Assert.Equal("POWER 1", Text("UpgradeName"));
		Assert.Equal("HARDER\nSHOTS", Text("UpgradeDescription"));	// TextBlurb's # line break
		Assert.Equal("100", Text("UpgradeCost"));
		Assert.Equal("BUY", Text("ActionCaption"));
		// The button is held for exactly one frame, then released and given two frames.
		UnityHost.PressMouse(0);
		ShopScene.Frames(1);
		UnityHost.ReleaseMouse(0);
		ShopScene.Frames(2);
		Assert.Equal(1, PlayerPrefs.GetInt("current_power", 0));
		// 500 minus Power1's cost of 100.
		Assert.Equal(400, PlayerPrefs.GetInt("current_salvage", 0));
		Assert.Equal("400", Text("SalvageMeter"));
		Assert.Equal(ShopButton.STATE_CHECKED, Button("Power1").GetState());
		Assert.Equal(2, GameObject.Find("Power1").GetComponent<Renderer>().materials.Length);	// the checkmark
		Assert.Equal(ShopButton.STATE_STAGED, Button("Power2").GetState());

		ShopScene.Pad(InputControlType.Action1);	// spent, so no confirmation
		Assert.Equal("ENTERING LEVEL", Text("Title"));
		// The level is only advanced once the shop has slid away.
		Assert.Equal(4, PlayerPrefs.GetInt("current_level", 0));
		ShopScene.Leave();
		Assert.Equal(5, PlayerPrefs.GetInt("current_level", 0));
		Assert.Equal(400, PlayerPrefs.GetInt("current_salvage", 0));
		Assert.Equal("loadplay", UnityHost.lastRequestedScene);
		Assert.Empty(UnityHost.exceptions);
	}

	[Fact]
	public void TooLittleSalvageChangesNothing()
	{
		// 80 salvage is below every cost in the grid. The cheapest cost is 100.
		ShopScene.Prefs("campaign", 2, 80);
		UnityHost.LoadScene("shop");
		ShopScene.Frames(10);
		ShopScene.Pad(InputControlType.Action3);	// Multifire1 costs 100
		// From cell (0, 0) this takes three rights, then three downs, to B_miningbeam. Per Build,
		// secondary 0 sits at x = 3, y = 3.
		ShopScene.Go(3, 3);
		Assert.Equal("1000", Text("UpgradeCost"));
		ShopScene.Pad(InputControlType.Action3);	// B_miningbeam costs 1000
		Assert.Equal(80, PlayerPrefs.GetInt("current_salvage", 0));
		Assert.Equal(0, PlayerPrefs.GetInt("current_multifire", 0));
		Assert.Equal(0, PlayerPrefs.GetInt("unlock_miningbeam", 0));
		Assert.Equal("none", PlayerPrefs.GetString("current_secondary", "none"));
		Assert.Equal(ShopButton.STATE_STAGED, Button("Multifire1").GetState());
		Assert.Equal(ShopButton.STATE_LOCKED, Button("B_miningbeam").GetState());
		Assert.Equal("80", Text("SalvageMeter"));
		Assert.Empty(UnityHost.exceptions);
	}

	[Fact]
	public void BuyingOnACellWithoutAButtonDoesNothing()
	{
		ShopScene.Prefs("campaign", 2, 500);
		UnityHost.LoadScene("shop");
		ShopScene.Frames(10);
		GameObject.Find("Armor3").SetActive(false);	// the scene leaves cell (2, 6) empty
		ShopScene.Go(2, 6);
		ShopScene.Pad(InputControlType.Action3);
		Assert.Equal(500, PlayerPrefs.GetInt("current_salvage", 0));
		Assert.Empty(UnityHost.exceptions);
	}

	[Fact]
	public void SecondariesUnlockEquipAndUpgrade()
	{
		ShopScene.Prefs("campaign", 3, 6000);
		UnityHost.LoadScene("shop");
		ShopScene.Frames(10);
		// The upgrade is void until its secondary is unlocked.
		Assert.Equal(ShopButton.STATE_VOID, Button("B_missile2").GetState());
		// Cell (4, 3) is B_missile, since secondary 1 gives x = 3 + 1 and y = 3.
		ShopScene.Go(4, 3);
		ShopScene.Pad(InputControlType.Action3);	// unlocking equips it too
		Assert.Equal(1, PlayerPrefs.GetInt("unlock_missile", 0));
		Assert.Equal("missile", PlayerPrefs.GetString("current_secondary", "none"));
		// 6000 minus the 1000 unlock cost.
		Assert.Equal(5000, PlayerPrefs.GetInt("current_salvage", 0));
		Assert.Equal("MISSILES", Text("CurrentSecondary"));
		Assert.Equal("EQUIPPED", Button("B_missile").GetCost());
		Assert.Equal("2500", Button("B_cannon").GetCost());	// each unlock raises the next one's price

		// One push down from the missile, onto B_missile2, whose cost of 2000 brings the salvage
		// to 3000.
		ShopScene.Go(4, 4);
		Assert.Equal(ShopButton.STATE_STAGED, Button("B_missile2").GetState());
		ShopScene.Pad(InputControlType.Action3);
		Assert.Equal(1, PlayerPrefs.GetInt("current_missile_upgrade", 0));
		Assert.Equal(3000, PlayerPrefs.GetInt("current_salvage", 0));
		Assert.Equal(ShopButton.STATE_CHECKED, Button("B_missile2").GetState());

		// Cell (3, 5) is B_cannon, secondary 3, whose raised price of 2500 leaves 500.
		ShopScene.Go(3, 5);
		ShopScene.Pad(InputControlType.Action3);
		Assert.Equal("cannon", PlayerPrefs.GetString("current_secondary", "none"));
		Assert.Equal(500, PlayerPrefs.GetInt("current_salvage", 0));
		Assert.Equal("UNLOCKED", Button("B_missile").GetCost());

		// Back onto the unlocked missile: the second secondary is already paid for.
		ShopScene.Go(4, 3);
		Assert.Equal("EQUIP", Text("ActionCaption"));
		ShopScene.Pad(InputControlType.Action3);	// equipping is free
		Assert.Equal("missile", PlayerPrefs.GetString("current_secondary", "none"));
		Assert.Equal(500, PlayerPrefs.GetInt("current_salvage", 0));
		Assert.Equal(ShopButton.STATE_UNLOCKED, Button("B_cannon").GetState());
		Assert.Equal(1, PlayerPrefs.GetInt("unlock_cannon", 0));
		Assert.True(Cheevo.Success(Cheevo.TWOSECONDARIES));	// the shop's achievement
		Assert.Empty(UnityHost.exceptions);
	}

	[Fact]
	public void BestLevelBonusIsPaidOnce()
	{
		// three runs of level 5, each committed as Player.EndLevel does, each followed by the shop
		int[] scores = { 1000, 2000, 1500 };
		// Run one is a first completion and pays nothing. Run two beats 1000 with 2000 and pays
		// 25, bringing the salvage from 300 to 325. Run three's 1500 is not a best, so no bonus
		// and no change.
		string[] bonus = { "COMPLETED LEVEL 5 FOR THE FIRST TIME", "PERSONAL BEST ON LEVEL 5 - BONUS 25 SALVAGE!", null };
		int[] salvage = { 300, 325, 325 };
		ShopScene.Prefs("campaign", 5, 300);
		for (int i = 0; i < 3; i++)
		{
			// Only the score differs between the three commits.
			Hiscores.CommitLevelStats(1, 5, scores[i], 10, 5, 3, 120, 2, 20, 0, 0, 500, 90, 0, 0, 0, 0, 0, 0, 3, 3, 0, 0, 0, 400, 0, 1);
			UnityHost.LoadScene("shop");
			// Two frames are enough here because no input follows.
			ShopScene.Frames(2);
			if (bonus[i] == null) Assert.Null(GameObject.Find("Bonus"));
			else Assert.Equal(bonus[i], Text("Bonus"));
			Assert.Equal(salvage[i], PlayerPrefs.GetInt("current_salvage", 0));
			Assert.Equal(salvage[i].ToString(), Text("SalvageMeter"));
		}
		Assert.Empty(UnityHost.exceptions);
	}

	[Fact]
	public void SurvivalPreparesTheShipWithoutBonusAndConfirmsAnUnspentExit()
	{
		ShopScene.Prefs("survival", 1, 30000);
		Hiscores.CommitLevelStats(1, 1, 5000, 10, 5, 3, 120, 2, 20, 0, 0, 500, 90, 0, 0, 0, 0, 0, 0, 3, 3, 0, 0, 0, 400, 0, 1);
		UnityHost.LoadScene("shop");
		ShopScene.Frames(10);
		Assert.Equal("PREPARE YOUR SHIP", Text("LevelCaption"));
		Assert.Equal("SURVIVAL MODE", Text("Title"));
		Assert.Null(GameObject.Find("Bonus"));
		// With salvage left unspent, the first Action1 only changes the exit caption. The 40 idle
		// frames show that no scene is requested until a second press.
		ShopScene.Pad(InputControlType.Action1);
		Assert.Equal("CONFIRM EXIT", Text("ExitCaption"));
		ShopScene.Frames(40);
		Assert.Null(UnityHost.lastRequestedScene);
		ShopScene.Pad(InputControlType.Action1);
		ShopScene.Leave();
		// Survival advances the level too, here from 1 to 2, and keeps all 30000 salvage.
		Assert.Equal(2, PlayerPrefs.GetInt("current_level", 0));
		Assert.Equal(30000, PlayerPrefs.GetInt("current_salvage", 0));
		Assert.Equal("loadplay", UnityHost.lastRequestedScene);
		Assert.Empty(UnityHost.exceptions);
	}
}

// The "shop" scene as its file holds it, and the player's hands on mouse and pad.
static class ShopScene
{
	/// <summary>
	/// Order matters: index p is the grid row, and rows[0] through rows[6] feed Shop's button
	/// arrays in this order.
	/// </summary>
	static readonly string[] primaries = { "Multifire", "Power", "Rate", "Speed", "Slurp", "Smarts", "Armor" };
	static readonly string[] secondaries = { "miningbeam", "missile", "arcchain", "cannon", "serpentine", "satellites" };
	static readonly string[] secondaryLabels = { "MINING BEAM", "MISSILES", "ARC CHAIN", "CANNON", "SERPENTINE", "SATELLITES" };
	/// <summary>
	/// The cell the pad cursor should be on. Only Go moves these, so MouseTo leaves them unchanged.
	/// </summary>
	static int atX, atY;

	// the run's prefs as the level's end (or the survival launch) leaves them
	public static void Prefs(string mode, int level, int salvage)
	{
		// Rewrites just these five keys. Buffs and unlocks must be set separately, as the tests
		// do.
		PlayerPrefs.SetString("game_mode", mode);
		PlayerPrefs.SetInt("current_level", level);
		PlayerPrefs.SetInt("current_salvage", salvage);
		PlayerPrefs.SetInt("current_shields", 3);
		PlayerPrefs.SetString("current_secondary", "none");
	}

	static GameObject Obj(string name, Transform parent, Vector3 local)
	{
		GameObject g = new GameObject(name);
		g.transform.parent = parent;
		g.transform.localPosition = local;
		return g;
	}

	static TextMesh Text(string name, Transform parent)
	{
		return Obj(name, parent, Vector3.zero).AddComponent<TextMesh>();
	}

	// a "hud"-tagged button on layer 8 at its cell: Shop's cursor puts cell (x, y) at (1.5x - 5, -1.5y)
	static GameObject Button(string name, Transform grid, int x, int y, int cost, string label, string description, string unlockKey, string valueKey)
	{
		// For example, cell (3, 3) sits at local (-0.5, -4.5, 0). Under Grid at (1.25, 4.5) in
		// ShopUI at z = 5, that is world (0.75, 0, 5).
		GameObject g = Obj(name, grid, new Vector3(x * 1.5f - 5f, -y * 1.5f, 0f));
		g.tag = "hud";
		g.layer = 8;
		g.AddComponent<MeshRenderer>();
		// 1.2-unit boxes on a 1.5 spacing leave 0.3 between neighbours, so a ray hits at most one
		// button.
		g.AddComponent<BoxCollider>().size = new Vector3(1.2f, 1.2f, 0.2f);
		ShopButton b = g.AddComponent<ShopButton>();
		b.gridX = x;
		b.gridY = y;
		b.cost = cost;
		b.label = label;
		b.description = description;
		b.unlockKey = unlockKey;
		b.valueKey = valueKey;
		return g;
	}

	public static void Build()
	{
		// Go assumes a freshly built shop has its cursor at cell (0, 0).
		atX = atY = 0;
		GameObject cam = Obj("Main Camera", null, new Vector3(0f, 0f, -5f));
		cam.tag = "MainCamera";
		cam.AddComponent<Camera>();
		cam.AddComponent<AudioSource>();
		cam.AddComponent<PublicPrefabs>();
		Obj("Front Camera", null, new Vector3(0f, 0f, -5f)).AddComponent<Camera>();
		GameObject crosshair = Obj("Crosshair", null, Vector3.zero);
		crosshair.AddComponent<MeshRenderer>();
		crosshair.AddComponent<Crosshair>();
		Obj("Hyperspace", null, new Vector3(0f, 0f, 50f)).AddComponent<ParticleSystem>();
		Obj("LensFlare", null, new Vector3(0f, 0f, 30f)).AddComponent<LensFlare>();
		GameObject deck = Obj("AspectOffset", null, new Vector3(0f, -2f, 5f));
		Obj("Box001", deck.transform, Vector3.zero).AddComponent<MeshRenderer>().materials =
			new Material[] { new Material((Shader)null), new Material((Shader)null) };

		Transform ui = Obj("ShopUI", null, new Vector3(0f, 0f, 5f)).transform;
		foreach (string n in new[] { "Title", "LevelCaption", "SalvageMeter", "CurrentSecondary", "UpgradeName", "UpgradeCost", "UpgradeCostCaption" }) Text(n, ui);
		Text("UpgradeDescription", ui).gameObject.AddComponent<TextBlurb>();
		// The "Bonus" parent carries no text itself. Its TextMesh is on the child.
		Text("BonusText", Obj("Bonus", ui, Vector3.zero).transform);
		Transform action = Obj("ActionGroup", ui, Vector3.zero).transform;
		Text("ActionCaption", action);
		Obj("ActionIcon", action, Vector3.zero).AddComponent<MeshRenderer>();
		// The exit caption starts as "CONTINUE". The survival test sees it change to "CONFIRM
		// EXIT".
		Text("ExitCaption", Obj("ExitGroup", ui, Vector3.zero).transform).text = "CONTINUE";
		foreach (string n in new[] { "BuffTurbo", "BuffShields", "BuffSmarts", "BuffChaff", "BuffTailgun" }) Obj(n, ui, Vector3.zero).AddComponent<MeshRenderer>();

		// the 6 x 7 grid: primaries in columns 0-2, shields in 3-5 of rows 0-2, each secondary above its upgrade
		Transform grid = Obj("Grid", ui, new Vector3(1.25f, 4.5f, 0f)).transform;
		Obj("Cursor", grid, Vector3.zero).AddComponent<MeshRenderer>();
		Shop shop = new GameObject("Shop").AddComponent<Shop>();
		// Tier i's price, shared by every primary row.
		int[] costs = { 100, 250, 500 };
		GameObject[][] rows = new GameObject[primaries.Length][];
		for (int p = 0; p < primaries.Length; p++)
		{
			rows[p] = new GameObject[3];
			for (int i = 0; i < 3; i++)
			{
				// Only the Power row gets its own text. The others read like "RATE#UPGRADE", where
				// # becomes a line break via TextBlurb.
				string what = p == 1 ? "HARDER#SHOTS" : primaries[p].ToUpper() + "#UPGRADE";
				// For example, p = 1, i = 0 gives "Power1" at (0, 1), cost 100, label "POWER 1",
				// value key "power".
				rows[p][i] = Button(primaries[p] + (i + 1), grid, i, p, costs[i], primaries[p].ToUpper() + " " + (i + 1), what, null, primaries[p].ToLower());
			}
		}
		shop.multifireButtons = rows[0];
		shop.powerButtons = rows[1];
		shop.rateButtons = rows[2];
		shop.speedButtons = rows[3];
		shop.slurpButtons = rows[4];
		shop.smartButtons = rows[5];
		shop.armorButtons = rows[6];
		shop.shieldButtons = new GameObject[9];
		// Three shields per row across columns 3-5. For example, i = 4 gives "Shields5" at (4, 1).
		for (int i = 0; i < 9; i++) shop.shieldButtons[i] = Button("Shields" + (i + 1), grid, 3 + i % 3, i / 3, 150, "SHIELDS " + (i + 1), "ONE MORE#SHIELD", null, "shields");
		for (int s = 0; s < secondaries.Length; s++)
		{
			// Secondaries 0-2 go on row 3 and 3-5 on row 5, each with its upgrade one row below.
			// Serpentine (s = 4) lands at (4, 5) with its upgrade at (4, 6).
			int x = 3 + s % 3, y = 3 + 2 * (s / 3);
			Button("B_" + secondaries[s], grid, x, y, 1000, secondaryLabels[s], "A SECONDARY#WEAPON", secondaries[s], null);
			// The upgrade carries both the unlock key of its weapon and its own value key, such as
			// "missile_upgrade".
			Button("B_" + secondaries[s] + "2", grid, x, y + 1, 2000, secondaryLabels[s] + " UPGRADE", "A BETTER#SECONDARY", secondaries[s], secondaries[s] + "_upgrade");
		}
		shop.checkmarkMaterial = new Material((Shader)null);
		shop.lockedMaterial = new Material((Shader)null);
		shop.unlockedMaterial = new Material((Shader)null);
	}

	public static void Frames(int n)
	{
		// Each frame advances 1/30 s, so 30 frames make one second.
		for (int i = 0; i < n; i++) UnityHost.Step(1f / 30f);
	}

	// the shop slides away; it stops at the request for "loadplay", whose loader replaces this scene
	public static void Leave()
	{
		// Gives up after 90 frames, three seconds, if no scene was requested.
		for (int i = 0; UnityHost.lastRequestedScene == null && i < 90; i++) Frames(1);
	}

	// a pad button pressed for a frame, then the cursor's time to settle
	public static void Pad(InputControlType button)
	{
		InputManager.ActiveDevice.Press(button);
		Frames(1);
		InputManager.ActiveDevice.Release(button);
		// Eight frames after release let the cursor settle before the next push or assertion.
		Frames(8);
	}

	// the d-pad, one cell a push
	public static void Go(int x, int y)
	{
		while (atX != x || atY != y)
		{
			// Moves along x first, then y, one press per cell. (0, 0) to (2, 6) takes 2 rights and
			// 6 downs, 8 presses of 9 frames each.
			InputControlType d = atX < x ? InputControlType.DPadRight : atX > x ? InputControlType.DPadLeft : atY < y ? InputControlType.DPadDown : InputControlType.DPadUp;
			// The tracked cell is updated before the press, assuming the press moves the cursor
			// exactly one cell.
			atX += d == InputControlType.DPadRight ? 1 : d == InputControlType.DPadLeft ? -1 : 0;
			atY += d == InputControlType.DPadDown ? 1 : d == InputControlType.DPadUp ? -1 : 0;
			Pad(d);
		}
	}

	// the mouse jiggled until the crosshair shows, then pushed toward the button's point on the screen
	public static void MouseTo(GameObject target)
	{
		// Alternating +1 and -1 on mouse x nets out to little motion while waiting, for up to 90
		// frames, for the crosshair to switch to the mouse.
		for (int i = 0; !Crosshair.usingMouse && i < 90; i++)
		{
			UnityHost.SetAxis("mouse x", i % 2 == 0 ? 1f : -1f);
			Frames(1);
		}
		// The viewport point scaled by the screen size gives the target's position in pixels.
		Vector3 v = Camera.main.WorldToViewportPoint(target.transform.position);
		Vector2 aim = new Vector2(v.x * Screen.width, v.y * Screen.height);
		// Uses a sensitivity of 10 when the MouseSensitivity pref is unset.
		float sens = Crosshair.SENSITIVITY_FACTOR * PlayerPrefs.GetFloat("MouseSensitivity", 10f);
		for (int i = 0; i < 20; i++)
		{
			// Each frame sets the axis to half the remaining pixel gap divided by sens, so the
			// push shrinks as the crosshair nears the aim. This repeats for 20 frames.
			UnityHost.SetAxis("mouse x", 0.5f * (aim.x - Crosshair.mousePosition.x) / sens);
			UnityHost.SetAxis("mouse y", 0.5f * (aim.y - Crosshair.mousePosition.y) / sens);
			Frames(1);
		}
		// Zeroing both axes stops further motion before the eight settling frames.
		UnityHost.SetAxis("mouse x", 0f);
		UnityHost.SetAxis("mouse y", 0f);
		Frames(8);
	}
}
