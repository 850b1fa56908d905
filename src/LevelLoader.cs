using UnityEngine;
using System.Xml;

// loads a level file into the Voxel object (level, meshes, entities, fog, music), saves it, and records the
// states a level passes through while it is played
public class LevelLoader : MonoBehaviour
{
	public static string levelname = string.Empty;
	public static bool ForceTryLoadCached = false;
	public static bool generateperlin = false;

	XmlDocument recording;

	Voxel voxel { get { return GetComponent<Voxel>(); } }

	void Start()
	{
		string target = Voxel.IsInGameEditor() ? PlayerPrefs.GetString("targetlevel_token", string.Empty)
			: PlayerPrefs.GetString("targetlevel", string.Empty);
		if (target == string.Empty)
			LoadBlank();
		else
			Load(target);
	}

	// the level file: read from the project in the editor, from the game's resources otherwise
	public static XmlDocument LoadXMLDoc(string name)
	{
		XmlDocument xmldoc = new XmlDocument();
		if (Application.isEditor) {
			xmldoc.Load(CacheManager.FilePath_XML(name));
		} else {
			TextAsset textAsset = (TextAsset)Resources.Load("Levels/" + name, typeof(TextAsset));
			xmldoc.LoadXml(textAsset.text);
		}
		return xmldoc;
	}

	public void Load(string name)
	{
		XmlDocument xmldoc = LoadXMLDoc(name);
		levelname = name;
		Clear();
		Apply(Level.Load((XmlElement)xmldoc.GetElementsByTagName("Level")[0], true), null);
		RenderSettings.fogDensity = voxel.level.pcfogdensity > 0 ? voxel.level.pcfogdensity : voxel.level.fogdensity;
		if (voxel.level.musicname != null && voxel.level.musicname != string.Empty)
			RandomTrack.Play(voxel.level.musicname);
	}

	public void LoadBlank()
	{
		Clear();
		Apply(new Level(), "editorinit");
	}

	void Clear()
	{
		if (voxel.level != null)
			voxel.level.DestroyEntities();
		voxel.entitymanager.DestroyAllObjects();
		ResounderCoordinator.OnEntitiesDestroyed();
	}

	// makes level the current one: builds its meshes and spawns its entities in list order
	void Apply(Level level, object param)
	{
		voxel.level = level;
		recording = new XmlDocument();
		recording.AppendChild(recording.CreateElement("recording"));
		GetComponent<VoxelRenderer>().GenerateMesh(level);
		foreach (EntityData data in level.GetEntitiesListCopy_Slow(true, true)) {
			data.constructorparam = param;
			voxel.entitymanager.Spawn(data);
		}
		if (level.frozen)
			voxel.Freeze(false);
	}

	public void Save(string path)
	{
		XmlDocument xmldoc = new XmlDocument();
		xmldoc.AppendChild(voxel.level.Save(xmldoc));
		xmldoc.Save(path);
	}

	public void SaveState(bool record)
	{
		if (record)
			recording.DocumentElement.AppendChild(voxel.level.SaveDynamic(recording));
	}

	public void SaveRecording()
	{
		PlayerPrefs.SetString("recording:" + levelname, recording.OuterXml);
	}
}
