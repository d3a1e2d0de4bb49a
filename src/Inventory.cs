/*
 * Keeps the equipped weapons, armor and gear in slot-keyed dictionaries and saves each choice in
 * PlayerPrefs under a prefix plus the slot's integer value. Init creates the dictionaries and
 * calls RestoreEquippedItems. That method first sets default items and then lays the saved keys
 * over them, mostly through the Equip methods, which check CharacterData and write the choice
 * back. Other members assume Init has run, because the dictionaries are null until then.
 * IsItemInEquip checks all three dictionaries with ==.
 */
using System.Linq;
using UnityEngine;
using System.Collections.Generic;

public class Inventory
{
    public Dictionary<EquipItem.SlotEnum, ArmorItem> Armor { get; private set; }
    public Dictionary<SlotEnum, Gun> Weapon { get; private set; }
    public Dictionary<GearItem.SlotEnum, GearItem> Gears { get; private set; }
        

    public void Init()
    {
        Armor = new Dictionary<EquipItem.SlotEnum, ArmorItem>();
        Weapon = new Dictionary<SlotEnum, Gun>();
        Gears = new Dictionary<GearItem.SlotEnum, GearItem>();

        RestoreEquippedItems();
    }

    public void RestoreEquippedItems()
    {
        // Defaults are set before the saves are read, so any slot without a usable saved gun keeps
        // these.
        Weapon[SlotEnum.First] = StuffManager.Instance.GetGun("rifle1");
        Weapon[SlotEnum.Second] = StuffManager.Instance.GetGun("melee1");
        Weapon[SlotEnum.Third] = null;

        foreach (var slot in GUIPlus.GetEnumValues<SlotEnum>())
        {
            var key = PlayerPrefs.GetString("equiped_gun_" + (int)slot, string.Empty);
            var item = StuffManager.Instance.GetGun(key);

            // An empty or unknown key gives a null gun, which EquipWeapon ignores, so the default
            // stays. A saved gun already held in another slot swaps places with this slot's gun,
            // so there are never duplicates.
            var held = Weapon.FirstOrDefault(o => o.Value == item && o.Key != slot);
            // CanEquipWeapon is checked here because the swap bypasses EquipWeapon. For the same
            // reason, the swap writes nothing to PlayerPrefs.
            if (item != null && held.Value != null && WebClient.Instance.CharacterData.CanEquipWeapon(item))
            {
                // The other slot receives this slot's current gun, which may be null.
                Weapon[held.Key] = Weapon[slot];
                Weapon[slot] = item;
            }
            else
                EquipWeapon(item, slot);
        }

        // Guns live in the Weapon dictionary, so the Weapon armor slot is skipped.
        foreach (var type in GUIPlus.GetEnumValues<EquipItem.SlotEnum>())
        {
            if (type == EquipItem.SlotEnum.Weapon)
                continue;

			// Fallback key for each slot, used only when no armor the character can equip fits the
			// slot. Other slots keep an empty key.
			var defaultArmorPiece = string.Empty;
			if(type == EquipItem.SlotEnum.Legs)
				defaultArmorPiece = "legs1";
			if(type == EquipItem.SlotEnum.Headgear)
				defaultArmorPiece = "head1";
			if(type == EquipItem.SlotEnum.Body)
				defaultArmorPiece = "body1";
			
            var key = PlayerPrefs.GetString("equiped_armor_" + (int)type);
            var item = StuffManager.Instance.Armors.FirstOrDefault(o => o.Key == key);

            if (item == null || !WebClient.Instance.CharacterData.CanEquipArmor(item))
			{
				// Picks the highest-level armor the character can equip for this slot, or else the
				// slot's default piece. EquipArmor re-checks CanEquipArmor, so a default the
				// character cannot equip is logged and the slot is left unset.
				item = StuffManager.Instance.Armors.OrderByDescending(o => o.Level).FirstOrDefault(o => WebClient.Instance.CharacterData.CanEquipArmor(o) && o.Slot == type) ?? StuffManager.Instance.Armors.FirstOrDefault(o => o.Key == defaultArmorPiece);
			}
			EquipArmor(item);
        }

        // Base gear comes first. A saved key that matches no gear gives null, EquipGear ignores
        // null, and so the base item stays.
        Gears[GearItem.SlotEnum.Ammo] = StuffManager.Instance.Gears.FirstOrDefault(o => o.Key == "base_ammo");
        Gears[GearItem.SlotEnum.Grenades] = StuffManager.Instance.Gears.FirstOrDefault(o => o.Key == "base_grenade");
        Gears[GearItem.SlotEnum.Heal] = StuffManager.Instance.Gears.FirstOrDefault(o => o.Key == "base_health");

        foreach (var slot in GUIPlus.GetEnumValues<GearItem.SlotEnum>())
        {
            var key = PlayerPrefs.GetString("equiped_gear_" + (int) slot, string.Empty);
            var item = StuffManager.Instance.Gears.FirstOrDefault(o => o.Key == key);

            EquipGear(item);
        }
    }

    public void EquipWeapon(Gun item, SlotEnum slot, bool trial = false)
    {
        if (item == null) return;
        // Refuses a gun already held in any slot, including this one, so each gun occupies at most
        // one slot.
        if (Weapon.ContainsValue(item)) return;
        // Trial equips skip the CanEquipWeapon check and are not saved, so they last only until
        // the next RestoreEquippedItems.
        if (trial)
        {
            Weapon[slot] = item;
        }
        else
        {
            if (WebClient.Instance.CharacterData.CanEquipWeapon(item))
            {
                Weapon[slot] = item;

                PlayerPrefs.SetString("equiped_gun_" + (int) slot, item.Key);
                PlayerPrefs.Save();
            }
        }
    }

    public void EquipGear(GearItem item)
    {
        if (item == null || !(item is GearItem)) return;
        // The slot comes from the item itself, and no equip permission is checked for gear.
        Gears[item.Slot] = item;

        PlayerPrefs.SetString("equiped_gear_" + (int)item.Slot, item.Key);
        PlayerPrefs.Save();
    }


    public void EquipArmor(ArmorItem item)
    {
        if (item == null || !WebClient.Instance.CharacterData.CanEquipArmor(item))
        {
            Debug.LogError("Cant equip armor " + item);
        }
        else
        {
            Armor[item.Slot] = item;

            PlayerPrefs.SetString("equiped_armor_" + (int)item.Slot, item.Key);
            PlayerPrefs.Save();
        }
    }
    
    public bool IsItemInEquip(InventoryItem item)
    {
        if (Weapon.Any(o => o.Value == item)) return true;
        if (Armor.Any(o => o.Value == item)) return true;
        if (Gears.Any(o => o.Value == item)) return true;
        return false;
    }

    /// <summary>
    /// The integer values of these slots (First is 0) form part of the saved PlayerPrefs keys, so
    /// reordering them would remap saved guns.
    /// </summary>
    public enum SlotEnum
    {
        First,
        Second,
        Third,
    }
}
