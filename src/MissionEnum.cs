/// <summary>
/// Quest types as the server sends them ("quest_type"); unknown values are skipped.
/// </summary>
public enum MissionEnum
{
    Solo = 1,
    Teamdeatmatch = 2,
    Capture = 3,
    Collect = 4,
    Zombie = 5,
    IronShell = 6,
    RankedSolo = 7,
    RankedTDM = 8,
    Rifle = 9,
    Shotgun = 10,
    Sniper = 11,
    Launcher = 12,
    Melee = 13,
    Headshots = 14,
    Rampage = 15,
    TrialGun = 16,
    Tutorial = 17
}
