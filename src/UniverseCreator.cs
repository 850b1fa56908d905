/*
 * Builds the world-select scene: one orb per universe node, placed on shuffled points of a sphere
 * and coloured from its profile, with its beams, outline and inner sphere set by its locked,
 * played and completed state. An extra Ending orb appears once the game is finished but not yet
 * shown, and the universe edges are handed to GraphPhysics as orb pairs. When returning from a
 * level select, it places the camera just outside that orb and tweens it back to the orbit
 * position, calling ZoomOutDone at the end.
 */
using UnityEngine;
using System.Collections.Generic;
using Utility;

[RequireComponent(typeof(GraphPhysics))]
public class UniverseCreator : MonoBehaviour {

    public GameObject WorldPrefab;
    public Material DisabledShell;
    private LevelAccessManager levelaccessmanager;
    private GraphPhysics graphphysics;

    // Use this for initialization
    void Start()
    {
        ColorProfileManager.Load();
        graphphysics = GetComponent<GraphPhysics>();
        levelaccessmanager = LevelAccessManager.Get();
        
        // instantiate the orbs and names
        List<GameObject> vertices = new List<GameObject>();

        // place the points on a sphere in random order
        GraphPhysics gp = GetComponent<GraphPhysics>();
        // One more point than there are nodes is generated so a point stays free for the Ending
        // orb; shuffling means node i does not land on a fixed point.
        List<Vector3> points = Utility.MyExtensions.PointsOnSphere(levelaccessmanager.Universe.nodes.Count + 1, gp.radius);
        points.Shuffle();

        for (int i = 0; i < levelaccessmanager.Universe.nodes.Count; i++)
        {
            GameObject go = (GameObject) Instantiate(WorldPrefab, points[i], Quaternion.identity);
            go.transform.parent = graphphysics.vertexcontainer.transform;
            go.transform.name = levelaccessmanager.Universe.nodes[i];
            
            go.renderer.material.color = ColorProfileManager.profiles[levelaccessmanager.Universe.nodes[i]].globe;

            vertices.Add(go);

            bool islocked = levelaccessmanager.IsLocked(levelaccessmanager.Universe.nodes[i]);
            bool iscompleted = levelaccessmanager.IsCompleted(levelaccessmanager.Universe.nodes[i]);
			bool isplayed = OrbManager.IsPlayed(levelaccessmanager.Universe.nodes[i]);

            MetaData md = go.GetComponent<MetaData>();

            GameObject beams = go.transform.Find("Beams").gameObject;
            GameObject outline = go.transform.Find("OutlineSphere").gameObject;

            // Locked orbs are deactivated and lose beams and outline; incomplete ones hide their
            // inner sphere and keep beams only until played; completed ones just lose their beams.
            if (islocked)
            {
                go.active = false;
                md.str = "locked";
                Destroy(beams);
                Destroy(outline);
            }
            else if (!iscompleted)
            {
                md.transform.FindChild("Sphere").localScale = Vector3.zero;

                md.str = "incomplete";
				if(isplayed)
				{
					Destroy (beams);
				}
            }
            else
            {
                Destroy(beams);
            }
            
        }

		// opens the game ending world
		if (!OrbManager.finishedgame && levelaccessmanager.IsGameFinished())
		{
			GameObject go = (GameObject)Instantiate(WorldPrefab, points[points.Count - 1], Quaternion.identity);
			go.transform.parent = graphphysics.vertexcontainer.transform;
			go.transform.name = "Ending";

			go.renderer.material.color = Color.white;
			vertices.Add(go);
			
			// The Ending orb goes through the same branches with fixed flags, which always lands
			// in the incomplete-and-played case: inner sphere hidden and beams removed.
			bool islocked = false;
			bool iscompleted = false;
			bool isplayed = true;
			
			MetaData md = go.GetComponent<MetaData>();
			
			GameObject beams = go.transform.Find("Beams").gameObject;
			GameObject outline = go.transform.Find("OutlineSphere").gameObject;
			
			if (islocked)
			{
				go.active = false;
				md.str = "locked";
				Destroy (beams);
				Destroy (outline);
			}
			else if (!iscompleted)
			{
				md.transform.FindChild("Sphere").localScale = Vector3.zero;
				md.str = "incomplete";
				if (isplayed)
				{
					Destroy (beams);
				}
			}
			else
			{
				Destroy (beams);
			}
		}


        // Edge indices refer to node order, which matches the vertices list because orbs were
        // added in node order; the Ending orb, added last, is in no edge.
        Pair<GameObject>[] pairs = new Pair<GameObject>[levelaccessmanager.Universe.edges.Count];
        for (int i = 0; i < levelaccessmanager.Universe.edges.Count; i++)
        {
            Pair<int> pair = levelaccessmanager.Universe.edges[i];
            pairs[i] = new Pair<GameObject>(vertices[pair.x], vertices[pair.y]);
        }

        graphphysics.UpdateVertices();
        graphphysics.SetEdges(pairs);
        
        // if we just leaving level select
        if (UniverseSelector.zoomtarget != string.Empty)
        {
            // The camera is put 0.6 units outward from the orb, along the line from this object,
            // looking back toward it.
            Camera maincamera = UnityEngine.Camera.mainCamera;
            GameObject zoomtarget = gp.vertexcontainer.transform.FindChild(UniverseSelector.zoomtarget).gameObject;
            zoomtarget.tag = "static"; // the vertex can't be selected while zooming out

            Vector3 dir = (zoomtarget.transform.position - transform.position).normalized;
            maincamera.transform.rotation = Quaternion.LookRotation(-dir);
            maincamera.transform.position = zoomtarget.transform.position + 0.6f * dir;

            // ZoomingOut is set before DesiredPos so that GetInput returns zero and the target
            // pose depends only on the current rotation and distance; it also makes the orbit
            // script's LateUpdate leave the camera to the tween.
            OrbManager.ZoomingOut = true;
            OrbManager.ZoomingIn = false;

            Vector3 pos = UnityEngine.Camera.mainCamera.GetComponent<MouseOrbitVanilla>().DesiredPos();
            // The tween waits one second, moves over one second, then calls ZoomOutDone on this
            // object.
            iTween.MoveTo(maincamera.gameObject, iTween.Hash("position", pos, "time", 1.0f, "oncompletetarget", this.gameObject, "oncomplete", "ZoomOutDone", "delay", 1.0f));
        }
    }

    public void ZoomOutDone()
    {
        // When the ending has been unlocked the zoom-out hands off to the ending scene; otherwise
        // the zoom flag is cleared and the orb becomes selectable again.
        if (OrbManager.finishedgame)
        {
            OrbManager.finishedgame = false;

            FadeAndLoadLevel.Capture();
            iTween.Stop();
            Application.LoadLevelAsync(LevelAccessManager.endinglevel);
        }
        else
        {
            GraphPhysics gp = GetComponent<GraphPhysics>();
            OrbManager.ZoomingOut = false;
            GameObject zoomtarget = gp.vertexcontainer.transform.FindChild(UniverseSelector.zoomtarget).gameObject;
            zoomtarget.tag = "Untagged"; // vertex can be selected now
        }
    }
}
