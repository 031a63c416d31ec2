/*
 * Loads achievement definitions from the XML text resource "cheevos" into a static table the first
 * time any lookup needs it. It keeps each achievement's count in PlayerPrefs under the key
 * "<key>_<accountid>". Progress calls add to that count and detect the moment it first reaches the
 * requirement. They then award the achievement through the "Steam" object's SteamKit and record
 * the key in a static list that GetAwards and ClearAwards expose. Every progress change is skipped
 * while the "casual" or "hardcore" pref is nonzero. Init also stores each requirement as
 * "<key>_requires", which the instance Progress and Success read instead of the table.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System.Xml;
using System.IO;

public class Cheevo : System.IEquatable<Cheevo>,  System.IComparable<Cheevo> {

    /// <summary>
    /// Stays null until Init runs, then maps each XML key attribute to its Cheevo; the null check
    /// in Init makes loading happen once.
    /// </summary>
    private static Hashtable cheevos;
    public string accountid;
    public string key;
    public string title;
    public int requires;
    /// <summary>
    /// Filled only by GetAllProgress and the instance methods from the stored PlayerPrefs count,
    /// not kept live.
    /// </summary>
    public int progress;
    public string desc;
    public string notify;
    public bool perlevel = false;
    public string api;
    private static SteamKit steamKit;

	public static string ASTEROIDLEVEL = "asteroidlevel";
	public static string PLANETLEVEL = "planetlevel";
	public static string SAUCERLEVEL = "saucerlevel";
    public static string CHECKPOINT1 = "checkpoint1";
    public static string CHECKPOINT2 = "checkpoint2";
    public static string CHECKPOINT3 = "checkpoint3";
    public static string WARSHIP10 = "warship10";
    public static string WARSHIP20 = "warship20";
    public static string WARSHIP30 = "warship30";
    public static string WARSHIP40 = "warship40";
    public static string WARSHIP50 = "warship50";
    public static string FULLPERKS = "fullperks";
    public static string THARGOID = "thargoid";
    public static string KILL100 = "kill100";
    public static string KILL1000 = "kill1000";
    public static string KILL10000 = "kill10000";
    public static string BREAK100 = "break100";
    public static string BREAK1000 = "break1000";
    public static string BREAK10000 = "break10000";
    public static string MINELAYER10 = "minelayer10";
    public static string TRACTOR10 = "tractor10";
	public static string SMART3 = "smart3";
	public static string SMART6 = "smart6";
	public static string SMART10 = "smart10";
	public static string TRACTOR = "hugme";
	public static string MINE = "mine";
	public static string MAXRATE = "maxrate";
	public static string MAXPOWER = "maxpower";
	public static string MAXMULTI = "maxmulti";
	public static string MAXSPEED = "maxspeed";
	public static string MAXARMOR = "maxarmor";
	public static string MAXSLURP = "maxslurp";
	public static string MAXSHIELDS = "maxshields";
	public static string MAXSMARTS = "maxsmarts";
	public static string MAXPRIMARY = "maxprimary";
	public static string MAXUPGRADES = "maxupgrades";
	public static string TWOSECONDARIES = "twosecondaries";
	public static string THREESECONDARIES = "threesecondaries";
    public static string SALVAGE1000 = "salvage1000";
    public static string SALVAGE5000 = "salvage5000";
    public static string SALVAGE10000 = "salvage10000";
    public static string UNLOCKSURVIVAL = "unlocksurvival";
	public static string UNLOCKHARDCORE = "unlockhardcore";
	public static string UNLOCKDUEL = "unlockduel";
	public static string CHIGGY = "chiggy";
    public static string DUEL = "duel";
    /// <summary>
    /// Keys whose count crossed the requirement in a Progress call; it grows until ClearAwards
    /// empties it.
    /// </summary>
    private static ArrayList awarded = new ArrayList();

    private static void Init() {

        if(cheevos!=null) {
            return;
        }

        cheevos = new Hashtable();

        string xmlSource = "cheevos";
        TextAsset text = Resources.Load(xmlSource) as TextAsset;
        // The text is parsed as a whole XmlDocument and every element named "cheevo" becomes one
        // entry.
        XmlReader reader = XmlReader.Create(new StringReader(text.text));
        XmlDocument xmlDocument = new XmlDocument();
        xmlDocument.Load(reader);
        XmlNodeList nodeList = xmlDocument.GetElementsByTagName("cheevo");
        for(int loop=0; loop<nodeList.Count; ++loop) {

            XmlNode e = nodeList[loop];
            Cheevo cheevo = new Cheevo();
            // The key, name, desc, notify and api attributes must exist, since GetNamedItem
            // returns null for a missing attribute and InnerText on it throws; only requires is
            // optional and defaults to 1.
            cheevo.key = e.Attributes.GetNamedItem("key").InnerText;
            cheevo.title = e.Attributes.GetNamedItem("name").InnerText;
            cheevo.desc = e.Attributes.GetNamedItem("desc").InnerText;
            cheevo.notify = e.Attributes.GetNamedItem("notify").InnerText;
            cheevo.requires = e.Attributes.GetNamedItem("requires") == null ? 1 : int.Parse(e.Attributes.GetNamedItem("requires").InnerText);
            cheevo.perlevel = TalmerexUtils.GetBool(e, "perlevel", false);
            cheevo.api = e.Attributes.GetNamedItem("api").InnerText;

            // Hashtable.Add throws on a repeated key, so two elements with the same key stop
            // loading at the second one.
            cheevos.Add(cheevo.key, cheevo);

            Create(cheevo.key, cheevo.requires);

        }

    }

    /// <summary>
    /// Zeroes the stored count of every known achievement for the current Hiscores.accountid; the
    /// "_requires" entries stay.
    /// </summary>
    public static void FlushAccount() {
        Init();
        ICollection ck = cheevos.Keys;
        foreach(string k in ck) {
            PlayerPrefs.SetInt(k + "_" + Hiscores.accountid, 0);
        }
    }
    
    public static int GetRequirement(string k) {

        Init();

        // An unknown key gives null from the Hashtable indexer, so c.requires then throws; the
        // other getters below behave the same way.
        Cheevo c = (Cheevo)cheevos[k];

        return c.requires;
    }

    public static void Notify(string k) {

        Init();

        Cheevo c = (Cheevo)cheevos[k];
        string msg = c.notify;
        // Turns the two-character sequence backslash-n from the XML attribute into a real line
        // break, so "Well\ndone" shows on two lines.
        msg = msg.Replace("\\n","\n");
        Notification.Notify(c.title, msg);

    }

    public static string GetTitle(string k) {

        Init();

        Cheevo c = (Cheevo)cheevos[k];
        return c.title;
    }


    public static string GetDescription(string k) {

        Init();

        Cheevo c = (Cheevo)cheevos[k];
        return c.desc;
    }

    public static string GetAPIKey(string k) {

        Init();

        Cheevo c = (Cheevo)cheevos[k];
        return c.api;
    }


    public static string GetNotifyString(string k) {

        Init();

        Cheevo c = (Cheevo)cheevos[k];
        return c.notify;
    }



    /// <summary>
    /// Adds exactly one to this instance's key and accountid, with the threshold taken from the
    /// stored "_requires" pref (default 1) rather than the requires field.
    /// </summary>
    public bool Progress() {

        if(PlayerPrefs.GetInt("casual",0) + PlayerPrefs.GetInt("hardcore",0) != 0) {
            return false;
        }


        progress = PlayerPrefs.GetInt(key + "_" + accountid, 0);
        // Completion is tested before and after the increment, so only the crossing call returns
        // true: with requirement 3 and a stored 2, old is false and 3 gives true; the next call
        // goes 3 to 4 with old already true and returns false.
        bool oldComplete = progress >= PlayerPrefs.GetInt(key + "_requires", 1);

        progress++;

        PlayerPrefs.SetInt(key + "_" + accountid, progress);
        bool newComplete = !oldComplete && progress >= PlayerPrefs.GetInt(key + "_requires", 1);

        if(newComplete) {
            Award(key);
            awarded.Add(key);
        }

        return newComplete;
    }

    /// <summary>
    /// Overwrites both the progress and requires fields with the stored values before comparing
    /// them.
    /// </summary>
    public bool Success() {
        progress = PlayerPrefs.GetInt(key + "_" + accountid, 0);
        requires = PlayerPrefs.GetInt(key + "_requires", 1);

        return progress >= requires;
    }

    /// <summary>
    /// Resets the count to zero only while the requirement is unmet, so finished achievements keep
    /// their totals.
    /// </summary>
    public static void ClearIncompleteProgress (string k) {

        if(PlayerPrefs.GetInt("casual",0) + PlayerPrefs.GetInt("hardcore",0) != 0) {
            return;
        }

        if(!Success(k,Hiscores.accountid)) {
            PlayerPrefs.SetInt(k + "_" + Hiscores.accountid, 0);
        }
    }

    public static bool Progress (string k) {
        if(PlayerPrefs.GetInt("casual",0) + PlayerPrefs.GetInt("hardcore",0) != 0) {
            return false;
        }
        return Progress (k, Hiscores.accountid, 1);
    }   

    public static bool Progress (string k, int amt) {
        if(PlayerPrefs.GetInt("casual",0) + PlayerPrefs.GetInt("hardcore",0) != 0) {
            return false;
        }
        return Progress (k, Hiscores.accountid, amt);
    }

    /// <summary>
    /// amt may be any int. With requirement 100, stored 95 and amt 10, prog becomes 105, old is
    /// false and new is true, so Award runs once.
    /// </summary>
    public static bool Progress (string k, string id, int amt) {
        if(PlayerPrefs.GetInt("casual",0) + PlayerPrefs.GetInt("hardcore",0) != 0) {
            return false;
        }

        int prog = PlayerPrefs.GetInt(k + "_" + id, 0);
        // GetRequirement calls Init, so this overload works before any other lookup has loaded the
        // table.
        int req = GetRequirement(k);

        bool oldComplete = prog >= req;

        prog += amt;

        PlayerPrefs.SetInt(k + "_" + id, prog);

        bool newComplete = !oldComplete && prog >= req;

        if(newComplete) {
            Award (k);
            awarded.Add(k);
        }



        return newComplete;
    }

    public static bool Success (string k) {
        return Success (k, Hiscores.accountid);
    }
    public static bool Success (string k, string id) {
        return PlayerPrefs.GetInt (k + "_" + id, 0) >= GetRequirement (k);
    }

    public static void Create (string k, int req) {
        PlayerPrefs.SetInt (k + "_requires", req);
    }
    public static void ClearAwards() {
        awarded.Clear();
    }

    /// <summary>
    /// Returns the live list itself, so later Progress calls and ClearAwards change what a caller
    /// holds.
    /// </summary>
    public static ArrayList GetAwards() {
        return awarded;
    }

    public static void Dump() {
        Init();
        ICollection ck = cheevos.Keys;
        foreach(string k in ck) {
            Debug.Log (k + ": " + GetTitle (k) + ": " + PlayerPrefs.GetInt (k + "_" + Hiscores.accountid, 0));
        }
    }

    /// <summary>
    /// The returned objects are the cached table entries with progress refreshed, sorted by
    /// lowercase title through CompareTo.
    /// </summary>
    public static List <Cheevo> GetAllProgress() {
        List<Cheevo> chvs = new List<Cheevo> ();
        Init();
        ICollection ck = cheevos.Keys;
        foreach(string k in ck) {
            Cheevo c = (Cheevo)cheevos[k];
            c.progress = PlayerPrefs.GetInt (c.key + "_" + Hiscores.accountid, 0);
            chvs.Add(c);
        }
        chvs.Sort();
        return chvs;

    }

    /// Compare this achievement to a given achievement based on title
    public bool Equals(Cheevo c) {
        return title.ToLower().Equals(c.title.ToLower());
    }

    /// Compare this achievement to a given achievement based on title
    /// Required for us to use Sort() on a list of achievements
    public int CompareTo(Cheevo c) {
        return title.ToLower().CompareTo(c.title.ToLower());
    }
    
    /// <summary>
    /// Does nothing when the "allow_stats" pref (default 1) is 0.
    /// </summary>
    public static void Award (string key) {

        //Only award if allowed stats per options
        if (PlayerPrefs.GetInt("allow_stats", 1)==0) {
            return;
        }
        // The SteamKit is looked up on the object named "Steam" and cached; if that object is
        // absent, the award is dropped and the lookup is retried on the next call.
        if (steamKit==null) {	
            GameObject gskA = GameObject.Find("Steam");
            if (gskA!=null) {
                steamKit = gskA.GetComponent<SteamKit>();
            }
        }
        if (steamKit!=null)  {
            steamKit.AwardAchievement(key);
        }
    }
}
