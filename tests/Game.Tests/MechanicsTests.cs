/*
 * plays the Frost levels through the host's Program.Main, passing a target level and a list of key
 * steps. It then checks the level's state, the player and the lines the host printed, such as
 * sounds, completion lines and cloned object names. Later tests also reach into the running level
 * to move entities, spawn new ones, or call CheckComplete, Freeze, Thaw and ResounderCoordinator
 * directly. Each Play starts from a reset engine through HostRun.Run, while Keys keeps feeding
 * input to the run already in progress.
 */
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using UnityEngine;
using Xunit;
using D = Triple.Direction;

// the level mechanics, played on the Frost levels through the host
public class MechanicsTests
{
	static Face F(int x, int y, int z, D side) { return new Face(new Triple(x, y, z), side); }
	/// <summary>
	/// read anew on every use, because each run resets the engine and builds a fresh Voxel.
	/// </summary>
	static Level Level { get { return HostRun.Voxel.level; } }
	static List<EntityData> Ents<T>() { return Level.GetEntsOfType(typeof(T)); }
	/// <summary>
	/// MainScene is given targetlevel through --pref, and the steps follow as further arguments;
	/// the return value is everything the host printed.
	/// </summary>
	static string Play(string level, params string[] steps) { return HostRun.Run(new[] { "--pref", "targetlevel=" + level, "MainScene" }.Concat(steps).ToArray()); }
	/// <summary>
	/// Cast&lt;bool&gt; flattens the two-dimensional mask, so this is true only when every cell
	/// equals v.
	/// </summary>
	static bool All(Paper p, bool v) { return p.papermask.Cast<bool>().All(b => b == v); }

	// more input after a run, as the host gives it: one frame pressed, then the gap
	static void Keys(params string[] steps)
	{
		foreach (string s in steps) {
			Program.Press(s);
			HostRun.Frames(1);
			// without this, the pressed step would still be the input during the 30 frames that
			// follow.
			EngineHost.SetInput(null);
			HostRun.Frames(30);
		}
	}

	[Fact]
	public void PaintBucketsColourTheSideFacingThemAndCleanWashesItOff()
	{
		// a single move right in frost0 paints both sides, which otherdata lists comma separated,
		// and the player's mesh gains the uv (0.55, 0.55).
		Play("frost0", "right");
		Assert.Equal("White,Black", HostRun.Player.otherdata);
		Assert.Contains(new Vector2(0.55f, 0.55f), HostRun.Player.entity.GetComponent<MeshFilter>().sharedMesh.uv);

		// on frost2 this path leaves both sides unpainted, and no planted wall appears.
		Play("frost2", "up", "right", "right");
		Assert.Equal("Unpainted,Unpainted", HostRun.Player.otherdata);
		Assert.Empty(Ents<BigWall_Planted>());
	}

	[Fact]
	public void CanvasPiecesTakeTheDownColourAndTheMatchingPaintingWins()
	{
		// up, up, right, right sets every mask cell of the canvas piece on top of (2,0,2), yet
		// that alone does not complete the level.
		Play("frost0", "up", "up", "right", "right");
		Assert.True(All(Level.GetEntitiesOn(F(2, 0, 2, D.Up)).Single(e => e.type == typeof(CanvasPiece)).paper, true));
		Assert.False(Level.complete);

		// frozen, the canvas takes no paint; the buckets are iced over
		string output = Play("frost0", "up", "up", "up", "up", "right", "right");
		// the four ups freeze the level first; the piece at (2,0,4) then keeps every cell clear,
		// and the output names the ice block cloned under the white bucket.
		Assert.True(Level.frozen && All(Level.GetEntitiesOn(F(2, 0, 4, D.Up)).Single(e => e.type == typeof(CanvasPiece)).paper, false));
		Assert.Contains("PaintBucketWhite/IceBlock_Bucket(Clone)", output);

		// starting with right leads to the matching painting, and the host prints the completion
		// line.
		Assert.Contains("iscompleted:frost0=1", Play("frost0", "right", "up", "up", "up", "right", "left"));
	}

