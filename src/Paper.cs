/*
 * Keeps a square on/off grid of paper cells, sized by VoxelRenderer.segments, and turns it into a
 * thin slab mesh on a GameObject. The grid is saved to and loaded from XML text, with rows
 * separated by '|' and cells by ','. GeneratePaper resets the grid to all set and TryRemoveSegment
 * clears single cells. GenerateMesh rebuilds geometry from the current grid, and IntrinsicToWorld
 * maps a cell to world space with the same layout. Pair is a small immutable two-value struct used
 * for cell coordinates.
 */
using UnityEngine;
using System.Xml;

[System.Serializable]
public struct Pair<T> {
  private readonly T __x;
  private readonly T __y;
  public Pair (T _x, T _y) {
    __x = _x;
    __y = _y;
  }
  public T x
  {
    get
    {
      return __x;
    }
  }
  public T y
  {
    get
    {
      return __y;
    }
  }
  public override string ToString() {
    return "(" + x + "," + y + ")";
  }
  /// <summary>
  /// Compares each component with its own Equals; the default object equality is not overridden.
  /// </summary>
  public bool Equals(Pair<T> other) {
    return x.Equals(other.x) && y.Equals(other.y);
  }
}

[System.Serializable]
public class Paper {
  /// <summary>
  /// Indexed [i,j], with i running along local x and j along local z, as laid out by
  /// IntrinsicToWorld and GenerateMesh.
  /// </summary>
  public bool[,] papermask;
  public bool ungenerated = true;

  public Paper() {
    papermask = new bool[VoxelRenderer.segments, VoxelRenderer.segments];
  }

  /// <summary>
  /// Text must have no more rows or columns than segments, since the mask is allocated at that
  /// size; fewer leaves the remaining cells false. Cell text must parse as a bool, such as the
  /// True/False that Save writes.
  /// </summary>
  public static Paper Load(XmlElement node) {
    string val = node.InnerText;
    string[] rows =  val.Split('|');
    Paper nextpaper = new Paper();
    for (int i = 0; i < rows.Length; i++) {
      string[] cols = rows[i].Split(',');
      for (int j = 0; j < cols.Length; j++) {
        nextpaper.papermask[i, j] = bool.Parse(cols[j]);
      }
    }
    nextpaper.ungenerated = false;
    return nextpaper;
  }
  /// <summary>
  /// Sets sample to cell [0,0] and returns true only if every cell matches it. A null mask reports
  /// true with sample false after logging.
  /// </summary>
  public bool Homogeneous(out bool sample) {
    if (papermask == null) {
      Debug.LogError("ERROR shouldn't call here when mask not set");
      sample = false;
      return true;
    }
    sample = papermask[0, 0];
    for (int i = 0; i < VoxelRenderer.segments; i++) {
      for (int j = 0; j < VoxelRenderer.segments; j++) {
        if (papermask[i,j] != sample) {
          return false;
        }
      }
    }
    return true;
  }
  public XmlElement Save(XmlDocument xmlDoc) {
    XmlElement node = xmlDoc.CreateElement(this.GetType().Name);
    // On a size change the mask is replaced by an all-false grid of the new size before writing,
    // discarding the old cells. Example output for segments 2: "True,False|False,True".
    if (VoxelRenderer.segments != papermask.GetLength(0) || VoxelRenderer.segments != papermask.GetLength(1)) {
      papermask = new bool[VoxelRenderer.segments, VoxelRenderer.segments];
    }
    string val = string.Empty;
    for (int i = 0; i < VoxelRenderer.segments; i++) {
      if (i > 0) {
        val += "|";
      }
      for (int j = 0; j < VoxelRenderer.segments; j++) {
        if (j > 0) {
          val += ",";
        }
        val += papermask[i,j];
      }
    }
    node.InnerText = val;
    return node;
  }

  public void GeneratePaper() {
    // if resized reset paper mask
    if (VoxelRenderer.segments != papermask.GetLength(0) || VoxelRenderer.segments != papermask.GetLength(1)) {
      Debug.Log("resizing paper to size " + VoxelRenderer.segments);
      papermask = new bool[VoxelRenderer.segments, VoxelRenderer.segments];
    }
    for (int i = 0; i < VoxelRenderer.segments; i++) {
      for (int j = 0; j < VoxelRenderer.segments; j++) {
        papermask[i,j] = true;
      }
    }
  }

  /// <summary>
  /// The sound plays only when a set cell is actually cleared, so repeated hits on the same cell
  /// are silent.
  /// </summary>
  public void TryRemoveSegment(Pair<int> coord) {
    if (papermask[coord.x, coord.y]) {
      papermask[coord.x, coord.y] = false;
      SoundEffectManager.PlayExact(SoundEffectManager.Sample.hurt);
    }
  }

