/*
 * Sets up a gun prefab: hides its flare renderers at start and records every other renderer with
 * its shared material, replacing the base class's renderer list.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class GunPrefabInfo : WeaponPrefabInfo
{
	public int BulletId;

	public Transform LaserRay;

	public GameObject RicochetEffectPrefab;

	public Renderer[] flares;

	public Vector2 barrel;

	protected override void Awake()
	{
		if (this.flares != null)
		{
			foreach (Renderer renderer in this.flares)
			{
				renderer.enabled = false;
			}
		}
		else
		{
			// The empty array keeps the Contains filter below working when no flares are assigned.
			this.flares = new Renderer[0];
		}
		// Base Awake is not called; this method builds the list itself.
		this.Renderers = new List<WeaponPrefabInfo.RendererSettings>();
		Renderer[] componentsInChildren = base.transform.GetComponentsInChildren<Renderer>();
		if (componentsInChildren != null && componentsInChildren.Length > 0)
		{
			// Flares are left out of the recorded renderers.
			this.Renderers.AddRange(from o in componentsInChildren.Where((Renderer o) => !this.flares.Contains(o))
			select new WeaponPrefabInfo.RendererSettings
			{
				Renderer = o,
				Material = o.sharedMaterial
			});
		}
		// Added only when this object itself has a renderer.
		if (base.renderer != null)
		{
			this.Renderers.Add(new WeaponPrefabInfo.RendererSettings
			{
				Renderer = base.renderer,
				Material = base.renderer.sharedMaterial
			});
		}
	}

	protected override void Update()
	{
		base.Update();
	}
}