	[Fact]
	public void ASentryBitesACellAndTheSmallExitNeedsIt()
	{
		// four ups in frost1 pass a sentry: the hurt sound plays, the centre cell [1,1] of the
		// player's paper is cleared, and the player stops on (1,0,4) without completing.
		string output = Play("frost1", "up", "up", "up", "up");
		Assert.Contains("sound: hurt", output);
		Assert.False(HostRun.Player.paper.papermask[1, 1]);
		Assert.Equal(F(1, 0, 4, D.Up), HostRun.Player.position.face);
		Assert.False(Level.complete);

		// the route starting with right, ending with left, reaches the small exit and completes
		// frost1.
		Assert.Contains("iscompleted:frost1=1", Play("frost1", "right", "up", "up", "up", "up", "left"));
	}

	[Fact]
	public void GreenPlantsObstructingWallsBehindThePlayer()
	{
		// the last step turns back: a planted wall appears at (1,1,2), both overblip and cantmove
		// play, and the player is held at (1,0,3).
		string output = Play("frost2", "up", "down", "right", "up", "up", "up", "down");
		Assert.Equal(new Triple(1, 1, 2), Ents<BigWall_Planted>().Single().position.volume.location);
		Assert.Contains("sound: overblip", output);
		Assert.Contains("sound: cantmove", output);
		Assert.Equal(F(1, 0, 3, D.Up), HostRun.Player.position.face);
	}

	[Fact]
	public void WishTilesMustAllBeCoveredToWin()
	{
		// three ups still leave a wish tile uncovered; a fourth up covers it and completes frost2.
		Play("frost2", "up", "up", "up");
		Assert.False(Level.complete);
		Assert.Contains("iscompleted:frost2=1", Play("frost2", "up", "up", "up", "up"));
	}

	[Fact]
	public void FreezingTurnsBallsAndWhalesToIceAndThawingUndoesIt()
	{
		// with --editor, the first up freezes the level, adding points at (1,1,0) and (2,2,2),
		// cloning an ice block under the ball and switching the first visual mesh to the snow
		// material.
		string output = HostRun.Run("--editor", "--pref", "targetlevel=frost3", "MainScene", "up");
		Assert.Contains("sound: freeze", output);
		Assert.True(Level.frozen && Level.HasPoint(new Triple(1, 1, 0)) && Level.HasPoint(new Triple(2, 2, 2)));
		Assert.Contains("Ball/IceBlock(Clone)", output);
		Assert.Equal("smoothmaterial_snow", GameObject.Find("visual mesh 0").renderer.sharedMaterial.name);

		// up, down, up ends thawed: both points are gone, and no ice block was printed during the
		// run.
		output = Play("frost3", "up", "down", "up");
		Assert.False(Level.frozen || Level.HasPoint(new Triple(1, 1, 0)) || Level.HasPoint(new Triple(2, 2, 2)));
		Assert.DoesNotContain("IceBlock", output);

		// frozen, a ball moves only from slot to slot
		Play("frost3", "down", "right", "right", "left", "left", "up", "up", "down", "down", "right", "right", "right");
		Assert.True(Level.frozen);
		// after twelve moves the frozen ball rests at (4,1,0), the cell that a thawed ball rolls
		// through the slot to in ObstaclesBlockAsTheirAttributesSay.
		Assert.Equal(new Triple(4, 1, 0), Ents<Ball>()[0].position.volume.location);
	}

	[Fact]
	public void AWhaleFollowsItsBeamAndFadesOutWhenItTouchesNothing()
	{
		Play("frost3", "down", "right", "right");
		Assert.False(Level.complete);
		// the whale's distances has six entries, all 1000 except index 1, which is 2.
		Assert.Equal(new[] { 1000, 2, 1000, 1000, 1000, 1000 }, ((Whale)Ents<Whale>()[0].entity.controller).distances);

		// two more ups make the whale move and then die, no entity=Whale line is printed, and
		// frost3 completes.
		string output = Play("frost3", "down", "right", "right", "up", "up");
		Assert.Contains("sound: whalemove", output);
		Assert.Contains("sound: whaledie", output);
		Assert.DoesNotContain("entity=Whale", output);
		Assert.Contains("iscompleted:frost3=1", output);
	}

