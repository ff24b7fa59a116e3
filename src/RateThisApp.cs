/*
 * Button handlers for the rating prompt. Each one records the choice under "rateApp.isRate" in
 * PlayerPrefs, with 1 for yes, -1 for no and 0 for later. Each then hides the prompt through the
 * GameAttribute flag. Later also stores the current time in dateFormat and resets "rateApp.starts"
 * to 0.
 */
using UnityEngine;
using System;

public class RateThisApp : MonoBehaviour 
{
	public static readonly string dateFormat = "yyyy-MM-dd HH:mm:ss";

	void HideGUI()
	{
        GameAttribute.gameAttribute.RateAppUI = false;
	}

	private float getiOSVersion()
	{
		float version = -1;
		
		var str = SystemInfo.operatingSystem.Replace("iPhone OS ", string.Empty);
		
		float.TryParse(str.Substring(0, 1), out version);
		return version;
	}
	
	public void YesButton()
	{
		PlayerPrefs.SetInt("rateApp.isRate", 1);
		// The prefs are saved before the store page opens.
		PlayerPrefs.Save();
        
		Debug.Log("Yes");
		HideGUI();
		Application.OpenURL("market://details?id=com.brivodor.catpirate");
	}
	
	public void NoButton()
	{
        Util.Log("No");
        
		PlayerPrefs.SetInt("rateApp.isRate", -1);
		PlayerPrefs.Save();
		
		HideGUI();
	}
	
	public void LaterButton()
	{
        Util.Log("Later: " + DateTime.Now.ToString(dateFormat));
		
		PlayerPrefs.SetString("rateApp.Date", DateTime.Now.ToString(dateFormat));
		PlayerPrefs.SetInt("rateApp.isRate", 0);
		PlayerPrefs.SetInt("rateApp.starts", 0);
		PlayerPrefs.Save();
		
		HideGUI();
	}
}
