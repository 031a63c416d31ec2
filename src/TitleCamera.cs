/*
 * Drives the title scene's camera and menus. Each frame it reads gamepad buttons or tokens from
 * clicked icons and dispatches the token to a screen change, an option toggle or a game launch. A
 * screen change records the camera's current pose and fades the active UI group out, then eases
 * the camera to a new rotation and position and fades the next group in. A launch waits for the
 * same fade-out, writes the run's starting values to PlayerPrefs and loads the next scene. Start
 * must run first: it caches scene objects, restores saved volumes and options, locks start options
 * and may open straight onto the game-over view.
 */
using UnityEngine;
using InControl;
using System;
using System.Xml;
using System.IO;
using System.Collections;

/// <summary>
/// Implements IconListener, so clickable icons hand it tokens through ClickIcon and sliders report
/// values through DragSlider. Fields such as token, page, uiAlpha, panTick and launchType carry
/// state between Update, UpdateHUD and the screen methods.
/// </summary>
public class TitleCamera : MonoBehaviour, IconListener
{
    /// <summary>
    /// Page ids stored in page. Update uses them to decide what each controller button means, and
    /// other scripts can read them through CurrentPage.
    /// </summary>
    const int PAGE_MAIN = 1;
    const int PAGE_START = 2;
    const int PAGE_OPTIONS = 3;
    const int PAGE_SCORES = 4;
    const int PAGE_ABOUT = 5;
    const int PAGE_RESTORE = 6;
    const int PAGE_OVER = 7;
    const int PAGE_DUEL = 8;
    const int PAGE_GRAPHICS = 9;

    Vector3 posVector = Vector3.zero;
    Vector3 viewVector = Vector3.zero;
    int page = PAGE_MAIN;
    float posAngle;
    float viewAngle;
    /// <summary>
    /// Volumes are kept in the range 0 to 1. Start overwrites these defaults with the saved
    /// PlayerPrefs values.
    /// </summary>
    float masterVolume = 0.75f;
    float musicVolume = 0.75f;

    /// <summary>
    /// The UI group that UpdateHUD fades each frame. It is replaced by nextUINode only when a
    /// fade-out has reached zero.
    /// </summary>
    Transform uiNode;

    /// <summary>
    /// panTick counts pan progress from 0 to 1 in seconds of smoothed frame time. Starting at 0.99
    /// with panning set makes the first pan end almost at once, and ending it raises uiAlphaTarget
    /// so the first UI group fades in.
    /// </summary>
    bool panning = true;
    float panTick = 0.99f;
    /// <summary>
    /// currentLook is the rotation the camera eases toward, and oldLook is where the current pan
    /// began.
    /// </summary>
    Quaternion currentLook = Quaternion.Euler(-2f, 2f, -2f);
    Quaternion mainLook = Quaternion.Euler(-2f, 2f, -2f);
    /// <summary>
    /// Fixed camera rotations for each screen. The options and graphics screens share the same
    /// view.
    /// </summary>
    Quaternion startLook = Quaternion.Euler(-70f, 110f, 0f);
    Quaternion aboutLook = Quaternion.Euler(7.5f, 201f, 0f);
    Quaternion optionsLook = Quaternion.Euler(13f, 63f, -170f);
    Quaternion graphicsLook = Quaternion.Euler(13f, 63f, -170f);
    Quaternion scoresLook = Quaternion.Euler(92f, 306f, 0f);
    Quaternion restoreLook = Quaternion.Euler(54f, 73f, 9f);
    Quaternion overLook = Quaternion.Euler(0f, -180f, 0f);
    Quaternion duelLook = Quaternion.Euler(325f, 230f, 180f);
    /// <summary>
    /// The identity rotation here means no pan is pending, because UpdateHUD starts a pan only when
    /// nextLook differs from identity. No screen target may therefore be the identity rotation.
    /// </summary>
    Quaternion nextLook = Quaternion.identity;
    /// <summary>
    /// Direction used to orient the skybox camera relative to the main camera. SetupUniverse sets
    /// it from the chosen layout.
    /// </summary>
    Vector3 skyboxForward = Vector3.forward;

    Vector3 basePosn = new Vector3(0f, 0f, 0f);
    /// <summary>
    /// Camera position for the game-over view. All other screens rest at basePosn.
    /// </summary>
    Vector3 overPosn = new Vector3(-2000f, -145f, 5000f);

    /// <summary>
    /// Current and target opacity of the active UI group. UpdateHUD moves uiAlpha toward the target
    /// at 3 per second, so a full fade takes about a third of a second.
    /// </summary>
    float uiAlpha = 1f;
    float uiAlphaTarget = 1f;

    /// <summary>
    /// Seconds left before another controller button is accepted. Each accepted button sets it to
    /// 1.
    /// </summary>
    float buttonCooldown;
    /// <summary>
    /// Pending action name. Buttons or ClickIcon set it, and Update clears it after dispatching.
    /// </summary>
    string token;
    /// <summary>
    /// The ship's damage shader value, moved toward targetDamage at 3 per second. This class only
    /// ever sets targetDamage to 0 or 1.
    /// </summary>
    float damageLevel = 0.1f;
    float targetDamage;

    Transform shipNode;
    /// <summary>
    /// Phases of the ship's idle sway.
    /// </summary>
    float shipAngle1;
    float shipAngle2;
    Renderer shipRenderer;

    /// <summary>
    /// hiscoreCursor is the rank shown in the top row of the table. hiscoreCursorLimit holds the
    /// first empty rank found so far. It starts very large, so scrolling is unbounded until an
    /// empty row has been seen.
    /// </summary>
    int hiscoreCursor = 1;
    int hiscoreCursorLimit = 9999999;

    /// <summary>
    /// Which table is shown: 1 campaign, 2 survival, 3 hardcore, matching the titles set in
    /// UpdateHiscores and the gametype used in SetupGameover.
    /// </summary>
    int currentHiscoreTable = 1;

    /// <summary>
    /// Highest checkpoint reached. Start reads it to decide which checkpoint start options keep
    /// their colliders.
    /// </summary>
    int maxCheckpoint;
    /// <summary>
    /// restoreAvailable sends the start action to the restore screen instead of the start screen.
    /// restoreFlushed is set once the save has been abandoned; after that, the back button on the
    /// game-over page starts a new game.
    /// </summary>
    bool restoreAvailable = false;
    bool restoreFlushed = false;
    /// <summary>
    /// Visibility wanted for the restore planet, the about planet and the duellists on the next
    /// screen. These are applied once, partway through a pan, while pToggle is set.
    /// </summary>
    bool pRestore = true;
    bool pComet = true;
    bool pAbout = true;

    Transform masterSlider;
    Transform musicSlider;
    TextMesh masterValue;
    TextMesh musicValue;

    /// <summary>
    /// Set by the launch methods. When the fade-out reaches zero, UpdateHUD calls the matching
    /// launch routine instead of starting a pan.
    /// </summary>
    string launchType;
    /// <summary>
    /// The UI group that becomes uiNode when the next pan starts.
    /// </summary>
    Transform nextUINode;

    /// <summary>
    /// oldPosn, currentPosn and nextPosn play the same roles for position that oldLook, currentLook
    /// and nextLook play for rotation.
    /// </summary>
    Quaternion oldLook;
    GameObject skyboxCamera;
    GameObject duelNode;
    Vector3 oldPosn;
    Vector3 currentPosn;
    Vector3 nextPosn;

    bool pToggle;
    bool pDuellists;

    /// <summary>
    /// Pending download of the news text. It is set to null once a result is shown, so Update stops
    /// polling.
    /// </summary>
    WWW newsFeed;
    bool bestUpdated;

    /// <summary>
    /// Added as a second material on an option icon when that option is on.
    /// </summary>
    public Material checkMaterial; //used for the check symbols

    /// <summary>
    /// Cached the first time UpdateHiscores runs. These objects are deactivated at times, and
    /// GameObject.Find does not return inactive objects.
    /// </summary>
    GameObject cTItle;
    GameObject cIndexes;
    GameObject cNames;
    GameObject cScores;

    /// <summary>
    /// Address returned by Hiscores.InsertScore and requested by the SubmitHiscore coroutine.
    /// </summary>
    string submissionURI;


    /// <summary>
    /// Resets the time scale before anything else runs. The time scale persists across scene loads,
    /// and the fades and pans here are driven by frame time.
    /// </summary>
    void Awake()
    {
        Time.timeScale = 1.0f;
    }

