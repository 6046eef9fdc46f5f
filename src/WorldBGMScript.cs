using UnityEngine;

public class WorldBGMScript : MonoBehaviour 
{
	// Use this for initialization
	void Awake() 
	{
		
		DontDestroyOnLoad(this.gameObject);
		
		foreach(GameObject gb in FindObjectsOfType<GameObject>())
		{
			// Another object with this name means a copy already persists, so this newcomer goes.
			if (this.name == gb.name && gb != this.gameObject)
			{
				Destroy(this.gameObject);
				break;
			}
		}
	}

	void OnLevelWasLoaded()
	{
		// Stops persisting once a loaded scene has battleBGM.
		if (GameObject.Find("battleBGM") == true)
		{
			Destroy(this.gameObject);
		}
	}
	void Start () 
	{
	}
	
	// Update is called once per frame
	void Update () 
	{
	}
}
