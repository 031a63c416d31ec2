using System;
using System.Collections.Generic;
using System.Linq;
using InControl;
using UnityEngine;
using Xunit;

// Survival (SurvivalMode on "Survival") and duel (DuelMode on "Duel", StagedBullet): each launched from the title's
// tokens, survival through the shop, on the play scene of Scenes/PlayScene.cs, which holds both mode objects.
public class ModeTests
{
	/// <summary>
	/// Every helper advances the host by this fixed step, so a 10 second timeout is about 200
	/// steps.
	/// </summary>
	const float Dt = 0.05f;

	/// <summary>
	/// Each test starts from a reset host with the title, shop and play scenes registered, the
	/// pilot name already entered, and both modes unlocked.
	/// </summary>
	public ModeTests()
	{
		UnityHost.Reset();
		Crosshair.usingMouse = false;
		PauseMode.paused = false;
		TitleScene.Register();
		UnityHost.RegisterScene("shop", ShopScene.Build);
		PlayScene.Register();
		PlayerPrefs.SetString("pilotname", "ACE");
		PlayerPrefs.SetInt("pilotname_done", 1);
		// The unlock keys carry the account id as a suffix: "unlocksurvival_" followed by
		// Hiscores.accountid.
		foreach (string key in new[] { "unlocksurvival", "unlockduel" }) PlayerPrefs.SetInt(key + "_" + Hiscores.accountid, 1);
	}

	// ---- driving ----

	static void Run(float seconds) { for (float t = 0; t < seconds; t += Dt) UnityHost.Step(Dt); }

	static void Until(Func<bool> done, float maxSeconds)
	{
		// Stops early once done holds. The assert follows so that a timeout fails with the phase,
		// the last scene asked for and the first two exceptions.
		for (float t = 0; t < maxSeconds && !done(); t += Dt) UnityHost.Step(Dt);
		Assert.True(done(), "not reached (phase " + Phases.phase + ", scene " + UnityHost.lastRequestedScene + ") " + string.Join("\n", UnityHost.exceptions.Take(2)));
	}

	/// <summary>
	/// Null both when there is no main camera and when the main camera has no TitleCamera, so a
	/// null here means the title has handed over.
	/// </summary>
	static TitleCamera Title { get { Camera c = Camera.main; return c == null ? null : c.GetComponent<TitleCamera>(); } }

	// the title opened and each token sent as its menus send them, until the title hands over to the next scene
	static void Launch(params string[] tokens)
	{
		UnityHost.LoadScene("title");
		foreach (string token in tokens)
		{
			// A token is clicked only once the title has stopped transitioning.
			Until(() => !Title.IsTransitioning(), 10f);
			(Camera.main.GetComponent(typeof(IconListener)) as IconListener).ClickIcon(token);
		}
		// The launch is complete only when the title's camera is gone.
		Until(() => Title == null, 10f);
	}

	static void Pad(InputControlType b)
	{
		// Held for exactly one step and then released, so the device reports a single press. The
		// 0.3 s after it gives the menu time to react.
		InputManager.ActiveDevice.Press(b);
		UnityHost.Step(Dt);
		InputManager.ActiveDevice.Release(b);
		Run(0.3f);
	}

	static string Text(string name) { return GameObject.Find(name).GetComponent<TextMesh>().text; }
	static Player ThePlayer { get { return GameObject.Find("Player").GetComponent<Player>(); } }

	// a survival stage played out: each gidrah shot down as it arrives, until the stage is clear; returns the gidrahs met
	static List<string> ClearStage(int stage)
	{
		Until(() => SurvivalMode.survivalStage == stage, 10f);
		Assert.Equal("STAGE " + stage, Text("AlertText"));
		List<string> met = new List<string>();
		// Bounded at 40 s. Each frame, every live gidrah is shot before the host steps.
		for (float t = 0; t < 40f && Text("AlertText") != "STAGE " + stage + " CLEAR"; t += Dt)
		{
			foreach (Gidrah g in GameObject.Find("Gidrahs").GetComponentsInChildren<Gidrah>())
			{
				// Gidrahs with no pattern are skipped, and so are dead ones still in the scene. A
				// gidrah is therefore counted once, in the frame it is killed.
				if (g.GetPattern() == null || g.GetHealthFraction() <= 0f) continue;
				met.Add(g.name);
				// A 1000 damage blow with penetration 100 exceeds every HP and armour built in
				// PlayScene, so one blow kills.
				g.DealDamage(1000, 100);
			}
			UnityHost.Step(Dt);
		}
		Assert.Equal("STAGE " + stage + " CLEAR", Text("AlertText"));
		return met;
	}

