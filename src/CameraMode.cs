using UnityEngine;
using System;
using System.Xml;
using Utility;
[Serializable]
public class CameraConfig
{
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
	private CameraMode _cameramode=CameraMode.Editor;
	public Vector3 orbitcenter=Vector3.zero;
	public Vector3 railpos0=Vector3.zero;
	public Vector3 railpos1=Vector3.one;
	public float minzoom_primary=1f;
	public float maxzoom_primary=10f;	
	public float minzoom_orbit=1f;
	public float maxzoom_orbit=10f;
	public Triple.Direction fixed_camera_direction_forward=Triple.Direction.North;
	public Triple.Direction fixed_camera_direction_up;
	public CameraMode cameramode
	{
		get{return _cameramode;}
		set
		{
			_cameramode=value;
			var mouseorbit=Camera.mainCamera.GetComponent<MouseOrbit>();
			if(mouseorbit)
			{
				if(_cameramode==CameraMode.Editor)
					mouseorbit.activate();
				else mouseorbit.deactivate(false);
				
			}
		}
	}
	public static CameraConfig Load(XmlElement node,bool setcameraposition)
	{
		var cameramode=new CameraConfig();
		cameramode.cameramode=(CameraMode)System.Enum.Parse(
			typeof(CameraMode),node.GetInnerText("camera_mode"));
		cameramode.fixposition=bool.Parse(node.GetInnerText("fixposition"));
		cameramode.fixrotation=bool.Parse(node.GetInnerText("fixrotation"));
		cameramode.fixzoom=bool.Parse(node.GetInnerText("fixzoom"));
		var camera=Camera.mainCamera;
		var nodes=node.GetElementsByTagName("camera_position");
		cameramode.initcamerapos=((XmlElement)nodes[0]).LoadVect();
		var nodes2=node.GetElementsByTagName("camera_rotation");
		cameramode.initcamerarot=((XmlElement)nodes2[0]).LoadQuat();
		var minzoomprimarynodes=node.GetElementsByTagName("minzoom_primary");
		if(minzoomprimarynodes.Count>0)
			cameramode.minzoom_primary=float.Parse(minzoomprimarynodes[0].InnerText);
		else cameramode.minzoom_primary=1f;
		var maxzoomprimarynodes=node.GetElementsByTagName("maxzoom_primary");
		if(maxzoomprimarynodes.Count>0)
			cameramode.maxzoom_primary=float.Parse(maxzoomprimarynodes[0].InnerText);
		else cameramode.maxzoom_primary=10f;
		var minzoomorbitnodes=node.GetElementsByTagName("minzoom_orbit");
		if(minzoomorbitnodes.Count>0)
			cameramode.minzoom_orbit=float.Parse(minzoomorbitnodes[0].InnerText);
		else cameramode.minzoom_orbit=1;
		var maxzoomorbitnodes=node.GetElementsByTagName("maxzoom_orbit");
		if(maxzoomorbitnodes.Count>0)
			cameramode.maxzoom_orbit=float.Parse(maxzoomorbitnodes[0].InnerText);
		else cameramode.maxzoom_orbit=10;
		var mouseorbit=camera.GetComponent<MouseOrbit>();
		if(mouseorbit)
		{
			if(setcameraposition)
			{
				camera.transform.position=cameramode.initcamerapos;
				camera.transform.rotation=cameramode.initcamerarot;
			}
			mouseorbit.SetRotation(camera.transform.rotation);
			MouseOrbit.distance=float.Parse(node.GetInnerText("camera_distance"));
			if(node.HasInnerText("camera_distance2"))
				MouseOrbit.distance2=float.Parse(node.GetInnerText("camera_distance2"));
			else MouseOrbit.distance2=MouseOrbit.distance;
		}
		var nodes6=node.GetElementsByTagName("orbitcenter");
		cameramode.orbitcenter=((XmlElement)nodes6[0]).LoadVect();
		var nodes7=node.GetElementsByTagName("railpos0");
		cameramode.railpos0=((XmlElement)nodes7[0]).LoadVect();
		var nodes8=node.GetElementsByTagName("railpos1");
		cameramode.railpos1=((XmlElement)nodes8[0]).LoadVect();
		
		cameramode.fixed_camera_direction_forward=(Triple.Direction)System.Enum.Parse(
			typeof(Triple.Direction),node.GetInnerText( "fixed_camera_direction_forward" ));
		cameramode.fixed_camera_direction_up=(Triple.Direction)System.Enum.Parse(
			typeof(Triple.Direction),node.GetInnerText( "fixed_camera_direction_up" ));
		return cameramode;
	}
	public XmlElement Save(XmlDocument xmlDoc)
	{
		var cameramodenode=xmlDoc.CreateElement(this.GetType().Name);
		var camera_mode_node=xmlDoc.CreateElement("camera_mode");
		camera_mode_node.InnerText=EnumStrings<CameraMode>.GetString((int)cameramode);
		cameramodenode.AppendChild(camera_mode_node);
		var camera1=xmlDoc.CreateElement("fixposition");
		camera1.InnerText=fixposition.ToString();
		cameramodenode.AppendChild(camera1);
		var camera2=xmlDoc.CreateElement("fixrotation");
		camera2.InnerText=fixrotation.ToString();
		cameramodenode.AppendChild(camera2);
		var camera3=xmlDoc.CreateElement("fixzoom");
		camera3.InnerText=fixzoom.ToString();
		cameramodenode.AppendChild(camera3);
		cameramodenode.AppendChild(initcamerapos.Save(xmlDoc,"camera_position"));
		cameramodenode.AppendChild(initcamerarot.Save(xmlDoc,"camera_rotation"));
		XmlElement elem5=xmlDoc.CreateElement("maxzoom_primary");
		elem5.InnerText=maxzoom_primary.ToString();
		cameramodenode.AppendChild(elem5);
		XmlElement elem6=xmlDoc.CreateElement("minzoom_primary");
		elem6.InnerText=minzoom_primary.ToString();
		cameramodenode.AppendChild(elem6);
		XmlElement elem7=xmlDoc.CreateElement("maxzoom_orbit");
		elem7.InnerText=maxzoom_orbit.ToString();
		cameramodenode.AppendChild(elem7);
		XmlElement elem8=xmlDoc.CreateElement("minzoom_orbit");
		elem8.InnerText=minzoom_orbit.ToString();
		cameramodenode.AppendChild(elem8);
		XmlElement camera_distance=xmlDoc.CreateElement("camera_distance");
		camera_distance.InnerText=MouseOrbit.distance.ToString();
		cameramodenode.AppendChild(camera_distance);
		XmlElement camera_distance2=xmlDoc.CreateElement("camera_distance2");
		camera_distance2.InnerText=MouseOrbit.distance2.ToString();
		cameramodenode.AppendChild(camera_distance2);
		cameramodenode.AppendChild(orbitcenter.Save(xmlDoc,"orbitcenter"));
		cameramodenode.AppendChild(railpos0.Save(xmlDoc,"railpos0"));
		
		cameramodenode.AppendChild(railpos1.Save(xmlDoc,"railpos1"));
		XmlElement rotation3=xmlDoc.CreateElement("fixed_camera_direction_forward");
		rotation3.InnerText=fixed_camera_direction_forward.ToString();
		cameramodenode.AppendChild(rotation3);
		XmlElement rotation4=xmlDoc.CreateElement("fixed_camera_direction_up");
		rotation4.InnerText=fixed_camera_direction_up.ToString();
		cameramodenode.AppendChild(rotation4);
		return cameramodenode;
	}
}
