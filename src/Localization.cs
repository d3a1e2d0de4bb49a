/*
 * Static L fronts one Localization that maps keys to text. Init builds it from XML TextAssets
 * under Resources/Locals, then asks WebClient for more strings: one callback rebuilds it from the
 * local files, the other merges the received pairs over them. Lookups throw until Init has run,
 * and unknown keys come back as #key#.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using UnityEngine;

public class L
{
    static Localization instance;

    public static Localization Localization { get { return instance; } }

    public static void Init(string language)
    {
        if (instance == null)
        {
            //Load locale from locl files                        
            instance = new Localization(language);
        }

        // Runs on every Init call, even when an instance already exists, so each call starts
        // another request.
        WebClient.GetLocalization(language, () => instance = new Localization(language), LoadLocaleAction);
    }


    static void LoadLocaleAction(Dictionary<string, string> content)
    {
        instance.AddContent(content);
        instance.CloudDataRecived = true;
    }

    /// <summary>
    /// __ and _ behave the same: the looked-up text goes through string.Format, so literal braces
    /// in a localized string must be doubled or Format throws.
    /// </summary>
    public static string __(string key, params object[] args)
    {
        if (instance == null)
            throw new Exception("You must initialize Localization first by calling Init() method.");

        return string.Format(instance.GetString(key), args);
    }

    public static string _(string key, params object[] args)
    {
        if (instance == null)
            throw new Exception("You must initialize Localization first by calling Init() method.");

        return string.Format(instance.GetString(key), args);
    }

    /// <summary>
    /// The localized string for key serves as the Resources path, so each locale can point at a
    /// different texture.
    /// </summary>
    public static Texture T(string key)
    {
        if (instance == null)
            throw new Exception("You must initialize Localization first by calling Init() method.");

        return Resources.Load(instance.GetString(key), typeof(Texture)) as Texture; 
    }
}

public class Localization
{
    public bool CloudDataRecived { get; set; }

    public const string LOCALE_PATH = "Locals";

    Dictionary<string, string> localizationDict;

    /// <summary>
    /// Locale assets keyed by lowercased asset name, e.g. an asset named English is found under
    /// "english".
    /// </summary>
    Dictionary<string, TextAsset> locales;

    string language;

    public Localization(string language)
    {
        locales = LoadLocalizationList();
        LoadLocale(language);
    }

    /// <summary>
    /// Returns list of loaded localization files
    /// </summary>
    public List<String> Locales
    {
        get
        {
            List<String> list = new List<string>();
            foreach (var item in locales)
            {
                list.Add(item.Key);
            }
            return list;
        }
    }

    /// <summary>
    /// Returns currently used locale.
    /// </summary>
    public string CurrentLanguage 
    { 
        get
        {
            return language;
        }
        // Only changes the stored name; strings are not reloaded, unlike SwitchToLocale.
        set
        {
            language = value;
        }
    }

    /// <summary>
    /// Lowercases the name and falls back to "english" when no matching asset exists; if no english
    /// asset was loaded either, the lookup below throws KeyNotFoundException.
    /// </summary>
    void LoadLocale(string language)
    {
        String DefaultLanguage = "english";

        if (!locales.ContainsKey(language.ToLower()))
        {
            this.language = DefaultLanguage;
        }
        else
        {
            this.language = language.ToLower();
        }

        localizationDict = LoadLocaleAsset(locales[this.language]);
    }

    /// <summary>
    /// Adds new keys and overwrites existing ones, so received content wins over file text.
    /// </summary>
    public void AddContent(Dictionary<string, string> content)
    {
        foreach (var pair in content)
        {
            localizationDict[pair.Key] = pair.Value;
        }
    }

    /// <summary>
    /// Switches Localization to specified locale. Locale must be one of the loaded locale files.
    /// </summary>
    /// <param name="language"></param>
    public void SwitchToLocale(string language)
    {
        if (!locales.ContainsKey(language.ToLower()))
        {
            throw new Exception("Locale `" + language + "` does not exists");
        }

        LoadLocale(language);
    }

    /// <summary>
    /// Loads locale list from Resources folder
    /// </summary>
    /// <returns></returns>
    private static Dictionary<string, TextAsset> LoadLocalizationList()
    {
        var res = Resources.LoadAll(LOCALE_PATH, typeof(TextAsset));

        var list = new Dictionary<string, TextAsset>();
        for (int i = 0; i < res.Length; i++)
        {
            // Two assets whose names differ only in case make Add throw ArgumentException.
            list.Add(((TextAsset)res[i]).name.ToLower(), (TextAsset)res[i]);
        }

        return list;
    }

    public string GetString(string key)
    {

        // A missing key title returns #title#, which shows on screen instead of throwing.
        if (!localizationDict.ContainsKey(key))
        {
            return "#" + key + "#";
        }

        return localizationDict[key];
    }

    private static Dictionary<string, string> LoadLocaleAsset(TextAsset locale)
    {
        var dic = new Dictionary<string, string>();
        var doc = new XmlDocument();

        doc.LoadXml(locale.text);        

        // Each child of the Locale root becomes one entry keyed by its element name with its inner
        // text as value; comments are skipped, and a duplicate key or other error is logged and
        // that entry dropped, keeping the first value.
        var nodes = doc["Locale"].ChildNodes.Count;
        for (int i = 0; i < nodes; i++)
        {
            XmlNode node = null;
            try
            {
                node = doc["Locale"].ChildNodes[i];
                if (node.Name == "#comment")
                    continue;

                dic.Add(node.Name, node.InnerText);
            }
            catch (Exception ex)
            {
                UnityEngine.Debug.LogError(String.Format("Error in LoadLocale line {0} - {1}", node.Name, ex.Message));
            }
        }

        return dic;
    }

}
