/*
 * Builds the title and pilot scenes in code for the test host, as trees of named GameObjects
 * carrying the components and inspector values those scenes need. Register maps three scene names
 * to builders, and "loadtitle" just loads "title". Every object comes from Node, and the Text,
 * Mesh, Icon and Group helpers each add one kind of content on top of it. Objects are later found
 * by name, so names, parents and token strings must match exactly. Meshes get materials with a
 * null shader, named after the object plus an index.
 */
using UnityEngine;

// The "title" and "pilot" scenes as their scene files would hold them: the named objects, tags, layers and components that
// TitleCamera, PilotCamera and the title's decorations find, with the inspector values they read. Menu buttons are
// PlatformIcons on a "Caption" + "Icon" pair (so the caption gets its PlatformIconLabel), e.g. "OptionsUI/Back/Icon".
public static class TitleScene
{
	/// <summary>
	/// Set on the Notification, Front Camera and Crosshair objects.
	/// </summary>
	public const int FrontLayer = 17;
	/// <summary>
	/// Paired index by index with StartTokens. Group reads tokens[i] for every node, so StartTokens
	/// must be at least as long.
	/// </summary>
	public static readonly string[] StartNodes = { "01_Start1", "02_Start11", "03_Start21", "04_Start31", "05_StartCasual", "06_StartSurvival", "07_StartHardcore", "08_StartDuel" };
	public static readonly string[] StartTokens = { "level1", "level11", "level21", "level31", "casual", "survival", "hardcore", "readyduel" };
	/// <summary>
	/// Drives the duel page: index 0 yields node "01_Duel_miningbeam" with token "duelminingbeam".
	/// </summary>
	public static readonly string[] Secondaries = { "miningbeam", "missile", "arcchain", "cannon", "serpentine", "satellites" };

	// "title", "pilot", and the loader "loadtitle", which leads to "title"
	public static void Register()
	{
		UnityHost.RegisterScene("title", BuildTitle);
		UnityHost.RegisterScene("pilot", BuildPilot);
		// The loader scene builds nothing of its own. It only requests "title".
		UnityHost.RegisterScene("loadtitle", () => UnityHost.LoadScene("title"));
	}

