/*
 * Moves a pooled bullet each frame under gravity and drag, sweeps a raycast over its recent path,
 * and decides for each hit whether to ricochet, damage, pierce or stop. Set seeds the path history
 * that Update appends to. Update relies on Charge.Update running first for flight time and the
 * trail. A stopping hit goes to Charge.Stop, whose fade-out later frees the bullet for reuse.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using UnityEngine;
using UniLinq = System.Linq.Enumerable;

public class Bullet : Charge
{
    /// <summary>
    /// Recent positions, oldest first, capped at ten; the raycast starts from one of these rather
    /// than from the current position.
    /// </summary>
    List<Vector3> positions;

    /// <summary>
    /// чтобы не наносили урон избранные персонажи дважды за выстрел
    /// </summary>
    List<AvatarBase> hittedPlayers;




    public Bullet()
    {

    }

    /// <summary>
    /// Must run before the first Update: pooled bullets are reused, so the path restarts at the
    /// start point and the per-shot victim list is emptied.
    /// </summary>
    public override void  Set( Vector3 position, Vector3 direction, Gun gun, BasePlayer owner, GunPrefabInfo info)
    {

        base.Set(position, direction, gun, owner, info);

        positions = new List<Vector3>();
        positions.Add(position);
        hittedPlayers = new List<AvatarBase>();
    }

    public override void Update()
    {
        
        base.Update();

        if (!visible)
            return;

        if (Owner == null || Owner.AttachedAvatar == null)
            return;
        
        
        // Mass acts as the gravity strength, then Lerp bleeds off speed: at 60 fps each frame
        // keeps about 99.6 percent of the velocity.
        Velocity += Vector3.down*Mass*Time.deltaTime;
        
        Velocity = Vector3.Lerp(Velocity, Vector3.zero, Time.deltaTime*0.25f);
        
        
        transform.rotation = Quaternion.LookRotation(Velocity.normalized, Vector3.up);
        

        Vector3 delta = Velocity * Time.deltaTime;
        
        // Casting from an older sample makes the ray overlap the last frames' segments, so a thin
        // target is still caught; hittedPlayers keeps that overlap from damaging one avatar twice.
        Vector3 cur = GetPrewPosition();
        
        Vector3 next = transform.position + delta;
        
        Vector3 dir = next - cur;
        
        
        Debug.DrawLine(cur, next, Color.red);
        
        bool hitted = false;
        Vector3 hittedPoint = Vector3.zero;
        
        // A ricocheting level hit does not end the walk, so farther hits on the old line are still
        // handled this frame.
        foreach(RaycastHit hitInfo in Physics.RaycastAll(cur, dir.normalized, dir.magnitude, Helper.GetLayerMask(LayerEnum.Level, LayerEnum.Player, LayerEnum.Ragdoll, LayerEnum.Trash)).OrderBy(h => h.distance))
        {
            if( Helper.IsOnLayer(hitInfo.transform.gameObject, LayerEnum.Level) )
            {
                if (! IsRicochet(hitInfo, delta))
                {
                    EffectManager.SpawnWallHit(hitInfo.point, hitInfo.normal, info.WallEffectPrefab);
                    
                    hitted = true; 
                    hittedPoint = hitInfo.point;
                }
            }
            else
            if( Helper.IsOnLayer(hitInfo.transform.gameObject, LayerEnum.Player) )
            {
                bool hittedMyself = false;
                
                if (Owner != null && Owner.AttachedAvatar != null && Owner.AttachedAvatar.gameObject == hitInfo.transform.gameObject)
                    hittedMyself = true;
                
                
                
                if (!hittedMyself)
                {
                    AvatarBase victim = hitInfo.transform.GetComponent<AvatarBase>();
                    
                    if (victim != null && !hittedPlayers.Contains(victim) && victim.Player.CanHitBy(Owner))
                    {   
                        var mode = (BattleDamageTypeEnum)this.gun.MeshType;
                        
                        // A headshot needs the hit point within HeadColliderRadius of the avatar's
                        // top point and is never counted for bot shooters.
                        var isHeadshot = Vector3.Distance(hitInfo.point, victim.TopColliderPoint) < victim.HeadColliderRadius && !Owner.IsBot;
                        
                        this.InflictDamage(victim, mode, isHeadshot, Velocity.normalized);
                        
                        EffectManager.SpawnFleshHit(hitInfo.point + Velocity.normalized*0.3f, Velocity.normalized, info.PlayerEffectPrefab);
                        
                        
                        
                        hittedPlayers.Add(victim);
                        
                        
                        // A sniper bullet hitting a zombie in zombie mode deals damage but keeps
                        // flying, so it can pass through several zombies.
                        if (NpcManager.Instance != null && NpcManager.Instance.NpcMode is ZombieMode && victim is ZombieAvatar && gun.MeshType == Gun.MechEnum.Sniper)
                        {}
                        else
                        {
                            hitted = true;
                            hittedPoint = hitInfo.point;
                        }
                    }
                    
                    // Training dolls are checked only while a tutorial runs; a doll hit stops the
                    // bullet.
                    if (GUIManager.Instance.Tutorial.State != TutorialMain.StateEnum.None)
                    {
                        TrainingDoll doll = hitInfo.transform.GetComponent<TrainingDoll>();
                        
                        if (doll != null)
                        {
                            doll.TakeDamage(Damage, gun.MeshType, Velocity.normalized);
                            
                            EffectManager.SpawnRicochet(hitInfo.point, info.RicochetEffectPrefab);
                            
                            hitted = true;
                            hittedPoint = hitInfo.point;
                        }
                    }
                }
            }
            else
            {
                // Ragdoll and trash hits only push the body and spawn an effect; they never stop
                // the bullet.
                SpawnHitEffect(hitInfo);
            }
            
            if (hitted)
                break;
        }
    
        // Hits are walked nearest first and the walk ends at the first one that stops the
        // bullet, so the stop point is the nearest stopping hit.
        if (hitted)
        {
            this.Stop(hittedPoint);
        }
        else
        {
            transform.position += delta;
            
            positions.Add(transform.position);   
        }
        
        if (positions.Count > 10)
            positions.RemoveAt(0);
            
    }
    
    
    /// <summary>
    /// Returns the third newest sample once there are three or more, e.g. for [p0,p1,p2,p3] it
    /// returns p1; with one or two samples it returns the newest.
    /// </summary>
    Vector3 GetPrewPosition()
    {
        if (positions.Count > 2)
        {
            return positions[positions.Count-3];
        }
        else
        {
            return positions.Last();
        }

    }

}
