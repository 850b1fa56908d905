/*
 * Level and world completion callbacks that leave the level, the editor, or go on to the Universe
 * scene.
 */
using UnityEngine;

public class LevelComplete_InGame : MonoBehaviour {

	private Voxel voxel;
	
	
	public void LevelCompletedCallback() {
		if (Voxel.IsInGameEditor()) {
			EscToLeaveEditor.QuitEditor();
		} else {
			EscToLeaveLevel.QuitLevel();
		}
	}
	
	/// <summary>
	/// Completing a world skips the level-select zoom and loads the Universe scene.
	/// </summary>
	public void WorldCompletedCallback() {
		FadeAndLoadLevel.Capture();
		Application.LoadLevelAsync("Universe");
	}
}
