/*
 * Shared static helpers: layer masks, localized countdown text, '*'-separated Vector3 text, random
 * filler words, XML readers with defaults, change-only setters, orthographic screen placement,
 * Rect insets, tier lookup and reflection-based component copying. ScreenToLocal and ScreenToWorld
 * read the camera stored by SetCamera, so it must be called first. ToStringCustom takes its unit
 * labels from L, so localization must be initialized before any time is formatted. GetRandomWord
 * and GetLoremWords share one lazily built word list.
 */
using Facebook.MiniJSON;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Xml;
using UnityEngine;

public static class Helper
{
    public static string lorem ="Praesent pulvinar eleifend felis, iaculis malesuada felis cursus tristique. Maecenas quis auctor nulla. Maecenas imperdiet, tellus vitae euismod hendrerit, tellus urna dignissim diam, a dapibus ipsum diam in leo. Vestibulum quam turpis, tristique at aliquam et, vehicula sit amet nisl. Fusce nisl sem, dapibus at malesuada ut, eleifend vitae lorem. Cras dapibus mauris velit, et tempus velit imperdiet ornare. Sed ut eros auctor, elementum velit a, mollis turpis. Maecenas dignissim a mauris vitae vestibulum. Aliquam sollicitudin leo eu odio molestie aliquam. Praesent auctor, urna vel vestibulum tempor, lorem tellus euismod urna, a facilisis orci sem quis risus. Nam accumsan neque sit amet justo faucibus, sed tristique sem aliquet. Praesent non elementum ante. Curabitur aliquet ante eros, quis hendrerit velit lacinia et. Duis id arcu risus.";
    /// <summary>
    /// Filled from lorem, split on spaces and commas, by whichever random-word method runs first;
    /// null until then.
    /// </summary>
    private static List<string> words;

    /// <summary>
    /// Sets one bit per layer number: layers 8 and 9 give (1&lt;&lt;8)|(1&lt;&lt;9) = 768, no
    /// layers give 0, and a repeated layer sets the same bit again.
    /// </summary>
    public static int GetLayerMask(params LayerEnum[] layers)
    {
        int mask = 0;

        foreach (var layer in layers)
        {
            mask |= (1 << (int)layer);
        }

        return mask;
    }

    public static bool IsOnLayer(this GameObject obj, LayerEnum layer)
    {
        return obj.layer == (int)layer;
    }

    public static bool IsOnLayer(RaycastHit hitInfo, LayerEnum layer)
    {
        return hitInfo.transform.gameObject.layer == (int)layer;
    }

    /// <summary>
    /// Returns the time left until timePressing, formatted by ToStringCustom, or an empty string
    /// when there is no value or the moment has passed; a value 90 s ahead gives 01 minutes 30
    /// seconds with localized labels.
    /// </summary>
    public static string CalcTimePressing(DateTime? timePressing)
    {
        if (timePressing.HasValue)
        {
            var span = timePressing.Value.Subtract(DateTime.UtcNow);
            
            if (span.TotalMilliseconds > 0)
            {
                return span.ToStringCustom();    
            }

            return string.Empty;   
        }

        return string.Empty;
    }

    /// <summary>
    /// Reverses Vector3ToString: splits on '*', drops empty pieces and parses the first three with
    /// the current culture, so "1*2*3" gives (1, 2, 3); fewer than three parts throws
    /// IndexOutOfRangeException.
    /// </summary>
    public static Vector3 ParseVector3(string text)
    {
        var parts = text.Split(new string[] { "*" }, StringSplitOptions.RemoveEmptyEntries);

        return new Vector3(float.Parse(parts[0]), float.Parse(parts[1]), float.Parse(parts[2]));
    }

    public static string Vector3ToString(Vector3 val)
    {
        return string.Format("{0}*{1}*{2}",val.x, val.y, val.z);

    }

