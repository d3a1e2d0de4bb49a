/*
 * Tracks a cliff's durability. It starts at 5 and is restored to 5 by Repair, and each TakeDamage
 * removes one point down to 0; Progress reports the remaining fraction.
 */
using System;
using UnityEngine;

public class WeakCliff : MonoBehaviour
{
	public float Progress
	{
		get
		{
			// Two hits leave 3 of 5, giving 0.6.
			return Mathf.Clamp01(this.currentDurability / this.startDurability);
		}
	}
	
	private void Awake()
	{
		this.Repair();
	}
	
	private void Update()
	{
	}
	
	public void Repair()
	{
		this.currentDurability = this.startDurability;
	}
	
	public void TakeDamage()
	{
		this.currentDurability = Mathf.Clamp(this.currentDurability - 1f, 0f, this.startDurability);
	}
	
	private float currentDurability;
	
	private float startDurability = 5f;
}
