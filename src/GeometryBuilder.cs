/*
 * Generates random block shapes when constructed, keeps one of each distinct shape, and logs the
 * face-connected ones. The constructor calls TryGenerateNew generateattempts times. Each call
 * grows a Level by attaching points to random faces or edges and stores it under its CanonicalRep
 * key only if that key is new. CanonicalRep rotates and mirrors the points 64 ways, shifts each
 * variant to zero with BoundToQuadrant, serializes it with SerializeList and keeps one by key
 * order. Shapes whose faces do not connect are then dropped, and PrintShape writes the rest as
 * text slices.
 */
using System.Collections;
using System.Collections.Generic;
using Utility;
using Rand = UnityEngine.Random;

public class GeometryBuilder
{
    /// <summary>
    /// Chance that a growth step attaches to a face; the remaining steps attach to an edge.
    /// </summary>
    public const float faceweight = 0.75f;
    public const float edgeweight = 0.25f;
    /// <summary>
    /// Each shape gets volume-1 growth steps in TryGenerateNew, so the default 10 gives 9 added
    /// points.
    /// </summary>
    public int volume = 10;
    /// <summary>
    /// Attempt count, not shape count: duplicates are discarded, so at most 100 shapes remain.
    /// </summary>
    public const int generateattempts = 100;

    /// <summary>
    /// Keyed by canonical string, so a later shape matching an earlier one under the tried
    /// rotations or mirror is not stored.
    /// </summary>
    private Dictionary<string, Level> levels;

    public GeometryBuilder()
    {
        Assert.Bool(volume > 0);

        levels = new Dictionary<string, Level>();

        for (var i = 0; i < generateattempts; i++)
        {
            TryGenerateNew();
        }
        var shapes = new List<Level>(levels.Values);
        RemoveFaceDisconnected(shapes);

        foreach (var level in shapes)
        {
            UnityEngine.Debug.Log(PrintShape(level));
        }
    }

    private static void PerformRotation(List<Triple> points, int rx, int ry, int rz, bool mirror)
    {
        for (var i = 0; i < points.Count; i++)
        {
            points[i] = points[i].Rotate(rx, ry, rz, mirror);
        }
    }

    /// <summary>
    /// Shifts every point so the smallest x, y and z each become 0, making the string independent
    /// of position: (2,-1,5) and (3,-1,6) become (0,0,0) and (1,0,1).
    /// </summary>
    private static void BoundToQuadrant(List<Triple> points)
    {
        var minx = 10000;
        var miny = 10000;
        var minz = 10000;

        foreach (var t in points)
        {
            if (t.x < minx)
            {
                minx = t.x;
            }
            if (t.y < miny)
            {
                miny = t.y;
            }
            if (t.z < minz)
            {
                minz = t.z;
            }
        }

        for (var i = 0; i < points.Count; i++)
        {
            var t = points[i];
            points[i] = new Triple(t.x - minx, t.y - miny, t.z - minz);
        }
    }

    /// <summary>
    /// Sorts the caller's list in place before concatenating, so the same point set in any order
    /// yields the same string.
    /// </summary>
    private static string SerializeList(List<Triple> points)
    {
        var result = string.Empty;
        
        points.Sort(new TripleComparer());

        foreach (var t in points)
        {
            result += t.ToString();
        }

        return result;
    }

    private class TripleComparer : IComparer<Triple>
    {
        /// <summary>
        /// Orders by x, then y, then z; returns 0 only when all three coordinates match.
        /// </summary>
        public int Compare(Triple x, Triple y)
        {
            if (x.x > y.x)
            {
                return 1;
            }
            if (x.x == y.x && x.y > y.y)
            {
                return 1;
            }
            if (x.x == y.x && x.y == y.y && x.z > y.z)
            {
                return 1;
            }
            if (x.x < y.x)
            {
                return -1;
            }
            if (x.y < y.y)
            {
                return -1;
            }
            if (x.z < y.z)
            {
                return -1;
            }
            return 0;
        }
    }

