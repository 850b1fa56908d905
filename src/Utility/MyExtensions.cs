/*
 * Gathers static helpers shared by the game's scripts: list and array conveniences, random picks
 * and shuffles through UnityEngine.Random, the tangent pair of each cube side, vector geometry,
 * XML save and load of vectors and quaternions, a canonical text form for integer lists, and
 * integer matrix routines. The matrix routines form one path. reduced_row_echelon reduces a copy
 * with fraction-free row operations, and NormalizeRow and Gcd keep each row small with a positive
 * leading value. columns_with_more_than_one_nonzero then counts the columns still shared by
 * several rows, and print_matrix renders any matrix as text.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text;
using System.Xml;

namespace Utility
{
	// helpers the game's scripts share: lists and arrays, direction tangents, vectors, xml and matrices
	public static class MyExtensions
	{
		// (x, y) with Cross(x, y) == side
		public static Pair<Triple.Direction> Tangents(Triple.Direction side)
		{
			// Opposite sides list the same two tangents swapped, which flips the sign of the cross
			// product. NUM or MAX gives (MAX, MAX).
			switch (side) {
			case Triple.Direction.Up: return new Pair<Triple.Direction>(Triple.Direction.North, Triple.Direction.East);
			case Triple.Direction.Down: return new Pair<Triple.Direction>(Triple.Direction.East, Triple.Direction.North);
			case Triple.Direction.North: return new Pair<Triple.Direction>(Triple.Direction.East, Triple.Direction.Up);
			case Triple.Direction.South: return new Pair<Triple.Direction>(Triple.Direction.Up, Triple.Direction.East);
			case Triple.Direction.East: return new Pair<Triple.Direction>(Triple.Direction.Up, Triple.Direction.North);
			case Triple.Direction.West: return new Pair<Triple.Direction>(Triple.Direction.North, Triple.Direction.Up);
			default: return new Pair<Triple.Direction>(Triple.Direction.MAX, Triple.Direction.MAX);
			}
		}

		public static T[] ToArray<T>(this Pair<T> p)
		{
			return new T[] { p.x, p.y };
		}

		public static int IndexOf<T>(this T[] array, T item)
		{
			return Array.IndexOf(array, item);
		}

		public static bool Has<T>(this List<T> list, T item)
		{
			return list.Contains(item);
		}

		public static void AddUnique<T>(this List<T> list, T item)
		{
			if (!list.Contains(item))
				list.Add(item);
		}

		// inserts item so that a sorted list stays sorted
		public static void AddOrdered<T>(this List<T> list, T item) where T : IComparable<T>
		{
			// BinarySearch returns an equal item's index or the complement of the insertion point:
			// adding 4 to [1,3,5] gets ~2, so 4 goes in at index 2. The list must already be
			// sorted by CompareTo.
			int i = list.BinarySearch(item);
			list.Insert(i < 0 ? ~i : i, item);
		}

		public static List<T> ShallowClone<T>(this List<T> list)
		{
			return new List<T>(list);
		}

		public static T Last<T>(this List<T> list)
		{
			// An empty list throws ArgumentOutOfRangeException here, and so does PickRandom, whose
			// Range(0, 0) gives 0.
			return list[list.Count - 1];
		}

		public static T PickRandom<T>(this List<T> list)
		{
			return list[UnityEngine.Random.Range(0, list.Count)];
		}

		public static void Shuffle<T>(this List<T> list)
		{
			// Fisher–Yates shuffle: the int Range excludes its upper bound, so j runs over 0..i
			// and each slot swaps with itself or an earlier one.
			for (int i = list.Count - 1; i > 0; i--) {
				int j = UnityEngine.Random.Range(0, i + 1);
				T t = list[i];
				list[i] = list[j];
				list[j] = t;
			}
		}

		// n points spread evenly over a sphere (a golden-angle spiral)
		public static List<Vector3> PointsOnSphere(int n, float radius)
		{
			List<Vector3> points = new List<Vector3>();
			// inc is the golden angle, about 2.4 radians. y steps evenly inside (−1, 1); for
			// example, n = 4 gives −0.75, −0.25, 0.25 and 0.75. r keeps each point on the unit
			// sphere before scaling, and n = 0 gives an empty list.
			float inc = Mathf.PI * (3 - Mathf.Sqrt(5));
			float off = 2f / n;
			for (int k = 0; k < n; k++) {
				float y = k * off - 1 + off / 2;
				float r = Mathf.Sqrt(1 - y * y);
				float phi = k * inc;
				points.Add(new Vector3(Mathf.Cos(phi) * r, y, Mathf.Sin(phi) * r) * radius);
			}
			return points;
		}

		public static float PointSegmentDistance(this Vector3 p, Vector3 a, Vector3 b)
		{
			Vector3 ab = b - a;
			// t is p's projection along ab, clamped to 0..1 so the nearest point stays on the
			// segment. For p = (2,1,0), a = 0 and b = (1,0,0), t clamps to 1 and the distance is
			// 1. A zero-length segment uses a.
			float t = ab.sqrMagnitude > 0 ? Mathf.Clamp01(Vector3.Dot(p - a, ab) / ab.sqrMagnitude) : 0;
			return Vector3.Distance(p, a + t * ab);
		}

		// two unit vectors orthogonal to v and to each other
		public static Pair<Vector3> GetNormalVectors(this Vector3 v)
		{
			// v is crossed with up unless v lies within about 26° of vertical, where that cross
			// product would be too short. A zero v yields two zero vectors.
			Vector3 other = Mathf.Abs(v.normalized.y) < 0.9f ? Vector3.up : Vector3.right;
			Vector3 a = Vector3.Cross(v, other).normalized;
			return new Pair<Vector3>(a, Vector3.Cross(v.normalized, a));
		}

		public static Color Approx(this Color c)
		{
			return ColorProfileManager.Approx(c);
		}

		static string F(float f)
		{
			// The "R" round-trip format and the invariant culture let LoadVect and LoadQuat read
			// back the same float, with '.' as the decimal point whatever the system locale.
			return f.ToString("R", CultureInfo.InvariantCulture);
		}

		static float AttrFloat(XmlElement node, string name)
		{
			return float.Parse(node.GetAttribute(name), CultureInfo.InvariantCulture);
		}

		public static XmlElement Save(this Vector3 v, XmlDocument xmlDoc, string name)
		{
			XmlElement node = xmlDoc.CreateElement(name);
			node.SetAttribute("x", F(v.x));
			node.SetAttribute("y", F(v.y));
			node.SetAttribute("z", F(v.z));
			return node;
		}

		public static XmlElement Save(this Quaternion q, XmlDocument xmlDoc, string name)
		{
			XmlElement node = xmlDoc.CreateElement(name);
			node.SetAttribute("x", F(q.x));
			node.SetAttribute("y", F(q.y));
			node.SetAttribute("z", F(q.z));
			node.SetAttribute("w", F(q.w));
			return node;
		}

		public static Vector3 LoadVect(this XmlElement node)
		{
			return new Vector3(AttrFloat(node, "x"), AttrFloat(node, "y"), AttrFloat(node, "z"));
		}

		public static Quaternion LoadQuat(this XmlElement node)
		{
			return new Quaternion(AttrFloat(node, "x"), AttrFloat(node, "y"), AttrFloat(node, "z"), AttrFloat(node, "w"));
		}

		public static string GetInnerText(this XmlElement node, string name)
		{
			// Matches descendants at any depth and takes the first; check HasInnerText first,
			// because no match throws here.
			return node.GetElementsByTagName(name)[0].InnerText;
		}

		public static bool HasInnerText(this XmlElement node, string name)
		{
			return node.GetElementsByTagName(name).Count > 0;
		}

		// "a,b,c" of the sorted values, one string for the same set in any order
		public static string ToStringRep(this List<int> list)
		{
			// Sorts a copy and leaves the caller's order alone: [3,1,2] gives "1,2,3", duplicates
			// stay, and an empty list gives an empty string.
			List<int> sorted = new List<int>(list);
			sorted.Sort();
			return string.Join(",", sorted);
		}

		public static List<int> FromStringRep(string s)
		{
			List<int> result = new List<int>();
			foreach (string part in s.Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries))
				result.Add(int.Parse(part));
			return result;
		}

		public static void intersperse(this List<string> list, string separator)
		{
			for (int i = list.Count - 1; i > 0; i--)
				list.Insert(i, separator);
		}

		public static string concat(string[] strings)
		{
			return string.Concat(strings);
		}

		public static string print_matrix(int[,] m)
		{
			StringBuilder sb = new StringBuilder();
			for (int i = 0; i < m.GetLength(0); i++) {
				for (int j = 0; j < m.GetLength(1); j++)
					sb.Append(j > 0 ? " " : "").Append(m[i, j]);
				sb.Append('\n');
			}
			return sb.ToString();
		}

		// integer Gauss-Jordan elimination: each pivot column is zero outside its pivot row, rows divided by their gcd
		public static int[,] reduced_row_echelon(this int[,] matrix)
		{
			int rows = matrix.GetLength(0), cols = matrix.GetLength(1);
			int[,] m = (int[,])matrix.Clone();
			int r = 0;
			for (int c = 0; c < cols && r < rows; c++) {
				int p = r;
				while (p < rows && m[p, c] == 0) p++;
				if (p == rows) continue;
				for (int j = 0; j < cols; j++) {
					int t = m[p, j]; m[p, j] = m[r, j]; m[r, j] = t;
				}
				// Rows above the pivot are cleared too. Each row becomes row·a − pivotRow·b,
				// zeroing column c without division: pivot (2,4) and row (3,1) give (0,−10), which
				// NormalizeRow turns into (0,1). Products can exceed int range before that
				// division, and then they wrap.
				for (int i = 0; i < rows; i++) {
					if (i == r || m[i, c] == 0) continue;
					int a = m[r, c], b = m[i, c];
					for (int j = 0; j < cols; j++)
						m[i, j] = m[i, j] * a - m[r, j] * b;
					NormalizeRow(m, i);
				}
				NormalizeRow(m, r);
				r++;
			}
			return m;
		}

		static void NormalizeRow(int[,] m, int row)
		{
			// first ends as the row's first nonzero entry, and dividing by g with that entry's
			// sign makes it positive. An all-zero row has g = 0 and is left unchanged.
			int g = 0, first = 0;
			for (int j = 0; j < m.GetLength(1); j++) {
				g = Gcd(g, Math.Abs(m[row, j]));
				if (first == 0) first = m[row, j];
			}
			if (g == 0) return;
			if (first < 0) g = -g;
			for (int j = 0; j < m.GetLength(1); j++)
				m[row, j] /= g;
		}

		static int Gcd(int a, int b)
		{
			return b == 0 ? a : Gcd(b, a % b);
		}

		public static int columns_with_more_than_one_nonzero(this int[,] m)
		{
			int count = 0;
			for (int j = 0; j < m.GetLength(1); j++) {
				int nonzero = 0;
				for (int i = 0; i < m.GetLength(0); i++)
					if (m[i, j] != 0) nonzero++;
				// After reduced_row_echelon, every pivot column holds a single nonzero entry, so
				// only non-pivot columns are counted.
				if (nonzero > 1) count++;
			}
			return count;
		}
	}
}
