/*
 * Draws the item cards used by shop-style lists with Unity's immediate-mode GUI. Slider loads the
 * card textures and, in DrawCard, chooses a card background from the item's type, currency and
 * level lock. It then draws the icon, discount and countdown labels, the level badge, the amount
 * and the price. VerticalSlider lays the visible items out in a scrolling grid and draws only the
 * cards on screen. It tracks the highlighted item and, on a repaint after SlideTo, scrolls so that
 * the requested item comes into view and becomes active.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public abstract class Slider
{
    /// <summary>
    /// Item requested through SlideTo. VerticalSlider.Draw reads it on the next repaint, scrolls to
    /// it, marks it active and then clears it.
    /// </summary>
    protected ISliderItem itemToSelect;

    protected Texture2D cardBgNormal;
    protected Texture2D cardBgPremium;
    protected Texture2D cardBgNormalOff;
    protected Texture2D cardBgPremiumOff;
    protected Texture2D starNormal;
    protected Texture2D starPremium;
    protected Texture2D circleLow;
    protected Texture2D circleOpen;
    protected Texture2D circleLocked;

    /// <summary>
    /// Loads every card texture once per slider instance. The names ending in an underscore are the
    /// dimmed backgrounds for items above the player's level.
    /// </summary>
    public Slider()
    {
        cardBgPremium = Loader.GetTexture("Slider/premium");
        cardBgNormal = Loader.GetTexture("Slider/normal");
        cardBgPremiumOff = Loader.GetTexture("Slider/premium_");
        cardBgNormalOff = Loader.GetTexture("Slider/normal_");
        starNormal = Loader.GetTexture("Slider/star_silver");
        starPremium = Loader.GetTexture("Slider/star");
        circleLow = Loader.GetTexture("Slider/level_low");
        circleOpen = Loader.GetTexture("Slider/level_open");
        circleLocked = Loader.GetTexture("Slider/level_locked");
    }

    public List<ISliderItem> Items { get; protected set; }
    public Vector2 Slide { get; set; }
    public ISliderItem ActiveItem { get; set; }
    public bool HideItemsPrice { get; set; }
    public bool DontSelectItems { get; set; }
    public bool LockSelectedItem { get; set; }

    public void SlideTo(ISliderItem item)
    {
        itemToSelect = item;
    }

    protected void SetActiveItem(ISliderItem item)
    {
        if (!DontSelectItems)
            ActiveItem = item;
    }

    /// <summary>
    /// Draws one card in layers: background (clickable when onSelectAction is given), icon,
    /// discount and time labels, level badge, amount, and finally the price unless hidePrice is
    /// set. Every size is a fraction of the card width, so cards scale with the layout.
    /// </summary>
    protected void DrawCard(Rect cardPos, ISliderItem item, Action<ISliderItem> onSelectAction, bool hidePrice = false)
    {
        // With a card 100 wide, the icon inset is 10, the top offset is 15 and the square icon
        // area is 80 by 80.
        float fifthPartOfRatio = Mathf.Ceil(cardPos.width * 0.1f);
        float tenthPartOfRatio = Mathf.Ceil(cardPos.width * 0.15f);
        float twentyPartOfRatio = Mathf.Ceil(cardPos.width * 0.15f);
        float middlePartOfRatio = Mathf.Ceil(cardPos.width - fifthPartOfRatio * 2);
        // Along the bottom edge, the price strip is 20% of the width tall and drawn at 90% of that
        // height, and the time strip sits just above it. For example, a card 100 wide gives a
        // price strip of 18 at 20 above the bottom and a time strip of 15 above that.
        Rect priceRect = new Rect(cardPos.x, cardPos.yMax - Mathf.Ceil(cardPos.width * 0.2f), cardPos.width, Mathf.Ceil(cardPos.width * 0.2f) * .9f);
        Rect timeRect = new Rect(cardPos.x, cardPos.yMax - twentyPartOfRatio - Mathf.Ceil(cardPos.width * 0.2f), cardPos.width, twentyPartOfRatio);
        var width = Mathf.Ceil(cardPos.width * 0.35f);
        // The discount banner is 35% of the width wide and ends 7% of the width short of the right
        // edge.
        Rect saleRect = new Rect(cardPos.xMax - width * 1.2f, cardPos.y, width, Mathf.Ceil(cardPos.width * 0.3f));

        GUIStyle buttonStyle = new GUIStyle();
        buttonStyle.normal.background = cardBgPremium;

        var s = new GUIStyle("box");
        s.fontSize = Mathf.CeilToInt(cardPos.width * 0.13f);
        s.fontStyle = FontStyle.Bold;

        GUIStyle skin = new GUIStyle("center");
        skin.fontSize = GUIPlus.FontSizeSmall;
        skin.padding = new RectOffset(0, 0, (int)(cardPos.height * 0.05f), 0);
        skin.alignment = TextAnchor.UpperCenter;
        skin.fontStyle = FontStyle.Bold;
        skin.normal.background = Loader.GetTexture("Slider/sale_banner");

        // An item matching none of the type checks below keeps the premium background set above.
        if (item is GearItem)
        {
            GearItem gear = item as GearItem;
            if (gear.CurrencyType == CurrencyEnum.Hard)
                buttonStyle.normal.background = cardBgPremium;
            else
                buttonStyle.normal.background = cardBgNormal;
        }

        if (item is CurrencyItem)
        {
            if (((CurrencyItem)(object)item).Currency == CurrencyEnum.Soft)
                buttonStyle.normal.background = cardBgNormal;
            else
                buttonStyle.normal.background = cardBgPremium;
        }

        // Equipment above the player's level gets the dimmed variant of its currency's background.
        if (item is EquipItem)
        {
            EquipItem equip = item as EquipItem;
            if (equip.CurrencyType == CurrencyEnum.Hard)
            {
                if (WebClient.Instance.CharacterData.Level < equip.Level)
                    buttonStyle.normal.background = cardBgPremiumOff;
                else
                    buttonStyle.normal.background = cardBgPremium;
            }
            else
            {
                if (WebClient.Instance.CharacterData.Level < equip.Level)
                    buttonStyle.normal.background = cardBgNormalOff;
                else
                    buttonStyle.normal.background = cardBgNormal;
            }
        }


        // When there is no select callback, no background is drawn at all. A click made while the
        // touch helper reports sliding is ignored, so dragging the list does not select a card.
        if (onSelectAction != null)
        {
            if (GUI.Button(cardPos, string.Empty, buttonStyle) && !TouchHelper.Instance.IsSliding)
                onSelectAction(item);
            else
                GUI.Label(cardPos, string.Empty, buttonStyle);
        }

        Rect weaponRect = new Rect(cardPos.x + fifthPartOfRatio, cardPos.y + tenthPartOfRatio,
            middlePartOfRatio, middlePartOfRatio);

        // Mission cards draw their icon at nearly the full card width, centred on the top square
        // of the card, instead of using the inset icon area.
        if ((object)item is MissionProgress)
        {
            var size = Mathf.Ceil(cardPos.width * 0.97f);
            GUI.DrawTexture(new Rect(cardPos.center.x - size * 0.5f
                                , cardPos.y + cardPos.width * 0.5f - size * 0.5f
                                , size
                                , size)
                                , item.Icon
                                , ScaleMode.ScaleToFit);
        }
        else if ((object)item is IapBundle)
        {
            Shop.Instance.DrawIapBundleIcon(weaponRect, (object)item as IapBundle);
        }
        else
        {
            GUI.DrawTexture(weaponRect, item.Icon, ScaleMode.ScaleToFit);
        }

        if (item is InventoryItem)
        {
            var invItem = item as InventoryItem;
            if (invItem.SaleItem != null)
                GUI.Label(saleRect, "-" + invItem.SaleItem.Discount + "%", skin);
        }

        if (item is SaleInfo)
        {
            var saleInfo = item as SaleInfo;
            if (saleInfo.TimePressing != null)
                GUI.Label(timeRect, Helper.CalcTimePressing(saleInfo.TimePressing), s);
            GUI.Label(saleRect, "-" + saleInfo.Discount + "%", skin);
        }

        if (item is IapBundle)
        {
            var bundle = item as IapBundle;
            if (bundle.TimePressing != null)
                GUI.Label(timeRect, Helper.CalcTimePressing(bundle.TimePressing), s);
            if (bundle.Discount > 0)
                GUI.Label(saleRect, "-" + bundle.Discount + "%", skin);
        }

        if (item is EquipItem)
        {
            EquipItem equip = item as EquipItem;
            DrawLevel(cardPos, equip);
        }

        // A single-item sale whose first content is equipment shows that equipment's level badge.
        // Contents[0] must exist for such items.
        if (item is SaleInfo && !((SaleInfo)((object)item)).IsBundle && (((SaleInfo)((object)item)).Contents[0] is EquipItem))
        {
            DrawLevel(cardPos, ((SaleInfo)((object)item)).Contents[0] as EquipItem);
        }

        if (item is GearItem)
        {
            GearItem gear = item as GearItem;
            if (gear.Amount > 1)
            {
                DrawCount(priceRect, gear.Amount, s.fontSize);
            }
        }

        if (item is WheelItem)
        {
            WheelItem weel = item as WheelItem;
            if (!(weel.Item is CurrencyItem))
            {
                DrawCount(priceRect, weel.Amount, s.fontSize);
            }
        }

        // Bought equipment shows a purchased label instead of a price. Equipment and inventory
        // items with a price of 0 show nothing. Wheel rewards show a price only when they are
        // currency, and every other item type always shows one.
        if (!hidePrice)
        {
            if (item is EquipItem)
            {
                EquipItem equip = item as EquipItem;
                if (WebClient.Instance.CharacterData.IsItemPurhcased(equip))
                {
                    GUIStyle labelStyle = GUIPlus.SmallStyle("label");
                    labelStyle.alignment = TextAnchor.MiddleCenter;
                    labelStyle.fontStyle = FontStyle.Bold;

                    GUI.Label(priceRect, L._("item_purchased"), labelStyle);
                }
                else if (equip.Price > 0)
                {
                    Shop.Instance.DrawPrice(priceRect, item.DisplayPrice, item.CurrencyImage);
                }
            }
            else if (item is InventoryItem)
            {
                InventoryItem invItem = item as InventoryItem;
                if (invItem.Price > 0)
                    Shop.Instance.DrawPrice(priceRect, item.DisplayPrice, item.CurrencyImage);
            }
            else if (item is WheelItem)
            {
                WheelItem weel = item as WheelItem;
                if (weel.Item is CurrencyItem)
                {
                    Shop.Instance.DrawPrice(priceRect, item.DisplayPrice, item.CurrencyImage);
                }
            }
            else
            {
                Shop.Instance.DrawPrice(priceRect, item.DisplayPrice, item.CurrencyImage);
            }
        }
    }

    private void DrawCount(Rect textPos, int amount, int fontsize)
    {
        GUIStyle style = new GUIStyle(GUI.skin.label);
        style.alignment = TextAnchor.MiddleLeft;
        style.fontStyle = FontStyle.Bold;
        style.fontSize = fontsize;
        style.padding = new RectOffset(style.fontSize / 2, 0, style.fontSize / 5, 0);
        GUI.Label(textPos, "x" + amount.ToString(), style);
    }

    /// <summary>
    /// The badge's ring shows how the player's level compares with the item's. It is locked when
    /// the player is below the item level, low when the player is more than 6 above (player 15 with
    /// item 8 gives 7), and open otherwise.
    /// </summary>
    private void DrawLevel(Rect cardPos, EquipItem item)
    {
        float size = cardPos.height * 0.2f;

        GUIStyle levelStyle = new GUIStyle();
        levelStyle.normal.textColor = Color.white;
        levelStyle.alignment = TextAnchor.MiddleCenter;
        levelStyle.fontSize = Mathf.CeilToInt(size * 0.7f);
        levelStyle.fontStyle = FontStyle.Bold;
        levelStyle.padding.top = levelStyle.fontSize / 5;

        if (WebClient.Instance.CharacterData.Level < item.Level)
            levelStyle.normal.background = circleLocked;
        else if (WebClient.Instance.CharacterData.Level - item.Level > 6)
            levelStyle.normal.background = circleLow;
        else
            levelStyle.normal.background = circleOpen;

        // The badge is a square 20% of the card height, inset from the top-left corner by a tenth
        // of its own size.
        Rect levelRect = new Rect(cardPos.x + size * 0.1f, cardPos.y + size * 0.1f, size, size);

        GUI.Label(levelRect, item.Level.ToString(), levelStyle);
    }

    public delegate bool GetBool(ISliderItem item);
}

public class VerticalSlider : Slider
{
    public VerticalSlider(IEnumerable<ISliderItem> items)
    {
        Items = new List<ISliderItem>(items);
    }

    /// <summary>
    /// Lays the items filtered by canShow out in rows inside a scroll view and skips drawing cards
    /// outside the view. Selection goes through onSelectAction and SetActiveItem unless
    /// LockSelectedItem is set.
    /// </summary>
    public void Draw(Rect pos, Action<ISliderItem> onSelectAction, GetBool canShow = null)
    {
        // The number of columns grows with the aspect ratio. For example, an 800 by 600 area gives
        // 1 + floor(2.67) = 3 columns, a spacer of 32, cards 234.7 wide and 281.6 tall.
        int cardInLine = 1 + Mathf.FloorToInt(pos.width / pos.height * 2f);
        float spacer = pos.width * 0.04f;
        float width = pos.width / cardInLine - spacer;
        float height = width * 1.2f;
        // A lazy query, so canShow runs again each time it is enumerated: for the count, the loop,
        // the default active item and the scroll-to lookup.
        var showedItems = Items.Where(o =>
        {
            if (canShow != null)
                return canShow(o);
            return true;
        });
        if (ActiveItem == null)
            ActiveItem = showedItems.FirstOrDefault();

        // The content height is the number of rows, rounded up, times one card plus spacer. For
        // example, 7 items in 3 columns make 3 rows.
        Rect viewPos = new Rect(0, 0, pos.width, (height + spacer) * Mathf.Ceil((float)showedItems.Count() / cardInLine));

        Slide = GUI.BeginScrollView(pos, Slide, viewPos, GUIStyle.none, GUIStyle.none);

        float currentX = spacer * 0.5f;
        float currentY = spacer * 0.5f;

        int counter = 1;

        foreach (var item in showedItems)
        {
            var cardPos = new Rect(currentX, currentY, width, height);
            var pos1 = GUIUtility.GUIToScreenPoint(new Vector2(cardPos.center.x, cardPos.y));
            var pos2 = GUIUtility.GUIToScreenPoint(new Vector2(cardPos.center.x, cardPos.yMax));
            // A card is drawn only if the screen point at its top centre or bottom centre falls
            // inside pos. Off-screen cards still move the layout position forward.
            if (pos.Contains(pos1) || pos.Contains(pos2))
            {
                DrawCard(cardPos, item, itm =>
                {
                    if (!LockSelectedItem)
                    {
                        onSelectAction(itm);
                        SetActiveItem(itm);
                    }
                });

                if (item == ActiveItem)
                    GUI.DrawTexture(cardPos, Loader.GetTexture("Slider/active_slot"));

                if (item is InventoryItem && GUIManager.Instance.Tutorial.State == TutorialMain.StateEnum.None)
                {
                    var o = item as InventoryItem;
                    if (o.CurrencyType == CurrencyEnum.Hard)
                    {
                        // Crops the premium glow border to the part of the card inside the scroll
                        // viewport. The start value is the fraction hidden above the top, and the
                        // end value is the fraction still visible at the bottom. For example, a
                        // card at y 100 and 200 tall with Slide.y at 150 has 0.25 hidden, so its
                        // border starts at y 150 and is 150 tall.
                        float visibilityStartPerc = Mathf.Clamp01((Slide.y - cardPos.y) / cardPos.height);
                        float visibilityEndPerc = 1f - Mathf.Clamp01((cardPos.yMax - Slide.y - pos.height) / cardPos.height);
                        float actualHeight = Mathf.Clamp(cardPos.height * (1 - visibilityStartPerc) * visibilityEndPerc, 0f, height);
                        var borderPoss = new Rect(cardPos.x, cardPos.y + cardPos.height * visibilityStartPerc, cardPos.width, actualHeight);

                        if (actualHeight > 0f)
                            Graphics.DrawTexture(borderPoss, Loader.GetTexture("Slider/card_border"), new Rect(0, 1f - visibilityEndPerc, 1f, visibilityEndPerc - visibilityStartPerc), 0, 0, 0, 0, GUIManager.Instance.LightBorderMaterial);
                    }
                }
            }

            // After every cardInLine cards the next card moves to the start of a new row.
            // Otherwise it moves one card and spacer to the right.
            if (counter > 1 && counter % cardInLine == 0)
            {
                currentX = spacer * 0.5f;
                currentY += height + spacer;
            }
            else
            {
                currentX += width + spacer;
            }
            counter++;
        }

        GUI.EndScrollView();

        // Scrolling to a requested item happens only during the Repaint event, after the scroll
        // view has been drawn. The new offset therefore applies from the next GUI pass, and the
        // request is consumed once.
        if (Event.current.type == EventType.Repaint)
        {
            if (itemToSelect != null)
            {
                int selectIndex = showedItems.ToList().IndexOf(itemToSelect);
                // The offset is the item's index times the row pitch divided by the column count,
                // minus 30% of the view height so the item sits below the top. For example, a
                // pitch of 313.6, index 4, 3 columns and a view 600 tall give 418.1 - 180 = 238.1.
                float val = (height + spacer) * selectIndex / cardInLine - pos.height * 0.3f;

                Slide = new Vector2(0f, val);
                ActiveItem = itemToSelect;
                itemToSelect = null;
            }
        }
    }
}
