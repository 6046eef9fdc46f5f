/*
 * Each frame pins world position and/or rotation to the pose captured on enable. With
 * isAwokeRefresh, every enable recaptures that pose and every disable restores the local pose
 * saved at Start.
 */
using UnityEngine;

public class TransformLock : MonoBehaviour {

	public bool lockPosition;
	public bool lockRotation;
	public float startDealy;


	Vector3 holdPosition;
	Quaternion holdRotation;

	public bool isAwokeRefresh = true;

	void OnEnable ()
	{

		if(isAwokeRefresh)
		{
			holdPosition = transform.position;
			holdRotation = transform.rotation;
		}
	}

	void OnDisable ()
	{
		if(isAwokeRefresh)
		{
			transform.localPosition = initLocalPosition;
			transform.localRotation = initLocalRotation;
		}
	}

	Vector3 initLocalPosition;
	Quaternion initLocalRotation;
	void Start () {
		initLocalPosition = transform.localPosition;
		initLocalRotation = transform.localRotation;
	}
	// Update is called once per frame
	void Update () {
		if(lockPosition) {
			transform.position = holdPosition;
		}
		
		if(lockRotation) {
			transform.rotation = holdRotation;
		}
	}
}