  public Vector3 IntrinsicToWorld(Pair<int> coord, GameObject go) {
    // fullsize is half the usable width inside the border. Example: fullsize 4 and 8 segments give
    // 1-unit cells, with cell (0,0) centred at local (-3.5, 0, -3.5).
    float fullsize = VoxelRenderer.edgesize / 2 - VoxelRenderer.bordersize / 2;
    Vector3 edgeEnd = new Vector3(-fullsize, 0, -fullsize);
    Vector3 deltai = new Vector3(fullsize*2/VoxelRenderer.segments, 0, 0);
    Vector3 deltaj = new Vector3(0, 0, fullsize*2/VoxelRenderer.segments);
    Vector3 dist = edgeEnd + (coord.x + 0.5f) * deltai + (coord.y + 0.5f) * deltaj;
    return go.transform.TransformPoint(dist);
  }

  /// <summary>
  /// Picks one quadrant of a 2 by 2 texture atlas; the uv corners below are halved into a quadrant
  /// and shifted by this offset.
  /// </summary>
  private Vector2 ColorToOffset(PaintBucketColorAttribute.PaintColor color) {
    switch (color) {
      case PaintBucketColorAttribute.PaintColor.Black:
        return new Vector2(0.5f, 0);
      case PaintBucketColorAttribute.PaintColor.White:
        return new Vector2(0.5f, 0.5f);
      case PaintBucketColorAttribute.PaintColor.Green:
        return new Vector2(0, 0.5f);
      default:
        return new Vector2(0, 0);
    }
  }

  public void GenerateMesh(GameObject target, PaintBucketColorAttribute.PaintColor topcolor, PaintBucketColorAttribute.PaintColor bottomcolor) {
    GenerateMesh(target, topcolor, bottomcolor, true);
  }
  public void GenerateMesh(GameObject target, PaintBucketColorAttribute.PaintColor topcolor, PaintBucketColorAttribute.PaintColor bottomcolor, bool trysetcollider) {
    MeshData md = new MeshData();
    float fullsize = VoxelRenderer.edgesize / 2 - VoxelRenderer.bordersize / 2;
    float cleansize = fullsize * 2 / VoxelRenderer.segments;
    float height = 0.02f;
    Vector3 edgeEnd = new Vector3(-fullsize, 0, -fullsize);
    Vector3 deltai = new Vector3(fullsize*2/VoxelRenderer.segments, 0, 0);
    Vector3 deltaj = new Vector3(0, 0, fullsize*2/VoxelRenderer.segments);
    Vector3 deltaheight = new Vector3(0, height, 0);
    Vector2 offset = ColorToOffset(topcolor);
    Vector2[] uvs = new Vector2[] { new Vector2(0.1f, 0.1f) / 2 + offset, new Vector2(0.1f, 0.9f) / 2 + offset, new Vector2(0.9f, 0.9f) / 2 + offset, new Vector2(0.9f, 0.1f) / 2 + offset };
    offset = ColorToOffset(bottomcolor);
    Vector2[] downuvs = new Vector2[] { new Vector2(0.9f, 0.1f) / 2 + offset, new Vector2(0.9f, 0.9f) / 2 + offset, new Vector2(0.1f, 0.9f) / 2 + offset, new Vector2(0.1f, 0.1f) / 2 + offset };
    for (int i = 0; i < VoxelRenderer.segments; i++) {
      for (int j = 0; j < VoxelRenderer.segments; j++) {
        if (papermask[i, j] == true) {
          Vector3 s = edgeEnd + i * deltai + j * deltaj;
          MeshData.CubeSide cs = MeshData.CubeSide.None;
          // Faces shared with a set neighbour are hidden. The j-1 neighbour covers the -z Front
          // face and the i-1 neighbour covers the -x Left face.
          if (j > 0 && papermask[i, j - 1]) {
            cs |= MeshData.CubeSide.Front;
          }
          if (j < VoxelRenderer.segments - 1 && papermask[i, j + 1]) {
            cs |= MeshData.CubeSide.Back;
          }
          if (i > 0 && papermask[i - 1, j]) {
            cs |= MeshData.CubeSide.Left;
          }
          if (i < VoxelRenderer.segments - 1 && papermask[i + 1, j]) {
            cs |= MeshData.CubeSide.Right;
          }
          // Each set cell becomes two stacked boxes: the upper one spans 0 to height with its
          // bottom hidden, and the lower one spans -height to 0 with its top hidden, so no faces
          // are built at y=0. Each face samples only one uv point of its colour's quadrant.
          md.AddCube(s + deltai / 2 + deltaj / 2 + deltaheight / 2, cleansize/2, height / 2, cleansize/2, uvs[0], cs | MeshData.CubeSide.Bottom);
          md.AddCube(s + deltai / 2 + deltaj / 2 - deltaheight / 2, cleansize/2, height / 2, cleansize/2, downuvs[0], cs | MeshData.CubeSide.Top);
        }
      }
    }
    MeshFilter mfilter = target.GetComponent<MeshFilter>();
    // A single-chunk build, so the whole grid must stay within one chunk; an isolated cell adds up
    // to 40 vertices.
    md.BuildSingleMesh(false, true, mfilter);
    MeshCollider mcollider = target.GetComponent<MeshCollider>();
    // The collider is given the same shared mesh that the filter just received.
    if (trysetcollider && mcollider) {
      mcollider.sharedMesh = mfilter.sharedMesh;
    }
    mfilter.mesh.Optimize();
    mfilter.mesh.RecalculateBounds();
  }
	void Update () {
  }
}
