/*
 * Runs the boot scene. It loads level data and the local config into PlayerPrefs, then fills a
 * progress bar while a news text and three remote hiscore tables are fetched. Update polls the
 * news request: on success it shows the text and starts the hiscore coroutine, and on an error or
 * a 15-second timeout it marks offline mode and completes the third share at once. The bar's fill
 * is the mean of progress1..3. Once all three reach 1, the fetched hiscore XML replaces the local
 * tables and the game moves to the "pilot" or "title" scene.
 */
using UnityEngine;
using System.Collections;
using System.Xml;
using System.IO;

public class Startup : MonoBehaviour
{
    public GameObject precacheWave;

    /// <summary>
    /// Progress bar transform, rescaled and moved every frame in Update.
    /// </summary>
    Transform bar;
    /// <summary>
    /// Each value runs from 0 to 1 and the bar shows their mean. The scene leaves only when that
    /// mean is exactly 1, which the Mathf.Min clamping and the final assignments make reachable.
    /// </summary>
    float progress1, progress2, progress3;
    XmlNodeList levels;
    GameObject[] spawners;
    int c, d, e;
    bool offline = false;

    /// <summary>
    /// Raw XML bodies of the three remote tables. Each stays null if its download times out or
    /// never starts, and ParseHiscores then keeps the local scores.
    /// </summary>
    string hiscore1XML, hiscore2XML, hiscore3XML;

    /// <summary>
    /// Pending news request. It is set to null once handled so Update stops polling it, but it is
    /// replaced rather than cleared when a reply is rejected.
    /// </summary>
    WWW newsFeed;
    /// <summary>
    /// Seconds accumulated since the first Update. It is never reset, so a re-sent news request
    /// shares the same 15-second budget.
    /// </summary>
    float netPanic;
    float NET_PANIC_TIME = 15f;

    void Awake()
    {
        Debug.Log("Heckabomb Startup");

    }
    // Use this for initialization
    void Start()
    {
        string dataPath = GetDataPath();
        newsFeed = new WWW("http://game.example/heckabomb.txt");

        Hiscores.Setup();

        // A stored "gameover" value of 2 is turned into 1; any other value is left as it is.
        if (PlayerPrefs.GetInt("gameover", 0) == 2)
            PlayerPrefs.SetInt("gameover", 1);

        Phases.SetPhase(Phases.PHASE_STARTUP);

        // The scene must contain an object named "ProgressBar"; otherwise Find returns null and
        // this line throws.
        bar = GameObject.Find("ProgressBar").transform;

        // Reads the "levels" TextAsset from Resources and keeps every level element.
        TextAsset txt = Resources.Load("levels") as TextAsset;

        XmlReader xmlReader = XmlReader.Create(new StringReader(txt.text));
        XmlDocument doc = new XmlDocument();
        doc.Load(xmlReader);
        levels = doc.GetElementsByTagName("level");

        spawners = precacheWave.GetComponent<Wave>().spawners;

        // Runs before the coroutines start, so the PlayerPrefs keys it writes exist before any
        // later scene reads them.
        LoadConfigFile();

        Debug.Log("Early init done");

        // The coroutines are started by name, so these strings must match the method names
        // exactly.
        StartCoroutine("VerifyWaveData");
        StartCoroutine("PrecacheTextures");
    }

