/*
 * Collects triangle geometry into one or more chunks of parallel vertex, uv and normal lists, and
 * turns each chunk into a Unity Mesh. The public Add methods append a primitive by first recording
 * triangles that point at the next free vertex slots and then pushing those vertices, so indices
 * are always local to the current chunk. After each primitive, TryRebatch starts a fresh chunk
 * once the vertex count passes the threshold, so a primitive never straddles two chunks. Normalize
 * and Append rewrite positions and indices across chunks, and the BuildMesh variants convert
 * chunks to meshes. AddTangents is a standalone helper that works on a finished Mesh.
 */
using UnityEngine;
using System.Collections.Generic;
using System;

public class MeshData {
  /// <summary>
  /// One batch of geometry: vertices, uvs and normals are parallel lists indexed together, and
  /// every Triple in triangles holds indices into this chunk's own vertex list.
  /// </summary>
  private class MeshChunk {
    public MeshChunk() {
    }
    public List<Vector3> vertices = new List<Vector3>();
    public List<Vector3> normals = new List<Vector3>();
    public List<Vector2> uvs = new List<Vector2>();
    public List<Triple> triangles = new List<Triple>();
    public bool AtCapacity() {
      // Checked only after a whole primitive has been added, so a chunk can end up past 64500 by
      // the size of that last addition.
      return vertices.Count > 64500;
    }
    public void BuildMesh(bool perlin, bool calctangents, MeshFilter mf) {
      Mesh m = new Mesh();
      // Positions are changed in place in the chunk's vertex list, so a later build starts from
      // the already displaced positions.
      if (perlin && normals.Count > 0) { // move the meshes outwards using perlin noise --> not smooth due to seams
        Perlin perlin_gen = new Perlin();
        for (int i = 0; i < vertices.Count; i++) {
          vertices[i] += normals[i] * perlin_gen.Noise(0.81f * vertices[i]) * 0.05f;
        }
      }
      m.vertices = vertices.ToArray();
      m.uv = uvs.ToArray();
      if (calctangents) {
        List<Vector4> tangents = new List<Vector4>();
        for (int i = 0; i < vertices.Count; i++) {
          tangents.Add(new Vector4(UnityEngine.Random.Range(0f, 0.1f), UnityEngine.Random.Range(0f, 0.1f), UnityEngine.Random.Range(0f, 0.1f), UnityEngine.Random.Range(0f, 0.1f)));
        }
        m.tangents = tangents.ToArray();
      }
      if (normals.Count > 0) {
        m.normals = normals.ToArray();
      }
      // Each Triple is written as x, z, y, which reverses the winding relative to the order the
      // Add methods listed the vertices.
      int[] tr = new int[triangles.Count * 3];
      for (int i = 0; i < triangles.Count; i++) {
        tr[3 * i] = triangles[i].x;
        tr[3 * i + 1] = triangles[i].z;
        tr[3 * i + 2] = triangles[i].y;
      }
      m.triangles = tr;
      // Chunks filled only through overloads that add no normals get lighting normals computed
      // from the triangles instead.
      if (normals.Count == 0) {
        m.RecalculateNormals();
      }
      // Releases the mesh the filter held before, so repeated builds into the same filter do not
      // pile up meshes.
      UnityEngine.Object.Destroy(mf.sharedMesh);
      mf.sharedMesh = m;
    }
    public Mesh BuildMesh(bool perlin, bool calctangents) {
      Mesh m = new Mesh();
      if (perlin && normals.Count > 0) { // move the meshes outwards using perlin noise --> not smooth due to seams
        Perlin perlin_gen = new Perlin();
        for (int i = 0; i < vertices.Count; i++) {
          vertices[i] += normals[i] * perlin_gen.Noise(0.81f * vertices[i]) * 0.05f;
        }
      }
      m.vertices = vertices.ToArray();
      m.uv = uvs.ToArray();
      if (calctangents) {
        List<Vector4> tangents = new List<Vector4>();
        for (int i = 0; i < vertices.Count; i++) {
          tangents.Add(new Vector4(UnityEngine.Random.Range(0f, 0.1f), UnityEngine.Random.Range(0f, 0.1f), UnityEngine.Random.Range(0f, 0.1f), UnityEngine.Random.Range(0f, 0.1f)));
        }
        m.tangents = tangents.ToArray();
      }
      if (normals.Count > 0) {
        m.normals = normals.ToArray();
      }
      int[] tr = new int[triangles.Count * 3];
      for (int i = 0; i < triangles.Count; i++) {
        tr[3 * i] = triangles[i].x;
        tr[3 * i + 1] = triangles[i].z;
        tr[3 * i + 2] = triangles[i].y;
      }
      m.triangles = tr;
      if (normals.Count == 0) {
        m.RecalculateNormals();
      }
      return m;
    }
  }
  /// <summary>
  /// Every chunk ever created, in order; currentchunk is always the last entry and is the only one
  /// that receives new geometry.
  /// </summary>
  List<MeshChunk> chunks;
  MeshChunk currentchunk;
  public MeshData() {
    chunks = new List<MeshChunk>();
    currentchunk = new MeshChunk();
    chunks.Add(currentchunk);
  }
  void TryRebatch() {
    if (currentchunk.AtCapacity()) {
      currentchunk = new MeshChunk();
      chunks.Add(currentchunk);
    }
  }

