/*
 * Runs a festival quest window: after quest data loads it picks a day tab, lists that day's
 * quests, shows overall progress and claims rewards one at a time, all at once, or for the final
 * completion quest. Selecting a tab stores the day and runs RefreshProcess. That filters the
 * category's quests by the day digit in their id and hands them to RefreshQuests to sort, flag as
 * new and choose a detail entry. The list view reads currentQuestInfos, questShowNew and
 * shortcutQuestID through GetObjectCount and OnShowObject, so these are set before the view is
 * repositioned. Each claim coroutine requests the reward, refreshes user data, shows a cloned
 * reward popup, reloads quest info and refreshes the list.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using CSDataLibrary;
using UnityEngine;

public class FestivalEventScript : MonoBehaviour, CListDocInterface
{
	public UILabel TitleLabel;

	public CSEmptyGrid emptyGrid;

	public CSListView view;

	/// <summary>
	/// Index i is the tab for day i + 1; OnToggle parses each toggle's name as that day number.
	/// </summary>
	public FestivalEventDayToggleScript[] Toggles;

	public GameObject allReceiveBtn;

	public GameObject allReceiveBtnOff;

	public QuestDetailSlot FinalReceiveSlot;

	public QuestDetailSlot detailSlot;

	public QuestRewardPopup rewardWindow;

	public GameObject allQuestReceiveBtnOff;

	public UILabel RemainTime;

	public UISprite ProgressBar;

	public UILabel ProgressLabel;

	public GameObject[] TitleIcons;

	/// <summary>
	/// Set in InitProcess; its CurrnetDay limits which day tabs can be selected.
	/// </summary>
	protected FestivalInformation Info;

	/// <summary>
	/// Ids seen for the first time on the latest RefreshQuests, read by OnShowObject to show the
	/// new marker.
	/// </summary>
	protected HashSet<long> questShowNew = new HashSet<long>();

	/// <summary>
	/// Sorted quests of the selected day, excluding the final completion quest; null until the
	/// first refresh.
	/// </summary>
	protected QuestInformation[] currentQuestInfos;

	/// <summary>
	/// Id of the quest shown in the detail slot, or -1 when none is chosen.
	/// </summary>
	public long shortcutQuestID = -1L;

	/// <summary>
	/// Must be set before Initialize; NONE closes the window.
	/// </summary>
	public QUEST_CATEGORY OpenedFestivalCategory;

	protected bool IsAllQuestComplete;

	/// <summary>
	/// 1-based day matched against the day digit of quest ids.
	/// </summary>
	protected int SelectQuestDay = 1;

	public void Initialize(int completedQuestId)
	{
		if (OpenedFestivalCategory == QUEST_CATEGORY.NONE)
		{
			OnClose();
		}
		// The view is given this object as its data source before the coroutine fills
		// currentQuestInfos.
		view.SetDoc(this);
		StartCoroutine(InitProcess(completedQuestId));
	}

	protected IEnumerator InitProcess(int completedQuestId)
	{
		// Quest info is fetched first so FESTIVAL_INFO and the quest lists are current when read
		// below.
		yield return StartCoroutine(UserDataManager.Instance().GetQuestInfo());
		Info = UserDataManager.Instance().FESTIVAL_INFO;
		// All title icons are hidden, then the category's one is enabled; FESTIVAL and FESTIVAL1
		// share icon 0.
		for (int j = 0; j < TitleIcons.Length; j++)
		{
			if ((bool)TitleIcons[j])
			{
				TitleIcons[j].SetActive(false);
			}
		}
		switch (OpenedFestivalCategory)
		{
		case QUEST_CATEGORY.FESTIVAL:
			if ((bool)TitleLabel)
			{
				TitleLabel.text = Localization.Get("Text_QuestMenu_FESTIVAL");
			}
			if (TitleIcons.Length > 0 && (bool)TitleIcons[0])
			{
				TitleIcons[0].SetActive(true);
			}
			break;
		case QUEST_CATEGORY.FESTIVAL1:
			if ((bool)TitleLabel)
			{
				TitleLabel.text = Localization.Get("Text_QuestMenu_FESTIVAL1");
			}
			if (TitleIcons.Length > 0 && (bool)TitleIcons[0])
			{
				TitleIcons[0].SetActive(true);
			}
			break;
		case QUEST_CATEGORY.FESTIVAL2:
			if ((bool)TitleLabel)
			{
				TitleLabel.text = Localization.Get("Text_QuestMenu_FESTIVAL2");
			}
			if (TitleIcons.Length > 1 && (bool)TitleIcons[1])
			{
				TitleIcons[1].SetActive(true);
			}
			break;
		case QUEST_CATEGORY.FESTIVAL3:
			if ((bool)TitleLabel)
			{
				TitleLabel.text = Localization.Get("Text_QuestMenu_FESTIVAL3");
			}
			if (TitleIcons.Length > 2 && (bool)TitleIcons[2])
			{
				TitleIcons[2].SetActive(true);
			}
			break;
		}
		UpdateDaysBtn();
		UpdateNewIconsDays();
		// -1 means no quest was just completed; otherwise the tab of that quest's day is selected.
		if (completedQuestId != -1)
		{
			int firstCompletedDay = FindCompletedDay(completedQuestId);
			Toggles[firstCompletedDay - 1].Toggle.value = true;
		}
		else
		{
			// Restores the day stored by OnToggle, falling back to day 1 when the saved day is
			// beyond the current festival day.
			int SaveDay = PlayerPrefsScript.GetInt("FESTIVAL_DAY", 1);
			if (SaveDay <= Info.CurrnetDay)
			{
				Toggles[SaveDay - 1].Toggle.value = true;
			}
			else
			{
				Toggles[0].Toggle.value = true;
			}
		}
		int i = 0;
		// Waits one frame before the coroutine ends.
		while (i < 1)
		{
			i++;
			yield return null;
		}
	}

	/// <summary>
	/// Reads the fourth decimal digit of the id as the day, e.g. id 1203015 gives "1203015"[3] =
	/// '3', so day 3; a non-digit leaves 0.
	/// </summary>
	protected int FindCompletedDay(int completedQuestId)
	{
		int dayToggleNumber = 0;
		string currentCompleteQuestID = completedQuestId.ToString();
		int.TryParse(currentCompleteQuestID[3].ToString(), out dayToggleNumber);
		return dayToggleNumber;
	}

	protected void Refresh()
	{
		StartCoroutine(RefreshProcess());
	}

	/// <summary>
	/// Progress counts every quest of the category, but only the selected day's non-final quests
	/// are listed.
	/// </summary>
	protected IEnumerator RefreshProcess()
	{
		IEnumerable<QuestInformation> infos = UserDataManager.Instance().GetFestivalQuests(OpenedFestivalCategory);
		float fQuestCount = infos.Count();
		float fQuestFinish = 0f;
		IsAllQuestComplete = false;
		List<QuestInformation> FestivalQuest = new List<QuestInformation>();
		foreach (QuestInformation quest in infos)
		{
			// The final completion quest fills the final slot and counts as finished once it is no
			// longer ACTIVE, which also clears the new icon on every tab.
			if (quest.proto.type == QUEST_TYPE.FESTIVAL_COMPLETE)
			{
				if ((bool)FinalReceiveSlot)
				{
					FinalReceiveSlot.Initialize(quest);
				}
				if (quest.status == QUEST_STATUS.COMPLETED)
				{
					IsAllQuestComplete = true;
				}
				if (quest.status != QUEST_STATUS.ACTIVE)
				{
					for (int j = 0; j < Toggles.Length; j++)
					{
						Toggles[j].SetNewIcon(false);
					}
					fQuestFinish += 1f;
				}
			}
			else
			{
				// Non-final quests count as finished only in FINISH, meaning already claimed.
				if (CheckFestivalDay(quest.proto_id))
				{
					FestivalQuest.Add(quest);
				}
				if (quest.status == QUEST_STATUS.FINISH)
				{
					fQuestFinish += 1f;
				}
			}
		}
		allReceiveBtn.SetActive(IsAllQuestComplete);
		allReceiveBtnOff.SetActive(!IsAllQuestComplete);
		// Example: 10 quests with 4 finished gives fill 0.4 and label "(40%)"; with zero quests
		// the bar stays empty.
		float fillamount = 0f;
		if (fQuestCount > 0f)
		{
			fillamount = fQuestFinish / fQuestCount;
		}
		ProgressBar.fillAmount = fillamount;
		float Result = fillamount * 100f;
		ProgressLabel.text = string.Format("({0}%)", (int)Result);
		// A claimable final quest forces a full bar regardless of the counted ratio.
		if (IsAllQuestComplete)
		{
			ProgressBar.fillAmount = 1f;
			ProgressLabel.text = "(100%)";
		}
		yield return StartCoroutine(RefreshQuests(FestivalQuest.ToArray()));
		yield return null;
	}

	/// <summary>
	/// Compares the id's fourth digit with Dday, or with SelectQuestDay when Dday is 0.
	/// </summary>
	protected bool CheckFestivalDay(long id, int Dday = 0)
	{
		string currentQuestID = id.ToString();
		int SelectQuestToggle = 0;
		int.TryParse(currentQuestID[3].ToString(), out SelectQuestToggle);
		int SelectDday = ((Dday != 0) ? Dday : SelectQuestDay);
		if (SelectQuestToggle == SelectDday)
		{
			return true;
		}
		return false;
	}

	/// <summary>
	/// A day gets the new icon if any of its non-final quests is flagged new and not yet claimed,
	/// or is COMPLETED and waiting to be claimed.
	/// </summary>
	public bool IsNewDayQuest(int Dday)
	{
		bool bResult = false;
		IEnumerable<QuestInformation> infos = UserDataManager.Instance().GetFestivalQuests(OpenedFestivalCategory);
		foreach (QuestInformation quest in infos)
		{
			if (!CheckFestivalDay(quest.proto.id, Dday))
			{
				continue;
			}
			if (quest.proto.type == QUEST_TYPE.FESTIVAL_COMPLETE)
			{
				continue;
			}
			if (quest.bNew && quest.status != QUEST_STATUS.FINISH)
			{
				bResult = true;
				break;
			}
			if (quest.status == QUEST_STATUS.COMPLETED)
			{
				bResult = true;
				break;
			}
		}
		return bResult;
	}

	/// <summary>
	/// Enables tabs up to the current day, e.g. CurrnetDay 3 enables indices 0 to 2 and locks the
	/// rest.
	/// </summary>
	protected void UpdateDaysBtn()
	{
		int selectableIndex = Info.CurrnetDay - 1;
		for (int i = 0; i < Toggles.Length; i++)
		{
			Toggles[i].Init(selectableIndex >= i);
		}
	}

	protected void UpdateNewIconsDays()
	{
		for (int i = 0; i < Toggles.Length; i++)
		{
			Toggles[i].SetNewIcon(IsNewDayQuest(i + 1));
		}
	}

	/// <summary>
	/// Shows the disabled overlay on the claim-all button unless some listed quest is COMPLETED.
	/// </summary>
	protected void ShowAllReceive_DisableBtn()
	{
		bool bStart = true;
		foreach (QuestInformation ques in currentQuestInfos)
		{
			if (ques.status == QUEST_STATUS.COMPLETED)
			{
				bStart = false;
				break;
			}
		}
		allQuestReceiveBtnOff.SetActive(bStart);
	}

	/// <summary>
	/// Clears the world map's festival flag, then returns to the map when the UI root holds a
	/// WorldMapScript, or just hides this window when a result screen exists.
	/// </summary>
	public void OnClose()
	{
		WorldMapScript worlmapScript = UtilFunctions.GetUIRoot().GetComponent<WorldMapScript>();
		ResultScript resultScript = ResultScript.Current;
		WorldMapScript.IsActivedFestivalObj = false;
		if ((bool)worlmapScript)
		{
			worlmapScript.SwitchFestivalToMap();
		}
		else if ((bool)resultScript)
		{
			base.gameObject.SetActive(false);
		}
	}

	/// <summary>
	/// Copies the festival's remaining-time text every frame.
	/// </summary>
	public void Update()
	{
		RemainTime.text = UserDataManager.Instance().FESTIVAL_INFO.RemainTime2;
	}

	/// <summary>
	/// Only the newly checked toggle acts; a day beyond the current festival day is logged and
	/// ignored.
	/// </summary>
	public void OnToggle(UIToggle toggle)
	{
		if (toggle.value)
		{
			int preDayNumber = int.Parse(toggle.name);
			if (Info.CurrnetDay < preDayNumber)
			{
				Debug.LogWarning(string.Format("[Festival] Not Access / User Day : {0} / toggle : {1}", Info.CurrnetDay, preDayNumber));
				return;
			}
			SelectQuestDay = preDayNumber;
			// Stored so InitProcess can reopen the same day next time.
			PlayerPrefsScript.SetInt("FESTIVAL_DAY", SelectQuestDay);
			Refresh();
		}
	}

	public void OnDetailInfo(QuestInfoSlot slot)
	{
		OnDetailInfoForQuest(slot.questInfo);
	}

	/// <summary>
	/// A null quest clears the selection to -1 and still initializes the detail slot with null.
	/// </summary>
	public void OnDetailInfoForQuest(QuestInformation quest)
	{
		if (quest == null)
		{
			shortcutQuestID = -1L;
		}
		else
		{
			shortcutQuestID = quest.id;
		}
		detailSlot.Initialize(quest);
	}

	/// <summary>
	/// Recomputes the tab new icons first, so they also update when the day has no quests.
	/// </summary>
	protected IEnumerator RefreshQuests(QuestInformation[] data)
	{
		UpdateNewIconsDays();
		if (data == null || data.Length == 0)
		{
			OnDetailInfoForQuest(null);
			view.Clear();
			yield break;
		}
		HashSet<long> questNewFlag = UserDataManager.Instance().GetQuestNewFlag();
		List<QuestInformation> forSort = new List<QuestInformation>(data);
		// Order: claimable COMPLETED quests first, claimed FINISH quests last, otherwise the
		// higher id comes first.
		forSort.Sort(delegate(QuestInformation a, QuestInformation b)
		{
			if (a.status == QUEST_STATUS.FINISH && b.status != QUEST_STATUS.FINISH)
			{
				return 1;
			}
			if (a.status != QUEST_STATUS.FINISH && b.status == QUEST_STATUS.FINISH)
			{
				return -1;
			}
			if (a.status == QUEST_STATUS.COMPLETED && b.status != QUEST_STATUS.COMPLETED)
			{
				return -1;
			}
			if (a.status != QUEST_STATUS.COMPLETED && b.status == QUEST_STATUS.COMPLETED)
			{
				return 1;
			}
			if (a.id > b.id)
			{
				return -1;
			}
			return 0;
		});
		data = forSort.ToArray();
		currentQuestInfos = data;
		view.Clear();
		questShowNew.Clear();
		// A quest not in the saved new-flag set is shown as new on this refresh only; its id is
		// then saved, so the next refresh treats it as seen. Claimed quests are skipped.
		foreach (QuestInformation qi in data)
		{
			if (qi.status == QUEST_STATUS.FINISH)
			{
				continue;
			}
			if (!questNewFlag.Contains(qi.id))
			{
				qi.bNew = true;
				questShowNew.Add(qi.id);
			}
			UserDataManager.Instance().AddQuestNewFlag(qi.id);
			qi.bNew = false;
		}
		UserDataManager.Instance().SaveQuestNewFlag();
		// Without a selection the top quest is shown; otherwise the matching quest is reselected,
		// and if none matches the detail slot is left unchanged.
		if (shortcutQuestID == -1)
		{
			QuestInformation topInfo = data[0];
			OnDetailInfoForQuest(topInfo);
		}
		else
		{
			foreach (QuestInformation v in data)
			{
				if (v.id == shortcutQuestID)
				{
					OnDetailInfoForQuest(v);
					break;
				}
			}
		}
		view.Reposition();
		if (view.ScrollView != null)
		{
			view.ScrollView.ResetPosition();
		}
		ShowAllReceive_DisableBtn();
	}

	/// <summary>
	/// Only ACTIVE quests have a shortcut. On the world map the map handles the jump and a failure
	/// shows a lock tooltip with the returned message key.
	/// </summary>
	public void OnShortcut(QuestInfoSlot slot)
	{
		if (!(slot == null) && slot.questInfo.status == QUEST_STATUS.ACTIVE)
		{
			QUEST_SHORTCUT shortCut = slot.questInfo.proto.shortcut_type;
			string errMessageKey = null;
			WorldMapScript wscript = UtilFunctions.GetWorldMapScript();
			if ((bool)wscript)
			{
				if (!wscript.QuestShortCut(slot.questInfo.proto.category, shortCut, out errMessageKey))
				{
					slot.ShowLockTooltip(errMessageKey);
				}
				return;
			}
			// From another screen, flags and the target menu are set first, so the world map can
			// open them after ToWorld.
			if (shortCut == QUEST_SHORTCUT.HERO_FUSION || shortCut == QUEST_SHORTCUT.HERO_AWAKE || shortCut == QUEST_SHORTCUT.HERO_TRANS || shortCut == QUEST_SHORTCUT.ITEM_FUSION || shortCut == QUEST_SHORTCUT.ITEM_GRINDER || shortCut == QUEST_SHORTCUT.HERO_TRANS_FUSION)
			{
				WorldInventoryScript.IsDefeatResultGo = true;
			}
			WorldMapScript.currentMenu = UtilFunctions.ConvertToQuestShortCut(shortCut);
			switch (shortCut)
			{
			case QUEST_SHORTCUT.EXAM:
				// The exam shortcuts also store which difficulty the tower should open with.
				PlayerPrefsScript.SetInt("TowerLastDifficult", (int)DUNGEON_DIFFICULTY.EASY);
				break;
			case QUEST_SHORTCUT.EXAM_HARD:
				PlayerPrefsScript.SetInt("TowerLastDifficult", (int)DUNGEON_DIFFICULTY.HARD);
				break;
			}
			EnterStageScript entrenceScript = UtilFunctions.GetUIRoot().GetComponentInChildren<EnterStageScript>();
			if (entrenceScript != null)
			{
				entrenceScript.ToWorld();
			}
		}
	}

	/// <summary>
	/// Runs only when RefreshProcess found the final quest COMPLETED.
	/// </summary>
	public void OnFinalQuestReceive()
	{
		if (IsAllQuestComplete)
		{
			StartCoroutine(FinalQuestReceiveProcess());
		}
	}

	/// <summary>
	/// Claims the final completion quest of the category, then shows its reward popup and reloads
	/// everything.
	/// </summary>
	protected IEnumerator FinalQuestReceiveProcess()
	{
		GameObject loading = UtilFunctions.GetLoadingProgress();
		IEnumerable<QuestInformation> infos = UserDataManager.Instance().GetFestivalQuests(OpenedFestivalCategory);
		QuestInformation FinalQuest = null;
		foreach (QuestInformation quest in infos)
		{
			if (quest.proto.type == QUEST_TYPE.FESTIVAL_COMPLETE)
			{
				FinalQuest = quest;
				break;
			}
		}
		yield return StartCoroutine(UserDataManager.Instance().GetQuestReward(FinalQuest.id, delegate
		{
		}));
		yield return StartCoroutine(UserDataManager.Instance().UpdateInfo());
		yield return StartCoroutine(UserDataManager.Instance().LevelUpResult());
		// The template is activated so its clone starts active, and it is deactivated again at the
		// end.
		rewardWindow.gameObject.SetActive(true);
		GameObject newPopup = UtilFunctions.MakeClone(rewardWindow.gameObject);
		QuestRewardPopup popup = newPopup.GetComponent<QuestRewardPopup>();
		popup.Initialize(FinalQuest);
		newPopup.GetComponentInChildren<UIGrid>().repositionNow = true;
		newPopup.GetComponentInChildren<UIScrollView>().ResetPosition();
		// The claimed quest is removed from the user data's completed list by matching id.
		List<QuestInformation> completedQuestList = UserDataManager.Instance().completedQuestInfos;
		QuestInformation tempQuestInfo = null;
		foreach (QuestInformation quest in completedQuestList)
		{
			if (quest.id == FinalQuest.id)
			{
				tempQuestInfo = quest;
			}
		}
		if (tempQuestInfo != null)
		{
			UserDataManager.Instance().completedQuestInfos.Remove(tempQuestInfo);
		}
		// Quest info is reloaded before the list refresh so statuses reflect the claim.
		yield return StartCoroutine(UserDataManager.Instance().GetQuestInfo());
		StartCoroutine(RefreshProcess());
		rewardWindow.gameObject.SetActive(false);
		// Ends the loading indicator created at the start.
		loading.SendMessage("SetDestroy");
		yield return null;
	}

	public void OnReceive(QuestInfoSlot slot)
	{
		if (!(slot == null) && slot.questInfo.status == QUEST_STATUS.COMPLETED)
		{
			UISoundManager.Instance().PlaySound(UISoundManager.UISOUNDKEY.UI_Congratulation, Vector3.zero);
			StartCoroutine(ProcessReceive(slot));
		}
	}

	/// <summary>
	/// Claims one quest; the popup is built from the slot's quest before the reload replaces quest
	/// data.
	/// </summary>
	public IEnumerator ProcessReceive(QuestInfoSlot slot)
	{
		GameObject loading = UtilFunctions.GetLoadingProgress();
		yield return StartCoroutine(UserDataManager.Instance().GetQuestReward(slot.questInfo.id, delegate
		{
		}));
		yield return StartCoroutine(UserDataManager.Instance().UpdateInfo());
		yield return StartCoroutine(UserDataManager.Instance().LevelUpResult());
		rewardWindow.gameObject.SetActive(true);
		GameObject newPopup = UtilFunctions.MakeClone(rewardWindow.gameObject);
		QuestRewardPopup popup = newPopup.GetComponent<QuestRewardPopup>();
		popup.Initialize(slot.questInfo);
		newPopup.GetComponentInChildren<UIGrid>().repositionNow = true;
		newPopup.GetComponentInChildren<UIScrollView>().ResetPosition();
		UpdateNewIconsDays();
		view.Reposition();
		if (view.ScrollView != null)
		{
			view.ScrollView.ResetPosition();
		}
		List<QuestInformation> completedQuestList = UserDataManager.Instance().completedQuestInfos;
		QuestInformation tempQuestInfo = null;
		foreach (QuestInformation quest in completedQuestList)
		{
			if (quest.id == slot.questInfo.id)
			{
				tempQuestInfo = quest;
			}
		}
		if (tempQuestInfo != null)
		{
			UserDataManager.Instance().completedQuestInfos.Remove(tempQuestInfo);
		}
		yield return StartCoroutine(UserDataManager.Instance().GetQuestInfo());
		StartCoroutine(RefreshProcess());
		ShowAllReceive_DisableBtn();
		rewardWindow.gameObject.SetActive(false);
		loading.SendMessage("SetDestroy");
		yield return null;
	}

	public void OnAllReceive()
	{
		if (currentQuestInfos != null && currentQuestInfos.Length != 0)
		{
			UISoundManager.Instance().PlaySound(UISoundManager.UISOUNDKEY.UI_Congratulation, Vector3.zero);
			StartCoroutine(ProcessAllReceive());
		}
	}

	/// <summary>
	/// Claims each COMPLETED quest in list order, then updates user info, level-up results and
	/// quest info once for the whole batch.
	/// </summary>
	public IEnumerator ProcessAllReceive()
	{
		if (currentQuestInfos == null || currentQuestInfos.Length == 0)
		{
			yield break;
		}
		// The overlay blocks the claim-all button while claiming runs.
		allQuestReceiveBtnOff.SetActive(true);
		int spawnGap = 0;
		foreach (QuestInformation quest in currentQuestInfos)
		{
			if (quest.status != QUEST_STATUS.COMPLETED)
			{
				continue;
			}
			yield return StartCoroutine(UserDataManager.Instance().GetQuestReward(quest.id, delegate
			{
			}));
			rewardWindow.gameObject.SetActive(true);
			GameObject newPopup = UtilFunctions.MakeClone(rewardWindow.gameObject);
			QuestRewardPopup popup = newPopup.GetComponent<QuestRewardPopup>();
			// Each popup gets an offset growing by 2: 0, 2, 4 for three claims.
			popup.Initialize(quest, spawnGap);
			rewardWindow.gameObject.SetActive(false);
			spawnGap += 2;
			List<QuestInformation> completedQuestList = UserDataManager.Instance().completedQuestInfos;
			QuestInformation tempQuestInfo = null;
			foreach (QuestInformation quest2 in completedQuestList)
			{
				if (quest2.id == quest.id)
				{
					tempQuestInfo = quest2;
				}
			}
			if (tempQuestInfo != null)
			{
				UserDataManager.Instance().completedQuestInfos.Remove(tempQuestInfo);
			}
		}
		yield return StartCoroutine(UserDataManager.Instance().UpdateInfo());
		yield return StartCoroutine(UserDataManager.Instance().LevelUpResult());
		yield return StartCoroutine(UserDataManager.Instance().GetQuestInfo());
		StartCoroutine(RefreshProcess());
		view.Reposition();
		if (view.ScrollView != null)
		{
			view.ScrollView.ResetPosition();
		}
		yield return null;
	}

	/// <summary>
	/// True when any of the quest's three reward slots has the given type.
	/// </summary>
	protected bool CheckRewardAllExceed(QuestInfoSlot slot, REWARD_TYPE type)
	{
		if (slot.questInfo.proto.reward_0_type == type || slot.questInfo.proto.reward_1_type == type || slot.questInfo.proto.reward_2_type == type)
		{
			return true;
		}
		return false;
	}

	/// <summary>
	/// Checks the caps in a fixed order; the first reward that would push its user value over the
	/// cap shows a message and returns true.
	/// </summary>
	protected bool CheckUserDataExceed(QuestInformation quest)
	{
		if (UserValueExceed(quest, REWARD_TYPE.GOLD, UserDataManager.Instance().userinfo.gold, 199999999))
		{
			MessageBox.ShowOk(Localization.Get("Text_Exceed_UserGold"), delegate
			{
			});
			return true;
		}
		if (UserValueExceed(quest, REWARD_TYPE.KEY, UserDataManager.Instance().userinfo.dungeonCost, 1999))
		{
			MessageBox.ShowOk(Localization.Get("Text_Exceed_UserDGCost"), delegate
			{
			});
			return true;
		}
		if (UserValueExceed(quest, REWARD_TYPE.FRIENDSHIP, UserDataManager.Instance().userinfo.friendshipScore, 5000))
		{
			MessageBox.ShowOk(Localization.Get("Text_Exceed_UserFriendship"), delegate
			{
			});
			return true;
		}
		if (UserValueExceed(quest, REWARD_TYPE.ARENA_KEY, UserDataManager.Instance().userinfo.arenaCost, 99))
		{
			MessageBox.ShowOk(Localization.Get("Text_Exceed_UserArenaCost"), delegate
			{
			});
			return true;
		}
		if (UserValueExceed(quest, REWARD_TYPE.GOLDEN_TICKET, UserDataManager.Instance().userinfo.goldenticket, 999))
		{
			MessageBox.ShowOk(Localization.Get("Text_Exceed_UserGoldenTicket"), delegate
			{
			});
			return true;
		}
		if (UserValueExceed(quest, REWARD_TYPE.SOUL_COIN, UserDataManager.Instance().userinfo.soulcoin, 999999))
		{
			MessageBox.ShowOk(Localization.Get("Text_Exceed_UserSoulCoin"), delegate
			{
			});
			return true;
		}
		return false;
	}

	/// <summary>
	/// Only the first reward slot with the type is added, e.g. gold 199,999,000 plus a 2,000 reward
	/// gives 200,001,000, above 199,999,999, so true.
	/// </summary>
	protected bool UserValueExceed(QuestInformation quest, REWARD_TYPE type, int UserValue, int MaxValue)
	{
		if (quest.proto.reward_0_type == type)
		{
			UserValue += int.Parse(quest.proto.reward_0_value_0);
			if (UserValue > MaxValue)
			{
				return true;
			}
		}
		else if (quest.proto.reward_1_type == type)
		{
			UserValue += int.Parse(quest.proto.reward_1_value_0);
			if (UserValue > MaxValue)
			{
				return true;
			}
		}
		else if (quest.proto.reward_2_type == type)
		{
			UserValue += int.Parse(quest.proto.reward_2_value_0);
			if (UserValue > MaxValue)
			{
				return true;
			}
		}
		return false;
	}

	/// <summary>
	/// Asks a yes/no question for the slot type; when the callback reports true it stops, otherwise
	/// on the world map it closes the quest window and opens that inventory.
	/// </summary>
	private IEnumerator CheckInventory(SLOT_TYPE type)
	{
		bool bSuccess = false;
		if (type == SLOT_TYPE.HERO)
		{
			yield return MessageBox.ShowYesNo("Text_SlotInsufficiency_Hero", delegate(bool isSuccess)
			{
				bSuccess = isSuccess;
			}, "Text_SlotSceenMove", "Text_Close");
		}
		else if (type == SLOT_TYPE.ITEM)
		{
			yield return MessageBox.ShowYesNo("Text_SlotInsufficiency_Item", delegate(bool isSuccess)
			{
				bSuccess = isSuccess;
			}, "Text_SlotSceenMove", "Text_Close");
		}
		if (bSuccess)
		{
			yield break;
		}
		WorldMapScript worldmapScript = UtilFunctions.GetUIRoot().GetComponent<WorldMapScript>();
		if ((bool)worldmapScript)
		{
			if (type == SLOT_TYPE.HERO)
			{
				worldmapScript.CloseQuest();
				worldmapScript.OnOpenHeroInventory();
			}
			else if (type == SLOT_TYPE.ITEM)
			{
				worldmapScript.CloseQuest();
				worldmapScript.OpenItemInventory();
			}
		}
	}

	/// <summary>
	/// Shows the category's final-reward tooltip at the clicked object, using the FESTIVAL text for
	/// unknown categories.
	/// </summary>
	public void OnClickFinalReward(GameObject reward)
	{
		string text = string.Empty;
		switch (OpenedFestivalCategory)
		{
		case QUEST_CATEGORY.FESTIVAL:
			text = "Text_Festa_FinalReward";
			break;
		case QUEST_CATEGORY.FESTIVAL1:
			text = "Text_Festa_FinalReward_1";
			break;
		case QUEST_CATEGORY.FESTIVAL2:
			text = "Text_Festa_FinalReward_2";
			break;
		case QUEST_CATEGORY.FESTIVAL3:
			text = "Text_Festa_FinalReward_3";
			break;
		default:
			text = "Text_Festa_FinalReward";
			break;
		}
		UtilFunctions.CreateTooltipBox(reward.transform.position, Localization.Get(text));
	}

	public void BringToFront()
	{
		// Raises this window's widget depths by 350.
		NGUITools.AdjustDepth(base.gameObject, 350);
	}

	public int GetObjectCount()
	{
		if (currentQuestInfos == null)
		{
			return 0;
		}
		return currentQuestInfos.Length;
	}

	/// <summary>
	/// Out-of-range indices are ignored; each slot shows the new marker and the selection marker
	/// from the state RefreshQuests left.
	/// </summary>
	public void OnShowObject(int idx, GameObject showObject)
	{
		if (currentQuestInfos == null || currentQuestInfos.Length <= idx)
		{
			return;
		}
		QuestInformation info = currentQuestInfos[idx];
		QuestInfoSlot slot = showObject.GetComponent<QuestInfoSlot>();
		slot.Initialize(info);
		slot.ShowNew(questShowNew.Contains(info.id));
		slot.ShowSelectMarker(shortcutQuestID == info.id);
	}
}
