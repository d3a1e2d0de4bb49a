/*
 * Runs the player on this device. It holds three belt weapon slots and their ammo, and tracks
 * health and armor as percentages. It reports kills, deaths, respawns and stats through custom
 * properties and the client. Init must run before TakeDamage, AddWarning or Service, because it
 * creates the damager list and warning counters and then creates or joins the room. OnPlayerJoined
 * spawns the soul object and makes the first respawn. After that, a lethal TakeDamage goes through
 * SendDie into ReciveDie, and Service sends the next respawn once the player is dead and allowed
 * to return.
 */
using System.Collections.Generic;
using UnityEngine;
using UniLinq;
using ExitGames.Client.Photon;

//локальный игрок (личность)
public class LocalPlayer : GamePlayer
{

    public RewardInfo reward = new RewardInfo();
    /// <summary>
    /// Keyed by belt slot. The constructor fills First, Second and Third with empty entries, so
    /// lookups by those slots never miss. A slot whose Gun is null counts as empty.
    /// </summary>
    private Dictionary<Inventory.SlotEnum, EquipedWeapon> beltGuns;
    public override Gun CurrentGun { get { return CurrentGunInfo.Gun; } }
    /// <summary>
    /// Looks up the belt entry for CurrentWeaponSlot. Its Gun stays null until a gun is loaded into
    /// that slot.
    /// </summary>
    public EquipedWeapon CurrentGunInfo { get { return beltGuns[CurrentWeaponSlot]; } }
    public Inventory.SlotEnum CurrentWeaponSlot { get; set; }
    /// <summary>
    /// Health and armor are percentages of MaxHealth and MaxArmor. SendRespawn sets both to 100,
    /// and TakeDamage converts them to absolute units and back.
    /// </summary>
    public ProtectionVariables CurrentHealth { get; private set; }
    public ProtectionVariables CurrentArmor { get; private set; }
    AudioClip[] currentDeadSounds;
    AudioClip[] painSounds;
    BasePlayer whoKilledLast;
    /// <summary>
    /// Time of the last counted ApplyCoolDeath. Calls within one second after it do nothing.
    /// </summary>
    float prewCoolDeathApply;

    /// <summary>
    /// Service sets this flag while the player is alive with health under 10 percent. nearDeathTime
    /// keeps the moment that state began.
    /// </summary>
    bool nearDeath;
    float nearDeathTime;
    /// <summary>
    /// SendDie clears this flag. OnPlayerJoined sets it, and so does Service five seconds after
    /// death. Service only respawns the player while it is true.
    /// </summary>
    public bool ReadyForRespawn { get; set; }

    public int Grenades
    {
        get
        {
            // Reads the grenade gear from the inventory and returns the purchased count for its
            // key. It returns 0 when no grenade gear is equipped or none was bought.
            GearItem gi = GUIManager.Instance.Inventory.Gears[GearItem.SlotEnum.Grenades];
            return gi != null && WebClient.Instance.CharacterData.PurchasedGears.ContainsKey(gi.Key)
                ? WebClient.Instance.CharacterData.PurchasedGears[gi.Key]
                : 0;
        }
    }

    /// <summary>
    /// The base gets an empty name and id -1. Belt slots and zero health and armor are set here, so
    /// the getters work before Init runs.
    /// </summary>
    public LocalPlayer()
        : base(string.Empty, -1, true, null)
    {
        beltGuns = new Dictionary<Inventory.SlotEnum, EquipedWeapon>();
        beltGuns[Inventory.SlotEnum.First] = new EquipedWeapon();
        beltGuns[Inventory.SlotEnum.Second] = new EquipedWeapon();
        beltGuns[Inventory.SlotEnum.Third] = new EquipedWeapon();
        CurrentHealth = new ProtectionVariables(0);
        CurrentArmor = new ProtectionVariables(0);
    }

