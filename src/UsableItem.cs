/*
 * Inventory item with an amount, cap, duration and kind, whose icon is a per-key texture with a
 * shop default.
 */
using System;
using UnityEngine;

public class UsableItem : InventoryItem
{    
	public enum TypeEnum {
	    MedKit = 0,
		Grenade = 1,
		Berserk = 2,
		Shield = 3,
		Regeneration = 4,
		Invisibility = 5,
		Levitation = 6,
		Health = 7,
		Ammo = 8,
        IronShell= 9
	}	

    public UsableItem()
    {

    }   
   
    public int Amount { get; set; }

    public int MaxCount { get; set; }

    public int Duration { get; set; }

    public TypeEnum Type { get; set; }    

	/// <summary>
	/// Uses the texture at "UsableItems/" plus Key, or "Shop/default" when that is missing.
	/// </summary>
	public override Texture2D Icon {
		get {
			if (Loader.GetTexture("UsableItems/"+Key)!=null)
			{
				return Loader.GetTexture("UsableItems/"+Key);
			}
			return Loader.GetTexture("Shop/default");
		}
	}
}
