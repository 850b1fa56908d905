/*
 * Represents one square face of a grid cell, identified by the cell's Triple (parent) and a
 * Direction (side); equality and ordering compare both fields. The geometric methods place the
 * face the same way: parent scaled by size, plus half a size along the side vector, with the
 * side's two tangent vectors spanning the square. From that frame it builds a plain quad, a
 * bordered and segmented visual mesh and a collision quad. It also maps face grid coordinates to
 * Positions on the face or on a bordering Edge, and tests adjacency between faces. It saves to XML
 * as a Triple child plus a "side" element and loads back from that form.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using System.Xml;
using Utility;

/// <summary>
/// Because this is a struct, default(Face) always exists: a default parent with the zero-valued
/// side. FaceOtherSideOf returns that value when the edge does not touch this face.
/// </summary>
[Serializable()]
public struct Face: IEquatable<Face>, IComparable<Face>
{
    /// <summary>
    /// Cell that owns the face; the geometric methods multiply it by the cell size to get the
    /// cell's world position.
    /// </summary>
    public readonly Triple parent;
    /// <summary>
    /// Which side of the parent cell the face lies on; it gives both the outward normal and,
    /// through its tangents, the two in-face axes.
    /// </summary>
    public readonly Triple.Direction side;

    public Face(Triple _parent, Triple.Direction _side)
    {
        parent = _parent;
        side = _side;
    }

	/// <summary>
	/// Orders lexicographically: parents first, and side only breaks ties between faces of the same
	/// cell.
	/// </summary>
	public int CompareTo(Face other) 
	{
		int result = parent.CompareTo(other.parent);
		if(result != 0)
			return result;
		return side.CompareTo(other.side);
	}

    /// <summary>
    /// Takes the first "Triple" and the first "side" element found anywhere under node, so nested
    /// elements with those tags would be picked up too.
    /// </summary>
    public static Face Load(XmlElement node)
    {
        Triple _parent = Triple.Load((XmlElement)node.GetElementsByTagName("Triple")[0]);
        // Enum.Parse throws if the text is neither a Direction member name nor a number.
        Triple.Direction _side = (Triple.Direction)Enum.Parse(typeof(Triple.Direction), node.GetElementsByTagName("side")[0].InnerText);
        Face loaded = new Face(_parent, _side);
        return loaded;
    }

    /// <summary>
    /// Pairs Triple.FarAway with Direction.MAX, the same side value GetEdgeDirection returns when
    /// no candidate is closer than its cap.
    /// </summary>
    public static Face FarAway()
    {
        return new Face(Triple.FarAway, Triple.Direction.MAX);
    }

    public XmlElement Save(XmlDocument xmlDoc, string name)
    {
        XmlElement node = xmlDoc.CreateElement(name);

        node.AppendChild(parent.Save(xmlDoc));

        XmlElement sideNode = xmlDoc.CreateElement("side");
        // Load parses this text back with Enum.Parse, so EnumStrings must spell each side the way
        // Enum.Parse accepts it.
        sideNode.InnerText = EnumStrings<Triple.Direction>.GetString((int)side);
        node.AppendChild(sideNode);

        return node;
    }

    public XmlElement Save(XmlDocument xmlDoc)
    {
        // Uses the runtime type name, "Face", as the element name.
        return Save(xmlDoc, this.GetType().Name);
    }

	public bool Equals(Face other) 
	{
		return this.side == other.side && this.parent.Equals(other.parent);
	}

    /// <summary>
    /// Picks which of the four in-plane directions points toward edge e. Each candidate's boundary
    /// midpoint is faceCenter plus half a size along that direction, and the candidate nearest e's
    /// centre wins. Example with size 1: an edge on the +x border is 0 away from the +x midpoint,
    /// about 0.71 from the tangent-y midpoints and 1 from the -x one.
    /// </summary>
    public Triple.Direction GetEdgeDirection(Edge e)
    {
        float size = VoxelRenderer.edgesize;
        Vector3 edgeCenter = e.Center(size);
        Vector3 faceCenter = this.Center(size);
        // Upper bound on accepted distance: if all four candidates are 100 or more away, the
        // result stays MAX.
        float lowestDist = 100.0f;
        Triple.Direction result = Triple.Direction.MAX;

        // Candidates are tried in the order x, -x, y, -y, the same order as EdgeDirections.
        // Because the test is strict, the earlier candidate wins a tie.
        Pair<Triple.Direction> tangents = this.TangentDirections();

        {
            Triple.Direction td = tangents.x;
            Vector3 neighbourCenter = faceCenter + td.ToVector() * size / 2;
            float dist = Vector3.Distance(neighbourCenter, edgeCenter);
            if (dist < lowestDist)
            {
                lowestDist = dist;
                result = td;
            }
        }

        {
            Triple.Direction td = tangents.x.Invert();
            Vector3 neighbourCenter = faceCenter + td.ToVector() * size / 2;
            float dist = Vector3.Distance(neighbourCenter, edgeCenter);
            if (dist < lowestDist)
            {
                lowestDist = dist;
                result = td;
            }
        }

        {
            Triple.Direction td = tangents.y;
            Vector3 neighbourCenter = faceCenter + td.ToVector() * size / 2;
            float dist = Vector3.Distance(neighbourCenter, edgeCenter);
            if (dist < lowestDist)
            {
                lowestDist = dist;
                result = td;    
            }
        }

        {
            Triple.Direction td = tangents.y.Invert();
            Vector3 neighbourCenter = faceCenter + td.ToVector() * size / 2;
            float dist = Vector3.Distance(neighbourCenter, edgeCenter);
            if (dist < lowestDist)
            {
                lowestDist = dist;
                result = td;
            }
        }
		return result;
    }

    //must define this face as either input(x) or output(y) of edge
    public Face FaceOtherSideOf(Edge e)
    {
        // If both parents equal this face, the y parent is returned. If neither matches, a default
        // Face is returned rather than an exception.
        if(e.parents.x.Equals(this))
            return e.parents.y;
        else if(e.parents.y.Equals(this))
            return e.parents.x;
        else return new Face();
    }

    public override string ToString()
    {
        return "(" + parent.ToString() + "," + side.ToString() + ")";
    }

    /// <summary>
    /// Example: parent (1,0,0), a side whose vector is (0,1,0), size 2 → (2,0,0) + (0,1,0) =
    /// (2,1,0), the middle of the cell's top square.
    /// </summary>
    public Vector3 Center(float size)
    {
        Vector3 normal = side.ToVector();
        Vector3 parentP = parent.ToVector() * size;
        Vector3 pointP = parentP + (normal * size) / 2;
        return pointP;
    }

    /// <summary>
    /// Adds one full-size quad with UVs covering the whole 0..1 texture. Corners go +x+y, +x−y,
    /// −x−y, −x+y in tangent terms, the same winding as ToCollisionMesh.
    /// </summary>
    public void AppendSimpleMesh(float size, MeshData mesh)
    {
        Pair<Vector3> tangents = side.TangentVectors();
        Vector3 c = Center(size);
        Vector3 p1 = c + (tangents.x * size / 2) + (tangents.y * size / 2);
        Vector3 p2 = c + (tangents.x * size / 2) - (tangents.y * size / 2);
        Vector3 p3 = c - (tangents.x * size / 2) - (tangents.y * size / 2);
        Vector3 p4 = c - (tangents.x * size / 2) + (tangents.y * size / 2);
        Vector2 uv1 = new Vector2(1, 1);
        Vector2 uv2 = new Vector2(1, 0);
        Vector2 uv3 = new Vector2(0, 0);
        Vector2 uv4 = new Vector2(0, 1);
        mesh.AddQuad(p1, p2, p3, p4, uv1, uv2, uv3, uv4);
    }

    /// <summary>
    /// Builds the framed face: four corner squares of side margin, four border strips split into
    /// segments pieces, and a segments×segments centre grid. All of them sit in the face plane.
    /// segments must be at least 1, because both step vectors divide by it.
    /// </summary>
    public MeshData ToVisualMesh(float size, float margin, int segments)
    {
        MeshData data = new MeshData();

        Vector3 normal = side.ToVector();
        Pair<Vector3> tangents = side.TangentVectors();

        Vector3 parentP = parent.ToVector() * size;

        // UVs select atlas regions inset by 0.01 so samples stay off region seams. The centre uses
        // u 0..0.5 and v 0.5..1, the strips use u 0..0.5 and v 0..0.25, and the corners use u
        // 0.75..1 and v 0..0.25. Example: uvE = (0.01, 0.51).
        float bordersizeUV = 0.01f;
        Vector2 uvE = new Vector2(0 + bordersizeUV, 0.5f + bordersizeUV);
        Vector2 uvBL = new Vector2(0 + bordersizeUV, 1 - bordersizeUV);
        Vector2 uvL = new Vector2(0.5f - bordersizeUV, 1 - bordersizeUV);
        Vector2 uvBR = new Vector2(0.5f - bordersizeUV, 0.5f + bordersizeUV);
        Vector2 uvRBL = new Vector2(0 + bordersizeUV, 0.25f - bordersizeUV);
        Vector2 uvRBR = new Vector2(0.5f - bordersizeUV, 0.25f - bordersizeUV);
        Vector2 uvRTR = new Vector2(0.5f - bordersizeUV, 0 + bordersizeUV);
        Vector2 uvRTL = new Vector2(0 + bordersizeUV, 0 + bordersizeUV);

        Vector2 uvBBL = new Vector2(0.75f + bordersizeUV, 0.25f - bordersizeUV);
        Vector2 uvBBR = new Vector2(1 - bordersizeUV, 0.25f - bordersizeUV);
        Vector2 uvBTR = new Vector2(1 - bordersizeUV, 0 + bordersizeUV);
        Vector2 uvBTL = new Vector2(0.75f + bordersizeUV, 0 + bordersizeUV);

        Vector3 c = parentP + (normal * size / 2);

        //Outer border
        Vector3 bl = c + (tangents.x * size / 2) + (tangents.y * size / 2);
        Vector3 br = c + (tangents.x * size / 2) - (tangents.y * size / 2);
        Vector3 tr = c - (tangents.x * size / 2) - (tangents.y * size / 2);
        Vector3 tl = c - (tangents.x * size / 2) + (tangents.y * size / 2);

        // Inner square pulled in by margin on every side; the strips and the centre grid are laid
        // out from these corners.
        Vector3 bl2 = c + (tangents.x * (size / 2 - margin)) + (tangents.y * (size / 2 - margin));
        Vector3 br2 = c + (tangents.x * (size / 2 - margin)) - (tangents.y * (size / 2 - margin));
        Vector3 tr2 = c - (tangents.x * (size / 2 - margin)) - (tangents.y * (size / 2 - margin));
        Vector3 tl2 = c - (tangents.x * (size / 2 - margin)) + (tangents.y * (size / 2 - margin));

        // upperSegment steps from bl2 toward br2 (the −tangent.y direction) and rightSegment steps
        // from tl2 toward bl2 (the +tangent.x direction), each one segment long.
        Vector3 upperSegment = (br2 - bl2) / segments;
        Vector3 rightSegment = (bl2 - tl2) / segments;

        // The same two directions rescaled to length margin; they push points from the inner
        // square out to the outer border.
        Vector3 upperBorder = upperSegment.normalized * margin;
        Vector3 rightBorder = rightSegment.normalized * margin;

        Vector3 obl = bl + (upperBorder);
        Vector3 obr = br - (upperBorder);
        Vector3 bbl = br - (rightBorder);
        Vector3 obt = tr + (rightBorder);
        Vector3 ttr = tr - (upperBorder);
        Vector3 obtl = tl + (upperBorder);
        Vector3 otl = tl + (rightBorder);
        Vector3 otr = bl - (rightBorder);

        // Each corner square joins an outer corner, its two margin-offset neighbours and the
        // matching inner corner, all textured with the corner UV region.
        data.AddQuad(bl, obl, bl2, otr, uvBBL, uvBBR, uvBTR, uvBTL);
        data.AddQuad(br, bbl, br2, obr, uvBBL, uvBBR, uvBTR, uvBTL);
        data.AddQuad(tr, ttr, tr2, obt, uvBBL, uvBBR, uvBTR, uvBTL);
        data.AddQuad(tl, otl, tl2, obtl, uvBBL, uvBBR, uvBTR, uvBTL);

        // Each strip is a (segments+1)×2 grid: column 0 and column 1 are the two long sides of the
        // strip, one on the inner square and one a margin further out.
        Vector3[,] Rlow = new Vector3[segments + 1, 2];
        Vector3[,] Rtop = new Vector3[segments + 1, 2], Llow = new Vector3[segments + 1, 2];

        Vector3[,] Rdown = new Vector3[segments + 1, 2];

        Vector3[,] center = new Vector3[segments + 1, segments + 1];

        for (int i = 0; i < segments + 1; i++)
        {
            // off is fixed at 0, so one row of each strip lies on the inner square edge and the
            // other lies a margin outward.
            int off = 0;

            Rlow[i, 0] = bl2 + (i * upperSegment) + (off * rightBorder);
            Rlow[i, 1] = bl2 + (i * upperSegment) + ((off + 1) * rightBorder);

            Rtop[i, 0] = tl2 + (i * upperSegment) + ((off - 1) * rightBorder);
            Rtop[i, 1] = tl2 + (i * upperSegment) + ((off + 0) * rightBorder);

            Llow[i, 1] = tl2 + ((off - 1) * upperBorder) + (i * rightSegment);
            Llow[i, 0] = tl2 + ((off + 0) * upperBorder) + (i * rightSegment);

            Rdown[i, 1] = tr2 + ((off + 0) * upperBorder) + (i * rightSegment);
            Rdown[i, 0] = tr2 + ((off + 1) * upperBorder) + (i * rightSegment);
        }

        // Rlow runs along the bl2 side, offset outward by +rightBorder, and Rtop runs along the
        // tl2 side, offset by −rightBorder. Their UV grids are mirrored so both strips face the
        // same way in texture space.
        data.AddQuads(Rlow, new Vector2[,] { { uvRTL, uvRBL }, { uvRTR, uvRBR } });
        data.AddQuads(Rtop, new Vector2[,] { { uvRBL, uvRTL }, { uvRBR, uvRTR } });

        // Llow and Rdown run along the tangent.x sides, starting from tl2 and tr2 and stepping by
        // rightSegment, and are offset outward by −upperBorder and +upperBorder.
        data.AddQuads(Llow, new Vector2[,] { { uvRTL, uvRBL }, { uvRTR, uvRBR } });

        data.AddQuads(Rdown, new Vector2[,] { { uvRBL, uvRTL }, { uvRBR, uvRTR } });

        // Centre grid points are tl2 + i·upperSegment + j·rightSegment, covering the inner square
        // edge to edge.
        for (int i = 0; i < segments + 1; i++)
        {
            for (int j = 0; j < segments + 1; j++)
            {
                center[i, j] = tl2 + (i * upperSegment) + (j * rightSegment);
            }
        }

        data.AddQuads(center, new Vector2[,] { { uvE, uvBL }, { uvBR, uvL } });
        return data;

    }

    public Vector3 Normal()
    {
        return side.ToVector();
    }

    /// <summary>
    /// Returns parent moved along side, the cell this face looks into.
    /// </summary>
    public Triple NormalVolume()
    {
        return parent.Move(side);
    }

    public Pair<Vector3> TangentVectors()
    {
        return side.TangentVectors();
    }

    public Pair<Triple> TangentTriples()
    {
        return side.TangentTriples();
    }

    public Pair<Triple.Direction> TangentDirections()
    {
        return Utility.MyExtensions.Tangents(side);
    }

    /// <summary>
    /// True only when t is one of the four directions from EdgeDirections; the normal and its
    /// inverse are never included.
    /// </summary>
    public bool HasTangent(Triple.Direction t)
    {
        return MyExtensions.IndexOf(this.EdgeDirections(), t) >= 0;
    }

    /// <summary>
    /// The order x, −x, y, −y is shared with GetEdgeDirection's search and pairs index for index
    /// with EdgeUVDirections.
    /// </summary>
    public Triple.Direction[] EdgeDirections()
    {
        Pair<Triple.Direction> tangents = TangentDirections();
        return new Triple.Direction[4] {
			tangents.x,
			tangents.x.Invert(),
			tangents.y,
			tangents.y.Invert()
		};
    }

    /// <summary>
    /// Fixed UV frames, one per entry of EdgeDirections at the same index. They do not depend on
    /// side.
    /// </summary>
    public Pair<Vector2>[] EdgeUVDirections()
    {
        return new Pair<Vector2>[4] {
            new Pair<Vector2>(Vector2.right, Vector2.up),
            new Pair<Vector2>(-Vector2.right, -Vector2.up),
            new Pair<Vector2>(Vector2.up, -Vector2.right),
            new Pair<Vector2>(-Vector2.up, Vector2.right),
        };
    }

    /// <summary>
    /// Corners in rotational order: each pair is the previous pair turned a quarter turn (x,y →
    /// y,−x → −x,−y → −y,x). CornerUVDirections matches by index.
    /// </summary>
    public Pair<Triple.Direction>[] CornerDirections()
    {
        Pair<Triple.Direction> tangents = TangentDirections();
        return new Pair<Triple.Direction>[4] {
            new Pair<Triple.Direction>(tangents.x, tangents.y),
            new Pair<Triple.Direction>(tangents.y, tangents.x.Invert()),
            new Pair<Triple.Direction>(tangents.x.Invert(), tangents.y.Invert()),
            new Pair<Triple.Direction>(tangents.y.Invert(), tangents.x),
        };
    }

    public Pair<Vector2>[] CornerUVDirections()
    {
        return new Pair<Vector2>[4] {
            new Pair<Vector2>(Vector2.right, Vector2.up),
            new Pair<Vector2>(Vector2.up, -Vector2.right),
            new Pair<Vector2>(-Vector2.right, -Vector2.up),
            new Pair<Vector2>(-Vector2.up, Vector2.right),
        };
    }

    /// <summary>
    /// One full-size quad with the same corner order as AppendSimpleMesh, built directly from
    /// parent, normal and tangents without the border geometry.
    /// </summary>
    public MeshData ToCollisionMesh(float size)
    {
        MeshData data = new MeshData();
        Vector3 normal = side.ToVector();
        Pair<Vector3> tangents = side.TangentVectors();

        Vector3 parentP = parent.ToVector() * size;

        Vector3 p1 = parentP + ((normal + tangents.x + tangents.y) * size / 2);
        Vector3 p2 = parentP + ((normal + tangents.x - tangents.y) * size / 2);
        Vector3 p3 = parentP + ((normal - tangents.x - tangents.y) * size / 2);
        Vector3 p4 = parentP + ((normal - tangents.x + tangents.y) * size / 2);

        data.AddQuad(p1, p2, p3, p4);
        return data;
    }

    /// <summary>
    /// Coordinates in 0..segments−1 on both axes address a cell inside the face. Exactly one
    /// out-of-range axis (−1 or segments) addresses the border, so the neighbouring Edge is looked
    /// up. Both out of range is a corner and yields Location.other.
    /// </summary>
    public Position FaceCoordToPosition(Pair<int> coord, Voxel voxel)
    {
        Vector3 point = IntrinsicToWorld(VoxelRenderer.edgesize, VoxelRenderer.bordersize, VoxelRenderer.segments, coord);
        // An axis is in range exactly when clamping to 0..segments−1 leaves it unchanged.
        bool inrangeX = coord.x == Mathf.Clamp(coord.x, 0, VoxelRenderer.segments - 1);
        bool inrangeY = coord.y == Mathf.Clamp(coord.y, 0, VoxelRenderer.segments - 1);
        bool found = false;
        Position result = new Position();
        if (inrangeX && inrangeY)
        {
            result = new Position(this, coord);
            found = true;
        }
        else if (inrangeX)
        {
            // The edge's own segment index may not match coord.x, so the code searches for the
            // edge point within 0.1 of this face's border point and takes its index. If none is
            // close, coord.x is kept. The green lines are editor debug output only.
            Edge top = voxel.level.GetEdge(this, coord);
            for (int i = 0; i < VoxelRenderer.segments; i++)
            {
                Vector3 topp = top.IntrinsicToWorld(VoxelRenderer.edgesize, VoxelRenderer.bordersize, VoxelRenderer.segments, i);
                float distance = Vector3.Distance(point, topp);
                Debug.DrawLine(point, topp, Color.green);
                if (distance < 0.1f)
                {
                    coord = new Pair<int>(i, coord.y);
                    break;
                }
            }

            result = new Position(top, coord.x);
            found = true;
        }
        else if (inrangeY)
        {
            // Same search as the branch above, with the roles swapped: y is out of range and the
            // matched index replaces coord.y.
            Edge bot = voxel.level.GetEdge(this, coord);
            for (int i = 0; i < VoxelRenderer.segments; i++)
            {
                Vector3 topp = bot.IntrinsicToWorld(VoxelRenderer.edgesize, VoxelRenderer.bordersize, VoxelRenderer.segments, i);
                float distance = Vector3.Distance(point, topp);
                Debug.DrawLine(point, topp, Color.green);
                if (distance < 0.1f)
                {
                    coord = new Pair<int>(coord.x, i);
                    break;
                }
            }

            result = new Position(bot, coord.y);
            found = true;
        }
        else
        {    
        }

        // found is false only in the corner case, where both axes are out of range.
        if (found)
            return result;
        else
            return new Position(Position.Location.other);
    }

    /// <summary>
    /// Converts a face grid coordinate to a world point, measured from the inner tl corner. x
    /// advances along segment0 and y goes back along segment1. Interior values land on cell
    /// centres. −1 and segments land a bordersizerelative fraction of a segment beyond the inner
    /// square. Any other out-of-range value is extrapolated linearly.
    /// </summary>
    public Vector3 IntrinsicToWorld(float size, float margin, int segments, Pair<int> coord)
    {
        Vector3 normal = side.ToVector();
        Pair<Vector3> tangents = side.TangentVectors();

        Vector3 parentP = parent.ToVector() * size;

        Vector3 bl = parentP + (normal * size / 2) + (tangents.x * (size / 2 - margin)) + (tangents.y * (size / 2 - margin));
        Vector3 br = parentP + (normal * size / 2) + (tangents.x * (size / 2 - margin)) - (tangents.y * (size / 2 - margin));
        Vector3 tl = parentP + (normal * size / 2) - (tangents.x * (size / 2 - margin)) + (tangents.y * (size / 2 - margin));

        // segment0 runs bl→br and segment1 runs bl→tl, each one segment long. Subtracting
        // multiples of segment1 from tl therefore moves down toward bl.
        Vector3 segment0 = (br - bl) / segments;
        Vector3 segment1 = (tl - bl) / segments;

        Vector3 res = tl;

        // Example with segments 2: coord (0,0) gives tl + 0.5·segment0 − 0.5·segment1, the centre
        // of the cell at the tl corner. Coord (1,1) gives the centre of the cell at the br corner.
        if (coord.x == -1)
            res -= VoxelRenderer.bordersizerelative * segment0;
        else if (coord.x == segments)
            res += (coord.x + VoxelRenderer.bordersizerelative) * segment0;
        else
            res += (coord.x + 0.5f) * segment0;

        if (coord.y == -1)
            res += VoxelRenderer.bordersizerelative * segment1;
        else if (coord.y == segments)
            res -= (coord.y + VoxelRenderer.bordersizerelative) * segment1;
        else
            res -= (coord.y + 0.5f) * segment1;

        return res;
    }

    //HARD CODED FOR SEGMENTS = 2
    public List<Triple> Midpoints()
    {
        // Works on a doubled lattice, where 2·parent + normal is the face centre and adding or
        // subtracting a tangent reaches the middle of a border. Example: parent (1,0,0), normal
        // (0,1,0), tangents (1,0,0) and (0,0,1) → (3,1,0), (1,1,0), (2,1,1), (2,1,−1).
        List<Triple> list = new List<Triple>();
        Triple pard2 = parent * 2;
        Triple normal = side.ToTriple();
        Triple center = pard2 + normal;

        Pair<Triple> tangents = side.TangentTriples();

        list.Add(center + tangents.x);
        list.Add(center - tangents.x);
        list.Add(center + tangents.y);
        list.Add(center - tangents.y);

        return list;
    }
    //HARD CODED FOR SEGMENTS=2
    public Triple MidPoint(Triple dir)
    {
        // A non-orthogonal dir only logs an error; the point is still computed and returned.
        if (!dir.OrthogonalTo(side))
            Debug.LogError("Getting non-orthogonal midpoint");

        Triple pard2 = parent * 2;
        Triple normal = side.ToTriple();

        Triple center = pard2 + normal;
        return center + dir;
    }

    /// <summary>
    /// Uses the Manhattan distance between parents. At 0 (same cell), faces are neighbours when
    /// their sides are orthogonal. At 1, any pair with equal sides counts. At 2, sides must be
    /// orthogonal and both faces must look into the same cell, which is the case where the two
    /// faces wrap around a shared edge. Other distances are never neighbours.
    /// </summary>
    public static bool Neighbours(Face fa, Face fb)
    {
        int distance = Mathf.Abs(fa.parent.x - fb.parent.x) + Mathf.Abs(fa.parent.y - fb.parent.y) + Mathf.Abs(fa.parent.z - fb.parent.z);
        if (distance == 0)
            return fa.side.OrthogonalTo(fb.side);

        if (distance == 1 && fa.side == fb.side)
            return true;

        if (distance == 2)
        {
            Triple middle = fa.parent.Move(fa.side);
            return fa.side.OrthogonalTo(fb.side) && middle.Equals(fb.parent.Move(fb.side));
        }

        return false;
    }
}