    /// <summary>
    /// IDs of the players who hit this player during the current life. At death, the IDs left in it
    /// become the assist list, and ReciveDie clears it.
    /// </summary>
    List<int> damagersList;
    /// <summary>
    /// Time of the last regeneration tick in Service.
    /// </summary>
    float regenTime;
    /// <summary>
    /// Respawns since the battle counters were last cleared. Reaching 15 unlocks an achievement.
    /// </summary>
    int respawnCounter;
    /// <summary>
    /// Count per warning key. Service shows an error once any key passes 3, then clears every
    /// count.
    /// </summary>
    Dictionary<string, int> warningCounters;
    public void Init()
    {
        damagersList = new List<int>();
        warningCounters = new Dictionary<string, int>();
        // Stats start at zero. The equipped armor keys and the first-slot gun are published before
        // the room call below.
        Hashtable customProps = new Hashtable();
        customProps.Add("Frags", 0);
        customProps.Add("Deaths", 0);
        customProps.Add("Assists", 0);

        customProps.Add("Head", GUIManager.Instance.Inventory.Armor[EquipItem.SlotEnum.Headgear].Key);
        customProps.Add("Body", GUIManager.Instance.Inventory.Armor[EquipItem.SlotEnum.Body].Key);
        customProps.Add("Legs", GUIManager.Instance.Inventory.Armor[EquipItem.SlotEnum.Legs].Key);
        customProps.Add("Gun", GUIManager.Instance.Inventory.Weapon[Inventory.SlotEnum.First].Key);

        SetCustomProperties(customProps);

        // The invite state picks the route. Create makes a team room from the current settings,
        // Joined joins the invited room by name, and anything else joins a custom room from the
        // settings.
        switch (TeamInviteManager.Instance.State)
        {
            case TeamInviteManager.ManagerStateEnum.Create: Client.Instance.CreateTDMRoom(GUIManager.Instance.GameSettings); break;
            case TeamInviteManager.ManagerStateEnum.Joined: Client.Instance.JoinRoom(TeamInviteManager.Instance.RoomName); break;
            default: Client.Instance.JoinToCustomRoom(GUIManager.Instance.GameSettings); break;
        }

        // These clips feed PlayDead and PlayHit. Any loaded object that is not an AudioClip
        // becomes null through the as cast.
        currentDeadSounds = Resources.LoadAll("Sounds/dead").Select(o => o as AudioClip).ToArray();
        painSounds = Resources.LoadAll("Sounds/pain").Select(o => o as AudioClip).ToArray();

        // Loads each inventory weapon into its belt slot with a full clip.
        foreach (var pair in GUIManager.Instance.Inventory.Weapon)
        {
            LoadGunSlot(pair.Key, pair.Value);
        }
    }

    public void LoadGunSlot(Inventory.SlotEnum slot, Gun gun)
    {
        // A null gun leaves the slot as it was, so an earlier gun stays in place.
        if (gun == null)
            return;

        beltGuns[slot].Gun = gun;
        // ElapsedBullets is the ammo left, and loading a gun resets it to the gun's TotalBullets.
        beltGuns[slot].ElapsedBullets = gun.TotalBullets;
    }

    public void AddWarning(string key)
    {
        // A new key starts at 0, so its first warning counts as 1.
        if (!warningCounters.ContainsKey(key))
            warningCounters[key] = 0;

        warningCounters[key]++;
    }

    public void SwitchWeapon(Inventory.SlotEnum slot)
    {
        // A slot with no gun is ignored and the current slot stays. Otherwise the gun key is
        // published before the slot changes.
        if (beltGuns[slot].Gun != null)
        {
            SetCustomProperty("Gun", beltGuns[slot].Gun.Key);
            CurrentWeaponSlot = slot;
        }
    }

    protected override void UpdateGun()
    {
        // Equips the skin with the gun in the current slot, then passes the new instance to the
        // avatar and reapplies the current effects.
        skin.EquipGun(beltGuns[CurrentWeaponSlot].Gun);
        AttachedAvatar.ChangeGun(skin.gunInstance, skin.Gun);
        AttachedAvatar.UpdateEffect(currentEffects);
    }

    protected override void ClearBattleCounters()
    {
        base.ClearBattleCounters();
        // Clears the respawn count together with the base counters.
        respawnCounter = 0;
    }

