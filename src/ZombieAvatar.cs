/*
 * An AvatarBase that drives a Mecanim Animator. Update works only in a connected room whose game
 * has started, and only when the avatar is not ragdolled and its position is set. It then calls
 * CheckPositionAnimations, which estimates speed from movement between calls, casts a ray for the
 * ground, feeds the animator, flips the model by aim direction and sets jetpack power.
 * RagdollEnable switches the animator, capsule and kinematic body and orders the bone physics
 * calls.
 */
using UnityEngine;

public class ZombieAvatar : AvatarBase
{
    private Vector3 lastPosition;
    private float lastTimePositionChange;
    private Animator animator;
    private float speed;

    protected override void Awake()
    {
        base.Awake();
        animator = GetComponentInChildren<Animator>();
    }

    protected override void CheckPositionAnimations()
    {
        var position = new Vector3(Position.x, Position.y, 0);
        // The ray starts 0.5 above the pivot and is 1 long, so Level geometry up to 0.5 below the
        // pivot counts as ground.
        var isGrounded = Physics.Raycast( new Ray(transform.position + Vector3.up * 0.5f, Vector3.down), 1f, Helper.GetLayerMask(LayerEnum.Level) );

        var deltaPosition = position - lastPosition;
        var timeSlice = Time.time - lastTimePositionChange;
        // Speed is distance over time since the previous call: 0.1 units in 0.02 s gives 5, then
        // it is smoothed at rate Time.deltaTime * 3.
        var tempSpeed = Mathf.Abs( deltaPosition.magnitude / timeSlice );

        speed = Mathf.Lerp(speed, tempSpeed, Time.deltaTime * 3);

        animator.SetFloat("speed", speed);
        animator.SetBool("is_grounded", isGrounded);
        animator.SetBool("fly", deltaPosition.y > 0);
        animator.SetFloat("shoot_vector", ShootingVector.y);

        lastTimePositionChange = Time.time;
        lastPosition = position;

        if (ShootingVector.x < 0)
        {
            // Mirroring is a negative uniform scale plus a fixed rotation; when x is exactly 0,
            // the previous facing is kept.
            Helper.UpdateLocalScale(transform.GetChild(0), -Vector3.one * LocalScaleFactor);
			transform.GetChild(0).eulerAngles = new Vector3(0, 66.8f, 180);
        }

        if (ShootingVector.x > 0)
        {
            Helper.UpdateLocalScale(transform.GetChild(0), Vector3.one * LocalScaleFactor);
			transform.GetChild(0).eulerAngles = new Vector3(0, 107f, 0);
        }

        if (isGrounded)
        {
            JeppackEnable(0);
        }
        else
        {
            // Vertical input is scaled by 5 and clamped: y 0.1 gives power 0.5, while y 0.2 or
            // more gives 1.
            JeppackEnable(Mathf.Clamp01(InputVector.y * 5));
        }
    }

    /// <summary>
    /// Empty override with no base call, so AvatarBase.Start does not run.
    /// </summary>
    protected override void Start()
    {
    }

    /// <summary>
    /// Bone rigidbodies are restored before joints are created, so each joint can link to its
    /// neighbour's body. On disable, joints are destroyed first and the physics components are
    /// stored and removed afterwards.
    /// </summary>
    public override void RagdollEnable(bool enable, bool weakBones = false)
    {
        IsRagdoll = enable;
        animator.enabled = !enable;
        capsule.enabled = !enable;
        rigidbody.isKinematic = enable;

        if (enable)
        {
            foreach (var item in PrefabInfo.Ragdolls)
                item.RigidbodySwitch(true);
        }

        foreach (var item in PrefabInfo.Ragdolls)
            item.StartRagdoll(enable, weakBones);

        if (!enable)
        {
            foreach (var item in PrefabInfo.Ragdolls)
                item.RigidbodySwitch(false);
        }
    }
    
    protected override void Update()
    {
        if (Client.Instance == null ||
            Client.Instance.CurrentRoom == null ||
            Client.Instance.State == ExitGames.Client.Photon.LoadBalancing.ClientState.Disconnected ||
            Client.Instance.CurrentRoom.GameStatus != GameRoom.GameStatusEnum.Started)
            return;

        if (IsRagdoll || !positionAlreadySet)
            return;

        CheckPositionAnimations();

        if (damageStopTime > 0)
        {
            // Counts the damage stop down to zero and never above 0.5.
            damageStopTime = Mathf.Clamp(damageStopTime - Time.deltaTime, 0, 0.5f);
        }
    }

    public override void Shoot(Vector3 position, Vector2 direction, bool isGrenade)
    {
        animator.SetBool("is_shooting", true);

        // For melee weapons the melee animation duration is set to the player's current cooldown.
        if (weaponConfig is MeleePrefabInfo)
            meleePrefabInfo.SetDuration(Player.GetActualCooldown());
    }

    public void ExplodeAoe() { animator.SetBool("aoe", true); }
}
