// Stands in for the engine's automatic GUI layout (GUILayout, GUILayoutOption, GUILayoutUtility): a plain one-pass
// layout. Areas and groups stack their elements top-down (vertical) or left-right (horizontal); an element is as
// wide as its Width option, else as its group in a vertical group, else its CalcSize width. FlexibleSpace and
// scroll views share the room left over, measured on the previous frame (so a changed screen settles in a frame).
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	public sealed class GUILayoutOption
	{
		internal enum Kind { Width, Height, MinWidth, MinHeight }
		internal readonly Kind kind;
		internal readonly float value;
		internal GUILayoutOption(Kind kind, float value) { this.kind = kind; this.value = value; }
	}

	public class GUILayout
	{
		sealed class Group
		{
			public bool horizontal, naturalWidth, naturalHeight, stretched, area, clip;
			public Rect rect;
			public RectOffset pad;
			public int id, flexCount;
			public float pos, fixedSum, cross, flex;
		}

		struct Stat { public float fixedSum, cross; public int flexCount; }

		static readonly List<Group> stack = new List<Group>();
		static Dictionary<int, Stat> stats = new Dictionary<int, Stat>(), lastStats = new Dictionary<int, Stat>();
		static int nextId;
		internal static Rect lastRect;

		internal static void NewFrame()
		{
			lastStats = stats;
			stats = new Dictionary<int, Stat>();
			stack.Clear();
			nextId = 0;
		}

		static Group Top
		{
			get
			{
				if (stack.Count == 0)
					Open(new Rect(0, 0, Screen.width, Screen.height), false, null, false).area = true;
				return stack[stack.Count - 1];
			}
		}

		static Stat Peek() { Stat s; lastStats.TryGetValue(nextId, out s); return s; }

		static Group Open(Rect rect, bool horizontal, GUIStyle style, bool clip)
		{
			var g = new Group { rect = rect, horizontal = horizontal, area = clip, clip = clip };
			g.pad = style == null ? new RectOffset() : style.padding;
			g.id = nextId++;
			Stat s;
			lastStats.TryGetValue(g.id, out s);
			float room = horizontal ? rect.width - g.pad.horizontal : rect.height - g.pad.vertical;
			g.flex = s.flexCount > 0 ? Math.Max(0, room - s.fixedSum) / s.flexCount : 0;
			g.pos = horizontal ? rect.x + g.pad.left : rect.y + g.pad.top;
			stack.Add(g);
			return g;
		}

		static Group Close()
		{
			var g = Top;
			stack.RemoveAt(stack.Count - 1);
			stats[g.id] = new Stat { fixedSum = g.fixedSum, cross = g.cross, flexCount = g.flexCount };
			return g;
		}

		static void Options(GUILayoutOption[] options, ref float w, ref float h, out bool hasW, out bool hasH)
		{
			hasW = hasH = false;
			if (options == null)
				return;
			foreach (var o in options)
			{
				if (o == null)
					continue;
				switch (o.kind)
				{
					case GUILayoutOption.Kind.Width: w = o.value; hasW = true; break;
					case GUILayoutOption.Kind.Height: h = o.value; hasH = true; break;
					case GUILayoutOption.Kind.MinWidth: w = Math.Max(w, o.value); break;
					case GUILayoutOption.Kind.MinHeight: h = Math.Max(h, o.value); break;
				}
			}
		}

		// Where the next element of natural size w x h goes in the top group (not yet advanced).
		static Rect Place(float w, float h, GUILayoutOption[] options, bool stretch, Func<float, float> heightFor, out bool hasW, out bool hasH)
		{
			var g = Top;
			Options(options, ref w, ref h, out hasW, out hasH);
			if (g.horizontal)
				return new Rect(g.pos, g.rect.y + g.pad.top, w, hasH || heightFor == null ? h : Math.Max(heightFor(w), h));
			float width = hasW || !stretch ? w : g.rect.width - g.pad.horizontal;
			return new Rect(g.rect.x + g.pad.left, g.pos, width, hasH || heightFor == null ? h : Math.Max(heightFor(width), h));
		}

		static void Advance(Rect r, bool flexible, float cross)
		{
			var g = Top;
			float main = g.horizontal ? r.width : r.height;
			g.pos += main;
			if (flexible)
				g.flexCount++;
			else
				g.fixedSum += main;
			g.cross = Math.Max(g.cross, cross);
			lastRect = r;
		}

		internal static Rect Layout(float w, float h, GUILayoutOption[] options, bool stretch, Func<float, float> heightFor)
		{
			bool hasW, hasH;
			var r = Place(w, h, options, stretch, heightFor, out hasW, out hasH);
			Advance(r, false, Top.horizontal ? r.height : stretch && !hasW ? w : r.width);
			return r;
		}

		internal static Rect Layout(GUIContent content, GUIStyle style, GUILayoutOption[] options)
		{
			style = style ?? GUIStyle.none;
			var size = style.CalcSize(content);
			return Layout(size.x, size.y, options, style.stretchWidth && style.fixedWidth == 0, style.wordWrap ? (Func<float, float>)(width => style.CalcHeight(content, width)) : null);
		}

		public static GUILayoutOption Width(float width) { return new GUILayoutOption(GUILayoutOption.Kind.Width, width); }
		public static GUILayoutOption Height(float height) { return new GUILayoutOption(GUILayoutOption.Kind.Height, height); }
		public static GUILayoutOption MinWidth(float minWidth) { return new GUILayoutOption(GUILayoutOption.Kind.MinWidth, minWidth); }
		public static GUILayoutOption MinHeight(float minHeight) { return new GUILayoutOption(GUILayoutOption.Kind.MinHeight, minHeight); }

		public static void BeginArea(Rect screenRect) { BeginArea(screenRect, string.Empty, GUIStyle.none); }
		public static void BeginArea(Rect screenRect, GUIStyle style) { BeginArea(screenRect, string.Empty, style); }

		public static void BeginArea(Rect screenRect, string text, GUIStyle style)
		{
			// Only a non-empty text records a box, so a style's background alone is not recorded,
			// while Unity draws the style's background for the area.
			if (!string.IsNullOrEmpty(text))
				GUI.Box(screenRect, text, style);
			GUI.BeginGroup(screenRect);
			Open(new Rect(0, 0, screenRect.width, screenRect.height), false, style, true);
		}

		public static void EndArea()
		{
			if (stack.Count > 0 && Close().clip)
				GUI.EndGroup();
		}

		static void BeginGroup(bool horizontal, string text, GUIStyle style, GUILayoutOption[] options)
		{
			var s = Peek();
			var pad = style == null ? new RectOffset() : style.padding;
			float w = (horizontal ? s.fixedSum : s.cross) + pad.horizontal, h = (horizontal ? s.cross : s.fixedSum) + pad.vertical;
			bool hasW, hasH;
			bool inHorizontal = Top.horizontal;
			var r = Place(w, h, options, true, null, out hasW, out hasH);
			// As in BeginArea, a style without text records no background here, while Unity draws
			// the style's background behind a horizontal or vertical group.
			if (!string.IsNullOrEmpty(text))
				GUI.Box(r, text, style);
			var g = Open(r, horizontal, style, false);
			g.naturalWidth = inHorizontal && !hasW;
			g.naturalHeight = !hasH;
			g.stretched = !inHorizontal && !hasW;
		}

		static void EndGroup()
		{
			if (stack.Count == 0 || Top.area)
				return;
			var g = Close();
			var r = g.rect;
			float w = (g.horizontal ? g.fixedSum : g.cross) + g.pad.horizontal, h = (g.horizontal ? g.cross : g.fixedSum) + g.pad.vertical;
			if (g.naturalWidth) r.width = w;
			if (g.naturalHeight) r.height = h;
			Advance(r, false, Top.horizontal ? r.height : g.stretched ? w : r.width);
		}

		public static void BeginHorizontal(params GUILayoutOption[] options) { BeginGroup(true, null, null, options); }
		public static void BeginHorizontal(GUIStyle style, params GUILayoutOption[] options) { BeginGroup(true, null, style, options); }
		public static void EndHorizontal() { EndGroup(); }
		public static void BeginVertical(params GUILayoutOption[] options) { BeginGroup(false, null, null, options); }
		public static void BeginVertical(GUIStyle style, params GUILayoutOption[] options) { BeginGroup(false, null, style, options); }
		public static void BeginVertical(string text, GUIStyle style, params GUILayoutOption[] options) { BeginGroup(false, text, style, options); }
		public static void EndVertical() { EndGroup(); }

		public static Vector2 BeginScrollView(Vector2 scrollPosition, GUIStyle horizontalScrollbar, GUIStyle verticalScrollbar, params GUILayoutOption[] options)
		{
			var g = Top;
			bool hasW, hasH;
			var r = Place(g.horizontal ? g.flex : g.rect.width - g.pad.horizontal, g.horizontal ? g.rect.height - g.pad.vertical : g.flex, options, true, null, out hasW, out hasH);
			Advance(r, !(g.horizontal ? hasW : hasH), g.horizontal ? r.height : r.width);
			// The view rect passed equals the visible rect, so GUI.BeginScrollView clamps the
			// position to zero on both axes and the content never scrolls; in Unity the view's
			// size comes from the content laid out inside it, so larger content scrolls.
			scrollPosition = GUI.BeginScrollView(r, scrollPosition, new Rect(0, 0, r.width, r.height), horizontalScrollbar, verticalScrollbar);
			Open(new Rect(0, 0, r.width, r.height), false, null, true);
			return scrollPosition;
		}

		public static Vector2 BeginScrollView(Vector2 scrollPosition, bool alwaysShowHorizontal, bool alwaysShowVertical, GUIStyle horizontalScrollbar, GUIStyle verticalScrollbar, params GUILayoutOption[] options)
		{
			// The two always-show flags are ignored; in Unity they make the scrollbars show even
			// when the content fits.
			return BeginScrollView(scrollPosition, horizontalScrollbar, verticalScrollbar, options);
		}

		public static void EndScrollView() { EndArea(); }

		public static void FlexibleSpace()
		{
			var g = Top;
			Advance(g.horizontal ? new Rect(g.pos, g.rect.y + g.pad.top, g.flex, 0) : new Rect(g.rect.x + g.pad.left, g.pos, 0, g.flex), true, 0);
		}

		public static void Space(float pixels)
		{
			var g = Top;
			Advance(g.horizontal ? new Rect(g.pos, g.rect.y + g.pad.top, pixels, 0) : new Rect(g.rect.x + g.pad.left, g.pos, 0, pixels), false, 0);
		}

		public static void Label(string text, params GUILayoutOption[] options) { Label(text, GUI.skin.label, options); }
		public static void Label(string text, GUIStyle style, params GUILayoutOption[] options) { var c = new GUIContent(text); GUI.Label(Layout(c, style, options), text, style); }
		public static void Label(Texture image, GUIStyle style, params GUILayoutOption[] options) { GUI.Label(Layout(new GUIContent(image), style, options), image, style); }
		public static void Box(string text, params GUILayoutOption[] options) { var c = new GUIContent(text); GUI.Box(Layout(c, GUI.skin.box, options), text, GUI.skin.box); }
		public static bool Button(string text, params GUILayoutOption[] options) { return Button(new GUIContent(text), GUI.skin.button, options); }
		public static bool Button(string text, GUIStyle style, params GUILayoutOption[] options) { return Button(new GUIContent(text), style, options); }
		public static bool Button(Texture image, GUIStyle style, params GUILayoutOption[] options) { return Button(new GUIContent(image), style, options); }
		public static bool Button(GUIContent content, GUIStyle style, params GUILayoutOption[] options) { return GUI.Button(Layout(content, style, options), content, style); }
		public static bool Toggle(bool value, string text, params GUILayoutOption[] options) { return Toggle(value, text, GUI.skin.toggle, options); }
		public static bool Toggle(bool value, string text, GUIStyle style, params GUILayoutOption[] options) { return GUI.Toggle(Layout(new GUIContent(text), style, options), value, text, style); }

		public static string TextField(string text, int maxLength, params GUILayoutOption[] options)
		{
			return GUI.TextField(Layout(new GUIContent(text), GUI.skin.textField, options), text, maxLength);
		}

		public static float HorizontalSlider(float value, float leftValue, float rightValue, params GUILayoutOption[] options)
		{
			// Records the slider but always returns value unchanged and ignores leftValue and
			// rightValue; Unity lets the user drag it and returns the new value within that range.
			GUIScreen.Add("Slider", Layout(100, 20, options, true, null), value.ToString(), null, null);
			return value;
		}
	}

	public class GUILayoutUtility
	{
		public static Rect GetLastRect() { return GUILayout.lastRect; }
		public static Rect GetRect(float width, float height) { return GUILayout.Layout(width, height, null, true, null); }
		public static Rect GetRect(GUIContent content, GUIStyle style, params GUILayoutOption[] options) { return GUILayout.Layout(content, style, options); }
	}
}