    // Use this for initialization
    void Start()
    {
        // Hiscore data must be set up before UpdateHiscores reads it. The option icons are then
        // drawn from their saved PlayerPrefs values.
        Hiscores.Setup();
        UpdateHiscores();
        SetSwapSticksOptionIcon();
        SetAntiAliasingIcon();
        SetBloomIcon();
        SetPostProcessingIcon();

        //fix for screen dragging effect with where new shaders draw
        GameObject shade = GameObject.Find("StartShade");
        // Only the tint alpha of the shade is lowered, to 0.1; its colour channels stay as
        // authored.
        Color col = shade.GetComponent<Renderer>().material.GetColor("_TintColor");
        col.a = 0.1f;
        shade.GetComponent<Renderer>().material.SetColor("_TintColor", col);

        //start the news feed download
        newsFeed = new WWW("http://www.studio.example/heckabomb.txt");

        //destroy stats if not available
        if (!Hiscores.StatsAvailable())
        {
            // Removes the stats object when Hiscores reports that stats are unavailable.
            Destroy(GameObject.Find("Stats"));
        }

        //default to title
        Phases.SetPhase(Phases.PHASE_TITLE);

        //reset aspect ratio cruft
        float slim = (((float)Screen.width) / ((float)Screen.height) - 1.3f) * 2.0f;
        // slim turns the aspect ratio into a lerp factor, which Mathf.Lerp clamps to 0..1. At 4:3
        // (1.333) it gives 0.067 and a z offset of about 9.67. At 16:9 (1.778) it gives 0.956 and
        // about 5.22. Any ratio of 1.8 or more gives 5.
        GameObject.Find("AspectOffset").transform.localPosition = new Vector3(0f, 0f, Mathf.Lerp(10.0f, 5.0f, slim));

        //randomize the universe!
        SetupUniverse();

        //do some UI stuff
        masterSlider = GameObject.Find("SoundSlider").transform;
        // The sliders and value texts must be found before SetMasterVolume and SetMusicVolume run
        // below, because both setters write to them.
        musicSlider = GameObject.Find("MusicSlider").transform;
        masterValue = GameObject.Find("SoundValue").GetComponent<TextMesh>();
        musicValue = GameObject.Find("MusicValue").GetComponent<TextMesh>();

        //deactivate the duellists - they're just for decoration here!
        duelNode = GameObject.Find("Duellists");
        // The duellists stay hidden until a pan toward the duel screen applies pDuellists.
        duelNode.SetActive(false);

        //load up the volume settings
        masterVolume = PlayerPrefs.GetFloat("mastervolume", 0.75f);
        // Saved volumes default to 0.75. The setters write the values straight back to
        // PlayerPrefs, and the master value is also applied to AudioListener.
        musicVolume = PlayerPrefs.GetFloat("musicvolume", 0.75f);
        SetMasterVolume();
        SetMusicVolume();

        //starting transform
        uiNode = GameObject.Find("UI").transform;
        // uiNode starts as the main menu group. The ship's second material carries the damage
        // alpha that Update writes.
        shipNode = GameObject.Find("Ship").transform;
        shipRenderer = shipNode.GetComponentInChildren<MeshRenderer>();
        // The camera starts at the main menu pose, with old and current poses equal so the first
        // interpolation holds still.
        transform.localRotation = mainLook;
        oldLook = mainLook;
        oldPosn = basePosn;
        currentPosn = basePosn;
        transform.position = currentPosn;

        //set the pilot name
        GameObject.Find("PlayerName").GetComponent<TextMesh>().text = "[ " + PlayerPrefs.GetString("pilotname", "SET YOUR PLAYER NAME ON THE HISCORE SCREEN") + " ]";

        //hide the UI stuff
        HideUI(GameObject.Find("UI").transform);
        // Every UI group starts hidden. Setting uiAlpha to 0 with a target of 1 then fades in
        // whichever group uiNode names.
        HideUI(GameObject.Find("StartGameUI").transform);
        HideUI(GameObject.Find("OptionsUI").transform);
        HideUI(GameObject.Find("GraphicsUI").transform);
        HideUI(GameObject.Find("AboutUI").transform);
        HideUI(GameObject.Find("ScoresUI").transform);
        HideUI(GameObject.Find("RestoreGameUI").transform);
        HideUI(GameObject.Find("OverUI").transform);
        HideUI(GameObject.Find("DuelUI").transform);
        uiAlpha = 0f;
        uiAlphaTarget = 1f;

        //check for saved game
        restoreAvailable = PlayerPrefs.GetInt("gameover", 1) ==0?true:false;
        // A save counts as restorable only when gameover is 0 and the saved mode is campaign. A
        // missing gameover key reads as 1, and any other mode clears the flag.
        if (PlayerPrefs.GetString("game_mode", "campaign") != "campaign")
        {
            restoreAvailable = false;
        }

        //check for checkpoints
        maxCheckpoint = PlayerPrefs.GetInt("max_checkpoint", 0);
        // Each checkpoint start option above maxCheckpoint loses its collider and gets a Dummy
        // component instead. For example, maxCheckpoint 1 strips the third and second checkpoint
        // starts and keeps the first.
        if (maxCheckpoint < 3)
        {
            //remove the collider
            GameObject c3 = GameObject.Find("04_Start31");
            Destroy(c3.GetComponent<Collider>());
            //add a dummy
            c3.AddComponent<Dummy>();

        }
        if (maxCheckpoint < 2)
        {
            //remove the collider
            GameObject c2 = GameObject.Find("03_Start21");
            Destroy(c2.GetComponent<Collider>());
            //add a dummy
            c2.AddComponent<Dummy>();
        }
        if (maxCheckpoint < 1)
        {
            //remove the collider
            GameObject c1 = GameObject.Find("02_Start11");
            Destroy(c1.GetComponent<Collider>());
            //add a dummy
            c1.AddComponent<Dummy>();
        }

        //unlocked survival mode?
        if (!(Cheevo.Success(Cheevo.ASTEROIDLEVEL)))
        {
            //remove the collider
            GameObject s1 = GameObject.Find("05_StartCasual");
            // The casual, survival and hardcore starts are disabled the same way unless their
            // Cheevo achievement has succeeded. The duel start below follows the same pattern.
            Destroy(s1.GetComponent<Collider>());
            //add a dummy
            s1.AddComponent<Dummy>();
        }
        if (!(Cheevo.Success(Cheevo.UNLOCKSURVIVAL)))
        {
            //remove the collider
            GameObject s2 = GameObject.Find("06_StartSurvival");
            Destroy(s2.GetComponent<Collider>());
            //add a dummy
            s2.AddComponent<Dummy>();
        }
        if (!(Cheevo.Success(Cheevo.UNLOCKHARDCORE)))
        {
            //remove the collider
            GameObject s3 = GameObject.Find("07_StartHardcore");
            Destroy(s3.GetComponent<Collider>());
            //add a dummy
            s3.AddComponent<Dummy>();
        }
        //unlocked duel modes?
        if (!(Cheevo.Success(Cheevo.UNLOCKDUEL)))
        {
            //remove the collider
            GameObject s1 = GameObject.Find("08_StartDuel");
            Destroy(s1.GetComponent<Collider>());
            //add a dummy
            s1.AddComponent<Dummy>();
        }

        //did the last game end in gameover
        Debug.Log("Starting TITLE. Gameover=" + PlayerPrefs.GetInt("gameover", -1) + " , Continues=" + PlayerPrefs.GetInt("continues", -1) + " , RestoreAvailable=" + restoreAvailable);
        // The game-over view opens directly only when gameover is 2 and either no continues remain
        // or the mode was survival. Otherwise the main menu fades in with the full jets running.
        if (PlayerPrefs.GetInt("gameover", 0) == 2 && (PlayerPrefs.GetInt("continues", 0) == 0|| PlayerPrefs.GetString("game_mode", "campaign") == "survival"))
        {
                //take away the restore game (this will stop it being used twice)
                PlayerPrefs.SetInt("gameover", 1);

                //setup the gameover info
                SetupGameover();

                //make the job look kinda dead
                damageLevel = 0.9f;

                //set the camera
                currentLook = overLook;
                // Old and current poses are both set to the game-over pose, so the camera starts
                // there without panning.
                oldLook = overLook;
                transform.localRotation = currentLook;
                oldPosn = overPosn;
                currentPosn = overPosn;
                transform.position = currentPosn;

                //show game over
                page = PAGE_OVER;
                // uiNode and nextUINode both point at OverUI, so later fades keep this group.
                // ShowUI makes its elements visible at once instead of waiting for the fade.
                uiNode = GameObject.Find("OverUI").transform;
                nextUINode = uiNode;

                HideUI(GameObject.Find("UI").transform);
                ShowUI(uiNode);
                // Both planets are hidden in this view. A later pan can show them again through
                // pRestore and pAbout.
                GameObject.Find("Planet_Restore").GetComponent<Renderer>().enabled = false;
                GameObject.Find("Planet_About").GetComponent<Renderer>().enabled = false;
                Debug.Log("Display gameover screen");
            }
            else
            {
                //full jets
                FullJets();
            }
    }

