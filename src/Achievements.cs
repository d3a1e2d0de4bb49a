/*
 * Tracks Google Play Games achievement progress locally so that repeated unlocks or increments
 * skip the service once an achievement is recorded as done. Init fills a static dictionary keyed
 * by achievement id from the plugin's metadata. Unlock and Increment create a locked entry for
 * unknown ids, forward the call through PluginManager, then update the cached state, and
 * IsNeedCheckHero10sec reads that cache. A state of 0 marks an entry as finished and 1 marks it as
 * still locked. Calling Init later replaces the whole dictionary and discards any state set before
 * it.
 */
using System.Linq;
using UnityEngine;
using System.Collections.Generic;
using GooglePlayGames;


public class Achievements 
{
	/// <summary>
	/// Achievement ids used as dictionary keys and passed to the plugin calls.
	/// </summary>
	public const string level5 = "<achievement-id-level5>";
	public const string level15 = "<achievement-id-level15>";
	public const string level30 = "<achievement-id-level30>";
	
	// Total kills achievements
	public const string destroyer = "<achievement-id-destroyer>";
	public const string shooter = "<achievement-id-shooter>";
	public const string assault = "<achievement-id-assault>";
	public const string sniper = "<achievement-id-sniper>";
	public const string demolisher = "<achievement-id-demolisher>";
	public const string spy = "<achievement-id-spy>";
	public const string headhunter = "<achievement-id-headhunter>";
	
	// Other achievements
	public const string guns5 = "<achievement-id-guns5>";
	public const string guns25 = "<achievement-id-guns25>";
	public const string guns50 = "<achievement-id-guns50>";
	public const string triplekill = "<achievement-id-triplekill>";
	public const string quadrakill = "<achievement-id-quadrakill>";
	public const string slicesniper = "<achievement-id-slicesniper>";
	public const string respawn15 = "<achievement-id-respawn15>";
	public const string hero10sec = "<achievement-id-hero10sec>";
	public const string berserk = "<achievement-id-berserk>";
	public const string ultraviolence = "<achievement-id-ultraviolence>";
	public const string exclisive = "<achievement-id-exclisive>";
	public const string bulletproof = "<achievement-id-bulletproof>";
	public const string dieafterkill = "<achievement-id-dieafterkill>";
	public const string jumper = "<achievement-id-jumper>";
	public const string tutorial = "<achievement-id-tutorial>";
	public const string firstKill = "<achievement-id-firstkill>";

    #region Achievements
    /// <summary>
    /// Null until Init or the first Unlock or Increment runs; shared by all the static methods.
    /// </summary>
    private static Dictionary<string, GPGAchievementMetadata> achievementsData;

    public static void Unlock(string key)
    {
        if (achievementsData == null)
            achievementsData = new Dictionary<string, GPGAchievementMetadata>();
        // An id missing from the metadata is treated as locked, so the unlock is still sent.
        if (!achievementsData.ContainsKey(key))
            achievementsData[key] = new GPGAchievementMetadata() { state = 1 };
        if (achievementsData[key].state == 0)
            return;
        PluginManager.Instance.UnlockAchievement(key);
        achievementsData[key].state = 0;
    }

    /// <summary>
    /// Adds value to the cached completedSteps and marks the entry done once it reaches
    /// numberOfSteps; e.g. 8 of 10 steps plus Increment(key, 3) gives 11, state becomes 0, and
    /// later calls return before reaching the plugin.
    /// </summary>
    public static void Increment(string key, int value = 1, int max = 857209)
    {
        if (achievementsData == null)
            achievementsData = new Dictionary<string, GPGAchievementMetadata>();
        if (!achievementsData.ContainsKey(key))
            achievementsData[key] = new GPGAchievementMetadata() { state = 1 };
        if (achievementsData[key].state == 0)
            return;
        PluginManager.Instance.IncrementAchievement(key, value, max);
        achievementsData[key].completedSteps += value;
        if (achievementsData[key].completedSteps >= achievementsData[key].numberOfSteps)
        {
            achievementsData[key].state = 0;
        }
    }

    public static void Init()
    {
        var data = PlayGameServices.getAllAchievementMetadata();
        // ToDictionary throws if two metadata entries share an achievementId.
        achievementsData = data.ToDictionary(o => o.achievementId);
    }

	/// <summary>
    /// Returns true if Achievement " Hero 10 sec " in locked status
    /// </summary>
    /// <returns><c>true</c>, if need check hero10sec was ised, <c>false</c> otherwise.</returns>
    public static bool IsNeedCheckHero10sec()
    {
        // Returns false before Init, Unlock or Increment has created the dictionary, and for any
        // id the dictionary lacks.
        if (achievementsData == null)
            return false;
        if (!achievementsData.ContainsKey(hero10sec))
            return false;
        else
        {
            if (achievementsData[hero10sec].state == 1)
                return true;
            else
                return false;
        }
    }
    #endregion
}
