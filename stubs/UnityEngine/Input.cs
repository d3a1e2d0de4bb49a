// Stands in for the engine's Input, Touch, TouchPhase, KeyCode and Screen: no device; the state of a frame comes
// from what GUIScreen queued (Click/Touch press at a point for one frame and lift it the next; Key for one frame).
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
		public static void SetResolution(int width, int height, bool fullscreen) { Screen.width = width; Screen.height = height; }
	}

	public sealed class Input
	{
		static readonly HashSet<KeyCode> keys = new HashSet<KeyCode>();
		static int press;  // 2: pressed this frame, 1: lifted this frame, 0: up

		// mouse and touch position, bottom-left origin as in the engine
		public static Vector3 mousePosition { get; private set; }
		public static Touch[] touches
		{
			get
			{
				if (press == 0)
					return new Touch[0];
				return new[] { new Touch(0, new Vector2(mousePosition.x, mousePosition.y), press == 2 ? TouchPhase.Began : TouchPhase.Ended) };
			}
		}
		public static int touchCount { get { return press == 0 ? 0 : 1; } }
		public static Touch GetTouch(int index) { return touches[index]; }
		public static bool GetMouseButton(int button) { return button == 0 && press == 2; }
		public static bool GetMouseButtonDown(int button) { return button == 0 && press == 2; }
		public static bool GetKey(KeyCode key) { return keys.Contains(key); }
		public static bool GetKeyDown(KeyCode key) { return keys.Contains(key); }
		public static float GetAxis(string axisName) { return 0; }
		public static string[] GetJoystickNames() { return new string[0]; }

		// point in screen coordinates with the top-left origin, as GUI rects are
		internal static void Press(Vector2 point)
		{
			mousePosition = new Vector3(point.x, Screen.height - point.y, 0);
			press = 2;
		}

		internal static void Key(KeyCode key) { keys.Add(key); }

		internal static void NextFrame()
		{
			if (press > 0)
				press--;
			keys.Clear();
		}
	}
}