	[Fact]
	public void ResoundersCarryThePlayerToWhereFourMeetAndGoHomeOnFreezing()
	{
		// picked up on the way, input ignored while riding, let go under the plate where the ghost appears
		string output = Play("frost4", "left", "up");
		// Split returns one more piece than there are matches, so subtracting one counts the
		// pickup sounds: two.
		Assert.Equal(2, output.Split("sound: syncpickup").Length - 1);
		Face ghost = Ents<ResounderGhost>().Single().position.face;
		Assert.Equal(F(1, 0, 1, D.Down), ghost);
		Assert.Equal(ghost, HostRun.Player.position.face);
		// waiting 60 frames between left and up is what lets this run complete frost4.
		Assert.Contains("iscompleted:frost4=1", Play("frost4", "left", "wait=60", "up"));

		// the ids survive a save and a load (the saved state stands in for the level's file)
		Play("frost4", "left");
		XmlDocument doc = new XmlDocument();
		doc.AppendChild(Level.Save(doc));
		EntityData manager = Ents<ResounderManager>()[0];
		// the manager's otherdata is the comma-joined ids of the resounders, in the level's order.
		Assert.Equal(string.Join(",", Ents<Resounder>().Select(r => r.GetID())), manager.otherdata);
		// registering the saved XML under Levels/frost4 makes levelloader.Load read this state in
		// place of the level's file.
		Resources.Register("Levels/frost4", new TextAsset(doc.OuterXml));
		HostRun.Voxel.levelloader.Load("frost4");
		List<EntityData> resounders = Ents<Resounder>();
		Assert.Equal(4, resounders.Count);
		// Assert.Equal compares the two lists in order, so the controller must hold the same
		// resounders in the level's order.
		Assert.Equal(resounders, ((ResounderManager)Ents<ResounderManager>()[0].entity.controller).resounders);
		// after loading, each resounder's otherdata holds the manager's id, the reverse of the
		// manager's list.
		Assert.All(resounders, r => Assert.Equal(manager.GetID().ToString(), r.otherdata));

		// one ghost is already present after 40 frames of a fresh run; Keys then presses up on
		// that same run, freezing the level, removing the ghost and sending all resounders to the
		// top of (1,0,1).
		Play("frost4", "wait=40");
		Assert.Single(Ents<ResounderGhost>());
		Keys("up");
		Assert.True(Level.frozen);
		Assert.Empty(Ents<ResounderGhost>());
		Assert.All(Ents<Resounder>(), r => Assert.Equal(F(1, 0, 1, D.Up), r.position.face));
	}

	[Fact]
	public void HelpShowsItsTextWhileThePlayerIsOnItsFace()
	{
		// frost1 opens with its help text shown in white.
		Play("frost1");
		GameObject help = GameObject.Find("helptext");
		Assert.Equal("Sentries bite. The small exit needs your middle.", help.GetComponent<TextMesh>().text);
		Assert.Equal(Color.white, help.renderer.material.color);
		// a Help spawned on (1,0,1) with null data shows Placeholder Text once the player steps
		// on; after the next up takes the player off, the text's alpha drops to 0.
		HostRun.Voxel.entitymanager.SpawnEntity<Help>(new Position(F(1, 0, 1, D.Up)), null);
		Keys("up");
		Assert.Equal("Placeholder Text", help.GetComponent<TextMesh>().text);
		Keys("up");
		Assert.Equal(0, help.renderer.material.color.a);

		HostRun.Run("--editor", "--pref", "targetlevel=frost1", "MainScene");
		// in the editor, the shown text still ends with a part after '|'.
		Assert.EndsWith("|keep the right lane open", GameObject.Find("helptext").GetComponent<TextMesh>().text);
	}

