/*
 * Runs the player ship as a single Unity component. Other objects reach it through the Hittable
 * damage call and its public award, query and phase hooks. Start turns saved PlayerPrefs upgrade
 * levels, buffs and options into speed, shields, fire rate, turbo timing and the fitted secondary
 * weapon. Update then branches on the global Phases.phase: the entry zoom, the live play loop
 * (input, movement, primary, secondary, chaff and tailgun fire, shield regeneration, collision
 * damage), the death slow-down, or one of the scripted exit animations. Hits flow into a Health
 * object, and a fatal one runs Die, which sets the dead phase that Update later resolves through
 * EndGame and GameOver. Per-level counters grow through Score and the Award methods until
 * ResetScorePeriod clears them, and EndLevel or EndGame write totals back to PlayerPrefs before
 * another scene is loaded.
 */
using UnityEngine;
using InControl;
using System.Text;
using System.Linq;

/// <summary>
/// Contract for anything that can take a hit: a damage amount plus an armour penetration value,
/// with the returned bool reporting whether the hit was fatal, which in Player's case means Die has
/// just run.
/// </summary>
public interface Hittable {
    bool DealDamage (int dmg, int pen);
}

/// <summary>
/// Ship component whose behaviour is spread over Start, Update, the collision callbacks and the
/// damage methods, all sharing the timers, counters and weapon state declared below.
/// </summary>
public class Player : MonoBehaviour, Hittable {
    /// <summary>
    /// Seconds that must pass between two collision damage ticks of the same kind; gidrahCollision
    /// and asteroidCollision count up toward it, so a sustained overlap hurts at most about once
    /// every 0.67 s rather than every frame.
    /// </summary>
    const float minimumCollisionInterval = .67f;

    /// external
    public GameObject bulletPrefab;
    /// <summary>
    /// Bullet used in place of bulletPrefab while rampageDuration is positive; Fire then shoots
    /// only one of these per shot, with its damage replaced by rampageDamage.
    /// </summary>
    public GameObject rampagePrefab;
    /// <summary>
    /// Replaced in Start from PublicPrefabs according to the saved current_secondary choice; it
    /// stays null for "none" and "satellites", and a null value skips the whole secondary-fire
    /// block in Update.
    /// </summary>
    public GameObject secondaryWeaponPrefab;
    /// <summary>
    /// Assigned in Start only for the mining beam and the arc chain; Update instantiates it once
    /// into beamWeapon and reuses that instance for later activations.
    /// </summary>
    public GameObject beamWeaponPrefab;
    public GameObject collisionEffectPrefab;
    public GameObject playerDeathExplosion;

    /// <summary>
    /// One clip is picked at random for each non-fatal DealDamage, so this array needs at least one
    /// entry.
    /// </summary>
    public AudioClip[] hitSounds;
    /// <summary>
    /// Indexed by turboLevel - 1 when turbo starts, so it needs one clip for each speed level from
    /// 1 upward.
    /// </summary>
    public AudioClip[] turboSounds;
    public AudioClip   turboResetSound;

    /// <summary>
    /// Recomputed in Start as 3.05 + 0.15 per speed level, e.g. level 2 gives 3.35. The exit phases
    /// later reuse it as a growing fly-out speed.
    /// </summary>
    public float maxSpeed;
    /// <summary>
    /// Rate per second at which the keyboard's virtual stick moves toward ±1. At 25 and 60 fps each
    /// frame steps about 0.42, so full deflection takes roughly three frames.
    /// </summary>
    public float keyboardSpeed = 25f;
    public GameObject bombPrefab;
    public GameObject smartBombPrefab;
    public Material bulletMaterial;
    /// <summary>
    /// Indexed by damageBoost (the saved power level) in Start, so it needs an entry for every
    /// power level that can be bought.
    /// </summary>
    public Texture[] bulletTextures;
    /// <summary>
    /// Seconds without damage before shields start to regenerate. Start always replaces this
    /// initial 5 with 4, or with 2 when buff_shieldrecharge is saved.
    /// </summary>
    float shieldRegenDelay = 5f;

    /// <summary>
    /// Both values are rebuilt in Start: HP is ten per saved shield (3 shields give 30), and armour
    /// is 1 + 2 per armour level (level 1 gives 3).
    /// </summary>
    public int initialHP;
    public int initialArmor;

    public AudioClip collectSound;
    public AudioClip buffSound;

    public GameObject collectEffect;

    /// <summary>
    /// Stays null unless buff_chaff is saved or picked up this level; Update skips the chaff block
    /// while it is null.
    /// </summary>
    GameObject  chaffPrefab;
    Bullet      chaffLogic;
    /// <summary>
    /// Follows the same rule as chaff: null unless buff_tailgun is saved or collected, and the
    /// tailgun block is skipped while it is null.
    /// </summary>
    GameObject  tailgunPrefab;
    Bullet      tailgunLogic;
    /// <summary>
    /// Seconds until the next chaff or tailgun shot; counted down in Update and reset to the
    /// prefab's baseFireTime after each launch.
    /// </summary>
    float       chaffDelay;
    float       tailgunDelay;

    ParticleSystem muzzleFlash;

    /// <summary>
    /// Loaded from option_vibration and forced off in debug builds; Rumble and Die only vibrate the
    /// pad when this is set and the mouse isn't in use.
    /// </summary>
    public static bool   allowVibration             = false;
    /// <summary>
    /// Public static tallies that ResetScorePeriod zeroes and CommitLevelStats reports with the
    /// level's stats.
    /// </summary>
    public static int    primaryDamageDealt          = 0;
    public static int    secondaryDamageDealt        = 0;

    /// internal
    static Quaternion enterRotation;
    /// <summary>
    /// Starting pose for the entry zoom. Start replaces this initial value with a low, tilted view
    /// on planet levels or a straight overhead view elsewhere, and the start-zoom phase lerps from
    /// here to Vector3.back.
    /// </summary>
    static Vector3 enterPosition    = new Vector3 (0f, 2f, -75f);

    /// <summary>
    /// Bullet components read from the prefabs themselves. Start writes speed and duration into
    /// bulletLogic, which changes the prefab's component, so every bullet instantiated from it
    /// afterwards carries those values.
    /// </summary>
    Bullet   bulletLogic;
    Bullet   rampageLogic;
    Bullet   secondaryBulletLogic;
    /// <summary>
    /// Set only for upgraded mining beam, arc chain, cannon and serpentine. It adds the upgrade's
    /// damage gap to secondaryBonusDamage and is passed on to Bullet.Fire.
    /// </summary>
    bool     secondaryBulletUpgraded;
    Transform bulletParent;

    /// <summary>
    /// Stats code for the fitted secondary: 0 none, 1 mining beam, 2 missile, 3 arc chain, 4
    /// cannon, 5 serpentine, 6 satellites, plus 10 when upgraded, so an upgraded cannon reports 14.
    /// </summary>
    int initSecondary;

    bool    swapSticks                 = false;
    float   playEndTime                = 0f;
    /// <summary>
    /// Read from current_gameidx and sent as the first argument of Hiscores.CommitLevelStats.
    /// </summary>
    int     gameidx                    = 0;

    /// <summary>
    /// Run totals are seeded from PlayerPrefs in Start and written back by EndLevel and GameOver.
    /// Each ThisPeriod twin starts at zero and is cleared by ResetScorePeriod.
    /// </summary>
    int score = 0;
    int scoreThisPeriod = 0;
    int kills = 0;
    int killsThisPeriod = 0;
    int asteroids = 0;
    int asteroidsThisPeriod = 0;
    int salvage = 0;
    int salvageThisPeriod = 0;
    int pickupsThisPeriod = 0;
    int damageTakenThisPeriod = 0;
    int hitsTakenThisPeriod = 0;
    int shieldDownsThisPeriod = 0;
    int shieldUpsThisPeriod = 0;

    /// <summary>
    /// One-shot flags, so each salvage milestone message and the score bonus appear only once per
    /// ship instance. salvageTarget is fetched from the camera logic in Start.
    /// </summary>
    bool met50SalvageTarget = false;
    bool metSalvageTarget = false;
    int  salvageTarget = 0;

    /// <summary>
    /// Area registered by RegisterGlare. While the ship is inside it, GetFiringSolution scatters
    /// its aim instead of leading the player. Nothing here turns glareOn off again.
    /// </summary>
    Vector3 glareCenter;
    float glareRadius;
    bool glareOn = false;

    Health health;
    /// <summary>
    /// HP rounded up to the next multiple of ten, which marks the top of the current shield
    /// segment; regeneration refills only up to it, e.g. 27 HP gives 30, and 30 HP gives 30, so
    /// regeneration stops.
    /// </summary>
    int lastFullShieldHP;

    GameObject beamWeapon;

    PlayerCamera cameraLogic;

    /// <summary>
    /// Current smart bomb count; initSmarts and smartsUsed exist only for the level stats.
    /// </summary>
    int smarts;
    int initSmarts;
    int smartsUsed = 0;

    /// <summary>
    /// Seconds taken off every primary fire delay, 0.0225 per rate level, e.g. level 2 gives 0.045.
    /// </summary>
    float rateOfFire;
    /// <summary>
    /// Saved power level, used as bonus damage on each primary bullet and as the index into
    /// bulletTextures.
    /// </summary>
    int damageBoost;
    int primaryTexture;

    int slurp;

    /// <summary>
    /// PlayerPrefs key of the most recent perk collected this level, so UndoBuff can clear it
    /// again; only the latest pickup is remembered.
    /// </summary>
    string buffGained = null;

    /// <summary>
    /// Pull applied by Tractor. The next play frame blends it into the velocity and then zeroes
    /// tractorVector, so a caller must re-apply it every frame to keep pulling.
    /// </summary>
    float   tractorIntensity    = 0f;
    Vector3 tractorVector       = Vector3.zero;

    /// <summary>
    /// Becomes true once a continue has been offered, so campaign stats are committed only on the
    /// first EndGame call and a duel offers its continue only once.
    /// </summary>
    bool continueOffer  = false;

    bool cursorState                = true;
    /// <summary>
    /// Persisted keyboard stick values, so keys ramp in and ramp out over several frames instead of
    /// jumping between 0 and ±1.
    /// </summary>
    float keyX                      = 0f;
    float keyZ                      = 0f;

    float lastIX                    = 1f;
    float lastIZ                    = 0f;
    /// <summary>
    /// Set during the exit orient and pan phases; from then on Action1, Action2 or a left click
    /// calls EndLevel, and leavingScene stops repeated scene loads.
    /// </summary>
    bool  okEndLevel                = false;

    /// <summary>
    /// Velocity in stick units times maxSpeed. It isn't cleared when input returns exactly to zero,
    /// so the ship keeps its last heading and speed until new input arrives.
    /// </summary>
    float vx                        = 0f;
    float vz                        = 0f;

    /// <summary>
    /// Last velocity scaled once more by maxSpeed, which GetFiringSolution uses to lead its shots
    /// at the player.
    /// </summary>
    float lastMoveX                 = 1f;
    float lastMoveZ                 = 0f;

    /// <summary>
    /// Bank angle in degrees, clamped to ±maxRoll while steering sideways and shrunk by 10% on
    /// every other play frame.
    /// </summary>
    float roll                      = 0f;
    /// <summary>
    /// Heading in degrees taken from Atan2(vx, vz); used for the ship's rotation and as the start
    /// of the exit-prep turn.
    /// </summary>
    float va                        = 0f;

    /// <summary>
    /// Displacement added to the position this frame. When bulletsInheritPlayerVelocity is on, it
    /// is also added to each primary bullet's fire direction.
    /// </summary>
    Vector3 inheritableVelocity     = Vector3.zero;
    bool bulletsInheritPlayerVelocity = true;

    // PRIMARY FIRE
    float fireTick                  = 0f;
    /// <summary>
    /// Base delay of whichever primary bullet was fired last, before rateOfFire is taken off.
    /// </summary>
    float fireDelay                 = 0f;

    Vector3 lastAngle               = Vector3.forward;
    float maxRoll                   = 60f;

    /// <summary>
    /// Phase of the sine wobble applied to rampage shots; it advances by one unit per second of
    /// firing.
    /// </summary>
    float primarySnakeSeed          = 0f;
    // END PRIMARY FIRE

