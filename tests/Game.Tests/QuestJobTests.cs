using System;
using System.Linq;
using UnityEngine;
using Xunit;

// Quest jobs: the lobby session through the host; a step is a typed line or a tap (an Action run on the
// idle game, standing for a button the host cannot name or a change of the user's data before the tap).
[Collection("Game")]
public class QuestJobTests
{
	static UserDataManager Data { get { return UserDataManager.Instance(); } }

	static QuestInformation Quest(int protoId) { return Data.questInfos.Values.First(q => q.proto_id == protoId); }

	static QuestInfoSlot Row(int protoId)
	{
		return UnityEngine.Object.FindObjectsOfType<QuestInfoSlot>().First(s => s.gameObject.activeSelf && s.questInfo != null && s.questInfo.proto_id == protoId);
	}

	// A quest row's receive button (QuestInfoScript.OnReceive with the row).
	static Action Receive(int protoId)
	{
		return () => UnityEngine.Object.FindObjectOfType<QuestInfoScript>().OnReceive(Row(protoId));
	}

	static int Popups() { return UnityEngine.Object.FindObjectsOfType<QuestRewardPopup>().Count(p => p.gameObject.activeSelf); }

	[Fact]
	public void Quests_OpenShowsDailyListWithProgressAndNewMarksOnce()
	{
		bool firstNew = false, secondNew = true, achievementNew = false;
		Lobby.Play(output =>
		{
			string screen = Lobby.LastScreen(output);
			Assert.Contains("questCategoryLabel  [UILabel: \"Daily login\"]", screen);
			Assert.Contains("questRequireCount  [UILabel: \"(3/3)\"]", screen);
			Assert.Contains("questExplanation  [UILabel: \"Log in today.\"]", screen);
			Assert.True(firstNew);
			Assert.False(secondNew);
			Assert.True(achievementNew);
			Assert.Contains(Quest(1).id, Data.GetQuestNewFlag());
		},
		"OpenQuest",
		(Action)(() => { firstNew = Row(1).newObj.activeSelf; achievementNew = Data.IS_NEWQUEST(QUEST_CATEGORY.ACHIEVEMENT); }),
		"CloseQuest",
		"OpenQuest",
		(Action)(() => { secondNew = Row(1).newObj.activeSelf; }),
		"show");
	}

	[Fact]
	public void Quests_ClaimCompleted_GivesTheRewardAndFinishesTheQuest()
	{
		int keys = 0;
		Lobby.Play(output =>
		{
			Assert.Equal(keys + 10, Data.userinfo.dungeonCost);
			Assert.Equal(QUEST_STATUS.FINISH, Quest(2).status);
			Assert.Equal(QUEST_STATUS.COMPLETED, Quest(1).status);
			Assert.Equal(1, Popups());
			string screen = Lobby.LastScreen(output);
			Assert.Contains("questName  [UILabel: \"[Daily]Clear stages\"]", screen);
			Assert.Contains("rewardTex  [UITexture: 'key_icon']", screen);
			Assert.True(Row(2).finishLabel.gameObject.activeSelf);
		},
		"OpenQuest",
		(Action)(() => { keys = Data.userinfo.dungeonCost; }),
		Receive(2),
		"show");
	}

	[Fact]
	public void Quests_Rules_UnfinishedAndFinishedQuestsAreRefused()
	{
		int popupsAfterRefusals = -1, keys = 0;
		Lobby.Play(output =>
		{
			Assert.Equal(0, popupsAfterRefusals);
			Assert.Equal(keys, Data.userinfo.dungeonCost);
			Assert.Equal(QUEST_STATUS.IN_PROGRESS, Quest(2).status);
			Assert.Equal(QUEST_STATUS.FINISH, Quest(1).status);
		},
		"OpenQuest",
		(Action)(() => { Quest(2).status = QUEST_STATUS.IN_PROGRESS; Quest(1).status = QUEST_STATUS.FINISH; keys = Data.userinfo.dungeonCost; }),
		Receive(2),
		Receive(1),
		(Action)(() => { popupsAfterRefusals = Popups(); }));
	}
}
