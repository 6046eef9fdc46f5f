/*
 * Spins the object from a random starting orientation, each axis starting between -180 and 180
 * degrees and then turning at its own speed.
 */
using UnityEngine;

public class RotationRandom : MonoBehaviour {
	
	//-----------------------------------------------------------------------------------------------------
	//
	// members

	public float speedX = 100;
	
	public float speedY = 100;
	
	public float speedZ = 100;
	
	private Vector3 rot;

	//
	// members
	//
	//-----------------------------------------------------------------------------------------------------
	
	void OnEnable () {
	
	}
	
	// Use this for initialization
	void Start () {
		rot = new Vector3(Random.Range(-180f, 180f), Random.Range(-180f, 180f), Random.Range(-180f, 180f));
	}
	
	// Update is called once per frame
	void Update () {
		// Speeds are degrees per second, scaled by frame time; at 100 and 60 fps each axis gains
		// about 1.67 degrees a frame.
		rot += new Vector3(speedX, speedY, speedZ) * Time.deltaTime;
		transform.localRotation = Quaternion.Euler(rot);
	}
}
