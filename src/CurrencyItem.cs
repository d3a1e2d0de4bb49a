/*
 * Describes an amount of soft or hard currency as a slider item, and builds its image, localized
 * name, description and icon from the currency kind and amount.
 */
using System;
using UnityEngine;

public class CurrencyItem : ISliderItem
{
	public int Amount { get; set; }
	
	public CurrencyEnum Currency { get; set; }
	
	public Texture2D CurrencyImage
	{
		get
		{
			// The texture path is the lowercased currency enum name under Shop/.
			return Loader.GetTexture("Shop/" + this.Currency.ToString().ToLower());
		}
	}
	
	public string DisplayPrice
	{
		get
		{
			return this.Amount.ToString();
		}
	}
	
	public string Name
	{
		get
		{
			return L._(this.Currency.ToString().ToLower() + "_name", new object[0]);
		}
	}
	
	public Texture2D Icon
	{
		get
		{
			// The icon comes from whichever shop item Shop picks for this currency and amount.
			return Shop.GetOptimalCurrencyItem(this.Currency, this.Amount).Icon;
		}
	}
	
	public string Description
	{
		get
		{
			// The description stays empty for any currency other than Soft or Hard.
			string result = string.Empty;
			if (this.Currency == CurrencyEnum.Soft)
			{
				result = L._("bundle_desc_soft", new object[]
				{
					this.Amount
				});
			}
			if (this.Currency == CurrencyEnum.Hard)
			{
				result = L._("bundle_desc_hard", new object[]
				{
					this.Amount
				});
			}
			return result;
		}
	}

	public int Id { get; set; }

	public string Key { get; set; }
}
