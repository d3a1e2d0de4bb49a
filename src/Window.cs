/*
 * Base for full-screen menu windows below the top panel. Update recomputes the layout rectangles
 * from the screen height and drives an optional slider, and Draw paints the background and bottom
 * info strip with whatever rectangles Update last computed. OpenWindow and CloseWindow manage
 * GUIManager's single WindowMessage slot.
 */
using UnityEngine;
using UniLinq;
using System;

public abstract class Window
{
    public HorizontalSlider Slider { get; set; }
    public Action OnCloseAction { get; set; }
    public Action OnOpenAction { get; set; }

    protected Rect pos;

    protected Rect infoPos;
    protected Rect scrollPos;

    protected Rect descriptionPos;
    protected Rect actualButtonPos;
    protected float padd;

    public virtual void Update()
    {
        // Sizes follow screen height: the info strip is a fifth of it, 200 pixels on a 1000-pixel
        // screen, with a button area 1.5 times that wide at its right.
        var sizeUnit = Screen.height*0.2f; 
        padd = Screen.height*0.02f;

        var infoWidth = sizeUnit * 1.5f;
        var infoHeight = sizeUnit * 0.5f;

        pos = new Rect(0, GUIManager.Instance.TopPanelSize, Screen.width, Screen.height - GUIManager.Instance.TopPanelSize);
        infoPos = new Rect(0, pos.yMax - sizeUnit, pos.width, sizeUnit);
        scrollPos = new Rect(0, pos.y, pos.width, pos.height - infoPos.height);

        descriptionPos = new Rect(infoPos.x, infoPos.y, infoPos.width - infoWidth, infoPos.height);
        actualButtonPos = new Rect(infoPos.xMax - infoWidth + padd, infoPos.center.y - infoHeight*0.5f,
            infoWidth - padd * 2, infoHeight);

        // The slider takes the scroll only when the touch started in the scroll area above the
        // strip.
        if (Slider != null && scrollPos.Contains(TouchHelper.Instance.StartPos))
        {
            Slider.Slide -= TouchHelper.Instance.scroll;
        }

        if (Slider != null)
        {
            Slider.Update();
        }
    }

    public virtual void Draw()
    {
        Graphics.DrawTexture(pos, Loader.GetTexture("0"), GUIManager.Instance.BackgroundMaterial);

        if (infoPos.width > 0 && infoPos.height > 0)
        {
            GUI.Box(infoPos, string.Empty, "dark");

            GUI.DrawTexture(new Rect(pos.x, infoPos.y, pos.width,
            Screen.height*0.005f), Loader.GetTexture("Shop/blue_line"));
        }

        GUIManager.Instance.LockRotate = true;
    }

    public virtual void OpenWindow()
    {
        // Any window already open is closed first, running its close action, even when it is this
        // same window.
        if(GUIManager.Instance.WindowMessage != null)
            GUIManager.Instance.WindowMessage.CloseWindow();
        GUIManager.Instance.WindowMessage = this;

        if (OnOpenAction != null)
        {
            OnOpenAction();
        }
    }

    public virtual void CloseWindow()
    {
        GUIManager.Instance.WindowMessage = null;
        SpecialOffers.Instance.ItemFromBanner = null;

        // The close action runs once and is cleared before the event queue is checked.
        if (OnCloseAction != null)
        {
            OnCloseAction();
            OnCloseAction = null;
        }

        GUIManager.Instance.CheckEventQueue();
    }
}
