// Plain stand-in for the Pushwoosh push service: registration hands a random token and device id to registerDevice(token, hwid) on a later frame.
using System;
using System.Reflection;
using UnityEngine;

public static class PushNotificationsAndroid
{
    private static readonly string token = Guid.NewGuid().ToString("N") + Guid.NewGuid().ToString("N");
    private static readonly string hwid = Guid.NewGuid().ToString("N").Substring(0, 16);

    // Delivers once, on a frame after the one it was made in, then destroys itself.
    private class Callback : MonoBehaviour
    {
        internal int frame;

        void Update()
        {
            if (Time.frameCount <= frame) return;
            foreach (var go in Engine.Objects)
            {
                if (!go.activeInHierarchy) continue;
                foreach (var c in go.GetComponents<MonoBehaviour>())
                {
                    var m = c.GetType().GetMethod("registerDevice", BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, new[] { typeof(string), typeof(string) }, null);
                    if (m == null || !c.enabled) continue;
                    try { m.Invoke(c, new object[] { token, hwid }); }
                    catch (TargetInvocationException e) { Debug.LogException(e.InnerException); }
                }
            }
            Destroy(gameObject);
        }
    }

    public static void InitPushwoosh() { Debug.Log("Pushwoosh: init"); }

    public static void registerForPushNotifications()
    {
        var go = new GameObject("~Pushwoosh");
        go.AddComponent<Callback>().frame = Time.frameCount;
        UnityEngine.Object.DontDestroyOnLoad(go);
    }

    public static void clearLocalNotifications() { Debug.Log("Pushwoosh: clearLocalNotifications"); }
}
