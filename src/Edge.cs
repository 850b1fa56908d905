/*
 * Describes an edge as the pair of cube faces that meet there, each face being a volume cell plus
 * the side it faces. Every query first picks one of three cases: both faces on one cell, faces on
 * different cells with the same side, or different cells at right angles. From that case it
 * derives the centre, tangent, normal and neighbouring cells. Center_Triple_Doubled keeps integer
 * coordinates by doubling them, Center gives the float form, and ToMesh turns centre and tangent
 * into a thin box.
 */
using System;
using System.Collections.Generic;

/// <summary>
/// Value type identified by its two faces; Equals treats (a, b) and (b, a) as the same edge.
/// </summary>
public struct Edge : IEquatable<Edge> {
	public readonly Pair<Face> parents;

	public Edge (Pair<Face> _parents) {
		parents = _parents;
	}
	public Edge (Face a, Face b) {
		parents = new Pair<Face>(a, b);
	}

	/// <summary>
	/// Reads the first x and y elements, each wrapping a saved Face, in the layout Save writes.
	/// </summary>
	public static Edge Load (System.Xml.XmlElement node) {
		Face x = Face.Load((System.Xml.XmlElement) node.GetElementsByTagName("x")[0]);
		Face y = Face.Load((System.Xml.XmlElement) node.GetElementsByTagName("y")[0]);
		
		return new Edge(x, y);
	}
	public System.Xml.XmlElement Save (System.Xml.XmlDocument xmlDoc) {
		System.Xml.XmlElement element = xmlDoc.CreateElement(this.GetType().Name);

		System.Xml.XmlElement p0 = xmlDoc.CreateElement("x");
		p0.AppendChild(parents.x.Save(xmlDoc));
		element.AppendChild(p0);
		
		System.Xml.XmlElement p1 = xmlDoc.CreateElement("y");
		p1.AppendChild(parents.y.Save(xmlDoc));
		element.AppendChild(p1);

		return element;
	}

	public override string ToString () {
		return parents.ToString();
	}

	public bool HasFace (Face f) {
		return (parents.x.Equals(f) || parents.y.Equals(f));
	}

	/// <summary>
	/// In doubled coordinates adding the tangent moves half a cell from the centre, so both
	/// returned ends are still doubled.
	/// </summary>
	public Pair<Triple> EndPointTriples_Doubled () {
		Triple center = Center_Triple_Doubled();
		Triple tangent = Tangent();
		return new Pair<Triple>(
			center + tangent,
			center - tangent
		);
	}
	public Pair<UnityEngine.Vector3> EndPoints (float size) {
		UnityEngine.Vector3 center = Center(size);
		UnityEngine.Vector3 tangent = Tangent().ToVector() * size; // Length of tangent is the size
		return new Pair<UnityEngine.Vector3>(
			center + (tangent/2f),
			center - (tangent/2f)
		);
	}
	/// <summary>
	/// Returns the middle of segment coord when the edge, shortened by margin, is split into
	/// segments equal parts. Example: size 1, margin 0.2, segments 4 puts a and b 0.4 either side
	/// of the centre with a 0.2 step, so coord 0 lies 0.1 from a and coord 3 lies 0.1 from b.
	/// </summary>
	public UnityEngine.Vector3 IntrinsicToWorld (float size, float margin, int segments, int coord) {
		UnityEngine.Vector3 center = Center(size);
		UnityEngine.Vector3 tangent = Tangent().ToVector();
		UnityEngine.Vector3 a = center + (tangent * (size-margin) / 2f);
		UnityEngine.Vector3 b = center - (tangent * (size-margin) / 2f);

		UnityEngine.Vector3 step = (b-a) / segments;

		return a + (coord + 0.5f) * step;
	}

