/*
 * Represents one networked participant in a match, rebuilding its avatar and stats from the
 * player's custom properties. Service is the per-tick driver: EquipSkin first brings skin, gun and
 * team in line with the properties and creates the avatar if needed. UpdateStatuses then counts
 * down timed statuses and syncs currentEffects with the "Effects" property, and UpdateProperties
 * refreshes the counters. Service also fires a pending melee hit and resets the kill series.
 * Network callbacks for position, shots, grenades, respawn and death drive the avatar, while kill
 * and assist counts are written back to properties only on the client whose NpcManager is local,
 * and only for bots. GetStats snapshots the per-battle counters and then clears them.
 */
using UnityEngine;
using System.Collections.Generic;
using ExitGames.Client.Photon;
using System.Linq;
using ExitGames.Client.Photon.LoadBalancing;

public class GamePlayer : BasePlayer
{
	#region PrivateField
	/// <summary>
	/// Root object of the skin; once the avatar's object is destroyed this compares equal to null,
	/// so the next EquipSkin rebuilds skin and avatar.
	/// </summary>
	private GameObject PlayerGo;
	/// <summary>
	/// Pending melee hit created by ShootRecive; Service fires it once its ShootTime has passed and
	/// then drops it.
	/// </summary>
	private ShootInfo delayedShoot;

	/// <summary>
	/// Starts far in the past so the 5-second window in Service counts as already expired.
	/// </summary>
	private float prevKillTime = -100.00f;
	/// <summary>
	/// Kills in the current series; CalcKillStat clamps it to 1..9, and Service zeroes it 5 seconds
	/// after the last kill.
	/// </summary>
	protected int killSerial;
	
	/// <summary>
	/// Last team applied by EquipSkin; starting at -1 makes the first team value other than -1
	/// count as a change.
	/// </summary>
	private int prewTeam = -1;
		
	/// <summary>
	/// Rolling window of 20 moving position samples. If the summed |vel.x| exceeds 100, meaning an
	/// average above 5 units per second, ReportSpeedHack grows by one.
	/// </summary>
	private int count = 0;
	private float sum = 0;
	
	/// <summary>
	/// Effects shown on the avatar, kept in line with the "Effects" custom property by
	/// UpdateStatuses.
	/// </summary>
	protected List<UsableItem.TypeEnum> currentEffects;
	
	protected Customizator skin;
	#endregion
		
	/// <summary>
	/// Best killSerial since the last GetStats, so it never exceeds 9.
	/// </summary>
	public int maxKillStreak;
	
	#region Constructor
	/// <summary>
	/// Counters start at zero. DieTime starts at float.MinValue so it reads as long before any real
	/// death.
	/// </summary>
	protected internal GamePlayer(string name, int actorID, bool isLocal, Hashtable actorProperties) : base(name, actorID, isLocal, actorProperties)
	{
		this.statusesTime = new Dictionary<UsableItem.TypeEnum, float[]>();
		this.currentEffects = new List<UsableItem.TypeEnum>();
		this.Frags = new ProtectionVariables(0);
		this.Deaths = new ProtectionVariables(0);
		this.Assists = new ProtectionVariables(0);
		this.Headshots = new ProtectionVariables(0);
		this.MaxArmor = new ProtectionVariables(0);
		this.MaxHealth = new ProtectionVariables(0);
		this.DieTime = float.MinValue;
	}
	#endregion
	
	#region Property
	/// <summary>
	/// Used by TakeDamage as the base when NoArmor damage is treated as a percentage.
	/// </summary>
	public override int TotalDurability
	{
		get
		{
			return this.MaxArmor.Value + this.MaxHealth.Value;
		}
	}

	/// <summary>
	/// Reads the MedKit flag from currentEffects, which follows the property on the next tick.
	/// Setting true starts a 3-second MedKit status; setting false gives it 0 seconds, so it
	/// expires on the next UpdateStatuses.
	/// </summary>
	public override bool Invulnerable
	{
		get
		{
			return this.IsHaveGearsEffect(UsableItem.TypeEnum.MedKit);
		}
		set
		{
			this.EnableStatus(UsableItem.TypeEnum.MedKit, value ? 3f : 0f);
		}
	}
	
