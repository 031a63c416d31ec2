/*
 * Runs the pause menu and the continue-or-game-over choice. Icon clicks arrive through ClickIcon
 * as a string token, which Update consumes. In the dead phase the token triggers game over or a
 * level retry; in play it unpauses or quits to title. Pausing sets Time.timeScale to 0.001 and
 * mutes audio, so a real-time clock in deltaTime and onPauseTime tracks wall time. The idle flag
 * makes the show/hide, time-scale and sound changes happen once per switch.
 */
using UnityEngine;

public class PauseMode : MonoBehaviour, IconListener {
    public static bool paused;

    /// <summary>
    /// This variables tracks the real time delta in between frames
    /// </summary>
    public static float deltaTime;

    /// <summary>
    /// This is a clock that gets set on the first pause event. It is the time it elapsed when the game is set to paused, up to the last frame
    /// </summary>
    public static float onPauseTime;


    /// <summary>
    /// Updated only in the play phase, so the first delta after a non-play phase spans all real
    /// time since the last play frame.
    /// </summary>
    private static float lastFrameTime;

    private string token;
    private Ray ray;
    private RaycastHit hit = new RaycastHit();
    private TextMesh captionMesh;
    private TextMesh continueMesh;
    private TextMesh exitMesh;
    private Color c = Color.white;
    private GameObject pauseNode;
    private float freezeStep = 1f;
    /// <summary>
    /// Starts at 5 and is reset to 5 outside play, so pause input is ignored for about 5 real
    /// seconds after play begins. After each toggle it is 1.
    /// </summary>
    private float pauseButtonCooldown = 5f;
    private bool idle = true;

    void Start() {
        lastFrameTime = Time.realtimeSinceStartup;
        deltaTime = 0;

        captionMesh = GameObject.Find("Pause_caption").GetComponent<TextMesh>();
        continueMesh = GameObject.Find("Pause_continue").GetComponent<TextMesh>();
        exitMesh = GameObject.Find("Pause_exit").GetComponent<TextMesh>();
        pauseNode = GameObject.Find("Pause");
        pauseNode.SetActive(false);
        // The menu node sits 5 units forward of its parent.
        pauseNode.transform.localPosition = Vector3.forward * 5f;
    }

    void Update() {
        // onPauseTime restarts at zero during the HUD-up start phase.
        if (Phases.phase == Phases.PHASE_START_HUDUP) onPauseTime = 0;

        if (Input.mousePresent && PlayerPrefs.GetInt("DisableMouse",0) == 0) {
            if (Input.GetMouseButton(0)) {
                ray = Camera.main.ScreenPointToRay(Input.mousePosition);
                // Mask 256 is bit 8 alone, so the 20-unit ray only tests colliders on that one
                // layer.
                if (Physics.Raycast(ray, out hit, 20.0f, 256)) {
                    GameObject o = hit.collider.gameObject;
                    if (o != null && o.tag == "hud") {
                        PlatformIcon icon = o.GetComponent<PlatformIcon>();
                        // While the button is held, DoClick runs again every frame the ray stays
                        // on the icon.
                        icon.DoClick();
                    }
                }
            }
        }

        // When the player presses continue, tell the main player to reset as well
        if (Phases.phase == Phases.PHASE_DEAD) {
            // Tokens are cleared once acted on, so each choice fires a single time.
            if (token == "gameover") {
                token = null;
                GameObject.Find("Player").GetComponent<Player>().GameOver();
            } else if (token == "continue") {
                token = null;
                Camera.main.GetComponent<PlayerCamera>().RetryLevel();
            }
            return;
        } else if (Phases.phase != Phases.PHASE_PLAY) {
            pauseButtonCooldown = 5f;
            return;
        }

        // increase the global clock
        deltaTime = Time.realtimeSinceStartup - lastFrameTime;
        lastFrameTime = Time.realtimeSinceStartup;

        if (!Phases.staging) {
            InControl.InputDevice device = InControl.InputManager.ActiveDevice;
            // Zero is reached exactly because the countdown below is clamped with Mathf.Max.
            if (pauseButtonCooldown == 0) {
                // The branches are tested in order, and at most one runs per frame.
                if (!paused && Input.GetKeyDown(KeyCode.Pause) | Input.GetKeyDown(KeyCode.Escape) | Input.GetKeyDown(KeyCode.P) | device.GetControl(InControl.InputControlType.Back).IsPressed | device.GetControl(InControl.InputControlType.Action3).IsPressed) {
                    // PAUSED
                    idle = false;
                    pauseButtonCooldown = 1f;
                    paused = true;
                } else if (paused && token=="unpause" | Input.GetKeyDown(KeyCode.Pause) | Input.GetKeyDown(KeyCode.Escape) | Input.GetKeyDown(KeyCode.P) | device.GetControl(InControl.InputControlType.Back).IsPressed | device.GetControl(InControl.InputControlType.Action1).IsPressed) {
                    // UNPAUSED => back to play
                    idle = false;
                    pauseButtonCooldown = 1f;
                    paused = false;
                    token = null;
                } else if (paused && token=="quit" | device.GetControl(InControl.InputControlType.Action4).IsPressed) {
                    // quit to title
                    GameObject.Find("Player").GetComponent<Player>().UndoBuff();
                    paused = false;
                    // freezeStep and timeScale return to 1 before the title is loaded additively,
                    // undoing the 0.001 pause scale.
                    freezeStep = 0;
                    Time.timeScale = 1f;
                    GameObject.Find("Pause_Shade").gameObject.GetComponent<Renderer>().material.SetColor("_TintColor", Color.black);
                    token = null;
                    Application.LoadLevelAdditive("loadtitle");
                }
            } else {
                // Counts down in real seconds, so the cooldown is unaffected by the time scale.
                pauseButtonCooldown = Mathf.Max(0, pauseButtonCooldown - deltaTime);
            }

            if (paused) {
                if (!idle) {
                    pauseNode.SetActive(true);
                    // Time runs at a thousandth of normal speed rather than stopping entirely.
                    freezeStep = 0.001f;
                    AudioListener.volume = 0;
                    Time.timeScale = freezeStep;
                    idle = true;
                    GetComponent<AudioSource>().PlayOneShot(GetComponent<AudioSource>().clip);
                }
                // Accumulates real seconds spent paused.
                onPauseTime += deltaTime;
            } else {
                if (!idle) {
                    pauseNode.SetActive(false);
                    freezeStep = 1f;
                    // Restored volume is half the saved master volume, or 0.375 when none is
                    // saved.
                    AudioListener.volume = 0.5f * PlayerPrefs.GetFloat("mastervolume", 0.75f);
                    Time.timeScale = freezeStep;
                    idle = true;
                    GetComponent<AudioSource>().PlayOneShot(GetComponent<AudioSource>().clip);
                }
            }
        }
    }

    public void ClickIcon(string t) {
        // Only stored here; Update reads it on a later frame in the dead or play phase.
        token = t;
        print("PAUSEMODE: "+t);
    }

    public void DragSlider(string t, float v) {
        
    }
}
