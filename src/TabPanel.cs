/*
 * Shows one page at a time from a row of icon tabs. Pages are added with an icon and a drawing
 * callback, and the first page added starts visible. Draw lays out the tab row, then runs the
 * visible page's callback beneath it. Clicking a hidden tab calls SlideTo, which hides every page
 * and shows the chosen one.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// One tab: its icon, the callback that draws its content, whether it is the visible page, its
/// position in the panel, and an optional blink marker that stays highlighted until the page is
/// shown.
/// </summary>
public class TabPage
{
        public Action drawing;
        public bool isShow;
        public int index;
        public Texture2D icon;
        public Rect pos;
        public BlinkNode blink;

        public TabPage( Texture2D icon, Action drawing, int index, BlinkNode blink)
        {
                this.icon = icon;
                this.drawing = drawing;
                this.index = index;
                this.blink = blink;
        }
}

public class TabPanel
{
        private List<TabPage> pages;

        public TabPanel()
        {
                pages = new List<TabPage>();
        }

        public TabPage AddPage(Texture2D icon, Action drawing, BlinkNode blink)
        {
                // The index is the page count before adding, so pages are numbered 0, 1, 2 in
                // order of addition.
                TabPage page = new TabPage(icon, drawing, pages.Count, blink);
                pages.Add(page);
                // Only the first page is shown automatically; later pages start hidden.
                if (pages.Count == 1)
                {
                        pages[0].isShow = true;
                }
                return page;
        }

        public void Update() { }

        public void SlideTo(TabPage page)
        {
                if ((null == page) || (false == pages.Contains(page)))
                {
                        Debug.LogError("Wrong page to open");

                }

                // Any pending post-purchase action on the shop is dropped on every tab switch.
                Shop.Instance.ActionAfterPurchase = null;

                foreach (TabPage p in pages)
                {
                        p.isShow = false;
                }
                page.isShow = true;
        }

        public void Draw(Action<float> button)
        {
                // Each tab is a square 0.55/7 of the screen width, about 113 pixels on a
                // 1440-pixel-wide screen. The caller's button callback gets the same size.
                float squareScreenWidth = Screen.width * 0.55f / 7f;
                GUILayout.Space(Screen.height * 0.004f);
                GUILayout.BeginHorizontal();
                GUILayout.FlexibleSpace();
                button(squareScreenWidth);
                GUILayout.FlexibleSpace();
                foreach (TabPage page in pages)
                {
                        if (page.isShow)
                        {
                                // The visible tab is drawn as a plain label rather than a button,
                                // and its blink marker is cleared now that the page is seen.
                                GUILayout.Label(page.icon, "self_row",
                                    GUILayout.Height(squareScreenWidth),
                                    GUILayout.Width(squareScreenWidth));
                                if (page.blink != null && page.blink.IsBlink)
                                {
                                        page.blink.IsBlink = false;
                                }
                        }
                        else
                        {
                                if (GUISound.Button(page.icon, "box",
                                    GUILayout.Height(squareScreenWidth),
                                    GUILayout.Width(squareScreenWidth)))
                                {
                                        SlideTo(page);
                                }
                                // A hidden tab with an active blink marker gets a highlight
                                // overlay, but only outside the tutorial and only on Repaint, when
                                // GetLastRect returns the button's real rect.
                                if (page.blink != null && page.blink.IsBlink && GUIManager.Instance.Tutorial.State == TutorialMain.StateEnum.None && Event.current.type == EventType.Repaint)
                                {
                                        Rect r = GUILayoutUtility.GetLastRect();
                                        Graphics.DrawTexture(r, Loader.GetTexture("highlightbox"), GUIManager.Instance.BlinkMaterial);
                                }
                        }
                        GUILayout.FlexibleSpace();
                }
                GUILayout.EndHorizontal();

                // After the tab row and a small gap, the visible page's drawing callback runs.
                foreach (TabPage page in pages)
                {
                        if (page.isShow)
                        {
                                GUILayout.Space(Screen.height * 0.01f);
                                page.drawing();
                        }
                }
        }
}
