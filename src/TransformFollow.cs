/*
 * Detaches from its parent and copies the followed object's position every frame. Once that object
 * is gone, it calls ParticleTerminator.PlzDestroy if present or destroys itself, only once.
 */
using UnityEngine;

public class TransformFollow : MonoBehaviour {

	public GameObject parentObject;
	bool isDestroied;

	void Start () {
		if(parentObject == null)
		{
			parentObject = transform.parent.gameObject;
		}
		transform.parent = null;
	}

	// Update is called once per frame
	void Update () {
		if(isDestroied)
			return;

		if(parentObject == null) 
		{
			ParticleTerminator pTerm = gameObject.GetComponent<ParticleTerminator>();
			if(pTerm){ pTerm.PlzDestroy();
			}else{
			Destroy(this.gameObject);}
			isDestroied = true;
			return;
		}
		transform.position = parentObject.transform.position;
	}
}
