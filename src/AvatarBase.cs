/*
 * Drives the visual side of a networked player avatar: animation blending, model mirroring by aim
 * side, weapon attachments, muzzle flares, jetpacks, ragdoll death and gear-effect materials.
 * Awake caches the capsule's starting shape and the body renderers, and Start assigns the
 * upper-body clips to higher animation layers. Each Update then runs the locomotion and aim
 * blending, but only while a started room is connected, the avatar is not a ragdoll and
 * positionAlreadySet is true. Gameplay code feeds state in through Position, InputVector,
 * ShootingVector, ChangeGun, Shoot, UpdateEffect and DieAnimationStart.
 */
using System;
using System.Collections.Generic;
using UniLinq;

using UnityEngine;

public class AvatarBase : MonoBehaviour
{
	/// <summary>
	/// Backing field for Visible; setting the field directly skips the renderer and collider
	/// updates.
	/// </summary>
	private bool visible;
	public Vector2 InputVector = Vector2.zero;
	public bool IsGrenageInHand;
	public bool grounded;
	/// <summary>
	/// Last position at which movement was seen; CheckPositionAnimations compares it with Position
	/// to measure speed.
	/// </summary>
	private Vector3 lastPosition;
	public float slope;
	/// <summary>
	/// Time of the last measured move; it is not advanced while the avatar stands still, so a pause
	/// adds to the next elapsed time.
	/// </summary>
	private float lastTimePositionChange;
	public bool IsRagdoll { get; set; }
	/// <summary>
	/// The collider must be a CapsuleCollider, because its center and height are cached here for
	/// ResizeCollider to restore later.
	/// </summary>
	protected virtual void Awake()
	{
		this.flareOnFromTime = float.NaN;
		this.IsRagdoll = false;
		this.capsule = (this.collider as CapsuleCollider);
		this.startColliderCenter = this.capsule.center;
		this.startColliderHeight = this.capsule.height;

		// The x scale of the first child is used later as the magnitude for mirroring the model in
		// CheckTargeting.
		this.LocalScaleFactor = base.transform.GetChild(0).localScale.x;

		this.PrefabInfo = GetComponent<PrefabInfo>();
		// Records each body renderer with its starting shared material, so UpdateEffect can
		// rebuild material arrays on top of it.
		this.PrefabInfo.BodyRenderers = new List<RendererInfo>();
		foreach (SkinnedMeshRenderer renderer in this.PrefabInfo.BodySkinRenderers) {
			this.PrefabInfo.BodyRenderers.Add(new RendererInfo(renderer, renderer.sharedMaterial));
		}
	}

	public Vector3 velocityForRagdoll = Vector3.zero;

	public Vector3 TopColliderPoint {
		get {
			// Returns the point on the capsule's bounds nearest to a spot 3 units above the pivot,
			// which gives roughly the top of the collider.
			return this.capsule.ClosestPointOnBounds(base.transform.position + Vector3.up * 3f);
		}
	}

	public float HeadColliderRadius {
		get {
			return 0.3f;
		}
	}

	public bool Visible {
		get {
			return this.visible;
		}
		set {
			this.visible = value;
			// Renderers tagged "meat" keep their current enabled state. Every other child renderer
			// follows the new value.
			foreach (Renderer renderer in base.gameObject.GetComponentsInChildren<Renderer>()) {
				if (renderer.tag != "meat") {
					Helper.UpdateEnabled(renderer, value);
				}
			}
			this.capsule.enabled = value;
			if (this.weaponConfig != null) {
				// Weapon renderers are found under the weapon's parent, so this also covers
				// objects placed beside the weapon.
				foreach (Renderer weaponRenderer in this.weaponConfig.transform.parent.GetComponentsInChildren<Renderer>()) {
					Helper.UpdateEnabled(weaponRenderer, value);
				}
			}
			// Showing the avatar also turns off any flare that is still lit and moves the named
			// bone back to (0, 3, 0).
			if (value) {
				this.HideGunFlares();
				base.transform.FindChild("radical_model/zero/bedro").localPosition = new Vector3(0f, 3f, 0f);
			}
		}
	}

	public CapsuleCollider capsule;
	public GameObject ray;
	public Vector3 Position;

