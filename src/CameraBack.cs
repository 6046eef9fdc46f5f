/*
 * Shifts the camera's local X position and pitch in proportion to how far the screen aspect
 * differs from a target resolution, and restores the original pose when disabled.
 */
using UnityEngine;
using System.Collections;

public class CameraBack : MonoBehaviour
{
	private Vector3 backupPosition;

	private Vector3 backupRotation;

	public Vector2 wantResolution = new Vector2 (1280, 720);

	public float unitPositionX = 400;

	public float unitRotationX = -8;

	void OnEnable ()
	{
		backupPosition = transform.localPosition;

		backupRotation = transform.localEulerAngles;

		StartCoroutine (Setup_co ());
	}

	void OnDisable ()
	{
		transform.localPosition = backupPosition;

		transform.localEulerAngles = backupRotation;
	}

	IEnumerator Setup_co ()
	{
		yield return new WaitForEndOfFrame ();

		float wantAspect = wantResolution.x / wantResolution.y;

		float currentAspect = (float)Screen.width / (float)Screen.height;

		// For a 1280x720 target on a 4:3 screen, 1 - 1.333/1.778 = 0.25, so x moves +100 and pitch
		// changes by -2 degrees; a wider screen gives a negative value.
		float changeScale = 1f - currentAspect / wantAspect;

		Vector3 position = backupPosition;

		position.x += unitPositionX * changeScale;

		transform.localPosition = position;


		Vector3 rotation = backupRotation;

		rotation.x += unitRotationX * changeScale;

		transform.localEulerAngles = rotation;
	}
}
