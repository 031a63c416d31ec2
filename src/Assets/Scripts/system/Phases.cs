/*
 * Global game state shared through statics. It holds the current phase number, a progress clock
 * for it, and level settings read by other scripts: difficulty, weapon lag, level type and game
 * mode. SetPhase switches phase and resets the clocks. Update, run by an instance in the scene,
 * advances phaseStep from 0 toward 1 over phaseDuration seconds and raises phaseOver.
 * phaseFreeStep keeps counting past 1.
 */
using UnityEngine;

public class Phases : MonoBehaviour {
    public static Vector3 PHASE_END_DISTANCE_Camera_startPosition = new Vector3(2, -1, 100);
    public static Vector3 PHASE_END_DISTANCE_Camera_endPosition = new Vector3(-1, 3, 100);
    public static Quaternion PHASE_END_DISTANCE_Camera_rotation = Quaternion.Euler(0, -180, 0);
    public static Vector3 PHASE_END_DISTANCE_Planet_position = new Vector3(0,0,0) + Vector3.left*10 + Vector3.down*5;
    public static Quaternion PHASE_END_DISTANCE_Planet_rotation = Quaternion.Euler(0,-70,0);
    public static Vector3 PHASE_END_DISTANCE_Planet_scale = new Vector3(50,50,50);
    public static Vector3 PHASE_END_DISTANCE_Player_position = new Vector3(2,-1,25);
    public static Quaternion PHASE_END_DISTANCE_Player_rotation = Quaternion.Euler(0, 0, 30);

    /// <summary>
    /// Phase numbers are ordered along the game flow, and scripts compare them with &lt;= and
    /// &gt;=, so new phases must keep that ordering.
    /// </summary>
    public static int PHASE_START_ZOOM = 10;
    public static int PHASE_START_HUDUP = 11;
    public static int PHASE_PLAY = 20;
    public static int PHASE_DEAD = 25;
    public static int PHASE_END_PREP = 30;
    public static int PHASE_END_PAN = 31;
    public static int PHASE_END_DISTANCE = 32;
    public static int PHASE_END_EXPLODE = 33;
    public static int PHASE_END_SWEEP = 40;
    public static int PHASE_END_ORIENT = 41;
    public static int PHASE_END_JUMP = 42;
    public static int PHASE_END_SCORE_PLANET = 51;
    public static int PHASE_END_SCORE_SPACE = 52;
    public static int PHASE_END_DUELVICTORY = 55;
    public static int PHASE_SHOP = 60;
    public static int PHASE_SHOP_EXIT = 61;
    public static int PHASE_TITLE = 70;
    public static int PHASE_NAME = 75;
    public static int PHASE_DEBUG = 998;
    public static int PHASE_STARTUP = 999;

    /// <summary>
    /// Zero means no phase yet; the first Update moves to PHASE_START_ZOOM.
    /// </summary>
    public static int phase = 0;
    /// <summary>
    /// Comparing against lastPhase detects a phase written directly to the field instead of through
    /// SetPhase.
    /// </summary>
    private static int lastPhase = 0;
    public static float phaseDuration = 1f;
    public static float phaseStep = 0f;
    public static float phaseFreeStep = 0f;
    public static bool phaseOver = false;


    // property of the current level so that objects know their behavior 
    public static float difficulty = 0.75f;

    /// <summary>
    /// Values above 1 multiply each enemy pattern's fire interval by weaponLag*2 in Pattern.Awake.
    /// For example, 1.5 triples it.
    /// </summary>
    public static float weaponLag = 1f;

    public static int LEVEL_TYPE_ASTEROIDS = 1;
    public static int LEVEL_TYPE_PLANET = 2;
    public static int LEVEL_TYPE_SAUCER = 3;
    public static int LEVEL_TYPE_SURVIVAL = 4;
    public static int LEVEL_TYPE_DUEL = 5;
    public static int levelType = LEVEL_TYPE_ASTEROIDS;

    public static int GAMEMODE_CAMPAIGN = 1;
    public static int GAMEMODE_SURVIVAL = 2;
    public static int GAMEMODE_AVOIDER = 3;
    public static int GAMEMODE_DUEL = 4;
    public static int gameMode = GAMEMODE_CAMPAIGN;

    public static int current_level = 1;
    public static bool homeStretch = false;

    public static bool exploded = false;
    public static bool noMoreDrops = false;

    // when processing a post battle scene
    public static bool staging = false;

    /// <summary>
    /// Our status updater, advancing the current phase
    /// </summary>
    public void Update() {
        if (phase == 0) {
            SetPhase(PHASE_START_ZOOM);
        } else if (lastPhase != phase) {
            // A directly assigned phase gets a fresh phaseStep here. phaseFreeStep and
            // phaseDuration keep their previous values on this path.
            lastPhase = phase;
            phaseStep = 0;
            phaseOver = false;
        } else {
            if (phaseStep < 1) {
                // With phaseDuration 2, phaseStep reaches 1 after about 2 s. It may overshoot 1 by
                // one frame's increment, and phaseOver turns true on the following frame.
                phaseStep += Time.deltaTime * (1 / phaseDuration);
                phaseOver = false;
            } else phaseOver = true;
        }

        // Unlike phaseStep this is not capped, so phaseFreeStep of 3 means three durations have
        // passed.
        phaseFreeStep += Time.deltaTime * (1 / phaseDuration);
    }

    public static void SetPhase(int p) {
        phase = p;
        lastPhase = p;
        phaseOver = false;
        phaseStep = 0;
        phaseFreeStep = 0;
        phaseDuration = 1;
    }

    /// <summary>
    /// Same as the one-argument form, but the phase lasts d seconds instead of 1.
    /// </summary>
    public static void SetPhase(int p, float d) {
        phase = p;
        lastPhase = p;
        phaseOver = false;
        phaseStep = 0;
        phaseFreeStep = 0;
        phaseDuration = d;
    }
}