    // SECONDARY FIRE
    float secondaryTick             = 0f;
    /// <summary>
    /// Cooldown between secondary shots. Start sets it to 999999 when no secondary prefab is
    /// fitted, so that cooldown never runs out in practice.
    /// </summary>
    float secondaryDelay            = 0f;
    /// <summary>
    /// Wobble amplitude in degrees, copied from the secondary prefab's snakeAmplitude; zero turns
    /// the wobble off.
    /// </summary>
    float secondarySnakeAmp         = 0f;
    float secondarySnakeSeed        = 0f;
    /// <summary>
    /// Extra damage given to each secondary shot: one per ten levels, plus the upgrade's damage gap
    /// when the weapon is upgraded.
    /// </summary>
    int secondaryBonusDamage        = 0;
    // END SECONDARY FIRE

    float smartCooldown             = 1f;
    /// <summary>
    /// Replaced in Start by 1 + the multifire level. Fire has spread settings only for 1 to 4; any
    /// other count leaves the spread at zero, so all bullets share one direction.
    /// </summary>
    int multifire                   = 4;

    /// <summary>
    /// Remaining rampage seconds. Each pickup adds 10, so pickups stack, and Update counts it down
    /// to zero.
    /// </summary>
    float rampageDuration           = 0f;
    /// <summary>
    /// Start sets this to floor(10 × difficulty), e.g. 1.5 gives 15; SetRampageDamage can override
    /// it.
    /// </summary>
    int rampageDamage               = 10;

    /// <summary>
    /// Damage dealt when the ship overlaps anything on physics layer 9, applied at most once per
    /// minimumCollisionInterval.
    /// </summary>
    int collisionDamage             =  10;
    /// <summary>
    /// Seconds since the last hit. Regeneration waits until it passes shieldRegenDelay and then
    /// takes 0.1 off it for each HP restored.
    /// </summary>
    float lastDamaged               = 0f;
    /// <summary>
    /// Count up every play frame and are zeroed whenever collision damage of that kind is applied.
    /// </summary>
    float gidrahCollision           = 0f;
    float asteroidCollision         = 0f;
    Vector3 lastPos;
    Quaternion lastRot;

    /// <summary>
    /// Strength of the red hit flash. Each hit raises it to at least 0.5, and Update fades it by 2
    /// per second.
    /// </summary>
    float hitAlpha                  = 0f;
    Color hitColor                  = Color.red;
    GameObject hitWarning;
    Renderer hitWarningRenderer;

    /// <summary>
    /// animationQuat is multiplied into the rotation every frame during the exit phases, so even a
    /// small angle adds up to a steady spin.
    /// </summary>
    Vector3 animationVector         = Vector3.zero;
    Quaternion animationQuat;
    /// <summary>
    /// Death countdown. Die sets it to 2, and Update uses it both for the time-scale slowdown and
    /// to decide when input may end the game.
    /// </summary>
    float deadTick                  = 1f;

    /// <summary>
    /// Scratch vectors reused by Update and GetFiringSolution; their contents only matter within a
    /// single step.
    /// </summary>
    Vector2 vec2                    = Vector2.zero;
    Vector2 vec2b                   = Vector2.zero;
    Vector3 vec3                    = Vector3.zero;
    Vector3 pos                     = Vector3.zero;

    /// <summary>
    /// Screen width over height, computed once in Start; it stretches the mouse's horizontal
    /// viewport offset so the aim angle matches the screen.
    /// </summary>
    float aspectRatio;
    Vector3 check;

    AudioSource myAudio;

    /// <summary>
    /// Set before any scene load, so EndLevel and GameOver each start at most one load even when
    /// called on many frames.
    /// </summary>
    bool leavingScene = false;

    Vector2 lastMouse            = Vector2.zero;

    /// <summary>
    /// Turbo state machine: turboTick counts down the active burst (turboLength) while turboActive
    /// is set, and the cooldown (turboInterval) otherwise; zero means turbo is ready. turboBoost
    /// stays zero without a speed upgrade, which disables turbo entirely.
    /// </summary>
    float turboLength            = 0f;
    float turboTick              = 0f;
    float turboInterval          = 10f;
    float turboBoost             = 0f;
    bool turboActive             = false;
    int  turboLevel              = 0;

    /// <summary>
    /// True only on frames where the primary weapon fired; read through GetFiring.
    /// </summary>
    bool firing                    = false;
    bool godmode                   = false;
    /// <summary>
    /// Read from the casual preference; it halves incoming damage in DealDamage and doubles salvage
    /// in AwardSalvage.
    /// </summary>
    bool casual                    = false;

    /// <summary>
    /// Settings passed to BeamWeapon.Setup; the target tag is chosen in Start only for the arc
    /// chain.
    /// </summary>
    string beamWeaponTargetTag;
    float beamWeaponRange          = 0f;
    float beamWeaponSustain;
    /// <summary>
    /// Target recorded by FireBeamWeapon for the strike-triggered secondary. Only the first is kept
    /// until the next play frame consumes and clears it.
    /// </summary>
    Transform beamWeaponReturnStrike = null;

    /// <summary>
    /// Remaining seconds of hit immunity. Start sets 0.5 as spawn protection, and DealDamage grants
    /// more whenever a shield segment is lost.
    /// </summary>
    float invulnerability = 0f;
    Renderer invulnerabilityRenderer;
    Color invulnerabilityColor;

    /// <summary>
    /// Limits the shield-deflect sound to once per 0.1 s while invulnerable hits keep arriving.
    /// </summary>
    float shieldAudioCooldown = 0f;

    AudioClip shieldHitSound;

    /// <summary>
    /// Seconds left on the current pad vibration; Update stops the motor when it reaches zero.
    /// </summary>
    float rumbleTick = 0f;
    /// <summary>
    /// Decide which inputs may dismiss the death screen in Update.
    /// </summary>
    bool controllerDisabled;
    bool mouseDisabled;
    int  initShields;
    int  perksTaken;

    /// <summary>
    /// When set, the ship always faces the camera's position; together with the mouse and
    /// inertiaMode it also switches movement to the thrust model.
    /// </summary>
    bool oppositeLock;
    bool inertiaMode;
    /// <summary>
    /// Thrust tuning for inertia mode, each overwritten from PlayerPrefs in Start with these same
    /// defaults.
    /// </summary>
    float inertiaAccelleration                = 5f;
    float inertiaSpeedFactor                  = .1f;
    float inertiaDrag                         = .75f;

    AudioSource blasterAudio;

    /// <summary>
    /// Stops the active pad's vibration, so a rumble that is still running doesn't outlive the
    /// ship.
    /// </summary>
    void OnDestroy() {
        InputDevice device = InputManager.ActiveDevice;
        device.Vibrate (0f);
    }

