/*
 * Runs one combat bot per Service call. A bot owned by this client waits in the lobby until the
 * room's "StopBot" flag allows it, then picks random gear, publishes its properties and spawns.
 * While alive, each tick it moves, picks the nearest player it can hit, shoots with a cooldown and
 * spread that depend on level, and sends its movement; while dead it respawns after five seconds.
 * A copy owned by another client only re-reads its team, re-aims and forwards movement. Movement
 * pauses share NeedMove, stopMoveTick and stopTime: Shoot, the capture-point check and the
 * "level_train" event set them, and Service releases them.
 */
using System;
using System.Collections.Generic;
using UniLinq;
using ExitGames.Client.Photon;
using UnityEngine;

class BotCombat : BotBase
{
    /// <summary>
    /// Time of the last target scan; FindTarget rescans at most once per second.
    /// </summary>
    private float findTargetTick;

    /// <summary>
    /// Length in seconds of the current movement pause: 2 after a shot, 5 while holding a capture
    /// point.
    /// </summary>
    private float stopTime;

    /// <summary>
    /// Time the last 5-second capture hold ended; no new capture hold starts until 5 seconds after
    /// it.
    /// </summary>
    private float stopLastTime;

    public BotCombat(string name, bool isLocal) : base(name, isLocal)
    {
        // Least time between the last stop or resume and the next stop triggered by a shot, drawn
        // once per bot.
        stopMoveTimeout = Rand.Next(4, 12);
        stopTime = 2;
    }


