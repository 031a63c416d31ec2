/*
 * Keeps three local high score tables in PlayerPrefs, builds the query string that reports a score
 * to the server, and appends per-level statistics rows that later checks read back. The tables
 * load lazily: the methods that touch them call Ready, which runs Setup on first use, and each
 * change is written back as one tab-separated string per table. An import runs as Begin, one
 * ImportLocalHiscoreA per row, then Commit, and tables with no imported rows keep their contents.
 * Ranks are 1-based, held in each row's index and renumbered after every insert, load or import.
 */
using UnityEngine;
using System.Collections.Generic;

public static class Hiscores
{
    // table 1: campaign, casual and duel; table 2: survival; table 3: hardcore
    const int TABLES = 3;

    /// <summary>
    /// Indexed by table number 1 to 3; slot 0 stays null.
    /// </summary>
    static List<Hiscore>[] tables;
    /// <summary>
    /// Holds the rows gathered between ImportLocalHiscoreBegin and ImportLocalHiscoreCommit; it is
    /// null when no import is open.
    /// </summary>
    static List<Hiscore>[] imported;

    static string SERVER = "http://game.example/hs.php";

    // the account this install plays under: the "accountid" pref, made on the first run
    public static string accountid
    {
        get
        {
            // Each access rereads the pref: the first access creates and saves a new GUID, and
            // later ones return that same value.
            string a = PlayerPrefs.GetString("accountid", string.Empty);
            if (a == string.Empty)
            {
                a = System.Guid.NewGuid().ToString();
                PlayerPrefs.SetString("accountid", a);
                PlayerPrefs.Save();
            }
            return a;
        }
    }

    public static void Setup()
    {
        Debug.Log("Hiscores for account " + accountid);

        tables = new List<Hiscore>[TABLES + 1];
        for (int t = 1; t <= TABLES; ++t)
        {
            tables[t] = Load(t);
        }
    }

    public static void FlushLocalHiscores()
    {
        Ready();
        for (int t = 1; t <= TABLES; ++t)
        {
            tables[t].Clear();
            Save(t);
        }
        PlayerPrefs.Save();
    }

    public static void ImportLocalHiscoreBegin()
    {
        Ready();
        imported = new List<Hiscore>[TABLES + 1];
    }

    /// <summary>
    /// A table number outside 1 to 3 drops the row. Rows are kept sorted by score as they arrive,
    /// so import order matters only among equal scores.
    /// </summary>
    public static void ImportLocalHiscoreA(string a, string name, int primary, long timestamp, int table)
    {
        if (imported == null)
        {
            ImportLocalHiscoreBegin();
        }
        if (table < 1 || table > TABLES)
        {
            return;
        }
        if (imported[table] == null)
        {
            imported[table] = new List<Hiscore>();
        }
        Insert(imported[table], new Hiscore(a, primary, name, timestamp));
    }

    public static void ImportLocalHiscoreCommit()
    {
        if (imported == null)
        {
            return;
        }
        Ready();
        for (int t = 1; t <= TABLES; ++t)
        {
            if (imported[t] != null)
            {
                // The imported list replaces the table outright, so imported rows are not merged
                // with the local ones.
                tables[t] = imported[t];
                Renumber(tables[t]);
                Save(t);
            }
        }
        imported = null;
        PlayerPrefs.Save();
    }

    public static int GetNewGameIDX(int startLevel)
    {
        // Increments and saves a persistent counter, so the first game gets 1 and the count
        // carries on across restarts.
        int idx = PlayerPrefs.GetInt("hiscore_gameidx", 0) + 1;
        PlayerPrefs.SetInt("hiscore_gameidx", idx);
        PlayerPrefs.Save();
        return idx;
    }

    public static string InsertScore(int gameIdx, int score, int gametype)
    {
        Ready();
        // Game types outside 1 to 3 fall back to table 1; gametype 0, for example, is filed under
        // table 1.
        int table = (gametype < 1 || gametype > TABLES) ? 1 : gametype;
        string name = PlayerPrefs.GetString("pilotname", "HECKABOMBER");
        // Whole seconds since the Unix epoch, in UTC.
        long timecode = (long)(System.DateTime.UtcNow - new System.DateTime(1970, 1, 1, 0, 0, 0, System.DateTimeKind.Utc)).TotalSeconds;

        // Only positive scores are stored locally, but the report URL is returned for any score,
        // zero included.
        if (score > 0)
        {
            Insert(tables[table], new Hiscore(accountid, score, name, timecode));
            Save(table);
            PlayerPrefs.Save();
        }

        return SERVER + "?op=s&tk=" + table +
            "&a=" + System.Uri.EscapeDataString(accountid) +
            "&name=" + System.Uri.EscapeDataString(name) +
            "&primary=" + score +
            "&timecode=" + timecode +
            "&gameidx=" + gameIdx;
    }

    public static Hiscore GetScore(int rank, int table)
    {
        Ready();
        // An out-of-range table or rank gives a new blank row that carries the requested rank,
        // rather than throwing.
        if (table < 1 || table > TABLES || rank < 1 || rank > tables[table].Count)
        {
            Hiscore empty = new Hiscore();
            empty.index = rank;
            empty.player = string.Empty;
            empty.accountid = string.Empty;
            return empty;
        }
        return tables[table][rank - 1];
    }

    public static int GetBestIndexSelf(int table)
    {
        Ready();
        if (table < 1 || table > TABLES)
        {
            return -1;
        }
        string a = accountid;
        List<Hiscore> rows = tables[table];
        for (int i = 0; i < rows.Count; ++i)
        {
            if (rows[i].accountid == a)
            {
                return i + 1;
            }
        }
        return -1;
    }

