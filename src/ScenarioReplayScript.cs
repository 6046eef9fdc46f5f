/*
 * Lets the player browse acts and replay their story scenes. SetAct clamps the requested act to
 * the range the player has reached and fills a reusable slot list. Index 0 is always the "play
 * all" slot for the act, and later indices are the stages 0 to 8 that have a pre or post scenario.
 * Play starts a scenario player, remembers the act in prefs so reopening returns to it, and closes
 * the window. OnClose clears that memory.
 */
using UnityEngine;
using System.Collections.Generic;

public class ScenarioReplayScript : MonoBehaviour 
{
	public UILabel ActNumber;
	public UILabel ActTitle;
	
	public GameObject PrevButton;
	public GameObject NextButton;
	
	public UIScrollView ScenarioSlotGridView;
	public UIGrid ScenarioSlotGrid;
	public GameObject ScenarioSlotBase;

	[SerializeField]
	protected GameObject ScenarioPlayerPrefab;

	private List<ScenarioReplaySlot> ScenarioSlotList = new List<ScenarioReplaySlot>();

	private int currentAct;

	public void Initialize()
	{
		this.gameObject.SetActive(true);

	    int lastOverviewAct = PlayerPrefsScript.GetInt("ScenarioReplayLastAct", 0);

		SetAct(lastOverviewAct);
	}

	private void SetAct(int act)
	{
		// LastActNum is the last act of the furthest chapter the table reports. It is the upper
		// clamp, and at that bound Next is hidden.
		int LastClearChapter = GameDataTable.Instance().GetLastChapter();
		int LastActNum = GameDataTable.Instance().GetEndActFromChapter(LastClearChapter);
		// Example: with LastActNum 5, act -1 becomes 0 with Prev hidden, act 7 becomes 5 with Next
		// hidden, and act 3 keeps both buttons.
		if (act <= 0)
		{
			currentAct = 0;
			PrevButton.SetActive(false);
			NextButton.SetActive(true);
		}
		else if (act >= LastActNum)
		{
			currentAct = LastActNum;
			PrevButton.SetActive(true);
			NextButton.SetActive(false); 
		}
		else
		{
			currentAct = act;
			PrevButton.SetActive(true);
			NextButton.SetActive(true);
		}
		
		string actNameKey = "Text_StageName_Act_" + currentAct.ToString();
		ActTitle.text = Localization.Get(actNameKey);

		int slotCnt = 0;

		// The template is active while cloning so clones start active, and it is deactivated again
		// at the end of SetAct.
		ScenarioSlotBase.SetActive(true);

		bool nowNotCleared_fromTutorialToNow = false;
		
		// Act 0 lists its slots with no clear checks, so every scene there is playable.
		if (currentAct == 0)
		{
			ActNumber.text = Localization.Get("Text_ScenarioReplay_ActNumber0");

			if (ScenarioSlotList.Count > slotCnt)
			{
				ScenarioReplaySlot slot = ScenarioSlotList[slotCnt];
				slot.Initialize(0);
				slot.gameObject.SetActive(true);
			}	
			else
			{
				GameObject newSlotObj = UtilFunctions.MakeClone(ScenarioSlotBase);

				ScenarioReplaySlot slot = newSlotObj.GetComponent<ScenarioReplaySlot>();
				slot.Initialize(0);
				
				ScenarioSlotList.Add(slot);
			}
			
			slotCnt++;

			for (int i = 0; i <= 8; ++i)
			{
                if (GameDataTable.Instance().HasScenario(WORLD_TYPE.DUNGEON, DUNGEON_DIFFICULTY.EASY, 0, i, CScenarioClipData.SCENE_TYPE.PRE) ||
				    GameDataTable.Instance().HasScenario(WORLD_TYPE.DUNGEON, DUNGEON_DIFFICULTY.EASY, 0, i, CScenarioClipData.SCENE_TYPE.POST))
				{
					if (ScenarioSlotList.Count > slotCnt)
					{
						ScenarioReplaySlot slot = ScenarioSlotList[slotCnt];
						slot.Initialize(0, i);
						slot.gameObject.SetActive(true);
					}
					else
					{
						GameObject newSlotObj = UtilFunctions.MakeClone(ScenarioSlotBase);
						
						ScenarioReplaySlot slot = newSlotObj.GetComponent<ScenarioReplaySlot>();
						slot.Initialize(0, i);
						
						ScenarioSlotList.Add(slot);
					}
					
					slotCnt++;
				}
			}
		}
		else
		{
			int actualChapter = GameDataTable.Instance().GetChapterFromAct(currentAct);
			
			int actualActNumber = currentAct;
			
			// Converts the global act number to its number within the chapter. With chapter 2
			// following a chapter whose last act is 4, global act 6 shows as chapter 2, act 2.
			if (actualChapter > 1)
			{
				int prevChapterLastAct = GameDataTable.Instance().GetEndActFromChapter(actualChapter - 1);
				
				actualActNumber = actualActNumber - prevChapterLastAct;
			}


			ActNumber.text = Localization.Format("Text_ScenarioReplay_ActNumberFormat", actualChapter, actualActNumber);
			
			if (ScenarioSlotList.Count > slotCnt)
			{
				ScenarioReplaySlot slot = ScenarioSlotList[slotCnt];
				slot.Initialize(currentAct);
				slot.gameObject.SetActive(true);
			}	
			else
			{
				GameObject newSlotObj = UtilFunctions.MakeClone(ScenarioSlotBase);
				newSlotObj.SetActive(true);
				
				ScenarioReplaySlot slot = newSlotObj.GetComponent<ScenarioReplaySlot>();
				slot.Initialize(currentAct);
				
				ScenarioSlotList.Add(slot);
			}

			slotCnt++;
			
			for (int i = 0; i <= 8; ++i)
			{
                if (GameDataTable.Instance().HasScenario(WORLD_TYPE.DUNGEON, DUNGEON_DIFFICULTY.EASY, currentAct, i, CScenarioClipData.SCENE_TYPE.PRE) ||
				    GameDataTable.Instance().HasScenario(WORLD_TYPE.DUNGEON, DUNGEON_DIFFICULTY.EASY, currentAct, i, CScenarioClipData.SCENE_TYPE.POST))
				{
					if (ScenarioSlotList.Count > slotCnt)
					{
						ScenarioReplaySlot slot = ScenarioSlotList[slotCnt];
						slot.Initialize(currentAct, i);
						slot.gameObject.SetActive(true);
					}
					else
					{
						GameObject newSlotObj = UtilFunctions.MakeClone(ScenarioSlotBase);
						newSlotObj.SetActive(true);
						
						ScenarioReplaySlot slot = newSlotObj.GetComponent<ScenarioReplaySlot>();
						slot.Initialize(currentAct, i);
						
						ScenarioSlotList.Add(slot);
					}
					
					// Stage slots for stages 1 to 8 are locked until that stage is cleared on
					// easy, and any locked one also hides "play all". Stage 0 is locked only when
					// the player has no record at all for stage 1 of this act.
					if (i != 0)
					{
                        StageInfo info = UserDataManager.Instance().GetStageInfo(WORLD_TYPE.DUNGEON, currentAct, i, DUNGEON_DIFFICULTY.EASY);
						if (info == null || info.clear == false)
						{
							ScenarioSlotList[slotCnt].Disable();
							nowNotCleared_fromTutorialToNow	= true;
						}
					}
					else
					{
						StageInfo info = UserDataManager.Instance().GetStageInfo(WORLD_TYPE.DUNGEON, currentAct, 1, DUNGEON_DIFFICULTY.EASY);
						if (info == null)
						{
							ScenarioSlotList[slotCnt].Disable();
						}
					}
					
					slotCnt++;
				}
			}

			if (nowNotCleared_fromTutorialToNow == true)
			{
				ScenarioSlotList[0].gameObject.SetActive(false);
			}
		}
		
		// A list holding only the "play all" slot has no scenes to replay, so it is hidden.
		if (slotCnt == 1)
		{
			ScenarioSlotList[0].gameObject.SetActive(false);
		}
		
		for (; slotCnt < ScenarioSlotList.Count; slotCnt++)
		{
			ScenarioReplaySlot slot = ScenarioSlotList[slotCnt];
			
			slot.gameObject.SetActive(false);
		}
		
		ScenarioSlotBase.SetActive(false);

		ScenarioSlotGrid.enabled = true;
		
		ScenarioSlotGrid.repositionNow = true;
		
		ScenarioSlotGridView.ResetPosition();
	}
	
