/*
 * Builds and colours the level geometry under this object. GenerateMesh either loads cached
 * render, collision and static-object meshes from Resources or generates them from the level's
 * faces. Render meshes go into child objects named "visual mesh N" on layer 8, and the collision
 * mesh goes into the MeshCollider. Outside the in-game editor the faces are bevelled tiles, while
 * inside it they are segmented grid faces. SetColorProfile, OnFreeze and OnThaw push the current
 * ColorProfile into shared materials and render settings. Occlude bakes ray-cast ambient occlusion
 * into vertex colours, and the static triangle_list maps mesh triangles back to faces.
 */
using UnityEngine;
using System.Collections.Generic;
using Utility;

[RequireComponent(typeof(Voxel))]
[RequireComponent(typeof(MeshFilter))]
public class VoxelRenderer : MonoBehaviour {

	/// <summary>
	/// Static fields initialise in textual order, so bordersize = 1 / 3 * 0.25 ≈ 0.0833 and
	/// cellsize = (1 - 2 * 0.0833) / 3 ≈ 0.2778. They are computed once, so changing segments or
	/// edgesize later does not update them.
	/// </summary>
	public static int segments = 3;
	public static float edgesize = 1f;
	public static float bordersizerelative = 0.25f;
	public static float bordersize = edgesize/segments * bordersizerelative;
	public static float cellsize = (edgesize - 2 * bordersize) / segments;
	private Level level;
	/// <summary>
	/// Width of the bevelled border as a fraction of the -1..1 face coordinates in AddFaceMesh, and
	/// also how far AO rays start off the surface.
	/// </summary>
	private const float bevelratio = 0.1f;
	public Material gridmaterial;
	public Material smoothmaterial;
	public Material gridmaterial_snow;
	public Material smoothmaterial_snow;
	public Material ingameeditormaterial;
	public static int samples = 100;
	/// <summary>
	/// This list is static and shared by all instances. GenerateCollisionMesh and
	/// GenerateTriangle_List both rebuild it with two consecutive entries per face, in GetFaces
	/// order.
	/// </summary>
	public static List<Face> triangle_list; // a parallel list to the triangles in the mesh that associates triangles with faces
    private const float cubesize = 1f;
    private const int edgesegments = 2;
    public Texture2D tiles;
    /// <summary>
    /// The tile texture is treated as a 2 x 2 atlas in which each tile spans 0.5 of the texture on
    /// each axis.
    /// </summary>
    private const int tiles_per_row = 2;
    private const float tile_scale_factor = 0.5f;
    private static GameObject _iceblock;
    private static GameObject _iceblock_bucket;


    /// <summary>
    /// Selects bevelled tiles and smooth materials over segmented grid faces and grid materials.
    /// </summary>
    public bool smoothed {
		get {
            return !Voxel.IsInGameEditor();
		}
	}

    public static GameObject iceblock {
        get {
            // The prefab is loaded once and cached statically. If it is missing, Load returns null
            // and the next access tries again.
            if (_iceblock == null) {
                const string path = "Prefabs/IceBlock";
                _iceblock = (GameObject)Resources.Load(path, typeof(GameObject));
            }

            return _iceblock;
        }
    }

    public static GameObject iceblock_bucket {
        get {
            if (_iceblock_bucket == null) {
                const string path = "Prefabs/IceBlock_Bucket";
                _iceblock_bucket = (GameObject)Resources.Load(path, typeof(GameObject));
            }

            return _iceblock_bucket;
        }
    }

	public Material GlassWallMaterial;
    public Material WallMaterial;
    public Material BallMaterial;
    public Material WhaleBeamMaterial;
    public Material WhaleBeamCollarMaterial;
    public Material WhaleMaterial;
    public Material BallSlotMaterial;

	private void Awake() {
		SetColorProfile ();
	}

