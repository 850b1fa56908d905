// The host's scene table: for each scene the game loads, the objects its scripts look up, and the prefabs,
// placeholder meshes, materials and clips that the scripts load from Resources. Meshes, materials,
// textures and clips are blank placeholders.
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using UnityEngine;

public static partial class Scenes
{
	/// <summary>
	/// Build looks scenes up by name here. MainScene and EditorScene share LevelScene, and the flag
	/// adds the editor's parts. A name missing from the table logs an error and builds nothing.
	/// </summary>
	static readonly Dictionary<string, Action> table = new Dictionary<string, Action> {
		{ "MainScene", () => LevelScene(false) },
		{ "EditorScene", EditorScene },
		{ "Intro", Intro },
		{ "TitleScene", TitleScene },
		{ "TitleScene_NewGameConfirm", TitleScene_NewGameConfirm },
		{ "TitleScene_Demo", TitleScene_Demo },
		{ "Credit", Credit },
		{ "Universe", Universe },
		{ "Universe_LevelSelect", Universe_LevelSelect },
		{ "Ending2_Demo", Ending2_Demo },
	};

	// registers the assets and the scene builder; call once a run, after EngineHost.Reset in tests
	public static void Setup()
	{
		// Every concrete EntityController subclass in the game's assembly gets a prefab at
		// "Prefabs/" + its type name, the path EntityManager.Spawn loads by data.type.Name, so a
		// new controller type needs no entry here.
		foreach (Type t in typeof(EntityController).Assembly.GetTypes())
			if (typeof(EntityController).IsAssignableFrom(t) && !t.IsAbstract)
				Resources.Register("Prefabs/" + t.Name, EntityPrefab(t));
		// The ice blocks are not EntityController types, so the scan above misses them and they
		// are registered by hand.
		Resources.Register("Prefabs/IceBlock", Obj("IceBlock", null, typeof(MeshFilter), typeof(MeshRenderer)));
		Resources.Register("Prefabs/IceBlock_Bucket", Obj("IceBlock_Bucket", null, typeof(MeshFilter), typeof(MeshRenderer)));
		MenuPrefabs();
		// the level caches a built game reads: a blank collision mesh per level
		string levels = Path.Combine(Resources.Root, "Levels");
		// This runs only when a Levels folder exists under Resources.Root. Each *.txt file there
		// registers a blank Mesh under the path CacheManager gives for its name without the
		// extension, so a file foo.txt gives the key FilePath_Collision_ResPath("foo").
		if (Directory.Exists(levels))
			foreach (string f in Directory.GetFiles(levels, "*.txt"))
				Resources.Register(CacheManager.FilePath_Collision_ResPath(Path.GetFileNameWithoutExtension(f)), new Mesh());
		// The builder is set last, after every prefab is registered; Main calls Setup before
		// EngineHost.LoadScene.
		EngineHost.SceneBuilder = Build;
	}

	static void Build(string name)
	{
		Action build;
		if (!table.TryGetValue(name, out build)) {
			Debug.LogError("scene " + name + " is not in the host's scene table");
			return;
		}
		// The managers are made only while no SoundEffectManager exists, so scenes loaded one
		// after another don't duplicate them. They are made before the scene's own objects.
		if (UnityEngine.Object.FindObjectOfType(typeof(SoundEffectManager)) == null)
			Managers();
		build();
	}

	/// <summary>
	/// The components go straight to the GameObject constructor. A child's local position is reset
	/// to zero, so it sits at its parent's origin until a caller moves it.
	/// </summary>
	public static GameObject Obj(string name, GameObject parent, params Type[] components)
	{
		GameObject go = new GameObject(name, components);
		if (parent != null) {
			go.transform.parent = parent.transform;
			go.transform.localPosition = Vector3.zero;
		}
		return go;
	}

	static Material Mat(string name)
	{
		return new Material { name = name };
	}

