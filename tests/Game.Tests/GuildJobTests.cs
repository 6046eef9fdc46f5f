using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine;
using Xunit;

// Guild jobs: the lobby session through the host; a step is a typed line or a tap (an Action run on the idle
// game, standing for a tap on one slot among many or a change of the user's data before the tap).
[Collection("Game")]
public class GuildJobTests
{
	static UserDataManager User { get { return UserDataManager.Instance(); } }

	static GuildScript Guild() { return UnityEngine.Object.FindObjectOfType<GuildScript>(); }

	static GuildInfo MyGuild() { return User.userinfo.lastUpdatedGuildInfo; }

	// The create steps: the form, then the name, then the creation question's OK.
	static readonly object[] Create = { "OpenGuild", "click CreateGuildForm", "text Knights", "click CreateButton", "OnQuit" };

	// A tap on the button of that name in the listed guild slot that matches.
	static Action TapGuildSlot(string button, Func<GuildInfo, bool> which)
	{
		return () =>
		{
			GuildInfoSlot slot = Guild().GetComponentsInChildren<GuildInfoSlot>().First(s => s.gameObject.name.EndsWith("(Clone)") && s.Data != null && which(s.Data));
			UICamera.Click(slot.transform.Find(button).gameObject);
		};
	}

	// A tap on the guild mark of that id in the mark popup.
	static Action TapMark(int id)
	{
		return () => UICamera.Click(Guild().guildPopupInfoScript.GetComponentsInChildren<GuildPopupInfoSlot>().Single(s => s.MARK_DATA != null && s.MARK_DATA.id == id).gameObject);
	}

	[Fact]
	public void CreateGuild_PaysItsCostAndOpensTheMemberView_RefusingBadNames_ThenChangesItsMark()
	{
		int gold = 0;
		Lobby.Play(output =>
		{
			// The empty name and the too long one were refused before anything was paid.
			Assert.Equal(2, output.Split(new[] { "Text_NotAllowGuildName" }, StringSplitOptions.None).Length - 1);
			// The mark cost 50000 gold; short of it, the second change was refused.
			Assert.Contains("Text_GuildMark_Success", output);
			Assert.Contains("Text_NotEnoughGold", Lobby.LastScreen(output));
			Assert.Equal(40000, User.userinfo.gold);
			Assert.Equal(3, MyGuild().emblem);
		}, "OpenGuild", (Action)(() => gold = User.userinfo.gold),
			"click CreateGuildForm", "click CreateButton", "show", "OnQuit",
			"text KnightsOfTheRound", "click CreateButton", "show", "OnQuit",
			(Action)(() => Assert.Equal(gold, User.userinfo.gold)),
			"text Knights", "click CreateButton", "OnQuit", "OnQuit",
			(Action)(() =>
			{
				Assert.Equal(gold - 100000, User.userinfo.gold);
				Assert.NotEqual(0L, User.userinfo.guildId);
				Assert.Equal("Knights", MyGuild().name);
				Assert.Equal(User.userinfo.nfguid, MyGuild().owner);
				Assert.False(Guild().NonGuildObj.activeSelf);
				Assert.Equal("Knights", Guild().guildNameLabel.text);
				Assert.Equal(User.userinfo.username, Guild().myGuildInfo.ownerName.text);
			}),
			"OnConfirm", "OnQuit", "OpenChangeGuildMark", TapMark(3), "OnChangeGuildMark", "show", "OnQuit",
			(Action)(() =>
			{
				Assert.Equal(gold - 150000, User.userinfo.gold);
				User.userinfo.gold = 40000;
			}),
			"OpenChangeGuildMark", TapMark(5), "OnChangeGuildMark", "show");
	}

	[Fact]
	public void CreateGuild_IsRefusedWithoutItsCost()
	{
		Lobby.Play(output =>
		{
			Assert.Equal(99999, User.userinfo.gold);
			Assert.Equal(0L, User.userinfo.guildId);
			Assert.Contains("Text_CantCreateGuild", output);
			Assert.DoesNotContain("CreateButton", Lobby.LastScreen(output));
		}, "OpenGuild", (Action)(() => User.userinfo.gold = 99999), "click CreateGuildForm", "show", "OnQuit", "show");
	}

