/*
 * Plays background music as a persistent singleton. Start reads track entries from a playlist XML
 * resource and finds three audio sources. LateUpdate maps the current game phase to a mode, fades
 * the title, shop and main sources toward that mode's targets, and scales them by the player's
 * music volume setting. Death fades the whole audio listener out and later back in. The main clip
 * is picked by game mode whenever that source rises from silence.
 */
using UnityEngine;
using System;
using System.IO;
using System.Xml;

public class Music : MonoBehaviour {
  protected void Awake() {
    instance = this;
    DontDestroyOnLoad(gameObject);
  }

  /// <summary>
  /// Fills the singleton in the editor when Awake has not run yet.
  /// </summary>
  protected void OnValidate() {
    if(instance == null) {
      instance = this;
    }
  }

  public static Music Instance {
    get {
      return instance;
    }
  }

  private static Music instance = null;

  private const int TITLE = 1;
  private const int SHOP = 2;
  private const int GAME = 3;
  private const int DEAD = 4;

  private float masterVolume;
  private XmlNodeList playlist;

  private AudioSource mainMusic;
  private AudioSource shopMusic;
  private AudioSource titleMusic;

  private int trackIndex = -1;
  private int mode = TITLE;
  private int lastMode = TITLE;
  private float lerp;
  private float titleTarget;
  private float shopTarget;
  private float mainTarget;
  private float recoveryTarget;
  private bool firstTimeUp = true;
  private bool stopTitle;
  private bool stopMain;
  private bool wasDead;
  private float musicVolume;
  private float mainVolume;
  private float shopVolume;
  private float titleVolume;

  void Start() {
    TextAsset source = (TextAsset) Resources.Load("playlist");
    XmlReader r = XmlReader.Create(new StringReader(source.text));
    XmlDocument playlistXmlDocument = new XmlDocument();
    playlistXmlDocument.Load(r);
    // Each track element must carry a file attribute naming a clip under Resources/Music.
    playlist = playlistXmlDocument.GetElementsByTagName("track");

    mainMusic = GetComponent<AudioSource>();
    shopMusic = transform.FindChild("ShopMusic").GetComponent<AudioSource>();
    titleMusic = transform.FindChild("TitleMusic").GetComponent<AudioSource>();
  }

  void OnApplicationPause(bool status) {
    AudioListener.pause = status;
  }

  void LateUpdate() {
    if(Phases.phase == Phases.PHASE_STARTUP) {
      return;
    }

    if(firstTimeUp) {
      titleMusic.Play();
      firstTimeUp = false;
      mode = TITLE;
    }

    // Handle death and resume faders
    if(Phases.phase == Phases.PHASE_DEAD) {
      masterVolume = PlayerPrefs.GetFloat("mastervolume",0);
      // Fades the global listener volume to zero at one unit per second for as long as the dead
      // phase lasts.
      AudioListener.volume = Mathf.MoveTowards(AudioListener.volume,0,Time.deltaTime);
      wasDead = true;
    }
    else if (wasDead) {
      // For one second after leaving the dead phase, global volume moves at one unit per second
      // toward half the stored master volume. Recovery then ends and the value is left as it is.
      recoveryTarget += Time.deltaTime;
      masterVolume = PlayerPrefs.GetFloat("mastervolume",0);
      AudioListener.volume = Mathf.MoveTowards(AudioListener.volume,masterVolume*0.5f,Time.deltaTime);
      if(recoveryTarget >= 1f) {
        wasDead = false;
        recoveryTarget = 0;
      }
    }

    // Diagnostic change track
    musicVolume = PlayerPrefs.GetFloat("musicvolume", 0.75f);
    // Backspace skips to the next playlist track whatever the mode.
    if(Input.GetKeyDown(KeyCode.Backspace)) {
      NextTrack();
    }

    if (Phases.phase == Phases.PHASE_TITLE) {
      mode = TITLE;
    }
    else if (Phases.phase == Phases.PHASE_SHOP) {
      mode = SHOP;
    }
    else if (Phases.phase == Phases.PHASE_DEAD) {
      mode = DEAD;
    }
    else {
      mode = GAME;
    }
    // Each mode sets exactly one target to 1, except DEAD, where all three fade out.
    switch(mode) {
      case TITLE: titleTarget = 1f; shopTarget = 0; mainTarget = 0; break;
      case SHOP: titleTarget = 0; shopTarget = 1f; mainTarget = 0; break;
      case GAME: titleTarget = 0; shopTarget = 0; mainTarget = 1f; break;
      case DEAD: titleTarget = 0; shopTarget = 0; mainTarget = 0; break;
    }

    // Each source ramps at one unit per second between 0 and 1. Playback starts only when the
    // volume rises from exactly zero and stops once it falls back to zero, so a full crossfade
    // takes one second.
    if(shopVolume < shopTarget) {
      if(shopVolume == 0) {
        shopMusic.Play();
      }
      shopVolume = Mathf.Min(1,shopVolume+Time.deltaTime);
    }
    else if (shopVolume > shopTarget) {
      shopVolume = Mathf.Max(0,shopVolume-Time.deltaTime);
      if(shopVolume == 0) {
        shopMusic.Stop();
      }
    }
    if(titleVolume < titleTarget) {
      if(titleVolume == 0) {
        titleMusic.Play();
      }
      titleVolume = Mathf.Min(1,titleVolume+Time.deltaTime);
    }
    else if (titleVolume > titleTarget) {
      titleVolume = Mathf.Max(0,titleVolume-Time.deltaTime);
      if(titleVolume == 0) {
        titleMusic.Stop();
      }
    }
    // A new main clip is chosen only when the source rises from silence. Campaign uses the level
    // index, duel and avoider use fixed clips, and other modes take a random playlist entry.
    if(mainVolume < mainTarget) {
      if(mainVolume == 0) {
        if(Phases.gameMode == Phases.GAMEMODE_CAMPAIGN) {
          IndexTrack();
        }
        else if(Phases.gameMode == Phases.GAMEMODE_DUEL) {
          DuelTrack();
        }
        else if(Phases.gameMode == Phases.GAMEMODE_AVOIDER) {
          AvoiderTrack();
        }
        else {
          RandomTrack();
        }
        mainMusic.Play();
      }
      mainVolume = Mathf.Min(1,mainVolume+Time.deltaTime);
    }
    else if (mainVolume > mainTarget) {
      mainVolume = Mathf.Max(0,mainVolume-Time.deltaTime);
      if(mainVolume == 0) {
        mainMusic.Stop();
      }
    }
    mainMusic.volume = mainVolume * musicVolume;
    shopMusic.volume = shopVolume * musicVolume;
    titleMusic.volume = titleVolume * musicVolume;
    transform.position = Camera.main.transform.position;
  }

