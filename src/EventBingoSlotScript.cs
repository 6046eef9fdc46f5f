/*
 * Renders one bingo cell from table data and from its entry in the owning board's
 * EventProgressData: rewards, title, progress count, buttons, clear stamp and reward-ready effect.
 * The board calls Initialize with a derived state on every refresh, and that is the only place
 * State changes. The cell forwards popup clicks and reward clicks back to the board, and every
 * table lookup goes through BingoScript.
 */
using UnityEngine;
using System.Collections.Generic;

public class EventBingoSlotScript : MonoBehaviour
{
	public enum SlotType
	{
		None,
		NormalSlot,
		LineSlot,
		FinalSlot,
	}

	public EventBingoScript BingoScript;
	public EventBingoSlotScript.SlotType Type;
	/// <summary>
	/// Key into both the event tables and the progress trigger dictionary. The cached table data is
	/// not fetched again if this changes.
	/// </summary>
	public string TriggerID;

	public UILabel TitleLabel;
	public UILabel TitleOnLabel;
	public UILabel CountLabel;

	public GameObject RewardHideParentObject;

	public UIButton ButtonReward;
	public UIGrid RewardGrid;
	public RewardSlot[] RewardSlots;

	public GameObject ClearStampEffect;
	public GameObject ClearCoverObject;

	public GameObject ButtonLinkEnableObject;
	public GameObject ButtonLinkDisableObject;

	public GameObject RewardableAlwaysEffect;
	public GameObject RewardableOnceEffect;

	public enum SLOT_STATE
	{
		NONE,		// 비활성
		PLAYING,	// 도전중
		REWARD,		// 보상 대기
		COMPLETE,	// 획득 완료
	}

	public SLOT_STATE State { get; private set; }

	// cache
	EventTriggerData cachedEventTriggerData;
	List<EventRewardData> cachedEventRewardDataList;

	// properties
	public EventTriggerData EventTriggerTableData { get { if (cachedEventTriggerData == null) { cachedEventTriggerData = GameDataTable.Instance().GetEventTriggerData(BingoScript.SelectedEventID, TriggerID); } return cachedEventTriggerData; } }
	public List<EventRewardData> EventRewardTableDataList { get { if (cachedEventRewardDataList == null) { cachedEventRewardDataList = new List<EventRewardData>(); } if (cachedEventRewardDataList.Count == 0) { GameDataTable.Instance().GetEventRewardDataByGroupOnce(BingoScript.SelectedEventID, TriggerID, ref cachedEventRewardDataList); } return cachedEventRewardDataList; } }
	/// <summary>
	/// Looked up on every access. Returns null when no progress has arrived or when the progress
	/// has no entry for TriggerID.
	/// </summary>
	public EventTriggerProgressData EventTriggerProgressData { get { if (BingoScript.EventProgressData == null) { return null; } if (!BingoScript.EventProgressData.trigger.ContainsKey(TriggerID)) { return null; } return BingoScript.EventProgressData.trigger[TriggerID]; } }

	public bool IsRequestRewardWorking { get; set; }

	public void Initialize(SLOT_STATE state)
	{
		SLOT_STATE oldState = State;

		State = state;

		// Reward slots beyond the number of reward entries are hidden, so two entries with three
		// slots leave the third one off.
		for (int i = 0; i < RewardSlots.Length; i++)
		{
			if (i < EventRewardTableDataList.Count)
			{
				EventRewardData eventRewardTableData = EventRewardTableDataList[i];
				RewardSlots[i].gameObject.SetActive(true);
				EventUtility.Initialize(RewardSlots[i], eventRewardTableData, null, true);
			}
			else
			{
				RewardSlots[i].gameObject.SetActive(false);
			}
		}

		if (RewardGrid != null)
		{
			UISprite bg = RewardGrid.GetComponent<UISprite>();
			if (EventRewardTableDataList.Count <= 2)
			{
				bg.width = 96; //-> 36, 36
				RewardGrid.cellWidth = 36;
			}
			else
			{
				bg.width = 108; // -> 40, 40, 40
				RewardGrid.cellWidth = 40;
			}

			RewardGrid.gameObject.SetActive(true);
			RewardGrid.enabled = true;
			RewardGrid.Reposition();
		}

		EVENT_TYPE type = EventTriggerTableData.EventType;
		UIButton buttonReward = GetComponent<UIButton>();

		// A normal slot's own button opens the popup while NONE or PLAYING, and a separate reward
		// button shows only in REWARD. Other slot types reuse their own button as ButtonReward,
		// enabled only in REWARD.
		if (Type == SlotType.NormalSlot)
		{
			buttonReward.isEnabled = (State == SLOT_STATE.NONE || State == SLOT_STATE.PLAYING);
			if (ButtonReward)
			{
				ButtonReward.gameObject.SetActive(State == SLOT_STATE.REWARD);
			}

			if (RewardHideParentObject)
			{
				RewardHideParentObject.SetActive(State != SLOT_STATE.REWARD);
			}
		}
		else
		{
			ButtonReward = buttonReward;
			ButtonReward.isEnabled = (state == SLOT_STATE.REWARD);
		}

		if (ButtonLinkEnableObject)
		{
			ButtonLinkEnableObject.SetActive(buttonReward.isEnabled);
		}

		if (ButtonLinkDisableObject)
		{
			ButtonLinkDisableObject.SetActive(!buttonReward.isEnabled);
		}

		if (ClearCoverObject)
		{
			ClearCoverObject.SetActive(State == SLOT_STATE.COMPLETE);
		}

		if (ClearStampEffect)
		{
			ClearStampEffect.SetActive(State == SLOT_STATE.COMPLETE);
		}

		if (TitleLabel)
		{
			TitleLabel.text = EventUtility.GetEventTypeStringName(EventTriggerTableData);
		}

		if (TitleOnLabel)
		{
			TitleOnLabel.text = EventUtility.GetEventTypeStringName(EventTriggerTableData);
		}

		if (CountLabel)
		{
			int count = 0;
			if (EventTriggerProgressData != null)
			{
				count = EventTriggerProgressData.count;
			}

			// Uses an NGUI color tag around the count, so a count of 3 with Goal 5 shows as a
			// colored 3 followed by /5. With no progress entry the count shows 0.
			CountLabel.text = string.Format("[FFD940]{0}[-]/{1}", count, EventTriggerTableData.Goal);
		}

		if (RewardableAlwaysEffect)
		{
			if (State == SLOT_STATE.REWARD)
			{
				BingoScript.PlayRewardableAlwaysEffect(this, true);
			}
			else
			{
				RewardableAlwaysEffect.SetActive(false);
			}
		}
	}

	public void OnClickSlot()
	{
		// Line and final slots have no popup; their reward goes through OnClickReward.
		if (Type == SlotType.LineSlot || Type == SlotType.FinalSlot)
		{
			return;
		}
		BingoScript.ClickBingoSlot(this);
	}

	public void OnClickReward()
	{
		if (State != SLOT_STATE.REWARD)
		{
			return;
		}
		BingoScript.ClickBingoSlotReward(this);
	}
}
