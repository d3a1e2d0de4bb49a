/*
 * Singleton MonoBehaviour that starts Google Analytics, AppsFlyer and Flurry when it wakes, and
 * sends each logged event on to Flurry, Google Analytics and GameAnalytics. Instance is null until
 * Awake runs, and the Google Analytics session started in Awake is stopped on application quit.
 */
using UnityEngine;
using System.Collections.Generic;
using Exceptions;

/// <summary>
/// Analytics manager.
/// You have to call event name and event value.
/// </summary>
internal class AnalyticsManager : MonoBehaviour
{
	private static AnalyticsManager inst;
	
	private GoogleAnalyticsV3 googleAnalytic;
	
	private Flurry flurryAnalytic;

    public static AnalyticsManager Instance
    {
        get
        {
            return inst;
        }
    }
	
	private void Awake()
	{
		inst = this;
		InitGoogleAnalytic();
		InitAppsFlyer();
		
		flurryAnalytic = gameObject.AddComponent<Flurry>();
	}
	
	private void OnApplicationQuit()
	{
		googleAnalytic.StopSession();
	}
	
	/// <summary>
	/// Sends a numeric design event to GameAnalytics alone, without touching Flurry or Google
	/// Analytics.
	/// </summary>
	public void LogGA(string eventPath, float value)
	{
		GameAnalyticsSDK.GameAnalytics.NewDesignEvent(eventPath, value);
	}
	
	/// <summary>
	/// Log analytic event
	/// </summary>
	/// <param name="eventName">Event category. i.e. "OpenWindow", "MenuTransition", <see cref="Events"/></param>
	/// <param name="eventKey">Event key. i.e. "JetEditorWindow", "Lobby:Play", <see cref="Events"/> </param>
	/// <param name="eventValue">Event value. i.e. "closed", "success"</param>
	public void LogEvent(string eventName, string eventKey, string eventValue)
	{
		// Flurry receives the key and value as a one-entry parameter map, while the other two
		// receive one joined string; e.g. ("OpenWindow", "Lobby:Play", "success") becomes
		// "OpenWindow:Lobby:Play:success".
		flurryAnalytic.LogEvent(eventName, new Dictionary<string, string> {{eventKey, eventValue}});
		googleAnalytic.LogScreen(eventName + ":" + eventKey + ":" + eventValue);
		GameAnalyticsSDK.GameAnalytics.NewDesignEvent(eventName + ":" + eventKey + ":" + eventValue);		
	}
	
	private void InitGoogleAnalytic()
	{
		googleAnalytic = gameObject.AddComponent<GoogleAnalyticsV3>();
		
		googleAnalytic.androidTrackingCode = "<google-analytics-tracking-id>";

		googleAnalytic.IOSTrackingCode = "<google-analytics-tracking-id>";

		googleAnalytic.otherTrackingCode = "<google-analytics-tracking-id>";

		googleAnalytic.productName = "UltraKill";

		googleAnalytic.bundleIdentifier = "<bundle-identifier>";

		// The bundle version is sent as the string "55".
		googleAnalytic.bundleVersion = 55.ToString();

		googleAnalytic.dispatchPeriod = 5;

		googleAnalytic.sampleFrequency = 100;

		googleAnalytic.logLevel = GoogleAnalyticsV3.DebugMode.VERBOSE;

		googleAnalytic.anonymizeIP = false;
		
		googleAnalytic.dryRun = false;
		
		googleAnalytic.sessionTimeout = 1800; //sec

		// Pending hits are dispatched before the new session is started.
		googleAnalytic.DispatchHits();
		
		googleAnalytic.StartSession();
	}
	
	private void InitAppsFlyer()
	{
		AppsFlyer.setAppsFlyerKey("<appsflyer-dev-key>");
		AppsFlyer.trackAppLaunch();
	}
}
