/*
 * Handles Escape on the town screen instead of the base rule. When only one back button is
 * registered and the world map is not fading, it opens a quit dialog and blocks all back handling
 * until the dialog answers.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class BackBtnComponent_Lobby : BackBtnComponent
{
	protected override void Update()
	{
		if(TutorialScript.IsPlayingTutorial)
			return;
		if(bBackDisable)
			return;
		
		if(Input.GetKeyDown(KeyCode.Escape) && WorldMapScript.currentMenu == WorldMapScript.ECurrentMenu.Town && backBtns.Count == 1)
		{
			if(!UtilFunctions.GetUIRoot().GetComponent<WorldMapScript>().IsFading())
				StartCoroutine(LobbyBackProcess());
		}
	}
	
	IEnumerator LobbyBackProcess()
	{
		bBackDisable = true;
		
		bool bOk      = false;
		bool bSelected = false;
		// bOk takes the inverse of the callback value, so Quit runs when the callback reports
		// false.
		yield return MessageBox.ShowYesNo("Text_Quit_Content", 
			delegate(bool ok){bOk = !ok; bSelected = true;}, "Text_Quit", "Text_Cancel");
		
		if(bSelected)
			bBackDisable = false;
		if(bOk)
			Application.Quit();
		yield return null;
	}
}
