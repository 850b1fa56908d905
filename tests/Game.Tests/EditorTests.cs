using System;
using System.IO;
using System.Linq;
using System.Xml;
using UnityEngine;
using Xunit;
using D = Triple.Direction;

// the level editor (MainScene run with --editor), the in-game editor (EditorScene) and the camera.
// Mouse positions are screen pixels of level0 (level1 where named) seen by the camera the level loads,
// which grid1=0 (the Editor camera mode) then holds still.
public class EditorTests
{
	public EditorTests() { HostRun.NewProcess(); }

	static string[] Editing(string level, params string[] steps)
	{
		return new[] { "--editor", "--gap", "0", "--pref", "targetlevel=" + level, "MainScene", "wait=30", "grid1=0" }.Concat(steps).ToArray();
	}

	static Level Lvl { get { return HostRun.Voxel.level; } }
	static string Positions(Type t) { return string.Join("; ", Lvl.GetEntsOfType(t).Select(e => e.position + " " + e.state)); }

	[Fact]
	public void CubeLineAndPlaneModesAddAndRemoveCubesAndRebuildTheMesh()
	{
		// right clicks on (0,0,0) (the player's cube stays) and (0,0,3); a click on (0,0,2) East; a line dragged
		// east from (0,0,1) by 3; Shift held over (3,0,1) East for two frames; a plane over (1,0,1)-(2,0,1) removed with Shift
		HostRun.Run(Editing("level0", "mouse=417,293+mouse1", "wait=2", "mouse=594,387+mouse1", "wait=2", "mouse=556,360+mouse0", "wait=2",
			"2", "mouse=514,329+mouse0", "mouse=657,244+mouse0", "mouse=657,244", "wait=2",
			"1", "mouse=690,224+mouse0+LeftShift", "mouse=690,224+mouse0+LeftShift", "mouse=690,224", "wait=2",
			"3", "mouse=540,340+mouse0", "mouse=600,336+mouse0", "mouse=600,336+LeftShift", "wait=2"));
		Assert.Equal("(0,0,0) (0,0,1) (0,0,2) (0,1,3) (1,0,2) (3,0,1) (4,0,1) (4,1,1)", string.Join(" ", Lvl.GetPoints()));
		Assert.Equal(Lvl.GetFaces().Count * 2, HostRun.Voxel.GetComponent<MeshCollider>().sharedMesh.triangles.Length / 3);

		// an edit refreezes a frozen level: the ball's cell is ice again
		HostRun.Run("--editor", "--pref", "targetlevel=level1", "MainScene", "grid1=0", "f", "mouse=474,342+mouse0");
		Assert.True(Lvl.frozen && Lvl.HasPoint(new Triple(2, 0, 0)) && Lvl.HasPoint(new Triple(1, 1, 1)));
		Assert.NotNull(GameObject.Find("Ball").transform.Find("IceBlock(Clone)"));
	}

