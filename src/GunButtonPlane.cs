/*
 * Builds and runs an on-screen button for one inventory weapon slot. InitButton instantiates the
 * shared button prefab, attaches this component, wires the child renderers and text meshes, and
 * leaves the button released. Push either equips the slot's gun, by setting the local player's Gun
 * property to the gun key, or asks the shop to open that empty slot. Each LateUpdate then places
 * the button and sets its icon, frame texture, ammo text and tint from the weapon, its ammo and
 * whether it is the player's current gun. When the button is hidden it is moved out of view.
 */
using System;
using UnityEngine;

public class GunButtonPlane : ButtonPlane
{
    private Inventory.SlotEnum SlotType { get; set; }
    public EquipedWeapon Weapon { get; set; }

    /// <summary>
    /// Tint used while the button is held down; colorSelected marks the slot whose gun the local
    /// player currently holds.
    /// </summary>
    private Color colorPushed = new Color(0.7f, 1f, 0.7f, 1f);
    private Color colorSelected = new Color(0.2f, 1f, 0.2f, 0.8f);
    
    public static GunButtonPlane InitButton( Inventory.SlotEnum slot)
    {

        var obj = UnityEngine.Object.Instantiate(Resources.Load("PlaneButtons/button_prefab")) as GameObject;

        GunButtonPlane result = obj.AddComponent<GunButtonPlane>();

        obj.name = slot.ToString();

        result.SlotType = slot;
        result.normalTexture = Loader.GetTexture("PlayerInterface/gun_bg");
        result.activeTexture = Loader.GetTexture("PlayerInterface/gun_bg_");

        // The "bg" child's material carries two textures: mainTexture is the slot or gun icon and
        // "_bg_tex" is the frame that switches between normalTexture and activeTexture.
        var bg = obj.transform.FindChild("bg").gameObject;
        result.background = bg.AddComponent<MeshRenderer>();
        result.background.sharedMaterial = new Material(Resources.Load("shaders/gui/ingame_item_cell") as Shader);

        // The icon for an empty slot is loaded from "Belt/" plus the lowercased slot name.
        // LateUpdate restores it whenever Weapon is null.
        result.defaultTexture = Loader.GetTexture("Belt/" + slot.ToString().ToLower());
        result.background.sharedMaterial.mainTexture = result.defaultTexture;
        result.background.sharedMaterial.SetFloat("_wesize", 1.2f);
        
        result.textMesh = obj.transform.FindChild("text").GetComponent<TextMesh>();
        result.textMesh.transform.localPosition = new Vector3(0, -0.78f, -0.01f);
        result.currencyRend = obj.transform.FindChild("currency").gameObject.AddComponent<MeshRenderer>();
        result.currencyRend.sharedMaterial = new Material(Shader.Find("Transparent/Diffuse"));
        result.currencyRend.enabled = false;

        result.valueText = obj.transform.FindChild("value").GetComponent<TextMesh>();
        result.valueText.text = string.Empty;
        result.valueBG = result.valueText.transform.GetChild(0).renderer;
        result.valueBG.enabled = false;

        result.Text = string.Empty;
        result.Continuously = false;
        result.Release();

        return result;
    }

    public override void Push(int id)
    {
        // The frame switches to active at once. The pushed flag stops LateUpdate from setting it
        // back to normal while the button is held.
        background.sharedMaterial.SetTexture("_bg_tex", activeTexture);

        
        pushed = true;

        // A slot that holds a gun plays that gun's equip sound and selects the gun. A slot with no
        // weapon, or a weapon with no gun, plays a click and opens the shop on this slot.
        if (Weapon != null && Weapon.Gun != null)
        {
            GUISound.PlayGunEquip(Weapon.Gun.MeshType);
            Client.Instance.LocalPlayer.SetCustomProperty(PropertyEnum.Gun, Weapon.Gun.Key);
        }
        else
        {
            GUISound.PlayClick();
            Shop.Instance.SelectWeaponSlot(SlotType);
        }
    }

    protected override void LateUpdate()
    {
        if (NeedShow())
        {
            ScreenToWorld(Position(), transform);

            // The icon is set only when it differs from the current one. A weapon whose Gun is
            // null matches neither branch, so it keeps whatever icon is already set.
            if (Weapon != null && Weapon.Gun != null && background.sharedMaterial.mainTexture != Weapon.Gun.Icon)
            {
                background.sharedMaterial.mainTexture = Weapon.Gun.Icon;
            }

            if (Weapon == null && background.sharedMaterial.mainTexture != defaultTexture)
            {
                background.sharedMaterial.mainTexture = defaultTexture;
            }

            if (Weapon != null && Weapon.Gun != null )
            {
                // The frame shows as active for the player's current gun. Other slots return to
                // normal only when they are not pushed, so a pushed slot stays active until it is
                // released.
                if (Client.Instance.LocalPlayer.CurrentGun == Weapon.Gun)
                {
                    if (background.sharedMaterial.GetTexture("_bg_tex") != activeTexture)
                    {
                        background.sharedMaterial.SetTexture("_bg_tex", activeTexture);
                    }
                }
                else if(!pushed && background.sharedMaterial.GetTexture("_bg_tex") != normalTexture)
                {
                    background.sharedMaterial.SetTexture("_bg_tex", normalTexture);
                }

                // Melee weapons show "∞". Others show clip over total, e.g. 12 in the clip and 48
                // in total gives "12/48".
                if (Weapon.Gun.MeshType == Gun.MechEnum.Melee)
                {
                    Text = "∞";
                }
                else
                {
                    Text = Weapon.Clip + "/" + Weapon.TotalBullets;
                }

                // Tint priority: a pushed button first, then red for a non-melee gun with clip and
                // total both at 0, then the selected colour for the current gun, and white
                // otherwise.
                if (pushed)
                {
                    background.sharedMaterial.SetColor("_bg_col", colorPushed);
                }
                else if (Weapon.TotalBullets == 0 && Weapon.Clip == 0 && Weapon.Gun.MeshType != Gun.MechEnum.Melee)
	            {
                    background.sharedMaterial.SetColor("_bg_col", Color.red);
	            }
                else if (Client.Instance.LocalPlayer.CurrentGun == Weapon.Gun)
                {
                    background.sharedMaterial.SetColor("_bg_col", colorSelected);
                }
                else
                {
                    background.sharedMaterial.SetColor("_bg_col", Color.white);
                }
            }
        }
        else
        {
            // A hidden button is parked 100 units below the origin instead of being disabled.
            transform.position = -Vector3.up * 100;
        }
    }
}