	public float MaxPlayerSpeed
	{
		get {
			// A melee weapon raises the reference speed used by the animation thresholds. At 5.76
			// the idle limit becomes 0.576 and the walk limit becomes 4.032.
			if (this.Player.CurrentGun.MeshType == Gun.MechEnum.Melee) {
				return 5.76f;
			}
			else {
				return 4.8f;
			}
		}
	}
	public Vector2 ShootingVector
	{
		get {
			return this.Player.ShootingVector;
		}
	}
	public GunPrefabInfo gunPrefabInfo {
		get {
			// This is an explicit cast, so a null weaponConfig gives null, but a weapon of another
			// WeaponPrefabInfo subtype throws an InvalidCastException.
			return (GunPrefabInfo)this.weaponConfig;
		}
	}
	public MeleePrefabInfo meleePrefabInfo {
		get {
			return (MeleePrefabInfo)this.weaponConfig;
		}
	}

	public PrefabInfo PrefabInfo { get; set; }
	public Animation Animator {
		get {
			return this.PrefabInfo.Animator;
		}
	}
	public bool positionAlreadySet;
	public GameObject head;
	protected virtual void Start()
	{
		// Aim and throw clips go on layer 1 at triple speed, so they play over the base locomotion
		// clips.
		string[] clipNames = new string[]{ "melee_shoot_1",  "shoot_front",  "shoot_up",  "shoot_down", "grenade_up", "grenade_front", "grenade_down"};
		foreach (string name in clipNames) {
			this.Animator[name].blendMode = AnimationBlendMode.Blend;
			this.Animator[name].layer = 1;
			this.Animator[name].speed = 3f;
		}
		// "melee_shoot_1" appears in both lists, so its speed ends at 1. The line below then moves
		// it and "recharge" to layer 2, above the aim poses. Each named clip must exist in the
		// Animation component.
		clipNames = new string[]{ "melee_shoot_1",  "melee_idle",  "melee_run"};
		foreach (string name in clipNames) {
			this.Animator[name].blendMode = AnimationBlendMode.Blend;
			this.Animator[name].layer = 1;
			this.Animator[name].speed = 1f;
		}
		this.Animator["melee_shoot_1"].layer = 2;
		this.Animator["recharge"].layer = 2;
	}

	protected virtual void OnDestroy()
	{}

	private void LateUpdate()
	{}

	protected virtual void Update()
	{
		// A flare stays lit for about 0.1 s after ShowGunFlare records its time.
		if (this.flareOnFromTime != float.NaN && Time.time - this.flareOnFromTime > 0.1f) {
			this.HideGunFlares();
		}
		// The position, aim, grenade and ray logic below runs only while a started room is
		// connected, the avatar is not a ragdoll and a position has arrived.
		if (Client.Instance == null || Client.Instance.CurrentRoom == null || Client.Instance.State == ExitGames.Client.Photon.LoadBalancing.ClientState.Disconnected || Client.Instance.CurrentRoom.GameStatus != GameRoom.GameStatusEnum.Started || this.IsRagdoll || !this.positionAlreadySet) {
			return;
		}
		this.CheckPositionAnimations();
		this.CheckTargeting("shoot_up", "shoot_front", "shoot_down");

		// The pin sound plays once when a grenade comes into hand. It can play again only after
		// IsGrenageInHand goes false and resets the flag.
		if (this.IsGrenageInHand && !this.alreadyPulledRing) {
			this.alreadyPulledRing = true;
			if (this.weaponConfig != null) {
				EffectManager.PlaySound(this.weaponConfig.gameObject, "pin_pull", 0f);
			}
		}
		if (!this.IsGrenageInHand) {
			this.alreadyPulledRing = false;
		}
		if (this.ray != null) {
			// The ray is turned from +x toward the aim. Its scale is flipped to -1 on the left
			// side so it mirrors with the model; a zero x leaves the last scale in place.
			this.ray.transform.rotation = Quaternion.FromToRotation(Vector3.right, this.ShootingVector);
			if (this.ShootingVector.x > 0f) {
				Helper.UpdateLocalScale(this.ray.transform, Vector3.one);
			}
			if (this.ShootingVector.x < 0f) {
				Helper.UpdateLocalScale(this.ray.transform, -Vector3.one);
			}
		}
		if (this.damageStopTime > 0f) {
			// Counts down by frame time and is clamped to 0 through 0.5. For example, 0.3 with a
			// 0.02 s frame gives 0.28, and any larger value is cut to 0.5.
			this.damageStopTime = Mathf.Clamp(this.damageStopTime - Time.deltaTime, 0f, 0.5f);
		}
	}