	[Fact]
	public void ObstaclesBlockAsTheirAttributesSay()
	{
		// in frost2, two rights are refused and leave the player at (1,0,0); the second route is
		// stopped at (1,0,3).
		Assert.Contains("sound: cantmove", Play("frost2", "right", "right"));
		Assert.Equal(F(1, 0, 0, D.Up), HostRun.Player.position.face);
		Assert.Contains("sound: cantmove", Play("frost2", "right", "up", "up", "up", "right"));
		Assert.Equal(F(1, 0, 3, D.Up), HostRun.Player.position.face);
		// the running level holds no Spawn or Lighthouse entity.
		Assert.Empty(Ents<Spawn>().Concat(Ents<Lighthouse>()));

		// the small wall stops a whole paper, not one bitten there
		Play("frost1", "left", "up", "up", "up");
		// with the whole paper, the left lane stops at (0,0,2); after being bitten on the way up,
		// the player gets through to (0,0,3).
		Assert.Equal(F(0, 0, 2, D.Up), HostRun.Player.position.face);
		Play("frost1", "up", "up", "left", "up");
		Assert.Equal(F(0, 0, 3, D.Up), HostRun.Player.position.face);

		// a ball rolls into a slot and on through it
		Play("frost3", "down", "right", "right", "right");
		// one more right than in the test above takes the ball to (4,1,0).
		Assert.Equal(new Triple(4, 1, 0), Ents<Ball>()[0].position.volume.location);
	}

	// the rules under the jobs

	[Fact]
	public void RollingPushesBallChainsClimbsConcaveEdgesAndWhaleBeamsStopAtWalls()
	{
		Play("frost3");
		// a second ball is spawned at (2,1,0); down and right push the chain, so the balls end
		// side by side at (2,1,0) and (3,1,0).
		HostRun.Voxel.entitymanager.SpawnEntity<Ball>(new Position(new Triple(2, 1, 0)), null);
		Keys("down", "right");
		Assert.Equal(new[] { new Triple(2, 1, 0), new Triple(3, 1, 0) }, Ents<Ball>().Select(b => b.position.volume.location));

		// under the whale: glass lets the beam through, a wall stops it
		HostRun.Voxel.entitymanager.SpawnEntity<BigWallGlass>(new Position(new Triple(2, 1, 2)), null);
		// with glass at (2,1,2), the projection downward from (2,2,2) is still 2; the walls at
		// (2,1,1) and (2,2,1) bring the southward projection to 1.
		Assert.Equal(2, Level.HandlebarProjectionAbout(new Triple(2, 2, 2))[(int)D.Down]);
		HostRun.Voxel.entitymanager.SpawnEntity<BigWall>(new Position(new Triple(2, 1, 1)), null);
		HostRun.Voxel.entitymanager.SpawnEntity<BigWall>(new Position(new Triple(2, 2, 1)), null);
		Assert.Equal(1, Level.HandlebarProjectionAbout(new Triple(2, 2, 2))[(int)D.South]);

		// frozen, the ball is a block the player rolls up onto
		Play("frost3", "up", "down", "down", "right", "up");
		// the player ends on the north face of (1,1,0), the cell where the frozen ball still sits.
		Assert.Equal(F(1, 1, 0, D.North), HostRun.Player.position.face);
		Assert.Equal(new Triple(1, 1, 0), Ents<Ball>()[0].position.volume.location);
	}

	[Fact]
	public void PaperSavesLoadsAndTellsWhetherItIsOneColour()
	{
		Paper p = new Paper();
		p.GeneratePaper();
		bool sample;
		// a generated paper has every cell set, so Homogeneous is true with true as its sample;
		// clearing [1,2] makes it false.
		Assert.True(p.Homogeneous(out sample) && sample);
		p.papermask[1, 2] = false;
		Assert.False(p.Homogeneous(out sample));
		XmlElement saved = p.Save(new XmlDocument());
		// rows are separated by '|' and cells by ',', so the cleared [1,2] is the third value of
		// the second row; Load restores that mask and leaves ungenerated false.
		Assert.Equal("True,True,True|True,True,False|True,True,True", saved.InnerText);
		Paper q = Paper.Load(saved);
		Assert.Equal(p.papermask, q.papermask);
		Assert.False(q.ungenerated);
	}

