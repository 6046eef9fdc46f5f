/*
 * Fills the attached UILabel with the game version string once, when the component starts.
 */
using UnityEngine;

public class GameVersionText : MonoBehaviour {
	
	void Start () {	
		
		this.GetComponent<UILabel>().text = GameVersion.MakeString();		
		
	}
}
