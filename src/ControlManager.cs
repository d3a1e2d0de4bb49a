/*
 * Lets the player rearrange the on-screen touch controls and keeps the layout for each control
 * type. Awake subscribes to touch events and builds one ControlPosition per type. It then copies
 * the active type's centers into a name-keyed table of GUI rectangles. While the control window is
 * open, a touch down picks the rectangle under the finger and each drag moves it toward the
 * finger. Draw paints the layout together with default, save and cancel buttons, and
 * ControlPosition reads and writes the centers through PlayerPrefs.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

class ControlManager : MonoBehaviour
{
    /// <summary>
    /// Set in Awake, so the instance that ran Awake last is the one returned.
    /// </summary>
    public static ControlManager instance;

    /// <summary>
    /// Floating, Standart and Targeting all map to one shared Standart instance, so editing any of
    /// the three changes all of them.
    /// </summary>
    Dictionary<Options.ControlTypeEnum, ControlPosition> controlsPos;

    /// <summary>
    /// Returns null when Options.ControlType has no entry in controlsPos.
    /// </summary>
    public ControlPosition CurrentControl
    {
        get
        {
            if (controlsPos.ContainsKey(Options.ControlType) == true)
            {
                return controlsPos[Options.ControlType];
            }
            return null;
        }
    }

    /// <summary>
    /// Screen-space rectangles keyed by element name. A key containing "stick" gets the stick size
    /// when dragged, and any other key gets the button size.
    /// </summary>
    Dictionary<string, Rect> GUIElements;

    /// <summary>
    /// Sizes are fractions of screen height: at height 1000 a stick is 200 px square and a button
    /// 100 px square.
    /// </summary>
    float stickBaseSize = Screen.height * 0.2f;
    float buttonSize = Screen.height * 0.1f;

    /// <summary>
    /// The last touch point, already converted to GUI coordinates.
    /// </summary>
    Vector3 targetPoint;

    bool isDrag = false;
    /// <summary>
    /// The element picked on touch down; OnDrag looks its key up again on every drag.
    /// </summary>
    KeyValuePair<string, Rect> currentRect;

    protected virtual void OnDown(Vector2 pos, int key)
    {
        // Touch positions count y from the bottom, while GUI rectangles count from the top, so y
        // is flipped. At height 1000, a touch at y 300 becomes 700.
        targetPoint.y = Screen.height - pos.y;
        targetPoint.x = pos.x;
        if (GUIManager.Instance.window == GUIManager.WindowEnum.Control)
        {
            // When nothing contains the point, FirstOrDefault returns a default pair with a zero
            // Rect, and a zero x or y is treated as no hit, leaving isDrag false. If rectangles
            // overlap, the first in dictionary order wins.
            currentRect = GUIElements.FirstOrDefault(r => r.Value.Contains(targetPoint));
            if (currentRect.Value.x != 0 && currentRect.Value.y != 0)
                isDrag = true;
        }
    }

    protected virtual void OnDrag(Vector2 pos, int key)
    {
        targetPoint.y = Screen.height - pos.y;
        targetPoint.x = pos.x;
        if (isDrag == true)
        {
            // Half the side length, so the element's center follows the finger rather than its
            // corner.
            float size = currentRect.Key.Contains("stick") ? stickBaseSize / 2 : buttonSize / 2;
            Rect newPos = GUIElements[currentRect.Key];
            newPos.x = targetPoint.x - size;
            newPos.y = targetPoint.y - size;
            Rect clampRect = newPos;
            // Each drag step moves the rectangle part of the way toward the finger. With deltaTime
            // 0.016 the factor is 0.48, so going from x 100 toward 300 lands near 196. The clamp
            // keeps the center on screen: for a 100 px button, x stays within [-50, width - 50].
            clampRect.x = Mathf.Clamp(Mathf.Lerp(GUIElements[currentRect.Key].x, newPos.x, Time.deltaTime * 30), -size, Screen.width - size);
            clampRect.y = Mathf.Clamp(Mathf.Lerp(GUIElements[currentRect.Key].y, newPos.y, Time.deltaTime * 30), -size, Screen.height - size);
            GUIElements[currentRect.Key] = clampRect;
        }
    }
    protected virtual void OnUp(Vector2 pos, int key)
    {
        // The moved rectangle stays in GUIElements; it is written to storage only by the save
        // button.
        isDrag = false;
    }

    public void Awake()
    {
        instance = this;

        TouchHelper.Instance.OnDragEvent += OnDrag;
        TouchHelper.Instance.OnTouchDownEvent += OnDown;
        TouchHelper.Instance.OnTouchUpEvent += OnUp;

        // Both tables must exist before SetDefaultControl fills controlsPos and UpdateControl
        // fills GUIElements from CurrentControl.
        GUIElements = new Dictionary<string, Rect>();
        controlsPos = new Dictionary<Options.ControlTypeEnum, ControlPosition>();
        SetDefaultControl();
        UpdateControl();
    }

    public void Draw()
    {
        // Three item icons are stacked at the right edge, each 1.2 × 0.07 of screen height square,
        // with rows 0.07 + 0.03 of the height apart. At height 1000 they are 84 px wide, start
        // 92.4 px from the right edge, and sit at y 120, 220 and 320.
        float buttonScale = 0.07f;
        float yPos = 0.12f;
        float yDelta = 0.03f;
        GUI.DrawTexture(new Rect(Screen.width - Screen.height * buttonScale * 1.32f, Screen.height * yPos, Screen.height * buttonScale * 1.2f, Screen.height * buttonScale * 1.2f), Loader.GetTexture("Char/ammo_button"));
        GUI.DrawTexture(new Rect(Screen.width - Screen.height * buttonScale * 1.32f, Screen.height * yPos + (Screen.height * buttonScale + Screen.height * yDelta), Screen.height * buttonScale * 1.2f, Screen.height * buttonScale * 1.2f), Loader.GetTexture("Char/heal_button"));
        GUI.DrawTexture(new Rect(Screen.width - Screen.height * buttonScale * 1.32f, Screen.height * yPos + (Screen.height * buttonScale + Screen.height * yDelta) * 2, Screen.height * buttonScale * 1.2f, Screen.height * buttonScale * 1.2f), Loader.GetTexture("Char/grenade_button"));

        GUIStyle buttonStyle = new GUIStyle("button");
        buttonStyle.padding = new RectOffset();
        buttonStyle.padding.top = buttonStyle.fontSize / 5;
        GUILayout.BeginArea(new Rect(0, 0, Screen.width, Screen.height));
        GUILayout.BeginVertical();
        // Puts the button row at 85% of screen height; the flexible spaces center it horizontally.
        GUILayout.Space(Screen.height * 0.85f);
        GUILayout.BeginHorizontal();
        GUILayout.FlexibleSpace();
        GUILayoutOption[] controlButtonSize = new GUILayoutOption[] { GUILayout.Width(Screen.height * 0.2f), GUILayout.Height(Screen.height * 0.1f) };
        // SetDefaultControl rebuilds every ControlPosition, and ResetControl then replaces the
        // active one's loaded values with its defaults. UpdateControl copies those into the
        // rectangles; nothing reaches PlayerPrefs until save is pressed.
        if (GUISound.Button(L._("controls_default"), buttonStyle, controlButtonSize))
        {
            SetDefaultControl();
            CurrentControl.ResetControl();
            UpdateControl();
        }
        GUILayout.Space(Screen.width * 0.02f);
        if (GUISound.Button(L._("controls_save"), buttonStyle, controlButtonSize))
        {
            // Rectangle centers must be copied into CurrentControl before SaveControls writes
            // them. Afterwards the window goes back to the main menu in scene "char" or to the
            // game in scene "map".
            SaveControl();
            CurrentControl.SaveControls();
            if (Application.loadedLevelName == "char")
            {
                GUIManager.Instance.window = GUIManager.WindowEnum.MainMenu;
            }
            else if (Application.loadedLevelName == "map")
            {
                GUIManager.Instance.window = GUIManager.WindowEnum.InGame;
            }
        }
        GUILayout.Space(Screen.width * 0.02f);
        if (GUISound.Button(L._("controls_cancel"), buttonStyle, controlButtonSize))
        {
            // Rereads the stored positions, which discards every drag since the last save, and
            // rebuilds the rectangles from them.
            CurrentControl.LoadControls();
            UpdateControl();
            if (Application.loadedLevelName == "char")
            {
                GUIManager.Instance.window = GUIManager.WindowEnum.MainMenu;
            }
            else if (Application.loadedLevelName == "map")
            {
                GUIManager.Instance.window = GUIManager.WindowEnum.InGame;
            }
        }
        GUILayout.FlexibleSpace();
        GUILayout.EndHorizontal();
        GUILayout.FlexibleSpace();
        GUILayout.EndVertical();
        GUILayout.EndArea();

        if (CurrentControl != null)
        {
            // Sticks and shoot buttons are drawn only for the Advanced type, while grenade and
            // recharge buttons are drawn for every type. Each button is a background label with
            // its icon drawn over it in the same rectangle.
            if (Options.ControlType == Options.ControlTypeEnum.Advanced)
            {
                GUI.Label(GUIElements["stick_move"], Loader.GetTexture("PlayerInterface/stick_move"), GUIStyle.none);
                GUI.Label(GUIElements["stick_shoot"], Loader.GetTexture("PlayerInterface/stick_fon"), GUIStyle.none);
                GUI.Label(GUIElements["button_shoot"], Loader.GetTexture("PlayerInterface/bg_"), GUIStyle.none);
                GUI.Label(GUIElements["button_shoot"], Loader.GetTexture("PlayerInterface/fire"), GUIStyle.none);
                GUI.Label(GUIElements["button_shoot2"], Loader.GetTexture("PlayerInterface/bg_"), GUIStyle.none);
                GUI.Label(GUIElements["button_shoot2"], Loader.GetTexture("PlayerInterface/fire"), GUIStyle.none);
            }

            GUI.Label(GUIElements["button_grenade"], Loader.GetTexture("PlayerInterface/bg_"), GUIStyle.none);
            GUI.Label(GUIElements["button_grenade"], Loader.GetTexture("PlayerInterface/grenade_ingame"), GUIStyle.none);

            GUI.Label(GUIElements["button_recharge"], Loader.GetTexture("PlayerInterface/bg_"), GUIStyle.none);
            GUI.Label(GUIElements["button_recharge"], Loader.GetTexture("PlayerInterface/ammunition"), GUIStyle.none);
        }

    }

    void SaveControl()
    {
        // Rect.center turns each rectangle back into the center point that GetRectFromVector was
        // given.
        CurrentControl.StickMovePos = GUIElements["stick_move"].center;
        CurrentControl.StickShootPos = GUIElements["stick_shoot"].center;
        CurrentControl.ButtonShootPos = GUIElements["button_shoot"].center;
        CurrentControl.ButtonShoot2Pos = GUIElements["button_shoot2"].center;
        CurrentControl.ButtonGrenadePos = GUIElements["button_grenade"].center;
        CurrentControl.ButtonRechargePos = GUIElements["button_recharge"].center;
    }

    public void UpdateControl()
    {
        // These keys must match the names that Draw and SaveControl read.
        GUIElements["stick_move"] = GetRectFromVector(CurrentControl.StickMovePos, true);
        GUIElements["stick_shoot"] = GetRectFromVector(CurrentControl.StickShootPos, true);
        GUIElements["button_shoot"] = GetRectFromVector(CurrentControl.ButtonShootPos, false);
        GUIElements["button_shoot2"] = GetRectFromVector(CurrentControl.ButtonShoot2Pos, false);
        GUIElements["button_grenade"] = GetRectFromVector(CurrentControl.ButtonGrenadePos, false);
        GUIElements["button_recharge"] = GetRectFromVector(CurrentControl.ButtonRechargePos, false);
    }

    Rect GetRectFromVector(Vector2 vec, bool isStick)
    {
        // Centers a square on vec: a 200 px stick at (300, 700) gives Rect(200, 600, 200, 200).
        if (isStick == true) return new Rect(vec.x - stickBaseSize / 2, vec.y - stickBaseSize / 2, stickBaseSize, stickBaseSize);
        return new Rect(vec.x - buttonSize / 2, vec.y - buttonSize / 2, buttonSize, buttonSize);
    }

    void SetDefaultControl()
    {
        // Defaults are fractions of the screen size at call time, so they scale with resolution.
        // LoadControls then uses any stored values in place of the defaults.
        ControlPosition advanced = new ControlPosition(Options.ControlTypeEnum.Advanced);
        advanced.Default_StickMovePos = new Vector2(Screen.width * 0.167f, Screen.height * 0.783f);
        advanced.Default_StickShootPos = new Vector2(Screen.width * 0.825f, Screen.height * 0.783f);
        advanced.Default_ButtonShootPos = new Vector2(Screen.width * 0.325f, Screen.height * 0.667f);
        advanced.Default_ButtonShoot2Pos = new Vector2(Screen.width * 0.745f, Screen.height * 0.667f);
        advanced.Default_ButtonGrenadePos = new Vector2(Screen.width * 0.823f, Screen.height * 0.579f);
        advanced.Default_ButtonRechargePos = new Vector2(Screen.width * 0.688f, Screen.height * 0.784f);
        advanced.LoadControls();
        controlsPos[Options.ControlTypeEnum.Advanced] = advanced;

        // Only the grenade and recharge defaults are set here; the other defaults stay
        // Vector2.zero. This one instance serves three types, and because its ControlType is
        // Standart it also uses the Standart PlayerPrefs keys.
        ControlPosition standart = new ControlPosition(Options.ControlTypeEnum.Standart);
        standart.Default_ButtonGrenadePos = new Vector2(Screen.width * 0.793f, Screen.height * 0.46f);
        standart.Default_ButtonRechargePos = new Vector2(Screen.width * 0.688f, Screen.height * 0.62f);
        standart.LoadControls();
        controlsPos[Options.ControlTypeEnum.Floating] = standart;
        controlsPos[Options.ControlTypeEnum.Standart] = standart;
        controlsPos[Options.ControlTypeEnum.Targeting] = standart;
    }
}

/// <summary>
/// Holds the default and current centers, in GUI coordinates, for one control type.
/// </summary>
public class ControlPosition
{
    public Options.ControlTypeEnum ControlType;

    public Vector2 Default_StickMovePos;
    public Vector2 Default_StickShootPos;
    public Vector2 Default_ButtonShootPos;
    public Vector2 Default_ButtonShoot2Pos;
    public Vector2 Default_ButtonGrenadePos;
    public Vector2 Default_ButtonRechargePos;

    public Vector2 StickMovePos;
    public Vector2 StickShootPos;
    public Vector2 ButtonShootPos;
    public Vector2 ButtonShoot2Pos;
    public Vector2 ButtonGrenadePos;
    public Vector2 ButtonRechargePos;

    public ControlPosition(Options.ControlTypeEnum type)
    {
        ControlType = type;
    }

    public void SaveControls()
    {
        SaveVector("StickMovePos", StickMovePos);
        SaveVector("StickShootPos", StickShootPos);
        SaveVector("ButtonShootPos", ButtonShootPos);
        SaveVector("ButtonShoot2Pos", ButtonShoot2Pos);

        SaveVector("ButtonGrenadePos", ButtonGrenadePos);
        SaveVector("ButtonRechargePos", ButtonRechargePos);
    }

    public void LoadControls()
    {
        // A stored position is used only when both its x and y keys exist; otherwise the default
        // applies.
        StickMovePos = HasKeyVector("StickMovePos") ? LoadVector("StickMovePos") : Default_StickMovePos;
        StickShootPos = HasKeyVector("StickShootPos") ? LoadVector("StickShootPos") : Default_StickShootPos;
        ButtonShootPos = HasKeyVector("ButtonShootPos") ? LoadVector("ButtonShootPos") : Default_ButtonShootPos;
        ButtonShoot2Pos = HasKeyVector("ButtonShoot2Pos") ? LoadVector("ButtonShoot2Pos") : Default_ButtonShoot2Pos;

        ButtonGrenadePos = HasKeyVector("ButtonGrenadePos") ? LoadVector("ButtonGrenadePos") : Default_ButtonGrenadePos;
        ButtonRechargePos = HasKeyVector("ButtonRechargePos") ? LoadVector("ButtonRechargePos") : Default_ButtonRechargePos;
    }

    public void ResetControl()
    {
        // Changes only the in-memory positions; the caller saves separately.
        StickMovePos = Default_StickMovePos;
        StickShootPos = Default_StickShootPos;
        ButtonShootPos = Default_ButtonShootPos;
        ButtonShoot2Pos = Default_ButtonShoot2Pos;

        ButtonGrenadePos = Default_ButtonGrenadePos;
        ButtonRechargePos = Default_ButtonRechargePos;
    }

    Vector2 LoadVector(string name)
    {
        // A key is the field name, then the type name, then an axis suffix, as in
        // "StickMovePosAdvanced_x". Values are stored as ints, so a center saved at 300.7 reloads
        // as 300.
        return new Vector2(PlayerPrefs.GetInt(name + ControlType.ToString() + "_x"), PlayerPrefs.GetInt(name + ControlType.ToString() + "_y"));
    }

    void SaveVector(string name, Vector2 vec)
    {
        PlayerPrefs.SetInt(name + ControlType.ToString() + "_x", (int)vec.x);
        PlayerPrefs.SetInt(name + ControlType.ToString() + "_y", (int)vec.y);
        // Flushes to storage after every vector, which is six times per SaveControls call.
        PlayerPrefs.Save();
    }

    bool HasKeyVector(string name)
    {
        return PlayerPrefs.HasKey(name + ControlType.ToString() + "_x") && PlayerPrefs.HasKey(name + ControlType.ToString() + "_y") ? true : false;
    }
}
