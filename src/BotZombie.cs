/*
 * Drives one zombie bot, either simulated on this client or mirrored from another. The constructor
 * sets health, speed and reach by zombie type, and Service sends each tick to BehaviourLocal or
 * BehaviourNetwork according to isLocal. In the local path, a Joined bot publishes its properties
 * and spawns on a random ground waypoint. A bot in the Game status then attacks, moves, retargets,
 * broadcasts and applies hits every tick, and once dead it is removed five seconds later.
 * CurrentTarget, primaryTarget, needMove and slowWalking are shared between targeting, attacking,
 * path choice and speed, so the order of these calls decides what each tick uses.
 */
using System.Collections.Generic;
using UniLinq;
using UnityEngine;

internal class BotZombie : BotBase
{
    /// <summary>
    /// Besides speed, the type decides attack reach, whether walls block an attack, grenade use,
    /// damage scaling and retaliation against distant attackers.
    /// </summary>
    public ZombieTypeEnum ZombieType;

    public BotZombie(string name, bool isLocal, float hp, ZombieTypeEnum type) : base(name, isLocal)
    {
        this.MaxHealth = (int)hp;
        this.ZombieType = type;
        // Only Fat, Boss and Fast override MaxSpeed. Normal keeps the base speed but gets a reach
        // of 5 instead of the field's default of 1.
        switch (type)
        {
            case ZombieTypeEnum.Fat:
                this.MaxSpeed = 0.19f;
                break;
            case ZombieTypeEnum.Boss:
                this.MaxSpeed = 0.25f;
                break;
            case ZombieTypeEnum.Fast:
                this.MaxSpeed = 0.35f;
                break;
            case ZombieTypeEnum.Normal:
                this.attackDistance = 5;
                break;
        }
        // The bot's player record is a ZombiePlayer carrying the type and hp. The name is assigned
        // again right after.
        this.LocalPlayer = new ZombiePlayer(name, 100, false, null, type, hp);
        this.LocalPlayer.Name = name;
        // Picks a random value between 4 and 12 from the bot's own Rand.
        this.stopMoveTimeout = Helper.Range(this.Rand, 4f, 12f);
        this.SaveNodes = 0;
    }

    public int MaxHealth { get; private set; }

    public override void ResetGameInfo()
    {
    }

    protected override void Spawn()
    {
        // Health is refilled to MaxHealth on every spawn. Shuffling by Random.value makes the
        // spawn waypoint a random ground node, so the map needs at least one ground waypoint.
        this.CurrentHp = this.MaxHealth;
        this.spawnTick = UnityEngine.Time.time;
        this.CurrentNode = this.CurrentMap.WayPoints.OrderBy(b => UnityEngine.Random.value).FirstOrDefault(o => o.isGround);
        this.Position = this.CurrentNode.Position;
        this.isLife = true;
        this.SendSpawn(this.Position);
        this.SyncPropsAndSpawn(false);
        // Status becomes Game only after the spawn is sent, so the next BehaviourLocal tick runs
        // the Game branch instead of spawning again. The bot starts out wandering slowly.
        this.Status = StatusEnum.Game;
        this.needMove = true;
        this.slowWalking = true;
    }

    private float findTargetTick;
    protected override void FindTarget()
    {
        // Retargeting runs at most once per second, tracked by findTargetTick.
        if (UnityEngine.Time.time > this.findTargetTick + 1)
        {
            // A primaryTarget, set in CheckHits when a distant player hits a Boss or Fast zombie,
            // overrides everything else while it is still listed and alive.
            if (this.primaryTarget != null && this.Players.Contains(this.primaryTarget) && this.primaryTarget.Alive)
            {
                this.CurrentTarget = this.primaryTarget;
            }
            else
            {
                this.primaryTarget = null;
                // A valid current target is kept. Otherwise the bot picks the nearest alive
                // non-bot player other than itself, but only one closer than 8 units. For example,
                // at 7.5 units that player becomes the target and slow walking ends; at 9 units
                // there is no target and the bot keeps wandering slowly.
                if (this.CurrentTarget == null || !this.CurrentTarget.Alive || !this.Players.Contains(this.CurrentTarget))
                {
                    this.CurrentTarget = null;
                    this.slowWalking = true;
                    var nearestPlayer = this.Players.Where(o => !o.IsBot && o.Alive && o != this.LocalPlayer).OrderBy(o => UnityEngine.Vector2.Distance(o.Position, this.Position)).FirstOrDefault();
                    if (nearestPlayer != null && UnityEngine.Vector2.Distance(nearestPlayer.Position, this.Position) < 8)
                    {
                        this.slowWalking = false;
                        EffectManager.PlayRandom(this.LocalPlayer.AttachedAvatar.gameObject, "Sounds/zombie/idle");
                        this.CurrentTarget = nearestPlayer;
                    }
                }
            }
            this.findTargetTick = UnityEngine.Time.time;
        }
    }

