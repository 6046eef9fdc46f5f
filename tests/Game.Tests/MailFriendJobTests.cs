using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;
using CSDataLibrary;
using UnityEngine;
using Xunit;
using static Printed;

// Mailbox jobs as a player types them into the host: a mail row's own buttons (ReceiveButton claims its one reward,
// DeleteButton deletes a mail without rewards, OpenButton and a tap on the row read it), the reader's buttons and the
// friendship tab. The local manager's mailbox lists, in order, 28 single-reward mails (RUNE, GOLD, USER_EXP, CASH, ...,
// JOB_SCROLL 13th, SELECT_SCROLL 14th), 28 "URL Test!!" mails without rewards, 28 "URL Test with Item!" and 28 "Text
// with Item!" mails of three rewards each, and 10 friendship mails (the friendship tab).
[Collection("Game")]
public class MailFriendJobTests
{
	static UserDataManager User { get { return UserDataManager.Instance(); } }

	static int Gold(string screen) { return int.Parse(LabelText(screen, "goldLabel").Replace(",", "")); }
	static int Crystals(string screen) { return int.Parse(LabelText(screen, "crystalLabel").Replace(",", "")); }
	static int Friendship(string screen) { return int.Parse(LabelText(screen, "friendshipScoreLabel").Replace(",", "")); }

	static bool Single(MailInformation m, REWARD_TYPE type)
	{
		return m.rewards != null && m.rewards.Count == 1 && m.rewards[0].reward == type;
	}

	[Fact]
	public void ReadMail_ShowsItInTheReaderWhichClaimsItsRewards()
	{
		Lobby.Play("OpenMailMenu\nshow\nclick OpenButton #29\nshow\nclick RecieveButton\nshow", output =>
		{
			string list = Lobby.Screen(output, 3), reader = Lobby.Screen(output, 2), after = Lobby.LastScreen(output);
			Assert.Equal(112, Count(list, "Mail(Clone)"));
			// The first "Text with Item!" mail: its text and its three rewards, with the reader's receive button.
			Assert.Contains(Label("titleLabel", "Text with Item!"), reader);
			Assert.Contains(Label("textLabelForReward", "Hello! Welocome to Hell!!"), reader);
			Assert.Contains(Label("amountLabel", "X 10000"), reader);
			// The rewards in the order experience, gold, then the rest.
			Assert.Equal(new[] { "ExpReward(Clone)", "GoldReward(Clone)", "Reward(Clone)" },
				Regex.Matches(Part(reader, "RewardTable"), @"\w*Reward\(Clone\)").Select(m => m.Value));
			Assert.Contains("RecieveButton  [UIButton: enabled]", reader);
			// The reader closed, the mail left the mailbox and the list, and its gold came to the user.
			Assert.Equal(27, User.mailInfos.Values.Count(m => m.title == "Text with Item!"));
			Assert.DoesNotContain("titleLabel", after);
			Assert.Equal(111, Count(after, "Mail(Clone)"));
			Assert.Equal(Gold(reader) + 10000, Gold(after));
			Assert.Equal(Gold(after), User.userinfo.gold);
		});
	}

	[Fact]
	public void ClaimOne_GivesTheMailsRewardAndTakesItOffTheList()
	{
		Lobby.Play("OpenMailMenu\nshow\nclick ReceiveButton #2\nshow\nOnClose\nOpenMailMenu\nshow", output =>
		{
			string before = Lobby.Screen(output, 3), after = Lobby.Screen(output, 2);
			// Nor is it listed when the mailbox opens again.
			Assert.DoesNotContain(Label("title", "Reward!!GOLD10000"), Lobby.LastScreen(output));
			Assert.Equal(111, Count(Lobby.LastScreen(output), "Mail(Clone)"));
			Assert.Contains(Label("title", "Reward!!GOLD10000"), before);
			Assert.DoesNotContain(Label("title", "Reward!!GOLD10000"), after);
			Assert.Contains(Label("title", "Reward!!RUNERune1"), after);
			Assert.DoesNotContain(User.mailInfos.Values, m => Single(m, REWARD_TYPE.GOLD));
			Assert.Equal(121, User.mailInfos.Count);
			Assert.Equal(Gold(before) + 10000, Gold(after));
			Assert.Equal(Gold(after), User.userinfo.gold);
		});
	}

