/*
 * Shows a full-screen scrolling text page, either the privacy policy or the terms of use. Each
 * static Show method builds an instance with a localized title and an array of lines, then hands
 * it to GUIManager.WindowMessage. Update recomputes the layout rectangles and applies touch
 * scrolling, and Draw paints the background, title and visible lines using those rectangles.
 */
using UnityEngine;

public class LawRules : Window
{
    Vector2 scroll;
    Rect scrollPosition;
    protected string title;
    protected string[] content;

    public override void Update()
    {
        // The window fills the screen below the top panel. The scroll area starts 10% of screen
        // height lower, leaving room for the title row drawn in DrawWindow, and is 15% of screen
        // height shorter than the window.
        pos = new Rect(0, GUIManager.Instance.TopPanelSize, Screen.width, Screen.height - GUIManager.Instance.TopPanelSize);
        scrollPosition = new Rect(pos.x, pos.y + Screen.height * 0.1f, pos.width, pos.height - Screen.height * 0.15f);
        // Scrolling reacts only to touches that began inside the scroll area. While the finger
        // slides, its delta is added; otherwise the inertia value keeps the text moving.
        if (scrollPosition.Contains(TouchHelper.Instance.StartPos))
        {
            if (TouchHelper.Instance.IsSliding)
                scroll += TouchHelper.Instance.scroll;
            else
                scroll += TouchHelper.Instance.Inertia;
        }
    }

    public static void ShowPrivacy()
    {
        LawRules w = new LawRules();
        w.title = "button_policy".L();
        w.content = StuffManager.Instance.PrivacyPolicy;
        GUIManager.Instance.WindowMessage = w;
    }

    public static void ShowTermsOfUse()
    {
        LawRules w = new LawRules();
        w.title = "button_terms_of_use".L();
        w.content = StuffManager.Instance.TermsOfUse;
        GUIManager.Instance.WindowMessage = w;
    }

    public override void Draw()
    {
        GUIManager.Instance.LockRotate = true;
        Graphics.DrawTexture(pos, Loader.GetTexture("0"), GUIManager.Instance.BackgroundMaterial);
        
        DrawWindow(title, content);
    }

    void DrawWindow(string title, string[] text)
    {
        GUIStyle labelStyle = new GUIStyle("label");
        labelStyle.fontSize = GUIPlus.FontSizeSmall;
        labelStyle.padding = new RectOffset();
        labelStyle.padding.left = Mathf.CeilToInt(Screen.height * 0.05f);
        labelStyle.padding.right = Mathf.CeilToInt(Screen.height * 0.05f);
        GUI.Label(new Rect(pos.x, pos.y, pos.width, Screen.height * 0.1f), title, "center");
        Rect lineRect = new Rect(0, 0, pos.width, 0);
        float fullHeight = 0;
        // The total height is summed first so the scroll view knows its content size. It uses the
        // same style and width as the drawing pass.
        foreach (string line in text)
        {
            fullHeight += labelStyle.CalcHeight(new GUIContent(line), pos.width);
        }
        scroll = GUI.BeginScrollView(scrollPosition, scroll, new Rect(0, 0, pos.width, fullHeight), GUIStyle.none, "scroll");
        int visibleStrings = 0;
        foreach (string line in text)
        {
            lineRect.height = labelStyle.CalcHeight(new GUIContent(line), pos.width);
            Vector2 top = GUIUtility.GUIToScreenPoint(new Vector2(lineRect.center.x, lineRect.y));
            Vector2 lower = GUIUtility.GUIToScreenPoint(new Vector2(lineRect.center.x, lineRect.yMax));
            // A single-space line is never drawn but still advances y, so it becomes a blank gap.
            if (line != " ")
                if (scrollPosition.Contains(top) || scrollPosition.Contains(lower))
                {
                    GUI.Label(lineRect, line, labelStyle);
                    visibleStrings++;
                }
            lineRect.y += lineRect.height;
        }
        GUI.EndScrollView();
    }
}