    protected override void CheckEvents()
    {
    }

    public override void Service()
    {
        if (this.isLocal)
        {
            this.BehaviourLocal();
        }
        else
        {
            this.BehaviourNetwork();
        }
    }

    private void BehaviourLocal()
    {
        // One-time setup: room info and properties must be in place before Spawn syncs them.
        if (this.Status == StatusEnum.Joined)
        {
            this.GetInfoRoom();
            this.LocalPlayer.SetCustomProperties(this.GetProperties());
            this.Spawn();
        }
        else if (this.Status == StatusEnum.Game)
        {
            if (this.isLife)
            {
                // Attack runs first so it can clear or set needMove before MoveMap reads it. A
                // target found by FindTarget is only acted on from the next tick.
                this.Attack();
                this.MoveMap(this.needMove);
                this.FindTarget();
                this.SendMove(this.Position, this.MoveVector, this.FireVector, false);
                if (this.CurrentNode != null)
                {
                    // CurrentNode can be null, so its id is only synced when it is set.
                    this.Sync(1, this.CurrentNode.Id);
                }
                this.CheckHits();
            }
            else
            {
                // A deadTick of 0 means the death timer has not started. After more than 5 seconds
                // the bot is removed from NpcManager and the timer is reset.
                if (this.deadTick == 0)
                {
                    this.deadTick = UnityEngine.Time.time;
                }
                if (UnityEngine.Time.time > this.deadTick + 5)
                {
                    this.deadTick = 0;
                    NpcManager.Instance.RemoveBot(this.LocalPlayer.ID);
                    NpcManager.Instance.SetBotRoom();
                }
            }
        }
    }

    protected override Node GetNextNode()
    {
        // The fallback step is a random neighbour. A slow walker prefers a random ground neighbour
        // and falls back to any edge if none exists.
        Node exclude = null;
        if (this.slowWalking)
        {
            exclude = this.CurrentNode.Edges.OrderBy(o => this.Rand.Next()).FirstOrDefault(o => o.isGround);
        }
        if (exclude == null)
        {
            exclude = this.CurrentNode.Edges.GetRandomValue();
        }
        if (this.CurrentTarget == null)
        {
            return exclude;
        }
        // With a target, the goal is the waypoint nearest that target, searched with FindPath and
        // a limit of 100. The last entry of the returned path is taken as the next node, and a
        // slow walker accepts it only if it is ground.
        Node toNode = this.CurrentMap.WayPoints.OrderBy(o => UnityEngine.Vector2.Distance(o.Position, this.CurrentTarget.Position)).FirstOrDefault();
        List<PathPoint> pathPoints = this.FindPath(this.CurrentNode, toNode, 100);
        if (pathPoints == null)
        {
            return exclude;
        }
        if (pathPoints.Count > 0)
        {
            PathPoint pathPoint = pathPoints.Last();
            if (pathPoint.Point != null)
            {
                if (!this.slowWalking || pathPoint.Point.isGround)
                {
                    return pathPoint.Point;
                }
            }
        }
        return exclude;
    }

    private float stopTime;
    private float stopLastTime;
    /// <summary>
    /// Attack clears needMove while the target is in reach and the cooldown is over, so MoveMap
    /// stops the bot in place.
    /// </summary>
    private bool needMove = true;
    private float attackDistance = 1f;
    private BasePlayer primaryTarget;

