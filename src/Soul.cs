/*
 * Drives the local player's character from input. Each frame, Update applies jetpack thrust,
 * gravity and ground movement through a CharacterController, fires while Shooting is set, and
 * sends position state about ten times a second. Shots and grenades go to the server through
 * Client and are gated by the timeToShot and throwCooldown timers, which Update counts down. Awake
 * stores the component in the static Instance and adds InputControls. Player has to be assigned
 * before the first Update, which uses it directly. Rifle recoil built up in ShootAction decays
 * through recoilProgress and also bends the aim shown on the player's ShootingVector.
 */
using System.Collections.Generic;
using UnityEngine;

public class Soul : MonoBehaviour
{
    public class PositionState
    {
        public Vector2 position;

        public Vector2 inputMove;

        public Vector2 inputShoot;

        public float time;
    }

    public Vector2 InputVector;

    public bool IsGrenageInHand;

    public float timeToShot = 0;

    public bool Shooting = false;

    public bool touchTargeting = false;

    public bool isTargeting;

    protected bool isShooting;

    protected List<Jetpack> jetpacklist;

    public LocalPlayer Player { get; set; }

    /// <summary>
    /// Jetpack fuel, counted in seconds of thrust. It refills to 0.756 on the ground (doubled with
    /// Levitation) and drains by deltaTime while climbing.
    /// </summary>
    private float jetpackFuel = 1f;

    private CharacterController controller;

    public bool IsRagdoll { get { return Player.AttachedAvatar.IsRagdoll; } }

    public float LastSoulSend { get; private set; }

    public Vector2 ShootingVector { get; set; }

    /// <summary>
    /// The 0.3 floor means low fuel scales the upward input sent in SendMove down to no less than
    /// 30%.
    /// </summary>
    public float JetpackFuelClamped { get { return Mathf.Clamp(jetpackFuel, 0.3f, 1f); } }

    protected void Awake()
    {
        Instance = this;
        this.gameObject.AddComponent<InputControls>();
        controller = GetComponent<CharacterController>();
    }

    public void ThrowPlayer(Vector3 vector)
    {
        Debug.DrawRay(transform.position, vector, Color.red, 5);
        // The vector is applied as a single displacement, with no deltaTime scaling.
        controller.Move(vector);
        Player.AttachedAvatar.Animator.Play("sit");
    }

    protected void FixedUpdate()
    {
    }

    float elapsedTime = 0f;
    private void SendMove()
    {
        // The send timer is a countdown accumulator. Adding 0.1 instead of resetting it keeps the
        // average at ten sends per second when frames overshoot. At 30 fps, a send happens every
        // third frame.
        elapsedTime -= Time.deltaTime;

        if (elapsedTime > 0) return;
        elapsedTime += 0.1f;

        LastSoulSend = Time.time;
        if (Player.Alive && !IsRagdoll)
        {
            Vector2 input = InputVector;
            // Upward input is scaled by the clamped fuel, so a y of 1 with fuel at 0.1 is sent as
            // 0.3.
            if (input.y > 0) input.y = Mathf.Clamp01(input.y * JetpackFuelClamped);

            // Melee aim snaps to straight left or right. An x of zero leaves the aim unchanged.
            if (Player.CurrentGun.MeshType == Gun.MechEnum.Melee)
            { 
                if (ShootingVector.x < 0)
                    ShootingVector = new Vector2(-1, 0);
                else if (ShootingVector.x > 0 )
                    ShootingVector = new Vector2(1, 0);    
            }

            // The same values are sent to the server and applied to the local player.
            Client.Instance.SendPosition(transform.localPosition, input, ShootingVector, IsGrenageInHand);
            Player.SetPositionParameters(transform.localPosition, input, ShootingVector, IsGrenageInHand);
        }
    }

    Vector2 recoilVector = Vector2.right;
    float recoilProgress = 0;

