// Plain stand-in for Prime31 Facebook (sign-in service): a session opened on request; the user and friends come from facebook.json.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text.Json;
using UnityEngine;

public static class FacebookManager
{
    public static event Action sessionOpenedEvent;
    internal static void SessionOpened() { sessionOpenedEvent?.Invoke(); }
}

namespace Prime31
{
    public enum HTTPVerb { GET, POST, DELETE }

    public class FacebookFriend
    {
        public string id;
        public string name;
    }

    public class FacebookMeResult
    {
        public string id;
        public string name;
    }

    public class FacebookFriendsResult
    {
        public List<FacebookFriend> data;
    }

    public static class FacebookAndroid
    {
        internal static bool session;

        public static void init(bool printDebug) { }
        public static bool isSessionValid() { return session; }
        /// <summary>
        /// Opens the session at once and raises the event, with no sign-in screen and the
        /// permissions ignored, unlike the library, which signs the user in through Facebook.
        /// </summary>
        public static void loginWithReadPermissions(string[] permissions) { session = true; FacebookManager.SessionOpened(); }
        public static void logout() { session = false; }
    }

    public class Facebook
    {
        private class Data
        {
            public FacebookMeResult me { get; set; }
            public List<FacebookFriend> friends { get; set; }
        }

        public static readonly Facebook instance = new Facebook();
        private Data data;

        private Data Load()
        {
            if (data == null)
            {
                var file = Path.Combine(AppContext.BaseDirectory, "Facebook", "facebook.json");
                data = File.Exists(file)
                    ? JsonSerializer.Deserialize<Data>(File.ReadAllText(file), new JsonSerializerOptions { IncludeFields = true })
                    : new Data();
                if (data.me == null) Debug.LogError("Facebook: no user in " + file);
            }
            return data;
        }

        private string Error()
        {
            return !FacebookAndroid.session ? "Facebook session is not open" : Load().me == null ? "Facebook user unknown" : null;
        }

        public void getMe(Action<string, FacebookMeResult> completionHandler)
        {
            var error = Error();
            completionHandler(error, error == null ? new FacebookMeResult { id = data.me.id, name = data.me.name } : null);
        }

        public void getFriends(Action<string, FacebookFriendsResult> completionHandler)
        {
            var error = Error();
            completionHandler(error, error == null ? new FacebookFriendsResult { data = new List<FacebookFriend>(data.friends ?? new List<FacebookFriend>()) } : null);
        }

        public void graphRequest(string graphPath, HTTPVerb httpMethod, Action<string, object> completionHandler)
        {
            Debug.Log("Facebook: graphRequest " + httpMethod + " " + graphPath);
            // Nothing is sent to the Graph API here, and the callback always gets no error and a
            // null result.
            completionHandler(null, null);
        }
    }
}
