/*
 * Spawns a copy of the prefab at startup, optionally parents it under this object and activates
 * it.
 */
using UnityEngine;

public class NewPrefabInstance : MonoBehaviour 
{
	
	public GameObject 				prefab;
	
	public GameObject				go;
	
	public			bool			isAutomaticActive;
	public			bool			isChild = true;
	

	private void Start () 
	{
		go = Instantiate (prefab) as GameObject;
		if (isChild) {
			// Setting transform.parent keeps world placement, so the prefab's own local values are
			// saved here and reapplied relative to this object.
			Vector3 scale = go.transform.localScale;
			Vector3 pos = go.transform.localPosition;
			Quaternion rot = go.transform.localRotation;
			
			go.transform.parent = gameObject.transform;
			go.transform.localScale = scale;
			go.transform.localPosition = pos;
			go.transform.localRotation = rot;
		}
		
		if (isAutomaticActive) {
			if (!go.activeSelf) {
				go.SetActive (true);
			}
		}
	}	
		
	
	void Update ()
	{
	}
}
