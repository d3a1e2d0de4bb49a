/*
 * Draws a purchase window for a bundle of items, and runs the purchase when its button is pressed.
 * The window shows a title, a horizontal slider of the bundle's items, an optional countdown, a
 * description and the new and old prices. On purchase it calls PurchaseAction and closes the
 * window. If the offer was opened from a banner, it also logs a banner buy event.
 */
using System;
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class BundleWindow : Window
{
    public BundleWindow(IEnumerable<ISliderItem> items)
    {
        // The slider only displays the bundle contents: item selection is turned off and it spawns
        // no cards.
        Slider = new HorizontalSlider(items);
        Slider.DontSelectItems = true;
        Slider.SpawnCards = false;
    }

    public string Title { get; set; }

    public string Desctiption { get; set; }

    public Action PurchaseAction { get; set; }

    public DateTime? TimePressing { get; set; }

    public string OldPrice { get; set; }

    public string NewPrice { get; set; }

    public override void Draw()
    {
        base.Draw();

        GUI.Label(new Rect(pos.x, pos.y + pos.height * 0.05f, pos.width, pos.height * 0.1f), Title, GUIPlus.BoldStyle("center"));

        GUI.Label(new Rect(pos.x, pos.y + pos.height * 0.1f, pos.width, pos.height * 0.1f), L._("contains_item"), "center");
        // The countdown label appears only when TimePressing has a value.
        if (TimePressing != null)
        {
            GUI.Label(new Rect(pos.x, pos.y + pos.height * 0.62f, pos.width, pos.height * 0.1f), Helper.CalcTimePressing(TimePressing), "center");
        }

        Slider.Draw(scrollPos, null);

        var desctiptionStyle = new GUIStyle("left");
        desctiptionStyle.wordWrap = true;
        var oldPriceStyle = GUIPlus.SmallStyle("left");
        var newPriceStyle = GUIPlus.BoldStyle("left");
        newPriceStyle.normal.textColor = new Color32(253, 203, 95, 255);
        float w = descriptionPos.width - padd * 2;
        float hDesctiption = desctiptionStyle.CalcHeight(new GUIContent(Desctiption), w);
        float hOld = oldPriceStyle.CalcHeight(new GUIContent(OldPrice), w);
        float hNew = newPriceStyle.CalcHeight(new GUIContent(NewPrice), w);
        // The height left over after the three text blocks and a top margin of padd / 3 is split
        // into four equal gaps. For example, with a height of 200, blocks of 60, 30 and 20, and
        // padd 30, the gap is (200 - 110 - 10) / 4 = 20.
        float deltaY = (descriptionPos.height - hDesctiption - hOld - hNew - padd / 3) / 4;

        GUI.Label(new Rect(descriptionPos.x + padd, descriptionPos.y + padd / 3 + deltaY, w, hDesctiption), Desctiption, desctiptionStyle);
        GUI.Label(new Rect(descriptionPos.x + padd, descriptionPos.y + padd / 3 + deltaY * 2 + hDesctiption, w, hNew), L._("new_price") + " " + NewPrice, newPriceStyle);
        GUI.Label(new Rect(descriptionPos.x + padd, descriptionPos.y + padd / 3 + deltaY * 3 + hDesctiption + hNew, w, hOld), L._("old_price") + " " + OldPrice, oldPriceStyle);

        if (GUI.Button(actualButtonPos, L._("button_purhcase"), "green_button"))
        {
            PurchaseAction();
            CloseWindow();
            // The banner item is cleared after logging, so the event is recorded only once per
            // banner.
            if (SpecialOffers.Instance.ItemFromBanner != null)
            {
                AnalyticsManager.Instance.LogEvent("banner", "buy", SpecialOffers.Instance.ItemFromBanner.Key);
                SpecialOffers.Instance.ItemFromBanner = null;
            }
        }
    }
}