	public void SetLocalPosition(Vector3 pos, bool instant = true) {
		if (instant) {
			base.transform.localPosition = pos;
		}
		else {
			// The non-instant mode eases toward pos. At 60 fps each call covers about a sixth of
			// the remaining distance.
			base.transform.localPosition = Vector3.Lerp(base.transform.localPosition, pos, Time.deltaTime * 10f);
		}
	}

	/// <summary>
	/// Mirrors the model by aim side, then sets the weights of three aim poses. fraction is how far the
	/// aim angle sits into its 90° quadrant. For example, aiming right and up at 30° gives fraction =
	/// 0.333, so "up" gets 0.3 and "front" gets 0.667. Aiming left and up at 120° gives "up" 0.667
	/// and "front" 0.333.
	/// </summary>
	private void CheckTargeting(string up, string front, string down)
	{
		// An aim with x exactly 0 matches neither test, so the model keeps its last facing.
		if (this.ShootingVector.x < 0f) {
			Helper.UpdateLocalScale(base.transform.GetChild(0), -Vector3.one * this.LocalScaleFactor);
			base.transform.GetChild(0).eulerAngles = new Vector3(0f, 66.8f, 180f);
		}
		if (this.ShootingVector.x > 0f) {
			Helper.UpdateLocalScale(base.transform.GetChild(0), Vector3.one * this.LocalScaleFactor);
			base.transform.GetChild(0).eulerAngles = new Vector3(0f, 107f, 0f);
		}
		// SyncLayer(1) keeps the layer-1 aim clips in step with each other. Melee weapons get the
		// mirroring and sync but no aim pose blending.
		this.Animator.SyncLayer(1);
		if (this.isMeleeGun) {
			return;
		}
		// Vector2.Angle is unsigned, giving 0 to 180 degrees, so the sign of y chooses up or down.
		// Aiming right and down at -30° gives an angle of 30 and a fraction of 0.333, so "front"
		// is 0.667 and "down" 0.333.
		float angle = Vector2.Angle(Vector2.right, this.ShootingVector);
		float fraction = angle % 90f / 90f;
		if (this.ShootingVector.x > 0f) {
			if (this.ShootingVector.y > 0f) {
				this.Animator.Blend(up, fraction * 0.9f, 0f);
				this.Animator.Blend(front, 1f - fraction, 0f);
				this.Animator[down].weight = 0f;
			}
			else if (this.ShootingVector.y == 0f) {
				this.Animator[up].weight = 0f;
				this.Animator.Blend(front, 1f - fraction, 0f);
				this.Animator[down].weight = 0f;
			}
			else {
				this.Animator[up].weight = 0f;
				this.Animator.Blend(front, 1f - fraction, 0f);
				this.Animator.Blend(down, fraction, 0f);
			}
		}
		else if (this.ShootingVector.x == 0f) {
			if (this.ShootingVector.y > 0f) {
				this.Animator.Blend(up, 1f, 0f);
				this.Animator[front].weight = 0f;
				this.Animator[down].weight = 0f;
			}
			else if (this.ShootingVector.y == 0f) {
				this.Animator[up].weight = 0f;
				this.Animator.Blend(front, 1f, 0f);
				this.Animator[down].weight = 0f;
			}
			else {
				this.Animator[up].weight = 0f;
				this.Animator[front].weight = 0f;
				this.Animator.Blend(down, 1f, 0f);
			}
		}
		else if (this.ShootingVector.y > 0f) {
			this.Animator.Blend(up, 1f - fraction, 0f);
			this.Animator.Blend(front, fraction, 0f);
			this.Animator[down].weight = 0f;
		}
		else if (this.ShootingVector.y == 0f) {
			this.Animator[up].weight = 0f;
			this.Animator.Blend(front, 1f, 0f);
			this.Animator[down].weight = 0f;
		}
		else {
			this.Animator[up].weight = 0f;
			this.Animator.Blend(front, fraction, 0f);
			this.Animator.Blend(down, 1f - fraction, 0f);
		}
	}