    public override void Service()
    {
        if (isLocal)
        {
            if (Status == StatusEnum.Joined)
            {
                // On the first joined tick, room info is read and a respawn node is chosen.
                if (CurrentNode == null)
                {                 
                    GetInfoRoom();
                    CurrentNode = NpcManager.Instance.GetRespawnNode(CurrentMap);
                }

                // A missing or false "StopBot" room property lets the bot spawn. Spawn switches
                // Status to Game, so this setup runs only once per join.
                if (PhotonProxy.Instance.Properties["StopBot"] == null || !(bool)PhotonProxy.Instance.Properties["StopBot"])
                {         
                    GetInfoRoom();

                    // Gear must exist before GetProperties, which reads the Head, Body, Leg and
                    // Weapon keys.
                    EquipArmor();
                    EquipWeapon();
                    LocalPlayer.SetCustomProperties(GetProperties());
                    CurrentNode = NpcManager.Instance.GetRespawnNode(CurrentMap);
                    Spawn();
                    return;
                }
            }
            else if (Status == StatusEnum.Game)
            {
                CheckEvents();

                if (isLife == true)
                {
                    // Ends a pause once stopTime has passed. If a stop happened at t=10 with
                    // stopTime 2, movement resumes on the first tick after t=12. stopMoveTick is
                    // reset so the shot timeout counts from the resume.
                    if ((stopMoveTick > 0) && Time.time > stopMoveTick + stopTime && NeedMove == false)
                    {
                        NeedMove = true;
                        stopMoveTick = Time.time;
                        // Only the end of a capture hold is recorded; shot pauses leave
                        // stopLastTime alone.
                        if (stopTime == 5)
                        {
                            stopLastTime = Time.time;
                        }
                    }

                    // In team capture missions, a bot that reaches a point node its side does not
                    // hold stops there for 5 seconds.
                    if (CurrentNode != null && CurrentNode.isPoi == true && GameType == GameTypeEnum.Team && MissionManager.Instance.ActiveMission != null && MissionManager.Instance.ActiveMission.Mission.Type == MissionEnum.Capture)
                    {
                        var poi = ((CaptureMode)NpcManager.Instance.NpcMode).Points.FirstOrDefault(p => p.IdNode == CurrentNode.Id);
                        if (poi != null)
                        {
                            var pointSide = CaptureMode.SideEnum.None;
                            // poi.Side is seen from the local client's team, so it is flipped when
                            // the bot is on the other team. For example, with the local player Red
                            // and the bot Blue, a Foe point becomes Ally for the bot.
                            switch (poi.Side)
                            {
                                case CaptureMode.SideEnum.None:
                                    pointSide = CaptureMode.SideEnum.None;
                                    break;
                                case CaptureMode.SideEnum.Ally:
                                    pointSide = Client.Instance.LocalPlayer.PlayerTeam == team ? CaptureMode.SideEnum.Ally : CaptureMode.SideEnum.Foe;
                                    break;
                                case CaptureMode.SideEnum.Foe:
                                    pointSide = Client.Instance.LocalPlayer.PlayerTeam != team ? CaptureMode.SideEnum.Ally : CaptureMode.SideEnum.Foe;
                                    break;
                            }

                            if (pointSide != CaptureMode.SideEnum.Ally)
                            {
                                // The bot must be within 0.2 units of the node and still moving,
                                // and its last hold must have ended more than 5 seconds ago.
                                // Without that gap it would stop again right after resuming on the
                                // same node.
                                if(Vector2.Distance(CurrentNode.Position, Position) < 0.2f && NeedMove && Time.time > stopLastTime + 5)
                                {
                                    NeedMove = false;

                                    stopMoveTick = Time.time;
                                    stopTime = 5f;
                                }
                            }
                        }

                    }

                    // Shoot sets FireVector, so it runs before SendMove to send the fresh aim.
                    MoveMap(NeedMove);
                    FindTarget();
                    Shoot();
                    SendMove(Position, MoveVector, FireVector);
                    if (CurrentNode != null)
                    {
                        Sync(Constants.UltraKillEventCodes.Move, CurrentNode.Id);
                    }

                    // Effect 0, added in Spawn, is dropped 3 seconds after spawning; clearing
                    // spawnTick makes this happen once.
                    if (spawnTick > 0 && ((Time.time - (spawnTick + 3)) > 0))
                    {
                        spawnTick = 0;
                        LocalPlayer.RemoveEffectProperty(0);
                    }

                    CheckHits();                 
                }
                else
                {
                    // Damage packets that arrive while dead are thrown away.
                    RecivedDamagePackets.Clear();

                    // deadTick 0 marks a death not yet handled: the first dead tick picks a
                    // respawn node and starts a 5-second wait.
                    if (deadTick == 0)
                    {
                        CurrentNode = NpcManager.Instance.GetRespawnNode(CurrentMap);
                        deadTick = Time.time;
                    }

                    if (deadTick + 5 < Time.time)
                    {
                        deadTick = 0;
                        // Each respawn draws a new random weapon; armor is kept.
                        EquipWeapon();
                        Spawn();
                    }
                }
            }
        }
        else
        {
            if (Status == StatusEnum.Game && isLife == true)
            {
                // The team is re-read from the synced "Team" property every tick, defaulting to 0.
                team = (BasePlayer.TeamEnum)LocalPlayer.GetCustomProperty("Team", 0);

                CheckEvents();

                FindTarget();
                MoveMap(NeedMove);              

                if (CurrentTarget != null)
                {
                    // Aims from 0.9 units above each position, the same chest height Shoot uses.
                    FireVector = ((CurrentTarget.Position + Vector2.up*0.9f) - (Position + Vector2.up*0.9f)).normalized;
                }
                else
                {
                    FireVector = MoveVector;
                }
                    

                SendMove(Position, MoveVector, FireVector);

                if (spawnTick > 0 && ((Time.time - (spawnTick + 3)) > 0))
                {
                    spawnTick = 0;
                    LocalPlayer.RemoveEffectProperty(0);
                }
            }
        }
    }

    /// <summary>
    /// Works on a copy because entries are removed while looping. "level_train" holds the bot still
    /// until Time + Duration, then releases it and drops the event. Any other key is dropped
    /// without effect.
    /// </summary>
    protected override void CheckEvents()
    {
        var itemList = NpcEvents.ToList();

        foreach (var item in itemList)
        {
            switch (item.Key)
            {
                case "level_train":
                    if (item.Time + item.Duration > Time.time)
                        NeedMove = false;
                    else
                    {
                        NeedMove = true;
                        NpcEvents.Remove(item);
                    }
                    break;
                default:
                    NpcEvents.Remove(item);
                    break;
            }
        }
    }