	[Fact]
	public void EntityModesPlaceTheirTypesThatDragAndGo()
	{
		// 6: an exit on (0,0,1) Up; 0: a big wall over (0,0,2), then right-clicked away; the grid's ball east of (0,0,0);
		// the exit on (0,1,3) dragged onto (0,0,2)
		HostRun.Run(Editing("level0", "6", "mouse=490,369+mouse0", "wait=5", "0", "mouse=533,398+mouse0", "wait=5",
			"grid0=18", "mouse=467,295+mouse0", "wait=5", "mouse=534,424+mouse1", "wait=5",
			"mouse=575,476+mouse0", "mouse=540,420+mouse0", "mouse=533,398+mouse0", "mouse=533,398", "wait=30"));
		Assert.Equal("face ((0,0,2),Up) ground positioned; face ((0,0,1),Up) ground positioned", Positions(typeof(Exit)));
		Assert.Equal("volume (1,0,0) ground positioned", Positions(typeof(Ball)));
		Assert.Empty(Lvl.GetEntsOfType(typeof(BigWall)));

		// saved while a ball is dragged, the level loads with the drag going on until the button is released
		HostRun.InTempCopy(() => {
			HostRun.Run(Editing("level0", "grid0=18+text0=dragged", "mouse=467,295+mouse0", "mouse=467,295", "wait=5",
				"mouse=467,295+mouse0", "mouse=467,295+mouse0+S", "mouse=467,295", "wait=5", "L", "wait=5"));
			EntityData ball = Lvl.GetEntsOfType(typeof(Ball)).Single();
			Assert.Equal(EntityData.State.dragging, ball.state);
			Assert.Contains(new Triple(1, 0, 0), ball.dragRefPoints);
			Program.Press("mouse=467,295+mouse0");
			HostRun.Frames(1);
			EngineHost.SetInput(null);
			HostRun.Frames(2);
			Assert.Equal("volume (1,0,0) ground positioned", Positions(typeof(Ball)));
		});

		// every mode named after an entity type places that type on (0,0,1) Up
		Type modes = typeof(VoxelEditor).GetNestedType("EditMode", System.Reflection.BindingFlags.NonPublic);
		foreach (string mode in Enum.GetNames(modes).Except(new[] { "cube", "line", "plane", "canvaspiece", "facepaint" })) {
			HostRun.Run(Editing("level0", "grid0=" + (int)Enum.Parse(modes, mode), "mouse=490,369+mouse0"));
			Assert.Contains(Lvl.GetEntitiesListCopy_Slow(true, true), e => e.type.Name.ToLower() == mode && e.position.NormalVolume().volume.location.Equals(new Triple(0, 1, 1)));
		}

		// a plane makes a 4x3 floor; a canvas piece click lays 3x3 pieces around the clicked face
		HostRun.Run(Editing("level0", "3", "mouse=533,398+mouse0", "mouse=620,254+mouse0", "mouse=620,254", "wait=30",
			"grid0=17", "mouse=597,308+mouse0"));
		var pieces = Lvl.GetEntsOfType(typeof(CanvasPiece)).Select(e => e.position.face.parent + " " + e.otherdata).ToList();
		Assert.Equal(9, pieces.Count);
		Assert.Contains("(1,0,0) 0,0", pieces);
		Assert.Contains("(3,0,2) 2,2", pieces);
	}

	[Fact]
	public void FacePaintPaintsOneTileOrAllAndRebuildsTheVisualMesh()
	{
		// tile 2 on every face (Shift), then tile 1 on (0,0,1) Up
		HostRun.Run(Editing("level0", "grid0=21+grid2=2", "mouse=533,398+mouse0+LeftShift", "wait=2", "grid2=1", "mouse=490,369+mouse0", "wait=2"));
		Face painted = new Face(new Triple(0, 0, 1), D.Up);
		Assert.All(Lvl.GetFaces(), f => Assert.Equal(f.Equals(painted) ? 1 : 2, Lvl.GetFaceTile(f)));
		// the tiles' quarters of the texture: tile 0 bottom left, 1 bottom right, 2 top left
		Vector2[] uv = GameObject.Find("Voxel").transform.Find("visual mesh 0").GetComponent<MeshFilter>().sharedMesh.uv;
		Assert.Contains(uv, t => t.x > 0.5f && t.y < 0.5f);
		Assert.Contains(uv, t => t.x < 0.5f && t.y > 0.5f);
		Assert.DoesNotContain(uv, t => t.x < 0.5f && t.y < 0.5f);

		// with perlin noise asked for, the in-game editor's faces, which carry no normals, still build
		LevelLoader.generateperlin = true;
		try {
			HostRun.Run("--pref", "targetlevel_token=sandbox", "EditorScene");
		} finally {
			LevelLoader.generateperlin = false;
		}
		Assert.NotNull(GameObject.Find("Voxel").transform.Find("visual mesh 0"));
	}