	private Renderer healthBar;
	private GameObject shootLightFlash;
	public void ChangeGun(GameObject gunInst, Gun gun)
	{
		// Only the local player's equipped weapon is written to the local account.
		if (this.Player.IsLocal) {
			LocalAccount.Instance.CurrentGame.EquipWeapon(gun);
		}
		this.weaponConfig = gunInst.GetComponent<WeaponPrefabInfo>();
		this.isMeleeGun = (gun.MeshType == Gun.MechEnum.Melee);
		// The previous melee swipe effect is removed before a new weapon sets up its own.
		UnityEngine.Object.Destroy(this.meleeEffectInstance);
		if (this.isMeleeGun) {
			MeleePrefabInfo meleePrefabInfo = (MeleePrefabInfo)this.weaponConfig;
			if (meleePrefabInfo.SwipePrefab != null) {
				this.meleeEffectInstance = UnityEngine.Object.Instantiate(meleePrefabInfo.SwipePrefab) as GameObject;
				// The swipe is attached to a bone with its local transform reset, so it follows
				// the weapon hand. SetDuration(0) leaves it idle until Shoot passes a real
				// duration.
				this.meleeEffectInstance.transform.parent = base.transform.FindChild("radical_model/zero/bedro/flat");
				this.meleeEffectInstance.transform.localRotation = Quaternion.identity;
				this.meleeEffectInstance.transform.localPosition = Vector3.zero;
				this.meleeEffectInstance.transform.localScale = Vector3.one;
				meleePrefabInfo.EffectInstance = this.meleeEffectInstance;
				meleePrefabInfo.SetDuration(0f);
			}
		}
		else {
			// Melee clips run on layer 1, so they are stopped here or they would stay blended over
			// a ranged weapon.
			this.Animator.Stop("melee_shoot_1");
			this.Animator.Stop("melee_idle");
			this.Animator.Stop("melee_run");

			// A new flash projector is made for each ranged weapon and stays inactive until Shoot
			// places and shows it.
			this.shootLightFlash = UnityEngine.Object.Instantiate(Resources.Load("Effects/projectors/shoot_flash_prefab")) as GameObject;
			this.shootLightFlash.SetActive(false);
			if (gunPrefabInfo != null) {
				this.shootLightFlash.transform.parent = gunPrefabInfo.transform;
			}
		}
		// This runs after weaponConfig is replaced, so it acts on the new gun's flares.
		this.HideGunFlares();
		// Only the local player's sniper weapon gets the aiming ray.
		if (gun.MeshType == Gun.MechEnum.Sniper && this.Player.IsLocal) {
			this.AddRayToGun(gunInst);
		}
		// The gun's rigidbody is removed so physics does not move it while it is held.
		UnityEngine.Object.Destroy(gunInst.rigidbody);
	}

	private void AddRayToGun(GameObject gunInstance)
	{
		this.ray = (UnityEngine.Object.Instantiate(Resources.Load("Effects/ray/prefab")) as GameObject);
		this.ray.transform.parent = gunInstance.transform;
		this.ray.transform.localScale = Vector3.one;
		// The ray starts at the gun's LaserRay anchor. This needs weaponConfig to be a
		// GunPrefabInfo, or the cast in gunPrefabInfo fails.
		this.ray.transform.localPosition = gunPrefabInfo.LaserRay.localPosition;
		this.ray.transform.localRotation = Quaternion.Euler(new Vector3(0f, 0f, 0f));
	}

	public BasePlayer Player { get; set; }
	public float LocalScaleFactor { get; set; }
	public virtual void Shoot(Vector3 position, Vector2 direction, bool isGrenade)
	{
		if (this.Player == null) {
			return;
		}
		if (isGrenade) {
			// A grenade throw only re-blends the grenade aim poses from the current aim.
			this.CheckTargeting("grenade_up", "grenade_front", "grenade_down");
		}
		else if (this.isMeleeGun) {
			if (this.meleePrefabInfo == null) {
				return;
			}
			// The swing clip is scaled to the cooldown. For example, a cooldown of 0.3 gives 0.6 /
			// 0.3, a speed of 2.
			this.Animator["melee_shoot_1"].speed = 0.6f / this.Player.GetActualCooldown();

			this.meleePrefabInfo.SetDuration(this.Player.GetActualCooldown());

			// Stopping before the cross-fade makes a repeated swing start again from the
			// beginning.
			this.Animator.Stop("melee_shoot_1");
			this.Animator.CrossFade("melee_shoot_1", 0.15f);
		}
		else {
			if (this.shootLightFlash == null || this.gunPrefabInfo == null) {
				return;
			}
			// The flash is placed at the shot position plus the direction. It is then parented,
			// and Unity keeps the world position when a parent is set.
			this.shootLightFlash.transform.position = position + new Vector3(direction.x, direction.y, 0f);
			if (gunPrefabInfo != null) {
				this.shootLightFlash.transform.parent = gunPrefabInfo.transform;
			}
			this.shootLightFlash.GetComponent<ProjectorBehaviour>().FixScaleParent = base.transform.GetChild(0);
			this.shootLightFlash.SetActive(true);
			// The three aim clips are stopped and blended again so the recoil pose restarts for
			// each shot.
			this.Animator.Stop("shoot_up");
			this.Animator.Stop("shoot_down");
			this.Animator.Stop("shoot_front");
			this.CheckTargeting("shoot_up", "shoot_front", "shoot_down");
			this.ShowGunFlare();
		}
	}

