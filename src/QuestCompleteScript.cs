/*
 * Shows a quest-complete popup and sends the player on to the matching quest or festival screen.
 * Initialize stores the quest and starts a coroutine that fills the labels from localization keys,
 * shows the festival title icon for the quest's category and sends the shortcut-open tutorial
 * event. GetReward and Close both hide the popup first through CloseImmediate. GetReward then
 * closes any mail window and either hands navigation to a world map component on the UI root or,
 * when there is none, builds the quest or festival panel itself.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class QuestCompleteScript : MonoBehaviour
{
	public	UILabel		CategoryLabel;
	public	UILabel		QuestNameLabel;
	public	UILabel		MessageLabel;
	
	public	GameObject	QuestPrefab;
	public	GameObject	FestivalPrefab;
	public	GameObject	EventObject;
	public	GameObject[]	FestivalTitleIcons;
	
	/// <summary>
	/// Panel instances are created on the first OpenQuestPanel call and reused by later calls.
	/// </summary>
	protected	FestivalEventScript		festivalScript			= null;
	protected	QuestInfoScript			questInfoScript			= null;
	
	/// <summary>
	/// Set by Initialize and read by every later step except Close and CloseImmediate, so
	/// Initialize must run before GetReward or ToLobby.
	/// </summary>
	protected	QuestInformation		QuestInfo				= null;
	
	public void Initialize(QuestInformation completeQuest)
	{
		QuestInfo = completeQuest;
		
		StartCoroutine(InitializeProcess(completeQuest));
	}
	
	/// <summary>
	/// Yields only once, at the end, so all of the setup happens in the first frame the coroutine
	/// runs.
	/// </summary>
	IEnumerator InitializeProcess(QuestInformation completeQuest)
	{
		string category = Localization.Get("Text_QuestMenu_" + completeQuest.proto.category);
		string questName = Localization.Get(completeQuest.proto.NameDesc);
		string msg = string.Format( Localization.Get("Text_QuestComplete_Message"));
		string goDesc = Localization.Get("Text_QuestComplete_GoQuest");

		// Every icon is hidden first so that only the one matching this quest's category stays
		// visible; non-festival quests leave them all hidden.
		for (int i = 0; i < FestivalTitleIcons.Length; ++i)
		{
			if (FestivalTitleIcons[i])
				FestivalTitleIcons[i].SetActive(false);
		}
		if (QuestInfo.proto.IsFestival == true)
		{
			switch (completeQuest.proto.category)
			{
				// FESTIVAL and FESTIVAL1 share icon 0, FESTIVAL2 uses icon 1 and FESTIVAL3 uses
				// icon 2; each index is bounds-checked, so a shorter array simply shows no icon.
				case QUEST_CATEGORY.FESTIVAL:
					if (FestivalTitleIcons.Length > 0 && FestivalTitleIcons[0])
						FestivalTitleIcons[0].SetActive(true);
					break;
				case QUEST_CATEGORY.FESTIVAL1:
					if (FestivalTitleIcons.Length > 0 && FestivalTitleIcons[0])
						FestivalTitleIcons[0].SetActive(true);
					break;
				case QUEST_CATEGORY.FESTIVAL2:
					if (FestivalTitleIcons.Length > 1 && FestivalTitleIcons[1])
						FestivalTitleIcons[1].SetActive(true);
					break;
				case QUEST_CATEGORY.FESTIVAL3:
					if (FestivalTitleIcons.Length > 2 && FestivalTitleIcons[2])
						FestivalTitleIcons[2].SetActive(true);
					break;
			}
		}
		
		if (EventObject)
		{
			EventObject.SetActive(QuestInfo.proto.IsFestival);
		}
		
		// The labels are written only when all three are assigned; if any one is missing, none of
		// them change.
		if (CategoryLabel != null && QuestNameLabel != null && MessageLabel != null)
		{
			CategoryLabel.text	= goDesc + " " + category + " -";
			QuestNameLabel.text	= questName;
			MessageLabel.text	= msg;
		}
		
		UtilFunctions.SendTutorialMessage(TutorialScript.EVENT.EVENT_QUEST_SHORTCUT_OPEN);
		
		
		yield return null;
	}
	
	public void GetReward()
	{
		CloseImmediate();

		MailScript mail = UtilFunctions.GetUIRoot().GetComponentInChildren<MailScript>();
		if (mail)
			mail.OnClose();


		WorldMapScript worldMap = UtilFunctions.GetUIRoot().GetComponent<WorldMapScript>();
		if (worldMap)
		{
			// The festival path ends the completion before opening its menu, while the quest path
			// opens the quest menu first and then ends the completion.
			if (QuestInfo.proto.IsFestival)
			{
				worldMap.CompleteQuestEnd();
				worldMap.GoFestivalMenu(QuestInfo.proto_id);
			}
			else
			{
				worldMap.GoQuestMenu(QuestInfo.proto.category);
				worldMap.CompleteQuestEnd();
			}
		}
		else
		{
			OpenQuestPanel();
		}
	}
	
	protected void OpenQuestPanel()
	{
		if (QuestInfo.proto.IsFestival)
		{
			// Assigning transform.parent keeps the world position, so the prefab's local position,
			// scale and rotation are copied back afterwards.
			if (festivalScript == null)
			{
				GameObject uiRoot = UtilFunctions.GetUIRoot();
				GameObject go = Instantiate(FestivalPrefab) as GameObject;
				go.transform.parent = uiRoot.transform;
				go.transform.localPosition = FestivalPrefab.transform.localPosition;
				go.transform.localScale = FestivalPrefab.transform.localScale;
				go.transform.localRotation = FestivalPrefab.transform.localRotation;
				go.SetActive(true);

				festivalScript = go.GetComponent<FestivalEventScript>();
			}

			festivalScript.OpenedFestivalCategory = QuestInfo.proto.category;
			festivalScript.Initialize(QuestInfo.proto_id);
			festivalScript.BringToFront();
		}
		else
		{
			if (questInfoScript == null)
			{
				GameObject uiRoot = UtilFunctions.GetUIRoot();
				GameObject go = Instantiate(QuestPrefab) as GameObject;
				go.transform.parent = uiRoot.transform;
				go.transform.localPosition = QuestPrefab.transform.localPosition;
				go.transform.localScale = QuestPrefab.transform.localScale;
				go.transform.localRotation = QuestPrefab.transform.localRotation;
				go.SetActive(true);

				questInfoScript = go.GetComponent<QuestInfoScript>();
			}
			
			// These static values are set before questInfoScript.Initialize, so they are already
			// in place when it runs.
			WorldMapScript.currentMenu = WorldMapScript.ECurrentMenu.Quest;
			QuestInfoScript.shortcutCategory = QuestInfo.proto.category;

			questInfoScript.Initialize();
			questInfoScript.BringToFront();
		}
	}
	
	/// <summary>
	/// Resets loading progress to 0, stores quest-menu state for non-festival quests, then
	/// activates the page door and sends it to the world map with dungeon, zero and easy arguments.
	/// </summary>
	protected void ToLobby()
	{
		UtilFunctions.GetLoadingProgress(0);
		
		if (QuestInfo.proto.IsFestival == false)
		{
			WorldMapScript.currentMenu = WorldMapScript.ECurrentMenu.Quest;
			QuestInfoScript.shortcutCategory = QuestInfo.proto.category;
		}

		// PageDoor에 정보 전달
		GameObject pageDoor = UtilFunctions.GetPageDoor();
		if (pageDoor)
		{
			pageDoor.SetActive(true);
			pageDoor.GetComponent<PageDoorScript>().MoveToWorldMap();
			pageDoor.GetComponent<PageDoorScript>().Initialize(WORLD_TYPE.DUNGEON, 0, 0, DUNGEON_DIFFICULTY.EASY);
		}
	}
	
	/// <summary>
	/// Unlike GetReward, this only ends the completion on the world map and opens no menu.
	/// </summary>
	public void Close()
	{
		CloseImmediate();
		
		WorldMapScript worldMap = UtilFunctions.GetUIRoot().GetComponent<WorldMapScript>();
		if (worldMap)
		{
			worldMap.CompleteQuestEnd();
		}
	}
	
	/// <summary>
	/// Shared first step of Close and GetReward; it hides only this popup and sends the
	/// shortcut-close tutorial event.
	/// </summary>
	private void CloseImmediate()
	{
		UtilFunctions.SendTutorialMessage(TutorialScript.EVENT.EVENT_QUEST_SHORTCUT_CLOSE);
		
		gameObject.SetActive(false);
	}
	
}