    public bool ShootAction()
    {
        // An exact zero test works because Update clamps the countdown to exactly 0.
        if (Player.Alive && timeToShot == 0)
        {
            isTargeting = false;
            // Invulnerability ends before the CanShoot check, so a refused shot still ends it.
            if (Player.Invulnerable) Player.Invulnerable = false;
            if (!Player.CanShoot()) return false;

            if (Player.CurrentGunInfo.Gun.MeshType != Gun.MechEnum.Melee)
                Player.CurrentGunInfo.ElapsedBullets -= 1;

            timeToShot = Player.GetActualCooldown();

            Vector3 barrel = Player.AttachedAvatar.transform.TransformPoint(Vector3.up);
            // The muzzle comes from the gun prefab's barrel offset when one exists, and otherwise
            // sits one unit above the avatar. localShift then carries that offset onto this
            // object's position.
            if (Player.AttachedAvatar.weaponConfig != null && Player.AttachedAvatar.weaponConfig is GunPrefabInfo) barrel = Player.AttachedAvatar.gunPrefabInfo.transform.TransformPoint(new Vector3(Player.AttachedAvatar.gunPrefabInfo.barrel.x, Player.AttachedAvatar.gunPrefabInfo.barrel.y, 0));
            Vector3 localShift = barrel - Player.AttachedAvatar.transform.position;

            if (Player.CurrentGun.MeshType == Gun.MechEnum.Rifle)
            {
                // Both values equal (1 - accuracy / 100) / 3, so a rifle with accuracy 100 has no
                // recoil. At accuracy 40 both are 0.2: progress grows 0.2 per shot up to 1, and on
                // the third shot a random offset of length 0.6 * 0.2 = 0.12 is added to the aim
                // before normalizing.
                float recoilReset = (1-Mathf.Clamp01(Player.CurrentGun.Accuracy / 100))/3;
                float recoilForce = (1 - Mathf.Clamp01(Player.CurrentGun.Accuracy / 100))/3;
                recoilProgress = Mathf.Clamp(recoilProgress + recoilReset, 0f, 1f);
                var rp = Random.insideUnitCircle.normalized * recoilProgress * recoilForce;
                recoilVector = (rp + ShootingVector).normalized;
            }
            else
                recoilVector = ShootingVector;

            Client.Instance.SendShoot(transform.position + localShift, recoilVector.normalized);

            return true;
        }

        return false;
    }

    public bool GrenadeThrow()
    {
        return GrenadeThrow(ShootingVector);
    }

    float throwCooldown = 0f;

    public bool GrenadeThrow(Vector2 direction)
    {
        // The grenade leaves the hand on every call, even when the throw is refused.
        IsGrenageInHand = false;

        if (Player.Alive && this.throwCooldown == 0)
        {  
            var grenade = GUIManager.Instance.Inventory.Gears[GearItem.SlotEnum.Grenades];

            // A throw needs an equipped grenade and a positive purchased count for its key.
            if (grenade == null || !WebClient.Instance.CharacterData.PurchasedGears.ContainsKey(grenade.Key) || WebClient.Instance.CharacterData.PurchasedGears[grenade.Key] <= 0)
            {
                return false;
            }

            if (Player.Invulnerable) Player.Invulnerable = false;

            this.Throw(direction, grenade.ActionType);

            // The count is reduced locally before the server answers. A failed UseItem only adds a
            // warning.
            WebClient.Instance.CharacterData.PurchasedGears[grenade.Key]--;
            WebClient.UseItem(grenade.Id, Client.Instance.CurrentRoom.Name, (result) =>
            {
                if (result) AnalyticsManager.Instance.LogEvent("battle", "gear", grenade.Key);
                else Client.Instance.Player.AddWarning("use_battle_grenade");
            });

            // Update clamps throwCooldown with the current value as the upper bound, so this half
            // second only ever counts down.
            this.throwCooldown = 0.5f;
            return true;
        }

        return false;
    }

    public void Throw(Vector2 direction, int actionType)
    {
        Vector3 barrel = this.Player.AttachedAvatar.transform.TransformPoint(Vector3.up);

        Vector3 localShift = barrel - this.Player.AttachedAvatar.transform.position;

        Client.Instance.SendGrenade(transform.position + localShift, direction, actionType);
    }

    List<float> pingList = new List<float>() { 0f };
    float gravity;
    bool alreadyPulledRing = false;

