using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

/// <summary>
/// Armory screen controller: three tabs (weapons by mesh type, armor by body slot, gears by slot),
/// each backed by one VerticalSlider per sub-category, plus three equipped-slot buttons to the
/// right of the list panel.
/// </summary>
public class Armory
{
	public Armory.GroupEnum currentTab;

	public Inventory.SlotEnum currentWeaponSlot;

	public GearItem.SlotEnum currentGearSlot;

	public Gun.MechEnum CurrentWeaponMeshType = Gun.MechEnum.Melee;

	public EquipItem.SlotEnum currentArmorTab = EquipItem.SlotEnum.Headgear;

	public Dictionary<Gun.MechEnum, VerticalSlider> weapons;

	public Dictionary<EquipItem.SlotEnum, VerticalSlider> armors;

	public Dictionary<GearItem.SlotEnum, VerticalSlider> gears;

	/// <summary>
	/// Keys 0..2 double as equipped-slot indices: cast directly to Inventory.SlotEnum and
	/// GearItem.SlotEnum, and offset by one for EquipItem.SlotEnum. Rebuilt every Update from the
	/// screen size.
	/// </summary>
	private Dictionary<int, Rect> slots = new Dictionary<int, Rect>();

	private Rect scrollPos;

	private static Vector2 display1;

	private static Vector2 display2;

	private static Vector2 display3;

	private float buttonPressTime;

	/// <summary>
	/// Float holding an int slot key, with -1 meaning nothing pressed; cast back to int before
	/// indexing.
	/// </summary>
	private float buttonIdPressed;

	private float slotsSize;

	private float panelWidth;

	private float padd;

	private float infoHeight;

	public List<Gun.MechEnum> BlinkWeapon;

	public List<EquipItem.SlotEnum> BlinkArmor;

	public List<GearItem.SlotEnum> BlinkGears;

	public Armory()
	{
	}

	public void Awake()
	{
		this.BlinkWeapon = new List<Gun.MechEnum>();
		this.BlinkArmor = new List<EquipItem.SlotEnum>();
		this.BlinkGears = new List<GearItem.SlotEnum>();
		this.weapons = new Dictionary<Gun.MechEnum, VerticalSlider>();
		// Melee is left out here and in the weapon type column, so weapons has no Melee key even
		// though CurrentWeaponMeshType starts as Melee.
		foreach (Gun.MechEnum @enum in GUIPlus.GetEnumValues<Gun.MechEnum>())
		{
			if (@enum != Gun.MechEnum.Melee)
			{
				// A gun is listed only if it has a prefab and is either still for sale or already
				// purchased, ordered by level.
				this.weapons.Add(@enum, new VerticalSlider(
					from Gun o in StuffManager.Instance.Guns
					where !(o.Prefab == null) && o.MeshType == @enum && (o.CanBuy || WebClient.Instance.CharacterData.PurchasedGuns.Contains(o.Key))
					orderby o.Level
					select o));
			}
		}
		this.armors = new Dictionary<EquipItem.SlotEnum, VerticalSlider>();
		foreach (EquipItem.SlotEnum variable in GUIPlus.GetEnumValues<EquipItem.SlotEnum>())
		{
			this.armors.Add(variable, new VerticalSlider(
				from ArmorItem o in StuffManager.Instance.Armors
				where !(o.Prefab == null) && o.Slot == variable && (o.CanBuy || WebClient.Instance.CharacterData.PurchasedArmors.Contains(o.Key))
				orderby o.Level
				select o));
		}
		this.gears = new Dictionary<GearItem.SlotEnum, VerticalSlider>();
		foreach (GearItem.SlotEnum slotEnum in GUIPlus.GetEnumValues<GearItem.SlotEnum>())
		{
			// Gears have no prefab filter and are ordered by ActionType rather than level;
			// purchase is checked by key in a counted dictionary.
			this.gears.Add(slotEnum, new VerticalSlider(
				from GearItem o in StuffManager.Instance.Gears
				where o.Slot == slotEnum && (o.CanBuy || WebClient.Instance.CharacterData.PurchasedGears.ContainsKey(o.Key))
				orderby o.ActionType
				select o));
		}
		// Handlers are added here and never removed in this class, so calling Awake twice would
		// register them twice.
		TouchHelper.Instance.OnTouchDownEvent += new Action<Vector2, int>(this.OnDown);
		TouchHelper.Instance.OnTouchUpEvent += new Action<Vector2, int>(this.OnUp);
	}