	static AudioClip Clip(string name)
	{
		return new AudioClip { name = name };
	}

	// sets every field of type T that is still null on the component, naming the placeholder after the field
	static void Fill<T>(Component c, Func<string, T> make) where T : class
	{
		// Only public instance fields whose type is exactly T and whose value is null are set.
		// Fields already set are kept. The prefix is stripped from the name, so a field
		// sound_freeze gets a clip named "freeze".
		foreach (FieldInfo f in c.GetType().GetFields(BindingFlags.Public | BindingFlags.Instance))
			if (f.FieldType == typeof(T) && f.GetValue(c) == null)
				f.SetValue(c, make(f.Name.Replace("sound_", "")));
	}

	static GameObject Text(string name, GameObject parent, string text)
	{
		GameObject go = Obj(name, parent, typeof(TextMesh), typeof(MeshRenderer));
		go.GetComponent<TextMesh>().text = text;
		return go;
	}

	/// <summary>
	/// Stores a clip length and the name of the event at the clip's end on a new Animation.
	/// LevelScene passes null for its fail texts.
	/// </summary>
	static GameObject Animated(GameObject go, float length, string endEvent)
	{
		Animation a = go.AddComponent<Animation>();
		a.clipLength = length;
		a.endEvent = endEvent;
		return go;
	}

	// SoundEffectManager and RandomTrack live in Intro and are kept across scenes; a run that starts
	// elsewhere gets them here
	static void Managers()
	{
		// SoundEffectManager's empty clip fields get named placeholders, and RandomTrack gets
		// three named tracks.
		Fill<AudioClip>(Obj("SoundEffectManager", null, typeof(SoundEffectManager)).GetComponent<SoundEffectManager>(), Clip);
		Obj("RandomTrack", null, typeof(RandomTrack)).GetComponent<RandomTrack>().tracks =
			new AudioClip[] { Clip("larva"), Clip("drift"), Clip("frost") };
	}

	static GameObject EntityPrefab(Type t)
	{
		GameObject go = Obj(t.Name, null, typeof(MeshFilter), typeof(MeshRenderer), typeof(BoxCollider), typeof(Entity));
		// Player goes on layer 9 and every other entity on layer 14. Each prefab has two
		// materials, the type name and the type name with "_shade".
		go.layer = t == typeof(Player) ? 9 : 14;
		go.renderer.sharedMaterials = new Material[] { Mat(t.Name), Mat(t.Name + "_shade") };
		// a box that fits the entity: a cell of volume, a whole face, or one cell of a face
		go.GetComponent<BoxCollider>().size = Entity.VolumeOccupying(t) ? new Vector3(0.9f, 0.9f, 0.9f)
			: Entity.OccupiesWholeFace(t) ? new Vector3(0.9f, 0.05f, 0.9f) : new Vector3(0.25f, 0.05f, 0.25f);
		// Whale gets two child meshes, Resounder a "Blippy" child and CanvasPiece a "Canvas"
		// child. Other types get no children.
		if (t == typeof(Whale)) {
			Obj("WhaleMeshes", go, typeof(MeshFilter), typeof(MeshRenderer));
			Obj("WhaleMeshes_Collar", go, typeof(MeshFilter), typeof(MeshRenderer));
		} else if (t == typeof(Resounder) || t == typeof(CanvasPiece))
			Obj(t == typeof(Resounder) ? "Blippy" : "Canvas", go, typeof(MeshFilter), typeof(MeshRenderer));
		return go;
	}