	[Fact]
	public void SavedLevelsLoadAndPlayAndTheListsStepThroughLevels()
	{
		HostRun.InTempCopy(() => {
		// level0 renamed edtest9, stepped to edtest10, a cube added east of (0,0,1), saved; a blank level; loaded again
		HostRun.Run("--editor", "--pref", "targetlevel=level0", "MainScene", "text0=edtest9", ".", "mouse=514,329+mouse0", "S", "N", "L");
		XmlDocument saved = new XmlDocument();
		saved.Load("Assets/Resources/Levels/edtest10.txt");
		Assert.Equal("Orbit", saved.GetElementsByTagName("camera_mode")[0].InnerText);
		Assert.Equal("0.051", saved.GetElementsByTagName("pcfogdensity")[0].InnerText);
		Vector3 campos = Utility.MyExtensions.LoadVect((XmlElement)saved.GetElementsByTagName("camera_position")[0]);
		Assert.True(Vector3.Distance(campos, Camera.main.transform.position) < 0.05f);
		Assert.True(Lvl.HasPoint(new Triple(1, 0, 1)));

		// Y: the next listed level; Shift+T: the first; LeftAlt+Y: the levels on no list (edtest10, then sandbox)
		HostRun.Run("--editor", "--pref", "targetlevel=level0", "MainScene", "Y");
		Assert.Equal("level1", LevelLoader.levelname);
		string output = HostRun.Run("--editor", "--pref", "targetlevel=level0", "MainScene", "T+LeftShift", "Y+LeftAlt", "Y+LeftAlt");
		Assert.Equal(4, output.Split('\n').Count(l => l.StartsWith("music: ")));
		Assert.Equal("sandbox", HostRun.Voxel.GetComponent<VoxelEditor>().levelname);

		// the saved level plays in MainScene
		output = HostRun.Run("--editor", "--pref", "targetlevel=edtest10", "MainScene", "Tab", "up", "up", "up", "up", "wait=60");
		Assert.Contains("iscompleted:edtest10=1", output);
		});
	}

	[Fact]
	public void SegmentsMusicHintsAndFogKeys()
	{
		// a sentry on a cell of (0,0,1) Up; ] and [ remake the grid without it; M picks music; H makes a hint for every face
		string output = HostRun.Run("--editor", "--pref", "targetlevel=level0", "MainScene", "4", "mouse=490,369+mouse0", "]", "[", "M", "H");
		Assert.Empty(Lvl.GetEntsOfType(typeof(Sentry)));
		Assert.Contains("log: resizing paper to size 4", output);
		Assert.Equal(3, VoxelRenderer.segments);
		Assert.Contains("music: " + Lvl.musicname + "\n", output.Substring(output.IndexOf("resizing")));
		Assert.Equal(Lvl.GetFaces().Count, Lvl.camerahints.Count);
		// inside a closed hollow no face sees out, and no hint may be NaN
		Lvl.SetPoints(Enum.GetValues(typeof(D)).Cast<D>().Where(d => d < D.NUM).Select(d => d.ToTriple()).OrderBy(t => t).ToList());
		HostRun.Voxel.GetComponent<VoxelRenderer>().GenerateCollisionMesh(Lvl);
		HostRun.Voxel.GenerateCameraHints();
		Assert.DoesNotContain(Lvl.camerahints.Values.SelectMany(h => h), h => float.IsNaN(h.x));

		// Q writes each level's fog density from the fog-correspondence file
		HostRun.InTempCopy(() => {
			HostRun.Run("--editor", "--pref", "targetlevel=level0", "MainScene", "Q");
			Assert.Contains("<fogdensity>0.04</fogdensity>", File.ReadAllText("Assets/Resources/Levels/level0.txt"));
			Assert.Contains("<fogdensity>0.06</fogdensity>", File.ReadAllText("Assets/Resources/Levels/level1.txt"));
		});
	}

	[Fact]
	public void TabLeavesEditModeAndTheLevelCompletes()
	{
		string output = HostRun.Run("--editor", "--pref", "targetlevel=level0", "MainScene", "up", "up", "up", "up", "wait=60");
		Assert.DoesNotContain("scene: Universe_LevelSelect", output);
		output = HostRun.Run("--editor", "--pref", "targetlevel=level0", "MainScene", "Tab", "up", "up", "up", "up", "wait=60");
		Assert.Contains("iscompleted:level0=1", output);
		Assert.Contains("scene: Universe_LevelSelect", output);
	}

