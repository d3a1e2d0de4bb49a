// Stands in for the analytics, ads and notification plugins (Flurry, GoogleAnalyticsV3, GameAnalytics, AppsFlyer, Chartboost, LocalNotificationPlugin): they take the calls and do nothing.
using System.Collections.Generic;
using UnityEngine;

public class Flurry : MonoBehaviour
{
    public void LogEvent(string eventName, Dictionary<string, string> parameters) { }
}

public class GoogleAnalyticsV3 : MonoBehaviour
{
    public enum DebugMode { VERBOSE }

    public string androidTrackingCode;
    public string IOSTrackingCode;
    public string otherTrackingCode;
    public string productName;
    public string bundleIdentifier;
    public string bundleVersion;
    public int dispatchPeriod;
    public int sampleFrequency;
    public int sessionTimeout;
    public DebugMode logLevel;
    public bool anonymizeIP;
    public bool dryRun;

    public void DispatchHits() { }
    public void StartSession() { }
    public void StopSession() { }
    public void LogScreen(string title) { }
}

namespace GameAnalyticsSDK
{
    public static class GameAnalytics
    {
        public static void NewDesignEvent(string eventName) { }
        public static void NewDesignEvent(string eventName, float eventValue) { }
    }
}

public static class AppsFlyer
{
    public static void setAppsFlyerKey(string key) { }
    public static void trackAppLaunch() { }
    public static void trackEvent(string eventName, string eventValue) { }
}

namespace ChartboostSDK
{
    public class Chartboost : MonoBehaviour { }
}

public static class LocalNotificationPlugin
{
    public static void CancelNotification(int id) { }

    public static void SendRepeatingNotification(int id, long delaySeconds, long timeoutSeconds, string title, string message,
        Color32 bgColor, bool sound, bool vibrate, bool lights, string bigIcon) { }
}
