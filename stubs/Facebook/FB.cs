// Stand-in for the Facebook SDK for Unity (a sign-in service): Init, Login and the dialogs answer
// one frame later, as the SDK's callbacks do; API answers the Graph paths that the social panel
// reads from the users in users.json, of whom the first is the player who logs in.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Json;
using System.Text.RegularExpressions;
using UnityEngine;

namespace Facebook
{
    public delegate void InitDelegate();
    public delegate void HideUnityDelegate(bool isUnityShown);
    public delegate void FacebookDelegate(FBResult result);

    public enum HttpMethod
    {
        GET,
        POST
    }

    public class FBResult
    {
        public FBResult(string text, string error)
        {
            Text = text;
            Error = error;
        }

        public string Text { get; }
        public string Error { get; }
    }

    public class FBUser
    {
        public string Id { get; set; }
        public string Name { get; set; }
        public long? Score { get; set; }
        /// <summary>The picture's URL; the blank placeholder when not set.</summary>
        public string Picture { get; set; }
    }

    public static class FB
    {
        static readonly JsonSerializerOptions web = new JsonSerializerOptions(JsonSerializerDefaults.Web);
        static readonly string blank = new Uri(Path.Combine(AppContext.BaseDirectory, "blank.png")).AbsoluteUri;
        static HideUnityDelegate onHide;
        static readonly MonoBehaviour runner = new GameObject("FacebookSDK").AddComponent<MonoBehaviour>();

        /// <summary>users[0] is the player; a test may add users.</summary>
        public static readonly List<FBUser> users = JsonSerializer.Deserialize<List<FBUser>>(File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "users.json")), web);

        /// <summary>The recipients of each AppRequest dialog, in the order they were sent.</summary>
        public static readonly List<string[]> requests = new List<string[]>();

        public static bool IsInitialized { get; private set; }
        public static bool IsLoggedIn { get; private set; }

        public static void Init(InitDelegate onInitComplete, HideUnityDelegate onHideUnity, string authResponse)
        {
            onHide = onHideUnity;
            IsInitialized = true;
            Later(() => onInitComplete());
        }

        public static void ActivateApp() => Debug.Log("FB: app activated");

        public static void Login(string scope, FacebookDelegate callback)
        {
            Dialog(() =>
            {
                IsLoggedIn = true;
                Debug.Log("FB: " + users[0].Name + " logged in with " + scope);
            }, callback);
        }

        public static void Logout() => IsLoggedIn = false;

        public static void AppRequest(string message, string[] to, List<object> filters, string[] excludeIds, int? maxRecipients, string data, string title, FacebookDelegate callback)
        {
            Dialog(() =>
            {
                requests.Add(to);
                Debug.Log("FB: " + title + " \"" + message + "\" sent to " + to.Length + " friends");
            }, callback);
        }

        public static void API(string query, HttpMethod method, FacebookDelegate callback, Dictionary<string, string> formData = null)
        {
            string text = IsLoggedIn ? Graph(query.TrimStart('/'), method, formData) : null;
            string error = IsLoggedIn ? (text == null ? "Unknown path: " + query : null) : "Not logged in";
            Later(() => callback(new FBResult(text, error)));
        }

        static string Graph(string path, HttpMethod method, Dictionary<string, string> formData)
        {
            if (path == "me/scores" && method == HttpMethod.POST)
            {
                users[0].Score = long.Parse(formData["score"]);
                return "{\"success\":true}";
            }
            if (path == "app/scores?fields=score")
            {
                var scores = users.Where(u => u.Score != null).OrderByDescending(u => u.Score);
                return JsonSerializer.Serialize(new { data = scores.Select(u => new { score = u.Score, user = new { id = u.Id, name = u.Name } }) });
            }
            Match m = Regex.Match(path, @"^me/invitable_friends\?limit=(\d+)$");
            if (m.Success)
            {
                var friends = users.Skip(1).Take(int.Parse(m.Groups[1].Value));
                return JsonSerializer.Serialize(new { data = friends.Select(u => new { id = u.Id, name = u.Name, picture = Picture(u) }) });
            }
            m = Regex.Match(path, @"^(\w+)/picture\?redirect=false$");
            FBUser user = users.Find(u => m.Success && u.Id == m.Groups[1].Value);
            return user == null ? null : JsonSerializer.Serialize(Picture(user));
        }

        static object Picture(FBUser user) => new { data = new { url = user.Picture ?? blank } };

        /// <summary>A dialog covers the game (the hide callback gets false) until it answers a frame later.</summary>
        static void Dialog(Action act, FacebookDelegate callback)
        {
            onHide?.Invoke(false);
            Later(() =>
            {
                act();
                onHide?.Invoke(true);
                callback(new FBResult("{}", null));
            });
        }

        /// <summary>Calls back on the next frame, from the SDK's own object in the scene.</summary>
        static void Later(Action callback)
        {
            runner.StartCoroutine(NextFrame(callback));
        }

        static IEnumerator NextFrame(Action callback)
        {
            yield return null;
            callback();
        }
    }
}
