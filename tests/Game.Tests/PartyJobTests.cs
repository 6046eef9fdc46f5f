using System.Linq;
using System.Text.RegularExpressions;
using Xunit;
using static Printed;

// Party jobs, each played by typed lines from the lobby: the party screen (heroes in and out by tapping the list's
// `HeroSlot(Clone)` and the party's `Slot0`.. slots, the five parties, the leader button, the list order, the enter
// button), the arena defence deck saved on it, a friend's leader and a stage's scenario heroes. A new account's stage
// party is its first two heroes, Wicula and Joker; the stage 1-2 list starts with its three scenario heroes, then the
// account's own heroes (the ninth slot is Cade).
[Collection("Game")]
public class PartyJobTests
{
	static UserDataManager Data { get { return UserDataManager.Instance(); } }

	// The portraits of the slots of that name, in the order listed.
	static string[] Portraits(string screen, string slot)
	{
		return Regex.Split(screen, "\n *" + Regex.Escape(slot) + "  ").Skip(1)
			.Select(s => Regex.Match(s, "portrait  \\[UITexture: '(.*?)'\\]").Groups[1].Value).ToArray();
	}

	static long[] Slots(Party party) { return new[] { party.slot0, party.slot1, party.slot2, party.slot3, party.slot4 }; }

	// Stage 1-2's party: the second party tab is empty, so the first party (LastActivePartyIndex's rule) takes the
	// tapped Cade; the list order flips; the enter button saves the party (SetParty) and the three heroes fight.
	[Fact]
	public void StagePartyIsChosenFromTheListAndSavedOnEntering()
	{
		Lobby.Play("SwitchTownToWorldMap\nclick 1_2\nOnEnter\nshow\nclick Party1\nclick HeroSlot(Clone) #9\nshow\nclick Order\nshow\nclick EnterButton\nshow", output =>
		{
			string first = Lobby.Screen(output, 4);
			Assert.Contains("displayName  [UILabel: \"Wicula\"]", Block(first, "Slot0"));
			Assert.Contains("displayName  [UILabel: \"Joker\"]", Block(first, "Slot1"));
			Assert.DoesNotContain("displayName", Block(first, "Slot2"));
			string[] list = Portraits(Block(first, "HeroInventory"), "HeroSlot(Clone)");
			Assert.Equal("h701402_cade", list[8]);
			Assert.Contains("displayName  [UILabel: \"Cade\"]", Block(Lobby.Screen(output, 3), "Slot2"));
			// The order button turns the list round.
			string flipped = Lobby.Screen(output, 2);
			Assert.Equal(list.Reverse().ToArray(), Portraits(Block(flipped, "HeroInventory"), "HeroSlot(Clone)"));
			Assert.Contains("Order  [UIToggle: off]", flipped);
			// Entered: the saved party and the battle's heroes.
			Party saved = Data.GetParty(PARTY_TYPE.DUNGEON, 0);
			Assert.Equal(new[] { 87403, 90102, 701402 }, Slots(saved).Take(3).Select(id => Data.charInfo[id].vnum).ToArray());
			Assert.Equal(0, Data.GetParty(PARTY_TYPE.DUNGEON, 1).Count);
			string battle = Lobby.LastScreen(output);
			Assert.Equal(new[] { "h087403_wicula", "h090102_joker", "h701402_cade" },
				Regex.Matches(Block(battle, "SkillGrid"), "faceTexture  \\[UITexture: '(.*?)'\\]").Select(m => m.Groups[1].Value).ToArray());
		});
	}

	// The arena defence deck: the first hero's five-slot deck; a hero goes in and out with taps on the list, the
	// leader button and a party slot make him lead; a deck of two is saved after its question and shows again.
	[Fact]
	public void ArenaDefenceDeckIsEditedAndSavedWithItsLeader()
	{
		Lobby.Play("OpenArena\nOnQuit\nOnDefenceDeck\nshow\nclick HeroSlot(Clone) #2\nclick HeroSlot(Clone) #6\nclick HeroSlot(Clone) #6\nclick LeaderButton\nclick Slot1\nshow\n" +
			"SaveArenaDefenceDeck\nshow\nOnQuit\nshow\nOnDefenceDeck\nshow", output =>
		{
			Assert.Contains("displayName  [UILabel: \"Wicula\"]", Block(Lobby.Screen(output, 5), "Members5"));
			Assert.DoesNotContain("displayName", Block(Lobby.Screen(output, 5), "Slot1"));
			string edited = Block(Lobby.Screen(output, 4), "Members5");
			Assert.Contains("displayName  [UILabel: \"Joker\"]", Block(edited, "Slot1"));
			Assert.Contains("Leader  [UISprite", Block(edited, "Slot1"));
			Assert.DoesNotContain("Leader  [UISprite", Block(edited, "Slot0"));
			Assert.DoesNotContain("displayName", Block(edited, "Slot2"));
			Assert.Equal("The arena defence party is not full. Save it anyway?", LabelText(Lobby.Screen(output, 3), "Message"));
			Assert.DoesNotContain("PartySetupPanel", Lobby.Screen(output, 2));
			Party saved = Data.GetParty(PARTY_TYPE.ARENA_DEFENCE, 0);
			Assert.Equal(new[] { 87403, 90102 }, Slots(saved).Take(2).Select(id => Data.charInfo[id].vnum).ToArray());
			Assert.Equal(new long[] { 0, 0, 0 }, Slots(saved).Skip(2).ToArray());
			Assert.Equal(1, saved.leader);
			string again = Block(Lobby.LastScreen(output), "Members5");
			Assert.Contains("Leader  [UISprite", Block(again, "Slot1"));
			Assert.Contains("displayName  [UILabel: \"Joker\"]", Block(again, "Slot1"));
		});
	}

