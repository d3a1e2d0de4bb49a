// Stand-in for the engine's animation types (Unity 4 legacy Animation API as the game calls it):
// animation states by clip name that play, blend and stop on the game clock, clips, curves that
// evaluate their keys, and an Animator keeping its parameters. No pose is computed.
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
	public enum PlayMode { StopSameLayer = 0, StopAll = 4 }
	public enum AnimationBlendMode { Blend = 0, Additive = 1 }
	public enum AnimationCullingType { AlwaysAnimate = 0, BasedOnRenderers = 1 }

	public sealed class AnimationClip : Object { public AnimationClip() { } }

	public sealed class AnimationState
	{
		public string name { get; internal set; }
		public float weight = 1f, speed = 1f;
		public int layer;
		public AnimationBlendMode blendMode;
		internal float length, start;
		internal bool enabled;

		// Playing from its start until stopped, or, with a known length, until the clip has run out.
		internal bool Playing
		{
			get { return enabled && Time.time >= start && (length <= 0f || speed == 0f || (Time.time - start) * Math.Abs(speed) < length); }
		}
		internal float End { get { return length <= 0f || speed == 0f ? float.PositiveInfinity : start + length / Math.Abs(speed); } }
		internal void Begin(float at) { if (!Playing) start = at; enabled = true; }
	}

	public sealed class Animation : Behaviour, IEnumerable
	{
		// The clips this Animation holds, as a prefab file declares them: names separated by ',' or ';',
		// each optionally followed by ":seconds" (its length; a clip without one plays until stopped).
		public string clips = "";
		public AnimationCullingType cullingType;
		Dictionary<string, AnimationState> states;
		readonly object self = new object(); // not copied by Instantiate: a clone builds its own states
		object owner;
		string built;

		Dictionary<string, AnimationState> States
		{
			get
			{
				if (owner != self || built != clips)
				{
					states = new Dictionary<string, AnimationState>();
					foreach (string entry in (clips ?? "").Split(new[] { ',', ';' }, StringSplitOptions.RemoveEmptyEntries))
					{
						string[] p = entry.Split(':');
						float len = 0f;
						if (p.Length > 1) float.TryParse(p[1].Trim(), System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out len);
						states[p[0].Trim()] = new AnimationState { name = p[0].Trim(), length = len };
					}
					owner = self;
					built = clips;
				}
				return states;
			}
		}

		public AnimationState this[string name] { get { AnimationState s; return name != null && States.TryGetValue(name, out s) ? s : null; } }
		public IEnumerator GetEnumerator() { return new List<AnimationState>(States.Values).GetEnumerator(); }

		public bool IsPlaying(string name) { AnimationState s = this[name]; return s != null && s.Playing; }

		public bool Play(string animation) { return Play(animation, PlayMode.StopSameLayer); }
		public bool Play(string animation, PlayMode mode)
		{
			AnimationState s = this[animation];
			if (s == null) return false;
			foreach (AnimationState o in States.Values)
				if (o != s && (mode == PlayMode.StopAll || o.layer == s.layer)) o.enabled = false;
			s.weight = 1f;
			s.Begin(Time.time);
			return true;
		}
		public void CrossFade(string animation, float fadeLength) { Play(animation, PlayMode.StopSameLayer); }
		public void CrossFade(string animation, float fadeLength, PlayMode mode) { Play(animation, mode); }

		public void Blend(string animation, float targetWeight, float fadeLength)
		{
			AnimationState s = this[animation];
			if (s == null) return;
			s.weight = targetWeight;
			s.Begin(Time.time);
		}

		// Starts once the clips playing on its layer have run out.
		public AnimationState PlayQueued(string animation)
		{
			AnimationState s = this[animation];
			if (s == null) return null;
			float at = Time.time;
			foreach (AnimationState o in States.Values)
				if (o != s && o.layer == s.layer && o.Playing) at = Math.Max(at, o.End);
			if (float.IsInfinity(at)) return s;
			s.weight = 1f;
			s.enabled = false;
			s.Begin(at);
			return s;
		}

		public void Stop() { foreach (AnimationState s in States.Values) s.enabled = false; }
		public void Stop(string name) { AnimationState s = this[name]; if (s != null) s.enabled = false; }
		public void SyncLayer(int layer) { }
	}

	public struct Keyframe
	{
		public float time, value, inTangent, outTangent;
		public Keyframe(float time, float value) : this(time, value, 0f, 0f) { }
		public Keyframe(float time, float value, float inTangent, float outTangent) { this.time = time; this.value = value; this.inTangent = inTangent; this.outTangent = outTangent; }
	}

	public class AnimationCurve
	{
		public Keyframe[] keys;
		public AnimationCurve(params Keyframe[] keys) { this.keys = keys; }

		// Clamped at the ends; cubic Hermite between keys with their tangents.
		public float Evaluate(float time)
		{
			if (keys == null || keys.Length == 0) return 0f;
			if (time <= keys[0].time) return keys[0].value;
			for (int i = 1; i < keys.Length; i++)
			{
				Keyframe a = keys[i - 1], b = keys[i];
				if (time > b.time) continue;
				float dt = b.time - a.time, s = dt > 0f ? (time - a.time) / dt : 1f, s2 = s * s, s3 = s2 * s;
				return (2f * s3 - 3f * s2 + 1f) * a.value + (s3 - 2f * s2 + s) * dt * a.outTangent + (3f * s2 - 2f * s3) * b.value + (s3 - s2) * dt * b.inTangent;
			}
			return keys[keys.Length - 1].value;
		}
	}

	public sealed class Animator : Behaviour
	{
		Dictionary<string, object> p;
		readonly object self = new object(); // not copied by Instantiate: a clone copies the values first
		object pOwner;
		Dictionary<string, object> Params { get { if (pOwner != self) { p = p == null ? new Dictionary<string, object>() : new Dictionary<string, object>(p); pOwner = self; } return p; } }

		public void SetBool(string name, bool value) { Params[name] = value; }
		public void SetFloat(string name, float value) { Params[name] = value; }
		public bool GetBool(string name) { object v; return Params.TryGetValue(name, out v) && v is bool && (bool)v; }
		public float GetFloat(string name) { object v; return Params.TryGetValue(name, out v) && v is float ? (float)v : 0f; }
	}
}
