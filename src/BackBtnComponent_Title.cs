/*
 * Shows a quit dialog on any Escape press while bBackDisable is clear, and blocks every back
 * handler until the dialog's callback fires.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class BackBtnComponent_Title : BackBtnComponent
{
	protected override void Update()
	{
		if(bBackDisable)
			return;
		
		if(Input.GetKeyDown(KeyCode.Escape))
		{
			StartCoroutine(TitleBackProcess());
		}

	}
	
	IEnumerator TitleBackProcess()
	{
		bBackDisable = true;
		
		bool bOk       = false;
		bool bSelected = false;
		// Quit runs when the callback reports false, because bOk takes the inverse of the callback
		// value.
		yield return MessageBox.ShowYesNo("Text_Quit_Content", 
			delegate(bool ok){bOk = !ok; bSelected = true;}, "Text_Quit", "Text_Cancel");
		
		if(bSelected)
			bBackDisable = false;
		if(bOk)
			Application.Quit();
		yield return null;
	}
}
