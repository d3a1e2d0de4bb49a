// Stand-in for the engine's PlayerPrefs (one file, PlayerLoop.PrefsPath), Application (with its log callback),
// SystemInfo and their enums.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Runtime.InteropServices;
using System.Text;

namespace UnityEngine
{
	public sealed class PlayerPrefs
	{
		internal const string DeviceKey = "UnityEngine.SystemInfo.deviceUniqueIdentifier";
		static Dictionary<string, object> cache;

		internal static void Forget() { cache = null; }

		// One entry a line: kind (i, f, s), key and value separated by tabs, with \\ \t \n \r escaped.
		static Dictionary<string, object> D
		{
			get
			{
				if (cache != null) return cache;
				cache = new Dictionary<string, object>();
				if (File.Exists(PlayerLoop.PrefsPath))
					foreach (string line in File.ReadAllLines(PlayerLoop.PrefsPath))
					{
						string[] p = line.Split('\t');
						if (p.Length != 3) continue;
						string k = Unescape(p[1]), v = Unescape(p[2]);
						if (p[0] == "i") cache[k] = int.Parse(v, CultureInfo.InvariantCulture);
						else if (p[0] == "f") cache[k] = float.Parse(v, CultureInfo.InvariantCulture);
						else cache[k] = v;
					}
				return cache;
			}
		}

		static string Escape(string s) { return s.Replace("\\", "\\\\").Replace("\t", "\\t").Replace("\n", "\\n").Replace("\r", "\\r"); }
		static string Unescape(string s)
		{
			var b = new StringBuilder();
			for (int i = 0; i < s.Length; i++)
			{
				char c = s[i];
				if (c == '\\' && i + 1 < s.Length) { c = s[++i]; c = c == 't' ? '\t' : c == 'n' ? '\n' : c == 'r' ? '\r' : c; }
				b.Append(c);
			}
			return b.ToString();
		}

		public static void Save()
		{
			var b = new StringBuilder();
			foreach (var e in D)
			{
				string kind = e.Value is int ? "i" : e.Value is float ? "f" : "s";
				string v = e.Value is float ? ((float)e.Value).ToString("R", CultureInfo.InvariantCulture) : Convert.ToString(e.Value, CultureInfo.InvariantCulture);
				b.Append(kind).Append('\t').Append(Escape(e.Key)).Append('\t').Append(Escape(v)).Append('\n');
			}
			File.WriteAllText(PlayerLoop.PrefsPath, b.ToString());
		}

		static T Get<T>(string key, T defaultValue) { object v; return D.TryGetValue(key, out v) && v is T ? (T)v : defaultValue; }
		public static int GetInt(string key) { return Get(key, 0); }
		public static int GetInt(string key, int defaultValue) { return Get(key, defaultValue); }
		public static float GetFloat(string key, float defaultValue) { return Get(key, defaultValue); }
		public static string GetString(string key) { return Get(key, ""); }
		public static string GetString(string key, string defaultValue) { return Get(key, defaultValue); }
		public static void SetInt(string key, int value) { D[key] = value; }
		public static void SetFloat(string key, float value) { D[key] = value; }
		public static void SetString(string key, string value) { D[key] = value ?? ""; }
		public static bool HasKey(string key) { return D.ContainsKey(key); }
		public static void DeleteKey(string key) { D.Remove(key); }

		// The device id is no preference of the game's, nor the start's WebServer setting: they stay.
		public static void DeleteAll()
		{
			// Unity's DeleteAll removes every key, so only this stub keeps those two entries.
			object id, server;
			bool had = D.TryGetValue(DeviceKey, out id), hadServer = D.TryGetValue("WebServer", out server);
			D.Clear();
			if (had) D[DeviceKey] = id;
			if (hadServer) D["WebServer"] = server;
		}
	}

	public enum RuntimePlatform { OSXEditor = 0, OSXPlayer = 1, WindowsPlayer = 2, WindowsEditor = 7, IPhonePlayer = 8, Android = 11, LinuxPlayer = 13 }

	public enum LogType { Error = 0, Warning = 2, Log = 3, Exception = 4 }

	public enum SystemLanguage { English = 10, French = 14, German = 15, Italian = 21, Russian = 30, Spanish = 34 }

	public sealed class Application
	{
		internal static string pendingLevel;
		public static string loadedLevelName { get; internal set; } = "";
		public static int loadedLevel { get; internal set; } = -1;
		public static bool isPlaying { get { return true; } }
		/// <summary>
		/// A fixed value in this stub; Unity reports the platform the player actually runs on.
		/// </summary>
		public static RuntimePlatform platform { get { return RuntimePlatform.LinuxPlayer; } }
		/// <summary>
		/// Always English here, unlike Unity, which reports the language of the operating system.
		/// </summary>
		public static SystemLanguage systemLanguage { get { return SystemLanguage.English; } }
		public static int targetFrameRate { get; set; }

		// Done at the start of the next frame by PlayerLoop.
		public static void LoadLevel(string name) { pendingLevel = name; }
		public static void Quit() { PlayerLoop.QuitRequested = true; }
		/// <summary>
		/// Only logs the address; Unity opens it with the system's default handler, such as a
		/// browser.
		/// </summary>
		public static void OpenURL(string url) { Debug.Log("OpenURL: " + url); }

		// Debug's messages (and the exceptions the loop catches) go to the one registered handler.
		public delegate void LogCallback(string condition, string stackTrace, LogType type);
		internal static LogCallback logCallback;
		public static void RegisterLogCallback(LogCallback handler) { logCallback = handler; }
	}

	public sealed class SystemInfo
	{
		/// <summary>
		/// Fixed in this stub; Unity reports the device's model name.
		/// </summary>
		public static string deviceModel { get { return "PC"; } }
		public static string operatingSystem { get { return RuntimeInformation.OSDescription; } }
		/// <summary>
		/// Always false here; Unity reports whether the graphics hardware supports image effects.
		/// </summary>
		public static bool supportsImageEffects { get { return false; } }

		// Made once per preferences file and kept in it.
		public static string deviceUniqueIdentifier
		{
			get
			{
				if (!PlayerPrefs.HasKey(PlayerPrefs.DeviceKey))
				{
					PlayerPrefs.SetString(PlayerPrefs.DeviceKey, Guid.NewGuid().ToString("N"));
					PlayerPrefs.Save();
				}
				return PlayerPrefs.GetString(PlayerPrefs.DeviceKey);
			}
		}
	}
}
