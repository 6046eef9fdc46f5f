/*
 * Holds inspector references to eight positioned finger speech objects and a rounded box sprite,
 * with no logic of its own.
 */
using UnityEngine;

public class TutorialFingerContainerScript : MonoBehaviour
{
	public GameObject FingerSpeechUp;
	public GameObject FingerSpeechUpLeft;
	public GameObject FingerSpeechUpRight;

	public GameObject FingerSpeechMiddleLeft;
	public GameObject FingerSpeechMiddleRight;

	public GameObject FingerSpeechBottom;
	public GameObject FingerSpeechBottomLeft;
	public GameObject FingerSpeechBottomRight;

	public UISprite roundedBox;
}