    public static Hiscore[] GetNearby(int table, int bestIdx)
    {
        Ready();
        List<Hiscore> near = new List<Hiscore>();
        if (table >= 1 && table <= TABLES)
        {
            List<Hiscore> rows = tables[table];
            // Takes a five-row window starting two ranks above bestIdx, clamped at rank 1 and cut
            // off at the end of the table: bestIdx 7 in an 8-row table gives ranks 5 to 8, and
            // bestIdx -1 gives ranks 1 to 5.
            int first = Mathf.Max(1, bestIdx - 2);
            for (int r = first; r < first + 5 && r <= rows.Count; ++r)
            {
                near.Add(rows[r - 1]);
            }
        }
        return near.ToArray();
    }

    // one row per level attempt: account, then the 27 values in the order Player passes them
    public static void CommitLevelStats(int gameidx, int level, int score, int kills, int asteroids, int pickups,
        int salvage, int hitsTaken, int damageTaken, int shieldDowns, int shieldUps, int damageDealt, long playTime,
        int rate, int multifire, int speed, int slurp, int power, int armor, int initShields, int initSmarts,
        int smartsUsed, int perksTaken, int initSecondary, int primaryDamage, int secondaryDamage, int won)
    {
        // The row has 28 comma-separated fields, and IsBestLevelScore reads them by position:
        // field 0 is the account, 2 the level, 3 the score and 27 the won flag.
        string row = accountid + "," + gameidx + "," + level + "," + score + "," + kills + "," + asteroids + "," +
            pickups + "," + salvage + "," + hitsTaken + "," + damageTaken + "," + shieldDowns + "," + shieldUps + "," +
            damageDealt + "," + playTime + "," + rate + "," + multifire + "," + speed + "," + slurp + "," + power + "," +
            armor + "," + initShields + "," + initSmarts + "," + smartsUsed + "," + perksTaken + "," + initSecondary + "," +
            primaryDamage + "," + secondaryDamage + "," + won;

        string stats = PlayerPrefs.GetString("levelstats", string.Empty);
        // Rows are appended one per line to a single pref, which grows with every attempt.
        PlayerPrefs.SetString("levelstats", stats == string.Empty ? row : stats + "\n" + row);
        PlayerPrefs.Save();
    }

    public static bool StatsAvailable()
    {
        return PlayerPrefs.GetString("levelstats", string.Empty) != string.Empty;
    }

    // was the level attempt just committed a completion that beats this account's earlier completions of that level?
    public static bool IsBestLevelScore()
    {
        string stats = PlayerPrefs.GetString("levelstats", string.Empty);
        if (stats == string.Empty)
        {
            return false;
        }
        string[] rows = stats.Split('\n');
        string a = accountid;
        string[] last = rows[rows.Length - 1].Split(',');
        // The last row must belong to this account and be marked won with exactly 1; anything
        // else, including a row with a different field count, is not a best.
        if (last.Length != 28 || last[0] != a || last[27] != "1")
        {
            return false;
        }
        int level = ParseInt(last[2]);
        int score = ParseInt(last[3]);
        for (int i = 0; i < rows.Length - 1; ++i)
        {
            string[] row = rows[i].Split(',');
            // Any earlier won row for the same level with an equal or higher score rules it out,
            // so a tie is not a new best: an earlier 500 and a new 500 give false.
            if (row.Length == 28 && row[0] == a && row[27] == "1" && ParseInt(row[2]) == level && ParseInt(row[3]) >= score)
            {
                return false;
            }
        }
        return true;
    }

    static void Ready()
    {
        if (tables == null)
        {
            Setup();
        }
    }

    // keep rows by score, highest first; a new row goes below the rows it ties with
    static void Insert(List<Hiscore> rows, Hiscore h)
    {
        int i = 0;
        while (i < rows.Count && rows[i].score >= h.score)
        {
            ++i;
        }
        rows.Insert(i, h);
        Renumber(rows);
    }

    static void Renumber(List<Hiscore> rows)
    {
        for (int i = 0; i < rows.Count; ++i)
        {
            rows[i].index = i + 1;
        }
    }

    // one pref per table, one row a line: account, score, time, pilot
    static void Save(int table)
    {
        System.Text.StringBuilder sb = new System.Text.StringBuilder();
        foreach (Hiscore h in tables[table])
        {
            // Clean turns tabs and line breaks into spaces, so a pilot name cannot add fields or
            // rows to the stored string.
            sb.Append(Clean(h.accountid)).Append('\t');
            sb.Append((int)h.score).Append('\t');
            sb.Append(h.datetime).Append('\t');
            sb.Append(Clean(h.player)).Append('\n');
        }
        PlayerPrefs.SetString("hiscores_" + table, sb.ToString());
    }

    static List<Hiscore> Load(int table)
    {
        List<Hiscore> rows = new List<Hiscore>();
        // Lines that do not split into exactly four fields are skipped, including the piece after
        // the final newline, and an unparsable time becomes 0.
        string[] lines = PlayerPrefs.GetString("hiscores_" + table, string.Empty).Split('\n');
        foreach (string line in lines)
        {
            string[] f = line.Split('\t');
            if (f.Length == 4)
            {
                long dt;
                long.TryParse(f[2], out dt);
                rows.Add(new Hiscore(f[0], ParseInt(f[1]), f[3], dt));
            }
        }
        Renumber(rows);
        return rows;
    }

    static string Clean(string s)
    {
        if (s == null)
        {
            return string.Empty;
        }
        return s.Replace('\t', ' ').Replace('\n', ' ').Replace('\r', ' ');
    }

    static int ParseInt(string s)
    {
        int n;
        int.TryParse(s, out n);
        return n;
    }
}
