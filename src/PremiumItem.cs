/*
 * An inventory item for premium time, with its icon fetched by key from "Premium/" and a fixed
 * localized description.
 */
using UnityEngine;

public class PremiumItem : InventoryItem
{
	public int Days { get; set; }

	public override Texture2D Icon
	{
		get {
			return Loader.GetTexture("Premium/" + Key);
		}
	}

	public override string Description {
		get {
			return L._("item_desc_premium_account");
		}
	}
}