  /// <summary>
  /// Averages vertex positions over all chunks, not per chunk.
  /// </summary>
  private Vector3 Centroid() {
    Vector3 acc = new Vector3(0, 0, 0);
    int len = 0;
    foreach(MeshChunk chunk in chunks) {
      foreach (Vector3 v in chunk.vertices) {
        acc += v;
        len++;
      }
    }
    acc /= len;
    return acc;
  }

  // Normalize everything in this meshData around a sphere.
  public void Normalize(float radius, out Vector3 centroidoffset, out float radiusmultiplier) {
    // subtract the centroid of this meshdata.
    Vector3 centroid = Centroid();
    // First pass moves every vertex to be centred on the centroid and records the largest distance
    // from it; the second pass scales by radius/maxradius. Example: radius 1 and a farthest vertex
    // 4 units out give a multiplier of 0.25, so that vertex lands on the unit sphere. A caller can
    // map back with v / radiusmultiplier + centroidoffset.
    float maxradius = 0;
    foreach (MeshChunk chunk in chunks) {
      for (int i = 0; i < chunk.vertices.Count; i++) {
        chunk.vertices[i] = chunk.vertices[i] - centroid;
        float dist = chunk.vertices[i].magnitude;
        if (dist > maxradius) {
          maxradius = dist;
        }
      }
    }
    foreach (MeshChunk chunk in chunks) {
      for (int i = 0; i < chunk.vertices.Count; i++) {
        chunk.vertices[i] *= (radius / maxradius);
      }
    }
    centroidoffset = centroid;
    radiusmultiplier = radius/maxradius;
  }

  public int TriangleCount() {
    int res = 0;
    foreach (MeshChunk chunk in chunks) {
      res += chunk.triangles.Count;
    }
    return res;
  }

  /// <summary>
  /// The other MeshData must hold exactly one chunk, and its geometry is copied into the current
  /// chunk as one piece.
  /// </summary>
  public void Append(MeshData toAppend) {
    Utility.Assert.Bool(toAppend.chunks.Count == 1);
    MeshChunk toAppendMesh = toAppend.currentchunk;

    int secondstartvert = currentchunk.vertices.Count;
    currentchunk.vertices.AddRange(toAppendMesh.vertices);
    currentchunk.uvs.AddRange(toAppendMesh.uvs);
    currentchunk.normals.AddRange(toAppendMesh.normals);
    // Appended indices are shifted by the vertex count before the copy. Example: with 100 vertices
    // already present, an appended triangle (0,1,2) becomes (100,101,102).
    for (int i = 0; i < toAppendMesh.triangles.Count; i++) {
      Triple t = toAppendMesh.triangles[i];
      currentchunk.triangles.Add(new Triple(t.x + secondstartvert, t.y + secondstartvert, t.z + secondstartvert));
    }
    TryRebatch();
  }

