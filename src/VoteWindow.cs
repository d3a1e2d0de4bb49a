/*
 * Asks the player to rate the game after a win. It shows a wrapped message box with an arrow, a
 * picture and two buttons. Rating opens the store page for Constants.PacketName and sets the
 * rategame preference to 1. The other button stores the current day under rategame_later. Both
 * save the preferences and close the window.
 */
using UnityEngine;

public class VoteWindow : Window
{
    public VoteWindow()
    {

    }

    public override void Draw()
    {
        base.Draw();

        var textStyle = new GUIStyle("center");
        textStyle.wordWrap = true;
        textStyle.normal.textColor = Color.black;
        textStyle.padding = GUIPlus.GetOffset(Screen.height * 0.02f);
        textStyle.normal.background = Loader.GetTexture("assistant_text_bg");
        textStyle.border = new RectOffset(3, 3, 3, 3);
        textStyle.fontStyle = FontStyle.Bold;

        var str = L._("you_win") + "\r\n" + L._("text_rate_us");
        var arrowSize = scrollPos.height*0.95f;
        var textureSize = arrowSize*0.9f;
        var textSize = scrollPos.height*0.8f;
        // The box height is measured for the wrapped text at this fixed width, so the background
        // fits the message.
        var height = textStyle.CalcHeight(new GUIContent(str), textSize);

        var arrowHeight = pos.height*0.1f;
        var arrowWidth = pos.height*0.05f;
        // Example with scrollPos.height 400: the picture is 342 wide and 380 tall and ends at the
        // centre line and bottom of scrollPos. The text box is 320 wide and starts at the centre.
        var image = Helper.Round(new Rect(scrollPos.center.x - textureSize, scrollPos.yMax - arrowSize, textureSize, arrowSize));
        var text = Helper.Round(new Rect(scrollPos.center.x, scrollPos.y + pos.height * 0.1f, textSize, height));
        // The arrow sits just left of the text box, overlaps it by 3 pixels and is centred on its
        // height.
        var arrow = Helper.Round(new Rect(text.x - arrowHeight + 3, text.center.y - arrowWidth*0.5f, arrowHeight, arrowWidth));

        GUI.Label(text, str, textStyle);
        GUI.DrawTexture(image, Loader.GetTexture("rate_us_fon"));
        GUI.DrawTexture(arrow, Loader.GetTexture("arr"));

        if (GUI.Button(actualButtonPos, L._("rate_us"), "green_button"))
        {
            Application.OpenURL("market://details?id=" + Constants.PacketName);
            PlayerPrefs.SetInt("rategame", 1);
            PlayerPrefs.Save();
            CloseWindow();
        }
        if (GUI.Button(new Rect(pos.x + padd, actualButtonPos.y, actualButtonPos.width, actualButtonPos.height), L._("remind_later")))
        {
            // Only the day of the month, 1 to 31, is stored.
            PlayerPrefs.SetInt("rategame_later", System.DateTime.Now.Day);
            PlayerPrefs.Save();
            CloseWindow();
        }
    }
}
