/*
 * Attaches a free string and an object reference to a GameObject.
 */
using UnityEngine;

public class MetaData : MonoBehaviour {

	public string str;
	public Object obj;

	public MetaData() {}
}
