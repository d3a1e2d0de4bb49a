// Stands in for the engine's GUIStyle, GUIStyleState and RectOffset: style values are kept, text size is
// estimated from fontSize (a fixed width per character), nothing is drawn.
using System;
using System.Text.RegularExpressions;

namespace UnityEngine
{
	public sealed class RectOffset
	{
		public int left { get; set; }
		public int right { get; set; }
		public int top { get; set; }
		public int bottom { get; set; }
		public int horizontal { get { return left + right; } }
		public int vertical { get { return top + bottom; } }
		public RectOffset() { }
		public RectOffset(int left, int right, int top, int bottom) { this.left = left; this.right = right; this.top = top; this.bottom = bottom; }
		internal RectOffset Copy() { return new RectOffset(left, right, top, bottom); }
	}

	public sealed class GUIStyleState
	{
		public Texture2D background { get; set; }
		public Color textColor { get; set; }
		internal GUIStyleState Copy() { return new GUIStyleState { background = background, textColor = textColor }; }
	}

	public sealed class GUIStyle
	{
		static readonly Regex tags = new Regex("</?(b|i|color|size|material|quad)\\b[^>]*>");

		public string name { get; set; }
		public GUIStyleState normal { get; set; }
		public GUIStyleState active { get; set; }
		public GUIStyleState onNormal { get; set; }
		public GUIStyleState onActive { get; set; }
		public RectOffset padding { get; set; }
		public RectOffset margin { get; set; }
		public RectOffset border { get; set; }
		public RectOffset overflow { get; set; }
		public int fontSize { get; set; }
		public FontStyle fontStyle { get; set; }
		public TextAnchor alignment { get; set; }
		public TextClipping clipping { get; set; }
		public bool wordWrap { get; set; }
		public bool richText { get; set; }
		public bool stretchWidth { get; set; }
		public float fixedWidth { get; set; }
		public float fixedHeight { get; set; }

		public static GUIStyle none { get; } = new GUIStyle { name = "none" };

		public GUIStyle()
		{
			name = string.Empty;
			normal = new GUIStyleState(); active = new GUIStyleState(); onNormal = new GUIStyleState(); onActive = new GUIStyleState();
			padding = new RectOffset(); margin = new RectOffset(); border = new RectOffset(); overflow = new RectOffset();
			stretchWidth = true;
		}

		public GUIStyle(GUIStyle other) : this()
		{
			if (other == null)
				return;
			name = other.name;
			normal = other.normal.Copy(); active = other.active.Copy(); onNormal = other.onNormal.Copy(); onActive = other.onActive.Copy();
			padding = other.padding.Copy(); margin = other.margin.Copy(); border = other.border.Copy(); overflow = other.overflow.Copy();
			fontSize = other.fontSize; fontStyle = other.fontStyle; alignment = other.alignment; clipping = other.clipping;
			wordWrap = other.wordWrap; richText = other.richText; stretchWidth = other.stretchWidth;
			fixedWidth = other.fixedWidth; fixedHeight = other.fixedHeight;
		}

		// A style by name from the current GUI.skin; an unknown name gives a blank style of that name.
		public static implicit operator GUIStyle(string str) { return GUI.skin.GetStyle(str); }

		internal static string Plain(string text) { return text == null ? null : tags.Replace(text, string.Empty); }

		/// <summary>
		/// A fontSize of 0 falls back to a fixed 14 here, whereas Unity then uses the size set on
		/// the style's font.
		/// </summary>
		float Size { get { return fontSize > 0 ? fontSize : 14; } }
		float LineHeight { get { return (float)Math.Ceiling(Size * 1.2f); } }

		// Text width estimate: half the font size per character, one line height per line.
		float Lines(GUIContent content, float width, out float widest)
		{
			widest = 0;
			string text = Plain(content == null ? null : content.text);
			if (string.IsNullOrEmpty(text))
			{
				// Content with only an image is measured as a square one line height wide here,
				// whereas Unity sizes it from the image's own pixels; when text is present this
				// stub ignores the image entirely, while Unity lays out both.
				bool image = content != null && content.image != null;
				widest = image ? LineHeight : 0;
				return image ? 1 : 0;
			}
			float lines = 0;
			foreach (var line in text.Replace("\r", string.Empty).Split('\n'))
			{
				float w = (float)Math.Ceiling(line.Length * Size * 0.5f);
				widest = Math.Max(widest, w);
				lines += wordWrap && width > 0 && w > width ? (float)Math.Ceiling(w / width) : 1;
			}
			return lines;
		}

		public Vector2 CalcSize(GUIContent content)
		{
			float widest, lines = Lines(content, 0, out widest);
			return new Vector2(fixedWidth > 0 ? fixedWidth : widest + padding.horizontal,
				fixedHeight > 0 ? fixedHeight : Math.Max(lines, 1) * LineHeight + padding.vertical);
		}

		public float CalcHeight(GUIContent content, float width)
		{
			if (fixedHeight > 0)
				return fixedHeight;
			float widest, lines = Lines(content, width - padding.horizontal, out widest);
			return Math.Max(lines, 1) * LineHeight + padding.vertical;
		}
	}
}