	[Fact]
	public void ClaimAll_GivesTheSingleRewardMailsAndLeavesTheScrollsForTheirOwnClaim()
	{
		Lobby.Play("OpenMailMenu\nshow\nOnMailReceiveAll\nshow", output =>
		{
			string before = Lobby.Screen(output, 2), after = Lobby.LastScreen(output);
			Assert.Equal(Gold(before) + 10000, Gold(after));
			Assert.Equal(Crystals(before) + 100, Crystals(after));
			Assert.Equal(Gold(after), User.userinfo.gold);
			Assert.DoesNotContain(User.mailInfos.Values, m => Single(m, REWARD_TYPE.GOLD));
			Assert.DoesNotContain(Label("title", "Reward!!GOLD10000"), after);
			// Scroll mails wait for their own claim, as do the mails of several rewards.
			Assert.Contains(User.mailInfos.Values, m => Single(m, REWARD_TYPE.JOB_SCROLL) && !m.gotReward);
			Assert.Contains(Label("title", "Reward!!JOB_SCROLL4"), after);
			Assert.Contains(Label("title", "Text with Item!"), after);
		});
	}

	[Fact]
	public void FriendshipMails_AreClaimedTogetherFromTheirTab()
	{
		Lobby.Play("OpenMailMenu\nclick email_community\nshow\nOnMailReceiveAll\nshow\nOnQuit\nshow", output =>
		{
			string tab = Lobby.Screen(output, 3), message = Lobby.Screen(output, 2), after = Lobby.LastScreen(output);
			Assert.Contains("email_community  [UIToggle: on]", tab);
			Assert.Equal(10, Count(tab, Label("title", Localization.Format("Text_Mail_Reward_Heart", "Nickname"))));
			Assert.DoesNotContain("Reward!!GOLD10000", tab);
			Assert.Contains(Localization.Format("Text_FriendShipScore_AllGet", 100), message);
			Assert.Equal(0, Count(after, "Mail(Clone)"));
			Assert.Equal(Friendship(tab) + 100, Friendship(after));
			Assert.Equal(Friendship(after), User.userinfo.friendshipScore);
			Assert.DoesNotContain(User.mailInfos.Values, m => Single(m, REWARD_TYPE.FRIENDSHIP) && !m.gotReward);
		});
	}

	[Fact]
	public void DeleteMail_RemovesAMailWithoutRewards()
	{
		Lobby.Play("OpenMailMenu\nshow\nclick DeleteButton #1\nshow", output =>
		{
			string before = Lobby.Screen(output, 2), after = Lobby.LastScreen(output);
			Assert.Equal(28, Count(before, Label("title", "URL Test!!")));
			Assert.Equal(27, Count(after, Label("title", "URL Test!!")));
			Assert.Equal(111, Count(after, "Mail(Clone)"));
			Assert.Equal(121, User.mailInfos.Count);
			Assert.Equal(27, User.mailInfos.Values.Count(m => m.title == "URL Test!!"));
		});
	}

