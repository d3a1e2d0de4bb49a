/*
 * Runs the armory screen, where the player browses, previews, buys and equips weapons, armor and
 * gear. Awake builds one VerticalSlider per weapon mesh type, armor slot and gear slot, and hooks
 * touch down and up events. Update must run before Draw, because it computes the panel sizes and
 * the three slot rectangles that Draw and OnDown read. Draw lays out the tabs, the slot buttons,
 * the active slider and the info strip, and routes each purchase or equip through
 * EquipInventoryItem. While a tutorial is running, several states force controls on and move the
 * tutorial to its next stage.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class Armory
{
	/// <summary>
	/// The tab currently shown. Draw sets it from the tab toggles, and Update uses it to pick which
	/// slider receives scroll and long-press jumps.
	/// </summary>
	public Armory.GroupEnum currentTab;

	/// <summary>
	/// The inventory weapon slot chosen with the slot buttons. EquipInventoryItem puts newly
	/// equipped guns into this slot.
	/// </summary>
	public Inventory.SlotEnum currentWeaponSlot;

	public GearItem.SlotEnum currentGearSlot;

	/// <summary>
	/// Melee starts here but is never a key in weapons, so the first Draw on the weapon tab
	/// replaces it with the first available mesh type.
	/// </summary>
	public Gun.MechEnum CurrentWeaponMeshType = Gun.MechEnum.Melee;

	public EquipItem.SlotEnum currentArmorTab = EquipItem.SlotEnum.Headgear;

	/// <summary>
	/// One slider per non-melee mesh type, built once in Awake.
	/// </summary>
	public Dictionary<Gun.MechEnum, VerticalSlider> weapons;

	public Dictionary<EquipItem.SlotEnum, VerticalSlider> armors;

	public Dictionary<GearItem.SlotEnum, VerticalSlider> gears;

	/// <summary>
	/// Keys 0 to 2 map to the three slot buttons beside the list panel. Update rebuilds the
	/// rectangles every frame, and OnDown hit-tests against them.
	/// </summary>
	private Dictionary<int, Rect> slots = new Dictionary<int, Rect>();

	/// <summary>
	/// Holds the current list area, not a scroll offset. Update only applies touch scrolling when
	/// the touch started inside it.
	/// </summary>
	private Rect scrollPos;

	/// <summary>
	/// Static, so every Armory instance shares it. Update eases x toward y each frame.
	/// </summary>
	private static Vector2 display1;

	private static Vector2 display2;

	private static Vector2 display3;

	/// <summary>
	/// Seconds the current slot has been held. Once it passes 1, Update jumps the slider to the
	/// equipped item.
	/// </summary>
	private float buttonPressTime;

	/// <summary>
	/// The pressed slot key stored as a float, with -1 meaning that no slot is pressed.
	/// </summary>
	private float buttonIdPressed;

	/// <summary>
	/// These four sizes are recomputed from the screen size in every Update and read by Draw.
	/// </summary>
	private float slotsSize;

	private float panelWidth;

	private float padd;

	private float infoHeight;

	/// <summary>
	/// Categories whose tab, type button or slot is drawn with a highlight. The code in this class
	/// only removes entries, once the player looks at them.
	/// </summary>
	public List<Gun.MechEnum> BlinkWeapon;

	public List<EquipItem.SlotEnum> BlinkArmor;

	public List<GearItem.SlotEnum> BlinkGears;

	public Armory()
	{
	}

	/// <summary>
	/// Each item list is filtered here only once, so the CharacterData purchase sets are read at
	/// this moment. Weapons and armor are kept only if they have a prefab and are either buyable or
	/// already purchased, and they are ordered by level. Gears skip the prefab check, count as
	/// owned if their key is in the PurchasedGears dictionary, and are ordered by ActionType.
	/// </summary>
	public void Awake()
	{
		this.BlinkWeapon = new List<Gun.MechEnum>();
		this.BlinkArmor = new List<EquipItem.SlotEnum>();
		this.BlinkGears = new List<GearItem.SlotEnum>();
		this.weapons = new Dictionary<Gun.MechEnum, VerticalSlider>();
		// Melee gets no slider, so Draw and Update must never index weapons with
		// Gun.MechEnum.Melee.
		foreach (Gun.MechEnum meshType in GUIPlus.GetEnumValues<Gun.MechEnum>())
		{
			if (meshType != Gun.MechEnum.Melee)
			{
				this.weapons.Add(meshType, new VerticalSlider(
					from Gun o in StuffManager.Instance.Guns
					where !(o.Prefab == null) && o.MeshType == meshType && (o.CanBuy || WebClient.Instance.CharacterData.PurchasedGuns.Contains(o.Key))
					orderby o.Level
					select o));
			}
		}
		this.armors = new Dictionary<EquipItem.SlotEnum, VerticalSlider>();
		foreach (EquipItem.SlotEnum armorSlot in GUIPlus.GetEnumValues<EquipItem.SlotEnum>())
		{
			this.armors.Add(armorSlot, new VerticalSlider(
				from ArmorItem o in StuffManager.Instance.Armors
				where !(o.Prefab == null) && o.Slot == armorSlot && (o.CanBuy || WebClient.Instance.CharacterData.PurchasedArmors.Contains(o.Key))
				orderby o.Level
				select o));
		}
		this.gears = new Dictionary<GearItem.SlotEnum, VerticalSlider>();
		foreach (GearItem.SlotEnum slotEnum in GUIPlus.GetEnumValues<GearItem.SlotEnum>())
		{
			this.gears.Add(slotEnum, new VerticalSlider(
				from GearItem o in StuffManager.Instance.Gears
				where o.Slot == slotEnum && (o.CanBuy || WebClient.Instance.CharacterData.PurchasedGears.ContainsKey(o.Key))
				orderby o.ActionType
				select o));
		}
		// Touch handlers drive the long-press jump. OnDown records the slot, Update times the
		// hold, and OnUp cancels it.
		TouchHelper.Instance.OnTouchDownEvent += new Action<Vector2, int>(this.OnDown);
		TouchHelper.Instance.OnTouchUpEvent += new Action<Vector2, int>(this.OnUp);
	}

	/// <summary>
	/// Clears any earlier press, then records the last slot whose rectangle contains the touch. The
	/// Y coordinate is flipped first so it matches GUI space. Before the first Update, slots is
	/// empty and no press is recorded.
	/// </summary>
	private void OnDown(Vector2 pos, int id)
	{
		this.buttonIdPressed = -1f;
		foreach (KeyValuePair<int, Rect> slot in this.slots)
		{
			if (slot.Value.Contains(Helper.InvertY(pos)))
			{
				this.buttonIdPressed = slot.Key;
				this.buttonPressTime = 0f;
			}
		}
	}

	/// <summary>
	/// Lifting the touch before one second cancels the jump.
	/// </summary>
	private void OnUp(Vector2 pos, int id)
	{
		this.buttonIdPressed = -1f;
		this.buttonPressTime = 0f;
	}

	public void Update()
	{
		// Eases each display value toward its target, scaled by frame time.
		Armory.display1.x = GUIPlus.Lerp(Armory.display1.x, Armory.display1.y, Time.deltaTime);
		Armory.display2.x = GUIPlus.Lerp(Armory.display2.x, Armory.display2.y, Time.deltaTime);
		Armory.display3.x = GUIPlus.Lerp(Armory.display3.x, Armory.display3.y, Time.deltaTime);
		// Scroll only counts when the gesture began over the list, so drags that start on tabs or
		// slots do not move the slider.
		if (this.scrollPos.Contains(TouchHelper.Instance.StartPos))
		{
			if (this.currentTab == Armory.GroupEnum.Weapon)
			{
				this.weapons[this.CurrentWeaponMeshType].Slide += TouchHelper.Instance.scroll;
			}
			if (this.currentTab == Armory.GroupEnum.Armor)
			{
				this.armors[this.currentArmorTab].Slide += TouchHelper.Instance.scroll;
			}
			if (this.currentTab == Armory.GroupEnum.Gears)
			{
				this.gears[this.currentGearSlot].Slide += TouchHelper.Instance.scroll;
			}
		}
		// Layout depends only on screen size. For example, at a height of 800, slotsSize is 80,
		// padd is 16 and infoHeight is 160.
		this.slotsSize = Screen.height * 0.1f;
		this.panelWidth = Screen.width * 0.5f;
		this.padd = Screen.height * 0.02f;
		this.infoHeight = Screen.height * 0.2f;
		Rect panelRect = new Rect(0f, GUIManager.Instance.TopPanelSize, this.panelWidth, Screen.height - GUIManager.Instance.TopPanelSize - this.infoHeight);
		// The three slots stack around the panel's vertical centre with padd gaps between them.
		// With slotsSize 80 and padd 16, they span centre−136 to −56, −40 to +40, and +56 to +136.
		this.slots[0] = new Rect(panelRect.xMax + this.padd, panelRect.center.y - this.slotsSize * 1.5f - this.padd, this.slotsSize, this.slotsSize);
		this.slots[1] = new Rect(panelRect.xMax + this.padd, panelRect.center.y - this.slotsSize * 0.5f, this.slotsSize, this.slotsSize);
		this.slots[2] = new Rect(panelRect.xMax + this.padd, panelRect.center.y + this.slotsSize * 0.5f + this.padd, this.slotsSize, this.slotsSize);
		// The hold timer advances only while the armory window is open. A press left over from
		// another window never fires.
		if (this.buttonIdPressed >= 0f && GUIManager.Instance.window == GUIManager.WindowEnum.Armory)
		{
			this.buttonPressTime += Time.deltaTime;
			if (this.buttonPressTime > 1f)
			{
				if (this.currentTab == Armory.GroupEnum.Weapon)
				{
					// Weapon slots can be empty, and melee has no list, hence the checks; the type
					// column also switches to the gun's mesh type so the right slider is shown.
					Gun item = GUIManager.Instance.Inventory.Weapon[(Inventory.SlotEnum)(int)this.buttonIdPressed];
					if (item != null && this.weapons.ContainsKey(item.MeshType))
					{
						this.CurrentWeaponMeshType = item.MeshType;
						this.weapons[item.MeshType].SlideTo(item);
					}
				}
				if (this.currentTab == Armory.GroupEnum.Armor)
				{
					// Armor slot keys are offset by one, so slot 0 reads EquipItem.SlotEnum value
					// 1. The jump is applied to the slider for currentArmorTab.
					this.armors[this.currentArmorTab].SlideTo(GUIManager.Instance.Inventory.Armor[(EquipItem.SlotEnum)((int)this.buttonIdPressed + 1)]);
				}
				// Resets after firing, so one hold triggers one jump. On the gear tab the press is
				// simply consumed.
				this.buttonIdPressed = -1f;
				this.buttonPressTime = 0f;
			}
		}
	}

	/// <summary>
	/// Draws the whole screen in one IMGUI pass. It reads panelWidth, infoHeight and slots from the
	/// last Update. The panel fills the left half between the top bar and the info strip, and the
	/// info strip spans the full width along the bottom, split into the description and an action
	/// area 1.5 × infoHeight wide.
	/// </summary>
	public void Draw()
	{
		float tabHeight = Screen.height * 0.1f;
		float buttonWidth = this.infoHeight * 1.5f;
		Rect panelRect = new Rect(0f, GUIManager.Instance.TopPanelSize, this.panelWidth, Screen.height - GUIManager.Instance.TopPanelSize - this.infoHeight);
		Rect tabRowRect = new Rect(panelRect.x, panelRect.y, panelRect.width, tabHeight);
		Rect infoRect = new Rect(0f, panelRect.yMax, Screen.width, this.infoHeight);
		Rect descRect = new Rect(infoRect.x, infoRect.y, infoRect.width - buttonWidth, infoRect.height);
		Rect buttonRect = new Rect(infoRect.xMax - buttonWidth, infoRect.y, buttonWidth, infoRect.height);
		Rect listRect = new Rect(panelRect.x, tabRowRect.yMax, panelRect.width, panelRect.height - tabHeight);
		// Starts as the full list area. The weapon tab narrows it further down to leave room for
		// the mesh-type column.
		this.scrollPos = listRect;
		GUIManager.Instance.RotateRect = new Rect(panelRect.xMax, panelRect.y, Screen.width - panelRect.width, panelRect.height * 0.9f);
		// Graphics.DrawTexture draws immediately, so it is limited to Repaint to draw once per
		// frame instead of once per GUI event.
		if (Event.current.type == EventType.Repaint)
		{
			Graphics.DrawTexture(panelRect, Loader.GetTexture("0"), GUIManager.Instance.BackgroundMaterial);
			Graphics.DrawTexture(infoRect, Loader.GetTexture("0"), GUIManager.Instance.BackgroundMaterial);
		}
		GUI.Box(infoRect, string.Empty, "dark");
		GUI.DrawTexture(new Rect(infoRect.x, infoRect.y, infoRect.width, Screen.height * 0.005f), Loader.GetTexture("Shop/blue_line"), ScaleMode.StretchToFill);
		// During these two info stages, an invisible full-screen button lets any tap advance the
		// tutorial. GUI.enabled is forced on for it and then restored to the manager's value.
		if (GUIManager.Instance.Tutorial.State == TutorialMain.StateEnum.SniperInfo)
		{
			GUI.enabled = true;
			if (GUI.Button(GUIPlus.ScreenRect, string.Empty, GUIStyle.none))
			{
				GUIManager.Instance.Tutorial.BuyPants();
			}
			GUI.enabled = GUIManager.Instance.GuiEnabled;
		}
		if (GUIManager.Instance.Tutorial.State == TutorialMain.StateEnum.ArmorInfo)
		{
			GUI.enabled = true;
			if (GUI.Button(GUIPlus.ScreenRect, string.Empty, GUIStyle.none))
			{
				GUIManager.Instance.Tutorial.SwitchToGears();
			}
			GUI.enabled = GUIManager.Instance.GuiEnabled;
		}
		// The tabs split the panel width in three, one for each GroupEnum value, laid out left to
		// right.
		float tabWidth = panelRect.width / 3f;
		Rect tabRect = new Rect(tabRowRect.x, tabRowRect.y, tabWidth, tabRowRect.height);
		foreach (Armory.GroupEnum row in GUIPlus.GetEnumValues<Armory.GroupEnum>())
		{
			if (GUIManager.Instance.Tutorial.State == TutorialMain.StateEnum.SwitchToArmor && row == Armory.GroupEnum.Armor)
			{
				GUI.enabled = true;
				// GUI.Toggle returns true every frame for the tab that is already selected. The
				// currentTab != row check is what limits the tutorial advance to a real switch
				// onto this tab.
				if (GUI.Toggle(tabRect, row == this.currentTab, L._("tab_" + row.ToString().ToLower(), new object[0]), "tabs"))
				{
					if (this.currentTab != row)
					{
						GUIManager.Instance.Tutorial.SetStage(TutorialMain.StateEnum.BuyArmor);
						TutorialAssistant.instance.Draw(TutorialAssistant.PositionEnum.Right, 220, Screen.height * 0.2f);
						Shop.Instance.SelectItemTab(GUIManager.Instance.Tutorial.PantsToBuy);
					}
					this.currentTab = row;
				}
				GUI.enabled = GUIManager.Instance.GuiEnabled;
			}
			else if (GUIManager.Instance.Tutorial.State == TutorialMain.StateEnum.SwitchToGears && row == Armory.GroupEnum.Gears)
			{
				GUI.enabled = true;
				if (GUI.Toggle(tabRect, row == this.currentTab, L._("tab_" + row.ToString().ToLower(), new object[0]), "tabs"))
				{
					if (this.currentTab != row)
					{
						GUIManager.Instance.Tutorial.BuyGrenades();
					}
					this.currentTab = row;
				}
				GUI.enabled = GUIManager.Instance.GuiEnabled;
			}
			else if (GUI.Toggle(tabRect, row == this.currentTab, L._("tab_" + row.ToString().ToLower(), new object[0]), "tabs"))
			{
				this.currentTab = row;
			}
			// The highlight goes over a tab whenever its group still has entries in its blink
			// list.
			if (Event.current.type == EventType.Repaint && ((row == Armory.GroupEnum.Armor && this.BlinkArmor.Count > 0) || (row == Armory.GroupEnum.Gears && this.BlinkGears.Count > 0) || (row == Armory.GroupEnum.Weapon && this.BlinkWeapon.Count > 0)))
			{
				Graphics.DrawTexture(tabRect, Loader.GetTexture("highlightbox"), GUIManager.Instance.LightMaterial);
			}
			tabRect.x += tabWidth;
		}
		ISliderItem activeItem = null;
		if (this.currentTab == Armory.GroupEnum.Weapon)
		{
			// Slot keys 0 to 2 cast directly to Inventory.SlotEnum. A weapon slot may be empty, in
			// which case the button is drawn without an icon but can still be selected as the
			// equip target.
			foreach (KeyValuePair<int, Rect> slot in this.slots)
			{
				Gun gun = GUIManager.Instance.Inventory.Weapon[(Inventory.SlotEnum)slot.Key];
				if (gun != null)
				{
					// Viewing the selected slot clears the highlight for that gun's mesh type.
					if (this.currentWeaponSlot == (Inventory.SlotEnum)slot.Key)
					{
						this.BlinkWeapon.Remove(gun.MeshType);
					}
					if (this.ArmoryButton(slot.Value, this.currentWeaponSlot == (Inventory.SlotEnum)slot.Key, gun.Icon))
					{
						this.currentWeaponSlot = (Inventory.SlotEnum)slot.Key;
					}
				}
				else if (this.ArmoryButton(slot.Value, this.currentWeaponSlot == (Inventory.SlotEnum)slot.Key, null))
				{
					this.currentWeaponSlot = (Inventory.SlotEnum)slot.Key;
				}
			}
			// Column width is listHeight divided by the number of sliders, while each type button
			// is a fixed fifth of the height. For example, with listHeight 400 and 4 types, the
			// column is 100 wide and each button is 80 tall.
			float listHeight = panelRect.height - tabRowRect.height;
			float columnWidth = listHeight / this.weapons.Count;
			float typeHeight = listHeight / 5f;
			Rect columnRect = new Rect(panelRect.x, tabRowRect.yMax, columnWidth, listHeight);
			listRect = new Rect(columnRect.xMax, tabRowRect.yMax, panelRect.width - columnWidth, listHeight);
			this.scrollPos = listRect;
			// This covers the Melee default and any type without a slider.
			if (!this.weapons.ContainsKey(this.CurrentWeaponMeshType))
			{
				this.CurrentWeaponMeshType = this.weapons.Keys.First();
			}
			Rect typeRect = new Rect(columnRect.x, columnRect.y, columnRect.width, typeHeight);
			foreach (Gun.MechEnum meshType in GUIPlus.GetEnumValues<Gun.MechEnum>())
			{
				if (meshType != Gun.MechEnum.Melee)
				{
					// While the tutorial is at BuySniper the type cannot change, but the highlight
					// is still cleared. Because the active toggle returns true each frame, the
					// current type's highlight is cleared continuously.
					if (GUI.Toggle(typeRect, this.CurrentWeaponMeshType == meshType, string.Empty, "tabs"))
					{
						if (GUIManager.Instance.Tutorial.State != TutorialMain.StateEnum.BuySniper)
						{
							this.CurrentWeaponMeshType = meshType;
						}
						this.BlinkWeapon.Remove(meshType);
					}
					GUI.DrawTexture(typeRect, Loader.GetTexture("GunMesh/" + meshType.ToString().ToLower()), ScaleMode.StretchToFill);
					if (Event.current.type == EventType.Repaint && this.BlinkWeapon.Contains(meshType))
					{
						Graphics.DrawTexture(typeRect, Loader.GetTexture("highlightbox"), GUIManager.Instance.LightMaterial);
					}
					typeRect.y += typeHeight;
				}
			}
			// Locking keeps the slider on the tutorial's item until the purchase step is done.
			this.weapons[this.CurrentWeaponMeshType].LockSelectedItem = (GUIManager.Instance.Tutorial.State == TutorialMain.StateEnum.BuySniper);
			// PeviewItem is the callback handed to the slider, so items can be shown on the
			// character as they are browsed.
			this.weapons[this.CurrentWeaponMeshType].Draw(listRect, new Action<ISliderItem>(this.PeviewItem), null);
			activeItem = this.weapons[this.CurrentWeaponMeshType].ActiveItem;
		}
		if (this.currentTab == Armory.GroupEnum.Armor)
		{
			foreach (KeyValuePair<int, Rect> slot in this.slots)
			{
				// Armor slots use key + 1 as the EquipItem.SlotEnum, and armorItem is read without
				// a null check. This relies on every one of these armor slots holding an item.
				ArmorItem armorItem = GUIManager.Instance.Inventory.Armor[(EquipItem.SlotEnum)(slot.Key + 1)];
				if (this.ArmoryButton(slot.Value, this.currentArmorTab == armorItem.Slot, armorItem.Icon))
				{
					// During BuyArmor the armor tab is fixed, but clicking still clears the
					// highlight.
					if (GUIManager.Instance.Tutorial.State != TutorialMain.StateEnum.BuyArmor)
					{
						this.currentArmorTab = armorItem.Slot;
					}
					this.BlinkArmor.Remove((EquipItem.SlotEnum)(slot.Key + 1));
				}
				if (this.currentArmorTab == armorItem.Slot)
				{
					this.BlinkArmor.Remove((EquipItem.SlotEnum)(slot.Key + 1));
				}
				if (Event.current.type == EventType.Repaint && this.BlinkArmor.Contains((EquipItem.SlotEnum)(slot.Key + 1)))
				{
					Graphics.DrawTexture(slot.Value, Loader.GetTexture("highlightbox"), GUIManager.Instance.LightMaterial);
				}
			}
			this.armors[this.currentArmorTab].LockSelectedItem = (GUIManager.Instance.Tutorial.State == TutorialMain.StateEnum.BuyArmor);
			this.armors[this.currentArmorTab].Draw(listRect, new Action<ISliderItem>(this.PeviewItem), null);
			activeItem = this.armors[this.currentArmorTab].ActiveItem;
		}
		if (this.currentTab == Armory.GroupEnum.Gears)
		{
			foreach (KeyValuePair<int, Rect> slot in this.slots)
			{
				// Gear slot keys cast directly to GearItem.SlotEnum, without the offset used for
				// armor.
				GearItem.SlotEnum slotEnum = (GearItem.SlotEnum)slot.Key;
				GearItem gearItem = GUIManager.Instance.Inventory.Gears[slotEnum];
				if (slotEnum == gearItem.Slot)
				{
					this.BlinkGears.Remove(slotEnum);
				}
				if (this.ArmoryButton(slot.Value, this.currentGearSlot == slotEnum, gearItem.Icon))
				{
					this.currentGearSlot = slotEnum;
				}
				if (Event.current.type == EventType.Repaint && this.BlinkGears.Contains((GearItem.SlotEnum)slot.Key))
				{
					Graphics.DrawTexture(slot.Value, Loader.GetTexture("highlightbox"), GUIManager.Instance.LightMaterial);
				}
			}
			this.gears[this.currentGearSlot].Draw(listRect, new Action<ISliderItem>(this.PeviewItem), null);
			activeItem = this.gears[this.currentGearSlot].ActiveItem;
			// Browsing gears equips them at once. Whatever the slider shows becomes the equipped
			// gear for the current slot, so there is no separate equip button for gears.
			if (activeItem != GUIManager.Instance.Inventory.Gears[this.currentGearSlot])
			{
				GUIManager.Instance.Inventory.EquipGear(activeItem as GearItem);
			}
		}
		// The action button takes the middle half of the action area's height, inset by padd on
		// both sides. For example, with infoHeight 160 it is 80 tall and 240 − 2·padd wide.
		if (activeItem != null)
		{
			Armory.DrawItemContent(descRect, activeItem, false);
			float actionHeight = buttonRect.height * 0.5f;
			float x = buttonRect.x + this.padd;
			Vector2 center = buttonRect.center;
			Rect actionRect = new Rect(x, center.y - actionHeight * 0.5f, buttonRect.width - this.padd * 2f, buttonRect.height * 0.5f);
			// The order of checks decides the button: tutorial stages first, then level lock, then
			// owned (equipped or equip), and finally purchase.
			if (activeItem is EquipItem)
			{
				EquipItem ei = activeItem as EquipItem;
				if (GUIManager.Instance.Tutorial.State == TutorialMain.StateEnum.BuySniper)
				{
					GUI.enabled = true;
					// The tutorial grants WeaponToBuy directly and equips it, whichever item is
					// active, because the slider is locked to it in this stage.
					if (GUI.Button(actionRect, L._("button_purhcase", new object[0]), "green_button"))
					{
						AnalyticsManager.Instance.LogEvent("tutorial", "completion", "weapon");
						GUIManager.Instance.Tutorial.SetStage(TutorialMain.StateEnum.SniperInfo);
						TutorialAssistant.instance.Draw(TutorialAssistant.PositionEnum.Right, 200, infoRect.height);
						WebClient.Instance.CharacterData.AddBundleContentItem(GUIManager.Instance.Tutorial.WeaponToBuy, true);
						this.EquipInventoryItem(GUIManager.Instance.Tutorial.WeaponToBuy);
						// The delayed advance checks the state first, so it does nothing if the
						// full-screen tap has already called BuyPants.
						Worker.Instance.AddWork(5f, delegate()
						{
							if (GUIManager.Instance.Tutorial.State == TutorialMain.StateEnum.SniperInfo)
							{
								GUIManager.Instance.Tutorial.BuyPants();
							}
						});
					}
					this.HighLight(actionRect);
					GUI.enabled = GUIManager.Instance.GuiEnabled;
				}
				else if (GUIManager.Instance.Tutorial.State == TutorialMain.StateEnum.BuyArmor)
				{
					GUI.enabled = true;
					if (GUI.Button(actionRect, L._("button_purhcase", new object[0]), "green_button"))
					{
						AnalyticsManager.Instance.LogEvent("tutorial", "completion", "armor");
						GUIManager.Instance.Tutorial.SetStage(TutorialMain.StateEnum.ArmorInfo);
						TutorialAssistant.instance.Draw(TutorialAssistant.PositionEnum.Right, 230, infoRect.height);
						WebClient.Instance.CharacterData.AddBundleContentItem(GUIManager.Instance.Tutorial.PantsToBuy, true);
						this.EquipInventoryItem(GUIManager.Instance.Tutorial.PantsToBuy);
						// As with the sniper step, the 5 second fallback only advances if the
						// player has not already tapped past ArmorInfo.
						Worker.Instance.AddWork(5f, delegate()
						{
							if (GUIManager.Instance.Tutorial.State == TutorialMain.StateEnum.ArmorInfo)
							{
								GUIManager.Instance.Tutorial.SwitchToGears();
							}
						});
					}
					this.HighLight(actionRect);
					GUI.enabled = GUIManager.Instance.GuiEnabled;
				}
				else if (WebClient.Instance.CharacterData.Level < ei.Level)
				{
					GUIStyle unlockStyle = new GUIStyle("button");
					unlockStyle.padding.left = (int)(Screen.height * 0.01f);
					unlockStyle.padding.right = (int)(Screen.height * 0.01f);
					unlockStyle.fontStyle = FontStyle.Bold;
					GUI.Label(actionRect, L._("unlock_at", new object[]
					{
						ei.Level
					}), unlockStyle);
				}
				else if (WebClient.Instance.CharacterData.PurchasedArmors.Contains(ei.Key) || WebClient.Instance.CharacterData.PurchasedGuns.Contains(ei.Key))
				{
					// An owned item shows a disabled "equiped" label when it is already in the
					// equipment, otherwise an equip button.
					if (GUIManager.Instance.Inventory.IsItemInEquip(ei))
					{
						GUI.Label(actionRect, L._("equiped", new object[0]), "disabled");
					}
					else if (GUI.Button(actionRect, L._("button_equip", new object[0]), "green_button"))
					{
						this.EquipInventoryItem(ei);
					}
				}
				else if (GUI.Button(actionRect, L._("button_purhcase", new object[0]), "green_button"))
				{
					// ei is captured by the callback, so the item is equipped only if the purchase
					// reports success.
					Shop.Instance.BuyInventoryItem(ei, delegate(bool result)
					{
						if (result)
						{
							this.EquipInventoryItem(ei);
						}
					});
				}
			}
			// Gears are tracked as counts in PurchasedGears, so there is no owned or equipped
			// state here and the button always offers a purchase.
			if (activeItem is GearItem)
			{
				GearItem gi = activeItem as GearItem;
				if (GUIManager.Instance.Tutorial.State == TutorialMain.StateEnum.BuyCluster)
				{
					// During the three gear tutorial steps the button is disabled while a web
					// request is running. Each press grants one item and moves the tutorial to the
					// next stage.
					GUI.enabled = !WebClient.Instance.RequestInProgress;
					if (GUI.Button(actionRect, L._("button_purhcase", new object[0]), "green_button"))
					{
						GUIManager.Instance.Tutorial.SetStage(TutorialMain.StateEnum.BuyAmmoBox);
						Shop.Instance.SelectItemTab(GUIManager.Instance.Tutorial.PremAmmo);
						TutorialAssistant.instance.Draw(TutorialAssistant.PositionEnum.Right, 260, infoRect.height);
						WebClient.Instance.CharacterData.AddBundleContentItem(GUIManager.Instance.Tutorial.PremGranade, true);
					}
					this.HighLight(actionRect);
					GUI.enabled = GUIManager.Instance.GuiEnabled;
				}
				else if (GUIManager.Instance.Tutorial.State == TutorialMain.StateEnum.BuyAmmoBox)
				{
					GUI.enabled = !WebClient.Instance.RequestInProgress;
					if (GUI.Button(actionRect, L._("button_purhcase", new object[0]), "green_button"))
					{
						GUIManager.Instance.Tutorial.SetStage(TutorialMain.StateEnum.BuyHealBox);
						Shop.Instance.SelectItemTab(GUIManager.Instance.Tutorial.PremHeal);
						TutorialAssistant.instance.Draw(TutorialAssistant.PositionEnum.Right, 270, infoRect.height);
						WebClient.Instance.CharacterData.AddBundleContentItem(GUIManager.Instance.Tutorial.PremAmmo, true);
					}
					this.HighLight(actionRect);
					GUI.enabled = GUIManager.Instance.GuiEnabled;
				}
				else if (GUIManager.Instance.Tutorial.State == TutorialMain.StateEnum.BuyHealBox)
				{
					GUI.enabled = !WebClient.Instance.RequestInProgress;
					if (GUI.Button(actionRect, L._("button_purhcase", new object[0]), "green_button"))
					{
						AnalyticsManager.Instance.LogEvent("tutorial", "completion", "gear");
						// The last gear step closes the armory to the main menu. Each timed
						// follow-up runs only if the tutorial is still in the state it expects,
						// which keeps the 3 s and 12 s steps in order.
						GUIManager.Instance.Tutorial.SetStage(TutorialMain.StateEnum.CloseArmory);
						TutorialAssistant.instance.NeedDraw = false;
						GUIManager.Instance.window = GUIManager.WindowEnum.MainMenu;
						WebClient.Instance.CharacterData.AddBundleContentItem(GUIManager.Instance.Tutorial.PremHeal, true);
						Worker.Instance.AddWork(3f, delegate()
						{
							if (GUIManager.Instance.Tutorial.State == TutorialMain.StateEnum.CloseArmory)
							{
								GUIManager.Instance.Tutorial.SetStage(TutorialMain.StateEnum.ShowPremInfo);
								TutorialAssistant.instance.Draw(TutorialAssistant.PositionEnum.Left, 280, TutorialAssistant.PositionTextEnum.Center);
							}
						});
						Worker.Instance.AddWork(12f, delegate()
						{
							if (GUIManager.Instance.Tutorial.State == TutorialMain.StateEnum.ShowPremInfo)
							{
								GUIManager.Instance.Tutorial.SetStage(TutorialMain.StateEnum.OpenPremium);
								TutorialAssistant.instance.Draw(TutorialAssistant.PositionEnum.Left, 290, TutorialAssistant.PositionTextEnum.Center);
								Shop.Instance.HighlightItemGroup(GUIManager.Instance.Tutorial.PremItemToBuy);
							}
						});
					}
					this.HighLight(actionRect);
					GUI.enabled = GUIManager.Instance.GuiEnabled;
				}
				else if (GUI.Button(actionRect, L._("button_purhcase", new object[0]), "green_button"))
				{
					// gi is captured, and EquipInventoryItem runs only when the purchase succeeds.
					Shop.Instance.BuyInventoryItem(gi, delegate(bool result)
					{
						if (result)
						{
							this.EquipInventoryItem(gi);
						}
					});
				}
			}
		}
	}

	/// <summary>
	/// Draws the blinking highlight over a rectangle on Repaint events only.
	/// </summary>
	private void HighLight(Rect lightPos)
	{
		if (Event.current.type == EventType.Repaint)
		{
			Graphics.DrawTexture(lightPos, Loader.GetTexture("Slider/active_slot"), GUIManager.Instance.BlinkMaterial);
		}
	}

	/// <summary>
	/// Shows the item on the selected character only when the "char" scene is loaded. Armor and
	/// guns are handled here, and any other item type does nothing.
	/// </summary>
	public void PeviewItem(ISliderItem item)
	{
		if (item is ArmorItem && Application.loadedLevelName == "char")
		{
			CharScene.Instance.selectedSkin.EquipNewItem(item as ArmorItem, false);
		}
		if (item is Gun)
		{
			Gun gun = item as Gun;
			if (Application.loadedLevelName == "char")
			{
				CharScene.Instance.selectedSkin.EquipGun(gun);
			}
		}
	}

	/// <summary>
	/// Places the value label in the right 45% of pos, starting at 55%, and the name right-aligned
	/// in the left half with height h centred vertically.
	/// </summary>
	public static void DrawItemStat(Rect pos, float h, string name, string value)
	{
		GUI.Label(new Rect(pos.x + pos.width * 0.55f, pos.y, pos.width * 0.45f, pos.height), value, "left");
		GUI.Label(new Rect(pos.x, pos.center.y - h * 0.5f, pos.width * 0.5f, h), name, "right");
	}

	/// <summary>
	/// Draws the item's description block with GUILayout. Armor and guns get a stat table through
	/// DrawValues, and other items get their name and description text. A WheelItem is unwrapped to
	/// its inner item first. GUI.enabled is forced on while drawing so the text is not greyed out,
	/// then restored to the manager's value.
	/// </summary>
	public static void DrawItemContent(Rect contentPos, ISliderItem item, bool isBanner = false)
	{
		if (item is WheelItem)
		{
			WheelItem wheelItem = item as WheelItem;
			item = wheelItem.Item;
		}
		GUI.enabled = true;
		// Banners keep the full rectangle. The normal layout is inset by 2% of the screen height.
		if (!isBanner)
		{
			float pad = Screen.height * 0.02f;
			contentPos = Helper.Padd(contentPos, pad, pad, pad, 0f);
		}
		GUILayout.BeginArea(contentPos);
		if (item is ArmorItem)
		{
			ArmorItem armorItem = (ArmorItem)item;
			Armory.DrawValues(armorItem.Name, isBanner, new KeyValuePair<string, string>[]
			{
				new KeyValuePair<string, string>(L._("display_armor", new object[0]), armorItem.DisplayArmor),
				new KeyValuePair<string, string>(L._("display_health", new object[0]), armorItem.DisplayHealth)
			});
		}
		else if (item is Gun)
		{
			Gun gun = (Gun)item;
			Armory.DrawValues(gun.Name, isBanner, new KeyValuePair<string, string>[]
			{
				new KeyValuePair<string, string>(L._("display_damage", new object[0]), gun.DisplayDamage),
				new KeyValuePair<string, string>(L._("display_fire_rate", new object[0]), gun.DisplayFireRate),
				new KeyValuePair<string, string>(L._("display_accuracy", new object[0]), gun.DisplayAccuracy)
			});
		}
		else
		{
			GUIStyle nameStyle = new GUIStyle("label");
			nameStyle.alignment = TextAnchor.MiddleLeft;
			nameStyle.fontStyle = FontStyle.Bold;
			nameStyle.wordWrap = false;
			string text = item.Description;
			if (item is GearItem)
			{
				GearItem gearItem = item as GearItem;
				// When the player owns a positive count of this gear, the amount is appended on a
				// new line.
				if (WebClient.Instance.CharacterData.PurchasedGears.ContainsKey(gearItem.Key) && WebClient.Instance.CharacterData.PurchasedGears[gearItem.Key] > 0)
				{
					text = text + "\r\n" + L._("purchased_amount", new object[]
					{
						WebClient.Instance.CharacterData.PurchasedGears[gearItem.Key]
					});
				}
			}
			// Banners drop the name and centre the text.
			if (!isBanner)
			{
				GUILayout.FlexibleSpace();
				GUILayout.Label(item.Name, nameStyle, new GUILayoutOption[0]);
			}
			GUILayout.FlexibleSpace();
			GUIStyle textStyle = new GUIStyle((!isBanner) ? "left" : "center");
			textStyle.wordWrap = true;
			GUILayout.Label(text, textStyle, new GUILayoutOption[0]);
			GUILayout.FlexibleSpace();
		}
		GUILayout.EndArea();
		GUI.enabled = GUIManager.Instance.GuiEnabled;
	}

	/// <summary>
	/// Builds two columns, one of labels and one of values, separated by 3% of the screen height.
	/// Both loops skip entries whose value is an empty string, so the two columns always keep the
	/// same rows.
	/// </summary>
	private static void DrawValues(string itemName, bool isBanner, params KeyValuePair<string, string>[] parametres)
	{
		GUIStyle nameStyle = new GUIStyle("label");
		nameStyle.alignment = ((!isBanner) ? TextAnchor.MiddleLeft : TextAnchor.MiddleRight);
		nameStyle.fontStyle = FontStyle.Bold;
		nameStyle.wordWrap = false;
		GUIStyle wrapStyle = new GUIStyle("label")
		{
			wordWrap = true
		};
		wrapStyle.alignment = ((!isBanner) ? TextAnchor.MiddleLeft : TextAnchor.MiddleRight);
		GUIStyle labelStyle = new GUIStyle("label");
		labelStyle.wordWrap = false;
		labelStyle.alignment = ((!isBanner) ? TextAnchor.MiddleLeft : TextAnchor.MiddleRight);
		GUIStyle valueStyle = new GUIStyle("label");
		valueStyle.wordWrap = false;
		// Both branches give MiddleLeft, so values stay left-aligned even in banner mode.
		valueStyle.alignment = ((!isBanner) ? TextAnchor.MiddleLeft : TextAnchor.MiddleLeft);
		if (!isBanner)
		{
			GUILayout.FlexibleSpace();
			GUILayout.Label(itemName, nameStyle, new GUILayoutOption[0]);
		}
		GUILayout.FlexibleSpace();
		GUILayout.BeginHorizontal(new GUILayoutOption[0]);
		GUILayout.BeginVertical(new GUILayoutOption[0]);
		foreach (KeyValuePair<string, string> param in parametres)
		{
			if (param.Value != string.Empty)
			{
				GUILayout.Label(param.Key, labelStyle, new GUILayoutOption[0]);
			}
		}
		GUILayout.EndVertical();
		GUILayout.Space(Screen.height * 0.03f);
		GUILayout.BeginVertical(new GUILayoutOption[0]);
		foreach (KeyValuePair<string, string> param in parametres)
		{
			if (param.Value != string.Empty)
			{
				GUILayout.Label(param.Value, valueStyle, new GUILayoutOption[0]);
			}
		}
		GUILayout.EndVertical();
		// Banner mode leaves out the trailing flexible space in the row.
		if (!isBanner)
		{
			GUILayout.FlexibleSpace();
		}
		GUILayout.EndHorizontal();
		GUILayout.FlexibleSpace();
	}

	/// <summary>
	/// Draws the same content as DrawItemContent with absolute rectangles instead of GUILayout.
	/// Stats are shown only when the underlying number is positive. For example, with a height of
	/// 100, rowHeight is 20, the name takes 0 to 30, and the stat rows start at 34, 54 and 74, each
	/// 300 wide.
	/// </summary>
	public static void DrawItemContent2(Rect contentPos, ISliderItem item)
	{
		if (item is WheelItem)
		{
			WheelItem wheelItem = item as WheelItem;
			item = wheelItem.Item;
		}
		float pad = Mathf.Ceil(Screen.height * 0.02f);
		// The content is inset horizontally by a rounded-up 2% of the screen height, and the
		// rectangle is rounded to whole pixels.
		contentPos = Helper.Round(new Rect(contentPos.x + pad, contentPos.y, contentPos.width - pad * 2f, contentPos.height));
		float labelHeight = Mathf.Ceil(contentPos.height * 0.18f);
		float rowWidth = contentPos.height * 3f;
		float rowHeight = Mathf.Ceil(contentPos.height * 0.2f);
		GUIStyle nameStyle = new GUIStyle("label");
		nameStyle.alignment = TextAnchor.LowerLeft;
		nameStyle.fontStyle = FontStyle.Bold;
		nameStyle.wordWrap = false;
		GUIStyle textStyle = new GUIStyle("label");
		textStyle.wordWrap = true;
		textStyle.alignment = TextAnchor.UpperLeft;
		GUI.enabled = true;
		if (item is ArmorItem)
		{
			GUI.Label(new Rect(contentPos.x, contentPos.y, contentPos.width, rowHeight * 1.5f), item.Name, nameStyle);
			ArmorItem armorItem = (ArmorItem)item;
			Rect armorRect = new Rect(contentPos.x, contentPos.y + rowHeight * 1.7f, rowWidth, rowHeight);
			Rect healthRect = new Rect(contentPos.x, contentPos.y + rowHeight * 2.7f, rowWidth, rowHeight);
			if (armorItem.Armor > 0)
			{
				Armory.DrawItemStat(armorRect, labelHeight, L._("display_armor", new object[0]), armorItem.DisplayArmor);
			}
			if (armorItem.Health > 0)
			{
				Armory.DrawItemStat(healthRect, labelHeight, L._("display_health", new object[0]), armorItem.DisplayHealth);
			}
		}
		else if (item is Gun)
		{
			GUI.Label(new Rect(contentPos.x, contentPos.y, contentPos.width, rowHeight * 1.5f), item.Name, nameStyle);
			Gun gun = (Gun)item;
			Rect damageRect = new Rect(contentPos.x, contentPos.y + rowHeight * 1.7f, rowWidth, rowHeight);
			Rect fireRateRect = new Rect(contentPos.x, contentPos.y + rowHeight * 2.7f, rowWidth, rowHeight);
			Rect accuracyRect = new Rect(contentPos.x, contentPos.y + rowHeight * 3.7f, rowWidth, rowHeight);
			if (gun.Damage > 0)
			{
				Armory.DrawItemStat(damageRect, labelHeight, L._("display_damage", new object[0]), gun.DisplayDamage);
			}
			// Fire rate appears only when the gun's Cooldown is above zero.
			if (gun.Cooldown > 0)
			{
				Armory.DrawItemStat(fireRateRect, labelHeight, L._("display_fire_rate", new object[0]), gun.DisplayFireRate);
			}
			if (gun.Accuracy > 0)
			{
				Armory.DrawItemStat(accuracyRect, labelHeight, L._("display_accuracy", new object[0]), gun.DisplayAccuracy);
			}
		}
		else
		{
			string text = item.Description;
			if (item is GearItem)
			{
				GearItem gearItem = item as GearItem;
				if (WebClient.Instance.CharacterData.PurchasedGears.ContainsKey(gearItem.Key) && WebClient.Instance.CharacterData.PurchasedGears[gearItem.Key] > 0)
				{
					text = text + "\r\n" + L._("purchased_amount", new object[]
					{
						WebClient.Instance.CharacterData.PurchasedGears[gearItem.Key]
					});
				}
			}
			// The text wraps at rowWidth, while the name uses the full width.
			float textHeight = textStyle.CalcHeight(new GUIContent(text), rowWidth);
			float nameHeight = nameStyle.CalcHeight(new GUIContent(item.Name), contentPos.width);
			float gap = contentPos.height * 0.1f;
			// The name and text are centred as one block. For example, with height 100, name 20,
			// text 40 and gap 10, freeSpace is 30, the name sits at 20 to 40 and the text at 45 to
			// 85.
			float freeSpace = contentPos.height - textHeight - nameHeight - gap;
			GUI.Label(new Rect(contentPos.x, contentPos.y + freeSpace / 2f + gap * 0.5f, contentPos.width, nameHeight), item.Name, nameStyle);
			GUI.Label(new Rect(contentPos.x, contentPos.yMax - freeSpace / 2f - textHeight, rowWidth, textHeight), text, textStyle);
		}
		GUI.enabled = GUIManager.Instance.GuiEnabled;
	}

	/// <summary>
	/// Draws a nine-sliced box, white when active and blue otherwise, with the icon at 90% of its
	/// height. Because this is a RepeatButton, it returns true on every frame while held, not just
	/// once per click.
	/// </summary>
	private bool ArmoryButton(Rect pos, bool isActive, Texture2D icon = null)
	{
		GUIStyle style = new GUIStyle();
		style.border = GUIPlus.GetOffset(3f);
		style.normal.background = Loader.GetTexture("Shop/box_blue");
		if (isActive)
		{
			style.normal.background = Loader.GetTexture("Shop/box_white");
		}
		bool result = GUI.RepeatButton(pos, string.Empty, style);
		float iconSize = pos.height * 0.9f;
		if (icon != null)
		{
			GUI.DrawTexture(new Rect(pos.center.x - iconSize * 0.5f, pos.center.y - iconSize * 0.5f, iconSize, iconSize), icon, ScaleMode.StretchToFill);
		}
		return result;
	}

	/// <summary>
	/// Previews the item, then equips it by type and plays the matching sound where there is one. A
	/// gun always goes into currentWeaponSlot, so selecting a slot first decides where a purchased
	/// gun lands.
	/// </summary>
	public void EquipInventoryItem(ISliderItem item)
	{
		this.PeviewItem(item);
		if (item is ArmorItem)
		{
			GUIManager.Instance.Inventory.EquipArmor(item as ArmorItem);
			GUISound.PlayArmorEquip();
		}
		if (item is Gun)
		{
			Gun gun = item as Gun;
			GUIManager.Instance.Inventory.EquipWeapon(gun, this.currentWeaponSlot, false);
			GUISound.PlayGunEquip(gun.MeshType);
		}
		if (item is GearItem)
		{
			GearItem gear = item as GearItem;
			GUIManager.Instance.Inventory.EquipGear(gear);
		}
	}

	/// <summary>
	/// The tabs follow the order in which GUIPlus.GetEnumValues yields these values.
	/// </summary>
	public enum GroupEnum
	{
		Weapon,
		Armor,
		Gears
	}
}
