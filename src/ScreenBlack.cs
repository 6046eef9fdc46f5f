using UnityEngine;

public class ScreenBlack : MonoBehaviour {
	
	bool bDisabled;
	
	void Start () {
		
	}
	
	// Update is called once per frame
	void Update () {
		
		if(!bDisabled)
		{
			// Find returns only active objects, so the flag stops the per-frame search once
			// Cinematic is hidden.
			GameObject obj = GameObject.Find("Cinematic");
			if(obj)
			{
				bDisabled = true;
				
				obj.SetActive(false);
			}
		}
		
	}
}
