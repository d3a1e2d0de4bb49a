// Stand-in for the engine's Object: names, "destroyed equals null", Instantiate (hierarchy clone
// with the engine's copy rules), Destroy at the end of the frame, DontDestroyOnLoad, FindObjectsOfType.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
#pragma warning disable SYSLIB0050 // the engine's own notion of a serialized field

namespace UnityEngine
{
	[Flags]
	public enum HideFlags { None = 0, HideInHierarchy = 1, HideInInspector = 2, DontSave = 4, NotEditable = 8, HideAndDontSave = 13 }

	public class Object
	{
		static int lastId;
		int id = ++lastId;
		string objName = "";
		internal bool destroyed;
		public HideFlags hideFlags;

		public string name
		{
			get { Component c = this as Component; return c != null ? c.gameObject.name : objName; }
			set { Component c = this as Component; if (c != null) c.gameObject.name = value; else objName = value; }
		}

		public int GetInstanceID() { return id; }
		public override string ToString() { return name + " (" + GetType().FullName + ")"; }
		/// <summary>
		/// Equals is plain reference identity, so a destroyed object does not Equal null here,
		/// while Unity's Equals uses the same destroyed-equals-null comparison as ==.
		/// </summary>
		public override bool Equals(object o) { return ReferenceEquals(this, o); }
		public override int GetHashCode() { return id; }

		static bool Dead(Object o) { return ReferenceEquals(o, null) || o.destroyed; }
		public static bool operator ==(Object a, Object b) { return Dead(a) || Dead(b) ? Dead(a) && Dead(b) : ReferenceEquals(a, b); }
		public static bool operator !=(Object a, Object b) { return !(a == b); }
		public static implicit operator bool(Object o) { return !Dead(o); }

		public static Object Instantiate(Object original, Vector3 position, Quaternion rotation)
		{
			Object o = Instantiate(original);
			GameObject go = o as GameObject ?? (o is Component ? ((Component)o).gameObject : null);
			if (go != null) { go.transform.position = position; go.transform.rotation = rotation; }
			return o;
		}

		public static Object Instantiate(Object original)
		{
			if (Dead(original)) throw new ArgumentException("The Object you want to instantiate is null.");
			Component oc = original as Component;
			GameObject og = oc != null ? oc.gameObject : original as GameObject;
			if (og == null)
			{
				// A non-GameObject original, such as a ScriptableObject, is copied field for field
				// by MemberwiseClone, with private and non-serialized fields included and
				// references shared; Unity clones only its serialized data.
				Object copy = (Object)Clone.Invoke(original, null);
				copy.id = ++lastId;
				copy.objName = original.name + "(Clone)";
				return copy;
			}
			var map = new Dictionary<Object, Object>();
			GameObject root = CloneTree(og, null, map);
			root.name = og.name + "(Clone)";
			Transform t = root.transform, ot = og.transform;
			t.localPosition = ot.position; t.localRotation = ot.rotation; t.localScale = ot.localScale;
			foreach (var pair in map)
			{
				Component src = pair.Key as Component;
				if (src != null && !(src is Transform)) CopyFields(src, (Component)pair.Value, map);
			}
			GameObject.Started(root);
			return oc != null ? map[oc] : root;
		}

		static GameObject CloneTree(GameObject og, Transform parent, Dictionary<Object, Object> map)
		{
			GameObject go = new GameObject(og.name, false);
			go.tag = og.tag; go.layer = og.layer; go.self = og.self;
			map[og] = go;
			map[og.transform] = go.transform;
			Transform t = go.transform, ot = og.transform;
			t.Attach(parent);
			t.localPosition = ot.localPosition; t.localRotation = ot.localRotation; t.localScale = ot.localScale;
			foreach (Component c in og.components)
			{
				if (c is Transform) continue;
				Component n = (Component)Activator.CreateInstance(c.GetType(), true);
				go.Attach(n);
				map[c] = n;
			}
			foreach (Transform child in ot.children) CloneTree(child.gameObject, t, map);
			return go;
		}

		static readonly MethodInfo Clone = typeof(object).GetMethod("MemberwiseClone", BindingFlags.Instance | BindingFlags.NonPublic);

