using System.Xml.Serialization;

// ReSharper disable once CheckNamespace
public class EquipedWeapon
{
    public Gun Gun { get; set; }

    public int ElapsedBullets { get; set; }

    /// <summary>
    /// Bullets left; this version keeps all of a gun's ammo in one clip.
    /// </summary>
    public int Clip { get { return ElapsedBullets; } }

    public int TotalBullets { get { return Gun.TotalBullets; } }
}
