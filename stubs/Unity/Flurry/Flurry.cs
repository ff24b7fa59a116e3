// Plain stand-in for the Flurry analytics service: each call writes one line to the log.
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public static class FlurryAndroid
{
    /// <summary>
    /// Only writes to the log; nothing reaches the Flurry service, and the API key and flags are
    /// ignored.
    /// </summary>
    private static void Log(string text) { Debug.Log("Flurry: " + text); }

    private static string Format(Dictionary<string, string> parameters)
    {
        return parameters == null ? "" : " {" + string.Join(", ", parameters.Select(p => p.Key + "=" + p.Value)) + "}";
    }

    public static void onStartSession(string apiKey, bool enableTestAds, bool enableErrorReporting) { Log("onStartSession"); }
    public static void setLogEnabled(bool enable) { Log("setLogEnabled " + enable); }
    public static void logEvent(string eventName, bool isTimed) { logEvent(eventName, null, isTimed); }
    public static void logEvent(string eventName, Dictionary<string, string> parameters, bool isTimed) { Log("logEvent " + eventName + Format(parameters) + (isTimed ? " timed" : "")); }
    public static void endTimedEvent(string eventName) { endTimedEvent(eventName, null); }
    public static void endTimedEvent(string eventName, Dictionary<string, string> parameters) { Log("endTimedEvent " + eventName + Format(parameters)); }
}