    /// <summary>
    /// A mirrored bot only retargets, always moves and aims at the target's chest height (0.9 up).
    /// It never attacks or applies hits.
    /// </summary>
    private void BehaviourNetwork()
    {
        if (this.Status == StatusEnum.Game && this.isLife)
        {
            this.FindTarget();
            this.MoveMap(true);
            if (this.CurrentTarget != null)
            {
                this.FireVector = (this.CurrentTarget.Position + UnityEngine.Vector2.up * 0.9f - (this.Position + UnityEngine.Vector2.up * 0.9f)).normalized;
            }
            else
            {
                this.FireVector = this.MoveVector;
            }
            this.SendMove(this.Position, this.MoveVector, this.FireVector, false);
        }
    }

    protected bool slowWalking;
    /// <summary>
    /// Speed multipliers: being hurt halves the speed, chasing a primaryTarget multiplies it by 5,
    /// and slow walking on ground multiplies it by 0.2. For example, a hurt Fast zombie with a
    /// primaryTarget moves at 0.35×0.5×5 = 0.875, and an unhurt slow walker on ground moves at
    /// 0.35×0.2 = 0.07.
    /// </summary>
    protected override bool MoveToNode(Node node)
    {
        float speed = this.MaxSpeed;
        if (this.DamageStopTime > 0)
        {
            speed *= 0.5f;
        }
        if (this.primaryTarget != null)
        {
            speed *= 5f;
        }
        else if (this.slowWalking && this.CurrentNode.isGround)
        {
            speed *= 0.2f;
        }
        return this.MoveAction(node, speed);
    }

    private void Attack()
    {
        if (this.CurrentTarget != null)
        {
            Vector3 from3d = this.LocalPlayer.AttachedAvatar.transform.position;
            Vector2 from = new Vector2(from3d.x, from3d.y);
            // The muzzle offset comes from the avatar's transform: the gun barrel when the weapon
            // is a GunPrefabInfo, otherwise 0.9 up. It is then added to the logical Position.
            Vector2 shootPoint = this.LocalPlayer.AttachedAvatar.transform.TransformPoint(UnityEngine.Vector3.up * 0.9f);
            if (this.LocalPlayer.AttachedAvatar.weaponConfig != null && this.LocalPlayer.AttachedAvatar.weaponConfig is GunPrefabInfo)
            {
                shootPoint = this.LocalPlayer.AttachedAvatar.gunPrefabInfo.transform.TransformPoint(new Vector3(this.LocalPlayer.AttachedAvatar.gunPrefabInfo.barrel.x, this.LocalPlayer.AttachedAvatar.gunPrefabInfo.barrel.y));
            }
            Vector2 stepBarrel = shootPoint - from;
            Vector2 barrel = this.Position + stepBarrel;
            Vector2 to = this.CurrentTarget.Position + UnityEngine.Vector2.up * 0.9f;
            this.FireVector = (to - barrel).normalized;
            // Inside reach but still within the 1-second cooldown, needMove keeps whatever value
            // it had on an earlier tick.
            if (UnityEngine.Vector2.Distance(barrel, to) <= this.attackDistance)
            {
                if (UnityEngine.Time.time > this.lastShoot + 1)
                {
                    this.needMove = false;
                    // Normal zombies need a clear line to the target on the Level layer. A blocked
                    // line resumes walking without spending the cooldown.
                    if (this.ZombieType == ZombieTypeEnum.Normal && UnityEngine.Physics.Raycast(barrel, this.FireVector, UnityEngine.Vector2.Distance(barrel, this.CurrentTarget.Position), Helper.GetLayerMask(LayerEnum.Level)))
                    {
                        this.needMove = true;
                        this.FireVector = this.MoveVector;
                        return;
                    }
                    // Reaching the primaryTarget ends the forced pursuit, so normal targeting and
                    // speed take over again.
                    if (this.CurrentTarget == this.primaryTarget)
                    {
                        this.primaryTarget = null;
                    }
                    this.lastShoot = UnityEngine.Time.time;
                    // A Boss throws a grenade when at least two alive human players are within 2
                    // units. Otherwise it fires a normal shot.
                    if (this.ZombieType == ZombieTypeEnum.Boss && Client.Instance.Players.Count(o => o.Alive && !o.IsBot && UnityEngine.Vector3.Distance(this.Position, o.Position) < 2) > 1)
                    {
                        this.SendGrenade(barrel, this.FireVector, 1);
                        this.Sync(9, barrel, this.FireVector, 1);
                    }
                    else
                    {
                        this.SendShoot(barrel, this.FireVector);
                        this.Sync(2, this.FireVector);
                    }
                }
            }
            else
            {
                this.needMove = true;
                this.FireVector = this.MoveVector;
            }
        }
        else
        {
            this.needMove = true;
            this.FireVector = this.MoveVector;
        }
    }

