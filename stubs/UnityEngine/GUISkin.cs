// Stands in for the engine's GUISkin: the built-in styles plus the custom styles, looked up by name.
// Resource form (`<name>.guiskin` under Resources, loaded through GUISkin.FromText), plain text, one entry a line:
//   # a comment                 (blank lines and lines starting with # are skipped)
//   fontSize=29                 (optional: the font size of every style of the skin)
//   center                      (any other line: the name of the next custom style, customStyles[0], [1], ...)
// Custom styles are blank (no textures, no padding); a style name the skin lacks gives a blank style of that name.
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
	public sealed class GUISkin : ScriptableObject, IEnumerable
	{
		static readonly string[] builtinNames = { "box", "button", "toggle", "label", "textField", "textArea", "window", "scrollView", "verticalScrollbar", "verticalScrollbarThumb" };
		readonly GUIStyle[] builtins = new GUIStyle[builtinNames.Length];

		public GUISkin()
		{
			for (int i = 0; i < builtins.Length; i++)
				builtins[i] = new GUIStyle { name = builtinNames[i] };
			button.alignment = toggle.alignment = TextAnchor.MiddleCenter;
			box.alignment = TextAnchor.UpperCenter;
			label.wordWrap = box.wordWrap = textArea.wordWrap = true;
			customStyles = new GUIStyle[0];
		}

		public GUIStyle box { get { return builtins[0]; } }
		public GUIStyle button { get { return builtins[1]; } }
		public GUIStyle toggle { get { return builtins[2]; } }
		public GUIStyle label { get { return builtins[3]; } }
		public GUIStyle textField { get { return builtins[4]; } }
		public GUIStyle textArea { get { return builtins[5]; } }
		public GUIStyle verticalScrollbar { get { return builtins[8]; } }
		public GUIStyle verticalScrollbarThumb { get { return builtins[9]; } }
		public GUIStyle[] customStyles { get; set; }

		public GUIStyle FindStyle(string styleName)
		{
			foreach (GUIStyle style in this)
				if (style != null && string.Equals(style.name, styleName, StringComparison.OrdinalIgnoreCase))
					return style;
			return null;
		}

		public GUIStyle GetStyle(string styleName) { return FindStyle(styleName) ?? new GUIStyle { name = styleName ?? string.Empty }; }

		public IEnumerator GetEnumerator()
		{
			var all = new List<GUIStyle>(builtins);
			all.AddRange(customStyles ?? new GUIStyle[0]);
			return all.GetEnumerator();
		}

		internal static GUISkin FromText(string name, string text)
		{
			var skin = new GUISkin { name = name };
			var styles = new List<GUIStyle>();
			int fontSize = 0;
			foreach (var raw in (text ?? string.Empty).Split('\n'))
			{
				string line = raw.Trim();
				if (line.Length == 0 || line.StartsWith("#"))
					continue;
				if (line.StartsWith("fontSize="))
					fontSize = int.Parse(line.Substring(9));
				else
					styles.Add(new GUIStyle { name = line });
			}
			skin.customStyles = styles.ToArray();
			foreach (GUIStyle style in skin)
				style.fontSize = fontSize;
			return skin;
		}
	}
}