    /// <summary>
    /// Writes one text block per x slice of the bounding box, rows by y and columns by z, with '#'
    /// where the level has a point; a dashed separator comes between slices.
    /// </summary>
    public string PrintShape(Level l)
    {
        var minx = 10000;
        var miny = 10000;
        var minz = 10000;

        var maxx = -10000;
        var maxy = -10000;
        var maxz = -10000;

        foreach (var t in l.GetPoints())
        {
            if (t.x < minx)
            {
                minx = t.x;
            }
            if (t.y < miny)
            {
                miny = t.y;
            }
            if (t.z < minz)
            {
                minz = t.z;
            }
            if (t.x > maxx)
            {
                maxx = t.x;
            }
            if (t.y > maxy)
            {
                maxy = t.y;
            }
            if (t.z > maxz)
            {
                maxz = t.z;
            }
        }

        string result = string.Empty;
        for (var i = minx; i <= maxx; i++)
        {
            if (i > minx)
            {
                result += "\n--------\n";
            }
            for (var j = miny; j <= maxy; j++)
            {
                if (j > miny)
                {
                    result += "\n";
                }
                for (var k = minz; k <= maxz; k++)
                {
                    result += l.HasPoint(new Triple(i, j, k)) ? "#" : " ";
                }
            }
        }
        return result;
    }


    public void RemoveFaceDisconnected(List<Level> levels)
    {
        // Walks backwards so removing an entry does not shift the indices still to be visited.
        for (var i = levels.Count - 1; i >= 0; i--)
        {
            var l = levels[i];
            if (!FacesConnected(l))
            {
                levels.Remove(l);
            }
        }
    }

    public bool FacesConnected(Level l)
    {
        // Flood fill that starts from the first face, so the level needs at least one face.
        var faces = l.GetFaces();

        var visitedFaces = new List<Face>();
        var unvisitedFaces = new List<Face>();
        visitedFaces.Add(faces[0]);
        unvisitedFaces.Add(faces[0]);

        var hasAdded = true;
        while (hasAdded)
        {
            hasAdded = false;

            // Faces found in this pass are appended past index i, so they are expanded on the next
            // pass, which hasAdded triggers.
            for (var i = unvisitedFaces.Count - 1; i >= 0; i--)
            {
                var f = unvisitedFaces[i];

                var facesaround = l.GetFacesAround(f);
                foreach (var g in facesaround)
                {
                    if (!visitedFaces.Has(g))
                    {
                        hasAdded = true;
                        unvisitedFaces.Add(g);
                        visitedFaces.Add(g);
                    }
                }

                unvisitedFaces.Remove(f);
            }
        }

        return visitedFaces.Count == faces.Count;
    }

    public string CanonicalRep(Level l)
    {
        var points = l.GetPoints();
        var possibilities = new Dictionary<string, List<Triple>>();

        // 4 x 4 x 2 x 2 gives 64 rotation and mirror combinations; variants with identical strings
        // are stored once.
        for (var i = 0; i < 4; i++)
        {
            for (var j = 0; j < 4; j++)
            {
                for (var k = 0; k < 2; k++)
                {
                    for (var m = 0; m < 2; m++)
                    {
                        var variation = points.ShallowClone();

                        PerformRotation(variation, i, j, k, m > 0);

                        BoundToQuadrant(variation);

                        var str = SerializeList(variation);

                        if (!possibilities.ContainsKey(str))
                        {
                            possibilities.Add(str, variation);
                        }
                    }
                }
            }
        }

        var keys = new List<string>(possibilities.Keys);
        keys.Sort();

        // Takes the variant whose key sorts last; the returned string equals that key because
        // SerializeList sorts the same points again.
        var canonical = possibilities[keys.Last()];

        return SerializeList(canonical);
    }

    public void TryGenerateNew()
    {
        var l = new Level(false);
        // Each step picks a face with probability faceweight, otherwise an edge, and adds the
        // point given by its NormalVolume.
        for (var i = 0; i < volume-1; i++)
        {
            if (Rand.Range(0f, 1f) < faceweight)
            {
                var faces = l.GetFaces();
                var f = faces.PickRandom();
                l.AddPoint(f.NormalVolume());
            }
            else
            {
                var edges = l.GetEdges();
                var e = edges.PickRandom();
                l.AddPoint(e.NormalVolume());
            }
        }
        var name = CanonicalRep(l);
        if (!levels.ContainsKey(name))
        {
            levels.Add(name, l);
        }
    }
}