	/// <summary>
	/// Any touch first clears the press, then records the last slot rect containing the touch; Y is
	/// inverted because touch positions and GUI rects use opposite vertical origins.
	/// </summary>
	private void OnDown(Vector2 pos, int id)
	{
		this.buttonIdPressed = -1f;
		foreach (KeyValuePair<int, Rect> pair in this.slots)
		{
			if (pair.Value.Contains(Helper.InvertY(pos)))
			{
				this.buttonIdPressed = (float)pair.Key;
				this.buttonPressTime = 0f;
			}
		}
	}

	private void OnUp(Vector2 pos, int id)
	{
		this.buttonIdPressed = -1f;
		this.buttonPressTime = 0f;
	}

	/// <summary>
	/// Eases each static display value's x toward its y target every frame.
	/// </summary>
	public void Update()
	{
		Armory.display1.x = GUIPlus.Lerp(Armory.display1.x, Armory.display1.y, Time.deltaTime);
		Armory.display2.x = GUIPlus.Lerp(Armory.display2.x, Armory.display2.y, Time.deltaTime);
		Armory.display3.x = GUIPlus.Lerp(Armory.display3.x, Armory.display3.y, Time.deltaTime);
		// Scroll is applied only when the touch began inside the list area that Draw stored in
		// scrollPos, so it uses the previous frame's layout.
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
		this.slotsSize = (float)Screen.height * 0.1f;
		this.panelWidth = (float)Screen.width * 0.5f;
		this.padd = (float)Screen.height * 0.02f;
		this.infoHeight = (float)Screen.height * 0.2f;
		Rect rect = new Rect(0f, GUIManager.Instance.TopPanelSize, this.panelWidth, (float)Screen.height - GUIManager.Instance.TopPanelSize - this.infoHeight);
		// Three slot buttons stacked around the panel's vertical center: the middle one is
		// centered, the outer two sit one slot plus padd above and below. Example at 1000 px
		// height: slot 100, padd 20, so tops are center-170, center-50 and center+70.
		this.slots[0] = new Rect(rect.xMax + this.padd, rect.center.y - this.slotsSize * 1.5f - this.padd, this.slotsSize, this.slotsSize);
		this.slots[1] = new Rect(rect.xMax + this.padd, rect.center.y - this.slotsSize * 0.5f, this.slotsSize, this.slotsSize);
		this.slots[2] = new Rect(rect.xMax + this.padd, rect.center.y + this.slotsSize * 0.5f + this.padd, this.slotsSize, this.slotsSize);
		// Long press: holding one slot for more than one second scrolls the list to the item
		// equipped there, then the press resets so it fires once per hold.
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
					// Armor slot keys are offset by one into EquipItem.SlotEnum. The slide goes to
					// the current armor tab's slider, whatever slot was pressed.
					this.armors[this.currentArmorTab].SlideTo(GUIManager.Instance.Inventory.Armor[(EquipItem.SlotEnum)((int)this.buttonIdPressed + 1)]);
				}
				this.buttonIdPressed = -1f;
				this.buttonPressTime = 0f;
			}
		}
	}

	public void Draw()
	{
		float num = (float)Screen.height * 0.1f;
		// The action button column on the right of the info strip is 1.5 times the strip height
		// wide; the description fills the rest.
		float num2 = this.infoHeight * 1.5f;
		Rect rect = new Rect(0f, GUIManager.Instance.TopPanelSize, this.panelWidth, (float)Screen.height - GUIManager.Instance.TopPanelSize - this.infoHeight);
		Rect rect2 = new Rect(rect.x, rect.y, rect.width, num);
		Rect rect3 = new Rect(0f, rect.yMax, (float)Screen.width, this.infoHeight);
		Rect rect4 = new Rect(rect3.x, rect3.y, rect3.width - num2, rect3.height);
		Rect rect5 = new Rect(rect3.xMax - num2, rect3.y, num2, rect3.height);
		Rect position = new Rect(rect.x, rect2.yMax, rect.width, rect.height - num);
		// Default list area for the armor and gear tabs; the weapon tab narrows it below to make
		// room for the type column.
		this.scrollPos = position;
		GUIManager.Instance.RotateRect = new Rect(rect.xMax, rect.y, (float)Screen.width - rect.width, rect.height * 0.9f);
		if (Event.current.type == EventType.Repaint)
		{
			Graphics.DrawTexture(rect, Loader.GetTexture("0"), GUIManager.Instance.BackgroundMaterial);
			Graphics.DrawTexture(rect3, Loader.GetTexture("0"), GUIManager.Instance.BackgroundMaterial);
		}
		GUI.Box(rect3, string.Empty, "dark");
		GUI.DrawTexture(new Rect(rect3.x, rect3.y, rect3.width, (float)Screen.height * 0.005f), Loader.GetTexture("Shop/blue_line"), ScaleMode.StretchToFill);
		// During the SniperInfo and ArmorInfo tutorial steps a full-screen invisible button lets
		// any tap advance the tutorial. GUI.enabled is forced on for the button and then restored.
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
		float width = rect.width / 3f;
		Rect position2 = new Rect(rect2.x, rect2.y, width, rect2.height);
		foreach (Armory.GroupEnum row in GUIPlus.GetEnumValues<Armory.GroupEnum>())
		{
			// The tutorial step that asks the player to open a tab re-enables only that tab.
			// Leaving another tab for it advances the tutorial once, on the switch itself.
			if (GUIManager.Instance.Tutorial.State == TutorialMain.StateEnum.SwitchToArmor && row == Armory.GroupEnum.Armor)
			{
				GUI.enabled = true;
				if (GUI.Toggle(position2, row == this.currentTab, L._("tab_" + row.ToString().ToLower(), new object[0]), "tabs"))
				{
					if (this.currentTab != row)
					{
						GUIManager.Instance.Tutorial.SetStage(TutorialMain.StateEnum.BuyArmor);
						TutorialAssistant.instance.Draw(TutorialAssistant.PositionEnum.Right, 220, (float)Screen.height * 0.2f);
						Shop.Instance.SelectItemTab(GUIManager.Instance.Tutorial.PantsToBuy);
					}
					this.currentTab = row;
				}
				GUI.enabled = GUIManager.Instance.GuiEnabled;
			}
			else if (GUIManager.Instance.Tutorial.State == TutorialMain.StateEnum.SwitchToGears && row == Armory.GroupEnum.Gears)
			{
				GUI.enabled = true;
				if (GUI.Toggle(position2, row == this.currentTab, L._("tab_" + row.ToString().ToLower(), new object[0]), "tabs"))
				{
					if (this.currentTab != row)
					{
						GUIManager.Instance.Tutorial.BuyGrenades();
					}
					this.currentTab = row;
				}
				GUI.enabled = GUIManager.Instance.GuiEnabled;
			}
			else if (GUI.Toggle(position2, row == this.currentTab, L._("tab_" + row.ToString().ToLower(), new object[0]), "tabs"))
			{
				this.currentTab = row;
			}
			// The tab glows while its category still has unseen blinking entries.
			if (Event.current.type == EventType.Repaint && ((row == Armory.GroupEnum.Armor && this.BlinkArmor.Count > 0) || (row == Armory.GroupEnum.Gears && this.BlinkGears.Count > 0) || (row == Armory.GroupEnum.Weapon && this.BlinkWeapon.Count > 0)))
			{
				Graphics.DrawTexture(position2, Loader.GetTexture("highlightbox"), GUIManager.Instance.LightMaterial);
			}
			position2.x += width;
		}
		ISliderItem activeItem = null;
		if (this.currentTab == Armory.GroupEnum.Weapon)
		{
			foreach (KeyValuePair<int, Rect> pair in this.slots)
			{
				Gun gun = GUIManager.Instance.Inventory.Weapon[(Inventory.SlotEnum)pair.Key];
				if (gun != null)
				{
					// Viewing the selected weapon slot clears the blink for that gun's type.
					if (this.currentWeaponSlot == (Inventory.SlotEnum)pair.Key)
					{
						this.BlinkWeapon.Remove(gun.MeshType);
					}
					if (this.ArmoryButton(pair.Value, this.currentWeaponSlot == (Inventory.SlotEnum)pair.Key, gun.Icon))
					{
						this.currentWeaponSlot = (Inventory.SlotEnum)pair.Key;
					}
				}
				else if (this.ArmoryButton(pair.Value, this.currentWeaponSlot == (Inventory.SlotEnum)pair.Key, null))
				{
					this.currentWeaponSlot = (Inventory.SlotEnum)pair.Key;
				}
			}
			float num3 = rect.height - rect2.height;
			// The type column is one square cell wide: the list height divided by the number of
			// weapon types. Each type button is a fifth of that height, so more than five types
			// would overflow it.
			float width2 = num3 / (float)this.weapons.Count;
			float num4 = num3 / 5f;
			Rect rect7 = new Rect(rect.x, rect2.yMax, width2, num3);
			position = new Rect(rect7.xMax, rect2.yMax, rect.width - width2, num3);
			this.scrollPos = position;
			if (!this.weapons.ContainsKey(this.CurrentWeaponMeshType))
			{
				this.CurrentWeaponMeshType = this.weapons.Keys.First();
			}
			Rect rect8 = new Rect(rect7.x, rect7.y, rect7.width, num4);
			foreach (Gun.MechEnum @enum in GUIPlus.GetEnumValues<Gun.MechEnum>())
			{
				if (@enum != Gun.MechEnum.Melee)
				{
					if (GUI.Toggle(rect8, this.CurrentWeaponMeshType == @enum, string.Empty, "tabs"))
					{
						// During BuySniper the type can't be changed, and the slider's selection
						// is locked below, so the player stays on the tutorial gun.
						if (GUIManager.Instance.Tutorial.State != TutorialMain.StateEnum.BuySniper)
						{
							this.CurrentWeaponMeshType = @enum;
						}
						this.BlinkWeapon.Remove(@enum);
					}
					GUI.DrawTexture(rect8, Loader.GetTexture("GunMesh/" + @enum.ToString().ToLower()), ScaleMode.StretchToFill);
					if (Event.current.type == EventType.Repaint && this.BlinkWeapon.Contains(@enum))
					{
						Graphics.DrawTexture(rect8, Loader.GetTexture("highlightbox"), GUIManager.Instance.LightMaterial);
					}
					rect8.y += num4;
				}
			}
			this.weapons[this.CurrentWeaponMeshType].LockSelectedItem = (GUIManager.Instance.Tutorial.State == TutorialMain.StateEnum.BuySniper);
			this.weapons[this.CurrentWeaponMeshType].Draw(position, new Action<ISliderItem>(this.PeviewItem), null);
			activeItem = this.weapons[this.CurrentWeaponMeshType].ActiveItem;
		}
		if (this.currentTab == Armory.GroupEnum.Armor)
		{
			foreach (KeyValuePair<int, Rect> pair2 in this.slots)
			{
				// Armor slots are read without a null check, so every slot from key+1 is expected
				// to hold an item.
				ArmorItem armorItem = GUIManager.Instance.Inventory.Armor[(EquipItem.SlotEnum)(pair2.Key + 1)];
				if (this.ArmoryButton(pair2.Value, this.currentArmorTab == armorItem.Slot, armorItem.Icon))
				{
					if (GUIManager.Instance.Tutorial.State != TutorialMain.StateEnum.BuyArmor)
					{
						this.currentArmorTab = armorItem.Slot;
					}
					// Clicking clears the blink even when the tutorial blocks the tab change.
					this.BlinkArmor.Remove((EquipItem.SlotEnum)(pair2.Key + 1));
				}
				if (this.currentArmorTab == armorItem.Slot)
				{
					this.BlinkArmor.Remove((EquipItem.SlotEnum)(pair2.Key + 1));
				}
				if (Event.current.type == EventType.Repaint && this.BlinkArmor.Contains((EquipItem.SlotEnum)(pair2.Key + 1)))
				{
					Graphics.DrawTexture(pair2.Value, Loader.GetTexture("highlightbox"), GUIManager.Instance.LightMaterial);
				}
			}
			this.armors[this.currentArmorTab].LockSelectedItem = (GUIManager.Instance.Tutorial.State == TutorialMain.StateEnum.BuyArmor);
			this.armors[this.currentArmorTab].Draw(position, new Action<ISliderItem>(this.PeviewItem), null);
			activeItem = this.armors[this.currentArmorTab].ActiveItem;
		}
		if (this.currentTab == Armory.GroupEnum.Gears)
		{
			foreach (KeyValuePair<int, Rect> pair3 in this.slots)
			{
				GearItem.SlotEnum slotEnum = (GearItem.SlotEnum)pair3.Key;
				GearItem gearItem = GUIManager.Instance.Inventory.Gears[slotEnum];
				// Gear slot equality is checked against the key-cast slot; when they match, the
				// blink for that slot is cleared.
				if (slotEnum == gearItem.Slot)
				{
					this.BlinkGears.Remove(slotEnum);
				}
				if (this.ArmoryButton(pair3.Value, this.currentGearSlot == slotEnum, gearItem.Icon))
				{
					this.currentGearSlot = slotEnum;
				}
				if (Event.current.type == EventType.Repaint && this.BlinkGears.Contains((GearItem.SlotEnum)pair3.Key))
				{
					Graphics.DrawTexture(pair3.Value, Loader.GetTexture("highlightbox"), GUIManager.Instance.LightMaterial);
				}
			}
			this.gears[this.currentGearSlot].Draw(position, new Action<ISliderItem>(this.PeviewItem), null);
			activeItem = this.gears[this.currentGearSlot].ActiveItem;
			// On the gear tab, whatever is scrolled to in the slider gets equipped right away,
			// with no button press.
			if (activeItem != GUIManager.Instance.Inventory.Gears[this.currentGearSlot])
			{
				GUIManager.Instance.Inventory.EquipGear(activeItem as GearItem);
			}
		}
		if (activeItem != null)
		{
			Armory.DrawItemContent(rect4, activeItem, false);
			float num5 = rect5.height * 0.5f;
			float x = rect5.x + this.padd;
			Vector2 center = rect5.center;
			Rect position3 = new Rect(x, center.y - num5 * 0.5f, rect5.width - this.padd * 2f, rect5.height * 0.5f);
			if (activeItem is EquipItem)
			{
				EquipItem ei = activeItem as EquipItem;
				// Tutorial purchases bypass Shop: the item is granted locally through
				// AddBundleContentItem and equipped. A delayed job advances the tutorial only if
				// the player hasn't already moved it on by tapping.
				if (GUIManager.Instance.Tutorial.State == TutorialMain.StateEnum.BuySniper)
				{
					GUI.enabled = true;
					if (GUI.Button(position3, L._("button_purhcase", new object[0]), "green_button"))
					{
						AnalyticsManager.Instance.LogEvent("tutorial", "completion", "weapon");
						GUIManager.Instance.Tutorial.SetStage(TutorialMain.StateEnum.SniperInfo);
						TutorialAssistant.instance.Draw(TutorialAssistant.PositionEnum.Right, 200, rect3.height);
						WebClient.Instance.CharacterData.AddBundleContentItem(GUIManager.Instance.Tutorial.WeaponToBuy, true);
						this.EquipInventoryItem(GUIManager.Instance.Tutorial.WeaponToBuy);
						Worker.Instance.AddWork(5f, delegate()
						{
							if (GUIManager.Instance.Tutorial.State == TutorialMain.StateEnum.SniperInfo)
							{
								GUIManager.Instance.Tutorial.BuyPants();
							}
						});
					}
					this.HighLight(position3);
					GUI.enabled = GUIManager.Instance.GuiEnabled;
				}
				else if (GUIManager.Instance.Tutorial.State == TutorialMain.StateEnum.BuyArmor)
				{
					GUI.enabled = true;
					if (GUI.Button(position3, L._("button_purhcase", new object[0]), "green_button"))
					{
						AnalyticsManager.Instance.LogEvent("tutorial", "completion", "armor");
						GUIManager.Instance.Tutorial.SetStage(TutorialMain.StateEnum.ArmorInfo);
						TutorialAssistant.instance.Draw(TutorialAssistant.PositionEnum.Right, 230, rect3.height);
						WebClient.Instance.CharacterData.AddBundleContentItem(GUIManager.Instance.Tutorial.PantsToBuy, true);
						this.EquipInventoryItem(GUIManager.Instance.Tutorial.PantsToBuy);
						Worker.Instance.AddWork(5f, delegate()
						{
							if (GUIManager.Instance.Tutorial.State == TutorialMain.StateEnum.ArmorInfo)
							{
								GUIManager.Instance.Tutorial.SwitchToGears();
							}
						});
					}
					this.HighLight(position3);
					GUI.enabled = GUIManager.Instance.GuiEnabled;
				}
				else if (WebClient.Instance.CharacterData.Level < ei.Level)
				{
					GUIStyle guistyle = new GUIStyle("button");
					guistyle.padding.left = (int)((float)Screen.height * 0.01f);
					guistyle.padding.right = (int)((float)Screen.height * 0.01f);
					guistyle.fontStyle = FontStyle.Bold;
					GUI.Label(position3, L._("unlock_at", new object[]
					{
						ei.Level
					}), guistyle);
				}
				else if (WebClient.Instance.CharacterData.PurchasedArmors.Contains(ei.Key) || WebClient.Instance.CharacterData.PurchasedGuns.Contains(ei.Key))
				{
					if (GUIManager.Instance.Inventory.IsItemInEquip(ei))
					{
						GUI.Label(position3, L._("equiped", new object[0]), "disabled");
					}
					else if (GUI.Button(position3, L._("button_equip", new object[0]), "green_button"))
					{
						this.EquipInventoryItem(ei);
					}
				}
				else if (GUI.Button(position3, L._("button_purhcase", new object[0]), "green_button"))
				{
					// Equip only after the shop reports success; ei is captured, so the equip
					// applies to the item shown when the button was pressed.
					Shop.Instance.BuyInventoryItem(ei, delegate(bool result)
					{
						if (result)
						{
							this.EquipInventoryItem(ei);
						}
					});
				}
			}
			if (activeItem is GearItem)
			{
				GearItem gi = activeItem as GearItem;
				if (GUIManager.Instance.Tutorial.State == TutorialMain.StateEnum.BuyCluster)
				{
					// Gear tutorial buttons are disabled while a web request is in flight, so
					// repeated taps can't advance several steps at once.
					GUI.enabled = !WebClient.Instance.RequestInProgress;
					if (GUI.Button(position3, L._("button_purhcase", new object[0]), "green_button"))
					{
						GUIManager.Instance.Tutorial.SetStage(TutorialMain.StateEnum.BuyAmmoBox);
						Shop.Instance.SelectItemTab(GUIManager.Instance.Tutorial.PremAmmo);
						TutorialAssistant.instance.Draw(TutorialAssistant.PositionEnum.Right, 260, rect3.height);
						WebClient.Instance.CharacterData.AddBundleContentItem(GUIManager.Instance.Tutorial.PremGranade, true);
					}
					this.HighLight(position3);
					GUI.enabled = GUIManager.Instance.GuiEnabled;
				}
				else if (GUIManager.Instance.Tutorial.State == TutorialMain.StateEnum.BuyAmmoBox)
				{
					GUI.enabled = !WebClient.Instance.RequestInProgress;
					if (GUI.Button(position3, L._("button_purhcase", new object[0]), "green_button"))
					{
						GUIManager.Instance.Tutorial.SetStage(TutorialMain.StateEnum.BuyHealBox);
						Shop.Instance.SelectItemTab(GUIManager.Instance.Tutorial.PremHeal);
						TutorialAssistant.instance.Draw(TutorialAssistant.PositionEnum.Right, 270, rect3.height);
						WebClient.Instance.CharacterData.AddBundleContentItem(GUIManager.Instance.Tutorial.PremAmmo, true);
					}
					this.HighLight(position3);
					GUI.enabled = GUIManager.Instance.GuiEnabled;
				}
				else if (GUIManager.Instance.Tutorial.State == TutorialMain.StateEnum.BuyHealBox)
				{
					GUI.enabled = !WebClient.Instance.RequestInProgress;
					if (GUI.Button(position3, L._("button_purhcase", new object[0]), "green_button"))
					{
						AnalyticsManager.Instance.LogEvent("tutorial", "completion", "gear");
						GUIManager.Instance.Tutorial.SetStage(TutorialMain.StateEnum.CloseArmory);
						TutorialAssistant.instance.NeedDraw = false;
						// The last gear step closes the armory. Timed jobs then show the premium
						// info after 3 s and open premium after 12 s, each only if the tutorial is
						// still at the expected state.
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
					this.HighLight(position3);
					GUI.enabled = GUIManager.Instance.GuiEnabled;
				}
				else if (GUI.Button(position3, L._("button_purhcase", new object[0]), "green_button"))
				{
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

	private void HighLight(Rect lightPos)
	{
		if (Event.current.type == EventType.Repaint)
		{
			Graphics.DrawTexture(lightPos, Loader.GetTexture("Slider/active_slot"), GUIManager.Instance.BlinkMaterial);
		}
	}

	/// <summary>
	/// The character is previewed only in the "char" scene, where CharScene exists; gears have no
	/// preview.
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

	public static void DrawItemStat(Rect pos, float h, string name, string value)
	{
		GUI.Label(new Rect(pos.x + pos.width * 0.55f, pos.y, pos.width * 0.45f, pos.height), value, "left");
		GUI.Label(new Rect(pos.x, pos.center.y - h * 0.5f, pos.width * 0.5f, h), name, "right");
	}

	/// <summary>
	/// WheelItem wraps another item, which is unwrapped and shown in its place. The banner layout
	/// skips padding and the name and right-aligns the values.
	/// </summary>
	public static void DrawItemContent(Rect contentPos, ISliderItem item, bool isBanner = false)
	{
		if (item is WheelItem)
		{
			WheelItem wheelItem = item as WheelItem;
			item = wheelItem.Item;
		}
		GUI.enabled = true;
		if (!isBanner)
		{
			float num = (float)Screen.height * 0.02f;
			contentPos = Helper.Padd(contentPos, num, num, num, 0f);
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
			GUIStyle guistyle = new GUIStyle("label");
			guistyle.alignment = TextAnchor.MiddleLeft;
			guistyle.fontStyle = FontStyle.Bold;
			guistyle.wordWrap = false;
			string text = item.Description;
			if (item is GearItem)
			{
				GearItem gearItem = item as GearItem;
				// ContainsKey must come first, because indexing a missing key throws. The count is
				// appended only when above zero.
				if (WebClient.Instance.CharacterData.PurchasedGears.ContainsKey(gearItem.Key) && WebClient.Instance.CharacterData.PurchasedGears[gearItem.Key] > 0)
				{
					text = text + "\r\n" + L._("purchased_amount", new object[]
					{
						WebClient.Instance.CharacterData.PurchasedGears[gearItem.Key]
					});
				}
			}
			if (!isBanner)
			{
				GUILayout.FlexibleSpace();
				GUILayout.Label(item.Name, guistyle, new GUILayoutOption[0]);
			}
			GUILayout.FlexibleSpace();
			GUIStyle guistyle2 = new GUIStyle((!isBanner) ? "left" : "center");
			guistyle2.wordWrap = true;
			GUILayout.Label(text, guistyle2, new GUILayoutOption[0]);
			GUILayout.FlexibleSpace();
		}
		GUILayout.EndArea();
		GUI.enabled = GUIManager.Instance.GuiEnabled;
	}

	/// <summary>
	/// Labels and values go in two columns; pairs whose value is an empty string are skipped in
	/// both loops so the rows stay aligned.
	/// </summary>
	private static void DrawValues(string itemName, bool isBanner, params KeyValuePair<string, string>[] parametres)
	{
		GUIStyle guistyle = new GUIStyle("label");
		guistyle.alignment = ((!isBanner) ? TextAnchor.MiddleLeft : TextAnchor.MiddleRight);
		guistyle.fontStyle = FontStyle.Bold;
		guistyle.wordWrap = false;
		GUIStyle guistyle2 = new GUIStyle("label")
		{
			wordWrap = true
		};
		guistyle2.alignment = ((!isBanner) ? TextAnchor.MiddleLeft : TextAnchor.MiddleRight);
		GUIStyle guistyle3 = new GUIStyle("label");
		guistyle3.wordWrap = false;
		guistyle3.alignment = ((!isBanner) ? TextAnchor.MiddleLeft : TextAnchor.MiddleRight);
		GUIStyle guistyle4 = new GUIStyle("label");
		guistyle4.wordWrap = false;
		guistyle4.alignment = ((!isBanner) ? TextAnchor.MiddleLeft : TextAnchor.MiddleLeft);
		if (!isBanner)
		{
			GUILayout.FlexibleSpace();
			GUILayout.Label(itemName, guistyle, new GUILayoutOption[0]);
		}
		GUILayout.FlexibleSpace();
		GUILayout.BeginHorizontal(new GUILayoutOption[0]);
		GUILayout.BeginVertical(new GUILayoutOption[0]);
		foreach (KeyValuePair<string, string> keyValuePair in parametres)
		{
			if (keyValuePair.Value != string.Empty)
			{
				GUILayout.Label(keyValuePair.Key, guistyle3, new GUILayoutOption[0]);
			}
		}
		GUILayout.EndVertical();
		GUILayout.Space((float)Screen.height * 0.03f);
		GUILayout.BeginVertical(new GUILayoutOption[0]);
		foreach (KeyValuePair<string, string> keyValuePair2 in parametres)
		{
			if (keyValuePair2.Value != string.Empty)
			{
				GUILayout.Label(keyValuePair2.Value, guistyle4, new GUILayoutOption[0]);
			}
		}
		GUILayout.EndVertical();
		if (!isBanner)
		{
			GUILayout.FlexibleSpace();
		}
		GUILayout.EndHorizontal();
		GUILayout.FlexibleSpace();
	}

	/// <summary>
	/// Fixed-rect version of DrawItemContent. A stat row shows only when its raw value is positive.
	/// Stat rows are three times the content height wide, with rows 1.7, 2.7 and 3.7 row-heights
	/// down.
	/// </summary>
	public static void DrawItemContent2(Rect contentPos, ISliderItem item)
	{
		if (item is WheelItem)
		{
			WheelItem wheelItem = item as WheelItem;
			item = wheelItem.Item;
		}
		float num = Mathf.Ceil((float)Screen.height * 0.02f);
		contentPos = Helper.Round(new Rect(contentPos.x + num, contentPos.y, contentPos.width - num * 2f, contentPos.height));
		float num2 = Mathf.Ceil(contentPos.height * 0.18f);
		float num3 = contentPos.height * 3f;
		float num4 = Mathf.Ceil(contentPos.height * 0.2f);
		GUIStyle guistyle = new GUIStyle("label");
		guistyle.alignment = TextAnchor.LowerLeft;
		guistyle.fontStyle = FontStyle.Bold;
		guistyle.wordWrap = false;
		GUIStyle guistyle2 = new GUIStyle("label");
		guistyle2.wordWrap = true;
		guistyle2.alignment = TextAnchor.UpperLeft;
		GUI.enabled = true;
		if (item is ArmorItem)
		{
			GUI.Label(new Rect(contentPos.x, contentPos.y, contentPos.width, num4 * 1.5f), item.Name, guistyle);
			ArmorItem armorItem = (ArmorItem)item;
			Rect pos = new Rect(contentPos.x, contentPos.y + num4 * 1.7f, num3, num4);
			Rect pos2 = new Rect(contentPos.x, contentPos.y + num4 * 2.7f, num3, num4);
			if (armorItem.Armor > 0)
			{
				Armory.DrawItemStat(pos, num2, L._("display_armor", new object[0]), armorItem.DisplayArmor);
			}
			if (armorItem.Health > 0)
			{
				Armory.DrawItemStat(pos2, num2, L._("display_health", new object[0]), armorItem.DisplayHealth);
			}
		}
		else if (item is Gun)
		{
			GUI.Label(new Rect(contentPos.x, contentPos.y, contentPos.width, num4 * 1.5f), item.Name, guistyle);
			Gun gun = (Gun)item;
			Rect pos3 = new Rect(contentPos.x, contentPos.y + num4 * 1.7f, num3, num4);
			Rect pos4 = new Rect(contentPos.x, contentPos.y + num4 * 2.7f, num3, num4);
			Rect pos5 = new Rect(contentPos.x, contentPos.y + num4 * 3.7f, num3, num4);
			if (gun.Damage > 0)
			{
				Armory.DrawItemStat(pos3, num2, L._("display_damage", new object[0]), gun.DisplayDamage);
			}
			if (gun.Cooldown > 0)
			{
				Armory.DrawItemStat(pos4, num2, L._("display_fire_rate", new object[0]), gun.DisplayFireRate);
			}
			if (gun.Accuracy > 0)
			{
				Armory.DrawItemStat(pos5, num2, L._("display_accuracy", new object[0]), gun.DisplayAccuracy);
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
			float num5 = guistyle2.CalcHeight(new GUIContent(text), num3);
			float num6 = guistyle.CalcHeight(new GUIContent(item.Name), contentPos.width);
			float num7 = contentPos.height * 0.1f;
			// Space left after the name, the description and a 10% gap, split evenly above and
			// below so the block sits vertically centered.
			float num8 = contentPos.height - num5 - num6 - num7;
			GUI.Label(new Rect(contentPos.x, contentPos.y + num8 / 2f + num7 * 0.5f, contentPos.width, num6), item.Name, guistyle);
			GUI.Label(new Rect(contentPos.x, contentPos.yMax - num8 / 2f - num5, num3, num5), text, guistyle2);
		}
		GUI.enabled = GUIManager.Instance.GuiEnabled;
	}

	private bool ArmoryButton(Rect pos, bool isActive, Texture2D icon = null)
	{
		GUIStyle guistyle = new GUIStyle();
		guistyle.border = GUIPlus.GetOffset(3f);
		guistyle.normal.background = Loader.GetTexture("Shop/box_blue");
		if (isActive)
		{
			guistyle.normal.background = Loader.GetTexture("Shop/box_white");
		}
		// RepeatButton reports true on every frame the button is held, not only once per click.
		bool result = GUI.RepeatButton(pos, string.Empty, guistyle);
		float num = pos.height * 0.9f;
		if (icon != null)
		{
			GUI.DrawTexture(new Rect(pos.center.x - num * 0.5f, pos.center.y - num * 0.5f, num, num), icon, ScaleMode.StretchToFill);
		}
		return result;
	}

	/// <summary>
	/// Previews first, then equips by kind. Guns go into currentWeaponSlot, so the selected slot
	/// decides where a purchase lands.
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
			GearItem item2 = item as GearItem;
			GUIManager.Instance.Inventory.EquipGear(item2);
		}
	}

	public enum GroupEnum
	{
		Weapon,
		Armor,
		Gears
	}
}
