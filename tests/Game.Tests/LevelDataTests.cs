/*
 * checks that a level written to XML and read back keeps its points, face tiles, camera settings,
 * music and entities, that a frozen level comes back without the points in its entities' cells,
 * and that ids continue from the largest and may be missing from a saved entity. Each test gets a
 * reset engine and a main camera from the constructor. Add places entities with a fixed id so they
 * can be found again after loading, and Reload makes the round trip through a string.
 */
using System.Linq;
using System.Xml;
using UnityEngine;
using Xunit;
using D = Triple.Direction;

public class LevelDataTests
{
	/// <summary>
	/// xunit builds a new instance for every test, so each one starts with a reset engine and one
	/// camera tagged MainCamera.
	/// </summary>
	public LevelDataTests()
	{
		EngineHost.Reset();
		new GameObject("Main Camera", typeof(Camera)).tag = "MainCamera";
	}

	/// <summary>
	/// the id is set by hand rather than generated, so each entity can be looked up with
	/// GetEntityWithID after the reload.
	/// </summary>
	static EntityData Add(Level level, System.Type type, Position p, int id, string otherdata)
	{
		EntityData e = new EntityData(EntityData.State.positioned, type, p);
		e.SetID(id);
		e.otherdata = otherdata;
		level.AddEntity(e);
		return e;
	}

	/// <summary>
	/// the saved element goes into one document, its OuterXml is parsed into a second document, and
	/// Level.Load reads that second document's root, so the loaded level shares no nodes with the
	/// saved one.
	/// </summary>
	static Level Reload(Level level)
	{
		XmlDocument doc = new XmlDocument();
		doc.AppendChild(level.Save(doc));
		XmlDocument read = new XmlDocument();
		read.LoadXml(doc.OuterXml);
		return Level.Load(read.DocumentElement, false);
	}

	[Fact]
	public void SaveThenLoadKeepsTheLevel()
	{
		Level level = new Level(false);
		level.AddPoint(new Triple(0, 0, 1));
		Face top = new Face(Triple.zero, D.Up);
		level.SetFaceTile(top, 1);
		level.cameraconfig.maxzoom_primary = 7f;
		level.cameraconfig.initcamerapos = new Vector3(1, 2, 3);
		level.musicname = "song";
		Edge edge = new Edge(top, new Face(Triple.zero, D.East));
		// one entity for each kind of Position used here: a cell, a face, a face with a pair of
		// coordinates and an edge with a number; the Help's otherdata holds a '|' that must come
		// back as written.
		Add(level, typeof(Ball), new Position(new Triple(0, 1, 1)), 1, "");
		Add(level, typeof(Exit), new Position(new Face(new Triple(0, 0, 1), D.Up)), 2, "");
		Add(level, typeof(Sentry), new Position(top, new Pair<int>(1, 2)), 3, "");
		Add(level, typeof(Help), new Position(edge, 1), 4, "hello|note");

		Level loaded = Reload(level);

		Assert.Equal(level.GetPoints(), loaded.GetPoints());
		Assert.Equal(1, loaded.GetFaceTile(top));
		// a face that was never given a tile reads back as 0.
		Assert.Equal(0, loaded.GetFaceTile(new Face(Triple.zero, D.Down)));
		Assert.Equal(7f, loaded.cameraconfig.maxzoom_primary);
		Assert.Equal(new Vector3(1, 2, 3), loaded.cameraconfig.initcamerapos);
		Assert.Equal("song", loaded.musicname);
		// entities are compared by id and not by list order, because loading changes the order, as
		// the last assertion shows.
		var before = level.GetEntitiesListCopy_Slow(true, true);
		var after = loaded.GetEntitiesListCopy_Slow(true, true);
		Assert.Equal(4, after.Count);
		foreach (EntityData e in before) {
			EntityData l = loaded.GetEntityWithID(e.GetID());
			Assert.Equal(e.type, l.type);
			Assert.Equal(e.position, l.position);
			Assert.Equal(e.otherdata, l.otherdata);
		}
		// the Help entity, id 4, must be the only thing found on the edge it was placed on.
		Assert.Equal(4, loaded.GetEntitiesOn(edge).Single().GetID());
		// static entities (Exit, Sentry) come before the dynamic ones
		Assert.True(Entity.IsStatic(after[0].type) && Entity.IsStatic(after[1].type));
	}

	[Fact]
	public void AFrozenLevelLoadsWithoutThePointsInItsEntitiesCells()
	{
		Level level = new Level(false);
		level.AddPoints(new System.Collections.Generic.List<Triple> { new Triple(0, 1, 0), new Triple(0, 2, 0) });
		Add(level, typeof(BigWall), new Position(new Triple(0, 1, 0)), 1, "");
		Add(level, typeof(Ball), new Position(new Triple(0, 2, 0)), 2, "");
		// both cells hold a point and an entity, a wall in one and a ball in the other; once the
		// level is frozen, neither point survives the reload.
		level.frozen = true;
		Level loaded = Reload(level);
		Assert.True(loaded.frozen);
		Assert.False(loaded.HasPoint(new Triple(0, 1, 0)));
		Assert.False(loaded.HasPoint(new Triple(0, 2, 0)));
	}

	[Fact]
	public void IdsFollowTheLargestAndMayBeAbsent()
	{
		Level level = new Level(false);
		Add(level, typeof(Ball), new Position(new Triple(0, 1, 0)), 4, "");
		Add(level, typeof(Ball), new Position(new Triple(0, 2, 0)), 9, "");
		// ids 4 and 9 leave gaps, but the next id is one past the largest, 10, not the lowest free
		// number.
		Assert.Equal(10, level.GenerateID());

		XmlDocument doc = new XmlDocument();
		XmlElement saved = level.GetEntityWithID(9).Save(doc);
		// removing the id and otherdata children shows that both are optional: the entity loads
		// without an id and with an empty otherdata, while its position still comes through.
		saved.RemoveChild(saved.GetElementsByTagName("id")[0]);
		saved.RemoveChild(saved.GetElementsByTagName("otherdata")[0]);
		EntityData loaded = EntityData.Load(saved);
		Assert.False(loaded.HasID());
		Assert.Equal(string.Empty, loaded.otherdata);
		Assert.Equal(new Position(new Triple(0, 2, 0)), loaded.position);
	}
}