	public void SetColorProfile() {
        // Objects carrying an InGameEditor leave materials and render settings untouched.
        if (GetComponent<InGameEditor>() != null)
            return;
		// The first call builds the profile from the world associated with the stored targetlevel
		// preference, and later calls reuse it.
		if (ColorProfileManager.colorprofile == null) {
			string level_name = LevelAccessManager.Get().GetAssociatedWorld(PlayerPrefs.GetString("targetlevel", ""));
			ColorProfileManager.SetColorProfile(level_name);
		}

        Color c = ColorProfileManager.colorprofile.fog;

        RenderSettings.fogColor = c;
        RenderSettings.fog = true;
        RenderSettings.ambientLight = ColorProfileManager.colorprofile.ambientlight;
		RenderSettings.skybox.SetColor ("_Tint", ColorProfileManager.colorprofile.skybox_tint);
		// The material assets are changed directly, so every renderer sharing them picks up these
		// colours.
		WallMaterial.color = ColorProfileManager.colorprofile.wall_color;
		GlassWallMaterial.color = ColorProfileManager.colorprofile.wall_color_glass;
		BallMaterial.color = ColorProfileManager.colorprofile.ball;
		WhaleMaterial.color = ColorProfileManager.colorprofile.whale;
		BallSlotMaterial.SetColor("_TintColor", ColorProfileManager.colorprofile.ballslot);
		smoothmaterial.color = ColorProfileManager.colorprofile.level;
	}
	
	private void Start() {

    }



	private void OnDrawGizmosSelected() {
	}
	
	/// <summary>
	/// Switches the level children to the snow variant of the current style and the skybox to the
	/// frozen tint, and OnThaw undoes both.
	/// </summary>
	public void OnFreeze() {
        SetLevelRenderMaterial(smoothed ? smoothmaterial_snow : gridmaterial_snow);

        RenderSettings.skybox.SetColor("_Tint", ColorProfileManager.colorprofile.skybox_frozentint);
	}
	
	public void OnThaw() {
		SetLevelRenderMaterial(smoothed ? smoothmaterial : gridmaterial);

        RenderSettings.skybox.SetColor("_Tint", ColorProfileManager.colorprofile.skybox_tint);
	}
	
	public void GenerateMesh(Level _level) {
        // Check cache first!

        bool wanttoloadcache = !Voxel.IsInGameEditor() && (!Application.isEditor || LevelLoader.ForceTryLoadCached);

        // If we want to try to load the level from cache and it does not need regenerating, import the cached meshes
        if (wanttoloadcache && !CacheManager.NeedsRegenerating(LevelLoader.levelname)) {
            // The cache is used only outside the in-game editor, only in a player build or when
            // ForceTryLoadCached is set, and only if CacheManager says the level's cache is
            // current.
            ImportPrebuiltMeshes(_level);
        } else {
            GenerateVisualMesh(_level);
            GenerateCollisionMesh(_level);
        }
    }



