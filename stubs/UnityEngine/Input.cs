// Stands in for the engine's Input, Touch, TouchPhase, KeyCode and Screen: no device; the state of a frame comes
// from what GUIScreen queued: a touch presses at a point (Began), is held for some frames while it moves in a
// straight line to its end (Moved, over 10 frames at most; then Stationary) and lifts there (Ended); a key is held for some frames (GetKeyDown
// on the first). The axes "Horizontal"/"Vertical" read the held arrow keys and A/D/W/S as the default input manager.
using System.Collections.Generic;

namespace UnityEngine
{
	public enum TouchPhase { Began = 0, Moved = 1, Stationary = 2, Ended = 3, Canceled = 4 }

	public enum KeyCode
	{
		None = 0, Backspace = 8, Tab = 9, Return = 13, Escape = 27, Space = 32,
		Alpha0 = 48, Alpha1, Alpha2, Alpha3, Alpha4, Alpha5, Alpha6, Alpha7, Alpha8, Alpha9,
		A = 97, B, C, D, E, F, G, H, I, J, K, L, M, N, O, P, Q, R, S, T, U, V, W, X, Y, Z, Delete = 127,
		UpArrow = 273, DownArrow = 274, RightArrow = 275, LeftArrow = 276,
		F1 = 282, F2, F3, F4, F5, F6, F7, F8, F9, F10, F11, F12,
		RightShift = 303, LeftShift = 304, RightControl = 305, LeftControl = 306, RightAlt = 307, LeftAlt = 308
	}

	public struct Touch
	{
		internal Touch(int fingerId, Vector2 position, TouchPhase phase) { this.fingerId = fingerId; this.position = position; this.phase = phase; }
		public int fingerId { get; }
		public Vector2 position { get; }
		public TouchPhase phase { get; }
	}

	public sealed class Screen
	{
		public static int width { get; private set; } = 1280;
		public static int height { get; private set; } = 720;
	}

	public sealed class Input
	{
		// a held touch moves to its end over its first 10 frames (at most), then stays there
		sealed class Held { public int Finger, Frame, Frames; public Vector2 From, To; public Vector2 At { get { return Vector2.Lerp(From, To, (float)Frame / (Frames < 10 ? Frames : 10)); } } }
		static readonly List<Held> held = new List<Held>();
		static readonly Dictionary<KeyCode, int> keys = new Dictionary<KeyCode, int>();  // frames left
		static readonly HashSet<KeyCode> down = new HashSet<KeyCode>();
		static Vector2 lastPoint;

		// mouse and touch positions, bottom-left origin as in the engine
		public static Vector3 mousePosition { get { Vector2 p = held.Count > 0 ? held[0].At : lastPoint; return new Vector3(p.x, Screen.height - p.y, 0); } }
		public static Touch[] touches
		{
			get
			{
				var list = new List<Touch>();
				foreach (var h in held)
					list.Add(new Touch(h.Finger, new Vector2(h.At.x, Screen.height - h.At.y), h.Frame == 0 ? TouchPhase.Began : h.Frame >= h.Frames ? TouchPhase.Ended
						: h.From != h.To && h.Frame <= 10 ? TouchPhase.Moved : TouchPhase.Stationary));
				return list.ToArray();
			}
		}
		public static int touchCount { get { return held.Count; } }
		public static Touch GetTouch(int index) { return touches[index]; }
		public static bool GetMouseButton(int button) { return button == 0 && held.Count > 0 && held[0].Frame < held[0].Frames; }
		public static bool GetMouseButtonDown(int button) { return button == 0 && held.Count > 0 && held[0].Frame == 0; }
		public static bool GetKey(KeyCode key) { return keys.ContainsKey(key); }
		public static bool GetKeyDown(KeyCode key) { return down.Contains(key); }
		public static float GetAxis(string axisName)
		{
			if (axisName == "Horizontal")
				return (GetKey(KeyCode.RightArrow) || GetKey(KeyCode.D) ? 1 : 0) - (GetKey(KeyCode.LeftArrow) || GetKey(KeyCode.A) ? 1 : 0);
			if (axisName == "Vertical")
				return (GetKey(KeyCode.UpArrow) || GetKey(KeyCode.W) ? 1 : 0) - (GetKey(KeyCode.DownArrow) || GetKey(KeyCode.S) ? 1 : 0);
			return 0;
		}
		public static string[] GetJoystickNames() { return new string[0]; }

		// points in screen coordinates with the top-left origin, as GUI rects are; a new finger while others are held
		internal static void Press(Vector2 point, Vector2 to, int frames)
		{
			int finger = 0;
			while (held.Exists(h => h.Finger == finger))
				finger++;
			held.Add(new Held { Finger = finger, From = point, To = to, Frames = frames < 1 ? 1 : frames });
			lastPoint = to;
		}

		internal static void Key(KeyCode key, int frames)
		{
			keys[key] = frames < 1 ? 1 : frames;
			down.Add(key);
		}

		internal static void NextFrame()
		{
			down.Clear();
			foreach (var h in held)
				h.Frame++;
			held.RemoveAll(h => h.Frame > h.Frames);
			foreach (var k in new List<KeyCode>(keys.Keys))
				if (--keys[k] <= 0)
					keys.Remove(k);
		}
	}
}
