/*
 * Draws the social share panel with immediate-mode GUILayout. When not logged in to Facebook, it
 * shows the attach reward with a hard-currency icon and a connect button that starts the login.
 * When logged in, it shows a connected label and two toggles. Every Begin call is paired with an
 * End call in the same pass, whichever branch runs.
 */
using UnityEngine;

public class SocialGui
{
    /// <summary>
    /// Static, so the share choice persists across panels during the session; it starts checked.
    /// </summary>
    private static bool fbChecked = true;
    private static bool isFbLogined { get { return FacebookPlugin.Instance.isLogined; } }

    public static void DrawSharePanel()
    {
        GUILayout.BeginHorizontal();
        GUILayout.BeginVertical();
        
        if (!isFbLogined)
        {
            GUILayout.BeginHorizontal();
            GUILayout.FlexibleSpace();
            // Sizes scale with Screen.height so the panel keeps the same proportions at any
            // resolution.
            var height = Screen.height * 0.06f;
            GUILayout.Label(L._("viralka_not_connected", Constants.SocialAttachReward), "normalized", GUILayout.Height(height));
            GUILayout.Label(Loader.GetTexture("Shop/hard"), "center", GUILayout.Width(height * 0.5f), GUILayout.Height(height));
            GUILayout.FlexibleSpace();
            GUILayout.EndHorizontal();
        }
        
        GUILayout.BeginHorizontal();
        GUILayout.FlexibleSpace();
        if (isFbLogined)
        {
            var heightIcons = Screen.height * 0.09f;
            GUILayout.BeginVertical(GUILayout.Height(Screen.height * 0.1f));
            GUILayout.FlexibleSpace();
            GUILayout.BeginHorizontal();
            var connectedStyle = new GUIStyle("center");
            connectedStyle.fontSize = GUIPlus.FontSizeBig;
            connectedStyle.padding.top = connectedStyle.fontSize / 5;
            GUILayout.Label(L._("viralka_connected"), connectedStyle, GUILayout.Height(heightIcons));
            GUILayout.Space(Screen.height * 0.01f);
            // Both toggles read and write fbChecked, so clicking either one changes the same
            // choice.
            fbChecked = GUILayout.Toggle(fbChecked, string.Empty, "fb", GUILayout.Height(heightIcons), GUILayout.Width(heightIcons));
            GUILayout.Space(Screen.height * 0.01f);
            fbChecked = GUILayout.Toggle(fbChecked, string.Empty, GUILayout.Height(heightIcons), GUILayout.Width(heightIcons));
            GUILayout.EndHorizontal();
            GUILayout.FlexibleSpace();
            GUILayout.EndVertical();
        }
        else if (GUILayout.Button(Loader.GetTexture("facebook_connect"), "center", GUILayout.Height(Screen.height * 0.1f), GUILayout.Width(Screen.height*0.4f)))
        {
            FacebookPlugin.Instance.Login();
        }
        GUILayout.FlexibleSpace();
        GUILayout.EndHorizontal();


        GUILayout.EndVertical();
        GUILayout.EndHorizontal();
    }

}
