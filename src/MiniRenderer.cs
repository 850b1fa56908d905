/*
 * Builds a small preview mesh of a level: Load reads the named level's XML, Deserialize parses its
 * first Level element, and GenerateMesh merges the simple mesh of every face into one mesh on this
 * object's MeshFilter. GenerateMesh also scales the mesh to fit the given radius. Through out
 * parameters it returns the level's initial camera pose mapped into that scaled space, plus the
 * offset and multiplier used.
 */
using System;
using System.Xml;
using UnityEngine;
using Utility;
// this is for when the highlight faces, distant faces and lost faces are not to be displayed

[RequireComponent(typeof(MeshRenderer))]
[RequireComponent(typeof(MeshFilter))]
public class MiniRenderer : MonoBehaviour 
{
	
    void Start()
    {
    }

    public void Load (string name, float radius, out Vector3 camerapos, out Quaternion camerarot, out float radiusmultiplier, out Vector3 centroidoffset)
    {
        XmlDocument xmldoc = LevelLoader.LoadXMLDoc(name);
        Deserialize(xmldoc, radius, out camerapos, out camerarot, out radiusmultiplier, out centroidoffset);
    }

    void Deserialize (XmlDocument xmlDoc, float radius, out Vector3 camerapos, out Quaternion camerarot, out float radiusmultiplier, out Vector3 centroidoffset)
    {
        XmlElement levelnode = (XmlElement) xmlDoc.GetElementsByTagName("Level")[0];
        Level newlevel = Level.Load(levelnode, false);
        GenerateMesh (newlevel, radius, out camerapos, out camerarot, out radiusmultiplier, out centroidoffset);
    }

    public void GenerateMesh(Level level, float radius, out Vector3 camerapos, out Quaternion camerarot, out float radiusmultiplier, out Vector3 centroidoffset)
    {
        MeshData md = new MeshData();
        foreach(Face f in level.GetFaces())
        {
            f.AppendSimpleMesh(VoxelRenderer.edgesize, md);
        }

        // Fits the mesh to three quarters of the requested radius; the returned offset and
        // multiplier are reused below so the camera lands in the same scaled frame as the
        // vertices.
        md.Normalize(0.75f * radius, out centroidoffset, out radiusmultiplier);
        // The camera position goes through the same shift-then-scale as the vertices; the rotation
        // is kept as is because a translation and uniform scale do not change orientation.
        camerapos = (level.cameraconfig.initcamerapos - centroidoffset) * radiusmultiplier;
        camerarot = level.cameraconfig.initcamerarot;

        MeshFilter meshfilter = GetComponent<MeshFilter>();

        md.BuildSingleMesh(false, true, meshfilter);
        meshfilter.sharedMesh.RecalculateBounds();
        meshfilter.sharedMesh.Optimize();
    }
}
