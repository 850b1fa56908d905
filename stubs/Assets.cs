// Stand-in for Unity's asset and data classes (Mesh, MeshFilter, Renderer, Material, Texture2D, TextMesh,
// LineRenderer, audio, Animation, TextAsset) and for Resources, PlayerPrefs and RenderSettings.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace UnityEngine
{
	public sealed class Mesh : Object
	{
		public Vector3[] vertices = new Vector3[0], normals = new Vector3[0];
		public Vector2[] uv = new Vector2[0];
		public Vector4[] tangents = new Vector4[0];
		public Color[] colors = new Color[0];
		public int[] triangles = new int[0];
		Vector3[] extentof;
		Vector3 min, max;

		public Bounds bounds {
			get {
				Vector3 lo, hi;
				Extent(out lo, out hi);
				return new Bounds((lo + hi) * 0.5f, hi - lo);
			}
		}

		// the box around the vertices, kept until the vertex array is replaced
		internal void Extent(out Vector3 lo, out Vector3 hi)
		{
			if (!ReferenceEquals(extentof, vertices)) {
				extentof = vertices;
				min = max = vertices.Length > 0 ? vertices[0] : Vector3.zero;
				foreach (Vector3 v in vertices) {
					min = new Vector3(Math.Min(min.x, v.x), Math.Min(min.y, v.y), Math.Min(min.z, v.z));
					max = new Vector3(Math.Max(max.x, v.x), Math.Max(max.y, v.y), Math.Max(max.z, v.z));
				}
			}
			lo = min;
			hi = max;
		}

		public void RecalculateBounds() { extentof = null; }

		public void RecalculateNormals()
		{
			Vector3[] n = new Vector3[vertices.Length];
			for (int i = 0; i + 2 < triangles.Length; i += 3) {
				int a = triangles[i], b = triangles[i + 1], c = triangles[i + 2];
				Vector3 f = Vector3.Cross(vertices[b] - vertices[a], vertices[c] - vertices[a]).normalized;
				n[a] += f;
				n[b] += f;
				n[c] += f;
			}
			for (int i = 0; i < n.Length; i++)
				n[i] = n[i].normalized;
			normals = n;
		}

		public void Clear()
		{
			vertices = new Vector3[0];
			normals = new Vector3[0];
			uv = new Vector2[0];
			tangents = new Vector4[0];
			colors = new Color[0];
			triangles = new int[0];
		}

		public void Optimize() {}
	}

	public sealed class MeshFilter : Component
	{
		public Mesh sharedMesh;
		public Mesh mesh {
			// Returns the shared mesh itself and makes a new one only when none is set. Unity's
			// mesh getter instead gives the filter its own duplicate of a shared mesh on first
			// access.
			get { return sharedMesh == null ? sharedMesh = new Mesh() : sharedMesh; }
			set { sharedMesh = value; }
		}
	}

	public class Renderer : Component
	{
		public bool enabled = true;
		Material[] mats = new Material[0];
		internal bool own; // mats holds this renderer's own copies

		public Material sharedMaterial {
			get { return mats.Length > 0 ? mats[0] : null; }
			set {
				if (mats.Length == 0)
					mats = new Material[1];
				mats[0] = value;
				own = false;
			}
		}
		public Material[] sharedMaterials {
			get { return (Material[])mats.Clone(); }
			set {
				mats = (Material[])value.Clone();
				own = false;
			}
		}

		// this renderer's own copies of the shared materials, made on first use
		public Material material {
			get { return materials[0]; }
			set { materials[0] = value; }
		}
		public Material[] materials {
			get {
				if (!own) {
					own = true;
					if (mats.Length == 0)
						mats = new Material[] { new Material() };
					for (int i = 0; i < mats.Length; i++)
						if (mats[i] != null)
							mats[i] = new Material(mats[i]) { name = mats[i].name + " (Instance)" };
				}
				return mats;
			}
		}
	}

	public class MeshRenderer : Renderer {}

	public class Material : Object
	{
		Dictionary<string, Color> colors = new Dictionary<string, Color>();
		Dictionary<string, float> floats = new Dictionary<string, float>();
		public Texture mainTexture;

		public Material() {}
		public Material(Material source)
		{
			name = source.name;
			colors = new Dictionary<string, Color>(source.colors);
			floats = new Dictionary<string, float>(source.floats);
			mainTexture = source.mainTexture;
		}

		public Color color { get { return GetColor("_Color"); } set { SetColor("_Color", value); } }

		public Color GetColor(string propertyName)
		{
			Color c;
			return colors.TryGetValue(propertyName, out c) ? c : propertyName == "_Color" ? Color.white : Color.clear;
		}
		public void SetColor(string propertyName, Color color) { colors[propertyName] = color; }
		public void SetFloat(string propertyName, float value) { floats[propertyName] = value; }
	}

	public class Texture : Object
	{
		public int width { get; protected set; }
		public int height { get; protected set; }
	}

	public enum TextureFormat { RGB24, DXT1 }

	public class Texture2D : Texture
	{
		Color[] pixels;
		public TextureFormat format { get; private set; }

		public Texture2D(int width, int height, TextureFormat format, bool mipmap)
		{
			// The mipmap argument is ignored; Unity builds a mip chain when it is true.
			this.width = width;
			this.height = height;
			this.format = format;
		}

		/// <summary>
		/// Leaves the pixels unchanged, while Unity copies them from the active render target.
		/// </summary>
		public void ReadPixels(Rect source, int destX, int destY, bool recalculateMipMaps) {}
		public void Apply() {}

		// row by row from the bottom; the array is made on first use
		public Color[] GetPixels() { return (Color[])(pixels ?? (pixels = new Color[width * height])).Clone(); }
		public void SetPixels(Color[] colors) { pixels = (Color[])colors.Clone(); }
	}

	public class TextMesh : Component
	{
		public string text = "";
	}

	public class LineRenderer : Renderer
	{
		Vector3[] positions = new Vector3[0];
		public void SetVertexCount(int count) { Array.Resize(ref positions, count); }
		public void SetPosition(int index, Vector3 position) { positions[index] = position; }
	}

	public class AudioClip : Object {}

	public class AudioSource : Behaviour
	{
		public AudioClip clip;
		public float volume = 1f, pitch = 1f;
		public bool loop;

		public void Play()
		{
			// Only prints the clip name, and only when volume is above zero, and it ignores pitch
			// and loop. Unity starts playback whatever the volume and applies both.
			if (clip != null && volume > 0)
				EngineHost.Output("music: " + clip.name);
		}
		public void Stop() {}
		public void PlayOneShot(AudioClip clip, float volumeScale)
		{
			if (clip != null && volume * volumeScale > 0)
				EngineHost.Output("sound: " + clip.name);
		}
	}

	// one clip of clipLength seconds; when it ends, endEvent is sent to the object (Unity's animation event)
	public class Animation : Behaviour
	{
		public float clipLength;
		public string endEvent;
		bool playing;
		float elapsed;

		public void Play()
		{
			playing = true;
			elapsed = 0;
		}
		public void Stop() { playing = false; }

		internal void Advance()
		{
			if (!playing)
				return;
			elapsed += Time.deltaTime;
			if (elapsed >= clipLength - 1e-5f) {
				playing = false;
				if (!string.IsNullOrEmpty(endEvent))
					gameObject.SendMessage(endEvent);
			}
		}
	}

	public class TextAsset : Object
	{
		public string text { get; private set; }
		public TextAsset(string text) { this.text = text; }
	}

	public static class Resources
	{
		public static string Root = "Assets/Resources";
		static readonly Dictionary<string, Object> assets = new Dictionary<string, Object>();

		// a GameObject registered here is a prefab: out of the scene, no life cycle
		public static void Register(string path, Object asset)
		{
			if (asset is GameObject)
				EngineHost.MakeAsset((GameObject)asset);
			asset.isAsset = true;
			assets[path] = asset;
		}

		internal static void Clear() { assets.Clear(); }

		public static Object Load(string path) { return Load(path, typeof(Object)); }

		// a registered asset of that type, else a TextAsset from <Root>/<path>.txt
		public static Object Load(string path, Type systemTypeInstance)
		{
			Object asset;
			if (assets.TryGetValue(path, out asset) && systemTypeInstance.IsInstanceOfType(asset))
				return asset;
			string file = Path.Combine(Root, path + ".txt");
			return systemTypeInstance.IsAssignableFrom(typeof(TextAsset)) && File.Exists(file) ? Text(file) : null;
		}

		public static Object[] LoadAll(string path, Type systemTypeInstance)
		{
			var list = new List<Object>();
			string dir = Path.Combine(Root, path);
			if (systemTypeInstance.IsAssignableFrom(typeof(TextAsset)) && Directory.Exists(dir)) {
				string[] files = Directory.GetFiles(dir, "*.txt");
				Array.Sort(files, StringComparer.Ordinal);
				foreach (string f in files)
					list.Add(Text(f));
			}
			return list.ToArray();
		}

		static TextAsset Text(string file) { return new TextAsset(File.ReadAllText(file)) { name = Path.GetFileNameWithoutExtension(file) }; }
	}

	// in memory, or kept in FilePath as "key<TAB>type<TAB>value" lines, rewritten after every change
	public static class PlayerPrefs
	{
		static readonly Dictionary<string, KeyValuePair<string, string>> prefs = new Dictionary<string, KeyValuePair<string, string>>();
		static string file;

		public static string FilePath {
			get { return file; }
			set {
				file = value;
				prefs.Clear();
				if (file != null && File.Exists(file))
					foreach (string line in File.ReadAllLines(file)) {
						string[] parts = line.Split('\t');
						if (parts.Length == 3)
							prefs[Unescape(parts[0])] = new KeyValuePair<string, string>(parts[1], Unescape(parts[2]));
					}
			}
		}

		public static IReadOnlyDictionary<string, string> Entries {
			get {
				var view = new SortedDictionary<string, string>(StringComparer.Ordinal);
				foreach (var kv in prefs)
					view[kv.Key] = kv.Value.Value;
				return view;
			}
		}

		public static int GetInt(string key, int defaultValue = 0)
		{
			KeyValuePair<string, string> p;
			return prefs.TryGetValue(key, out p) && p.Key == "int" ? int.Parse(p.Value) : defaultValue;
		}
		public static void SetInt(string key, int value) { Set(key, "int", value.ToString()); }

		public static string GetString(string key, string defaultValue = "")
		{
			KeyValuePair<string, string> p;
			return prefs.TryGetValue(key, out p) && p.Key == "string" ? p.Value : defaultValue;
		}
		public static void SetString(string key, string value) { Set(key, "string", value); }

		public static bool HasKey(string key) { return prefs.ContainsKey(key); }

		public static void DeleteKey(string key)
		{
			prefs.Remove(key);
			Write();
		}

		internal static void Clear()
		{
			file = null;
			prefs.Clear();
		}

		static void Set(string key, string type, string value)
		{
			prefs[key] = new KeyValuePair<string, string>(type, value);
			Write();
		}

		static void Write()
		{
			if (file == null)
				return;
			var lines = new List<string>();
			foreach (var kv in Entries)
				lines.Add(Escape(kv.Key) + "\t" + prefs[kv.Key].Key + "\t" + Escape(kv.Value));
			File.WriteAllLines(file, lines);
		}

		static string Escape(string s) { return s.Replace("\\", "\\\\").Replace("\t", "\\t").Replace("\n", "\\n").Replace("\r", "\\r"); }

		static string Unescape(string s)
		{
			var b = new StringBuilder();
			for (int i = 0; i < s.Length; i++) {
				char c = s[i];
				if (c == '\\' && i + 1 < s.Length) {
					c = s[++i];
					c = c == 't' ? '\t' : c == 'n' ? '\n' : c == 'r' ? '\r' : c;
				}
				b.Append(c);
			}
			return b.ToString();
		}
	}

	public static class RenderSettings
	{
		public static bool fog;
		public static Color fogColor = Color.gray, ambientLight = Color.black;
		public static float fogDensity = 0.01f;
		public static Material skybox = new Material();

		internal static void Clear()
		{
			fog = false;
			fogColor = Color.gray;
			ambientLight = Color.black;
			fogDensity = 0.01f;
			skybox = new Material();
		}
	}
}
