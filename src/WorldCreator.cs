/*
 * Builds the scene that shows the levels of one world when it starts. It takes the world name from
 * UniverseSelector.zoomtarget, applies that world's color profile and sky tint, and then reads the
 * world's tree of level names and index-pair edges from LevelAccessManager. It creates one orb per
 * node at shuffled points on a sphere and feeds the matching vertex and edge arrays to
 * OrbSystemData and GraphPhysics. Finally it trims each orb's child objects according to whether
 * the level is locked, completed or played. Before the layout is built, it consumes OrbManager's
 * finished-world flag to show a completion message.
 */
using UnityEngine;
using System.Collections.Generic;
using Utility;

[RequireComponent(typeof(GraphPhysics))]
public class WorldCreator : MonoBehaviour
{
	public GameObject WorldPrefab;
	
	LevelAccessManager levelaccessmanager;
	GraphPhysics graphphysics;
    public string worldname;
	
	
	/// <summary>
	/// Static, so other code can read it after this scene's Start runs. It is true only when that
	/// Start consumed a pending finished-world flag, and it is reset to false otherwise.
	/// </summary>
	public static bool justcompleted = false;
	
	void CheckIfWorldCompleted() {
		if (OrbManager.finishedworld) {
			// Clearing the flag right away means the completion message plays once, not again on
			// the next load.
			OrbManager.finishedworld = false;
			justcompleted = true;
			Destroy(GameObject.Find("EscToReturn"));
			GameObject txt = Camera.main.transform.FindChild("WorldCompleteText_Game").gameObject;
			MouseOrbitVanilla mouse_orbit = Camera.main.GetComponent<MouseOrbitVanilla>();
			// CalcCoords runs before the orbit script is disabled, so the camera's current
			// coordinates are computed while it is still active.
			mouse_orbit.CalcCoords();
			mouse_orbit.enabled = false;
			txt.active = true;
			txt.GetComponent<Animation>().Play();
			SoundEffectManager.Play(SoundEffectManager.Sample.confirm);
		}
		else {
			justcompleted = false;
		}
	}

	// Use this for initialization
	void Start () {
		OrbSystemData orbsystemdata = GetComponent<OrbSystemData>();
		OrbManager.ZoomingIn = false;
		
		graphphysics = GetComponent<GraphPhysics>();
		
		//stuff about loading which worlds you have access to and which ones you don't
        worldname = UniverseSelector.zoomtarget;
        // An empty target name falls back to the world "Larva".
        if (worldname == string.Empty) worldname = "Larva";
        this.levelaccessmanager = LevelAccessManager.Get();
        // The profile must be set here because colorprofile is read just below for the sky and fog
        // color.
        ColorProfileManager.SetColorProfile(this.worldname);
		CheckIfWorldCompleted();

        //background color
        Color backcolor = ColorProfileManager.colorprofile.worldskyboxcolor;
        RenderSettings.skybox.SetColor("_Tint", backcolor);
        RenderSettings.fogColor = backcolor;
		
		
        //list of placed orbs
        List<GameObject> worldorbs = new List<GameObject>();

        // tree.nodes lists level names by index, and each edge in tree.edges is a pair of indices
        // into that list.
        TreeStructure tree = levelaccessmanager.Worlds[this.worldname];

        //spacing different based on amount of nodes
        if (tree.nodes.Count == 1) graphphysics.radius = 0.1f;
        else if (tree.nodes.Count <= 4) graphphysics.radius /= 2f;

        //distributed evenly on a sphere
        List<Vector3> points = MyExtensions.PointsOnSphere(tree.nodes.Count, graphphysics.radius);
        // points[i] is paired with node i, so shuffling moves each level to a random spot on the
        // sphere.
        MyExtensions.Shuffle<Vector3>(points);
        orbsystemdata.vertices = new LevelOrb[tree.nodes.Count];
        for (int i = 0; i < tree.nodes.Count; i++)
        {
            GameObject t = (GameObject)Instantiate(WorldPrefab, points[i], Quaternion.identity);
            t.transform.parent = graphphysics.vertexcontainer.transform;
            t.transform.name = tree.nodes[i];
            LevelOrb levelorb = t.GetComponent<LevelOrb>();
            if (tree.nodes.Count == 1) levelorb.snap = false;
            orbsystemdata.vertices[i] = levelorb;
            levelorb.levelname = tree.nodes[i];
            worldorbs.Add(t);
            if (levelorb.levelname == OrbManager.ZoomingOutName)
            {
                t.tag = "static";
            }
            // A name such as "A~B" marks a hub orb, with hubtarget "A" and hubdata "B". Any text
            // after a second '~' is ignored.
            string[] hubnameInfo = tree.nodes[i].Split('~');
            if (hubnameInfo.Length > 1)
            {
                LevelOrb orb = t.GetComponent<LevelOrb>();
                orb.hub = true; orb.hubtarget = hubnameInfo[0]; orb.hubdata = hubnameInfo[1];
            }
        }
        Pair<GameObject>[] edgelookuparray = new Pair<GameObject>[tree.edges.Count];
        orbsystemdata.edges = new OrbSystemData.OrbEdge[tree.edges.Count];
        // Each edge is built twice from the same indices: as LevelOrb pairs for OrbSystemData and
        // as GameObject pairs for GraphPhysics.
        for (int i = 0; i < tree.edges.Count; i++)
        {
            Pair<int> edge = tree.edges[i];
            orbsystemdata.edges[i] = new OrbSystemData.OrbEdge(orbsystemdata.vertices[edge.x], orbsystemdata.vertices[edge.y]);
            edgelookuparray[i] = new Pair<GameObject>(worldorbs[edge.x], worldorbs[edge.y]);
        }


        // This runs only after every orb has been parented under vertexcontainer, and before the
        // edges are handed over.
        graphphysics.UpdateVertices();
        graphphysics.SetEdges(edgelookuparray);


        //move orbs to final results, customize appearance
        for (int i = 0; i < tree.nodes.Count; i++)
        { 
            GameObject t = worldorbs[i];
            LevelOrb levelorb = t.GetComponent<LevelOrb>();
            bool completed = levelaccessmanager.IsCompleted(levelorb.levelname);
            bool locked = levelaccessmanager.IsLocked(levelorb.levelname);
            bool played = OrbManager.IsPlayed(levelorb.levelname);
            MetaData meta = t.GetComponent<MetaData>();
			GameObject beams = t.transform.Find("Beams").gameObject;
            // Beams survive only on levels that are unlocked, not completed and not yet played. A
            // locked orb is deactivated but stays in the vertex and edge arrays.
            if (locked)
            {
                t.active = false;
                meta.str = "locked";
                Destroy(meta.transform.Find("GlobeContents").gameObject);
                Destroy(meta.transform.Find("CompletedSphere").gameObject);
                Destroy(beams);
            }
            else if (!completed)
            {
                // An unlocked level that is not completed gets a white globe and the "incomplete"
                // tag in meta.str.
                meta.transform.FindChild("GlobeContents").renderer.material.color = Color.white;
                meta.str = "incomplete";
                if (played)
                {
                    Destroy(beams);
                }
            }
            else {
                Destroy(beams);
            }
			
        }
		
        // The title text shows the resolved world name, including the "Larva" fallback.
        Camera.mainCamera.transform.FindChild("TitleText").GetComponent<TextMesh>().text = worldname;
	}
}
