/*
 * Base for store items: holds ids, prices, discount and availability data, and derives the
 * localized name, description and icon paths from Key.
 */
using System;
using UnityEngine;

public abstract class IapInfo : ISliderItem
{
	public int Id { get; set; }

	public string Key { get; set; }

	public float DollarPrice { get; set; }

	public virtual string Description
	{
		get
		{
			return L._("item_desc_" + this.Key, new object[0]);
		}
	}

	public virtual string Name
	{
		get
		{
			return L._("item_name_" + this.Key, new object[0]);
		}
	}

	public virtual Texture2D Icon
	{
		get
		{
			return Loader.GetTexture("Sales/" + this.Key);
		}
	}

	public string DisplayPrice { get; set; }

	public string OldPrice { get; set; }

	public int Discount { get; set; }

	public Texture2D CurrencyImage
	{
		get
		{
			// Always null for these items.
			return null;
		}
	}

	public int Level { get; set; }

	public DateTime? TimePressing { get; set; }

	public TimeSpan PressingTime { get; set; }

	public DateTime StartTime { get; set; }

	public DateTime EndTime { get; set; }

	public bool Offer { get; set; }

	/// <summary>
	/// A plain settable flag here; IapBundle overrides it with computed rules.
	/// </summary>
	public virtual bool CanBuy { get; set; }

	public IAPProduct Product { get; set; }

	public double LocalCurrencyPrice { get; set; }

	/// <summary>
	/// Classifies the item by the first rule that applies: 0 if TimePressing is set, 1 if the level
	/// equals the player's, 2 for any other nonzero level, 3 if now lies inside the Start–End
	/// window, else 4.
	/// </summary>
	public int BuyStatus
	{
		get
		{
			if (this.TimePressing != null)
			{
				return 0;
			}
			if (this.Level == WebClient.Instance.CharacterData.Level)
			{
				return 1;
			}
			if (this.Level != 0)
			{
				return 2;
			}
			if (this.EndTime.Subtract(DateTime.UtcNow).Ticks > 0L && this.StartTime.Subtract(DateTime.UtcNow).Ticks < 0L)
			{
				return 3;
			}
			return 4;
		}
	}
}