	/// <summary>
	/// Returns twice the edge centre so half-cell positions stay integers. Example: one cell at
	/// (0,0,0) with sides whose ToTriple are (0,1,0) and (1,0,0) gives (1,1,0), the doubled form of
	/// (0.5,0.5,0).
	/// </summary>
	public Triple Center_Triple_Doubled () {
		Triple vol0 = parents.x.parent;
		Triple vol1 = parents.y.parent;
		Triple dir0 = parents.x.side.ToTriple();
		Triple dir1 = parents.y.side.ToTriple();
		// If facing the same location
		if (parents.x.parent.Equals(parents.y.parent)) {
			return (vol0 * 2) + (dir0 + dir1);
		}
		// If facing the same direction
		if (parents.x.side == parents.y.side) {
			return vol0 + vol1 + dir0;
		}
		// Is perpendicular
		return (vol0 * 2) + (vol1 - vol0);
	}
	/// <summary>
	/// Each branch returns exactly half the matching Center_Triple_Doubled result, so a change to
	/// one case must be made in both methods.
	/// </summary>
	public UnityEngine.Vector3 Center (float size) {
		UnityEngine.Vector3 vol0 = parents.x.parent.ToVector();
		UnityEngine.Vector3 vol1 = parents.y.parent.ToVector();
		UnityEngine.Vector3 dir0 = parents.x.side.ToVector();
		UnityEngine.Vector3 dir1 = parents.y.side.ToVector();
		// If facing the same location
		if (parents.x.parent.Equals(parents.y.parent)) {
			return vol0 + ((dir0 + dir1)/2);
		}
		// If facing the same direction
		if (parents.x.side == parents.y.side) {
			return ((vol0 + vol1)/2) + (dir0/2);
		}
		// Is perpendicular
		return vol0 + ((vol1 - vol0)/2);
	}
	/// <summary>
	/// Swapping x and y flips the sign in both cases, so EndPoints swap their order too.
	/// </summary>
	public Triple Tangent () {
		// If the sides are different (and perpendicular)
		// the tangent between is via the cross product
		if (parents.x.side != parents.y.side) {
			return Triple.Cross(parents.x.side.ToTriple(), parents.y.side.ToTriple());
		}
		// If the sides are the same, we need to get the relative direction between the volumes
		var i = (parents.x.parent.x - parents.y.parent.x);
		var j = (parents.x.parent.y - parents.y.parent.y);
		var k = (parents.x.parent.z - parents.y.parent.z);

		Triple dir = new Triple(i, j, k);
		
		return Triple.Cross(parents.x.side.ToTriple(), dir);
	}

	public bool Equals (Edge other) {
		return (
			(parents.x.Equals(other.parents.x) && parents.y.Equals(other.parents.y)) ||
			(parents.x.Equals(other.parents.y) && parents.y.Equals(other.parents.x))
		);
	}
	
	/// <summary>
	/// Returns cells that border the edge besides its parents: three when both faces share a cell,
	/// two for coplanar faces, and one for a perpendicular pair, where both faces look into the
	/// same cell.
	/// </summary>
	public List<Triple> NeighbouringVolumes () {
		List<Triple> ret = new List<Triple>();
		// The simple case if the parents have the same volume
		if (parents.x.parent.Equals(parents.y.parent)) {
			ret.Add(parents.x.parent.Move(parents.x.side));
			ret.Add(parents.y.parent.Move(parents.y.side));
			ret.Add(parents.y.parent.Move(parents.y.side).Move(parents.x.side)); // the volume across
			return ret;
		}
		// If parents has a different volume, but has the same side
		if (parents.x.side == parents.y.side) {
			ret.Add(parents.x.parent.Move(parents.x.side));
			ret.Add(parents.y.parent.Move(parents.y.side));
			return ret;
		}
		// If parents has a different volume,
		// then it must be that the parent volumes are perpendicular
		ret.Add(parents.x.parent.Move(parents.x.side)); // Equal to parents.y.parent.Move(parents.y.side.Invert())
		return ret;
	}

	/// <summary>
	/// For perpendicular sides this points diagonally between them; for equal sides it is that
	/// side.
	/// </summary>
	public UnityEngine.Vector3 Normal () {
		return (parents.x.side.ToVector() + parents.y.side.ToVector()).normalized;
	}

