/*
 * Drives the challenge-event screen, whose steps come in three difficulty levels. Awake hides the
 * panels and attaches the StepLevelButton and AdditionalButton components that later lookups
 * depend on. Open records the event ID, starts an expiry poll, fills the static texts and asks
 * UserDataManager for the player's progress. Once progress arrives, AllUpdateStepLevel picks the
 * level to show, enables level buttons, fills the step slots and the completion-reward button, and
 * shows the screen. resultProgressData is the shared state every refresh reads; a reward claim
 * replaces it with the server reply and refreshes again without auto-focus.
 */
using System;
using System.Text;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Daikon.ExtensionMethod;

namespace EventChallenge
{
	/// <summary>
	/// 도전형 이벤트 UI.
	/// </summary>
	public class EventChallengeScript : MonoBehaviour
	{
		/// <summary>
		/// Inspector pairing of a level button with the step level it selects; Awake copies the
		/// level onto a StepLevelButton component on that button.
		/// </summary>
		[Serializable]
		public struct StepButtonGroupData
		{
			public E_StepLevel stepLevel;
			public UIButton button;
		}
		[Serializable]
		public struct StepButtonEffectGroup
		{
			public E_StepLevel stepLevel;
			public GameObject obj;
		}
		
		/// <summary>
		/// Runtime tag read back by GetComponent in click handlers and button lookups, so it must
		/// be on every level button before those run.
		/// </summary>
		public class StepLevelButton : MonoBehaviour
		{
			public E_StepLevel stepLevel = E_StepLevel.NORMAL;
		}
		
		/// <summary>
		/// Holds the event and trigger IDs of the completion reward currently shown;
		/// UpdateAdditionalButton fills them and OnClickAdditional reads them.
		/// </summary>
		public class AdditionalButton : MonoBehaviour
		{
			public string TriggerID;
			public string EventID;
		}
		
		[SerializeField]
		private StepButtonGroupData[] buttonStepGroup;
		[SerializeField]
		private StepButtonEffectGroup[] buttonEffectGroup;
		[SerializeField]
		private GameObject additionalBufferEffect;

		[SerializeField]
		private GameObject MainContainerRoot;
		[SerializeField]
		private UIGrid gridStepSlot;
		[SerializeField]
		private UIGrid gridStepButton;
		
		[SerializeField]
		private UIButton btnAdditional;
		[SerializeField]
		private UILabel labelAdditionEnable;
		[SerializeField]
		private UILabel labelAdditionDiable;

		[SerializeField]
		private UILabel labelTitle;
		[SerializeField]
		private UILabel labelEventDateTitle;
		[SerializeField]
		private UILabel labelEventDate;
		[SerializeField]
		private UILabel labelChallengeRuleTitle;
		[SerializeField]
		private UILabel labelChallengeDesc;
		[SerializeField]
		private EventChallengePopupScript popupScript;
		[SerializeField]
		private GameObject finalCompleteEffect;
		
		/// <summary>
		/// Latest progress from the server; it is null while a request is pending or after a failed
		/// one, and then AllUpdateStepLevel does nothing.
		/// </summary>
		private EventProgressData resultProgressData = null;
		
		private string openEventID = string.Empty;
		/// <summary>
		/// Level whose slots are on screen; it is kept across refreshes when AllUpdateStepLevel
		/// runs without auto-focus.
		/// </summary>
		private E_StepLevel selectStepLevel = E_StepLevel.NORMAL;
		
		/// <summary>
		/// 이벤트 난이도 단계.
		/// </summary>
		public enum E_StepLevel : int // Normal, Hard, Hell 
		{
			/// <summary>
			/// Values are spaced by 3 so EnableStepButton can walk NORMAL, HARD and HELL by adding
			/// 3.
			/// </summary>
			NONE = -1,
			NORMAL = 1,
			HARD = 4,
			HELL = 7,
		}
		
