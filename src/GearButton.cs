/*
 * Shows one purchasable gear item as an icon with either an owned count or a price, placed on
 * screen by GearButtonsManager. InitGearButton instantiates the prefab and adds this component.
 * Awake caches the child labels and parents the object under the shared gear panel, and UpdateGear
 * then binds the gear, its icon and its currency material. The two Action methods turn a tap into
 * equipping, using, buying or opening more options, depending on tutorial step, ownership and
 * balance. UseGear applies the effect locally, spends one item, falls back to another gear in the
 * slot when the count runs out, and reports the use to the server.
 */
using System;
using System.Collections;
using System.Linq;
using UnityEngine;

public class GearButton : MonoBehaviour
{
    /// <summary>
    /// Shared by every GearButton and looked up only on the first Awake, so Interface/GearButtons
    /// must exist by then.
    /// </summary>
    private static Transform parent;
    private TextMesh countText;
    private TextMesh priceText;
    private GameObject currency;

    public Renderer IconRenderer;

    public Rect ScreenPosition { get; set; }

    public GearItem Gear { get; private set; }

    public float ScreenLeft;

    public bool IsActive
    {
        get
        {
            return GUIManager.Instance.Inventory.Gears[Gear.Slot].Key == Gear.Key;
        }
    }

    /// <summary>
    /// Awake runs inside AddComponent on an active object, so the child references are cached
    /// before UpdateGear uses currency and IconRenderer.
    /// </summary>
    public static GearButton InitGearButton(GearItem gear)
    {
        GameObject gearButtonGO = Instantiate(Resources.Load("ingame_gui_elements/GearButton")) as GameObject;

        GearButton gearButtonComponent = gearButtonGO.AddComponent<GearButton>();
        gearButtonComponent.UpdateGear(gear);

        return gearButtonComponent;
    }

    void Awake()
    {
        countText = transform.Find("count/text").GetComponent<TextMesh>();
        priceText = transform.Find("price/text").GetComponent<TextMesh>();
        currency = transform.Find("price/icon").gameObject;
        IconRenderer = transform.FindChild("icon").renderer;

        if (parent == null)
        {
            parent = GameObject.Find("Interface/GearButtons").transform;
        }
        transform.parent = parent;
    }

    public void UpdateGear(GearItem gear)
    {
        Gear = gear;

        // Loads a material named after the lower-cased currency type, for example
        // ingame_gui_elements/soft for the Soft currency.
        currency.renderer.material = Resources.Load("ingame_gui_elements/" + Gear.CurrencyType.ToString().ToLower(), typeof(Material)) as Material;
        IconRenderer.material.mainTexture = gear.Icon;
        // This name also labels the warning shown when reporting a use fails.
        name = "gear_" + gear.Key;
    }

    public void UpdateShowCurrency(GearButtonsManager.StateEnum state)
    {
        // During the BuyGrenade tutorial step, the base grenade shows neither a price nor a count.
        if (GUIManager.Instance.Tutorial.State == TutorialMain.StateEnum.BuyGrenade && Gear.Key == "base_grenade")
        {
            Helper.UpdateEnabled(currency.renderer, false);
            Helper.UpdateEnabled(priceText.renderer, false);
            Helper.UpdateEnabled(countText.renderer, false);

        }
        else if (WebClient.Instance.CharacterData.CanUseGear(Gear.Key))
        {
            Helper.UpdateEnabled(currency.renderer, false);
            Helper.UpdateEnabled(priceText.renderer, false);

            Helper.UpdateEnabled(countText.renderer, true);
            countText.text = WebClient.Instance.CharacterData.PurchasedGears[Gear.Key].ToString();
        }
        else
        {
            Helper.UpdateEnabled(currency.renderer, true);
            Helper.UpdateEnabled(priceText.renderer, true);

            Helper.UpdateEnabled(countText.renderer, false);
            priceText.text = Gear.DisplayPrice;
            // The price turns red only when it is above the balance in that currency. A balance
            // equal to the price keeps it white.
            priceText.color = Gear.ActualPrice > WebClient.Instance.CharacterData.Currency[Gear.CurrencyType] ? Color.red : Color.white;
        }
    }

    public void Select()
    {

        GUIManager.Instance.Inventory.EquipGear(Gear);
    }

    public void ActionInFullState()
    {
        // Checks run in priority order: tutorial, owned, affordable, then too expensive.
        if (GUIManager.Instance.Tutorial.State == TutorialMain.StateEnum.BuyGrenade)
        {
            // The tutorial grants one base grenade locally, with no purchase request, and then
            // equips this button's gear.
            WebClient.Instance.CharacterData.PurchasedGears["base_grenade"] = 1;
            Select();
        }
        else if (WebClient.Instance.CharacterData.CanUseGear(Gear.Key))
        {
            // An owned gear is used only if it is already equipped. Otherwise the first tap equips
            // it.
            if (GUIManager.Instance.Inventory.IsItemInEquip(Gear))
            {
                UseGear();
            }
            else
            {
                Select();
            }
        }
        else if (Gear.ActualPrice <= WebClient.Instance.CharacterData.Currency[Gear.CurrencyType])
        {
            BuyGear();
        }
        else
        {
            Shop.Instance.OpenCashTab(Gear.CurrencyType == CurrencyEnum.Hard ? Cash.TabEnum.Hard : Cash.TabEnum.Soft);
        }
    }

