/*
 * Awake, Start and Update are all empty, so attaching this component changes no behaviour.
 */
using UnityEngine;

public class DemoOnly : MonoBehaviour {

	void Awake () 
    {
    }
	
	void Start () {
	
	}

	void Update () {
	
	}
}
