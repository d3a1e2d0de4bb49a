/*
 * Runs the in-game shop as a single scene-wide instance: Awake creates the armory and cash
 * sub-shops, and Update forwards to both every frame, while the rest routes purchases, tab
 * selection, highlight flags and analytics between them. A purchase the player cannot afford
 * proposes the cheapest fitting currency pack, opens its tab and stores ActionAfterPurchase so the
 * player is returned to the original item once a later purchase succeeds. PlayerPrefs key
 * "firstinapp" moves from absent to 1 on the first hard-currency IAP and to 2 when hard currency
 * is first spent, so each of those events is logged once.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class Shop : MonoBehaviour
{
    private Vector2 scroll;
    private Armory armory;
    private Cash cash;

    /// <summary>
    /// Set in Awake, so Instance is unusable before this component has awoken.
    /// </summary>
    private static Shop instance;
    public static Shop Instance
    {
        get { return instance; }
        private set { instance = value; }
    }

    /// <summary>
    /// Callback run after a successful BuyItem or IAP grant; set by the not-enough-currency flow to
    /// return the player to the item they wanted.
    /// </summary>
    public System.Action ActionAfterPurchase { get; set; }

    /// <summary>
    /// True while any armory group is flagged for highlighting in the blink sets filled by
    /// HighlightItemGroup.
    /// </summary>
    public bool ArmoryBlink
    {
        get
        {
            return armory.BlinkArmor.Count + armory.BlinkGears.Count + armory.BlinkWeapon.Count > 0;
        }
    }
    public bool CashBlink
    {
        get
        {
            return cash.BlinkTabs.Count > 0;
        }
    }

    void Update()
    {
        armory.Update();
        cash.Update();
    }

    void Awake()
    {
        // Instance must be assigned before the sub-shops are created and awoken, because every
        // other member reaches them through this component.
        Instance = this;

        Instance.armory = new Armory();
        Instance.armory.Awake();

        Instance.cash = new Cash();
        Instance.cash.Awake();
    }
    
    /// <summary>
    /// Hides the premium tab once a permanent premium item is owned, moves the cash shop to Sales
    /// so it does not stay on the removed tab, returns to the main menu and shows the item in a
    /// reward window.
    /// </summary>
    public void PurhcasePermanentPremium(PremiumItem item)
    {
        cash.tabs.Remove(Cash.TabEnum.Premium);
        cash.currentTab = Cash.TabEnum.Sales;
        GUIManager.Instance.window = GUIManager.WindowEnum.MainMenu;

        GUIManager.Instance.OpenRewardWindow(new ISliderItem[] { item }, L._("you_got_items"), null);
    }

    /// <summary>
    /// Adds the item's group key to the matching blink set through AddNewOnly; the checks are
    /// independent, so one item type may flag more than one group.
    /// </summary>
    public void HighlightItemGroup(ISliderItem item)
    {
        if (item is Gun)
        {
            var gun = item as Gun;
            armory.BlinkWeapon.AddNewOnly(gun.MeshType);
        }

        if (item is ArmorItem)
        {
            var armor = item as ArmorItem;
            armory.BlinkArmor.AddNewOnly(armor.Slot);
        }

        if (item is GearItem)
        {
            var gear = item as GearItem;
            armory.BlinkGears.AddNewOnly(gear.Slot);
        }

        if (item is IapCurrency)
        {
            var iapCurrency = item as IapCurrency;
            if (iapCurrency.Currency == CurrencyEnum.Hard)
                cash.BlinkTabs.AddNewOnly(Cash.TabEnum.Hard);

            if (iapCurrency.Currency == CurrencyEnum.Soft)
                cash.BlinkTabs.AddNewOnly(Cash.TabEnum.Soft);
        }

        if (item is PremiumItem)
        {
            cash.BlinkTabs.AddNewOnly(Cash.TabEnum.Premium);
        }
    }

    public void DrawArmory()
    {
        armory.Draw();
    }
    public void DrawCash()
    {
        cash.Draw();
    }

    public void AddSaleItem(SaleInfo item)
    {
        // Inserted at index 0 so the newest sale appears first in the Sales tab.
        cash.tabs[Cash.TabEnum.Sales].Items.Insert(0, item);
    }

    /// <summary>
    /// IAP bundles are paid with real money, so the window's purchase action goes through
    /// BuyIapItem.
    /// </summary>
    public BundleWindow BuildBundleWindow(IapBundle pack)
    {
        var window = new BundleWindow(pack.Contents.Select(o => (ISliderItem)o));
        window.Desctiption = pack.Description;
        window.Title = pack.Name;
        window.TimePressing = pack.TimePressing;
        window.OldPrice = pack.OldPrice;
        window.NewPrice = pack.DisplayPrice;
        window.PurchaseAction = () => BuyIapItem(pack);
        AnalyticsManager.Instance.LogEvent("bundle", "show", pack.Key);
        return window;
    }

    /// <summary>
    /// Sale bundles are paid with in-game currency, so the window's purchase action goes through
    /// BuySaleBundle.
    /// </summary>
    public BundleWindow BuildBundleWindow(SaleInfo pack)
    {
        var window = new BundleWindow(pack.Contents.Select(o => (ISliderItem)o));
        window.Desctiption = pack.Description;
        window.Title = pack.Name;
        window.TimePressing = pack.TimePressing;
        window.OldPrice = pack.OldPrice;
        window.NewPrice = pack.DisplayPrice;
        window.PurchaseAction = () => BuySaleBundle(pack, true);
        AnalyticsManager.Instance.LogEvent("bundle", "show", pack.Key);
        return window;
    }

    public void BuySaleBundle(SaleInfo item, bool fromWindow)
    {
        // Not enough currency: the shortfall picks a pack, and accepting the message opens that
        // pack, then returns to this bundle after the next successful purchase.
        if (item.ActualPrice > WebClient.Instance.CharacterData.Currency[item.CurrencyType])
        {
            //not enought currency message
            var itemToSelect = GetOptimalCurrencyItem(item.CurrencyType, item.ActualPrice - WebClient.Instance.CharacterData.Currency[item.CurrencyType]);
            GUIManager.Instance.message.AddShopMessage(L._("not_enought_" + item.CurrencyType.ToString().ToLower()), itemToSelect.Icon, L._("enter_shop"), () =>
                {
                    SelectItemTab(itemToSelect);
                    ActionAfterPurchase = () => SelectItemTab(item);
                });
        }
        else
        {
            WebClient.BuySell(item, success =>
            {
                //if buying bundle - need to substract the money and add the contents
                if (success)
                {
                    // The local balance and contents are only updated after the server reports
                    // success, and the price is deducted locally.
                    WebClient.Instance.CharacterData.Currency[item.CurrencyType] -= item.ActualPrice;

                    foreach (var it in item.Contents)
                    {
                        WebClient.Instance.CharacterData.AddBundleContentItem(it);
                    }
                }
            });
        }
    }

    /// <summary>
    /// Defaults the return action to reopening this item's tab.
    /// </summary>
    public void BuyInventoryItem(InventoryItem item, System.Action<bool> callback)
    {
        BuyInventoryItem(item, () => SelectItemTab(item), callback);
    }

    public void BuyInventoryItem(InventoryItem item, System.Action returnToItemAction, System.Action<bool> callback)
    {
        // Example: price 500, balance 200 gives a shortfall of 300, which GetOptimalCurrencyItem
        // matches to the smallest pack of at least 300.
        if (item.ActualPrice > WebClient.Instance.CharacterData.Currency[item.CurrencyType])
        {
            //not enought currency message
            var itemToSelect = GetOptimalCurrencyItem(item.CurrencyType, item.ActualPrice - WebClient.Instance.CharacterData.Currency[item.CurrencyType]);
            GUIManager.Instance.message.AddShopMessage(L._("not_enought_" + item.CurrencyType.ToString().ToLower()), itemToSelect.Icon, L._("enter_shop"), () =>
                {
                    SelectItemTab(itemToSelect);
                    ActionAfterPurchase = returnToItemAction;
                });
        }
        else
        {
            // Sale items that are not trial-discounted go through BuySell and hand the callback
            // straight over, so ActionAfterPurchase is not run on that path.
            if (item.SaleItem != null && !item.IsTrialDiscounted)
                WebClient.BuySell(item, callback);
            else
                WebClient.BuyItem(item, success =>
                {
                    if (success && ActionAfterPurchase != null)
                    {
                        ActionAfterPurchase();
                    }
                    if (callback != null)
                    {
                        callback(success);
                    }
                });
        }
    }

    /// <summary>
    /// Logs purchase analytics for an item; the firstinapp spend event fires only while the key
    /// holds 1, then sets it to 2.
    /// </summary>
    public void AnalitycsLog(ISliderItem item)
    {
        if (item is InventoryItem && (item as InventoryItem).CurrencyType == CurrencyEnum.Hard)
        {
            if (PlayerPrefs.GetInt("firstinapp") == 1)
            {
                AnalyticsManager.Instance.LogEvent("firstinapp", "spend", item.Key);
                PlayerPrefs.SetInt("firstinapp", 2);
                PlayerPrefs.Save();
            }
        }

        // A banner purchase is logged once, and the banner item is then cleared.
        if (SpecialOffers.Instance.ItemFromBanner == item)
        {
            AnalyticsManager.Instance.LogEvent("banner", "buy", SpecialOffers.Instance.ItemFromBanner.Key);
            SpecialOffers.Instance.ItemFromBanner = null;
        }

        if (item is InventoryItem && (item as InventoryItem).IsTrialDiscounted)
        {
            AnalyticsManager.Instance.LogEvent("trial", "buy", item.Key);
        }

        if (item is ArmorItem)
        {
            AnalyticsManager.Instance.LogEvent("armor", "buy", item.Key);
            AnalyticsManager.Instance.LogEvent("category", "buy", (item as ArmorItem).Slot.ToString());
        }
        else if (item is Gun)
        {
            AnalyticsManager.Instance.LogEvent("weapon", "buy", item.Key);
            AnalyticsManager.Instance.LogEvent("category", "buy", (item as Gun).MeshType.ToString());
        }
        else if (item is GearItem)
        {
            AnalyticsManager.Instance.LogEvent("gear", "buy", item.Key);
            AnalyticsManager.Instance.LogEvent("category", "buy", (item as GearItem).Slot.ToString());
        }
    }

    /// <summary>
    /// Draws the price right-aligned in pos, with an optional currency icon at its right edge.
    /// Example: pos.height 40 gives fontSize 36, icon height 43.2, icon width 17.28 and right
    /// margin 20.
    /// </summary>
    public void DrawPrice(Rect pos, string price, Texture2D currencyIcon)
    {
        var style = new GUIStyle("center");
        style.fontSize = Mathf.CeilToInt(pos.height * 0.9f);
        style.padding = new RectOffset(3, 3, 3, 3);
        style.normal.textColor = Color.white;
        style.wordWrap = false;
        style.fontStyle = FontStyle.Bold;

        float currenctIconWidth = style.fontSize * 1.2f;
        float currencyIconOffset = 0f;
        float offsetRight = Mathf.CeilToInt(pos.height * 0.5f);

        float priceWidth = style.CalcSize(new GUIContent(price)).x;
        if (currencyIcon != null)
        {
            currencyIconOffset = currenctIconWidth * 0.4f;
            // The label width is widened by the icon width for placement, then reduced by it
            // again, so the text ends just left of the icon.
            priceWidth += currencyIconOffset;
            GUI.DrawTexture(Helper.Round(new Rect(pos.xMax - currencyIconOffset * 0.8f - offsetRight, pos.center.y - currenctIconWidth * 0.5f, currencyIconOffset, currenctIconWidth)), currencyIcon);
        }
        GUI.Label(Helper.Round(new Rect(pos.xMax - priceWidth - offsetRight, pos.center.y - style.fontSize * 0.35f, priceWidth - currencyIconOffset, style.fontSize)), price, style);
    }

    private void DrawItemContent(Rect contentPos, ISliderItem item)
    {
        var descriptionStyle = new GUIStyle("center");
        descriptionStyle.wordWrap = true;
        descriptionStyle.fontSize = GUIPlus.FontSizeSmall;
        GUI.Label(contentPos, item.Description, descriptionStyle);
    }

    /// <summary>
    /// Moves each armor and weapon slider to its highest-level item that the character's level
    /// allows; with no such item, FirstOrDefault passes null to SlideTo.
    /// </summary>
    public void SelectBestItems()
    {
        foreach (var slider in armory.armors)
        {
            slider.Value.SlideTo(slider.Value.Items.Select(o => (ArmorItem)o).OrderByDescending(o=> o.Level).FirstOrDefault(o=>o.Level <= WebClient.Instance.CharacterData.Level));
        }

        foreach (var slider in armory.weapons)
        {
            slider.Value.SlideTo(slider.Value.Items.Select(o => (Gun)o).OrderByDescending(o => o.Level).FirstOrDefault(o => o.Level <= WebClient.Instance.CharacterData.Level));
        }
    }

    public void OpenCashTab(Cash.TabEnum tab)
    {
        GUIManager.Instance.window = GUIManager.WindowEnum.CashShop;
        cash.currentTab = tab;
    }

    /// <summary>
    /// Opens the armory or cash shop on the tab and slider that hold the item.
    /// </summary>
    public void SelectItemTab(ISliderItem item)
    {
        // The gear tab equips its active item, so each gear slider starts on the equipped one.
        foreach (var slider in armory.gears)
        {
            slider.Value.ActiveItem = GUIManager.Instance.Inventory.Gears[slider.Key];
            slider.Value.SlideTo(slider.Value.ActiveItem);
        }

        if (item is Gun)
        {
            GUIManager.Instance.window = GUIManager.WindowEnum.Armory;
            var gun = item as Gun;
            // Picks the inventory weapon slot holding this gun; when it is not equipped, the slot
            // enum's default value is used.
            armory.currentWeaponSlot = GUIManager.Instance.Inventory.Weapon.FirstOrDefault(o => o.Value == gun).Key;
            armory.currentTab = Armory.GroupEnum.Weapon;
            armory.CurrentWeaponMeshType = gun.MeshType;
            armory.weapons[gun.MeshType].SlideTo(item);
            armory.PeviewItem(item);
        }

        if (item is ArmorItem)
        {
            GUIManager.Instance.window = GUIManager.WindowEnum.Armory;
            var armor = item as ArmorItem;
            armory.currentTab = Armory.GroupEnum.Armor;
            armory.currentArmorTab = armor.Slot;
            armory.armors[armor.Slot].SlideTo(item);
            armory.PeviewItem(item);
        }

        if (item is GearItem)
        {
            GUIManager.Instance.window = GUIManager.WindowEnum.Armory;
            var gear = item as GearItem;
            armory.currentTab = Armory.GroupEnum.Gears;
            armory.currentGearSlot = gear.Slot;
            armory.gears[gear.Slot].SlideTo(item);
        }

        if (item is IapCurrency)
        {
            GUIManager.Instance.window = GUIManager.WindowEnum.CashShop;
            var iapCurrency = item as IapCurrency;
            if (iapCurrency.Currency == CurrencyEnum.Hard)
            {
                cash.currentTab = Cash.TabEnum.Hard;
                cash.tabs[Cash.TabEnum.Hard].SlideTo(item);
            }

            if (iapCurrency.Currency == CurrencyEnum.Soft)
            {
                cash.currentTab = Cash.TabEnum.Soft;
                cash.tabs[Cash.TabEnum.Soft].SlideTo(item);
            }
        }

        if (item is PremiumItem)
        {
            GUIManager.Instance.window = GUIManager.WindowEnum.CashShop;
            cash.currentTab = Cash.TabEnum.Premium;
            cash.tabs[Cash.TabEnum.Premium].SlideTo(item);
        }
    }

    public void SelectWeaponSlot(Inventory.SlotEnum slot)
    {
        armory.currentWeaponSlot = slot;
    }
    
    /// <summary>
    /// Returns the currency pack of the requested currency with the smallest Amount that still
    /// covers value. Example: amounts 100, 500 and 1200 give 500 for value 300, and fall back to
    /// 100 for value 2000. Currencies other than Hard or Soft give null.
    /// </summary>
    public static ISliderItem GetOptimalCurrencyItem(CurrencyEnum currency, int value = 0)
    {
        IEnumerable<IapCurrency> crs = null;
        if (currency == CurrencyEnum.Hard)
            crs = StuffManager.Instance.Iaps.Where(o => o is IapCurrency && (o as IapCurrency).Currency == CurrencyEnum.Hard).Select(o => o as IapCurrency);

        if (currency == CurrencyEnum.Soft)
            crs = StuffManager.Instance.Iaps.Where(o => o is IapCurrency && (o as IapCurrency).Currency == CurrencyEnum.Soft).Select(o => o as IapCurrency);

        if (crs!=null)
        {
            crs = crs.OrderBy(o => o.Amount);
            return crs.Where(o => o.Amount >= value).FirstOrDefault() ?? crs.FirstOrDefault();
        }
        else
        {
            return null;
        }
    }

    public void BuyIapItem(IapInfo item)
    {
        // Starts as a no-op so that item types other than currency packs and bundles still buy
        // without after-purchase work.
        System.Action afterPurchaseAction = () => { };

        if (item is IapCurrency)
        {
            afterPurchaseAction = () =>
                {
                    AnalyticsManager.Instance.LogEvent("category", "buy", (item as IapCurrency).Currency.ToString());
                    FirstIapCheck(item);
                    WebClient.Instance.CharacterData.AddBundleContentItem(item as IapCurrency);
                    if (ActionAfterPurchase != null) ActionAfterPurchase();
                };
        }

        if (item is IapBundle)
        {
            afterPurchaseAction = () =>
                {
                    AnalyticsManager.Instance.LogEvent("bundle", "buy", item.Key);
                    FirstIapCheck(item);
                    foreach (var it in (item as IapBundle).Contents)
                    {
                        WebClient.Instance.CharacterData.AddBundleContentItem(it);
                        // Runs once for each bundle content item, inside the loop.
                        if (ActionAfterPurchase != null) ActionAfterPurchase();
                    }
                };
        }

            // Flag set before the purchase starts.
            MapScene.iapInProgress = true;
            IAPManager.Instance.PurchaseItem(item, true, afterPurchaseAction);
    }
    /// <summary>
    /// Logs the first hard-currency IAP, either a hard pack or a bundle containing hard currency,
    /// and sets firstinapp to 1 so later spending can be tracked.
    /// </summary>
    private void FirstIapCheck(IapInfo item)
    {
        if (!PlayerPrefs.HasKey("firstinapp"))
        {
            if ((item is IapCurrency && ((IapCurrency)item).Currency == CurrencyEnum.Hard)
                || (item is IapBundle && ((IapBundle)item).Contents.Any(o => o is CurrencyItem && ((CurrencyItem)o).Currency == CurrencyEnum.Hard)))
            {
                AnalyticsManager.Instance.LogEvent("firstinapp", "buy", item.Key);
                PlayerPrefs.SetInt("firstinapp", 1);
                PlayerPrefs.Save();
            }
        }
    }


    /// <summary>
    /// Chooses the first matching composite: armor and weapon over premium; then premium with hard
    /// currency; then hard with soft; otherwise the bundle's single icon, scaled to fit.
    /// </summary>
    public void DrawIapBundleIcon(Rect iconPos, IapBundle bundle)
    {
        if (bundle.IconArmor != null && bundle.IconWeapon != null && bundle.IconPremium != null)
        {
            var size = iconPos.height * 0.8f;
            GUI.DrawTexture(new Rect(iconPos), bundle.IconPremium);
            GUI.DrawTexture(new Rect(iconPos.x, iconPos.y, size, size), bundle.IconArmor);
            GUI.DrawTexture(new Rect(iconPos.xMax - size, iconPos.yMax - size, size, size), bundle.IconWeapon);
        }
        else
            if (bundle.IconCurrencyHard != null && bundle.IconPremium != null)
            {
                var size = iconPos.height * 0.7f;
                GUI.DrawTexture(new Rect(iconPos.x, iconPos.y, size, size), bundle.IconPremium);
                GUI.DrawTexture(new Rect(iconPos.xMax - size, iconPos.yMax - size, size, size), bundle.IconCurrencyHard);
            }
            else
                if (bundle.IconCurrencyHard != null && bundle.IconCurrencySoft != null)
                {
                    var size = iconPos.height * 0.8f;
                    GUI.DrawTexture(new Rect(iconPos.x, iconPos.y, size, size), bundle.IconCurrencyHard);
                    GUI.DrawTexture(new Rect(iconPos.xMax - size, iconPos.yMax - size, size, size), bundle.IconCurrencySoft);
                }
                else
                {
                    GUI.DrawTexture(iconPos, bundle.Icon, ScaleMode.ScaleToFit);
                }
    }
}
