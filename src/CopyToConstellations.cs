/*
 * Runs iterations rounds one second apart. Each round places a new copy of tocopy under every
 * child of constellations at local origin and unit scale, so three children and the default 3
 * rounds give nine copies.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class CopyToConstellations : MonoBehaviour {

    public GameObject constellations;
    public GameObject tocopy;

    public int iterations = 3;

	// Use this for initialization
	void Start () 
    {
        StartCoroutine(CopyConstellations());
	}

    IEnumerator CopyConstellations()
    {
        for(int i = 0; i < iterations; i++){
        
        for (int j = 0; j < constellations.transform.GetChildCount(); j++)
        {
            Transform newparent = constellations.transform.GetChild(j);

            GameObject copy = (GameObject) Instantiate(tocopy);

            copy.transform.parent = newparent;

            copy.transform.localScale = new Vector3(1f, 1f, 1f);
            copy.transform.localPosition = Vector3.zero;

            
        }
        // The wait also follows the last round, so the coroutine ends one second after the final
        // copies.
        yield return new WaitForSeconds(1);
        }
    }
	
	// Update is called once per frame
	void Update () {
	
	}
}
