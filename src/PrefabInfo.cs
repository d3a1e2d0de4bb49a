/*
 * Collects a character prefab's references: animation, gear effects, skinned renderers, ragdoll
 * bones, jetpacks, respawn effect and a renderer list.
 */
using UnityEngine;
using System.Collections.Generic;

public class PrefabInfo : MonoBehaviour
{
    public Animation Animator;

    public EffectHolder GearsEffectInfo;

    public SkinnedMeshRenderer[] BodySkinRenderers;

	public BodyRagdoll[] Ragdolls;
	public Jetpack[] Jetpacks;

    public GameObject RespawnEffect;

    public List<RendererInfo> BodyRenderers;
}

[System.Serializable]
public class RendererInfo
{
    [HideInInspector]
	public string Name;
    public Renderer Renderer { get; set; }
    public Material Material { get; set; }

    /// <summary>
    /// Name is built from the renderer's object name and the material name, so both arguments must
    /// be non-null.
    /// </summary>
    public RendererInfo(Renderer rend, Material mat)
    {
        Renderer = rend;
        Material = mat;
		Name = Renderer.gameObject.name + " " + mat.name;
    }
}
