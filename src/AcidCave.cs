/*
 * Runs an acid-rain trap: players standing on a button charge a meter, a full meter starts rain
 * that damages everyone inside a box, and leaving the button drains the meter until the rain
 * stops. The button's collision event fills playersOnButton, and Service reads that list on each
 * call to drive the meter, the button and alarm animations, the sounds, particle emission and
 * damage. Awake must run first, since it hooks the button event and creates both looping audio
 * sources.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
public class AcidCave : Level
{
	public ButtonBehaviour button;

	public Animation[] alarms;

	public Voidzone damageZone;

	public ParticleSystem[] rain;

	public Renderer greenBG;

	public Renderer greenProgress;

	public AudioClip buzzer;

	private AudioClip pushSound;

	private AudioSource rainSound;

	private AudioSource progressSound;

	/// <summary>
	/// Button state from the previous Service call, so the push and pull animations play only when
	/// the state flips.
	/// </summary>
	private bool prewStatus;

	/// <summary>
	/// Damage timer; once it passes zero a tick is dealt and one second is subtracted, and the
	/// value carries over between rain periods.
	/// </summary>
	private float damageTime;

	/// <summary>
	/// Meter fill in seconds, clamped to 0..3: it rises while anyone is on the button and falls at
	/// the same rate otherwise.
	/// </summary>
	private float buttonDuration;

	private bool buttonPushed;

	private bool activeRain;

	private List<AvatarBase> playersOnButton = new List<AvatarBase>();

	public bool isButtonPressed
	{
		get
		{
			return this.playersOnButton.Count > 0;
		}
	}

	public override void OnDrawGizmos()
	{
		base.OnDrawGizmos();
		Gizmos.color = Color.red;
		Gizmos.DrawWireCube(base.transform.position + this.damageZone.center, this.damageZone.size);
	}

	public override void Awake()
	{
		base.Awake();
		this.button.onCollision += new Action<bool, GameObject>(this.OnButtonPushed);
		// The material is shared, so its tint alpha is reset here and the level starts with the
		// green overlay hidden; Service fades it afterwards.
		Color color = this.greenBG.sharedMaterial.GetColor("_color");
		color.a = 0f;
		this.greenBG.sharedMaterial.SetColor("_color", color);
		ParticleSystem[] rainSystems = this.rain;
		for (int i = 0; i < rainSystems.Length; i++)
		{
			ParticleSystem particleSystem = rainSystems[i];
			particleSystem.enableEmission = false;
		}
		this.pushSound = Loader.GetSound("pushbutton");
		this.rainSound = base.gameObject.AddComponent<AudioSource>();
		this.rainSound.clip = Loader.GetSound("acidrain");
		this.rainSound.volume = 0.8f;
		this.progressSound = base.gameObject.AddComponent<AudioSource>();
		this.progressSound.clip = Loader.GetSound("acid_pump");
		this.progressSound.volume = 0.5f;
		// Both sources loop, so Service starts and stops them rather than replaying clips.
		this.rainSound.loop = (this.progressSound.loop = true);
	}

	public override void Service()
	{
		base.Service();
		// Rebuilds the list without destroyed avatars and those whose player is missing or dead,
		// so a player who dies on the button releases it.
		this.playersOnButton = new List<AvatarBase>(from o in this.playersOnButton
		where o != null && o.Player != null && o.Player.Alive
		select o);
		if (this.prewStatus != this.isButtonPressed)
		{
			this.prewStatus = this.isButtonPressed;
			this.button.animaButton.Play((!this.prewStatus) ? "pull" : "push");
			// The push sound plays only when the local player's own avatar is among those on the
			// button.
			if (this.playersOnButton.Contains(Client.Instance.Player.AttachedAvatar))
			{
				EffectManager.PlaySoundNormal(Camera.main.gameObject, this.pushSound, 0.7f);
			}
		}
		if (this.isButtonPressed)
		{
			this.buttonDuration += Time.deltaTime;
			// The pump sound runs only while the meter is still filling and the sound option is
			// on.
			if (this.buttonDuration < 3f && !this.progressSound.isPlaying && Options.Sound)
			{
				this.progressSound.Play();
			}
		}
		else
		{
			this.buttonDuration -= Time.deltaTime;
			if (this.progressSound.isPlaying)
			{
				this.progressSound.Stop();
			}
		}
		// Clamp returns the exact bound, which lets the equality tests below hit 3 and 0.
		this.buttonDuration = Mathf.Clamp(this.buttonDuration, 0f, 3f);
		// Shader phase runs from 1 when empty to 0 when full; at 1.5 seconds it is 0.5.
		this.greenProgress.sharedMaterial.SetFloat("_phase", 1f - this.buttonDuration / 3f);
		// Full meter: rain emission and sound run, while the alarms and buzzer fire only on the
		// first call after activeRain was false.
		if (this.buttonDuration == 3f)
		{
			if (this.progressSound.isPlaying)
			{
				this.progressSound.Stop();
			}
			if (!this.activeRain)
			{
				this.activeRain = true;
				EffectManager.PlaySoundNormal(Camera.main.gameObject, this.buzzer, 0.5f);
				Animation[] alarmAnimations = this.alarms;
				for (int i = 0; i < alarmAnimations.Length; i++)
				{
					Animation animation = alarmAnimations[i];
					animation.Play("push");
				}
			}
			ParticleSystem[] rainSystems = this.rain;
			for (int j = 0; j < rainSystems.Length; j++)
			{
				ParticleSystem particleSystem = rainSystems[j];
				particleSystem.enableEmission = true;
			}
			if (!this.rainSound.isPlaying && Options.Sound)
			{
				this.rainSound.Play();
			}
		}
		// Rain stops only once the meter has fully drained, so after holding 3 seconds and letting
		// go it keeps raining for 3 more seconds.
		if (this.buttonDuration == 0f && this.activeRain)
		{
			this.activeRain = false;
			ParticleSystem[] rainSystems = this.rain;
			for (int k = 0; k < rainSystems.Length; k++)
			{
				ParticleSystem particleSystem = rainSystems[k];
				particleSystem.enableEmission = false;
			}
			Animation[] alarmAnimations = this.alarms;
			for (int l = 0; l < alarmAnimations.Length; l++)
			{
				Animation animation = alarmAnimations[l];
				animation.Play("pull");
			}
			if (this.rainSound.isPlaying)
			{
				this.rainSound.Stop();
			}
		}
		if (this.activeRain)
		{
			// Starting from 0, the first call pushes the timer above zero and deals damage at
			// once; each tick then subtracts 1, so a tick follows about every second, each dealing
			// 10 damage to every player whose position is in the zone.
			this.damageTime += Time.deltaTime;
			if (this.damageTime > 0f)
			{
				this.damageTime -= 1f;
				foreach (BasePlayer player in Client.Instance.Players)
				{
					if (this.IsInVoidzone(player.Position))
					{
						player.TakeDamage(player, 10f, BattleDamageTypeEnum.HandGrenade, false, Vector3.zero);
					}
				}
			}
		}
		Color color = this.greenBG.sharedMaterial.GetColor("_color");
		// Alpha eases toward 0.3 during rain and toward 0 otherwise, closing a share of 3 times
		// deltaTime of the gap per call.
		color.a = Mathf.Lerp(color.a, (!this.activeRain) ? 0f : 0.3f, Time.deltaTime * 3f);
		this.greenBG.sharedMaterial.SetColor("_color", color);
	}

	public bool IsInVoidzone(Vector3 position)
	{
		// Tests x and y against a box of damageZone.size centred on damageZone.center, edges
		// included, ignoring z; with size (4, 2) at the origin, (2, 1) is inside and (2.1, 0) is
		// not.
		Vector3 offset = position - this.damageZone.center;
		return Mathf.Abs(offset.x) <= this.damageZone.size.x * 0.5f && Mathf.Abs(offset.y) <= this.damageZone.size.y * 0.5f;
	}

	private void OnButtonPushed(bool status, GameObject obj)
	{
		// Only objects on the player layer count; status true adds the avatar, false removes it.
		if (Helper.IsOnLayer(obj, LayerEnum.Player))
		{
			AvatarBase avatar = obj.GetComponent<AvatarBase>();
			if (status)
			{
				this.playersOnButton.AddNewOnly(avatar);
			}
			else
			{
				this.playersOnButton.Remove(avatar);
			}
		}
	}
}