		public const int MAX_STEP_COUNT = 3;
		public const string TRIGGER_ID_FORMAT = "STEP_{0}";
		
		private void Awake()
		{
			System.Action initPrimaryButton = () =>
			{
				if(MainContainerRoot != null)
				{
					MainContainerRoot.gameObject.SetActive(false);
				}
				
				// A StepLevelButton is added where missing and its level is overwritten from the
				// inspector array, so later lookups see the configured level.
				if(this.buttonStepGroup != null)
				{
					for(int index = 0; index < buttonStepGroup.Length; index++)
					{
						StepButtonGroupData stepButtonGroupData = buttonStepGroup[index];
						StepLevelButton levelButton = stepButtonGroupData.button.GetComponent<StepLevelButton>();
					
						if(levelButton == null)
						{
							levelButton = stepButtonGroupData.button.gameObject.AddComponent<StepLevelButton>();
						}
					
						levelButton.stepLevel = this.buttonStepGroup[index].stepLevel;
					}
				}

				AdditionalButton additionalButton = this.btnAdditional.GetComponent<AdditionalButton>();
				if(additionalButton == null)
				{
					// The added component starts with empty IDs until UpdateAdditionalButton fills
					// them.
					this.btnAdditional.gameObject.AddComponent<AdditionalButton>();
				}
				
				for(int index = 0; index < this.buttonEffectGroup.Length; index++)
				{
					this.buttonEffectGroup[index].obj.SetActive(false);
				}
				
				if(this.popupScript != null)
				{
					this.popupScript.Hide();
				}
				
				if(this.finalCompleteEffect != null)
				{
					this.finalCompleteEffect.SetActive(false);
				}
			};
			initPrimaryButton();
		}
		/// <summary>
		/// 열기.
		/// </summary>
		public void Open(string openEventID)
		{
			this.openEventID = openEventID;
			// The poll runs each frame while this object stays active; Close deactivates the
			// object, which in Unity also stops this coroutine.
			StartCoroutine(InvalidEventCheck());

			// Titles and the date range are filled right away, before the progress request below
			// completes.
			this.Initialize();
			
			System.Action initFilterState = () =>
			{
				this.AllUpdateStepLevel();
			};
			// The level refresh is passed as a callback so it runs only after progress has arrived
			// successfully.
			StartCoroutine(RequestEventProgress(this.openEventID, initFilterState));
		}
		
		public void Close()
		{
			// The screen is hidden first; with no WorldMapScript on the UI root it simply stays
			// hidden.
			this.Hide();
			WorldMapScript worldMapScript = UtilFunctions.GetUIRoot().GetComponent<WorldMapScript>();
			if(worldMapScript == null)
			{
				return;
			}
			worldMapScript.CloseEventChallenge();
		}
		
		/// <summary>
		/// Passed to the popup as its close callback after a shortcut move; visibility is left to
		/// WorldMapScript.SwitchEventChallengeToWorldMap.
		/// </summary>
		private void CloseFromPopup()
		{
			WorldMapScript worldMapScript = UtilFunctions.GetUIRoot().GetComponent<WorldMapScript>();
			if(worldMapScript == null)
			{
				return;
			}
			
			worldMapScript.SwitchEventChallengeToWorldMap();
		}
		
		private void Show()
		{
			this.gameObject.SetActive(true);
		}
		
		private void Hide()
		{
			this.gameObject.SetActive(false);
		}
		
		#region CB EVENTFUNCTION
		public void OnClickStepLevelButton()
		{
			if(UIButton.current == null)
			{
				return;
			}
			
			// OnClickClose also clears the popup's remembered trigger, so the next slot tap opens
			// it fresh.
			popupScript.OnClickClose();
			StepLevelButton levelButton = UIButton.current.gameObject.GetComponent<StepLevelButton>();
			
			ChangeNextStepLevel(levelButton.stepLevel);
		}
		