	// At the friendship cap (5000, reached by sending points to all friends) a friendship mail is refused, alone and
	// all together; nothing is claimed.
	[Fact]
	public void FriendshipClaims_AreRefusedAtTheCap()
	{
		Lobby.Play("OpenFriends\nOnAllSendHeart\nOnQuit\nToLobby\nOpenMailMenu\nclick email_community\nclick ReceiveButton #1\nshow\nOnQuit\nOnMailReceiveAll\nshow", output =>
		{
			Assert.Contains(Localization.Get("Text_Exceed_UserFriendship"), Lobby.Screen(output, 2));
			Assert.Contains(Localization.Get("Text_GetFail_Friendship"), Lobby.LastScreen(output));
			Assert.Equal(10, Count(Lobby.LastScreen(output), Label("title", Localization.Format("Text_Mail_Reward_Heart", "Nickname"))));
			Assert.Equal(5000, User.userinfo.friendshipScore);
			Assert.Equal(10, User.mailInfos.Values.Count(m => Single(m, REWARD_TYPE.FRIENDSHIP) && !m.gotReward && !m.isRead));
		});
	}

	[Fact]
	public void JobScroll_PicksARoleAndSummonsTheHeroFromTheMail()
	{
		Lobby.Play(string.Join("\n",
			"OpenMailMenu",
			"click ReceiveButton #13", // the job scroll's mail
			"click SummonButton",      // no role chosen yet: refused
			"show",
			"OnQuit",
			"click 1Melee",
			"show",
			"click SummonButton",
			"show",
			"click CloseButton",       // the summoned hero's view closes the scroll
			"show"), output =>
		{
			Assert.Contains("Please choose a class.", Lobby.Screen(output, 4));
			Assert.Contains("Selected  [UISprite: 'job_selected']", Lobby.Screen(output, 3));
			Assert.DoesNotContain(User.mailInfos.Values, m => Single(m, REWARD_TYPE.JOB_SCROLL));
			CharacterInformation hero = User.charInfo.Values.Last();
			Assert.Contains("Name  [UILabel: \"" + Localization.Get(hero.proto.NAME) + "\"]", Lobby.Screen(output, 2));
			Assert.DoesNotContain("SummonJobScroll", Lobby.LastScreen(output));
			Assert.DoesNotContain(Label("title", "Reward!!JOB_SCROLL4"), Lobby.LastScreen(output));
		});
	}

	// The local mail's select scroll carries its scroll group (value0) but no summon type (value1): the select screen
	// opens from the mail, answers with its own check (the message only it shows) and closes; the mail stays unclaimed.
	[Fact]
	public void SelectScroll_OpensTheSelectScreenWhichRefusesTheScrollWithoutASummonType()
	{
		Lobby.Play("OpenMailMenu\nclick ReceiveButton #14\nshow\nOnQuit\nshow", output =>
		{
			MailInformation mail = User.mailInfos.Values.OrderBy(m => m.id).First(m => Single(m, REWARD_TYPE.SELECT_SCROLL));
			Assert.Contains("ERR_UNKNOWN_SELECT_SCROLL_TYPE", Lobby.Screen(output, 2));
			Assert.True(mail.isRead);
			Assert.False(mail.gotReward);
			Assert.Null(UnityEngine.Object.FindObjectOfType<SummonSelectScript>());
			Assert.DoesNotContain("ERR_UNKNOWN_SELECT_SCROLL_TYPE", Lobby.LastScreen(output));
			Assert.Contains(Label("title", "Reward!!SELECT_SCROLL4"), Lobby.LastScreen(output));
		});
	}
}

// Friends jobs as a player types them into the host: a friend row's own buttons (HeartButton, DeleteButton on a friend;
// RequestButton on a recommended or found player; AcceptButton, RefuseButton on a received request; CancelButton on a
// sent one), the tabs and the search field; and the Kakao tabs after the title's Kakao login (the device's Kakao plugin
// and Host/KakaoApi.cs, its REST API's local stand-in with three friends who play and three to invite).
[Collection("Game")]
public class FriendJobTests
{
	static UserDataManager User { get { return UserDataManager.Instance(); } }

	static T Field<T>(string name)
	{
		return (T)typeof(UserDataManagerStandalone).GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(User);
	}

	static Dictionary<long, FriendInformation> Sent() { return Field<Dictionary<long, FriendInformation>>("requestAddDict"); }
	static Dictionary<long, FriendInformation> Awaiting() { return Field<Dictionary<long, FriendInformation>>("awaitingDict"); }

