/*
 * Draws loading screens in IMGUI. Init creates the shared Instance, loads the logo material and
 * makes a black texture, and must run before any draw method. Both screens draw the logo through
 * that material, then the animated caption.
 */
using UnityEngine;

public class LoadingManager
{
    public static LoadingManager Instance;

    private Material logoMaterial;
    private Texture2D blackPixel;

    public static void Init()
    {
        Instance = new LoadingManager();

        Instance.logoMaterial = Resources.Load("loading/logo_material") as Material;
        Instance.blackPixel = GUIPlus.GetFilledTexture(Color.black);
    }

    public void DrawLoginLogo()
    {
        // Drawn only on repaint events; the logo is half the screen height square, with a gap of
        // 0.1 of its size to the right edge.
        if (Event.current.type == EventType.repaint)
        {
            const float LOGO_SIZE = 0.5f;

            var logoArea = Screen.height * LOGO_SIZE;
            
            Graphics.DrawTexture(new Rect(Screen.width - logoArea * 1.1f, Screen.height * 0.02f, logoArea, logoArea), Loader.GetTexture("0"), logoMaterial);
        }

        DrawLoadingText();
    }

    public void DrawLoading()
    {
        GUI.DrawTexture(GUIPlus.ScreenRect, blackPixel, ScaleMode.StretchToFill);

        if (Event.current.type == EventType.repaint)
        {
            const float LOGO_SIZE = 0.6f;

            var logoArea = Screen.height * LOGO_SIZE;

            Graphics.DrawTexture(GUIPlus.GetCenterRect(logoArea, logoArea), Loader.GetTexture("0"), logoMaterial); 
        }

        DrawLoadingText();
    }

    private void DrawLoadingText()
    {
        var style = new GUIStyle("label");
        style.alignment = TextAnchor.LowerLeft;
        style.padding = GUIPlus.GetOffset(Screen.height * 0.01f);

        // The caption's measured width plus 5% of the screen height leaves room for the dots.
        float rollWidth = style.CalcSize(new GUIContent(L._("loading_text"))).x;
        rollWidth += Screen.height * 0.05f;

        string txt = L._("loading_text");
        // Adds one dot per whole step below Time.time % 5: at Time.time 7.3 the bound is 2.3, so i
        // runs 0, 1, 2 and three dots are added, cycling up to five.
        for (int i = 0; i < Time.time % 5f; i++)
        {
            txt += ".";
        }

        GUI.Label(new Rect(Screen.width - rollWidth, Screen.height - Screen.height * 0.1f, rollWidth, Screen.height * 0.1f), txt, style);
    }
}
