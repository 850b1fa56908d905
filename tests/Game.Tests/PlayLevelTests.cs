/*
 * Loads single levels into MainScene through HostRun.Run and checks the voxel level that results:
 * spawned entities, player moves, pushing balls, failing, completing, and leaving with Escape.
 * Several tests then change HostRun.Voxel.level or HostRun.Player by hand and call CheckComplete,
 * so completion can be tested without playing up to it. F gives a short way to write a player face
 * as a cell plus the side of it the player stands on.
 */
using System.Collections.Generic;
using UnityEngine;
using Xunit;
using D = Triple.Direction;

public class PlayLevelTests
{
	static Face F(int x, int y, int z, D side) { return new Face(new Triple(x, y, z), side); }

	[Fact]
	public void OpeningALevelSpawnsItsEntitiesAndAppliesItsMusic()
	{
		string output = HostRun.Run("--pref", "targetlevel=level1", "MainScene");
		Assert.Contains("music: larva", output);
		// level1 spawns a dynamic ball at (1,1,1), a static BallSlot under Entities_Static at
		// (1,-1,4), and the player on the Up side of the origin cell
		Assert.Contains("Ball (1.0, 1.0, 1.0)", output);
		Assert.Contains("Entities_Static/BallSlot (1.0, -1.0, 4.0)", output);
		Assert.Contains("entity=Player face ((0,0,0),Up)", output);
		Assert.False(VoxelEditor.editmode);
		// the level's fog density comes from the level itself; 3 is the number of decimal places
		// compared
		Assert.Equal(0.051f, RenderSettings.fogDensity, 3);

		output = HostRun.Run("--editor", "--pref", "targetlevel=level1", "MainScene");
		Assert.Contains("Voxel/visual mesh 0", output);
		Assert.True(VoxelEditor.editmode);
		// in editor mode the collider mesh holds two triangles for each face, so triangle indexes
		// divided by 3 equal twice the face count
		Assert.Equal(HostRun.Voxel.level.GetFaces().Count * 2, HostRun.Voxel.collider.GetComponent<MeshCollider>().sharedMesh.triangles.Length / 3);
	}

	[Fact]
	public void ArrowsRollThePlayerOverFlatConcaveAndConvexEdges()
	{
		// three steps up on level0 take the player from the floor onto the South side of cell
		// (0,1,3), so its forward directions are turned as well
		HostRun.Run("--pref", "targetlevel=level0", "MainScene", "up", "up", "up");
		EntityData p = HostRun.Player;
		Assert.Equal(F(0, 1, 3, D.South), p.position.face);
		Assert.Equal(D.Up, p.faceorientation_moveforward);
		Assert.Equal(D.Down, p.faceorientation_forward);

		// one step down on level1 moves the player from the Up side of the origin cell onto its
		// South side
		HostRun.Run("--pref", "targetlevel=level1", "MainScene", "down");
		Assert.Equal(F(0, 0, 0, D.South), HostRun.Player.position.face);
		Assert.Equal(D.Up, HostRun.Player.faceorientation_moveforward);
	}

	[Fact]
	public void ABlockedMoveShakesAndPlaysCantmove()
	{
		// the third step up on level1 is blocked, so the player stays on (0,0,2) Up and cantmove
		// plays; movementspeed 0 gives the slow flip time of 0.6
		string output = HostRun.Run("--pref", "targetlevel=level1", "--pref", "movementspeed=0", "MainScene", "up", "up", "up");
		Assert.Contains("sound: cantmove", output);
		Assert.Equal(F(0, 0, 2, D.Up), HostRun.Player.position.face);
		Assert.Equal(0.6f, Player.fliptime);
	}

	[Fact]
	public void PushingBallsAndFailingIntoTheVoid()
	{
		// the first ball pushes the second along a chain; it falls down the step at the row's end
		string output = HostRun.Run("--pref", "targetlevel=level1", "MainScene", "right", "up", "up");
		Assert.Contains("sound: hit", output);
		List<EntityData> balls = HostRun.Voxel.level.GetEntsOfType(typeof(Ball));
		Assert.Equal(new Triple(1, 1, 3), balls[0].position.volume.location);
		Assert.Equal(new Triple(1, -1, 4), balls[1].position.volume.location);
		Assert.False(HostRun.Voxel.level.failed);

		// stepping up then right drops the player off the level, which plays fall, sets failed and
		// shows the fail text
		output = HostRun.Run("--pref", "targetlevel=level1", "MainScene", "up", "right");
		Assert.Contains("sound: fall", output);
		Assert.True(HostRun.Voxel.level.failed);
		Assert.Contains("LevelFailText_Game/LevelFailText", output);
	}

