// Stands in for the engine's immediate-mode GUI (GUI, GUIUtility, GUIContent, Event and the GUI enums):
// nothing is rendered; each control is recorded on GUIScreen, and queued clicks/typing come back from it.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	public enum ScaleMode { StretchToFill = 0, ScaleAndCrop = 1, ScaleToFit = 2 }
	public enum TextAnchor { UpperLeft, UpperCenter, UpperRight, MiddleLeft, MiddleCenter, MiddleRight, LowerLeft, LowerCenter, LowerRight }
	public enum FontStyle { Normal = 0, Bold = 1 }
	public enum TextClipping { Overflow = 0, Clip = 1 }
	public enum EventType { Repaint = 7, repaint = 7 }

	// OnGUI runs once a frame here, always as the Repaint event (src reads only type and isMouse).
	public sealed class Event
	{
		public static Event current { get; } = new Event();
		public EventType type { get { return EventType.Repaint; } }
		public bool isMouse { get { return false; } }
	}

	public sealed class GUIContent
	{
		public string text { get; set; }
		public Texture image { get; set; }
		public GUIContent() { text = string.Empty; }
		public GUIContent(string text) { this.text = text; }
		public GUIContent(Texture image) { text = string.Empty; this.image = image; }
	}

	public class GUI
	{
		// Transform of GUI coordinates to the screen: x' = a*x + c*y + tx, y' = b*x + d*y + ty (GUI.matrix),
		// applied after the offset of the open groups / scroll views / layout areas.
		static float a = 1, b, c, d = 1, tx, ty;
		static Vector2 offset;
		static readonly Stack<Vector2> offsets = new Stack<Vector2>();
		static GUISkin s_skin, defaultSkin;

		public static Color color { get; set; } = new Color(1, 1, 1, 1);
		public static int depth { get; set; }
		public static bool enabled { get; set; } = true;

		public static GUISkin skin
		{
			get { return s_skin ?? (s_skin = Default); }
			set { s_skin = value == null ? Default : value; }
		}

		static GUISkin Default { get { return (object)defaultSkin != null ? defaultSkin : (defaultSkin = new GUISkin()); } }

		public static Matrix4x4 matrix
		{
			get
			{
				var m = Matrix4x4.identity;
				m.m00 = a; m.m01 = c; m.m03 = tx; m.m10 = b; m.m11 = d; m.m13 = ty;
				return m;
			}
			// Only the six 2D affine entries are kept, so any other entries of a matrix set here
			// are dropped and read back as identity, unlike Unity, which keeps the whole 4x4
			// matrix.
			set { a = value.m00; c = value.m01; tx = value.m03; b = value.m10; d = value.m11; ty = value.m13; }
		}

		// Called by GUIScreen.BeginFrame: the state the engine gives each OnGUI.
		internal static void NewFrame()
		{
			a = d = 1; b = c = tx = ty = 0;
			offset = new Vector2(0, 0);
			offsets.Clear();
			color = new Color(1, 1, 1, 1);
			enabled = true;
			depth = 0;
			s_skin = null;
		}

		// pre-multiplies the matrix by the affine (pa, pb, pc, pd, ptx, pty) about pivot (GUI coordinates)
		internal static void Around(Vector2 pivot, float pa, float pb, float pc, float pd)
		{
			float px = pivot.x + offset.x, py = pivot.y + offset.y;
			float ptx = px - pa * px - pc * py, pty = py - pb * px - pd * py;
			float na = pa * a + pc * b, nb = pb * a + pd * b, nc = pa * c + pc * d, nd = pb * c + pd * d;
			float ntx = pa * tx + pc * ty + ptx, nty = pb * tx + pd * ty + pty;
			a = na; b = nb; c = nc; d = nd; tx = ntx; ty = nty;
		}

		internal static Vector2 ToScreen(Vector2 p)
		{
			float x = p.x + offset.x, y = p.y + offset.y;
			return new Vector2(a * x + c * y + tx, b * x + d * y + ty);
		}

		internal static Rect ToScreen(Rect r)
		{
			var p1 = ToScreen(new Vector2(r.x, r.y));
			var p2 = ToScreen(new Vector2(r.x + r.width, r.y + r.height));
			var p3 = ToScreen(new Vector2(r.x + r.width, r.y));
			var p4 = ToScreen(new Vector2(r.x, r.y + r.height));
			float x0 = Math.Min(Math.Min(p1.x, p2.x), Math.Min(p3.x, p4.x)), x1 = Math.Max(Math.Max(p1.x, p2.x), Math.Max(p3.x, p4.x));
			float y0 = Math.Min(Math.Min(p1.y, p2.y), Math.Min(p3.y, p4.y)), y1 = Math.Max(Math.Max(p1.y, p2.y), Math.Max(p3.y, p4.y));
			return new Rect(x0, y0, x1 - x0, y1 - y0);
		}

		internal static void PushOffset(float x, float y)
		{
			offsets.Push(offset);
			offset = new Vector2(offset.x + x, offset.y + y);
		}

		internal static void PopOffset()
		{
			if (offsets.Count > 0)
				offset = offsets.Pop();
		}

		/// <summary>
		/// Only shifts later controls by the group's corner; Unity also clips them to the group's
		/// rectangle.
		/// </summary>
		public static void BeginGroup(Rect position) { PushOffset(position.x, position.y); }
		public static void EndGroup() { PopOffset(); }

		public static Vector2 BeginScrollView(Rect position, Vector2 scrollPosition, Rect viewRect, GUIStyle horizontalScrollbar, GUIStyle verticalScrollbar)
		{
			// As the engine: the position stays within the content (a caller may set it far past the end to show the last line).
			scrollPosition = new Vector2(Mathf.Clamp(scrollPosition.x, 0, Mathf.Max(0, viewRect.width - position.width)), Mathf.Clamp(scrollPosition.y, 0, Mathf.Max(0, viewRect.height - position.height)));
			// Only the offset is applied: the scrollbar styles are ignored and content is not
			// clipped to position, while Unity draws scrollbars when the content is larger than
			// the view and clips it.
			PushOffset(position.x - scrollPosition.x, position.y - scrollPosition.y);
			return scrollPosition;
		}

		public static void EndScrollView() { PopOffset(); }

		/// <summary>
		/// Empty here, so no name is recorded; Unity stores the name for the next control so that
		/// GUI.FocusControl and GUI.GetNameOfFocusedControl can use it.
		/// </summary>
		public static void SetNextControlName(string name) { }

		public static void Label(Rect position, string text, GUIStyle style) { GUIScreen.Add("Label", position, text, null, style); }
		public static void Label(Rect position, Texture image, GUIStyle style) { GUIScreen.Add("Label", position, null, image, style); }
		public static void Box(Rect position, string text) { Box(position, text, skin.box); }
		public static void Box(Rect position, string text, GUIStyle style) { GUIScreen.Add("Box", position, text, null, style); }

		public static void DrawTexture(Rect position, Texture image) { DrawTexture(position, image, ScaleMode.StretchToFill); }
		/// <summary>
		/// The scale mode is ignored and the whole position rect is recorded; Unity fits, crops or
		/// stretches the image within position according to scaleMode.
		/// </summary>
		public static void DrawTexture(Rect position, Texture image, ScaleMode scaleMode) { GUIScreen.Add("DrawTexture", position, null, image, null); }
		/// <summary>
		/// alphaBlend and imageAspect are ignored here; Unity uses them to blend the image and as
		/// the aspect the scale mode fits to.
		/// </summary>
		public static void DrawTexture(Rect position, Texture image, ScaleMode scaleMode, bool alphaBlend, float imageAspect) { DrawTexture(position, image, scaleMode); }

		public static bool Button(Rect position, string text) { return Button(position, new GUIContent(text), skin.button); }
		public static bool Button(Rect position, string text, GUIStyle style) { return Button(position, new GUIContent(text), style); }
		public static bool Button(Rect position, Texture image, GUIStyle style) { return Button(position, new GUIContent(image), style); }
		public static bool Button(Rect position, GUIContent content, GUIStyle style) { return Pressed("Button", position, content, style); }
		public static bool RepeatButton(Rect position, string text, GUIStyle style) { return Pressed("RepeatButton", position, new GUIContent(text), style); }

		internal static bool Pressed(string kind, Rect position, GUIContent content, GUIStyle style)
		{
			return GUIScreen.Hit(GUIScreen.Add(kind, position, content == null ? null : content.text, content == null ? null : content.image, style));
		}

		public static bool Toggle(Rect position, bool value, string text, GUIStyle style)
		{
			var control = GUIScreen.Add("Toggle", position, text, null, style);
			control.On = value;
			return GUIScreen.Hit(control) ? !value : value;
		}

		public static int Toolbar(Rect position, int selected, string[] texts, GUIStyle style)
		{
			int result = selected;
			float w = texts.Length == 0 ? 0 : position.width / texts.Length;
			for (int i = 0; i < texts.Length; i++)
			{
				var control = GUIScreen.Add("Toolbar", new Rect(position.x + w * i, position.y, w, position.height), texts[i], null, style);
				control.On = i == selected;
				if (GUIScreen.Hit(control))
					result = i;
			}
			return result;
		}

		public static string TextField(Rect position, string text, int maxLength) { return Field("TextField", position, text, maxLength, skin.textField); }
		public static string TextArea(Rect position, string text, int maxLength) { return Field("TextArea", position, text, maxLength, skin.textArea); }

		internal static string Field(string kind, Rect position, string text, int maxLength, GUIStyle style)
		{
			string typed = GUIScreen.Typed(GUIScreen.Add(kind, position, text, null, style));
			if (typed == null)
				return text;
			return maxLength > 0 && typed.Length > maxLength ? typed.Substring(0, maxLength) : typed;
		}
	}

	public class GUIUtility
	{
		public static Vector2 GUIToScreenPoint(Vector2 guiPoint) { return GUI.ToScreen(guiPoint); }

		public static void RotateAroundPivot(float angle, Vector2 pivotPoint)
		{
			double r = angle * Math.PI / 180;
			float cos = (float)Math.Cos(r), sin = (float)Math.Sin(r);
			GUI.Around(pivotPoint, cos, sin, -sin, cos);
		}

		public static void ScaleAroundPivot(Vector2 scale, Vector2 pivotPoint) { GUI.Around(pivotPoint, scale.x, 0, 0, scale.y); }
	}
}
