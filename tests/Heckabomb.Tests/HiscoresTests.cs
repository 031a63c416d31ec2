/*
 * Checks the local hiscore tables and the XML attribute readers against a freshly reset host, with
 * Hiscores set up again for every test. Rows reach a table in two ways: InsertScore adds one run
 * of the local pilot, and a Begin, A, Commit batch fills a table with rows from others. Tests then
 * read the tables back by rank through GetScore, GetBestIndexSelf and GetNearby. NextRun lets a
 * test check what survives a restart. CommitLevelStats is checked separately through
 * StatsAvailable and IsBestLevelScore.
 */
using System.IO;
using System.Web;
using System.Xml;
using UnityEngine;
using Xunit;

// The rules of the local hiscore tables (Hiscores) and of the XML attribute readers (TalmerexUtils).
public class HiscoresTests
{
	/// <summary>
	/// xUnit builds a new instance for every Fact, so each test starts from a reset host and fresh
	/// tables; without Reset, prefs written by an earlier test would leak into the next.
	/// </summary>
	public HiscoresTests()
	{
		UnityHost.Reset();
		Hiscores.Setup();
	}

	// the next run of the game: the prefs saved on quit are read back from disk
	static void NextRun()
	{
		// The pref is read while the path points at a subdirectory, and the path is restored
		// straight after, so later reads and writes use the original directory again.
		string dir = Application.persistentDataPath;
		UnityHost.persistentDataPath = Path.Combine(dir, "elsewhere");
		PlayerPrefs.GetString("accountid", "");
		UnityHost.persistentDataPath = dir;
	}

	// a table filled as Startup imports it: other pilots scoring 100 * rows down to 100
	static void ImportOthers(int table, int rows)
	{
		Hiscores.ImportLocalHiscoreBegin();
		// With rows = 10, pilot "other1" scores 1000 and "other10" scores 100; each row gets its
		// own timecode, 1400000000 plus its position.
		for (int i = 1; i <= rows; i++) Hiscores.ImportLocalHiscoreA("other" + i, "P" + i, 100 * (rows + 1 - i), 1400000000 + i, table);
		Hiscores.ImportLocalHiscoreCommit();
	}

	[Fact]
	public void RanksBestSelfNearbyWindowAndEmptyRanks()
	{
		Assert.Equal(-1, Hiscores.GetBestIndexSelf(1));
		// A rank with no row still returns a non-null row with score 0, so callers need no null
		// check.
		Hiscore empty = Hiscores.GetScore(1, 1);
		Assert.NotNull(empty);
		Assert.Equal(0f, empty.score);

		ImportOthers(1, 10);
		PlayerPrefs.SetString("pilotname", "ME");
		// Among 1000 down to 100, a score of 450 sorts just below 500 and lands at rank 7.
		Hiscores.InsertScore(7, 450, 1);
		Hiscores.InsertScore(8, 50, 1);                 // a worse run of mine: best stays 7th
		Assert.Equal(7, Hiscores.GetBestIndexSelf(1));  // 1000..500, then mine
		Hiscore mine = Hiscores.GetScore(7, 1);
		Assert.Equal(450f, mine.score);
		Assert.Equal("ME", mine.player);
		Assert.Equal(Hiscores.accountid, mine.accountid);
		Assert.Equal(1000f, Hiscores.GetScore(1, 1).score);
		Assert.Equal(400f, Hiscores.GetScore(8, 1).score);
		// 10 imported rows plus 2 inserted runs make 12, so rank 13 is past the end and gives the
		// zero row.
		Assert.Equal(0f, Hiscores.GetScore(13, 1).score);   // 12 rows
		Assert.Equal(-1, Hiscores.GetBestIndexSelf(2));

		// The window holds five rows centred on the rank: rank 7 gives ranks 5 to 9. At the top it
		// shifts down to ranks 1 to 5. At the bottom it is cut short: rank 12 of 12 gives only
		// ranks 10 to 12.
		Assert.Equal(new float[] { 600, 500, 450, 400, 300 }, System.Array.ConvertAll(Hiscores.GetNearby(1, 7), h => h.score));
		Assert.Equal(new float[] { 1000, 900, 800, 700, 600 }, System.Array.ConvertAll(Hiscores.GetNearby(1, 2), h => h.score));
		Assert.Equal(new float[] { 200, 100, 50 }, System.Array.ConvertAll(Hiscores.GetNearby(1, 12), h => h.score));
	}