    public override void OnEvent(EventData photonEvent)
    {
        base.OnEvent(photonEvent);
        switch (photonEvent.Code)
        {
            case 255:
                // On this event, only the bot whose player ID matches key 0xfe takes the team
                // opposite to the invite manager's squad.
                if ((int)photonEvent[(byte)0xfe] == LocalPlayer.ID)
                {
                    if (Client.Instance.CurrentGameType == GameTypeEnum.Team)
                    {
                        if (TeamInviteManager.Instance.State != TeamInviteManager.ManagerStateEnum.None)
                        {
                            if (TeamInviteManager.Instance.NeedCreateBots)
                            {
                                // A squad Team of 0 gives Red and any other value gives Blue. Both
                                // the property and PlayerTeam are set, so copies on other clients,
                                // which read "Team" each tick, agree with local checks.
                                team = (int)TeamInviteManager.Instance.Team == 0 ? BasePlayer.TeamEnum.Red : BasePlayer.TeamEnum.Blue;
                                LocalPlayer.SetCustomProperty("Team", (int)team);
                                LocalPlayer.PlayerTeam = team;
                            }
                        }
                    }
                }
                break;
            // Code 3 gets no handling beyond the base class.
            case 3:
                break;
        }
    }

    /// <summary>
    /// Adds one to Frags; the room's FirstBlood flag is set only by the first frag.
    /// </summary>
    public void ApplyFrag()
    {
        int frags = LocalPlayer.GetCustomProperty("Frags", 0);
        LocalPlayer.SetCustomProperty("Frags", frags + 1);

        if (!Client.Instance.CurrentRoom.GetCustomProperty("FirstBlood", false))
        {
            Client.Instance.CurrentRoom.SetCustomProperty("FirstBlood", true);
        }
    }

    /// <summary>
    /// Fills in any missing gear, then builds the bot's full public property set: current scores,
    /// gear keys, the IsBot flag, effects and team.
    /// </summary>
    protected Hashtable GetProperties()
    {
        if (Head == null || Body == null || Leg == null)
        {
            EquipArmor();
        }
        if (Weapon == null)
        {
            EquipWeapon();
        }

        var properties = new Hashtable();
        properties.Add("Frags", LocalPlayer.GetCustomProperty("Frags", 0));
        properties.Add("Deaths", LocalPlayer.GetCustomProperty("Deaths", 0));
        properties.Add("Assists", LocalPlayer.GetCustomProperty("Assists", 0));
                        
        properties.Add("Head", Head.Key);
        properties.Add("Body", Body.Key);
        properties.Add("Legs", Leg.Key);
        properties.Add("IsBot", true);

        properties.Add("Gun", Weapon.Key);

        properties.Add("Effects", LocalPlayer.GetCustomProperty("Effects", (int[])null));

        properties.Add("Team", (int)LocalPlayer.PlayerTeam);

        return properties;
    }

    /// <summary>
    /// At level 3 or below the bot gets a fixed starter set. Otherwise each slot gets a random
    /// piece within the room's level range that is not bought with Hard currency; shuffling by a
    /// random key and then taking the first match is what makes the pick random.
    /// </summary>
    private void EquipArmor()
    {
        if (RoomPlayerLevel <= 3)
        {
            Head = StuffManager.Instance.Armors.FirstOrDefault(h => h.Key == "head3");
            Body = StuffManager.Instance.Armors.FirstOrDefault(h => h.Key == "body1");
            Leg = StuffManager.Instance.Armors.FirstOrDefault(h => h.Key == "legs1");
        }
        else
        {
            Head = StuffManager.Instance.Armors.OrderBy(h => Rand.Next()).FirstOrDefault(h => h.Level >= RoomMinLevel && h.Level <= RoomMaxLevel && h.Slot == EquipItem.SlotEnum.Headgear && h.CurrencyType != CurrencyEnum.Hard);
            Body = StuffManager.Instance.Armors.OrderBy(h => Rand.Next()).FirstOrDefault(h => h.Level >= RoomMinLevel && h.Level <= RoomMaxLevel && h.Slot == EquipItem.SlotEnum.Body && h.CurrencyType != CurrencyEnum.Hard);
            Leg = StuffManager.Instance.Armors.OrderBy(h => Rand.Next()).FirstOrDefault(h => h.Level >= RoomMinLevel && h.Level <= RoomMaxLevel && h.Slot == EquipItem.SlotEnum.Legs && h.CurrencyType != CurrencyEnum.Hard);
        }
    }

