/*
 * Base for bots that act as players in a Photon room: they walk a waypoint graph, take damage from
 * network events and broadcast their own spawn, movement, shots, grenades and deaths to the other
 * clients. OnEvent queues incoming damage, and CheckHits applies it one packet per call while also
 * decaying the slowdown that MoveToNode applies after a hit. MoveMap asks GetNextNode for a new
 * node once the last step arrived, steering by breadth-first search toward the waypoint nearest
 * CurrentTarget, and MoveAction then steps Position toward that node. NetworkSpawn has to run
 * first, because it loads the map, armor and CurrentNode that movement and EffectiveHp read.
 */
using ExitGames.Client.Photon;
using ExitGames.Client.Photon.Lite;
using UnityEngine;
using System;
using System.Collections.Generic;
using Random = System.Random;
using UniLinq;
using EventKeys = Constants.UltraKillEventCodes;

/// <summary>
/// One step of a search path: a waypoint plus a link back to the step it was reached from, so a
/// found path is rebuilt by following Previous back toward the start.
/// </summary>
internal class PathPoint
{
	public Node Point;
	/// <summary>
	/// Null only for the search's starting point; FindPath stops walking back there, so the start
	/// is never part of a returned path.
	/// </summary>
	public PathPoint Previous;

	public PathPoint(Node point)
	{
		Point = point;
	}
}

internal abstract class BotBase : Npc
{
	private Node currentNode;

	/// <summary>
	/// Time.time of the last NetworkShoot call.
	/// </summary>
	protected float lastShoot;

	protected float deadTick;

	/// <summary>
	/// Time.time of the last spawn that revived the bot; a spawn while already alive leaves it
	/// unchanged.
	/// </summary>
	protected float spawnTick;

	protected BasePlayer.TeamEnum team;

	protected int SaveNodes = 2;

	protected float stopMoveTick = 0;

	protected float stopMoveTimeout = 0;

	public abstract void ResetGameInfo();

	public abstract void SyncPropsAndSpawn(bool spawn);

	public abstract void ToLocal();

	protected abstract void Spawn();

	protected abstract void FindTarget();

	protected abstract void CheckEvents();

	public BotBase(string name, bool isLocal)
		: base(isLocal)
	{
        this.LocalPlayer = new GamePlayer(name, 100, false, null);
        this.LocalPlayer.Name = name;
		RecivedDamagePackets = new Queue<DamagePacket>();
		Assists = new List<int>();
		NpcEvents = new List<NpcEvent>();
		// Seeded from the name's hash, so two bots with the same name in one process draw the same
		// random sequence.
		Rand = new Random(name.GetHashCode());
		NeedMove = true;
		// Distance covered per MoveAction call at full speed; MoveToNode scales it down while a
		// hit slowdown is active.
		MaxSpeed = 0.23f;
	}

	#region Свойства

	protected int RoomMinLevel { get; private set; }

	protected int RoomMaxLevel { get; private set; }

	protected int RoomPlayerLevel { get; private set; }

	protected Gun Weapon { get; set; }

	protected ArmorItem Head { get; set; }

	protected ArmorItem Body { get; set; }

	protected ArmorItem Leg { get; set; }

	protected Vector2 MoveVector { get; set; }

	protected Vector2 FireVector { get; set; }

	protected Vector2 Position { get; set; }

	protected BasePlayer CurrentTarget { get; set; }

	protected WaypointMap CurrentMap { get; private set; }

	protected List<NpcEvent> NpcEvents { get; set; }

	protected bool NeedMove { get; set; }

	/// <summary>
	/// Remaining slowdown after a hit: set to 500 by CheckHits and lowered by 100 on each call,
	/// clamped to 0..1000.
	/// </summary>
	protected float DamageStopTime { get; set; }

	protected BattleDamageTypeEnum DamageStopType { get; private set; }

	public Queue<DamagePacket> RecivedDamagePackets { get; set; }

	protected bool isLife { get; set; }

	public float CurrentHp { get; set; }

