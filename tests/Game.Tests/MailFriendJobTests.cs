using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using CSDataLibrary;
using UnityEngine;
using Xunit;

// Mailbox jobs: the lobby session through the host, with steps that stand for a tap on one mail among many (the
// slot's own button calls the mail screen with its slot) run between the typed lines.
[Collection("Game")]
public class MailFriendJobTests
{
	static UserDataManager User { get { return UserDataManager.Instance(); } }

	static MailScript Mail() { return UnityEngine.Object.FindObjectOfType<MailScript>(); }

	// The listed slot of the first mail matching, as the screen built it.
	static MailSlot Slot(Func<MailInformation, bool> which)
	{
		return Mail().GetComponentsInChildren<MailSlot>().First(s => s.gameObject.activeSelf && s.mailInfo != null && which(s.mailInfo));
	}

	static bool Single(MailInformation m, REWARD_TYPE type)
	{
		return m.rewards != null && m.rewards.Count == 1 && m.rewards[0].reward == type;
	}

	[Fact]
	public void OpenMail_ListsTheMailboxOfTheLocalManager()
	{
		Lobby.Play(output =>
		{
			Assert.Equal(122, User.mailInfos.Count);
			string screen = Lobby.LastScreen(output);
			Assert.Contains("Reward!!GOLD10000", screen);
			Assert.Contains("URL Test!!", screen);
			// The general tab lists all but the 10 friendship mails.
			Assert.Equal(112, Mail().GetComponentsInChildren<MailSlot>().Count(s => s.gameObject.activeSelf));
		}, "OpenMailMenu", "show");
	}

	[Fact]
	public void ClaimAll_GivesTheSingleRewardMailsToTheUser()
	{
		int gold = 0, cash = 0;
		Lobby.Play(output =>
		{
			Assert.Equal(gold + 10000, User.userinfo.gold);
			Assert.Equal(cash + 100, User.userinfo.cash);
			Assert.DoesNotContain(User.mailInfos.Values, m => Single(m, REWARD_TYPE.GOLD));
			// Scroll mails wait for their own claim.
			Assert.Contains(User.mailInfos.Values, m => Single(m, REWARD_TYPE.JOB_SCROLL));
			Assert.DoesNotContain("Reward!!GOLD10000", Lobby.LastScreen(output));
		}, "OpenMailMenu", (Action)(() => { gold = User.userinfo.gold; cash = User.userinfo.cash; }), "OnMailReceiveAll", "show");
	}

	[Fact]
	public void ClaimOne_ReadsTheMailAndGivesItsRewardToTheUser()
	{
		int gold = 0;
		long id = 0;
		Lobby.Play(output =>
		{
			Assert.Equal(gold + 10000, User.userinfo.gold);
			Assert.True(User.mailInfos[id].isRead);
			Assert.True(User.mailInfos[id].gotReward);
			Assert.DoesNotContain("Reward!!GOLD10000", Lobby.LastScreen(output));
		}, "OpenMailMenu", (Action)(() =>
		{
			gold = User.userinfo.gold;
			MailSlot slot = Slot(m => Single(m, REWARD_TYPE.GOLD));
			id = slot.mailInfo.id;
			Mail().OnMailReceiveForMailSlot(slot);
		}), "show");
	}

	[Fact]
	public void JobScroll_PicksARoleAndSummonsTheHeroFromTheMail()
	{
		int heroes = 0;
		long id = 0;
		string notChosen = null;
		Lobby.Play(output =>
		{
			Assert.Contains("Text_Choice_Job_NotSelect", notChosen);
			Assert.Contains("Selected  [UISprite: 'job_selected']", JobScreen(output));
			Assert.Equal(heroes + 1, User.charInfo.Count);
			Assert.True(User.mailInfos[id].gotReward);
			CharacterInformation hero = User.charInfo.Values.Last();
			Assert.Contains("Name  [UILabel: \"" + Localization.Get(hero.proto.NAME) + "\"]", SummonScreen(output));
			Assert.DoesNotContain("SummonJobScroll", Lobby.LastScreen(output));
		}, "OpenMailMenu", (Action)(() =>
		{
			heroes = User.charInfo.Count;
			MailSlot slot = Slot(m => Single(m, REWARD_TYPE.JOB_SCROLL));
			id = slot.mailInfo.id;
			Mail().OnMailReceiveForMailSlot(slot);
		}),
		"click SummonButton",      // no role chosen yet: refused
		(Action)(() => { notChosen = string.Join(" ", UnityEngine.Object.FindObjectOfType<MessageBox>().GetComponentsInChildren<UILabel>().Select(l => l.text)); }),
		"OnQuit",
		(Action)(() => { if (User.charInfo.Count != heroes || User.mailInfos[id].gotReward) notChosen = "claimed"; }),
		"click 1Melee",
		"show",
		"click SummonButton",
		"show",
		"click CloseButton",       // the summoned hero's view closes the scroll
		"show");
	}

