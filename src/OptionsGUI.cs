/*
 * Draws the options screen over a background below the top panel. It has a localized title and a
 * two-column grid of controls. Language, sound and control-type selectors are always shown.
 * Outside the "map" level, it adds Play Games and Facebook connect toggles and the blood selector;
 * inside it, a leave button takes the blood slot. Each selector returns the possibly changed
 * value, which is written straight back into Options. Draw is called by some other code; the
 * static inst is set in Awake so that code can reach this component. A faint label at the bottom
 * shows the client's region.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System;
using System.Linq;

public class OptionsGUI : MonoBehaviour
{
    public static OptionsGUI inst;

    private void Awake()
    {
        inst = this;
    }

    public void Draw()
    {
        Rect rect = new Rect(0, GUIManager.Instance.TopPanelSize, Screen.width, Screen.height - GUIManager.Instance.TopPanelSize);
        Graphics.DrawTexture(rect, Loader.GetTexture("0"), GUIManager.Instance.BackgroundMaterial);
        GUIManager.Instance.LockRotate = true;

        // The title takes the top 20% of the area and is underlined by a 1 px line at its bottom
        // edge.
        float titleHeight = Mathf.Ceil(rect.height * 0.2f);
        Rect titleRect = new Rect(rect.x, rect.y, rect.width, titleHeight);
        GUI.Label(titleRect, "options".L(), "center");
        GUI.DrawTexture(Helper.Round(new Rect(titleRect.x, titleRect.yMax - 1, titleRect.width, 1)), Loader.GetTexture("Leaderboard/horizontal"));
        // Each control is 12% of the area's height and four times as wide. It is centred at 25% or
        // 75% of the width and at 35%, 65% or 85% of the height. For a 600 px area, that gives 72
        // by 288 px controls; the left column's centre is at a quarter of the width.
        float buttonHeight = rect.height * 0.12f;
        float buttonWidth = buttonHeight * 4;
        Rect langButRect = new Rect(rect.x + rect.width * 0.25f - buttonWidth * 0.5f, rect.y + rect.height * 0.35f - buttonHeight * 0.5f, buttonWidth, buttonHeight);
        Rect soundButRect = new Rect(rect.xMax - rect.width * 0.25f - buttonWidth * 0.5f, rect.y + rect.height * 0.35f - buttonHeight * 0.5f, buttonWidth, buttonHeight);
        Rect controlTypeButRect = new Rect(rect.x + rect.width * 0.25f - buttonWidth * 0.5f, rect.y + rect.height * 0.65f - buttonHeight * 0.5f, buttonWidth, buttonHeight);
        Rect bloodButRect = new Rect(rect.xMax - rect.width * 0.25f - buttonWidth * 0.5f, rect.y + rect.height * 0.65f - buttonHeight * 0.5f, buttonWidth, buttonHeight);
        Rect socialButRect = new Rect(rect.x + rect.width * 0.25f - buttonWidth * 0.5f, rect.y + rect.height * 0.85f - buttonHeight * 0.5f, buttonWidth, buttonHeight);
        Rect socialButRect2 = new Rect(rect.xMax - rect.width * 0.25f - buttonWidth * 0.5f, rect.y + rect.height * 0.85f - buttonHeight * 0.5f, buttonWidth, buttonHeight);
        // The current language's name is passed as the displayed label, so the selector shows it
        // instead of a generated language_N key.
        Options.Language = (Options.LanguageEnum)DrawEnumSelector<Options.LanguageEnum>(langButRect, (int)Options.Language, "language", L.Localization.CurrentLanguage);
        Options.SoundOpts = (Options.SoundEnum)DrawEnumSelector<Options.SoundEnum>(soundButRect, (int)Options.SoundOpts, "sound");
        // The selector cycles only through the filtered enum's values, but their integer values
        // are cast back to the full ControlTypeEnum.
        Options.ControlType = (Options.ControlTypeEnum)DrawEnumSelector<Options.ControlTypeEnumFiltered>(controlTypeButRect, (int)Options.ControlType, "control_type");
        // Social logins and the blood option are offered only outside the match scene. During a
        // match, the same slot leaves the game instead.
        if (Application.loadedLevelName != "map")
        {
            // Both toggle styles use the connected backgrounds for their on state and the
            // not-connected ones for off. Left padding of 0.8 button heights makes room for an
            // icon drawn in the background.
            GUIStyle s2 = new GUIStyle("center");
            s2.padding = new RectOffset();
            s2.padding.top = s2.fontSize / 5;
            s2.padding.left = (int)(socialButRect.height * 0.8f);
            s2.onNormal.background = Loader.GetTexture("Share/connect_f");
            s2.onActive.background = Loader.GetTexture("Share/connect_f_");
            s2.normal.background = Loader.GetTexture("Share/not_connected_f");
            s2.active.background = Loader.GetTexture("Share/not_connected_f_");
            GUIStyle s = new GUIStyle("center");
            s.padding = new RectOffset();
            s.padding.top = s2.fontSize / 5;
            s.padding.left = (int)(socialButRect.height * 0.8f);
            s.onNormal.background = Loader.GetTexture("Share/connect_gp");
            s.onActive.background = Loader.GetTexture("Share/connect_gp_");
            s.normal.background = Loader.GetTexture("Share/not_connected_gp");
            s.active.background = Loader.GetTexture("Share/not_connected_gp_");
            // A click while connected signs out; otherwise it starts the sign-in flow. The toggle
            // only reflects the new state once the plugin reports it.
            bool gpsConnect = !PluginManager.Instance.IsNeedConnect();
            if (GUIPlus.ToggleButton(socialButRect, gpsConnect, (gpsConnect ? "options_connected" : "options_connect").L(), s))
            {
                if (gpsConnect)
                {
                    PlayGameServices.signOut();
                }
                else
                    GUIManager.Instance.dropMenu.AuthPlayGameServices();
            }
            bool facebookConnect = FacebookPlugin.Instance.isLogined;
            if (GUIPlus.ToggleButton(socialButRect2, facebookConnect, (facebookConnect ? "options_connected" : "options_connect").L(), s2))
            {
                if (facebookConnect)
                {
                    FacebookPlugin.Instance.Logout();
                    // Logging out also removes the stored "facebook" preference and saves
                    // PlayerPrefs immediately.
                    PlayerPrefs.DeleteKey("facebook");
                    PlayerPrefs.Save();
                }
                else
                    FacebookPlugin.Instance.Login();
            }
            Options.ChildMode = (Options.OnOffEnum)DrawEnumSelector<Options.OnOffEnum>(bloodButRect, (int)Options.ChildMode, "blood");
        }
        else
        {
            if (GUI.Button(bloodButRect, "leave_button".L(), "long_button"))
            {
                MapGui.Instance.ButtonLeave(true);
            }
        }
        // The region label is drawn at 10% opacity in the bottom 4% of the screen. The colour is
        // then reset so later GUI is opaque.
        GUI.color = new Color(1, 1, 1, 0.1f);
        GUI.Box(new Rect(Screen.width / 2 - Screen.height * 0.1f, Screen.height * 0.96f, Screen.height * 0.2f, Screen.height * 0.04f), Client.Instance.Region.ToString(), "box2");
        GUI.color = Color.white;
    }

    bool DrawSocialButton(Rect pos, Texture2D icon, bool isConnected, string style)
    {
        // Uses the plain button style when connected and the given style otherwise. The icon fills
        // the left square, inset by 3 px, and the label fills the rest.
        bool ret = GUI.Button(pos, string.Empty, isConnected ? "button" : style);
        float size = pos.height - 6;
        GUI.DrawTexture(new Rect(pos.x + 3, pos.y + 3, size, size), icon);
        GUI.Label(new Rect(pos.x + pos.height, pos.y, pos.width - pos.height, pos.height), (isConnected ? "options_connected" : "options_connect").L(), "center");
        return ret;
    }

    /// <summary>
    /// Cycles through enum values with wrap-around. With 3 values, pressing left from index 0 gives
    /// -1, then +3 gives 2. If selected is not among the values, IndexOf gives -1, and selected
    /// is kept until an arrow is pressed.
    /// </summary>
    int DrawEnumSelector<T>(Rect position, int selected, string optName, string valueName = null)
    {
        // Enum values are collected as ints so the selected value can be found by position and the
        // neighbouring value returned.
        IEnumerable<T> enums = GUIPlus.GetEnumValues<T>();
        List<int> enumInt = new List<int>();
        foreach (T item in enums)
            enumInt.Add((int)(object)item);
        int index = enumInt.IndexOf(selected);
        // The value label is a localization key built from the option name and the numeric value;
        // for example, "sound" with value 1 gives "sound_1".
        string optValueName = string.Format("{0}_{1}", optName, selected).ToLower();
        if (valueName != null)
            optValueName = valueName;
        int arrowLength = enumInt.Count;
        float frameSize = position.height * 0.05f;
        GUI.Label(new Rect(position.x - frameSize, position.y - frameSize, position.width + frameSize * 2, position.height + frameSize * 2), string.Empty, "round_box");
        Rect r = new Rect(position.x, position.y, position.height, position.height);
        if (GUI.Button(r, Loader.GetTexture("arrow_left"), "square_button"))
            index--;
        GUI.Label(new Rect(position.x + position.height, position.y, position.width - position.height * 2f, position.height), optValueName.L(), "normalized");
        r = new Rect(position.xMax - position.height, position.y, position.height, position.height);
        if (GUI.Button(r, Loader.GetTexture("arrow_right"), "square_button"))
            index++;
        GUI.Label(new Rect(position.x, position.y - position.height * 0.5f, position.width, position.height * 0.5f), optName.L(), "center");
        // If no arrow was pressed, the incoming value is returned unchanged. Otherwise the index
        // is wrapped into range. If selected was missing, pressing right gives index 0 and
        // pressing left gives -2, which wraps to Count minus 2.
        if (index == enumInt.IndexOf(selected))
            return selected;
        if (index >= arrowLength)
            index -= arrowLength;
        if (index < 0)
            index += arrowLength;
        return enumInt[index];
    }

    int DrawEnumSelector<T>(int selected, string name, params T[] onlyItems)
    {
        // With no explicit list, every value of the enum is offered.
        if (onlyItems.Length == 0)
            onlyItems = GUIPlus.GetEnumValues<T>().ToArray();
        List<int> enums = new List<int>(onlyItems.Select(o => (int)(object)o));
        int index = enums.IndexOf(selected);
        string valueName = string.Format("{0}_{1}", name, selected).ToLower();
        int arr = enums.Count;
        float buttonSize = Screen.height * 0.09f;
        GUILayout.BeginHorizontal();
        if (GUISound.Button(Loader.GetTexture("arrow_left"), GUILayout.Height(buttonSize), GUILayout.Width(buttonSize)))
        {
            index--;
        }
        GUILayout.Box(string.Format("{0}\r\n{1}", name.L(), valueName.L()), GUILayout.Height(buttonSize));
        if (GUISound.Button(Loader.GetTexture("arrow_right"), GUILayout.Height(buttonSize), GUILayout.Width(buttonSize)))
        {
            index++;
        }
        // Unlike the rectangle version, this always wraps and returns from the list. If selected
        // is not in the list and no arrow is pressed, index -1 wraps to the last item. With 3
        // items, that returns the third.
        if (index >= arr)
        {
            index -= arr;
        }
        if (index < 0)
        {
            index += arr;
        }
        GUILayout.EndHorizontal();
        return enums[index];
    }
}