	private void ShowGunFlare() {
		this.flareOnFromTime = Time.time;
		if (this.gunPrefabInfo != null && gunPrefabInfo.flares.Length > 0) {
			// One flare is chosen at random for each shot. Update hides it once 0.1 s has passed
			// since flareOnFromTime.
			this.gunPrefabInfo.flares[UnityEngine.Random.Range(0, this.gunPrefabInfo.flares.Length)].enabled = true;
		}
	}
	private void HideGunFlares() {
		// The type test comes before gunPrefabInfo is used, so melee weapons pass through without
		// the cast failing.
		if (this.weaponConfig != null && this.weaponConfig is GunPrefabInfo && gunPrefabInfo.gameObject != null) {
			foreach (Renderer render in this.gunPrefabInfo.flares) {
				render.enabled = false;
			}
			this.flareOnFromTime = float.NaN;
		}
	}

	private float flareOnFromTime;
	private float respTimeElapsed;

	/// <summary>
	/// moveSpeed is the speed since the last recorded move, measured against MaxPlayerSpeed. With 4.8:
	/// below 0.48 gives idle or sit, below 3.36 gives walk or creep, and above that gives run. For
	/// example, 0.2 units in 0.05 s is 4 units/s, which gives run at speed 1.0.
	/// </summary>
	protected virtual void CheckPositionAnimations()
	{
		// Grounded means a level-layer ray cast down from 0.5 units above the pivot hits within 1
		// unit, so ground up to 0.5 units below the feet counts.
		this.grounded = Physics.Raycast(new Ray(base.transform.position + Vector3.up * 0.5f, Vector3.down), 1f, Helper.GetLayerMask(new LayerEnum[]{ LayerEnum.Level}));
		Vector3 position = new Vector3(this.Position.x, this.Position.y, 0f);
		// A move of less than 0.05 units counts as standing still. Idle or sit is chosen only
		// after 0.1 s without a real move.
		if (Vector3.Distance(position, this.lastPosition) < 0.05f) {
			if (Time.time - this.lastTimePositionChange > 0.1f) {
				if (this.InputVector.y < -0.7f) {
					this.ResizeCollider(true);
					this.Animator.CrossFade("sit", 0.15f);
					if (this.isMeleeGun) {
						this.Animator.CrossFade("melee_idle", 0.15f);
					}
				}
				else {
					this.ResizeCollider(false);
					this.Animator.CrossFade("idle", 0.15f);
					if (this.isMeleeGun) {
						this.Animator.CrossFade("melee_idle", 0.15f);
					}
				}
			}
			// This early return also skips the jetpack update and the last-position record, so
			// both wait for the next real move.
			return;
		}
		else {
			Vector3 delta = position - this.lastPosition;
			// elapsed is at least one frame here because the stationary branch returns early. This
			// keeps the speed finite after a pause.
			float elapsed = Time.time - this.lastTimePositionChange;
			float moveSpeed = Mathf.Abs(delta.magnitude / elapsed);
			bool isForward = true;
			// isForward is false when moving opposite to the aim side, which selects the "_back" clips.
			if ((this.ShootingVector.x < 0f && delta.x > 0f) || (this.ShootingVector.x > 0f && delta.x < 0f))
			{
				isForward = false;
			}
			// The collider shrinks at a lower stick threshold (-0.5) than the sit animations use
			// (-0.7), and only below the walk limit.
			this.ResizeCollider(this.InputVector.y < -0.5f && moveSpeed < this.MaxPlayerSpeed * 0.7f);
			if (this.grounded) {
				if (moveSpeed < this.MaxPlayerSpeed * 0.1f) {
					if (this.InputVector.y < -0.7f) {
						this.Animator.CrossFade("sit", 0.15f);
					}
					else {
						this.Animator.CrossFade("idle", 0.15f);
						if (this.isMeleeGun) {
							this.Animator.CrossFade("melee_idle", 0.15f);
						}
					}
				}
				else if (moveSpeed < this.MaxPlayerSpeed * 0.7f) {
					if (this.InputVector.y < -0.7f) {
						if (isForward) {
							this.Animator.CrossFade("sit_creep", 0.15f);
							// Walk and creep clips play at 0.75 times the speed. For example, 2
							// units/s gives a clip speed of 1.5.
							this.Animator["sit_creep"].speed = moveSpeed * 0.75f;
						}
						else {
							this.Animator.CrossFade("sit_creep_back", 0.15f);
							this.Animator["sit_creep_back"].speed = moveSpeed * 0.75f;
						}
					}
					else if (isForward) {
						this.Animator.CrossFade("walk", 0.15f);

						this.Animator["walk"].speed = moveSpeed * 0.75f;
					}
					else {
						this.Animator.CrossFade("walk_back", 0.15f);
						this.Animator["walk_back"].speed = moveSpeed * 0.75f;
					}
				}
				else if (isForward) {
					this.Animator.CrossFade("run", 0.15f);
					this.Animator["run"].speed = moveSpeed * 0.25f;

					if (this.isMeleeGun) {
						this.Animator.Play("melee_run");
						this.Animator["melee_run"].speed = moveSpeed * 0.25f;
					}
				}
				else {
					this.Animator.CrossFade("run_back", 0.15f);
					this.Animator["run_back"].speed = moveSpeed * 0.25f;
				}
			}
			else {
				// In the air, every grounded branch is skipped and a slower 0.5 s fade goes to
				// "fly".
				this.Animator.CrossFade("fly", 0.5f);
			}
		}

		if (this.grounded) {
			this.JeppackEnable(0f);
		}
		else {
			// The jetpack power rises with upward stick input and is capped at 1. A y of 0.1 gives
			// 0.5, anything at or above 0.2 gives 1, and zero or negative input gives 0.
			this.JeppackEnable(Mathf.Clamp01(this.InputVector.y * 5f));
		}

		this.lastTimePositionChange = Time.time;
		this.lastPosition = position;
	}