    // Update is called once per frame
    void Update()
    {
        // Polls the news download each frame until it finishes. A reply containing "<script" is
        // requested again, any other successful reply is shown, and on an error a fixed follow
        // line is shown instead.
        if (newsFeed != null && newsFeed.isDone)
        {
            if (newsFeed.error == null)
            {
                string txt = newsFeed.text;
                if (txt.Contains("<script"))
                {
                    newsFeed = new WWW("http://www.studio.example/heckabomb.txt");
                    
                }else
                {
                    GameObject.Find("NewsFeed").GetComponent<TextMesh>().text = txt;
                    newsFeed = null;
                }
            }
            else
            {
                GameObject.Find("NewsFeed").GetComponent<TextMesh>().text = "Follow @StudioNewsUK for news and offers";
                newsFeed = null;
            }
        }

        if (damageLevel < targetDamage)
        {
            // Damage moves 3 units per second toward the target and is clamped to 0..1. Because
            // the targets are only 0 or 1, the value stops exactly on them. Only the ship's second
            // material receives it.
            damageLevel = Mathf.Min(1.0f, damageLevel + 3f * Time.smoothDeltaTime);
            shipRenderer.materials[1].SetFloat("_Alpha", damageLevel);
        }
        else if (damageLevel > targetDamage)
        {
            damageLevel = Mathf.Max(0.0f, damageLevel - 3f * Time.smoothDeltaTime);
            shipRenderer.materials[1].SetFloat("_Alpha", damageLevel);
        }

        // The ship sways up to 2 degrees on each axis around a fixed base rotation. The two phases
        // advance at 0.39 and 0.71 radians per second.
        shipNode.transform.localRotation = Quaternion.Euler(313.3077f + 2f * Mathf.Cos(shipAngle1 + shipAngle2), 248.4062f + 2f * Mathf.Sin(shipAngle1), 12.642f + 2f * Mathf.Sin(shipAngle2));
        shipAngle1 += 0.39f * Time.deltaTime;
        shipAngle2 += 0.71f * Time.deltaTime;

        InputDevice device = InputManager.ActiveDevice;
        // The active device's vibration is set to zero every frame.
        device.Vibrate(0f);

        //volume sliders
        if (page == PAGE_OPTIONS)
        {
            // On the options page the sticks change the volumes continuously. A full deflection
            // moves a value by about 1 per second, clamped to 0..1. The setter runs only when the
            // value actually changed, so an idle stick causes no PlayerPrefs writes.
            float nextValue = masterVolume + device.LeftStickX * Time.smoothDeltaTime;
            nextValue = Mathf.Max(0f, Mathf.Min(1f, nextValue));
            if(nextValue != masterVolume)
            {
                masterVolume = nextValue;
                SetMasterVolume();
            }
            nextValue = musicVolume + device.RightStickX * Time.smoothDeltaTime;
            nextValue = Mathf.Max(0f, Mathf.Min(1f, nextValue));
            if(nextValue != musicVolume)
            {
                musicVolume = nextValue;
                SetMusicVolume();
            }
        }
        else if (page == PAGE_SCORES)
        {
            // Stick up or wheel up scrolls up one rank per frame, and Mathf.Max keeps the cursor
            // at 1 or more. Scrolling down stops at hiscoreCursorLimit minus 20. For example, with
            // 35 scores, moving to cursor 17 shows rank 36 empty, the limit becomes 36, and the
            // next downward step pulls the cursor back to 16.
            if(device.LeftStickY.Value + Input.GetAxis("mouse z") > 0f)
            {
                hiscoreCursor = Mathf.Max(1, hiscoreCursor - 1);
            }
            else if(device.LeftStickY.Value + Input.GetAxis("mouse z") < 0f)
            {
                hiscoreCursor = Mathf.Max(1, Mathf.Min(hiscoreCursorLimit - 20, hiscoreCursor + 1));
            }
            UpdateHiscores();
        }

        //cheat code
        if (device.RightTrigger)
        {
            CheatContinue();
        }

        //button cooldown
        buttonCooldown = Mathf.Max(0.0f, buttonCooldown - Time.deltaTime);

        //check buttons
        if (!panning && uiAlpha >= 1f && buttonCooldown == 0f)
        {
            // Controller buttons are read only after a pan has ended, the UI is fully faded in and
            // the cooldown has expired. Each branch maps the current page's buttons to a token and
            // restarts the one-second cooldown. Only the first matching button in a chain counts.
            if (page == PAGE_MAIN)
            {
                if (device.Action1)
                {
                    // Main menu: Action1 start, Action2 exit, Action3 options, Action4 hiscores,
                    // left bumper about, right bumper opens the web page.
                    token = "start";
                    buttonCooldown = 1f;
                }
                else if (device.Action2)
                {
                    token = "exit";
                    buttonCooldown = 1f;
                }
                else if (device.Action3)
                {
                    token = "options";
                    buttonCooldown = 1f;
                }
                else if (device.Action4)
                {
                    token = "hiscores";
                    buttonCooldown = 1f;
                }
                else if (device.LeftBumper)
                {
                    token = "about";
                    buttonCooldown = 1f;
                }
                else if (device.RightBumper)
                {
                    token = "talmerex";
                    buttonCooldown = 1f;
                }

            }
            else if (page == PAGE_START)
            {
                if (device.Action1)
                {
                    // Action1 takes whichever token the start screen's SelectGroup currently has
                    // selected.
                    token = GameObject.Find("StartSelectGroup").GetComponent<SelectGroup>().GetToken();
                    buttonCooldown = 1f;
                }
                else if (device.Action2)
                {
                    token = "mainmenu";
                    buttonCooldown = 1f;
                }
            }
            else if (page == PAGE_OPTIONS)
            {
                if (device.Action1)
                {
                    // Options page: Action1 opens the graphics page, Action4 toggles stick
                    // swapping and the right bumper goes to the pilot scene.
                    token = "graphics";
                    buttonCooldown = 1f;
                }
                else if (device.Action2)
                {
                    token = "mainmenu";
                    buttonCooldown = 1f;
                }
                else if(device.Action4)
                {
                    token = "swapsticks";
                    buttonCooldown = 1f;
                }
                else if (device.RightBumper)
                {
                    token = "changepilot";
                    buttonCooldown = 1f;
                }
            }
            else if (page == PAGE_GRAPHICS)
            {
                if (device.Action1)
                {
                    // Graphics page: Action1 toggles antialiasing, Action3 bloom and Action4
                    // post-processing. Action2 returns to the options page, not to the main menu.
                    token = "antialiasing";
                    buttonCooldown = 1f;
                }
                else if (device.Action2)
                {
                    token = "options";
                    buttonCooldown = 1f;
                }
                else if (device.Action3)
                {
                    token = "bloom";
                    buttonCooldown = 1f;
                }
                else if (device.Action4)
                {
                    token = "postprocessing";
                    buttonCooldown = 1f;
                }
            }
            else if (page == PAGE_SCORES)
            {
                if (device.RightBumper)
                {
                    token = "changepilot";
                    buttonCooldown = 1f;
                }
                else if (device.Action2)
                {
                    token = "mainmenu";
                    buttonCooldown = 1f;
                }
                else if (device.DPadLeft)
                {
                    // The D-pad cycles through tables 1 to 3 with wrap-around: left from 1 goes to
                    // 3, and right from 3 goes to 1. The refreshscores token then resets the
                    // cursor and the limit.
                    if (--currentHiscoreTable < 1)
                    {
                        currentHiscoreTable = 3;
                    }
                    token = "refreshscores";
                    buttonCooldown = 1f;
                }
                else if (device.DPadRight)
                {
                    if (++currentHiscoreTable > 3)
                    {
                        currentHiscoreTable = 1;
                    }
                    token = "refreshscores";
                    buttonCooldown = 1f;
                }
                else if (device.LeftBumper)
                {
                    token = "showcheevos";
                    buttonCooldown = 1f;
                }
            }
            else if (page == PAGE_ABOUT)
            {
                if (device.Action2)
                {
                    token = "mainmenu";
                    buttonCooldown = 1f;
                }
            }
            else if (page == PAGE_RESTORE)
            {
                if (device.Action1)
                {
                    // Restore page: Action1 resumes the saved run and Action3 abandons it.
                    token = "restoregame";
                    buttonCooldown = 1f;
                }
                else if (device.Action3)
                {
                    token = "flushrestore";
                    buttonCooldown = 1f;
                }
                else if (device.Action2)
                {
                    token = "mainmenu";
                    buttonCooldown = 1f;
                }
            }
            else if (page == PAGE_OVER)
            {
                if (device.Action1)
                {
                    token = "hiscores";
                    buttonCooldown = 1f;
                }
                else if (device.Action2)
                {
                    // After the save has been abandoned, Action2 on the game-over page starts a
                    // new game instead of returning to the main menu. This matches the back icon
                    // that FlushRestore relabels.
                    if (restoreFlushed)
                    {
                        token = "start";
                    }
                    else
                    {
                        token = "mainmenu";
                    }
                    buttonCooldown = 1f;
                }
            }
            else if (page == PAGE_DUEL)
            {
                if (device.Action1)
                {
                    // Action1 on the duel page takes the duel SelectGroup's current token, which
                    // is dispatched below.
                    token = GameObject.Find("DuelSelectGroup").GetComponent<SelectGroup>().GetToken();
                    buttonCooldown = 1f;
                }
                else if (device.Action2)
                {
                    token = "start";
                    buttonCooldown = 1f;
                }
            }
        }//end checking

        // Tokens from ClickIcon arrive here too and skip the button gate above, so a click is
        // acted on even mid-pan or during the cooldown.
        if (token != null)
        {
            // The select tokens are replaced by the group's chosen token before dispatch, so the
            // chain below sees that token instead.
            if (token == "selectstart")
            {
                token = GameObject.Find("StartSelectGroup").GetComponent<SelectGroup>().GetToken();
            }
            else if (token == "selectduel")
            {
                token = GameObject.Find("DuelSelectGroup").GetComponent<SelectGroup>().GetToken();
            }

            // Only one handler runs per frame, and the token is cleared afterwards. An
            // unrecognised token is dropped without effect.
            if (token.Equals("start"))
            {
                ReadyGame();
            }
            else if (token.Equals("exit"))
            {
                ExitWarning();
            }
            else if (token.Equals("options"))
            {
                OptionsScreen();
            }
            else if (token.Equals("graphics"))
            {
                GraphicsScreen();
            }
            else if (token.Equals("hiscores"))
            {
                ScoreScreen();
            }
            else if (token.Equals("about"))
            {
                AboutScreen();
            }
            else if (token.Equals("talmerex"))
            {
                Talmerex();
            }
            else if (token.Equals("mainmenu"))
            {
                MainMenu();
            }
            else if (token.Equals("flushrestore"))
            {
                FlushRestore();
            }
            else if (token.Equals("restoregame"))
            {
                RestoreGame();
            }
            else if (token.Equals("level1"))
            {
                // level1 starts a fresh campaign, while level11, level21 and level31 load
                // checkpoints 1, 2 and 3.
                NewGame();
            }
            else if (token.Equals("level11"))
            {
                LoadCheckpoint(1);
            }
            else if (token.Equals("level21"))
            {
                LoadCheckpoint(2);
            }
            else if (token.Equals("level31"))
            {
                LoadCheckpoint(3);
            }
            else if (token.Equals("casual"))
            {
                CasualMode();
            }
            else if (token.Equals("survival"))
            {
                SurvivalMode();
            }
            else if (token.Equals("hardcore"))
            {
                HardcoreMode();
            }
            else if (token.Equals("readyduel"))
            {
                ReadyDuel();
            }
            else if(token.StartsWith("duel"))
            {
                // Any remaining token that begins with duel goes to DuelMode, which picks the
                // secondary weapon from the token's ending.
                DuelMode(token);
            }
            else if (token.Equals("swapsticks"))
            {
                SwapSticks();
            }
            else if (token.Equals("antialiasing"))
            {
                ToggleAntiAliasing();
            }
            else if (token.Equals("bloom"))
            {
                ToggleBloom();
            }
            else if (token.Equals("postprocessing"))
            {
                TogglePostProcessing();
            }
            else if (token.Equals("over"))
            {
                OverScreen();
            }
            else if (token.Equals("stats"))
            {
                Social.ShowAchievementsUI();
            }
            else if (token.Equals("changepilot"))
            {
                // changepilot loads the pilot scene in place of this one.
                Application.LoadLevel("pilot");
            }else if (token.Equals("tableprev"))
            {
                // The previous and next table tokens from clicks wrap the same way as the D-pad
                // but refresh directly. They reset the cursor to rank 1 and the limit to its large
                // start value.
                if (--currentHiscoreTable < 1)
                {
                    currentHiscoreTable = 3;
                }
                hiscoreCursor = 1;
                hiscoreCursorLimit = 9999999;
                UpdateHiscores();
            }else if (token.Equals("tablenext"))
            {
                if (++currentHiscoreTable > 3)
                {
                    currentHiscoreTable = 1;
                }
                hiscoreCursor = 1;
                hiscoreCursorLimit = 9999999;
                UpdateHiscores();
            }else if (token.Equals("refreshscores"))
            {
                hiscoreCursor = 1;
                hiscoreCursorLimit = 9999999;
                UpdateHiscores();
            }
            else if (token.Equals("showcheevos"))
            {
                Application.LoadLevel("stats");
            }
            token = null;
        }

        // The pan is eased by applying SmoothStep twice, which flattens both ends. A panTick of
        // 0.25 gives 0.156 after one pass and about 0.066 after two, while 0.5 stays 0.5.
        // SmoothStep clamps, so once panTick passes 1 the camera rests at currentLook and
        // currentPosn.
        float comp = Mathf.SmoothStep(0f, 1f, Mathf.SmoothStep(0f, 1f, panTick));
        transform.localRotation = Quaternion.Lerp(oldLook, currentLook, comp);
        transform.position = Vector3.Lerp(oldPosn, currentPosn, comp);

        // Ending a pan sets nextLook back to the identity sentinel, resets nextPosn to basePosn
        // and starts the fade-in. Screens that do not set nextPosn themselves therefore pan to
        // basePosn.
        if (panning && panTick >= 1f)
        {
            panning = false;
            nextLook = Quaternion.identity;
            nextPosn = basePosn;
            uiAlphaTarget = 1f;
        }
        else
        {
            // panTick keeps growing after a pan ends. The camera does not move, because the easing
            // is clamped at 1.
            panTick += Time.smoothDeltaTime;
            // The props are switched once, when the eased progress passes halfway during a pan.
            // pToggle is then cleared so the switch does not repeat.
            if (pToggle && panTick < 1.0f && comp > 0.5f)
            {
                pToggle = false;
                GameObject.Find("Planet_Restore").GetComponent<Renderer>().enabled = pRestore;
                GameObject.Find("Planet_About").GetComponent<Renderer>().enabled = pAbout;
                duelNode.SetActive(pDuellists);
            }
        }

        UpdateHUD(uiNode);

        // skyboxForward is rebuilt from the main camera only when it is zero. Otherwise the skybox
        // camera combines the layout's base direction with the main camera's rotation, so the sky
        // turns with the view.
        if (skyboxForward.magnitude == 0.0f)
        {
            skyboxForward = Camera.main.transform.forward;
        }
        else
        {
            skyboxCamera.transform.localRotation = Quaternion.LookRotation(skyboxForward) * transform.localRotation;
        }

    }


    /// <summary>
    /// Fades uiAlpha toward its target. When a fade-out reaches zero, it either runs the pending
    /// launch or starts the pending pan. It then pushes the alpha to every child and grandchild of
    /// root; deeper descendants are not touched.
    /// </summary>
    void UpdateHUD(Transform root)
    {
        if (uiAlpha < uiAlphaTarget)
        {
            // Both directions clamp at the target, so uiAlpha lands exactly on it and
            // IsTransitioning can become false.
            uiAlpha = Mathf.Min(uiAlphaTarget, uiAlpha + 3f * Time.smoothDeltaTime);
        }
        else if (uiAlpha > uiAlphaTarget)
        {
            uiAlpha = Mathf.Max(uiAlphaTarget, uiAlpha - 3f * Time.smoothDeltaTime);

            //transition code
            if (uiAlpha == uiAlphaTarget && uiAlphaTarget == 0f)
            {
                // This branch runs only in the frame a fade-out lands on zero, so each launch or
                // pan starts once. A pending launchType takes priority over a pending pan.
                if (launchType != null)
                {//loading level
                    if (launchType == "newgame")
                    {
                        NewGameLaunch();
                    }
                    else if (launchType == "restoregame")
                    {
                        RestoreGameLaunch();
                    }
                    else if (launchType == "survivalmode")
                    {
                        SurvivalModeLaunch();
                    }
                    else if (launchType == "casualmode")
                    {
                        CasualModeLaunch();
                    }
                    else if (launchType == "hardcoremode")
                    {
                        HardcoreModeLaunch();
                    }
                    else if (launchType == "duelmode")
                    {
                        DuelModeLaunch();
                    }else if(launchType.StartsWith("checkpoint"))
                    {
                        // The checkpoint number follows the 11-character prefix "checkpoint_". For
                        // example, "checkpoint_2" parses to 2.
                        int index = Int32.Parse(launchType.Substring(11));
                        LoadCheckpointLaunch(index);
                    }
                }
                else if (nextLook != Quaternion.identity)
                {//moving screen
                    // Starting a pan: a panTick of 0 restarts the easing from the oldLook and
                    // oldPosn the screen method recorded. The UI group is swapped while it is
                    // invisible.
                    panTick = 0f;
                    currentLook = nextLook;
                    currentPosn = nextPosn;
                    panning = true;
                    uiNode = nextUINode;
                }
            }
        }

        int c = -1;
        // Two nested loops cover the children and grandchildren of root, giving each the current
        // uiAlpha.
        while (++c < root.childCount)
        {
            Transform child = root.GetChild(c);
            UpdateHUDElement(child);

            int d = -1;
            while (++d < child.childCount)
            {
                UpdateHUDElement(child.GetChild(d));
            }
        }
    }

