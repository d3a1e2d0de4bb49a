/*
 * Holds one player's profile data on top of AccountInfo: match statistics, a premium flag, peak
 * Elo and equipment lists. Profile formats WinPercent with "0.0%", so 0.5 displays as 50.0%.
 */
using System.Collections.Generic;

public class ProfileInfo : AccountInfo {
    public ProfileInfo() {
    }

    public float WinPercent { get; set; }
    public bool IsPremium { get; set; }

    public int Games { get; set; }
    public int Wins { get; set; }

    public int Kills { get; set; }
    public int KillStreak { get; set; }
    public int Deaths { get; set; }
    public int Assists { get; set; }
    public int Headshots { get; set; }

    public float MaxElo { get; set; }

    public List<ArmorItem> Armors { get; set; }
    public List<Gun> Weapons { get; set; }
}