	public float DieTime { get; private set; }

	public bool RespawnInProgress { get; set;}
	
	public int ReportSpeedHack { get; private set; }
	
	/// <summary>
	/// Bots report false even on the hosting client, so local-only branches such as the spawn
	/// MedKit or skipping SendDamage apply only to the human player.
	/// </summary>
	public bool IsLocal
	{
		get
		{
			if (IsBot)
			{
				return false;
			}
			
			return base.IsLocal;
		}
	}

	public ProtectionVariables MaxArmor { get; private set; }

	public ProtectionVariables MaxHealth { get; private set; }

	public ProtectionVariables Frags { get; private set; }
	
	public ProtectionVariables Deaths { get; private set; }

	public ProtectionVariables Assists { get; private set; }

	public ProtectionVariables Headshots { get; private set; }
	#endregion
	
	
	#region Methods
	public override bool IsHaveGearsEffect(UsableItem.TypeEnum type)
	{
		return this.currentEffects.Contains(type);
	}

	/// <summary>
	/// Returns true as soon as one listed type is active; an empty list gives false.
	/// </summary>
	public override bool IsHaveGearsEffectAny(params UsableItem.TypeEnum[] types)
	{
		foreach (UsableItem.TypeEnum item in types)
		{
			if (this.currentEffects.Contains(item))
			{
				return true;
			}
		}
		return false;
	}
	
	/// <summary>
	/// Frags, deaths and assists come from properties every tick. Headshots are kept only locally
	/// and are not refreshed here.
	/// </summary>
	public void UpdateProperties()
	{
		int frag = this.GetCustomProperty<int>("Frags");
		int death = this.GetCustomProperty<int>("Deaths");
        
		this.Frags.Value = frag;
		this.Deaths.Value = death;
		this.Assists.Value = this.GetCustomProperty<int>("Assists");
	}
	
	public void UnequipSkin()
	{
		this.skin.UnequipSkin();
	}
	
	public void EquipSkin(GameObject prefab)
	{
		this.skin.EquipSkinItem(prefab);
	}