	[Fact]
	public void Members_AttendanceAndItsReward_ExileAMember_ThenDisband()
	{
		long guildId = 0;
		string visitor = null;
		Lobby.Play(output =>
		{
			Assert.Equal(0L, User.userinfo.guildId);
			Assert.Contains("Text_Auto_Guild_Attendence", output);
			// The reward grade is the count of today's attendances: the player's own.
			Assert.Contains("Text_GuildCheckReward", output);
			string screen = Lobby.LastScreen(output);
			Assert.Contains("Text_Guild_DeleteGuild", screen);
			Assert.Contains("CreateGuildForm", screen);
			// With the other member still in, the guild was not disbanded.
			Assert.Contains("Text_CantDeleteGuild", output);
			Assert.StartsWith("DefaultFriend", visitor);
		}, Create.Concat(new object[] {
			"OnQuit", "OnConfirm",
			// Opening the guild ran the attendance check on its own.
			(Action)(() =>
			{
				guildId = User.userinfo.guildId;
				Assert.True(MyGuild().guild_members.Single(m => m.nfguid == User.userinfo.nfguid).bTodayAttendanced);
			}),
			"OnQuit",
			(Action)(() => Assert.Contains(Guild().myGuildInfo.GetComponentsInChildren<GuildMemberSlot>(), s => s.GuildMember.nfguid == User.userinfo.nfguid && s.AttendanceCheck.activeSelf)),
			"OnRequestGuildCheckReward", "show", "OnQuit",
			"OnDeleteGuild", "show", "OnQuit",
			"click History",
			(Action)(() => Assert.NotEmpty(Guild().group_histroy.GetComponentsInChildren<GuildHistorySlot>())),
			"click Management", "click SubSet", "OnQuit",
			(Action)(() => Assert.Equal(MyGuild().guild_members.First(m => m.nfguid != User.userinfo.nfguid).nfguid, MyGuild().sub_owner)),
			"click Management",
			(Action)(() => visitor = Guild().GetComponentsInChildren<GuildMemberSlot>().Single(s => s.DeportButton.activeSelf).GuildMember.name),
			"click Deport", "OnQuit",
			(Action)(() => Assert.Equal(new[] { User.userinfo.nfguid }, MyGuild().guild_members.Select(m => m.nfguid))),
			"OnDeleteGuild", "OnQuit", "show" }).ToArray());
	}

	[Fact]
	public void SearchRequestCancelJoinAndWithdraw()
	{
		long asked = 0, joined = 0;
		string name = null;
		Lobby.Play(output =>
		{
			Assert.Equal(0L, User.userinfo.guildId);
			// The free guild took the player at once; the other only queued the request, which was then cancelled.
			Assert.Contains("Text_SuccessRequestGuild02", output);
			Assert.Contains("Text_SuccessCancelRequestGuild", output);
			Assert.Contains("CreateGuildForm", Lobby.LastScreen(output));
		}, "OpenGuild",
			(Action)(() => name = Guild().GetComponentsInChildren<GuildInfoSlot>().Last(s => s.Data != null).Data.name),
			(Action)(() => Guild().NonGuildObj.GetComponentInChildren<UIInput>().value = name),
			"click SearchButton",
			(Action)(() => Assert.Equal(new[] { name }, Guild().GetComponentsInChildren<GuildInfoSlot>().Where(s => s.Data != null).Select(s => s.Data.name))),
			"OnRefresh",
			(Action)(() => { TapGuildSlot("Request", g => !g.join_free)(); asked = Guild().GetComponentsInChildren<GuildInfoSlot>().First(s => s.Data != null && !s.Data.join_free).Data.id; }),
			"OnQuit", "click Awaiting",
			(Action)(() =>
			{
				Assert.Equal(0L, User.userinfo.guildId);
				GuildInfoSlot slot = Guild().GetComponentsInChildren<GuildInfoSlot>().Single(s => s.Data != null);
				Assert.Equal(asked, slot.Data.id);
				Assert.True(slot.requestCancelButton.activeSelf);
				UICamera.Click(slot.requestCancelButton);
			}),
			"OnQuit", "show", "OnQuit",
			(Action)(() => Assert.DoesNotContain(Guild().GetComponentsInChildren<GuildInfoSlot>(), s => s.Data != null)),
			"click Search",
			(Action)(() => { joined = Guild().GetComponentsInChildren<GuildInfoSlot>().First(s => s.Data != null && s.Data.join_free).Data.id; TapGuildSlot("Request", g => g.id == joined)(); }),
			"OnQuit", "show", "OnQuit",
			(Action)(() =>
			{
				Assert.Equal(joined, User.userinfo.guildId);
				Assert.True(Guild().GuildObj.activeSelf);
				Assert.Contains(Guild().myGuildInfo.GetComponentsInChildren<GuildMemberSlot>(true), s => s.GuildMember != null && s.GuildMember.nfguid == User.userinfo.nfguid);
			}),
			"OnGuildLeave", "OnQuit", "show");
	}

