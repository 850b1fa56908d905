using UnityEngine;
using Utility;

// the geometry of the six cell directions: Up (0,1,0), Down, North (0,0,1), South, East (1,0,0), West
public static class DirectionExtensions
{
	static readonly Triple[] triples = {
		new Triple(0, 1, 0), new Triple(0, -1, 0), new Triple(0, 0, 1),
		new Triple(0, 0, -1), new Triple(1, 0, 0), new Triple(-1, 0, 0), Triple.zero
	};

	public static Triple ToTriple(this Triple.Direction d)
	{
		return triples[(int)d];
	}

	public static Vector3 ToVector(this Triple.Direction d)
	{
		return d.ToTriple().ToVector();
	}

	public static Triple.Direction Invert(this Triple.Direction d)
	{
		return (-d.ToTriple()).ToDirection();
	}

	public static bool ParallelTo(this Triple.Direction d, Triple.Direction other)
	{
		return d != Triple.Direction.MAX && (d == other || d == other.Invert());
	}

	public static bool OrthogonalTo(this Triple.Direction d, Triple.Direction other)
	{
		return d != Triple.Direction.MAX && other != Triple.Direction.MAX && !d.ParallelTo(other);
	}

	public static Triple.Direction Cross(this Triple.Direction d, Triple.Direction other)
	{
		return Triple.Cross(d.ToTriple(), other.ToTriple()).ToDirection();
	}

	public static Pair<Vector3> TangentVectors(this Triple.Direction d)
	{
		Pair<Triple.Direction> t = MyExtensions.Tangents(d);
		return new Pair<Vector3>(t.x.ToVector(), t.y.ToVector());
	}

	public static Pair<Triple> TangentTriples(this Triple.Direction d)
	{
		Pair<Triple.Direction> t = MyExtensions.Tangents(d);
		return new Pair<Triple>(t.x.ToTriple(), t.y.ToTriple());
	}

	// n quarter turns about axis; one turn takes d to Cross(d, axis), a direction along the axis stays
	public static Triple.Direction RotateAround(this Triple.Direction d, Triple.Direction axis, int n)
	{
		if (d.ParallelTo(axis))
			return d;
		for (int i = ((n % 4) + 4) % 4; i > 0; i--)
			d = d.Cross(axis);
		return d;
	}

	// the quarter turn that carries from onto to, applied to d; the hinge direction stays
	public static Triple.Direction ParallelTransport(this Triple.Direction d, Triple.Direction from, Triple.Direction to)
	{
		if (from == to || !from.OrthogonalTo(to))
			return d;
		if (d == from) return to;
		if (d == from.Invert()) return to.Invert();
		if (d == to) return from.Invert();
		if (d == to.Invert()) return from;
		return d;
	}
}
