// Stands in for the Google Play Games plugin (PlayGameServices, GPGManager, namespace GooglePlayGames): never signed in.
using System;
using System.Collections.Generic;
using UnityEngine;

public static class PlayGameServices
{
    // Sign-in fails: the failure event is raised on the next frame, as the plugin answers later.
    public static void authenticate() { GPGManager.FailAuthenticationNextFrame(); }
    public static void signOut() { }
    public static bool isSignedIn() { return false; }
    public static void enableDebugLog(bool enable) { }
    public static List<GPGAchievementMetadata> getAllAchievementMetadata() { return new List<GPGAchievementMetadata>(); }
    public static GPGPlayerInfo getLocalPlayerInfo() { return new GPGPlayerInfo(); }
    public static void unlockAchievement(string id, bool showsCompletionNotification) { }
    public static void incrementAchievement(string id, int steps) { }
    public static void submitScore(string leaderboardId, long score) { }
    public static void showAchievements() { }
    public static void showLeaderboards() { }
    public static void loadCloudDataForKey(int key, bool useRemoteDataForConflictResolution) { }
    public static void setStateData(string data, int key) { }
    public static void deleteCloudDataForKey(int key, bool useRemoteDataForConflictResolution) { }
}

// The plugin's callback receiver, which raises the static events.
public class GPGManager : MonoBehaviour
{
    public static event Action<string> authenticationSucceededEvent;
    public static event Action<string> authenticationFailedEvent;
    public static event Action<int, string> loadCloudDataForKeySucceededEvent;
    public static event Action<string> loadCloudDataForKeyFailedEvent;

    // One short-lived receiver per attempt: it raises the failure on its first Update, then goes.
    internal static void FailAuthenticationNextFrame()
    {
        var go = new GameObject("GPGManager");
        DontDestroyOnLoad(go);
        go.AddComponent<GPGManager>();
    }

    private void Update()
    {
        if (authenticationFailedEvent != null) authenticationFailedEvent("not signed in");
        Destroy(gameObject);
    }
}

public class GPGAchievementMetadata
{
    public string achievementId;
    public int state;
    public int completedSteps;
    public int numberOfSteps;
}

public class GPGPlayerInfo
{
    public string playerId = string.Empty;
}

namespace GooglePlayGames { internal static class UsedByImport { } }