    // Update is called once per frame
    void Update()
    {
        netPanic += Time.deltaTime;
        if (newsFeed != null)
        {
            // The request is resolved when it finishes or when the timeout passes, whichever comes
            // first.
            if (netPanic > NET_PANIC_TIME || newsFeed.isDone)
            {
                // A timeout counts as failure even if the request has completed. Offline mode
                // skips the hiscore download and sets progress3 to 1 so the bar can still fill.
                if (netPanic > NET_PANIC_TIME || newsFeed.error != null)
                {
                    offline = true;
                    GameObject.Find("TeaseText").GetComponent<TextMesh>().text = "Follow @TalmerexUK for news and offers";
                    progress3 = 1f;
                    if (netPanic > NET_PANIC_TIME)
                        Debug.Log("News was down (request timed out). Flagged offline mode");
                    else if (newsFeed.error != null)
                        Debug.Log("News was down (error response received). Flagged offline mode");
                    else
                        Debug.Log("News was down (unknown cause). Flagged offline mode");
                }
                else
                {

                    string s = newsFeed.text;
                    Debug.Log(s);
                    if (s != null)
                    {
                        // A reply containing "<script" is not shown. The request is re-sent and
                        // this frame returns early, leaving newsFeed non-null so later frames poll
                        // the new request.
                        if (s.Contains("<script"))
                        {
                            newsFeed = new WWW("http://game.example/heckabomb.txt");
                            return;
                        }
                        else
                        {
                            // The reply is shown verbatim. A null text skips this step but still
                            // goes on to the hiscore fetch.
                            GameObject.Find("TeaseText").GetComponent<TextMesh>().text = s;
                        }
                    }
                    Debug.Log("Got News");
                    // Hiscores are fetched only after the news request succeeds, so in offline
                    // mode all three hiscore strings stay null.
                    StartCoroutine("UpdateHiscores");
                }
                newsFeed = null;
            }
        }
        // Scale x is 8 * phase and position x is -4 * (1 - phase), so a unit-wide centred mesh
        // keeps its left edge at -4. For example, progress values 1, 1 and 0.25 give phase 0.75,
        // scale 6 and position -1, so the bar spans -4 to 2.
        float phase = (progress1 + progress2 + progress3) / 3;
        bar.localScale = new Vector3(8f * phase, 0.2f, 1f);
        bar.localPosition = new Vector3(-4f * (1f - phase), 0f, -0.1f);

        // An exact comparison works here because each progress value is clamped to, or assigned,
        // exactly 1.
        if (phase == 1f)
        {
            // Called in the same frame as the scene load below, so it runs only once.
            ParseHiscores();

            // Needs an object named "Steam" with a SteamKit. An empty stored pilot name sends the
            // player to the "pilot" scene; any other name goes straight to "title".
            if (string.Empty.Equals(GameObject.Find("Steam").GetComponent<SteamKit>().GetPilotName() ))
            {
                Application.LoadLevel("pilot");
            }
            else
            {
                Application.LoadLevel("title");
            }
        }
        
    }

    /// <summary>
    /// Advances progress1 at 2 per second and does no other work, so it reaches 1 after about half
    /// a second. PrecacheTextures does the same for progress2.
    /// </summary>
    IEnumerator VerifyWaveData()
    {
        while (progress1 < 1f)
        {
            progress1 = Mathf.Min(1f, progress1 + 2.00f * Time.deltaTime);
            yield return true;
        }
	}
	
    IEnumerator PrecacheTextures()
    {
        while (progress2 < 1f)
        {
            progress2 = Mathf.Min(1f, progress2 + 2.00f * Time.deltaTime);
            yield return true;
	    }
		
	}

    /// <summary>
    /// Fetches the three tables one after another, each with its own 20-second limit measured from
    /// the frame after the request is made. progress3 tracks them over 0–0.25, 0.5–0.625 and
    /// 0.75–0.875, then jumps to 1 once all three are finished.
    /// </summary>
    IEnumerator UpdateHiscores()
    {
        WWW download = new WWW("http://game.example/hs.php?op=g&tk=1");
        yield return true;
        float started = Time.timeSinceLevelLoad;
        bool failed = false;
        // On timeout the loop breaks, the request is abandoned and hiscore1XML keeps its earlier
        // value.
        while (!download.isDone)
        {
            progress3 = download.progress * 0.25f;
            if (Time.timeSinceLevelLoad > started + 20f)
            {
                failed = true;
                break;
            }
            yield return true;
        }
        if (failed)
        {
            Debug.Log("Failed to download hiscore table 1");
        }
        else
        {
            hiscore1XML = download.text;
            Debug.Log("Got Hiscore Table #1 [" + hiscore1XML.Length + " bytes]");
        }

        yield return true;

        // The second and third tables follow the same pattern; a failure leaves that table's
        // string unchanged.
        download = new WWW("http://game.example/hs.php?op=g&tk=2");
        yield return true;
        started = Time.timeSinceLevelLoad;
        failed = false;
        while (!download.isDone)
        {
            progress3 = 0.5f + download.progress * .125f;
            if (Time.timeSinceLevelLoad > started + 20f)
            {
                failed = true;
                break;
            }
            yield return true;
        }
        if (failed)
        {
            Debug.Log("Failed to download hiscore table 2");
        }
        else
        {
            hiscore2XML = download.text;
            Debug.Log("Got Hiscore Table #2 [" + hiscore2XML.Length + " bytes]");
        }

        yield return true;

        download = new WWW("http://game.example/hs.php?op=g&tk=3");
        yield return true;
        started = Time.timeSinceLevelLoad;
        failed = false;
        while (!download.isDone)
        {
            progress3 = .75f + download.progress * .125f;
            if (Time.timeSinceLevelLoad > started + 20f)
            {
                failed = true;
                break;
            }
            yield return true;
        }
        if (failed)
        {
            Debug.Log("Failed to download hiscore table 3");
        }
        else
        {
            hiscore3XML = download.text;
            Debug.Log("Got Hiscore Table #3 [" + hiscore3XML.Length + " bytes]");
        }


        yield return true;
        Debug.Log("All hiscore fetching finished");
        // Set even after failures, so the bar always completes once this coroutine ends.
        progress3 = 1.0f;
    }