    /// <summary>
    /// Builds the ship's whole runtime state from PlayerPrefs and scene objects; Update relies on
    /// everything set here, so it has to finish before play begins.
    /// </summary>
    void Start () {
        myAudio = GetComponent<AudioSource> ();

        // Any non-zero "modified" flag switches off allow_stats, which makes CommitLevelStats log
        // a warning later.
        if (PlayerPrefs.GetInt ("modified", 0) != 0) {
            PlayerPrefs.SetInt ("allow_stats", 0);
        }

        blasterAudio = transform.Find ("BlasterSound").GetComponent<AudioSource> ();
        swapSticks = PlayerPrefs.GetInt ("option_swapsticks", 0) == 1 ? true : false;

        controllerDisabled = PlayerPrefs.GetInt ("DisableController", 0) == 1;
        mouseDisabled = PlayerPrefs.GetInt ("DisableMouse", 0) == 1;
        // Opposite lock and inertia mode both default to on when the preference was never saved.
        oppositeLock = PlayerPrefs.GetInt ("OppositeLock", 1) == 1;

        inertiaMode = PlayerPrefs.GetInt ("InertiaMode", 1) == 1;
        inertiaAccelleration  = PlayerPrefs.GetFloat ("InertiaAccelleration", 5f);
        inertiaSpeedFactor    = PlayerPrefs.GetFloat ("InertiaSpeedFactor", .1f);
        inertiaDrag           = PlayerPrefs.GetFloat ("InertiaDrag", .75f);

        

        gameidx = PlayerPrefs.GetInt ("current_gameidx", 0);

        if (InputManager.ActiveDevice != null) {
            InputManager.ActiveDevice.Vibrate (0f);
        }

        // Planet levels enter from low and behind with a 15° tilt, other levels from straight
        // overhead looking down; the start-zoom phase blends from this pose to level flight.
        if (Phases.levelType == Phases.LEVEL_TYPE_PLANET) {
            enterPosition = new Vector3 (0f, 20f, -75f);
            enterRotation = Quaternion.Euler (15f, 0f, 0f);
        } else {
            enterPosition = new Vector3 (0f, 75f, 0f);
            enterRotation = Quaternion.Euler (90f, 0f, 0f);
        }

        bulletsInheritPlayerVelocity = PlayerPrefs.GetInt ("BulletsInheritPlayerVelocity", 0) == 1;

        aspectRatio = (float) Screen.width / (float) Screen.height;

        invulnerabilityRenderer = transform.FindChild ("Invulnerability").GetComponent<Renderer>();
        // Half a second of spawn immunity; Update shows it by fading the Invulnerability renderer.
        invulnerability = 0.5f;

        shieldHitSound = GameObject.Find ("Main Camera").GetComponent<PublicPrefabs> ().shieldHitSound;

        // Clears the per-period counters, the static damage tallies and any unfinished salvage
        // achievement progress before the saved totals are loaded.
        ResetScorePeriod ();

        salvage    = PlayerPrefs.GetInt ("current_salvage", 0);
        score      = PlayerPrefs.GetInt ("current_score", 0);
        asteroids  = PlayerPrefs.GetInt ("current_asteroids", 0);
        kills      = PlayerPrefs.GetInt ("current_kills", 0);

        // Upgrade levels become stats, e.g. 3 shields, armour 1 and multifire 1 give 30 HP, armour
        // 3 and two bullets per shot.
        initShields       = PlayerPrefs.GetInt ("current_shields", 3);
        initialHP         = 10 * PlayerPrefs.GetInt ("current_shields", 3);
        initialArmor      = 1 + 2 * PlayerPrefs.GetInt ("current_armor", 0);
        multifire         = 1 + PlayerPrefs.GetInt ("current_multifire", 0);
        maxSpeed          = 3.05f + .15f * PlayerPrefs.GetInt ("current_speed", 0);
        smarts            = PlayerPrefs.GetInt ("current_smarts", 0);
        // Rate level 2 takes 0.045 s off each primary delay; power doubles as both bonus damage
        // and texture index.
        rateOfFire        =    .0225f * PlayerPrefs.GetInt ("current_rate", 0);
        damageBoost       = PlayerPrefs.GetInt ("current_power", 0);
        primaryTexture    = PlayerPrefs.GetInt ("current_power", 0);
        slurp             = PlayerPrefs.GetInt ("current_slurp", 0);
        rampageDamage     = Mathf.FloorToInt (10f * Phases.difficulty);

        initSmarts      = smarts;

        allowVibration = PlayerPrefs.GetInt ("option_vibration", 0) == 1 ? true : false;  
        if (Debug.isDebugBuild) {
            allowVibration = false;
        }

        // Four seconds of calm before regeneration, halved to 2 by the shield-recharge buff.
        shieldRegenDelay = 4f;
        if (PlayerPrefs.GetInt ("buff_shieldrecharge", 0) == 1) {
            shieldRegenDelay = 2;
        }

        casual = PlayerPrefs.GetInt ("casual", 0) == 1;

        #region turbo
        turboLength = 0f;
        turboTick = 0f;
        // Without a speed upgrade the turbo caption is hidden and turboBoost stays 0, which keeps
        // turbo from ever activating.
        if (PlayerPrefs.GetInt ("current_speed", 0) == 0) {
            GameObject.Find ("TurboCaption").GetComponent<Renderer> ().enabled = false;
            turboLevel = 0;
        } else {
            turboLevel = PlayerPrefs.GetInt ("current_speed", 0);
            GameObject.Find ("TurboCaption").GetComponent<Renderer> ().enabled = true;

            turboBoost = 9f;
            // Speed level 2 gives a 0.35 s burst (0.05 + 0.15 × 2) and a 7.5 s cooldown (12.5 −
            // 2.5 × 2), which the turbo-recharge buff halves to 3.75 s.
            turboLength = .05f + (.15f * turboLevel);
            turboInterval = 12.5f - (2.5f * turboLevel);
            if (PlayerPrefs.GetInt ("buff_turborecharge", 0) == 1) {
                turboInterval *= 0.5f;
            }
        }
        #endregion
        
        #region secondary weapons
        // Each branch below sets the stats code, the prefab or prefabs and the cooldown for one
        // secondary weapon. Every named weapon except satellites destroys the OrbiterHub, and an
        // unrecognised name keeps the inspector prefabs and the hub.
        string sec_wep = PlayerPrefs.GetString ("current_secondary", "none");
        print ("SECONDARY: " + sec_wep);

        if (sec_wep == "none") {
            initSecondary = 0;
            secondaryWeaponPrefab = null;
            beamWeaponPrefab = null;
            Destroy (GameObject.Find ("OrbiterHub"));
        } else if (sec_wep == "missile") {
            initSecondary = 2;
            secondaryWeaponPrefab = GameObject.Find ("Main Camera").GetComponent<PublicPrefabs> ().missile;
            beamWeaponPrefab = null;
            Destroy (GameObject.Find ("OrbiterHub"));
            // The cooldown starts from the prefab's baseFireTime; the missile upgrade cuts it to
            // 67%.
            secondaryDelay = secondaryWeaponPrefab.GetComponent<Bullet> ().baseFireTime;
            if (PlayerPrefs.GetInt ("current_missile_upgrade", 0) == 1) {
                secondaryDelay *= 0.67f;
                initSecondary += 10;
            }
        } else if (sec_wep == "miningbeam") {
            initSecondary = 1;
            secondaryWeaponPrefab = GameObject.Find ("Main Camera").GetComponent<PublicPrefabs> ().miningBeam;
            beamWeaponPrefab = GameObject.Find ("Main Camera").GetComponent<PublicPrefabs> ().miningBeamRenderer;
            Destroy (GameObject.Find ("OrbiterHub"));
            secondaryDelay = secondaryWeaponPrefab.GetComponent<Bullet> ().baseFireTime;
            // The upgraded mining beam fires twice as often, lasts half as long per activation and
            // reaches 12.5 instead of 7.5.
            if (PlayerPrefs.GetInt ("current_miningbeam_upgrade") == 0) {
                beamWeaponSustain = 0.5f;
                beamWeaponRange = 7.5f;
            } else {
                initSecondary += 10;
                secondaryDelay *= 0.5f;
                beamWeaponSustain = 0.25f;
                secondaryBulletUpgraded = true;
                beamWeaponRange = 12.5f;
            }

        } else if (sec_wep == "arcchain") {
            initSecondary = 3;
            secondaryWeaponPrefab = GameObject.Find ("Main Camera").GetComponent<PublicPrefabs> ().arcChain;
            beamWeaponPrefab = GameObject.Find ("Main Camera").GetComponent<PublicPrefabs> ().arcChainRenderer;
            Destroy (GameObject.Find ("OrbiterHub"));
            secondaryDelay = secondaryWeaponPrefab.GetComponent<Bullet> ().baseFireTime; // beam weapon will have a separate sustain time
            // The upgraded arc chain targets asteroids only on campaign levels that aren't planet
            // levels; survival, duel and planet levels keep it on gidrah targets.
            if (PlayerPrefs.GetInt ("current_arcchain_upgrade") == 0) {
                beamWeaponTargetTag = "gidrah";
            } else {
                initSecondary += 10;
                if (Phases.gameMode == Phases.GAMEMODE_SURVIVAL | Phases.gameMode == Phases.GAMEMODE_DUEL) {
                    beamWeaponTargetTag = "gidrah";
                } else if (Phases.levelType == Phases.LEVEL_TYPE_PLANET) {
                    beamWeaponTargetTag = "gidrah";
                } else {
                    beamWeaponTargetTag = "asteroid";
                }

                secondaryBulletUpgraded = true;
            }
            beamWeaponRange = 15f;
            beamWeaponSustain = 0.5f;
        } else if (sec_wep == "cannon") {
            initSecondary = 4;
            secondaryWeaponPrefab = GameObject.Find ("Main Camera").GetComponent<PublicPrefabs> ().cannon;
            beamWeaponPrefab = null;
            Destroy (GameObject.Find ("OrbiterHub"));
            secondaryDelay = secondaryWeaponPrefab.GetComponent<Bullet> ().baseFireTime;
            if (PlayerPrefs.GetInt ("current_cannon_upgrade", 0) == 1) {
                initSecondary += 10;
                secondaryBulletUpgraded = true;
            }
        } else if (sec_wep == "serpentine") {
            initSecondary = 5;
            secondaryWeaponPrefab = GameObject.Find ("Main Camera").GetComponent<PublicPrefabs> ().serpentine;
            beamWeaponPrefab = null;
            Destroy (GameObject.Find ("OrbiterHub"));
            secondaryDelay = secondaryWeaponPrefab.GetComponent<Bullet> ().baseFireTime;
            if (PlayerPrefs.GetInt ("current_serpentine_upgrade", 0) == 1) {
                initSecondary += 10;
                secondaryDelay *= 0.67f;
                secondaryBulletUpgraded = true;
            }
        } else if (sec_wep == "satellites"){
            // Satellites leave both prefabs null, so Update's secondary block never runs for them
            // and the OrbiterHub stays in the scene.
            initSecondary = 6;
            secondaryWeaponPrefab = null;
            beamWeaponPrefab = null;
            if (PlayerPrefs.GetInt ("current_satellites_upgrade", 0) == 1) {
                initSecondary += 10;
            }
        }
        #endregion
        
        health = new Health (initialHP, initialArmor);
        // Seeds fireDelay from the primary prefab; Fire reassigns it after each shot.
        fireDelay = bulletPrefab.GetComponent<Bullet>().baseFireTime;

        cameraLogic = GameObject.Find ("Main Camera").GetComponent<PlayerCamera> ();

        // Without a projectile secondary, the huge delay and zero wobble make sure no secondary
        // timing can trigger.
        if (secondaryWeaponPrefab != null) {
            secondarySnakeAmp = secondaryWeaponPrefab.GetComponent<Bullet>().snakeAmplitude;
        } else {
            secondaryDelay = 999999f;
            secondarySnakeAmp = 0f;
        }

        bulletLogic = bulletPrefab.GetComponent<Bullet> ();
        // Bullet speed is 29 plus 2 per rate level, and duration is 33.4 / speed, so range stays
        // about 33.4 units; level 2 gives speed 33 and about 1.01 s of flight.
        bulletLogic.bulletSpeed = 29f + ((float) (PlayerPrefs.GetInt ("current_rate", 0)) * 2f);
        bulletLogic.bulletDuration = 33.4f/bulletLogic.bulletSpeed;

        muzzleFlash = transform.Find ("PrimaryFire").GetComponent<ParticleSystem> ();

        rampageLogic = rampagePrefab.GetComponent<Bullet> ();
        if (secondaryWeaponPrefab != null) {
            secondaryBulletLogic = secondaryWeaponPrefab.GetComponent<Bullet> ();
        } else {
            secondaryBulletLogic = null;
        }

        bulletParent = GameObject.Find ("Bullets").transform;

        if (health == null) {
            health = new Health (initialHP, initialArmor);
        }
        // Finds the on-screen hit overlay once; Update enables it only while hitAlpha is above
        // zero.
        if (hitWarning == null) {
            hitWarning = GameObject.Find ("HitWarning");
            hitWarningRenderer = hitWarning.GetComponent<Renderer>();
            hitWarningRenderer.enabled = true;
        }

        int level = Phases.current_level;

        if (secondaryWeaponPrefab != null) {
            // Integer division, so level 25 gives 2 bonus damage; an upgraded weapon also adds its
            // upgradedDamage − damage gap.
            secondaryBonusDamage = Mathf.FloorToInt (level / 10);
            if (secondaryBulletUpgraded)
                secondaryBonusDamage += secondaryBulletLogic.upgradedDamage - secondaryBulletLogic.damage;
            print ("Secondary damage: " + secondaryBulletLogic.damage + " + " + secondaryBonusDamage + " = " + (secondaryBulletLogic.damage + secondaryBonusDamage));
        }

        // Saved perks from earlier levels re-arm chaff and tailgun at once, with no initial delay.
        if (PlayerPrefs.GetInt ("buff_chaff", 0) == 1) {
            chaffPrefab = Camera.main.gameObject.GetComponent<PublicPrefabs> ().chaff;
            chaffLogic = chaffPrefab.GetComponent<Bullet> ();
            chaffDelay = 0f;
        }

        if (PlayerPrefs.GetInt ("buff_tailgun", 0) == 1) {
            tailgunPrefab = Camera.main.gameObject.GetComponent<PublicPrefabs> ().tailgun;
            tailgunLogic = tailgunPrefab.GetComponent<Bullet> ();
            tailgunDelay = 0f;
        }

        if ( Random.value < -0.5f) {
            animationVector = Vector3.forward * 5f;
            animationQuat = Quaternion.Euler (0f, 0f, 0f);
        } else {
            // Drift for the exit animation: forward at 5 with up to ±0.1 random sideways and
            // vertical wander, and animationQuat set to a roll of up to ±1° per frame.
            animationVector = transform.forward * 5f;
            animationVector = animationVector + ((-.1f + .2f * Random.value) * transform.up);
            animationVector = animationVector + ((-.1f + .2f * Random.value) * transform.right);
            animationQuat = Quaternion.Euler (0f, 0f, -1f + (Random.value * 2f));
        }

        salvageTarget          = cameraLogic.GetSalvageTarget ();
        // Re-enables scoring; Score ignores all points while noMoreDrops is set.
        Phases.noMoreDrops = false; // LEADERBOARD hack

        // Blaster sound grows louder with rate and power and deeper with power, e.g. rate 2 and
        // power 1 give volume 0.42 and pitch 0.85.
        blasterAudio.volume = 0.30f + (0.04f * (float) (PlayerPrefs.GetInt ("current_rate", 0))) + (0.04f * (float) (PlayerPrefs.GetInt ("current_power", 0)));
        blasterAudio.pitch = 1f - (0.15f * (float)(PlayerPrefs.GetInt ("current_power", 0)));

        // Shares one material among all primary bullets, textured by power level; Fire hands this
        // material to each new bullet.
        bulletMaterial.SetTexture ("_MainTex", bulletTextures[damageBoost]);

        System.GC.Collect ();
    }

