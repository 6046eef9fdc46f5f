/*
 * When StartResort is set, Start gives every active child UIWidget a depth counting up from the
 * parent widget's depth, in GetComponentsInChildren order. With a parent depth of 10, the children
 * get 10, 11, 12.
 */
using UnityEngine;

[RequireComponent (typeof (UIWidget))]
public class CSUI_ResortDepth : MonoBehaviour 
{
	public bool StartResort = false;
	
	// Use this for initialization
	void Start () 
	{
		if(StartResort == true)
			ResetDepth();
	}
	
	private void ResetDepth()
	{
		UIWidget[] widgets = gameObject.GetComponentsInChildren<UIWidget>();
		UIWidget parent_widget = gameObject.GetComponent<UIWidget>();
		
		int nOffset = 0;
		foreach(UIWidget widget in widgets)
		{
			if(widget == parent_widget)
				continue;
			
			widget.depth = parent_widget.depth+nOffset;
			++nOffset;
		}
	}
}
