/*
 * A projector decal that, on enable, gets a random spin and the level's mask textures. Each frame
 * it grows from startSize toward endSize and fades out over the last shadeDuration seconds of its
 * lifetime, then deactivates itself.
 */
using System;
using UnityEngine;

public class ProjectorBehaviour : MonoBehaviour
{
	public Transform FixScaleParent { get; set; }
	
	private void OnEnable()
	{
		base.transform.localRotation = Quaternion.Euler(new Vector3(0f, 0f, UnityEngine.Random.value * 360f));
		this.currentSize = this.startSize;
		this.currentTime = this.lifetime;
		if (Level.Instance != null)
		{
			// Writes to the shared material, so every object using it sees the level textures.
			base.renderer.sharedMaterial.SetTexture("_cut_mask", Level.Instance.MaskTexture);
			base.renderer.sharedMaterial.SetTexture("_shadow_mask", Level.Instance.ShadowTexture);
			base.renderer.sharedMaterial.SetVector("_transform_cut", Level.Instance.MaskVector);
		}
	}
	
	private void Update()
	{
		// The lerp rate scales with endSize, so larger targets are approached faster.
		this.currentSize = GUIPlus.Lerp(this.currentSize, this.endSize, Time.deltaTime * this.endSize * 3f);
		Vector3 vector = Vector3.one * this.currentSize;
		if (this.FixScaleParent != null)
		{
			// Divides by the parent's x scale to cancel it, and keeps the decal facing world
			// forward.
			vector /= this.FixScaleParent.localScale.x;
			base.transform.forward = Vector3.forward;
		}
		Helper.UpdateLocalScale(base.transform, vector);
		this.currentTime -= Time.deltaTime;
		// Alpha is remaining time over shadeDuration, clamped to 0..1. With lifetime 3 and
		// shadeDuration 1, it stays opaque for 2 seconds, then fades.
		float a = Mathf.Clamp01(this.currentTime / this.shadeDuration);
		Color color = base.renderer.material.color;
		color.a = a;
		base.renderer.material.color = color;
		if (this.currentTime < 0f)
		{
			// Deactivating lets OnEnable reset size and time on reuse.
			base.gameObject.SetActive(false);
		}
	}

	public float startSize;

	public float endSize;

	public float shadeDuration;

	public float lifetime;

	private float currentTime;

	private float currentSize;
}
