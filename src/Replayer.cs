/*
 * Empty internal MonoBehaviour; attaching it adds no behaviour or state.
 */
using UnityEngine;

internal class Replayer : MonoBehaviour {

}
