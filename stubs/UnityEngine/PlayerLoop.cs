// Stand-in for the engine player's frame loop: scenes, level loading, the message order of one frame,
// coroutines, the end-of-frame destroy queue, and the clock. Used by host/ and tests/.
using System;
using System.Collections.Generic;
using System.IO;

namespace UnityEngine
{
	public static class PlayerLoop
	{
		static readonly List<KeyValuePair<string, Action>> scenes = new List<KeyValuePair<string, Action>>();
		internal static bool building;
		internal static readonly List<MonoBehaviour> deferred = new List<MonoBehaviour>();
		static bool quitSent;
		static string resourcesRoot;

		public static float FixedStep = 1f / 30f;
		public static bool QuitRequested;
		public static string PrefsPath = "playerprefs.txt";

		public static string ResourcesRoot
		{
			get { return resourcesRoot ?? (resourcesRoot = FindResources()); }
			set { resourcesRoot = value; }
		}

		static string FindResources()
		{
			foreach (string start in new[] { AppContext.BaseDirectory, Directory.GetCurrentDirectory() })
				for (DirectoryInfo d = new DirectoryInfo(start); d != null; d = d.Parent)
				{
					string p = Path.Combine(d.FullName, "src", "Resources");
					if (Directory.Exists(p)) return p;
				}
			return "";
		}

		public static void RegisterScene(string name, Action build)
		{
			scenes.RemoveAll(s => s.Key == name);
			scenes.Add(new KeyValuePair<string, Action>(name, build));
		}

		static MonoBehaviour[] Live { get { return MonoBehaviour.all.ToArray(); } }

		static void Each(string message, bool needStart)
		{
			foreach (MonoBehaviour b in Live)
				if (b.isOn && !b.destroyed && (b.started || !needStart)) b.Send(message);
		}

		public static void RunFrame()
		{
			if (Application.pendingLevel != null) LoadPending();
			Time.frameCount++;
			Time.deltaTime = FixedStep * Time.timeScale;
			Time.time += Time.deltaTime;
			// This advances by FixedStep, not by wall-clock time as in Unity.
			Time.realtimeSinceStartup += FixedStep;

			foreach (MonoBehaviour b in Live)
				if (b.isOn && !b.started && !b.destroyed) { b.started = true; b.Send("Start"); }
			// FixedUpdate runs exactly once per frame here, with each frame lasting FixedStep.
			// Unity runs it zero or more times per frame, depending on elapsed time.
			Each("FixedUpdate", true);
			var colliders = new List<Collider>(Physics.Active(-1));
			Physics.Triggers(colliders);
			Physics.Separate(colliders);
			Coroutine.Run(1);
			Each("Update", true);
			Coroutine.Run(0);
			Each("LateUpdate", true);
			GUIScreen.BeginFrame();
			Each("OnGUI", true);
			GUIScreen.EndFrame();
			Coroutine.Run(2);

			for (int i = Object.timedDestroy.Count - 1; i >= 0; i--)
				if (Object.timedDestroy[i].Value <= Time.time) { Object.destroyQueue.Add(Object.timedDestroy[i].Key); Object.timedDestroy.RemoveAt(i); }
			while (Object.destroyQueue.Count > 0)
			{
				Object o = Object.destroyQueue[0];
				Object.destroyQueue.RemoveAt(0);
				Object.DestroyImmediate(o);
			}

			if (QuitRequested && !quitSent)
			{
				quitSent = true;
				Each("OnApplicationQuit", false);
				// Then the player tears the scene down, as the engine does when it quits (OnDisable, OnDestroy).
				foreach (GameObject go in GameObject.live.ToArray())
					if (!go.destroyed && go.transform.parent == null) go.DestroyTree();
				PlayerPrefs.Save();
			}
		}

		// Destroys what is not kept, builds the registered scene (Awake/OnEnable after the whole scene exists),
		// then sends OnLevelWasLoaded.
		static void LoadPending()
		{
			string name = Application.pendingLevel;
			Application.pendingLevel = null;
			int index = scenes.FindIndex(s => string.Equals(s.Key, name, StringComparison.OrdinalIgnoreCase));
			if (index < 0) { Debug.LogError("Level '" + name + "' couldn't be loaded because it has not been registered."); return; }
			foreach (GameObject go in GameObject.live.ToArray())
				if (!go.destroyed && go.transform.parent == null && !go.keep) go.DestroyTree();
			Application.loadedLevelName = scenes[index].Key;
			Application.loadedLevel = index;
			Time.levelLoadTime = Time.time;
			building = true;
			try { scenes[index].Value(); }
			catch (Exception e) { Debug.LogException(e); }
			finally
			{
				building = false;
				MonoBehaviour[] built = deferred.ToArray();
				deferred.Clear();
				foreach (MonoBehaviour b in built) b.deferred = false;
				foreach (MonoBehaviour b in built) b.Refresh();
			}
			foreach (MonoBehaviour b in Live)
				if (b.isOn && !b.destroyed) b.Send("OnLevelWasLoaded", index);
		}

		// Starts over in the same process: every object destroyed now, no level loaded, the clock at zero,
		// and the preferences read again from PrefsPath on next use.
		public static void Reset()
		{
			foreach (GameObject go in GameObject.live.ToArray())
				if (!go.destroyed && go.transform.parent == null) go.DestroyTree();
			GameObject.live.Clear();
			MonoBehaviour.all.Clear();
			Coroutine.running.Clear();
			Object.destroyQueue.Clear();
			Object.timedDestroy.Clear();
			deferred.Clear();
			building = false;
			Application.pendingLevel = null;
			Application.loadedLevelName = "";
			Application.loadedLevel = -1;
			Application.logCallback = null;
			Time.time = Time.deltaTime = Time.realtimeSinceStartup = Time.levelLoadTime = 0f;
			Time.frameCount = 0;
			Time.timeScale = 1f;
			QuitRequested = quitSent = false;
			PlayerPrefs.Forget();
			Resources.Forget();
		}
	}
}
