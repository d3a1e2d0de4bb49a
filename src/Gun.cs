/*
 * Base for weapons: stats, shop display strings, an icon and prefab loaded by Key, and a virtual
 * Shoot that plays a random fire sound and that subclasses such as GrenadeGun extend.
 */
using System.Xml.Serialization;
using UnityEngine;

// ReSharper disable once CheckNamespace
public abstract class Gun : EquipItem
{
    public enum MechEnum : byte
    {
        HandGrenade = 0,
        Melee = 1,
        Rifle = 2,
        Shotgun = 3,
        Sniper = 4,
        Launcher = 5,
    }

    public Gun()
    {
        ItemType = ItemTypeEnum.Weapon;
    }

    public MechEnum MeshType { get; set; }

    public int Accuracy { get; set; }

    public int BulletMass { get; set; }

    public int BulletSpeed { get; set; }

    public int TotalBullets { get; set; }

    public string DisplayDamage
    {
        get { return Damage.ToString();}
    }

    public string DisplayAccuracy
    {
        // Zero or negative accuracy shows as blank.
        get{return Accuracy > 0 ? Accuracy.ToString() : string.Empty;}
    }

    public string DisplayFireRate
    {
        // Fire rate is 1000 divided by Cooldown, e.g. Cooldown 250 gives "4.0" and 300 gives
        // "3.33".
        get { return (1000.0f / Cooldown).ToString("0.0#"); }
    }

    public int Damage { get; set; }

    public int Cooldown { get; set; }

    public float Custom { get; set; }

    #region IBundleWindow implementation

    public override Texture2D Icon
    {
        get { return Loader.GetTexture("WeaponIcons/" + Key); }
    }

    public GameObject Prefab
    {
        // Loaded from Resources on each access; null when missing, which Customizator checks
        // before use.
        get { return Resources.Load("Weapons/" + Key + "/prefab") as GameObject; }
    }

    public virtual void Shoot(Vector2 position, Vector2 direction, BasePlayer owner, WeaponPrefabInfo info)
    {
        if (info != null)
        {
            EffectManager.PlaySound(info.gameObject, Helper.GetRandomValue(info.FireSounds));
        }
    }

    #endregion
}
