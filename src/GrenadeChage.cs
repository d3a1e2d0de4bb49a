/*
 * A thrown grenade driven by its rigidbody. Set launches it with an impulse and a three second
 * fuse, and Update counts the fuse down and checks a small sphere for player contact each frame.
 * Either path ends in Explode.
 */
using UnityEngine;
using UniLinq = System.Linq.Enumerable;

public class GrenadeChage : Charge {
    
    public GunPrefabInfo grenadeInfo;
    
    protected override void Awake () 
	{
        grenadeInfo = gameObject.AddComponent<GunPrefabInfo>();
        
        grenadeInfo.WallEffectPrefab = Resources.Load("Effects/grenade_explosive/prefab") as GameObject;
		
        base.Awake();
    }
    
    public virtual void  Set(
        Vector3 position, Vector3 direction, Gun gun, BasePlayer owner)
    {
        
        base.Set(position, direction, gun, owner, grenadeInfo);
        
        rigidbody.isKinematic = false;
        rigidbody.useGravity = true;
        
        rigidbody.AddForce(direction*gun.BulletSpeed, ForceMode.Impulse);
        
        timeElapsed = 3.0f;
        
        canHitOwner = false;
        
    }
	
    /// <summary>
    /// Seconds left on the fuse, clamped at zero; cluster grenades shorten it after Set.
    /// </summary>
    public float timeElapsed;
    
    protected bool canHitOwner;
    
    public override void Update()
    {
        base.Update();
        
        if (!visible)
            return;
        
        timeElapsed = Mathf.Clamp(timeElapsed - Time.deltaTime, 0, timeElapsed);
        
        if (timeElapsed == 0f)
        {
            this.Explode();
            
            return;
        }
        
        
        bool hittedMyself = false;
        
        foreach (var col in Physics.OverlapSphere(transform.position, 0.1f, Helper.GetLayerMask(LayerEnum.Player)))
        {
            if (Owner != null && Owner.AttachedAvatar != null && Owner.AttachedAvatar.gameObject == col.collider.gameObject)
            {
                hittedMyself = true;
                
                // The owner is ignored until the grenade has once been clear of them, and for the
                // first 0.5 s of a 3 s fuse.
                if (!canHitOwner || timeElapsed > 2.5f)
                    continue;
            }
            

            if (GUIManager.Instance.Tutorial.State == TutorialMain.StateEnum.GrenadeFly)
            {
                Explode();
            }
            else
            {
                AvatarBase victim = col.transform.GetComponent<AvatarBase>();
                if (victim != null && victim.Player.CanHitBy(Owner))
                {
                    Explode();
                    
                }
                
            }
            
            // Only the first collider that is not skipped counts, whether or not it exploded the
            // grenade; canHitOwner is left unchanged in that frame.
            return;
        }
        
        if (!hittedMyself)
        {
            canHitOwner = true;
        }
    }
    
}