    /// <summary>
    /// A negative id picks a random index; a non-negative id is reduced modulo Count - 1, so the
    /// same id always returns the same word and large ids stay in range.
    /// </summary>
    public static string GetRandomWord(int id = -1)
    {
        if (words == null)
        {
            words = new List<string>(lorem.Split(new string[]{" ", ","}, StringSplitOptions.RemoveEmptyEntries));
        }

        if (id < 0)
        {
            id = UnityEngine.Random.Range(0, words.Count - 1);
        }
        else
        {
            id %= words.Count - 1;
        }

        return words[id];
    }

    /// <summary>
    /// Shuffles by sorting on a random key; OrderBy is deferred, so each enumeration of the result
    /// yields a new order.
    /// </summary>
    public static IEnumerable<string> GetLoremWords()
    {
        if (words == null)
        {
            words = new List<string>(lorem.Split(new string[] { " ", "," }, StringSplitOptions.RemoveEmptyEntries));
        }

        return words.OrderBy(o => UnityEngine.Random.value);
    } 


    /// <summary>
    /// Inclusive check with the bounds in either order: InRange(5, 10, 1) and InRange(5, 1, 10) are
    /// both true.
    /// </summary>
    public static bool InRange(int value, int from, int to)
    {
        if (from < to)
        {
            return value >= from && value <= to;
        }
        else
        {
            return value <= from && value >= to;
        }
    }

    /// <summary>
    /// def only covers a missing attribute; a present but empty attribute returns an empty string.
    /// </summary>
    public static string GetAttrStr(this XmlNode node, string key, string def = "")
    {
        return node.Attributes[key] == null
                   ? def
                   : node.Attributes[key].Value;
    }

    public static int GetAttrInt(this XmlNode node, string key, int def = 0)
    {
        if (node.Attributes[key] == null)
            return def;

        int value = def;

        int.TryParse(node.Attributes[key].Value, out value);

        return value;
    }

    public static float GetAttrFloat(this XmlNode node, string key)
    {
        if (node.Attributes[key] == null)
            return 0;

        float value = 0;

        float.TryParse(node.Attributes[key].Value, out value);

        return value;
    }

    /// <summary>
    /// A missing attribute gives false; any text other than true or false, in any letter case,
    /// makes bool.Parse throw FormatException.
    /// </summary>
    public static bool GetAttrBool(this XmlNode node, string key)
    {
        if (node.Attributes[key] == null)
            return false;

        return bool.Parse(node.Attributes[key].Value);
    }

    /// <summary>
    /// Reads the first child element named key; a missing child gives 0, as does text that
    /// int.TryParse cannot read.
    /// </summary>
    public static int GetChildInt(this XmlNode node, string key)
    {
        if (node[key] == null)
            return 0;

        int value = 0;

        int.TryParse(node[key].InnerText, out value);

        return value;
    }

    public static string GetChildStr(this XmlNode node, string key)
    {
        return node[key] == null ? string.Empty : node[key].InnerText;
    }

    public static float GetChildFloat(this XmlNode node, string key)
    {
        if (node[key] == null)
            return 0;

        float value = 0;

        float.TryParse(node[key].InnerText, out value);

        return value;
    }

    /// <summary>
    /// Negative spans show zero minutes and seconds. Above one day it shows days, hours and minutes
    /// and drops seconds: 2 d 3 h 4 m 5 s gives 2 days 03 hours 04 minutes. Above one hour it
    /// prefixes hours: 1 h 5 m 3 s gives 01 hours 05 minutes 03 seconds. Otherwise only two-digit
    /// minutes and seconds.
    /// </summary>
    public static string ToStringCustom(this TimeSpan span)
    {
        if (span.TotalSeconds < 0)
        {
            return string.Format("{0:00}{1} {2:00}{3}", 0, L._("minutes"), 0, L._("seconds"));
        }
        
        var data = string.Format("{0:00}{1} {2:00}{3}", span.Minutes, L._("minutes"), span.Seconds, L._("seconds"));

        if (span.TotalDays > 1)
        {
            data = string.Format("{0}{1} {2:00}{3} {4:00}{5}", (int)span.TotalDays, L._("days"), span.Hours, L._("hours"), span.Minutes, L._("minutes"));
        }
        else if (span.TotalHours > 1)
        {
            data = string.Format("{0:00}{1} {2}", span.Hours, L._("hours"), data);
        }

        return data;
    }

