// Stand-in for the engine's Time (the player loop's clock), Debug (log to the console and Application's log
// callback) and StackTraceUtility.
using System;

namespace UnityEngine
{
	public sealed class Time
	{
		public static float time { get; internal set; }
		public static float deltaTime { get; internal set; }
		public static int frameCount { get; internal set; }
		public static float timeScale { get; set; } = 1f;
		// Unscaled time of the frames run so far (the loop's clock, not the wall clock).
		public static float realtimeSinceStartup { get; internal set; }
		internal static float levelLoadTime;
		public static float timeSinceLevelLoad { get { return time - levelLoadTime; } }
	}

	public sealed class Debug
	{
		public static bool isDebugBuild { get { return false; } }
		public static void Log(object message) { Write("", message, LogType.Log, null); }
		public static void LogWarning(object message) { Write("Warning: ", message, LogType.Warning, null); }
		public static void LogError(object message) { Write("Error: ", message, LogType.Error, null); }
		public static void LogException(Exception exception) { Write("Exception: ", exception, LogType.Exception, exception); }

		// To the console, and to the registered callback with a stack (the exception's, or the caller's for an error).
		static void Write(string prefix, object message, LogType type, Exception exception)
		{
			Console.Error.WriteLine(prefix + message);
			Application.LogCallback callback = Application.logCallback;
			if (callback == null) return;
			string stack = exception != null ? exception.StackTrace : type == LogType.Error ? StackTraceUtility.ExtractStackTrace() : "";
			callback(exception != null ? exception.GetType().Name + ": " + exception.Message : message == null ? "Null" : message.ToString(), stack, type);
		}

		public static void DrawLine(Vector3 start, Vector3 end, Color color) { }
		public static void DrawRay(Vector3 start, Vector3 dir, Color color, float duration) { }
	}

	public static class StackTraceUtility
	{
		public static string ExtractStackTrace() { return Environment.StackTrace; }
	}
}