	/// <summary>
	/// Compares each slot and the gun with the "Head", "Body", "Legs" and "Gun" properties and only
	/// re-equips what differs, so calling it every tick is cheap when nothing changed.
	/// </summary>
	public void EquipSkin()
	{
        string headKey = this.GetCustomProperty<string>("Head");
        string bodyKey = this.GetCustomProperty<string>("Body");
        string legsKey = this.GetCustomProperty<string>("Legs");
        string gunKey = this.GetCustomProperty<string>("Gun");
				
		// First call, or the avatar was destroyed: build a fresh skin from the property keys and
		// attach a new AvatarBase to it.
		if (this.PlayerGo == null || this.skin == null)
		{
            this.skin = Customizator.CreateSkin();
			this.skin.EquipNewItem(StuffManager.Instance.Armors.FirstOrDefault(i => i.Key == headKey), this.IsLocal);
			this.skin.EquipNewItem(StuffManager.Instance.Armors.FirstOrDefault(i => i.Key == bodyKey), this.IsLocal);
			this.skin.EquipNewItem(StuffManager.Instance.Armors.FirstOrDefault(i => i.Key == legsKey), this.IsLocal);
			this.skin.EquipGun(StuffManager.Instance.Guns.FirstOrDefault(g => g.Key == gunKey));
						
			this.UpdateDurability();
			
			PlayerGo = this.skin.gameObject;
			this.PlayerGo.name = "Player_" + this.ID.ToString();
			this.AttachedAvatar = this.PlayerGo.AddComponent<AvatarBase>();
			this.AttachedAvatar.Player = this;
			this.AttachedAvatar.head = this.skin.Head;
			this.AttachedAvatar.ChangeGun(this.skin.gunInstance, this.skin.Gun);
			// The avatar stays hidden until SetPositionParameters receives its first position
			// after spawn.
			this.AttachedAvatar.Visible = false;
			this.UpdateGun();
		}

		// Slot changed: re-equip it and copy the new material onto the matching renderer (0
		// headgear, 1 body, 2 legs), then reapply effects and max durability.
		if (this.skin.FullEquip[EquipItem.SlotEnum.Headgear].Key != headKey)
		{
			this.skin.EquipNewItem(StuffManager.Instance.Armors.FirstOrDefault(i => i.Key == headKey), this.IsLocal);
			this.AttachedAvatar.PrefabInfo.BodyRenderers[0].Material = this.skin.FullEquip[EquipItem.SlotEnum.Headgear].Prefab.transform.FindChild("headgear").renderer.sharedMaterial;
			
			this.AttachedAvatar.UpdateEffect(this.currentEffects);
			this.UpdateDurability();
		}

		if (this.skin.FullEquip[EquipItem.SlotEnum.Body].Key != bodyKey)
		{
			this.skin.EquipNewItem(StuffManager.Instance.Armors.FirstOrDefault(i => i.Key == bodyKey), this.IsLocal);
			this.AttachedAvatar.PrefabInfo.BodyRenderers[1].Material = this.skin.FullEquip[EquipItem.SlotEnum.Body].Prefab.transform.FindChild("body").renderer.sharedMaterial;
			
			this.AttachedAvatar.UpdateEffect(this.currentEffects);
			this.UpdateDurability();
		}

		if (this.skin.FullEquip[EquipItem.SlotEnum.Legs].Key != legsKey)
		{
			this.skin.EquipNewItem(StuffManager.Instance.Armors.FirstOrDefault(i => i.Key == legsKey), this.IsLocal);
			this.AttachedAvatar.PrefabInfo.BodyRenderers[2].Material = this.skin.FullEquip[EquipItem.SlotEnum.Legs].Prefab.transform.FindChild("legs").renderer.sharedMaterial;
			
			this.AttachedAvatar.UpdateEffect(this.currentEffects);
			this.UpdateDurability();
		}
					
		// An empty gun key leaves the current gun as it is.
		if (gunKey != string.Empty)
        {
			if (this.skin.Gun == null || this.skin.Gun.Key != gunKey)
			{
				this.UpdateGun();
			}
        }
        
        // A missing team property reads as -1, which matches the initial prewTeam and so causes no
        // update.
        int team = this.GetCustomProperty<int>("Team", -1);

        if (this.prewTeam != team)
        {
            PlayerInterface.inst.PlayerCardManager.NeedUpdateCards = true;
			this.AttachedAvatar.UpdateEffect(this.currentEffects);
			this.prewTeam = team;
            this.PlayerTeam = (TeamEnum)team;
        }
	}
	
	/// <summary>
	/// Rounds up, so 99.2 health from the gear becomes a MaxHealth of 100.
	/// </summary>
	private void UpdateDurability()
	{
		Durability durability = this.skin.GetCurrentDurablility();
		
		this.MaxHealth.Value = Mathf.CeilToInt(durability.Health);
		this.MaxArmor.Value = Mathf.CeilToInt(durability.Armor);
	}

	/// <summary>
	/// Reads the "Gun" property again. The avatar is re-armed only when the skin actually created a
	/// gun instance.
	/// </summary>
	protected virtual void UpdateGun()
	{
		this.CurrentGun = StuffManager.Instance.Guns.FirstOrDefault(g => g.Key == this.GetCustomProperty<string>("Gun"));
		this.skin.EquipGun(this.CurrentGun);
		
		if (this.skin.gunInstance != null)
		{
			this.AttachedAvatar.ChangeGun(this.skin.gunInstance, this.skin.Gun);
			this.AttachedAvatar.UpdateEffect(this.currentEffects);
		}
	}
	
