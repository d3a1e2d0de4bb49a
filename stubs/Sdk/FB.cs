// Stands in for the Facebook SDK (FB, FBResult, namespaces Facebook and Facebook.MiniJSON). A login succeeds
// with the user id in the PlayerPrefs key "fb_user_id" (cancelled while it is empty) and answers on a later
// frame; the friends query answers the ids listed, comma-separated, in "fb_friends"; Feed and AppRequest
// print what they would post.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public static class FB
{
    public static class AppEventNames
    {
        public const string AchievedLevel = "fb_mobile_level_achieved";
    }

    static string userId = string.Empty;

    public static bool IsLoggedIn { get { return userId.Length > 0; } }

    public static string UserId { get { return userId; } }

    public static string AccessToken { get { return string.Empty; } }

    public static void Init(Action onInitComplete, string appId = null)
    {
        if (onInitComplete != null) onInitComplete();
    }

    public static void Login(string scope, Action<FBResult> callback)
    {
        FBAnswer.NextFrame(() =>
        {
            userId = PlayerPrefs.GetString("fb_user_id", string.Empty).Trim();
            if (callback != null) callback(new FBResult());
        });
    }

    public static void Logout() { userId = string.Empty; }

    // Answers {"data":[{"id":"..."},...]}, as the friends query does.
    public static void API(string query, Action<FBResult> callback)
    {
        var ids = PlayerPrefs.GetString("fb_friends", string.Empty).Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries);
        string text = "{\"data\":[" + string.Join(",", ids.Select(id => "{\"id\":\"" + id.Trim() + "\"}")) + "]}";
        FBAnswer.NextFrame(() => callback(new FBResult { Text = text }));
    }

    public static void AppRequest(string message, string title)
    {
        Console.WriteLine("Facebook request from " + userId + ": " + title + " / " + message);
    }

    public static void Feed(string picture)
    {
        Console.WriteLine("Facebook post by " + userId + ": " + picture);
    }

    public static void LogAppEvent(string name, float valueToSum, Dictionary<string, object> parameters) { }
}

public class FBResult
{
    public string Text { get; set; }
}

// One short-lived receiver per answer: it runs the answer on its first Update, then goes.
public class FBAnswer : MonoBehaviour
{
    private Action answer;

    internal static void NextFrame(Action answer)
    {
        var go = new GameObject("FBAnswer");
        DontDestroyOnLoad(go);
        go.AddComponent<FBAnswer>().answer = answer;
    }

    private void Update()
    {
        Destroy(gameObject);
        answer();
    }
}

namespace Facebook { internal static class UsedByImport { } }
namespace Facebook.MiniJSON
{
    public static class Json
    {
        public static object Deserialize(string json) { return PelraRel.MiniJSON.Json.Deserialize(json); }
    }
}
