/*
 * Base for projectiles. Set configures one shot from a gun and its owner, and Update tracks flight
 * time and distance to restore the trail and end the shot after ten seconds. Stop or Explode also
 * end a shot. Every ending goes through the Disable coroutine, which hides the projectile at once
 * but keeps Visible true until the trail has faded, so the pool does not reuse it early.
 * Subclasses read the visible, gun, info and radius values set here.
 */
using System;
using UnityEngine;

using System.Collections.Generic;

public abstract class Charge : MonoBehaviour 
{
    /// <summary>
    /// true если снаряд виден на уровне
    /// </summary>
    protected bool visible;
    
    /// <summary>
    /// Ссылка на ствол, из которого выпущен именно этот снаряд 
    /// </summary>
    protected Gun gun;
    
    /// <summary>
    /// Pool-facing flag: true from Set until the Disable wait ends, while visible drops as soon as
    /// the shot ends.
    /// </summary>
    public bool Visible{get; protected set;}
    
    public BasePlayer Owner{get; protected set;}

    public float Mass{get; set;}
    
    public float Damage{get; set;}
    
    public Vector3 Velocity{get; set;}
    
    public TrailRenderer trail;
    
    protected GunPrefabInfo info;
    
    protected float radius;
    
    protected bool exploded;

    /// <summary>
    /// Trail length read from the prefab in Awake; Disable zeroes the trail and waits this long
    /// before freeing the projectile.
    /// </summary>
    private float trailTime;
    private float flyDistance;
    private float flyTime;
    private Vector3 prewPos;

    private List<Rigidbody> hittedObjects;
    
    protected virtual void  Awake()
	{
        
        trail = gameObject.GetComponentInChildren<TrailRenderer>();
        
        if (trail != null)
        {
            trailTime = trail.time;
        }
    }

    /// <summary>
    /// Ends a shot at a hit: the projectile snaps to the point, loses its speed and starts the
    /// fade-out, and flyDistance starts again from zero.
    /// </summary>
    protected void Stop(Vector3 stopPos)
    {
        transform.position = stopPos;
        
        Velocity = Vector3.zero;
        
        visible = false;
        
        flyDistance = 0;
       
        StartCoroutine(Disable());
    }
    
    public virtual void Update()
    {
        if (visible)
        {
            flyTime += Time.deltaTime;
            
            flyDistance += Vector3.Distance(transform.position, prewPos);
            prewPos = transform.position;
            
            // Disable sets the trail time to 0, and the trail comes back only after half a unit of
            // flight.
            if (flyDistance > 0.5f && trail != null)
            {
                trail.time = trailTime;
            }
            
            // Disable clears visible before its first yield, so this timeout starts it only once.
            if (flyTime > 10f)
            {
                StartCoroutine(Disable());
            }
        }
    }


    /// <param name="hitInfo">информация о точке попадания</param>
    public virtual void SpawnHitEffect(RaycastHit hitInfo)
    {
        if (info == null)
            return;
        
        // Each rigidbody is pushed once per shot, with an impulse of half the velocity; ragdoll
        // blood is skipped during the tutorial.
        if (!hittedObjects.Contains(hitInfo.rigidbody))
        {
            hittedObjects.Add(hitInfo.rigidbody);
            
            hitInfo.rigidbody.AddForce(Velocity*0.5f, ForceMode.Impulse);
            
            if (GUIManager.Instance.Tutorial.State != TutorialMain.StateEnum.None)
                return;
            
            if (Helper.IsOnLayer(hitInfo, LayerEnum.Ragdoll))
                EffectManager.SpawnFleshHit(hitInfo.point,  hitInfo.normal, info.PlayerEffectPrefab);
                
        }

    }

    /// <summary>
    /// Рикошет
    /// </summary>
    protected bool IsRicochet(RaycastHit hitInfo, Vector3 delta)
    {
        // Needs a layer 9 object hit at a grazing angle: the absolute cosine between travel and
        // normal must be under 0.2, i.e. within about 11.5 degrees of the surface. Velocity is
        // mirrored and the caller keeps the bullet flying.
        if (hitInfo.transform.gameObject.layer == 9 && Mathf.Abs(Vector3.Dot(delta.normalized, hitInfo.normal)) < 0.2f)
        {
            if (info != null)
                EffectManager.SpawnRicochet(hitInfo.point, info.RicochetEffectPrefab);
            
            Velocity = Vector3.Reflect(Velocity, hitInfo.normal);;
            transform.rotation = Quaternion.LookRotation(Velocity.normalized, Vector3.up); 
            return true;
        }
        return false;  
    }
    

    protected void InflictDamage(AvatarBase victim, BattleDamageTypeEnum mode, bool isHeadshot, Vector3 vector)
    {
        if (victim != null)
        {   
            victim.Player.TakeDamage( this.Owner, this.Damage, mode, isHeadshot, vector);
        }
    }
 
