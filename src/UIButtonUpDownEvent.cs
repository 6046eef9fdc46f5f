/*
 * Sends downMessageName on press and upMessageName on release, passing this GameObject;
 * sendMessageTargetObject must be set.
 */
using UnityEngine;

[AddComponentMenu("NGUI/UI/Button UpDown Event")]
public class UIButtonUpDownEvent : MonoBehaviour
{
	public GameObject sendMessageTargetObject;
	public string downMessageName;
	public string upMessageName;
	
	
	
	void OnPress(bool isPressed)
	{
		if (isPressed)
		{
			sendMessageTargetObject.SendMessage(downMessageName, gameObject);
		}
		else
		{
			sendMessageTargetObject.SendMessage(upMessageName, gameObject);
		}
	}
}
