/*
 * Drives a breakable cliff: crack visuals follow cliff damage, and a fully broken cliff pauses
 * updates until SpecialEvent 1 plays the falling stone. The crack then heals over time and
 * SpecialEvent 2 repairs the cliff. Only the master client sends these events, so each stage waits
 * for them to arrive.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
public class Mountains : Level
{
	public WeakCliff cliff;

	public Renderer cliffRenderer;

	public Animation stoneAnimator;

	private float crackProgress;

	private float crackProgressActual;

	private bool isBroken;

	private bool pause;

	private AudioSource sound;

	public override void Awake()
	{
		base.Awake();
	}

	public override void Service()
	{
		base.Service();
	}

	private void Update()
	{
		if (this.pause)
		{
			return;
		}
		if (this.isBroken)
		{
			// Healing at 0.03 per second takes about 33 seconds to go from 1 to 0.
			this.crackProgress = Mathf.Clamp01(this.crackProgress - Time.deltaTime * 0.03f);
			if (this.crackProgress == 0f)
			{
				this.pause = true;
				this.isBroken = false;
				if (Client.Instance.Player.IsMasterClient)
				{
					Client.Instance.SendSpecialEvent(2);
				}
			}
		}
		else
		{
			if (this.cliff.Progress == 0f)
			{
				this.pause = true;
				this.isBroken = true;
				if (Client.Instance.Player.IsMasterClient)
				{
					Client.Instance.SendSpecialEvent(1);
				}
			}
			// The crack grows as cliff Progress falls; on the frame Progress reaches 0 it is set
			// to 1, the start of the healing.
			this.crackProgress = 1f - this.cliff.Progress;
		}
		this.crackProgressActual = Mathf.Lerp(this.crackProgressActual, this.crackProgress, Time.deltaTime * 3f);
		// Renderer.material gives this renderer its own material copy, so the crack value does not
		// reach other renderers.
		this.cliffRenderer.material.SetFloat("_progress", this.crackProgressActual);
	}

	public override void SpecialEvent(int id)
	{
		this.pause = false;
		if (id == 1)
		{
			base.StartCoroutine(this.StartEvent());
		}
		if (id == 2)
		{
			this.ReloadEvent();
		}
	}

	private IEnumerator StartEvent()
	{
		this.stoneAnimator.Play("stone_go");
		EffectManager.PlaySoundNormal(Camera.main.gameObject, Loader.GetSound("bwong"), 5f);
		yield return new WaitForSeconds(1f);
		EffectManager.PlaySoundNormal(Camera.main.gameObject, Loader.GetSound("rockcrack3"), 5f);
		yield break;
	}

	private void ReloadEvent()
	{
		this.cliff.Repair();
		this.stoneAnimator.Play("stone_reload");
	}
}