    private void ImportPrebuiltMeshes(Level _level) {
        // First, 'unbuild' mesh (destroy mesh children)
        for (int i = transform.childCount - 1; i >= 0; --i) {
            // The loop walks backwards so indices stay valid while DestroyImmediate removes
            // children at once.
            GameObject child = transform.GetChild(i).gameObject;
            DestroyImmediate(child);
        }

        // Second, assign the collision mesh
        Mesh cmesh = (Mesh)Resources.Load(CacheManager.FilePath_Collision_ResPath(LevelLoader.levelname), typeof(Mesh));

        // There should be a render mesh resource for each X >= 0, until one cannot be found. Iterate through each of those and reconstruct them.
        int meshindex = -1;
        List<Mesh> rendermeshes = new List<Mesh>();
        while (true) {
            // Render meshes are numbered from 0 and read until the first missing index, so a gap
            // in the numbering ends the sequence there.
            meshindex++;
            Mesh submesh = (Mesh)Resources.Load(CacheManager.FilePath_RenderMesh_ResPath(LevelLoader.levelname, meshindex),typeof(Mesh));

            if (submesh == null) {
                // Assume that the file just doesn't exist, time to break out of the loop
                break;
            }

            rendermeshes.Add(submesh);
        }


        MeshCollider co = GetComponent<MeshCollider>();
        // The previous collision mesh is destroyed before the cached one replaces it, so repeated
        // rebuilds do not keep old meshes around.
        Destroy(co.sharedMesh);
        GetComponent<MeshCollider>().sharedMesh = cmesh;

        // Add the mesh children
        for (int i = 0; i < rendermeshes.Count; ++i) {
            Mesh m = rendermeshes[i];

            new GameObject("visual mesh " + i, typeof(MeshFilter), typeof(MeshRenderer)) { 
                // The child names must start with 'v' for SetLevelRenderMaterial to reach them,
                // and layer 8 is one of the layers that AddAO's rays test.
                layer = 8,
                transform = {
                    parent = transform,
                    localPosition = Vector3.zero,
                    localRotation = Quaternion.identity,
                }
            }.GetComponent<MeshFilter>().sharedMesh = m;

            m.RecalculateBounds();
        }


        if (Application.isEditor) {
            // Importing does not run GenerateCollisionMesh, so triangle_list is filled here
            // instead, in the editor only.
            GenerateTriangle_List(_level);
        }

        var level_is_intended_to_be_edited = GetComponent<InGameEditor>() != null;

        SetLevelRenderMaterial(smoothed ? smoothmaterial : ((level_is_intended_to_be_edited) ? ingameeditormaterial : gridmaterial));



        // Attach the static object meshes      
        var serializer = new System.Xml.Serialization.XmlSerializer(typeof(SerializableDictionary<int, string>));
        TextAsset materialsasset = (TextAsset)Resources.Load(CacheManager.FilePath_StaticObjectMaterialsDict_ResPath(LevelLoader.levelname), typeof(TextAsset));
        var reader = new System.IO.StringReader(materialsasset.text);
        // The XML maps each static-object mesh index to a material name under Resources/Materials.
        var MaterialNameByID = (SerializableDictionary<int, string>)serializer.Deserialize(reader);
        reader.Close();

        meshindex = -1;
        while (true) {
            meshindex++;
            Mesh submesh = (Mesh)Resources.Load(CacheManager.FilePath_StaticObjectMesh_ResPath(LevelLoader.levelname, meshindex), typeof(Mesh));

            if (submesh == null) {
                // Assume that the file just doesn't exist, time to break out of the loop
                break;
            }

            // Each static mesh index needs a matching entry in that dictionary.
            Material mat = (Material)Resources.Load("Materials/" + MaterialNameByID[meshindex], typeof(Material));

            // Set up new submesh, apply to childmeshindex
            var newsubmesh_go = new GameObject("static object mesh " + meshindex, typeof(MeshFilter), typeof(MeshRenderer));
            // These children have names starting with 's', so SetLevelRenderMaterial leaves their
            // material alone.
            newsubmesh_go.layer = 8;
            newsubmesh_go.transform.parent = transform;
            newsubmesh_go.transform.localPosition = Vector3.zero;
            newsubmesh_go.transform.localRotation = Quaternion.identity;
            newsubmesh_go.GetComponent<MeshFilter>().sharedMesh = submesh;
            submesh.RecalculateBounds();
            newsubmesh_go.renderer.sharedMaterial = mat;
        }

    }

	// fill the triangle list with two entries per face
	private void GenerateTriangle_List(Level level) {
		List<Face> faces = level.GetFaces();
		// Capacity is preset to two slots per face, and the list is replaced on every call.
		triangle_list = new List<Face>(faces.Count * 2);
		foreach (Face f in faces) {
			triangle_list.Add(f);
			triangle_list.Add(f);
        }
	}

	public void GenerateCollisionMesh(Level _level) {
		// The normal helpers read this field, not a parameter.
		level = _level;

		MeshData data = new MeshData();

		// generate mesh data
		triangle_list = new List<Face>();
        foreach (Face f in level.GetFaces()) {
            // The two entries per face are appended in the same face order as the collision data
            // built here.
            triangle_list.Add(f);
            triangle_list.Add(f);
            MeshData newmd = f.ToCollisionMesh(edgesize);
            data.Append(newmd);
        }
			
		
		// get shared mesh and convert to mesh
		MeshCollider collider = GetComponent<MeshCollider>();
		Destroy(collider.sharedMesh);
		collider.sharedMesh = data.BuildSingleMesh_Dangerous(false, true);

		collider.sharedMesh.RecalculateBounds();
    }
	