    /// <summary>
    /// Runs the per-frame logic in three stages: rumble first, even while paused; then the timers
    /// that stop during pause; then the branch for the current phase. Only PHASE_PLAY reads player
    /// input for movement and weapons.
    /// </summary>
    void Update () {
        InputDevice device = InputManager.ActiveDevice;
        if (device != null) {
            // The vibration countdown comes before the pause check, so a rumble still stops on
            // time while the game is paused.
            if (rumbleTick > 0f) {
                rumbleTick -= PauseMode.deltaTime;
                if (rumbleTick <= 0f) {
                    rumbleTick = 0f;
                    device.Vibrate (0f);
                }
            } else if (rumbleTick < 0f) {
                device.Vibrate (0f);
            }
        }

        if (PauseMode.paused) {
            return;
        }

        // Fades the red hit overlay at 2 alpha per second and hides it at zero.
        if (hitAlpha > 0f) {
            hitAlpha = Mathf.Min (1f, hitAlpha - Time.deltaTime * 2f);
            hitWarningRenderer.enabled = true;
            hitColor = Color.red;
            hitColor.a = hitAlpha;
            hitWarningRenderer.material.SetColor ("_TintColor", hitColor);
        } else {
            hitWarningRenderer.enabled = false;
        }

        // During rampage the secondary cooldown also drops here, on top of the play-loop
        // decrement, so secondary weapons recharge at twice the normal speed.
        if (rampageDuration > 0f) {
            secondaryTick -= Time.deltaTime;
        }
        rampageDuration = Mathf.Max (0f, rampageDuration - Time.deltaTime);

        shieldAudioCooldown = Mathf.Max (0f, shieldAudioCooldown - Time.deltaTime);

        // Fades the shield glow with alpha = 5 × remaining time, so it stays fully opaque until
        // the last 0.2 s and then fades out.
        if (invulnerability > 0f) {
            invulnerability = Mathf.Max (0f, invulnerability - Time.deltaTime);
            if (invulnerability == 0f) {
                invulnerabilityRenderer.enabled = false;
            } else {
                invulnerabilityRenderer.enabled = true;
                invulnerabilityColor = invulnerabilityRenderer.material.GetColor ("_TintColor");
                invulnerabilityColor.a = invulnerability * 5f;
                invulnerabilityRenderer.material.SetColor ("_TintColor", invulnerabilityColor);
            }
        }

        // After the exit sequence says the level may end, any confirm button or left click leaves
        // the level.
        if (okEndLevel) {
            if (device.Action1) {
                EndLevel ();
            } else if (device.Action2) {
                EndLevel ();
            } else if (Input.GetMouseButtonDown (0)) {
                EndLevel ();
            }
        }

        // Entry zoom: position eases along the whole phase. On non-planet levels the rotation
        // waits until halfway, e.g. phaseStep 0.75 gives (0.75 − 0.5) × 2 = 0.5 before smoothing.
        if (Phases.phase == Phases.PHASE_START_ZOOM) {
            float step = Mathf.SmoothStep (0f, 1f, Phases.phaseStep);
            transform.position = Vector3.Lerp (enterPosition, Vector3.back, step);
            if (Phases.levelType != Phases.LEVEL_TYPE_PLANET) {
                step = Mathf.Max (0f, Phases.phaseStep - .5f) * 2f;
                step = Mathf.SmoothStep (0f, 1f, step);
            }
            transform.localRotation = Quaternion.Lerp (enterRotation, Quaternion.Euler (0f, 0f, 0f), step);

        } else if (Phases.phase == Phases.PHASE_DEAD) {
            Time.timeScale = Mathf.Max (0f, Mathf.Min (1f, deadTick));
            deadTick = deadTick - PauseMode.deltaTime;
            // Cuts the death vibration almost as soon as the countdown starts.
            if (deadTick < .99f) {
                if (device != null) {
                    device.Vibrate (0f);
                }
            }
            // Once the countdown passes zero, the enabled inputs end the game; after another 2.5 s
            // it ends without input.
            if (deadTick <= 0f) {
                if (deadTick < -2.5f) {
                    EndGame ();
                } else if (Input.anyKeyDown) {
                    EndGame ();
                } else if (controllerDisabled) {
                    if (Input.GetMouseButton (0) | Input.anyKeyDown) {
                        EndGame ();
                    }
                } else if (mouseDisabled) {
                    if (device.Action1 | device.Action2 | device.Action3 | device.Action4) {
                        EndGame ();
                    }
                } else {
                    if (Input.GetMouseButton (0) | Input.anyKeyDown | device.Action1 | device.Action2 | device.Action3 | device.Action4) {
                        EndGame ();
                    }
                }
            }
        } else if (Phases.phase == Phases.PHASE_PLAY) {
            // Smart bombs need a charge and a cleared cooldown; each use starts a 3 s cooldown,
            // and play begins with a 1 s cooldown from the field's initial value.
            smartCooldown = Mathf.Max (0f, smartCooldown - Time.deltaTime);
            if (smarts > 0 && IsSmartPressed() && smartCooldown <= 0f) {
                smartsUsed += 1;
                GameObject smart_bomb = Instantiate (smartBombPrefab);
                smart_bomb.transform.position = transform.position;
                smartCooldown = 3;
                smarts --;

                Rumble (0.75f);
            }

            // Turbo starts only when it is inactive and fully recharged, from either bumper or
            // from the right mouse button in mouse mode.
            if (turboBoost > 0) {
                // Check for current activation, and whether the button is pressed

                if (
                    (!turboActive && turboTick <= 0) 
                    && (
                           (device.GetControl (InputControlType.LeftBumper).IsPressed || device.GetControl (InputControlType.RightBumper).IsPressed)
                        || (Crosshair.usingMouse && Input.GetMouseButton (1))
                    )
                ) { // Turn on the turbo
                   turboTick = turboLength;
                   turboActive = true;
                   myAudio.PlayOneShot (turboSounds [turboLevel - 1], 0.50f);
                }

                // When the timer reaches zero, an active burst switches to its cooldown; a
                // finished cooldown plays the reset sound and leaves turbo ready.
                if (turboTick != 0) {
                    turboTick = Mathf.Max (0, turboTick - Time.deltaTime);
                    // When time runs out, turn it off
                    if (turboTick == 0) {
                        if (turboActive) {
                            turboActive = false;
                            turboTick = turboInterval;
                        } else {
                            myAudio.PlayOneShot (turboResetSound);
                        }
                    }
                }

            }

            // Move the player

            float stickX = 0f;
            float stickY = 0f;

            // The movement stick is the left one unless the sticks are swapped.
            if (device != null) {
                if (swapSticks) {
                    stickX = device.RightStickX;
                    stickY = device.RightStickY;
                } else {
                    stickX = device.LeftStickX;
                    stickY = device.LeftStickY;
                }
            }



            // The keyboard is read only when the pad stick is centred. Held keys ramp keyX and
            // keyZ toward ±1, and released axes decay toward 0 by the same rate.
            if (stickX == 0 && stickY == 0) {
                if (IsLeftPressed()) {
                    keyX = Mathf.Max (-1f, keyX - keyboardSpeed * Time.deltaTime);
                    stickX = keyX;
                } else if (IsRightPressed()) {
                    keyX = Mathf.Min (1f, keyX + keyboardSpeed * Time.deltaTime);
                    stickX = keyX;
                } else {
                    keyX = Mathf.Sign (keyX) * Mathf.Max (0f, Mathf.Abs (keyX) - keyboardSpeed * Time.deltaTime);
                    stickX = keyX;
                }

                if (IsDownPressed()) {
                    keyZ = Mathf.Max (-1f, keyZ - keyboardSpeed * Time.deltaTime);
                    stickY = keyZ;
                } else if (IsUpPressed()) {
                    keyZ = Mathf.Min (1f, keyZ + keyboardSpeed * Time.deltaTime);
                    stickY = keyZ;
                } else {
                    keyZ = Mathf.Sign (keyZ) * Mathf.Max (0f, Mathf.Abs (keyZ) - keyboardSpeed * Time.deltaTime);
                    stickY = keyZ;
                }
            }

            /// LEVEL END CONDITIONS
            /// 
            if (Phases.gameMode == Phases.GAMEMODE_CAMPAIGN
                && Phases.levelType == Phases.LEVEL_TYPE_ASTEROIDS
                && Phases.homeStretch
                && IsJumpPressed())
            {
                // In campaign asteroid levels, the jump button during the home stretch starts the
                // exit sweep and clears any alert text.
                Phases.SetPhase (Phases.PHASE_END_SWEEP);
                cameraLogic.ClearAlertText ();
            // level 1: 500 salvage collected, then leave by using the jump
            } else if (Phases.current_level == 1 && salvageThisPeriod >= 500) {
                // On level 1, reaching 500 salvage this period first starts the home stretch and
                // stops drops; a later jump press then starts the exit sweep.
                if (!Phases.homeStretch) {
                    Phases.homeStretch = true;
                    Phases.noMoreDrops = true;
                } else if (IsJumpPressed()) {
                    Phases.SetPhase (Phases.PHASE_END_SWEEP);
                }
            } 

            // Steering converts the stick into the ship's local frame to get roll. A centred stick
            // leaves vx and vz untouched, so the last velocity carries on.
            if (!(stickX == 0 && stickY == 0)) {
                lastIX = stickX;
                lastIZ = stickY;
                vec3.Set (stickX, 0f, stickY);
                vec3 = transform.InverseTransformDirection (vec3);
                // Local sideways input is divided by deltaTime and a dead zone of 2 is removed,
                // e.g. x = 0.5 at 60 fps gives 30 − 2 = 28 degrees of roll change, clamped to
                // ±maxRoll.
                float roll_raw = vec3.x / Time.deltaTime;
                roll_raw = Mathf.Sign (roll_raw) * Mathf.Max (0f, Mathf.Abs (roll_raw) - 2);

                // Roll builds only while steering sideways outside the home stretch; otherwise it
                // eases back by 10% per frame.
                if (roll_raw != 0 && !Phases.homeStretch) { // we're mostly thinking of rolling off the left or the right
                    roll = Mathf.Max (-maxRoll, Mathf.Min (maxRoll, roll - roll_raw));
                } else { // pitching forward or backward or asking for homeStretch
                    roll *= .9f;
                }

                lastAngle = vec3;

                // Turbo adds turboBoost (9) to the speed multiplier for as long as the burst
                // lasts.
                if (turboActive) {
                    vx = stickX * (maxSpeed + turboBoost);
                    vz = stickY * (maxSpeed + turboBoost);
                } else {
                    vx = stickX * maxSpeed;
                    vz = stickY * maxSpeed;
                }

            } else {
                roll *= .9f;
            }

            // Blends the tractor pull into velocity and halves the result, e.g. intensity 0.5, vx
            // 3 and pull 4 give (1.5 + 2) / 2 = 1.75; the pull is then cleared.
            if (tractorVector != Vector3.zero) {
                vx = ((1 - tractorIntensity) * vx + tractorIntensity * tractorVector.x) / 2;
                vz = ((1 - tractorIntensity) * vz + tractorIntensity * tractorVector.z) / 2;
                tractorVector = Vector3.zero;
            }

            #region chaff
            // Chaff fires automatically. A cheap sphere test on the trigger layer runs first, and
            // only on a hit are the tagged objects scanned.
            if (chaffPrefab != null) {
                if (chaffDelay > 0f) {
                    chaffDelay -= Time.deltaTime;
                } else if (Physics.CheckSphere (transform.position, chaffLogic.triggerOnRadius, 1 << chaffLogic.triggerOnLayer)) {
                    // find for real

                    Vector3 distanceVector = Vector3.zero;
                    Vector3 v;
                    float minDistance = chaffLogic.triggerOnRadius;
                    GameObject[] gs = GameObject.FindGameObjectsWithTag (chaffLogic.targetTag);
                    int k = -1;
                    bool cancel = false;
                    // The scan stops at the first object on the trigger layer that lies inside the
                    // radius; defused bullets are skipped, and the chaff is aimed along that
                    // object's offset.
                    while (!cancel && (k = k + 1) < gs.Length) {
                        if (gs [k].layer == chaffLogic.triggerOnLayer) {
                            if (!gs[k].gameObject.CompareTag("bullet") || !gs[k].GetComponent<Bullet>().IsDefused()) { // missiles that have been deactivated don't count
                                v = gs [k].transform.position - transform.position;
                                if (v.magnitude < minDistance) {
                                    minDistance = v.magnitude;
                                    distanceVector = v;
                                    v.Normalize ();
                                    cancel = true;
                                }
                            }
                        }
                    }
                    if (cancel) {
                        GameObject newBullet = GameObject.Instantiate (chaffPrefab);
                        newBullet.transform.position = transform.position;
                        newBullet.transform.parent = bulletParent;
                        newBullet.GetComponent<Bullet> ().Fire (distanceVector.x, distanceVector.z);
                        chaffDelay = chaffLogic.baseFireTime;
                    }
                }
            }
            #endregion

            // Aim comes from the opposite stick to movement. While the camera is staging, a fixed
            // diagonal forces firing.
            float firingX;
            float firingZ;
            if (swapSticks) {
                firingX = device.LeftStickX;
                firingZ = device.LeftStickY;
            } else {
                firingX = device.RightStickX;
                firingZ = device.RightStickY;
            }
            if (cameraLogic.staging) {
                firingX = 1;
                firingZ = 1;
            }

            #region tailgun
            // The tailgun fires whenever stick aim is non-zero and its own cooldown has run out,
            // independent of the primary's timing.
            if (tailgunPrefab != null) {
                if (tailgunDelay > 0) {
                    tailgunDelay -= Time.deltaTime;
                } else if (!(firingX == 0 && firingZ == 0)) {
                    GameObject newBullet = GameObject.Instantiate (tailgunPrefab);
                    newBullet.transform.position = transform.position;
                    newBullet.transform.parent = bulletParent;
                    newBullet.GetComponent<Bullet>().Fire(firingX, firingZ);
                    tailgunDelay = tailgunLogic.baseFireTime;
                }
            }
            #endregion

            // With no stick aim, holding the left mouse button aims from the ship's screen
            // position toward the crosshair, with x scaled by aspect ratio before normalising.
            if (firingX == 0 && firingZ == 0) {
                if (Input.mousePresent && Input.GetMouseButton (0)) {
                    vec2 = Camera.main.ScreenToViewportPoint (Crosshair.mousePosition);
                    vec2b = Camera.main.WorldToViewportPoint (transform.position);
                    vec2.Set (
                        (vec2.x - vec2b.x) * aspectRatio
                        , (vec2.y - vec2b.y)
                    );
                    vec2.Normalize ();
                    firingX = vec2.x;
                    firingZ = vec2.y;
                }
            }

            #region primary firing
            // The primary fires when its tick has expired, turbo is off and there is an aim
            // direction; Fire sets the next tick.
            firing = false;
            fireTick -= Time.deltaTime;
            if (fireTick <= 0f && !turboActive && !(firingX == 0 && firingZ == 0)) {
                // Rampage shots sway by sin(seed) × 0.25 radians, about ±14°, around the aim angle
                // as the seed advances.
                if (rampageDuration > 0f) {
                    float tempangle = Mathf.Atan2 (firingX, firingZ);
                    tempangle -= Mathf.Sin (primarySnakeSeed) * 0.25f;
                    primarySnakeSeed += Time.deltaTime * 1f;
                    firingX = Mathf.Sin (tempangle);
                    firingZ = Mathf.Cos (tempangle);
                }

                firing = true;
                Fire (firingX, firingZ);
            }
            #endregion

            #region secondary firing
            // Secondary fire is suppressed during turbo. Its tick counts down every play frame,
            // and the prefab's settings pick one of three firing modes.
            if (secondaryWeaponPrefab != null && !turboActive) {

                secondaryTick -= Time.deltaTime;

                // Proximity mode: a positive triggerOnLayer fires automatically at the first
                // qualifying target inside triggerOnRadius, using the same scan as chaff.
                if (secondaryBulletLogic.triggerOnLayer > 0) {
                    if (secondaryTick <= 0 && Physics.CheckSphere (transform.position, secondaryBulletLogic.triggerOnRadius, 1 << secondaryBulletLogic.triggerOnLayer)) {
                        // find for real
                        Vector3 distanceVector = Vector3.zero;
                        Vector3 v;
                        float minDistance = secondaryBulletLogic.triggerOnRadius;
                        GameObject[] gs = GameObject.FindGameObjectsWithTag (secondaryBulletLogic.targetTag);
                        int j = -1;
                        bool cancel = false;
                        while (!cancel && (j = j + 1) < gs.Length) {
                            if (gs [j].layer == secondaryBulletLogic.triggerOnLayer) {
                                if (!gs[j].gameObject.CompareTag("bullet") || !gs[j].GetComponent<Bullet>().IsDefused()) { // missiles that have been deactivated don't count
                                    v = gs [j].transform.position - transform.position;
                                    if (v.magnitude < minDistance) {
                                        minDistance = v.magnitude;
                                        distanceVector = v;
                                        v.Normalize ();
                                        cancel = true;
                                    }
                                }
                            }
                        }
                        if (cancel) {
                            GameObject newBullet = GameObject.Instantiate (secondaryWeaponPrefab);
                            newBullet.transform.position = transform.position;
                            newBullet.transform.parent = bulletParent;
                            newBullet.GetComponent<Bullet> ().SetBonusDamage (secondaryBonusDamage);
                            newBullet.GetComponent<Bullet> ().Fire (distanceVector.x, distanceVector.z);
                            secondaryTick = secondaryBulletLogic.baseFireTime;
                        }
                    }
                // RETURN S
                } else if (secondaryBulletLogic.activateOnStrike) { // Return S spitballs are the bullets
                    if (beamWeaponReturnStrike != null) { // we can only return S if a transform has been recorded
                        if (secondaryTick <= 0) {
                            float strikeDistance = Vector3.Distance (beamWeaponReturnStrike.position, transform.position);
                            if (strikeDistance <= secondaryBulletLogic.triggerOnRadius) {
                                if (beamWeapon == null) {
                                    beamWeapon = GameObject.Instantiate (beamWeaponPrefab);
                                }
                                beamWeapon.transform.parent = this.transform;
                                beamWeapon.GetComponent<BeamWeapon> ().Setup (beamWeaponTargetTag, beamWeaponRange, secondaryBulletLogic.damage + secondaryBonusDamage, secondaryBulletLogic.armorPenetration, secondaryBulletLogic.hitPrefab, beamWeaponSustain, beamWeaponReturnStrike);
                                beamWeapon.GetComponent<BeamWeapon> ().Activate ();

                                secondaryTick = secondaryDelay;
                            }
                        }
                        beamWeaponReturnStrike = null;
                    }
                    // DEFAULT
                } else if (secondaryTick <= 0 ) {
                    // Aimed mode fires only with an aim direction. Without one, a negative tick is
                    // clamped to zero so the cooldown doesn't bank extra shots.
                    if (!(firingX == 0 && firingZ == 0)) {
                        // Beam weapons are created and configured once, then simply re-activated
                        // on later shots.
                        if (secondaryBulletLogic.beamWeapon) {
                            if (beamWeapon == null) {
                                if (beamWeapon == null) {
                                    beamWeapon = GameObject.Instantiate(beamWeaponPrefab);
                                }
                                beamWeapon.transform.parent = this.transform;
                                beamWeapon.GetComponent<BeamWeapon>().Setup(beamWeaponTargetTag, beamWeaponRange, secondaryBulletLogic.damage + secondaryBonusDamage, secondaryBulletLogic.armorPenetration, secondaryBulletLogic.hitPrefab, beamWeaponSustain, null);
                            }
                            beamWeapon.GetComponent<BeamWeapon>().Activate();
                        } else {
                            // Snaking projectiles swing by amplitude × sin(seed), and the added π
                            // turns the shot to the opposite direction from the aim. The seed
                            // advances 0.2 per shot.
                            if (secondarySnakeAmp > 0) {
                                float tempangle = Mathf.Atan2 (firingX, firingZ);
                                tempangle += secondarySnakeAmp * Mathf.Deg2Rad * Mathf.Sin(secondarySnakeSeed);
                                tempangle += Mathf.PI;
                                secondarySnakeSeed += .2f;
                                firingX = Mathf.Sin (tempangle);
                                firingZ = Mathf.Cos (tempangle);
                            }
                            GameObject newBullet = GameObject.Instantiate (secondaryWeaponPrefab);
                            newBullet.transform.position = transform.position;
                            newBullet.transform.localRotation = transform.localRotation;
                            newBullet.transform.parent = bulletParent;
                            newBullet.GetComponent<Bullet>().SetBonusDamage(secondaryBonusDamage);
                            newBullet.GetComponent<Bullet>().Fire(firingX, firingZ, secondaryBulletUpgraded);
                        }
                        secondaryTick = secondaryDelay;
                    } else {
                        secondaryTick = Mathf.Max (0f, secondaryTick);
                    }
                }

            }
            #endregion

            // Force-move the player, cambering off the current angle:

            check = transform.position;
            // Beyond 25 units from the origin a pull back toward the centre builds up, e.g. at 30
            // units slowdown = (30 − 25) / 5 = 1, which cancels a full maxSpeed step of outward
            // motion.
            check.Normalize();
            float slowdown = Mathf.Max(0f, transform.position.magnitude - 25) / 5;
            
            // Inertia thrust applies only with the mouse, opposite lock and inertia mode together.
            // The right button accelerates the ship toward the camera's ground position, and
            // letting go lets drag lerp the velocity back toward zero.
            if (Crosshair.usingMouse && oppositeLock && inertiaMode) {
                if(Input.GetMouseButton(1)){
                Vector3 mouseDir = cameraLogic.transform.position;
                mouseDir -= transform.position;
                mouseDir.Set(mouseDir.x, 0f, mouseDir.z);
                mouseDir.Normalize ();
                vx = mouseDir.x;
                vz = mouseDir.z;

                inheritableVelocity += Vector3.right*vx*inertiaAccelleration*Time.deltaTime + Vector3.forward*vz*inertiaAccelleration*Time.deltaTime;
                if (inheritableVelocity.magnitude >  maxSpeed*inertiaSpeedFactor*Time.deltaTime) {
                    inheritableVelocity = inheritableVelocity.normalized*maxSpeed*inertiaSpeedFactor;
                }

                } else {
                inheritableVelocity = Vector3.Lerp(inheritableVelocity, Vector3.zero, inertiaDrag*Time.deltaTime);
                }

                transform.position += inheritableVelocity;

            } else {
                // Normal movement: a step of maxSpeed × deltaTime × v, minus the centre pull for
                // being past 25 units.
                inheritableVelocity.Set (maxSpeed * Time.deltaTime * vx, 0f, maxSpeed * Time.deltaTime * vz);
                vec3.Set (maxSpeed * Time.deltaTime * check.x * slowdown, 0f, maxSpeed * Time.deltaTime * check.z * slowdown);
                inheritableVelocity -= vec3;
                transform.position += inheritableVelocity;
            }



            // Hard boundary: the ship is snapped back onto a 40-unit radius around the origin.
            check = transform.position;
            if (check.magnitude > 40f) {
                check = 40f * check.normalized;
                transform.position = check;
            }

            lastMoveX = maxSpeed * vx;
            lastMoveZ = maxSpeed * vz;

            va = Mathf.Atan2 (vx, vz) * Mathf.Rad2Deg;

            // With opposite lock the ship faces the camera's ground position and ignores heading
            // and roll; otherwise it turns to the velocity heading with the current bank.
            if (oppositeLock)
             {
                vec3 = cameraLogic.transform.position;
                vec3.Set(vec3.x, 0f, vec3.z);
                transform.LookAt(vec3);

            } else {
                transform.localRotation = Quaternion.Euler (0f, va, roll);
            }

            // Regeneration restores one HP per step only after the delay, plus 0.1 s, has passed
            // since the last hit, and each step takes 0.1 s back off lastDamaged, giving about ten
            // HP a second. It stops at the top of the current segment, e.g. 27 rises to 30 and no
            // further.
            lastFullShieldHP = Mathf.CeilToInt (health.GetHP () / 10f) * 10;
            if (health.GetHP () < lastFullShieldHP) {
                lastDamaged += Time.deltaTime;
                if (lastDamaged > shieldRegenDelay  && lastDamaged - .1f > shieldRegenDelay) {
                    lastDamaged -= .1f;
                    if (health.GetHP () != 10 * Mathf.FloorToInt ((float)(health.GetHP () / 10))) {
                        health.SetHP (health.GetHP () + 1);
                    }
                }
            }

            asteroidCollision += Time.deltaTime;
            gidrahCollision += Time.deltaTime;

            // Layer 9 contact is checked at most every 0.67 s with a 1-unit sphere; each hit deals
            // collisionDamage and leaves an effect within ±1 unit, destroyed after 5 s.
            if (gidrahCollision > minimumCollisionInterval) {
                gidrahCollision = 0f;
                if (Physics.CheckSphere (transform.position, 1f, (1 << 9))) {
                    DealDamage (collisionDamage, 0);
                    gidrahCollision = 0f;
                    float r = 1f;
                    Vector3 wherever = transform.position + new Vector3 (-r + (Random.value * 2 * r), -r + (Random.value * 2 * r), -r + (Random.value * 2 * r));
                    GameObject explosion = Instantiate (collisionEffectPrefab);
                    explosion.transform.position = wherever;
                    Destroy (explosion.gameObject, 5f);
                }
            }

            lastPos = transform.position;
            lastRot = transform.localRotation;

        // END SWEEP
        } else if (Phases.phase == Phases.PHASE_END_SWEEP) {
            // Exit sweep: the ship pitches from level flight to facing straight down over the
            // phase, and maxSpeed is reset to 1 so the later fly-out can build up from there.
            transform.localRotation = Quaternion.Lerp (Quaternion.Euler (0f, 0f, 0f), Quaternion.Euler (90f, 0f, 0f), Phases.phaseStep);
            maxSpeed = 1f;
            // Random spin of up to ±10° per second, fixed for the following exit phases.
            animationQuat = Quaternion.Euler (0f, 0f, (-10f + (Random.value * 20f)) * Time.deltaTime);

        // END ORIENT
        } else if (Phases.phase == Phases.PHASE_END_ORIENT) {
            okEndLevel = true;

            // Drops the ship while speeding up by 1 each second, spinning with animationQuat.
            transform.position += Vector3.down * Time.deltaTime * maxSpeed * 5f;
            maxSpeed += 1f * Time.deltaTime;
            transform.localRotation *= animationQuat;

        } else if (Phases.phase == Phases.PHASE_END_JUMP) {
            // Full pad vibration for the first tenth of the jump phase, then off.
            if (device != null) {
                if (Phases.phaseStep < 0.1) {
                    if (allowVibration) {
                        device.Vibrate (1f);
                    }
                } else {
                    device.Vibrate (0f);
                }
            }
            transform.position += Vector3.down * Time.deltaTime * maxSpeed * 5f;
            maxSpeed += 1f * Time.deltaTime;
            transform.localRotation *= animationQuat;

        // END PREP
        } else if (Phases.phase == Phases.PHASE_END_PREP) {
            // Turns the ship from its last heading back to level, eased across the phase.
            transform.localRotation = Quaternion.Slerp (Quaternion.Euler (0f, va, 0f), Quaternion.Euler (0f, 0f, 0f), Mathf.SmoothStep (0f, 1f, Phases.phaseStep));
            
        // END PAN
        } else if (Phases.phase == Phases.PHASE_END_PAN) {
            okEndLevel = true;
            // The pan accelerates forward up to maxSpeed² × 10 units per second by the end of the
            // phase.
            transform.position += transform.forward * Mathf.Lerp (0f, (maxSpeed * maxSpeed) * 10f, Phases.phaseStep) * Time.deltaTime;

        // END DISTANCE
        } else if (Phases.phase == Phases.PHASE_END_DISTANCE && Phases.phaseStep == 0) {
            // First frame of the distance shot: the ship is placed at the phase's stored pose with
            // a random sideways offset from −5 to +5, and its spin is stopped.
            transform.localRotation = Phases.PHASE_END_DISTANCE_Player_rotation;
            transform.position = Phases.PHASE_END_DISTANCE_Player_position + 5f * Vector3.left + 10f * Random.value * Vector3.right;
            animationQuat = Quaternion.identity;

        // END EXPLODE || END DISTANCE
        } else if (Phases.phase == Phases.PHASE_END_DISTANCE || Phases.phase == Phases.PHASE_END_EXPLODE) {
            // Afterwards, and during the explode phase, the ship keeps flying forward at maxSpeed
            // × 5.
            transform.position += transform.forward * Time.deltaTime * maxSpeed * 5f;
            transform.localRotation *= animationQuat;

        // END SCORE PLANET
        } else if (Phases.phase == Phases.PHASE_END_SCORE_PLANET) {
            // shoot forward
            transform.position += Vector3.forward * Time.deltaTime * maxSpeed * 5f;
            transform.localRotation *= animationQuat;
            maxSpeed += Time.deltaTime;

        // END SCORE SPACE
        } else if (Phases.phase == Phases.PHASE_END_SCORE_SPACE) {
            transform.position += Vector3.down * Time.deltaTime * maxSpeed * 5f;
            transform.localRotation *= animationQuat;
        }
    }