    /// <summary>
    /// First tries guns no higher than the bot's own level, then widens to the room maximum. Melee
    /// guns, Hard-currency guns and guns with a price of zero are excluded. The gun key is
    /// published at once.
    /// </summary>
    private void EquipWeapon()
    {
        Weapon = StuffManager.Instance.Guns.OrderBy(w => Rand.Next()).FirstOrDefault(w => w.Level >= RoomMinLevel && w.Level <= RoomPlayerLevel && w.CurrencyType != CurrencyEnum.Hard && w.MeshType != Gun.MechEnum.Melee && w.Price > 0);
        if (Weapon == null)
        {
            Weapon = StuffManager.Instance.Guns.OrderBy(w => Rand.Next()).FirstOrDefault(w => w.Level >= RoomMinLevel && w.Level <= RoomMaxLevel && w.CurrencyType != CurrencyEnum.Hard && w.MeshType != Gun.MechEnum.Melee && w.Price > 0);
        }
        
        var properties = new Hashtable();
        properties.Add("Gun", Weapon.Key);
        LocalPlayer.SetCustomProperties(properties);
    }

    /// <summary>
    /// At level 3 or below the bot has half HP. Otherwise HP scales by two percentages: EffectiveHp
    /// 100, difficulty 80 and RandomGameValue 90 give 100 × 0.8 × 0.9 = 72.
    /// </summary>
    protected override void Spawn()
    {
        if (RoomPlayerLevel <= 3)
        {
            CurrentHp = EffectiveHp * 0.5f;
        }
        else
        {
            CurrentHp = EffectiveHp * (NpcManager.Instance.GetBotDifficulty() / 100f) * (RandomGameValue / 100f);
        }

        spawnTick = Time.time;

        // Node history restarts from the spawn node.
        OldNodes = new List<Node>();
        OldNodes.Add(CurrentNode);

        Position = CurrentNode.Position;
        LocalPlayer.AddEffectProperty(0);
        isLife = true;
        SendSpawn(Position);
        SyncPropsAndSpawn(false);
        Status = StatusEnum.Game;
        NeedMove = true;
    }

    /// <summary>
    /// Picks the nearest player that passes IsCanHit. Between scans, the previous target is kept.
    /// </summary>
    protected override void FindTarget()
    {
        if (findTargetTick + 1 < Time.time)
        {
            CurrentTarget = Players.Where(o => IsCanHit(o))
                .OrderBy(o => Vector2.Distance(o.Position, Position))
                .FirstOrDefault();
            findTargetTick = Time.time;
        }
    }

    /// <summary>
    /// Rejects the bot itself, invulnerable or dead players, and teammates in Team or Zombie games.
    /// In IronShell mode, that mode's CanHit has the final say.
    /// </summary>
    public bool IsCanHit(BasePlayer enemy)
    {
        if (enemy.ID == LocalPlayer.ID)
        {
            return false;
        }

        if (enemy.Invulnerable || !enemy.Alive)
        {
            return false;
        }

        if (Client.Instance.CurrentGameType == GameTypeEnum.Team || Client.Instance.CurrentGameType == GameTypeEnum.Zombie)
        {
            if (enemy.PlayerTeam == LocalPlayer.PlayerTeam)
            {
                return false;
            }
        }

        if (NpcManager.Instance.NpcMode is IronShellMode)
        {
            return (NpcManager.Instance.NpcMode as IronShellMode).CanHit(enemy, LocalPlayer);
        }

        return true;
    }

