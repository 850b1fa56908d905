/*
 * Hides the system cursor. Each frame this object moves to where a ray through the mouse hits a
 * collider, 5 units out along the surface normal, and stays put when nothing is hit. OnDestroy
 * shows the cursor again.
 */
using UnityEngine;

public class CustomCursor : MonoBehaviour {

    public Camera c;

	// Use this for initialization
	void Start () {
        Screen.showCursor = false;
	}
	
	// Update is called once per frame
	void Update () {
        Vector3 pos = Input.mousePosition;
        Ray r = c.ScreenPointToRay(pos);

        RaycastHit rh;
        bool hit = Physics.Raycast(r, out rh);

        if (hit)
        {
            transform.position = rh.point + rh.normal * 5f;
        }
	}

    void OnDestroy()
    {
        Screen.showCursor = true;
    }
}