    /// <summary>
    /// Applies damage without feedback: no casual halving, no sounds, a lighter rumble and no
    /// invulnerability after losing a shield. It still counts for stats, flashes the overlay and
    /// resets regeneration. Returns true only when the hit kills.
    /// </summary>
    public bool SilentDamage(int dmg, int pen) {
        if (Phases.phase != Phases.PHASE_PLAY) {
            return false;
        }

        if (godmode) {
            return false;
        }

        if (invulnerability > 0f) {
            return false;
        }
        damageTakenThisPeriod += dmg;
        hitsTakenThisPeriod += 1;
        hitAlpha = Mathf.Max (0.5f, hitAlpha + 0.25f);
        lastDamaged = 0f;
        if (health.DealDamage (dmg, pen)) {
            Die ();
            return true;
        } else {
            Rumble (0.1f);
            return false;
        }
    }

    /// <summary>
    /// Main damage path. Hits outside play, in godmode or while invulnerable are ignored, and
    /// invulnerable ones play a throttled shield sound. Returns true only when Health reports the
    /// hit fatal, after Die has run.
    /// </summary>
    public bool DealDamage(int dmg, int pen) {
        if (Phases.phase != Phases.PHASE_PLAY) {
            return false;
        }

        if (godmode) {
            return false;
        }

        if (invulnerability > 0f) {
            if (shieldAudioCooldown == 0f) {
                shieldAudioCooldown = 0.1f;
                myAudio.PlayOneShot (shieldHitSound);
            }
            return false;
        }

        // Casual mode halves damage but never below 1, e.g. 5 becomes 2 and 1 stays 1.
        if (casual) {
            dmg = Mathf.Max (1, dmg/2);
        }

        damageTakenThisPeriod += dmg;
        hitsTakenThisPeriod += 1;
        // Segment count before the hit, compared afterwards to detect a shield dropping.
        int shield = Mathf.CeilToInt (health.GetHP () / 10f);


        hitAlpha = Mathf.Max (0.5f, hitAlpha + 0.25f);
        lastDamaged = 0f;
        if (health.DealDamage (dmg, pen)) {
            Die ();
            return true;
        } else {
            Rumble (0.25f);
            int rando = Random.Range (0, hitSounds.Length);
            myAudio.PlayOneShot (hitSounds [rando]);
            // Losing a segment grants 1 − HP/100 seconds of immunity, e.g. dropping from 21 to 18
            // HP gives 0.82 s, so weaker ships get longer protection.
            if (shield != Mathf.CeilToInt (health.GetHP () / 10f)) {
                invulnerability = 1f - (health.GetHP () / 100f);
                shieldDownsThisPeriod += 1;
            }
            return false;
        }
    }