    /// <summary>
    /// Applies uiAlpha to one node according to its components. A SelectGroup handles its own
    /// alpha, a TextMesh has its colour alpha set, and any other renderer has its _TintColor alpha
    /// set. At alpha 0 the renderer and any collider are disabled, so hidden items neither draw nor
    /// receive collider hits.
    /// </summary>
    void UpdateHUDElement(Transform node)
    {
        //select group
        if (node.GetComponent<SelectGroup>() != null)
        {
            node.GetComponent<SelectGroup>().SetAlpha(uiAlpha);
        }
        else
        {

            //default
            if (node.GetComponent<TextMesh>() != null)
            {
                if (uiAlpha == 0f)
                {
                    node.GetComponent<Renderer>().enabled = false;
                    if (node.GetComponent<Collider>() != null)
                    {
                        node.GetComponent<Collider>().enabled = false;
                    }
                }
                else
                {
                    node.GetComponent<Renderer>().enabled = true;
                    if (node.GetComponent<Collider>() != null)
                    {
                        node.GetComponent<Collider>().enabled = true;
                    }
                    // Only the alpha channel changes; the text's authored colour is kept.
                    Color col = node.GetComponent<Renderer>().GetComponent<TextMesh>().color;
                    col.a = uiAlpha;
                    node.GetComponent<Renderer>().GetComponent<TextMesh>().color = col;
                }
            }
            else if (node.GetComponent<Renderer>() != null)
            {
                if (uiAlpha == 0f)
                {
                    node.GetComponent<Renderer>().enabled = false;
                    if (node.GetComponent<Collider>() != null)
                    {
                        node.GetComponent<Collider>().enabled = false;
                    }
                }
                else if (node.name == "Title")
                {
                    // The object named Title is capped at half opacity and nodes tagged bullet at
                    // 0.1. A full fade-in therefore leaves them at 0.5 and 0.1.
                    node.GetComponent<Renderer>().enabled = true;
                    if (node.GetComponent<Collider>() != null)
                    {
                        node.GetComponent<Collider>().enabled = true;
                    }
                    Color col = node.GetComponent<Renderer>().material.GetColor("_TintColor");
                    col.a = Mathf.Min(0.5f, uiAlpha);
                    node.GetComponent<Renderer>().material.SetColor("_TintColor", col);
                }
                else if (node.CompareTag("bullet"))
                {
                    node.GetComponent<Renderer>().enabled = true;
                    if (node.GetComponent<Collider>() != null)
                    {
                        node.GetComponent<Collider>().enabled = true;
                    }
                    Color col = node.GetComponent<Renderer>().material.GetColor("_TintColor");
                    col.a = Mathf.Min(0.1f, uiAlpha);
                    node.GetComponent<Renderer>().material.SetColor("_TintColor", col);
                }
                else
                {
                    node.GetComponent<Renderer>().enabled = true;
                    if (node.GetComponent<Collider>() != null)
                    {
                        node.GetComponent<Collider>().enabled = true;
                    }
                    Color col = node.GetComponent<Renderer>().material.GetColor("_TintColor");
                    col.a = uiAlpha;
                    node.GetComponent<Renderer>().material.SetColor("_TintColor", col);
                }
            }
        }//end no selector check
    }

    /// <summary>
    /// Forces a group invisible without disturbing the running fade. uiAlpha is set to 0 for the
    /// shared element update and restored afterwards. This works because UpdateHUDElement reads the
    /// field rather than taking a parameter.
    /// </summary>
    void HideUI(Transform root)
    {
        float a = uiAlpha;
        uiAlpha = 0f;

        int c = -1;
        while (++c < root.childCount)
        {
            Transform child = root.GetChild(c);
            UpdateHUDElement(child);

            int d = -1;
            while (++d < child.childCount)
            {
                UpdateHUDElement(child.GetChild(d));
            }
        }
        uiAlpha = a;
    }

    /// <summary>
    /// Uses the same approach with alpha 1, making a group fully visible at once.
    /// </summary>
    void ShowUI(Transform root)
    {
        float a = uiAlpha;
        uiAlpha = 1f;

        int c = -1;
        while (++c < root.childCount)
        {
            Transform child = root.GetChild(c);
            UpdateHUDElement(child);

            int d = -1;
            while (++d < child.childCount)
            {
                UpdateHUDElement(child.GetChild(d));
            }
        }
        uiAlpha = a;
    }

    /// <summary>
    /// IconListener callback. It stores the clicked icon's token for the next Update to dispatch; a
    /// second click before then replaces it.
    /// </summary>
    public void ClickIcon(string t)
    {
        token = t;
    }

    //called while dragging sliders
    public void DragSlider(string t, float v)
    {
        // The dragged value is applied directly, then saved and drawn by the setter. Tokens other
        // than the two volume names are ignored.
        if (t == "soundvolume")
        {
            masterVolume = v;
            SetMasterVolume();
        }
        else if (t == "musicvolume")
        {
            musicVolume = v;
            SetMusicVolume();
        }
    }

    void ToggleVibration()
    {
    }
    void SetVibrationOptionIcon()
    {
        PlayerPrefs.SetInt("option_vibration", 0);
    }

    /// <summary>
    /// Flips option_swapsticks, where a missing key reads as off, then redraws its icon. Any stored
    /// value other than 1 counts as off, so a toggle writes 1.
    /// </summary>
    void SwapSticks()
    {
        bool on = (PlayerPrefs.GetInt("option_swapsticks", 0) == 1) ? true : false;
        on = !on; //invert
        PlayerPrefs.SetInt("option_swapsticks", on ? 1 : 0);
        SetSwapSticksOptionIcon();
    }
    /// <summary>
    /// Shows the check mark by giving the icon a second material, checkMaterial. Turning the option
    /// off rebuilds the material list with only the first material.
    /// </summary>
    void SetSwapSticksOptionIcon()
    {
        GameObject icon = GameObject.Find("SwapSticksIcon");
        bool on = (PlayerPrefs.GetInt("option_swapsticks", 0) == 1) ? true : false;
        if(on)
        {
            Material[] mats = new Material[2];
            mats[0] = icon.GetComponent<Renderer>().materials[0];
            mats[1] = checkMaterial;
            icon.GetComponent<Renderer>().materials = mats;
        }
        else
        {
            Material[] mats = new Material[1];
            mats[0] = icon.GetComponent<Renderer>().materials[0];
            icon.GetComponent<Renderer>().materials = mats;
        }
    }

    /// <summary>
    /// Same toggle pattern as SwapSticks, except a missing key reads as on, so the first toggle
    /// turns antialiasing off. Only the preference and the icon change here.
    /// </summary>
    void ToggleAntiAliasing()
    {
        bool on = (PlayerPrefs.GetInt("option_antialiasing", 1) == 1) ? true : false;
        on = !on; //invert
        PlayerPrefs.SetInt("option_antialiasing", on ? 1 : 0);
        SetAntiAliasingIcon();
    }
    void SetAntiAliasingIcon()
    {
        GameObject icon = GameObject.Find("AntiAliasingIcon");
        bool on = (PlayerPrefs.GetInt("option_antialiasing", 1) == 1) ? true : false;
        if(on)
        {
            Material[] mats = new Material[2];
            mats[0] = icon.GetComponent<Renderer>().materials[0];
            mats[1] = checkMaterial;
            icon.GetComponent<Renderer>().materials = mats;
        }
        else
        {
            Material[] mats = new Material[1];
            mats[0] = icon.GetComponent<Renderer>().materials[0];
            icon.GetComponent<Renderer>().materials = mats;
        }
    }
    /// <summary>
    /// Bloom toggles the same way; it is on when the key is missing.
    /// </summary>
    void ToggleBloom()
    {
        bool on = (PlayerPrefs.GetInt("option_bloom", 1) == 1) ? true : false;
        on = !on; //invert
        PlayerPrefs.SetInt("option_bloom", on ? 1 : 0);
        SetBloomIcon();
    }
    void SetBloomIcon()
    {
        GameObject icon = GameObject.Find("BloomIcon");
        bool on = (PlayerPrefs.GetInt("option_bloom", 1) == 1) ? true : false;
        if(on)
        {
            Material[] mats = new Material[2];
            mats[0] = icon.GetComponent<Renderer>().materials[0];
            mats[1] = checkMaterial;
            icon.GetComponent<Renderer>().materials = mats;
        }
        else
        {
            Material[] mats = new Material[1];
            mats[0] = icon.GetComponent<Renderer>().materials[0];
            icon.GetComponent<Renderer>().materials = mats;
        }
    }
    /// <summary>
    /// Post-processing toggles the same way; it is on when the key is missing.
    /// </summary>
    void TogglePostProcessing()
    {
        bool on = (PlayerPrefs.GetInt("option_postprocessing", 1) == 1) ? true : false;
        on = !on; //invert
        PlayerPrefs.SetInt("option_postprocessing", on ? 1 : 0);
        SetPostProcessingIcon();
    }
    void SetPostProcessingIcon()
    {
        GameObject icon = GameObject.Find("PostProcessingIcon");
        bool on = (PlayerPrefs.GetInt("option_postprocessing", 1) == 1) ? true : false;
        if(on)
        {
            Material[] mats = new Material[2];
            mats[0] = icon.GetComponent<Renderer>().materials[0];
            mats[1] = checkMaterial;
            icon.GetComponent<Renderer>().materials = mats;
        }
        else
        {
            Material[] mats = new Material[1];
            mats[0] = icon.GetComponent<Renderer>().materials[0];
            icon.GetComponent<Renderer>().materials = mats;
        }
    }

    void ToggleReduceDetail()
    {
    }
    void SetReduceDetailIcon()
    {
        PlayerPrefs.SetInt("ReduceDetail", 0);
    }
    /// <summary>
    /// Begins the screen change for the start action. With a restorable save it heads for the
    /// restore screen; otherwise it goes to the start screen with the ship repaired. Either way, it
    /// only records the pose and targets and starts the fade-out, and UpdateHUD performs the pan.
    /// </summary>
    public void ReadyGame()
    {
        //is there a saved game that can be restored?
        if (restoreAvailable)
        {
            //transition to restore screen
            oldLook = transform.localRotation;
            // oldLook and oldPosn capture the camera's actual present pose as the start of the
            // pan.
            oldPosn = transform.position;
            nextLook = restoreLook;
            currentPosn = basePosn;
            nextPosn = basePosn;
            uiAlphaTarget = 0f;
            // The restore planet is shown and the about planet hidden once the pan passes halfway.
            nextUINode = GameObject.Find("RestoreGameUI").transform;
            pRestore = true;
            pAbout = false;
            pComet = false;
            pToggle = true;
            pDuellists = false;
            page = PAGE_RESTORE;
        }
        else
        {
            //make the job look healthy again
            targetDamage = 0f;
            FullJets();

            //transition to start screen
            oldLook = transform.localRotation;
            oldPosn = transform.position;
            nextLook = startLook;
            currentPosn = basePosn;
            nextPosn = basePosn;
            uiAlphaTarget = 0f;
            nextUINode = GameObject.Find("StartGameUI").transform;
            page = PAGE_START; 
            pRestore = false;
            pAbout = false;
            pComet = false;
            pDuellists = false;
            pDuellists = false;
            pToggle = true;
        }
    }

    /// <summary>
    /// Pans to the duel screen, showing the duellists partway through the pan.
    /// </summary>
    public void ReadyDuel()
    {
        //transition to duel screen
        oldLook = transform.localRotation;
        oldPosn = transform.position;
        nextLook = duelLook;
        currentPosn = basePosn;
        nextPosn = basePosn;
        uiAlphaTarget = 0f;
        nextUINode = GameObject.Find("DuelUI").transform;
        page = PAGE_DUEL;
        pRestore = false;
        pAbout = false;
        pComet = false;
        pDuellists = true;
        pToggle = true;
    }

