/*
 * Drives how a player character looks and moves on screen. Awake creates a kinematic Rigidbody,
 * records the capsule collider's shape, and collects the jetpacks, a respawn effect and the three
 * tagged body renderers. Each Update, once the room's game has started and a position has arrived,
 * it compares the Position field with the last sample to choose locomotion clips, shrink the
 * collider for crouching and power the jetpacks, then blends the aim clips from ShootingVector.
 * UpdateEffect, Shoot and the flare logic read weaponConfig, which ChangeGun assigns. On death
 * RagdollEnable hands the body to physics and the BodyRagdoll children.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Resources;
using UnityEngine;
using Random = UnityEngine.Random;

public class Avatar : MonoBehaviour
{
    /// <summary>
    /// Set from outside; Update plays the pin-pull sound once each time this becomes true, and
    /// alreadyPulledRing suppresses repeats until it turns false again.
    /// </summary>
    public bool IsGrenageInHand;
    /// <summary>
    /// Aim direction. The sign of x mirrors the model and the laser ray to face left or right, and
    /// its angle to the right axis sets the up/front/down weights in CheckTargeting.
    /// </summary>
    public Vector2 ShootingVector;
    /// <summary>
    /// Игрок стоит на земле
    /// </summary>
    public bool grounded;
    /// <summary>
    /// Наклон земли (если игрок стоит на ней, 0 - прямо, -1 и 1 - вертикально) 
    /// </summary>
    public float slope;

    /// <summary>
    /// Movement input; y below -0.7 selects sit clips, below -0.5 allows the crouch collider, and
    /// positive y drives jetpack power in the air.
    /// </summary>
    public Vector2 InputVector = Vector2.zero;

    /// <summary>
    /// Скорость для коллайдера при ragdoll mode
    /// </summary>
    public Vector3 velocityForRagdoll;
    protected Rigidbody rigidbody;
    protected bool isShooting = false;
    protected new Animation animation;
    private bool visible;
    protected List<Jetpack> jetpacklist;
    public CapsuleCollider capsule;
    public GameObject ray;
    /// <summary>
    /// Target position written from outside; CheckPositionAnimations derives speed and direction
    /// from this field, not from the transform.
    /// </summary>
    public Vector3 Position;
    /// <summary>
    /// Update skips all animation and aiming logic until this is true.
    /// </summary>
    public bool positionAlreadySet;

    /// <summary>
    /// Position and time of the last accepted movement sample. Moves under 0.05 units do not update
    /// them, so the elapsed time keeps growing while the player stands still.
    /// </summary>
    private Vector3 lastPosition;
    private float lastTimePositionChange;
    /// <summary>
    /// Time the current muzzle flare was shown; HideGunFlares resets it to NaN.
    /// </summary>
    private float flareOnFromTime = float.NaN;
    private float respTimeElapsed;
    private bool isMeleeGun;
    private float cooldownMeleeGun;
    /// <summary>
    /// Original collider shape, so ResizeCollider scales from it and restores it instead of
    /// compounding the scale on every call.
    /// </summary>
    private Vector3 startColliderCenter;
    private float startColliderHeight;
    private bool alreadyPulledRing;
    private Vector3 prewSpeed;
    private Material mainMat;
    private GameObject respEffect;
    private GameObject meleeEffectInstance;
    /// <summary>
    /// Remaining slow-down after a hit. Update counts it down and caps it at 0.5, and while it is
    /// positive MaxPlayerSpeed returns lower values that depend on damageStopMode.
    /// </summary>
    public float damageStopTime;
    public BattleTextTypeEnum damageStopMode;

    protected virtual void Awake()
    {
        // The body starts kinematic with gravity off, so physics does not move it until
        // RagdollEnable clears isKinematic; frozen Z and rotation keep it on the play plane.
        rigidbody = gameObject.AddComponent<Rigidbody>();
        rigidbody.useGravity = false;
        rigidbody.isKinematic = true;
        rigidbody.drag = 0.5f;
        rigidbody.interpolation = RigidbodyInterpolation.Interpolate;
        rigidbody.collisionDetectionMode = CollisionDetectionMode.Continuous;
        rigidbody.constraints = RigidbodyConstraints.FreezePositionZ | RigidbodyConstraints.FreezeRotation;
        animation = gameObject.GetComponentInChildren<Animation>();
        IsRagdoll = false;
        // The cast assumes the attached collider is a CapsuleCollider.
        capsule = collider as CapsuleCollider;
        startColliderCenter = capsule.center;
        startColliderHeight = capsule.height;
        jetpacklist = new List<Jetpack>();
        foreach (var jet in GetComponentsInChildren<Jetpack>())
        {
            jetpacklist.Add(jet);
        }
        // This GunPrefabInfo only carries the grenade explosion prefab in WallEffectPrefab.
        grenadeInfo = gameObject.AddComponent<GunPrefabInfo>();
        grenadeInfo.WallEffectPrefab = Resources.Load("Effects/grenade_explosive/prefab") as GameObject;
        // The respawn effect sits at the avatar origin and stays inactive until ShowSpawnEffect.
        respEffect = Instantiate(Resources.Load("_respawn/prefab")) as GameObject;
        respEffect.name = "resp";
        respEffect.transform.parent = transform;
        respEffect.transform.localPosition = Vector3.zero;
        respEffect.SetActive(false);
        // Fixed slots are 0 headgear, 1 body and 2 legs. A slot stays null if no tagged renderer
        // has that name, and UpdateEffect skips null slots. Each entry keeps the renderer's
        // original shared material so effect materials can be layered on and later removed.
        bodyRenderer = new RendInfo[3];
        foreach (var rock in transform.GetComponentsInChildren<SkinnedMeshRenderer>().Where(r => r.gameObject.tag == "bodyRenderer").ToArray())
        {
            var rd = new RendInfo { rend = rock, mat = rock.sharedMaterial };
            if (rock.name == "headgear")
                bodyRenderer[0] = rd;
            if (rock.name == "body")
                bodyRenderer[1] = rd;
            if (rock.name == "legs")
                bodyRenderer[2] = rd;
        }
    }

    public GunPrefabInfo grenadeInfo;

    /// <summary>
    /// Invisibility overrides everything: each body slot and weapon renderer gets only the stealth
    /// material. Otherwise weapon materials are restored, and each body slot gets one material per
    /// active effect followed by its own original material, with Union dropping duplicates. An
    /// empty effect list leaves each slot with just its original material.
    /// </summary>
    public void UpdateEffect(List<UsableItem.TypeEnum> currentEffects)
    {
        // With no weapon set nothing changes, including body materials.
        if (weaponConfig == null) return;
        if (currentEffects.Contains(UsableItem.TypeEnum.Invisibility))
        {
            foreach (var rend in bodyRenderer)
            {
                if (rend == null) continue;
                rend.rend.sharedMaterials = new[] { Resources.Load("Effects/stelth/effect") as Material };
            }
            foreach (var r in weaponConfig.Renderers)
            {
                r.Renderer.sharedMaterial = Resources.Load("Effects/stelth/effect") as Material;
            }
            return;
        }
        foreach (var r in weaponConfig.Renderers)
        {
            r.Renderer.sharedMaterial = r.Material;
        }
        var mm = new List<Material>();
        foreach (var eff in currentEffects)
        {
            if (eff == UsableItem.TypeEnum.Invulnerability)
                mm.Add(Resources.Load("Effects/invulnerable/effect") as Material);
            if (eff == UsableItem.TypeEnum.Berserk)
                mm.Add(Resources.Load("Effects/berserk/effect") as Material);
            if (eff == UsableItem.TypeEnum.Shield)
                mm.Add(Resources.Load("Effects/Shield/effect") as Material);
            if (eff == UsableItem.TypeEnum.Regeneration)
                mm.Add(Resources.Load("Effects/Regeneration/effect") as Material);
            if (eff == UsableItem.TypeEnum.Levitation)
                mm.Add(Resources.Load("Effects/Levitation/effect") as Material);
        }
        foreach (var rend in bodyRenderer)
        {
            if (rend == null) continue;
            var m = mm.Union(new[] { rend.mat });
            rend.rend.sharedMaterials = m.ToArray();
        }
    }

    public void ShowSpawnEffect()
    {
        // Deactivating first restarts the effect even when it is already active.
        respEffect.SetActive(false);
        respEffect.SetActive(true);
    }

    /// <summary>
    /// Aim and grenade clips play on layer 1 in Blend mode so they mix over the locomotion clips,
    /// at triple speed. Melee clips are then set to speed 1. Because melee_shoot_1 is in both lists
    /// it ends at speed 1, and it moves to layer 2 with recharge so both play above the aim layer.
    /// </summary>
    protected virtual void Start()
    {
        var ss = new[] { "melee_shoot_1", "shoot_front", "shoot_up", "shoot_down", "grenade_up", "grenade_front", "grenade_down" };
        foreach (var s in ss)
        {
            animation[s].blendMode = AnimationBlendMode.Blend;
            animation[s].layer = 1;
            animation[s].speed = 3f;
        }
        ss = new[] { "melee_shoot_1", "melee_idle", "melee_run" };
        foreach (var s in ss)
        {
            animation[s].blendMode = AnimationBlendMode.Blend;
            animation[s].layer = 1;
            animation[s].speed = 1f;
        }
        animation["melee_shoot_1"].layer = 2;
        animation["recharge"].layer = 2;
    }

    protected virtual void OnDestroy()
    {
    }

    private void LateUpdate()
    {

    }

    protected virtual void Update()
    {
        // Turns off a flare 0.1 s after ShowGunFlare. This runs before the state checks, so flares
        // still clear when the rest of Update returns early.
        if (flareOnFromTime != float.NaN && Time.time - flareOnFromTime > 0.1f)
        {
            HideGunFlares();
        }
        // Nothing else runs while disconnected or while the current room's game has not started.
        if (Client.Instance.State == ExitGames.Client.Photon.LoadBalancing.ClientState.Disconnected ||
            Client.Instance.CurrentRoom.GameStatus != GameRoom.GameStatusEnum.Started)
            return;

        // A ragdoll is driven by physics, and without a position there is nothing to compare the
        // last sample against.
        if (IsRagdoll || !positionAlreadySet) return;

        CheckPositionAnimations();
        CheckTargeting("shoot_up", "shoot_front", "shoot_down");

        if (IsGrenageInHand && !alreadyPulledRing)
        {
            alreadyPulledRing = true;
            if (weaponConfig != null)
                EffectManager.PlaySound(weaponConfig.gameObject, "pin_pull", 0f);
        }
        if (!IsGrenageInHand)
            alreadyPulledRing = false;
        if (ray != null)
        {
            // At x exactly 0 neither branch runs, so the ray keeps its previous mirroring.
            ray.transform.rotation = Quaternion.FromToRotation(Vector3.right, ShootingVector);
            if (ShootingVector.x > 0f)
                Helper.UpdateLocalScale(ray.transform, Vector3.one);
            if (ShootingVector.x < 0f)
                Helper.UpdateLocalScale(ray.transform, -Vector3.one);
        }
        if (damageStopTime > 0)
        {
            // Counts down toward 0; the clamp also caps any larger value at 0.5.
            damageStopTime = Mathf.Clamp(damageStopTime - Time.deltaTime, 0, 0.5f);
        }
    }

    public void SetLocalPosition(Vector3 pos, bool instant = true)
    {
        if (instant)
            transform.localPosition = pos;
        else
            transform.localPosition = Vector3.Lerp(transform.localPosition, pos, Time.deltaTime * 10f);
    }

    /// <summary>
    /// Mirrors the first child to face the aim, then sets the weights of the three aim clips. Melee
    /// weapons get only the facing change.
    /// </summary>
    private void CheckTargeting(string up, string front, string down)
    {
        if (ShootingVector.x < 0f)
        {
            Helper.UpdateLocalScale(transform.GetChild(0), new Vector3(-0.2f, -0.2f, -0.2f));
            transform.GetChild(0).eulerAngles = new Vector3(0.0f, 66.8f, 180.0f);
        }

        if (ShootingVector.x > 0f)
        {
            Helper.UpdateLocalScale(transform.GetChild(0), new Vector3(0.2f, 0.2f, 0.2f));
            transform.GetChild(0).eulerAngles = new Vector3(0.0f, 107f, 0.0f);
        }

        animation.SyncLayer(1);

        if (isMeleeGun)
        {
            return;
        }

        // Vector2.Angle is unsigned, 0 to 180. r is the fraction past the last multiple of 90:
        // aiming right and 30° up gives r = 1/3, so up gets 0.3 and front 0.67.
        var angle = Vector2.Angle(Vector2.right, ShootingVector);
        var r = (angle % 90) / 90;
        if (ShootingVector.x > 0)
        {
            if (ShootingVector.y > 0)
            {
                // Up is scaled by 0.9 only on the right-facing side.
                animation.Blend(up, r * 0.9f, 0);
                animation.Blend(front, (1 - r), 0);
                animation[down].weight = 0;
            }
            else if (ShootingVector.y == 0)
            {
                animation[up].weight = 0;
                animation.Blend(front, (1 - r), 0);
                animation[down].weight = 0;
            }
            else
            {
                animation[up].weight = 0;
                animation.Blend(front, (1 - r), 0);
                animation.Blend(down, r, 0);
            }
        }
        else if (ShootingVector.x == 0)
        {
            if (ShootingVector.y > 0)
            {
                animation.Blend(up, 1, 0);
                animation[front].weight = 0;
                animation[down].weight = 0;
            }
            else if (ShootingVector.y == 0)
            {
                animation[up].weight = 0;
                animation.Blend(front, 1, 0);
                animation[down].weight = 0;
            }
            else
            {
                animation[up].weight = 0;
                animation[front].weight = 0;
                animation.Blend(down, 1, 0);
            }
        }
        else
        {
            // Aiming left the angle runs from 90 to 180, so r grows toward horizontal and the
            // weights swap. At 150° r is 2/3, giving up 1/3 and front 2/3.
            if (ShootingVector.y > 0)
            {
                animation.Blend(up, 1 - r, 0);
                animation.Blend(front, r, 0);
                animation[down].weight = 0;
            }
            else if (ShootingVector.y == 0)
            {
                animation[up].weight = 0;
                animation.Blend(front, 1, 0);
                animation[down].weight = 0;
            }
            else
            {
                animation[up].weight = 0;
                animation.Blend(front, r, 0);
                animation.Blend(down, 1 - r, 0);
            }
        }
    }

    /// <summary>
    /// Only the local player records the weapon in the account and gets a laser ray. The previous
    /// swipe effect is destroyed on every change. A melee weapon gets a new swipe attached at the
    /// bone path, and any other weapon stops the three melee clips.
    /// </summary>
    public void ChangeGun(GameObject gunInst, Gun gun)
    {
        if (Player.IsLocal)
            LocalAccount.Instance.CurrentGame.EquipWeapon(gun);
        weaponConfig = gunInst.GetComponent<WeaponPrefabInfo>();
        isMeleeGun = gun.MeshType == Gun.GunMechTypeEnum.Melee;
        Destroy(meleeEffectInstance);
        if (isMeleeGun)
        {
            // The cast assumes a melee weapon prefab carries MeleePrefabInfo.
            var mInfo = (MeleePrefabInfo)weaponConfig;
            if (mInfo.SwipePrefab != null)
            {
                meleeEffectInstance = Instantiate(mInfo.SwipePrefab) as GameObject;
                meleeEffectInstance.transform.parent = transform.FindChild("radical_model/zero/bedro/flat");
                meleeEffectInstance.transform.localRotation = Quaternion.identity;
                meleeEffectInstance.transform.localPosition = Vector3.zero;
                meleeEffectInstance.transform.localScale = Vector3.one;
                mInfo.EffectInstance = meleeEffectInstance;
                // Shoot later sets the duration from the actual cooldown.
                mInfo.SetDuration(0);
            }
        }
        else
        {
            animation.Stop("melee_shoot_1");
            animation.Stop("melee_idle");
            animation.Stop("melee_run");
        }
        HideGunFlares();
        if (gun.MeshType == Gun.GunMechTypeEnum.Ranged && Player.IsLocal)
        {
            AddRayToGun(gunInst);
        }
    }

    /// <summary>
    /// Places the ray at the weapon's LaserRay marker. gunPrefabInfo casts weaponConfig, so the
    /// weapon must be assigned first.
    /// </summary>
    private void AddRayToGun(GameObject gunInstance)
    {
        ray = Instantiate(Resources.Load("Effects/ray/prefab")) as GameObject;
        ray.transform.parent = gunInstance.transform;
        ray.transform.localScale = Vector3.one;
        ray.transform.localPosition = gunPrefabInfo.LaserRay.localPosition; ;
        ray.transform.localRotation = Quaternion.Euler(new Vector3(0, 0, 0));
    }

    /// <summary>
    /// Direct casts of weaponConfig give null when no weapon is set and throw InvalidCastException
    /// when the weapon is of the other type.
    /// </summary>
    public GunPrefabInfo gunPrefabInfo { get { return (GunPrefabInfo)weaponConfig; } }

    public MeleePrefabInfo meleePrefabInfo { get { return (MeleePrefabInfo)weaponConfig; } }

    public WeaponPrefabInfo weaponConfig;

    /// <summary>
    /// Melee carriers normally move faster, 5.76 against 4.8. During damage slow-down, ranged or
    /// launcher hits slow more: melee drops to 4.32 or 4.8, other weapons to 2.4 or 3.36. For
    /// example, a ranged hit on a gun carrier halves 4.8 to 2.4.
    /// </summary>
    public float MaxPlayerSpeed
    {
        get
        {
            if (damageStopTime > 0)
            {
                if (Player.CurrentGun.MeshType == Gun.GunMechTypeEnum.Melee)
                {
                    if (damageStopMode == BattleTextTypeEnum.Launcher || damageStopMode == BattleTextTypeEnum.Ranged)
                        return 4.32f;
                    return 4.8f;
                }
                else
                {
                    if (damageStopMode == BattleTextTypeEnum.Launcher || damageStopMode == BattleTextTypeEnum.Ranged)
                        return 2.4f;
                    return 3.36f;
                }
            }
            if (Player.CurrentGun.MeshType == Gun.GunMechTypeEnum.Melee)
                return 5.76f;
            return 4.8f;
        }
    }
    public GamePlayer Player { get; set; }

    /// <summary>
    /// A grenade throw only reblends the aim layer with the grenade clips. A melee swing restarts
    /// at speed 0.6 / cooldown, so the clip advances 0.6 seconds per cooldown; a cooldown of 0.3
    /// gives speed 2.
    /// </summary>
    public virtual void Shoot(Vector3 position, Vector2 direction, bool isGrenade)
    {
        if (isGrenade)
        {
            CheckTargeting("grenade_up", "grenade_front", "grenade_down");
            return;
        }
        if (isMeleeGun)
        {
            animation["melee_shoot_1"].speed = 0.6f / Player.GetActualCooldown();
            meleePrefabInfo.SetDuration(Player.GetActualCooldown());
            animation.Stop("melee_shoot_1");
            animation.CrossFade("melee_shoot_1", 0.15f);
            return;
        }
        // A ranged shot spawns a flash offset from position by direction, destroys it after 0.3 s,
        // and parents it to the gun when gunPrefabInfo exists.
        var ps = Instantiate(Resources.Load("Effects/projectors/shoot_flash_prefab")) as GameObject;
        Destroy(ps, 0.3f);
        ps.transform.position = position + new Vector3(direction.x, direction.y, 0);
        if (gunPrefabInfo != null)
        {
            ps.transform.parent = gunPrefabInfo.transform;
        }
        // Stopping the aim clips before reblending makes each shot replay them from the start.
        animation.Stop("shoot_up");
        animation.Stop("shoot_down");
        animation.Stop("shoot_front");
        CheckTargeting("shoot_up", "shoot_front", "shoot_down");
        ShowGunFlare();
    }

    private void ShowGunFlare()
    {
        // Enables one random flare and stamps the time, so Update hides it 0.1 s later.
        flareOnFromTime = Time.time;
        if (gunPrefabInfo != null && gunPrefabInfo.flares.Length > 0)
            gunPrefabInfo.flares[Random.Range(0, gunPrefabInfo.flares.Length)].enabled = true;
    }

    private void HideGunFlares()
    {
        // flareOnFromTime is only cleared when the weapon is a gun.
        if (weaponConfig != null && weaponConfig is GunPrefabInfo && gunPrefabInfo.gameObject != null)
        {
            foreach (var flare in gunPrefabInfo.flares)
            {
                flare.enabled = false;
            }
            flareOnFromTime = float.NaN;
        }
    }

    private void CheckPositionAnimations()
    {
        // Casts 1 unit down from 0.5 above the origin, so level geometry up to 0.5 below the feet
        // counts as ground.
        grounded = Physics.Raycast(new Ray(transform.position + Vector3.up * 0.5f, Vector3.down),
                                   1.0f, Helper.GetLayerMask(LayerEnum.Level));
        var pos = new Vector3(Position.x, Position.y, 0f);
        // Moves under 0.05 units count as standing. After 0.1 s without a move, idle or sit plays,
        // and this branch returns before the jetpacks and the sample are updated.
        if (Vector3.Distance(pos, lastPosition) < 0.05f)
        {
            if (Time.time - lastTimePositionChange > 0.1f)
            {
                if (InputVector.y < -0.7f)
                {
                    ResizeCollider(true);
                    animation.CrossFade("sit", 0.15f);

                    if (isMeleeGun)
                        animation.CrossFade("melee_idle", 0.15f);
                }
                else
                {
                    ResizeCollider(false);
                    animation.CrossFade("idle", 0.15f);
                    if (isMeleeGun)
                        animation.CrossFade("melee_idle", 0.15f);
                }
            }
            return;
        }
        // Speed is the distance since the last accepted sample over the time since then: 0.2 units
        // in 0.05 s gives 4.
        var v = pos - lastPosition;
        float moveTime = Time.time - lastTimePositionChange;
        var speedCalc = Mathf.Abs(v.magnitude / moveTime);
        var right = true;
        // Moving against the facing side selects the backward clips.
        if ((ShootingVector.x < 0 && v.x > 0) || (ShootingVector.x > 0 && v.x < 0))
            right = false;
        // The collider shrinks only when crouch input is held and speed is under 70% of the
        // maximum.
        ResizeCollider(InputVector.y < -0.5f && speedCalc < MaxPlayerSpeed * 0.7f);
        if (grounded)
        {
            // With a maximum of 4.8: below 0.48 plays idle or sit, below 3.36 plays walk or creep,
            // and anything faster plays run.
            if (speedCalc < MaxPlayerSpeed * 0.1f)
            {
                if (InputVector.y < -0.7f)
                {
                    animation.CrossFade("sit", 0.15f);
                }
                else
                {
                    animation.CrossFade("idle", 0.15f);
                    if (isMeleeGun)
                        animation.CrossFade("melee_idle", 0.15f);
                }
            }
            else if (speedCalc < MaxPlayerSpeed * 0.7f)
            {
                if (InputVector.y < -0.7f)
                {
                    if (right)
                    {
                        animation.CrossFade("sit_creep", 0.15f);
                        // Playback speed follows measured speed: walk and creep at 0.75× and run
                        // at 0.25×.
                        animation["sit_creep"].speed = speedCalc * 0.75f;
                    }
                    else
                    {
                        animation.CrossFade("sit_creep_back", 0.15f);
                        animation["sit_creep_back"].speed = speedCalc * 0.75f;
                    }
                }
                else if (right)
                {
                    animation.CrossFade("walk", 0.15f);
                    animation["walk"].speed = speedCalc * 0.75f;
                }
                else
                {
                    animation.CrossFade("walk_back", 0.15f);
                    animation["walk_back"].speed = speedCalc * 0.75f;
                }
            }
            else
            {
                if (right)
                {
                    animation.CrossFade("run", 0.15f);
                    animation["run"].speed = speedCalc * 0.25f;
                    if (isMeleeGun)
                    {
                        animation.Play("melee_run");
                        animation["melee_run"].speed = speedCalc * 0.25f;
                    }
                }
                else
                {
                    animation.CrossFade("run_back", 0.15f);
                    animation["run_back"].speed = speedCalc * 0.25f;
                }
            }
        }
        else
        {
            animation.CrossFade("fly", 0.5f);
        }
        if (grounded)
        {
            JeppackEnable(0f);
        }
        else
        {
            // In the air, power is input y times 5 clamped to 0..1, so y of 0.2 or more gives full
            // power and downward input gives none.
            JeppackEnable(Mathf.Clamp01(InputVector.y * 5f));
        }
        // Recorded only after a real move, so the next speed uses the time since this move.
        lastTimePositionChange = Time.time;
        lastPosition = pos;
    }

    protected virtual void FixedUpdate()
    {

    }

    /// <summary>
    /// Crouching scales center and height to 75% of the Awake values: a center y of 1 and height of
    /// 2 become 0.75 and 1.5, keeping the bottom at 0.
    /// </summary>
    private void ResizeCollider(bool isSit)
    {
        const float k = 0.75f;
        if (isSit)
        {
            capsule.center = startColliderCenter * k;
            capsule.height = startColliderHeight * k;
        }
        else
        {
            capsule.center = startColliderCenter;
            capsule.height = startColliderHeight;
        }
    }

    /// <summary>
    /// While the player has Invisibility, each jetpack is set to 0 whatever power is passed.
    /// </summary>
    public virtual void JeppackEnable(float power)
    {
        foreach (var jet in jetpacklist)
        {
            if (Player.IsHaveGearsEffect(UsableItem.TypeEnum.Invisibility))
            {
                jet.JetpackEnable(0f);
            }
            else
            {
                jet.JetpackEnable(power);
            }
        }
    }

    /// <summary>
    /// Melee kills use weak bones, and headshots push the head at 500 times vector. Normal,
    /// launcher and melee deaths apply an explosion impulse at vector with radius 3 to each
    /// BodyRagdoll; other modes push each part along vector times 10. Each part stores the killer.
    /// </summary>
    public void DieAnimationStart(BattleTextTypeEnum mode, Vector3 vector, GamePlayer killer)
    {
        RagdollEnable(true, mode == BattleTextTypeEnum.Melee);
        foreach (var jet in jetpacklist)
        {
            jet.RagdollForce(true);
        }
        if (mode == BattleTextTypeEnum.HeadShot && head != null)
        {
            head.AddForce(vector * 500);
        }
        foreach (var bdr in GetComponentsInChildren<BodyRagdoll>())
        {
            bdr.Killer = killer;
            if (mode == BattleTextTypeEnum.Normal || mode == BattleTextTypeEnum.Launcher || mode == BattleTextTypeEnum.Melee)
            {
                bdr.rigidbody.AddExplosionForce(10, vector, 3f, 0f, ForceMode.Impulse);
            }
            else
            {
                bdr.rigidbody.AddForce(vector * 10, ForceMode.Impulse);
            }
        }
    }
    public bool IsRagdoll { get; set; }
    public Rigidbody head;
    public RendInfo[] bodyRenderer;
    public class RendInfo
    {
        /// <summary>
        /// герндерер
        /// </summary>
        public Renderer rend;
        /// <summary>
        /// оригинальный материал
        /// </summary>
        public Material mat;
    }
    /// <summary>
    /// Enabling turns off animation and the capsule and makes the root body non-kinematic;
    /// disabling reverses all three. Each BodyRagdoll child gets the same state.
    /// </summary>
    public void RagdollEnable(bool enable, bool weakBones = false)
    {
        if (enable)
            HideGunFlares();
        IsRagdoll = enable;
        animation.Stop();
        animation.enabled = !enable;
        capsule.enabled = !enable;
        rigidbody.isKinematic = !enable;
        foreach (var bodyRagdoll in GetComponentsInChildren<BodyRagdoll>())
        {
            bodyRagdoll.StartRagdoll(enable, weakBones);
        }
    }

    /// <summary>
    /// Point on the capsule bounds nearest to 3 units above the origin, which lies at the top of
    /// the collider.
    /// </summary>
    public Vector3 TopColliderPoint { get { return capsule.ClosestPointOnBounds(transform.position + Vector3.up * 3f); } }
    public float HeadColliderRadius { get { return 0.3f; } }
    public bool Visible
    {
        get
        {
            return visible;
        }
        set
        {
            // Toggles each child renderer except those tagged meat, along with the capsule.
            // Becoming visible also hides flares and resets a model bone to local height 3.
            visible = value;
            foreach (var r in gameObject.GetComponentsInChildren<Renderer>())
            {
                if (r.tag != "meat")
                {
                    r.enabled = value;
                }
            }
            capsule.enabled = value;
            if (value)
            {
                HideGunFlares();
                transform.FindChild("radical_model/zero/bedro").localPosition = new Vector3(0f, 3f, 0f);
            }
        }
    }

    public void PlayReload()
    {
        // ReloadTime is in milliseconds, and the speed fits 0.6 clip-seconds into the reload: 1500
        // ms gives speed 0.4.
        animation["recharge"].speed = 0.6f / (Player.CurrentGun.ReloadTime / 1000f);
        animation.Stop("recharge");
        animation.CrossFade("recharge", 0.2f);
    }
}
