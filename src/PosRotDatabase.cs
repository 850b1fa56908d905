/*
 * Caches, per level name, a camera position, rotation, radius multiplier and centroid offset in a
 * static dictionary backed by an XML file. Get loads lazily on first use and returns a zero entry
 * with identity rotation for unknown names; Set overwrites or adds; Save writes the whole
 * dictionary back to the file. In the editor the file is read directly from disk, and in a build
 * it is read from the packaged resource.
 */
using System;
using System.Xml;
using System.Collections.Generic;
using UnityEngine;
using Utility;

public static class PosRotDatabase
{

	public struct CameraStruct
	{
		public readonly Vector3 pos;
		public readonly Quaternion rot;
        public readonly float radiusmultiplier;
        public readonly Vector3 centroidoffset;

		public CameraStruct (Vector3 _pos, Quaternion _rot, float _radiusmultiplier, Vector3 _centroidoffset)
		{
			pos = _pos;
			rot = _rot;
            radiusmultiplier = _radiusmultiplier;
            centroidoffset = _centroidoffset;
		}
	}

	private static Dictionary<string, CameraStruct> dict = null;

	public static void Clear()
	{
		dict = new Dictionary<string, CameraStruct>();
	}

	public static CameraStruct Get (string name)
	{
		if (dict == null)
		{
			Load ();
		}

		if (dict.ContainsKey(name))
			return dict[name];
		// Unknown names get a zero multiplier, so any position scaled by it collapses to the
		// origin.
		return new CameraStruct(Vector3.zero, Quaternion.identity, 0, Vector3.zero);
	}

	public static void Set (string name, Vector3 pos, Quaternion rot, float radiusmultiplier, Vector3 centroidoffset)
	{
		// Requires the dictionary to exist already, so Clear, Get or Load must have run first.
		if (dict.ContainsKey (name))
			dict[name] = new CameraStruct(pos, rot, radiusmultiplier, centroidoffset);
		else
			dict.Add(name, new CameraStruct(pos, rot, radiusmultiplier, centroidoffset));
	}

    public static void Load()
    {
        // Outside the editor an existing dictionary is kept, so loading happens once per run; in
        // the editor every call rebuilds it from the file and discards values set since the last
        // save.
        if (!Application.isEditor && dict != null)
        {
            return;
        }
        dict = new Dictionary<string, CameraStruct>();
        try
        {
            XmlDocument xmldoc = LoadXMLDoc();
            
            XmlNode posrots = xmldoc.GetElementsByTagName("posrots") [0];
            XmlNodeList levelposrots = posrots.ChildNodes;

            for (int i = 0; i < levelposrots.Count; i++)
            {
				// Each child element's tag name is the level name, and its pos, rot, radius and
				// offset children are read back in the same invariant-culture format that Save
				// writes.
				XmlElement node = (XmlElement) levelposrots[i];

                Vector3 pos = ((XmlElement) node.GetElementsByTagName("pos")[0]).LoadVect();
                Quaternion rot = ((XmlElement) node.GetElementsByTagName("rot")[0]).LoadQuat();
                float radiusmultiplier = float.Parse (node.GetElementsByTagName("radius")[0].InnerText, System.Globalization.CultureInfo.InvariantCulture);
                Vector3 offset = ((XmlElement) node.GetElementsByTagName("offset")[0]).LoadVect();
 
                PosRotDatabase.Set (node.LocalName, pos, rot, radiusmultiplier, offset);
            }


        }

        catch(Exception)
        {
            Debug.LogError("error loading");
        }
    }



	public static void Save ()
	{
        if (dict == null)
        {
            Debug.LogError("can't save - dictionary is null"); return;
        }

        XmlDocument xmlDoc = new XmlDocument();
        XmlElement topLevelElement = xmlDoc.CreateElement("posrots");

        foreach (string leveltitle in dict.Keys)
        {
            CameraStruct cs = dict[leveltitle];

            // The level name becomes the element name, so it must be a valid XML name for saving
            // to succeed.
            XmlElement levelposrotelement = xmlDoc.CreateElement(leveltitle);
            
            XmlElement posvector = cs.pos.Save(xmlDoc, "pos");
            levelposrotelement.AppendChild(posvector);

            XmlElement rotquaternion = cs.rot.Save(xmlDoc, "rot");
            levelposrotelement.AppendChild(rotquaternion);

            XmlElement radiusmultiplier = xmlDoc.CreateElement("radius");
            radiusmultiplier.InnerText = cs.radiusmultiplier.ToString(System.Globalization.CultureInfo.InvariantCulture);
            levelposrotelement.AppendChild(radiusmultiplier);

            XmlElement centroidoffset = cs.centroidoffset.Save(xmlDoc, "offset");
            levelposrotelement.AppendChild(centroidoffset);

            topLevelElement.AppendChild(levelposrotelement);
        }

        xmlDoc.AppendChild(topLevelElement);
        xmlDoc.Save("Assets/Resources/Generated/PosRotDatabase.txt");
	}

    private static XmlDocument LoadXMLDoc()
    {
        XmlDocument xmldoc = new XmlDocument();

        if (Application.isEditor)
        {
            string fileName = "Assets/Resources/Generated/PosRotDatabase.txt";
            xmldoc.Load(fileName);
        }
        else
        {
            string name = "Generated/PosRotDatabase";
            TextAsset textAsset = (TextAsset)Resources.Load(name);
            xmldoc.LoadXml(textAsset.text);
        }

        return xmldoc;
    }
}
