// Stands in for the Google Play Games plugin (PlayGameServices, GPGManager, namespace GooglePlayGames): signs in
// when asked, with no real account: as the player id in the PlayerPrefs key "PlayGamesPlayer", else one made from the
// device id. Each player's cloud slots, achievements and best scores are kept in one JSON file: the path in the
// PlayerPrefs key "PlayGamesCloud", else beside the preferences file (playerprefs.playgames.json). Starts pointed at
// one file and signed in as one player share them. The achievements and leaderboards screens print as text.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Json;
using UnityEngine;

public static class PlayGameServices
{
    // The service's settings of the incremental achievements: their steps, as the game's calls give them. The others
    // take one step.
    static readonly Dictionary<string, int> Steps = new Dictionary<string, int>
    {
        { "GLIDERS_ACHIEVEMENT_ID", 1000 }, { "ACHIEVEMENT_ID_PLACEHOLDER", 1000 }, { "CgkI6crzy40BEAIQCg", 1000 },
        { "CgkI6crzy40BEAIQBg", 1000 }, { "CgkI6crzy40BEAIQBw", 1000 }, { "CgkI6crzy40BEAIQCA", 1000 },
        { "CgkI6crzy40BEAIQCQ", 1000 }, { "CgkI6crzy40BEAIQCw", 500 }, { "CgkI6crzy40BEAIQFg", 100 },
        { "<achievement-id-buyweapon-1>", 5 }, { "<achievement-id-buyweapon-2>", 25 }, { "<achievement-id-buyweapon-3>", 50 },
    };

    class Player
    {
        public Dictionary<int, string> Slots = new Dictionary<int, string>();
        public Dictionary<string, GPGAchievementMetadata> Achievements = new Dictionary<string, GPGAchievementMetadata>();
        public Dictionary<string, long> Scores = new Dictionary<string, long>();
    }

    static readonly JsonSerializerOptions Json = new JsonSerializerOptions { IncludeFields = true, WriteIndented = true, Encoder = System.Text.Encodings.Web.JavaScriptEncoder.UnsafeRelaxedJsonEscaping };

    // The signed-in player's part of the cloud file (an empty one when signed out); change alters it and the file
    // is written back.
    static Player Cloud(Action<Player> change = null)
    {
        string id = GPGManager.Player, path = PlayerPrefs.GetString("PlayGamesCloud", Path.ChangeExtension(PlayerLoop.PrefsPath, ".playgames.json"));
        if (id == null) return new Player();
        var all = File.Exists(path) ? JsonSerializer.Deserialize<Dictionary<string, Player>>(File.ReadAllText(path), Json) : new Dictionary<string, Player>();
        Player p;
        if (!all.TryGetValue(id, out p)) all[id] = p = new Player();
        if (change != null)
        {
            change(p);
            File.WriteAllText(path, JsonSerializer.Serialize(all, Json));
        }
        return p;
    }

    static GPGAchievementMetadata Achievement(Player p, string id)
    {
        GPGAchievementMetadata a;
        int steps;
        if (!p.Achievements.TryGetValue(id, out a))
            p.Achievements[id] = a = new GPGAchievementMetadata { achievementId = id, state = 1, numberOfSteps = Steps.TryGetValue(id, out steps) ? steps : 1 };
        return a;
    }

    // The sign-in is answered on a later frame, as the plugin answers.
    public static void authenticate()
    {
        string id = PlayerPrefs.GetString("PlayGamesPlayer", string.Empty);
        GPGManager.SignIn(id != string.Empty ? id : "player-" + SystemInfo.deviceUniqueIdentifier.Substring(0, 12));
    }
    public static void signOut() { GPGManager.SignIn(null); }
    public static bool isSignedIn() { return GPGManager.Player != null; }
    public static void enableDebugLog(bool enable) { }

    public static List<GPGAchievementMetadata> getAllAchievementMetadata()
    {
        var all = Steps.ToDictionary(s => s.Key, s => new GPGAchievementMetadata { achievementId = s.Key, state = 1, numberOfSteps = s.Value });
        foreach (var a in Cloud().Achievements) all[a.Key] = a.Value;
        return all.Values.ToList();
    }