    public override void OnPlayerJoined()
    {
        base.OnPlayerJoined();

        // Each joined game gets a fresh reward. Its map key and game type come from room
        // properties C2 and C3, which default to 0.
        reward = new RewardInfo();

        // Creates the soul object from the prefab, names it after the player and links its Soul
        // component back to this player.
        var soulObj = UnityEngine.Object.Instantiate(Resources.Load("_soul/prefab")) as GameObject;
        soulObj.name = "soul_" + Name;
        Soul soul = soulObj.AddComponent<Soul>();
        soul.Player = this;

        // Marks the player ready and the respawn in progress before SendRespawn. This makes the
        // first spawn happen at once and keeps Service from starting a second one.
        ReadyForRespawn = true;
        SetCustomProperty("Level", WebClient.Instance.CharacterData.Level);

        int mapId = Client.Instance.CurrentRoom.GetCustomProperty<int>("C2", 0);
        reward.MapKey = StuffManager.Instance.Maps.FirstOrDefault(m => m.Id == mapId).Key;

        reward.GameType = (GameTypeEnum)Client.Instance.CurrentRoom.GetCustomProperty<int>("C3", 0);

        RespawnInProgress = true;
        SendRespawn();
    }

    public void SendRespawn()
    {
        // Restores full health and armor, then picks a random respawn point. A random offset of at
        // most 0.3 units in x and y is added to it.
        CurrentArmor.Value = 100;
        CurrentHealth.Value = 100;
        var respawnPosition = Level.Instance.respawnPoints[Random.Range(0, Level.Instance.respawnPoints.Length)] + Random.insideUnitCircle * 0.3f;
        // The same position goes to LastPosition, the avatar, the soul if one exists and the
        // position parameters before the client sends it.
        LastPosition = respawnPosition;
        AttachedAvatar.transform.position = respawnPosition;

        if (Soul.Instance != null)
            Soul.Instance.transform.position = respawnPosition;

        SetPositionParameters(respawnPosition, Vector2.zero, new Vector2(1, 0), false, true);
        Client.Instance.SendRespawn(respawnPosition);
    }

    public void SendDie(int killerId, List<int> assist, BattleDamageTypeEnum mode, bool isHeadshot, Vector3 vector)
    {
        // The death count is published before the stat is sent. ReciveDie then runs directly with
        // the same arguments.
        SetCustomProperty("Deaths", Deaths.Value + 1);
        Client.Instance.SendDieStat(killerId, assist, mode, isHeadshot, vector);
        ReadyForRespawn = false;
        ReciveDie(killerId, mode, isHeadshot, vector, assist);
    }

    public void PlayDead()
    {
        // Plays a random death clip on the avatar. The integer Random.Range picks an index from 0
        // to Length minus 1.
        EffectManager.PlaySound(AttachedAvatar.gameObject, currentDeadSounds[Random.Range(0, currentDeadSounds.Length)], 0, 1);
    }

    public void PlayHit()
    {
        // Plays nothing when no pain clips were loaded.
        if (painSounds != null && painSounds.Length > 0)
            EffectManager.PlaySound(AttachedAvatar.gameObject, painSounds[Random.Range(0, painSounds.Length)]);
    }

