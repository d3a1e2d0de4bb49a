// Stand-in for the engine's physics (Unity 4 API as the game calls it): colliders with world bounds
// computed from their transforms, ray and sphere queries against them, and property-keeping
// rigidbodies and joints. There is no simulation step; trigger messages are sent each frame from
// overlapping boxes, and bodies are pushed out of character controllers.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	public enum ForceMode { Force = 0, Impulse = 1, VelocityChange = 2, Acceleration = 5 }
	[Flags] public enum RigidbodyConstraints { None = 0, FreezePositionX = 2, FreezePositionY = 4, FreezePositionZ = 8, FreezeRotationX = 16, FreezeRotationY = 32, FreezeRotationZ = 64, FreezePosition = 14, FreezeRotation = 112, FreezeAll = 126 }
	public enum RigidbodyInterpolation { None = 0, Interpolate = 1, Extrapolate = 2 }
	public enum CollisionDetectionMode { Discrete = 0, Continuous = 1, ContinuousDynamic = 2 }
	[Flags] public enum CollisionFlags { None = 0, Sides = 1, Above = 2, Below = 4 }
	public enum ConfigurableJointMotion { Locked = 0, Limited = 1, Free = 2 }
	public enum JointProjectionMode { None = 0, PositionAndRotation = 1, PositionOnly = 2 }

	public sealed class Rigidbody : Component
	{
		public Vector3 velocity;
		public bool isKinematic, useGravity = true;
		public float mass = 1f, drag;
		public RigidbodyConstraints constraints;
		public RigidbodyInterpolation interpolation;
		public CollisionDetectionMode collisionDetectionMode;

		public void AddForce(Vector3 force) { AddForce(force, ForceMode.Force); }
		public void AddForce(Vector3 force, ForceMode mode)
		{
			if (isKinematic) return;
			// One fixed step's change of velocity, as the engine would apply it.
			float k = mode == ForceMode.VelocityChange ? 1f : mode == ForceMode.Impulse ? 1f / mass
				: mode == ForceMode.Acceleration ? Time.deltaTime : Time.deltaTime / mass;
			// Velocity changes at once here, so a read right after AddForce already sees it; Unity
			// accumulates forces and applies them at the next physics step.
			velocity = velocity + force * k;
		}
		/// <summary>
		/// Empty body: torque is ignored here, while Unity adds it to the body's angular motion at
		/// the next physics step.
		/// </summary>
		public void AddTorque(Vector3 torque) { }
		public void AddExplosionForce(float force, Vector3 position, float radius) { AddExplosionForce(force, position, radius, 0f, ForceMode.Force); }
		/// <summary>
		/// upwardsModifier is ignored here; Unity uses it to move the explosion point down, which
		/// lifts the pushed body.
		/// </summary>
		public void AddExplosionForce(float force, Vector3 position, float radius, float upwardsModifier, ForceMode mode)
		{
			Vector3 d = transform.position - position;
			float dist = d.magnitude;
			if (radius > 0f && dist > radius) return;
			AddForce(d.normalized * (radius > 0f ? force * (1f - dist / radius) : force), mode);
		}
	}

	public class Collider : Component
	{
		public bool enabled = true, isTrigger;

		// The collider's box in its own space (center, size).
		internal virtual void LocalBox(out Vector3 c, out Vector3 s) { c = Vector3.zero; s = Vector3.one; }

		public Bounds bounds
		{
			get
			{
				Vector3 c, s;
				LocalBox(out c, out s);
				Vector3 min = Vector3.one * float.MaxValue, max = Vector3.one * float.MinValue;
				for (int i = 0; i < 8; i++)
				{
					Vector3 p = transform.TransformPoint(new Vector3(c.x + s.x * ((i & 1) - 0.5f), c.y + s.y * (((i >> 1) & 1) - 0.5f), c.z + s.z * (((i >> 2) & 1) - 0.5f)));
					min = new Vector3(Math.Min(min.x, p.x), Math.Min(min.y, p.y), Math.Min(min.z, p.z));
					max = new Vector3(Math.Max(max.x, p.x), Math.Max(max.y, p.y), Math.Max(max.z, p.z));
				}
				return new Bounds((min + max) * 0.5f, max - min);
			}
		}

		public Vector3 ClosestPointOnBounds(Vector3 position)
		{
			Bounds b = bounds;
			Vector3 min = b.center - b.size * 0.5f, max = b.center + b.size * 0.5f;
			return new Vector3(Mathf.Clamp(position.x, min.x, max.x), Mathf.Clamp(position.y, min.y, max.y), Mathf.Clamp(position.z, min.z, max.z));
		}

		internal Rigidbody attached
		{
			get
			{
				for (Transform t = transform; t != null; t = t.parent)
				{
					Rigidbody r = t.GetComponent<Rigidbody>();
					if (r != null) return r;
				}
				return null;
			}
		}
	}

	public sealed class BoxCollider : Collider
	{
		public Vector3 center, size = Vector3.one;
		internal override void LocalBox(out Vector3 c, out Vector3 s) { c = center; s = size; }
	}

	public sealed class SphereCollider : Collider
	{
		public Vector3 center;
		public float radius = 0.5f;
		internal override void LocalBox(out Vector3 c, out Vector3 s) { c = center; s = Vector3.one * (radius * 2f); }
	}

	public sealed class CapsuleCollider : Collider
	{
		public Vector3 center;
		public float radius = 0.5f, height = 2f;
		internal override void LocalBox(out Vector3 c, out Vector3 s) { c = center; s = new Vector3(radius * 2f, Math.Max(height, radius * 2f), radius * 2f); }
	}

	public sealed class CharacterController : Collider
	{
		public Vector3 center;
		public float radius = 0.5f, height = 2f;
		public bool isGrounded { get; private set; }
		public Vector3 velocity { get; private set; }
		internal override void LocalBox(out Vector3 c, out Vector3 s) { c = center; s = new Vector3(radius * 2f, Math.Max(height, radius * 2f), radius * 2f); }

		// Moves the transform by motion; a downward move stops on the top of a collider below.
		public CollisionFlags Move(Vector3 motion)
		{
			Vector3 start = transform.position;
			float bottom = bounds.center.y - bounds.size.y * 0.5f;
			transform.position = start + motion;
			CollisionFlags flags = CollisionFlags.None;
			// Only downward motion is checked, against the tops of other colliders' bounds;
			// sideways or upward moves pass through everything and Sides or Above is never
			// returned, unlike Unity's controller, which sweeps its capsule against all colliders.
			if (motion.y <= 0f)
			{
				Bounds me = bounds;
				float best = float.NegativeInfinity;
				foreach (Collider c in Physics.Active(-1))
				{
					if (c == this || c is CharacterController || c.isTrigger) continue;
					Bounds o = c.bounds;
					float top = o.center.y + o.size.y * 0.5f;
					if (top <= bottom + 1e-4f && top >= bottom + motion.y - 1e-4f && Math.Abs(me.center.x - o.center.x) * 2f < me.size.x + o.size.x && Math.Abs(me.center.z - o.center.z) * 2f < me.size.z + o.size.z)
						best = Math.Max(best, top);
				}
				if (best > float.NegativeInfinity)
				{
					Vector3 p = transform.position;
					transform.position = new Vector3(p.x, p.y + best - (bottom + motion.y), p.z);
					flags = CollisionFlags.Below;
				}
			}
			isGrounded = (flags & CollisionFlags.Below) != 0;
			velocity = Time.deltaTime > 0f ? (transform.position - start) * (1f / Time.deltaTime) : Vector3.zero;
			return flags;
		}
	}

	public struct RaycastHit
	{
		internal Vector3 p, n;
		internal float d;
		internal Collider c;
		public Vector3 point { get { return p; } }
		public Vector3 normal { get { return n; } }
		public float distance { get { return d; } }
		public Collider collider { get { return c; } }
		public Transform transform { get { return c != null ? c.transform : null; } }
		public Rigidbody rigidbody { get { return c != null ? c.attached : null; } }
	}

	public sealed class Physics
	{
		const int DefaultRaycastLayers = ~4;

		internal static IEnumerable<Collider> Active(int layerMask)
		{
			foreach (Collider c in Object.FindObjectsOfType<Collider>())
				if (c != null && c.enabled && (layerMask & (1 << c.gameObject.layer)) != 0) yield return c;
		}

		// Slab test of a ray against an axis-aligned box; a ray starting inside the box misses it.
		static bool Hit(Bounds b, Vector3 o, Vector3 d, float maxDistance, out float t, out Vector3 normal)
		{
			float[] oo = { o.x, o.y, o.z }, dd = { d.x, d.y, d.z };
			Vector3 bmin = b.center - b.size * 0.5f, bmax = b.center + b.size * 0.5f;
			float[] mn = { bmin.x, bmin.y, bmin.z }, mx = { bmax.x, bmax.y, bmax.z };
			float tin = float.NegativeInfinity, tout = float.PositiveInfinity;
			int axis = 0; float sign = 0f;
			for (int i = 0; i < 3; i++)
			{
				if (Math.Abs(dd[i]) < 1e-9f)
				{
					if (oo[i] < mn[i] || oo[i] > mx[i]) { t = 0; normal = Vector3.zero; return false; }
					continue;
				}
				float t1 = (mn[i] - oo[i]) / dd[i], t2 = (mx[i] - oo[i]) / dd[i];
				float s = -1f;
				if (t1 > t2) { float tmp = t1; t1 = t2; t2 = tmp; s = 1f; }
				if (t1 > tin) { tin = t1; axis = i; sign = s; }
				tout = Math.Min(tout, t2);
			}
			t = tin;
			normal = new Vector3(axis == 0 ? sign : 0f, axis == 1 ? sign : 0f, axis == 2 ? sign : 0f);
			return tin <= tout && tin >= 0f && tin <= maxDistance;
		}

		public static RaycastHit[] RaycastAll(Vector3 origin, Vector3 direction, float distance, int layerMask)
		{
			var hits = new List<RaycastHit>();
			Vector3 d = direction.normalized;
			foreach (Collider c in Active(layerMask))
			{
				float t; Vector3 n;
				// Each collider is tested by its world bounds box, so spheres, capsules and
				// rotated boxes can be hit where Unity, which tests their true shapes, would miss.
				if (Hit(c.bounds, origin, d, distance, out t, out n))
					hits.Add(new RaycastHit { p = origin + d * t, n = n, d = t, c = c });
			}
			hits.Sort((a, b) => a.d.CompareTo(b.d));
			return hits.ToArray();
		}

		public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hitInfo, float distance, int layerMask)
		{
			RaycastHit[] all = RaycastAll(origin, direction, distance, layerMask);
			hitInfo = all.Length > 0 ? all[0] : default(RaycastHit);
			return all.Length > 0;
		}
		public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hitInfo, float distance) { return Raycast(origin, direction, out hitInfo, distance, DefaultRaycastLayers); }
		public static bool Raycast(Vector3 origin, Vector3 direction, float distance, int layerMask) { return RaycastAll(origin, direction, distance, layerMask).Length > 0; }
		public static bool Raycast(Ray ray, float distance, int layerMask) { return Raycast(ray.origin, ray.direction, distance, layerMask); }

		static HashSet<KeyValuePair<Collider, Collider>> touching = new HashSet<KeyValuePair<Collider, Collider>>();

		static bool Overlaps(Bounds a, Bounds b)
		{
			return Math.Abs(a.center.x - b.center.x) * 2f < a.size.x + b.size.x && Math.Abs(a.center.y - b.center.y) * 2f < a.size.y + b.size.y && Math.Abs(a.center.z - b.center.z) * 2f < a.size.z + b.size.z;
		}

		// OnTriggerEnter/OnTriggerExit to both objects when a trigger's box starts or stops overlapping the
		// box of another collider, one of the two moving (a rigidbody or a character controller). 'all' is the
		// frame's active colliders, listed once for this and Separate.
		internal static void Triggers(List<Collider> all)
		{
			var now = new HashSet<KeyValuePair<Collider, Collider>>();
			foreach (Collider t in all)
				if (t.isTrigger && t.gameObject.activeInHierarchy)
					foreach (Collider c in all)
					{
						if (c.gameObject == t.gameObject || !c.gameObject.activeInHierarchy || (t.attached == null && c.attached == null && !(c is CharacterController))) continue;
						if (Overlaps(t.bounds, c.bounds))
							now.Add(new KeyValuePair<Collider, Collider>(t, c));
					}
			// Only enter and exit are sent here; Unity also sends OnTriggerStay each physics step
			// while the pair overlaps.
			foreach (var p in now) if (!touching.Contains(p)) { Send(p.Key, "OnTriggerEnter", p.Value); Send(p.Value, "OnTriggerEnter", p.Key); }
			foreach (var p in touching) if (!now.Contains(p)) { Send(p.Key, "OnTriggerExit", p.Value); Send(p.Value, "OnTriggerExit", p.Key); }
			touching = now;
		}

		// Characters are kept apart: a body (the collider of a rigidbody neither kinematic nor frozen along x)
		// that overlaps a character controller is moved sideways out of it, as the engine's contacts push it;
		// the controller itself moves only by Move.
		internal static void Separate(List<Collider> all)
		{
			foreach (Collider cc in all)
				if (cc is CharacterController && cc.enabled && !cc.isTrigger && cc.gameObject.activeInHierarchy)
					foreach (Collider c in all)
					{
						Rigidbody r = c.attached;
						if (c is CharacterController || !c.enabled || c.isTrigger || !c.gameObject.activeInHierarchy || r == null || r.isKinematic || (r.constraints & RigidbodyConstraints.FreezePositionX) != 0) continue;
						Bounds a = cc.bounds, b = c.bounds;
						if (!Overlaps(a, b)) continue;
						float dx = b.center.x - a.center.x, push = (a.size.x + b.size.x) * 0.5f - Math.Abs(dx);
						r.transform.position += new Vector3(dx < 0f ? -push : push, 0f, 0f);
					}
		}

		static void Send(Collider to, string message, Collider other)
		{
			if (to.destroyed) return;
			foreach (Component b in to.gameObject.components.ToArray())
				if (b is MonoBehaviour && ((MonoBehaviour)b).isOn && !b.destroyed) ((MonoBehaviour)b).Send(message, other);
		}

		public static Collider[] OverlapSphere(Vector3 position, float radius, int layerMask)
		{
			var found = new List<Collider>();
			foreach (Collider c in Active(layerMask))
				if (Vector3.Distance(c.ClosestPointOnBounds(position), position) <= radius) found.Add(c);
			return found.ToArray();
		}
	}

	public class Joint : Component
	{
		public float breakForce = float.PositiveInfinity, breakTorque = float.PositiveInfinity;
		public Rigidbody connectedBody;
	}

	public struct SoftJointLimit { public float limit; }

	public sealed class CharacterJoint : Joint
	{
		public SoftJointLimit lowTwistLimit, highTwistLimit, swing1Limit, swing2Limit;
	}

	public sealed class ConfigurableJoint : Joint
	{
		public ConfigurableJointMotion xMotion, yMotion, zMotion, angularXMotion, angularYMotion, angularZMotion;
		public JointProjectionMode projectionMode;
		public float projectionDistance, projectionAngle;
	}
}
