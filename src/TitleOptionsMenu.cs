/*
 * Options submenu shown in place of the title menu. Left and Right change music volume, sound
 * volume and movement speed on rows 0 to 2, and row 3 or Escape returns to the title menu. Each
 * change is saved to PlayerPrefs, applied to the audio or player code, and shown by rewriting the
 * row labels.
 */
using UnityEngine;

public class TitleOptionsMenu : MonoBehaviour {
    int selected = -1;

	public GameObject[] options;

	private bool cancontinue;

	public TitleMenu titlemenuobject;

	public static bool loading = false;

    public Color SelectedColor;
    public Color DeselectedColor;
    
    /// <summary>
    /// The field starts at -1, so this first Select only highlights row 0; refreshlabels then fills
    /// the labels from saved values.
    /// </summary>
    void Awake() {
        loading = false;

		Select(0);
		refreshlabels();
    }

	void Update () {
        if (loading)
        {
            return;
        }

	    if (Input.GetButtonDown("Down")) 
        {
            SoundEffectManager.Play(SoundEffectManager.Sample.syncsmall);
			int newsel = (selected+1) % (options.Length);
			Select(newsel);
		}

	    if (Input.GetButtonDown("Up")) 
        {
            SoundEffectManager.Play(SoundEffectManager.Sample.syncsmall);
			int newsel = (selected-1 + options.Length) % (options.Length);
			Select(newsel);
		}

	    // && binds tighter than ||, so this fires for Action on row 3 or for Escape on any row;
	    // the return skips the Left/Right handling once the menu has hidden itself.
	    if (Input.GetButtonDown("Action") && selected == 3 || Input.GetKeyDown(KeyCode.Escape)) 
        {
            SoundEffectManager.Play(SoundEffectManager.Sample.syncsmall);
			titlemenuobject.gameObject.SetActiveRecursively(true);
			gameObject.SetActiveRecursively(false);
			return;
		}

		int dir = 0;

		if (Input.GetButtonDown("Right"))
			dir = 1;
		// Checked after Right, so Left wins when both are pressed in the same frame.
		if (Input.GetButtonDown("Left"))
			dir = -1;

		if (dir != 0) {
			switch (selected)
			{
				case 0 : // music vol
					MusicDelta(dir);
	                SoundEffectManager.Play(SoundEffectManager.Sample.syncbig);
					break;
				case 1 : // sfx vol
					SfxDelta(dir);
	                SoundEffectManager.Play(SoundEffectManager.Sample.syncbig);
					break;
				case 2 : // movement speed
					MovementSpeedDelta();
	                SoundEffectManager.Play(SoundEffectManager.Sample.syncbig);
					break;
				case 3 : // return
					break;
			}
		}
    }

	void MusicDelta(int dir) {
		int num = PlayerPrefs.GetInt("musicvol", 5);
		// Volumes stay within 0 to 9 with a default of 5; at 9 a Right press leaves 9 but still
		// saves, refreshes and plays the sound.
		num = Mathf.Clamp(num + dir, 0, 9);

		PlayerPrefs.SetInt("musicvol", num);
		RandomTrack.UpdateVolume();
		refreshlabels();
	}
	void SfxDelta(int dir) {
		int num = PlayerPrefs.GetInt("sfxvol", 5);
		num = Mathf.Clamp(num + dir, 0, 9);
		
		PlayerPrefs.SetInt("sfxvol", num);
		SoundEffectManager.UpdateVolume();
		refreshlabels();
	}
	void MovementSpeedDelta() {
		int num = PlayerPrefs.GetInt("movementspeed", 1);
		// Toggles between 0 and 1 whichever direction was pressed; the default 1 shows as regular
		// and 0 as slowed.
		num =  (num + 1) % 2;

		PlayerPrefs.SetInt("movementspeed", num);
		Player.SetPlayerSpeed();
		refreshlabels();
	}

	/// <summary>
	/// Needs a TextMesh on each of the first three options; row 3 keeps its own label.
	/// </summary>
	void refreshlabels() {
		int vol = PlayerPrefs.GetInt("musicvol", 5);
		int sfx = PlayerPrefs.GetInt("sfxvol", 5);
		int speed = PlayerPrefs.GetInt("movementspeed", 1);
		
		options[0].GetComponent<TextMesh>().text = "music vol: " + vol;
		options[1].GetComponent<TextMesh>().text = "sfx vol: " + sfx;
		options[2].GetComponent<TextMesh>().text = "movement speed: " + (speed == 0 ? "slowed" : "regular") ;
	}

    void NewGame() {

        LevelAccessManager.ResetSaveData();

		Continue();
	}

	void Continue() {
        SoundEffectManager.Play(SoundEffectManager.Sample.confirm);

		loading = true;

        FadeAndLoadLevel.Capture();

        OrbManager.ZoomingOut = false;
		iTween.Stop();
		Application.LoadLevelAsync("Universe");
	}

	void Options() {

	}
	void Quit() {
		loading = true;

		GameObject fadeplane = GameObject.Find("FadePlane");
		iTween.ColorTo(fadeplane, iTween.Hash("a", 1, "time", 3, "oncompletetarget", gameObject, "oncomplete", "DoQuit"));
			
		GameObject[] texts = GameObject.FindGameObjectsWithTag("text");
		foreach (GameObject go in texts)
		{
			iTween.FadeTo(go, 0f, 1f);
		}
	}
	
	/// <summary>
	/// iTween calls this by name from the oncomplete set in Quit.
	/// </summary>
	void DoQuit()
	{
		Application.Quit();
	}

	void Select(int index) {

		if (selected >= 0)
		{
			iTween.Stop(options[selected]);
			options[selected].renderer.material.color = DeselectedColor;
		}
		
		selected = index;
		iTween.Stop(options[selected]);
		iTween.ColorTo(options[selected], SelectedColor, 0.1f);
	}
}
