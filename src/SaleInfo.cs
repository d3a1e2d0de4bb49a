/*
 * Shop offer wrapping one or more items, with price, currency, localized texts and availability
 * rules. Its Contents decide whether it is a bundle and which icon it shows, and together with the
 * current character data they decide whether CanBuy allows purchase.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UniLinq;
using System.Xml.Serialization;

public class SaleInfo : IBundleWindow, ISliderItem
{
    public enum TypeSale
    {
        None,
        New,
        Sale,
        SpecialOffer,
        BestSeller
    }

    public enum TypeContent
    {
        None,
        Armor,
        Booster,
        Gear,
        SoftBundle,
        HardBundle,
        Weapon
    }

    public SaleInfo()
    {
        Contents = new List<ISliderItem>();
    }

    public int Id { get; set; }

    public string Key { get; set; }

    public int Price { get; set; }

    public bool IsBundle
    {
        get { return Contents.Count > 1; }
    }

    public TypeSale SaleType { get; set; }

    public DateTime? TimePressing { get; set; }

    public DateTime StartTime { get; set; }

    public int DayOfWeek { get; set; }

    public DateTime EndTime { get; set; }

    public int Level { get; set; }

    public bool Enabled { get; set; }

    public int Discount { get; set; }

    public string OldPrice { get; set; }

    public string DisplayPrice
    {
        get { return Price.ToString(); }
        // int.Parse throws on text that is not a whole number.
        set { Price = int.Parse(value); }
    }

    public CurrencyEnum CurrencyType { get; set; }

    public List<ISliderItem> Contents { get; set; }

    public bool CanBuy
    {
        get
        {
            // Checks run in order: premium offers are blocked for unlimited-premium characters,
            // then the first of weekday, time window or level that applies decides alone.
            if (Contents.Any(o => o is PremiumItem) && WebClient.Instance.CharacterData.PremiumUnlimited)
                return false;

            if (DayOfWeek > 0)
            {
                // Sunday counts as 1 because DayOfWeek.Sunday is 0; a value of 2 matches Mondays
                // by local time.
                if (DayOfWeek == ((int) DateTime.Now.DayOfWeek + 1))
                {
                    // At least min(2, count) contents must pass CanBuyCheck: one item needs
                    // itself, a three-item bundle needs two, and empty Contents always passes.
                    return Contents.Sum(o => WebClient.Instance.CharacterData.CanBuyCheck(o) ? 1 : 0) >= Mathf.Min(2, Contents.Count);
                }

                return false;
            }

            // A start year after 2010 marks a timed sale, open only while UTC now lies strictly
            // between StartTime and EndTime.
            if (StartTime.Year > 2010)
            {
                if (EndTime.Subtract(DateTime.UtcNow).Ticks > 0)
                {
                    if (StartTime.Subtract(DateTime.UtcNow).Ticks < 0)
                    {
                        return Contents.Sum(o => WebClient.Instance.CharacterData.CanBuyCheck(o) ? 1 : 0) >= Mathf.Min(2, Contents.Count);
                    }
                }
                return false;
            }

            // Without a weekday or window, the offer is buyable only at exactly the character's
            // level.
            if (Level == WebClient.Instance.CharacterData.Level)
            {
                return Contents.Sum(o => WebClient.Instance.CharacterData.CanBuyCheck(o) ? 1 : 0) >= Mathf.Min(2, Contents.Count);
            }

            return false;
        }
    }

    #region IBundleWindow implementation

    public virtual Texture2D Icon
    {
        get
        {
            // Bundles use their own Sales icon; a single item shows its own icon, and an empty
            // offer falls back to the Sales icon.
            if (Contents.Count > 1)
            {
                return Loader.GetTexture("Sales/" + Key);
            }
            var content = Contents.FirstOrDefault();
            return content != null ? content.Icon : Loader.GetTexture("Sales/" + Key);
        }
    }

    public string Name
    {
        get { return L._("sale_" + Key); }
    }

    public string Description
    {
        get { return L._("sale_description_" + Key); }
    }

    public int ActualPrice
    {
        get { return Price; }
    }

    public Texture2D CurrencyImage
    {
        get { return Loader.GetTexture("Shop/" + CurrencyType.ToString().ToLower()); }
    }

    #endregion
}