    /// <summary>
    /// Handles death once: a second call in the dead phase returns at once. It records the end
    /// time, hides the hull, stops the jets, spawns the explosion, then sets the dead phase that
    /// Update plays out.
    /// </summary>
    public void Die() {        
        if (Phases.phase == Phases.PHASE_DEAD) {
            return;
        }

        RecordEndOfPlay ();

        InputDevice device = InputManager.ActiveDevice;

        if (allowVibration && !Crosshair.usingMouse) {
            device.Vibrate (1f);
        }

        GameObject orb = GameObject.Find ("OrbiterHub");
        if (orb != null) {
            Destroy (orb);
        }

        GameObject explosion = GameObject.Instantiate (playerDeathExplosion);
        explosion.transform.position = transform.position;
        Destroy (explosion.gameObject, 10f);

        transform.Find ("Box001").GetComponent<Renderer> ().enabled = false;
        transform.Find ("Jets_Left").GetComponent<ParticleSystem> ().Stop ();
        transform.Find ("Jets_Main").GetComponent<ParticleSystem> ().Stop ();
        transform.Find ("Jets_Right").GetComponent<ParticleSystem> ().Stop ();

        // Two seconds at full time scale, then slowing down, as the dead-phase branch of Update
        // computes.
        deadTick = 2f;



        

        Phases.SetPhase (Phases.PHASE_DEAD);
    }

    /// <summary>
    /// Sorts contacts by tag, then by layer. Planetoids, bullets, penetrators and asteroids deal
    /// damage, and anything on the pickup layer is collected and destroyed.
    /// </summary>
    void OnCollisionEnter(Collision c) {
        if (c.gameObject.CompareTag ("planetoid")) {
            DealDamage (5, 0);
        } else if (c.gameObject.CompareTag ("bullet")) {
            // The bullet's own Hit runs before its damage and armour penetration are applied.
            Bullet b = c.collider.GetComponent<Bullet> ();
            b.Hit ();
            DealDamage (b.GetDamage (), b.armorPenetration);
        } else if (c.gameObject.tag == "penetrator") {
            DealDamage (20, 100);
        } else if (c.gameObject.tag == "asteroid") {
            if (asteroidCollision > minimumCollisionInterval) {
                asteroidCollision = 0f;

                // Asteroid ram damage is (17 − 2.5 × level) × speed factor, with speed/4 clamped
                // to 1–3 and the result capped at 29, e.g. level 2 at speed 8 gives 12 × 2 = 24.
                // The asteroid always takes 1 damage back.
                int cd = Mathf.FloorToInt ((17f - 2.5f *c.transform.GetComponent<Asteroid>().level) * Mathf.Min (3f, Mathf.Max (1f, c.rigidbody.velocity.magnitude * 0.25f)));
                cd = Mathf.Min (29, cd);

                DealDamage (cd, 0);
            }
            c.gameObject.GetComponent<Asteroid> ().DealDamage (1, 0);
        } else if (c.gameObject.layer == LayerMask.NameToLayer ("pickup")) {
            pickupsThisPeriod += 1;
            if (c.gameObject.tag == "coin") {
                #region salvage
                if (Phases.gameMode == Phases.GAMEMODE_CAMPAIGN) {
                    // Salvage values by name prefix in the campaign; TinyCash doesn't start with
                    // "Cash", so each prefix matches separately.
                    if (c.gameObject.name.StartsWith ("Cash")) {
                        AwardSalvage (15);
                    } else if (c.gameObject.name.StartsWith ("TinyCash")) {
                        AwardSalvage (5);
                    } else if (c.gameObject.name.StartsWith ("BigCash")) {
                        AwardSalvage (50);
                    } else if (c.gameObject.name.StartsWith ("HugeCash")) {
                        AwardSalvage (100);
                    } else if (c.gameObject.name.StartsWith ("MassiveCash")) {
                        AwardSalvage (250);
                    } else if (c.gameObject.name.StartsWith ("TitanicCash")) {
                        AwardSalvage (500);
                    } else if (c.gameObject.name.StartsWith ("WarshipCash")) {
                        AwardSalvage (25);
                    }
                #endregion
                #region score
                } else if (Phases.gameMode == Phases.GAMEMODE_SURVIVAL) {
                    // In survival the same pickups give score instead; TinyCash and WarshipCash
                    // give nothing there.
                    if (c.gameObject.name.StartsWith ("Cash")) {
                        Score (1000);
                    } else if (c.gameObject.name.StartsWith ("BigCash")) {
                        Score (2500);
                    } else if (c.gameObject.name.StartsWith ("HugeCash")) {
                        Score (10000);
                    } else if (c.gameObject.name.StartsWith ("MassiveCash")) {
                        Score (25000);
                    } else if (c.gameObject.name.StartsWith ("TitanicCash")) {
                        Score (100000);
                    }
                }
                #endregion
                myAudio.PlayOneShot (collectSound);
            } else if (c.gameObject.tag == "health") {
                // A shield pickup adds ten HP, but from 81 upward it just sets 90 without counting
                // a shield gained, e.g. 75 becomes 85 and 85 becomes 90.
                int hp = health.GetHP ();
                if (hp >= 81) {
                    hp = 90;
                } else {
                    hp = hp + 10;
                    shieldUpsThisPeriod += 1;
                }
                health.SetHP (hp);
                myAudio.PlayOneShot (collectSound);
            } else if (c.gameObject.tag == "rampage") {
                rampageDuration += 10f;
                myAudio.PlayOneShot (collectSound);
            } else if (c.gameObject.tag == "buff_smarts") {
                // Perks save their flag at once, show the notification and banner, and remember
                // the key so UndoBuff can take it back.
                perksTaken += 1;
                Notification.Notify ("PERK INSTALLED", "\nUPGRADED\nSMARTBOMB POWER");
                SalvageTargetUI.label = "SMARTBOMB POWER ++";
                SalvageTargetUI.mode = SalvageTargetUI.MODE_ENTER;
                PlayerPrefs.SetInt ("buff_smartpower", 1);

                buffGained = "buff_smartpower";
                myAudio.PlayOneShot (buffSound);
            } else if (c.gameObject.tag == "buff_shields") {
                perksTaken += 1;
                Notification.Notify ("PERK INSTALLED", "\nUPGRADED\nSHIELD REGENERATION");
                SalvageTargetUI.label = "SHIELD REGEN ++";
                SalvageTargetUI.mode = SalvageTargetUI.MODE_ENTER;
                PlayerPrefs.SetInt ("buff_shieldrecharge", 1);

                buffGained = "buff_shieldrecharge";
                myAudio.PlayOneShot (buffSound);
            } else if (c.gameObject.tag == "buff_turbo") {
                perksTaken += 1;
                Notification.Notify ("PERK INSTALLED", "\nUPGRADED\nTURBO COOLDOWN");
                SalvageTargetUI.label = "TURBO COOLDOWN ++";
                SalvageTargetUI.mode = SalvageTargetUI.MODE_ENTER;
                PlayerPrefs.SetInt ("buff_turborecharge", 1);

                buffGained = "buff_turborecharge";
                // Halves the cooldown and sets the tick to one frame, so the running countdown
                // ends on the next frame.
                turboInterval *= 0.5f;
                turboTick = Time.deltaTime; 
                myAudio.PlayOneShot (buffSound);
            } else if (c.gameObject.tag == "buff_chaff") {
                perksTaken += 1;
                Notification.Notify ("PERK INSTALLED", "\nANTI-MISSILE\nCHAFF LAUNCHER");
                SalvageTargetUI.label = "CHAFF LAUNCHER";
                SalvageTargetUI.mode = SalvageTargetUI.MODE_ENTER;
                PlayerPrefs.SetInt ("buff_chaff", 1);

                buffGained = "buff_chaff";
                myAudio.PlayOneShot (buffSound);
                // Chaff and tailgun perks arm their weapon immediately with no initial delay.
                chaffPrefab = Camera.main.gameObject.GetComponent<PublicPrefabs> ().chaff;
                chaffLogic = chaffPrefab.GetComponent<Bullet> ();
                chaffDelay = 0f;
            } else if (c.gameObject.tag == "buff_tailgun") {
                perksTaken += 1;
                Notification.Notify ("PERK INSTALLED", "\nADDITIONAL WEAPON\nTAIL GUN");
                SalvageTargetUI.label = "TAIL GUN";
                SalvageTargetUI.mode = SalvageTargetUI.MODE_ENTER;
                PlayerPrefs.SetInt ("buff_tailgun", 1);

                buffGained = "buff_tailgun";
                myAudio.PlayOneShot (buffSound);
                tailgunPrefab = Camera.main.gameObject.GetComponent<PublicPrefabs> ().tailgun;
                tailgunLogic = tailgunPrefab.GetComponent<Bullet> ();
                tailgunDelay = 0f;
            }

            // The full-perk achievement counts once at least three of the five perk flags are
            // saved.
            if (PlayerPrefs.GetInt("buff_turborecharge", 0) + PlayerPrefs.GetInt("buff_smartpower", 0) + PlayerPrefs.GetInt ("buff_shieldrecharge", 0) + PlayerPrefs.GetInt ("buff_chaff", 0) + PlayerPrefs.GetInt ("buff_tailgun", 0) >= 3 && Cheevo.Progress (Cheevo.FULLPERKS)) {
                Cheevo.Notify (Cheevo.FULLPERKS);
            }
            #region particles
            GameObject explosion = Instantiate (collectEffect);
            explosion.transform.position = c.gameObject.transform.position;
            Destroy (explosion, 5f);


            Destroy (c.gameObject);
            #endregion
        }
    }

