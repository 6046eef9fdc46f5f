/*
 * Builds a reward popup from either a quest or a chapter mission. It sets the title, gathers the
 * three reward type and value pairs from the record and hands them to InitRewardSlots, which
 * clones one slot per non-NONE reward from a template. Only the quest path raises the panel depths
 * and sends the tutorial open event. OnCheckBtn sends the close event, then destroys or hides the
 * popup depending on SelfDestroy.
 */
using UnityEngine;
using System.Collections.Generic;
using CSDataLibrary;

public class QuestRewardPopup : MonoBehaviour {
	public QuestRewardPopupSlot listBase;
	public RewardSlot listBase_RewardBase;
	public UIPanel rewardListPanel;
	public UILabel questName;
	public UIGrid rewardGrid;   // 보여줄 목록 등이 많지 않고 평이하여 슬롯만으로 구성
	
	public bool SelfDestroy = true;
	
	/// <summary>
	/// Holds the clones made by the last InitRewardSlots call; the next call destroys them first so
	/// rewards do not pile up.
	/// </summary>
	private List<GameObject> clonedSlots = new List<GameObject>();
	
	public void Initialize(QuestInformation quest, int value = 0)
	{
		if( quest == null ) return;
		
		string category = "[" + Localization.Get("Text_QuestMenu_" + quest.proto.category) + "]";
		questName.text = category + Localization.Get(quest.proto.SummaryDesc);
		
		CQuestData target = quest.proto;
		
		REWARD_TYPE[] rewardType = new REWARD_TYPE[3] {target.reward_0_type, target.reward_1_type, target.reward_2_type};
		string[] value0 = new string[3] {target.reward_0_value_0, target.reward_1_value_0, target.reward_2_value_0};
		string[] value1 = new string[3] {target.reward_0_value_1, target.reward_1_value_1, target.reward_2_value_1};

		InitRewardSlots(rewardType, value0, value1);
		
		UIPanel thisPanel = GetComponent<UIPanel>();
		// Both panels move up by the same amount, so the list keeps its place over the popup;
		// depths 5 and 6 with value 10 become 15 and 16.
		thisPanel.depth += value;
		rewardListPanel.depth += value;

		//튜토리얼 이벤트 전송(퀘스트)
		UtilFunctions.SendTutorialMessage( TutorialScript.EVENT.EVENT_QUEST_REWARD_OPEN );
	}

	public void Initialize(ChapterMissionInformation chapterReward)
	{
		if (chapterReward == null) {
			return;
		}
		
		questName.text = "[" + Localization.Get("Text_ChapterMission_Title") + "]";
		
		CChapterRewardData target = chapterReward.proto;
		
		CSDataLibrary.REWARD_TYPE[] rewardType = new CSDataLibrary.REWARD_TYPE[3] {target.reward_0_type, target.reward_1_type, target.reward_2_type};
		string[] value0 = new string[3] {target.reward_0_value_0.ToString(), target.reward_1_value_0.ToString(), target.reward_2_value_0.ToString()};
		string[] value1 = new string[3] {target.reward_0_value_1.ToString(), target.reward_1_value_1.ToString(), target.reward_2_value_1.ToString()};
		
		InitRewardSlots(rewardType, value0, value1);
	}
	
	/// <summary>
	/// Expects each of the three arrays to hold at least three entries, one per reward position.
	/// </summary>
	protected void InitRewardSlots( CSDataLibrary.REWARD_TYPE[] types, string[] value0, string[] value1 )
	{
		foreach( GameObject old in clonedSlots ) {
			if( old == null ) continue;
			// Hidden before Destroy because Unity removes the object only at the end of the frame,
			// and the grid should not lay it out in the meantime.
			old.SetActive(false);
			Destroy(old);
		}
		clonedSlots.Clear();
		
		// When listBase_RewardBase is set it serves every slot and listBase is left alone. The
		// chosen template is on only while cloning and is turned off afterwards.
		if(listBase_RewardBase != null)
			listBase_RewardBase.gameObject.SetActive(true);
		else
			listBase.gameObject.SetActive(true);
		
		for( int i=0; i<3; ++i) {
			if( types[i] == CSDataLibrary.REWARD_TYPE.NONE) continue;
			
			if(listBase_RewardBase != null)
			{
				GameObject newObject_new = UtilFunctions.MakeClone( listBase_RewardBase.gameObject, false);
				clonedSlots.Add(newObject_new);
				RewardSlot slot_new = newObject_new.GetComponent<RewardSlot>();
				slot_new.Initialize( types[i], value0[i], value1[i], false);
			}
			else
			{
				GameObject newObject = UtilFunctions.MakeClone( listBase.gameObject, false );
				clonedSlots.Add(newObject);
				QuestRewardPopupSlot slot = newObject.GetComponent<QuestRewardPopupSlot>();
				slot.Initialize( types[i], value0[i], value1[i] );
			}
		}
		
		if(listBase_RewardBase != null)
			listBase_RewardBase.gameObject.SetActive(false);
		else
			listBase.gameObject.SetActive(false);
		
		if( rewardGrid )
			rewardGrid.repositionNow = true;
	}
	
	public void OnCheckBtn()
	{
		//튜토리얼 이벤트 전송(퀘스트)
		UtilFunctions.SendTutorialMessage( TutorialScript.EVENT.EVENT_QUEST_REWARD_CLOSE );
		
		if( SelfDestroy) Destroy(gameObject);
		else gameObject.SetActive( false );
	}
}
