/*
 * The base Gun handling runs first, then a Rocket is taken from the bullet pool by the prefab's
 * bullet id and given the shot's position, direction, gun, owner and prefab.
 */
using UnityEngine;

public class LauncherGun : Gun
{
	public override void Shoot(Vector2 position, Vector2 direction, BasePlayer owner, WeaponPrefabInfo info)
	{
		base.Shoot(position, direction, owner, info);
		GunPrefabInfo gunPrefab = info as GunPrefabInfo;
		Rocket bullet = BulletPool.Instance.GetFreeBullet<Rocket>(gunPrefab.BulletId);
		bullet.Set(position, direction, this, owner, gunPrefab);
	}
}
