/*
 * Passes FunctionCall's string argument to functionName on targetObject through SendMessage; does
 * nothing without a target.
 */
using UnityEngine;

public class ObjectFunctionCall : MonoBehaviour {

	public string functionName;
	public GameObject targetObject;


	void Start () {
	
	}

	public void FunctionCall(string args)
	{
		if(targetObject)
		{
			targetObject.SendMessage(functionName, args);
		}
	}
}
