/*
 * Holds one camera setup (mode, lock flags, starting pose, zoom limits, orbit centre, rail
 * endpoints and fixed directions) and converts it to and from XML. Load reads the child elements
 * of a node into a new config. If the main camera has a MouseOrbit component, Load also pushes the
 * pose and the static MouseOrbit distances into it. Save writes the same element names back,
 * including those static distances, so its output can be passed back to Load. Load and the
 * cameramode setter both go through Camera.mainCamera, so a main camera is expected to exist when
 * they run.
 */
using UnityEngine;
using System;
using System.Xml;
using Utility;
[Serializable]
public class CameraConfig
{
	/// <summary>
	/// Load turns the camera_mode text into a member by name with Enum.Parse, so renaming a member
	/// makes configs saved under the old name fail to load.
	/// </summary>
	public enum CameraMode
	{
		Editor,
		Follow,
		TwoDimentional,
		TwoDimentionalFixed,
		Orbit_Follow,
		Rail_Follow,
		Cylinder_Follow,
		Balanced_Follow,
		Balanced_Map_Follow,
		Follow_Map,
		Balanced_Map_Follow_Lookat,
		Balanced_Follow_Editor,
		Orbit,
		Default,
	}
	public bool fixposition;
	public bool fixrotation;
	public bool fixzoom;
	public Vector3 initcamerapos;
	public Quaternion initcamerarot;
	/// <summary>
	/// The initializer sets the backing field directly, so building a config does not touch
	/// MouseOrbit; only an assignment through the property does.
	/// </summary>
	private CameraMode _cameramode=CameraMode.Editor;
	public Vector3 orbitcenter=Vector3.zero;
	public Vector3 railpos0=Vector3.zero;
	public Vector3 railpos1=Vector3.one;
	/// <summary>
	/// These four defaults equal the fallbacks Load uses when the matching zoom element is absent.
	/// </summary>
	public float minzoom_primary=1f;
	public float maxzoom_primary=10f;	
	public float minzoom_orbit=1f;
	public float maxzoom_orbit=10f;
	public Triple.Direction fixed_camera_direction_forward=Triple.Direction.North;
	/// <summary>
	/// Has no initializer, so it holds the enum's zero value until Load assigns it.
	/// </summary>
	public Triple.Direction fixed_camera_direction_up;
	public CameraMode cameramode
	{
		get{return _cameramode;}
		set
		{
			_cameramode=value;
			// Runs on every assignment, including the one inside Load, so loading a config at once
			// enables mouse orbit for Editor mode and disables it for every other mode.
			var mouseorbit=Camera.mainCamera.GetComponent<MouseOrbit>();
			if(mouseorbit)
			{
				if(_cameramode==CameraMode.Editor)
					mouseorbit.activate();
				else mouseorbit.deactivate(false);
				
			}
		}
	}
	/// <summary>
	/// Only the four zoom elements and camera_distance2 are optional. Every other element is read
	/// unconditionally, and bool.Parse and Enum.Parse throw on text they cannot parse.
	/// camera_distance is read only when the main camera has a MouseOrbit.
	/// </summary>
	public static CameraConfig Load(XmlElement node,bool setcameraposition)
	{
		var config=new CameraConfig();
		config.cameramode=(CameraMode)System.Enum.Parse(
			typeof(CameraMode),node.GetInnerText("camera_mode"));
		config.fixposition=bool.Parse(node.GetInnerText("fixposition"));
		config.fixrotation=bool.Parse(node.GetInnerText("fixrotation"));
		config.fixzoom=bool.Parse(node.GetInnerText("fixzoom"));
		var camera=Camera.mainCamera;
		// GetElementsByTagName matches descendants at any depth, not just direct children, and
		// only the first match is used.
		var positionnodes=node.GetElementsByTagName("camera_position");
		config.initcamerapos=((XmlElement)positionnodes[0]).LoadVect();
		var rotationnodes=node.GetElementsByTagName("camera_rotation");
		config.initcamerarot=((XmlElement)rotationnodes[0]).LoadQuat();
		var minzoomprimarynodes=node.GetElementsByTagName("minzoom_primary");
		if(minzoomprimarynodes.Count>0)
			config.minzoom_primary=float.Parse(minzoomprimarynodes[0].InnerText);
		else config.minzoom_primary=1f;
		var maxzoomprimarynodes=node.GetElementsByTagName("maxzoom_primary");
		if(maxzoomprimarynodes.Count>0)
			config.maxzoom_primary=float.Parse(maxzoomprimarynodes[0].InnerText);
		else config.maxzoom_primary=10f;
		var minzoomorbitnodes=node.GetElementsByTagName("minzoom_orbit");
		if(minzoomorbitnodes.Count>0)
			config.minzoom_orbit=float.Parse(minzoomorbitnodes[0].InnerText);
		else config.minzoom_orbit=1;
		var maxzoomorbitnodes=node.GetElementsByTagName("maxzoom_orbit");
		if(maxzoomorbitnodes.Count>0)
			config.maxzoom_orbit=float.Parse(maxzoomorbitnodes[0].InnerText);
		else config.maxzoom_orbit=10;
		var mouseorbit=camera.GetComponent<MouseOrbit>();
		if(mouseorbit)
		{
			// With setcameraposition false, the camera keeps its current pose and the stored pose
			// is only kept in the config.
			if(setcameraposition)
			{
				camera.transform.position=config.initcamerapos;
				camera.transform.rotation=config.initcamerarot;
			}
			// Synced from the transform in both branches, so MouseOrbit starts from whatever
			// rotation the camera has now.
			mouseorbit.SetRotation(camera.transform.rotation);
			MouseOrbit.distance=float.Parse(node.GetInnerText("camera_distance"));
			// A missing camera_distance2 copies the first distance: camera_distance 5 with no
			// second value makes both distances 5.
			if(node.HasInnerText("camera_distance2"))
				MouseOrbit.distance2=float.Parse(node.GetInnerText("camera_distance2"));
			else MouseOrbit.distance2=MouseOrbit.distance;
		}
		var orbitcenternodes=node.GetElementsByTagName("orbitcenter");
		config.orbitcenter=((XmlElement)orbitcenternodes[0]).LoadVect();
		var railpos0nodes=node.GetElementsByTagName("railpos0");
		config.railpos0=((XmlElement)railpos0nodes[0]).LoadVect();
		var railpos1nodes=node.GetElementsByTagName("railpos1");
		config.railpos1=((XmlElement)railpos1nodes[0]).LoadVect();
		
		config.fixed_camera_direction_forward=(Triple.Direction)System.Enum.Parse(
			typeof(Triple.Direction),node.GetInnerText( "fixed_camera_direction_forward" ));
		config.fixed_camera_direction_up=(Triple.Direction)System.Enum.Parse(
			typeof(Triple.Direction),node.GetInnerText( "fixed_camera_direction_up" ));
		return config;
	}
	/// <summary>
	/// The root element is named after the runtime type, so Save does not read it back itself. Load
	/// finds every child by tag name, so the order in which Save writes the children (maximum zooms
	/// before minimums, for example) does not matter.
	/// </summary>
	public XmlElement Save(XmlDocument xmlDoc)
	{
		var confignode=xmlDoc.CreateElement(this.GetType().Name);
		var camera_mode_node=xmlDoc.CreateElement("camera_mode");
		camera_mode_node.InnerText=EnumStrings<CameraMode>.GetString((int)cameramode);
		confignode.AppendChild(camera_mode_node);
		var fixpositionnode=xmlDoc.CreateElement("fixposition");
		fixpositionnode.InnerText=fixposition.ToString();
		confignode.AppendChild(fixpositionnode);
		var fixrotationnode=xmlDoc.CreateElement("fixrotation");
		fixrotationnode.InnerText=fixrotation.ToString();
		confignode.AppendChild(fixrotationnode);
		var fixzoomnode=xmlDoc.CreateElement("fixzoom");
		fixzoomnode.InnerText=fixzoom.ToString();
		confignode.AppendChild(fixzoomnode);
		confignode.AppendChild(initcamerapos.Save(xmlDoc,"camera_position"));
		confignode.AppendChild(initcamerarot.Save(xmlDoc,"camera_rotation"));
		XmlElement maxzoomprimarynode=xmlDoc.CreateElement("maxzoom_primary");
		maxzoomprimarynode.InnerText=maxzoom_primary.ToString();
		confignode.AppendChild(maxzoomprimarynode);
		XmlElement minzoomprimarynode=xmlDoc.CreateElement("minzoom_primary");
		minzoomprimarynode.InnerText=minzoom_primary.ToString();
		confignode.AppendChild(minzoomprimarynode);
		XmlElement maxzoomorbitnode=xmlDoc.CreateElement("maxzoom_orbit");
		maxzoomorbitnode.InnerText=maxzoom_orbit.ToString();
		confignode.AppendChild(maxzoomorbitnode);
		XmlElement minzoomorbitnode=xmlDoc.CreateElement("minzoom_orbit");
		minzoomorbitnode.InnerText=minzoom_orbit.ToString();
		confignode.AppendChild(minzoomorbitnode);
		XmlElement camera_distance=xmlDoc.CreateElement("camera_distance");
		// Both distances are written from MouseOrbit's statics even when the camera has no
		// MouseOrbit, although Load only reads them back when it has one.
		camera_distance.InnerText=MouseOrbit.distance.ToString();
		confignode.AppendChild(camera_distance);
		XmlElement camera_distance2=xmlDoc.CreateElement("camera_distance2");
		camera_distance2.InnerText=MouseOrbit.distance2.ToString();
		confignode.AppendChild(camera_distance2);
		confignode.AppendChild(orbitcenter.Save(xmlDoc,"orbitcenter"));
		confignode.AppendChild(railpos0.Save(xmlDoc,"railpos0"));
		
		confignode.AppendChild(railpos1.Save(xmlDoc,"railpos1"));
		XmlElement forwarddirectionnode=xmlDoc.CreateElement("fixed_camera_direction_forward");
		// Enum ToString writes the member name, which is the form Enum.Parse in Load expects.
		forwarddirectionnode.InnerText=fixed_camera_direction_forward.ToString();
		confignode.AppendChild(forwarddirectionnode);
		XmlElement updirectionnode=xmlDoc.CreateElement("fixed_camera_direction_up");
		updirectionnode.InnerText=fixed_camera_direction_up.ToString();
		confignode.AppendChild(updirectionnode);
		return confignode;
	}
}
