/*
 * Toggles its object on or off depending on the main camera's view direction. It registers with
 * that camera on Start, and UpdateVisibility recomputes the state whenever it is called.
 */
using UnityEngine;

public class HideObject : MonoBehaviour
{
	public bool UseWorldDirection = true;
	
	void Start ()
	{
		Camera cam = Camera.main;
		if ( cam )
			cam.SendMessage( "RegisterHideObject", this, SendMessageOptions.DontRequireReceiver );
	}
	
	public void UpdateVisibility()
	{
		Vector3 testDir = transform.forward;
		// In world mode, the test direction points from the object toward the origin. At the
		// origin, normalized gives a zero vector, the dot product is 0 and the object shows.
		if (UseWorldDirection)
			testDir = -(transform.position.normalized);
  
		Camera cam = Camera.main;
		if ( cam )
		{
			// Check the dot product of the view direction and the forward vector
			bool show = Vector3.Dot( cam.transform.forward, -testDir ) >= 0.000f;
			// Shown when the camera looks within 90 degrees of -testDir. For example, an object at
			// (0,0,10) with camera forward (0,0,1) gives a dot product of 1, so it shows.
			// SetActive is called only on a change.
			if ( gameObject.activeSelf != show )
				gameObject.SetActive( show );
		}
	}
}