	[Fact]
	public void CompletionChecksThePaintingBesideTheCanvasAndTheWishTiles()
	{
		Play("frost0");
		EntityData player = HostRun.Player;
		EntityData black = Level.GetEntitiesOn(F(2, 0, 3, D.Up)).Single(e => e.type == typeof(CanvasPiece));
		// check puts the player on face with the given sides, clears complete and returns what
		// CheckComplete decides, so each assertion below is one evaluation of the same frost0
		// state.
		System.Func<Face, string, bool> check = (face, sides) => {
			player.position = new Position(face);
			player.otherdata = sides;
			Level.complete = false;
			Level.CheckComplete();
			return Level.complete;
		};
		Assert.False(check(F(1, 0, 3, D.Up), "White,White"));
		Assert.True(check(F(1, 0, 3, D.Up), "Unpainted,Unpainted")); // an unpainted side is not compared
		// a new Paper on the piece at (2,0,3) makes White sides match at (1,0,3) and Black sides
		// fail.
		black.paper = new Paper();
		Assert.True(check(F(1, 0, 3, D.Up), "White,White"));
		Assert.False(check(F(1, 0, 3, D.Up), "Black,Black"));
		// the same sides fail on the faces at either side of (1,0,3).
		Assert.False(check(F(0, 0, 3, D.Up), "White,White"));
		Assert.False(check(F(2, 0, 3, D.Up), "White,White"));
		// setting one cell of the new paper breaks the match, and clearing it again restores it
		// for the wish-tile case below.
		black.paper.papermask[0, 0] = true;
		Assert.False(check(F(1, 0, 3, D.Up), "White,White"));
		black.paper.papermask[0, 0] = false;
		Level.SetFaceTile(F(4, 0, 0, D.Up), 1); // a wish tile, uncovered
		Assert.False(check(F(1, 0, 3, D.Up), "White,White"));

		// frost2 counts as complete only once a planted wall stands at (0,1,3), and destroying the
		// first Wall entity makes it incomplete again.
		Play("frost2");
		Level.CheckComplete();
		Assert.False(Level.complete);
		HostRun.Voxel.entitymanager.SpawnEntity<BigWall_Planted>(new Position(new Triple(0, 1, 3)), null);
		Level.CheckComplete();
		Assert.True(Level.complete);
		Level.complete = false;
		HostRun.Voxel.entitymanager.DestroyEntity(Ents<Wall>()[0]);
		Level.CheckComplete();
		Assert.False(Level.complete);
	}

	[Fact]
	public void FreezingAddsAPointForEachFreezableOutsideASlotAndThawingTakesThemAway()
	{
		// after down, right, right, exactly one freezable is outside a slot, so freezing adds one
		// point, at (2,2,2), and thawing restores the count.
		Play("frost3", "down", "right", "right");
		int points = Level.GetPoints().Count;
		HostRun.Voxel.Freeze();
		Assert.Equal(points + 1, Level.GetPoints().Count);
		Assert.True(Level.HasPoint(new Triple(2, 2, 2)));
		HostRun.Voxel.Thaw();
		Assert.Equal(points, Level.GetPoints().Count);
	}

	[Fact]
	public void OnlyALoneResounderPicksThePlayerUpAndFourOffTheManagerMakeAGhost()
	{
		Play("frost4");
		List<EntityData> resounders = Ents<Resounder>();
		Face corner = HostRun.Player.position.face, side = F(0, 0, 1, D.Up);
		resounders[0].position = resounders[1].position = new Position(corner);
		// TryPickPlayer fails while two resounders share the player's face, and succeeds once one
		// of them moves away.
		Assert.False(ResounderCoordinator.TryPickPlayer());
		resounders[1].position = new Position(side);
		Assert.True(ResounderCoordinator.TryPickPlayer());

		// ghosts moves the first n resounders onto face, sets domove, runs one Tick and counts the
		// ghosts there.
		System.Func<Face, int, int> ghosts = (face, n) => {
			foreach (EntityData r in resounders.Take(n))
				r.position = new Position(face);
			ResounderCoordinator.domove = true;
			ResounderCoordinator.Tick();
			return Level.GetEntsSittingOnFaceOfType(face, typeof(ResounderGhost)).Count;
		};
		// three resounders on the side make no ghost, four make one and carry the player there,
		// and four on (1,0,1) make none.
		Assert.Equal(0, ghosts(side, 3));
		Assert.Equal(1, ghosts(side, 4));
		Assert.Equal(side, HostRun.Player.position.face);
		Assert.Equal(0, ghosts(F(1, 0, 1, D.Up), 4));
	}
}