		// The engine's copy: for the game's own classes the serialized fields (public or [SerializeField],
		// of a serializable type); for the stand-ins' own components every field. References to objects
		// inside the copied hierarchy are remapped to their copies; arrays, lists and [Serializable]
		// classes are copied deeply; other references are shared.
		static void CopyFields(Component src, Component dst, Dictionary<Object, Object> map)
		{
			for (Type t = src.GetType(); t != typeof(Component); t = t.BaseType)
				if (t != typeof(MonoBehaviour))
					foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
						if ((t.Assembly == typeof(Object).Assembly && !f.IsInitOnly) || Serialized(f)) f.SetValue(dst, Copy(f.GetValue(src), map, 0));
		}

		internal static bool Serialized(FieldInfo f)
		{
			if (f.IsStatic || f.IsInitOnly || (f.Attributes & FieldAttributes.NotSerialized) != 0) return false;
			return (f.IsPublic || f.IsDefined(typeof(SerializeField), false)) && SerializableType(f.FieldType);
		}

		static bool SerializableType(Type t)
		{
			if (t.IsArray) return t.GetArrayRank() == 1 && SerializableType(t.GetElementType());
			if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>)) return SerializableType(t.GetGenericArguments()[0]);
			return t.IsPrimitive || t.IsEnum || t == typeof(string) || typeof(Object).IsAssignableFrom(t) || t.Namespace == "UnityEngine"
				|| ((t.Attributes & TypeAttributes.Serializable) != 0 && !t.IsGenericType && t.Assembly != typeof(object).Assembly && !typeof(Delegate).IsAssignableFrom(t));
		}

		static object Copy(object v, Dictionary<Object, Object> map, int depth)
		{
			if (v == null || v is string || depth > 8) return v;
			Object o = v as Object;
			if (o != null) { Object m; return map.TryGetValue(o, out m) ? m : o; }
			Type t = v.GetType();
			if (t.IsPrimitive || t.IsEnum) return v;
			Array a = v as Array;
			if (a != null)
			{
				Array r = Array.CreateInstance(t.GetElementType(), a.Length);
				for (int i = 0; i < a.Length; i++) r.SetValue(Copy(a.GetValue(i), map, depth + 1), i);
				return r;
			}
			if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>))
			{
				IList r = (IList)Activator.CreateInstance(t);
				foreach (object e in (IList)v) r.Add(Copy(e, map, depth + 1));
				return r;
			}
			if (!SerializableType(t) || (t.IsValueType && t.Namespace == "UnityEngine")) return v;
			object c = t.IsValueType ? v : Clone.Invoke(v, null);
			for (Type b = t; b != null && b != typeof(object); b = b.BaseType)
				foreach (FieldInfo f in b.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
					if (!f.IsStatic && !f.IsInitOnly) f.SetValue(c, Copy(f.GetValue(c), map, depth + 1));
			return c;
		}

		internal static readonly List<Object> destroyQueue = new List<Object>();
		internal static readonly List<KeyValuePair<Object, float>> timedDestroy = new List<KeyValuePair<Object, float>>();

		public static void Destroy(Object obj) { Destroy(obj, 0f); }
		public static void Destroy(Object obj, float t)
		{
			if (Dead(obj)) return;
			if (t > 0f) timedDestroy.Add(new KeyValuePair<Object, float>(obj, Time.time + t));
			else destroyQueue.Add(obj);
		}

		public static void DestroyImmediate(Object obj)
		{
			if (Dead(obj)) return;
			GameObject go = obj as GameObject;
			Component c = obj as Component;
			if (go != null) go.DestroyTree();
			else if (c is Transform) Debug.LogError("Can't destroy Transform component of '" + c.name + "'.");
			else if (c != null) c.gameObject.DestroyComponent(c);
			else obj.destroyed = true;
		}

		public static void DontDestroyOnLoad(Object target)
		{
			GameObject go = target as GameObject ?? (target is Component ? ((Component)target).gameObject : null);
			if (go != null) go.transform.root.gameObject.keep = true;
		}

		public static Object[] FindObjectsOfType(Type type)
		{
			var found = new List<Object>();
			foreach (GameObject go in GameObject.live.ToArray())
				if (!go.destroyed && go.activeInHierarchy)
				{
					if (type.IsInstanceOfType(go)) found.Add(go);
					foreach (Component c in go.components) if (type.IsInstanceOfType(c)) found.Add(c);
				}
			return found.ToArray();
		}
		public static T[] FindObjectsOfType<T>() where T : Object { return Array.ConvertAll(FindObjectsOfType(typeof(T)), o => (T)o); }
	}
}