	static FriendInformation Friend(string name)
	{
		return User.friendInfos.Values.FirstOrDefault(f => f.name == name);
	}

	[Fact]
	public void OpenFriends_SendsPointsToOneFriend()
	{
		Lobby.Play("OpenFriends\nshow\nclick HeartButton #1\nshow", output =>
		{
			string before = Lobby.Screen(output, 2), after = Lobby.LastScreen(output);
			Assert.Equal(50, User.friendInfos.Count);
			Assert.Contains(Label("nameLabel", "DefaultFriend9949"), before);
			Assert.Contains(Label("friendAmount", "50/100"), before);
			Assert.Contains(Label("friendshipAmount", "4950/5000"), before);
			Assert.Contains(Label("sortMenuLabel", "Level"), before);
			Assert.Contains(Label("orderMenuLabel", "Descending"), before);
			// The guest start signs nobody in to Kakao: the Kakao friend and invite tabs are hidden.
			Assert.True(User.userinfo.GuestMode);
			Assert.DoesNotContain("[KakaoLogin]", output);
			Assert.DoesNotContain("Kakao", before);
			// The first row's heart went: a day until it can be sent again; the local manager adds 20 points.
			Assert.True(Friend("DefaultFriend9949").nextFriendshipSendableDate > User.Now.AddHours(23));
			Assert.Equal(Count(before, "HeartButton") - 1, Count(after, "HeartButton"));
			Assert.Contains("HeartSent", after);
			Assert.Equal(4970, User.userinfo.friendshipScore);
			Assert.Contains(Label("friendshipAmount", "4970/5000"), after);
		});
	}

	[Fact]
	public void SendPointsToAll_PaysFivePerFriendUpToTheCap()
	{
		Lobby.Play("OpenFriends\nOnAllSendHeart\nshow\nOnQuit\nshow", output =>
		{
			Assert.Equal(5000, User.userinfo.friendshipScore);
			Assert.Contains("Friendship points sent to 10 friends.", Lobby.Screen(output, 2));
			Assert.Contains(Label("friendshipAmount", "5000/5000"), Lobby.LastScreen(output));
			Assert.Equal(10, User.friendInfos.Values.Count(f => f.nextFriendshipSendableDate > User.Now));
		});
	}

	// The local manager makes about half the requests friends at once and queues the rest (the sent tab, where a
	// request is cancelled).
	[Fact]
	public void RequestFromTheRecommendedList_MakesAFriendOrASentRequest()
	{
		Lobby.Play("OpenFriends\nclick Recommend\nshow\nclick RequestButton #1\nclick RequestButton #1\nclick RequestButton #1\nclick RequestButton #1\nshow\nclick RequestsSent\nshow\nclick CancelButton #1\nshow", output =>
		{
			string list = Lobby.Screen(output, 4), requested = Lobby.Screen(output, 3), sent = Lobby.Screen(output, 2), after = Lobby.LastScreen(output);
			string[] asked = { "RecommendFriend10", "RecommendFriend9", "RecommendFriend8", "RecommendFriend7" };
			foreach (string name in asked)
			{
				Assert.Contains(Label("nameLabel", name), list);
				Assert.DoesNotContain(Label("nameLabel", name), requested);
			}
			List<string> friends = asked.Where(n => Friend(n) != null).ToList();
			Assert.Equal(50 + friends.Count, User.friendInfos.Count);
			// The queued ones were listed on the sent tab; the first listed was cancelled.
			List<string> queued = asked.Except(friends).ToList();
			Assert.NotEmpty(queued);
			foreach (string name in queued) Assert.Contains(Label("nameLabel", name), sent);
			Assert.Equal(queued.Count - 1, Sent().Count);
			string cancelled = queued.Single(n => !Sent().Values.Any(f => f.name == n));
			Assert.DoesNotContain(Label("nameLabel", cancelled), after);
			Assert.Null(Friend(cancelled));
		});
	}

