/*
 * Fills a detail popup from the slot last selected on BingoScript: its reward entries, its title,
 * a progress count and a description. A move button is shown only when the slot's trigger allows a
 * shortcut. Closing the popup clears the selection. OnMove closes the bingo view only when a world
 * map script exists and the shortcut move reports success.
 */
using UnityEngine;

public class EventBingoPopupScript : MonoBehaviour
{
	public EventBingoScript BingoScript;
	public UILabel TitleLabel;
	public UILabel DescriptionLabel;
	public UILabel CountLabel;
	public UIGrid ButtonGrid;
	public GameObject MoveButton;
	public UIGrid RewardGrid;
	public RewardSlot[] RewardSlots;
	public UILabel[] RewardDescriptionLables;
	public void Initialize()
	{
		EventBingoSlotScript slotScript = BingoScript.LastSelectedSlot;
		// Slots past the end of the reward list are hidden. For each index that is shown,
		// RewardDescriptionLables needs an entry at the same position.
		for(int i = 0; i < RewardSlots.Length; i++)
		{
			if(i < slotScript.EventRewardTableDataList.Count)
			{
				EventRewardData eventRewardData = slotScript.EventRewardTableDataList[i];
				RewardSlots[i].gameObject.SetActive(true);
				EventUtility.Initialize(RewardSlots[i], eventRewardData, RewardDescriptionLables[i], true);
			}
			else
			{
				RewardSlots[i].gameObject.SetActive(false);
			}
		}
		// The grid is repositioned after its children are shown or hidden, so the layout is
		// recomputed for the current set.
		RewardGrid.enabled = true;
		RewardGrid.Reposition();
		bool isMove = EventUtility.IsMoveToShortcut(slotScript.EventTriggerTableData);
		if(MoveButton)
		{
			MoveButton.SetActive(isMove);
		}
		ButtonGrid.enabled = true;
		ButtonGrid.Reposition();
		if(TitleLabel)
		{
			TitleLabel.text = EventUtility.GetEventTypeStringName(slotScript.EventTriggerTableData);
		}
		if(CountLabel)
		{
			// With no progress record the count falls back to zero; for example, a goal of 5 reads
			// "0/5".
			CountLabel.text = string.Format("{0}/{1}", slotScript.EventTriggerProgressData != null ? slotScript.EventTriggerProgressData.count : 0, slotScript.EventTriggerTableData.Goal);
		}
		if(DescriptionLabel)
		{
			DescriptionLabel.text = string.Format("{0}\n\n{1}", EventUtility.GetEventTypeStringSummary(slotScript.EventTriggerTableData), EventUtility.GetEventTypeStringContent(slotScript.EventTriggerTableData));
		}
	}
	public void OnClose()
	{
		gameObject.SetActive(false);
		// Clearing the selection here means OnMove does nothing until another slot is selected.
		BingoScript.LastSelectedSlot = null;
	}
	public void OnMove()
	{
		EventBingoSlotScript slotScript = BingoScript.LastSelectedSlot;
		if(slotScript)
		{
			WorldMapScript worldMapScript = UtilFunctions.GetWorldMapScript();
			if(worldMapScript)
			{
				if(EventUtility.MoveToShortcut(slotScript.EventTriggerTableData))
				{
					BingoScript.Close(false);
				}
			}
		}
	}
}