	public static void BuildTitle()
	{
		GameObject cam = MainCamera();
		cam.AddComponent<AntialiasingAsPostEffect>();
		cam.AddComponent<Bloom>();
		cam.AddComponent<ContrastEnhance>();
		// The material is named "Check", so it can be told apart from the per-mesh materials that
		// Mesh names.
		cam.AddComponent<TitleCamera>().checkMaterial = new Material((Shader)null) { name = "Check" };
		Node("GraphicsSettings", null).AddComponent<GraphicsSettings>();
		FrontCamera();
		GameObject sky = Node("Skybox Camera", null);
		sky.AddComponent<Camera>();
		sky.AddComponent<Skybox>();
		GameObject note = Node("Notification", null);
		note.layer = FrontLayer;
		Text("NotificationTitle", note.transform, "");
		Text("NotificationText", note.transform, "");
		note.AddComponent<Notification>();

		// decorations
		Transform logo = Node("Logo", null).transform;
		foreach (string n in new[] { "Title", "TitleRing1", "TitleRing2", "TitleRing3" }) Mesh(n, logo, 1);
		Transform spars = Node("Spars", logo).transform;
		for (int i = 0; i < 6; i++) Mesh("Spar" + i, spars, 1);
		logo.gameObject.AddComponent<TitleLogo>();
		Text("NewsFeed", null, "");
		Mesh("FeedShade", null, 1);
		Mesh("PlayerNameShade", null, 1);
		Text("PlayerName", null, "");
		Mesh("StartShade", null, 1);
		Node("AspectOffset", null);
		Transform ship = Node("Ship", null).transform;
		// Two materials, named "Hull0" and "Hull1".
		Mesh("Hull", ship, 2);
		// JetL and JetR are created under both jet groups, so only a path such as
		// "Ship/BrokeJets/JetR" picks out one of them.
		foreach (string jets in new[] { "FullJets", "BrokeJets" })
		{
			Transform j = Node(jets, ship).transform;
			Node("JetL", j).AddComponent<ParticleSystem>();
			Node("JetR", j).AddComponent<ParticleSystem>();
		}
		// Two materials. TitleClouds and TitlePlanet share this one object, with the planet's
		// speed set to 2.
		Renderer front = Mesh("Planet_Front", null, 2);
		front.gameObject.AddComponent<TitleClouds>();
		front.gameObject.AddComponent<TitlePlanet>().speed = 2f;
		Mesh("Halo", front.transform, 1);
		Mesh("Planet_Restore", null, 1);
		Mesh("Planet_About", null, 1);
		Mesh("DuelBaron", Node("Duellists", null).transform, 1);
		Mesh("Warship", null, 1).gameObject.AddComponent<TitleWarship>();

		// pages
		Transform ui = Node("UI", null).transform;
		// The token is the lower-cased name and the caption the upper-cased one, so "Hiscores"
		// gives token "hiscores" and caption "HISCORES".
		foreach (string n in new[] { "Start", "Options", "Hiscores", "About", "Exit" }) Icon(n, n.ToLower(), ui);

		Transform start = Node("StartGameUI", null).transform;
		Group("StartSelectGroup", start, StartNodes, StartTokens);
		Icon("Go", "selectstart", start);
		Icon("Back", "mainmenu", start);

		Transform duel = Node("DuelUI", null).transform;
		// Both arrays are sized to Secondaries, so every secondary gets a node and a token.
		string[] duelNodes = new string[Secondaries.Length], duelTokens = new string[Secondaries.Length];
		for (int i = 0; i < Secondaries.Length; i++)
		{
			// The "0" prefix gives two digits only while the index is below 9. Six entries give
			// "01" to "06".
			duelNodes[i] = "0" + (i + 1) + "_Duel_" + Secondaries[i];
			duelTokens[i] = "duel" + Secondaries[i];
		}
		Group("DuelSelectGroup", duel, duelNodes, duelTokens);
		Icon("Go", "selectduel", duel);
		// Back on the duel page uses token "start", not "mainmenu".
		Icon("Back", "start", duel);

		Transform options = Node("OptionsUI", null).transform;
		Icon("Graphics", "graphics", options);
		// The custom icon name makes the path "OptionsUI/SwapSticks/SwapSticksIcon" instead of
		// ".../Icon".
		Icon("SwapSticks", "swapsticks", options, "SwapSticksIcon");
		Icon("ChangePilot", "changepilot", options);
		Icon("Back", "mainmenu", options);
		Mesh("SoundSlider", options, 1);
		Mesh("MusicSlider", options, 1);
		Text("SoundValue", options, "");
		Text("MusicValue", options, "");

		Transform graphics = Node("GraphicsUI", null).transform;
		Icon("AntiAliasing", "antialiasing", graphics, "AntiAliasingIcon");
		Icon("Bloom", "bloom", graphics, "BloomIcon");
		Icon("PostProcessing", "postprocessing", graphics, "PostProcessingIcon");
		Icon("Back", "options", graphics);

		Transform about = Node("AboutUI", null).transform;
		Text("AboutText", about, "").gameObject.AddComponent<TextBlurb>();
		Icon("Back", "mainmenu", about);

		Transform scores = Node("ScoresUI", null).transform;
		// Eight empty text objects. Each name appears only once under ScoresUI.
		foreach (string n in new[] { "HiscoreTitle", "HiscoreIndexes", "HiscoreNames", "HiscoreScores", "CloseTitle", "CloseIndexes", "CloseNames", "CloseScores" })
			Text(n, scores, "");
		Icon("Prev", "tableprev", scores);
		Icon("Next", "tablenext", scores);
		Icon("Stats", "showcheevos", scores);
		Icon("Back", "mainmenu", scores);

		Transform restore = Node("RestoreGameUI", null).transform;
		Icon("Restore", "restoregame", restore);
		Icon("Abandon", "flushrestore", restore);
		Icon("Back", "mainmenu", restore);

		Transform over = Node("OverUI", null).transform;
		// Only these two captions are prefilled. The value texts start empty.
		Text("LevelCaption", over, "LEVEL");
		Text("BestCaption", over, "PERSONAL BEST");
		foreach (string n in new[] { "ScoreValue", "LevelValue", "KillsValue" }) Text(n, over, "");
		foreach (string n in new[] { "Stage1", "Stage2", "Stage3", "Stage4", "Baron" }) Mesh(n, over, 1);
		Icon("Scores", "hiscores", over);
		Icon("Back", "mainmenu", over);
	}