    /// <summary>
    /// Writes only when the value differs; UpdateLocalPosition, UpdatePosition, UpdateEnabled and
    /// UpdateActive follow the same pattern.
    /// </summary>
    public static void UpdateLocalScale(this Transform obj, Vector3 value)
    {
        if (obj.localScale != value)
        {
            obj.localScale = value;
        }
    }

    public static void UpdateLocalPosition(this Transform obj, Vector3 value)
    {
        if (obj.localPosition != value)
        {
            obj.localPosition = value;
        }
    }

    public static void UpdatePosition(this Transform obj, Vector3 value)
    {
        if (obj.position != value)
        {
            obj.position = value;
        }
    }

    /// <summary>
    /// Null until SetCamera runs; the screen placement methods read its orthographicSize and call
    /// its ScreenToWorldPoint.
    /// </summary>
    private static Camera cameraMain;

    public static void SetCamera(Camera camera)
    {
        cameraMain = camera;
    }

    /// <summary>
    /// The camera spans orthographicSize * 2 world units over the screen height, so a pixel length
    /// p becomes height * p / Screen.height: orthographicSize 5, Screen.height 1000 and width 100
    /// give scale 1. Depth scale copies the height scale. The rect's x,y corner goes through
    /// ScreenToWorldPoint and is written as localPosition with the given z, so a parent transform
    /// still offsets it.
    /// </summary>
    public static void ScreenToLocal(this Transform target, Rect pos, float z = -0.99f)
    {
        var height = cameraMain.orthographicSize * 2;

        target.UpdateLocalScale(new Vector3(height * (pos.width / Screen.height), height * pos.height / Screen.height, height * pos.height / Screen.height));

        var vect = cameraMain.ScreenToWorldPoint(new Vector3(pos.x, pos.y));

        target.UpdateLocalPosition(new Vector3(vect.x, vect.y, z));
    }

    public static void ScreenToLocal(this Transform target, Vector2 pos, float size, float z = -0.99f)
    {
        target.ScreenToLocal(new Rect(pos.x, pos.y, size, size), z);
    }

    /// <summary>
    /// Same sizing as ScreenToLocal, but the world position is written, so a parent transform does
    /// not offset the placement.
    /// </summary>
    public static void ScreenToWorld(this Transform target, Rect pos, float z = -0.99f)
    {
        var height = cameraMain.orthographicSize * 2;

        target.UpdateLocalScale(new Vector3(height * (pos.width / Screen.height), height * pos.height / Screen.height, height * pos.height / Screen.height));

        var vect = cameraMain.ScreenToWorldPoint(new Vector3(pos.x, pos.y));
        target.UpdatePosition(new Vector3(vect.x, vect.y, z));
    }

    public static void UpdateEnabled(this Renderer rend, bool value)
    {
        if (value != rend.enabled)
        {
            rend.enabled = value;
        }
    }

    /// <summary>
    /// Flips y between bottom-up screen and top-down GUI coordinates: with Screen.height 600, y 100
    /// becomes 500.
    /// </summary>
    public static Vector2 InvertY(this Vector2 vector)
    {
        return new Vector2(vector.x, Screen.height - vector.y);
    }

    /// <summary>
    /// Random.Range's integer upper bound is exclusive, so every index can be drawn; an empty array
    /// gives default(T).
    /// </summary>
    public static T GetRandomValue<T>(this T[] array)
    {
        if (array.Length > 0)
        {
            return array[UnityEngine.Random.Range(0, array.Length)];
        }

        return default(T);
    }

