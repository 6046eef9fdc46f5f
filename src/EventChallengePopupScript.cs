/*
 * Shows the details of one challenge trigger: titles, rule texts, count against goal, as many
 * rewards as there are reward slots, and a shortcut button when one exists. Initialize works as a
 * toggle: calling it again with the trigger already shown closes the popup instead, and
 * OnClickClose clears that memory. After a successful shortcut move it closes and runs the
 * caller's close callback.
 */
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// 도전형 팝업창.
/// </summary>
public class EventChallengePopupScript : MonoBehaviour
{
	public UILabel labelTitle;
	public UILabel labelRuleTitle;
	public UILabel labelSummary;
	public UILabel labelContent;
	public UILabel labelCurrentCount;
	public UILabel labelTotalCount;
	public UILabel labelRewardTitle;
	public UILabel[] labelRewardNames = null;
	public UIGrid girdRewardSlot;
	public UIGrid girdButtons;
	public UIButton btnMove;
	public UILabel labelTargetTitle;
	
	private EventTriggerData triggerData;
	private System.Action closeCallBack;
	/// <summary>
	/// Hash of the shown trigger's ID, or -1 when no trigger is remembered; Hide leaves it as is
	/// and OnClickClose resets it.
	/// </summary>
	private int currentTriggerID = -1;
	
	public void Initialize(EventTriggerData triggerData, System.Action closeCallBack)
	{
		if(currentTriggerID == triggerData.TriggerID.GetHashCode())
		{
			OnClickClose();
			return;
		}
		Show();
		UpdatePopup(triggerData);
		// triggerData is kept for OnClickMove, after the texts are filled.
		this.triggerData = triggerData;
		this.closeCallBack = closeCallBack;
		
		currentTriggerID = triggerData.TriggerID.GetHashCode();
	}
	
	public void UpdateFromProgressData(EventTriggerProgressData progressData)
	{
		if(progressData == null)
		{
			return;
		}
		
		// Replaces the 0 count and table goal set by UpdatePopup with the progress values.
		labelCurrentCount.text = progressData.count.ToString();
		labelTotalCount.text = progressData.goal.ToString();
	}
	
	public void OnClickMove()
	{		
		WorldMapScript worldMapScript = UtilFunctions.GetWorldMapScript();
		if(worldMapScript == null)
		{
			return;
		}
		
		// The popup closes and the callback runs only when the move succeeds.
		if(EventUtility.MoveToShortcut(triggerData) == true)
		{
			OnClickClose();
			if(this.closeCallBack != null)
			{
				this.closeCallBack();
			}
		}
	}
	
	public void OnClickClose()
	{
		currentTriggerID = -1;
		Hide();
	}
	
	public void Show()
	{
		gameObject.SetActive(true);
	}
	
	public void Hide()
	{
		gameObject.SetActive(false);
	}
	
	private void UpdatePopup(EventTriggerData triggerData)
	{
		labelTitle.text = EventUtility.GetEventTypeStringName(triggerData);
		labelTargetTitle.text = Localization.Get("Text_EVENT_ETC_Count");
		labelRuleTitle.text = Localization.Get("Text_EVENT_ETC_Rule");
		labelSummary.text = EventUtility.GetEventTypeStringSummary(triggerData);
		labelContent.text = EventUtility.GetEventTypeStringContent(triggerData);
		labelCurrentCount.text = "0";
		labelTotalCount.text = triggerData.Goal.ToString();
		labelRewardTitle.text = Localization.Get("Text_EVENT_ETC_Reward");

		UpdateRewardItem(triggerData);
		UpdateButtons(triggerData);
	}
	
	private void UpdateRewardItem(EventTriggerData triggerData)
	{
		if(labelRewardNames == null)
		{
			return;
		}

		RewardSlot[] rewardSlots = girdRewardSlot.GetComponentsInChildren<RewardSlot>(true);
		
		if(rewardSlots == null)
		{
			return;
		}
		
		// All slots are hidden first so slots from an earlier trigger don't stay visible; two
		// rewards with three slots leave the third hidden.
		for(int index = 0; index < rewardSlots.Length; index++)
		{
			rewardSlots[index].gameObject.SetActive(false);
		}
		
		List<EventRewardData> results = new List<EventRewardData>();
		GameDataTable.Instance().GetEventRewardData(triggerData.EventID, triggerData.TriggerID, ref results);
		
		for(int index = 0; index < results.Count; index++)
		{
			EventRewardData rewardData = results[index];
			
			// Rewards beyond the slot count are skipped.
			if(rewardSlots.Length <= index)
			{
				continue;
			}
			
			rewardSlots[index].gameObject.SetActive(true);
			EventUtility.Initialize(rewardSlots[index], rewardData, null, true);
			
			labelRewardNames[index].text = EventUtility.GetRewardText(rewardData);
		}
		
		// The grid layout is recalculated for the slots that were just shown or hidden.
		girdRewardSlot.repositionNow = true;
		girdRewardSlot.Reposition();
	}
	
	private void UpdateButtons(EventTriggerData triggerData)
	{
		btnMove.gameObject.SetActive(false);
		bool isMoveToShortcut = EventUtility.IsMoveToShortcut(triggerData);
		// The button is visible only when the trigger has a shortcut.
		btnMove.gameObject.SetActive(isMoveToShortcut);
		
		girdButtons.repositionNow = true;
		girdButtons.Reposition();
	}
}