    /// <summary>
    /// Continued asteroid contact deals a flat 10 damage at most every 0.67 s, and the asteroid
    /// takes 1 damage back each contact frame.
    /// </summary>
    void OnCollisionStay (Collision c) {
        if (c.gameObject.tag == "asteroid") {
            if (asteroidCollision > minimumCollisionInterval) {
                asteroidCollision = 0f;
                int d = Mathf.FloorToInt (10f);
                d = Mathf.FloorToInt(Mathf.Min (29, d));

                DealDamage (d, 0);
            }
            c.gameObject.GetComponent<Asteroid> ().DealDamage (1, 0);
        }
    }

    /// <summary>
    /// Called each frame by a tractor source. Intensity is capped at 0.5 for both the pull and the
    /// rumble, and only a raw intensity above 0.5 counts toward the tractor achievement.
    /// </summary>
    public void Tractor(float intensity, Vector3 vector) {
        tractorIntensity = Mathf.Min (0.5f, intensity);
        Rumble (tractorIntensity);
        tractorVector = vector;
        if (intensity > 0.5f && Cheevo.Progress (Cheevo.TRACTOR)) {
            Cheevo.Notify (Cheevo.TRACTOR);
        }
    }
    /// <summary>
    /// Spawns one volley, either a fan of normal bullets or a single rampage bullet, and sets
    /// fireTick for the next volley. While the camera is staging, shots go straight along the
    /// ship's facing.
    /// </summary>
    void Fire(float fx, float fz) {
        if (cameraLogic.staging) {
            fx = transform.forward.x;
            fz = transform.forward.z;
        }

        float a = Mathf.Atan2 (fx, fz) * Mathf.Rad2Deg;
        float incr = 0f, dif = 0f;
        if (rampageDuration <= 0) {
            blasterAudio.PlayOneShot (blasterAudio.clip);
            // Fan spread: bullet i fires at a − incr + dif × i degrees, e.g. 3 bullets give −5, 0
            // and +5, and 4 give −9, −3, +3 and +9.
            switch (multifire) {
            case 1:
                incr = 0f;
                dif = 0f;
                break;
            case 2:
                incr = 3.5f;
                dif = 7f;
                break;
            case 3:
                incr = 5f;
                dif = 5f;
                break;
            case 4:
                incr = 9f;
                dif = 6f;
                break;
            }
        }

        int mf = rampageDuration <= 0 ? multifire : 1; 
        int i = -1;
        while ((i = i + 1) < mf) {
            float calcA = a - incr + (dif * i); 
            fx = Mathf.Sin (Mathf.Deg2Rad * calcA);
            fz = Mathf.Cos (Mathf.Deg2Rad * calcA);
            GameObject newBullet;

            if (rampageDuration > 0) {
                newBullet = GameObject.Instantiate (rampagePrefab);
            } else {
                newBullet = GameObject.Instantiate (bulletPrefab);
            }

            newBullet.transform.position = transform.position;
            newBullet.transform.parent = bulletParent;
            newBullet.transform.localRotation = transform.localRotation;
            if (rampageDuration <= 0) {
                newBullet.GetComponent<Bullet> ().SetBonusDamage (damageBoost);
                newBullet.GetComponent<Bullet> ().SetTexture (bulletMaterial);
            } else {
                // Rampage bullets have their damage written directly instead of getting the power
                // bonus and shared texture.
                newBullet.GetComponent<Bullet> ().damage = rampageDamage;
            }
            // Adding the ship's displacement skews and lengthens the fire vector before
            // Bullet.Fire receives it.
            if(bulletsInheritPlayerVelocity) {
                newBullet.GetComponent<Bullet>().Fire(fx + inheritableVelocity.x, fz + inheritableVelocity.z);
            } else {
                newBullet.GetComponent<Bullet>().Fire(fx, fz);
            }

            if (rampageDuration <= 0) {
                fireDelay = bulletLogic.baseFireTime;
            } else {
                fireDelay = rampageLogic.baseFireTime;
            }
            // Only the first bullet of a volley plays its own sound.
            if (i == 0) newBullet.GetComponent<AudioSource>().Play ();
        }
        if (rampageDuration <= 0) {
            // The next volley waits the base delay minus rateOfFire, e.g. 0.2 s and rate level 2
            // give 0.155 s; rampage uses its own base time without the reduction.
            fireTick = fireDelay - rateOfFire;
        } else {
            fireTick = rampageLogic.baseFireTime;
        }
        // Restarting the flash makes every shot replay it from the beginning.
        muzzleFlash.Stop ();
        muzzleFlash.Play ();
    }

    public int GetHP () { return health.GetHP (); }
    public int GetArmor () { return health.GetArmor (); }
    public int GetSalvage () { return salvage; }
    public int GetSalvageThisPeriod () { return salvageThisPeriod; }

    /// <summary>
    /// Adds to both the run and the period score unless drops are stopped for the home stretch.
    /// </summary>
    public void Score (int n) { 
        if (!Phases.noMoreDrops) { // LEADERBOARD HACK
            score += n; 
            scoreThisPeriod += n;
        }
    }
    public int GetScore () { return score; }
    public int GetScoreThisPeriod () { return scoreThisPeriod; }
    public int GetKills () { return kills; }
    public int GetKillsThisPeriod () { return killsThisPeriod; }
    public int GetAsteroids () { return asteroids; }
    public int GetAsteroidsThisPeriod () { return asteroidsThisPeriod; }
    public int GetPIckupsThisPeriod () { return pickupsThisPeriod; }

    /// <summary>
    /// Starts a new stats period: clears per-level counters, the static damage tallies and
    /// unfinished salvage achievement progress.
    /// </summary>
    public void ResetScorePeriod () { 
        scoreThisPeriod = 0;
        killsThisPeriod = 0;
        asteroidsThisPeriod = 0;
        pickupsThisPeriod = 0;
        salvageThisPeriod = 0;
        damageTakenThisPeriod = 0;
        hitsTakenThisPeriod = 0;
        shieldUpsThisPeriod = 0;
        shieldDownsThisPeriod = 0;

        Gidrah.damageReceived = 0;
        Asteroid.damageReceived = 0;
        primaryDamageDealt = 0;
        secondaryDamageDealt = 0;

        // clear 1000
        Cheevo.ClearIncompleteProgress (Cheevo.SALVAGE1000);
        // clear 5000
        Cheevo.ClearIncompleteProgress (Cheevo.SALVAGE5000);
        // clear 10000
        Cheevo.ClearIncompleteProgress (Cheevo.SALVAGE10000);
    }

    /// <summary>
    /// Each kill advances all three kill achievements, and each one notifies when Progress reports
    /// it done.
    /// </summary>
    public void AwardKill () { 
        kills++;
        killsThisPeriod++;
        if (Cheevo.Progress (Cheevo.KILL100)) {
            Cheevo.Notify (Cheevo.KILL100);
        }
        if (Cheevo.Progress (Cheevo.KILL1000)) {
            Cheevo.Notify (Cheevo.KILL1000);
        }
        if (Cheevo.Progress (Cheevo.KILL10000)) {
            Cheevo.Notify (Cheevo.KILL10000);
        }
    }

    /// <summary>
    /// A planetoid counts as an asteroid and also scores 100.
    /// </summary>
    public void AwardPlanetoid () { 
        AwardAsteroid ();
        Score (100); 
    }
    public void AwardAsteroid () { 
        asteroids++;
        asteroidsThisPeriod++;
        if (Cheevo.Progress (Cheevo.BREAK100)) {
            Cheevo.Notify (Cheevo.BREAK100);
        }
        if (Cheevo.Progress (Cheevo.BREAK1000)) {
            Cheevo.Notify (Cheevo.BREAK1000);
        }
        if (Cheevo.Progress (Cheevo.BREAK10000)) {
            Cheevo.Notify (Cheevo.BREAK10000);
        }
    }

    /// <summary>
    /// Casual doubles salvage. On campaign asteroid levels, reaching the target once pays a bonus
    /// of 1000 per level, e.g. 4000 on level 4; reaching half the target first shows a halfway
    /// banner.
    /// </summary>
    public void AwardSalvage (int amt) { 
        if (casual) {
            amt *= 2;
        }
        salvage += amt; 
        salvageThisPeriod += amt;
        if (Cheevo.Progress (Cheevo.SALVAGE1000, amt)) {
            Cheevo.Notify (Cheevo.SALVAGE1000);
        }
        if (Cheevo.Progress (Cheevo.SALVAGE5000, amt)) {
            Cheevo.Notify (Cheevo.SALVAGE5000);
        }
        if (Cheevo.Progress (Cheevo.SALVAGE10000, amt)) {
            Cheevo.Notify (Cheevo.SALVAGE10000);
        }
        if (Phases.gameMode == Phases.GAMEMODE_CAMPAIGN && Phases.levelType == Phases.LEVEL_TYPE_ASTEROIDS) {
            if (salvageThisPeriod >= salvageTarget && !metSalvageTarget) {
                metSalvageTarget = true;

                int bonusamt = Phases.current_level * 1000;
                SalvageTargetUI.label = "GATHERED " + salvageTarget;
                SalvageTargetUI.mode = SalvageTargetUI.MODE_ENTER;

                BonusUI.Enact(bonusamt.ToString(), "SCORE BONUS!");

                score = score + bonusamt;
            } else if (salvageThisPeriod >= salvageTarget * 0.5 && !met50SalvageTarget) {
                SalvageTargetUI.label = "HALF WAY TO BONUS!";
                SalvageTargetUI.mode = SalvageTargetUI.MODE_ENTER;
                met50SalvageTarget = true;
            }
        }
    }

