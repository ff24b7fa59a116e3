/*
 * Wraps each score-server operation as a query string of the form mode=...&name=value and sends it
 * through ServerManager.instance.GET with the caller's completion and error callbacks. The insert
 * requests pass InsertResponse, which only logs the reply, so their callers hear back only on
 * error.
 */
using UnityEngine;

public class FacebookServer : MonoBehaviour
{
	/// <summary>
	/// Error state is static, so every FacebookServer shares the last recorded error. setError
	/// takes the same text and show pair as the error callbacks below; show is not used.
	/// </summary>
	public static bool isError;
	public static string errorText = string.Empty;
	
	public void setError(string text, bool show)
	{
		isError = true;
		errorText = text;
		Debug.Log("FacebookServer Error: " + text);
	}

    /**
     *  Inserts score as a JSON-string
     */
    public void InsertScore(string id, int mission, int score, ServerManager.SetErrorHandler OnError)
    {
        // Values are appended as given: id comes from the Facebook profile, while mission and
        // score are integers.
        string reqUrl = "mode=insertScore"
            + "&id=" + id
            + "&mission=" + mission
            + "&score=" + score;

        ServerManager.instance.GET(reqUrl, false, InsertResponse, OnError);
    }

    // On InsertScore we should get simple answer {"result":["true"]}
    private void InsertResponse(JSONObject data)
    {
        Debug.Log("Insert responce");
        Util.Log(data.ToString());
    }

    // Receive json as a string and return result from php
    public void GetMissionLeaders(int mission, string ids, ServerManager.ResponseHandler OnComplete, ServerManager.SetErrorHandler OnError)
    {
         // ids may be one user id or a comma-separated list; FacebookCatManager uses the first
         // form for the player's own score and the second for the friends leaderboard.
         string reqUrl = "mode=getMissionLeaders"
            + "&mission=" + mission
         + "&ids=" + ids;

        ServerManager.instance.GET(reqUrl, false, OnComplete, OnError);
    }

    // Receive json as a string and return result from php
    public void GetMapIds(string friendsIds, ServerManager.ResponseHandler OnComplete, ServerManager.SetErrorHandler OnError)
    {
        Debug.Log("Getting map ids");
        string reqUrl = "mode=getMapIds"
            + "&ids=" + friendsIds;

        ServerManager.instance.GET(reqUrl, false, OnComplete, OnError);
    }

    /// <summary>
    /// upgrade_coins carries the MULTIPLY bonus level and upgrade_speed the SPRINT level;
    /// ProcessSavedResources reads the same field names.
    /// </summary>
    public void InsertResources(string id, int coins, int milk, int upgrade_jump, int upgrade_magnet, int upgrade_coins, int upgrade_speed, ServerManager.SetErrorHandler OnError)
    {
        string reqUrl = "mode=insertResources"
            + "&id=" + id
            + "&coins=" + coins
            + "&milk=" + milk
            + "&upgrade_jump=" + upgrade_jump
            + "&upgrade_magnet=" + upgrade_magnet
            + "&upgrade_coins=" + upgrade_coins
            + "&upgrade_speed=" + upgrade_speed;

        ServerManager.instance.GET(reqUrl, false, InsertResponse, OnError);
    }


    public void GetResources(string id, ServerManager.ResponseHandler OnComplete, ServerManager.SetErrorHandler OnError)
    {
        string reqUrl = "mode=getResources"
            + "&id=" + id;

        ServerManager.instance.GET(reqUrl, false, OnComplete, OnError);
    }

    /// <summary>
    /// The reply holds one record with a MAX(mission) field, read by ProcessMaxLevel.
    /// </summary>
    public void GetMaxLevel(string id, ServerManager.ResponseHandler OnComplete, ServerManager.SetErrorHandler OnError)
    {
        string reqUrl = "mode=getMaxLevel"
            + "&id=" + id;

        ServerManager.instance.GET(reqUrl, false, OnComplete, OnError);
    }
}