    public override void TakeDamage(BasePlayer damager, float damage, BattleDamageTypeEnum mode, bool isHeadshot, Vector3 vector)
    {
        // Dead or invulnerable players ignore all damage.
        if (!Alive || Invulnerable)
            return;

        // Bot damage scales by the difficulty as a percent. With difficulty 150, a hit of 20
        // becomes 30.
        if (damager.IsBot)
            damage = damage * NpcManager.Instance.GetBotDifficulty() / 100f;

        // The base call gets the damage after bot scaling but before the shield and headshot
        // factors below.
        base.TakeDamage(damager, damage, mode, isHeadshot, vector);

        if (damage > 0)
        {
            // Shield or IronShell halves the damage. A headshot on a shielded player therefore
            // keeps 20 as 20.
            if (this.IsHaveGearsEffectAny(UsableItem.TypeEnum.Shield, UsableItem.TypeEnum.IronShell))
                damage *= 0.5f;

            if (isHeadshot)
                damage *= 2;
        }

        // Blast damage is replaced by TotalDurability scaled by the damage as a percent. A hit of
        // 40 with durability 50 gives 20.
        if (mode == BattleDamageTypeEnum.Blast)
        {
            float rockets = TotalDurability;
            damage = rockets * (damage / 100);
        }

        // The half-second hit stop only applies to players without those gear effects.
        if (!this.IsHaveGearsEffectAny(UsableItem.TypeEnum.Shield, UsableItem.TypeEnum.IronShell))
        {
            AttachedAvatar.damageStopTime = 0.5f;
            AttachedAvatar.damageStopMode = mode;
        }

        // Percent values become absolute units. For example, 80 percent armor with a MaxArmor of
        // 150 gives 120.
        float armorValue = ((float)CurrentArmor.Value * (float)MaxArmor.Value) / 100f;
        float healthValue = ((float)CurrentHealth.Value * (float)MaxHealth.Value) / 100f;

        // Armor absorbs the damage first, and any overflow comes off health. With 120 armor, 100
        // health and 150 damage, armor ends at 0 and health at 70.
        var newArmor = armorValue - damage;
        var newHealth = healthValue;

        if (newArmor < 0)
        {
            newHealth += newArmor;
            newArmor = 0f;
        }

        var newHealthPC = (newHealth / MaxHealth.Value) * 100;
        var newArmorPC = (newArmor / MaxArmor.Value) * 100;

        // Health at or below 3 percent counts as death.
        if (newHealthPC <= 3f)
        {
            newHealthPC = 0;
        }

        // Values are capped at 100 and rounded up, so health of 3.5 percent is stored as 4.
        CurrentHealth.Value = Mathf.CeilToInt(Mathf.Clamp(newHealthPC, -1000, 100));
        CurrentArmor.Value = Mathf.CeilToInt(Mathf.Clamp(newArmorPC, -1000, 100));

        damagersList.AddNewOnly(damager.ID);

        // On death, the killer and this player are removed from the list, so the IDs left are the
        // assists passed to SendDie.
        if (newHealthPC <= 0)
        {
            damagersList.Remove(damager.ID);
            damagersList.Remove(ID);
            SendDie(damager.ID, this.damagersList, mode, isHeadshot, vector);
        }
        else if (NpcManager.Instance.NpcMode is ZombieMode)
        {
            var zm = NpcManager.Instance.NpcMode as ZombieMode;
            // This branch only runs for a hit that does not kill. In the BossAzaza state, a bot
            // hit has a one-in-two chance to throw the player along the direction away from the
            // bot, scaled by 5, and to play a pain sound.
            if (zm.State == ZombieMode.ZombieModeState.BossAzaza && damager.IsBot && Random.value < 0.5f)
            {
                var zaTrack = (Vector3)((this.Position - damager.Position).normalized);
                Soul.Instance.ThrowPlayer(zaTrack * 5);
                PlayHit();
            }
        }
    }

    public override void CalcAssistStat()
    {
        // Adds one to the published assist count and shows the assist banner.
        SetCustomProperty("Assists", this.GetCustomProperty<int>("Assists", 0) + 1);
        PlayerInterface.inst.ShowKillingSpree(0, Loader.GetTexture("KillBanners/assist"), false, null);
    }

