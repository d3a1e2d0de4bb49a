/*
 * Holds one pending shot: the time it is due and the position, direction, owner, gun and prefab
 * info to fire it with. Shoot passes these to Gun.Shoot, and the caller decides when ShootTime has
 * come.
 */
using UnityEngine;

public class ShootInfo
{
    public ShootInfo(float delay, Vector2 pos, Vector2 dir, BasePlayer player, Gun gun, WeaponPrefabInfo info)
    {
        ShootTime = Time.time + delay;
        Position = pos;
        Direction = dir;
        Owner = player;
        Gun = gun;
        Info = info;
    }

    public float ShootTime { get; set; }

    public Gun Gun { get; set; }

    public Vector2 Position { get; set; }

    public Vector2 Direction { get; set; }

    public BasePlayer Owner { get; set; }

    public WeaponPrefabInfo Info { get; set; }

    public void Shoot()
    {
        Gun.Shoot(Position, Direction, Owner, Info);
    }
}
