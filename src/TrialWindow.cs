/*
 * Offers a trial weapon at a discount. It shows a heading, a discount line built from
 * Constants.Discount, a slider of the items and the details of the first item as a Gun. The shop
 * button closes the window, clears GUIManager's TrialWeapon and opens the shop tab for that gun.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Linq;

class TrialWindow : Window
{
    Gun gun;
    public TrialWindow(IEnumerable<ISliderItem> items)
    {
        Slider = new HorizontalSlider(items);
        // The list must not be empty, because First needs an item. The "as" cast gives null when
        // the first item is not a Gun.
        gun = items.First() as Gun;
    }

    public override void Draw()
    {
        base.Draw();

        var centerLabel = new GUIStyle("center");
        centerLabel.fontStyle = FontStyle.Bold;
        centerLabel.fontSize = GUIPlus.FontSizeBig;
        GUI.Label(new Rect(pos.x, pos.y + pos.height * 0.02f, pos.width, pos.height * 0.1f), L._("special_offer_title"), centerLabel);
        GUI.Label(new Rect(pos.x, pos.y + pos.height * 0.1f, pos.width, pos.height * 0.1f), L._("trial_discount", Constants.Discount), "center");
        Slider.Draw(scrollPos, null);
        Armory.DrawItemContent(infoPos, gun, false);

        if (GUI.Button(actualButtonPos, L._("button_shop"), "green_button"))
        {
            CloseWindow();
            GUIManager.Instance.TrialWeapon = null;
            Shop.Instance.SelectItemTab(gun);
        }

        // While the tutorial is at OpenTrialGun, a blinking highlight is drawn over the button, in
        // Repaint only.
        if (GUIManager.Instance.Tutorial.State == TutorialMain.StateEnum.OpenTrialGun && Event.current.type == EventType.Repaint)
        {
            Graphics.DrawTexture(actualButtonPos, Loader.GetTexture("PlayerInterface/gun_bg_"), GUIManager.Instance.BlinkMaterial);
        }
        GUI.enabled = GUIManager.Instance.GuiEnabled;
    }

    public override void CloseWindow()
    {
        base.CloseWindow();
    }
}
