using System.Xml.Serialization;

// ReSharper disable once CheckNamespace
public class EquipedWeapon
{
    public Gun Gun { get; set; }

    public int ElapsedBullets { get; set; }
}