	// The local mail's select scroll carries its scroll group (value0) but no summon type (value1): the select screen
	// opens from the mail, answers with its own check (the message only it shows) and closes; the mail stays unclaimed.
	[Fact]
	public void SelectScroll_OpensTheSelectScreenWhichRefusesTheScrollWithoutASummonType()
	{
		int heroes = 0;
		long id = 0;
		string refused = null;
		Lobby.Play(output =>
		{
			Assert.Contains("ERR_UNKNOWN_SELECT_SCROLL_TYPE", refused);
			Assert.Equal(heroes, User.charInfo.Count);
			Assert.True(User.mailInfos[id].isRead);
			Assert.False(User.mailInfos[id].gotReward);
			Assert.Null(UnityEngine.Object.FindObjectOfType<SummonSelectScript>());
			Assert.DoesNotContain("ERR_UNKNOWN_SELECT_SCROLL_TYPE", Lobby.LastScreen(output));
		}, "OpenMailMenu", (Action)(() =>
		{
			heroes = User.charInfo.Count;
			MailSlot slot = Slot(m => Single(m, REWARD_TYPE.SELECT_SCROLL));
			id = slot.mailInfo.id;
			Mail().OnMailReceiveForMailSlot(slot);
		}),
		(Action)(() => { refused = string.Join(" ", UnityEngine.Object.FindObjectOfType<MessageBox>().GetComponentsInChildren<UILabel>().Select(l => l.text)); }),
		"OnQuit",
		"show");
	}

	// The show after the role was chosen, and the one after the summon.
	static string JobScreen(string output) { return Shows(output)[Shows(output).Count - 3]; }
	static string SummonScreen(string output) { return Shows(output)[Shows(output).Count - 2]; }
	static List<string> Shows(string output)
	{
		List<string> shows = new List<string>();
		for (int at = output.IndexOf("> show", StringComparison.Ordinal); at >= 0; )
		{
			int next = output.IndexOf("> show", at + 1, StringComparison.Ordinal);
			shows.Add(next < 0 ? output.Substring(at) : output.Substring(at, next - at));
			at = next;
		}
		return shows;
	}

	[Fact]
	public void FriendshipMailsToAll_AddsTheirPoints()
	{
		int score = 0;
		Lobby.Play(output =>
		{
			Assert.Equal(score + 100, User.userinfo.friendshipScore);
			Assert.DoesNotContain(User.mailInfos.Values, m => Single(m, REWARD_TYPE.FRIENDSHIP));
			Assert.Contains("Text_FriendShipScore_AllGet", Lobby.LastScreen(output));
		}, "OpenMailMenu", (Action)(() =>
		{
			score = User.userinfo.friendshipScore;
			UIToggle community = Mail().menuToggles[1];
			community.value = true;
			Mail().OnToggleMenu(community);
		}), "OnMailReceiveAll", "show");
	}

	[Fact]
	public void ReadAndDelete_RemovesTheMail()
	{
		long id = 0;
		Lobby.Play(output =>
		{
			Assert.False(User.mailInfos.ContainsKey(id));
			Assert.Equal(111, Mail().GetComponentsInChildren<MailSlot>().Count(s => s.gameObject.activeSelf && s.name != "Deleted"));
		}, "OpenMailMenu", (Action)(() =>
		{
			MailSlot slot = Slot(m => m.rewards == null);
			id = slot.mailInfo.id;
			Mail().OnReadMail(slot);
		}), "OnDeleteButton", "show");
	}

