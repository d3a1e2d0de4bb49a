/*
 * Gun that plays the base fire sound, then takes a GrenadeChage from the bullet pool by the
 * prefab's bullet id and launches it.
 */
using UnityEngine;

// ReSharper disable once CheckNamespace
public class GrenadeGun : Gun
{
    public override void Shoot(Vector2 position, Vector2 direction, BasePlayer owner, WeaponPrefabInfo info)
    {
        base.Shoot(position, direction, owner, info);

        var gunInfo = info as GunPrefabInfo;

        var bullet = BulletPool.Instance.GetFreeBullet<GrenadeChage>(gunInfo.BulletId);
        bullet.Set(position, direction, this, owner);
    }
}
