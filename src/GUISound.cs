/*
 * Adds a click sound to GUILayout buttons, and plays sounds for equipping weapons or armor and
 * buying items. Each button overload builds a GUIContent and style and passes them to the
 * GUIContent/GUIStyle overload. Each sound is fetched from Loader by name and played on the main
 * camera through Play.
 */
using UnityEngine;


public class GUISound
{
    static public bool Button(string text, params GUILayoutOption[] opts)
    {
        return Button(new GUIContent(text), GUI.skin.button, opts);
    }

    static public bool Button(Texture2D icon, params GUILayoutOption[] opts)
    {
        return Button(new GUIContent(icon), GUI.skin.button, opts);
    }

    /// <summary>
    /// The string converts to the current skin's style of that name, which is copied into a new
    /// GUIStyle on every call.
    /// </summary>
    static public bool Button(Texture2D icon, string style, params GUILayoutOption[] opts)
    {
        return Button(new GUIContent(icon), new GUIStyle(style), opts);
    }

    static public bool Button(string text, string style, params GUILayoutOption[] opts)
    {
        return Button(new GUIContent(text), new GUIStyle(style), opts);
    }

    static public bool Button(string text, GUIStyle style, params GUILayoutOption[] opts)
    {
        return Button(new GUIContent(text), style, opts);
    }

    static public bool Button(GUIContent content, GUIStyle style, params GUILayoutOption[] opts)
    {
        var r = GUILayout.Button(content, style, opts);
        // The click plays only when GUILayout reports a press, and the result passes through
        // unchanged.
        if (r)
        {
            PlayClick();
        }
        return r;
    }

    static public void PlayClick()
    {
        var s = Loader.GetSound("click");
        Play(s);
    }

    static public void PlayGunEquip(Gun.MechEnum type)
    {
        AudioClip clip = null;
        // Melee and Launcher have their own clips; every other mechanism type uses the generic
        // weapon clip.
        if (type == Gun.MechEnum.Melee)
        {
            clip = Loader.GetSound("meleeequip");
        }
        else if (type == Gun.MechEnum.Launcher)
        {
            clip = Loader.GetSound("launcherequip");
        }
        else
        {
            clip = Loader.GetSound("weaponequip");
        }
        Play(clip);
    }

    static public void PlayArmorEquip()
    {
        // Armor equipping reuses the button click clip.
        var s = Loader.GetSound("click");
        Play(s);
    }

    static public void PlayBuyItem()
    {
        var s = Loader.GetSound("buy_item");
        Play(s);
    }

    static void Play(AudioClip clip)
    {
        // Camera.main must exist when this runs, since the clip is played on its GameObject.
        EffectManager.PlaySoundNormal(Camera.main.gameObject, clip, 1);
    }
}