	[Fact]
	public void InGameEditorPlaysAfterThePlayButtonAndLeaves()
	{
		// up waits for Play (bottom right); then up and back down plant the last wall: every face is insulated
		string output = HostRun.Run("--pref", "targetlevel_token=sandbox", "EditorScene", "up", "mouse=845,185+mouse0", "up", "down", "wait=60");
		Assert.Contains("sound: editorbuttonpress\nsound: playermove\nsound: overblip\nsound: playermove\n", output);
		Assert.Contains("iscompleted:EditorScene~sandbox=1", output);
		Assert.Contains("scene: Universe_LevelSelect", output);

		HostRun.Run("--pref", "targetlevel_token=sandbox", "EditorScene", "mouse=845,185+mouse0", "up");
		InGameEditor editor = HostRun.Voxel.GetComponent<InGameEditor>();
		Assert.True(editor.isplaying && !MouseOrbit.IsActive);
		editor.StopPlay();
		Assert.False(editor.isplaying);
		Assert.True(MouseOrbit.IsActive);
		Assert.Equal(new Face(Triple.zero, D.Up), HostRun.Player.position.face);

		output = HostRun.Run("--pref", "targetlevel_token=sandbox", "EditorScene", "Escape");
		Assert.Contains("scene: Universe_LevelSelect", output);
		Assert.Equal("EditorScene~sandbox", OrbManager.ZoomingOutName);
	}

	[Fact]
	public void OrbitCameraDragsZoomsHoldsThePlayerAndSwitchesModes()
	{
		// a drag from empty space turns the orbit by 100 pixels while up waits; the wheel zooms in to the level's minimum
		HostRun.Run("--editor", "--gap", "0", "--pref", "targetlevel=level0", "MainScene", "wait=30", "mouse=20,700", "mouse=20,700+mouse0",
			"mouse=120,700+mouse0+up", "mouse=120,700+mouse0+up", "mouse=120,700", "wait=30", "Mouse ScrollWheel", "Mouse ScrollWheel", "Mouse ScrollWheel", "wait=60");
		Transform cam = Camera.main.transform;
		Assert.Equal(new Face(Triple.zero, D.Up), HostRun.Player.position.face);
		Assert.InRange(Quaternion.Angle(cam.rotation, Lvl.cameraconfig.initcamerarot), 60, 120);
		Assert.Equal(Lvl.cameraconfig.minzoom_orbit, MouseOrbit.distance2);
		Bounds b = HostRun.Voxel.GetComponent<MeshCollider>().sharedMesh.bounds;
		Assert.Equal(MouseOrbit.distance2 + b.extents.magnitude, Vector3.Distance(cam.position, b.center), 1);
		// the wheel back zooms out again and stops at the level's maximum
		EngineHost.SetInput(new[] { "-Mouse ScrollWheel" });
		HostRun.Frames(1);
		Assert.Equal(Lvl.cameraconfig.minzoom_orbit + MouseOrbit.wheelsensitivity, MouseOrbit.distance2);
		HostRun.Frames(4);
		Assert.Equal(Lvl.cameraconfig.maxzoom_orbit, MouseOrbit.distance2);
		EngineHost.SetInput(null);
		HostRun.Frames(60);
		Assert.Equal(MouseOrbit.distance2 + b.extents.magnitude, Vector3.Distance(cam.position, b.center), 1);

		// in the in-game editor the orbit is active from the start: Shift+arrows turn it, the player stays
		HostRun.Run("--pref", "targetlevel_token=sandbox", "EditorScene", "left+LeftShift");
		Assert.True(Quaternion.Angle(Camera.main.transform.rotation, Lvl.cameraconfig.initcamerarot) > 1);
		Assert.Equal(new Face(Triple.zero, D.Up), HostRun.Player.position.face);

		// the Editor mode activates the orbit, C goes on to Follow and releases it; the markers set the config's points
		HostRun.Run("--editor", "--pref", "targetlevel=level0", "MainScene", "grid1=0");
		Assert.True(MouseOrbit.IsActive);
		HostRun.Run("--editor", "--pref", "targetlevel=level0", "MainScene", "grid1=0", "C");
		Assert.Equal(CameraConfig.CameraMode.Follow, Lvl.cameraconfig.cameramode);
		Assert.False(MouseOrbit.IsActive);
		GameObject.Find("OrbitCenter").transform.position = new Vector3(1, 2, 3);
		GameObject.Find("Rail1Target").transform.position = new Vector3(4, 5, 6);
		HostRun.Frames(1);
		Assert.Equal(new Vector3(1, 2, 3), Lvl.cameraconfig.orbitcenter);
		Assert.Equal(new Vector3(4, 5, 6), Lvl.cameraconfig.railpos1);
	}

