/*
 * One row in the scenario replay list, either a "play all" entry for an act or a single stage
 * scene. It shows a title, and either a play button or a lock button whose tap toggles a
 * description that hides itself after two seconds. A play tap hands the stored act, stage and
 * play-all flag back to ScenarioReplayScript.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class ScenarioReplaySlot : MonoBehaviour 
{
	public UILabel StageTitle;
	
	public GameObject PlayButton;
	public GameObject LockButton;

	public GameObject LockDesc;
		
	public ScenarioReplayScript ScenarioReplayScript;
	
	[SerializeField]
	protected GameObject ScenarioPlayerPrefab;

	private int act;
	private int stage;

	/// <summary>
	/// Set only by the act-only Initialize. The stage overload leaves it as is, which holds up
	/// because ScenarioReplayScript always sets index 0 up as "play all" and later indices as
	/// stages.
	/// </summary>
	private bool playAll;

	private IEnumerator lockDescProcess;
	
	public void Initialize(int act)
	{
		this.act = act;
		this.playAll = true;

		StageTitle.text = Localization.Get("Text_ScenarioReplay_PlayAll");

		Enable();
	}
	
	public void Initialize(int act, int stage)
	{
		this.act = act;
		this.stage = stage;
		
		// Act 0 titles come from a key of the form Text_ScenarioReplay_Title_0_{stage}. Stage 0 of
		// other acts wraps the act name, and other stages use the table's stage name.
		if (act == 0)
		{
			string title_key = string.Format("Text_ScenarioReplay_Title_{0}_{1}", act, stage);
			
			StageTitle.text = Localization.Get(title_key);
		}
		else if (stage == 0)
		{
			string title_key = "Text_StageName_Act_" + act.ToString();
			
			StageTitle.text = Localization.Format("Text_ScenarioReplay_Title_Stage0", Localization.Get(title_key));
		}
		else
		{
			StageTitle.text = Localization.Get(GameDataTable.Instance().GetStageName(WORLD_TYPE.DUNGEON, act, stage, DUNGEON_DIFFICULTY.EASY));
		}
			
		Enable();
	}
	
	/// <summary>
	/// Every (re)initialize unlocks the row. The caller locks it afterwards with Disable if needed.
	/// </summary>
	protected void Enable()
	{
		PlayButton.SetActive(true);
		LockButton.SetActive(false);
		LockDesc.SetActive(false);
	}
	
	public void Disable()
	{
		PlayButton.SetActive(false);
		LockButton.SetActive(true);
		LockDesc.SetActive(false);
	}
	
	public void OnLock()
	{
		// A second tap hides the description and stops the pending timer, so it cannot fire later.
		if (LockDesc.activeSelf == true)
		{
			LockDesc.SetActive(false);
			
			StopCoroutine(lockDescProcess);
		}
		else
		{
			LockDesc.SetActive(true);
			
			// A new enumerator is stored on each show so the matching one can be stopped.
			lockDescProcess = AutoDisappearDesc();
			
			StartCoroutine(lockDescProcess);
		}
	}
	
	IEnumerator AutoDisappearDesc()
	{
		yield return new WaitForSeconds(2.0f);
		
		LockDesc.SetActive(false);
	}
		
	public void OnPlay()
	{
		ScenarioReplayScript.Play(act, stage, playAll);
	}

}
