using UnityEngine;

// ReSharper disable once CheckNamespace
public class ArmorItem : EquipItem
{
    public ArmorItem()
    {
        ItemType = ItemTypeEnum.Armor;
    }

    public int Armor { get; set; }

    public int Health { get; set; }

    public string DisplayArmor
    {
        get { return Armor.ToString(); }
    }

    public string DisplayHealth
    {
        get { return Health.ToString(); }
    }

    public override Texture2D Icon
    {
        get { return Loader.GetTexture("ArmorIcons/" + Key); }
    }

    /// <summary>
    /// Loaded from Resources on every access, as Gun.Prefab; null when the path does not exist.
    /// </summary>
    public GameObject Prefab
    {
        get { return Resources.Load("Armors/" + Key + "/prefab") as GameObject; }
    }
}
