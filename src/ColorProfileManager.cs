/*
 * Keeps one color profile per world and a table of per-world color-generation arguments, both
 * stored as XML under Resources/LevelStructure. Profiles are read lazily on first access to the
 * profiles property, or rebuilt from scratch by Generate, and SetColorProfile then picks the
 * active one for a level. The argument table lives only in the static colorargs field, so
 * GenerateArgs or LoadArgs must run before GenerateArgs(worldname) or SaveArgs use it. Approx
 * snaps a color to the nearest entry of the optional palettecolors array.
 */
using System;
using System.Linq;
using System.Xml.Serialization;
using System.IO;
using UnityEngine;
using Utility;

[Serializable]
public static class ColorProfileManager {
	
	/// <summary>
	/// Lazy accessor: the first read triggers Load, so any caller that touches profiles before
	/// Generate picks up the saved XML.
	/// </summary>
	public static SerializableDictionary<string, ColorProfile> profiles {
		get {
			if (_profiles == null) {
				Load();
			}
			return _profiles;
		}
	}
	
	/// <summary>
	/// Optional palette for Approx; null or empty turns snapping off.
	/// </summary>
	public static Color[] palettecolors;

	/// <summary>
	/// Euclidean distance in RGB space; alpha is ignored.
	/// </summary>
	private static float coldist(Color a, Color b) {
		Vector3 a_vec = new Vector3(a.r, a.g, a.b);
		Vector3 b_vec = new Vector3(b.r, b.g, b.b);
		return Vector3.Distance(a_vec, b_vec);
	}
	
	/// <summary>
	/// Returns the palette color closest to c. For example, with palette red (1,0,0) and blue
	/// (0,0,1) and c = (0.8,0.1,0.3), the distance to red is about 0.37 and to blue about 1.07, so
	/// red is returned. OrderBy is stable, so on a tie the earlier palette entry wins.
	/// </summary>
	public static Color Approx(Color c) {
		if (palettecolors != null && palettecolors.Length > 0) {
			return
					palettecolors
					.OrderBy(o=>coldist(c, o))
					.First();
		} else {
			return c;
		}
	}
	
	static SerializableDictionary<string, ColorProfile> _profiles;
	public static ColorProfile colorprofile;
	
	public static void SetColorProfile (string worldname)
	{
		// Level names are mapped to their world first, so every level of a world shares one
		// profile.
		worldname = LevelAccessManager.Get().GetAssociatedWorld(worldname);
		if (profiles == null) {
			Load();
		}
		if (!profiles.ContainsKey(worldname)) {
			// Worlds with no stored profile fall back to the "Larva" profile.
			worldname = "Larva";
		}
		colorprofile = profiles[worldname];
	}
	

	
	
	/// <summary>
	/// Saturation, brightness and hue shifts for one named color slot; the parameterless
	/// constructor lets XmlSerializer create instances.
	/// </summary>
	[Serializable]
	public class GetColorArgs {
		public GetColorArgs() {
		}
		public GetColorArgs(float _saturation, float _brightness, float _hueoffset, float _globalhueoffset) {
			saturation = _saturation;
			brightness = _brightness;
			hueoffset = _hueoffset;
			globalhueoffset = _globalhueoffset;
		}
		public float saturation;
		public float brightness;
		public float hueoffset;
		public float globalhueoffset;
	}
	/// <summary>
	/// World name to (color slot name to arguments).
	/// </summary>
	public static SerializableDictionary<string, SerializableDictionary<string, GetColorArgs>> colorargs;
	
	
	
	/// <summary>
	/// Resets one world to the defaults; colorargs must already exist.
	/// </summary>
	public static void GenerateArgs(string worldname) {
		colorargs[worldname] = DefaultColorProfileArgs();
	}
	
	/// <summary>
	/// Replaces the whole table with fresh defaults for every world known to LevelAccessManager,
	/// dropping any loaded values.
	/// </summary>
	public static void GenerateArgs()
	{
		colorargs = new SerializableDictionary<string, SerializableDictionary<string, GetColorArgs>>();
		
		LevelAccessManager worldmanager = LevelAccessManager.Get();
		
		foreach (string s in worldmanager.Worlds.Keys) {
			colorargs.Add(s, DefaultColorProfileArgs());
		}
	}
	public static void Generate()
	{
		// Assigning the backing field first means the profiles getter below sees a non-null
		// dictionary and does not call Load.
		_profiles = new SerializableDictionary<string, ColorProfile>();
		
		LevelAccessManager worldmanager = LevelAccessManager.Get();
		
		foreach (string s in worldmanager.Worlds.Keys) {
			profiles[s] = ColorProfile.GenerateColorProfile(s);
		}
		
	}
	