  public void FirstTrack() {
    // Setting the index to -1 makes NextTrack advance to the first entry.
    trackIndex = -1;
    NextTrack();
  }

  public void IndexTrack() {
    // Wraps the stored level into the playlist, e.g. level 7 with 5 tracks gives index 1, and
    // level 1 gives 0.
    trackIndex = (int)Mathf.Repeat(PlayerPrefs.GetInt("current_level",1)-1,
      playlist.Count);
    Debug.Log("MUSIC: " + trackIndex + " / " + playlist.Count);
      string fileName = playlist.Item(trackIndex).Attributes.GetNamedItem("file").InnerXml;
      Debug.Log("MUSIC: " + trackIndex + ": " + fileName);
      mainMusic.Stop();
      AudioClip tune = (AudioClip) Resources.Load("Music/" + fileName);
      mainMusic.clip = tune;
      mainMusic.Play();
  }

  public void DuelTrack() {
    mainMusic.Stop();
    AudioClip tuneDuel = (AudioClip) Resources.Load("Music/duel");
    mainMusic.clip = tuneDuel;
    mainMusic.Play();
    print("Duel music: " + mainMusic.clip.ToString());
  }

  public void AvoiderTrack() {
    mainMusic.Stop();
    AudioClip tuneAvoider = (AudioClip) Resources.Load("Music/avoider");
    mainMusic.clip = tuneAvoider;
    mainMusic.Play();
  }

  public void RandomTrack() {
    // Random.value can be exactly 1, which gives playlist.Count, and Repeat wraps that back to 0.
    trackIndex = (int)Mathf.Repeat(
      UnityEngine.Random.value*playlist.Count,
      playlist.Count);
      string fileName = playlist.Item(trackIndex).Attributes.GetNamedItem("file").InnerXml;
      mainMusic.Stop();
      AudioClip tune = (AudioClip) Resources.Load("Music/" + fileName);
      mainMusic.clip = tune;
      mainMusic.Play();
  }

  public void NextTrack() {
    trackIndex++;
    if(trackIndex >= playlist.Count) trackIndex = 0;
      string fileName = playlist.Item(trackIndex).Attributes.GetNamedItem("file").InnerXml;
      mainMusic.Stop();
      AudioClip tune = (AudioClip) Resources.Load("Music/" + fileName);
      mainMusic.clip = tune;
      mainMusic.Play();
  }
}
