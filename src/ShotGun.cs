/*
 * Fires a spread of pooled bullets. Custom sets the pellet count, and Berserk or IronShell gear
 * raises it by half, rounded up. Each pellet turns sideways within an Accuracy-based cone by
 * values derived from the firing position and pellet index, so one position always gives the same
 * pattern.
 */
using System.Collections.Generic;
using UnityEngine;

public class ShotGun : Gun
{
	public override void Shoot(Vector2 position, Vector2 direction, BasePlayer owner, WeaponPrefabInfo info)
	{
		base.Shoot(position, direction, owner, info);
		GunPrefabInfo gunPrefab = info as GunPrefabInfo;
		float count = Custom;
		// For Accuracy 90: 10° × 0.7 ≈ 0.122 rad, so each pellet turns at most ±0.061 rad.
		float maxSpreadAngleRad = (100f - Accuracy) * Mathf.Deg2Rad * 0.7f;
		if(owner.IsHaveGearsEffectAny(UsableItem.TypeEnum.Berserk, UsableItem.TypeEnum.IronShell)) {
			count = Mathf.CeilToInt(count * 1.5f);
		}
		var dir = (Vector3)direction.normalized;
		var side = Vector3.Cross(dir, Vector3.forward).normalized;

		var list = new List<Vector3>();
		for(int i = 0; i < count; ++i) {
			// A negative angle rotates away from side; the length is then scaled to between 0.5
			// and 1.
			Vector3 resDir = (Vector3.RotateTowards(dir, side, 0.5f * maxSpreadAngleRad * GetRandom11(position, i * 13), 1)).normalized * GetRandom01(position, 0.5f, i);
			list.Add(resDir);
		}
		foreach(var dd in list) {
			Bullet bullet = BulletPool.Instance.GetFreeBullet<Bullet>(gunPrefab.BulletId);
			bullet.Set(position, dd, this, owner, gunPrefab);
		}
	}

	float GetRandom01(Vector3 val, float range, int rr)
	{
		// For x = 0.123 and rr = 0 this keeps the fraction of 12.3, giving 0.3.
		float absVal = Mathf.Abs((val.x * 100f + val.y * 7 * rr) % 1);
		var res = absVal * range + (1- range);
		return res;
	}

	float GetRandom11(Vector3 val, int rr)
	{
		float res = GetRandom01(val, 1f, rr);
		var resRange = res * 2 - 1;
		return resRange;
	}
}