	// An empty deck is refused and stays open; a deck of one asked about and cancelled is not stored either.
	[Fact]
	public void AnEmptyDeckIsRefusedAndACancelledSaveKeepsNothing()
	{
		Lobby.Play("OpenArena\nOnQuit\nOnDefenceDeck\nclick HeroSlot(Clone) #1\nSaveArenaDefenceDeck\nshow\nOnQuit\nclick HeroSlot(Clone) #1\nSaveArenaDefenceDeck\nshow\nOnRetry\nshow", output =>
		{
			Assert.Equal("Put at least one hero in the defence party.", LabelText(Lobby.Screen(output, 3), "Message"));
			Assert.DoesNotContain("displayName", Block(Lobby.Screen(output, 3), "Members5"));
			Assert.Equal("The arena defence party is not full. Save it anyway?", LabelText(Lobby.Screen(output, 2), "Message"));
			Assert.False(Data.partyInfo[PARTY_TYPE.ARENA_DEFENCE].ContainsKey(0));
			string screen = Lobby.LastScreen(output);
			Assert.Contains("PartySetupPanel", screen);
			Assert.Contains("displayName  [UILabel: \"Wicula\"]", Block(screen, "Members5"));
		});
	}

	// The friends' list (the local manager's friends, each with his leader): one friend joins the party's first free
	// slot, a second is refused; with the leader button a tap on his slot makes him lead, and entering uses his leader
	// (a day's rest for him).
	[Fact]
	public void AFriendsLeaderIsPickedAndFightsInTheParty()
	{
		Lobby.Play("SwitchTownToWorldMap\nclick 1_2\nOnEnter\nclick Friends\nshow\nclick HeroSlot(Clone) #1\nclick HeroSlot(Clone) #2\nshow\nOnQuit\nclick LeaderButton\nclick Slot2\nshow\nclick EnterButton\nshow", output =>
		{
			FriendInformation friend = Data.friendInfos[9998];
			string name = Localization.Get(friend.leaderInfo.proto.NAME);
			string friends = Block(Lobby.Screen(output, 4), "HeroInventory");
			Assert.Contains("friendName  [UILabel: \"DefaultFriend9998\"]", Block(friends, "HeroSlot(Clone)", 1));
			Assert.Contains("displayName  [UILabel: \"" + name + "\"]", Block(friends, "HeroSlot(Clone)", 1));
			string refused = Lobby.Screen(output, 3);
			Assert.Equal("Only one friend's hero can join the party.", LabelText(refused, "Message"));
			Assert.Contains("friendName  [UILabel: \"DefaultFriend9998\"]", Block(refused, "Slot2"));
			Assert.DoesNotContain("displayName", Block(refused, "Slot3"));
			string leads = Lobby.Screen(output, 2);
			Assert.Contains("Leader  [UISprite", Block(leads, "Slot2"));
			Assert.DoesNotContain("Leader  [UISprite", Block(leads, "Slot0"));
			Assert.Contains("displayName  [UILabel: \"" + name + "\"]", Block(Lobby.LastScreen(output), "Heroes"));
			Assert.False(friend.CAN_USE);
			Assert.True(Data.friendInfos[9997].CAN_USE);
		});
	}

	// A stage's scenario heroes (the table's, from GetScenarioHeroInfo) head the list: the lent Wicula is of the family
	// of the party's own Wicula and is refused; the lent Quykeml joins and fights, and entering saves only the own
	// heroes.
	[Fact]
	public void AStagesScenarioHeroJoinsTheBattle()
	{
		Lobby.Play("SwitchTownToWorldMap\nclick 1_2\nOnEnter\nshow\nclick HeroSlot(Clone) #1\nshow\nOnQuit\nclick HeroSlot(Clone) #3\nshow\nclick EnterButton\nshow", output =>
		{
			CScenarioHeroData lent = GameDataTable.Instance().GetScenarioHeroData(WORLD_TYPE.DUNGEON, 1, 2, DUNGEON_DIFFICULTY.EASY);
			string[] faces = new[] { lent.ScenarioHero01Id, lent.ScenarioHero02Id, lent.ScenarioHero03Id }
				.Select(vnum => GameDataTable.Instance().GetHeroInfo(vnum).FACE.ToLower()).ToArray();
			Assert.Equal(faces, Portraits(Block(Lobby.Screen(output, 4), "HeroInventory"), "HeroSlot(Clone)").Take(3).ToArray());
			string refused = Lobby.Screen(output, 3);
			Assert.Equal("The same hero is already in the party.", LabelText(refused, "Message"));
			Assert.DoesNotContain("displayName", Block(refused, "Slot2"));
			string joined = Block(Lobby.Screen(output, 2), "Slot2");
			Assert.Contains("portrait  [UITexture: '" + faces[2] + "']", joined);
			Assert.Contains("Scenario  [UISprite", joined);
			Assert.Contains("faceTexture  [UITexture: '" + faces[2] + "']", Block(Lobby.LastScreen(output), "SkillGrid"));
			Assert.Contains("levelLabel  [UILabel: \"Lv." + lent.ScenarioHero03Level + "\"]", Block(Block(Lobby.LastScreen(output), "Heroes"), "HeroSlot(Clone)", 3));
			Party saved = Data.GetParty(PARTY_TYPE.DUNGEON, 0);
			Assert.Equal(new[] { 87403, 90102 }, Slots(saved).Take(2).Select(id => Data.charInfo[id].vnum).ToArray());
			Assert.Equal(0, saved.slot2);
		});
	}
}
