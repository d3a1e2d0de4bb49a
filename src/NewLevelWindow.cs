/*
 * Shows the new-level popup: a heading, a subheading, a card slider of the given items, details of
 * the active slide and a shop button. The button opens the shop on the active item. At the
 * NewLevelOpenShop tutorial stage it also picks the third weapon slot, moves the tutorial to
 * BuySniper and shows the assistant.
 */
using UnityEngine;

public class NewLevelWindow : Window
{
    public NewLevelWindow(System.Collections.Generic.IEnumerable<ISliderItem> items)
    {
        Slider = new HorizontalSlider(items);
        Slider.DontSelectItems = false;
        Slider.SpawnCards = true;
    }

    public override void Draw()
    {
        base.Draw();

        var centerLabel = new GUIStyle("center");
        centerLabel.fontStyle = FontStyle.Bold;
        centerLabel.fontSize = GUIPlus.FontSizeBig;
        GUI.Label(new Rect(pos.x, pos.y + pos.height*0.02f, pos.width, pos.height*0.1f), L._("new_level_reached"), centerLabel);
        GUI.Label(new Rect(pos.x, pos.y + pos.height*0.1f, pos.width, pos.height*0.1f), L._("new_items_in_shop"), "center");
        Slider.Draw(scrollPos, null);
        Armory.DrawItemContent(infoPos, Slider.ActiveItem, false);
        // The button is off during any tutorial stage or while the GUI is globally off. The next
        // line turns it back on for the one stage that needs it, even when GuiEnabled is false.
        if (GUIManager.Instance.Tutorial.State != TutorialMain.StateEnum.None || !GUIManager.Instance.GuiEnabled) GUI.enabled = false;
        if (GUIManager.Instance.Tutorial.State == TutorialMain.StateEnum.NewLevelOpenShop) GUI.enabled = true;
        if (GUI.Button(actualButtonPos, L._("button_shop"), "green_button"))
        {
            CloseWindow();
            Shop.Instance.SelectItemTab(Slider.ActiveItem);

            if (GUIManager.Instance.Tutorial.State == TutorialMain.StateEnum.NewLevelOpenShop)
            {
                Shop.Instance.SelectWeaponSlot(Inventory.SlotEnum.Third);
                GUIManager.Instance.Tutorial.SetStage(TutorialMain.StateEnum.BuySniper);
                TutorialAssistant.instance.Draw(TutorialAssistant.PositionEnum.Right, 190, Screen.height*0.2f);
            }
        }

        // Graphics.DrawTexture is only valid in the Repaint event, so the blinking highlight over
        // the button is drawn there while the tutorial waits for this click.
        if (GUIManager.Instance.Tutorial.State == TutorialMain.StateEnum.NewLevelOpenShop && Event.current.type == EventType.Repaint)
        {
            Graphics.DrawTexture(actualButtonPos, Loader.GetTexture("PlayerInterface/gun_bg_"), GUIManager.Instance.BlinkMaterial);
        }
        // Restores the global flag so the gating above does not carry into later GUI drawing.
        GUI.enabled = GUIManager.Instance.GuiEnabled;
    }
}
