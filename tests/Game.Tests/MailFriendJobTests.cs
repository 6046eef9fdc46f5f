using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using CSDataLibrary;
using UnityEngine;
using Xunit;

// Mailbox jobs: the lobby session through the host, with steps that stand for a tap on one mail among many (the
// slot's own button calls the mail screen with its slot) run between the typed lines.
[Collection("Game")]
public class MailFriendJobTests
{
	// A step is a typed line (string) or a tap (Action) run on the idle game, after which the host runs again.
	sealed class Steps : TextReader
	{
		readonly Queue<object> steps;
		public Steps(IEnumerable<object> steps) { this.steps = new Queue<object>(steps); }
		public override string ReadLine()
		{
			if (steps.Count == 0) return "quit";
			object step = steps.Dequeue();
			Action tap = step as Action;
			if (tap == null) return (string)step;
			tap();
			return "show";
		}
	}

	static string DataFolder([CallerFilePath] string thisFile = "")
	{
		return Path.GetFullPath(Path.Combine(Path.GetDirectoryName(thisFile), "..", "..", "data"));
	}

	internal static void PlaySteps(Action<string> check, params object[] steps) { Play(check, steps); }

	static void Play(Action<string> check, params object[] steps)
	{
		string device = Path.Combine(Path.GetTempPath(), "MailFriendJobTests-" + Guid.NewGuid().ToString("N"));
		PlayerLoop.Clear();
		Resources.DataRoot = DataFolder();
		Application.persistentDataPath = device;
		PlayerPrefs.Reload();
		StringWriter output = new StringWriter();
		List<object> all = new List<object>(Lobby.Start.Split(new[] { '\n' }, StringSplitOptions.RemoveEmptyEntries));
		all.AddRange(steps);
		try
		{
			GameHost.Run(new Steps(all), output);
			check(output.ToString());
		}
		finally
		{
			PlayerLoop.Clear();
			if (Directory.Exists(device)) Directory.Delete(device, true);
		}
	}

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
		Play(output =>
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
		Play(output =>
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
		Play(output =>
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
	public void FriendshipMailsToAll_AddsTheirPoints()
	{
		int score = 0;
		Play(output =>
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
		Play(output =>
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
		Play(output =>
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
		MailFriendJobTests.PlaySteps(output =>
		{
			Assert.Equal(50, User.friendInfos.Count);
			string screen = Lobby.LastScreen(output);
			Assert.Contains("DefaultFriend9949", screen);
			Assert.Contains("4950/5000", screen);
		}, "OpenFriends", "show");
	}

	[Fact]
	public void SearchByName_ShowsTheFoundPlayer()
	{
		MailFriendJobTests.PlaySteps(output =>
		{
			Assert.Contains("\"Zed\"", Lobby.LastScreen(output));
		}, "OpenFriends", Search("Zed"), "show");
	}

	[Fact]
	public void SendFriendshipToAll_PaysFivePerFriendUpToTheCap()
	{
		MailFriendJobTests.PlaySteps(output =>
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
		MailFriendJobTests.PlaySteps(output =>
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
		MailFriendJobTests.PlaySteps(output =>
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

	[Fact]
	public void EmptySearchAndSendingOverTheCap_AreRefused()
	{
		MailFriendJobTests.PlaySteps(output =>
		{
			Assert.Contains("Text_Friend_IsNullOrEmpty", output);
			Assert.Contains("Text_SendFail_Friendship", output);
			Assert.Equal(5000, User.userinfo.friendshipScore);
		}, "OpenFriends", Search(""), "OnQuit", (Action)(() => User.userinfo.friendshipScore = 5000), "OnAllSendHeart", "show");
	}
}