    protected void Update()
    {
        // Keeps the last 30 round-trip times, converted to seconds. The list starts with one 0
        // entry.
        pingList.Add(Client.Instance.RoundTripTime * 0.001f);
        if (pingList.Count > 30) pingList.RemoveAt(0);

        if (this.Player.CurrentGun != null && Client.Instance.Player.AttachedAvatar != null)
        {
            // The remaining share of the cooldown weights the recoil. Just after a shot it counts
            // 0.8 against the aim, and it fades to the pure aim by the time the gun is ready.
            // Components under 0.01 are zeroed.
            float coolRecoilLevel = Mathf.Clamp01(timeToShot / Player.GetActualCooldown());
            Vector2 recoil = (ShootingVector + recoilVector * coolRecoilLevel * 0.8f).normalized;
            if (Mathf.Abs(recoil.y) < 0.01f) recoil.y = 0;
            if (Mathf.Abs(recoil.x) < 0.01f) recoil.x = 0;
            Client.Instance.Player.ShootingVector = recoil;
        }

        // Built-up recoil decays toward zero only while the gun is ready to fire.
        if (timeToShot == 0) recoilProgress = GUIPlus.Lerp(recoilProgress, 0f, Time.deltaTime * 0.3f);


        this.SendMove();

        throwCooldown = Mathf.Clamp(throwCooldown - Time.deltaTime, 0, throwCooldown);
        // The 0 floor lands the timer on exactly zero, which ShootAction and the aim ray test for.
        timeToShot = Mathf.Clamp(timeToShot - Time.deltaTime, 0, 100f);

        if (Player.AttachedAvatar.ray != null )
            Player.AttachedAvatar.ray.transform.GetChild(0).renderer.enabled = (isTargeting || touchTargeting || Options.ControlType == Options.ControlTypeEnum.Advanced) && Player.Alive && timeToShot == 0;

        // SendMove has already run above. Pulling the pin, shooting and movement stop while
        // disconnected or before the match has started.
        if (Client.Instance.State == ExitGames.Client.Photon.LoadBalancing.ClientState.Disconnected ||
            Client.Instance.CurrentRoom.GameStatus != GameRoom.GameStatusEnum.Started) return;

        if ((IsGrenageInHand && !alreadyPulledRing))
        {
            alreadyPulledRing = true;

            EffectManager.PlaySound(Player.AttachedAvatar.gameObject, "pin_pull");
        }

        if (!IsGrenageInHand) alreadyPulledRing = false;

        if (Client.Instance.CurrentRoom.GameStatus != GameRoom.GameStatusEnum.Started || !Player.Alive)
        {
            // A dead player drops targeting and any grenade in hand.
            isTargeting = false;
            IsGrenageInHand = false;

            return;
        }

        if (Shooting) this.ShootAction();

        Vector3 moveVector = (Vector3)(InputVector * Player.AttachedAvatar.MaxPlayerSpeed);
        moveVector.y = 0f;
        // Horizontal speed below 30% of the maximum counts as no input. y was zeroed because
        // vertical motion comes only from gravity and the jetpack.
        if (moveVector.magnitude < Player.AttachedAvatar.MaxPlayerSpeed * 0.3f)
            moveVector = Vector2.zero;

        // Pressing hard downward stops horizontal movement.
        if (InputVector.y < -0.8f)
            moveVector.x = 0;

        if (controller.isGrounded)
        {
            // isTopJump is set when fuel runs out during a climb, so landing after that counts
            // toward the achievement.
            if (isTopJump) Achievements.Increment("GLIDERS_ACHIEVEMENT_ID", 1, 1000);

            isTopJump = false;

            float levitationBonus = 0.756f;
            if (Client.Instance.Player.IsHaveGearsEffect(UsableItem.TypeEnum.Levitation)) levitationBonus *= 2;            

            jetpackFuel = levitationBonus;

            gravity = 0;
        }
        else
        {
            if (InputVector.y < 0.5f || jetpackFuel == 0f)
            {
                // In the air, gravity builds by 10 per second up to 20 unless the player is
                // climbing with fuel left. Jetpack thrust resets it to 0.
                gravity = Mathf.Clamp(gravity + Time.deltaTime * 10, 0, 20);
            }
        }

        float jetpackForce = 0;
        if (InputVector.y > 0.5f)
        {
            if (jetpackFuel > 0f)
            {
                jetpackFuel = Mathf.Clamp(jetpackFuel - Time.deltaTime, 0, 100);
                // Thrust adds 4 units per second upward, and gravity is cleared in the same frame.
                jetpackForce = 4f;
                gravity = 0;
            }
            else
                isTopJump = true;
        }

        moveVector.y += -gravity + jetpackForce;

        if (controller.isGrounded)
        {
            // On the ground, horizontal speed is divided by the vertical speed clamped to 1..10. A
            // vertical velocity of -3 gives a third of the x speed.
            moveVector.x /= Mathf.Clamp(Mathf.Abs(controller.velocity.y), 1, 10);
        }


        controller.Move(moveVector * Time.deltaTime);
    }

    bool isTopJump = false;

    public static Soul Instance { get; private set; }
}