    protected override void CheckHits()
    {
        foreach (DamagePacket dp in this.RecivedDamagePackets)
        {
            // Packets are adjusted before base.CheckHits applies them. For a Boss, mode-0 damage
            // becomes (25 / RealPlayerCount)% of its value: with 5 players, 40 damage gives
            // 40/100×5 = 2, and a headshot then makes it 3.
            if (this.ZombieType == ZombieTypeEnum.Boss && dp.Mode == 0)
            {
                dp.Damage = (dp.Damage / 100f) * (25f / Client.Instance.RealPlayerCount);
            }
            if (this.ZombieType == ZombieTypeEnum.Boss || this.ZombieType == ZombieTypeEnum.Fast)
            {
                BasePlayer player = Client.Instance.Players.FirstOrDefault(o => o.ID == dp.IdDamager);
                // Each packet from a damager more than 2 units away has a 30% chance to make that
                // damager the primaryTarget.
                if (player != null && UnityEngine.Vector3.Distance(this.Position, player.Position) > 2)
                {
                    if (UnityEngine.Random.value < 0.3f)
                    {
                        this.primaryTarget = player;
                    }
                }
            }
            if (dp.IsHeadshot)
            {
                dp.Damage *= 1.5f;
            }
        }
        base.CheckHits();
        // In BehaviourLocal, CheckHits is only called while the bot is alive, so the master counts
        // the death on the tick it happens.
        if (!this.isLife && Client.Instance.LocalPlayer.IsMasterClient)
        {
            (NpcManager.Instance.NpcMode as ZombieMode).ZombieDeaths++;
        }
    }

    /// <summary>
    /// Every bot gets the same appearance, a melee weapon, the IsBot flag and team 1, and keeps the
    /// effects already in its properties. As a side effect, the bot's team is set to Red.
    /// </summary>
    private ExitGames.Client.Photon.Hashtable GetProperties()
    {
        ExitGames.Client.Photon.Hashtable props = new ExitGames.Client.Photon.Hashtable();
        props.Add("Frags", 0);
        props.Add("Deaths", 0);
        props.Add("Assists", 0);
        props.Add("Head", "head1");
        props.Add("Body", "body1");
        props.Add("Legs", "legs1");
        props.Add("IsBot", true);
        props.Add("Gun", "melee1");
        props.Add("Effects", this.LocalPlayer.CustomProperties["Effects"]);
        props.Add("Team", 1);
        this.LocalPlayer.PlayerTeam = BasePlayer.TeamEnum.Red;
        return props;
    }

    public override void ToLocal()
    {
        // Taking over a bot refills health for every type except Boss, which keeps its current hp.
        this.isLocal = true;
        if (this.ZombieType != ZombieTypeEnum.Boss)
        {
            this.CurrentHp = this.MaxHealth;
        }
        // With no previous shot, lastShoot is set one second ahead, so the first attack can come
        // no sooner than two seconds after takeover.
        if (this.lastShoot == 0)
        {
            this.lastShoot = UnityEngine.Time.time + 1;
        }
    }

    public override void SyncPropsAndSpawn(bool spawn)
    {
        // The map and node are filled in lazily, so this also works before Spawn has run.
        if (this.CurrentMap == null)
        {
            this.GetInfoRoom();
        }
        if (this.CurrentNode == null)
        {
            this.CurrentNode = this.CurrentMap.WayPoints.OrderBy(b => this.Rand.Next()).FirstOrDefault();
        }
        this.Sync(5, this.CurrentNode.Id, this.GetProperties(), spawn);
    }
}
