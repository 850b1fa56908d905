/*
 * Lays out a graph of orb GameObjects with a force-directed simulation on a sphere and draws its
 * edges as lines. UpdateVertices must run before SetEdges, because edge endpoints are turned into
 * indices into the vertex array it builds. Each fixed step sums pairwise repulsion and edge spring
 * forces, then integrates damped, speed-capped velocities. It then pushes every non-static vertex
 * back onto a sphere of radius around this object. Every frame, DrawLines places each edge's
 * LineRenderer between the rims of its two orbs.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System;
using Utility;

public class GraphPhysics : MonoBehaviour {
	GameObject[] vertices;
	
	Pair<GameObject>[] edges;
	Pair<int>[] edgeindices;
	LineRenderer[] edgemeshes; // this array matches pairs of edges and renderers.

	Vector3[] force;
	Vector3[] velocity;
	
	public GameObject edgecontainer;
    public GameObject vertexcontainer;
    public GameObject lineprefab;
    public GameObject lockedlineprefab;

	public float vforce = 3000f;
	public float edgeforce = 6.0f;
	public float damping = 0.78f; // uses per-second calculations, though updates happen per fixed timestep
	public float orbradius = 0.5f;
	public float targetedgelength = 80.0f;
	public float radius = 10f;
	public float maxspeed = 10f;
	
	// Use this for initialization
	void Start () {
		
	}

    /// <summary>
    /// Collects v's neighbours from either end of each edge, then sorts them by angle around v in
    /// the plane of the two vectors from GetNormalVectors. Atan2 returns -π..π, so a neighbour
    /// along _n.x sorts at 0, one along _n.y at π/2, and one along -_n.x last at π.
    /// </summary>
    public GameObject[] GetEdges(GameObject v)
    {
        List<GameObject> edgeverts = new List<GameObject>();

        foreach (var edge in edges)
        {
            if (edge.x == v) 
                edgeverts.Add(edge.y);
            else if (edge.y == v) 
                edgeverts.Add(edge.x);
        }

        Vector3 cpos = v.transform.position;
        Pair<Vector3> _n = cpos.GetNormalVectors();

        edgeverts.Sort((GameObject a, GameObject b) =>
        {
            Vector3 p1 = a.transform.position - cpos;
            Vector3 p2 = b.transform.position - cpos;
            float dot_a = Vector3.Dot(p1, _n.x);
            float hyp_a = Vector3.Dot(p1, _n.y);
            float dot_b = Vector3.Dot(p2, _n.x);
            float hyp_b = Vector3.Dot(p2, _n.y);
            float angle_a = Mathf.Atan2(hyp_a, dot_a);
            float angle_b = Mathf.Atan2(hyp_b, dot_b);
            return Comparer<float>.Default.Compare(angle_a, angle_b);
        });

        return edgeverts.ToArray();
    }
	
	public void SetEdges(Pair<GameObject>[] _edges) {
		edges = _edges;
		UpdateEdgeIndices();
		RegenerateEdgemeshes();
	}
	
	void ClearEdgemeshes() {
		for(int i=edgecontainer.transform.childCount-1; i>=0; i--) {
			Destroy(edgecontainer.transform.GetChild(i).gameObject);
		}
		edgemeshes = null;
	}

	bool IsLocked(Pair<GameObject> edge)
	{
		return false;
	}

    public void RegenerateEdgemeshes()
    {
		ClearEdgemeshes();
		// ClearEdgemeshes always nulls the array, so a fresh one sized to edges is built here.
		// Entry i stays paired with edges[i] and is left null when either endpoint is gone.
		if(edgemeshes==null) edgemeshes = new LineRenderer[edges.Length];

		for(int i=0; i<edges.Length; i++) { // generate all edgemeshes once

			Pair<GameObject> edge = edges[i];
			if(!edge.x || !edge.y) {
				edgemeshes[i] = null;
				continue;
			}
			
			GameObject inst;
			if(IsLocked(edges[i])) {
				inst = (GameObject)Instantiate(lockedlineprefab);
			} else {
				inst = (GameObject)Instantiate(lineprefab);
			}
			inst.transform.parent = edgecontainer.transform;
			inst.transform.localPosition = new Vector3(0,0,0);

            LineRenderer line = inst.GetComponent<LineRenderer>();
			edgemeshes[i] = line;
		}

		DrawLines();
	}
	
	public void UpdateVertices() {
		vertices = new GameObject[vertexcontainer.transform.childCount];
		for(int i=0; i<vertices.Length; i++) {
			vertices[i] = vertexcontainer.transform.GetChild(i).gameObject;
		}
		
		force = new Vector3[vertexcontainer.transform.childCount];
		velocity = new Vector3[vertexcontainer.transform.childCount];
	}
	
	/// <summary>
	/// Returns -1 when the child is not in vertices, and FixedUpdate skips edges with such an
	/// index.
	/// </summary>
	int GetChildIndex(Transform child) {
		return Array.IndexOf(vertices, child.gameObject);
	}
	
	public void UpdateEdgeIndices() {
		edgeindices = new Pair<int>[edges.Length];
		for(int i=0; i<edgeindices.Length; i++) {
			edgeindices[i] = new Pair<int>(GetChildIndex(edges[i].x.transform),
			                                 GetChildIndex(edges[i].y.transform));
		}
	}
	
	void DrawLines() {
		if(edgemeshes==null) return;
		Camera cam = Camera.mainCamera;
		
		for(int i=0; i<edgemeshes.Length; i++) {

			GameObject v1 = edges[i].x, v2 = edges[i].y;
			LineRenderer linerenderer = edgemeshes[i];
			if(!v1 || !v2) {
				continue;
			}

			Vector3 a = v1.transform.position; // center
			Vector3 b = v2.transform.position;

			Vector3 diff = b-a;
			Vector3 ra = cam.ScreenPointToRay(cam.WorldToScreenPoint(a)).direction;
			Vector3 rb = cam.ScreenPointToRay(cam.WorldToScreenPoint(b)).direction;

			diff = diff.normalized;
			Vector3 diffnegative = -diff;

			// Removing the component along each endpoint's camera ray keeps the offset
			// perpendicular to the view. With half the x scale as its length, the line then starts
			// at the orb's visible edge rather than at its centre.
			diff = diff - Vector3.Project(diff, ra);
			diffnegative = diffnegative-Vector3.Project(diffnegative, rb);

			Vector3 offset = diff.normalized * ((v1.transform.localScale.x)/2) * 1.0f;
			Vector3 offsetnegative = diffnegative.normalized * ((v2.transform.localScale.x)/2) * 1.0f;

			Vector3 pos = a+offset;
			Vector3 negativepos = b+offsetnegative;
			linerenderer.SetVertexCount(2);
			linerenderer.SetPosition(0, pos);
			linerenderer.SetPosition(1, negativepos);

			// Lines touching a "locked" vertex are deactivated here, and nothing in this class
			// turns them back on.
			if(v1.tag=="locked" || v2.tag=="locked") {
				linerenderer.gameObject.active = false;
			}
		}
	}
	
	void Update() {
		DrawLines();
	}
	
	void FixedUpdate () {
		// Does nothing until SetEdges and UpdateVertices have both run, and freezes the layout
		// while the camera zooms into an orb.
		if(edges==null || force==null) return;
		if(OrbManager.ZoomingIn) return;

		int count = vertices.Length;
		
		for(int i=0; i<count; i++) { // repelling forces
			Vector3 pos = vertices[i].transform.position;
			force[i] = Vector3.zero;
			
			for(int o=0; o<count; o++) {
				if(i==o) {
					continue;
				}
				
				Vector3 opos = vertices[o].transform.position;
				
				// The force magnitude falls off as vforce/distance. For example, two vertices 10
				// apart with vforce 3000 push at 3000*10/100 = 300. Clamping the squared distance
				// to 1 keeps near-coincident vertices from producing huge forces.
				float sqmagnitude = Mathf.Max((pos-opos).sqrMagnitude, 1f);
				force[i] += vforce*(pos-opos)/sqmagnitude;
			}
		}
		
		for(int i=0; i<edges.Length; i++) { // contracting w/ edge
			Pair<GameObject> edge = edges[i];
			int a = edgeindices[i].x;
			int b = edgeindices[i].y;
			
			if(a<0 || b<0) {
				continue;
			}
			
			Vector3 posa = edge.x.transform.position;
			Vector3 posb = edge.y.transform.position;
			
			Vector3 aTob = posb - posa;
			Vector3 aTobnormal = aTob.normalized;
			float dist = aTob.magnitude;
			// The spring pulls toward targetedgelength: at distance 100 with target 80 and
			// edgeforce 6, each end is pulled 120 toward the other, and below 80 the sign flips
			// and they push apart.
			float accumulation = (dist-targetedgelength) * edgeforce;
			Vector3 constraint = aTobnormal * accumulation;
			
			force[a] += constraint;
			force[b] -= constraint;
		}

		// Raising damping to the power 60*fixedDeltaTime makes it act once per 1/60 s; with a 0.02
		// s step the factor is 0.78^1.2 ≈ 0.742.
		float dampnow = Mathf.Pow(damping, 60f*Time.fixedDeltaTime);
		
		for(int i=0; i<count; i++) {
			if(float.IsNaN(force[i].magnitude)) {
				force[i] = Vector3.zero;
			}
			velocity[i] = (velocity[i] + force[i])*dampnow;

			float currentspeed = velocity[i].magnitude;
			// The speed cap rescales the whole vector: speed 25 with maxspeed 10 multiplies
			// velocity by 0.4.
			if(currentspeed>maxspeed)  {
				velocity[i] *= maxspeed/currentspeed;
			}

			// Vertices tagged "static" still accumulate velocity but are never moved.
			if(vertices[i].tag!="static") {
				vertices[i].transform.position += velocity[i]*Time.deltaTime;
			
				// magnitude equalization
				float wanted = (vertices[i].transform.position-this.transform.position).magnitude;
				// Rescales the offset from this object to length radius, so a vertex 12 away with
				// radius 10 is pulled in to 10 along the same direction.
				vertices[i].transform.position = this.transform.position +
					(vertices[i].transform.position-this.transform.position)*radius/wanted;
			}
		}
	}
}
