/*
 * Shows a cash-shop window with four tabs. Each tab holds a horizontal slider of shop items, and
 * Awake builds all four from StuffManager data, so it must run before Update or Draw read the tabs
 * dictionary. Draw lays out the tab bar and scroll area and draws the current slider. It then
 * shows the active item's description and a purchase button, which takes a scripted path during
 * the premium tutorial. Update reuses the scrollPos that the last Draw computed, so scroll input
 * follows the drawn layout.
 */
using System.Collections.Generic;

using UnityEngine;

using UniLinq;

public class Cash : Window {
   /// <summary>
   /// Picks the slider that gets scroll input and is drawn; it starts as Sales, the enum's zero
   /// value, until a tab toggle is clicked.
   /// </summary>
   public TabEnum currentTab;
   public Dictionary<TabEnum, HorizontalSlider> tabs;
   /// <summary>
   /// Tabs in this list get a highlight overlay in Draw until the player selects them, which
   /// removes them from the list.
   /// </summary>
   public List<TabEnum> BlinkTabs;

   #region property
   public enum TabEnum {
      Sales,
      Hard,
      Soft,
      Premium
   }



   #endregion
   public Cash() {
   }

   public void Awake() {
      BlinkTabs = new List<TabEnum>();
      tabs = new Dictionary<TabEnum, HorizontalSlider>();

      // The Sales tab joins sale entries with IAP bundles. Bundles whose TimePressing has a value
      // come first, and Union drops duplicates under default equality.
      var sales = StuffManager.Instance.Sales.Select(o => o as ISliderItem);
      var bundles = StuffManager.Instance.Iaps
         .Where(o => o is IapBundle).OrderByDescending(o => o.TimePressing.HasValue).Select(o => o as ISliderItem);
      var saleSlider = new HorizontalSlider(sales.Union(bundles));

      tabs.Add(TabEnum.Sales, saleSlider);
      // Hard-currency packs are sorted by ascending dollar price; the soft-currency tab below does
      // the same.
      var hardSlider = new HorizontalSlider(StuffManager.Instance.Iaps
         .Where(o => o is IapCurrency && (o as IapCurrency).Currency == CurrencyEnum.Hard)
         .OrderBy(o => o.DollarPrice).Select(o => o as ISliderItem));
      tabs.Add(TabEnum.Hard, hardSlider);

      var softSlider = new HorizontalSlider(StuffManager.Instance.Iaps
         .Where(o => o is IapCurrency && (o as IapCurrency).Currency == CurrencyEnum.Soft)
         .OrderBy(o => o.DollarPrice).Select(o => o as ISliderItem));
      tabs.Add(TabEnum.Soft, softSlider);

      var premSlider = new HorizontalSlider(StuffManager.Instance.Premiums.Select(o => o as ISliderItem));
      tabs.Add(TabEnum.Premium, premSlider);
   }

   public override void Update() {
      // While another window is active, neither base.Update nor scrolling runs.
      if (GUIManager.Instance.window != GUIManager.WindowEnum.CashShop) {
         return;
      }
      base.Update();
      // Scrolling only counts when the touch began inside the scroll area from the last Draw, so
      // drags on the tab bar leave the slider alone.
      if (this.scrollPos.Contains(TouchHelper.Instance.StartPos) == true) {
         tabs[currentTab].Slide -= TouchHelper.Instance.scroll;
      }
   }