    /// <summary>
    /// Chooses the duel secondary weapon from how the token ends, falling back to none, then queues
    /// the duel launch for the end of the fade-out.
    /// </summary>
    void DuelMode(string t)
    {
        //set current secondary
        if (t.EndsWith("miningbeam"))
        {
            PlayerPrefs.SetString("current_secondary", "miningbeam");
        }
        else if (t.EndsWith("missile"))
        {
            PlayerPrefs.SetString("current_secondary", "missile");
        }
        else if (t.EndsWith("arcchain"))
        {
            PlayerPrefs.SetString("current_secondary", "arcchain");
        }
        else if (t.EndsWith("cannon"))
        {
            PlayerPrefs.SetString("current_secondary", "cannon");
        }
        else if (t.EndsWith("serpentine"))
        {
            PlayerPrefs.SetString("current_secondary", "serpentine");
        }
        else if (t.EndsWith("satellites"))
        {
            PlayerPrefs.SetString("current_secondary", "satellites");
        }
        else
        {
            PlayerPrefs.SetString("current_secondary", "none");
        }

        //load the duel!
        launchType = "duelmode";
        uiAlphaTarget = 0f;
        nextLook = currentLook;

        //full jets
        targetDamage = 0f;

        // Clearing pToggle cancels any pending mid-pan prop switch.
        pToggle = false;
    }

    /// <summary>
    /// Writes a fixed duel loadout: every secondary unlocked at upgrade 1, the core stats at 3, 9
    /// shields and difficulty 1.25. Tailgun and chaff stay locked.
    /// </summary>
    void DuelModeLaunch()
    {
        //reset stats
        PlayerPrefs.SetString("game_mode", "duel");
        PlayerPrefs.SetInt("unlock_miningbeam", 1);
        PlayerPrefs.SetInt("unlock_missile", 1);
        PlayerPrefs.SetInt("unlock_arcchain", 1);
        PlayerPrefs.SetInt("unlock_cannon", 1);
        PlayerPrefs.SetInt("unlock_serpentine", 1);
        PlayerPrefs.SetInt("unlock_satellites", 1);
        PlayerPrefs.SetInt("unlock_tailgun", 0);
        PlayerPrefs.SetInt("unlock_chaff", 0);
        PlayerPrefs.SetInt("current_miningbeam_upgrade", 1);
        PlayerPrefs.SetInt("current_missile_upgrade", 1);
        PlayerPrefs.SetInt("current_arcchain_upgrade", 1);
        PlayerPrefs.SetInt("current_cannon_upgrade", 1);
        PlayerPrefs.SetInt("current_serpentine_upgrade", 1);
        PlayerPrefs.SetInt("current_satellites_upgrade", 1);
        PlayerPrefs.SetInt("current_speed", 3);
        PlayerPrefs.SetInt("current_rate", 3);
        PlayerPrefs.SetInt("current_power", 3);
        PlayerPrefs.SetInt("current_armor", 3);
        PlayerPrefs.SetInt("current_smarts", 3);
        PlayerPrefs.SetInt("current_multifire", 3);
        PlayerPrefs.SetInt("current_slurp", 3);
        PlayerPrefs.SetInt("current_shields", 9);
        PlayerPrefs.SetInt("current_salvage", 0);
        PlayerPrefs.SetInt("current_score", 0);
        PlayerPrefs.SetInt("current_kills", 0);
        PlayerPrefs.SetInt("current_asteroids", 0);
        PlayerPrefs.SetInt("buff_smartpower", 1);
        PlayerPrefs.SetInt("buff_shieldrecharge", 1);
        PlayerPrefs.SetInt("buff_turborecharge", 1);
        PlayerPrefs.SetInt("buff_chaff", 0);
        PlayerPrefs.SetInt("buff_tailgun", 0);
        PlayerPrefs.SetInt("current_level", 1);
        PlayerPrefs.SetInt("current_planetindex", 0);
        // gameover 0 marks a run as in progress. Start treats that as a restorable save only in
        // campaign mode, so a duel is never offered for restore.
        PlayerPrefs.SetInt("gameover", 0);

        //use low enemy difficulty
        Phases.difficulty = 1.25f;

        //garbage
        GC.Collect();

        Play();
    }

    /// <summary>
    /// Returns to the main menu. currentPosn is pinned to the present position, so the camera holds
    /// still during the fade-out and then pans to basePosn.
    /// </summary>
    public void MainMenu()
    {
        //fix jets
        FullJets();

        //make the job look healthy again
        targetDamage = 0f;

        oldLook = transform.localRotation;
        oldPosn = transform.position;
        nextLook = mainLook;
        currentPosn = transform.position;
        nextPosn = basePosn;
        uiAlphaTarget = 0f;
        nextUINode = GameObject.Find("UI").transform;
        page = PAGE_MAIN;

        pRestore = false;
        pAbout = false;
        pComet = false;
        pToggle = true;
    }

    public void ExitWarning()
    {
        // Quits at once; no warning screen is shown.
        Application.Quit();
    }

    /// <summary>
    /// Sets no position targets. The pan uses the nextPosn left by the last finished pan, which is
    /// basePosn.
    /// </summary>
    public void OptionsScreen()
    {
        oldLook = transform.localRotation;
        oldPosn = transform.position;
        nextLook = optionsLook;
        nextUINode = GameObject.Find("OptionsUI").transform;
        uiAlphaTarget = 0f;
        page = PAGE_OPTIONS;

        pRestore = false;
        pAbout = false;
        pComet = false;
        pToggle = true;
    }

    /// <summary>
    /// Works like OptionsScreen. The view is the same, so the pan has no visible rotation and only
    /// the UI group changes.
    /// </summary>
    public void GraphicsScreen()
    {
        oldLook = transform.localRotation;
        oldPosn = transform.position;
        nextLook = graphicsLook;
        nextUINode = GameObject.Find("GraphicsUI").transform;
        uiAlphaTarget = 0f;
        page = PAGE_GRAPHICS;

        pRestore = false;
        pAbout = false;
        pComet = false;
        pToggle = true;
    }

    /// <summary>
    /// Reachable from the main menu and from the game-over page. currentPosn is pinned to the
    /// starting position, so from the game-over view the camera waits in place during the fade-out
    /// and then moves to basePosn.
    /// </summary>
    public void ScoreScreen()
    {
        //fix jets
        FullJets();

        //make the job look healthy again
        targetDamage = 0f;

        oldLook = transform.localRotation;
        oldPosn = transform.position;
        nextLook = scoresLook;
        currentPosn = oldPosn;
        nextPosn = basePosn;
        nextUINode = GameObject.Find("ScoresUI").transform;
        uiAlphaTarget = 0f;
        page = PAGE_SCORES;

        pRestore = false;
        pAbout = false;
        pComet = true;
        pToggle = true;
    }

    public void AboutScreen()
    {
        oldLook = transform.localRotation;
        oldPosn = transform.position;
        nextLook = aboutLook;
        currentPosn = basePosn;
        nextPosn = basePosn;
        nextUINode = GameObject.Find("AboutUI").transform;
        uiAlphaTarget = 0f;
        page = PAGE_ABOUT;
        // The about text is one string whose lines are separated by '#' characters. How they are
        // laid out is up to TextBlurb.SetText.
        GameObject.Find("AboutText").GetComponent<TextBlurb>().SetText(
        "HECKABOMB from TALMEREX GAMES  -  @StudioNewsUK" + "#" + "#" +
        "The alien armada destroyed your world but you, the prototype AI pilot of" + "#" + 
        "the HECKABOMBER survived. All that remains is to drop your supply of" + "#" +
        "devastating HECKABOMBS onto every alien world you can find." + "#" + "#" +
        "CONTROLLER" + "#" + "#" +
        "Left stick to MOVE  -  Right stick to FIRE" + "#" +
        "Bumpers to TURBO  -  Triggers for SMARTBOMB" + "#" +
        "A - activate HYPERSPACE (when available)" + "#" + "#" +
        "MOUSE AND KEYBOARD" + "#" + "#" +
        "W-S-A-D or cursors to MOVE" + "#" +
        "LEFT MOUSE to fire  -  RIGHT MOUSE to TURBO" + "#" +
        "SPACE for SMARTBOMB  -  SHIFT for HYPERSPACE" + "#" + "#" +
        "Special thanks to MORGAN"
        );

        pRestore = false;
        pAbout = true;
        pComet = false;
        pToggle = true;
    }

    public void Talmerex()
    {
        // Opens a fixed web address in the system browser. The title screen itself does not
        // change.
        Application.OpenURL("http://www.studio.example/");
    }

    /// <summary>
    /// Fills the game-over page from the finished run's PlayerPrefs, submits its score, shows the
    /// damaged ship and keeps only the stage object that matches the level reached. gametype is 1
    /// for campaign, 2 for survival and 3 for hardcore campaign, the same numbering as the hiscore
    /// tables.
    /// </summary>
    void SetupGameover()
    {
        int gametype = 1;
        //setup the text variables
        if (PlayerPrefs.GetString("game_mode", "campaign") == "survival")
        {
            gametype = 2;
            GameObject.Find("LevelCaption").GetComponent<TextMesh>().text = "SURVIVAL STAGE";
            // A survival score above the stored personal best replaces it and keeps the best
            // caption. An equal or lower score, or any other mode, removes the caption.
            if (PlayerPrefs.GetInt("current_score", 0) > PlayerPrefs.GetInt("survival_pbest", 0))
            {
                PlayerPrefs.SetInt("survival_pbest", PlayerPrefs.GetInt("current_score", 0));
            }
            else
            {
                Destroy(GameObject.Find("BestCaption"));
            }
        }
        else
        {
            Destroy(GameObject.Find("BestCaption"));
        }
        if (PlayerPrefs.GetString("game_mode", "campaign") == "campaign" && PlayerPrefs.GetInt("hardcore", 0) == 1)
        {
            gametype = 3;
        }

        int sc, lvl, kills;
        // These reads have no default, so missing keys show as 0.
        sc = PlayerPrefs.GetInt("current_score");
        lvl = PlayerPrefs.GetInt("current_level");
        kills = PlayerPrefs.GetInt("current_kills");
        GameObject.Find("ScoreValue").GetComponent<TextMesh>().text = sc.ToString();
        GameObject.Find("LevelValue").GetComponent<TextMesh>().text = lvl.ToString();
        GameObject.Find("KillsValue").GetComponent<TextMesh>().text = kills.ToString();

        //commit the hiscore
        int gameIDX = PlayerPrefs.GetInt("current_gameidx", -1);
        // A value of -1 means no hiscore slot was reserved when the run started. Otherwise the
        // score is inserted locally, and the returned address is requested by the SubmitHiscore
        // coroutine, which is started by name.
        if (gameIDX != -1)
        {
            submissionURI = Hiscores.InsertScore(gameIDX, sc, gametype);
            StartCoroutine("SubmitHiscore");
        }
        else
        {
            Debug.Log("Couldn't commit hiscore because gameidx is unknown");
        }


        //make the job look banged up
        targetDamage = 1f;

        //delete bases that aren't conquered
        if (PlayerPrefs.GetInt("current_level", 1) == 26)
        {
            // Level 26 is tested first and keeps only the Baron. Other levels keep one stage per
            // band: below 10 Stage1, below 20 Stage2, below 30 Stage3, and 30 or above Stage4. For
            // example, level 15 destroys Stage1, Stage3, Stage4 and the Baron.
            Destroy(GameObject.Find("Stage1"));
            Destroy(GameObject.Find("Stage2"));
            Destroy(GameObject.Find("Stage3"));
            Destroy(GameObject.Find("Stage4"));
        }
        else if (lvl < 10)
        {
            Destroy(GameObject.Find("Stage2"));
            Destroy(GameObject.Find("Stage3"));
            Destroy(GameObject.Find("Stage4"));
            Destroy(GameObject.Find("Baron"));
        }
        else if (lvl < 20)
        {
            Destroy(GameObject.Find("Stage1"));
            Destroy(GameObject.Find("Stage3"));
            Destroy(GameObject.Find("Stage4"));
            Destroy(GameObject.Find("Baron"));
        }
        else if (lvl < 30)
        {
            Destroy(GameObject.Find("Stage1"));
            Destroy(GameObject.Find("Stage2"));
            Destroy(GameObject.Find("Stage4"));
            Destroy(GameObject.Find("Baron"));
        }
        else
        {
            Destroy(GameObject.Find("Stage1"));
            Destroy(GameObject.Find("Stage2"));
            Destroy(GameObject.Find("Stage3"));
            Destroy(GameObject.Find("Baron"));
        }

        BrokeJets();
    }

