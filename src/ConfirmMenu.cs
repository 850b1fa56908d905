/*
 * Two-option confirmation menu: Up and Down move a highlight with wrap-around, and Action either
 * wipes save data and loads the Universe scene or returns to TitleScene. The static loading flag
 * blocks all input once the Universe load begins.
 */
using UnityEngine;
using System;

public class ConfirmMenu : MonoBehaviour {
    int selected = -1;

    public GameObject[] options;

    public TitleOptionsMenu optionsobject;

    /// <summary>
    /// Static, so every instance shares it; Awake clears it so a freshly loaded menu accepts input
    /// again.
    /// </summary>
    public static bool loading = false;

    public Color SelectedColor;
    public Color DeselectedColor;
    
    void Awake() {
        loading = false;

        selected = -1;
	    Select(0);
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
			// Adding options.Length keeps the value non-negative: from 0 with two options,
			// (0-1+2)%2 gives 1.
			int newsel = (selected-1 + options.Length) % (options.Length);
			Select(newsel);
		}

	    if (Input.GetButtonDown("Action")) {
	        switch (selected)
	        {
	            case 0 :
                    SoundEffectManager.Play(SoundEffectManager.Sample.syncbig);
                    NewGame();
					break;
	            case 1 :
                    SoundEffectManager.Play(SoundEffectManager.Sample.syncbig);
                    iTween.Stop();
	                Application.LoadLevelAsync("TitleScene");
	                FadeAndLoadLevel.skip = true;
	                break;
	        }
	    }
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


    /// <summary>
    /// Awake sets selected to -1 first, so the first call only highlights; later calls snap the old
    /// option to DeselectedColor before the new one tweens to SelectedColor.
    /// </summary>
    void Select(int index) {

		if (selected >= 0)
		{
			iTween.Stop(options[selected]);
			options[selected].renderer.material.color = DeselectedColor;

            iTween.ColorTo(options[selected], DeselectedColor, 0.25f);
		}
		
		selected = index;
		iTween.Stop(options[selected]);
		iTween.ColorTo(options[selected], SelectedColor, 0.25f);
	}
}