    public override void CalcKillStat(BasePlayer victim, BattleDamageTypeEnum mode, bool isHeadshot)
    {
        base.CalcKillStat(victim, mode, isHeadshot);
        Achievements.Unlock("CgkI6crzy40BEAIQHA");
        // Stored so that ReciveDie can tell when the player's killer is the player they killed
        // last.
        whoKilledLast = victim;
        LocalAccount.Instance.CurrentGame.CalcKill();
        SetCustomProperty("Frags", this.GetCustomProperty<int>("Frags", 0) + 1);
        SetCustomProperty("Serial", killSerial);

        // Each listed weapon type raises its own achievement and mission event. Any other mode
        // adds nothing here.
        switch (mode)
        {
            //по очкам - квест
            case BattleDamageTypeEnum.Melee: Achievements.Increment("CgkI6crzy40BEAIQCg", 1, 1000); MissionManager.Instance.MissionEvent(MissionEnum.Melee); break;
            case BattleDamageTypeEnum.Rifle: Achievements.Increment("CgkI6crzy40BEAIQBg", 1, 1000); MissionManager.Instance.MissionEvent(MissionEnum.Rifle); break;
            case BattleDamageTypeEnum.Shotgun: Achievements.Increment("CgkI6crzy40BEAIQBw", 1, 1000); MissionManager.Instance.MissionEvent(MissionEnum.Shotgun); break;
            case BattleDamageTypeEnum.Ranged: Achievements.Increment("CgkI6crzy40BEAIQCA", 1, 1000); MissionManager.Instance.MissionEvent(MissionEnum.Sniper); break;
            case BattleDamageTypeEnum.Launcher: Achievements.Increment("CgkI6crzy40BEAIQCQ", 1, 1000); MissionManager.Instance.MissionEvent(MissionEnum.Launcher); break;
        }

        // Counts the IronShell mission only while this player holds the shell.
        if (NpcManager.Instance.NpcMode is IronShellMode && (NpcManager.Instance.NpcMode as IronShellMode).ShellHolder == this)
        {
            MissionManager.Instance.MissionEvent(MissionEnum.IronShell);
        }

        // zombie can't get these bonuses
        if (MissionManager.Instance.ActiveMission == null || MissionManager.Instance.ActiveMission.Mission.Type != MissionEnum.Zombie)
        {
            if (isHeadshot)
            {
                Achievements.Increment("CgkI6crzy40BEAIQCw", 1, 500);
                MissionManager.Instance.MissionEvent(MissionEnum.Headshots);
                PlayerInterface.inst.ShowKillingSpree(1, Loader.GetTexture("KillBanners/headshot"), false, Loader.GetSound("battle_messages/headshot"));
                Headshots.Value++;
            }

            // The victim's Serial defaults to 1 when unset. A value of 2 shows the shutdown
            // banner, and higher values show combo breaker.
            int victSerial = victim.GetCustomProperty<int>("Serial", 1);
            if (victSerial == 2)
                PlayerInterface.inst.ShowKillingSpree(1, Loader.GetTexture("KillBanners/shutdown"), false, Loader.GetSound("battle_messages/shutdown"));
            else if (victSerial > 2)
                PlayerInterface.inst.ShowKillingSpree(3, Loader.GetTexture("KillBanners/combo_breaker"), false, Loader.GetSound("battle_messages/combo_breaker"));

            // A kill that extends a spree past one raises the Rampage mission event.
            if (killSerial > 1)
            {
                MissionManager.Instance.MissionEvent(MissionEnum.Rampage);
            }

            // Sprees longer than 9 share the banner, sound and time of 9.
            var killSerialIndex = Mathf.Clamp(killSerial, 1, 9);

            if (killSerialIndex == 3)
            {
                Achievements.Unlock("CgkI6crzy40BEAIQDw");
            }

            if (killSerialIndex == 4)
            {
                Achievements.Unlock("CgkI6crzy40BEAIQEA");
            }

            // Banner time by spree length: 1 gets 0, 2 gets 2, 3 and 4 get 3, 5 to 8 get 4, and 9
            // gets 5.
            float time = 0;
            switch (killSerialIndex)
            {
                case 1: time = 0; break;
                case 2: time = 2; break;
                case 3: time = 3; break;
                case 4: time = 3; break;
                case 5: time = 4; break;
                case 6: time = 4; break;
                case 7: time = 4; break;
                case 8: time = 4; break;
                case 9: time = 5; break;
            }

            // Banner and sound names are built from the clamped spree index. The flag is true for
            // sprees longer than 1.
            PlayerInterface.inst.ShowKillingSpree(time,
                Loader.GetTexture("KillBanners/" + killSerialIndex),
                 killSerialIndex > 1,
                 Loader.GetSound("battle_messages/" + killSerialIndex));

            // The room-wide FirstBlood flag means only a kill made while it is unset shows the
            // first blood banner. The flag is then set for the room.
            if (!Client.Instance.CurrentRoom.GetCustomProperty<bool>("FirstBlood", false))
            {
                Client.Instance.CurrentRoom.SetCustomProperty("FirstBlood", true);
                PlayerInterface.inst.ShowKillingSpree(2, Loader.GetTexture("KillBanners/first_blood"), true, Loader.GetSound("battle_messages/first_blood"));
            }
        }

        if (mode == BattleDamageTypeEnum.Melee)
        {
            // A melee kill on a victim holding a sniper unlocks an achievement.
            if (victim.CurrentGun.MeshType == Gun.MechEnum.Sniper)
                Achievements.Unlock("CgkI6crzy40BEAIQEQ");
        }
    }

