/*
 * Draws the daily marathon reward screen with GUILayout, so Draw must run during OnGUI. All of its
 * state comes from the counter WebClient.Instance.CharacterData.Marathon. Money rewards cycle
 * every 5 days and item rewards every 20. Draw lays out a row of five money cards, then a row of
 * five item cards, then a button that clears IsNeedShow. GetStyleForCard chooses each card's
 * background (bought, active or plain) by comparing the card's day with the derived current day.
 */
using System;
using UnityEngine;

public class Marathon
{
    public bool IsNeedShow { get; set; }

    /// <summary>
    /// Gives a value from 1 to 5: the remainder mod 5, with 0 mapped to 5. Examples: a counter of 7
    /// gives 2, and 10 gives 5.
    /// </summary>
    public int CurrentMoneyDay { get {
        int result =  WebClient.Instance.CharacterData.Marathon % 5;
        return result == 0 ? 5 : result;
    } }
    /// <summary>
    /// Evaluates as (Marathon % 20) / 5 with integer division, so the range is 0–3. Examples: 7
    /// gives 1, 19 gives 3, and 20 gives 0.
    /// </summary>
    public int CurrentItemDay { get { return WebClient.Instance.CharacterData.Marathon % 20 / 5;}}

    private GUIStyle text; 

    public void Draw()
    {
        // The shared card text style is rebuilt on every Draw call. Its padding scales with the
        // small font size, and the top padding is a quarter of the font size.
        text = new GUIStyle("center") { wordWrap = true, fontSize = GUIPlus.FontSizeSmall, alignment = TextAnchor.LowerCenter };
        text.padding = GUIPlus.GetOffset(text.fontSize * 0.1f);
        text.padding.top = text.fontSize / 4;

        GUI.DrawTexture(GUIPlus.ScreenRect, Loader.GetTexture("Char/fon"), ScaleMode.ScaleToFit);

        GUILayout.BeginArea(GUIPlus.ScreenRect);
        GUILayout.BeginVertical();
        GUILayout.Space(Screen.height * 0.03f);
        GUILayout.FlexibleSpace();
        GUILayout.Label(L._("marathon_dayly_decription"), new GUIStyle("center") { fontSize = GUIPlus.FontSizeNormal });
        GUILayout.Space(Screen.height * 0.02f);

        
        GUIStyle bgStyle = new GUIStyle();
        bgStyle.normal.background = Loader.GetTexture("Marathon/fon_for_items");

        GUILayout.BeginHorizontal();
        GUILayout.FlexibleSpace();
        GUILayout.BeginHorizontal();
        // Each money card receives its day, the amount printed under it, and the image name it
        // loads from "Bundles/".
        DrawMoneyCard(1, 200, "ultrakillgp3200tags");
        GUILayout.Space(Screen.height * 0.01f);
        DrawMoneyCard(2, 400, "ultrakillgp8400tags");
        GUILayout.Space(Screen.height * 0.01f);
        DrawMoneyCard(3, 600, "ultrakillgp17600tags");
        GUILayout.Space(Screen.height * 0.01f);
        DrawMoneyCard(4, 800, "ultrakillgp36800tags");
        GUILayout.Space(Screen.height * 0.01f);
        DrawMoneyCard(5, 10, "ultrakillgp40gold");
        GUILayout.EndHorizontal();
        GUILayout.FlexibleSpace();
        GUILayout.EndHorizontal();

        GUILayout.Space(Screen.height * 0.03f);
        // A counter below 25 selects the first-run description. DrawItemCard uses the same
        // threshold to choose the item bundle prefix.
        GUILayout.Label(L._(WebClient.Instance.CharacterData.Marathon < 25 ? "marathon_first_decription" : "marathon_next_decription"), new GUIStyle("center") { fontSize = GUIPlus.FontSizeNormal });
        GUILayout.Space(Screen.height * 0.02f);

        GUILayout.BeginHorizontal();
        GUILayout.FlexibleSpace();
        GUILayout.BeginHorizontal();

        for (int i = 1; i < 6; i++)
        {
            DrawItemCard(i);
            GUILayout.Space(Screen.height * 0.01f);
        }

        GUILayout.EndHorizontal();
        GUILayout.FlexibleSpace();
        GUILayout.EndHorizontal();

        GUILayout.FlexibleSpace();
        GUILayout.BeginHorizontal();
        GUILayout.FlexibleSpace();
        GUILayout.Space(Screen.height * 0.875f);
        GUIStyle buttonStyle = new GUIStyle("menu_play");
        buttonStyle.padding = new RectOffset();
        buttonStyle.padding.top = buttonStyle.fontSize / 5;
        // In this code, clicking the button only clears IsNeedShow.
        if (GUISound.Button(L._("get_reward"), buttonStyle, GUILayout.Width(Screen.height * 0.3f), GUILayout.Height(Screen.height * 0.09f)))
        {
            IsNeedShow = false;
        }
        GUILayout.FlexibleSpace();
        GUILayout.EndHorizontal();
        GUILayout.FlexibleSpace();

        GUILayout.EndVertical();
        GUILayout.EndArea();
    }

