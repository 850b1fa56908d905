/*
 * Tests the game's tools and small parts away from the menus: colour profiles and colour formulas,
 * the camera database and miniature meshes, the shape generator, the cache paths, Blit, mesh data,
 * buttons, small scene components, editor level keys and save data. Tests that save files run
 * inside InTempCopy, which switches on editor mode in a temporary copy of Assets so the project's
 * own generated files stay as they are. Most tests start with HostRun.Fresh and build only the
 * objects they need; others load a scene through HostRun.Run first. The static state a test
 * changes, such as the camera database or Application.isEditor, is set back before it returns.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;

public class ToolsTests
{
	// runs a in the editor in a temporary copy of Assets
	static void InTempCopy(Action a)
	{
		// editor mode is switched on inside the copy because the save and load paths under test
		// are taken only in the editor
		HostRun.InTempCopy(() => {
			Application.isEditor = true;
			a();
		});
	}

	static void Same(ColorProfile a, ColorProfile b)
	{
		// two profiles match when every public field matches, so a field added to ColorProfile is
		// compared without changing this helper
		foreach (var f in typeof(ColorProfile).GetFields())
			Assert.Equal(f.GetValue(a), f.GetValue(b));
	}

	static T Make<T>(string name, params Type[] more) where T : Component
	{
		// T is added after the other components, so an object such as a button gets its collider
		// and renderer before the component that uses them
		return new GameObject(name, more.Concat(new[] { typeof(T) }).ToArray()).GetComponent<T>();
	}

	[Fact]
	public void ColourProfilesAreGeneratedPerWorldSavedLoadedAndReachTheLevel()
	{
		// clearing the current profile makes loading frost0 pick one again from the level's world,
		// which must then reach the renderer material, the fog and the skybox tint
		ColorProfileManager.colorprofile = null;
		HostRun.Run("--pref", "targetlevel=frost0", "MainScene");
		ColorProfile frost = ColorProfileManager.profiles["Frost"];
		VoxelRenderer vr = HostRun.Voxel.GetComponent<VoxelRenderer>();
		Assert.Equal(frost.level, vr.smoothmaterial.color);
		Assert.Equal(frost.fog, RenderSettings.fogColor);
		Assert.Equal(frost.skybox_tint, RenderSettings.skybox.GetColor("_Tint"));
		// the hue of a world's place in the universe, plus the level colour's global offset 0.5
		List<string> worlds = LevelAccessManager.Get().Universe.nodes;
		// e.g. Frost at index 1 among two worlds gives a hue of 1/3 + 0.5, about 0.833, at
		// saturation 0.8 and lightness 0.7
		Assert.Equal(HSLColor.From((float)((double)worlds.IndexOf("Frost") / (worlds.Count + 1) + 0.5f), 0.8f, 0.7f), frost.level);
		// a level takes its world's profile, and an unknown name falls back to Larva's
		ColorProfileManager.SetColorProfile("level1");
		Same(ColorProfileManager.profiles["Larva"], ColorProfileManager.colorprofile);
		ColorProfileManager.SetColorProfile("nowhere");
		Same(ColorProfileManager.profiles["Larva"], ColorProfileManager.colorprofile);

		InTempCopy(() => {
			// one set of generation arguments per world, keyed in universe order; after saving and
			// loading they come back as a new dictionary with equal values
			ColorProfileManager.GenerateArgs();
			var args = ColorProfileManager.colorargs;
			Assert.Equal(worlds, args.Keys);
			ColorProfileManager.SaveArgs();
			ColorProfileManager.LoadArgs();
			Assert.NotSame(args, ColorProfileManager.colorargs);
			foreach (var w in args)
				foreach (var k in w.Value)
					Assert.Equivalent(k.Value, ColorProfileManager.colorargs[w.Key][k.Key], true);
			// generating from the arguments gives the same Frost profile that was loaded before,
			// and saving then loading returns equal profiles both in the editor and in a built
			// game
			ColorProfileManager.Generate();
			var generated = ColorProfileManager.profiles;
			Same(frost, generated["Frost"]);
			ColorProfileManager.Save();
			foreach (bool editor in new[] { true, false }) {
				Application.isEditor = editor;
				ColorProfileManager.Load();
				Assert.NotSame(generated, ColorProfileManager.profiles);
				foreach (string w in generated.Keys)
					Same(generated[w], ColorProfileManager.profiles[w]);
			}
		});
	}

	[Fact]
	public void ColourFormulas()
	{
		// HSL: one hue in each sextant at full saturation and half lightness; hues wrap
		Color[] sextants = { Color.red, new Color(1, 1, 0), Color.green, Color.cyan, new Color(0, 0, 1), Color.magenta };
		// hue s/6 lands on each sextant's pure colour, e.g. s = 2 gives pure green
		for (int s = 0; s < 6; s++)
			Assert.Equal(sextants[s], HSLColor.From(s / 6d, 1, 0.5));
		// hue 1 + 1/12 wraps round to 1/12, halfway from red to yellow, which is orange
		Assert.Equal(new Color(1, 0.5f, 0), HSLColor.From(1 + 1 / 12d, 1, 0.5));
		// half saturation pulls red to 0.75 and the rest to 0.25, and zero saturation gives grey
		// at the lightness whatever the hue
		Assert.Equal(new Color(0.75f, 0.25f, 0.25f), HSLColor.From(0, 0.5, 0.5));
		Assert.Equal(new Color(0.5f, 0.5f, 0.5f), HSLColor.From(0.3, 0, 0.5));
		// HSV
		Assert.Equal(new Color(1, 0.5f, 0), ColorProfile.ColorFromHSV(1 / 12d, 1, 1));
		// value 0.5 at saturation 0.5 leaves the lowest channel at 0.25 and gives cyan's hue at
		// half brightness
		Assert.Equal(new Color(0.25f, 0.5f, 0.5f), ColorProfile.ColorFromHSV(0.5, 0.5, 0.5));
		// YUV: mid chrominance is grey, full U adds blue and takes green
		Assert.Equal(new Color(0.5f, 0.5f, 0.5f), ColorProfile.YUVtoRGB(0.5, 0.5, 0.5));
		Color c = ColorProfile.YUVtoRGB(0.5, 1, 0.5);
		Assert.Equal(0.5f, c.r, 5);
		// full U leaves red unchanged; the expected green and blue are the test's constants
		// applied to U's offset from the middle
		Assert.Equal(0.5 - 0.39465170435897035 * 0.436, c.g, 5);
		Assert.Equal(0.5 + 2.032110091743119 * 0.436, c.b, 5);
	}

	[Fact]
	public void MiniaturesAndTheCameraDatabase()
	{
		HostRun.Fresh();
		new GameObject("Main Camera", typeof(Camera)).tag = "MainCamera";
		MiniRenderer mini = Make<MiniRenderer>("mini");
		Vector3 pos, off;
		Quaternion rot;
		float mul;
		// loading level0 at size 0.5 gives a mesh whose farthest vertex is 0.375 from the origin
		// and whose vertices average to the origin
		mini.Load("level0", 0.5f, out pos, out rot, out mul, out off);
		Vector3[] v = mini.GetComponent<MeshFilter>().sharedMesh.vertices;
		Assert.NotEmpty(v);
		Assert.Equal(0.375f, v.Max(p => p.magnitude), 4);
		Assert.Equal(0f, v.Aggregate(Vector3.zero, (a, p) => a + p).magnitude / v.Length, 4);
		// the committed database holds what the driver took from the same call
		Application.isEditor = true;
		PosRotDatabase.Load();
		PosRotDatabase.CameraStruct cs = PosRotDatabase.Get("level0");
		Assert.Equal(0f, (cs.pos - pos).magnitude, 4);
		Assert.Equal(mul, cs.radiusmultiplier, 4);
		Assert.Equal(0f, (cs.centroidoffset - off).magnitude, 4);
		Assert.Equal(rot, cs.rot);
		// an unknown level gives an entry with a zero position
		Assert.Equal(Vector3.zero, PosRotDatabase.Get("nowhere").pos);

		InTempCopy(() => {
			// clearing before and after the save makes Load the only source of the entry read back
			PosRotDatabase.Clear();
			PosRotDatabase.Set("level9", new Vector3(1, 2, 3), Quaternion.Euler(0, 90, 0), 0.25f, new Vector3(0.5f, 0, 1));
			PosRotDatabase.Save();
			PosRotDatabase.Clear();
			PosRotDatabase.Load();
			cs = PosRotDatabase.Get("level9");
			Assert.Equal(new Vector3(1, 2, 3), cs.pos);
			Assert.Equal(Quaternion.Euler(0, 90, 0), cs.rot);
			Assert.Equal(0.25f, cs.radiusmultiplier);
			Assert.Equal(new Vector3(0.5f, 0, 1), cs.centroidoffset);
			// loaded where ',' is the decimal separator and '.' groups digits, the file reads the same
			CultureInfo comma = (CultureInfo)CultureInfo.InvariantCulture.Clone(), culture = CultureInfo.CurrentCulture;
			comma.NumberFormat.NumberDecimalSeparator = ",";
			comma.NumberFormat.NumberGroupSeparator = ".";
			// with the swapped separators the stored radius 0.25 still reads as 0.25 and not as 25
			// or an error
			CultureInfo.CurrentCulture = comma;
			try {
				PosRotDatabase.Load();
				Assert.Equal(0.25f, PosRotDatabase.Get("level9").radiusmultiplier);
			} finally {
				CultureInfo.CurrentCulture = culture;
			}
			// a file that does not parse logs "error loading" and leaves the database without the
			// entry, so Get returns zeros
			File.WriteAllText("Assets/Resources/Generated/PosRotDatabase.txt", "<posrots><level9>");
			Assert.Contains("error: error loading", HostRun.Capture(PosRotDatabase.Load));
			Assert.Equal(0f, PosRotDatabase.Get("level9").radiusmultiplier);
		});
		Application.isEditor = true;
		// Load in editor mode reads the project's database again after the temporary copy is gone
		PosRotDatabase.Load(); // the project's database again, for whatever runs next
		Application.isEditor = false;
	}

	static Level Shape(params Triple[] points)
	{
		// a bare Level from a list of cells, used to build shapes by hand
		Level l = new Level(false);
		l.AddPoints(new List<Triple>(points));
		return l;
	}

	[Fact]
	public void GeometryBuilderLogsDistinctConnectedShapes()
	{
		HostRun.Fresh();
		GeometryBuilder builder = null;
		// building the generator logs each shape it makes, one "log: " block per shape; there must
		// be at least two and no more than generateattempts, with no two the same
		string[] shapes = HostRun.Capture(() => builder = new GeometryBuilder()).Split("log: ", StringSplitOptions.RemoveEmptyEntries);
		Assert.InRange(shapes.Length, 2, GeometryBuilder.generateattempts);
		Assert.Equal(shapes.Length, shapes.Distinct().Count());
		foreach (string s in shapes) {
			// slices of equal rows, one row per y of the bounding box
			string[][] slices = s.TrimEnd('\n', '\r').Split("\n--------\n").Select(x => x.Split('\n')).ToArray();
			Assert.All(slices, rows => Assert.Equal(slices[0].Length, rows.Length));
			Assert.All(slices.SelectMany(r => r), row => Assert.Equal(slices[0][0].Length, row.Length));
			Assert.InRange(s.Count(ch => ch == '#'), 2, builder.volume);
		}

		Triple[] bent = { new Triple(1, 0, 0), new Triple(1, 1, 0), new Triple(0, 0, -1), new Triple(2, 1, 0), new Triple(1, 1, 1), new Triple(0, -1, -1) };
		Level shape = Shape(bent);
		string rep = builder.CanonicalRep(shape);
		// r from 0 to 63 covers four turns, four turns, two turns and a mirror flag (4·4·2·2 =
		// 64), and every one of them must give the same canonical form
		for (int r = 0; r < 64; r++)
			Assert.Equal(rep, builder.CanonicalRep(Shape(bent.Select(t => t.Rotate(r % 4, r / 4 % 4, r / 16 % 2, r > 31)).ToArray())));
		// a straight row of three cells has a different canonical form
		Assert.NotEqual(rep, builder.CanonicalRep(Shape(new Triple(1, 0, 0), new Triple(2, 0, 0), new Triple(3, 0, 0))));
		Assert.True(builder.FacesConnected(shape));
		// even a one-cell shape reads as connected or not depending on where its cell is: (1,1,0)
		// does, (1,1,1) and (2,0,0) do not
		Assert.True(builder.FacesConnected(Shape(new Triple(1, 1, 0))));
		Assert.False(builder.FacesConnected(Shape(new Triple(1, 1, 1))));
		Assert.False(builder.FacesConnected(Shape(new Triple(2, 0, 0))));
	}

	[Fact]
	public void CachePathsAndRegenerating()
	{
		HostRun.Fresh();
		// in the project level0's files exist and are up to date
		Assert.True(File.Exists(CacheManager.FilePath_XML("level0")));
		Assert.NotNull(Resources.Load(CacheManager.FilePath_StaticObjectMaterialsDict_ResPath("level0"), typeof(TextAsset)));
		Assert.Equal("Assets/Resources/" + CacheManager.FilePath_Collision_ResPath("level0") + ".asset", CacheManager.FilePath_Collision_Abs("level0"));
		Assert.False(CacheManager.NeedsRegenerating("level0"));
		InTempCopy(() => {
			// the copy starts without a collision file, so it needs regenerating; an empty
			// collision file newer than the XML is enough, an XML newer than the collision file
			// makes it stale again, and outside the editor the answer is always no
			string xml = CacheManager.FilePath_XML("level0"), collision = CacheManager.FilePath_Collision_Abs("level0");
			Assert.True(CacheManager.NeedsRegenerating("level0"));
			File.WriteAllText(collision, "");
			File.SetLastWriteTime(xml, DateTime.Now.AddMinutes(-1));
			Assert.False(CacheManager.NeedsRegenerating("level0"));
			File.SetLastWriteTime(xml, DateTime.Now.AddMinutes(1));
			Assert.True(CacheManager.NeedsRegenerating("level0"));
			Application.isEditor = false;
			Assert.False(CacheManager.NeedsRegenerating("level0"));
		});
	}

	static Texture2D Tex(int w, int h, Func<int, Color> pixel)
	{
		// pixel i sits at x = i % w, y = i / w, with row 0 at the bottom, as the checks below read
		// it
		Texture2D t = new Texture2D(w, h, TextureFormat.RGB24, false);
		t.SetPixels(Enumerable.Range(0, w * h).Select(pixel).ToArray());
		return t;
	}

	[Fact]
	public void BlitCopiesARegionIntoARegion()
	{
		Texture2D source = Tex(4, 4, i => new Color(i % 4, i / 4, 1)), dest = Tex(4, 4, i => Color.clear);
		// the source's upper right quarter onto the destination's lower left quarter
		Blit.Perform(source, new Rect(0.5f, 0.5f, 0.5f, 0.5f), dest, new Rect(0, 0, 0.5f, 0.5f));
		Color[] d = dest.GetPixels();
		for (int y = 0; y < 4; y++)
			for (int x = 0; x < 4; x++)
				Assert.Equal(x < 2 && y < 2 ? new Color(x + 2, y + 2, 1) : Color.clear, d[x + 4 * y]);
		// the whole of a small texture into the right half of a bigger one, stretched
		dest = Tex(4, 4, i => Color.clear);
		// a 2×2 texture into a 2×4 region: columns map one to one and each source row fills two
		// destination rows, so row 0 gets source pixels 0 and 1 and row 3 gets pixels 2 and 3
		Blit.Perform(Tex(2, 2, i => new Color(i, 0, 1)), new Rect(0, 0, 1, 1), dest, new Rect(0.5f, 0, 0.5f, 1));
		d = dest.GetPixels();
		Assert.Equal(new[] { Color.clear, Color.clear, new Color(0, 0, 1), new Color(1, 0, 1) }, d.Take(4));
		Assert.Equal(new Color(2, 0, 1), d[14]);
		Assert.Equal(new Color(3, 0, 1), d[15]);
	}

	[Fact]
	public void LookupTablesMeshDataAndAsserts()
	{
		Assert.Equal("East", EnumStrings<Triple.Direction>.GetString((int)Triple.Direction.East));
		Assert.Equal("Default", EnumStrings<CameraConfig.CameraMode>.GetString((int)CameraConfig.CameraMode.Default));
		// only an attribute the type declares itself counts
		Assert.True(AttributeHelper<StaticAttribute>.Has(typeof(BigWall)));
		Assert.False(AttributeHelper<StaticAttribute>.Has(typeof(BigWall_Planted)));
		Assert.False(AttributeHelper<StaticAttribute>.Has(typeof(EntityController)));
		Assert.True(AttributeHelper<InsulatesAttribute>.Has(typeof(BigWall_Planted)));

		// a chunk takes quads until it holds more than 64500 vertices, then a new one begins
		MeshData big = new MeshData();
		// 16125 quads at four vertices each make exactly 64500, which is not more than the limit,
		// so one mesh; one more quad makes 64504 and opens a second, still empty, chunk
		for (int i = 0; i < 16125; i++)
			big.AddQuad(Vector3.zero, Vector3.right, Vector3.one, Vector3.up);
		Assert.Single(big.BuildMesh(false, false));
		big.AddQuad(Vector3.zero, Vector3.right, Vector3.one, Vector3.up);
		Assert.Equal(new[] { 64504, 0 }, big.BuildMesh(false, false).Select(m => m.vertices.Length));
		// Append renumbers the appended triangles after the vertices already there
		MeshData a = new MeshData(), b = new MeshData();
		a.AddQuad(Vector3.zero, Vector3.right, Vector3.one, Vector3.up);
		b.AddNormaledTri(Vector3.zero, Vector3.right, Vector3.up, Vector3.up, Vector3.up, Vector3.up);
		a.Append(b);
		Assert.Equal(3, a.TriangleCount());
		Mesh mesh = a.BuildSingleMesh_Dangerous(false, false);
		Assert.Equal(7, mesh.vertices.Length);
		Assert.Equal(new[] { 4, 6, 5 }, mesh.triangles.Skip(6));
		// a failed Utility.Assert logs and goes on: appending a two-chunk MeshData
		HostRun.Fresh();
		Assert.Contains("error: Assert : bool is false", HostRun.Capture(() => a.Append(big)));
		Assert.Equal("error: Assert : mine\n", HostRun.Capture(() => Utility.Assert.Bool(false, "mine")).Replace("\r", ""));
	}

	class Clicks : MonoBehaviour
	{
		public List<string> names = new List<string>();
		void OnButtonClick(string name) { names.Add(name); }
	}

	static Camera MainCamera()
	{
		Camera cam = Make<Camera>("Main Camera");
		cam.gameObject.tag = "MainCamera";
		return cam;
	}

	[Fact]
	public void ButtonSphereHoverPressLeaveAndDisabled()
	{
		HostRun.Fresh();
		MainCamera();
		Clicks target = Make<Clicks>("target");
		ButtonSphere button = Make<ButtonSphere>("Play", typeof(SphereCollider), typeof(MeshRenderer));
		button.transform.position = new Vector3(0, 0, 5);
		button.target = target.gameObject;
		// the mouse goes onto the button for two frames to hover it, then mouse0 presses it,
		// giving the down colour and one click that carries the button's name
		Program.Press("mouse=512,384");
		HostRun.Frames(2);
		Assert.Equal(button.hoverColor, button.renderer.material.color);
		Program.Press("mouse=512,384+mouse0");
		HostRun.Frames(1);
		Assert.Equal(button.downColor, button.renderer.material.color);
		Assert.Equal(new[] { "Play" }, target.names);
		// 90 frames after the mouse leaves, the colour has gone back to the default
		Program.Press("mouse=0,0");
		HostRun.Frames(90);
		Assert.Equal(button.defaultColor.r, button.renderer.material.color.r, 3);
		// while disabled, TriggerPush and clicks send nothing and the button fades to transparent;
		// after it is enabled again, TriggerPush sends a second click
		button.disabled = true;
		button.TriggerPush();
		Program.Press("mouse=512,384+mouse0");
		HostRun.Frames(90);
		Assert.Equal(0f, button.renderer.material.color.a, 3);
		Assert.Single(target.names);
		button.disabled = false;
		button.TriggerPush();
		Assert.Equal(2, target.names.Count);
	}

	[Fact]
	public void SmallComponentsDoTheirJobs()
	{
		HostRun.Fresh();
		// DestroyHook.DestroyObject as the end event of a one-second animation
		GameObject text = new GameObject("AnimatedText", typeof(TextMesh), typeof(Animation), typeof(DestroyHook));
		text.GetComponent<Animation>().clipLength = 1;
		text.GetComponent<Animation>().endEvent = "DestroyObject";
		text.GetComponent<Animation>().Play();
		// FadeIn over one second
		FadeIn fade = Make<FadeIn>("FadePlane", typeof(MeshRenderer));
		fade.time = 1;
		// CopyToConstellations: a copy under each of three children, a round a second
		GameObject sky = new GameObject("Constellations"), star = new GameObject("Star");
		for (int i = 0; i < 3; i++)
			Scenes.Obj("Constellation" + i, sky).transform.position = new Vector3(i, 2, 0);
		CopyToConstellations copier = Make<CopyToConstellations>("Copier");
		copier.constellations = sky;
		copier.tocopy = star;
		// one frame in, the fade is at alpha 0 and each constellation already holds one copy of
		// the star
		HostRun.Frames(1);
		Assert.Equal(0f, fade.renderer.material.color.a);
		Assert.All(Enumerable.Range(0, 3), i => Assert.Equal(1, sky.transform.GetChild(i).childCount));
		// 41 frames in, the fade is part-way and the text is still there; 62 frames in, the
		// one-second clip has ended and destroyed the text, the fade is done and each
		// constellation holds a second copy
		HostRun.Frames(40);
		Assert.InRange(fade.renderer.material.color.a, 0.1f, 0.99f);
		Assert.True(text != null);
		HostRun.Frames(21);
		Assert.True(text == null);
		Assert.Equal(1f, fade.renderer.material.color.a);
		Assert.All(Enumerable.Range(0, 3), i => Assert.Equal(2, sky.transform.GetChild(i).childCount));
		HostRun.Frames(240);
		// 302 frames in, the third constellation holds three children, and its newest copy sits at
		// that constellation's position (2,2,0)
		Transform copy = sky.transform.GetChild(2).GetChild(2);
		Assert.Equal(3, sky.transform.GetChild(2).childCount);
		Assert.Equal("Star(Clone)", copy.name);
		Assert.Equal(new Vector3(2, 2, 0), copy.position);

		// the cursors: CustomCursor hides it and follows the mouse ray's hit, HideCursor only in a built game
		Screen.showCursor = true;
		Application.isEditor = true;
		// HideCursor leaves the cursor shown in the editor and hides it in a built game
		Make<HideCursor>("editor");
		HostRun.Frames(1);
		Assert.True(Screen.showCursor);
		Application.isEditor = false;
		Make<HideCursor>("built");
		HostRun.Frames(1);
		Assert.False(Screen.showCursor);
		Screen.showCursor = true;
		Make<BoxCollider>("wall").transform.position = new Vector3(0, 0, 10);
		CustomCursor cursor = Make<CustomCursor>("Cursor");
		cursor.c = MainCamera();
		// with the mouse ray hitting the box, the cursor moves to (0,0,4.5); when the ray misses,
		// it stays where it was, and destroying it shows the system cursor again
		Program.Press("mouse=512,384");
		HostRun.Frames(2);
		Assert.False(Screen.showCursor);
		Assert.Equal(new Vector3(0, 0, 4.5f), cursor.transform.position);
		Program.Press("mouse=0,0");
		HostRun.Frames(1);
		Assert.Equal(new Vector3(0, 0, 4.5f), cursor.transform.position);
		UnityEngine.Object.Destroy(cursor.gameObject);
		HostRun.Frames(1);
		Assert.True(Screen.showCursor);

		// SetLevelNameText shows the level once and goes
		string output = HostRun.Run("--pref", "targetlevel=level1", "MainScene");
		Assert.Contains("SetLevelNameText (0.0, 0.0, 0.0) text=\"level1\"", output);
		// the text object stays with the level's name, but its SetLevelNameText component is gone
		// after it has run
		Assert.Null(GameObject.Find("SetLevelNameText").GetComponent<SetLevelNameText>());
	}

	[Fact]
	public void EditorKeysWalkTheLevelListsAndPickTheWorldsColours()
	{
		// LeftShift+T takes the first listed level, and T stays there; the level's world gives the colours
		string first = LevelAccessManager.GetFirst(false);
		// LeftShift+T and then T both leave the first listed level loaded, with the colours of its
		// world
		string output = HostRun.Run("--editor", "--pref", "targetlevel=level1", "MainScene", "LeftShift+T", "T");
		Assert.Contains("levelnametext (0.0, 0.0, 0.0) text=\"" + first + "\"", output);
		ColorProfile world = ColorProfileManager.profiles[LevelAccessManager.Get().GetAssociatedWorld(first)];
		Same(world, ColorProfileManager.colorprofile);
		Assert.Equal(world.fog, RenderSettings.fogColor);
		Assert.Equal(world.level, HostRun.Voxel.GetComponent<VoxelRenderer>().smoothmaterial.color);
		// levels in Resources that no world lists
		InTempCopy(() => {
			// two unlisted copies of level0 named Aaa1 and Aaa2 are listed by their lowercase
			// names, and GetNext takes its argument in either case
			File.Copy("Assets/Resources/Levels/level0.txt", "Assets/Resources/Levels/Aaa1.txt");
			File.Copy("Assets/Resources/Levels/level0.txt", "Assets/Resources/Levels/Aaa2.txt");
			Assert.Equal("aaa1", LevelAccessManager.GetFirst(true));
			Assert.Equal("aaa2", LevelAccessManager.GetNext("Aaa1", true));
			Assert.Equal("aaa1", LevelAccessManager.GetPrevious("aaa2", true));
		});
	}

	[Fact]
	public void SaveDataAndPlayedLevels()
	{
		HostRun.Fresh();
		// UnlockAll sets every save flag, completion and played key to 1; SetupForFinish then
		// drops demogameover and keeps level1 completed
		LevelAccessManager.UnlockAll();
		foreach (string key in new[] { "hassavegame", "gameover", "demogameover", "iscompleted:level0", "isplayed:frost0", "iscompleted:Frost", "isplayed:Larva" })
			Assert.Equal(1, PlayerPrefs.GetInt(key));
		LevelAccessManager.SetupForFinish();
		Assert.False(PlayerPrefs.HasKey("demogameover"));
		Assert.Equal(1, PlayerPrefs.GetInt("iscompleted:level1"));
		LevelAccessManager.ResetSaveData();
		Assert.False(PlayerPrefs.HasKey("hassavegame"));
		Assert.False(PlayerPrefs.HasKey("gameover"));
		// reading with a default of 1 and getting 0 shows ResetSaveData sets these keys to 0
		// rather than deleting them
		Assert.Equal(0, PlayerPrefs.GetInt("iscompleted:level1", 1));
		Assert.Equal(0, PlayerPrefs.GetInt("isplayed:Larva", 1));

		// marking a level played also creates the save, and UnsetPlayed clears only the played
		// mark
		OrbManager.SetPlayed("level0");
		Assert.True(OrbManager.IsPlayed("level0"));
		Assert.Equal(1, PlayerPrefs.GetInt("hassavegame"));
		OrbManager.UnsetPlayed("level0");
		Assert.False(OrbManager.IsPlayed("level0"));

		// leaving a level returns to the orb of its full name: a token level lives in EditorScene
		HostRun.Run("--pref", "targetlevel=level0", "MainScene", "Escape");
		Assert.Equal("level0", OrbManager.ZoomingOutName);
		// with a token set, the orb to zoom back to is "EditorScene~" plus the token, not the
		// targetlevel
		HostRun.Run("--pref", "targetlevel=level0", "--pref", "targetlevel_token=mine", "MainScene", "Escape");
		Assert.Equal("EditorScene~mine", OrbManager.ZoomingOutName);
	}
}