	// The rank slots the rank screen listed (the grid hides those scrolled out of view).
	static GuildRaidTotalRankingSlot[] Ranks()
	{
		return Guild().guildRankScript.GetComponentsInChildren<GuildRaidTotalRankingSlot>(true).Where(s => s != Guild().guildRankScript.BaseSlot && s.gameObject.name != "Deleted" && s.LevelName.text != "").ToArray();
	}

	[Fact]
	public void Contribution_RanksTheMembers_LevelUpSpendsTheGuildExp_AndTheGuildRanks()
	{
		Lobby.Play(output =>
		{
			Assert.Equal(2, MyGuild().level);
			Assert.Equal(2000, MyGuild().exp);
			Assert.Contains("Level  [UILabel: \"Lv.2\"]", output);
			Assert.Contains("Exp  [UILabel: \"2000/20000\"]", output);
		}, Create.Concat(new object[] {
			"OnQuit", "OnConfirm", "OnQuit", "click Contribution",
			(Action)(() =>
			{
				// Highest weekly contribution first: the player's own.
				GuildMemberSlot[] ranks = Guild().myGuildContributionInfo.GetComponentsInChildren<GuildMemberSlot>();
				Assert.Equal(User.userinfo.nfguid, ranks[0].GuildMember.nfguid);
				Assert.True(ranks[0].GuildMember.weekContribution > ranks[1].GuildMember.weekContribution);
				Assert.False(Guild().myGuildContributionInfo.guildLevelUpButtonOn.activeSelf);
			}),
			// Short of the table's exp, the level stays.
			"OnRequestGuildLevelUp",
			(Action)(() =>
			{
				Assert.Equal(1, MyGuild().level);
				MyGuild().exp = 12000;
			}),
			"click Info", "OnGuildNoticePopup", "text Welcome all", "click Save",
			(Action)(() =>
			{
				Assert.Equal("Welcome all", MyGuild().notice);
				Assert.Equal("Welcome all", Guild().myGuildInfo.notice.text);
			}),
			"click Contribution",
			(Action)(() => Assert.True(Guild().myGuildContributionInfo.guildLevelUpButtonOn.activeSelf)),
			"click LevelUp", "show",
			// The guild ranks: by the week's contribution, then the raid's ranking with the player's guild.
			"OnGuildRank",
			(Action)(() =>
			{
				GuildRaidTotalRankingSlot[] ranks = Ranks();
				Assert.Equal(10, ranks.Length);
				Assert.True(ranks[0].TopRanker[0].activeSelf);
				Assert.Equal(ranks.Select(r => int.Parse(r.Score.text.Replace(",", ""))).OrderByDescending(v => v), ranks.Select(r => int.Parse(r.Score.text.Replace(",", ""))));
			}),
			"click RaidRank",
			(Action)(() => Assert.Equal("Lv.2 Knights", Ranks().Single().LevelName.text)) }).ToArray());
	}

	// A tap on the buy button of the guild shop's product of that type.
	static Action TapProduct(CProductData.PRODUCT_TYPE type)
	{
		return () => UICamera.Click(Guild().guildShopScript.GetComponentsInChildren<GuildShopSlotScript>().Single(s => s.productData.productType == type).transform.Find("Buy").gameObject);
	}

	[Fact]
	public void GuildShop_BuysWithGuildPoints_RefusingWhenShortOrOverTheWeeklyLimit()
	{
		Lobby.Play(output =>
		{
			// The scroll's 2000 points were paid once; the second buy and the box bought short of points changed nothing.
			Assert.Equal(40, User.userinfo.guildPoint);
			Assert.False(User.limitedGoodsInformation[CProductData.PRODUCT_TYPE.GUILD_HERO_SCOLL].buy_enable);
			Assert.False(User.limitedGoodsInformation.ContainsKey(CProductData.PRODUCT_TYPE.GUILD_BRONZE_BOX));
			Assert.Contains("Text_CrystalShop_BuySuccessToMail", output);
			Assert.Contains("Text_CantBuyPackageWeekly", output);
			Assert.Contains("Text_Guild_Point_Enough", Lobby.LastScreen(output));
		}, Create.Concat(new object[] {
			"OnQuit", "OnConfirm", "OnQuit", "OnGuildShop",
			(Action)(() =>
			{
				Assert.Equal(new[] { "100", "50", "2000" }, Guild().guildShopScript.GetComponentsInChildren<GuildShopSlotScript>().Select(s => s.PriceLabel.text));
				Assert.Equal(4000, User.userinfo.guildPoint);
				TapProduct(CProductData.PRODUCT_TYPE.GUILD_HERO_SCOLL)();
			}),
			"OnBuy", "show", "OnQuit",
			(Action)(() => Assert.Equal(2000, User.userinfo.guildPoint)),
			TapProduct(CProductData.PRODUCT_TYPE.GUILD_HERO_SCOLL), "OnQuit",
			(Action)(() => User.userinfo.guildPoint = 40),
			TapProduct(CProductData.PRODUCT_TYPE.GUILD_BRONZE_BOX), "show" }).ToArray());
	}

