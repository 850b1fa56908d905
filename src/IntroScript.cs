/*
 * Outside the editor, turns off running in the background. Loads stored position and colour data,
 * fades the Text object to black, and after five seconds loads the title scene with a fade.
 */
using UnityEngine;
using System.Collections;

public class IntroScript : MonoBehaviour {
	
	public void Start () {
		if(!Application.isEditor) Application.runInBackground = false;
		PosRotDatabase.Load();
		ColorProfileManager.Load();
		StartCoroutine(Corot());
		iTween.ColorTo(GameObject.Find("Text"), Color.black, 5f);
	}
	
	IEnumerator Corot() 
	{
		yield return new WaitForSeconds (5);
		FadeAndLoadLevel.Capture ();
		iTween.Stop();
		Application.LoadLevelAsync("TitleScene");
		yield break;
	}
}
