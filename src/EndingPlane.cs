using UnityEngine;
using System.Collections;

public class EndingPlane : MonoBehaviour {
	// Use this for initialization
	void Start () {
		StartCoroutine(Corot());
	}

	IEnumerator Corot() 
	{
		yield return new WaitForSeconds (5);
		GetComponent<Animation>().Play();
		yield return null;
	}

	public void BackToTitle()
	{
		FadeAndLoadLevel.Capture ();
		Application.LoadLevelAsync("TitleScene");
	}

	// Update is called once per frame
	void Update () {
	
	}
}
