/*
 * Lays out a row of fixed-size cards inside an IMGUI scroll view and, while SpawnCards is set,
 * reveals the cards one at a time. Update advances spawnIndex once per spawnDuration and eases the
 * scroll offset toward lerpX. Draw computes lerpX from the newest revealed card and draws that
 * card scaling up as its timer runs down. After the last card appears, SpawnCards turns off and
 * Draw switches to the normal pass, which marks the active item and applies a pending
 * itemToSelect. Update and Draw share spawnTime, spawnIndex and lerpX, so they are meant to be
 * driven together.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class HorizontalSlider : Slider
{
    /// <summary>
    /// Seconds left before the next card appears. It starts at zero, so the first Update reveals
    /// the first card at once.
    /// </summary>
    private float spawnTime = 0;
    /// <summary>
    /// Number of cards revealed so far. It runs up to Items.Count, and one more timer expiry then
    /// ends the sequence.
    /// </summary>
    private int spawnIndex = 0;
    /// <summary>
    /// Scroll target written by Draw during spawning and read by the easing in Update.
    /// </summary>
    private float lerpX = 0;
    private float spawnDuration = 1f;

    public bool SpawnCards { get; set; }

    public HorizontalSlider(IEnumerable<ISliderItem> items)
    {
        this.Items = new List<ISliderItem>(items);
    }

    public void Update()
    {
        if (SpawnCards)
        {
            // The bound is Items.Count + 1 so that one more expiry after the last card reaches the
            // branch that clears SpawnCards. With 3 items, spawnIndex goes 1, 2, 3 on three
            // expiries, and the fourth expiry ends the sequence.
            if (spawnIndex < Items.Count + 1)
            {
                this.spawnTime -= Time.deltaTime;

                if (this.spawnTime <= 0f)
                {
                    if (this.spawnIndex < Items.Count)
                    {
                        // Marks the card revealed before this one as active, so the card that is
                        // still scaling in is never the active one.
                        if (this.spawnIndex > 0) ActiveItem = Items[this.spawnIndex - 1];

                        this.spawnIndex++;
                        this.spawnTime = this.spawnDuration;
                        GUIManager.Instance.StartSpawnEffect();
                    }
                    else
                    {
                        if (SpawnCards) ActiveItem = Items[Items.Count - 1];
                        this.SpawnCards = false;
                    }
                }
            }

            // Each frame, moves the scroll x a fraction of the remaining distance toward lerpX, at
            // a rate of deltaTime * 2, while cards are still being added. y stays as it is.
            if (spawnIndex < Items.Count) Slide = new Vector2(Mathf.Lerp(Slide.x, lerpX, Time.deltaTime * 2), Slide.y);
        }
    }

    /// <summary>
    /// Runs from 1 just after a card appears to 0 when the next card is due. The clamp matters
    /// because spawnTime can overshoot below zero by one frame's delta.
    /// </summary>
    private float SpawnProgress { get { return Mathf.Clamp01(this.spawnTime / this.spawnDuration); } }

    public void Draw(Rect pos, GetBool canShow = null)
    {
        // Card height is 30% of screen height, width is height / 1.2, and the gap is 5% of the
        // view width. On a 1080-pixel-high screen, cards are 324 by 270.
        var gap = (float)pos.width * 0.05f;
        var h = (float)Screen.height * 0.3f;
        var w = h / 1.2f;

        var _curItems = Items;

        if(canShow != null)
        {
            // Filtering builds a new list and leaves Items unchanged. The count, positions and
            // selection index below all refer to this filtered list.
            _curItems = _curItems.Where(o => canShow(o)).ToList();
        }

        if (ActiveItem == null && !DontSelectItems) ActiveItem = _curItems.FirstOrDefault();
   
        // Content width allows one card plus one gap per visible item, so scrolling only happens
        // when that width exceeds pos.width.
        var rect = new Rect(0, 0, (w + gap) * _curItems.Count(), pos.height);
        this.Slide = GUI.BeginScrollView(pos, Slide, rect, GUIStyle.none, GUIStyle.none);

        UnityEngine.Rect cardDrawPosition;
        var startX = (pos.width * 0.5f) - (rect.width * 0.5f);
        // startX centres a row that is narrower than the view. For a wider row it is negative, and
        // the clamp pins the row to the left edge. With a view 1000 wide, 3 cards of 270 and a gap
        // of 50, the row is 960 wide, startX is 20 and x starts at 45.
        var x = Mathf.Clamp(startX, 0, pos.width) + gap * 0.5f;
        var y = (pos.height * 0.5f) - (h * 0.5f);

        if (SpawnCards)
        {
            cardDrawPosition = new Rect();

            // This first pass only locates the newest revealed card: it leaves cardDrawPosition at
            // that card's rect and x one gap past its right edge.
            for (int i = 0; i < Mathf.Min(spawnIndex, _curItems.Count); i++)
            {
                cardDrawPosition = new Rect(x, y, w, h);
                x += w + gap;
            }

            // x sits one gap past the newest card. Subtracting half the view and one card width
            // gives a scroll offset that brings that card toward the middle of the view.
            lerpX = x - (pos.width * 0.5f) - w;

            var animationSize = Screen.height * 0.9f;
            // The effect is drawn before the cards, centred on the newest card, at 90% of screen
            // height. With spawnIndex 0, cardDrawPosition is still an empty rect at the origin.
            Graphics.DrawTexture(new Rect(cardDrawPosition.center.x - animationSize * 0.5f,
                    cardDrawPosition.center.y - animationSize * 0.5f,
                    animationSize,
                    animationSize),
                GUIManager.Instance.SpawnEffectTexture, GUIManager.Instance.EffectMaterial, 0);


            // Resets x so that the drawing pass lays the cards out from the same start as the
            // measuring pass.
            x = Mathf.Clamp(startX, 0, pos.width) + gap * 0.5f;

            for (int i = 0; i < Mathf.Min(spawnIndex, _curItems.Count); i++)
            {
                cardDrawPosition = new Rect(x, y, w, h);

                x += w + gap;

                if (i == spawnIndex - 1)
                {
                    float progress = 1f - SpawnProgress;

                    // Cubing the value makes the card grow slowly at first. When half the timer
                    // remains, scale is 0.125, and the card reaches full size as the timer hits
                    // zero.
                    progress = progress * progress * progress;

                    if (progress > 0f)
                    {
                        // GUI.matrix is saved and restored so that the scale applies to this card
                        // only.
                        var m = GUI.matrix;
                        GUIUtility.ScaleAroundPivot(new Vector2(progress, progress), cardDrawPosition.center);
                        DrawCard(cardDrawPosition, _curItems[i], this.SetActiveItem, this.HideItemsPrice);
                        GUI.matrix = m;
                    }
                }
                else
                {
                    DrawCard(cardDrawPosition, _curItems[i], this.SetActiveItem, this.HideItemsPrice);
                }
            }
        }
        else
        {
            foreach (var item in _curItems)
            {
                cardDrawPosition = new Rect(x, y, w, h);

                DrawCard(cardDrawPosition, item, this.SetActiveItem, this.HideItemsPrice);

                if (item == ActiveItem)
                {
                    GUI.DrawTexture(cardDrawPosition, Loader.GetTexture("Slider/active_slot"), ScaleMode.ScaleToFit);
                }

                // The border overlays use Graphics.DrawTexture, so they are drawn only on repaint
                // events. DrawCard and the active marker run on every event.
                if (Event.current.type.Equals(EventType.repaint))
                {
                    if (item.Icon.name == "premium_99999")
                        Graphics.DrawTexture(cardDrawPosition, Loader.GetTexture("Slider/card_border"), GUIManager.Instance.LightBorderMaterial,0);

                    var missionItem = item as MissionProgress;
                    if (missionItem != null && missionItem.IsCompleted)
                        Graphics.DrawTexture(cardDrawPosition, Loader.GetTexture("highlightbox"), GUIManager.Instance.LightBorderMaterial, 0);
                }

                x += w + gap;
            }

            if (Event.current.type.Equals(EventType.repaint))
                if (itemToSelect != null)
                {
                    var index = _curItems.ToList().IndexOf(itemToSelect);

                    // Scrolls so that the selected card starts about 30% of the view width from
                    // the left. With index 4, w + gap of 320 and a view 1000 wide, the offset is
                    // 980.
                    var xpos = (w + gap) * index - pos.width * 0.3f;

                    Slide = new Vector2(xpos, 0);
                    ActiveItem = itemToSelect;
                    itemToSelect = null;
                }
        }

        GUI.EndScrollView();
    }
}
