/*
 * A rocket projectile. Set starts its sound and a short position history. Update advances it by
 * velocity, raycasts against level and players from an older history point to the new position,
 * and explodes on a non-owner hit. Detonate sets the rocket up from a gun and explodes it at once
 * at a given point.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class Rocket : Charge
{
	protected override void Awake()
	{
		base.Awake();
	}
	
	public override void Set(Vector3 position, Vector3 direction, Gun gun, BasePlayer owner, GunPrefabInfo info)
	{
		base.Set(position, direction, gun, owner, info);
		base.audio.Play();
		this.positions = new List<Vector3>();
		this.positions.Add(position);
	}
	
	public void Detonate(Vector3 position, Gun gun, BasePlayer owner, GunPrefabInfo info)
	{
		// The gun's Custom value is used as the blast radius.
		this.radius = (float)gun.Custom;
		this.Damage = gun.Damage;
		this.Owner = owner;
		this.info = info;
		this.gun = gun;
		this.exploded = false;
		this.Visible = false;
		base.transform.localPosition = position;
		base.transform.localScale = Vector3.one;
		this.Explode();
	}
	
	protected override void Explode()
	{
		// A failure inside the base explosion is logged, and the rocket is then disabled through
		// the Disable coroutine.
		try
		{
			if (base.audio != null)
			{
				base.audio.Stop();
			}
			base.Explode();
		}
		catch (Exception e)
		{
			Debug.LogException(e);
			base.StartCoroutine(this.Disable());
		}
	}
	
	public override void Update()
	{
		base.Update();
		if (!this.visible)
		{
			return;
		}
		if (this.Owner == null || this.Owner.AttachedAvatar == null)
		{
			return;
		}
		// The ray covers the path from an earlier recorded point to the next position, which is
		// longer than a single frame step.
		Vector3 a = this.Velocity * Time.deltaTime;
		Vector3 prewPosition = this.GetPrewPosition();
		Vector3 b = base.transform.position + a;
		Vector3 vector = b - prewPosition;
		RaycastHit[] array = Physics.RaycastAll(prewPosition, vector.normalized, vector.magnitude, Helper.GetLayerMask(new LayerEnum[]
		{
			LayerEnum.Level,
			LayerEnum.Player
		}));
		// Hits are processed nearest first; a ricochet ends this frame's update.
		foreach (RaycastHit raycastHit in array.OrderBy(h => h.distance))
		{
			if (base.IsRicochet(raycastHit, a))
			{
				return;
			}
			// The owner's own avatar is skipped. Any other hit moves the rocket to the hit point,
			// but a player that cannot be hit by the owner does not trigger the explosion.
			if (raycastHit.transform.gameObject != this.Owner.AttachedAvatar.gameObject)
			{
				base.transform.position = raycastHit.point;
				AvatarBase component = raycastHit.transform.GetComponent<AvatarBase>();
				if (component == null || component.Player.CanHitBy(this.Owner))
				{
					this.Explode();
				}
			}
		}
		base.transform.position += a;
		this.positions.Add(base.transform.position);
		// The history keeps only the last 10 positions.
		if (this.positions.Count > 10)
		{
			this.positions.RemoveAt(0);
		}
	}
	
	/// <summary>
	/// Returns the third-newest position when more than two are stored, else the newest: for
	/// [a,b,c,d] it returns b.
	/// </summary>
	private Vector3 GetPrewPosition()
	{
		if (this.positions.Count > 2)
		{
			return this.positions[this.positions.Count - 3];
		}
		return this.positions.Last<Vector3>();
	}

	private List<Vector3> positions;
}
