/*
 * After a 1.5 second lockout, Escape (or Action when AllowSpace is set) plays a sound and captures
 * a fade. It then loads Universe from the level-select scene, or the title scene from any other
 * scene.
 */
using UnityEngine;

public class EscToLeaveEnding : MonoBehaviour
{
	public bool AllowSpace = false;
	public bool playblip = true;

	// Use this for initialization
	void Start ()
	{
	}
	
	// Update is called once per frame
	float time = 0;
	void Update ()
	{
		time += Time.deltaTime;
		if (time < 1.5f) return;

		if ((AllowSpace && Input.GetButtonDown ("Action")) || (Input.GetKeyDown (KeyCode.Escape) )) {
			SoundEffectManager.Play (SoundEffectManager.Sample.syncsmall);
			FadeAndLoadLevel.Capture ();
			iTween.Stop();
			switch (Application.loadedLevelName)
			{
			case "Universe_LevelSelect":
				Application.LoadLevelAsync ("Universe");
				break;
			default:
				Application.LoadLevelAsync ("TitleScene");
				break;
			}
		}
	}
}
