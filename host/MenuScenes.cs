// The host's menu and map scenes: the game's start, the title menus, the credits, the universe of
// world orbs, a world's level orbs and the ending.
using System;
using UnityEngine;

public static partial class Scenes
{
	// the orb prefabs (a world orb on layer 15, a level orb with LevelOrb), the graph's line and the
	// ending's constellation piece; Setup calls this
	static void MenuPrefabs()
	{
		Resources.Register("Orbs/World", Orb("WorldOrb", false));
		Resources.Register("Orbs/Level", Orb("LevelOrb", true));
		Resources.Register("Orbs/Line", Obj("Line", null, typeof(LineRenderer)));
		Resources.Register("Orbs/Star", Obj("Star", null, typeof(MeshFilter), typeof(MeshRenderer)));
	}

	static GameObject Orb(string name, bool level)
	{
		GameObject orb = Obj(name, null, typeof(MeshFilter), typeof(MeshRenderer), typeof(SphereCollider), typeof(MetaData));
		foreach (string part in new string[] { "Beams", "OutlineSphere", "Sphere", "CompletedSphere", "GlobeContents" })
			Obj(part, orb, typeof(MeshFilter), typeof(MeshRenderer));
		orb.transform.Find("OutlineSphere").localScale = Vector3.zero;
		if (level)
			orb.AddComponent<LevelOrb>();
		else
			orb.layer = 15;
		return orb;
	}

	static GameObject Prefab(string path)
	{
		return (GameObject)Resources.Load(path, typeof(GameObject));
	}

	// the main camera at (0, 0, -10) looking at the origin, and the fade every scene has
	static GameObject Cam(params Type[] components)
	{
		Obj("FadeAndLoadLevel", null, typeof(FadeAndLoadLevel)).GetComponent<FadeAndLoadLevel>().defaultTex = new Texture2D(4, 4, TextureFormat.RGB24, false);
		GameObject cam = Obj("Main Camera", null, components);
		cam.AddComponent<Camera>();
		cam.tag = "MainCamera";
		cam.transform.position = new Vector3(0, 0, -10);
		return cam;
	}

	// a menu's option texts, children of the menu, tagged text
	static GameObject[] Options(GameObject menu, params string[] labels)
	{
		GameObject[] options = new GameObject[labels.Length];
		for (int i = 0; i < labels.Length; i++) {
			options[i] = Text(labels[i], menu, labels[i]);
			options[i].tag = "text";
			options[i].renderer.material.color = Color.gray;
			options[i].transform.localPosition = new Vector3(0, -i, 0);
		}
		return options;
	}

	// the centre of an orb map: GraphPhysics with its containers and lines; the camera orbits it
	static GameObject Graph(string name, float radius, params Type[] components)
	{
		GameObject centre = Obj(name, null, components);
		GraphPhysics gp = centre.GetComponent<GraphPhysics>();
		gp.vertexcontainer = Obj("Vertices", centre, new Type[0]);
		gp.edgecontainer = Obj("Edges", centre, new Type[0]);
		gp.lineprefab = gp.lockedlineprefab = Prefab("Orbs/Line");
		gp.radius = radius;
		return centre;
	}

	// the camera with MouseOrbitVanilla (internal to the game) around the centre, the title text
	// that UniverseSelector fills, and a help text
	static GameObject OrbitCam(GameObject centre, string help)
	{
		Type type = typeof(UniverseCreator).Assembly.GetType("MouseOrbitVanilla");
		GameObject cam = Cam(type);
		type.GetField("target").SetValue(cam.GetComponent(type), centre.transform);
		GameObject title = Text("TitleText", cam, "");
		title.transform.localPosition = new Vector3(0, 3, 8);
		centre.GetComponent<UniverseSelector>().titletext = title.GetComponent<TextMesh>();
		Text("HelpText", cam, help).transform.localPosition = new Vector3(0, -3, 8);
		return cam;
	}

	static void Intro()
	{
		Obj("IntroScript", null, typeof(IntroScript));
		Text("Text", null, "a cube puzzle");
		Cam();
	}

