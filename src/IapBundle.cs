/*
 * A purchasable bundle whose availability depends on a timed offer, the player's level or a
 * calendar window. It also depends on how many of its armor and gun contents the player may still
 * buy. The explicit IBundleWindow members forward to the IapInfo base properties.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class IapBundle : IapInfo, IBundleWindow
{
	public Texture2D IconPremium { get; set; }
	
	public Texture2D IconArmor { get; set; }
	
	public Texture2D IconWeapon { get; set; }
	
	public Texture2D IconCurrencySoft { get; set; }
	
	public Texture2D IconCurrencyHard { get; set; }
	
	public List<ISliderItem> Contents { get; set; }
	
	public bool isPressing
	{
		get
		{
			// True once a PlayerPrefs key built from the bundle key exists.
			return PlayerPrefs.HasKey("present_" + this.Key);
		}
	}

	private bool canBuy
	{
		get
		{
			// Counts the armor and gun contents that CanBuyCheck allows and needs at least two, or
			// all of them if there are fewer. Three guns with one buyable fails; a bundle with no
			// armor or guns passes.
			return this.Contents.Sum((ISliderItem o) => (WebClient.Instance.CharacterData.CanBuyCheck(o) && (o is ArmorItem || o is Gun)) ? 1 : 0) >= Mathf.Min(2, this.Contents.Count((ISliderItem o) => o is ArmorItem || o is Gun));
		}
	}

	public override bool CanBuy
	{
		get
		{
			// The level difference is the player level minus the bundle level.
			int num = WebClient.Instance.CharacterData.Level - this.Level;
			// A set TimePressing takes priority: the bundle is buyable only until that moment.
			if (this.TimePressing != null)
			{
				return this.TimePressing.Value.Subtract(DateTime.UtcNow).Ticks > 0L && this.canBuy;
			}
			if (this.Level != 0)
			{
				// Level-gated bundles are buyable from the bundle level to two above it; bundle
				// level 10 allows player levels 10 to 12.
				return num >= 0 && num < 3 && this.canBuy;
			}
			// Otherwise the current UTC time must lie strictly between StartTime and EndTime.
			return this.EndTime.Subtract(DateTime.UtcNow).Ticks > 0L && this.StartTime.Subtract(DateTime.UtcNow).Ticks < 0L && this.canBuy;
		}
	}
	
	int IBundleWindow.Level
	{
		get
		{
			return base.Level;
		}
		set
		{
			base.Level = value;
		}
	}
	
	DateTime? IBundleWindow.TimePressing
	{
		get
		{
			return base.TimePressing;
		}
		set
		{
			base.TimePressing = value;
		}
	}
	
	DateTime IBundleWindow.StartTime
	{
		get
		{
			return base.StartTime;
		}
	}
	
	DateTime IBundleWindow.EndTime
	{
		get
		{
			return base.EndTime;
		}
	}
	
	/// <summary>
	/// The interface exposes DisplayPrice for setting only.
	/// </summary>
	string IBundleWindow.DisplayPrice
	{
		set
		{
			base.DisplayPrice = value;
		}
	}
	
	string IBundleWindow.OldPrice
	{
		get
		{
			return base.OldPrice;
		}
		set
		{
			base.OldPrice = value;
		}
	}
	
	int IBundleWindow.Discount
	{
		get
		{
			return base.Discount;
		}
		set
		{
			base.Discount = value;
		}
	}
}
