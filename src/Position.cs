/*
 * Describes where an entity sits as a value type; its location picks which fields matter. A face
 * uses the whole flag or a cell in coord, an edge uses coord.x, a volume uses its Triple, and
 * floating or other positions use a stored position and rotation. Each change (ChangeLayer,
 * Occupy, NormalVolume) returns a new copy. Overlaps is the placement test, while Equals compares
 * every field. Save writes the location and layer as attributes plus a child element for the part
 * that matters, and Load reads that form back.
 */
using UnityEngine;
using System;
using System.Xml;
using Utility;

// where an entity sits: a cell of a volume, a whole face or one cell of it, a cell along an edge, or floating
[Serializable]
public readonly struct Position : IEquatable<Position>
{
	public enum Location { volume, face, edge, floating, other }
	public enum Layer { ground, face, player, air }

	public readonly Location location;
	public readonly Layer layer;
	public readonly Face face;
	public readonly Pair<int> coord; // cell on a face, or x = cell along an edge
	public readonly Edge edge;
	public readonly Volume volume;
	public readonly bool occupywhole;
	readonly Vector3 floatpos;
	readonly Quaternion floatrot;

	/// <summary>
	/// Every public constructor ends here, with unused parts left at their defaults so equal places
	/// compare equal in Equals.
	/// </summary>
	Position(Location _location, Layer _layer, Face _face, Pair<int> _coord, Edge _edge, Volume _volume, bool _occupywhole, Vector3 _floatpos, Quaternion _floatrot)
	{
		location = _location;
		layer = _layer;
		face = _face;
		coord = _coord;
		edge = _edge;
		volume = _volume;
		occupywhole = _occupywhole;
		floatpos = _floatpos;
		floatrot = _floatrot;
	}

	public Position(Face f) : this(f, Layer.ground) {}
	/// <summary>
	/// A whole face: coord is (0,0) and the flag is set.
	/// </summary>
	public Position(Face f, Layer l) : this(Location.face, l, f, new Pair<int>(0, 0), new Edge(), new Volume(), true, Vector3.zero, Quaternion.identity) {}
	/// <summary>
	/// A single cell is always on the ground layer; callers such as Load use ChangeLayer for other
	/// layers.
	/// </summary>
	public Position(Face f, Pair<int> c) : this(Location.face, Layer.ground, f, c, new Edge(), new Volume(), false, Vector3.zero, Quaternion.identity) {}
	/// <summary>
	/// The cell along the edge is kept in coord.x, with coord.y as 0.
	/// </summary>
	public Position(Edge e, int c) : this(Location.edge, Layer.ground, new Face(), new Pair<int>(c, 0), e, new Volume(), false, Vector3.zero, Quaternion.identity) {}
	public Position(Triple t) : this(t, Layer.ground) {}
	public Position(Triple t, Layer l) : this(Location.volume, l, new Face(), new Pair<int>(0, 0), new Edge(), new Volume(t), false, Vector3.zero, Quaternion.identity) {}
	public Position(Location l) : this(l, Vector3.zero, Quaternion.identity) {}
	public Position(Location l, Vector3 pos, Quaternion rot) : this(l, Layer.ground, new Face(), new Pair<int>(0, 0), new Edge(), new Volume(), false, pos, rot) {}

	public Position ChangeLayer(Layer l)
	{
		// Copies every field, changing only the layer.
		return new Position(location, l, face, coord, edge, volume, occupywhole, floatpos, floatrot);
	}

	// the whole face instead of one cell of it
	public Position Occupy()
	{
		// Resets coord to (0,0), so Occupy on cells (1,2) and (3,0) of one face gives Equal
		// results.
		return new Position(location, layer, face, new Pair<int>(0, 0), edge, volume, true, floatpos, floatrot);
	}

	// the volume that a face or an edge looks into; a volume itself
	public Position NormalVolume()
	{
		switch (location) {
		// Keeps the layer, drops the face or edge, and clears the whole flag. TrySpawnEntityAt
		// uses this for volume-occupying types placed on a face.
		case Location.face: return new Position(face.NormalVolume(), layer);
		case Location.edge: return new Position(edge.NormalVolume(), layer);
		default: return this;
		}
	}

	// same layer and same cell, a whole face covering every cell of it
	public bool Overlaps(Position p)
	{
		// Floating and other positions never overlap, even at one spot.
		if (layer != p.layer || location != p.location)
			return false;
		switch (location) {
		case Location.volume: return volume.Equals(p.volume);
		// A whole face overlaps any cell of the same face, such as (1,2). Two cells overlap only
		// when their coords are equal.
		case Location.face: return face.Equals(p.face) && (occupywhole || p.occupywhole || coord.Equals(p.coord));
		case Location.edge: return edge.Equals(p.edge) && coord.x == p.coord.x;
		default: return false;
		}
	}

	public bool Equals(Position p)
	{
		// The float position and rotation are compared too, so two floating positions can be Equal
		// though they never Overlap.
		return location == p.location && layer == p.layer && occupywhole == p.occupywhole && face.Equals(p.face)
			&& coord.Equals(p.coord) && edge.Equals(p.edge) && volume.Equals(p.volume)
			&& floatpos.Equals(p.floatpos) && floatrot.Equals(p.floatrot);
	}

	public override bool Equals(object obj)
	{
		return obj is Position && Equals((Position)obj);
	}

	public override int GetHashCode()
	{
		// Only the location, face.parent and volume feed the hash, so positions differing only in
		// layer, coord or edge share a hash.
		return location.GetHashCode() ^ face.parent.GetHashCode() ^ volume.GetHashCode();
	}

	public Vector3 IntrinsicToWorld(float size, float margin, int segments)
	{
		switch (location) {
		// A floating position returns floatpos unscaled, while a volume's Triple is scaled by
		// size.
		case Location.face: return occupywhole ? face.Center(size) : face.IntrinsicToWorld(size, margin, segments, coord);
		case Location.edge: return edge.IntrinsicToWorld(size, margin, segments, coord.x);
		case Location.volume: return volume.location.ToVector() * size;
		default: return floatpos;
		}
	}

	public Vector3 Normal()
	{
		switch (location) {
		case Location.face: return face.Normal();
		case Location.edge: return edge.Normal();
		// Volume, floating and other positions all report up.
		default: return Vector3.up;
		}
	}

	public Vector3 Floating_pos()
	{
		return floatpos;
	}

	public Quaternion Floating_rot()
	{
		return floatrot;
	}

	// no child may be named like an EntityData element (type, state, id, sleep, Paper, otherdata)
	public XmlElement Save(XmlDocument xmlDoc)
	{
		// The element is named "Position", after the type.
		XmlElement node = xmlDoc.CreateElement(GetType().Name);
		node.SetAttribute("location", location.ToString());
		node.SetAttribute("layer", layer.ToString());
		switch (location) {
		case Location.face:
			node.AppendChild(face.Save(xmlDoc));
			// A whole face writes whole="True" and no cell. A cell writes "x,y", for example
			// "1,2".
			if (occupywhole)
				node.SetAttribute("whole", "True");
			else
				node.SetAttribute("cell", coord.x + "," + coord.y);
			break;
		case Location.edge:
			node.AppendChild(edge.Save(xmlDoc));
			node.SetAttribute("cell", coord.x.ToString());
			break;
		case Location.volume:
			node.AppendChild(volume.location.Save(xmlDoc));
			break;
		default:
			node.AppendChild(floatpos.Save(xmlDoc, "floatpos"));
			node.AppendChild(floatrot.Save(xmlDoc, "floatrot"));
			break;
		}
		return node;
	}

	public static Position Load(XmlElement node)
	{
		// Enum.Parse throws on a name that isn't in the enum.
		Location l = (Location)Enum.Parse(typeof(Location), node.GetAttribute("location"));
		Layer layer = (Layer)Enum.Parse(typeof(Layer), node.GetAttribute("layer"));
		switch (l) {
		case Location.face:
			Face f = Face.Load((XmlElement)node.GetElementsByTagName("Face")[0]);
			// Only the attribute's presence is checked, not its value.
			if (node.HasAttribute("whole"))
				return new Position(f, layer);
			string[] cell = node.GetAttribute("cell").Split(',');
			// The cell constructor sets the ground layer, so ChangeLayer restores the saved one.
			return new Position(f, new Pair<int>(int.Parse(cell[0]), int.Parse(cell[1]))).ChangeLayer(layer);
		case Location.edge:
			return new Position(Edge.Load((XmlElement)node.GetElementsByTagName("Edge")[0]), int.Parse(node.GetAttribute("cell"))).ChangeLayer(layer);
		case Location.volume:
			return new Position(Triple.Load((XmlElement)node.GetElementsByTagName("Triple")[0]), layer);
		default:
			// Floating and other both read the floatpos and floatrot children that Save's default
			// branch writes.
			return new Position(l, ((XmlElement)node.GetElementsByTagName("floatpos")[0]).LoadVect(),
			                    ((XmlElement)node.GetElementsByTagName("floatrot")[0]).LoadQuat()).ChangeLayer(layer);
		}
	}

	public override string ToString()
	{
		switch (location) {
		// The layer is left out for floating and other positions.
		case Location.face: return "face " + face + (occupywhole ? "" : " cell " + coord) + " " + layer;
		case Location.edge: return "edge " + edge + " cell " + coord.x + " " + layer;
		case Location.volume: return "volume " + volume + " " + layer;
		default: return location + " " + floatpos;
		}
	}
}