	static void TitleScene()
	{
		Cam(typeof(HideCursor));
		GameObject title = Text("Title", null, "cube puzzle");
		title.tag = "text";
		title.AddComponent<FadeIn>();
		title.transform.position = new Vector3(0, 2, 0);
		Obj("FadePlane", null, typeof(MeshFilter), typeof(MeshRenderer)).renderer.material.color = Color.clear;

		TitleMenu menu = Obj("TitleMenu", null, typeof(TitleMenu)).GetComponent<TitleMenu>();
		menu.options = Options(menu.gameObject, "continue", "new game", "options", "credits", "quit");
		Obj("EscToQuit", menu.gameObject, typeof(EscToQuit)); // hidden with the title menu while the options show
		TitleOptionsMenu sub = Obj("TitleOptionsMenu", null, typeof(TitleOptionsMenu)).GetComponent<TitleOptionsMenu>();
		sub.options = Options(sub.gameObject, "music vol", "sfx vol", "movement speed", "back");
		sub.gameObject.SetActiveRecursively(false);
		menu.optionsobject = sub;
		sub.titlemenuobject = menu;
		menu.SelectedColor = sub.SelectedColor = Color.white;
		menu.DeselectedColor = sub.DeselectedColor = Color.gray;
	}

	static void TitleScene_NewGameConfirm()
	{
		Cam();
		Text("Question", null, "start a new game? your progress will be lost");
		ConfirmMenu menu = Obj("ConfirmMenu", null, typeof(ConfirmMenu)).GetComponent<ConfirmMenu>();
		menu.options = Options(menu.gameObject, "yes", "no");
		menu.SelectedColor = Color.white;
		menu.DeselectedColor = Color.gray;
	}

	static void TitleScene_Demo()
	{
		Cam();
		Text("Title", null, "cube puzzle");
		Text("PressAction", null, "press action").AddComponent<TitleScript>();
	}

	static void Credit()
	{
		Cam();
		Text("Credits", null, "credits");
		Obj("EscToLeave", null, typeof(EscToLeave));
	}

	static void Universe()
	{
		GameObject centre = Graph("Universe", 2, typeof(UniverseCreator), typeof(UniverseSelector));
		centre.GetComponent<UniverseCreator>().WorldPrefab = Prefab("Orbs/World");
		OrbitCam(centre, "arrows: turn, action: enter the world, escape: title");
		Obj("EscToLeave", null, typeof(EscToLeave));
	}

	// UniverseSelector zooms the camera out of the level orb when a level is left
	static void Universe_LevelSelect()
	{
		GameObject centre = Graph("World", 4, typeof(WorldCreator), typeof(OrbSystemData), typeof(UniverseSelector));
		centre.GetComponent<WorldCreator>().WorldPrefab = Prefab("Orbs/Level");
		GameObject cam = OrbitCam(centre, "arrows: turn, action: play the level, escape: back");
		GameObject done = Animated(Text("WorldCompleteText_Game", cam, "world complete"), 2, "WorldCompletedCallback");
		done.AddComponent<LevelComplete_InGame>();
		done.active = false;
		Obj("EscToReturn", null, typeof(EscToLeave));
	}

	static void Ending2_Demo()
	{
		Cam();
		Animated(Obj("EndingPlane", null, typeof(MeshFilter), typeof(MeshRenderer), typeof(EndingPlane)), 3, "BackToTitle");
		Obj("EscToLeaveEnding", null, typeof(EscToLeaveEnding)).GetComponent<EscToLeaveEnding>().AllowSpace = true;
		CopyToConstellations copy = Obj("CopyToConstellations", null, typeof(CopyToConstellations)).GetComponent<CopyToConstellations>();
		copy.constellations = Obj("Constellations", null, new Type[0]);
		for (int i = 0; i < 3; i++)
			Obj("Constellation" + i, copy.constellations, new Type[0]).transform.localPosition = new Vector3(i * 2 - 2, 1, 0);
		copy.tocopy = Prefab("Orbs/Star");
		// played from the start, as Unity plays an animation automatically; its end event removes it
		Animated(Text("ThanksText", null, "thanks for playing"), 4, "DestroyObject").AddComponent<DestroyHook>().GetComponent<Animation>().Play();
	}
}
