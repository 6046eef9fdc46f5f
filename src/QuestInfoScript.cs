/*
 * Drives the quest window: it loads quest data, shows one category at a time in a list view, and
 * handles claiming rewards for one quest or for all completed ones. Initialize makes this object
 * the list view's data source and starts InitializeProcess, which fetches quests and turns on one
 * tab toggle. The tab handlers start a Process coroutine that copies that category from
 * UserDataManager and passes it to RefreshQuests. RefreshQuests sorts the quests into
 * currentQuestInfos, records new-quest flags and picks the selected quest, and the list view reads
 * that array through GetObjectCount and OnShowObject. A claim first passes storage and currency
 * checks, then makes server calls, and ends by reloading quests and rerunning a Process coroutine.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System;

/// <summary>
/// Implements CListDocInterface, so the list view gets its row count and row contents from this
/// object.
/// </summary>
public class QuestInfoScript : MonoBehaviour, CListDocInterface {

	public CSEmptyGrid emptyGrid;
	public CSListView view;
	
	public UIToggle dailyQuestBtn;
	public UIToggle weeklyQuestBtn;
	public UIToggle achievementBtn;
	public UIToggle scenarioBtn;
	public UIToggle monthlyBtn;

	public GameObject dailyNewObj;
	public GameObject weeklyNewObj;
	public GameObject achievementNewObj;
	public GameObject scenarioNewObj;
	public GameObject monthlyNewObj;

	public GameObject allReceiveDisable;
	
	/// <summary>
	/// Category to open first. InitializeProcess reads it, and NONE or FESTIVAL falls back to
	/// DAILY. Because it is static, it can be set before this component is initialized.
	/// </summary>
	public static QUEST_CATEGORY shortcutCategory = QUEST_CATEGORY.NONE;

	public QuestDetailSlot detailSlot;
	public QuestRewardPopup rewardWindow;
	
	/// <summary>
	/// Id of the quest shown in the detail slot and marked in the list, where -1 means none.
	/// OnDetailInfoForQuest sets it. Every Process coroutine resets it to -1, so RefreshQuests then
	/// selects the first sorted quest.
	/// </summary>
	public long shortcutQuestID = -1;
	
	/// <summary>
	/// Sorted rows of the current tab. The list view reads it by index, and both claim paths scan
	/// it for COMPLETED quests.
	/// </summary>
	protected QuestInformation[] currentQuestInfos;
	/// <summary>
	/// Ids that had no saved new flag at the last refresh. OnShowObject shows the New mark only for
	/// these.
	/// </summary>
	protected HashSet<long> questShowNew = new HashSet<long>();

	//최초 오픈시 Toggle 메시지 방어코드
	bool bFristShow = true;

	public void Initialize()
	{
		// Registers this object as the view's data source before any list is loaded.
		view.SetDoc(this);
		StartCoroutine(InitializeProcess());
	}

	protected IEnumerator InitializeProcess()
	{
		// The loading indicator stays up while quest data downloads and is dismissed with
		// SetDestroy once a tab has been selected.
		GameObject loading = UtilFunctions.GetLoadingProgress(0);
		// Clears the detail slot and sets the selection to -1 before any data arrives.
		OnDetailInfoForQuest(null);

		// Waits for the quest download, because the tab New badges set next depend on it.
		yield return StartCoroutine(UserDataManager.Instance().GetQuestInfo());
		CompletedQuestShowNewObj();
		
		//퀘스트 바로가기에서 입력된 값으로 보이도록 한다.
		QUEST_CATEGORY need_shortcut = QUEST_CATEGORY.DAILY;

		//입력된 값이 없다면 DAILY 쪽을 보여준다. FESTIVAL이 올 가능성은 없다.
		if (shortcutCategory != QUEST_CATEGORY.NONE && shortcutCategory != QUEST_CATEGORY.FESTIVAL)
		{
			need_shortcut = shortcutCategory;
		}

		//Toggle UI 초기화
		dailyQuestBtn.value = false;
		weeklyQuestBtn.value = false;
		scenarioBtn.value = false;
		achievementBtn.value = false;
		monthlyBtn.value = false;

		// All five toggles were turned off just above, so the chosen toggle always changes from
		// off to on. Setting an NGUI UIToggle value that way raises its change notification. The
		// else branches call the handler directly instead if that toggle were still on.
		switch(need_shortcut)
		{
			case QUEST_CATEGORY.DAILY:
				if(!dailyQuestBtn.value) dailyQuestBtn.value = true;
				else OnDailyQuests(dailyQuestBtn);
				break;
				
			case QUEST_CATEGORY.WEEKLY:
				if(!weeklyQuestBtn.value) weeklyQuestBtn.value = true;
				else OnWeeklyQuests(weeklyQuestBtn);
				break;
				
			case QUEST_CATEGORY.MONTHLY:
				if(!monthlyBtn.value) monthlyBtn.value = true;
				else OnMonthlyQuests(monthlyBtn);
				break;
				
			case QUEST_CATEGORY.SCENARIO:
				if(!scenarioBtn.value) scenarioBtn.value = true;
				else OnScenarioQuests(scenarioBtn);
				break;
				
			case QUEST_CATEGORY.ACHIEVEMENT:
				if(!achievementBtn.value) achievementBtn.value = true;
				else OnAchievements(achievementBtn);
				break;
		}

		// Dismisses the loading indicator only after the initial tab has been chosen.
		loading.SendMessage("SetDestroy");

		// The tutorial is notified once the window is populated.
		UtilFunctions.SendTutorialMessage(TutorialScript.EVENT.EVENT_QUEST_OPEN);
		
		yield return null;
	}

	/// <summary>
	/// Rebuilds the list for category qc from data. A null or empty input leaves an empty array
	/// rather than null, so GetObjectCount and ShowAllReceive_DisableBtn still work. It also clears
	/// the detail slot.
	/// </summary>
	public void RefreshQuests(QuestInformation[] data, QUEST_CATEGORY qc)
	{
		// The tab New badges are refreshed first, even when the list is empty.
		CompletedQuestShowNewObj();
		
		if (data == null || data.Length == 0)
		{
			OnDetailInfoForQuest(null);
			currentQuestInfos = new QuestInformation[0];
			view.Clear();
			ShowAllReceive_DisableBtn();
			return;
		}
		
		
		//퀘스트 정렬
		HashSet<long> flags = UserDataManager.Instance().GetQuestNewFlag();
		
		// Copies the input into a List so it can be sorted before being stored back as an array.
		var list = new List<QuestInformation>(data);
		
		if (qc == QUEST_CATEGORY.SCENARIO)
		{
			// Scenario order puts COMPLETED first, FINISH last and the rest by ascending proto_id.
			// Example: FINISH (proto 3), NONE (proto 9), COMPLETED (proto 12) and NONE (proto 2)
			// sort to 12, 2, 9, 3.
			list.Sort(delegate(QuestInformation a, QuestInformation b)
			{
				if(a.status == QUEST_STATUS.COMPLETED && b.status != QUEST_STATUS.COMPLETED)
				{
					return -1;
				}
				else if(a.status != QUEST_STATUS.COMPLETED && b.status == QUEST_STATUS.COMPLETED)
				{
					return 1;
				}
				else if(a.status == QUEST_STATUS.FINISH && b.status != QUEST_STATUS.FINISH)
				{
					return 1;
				}
				else if(a.status != QUEST_STATUS.FINISH && b.status == QUEST_STATUS.FINISH)
				{
					return -1;
				}
				else
				{
					if (a.proto_id < b.proto_id)
						return -1;
					else if (a.proto_id > b.proto_id)
						return 1;
					else 
						return 0;
				}
			});
		}
		else
		{
			// The other tabs test FINISH before COMPLETED, so finished quests sink to the end and
			// completed ones rise to the front. The remaining comparison puts a quest with a
			// larger id ahead.
			list.Sort(delegate(QuestInformation a, QuestInformation b)
			{
				if(a.status == QUEST_STATUS.FINISH && b.status != QUEST_STATUS.FINISH)
				{
					return 1;
				}
				else if(a.status != QUEST_STATUS.FINISH && b.status == QUEST_STATUS.FINISH)
				{
					return -1;
				}
				else if(a.status == QUEST_STATUS.COMPLETED && b.status != QUEST_STATUS.COMPLETED)
				{
					return -1;
				}
				else if(a.status != QUEST_STATUS.COMPLETED && b.status == QUEST_STATUS.COMPLETED)
				{
					return 1;
				}
				else
				{
					if (a.id > b.id)
						return -1;
					else 
						return 0;
				}
			});
		}
		data = list.ToArray();
			
		// The sorted array becomes the source the list view and the claim methods read.
		currentQuestInfos = data;
		
		view.Clear();


		// questShowNew is rebuilt on each refresh. An id is marked new only if it was missing from
		// the saved flag set; every id is then added to that set and saved, so the same quest is
		// not marked new on the next refresh. bNew ends false for every quest, and questShowNew
		// alone carries the mark.
		questShowNew.Clear();
		foreach (QuestInformation qi in data)
		{
			//New플레그가 없으면 New플레그 설정
			if (!flags.Contains(qi.id))
			{
				qi.bNew = true;
				questShowNew.Add(qi.id);
			}
			UserDataManager.Instance().AddQuestNewFlag(qi.id);
			qi.bNew = false;
		}
		
		UserDataManager.Instance().SaveQuestNewFlag();
		
		// With no selection, the first sorted quest is shown. Otherwise the quest with the
		// matching id is shown, and if none matches, the detail slot keeps whatever it last
		// showed.
		if (shortcutQuestID == -1)
		{
			QuestInformation quest = data[0];
			OnDetailInfoForQuest(quest);
		}
		else
		{
			foreach(QuestInformation qi in data)
			{
				if (qi.id == shortcutQuestID)
				{
					OnDetailInfoForQuest(qi);
					break;
				}
			}
		}
		// Repositions the list after its data changes and scrolls back to the top when a scroll
		// view exists.
		view.Reposition();
		
		
		if(view.ScrollView != null)
			view.ScrollView.ResetPosition();
			
		// Re-evaluates the receive-all overlay against the new list.
		ShowAllReceive_DisableBtn();
	}

	/// <summary>
	/// The "receive all" disable overlay stays on unless at least one listed quest is COMPLETED.
	/// This needs currentQuestInfos to be set, which RefreshQuests does for every list, empty or not.
	/// </summary>
	void ShowAllReceive_DisableBtn()
	{
		bool show_disable = true;

		foreach(QuestInformation info in currentQuestInfos)
		{
			if(info.status == QUEST_STATUS.COMPLETED)
			{
				show_disable = false;
				break;
			}
		}
		
		allReceiveDisable.SetActive(show_disable);
	}
	
	
	/// <summary>
	/// Each tab's New badge follows UserDataManager's IS_NEWQUEST for that category, not
	/// questShowNew.
	/// </summary>
	void CompletedQuestShowNewObj()
	{
		//New 비주얼 설정
		dailyNewObj.SetActive(UserDataManager.Instance().IS_NEWQUEST(QUEST_CATEGORY.DAILY));	
		weeklyNewObj.SetActive(UserDataManager.Instance().IS_NEWQUEST(QUEST_CATEGORY.WEEKLY));	
		achievementNewObj.SetActive(UserDataManager.Instance().IS_NEWQUEST(QUEST_CATEGORY.ACHIEVEMENT));
		scenarioNewObj.SetActive(UserDataManager.Instance().IS_NEWQUEST(QUEST_CATEGORY.SCENARIO));
		monthlyNewObj.SetActive(UserDataManager.Instance().IS_NEWQUEST(QUEST_CATEGORY.MONTHLY));	
	}


	
	/// <summary>
	/// This is the single path for changing the selection. It keeps shortcutQuestID, which drives
	/// the list's select marker, in step with the detail slot. A null quest sets -1 and still
	/// passes null to the detail slot.
	/// </summary>
	public void OnDetailInfoForQuest(QuestInformation quest)
	{
		if(quest == null)
			shortcutQuestID = -1;
		else
			shortcutQuestID =quest.id;
			
		detailSlot.Initialize(quest);
	}
	
	/// <summary>
	/// A row click selects that row's quest.
	/// </summary>
	public void OnDetailInfo(QuestInfoSlot slot)
	{
		OnDetailInfoForQuest(slot.questInfo);
	}

	/// <summary>
	/// Each Process coroutine follows the same steps: reset the selection, show loading, copy the
	/// category's quests into a list, wait one frame, refresh and hide loading. Only this daily
	/// variant also asks the world map, when one is present, to update its daily-quest clear
	/// status.
	/// </summary>
	protected IEnumerator ProcessDailyQuests()
	{
		shortcutQuestID = -1;
		
		GameObject loading = UtilFunctions.GetLoadingProgress(0);
		
		IEnumerable<QuestInformation> datas = UserDataManager.Instance().DailyQuest;
		
		var dailyList = new List<QuestInformation>();
		foreach (var data in datas)
		{
			dailyList.Add(data);
		}
		// RefreshQuests runs one frame after the coroutine starts.
		yield return null;
		RefreshQuests(dailyList.ToArray(), QUEST_CATEGORY.DAILY);
		
		WorldMapScript worldMapScript = UtilFunctions.GetWorldMapScript();
		if (worldMapScript)
		{
			worldMapScript.UpdateDailyQuestClearStatus();
		}

		loading.SendMessage("SetDestroy");
	}

	/// <summary>
	/// Same steps as ProcessDailyQuests, applied to the weekly list.
	/// </summary>
	protected IEnumerator ProcessWeeklyQuests()
	{
		shortcutQuestID = -1;
		
		GameObject loading = UtilFunctions.GetLoadingProgress(0);
		
		IEnumerable<QuestInformation> datas = UserDataManager.Instance().WeeklyQuest;
		
		var weeklyList = new List<QuestInformation>();
		foreach (var data in datas)
		{
			weeklyList.Add(data);
		}
		yield return null;
		RefreshQuests(weeklyList.ToArray(), QUEST_CATEGORY.WEEKLY);
		
		loading.SendMessage("SetDestroy");
	}

	/// <summary>
	/// Same steps as ProcessDailyQuests, applied to the monthly list.
	/// </summary>
	protected IEnumerator ProcessMonthlyQuests()
	{
		shortcutQuestID = -1;
		
		GameObject loading = UtilFunctions.GetLoadingProgress(0);
		
		IEnumerable<QuestInformation> datas = UserDataManager.Instance().MonthlyQuest;
		
		var monthlyList = new List<QuestInformation>();
		foreach (var data in datas)
		{
			monthlyList.Add(data);
		}
		yield return null;
		RefreshQuests(monthlyList.ToArray(), QUEST_CATEGORY.MONTHLY);
		
		loading.SendMessage("SetDestroy");
	}
	
	/// <summary>
	/// Same steps as ProcessDailyQuests, applied to achievements.
	/// </summary>
	protected IEnumerator ProcessAchievement()
	{
		shortcutQuestID = -1;
		
		GameObject loading = UtilFunctions.GetLoadingProgress(0);

		IEnumerable<QuestInformation> datas = UserDataManager.Instance().Achievement;
		
		var achievement = new List<QuestInformation>();
		foreach (var data in datas)
		{
			achievement.Add(data);
		}
		yield return null;
		
	    RefreshQuests(achievement.ToArray(), QUEST_CATEGORY.ACHIEVEMENT);
		
		loading.SendMessage("SetDestroy");
	}

	/// <summary>
	/// Same steps as ProcessDailyQuests, applied to scenario quests.
	/// </summary>
	protected IEnumerator ProcessScenarioQuest()
	{
		shortcutQuestID = -1;
		
		GameObject loading = UtilFunctions.GetLoadingProgress(0);

		IEnumerable<QuestInformation> datas = UserDataManager.Instance().ScenarioQuest;
		
		var scenarioQuests = new List<QuestInformation>();
		foreach (var data in datas)
		{
			scenarioQuests.Add(data);
		}

		yield return null;
		
		RefreshQuests(scenarioQuests.ToArray(), QUEST_CATEGORY.SCENARIO);
		
		loading.SendMessage("SetDestroy");
	}

	/// <summary>
	/// Reacts only when the toggle turns on. bFristShow skips the click sound once, for the toggle
	/// switched on while opening. ToLobby and CheckInventory set it back to true for the next open.
	/// </summary>
	public void OnDailyQuests(UIToggle toggle)
	{
		if (toggle.value == true)
		{
			//맨처음값은 UI 데이처 자동으로 들어간경우값으로 오기때문에 Sound 메시지 방어코드.
			if(bFristShow) bFristShow = false;
			else UISoundManager.Instance().PlaySound(UISoundManager.UISOUNDKEY.UI_BtTouch, Vector3.zero);
			
			StartCoroutine(ProcessDailyQuests());
		}
	}

	/// <summary>
	/// Unlike the daily handler, the weekly, monthly, achievement and scenario handlers play the
	/// click sound on every activation.
	/// </summary>
	public void OnWeeklyQuests(UIToggle toggle)
	{
		if (toggle.value == true)
		{
			UISoundManager.Instance().PlaySound(UISoundManager.UISOUNDKEY.UI_BtTouch, Vector3.zero);
			StartCoroutine(ProcessWeeklyQuests());
		}
	}

	public void OnMonthlyQuests(UIToggle toggle) 
	{
		if (toggle.value == true)
		{
			UISoundManager.Instance().PlaySound(UISoundManager.UISOUNDKEY.UI_BtTouch, Vector3.zero);
			StartCoroutine(ProcessMonthlyQuests());
		}
	}

	public void OnAchievements(UIToggle toggle) 
	{
		if (toggle.value == true)
		{
			UISoundManager.Instance().PlaySound(UISoundManager.UISOUNDKEY.UI_BtTouch, Vector3.zero);
			StartCoroutine(ProcessAchievement());
		}
	}

	public void OnScenarioQuests(UIToggle toggle)
	{
		if (toggle.value == true)
		{
			UISoundManager.Instance().PlaySound(UISoundManager.UISOUNDKEY.UI_BtTouch, Vector3.zero);
			StartCoroutine(ProcessScenarioQuest());
		}
	}

	/// <summary>
	/// Claims one COMPLETED quest. If any of its three reward slots has a given type and the
	/// matching full-storage flag is set, the claim stops with an inventory prompt: HERO opens the
	/// hero prompt, while ITEM, GRINDER and RUNE all use the item prompt. Currency caps are checked
	/// after storage.
	/// </summary>
	public void OnReceive(QuestInfoSlot slot)
	{
		if (slot == null || slot.questInfo.status != QUEST_STATUS.COMPLETED) return;
		
		//영웅 보상이 있는 경우 영웅 슬롯이 비었는지 확인.
		if(CheckRewardAllExceed(slot, CSDataLibrary.REWARD_TYPE.HERO) && UserDataManager.Instance().HasHeroFull)
		{
			StartCoroutine(CheckInventory(SLOT_TYPE.HERO));
			return;
		}
		
		//아이템 보상이 있는 경우 아이템 슬롯이 비었는지 확인.
		if(CheckRewardAllExceed(slot, CSDataLibrary.REWARD_TYPE.ITEM) && UserDataManager.Instance().HasItemFull)
		{
			StartCoroutine(CheckInventory(SLOT_TYPE.ITEM));
			return;
		}
		//그라인더가 비었는지 확인
		else if(CheckRewardAllExceed(slot, CSDataLibrary.REWARD_TYPE.GRINDER) && UserDataManager.Instance().HasGrinderFull)
		{
			StartCoroutine(CheckInventory(SLOT_TYPE.ITEM));
			return;
		}
		 //강화석이 비었는지 확인
		else if(CheckRewardAllExceed(slot, CSDataLibrary.REWARD_TYPE.RUNE) && UserDataManager.Instance().HasRuneFull)
		{
			StartCoroutine(CheckInventory(SLOT_TYPE.ITEM));
			return;
		}


		//유저값 재화 체크
		if(CheckUserDataExceed(slot.questInfo)) return;
		
		//획득 사운드
		UISoundManager.Instance().PlaySound(UISoundManager.UISOUNDKEY.UI_Congratulation, Vector3.zero);
		// The server claim and the UI refresh continue asynchronously.
		StartCoroutine(ProcessReceive(slot));
	}

	/// <summary>
	/// Stops at the first currency whose current amount plus this quest's reward exceeds its cap,
	/// shows an OK message and returns true. The checks run in order: gold, dungeon cost,
	/// friendship, arena cost, golden ticket, soul coin. A true result makes the caller stop the
	/// claim.
	/// </summary>
	protected bool CheckUserDataExceed(QuestInformation quest)
	{
		//유저골드
		if(UserValueExceed(quest, CSDataLibrary.REWARD_TYPE.GOLD, UserDataManager.Instance().userinfo.gold, 199999999))
		{
			MessageBox.ShowOk(Localization.Get("Text_Exceed_UserGold"), (bool _) => { return; }, "Text_OK");
			return true;
		}
		
		//던전입장권
		if(UserValueExceed(quest, CSDataLibrary.REWARD_TYPE.KEY, UserDataManager.Instance().userinfo.dungeonCost,1999))
		{
			MessageBox.ShowOk(Localization.Get("Text_Exceed_UserDGCost"), (bool _) => { return; }, "Text_OK");
			return true;
		}
		
		//우정
		if(UserValueExceed(quest, CSDataLibrary.REWARD_TYPE.FRIENDSHIP,UserDataManager.Instance().userinfo.friendshipScore, 5000))
		{
			MessageBox.ShowOk(Localization.Get("Text_Exceed_UserFriendship"), (bool _) => { return; }, "Text_OK");
			return true;
		}
		
		//투기장결투권(아레나키)
		if(UserValueExceed(quest, CSDataLibrary.REWARD_TYPE.ARENA_KEY, UserDataManager.Instance().userinfo.arenaCost, 99))
		{
			MessageBox.ShowOk(Localization.Get("Text_Exceed_UserArenaCost"), (bool _) => { return; }, "Text_OK");
			return true;
		}
		
		//골든 티켓
		if(UserValueExceed(quest, CSDataLibrary.REWARD_TYPE.GOLDEN_TICKET, UserDataManager.Instance().userinfo.goldenticket, 999))
		{
			MessageBox.ShowOk(Localization.Get("Text_Exceed_UserGoldenTicket"), (bool _) => { return; }, "Text_OK");
			return true;
		}

		//소울 코인
		if(UserValueExceed(quest, CSDataLibrary.REWARD_TYPE.SOUL_COIN, UserDataManager.Instance().userinfo.soulcoin, 999999))
		{
			MessageBox.ShowOk(Localization.Get("Text_Exceed_UserSoulCoin"), (bool _) => { return; }, "Text_OK");
			return true;
		}
		
		return false;
	}


	/// <summary>
	/// True when any of the quest's three reward slots has the given type. The capacity test itself
	/// is left to the caller.
	/// </summary>
	protected bool CheckRewardAllExceed(QuestInfoSlot slot, CSDataLibrary.REWARD_TYPE type)
	{
		if(slot.questInfo.proto.reward_0_type == type || slot.questInfo.proto.reward_1_type == type || slot.questInfo.proto.reward_2_type == type)
			return true;
			
		return false;
	}


	/// <summary>
	/// Parses the first value string of the first reward slot whose type matches, adds it to the
	/// user's current amount and compares the sum with MaxValue. Example: gold 199,990,000 plus a
	/// reward of "20000" gives 200,010,000, which is above 199,999,999, so the result is true. Only
	/// the first matching slot is counted, and no match returns false. int.Parse throws on text
	/// that is not an integer.
	/// </summary>
	protected bool UserValueExceed(QuestInformation quest, CSDataLibrary.REWARD_TYPE type, int UserValue, int MaxValue)
	{
		if(quest.proto.reward_0_type == type)
		{
			UserValue += int.Parse(quest.proto.reward_0_value_0);
			if(UserValue  > MaxValue) return true;
		}
		else if(quest.proto.reward_1_type == type)
		{
			UserValue += int.Parse(quest.proto.reward_1_value_0);
			if(UserValue  > MaxValue) return true;
		}
		else if(quest.proto.reward_2_type == type)
		{
			UserValue += int.Parse(quest.proto.reward_2_value_0);
			if(UserValue  > MaxValue) return true;
		}
		
		return false;
	}
	
	/// <summary>
	/// The order of steps matters. The reward request finishes before UpdateInfo and LevelUpResult
	/// reload user state, and the popup is built after that. The quest is then dropped from
	/// completedQuestInfos, and quests are reloaded before the category list is rebuilt.
	/// </summary>
	public IEnumerator ProcessReceive(QuestInfoSlot slot)
	{
		GameObject loading = UtilFunctions.GetLoadingProgress(0);
		
		//서버에서 보상을 받아온 후 서버로 부터 캐릭터 정보를 다시 설정해준다.
		// 보상 받아오기 

		yield return StartCoroutine(UserDataManager.Instance().GetQuestReward(slot.questInfo.id , delegate(RewardInformation reward)
		                                                                    {
		}));
		

		yield return StartCoroutine(UserDataManager.Instance().UpdateInfo());
		yield return StartCoroutine(UserDataManager.Instance().LevelUpResult());

		// The template is activated so that its clone starts active. It is turned off again near
		// the end of this coroutine.
		rewardWindow.gameObject.SetActive(true);
		GameObject newPopup = UtilFunctions.MakeClone(rewardWindow.gameObject, false);
		QuestRewardPopup popup = newPopup.GetComponent<QuestRewardPopup>();
		// Offset 0 is used because only one popup is shown.
		popup.Initialize(slot.questInfo, 0);
		
		newPopup.GetComponentInChildren<UIGrid>().repositionNow = true;
		newPopup.GetComponentInChildren<UIScrollView>().ResetPosition();
		
		CompletedQuestShowNewObj();

		view.Reposition();
		
		if(view.ScrollView != null)
			view.ScrollView.ResetPosition();

		//퀘스트 리스트에서 지워준다.
		List<QuestInformation> completedQuestList = UserDataManager.Instance().completedQuestInfos;
		// Finds the cached completed entry with this id, where the last match wins.
		QuestInformation tempQuestInfo = null;
		foreach(QuestInformation info in completedQuestList)
		{
			if(info.id == slot.questInfo.id)
			{
				tempQuestInfo = info;
			}
		}
		
		//  foreach으로 결과값 담아 실행 하면  원 리스트를 건드릴수 없다. 제거 QuestInformation 담아두고 후에 for문 나가서 제거.
		if(tempQuestInfo != null ){
			UserDataManager.Instance().completedQuestInfos.Remove(tempQuestInfo);
		}


		// Reloads quests before rebuilding, so the claimed quest shows its new status.
		yield return StartCoroutine(UserDataManager.Instance().GetQuestInfo());

		// Rebuilds the tab the claimed quest belongs to. FESTIVAL or any other category rebuilds
		// nothing.
		if (slot.questInfo.proto.category == QUEST_CATEGORY.DAILY)
		{
			StartCoroutine(ProcessDailyQuests());
		}
		else if (slot.questInfo.proto.category == QUEST_CATEGORY.WEEKLY)
		{
			StartCoroutine(ProcessWeeklyQuests());
		}
		else if (slot.questInfo.proto.category == QUEST_CATEGORY.ACHIEVEMENT)
		{
			StartCoroutine(ProcessAchievement());
		}
		else if (slot.questInfo.proto.category == QUEST_CATEGORY.SCENARIO)
		{
			StartCoroutine(ProcessScenarioQuest());
		}
		else if (slot.questInfo.proto.category == QUEST_CATEGORY.MONTHLY)
		{
			StartCoroutine(ProcessMonthlyQuests());
		}
		
		// The restarted Process coroutine is still waiting its frame at this point, so this call
		// sees the previous list. RefreshQuests evaluates the overlay again once the new list is
		// in.
		ShowAllReceive_DisableBtn();
		
		rewardWindow.gameObject.SetActive(false);
		loading.SendMessage("SetDestroy");
		
		yield return null;
	}

	/// <summary>
	/// Pre-checks for a bulk claim. Each COMPLETED quest in the current list must pass the currency
	/// caps on its own, and HERO and ITEM rewards across those quests are totalled against empty
	/// slots. Example: three completed quests with one HERO reward each need 3 hero slots, so with
	/// HeroSlotEmptyCount at 2 the hero prompt opens and nothing is claimed.
	/// </summary>
	public void OnAllReceive()
	{
		if (currentQuestInfos == null || currentQuestInfos.Length == 0)
			return;
		
		int need_c_slot = 0;
		int need_i_slot = 0;

		foreach (QuestInformation q in currentQuestInfos)
		{
			if(q.status == QUEST_STATUS.COMPLETED)
			{
				if(CheckUserDataExceed(q)) return;

				// Each reward slot counts once, so a quest with two HERO slots needs two empty
				// hero slots. GRINDER and RUNE rewards are not counted here.
				CSDataLibrary.REWARD_TYPE[] types = { q.proto.reward_0_type, q.proto.reward_1_type, q.proto.reward_2_type };
				foreach (CSDataLibrary.REWARD_TYPE type in types)
				{
					switch (type)
					{
						case CSDataLibrary.REWARD_TYPE.HERO :
							need_c_slot++;
							break;
						case CSDataLibrary.REWARD_TYPE.ITEM :
							need_i_slot++;
							break;
					}
				}		
			}
		}
		
		//완료된 퀘스트 중 영웅보상이 있으면 영웅슬롯의 빈자리가 충분한지 확인.
		if(need_c_slot > 0)
		{
			int empty_c_slot = UserDataManager.Instance().HeroSlotEmptyCount;
			if(empty_c_slot < need_c_slot)
			{
				StartCoroutine(CheckInventory(SLOT_TYPE.HERO));
				return;
			}
		}
		//완료된 퀘스트 중 아이템보상이 있으면 아이템슬롯의 빈자리가 충분한지 확인.
		if(need_i_slot > 0)
		{
			int empty_i_slot = UserDataManager.Instance().ItemSlotEmptyCount;
			if(empty_i_slot < need_i_slot)
			{
				StartCoroutine(CheckInventory(SLOT_TYPE.ITEM));
				return;
			}
		}

		//획득 사운드
		UISoundManager.Instance().PlaySound(UISoundManager.UISOUNDKEY.UI_Congratulation, Vector3.zero);
		StartCoroutine(ProcessAllReceive());
	}

	/// <summary>
	/// Claims every COMPLETED quest in the current list one after another, with each request
	/// finishing before the next starts. A popup is cloned for each quest, with offsets 0, 2, 4 and
	/// so on taken from count.
	/// </summary>
	public IEnumerator ProcessAllReceive()
	{
		if(currentQuestInfos == null || currentQuestInfos.Length == 0)
			yield break;
		
		// Shows the disable overlay right away; RefreshQuests recomputes it after the rebuild.
		allReceiveDisable.SetActive(true);
		
		int count = 0;

		// These flags are set for every quest in the list, claimed or not, so a single-category
		// list sets only that category's flag.
		bool b_daily = false;
		bool b_weekly = false;
		bool b_Achievement = false;
		bool b_Scenario = false;
		bool b_monthly = false;
		
		//처리해야할 퀘스트중 우선순위가 높은(현재) 녀석을 판단하기 위해.
		//퀘스트는 데일리-주간-업적 순(확장시 여기에 긁어서 추가)으로 우선순위를 갖는다.



		foreach (QuestInformation q in currentQuestInfos)
		{
			if(q.status == QUEST_STATUS.COMPLETED)
			{
				yield return StartCoroutine(UserDataManager.Instance().GetQuestReward(q.id, delegate(RewardInformation rewards)
				{
				}));

				//팝업 띄우는것 처리
				rewardWindow.gameObject.SetActive(true);
				GameObject newPopup = UtilFunctions.MakeClone(rewardWindow.gameObject, false);
				QuestRewardPopup popup = newPopup.GetComponent<QuestRewardPopup>();
				popup.Initialize(q, count);

				// The template returns to inactive right after each clone.
				rewardWindow.gameObject.SetActive(false);
				
				// Example: the first popup gets 0, the second 2 and the third 4.
				count += 2;

				List<QuestInformation> completedQuestList = UserDataManager.Instance().completedQuestInfos;
				QuestInformation tempQuestInfo = null;
				foreach(QuestInformation v in completedQuestList)
				{
					if(v.id == q.id)
					{
						tempQuestInfo = v;
					}
				}
				
				//  foreach으로 결과값 담아 실행 하면  원 리스트를 건드릴수 없다. 제거 QuestInformation 담아두고 후에 for문 나가서 제거.
				if(tempQuestInfo != null ){
					// Removes the cached completed entry matched above, where the last match wins.
					UserDataManager.Instance().completedQuestInfos.Remove(tempQuestInfo);
				}
			}


			//모든 카테고리의 퀘스트를 갱신 해주기위해 수행한 카테고리를 가져올 값 대입.
			//daily가 없으면 추가.
			if(q.proto.category == QUEST_CATEGORY.DAILY && !b_daily)
			{
				b_daily = true;
			}
			//weekly가 없으면 대입.
			else if(q.proto.category == QUEST_CATEGORY.WEEKLY && !b_weekly)
			{
				b_weekly = true;
			}
			//업적
			else if(q.proto.category == QUEST_CATEGORY.ACHIEVEMENT && !b_Achievement)
			{
				b_Achievement = true;
			}	   
			//시나리오
			else if(q.proto.category == QUEST_CATEGORY.SCENARIO && !b_Scenario)
			{
				b_Scenario = true;
			}	   
			else if(q.proto.category == QUEST_CATEGORY.MONTHLY && !b_monthly)
			{
				b_monthly= true;
			}	   
		}

		yield return StartCoroutine(UserDataManager.Instance().UpdateInfo());
		yield return StartCoroutine(UserDataManager.Instance().LevelUpResult());
		// Reloads quests before the rebuild below, which picks one tab: daily, then weekly,
		// achievement, monthly, and scenario when no other flag is set.
		yield return StartCoroutine(UserDataManager.Instance().GetQuestInfo());

		//daily우선?
		if (b_daily)
		{
			StartCoroutine(ProcessDailyQuests());
		}
		//weekly우선?
		else if (b_weekly)
		{
			StartCoroutine(ProcessWeeklyQuests());
		}
		//achiment 우선?
		else if (b_Achievement)
		{
			StartCoroutine(ProcessAchievement());
		}
		else if (b_monthly)
		{
			StartCoroutine(ProcessMonthlyQuests());
		}
		//아무값도 없으면 시나리오 실행. 실행중인 퀘스트리스트로.
		else
		{
			StartCoroutine(ProcessScenarioQuest());
		}

		
		// These run before the started Process coroutine's refresh, which waits a frame.
		CompletedQuestShowNewObj();
		view.Reposition();
		
		if(view.ScrollView != null)
			view.ScrollView.ResetPosition();
		
		yield return null;
	}



	/// <summary>
	/// Inside the world map the quest window is closed through it. Otherwise, when a result screen
	/// is current, this window is just deactivated. bFristShow is reset either way so the next open
	/// stays silent.
	/// </summary>
	public void ToLobby()
	{
		WorldMapScript worldMapScript = UtilFunctions.GetUIRoot().GetComponent<WorldMapScript>();
		ResultScript resultScript = ResultScript.Current;

		bFristShow = true;

		if (worldMapScript)
		{
			worldMapScript.CloseQuest();
		}
		else if (resultScript)
		{
			this.gameObject.SetActive(false);
		}
	}
	
	/// <summary>
	/// Only quests with status NONE can jump. When a world map exists, it handles the jump and any
	/// refusal reason is shown as a tooltip on the slot. Otherwise the target menu is stored in
	/// WorldMapScript.currentMenu and the stage screen returns to the world.
	/// </summary>
	public void OnShortcut(QuestInfoSlot slot)
	{
		if (slot == null || slot.questInfo.status != QUEST_STATUS.NONE) return;

		QUEST_SHORTCUT shortcut = slot.questInfo.proto.shortcut_type;
		string reason = null;
		
		WorldMapScript worldMapScript = UtilFunctions.GetWorldMapScript();
		if (worldMapScript)
		{
			if (!worldMapScript.QuestShortCut(slot.questInfo.proto.category, shortcut, out reason))
			{
				slot.ShowLockTooltip(reason);
			}
		}
		else 
		{
			if (shortcut ==	QUEST_SHORTCUT.HERO_FUSION || 
			    shortcut ==	QUEST_SHORTCUT.HERO_AWAKE || 
			    shortcut ==	QUEST_SHORTCUT.HERO_TRANS || 
			    shortcut ==	QUEST_SHORTCUT.ITEM_FUSION ||
			    shortcut == QUEST_SHORTCUT.ITEM_GRINDER ||
			    shortcut == QUEST_SHORTCUT.HERO_TRANS_FUSION)
			{
				// Set only for the hero and item shortcut types listed above, before the world
				// menu is chosen.
				WorldInventoryScript.IsDefeatResultGo = true;
			}
			
			WorldMapScript.currentMenu = UtilFunctions.ConvertToQuestShortCut(shortcut);
			EnterStageScript enterStageScript = UtilFunctions.GetUIRoot().GetComponentInChildren<EnterStageScript>();
			if (enterStageScript != null)
				enterStageScript.ToWorld();
		}
	}

	/// <summary>
	/// Yields on a yes/no message for the hero or item storage. When bSuccess is still false
	/// afterwards, which includes the case where the callback never ran, and a world map exists,
	/// the quest window closes and the matching inventory opens. bFristShow is then reset for the
	/// next open.
	/// </summary>
	private IEnumerator CheckInventory(SLOT_TYPE type)
	{
		bool bSuccess = false;

		//onoff popup
		if(type == SLOT_TYPE.HERO)
		{
			yield return MessageBox.ShowYesNo("Text_SlotInsufficiency_Hero", 
			                                  (bool isSuccess) => { bSuccess = isSuccess; }, 
			                                  "Text_SlotSceenMove", "Text_Close");
		}
		else if(type == SLOT_TYPE.ITEM)
		{
			yield return MessageBox.ShowYesNo("Text_SlotInsufficiency_Item", 
			                                  (bool isSuccess) => { bSuccess = isSuccess; }, 
			                                  "Text_SlotSceenMove", "Text_Close");
		}

		if (!bSuccess)
		{
			//slot 정리화면 넘으로 이동.
			WorldMapScript worldmapScript = UtilFunctions.GetUIRoot().GetComponent<WorldMapScript>();
			
			if (worldmapScript)
			{
				if(type == SLOT_TYPE.HERO)
				{
					worldmapScript.CloseQuest();
					worldmapScript.OnOpenHeroInventory(null);
				}
				else if(type == SLOT_TYPE.ITEM)
				{
					worldmapScript.CloseQuest();
					worldmapScript.OpenItemInventory();
				}

				bFristShow = true;
			}
		}
	}
	#region CLISTDOCS
	
	public void BringToFront()
	{
		// Raises this window's NGUI widget depths by 300.
		NGUITools.AdjustDepth(this.gameObject, 300);
	}
	
	public int GetObjectCount()
	{
		// Returns 0 before any list has been loaded.
		return currentQuestInfos == null ? 0 : currentQuestInfos.Length;
	}
	
	/// <summary>
	/// Fills one row. Unset data or an out-of-range index leaves the row untouched. The New mark
	/// comes from questShowNew, and the select marker shows when the row's id equals
	/// shortcutQuestID.
	/// </summary>
	public void OnShowObject(int idx, GameObject showObject) 
	{
		if (currentQuestInfos == null) return;
		if (currentQuestInfos.Length <= idx) return;
		
		QuestInformation quest = currentQuestInfos[idx];
		QuestInfoSlot slot = showObject.GetComponent<QuestInfoSlot>();
		slot.Initialize(quest);
		slot.ShowNew(questShowNew.Contains(quest.id));
		slot.ShowSelectMarker(shortcutQuestID == quest.id);
	}
	
	
	#endregion
}
