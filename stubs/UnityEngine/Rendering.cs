// Stand-in for the engine's rendering types (Unity 4 API as the game calls it): renderers, materials
// keeping their shader properties, shaders, textures with a real pixel array, meshes, text meshes,
// and no-op drawing calls. Nothing is drawn.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	public class Renderer : Component
	{
		public bool enabled = true;
		Material[] mats = new Material[0];
		// mats are this renderer's own copies when instanced == self (made on first use of material(s));
		// self is readonly, so a clone gets its own and makes its own copies.
		readonly object self = new object();
		object instanced;

		public Material sharedMaterial
		{
			get { return mats.Length > 0 ? mats[0] : null; }
			set { sharedMaterials = new[] { value }; }
		}
		public Material[] sharedMaterials
		{
			get { return (Material[])mats.Clone(); }
			set { mats = value == null ? new Material[0] : (Material[])value.Clone(); instanced = null; }
		}
		public Material material
		{
			get { Material[] m = materials; return m.Length > 0 ? m[0] : null; }
			set { materials = new[] { value }; }
		}
		public Material[] materials
		{
			get
			{
				if (instanced != self)
				{
					mats = Array.ConvertAll(mats, m => m == null ? null : new Material(m) { name = m.name + " (Instance)" });
					instanced = self;
				}
				return (Material[])mats.Clone();
			}
			set { mats = value == null ? new Material[0] : (Material[])value.Clone(); instanced = self; }
		}

		// World box: the text's extent for a TextMesh, else a unit box, through the transform.
		public Bounds bounds
		{
			get
			{
				Vector3 s = Vector3.one;
				TextMesh text = GetComponent<TextMesh>();
				if (text != null)
				{
					string[] lines = (text.text ?? "").Split('\n');
					int w = 0;
					foreach (string l in lines) w = Math.Max(w, l.Length);
					float lineHeight = (text.fontSize > 0 ? text.fontSize : 13) * 0.1f;
					s = new Vector3(w * lineHeight * 0.5f, lines.Length * lineHeight, 0f);
				}
				Vector3 min = Vector3.one * float.MaxValue, max = Vector3.one * float.MinValue;
				for (int i = 0; i < 8; i++)
				{
					Vector3 p = transform.TransformPoint(new Vector3(s.x * ((i & 1) - 0.5f), s.y * (((i >> 1) & 1) - 0.5f), s.z * (((i >> 2) & 1) - 0.5f)));
					min = new Vector3(Math.Min(min.x, p.x), Math.Min(min.y, p.y), Math.Min(min.z, p.z));
					max = new Vector3(Math.Max(max.x, p.x), Math.Max(max.y, p.y), Math.Max(max.z, p.z));
				}
				return new Bounds((min + max) * 0.5f, max - min);
			}
		}
	}

	public sealed class MeshRenderer : Renderer { }
	public class SkinnedMeshRenderer : Renderer { public Mesh sharedMesh; }
	public sealed class TrailRenderer : Renderer { public float time = 5f; }

	public sealed class Mesh : Object { public Mesh() { } }
	public sealed class MeshFilter : Component { public Mesh sharedMesh; }

	public sealed class TextMesh : Component
	{
		public string text = "";
		public Color color = Color.white;
		public int fontSize;
	}

	public sealed class Shader : Object
	{
		static readonly Dictionary<string, Shader> found = new Dictionary<string, Shader>();
		Shader() { }
		/// <summary>
		/// Always true in this stub, whatever the shader; in Unity it depends on the graphics
		/// hardware.
		/// </summary>
		public bool isSupported { get { return true; } }
		/// <summary>
		/// Any name gives a shader, made on first use and cached by name, so Find never returns
		/// null here, unlike Unity, which gives null for a shader it does not have.
		/// </summary>
		public static Shader Find(string name)
		{
			Shader s;
			if (!found.TryGetValue(name, out s)) found[name] = s = new Shader { name = name };
			return s;
		}
	}

	public class Material : Object
	{
		public Shader shader;
		readonly Dictionary<string, object> values = new Dictionary<string, object>();

		Material() { }
		public Material(Shader shader) { this.shader = shader; }
		public Material(Material source)
		{
			shader = source.shader;
			name = source.name;
			foreach (var kv in source.values) values[kv.Key] = kv.Value;
		}

		T Get<T>(string property) { object v; return values.TryGetValue(property, out v) && v is T ? (T)v : default(T); }

		public Color color { get { return GetColor("_Color"); } set { SetColor("_Color", value); } }
		public Texture mainTexture { get { return GetTexture("_MainTex"); } set { SetTexture("_MainTex", value); } }
		public void SetFloat(string propertyName, float value) { values[propertyName] = value; }
		public void SetColor(string propertyName, Color color) { values[propertyName] = color; }
		public void SetTexture(string propertyName, Texture texture) { values[propertyName] = texture; }
		public void SetVector(string propertyName, Vector4 vector) { values[propertyName] = vector; }
		public Color GetColor(string propertyName) { return Get<Color>(propertyName); }
		public Texture GetTexture(string propertyName) { return Get<Texture>(propertyName); }
	}

	public class Texture : Object
	{
		protected int w, h;
		public virtual int width { get { return w; } }
		public virtual int height { get { return h; } }
	}

	public sealed class Texture2D : Texture
	{
		Color[] pixels;
		// A missing texture's placeholder: a blank 1x1 texture.
		Texture2D() : this(1, 1) { }
		public Texture2D(int width, int height) { w = width; h = height; pixels = new Color[width * height]; }
		public void SetPixel(int x, int y, Color color) { if (x >= 0 && y >= 0 && x < w && y < h) pixels[y * w + x] = color; }
		public void Apply() { }
	}

	public sealed class RenderTexture : Texture { RenderTexture() { w = h = 1; } }

	public sealed class Graphics
	{
		public static void DrawTexture(Rect screenRect, Texture texture, Material mat) { }
		public static void DrawTexture(Rect screenRect, Texture texture, Material mat, int pass) { }
		public static void DrawTexture(Rect screenRect, Texture texture, Rect sourceRect, int leftBorder, int rightBorder, int topBorder, int bottomBorder, Material mat) { }
		public static void Blit(Texture source, RenderTexture dest, Material mat) { }
	}

	public sealed class Gizmos
	{
		public static Color color { get; set; }
		public static Matrix4x4 matrix { get; set; }
		public static void DrawLine(Vector3 from, Vector3 to) { }
		public static void DrawSphere(Vector3 center, float radius) { }
		public static void DrawWireCube(Vector3 center, Vector3 size) { }
		public static void DrawFrustum(Vector3 center, float fov, float maxRange, float minRange, float aspect) { }
	}
}