	/// <summary>
	/// Sums health and armor over the head, body and leg items, so all three must already be set by
	/// NetworkSpawn.
	/// </summary>
	protected float EffectiveHp
	{
		get
		{
			return Head.Health + Head.Armor + Body.Health + Body.Armor + Leg.Health + Leg.Armor;
		}
	}

	public Node CurrentNode
	{
		get
		{
			return currentNode;
		}
		set
		{
			currentNode = value;
		}
	}

	protected List<Node> OldNodes { get; set; }

	protected bool DoneMove { get; set; }

	protected float MaxSpeed { get; set; }

	/// <summary>
	/// Set by GetInfoRoom to a value from 80 to 99, since Random.Next excludes its upper bound.
	/// </summary>
	public int RandomGameValue { get; set; }

	/// <summary>
	/// Ids of players who damaged this bot since its last death; SendDie reports and then clears
	/// them.
	/// </summary>
	protected List<int> Assists { get; set; }

	public int Id
	{
		get
		{
            return this.LocalPlayer.ID;
		}
	}

	public string Name
	{
		get
		{
			return this.LocalPlayer.Name;
		}
	}

	protected GameTypeEnum GameType { get; private set; }

	protected Random Rand { get; set; }

	#endregion

	#region Инициализация и получение данных комнаты

	/// <summary>
	/// Publishes default stats and gear before the base init: zeroed frags, deaths and assists, the
	/// first armor found for each slot, the first sniper gun, the bot flag and the team number.
	/// </summary>
	public override void Init(int id)
	{
		Hashtable properys = new Hashtable();
		properys.Add("Frags", 0);
		properys.Add("Deaths", 0);
		properys.Add("Assists", 0);
		properys.Add("Head", StuffManager.Instance.Armors.FirstOrDefault(h => h.Slot == EquipItem.SlotEnum.Headgear).Key);
		properys.Add("Body", StuffManager.Instance.Armors.FirstOrDefault(h => h.Slot == EquipItem.SlotEnum.Body).Key);
		properys.Add("Legs", StuffManager.Instance.Armors.FirstOrDefault(h => h.Slot == EquipItem.SlotEnum.Legs).Key);
		properys.Add("Gun", StuffManager.Instance.Guns.FirstOrDefault(g => g.MeshType == Gun.MechEnum.Sniper).Key);
		properys.Add("IsBot", true);
		properys.Add("Team", (int)localPlayer.PlayerTeam);

		this.LocalPlayer.SetCustomProperties(properys);

		base.Init(id);
	}

	/// <summary>
	/// Keeps at most one event per Key: a repeated key only refreshes the stored event's time.
	/// </summary>
	public void AddEvent(NpcEvent npcEvent)
	{
		var evnt = NpcEvents.FirstOrDefault(np => np.Key == npcEvent.Key);

		if (evnt != null)
		{
			evnt.UpdateTime(npcEvent.Time);
		}
		else
		{
			NpcEvents.Add(npcEvent);
		}
	}

	public override void Stop()
	{
		base.Stop();
        this.LocalPlayer.OnPlayerLeaved();
	}

	/// <summary>
	/// Reads room settings from the Photon room properties; CurrentMap is null when no loaded
	/// waypoint map has the room's map id.
	/// </summary>
	protected void GetInfoRoom()
	{
		RoomMinLevel = (int)PhotonProxy.Instance.Properties["C0"];
		RoomMaxLevel = (int)PhotonProxy.Instance.Properties["C1"];

		// Level bounds are remapped as stored: a minimum of 4 becomes 1 and a maximum of 3 becomes
		// 6; other values pass through.
		if (RoomMinLevel == 4) RoomMinLevel = 1;
		if (RoomMaxLevel == 3) RoomMaxLevel = 6;

		RoomPlayerLevel = WebClient.Instance.CharacterData.Level;
		int mapId = (int)PhotonProxy.Instance.Properties["C2"];

		CurrentMap = NpcManager.Instance.WaypointMaps.FirstOrDefault(m => m.Id == mapId);

		RandomGameValue = Rand.Next(80, 100);

		GameType = (GameTypeEnum)(int)PhotonProxy.Instance.Properties["C3"];
	}

	#endregion