	public virtual void JeppackEnable(float power) {
		foreach (Jetpack jetpack in this.PrefabInfo.Jetpacks) {
			// An active Invisibility gear effect forces every jetpack to zero power, whatever
			// power is asked for.
			if (this.Player.IsHaveGearsEffect(UsableItem.TypeEnum.Invisibility)) {
				jetpack.JetpackEnable(0f);
			}
			else {
				jetpack.JetpackEnable(power);
			}
		}
	}

	protected virtual void FixedUpdate()
	{}

	private void ResizeCollider(bool isSit)
	{
		float scale = 0.75f;
		if (isSit) {
			// Sitting scales both center and height by 0.75. For example, a height of 2 becomes
			// 1.5 and the center moves down in proportion.
			this.capsule.center = this.startColliderCenter * scale;
			this.capsule.height = this.startColliderHeight * scale;
		}
		else {
			this.capsule.center = this.startColliderCenter;
			this.capsule.height = this.startColliderHeight;
		}
	}

	public void DieAnimationStart(BattleDamageTypeEnum mode, bool headshot, Vector3 vector, BasePlayer killer)
	{
		// Melee deaths turn on the ragdoll with weakBones set.
		this.RagdollEnable(true, mode == BattleDamageTypeEnum.Melee);
		foreach (Jetpack jetpack in this.PrefabInfo.Jetpacks) {
			jetpack.RagdollForce(true);
		}
		if (headshot) {
			if (this.head != null && this.head.rigidbody != null) {
				this.head.rigidbody.AddForce(vector * 10f, ForceMode.Impulse);
			}
		}
		BodyRagdoll[] bodyRagdolls = base.GetComponentsInChildren<BodyRagdoll>();
		for (int i = 0; i < bodyRagdolls.Length; i++) {
			BodyRagdoll bodyRagdoll = bodyRagdolls[i];
			bodyRagdoll.Killer = killer;
			// For these modes vector is used as an explosion origin, with force 10 and radius 3.
			// Other modes use it as a direction for a tenfold impulse.
			if ( (mode == BattleDamageTypeEnum.Other) || (mode == BattleDamageTypeEnum.Launcher) || (mode == BattleDamageTypeEnum.Melee) )
			{
				if (bodyRagdoll.rigidbody != null) {
					bodyRagdoll.rigidbody.AddExplosionForce(10f, vector, 3f, 0f, ForceMode.Impulse);
				}
			}
			else if (bodyRagdoll.rigidbody != null) {
				bodyRagdoll.rigidbody.AddForce(vector * 10f, ForceMode.Impulse);
			}
		}
	}