	[Fact]
	public void ReachingTheExitWinsAndReturnsToTheLevelSelect()
	{
		// the fourth step up reaches level0's exit, which saves completion and hassavegame, plays
		// confirm and returns to the level select
		string output = HostRun.Run("--pref", "targetlevel=level0", "MainScene", "up", "up", "up", "up");
		Assert.Contains("iscompleted:level0=1", output);
		Assert.Contains("hassavegame=1", output);
		Assert.Contains("sound: confirm", output);
		Assert.Contains("scene: Universe_LevelSelect", output);
	}

	[Fact]
	public void EscapeSavesTheRecordingAndLeaves()
	{
		string output = HostRun.Run("--pref", "targetlevel=level1", "MainScene", "up", "Escape");
		Assert.Contains("scene: Universe_LevelSelect", output);
		// the recording is stored under the level's name and holds exactly one "<Level>" entry,
		// since splitting on it gives one more part than it has occurrences
		string recording = PlayerPrefs.GetString("recording:level1");
		Assert.Equal(1, recording.Split("<Level>").Length - 1);
		// leaving also starts the zoom-out back to the orb and silences the music
		Assert.True(OrbManager.ZoomingOut);
		Assert.Equal(0, ((RandomTrack)Object.FindObjectOfType(typeof(RandomTrack))).GetComponent<AudioSource>().volume);
	}

	[Fact]
	public void CompletionNeedsBallsInSlotsAndThePlayerOnEveryExit()
	{
		HostRun.Run("--pref", "targetlevel=level1", "MainScene");
		Level level = HostRun.Voxel.level;
		List<EntityData> balls = level.GetEntsOfType(typeof(Ball));
		// a ball moved to (1,0,4) is not enough on its own; once the second ball is at (1,-1,4)
		// the level completes only while failed is false
		balls[0].position = new Position(new Triple(1, 0, 4));
		level.CheckComplete();
		Assert.False(level.complete);
		balls[1].position = new Position(new Triple(1, -1, 4));
		level.failed = true;
		level.CheckComplete();
		Assert.False(level.complete);
		level.failed = false;
		level.CheckComplete();
		Assert.True(level.complete);

		HostRun.Run("--pref", "targetlevel=level0", "MainScene");
		level = HostRun.Voxel.level;
		level.CheckComplete();
		Assert.False(level.complete);
		// level0 has no balls and completes only when the player stands on its exit face, (0,1,3)
		// Up
		HostRun.Player.position = new Position(F(0, 1, 3, D.Up));
		level.CheckComplete();
		Assert.True(level.complete);
	}

	[Fact]
	public void SpawnAndDestroyKeepTheLevelListsAndLoadingReplacesEntities()
	{
		HostRun.Run("--pref", "targetlevel=level1", "MainScene");
		Voxel voxel = HostRun.Voxel;
		Entity wall = voxel.entitymanager.SpawnEntity(typeof(BigWall), new Position(new Triple(1, 1, 0)), null);
		Entity ball = voxel.entitymanager.SpawnEntity<Ball>(new Position(new Triple(0, 1, 0)), null);
		// the two list flags pick static and dynamic entities: the BigWall is static and is
		// parented under Entities_Static, while the Ball is dynamic
		Assert.Contains(wall.data, voxel.level.GetEntitiesListCopy_Slow(true, false));
		Assert.Contains(ball.data, voxel.level.GetEntitiesListCopy_Slow(false, true));
		Assert.Equal("Entities_Static", wall.transform.parent.name);
		voxel.entitymanager.DestroyEntity(ball.data);
		// a destroyed entity leaves both lists straight away, but its GameObject is gone only
		// after one frame
		HostRun.Frames(1);
		Assert.DoesNotContain(ball.data, voxel.level.GetEntitiesListCopy_Slow(true, true));
		Assert.DoesNotContain(ball, voxel.entitymanager.entities);
		Assert.True(ball == null);

		// loading another level replaces every entity: level0 leaves two, one of them its only
		// exit and none a ball, and the spawned wall is destroyed
		voxel.levelloader.Load("level0");
		HostRun.Frames(1);
		Assert.Equal(2, voxel.entitymanager.entities.Count);
		Assert.True(wall == null);
		Assert.Single(voxel.level.GetEntsOfType(typeof(Exit)));
		Assert.Empty(voxel.level.GetEntsOfType(typeof(Ball)));
	}
}
