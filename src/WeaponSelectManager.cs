/*
 * Runs the weapon selector widget. Setting CurrentSlot picks a slot with wrap-around and sets
 * needProgress to +1 or -1 to pick the scroll direction. LateUpdate switches the player's weapon
 * when the slot differs and eases progress toward needProgress through the shader's _progress.
 * When the two meet, it shows the new icon and resets both to 0. UpdateRender shows or hides the
 * parts, Push and Pop light the arrows, and arrow rectangles are recomputed each frame for outside
 * use.
 */
using System;
using System.Linq;
using UnityEngine;

public class WeaponSelectManager : MonoBehaviour
{
    public GameObject LArrow { get; set; }
    public GameObject RArrow { get; set; }

    GameObject selector;
    TextMesh ammoText;
    GameObject fon;

    float needProgress;
    float progress;

    Inventory.SlotEnum slot;

    public Rect LArrowPosition;
    public Rect RArrowPosition;
    public Rect ScreenPosition;

    /// <summary>
    /// Write-only: the selector shader gets the shown icon in _gun_1 and the incoming one in
    /// _gun_2.
    /// </summary>
    private Texture2D currentGun { set { selector.renderer.sharedMaterial.SetTexture("_gun_1", value);} }
    private Texture2D nextGun { set { selector.renderer.sharedMaterial.SetTexture("_gun_2", value);} }

    /// <summary>
    /// The ammo count shows only when rendering is on and the current gun exists and is not melee.
    /// </summary>
    public void UpdateRender(bool enable)
    {
        Helper.UpdateEnabled(RArrow.renderer, enable);
        Helper.UpdateEnabled(LArrow.renderer, enable);
        Helper.UpdateEnabled(selector.renderer, enable);
        Helper.UpdateEnabled(fon.renderer, enable);

        if (enable)
        {
            if (Client.Instance.Player.CurrentGunInfo.Gun != null)
            {
                if (Client.Instance.Player.CurrentGunInfo.Gun.MeshType == Gun.MechEnum.Melee)
                    Helper.UpdateEnabled(ammoText.renderer, false);
                else
                {
                    Helper.UpdateEnabled(ammoText.renderer, true);
                    ammoText.text = Client.Instance.Player.CurrentGunInfo.ElapsedBullets.ToString();
                }
            }
            else
                Helper.UpdateEnabled(ammoText.renderer, false);
        }
        else Helper.UpdateEnabled(ammoText.renderer, false);
    }

    public int CurrentSlot
    {
        get { return (int)slot; }
        set
        {
            // Selection is ignored in tutorial states other than None, OpenTrialGun and Practice2.
            if (GUIManager.Instance.Tutorial.State != TutorialMain.StateEnum.None &&
                GUIManager.Instance.Tutorial.State != TutorialMain.StateEnum.OpenTrialGun &&
                GUIManager.Instance.Tutorial.State != TutorialMain.StateEnum.Practice2)
                {
                    return;
                }

            // A nonzero needProgress means a scroll is still running, so new selections are
            // dropped until LateUpdate resets it. c counts the non-null weapon slots. With 3
            // weapons, -1 wraps to slot 2 with direction -1, 3 wraps to First with +1, and 1 from
            // 0 gives +1.
            if (needProgress == 0)
            {
                int c = GUIManager.Instance.Inventory.Weapon.Where(s => s.Value != null).Count();
                if (value < 0)
                {
                    slot = ((Inventory.SlotEnum)(c - 1));
                    needProgress = -1;
                }
                else if (value > (c - 1))
                {
                    slot = (Inventory.SlotEnum.First);
                    needProgress = 1;
                }
                else
                {
                    needProgress = (value > (int)slot) ? 1 : -1;
                    slot = (Inventory.SlotEnum)value;
                }
            }
        }
    }

    void Awake() 
	{
        LArrow = transform.FindChild("l_arrow").gameObject;
        RArrow = transform.FindChild("r_arrow").gameObject;
        selector = transform.FindChild("schroll").gameObject;
        ammoText = transform.FindChild("text").GetComponent<TextMesh>();
        fon = transform.FindChild("Quad").gameObject;

        progress = 0;
        selector.renderer.material.SetFloat("_progress", progress);

        needProgress = 0;

        
        // Takes a pending selection from CharGui and clears it to -1, or falls back to slot 0. The
        // setter's tutorial guard still applies here.
        if (CharGui.Instance.needSelectWeapon > -1)
        {
            CurrentSlot = CharGui.Instance.needSelectWeapon;
            CharGui.Instance.needSelectWeapon = -1;
        }
        else
        {
            CurrentSlot = 0;
        }
	}

    void LateUpdate()
    {
        float scale = Screen.height * 0.1f;
        var pos = new Rect(Screen.width - scale * 1.8f, Screen.height - scale, scale, scale);

        Helper.ScreenToLocal(transform, pos, -0.99f);
        // When the selected slot differs from the player's current slot, the incoming icon is
        // loaded before the weapon is switched.
        if (CurrentSlot != (int)Client.Instance.Player.CurrentWeaponSlot)
        {
            this.nextGun = GUIManager.Instance.Inventory.Weapon[slot].Icon;
            Client.Instance.Player.SwitchWeapon(slot);
        }

        // Progress is compared at two decimals. At 60 fps each Lerp closes about 20% of the gap,
        // so going from 0 to 1 takes about 24 frames, when progress reaches 0.995 and rounds to 1.
        if (Math.Round(progress, 2) != Math.Round(needProgress, 2))
        {
            progress = Mathf.Lerp(progress, needProgress, Time.deltaTime * 12);
            selector.renderer.material.SetFloat("_progress", progress);
        }
        else if (Client.Instance.Player.CurrentGun != null)
        {
            this.currentGun = Client.Instance.Player.CurrentGunInfo.Gun.Icon;
            // Resetting needProgress to 0 here is what lets the CurrentSlot setter accept the next
            // selection.
            progress = needProgress = 0;
            selector.renderer.material.SetFloat("_progress", progress);
        }

        float width = scale * 1.8f;
        float height = scale * 2;

        // These rectangles are in screen pixels, sized from screen height, and are recomputed
        // every frame.
        LArrowPosition = new Rect(Screen.width - Screen.height * 0.36f, Screen.height - height, width, height);
        RArrowPosition = new Rect(Screen.width - Screen.height * 0.18f, Screen.height - height, width, height);
        ScreenPosition = new Rect(Screen.width - Screen.height * 0.36f, Screen.height - height * 1.2f, width * 3, height * 1.2f);
    }

    /// <summary>
    /// Sets the pressed arrow's _progress to 1; Pop sets both back to 0.
    /// </summary>
    public void Push(bool left)
    {
        if (left)
            LArrow.renderer.material.SetFloat("_progress", 1);
        else
            RArrow.renderer.material.SetFloat("_progress", 1);
    }

    public void Pop()
    {
        LArrow.renderer.material.SetFloat("_progress", 0);
        RArrow.renderer.material.SetFloat("_progress", 0);
    }
}
