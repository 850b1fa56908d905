/*
 * Hides the system cursor at start in builds only, leaving it visible in the editor.
 */
using UnityEngine;

public class HideCursor : MonoBehaviour {

	// Use this for initialization
	void Start () {
        if (!Application.isEditor)
        { 
            Screen.showCursor = false;
        }
	}
}