		public void OnClickStepSlot()
		{
			if(UIButton.current == null)
			{
				return;
			}
			
			// Hide, unlike OnClickClose, keeps the popup's remembered trigger: a second tap on the
			// same slot makes Initialize close the popup, and a third tap opens it again.
			this.popupScript.Hide();
			EventChallengeStepSlot slot = UIButton.current.GetComponent<EventChallengeStepSlot>();
			// Only slots in the Proceeding state open the detail popup.
			if(slot.CurrentState != EventChallengeStepSlot.E_StateLayer.Proceeding)
			{
				return;
			}
			
			EventTriggerData data = slot.TriggerData;
			if(data == null)
			{
				return;
			}
			
			this.popupScript.Initialize(data, CloseFromPopup);

			EventTriggerProgressData progressData;
			// With a progress entry the popup shows its count and goal; otherwise it keeps the 0
			// count set by Initialize.
			if(resultProgressData.trigger.TryGetValue(data.TriggerID, out progressData))
			{
				this.popupScript.UpdateFromProgressData(progressData);
			}
		}

		public void OnClickAdditional()
		{
			if(UIButton.current == null)
			{
				return;
			}
			
			// The IDs come from the last UpdateAdditionalButton call for the selected level.
			AdditionalButton additional = this.btnAdditional.GetComponent<AdditionalButton>();
			
			StartCoroutine(RequestEventReward(additional.EventID, additional.TriggerID,  () =>
			{
				// Passing false keeps the currently selected level instead of jumping to the
				// reached one.
				AllUpdateStepLevel(false);
				
				StartCoroutine(FinalCompleteEffectPlay());
			}));	
		}
		#endregion
		
		/// <summary>
		/// 초기화.
		/// </summary>
		/// <returns>이벤트 없으면 false</returns>
		private bool Initialize()
		{
			GameObject loading = UtilFunctions.GetLoadingProgress(0);
			
			// Records NORMAL as opened for this event each time the screen opens.
			EventChallengeScript_Helper.SaveOpenState(this.openEventID, E_StepLevel.NORMAL, true);

			EventInfoData eventInfoData = EventChallengeScript_Helper.GetEventInfoData(this.openEventID);
			if(eventInfoData == null)
			{
				return false;
			}
			
			UpdateBaseUI(eventInfoData);
			loading.SendMessage("SetDestroy");
			return true;
		}
		
		private void UpdateBaseUI(EventInfoData eventInfoData)
		{
			this.labelTitle.text = EventUtility.GetEventKindName(EVENT_KIND.CHALLENGE);
			
			this.labelEventDateTitle.text = Localization.Get ("Text_EVENT_ETC_OpenDate");
			DateTime startDateTime = System.Convert.ToDateTime(eventInfoData.EventStartDate);
			DateTime endDateTime = System.Convert.ToDateTime(eventInfoData.EventEndDate);
			string strDateInfo = string.Format("{0}~\n{1}", startDateTime.ToString(), endDateTime.ToString());
			this.labelEventDate.text = strDateInfo;
			
			this.labelChallengeRuleTitle.text = Localization.Get("Text_EVENT_ETC_Rule");
			this.labelChallengeDesc.text = EventUtility.GetEventKindRule(EVENT_KIND.CHALLENGE);
			
			UIButton[] levelButtons = this.gridStepButton.GetComponentsInChildren<UIButton>(true);
			if(levelButtons != null)
			{
				for(int index = 0; index < levelButtons.Length; index++)
				{
					UILabel[] labels = levelButtons[index].GetComponentsInChildren<UILabel>(true);
					if(labels != null && labels.Length > 0)
					{
						StepLevelButton levelButton = levelButtons[index].GetComponent<StepLevelButton>();
						// Both labels get the same text, keyed by the enum name; HARD, for
						// example, uses Text_EVENT_ETC_CHALLENGE_StepName_HARD.
						string localKey = string.Format("Text_EVENT_ETC_CHALLENGE_StepName_{0}", levelButton.stepLevel.ToString());
						labels[0].text = Localization.Get(localKey);
						labels[1].text = Localization.Get(localKey);
					}
				}
			}
		}
		
