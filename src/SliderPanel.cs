/*
 * A horizontal carousel of icons driven by touch. The constructor hooks the GUI manager's
 * per-frame update and the touch helper's down and up events. Update either moves a fractional
 * scroll position with a drag or eases it toward a whole-number target. Draw renders the centered
 * item and its two neighbours and reports the item under the center. Draw must run every frame: it
 * clears a disabled flag that Update sets again at the end of each frame, and a frame without Draw
 * blocks input and clears Selected.
 */
using System;
using System.Collections;
using UnityEngine;
using System.Collections.Generic;
using UniLinq;
using Debug = UnityEngine.Debug;

public class SliderPanel
{
    public SliderPanel(IEnumerable<ISliderItem> items)
    {
        GUIManager.Instance.OnUpdate += new System.Action(Update);
        Items = new List<ISliderItem>(items);
        // With an empty source, Selected stays null.
        if (items.Count() > 0)
        {
            Selected = items.First();
        }
        TouchHelper.Instance.OnTouchUpEvent += OnToucheUp;
        TouchHelper.Instance.OnTouchDownEvent += OnToucheDown;
    }
    
    public List<ISliderItem> Items { get; private set; }
    public ISliderItem Selected;
    public float ItemSize { get; set; }
    
    /// <summary>
    /// An ItemSize of zero means automatic sizing at 30% of screen height, e.g. 216 pixels on a
    /// 720-pixel-tall screen.
    /// </summary>
    private float itemWidth { get { return ItemSize == 0 ? Screen.height * 0.3f : ItemSize; } }
    private float itemHeight { get { return ItemSize == 0 ? Screen.height * 0.3f : ItemSize; } }

    private Vector2 slider;
    private Rect scrollPos;
    private float currentScroll;

    public void SelectItem(ISliderItem item)
    {
        if (item == null) return;
        // The item's list index becomes both the current and the target scroll, so the slider
        // jumps there without easing. An item not in the list gives -1.
        currentScroll = Items.IndexOf(item);
        toLerpPosition = currentScroll;
    }

    public void Draw(System.Action<ISliderItem> onSelectAction = null)
    {
        disabled = false;
        // Reserves a row one item tall. Its absolute screen rect is captured only on Repaint, when
        // layout rects are valid, and the touch handlers use it for hit tests.
        Rect centerRect = GUILayoutUtility.GetRect(new GUIContent(), "bb", GUILayout.Height(itemHeight));
        if (Event.current.type == EventType.Repaint)
        {
            scrollPos = GUIPlus.GetLastRectAbsolute();
        }

        if (Items.Count == 0)
        {
            return;
        }

        // Neighbours are drawn first so the center item paints on top of them.
        DrawItem(centerRect, -1);
        DrawItem(centerRect, 1);
        DrawItem(centerRect, 0);

        // The item nearest the fractional scroll is current: a scroll of 2.4 picks index 2, and
        // 2.6 picks index 3.
        int index = Mathf.RoundToInt(currentScroll);
        if (onSelectAction != null)
        {
            // On Repaint, the callback fires when the current item differs from the one recorded
            // at the last Repaint, before Selected is updated below.
            if (Event.current.type == EventType.Repaint && Selected != Items[index])
            {
                onSelectAction(Items[index]);
            }

            // An invisible square button over the center item also reports it when clicked.
            if (GUI.Button(new Rect(centerRect.center.x - itemHeight * 0.5f,
                           centerRect.center.y - itemHeight * 0.5f, itemHeight, itemHeight), string.Empty, GUIStyle.none))
            {
                onSelectAction(Items[index]);
            }
        }

        if (Event.current.type == EventType.Repaint)
        {
            Selected = Items[index];
        }
    }