	[Fact]
	public void InsertScoreGoesToItsTableAndGivesTheSubmissionUrl()
	{
		PlayerPrefs.SetString("pilotname", "R&D #1");
		string url = Hiscores.InsertScore(42, 1234, 2);
		Assert.StartsWith("http://game.example/hs.php?", url);
		System.Collections.Specialized.NameValueCollection q = HttpUtility.ParseQueryString(new System.Uri(url).Query);
		// The name comes back intact after query parsing even though it contains & and #, and tk
		// carries the table number passed to InsertScore.
		Assert.Equal(new[] { "s", "2", Hiscores.accountid, "R&D #1", "1234", "42" }, new[] { q["op"], q["tk"], q["a"], q["name"], q["primary"], q["gameidx"] });
		// The timecode is only bounded here, not compared exactly.
		Assert.InRange(long.Parse(q["timecode"]), 1600000000L, 4000000000L);
		Assert.Equal(1, Hiscores.GetBestIndexSelf(2));
		Assert.Equal(-1, Hiscores.GetBestIndexSelf(1));
		Hiscores.InsertScore(43, 99, 3);
		Assert.Equal(99f, Hiscores.GetScore(1, 3).score);
		Hiscores.InsertScore(44, 0, 1);                 // a run that scored nothing takes no rank
		Assert.Equal(-1, Hiscores.GetBestIndexSelf(1));
	}

	[Fact]
	public void ImportReplacesItsTableAndAllPersistsAcrossRuns()
	{
		Hiscores.InsertScore(1, 5000, 1);
		Hiscores.InsertScore(2, 700, 2);
		// The commit sorts the batch by score, so AYE's 900 becomes rank 1 even though it was
		// added second.
		Hiscores.ImportLocalHiscoreBegin();             // a batch for table 1, in any order
		Hiscores.ImportLocalHiscoreA("b", "BEE", 300, 2, 1);
		Hiscores.ImportLocalHiscoreA("a", "AYE", 900, 1, 1);
		Hiscores.ImportLocalHiscoreCommit();
		// The commit replaced all of table 1, including the local 5000 row inserted above.
		Assert.Equal(-1, Hiscores.GetBestIndexSelf(1)); // my local row is gone
		Assert.Equal("AYE", Hiscores.GetScore(1, 1).player);
		// A row's index field equals its rank in the table.
		Assert.Equal(2, Hiscores.GetScore(2, 1).index);
		Assert.Equal(0f, Hiscores.GetScore(3, 1).score);
		Assert.Equal(1, Hiscores.GetBestIndexSelf(2));   // table 2 untouched

		string account = Hiscores.accountid;
		int idx = Hiscores.GetNewGameIDX(1);
		// Each call hands out a new index; as the restart check below shows, it goes up by one and
		// the counter is kept across runs.
		Assert.NotEqual(idx, Hiscores.GetNewGameIDX(1));
		Hiscores.Setup();                               // repeated by every scene
		Assert.Equal("BEE", Hiscores.GetScore(2, 1).player);

		NextRun();
		Hiscores.Setup();
		Assert.Equal(account, Hiscores.accountid);
		Assert.Equal(900f, Hiscores.GetScore(1, 1).score);
		Assert.Equal("BEE", Hiscores.GetScore(2, 1).player);
		Assert.Equal(700f, Hiscores.GetScore(1, 2).score);
		Assert.Equal(1, Hiscores.GetBestIndexSelf(2));
		Assert.Equal(idx + 2, Hiscores.GetNewGameIDX(1));  // new after the restart too

		// Flushing clears every table, not just one: after the restart, table 1 is empty and the
		// pilot's own row in table 2 is gone too.
		Hiscores.FlushLocalHiscores();                  // as Startup does before importing the downloads
		NextRun();
		Hiscores.Setup();
		Assert.Equal(0f, Hiscores.GetScore(1, 1).score);
		Assert.Equal(-1, Hiscores.GetBestIndexSelf(2));
	}