    /// <summary>
    /// Pans from the base position out to overPosn and overLook. It switches the ship to its
    /// damaged look and broken jets immediately, and shows the restore planet mid-pan.
    /// </summary>
    public void OverScreen()
    {
        oldLook = transform.localRotation;
        oldPosn = transform.position;
        nextLook = overLook;
        currentPosn = basePosn;
        nextPosn = overPosn;
        nextUINode = GameObject.Find("OverUI").transform;
        uiAlphaTarget = 0f;
        page = PAGE_OVER;

        //make the job look banged up
        targetDamage = 1f;

        pComet = false;
        pRestore = true;
        pAbout = false;
        pToggle = true;

        BrokeJets();
    }

    /// <summary>
    /// Abandons the saved run. Setting gameover to 1 and continues to 0 stops Start from offering
    /// the save again. SetupGameover records and submits the run's results, and the game-over
    /// page's back button is relabelled to start a new game.
    /// </summary>
    public void FlushRestore()
    {
        //show a notification
        Notification.Notify("SAVE DELETED", "The game in progress\nwas abandoned");
        restoreAvailable = false;
        restoreFlushed = true;
        //mark the gameover stuff as done
        PlayerPrefs.SetInt("gameover", 1);
        PlayerPrefs.SetInt("continues", 0);
        SetupGameover();
        OverScreen();
        GameObject.Find("OverUI").transform.FindChild("Back").FindChild("Caption").GetComponent<TextMesh>().text = "NEW GAME";
        GameObject.Find("OverUI").transform.FindChild("Back").FindChild("Icon").GetComponent<PlatformIcon>().token = "start";
    }

    /// <summary>
    /// Queues a fresh campaign: the fade-out starts, and launchType makes UpdateHUD call
    /// NewGameLaunch when it reaches zero. nextLook is set to the current look, but the launch
    /// branch is tested first, so no pan starts.
    /// </summary>
    void NewGame()
    {
        //play the game!
        launchType = "newgame";
        uiAlphaTarget = 0f;
        nextLook = currentLook;

        //full jets
        targetDamage = 0f;

        pToggle = false;
    }

    /// <summary>
    /// Reserves a hiscore slot for a run starting at level 1, then resets every run key to a fresh
    /// campaign: 3 shields, no unlocks or upgrades, casual and hardcore off, and difficulty 0.75.
    /// It then hands over to Play.
    /// </summary>
    void NewGameLaunch()
    {
        //start a new hiscore game
        int hiscoreidx = Hiscores.GetNewGameIDX(1);
        Debug.Log("NEW GAME - Level 1 - index " + hiscoreidx);
        PlayerPrefs.SetInt("current_gameidx", hiscoreidx);

        //reset stats
        PlayerPrefs.SetString("current_secondary", "none");
        PlayerPrefs.SetString("game_mode", "campaign");
        PlayerPrefs.SetInt("allow_stats", 1);
        PlayerPrefs.SetInt("casual", 0);
        PlayerPrefs.SetInt("hardcore", 0);
        PlayerPrefs.SetInt("continues", 0);
        PlayerPrefs.SetInt("unlock_miningbeam", 0);
        PlayerPrefs.SetInt("unlock_missile", 0);
        PlayerPrefs.SetInt("unlock_arcchain", 0);
        PlayerPrefs.SetInt("unlock_cannon", 0);
        PlayerPrefs.SetInt("unlock_serpentine", 0);
        PlayerPrefs.SetInt("unlock_satellites", 0);
        PlayerPrefs.SetInt("unlock_tailgun", 0);
        PlayerPrefs.SetInt("unlock_chaff", 0);
        PlayerPrefs.SetInt("current_miningbeam_upgrade", 0);
        PlayerPrefs.SetInt("current_missile_upgrade", 0);
        PlayerPrefs.SetInt("current_arcchain_upgrade", 0);
        PlayerPrefs.SetInt("current_cannon_upgrade", 0);
        PlayerPrefs.SetInt("current_serpentine_upgrade", 0);
        PlayerPrefs.SetInt("current_satellites_upgrade", 0);
        PlayerPrefs.SetInt("current_speed", 0);
        PlayerPrefs.SetInt("current_rate", 0);
        PlayerPrefs.SetInt("current_power", 0);
        PlayerPrefs.SetInt("current_armor", 0);
        PlayerPrefs.SetInt("current_smarts", 0);
        PlayerPrefs.SetInt("current_multifire", 0);
        PlayerPrefs.SetInt("current_slurp", 0);
        PlayerPrefs.SetInt("current_shields", 3);
        PlayerPrefs.SetInt("current_salvage", 0);
        PlayerPrefs.SetInt("current_score", 0);
        PlayerPrefs.SetInt("current_kills", 0);
        PlayerPrefs.SetInt("current_asteroids", 0);
        PlayerPrefs.SetInt("buff_smartpower", 0);
        PlayerPrefs.SetInt("buff_shieldrecharge", 0);
        PlayerPrefs.SetInt("buff_turborecharge", 0);
        PlayerPrefs.SetInt("buff_chaff", 0);
        PlayerPrefs.SetInt("buff_tailgun", 0);
        PlayerPrefs.SetInt("current_level", 1);
        PlayerPrefs.SetInt("current_planetindex", 0);
        // gameover 0 marks the run as in progress, which Start later reads as a restorable
        // campaign save.
        PlayerPrefs.SetInt("gameover", 0);

        //use low enemy difficulty
        Phases.difficulty = 0.75f;

        //garbage
        GC.Collect();

        Play();
    }
    
    void LoadCheckpoint(int n)
    {
        //play the game!
        launchType = "checkpoint_"+n;
        uiAlphaTarget = 0f;
        nextLook = currentLook;

        //full jets
        targetDamage = 0f;

        pToggle = false;
    }
    
    /// <summary>
    /// Copies a saved checkpoint's values into the current run keys. For n = 2 every key is read
    /// with the prefix checkpoint2_; for example, checkpoint2_level (default 1) becomes
    /// current_level. The level is copied first because the hiscore slot is reserved for that
    /// level. Missing checkpoint keys fall back to 0, shields included, or to none for the
    /// secondary.
    /// </summary>
    void LoadCheckpointLaunch(int n)
    {
        string prfx = "checkpoint"+n+"_";
        PlayerPrefs.SetInt("current_level", PlayerPrefs.GetInt(prfx+"level", 1));
        PlayerPrefs.SetString("game_mode", "campaign");
    
        //start a new hiscore game
        int hiscoreidx = Hiscores.GetNewGameIDX(PlayerPrefs.GetInt("current_level", 1));
        Debug.Log("CHECKPOINT LOAD - Level " + PlayerPrefs.GetInt("current_level", 1) + " - index " + hiscoreidx);
        PlayerPrefs.SetInt("current_gameidx", hiscoreidx);

        //load checkpoint stats
        PlayerPrefs.SetInt("allow_stats", 1);
        PlayerPrefs.SetInt("casual", 0);
        PlayerPrefs.SetInt("hardcore", 0);
        PlayerPrefs.SetInt("continues", PlayerPrefs.GetInt(prfx+"continues", 0));
        PlayerPrefs.SetInt("current_score", PlayerPrefs.GetInt(prfx+"score", 0));
        PlayerPrefs.SetInt("current_salvage", PlayerPrefs.GetInt(prfx+"salvage", 0));
        PlayerPrefs.SetInt("current_kills", PlayerPrefs.GetInt(prfx+"kills", 0));
        PlayerPrefs.SetInt("current_asteroids", PlayerPrefs.GetInt(prfx+"asteroids", 0));
        PlayerPrefs.SetInt("current_rate", PlayerPrefs.GetInt(prfx+"rate", 0));
        PlayerPrefs.SetInt("current_multifire", PlayerPrefs.GetInt(prfx+"multifire", 0));
        PlayerPrefs.SetInt("current_power", PlayerPrefs.GetInt(prfx+"power", 0));
        PlayerPrefs.SetInt("current_speed", PlayerPrefs.GetInt(prfx+"speed", 0));
        PlayerPrefs.SetInt("current_slurp", PlayerPrefs.GetInt(prfx+"slurp", 0));
        PlayerPrefs.SetInt("current_armor", PlayerPrefs.GetInt(prfx+"armor", 0));
        PlayerPrefs.SetInt("current_smarts", PlayerPrefs.GetInt(prfx+"smarts", 0));
        PlayerPrefs.SetInt("current_shields", PlayerPrefs.GetInt(prfx+"shields", 0));
        PlayerPrefs.SetString("current_secondary", PlayerPrefs.GetString(prfx+"secondary", "none"));
        PlayerPrefs.SetInt("unlock_miningbeam", PlayerPrefs.GetInt(prfx+"miningbeam", 0));
        PlayerPrefs.SetInt("unlock_missile", PlayerPrefs.GetInt(prfx+"missile", 0));
        PlayerPrefs.SetInt("unlock_arcchain", PlayerPrefs.GetInt(prfx+"arcchain", 0));
        PlayerPrefs.SetInt("unlock_cannon", PlayerPrefs.GetInt(prfx+"cannon", 0));
        PlayerPrefs.SetInt("unlock_serpentine", PlayerPrefs.GetInt(prfx+"serpentine", 0));
        PlayerPrefs.SetInt("unlock_satellites", PlayerPrefs.GetInt(prfx+"satellites", 0));
        PlayerPrefs.SetInt("current_miningbeam_upgrade", PlayerPrefs.GetInt(prfx+"miningbeam_upgrade", 0));
        PlayerPrefs.SetInt("current_missile_upgrade", PlayerPrefs.GetInt(prfx+"missile_upgrade", 0));
        PlayerPrefs.SetInt("current_arcchain_upgrade", PlayerPrefs.GetInt(prfx+"arcchain_upgrade", 0));
        PlayerPrefs.SetInt("current_cannon_upgrade", PlayerPrefs.GetInt(prfx+"cannon_upgrade", 0));
        PlayerPrefs.SetInt("current_serpentine_upgrade", PlayerPrefs.GetInt(prfx+"serpentine_upgrade", 0));
        PlayerPrefs.SetInt("current_satellites_upgrade", PlayerPrefs.GetInt(prfx+"satellites_upgrade", 0));
        PlayerPrefs.SetInt("buff_smartpower", PlayerPrefs.GetInt(prfx+"buff_smartpower", 0));
        PlayerPrefs.SetInt("buff_shieldrecharge", PlayerPrefs.GetInt(prfx+"buff_shieldrecharge", 0));
        PlayerPrefs.SetInt("buff_turborecharge", PlayerPrefs.GetInt(prfx+"buff_turborecharge", 0));
        PlayerPrefs.SetInt("buff_chaff", PlayerPrefs.GetInt(prfx+"buff_chaff", 0));
        PlayerPrefs.SetInt("buff_tailgun", PlayerPrefs.GetInt(prfx+"buff_tailgun", 0));
        PlayerPrefs.SetInt("gameover", 0);

        //garbage
        GC.Collect();

        Play();
    }
    
    
    void CheatContinue()
    {

    }

