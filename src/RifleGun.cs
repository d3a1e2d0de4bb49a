/*
 * Fires one pooled Bullet per shot: the base Gun handling runs first, then a free Bullet of the
 * prefab's bullet id is taken from the pool and given the shot's data.
 */
using UnityEngine;

class RifleGun : Gun
{
	#region implemented abstract members of Gun

	public override void Shoot(Vector2 position, Vector2 direction, BasePlayer owner, WeaponPrefabInfo info)
	{
		base.Shoot(position, direction, owner, info);
		GunPrefabInfo gunPrefab = info as GunPrefabInfo;
		Bullet bullet = BulletPool.Instance.GetFreeBullet<Bullet>(gunPrefab.BulletId);
		bullet.Set(position, direction, this, owner, gunPrefab);
	}

	#endregion


}
