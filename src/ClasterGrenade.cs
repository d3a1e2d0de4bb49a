/*
 * A grenade that, when its fuse runs out or it touches an enemy, detonates like a normal grenade
 * and then scatters five fragment grenades from the pool. Set repeats the rigidbody launch of
 * GrenadeChage and seeds a random generator from the launch position, and CustomExplode draws the
 * fragment directions from that generator.
 */
using UnityEngine;
using System.Collections.Generic;

public class ClasterGrenade : GrenadeChage {
	
	System.Random rand;
	
	int seed;
	
	/// <summary>
	/// Replaces the base Awake entirely, so only the cluster blast effect is set up here.
	/// </summary>
	protected override void Awake () 
	{
		grenadeInfo = gameObject.AddComponent<GunPrefabInfo>();
		grenadeInfo.WallEffectPrefab = Resources.Load("Effects/claster_explosive/prefab") as GameObject;
	}
	
	
	public override void Set(  Vector3 position, Vector3 direction, Gun gun, BasePlayer owner)
    {
        
        base.Set(position, direction, gun, owner, grenadeInfo);
        
        rigidbody.isKinematic = false;
        rigidbody.useGravity = true;
        
        rigidbody.AddForce(direction*gun.BulletSpeed, ForceMode.Impulse);
        
        rigidbody.AddTorque(new Vector3(10f, 0f, 10f));
        
        timeElapsed = 3.0f;
        
        canHitOwner = false;
        
        // The same start x gives the same fragment pattern: x 1.234 becomes seed 124.
        seed = Mathf.CeilToInt(position.x*100f);
        rand = new System.Random(seed);
        
    }
	
	public override void Update()
    {
        base.Update();
        
        if (!visible)
            return;
        
        timeElapsed = Mathf.Clamp(timeElapsed - Time.deltaTime, 0, timeElapsed);
        
        if (timeElapsed == 0f)
        {
            CustomExplode(Vector3.up);
            
            return;
        }
        
        
        bool hittedMyself = false;
        
        foreach (var col in Physics.OverlapSphere(transform.position, 0.1f, Helper.GetLayerMask(LayerEnum.Player)))
        {
            if (Owner != null && Owner.AttachedAvatar != null && Owner.AttachedAvatar.gameObject == col.collider.gameObject)
            {
                hittedMyself = true;
                
                if (!canHitOwner || timeElapsed > 2.5f)
                    continue;
            }
            
            AvatarBase victim = col.transform.GetComponent<AvatarBase>();

            if (victim != null && victim.Player.CanHitBy(Owner))
            {
                CustomExplode((transform.position - col.transform.position).normalized);
            }
                
            return;
        }
        
        if (!hittedMyself)
        {
            canHitOwner = true;
        }
    }
    
    
    protected override void Explode()
    {
        CustomExplode(Vector3.up);
    }
    
    private void CustomExplode(Vector3 normalDirection)
    {
        Vector3 position = transform.position;
        
        base.Explode();
        
        float bulletCount = 5f;
        
        List<Vector3> directions = new List<Vector3>();
        
        for (int i = 0; i < bulletCount; i++)
        {
            // Each direction lies in the XY plane, with components drawn from -100 to 99 and then
            // normalized.
            Vector3 dir = new Vector3(rand.Next(-100, 100), rand.Next(-100, 100), 0).normalized;
            
            directions.Add(dir);
        }
        
        foreach (var dir in directions)
        {
            // Fragments come from pool id 100 and use the ClasterPart gun. Their 0.5 second fuse
            // is below the 2.5 second owner threshold, so they can hit the owner once they have
            // been clear of them.
            GrenadeChage bullet = BulletPool.Instance.GetFreeBullet<GrenadeChage>(100);
            
            bullet.Set(position, dir, StuffManager.Instance.ClasterPart, Owner);
            bullet.timeElapsed = 0.5f;
        }
    }
}
