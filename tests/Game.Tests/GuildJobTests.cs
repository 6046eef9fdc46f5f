using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;
using Xunit;
using static Printed;

// Guild jobs, played by typed lines from the lobby: create (its name rules) and the mark, members, attendance, sub-owner,
// exile and disband, search, request, cancel, join and leave, contribution and ranks, the guild shop, the raid and its
// practice fight, the warehouse and the forum.
[Collection("Game")]
public class GuildJobTests
{
	static UserDataManager User { get { return UserDataManager.Instance(); } }

	static GuildInfo MyGuild() { return User.userinfo.lastUpdatedGuildInfo; }

	// A tab's panel: the object of that name after the tab's toggle of the same name.
	static string Panel(string screen, string name)
	{
		return Part(screen.Substring(screen.IndexOf(name + "  [UIToggle", StringComparison.Ordinal) + 1), name);
	}

	// The create steps: the form, the name, the creation question's OK, the owner's notice, then the guild's point popup
	// and the attendance notice the guild opens with.
	const string Create = "OpenGuild\nclick CreateGuildForm\ntext Knights\nclick CreateButton\nOnQuit\nOnQuit\nOnConfirm\nOnQuit\n";

	[Fact]
	public void CreateGuild_RefusesBadNames_PaysItsCostAndOpensTheMemberView_ThenChangesItsMark()
	{
		Lobby.Play("OpenGuild\nclick CreateGuildForm\nclick CreateButton\nshow\nOnQuit\ntext KnightsOfTheRound\nclick CreateButton\nshow\nOnQuit\nshow\n" +
			"text Knights\nclick CreateButton\nshow\nOnQuit\nOnQuit\nOnConfirm\nOnQuit\nshow\nOpenChangeGuildMark\nclick Mark(Clone) #3\nOnChangeGuildMark\nshow\nOnQuit\nshow", output =>
		{
			// The empty name and the too long one are refused, nothing paid.
			Assert.Contains(Label("Message", "A guild name needs 4 to 8 characters and no spaces."), Lobby.Screen(output, 7));
			Assert.Contains(Label("Message", "A guild name needs 4 to 8 characters and no spaces."), Lobby.Screen(output, 6));
			Assert.Contains("goldLabel  [UILabel: \"10,000,000\"]", Lobby.Screen(output, 5));
			// The creation asks first, then pays 100000 gold: the member view of the new guild, the player its owner.
			Assert.Contains(Label("Message", "Create the guild Knights?"), Lobby.Screen(output, 4));
			string view = Part(Lobby.Screen(output, 3), "MyGuild");
			Assert.Contains(Label("GuildName", "Knights"), view);
			Assert.Contains(Label("Owner", User.userinfo.username), view);
			Assert.Contains("LeaderIcon  [UISprite: 'guild_master']", view);
			Assert.NotEqual(0L, User.userinfo.guildId);
			Assert.Equal(User.userinfo.nfguid, MyGuild().owner);
			// The third mark, for 50000 gold.
			Assert.Contains(Label("Message", "The guild mark has been changed."), Lobby.Screen(output, 2));
			Assert.Equal(3, MyGuild().emblem);
			Assert.Equal(10000000 - 100000 - 50000, User.userinfo.gold);
			Assert.Contains("goldLabel  [UILabel: \"9,850,000\"]", Lobby.LastScreen(output));
		});
	}

