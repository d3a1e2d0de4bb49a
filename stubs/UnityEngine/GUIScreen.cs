// Stands in for the device screen and pointer: records what OnGUI drew in a frame (kind, screen rect, text,
// texture name, style name, enabled) and feeds the input queued for the next frame.
// Rects are in screen pixels, top-left origin. A queued click makes the matching control of the next frame react
// (Button/RepeatButton true, Toggle flips, Toolbar selects, TextField takes the focus) and presses the pointer at
// its centre for that frame (Input touch Began / mouse button down), lifted the frame after (touch Ended).
// Controls drawn while GUI.enabled was false are recorded as disabled and do not react.
using System;
using System.Collections.Generic;
using System.Text;

namespace UnityEngine
{
	public static class GUIScreen
	{
		public sealed class Control
		{
			public string Kind;      // Button, RepeatButton, Toggle, Toolbar, TextField, TextArea, Label, Box, DrawTexture, Slider
			public Rect Rect;
			public string Text;      // rich-text tags removed; for a text field its current text
			public string Texture;   // name of the image, or null
			public string Style;     // style name, or null
			public bool Enabled;
			public bool On;          // Toggle / Toolbar item state
			internal string Key;
			internal int Occurrence;

			internal bool Clickable { get { return Kind != "Label" && Kind != "Box" && Kind != "DrawTexture"; } }
			internal bool IsField { get { return Kind == "TextField" || Kind == "TextArea"; } }
			internal bool Same(Control other) { return other != null && Key == other.Key && Occurrence == other.Occurrence; }

			public override string ToString()
			{
				string what = IsField || !string.IsNullOrEmpty(Text) ? "\"" + (Text ?? string.Empty).Replace("\r", string.Empty).Replace("\n", "\\n") + "\""
					: Texture != null ? "image:" + Texture : !string.IsNullOrEmpty(Style) ? "style:" + Style : "\"\"";
				return string.Format("{0} {1} [{2},{3},{4},{5}]{6}{7}", Kind, what, Math.Round(Rect.x), Math.Round(Rect.y),
					Math.Round(Rect.width), Math.Round(Rect.height), Kind == "Toggle" || Kind == "Toolbar" ? (On ? " on" : " off") : string.Empty,
					Enabled ? string.Empty : " disabled");
			}
		}

		static List<Control> last = new List<Control>(), current = new List<Control>();
		static readonly Dictionary<string, int> seen = new Dictionary<string, int>();
		static Control queuedClick, click, focus, queuedTypeTarget, typeTarget;
		static string queuedText, typeText;

		public static IList<Control> Controls { get { return last.AsReadOnly(); } }

		public static void BeginFrame()
		{
			current = new List<Control>();
			seen.Clear();
			click = queuedClick; typeTarget = queuedTypeTarget; typeText = queuedText;
			queuedClick = queuedTypeTarget = null; queuedText = null;
			GUI.NewFrame();
			GUILayout.NewFrame();
		}

		public static void EndFrame()
		{
			last = current;
			click = typeTarget = null;
			Input.NextFrame();
		}

		// One control a line; labels, boxes and textures with neither text nor image are left out.
		public static string Dump()
		{
			var sb = new StringBuilder();
			foreach (var c in last)
				if (c.Clickable || !string.IsNullOrEmpty(c.Text) || c.Texture != null)
					sb.AppendLine(c.ToString());
			return sb.ToString();
		}

		// Text or image name: exact (case-insensitive) first, then contains; then the style name. Enabled clickable
		// controls are preferred. False if the last frame drew no such control.
		public static bool Click(string textOrTextureName)
		{
			string what = textOrTextureName ?? string.Empty;
			Control best = null;
			int bestScore = int.MaxValue;
			foreach (var c in last)
			{
				int match = Matches(c.Text ?? string.Empty, what, false) || Matches(c.Texture, what, false) ? 0
					: Matches(c.Text, what, true) || Matches(c.Texture, what, true) ? 1 : Matches(c.Style, what, false) ? 2 : -1;
				if (match < 0)
					continue;
				int score = match * 3 + (c.Clickable ? (c.Enabled ? 0 : 1) : 2);
				if (score < bestScore)
				{
					best = c;
					bestScore = score;
				}
			}
			if (best == null)
				return false;
			// A tap on an image or label reaches the control drawn under it, as on the device.
			if (!best.Clickable)
			{
				Touch(best.Rect.center);
				return true;
			}
			Queue(best, best.Rect.center);
			return true;
		}

		static bool Matches(string have, string want, bool contains)
		{
			if (have == null)
				return false;
			if (!contains)
				return string.Equals(have, want, StringComparison.OrdinalIgnoreCase);
			return want.Length > 0 && have.IndexOf(want, StringComparison.OrdinalIgnoreCase) >= 0;
		}

		static void Queue(Control target, Vector2 point, Vector2? to = null, float seconds = 0)
		{
			queuedClick = target;
			if (target != null && target.IsField && target.Enabled)
				focus = target;
			Input.Press(point, to ?? point, (int)Math.Round(seconds / PlayerLoop.FixedStep));
		}

		// Into the focused (last clicked) text field, else the only / first one the last frame drew.
		public static void Type(string text)
		{
			Control target = null;
			foreach (var c in last)
				if (c.IsField && (target == null || c.Same(focus)))
					target = c;
			queuedTypeTarget = target;
			queuedText = text ?? string.Empty;
		}

		// Held for that many seconds of frames (one frame if 0); GetKeyDown on the first.
		public static void Key(KeyCode key, float seconds = 0) { Input.Key(key, (int)Math.Round(seconds / PlayerLoop.FixedStep)); }

		// A press at a screen point (top-left origin): the topmost enabled clickable control there reacts. It is held
		// for that many seconds of frames (lifted the next frame if 0) while it moves in a straight line to 'to'.
		public static void Touch(Vector2 screenPoint, Vector2? to = null, float seconds = 0)
		{
			Control target = null;
			foreach (var c in last)
				if (c.Clickable && c.Enabled && screenPoint.x >= c.Rect.x && screenPoint.x < c.Rect.x + c.Rect.width
					&& screenPoint.y >= c.Rect.y && screenPoint.y < c.Rect.y + c.Rect.height)
					target = c;
			Queue(target, screenPoint, to, seconds);
		}

		internal static Control Add(string kind, Rect position, string text, Texture image, GUIStyle style)
		{
			var c = new Control { Kind = kind, Rect = GUI.ToScreen(position), Text = GUIStyle.Plain(text), Style = style == null ? null : style.name, Enabled = GUI.enabled };
			if (image != null)
				c.Texture = image.name;
			c.Key = kind + "\n" + (c.IsField ? string.Empty : c.Text) + "\n" + c.Texture + "\n" + c.Style;
			seen.TryGetValue(c.Key, out c.Occurrence);
			seen[c.Key] = c.Occurrence + 1;
			current.Add(c);
			return c;
		}

		internal static bool Hit(Control c)
		{
			if (!c.Enabled || !c.Same(click))
				return false;
			click = null;
			return true;
		}

		internal static string Typed(Control c)
		{
			if (!c.Enabled || !c.Same(typeTarget))
				return null;
			typeTarget = null;
			c.Text = typeText;
			return typeText;
		}
	}
}
