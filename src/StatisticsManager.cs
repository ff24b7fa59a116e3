using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// Wraps the Flurry Android plugin behind static methods for analytics. Awake picks the API key by
/// platform, keeps one persistent instance and starts the session. The plain log methods forward
/// straight to the plugin. The purchase and item helpers build parameter dictionaries keyed by the
/// readonly name strings at the bottom of the class, and they add the player level read from
/// MissionManager.
/// </summary>
public class StatisticsManager : MonoBehaviour
{
	/// <summary>
	/// This is static so that the static session start can read it. It is set only in Awake, and on
	/// a platform that is neither Android nor iOS it keeps its previous value.
	/// </summary>
	private static string apiKey;
	public static StatisticsManager instance;
	void Awake()
	{
		if (AppParameters.CurrentPlatformType == AppParameters.PlatformType.Android) 
		{
			apiKey = "YOUR_FLURRY_ANDROID_API_KEY";
		} 
		else if (AppParameters.CurrentPlatformType == AppParameters.PlatformType.iOS)
		{
			apiKey = "YOUR_FLURRY_IOS_API_KEY";
		} 
		else 
		{
			Debug.LogError("StatisticsManager does not support  the platform");
		}
		
		if (instance == null) 
		{
			instance = this;
			DontDestroyOnLoad(this);
		} 
		else if (instance != this)
		{
			Destroy(gameObject);
		}
		InitStatisticsSession();
	}
	
	/// <summary>
	/// Clearing instance on quit lets a later Awake register itself again.
	/// </summary>
	void OnApplicationQuit()
	{
		instance = null;
	}
	
	private static void InitStatisticsSession()
	{
		FlurryAndroid.onStartSession( apiKey, false, false );
		FlurryAndroid.setLogEnabled(false);
	}
	
	public static void logEvent(string eventName)
	{
		FlurryAndroid.logEvent( eventName, false );
	}
	
	/// <summary>
	/// This starts a timed event that stays open until endTimedEvent is called with the same name.
	/// </summary>
	public static void logTimedEvent(string eventName)
	{
		FlurryAndroid.logEvent(eventName, true);
	}
	
	public static void logEventWithParameters(string eventName, Dictionary<string, string> parameters, bool isTimed)
	{
		FlurryAndroid.logEvent (eventName, parameters, isTimed);
	}
	
	public static void endTimedEvent(string eventName)
	{
		FlurryAndroid.endTimedEvent(eventName);
	}
	
	public static void endTimedEvent(string eventName, Dictionary<string, string> parameters)
	{
		FlurryAndroid.endTimedEvent(eventName, parameters);
	}
	
	/// <summary>
	/// Dictionary.Add throws on a duplicate key, so the five keys used here must stay distinct.
	/// MissionManager.Instance must exist before this is called.
	/// </summary>
	private static void logPurchase (string type, string currency, string price, string count, string packId)
	{
		Dictionary<string,string> myParameter = new Dictionary<string,string>();
		myParameter.Add(StatisticsManager.price, price);
		myParameter.Add(StatisticsManager.count, count);
		myParameter.Add(StatisticsManager.packId, packId);
		myParameter.Add (StatisticsManager.currency, currency);
		myParameter.Add(playerLevel, MissionManager.Instance.PlayerLevel.ToString());
		
		StatisticsManager.logEventWithParameters (type, myParameter, false);
	}

	/// <summary>
	/// This logs an event named "coins" with "milk" as its currency.
	/// </summary>
	public static void logCoinsPurchase( string price, string count, string packId)
	{
		logPurchase (coins, milk, price, count, packId);
	}
	
	/// <summary>
	/// This logs an event named "milk" with "realMoney" as its currency.
	/// </summary>
	public static void logMilkPurchase( string price, string count, string packId)
	{
		logPurchase (milk, realMoney, price, count, packId);
	}

	/// <summary>
	/// The event name is the booster's enum text. For example, forMilk true with price 5 and count
	/// 2 gives currency "milk", price "5" and count "2".
	/// </summary>
	public static void logBoosterPurchase (Boosters.Booster booster, bool forMilk, int price, int count, string packId)
	{
		logPurchase(booster.ToString (), forMilk ? milk : coins,  price.ToString(), count.ToString(), packId);
	}

	/// <summary>
	/// This needs a current mission, because missionIndex is read from
	/// MissionManager.Instance.Current.
	/// </summary>
	public static void logItemApplied (string type)
	{
		Dictionary<string,string> myParameter = new Dictionary<string,string>();
		myParameter.Add(missionId, MissionManager.Instance.Current.missionIndex.ToString());
		myParameter.Add(playerLevel, MissionManager.Instance.PlayerLevel.ToString());
		myParameter.Add(itemType, type);
		
		StatisticsManager.logEventWithParameters (itemApplied, myParameter, false);
	}

	
	//------- statictics events names mapping
	
	public static readonly string startLevel = "startLevel";
	/// <summary>
	/// These strings are sent as event names or parameter keys, so changing one changes what the
	/// analytics service receives.
	/// </summary>
	public static readonly string missionId = "missionId";
	public static readonly string difficulty = "difficulty";
	public static readonly string completed = "completed";
	public static readonly string interrupted = "interrupted";
	public static readonly string buyContinue = "buyContinue";
	public static readonly string segmentid = "segmentId";
	public static readonly string missionReplay = "missionReplay";
	
	public static readonly string price = "price";	
	public static readonly string currency = "currency";
	public static readonly string count = "count";
	public static readonly string packId = "packId";
	public static readonly string playerLevel = "playerLevel";
	
	public static readonly string inGameplayPurchase = "inGameplayPurchase";
	public static readonly string inShopPurchase = "inShopPurchase";
	
	public static readonly string realMoney = "realMoney";
	public static readonly string milk = "milk";
	public static readonly string coins = "coins";
	
	public static readonly string itemApplied = "itemApplied";
	public static readonly string itemType = "itemType";
}