    /// <summary>
    /// Applies at most one queued packet per call, so hits arriving together are spread over later
    /// calls. A headshot doubles the damage: 30 on 50 HP removes 60 and leaves -10, which counts as
    /// a death, raises Deaths by one, announces it through SendDie and Sync code 3, clamps HP to 0
    /// and clears isLife.
    /// </summary>
    protected virtual void CheckHits()
	{
		if (RecivedDamagePackets.Count > 0)
		{
			DamagePacket damagePacket = RecivedDamagePackets.Dequeue();
            DamageStopTime = 500;
            DamageStopType = (BattleDamageTypeEnum)damagePacket.Mode;

            float minDmg = 1;
            if (damagePacket.IsHeadshot)
            {
                minDmg = 2;
            }

            CurrentHp -= damagePacket.Damage * minDmg;

            if (CurrentHp <= 0)
			{
				BasePlayer player = LocalPlayer;
                int deaths = player.GetCustomProperty<int>("Deaths", 0);
				player.SetCustomProperty("Deaths", deaths + 1);

                SendDie(damagePacket.IdDamager, damagePacket.Mode, damagePacket.IsHeadshot, damagePacket.Direction);

				Sync(3, new object[] { damagePacket.IdDamager,
						   				damagePacket.Mode,
						   				damagePacket.IsHeadshot,
						   				damagePacket.Direction});
                CurrentHp = 0;
				isLife = false;
			}
		}

		// Runs on every call, hit or not: after a hit sets 500 this leaves 400, then 300, 200, 100
		// and 0 on the following calls without hits.
		DamageStopTime = Mathf.Clamp(DamageStopTime - 100, 0, 1000);
	}

	/// <summary>
	/// With move false, a bot already standing on its ground node stays put. Otherwise, once the
	/// last step arrived, a local bot picks its next node itself, while a remote bot keeps the node
	/// last set by NetworkMove.
	/// </summary>
	protected void MoveMap(bool move)
	{
		if (!move && CurrentNode.isGround && CurrentNode.Position == Position)
		{
            return;
		}

		if (DoneMove && isLocal)
		{
			CurrentNode = GetNextNode();
		}

		DoneMove = MoveToNode(CurrentNode);
	}

	/// <summary>
	/// Falls back to a random neighbor of the current node. With a target, it searches up to 100
	/// steps toward the waypoint closest to the target. A one-step path means the bot is adjacent
	/// to that waypoint: a ranged bot then wanders to a neighbor, a melee bot steps in. An empty or
	/// missing path also falls back.
	/// </summary>
	protected virtual Node GetNextNode()
	{
		var neighbor = CurrentNode.Edges.GetRandomValue();

        if (CurrentTarget != null)
        {
            Node closestNode = CurrentMap.WayPoints.OrderBy(o => Vector2.Distance(o.Position, CurrentTarget.Position)).ToList().FirstOrDefault();
            List<PathPoint> path = FindPath(CurrentNode, closestNode, 100);

            if (path != null)
            {
                if (path.Count > 0)
                {
                    if(LocalPlayer.CurrentGun.MeshType != Gun.MechEnum.Melee && path.Count < 2)
                    {
                        return neighbor;
                    }

                    // Paths run from the goal back toward the start, so the last entry is the node
                    // right after the current one.
                    PathPoint target = path.LastOrDefault();
                    if (target != null && target.Point != null)
                    {
                        return target.Point;
                    }
                }
            }
        }

		return neighbor;
	}

	/// <summary>
	/// Алгоритм BFS
	/// </summary>
	public List<PathPoint> FindPath(Node from, Node to, int steps)
	{
		PathPoint start = new PathPoint(from);
		PathPoint finish = new PathPoint(to);

		List<PathPoint> result = null;
		int count = 0;

		// Nodes are marked when dequeued, not when queued, so a node can be queued more than once
		// and each copy uses one step of the budget.
		HashSet<int> visited = new HashSet<int>();

		Queue<PathPoint> queue = new Queue<PathPoint>();
		queue.Enqueue(start);
		// count rises on every check, so with steps 100 at most 100 points are dequeued.
		while (queue.Count > 0 && (count++ < steps || steps < 0))
		{
			PathPoint point = queue.Dequeue();
			if (point.Point == finish.Point)
			{
				result = new List<PathPoint>();
				while (point.Previous != null)
				{
					result.Add(point);
					point = point.Previous;
				}
				break;
			}

			visited.Add(point.Point.Id);

			foreach (Node item in point.Point.Edges)
			{
				if (visited.Contains(item.Id))
				{
					continue;
				}

				PathPoint pPoint = new PathPoint(item);
				pPoint.Previous = point;
				queue.Enqueue(pPoint);
			}
		}

		return result;
	}

