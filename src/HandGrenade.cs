/*
 * A thrown grenade that falls under gravity and explodes when its three-second fuse runs out or
 * when it touches a player. Set launches it and arms the fuse, and Update counts the fuse down
 * each visible frame. Touching its own thrower is ignored until the grenade has once been clear of
 * the thrower.
 */
using UnityEngine;
using ExitGames.Client.Photon;
using SolarGamesCrypt;
using Random = UnityEngine.Random;

#region HandGrenade
public class HandGrenade : Charge
{
    float timeElapsed;
    bool canHitOwner;

    public HandGrenade() { }

    protected override void Awake()
    {
        base.Awake();
    }

    public override void Set(Vector3 position, Vector3 direction, Gun gun, BasePlayer owner, GunPrefabInfo info)
    {
        base.Set(position, direction, gun, owner, info);

        rigidbody.isKinematic = false;
        rigidbody.useGravity = true;
        rigidbody.AddForce(direction * gun.BulletSpeed, ForceMode.Impulse);

        // The name suggests elapsed time, but this holds the time remaining and counts down from 3
        // toward 0.
        timeElapsed = 3;
        canHitOwner = false;
    }

    public override void Update()
    {
        base.Update();

        if (!visible)
            return;

        // Clamping at 0 makes the exact equality test below reliable once the fuse runs past zero.
        timeElapsed = Mathf.Clamp(timeElapsed - Time.deltaTime, 0, timeElapsed);
        if (timeElapsed == 0)
        {
            Explode();
            return;
        }

        var hitted = Physics.OverlapSphere(transform.position, 0.1f, Helper.GetLayerMask(LayerEnum.Player));
        // Seconds since the throw; for example, 2.7 remaining gives 0.3, so touching the owner is
        // still ignored.
        float activeTime = 3f - timeElapsed;

        bool ownerHitted = false;

        foreach (var hit in hitted)
        {
            if (Owner != null && Owner.AttachedAvatar != null && Owner.AttachedAvatar.gameObject == hit.collider.gameObject)
            {
                ownerHitted = true;

                if (!canHitOwner || activeTime < 0.5f)
                    continue;
            }

            Explode();
            return;
        }

        // The owner becomes hittable only after a frame with no overlap on the owner's avatar, so
        // a grenade spawned inside its thrower does not explode at once.
        if (!ownerHitted)
            canHitOwner = true;
    }
}
#endregion