	public void GenerateVisualMesh(Level _level) {
        // First, 'unbuild' mesh (destroy mesh children)
        for (int i = transform.childCount - 1; i >= 0; --i) {
            GameObject child = transform.GetChild(i).gameObject;
            DestroyImmediate(child);
        }


        var level_is_intended_to_be_edited = GetComponent<InGameEditor>() != null;

		// This must be set before the loop, because AddFaceMesh and its normal helpers read the
		// field.
		level = _level;
		
		MeshData data = new MeshData();
		
		// generate mesh data, I want to make the mesh data visual only
		foreach (Face f in level.GetFaces()) {
            if (smoothed) {
                // Smoothed faces use the level's tile index to pick an atlas tile. Grid faces use
                // the segmented border and cell sizes instead.
                int ti = level.GetFaceTile(f);
                AddFaceMesh(data, f, ti);
            } else {
                MeshData newmd = f.ToVisualMesh(edgesize, bordersize, segments);
                data.Append(newmd);
            }
        }
		
		// build meshes
		List<Mesh> meshes = data.BuildMesh(LevelLoader.generateperlin, true);
		
		// add mesh children
		for (int i = 0; i < meshes.Count; ++i) {
			Mesh m = meshes[i];
			
			new GameObject("visual mesh " + i, typeof(MeshFilter), typeof(MeshRenderer)) { 
				layer = 8,
				transform = {
					parent = transform,
					localPosition = Vector3.zero,
					localRotation = Quaternion.identity,
				}
			}.GetComponent<MeshFilter>().sharedMesh = m;

            m.RecalculateBounds();
		}

        // Smoothed levels get the smooth material. Otherwise objects with an InGameEditor get the
        // editor material and all others get the grid material.
        SetLevelRenderMaterial(smoothed ? smoothmaterial : (level_is_intended_to_be_edited) ? ingameeditormaterial : gridmaterial);
	}




	public void SetLevelRenderMaterial(Material m) {
		for (int i = transform.childCount-1; i>=0; --i) {
			GameObject child = transform.GetChild(i).gameObject;
			
			// Only children whose names begin with 'v' are changed, which excludes the static
			// object meshes.
			if (child.transform.name[0] == 'v') {
				child.renderer.sharedMaterial = m;
			}
			
		}
	}



	/// <summary>
	/// Bakes occlusion into this object's children and into every child of the Entities_Static
	/// object.
	/// </summary>
	public void Occlude() {
        for (int i = 0; i < transform.childCount; i++) {
            AddAO(transform.GetChild(i).gameObject);
        }
        var _static = GameObject.Find("Entities_Static");
        for (int i = 0; i < _static.transform.childCount; i++) {
            AddAO(_static.transform.GetChild(i).gameObject);
        }
    }


	/// <summary>
	/// Rebuilds the mesh unindexed, with one vertex per triangle corner, so each corner keeps its
	/// position, normal, uv and tangent but gets its own occlusion colour.
	/// </summary>
	public static void AddAO(GameObject go) {

		MeshFilter mf = go.GetComponent<MeshFilter>();
		mf.sharedMesh.Optimize();
		Mesh mesh = mf.sharedMesh;
		
		Vector3[] normals = mesh.normals;
		Vector3[] vertices = mesh.vertices;
		Vector2[] uv = mesh.uv;
		Vector4[] tangents = mesh.tangents;
		
		// generate random vectors around a sphere
		Vector3[] spherepoints = new Vector3[samples];
		// One set of random directions is drawn per call and reused for every vertex, and each ray
		// reaches at most 2 units.
		float maxdist = 2f;
		for (int i = 0; i < samples; ++i) {
			spherepoints[i] = Random.onUnitSphere;
		}
		
		List<Vector3> newverts = new List<Vector3>();
        List<Color> newcolors = new List<Color>();
        List<Vector3> newnorms = new List<Vector3>();
		List<int> newverticesids = new List<int>(); // returns the index of the vertices that the mesh should have
		List<Vector4> newtangents = new List<Vector4>();
		List<Vector2> newuv = new List<Vector2>();
		
		// Rays test only layers 8 and 14, and layer 8 is where the level's mesh children are
		// placed.
		int layermask = 1 << 14;
		layermask = layermask | (1 << 8);
		int vid = 0;
        int[] original_triangles = mesh.triangles;
        for (int i = 0; i < original_triangles.Length; ++i) {
            int k = original_triangles[i];
			// Gather attributes of the vertex
			Vector3 norm = normals[k];
			Vector3 point = vertices[k];
			Vector4 tangent = tangents[k];
            Color basecolor = Color.white;
            Vector2 uvv = uv[k];
			
			// calculate occlusion factor
			float occlusionfactor = 0;
			Quaternion rotation = Quaternion.FromToRotation(Vector3.up, norm);
			foreach (Vector3 p in spherepoints ) {
				Vector3 rotp = rotation * p;
				// Rays start 0.1 units along the vertex normal, off the surface itself.
				if (Physics.Raycast(new Ray(go.transform.position + point + norm * bevelratio, rotp), maxdist, layermask)) {
					// Each hit adds 1/samples and each miss subtracts it, so the factor runs from
					// -1 to 1. For example, 70 hits out of 100 gives 0.70 - 0.30 = 0.4.
					occlusionfactor += 1f / samples;		
				} else {
					occlusionfactor -= 1f / samples;
				}
			}

            // The colour becomes white times (1 - factor), from 0 for all hits to 2 for all
            // misses, so a factor of 0.4 gives 0.6. Alpha is scaled too.
            basecolor *= (1f - occlusionfactor);

			// Add renderable triangles to mesh
			newverts.Add(point);
			newnorms.Add(norm);
            newcolors.Add(basecolor);
			// The new triangle indices run 0, 1, 2, ... in corner order, matching the duplicated
			// vertices.
			newverticesids.Add(i);
			newuv.Add(uvv);
			newtangents.Add(tangent);
			++vid;
		}
		
		// Vertices are assigned before triangles so that every new index refers to an existing
		// vertex.
		mesh.vertices = newverts.ToArray();
        mesh.colors = newcolors.ToArray();
		mesh.normals = newnorms.ToArray();
		mesh.triangles = newverticesids.ToArray();
		mesh.uv = newuv.ToArray();
		mesh.tangents = newtangents.ToArray();
		
		mesh.Optimize();
	}
	

	
	/// <summary>
	/// Edge normal is the face direction minus curve times the edge direction, left unnormalised. A
	/// curve of 0 keeps the face normal. A side of (0, 0, 1) with an edge of (0, 1, 0) and a curve
	/// of 1 gives (0, -1, 1).
	/// </summary>
	private Vector3 GetEdgeNorm(Face f, Triple.Direction edge) {
		int curve = level.GetEdgeCurve(f, edge);
		
		return f.side.ToVector() - (curve * edge.ToVector());
	}
	