    public override void Service()
    {
        base.Service();

        if (Alive)
        {
            // Falling below -100 on y kills the player as a suicide, with killer id 0 and no
            // assists.
            if (Position.y < -100)
            {
                Debug.LogError("Negative position. Death");
                SendDie(0, new List<int>(), BattleDamageTypeEnum.Suicide, false, Vector3.up);
            }
        }

        // Casting to nullable pairs lets FirstOrDefault return null when no key has more than 3
        // warnings.
        var serialKill = warningCounters.Cast<KeyValuePair<string, int>?>().FirstOrDefault(o => o.Value.Value > 3);
        if (serialKill.HasValue)
        {
            GUIManager.Instance.ErrorMessage(8, serialKill.Value.Key);
            warningCounters.Clear();
        }

        // The timer starts on the first update with health under 10 percent. Staying there for
        // over 30 seconds unlocks an achievement, and recovering or dying resets the flag.
        if (Alive && CurrentHealth.Value < 10)
        {
            if (!nearDeath)
                nearDeathTime = Time.time;

            nearDeath = true;
            if (Time.time - nearDeathTime > 30)
            {
                Achievements.Unlock("CgkI6crzy40BEAIQGA");
            }
        }
        else
        {
            nearDeath = false;
        }

        if (Alive && this.IsHaveGearsEffect(UsableItem.TypeEnum.Regeneration))
        {
            // Once per second, regeneration adds 20 to health, or to armor once health is full,
            // capped at 100. From 90 health, one tick gives 100.
            if (Time.time - regenTime > 1f)
            {
                int health = CurrentHealth.Value;
                int armor = CurrentArmor.Value;

                if (health < 100)
                {
                    health = Mathf.Clamp(health + 20, 0, 100);
                    CurrentHealth.Value = health;
                }
                else
                {
                    if (armor < 100)
                    {
                        armor = Mathf.Clamp(armor + 20, 0, 100);
                        CurrentArmor.Value = armor;
                    }
                }
                regenTime = Time.time;
            }

        }

        // In a started game, the player becomes ready 5 seconds after dying. A respawn is sent
        // only when none is already in progress.
        if (!Alive && Client.Instance.CurrentRoom.GameStatus == GameRoom.GameStatusEnum.Started)
        {
            if (Time.time - DieTime > 5)
            {
                ReadyForRespawn = true;
            }

            if (!RespawnInProgress && ReadyForRespawn)
            {
                RespawnInProgress = true;
                SendRespawn();
                MapGui.Instance.OnNewGame();
            }
        }
    }

    public void UpdateUnlockedItems()
    {
        if (reward.IsNewLevel)
        {
            // On a level up, the keys of buyable guns and armors for the next level are appended
            // to the comma-separated lists saved in PlayerPrefs.
            var nextUnlockedGuns = StuffManager.Instance.Guns.Where(o => o.CanBuy && o.Level == WebClient.Instance.CharacterData.Level + 1);
            var nextUnlockedArmor = StuffManager.Instance.Armors.Where(o => o.CanBuy && o.Level == WebClient.Instance.CharacterData.Level + 1);

            var newUnlockedArmors = PlayerPrefs.GetString("unlocked_armors", string.Empty) + "," + string.Join(",",
                nextUnlockedArmor.Select(o => o.Key).ToArray());

            var newUnlockedWeapon = PlayerPrefs.GetString("unlocked_weapons", string.Empty) + "," + string.Join(",",
                 nextUnlockedGuns.Select(o => o.Key).ToArray());

            PlayerPrefs.SetString("unlocked_armors", newUnlockedArmors);
            PlayerPrefs.SetString("unlocked_weapons", newUnlockedWeapon);
            PlayerPrefs.Save();
        }
    }

