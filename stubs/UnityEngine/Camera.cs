// Stand-in for the engine's Camera (Unity 4 API as the game calls it): keeps its settings and does
// the real perspective / orthographic projection between the world and the full screen (Screen).
using System;

namespace UnityEngine
{
	public sealed class Camera : Behaviour
	{
		public bool orthographic;
		public float orthographicSize = 5f, fieldOfView = 60f, nearClipPlane = 0.3f, farClipPlane = 1000f;

		// The first enabled camera on an active object tagged "MainCamera".
		public static Camera main
		{
			get
			{
				foreach (GameObject go in GameObject.FindGameObjectsWithTag("MainCamera"))
				{
					Camera c = go.GetComponent<Camera>();
					if (c != null && c.enabled) return c;
				}
				return null;
			}
		}

		public float aspect { get { return Screen.height > 0 ? (float)Screen.width / Screen.height : 1f; } }

		// Half extents of the view at distance z along the camera's forward axis.
		void Half(float z, out float hx, out float hy)
		{
			hy = orthographic ? orthographicSize : z * (float)Math.Tan(fieldOfView * Math.PI / 360.0);
			hx = hy * aspect;
		}

		public Vector3 WorldToScreenPoint(Vector3 position)
		{
			Vector3 l = Rotate(transform.rotation, position - transform.position, -1f);
			float hx, hy;
			Half(l.z, out hx, out hy);
			return new Vector3((l.x / hx * 0.5f + 0.5f) * Screen.width, (l.y / hy * 0.5f + 0.5f) * Screen.height, l.z);
		}

		public Vector3 ScreenToWorldPoint(Vector3 position)
		{
			float hx, hy;
			Half(position.z, out hx, out hy);
			Vector3 l = new Vector3((position.x / Screen.width * 2f - 1f) * hx, (position.y / Screen.height * 2f - 1f) * hy, position.z);
			return transform.position + Rotate(transform.rotation, l, 1f);
		}

		public Ray ScreenPointToRay(Vector3 position)
		{
			Vector3 o = ScreenToWorldPoint(new Vector3(position.x, position.y, nearClipPlane));
			return new Ray(o, orthographic ? Rotate(transform.rotation, Vector3.forward, 1f) : (o - transform.position).normalized);
		}

		// q * v (sign 1) or the inverse rotation (sign -1), from the quaternion's components.
		static Vector3 Rotate(Quaternion q, Vector3 v, float sign)
		{
			float x = q.x * sign, y = q.y * sign, z = q.z * sign, w = q.w;
			float tx = 2f * (y * v.z - z * v.y), ty = 2f * (z * v.x - x * v.z), tz = 2f * (x * v.y - y * v.x);
			return new Vector3(v.x + w * tx + (y * tz - z * ty), v.y + w * ty + (z * tx - x * tz), v.z + w * tz + (x * ty - y * tx));
		}
	}
}