	private Vector3 GetCornerNorm(Face f, Triple.Direction edgea, Triple.Direction edgeb) {
		// Each edge's normal is taken from its first parent face. With no edges the face normal is
		// used, and normalising the sum gives the mean direction whatever the count.
		List<Edge> edges = level.GetEdgesAroundCorner(f, edgea, edgeb);
		
		List<Vector3> edgenorms = new List<Vector3>();
		foreach (Edge e in edges) {
			Vector3 norm = GetEdgeNorm(e.parents.x, e.GetRelativePosition());
			edgenorms.Add(norm);
		}
		
		if (edgenorms.Count == 0) {
			edgenorms.Add(f.side.ToVector());
		}
		
		Vector3 sum = Vector3.zero;
		foreach (Vector3 norm in edgenorms) {
			sum += norm;
		}
		
		sum.Normalize();

		return sum;
	}
	
	// for each face, create the vertices of a smooth face
	private void AddFaceMesh(MeshData d, Face f, int tileindex) {
        float beveled_distance_ratio = bevelratio;

        // don't generate for inner faces
        if (level.HasPoint(f.NormalVolume()))
            return;

        // Column is tileindex % 2 and row is tileindex / 2 (integer division), each times 0.5.
        // Tile 3 gives (0.5, 0.5) and tile 2 gives (0, 0.5).
        Vector2 base_tile_index = new Vector2(tileindex % tiles_per_row * tile_scale_factor, tileindex / tiles_per_row * tile_scale_factor);

        Vector3 center_world = f.Center(cubesize);
        // Adding 0.25 on each axis reaches the centre of the 0.5-wide tile.
        Vector2 center_texture = base_tile_index + (Vector2.one * tile_scale_factor / tiles_per_row);

        Pair<Triple.Direction> tangentdirs = f.TangentDirections();
        // Face coordinates run from -1 to 1 on each tangent axis, and world_x is half a cube edge,
        // so ±1 reaches the face's borders.
        Vector3 world_x = tangentdirs.x.ToVector() * cubesize / tiles_per_row;
        Vector3 world_y = tangentdirs.y.ToVector() * cubesize / tiles_per_row;
        float inner_tile_ratio = 0.96875f; // the ratio of inner tile to entire tile
        // The texture step is 0.96875 * 0.25 ≈ 0.242, just under the 0.25 half-tile, so ±1 stays
        // inside the tile.
        Vector2 texture_x = inner_tile_ratio * new Vector2(1f, 0f) * tile_scale_factor / tiles_per_row;
        Vector2 texture_y = inner_tile_ratio * new Vector2(0f, 1f) * tile_scale_factor / tiles_per_row;

        
        System.Func<Vector2, Vector3> worldlocation = (v) => {
            return center_world + world_x * v.x + world_y * v.y;
        };

        System.Func<Vector2, Vector2> texturecoord = (v) => {
            return center_texture + texture_x * v.x + texture_y * v.y;
        };

        // The flat centre quad spans ±0.9, which equals 1 - bevelratio where the border strips
        // begin. Changing bevelratio alone would leave a gap or an overlap.
        Vector3 face_normal = f.side.ToVector();

        // i need to work in world coordinates for this.
        d.AddNormaledQuad(
            worldlocation(new Vector2(-0.9f, 0.9f)),
            worldlocation(new Vector2(0.9f, 0.9f)),
            worldlocation(new Vector2(0.9f, -0.9f)),
            worldlocation(new Vector2(-0.9f, -0.9f)),
            face_normal,
            face_normal,
            face_normal,
            face_normal,
            texturecoord(new Vector2(-0.9f, 0.9f)),
            texturecoord(new Vector2(0.9f, 0.9f)),
            texturecoord(new Vector2(0.9f, -0.9f)),
            texturecoord(new Vector2(-0.9f, -0.9f)));

        // d1 is the top edge direction and d2 the left edge direction, which places the upper-left
        // corner handled first.
        Triple.Direction d1 = tangentdirs.y;
        Triple.Direction d2 = tangentdirs.x.Invert();

        // locations in UV space
        Vector2 upperleft = new Vector2(-1f, 1f);               // upper left, is (-1,  1) in the beginning
        Vector2 upperleft_next = new Vector2(-1f + beveled_distance_ratio, 1f);   // upper left, but horizontally past the corner, always (-1 + d,  1) 
        Vector2 upperright_next = new Vector2(1f - beveled_distance_ratio, 1f);   // upper right, also past the corner, always ( 1 - d, 1)
        Vector2 lowerleft_next = new Vector2(-1f, 1f - beveled_distance_ratio);      // lower left, also past the corner, always (-1, 1 - d)
        Vector2 lowerleft_prev = new Vector2(-1f + beveled_distance_ratio, 1f - beveled_distance_ratio);  // bottom left, before the corner, always (-1 + d,  1 - d)
        Vector2 lowerright_prev = new Vector2(1f - beveled_distance_ratio, 1f - beveled_distance_ratio);   // bottom right, also before the corner, always ( 1 - d, 1 - d) 

        


        // Each pass adds a strip along the current top edge, with the edge normal outside and the
        // face normal inside. It then adds the upper-left corner quad, which blends the corner,
        // both edge and face normals.
        for (int i = 0; i < 4; ++i) {
            Vector3 n1 = GetEdgeNorm(f, d1);
            d.AddNormaledQuad(
                worldlocation(upperleft_next),
                worldlocation(upperright_next),
                worldlocation(lowerright_prev),
                worldlocation(lowerleft_prev),
                n1, n1,                 face_normal, face_normal,
                texturecoord(upperleft_next),
                texturecoord(upperright_next),
                texturecoord(lowerright_prev),
                texturecoord(lowerleft_prev));

            Vector3 ncorner = GetCornerNorm(f, d1, d2);
            Vector3 n2 = GetEdgeNorm(f, d2);
            d.AddNormaledQuad(
                worldlocation(upperleft),
                worldlocation(upperleft_next),
                worldlocation(lowerleft_prev),
                worldlocation(lowerleft_next),
                ncorner, n1, face_normal, n2,
                texturecoord(upperleft),
                texturecoord(upperleft_next),
                texturecoord(lowerleft_prev),
                texturecoord(lowerleft_next));

            // rotate 90 degress about the normal 4 times to get all corners + edges about its border
            if (i < 3) {
                // UV points turn 90 degrees by (x, y) -> (-y, x), so (-1, 1) becomes (-1, -1).
                // Both directions rotate about the face side along with them, and the last pass
                // skips the rotation.
                d1 = d1.RotateAround(f.side, -1);
                d2 = d2.RotateAround(f.side, -1);
                upperleft = new Vector2(-upperleft.y, upperleft.x);
                upperleft_next = new Vector2(-upperleft_next.y, upperleft_next.x);
                upperright_next = new Vector2(-upperright_next.y, upperright_next.x);
                lowerleft_next = new Vector2(-lowerleft_next.y, lowerleft_next.x);
                lowerleft_prev = new Vector2(-lowerleft_prev.y, lowerleft_prev.x);
                lowerright_prev = new Vector2(-lowerright_prev.y, lowerright_prev.x);
            }
        }
	}
}
