/*
 * Static helpers for immediate-mode GUI. Font sizes are fractions of screen height, and one shared
 * skin is loaded by InitFonts and rescaled by CheckFontSize. Style helpers copy a named or given
 * style before changing it, so the skin's own styles stay as they are. There are also shadowed
 * labels, pressed and toggle buttons, step-based easing of numbers, and helpers that draw square
 * textures into layout slots.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;


public class GUIPlus {
    /// <summary>
    /// Set only by InitFonts, so CheckFonts and CheckFontSize need InitFonts to have run first.
    /// </summary>
    static UnityEngine.GUISkin skin;
    public static void CheckFonts() {
        // GUI.skin can only be set inside OnGUI, so call this from there.
        GUI.skin = skin;
    }

    /// <summary>
    /// At a 1080-pixel-high screen, the four sizes come out as 27, 32 (32.4), 43 (43.2) and 65
    /// (64.8) after rounding.
    /// </summary>
    public static int FontSizeExtraSmall
    {
        get { return Mathf.RoundToInt(Screen.height * 0.025f); }
    }

    public static int FontSizeSmall
    {
        get { return Mathf.RoundToInt(Screen.height * 0.03f); }
    }

    public static int FontSizeNormal
    {
        get { return Mathf.RoundToInt(Screen.height * 0.04f); }
    }

    public static int FontSizeBig
    {
        get { return Mathf.RoundToInt(Screen.height * 0.06f); }
    }

    public static void InitFonts() {
        skin = Resources.Load("Skin/Char") as UnityEngine.GUISkin;
        CheckFontSize();
    }

    /// <summary>
    /// Scrollbar and thumb are twice the normal font size wide. Negative overflow draws their
    /// background inset by a quarter of that size, e.g. 86 wide and inset 10 at 1080 high.
    /// </summary>
    public static void CheckFontSize() {
        skin.verticalScrollbar.fixedWidth = FontSizeNormal * 2;
        skin.verticalScrollbar.overflow = new RectOffset(-FontSizeNormal / 4, -FontSizeNormal / 4, 0, 0);
        skin.verticalScrollbarThumb.fixedWidth = FontSizeNormal * 2;
        skin.verticalScrollbarThumb.overflow = new RectOffset(-FontSizeNormal / 4, -FontSizeNormal / 4, -FontSizeNormal, -FontSizeNormal);
        // Every style first gets the normal size; the custom styles below then override fontSize
        // or padding, so this loop must run before them.
        foreach (GUIStyle style in skin) {
            style.fontSize = FontSizeNormal;
        }

        // Custom styles are picked by their position in the skin's array, so reordering the skin
        // changes which styles these lines edit. Each gets zero padding except a top of a fifth of
        // the font size, 8 at size 43.
        skin.customStyles[27].padding = new RectOffset();
        skin.customStyles[27].padding.top = FontSizeNormal / 5;

        skin.customStyles[26].padding = new RectOffset();
        skin.customStyles[26].padding.top = FontSizeNormal / 5;

        skin.customStyles[4].padding = new RectOffset();
        skin.customStyles[4].padding.top = FontSizeNormal / 5;

        skin.customStyles[5].padding = new RectOffset();
        skin.customStyles[5].padding.top = FontSizeNormal / 5;

        skin.customStyles[18].padding = new RectOffset();
        skin.customStyles[18].padding.top = FontSizeNormal / 5;

        // Style 35 gets the small size and keeps its existing padding object; only the top is
        // changed.
        skin.customStyles[35].fontSize = FontSizeSmall;
        skin.customStyles[35].padding.top = FontSizeNormal / 5;

        skin.button.padding = new RectOffset();
        skin.button.padding.top = skin.button.fontSize / 5;
        // The button's final padding is a uniform 1% of screen height, e.g. 10 at 1080 (10.8
        // truncated by GetOffset).
        skin.button.padding = GetOffset(Screen.height * 0.01f);
        skin.customStyles[15].padding = GetOffset(Screen.height * 0.01f);
        skin.customStyles[16].padding = GetOffset(Screen.height * 0.01f);
        // On top of the uniform padding, style 16 adds a fifth of its own font size at the top.
        skin.customStyles[16].padding.top += skin.customStyles[16].fontSize / 5;
    }

    /// <summary>
    /// Truncates to whole seconds and leaves minutes uncapped: 125.7 gives "2:05", 3725 gives
    /// "62:05", and 0 or less gives "0:00".
    /// </summary>
    public static string TimeToString(float time) {
        if (time <= 0) {
            return  "0:00";
        }
        var secondsInt = (int)time;
        var seconds = secondsInt % 60;
        return (((secondsInt - seconds) / 60)).ToString() + ":" + (seconds < 10 ? "0" : string.Empty) + seconds.ToString();
    }

    /// <summary>
    /// The string is converted to a style looked up in the current skin, and then copied. The copy
    /// gets the big font, no wrapping, and zero padding except a top of a fifth of its font size.
    /// </summary>
    public static GUIStyle BigStyle(string style) {
        var bigStyle = new GUIStyle((GUIStyle)style);
        bigStyle.wordWrap = false;
        bigStyle.fontSize = FontSizeBig;
        bigStyle.padding = new RectOffset();
        bigStyle.padding.top = bigStyle.fontSize / 5;
        return bigStyle;
    }

    /// <summary>
    /// Same as BigStyle, but with the small font, and wrapping is left as the source style had it.
    /// </summary>
    public static GUIStyle SmallStyle(string style) {
        var smallStyle = new GUIStyle((GUIStyle)style);
        smallStyle.fontSize = FontSizeSmall;
        smallStyle.padding = new RectOffset();
        smallStyle.padding.top = smallStyle.fontSize / 5;
        return smallStyle;
    }

    /// <summary>
    /// Returns a bold copy; the given style is not changed.
    /// </summary>
    public static GUIStyle BoldStyle(GUIStyle style) {
        return new GUIStyle(style) {
            fontStyle = FontStyle.Bold
        };
    }

    public static GUIStyle BoldStyle(string style) {
        return new GUIStyle((GUIStyle)style) {
            fontStyle = FontStyle.Bold
        };
    }

    /// <summary>
    /// Keeps the named style's font size but resets padding to zero, with the top at a fifth of the
    /// font size.
    /// </summary>
    public static GUIStyle Normalize(string style) {
        var smallStyle = new GUIStyle((GUIStyle)style);
        smallStyle.padding = new RectOffset();
        smallStyle.padding.top = smallStyle.fontSize / 5;
        return smallStyle;
    }

    /// <summary>
    /// The shorter screen side, e.g. 720 on a 1280×720 screen.
    /// </summary>
    public static float ScreenSize
    {
        get { return Mathf.Min(Screen.height, Screen.width); }
    }

    public static Vector2 ScreenCenter
    {
        // Integer division drops the half pixel: a width of 1365 gives 682.
        get { return new Vector2(Screen.width / 2, Screen.height / 2); }
    }

    public static Rect ScreenRect
    {
        get { return new Rect(0, 0, Screen.width, Screen.height); }
    }

    public static RectOffset GetOffset(float size) {
        // The cast truncates toward zero, so 10.8 gives 10 on every side.
        var s = (int)size;
        return new RectOffset(s, s, s, s);
    }

    public static GUILayoutOption[] GetSquareOpts(float size) {
        return new[] { GUILayout.Width(size), GUILayout.Height(size) };
    }

    public static Rect GetCenterRect(float width, float height) {
        // Uses float halves, so the rect can start at a fractional pixel.
        return new Rect(Screen.width / 2 - width / 2, Screen.height / 2 - height / 2, width, height);
    }

    public static void GUILabelShadow(string text, params GUILayoutOption[] opts) {
        GUILabelShadow(text, GUI.skin.label, opts);
    }

    /// <summary>
    /// Reserves one layout slot sized by the given style. It draws four copies in the inverted text
    /// colour at one pixel off along each diagonal, then the real text last so it sits on top.
    /// White text gets a black outline, and the outline's alpha is forced to 1.
    /// </summary>
    public static void GUILabelShadow(string text, GUIStyle style, params GUILayoutOption[] opts) {
        var backStyle = new GUIStyle(style);
        var textColor = style.normal.textColor;
        backStyle.normal.textColor = new Color(1 - textColor.r, 1 - textColor.g, 1 - textColor.b, 1);
        const float size = 1;
        var pos = GUILayoutUtility.GetRect(new GUIContent(text), style, opts);

        GUI.Label(new Rect(pos.x - size, pos.y - size, pos.width, pos.height), text, backStyle);
        GUI.Label(new Rect(pos.x - size, pos.y + size, pos.width, pos.height), text, backStyle);
        GUI.Label(new Rect(pos.x + size, pos.y - size, pos.width, pos.height), text, backStyle);
        GUI.Label(new Rect(pos.x + size, pos.y + size, pos.width, pos.height), text, backStyle);

        GUI.Label(pos, text, style);
    }

    /// <summary>
    /// Same outline drawing at a fixed rect, with no layout slot reserved.
    /// </summary>
    public static void GUILabelShadow(Rect pos, string text, GUIStyle style) {
        var backStyle = new GUIStyle(style);
        var textColor = style.normal.textColor;
        backStyle.normal.textColor = new Color(1 - textColor.r, 1 - textColor.g, 1 - textColor.b, 1);
        const float size = 1;
        GUI.Label(new Rect(pos.x - size, pos.y - size, pos.width, pos.height), text, backStyle);
        GUI.Label(new Rect(pos.x - size, pos.y + size, pos.width, pos.height), text, backStyle);
        GUI.Label(new Rect(pos.x + size, pos.y - size, pos.width, pos.height), text, backStyle);
        GUI.Label(new Rect(pos.x + size, pos.y + size, pos.width, pos.height), text, backStyle);
        GUI.Label(pos, text, style);
    }

    /// <summary>
    /// Makes a new 1×1 texture on each call; Apply uploads the pixel so it can be drawn.
    /// </summary>
    public static Texture2D GetFilledTexture(Color color) {
        var tex = new Texture2D(1, 1);
        tex.SetPixel(0, 0, color);
        tex.Apply();
        return tex;
    }

    /// <summary>
    /// All values of enum T, in the order Enum.GetValues returns them.
    /// </summary>
    public static IEnumerable<T> GetEnumValues<T>() {
        return Enum.GetValues(typeof(T)).Cast<T>();
    }

    /// <summary>
    /// Works on a copy, so greying the text while GUI.enabled is false leaves the caller's style as
    /// it was.
    /// </summary>
    public static bool Button(GUIContent cont, GUIStyle style, params GUILayoutOption[] opts) {
        style = new GUIStyle(style);
        if (!GUI.enabled) {
            style.normal.textColor = Color.gray;
        }
        return GUILayout.Button(cont, style, opts);
    }

    public static bool Button(string text, GUIStyle style, params GUILayoutOption[] opts) {
        return Button(new GUIContent(text), style, opts);
    }

    public static bool ActiveButton(bool isPressed, string content, params GUILayoutOption[] opts) {
        return ActiveButton(isPressed, new GUIContent(content), opts);
    }

    public static bool ActiveButton(bool isPressed, Texture2D content, params GUILayoutOption[] opts) {
        return ActiveButton(isPressed, new GUIContent(content), opts);
    }

    /// <summary>
    /// When pressed, the normal look is replaced by the active look, and the method never reports a
    /// click. The button is still drawn first, so the layout slot is used either way.
    /// </summary>
    public static bool ActiveButton(bool isPressed, GUIContent content, params GUILayoutOption[] opts) {
        var style = new GUIStyle("button");
        if (isPressed)
            style.normal = style.active;
        return GUILayout.Button(content, style, opts) && !isPressed;
    }

    public static bool ActiveButton(Rect pos, bool isPressed, string text, GUIStyle style) {
        return ActiveButton(pos, isPressed, new GUIContent(text), style);
    }

    public static bool ActiveButton(Rect pos, bool isPressed, string text) {
        return ActiveButton(pos, isPressed, new GUIContent(text), null);
    }

    /// <summary>
    /// A null style falls back to a copy of the skin's "button"; a pressed button returns false
    /// even when clicked.
    /// </summary>
    public static bool ActiveButton(Rect pos, bool isPressed, GUIContent content, GUIStyle style = null) {
        style = style == null ? new GUIStyle((GUIStyle)"button") : new GUIStyle(style);

        if (isPressed)
            style.normal = style.active;

        return GUI.Button(pos, content, style) && !isPressed;
    }

    public static bool ToggleButton(Rect pos, bool isActive, string text, GUIStyle style = null) {
        return ToggleButton(pos, isActive, new GUIContent(text), style);
    }

    /// <summary>
    /// An active button uses the on-states for both normal and active looks. The click is returned
    /// whatever the state, so the caller must flip isActive.
    /// </summary>
    public static bool ToggleButton(Rect pos, bool isActive, GUIContent content, GUIStyle style = null) {
        style = style == null ? new GUIStyle((GUIStyle)"button") : new GUIStyle(style);

        if (isActive) {
            style.normal = style.onNormal;
            style.active = style.onActive;
        }
        return GUI.Button(pos, content, style);
    }

    /// <summary>
    /// While GUI.enabled is false, only the on-state text is greyed, on a copy of the style.
    /// </summary>
    public static bool Toggle(bool value, string text, GUIStyle style, params GUILayoutOption[] opts) {
        style = new GUIStyle(style);
        if (!GUI.enabled) {
            style.onNormal.textColor = Color.gray;
        }
        return GUILayout.Toggle(value, text, style, opts);
    }

    /// <summary>
    /// Returns 0 for an empty sequence; the int total wraps on overflow, since C# arithmetic is
    /// unchecked by default.
    /// </summary>
    public static int Sum(IEnumerable<int> items) {
        var res = 0;
        foreach (var item in items) {
            res += item;
        }
        return res;
    }

    /// <summary>
    /// Moves the last layout rect's top-left corner into screen coordinates and keeps its size.
    /// </summary>
    public static Rect GetLastRectAbsolute() {
        var last = GUILayoutUtility.GetLastRect();
        var p = GUIUtility.GUIToScreenPoint(new Vector2(last.x, last.y));
        last.x = p.x;
        last.y = p.y;
        return last;
    }

    public static Rect GUIToScreen(Rect ret) {
        var p = GUIUtility.GUIToScreenPoint(new Vector2(ret.x, ret.y));
        ret.x = p.x;
        ret.y = p.y;
        return ret;
    }

    /// <summary>
    /// Not a fractional lerp: it moves a fixed step of speed toward to and never overshoots. From
    /// 0.8 to 0.5 at speed 0.1 gives 0.7, and from 0.55 it gives 0.5.
    /// </summary>
    public static float Lerp(float from, float to, float speed) {
        if (from > to) {
            return Mathf.Clamp(from - speed, to, from);
        }
        if (from < to) {
            return Mathf.Clamp(from + speed, from, to);
        }
        return to;
    }

    /// <summary>
    /// The step is 10% of the remaining gap, but at least 1: from 0 to 500 moves to 50, and from 0
    /// to 5 moves to 1.
    /// </summary>
    public static float LerpLargeNumbers(float from, float to) {
        var speed = Mathf.Abs(to - from);
        speed = Mathf.Max(speed * 0.1f, 1);
        return Lerp(from, to, speed);
    }

    /// <summary>
    /// First moves the fraction speed of the gap, then a further fixed step of speed. From 0 to 10
    /// at speed 0.1 gives 1, then 1.1.
    /// </summary>
    public static float Slerp(float from, float to, float speed) {
        from = Mathf.Lerp(from, to, speed);

        if (from > to) {
            return Mathf.Clamp(from - speed, to, from);
        }
        if (from < to) {
            return Mathf.Clamp(from + speed, from, to);
        }
        return to;
    }

    /// <summary>
    /// Reserves a slot of the given width and draws a width×width square centred on it. The square
    /// is rounded by Helper.Round and then recentred. While Space is held, an empty "bb" label is
    /// drawn in the same rect before the texture.
    /// </summary>
    public static void DrawTexture(Texture2D image, float width) {
        var rct = GUILayoutUtility.GetRect(new GUIContent(" "), "center", GUILayout.Width(width));
        var center = rct.center;
        rct.width = width;
        rct.height = width;
        rct = Helper.Round(rct);
        rct.center = center;
        if (Input.GetKey(KeyCode.Space)) {
            GUI.Label(rct, string.Empty, "bb");
        }
        GUI.DrawTexture(rct, image, ScaleMode.ScaleToFit);
    }

    /// <summary>
    /// Turns 300 degrees per second since level load around the square's centre. GUI.matrix is
    /// saved first and restored afterward, so later controls are not rotated.
    /// </summary>
    public static void DrawTextureRotation(Texture2D image, float width) {
        var rct = GUILayoutUtility.GetRect(new GUIContent(" "), "center", GUILayout.Width(width));
        var center = rct.center;
        rct.width = width;
        rct.height = width;
        rct = Helper.Round(rct);
        rct.center = center;
        if (Input.GetKey(KeyCode.Space)) {
            GUI.Label(rct, string.Empty, "bb");
        }
        var time = Time.timeSinceLevelLoad * 300;
        var matrix = GUI.matrix;
        GUIUtility.RotateAroundPivot(time, rct.center);
        GUI.DrawTexture(rct, image, ScaleMode.ScaleToFit);
        GUI.matrix = matrix;
    }

    /// <summary>
    /// Same as DrawTexture, but the slot is reserved by height and the square's side equals that
    /// height.
    /// </summary>
    public static void DrawTexture2(Texture2D image, float height) {
        var rct = GUILayoutUtility.GetRect(new GUIContent(" "), "center", GUILayout.Height(height));
        var center = rct.center;
        rct.width = height;
        rct.height = height;
        rct = Helper.Round(rct);
        rct.center = center;
        if (Input.GetKey(KeyCode.Space)) {
            GUI.Label(rct, string.Empty, "bb");
        }
        GUI.DrawTexture(rct, image, ScaleMode.ScaleToFit);
    }
}