	static void Commit(int level, int score, int won)
	{
		// Every stat is fixed except the level, the score and whether the level was won, so tests
		// vary only those three.
		Hiscores.CommitLevelStats(1, level, score, 10, 2, 3, 400, 5, 50, 1, 1, 900, 120L, 1, 1, 1, 1, 1, 1, 2, 2, 1, 1, 0, 800, 100, won);
	}

	[Fact]
	public void LevelStatsAndTheBestLevelScore()
	{
		Assert.False(Hiscores.StatsAvailable());
		Assert.False(Hiscores.IsBestLevelScore());
		Commit(3, 500, 1);
		Assert.True(Hiscores.StatsAvailable());
		Assert.True(Hiscores.IsBestLevelScore());       // first completion of level 3
		Commit(3, 900, 0);
		Assert.False(Hiscores.IsBestLevelScore());      // a death is no completion
		Commit(3, 500, 1);
		// Matching the best score is not enough; the new score must be strictly higher.
		Assert.False(Hiscores.IsBestLevelScore());      // only equals the best
		Commit(4, 100, 1);
		Assert.True(Hiscores.IsBestLevelScore());       // another level
		Commit(3, 650, 1);
		Assert.True(Hiscores.IsBestLevelScore());
		NextRun();
		Assert.True(Hiscores.StatsAvailable());
		// Only the pref changes, with no new Setup call, and a lower score on level 3 still counts
		// as best, so the comparison follows the stored account id.
		PlayerPrefs.SetString("accountid", "someone-else");
		Commit(3, 100, 1);
		Assert.True(Hiscores.IsBestLevelScore());       // the other rows are another account's
	}

	[Fact]
	public void TalmerexUtilsDefaultsForMissingAndUnparsableAttributes()
	{
		XmlDocument doc = new XmlDocument();
		// The element carries a valid value for each reader, a value none of them can parse ("x1")
		// and a number too big for an int; the trailing text node has no attributes at all.
		doc.LoadXml("<hiscores><score a=\"acc\" primary=\"1200\" timecode=\"1400000000\" perlevel=\"true\" bad=\"x1\" big=\"99999999999\"/>text</hiscores>");
		XmlNode n = doc.DocumentElement.FirstChild;
		Assert.Equal("acc", TalmerexUtils.GetString(n, "a", "default"));
		Assert.Equal("Heckabomber", TalmerexUtils.GetString(n, "name", "Heckabomber"));
		Assert.Equal(1200, TalmerexUtils.GetInt(n, "primary", 0));
		Assert.Equal(1400000000f, TalmerexUtils.GetFloat(n, "timecode", 0f));
		Assert.True(TalmerexUtils.GetBool(n, "perlevel", false));
		Assert.Equal(-1, TalmerexUtils.GetInt(n, "missing", -1));
		Assert.Equal(-1, TalmerexUtils.GetInt(n, "bad", -1));
		// An unparsable value and a value outside the int range both give the default instead of
		// throwing.
		Assert.Equal(-1, TalmerexUtils.GetInt(n, "big", -1));
		Assert.Equal(2.5f, TalmerexUtils.GetFloat(n, "bad", 2.5f));
		Assert.True(TalmerexUtils.GetBool(n, "bad", true));
		Assert.False(TalmerexUtils.GetBool(n, "missing", false));
		// System.Xml returns null Attributes for a text node, and the readers then fall back to
		// the default.
		XmlNode text = doc.DocumentElement.LastChild;    // a node without attributes
		Assert.Equal("d", TalmerexUtils.GetString(text, "a", "d"));
		Assert.Equal(7, TalmerexUtils.GetInt(text, "primary", 7));
	}
}