	// the player's hull broken, then the death's pause sat out until the game moves on
	static void Die()
	{
		ThePlayer.DealDamage(1000, 100);
		// The death phase is entered by the damage call itself, before any step.
		Assert.Equal(Phases.PHASE_DEAD, Phases.phase);
		// A death ends either at the title's loader or on the Continue pane, depending on the
		// mode.
		Until(() => UnityHost.lastRequestedScene == "loadtitle" || GameObject.Find("Continue") != null, 10f);
	}

	// survival launched from the title, through the shop (buying what its cursor starts on, multifire 1, then out), to play
	static void LaunchSurvival()
	{
		Launch("survival");
		Run(0.5f);
		Assert.Equal("PREPARE YOUR SHIP", Text("LevelCaption"));
		// A survival run enters the shop with 30000 salvage.
		Assert.Equal(30000, PlayerPrefs.GetInt("current_salvage"));
		// The purchase costs 100. The survival test finds 29900 left after it.
		Pad(InputControlType.Action3);
		Pad(InputControlType.Action1);		// spent, so straight out
		Until(() => GameObject.Find("Survival") != null, 10f);
		Until(() => Phases.phase == Phases.PHASE_PLAY, 8f);
	}

	// ---- survival ----

	[Fact]
	public void SurvivalFromTheTitleThroughTheShopToStagesAndBackToTheGameOver()
	{
		LaunchSurvival();
		Assert.Equal(Phases.GAMEMODE_SURVIVAL, Phases.gameMode);
		Assert.Equal(Phases.LEVEL_TYPE_SURVIVAL, Phases.levelType);
		Assert.False(GameObject.Find("Planet").GetComponent<Renderer>().enabled);		// the backdrop: a skybox, no planet
		Assert.NotNull(GameObject.Find("Skybox Camera").GetComponent<Skybox>().material);
		Assert.Null(GameObject.Find("CashMeter"));
		Assert.False(GameObject.Find("Duel").GetComponent<DuelMode>().enabled);
		Player p = ThePlayer;
		int salvage = p.GetSalvage();
		Assert.Equal(30000 - 100, salvage);

		List<string> first = ClearStage(1);
		Assert.Equal(1f, Phases.difficulty);
		Assert.Equal(10, first.Count);							// two waves of five
		Assert.DoesNotContain(first, n => n.StartsWith("GChaserSuperElite"));	// the hardest wave is not yet in the pool
		List<string> second = ClearStage(2);
		// Compared to three decimals, because 1.1 is not exact as a float.
		Assert.Equal(1.1f, Phases.difficulty, 3);
		Assert.Equal(15, second.Count);							// three waves

		// Spawned on the player's own position, so it is collected within the 0.2 s that follow.
		UnityEngine.Object.Instantiate(PlayScene.Prefabs["Cash"], p.transform.position, Quaternion.identity);
		Run(0.2f);
		Assert.Equal(1000, p.GetScore());						// score, not salvage
		Assert.Equal(salvage, p.GetSalvage());

		Die();
		Until(() => Title != null, 5f);
		Run(0.2f);
		Assert.Equal("SURVIVAL STAGE", Text("LevelCaption"));
		Assert.Equal("2", Text("LevelValue"));					// the stage reached: it died in the break after it
		Assert.Equal("1000", Text("ScoreValue"));
		Assert.NotNull(GameObject.Find("BestCaption"));
		Assert.Equal(1000, PlayerPrefs.GetInt("survival_pbest"));
		Assert.Equal(2, PlayerPrefs.GetInt("current_level"));
		Assert.Equal(1, PlayerPrefs.GetInt("gameover"));
		Assert.Equal(1000f, Hiscores.GetScore(1, 2).score);		// filed in the survival table
		Assert.Empty(UnityHost.exceptions);
	}