	public virtual void RagdollEnable(bool enable, bool weakBones = false)
	{
		if (enable) {
			this.HideGunFlares();
		}
		// Leaving ragdoll resets the weapon's local pose, which physics may have moved.
		if (!enable && this.weaponConfig != null) {
			this.weaponConfig.transform.localPosition = Vector3.zero;
			this.weaponConfig.transform.localRotation = Quaternion.Euler(Vector3.zero);
		}
		this.IsRagdoll = enable;
		this.Animator.Stop();
		this.Animator.enabled = !enable;
		this.capsule.enabled = !enable;
		// The root body turns kinematic while the limb ragdolls take over, and turns back to
		// dynamic when the ragdoll ends.
		this.rigidbody.isKinematic = enable;
		if (enable) {
			// Limb rigidbodies are switched on before StartRagdoll when enabling and switched off
			// after it when disabling, so StartRagdoll runs while the limbs are active in both
			// cases.
			foreach (BodyRagdoll bodyRagdoll in this.PrefabInfo.Ragdolls) {
				bodyRagdoll.RigidbodySwitch(true);
			}
		}

		foreach (BodyRagdoll bodyRagdoll in this.PrefabInfo.Ragdolls) {
			bodyRagdoll.StartRagdoll(enable, weakBones);
		}
		if (!enable) {
			foreach (BodyRagdoll bodyRagdoll in this.PrefabInfo.Ragdolls) {
				bodyRagdoll.RigidbodySwitch(false);
			}
		}
	}

	private bool alreadyPulledRing;
	private bool isMeleeGun;
	private Vector3 startColliderCenter;
	private float startColliderHeight;
	private GameObject meleeEffectInstance;
	public float damageStopTime;
	public BattleDamageTypeEnum damageStopMode;

	private EffectHolder.EffectEnum currentActiveEffect;
	public WeaponPrefabInfo weaponConfig;

	protected bool isShooting;

	public void UpdateEffect(List<UsableItem.TypeEnum> currentEffects)
	{
		if (this.weaponConfig == null) {
			return;
		}
		EffectHolder.EffectEnum newActiveEffect = EffectHolder.EffectEnum.None;
		if (currentEffects.Contains(UsableItem.TypeEnum.Berserk) && currentEffects.Contains(UsableItem.TypeEnum.Regeneration)) {
			newActiveEffect = EffectHolder.EffectEnum.RegenAndBerserk;
		}
		else if (currentEffects.Contains(UsableItem.TypeEnum.Berserk)) {
			newActiveEffect = EffectHolder.EffectEnum.Berserk;
		}
		else if (currentEffects.Contains(UsableItem.TypeEnum.Regeneration)) {
			newActiveEffect = EffectHolder.EffectEnum.Regen;
		}
		// Effect meshes and the second body material are rebuilt only when the combined
		// Berserk/Regeneration state changes. The team tint and the MedKit material below are
		// applied on every call.
		if (newActiveEffect != this.currentActiveEffect) {
			this.currentActiveEffect = newActiveEffect;
			EffectHolder.Effect? effect = this.PrefabInfo.GearsEffectInfo.effects.FirstOrDefault((EffectHolder.Effect o) => o.effect == newActiveEffect);
			this.SpawnEffect(newActiveEffect);
			if (effect.HasValue) {
				using (List<RendererInfo>.Enumerator enumerator = this.PrefabInfo.BodyRenderers.GetEnumerator()) {
					while (enumerator.MoveNext()) {
						RendererInfo renderer = enumerator.Current;
						if (renderer == null) {
							continue;
						}
						// The effect material becomes a second slot after each renderer's shared
						// base material.
						renderer.Renderer.sharedMaterials = new Material[]{ renderer.Renderer.sharedMaterial,  effect.Value.material };
					}
				}
			}
		}
		using (List<RendererInfo>.Enumerator enumerator = this.PrefabInfo.BodyRenderers.GetEnumerator()) {
			while (enumerator.MoveNext()) {
				RendererInfo renderer = enumerator.Current;
				if (renderer == null) {
					continue;
				}
				// In team games on the "map" level, allies of the local player get a blue tint and
				// opponents a red one. Anywhere else the tint is turned off and cleared.
				if ((Application.loadedLevelName == "map") && (Client.Instance.CurrentGameType == GameTypeEnum.Team))
				{
					renderer.Renderer.materials[0].SetFloat("_command_enabled", 1);
					if (Player.PlayerTeam == Client.Instance.LocalPlayer.PlayerTeam) {
						renderer.Renderer.materials[0].SetColor("_command_color", new Color(0,0.5f,1f,0.5f));
					}
					else {
						renderer.Renderer.materials[0].SetColor("_command_color", new Color(1,0,0,0.5f));
					}
				}
				else {
					renderer.Renderer.materials[0].SetFloat("_command_enabled", 0);
					renderer.Renderer.materials[0].SetColor("_command_color", new Color(0,0,0,0));
				}
				if (newActiveEffect == EffectHolder.EffectEnum.None) {
					if (currentEffects.Contains(UsableItem.TypeEnum.MedKit)) {
						// MedKit adds the invulnerable material as the last slot: second with no
						// gear effect, third after the effect material otherwise.
						renderer.Renderer.materials = new Material[]{ renderer.Renderer.materials[0],  EffectManager.GetInvulnerableMaterial() };
					}
					else {
						renderer.Renderer.materials = new Material[]{ renderer.Renderer.materials[0] };
					}
				}
				else if (currentEffects.Contains(UsableItem.TypeEnum.MedKit)) {
					renderer.Renderer.materials = new Material[]{
						renderer.Renderer.materials[0],  
						renderer.Renderer.materials[1],  
						EffectManager.GetInvulnerableMaterial() 
					};
				}
				else {
					renderer.Renderer.materials = new Material[]{
						renderer.Renderer.materials[0],  
						renderer.Renderer.materials[1]
					};
				}
			}
		}
	}

