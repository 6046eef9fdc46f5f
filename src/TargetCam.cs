/*
 * Orbits the camera around the world origin at its starting distance while the first touch moves
 * or the left mouse button is held, and turns the camera to face the origin after each move.
 */
using UnityEngine;

public class TargetCam : MonoBehaviour
{
	private float rotationX=0.0f, rotationY=0.0f;
	private Vector3 initialPos;
	public	float	cameraSensitivity = 90;
	
	void Start ()
	{
		initialPos = transform.position;
	}
	void Update ()
	{
		bool rotated = false;
		if (0 < Input.touchCount)
		{
			Touch touch = Input.GetTouch(0);
			if (touch.phase == TouchPhase.Moved)
			{
				// Touch drags add raw pixel deltas, while mouse input is scaled by
				// cameraSensitivity.
				rotationX += touch.deltaPosition.x;
				rotationY += touch.deltaPosition.y;
				rotated = true;
			}
		}
		else if (Input.GetMouseButton(0))
		{
			rotationX += Input.GetAxis("Mouse X") * cameraSensitivity;
			rotationY += Input.GetAxis("Mouse Y") * cameraSensitivity;
			rotated = true;
		}
		if (rotated)
		{
			// The clamped value is stored, so pitch stays between -70 and 0 degrees and further
			// drags past a limit have no effect.
			rotationY = Mathf.Clamp(rotationY, -70, 0);		
			
			transform.position = Quaternion.AngleAxis(rotationX, Vector3.up) * Quaternion.AngleAxis(rotationY, Vector3.left) * initialPos;
			transform.rotation = Quaternion.LookRotation(-transform.position);
		}
	}
}
