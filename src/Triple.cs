/*
 * Stores an immutable integer cell position and gives it vector arithmetic, conversion to and from
 * the six axis directions, quarter-turn rotation, plane neighbourhoods and XML save and load.
 * Direction offsets come from the Direction extension ToTriple, so Move, ToDirection, OrthogonalTo
 * and HandleDistance all rest on it. Equality and hashing use all three components, and a boxed
 * Volume counts as equal to its location. CompareTo orders by x, then y, then z, which is the
 * order that AddOrdered relies on.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Xml;
using Utility;

// an integer cell coordinate of the level grid; also used as an index triple by MeshData
[Serializable]
public readonly struct Triple : IEquatable<Triple>, IComparable<Triple>
{
	/// <summary>
	/// Up to West are 0 to 5. NUM is 6, the count, and MAX equals it so that it can mark "no
	/// direction".
	/// </summary>
	public enum Direction { Up, Down, North, South, East, West, NUM, MAX = NUM }

	public readonly int x;
	public readonly int y;
	public readonly int z;

	public static readonly Triple zero = new Triple(0, 0, 0);
	public static readonly Triple FarAway = new Triple(100000, 100000, 100000);

	public Triple(int _x, int _y, int _z)
	{
		x = _x;
		y = _y;
		z = _z;
	}

	public static Triple operator +(Triple a, Triple b) { return new Triple(a.x + b.x, a.y + b.y, a.z + b.z); }
	public static Triple operator -(Triple a, Triple b) { return new Triple(a.x - b.x, a.y - b.y, a.z - b.z); }
	public static Triple operator -(Triple a) { return new Triple(-a.x, -a.y, -a.z); }
	public static Triple operator *(int s, Triple a) { return new Triple(s * a.x, s * a.y, s * a.z); }
	public static Triple operator *(Triple a, int s) { return s * a; }

	public Triple Move(Direction dir)
	{
		return this + dir.ToTriple();
	}

	public Face Face(Direction dir)
	{
		return new Face(this, dir);
	}

	public Vector3 ToVector()
	{
		return new Vector3(x, y, z);
	}

	// a unit triple gives its direction, anything else MAX
	public Direction ToDirection()
	{
		for (Direction d = Direction.Up; d < Direction.NUM; d++) {
			if (d.ToTriple().Equals(this))
				return d;
		}
		return Direction.MAX;
	}

	public int ManhattanSize()
	{
		return Math.Abs(x) + Math.Abs(y) + Math.Abs(z);
	}

	public bool OrthogonalTo(Direction dir)
	{
		Triple d = dir.ToTriple();
		return x * d.x + y * d.y + z * d.z == 0;
	}

	public static Triple Cross(Triple a, Triple b)
	{
		// Example: Cross((1,0,0), (0,1,0)) gives (0·0−0·1, 0·0−1·0, 1·1−0·0) = (0,0,1).
		return new Triple(a.y * b.z - a.z * b.y, a.z * b.x - a.x * b.z, a.x * b.y - a.y * b.x);
	}

	// rx, ry, rz quarter turns about x, y and z, then a mirror of x
	public Triple Rotate(int rx, int ry, int rz, bool mirror)
	{
		Triple t = this;
		// All turns about x come first, then those about y, then those about z, and quarter turns
		// about different axes do not commute, so this order matters. One x turn takes (0,1,0) to
		// (0,0,1).
		for (int i = 0; i < rx; i++) t = new Triple(t.x, -t.z, t.y);
		for (int i = 0; i < ry; i++) t = new Triple(t.z, t.y, -t.x);
		for (int i = 0; i < rz; i++) t = new Triple(-t.y, t.x, t.z);
		return mirror ? new Triple(-t.x, t.y, t.z) : t;
	}

	// the cells at distance j from this one in the plane across side
	public List<Triple> GetDiamondAround(int j, Direction side)
	{
		Pair<Triple> tans = side.TangentTriples();
		List<Triple> result = new List<Triple>();
		// For j = 2, a runs from −2 to 2 with b = 0,1,2,1,0. The rows with b ≠ 0 add both signs,
		// giving 8 cells, which is 4j for any j above zero, while j = 0 gives the cell itself
		// once.
		for (int a = -j; a <= j; a++) {
			int b = j - Math.Abs(a);
			result.Add(this + a * tans.x + b * tans.y);
			if (b != 0)
				result.Add(this + a * tans.x - b * tans.y);
		}
		return result;
	}

	// cell distance from a to b when they differ along one axis only, dir pointing from a to b; otherwise -1
	public static int HandleDistance(Triple a, Triple b, out Direction dir)
	{
		Triple d = b - a;
		int dist = d.ManhattanSize();
		dir = Direction.MAX;
		// Example: from (1,1,1) to (1,4,1), d = (0,3,0) touches one axis, so the result is 3 and
		// dir comes from (0,1,0). Going to (2,4,1) changes two axes, so the result is −1 and dir
		// is left as MAX.
		if (dist == 0 || (d.x != 0 ? 1 : 0) + (d.y != 0 ? 1 : 0) + (d.z != 0 ? 1 : 0) != 1)
			return -1;
		dir = new Triple(Math.Sign(d.x), Math.Sign(d.y), Math.Sign(d.z)).ToDirection();
		return dist;
	}

	public int CompareTo(Triple other)
	{
		if (x != other.x) return x.CompareTo(other.x);
		if (y != other.y) return y.CompareTo(other.y);
		return z.CompareTo(other.z);
	}

	public bool Equals(Triple other)
	{
		return x == other.x && y == other.y && z == other.z;
	}

	public override bool Equals(object obj)
	{
		// Volume.Equals passes back to this method and Volume hashes its location, so Triple and
		// Volume compare equal in either order with matching hash codes.
		if (obj is Volume)
			return Equals(((Volume)obj).location);
		return obj is Triple && Equals((Triple)obj);
	}

	public override int GetHashCode()
	{
		// The products can exceed int range; in C#'s default unchecked context they wrap instead
		// of throwing.
		return (x * 73856093) ^ (y * 19349663) ^ (z * 83492791);
	}

	public override string ToString()
	{
		return "(" + x + "," + y + "," + z + ")";
	}

	public XmlElement Save(XmlDocument xmlDoc)
	{
		XmlElement node = xmlDoc.CreateElement(GetType().Name);
		node.SetAttribute("x", x.ToString(CultureInfo.InvariantCulture));
		node.SetAttribute("y", y.ToString(CultureInfo.InvariantCulture));
		node.SetAttribute("z", z.ToString(CultureInfo.InvariantCulture));
		return node;
	}

	public static Triple Load(XmlElement node)
	{
		// A missing attribute reads as an empty string, and int.Parse then throws a
		// FormatException.
		return new Triple(int.Parse(node.GetAttribute("x"), CultureInfo.InvariantCulture),
		                  int.Parse(node.GetAttribute("y"), CultureInfo.InvariantCulture),
		                  int.Parse(node.GetAttribute("z"), CultureInfo.InvariantCulture));
	}
}