	/// <summary>
	/// During a hit slowdown, launcher or ranged damage halves the speed (0.23 to 0.115) and any
	/// other type cuts it to 70% (0.161).
	/// </summary>
	protected virtual bool MoveToNode(Node node)
	{
		float speed = MaxSpeed;
        if(DamageStopTime > 0)
        {
            speed *= DamageStopType == BattleDamageTypeEnum.Launcher || DamageStopType == BattleDamageTypeEnum.Ranged ? 0.5f : 0.7f;
        }

		return MoveAction(node, speed);
	}

	/// <summary>
	/// Returns true only on arrival: when the remaining distance is below speed, Position snaps
	/// onto the node instead of stepping past it.
	/// </summary>
	protected bool MoveAction(Node node, float speed)
	{
		MoveVector = (node.Position - Position).normalized;
		if (Vector2.Distance(node.Position, Position) < speed)
		{
			Position = node.Position;
			return true;
		}
		else
		{
			Position += MoveVector * speed;
		}

		return false;
	}

	/// <summary>
	/// Reads the sender's actor id from parameter 254, leaving 255 and a null player when it is
	/// absent; a Join from this bot's own player marks it Joined.
	/// </summary>
	public override void OnEvent(EventData photonEvent)
	{
		BasePlayer player = null;
		int id = 255;
		if (photonEvent[254] != null)
		{
			id = (int)photonEvent[254];
			player = PhotonProxy.Instance.GetLocalPlayer(id);
		}

		switch (photonEvent.Code)
		{
			case ExitGames.Client.Photon.LoadBalancing.EventCode.Join:
				{
					if (player.ID == this.LocalPlayer.ID)
					{
						Status = StatusEnum.Joined;
					}
				} break;
			case (byte)EventKeys.DamageInflicted:
				{
					var data = (photonEvent.Parameters[245] as Hashtable);
					// Field order in the payload, as Client.SendDamage writes it: 1 damager, 2 victim,
					// 3 damage, 4 mode, 6 headshot, 5 direction.
					var packet = new DamagePacket((int)data[(byte)2], (int)data[(byte)1], (float)data[(byte)3], (int)data[(byte)4], (bool)data[(byte)6], (Vector3)data[(byte)5]);

					if (packet.IdVictim == LocalPlayer.ID)
					{
						RecivedDamagePackets.Enqueue(packet);
					}
					// The sender is recorded once, and only when it reports its own hit on this
					// bot.
					if (packet.IdVictim == LocalPlayer.ID && id == packet.IdDamager && !Assists.Contains(id))
					{
						Assists.Add(id);
					}
				} break;
		}
	}

	public void SendSpawn(Vector2 position)
	{
		Hashtable evnt = new Hashtable();
		evnt[(byte)1] = new Vector3(position.x, position.y, 0);
		// Sent uncached to the other clients only, so players who join later do not receive it.
		PhotonProxy.Instance.OpRaiseEvent(this, (byte)EventKeys.Respawn, evnt, EventCaching.DoNotCache, ReceiverGroup.Others);
	}

	public void SendMove(Vector2 position, Vector2 moveVector, Vector2 fireVector, bool isGrenade = false)
	{
		Hashtable evnt = new Hashtable();
		evnt[(byte)1] = position;
		evnt[(byte)2] = moveVector;
		evnt[(byte)3] = fireVector;
		evnt[(byte)4] = isGrenade;
		PhotonProxy.Instance.OpRaiseEvent(this, (byte)EventKeys.Move, evnt, EventCaching.DoNotCache, ReceiverGroup.Others);
	}

