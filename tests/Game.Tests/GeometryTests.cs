using System.Collections.Generic;
using UnityEngine;
using Xunit;
using D = Triple.Direction;

public class GeometryTests
{
	[Fact]
	public void TangentsCrossToTheirSide()
	{
		for (D side = D.Up; side < D.NUM; side++) {
			Pair<D> t = Utility.MyExtensions.Tangents(side);
			Assert.Equal(side, t.x.Cross(t.y));
		}
	}

	[Fact]
	public void QuarterTurnsAndParallelTransport()
	{
		Assert.Equal(D.West, D.North.RotateAround(D.Up, 1));
		Assert.Equal(D.East, D.North.RotateAround(D.Up, -1));
		Assert.Equal(D.Up, D.Up.RotateAround(D.Up, 1));
		// over a convex rim from the top onto the north side the forward North turns Down
		Assert.Equal(D.Down, D.North.ParallelTransport(D.Up, D.North));
		// up a concave edge onto a wall facing South the forward North turns Up
		Assert.Equal(D.Up, D.North.ParallelTransport(D.Up, D.South));
		Assert.Equal(D.East, D.East.ParallelTransport(D.Up, D.North));
		Assert.Equal(D.North, D.North.ParallelTransport(D.Up, D.Up));
	}

	[Fact]
	public void HandleDistanceOnlyAlongOneAxis()
	{
		D dir;
		Assert.Equal(3, Triple.HandleDistance(new Triple(1, 0, 0), new Triple(1, 0, 3), out dir));
		Assert.Equal(D.North, dir);
		Assert.Equal(2, Triple.HandleDistance(new Triple(0, 0, 0), new Triple(-2, 0, 0), out dir));
		Assert.Equal(D.West, dir);
		Assert.Equal(-1, Triple.HandleDistance(Triple.zero, new Triple(1, 1, 0), out dir));
		Assert.Equal(-1, Triple.HandleDistance(Triple.zero, Triple.zero, out dir));
	}

	static Level LevelOf(params Triple[] points)
	{
		Level l = new Level(false);
		l.AddPoints(new List<Triple>(points));
		return l;
	}

	[Fact]
	public void FacesAndEdgesComeFromThePoints()
	{
		Level cube = new Level(false);
		Assert.Equal(6, cube.GetFaces().Count);
		Assert.Equal(12, cube.GetEdges().Count);
		Level bar = LevelOf(new Triple(0, 0, 1));
		Assert.Equal(10, bar.GetFaces().Count);
		Assert.Equal(20, bar.GetEdges().Count);
		Assert.DoesNotContain(new Face(Triple.zero, D.North), bar.GetFaces());
		// two cubes with a gap: the faces into the gap are opposite, and no edge joins them
		Assert.Equal(24, LevelOf(new Triple(0, 2, 0)).GetEdges().Count);
		// a cube's own edge borders the diagonal cell past both its faces
		Assert.Contains(new Triple(1, 1, 0), new Edge(new Face(Triple.zero, D.Up), new Face(Triple.zero, D.East)).NeighbouringVolumes());
	}

	[Fact]
	public void MoveCrossesFlatConvexAndConcaveEdges()
	{
		Face top = new Face(Triple.zero, D.Up);
		Assert.Equal(new Face(Triple.zero, D.North), new Level(false).Move(top, D.North));
		Assert.Equal(new Face(new Triple(0, 0, 1), D.Up), LevelOf(new Triple(0, 0, 1)).Move(top, D.North));
		Level wall = LevelOf(new Triple(0, 0, 1), new Triple(0, 1, 1));
		Assert.Equal(new Face(new Triple(0, 1, 1), D.South), wall.Move(top, D.North));
	}
}