    private void DrawItem(Rect pos, int indexShift)
    {
        int index = Mathf.RoundToInt(currentScroll + indexShift);
        // Shift is how far the scroll lies from this slot's item. For example, scroll 1.2 with
        // indexShift 1 gives index 2 and shift -0.8.
        float shift = currentScroll - index;

        if (index > -1 && index < Items.Count)
        {
            var step = pos.width * 0.3f;
            var x = pos.center.x - shift * step;
            var dist = Mathf.Abs(pos.center.x - x);
            // Each unit of shift moves the icon by 30% of the row width, and the icon shrinks with
            // distance. At shift 0.8, dist is 0.24 of the width, so scale = 1 - 0.072*5 = 0.64.
            var scale = 1 - Mathf.Clamp01((1f * 0.3f) * dist / pos.width) * 5;
            var height = itemHeight * scale;
            var xMin = x - height * 0.5f;
            var rect = new Rect(xMin, pos.center.y - itemHeight * 0.5f, itemHeight, itemHeight);
            // Equipment whose required level exceeds the character's level is drawn darkened. The
            // tint is reset to white right after, keeping the current alpha.
            if (Items[index] is EquipItem && ((EquipItem)Items[index]).Level > 0 && ((EquipItem)Items[index]).Level > WebClient.Instance.CharacterData.Level)
            {
                GUI.color = new Color(0.2f, 0.2f, 0.2f, GUI.color.a);
            }
            GUI.DrawTexture(new Rect(rect.x, rect.center.y - (height) * 0.5f, height, height),
                Items[index].Icon, ScaleMode.ScaleToFit);
            GUI.color = new Color(1f, 1f, 1f, GUI.color.a);
        }
    }
    private bool pressed;
    private float toLerpPosition;
    private float timePressed;
    private void OnToucheUp(Vector2 pos, int id)
    {
        // Only a press accepted by OnToucheDown counts.
        if (!pressed)
        {
            return;
        }

        if (GUIManager.Instance.message.IsOpened)
        {
            return;
        }
        
        pressed = false;
        // A tap left of the center item targets the previous whole index, and a tap right of it
        // the next. The tiny offsets make a scroll already on 2 move to 1 or 3 instead of staying
        // put.
        if (pos.x < scrollPos.center.x - itemWidth * 0.5f)
        {
            toLerpPosition = Mathf.Floor(currentScroll - 0.00001f);
        }
        if (pos.x > scrollPos.center.x + itemWidth * 0.5f)
        {
            toLerpPosition = Mathf.Ceil(currentScroll + 0.0001f);
        }
    }

    private void OnToucheDown(Vector2 pos, int id)
    {
        // Ignores touches that start outside the last drawn rect, arrive while a message is open,
        // or come on a frame with no Draw. Presses are accepted only outside the tutorial or in
        // its second practice step.
        if (!scrollPos.Contains(TouchHelper.Instance.StartPos))
        {
            return;
        }

        if (GUIManager.Instance.message.IsOpened || disabled)
        {
            return;
        }

        if (GUIManager.Instance.Tutorial.State == TutorialMain.StateEnum.None || GUIManager.Instance.Tutorial.State == TutorialMain.StateEnum.Practice2)
        {
            pressed = true;
            timePressed = Time.time;
        }
    }
    bool disabled;
    private void Update()
    {
        if (GUIManager.Instance.message.IsOpened)
        {
            return;
        }
        // A drag longer than one screen height cancels the press, so the release does not also
        // step the slider.
        if (pressed && TouchHelper.Instance.IsSliding && TouchHelper.Instance.DragLen > Screen.height * 1f)
        {
            pressed = false;
        }
        // Once a drag that began inside the slider moves more than 10% of the screen height from
        // its start, the scroll follows the finger. A 216-pixel horizontal move shifts one item,
        // and moving right shows earlier items.
        if (!disabled && TouchHelper.Instance.IsSliding &&
            Vector2.Distance(TouchHelper.Instance.StartPos, TouchHelper.Instance.CurrentPos) > Screen.height * 0.1f && scrollPos.Contains(TouchHelper.Instance.StartPos))
        {
            if (GUIManager.Instance.Tutorial.State == TutorialMain.StateEnum.None || GUIManager.Instance.Tutorial.State == TutorialMain.StateEnum.Practice2)
            {
                currentScroll -= TouchHelper.Instance.scroll.x / (itemWidth);
                currentScroll = Mathf.Clamp(currentScroll, 0, Items.Count - 1);

            }
            toLerpPosition = currentScroll;
        }
        else
        {
            // Otherwise the scroll eases toward the rounded target at a rate of three times the
            // frame time.
            currentScroll = GUIPlus.Lerp(currentScroll, Mathf.Round(toLerpPosition), Time.deltaTime * 3f);
        }
        if (pressed)
        {
            // Holding a press for over 0.3 seconds on one side re-targets the index past the
            // current scroll on that side every frame, rather than only once at release.
            if (Time.time - timePressed > 0.3f && !disabled)
            {
                Vector2 pos = TouchHelper.Instance.CurrentPos;
                if (pos.x < scrollPos.center.x - itemWidth * 0.5f)
                {
                    toLerpPosition = Mathf.Floor(currentScroll - 0.00001f);
                }
                if (pos.x > scrollPos.center.x + itemWidth * 0.5f)
                {
                    toLerpPosition = Mathf.Ceil(currentScroll + 0.0001f);
                }
            }
        }

        toLerpPosition = Mathf.Clamp(toLerpPosition, 0, Items.Count - 1);

        // disabled is still true here only if Draw did not run since the last Update. In that case
        // Selected is cleared, and the flag is set again for the next Draw to clear.
        if (disabled)
        {
            Selected = null;
        }
        disabled = true;
    }
}
