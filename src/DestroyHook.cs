/*
 * Public method that destroys the GameObject it sits on; Unity removes the object at the end of
 * the current frame.
 */
using UnityEngine;

public class DestroyHook : MonoBehaviour {

    public void DestroyObject() {
        Destroy(gameObject);
    }
}
