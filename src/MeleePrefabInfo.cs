/*
 * Melee weapon prefab that shows a swipe effect for a set duration, driving its shader progress
 * from 0 to 1 as the remaining time runs down.
 */
using UnityEngine;

public class MeleePrefabInfo : WeaponPrefabInfo
{
	public GameObject SwipePrefab;
	
	public GameObject EffectInstance { get; set; }

	private float durationTime;

	private float durationProgress;

	private Renderer effect;

	/// <summary>
	/// Resets the remaining time to the full duration, which restarts the swipe.
	/// </summary>
	public void SetDuration(float duration)
	{
		this.durationTime = duration;
		this.durationProgress = duration;
	}

	protected override void Awake()
	{
		base.Awake();
	}

	protected override void Update()
	{
		base.Update();
		// This is the fraction of time left. A duration of 0.4 with 0.1 left gives 0.25, so shader
		// progress is 0.75.
		float num = Mathf.Clamp01(this.durationProgress / this.durationTime);
		if (this.EffectInstance != null && this.effect == null)
		{
			// Looks up the child named swipe once, after EffectInstance is assigned.
			this.effect = this.EffectInstance.transform.FindChild("swipe").renderer;
		}
		if (this.effect != null)
		{
			// Visible only while some, but not all, of the time remains.
			this.effect.enabled = (num > 0f && num < 1f);
			this.durationProgress -= Time.deltaTime;
			this.effect.material.SetFloat("_progress", 1f - num);
		}
	}
}
