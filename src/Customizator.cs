/*
 * Dresses a character skeleton with armor, an optional full-body skin and a gun. CreateSkin
 * instantiates a skeleton prefab, attaches this component, links Head and Animator, and freezes
 * the ragdolls. EquipNewItem records armor per slot in FullEquip and copies meshes from the item
 * prefab onto same-named objects here, while EquipSkinItem and UnequipSkin switch between those
 * per-slot renderers and one shared "skin" renderer. EquipGun swaps the weapon model under the
 * right-hand holder, and GetCurrentDurablility totals the stats in FullEquip.
 */
using System.Collections.Generic;
using UnityEngine;

// ReSharper disable once CheckNamespace
public class Customizator : MonoBehaviour
{
    public GameObject gunInstance;

    public GameObject Head;

    public Gun Gun { get; private set; }

    public Animation Animator { get; set; }

    public Dictionary<EquipItem.SlotEnum, ArmorItem> FullEquip { get; private set; }

    /// <summary>
    /// Leaf paths inside an armor prefab; on this character the same path minus its last segment
    /// names the object that receives the leaf's mesh.
    /// </summary>
    List<string> ArmorMeat;
    List<string> LegsMeat;

    /// <summary>
    /// EquipNewItem needs the table and path lists built here; AddComponent in CreateSkin runs this
    /// at once.
    /// </summary>
    void Awake()
    {
        FullEquip = new Dictionary<EquipItem.SlotEnum, ArmorItem>();

        ArmorMeat = new List<string>();
        ArmorMeat.Add("zero/bedro/flat/spline/L_hand/r_cut_meat_hand_u_2");
        ArmorMeat.Add("zero/bedro/flat/spline/L_hand/l_hand_break/r_cut_meat_hand_d_2");
        ArmorMeat.Add("zero/bedro/flat/spline/R_hand_1/r_cut_meat_hand_u");
        ArmorMeat.Add("zero/bedro/flat/spline/R_hand_1/r_hand_break/r_cut_meat_hand_d");

        LegsMeat = new List<string>();
        LegsMeat.Add("zero/bedro/L_foot/r_cut_meat_u_2");
        LegsMeat.Add("zero/bedro/L_foot/l_foot_break/r_cut_meat_d_2");
        LegsMeat.Add("zero/bedro/R_foot_1/r_cut_meat_u");
        LegsMeat.Add("zero/bedro/R_foot_1/r_foot_break/r_cut_meat_d");
    }

    public void EquipNewItem(ArmorItem item, bool local = false)
    {
        if (item == null)
        {
            Debug.LogError("Error in EquipNewItem");
            return;
        }

        // The slot is recorded before the prefab check, so an item without a prefab still counts
        // toward durability while the visuals stay unchanged; a later item in the same slot
        // replaces it.
        FullEquip[item.Slot] = item;

        if (item.Prefab == null)
        {
            Debug.LogError("cant load prefab for " + item.Key);
            return;
        }

        // The lowercased slot name is the child name on both sides, e.g. Body looks up "body"
        // under the first child here and under the prefab root.
        var key = item.Slot.ToString().ToLower();

        var mesh = transform.GetChild(0).FindChild(key).GetComponent<SkinnedMeshRenderer>();
        var sourceMesh = item.Prefab.transform.FindChild(key).GetComponent<SkinnedMeshRenderer>();

        mesh.sharedMesh = sourceMesh.sharedMesh;
        mesh.sharedMaterial = sourceMesh.sharedMaterial;

        // Only Body and Legs have meat paths; other slots keep this empty list, so the loop below
        // does nothing.
        var paths = new List<string>();
        if (item.Slot == EquipItem.SlotEnum.Body)
            paths = ArmorMeat;
        else if (item.Slot == EquipItem.SlotEnum.Legs)
            paths = LegsMeat;
        else if (item.Slot == EquipItem.SlotEnum.Headgear)
        {
            Head = transform.FindChild("radical_model/zero/bedro/flat/spline/neck/head/head_break").gameObject;
        }

        if (paths != null)
        {
            foreach (var path in paths)
            {
                // For "zero/bedro/L_foot/r_cut_meat_u_2" the target is
                // "radical_model/zero/bedro/L_foot", whose MeshFilter takes the prefab leaf's
                // mesh.
                var tosyncInfo = transform.Find("radical_model/" + path.Remove(path.LastIndexOf('/'))).GetComponent<MeshFilter>();
                var sourceInfo = item.Prefab.transform.Find(path).GetComponent<MeshFilter>();

                tosyncInfo.sharedMesh = sourceInfo.sharedMesh;
            }
        }

        // Only local equips on the "map" level with a running game are passed on to that game.
        if (local && Application.loadedLevelName == "map" && LocalAccount.Instance.CurrentGame!=null )
            LocalAccount.Instance.CurrentGame.EquipArmor(item);
    }

