/*
 * Unparents its object at Start so it stops moving with its parent.
 */
using UnityEngine;

public class ObjectDetach : MonoBehaviour {

	void Start ()
	{
		transform.parent = null;
	}
	
	void Update ()
	{
	
	}
}
