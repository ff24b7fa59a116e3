/*
 * Sends HTTP GET and POST requests through one persistent singleton and runs each request as a
 * coroutine. Every reply must be a JSON envelope with "status" and "message" fields. A status of 0
 * passes "message" to the success callback. A missing field, a non-zero status or a connection
 * error instead reports a localized error text and then calls the optional failure callback.
 * Callers get the WWW object back at once, and the callbacks fire later.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System.Text.RegularExpressions;

public class ServerManager : MonoBehaviour {
	public const string URL = "http://app.catpirate.example/api.php?";
	public static ServerManager _instance;
	public static ServerManager instance
	{
		get
		{
			return _instance;
		}
	}
	void Awake()
	{
		Debug.Log ("SERVER");
		if (_instance == null) {
			_instance = this;
			DontDestroyOnLoad(this);
		}
		else if (_instance != this) {
			Destroy(gameObject);
		}
	}
	
	public delegate void SetErrorHandler(string text, bool show);
	public delegate void ResponseHandler(JSONObject json);
	
	/// <summary>
	/// args is appended to URL as it is, so the caller must pass an already-encoded query string
	/// such as "mode=log&amp;message=x".
	/// </summary>
	public WWW GET(string args, bool showError, ResponseHandler cbFun, SetErrorHandler setError, Handler ifErrorCbFun = null)
	{
		WWW www = new WWW(URL + args);
		StartCoroutine(GetResponse(www, showError, cbFun, setError, ifErrorCbFun));
		return www;
	}
	
	public delegate void Handler();
	
	/// <summary>
	/// Unlike GET, this takes a full url, never asks for the error to be shown and has no failure
	/// callback.
	/// </summary>
	public WWW POST(string url, Dictionary<string, string> post, ResponseHandler fun, SetErrorHandler setError)
	{
		WWWForm form = new WWWForm();
		foreach(KeyValuePair<string, string> post_arg in post)
		{
			form.AddField(post_arg.Key, post_arg.Value);
		}
		WWW www = new WWW(url, form);
		StartCoroutine(GetResponse(www, false, fun, setError));
		return www;
	}
	
	/// <summary>
	/// Because this is static it reads no instance state, but it still runs on the MonoBehaviour
	/// that called StartCoroutine.
	/// </summary>
	private static IEnumerator GetResponse(WWW www, bool showError, ResponseHandler cbFun, SetErrorHandler setError, Handler ifErrorCbFun = null)
	{
		yield return www;
		// check for errors
		if (www.error == null)
		{
			Util.Log(www.text);
			JSONObject obj = new JSONObject(www.text);//JSON
			// Server error
			if(!obj.HasField("status") || !obj.HasField("message"))
			{
				if(setError != null)
					setError(Localization.Get("Server.Error"), showError);
				if(ifErrorCbFun != null)
					ifErrorCbFun();
				yield break;
			}
			// A status field that is neither a number nor a string falls back to the default 0, so
			// it is treated as success.
			int status = getJsonInt(obj, "status");
			if(status == 0)
			{
				if(cbFun != null)
					cbFun(obj.GetField("message"));
				yield break;
			}
			else
			{
				Util.Log("Server Error " + status + ": " + parseJsonString(obj.GetField("message"), "Unknown Error"));
				if(setError != null)
					setError(Localization.Get("Server.Error"), showError);
				if(ifErrorCbFun != null)
					ifErrorCbFun();
				yield break;
			}
		} 
		else 
		{
			// Connection error
			if(setError != null)
				setError(Localization.Get("Server.ConnectionError"), showError);
			if(ifErrorCbFun != null)
				ifErrorCbFun();
			yield break;
		}
	}
	
	// Helpers
	public static int parseJsonInt(JSONObject j, int def = 0)
	{
		// Numbers are truncated toward zero by the cast, so 3.9 gives 3. Strings go through
		// int.Parse, which throws on text that is not numeric. Any other JSON type returns def.
		if(j.type == JSONObject.Type.NUMBER)
			return (int) j.n;
		if(j.type == JSONObject.Type.STRING)
			return int.Parse (j.str);
		return def;
	}
	
	public static int getJsonInt(JSONObject obj, string key, int def = 0)
	{
		if(!obj.HasField(key))
			return def;
		return parseJsonInt(obj.GetField (key), def);
	}
	
	public static string parseJsonString(JSONObject j, string def = "")
	{
		if(j.type == JSONObject.Type.NUMBER)
			return j.ToString ();
		if(j.type == JSONObject.Type.STRING)
			return j.str;
		return def;
	}
	
	public static string getJsonString(JSONObject obj, string key, string def = "")
	{
		if(!obj.HasField(key))
			return def;
		return parseJsonString (obj.GetField (key), def);
	}
}
