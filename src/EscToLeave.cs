/*
 * Sends the player back one scene on Escape, or on the Action button when AllowSpace is set,
 * unless the orb camera is zooming in or out: level select returns to Universe and any other scene
 * goes to the title scene.
 */
using UnityEngine;

public class EscToLeave: MonoBehaviour
{
    public bool AllowSpace = false;
    public bool playblip = false;

    // Use this for initialization
    void Start()
    {
    }

    // Update is called once per frame
    void Update()
    {
        // && binds tighter than ||, so Escape always triggers, while Action counts only when
        // AllowSpace is true.
        if(AllowSpace && Input.GetButtonDown("Action") || Input.GetKeyDown(KeyCode.Escape))
        {
            if(!OrbManager.ZoomingIn && !OrbManager.ZoomingOut)
            {
                SoundEffectManager.Play(SoundEffectManager.Sample.syncsmall);
                FadeAndLoadLevel.Capture();
                iTween.Stop();
                switch(Application.loadedLevelName)
                {
                case "Universe_LevelSelect":
                    Application.LoadLevelAsync("Universe");
                    break;
                default:
                case "Universe":
                    Application.LoadLevelAsync("TitleScene");
                    break;
                }    
            }
        }
    }
}
