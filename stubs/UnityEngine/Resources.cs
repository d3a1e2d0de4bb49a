// Stand-in for the engine's Resources and TextAsset: assets are files under PlayerLoop.ResourcesRoot (path
// without extension, matched without regard to case). Text files give TextAssets, .prefab files prefabs
// (see Prefab.cs), .guiskin files GUISkins; missing art gives a blank placeholder named after the path.
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.CompilerServices;
using System.Text;

namespace UnityEngine
{
	public class TextAsset : Object
	{
		byte[] data = new byte[0];
		internal TextAsset() { }
		internal TextAsset(string name, byte[] data) { this.name = name; this.data = data; }
		public string text { get { return Encoding.UTF8.GetString(data).TrimStart('\uFEFF'); } }
		public byte[] bytes { get { return data; } }
	}

	public sealed class Resources
	{
		static Dictionary<string, List<string>> index;
		static string indexRoot;
		static readonly Dictionary<string, Object> files = new Dictionary<string, Object>(), placeholders = new Dictionary<string, Object>();

		internal static void Forget() { index = null; files.Clear(); placeholders.Clear(); }

		// Relative path without extension -> the files of that name.
		static Dictionary<string, List<string>> Index
		{
			get
			{
				string root = PlayerLoop.ResourcesRoot;
				if (index != null && indexRoot == root) return index;
				index = new Dictionary<string, List<string>>(StringComparer.OrdinalIgnoreCase);
				indexRoot = root;
				if (!string.IsNullOrEmpty(root) && Directory.Exists(root))
				{
					string[] all = Directory.GetFiles(root, "*", SearchOption.AllDirectories);
					Array.Sort(all, StringComparer.Ordinal);
					foreach (string f in all)
					{
						if (f.EndsWith(".meta")) continue;
						string rel = Path.GetRelativePath(root, f).Replace('\\', '/');
						rel = rel.Substring(0, rel.Length - Path.GetExtension(rel).Length);
						List<string> list;
						if (!index.TryGetValue(rel, out list)) index[rel] = list = new List<string>();
						list.Add(f);
					}
				}
				return index;
			}
		}

		public static Object Load(string path) { return Load(path, null); }
		public static T Load<T>(string path) where T : Object { return Load(path, typeof(T)) as T; }
		public static Object Load(string path, Type systemTypeInstance)
		{
			List<string> list;
			if (Index.TryGetValue(path, out list))
				foreach (string f in list)
				{
					Object a = FromFile(f, systemTypeInstance);
					if (a != null) return a;
				}
			return Placeholder(path, systemTypeInstance ?? Guess(path));
		}

		public static Object[] LoadAll(string path) { return LoadAll(path, null); }
		public static Object[] LoadAll(string path, Type systemTypeInstance)
		{
			var found = new List<Object>();
			string folder = path.TrimEnd('/') + "/";
			foreach (var e in Index)
				if (e.Key.Equals(path, StringComparison.OrdinalIgnoreCase) || e.Key.StartsWith(folder, StringComparison.OrdinalIgnoreCase))
					foreach (string f in e.Value)
					{
						Object a = FromFile(f, systemTypeInstance);
						if (a != null) found.Add(a);
					}
			if (found.Count == 0)
			{
				Object p = Placeholder(path, systemTypeInstance ?? Guess(path));
				if (p != null) found.Add(p);
			}
			return found.ToArray();
		}

		static Object FromFile(string file, Type type)
		{
			Object a;
			if (!files.TryGetValue(file, out a))
			{
				string name = Path.GetFileNameWithoutExtension(file);
				switch (Path.GetExtension(file).ToLowerInvariant())
				{
					case ".txt": case ".xml": case ".json": case ".bytes": case ".csv": case ".html": case ".htm": case ".yaml":
						a = new TextAsset(name, File.ReadAllBytes(file)); break;
					case ".prefab": a = Prefab.Load(file, name); break;
					case ".guiskin": a = GUISkin.FromText(name, File.ReadAllText(file)); break;
					default: a = Placeholder(Path.GetFileName(file), type); break;
				}
				files[file] = a;
			}
			return a != null && (type == null || type.IsInstanceOfType(a)) ? a : null;
		}

		// The asset type of a type-less Load that found no file, from the folders the game keeps them in;
		// null for prefabs, text and anything else (those must be files).
		static Type Guess(string path)
		{
			string p = path.ToLowerInvariant(), last = p.Substring(p.LastIndexOf('/') + 1);
			if (p.StartsWith("sounds/")) return typeof(AudioClip);
			if (p.StartsWith("shaders/")) return typeof(Shader);
			if (p.StartsWith("skin/")) return typeof(GUISkin);
			if (last.EndsWith("_texture")) return typeof(RenderTexture);
			if (p.StartsWith("animatedmaterials/") || last == "effect" || last == "reload" || last.EndsWith("_mat") || last.EndsWith("material")) return typeof(Material);
			return null;
		}

		// A blank asset of an engine art type (never a GameObject, component, text or the game's own type).
		static Object Placeholder(string path, Type type)
		{
			string name = path.Substring(path.LastIndexOf('/') + 1);
			if (type == null || name == "" || type.IsAbstract || type.Assembly != typeof(Object).Assembly || type == typeof(Object)
				|| type == typeof(GameObject) || typeof(Component).IsAssignableFrom(type) || type == typeof(TextAsset)) return null;
			string key = path.ToLowerInvariant() + "|" + type.FullName;
			Object o;
			if (!placeholders.TryGetValue(key, out o))
			{
				try { o = (Object)Activator.CreateInstance(type, true); }
				catch (MissingMethodException) { o = (Object)RuntimeHelpers.GetUninitializedObject(type); }
				o.name = name;
				placeholders[key] = o;
			}
			return o;
		}
	}
}
