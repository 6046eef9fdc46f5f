/*
 * Turns a mouse release over this object's collider into a SendMessage to a target, unless the
 * pointer is over NGUI UI or there is no main camera. Update compares the button state with the
 * previous frame and raycasts on release. On a hit it plays a touch sound and sends messageName.
 */
using UnityEngine;

[AddComponentMenu("NGUI/UI/Button Click Event")]
public class UIButtonClickEvent : MonoBehaviour
{
	public GameObject sendMessageTargetObject;
	public string messageName = "OnClicked";

	public GameObject linkedObject;
	public string parameter;

	
	bool bPressed;

	void OnClickButton()
	{
		if ( sendMessageTargetObject )
		{
			// An empty parameter sends a GameObject (the linked object or this one); otherwise the
			// string is sent. The receiver must accept whichever type is sent.
			if ( string.IsNullOrEmpty(parameter) )
				sendMessageTargetObject.SendMessage(messageName, linkedObject ? linkedObject : gameObject);
			else
				sendMessageTargetObject.SendMessage(messageName, parameter);
		}
	}

	void Update()
	{
		if ( UICamera.isOverUI ) return;
		if ( Camera.main == null ) return;

		bool bPress = Input.GetMouseButton(0);
		// Fires only on the release frame, and only if the first thing the ray hits is this
		// object's collider.
		if ( bPressed && !bPress )
		{
			Ray ray = Camera.main.ScreenPointToRay( Input.mousePosition );
			RaycastHit hit;
			if ( Physics.Raycast( ray, out hit ) && hit.collider.gameObject == gameObject )
			{
				UISoundManager.Instance ().PlaySound ( UISoundManager.UISOUNDKEY.UI_BtTouch, Vector3.zero, 1.0f );
				OnClickButton ();
			}
		}
		bPressed = bPress;
	}
}