	[Fact]
	public void GuildRaid_RanksTheMembersByDamage_ClaimsItsReward_AndReservesTheNextDungeon()
	{
		Lobby.Play(output =>
		{
			Assert.Contains("Text_GuildRaid_Reward", output);
			// Every zone of the raid is cleared, so it is not entered again.
			Assert.Contains("Text_GuildRaid_Clear", output);
			Assert.Contains("Text_GuildRaid_DungeonSelect_Reserved", Lobby.LastScreen(output));
		}, Create.Concat(new object[] {
			"OnQuit", "OnConfirm", "OnQuit", "OnGuildRaid", "show", "OnQuit",
			(Action)(() =>
			{
				GuildRaidScript raid = UnityEngine.Object.FindObjectOfType<GuildRaidScript>();
				GuildMemberSlot[] ranks = raid.memberViewGrid.GetComponentsInChildren<GuildMemberSlot>();
				Assert.Equal(MyGuild().guild_members.Count, ranks.Length);
				Assert.Equal(ranks.Select(r => r.GuildMember.raid_damage).OrderByDescending(d => d), ranks.Select(r => r.GuildMember.raid_damage));
				Assert.Equal("1", ranks[0].rankingLabel.text);
				Assert.Equal("3/3", raid.RemainLabel.text);
				Assert.False(raid.receiveRewardON.activeSelf);
			}),
			"OnStartRaid", "show", "OnQuit", "OnDungeonSelectButton", "OnDungeonSelectOk", "show" }).ToArray());
	}