	[Fact]
	public void Members_AttendanceAndItsReward_SubOwnerAndExile_ThenDisband()
	{
		Lobby.Play(Create + "show\nOnRequestGuildCheckReward\nshow\nOnQuit\nOnDeleteGuild\nshow\nOnQuit\nclick History\nshow\nclick Management\nclick SubSet\nshow\nOnQuit\n" +
			"click Management\nshow\nclick Deport\nshow\nOnQuit\nshow\nOnDeleteGuild\nshow\nOnQuit\nshow", output =>
		{
			// Opening the guild ran the attendance check on its own: the player's mark among the members.
			Assert.Contains("AttendanceCheck  [UISprite: 'guild_attended']", Part(Lobby.Screen(output, 10), "Members"));
			// The attendance reward: its grade is the count of today's attendances.
			Assert.Contains(Label("Message", "You received the attendance reward."), Lobby.Screen(output, 9));
			// With the other member still in, the guild is not disbanded.
			Assert.Contains(Label("Message", "A guild with other members cannot be disbanded."), Lobby.Screen(output, 8));
			// The history of the guild.
			Assert.Contains("History(Clone)", Panel(Lobby.Screen(output, 7), "History"));
			// The other member made sub-owner (asked first), then exiled (asked first): the player alone is left.
			string other = Names(Part(Part(Lobby.Screen(output, 6), "Manage"), "List")).Single(n => n != User.userinfo.username);
			Assert.Contains(Label("Message", "Make " + other + " the sub-owner of the guild?"), Lobby.Screen(output, 6));
			Assert.Contains("SubLeaderIcon  [UISprite: 'guild_submaster']", Lobby.Screen(output, 5));
			Assert.Contains(Label("Message", "Exile " + other + " from the guild?"), Lobby.Screen(output, 4));
			string members = Part(Part(Lobby.Screen(output, 3), "Manage"), "List");
			Assert.Equal(1, Count(members, "Member(Clone)"));
			Assert.Contains(Label("Name", User.userinfo.username), members);
			// Now the guild is disbanded (asked first): back to the no-guild screen.
			Assert.Contains(Label("Message", "Disband the guild?"), Lobby.Screen(output, 2));
			Assert.Contains(Label("Message", "The guild has been disbanded."), Lobby.LastScreen(output));
			Assert.Contains("CreateGuildForm", Lobby.LastScreen(output));
			Assert.Equal(0L, User.userinfo.guildId);
		});
	}

	// The row of the last listed guilds that joins freely or not: the request a player taps, reading the list the local
	// manager dealt (each guild's free join is drawn at random).
	static Func<string, string> RequestTo(bool joinFree)
	{
		return printed => "click Request #" + Rows(Lobby.LastScreen(printed)).FindIndex(r => r.Contains(Label("JoinFree", joinFree ? "ON" : "OFF")));
	}

	// A guild list's rows, from 1 (0 is what comes before the first).
	static List<string> Rows(string screen)
	{
		return Part(screen, "List").Split(new[] { "Guild(Clone)" }, StringSplitOptions.None).ToList();
	}

	static string NameOf(string row) { return Regex.Match(row, "Name  \\[UILabel: \"([^\"]*)\"\\]").Groups[1].Value; }

	// The names of a list's rows.
	static string[] Names(string list)
	{
		return Regex.Matches(list, "Name  \\[UILabel: \"([^\"]*)\"\\]").Cast<Match>().Select(m => m.Groups[1].Value).ToArray();
	}

	[Fact]
	public void Search_Request_Cancel_Join_AndLeave()
	{
		Lobby.Play(output =>
		{
			// The search by name lists that guild alone; the refresh lists ten again.
			Assert.Equal(1, Count(Part(Lobby.Screen(output, 9), "List"), "Guild(Clone)"));
			Assert.Contains(Label("Name", "크하길드10"), Part(Lobby.Screen(output, 9), "List"));
			List<string> rows = Rows(Lobby.Screen(output, 8));
			Assert.Equal(11, rows.Count);
			// A guild that does not join freely: the request is asked, then queued and listed as awaiting.
			string asked = NameOf(rows.First(r => r.Contains(Label("JoinFree", "OFF"))));
			Assert.Contains(Label("Message", "Ask to join " + asked + "?"), Lobby.Screen(output, 7));
			string awaiting = Part(Lobby.Screen(output, 6), "List");
			Assert.Equal(1, Count(awaiting, "Guild(Clone)"));
			Assert.Contains(Label("Name", asked), awaiting);
			Assert.Contains("CancelRequest  [UIButton: enabled]", awaiting);
			// The request cancelled.
			Assert.Contains(Label("Message", "Your request to join " + asked + " has been cancelled."), Lobby.Screen(output, 5));
			// A free guild takes the player at once: its member view with the player among its members.
			string free = NameOf(Rows(Lobby.Screen(output, 4)).First(r => r.Contains(Label("JoinFree", "ON"))));
			Assert.Contains(Label("Message", "You have joined the guild."), Lobby.Screen(output, 3));
			string joined = Part(Lobby.Screen(output, 2), "MyGuild");
			Assert.Contains(Label("Name", free), joined);
			Assert.Contains("Leave  [UIButton: enabled]", joined);
			// Leaving (asked first): no guild again.
			Assert.Equal(0L, User.userinfo.guildId);
			Assert.Contains("CreateGuildForm", Lobby.LastScreen(output));
		},
		"OpenGuild", "click Name #1", "text 크하길드10", "click SearchButton", "show", "OnRefresh", "show",
		RequestTo(false), "show", "OnQuit", "click Awaiting", "show",
		"click CancelRequest", "OnQuit", "show", "OnQuit", "click Search", "show",
		RequestTo(true), "OnQuit", "show", "OnQuit", "show", "OnGuildLeave", "OnQuit", "show");
	}