	[Fact]
	public void BackslashLogsTheFaceRelationsAndTheVertexGroup()
	{
		string output = HostRun.Run("--pref", "targetlevel=level0", "MainScene", "\\");
		Assert.Contains("log: dim  : 6\nlog: edges : 44\nlog: faces : 22\n", output);
		Assert.Contains("log: f := FreeGroup(\"xm1y1zm1\",", output);
		Assert.Contains("hom:=GroupHomomorphismByImages(g,z,gens_g,[", output);
	}

	[Fact]
	public void LinesAndPlanesGrowFromTheFaceAndShrinkInward()
	{
		Level l = new Level(false);
		l.AddLineSegment(new Face(Triple.zero, D.Up), 2);
		l.AddLineSegment(new Face(Triple.zero, D.Up), 0);
		Assert.Equal("(0,0,0) (0,1,0) (0,2,0)", string.Join(" ", l.GetPoints()));
		l.RemoveLineSegment(new Face(new Triple(0, 2, 0), D.Up), -2);
		Assert.Equal("(0,2,0)", string.Join(" ", l.GetPoints()));
		// a plane spans the face's own layer along its tangents (North, East for Up), either sign
		l.AddPlane(new Face(new Triple(0, 2, 0), D.Up), new Pair<int>(1, -1));
		Assert.Equal("(-1,2,0) (-1,2,1) (0,2,0) (0,2,1)", string.Join(" ", l.GetPoints()));
		l.RemovePlane(new Face(new Triple(0, 2, 0), D.Up), new Pair<int>(0, -1));
		Assert.Equal("(-1,2,1) (0,2,1)", string.Join(" ", l.GetPoints()));
		Assert.Equal(10, l.GetFaces().Count);
	}

	[Fact]
	public void FaceCoordsAtCellsAndBorders()
	{
		// the border is a quarter of a cell, 1/12 of the face: -1 and 3 are the borders, 0..2 the cells
		Func<float, float, Pair<int>> coords = (u, v) => Level.UVsToFaceCoords(new RaycastHit { textureCoord = new Vector2(u, v) });
		Assert.Equal(new Pair<int>(1, 1), coords(0.5f, 0.5f));
		Assert.Equal(new Pair<int>(0, 2), coords(0.09f, 0.9f));
		Assert.Equal(new Pair<int>(-1, 1), coords(0.05f, 0.5f));
		Assert.Equal(new Pair<int>(3, 0), coords(0.96f, 0.1f));

		HostRun.Run("--pref", "targetlevel=level0", "MainScene");
		Voxel voxel = HostRun.Voxel;
		Face top = new Face(new Triple(0, 0, 1), D.Up);
		Assert.Equal(new Position(top, new Pair<int>(2, 0)), top.FaceCoordToPosition(new Pair<int>(2, 0), voxel));
		// x = -1 is the border toward East (the second tangent): the edge over the rim, at the same cell along it
		Position edge = top.FaceCoordToPosition(new Pair<int>(-1, 2), voxel);
		Assert.Equal(Position.Location.edge, edge.location);
		Assert.Equal(new Face(new Triple(0, 0, 1), D.East), top.FaceOtherSideOf(edge.edge));
		Assert.Equal(2, edge.coord.x);
		Assert.Equal(Position.Location.other, top.FaceCoordToPosition(new Pair<int>(-1, 3), voxel).location);
	}