  private void AddVertex(Vector3 v, Vector2 uv) {
    currentchunk.vertices.Add(v);
    currentchunk.uvs.Add(uv);
  }
  /// <summary>
  /// Normals are stored normalized, so callers may pass unnormalized directions.
  /// </summary>
  private void AddVertex(Vector3 v, Vector2 uv, Vector3 n) {
    currentchunk.vertices.Add(v);
    currentchunk.uvs.Add(uv);
    currentchunk.normals.Add(n.normalized);
  }
  private void AddVertex(Vector3 v) {
    currentchunk.vertices.Add(v);
    currentchunk.uvs.Add(new Vector2(0, 0));
  }
  private void AddTriangle(Triple t) {
    currentchunk.triangles.Add(t);
  }
  public void AddNormaledTri(Vector3 a, Vector3 b, Vector3 c, Vector3 na, Vector3 nb, Vector3 nc) {
    // The triangle is recorded before its vertices, so it uses the current count as the first
    // index. Example: with 10 vertices, the triangle is (10,11,12) and the three vertices then
    // fill slots 10 to 12.
    AddTriangle(new Triple(currentchunk.vertices.Count, currentchunk.vertices.Count+1, currentchunk.vertices.Count+2));
    AddVertex(a, new Vector2(0f,1f), na);
    AddVertex(b, new Vector2(1f,1f), nb);
    AddVertex(c, new Vector2(1f,0f), nc);
    TryRebatch();
  }

  public void AddNormaledQuad(Vector3 a, Vector3 b, Vector3 c, Vector3 d, Vector3 na, Vector3 nb, Vector3 nc, Vector3 nd, Vector2 uva, Vector2 uvb, Vector2 uvc, Vector2 uvd) {
    // A quad a,b,c,d becomes the fan (n,n+1,n+2) and (n,n+2,n+3), where n is the vertex count
    // before the quad is added.
    AddTriangle(new Triple(currentchunk.vertices.Count, currentchunk.vertices.Count+1, currentchunk.vertices.Count+2));
    AddTriangle(new Triple(currentchunk.vertices.Count, currentchunk.vertices.Count+2, currentchunk.vertices.Count+3));
    AddVertex(a, uva, na);
    AddVertex(b, uvb, nb);
    AddVertex(c, uvc, nc);
    AddVertex(d, uvd, nd);
    TryRebatch();
  }
  public void AddQuad(Vector3 a, Vector3 b, Vector3 c, Vector3 d) {
    AddTriangle(new Triple(currentchunk.vertices.Count, currentchunk.vertices.Count + 1, currentchunk.vertices.Count + 2));
    AddTriangle(new Triple(currentchunk.vertices.Count, currentchunk.vertices.Count + 2, currentchunk.vertices.Count + 3));
    AddVertex(a, new Vector2(0, 1));
    AddVertex(b, new Vector2(1, 1));
    AddVertex(c, new Vector2(1, 0));
    AddVertex(d, new Vector2(0, 0));
    TryRebatch();
  }
  /// <summary>
  /// Emits six four-vertex quads (24 vertices, 12 triangles) with no vertex sharing between faces.
  /// </summary>
  public void AddCube(Vector3 center, float width) {    // very silly way of making a cube -- marching cubes being done here trivially (no triangle optimization)
    float halfwidth = width / 2;
    AddQuad(center + new Vector3(halfwidth, halfwidth, halfwidth), center + new Vector3(-halfwidth, halfwidth, halfwidth), center + new Vector3(-halfwidth, halfwidth, -halfwidth), center + new Vector3(halfwidth, halfwidth, -halfwidth));
    AddQuad(center + new Vector3(halfwidth, -halfwidth, -halfwidth), center + new Vector3(-halfwidth, -halfwidth, -halfwidth), center + new Vector3(-halfwidth, -halfwidth, halfwidth), center + new Vector3(halfwidth, -halfwidth, halfwidth));
    AddQuad(center + new Vector3(-halfwidth, -halfwidth, halfwidth), center + new Vector3(-halfwidth, -halfwidth, -halfwidth), center + new Vector3(-halfwidth, halfwidth, -halfwidth), center + new Vector3(-halfwidth, halfwidth, halfwidth));
    AddQuad(center + new Vector3(halfwidth, halfwidth, halfwidth), center + new Vector3(halfwidth, halfwidth, -halfwidth), center + new Vector3(halfwidth, -halfwidth, -halfwidth), center + new Vector3(halfwidth, -halfwidth, halfwidth));
    AddQuad(center + new Vector3(halfwidth, halfwidth, halfwidth), center + new Vector3(halfwidth, -halfwidth, halfwidth), center + new Vector3(-halfwidth, -halfwidth, halfwidth), center + new Vector3(-halfwidth, halfwidth, halfwidth));
    AddQuad(center + new Vector3(halfwidth, -halfwidth, -halfwidth), center + new Vector3(halfwidth, halfwidth, -halfwidth), center + new Vector3(-halfwidth, halfwidth, -halfwidth), center + new Vector3(-halfwidth, -halfwidth, -halfwidth));
    TryRebatch();
  }
  /// <summary>
  /// Bit values combine with |; a set bit tells the sided AddCube to skip that face.
  /// </summary>
  [Flags]
  public enum CubeSide {
    None = 0,
    Front = 1,
    Back = 2,
    Left = 4,
    Right = 8,
    Top = 16,
    Bottom = 32

  }
  /// <summary>
  /// rx, ry and rz are half-extents. Top and Bottom are the +y and -y faces, Left and Right are -x
  /// and +x, and Back and Front are +z and -z. A face is emitted only when its bit is clear in
  /// sidehide. All four corners of every face share the single uv.
  /// </summary>
  public void AddCube(Vector3 center, float rx, float ry, float rz, Vector2 uv, CubeSide sidehide) {    // very silly way of making a cube -- marching cubes being done here trivially (no triangle optimization)
    if ((sidehide & CubeSide.Top) == 0) {
      AddQuad(center + new Vector3(rx, ry, rz), center + new Vector3(-rx, ry, rz), center + new Vector3(-rx, ry, -rz), center + new Vector3(rx, ry, -rz), uv, uv, uv, uv);
    }
    if ((sidehide & CubeSide.Bottom) == 0) {
      AddQuad(center + new Vector3(rx, -ry, -rz), center + new Vector3(-rx, -ry, -rz), center + new Vector3(-rx, -ry, rz), center + new Vector3(rx, -ry, rz), uv, uv, uv, uv);
    }
    // left
    if ((sidehide & CubeSide.Left) == 0) {
      AddQuad(center + new Vector3(-rx, -ry, rz), center + new Vector3(-rx, -ry, -rz), center + new Vector3(-rx, ry, -rz), center + new Vector3(-rx, ry, rz), uv, uv, uv, uv);      
    }
    // right
    if ((sidehide & CubeSide.Right) == 0) {
      AddQuad(center + new Vector3(rx, ry, rz), center + new Vector3(rx, ry, -rz), center + new Vector3(rx, -ry, -rz), center + new Vector3(rx, -ry, rz), uv, uv, uv, uv);
    }
    // back
    if ((sidehide & CubeSide.Back) == 0) {
      AddQuad(center + new Vector3(rx, ry, rz), center + new Vector3(rx, -ry, rz), center + new Vector3(-rx, -ry, rz), center + new Vector3(-rx, ry, rz), uv, uv, uv, uv);
    }
    // front
    if ((sidehide & CubeSide.Front) == 0) {
      AddQuad(center + new Vector3(rx, -ry, -rz), center + new Vector3(rx, ry, -rz), center + new Vector3(-rx, ry, -rz), center + new Vector3(-rx, -ry, -rz), uv, uv, uv, uv);
    }
    TryRebatch();
  }