	// The local manager's warehouse stock as it answered the last fetch.
	static List<GuildWareHouseRequestedItemInfo> Stock()
	{
		return (List<GuildWareHouseRequestedItemInfo>)typeof(UserDataManagerStandalone).GetField("wareHouseItemInfo", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(User);
	}

	// The owner's warehouse: the stock (with the hero reward 802400 the local manager stocks) and the members; the
	// owner picks the last item and gives it to the other member and confirms; the local manager answers the give and
	// the screen reloads the stock (the local fetch stocks five new items, as written) with the pick cleared and the
	// give buttons off.
	[Fact]
	public void GuildWareHouse_OwnerGivesAnItemToAMember()
	{
		List<GuildWareHouseRequestedItemInfo> stock = null;
		Lobby.Play(output =>
		{
			string picked = output.Substring(output.IndexOf("> click Item(Clone)", StringComparison.Ordinal));
			Assert.Contains("Check  [UISprite: 'check']", picked.Substring(0, picked.IndexOf("> click Give", StringComparison.Ordinal)));
			Assert.Contains("Give  [UIButton: enabled]", picked.Substring(0, picked.IndexOf("> click Give", StringComparison.Ordinal)));
			Assert.Contains("Message  [UILabel: \"Text_GuildWareHouse_Reward_Confirm\"]", picked);
			Assert.DoesNotContain("ERR_LEAVE_TARGET", output);
			Assert.NotSame(stock, Stock());
			string screen = Lobby.LastScreen(output);
			Assert.Contains("Count  [UILabel: \"5\"]", screen);
			Assert.DoesNotContain("Give  [UIButton: enabled]", screen);
			Assert.DoesNotContain("Check  [UISprite: 'check']", screen);
		}, Create.Concat(new object[] {
			"OnQuit", "OnConfirm", "OnQuit", "OpenGuildWareHouse",
			(Action)(() =>
			{
				GuildWareHouseScript wareHouse = UnityEngine.Object.FindObjectOfType<GuildWareHouseScript>();
				GuildWareHouseRewardItemSlot[] items = wareHouse.GetComponentsInChildren<GuildWareHouseRewardItemSlot>();
				Assert.Equal(5, items.Length);
				Assert.Contains(items, i => i.Data.reward_type == CSDataLibrary.REWARD_TYPE.HERO && i.Data.reward_value0 == "802400");
				Assert.Equal(MyGuild().guild_members.Count, wareHouse.GetComponentsInChildren<GuildMemberSlot>().Length);
				stock = Stock();
			}),
			"click Item(Clone)", "show", "click Give", "show", "OnQuit", "show" }).ToArray());
	}

	// The local manager's list of the members' requests (built when the warehouse screen loads its stock).
	static List<GuildWareHouseRequestedItemInfo> Requests()
	{
		return (List<GuildWareHouseRequestedItemInfo>)typeof(UserDataManagerStandalone).GetField("requestedItemList", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(User);
	}

	// A member of a free guild taps a warehouse item: the request popup opens, the member requests it and confirms;
	// the local manager adds the member to the item's requesters. Requesting it again is refused as a duplicate.
	[Fact]
	public void GuildWareHouse_MemberRequestsAnItem_OnceOnly()
	{
		long joined = 0, requested = 0;
		Lobby.Play(output =>
		{
			Assert.Contains("Message  [UILabel: \"Text_GuildWareHouse_RewardItemRequest_Confirm\"]", output);
			Assert.Contains("Text_GuildWareHouse_DuplicateRequest", output);
			GuildWareHouseRequestedItemInfo item = Requests().Single(r => r.iteminfo.id == requested);
			Assert.Single(item.memberInfo, m => m.nfguid == User.userinfo.nfguid);
			Assert.DoesNotContain(Requests(), r => r != item && r.memberInfo.Any(m => m.nfguid == User.userinfo.nfguid));
		}, "OpenGuild", "click Search",
			(Action)(() => { joined = Guild().GetComponentsInChildren<GuildInfoSlot>().First(s => s.Data != null && s.Data.join_free).Data.id; TapGuildSlot("Request", g => g.id == joined)(); }),
			"OnQuit", "OnQuit", "OpenGuildWareHouse",
			(Action)(() =>
			{
				Assert.Equal(joined, User.userinfo.guildId);
				GuildWareHouseRewardItemSlot[] items = UnityEngine.Object.FindObjectOfType<GuildWareHouseScript>().GetComponentsInChildren<GuildWareHouseRewardItemSlot>();
				Assert.Equal(Requests().Select(r => r.iteminfo.id), items.Select(i => i.ID));
				Assert.DoesNotContain(Requests(), r => r.memberInfo.Any(m => m.nfguid == User.userinfo.nfguid));
				requested = items[1].ID;
				UICamera.Click(items[1].gameObject);
			}),
			"OnRequest", "show", "OnQuit",
			(Action)(() => UICamera.Click(UnityEngine.Object.FindObjectOfType<GuildWareHouseScript>().GetComponentsInChildren<GuildWareHouseRewardItemSlot>().Single(i => i.ID == requested).gameObject)),
			"OnRequest", "show", "OnQuit");
	}

	// The local manager's forum posts (the guild forum shares the user forum's list).
	static List<UserForumData> Posts()
	{
		return (List<UserForumData>)typeof(UserDataManagerStandalone).GetField("TestContentData", BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public).GetValue(User);
	}

	[Fact]
	public void GuildForum_WritesAPost_RefusingAShortOne_AndLikesAnothers()
	{
		int posts = 0, likes = 0;
		long liked = 0;
		Lobby.Play(output =>
		{
			Assert.Contains("Text_UserForum_InputLimit", output);
			Assert.Equal(posts + 1, Posts().Count);
			UserForumData mine = Posts().Last();
			Assert.Equal("Hello guild friends", mine.content);
			Assert.Equal(User.userinfo.nfguid, mine.nfguid);
			Assert.Equal(likes + 1, Posts().Single(p => p.Id == liked).likeCount);
		}, Create.Concat(new object[] {
			"OnQuit", "OnConfirm", "OnQuit", "OnGuildForum",
			(Action)(() => posts = Posts().Count),
			"text Hi", "click WriteButton", "show", "OnQuit",
			(Action)(() => Assert.Equal(posts, Posts().Count)),
			"text Hello guild friends", "click WriteButton",
			(Action)(() =>
			{
				GuildForumSlot first = UnityEngine.Object.FindObjectOfType<GuildForumScript>().GetComponentsInChildren<GuildForumSlot>().First();
				liked = first.forumData.Id;
				likes = first.forumData.likeCount;
				UICamera.Click(first.transform.Find("Like").gameObject);
			}) }).ToArray());
	}
}
