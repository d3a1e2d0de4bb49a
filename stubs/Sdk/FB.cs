// Stands in for the Facebook SDK (FB, FBResult, namespaces Facebook and Facebook.MiniJSON): never logged in.
using System;
using System.Collections.Generic;

public static class FB
{
    public static class AppEventNames
    {
        public const string AchievedLevel = "fb_mobile_level_achieved";
    }

    public static bool IsLoggedIn { get { return false; } }

    public static string AccessToken { get { return string.Empty; } }

    public static void Init(Action onInitComplete, string appId = null)
    {
        if (onInitComplete != null) onInitComplete();
    }

    // The user is never logged in here, so the callback always sees a cancelled login.
    public static void Login(string scope, Action<FBResult> callback)
    {
        if (callback != null) callback(new FBResult());
    }

    public static void Logout() { }

    public static void AppRequest(string message, string title) { }

    public static void Feed(string picture) { }

    public static void LogAppEvent(string name, float valueToSum, Dictionary<string, object> parameters) { }
}

public class FBResult { }

namespace Facebook { internal static class UsedByImport { } }
namespace Facebook.MiniJSON { internal static class UsedByImport { } }
