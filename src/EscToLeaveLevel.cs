/*
 * Lets Escape leave the current level, or the editor when running in it. QuitLevel first stops an
 * editor playtest if one is running; otherwise it saves the recording, captures the screen, sets
 * OrbManager to zoom out from the current camera pose, mutes music and loads the level-select
 * scene asynchronously.
 */
using UnityEngine;
using Utility;

public class EscToLeaveLevel : MonoBehaviour {

	// Use this for initialization
	void Start () {
	}
	
	// Update is called once per frame
	void Update () {
		if (Input.GetKeyDown(KeyCode.Escape)) {
			if (Voxel.IsInGameEditor()) {
				EscToLeaveEditor.QuitEditor();
			} else {
				QuitLevel();
			}
		}
	}

	public static void QuitLevel() {

		Voxel voxel = GameObject.Find("Voxel").GetComponent<Voxel>();
		
		if (Voxel.IsInGameEditor()) {
			InGameEditor editor = voxel.GetComponent<InGameEditor>();
			// During an editor playtest, quitting only stops play and stays in the level.
			if (editor.isplaying) {
				editor.StopPlay();
				return;
			}
		}
		
		voxel.levelloader.SaveRecording();
		
		FadeAndLoadLevel.Capture();

		Camera maincamera = Camera.mainCamera;
		OrbManager.ZoomingOut = true;
		OrbManager.ZoomingIn = false;
		OrbManager.ZoomingFromPos = maincamera.transform.position;
		OrbManager.ZoomingFromRot = maincamera.transform.rotation;
		// The zoom-out target is the current level's full name, so the level select opens on it.
		OrbManager.ZoomingOutName = OrbManager.GetTargetLevelFullName(); //keep returning to world/level select
		
		RandomTrack.Mute();

		iTween.Stop();
		Application.LoadLevelAsync("Universe_LevelSelect");
	}
}
