/// <summary>
/// Holds one leaderboard entry; the four-argument constructor sets the account, score, player name
/// and timestamp, leaving index and friend unset.
/// </summary>
public class Hiscore
{
    public int index;

    public string accountid;

    public float score;

    public string player;

    public long datetime;

    public bool friend;

    public Hiscore()
    {
    }

    public Hiscore(string a, int s, string n, long dt)
    {
        this.accountid = a;
        this.score = s;
        this.player = n;
        this.datetime = dt;
    }
}