	public static void BuildPilot()
	{
		GameObject cam = MainCamera();
		cam.AddComponent<AudioSource>();
		cam.AddComponent<PilotCamera>().cursorSpeed = 40f;
		FrontCamera();
		// 7 x 4 keys from local (-15, 8) at spacing (5, -4): A-Z, then "!" (delete) and "_" (submit)
		Transform keyboard = Node("Keyboard", null).transform;
		for (int i = 0; i < 28; i++)
		{
			// Indices 0-25 give the letters A-Z, 26 gives "!" and 27 gives "_".
			string key = i < 26 ? ((char)('A' + i)).ToString() : i == 26 ? "!" : "_";
			TextMesh t = Text(key, keyboard, key);
			// Column is i % 7 and row is i / 7. For example, i = 8 ("I") lands at (-10, 4, 0) and
			// i = 27 ("_") at (15, -4, 0).
			t.transform.localPosition = new Vector3(-15f + 5f * (i % 7), 8f - 4f * (i / 7), 0f);
			t.gameObject.AddComponent<BoxCollider>();
		}
		// The cursor starts over key "A", the key at (-15, 8).
		Mesh("Cursor", null, 1).transform.position = new Vector3(-15f, 8f, 0f);
		Text("PilotName", null, "");
		Text("Caption", null, "ENTER YOUR NAME");
		Text("Previous", null, "");
		Text("Hint", null, "");
	}

	/// <summary>
	/// The "MainCamera" tag is what Unity's Camera.main looks up.
	/// </summary>
	static GameObject MainCamera()
	{
		GameObject cam = Node("Main Camera", null);
		cam.tag = "MainCamera";
		cam.AddComponent<Camera>();
		return cam;
	}

	/// <summary>
	/// Both scenes call this, so each gets a Front Camera and a Crosshair on FrontLayer.
	/// </summary>
	static void FrontCamera()
	{
		GameObject front = Node("Front Camera", null);
		front.layer = FrontLayer;
		front.AddComponent<Camera>();
		Renderer cross = Mesh("Crosshair", null, 1);
		cross.gameObject.layer = FrontLayer;
		cross.gameObject.AddComponent<Crosshair>();
	}

	static GameObject Node(string name, Transform parent)
	{
		GameObject g = new GameObject(name);
		// A null parent leaves the object at the scene root.
		if (parent != null) g.transform.parent = parent;
		return g;
	}

	static TextMesh Text(string name, Transform parent, string text)
	{
		TextMesh t = Node(name, parent).AddComponent<TextMesh>();
		t.text = text;
		return t;
	}

	static Renderer Mesh(string name, Transform parent, int materials)
	{
		MeshRenderer r = Node(name, parent).AddComponent<MeshRenderer>();
		Material[] mats = new Material[materials];
		// Each material is named from the object and its index, so Mesh("Hull", ship, 2) yields
		// "Hull0" and "Hull1".
		for (int i = 0; i < materials; i++) mats[i] = new Material((Shader)null) { name = name + i };
		r.materials = mats;
		return r;
	}

	static PlatformIcon Icon(string group, string token, Transform parent, string iconName = "Icon")
	{
		// For example, Icon("Back", "mainmenu", about) yields AboutUI/Back/Caption showing "BACK"
		// and AboutUI/Back/Icon with token "mainmenu".
		Transform g = Node(group, parent).transform;
		Text("Caption", g, group.ToUpper());
		Renderer r = Mesh(iconName, g, 1);
		// The BoxCollider sits on the icon, not on the caption.
		r.gameObject.AddComponent<BoxCollider>();
		PlatformIcon icon = r.gameObject.AddComponent<PlatformIcon>();
		icon.token = token;
		return icon;
	}

	static void Group(string name, Transform parent, string[] nodes, string[] tokens)
	{
		GameObject g = Node(name, parent);
		// Each node's text is its upper-cased token, so "05_StartCasual" shows "CASUAL". Its
		// collider makes the node hittable.
		for (int i = 0; i < nodes.Length; i++) Text(nodes[i], g.transform, tokens[i].ToUpper()).gameObject.AddComponent<BoxCollider>();
		// A fresh prefab is made on every Group call, so the start and duel groups each have their
		// own cursor.
		GameObject cursor = UnityHost.CreatePrefab("SelectCursor");
		cursor.AddComponent<MeshRenderer>();
		SelectGroup s = g.AddComponent<SelectGroup>();
		s.lineHeight = 1.5f;
		s.baseColor = Color.white;
		s.highlightColor = Color.yellow;
		s.dimColor = Color.gray;
		s.cursorPrefab = cursor;
		// These fields hold the same array references that were passed in. For the start group
		// that is the shared static StartNodes and StartTokens.
		s.nodeNames = nodes;
		s.tokens = tokens;
	}
}
