/*
 * Base weapon prefab that, at Awake, records each renderer under it with its shared material. It
 * also holds fire sounds and the wall and player hit effect prefabs.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public abstract class WeaponPrefabInfo : MonoBehaviour
{
	public List<WeaponPrefabInfo.RendererSettings> Renderers { get; set; }

	public AudioClip[] FireSounds;

	public GameObject WallEffectPrefab;

	public GameObject PlayerEffectPrefab;

	protected virtual void Awake()
	{
		this.Renderers = new List<WeaponPrefabInfo.RendererSettings>(from o in base.transform.GetComponentsInChildren<Renderer>()
		select new WeaponPrefabInfo.RendererSettings
		{
			Renderer = o,
			Material = o.sharedMaterial
		});
		// Also adds this object's own renderer; Awake expects that renderer to exist.
		this.Renderers.Add(new WeaponPrefabInfo.RendererSettings
		{
			Renderer = base.renderer,
			Material = base.renderer.sharedMaterial
		});
	}

	protected virtual void Update()
	{
	}

	/// <summary>
	/// Pairs a renderer with the shared material it had when recorded.
	/// </summary>
	public class RendererSettings
	{
		public Renderer Renderer { get; set; }
		
		public Material Material { get; set; }
	}
}
