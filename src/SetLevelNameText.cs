/*
 * Copies the stored target level name into this TextMesh once, then removes itself.
 */
using UnityEngine;

public class SetLevelNameText : MonoBehaviour {

	// Use this for initialization
	void Start () {
		this.GetComponent<TextMesh>().text=PlayerPrefs.GetString("targetlevel",string.Empty);
		Object.Destroy(this);
	}
	
	
}