    /// <summary>
    /// Finishes a won level: commits stats, saves shields with at least one, smarts and totals,
    /// grants continues, then loads the shop, or the casual ending after level 10.
    /// </summary>
    public void EndLevel() {
        cameraLogic.SetAlertText ("...LOADING...");
        CommitLevelStats (true);

        // Shields saved as rounded-up segments, e.g. 21 HP saves 3 and 0 HP still saves 1.
        int shield = Mathf.CeilToInt (health.GetHP () / 10f);
        if (shield < 1) {
            shield = 1;
        }

        // Casual runs gain ten continues per cleared level, normal runs gain one, and hardcore
        // runs gain none.
        if (PlayerPrefs.GetInt ("casual", 0) == 1) {
            PlayerPrefs.SetInt ("continues", PlayerPrefs.GetInt ("continues", 0) + 10);
        } else if (PlayerPrefs.GetInt ("hardcore", 0) == 0) {
            PlayerPrefs.SetInt ("continues", PlayerPrefs.GetInt ("continues", 0) + 1);
        }
        PlayerPrefs.SetInt ("current_shields", shield);
        PlayerPrefs.SetInt ("current_smarts", smarts);
        PlayerPrefs.SetInt ("current_score", score);
        PlayerPrefs.SetInt ("current_asteroids", asteroids);
        PlayerPrefs.SetInt ("current_kills", kills);
        PlayerPrefs.SetInt ("current_salvage", salvage);

        if (PlayerPrefs.GetInt ("casual", 0) == 1 && Phases.current_level == 10) {
            if (!leavingScene) {
                leavingScene = true;
                Application.LoadLevel ("casual");
            }
        } else if (!leavingScene) {
            leavingScene = true;
            Application.LoadLevel ("shop");
        }
    }

    public int GetSmarts () {
        return smarts;
    }

    /// <summary>
    /// Called after the death countdown. Campaign offers a continue while any remain and otherwise
    /// saves the game-over state; survival saves score and stage; duel only offers a continue.
    /// </summary>
    public void EndGame() {
        InputDevice device = InputManager.ActiveDevice;
        device.Vibrate (0f);

        // Stats are committed only on the first call, before any continue has been offered.
        if (!continueOffer && Phases.gameMode == Phases.GAMEMODE_CAMPAIGN) {
            CommitLevelStats (false);
        }

        if (Phases.gameMode == Phases.GAMEMODE_CAMPAIGN) {
            if (PlayerPrefs.GetInt ("continues", 0) > 0) {
                continueOffer = true;
                cameraLogic.OfferContinue ();
            } else {
                Debug.Log ("End Game");
                PlayerPrefs.SetInt ("continues", 0);
                PlayerPrefs.SetInt ("gameover", 2);
                PlayerPrefs.Save();
                Time.timeScale = 1f;
                GameOver ();
            }
        } else if (Phases.gameMode == Phases.GAMEMODE_SURVIVAL) {
            PlayerPrefs.SetInt ("current_score", score);
            PlayerPrefs.SetInt ("current_level", SurvivalMode.survivalStage);
            PlayerPrefs.SetInt ("current_kills", kills);
            PlayerPrefs.SetInt ("gameover", 2);
            Debug.Log ("Survival End Game");
            Time.timeScale = 1f;
            GameOver ();
        } else if (Phases.gameMode == Phases.GAMEMODE_DUEL) {
            if (!continueOffer) {
                continueOffer = true;
                cameraLogic.OfferContinue();
            }
        }
    }

    /// <summary>
    /// Loads the title loader additively at most once. Duel resets the gameover flag, and other
    /// modes save score, kills and asteroids first.
    /// </summary>
    public void GameOver() {
        if (!leavingScene) {
            leavingScene = true;

            if (Phases.gameMode == Phases.GAMEMODE_DUEL) {
                PlayerPrefs.SetInt ("gameover", 0);
            } else {
                PlayerPrefs.SetInt ("current_score", score);
                PlayerPrefs.SetInt ("current_kills", kills);
                PlayerPrefs.SetInt ("current_asteroids", asteroids);
                PlayerPrefs.Save ();
            }
            Debug.Log ("Loading TITLE. Gameover=" + PlayerPrefs.GetInt ("gameover", -1) + " , Continues=" + PlayerPrefs.GetInt ("continues", -1));
            Application.LoadLevelAdditive ("loadtitle");
        }
    }

    /// <summary>
    /// Returns a flat unit direction from g to where the ship is predicted to be for a shot of
    /// speed vel. Inside a registered glare the target is instead scattered up to ±3 units.
    /// </summary>
    public Vector3 GetFiringSolution (Vector3 g, float vel) {
        // if the player just fired, their destination is probably not where they're going.
        // we should take into account the direction they're currently facing also
        pos = transform.position;

        if (glareOn && Vector3.Distance (transform.position, glareCenter) < glareRadius) {
            pos.Set (pos.x - 3f + (Random.value * 6f), 0f, pos.z - 3f + (Random.value * 6f));
        } else {
            float d, dist, t;
            // The lead is weakened past 25 units from the centre, e.g. 27.5 units gives a factor
            // of 0.5, because the centre pull cancels part of the motion there.
            float slowdown = 1 - Mathf.Min (1f, Mathf.Max (0f, pos.magnitude - 25) / 5);
            float dx = lastMoveX * slowdown;
            float dz = lastMoveZ * slowdown;
            vec3.Set (dx, 0f, dz);
            d = Vector3.Distance (pos,  g);
            t = d / vel;
            pos = pos + vec3 * t;

            // When a random roll scaled by difficulty reaches 0.5, the lead is recomputed from the
            // longer led distance, still measured from the current position.
            float rnd = Random.value * Phases.difficulty;
            if (rnd >= 0.5f) {
                // a little bit extra effort is expended to calculate the half-chance that the player 
                // is still where they are heading
                d = Vector3.Distance (pos,  g); // new distance, farther away with our lead
                t = d / vel; // new time calculated with greater distance
                pos = transform.position + vec3 * t;
            }
        }

        vec3.Set (pos.x - g.x, 0f, pos.z - g.z);
        vec3.Normalize ();
        return vec3;
    }

    public float GetTurboLength () { return turboLength; }
    public float GetTurboTick () { return turboTick; }
    public float GetTurboInterval () { return turboInterval; }
    public bool GetTurboActive () { return turboActive; }
    /// <summary>
    /// Meter fill: the fraction of the burst left while active, otherwise the fraction of the
    /// cooldown left, so 0 means turbo is ready.
    /// </summary>
    public float GetTurboMeter() {
        if (turboActive) {
            return turboTick / turboLength;
        } else {
            return turboTick / turboInterval;
        }
    }
    public bool GetFiring () { return firing; }

    public float GetRampageDuration () { return rampageDuration; }


    /// <summary>
    /// Keeps only the first reported target until the next play frame consumes it.
    /// </summary>
    public void FireBeamWeapon (Transform target) {
        if (beamWeaponReturnStrike == null) {
            beamWeaponReturnStrike = target;
        }
    }

    /// <summary>
    /// Gathers the period counters, the saved upgrade levels and the elapsed play time and sends
    /// them to Hiscores. When stats are disallowed it logs a warning and still commits.
    /// </summary>
    void CommitLevelStats (bool won) {
        if (PlayerPrefs.GetInt ("allow_stats", 0) != 1) {
            Debug.Log ("STAT LOGGING DISABLED DUE TO CHEAT USAGE!");
        }
        int lvl = PlayerPrefs.GetInt ("current_level", 0);
        int ow = won ? 1 : 0;
        int damageDealt = Gidrah.damageReceived + Asteroid.damageReceived;
        // Play time is the end time minus the level start minus paused time, truncated to whole
        // seconds.
        long ltime = (long) (playEndTime - PlayerCamera.playStartTime - PauseMode.onPauseTime);
        int r = PlayerPrefs.GetInt ("current_rate", 0);
        int mf = PlayerPrefs.GetInt ("current_multifire", 0);
        int s = PlayerPrefs.GetInt ("current_speed", 0);
        int sl = PlayerPrefs.GetInt ("current_slurp", 0);
        int p = PlayerPrefs.GetInt ("current_power", 0);
        int a = PlayerPrefs.GetInt ("current_armor", 0);
        Hiscores.CommitLevelStats (
            gameidx, 
            lvl, 
            scoreThisPeriod, 
            killsThisPeriod, 
            asteroidsThisPeriod, 
            pickupsThisPeriod, 
            salvageThisPeriod, 
            hitsTakenThisPeriod, 
            damageTakenThisPeriod, 
            shieldDownsThisPeriod, 
            shieldUpsThisPeriod, 
            damageDealt, 
            ltime, 
            r,
            mf,
            s,
            sl,
            p,
            a,
            initShields,
            initSmarts,
            smartsUsed,
            perksTaken,
            initSecondary,
            primaryDamageDealt,
            secondaryDamageDealt,
            ow
                );
    }

    /// <summary>
    /// Vibrates the pad for r seconds when vibration is allowed and the mouse isn't in use; camera
    /// shake grows by r in every case, up to its maximum.
    /// </summary>
    public void Rumble(float r) {
        if (allowVibration && !Crosshair.usingMouse) {
            InputManager.ActiveDevice.Vibrate (r); 
            rumbleTick = r;
        }
        PlayerCamera.shake = Mathf.Min (PlayerCamera.maxShake, PlayerCamera.shake + r);
    }

    /// <summary>
    /// Taken from real time, so time-scale changes don't affect the recorded duration.
    /// </summary>
    public void RecordEndOfPlay () { playEndTime = Time.realtimeSinceStartup; }


    /// <summary>
    /// Direction keys accept WASD and the arrow keys and report held state every frame.
    /// </summary>
    bool IsLeftPressed() {
        return Input.GetKey (KeyCode.A) | Input.GetKey (KeyCode.LeftArrow);
    }

    bool IsRightPressed() {
        return Input.GetKey (KeyCode.D) | Input.GetKey (KeyCode.RightArrow);
    }

    bool IsUpPressed() {
        return Input.GetKey (KeyCode.W) | Input.GetKey (KeyCode.UpArrow);
    }

    bool IsDownPressed() {
        return Input.GetKey (KeyCode.S) | Input.GetKey (KeyCode.DownArrow);
    }

    /// <summary>
    /// Smart bomb input fires on key-down presses, or whenever either pad trigger reads as pressed;
    /// the 3 s cooldown prevents repeats.
    /// </summary>
    bool IsSmartPressed() {
        return (Input.GetKeyDown (KeyCode.Space) | Input.GetKeyDown (KeyCode.Keypad0) | Input.GetKeyDown (KeyCode.KeypadEnter) 
                | (InputManager.ActiveDevice != null && (InputManager.ActiveDevice.LeftTrigger || InputManager.ActiveDevice.RightTrigger))
        );
    }
    /// <summary>
    /// Jump accepts pad Action1, either Shift key or Return.
    /// </summary>
    bool IsJumpPressed(){
        return InputManager.ActiveDevice.Action1 | Input.GetKeyDown(KeyCode.LeftShift) | Input.GetKeyDown(KeyCode.RightShift) | Input.GetKeyDown(KeyCode.Return);
    }

    public void SetRampageDamage(int d) { rampageDamage = d; }

    /// <summary>
    /// Clears only the most recently collected perk flag; earlier perks from this level stay saved.
    /// </summary>
    public void UndoBuff() {
        if (buffGained != null) {
            PlayerPrefs.SetInt (
                buffGained, 0
            );
        }
    }

    /// <summary>
    /// Records a glare area for GetFiringSolution and draws magenta debug lines around it for 30
    /// seconds.
    /// </summary>
    public void RegisterGlare(Vector3 c, float r) {
        glareOn = true;
        glareCenter = c;
        glareRadius = r;

        Debug.DrawLine (glareCenter + glareRadius * Vector3.left, glareCenter + glareRadius * .77f * Vector3.forward, Color.magenta, 30f);
        Debug.DrawLine (glareCenter + glareRadius * Vector3.left, glareCenter + glareRadius * Vector3.forward, Color.magenta, 30f);
        Debug.DrawLine (glareCenter + glareRadius * Vector3.left, glareCenter + glareRadius * Vector3.back, Color.magenta, 30f);
        Debug.DrawLine (glareCenter + glareRadius * Vector3.right, glareCenter + glareRadius * Vector3.forward, Color.magenta, 30f);
        Debug.DrawLine (glareCenter + glareRadius * Vector3.right, glareCenter + glareRadius * Vector3.back, Color.magenta, 30f);
    }
}