	[Fact]
	public void Contribution_RanksTheMembers_TheLevelUpShortOfExpRefused_TheNoticeSaved_AndTheGuildRanks()
	{
		Lobby.Play(Create + "click Contribution\nshow\nOnRequestGuildLevelUp\nshow\nclick Info\nOnGuildNoticePopup\ntext Welcome all\nclick Save\nshow\nOnGuildRank\nshow\nclick RaidRank\nshow", output =>
		{
			// Highest weekly contribution first: the player's own.
			string members = Part(Panel(Lobby.Screen(output, 5), "Contribution"), "Members");
			string[] names = Regex.Matches(members, "Name  \\[UILabel: \"([^\"]+)\"\\]").Cast<Match>().Select(m => m.Groups[1].Value).ToArray();
			Assert.Equal(User.userinfo.username, names[0]);
			int[] week = Regex.Matches(members, "WeekContribution  \\[UILabel: \"(\\d+)\"\\]").Cast<Match>().Select(m => int.Parse(m.Groups[1].Value)).ToArray();
			Assert.Equal(week.OrderByDescending(w => w), week);
			// Short of the table's exp (GuildEXPData: 10000 for level 2), the level-up is off and the level stays.
			Assert.Contains(Label("Exp", "0/10000"), Lobby.Screen(output, 5));
			Assert.Contains("LevelUpOff", Lobby.Screen(output, 4));
			Assert.Equal(1, MyGuild().level);
			Assert.Contains(Label("Level", "Lv.1"), Part(Lobby.Screen(output, 4), "MyGuild"));
			// The notice written by the owner.
			Assert.Equal("Welcome all", MyGuild().notice);
			Assert.Contains(Label("Notice", "Welcome all"), Lobby.Screen(output, 3));
			// The guild ranks: by the week's contribution, the first marked; then the raid's ranking with the player's guild.
			string ranks = Part(Lobby.Screen(output, 2), "RankInfo");
			int[] scores = Regex.Matches(ranks, "Score  \\[UILabel: \"([\\d,]+)\"\\]").Cast<Match>().Select(m => int.Parse(m.Groups[1].Value.Replace(",", ""))).ToArray();
			Assert.Equal(10, scores.Length);
			Assert.Equal(scores.OrderByDescending(v => v), scores);
			Assert.Contains(Label("Top1", "1st"), ranks);
			Assert.Contains(Label("LevelName", "Lv.1 Knights"), Part(Lobby.LastScreen(output), "RankInfo"));
		});
	}

	[Fact]
	public void GuildShop_BuysWithGuildPoints_RefusingOverTheWeeklyLimitAndWhenShort()
	{
		string stones = string.Concat(Enumerable.Repeat("click Buy #1\nOnBuy\nOnQuit\n", 20));
		Lobby.Play(Create + "OnGuildShop\nshow\nclick Buy #3\nOnBuy\nshow\nOnQuit\nclick Buy #3\nshow\nOnQuit\n" + stones + "click Buy #2\nshow", output =>
		{
			// The shop's products at their guild point prices.
			string shop = Part(Lobby.Screen(output, 4), "GuildShop");
			Assert.Equal(new[] { "100", "50", "2000" }, Regex.Matches(shop, "Price  \\[UILabel: \"(\\d+)\"\\]").Cast<Match>().Select(m => m.Groups[1].Value).ToArray());
			// The scroll's 2000 points paid once, the scroll sent to the mailbox; the second buy is over the weekly limit.
			Assert.Contains(Label("Message", "Purchase complete. The goods were sent to your mailbox."), Lobby.Screen(output, 3));
			Assert.Contains(Label("Message", "You have reached this week's purchase limit."), Lobby.Screen(output, 2));
			Assert.False(User.limitedGoodsInformation[CProductData.PRODUCT_TYPE.GUILD_HERO_SCOLL].buy_enable);
			// Twenty stones spend the last 2000 points: the box (50) is refused short of points.
			Assert.Equal(0, User.userinfo.guildPoint);
			Assert.Contains("Not enough guild points.", Lobby.LastScreen(output));
			Assert.False(User.limitedGoodsInformation.ContainsKey(CProductData.PRODUCT_TYPE.GUILD_BRONZE_BOX));
		});
	}

