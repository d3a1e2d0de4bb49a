/*
 * Turns touch, keyboard and gamepad input into the movement, aiming, shooting and grenade state of
 * the Soul component on the same object. Update only does work while the client is connected and
 * the room's game has started. It rescales the stick radii to the screen height, then ToucheUpdate
 * passes each touch to OnTouchDown, OnDrag or OnTouchUp according to its phase. After that it adds
 * the touch stick vectors to the axis input to build InputVector and the aim vector. The three
 * touch handlers share the finger ids and the start and current points of both sticks, with -1
 * meaning a stick has no finger. OnTouchDown reads the static managers directly, so they must be
 * assigned before the first in-game touch.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ExitGames.Client.Photon.LoadBalancing;
using UnityEngine;
using Random = UnityEngine.Random;

/// <summary>
/// Методы и атрибуты необходимы для работы кнопок.
/// </summary>
public class InputControls : MonoBehaviour 
{
	/// <summary>
	/// Set in Awake, so it refers to the most recently awakened instance.
	/// </summary>
	public static InputControls Instance;

	/// <summary>
	/// Stays Sony, the default first member, unless Start finds a gamepad name containing "360".
	/// </summary>
	private enum JoysticType
	{
		Sony,
		XBox
	}

    public enum InputTypeEnum
    {
        Default,
        PC,
        Gamepad,
        Touche,
        ToucheEmul,
    }

	/// <summary>
	/// Screen-space pixel points. A zero vector means no touch, and Update relies on that when it
	/// checks shootCurrentPoint in Targeting mode.
	/// </summary>
	public Vector2 moveStartPoint;
	public Vector2 moveCurrentPoint;
	public Vector2 shootStartPoint;
	public Vector2 shootCurrentPoint;
	public float reloadProgress;

    /// <summary>
    /// Stick radii in pixels, recomputed every Update as 5% and 15% of screen height. On a 1080 px
    /// screen they are 54 and 162 px, and a drag of that length gives full deflection.
    /// </summary>
    public float slideLenShoot;
    public float slideLenMove;

    public bool isDragMove = true;
    public bool isShoot = false;
    public static PlayerCardsManager PlayerCardManager;
    public static GearButtonsManager GearButtonManager;
    public static WeaponSelectManager WeaponManager;

    public static Vector2 ButtonGrenadePos = new Vector2(0.793f, 0.46f);
    public static Vector2 ButtonRechargePos = new Vector2(0.688f, 0.62f);

    /// <summary>
    /// Static list shared by all instances. OnTouchDown stops at the first button that contains the
    /// touch, and OnTouchUp releases every button for the lifted finger.
    /// </summary>
    public static List<ButtonPlane> buttons = new List<ButtonPlane>(); 

	private Soul controller;
	private JoysticType joystic;
	private float dragMove;
	/// <summary>
	/// Finger id that owns each stick, or -1 when the stick is free. Start sets both to -1.
	/// </summary>
	private int moveStickFinger;
	private int shootStickFinger;
	private int shootFinger;
    private Vector2 prewDirection;
    /// <summary>
    /// Stick deflections with a magnitude of at most 1. fireVectorCombined adds the gamepad aim
    /// axes to fireVectorTouche.
    /// </summary>
    private Vector2 fireVectorTouche;
    private Vector2 movingVectorTouche;
    private Vector2 fireVectorCombined;

    private Dictionary<int, Touch> touches;
    /// <summary>
    /// Last shooting direction. Update falls back to it when there is no aim input and no
    /// horizontal movement.
    /// </summary>
    private Vector2 prevShooting;
    private bool isMouseButtonDown;
	 
    private GrenadeLine grenadeLine;
    private Rect rect;

	void Awake()
	{
		Instance = this;
	}

	/// <summary>
	/// Starts from one unit up in the avatar's local space. When the weapon config is a
	/// GunPrefabInfo, it uses the barrel offset of gunPrefabInfo instead. The point is projected
	/// with the main camera into pixels so it can be compared with touch positions.
	/// </summary>
	Vector2 GetScreenGunPosition()
	{
        var pos = controller.Player.AttachedAvatar.transform.TransformPoint(Vector3.up);

        if (controller.Player.AttachedAvatar.weaponConfig != null)
        {
            if (controller.Player.AttachedAvatar.weaponConfig is GunPrefabInfo)
            {
                pos =
                    controller.Player.AttachedAvatar.gunPrefabInfo.transform.TransformPoint(
                        new Vector3(controller.Player.AttachedAvatar.gunPrefabInfo.barrel.x,
                            controller.Player.AttachedAvatar.gunPrefabInfo.barrel.y));
            }
        }
        return Camera.main.WorldToScreenPoint(pos);
	}

    void Start()
	{
		// The Soul must be on the same GameObject, because every input result is written into it.
		controller = GetComponent<Soul>();

        touches = new Dictionary<int, Touch>();
		moveStickFinger = -1;
		shootStickFinger = -1;

		// Only a name containing "360" changes the type, and nothing switches it back to Sony.
		foreach (var name in Input.GetJoystickNames())
		{
			if (name.ToLower().Contains("360"))
			{
				joystic = JoysticType.XBox;
			}
		}
        
        Debug.Log("connected gamepads: " + string.Join(",", Input.GetJoystickNames()));
		// Aim points right until there is input.
		controller.ShootingVector = new Vector2(1, 0);
	}

    /// <summary>
    /// Checks targets in priority order: card arrow, weapon selector, gear arrow, gear buttons,
    /// always-pushable buttons, then the other buttons and the sticks. The first match takes the
    /// tap.
    /// </summary>
    private void OnTouchDown(Vector2 pos, int finger)
    {
        if (GUIManager.Instance.window != GUIManager.WindowEnum.InGame) return;
        if (MapGui.Instance.currentWindow == MapGui.WindowInGame.Rewards) return;

        
        // Toggles between Full and Short. A card in any other state stays as it is, but the tap is
        // still taken.
        if (PlayerCardManager.ArrowPosition.Contains(pos))
        {
            if (PlayerCardManager.State == PlayerCardsManager.StateCard.Full)
                PlayerCardManager.State = PlayerCardsManager.StateCard.Short;
            else if (PlayerCardManager.State == PlayerCardsManager.StateCard.Short)
                PlayerCardManager.State = PlayerCardsManager.StateCard.Full;
            return;
        }

        // Any touch inside the selector area is taken, even when it hits neither arrow.
        if (WeaponManager.ScreenPosition.Contains(pos))
        {
            if (WeaponManager.LArrowPosition.Contains(pos))
            {
                WeaponManager.CurrentSlot--;
                WeaponManager.Push(true); 
            }
            else if (WeaponManager.RArrowPosition.Contains(pos))
            {
                WeaponManager.CurrentSlot++;
                WeaponManager.Push(false);
            }
            return;
        }

        // The gear panel can only be toggled in the None, Practice2 and OpenGears tutorial states.
        if (GearButtonManager.ArrowPosition.Contains(pos))
        {
            if (GUIManager.Instance.Tutorial.State != TutorialMain.StateEnum.None
                && GUIManager.Instance.Tutorial.State != TutorialMain.StateEnum.Practice2
                && GUIManager.Instance.Tutorial.State != TutorialMain.StateEnum.OpenGears ) return;

            if (GearButtonManager.State == GearButtonsManager.StateEnum.Full)
                GearButtonManager.State = GearButtonsManager.StateEnum.Short;
            else if (GearButtonManager.State == GearButtonsManager.StateEnum.Short)
                GearButtonManager.State = GearButtonsManager.StateEnum.Full;
            return;
        }

        foreach (var list in GearButtonManager.Slots.Values)
        {
            // FirstOrDefault gives null when no button contains the touch. The `is` check is false
            // for null, so the loop moves on to the next slot list.
            var b = list.FirstOrDefault(g => g.ScreenPosition.Contains(pos));
            if (b is GearButton)
            {
                // During tutorial steps other than None and Practice2 a gear tap goes through
                // only when it matches that step: grenade in BuyGrenade, health in NeedHeal, ammo
                // in BuyAmmo.
                if (GUIManager.Instance.Tutorial.State != TutorialMain.StateEnum.None
                    && GUIManager.Instance.Tutorial.State != TutorialMain.StateEnum.Practice2)
                {
                    if (GUIManager.Instance.Tutorial.State != TutorialMain.StateEnum.BuyGrenade || b.Gear.Key != "base_grenade")
                    {
                        if (GUIManager.Instance.Tutorial.State != TutorialMain.StateEnum.NeedHeal || b.Gear.Key != "base_health")
                        {
                            if (GUIManager.Instance.Tutorial.State != TutorialMain.StateEnum.BuyAmmo || b.Gear.Key != "base_ammo")
                            {
                                return;
                            }
                        }
                    }
                }

                // Gear actions are ignored while a web request is running or any map window is
                // open.
                if (WebClient.Instance.RequestInProgress) return;
                if (MapGui.Instance.currentWindow != MapGui.WindowInGame.None) return;

                if (GearButtonManager.State == GearButtonsManager.StateEnum.Full)
                    b.ActionInFullState();
                else if (GearButtonManager.State == GearButtonsManager.StateEnum.Short)
                    b.ActionInShortState();
                return;
            }
        }

        // First pass: only buttons marked AlwaysCanPush. It runs before the tutorial lock,
        // message, death and button-lock checks, so these buttons still work while those would
        // block a tap.
        foreach (var b in buttons)
        {
            if (b.Position.Invoke().Contains(pos) && b.NeedShow.Invoke())
            {
                if (b.AlwaysCanPush)
                {
                    b.Push(finger);
                    return;
                }
            }
        }

        if (GUIManager.Instance.Tutorial.LockMoveShoot) return;

        if (GUIManager.Instance.message.IsOpened) return;

        // A dead player can only use the home button, and the touch never reaches the sticks.
        if (!controller.Player.Alive)
        {
            var b = PlayerInterface.inst.homeButton;
            if (b.Position.Invoke().Contains(pos) && b.NeedShow.Invoke())
                b.Push(finger);
            return;
        }
        // Second pass: any visible button, unless the tutorial locks buttons.
        if (!GUIManager.Instance.Tutorial.LockButtons)
        {
            foreach (var b in buttons)
            {
                if (b.Position.Invoke().Contains(pos) && b.NeedShow.Invoke())
                {
                    b.Push(finger);
                    return;
                }
            }
        }

        // These GUI rects measure y from the top, so the touch y is flipped first. On a 1080 px
        // screen a touch at y=100 becomes y=980.
        foreach (var rect in  MapGui.Instance.ElementsGUI.Values)
        {
            var newPos = new Vector2(pos.x, pos.y);
            newPos.y = Screen.height - newPos.y;
            if (rect.Contains(newPos))
            {
                return;
            }
        }
        // Targeting mode: a square at the bottom-left, 40% of screen height on each side, is the
        // move stick. On a 1080 px screen that means x and y both below 432. A touch anywhere else
        // aims at once from the gun to the finger.
        if (Options.ControlType == Options.ControlTypeEnum.Targeting)
	    {  
            if ((pos.x < Screen.height*0.4f) && (pos.y < Screen.height * 0.4f))
            {
                moveStartPoint = pos;
                moveStickFinger = finger;
                moveCurrentPoint = pos;
            }
            else
            {
                shootStartPoint = pos;
                shootStickFinger = finger;
                shootCurrentPoint = pos;
                controller.ShootingVector = (shootCurrentPoint - GetScreenGunPosition()).normalized;
                prevShooting = controller.ShootingVector;
            }
        }
        else
        {
            // Other modes: the left half of the screen moves and the right half shoots.
            if (pos.x < Screen.width / 2)
            {
                moveStartPoint = pos;
                moveStickFinger = finger;
                moveCurrentPoint = pos;
            }
            else
            {
                shootStartPoint = pos;
                shootStickFinger = finger;
                shootCurrentPoint = pos;
            }
        }
    }

    /// <summary>
    /// arg1 is the touch position and arg2 the finger id. Deflection is the offset from the start
    /// point divided by the radius, clamped to length 1. In Floating mode the start point follows a
    /// finger that goes past the radius. For example, with a radius of 162 and the finger 200 px
    /// right of the start, the start moves 38 px right and the deflection is (1,0).
    /// </summary>
    private void OnDrag(Vector2 arg1, int arg2)
    {
        if (GUIManager.Instance.window != GUIManager.WindowEnum.InGame) return;
        if (MapGui.Instance.currentWindow == MapGui.WindowInGame.Rewards) return;

        if (GUIManager.Instance.Tutorial.LockMoveShoot) return;

        if (GUIManager.Instance.message.IsOpened) return;

        if (arg2 == moveStickFinger)
        {
            var wishSpeed = arg1 - moveStartPoint;
            float wishLength = wishSpeed.magnitude;
            if (wishLength > slideLenMove && Options.ControlType == Options.ControlTypeEnum.Floating)
            {
                moveStartPoint += wishSpeed / wishLength * (wishLength - slideLenMove);
            }
            movingVectorTouche = Vector2.ClampMagnitude(wishSpeed/slideLenMove, 1);
            // The knob point sits on or inside the radius around the start point.
            moveCurrentPoint = moveStartPoint + movingVectorTouche * slideLenMove;
        }

        if (arg2 == shootStickFinger)
        {
            var wishSpeed = arg1 - shootStartPoint;
            float wishLength = wishSpeed.magnitude;
            if (wishLength > slideLenShoot && Options.ControlType == Options.ControlTypeEnum.Floating)
            {
                shootStartPoint += wishSpeed / wishLength * (wishLength - slideLenShoot);
            }
            fireVectorTouche = Vector2.ClampMagnitude(wishSpeed/slideLenShoot, 1);
            if (Options.ControlType == Options.ControlTypeEnum.Targeting)
    	    {
                // Targeting mode keeps the raw finger position so Update can aim from the gun to
                // the finger.
                shootCurrentPoint = arg1;
            }
            else
            {
                shootCurrentPoint = shootStartPoint + fireVectorTouche * slideLenShoot;
            }
        }
    }

	/// <summary>
	/// The blocked state only skips the weapon pop and the button release. The sticks are always
	/// reset, so they don't stay held after an end-game screen or a message.
	/// </summary>
	void OnTouchUp(Vector2 pos, int finger)
	{
        if (GUIManager.Instance.window != GUIManager.WindowEnum.InGame) return;

        if (MapGui.Instance.currentWindow == MapGui.WindowInGame.Rewards) return;
        var blocked = MapGui.Instance.EndGame || GUIManager.Instance.message.IsOpened;

        if (!blocked)
        {
            WeaponManager.Pop();
            foreach (var b in buttons)
            {
                b.Release(finger);
            }
        }
		
		if (shootFinger == finger)
		{
			shootFinger = -1;
		    isShoot = false;
        }

		if (finger == moveStickFinger)
		{
			moveStickFinger = -1;
            movingVectorTouche = Vector2.zero;
		    moveStartPoint = Vector2.zero;
            moveCurrentPoint = Vector2.zero;
		}

        if (finger == shootStickFinger)
        {
            // Release deflection is 0 to 1. ShootAction only fires if the controller is targeting
            // and the finger moved past half the radius, for example more than 27 px with a radius
            // of 54.
            var delta = Mathf.Clamp01(Vector2.Distance(pos, shootStartPoint) / slideLenShoot);

            if (controller.isTargeting && delta > 0.5f && !blocked)
                controller.ShootAction();

            // Resetting to zero also makes Targeting mode stop Shooting on the next Update.
            shootStickFinger = -1;
            shootStartPoint = Vector2.zero;
            shootCurrentPoint = Vector2.zero;
            fireVectorTouche = Vector2.zero;
		}

	}

    void Update()
    {
        // Nothing is processed, touches included, unless connected and the game has started.
        if (Client.Instance.State == ClientState.Disconnected) return;
        if (Client.Instance.CurrentRoom.GameStatus != GameRoom.GameStatusEnum.Started) return;

		// Only clears the drawn stick points. OnTouchDown and OnDrag also return early while this
		// lock is on.
		if (GUIManager.Instance.Tutorial.LockMoveShoot)
		{
			moveCurrentPoint = Vector2.zero;
			shootCurrentPoint = Vector2.zero;
		}

        // F1 sends a suicide death, and F2 deals 5 damage of suicide type to the player itself.
        // Both keys only work while the player is alive.
        if (Input.GetKeyDown(KeyCode.F1) && controller.Player.Alive)
        {
            controller.Player.SendDie(0, new List<int>(), BattleDamageTypeEnum.Suicide, false, Vector3.up);
        }
        if (Input.GetKeyDown(KeyCode.F2) && controller.Player.Alive)
        {
            controller.Player.TakeDamage((BasePlayer)controller.Player, 5, BattleDamageTypeEnum.Suicide, false, Vector3.up);
        }

        // Recomputed every frame so that a change in screen size takes effect.
        slideLenShoot = Screen.height * 0.05f;
        slideLenMove = Screen.height * 0.15f;

        // Touches are handled first so this frame's drags count in the vectors below.
        ToucheUpdate();

        // move vector
		controller.InputVector.x = Mathf.Clamp(movingVectorTouche.x + Input.GetAxis("Horizontal"), -1, 1);
		controller.InputVector.y = Mathf.Clamp(movingVectorTouche.y + Input.GetAxis("Vertical"), -1, 1);
		// Each axis is clamped first, then the whole length. Touch (1,0) plus Vertical 1 gives
		// (1,1), which becomes about (0.707,0.707).
		controller.InputVector = Vector2.ClampMagnitude(controller.InputVector, 1);

        // On the Windows editor with an Xbox pad the aim uses the 4th and 5th axes, otherwise the
        // 3th and 4th. The y axis is subtracted, so a positive axis value lowers the y aim.
        if ((joystic == JoysticType.XBox) && Application.platform == RuntimePlatform.WindowsEditor)
        {
            fireVectorCombined.x = Mathf.Clamp(fireVectorTouche.x + Input.GetAxis("4th axis"), -1, 1);
            fireVectorCombined.y = Mathf.Clamp(fireVectorTouche.y - Input.GetAxis("5th axis"), -1, 1);
        }
        else
        {
            fireVectorCombined.x = Mathf.Clamp(fireVectorTouche.x + Input.GetAxis("3th axis"), -1, 1);
            fireVectorCombined.y = Mathf.Clamp(fireVectorTouche.y - Input.GetAxis("4th axis"), -1, 1);
        }

        fireVectorCombined = Vector2.ClampMagnitude(fireVectorCombined, 1);

        // Holding "r" puts a grenade in hand. After release, the throw waits until a frame where
        // aim deflection is over 0.5, and until then the grenade stays in hand.
        if (Input.GetAxis("r") > 0)
        {
            controller.IsGrenageInHand = true;
        }
        else if (controller.IsGrenageInHand) //отпустили кнопку
        {
            if (fireVectorCombined.magnitude > 0.5f)
            {
                controller.GrenadeThrow(fireVectorCombined.normalized);
                controller.IsGrenageInHand = false;
            }
        }

        // In Advanced mode ShootAction is called every frame while isShoot is set. OnTouchUp
        // clears isShoot.
        if (Options.ControlType == Options.ControlTypeEnum.Advanced && isShoot)
            controller.ShootAction();

        // Stick modes: targeting needs deflection over 0.05, the Single targeting type and a
        // Launcher or Sniper gun. Automatic Shooting needs deflection over 0.8, no grenade in hand
        // and no targeting, so those guns fire on release in OnTouchUp instead.
        if (Options.ControlType == Options.ControlTypeEnum.Advanced || Options.ControlType == Options.ControlTypeEnum.Floating || Options.ControlType == Options.ControlTypeEnum.Standart)
        {

            if (fireVectorCombined.magnitude > 0.05f && Options.TargetingType == Options.ShootingSystemEnum.Single)
            {
                if (controller.Player.CurrentGun.MeshType == Gun.MechEnum.Launcher ||
                    controller.Player.CurrentGun.MeshType == Gun.MechEnum.Sniper)
                    controller.isTargeting = true;
                else
                    controller.isTargeting = false;
            }
            else
            {
                controller.isTargeting = false;
            }

            controller.touchTargeting = fireVectorCombined.magnitude > 0.05f;

            if (fireVectorCombined.magnitude > 0.8f && !controller.IsGrenageInHand && !controller.isTargeting)
                controller.Shooting = true;
            else
                controller.Shooting = false;
        }
        else if (Options.ControlType == Options.ControlTypeEnum.Targeting)
        {

            // Targeting mode shoots for as long as an aim finger is down.
            if (shootCurrentPoint != Vector2.zero)
                controller.Shooting = true;
            else
                controller.Shooting = false;
        }

        // Targeting mode aims from the gun's screen point to the finger. The other modes use the
        // stick direction.
        if (fireVectorCombined != Vector2.zero)
        {
            if (Options.ControlType == Options.ControlTypeEnum.Targeting)
            {
                controller.ShootingVector = (shootCurrentPoint - GetScreenGunPosition()).normalized;
            }
            else
            {
                controller.ShootingVector = fireVectorCombined.normalized;
            }
            prevShooting = controller.ShootingVector;
        }
        else
        {
            // With no aim input, every mode except Advanced faces the horizontal move direction,
            // or keeps the last aim when standing still. Targeting mode eases toward it by
            // Time.deltaTime per frame, about 1.7% at 60 fps, and the other modes snap. Advanced
            // mode keeps its current aim.
            if (Options.ControlType != Options.ControlTypeEnum.Advanced)
            {
                Vector2 target;
                if (controller.InputVector.x < 0)
                    target = new Vector2(-1, 0);
                else if (controller.InputVector.x > 0)
                    target = new Vector2(1, 0);
                else
                    target = prevShooting;
                if (Options.ControlType == Options.ControlTypeEnum.Targeting)
                {
                    controller.ShootingVector = Vector2.Lerp(controller.ShootingVector, target, Time.deltaTime);
                }
                else
                {
                    controller.ShootingVector = target;
                }
            }
            prevShooting = controller.ShootingVector;
        }
    }

    /// <summary>
    /// Moved and Stationary both go to OnDrag, so deflection is recomputed every frame, even after
    /// the radii change.
    /// </summary>
    void ToucheUpdate()
    {
        foreach (var touch in Input.touches)
        {
            if (touch.phase == TouchPhase.Began)
                OnTouchDown(touch.position, touch.fingerId);
            if (touch.phase == TouchPhase.Moved || touch.phase == TouchPhase.Stationary)
                OnDrag(touch.position, touch.fingerId);
            if (touch.phase == TouchPhase.Canceled || touch.phase == TouchPhase.Ended)
                OnTouchUp(touch.position, touch.fingerId);
        }
    }

    /// <summary>
    /// Linear search for the index of the touch with this finger id. Returns -1 when there is none.
    /// </summary>
    int GetTouchByFinger(Touch[] array, int fingerId)
    {
        for (int i = 0; i < array.Length; i++)
        {
            if (array[i].fingerId == fingerId)
            {
                return i;
            }
        }
        return -1;
    }
}