    void RestoreGame()
    {
        launchType = "restoregame";
        uiAlphaTarget = 0f;
        nextLook = currentLook;

        //full jets
        targetDamage = 0f;

        pToggle = false;
    }

    /// <summary>
    /// Writes no run values of its own. It relies on the current_* keys left by the saved run and
    /// only sets the mode back to campaign.
    /// </summary>
    void RestoreGameLaunch()
    {
        //garbage
        GC.Collect();
        PlayerPrefs.SetString("game_mode", "campaign");

        Play();
    }

    void CasualMode()
    {
        //play the game!
        launchType = "casualmode";
        uiAlphaTarget = 0f;
        nextLook = currentLook;

        //full jets
        targetDamage = 0f;

        pToggle = false;
    }

    /// <summary>
    /// Same reset as NewGameLaunch, except casual is set to 1.
    /// </summary>
    void CasualModeLaunch()
    {
        //start a new hiscore game
        int hiscoreidx = Hiscores.GetNewGameIDX(1);
        Debug.Log("NEW CASUAL GAME - index " + hiscoreidx);
        PlayerPrefs.SetInt("current_gameidx", hiscoreidx);

        //reset stats
        PlayerPrefs.SetString("current_secondary", "none");
        PlayerPrefs.SetString("game_mode", "campaign");
        PlayerPrefs.SetInt("allow_stats", 1);
        PlayerPrefs.SetInt("casual", 1);
        PlayerPrefs.SetInt("hardcore", 0);
        PlayerPrefs.SetInt("continues", 0);
        PlayerPrefs.SetInt("unlock_miningbeam", 0);
        PlayerPrefs.SetInt("unlock_missile", 0);
        PlayerPrefs.SetInt("unlock_arcchain", 0);
        PlayerPrefs.SetInt("unlock_cannon", 0);
        PlayerPrefs.SetInt("unlock_serpentine", 0);
        PlayerPrefs.SetInt("unlock_satellites", 0);
        PlayerPrefs.SetInt("unlock_tailgun", 0);
        PlayerPrefs.SetInt("unlock_chaff", 0);
        PlayerPrefs.SetInt("current_miningbeam_upgrade", 0);
        PlayerPrefs.SetInt("current_missile_upgrade", 0);
        PlayerPrefs.SetInt("current_arcchain_upgrade", 0);
        PlayerPrefs.SetInt("current_cannon_upgrade", 0);
        PlayerPrefs.SetInt("current_serpentine_upgrade", 0);
        PlayerPrefs.SetInt("current_satellites_upgrade", 0);
        PlayerPrefs.SetInt("current_speed", 0);
        PlayerPrefs.SetInt("current_rate", 0);
        PlayerPrefs.SetInt("current_power", 0);
        PlayerPrefs.SetInt("current_armor", 0);
        PlayerPrefs.SetInt("current_smarts", 0);
        PlayerPrefs.SetInt("current_multifire", 0);
        PlayerPrefs.SetInt("current_slurp", 0);
        PlayerPrefs.SetInt("current_shields", 3);
        PlayerPrefs.SetInt("current_salvage", 0);
        PlayerPrefs.SetInt("current_score", 0);
        PlayerPrefs.SetInt("current_kills", 0);
        PlayerPrefs.SetInt("current_asteroids", 0);
        PlayerPrefs.SetInt("buff_smartpower", 0);
        PlayerPrefs.SetInt("buff_shieldrecharge", 0);
        PlayerPrefs.SetInt("buff_turborecharge", 0);
        PlayerPrefs.SetInt("buff_chaff", 0);
        PlayerPrefs.SetInt("buff_tailgun", 0);
        PlayerPrefs.SetInt("current_level", 1);
        PlayerPrefs.SetInt("current_planetindex", 0);
        PlayerPrefs.SetInt("gameover", 0);

        //use low enemy difficulty
        Phases.difficulty = 0.75f;

        //garbage
        GC.Collect();

        Play();
    }

    void HardcoreMode()
    {
        //play the game!
        launchType = "hardcoremode";
        uiAlphaTarget = 0f;
        nextLook = currentLook;

        //full jets
        targetDamage = 0f;

        pToggle = false;
    }

    /// <summary>
    /// Same reset as NewGameLaunch, except hardcore is set to 1. SetupGameover later files the
    /// score in table 3 because game_mode is campaign and hardcore is 1.
    /// </summary>
    void HardcoreModeLaunch()
    {
        //start a new hiscore game
        int hiscoreidx = Hiscores.GetNewGameIDX(1);
        Debug.Log("NEW HARDCORE GAME - index " + hiscoreidx);
        PlayerPrefs.SetInt("current_gameidx", hiscoreidx);

        //reset stats
        PlayerPrefs.SetString("current_secondary", "none");
        PlayerPrefs.SetString("game_mode", "campaign");
        PlayerPrefs.SetInt("allow_stats", 1);
        PlayerPrefs.SetInt("casual", 0);
        PlayerPrefs.SetInt("hardcore", 1);
        PlayerPrefs.SetInt("continues", 0);
        PlayerPrefs.SetInt("unlock_miningbeam", 0);
        PlayerPrefs.SetInt("unlock_missile", 0);
        PlayerPrefs.SetInt("unlock_arcchain", 0);
        PlayerPrefs.SetInt("unlock_cannon", 0);
        PlayerPrefs.SetInt("unlock_serpentine", 0);
        PlayerPrefs.SetInt("unlock_satellites", 0);
        PlayerPrefs.SetInt("unlock_tailgun", 0);
        PlayerPrefs.SetInt("unlock_chaff", 0);
        PlayerPrefs.SetInt("current_miningbeam_upgrade", 0);
        PlayerPrefs.SetInt("current_missile_upgrade", 0);
        PlayerPrefs.SetInt("current_arcchain_upgrade", 0);
        PlayerPrefs.SetInt("current_cannon_upgrade", 0);
        PlayerPrefs.SetInt("current_serpentine_upgrade", 0);
        PlayerPrefs.SetInt("current_satellites_upgrade", 0);
        PlayerPrefs.SetInt("current_speed", 0);
        PlayerPrefs.SetInt("current_rate", 0);
        PlayerPrefs.SetInt("current_power", 0);
        PlayerPrefs.SetInt("current_armor", 0);
        PlayerPrefs.SetInt("current_smarts", 0);
        PlayerPrefs.SetInt("current_multifire", 0);
        PlayerPrefs.SetInt("current_slurp", 0);
        PlayerPrefs.SetInt("current_shields", 3);
        PlayerPrefs.SetInt("current_salvage", 0);
        PlayerPrefs.SetInt("current_score", 0);
        PlayerPrefs.SetInt("current_kills", 0);
        PlayerPrefs.SetInt("current_asteroids", 0);
        PlayerPrefs.SetInt("buff_smartpower", 0);
        PlayerPrefs.SetInt("buff_shieldrecharge", 0);
        PlayerPrefs.SetInt("buff_turborecharge", 0);
        PlayerPrefs.SetInt("buff_chaff", 0);
        PlayerPrefs.SetInt("buff_tailgun", 0);
        PlayerPrefs.SetInt("current_level", 1);
        PlayerPrefs.SetInt("current_planetindex", 0);
        PlayerPrefs.SetInt("gameover", 0);

        //use low enemy difficulty
        Phases.difficulty = 0.75f;

        //garbage
        GC.Collect();

        Play();
    }

    void SurvivalMode()
    {
        launchType = "survivalmode";
        uiAlphaTarget = 0f;
        nextLook = currentLook;

        //full jets
        targetDamage = 0f;

        pToggle = false;
    }

    /// <summary>
    /// Starts survival with 30000 salvage and difficulty 1.0, and loads the shop scene directly
    /// instead of going through Play. The casual, hardcore, continues and allow_stats keys are not
    /// written here and keep their earlier values.
    /// </summary>
    void SurvivalModeLaunch()
    {
        //start a new hiscore game
        int hiscoreidx = Hiscores.GetNewGameIDX(1);
        PlayerPrefs.SetInt("current_gameidx", hiscoreidx);

        //base values
        PlayerPrefs.SetString("current_secondary", "none");
        PlayerPrefs.SetString("game_mode", "survival");
        PlayerPrefs.SetInt("unlock_miningbeam", 0);
        PlayerPrefs.SetInt("unlock_missile", 0);
        PlayerPrefs.SetInt("unlock_arcchain", 0);
        PlayerPrefs.SetInt("unlock_cannon", 0);
        PlayerPrefs.SetInt("unlock_serpentine", 0);
        PlayerPrefs.SetInt("unlock_satellites", 0);
        PlayerPrefs.SetInt("unlock_tailgun", 0);
        PlayerPrefs.SetInt("unlock_chaff", 0);
        PlayerPrefs.SetInt("current_miningbeam_upgrade", 0);
        PlayerPrefs.SetInt("current_missile_upgrade", 0);
        PlayerPrefs.SetInt("current_arcchain_upgrade", 0);
        PlayerPrefs.SetInt("current_cannon_upgrade", 0);
        PlayerPrefs.SetInt("current_serpentine_upgrade", 0);
        PlayerPrefs.SetInt("current_satellites_upgrade", 0);
        PlayerPrefs.SetInt("current_speed", 0);
        PlayerPrefs.SetInt("current_rate", 0);
        PlayerPrefs.SetInt("current_power", 0);
        PlayerPrefs.SetInt("current_armor", 0);
        PlayerPrefs.SetInt("current_smarts", 0);
        PlayerPrefs.SetInt("current_multifire", 0);
        PlayerPrefs.SetInt("current_slurp", 0);
        PlayerPrefs.SetInt("current_shields", 3);
        PlayerPrefs.SetInt("current_salvage", 30000);
        PlayerPrefs.SetInt("current_score", 0);
        PlayerPrefs.SetInt("current_kills", 0);
        PlayerPrefs.SetInt("current_asteroids", 0);
        PlayerPrefs.SetInt("buff_smartpower", 0);
        PlayerPrefs.SetInt("buff_shieldrecharge", 0);
        PlayerPrefs.SetInt("buff_turborecharge", 0);
        PlayerPrefs.SetInt("buff_chaff", 0);
        PlayerPrefs.SetInt("buff_tailgun", 0);
        PlayerPrefs.SetInt("current_level", 1);
        PlayerPrefs.SetInt("current_planetindex", 0);
        PlayerPrefs.SetInt("gameover", 0);

        //use low enemy difficulty
        Phases.difficulty = 1.0f;

        //garbage
        GC.Collect();
        Application.LoadLevel("shop");
    }

    /// <summary>
    /// Saves the master volume and applies half of it to AudioListener, so 0.75 gives 0.375. The
    /// bar's x scale is 10 times the value and its x position half of that, so 0.75 gives 7.5 and
    /// 3.75. Its texture tiles 4 times per unit of value, and the label floors the percentage, so
    /// 0.999 reads 99%.
    /// </summary>
    void SetMasterVolume()
    {
        PlayerPrefs.SetFloat("mastervolume", masterVolume);
        AudioListener.volume = 0.5f * masterVolume;
        masterSlider.GetComponent<Renderer>().material.mainTextureScale = new Vector2(4f * masterVolume, 1f);
        masterSlider.localScale = new Vector3(10f * masterVolume, 1f, 1f);
        masterSlider.localPosition = new Vector3(5f * masterVolume, -1.5f, 0f);
        masterValue.text = "" + Mathf.FloorToInt(masterVolume * 100f) + "%";
    }

