/*
 * Runs a bingo event board. Initialize resets every slot to NONE, then starts two coroutines: a
 * loop that watches the event's validity, and a request for the player's progress. When progress
 * arrives, Refresh turns each slot's progress entry into a state, reinitializes the slot, and
 * plays reward-ready effects or the ceremony on certain transitions. Slots call back on clicks:
 * normal slots open the popup, and reward clicks run a request guarded by the slot's
 * IsRequestRewardWorking flag. EventProgressData is shared state that the slots read their entries
 * from.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class EventBingoScript : MonoBehaviour
{
	public UILabel DateLabel;
	public EventBingoDemoScript DemoScript;
	public EventBingoPopupScript PopupScript;

	public EventBingoSlotScript[] NSlots;
	public EventBingoSlotScript[] HSlots;
	public EventBingoSlotScript[] VSlots;
	public EventBingoSlotScript CSlot;

	public GameObject CeremonyEffectObject;

	[HideInInspector] public EventBingoSlotScript LastSelectedSlot = null;
	public string SelectedEventID;

	public EventInfoData EventInfoTableData { get { return GameDataTable.Instance().GetEventInfoData(SelectedEventID); } }
	/// <summary>
	/// Replaced by the callbacks of both the progress request and the reward request. It stays null
	/// until the first request returns.
	/// </summary>
	public EventProgressData EventProgressData { get; private set; }

	public void Initialize()
	{
		if (DemoScript != null)
		{
			DemoScript.Initialize();
		}

		for (int i = 0; i < NSlots.Length; i++)
			NSlots[i].Initialize(EventBingoSlotScript.SLOT_STATE.NONE);

		for (int i = 0; i < HSlots.Length; i++)
			HSlots[i].Initialize(EventBingoSlotScript.SLOT_STATE.NONE);

		for (int i = 0; i < VSlots.Length; i++)
			VSlots[i].Initialize(EventBingoSlotScript.SLOT_STATE.NONE);

		CSlot.Initialize(EventBingoSlotScript.SLOT_STATE.NONE);

		CeremonyEffectObject.SetActive(false);
		PopupScript.gameObject.SetActive(false);
		LastSelectedSlot = null;

		StartCoroutine(InvalidEventCheck_co());
		StartCoroutine(RequestEventProgress_co());
	}

	IEnumerator InvalidEventCheck_co()
	{
		while (true)
		{
			// Checked every frame. A missing or expired event shows a message whose OK closes the
			// board back to the town map.
			if (EventInfoTableData == null || !EventInfoTableData.IsValid(UserDataManager.Instance().Now))
			{
				yield return MessageBox.ShowOk("Text_EVENT_ETC_CloseDate", (bool b) => { OnClose(); });
			}
			yield return null;
		}
	}

	public void Refresh()
	{
		List<EventBingoSlotScript> list = new List<EventBingoSlotScript>();

		for (int i = 0; i < NSlots.Length; i++)
			list.Add(NSlots[i]);

		for (int i = 0; i < HSlots.Length; i++)
			list.Add(HSlots[i]);

		for (int i = 0; i < VSlots.Length; i++)
			list.Add(VSlots[i]);

		list.Add(CSlot);

		for (int i = 0; i < list.Count; i++)
		{
			EventBingoSlotScript slot = list[i];

			EventBingoSlotScript.SLOT_STATE state = EventBingoSlotScript.SLOT_STATE.NONE;

			// Slots whose progress entry is missing get null here and keep their current state.
			if (slot.EventTriggerProgressData == null)
			{
				continue;
			}

			// A collected reward takes precedence over finish: reward true gives COMPLETE,
			// otherwise finish true gives REWARD, otherwise PLAYING.
			if (slot.EventTriggerProgressData.reward)
			{
				state = EventBingoSlotScript.SLOT_STATE.COMPLETE;
			}
			else if (slot.EventTriggerProgressData.finish)
			{
				state = EventBingoSlotScript.SLOT_STATE.REWARD;
			}
			else
			{
				state = EventBingoSlotScript.SLOT_STATE.PLAYING;
			}

			bool isRewardableType = slot.Type == EventBingoSlotScript.SlotType.LineSlot || slot.Type == EventBingoSlotScript.SlotType.FinalSlot;

			// The old state must be read before Initialize overwrites State, because the
			// transitions below compare the two.
			EventBingoSlotScript.SLOT_STATE oldState = slot.State;
			EventBingoSlotScript.SLOT_STATE newState = state;

			slot.Initialize(state);
			// Only a Line or Final slot moving from PLAYING to REWARD in this refresh gets the
			// animated effects. Initialize has already run the looping effect in immediate mode,
			// and here it is played animated alongside the one-shot effect.
			if (isRewardableType && oldState == EventBingoSlotScript.SLOT_STATE.PLAYING && newState == EventBingoSlotScript.SLOT_STATE.REWARD)
			{
				PlayRewardableAlwaysEffect(slot, false);
				PlayRewardableOnceEffect(slot);
			}

			// A final slot going from REWARD to COMPLETE, as after a successful reward request,
			// starts the ceremony through the slot's board reference.
			if (slot.Type == EventBingoSlotScript.SlotType.FinalSlot && oldState == EventBingoSlotScript.SLOT_STATE.REWARD && newState == EventBingoSlotScript.SLOT_STATE.COMPLETE)
			{
				slot.BingoScript.PlayCeremony();
			}
		}

		if (EventInfoTableData != null)
		{
			System.DateTime startTime = System.Convert.ToDateTime(EventInfoTableData.EventStartDate);
			System.DateTime endTime = System.Convert.ToDateTime(EventInfoTableData.EventEndDate);
			DateLabel.text = string.Format("{0}~\n{1}", startTime, endTime);
		}
	}

	public void OnClose()
	{
		Close(true);
	}

	/// <summary>
	/// Passing true switches to the map view and false to the world map. The popup is closed first
	/// either way, and nothing else happens when the UI root has no WorldMapScript.
	/// </summary>
	public void Close(bool toTown)
	{
		PopupScript.OnClose();

		WorldMapScript worldMapScript = UtilFunctions.GetUIRoot().GetComponent<WorldMapScript>();
		if (worldMapScript)
		{
			if (toTown)
			{
				worldMapScript.SwitchBingoToMap();
			}
			else
			{
				worldMapScript.SwitchBingoToWorldMap();
			}
		}
	}

	public void ClickBingoSlot(EventBingoSlotScript slot)
	{
		LastSelectedSlot = slot;
		PopupScript.Initialize();
		PopupScript.gameObject.SetActive(true);
	}

	public void ClickBingoSlotReward(EventBingoSlotScript slot)
	{
		if (!slot.IsRequestRewardWorking)
		{
			StartCoroutine(RequestEventReward_co(slot));
		}
	}

	public void StartCeremony()
	{
		CeremonyEffectObject.SetActive(true);
	}

	public void StopCeremony()
	{
		CeremonyEffectObject.SetActive(false);
	}

	IEnumerator RequestEventProgress_co()
	{
		GameObject loading = UtilFunctions.GetLoadingProgress(0);
		// The callback stores the data whatever the success flag is. If the data is null, Refresh
		// skips every slot.
		yield return StartCoroutine(UserDataManager.Instance().GetEventProgress(SelectedEventID, (bool success, EventProgressData data) =>
			{
				EventProgressData = data;
			}));
		loading.SendMessage("SetDestroy");

		Refresh();
	}

	IEnumerator RequestEventReward_co(EventBingoSlotScript slot)
	{
		if (slot == null || slot.EventTriggerProgressData == null)
		{
			yield break;
		}

		if (slot.EventTriggerProgressData.reward)
		{
			slot.IsRequestRewardWorking = true;
			yield break;
		}

		if (slot.IsRequestRewardWorking)
		{
			yield break;
		}
		slot.IsRequestRewardWorking = true;

		PopupScript.OnClose();

		GameObject loading = UtilFunctions.GetLoadingProgress(0);
		bool isSuccess = false;
		// The reward response also carries fresh progress, which replaces EventProgressData so
		// that the Refresh below shows the collected state.
		yield return StartCoroutine(UserDataManager.Instance().GetEventReward(SelectedEventID, slot.TriggerID,
			(bool success, EventProgressData data) =>
			{
				isSuccess = success;
				EventProgressData = data;
			}));
		loading.SendMessage("SetDestroy");

		if (isSuccess)
		{
			yield return MessageBox.ShowOk("Text_EVENT_ETC_Reward_Mailbox", (bool success) => { /*nothing to do*/ });

			if (slot.ClearCoverObject)
			{
				slot.ClearCoverObject.SetActive(true);
			}

			if (slot.ClearStampEffect)
			{
				slot.ClearStampEffect.SetActive(true);
			}
			// Waits for the stamp's scale tween to finish before refreshing. The finished callback
			// is cleared afterwards so that it does not outlive this run.
			if (slot.ClearStampEffect)
			{
				TweenScale tween = slot.ClearStampEffect.GetComponent<TweenScale>();
				if (tween)
				{
					bool delayTween = true;
					tween.SetOnFinished(() => { delayTween = false; });
					tween.ResetToBeginning();
					tween.PlayForward();
					while (delayTween)
					{
						yield return null;
					}
					tween.onFinished.Clear();
				}
			}

			Refresh();
		}
		else
		{
			// On failure the flag stays set for one second, ignoring repeated taps before another
			// request is allowed. On success it stays set.
			yield return new WaitForSeconds(1.0f);
			slot.IsRequestRewardWorking = false;
		}
	}

	public Coroutine PlayRewardableAlwaysEffect(EventBingoSlotScript slot, bool immediatly)
	{
		return StartCoroutine(PlayRewardableAlwaysEffect_co(slot, immediatly));
	}

	public Coroutine PlayRewardableOnceEffect(EventBingoSlotScript slot)
	{
		return StartCoroutine(PlayRewardableOnceEffect_co(slot));
	}

	public Coroutine PlayCeremony()
	{
		return StartCoroutine(PlayFinalBingoComplete_co());
	}


	IEnumerator PlayRewardableAlwaysEffect_co(EventBingoSlotScript slot, bool immediatly)
	{
		if (slot == null || slot.RewardableAlwaysEffect == null)
		{
			yield break;
		}

		slot.RewardableAlwaysEffect.SetActive(true);
		UITweener[] tweens = slot.RewardableAlwaysEffect.GetComponentsInChildren<UITweener>();

		// Counts the tweens still playing: each started tween adds one and its finished callback
		// subtracts one. With three tweens, the wait ends after the third finishes, and an empty
		// array skips the wait.
		int endCount = 0;

		if (immediatly)
		{
			// Immediate mode plays nothing: each tween is enabled only long enough for
			// SetEndToCurrentValue, then disabled again.
			for (int i = 0; i < tweens.Length; i++)
			{
				UITweener tween = tweens[i];
				tween.enabled = true;
				tween.SetEndToCurrentValue();
				tween.enabled = false;
			}
		}
		else
		{
			for (int i = 0; i < tweens.Length; i++)
			{
				UITweener tween = tweens[i];
				if (tweens[i])
				{
					endCount++;
					tween.enabled = true;
					tween.SetOnFinished(() => { --endCount; });
					tween.ResetToBeginning();
					tween.PlayForward();
				}
			}

			while (tweens.Length > 0)
			{
				if (endCount == 0)
				{
					break;
				}
				yield return null;
			}
		}

		for (int i = 0; i < tweens.Length; i++)
		{
			UITweener tween = tweens[i];
			tween.enabled = false;
			tween.onFinished.Clear();
		}
	}

	IEnumerator PlayRewardableOnceEffect_co(EventBingoSlotScript slot)
	{
		if (slot == null || slot.RewardableOnceEffect == null)
		{
			yield break;
		}

		slot.RewardableOnceEffect.SetActive(true);
		UITweener[] tweens = slot.RewardableOnceEffect.GetComponentsInChildren<UITweener>();

		int endCount = 0;

		for (int i = 0; i < tweens.Length; i++)
		{
			UITweener tween = tweens[i];
			if (tweens[i])
			{
				endCount++;
				tween.SetOnFinished(() => { --endCount; });
				tween.ResetToBeginning();
				tween.PlayForward();
			}
		}

		while (tweens.Length > 0)
		{
			if (endCount == 0)
			{
				break;
			}
			yield return null;
		}

		for (int i = 0; i < tweens.Length; i++)
		{
			UITweener tween = tweens[i];
			tween.onFinished.Clear();
		}

		// Unlike the looping effect, the one-shot effect object is hidden once all its tweens
		// finish.
		slot.RewardableOnceEffect.SetActive(false);
	}

	IEnumerator PlayFinalBingoComplete_co()
	{
		StartCeremony();

		yield return new WaitForSeconds(4.0f);

		StopCeremony();
	}
}