		private void OnClickSlotReward(EventChallengeStepSlot slot)
		{
			if(slot == null)
			{
				return;
			}

			// On success the shared progress has already been replaced by the reply, so the
			// refresh shows the claimed reward before the stamp effect plays.
			StartCoroutine(RequestEventReward(slot.TriggerData.EventID, slot.TriggerData.TriggerID, () =>
			{
				AllUpdateStepLevel(false);
				
				slot.PlayStampEffect();
			}));	
		}

		/// <summary>
		/// 단계 변경 및 저장.
		/// </summary>
		/// <param name="stepLevel"></param>
		private void ChangeNextStepLevel(E_StepLevel stepLevel)
		{	
			// The first visit to a level saves it as opened and runs PlayEffectButton, which
			// begins by clearing every level-button effect.
			if(EventChallengeScript_Helper.IsOpenState(stepLevel) == false)
			{
				EventChallengeScript_Helper.SaveOpenState(this.openEventID, stepLevel, true);
				this.PlayEffectButton(stepLevel);
			}
			this.SelectUpdateStepLevel(stepLevel);
			this.selectStepLevel = stepLevel;
		}
		
		/// <summary>
		///  도전형 이벤트 슬롯.
		/// </summary>
		/// <param name="slotIndex"></param>
		private void UpdateStepSlot(int slotIndex, string currentKey, EventTriggerProgressData currentData)
		{
			// Slots are matched by position; a slotIndex past the slot count leaves everything
			// unchanged.
			EventChallengeStepSlot[] stepSlots = gridStepSlot.GetComponentsInChildren<EventChallengeStepSlot>(true);
			if(stepSlots == null)
			{
				return;
			}
			
			EventTriggerData currentTriggerTable = GameDataTable.Instance().GetEventTriggerData(this.openEventID, currentKey);
			if(currentTriggerTable == null)
			{
				return;
			}
			// 일단 로컬 함수.
			System.Func<int, EventChallengeStepSlot> FindSlotIndex = (index) =>
			{
				if(index >= stepSlots.Length)
				{
					return null;
				}
				return stepSlots[index];
			};
			System.Func<string, EventTriggerProgressData> FindTriggerResult = (key) =>
			{
				EventTriggerProgressData progressVal;
				if(this.resultProgressData.trigger.TryGetValue(key, out progressVal) == false)
				{
					return null;
				}
				return progressVal;
			};
			
			EventChallengeStepSlot targetSlot = FindSlotIndex(slotIndex);
			if(targetSlot == null)
			{
				return;
			}

			targetSlot.Initialize(currentTriggerTable, this.OnClickSlotReward);
			// The previous progress is looked up in the same progress dictionary, using the
			// trigger table's StartVal as the key; a missing key passes null.
			EventTriggerProgressData prevData = FindTriggerResult(currentTriggerTable.StartVal);
			
			targetSlot.UpdateProgress(prevData, currentData);
		}
		
