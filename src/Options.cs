/*
 * Game settings kept in static fields and stored in PlayerPrefs as integers. LoadSettings must run
 * first to read them; before it, fields hold their defaults and Language returns the cast of -1.
 * Each setter stores the value and calls PlayerPrefs.Save; ControlType, Language and ChildMode
 * skip both when the value is unchanged.
 */
using System;
using UnityEngine;

public class Options
{
    public enum SoundEnum
    {
        All,
        Effects,
        None
    }

    public enum ControlTypeEnum
    {
        Standart,
        Floating,
        Targeting,
        Advanced,
    }

    /// <summary>
    /// Numbers match ControlTypeEnum's Standart (0) and Targeting (2), so casts between the two
    /// enums line up.
    /// </summary>
    public enum ControlTypeEnumFiltered
    {
        Standart = 0,
        Targeting = 2
    }

    public enum ShootingSystemEnum
    {
        Continuously,
        Single
    }

    /// <summary>
    /// Values equal UnityEngine.SystemLanguage, so the system language used as the default in
    /// LoadSettings casts straight to this enum.
    /// </summary>
    public enum LanguageEnum
    {
        Russian = SystemLanguage.Russian,
        English = SystemLanguage.English,
        French = SystemLanguage.French,
        Spanish = SystemLanguage.Spanish,
        Italian = SystemLanguage.Italian,
        German = SystemLanguage.German
    }

    public enum OnOffEnum
    {
        On,
        Off
    }

    static SoundEnum soundopts;

    static ControlTypeEnum controltype;

    static OnOffEnum childmode;

    static int currentLanguage = -1;

    static bool isshortround;

    static bool isservertest;

    public static void LoadSettings()
    {
        // Missing keys read as 0, so sound defaults to All, control to Standart, and the
        // short-round and server-test flags to false; child mode defaults to Off explicitly.
        soundopts = (SoundEnum)PlayerPrefs.GetInt("soundopts");
        controltype = (ControlTypeEnum)PlayerPrefs.GetInt("controlType");
        childmode = (OnOffEnum)PlayerPrefs.GetInt("child_mode", (int)OnOffEnum.Off);
        currentLanguage = PlayerPrefs.GetInt("language", (int)Application.systemLanguage);
        isshortround = PlayerPrefs.GetInt("IsShortRound") == 1;
        isservertest = PlayerPrefs.GetInt("isServerTest") == 1;
    }

    /// <summary>
    /// Music plays only with All; Sound stays on for All and Effects.
    /// </summary>
    public static bool Music
    {
        get { return soundopts == SoundEnum.All; }        
    }

    public static bool Sound
    {
        get { return soundopts != SoundEnum.None; }
    }

    public static SoundEnum SoundOpts
    {
        get
        {
            return soundopts;
        }
        set
        {
            soundopts = value;
            PlayerPrefs.SetInt("soundopts", (int)value);
            PlayerPrefs.Save();
        }
    }

    /// <summary>
    /// Fixed at Single; no stored setting backs it.
    /// </summary>
    public static ShootingSystemEnum TargetingType
    {
        get
        {
            return ShootingSystemEnum.Single;
        }
    }

    public static ControlTypeEnum ControlType
    {
        get
        {
            return controltype;
        }
        set
        {
            if (controltype != value)
            {
                controltype = value;
                PlayerPrefs.SetInt("controlType", (int)value);
                PlayerPrefs.Save();
            }
        }
    }

    public static LanguageEnum Language
    {
        get
        {
            return (LanguageEnum)currentLanguage;
        }
        set
        {
            // On change, localization is reinitialized when the lowercased enum name, e.g. French
            // to "french", differs from the active locale; the number is then stored.
            if (currentLanguage != (int)value)
            {
                currentLanguage = (int)value;
                if (L.Localization.CurrentLanguage != value.ToString().ToLower())
                {
                    L.Init(value.ToString());
                }

                PlayerPrefs.SetInt("language", (int)value);
                PlayerPrefs.Save();
            }
        }
    }

    public static bool IsShortRound 
    {
        get
        {
            return isshortround;
        }
        set
        {
            isshortround = value;
            PlayerPrefs.SetInt("IsShortRound", value ? 1 : 0);
            PlayerPrefs.Save();
        }
    }

    public static bool IsServerTest
    {
        get
        {
            return isservertest;
        }
        set
        {
            isservertest = value;
            PlayerPrefs.SetInt("isServerTest", value ? 1 : 0);
            PlayerPrefs.Save();
        }
    }

    public static string WebServer
    {
        get
        {
            // A stored WebServer string overrides the built-in address, which is chosen by the
            // IsServerTest flag.
            return PlayerPrefs.GetString("WebServer", isservertest ? "http://test.game-server.example/" : "https://game-server.example");
        }
    }

    public static bool IsBloodEnabled
    {
        get
        {
            return ChildMode == OnOffEnum.On;
        }
    }

    public static OnOffEnum ChildMode
    {
        get
        {
            return childmode;
        }
        set
        {
            if (ChildMode != value)
            {
                childmode = value;
                PlayerPrefs.SetInt("child_mode", (int)value);
                PlayerPrefs.Save();
            }
        }
    }
}