    public override void ReciveDie(int killerId, BattleDamageTypeEnum mode, bool isHeadshot, Vector3 vector, IEnumerable<int> assist)
    {
        base.ReciveDie(killerId, mode, isHeadshot, vector, assist);
        // Publishes the death and resets the spree serial, then clears the damagers for the next
        // life.
        SetCustomProperty("Alive", false);
        SetCustomProperty("Serial", 0);
        damagersList.Clear();
        PlayDead();
        LocalAccount.Instance.CurrentGame.CalcDeath();

        // Being killed by Blast from the player this player killed last unlocks an achievement.
        // whoKilledLast is cleared on every death either way.
        if (Client.Instance.CurrentRoom.Players.ContainsKey(killerId))
        {
            var player = Client.Instance.CurrentRoom.Players[killerId];
            if (whoKilledLast != null && whoKilledLast == player && mode == BattleDamageTypeEnum.Blast)
            {
                Achievements.Unlock("CgkI6crzy40BEAIQGQ");
            }
        }

        whoKilledLast = null;
    }

    public override void ReciveRespawn(Vector3 pos)
    {
        base.ReciveRespawn(pos);
        SetCustomProperty("Alive", true);
        // Counts local respawns, which ClearBattleCounters resets.
        respawnCounter++;

        if (respawnCounter >= 15)
        {
            Achievements.Unlock("CgkI6crzy40BEAIQEw");
        }
    }

    public void ApplyCoolDeath()
    {
        // Counts at most once per second, and Berserk adds a one-time unlock.
        if (Time.time - prewCoolDeathApply > 1)
        {
            prewCoolDeathApply = Time.time;

            if (this.IsHaveGearsEffect(UsableItem.TypeEnum.Berserk))
            {
                Achievements.Unlock("CgkI6crzy40BEAIQFQ");
            }

            Achievements.Increment("CgkI6crzy40BEAIQFg", 1, 100);
        }
    }

    public void AddClips()
    {
        foreach (Inventory.SlotEnum slot in GUIPlus.GetEnumValues<Inventory.SlotEnum>())
        {
            if (beltGuns[slot].Gun != null)
            {
                // Adds one full clip to the ammo left, with no cap. For example, 10 left with
                // TotalBullets 30 gives 40.
                beltGuns[slot].ElapsedBullets += beltGuns[slot].Gun.TotalBullets;
            }
        }
    }

    public void FillClips()
    {
        foreach (Inventory.SlotEnum slot in GUIPlus.GetEnumValues<Inventory.SlotEnum>())
        {
            if (beltGuns[slot].Gun != null)
            {
                // Sets the ammo to exactly one clip, whatever was left.
                beltGuns[slot].ElapsedBullets = beltGuns[slot].Gun.TotalBullets;
            }
        }
    }

    public bool IsCurrentWeaponNotFull()
    {
        return CurrentGunInfo.ElapsedBullets < CurrentGunInfo.Gun.TotalBullets;
    }

    public bool IsEmptyCurrentWeapon()
    {
        return CurrentGunInfo.ElapsedBullets <= 0;
    }

    public bool CanShoot()
    {
        // Melee weapons can always attack, whatever their ammo.
        if (this.CurrentGun.MeshType == Gun.MechEnum.Melee)
            return true;

        return CurrentGunInfo.ElapsedBullets > 0;
    }

    public bool AnyGunNeedRecharge()
    {
        // True when any loaded gun has less than 75 percent of its clip. With a clip of 30, 22
        // left counts but 23 does not.
        return beltGuns.Select(o => o.Value).Any(o => o.Gun != null && o.ElapsedBullets < o.Gun.TotalBullets * 0.75f);
    }

    public bool AllGunsIsEmpty()
    {
        if (beltGuns == null)
            return false;

        // Every slot must hold a non-melee gun with no ammo left. One empty slot or one melee gun
        // makes the result false.
        return beltGuns.Select(o => o.Value).All(o => o != null && o.Gun != null && o.ElapsedBullets <= 0 && o.Gun.MeshType != Gun.MechEnum.Melee);
    }

    public EquipedWeapon GetWeaponSlotInBelt(Inventory.SlotEnum slotType)
    {
        // Returns the stored entry itself, so changes to its ammo apply to the belt.
        return beltGuns[slotType];
    }
}
