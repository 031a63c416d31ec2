/*
 * Keeps player identity in PlayerPrefs; the stat and achievement calls return the given local
 * value or do nothing.
 */
using UnityEngine;

public class SteamKit : MonoBehaviour
{

	void Awake ()
    {
        Debug.Log("Standalone Build");
        Hiscores.Setup();
    }

    public string GetAccountID()
    {
        // With no stored id, each call returns a new GUID, because the generated value is not
        // saved.
        return PlayerPrefs.GetString("accountid",System.Guid.NewGuid().ToString());
    }

    public string GetPilotName()
    {
        return PlayerPrefs.GetString("pilotname", string.Empty);
    }

    public int GetStat(string key, int local)
    {
        return local;
    }

    public void SetStat(string key, int value)
    {
    }


    public void SetAchievementProgress(string key, int value)
    {

    }

    public void AwardAchievement(string key)
    {

    }



}