	/// <summary>
	/// The diagonal cell past both faces when they share a cell, otherwise the cell in front of x's
	/// face.
	/// </summary>
	public Triple NormalVolume () {
		// The simple case if the parents have the same volume
		if (parents.x.parent.Equals(parents.y.parent)) {
			return parents.x.parent + parents.x.side.ToTriple() + parents.y.side.ToTriple();
		}
		// If parents has a different volume, but has the same side
		if (parents.x.side == parents.y.side) {
			return parents.x.parent + parents.x.side.ToTriple();
		}
		// If parents has a different volume,
		// then it must be that the parent volumes are perpendicular
		return parents.x.parent + parents.x.side.ToTriple();
	}

	public Triple.Direction GetRelativePosition () {
		// If the volumes are the same, the direction is simply one of the parent directions.
		if (parents.x.parent.Equals(parents.y.parent)) {
			return parents.y.side;
		}
		// If parents has a different volume, but has the same side,
		// then Triple direction towards the volume is the relative position
		if (parents.x.side == parents.y.side) {
			return (parents.y.parent - parents.x.parent).ToDirection();
		}
		// If parents has a different volume,
		// then it must be that the parent volumes are perpendicular
		// and the y direction is the relative direction to the center point of x
		return parents.y.side.Invert();
	}

	/// <summary>
	/// Builds a closed box along the edge with length size minus extent and an extent-by-extent
	/// cross-section, framed by x's side and its cross product with the tangent. Example: size 1,
	/// extent 0.1 gives a bar 0.9 long and 0.1 thick.
	/// </summary>
	public MeshData ToMesh (float size, float extent) {
		MeshData data = new MeshData();
		UnityEngine.Vector3 tangent = Tangent().ToVector();
		UnityEngine.Vector3 normal = parents.x.side.ToVector();
		UnityEngine.Vector3 center = Center(size);
		Pair<UnityEngine.Vector3> binormals = new Pair<UnityEngine.Vector3>(normal, UnityEngine.Vector3.Cross(normal, tangent));

		// Length of tangent is the size
		// Tangent adjusted for facewalls
		size -= extent;
		UnityEngine.Vector3 _1 = (center - (tangent * size/2f)) + ((binormals.x * extent)/2f) + ((binormals.y * extent)/2f);
		UnityEngine.Vector3 _2 = (center - (tangent * size/2f)) + ((binormals.x * extent)/2f) - ((binormals.y * extent)/2f);
		UnityEngine.Vector3 _3 = (center - (tangent * size/2f)) - ((binormals.x * extent)/2f) - ((binormals.y * extent)/2f);
		UnityEngine.Vector3 _4 = (center - (tangent * size/2f)) - ((binormals.x * extent)/2f) + ((binormals.y * extent)/2f);
		data.AddQuad(_1, _2, _3, _4);
		UnityEngine.Vector3 _5 = (center + (tangent * size/2f)) + ((binormals.x * extent)/2f) + ((binormals.y * extent)/2f);
		UnityEngine.Vector3 _6 = (center + (tangent * size/2f)) + ((binormals.x * extent)/2f) - ((binormals.y * extent)/2f);
		UnityEngine.Vector3 _7 = (center + (tangent * size/2f)) - ((binormals.x * extent)/2f) - ((binormals.y * extent)/2f);
		UnityEngine.Vector3 _8 = (center + (tangent * size/2f)) - ((binormals.x * extent)/2f) + ((binormals.y * extent)/2f);
		// Second end cap, wound in the opposite order to the first; the remaining four quads are
		// the long sides.
		data.AddQuad(_6, _5, _8, _7);
		data.AddQuad(_1, _5, _6, _2);
		data.AddQuad(_3, _7, _8, _4);
		data.AddQuad(_1, _4, _8, _5);
		data.AddQuad(_2, _6, _7, _3);
		return data;
	}
}
