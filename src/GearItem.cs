/*
 * Consumable item in a grenade, ammo or heal slot, with amount and cap, whose icon loads from
 * "GearsItems/" plus Key.
 */
using UnityEngine;

// ReSharper disable once CheckNamespace
public class GearItem : InventoryItem
{
    public enum SlotEnum
    {
        Grenades,
        Ammo,
        Heal
    }

    public int ActionType { get; set; }
    public int Amount { get; set; }
    public int MaxCount { get; set; }
    public SlotEnum Slot { get; set; }

    public override Texture2D Icon
    {
        get { return Loader.GetTexture("GearsItems/" + Key); }
    }
}
