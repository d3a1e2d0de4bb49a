/*
 * Holds where a dropped item lies, its id, its usable-item type and its spawn point, as plain
 * settable properties with no logic.
 */
using System;
using ExitGames.Client.Photon;
using ExitGames.Client.Photon.LitJson;
using SolarGamesCrypt;
using UnityEngine;

public class DropItemInfo
{
    public DropItemInfo()
    {
    }

    public Vector3 Position { get; set; }
    public int Id { get; set; }
    public UsableItem.TypeEnum Type { get; set; }
    public int SpawnPoint { get; set; }
}