	[Fact]
	public void Claim_IsRefusedOverTheCapsAndWithAFullHeroInventory()
	{
		int gold = 0;
		long goldId = 0, heroId = 0;
		Lobby.Play(output =>
		{
			Assert.Equal(gold, User.userinfo.gold);
			Assert.False(User.mailInfos[goldId].gotReward);
			Assert.False(User.mailInfos[heroId].gotReward);
			Assert.Contains("Text_Exceed_UserGold", output);
			Assert.Contains("Text_HeroFull_Message", output);
		}, "OpenMailMenu", (Action)(() =>
		{
			User.userinfo.gold = gold = 199999995;
			MailSlot slot = Slot(m => Single(m, REWARD_TYPE.GOLD));
			goldId = slot.mailInfo.id;
			Mail().OnMailReceiveForMailSlot(slot);
		}), "OnQuit", (Action)(() =>
		{
			CharacterInformation hero = User.charInfo.Values.First();
			for (long i = 1; User.HeroSlotEmptyCount > 0; i++) User.charInfo[900000000 + i] = hero;
			MailSlot slot = Slot(m => Single(m, REWARD_TYPE.HERO));
			heroId = slot.mailInfo.id;
			Mail().OnMailReceiveForMailSlot(slot);
		}), "OnQuit");
	}
}

[Collection("Game")]
public class FriendJobTests
{
	static UserDataManager User { get { return UserDataManager.Instance(); } }

	static FriendInfoScript Friends() { return UnityEngine.Object.FindObjectOfType<FriendInfoScript>(); }

	// The search button hands the screen its name field.
	static Action Search(string name)
	{
		return () =>
		{
			UIInput input = Friends().recommendFriendMode.GetComponentInChildren<UIInput>(true);
			input.value = name;
			Friends().OnFriendResearch(input);
		};
	}

	[Fact]
	public void OpenFriends_ListsTheFriendsOfTheLocalManager()
	{
		Lobby.Play(output =>
		{
			Assert.Equal(50, User.friendInfos.Count);
			string screen = Lobby.LastScreen(output);
			Assert.Contains("DefaultFriend9949", screen);
			Assert.Contains("4950/5000", screen);
			// The local login is a guest's: the Kakao friend and invite tabs are hidden.
			Assert.True(User.userinfo.GuestMode);
			Assert.False(Friends().kakaoFriendBtn.gameObject.activeSelf);
			Assert.False(Friends().kakaoInviteBtn.gameObject.activeSelf);
			Assert.DoesNotContain("Kakao", screen);
		}, "OpenFriends", "show");
	}

	[Fact]
	public void SearchByName_ShowsTheFoundPlayer()
	{
		Lobby.Play(output =>
		{
			Assert.Contains("\"Zed\"", Lobby.LastScreen(output));
		}, "OpenFriends", Search("Zed"), "show");
	}

	[Fact]
	public void SendFriendshipToAll_PaysFivePerFriendUpToTheCap()
	{
		Lobby.Play(output =>
		{
			Assert.Equal(5000, User.userinfo.friendshipScore);
			Assert.Contains("Text_Friend_AllSend", output);
			Assert.Contains("5000/5000", Lobby.LastScreen(output));
		}, "OpenFriends", "OnAllSendHeart", "show", "OnQuit", "show");
	}

	[Fact]
	public void DeleteFriend_RemovesItAfterTheQuestion()
	{
		long id = 0;
		Lobby.Play(output =>
		{
			Assert.Equal(49, User.friendInfos.Count);
			Assert.False(User.friendInfos.ContainsKey(id));
			Assert.Contains("Text_FriendSureDelete", output);
			Assert.Contains("49/100", Lobby.LastScreen(output));
		}, "OpenFriends", (Action)(() =>
		{
			FriendInfoSlot slot = Friends().GetComponentsInChildren<FriendInfoSlot>().First(s => s.friendInfo != null);
			id = slot.friendInfo.nfguid;
			Friends().OnDelete(slot);
		}), "OnQuit", "show");
	}