    public virtual void Set( Vector3 position, Vector3 direction, Gun gun, BasePlayer owner, GunPrefabInfo info)
    {
        
        transform.localPosition = position;
        prewPos = position;
        
        
        // gun.Custom serves as blast radius and as the shotgun damage divisor: Damage 60 and
        // Custom 6 give 10 per shotgun projectile.
        radius = gun.Custom;

        this.Mass = gun.BulletMass;
        
        if (gun.MeshType == Gun.MechEnum.Shotgun)
        {
            this.Damage = gun.Damage / gun.Custom;
            
        }
        else
        {
            this.Damage = gun.Damage;
        }
            
        Velocity = direction*gun.BulletSpeed;
        
        visible = true;
        Visible = true;
        
        
        this.Owner = owner;
        hittedObjects = new List<Rigidbody>();
        
        this.info = info;
        flyTime = 0f;
        
        this.gun = gun;
        
        
        exploded = false;
        
        transform.rotation = Quaternion.LookRotation(direction.normalized, Vector3.up); 

        transform.localScale = Vector3.one;
        
        // Berserk or IronShell gear raises rifle damage by half, or makes grenades and launcher
        // shells 1.5 times larger with a 1.5 times wider blast.
        if (owner.IsHaveGearsEffectAny(UsableItem.TypeEnum.Berserk, UsableItem.TypeEnum.IronShell))
        {
            if (gun.MeshType == Gun.MechEnum.Rifle)
            {
                Damage *= 1.5f;
            }
            else
            if (gun.MeshType == Gun.MechEnum.HandGrenade || gun.MeshType == Gun.MechEnum.Launcher)
            {
                transform.localScale = Vector3.one*1.5f;
                radius *= 1.5f;
            }
        }
    }
    
    
    
    /// <summary>
    /// Runs at once up to the yield, so the shot stops immediately and cleared info skips later hit
    /// effects; after trailTime seconds Visible is cleared and the object is parked at z -999.
    /// </summary>
    protected System.Collections.IEnumerator Disable()
    {
        info = null;
        
        visible = false;
        
        if (this.trail  != null)
            this.trail.time = 0;
        
        yield return new WaitForSeconds(trailTime);
        
        Visible = false;
        
        transform.position = new Vector3(0, 0, -999);
    }
    
    protected virtual void Explode()
    {
        // The flag is set before the overlap search, which can find this charge itself or loop
        // back to it through other charges.
        if (exploded)
            return;
        
        exploded = true;
        
        if (info != null)
            EffectPool.Instance.SpawnProjectorNoSpam(info.WallEffectPrefab, new Vector3(transform.position.x, transform.position.y, 1f));
        
        // In the grenade tutorial step, area damage is skipped: the doll takes overwhelming damage
        // and the local player takes a fixed 75.
        if (GUIManager.Instance.Tutorial.State == TutorialMain.StateEnum.GrenadeFly)
        {
            var level = Level.Instance as TutorialLevel;
            if (level != null)
            {
                level.dollToExplode.TakeDamage(999999f, gun.MeshType, transform.position);
            }
            Client.Instance.Player.TakeDamage(Client.Instance.Player, 75f, BattleDamageTypeEnum.HandGrenade, false, transform.position);
            
            if (rigidbody != null)
            {
                rigidbody.velocity = Vector3.zero;
                rigidbody.isKinematic = true;
                rigidbody.useGravity = false;
            }
            StartCoroutine(Disable());
            return;    
        }
        
        // Avatars in the radius take damage; grenades and rockets in it detonate too, except
        // cluster grenades.
        foreach (var col in Physics.OverlapSphere(transform.position, radius, Helper.GetLayerMask(LayerEnum.Player, LayerEnum.Bullets)))
        {
            AvatarBase victim = col.transform.GetComponent<AvatarBase>();

            if (victim != null && victim.Player.CanHitBy(Owner))
            {
                this.InflictDamage(victim, (BattleDamageTypeEnum)gun.MeshType, false, transform.position);
            }
            
            var charge = col.transform.GetComponent<Charge>();
            if (charge != null)
            {
                var grenadeInstance = charge as GrenadeChage;
                var rocketInstance = charge as Rocket;
                if (grenadeInstance != null || rocketInstance != null)
                {
                    if(!(grenadeInstance is ClasterGrenade))
                        charge.Explode();
                }
                
            }
        }
        
        // The physics push reaches three times the damage radius, e.g. radius 2 reaches 6.
        float forceDist = radius*3f;
        
        foreach (var col in Physics.OverlapSphere(transform.position, forceDist, Helper.GetLayerMask(LayerEnum.Ragdoll, LayerEnum.Trash, LayerEnum.Interactive)))
        {
            if (col.rigidbody != null)
            {
                col.rigidbody.AddExplosionForce(10f, transform.position, forceDist, 0f, ForceMode.Impulse);
                
                if (Owner.IsLocal)
                    Achievements.Increment("ACHIEVEMENT_ID_PLACEHOLDER", 1, 1000); 
            }
            
            if (Helper.IsOnLayer(col.gameObject, LayerEnum.Interactive))
            {
                WeakCliff cliff = col.GetComponent<WeakCliff>();
                
                if (cliff != null)
                {
                    cliff.TakeDamage();
                }
            }   
        }
        
        if (rigidbody != null)
        {
            rigidbody.velocity = Vector3.zero;
            rigidbody.isKinematic = true;
            rigidbody.useGravity = false;
        }
        
        StartCoroutine(Disable());
    }
    
}