    /// <summary>
    /// Reads config.txt into PlayerPrefs. For each setting, only the first element with that tag
    /// and its "value" attribute count. Booleans are true only for "true" in any letter case, and
    /// floats that are missing or fail float.TryParse get the defaults below.
    /// </summary>
    void LoadConfigFile()
    {
        XmlReader xmlReader;
        float value;
        // If opening fails, the default file is written and opened again. A second failure logs an
        // error, requests Application.Quit and skips every setting.
        try {
            xmlReader = XmlReader.Create(new StreamReader(GetDataPath() + "/config.txt"), new XmlReaderSettings { CloseInput = true });
        } catch {
            CreateConfigFile();
            try
            {
                xmlReader = XmlReader.Create(new StreamReader(GetDataPath() + "/config.txt"), new XmlReaderSettings { CloseInput = true });
            }
            catch {
                Debug.LogError("COULD NOT CREATE CONFIG FILE!");
                Application.Quit();
                return;
            }
        }

        XmlDocument doc = new XmlDocument();
        doc.Load(xmlReader);
        // CloseInput in the reader settings makes this call close the StreamReader too, releasing
        // the file.
        xmlReader.Close();

        XmlNodeList nl = doc.GetElementsByTagName("DisableMouse");
        if (nl.Count > 0 &&
            (nl.Item(0).Attributes.GetNamedItem("value") != null) &&
            nl.Item(0).Attributes.GetNamedItem("value").InnerXml.ToLower() == "true")
        {
            PlayerPrefs.SetInt("DisableMouse", 1);
            Debug.Log("Mouse disabled in config file");
        } else {
            PlayerPrefs.SetInt("DisableMouse", 0);
        }

        nl = doc.GetElementsByTagName("DisableController");
        if (nl.Count > 0 &&
            (nl.Item(0).Attributes.GetNamedItem("value") != null) &&
            nl.Item(0).Attributes.GetNamedItem("value").InnerXml.ToLower() == "true")
        {
            PlayerPrefs.SetInt("DisableController", 1);
            Debug.Log("Controllers disabled in config file");
        } else {
            PlayerPrefs.SetInt("DisableController", 0);
        }

        // Unlike the other flags, a missing UseXinput element turns Xinput off, although
        // CreateConfigFile writes it as true.
        nl = doc.GetElementsByTagName("UseXinput");
        if (nl.Count > 0 &&
            (nl.Item(0).Attributes.GetNamedItem("value") != null) &&
            nl.Item(0).Attributes.GetNamedItem("value").InnerXml.ToLower() == "true")
        {
            PlayerPrefs.SetInt("UseXinput", 1);
            Debug.Log("Attempting to use Xinput");
        } else {
            PlayerPrefs.SetInt("UseXinput", 0);
            Debug.Log("Xinput disabled in config file");
        }

        // A missing MouseSensitivity falls back to 10, while a freshly created file stores 1.0.
        nl = doc.GetElementsByTagName("MouseSensitivity");
        if (nl.Count > 0 &&
            (nl.Item(0).Attributes.GetNamedItem("value") != null) &&
            float.TryParse(nl.Item(0).Attributes.GetNamedItem("value").InnerXml, out value))
        {
            PlayerPrefs.SetFloat("MouseSensitivity", value);
        } else {
            PlayerPrefs.SetFloat("MouseSensitivity", 10f);
        }

        nl = doc.GetElementsByTagName("AllowEffects");
        if (nl.Count > 0 &&
            (nl.Item(0).Attributes.GetNamedItem("value") != null) &&
            nl.Item(0).Attributes.GetNamedItem("value").InnerXml.ToLower() == "true")
        {
            PlayerPrefs.SetInt("AllowEffects", 1);
        } else {
			// Turning effects off also clears the three graphics option keys; turning them on
			// leaves those keys as they were.
			PlayerPrefs.SetInt("AllowEffects", 0);
            PlayerPrefs.SetInt("option_antialiasing", 0);
            PlayerPrefs.SetInt("option_bloom", 0);
            PlayerPrefs.SetInt("option_postprocessing", 0);
        }

        nl = doc.GetElementsByTagName("ReduceDetail");
        if (nl.Count > 0 &&
            (nl.Item(0).Attributes.GetNamedItem("value") != null) &&
            nl.Item(0).Attributes.GetNamedItem("value").InnerXml.ToLower() == "true")
        {
            PlayerPrefs.SetInt("ReduceDetail", 1);
        }
        else
        {
            PlayerPrefs.SetInt("ReduceDetail", 0);
        }

        nl = doc.GetElementsByTagName("BulletsInheritPlayerVelocity");
        if (nl.Count > 0 &&
    (nl.Item(0).Attributes.GetNamedItem("value") != null) &&
    nl.Item(0).Attributes.GetNamedItem("value").InnerXml.ToLower() == "true")
        {
            PlayerPrefs.SetInt("BulletsInheritPlayerVelocity", 1);
        }
        else
        {
            PlayerPrefs.SetInt("BulletsInheritPlayerVelocity", 0);
        }

        nl = doc.GetElementsByTagName("OppositeLock");
        if (nl.Count > 0 &&
            (nl.Item(0).Attributes.GetNamedItem("value") != null) &&
            nl.Item(0).Attributes.GetNamedItem("value").InnerXml.ToLower() == "true")
        {
            PlayerPrefs.SetInt("OppositeLock", 1);
        }
        else
        {
            PlayerPrefs.SetInt("OppositeLock", 0);
        }

        nl = doc.GetElementsByTagName("InertiaMode");
        if (nl.Count > 0 &&
            (nl.Item(0).Attributes.GetNamedItem("value") != null) &&
            nl.Item(0).Attributes.GetNamedItem("value").InnerXml.ToLower() == "true")
        {
            PlayerPrefs.SetInt("InertiaMode", 1);
        }
        else
        {
            PlayerPrefs.SetInt("InertiaMode", 0);
        }

        // The three inertia settings are absent from the file CreateConfigFile writes, so a new
        // file gives 5, 0.1 and 0.75 until RewriteConfigFile adds them.
        nl = doc.GetElementsByTagName("InertiaAccelleration");
        if (nl.Count > 0 &&
            (nl.Item(0).Attributes.GetNamedItem("value") != null) &&
            float.TryParse(nl.Item(0).Attributes.GetNamedItem("value").InnerXml, out value))
        {
            PlayerPrefs.SetFloat("InertiaAccelleration", value);
        }
        else
        {
            PlayerPrefs.SetFloat("InertiaAccelleration", 5f);
        }

        nl = doc.GetElementsByTagName("InertiaSpeedFactor");
        if (nl.Count > 0 &&
            (nl.Item(0).Attributes.GetNamedItem("value") != null) &&
            float.TryParse(nl.Item(0).Attributes.GetNamedItem("value").InnerXml, out value))
        {
            PlayerPrefs.SetFloat("InertiaSpeedFactor", value);
        }
        else
        {
            PlayerPrefs.SetFloat("InertiaSpeedFactor", 0.1f);
        }


        nl = doc.GetElementsByTagName("InertiaDrag");
        if (nl.Count > 0 &&
            (nl.Item(0).Attributes.GetNamedItem("value") != null) &&
            float.TryParse(nl.Item(0).Attributes.GetNamedItem("value").InnerXml, out value))
        {
            PlayerPrefs.SetFloat("InertiaDrag", value);
        }
        else
        {
            PlayerPrefs.SetFloat("InertiaDrag", 0.75f);
        }
    }