	protected override void DeleteAvatar()
	{
		if (this.AttachedAvatar != null)
		{
			Debug.Log("success DeleteAvatar " + this.Name + ":" + this.ID);

			UnityEngine.Object.Destroy(this.AttachedAvatar.gameObject);
		}
		else
		{
			Debug.Log("fail DeleteAvatar " + this.Name + ":" + this.ID);
		}
	}
	
	/// <summary>
	/// Resets the series and headshots and marks the join time as DieTime. Bots get their skin at
	/// once, while humans wait for Service. A human joining while this client runs the bots makes
	/// it resend the bot properties.
	/// </summary>
	public override void OnPlayerJoined()
	{
		Debug.Log("OnPlayerJoined " + this.Name + ":" + this.ID);
		this.killSerial = 0;
		
		this.Headshots.Value = 0;

		this.Alive = this.GetCustomProperty<bool>("Alive");
        this.IsBot = this.GetCustomProperty<bool>("IsBot");
		this.DieTime = Time.time;
		this.PlayerTeam = (TeamEnum)this.GetCustomProperty<int>("Team", (int)this.PlayerTeam);
		if (this.IsBot)
		{
	        this.EquipSkin();
		}
		
        PlayerInterface.inst.PlayerCardManager.NeedUpdateCards = true;
				
		if (!this.IsBot && NpcManager.Instance.IsLocal)
		{
			Debug.Log("SyncBotProps");
			NpcManager.Instance.SyncBotProps();
		}
	}
	
	/// <summary>
	/// Kill, death and assist counts come from properties, while streak and headshots are local.
	/// The report is added once 10 or more windows were flagged. The counters are then cleared, so
	/// a second call returns zeros for them.
	/// </summary>
	public SendInfoData GetStats()
	{
		SendInfoData result = new SendInfoData();
		
		result.player = this.Name;
		result.kills = this.GetCustomProperty<int>("Frags");
		result.deaths = this.GetCustomProperty<int>("Deaths");
		result.assists = this.GetCustomProperty<int>("Assists");
		result.killStreak = this.maxKillStreak;
		result.headshots = this.Headshots.Value;
		result.isBot = this.GetCustomProperty<bool>("IsBot");
		result.reports = new List<int>();
		result.team = this.PlayerTeam;
		if (this.ReportSpeedHack >= 10)
		{
			result.reports.Add((int)Constants.DoubleKillReportCodes.SpeedHack);
		}
		
		this.ClearBattleCounters();
		
		return result;
	}
	
	protected virtual void ClearBattleCounters()
	{
		this.maxKillStreak = 0;
		this.ReportSpeedHack = 0;
		this.Headshots.Value = 0;
	}

	public override void OnPlayerLeaved()
	{
		this.DeleteAvatar();
		this.DieTime = Time.time;
	}
	