    public static T GetRandomValue<T>(this IEnumerable<T> collection)
    {
        return collection.ToArray().GetRandomValue();
    }

    public static Rect Round(this Rect pos)
    {
        return new Rect(Mathf.Floor(pos.x), Mathf.Floor(pos.y), Mathf.Floor(pos.width), Mathf.Floor(pos.height));
    }

    /// <summary>
    /// Moves edges inward: Rect(0, 0, 100, 50).Padd(10, 5, 20, 5) gives (10, 5, 70, 40); oversized
    /// insets give negative sizes.
    /// </summary>
    public static Rect Padd(this Rect pos, float left, float top, float right, float bot)
    {
        return new Rect(pos.x + left, pos.y + top, pos.width - left - right, pos.height - top - bot);
    }

    public static Rect Padd(this Rect pos, float padd)
    {
        return new Rect(pos.x + padd, pos.y + padd, pos.width - padd * 2, pos.height - padd * 2);
    }

    /// <summary>
    /// Index of the first Constants.Tiers entry whose Key..Value range holds level, both ends
    /// inclusive; int.MinValue when none does, so check before indexing with it.
    /// </summary>
    public static int GetTier(int level)
    {
        for (int i = 0; i < Constants.Tiers.Length; i++)
        {
            if (Constants.Tiers[i].Key <= level && level <= Constants.Tiers[i].Value)
            {
                return i;
            }
        }

        return int.MinValue;
    }

    public static void UpdateActive(this GameObject go, bool value)
    {
        if (value != go.activeSelf)
        {
            go.SetActive(value);
        }
    }

    /// <summary>
    /// Uniform float from 'from' up to but excluding 'to': Range(2, 6) maps NextDouble 0.25 to 3.
    /// </summary>
    public static float Range(this System.Random rand, float from, float to)
    {
        var range = to - from;

        return from + (float)rand.NextDouble() * range;
    }

    /// <summary>
    /// Parses with the invariant culture; AdjustToUniversal converts a time that carries an offset
    /// to UTC.
    /// </summary>
    public static DateTime ParseUTCDate(string raw)
    {
        var date = DateTime.Parse(raw, System.Globalization.CultureInfo.InvariantCulture, System.Globalization.DateTimeStyles.AdjustToUniversal);

        return date;
    }

    /// <summary>
    /// Records the runtime type plus the values of every writable property and every instance
    /// field, public or not, visible on that type; a property whose getter throws is skipped.
    /// </summary>
    public static ComponentInfo GetComponentInfo(Component original)
    {
        BindingFlags flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;

        ComponentInfo info = new ComponentInfo();
        info.ComponentType = original.GetType();

        info.Properties = new Dictionary<PropertyInfo, object>();
        PropertyInfo[] pinfos = info.ComponentType.GetProperties(flags);
        foreach (var pinfo in pinfos)
        {
            if (pinfo.CanWrite)
            {
                try
                {
                    info.Properties[pinfo] = pinfo.GetValue(original, null);
                }
                catch
                {
                }
            }
        }

        info.Fields = new Dictionary<FieldInfo, object>();
        FieldInfo[] finfos = info.ComponentType.GetFields(flags);
        foreach (var finfo in finfos)
        {
            info.Fields[finfo] = finfo.GetValue(original);
        }

        return info;
    }

    /// <summary>
    /// Adds a fresh component of the recorded type, then writes properties and afterwards fields,
    /// so a field value wins where both hold the same data; setter exceptions are not caught.
    /// </summary>
    public static void RestoreComponent(ComponentInfo info, GameObject target)
    {
        Component targetComp = target.AddComponent(info.ComponentType);

        foreach (var pinfo in info.Properties)
        {
            pinfo.Key.SetValue(targetComp, pinfo.Value, null);
        }
        foreach (var finfo in info.Fields)
        {
            finfo.Key.SetValue(targetComp, finfo.Value);
        }
    }
}
