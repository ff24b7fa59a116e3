using UnityEngine;

public class PushNotificationsManager : MonoBehaviour 
{
	public static PushNotificationsManager instance;


	private string token;
	public static bool isError = false;
	public static string errorText = string.Empty;
	
	public void setError(string text, bool show)
	{
		isError = true;
		errorText = text;
		Debug.Log ("PushNotificationsManager Error: " + text);
	}
	
	void Awake()
	{
		if (instance == null) 
		{
			instance = this;
			DontDestroyOnLoad(this);
		} 
		else if (instance != this)
		{
			Destroy(gameObject);
			return;
		}
		PushNotificationsAndroid.InitPushwoosh();
		registerForRemoteNotifcations();
	}

	public void setUrbanAirshipCredentials(string key, string secret)
	{

	}
	
	public void registerForRemoteNotifcations()
	{
#if UNITY_IPHONE || UNITY_ANDROID
		PushNotificationsAndroid.registerForPushNotifications();
#endif
	}
	
	public void clearNotifications()
	{
		Debug.Log ("Clear");
		PushNotificationsAndroid.clearLocalNotifications();
	}

	public void registerDevice(string _token, string hwid)
	{
		token = _token;
		Util.Log ("PUSH TOKEN: " + token);
		Util.Log ("PUSH HWID: " + hwid);
		string request = "mode=registerPushDevice&token=" + token + "&hwid=" + hwid + "&platform=" + Application.platform.ToString ();
		ServerManager.instance.GET (request, false, delegate(JSONObject json) {
			
		}, setError);
	}
	
	public void updateStartTime()
	{
		Debug.Log("Register Update: " + token);
		if(token != null)
		{
			string request = "mode=missionStart&token=" + token;
			ServerManager.instance.GET (request, false, delegate(JSONObject json) {
				
			}, setError);
		}
	}
	
	
	
	
	void OnApplicationPause(bool pause)
	{
		if (!pause)
			clearNotifications();
	}
}
