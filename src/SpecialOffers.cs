using UnityEngine;
using System.Linq;

/// <summary>
/// The main menu's special offers banner: shows the first sale from the catalogue that can be
/// bought now, and opens it when tapped.
/// </summary>
public class SpecialOffers : MonoBehaviour
{
    public static SpecialOffers Instance { get; private set; }

    /// <summary>
    /// The item opened from the banner, so that its purchase is counted as a banner purchase.
    /// Windows and the main menu clear it.
    /// </summary>
    public ISliderItem ItemFromBanner { get; set; }

    void Awake()
    {
        Instance = this;
    }

    /// <summary>
    /// Picture on the left, the offer's values and its discounted price on the right. Draws
    /// nothing when no sale can be bought.
    /// </summary>
    public void DrawBanner(Rect pos)
    {
        var sale = StuffManager.Instance.Sales.FirstOrDefault(o => o.CanBuy);
        if (sale == null)
            return;

        GUI.Box(pos, string.Empty);
        Rect iconPos = new Rect(pos.x, pos.y, pos.height, pos.height);
        Rect contentPos = new Rect(iconPos.xMax, pos.y + pos.height * 0.25f, pos.width - iconPos.width, pos.height * 0.5f);
        Rect pricePos = new Rect(contentPos.x, contentPos.yMax, contentPos.width, pos.height * 0.25f);
        GUI.DrawTexture(Helper.Padd(iconPos, pos.height * 0.05f), sale.Icon, ScaleMode.ScaleToFit);

        // A single-item sale shows the values of its item; a bundle shows its description.
        if (sale.IsBundle)
            GUI.Label(contentPos, sale.Description, "center");
        else
            Armory.DrawItemContent(contentPos, sale.Contents[0], true);

        GUI.Label(pricePos, "-" + sale.Discount + "%  " + sale.DisplayPrice, "center");
        GUI.DrawTexture(new Rect(pricePos.xMax - pricePos.height, pricePos.y, pricePos.height, pricePos.height), sale.CurrencyImage, ScaleMode.ScaleToFit);

        var style = GUIPlus.BoldStyle("center");
        style.alignment = TextAnchor.UpperCenter;
        if (GUI.Button(pos, sale.Name, style))
        {
            // Set after opening, because opening a window or a tab clears it.
            if (sale.IsBundle)
            {
                Shop.Instance.BuildBundleWindow(sale).OpenWindow();
                ItemFromBanner = sale;
            }
            else
            {
                Shop.Instance.SelectItemTab(sale.Contents[0]);
                ItemFromBanner = sale.Contents[0];
            }
        }
    }
}
