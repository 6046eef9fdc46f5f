/*
 * Keeps the object's x and z and fixes its world y to offset, at Start and every frame; the target
 * is only ever this object.
 */
using UnityEngine;

public class TransformScript_AbsoluteY : MonoBehaviour
{
	public float offset = 0.0f;

	private GameObject target = null;

	void Awake()
	{
		target = gameObject;
	}

	void Start()
	{
		Vector3 pos = target.transform.position;
		pos.y = offset;
		transform.position = pos;
	}

	void Update()
	{
		if(target)
		{
			Vector3 pos = target.transform.position;
			pos.y = offset;
			transform.position = pos;
		}
	}
}
