using System;
using System.Linq;
using UnityEngine;
using Xunit;
using static Printed;

// Quest jobs: the lobby session through the host, played by typed lines (OpenQuest, the tabs, a row's Receive button,
// OnAllReceive); the checks read the printed screens and the user's data. The local manager makes every quest of the
// table completed at its count, so each row can be claimed once.
[Collection("Game")]
public class QuestJobTests
{
	static UserDataManager Data { get { return UserDataManager.Instance(); } }

	static QuestInformation Quest(int protoId) { return Data.questInfos.Values.First(q => q.proto_id == protoId); }

	// One row's block of a printed screen: from the row's name label to the row's end.
	static string Row(string screen, string name)
	{
		string[] lines = screen.Split('\n');
		int at = Array.FindIndex(lines, l => l.Contains("questCategoryLabel  [UILabel: \"" + name + "\"]"));
		if (at < 0) return "";
		int start = at, indent = lines[at].Length - lines[at].TrimStart().Length;
		while (start > 0 && lines[start - 1].Length - lines[start - 1].TrimStart().Length == indent) start--;
		int end = at + 1;
		while (end < lines.Length && lines[end].Length - lines[end].TrimStart().Length >= indent) end++;
		return string.Join("\n", lines, start, end - start);
	}

	[Fact]
	public void Quests_ClaimOne_TheRowsReceiveButtonGivesTheRewardAndFinishesTheQuest()
	{
		Lobby.Play("OpenQuest\nshow\nclick Receive #2\nshow", output =>
		{
			string list = Lobby.Screen(output, 2);
			Assert.Contains("Receive  [UIButton: enabled]", Row(list, "Stage runner"));
			Assert.Contains("questRequireCount  [UILabel: \"(3/3)\"]", Row(list, "Stage runner"));
			Assert.Contains("questExplanation  [UILabel: \"Log in today.\"]", list);
			// the second row (Clear stages, 10 keys): the reward popup, the keys, the row finished
			string after = Lobby.LastScreen(output);
			Assert.Contains("questName  [UILabel: \"[Daily]Clear stages\"]", after);
			Assert.Contains("rewardTex  [UITexture: 'key_icon']", after);
			Assert.Contains("finishLabel", Row(after, "Stage runner"));
			Assert.DoesNotContain("Receive", Row(after, "Stage runner"));
			Assert.Contains("Receive  [UIButton: enabled]", Row(after, "Daily login"));
			Assert.Contains("DailyQuestClearStatus  [UILabel: \"Daily quests 1/2\"]", after);
			Assert.Equal(Data.userinfo.maxKey + 10, Data.userinfo.dungeonCost);
			Assert.Equal(QUEST_STATUS.FINISH, Quest(2).status);
			Assert.Equal(QUEST_STATUS.COMPLETED, Quest(1).status);
		});
	}

	[Fact]
	public void Quests_ClaimAll_TakesEveryCompletedQuestOfTheTab()
	{
		Lobby.Play("OpenQuest\nOnAllReceive\nshow", output =>
		{
			string after = Lobby.LastScreen(output);
			Assert.Equal(2, Count(after, "RewardWindow(Clone)"));
			Assert.Contains("questName  [UILabel: \"[Daily]Log in\"]", after);
			Assert.Contains("questName  [UILabel: \"[Daily]Clear stages\"]", after);
			Assert.Contains("finishLabel", Row(after, "Daily login"));
			Assert.Contains("finishLabel", Row(after, "Stage runner"));
			Assert.DoesNotContain("Receive  [UIButton", after);
			Assert.Contains("goldLabel  [UILabel: \"10,005,000\"]", after);
			Assert.Contains("DailyQuestClearStatus  [UILabel: \"Daily quests 2/2\"]", after);
			Assert.Equal(10005000, Data.userinfo.gold);
			Assert.Equal(Data.userinfo.maxKey + 10, Data.userinfo.dungeonCost);
			// the other tabs' quests are left as they were
			Assert.Equal(QUEST_STATUS.COMPLETED, Quest(5).status);
		});
	}