    /// <summary>
    /// The music volume is saved and drawn like the master volume, but this method applies it to no
    /// audio source.
    /// </summary>
    void SetMusicVolume()
    {
        PlayerPrefs.SetFloat("musicvolume", musicVolume);
        musicSlider.GetComponent<Renderer>().material.mainTextureScale = new Vector2(4f * musicVolume, 1f);
        musicSlider.localScale = new Vector3(10f * musicVolume, 1f, 1f);
        musicSlider.localPosition = new Vector3(5f * musicVolume, -1.5f, 0f);
        musicValue.text = "" + Mathf.FloorToInt(musicVolume * 100f) + "%";
    }

    /// <summary>
    /// Rebuilds the 20-row table starting at rank hiscoreCursor, then the small block of scores
    /// near the player's best entry. Ranks with a score of 0 or less print as blank rows and lower
    /// hiscoreCursorLimit to the first such rank seen, which bounds scrolling in Update. It runs
    /// every frame while the scores page is open.
    /// </summary>
    void UpdateHiscores()
    {
        if (currentHiscoreTable == 1)
        {
            GameObject.Find("HiscoreTitle").GetComponent<TextMesh>().text = "CAMPAIGN";
        }
        else if (currentHiscoreTable == 2)
        {
            GameObject.Find("HiscoreTitle").GetComponent<TextMesh>().text = "SURVIVAL";
        }
        else if (currentHiscoreTable == 3)
        {
            GameObject.Find("HiscoreTitle").GetComponent<TextMesh>().text = "HARDCORE";
        }

        // The three columns are built as newline-separated strings, one line per row, so blank
        // rows keep the columns aligned.
        string idc = "";
        string nmc = "";
        string stc = "";

        int c = 0;
        while (++c <= 20)
        {
            Hiscore best = Hiscores.GetScore(hiscoreCursor + c - 1, currentHiscoreTable);
            if (best.score > 0f)
            {
                idc += (hiscoreCursor + c - 1).ToString() + "\n";
                nmc += best.player + "\n";
                stc += best.score.ToString() + "\n";
            }
            else
            {
                idc += "\n";
                nmc += "\n";
                stc += "\n";
                hiscoreCursorLimit = Mathf.Min(hiscoreCursorLimit, hiscoreCursor + c - 1);
            }
        }
        GameObject.Find("HiscoreIndexes").GetComponent<TextMesh>().text = idc;
        GameObject.Find("HiscoreNames").GetComponent<TextMesh>().text = nmc;
        GameObject.Find("HiscoreScores").GetComponent<TextMesh>().text = stc;

        //nearby scores!
        if(cTItle == null)
        {
            cTItle = GameObject.Find("CloseTitle");
            cIndexes = GameObject.Find("CloseIndexes");
            cNames = GameObject.Find("CloseNames");
            cScores = GameObject.Find("CloseScores");
        }
        // The nearby block is switched on each time and hidden again below if the player has no
        // entry.
        cTItle.SetActive(true);
        cIndexes.SetActive(true);
        cNames.SetActive(true);
        cScores.SetActive(true);
        cIndexes.GetComponent<TextMesh>().text = "";
        cNames.GetComponent<TextMesh>().text = "";
        cScores.GetComponent<TextMesh>().text = "";
        // A value of -1 means the player has no entry in this table.
        int bestidx = Hiscores.GetBestIndexSelf(currentHiscoreTable);
        if(bestidx == -1)
        {
            //hide em!
            cTItle.SetActive(false);
            cIndexes.SetActive(false);
            cNames.SetActive(false);
            cScores.SetActive(false);
        }
        else
        {
            Hiscore[] near = Hiscores.GetNearby(currentHiscoreTable, bestidx);
            idc = "";
            nmc = "";
            stc = "";
            // At most five nearby entries are shown.
            int tot = Mathf.Min(5, near.Length);
            int j = -1;
            
            //center!
            float offset = 2f;
            // offset sets how many rows sit above the player's own rank, normally 2. It is reduced
            // near the top so no label falls below rank 1. bestidx 5 gives offset 2 and labels 3
            // to 7; bestidx 2 gives offset 1 and labels 1 to 5; bestidx 1 gives offset 0 and
            // labels 1 to 5. The loop also stops at -10.
            while (bestidx - offset < 1f && offset > -10f)
            {
                offset--;
            }
            while (++j < tot)
            {
                Hiscore best = near[j];
                // Null entries add no line at all, while entries scoring 0 or less add a blank
                // line.
                if(best != null)
                {
                    if (best.score > 0f)
                    {
                        idc += (bestidx + j - offset).ToString() + "\n";
                        nmc += best.player + "\n";
                        stc += best.score.ToString() + "\n";
                    }
                    else
                    {
                        idc += "\n";
                        nmc += "\n";
                        stc += "\n";
                    }
                    cIndexes.GetComponent<TextMesh>().text = idc;
                    cNames.GetComponent<TextMesh>().text = nmc;
                    cScores.GetComponent<TextMesh>().text = stc;
                }
            }
        }
        
    }
    /// <summary>
    /// Builds only the 20-row main table, in the same way as the first half of UpdateHiscores,
    /// including the lowering of hiscoreCursorLimit.
    /// </summary>
    void UpdateHiscoresSelf()
    {
        string idc = "";
        string nmc = "";
        string stc = "";

        int bestidx = Hiscores.GetBestIndexSelf(currentHiscoreTable);

        int c = 0;
        while (++c <= 20)
        {
            Hiscore best = Hiscores.GetScore(hiscoreCursor + c - 1, currentHiscoreTable);
            if (best.score > 0f)
            {
                idc += (hiscoreCursor + c - 1).ToString() + "\n";
                nmc += best.player + "\n";
                stc += best.score.ToString() + "\n";
            }
            else
            {
                idc += "\n";
                nmc += "\n";
                stc += "\n";
                hiscoreCursorLimit = Mathf.Min(hiscoreCursorLimit, hiscoreCursor + c - 1);
            }
        }
        GameObject.Find("HiscoreIndexes").GetComponent<TextMesh>().text = idc;
        GameObject.Find("HiscoreNames").GetComponent<TextMesh>().text = nmc;
        GameObject.Find("HiscoreScores").GetComponent<TextMesh>().text = stc;
    }

    /// <summary>
    /// Starts every particle system under FullJets and stops every one under BrokeJets. BrokeJets
    /// does the reverse, so after either call only one set is running.
    /// </summary>
    void FullJets()
    {
        ParticleSystem[] particles = GameObject.Find("FullJets").GetComponentsInChildren<ParticleSystem>();
        int i = -1;
        while ( ++i < particles.Length)
        {
            particles[i].Play();
        }
        particles = GameObject.Find("BrokeJets").GetComponentsInChildren<ParticleSystem>();
        i = -1;
        while ( ++i < particles.Length)
        {
            particles[i].Stop();
        }
    }

    void BrokeJets()
    {
        ParticleSystem[] particles = GameObject.Find("FullJets").GetComponentsInChildren<ParticleSystem>();
        int i = -1;
        while ( ++i < particles.Length)
        {
            particles[i].Stop();
        }
        particles = GameObject.Find("BrokeJets").GetComponentsInChildren<ParticleSystem>();
        i = -1;
        while ( ++i < particles.Length)
        {
            particles[i].Play();
        }
    }

    //using a resource text asset
    void SetupUniverse()
    {
        //pull up the universe stuff from the xml!
        GameObject planetFar = GameObject.Find("Planet_Front");
        //pull up random node

        TextAsset txtAsset = Resources.Load("title") as TextAsset;
        // Parses the title TextAsset from Resources as XML and collects its layout elements.
        XmlReader xmlReader = XmlReader.Create(new StringReader(txtAsset.text));
        XmlDocument xmlDoc = new XmlDocument();
        xmlDoc.Load(xmlReader);

        XmlNodeList nodes = xmlDoc.GetElementsByTagName("layout");
        // With no layout element, the backdrop keeps its scene defaults.
        if (nodes.Count <= 0)
        {
            Debug.Log("BAD TITLE LAYOUT DATA!");
            return;
        }

        // Picks a layout index uniformly. Random.value can be exactly 1, so it is scaled by the
        // count minus 0.0001 and floored: with 3 layouts a value of 1 gives 2.9999 and index 2.
        // The next line clamps the index again as a guard.
        int idx = (int)Mathf.Max(0f, Mathf.FloorToInt(UnityEngine.Random.value * ((float)nodes.Count - 0.0001f)));
        idx = (idx >= nodes.Count) ? nodes.Count - 1 : idx;

        XmlNode theNode = nodes.Item(idx);
        // Every attribute must be present, because GetNamedItem returns null for a missing one and
        // reading InnerText then throws. clouds counts as on only for the exact text true.
        string theSkybox = theNode.Attributes.GetNamedItem("skybox").InnerText;
        float theSkyX = float.Parse(theNode.Attributes.GetNamedItem("skyx").InnerText);
        float theSkyY = float.Parse(theNode.Attributes.GetNamedItem("skyy").InnerText);
        float theSkyZ = float.Parse(theNode.Attributes.GetNamedItem("skyz").InnerText);
        string thePlanet = theNode.Attributes.GetNamedItem("planet").InnerText;
        bool theClouds = (theNode.Attributes.GetNamedItem("clouds").InnerText == "true") ? true : false;
        string theHalo = theNode.Attributes.GetNamedItem("halo").InnerText;

        skyboxCamera = GameObject.Find("Skybox Camera");
        // Materials are loaded from Resources/Materials by name. The halo material's name is the
        // halo attribute followed by Halo.
        Material sky = Resources.Load("Materials/" + theSkybox) as Material;
        skyboxCamera.GetComponent<Skybox>().material = sky;
        skyboxCamera.transform.localRotation = Quaternion.Euler(theSkyX, theSkyY, theSkyZ);
        // The skybox's forward direction after the layout rotation is stored for Update to combine
        // with the main camera's rotation each frame.
        skyboxForward = skyboxCamera.transform.forward;

        Material planet = Resources.Load("Materials/" + thePlanet) as Material;
        planetFar.GetComponent<Renderer>().material = planet;

        Material halo = Resources.Load("Materials/" + theHalo + "Halo") as Material;
        planetFar.transform.FindChild("Halo").GetComponent<Renderer>().material = halo;

        // Without clouds, the planet keeps only its first material and loses its TitleClouds
        // component.
        if (!theClouds)
        {
            Material[] mats1 = planetFar.GetComponent<Renderer>().materials;
            Material[] mats2 = new Material[]
            {
                mats1[0]
            };
            Destroy(planetFar.GetComponent<TitleClouds>());
            planetFar.GetComponent<Renderer>().materials = mats2;
        }
    }

    /// <summary>
    /// Returns one of the PAGE_ constants. The value changes as soon as a screen method is called,
    /// before its pan has finished.
    /// </summary>
    public int CurrentPage()
    {
        return page;
    }

    /// <summary>
    /// True while the camera pans or the UI alpha has not yet reached its target.
    /// </summary>
    public bool IsTransitioning()
    {
        return panning || uiAlpha != uiAlphaTarget;
    }

    /// <summary>
    /// Coroutine that waits for the request to submissionURI to finish, then logs success or the
    /// error. Nothing is retried.
    /// </summary>
    System.Collections.IEnumerator SubmitHiscore()
    {

        WWW www = new WWW(submissionURI);
        yield return www;
        Debug.Log(www.error == null ? "Submitted hiscore to server" : "Failed to submit hiscore to server: " + www.error);
    }

    /// <summary>
    /// Loads the loadplay scene additively once a pilot name has been set (pilotname_done is 1).
    /// Otherwise it loads the pilot scene in place of this one.
    /// </summary>
    void Play()
    {
        if(PlayerPrefs.GetInt("pilotname_done", 0) == 1)
        {
            Application.LoadLevelAdditive("loadplay");
        }
        else
        {
            Application.LoadLevel("pilot");
        }
    }
}
