/*
 * Abstract networked player built on the load-balancing Player, holding a team, an attached
 * avatar, and the last two synced positions with their sync times. Service is meant to run
 * repeatedly: it syncs custom properties, then places the avatar between LastPosition and Position
 * according to time since the last position sync. CanHitBy combines invulnerability, the team rule
 * of team and zombie games, and the IronShell NPC mode's own check. Active effects live in an int
 * array custom property under "Effects". Subclasses supply damage, death, shooting and position
 * handling.
 */
using UnityEngine;
using ExitGames.Client.Photon.LoadBalancing;
using ExitGames.Client.Photon;
using System.Collections.Generic;
using System.Linq;


public abstract class BasePlayer : Player
{
	public enum TeamEnum { Blue, Red }

	public Dictionary<UsableItem.TypeEnum, float[]> statusesTime;

	// This player's total durability
	public virtual int TotalDurability { get; set; }

	public bool IsBot { get; set; }
	
	public AvatarBase AttachedAvatar
	{
		get;
		set;
	}

	public Vector2 Position
	{
		get;
		set;
	}

	public Vector2 LastPosition
	{
		get;
		set;
	}
	
	public float PositionSync
	{
		get;
		set;
	}

	public float LastPositionSync
	{
		get;
		set;
	}

	public bool Alive
	{
		get;
		set;
	}

	public abstract bool Invulnerable { get; set; }

	public virtual void TakeDamage(BasePlayer damager, float damage, BattleDamageTypeEnum mode, bool isHeadshot, Vector3 vector)	{	}

	public Vector2 ShootingVector
	{
		get;
		set;
	}

	public virtual Gun CurrentGun { get; set; }

	public abstract float GetActualCooldown();
	
	BasePlayer.TeamEnum plteam;
	public BasePlayer.TeamEnum PlayerTeam { get { return plteam; } set { plteam = value; } }

	protected float deltaS;

	private GameObject PlayerGo;

	public virtual void GrenadeThrowRecive(Vector3 position, Vector2 direction, int actionType)    {	}

	public virtual bool IsHaveGearsEffect(UsableItem.TypeEnum type)
	{
		return false;
	}

	public virtual bool IsHaveGearsEffectAny(params UsableItem.TypeEnum[] types)
	{
		return false;
	}

	protected internal BasePlayer(string name, int actorID, bool isLocal, Hashtable actorProperties)
		: base(name, actorID, isLocal, actorProperties)
	{
		
	}

	public override string ToString()
	{
		return string.Format("[{0}] {1}:{2}", GetType(), Name, ID);
	}

	public abstract void OnPlayerJoined();

	public abstract void OnPlayerLeaved();

	protected virtual void DeleteAvatar()
    {
		// Player cards are flagged for refresh even when no avatar is attached.
		PlayerInterface.inst.PlayerCardManager.NeedUpdateCards = true;
		if (AttachedAvatar != null)
			Object.Destroy(AttachedAvatar.gameObject);
	}

	public abstract void ReciveDie(int killerId, BattleDamageTypeEnum mode, bool isHeadshot, Vector3 vector, IEnumerable<int> assist);

	public virtual void Service()
	{
		SyncCustomProperties();

		float coeff = 1f;

		// A PositionSync of zero or less means no sync time is recorded, so coeff stays 1 and the
		// avatar sits exactly at Position.
		if (PositionSync > 0f)
		{
			float dR = Time.time - PositionSync + deltaS;
			// Progress over a 0.1 s window: dR = 0.05 gives 0.5 (halfway), dR = 0.2 clamps to 1,
			// and a negative dR (through deltaS) may go down to -0.5, placing the avatar behind
			// LastPosition.
			coeff = dR / 0.1f;
			coeff = Mathf.Clamp(coeff, -0.5f, 1f);
		}

		// lerp position
		Vector2 modelPosition = LastPosition + ((Position - LastPosition) * coeff);

		if(AttachedAvatar != null)
			AttachedAvatar.SetLocalPosition(modelPosition, false);
	}

	public abstract void SetPositionParameters(Vector2 pos, Vector2 inputVector, Vector2 fireVector, bool isGrenadeInHand, bool spawn = false);

	public bool CanHitBy(BasePlayer enemy)
	{
		if (Invulnerable)
			return false;

		// Teammates are shielded only in Team and Zombie game types; in any other type a same-team
		// player can be hit.
		if ((Client.Instance.CurrentGameType == GameTypeEnum.Team || Client.Instance.CurrentGameType == GameTypeEnum.Zombie) &&  PlayerTeam == enemy.PlayerTeam)
			return false;

		// IronShell mode decides only after the invulnerability and team checks have passed.
		if (NpcManager.Instance.NpcMode is IronShellMode)
			return (NpcManager.Instance.NpcMode as IronShellMode).CanHit(this, enemy);
		else
			return true;
	}

	public abstract void ShootRecive(Vector3 position, Vector2 direction);

    public virtual void ReciveRespawn(Vector3 pos)
	{
		AttachedAvatar.RagdollEnable(false, false);

		AttachedAvatar.SetLocalPosition(pos, true);
		// Setting both LastPosition and Position to the spawn point makes Service's lerp land on
		// pos whatever coeff is, so the avatar does not slide from where it died.
		LastPosition = pos;
		Position = pos;
		AttachedAvatar.Position = pos;
		AttachedAvatar.positionAlreadySet = false;

		AttachedAvatar.Visible = false;
		AttachedAvatar.ShowSpawnEffect();

		Alive = true;
	}

	public void AddEffectProperty(int type)
	{
		int[] effects = this.GetCustomProperty<int[]>("Effects", new int[0]);
		
		// Union also drops duplicates, so adding an effect already listed leaves the array
		// unchanged.
		int[] realEffects = effects.Union(new int[] { type }).ToArray();
		SetCustomProperty("Effects", realEffects);
	}

	public void RemoveEffectProperty(int type)
	{
		int[] effects = this.GetCustomProperty<int[]>("Effects", new int[0]);
		
		// Removes every occurrence of type; a type not in the list leaves it as it was.
		int[] realEffects = effects.Where(o => o != type).ToArray();
		SetCustomProperty("Effects", realEffects);
	}
}
