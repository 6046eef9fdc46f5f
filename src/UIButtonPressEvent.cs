/*
 * Forwards an NGUI press-down to the target as messageName with this GameObject; a release is
 * ignored, and nothing is sent when there is no target.
 */
using UnityEngine;

[AddComponentMenu("NGUI/UI/Button Press Event")]
public class UIButtonPressEvent : MonoBehaviour
{
	public GameObject sendMessageTargetObject;
	public string messageName;
	
	
	
	void OnPress(bool isPressed)
	{
		if (isPressed && sendMessageTargetObject)
		{
			sendMessageTargetObject.SendMessage(messageName, gameObject);
		}
	}
}