	[Fact]
	public void SendRequest_TakesTheRecommendedPlayerOffTheList()
	{
		long id = 0;
		string name = null;
		Lobby.Play(output =>
		{
			Assert.DoesNotContain("\"" + name + "\"", Lobby.LastScreen(output));
			// The local manager makes about half the requests friends at once and queues the rest.
			Assert.Equal(User.friendInfos.Count == 51, User.friendInfos.ContainsKey(id));
		}, "OpenFriends", (Action)(() => Friends().recommendFriendBtn.value = true), (Action)(() =>
		{
			FriendInfoSlot slot = Friends().GetComponentsInChildren<FriendInfoSlot>().First(s => s.friendInfo != null);
			id = slot.friendInfo.nfguid;
			name = slot.friendInfo.name;
			Friends().OnRequestFriend(slot);
		}), "show");
	}

	static FriendInfoSlot Listed(Func<FriendInformation, bool> which)
	{
		return Friends().GetComponentsInChildren<FriendInfoSlot>().First(s => s.gameObject.activeSelf && s.friendInfo != null && which(s.friendInfo));
	}

	static List<FriendInformation> Awaiting()
	{
		List<FriendInformation> list = null;
		User.StartCoroutine(User.GetAddAwaitingList(l => list = l));
		GameHost.RunUntilIdle();
		return list;
	}

	[Fact]
	public void ReceivedRequests_AcceptOneAndRefuseAnother()
	{
		bool accepted = false;
		string screen = null;
		Lobby.Play(output =>
		{
			Assert.Contains("\"AddAwaiting1\"", screen);
			// The local manager accepts about half the answers; a failed one keeps the request and the friends as they were.
			Assert.Equal(accepted, User.friendInfos.ContainsKey(1111));
			Assert.Equal(accepted ? 51 : 50, User.friendInfos.Count);
			Assert.Equal(!accepted, Awaiting().Any(f => f.nfguid == 1111));
			if (!accepted) Assert.Contains("TARGET_FRIEND_OVERFLOW", output);
			// The refused one leaves the list and never becomes a friend.
			Assert.DoesNotContain(Awaiting(), f => f.nfguid == 2222);
			Assert.False(User.friendInfos.ContainsKey(2222));
			Assert.DoesNotContain("\"AddAwaiting2\"", Lobby.LastScreen(output));
		}, "OpenFriends", (Action)(() => Friends().requestsReceivedBtn.value = true),
		(Action)(() => { screen = ScreenText.Render(); Friends().OnConfirmRequests(Listed(f => f.nfguid == 1111)); }),
		(Action)(() => { accepted = User.friendInfos.ContainsKey(1111); Friends().OnDelete(Listed(f => f.nfguid == 2222)); }),
		"show");
	}

	// What the show before the last printed.
	static string ShowBefore(string output)
	{
		int last = output.LastIndexOf("> show", StringComparison.Ordinal);
		int at = output.LastIndexOf("> show", last - 1, StringComparison.Ordinal);
		return output.Substring(at, last - at);
	}

	static List<FriendInformation> Sent()
	{
		List<FriendInformation> list = null;
		User.StartCoroutine(User.GetRequestAddFriendList(l => list = l));
		GameHost.RunUntilIdle();
		return list;
	}

	[Fact]
	public void SentRequest_IsListedAndCancelled()
	{
		long id = 0;
		string name = null;
		Lobby.Play(output =>
		{
			Assert.Contains("\"" + name + "\"", ShowBefore(output));
			Assert.Empty(Sent());
			Assert.False(User.friendInfos.ContainsKey(id));
			Assert.DoesNotContain("\"" + name + "\"", Lobby.LastScreen(output));
		}, "OpenFriends", (Action)(() => Friends().recommendFriendBtn.value = true), (Action)(() =>
		{
			// Recommended players are asked until one request waits for an answer (the local manager makes the others friends at once).
			for (int i = 0; i < 10 && Sent().Count == 0; i++)
			{
				Friends().OnRequestFriend(Listed(f => true));
				GameHost.RunUntilIdle();
			}
			id = Sent()[0].nfguid;
			name = Sent()[0].name;
			Friends().requestSentBtn.value = true;
		}), "show", (Action)(() => Friends().OnDelete(Listed(f => f.nfguid == id))), "show");
	}