	/// <summary>
	/// Writes through the profiles getter, so if nothing was generated or loaded yet the file is
	/// first read and then written back.
	/// </summary>
	public static void Save() {
		XmlSerializer serializer = new XmlSerializer(typeof(SerializableDictionary<string, ColorProfile>));
		StreamWriter writer = new StreamWriter("Assets/Resources/LevelStructure/colorscheme.txt");
		serializer.Serialize(writer, ColorProfileManager.profiles);
		writer.Close();
	}
	public static void Load() {
		// In the editor the XML is read straight from the project folder; in a player build it
		// comes from the Resources TextAsset, whose path omits the extension.
		if (Application.isEditor) {
			string path = "Assets/Resources/LevelStructure/colorscheme.txt";
			XmlSerializer serializer = new XmlSerializer(typeof(SerializableDictionary<string, ColorProfile>));
		    FileStream fileStream = new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.Read);
		    _profiles = (SerializableDictionary<string, ColorProfile>)serializer.Deserialize(fileStream);
		    fileStream.Close();
		} else {
			string path = "LevelStructure/colorscheme";
			XmlSerializer serializer = new XmlSerializer(typeof(SerializableDictionary<string, ColorProfile>));
			TextAsset asset = (TextAsset)Resources.Load(path);
			StringReader stream = new StringReader(asset.text);
			_profiles = (SerializableDictionary<string, ColorProfile>)serializer.Deserialize(stream);
		}
	}
	
	
	
	
	
	public static void SaveArgs() {
		XmlSerializer serializer = new XmlSerializer(typeof(SerializableDictionary<string, SerializableDictionary<string, GetColorArgs>>));
		StreamWriter writer = new StreamWriter("Assets/Resources/LevelStructure/profileargs.txt");
		serializer.Serialize(writer, ColorProfileManager.colorargs);
		writer.Close();
	}
	public static void LoadArgs() {
		// Player builds leave colorargs untouched.
		if (!Application.isEditor) {
			return;
		}
	    string path = "Assets/Resources/LevelStructure/profileargs.txt";
		XmlSerializer serializer = new XmlSerializer(typeof(SerializableDictionary<string, SerializableDictionary<string, GetColorArgs>>));
	    FileStream fileStream = new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.Read);
	    ColorProfileManager.colorargs = (SerializableDictionary<string, SerializableDictionary<string, GetColorArgs>>)serializer.Deserialize(fileStream);
	    fileStream.Close();
	}
	
	/// <summary>
	/// Builds a new dictionary on each call, so worlds never share argument instances. "level" is
	/// the only slot given a global hue offset (0.5).
	/// </summary>
	public static SerializableDictionary<string, GetColorArgs> DefaultColorProfileArgs()
	{
		SerializableDictionary<string, GetColorArgs> args = new SerializableDictionary<string, GetColorArgs>();
		
		args["globe"] = new GetColorArgs(0.9f, 0.7f, 0, 0);
		args["skybox_tint"] = new GetColorArgs(0.9f, 0.9f, 0, 0);
		args["skybox_frozentint"] = new GetColorArgs(0.9f, 0.7f, 0 , 0);
		args["fog"] = new GetColorArgs(0.9f, 0.7f, 0 , 0);
		args["ambientlight"] = new GetColorArgs(0.9f, 0.1f, 0 , 0);
		args["wall_color"] = new GetColorArgs(0.9f, 0.3f, 0.5f, 0);
		args["wall_color_glass"] = new GetColorArgs(0.9f, 0.3f, 0.5f, 0);
		args["ball"] = new GetColorArgs(0.95f, 0.25f, 0, 0);
		args["whale"] = new GetColorArgs(0.95f, 0.5f, 0.25f, 0);
		args["ballslot"] = new GetColorArgs(0.9f, 0.1f, 0, 0);
		args["level"] = new GetColorArgs(0.8f, 0.7f, 0, 0.5f);
		
		args["worldskyboxcolor"] = new GetColorArgs(0.9f, 0.9f, 0, 0);
		
		return args;
	}
}