	/// <summary>
	/// Treats the array as a rows-by-columns grid, adds one vertex per cell and picks its uv from
	/// uvs[i%2, j%2], so uvs must be at least 2 by 2.
	/// </summary>
	public void AddQuads(Vector3[,] newvertices, Vector2[,] uvs) {
		for (int i = 0; i < newvertices.GetLength(0); i++) {
			for (int j = 0; j < newvertices.GetLength(1); j++) {
				AddVertex(newvertices[i,j], uvs[i%2, j%2]);
			  if (i < newvertices.GetLength(0) - 1 && j < newvertices.GetLength(1) - 1) {		
			    // a is the vertex just added at (i,j); b, c and d are its right, lower-right and
			    // lower neighbours, which are added later in the loop. Example: with 3 columns,
			    // vertex 0 yields triangles (0,1,4) and (0,4,3).
			    int a = currentchunk.vertices.Count - 1;
					int b = currentchunk.vertices.Count - 1 + 1;
					int c = currentchunk.vertices.Count - 1 + 1 + newvertices.GetLength(1);
					int d = currentchunk.vertices.Count - 1 + newvertices.GetLength(1);
			    AddTriangle(new Triple(a, b, c));
					AddTriangle(new Triple(a, c, d));
			  }
			}
		}
    // Rebatching only after the full grid keeps every forward index in the same chunk.
    TryRebatch();
	}