    public void ActionInShortState()
    {
        // In the short panel an owned gear is used at once without equipping. An unaffordable one
        // expands the panel to Full instead of opening the shop.
        if (WebClient.Instance.CharacterData.CanUseGear(Gear.Key))
        {
            UseGear();
        }
        else if (Gear.ActualPrice <= WebClient.Instance.CharacterData.Currency[Gear.CurrencyType])
        {
            BuyGear();
        }
        else
        {
            InputControls.GearButtonManager.State = GearButtonsManager.StateEnum.Full;
        }
    }

    private void BuyGear()
    {
        // Only one web request runs at a time. A tap made during one is dropped with no feedback.
        if (WebClient.Instance.RequestInProgress)
        {
            return;
        }

        Shop.Instance.BuyInventoryItem(Gear, result =>
        {
            if (result)
            {
                EffectManager.PlaySoundNormal(Camera.main.gameObject, Loader.GetSound("gear/buy"), 1f);
            }
            else
            {
                GUIManager.Instance.PingError();
            }
        });
    }

    private void UseGear()
    {
        // A dead player can't use gear, and nothing is spent.
        if (!Client.Instance.Player.Alive)
        {
            return;
        }

        switch (Gear.Slot)
        {
            case GearItem.SlotEnum.Grenades:
                // Grenades only flash the grenade stick button and return early: no count is spent
                // and nothing is reported here.
                StartCoroutine(Blink());
                return;
            case GearItem.SlotEnum.Ammo:
                Client.Instance.Player.AddClips();
                // ActionType 1 marks the premium variant, which also enables a long status effect
                // and plays a different sound.
                if (Gear.ActionType == 1)
                {
                    Client.Instance.Player.EnableStatus(UsableItem.TypeEnum.Berserk, 999999);
                    EffectManager.PlaySoundNormal(Camera.main.gameObject, Loader.GetSound("gear/use_premium_ammo"), 1f);
                }
                else
                {
                    EffectManager.PlaySoundNormal(Camera.main.gameObject, Loader.GetSound("gear/use_ammo"), 1f);
                }
                break;
            case GearItem.SlotEnum.Heal:
                // Healing sets health and armor to 100 rather than adding to them.
                Client.Instance.Player.CurrentHealth.Value = 100;
                Client.Instance.Player.CurrentArmor.Value = 100;
                if (Gear.ActionType == 1)
                {
                    Client.Instance.Player.EnableStatus(UsableItem.TypeEnum.Regeneration, 999999);
                    EffectManager.PlaySoundNormal(Camera.main.gameObject, Loader.GetSound("gear/use_premium_heal"), 1f);
                }
                else
                {
                    EffectManager.PlaySoundNormal(Camera.main.gameObject, Loader.GetSound("gear/use_heal"), 1f);
                }
                break;
        }

        // The local count drops before any server reply. When it reaches 0, the first other gear
        // in the same slot is equipped, but only if the player can use it.
        WebClient.Instance.CharacterData.PurchasedGears[Gear.Key]--;
        if (WebClient.Instance.CharacterData.PurchasedGears[Gear.Key] <= 0)
        {
            GearItem g = StuffManager.Instance.Gears.FirstOrDefault(g1 => g1.Slot == Gear.Slot && g1.Key != Gear.Key);
            if (WebClient.Instance.CharacterData.CanUseGear(g.Key))
            {
                GUIManager.Instance.Inventory.EquipGear(g);
            }
        }

        // In the NeedHeal and BuyAmmo tutorial steps the use stays local and is not sent to the
        // server.
        if (GUIManager.Instance.Tutorial.State != TutorialMain.StateEnum.NeedHeal
            && GUIManager.Instance.Tutorial.State != TutorialMain.StateEnum.BuyAmmo)
        {
            WebClient.UseItem(Gear.Id, Client.Instance.CurrentRoom.Name, (result) =>
            {
                if (result)
                {
                    AnalyticsManager.Instance.LogEvent("battle", "gear", Gear.Key);
                }
                else
                {
                    Client.Instance.Player.AddWarning(name);
                }
            });
        }
    }

    /// <summary>
    /// Adds an overlay for half a second. The restore rebuilds the array from the first material
    /// alone, which also removes any other overlay present.
    /// </summary>
    IEnumerator Blink()
    {
        Renderer blinkTarget = PlayerInterface.inst.GrenadeStickButton.background;

        Material blink = Resources.Load("AnimatedMaterials/gui_button_light2") as Material;
        blinkTarget.materials = new Material[] { blinkTarget.material, blink };
        yield return new WaitForSeconds(0.5f);
        blinkTarget.materials = new Material[] { blinkTarget.material };
    }
}