	[Fact]
	public void PlacementTakesTheTypesLayerWholeFaceOrVolumeAndAFreePlace()
	{
		Assert.True(Entity.AcceptableLocation(typeof(Ball), Position.Location.face));
		Assert.False(Entity.AcceptableLocation(typeof(Ball), Position.Location.edge));
		Assert.False(Entity.AcceptableLocation(typeof(Player), Position.Location.volume));
		Assert.True(Entity.AcceptableLocation(typeof(Exit), Position.Location.edge));

		HostRun.Run("--editor", "--pref", "targetlevel=level0", "MainScene");
		EntityManager m = HostRun.Voxel.entitymanager;
		Position cell = new Position(new Face(new Triple(0, 0, 1), D.Up), new Pair<int>(1, 1));
		Assert.Equal("volume (0,1,1) ground", m.TrySpawnEntityAt(cell, typeof(Ball)).data.position.ToString());
		Assert.Equal("face ((0,0,1),Up) face", m.TrySpawnEntityAt(cell, typeof(PaintBucketWhite)).data.position.ToString());
		Assert.Equal("face ((0,0,1),Up) cell (1,1) ground", m.TrySpawnEntityAt(cell, typeof(Sentry)).data.position.ToString());
		Assert.Null(m.TrySpawnEntityAt(cell, typeof(Sentry)));
		Assert.Null(m.TrySpawnEntityAt(cell, typeof(Whale)));
		Assert.Null(m.TrySpawnEntityAt(new Position(new Face(new Triple(0, 0, 3), D.Up)), typeof(BigWall)));
		Assert.Null(m.TrySpawnEntityAt(new Position(new Edge(new Face(new Triple(0, 0, 1), D.Up), new Face(new Triple(0, 0, 1), D.East)), 1), typeof(Player)));

		// a dragged exit stays where it was while the face under the mouse holds another exit
		HostRun.Run(Editing("level0", "6", "mouse=490,369+mouse0", "wait=5", "mouse=575,476+mouse0", "mouse=490,369+mouse0", "mouse=490,369", "wait=5"));
		Assert.Equal("face ((0,1,3),Up) ground positioned; face ((0,0,1),Up) ground positioned", Positions(typeof(Exit)));
	}

	[Fact]
	public void LevelNamesStepTheNumberAtTheirEnd()
	{
		foreach (string[] c in new[] { new[] { "lvl9", ".", "lvl10" }, new[] { "lvl10", ",", "lvl9" }, new[] { "lvl0", ",", "lvl0" },
			new[] { "lvl", ",", "lvl1" }, new[] { " a2b ", ".", "a2b1" } }) {
			HostRun.Run("--editor", "MainScene", "text0=" + c[0], c[1]);
			Assert.Equal(c[2], HostRun.Voxel.GetComponent<VoxelEditor>().levelname);
		}
	}

	[Fact]
	public void InGameEditorWinsWhenGhostsOutnumberManagers()
	{
		HostRun.Run("--pref", "targetlevel_token=sandbox", "EditorScene");
		Voxel voxel = HostRun.Voxel;
		EditorGoalVerifier goal = voxel.GetComponent<EditorGoalVerifier>();
		voxel.entitymanager.SpawnEntity(typeof(ResounderManager), new Position(new Face(Triple.zero, D.North)), null);
		voxel.entitymanager.SpawnEntity(typeof(ResounderGhost), new Position(new Face(Triple.zero, D.South)), new System.Collections.Generic.List<EntityData>());
		goal.CheckComplete();
		Assert.False(voxel.level.complete);
		voxel.entitymanager.SpawnEntity(typeof(ResounderGhost), new Position(new Face(Triple.zero, D.East)), new System.Collections.Generic.List<EntityData>());
		goal.CheckComplete();
		Assert.True(voxel.level.complete);
	}
}
