/*
 * A purchasable currency pack that describes its amount by currency kind, appends a free-bonus
 * line from Meta, and loads its icon from Bundles by key.
 */
using System;
using UnityEngine;

internal class IapCurrency : IapInfo, ISliderItem
{
	public int Amount { get; set; }

	public string Meta { get; set; }

	public CurrencyEnum Currency { get; set; }

	public override string Description
	{
		get
		{
			string text = string.Empty;
			if (this.Currency == CurrencyEnum.Soft)
			{
				text = L._("bundle_desc_soft", new object[]
				{
					this.Amount
				});
			}
			if (this.Currency == CurrencyEnum.Hard)
			{
				text = L._("bundle_desc_hard", new object[]
				{
					this.Amount
				});
			}
			// A Meta of empty or "0" adds no bonus line. Otherwise a CRLF-separated line is added,
			// using a key built from the lowercased currency name.
			if (this.Meta != string.Empty && this.Meta != "0")
			{
				text = text + "\r\n" + L._("bundle_desc_free_" + this.Currency.ToString().ToLower(), new object[]
				{
					this.Meta
				});
			}
			return text;
		}
	}

	public override string Name
	{
		get
		{
			return L._("item_name_" + this.Key, new object[0]);
		}
	}

	public override Texture2D Icon
	{
		get
		{
			return Loader.GetTexture("Bundles/" + this.Key);
		}
	}
}