	[Fact]
	public void GuildRaid_RanksTheMembersByDamage_ClaimsItsReward_AndReservesTheNextDungeon()
	{
		Lobby.Play(Create + "OnGuildRaid\nshow\nOnQuit\nshow\nOnStartRaid\nshow\nOnQuit\nOnDungeonSelectButton\nOnDungeonSelectOk\nshow", output =>
		{
			// The raid's reward was claimed on opening.
			Assert.Matches("Message  \\[UILabel: \"You received the grade [123] raid reward.\"\\]", Lobby.Screen(output, 4));
			// Members ranked by their damage (GetGuildRaidInfo), three entries left.
			string raid = Part(Lobby.Screen(output, 3), "GuildRaid");
			int[] damage = Regex.Matches(Part(raid, "Members"), "Damage  \\[UILabel: \"([\\d,]+)\"\\]").Cast<Match>().Select(m => int.Parse(m.Groups[1].Value.Replace(",", ""))).ToArray();
			Assert.Equal(MyGuild().guild_members.Count, damage.Length);
			Assert.Equal(damage.OrderByDescending(d => d), damage);
			Assert.Contains(Label("Rank", "1"), raid);
			Assert.Contains(Label("Remain", "3/3"), raid);
			// Every zone of the raid is cleared, so it is not entered again; the next dungeon is reserved.
			Assert.Contains(Label("Message", "Every zone of this raid is cleared."), Lobby.Screen(output, 2));
			Assert.Contains("The next raid dungeon is reserved.", Lobby.LastScreen(output));
		});
	}

	[Fact]
	public void GuildRaidPractice_OfAClearedZone_IsFoughtToItsResult_WithTheDamageDealt()
	{
		Lobby.Play(Create + "OnGuildRaid\nOnQuit\nclick 1_Practice\nshow\nclick Practice\nshow\nclick New\nclick HeroSlot(Clone) #1\nclick HeroSlot(Clone) #2\nclick HeroSlot(Clone) #3\n" +
			"OnEnterDungeon\nshow\nOnQuit\n" + string.Concat(Enumerable.Repeat("show\n", 8)), output =>
		{
			// The zone's practice panel: its monsters from the first wave of the zone (the raid's boss), the zone cleared (0%).
			string practice = Part(Lobby.Screen(output, 11), "Practice");
			Assert.Contains(Label("displayName", "Orc Chief"), Part(practice, "Mobs"));
			Assert.Contains(Label("GaugeLabel", "0%"), practice);
			// The practice popup: a cleared zone can only be practised anew, not continued.
			string popup = Part(Lobby.Screen(output, 10), "Popup");
			Assert.Contains("New  [UIButton: enabled]", popup);
			Assert.DoesNotContain("Continue  [UIButton", popup);
			// Three heroes in; asked to go without a guild mercenary, then the raid's scene fought as practice.
			Assert.Contains(Label("Message", "There is no guild member's hero in the last slot. Enter anyway?"), Lobby.Screen(output, 9));
			Assert.Contains("[PageDoor] Key: GUILDPRACTICE_", output);
			Assert.Contains("loadScene: 001_Forest/Raid01", output);
			// The result: the damage the party dealt to the zone's boss, with its heroes.
			string result = Part(Lobby.LastScreen(output), "BattleResult(Clone)");
			Assert.True(int.Parse(LabelText(Part(result, "TotalDamage"), "totalDamageScoreLabel")) > 0);
			Assert.Contains(Label("displayName", "Wicula"), result);
		});
	}