	private void SpawnEffect(EffectHolder.EffectEnum effect)
	{
		// Only the first child under each anchor is removed, so each anchor is expected to hold at
		// most one effect object.
		if (this.PrefabInfo.GearsEffectInfo.Head.childCount > 0) {
			UnityEngine.Object.Destroy(this.PrefabInfo.GearsEffectInfo.Head.GetChild(0).gameObject);
		}
		if (this.PrefabInfo.GearsEffectInfo.Body.childCount > 0) {
			UnityEngine.Object.Destroy(this.PrefabInfo.GearsEffectInfo.Body.GetChild(0).gameObject);
		}
		if (this.PrefabInfo.GearsEffectInfo.Legs.childCount > 0) {
			UnityEngine.Object.Destroy(this.PrefabInfo.GearsEffectInfo.Legs.GetChild(0).gameObject);
		}
		EffectHolder.Effect? effectInfo = this.PrefabInfo.GearsEffectInfo.effects.FirstOrDefault((EffectHolder.Effect o) => o.effect == effect);
		if (effectInfo.HasValue) {
			GameObject instance = null;
			if (effectInfo.Value.Head != null) {
				instance = (UnityEngine.Object.Instantiate(effectInfo.Value.Head) as GameObject);
				instance.transform.parent = this.PrefabInfo.GearsEffectInfo.Head;
				instance.transform.localPosition = Vector3.zero;
				instance.transform.localScale = Vector3.one;
				instance.transform.localRotation = Quaternion.Euler(Vector3.zero);
			}
			if (effectInfo.Value.Body != null) {
				instance = (UnityEngine.Object.Instantiate(effectInfo.Value.Body) as GameObject);
				instance.transform.parent = this.PrefabInfo.GearsEffectInfo.Body;
				instance.transform.localPosition = Vector3.zero;
				instance.transform.localScale = Vector3.one;
				instance.transform.localRotation = Quaternion.Euler(Vector3.zero);
			}
			if (effectInfo.Value.Legs != null) {
				instance = (UnityEngine.Object.Instantiate(effectInfo.Value.Legs) as GameObject);
				instance.transform.parent = this.PrefabInfo.GearsEffectInfo.Legs;
				instance.transform.localPosition = Vector3.zero;
				instance.transform.localScale = Vector3.one;
				instance.transform.localRotation = Quaternion.Euler(Vector3.zero);
			}
		}
		else {
			// UpdateEffect also calls this for None, so an effects list with no None entry logs
			// this error when effects end.
			Debug.LogError(effect.ToString() + " not found!");
		}
	}

	public void ShowSpawnEffect()
	{
		// Turning the object off and back on restarts the respawn effect even if it is already
		// active.
		this.PrefabInfo.RespawnEffect.SetActive(false);
		this.PrefabInfo.RespawnEffect.SetActive(true);
	}
}
