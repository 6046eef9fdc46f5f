/*
 * When key is pressed, sends functionName with no argument to targetObject, or to its own object
 * when no target is set.
 */
using UnityEngine;

public class TestFunctionCall : MonoBehaviour {
	
	public KeyCode key;
	public string functionName;
	public GameObject targetObject;


	void Start () {
	
	}

	// Update is called once per frame
	void Update () {
		if(Input.GetKeyDown(key))
		{
			if(targetObject)
			{
				targetObject.SendMessage(functionName);
			}
			else
			{
				this.gameObject.SendMessage(functionName);
			}
		}
	}
}
