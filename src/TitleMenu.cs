/*
 * Main title menu whose options map by index to Continue, New Game, Options, Credits and Quit.
 * With no saved game, Awake destroys the Continue entry and navigation steps around index 0, and
 * New Game then starts play without the confirmation scene. Options hands input to
 * TitleOptionsMenu by swapping which object is active. The static loading flag blocks input once a
 * load or quit has begun.
 */
using UnityEngine;

public class TitleMenu : MonoBehaviour {
    int selected = -1;

	public GameObject[] options;

	private bool cancontinue;

	public TitleOptionsMenu optionsobject;

	public static bool loading = false;

    public Material skybox;

    public Color SelectedColor;
    public Color DeselectedColor;
    
    void Awake() {
        loading = false;

        selected = -1;
        // The save marker decides whether index 0 exists; when it is absent options[0] is null, so
        // selected must never become 0.
        if (PlayerPrefs.HasKey("hassavegame"))
        {
            cancontinue = true;
            Select(0);
        }
        else
        {
            cancontinue = false;
            DestroyImmediate(options[0]);
            options[0] = null;
            Select(1);
        }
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
            // Skips the removed entry: with five options and no save, Down from 4 gives (4+1)%5 =
            // 0, which becomes 1.
            if (newsel == 0 && !cancontinue)
            {
                newsel = 1;
            }
			Select(newsel);
		}

	    if (Input.GetButtonDown("Up")) 
        {
            SoundEffectManager.Play(SoundEffectManager.Sample.syncsmall);
			int newsel = (selected-1 + options.Length) % (options.Length);
            // Up from 1 with five options gives 0, which is replaced by the last index, 4.
            if (newsel == 0 && !cancontinue)
            {
                newsel = options.Length - 1;
            }
			Select(newsel);
		}

	    if (Input.GetButtonDown("Action")) 
        {
	        switch (selected)
	        {
				case 0 :
					Continue();
		            break;
				case 1 :
                    // With a save, this row opens the confirmation scene; without one it loads the
                    // Universe directly through Continue.
                    if (cancontinue)
                    {
					    NewGame();
                    } else {
                        Continue();
                    }
					break;
				case 2 :
					Options();
		            break;
                case 3:
                    Credits();
                    break;
                case 4:
					Quit();
                    break;
	        }
	    }
    }

	void NewGame() 
    {
        SoundEffectManager.Play(SoundEffectManager.Sample.overblip);

        loading = true;

		FadeAndLoadLevel.Capture();
		Application.LoadLevelAsync("TitleScene_NewGameConfirm");
	}

	void Continue() 
    {
        SoundEffectManager.Play(SoundEffectManager.Sample.confirm);

        loading = true;

        FadeAndLoadLevel.Capture();

        OrbManager.ZoomingOut = false;
		iTween.Stop();
		Application.LoadLevelAsync("Universe");
	}

	void Options() 
    {
        SoundEffectManager.Play(SoundEffectManager.Sample.syncbig);

		// Deactivating this object stops its Update, so only the options menu reads input until it
		// reactivates this one.
		gameObject.SetActiveRecursively(false);
		optionsobject.gameObject.SetActiveRecursively(true);
	}

	void Credits()
    {
        SoundEffectManager.Play(SoundEffectManager.Sample.confirm);

		loading = true;

		FadeAndLoadLevel.Capture();
		Application.LoadLevelAsync("Credit");
	}

	void Quit() {
        SoundEffectManager.Play(SoundEffectManager.Sample.confirm);
        loading = true;

        GameObject fadeplane = GameObject.Find("FadePlane");
		iTween.ColorTo(fadeplane, iTween.Hash("a", 1, "time", 3, "oncompletetarget", gameObject, "oncomplete", "DoQuit"));

        GameObject[] texts = GameObject.FindGameObjectsWithTag("text");
        foreach (GameObject go in texts)
        {
            iTween.FadeTo(go, 0f, 1f);
        }
	}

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
