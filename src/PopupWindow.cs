/*
 * Draws a menu in immediate mode, so it must be called from OnGUI on every frame it is shown. The
 * menu is a centred box holding a title and one button per name/action pair, with an invisible
 * full-screen button behind it. A pressed button runs its action and then onClose. A click outside
 * the box calls onClose alone.
 */
using UnityEngine;
using System.Collections.Generic;
using System;
using System.Linq;

public class PopupWindow
{
    public static void DrawWindow(string name, Action onClose, params KeyValuePair<string, Action>[] buttons)
    {
        DrawWindow(name, onClose, buttons.ToList());
    }

    public static void DrawWindow(string name, Action onClose, IEnumerable<KeyValuePair<string, Action>> buttons)
    {
        var buttonHeight = Screen.height * 0.08f;
        var padd = Screen.height * 0.02f;

        var boxStyle = new GUIStyle("round_box");
        boxStyle.padding = GUIPlus.GetOffset(padd);
        boxStyle.padding.bottom = 0;
        var buttonStyle = new GUIStyle("button");
        // A top padding of a fifth of the font size moves the button text down.
        buttonStyle.padding = new RectOffset(0, 0, buttonStyle.fontSize / 5, 0);

        var windowRect = GUIPlus.GetCenterRect(Screen.height * 0.45f, Screen.height);
        GUILayout.BeginArea(windowRect);
        GUILayout.FlexibleSpace();
        GUILayout.BeginVertical(boxStyle);
        GUILayout.Label(name, "center");
        GUILayout.Space(padd);
        foreach (var but in buttons)
        {
            if (GUILayout.Button(but.Key, buttonStyle, GUILayout.Height(buttonHeight)))
            {
                but.Value();
                onClose();
            }
            GUILayout.Space(padd);
        }
        GUILayout.EndVertical();
        // This invisible button covers the box and takes clicks that land on it but miss the
        // buttons. The full-screen button below then fires only for clicks outside the box.
        if (GUI.Button(GUILayoutUtility.GetLastRect(), string.Empty, GUIStyle.none))
        {
        }
        GUILayout.FlexibleSpace();
        GUILayout.EndArea();

        if (GUI.Button(GUIPlus.ScreenRect, string.Empty, GUIStyle.none))
        {
            onClose();
        }
    }

    public static KeyValuePair<string, Action> CreateButton(string name, Action action)
    {
        return new KeyValuePair<string, Action>(name, action);
    }
}