		private void UpdateAdditionalButton(string triggerKey)
		{
			EventTriggerData triggerTable = GameDataTable.Instance().GetEventTriggerData(this.openEventID, triggerKey);
			if(triggerTable == null)
			{
				return;
			}
		
			List<EventRewardData> reward = new List<EventRewardData>();
			if(GameDataTable.Instance().GetEventRewardData(triggerTable.EventID, triggerTable.TriggerID, ref reward) == false)
			{
				return;
			}
					
			StringBuilder rewardName = new StringBuilder();
			// Reward texts are joined with "+", so two rewards A and B read "A+B".
			for(int index = 0; index < reward.Count; index++)
			{
				EventRewardData currentReward = reward[index];
				if(0 < index)
				{
					rewardName.Append("+");
				}
				string name = EventUtility.GetRewardText(currentReward);
				rewardName.Append(name);
			}
			labelAdditionEnable.text = rewardName.ToString();
			labelAdditionDiable.text = rewardName.ToString();
			
			AdditionalButton additionalButton = this.btnAdditional.GetComponent<AdditionalButton>();
			additionalButton.TriggerID = triggerTable.TriggerID;
			additionalButton.EventID = triggerTable.EventID;
			
			// 기본값.
			this.btnAdditional.isEnabled = false;
			// 유저 진행도에 따라 보상 버튼 활성화.
			if(this.resultProgressData != null)
			{
				EventTriggerProgressData progress;
				// If progress is loaded but has no entry for this key, the button stays disabled
				// and the labels and effect keep their previous visibility.
				if(this.resultProgressData.trigger.TryGetValue(triggerKey, out progress) == false)
				{
					return;
				}
				// 도전을 끝내지 못함
				if(progress.finish == false)
				{
					this.btnAdditional.isEnabled = false;
					this.additionalBufferEffect.SetActive(false);
					this.labelAdditionDiable.gameObject.SetActive(!this.btnAdditional.isEnabled);
					this.labelAdditionEnable.gameObject.SetActive(this.btnAdditional.isEnabled);
					return;
				}
				// 도전을 끝내고 보상 받지 않음.
				if(progress.reward == false)
				{
					// Finished but unclaimed is the only state that enables the button and its
					// effect; the label pair below always mirrors isEnabled.
					this.btnAdditional.isEnabled = true;
					this.additionalBufferEffect.SetActive(true);
				}
				// 도전을 끝내고 보상 받음.
				else
				{
					this.btnAdditional.isEnabled = false;
					this.additionalBufferEffect.SetActive(false);
				}
				this.labelAdditionDiable.gameObject.SetActive(!this.btnAdditional.isEnabled);
				this.labelAdditionEnable.gameObject.SetActive(this.btnAdditional.isEnabled);
			}
		}
		
		/// <summary>
		/// 단계별 버튼 활성화.
		/// </summary>
		/// <param name="stepLevel"></param>
		private void EnableStepButton(E_StepLevel stepLevel)
		{
			// Every level button is disabled first, and then levels from NORMAL up to stepLevel
			// are re-enabled.
			UIButton[] buttonArray = this.gridStepButton.GetComponentsInChildren<UIButton>(true);
			for(int index = 0; index < buttonArray.Length; index++)
			{
				buttonArray[index].isEnabled = false;
			}
			
			System.Func<E_StepLevel, UIButton> FindStepLevelButton = (level) =>
			{
				UIButton[] arrayBtn = this.gridStepButton.GetComponentsInChildren<UIButton>(true);
				for(int index = 0; index < arrayBtn.Length; index++)
				{
					StepLevelButton levelBtn = arrayBtn[index].GetComponent<StepLevelButton>();
					if(levelBtn.stepLevel == level)
					{
						return arrayBtn[index];
					}
				}
				return null;
			};

			// Adding 3 walks 1, 4, 7: for HARD (4) the loop enables NORMAL and HARD and stops at
			// 7, and for NONE (-1) it enables nothing.
			for(E_StepLevel level = E_StepLevel.NORMAL; level <= stepLevel; level += 3)
			{
				UIButton targetButton = FindStepLevelButton(level);
				if(targetButton == null)
				{
					continue;
				}
				
				targetButton.isEnabled = true;
			}
		}