  public void AddQuad(Vector3 a, Vector3 b, Vector3 c, Vector3 d, Vector2 uva, Vector2 uvb, Vector2 uvc, Vector2 uvd) {
    AddTriangle(new Triple(currentchunk.vertices.Count, currentchunk.vertices.Count + 1, currentchunk.vertices.Count + 2));
    AddTriangle(new Triple(currentchunk.vertices.Count, currentchunk.vertices.Count + 2, currentchunk.vertices.Count + 3));
    AddVertex(a, uva);
    AddVertex(b, uvb);
    AddVertex(c, uvc);
    AddVertex(d, uvd);
		TryRebatch();
	}
  /// <summary>
  /// Valid only while the data fits in a single chunk; the assertion rejects anything that has
  /// already spilled into a second chunk.
  /// </summary>
  public void BuildSingleMesh(bool perlin, bool calctangents, MeshFilter mf) {
    Utility.Assert.Bool(chunks.Count == 1);
    chunks[0].BuildMesh(perlin, calctangents, mf);
  }
  public Mesh BuildSingleMesh_Dangerous(bool perlin, bool calctangents) {
    Utility.Assert.Bool(chunks.Count == 1);
    return chunks[0].BuildMesh(perlin, calctangents);
  }

  /// <summary>
  /// Returns one mesh per chunk, in chunk order.
  /// </summary>
  public List<Mesh> BuildMesh(bool perlin, bool calctangents) {
    List<Mesh> res = new List<Mesh>();
    foreach(MeshChunk chunk in chunks) {
      res.Add (chunk.BuildMesh(perlin, calctangents));
    }
    return res;
  }

  /// <summary>
  /// Reads the mesh's positions, uvs, triangles and normals, so all of them must already be set.
  /// For each triangle, it solves for the directions in which u and v grow across the surface. It
  /// adds the u direction into tan2 and the v direction into tan1 for all three corners.
  /// </summary>
  public static void AddTangents(Mesh mesh) {
    Vector3[] tan1 = new Vector3[mesh.vertices.Length];
    Vector3[] tan2 = new Vector3[mesh.vertices.Length];
    Vector4[] tangents = new Vector4[mesh.vertices.Length];
    for (int i = 0; i < mesh.triangles.Length; i += 3) {
      long i1 = mesh.triangles[i];
      long i2 = mesh.triangles[i + 1];
      long i3 = mesh.triangles[i + 2];

      Vector3 v1 = mesh.vertices[i1];
      Vector3 v2 = mesh.vertices[i2];
      Vector3 v3 = mesh.vertices[i3];

      Vector2 uv1 = mesh.uv[i1];
      Vector2 uv2 = mesh.uv[i2];
      Vector2 uv3 = mesh.uv[i3];

      float x1 = v2.x - v1.x;
      float x2 = v3.x - v1.x;
      float y1 = v2.y - v1.y;
      float y2 = v3.y - v1.y;
      float z1 = v2.z - v1.z;
      float z2 = v3.z - v1.z;

      float s1 = uv2.x - uv1.x;
      float s2 = uv3.x - uv1.x;
      float t1 = uv2.y - uv1.y;
      float t2 = uv3.y - uv1.y;

      // Inverse of the uv-space determinant. Example: uv deltas s1=1, t1=0, s2=0, t2=1 give r=1,
      // so sdir equals edge v2-v1 and tdir equals edge v3-v1.
      float r = 1.0f / (s1 * t2 - s2 * t1);

      Vector3 sdir = new Vector3((t2 * x1 - t1 * x2) * r, (t2 * y1 - t1 * y2) * r,
              (t2 * z1 - t1 * z2) * r);

      Vector3 tdir = new Vector3((s1 * x2 - s2 * x1) * r, (s1 * y2 - s2 * y1) * r,
              (s1 * z2 - s2 * z1) * r);

      tan2[i1] += sdir;
      tan2[i2] += sdir;
      tan2[i3] += sdir;

      tan1[i1] += tdir;
      tan1[i2] += tdir;
      tan1[i3] += tdir;

    }


    for (int i = 0; i < mesh.vertices.Length; ++i) {
      Vector3 n = mesh.normals[i];
      Vector3 t = tan2[i];

      // Makes the accumulated u direction perpendicular to the normal; w stores handedness as -1
      // when the normal-cross-tangent points away from the accumulated v direction.
      Vector3.OrthoNormalize(ref n, ref t);
      tangents[i].x = t.x;
      tangents[i].y = t.y;
      tangents[i].z = t.z;
      tangents[i].w = (Vector3.Dot(Vector3.Cross(n, t), tan1[i]) < 0.0f) ? -1.0f : 1.0f;
    }

    mesh.tangents = tangents;
  }
}
