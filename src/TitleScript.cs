/*
 * Title screen input: R calls ResetSaveData, U calls UnlockAll, and Action plays a sound, captures
 * the fade and loads the Universe scene asynchronously. The private loading flag ignores every
 * later key once that load starts.
 */
using UnityEngine;

public class TitleScript : MonoBehaviour {
	private bool loading = false;

	// Use this for initialization
	void Start () {
	
	}
	
	// Update is called once per frame
	void Update () 
	{
		if (loading)
		{
			return;
		}

        if (Input.GetKeyDown(KeyCode.R))
        {
            LevelAccessManager.ResetSaveData();
        }
		
        if (Input.GetKeyDown(KeyCode.U))
        {
            LevelAccessManager.UnlockAll();
        }
		
		if (Input.GetButtonDown("Action")) 
            {
				SoundEffectManager.Play(SoundEffectManager.Sample.confirm);

				loading = true;
				
                FadeAndLoadLevel.Capture();

                OrbManager.ZoomingOut = false;
				iTween.Stop();
				Application.LoadLevelAsync("Universe");
			}
	}
}
