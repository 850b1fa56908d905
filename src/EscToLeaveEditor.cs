/*
 * Escape, or a direct call to QuitEditor, captures the screen for a fade and sets OrbManager's
 * static state to zoom out from the current level. It then stops all tweens and loads the
 * level-select scene.
 */
using UnityEngine;

public class EscToLeaveEditor : MonoBehaviour {
	// Use this for initialization
	void Start () {
	
	}
	
	// Update is called once per frame
	void Update () {
		if(Input.GetKeyDown(KeyCode.Escape))
		{
			QuitEditor();
		}
	}
	
	public static void QuitEditor()
	{
		FadeAndLoadLevel.Capture ();
		OrbManager.ZoomingOut = true;
		OrbManager.ZoomingIn = false;
		OrbManager.ZoomingFromPos = Vector3.zero;
		OrbManager.ZoomingFromRot = Quaternion.identity;
		OrbManager.ZoomingOutName = OrbManager.GetTargetLevelFullName();
		iTween.Stop();
		Application.LoadLevelAsync ("Universe_LevelSelect");
	}
}