	// Friends' stage progress is shown where the code fills FriendStageInfoSlot: on the tower's floors (GetTowerInfo gives
	// each friend's clear of a tower floor); their rankings (FriendRankInfoSlot) are TowerJobTests' part.
	[Fact]
	public void TowerFloors_ShowTheNewestFriendClearAndListTheFloorsFriends()
	{
		Lobby.Play("OpenTowerOfExam\nshow", output =>
		{
			TowerScript tower = UnityEngine.Object.FindObjectOfType<TowerScript>();
			TowerInfo info = (TowerInfo)typeof(TowerScript).GetField("towerInfo", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(tower);
			Assert.Equal(User.friendInfos.Count, info.friendStageInfos.Length);
			FriendStageInfoSlot tapped = null;
			List<FriendStageInfo> tappedClears = null;
			foreach (GameObject floor in tower.EASY_stageObjects)
			{
				int id = GameDataTable.Instance().GetStageRewardInfo(WORLD_TYPE.EXAM, 1, int.Parse(floor.name.Split('_')[0]), DUNGEON_DIFFICULTY.EASY).id;
				List<FriendStageInfo> clears = info.friendStageInfos.Where(f => f.dungeon_id == id).ToList();
				Transform marker = floor.transform.Find("PlayerBase");
				if (clears.Count == 0)
				{
					Assert.True(marker == null || !marker.gameObject.activeSelf);
					continue;
				}
				// The marker shows the friend of the newest clear, and the label how many more cleared the floor.
				FriendStageInfoSlot slot = marker.GetComponent<FriendStageInfoSlot>();
				Assert.True(marker.gameObject.activeSelf);
				Assert.Equal(clears.Max(f => f.clearTS), slot.Info.clearTS);
				string text = ScreenText.Render(marker.gameObject);
				Assert.Contains("Name  [UILabel: \"" + slot.friendInfo.name + "\"]", text);
				Assert.Contains("Level  [UILabel: \"Lv." + slot.friendInfo.level + "\"]", text);
				if (clears.Count > 1) Assert.Contains("MemberCount  [UILabel: \"+" + (clears.Count - 1) + "\"]", text);
				else Assert.DoesNotContain("MemberCount", text);
				tapped = slot;
				tappedClears = clears;
			}
			if (tapped == null) return;
			// The marker's button: the floor's friends listed, the floor's number shown.
			tapped.OnShowFriends();
			GameHost.RunUntilIdle();
			TowerStageFriendInfo list = tower.FriendInfo;
			Assert.True(list.gameObject.activeSelf);
			Assert.Equal(tapped.Info.dungeon_id, GameDataTable.Instance().GetStageRewardInfo(WORLD_TYPE.EXAM, 1, int.Parse(list.Floor.text), DUNGEON_DIFFICULTY.EASY).id);
			string[] listed = list.Grid.GetComponentsInChildren<FriendStageInfoSlot>().Where(s => s != list.FriendSlotBase).Select(s => s.nameLabel.text).ToArray();
			Assert.Equal(tappedClears.Select(f => f.friendInfo.name).OrderBy(n => n), listed.OrderBy(n => n));
			Assert.Contains("Name  [UILabel: \"" + tapped.friendInfo.name + "\"]", ScreenText.Render(list.gameObject));
		});
	}

	[Fact]
	public void EmptySearchAndSendingOverTheCap_AreRefused()
	{
		Lobby.Play(output =>
		{
			Assert.Contains("Text_Friend_IsNullOrEmpty", output);
			Assert.Contains("Text_SendFail_Friendship", output);
			Assert.Equal(5000, User.userinfo.friendshipScore);
		}, "OpenFriends", Search(""), "OnQuit", (Action)(() => User.userinfo.friendshipScore = 5000), "OnAllSendHeart", "show");
	}
}