	public void SendShoot(Vector2 position, Vector2 direction)
	{
		Hashtable evnt = new Hashtable();
		evnt[(byte)1] = position;
		evnt[(byte)2] = direction;
		PhotonProxy.Instance.OpRaiseEvent(this, (byte)EventKeys.Shoot, evnt, EventCaching.DoNotCache, ReceiverGroup.Others);
	}

	public void SendGrenade(Vector2 position, Vector2 direction, int actionType)
	{
		Hashtable evnt = new Hashtable();
		evnt[(byte)1] = position;
		evnt[(byte)2] = direction;
		evnt[(byte)3] = actionType;
		PhotonProxy.Instance.OpRaiseEvent(this, (byte)EventKeys.Grenade, evnt, EventCaching.DoNotCache, ReceiverGroup.Others);
	}

	/// <summary>
	/// The killer is removed first so it is not also listed as an assist; the list is then cleared
	/// for the next life.
	/// </summary>
	public void SendDie(int idKiller, int mode, bool isHeadshot, Vector2 direction)
	{
        Assists.Remove(idKiller);
		Hashtable evnt = new Hashtable();
		evnt[(byte)1] = idKiller;
		evnt[(byte)2] = Assists.ToArray();
		evnt[(byte)3] = mode;
		evnt[(byte)4] = new Vector3(direction.x, direction.y, 0);
        evnt[(byte)5] = isHeadshot;
        Assists.Clear();
        PhotonProxy.Instance.OpRaiseEvent(this, (byte)EventKeys.DieStat, evnt, EventCaching.DoNotCache, ReceiverGroup.Others);
	}

	/// <summary>
	/// GetInfoRoom must run first, because it sets the CurrentMap that the waypoint lookup reads.
	/// The spawn event, isLife and spawnTick change only when the bot was dead, so a spawn while
	/// alive just moves the bot and announces nothing.
	/// </summary>
	public void NetworkSpawn(int idWayoint, Hashtable props)
	{
		GetInfoRoom();

		Head = StuffManager.Instance.Armors.FirstOrDefault(h => h.Key == (string)props["Head"]);
		Body = StuffManager.Instance.Armors.FirstOrDefault(b => b.Key == (string)props["Body"]);
		Leg = StuffManager.Instance.Armors.FirstOrDefault(l => l.Key == (string)props["Legs"]);
		team = (BasePlayer.TeamEnum)(int)props["Team"];
		LocalPlayer.SetCustomProperties(props);
        LocalPlayer.PlayerTeam = team;

		CurrentNode = CurrentMap.WayPoints.FirstOrDefault(w => w.Id == idWayoint);
		OldNodes = new List<Node>();
		OldNodes.Add(CurrentNode);
		Status = StatusEnum.Game;

		Position = CurrentNode.Position;

        if (!isLife)
        {
            SendSpawn(Position);
            isLife = true;

            spawnTick = UnityEngine.Time.time;
        }
	}

	/// <summary>
	/// Ignored while dead; otherwise sets the node that MoveMap walks toward.
	/// </summary>
	public void NetworkMove(int idWayoint)
	{
		if (!isLife)
		{
			return;
		}

		CurrentNode = CurrentMap.WayPoints.FirstOrDefault(w => w.Id == idWayoint);
	}

	public void NetworkShoot(Vector2 fireVector)
	{
		FireVector = fireVector;

        // The shot is sent from 0.9 units above Position.
        Vector2 position = Position + new Vector2(0, 0.9f);
        SendShoot(position, FireVector);

		lastShoot = Time.time;
	}

	public void NetworkGrenade(Vector2 position, Vector2 direction, int actionType)
	{
		FireVector = direction;
		SendGrenade(position, direction, actionType);
	}

	/// <summary>
	/// Unlike CheckHits, this leaves CurrentHp and the Deaths property unchanged.
	/// </summary>
	public void NetworkDie(int damager, int mode, bool isHeadshot, Vector2 direction)
	{
		SendDie(damager, mode, isHeadshot, direction);
		isLife = false;
		deadTick = Time.time;
	}

}