	[Fact]
	public void RequestFromASearch_AsksTheFoundPlayer()
	{
		Lobby.Play("OpenFriends\nclick Recommend\nclick Search\ntext Zed\nclick SearchButton\nshow\nclick RequestButton\nshow\nclick RequestsSent\nshow", output =>
		{
			string found = Lobby.Screen(output, 3), requested = Lobby.Screen(output, 2), sent = Lobby.LastScreen(output);
			Assert.Contains(Label("nameLabel", "Zed"), found);
			Assert.Contains("RequestButton  [UIButton: enabled]", found);
			Assert.DoesNotContain(Label("nameLabel", "Zed"), requested);
			// Zed is a friend now or waits on the sent tab.
			bool friend = Friend("Zed") != null;
			Assert.Equal(!friend, Sent().Values.Any(f => f.name == "Zed"));
			Assert.Equal(!friend, sent.Contains(Label("nameLabel", "Zed")));
			Assert.Equal(friend ? 51 : 50, User.friendInfos.Count);
		});
	}

	[Fact]
	public void ReceivedRequests_RefuseOneAndAcceptAnother()
	{
		Lobby.Play("OpenFriends\nclick RequestsReceived\nshow\nclick RefuseButton #1\nshow\nclick AcceptButton #1\nshow", output =>
		{
			string list = Lobby.Screen(output, 3), refused = Lobby.Screen(output, 2), after = Lobby.LastScreen(output);
			// Listed by level: AddAwaiting4 (43) first, then AddAwaiting3 (32).
			Assert.Contains(Label("nameLabel", "AddAwaiting4"), list);
			Assert.Contains(Label("friendAmount", "6/100"), list);
			// The refused one leaves the list and never becomes a friend.
			Assert.DoesNotContain(Label("nameLabel", "AddAwaiting4"), refused);
			Assert.Contains(Label("friendAmount", "5/100"), refused);
			Assert.False(Awaiting().ContainsKey(4444));
			Assert.Null(Friend("AddAwaiting4"));
			// The local manager takes about half the answers; a failed one keeps the request and the friends as they were.
			bool accepted = User.friendInfos.ContainsKey(3333);
			Assert.Equal(accepted ? 51 : 50, User.friendInfos.Count);
			Assert.Equal(!accepted, Awaiting().ContainsKey(3333));
			Assert.Equal(!accepted, after.Contains(Label("nameLabel", "AddAwaiting3")));
			Assert.Equal(!accepted, after.Contains("TARGET_FRIEND_OVERFLOW"));
			Assert.Contains(Label("friendAmount", (accepted ? 4 : 5) + "/100"), after);
		});
	}

	[Fact]
	public void DeleteFriend_RemovesItAfterTheQuestion()
	{
		Lobby.Play("OpenFriends\nclick DeleteButton #1\nshow\nOnQuit\nshow", output =>
		{
			Assert.Contains("Delete DefaultFriend9949 from your friends?", Lobby.Screen(output, 2));
			Assert.Equal(49, User.friendInfos.Count);
			Assert.Null(Friend("DefaultFriend9949"));
			Assert.Contains(Label("friendAmount", "49/100"), Lobby.LastScreen(output));
			Assert.DoesNotContain(Label("nameLabel", "DefaultFriend9949"), Lobby.LastScreen(output));
		});
	}

	// An empty search and a search for one's own name are refused; sending points to all at the cap is refused.
	[Fact]
	public void EmptyOrOwnNameSearchAndSendingOverTheCap_AreRefused()
	{
		Lobby.Play(string.Join("\n",
			"OpenFriends", "click Recommend", "click SearchButton", "show", "OnQuit",
			"click Search", "text " + Environment.UserName, "click SearchButton", "show", "OnQuit",
			"click MyFriend", "OnAllSendHeart", "OnQuit", "OnAllSendHeart", "show"), output =>
		{
			Assert.Contains("Enter a nickname to search for.", Lobby.Screen(output, 3));
			Assert.Contains("You cannot search for yourself.", Lobby.Screen(output, 2));
			Assert.Contains("Your friendship points are full.", Lobby.LastScreen(output));
			Assert.Equal(5000, User.userinfo.friendshipScore);
		});
	}