	[Fact]
	public void AStageWhoseWavesAreMissingStillEndsAndTheNextBegins()
	{
		// Extras run after the scene is built and before Awake, so the mode reads the replaced
		// list. "Nowhere" has no registered wave prefab.
		PlayScene.Extras.Add(() => GameObject.Find("Survival").GetComponent<SurvivalMode>().waves = new[] { "Nowhere" });
		LaunchSurvival();
		// No gidrah ever spawns, yet the stage still reaches its CLEAR alert.
		Assert.Empty(ClearStage(1));
		Until(() => SurvivalMode.survivalStage == 2, 5f);
		Assert.Equal(Phases.PHASE_PLAY, Phases.phase);
		Assert.Empty(UnityHost.exceptions);
	}

	// ---- duel ----

	[Fact]
	public void DuelFromTheTitleBeatsTheAceShootsTheHullAndReturns()
	{
		Launch("readyduel", "duelmissile");
		Until(() => Phases.phase == Phases.PHASE_PLAY, 8f);
		Assert.Equal(Phases.LEVEL_TYPE_DUEL, Phases.levelType);
		Assert.NotNull(GameObject.Find("Skybox Camera").GetComponent<Skybox>().material);
		Assert.False(GameObject.Find("Planet").GetComponent<Renderer>().enabled);
		Assert.Null(GameObject.Find("ScoreMeter"));
		Run(0.5f);
		Gidrah ace = GameObject.Find("Gidrahs").GetComponentInChildren<Gidrah>();
		Assert.NotNull(ace.GetPattern() as BaronPattern);
		Assert.Equal("DANGER - ENEMY ACE", Text("AlertText"));
		ace.DealDamage(1000, 100);
		// The victory phase must follow the ace's death within one second.
		Until(() => Phases.phase == Phases.PHASE_END_DUELVICTORY, 1f);
		Assert.Equal("ENEMY ACE DEFEATED", Text("AlertText"));
		Assert.True(Cheevo.Success(Cheevo.DUEL));
		Assert.False(GameObject.Find("Survival").GetComponent<SurvivalMode>().enabled);
		GameObject doll = GameObject.Find("BaronDoll(Clone)");
		Assert.NotNull(doll);
		Vector3 anchor = doll.transform.position;
		// The beaten hull is placed 10 units from the player, checked to two decimals.
		Assert.Equal(10f, Vector3.Distance(anchor, ThePlayer.transform.position), 2);

		// The left button is held for 0.6 s. Afterwards the hull must be moving, so the shots
		// reached it.
		UnityHost.PressMouse(0);
		Run(0.6f);
		UnityHost.ReleaseMouse(0);
		Assert.True(doll.GetComponent<Rigidbody>().velocity.magnitude > 0.5f, "the hull was not knocked");
		Until(() => UnityHost.lastRequestedScene == "loadtitle", 7f);
		// A won duel leaves gameover at 0, so the title opens on its main menu.
		Assert.Equal(0, PlayerPrefs.GetInt("gameover"));
		Run(0.2f);
		Assert.NotNull(Title);
		Assert.Equal(1, Title.CurrentPage());					// the main menu, not the game over
		Assert.Empty(UnityHost.exceptions);
	}

	[Fact]
	public void ALostDuelOffersTheDuelsContinueThenRetriesOrGivesUp()
	{
		Launch("readyduel", "duelcannon");
		Until(() => Phases.phase == Phases.PHASE_PLAY, 8f);
		// Kept so the test can show that a retry does not change the continues count.
		int continues = PlayerPrefs.GetInt("continues");
		Die();
		Assert.Equal("GAME OVER", Text("Continue/Prompt1"));
		Assert.Equal("HAVE ANOTHER TRY!", Text("Continue/Prompt2"));
		Pad(InputControlType.Action1);		// retry: the duel again, no continue spent
		Assert.Equal("loadplay", UnityHost.lastRequestedScene);
		Assert.Equal(continues, PlayerPrefs.GetInt("continues"));
		Until(() => Phases.phase == Phases.PHASE_PLAY, 8f);
		Run(0.5f);
		Assert.NotNull(GameObject.Find("Gidrahs").GetComponentInChildren<Gidrah>().GetPattern() as BaronPattern);

		Die();
		Pad(InputControlType.Action2);		// give up: back to the title's main menu, no game over screen
		Assert.Equal("loadtitle", UnityHost.lastRequestedScene);
		Assert.Equal(0, PlayerPrefs.GetInt("gameover"));
		Run(0.2f);
		Assert.Equal(1, Title.CurrentPage());
		Assert.Empty(UnityHost.exceptions);
	}
}