		/// <summary>
		/// 모든 항목 초기화.
		/// </summary>
		private void AllUpdateStepLevel(bool isAutoFocus = true)
		{
			if(this.resultProgressData == null)
			{
				return;
			}
			
			// currentStep is the level the progress has reached; when that level is not yet
			// opened, the view falls back to the previous level while nextStep keeps the reached
			// one.
			E_StepLevel currentStep = EventChallengeScript_Helper.GetCurrentStepLevel(this.openEventID, this.resultProgressData);
			E_StepLevel nextStep = currentStep;
			bool isOpenNext = EventChallengeScript_Helper.IsOpenState(currentStep);
			if(isOpenNext == false)
			{
				currentStep = EventChallengeScript_Helper.PrevStepLevel(currentStep);
			}
			
			if(isAutoFocus)
			{
				// Auto-focus prompts only when the reached level is still unopened, and the level
				// changes only when the prompt callback gets true.
				if(EventChallengeScript_Helper.IsOpenState(nextStep) == false)
				{
					StartCoroutine(OpenPopupNextLevel((b) =>
					{
						if(b)
						{
							ChangeNextStepLevel(nextStep);
						}
					}));
				}
			}
			else
			{
				// Without auto-focus the current selection is kept, as after a reward claim.
				currentStep = this.selectStepLevel;
			}
			
			// Buttons up to the reached level are enabled and its effect is shown if it is still
			// unopened, while the slots show currentStep.
			EnableStepButton(nextStep);
			SelectUpdateStepLevel(currentStep);
			PlayEffectButton(nextStep);

			MainContainerRoot.gameObject.SetActive(true);
			this.Show();
			this.selectStepLevel = currentStep;
		}
		
		private bool PlayEffectButton(E_StepLevel stepLevel)
		{
			// All effects are hidden first, so at most the matching level's effects stay active;
			// the return value says whether any were found.
			for(int index = 0; index < buttonEffectGroup.Length; index++)
			{
				buttonEffectGroup[index].obj.SetActive(false);
			}
			
			// 열려있으면..
			if(EventChallengeScript_Helper.IsOpenState(stepLevel))
			{
				return false;
			}
			
			bool findEffects = false;
			for(int index = 0; index < buttonEffectGroup.Length; index++)
			{
				if(buttonEffectGroup[index].stepLevel == stepLevel)
				{
					buttonEffectGroup[index].obj.SetActive(true);
					findEffects = true;
				}
			}
			
			return findEffects;
		}

		/// <summary>
		/// 스테이지 버튼 스위치 ON.
		/// </summary>
		private void SwitchButton(E_StepLevel stepLevel)
		{
			System.Action<UILabel[], string, bool> showChildren = (obj, name, enable) =>
			{
				for(int index = 0; index < obj.Length; index++)
				{
					if(obj[index].gameObject.name == name)
					{
						obj[index].gameObject.SetActive(enable);
					}
				}
			};
			
			// The matching button gets the on sprite and its Enable_Label children, and the others
			// get the off sprite and Disable_Label, matched by GameObject name.
			for(int index = 0; index < buttonStepGroup.Length; index++)
			{
				UILabel[] uiLabels = buttonStepGroup[index].button.GetComponentsInChildren<UILabel>(true);
				if(buttonStepGroup[index].stepLevel == stepLevel)
				{
					buttonStepGroup[index].button.normalSprite = "guild_tab_on";
					showChildren(uiLabels, "Enable_Label", true);
					showChildren(uiLabels, "Disable_Label", false);
				}
				else
				{
					buttonStepGroup[index].button.normalSprite = "guild_tab_off";
					showChildren(uiLabels, "Enable_Label", false);
					showChildren(uiLabels, "Disable_Label", true);
				}
			}
		}

		/// <summary>
		/// 단계 선택.
		/// </summary>
		/// <param name="stepLevel"></param>
		private void SelectUpdateStepLevel(E_StepLevel stepLevel)
		{
			List<KeyValuePair<string, EventTriggerProgressData>> triggerLevel = EventChallengeScript_Helper.GetTrggigerData(stepLevel, this.openEventID, this.resultProgressData);
			
			// Slot i shows the i-th trigger of the level; slots beyond the list keep what they
			// showed before.
			for(int index = 0; index < triggerLevel.Count; index++)
			{
				KeyValuePair<string, EventTriggerProgressData> levelInfo = triggerLevel[index];
				UpdateStepSlot(index, levelInfo.Key, levelInfo.Value);
			}
			
			SwitchButton(stepLevel);
			
			// The completion-reward button is refreshed for the same level.
			string triggerID = EventChallengeScript_Helper.GetAdditionalTriggerKey(stepLevel);
			UpdateAdditionalButton(triggerID);
		}
		
