/*
 * Records a player's profile state and one match's usage statistics. AccountInfo extends a ladder
 * row with level, battle and Facebook data and an online flag that ignores a single drop to
 * offline. LastGameInfo times how long each gun, gun group and armor piece is in use. Each Equip
 * call banks the running time of whatever it replaces and starts a new timer, and the Stop calls
 * bank whatever is still running. Kills and deaths are charged to the last equipped gun, and
 * GetBestGunStat turns the counts of the gun with most kills into a percentage.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class AccountInfo : LadderRow
{
    private bool isOnline;
    /// <summary>
    /// Remembers whether the last value given to IsOnline was true. It starts true, so the first
    /// false after construction is also ignored.
    /// </summary>
    private bool prev = true;

    public AccountInfo()
    {
        Rating = new RatingInfo();
        Team = new TeamInfo();
        FacebookAccount = new FBPlayerInfo();
    }

    public AccountInfo(string nickName)
        : this()
    {
        Name = nickName;
    }

    public int Level { get; set; }

    /// <summary>
    /// Going online takes effect at once, but going offline needs two false values in a row. For
    /// example, true, false, false gives online, still online, then offline, and a true between the
    /// two falses starts the count over.
    /// </summary>
    public bool IsOnline 
    { 
        get
        {
            return isOnline;
        }
        set 
        {
            if (value)
            {
                isOnline = true;
                prev = true;
                return;
            }
            if (prev)
            {
                prev = false;
                return;
            }
            isOnline = false;
            prev = false;
        }
    }

    public bool IsInBattle { get; set; }
    public string RoomName { get; set; }
    public string FacebookId { get; set; }
    public FBPlayerInfo FacebookAccount { get; set; }
}

public class LastGameInfo
{
    /// <summary>
    /// Kill and death counts per gun. EquipWeapon puts a zero entry in both for each gun it sees,
    /// so the increments and lookups below never hit a missing key.
    /// </summary>
    private Dictionary<Gun, int> gunKills;
    private Dictionary<Gun, int> gunDeaths;

    /// <summary>
    /// Time.time when the current gun was equipped, or 0 when no gun is being timed. The
    /// accumulating methods test for 0 to decide whether there is a running period to bank.
    /// </summary>
    private float timeUsingThisWeapon = 0;
    /// <summary>
    /// Armor currently worn, mapped to the whole second it was put on. EquipArmor keeps at most one
    /// entry per slot.
    /// </summary>
    private Dictionary<EquipItem, int> currentArmors;

    private Gun currentGun;

    public LastGameInfo()
    {
        Guns = new Dictionary<Gun, int>();
        Armors = new Dictionary<EquipItem, int>();
        currentArmors = new Dictionary<EquipItem, int>();
        gunKills = new Dictionary<Gun, int>();
        gunDeaths = new Dictionary<Gun, int>();
        GunGroupTimeSession = new Dictionary<Gun.MechEnum, int>();
        // Starts every gun group at 0 seconds, so each group has an entry even if it is never
        // used.
        foreach (var item in GUIPlus.GetEnumValues<Gun.MechEnum>())
        {
            GunGroupTimeSession[item] = 0;
        }
    }

    public Dictionary<Gun.MechEnum, int> GunGroupTimeSession { get; set; }
    public Dictionary<Gun, int> Guns { get; private set; }
    public Dictionary<EquipItem, int> Armors { get; private set; }

    /// <summary>
    /// Charges the kill to the last equipped gun. Does nothing if no gun has been equipped yet.
    /// </summary>
    public void CalcKill()
    {
        if (currentGun != null)
            gunKills[currentGun]++;
    }

    public void CalcDeath()
    { 
        if (currentGun != null)
            gunDeaths[currentGun]++;
    }

    /// <summary>
    /// Picks the gun with the most kills and scores it as (kills - deaths) / max(kills, deaths) *
    /// 100, from -100 to 100. The result pairs the gun's Key with the score. If no gun was
    /// equipped, or the best gun has no kills and no deaths, it returns an empty name and 0.
    /// </summary>
    public KeyValuePair<string, float> GetBestGunStat()
    {
        if (gunKills.Count == 0)
        {
            return new KeyValuePair<string, float>(string.Empty, 0);
        }

        // When guns tie on kills, First takes whichever of them the dictionary enumerates first.
        var bestGun = gunKills.OrderByDescending(o => o.Value).First();
        float kills = bestGun.Value;
        float deaths = gunDeaths[bestGun.Key];
        if (kills > 0f || deaths > 0f)
        {
            // For example, 6 kills and 2 deaths give 4 / 6 * 100 ≈ 66.7, and 0 kills with 3 deaths
            // give -100.
            float val = (kills - deaths) / (Mathf.Max(kills, deaths)) * 100f;
            return new KeyValuePair<string, float>(bestGun.Key.Key, val);
        }
        return new KeyValuePair<string, float>(string.Empty, 0);
    }

    #region weapons

    public void EquipWeapon(Gun gun)
    {
        // A nonzero start time means the previous gun is still being timed. Its elapsed time, cut
        // to whole seconds (12.7 s counts as 12), is added to both its gun group and its own total
        // before the switch.
        if (timeUsingThisWeapon != 0f)
        {
            //тек оружие с остановкой
            int time = (int)(Time.time - timeUsingThisWeapon);
            if (GunGroupTimeSession.ContainsKey(currentGun.MeshType))
                GunGroupTimeSession[currentGun.MeshType] += time;
            else
                GunGroupTimeSession.Add(currentGun.MeshType, time);

            if (Guns.ContainsKey(currentGun))
                Guns[currentGun] += time;
            else
                Guns.Add(currentGun, time);
        }
        
        // Starts timing the new gun, which from here on also receives kills and deaths.
        currentGun = gun;
        timeUsingThisWeapon = Time.time;

        // Seeds zero counts so CalcKill, CalcDeath and GetBestGunStat can index this gun directly.
        if (!gunDeaths.ContainsKey(gun))
            gunDeaths.Add(gun, 0);

        if (!gunKills.ContainsKey(gun))
            gunKills.Add(gun, 0);
    }

    public void StopUseWeapon()
    {
        // Banks the running period in the same way as EquipWeapon, then clears the start time so
        // that a later EquipWeapon does not count the same period again.
        if (currentGun != null && timeUsingThisWeapon != 0f)
        {
            int time = (int)(Time.time - timeUsingThisWeapon);
            if (GunGroupTimeSession.ContainsKey(currentGun.MeshType))
                GunGroupTimeSession[currentGun.MeshType] += time;
            else
                GunGroupTimeSession.Add(currentGun.MeshType, time);

            if (Guns.ContainsKey(currentGun))
                Guns[currentGun] += time;
            else
                Guns.Add(currentGun, time);
        }
        // Reset even when nothing was timed, which leaves the object in the not-timing state.
        timeUsingThisWeapon = 0f;
    }

    #endregion

    #region armors

    public void EquipArmor(EquipItem armor)
    {
        // Finds the piece already worn in the same slot, if any. A default pair with a null key
        // means the slot was empty.
        var o = currentArmors.FirstOrDefault(a => a.Key.Slot == armor.Slot);
        var lastArmor = o.Key;
        if (lastArmor != null)
        {
            // The replaced piece gets the whole seconds between its start and now. For example,
            // put on at 40 and replaced at 95, it adds 55.
            if (Armors.ContainsKey(lastArmor))
                Armors[lastArmor] += (int)Time.time - currentArmors[lastArmor];
            else
                Armors.Add(lastArmor, (int)Time.time - currentArmors[lastArmor]);

            currentArmors.Remove(lastArmor);
        }

        // The new piece's start time is stored in whole seconds, matching the integer subtraction
        // used when it is banked.
        currentArmors.Add(armor, (int)Time.time);
    }

    public void StopUseArmors()
    {
        if (currentArmors != null && currentArmors.Count > 0)
        {
            // Adds the elapsed whole seconds of every piece still worn to its total in Armors.
            foreach (var armor in currentArmors)
            {
                if (Armors.ContainsKey(armor.Key))
                    Armors[armor.Key] += (int)Time.time - armor.Value;
                else
                    Armors.Add(armor.Key, (int)Time.time - armor.Value);
            }
        }
        
    }

    #endregion
}