	/// <summary>
	/// LastPosition and LastPositionSync hold the sample before the previous one, so vel spans the
	/// last two updates, for example 1.2 units over 0.2 s gives 6 per second.
	/// </summary>
	public override void SetPositionParameters(Vector2 pos, Vector2 inputVector, Vector2 fireVector, bool isGrenadeInHand, bool spawn = false)
	{
		if (!spawn)
		{
			Vector2 vel = (pos - this.LastPosition) / (Time.time - this.LastPositionSync);
			
			if (this.AttachedAvatar != null)
			{
				this.AttachedAvatar.velocityForRagdoll = vel;
			}
			
			// This guard keeps stationary samples, and a zero time span that would give an
			// infinite or NaN vel, out of the window.
			if (pos - this.LastPosition != Vector2.zero && Time.time - this.LastPositionSync > 0f)
			{
				this.sum += Mathf.Abs(vel.x);
				this.count++;
				if (this.count == 20)
				{
					if (this.sum > 100)
					{
						this.ReportSpeedHack++;
					}
					this.count = 0;
					this.sum = 0;
				}
			}
		}
		
		if (Meter.Instance != null)
		{
			Meter.Instance.AddValue("RecCoords", (int)((Time.time - LastPositionSync) * 1000));
		}
		this.LastPosition = this.Position;
		this.Position = pos;
		// Accumulates how late each sample is against a 0.1 s interval; a gap of 0.15 s adds 0.05.
		// It restarts at zero once it leaves ±0.1.
		this.deltaS += Time.time - this.PositionSync - 0.1f;
		if (this.deltaS < -0.1f || this.deltaS > 0.1f)
		{
			this.deltaS = 0;
		}
		
		// Shift the sync times before storing the new one; the next call's velocity depends on
		// this order.
		this.LastPositionSync = this.PositionSync;
		this.PositionSync = Time.time;
		
		if (this.AttachedAvatar != null)
		{
			// First position after a respawn (and every position for bots): the human's own player
			// gets 3 seconds of MedKit protection and the avatar becomes visible.
			if (!this.AttachedAvatar.positionAlreadySet || this.IsBot)
			{
				if (this.IsLocal)
				{
					this.EnableStatus(UsableItem.TypeEnum.MedKit, 3f);
				}
				if (!(this.AttachedAvatar.Visible))
				{
					this.AttachedAvatar.Visible = true;
				}
			}
					
			this.AttachedAvatar.positionAlreadySet = true;
			this.AttachedAvatar.Position = this.Position;
			this.AttachedAvatar.InputVector = inputVector;
			this.AttachedAvatar.IsGrenageInHand = isGrenadeInHand;
										
			// Smooths the aim of remote players. At 60 fps the factor is about 0.67 per frame, and
			// it snaps once deltaTime*40 reaches 1.
			if (!this.IsLocal)
			{
				this.ShootingVector = Vector2.Lerp(ShootingVector, fireVector, Time.deltaTime * 40f);
			}
		}
	}
	
	/// <summary>
	/// EquipSkin runs first so AttachedAvatar exists before UpdateStatuses refreshes effects on it.
	/// </summary>
	public override void Service()
	{
		this.EquipSkin();
		this.UpdateStatuses();
		this.UpdateProperties();
		base.Service();
		
		if (this.delayedShoot != null && this.delayedShoot.ShootTime < Time.time)
		{
			this.delayedShoot.Shoot();
			this.delayedShoot = null;
		}
		
		if (Time.timeSinceLevelLoad > this.prevKillTime + 5f)
		{
			this.killSerial = 0;
		}
	}
	
	/// <summary>
	/// Hides the avatar and clears positionAlreadySet, so the next position update reveals it and
	/// starts the spawn protection.
	/// </summary>
	public override void ReciveRespawn(Vector3 pos)
	{
		if (this.AttachedAvatar == null)
		{
			return;
		}
		
		this.AttachedAvatar.RagdollEnable(false, false);
		this.AttachedAvatar.SetLocalPosition(pos, true);

		this.LastPosition = (Vector2)pos;
		this.Position = (Vector2)pos;
		this.AttachedAvatar.Position = pos;
		this.AttachedAvatar.positionAlreadySet = false;
		this.AttachedAvatar.Visible = false;
		
		this.AttachedAvatar.ShowSpawnEffect();
						
		this.RespawnInProgress = false;
		this.Alive = true;
	}
	