    public static GPGPlayerInfo getLocalPlayerInfo() { return new GPGPlayerInfo { playerId = GPGManager.Player ?? string.Empty }; }
    public static void unlockAchievement(string id, bool showsCompletionNotification) { Cloud(p => Achievement(p, id).state = 0); }

    public static void incrementAchievement(string id, int steps)
    {
        Cloud(p =>
        {
            var a = Achievement(p, id);
            a.completedSteps = Math.Min(a.completedSteps + steps, a.numberOfSteps);
            if (a.completedSteps == a.numberOfSteps) a.state = 0;
        });
    }

    public static void submitScore(string leaderboardId, long score)
    {
        Cloud(p => { long best; if (!p.Scores.TryGetValue(leaderboardId, out best) || score > best) p.Scores[leaderboardId] = score; });
    }

    public static void showAchievements()
    {
        Console.WriteLine("Achievements of " + GPGManager.Player + ":");
        foreach (var a in Cloud().Achievements.Values)
            Console.WriteLine("  " + a.achievementId + (a.state == 0 ? " unlocked" : " " + a.completedSteps + "/" + a.numberOfSteps + " steps"));
    }

    public static void showLeaderboards()
    {
        Console.WriteLine("Leaderboards of " + GPGManager.Player + ":");
        foreach (var s in Cloud().Scores)
            Console.WriteLine("  " + s.Key + ": " + s.Value);
    }

    // An empty slot answers with the failure event, on a later frame.
    public static void loadCloudDataForKey(int key, bool useRemoteDataForConflictResolution)
    {
        string data;
        GPGManager.CloudLoaded(key, Cloud().Slots.TryGetValue(key, out data) ? data : null);
    }
    public static void setStateData(string data, int key) { Cloud(p => p.Slots[key] = data); }
    public static void deleteCloudDataForKey(int key, bool useRemoteDataForConflictResolution) { Cloud(p => p.Slots.Remove(key)); }
}

// The plugin's callback receiver, which raises the static events. One object per start holds the sign-in (a new
// start is signed out) and raises the answers queued before its Update (those they queue wait a frame).
#pragma warning disable CS0067 // the game subscribes to the failure; this sign-in does not fail
public class GPGManager : MonoBehaviour
{
    public static event Action<string> authenticationSucceededEvent;
    public static event Action<string> authenticationFailedEvent;
    public static event Action<int, string> loadCloudDataForKeySucceededEvent;
    public static event Action<string> loadCloudDataForKeyFailedEvent;

    static GPGManager receiver;
    readonly Queue<Action> answers = new Queue<Action>();
    string player;

    internal static string Player { get { return receiver == null ? null : receiver.player; } }

    static void Later(Action answer)
    {
        if (receiver == null)
        {
            var go = new GameObject("GPGManager");
            DontDestroyOnLoad(go);
            receiver = go.AddComponent<GPGManager>();
        }
        receiver.answers.Enqueue(answer);
    }

    // Signs in as that player on a later frame; null signs out now.
    internal static void SignIn(string id)
    {
        if (id == null)
        {
            if (receiver != null) receiver.player = null;
            return;
        }
        Later(() =>
        {
            receiver.player = id;
            Debug.Log("Play Games: signed in as " + id);
            if (authenticationSucceededEvent != null) authenticationSucceededEvent(id);
        });
    }

    internal static void CloudLoaded(int key, string data)
    {
        Later(() =>
        {
            if (data == null) { if (loadCloudDataForKeyFailedEvent != null) loadCloudDataForKeyFailedEvent("no data in slot " + key); }
            else if (loadCloudDataForKeySucceededEvent != null) loadCloudDataForKeySucceededEvent(key, data);
        });
    }

    private void Update()
    {
        for (int n = answers.Count; n > 0; n--) answers.Dequeue()();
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
