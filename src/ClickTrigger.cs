/*
 * Turns left mouse presses into OnPress and OnClick messages for the collider under the cursor. It
 * only does this while no NGUI widget other than the UI Root is hovered. The collider hit on
 * button down is kept until release, and OnClick needs the release ray to hit that same collider.
 */
using UnityEngine;

public class ClickTrigger : MonoBehaviour {

	
	private Collider hitCollider;

	// Use this for initialization
	void Start ()
	{
	
	}
	
	// Update is called once per frame
	void Update () {


        
		//GUIの上にカーソルがなかったら
		if (UICamera.hoveredObject == null || UICamera.hoveredObject.name.IndexOf("UI Root") != -1)
		{
			if (Input.GetMouseButtonDown(0)) {
				// Cleared first so that a miss leaves no collider from an earlier press.
				hitCollider = null;
				Ray ray = camera.ScreenPointToRay (Input.mousePosition);
				RaycastHit hit;
				if (Physics.Raycast (ray, out hit)) {
					hitCollider = hit.collider;
				}
				if (hitCollider) {
					hitCollider.gameObject.SendMessage ("OnPress", true, SendMessageOptions.DontRequireReceiver);
				}
			} else if (Input.GetMouseButtonUp (0)) {
				if (hitCollider) {
					hitCollider.gameObject.SendMessage ("OnPress", false, SendMessageOptions.DontRequireReceiver);
				}
				Ray ray = camera.ScreenPointToRay (Input.mousePosition);
				RaycastHit hit;
				if (Physics.Raycast (ray, out hit)) {
					if (hit.collider == hitCollider) {
						hit.collider.gameObject.SendMessage ("OnClick", SendMessageOptions.DontRequireReceiver);
					}
				}
			}
		}
	}
}