	// Friends' stage progress is shown where the code fills FriendStageInfoSlot: on the tower's floors (GetTowerInfo gives
	// each friend's clear of a tower floor); their rankings (FriendRankInfoSlot) are TowerJobTests' part. A tap on a
	// floor's friend marker lists the floor's friends.
	[Fact]
	public void TowerFloors_ShowTheNewestFriendClearAndListTheFloorsFriends()
	{
		Lobby.Play("OpenTowerOfExam\nshow\nclick PlayerBase #1\nshow", output =>
		{
			TowerScript tower = UnityEngine.Object.FindObjectOfType<TowerScript>();
			TowerInfo info = (TowerInfo)typeof(TowerScript).GetField("towerInfo", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(tower);
			Assert.Equal(User.friendInfos.Count, info.friendStageInfos.Length);
			Func<GameObject, List<FriendStageInfo>> clearsOf = floor =>
			{
				int id = GameDataTable.Instance().GetStageRewardInfo(WORLD_TYPE.EXAM, 1, int.Parse(floor.name.Split('_')[0]), DUNGEON_DIFFICULTY.EASY).id;
				return info.friendStageInfos.Where(f => f.dungeon_id == id).ToList();
			};
			GameObject first = null;
			foreach (GameObject floor in tower.EASY_stageObjects)
			{
				List<FriendStageInfo> clears = clearsOf(floor);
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
				Assert.Contains(Label("Name", slot.friendInfo.name), text);
				Assert.Contains(Label("Level", "Lv." + slot.friendInfo.level), text);
				if (clears.Count > 1) Assert.Contains(Label("MemberCount", "+" + (clears.Count - 1)), text);
				else Assert.DoesNotContain("MemberCount", text);
				if (first == null) first = floor;
			}
			Assert.NotNull(first);
			// The first marker's tap: the floor's number and its friends listed.
			TowerStageFriendInfo list = tower.FriendInfo;
			Assert.True(list.gameObject.activeSelf);
			Assert.Equal(int.Parse(first.name.Split('_')[0]).ToString(), list.Floor.text);
			string screen = Lobby.LastScreen(output);
			Assert.Contains(Label("Floor", list.Floor.text), screen);
			string[] listed = list.Grid.GetComponentsInChildren<FriendStageInfoSlot>().Where(s => s != list.FriendSlotBase).Select(s => s.nameLabel.text).ToArray();
			Assert.Equal(clearsOf(first).Select(f => f.friendInfo.name).OrderBy(n => n), listed.OrderBy(n => n));
			foreach (string name in listed) Assert.Contains(Label("Name", name), screen);
		});
	}

	[Fact]
	public void KakaoStart_SignsInWithKakaoAndShowsTheKakaoTabs()
	{
		Lobby.Play(Lobby.KakaoStart, "OpenFriends\nshow", output =>
		{
			Assert.Contains("[KakaoPlatform] OnSuccess", output);
			Assert.DoesNotContain("Text_AskGuestMode", output);
			Assert.False(User.userinfo.GuestMode);
			string screen = Lobby.LastScreen(output);
			Assert.Contains("KakaoFriend  [UIToggle: off]", screen);
			Assert.Contains("KakaoInvite  [UIToggle: off]", screen);
			Assert.Contains(Label("friendAmount", "50/100"), screen);
		});
	}

	// The Kakao friends who play: the game's accounts matched to them (GetFriendByKIDs); a friend request goes as a Kakao
	// message (the REST message) and is not sent again to the same friend within a minute. A friend who takes no
	// messages has no request button.
	[Fact]
	public void KakaoFriends_AreListedAndAskedByMessage()
	{
		Lobby.Play(Lobby.KakaoStart, "OpenFriends\nclick KakaoFriend\nshow\nclick RequestButton #1\nshow\nOnQuit\nshow\nclick MyFriend\nclick KakaoFriend\nclick RequestButton #1\nshow", output =>
		{
			string list = Lobby.Screen(output, 4), ask = Lobby.Screen(output, 3), asked = Lobby.Screen(output, 2), again = Lobby.LastScreen(output);
			Assert.Contains("friend_filter=registered", output);
			Assert.Contains(Label("kakaoNickName", "KakaoFriend1 (Mina)"), list);
			Assert.Contains(Label("kakaoNickName", "KakaoFriend2 (Joon)"), list);
			Assert.Contains(Label("kakaoNickName", "KakaoFriend3 (Hana)"), list);
			Assert.Contains(Label("regiseredCount", "3"), list);
			Assert.Equal(2, Count(list, "RequestButton  [UIButton: enabled]"));
			Assert.Equal(1, Count(list, "MsgDisableButton"));
			Assert.Contains("Send Mina a KakaoTalk message?", ask);
			Assert.Contains("RestApi: https://game-kapi.kakao.com/v1/api/talk/message/send", output);
			Assert.Contains("Success!", output);
			Assert.Equal(1, Count(asked, "AlreadyRequestButton"));
			Assert.Equal(1, Count(asked, "RequestButton  [UIButton: enabled]"));
			Assert.Contains("Wait a minute before sending this friend another message.", again);
		});
	}

	// The Kakao friends to invite: an invite (the local manager counts it) marks the friend invited and opens the first
	// reward tier, whose reward is then taken; the next tier (10 invites) stays closed. A friend who takes no messages
	// cannot be invited.
	[Fact]
	public void KakaoInvite_InvitesAFriendAndTakesTheFirstInviteReward()
	{
		Lobby.Play(Lobby.KakaoStart, "OpenFriends\nclick KakaoInvite\nshow\nclick InviteButton #1\nshow\nOnQuit\nshow\nclick ReceiveButton\nshow\nOnQuit\nshow", output =>
		{
			string list = Lobby.Screen(output, 5), ask = Lobby.Screen(output, 4), invited = Lobby.Screen(output, 3), taken = Lobby.Screen(output, 2), after = Lobby.LastScreen(output);
			UserDataManager.InviteInfo invites = Field<UserDataManager.InviteInfo>("testInviteInfo");
			Assert.Contains("friend_filter=invitable", output);
			Assert.Contains(Label("kakaoNickName", "Seo"), list);
			Assert.Contains(Label("kakaoNickName", "Yuna"), list);
			Assert.Contains(Label("kakaoNickName", "Tae"), list);
			Assert.Equal(2, Count(list, "InviteButton  [UIButton: enabled]"));
			Assert.Equal(5, Count(list, " DisableButton  ["));
			Assert.Contains("Invite Seo to the game?", ask);
			Assert.Equal(1, Count(invited, "AlreadyInviteButton"));
			Assert.Equal(1, Count(invited, "InviteButton  [UIButton: enabled]"));
			Assert.Contains(Label("InviteCount", "1"), invited);
			Assert.Contains("ReceiveButton  [UIButton: enabled]", invited);
			Assert.Contains("uuid-2001", PlayerPrefsScript.GetString("KakaoInvites", "{}"));
			Assert.Contains("You received the invite reward.", taken);
			Assert.Equal(1, invites.totalCount);
			Assert.Equal(1, invites.rewardCount);
			Assert.Contains("ReceivedButton", after);
			Assert.DoesNotContain("ReceiveButton  [UIButton", after);
			Assert.Equal(4, Count(after, " DisableButton  ["));
		});
	}
}