    /// <summary>
    /// Aims at the target every tick, but fires only when in range, off cooldown and in line of
    /// sight. After a shot it may start a 2-second stop.
    /// </summary>
    protected void Shoot()
    {        
        if (CurrentTarget != null)
        {
            var pos = Position + Vector2.up * 0.9f;
            var target = CurrentTarget.Position + Vector2.up * 0.9f;

            FireVector = (target - pos).normalized;

            // For the first second after spawning, the bot aims but does not fire.
            if (spawnTick > 0 && Time.time < spawnTick + 1)
            {
                return;
            }

            // Only targets within 8 units are fired on.
            if (Vector2.Distance(pos, target) < 8)
            {
                // Cooldown is in milliseconds. Low-level bots fire 30–60% slower and others up to
                // 10% slower: a 500 ms gun gives 0.65–0.8 s at level 3.
                float cooldown = Weapon.Cooldown / 1000f;

                if (RoomPlayerLevel <= 3)
                {
                    cooldown *= UnityEngine.Random.Range(1.3f, 1.6f);
                }
                else
                {
                    cooldown *= UnityEngine.Random.Range(1f, 1.1f);
                }

                if (Time.time > lastShoot + cooldown)
                {
                    // A hit on level geometry between the bot and the target stops the shot.
                    if (!Physics.Raycast(pos, FireVector, Vector2.Distance(pos, CurrentTarget.Position), Helper.GetLayerMask(LayerEnum.Level)))
                    {
                        // The spread half-angle is 32° at level 3 or below and 27° below level 6.
                        // Above that it is 10 / (RandomGameValue / 100): 20° at 50 and 5° at 200.
                        float maxAngle;
                        if (RoomPlayerLevel <= 3)
                        {
                            maxAngle = 35 + (-3);
                        }
                        else if (RoomPlayerLevel < 6)
                        {
                            maxAngle = 35 + (-8);
                        }
                        else
                        {
                            maxAngle = 10f * (1f / (RandomGameValue / 100f));
                        }

                        // Firing removes effect 0 early.
                        if (spawnTick > 0)
                        {
                            LocalPlayer.RemoveEffectProperty(0);
                        }

                        // Draws an angle in [-maxAngle, maxAngle] and adds its sine to the aim's
                        // y. With maxAngle 32 and a draw of 0.75 the angle is 16°, which adds
                        // about 0.276 to y. The result is not renormalized.
                        var fireVector = FireVector + new Vector2(0, (float)Math.Sin(Mathf.Deg2Rad * (Rand.NextDouble() - 0.5d) * 2.0d * maxAngle));

                        SendShoot(pos, fireVector);
                        Sync(Constants.UltraKillEventCodes.Shoot, new object[] { fireVector });

                        lastShoot = Time.time;
                        // A shot triggers a 2-second stop only when the bot is moving and
                        // stopMoveTimeout has passed since the last stop or resume.
                        if (Time.time > stopMoveTick + stopMoveTimeout && NeedMove)
                        {
                            NeedMove = false;
                            stopMoveTick = Time.time;
                            stopTime = 2f;
                        }
                    }
                }
            }
        }
        else
        {
            // With no target, the bot aims along its movement.
            FireVector = MoveVector;
        }
    }

    /// <summary>
    /// Makes sure a map and node exist, then sends a Respawn event with the node id, the full
    /// properties and the spawn flag.
    /// </summary>
    public override void SyncPropsAndSpawn(bool spawn)
    {
        if (CurrentMap == null)
        {
            GetInfoRoom();
        }

        if (CurrentNode == null)
        {
            CurrentNode = NpcManager.Instance.GetRespawnNode(CurrentMap);
        }

        Sync(Constants.UltraKillEventCodes.Respawn, new object[] { CurrentNode.Id, GetProperties(), spawn });
    }

    /// <summary>
    /// Takes control of the bot on this client: rebuilds gear from its synced keys and restores
    /// full HP. It also sets timers that Service relies on.
    /// </summary>
    public override void ToLocal()
    {
        isLocal = true;
        Head = StuffManager.Instance.Armors.FirstOrDefault(h => h.Key == (string)LocalPlayer.CustomProperties["Head"]);
        Body = StuffManager.Instance.Armors.FirstOrDefault(b => b.Key == (string)LocalPlayer.CustomProperties["Body"]);
        Leg = StuffManager.Instance.Armors.FirstOrDefault(l => l.Key == (string)LocalPlayer.CustomProperties["Legs"]);
        Weapon = StuffManager.Instance.Guns.FirstOrDefault(l => l.Key == (string)LocalPlayer.CustomProperties["Gun"]);
        CurrentHp = EffectiveHp;

        if (deadTick == 0 && !isLife)
        {
            // A dead bot taken over here respawns after about 7 seconds: 2 from this offset plus
            // the 5-second wait in Service.
            deadTick = Time.time + 2;
        }

        if (lastShoot == 0)
        {
            // The first shot is delayed by one cooldown.
            lastShoot = Time.time + Weapon.Cooldown / 1000f;
        }

        // Starting spawnTick makes the one-second no-fire window and the removal of effect 0
        // apply.
        if (spawnTick == 0)
        {
            spawnTick = Time.time;
        }
    }

    /// <summary>
    /// Sets Frags, Deaths and Assists to zero.
    /// </summary>
    public override void ResetGameInfo()
    {
        var properties = new Hashtable();
        properties.Add("Frags", 0);
        properties.Add("Deaths", 0);
        properties.Add("Assists", 0);

        LocalPlayer.SetCustomProperties(properties);
    }
}
