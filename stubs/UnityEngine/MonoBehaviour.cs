// Stand-in for the engine's MonoBehaviour (messages called by name through reflection, in the engine's
// order), coroutines and their yield instructions, and ScriptableObject.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
	public class MonoBehaviour : Behaviour
	{
		internal static readonly List<MonoBehaviour> all = new List<MonoBehaviour>();
		internal bool awoken, started, isOn, deferred;

		internal static void Register(Component c)
		{
			MonoBehaviour b = c as MonoBehaviour;
			if (b == null) return;
			all.Add(b);
			if (PlayerLoop.building) { b.deferred = true; PlayerLoop.deferred.Add(b); }
			else b.Refresh();
		}

		// Awake when first active; OnEnable/OnDisable when "enabled and active" changes; an inactive object's coroutines stop.
		internal void Refresh()
		{
			if (deferred || destroyed) return;
			bool act = go.activeInHierarchy;
			if (act && !awoken)
			{
				awoken = true;
				Send("Awake");
				if (destroyed) return;
				act = go.activeInHierarchy;
			}
			bool want = act && enabled;
			if (want != isOn) { isOn = want; Send(want ? "OnEnable" : "OnDisable"); }
			if (!act) Coroutine.StopAll(this);
		}

		internal void Kill()
		{
			if (isOn) { isOn = false; Send("OnDisable"); }
			if (awoken) Send("OnDestroy");
			Coroutine.StopAll(this);
			all.Remove(this);
		}

		static readonly Dictionary<KeyValuePair<Type, string>, MethodInfo> methods = new Dictionary<KeyValuePair<Type, string>, MethodInfo>();

		// The engine finds a message on the class or any base class, whatever its access.
		static MethodInfo Find(Type type, string name)
		{
			var key = new KeyValuePair<Type, string>(type, name);
			MethodInfo m;
			if (methods.TryGetValue(key, out m)) return m;
			for (Type t = type; m == null && t != typeof(MonoBehaviour); t = t.BaseType)
				foreach (MethodInfo mi in t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
					if (mi.Name == name && mi.GetParameters().Length <= 1) { m = mi; break; }
			return methods[key] = m;
		}

		internal void Send(string name, object arg = null)
		{
			MethodInfo m = Find(GetType(), name);
			if (m == null) return;
			try
			{
				object r = m.Invoke(this, BindingFlags.DoNotWrapExceptions, null, m.GetParameters().Length == 1 ? new[] { arg } : null, null);
				IEnumerator e = r as IEnumerator;
				if (e != null) StartCoroutine(e);
			}
			catch (Exception ex) { Debug.LogException(ex); }
		}

		public Coroutine StartCoroutine(IEnumerator routine)
		{
			if (!go.activeInHierarchy)
			{
				Debug.LogError("Coroutine couldn't be started because the the game object '" + name + "' is inactive!");
				return null;
			}
			Coroutine c = new Coroutine(this, routine);
			c.Step();
			return c;
		}

		public static void print(object message) { Debug.Log(message); }
	}

	public class YieldInstruction { }

	public sealed class WaitForSeconds : YieldInstruction
	{
		internal float seconds;
		public WaitForSeconds(float seconds) { this.seconds = seconds; }
	}

	public sealed class WaitForEndOfFrame : YieldInstruction { }
	public sealed class WaitForFixedUpdate : YieldInstruction { }

	public sealed class Coroutine : YieldInstruction
	{
		internal static readonly List<Coroutine> running = new List<Coroutine>();
		MonoBehaviour owner;
		IEnumerator it;
		bool done, stepping;
		object wait;
		float until;
		int frame;
		readonly List<Coroutine> waiters = new List<Coroutine>();

		internal Coroutine(MonoBehaviour owner, IEnumerator it) { this.owner = owner; this.it = it; running.Add(this); }

		internal void Step()
		{
			if (done || stepping) return;
			bool more;
			stepping = true;
			try { more = it.MoveNext(); }
			catch (Exception ex) { Debug.LogException(ex); more = false; waiters.Clear(); }
			stepping = false;
			if (done) return;
			if (!more)
			{
				Stop();
				foreach (Coroutine w in waiters) w.Step();
				return;
			}
			wait = it.Current;
			frame = Time.frameCount;
			if (wait is WaitForSeconds) until = Time.time + ((WaitForSeconds)wait).seconds;
			Coroutine child = wait as Coroutine;
			if (child != null) { if (child.done) wait = null; else child.waiters.Add(this); }
		}

		void Stop() { done = true; running.Remove(this); }

		internal static void StopAll(MonoBehaviour b)
		{
			foreach (Coroutine c in running.ToArray()) if (ReferenceEquals(c.owner, b)) c.Stop();
		}

		// phase 0: after Update (null, WaitForSeconds, WWW); 1: after FixedUpdate; 2: at the end of the frame.
		internal static void Run(int phase)
		{
			foreach (Coroutine c in running.ToArray())
			{
				if (c.done) continue;
				if (c.owner == null) { c.Stop(); continue; }
				object w = c.wait;
				bool ready;
				if (w is WaitForFixedUpdate) ready = phase == 1 && c.frame < Time.frameCount;
				else if (w is WaitForEndOfFrame) ready = phase == 2;
				else if (w is Coroutine || phase != 0 || c.frame >= Time.frameCount) ready = false;
				else if (w is WaitForSeconds) ready = Time.time >= c.until;
				else if (w is WWW) ready = ((WWW)w).isDone;
				else ready = true;
				if (ready) c.Step();
			}
		}
	}

	public class ScriptableObject : Object
	{
		public static T CreateInstance<T>() where T : ScriptableObject { return (T)CreateInstance(typeof(T)); }
		/// <summary>
		/// Only the constructor runs here and no OnEnable is sent, whereas Unity sends OnEnable to
		/// a newly created ScriptableObject.
		/// </summary>
		public static ScriptableObject CreateInstance(Type type) { return (ScriptableObject)Activator.CreateInstance(type, true); }
	}
}