    /// <summary>
    /// Writes a default config with six settings, overwriting any existing file; all other settings
    /// take LoadConfigFile's defaults.
    /// </summary>
    void CreateConfigFile()
    {
        StreamWriter sr = new StreamWriter(GetDataPath() + "/config.txt");
        sr.WriteLine("<Configuration>");
        sr.WriteLine("<DisableMouse value=\"false\" />");
        sr.WriteLine("<DisableController value=\"false\" />");
        sr.WriteLine("<UseXinput value=\"true\" />");
        sr.WriteLine("<MouseSensitivity value=\"1.0\" />");
        sr.WriteLine("<AllowEffects value=\"true\" />");
        sr.WriteLine("<ReduceDetail value=\"false\" />");
        sr.WriteLine("</Configuration>");
        sr.Close();
    }

    /// <summary>
    /// Loads the three fetched tables into Hiscores. All three strings must be non-null and must
    /// parse before FlushLocalHiscores runs, so one missing or malformed table leaves every local
    /// table untouched.
    /// </summary>
    void ParseHiscores()
    {
        XmlDocument xd1 = null;
        XmlDocument xd2 = null;
        XmlDocument xd3 = null;
        try
        {
            // The non-short-circuit | evaluates all three checks; the result is the same as ||.
            if (hiscore1XML == null | hiscore2XML == null | hiscore3XML == null)
            {
                Debug.LogError("Hiscore source XML was null");
                return;
            }

            XmlReader r1 = XmlReader.Create(new StringReader(hiscore1XML));
            xd1 = new XmlDocument();
            xd1.Load(r1);
            r1.Close();
            XmlReader r2 = XmlReader.Create(new StringReader(hiscore2XML));
            xd2 = new XmlDocument();
            xd2.Load(r2);
            r2.Close();
            XmlReader r3 = XmlReader.Create(new StringReader(hiscore3XML));
            xd3 = new XmlDocument();
            xd3.Load(r3);
            r3.Close();

            Debug.Log("All hiscore XML parses. Flushing local hiscores");
        }
        catch (XmlException)
        {
            Debug.Log("Failed to parse hiscore XML. Game will continue with local hiscores only");
            return;
        }

        Hiscores.FlushLocalHiscores();

        try {
            float count = 0;

            // Each table is imported between ImportLocalHiscoreBegin and ImportLocalHiscoreCommit
            // and tagged with its table number 1, 2 or 3.
            XmlNodeList nl = xd1.GetElementsByTagName("score");
            Hiscores.ImportLocalHiscoreBegin();
            foreach (XmlNode xn in nl)
            {
                // count is a float, so this is float division taken before the increment. With 4
                // scores, progress takes 0, 0.25, 0.5 and 0.75.
                float progress = count++ / nl.Count;
                progress3 = 0.25f + 0.25f * progress;
                string id = TalmerexUtils.GetString(xn, "a", "default");
                string name = TalmerexUtils.GetString(xn, "name", "Heckabomber");
                int primary = TalmerexUtils.GetInt(xn, "primary", 0);
                // The timecode is read as a float and truncated to a long.
                long timestamp = (long)TalmerexUtils.GetFloat(xn, "timecode", 0f);
                Hiscores.ImportLocalHiscoreA(id, name, primary, timestamp, 1);
            }
            Hiscores.ImportLocalHiscoreCommit();
            Debug.Log("Loaded Hiscore Table #1");
        }
        catch (XmlException xe)
        {
            Debug.LogError("Failed to parse hiscores 1 : "+xe.Message);
            Debug.Log(hiscore1XML);
        }

        try {
            float count = 0;
            XmlNodeList nl = xd2.GetElementsByTagName("score");
            Hiscores.ImportLocalHiscoreBegin();
            foreach (XmlNode xn in nl)
            {
                float progress = count++ / nl.Count;
                progress3 = 0.625f + 0.125f * progress;
                string id = TalmerexUtils.GetString(xn, "a", "default");
                string name = TalmerexUtils.GetString(xn, "name", "Heckabomber");
                int primary = TalmerexUtils.GetInt(xn, "primary", 0);
                long timestamp = (long)TalmerexUtils.GetFloat(xn, "timecode", 0f);
                Hiscores.ImportLocalHiscoreA(id, name, primary, timestamp, 2);
            }
            Hiscores.ImportLocalHiscoreCommit();
            Debug.Log("Loaded Hiscore Table #2");
        }
        catch (XmlException xe)
        {
            Debug.LogError("Failed to parse hiscores 2 : " + xe.Message);
            Debug.Log(hiscore2XML);
        }

        try
        {
            float count = 0;
            XmlNodeList nl = xd3.GetElementsByTagName("score");
            Hiscores.ImportLocalHiscoreBegin();
            foreach (XmlNode xn in nl)
            {
                float progress = count++ / nl.Count;
                progress3 = 0.825f + 0.125f * progress;
                string id = TalmerexUtils.GetString(xn, "a", "default");
                string name = TalmerexUtils.GetString(xn, "name", "Heckabomber");
                int primary = TalmerexUtils.GetInt(xn, "primary", 0);
                long timestamp = (long)TalmerexUtils.GetFloat(xn, "timecode", 0f);
                Hiscores.ImportLocalHiscoreA(id, name, primary, timestamp, 3);
            }
            Hiscores.ImportLocalHiscoreCommit();
            Debug.Log("Loaded Hiscore Table #3");
        }
        catch (XmlException xe)
        {
            Debug.LogError("Failed to parse hiscores 3 : " + xe.Message);
            Debug.Log(hiscore3XML);
        }

    }