	/// <summary>
	/// When killerId equals this ID, nobody gets credit and killer stays null for the death
	/// animation. Assist IDs are de-duplicated, and only GamePlayers are credited.
	/// </summary>
	public override void ReciveDie(int killerId, BattleDamageTypeEnum mode, bool headshot, Vector3 vector, IEnumerable<int> assist)
	{
        if (this.AttachedAvatar == null ||
			PlayerInterface.inst == null ||
			PlayerInterface.inst.PlayerCardManager == null ||
			Client.Instance.CurrentRoom == null)
        {
            return;
        }

		BasePlayer killer = null;
		
		if (killerId != this.ID)
		{
			killer = Client.Instance.Players.FirstOrDefault(o => o.ID == killerId);
			
			if (killer is GamePlayer)
			{
				((GamePlayer)killer).CalcKillStat(this, mode, headshot);
			}
			
			foreach (var item in assist.Distinct())
			{
				// Copied into a local so the lambda captures this iteration's value.
				int id = item;
				var assistant = Client.Instance.Players.FirstOrDefault(o => o.ID == id && o is GamePlayer);
				if (assistant != null)
				{
					((GamePlayer)assistant).CalcAssistStat();
				}
			}
			PlayerInterface.inst.PlayerCardManager.SetKillStreak(killerId, 1);
		}
		
		this.Alive = false;
		this.DieTime = Time.time;
		this.AttachedAvatar.DieAnimationStart(mode, headshot, vector, killer);
	}
	
	public virtual void CalcAssistStat()
	{
		if (this.IsBot && NpcManager.Instance.IsLocal)
		{
			this.SetCustomProperty("Assists", this.GetCustomProperty<int>("Assists") + 1);
		}
	}
	
	public virtual void CalcKillStat(BasePlayer victim, BattleDamageTypeEnum mode, bool isHeadshot)
	{
		// A first kill gives 1, and a tenth kill in a row stays at 9.
		this.killSerial = Mathf.Clamp(this.killSerial + 1, 1, 9);
		if (this.killSerial > this.maxKillStreak)
		{
			this.maxKillStreak = this.killSerial;
		}
		
		this.prevKillTime = Time.timeSinceLevelLoad;
		
		// Frag and assist counters are written only for bots, and only by the client that runs
		// the bots. Other players' counts arrive through their custom properties.
		if (this.IsBot && NpcManager.Instance.IsLocal)
		{
			this.SetCustomProperty("Frags", this.GetCustomProperty<int>("Frags") + 1);
		}
	}
	
	/// <summary>
	/// Order matters. Shield or IronShell halves the damage and a headshot then doubles it, so 40
	/// becomes 20 and then 40. NoArmor then reads the result as a percent of TotalDurability: 25
	/// with 100 armor and 100 health becomes 50. Only non-local players, bots included, send the
	/// damage; the local player sends nothing here.
	/// </summary>
	public override void TakeDamage(BasePlayer damager, float damage, BattleDamageTypeEnum mode, bool isHeadshot, Vector3 vector)
	{
		if (!this.Alive || this.Invulnerable)
		{
			return;
		}
		
        if (damage > 0)
        {
            if (this.IsHaveGearsEffectAny(UsableItem.TypeEnum.Shield, UsableItem.TypeEnum.IronShell))
            {
            	damage *= 0.5f;
        	}
        	if (isHeadshot)
        	{
				damage *= 2;
        	}
        }
        
        if (mode == BattleDamageTypeEnum.NoArmor)
        {
			float totalDurability = this.TotalDurability;
			damage = totalDurability * (damage / 100);
        }
        
        if (!this.IsLocal)
        {
            Client.Instance.SendDamage(damager.ID, this.ID, damage, mode, isHeadshot, vector);
        }
    }
    
    /// <summary>
    /// Stores [remaining, total] seconds and adds the effect to the property. currentEffects picks
    /// it up on the next UpdateStatuses. AttachedAvatar must already exist for the sound to play.
    /// </summary>
    public void EnableStatus(UsableItem.TypeEnum type, float duration = 20f)
	{
		EffectManager.PlaySound(this.AttachedAvatar.gameObject, "bonus_take");
		this.statusesTime[type] = new float[] { duration, duration };
		
		this.AddEffectProperty((int)type);
	}

