/*
 * Runs survival mode when the saved game_mode is survival, playing an endless series of stages
 * during the play phase. Each stage raises Phases.difficulty and loads wave prefabs from Resources
 * one at a time. It then waits until the Gidrahs object holds no children beyond the smart mine
 * and orbit pattern count, announces the clear and pauses before the next stage. Update drives all
 * of this from three timers: one for the alert text, one between releases and one for the stage
 * break.
 */
using UnityEngine;

public class SurvivalMode : MonoBehaviour {
    /// <summary>
    /// Reset to 0 in Start and incremented before each stage, so the first stage is 1.
    /// </summary>
    public static int survivalStage = 0;

    // Resources "Waves/<name>" prefabs, from the easiest to the hardest
    public string[] waves;

    const float waveInterval = 4f;
    const float stageBreak   = 3f;

    PlayerCamera cameraLogic;
    Transform    wavesTransform;
    Transform    gidrahsTransform;
    bool         stageRunning;
    int          wavesToRelease;
    float        releaseTick;
    float        stageTick;
    float        alertTick;

    void Start () {
        if (PlayerPrefs.GetString ("game_mode", "campaign") != "survival") {
            enabled = false;
            return;
        }

        survivalStage = 0;
        Phases.homeStretch = false;
        Phases.weaponLag = 1f;

        cameraLogic      = GameObject.Find ("Main Camera").GetComponent<PlayerCamera> ();
        wavesTransform   = GameObject.Find ("Waves").transform;
        gidrahsTransform = GameObject.Find ("Gidrahs").transform;

        // The first stage begins one second into the play phase.
        stageTick = 1f;
    }

    void Update () {
        // All timers freeze outside the play phase.
        if (Phases.phase != Phases.PHASE_PLAY) {
            return;
        }

        if (alertTick > 0f) {
            alertTick -= Time.deltaTime;
            if (alertTick <= 0f) {
                cameraLogic.ClearAlertText ();
            }
        }

        if (!stageRunning) {
            stageTick -= Time.deltaTime;
            if (stageTick <= 0f) {
                NextStage ();
            }
            return;
        }

        if (wavesToRelease > 0) {
            releaseTick -= Time.deltaTime;
            if (releaseTick <= 0f) {
                ReleaseWave ();
                wavesToRelease--;
                releaseTick = waveInterval;
                // Reused to count up from the last release for the clear check below.
                stageTick = 0f;
            }
            return;
        }

        // the stage is over once its spawns have had time to arrive and the field is clear
        stageTick += Time.deltaTime;
        // Waits more than 2 seconds after the last release; stageBreak then seeds the countdown to
        // the next stage.
        if (stageTick > 2f && RemainingGidrahs () <= 0) {
            stageRunning = false;
            stageTick = stageBreak;
            cameraLogic.SetAlertText ("STAGE " + survivalStage + " CLEAR");
            alertTick = stageBreak;
        }
    }

    void NextStage () {
        survivalStage++;
        stageRunning = true;

        // stronger as it goes: tougher, faster enemies and more waves
        Phases.difficulty = 1f + 0.1f * (survivalStage - 1);
        // Stage 1 gets 2 waves, stage 4 gets 4, and from stage 8 on the count stays at 6.
        wavesToRelease = Mathf.Min (6, 2 + survivalStage / 2);
        // The first wave goes out on the next play frame.
        releaseTick = 0f;

        cameraLogic.SetWaveCount (wavesToRelease);
        cameraLogic.SetAlertText ("STAGE " + survivalStage);
        alertTick = 3f;
        Debug.Log ("Survival stage " + survivalStage + "          Difficulty: " + Phases.difficulty);
    }

    void ReleaseWave () {
        if (waves == null || waves.Length == 0) {
            Debug.Log ("SURVIVAL CONFIG ERROR: no waves");
            return;
        }

        // harder waves join the pool as the stages go by
        int pool = Mathf.Min (waves.Length, survivalStage + 1);
        // The Min keeps the index in range when Random.value returns exactly 1.
        int which = Mathf.Min (pool - 1, Mathf.FloorToInt (Random.value * pool));

        GameObject wavePrefab = (GameObject) Resources.Load ("Waves/" + waves[which]);
        if (wavePrefab == null) {
            Debug.Log ("SURVIVAL CONFIG ERROR: wave=" + waves[which]);
            return;
        }
        // on the game surface, so the wave enacts at once
        GameObject newWave = Instantiate (wavePrefab);
        newWave.transform.position = Vector3.zero;
        newWave.transform.parent = wavesTransform;
    }

    int RemainingGidrahs () {
        int smartmines = GameObject.FindGameObjectsWithTag ("smartmine").Length;
        int orbitpatterns = GameObject.FindGameObjectsWithTag ("orbitpattern").Length;
        // Objects tagged smartmine or orbitpattern anywhere in the scene are subtracted from the
        // Gidrahs child count.
        return gidrahsTransform.childCount - smartmines - orbitpatterns;
    }
}