    /// <summary>
    /// Writes every setting LoadConfigFile reads, taken from the current PlayerPrefs with the same
    /// defaults, so the file round-trips. It is static, so it can be called without this component.
    /// </summary>
    public static void RewriteConfigFile()
    {
        StreamWriter sr = new StreamWriter(GetDataPath() + "/config.txt");
        sr.WriteLine("<Configuration>");
        sr.WriteLine("<DisableMouse value=\"" + (PlayerPrefs.GetInt("DisableMouse",0) == 1? "true" : "false") + "\" />");
        sr.WriteLine("<DisableController value=\"" + (PlayerPrefs.GetInt("DisableController", 0) == 1 ? "true" : "false") + "\" />");
        sr.WriteLine("<UseXinput value=\"" + (PlayerPrefs.GetInt("UseXinput", 0) == 1 ? "true" : "false") + "\" />");
        sr.WriteLine("<MouseSensitivity value=\"" + PlayerPrefs.GetFloat("MouseSensitivity",10f) + "\" />");
        sr.WriteLine("<AllowEffects value=\"" + (PlayerPrefs.GetInt("AllowEffects", 0) == 1 ? "true" : "false") + "\" />");
        sr.WriteLine("<ReduceDetail value=\"" + (PlayerPrefs.GetInt("ReduceDetail", 0) == 1 ? "true" : "false") + "\" />");
        sr.WriteLine("<BulletsInheritPlayerVelocity value=\"" + (PlayerPrefs.GetInt("BulletsInheritPlayerVelocity", 0) == 1 ? "true" : "false") + "\" />");
        sr.WriteLine("<OppositeLock value=\"" + (PlayerPrefs.GetInt("OppositeLock", 0) == 1 ? "true" : "false") + "\" />");
        sr.WriteLine("<InertiaMode value=\"" + (PlayerPrefs.GetInt("InertiaMode", 0) == 1 ? "true" : "false") + "\" />");
        sr.WriteLine("<InertiaAccelleration value=\"" + PlayerPrefs.GetFloat("InertiaAccelleration", 5f) + "\" />");
        sr.WriteLine("<InertiaSpeedFactor value=\"" + PlayerPrefs.GetFloat("InertiaSpeedFactor", 0.1f) + "\" />");
        sr.WriteLine("<InertiaDrag value=\"" + PlayerPrefs.GetFloat("InertiaDrag", 0.75f) + "\" />");
        sr.WriteLine("</Configuration>");
        sr.Close();
    }

    /// <summary>
    /// Single source for the config file's folder, shared by the load and both write paths.
    /// </summary>
    public static string GetDataPath()
    {
        return Application.persistentDataPath;
    }



}