		private IEnumerator InvalidEventCheck()
		{
			while(true)
			{
				EventInfoData eventInfoData = EventChallengeScript_Helper.GetEventInfoData(this.openEventID);
				// A null event info does not count as expired; only a loaded event that is invalid
				// at UserDataManager's Now brings up the message.
				if(eventInfoData != null && eventInfoData.IsValid(UserDataManager.Instance().Now) == false)
				{
					// Close runs from the OK callback and deactivates this object.
					yield return MessageBox.ShowOk("Text_EVENT_ETC_CloseDate", (isOk) =>
					{
						Close();
					});
				}
				yield return null;
			}
		}
		
		/// <summary>
		/// 다음 난이도 팝 업.
		/// </summary>
		private IEnumerator OpenPopupNextLevel(System.Action<bool> callBack)
		{
			// isOk is set inside the message box callback and passed on after the box's coroutine
			// finishes.
			bool isOk = false;
			yield return MessageBox.ShowYesNo("Text_EVENT_ETC_CHALLENGE_NextStep", (isYes) =>
			{
				isOk = !isYes;
			});
			if(callBack != null)
			{
				callBack(isOk);
			}
		}
		
		/// <summary>
		/// 이벤트 달성도 요청.
		/// </summary>
		/// <param name="eventID"></param>
		/// <param name="callBack"></param>
		private IEnumerator RequestEventProgress(string eventID, System.Action callBack)
		{
			// The container stays hidden until the callback's AllUpdateStepLevel shows it again.
			MainContainerRoot.SetActive(false);
			GameObject loading = UtilFunctions.GetLoadingProgress(0);
			// Cleared so that no refresh uses old progress while the request runs.
			resultProgressData = null;
			
			bool isSuccess = false;
			yield return StartCoroutine(UserDataManager.Instance().GetEventProgress(eventID, (success, r) =>
            {
				isSuccess = success;
				resultProgressData = r;
			}));
			
			if(isSuccess == false)
			{
				// On failure the loading indicator is removed and the main container stays
				// hidden.
				loading.SendMessage("SetDestroy");
				yield break;
			}
			
			// The callback runs before the loading indicator is removed.
			if(callBack != null)
			{
                callBack();
            }
			
			loading.SendMessage("SetDestroy");
		}
			
		/// <summary>
		/// 보상 요청.
		/// </summary>
		/// <param name="eventID"></param>
		/// <param name="triggerID"></param>
		private IEnumerator RequestEventReward(string eventID, string triggerID, System.Action callBack)
		{
			popupScript.Hide();
			
			GameObject loading = UtilFunctions.GetLoadingProgress(0);
			
			bool isSuccess = false;
			// 획득한 상태를 갱신 하기 때문에, 다시 받아 올 필요 없음..
			yield return StartCoroutine (UserDataManager.Instance().GetEventReward(eventID, triggerID, (success, data) => 
			{
	            isSuccess = success;

				resultProgressData = data;
			}));
			
			loading.SendMessage("SetDestroy");
			popupScript.Hide();
			
			// On failure no message is shown and the callback never runs.
			if(isSuccess)
			{
				yield return MessageBox.ShowOk("Text_EVENT_ETC_Reward_Mailbox", (success) =>
				{
				});
				
				if(callBack != null)
				{
	                callBack();
	            }
			}
		}
		
		/// <summary>
		/// 보상 임시 이펙트.
		/// </summary>
		/// <returns></returns>
		private IEnumerator FinalCompleteEffectPlay()
		{
			finalCompleteEffect.SetActive(true);
			// The effect stays on for 4 seconds before it is hidden.
			yield return new WaitForSeconds(4.0f);
			finalCompleteEffect.SetActive(false);
		}
	}
}