	// MainScene, and EditorScene with the in-game editor
	static void LevelScene(bool ingameeditor)
	{
		// All level components share one object because EntityManager and LevelLoader reach Voxel
		// through GetComponent.
		GameObject voxelobj = Obj("Voxel", null, typeof(MeshFilter), typeof(MeshRenderer), typeof(MeshCollider), typeof(Voxel),
			typeof(EntityManager), typeof(VoxelRenderer), typeof(LevelLoader), typeof(VoxelEditor), typeof(MysticNumberCalculator));
		voxelobj.layer = 8;
		Voxel voxel = voxelobj.GetComponent<Voxel>();
		Fill<Material>(voxelobj.GetComponent<VoxelRenderer>(), Mat);
		voxelobj.GetComponent<VoxelRenderer>().tiles = new Texture2D(4, 4, TextureFormat.RGB24, false);
		voxelobj.GetComponent<MysticNumberCalculator>().voxel = voxel;

		// The camera starts at (0, 5, -10) and orbits the Voxel object.
		GameObject cam = Obj("Main Camera", null, typeof(Camera), typeof(MouseOrbit));
		cam.tag = "MainCamera";
		cam.transform.position = new Vector3(0, 5, -10);
		MouseOrbit orbit = cam.GetComponent<MouseOrbit>();
		orbit.target = voxelobj.transform;
		orbit.voxel = voxel;
		// An empty holder under the camera carries two inactive animated texts. Voxel gets the
		// holder, not the texts.
		GameObject fail = Obj("LevelFailText_Game", cam, new Type[0]);
		Animated(Text("LevelFailText", fail, "level failed"), 2, null).active = false;
		Animated(Text("LevelFailHint", fail, "press escape"), 2, null).active = false;
		voxel.LevelFailText_Game = fail;

		// The completion text starts inactive. After its 1.5 clip it raises
		// LevelCompletedCallback.
		GameObject complete = Animated(Text("LevelCompleteText_Game", null, "level complete"), 1.5f, "LevelCompletedCallback");
		complete.AddComponent<LevelComplete_InGame>();
		complete.active = false;
		voxel.LevelCompleteText_Game = complete;

		Text("helptext", null, "").renderer.enabled = false;
		Obj("Entities_Static", null, new Type[0]);
		OrbitCenter center = Obj("OrbitCenter", null, typeof(OrbitCenter)).GetComponent<OrbitCenter>();
		Rail0Target rail0 = Obj("Rail0Target", null, typeof(Rail0Target)).GetComponent<Rail0Target>();
		Rail1Target rail1 = Obj("Rail1Target", null, typeof(Rail1Target)).GetComponent<Rail1Target>();
		// The orbit centre and both rail targets share the one Voxel. Only rail0 points at the
		// other rail.
		center.voxel = rail0.voxel = rail1.voxel = voxel;
		rail0.other = rail1;
		Text("SetLevelNameText", null, "").AddComponent<SetLevelNameText>();

		VoxelEditor editor = voxelobj.GetComponent<VoxelEditor>();
		editor.selectionsphere = Obj("selectionsphere", null, typeof(MeshFilter), typeof(MeshRenderer));
		editor.levelnametext = Text("levelnametext", null, "");
		// The button arrays are sized by enum name counts: VoxelEditor's non-public nested
		// EditMode, found by reflection, and CameraConfig.CameraMode. paintbuttons has four slots.
		// Every slot is left null.
		editor.editorbuttons = new Texture[Enum.GetNames(editor.GetType().GetNestedType("EditMode", BindingFlags.NonPublic)).Length];
		editor.camerabuttons = new Texture[Enum.GetNames(typeof(CameraConfig.CameraMode)).Length];
		editor.paintbuttons = new Texture[4];
		editor.fogcorrespondance = (TextAsset)Resources.Load("LevelStructure/fogcorrespondance", typeof(TextAsset));

		// EditorScene adds EscToLeaveEditor itself instead of this object.
		if (!ingameeditor)
			Obj("EscToLeaveLevel", null, typeof(EscToLeaveLevel));
		Obj("FadeAndLoadLevel", null, typeof(FadeAndLoadLevel)).GetComponent<FadeAndLoadLevel>().defaultTex = new Texture2D(4, 4, TextureFormat.RGB24, false);
	}
}