	// Each tab lists its own quests, marked new the first time they are listed; the monthly one is claimed there.
	[Fact]
	public void Quests_EachTabListsItsQuests_NewOnTheFirstListing()
	{
		Lobby.Play("OpenQuest\nshow\nclick Weekly\nshow\nclick Monthly\nshow\nclick Receive\nshow\nOnCheckBtn\nclick Scenario\nshow\nclick Achievement\nshow\nclick Daily\nshow", output =>
		{
			string daily = Lobby.Screen(output, 7);
			Assert.Contains("Daily  [UIToggle: on]", daily);
			Assert.Contains("New  [UISprite: 'icon_new']", Row(daily, "Daily login"));
			Assert.DoesNotContain("Weekly runner", daily);
			string weekly = Lobby.Screen(output, 6);
			Assert.Contains("Weekly  [UIToggle: on]", weekly);
			Assert.Contains("questRequireCount  [UILabel: \"(10/10)\"]", Row(weekly, "Weekly runner"));
			Assert.Contains("New  [UISprite: 'icon_new']", Row(weekly, "Weekly runner"));
			Assert.Contains("Reward0  [UILabel: \" x 50\"]  [UITexture: 'crystal']", weekly);
			Assert.DoesNotContain("Daily login", weekly);
			string monthly = Lobby.Screen(output, 5);
			Assert.Contains("questRequireCount  [UILabel: \"(20/20)\"]", Row(monthly, "Monthly visitor"));
			Assert.Contains("Reward1  [UILabel: \" x 20\"]  [UITexture: 'key_icon']", monthly);
			// the monthly quest's two rewards: 50,000 gold and 20 keys
			string claimed = Lobby.Screen(output, 4);
			Assert.Contains("questName  [UILabel: \"[Monthly]Log in\"]", claimed);
			Assert.Contains("goldLabel  [UILabel: \"10,050,000\"]", claimed);
			Assert.Contains("finishLabel", Row(claimed, "Monthly visitor"));
			Assert.Equal(Data.userinfo.maxKey + 20, Data.userinfo.dungeonCost);
			string scenario = Lobby.Screen(output, 3);
			Assert.Contains("Receive  [UIButton: enabled]", Row(scenario, "Into the forest"));
			Assert.Contains("questExplanation  [UILabel: \"Clear stage 1-3.\"]", scenario);
			string achievement = Lobby.Screen(output, 2);
			Assert.Contains("questCategoryLabel  [UILabel: \"Chief hunter\"]", achievement);
			// listed again, the daily rows are no longer new
			string again = Lobby.LastScreen(output);
			Assert.Contains("Daily login", again);
			Assert.DoesNotContain("New  [UISprite", again);
			Assert.Contains(Quest(1).id, Data.GetQuestNewFlag());
		});
	}

	// A reward that would pass a currency's cap is refused (the scenario quest's 100 friendship points on the start's
	// 4,950 of at most 5,000), by the row and by claim all; a finished tab has nothing more to give.
	[Fact]
	public void Quests_Rules_ARewardPastTheCapIsRefused_AndAFinishedTabGivesNothingMore()
	{
		Lobby.Play("OpenQuest\nOnAllReceive\nOnCheckBtn\nOnCheckBtn\nOnAllReceive\nshow\nclick Scenario\nclick Receive\nshow\nOnQuit\nOnAllReceive\nshow\nOnQuit", output =>
		{
			string dailyAgain = Lobby.Screen(output, 3);
			Assert.DoesNotContain("RewardWindow(Clone)", dailyAgain);
			Assert.Equal(10005000, Data.userinfo.gold);
			string refused = Lobby.Screen(output, 2);
			Assert.Contains("Message  [UILabel: \"You cannot hold more friendship points.\"]", refused);
			Assert.Contains("Receive  [UIButton: enabled]", Row(refused, "Into the forest"));
			Assert.Contains("Message  [UILabel: \"You cannot hold more friendship points.\"]", Lobby.LastScreen(output));
			Assert.DoesNotContain("RewardWindow(Clone)", Lobby.LastScreen(output));
			Assert.Equal(4950, Data.userinfo.friendshipScore);
			Assert.Equal(QUEST_STATUS.COMPLETED, Quest(7).status);
		});
	}
}