	// The local manager's warehouse stock as it answered the last fetch.
	static List<GuildWareHouseRequestedItemInfo> Stock()
	{
		return (List<GuildWareHouseRequestedItemInfo>)typeof(UserDataManagerStandalone).GetField("wareHouseItemInfo", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(User);
	}

	// The owner's warehouse: the stock (with the hero reward 802400 the local manager stocks) and the members; the owner
	// picks an item and gives it to the other member and confirms; the screen reloads the stock (the local fetch stocks
	// five new items, as written) with the pick cleared and the give buttons off.
	[Fact]
	public void GuildWareHouse_OwnerGivesAnItemToAMember()
	{
		Lobby.Play(Create + "OpenGuildWareHouse\nshow\nclick Item(Clone)\nshow\nclick Give\nshow\nOnQuit\nshow", output =>
		{
			string stock = Part(Lobby.Screen(output, 4), "WareHouse");
			Assert.Equal(5, Count(Part(stock, "Items"), "Item(Clone)"));
			Assert.Contains("rewardIcon  [UITexture: 'h802400_maxchick']", stock);
			Assert.Equal(MyGuild().guild_members.Count, Count(Part(stock, "Members"), "Member(Clone)"));
			string picked = Lobby.Screen(output, 3);
			Assert.Contains("Check  [UISprite: 'check']", picked);
			Assert.Contains("Give  [UIButton: enabled]", picked);
			string other = Names(Part(stock, "Members")).Single(n => n != User.userinfo.username);
			Assert.Contains(Label("Message", "Give " + other + " the selected items (1)?"), Lobby.Screen(output, 2));
			Assert.DoesNotContain("ERR_LEAVE_TARGET", output);
			string screen = Lobby.LastScreen(output);
			Assert.Contains(Label("Count", "5"), screen);
			Assert.DoesNotContain("Give  [UIButton: enabled]", screen);
			Assert.DoesNotContain("Check  [UISprite: 'check']", screen);
			Assert.Equal(5, Stock().Count);
		});
	}

	// The local manager's list of the members' requests (built when the warehouse screen loads its stock).
	static List<GuildWareHouseRequestedItemInfo> Requests()
	{
		return (List<GuildWareHouseRequestedItemInfo>)typeof(UserDataManagerStandalone).GetField("requestedItemList", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(User);
	}

	// A member of a free guild taps a warehouse item: the request popup opens, the member requests it and confirms; the
	// local manager adds the member to the item's requesters. Requesting it again is refused as a duplicate.
	[Fact]
	public void GuildWareHouse_MemberRequestsAnItem_OnceOnly()
	{
		Lobby.Play(output =>
		{
			Assert.NotEqual(0L, User.userinfo.guildId);
			Assert.Equal(5, Count(Part(Lobby.Screen(output, 3), "Items"), "Item(Clone)"));
			Assert.Contains(Label("Message", "Request Keys x40 from the guild warehouse?"), Lobby.Screen(output, 2));
			Assert.Contains("You have already requested this item.", Lobby.LastScreen(output));
			// The second item of the stock has the member among its requesters, once; no other item has.
			GuildWareHouseRequestedItemInfo item = Requests()[1];
			Assert.Single(item.memberInfo, m => m.nfguid == User.userinfo.nfguid);
			Assert.DoesNotContain(Requests(), r => r != item && r.memberInfo.Any(m => m.nfguid == User.userinfo.nfguid));
		},
		"OpenGuild", "show", RequestTo(true), "OnQuit", "OnQuit", "OpenGuildWareHouse", "show",
		"click Item(Clone) #2", "OnRequest", "show", "OnQuit", "click Item(Clone) #2", "OnRequest", "show", "OnQuit");
	}

	// The local manager's forum posts (the guild forum shares the user forum's list).
	static List<UserForumData> Posts()
	{
		return (List<UserForumData>)typeof(UserDataManagerStandalone).GetField("TestContentData", BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public).GetValue(User);
	}

	[Fact]
	public void GuildForum_WritesAPost_RefusingAShortOne_AndLikesAnothers()
	{
		Lobby.Play(Create + "OnGuildForum\nshow\ntext Hi\nclick WriteButton\nshow\nOnQuit\ntext Hello guild friends\nclick WriteButton\nshow\nclick Like #1\nshow", output =>
		{
			// A post too short is refused.
			Assert.Contains(Label("Message", "A comment needs at least 6 characters."), Lobby.Screen(output, 3));
			// The post written is the player's, last in the forum's list.
			UserForumData mine = Posts().Last();
			Assert.Equal("Hello guild friends", mine.content);
			Assert.Equal(User.userinfo.nfguid, mine.nfguid);
			// The first post liked: its count one up.
			int before = int.Parse(Regex.Match(Part(Part(Lobby.Screen(output, 2), "Post(Clone)"), "Like"), "Count  \\[UILabel: \"(\\d+)\"\\]").Groups[1].Value);
			Assert.Contains(Label("Count", before + 1), Part(Part(Lobby.LastScreen(output), "Post(Clone)"), "Like"));
		});
	}
}