    /// <summary>
    /// Undoes EquipSkinItem: every renderer under the first child, the skin one included, is
    /// re-enabled, then the skin object is deactivated.
    /// </summary>
    public void UnequipSkin()
    {
        var group = transform.GetChild(0);

        foreach (Transform child in group)
        {
            var renderer = child.GetComponent<SkinnedMeshRenderer>();
            if (renderer != null)
            {
                renderer.enabled = true;
            }
        }

        var equipedSkin = group.FindChild("skin");
        equipedSkin.gameObject.SetActive(false);
    }

    public void EquipSkinItem(GameObject prefab)
    {
        if (prefab == null)
        {
            Debug.LogError("cant load prefab");
            return;
        }

        var sourceMesh = prefab.transform.GetChild(0).FindChild("skin").GetComponent<SkinnedMeshRenderer>();

        var group = transform.GetChild(0);

        foreach (Transform child in group)
        {
            var renderer = child.GetComponent<SkinnedMeshRenderer>();
            if (renderer != null)
            {
                renderer.enabled = false;
            }
        }

        var equipedSkin = group.FindChild("skin");
        var skinRenderer = equipedSkin.GetComponent<SkinnedMeshRenderer>();

        skinRenderer.sharedMesh = sourceMesh.sharedMesh;
        skinRenderer.sharedMaterials = sourceMesh.sharedMaterials;
        // Needed because the loop above also turned off the skin renderer.
        skinRenderer.enabled = true;

        equipedSkin.gameObject.SetActive(true);
    }

    public void EquipGun(Gun g)
    {
        if (g == null)
            return;

        // Gun is assigned even when its prefab is missing, and the return below then leaves the
        // previous model in place.
        Gun = g;

        if (g.Prefab == null)
        {
            Debug.Log("cant load prefab for " + g.Key);
            return;
        }

        var deleteObject = gunInstance;
        // The old model is removed first so only one "gun" object hangs under the holder.
        DestroyImmediate(deleteObject);

        var gunHolder = transform.Find("radical_model/zero/bedro/flat/spline/R_hand_1/r_hand_break/R_hand2/R_hand3/gun_holder");

        gunInstance = Instantiate(g.Prefab) as GameObject;
        gunInstance.transform.parent = gunHolder;

        gunInstance.transform.localPosition = Vector3.zero;
        gunInstance.transform.localRotation = Quaternion.identity;
        gunInstance.transform.localScale = new Vector3(1.001f, 1.0f, 1.0f);
        gunInstance.name = "gun";

        // Shop animations play only on the "char" level and need Animator, which CreateSkin sets.
        if (Application.loadedLevelName != "char")
        {
            return;
        }
        if (Gun.MeshType == global::Gun.MechEnum.Melee)
        {
            Animator.CrossFade("melee_on_shop", 0.3f);
        }
        else
        {
            Animator.CrossFade("idle_on_shop", 0.3f, PlayMode.StopSameLayer);
        }
    }

    public static Customizator CreateSkin()
    {
        GameObject skeleton;

        // With ChildMode Off the "skelet_no_brake" prefab is used, otherwise "skelet".
        if (Options.ChildMode == Options.OnOffEnum.Off)
        {
            skeleton = Instantiate(Resources.Load("Armors/skelet_no_brake", typeof(GameObject))) as GameObject;
        }
        else
        {
            skeleton = Instantiate(Resources.Load("Armors/skelet", typeof(GameObject))) as GameObject;
         }

        var prefabInfo = skeleton.GetComponent<PrefabInfo>();
        var customizator = skeleton.AddComponent<Customizator>();

        customizator.Head = skeleton.transform.FindChild("radical_model/zero/bedro/flat/spline/neck/head/head_break").gameObject;

        customizator.Animator = prefabInfo.Animator;

        // Two passes: every ragdoll is started before any rigidbody is switched off.
        foreach (var ragdoll in prefabInfo.Ragdolls)
            ragdoll.StartRagdoll(false, false);

        foreach (var ragdoll in prefabInfo.Ragdolls)
            ragdoll.RigidbodySwitch(false);

        return customizator;
    }

    public Durability GetCurrentDurablility()
    {
        // With nothing equipped both totals are zero; items with Health 10 and 15 give 25.
        var result = new Durability();
        foreach (var item in FullEquip.Values)
        {
            result.Health += item.Health;
            result.Armor += item.Armor;
        }
        return result;
    }
} 
