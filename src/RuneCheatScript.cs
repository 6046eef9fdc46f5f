/*
 * Developer panel that grants a rune through a server cheat: toggles pick the rune type and grade,
 * and BuildCheat sends them, refetches runes and shows a message. Initalize destroys the whole
 * object unless the asset bundle manager is in dev mode. Otherwise it shows the open button, hides
 * the panel and resets the level and default toggles. ExitButton hides the panel and refreshes the
 * rune type page and inventory.
 */
using System;
using System.Collections;
using CSDataLibrary;
using UnityEngine;
using System.Collections.Generic;

public class RuneCheatScript : MonoBehaviour
{
	public GameObject MainObject;
	public GameObject OpenBtn;
	public HeroRuneScript RuneScript;
	public UILabel RuneLevelLabel;
	public UIToggle DefaultRuneType;
	public UIToggle DefaultRuneGrade;

	private int runeLevel;
	private RUNE_TYPE runeType;
	private RUNE_GRADE runeGrade;

	public void Initalize()
	{
		if (!AssetBundleManager.Instance().devMode)
		{
			gameObject.SetActive(false);
			Destroy(gameObject);
			return;
		}

		gameObject.SetActive(true);
		if (OpenBtn)
			OpenBtn.SetActive(true);
		if (MainObject)
			MainObject.SetActive(false);
		runeLevel = 1;
		DefaultRuneType.value = true;
		DefaultRuneGrade.value = true;
	}

	public void OpenButton()
	{
		if (MainObject)
			MainObject.SetActive(true);
	}

	public void ExitButton()
	{
		if (MainObject)
			MainObject.SetActive(false);
		if (RuneScript)
		{
			RuneScript.RefreshRuneTypePage();
			RuneScript.RefreshInventory(false);
		}
	}

	public void OnCopyButton()
	{

	}

	public void OnLevelButton()
	{
		++runeLevel;
		// Cycles 1, 2, 3, then back to 1.
		if (runeLevel >3)
			runeLevel = 1;

		RuneLevelLabel.text = string.Format("LV. {0}", runeLevel);
	}

	public void OnTypeButton(UIToggle toggle)
	{
		// Toggle callbacks also fire on switch-off, but only the toggle switched on sets the
		// value. Its GameObject name must match a RUNE_TYPE member, ignoring case, or Enum.Parse
		// throws.
		if (toggle.value)
			runeType = (RUNE_TYPE)System.Enum.Parse(typeof(RUNE_TYPE), toggle.name, true);
	}

	public void OnGradeButton(UIToggle toggle)
	{
		if(toggle.value)
			runeGrade = (RUNE_GRADE)System.Enum.Parse(typeof(RUNE_GRADE), toggle.name, true);
	}

	private string GetRuneTypeStr()
	{
		switch(runeType)
		{
			case RUNE_TYPE.Rune1:
				return "def";
			case RUNE_TYPE.Rune2:
				return "atk";
			case RUNE_TYPE.Rune3:
				return "effect";
			case RUNE_TYPE.Rune6:
				return "cool";
			case RUNE_TYPE.Rune7:
				return "skill";
			case RUNE_TYPE.Rune8:
				return "key";
			case RUNE_TYPE.Rune10:
				return "itemdrop";
			case RUNE_TYPE.Rune11:
				return "trans";
			default:
				return string.Empty;
		}
	}

	private string GetRuneGradeStr()
	{
		return runeGrade.ToString().Substring(0, 1).ToLower();
	}

	public void BuildCheat()
	{
		// The arguments are the type text, the lowercased first letter of the grade name, and two
		// fixed values. A type not listed in GetRuneTypeStr sends an empty string.
		string[] cheatKey = new string[]{ GetRuneTypeStr(), GetRuneGradeStr(), "10", "0" };
		string cheat = "rune2";

		StartCoroutine(CheatProcess(cheat, cheatKey));
	}

	private IEnumerator CheatProcess(string cheat, string[] cheatKey)
	{
		GameObject loading = UtilFunctions.GetLoadingProgress();
		// These run in order: the cheat request completes, then runes are refetched, then the
		// loading indicator is told to destroy itself and the message is shown. The request
		// callback ignores its result.
		yield return StartCoroutine( UserDataManager.Instance().TestSetup(cheat, cheatKey[0], cheatKey[1], cheatKey[2], cheatKey[3], (r)=>{}));
		yield return StartCoroutine( UserDataManager.Instance().GetRunes() );
		loading.SendMessage("SetDestroy");
		yield return MessageBox.ShowOk("Cheatting! Go to lobby or retry login!!!", (r)=>{ }, null, 160000, true);
	}	
}
