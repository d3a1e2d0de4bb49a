/*
 * Melee attack that sweeps a sphere of radius 1.3 around the shot position for players, ragdolls
 * and trash. Each player collider takes damage unless it belongs to the owner's own avatar or
 * CanHitBy rejects the owner. Trash and ragdoll bodies get an impulse along the swing direction.
 */
using UnityEngine;

class MeleeGun : Gun
{
	public override void Shoot(Vector2 position, Vector2 direction, BasePlayer owner, WeaponPrefabInfo info)
	{
		base.Shoot(position, direction, owner, info);
		float radius = 1.3f;
		var cols = Physics.OverlapSphere(position, radius, Helper.GetLayerMask(LayerEnum.Player, LayerEnum.Ragdoll, LayerEnum.Trash));
		foreach(var col in cols) {
			if(col.transform.gameObject.IsOnLayer(LayerEnum.Player)) {
				// A null owner, avatar or avatar object skips every player collider, but trash and
				// ragdolls are still pushed.
				if(owner == null) {
					continue;
				}
				if(owner.AttachedAvatar == null) {
					continue;
				}
				if(owner.AttachedAvatar.gameObject == null) {
					continue;
				}
				if(owner.AttachedAvatar.gameObject == col.transform.gameObject) {
					continue;
				}
				var ava = col.transform.GetComponent<AvatarBase>();
				if(ava == null) {
					continue;
				}
				if(!ava.Player.CanHitBy(owner)) {
					continue;
				}
				// The cast truncates Damage, so 12.9 deals 12.
				ava.Player.TakeDamage(owner, (int)Damage, (BattleDamageTypeEnum)MeshType, false, position);
				EffectManager.SpawnFleshHit(ava.transform.position + Vector3.up, direction, info.PlayerEffectPrefab);
			} else if(col.transform.gameObject.IsOnLayer(LayerEnum.Trash)) {
				if(col.rigidbody != null) {
					col.rigidbody.AddForce(direction * 10, ForceMode.Impulse);
				}
			} else if(col.transform.gameObject.IsOnLayer(LayerEnum.Ragdoll)) {
				// The ragdoll effect spawns at the sweep's edge along direction and uses no
				// prefab.
				EffectManager.SpawnFleshHit(position + direction * radius, direction, null);
				if(col.rigidbody != null) {
					col.rigidbody.AddForce(direction * 10, ForceMode.Impulse);
				}
			}
		}
	}
}