    private void DrawMoneyCard(int day, int count, string name_bundle)
    {
        // GUI.color is greyed only around the image and restored straight after, so later controls
        // keep their colour. Days after CurrentMoneyDay appear grey.
        GUILayout.BeginVertical(string.Empty, GetStyleForCard(day, false), GUILayout.Width(Screen.height * 0.18f));

        Color prev = GUI.color;
        GUILayout.Space(Screen.height * 0.01f);
        GUILayout.Label(L._("day", day), "center");
        GUILayout.Space(Screen.height * 0.01f);
        if (day > CurrentMoneyDay)
        {
            GUI.color = Color.gray;
        }
        GUILayout.Label(Loader.GetTexture("Bundles/" + name_bundle), "center", GUILayout.Width(Screen.height * 0.23f), GUILayout.Height(Screen.height * 0.13f));
        GUI.color = prev;
        GUILayout.Space(Screen.height * 0.01f);

        GUILayout.Label(count.ToString(), text, GUILayout.Height(text.fontSize * 3));
        GUILayout.Space(Screen.height * 0.005f);

        GUILayout.EndVertical();
    }

    private void DrawItemCard(int day)
    {
        Color prev = GUI.color;

        // One name serves as both the texture path under "Marathon/" and the localization key.
        // Example: a counter of 30 on day 2 gives "marathon_2_item_2".
        string bundleName = (WebClient.Instance.CharacterData.Marathon < 25 ? "marathon_item_" : "marathon_2_item_") + day;

        GUILayout.BeginVertical(string.Empty, GetStyleForCard(day, true), GUILayout.Width(Screen.height * 0.18f));
        GUILayout.Space(Screen.height * 0.04f);
        // CurrentItemDay never exceeds 3, so the images for days 4 and 5 are always drawn grey.
        if (day > CurrentItemDay)
        {
            GUI.color = Color.gray;
        }
        GUILayout.Label(Loader.GetTexture("Marathon/" + bundleName), "center", GUILayout.Width(Screen.height * 0.23f), GUILayout.Height(Screen.height * 0.13f));
        GUI.color = prev;
        GUILayout.Space(Screen.height * 0.02f);
        GUILayout.Label(L._(bundleName), text, GUILayout.Height(text.fontSize * 3));
        GUILayout.Space(Screen.height * 0.005f);

        GUILayout.EndVertical();
    }

    private GUIStyle GetStyleForCard(int day, bool isItem)
    {
        GUIStyle result = new GUIStyle("center");

        // A counter that is a multiple of 20, including 0, marks every card in both rows as
        // bought.
        if (WebClient.Instance.CharacterData.Marathon % 20 == 0)
        {
            result.normal.background = Loader.GetTexture("Marathon/card_bought");
            return result;
        }

        int currentDay = isItem ? CurrentItemDay : CurrentMoneyDay;

        if (day < currentDay)
        {
            result.normal.background = Loader.GetTexture("Marathon/card_bought");
        }
        else if (day == currentDay)
        {
            // On its own day a money card is active. For an item card the card_bought branch is
            // always taken, because CurrentMoneyDay is never below 1.
            if (!isItem)
            {
                result.normal.background = Loader.GetTexture("Marathon/card_active");
            }
            else
            {
                if (CurrentMoneyDay > 0)
                {
                    result.normal.background = Loader.GetTexture("Marathon/card_bought");
                }
                else
                {
                    result.normal.background = Loader.GetTexture("Marathon/card_active");
                }

            }
        }
        else if (day > currentDay)
        {
            if (!isItem)
            {
                result.normal.background = Loader.GetTexture("Marathon/card");
            }
            else
            {
                // Future item cards are active when they are the next day, or when they are day 4
                // or 5 once the current day reaches 3. Example: current day 1 makes day 2 active
                // and days 3–5 plain, while current day 3 makes days 4 and 5 active.
                if (day >= 4 && currentDay >= 3)
                {
                    result.normal.background = Loader.GetTexture("Marathon/card_active");
                }
                else if (day == currentDay + 1)
                {
                    result.normal.background = Loader.GetTexture("Marathon/card_active");
                }
                else
                {
                    result.normal.background = Loader.GetTexture("Marathon/card");
                }
            }
        }

        return result;
    }
}
