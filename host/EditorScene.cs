// The host's EditorScene: MainScene's objects with the in-game editor.
using System;
using UnityEngine;

public static partial class Scenes
{
	static void EditorScene()
	{
		LevelScene(true);
		GameObject voxelobj = GameObject.Find("Voxel"), cam = GameObject.Find("Main Camera");
		voxelobj.AddComponent<InGameEditor>();
		voxelobj.AddComponent<EditorGoalVerifier>();
		// the Play button rides with the camera, at the bottom right of the screen (about 845,185)
		GameObject play = Obj("Play", cam, typeof(SphereCollider), typeof(MeshRenderer), typeof(ButtonSphere));
		play.transform.localPosition = new Vector3(2.5f, -1.5f, 5);
		play.renderer.sharedMaterial = Mat("Play");
		play.GetComponent<ButtonSphere>().target = voxelobj;
		Obj("EscToLeaveEditor", null, typeof(EscToLeaveEditor));
		Obj("CustomCursor", null, typeof(CustomCursor)).GetComponent<CustomCursor>().c = cam.GetComponent<Camera>();
	}
}
