/*
 * Holds a mission's configuration and rewards, derives its localized name, description and icon
 * from the integer value of Type, and offers seeded helpers to pick a position and a map.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class Mission
{
    public Mission()
    {
        Maps = new List<Map>();
    }

    public int Id { get; set; }
    public string Key { get; set; }

    public virtual string Name { get { return L._("mission_name_" + (int)Type); } }
    public virtual string Description { get { return L._("mission_desc_" + (int)Type); } }
    public virtual Texture2D Icon { get { return Loader.GetTexture("missions/icon_" + (int)Type); } }

    public MissionEnum Type { get; set; }
    public int MapGroup { get; set; }
    public int Slot { get; set; }
    public int ActionCount { get; set; }

    public Vector2 Position { get; set; }
    public Vector2 Mass { get; set; }

    public List<Map> Maps { get; set; }
    public Map CurrentMap { get; set; }

    public int RewardSoft { get; set; }
    public int RewardHard { get; set; }
    public int RewardExp { get; set; }

    public void RandomPosition(int seed)
    {
        var rand = new System.Random(seed);
        RandomPosition(rand);
    }

    public void RandomPosition(System.Random rand)
    {
        // The same seed always gives the same position, with x between 0.2 and 0.8 and y between
        // 0.3 and 0.8.
        Position = new Vector2(Helper.Range(rand, 0.2f, 0.8f), Helper.Range(rand, 0.3f, 0.8f));
    }

    public void SelectMap()
    {
        // RankedSolo missions leave CurrentMap unchanged.
        if (Type != MissionEnum.RankedSolo)
        {
            // The seed is the server-corrected UTC day of the month plus MapGroup and Slot; for
            // example, day 14, group 2 and slot 1 give 17. All clients therefore pick the same map
            // for a whole day. Maps must not be empty.
            int hash = (DateTime.UtcNow + WebClient.Instance.ServerDeltaTime).Day + MapGroup + Slot;
            var random = new System.Random(hash);
            CurrentMap = Maps[random.Next(Maps.Count)];
        }
    }
}
