/*
 * Represents a zombie NPC as a player. The constructor picks its weapon from the zombie type and
 * takes its damage from the current ZombieMode. OnPlayerJoined builds the avatar, which stays
 * hidden until the first position update. Shots, deaths, respawns and grenades received from the
 * network drive the avatar and its effects, while Service fires any delayed melee hit. Damage
 * taken is not applied here: it is sent to the server only when this zombie is not local.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using ExitGames.Client.Photon.Lite;
using UnityEngine;
using ExitGames.Client.Photon.LoadBalancing;
using PlayerState = ExitGames.Client.Photon.LoadBalancing.Player;
using RoomInfo = ExitGames.Client.Photon.LoadBalancing.Room;
using Hashtable = ExitGames.Client.Photon.Hashtable;

public class ZombiePlayer : BasePlayer
{
    protected internal ZombiePlayer( string name, int actorID, bool isLocal, Hashtable actorProperties, ZombieTypeEnum type, float hp ) : base( name, actorID, isLocal, actorProperties )
    {
        zombieType = type;
        // The cast gives null if NpcMode is not a ZombieMode, and reading its DPS then throws, so
        // a ZombieMode must be active.
        int damage = (int)( NpcManager.Instance.NpcMode as ZombieMode ).ZombieDPS;
        if ( type == ZombieTypeEnum.Boss ) damage = (int)( NpcManager.Instance.NpcMode as ZombieMode ).ZombieBossDPS;
        Gun gunRange = new RifleGun();
        gunRange.MeshType = Gun.MechEnum.Rifle;
        gunRange.ItemType = InventoryItem.ItemTypeEnum.Weapon;
        gunRange.Key = "_zombie_range";
        gunRange.BulletMass = 2;
        gunRange.BulletSpeed = 10;
        gunRange.TotalBullets = 0;
        gunRange.Accuracy = 60;
        // The cast truncates, so a DPS of 45 gives 45 × 0.7 = 31.5, which becomes 31.
        gunRange.Damage = (int)( damage * 0.7f );

        Gun gunMelee = new MeleeGun();
        gunMelee.MeshType = Gun.MechEnum.Melee;
        gunMelee.Key = "_claw";
        gunMelee.Damage = damage;

        // Only the plain Zombie type shoots at range. Bosses and every other type use the claw.
        if ( zombieType == ZombieTypeEnum.Zombie )
        {
            gun = gunRange;
        }
        else
        {
            gun = gunMelee;
        }

        // A fractional hp is truncated and then raised by one, so 99.6 gives 100.
        TotalDurability = (int)hp + 1;
    }

    public override bool Invulnerable { get; set; }

    private Gun gun;
    public override Gun CurrentGun
    {
        get
        {
            return gun;
        }
    }

    private ZombieAvatar zombieAvatar;
    /// <summary>
    /// The pending melee hit. A new melee shot made before it fires replaces it.
    /// </summary>
    private ShootInfo delayedShoot;
    public override void Service()
    {
        base.Service();

        if ( delayedShoot != null && delayedShoot.ShootTime < Time.time )
        {
            delayedShoot.Shoot();
            delayedShoot = null;
        }
    }

    private GameObject PlayerGo;
    private ZombieTypeEnum zombieType;
    public override void OnPlayerJoined()
    {
        // The type name is lowercased, so a Boss loads "Armors/boss_zombie".
        string prefabAvatarPath = string.Format( "Armors/{0}_zombie", zombieType.ToString().ToLower() );
        PlayerGo = Object.Instantiate( EffectPool.Instance.LoadPrefab( prefabAvatarPath ) ) as GameObject;
        PlayerGo.name = "Zombie";
        zombieAvatar = PlayerGo.AddComponent<ZombieAvatar>();
        AttachedAvatar = zombieAvatar;
        AttachedAvatar.Player = this;
        AttachedAvatar.Visible = false;

        if ( gun.Prefab != null )
        {
            // First throws if the prefab has no "spit_holder" child, and the same applies to
            // "swipe_holder" below.
            Transform gunTransform = PlayerGo.GetComponentsInChildren<Transform>().First( o => o.name == "spit_holder" );
            GameObject gunPrefab = Object.Instantiate( gun.Prefab ) as GameObject;
            gunPrefab.transform.parent = gunTransform;
            gunPrefab.transform.localPosition = Vector3.zero;
            gunPrefab.transform.localRotation = Quaternion.identity;
            gunPrefab.transform.localScale = new Vector3( 1.001f, 1, 1 );
            gunPrefab.name = "gun";

            AttachedAvatar.weaponConfig = gunPrefab.GetComponent<WeaponPrefabInfo>();
            if ( AttachedAvatar.weaponConfig is MeleePrefabInfo )
            {
                MeleePrefabInfo meleeConfig = ( AttachedAvatar.weaponConfig as MeleePrefabInfo );
                if ( meleeConfig.SwipePrefab != null )
                {
                    GameObject swipeGo = Object.Instantiate( meleeConfig.SwipePrefab ) as GameObject;
                    swipeGo.transform.parent = AttachedAvatar.GetComponentsInChildren<Transform>().First( o => o.name == "swipe_holder" );
                    swipeGo.transform.localRotation = Quaternion.identity;
                    swipeGo.transform.localPosition = Vector3.zero;
                    swipeGo.transform.localScale = Vector3.one;
                    meleeConfig.EffectInstance = swipeGo;
                    meleeConfig.SetDuration( 0 );
                }
            }
        }
    }

    public override void OnPlayerLeaved()
    {
        DeleteAvatar();
    }

    public override float GetActualCooldown()
    {
        // A fixed value that ignores the weapon and any gear effects.
        return 0.5f;
    }

    public override void ReciveDie( int killerId, BattleDamageTypeEnum mode, bool isHeadshot, Vector3 vector, IEnumerable<int> assist )
    {
        string soundKey = "Sounds/zombie/" + ( zombieType == ZombieTypeEnum.Boss ? "boss_die" : "die" );
        EffectManager.PlayRandom( PlayerGo, soundKey );

        Alive = false;
        // A killer id missing from the room leaves the killer null.
        BasePlayer killer = Client.Instance.CurrentRoom.Players.ContainsKey( killerId ) ? Client.Instance.CurrentRoom.Players[killerId] : null;
        AttachedAvatar.DieAnimationStart( mode, isHeadshot, vector, killer );

        // Kill stats are credited only when another player in the room, and a GamePlayer at that,
        // made the kill. Self-kills give no stats.
        if ( killerId != ID && Client.Instance.CurrentRoom.Players.ContainsKey( killerId ) )
        {
            killer = Client.Instance.CurrentRoom.Players[killerId];
            if ( killer is GamePlayer )
            {
                ( killer as GamePlayer ).CalcKillStat( this, mode, isHeadshot );
            }
        }
    }

    public override void TakeDamage( BasePlayer damager, float damage, BattleDamageTypeEnum mode, bool isHeadshot, Vector3 vector )
    {
        if ( !Alive || Invulnerable )
        {
            return;
        }

        // A headshot doubles the damage before any melee scaling.
        if ( isHeadshot ) damage *= 2;

        // Melee damage counts as a percentage of TotalDurability. With 200 durability, a 10 hit
        // deals 20, and as a headshot (20%) it deals 40.
        if ( mode == BattleDamageTypeEnum.Melee )
        {
            float totalHp = TotalDurability;
            damage = totalHp * ( damage / 100 );
        }
        // A local zombie sends nothing and takes no damage here.
        if ( IsLocal == false )
        {
            Client.Instance.SendDamage( damager.ID, ID, damage, mode, isHeadshot, vector );
        }
    }

    public override void ShootRecive( Vector3 position, Vector2 direction )
    {
        EffectManager.PlayRandom( PlayerGo, "Sounds/zombie/attack" );

        ShootingVector = direction;
        AttachedAvatar.Shoot( position, direction, false );

        if ( CurrentGun.MeshType == Gun.MechEnum.Melee )
        {
            // The cooldown is divided by 1000, so 1000 gives 1, Berserk brings it to about 0.667,
            // and the hit delay is 0.3 of that, about 0.2.
            float cooldown = CurrentGun.Cooldown / 1000;
            if ( IsHaveGearsEffect( UsableItem.TypeEnum.Berserk ) )
            {
                cooldown = cooldown / 1.5f;
            }
            Vector2 normalMeleeVector = Vector2.zero;
            // Melee hits only go straight left or right, and an x of exactly 0 counts as right.
            if ( direction.x < 0 )
            {
                normalMeleeVector = new Vector2( -1, 0 );
            }
            else
            {
                normalMeleeVector = new Vector2( 1, 0 );
            }
            delayedShoot = new ShootInfo( cooldown * 0.3f, position, normalMeleeVector, this, CurrentGun, AttachedAvatar.weaponConfig );
        }
        else
        {
            // Ranged shots fire at once, with no delay.
            CurrentGun.Shoot( position, direction, this, AttachedAvatar.gunPrefabInfo );
        }
    }

    public override void SetPositionParameters( Vector2 pos, Vector2 inputVector, Vector2 fireVector, bool isGrenadeInHand, bool spawn )
    {
        LastPosition = Position;
        Position = pos;

        // Adds up how far update gaps stray from the expected 0.1 seconds. A gap of 0.15 adds
        // 0.05, and the sum goes back to zero once it passes ±0.1.
        deltaS += Time.time - PositionSync - 0.1f;
        if ( deltaS < -0.1f || deltaS > 0.1f )
        {
            deltaS = 0f;
        }

        LastPositionSync = PositionSync;
        PositionSync = Time.time;
        if ( AttachedAvatar != null )
        {
            // The avatar is shown on the first update, and on every update for bots.
            if ( AttachedAvatar.positionAlreadySet == false || IsBot )
            {
                if ( AttachedAvatar.Visible == false )
                {
                    AttachedAvatar.Visible = true;
                }
            }
            AttachedAvatar.positionAlreadySet = true;

            AttachedAvatar.Position = Position;
            AttachedAvatar.InputVector = inputVector;
            AttachedAvatar.IsGrenageInHand = isGrenadeInHand;

            if ( IsLocal == false )
            {
                // Vector2.Lerp clamps its factor, so once a frame takes longer than 0.025 seconds
                // the aim snaps straight to fireVector.
                ShootingVector = Vector2.Lerp( ShootingVector, fireVector, Time.deltaTime * 40 );
            }
        }
    }

    public override void ReciveRespawn( Vector3 pos )
    {
        base.ReciveRespawn( pos );

        if ( zombieType == ZombieTypeEnum.Boss )
        {
            EffectManager.PlaySoundNormal( AttachedAvatar.gameObject, Loader.GetSound( "bwong" ), 1 );
        }
        else
        {
            EffectManager.PlayRandom( AttachedAvatar.gameObject, "Sounds/zombie/idle" );
        }
    }

    public override void GrenadeThrowRecive( Vector3 position, Vector2 direction, int actionType )
    {
        if ( AttachedAvatar == null )
        {
            return;
        }

        // Only action type 1 does anything. The blast deals three times the current gun's damage,
        // and each one adds a new GunPrefabInfo component to the avatar.
        bool isExplode = actionType == 1;
        if ( isExplode )
        {
            GunPrefabInfo gunPrefabInfo = ( AttachedAvatar.gameObject.AddComponent<GunPrefabInfo>() );
            gunPrefabInfo.WallEffectPrefab = EffectPool.Instance.LoadPrefab( "Effects/zombie_aoe/zombie_aoe" );
            Gun gunconfig = new LauncherGun();
            gunconfig.Damage = CurrentGun.Damage * 3;
            gunconfig.Custom = 2;

            Rocket rocket = BulletPool.Instance.GetFreeBullet<Rocket>( 1001 );
            rocket.Detonate( position, gunconfig, this, gunPrefabInfo );

            zombieAvatar.ExplodeAoe();
        }
    }
}