   public override void Draw() {
      base.Draw();

      // The tab bar is 10% of screen height, for example 108 px on a 1080 px screen. The scroll
      // area sits under it and excludes both the bar and the info panel.
      var buttonHeight = Screen.height * 0.1f;
      var tabRect = new Rect(0, pos.y, pos.width, buttonHeight);
      scrollPos = new Rect(0, tabRect.yMax, pos.width, pos.height - infoPos.height - buttonHeight);

      // Tabs share the width equally, so four tabs across 800 px are 200 px each.
      var tabWidth = pos.width / tabs.Count;
      var rectTab = new Rect(tabRect.x, tabRect.y, tabWidth, tabRect.height);

      foreach (TabEnum tabName in GUIPlus.GetEnumValues<TabEnum>()) {
         if (tabs.ContainsKey(tabName) == false) {
            continue;
         }
         // The label key is "tab_" plus the lowercased enum name; Premium, for example, gives
         // "tab_premium".
         if (GUI.Toggle(rectTab, tabName == currentTab, L._("tab_" + tabName.ToString().ToLower()), "tabs") == true) {
            currentTab = tabName;
            BlinkTabs.Remove(tabName);
         }
         // The highlight is drawn only on Repaint events and only while no tutorial is running.
         if (BlinkTabs.Contains(tabName) == true && Event.current.type == EventType.Repaint &&
            GUIManager.Instance.Tutorial.State == TutorialMain.StateEnum.None) {
            Graphics.DrawTexture(rectTab, Loader.GetTexture("highlightbox"), GUIManager.Instance.LightMaterial);
         }
         rectTab.x += tabWidth;
      }
      tabs[currentTab].Draw(scrollPos, CanShow);

      var item = tabs[currentTab].ActiveItem;
      if (item != null) {
         // The info button is a square as tall as the purchase button, placed to its left with a
         // gap of padd.
         var infoRect = new Rect(actualButtonPos.x - actualButtonPos.height - padd,
            actualButtonPos.y, actualButtonPos.height, actualButtonPos.height);



         var contentInfo = item;
         if (item is IapBundle) {
            var bundle = item as IapBundle;
            // Narrows the description to leave room for the info button.
            descriptionPos.width = infoPos.width - infoPos.height * 1.5f - infoRect.width;
            if (GUI.Button(infoRect, string.Empty, "button_info") == true) {
               Shop.Instance.BuildBundleWindow(bundle).OpenWindow();
            }
         } else if (item is SaleInfo) {
            var sale = item as SaleInfo;
            if (sale.IsBundle == true) {
               descriptionPos.width = infoPos.width - infoPos.height * 1.5f - infoRect.width;
               if (GUI.Button(infoRect, string.Empty, "button_info") == true) {
                  Shop.Instance.BuildBundleWindow(sale).OpenWindow();
               }
            } else {
               // A sale that is not a bundle is described by its first content entry.
               contentInfo = sale.Contents[0];
            }
         }

         Armory.DrawItemContent(descriptionPos, contentInfo, false);
         // During the premium tutorial the button is forced enabled. It grants the tutorial item
         // directly instead of going through Shop, then returns to the main menu. Work queued with
         // a 3-second argument then shows the assistant, adds the trial mission and opens
         // Missions.
         if (GUIManager.Instance.Tutorial.State == TutorialMain.StateEnum.BuyPremium) {
            GUI.enabled = true;
            if (GUI.Button(actualButtonPos, L._("button_purhcase"), "green_button") == true) {
               AnalyticsManager.Instance.LogEvent("tutorial", "completion", "premium");
               TutorialAssistant.instance.NeedDraw = false;
               GUIManager.Instance.Tutorial.SetStage(TutorialMain.StateEnum.OpenTrialGun);
               WebClient.Instance.CharacterData.AddBundleContentItem(GUIManager.Instance.Tutorial.PremItemToBuy, true);
               GUIManager.Instance.window = GUIManager.WindowEnum.MainMenu;

               Worker.Instance.AddWork(3f, () => {
                  TutorialAssistant.instance.Draw(TutorialAssistant.PositionEnum.Left, 310, TutorialAssistant.PositionTextEnum.Center);
                  MissionManager.Instance.AddTrialMission(GUIManager.Instance.Tutorial.TrialGun);
                  GUIManager.Instance.window = GUIManager.WindowEnum.Missions;
               });
            }

            if (Event.current.type == EventType.Repaint) {
               Graphics.DrawTexture(actualButtonPos, Loader.GetTexture("PlayerInterface/gun_bg_"), GUIManager.Instance.BlinkMaterial);
            }
            // Restores the manager's GUI enabled state after forcing it on above.
            GUI.enabled = GUIManager.Instance.GuiEnabled;
         } else if (GUI.Button(actualButtonPos, L._("button_purhcase"), "green_button") == true) {

            if (item is IapInfo) {
               Shop.Instance.BuyIapItem(item as IapInfo);
            } else if (item is InventoryItem) {
               Shop.Instance.BuyInventoryItem(item as InventoryItem, null);
            } else if (item is SaleInfo) {
               Shop.Instance.BuySaleBundle(item as SaleInfo, false);
            } else {
               Debug.LogError("Wrong name type in Cash Purchase\r\n" + StackTraceUtility.ExtractStackTrace());
            }
         }
      }
   }

   /// <summary>
   /// Used as the slider's item callback: sales and IAP bundles answer with their CanBuy, and any
   /// other item returns true.
   /// </summary>
   private bool CanShow(ISliderItem item) {
      if (item is SaleInfo) {
         var sale = item as SaleInfo;
         return sale.CanBuy;
      }
      if (item is IapBundle) {
         var bundle = item as IapBundle;
         return bundle.CanBuy;
      }
      return true;
   }
}
