/*
 * Shows a reward popup with a title, a card slider of the rewards, a text or the active item's
 * details, and a claim button. Closing the window, by the button or by any other call to
 * CloseWindow, adds each CurrencyItem's amount to the character's matching currency.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Linq;

public class RewardWindow : Window
{
    string title;
    string description;

    public RewardWindow(IEnumerable<ISliderItem> items, string title, string desc = null)
    {
        Slider = new HorizontalSlider(items);
        this.title = title;
        Slider.SpawnCards = true;
        description = desc;
    }

    public override void Draw()
    {
        base.Draw();

        var centerLabel = new GUIStyle("center");
        centerLabel.fontStyle = FontStyle.Bold;
        centerLabel.fontSize = GUIPlus.FontSizeBig;
        GUI.Label(new Rect(pos.x, pos.y, pos.width, pos.height*0.2f), title, centerLabel);
        Slider.Draw(scrollPos, null);
        var desctextStyle = new GUIStyle("left");
        desctextStyle.wordWrap = true;

        // A supplied description replaces the item details and is inset by padd on both sides.
        if (description != null) GUI.Label(new Rect(descriptionPos.x + padd, descriptionPos.y, descriptionPos.width - padd * 2, descriptionPos.height), description, desctextStyle);
        else Armory.DrawItemContent(descriptionPos, Slider.ActiveItem, false);

        // Turned on unconditionally, so the claim button works whatever state earlier GUI code
        // left.
        GUI.enabled = true;
        if (GUI.Button(actualButtonPos, L._("button_reward"), "green_button"))
        {
            CloseWindow();
        }
    }

    public override void CloseWindow()
    {
        base.CloseWindow();
        // Items that are not currency are skipped. For example, two items of 50 and 20 in the same
        // currency raise it by 70.
        var currencies = Slider.Items.Where(o => o is CurrencyItem).Cast<CurrencyItem>();
        foreach (var c in currencies)
        {
            WebClient.Instance.CharacterData.Currency[c.Currency] += c.Amount;
        }
    }
}
