/*
 * On Start, iTween fades this object from alpha 0 up to its current alpha over time seconds, 4 by
 * default.
 */
using UnityEngine;

public class FadeIn : MonoBehaviour {

    public float time = 4;

	// Use this for initialization
	void Start () {
        iTween.FadeFrom(gameObject, 0, time);
	}
}
