// Stand-in for the engine's GameObject: components, activation, tags, layers, Find, the Unity 4 shortcuts.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	public enum PrimitiveType { Sphere = 0, Capsule = 1, Cylinder = 2, Cube = 3, Plane = 4, Quad = 5 }

	public sealed class GameObject : Object
	{
		internal static readonly List<GameObject> live = new List<GameObject>();
		internal static bool assetMode;
		internal readonly List<Component> components = new List<Component>();
		internal bool self = true, keep, isLive;
		Transform tr;
		/// <summary>
		/// Any string is accepted as a tag here, unlike Unity, which throws when the tag is not
		/// defined in the tag manager.
		/// </summary>
		public string tag = "Untagged";
		public int layer;

		public GameObject(string name) : this(name, true) { }
		internal GameObject(string name, bool register)
		{
			this.name = name;
			Attach(new Transform());
			if (register && !assetMode) { isLive = true; live.Add(this); }
		}

		public Transform transform { get { return tr; } }
		public GameObject gameObject { get { return this; } }
		public bool activeSelf { get { return self; } }
		public bool activeInHierarchy { get { return self && (tr.parent == null || tr.parent.gameObject.activeInHierarchy); } }

		public void SetActive(bool value)
		{
			if (self == value) return;
			self = value;
			if (isLive) Refresh(this);
		}

		internal static void Refresh(GameObject go)
		{
			foreach (Component c in go.components.ToArray()) if (c is MonoBehaviour) ((MonoBehaviour)c).Refresh();
			foreach (Transform t in go.tr.children.ToArray()) Refresh(t.gameObject);
		}

		internal void Attach(Component c)
		{
			c.go = this;
			components.Add(c);
			if (c is Transform) tr = (Transform)c;
		}

		// Makes a built (cloned) tree live: registered for Find and the loop, then Awake/OnEnable.
		internal static void Started(GameObject root)
		{
			var all = new List<GameObject>();
			root.Collect(all);
			foreach (GameObject go in all) { go.isLive = true; live.Add(go); }
			foreach (GameObject go in all)
				foreach (Component c in go.components.ToArray()) MonoBehaviour.Register(c);
		}

		void Collect(List<GameObject> all)
		{
			all.Add(this);
			foreach (Transform t in tr.children) t.gameObject.Collect(all);
		}

		public Component AddComponent(Type componentType)
		{
			Component c = (Component)Activator.CreateInstance(componentType, true);
			Attach(c);
			if (isLive) MonoBehaviour.Register(c);
			return c;
		}
		public T AddComponent<T>() where T : Component { return (T)AddComponent(typeof(T)); }

		public Component GetComponent(Type type)
		{
			foreach (Component c in components) if (type.IsInstanceOfType(c)) return c;
			return null;
		}
		public T GetComponent<T>() where T : Component { return (T)GetComponent(typeof(T)); }

		public T GetComponentInChildren<T>() where T : Component
		{
			T[] all = GetComponentsInChildren<T>();
			return all.Length > 0 ? all[0] : null;
		}
		// Components on active objects only, as the engine does by default.
		public T[] GetComponentsInChildren<T>() where T : Component
		{
			var found = new List<T>();
			Gather(found);
			return found.ToArray();
		}
		void Gather<T>(List<T> found) where T : Component
		{
			if (!activeInHierarchy) return;
			foreach (Component c in components) if (c is T) found.Add((T)c);
			foreach (Transform t in tr.children) t.gameObject.Gather(found);
		}

		public Renderer renderer { get { return GetComponent<Renderer>(); } }
		public Rigidbody rigidbody { get { return GetComponent<Rigidbody>(); } }
		public Collider collider { get { return GetComponent<Collider>(); } }
		public AudioSource audio { get { return GetComponent<AudioSource>(); } }

		// Name, or a path of names ("Interface/GearButtons"; a leading '/' means from a root), among active objects.
		public static GameObject Find(string name)
		{
			string[] parts = name.Trim('/').Split('/');
			foreach (GameObject go in live.ToArray())
			{
				if (go.destroyed || !go.activeInHierarchy) continue;
				Transform t = go.tr;
				int i = parts.Length - 1;
				for (; i >= 0 && t != null && t.gameObject.name == parts[i]; i--) t = t.parent;
				if (i < 0 && (!name.StartsWith("/") || t == null)) return go;
			}
			return null;
		}

		public static GameObject[] FindGameObjectsWithTag(string tag)
		{
			// A tag that is not defined gives an empty array in this stub, unlike Unity, which
			// throws.
			return live.FindAll(go => !go.destroyed && go.tag == tag && go.activeInHierarchy).ToArray();
		}

		public static GameObject CreatePrimitive(PrimitiveType type)
		{
			GameObject go = new GameObject(type.ToString());
			go.AddComponent<MeshFilter>();
			go.AddComponent<MeshRenderer>();
			// Plane and Quad fall through to a BoxCollider in this stub, whereas Unity gives both
			// a MeshCollider.
			if (type == PrimitiveType.Sphere) go.AddComponent<SphereCollider>();
			else if (type == PrimitiveType.Capsule || type == PrimitiveType.Cylinder) go.AddComponent<CapsuleCollider>();
			else go.AddComponent<BoxCollider>();
			return go;
		}

		internal void DestroyComponent(Component c)
		{
			if (c is MonoBehaviour) ((MonoBehaviour)c).Kill();
			c.destroyed = true;
			components.Remove(c);
		}

		internal void DestroyTree()
		{
			if (destroyed) return;
			var all = new List<GameObject>();
			Collect(all);
			foreach (GameObject go in all)
				foreach (Component c in go.components.ToArray()) if (c is MonoBehaviour) ((MonoBehaviour)c).Kill();
			tr.Attach(null);
			foreach (GameObject go in all)
			{
				go.destroyed = true;
				foreach (Component c in go.components) c.destroyed = true;
				live.Remove(go);
			}
		}
	}
}