    private void UpdateStatuses()
    {
        // Iterates a copy of the keys so entries can be removed inside the loop. For bots an
        // expired status is dropped locally but left in the property.
        foreach (UsableItem.TypeEnum item in this.statusesTime.Select(o => o.Key).ToArray())
        {
        	this.statusesTime[item][0] -= Time.deltaTime;
			if (this.statusesTime[item][0] < 0f)
			{
        		this.statusesTime.Remove(item);
				
				if (this.IsLocal || !this.IsBot)
				{
					this.RemoveEffectProperty((int)item);
				}
			}
        }
		
		int[] effects = this.GetCustomProperty<int[]>("Effects", new int[0]);
		bool isChanged = false;
		
		// Makes currentEffects match the property in both directions and refreshes the avatar only
		// when something changed.
		foreach (var item in GUIPlus.GetEnumValues<UsableItem.TypeEnum>())
		{
            if (this.IsHaveGearsEffect(item))
            {
				if (!effects.Contains((int)item))
				{
					isChanged = true;
					this.currentEffects.Remove(item);
				}
            }
            else
            {
				if (effects.Contains((int)item))
				{
					isChanged = true;
					this.currentEffects.Add(item);
				}
            }
		}
		
		if (isChanged)
		{
			this.AttachedAvatar.UpdateEffect(this.currentEffects);
		}
    }
    
    public override void GrenadeThrowRecive(Vector3 position, Vector2 direction, int actionType)
	{
		if (this.AttachedAvatar == null)
		{
			return;
		}
		
		// actionType 1 throws a ClasterGrenade; any other value throws a GrenadeChage.
		if (actionType == 1)
		{
			ClasterGrenade bullet = BulletPool.Instance.GetFreeBullet<ClasterGrenade>(101);
			bullet.Set(position, direction, StuffManager.Instance.Grenade, this);
			this.AttachedAvatar.Shoot(position, direction, true);
		}
		else
		{
			GrenadeChage bullet = BulletPool.Instance.GetFreeBullet<GrenadeChage>(100);
			bullet.Set(position, direction, StuffManager.Instance.Grenade, this);
			this.AttachedAvatar.Shoot(position, direction, true);
		}
	}
	
	public override void ShootRecive(Vector3 position, Vector2 direction)
	{
		if (this.AttachedAvatar == null || this.CurrentGun == null)
		{
			return;
		}
		if (!this.IsLocal)
		{
			this.ShootingVector = direction;
		}
		
		this.AttachedAvatar.Shoot(position, direction, false);
		
		// A melee hit lands after 30% of the cooldown and points straight left or right: a 600 ms
		// cooldown gives a delay of 0.18 s.
		if (this.CurrentGun.MeshType == Gun.MechEnum.Melee)
		{
			float actualCooldown = this.GetActualCooldown();
			Vector2 attackDirection = Vector2.zero;
			if (direction.x < 0)
			{
				attackDirection = new Vector2(-1, 0);
			}
			else
			{
				attackDirection = new Vector2(1, 0);
			}
			
			this.delayedShoot = new ShootInfo(actualCooldown * 0.3f, (Vector2)position, attackDirection, this, this.CurrentGun, this.AttachedAvatar.weaponConfig);
		}
		else
		{
			this.CurrentGun.Shoot((Vector2)position, direction, this, this.AttachedAvatar.gunPrefabInfo);
		}
	}

	/// <summary>
	/// Cooldown is in milliseconds. Launcher, sniper and melee weapons with Berserk or IronShell
	/// divide it by 1.5, so 900 ms becomes 0.6 s.
	/// </summary>
	public override float GetActualCooldown()
	{
		bool byAim = this.CurrentGun.MeshType == Gun.MechEnum.Launcher || this.CurrentGun.MeshType == Gun.MechEnum.Sniper || this.CurrentGun.MeshType == Gun.MechEnum.Melee;
		bool byBonus = this.IsHaveGearsEffectAny(UsableItem.TypeEnum.Berserk, UsableItem.TypeEnum.IronShell);
		
		if (byBonus && byAim)
		{
			return (this.CurrentGun.Cooldown / 1000f) / 1.5f;
		}
		else
		{
			return this.CurrentGun.Cooldown / 1000f;
		}
	}
	#endregion
}
