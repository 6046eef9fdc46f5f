/*
 * durationTime seconds after each enable, hides its own object and activates every object in
 * targetObjects; re-enabling restarts the timer.
 */
using UnityEngine;

public class RelaySwitch : MonoBehaviour {

	public float durationTime;
	public GameObject[] targetObjects;
	
	float startTime;

	void OnEnable ()
	{
		startTime = Time.time;
	}


	void Start () {
	}
	
	// Update is called once per frame
	void Update () {
		if(durationTime + startTime <= Time.time){
			this.gameObject.SetActive(false);
			foreach(GameObject item in targetObjects){
				item.SetActive(true);
			}
		}
	}
}
