/*
 * Base shop and inventory item: identity, price, and localized text keyed by Key. ActualPrice
 * prefers an attached SaleInfo's price, and SetDiscountForItem attaches a trial sale that wraps
 * this item and that SaleInfo.CanBuy then judges by its time window.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

// ReSharper disable once CheckNamespace
public class InventoryItem: ISliderItem
{
    public enum ItemTypeEnum
    {
        none = 0,
        Weapon = 1,
        Armor = 2,
        Gear = 3,
        Premium = 5,

        Usable = 10
    }

    #region IBundleWindow implementation

    public ItemTypeEnum ItemType { get; set; }

    public string Key { get; set; }

    public int Id { get; set; }

    public virtual Texture2D Icon
    {
        get
        {
            return null;
        }
    }

    public int Price { get; set; }

    public CurrencyEnum CurrencyType { get; set; }


    public SaleInfo SaleItem { get; set; }

    public bool CanBuy { get; set; }

    public int ActualPrice
    {
        get { return SaleItem == null ? Price : SaleItem.Price; }
    }

    public string DisplayPrice
    {
        get { return ActualPrice.ToString(); }
    }

    public bool IsTrialDiscounted { get; private set; }

    public void SetDiscountForItem()
    {
        this.IsTrialDiscounted = true;
        this.SaleItem = new SaleInfo();
        this.SaleItem.Key = "trial_gun";

        this.SaleItem.Discount = Constants.Discount;
        // Sale price is Price scaled by Constants.DiscountMultiplier and rounded, so a multiplier
        // of 0.7 on Price 100 gives 70.
        this.SaleItem.Price = Mathf.RoundToInt(Constants.DiscountMultiplier * this.Price);
        // Starting a day back opens the window at once, and the current year sends SaleInfo.CanBuy
        // into its timed branch.
        this.SaleItem.StartTime = DateTime.UtcNow.AddDays(-1);
        this.SaleItem.EndTime = DateTime.UtcNow.AddDays(10);
        this.SaleItem.CurrencyType = this.CurrencyType;
        this.SaleItem.Contents = new List<ISliderItem>() { this };
    }

    public virtual string Name
    {
        get
        {
            // Name and Description are localization lookups, e.g. "item_name_" plus Key.
            return L._("item_name_" + Key);
        }
    }

    public virtual string Description
    {
        get { return L._("item_desc_" + Key); }
    }

    public Texture2D CurrencyImage
    {
        get { return Loader.GetTexture("Shop/" + CurrencyType.ToString().ToLower()); }
    }

    #endregion

    public override string ToString()
    {
        return Key;
    }
}
