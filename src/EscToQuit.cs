/*
 * On Escape, sets TitleMenu.loading to block menu input and fades FadePlane to full alpha over
 * three seconds, then quits. Objects tagged text fade out over one second.
 */
using UnityEngine;

public class EscToQuit : MonoBehaviour {

	// Use this for initialization
	void Start () {
		
	}
	
	// Update is called once per frame
	void Update () 
    {
        if (Input.GetKeyDown(KeyCode.Escape))
        {
	        TitleMenu.loading = true;

            GameObject fadeplane = GameObject.Find("FadePlane");
			iTween.ColorTo(fadeplane, iTween.Hash("a", 1, "time", 3, "oncompletetarget", gameObject, "oncomplete", "DoQuit"));

            GameObject[] texts = GameObject.FindGameObjectsWithTag("text");
            foreach (GameObject go in texts)
            {
                iTween.FadeTo(go, 0f, 1f);
            }
        }
	}

    /// <summary>
    /// iTween calls this by name through oncomplete, so renaming it stops the quit.
    /// </summary>
    void DoQuit()
    {
        Application.Quit();
    }
}