	public void OnPrev()
	{
		SetAct(currentAct - 1);
	}
	
	public void OnNext()
	{
		SetAct(currentAct + 1);
	}
	
	public void OnClose()
	{
		PlayerPrefsScript.DeleteKey("ScenarioReplayLastAct");

		UILoadManager.Instance().Close(this.gameObject);
		GameObject.Destroy(this.gameObject);
	}

    public void Play(int act, int stage, bool playAll)
    {
		if (ScenarioPlayerPrefab != null)
		{
			// If ScenarioPlayerPrefab is not set, the click does nothing and the window stays
			// open.
			GameObject player =  UtilFunctions.MakeClone(ScenarioPlayerPrefab, true);
			player.name = "ScenarioPlayer";

			PlayerPrefsScript.SetInt("ScenarioReplayLastAct", act);
			
			if (playAll == true)
			{
                player.GetComponent<ScenarioPlayer>().InitializeForReplayAll(WORLD_TYPE.DUNGEON, DUNGEON_DIFFICULTY.EASY, act);
			}
			else
			{
                player.GetComponent<ScenarioPlayer>().InitializeForReplay(WORLD_TYPE.DUNGEON, DUNGEON_DIFFICULTY.EASY, act, stage);
			}

            UILoadManager.Instance().Close(this.gameObject);
            GameObject.Destroy(this.gameObject);
        }
    }
}
