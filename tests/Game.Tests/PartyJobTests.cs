using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Xunit;

// Party jobs: the party screen (heroes in and out, the five parties, leader, save), its decks, and the local manager's
// party requests the screens and the battle entry rest on.
[Collection("Game")]
public class PartyJobTests
{
	// A handler as the host delivers it, then the frames until the game waits again.
	static void Handle(string handler)
	{
		Assert.True(GameHost.Deliver(handler), "Nothing on screen handles " + handler);
		GameHost.RunUntilIdle();
	}

	// A click on a hero of the screen's hero list (the slot's click reaches the party screen with the slot).
	static void ClickInventoryHero(PartyScript party, long heroId)
	{
		HeroSlot slot = party.heroInv.GetComponentsInChildren<HeroSlot>().First(s => s.UID == heroId);
		party.OnHeroInventorySlotClick(slot);
		GameHost.RunUntilIdle();
	}

	static long[] Heroes(HeroSlot[] slots)
	{
		return slots.Select(s => s.GetCharacterInformation() == null ? 0 : s.GetCharacterInformation().id).ToArray();
	}

	// The arena's opening popup (GetArenaInfo's perfect refresh) is closed by the lines' first OnQuit.
	static string MessageShown()
	{
		MessageBox box = UnityEngine.Object.FindObjectOfType<MessageBox>();
		return box == null ? null : ScreenText.Render(box.gameObject);
	}

	[Fact]
	public void ArenaDefenceDeckIsEditedAndSavedOnThePartyScreen()
	{
		Lobby.Play("OpenArena\nOnQuit\nOnDefenceDeck\nshow", output =>
		{
			UserDataManager manager = UserDataManager.Instance();
			PartyScript party = UnityEngine.Object.FindObjectOfType<PartyScript>();
			// The deck GetArenaDefenceParty gives before any save: the first hero, in a five-slot deck.
			CharacterInformation first = manager.charInfo.Values.First();
			CharacterInformation joker = manager.charInfo.Values.First(c => c.vnum == 90103);
			CharacterInformation cade = manager.charInfo.Values.First(c => c.vnum == 701402);
			Assert.Equal(new long[] { first.id, 0, 0, 0, 0 }, Heroes(party.partyMembersForGuildArena));
			Assert.Contains("displayName  [UILabel: \"" + Localization.Get(first.proto.NAME) + "\"]", Lobby.LastScreen(output));

			// Heroes go in from the list and come out with a second click.
			ClickInventoryHero(party, joker.id);
			ClickInventoryHero(party, cade.id);
			Assert.Equal(new long[] { first.id, joker.id, cade.id, 0, 0 }, Heroes(party.partyMembersForGuildArena));
			ClickInventoryHero(party, cade.id);
			Assert.Equal(new long[] { first.id, joker.id, 0, 0, 0 }, Heroes(party.partyMembersForGuildArena));
			// The leader button, then a hero of the party: he leads.
			party.leaderButton.value = true;
			party.OnPartySlotClick(party.partyMembersForGuildArena[1]);
			GameHost.RunUntilIdle();
			Assert.True(party.leaderMarkerForGuildArena[1].enabled);

			// Saving a deck of two asks first (not a full deck); the player's OK saves it as the arena defence party.
			Handle("SaveArenaDefenceDeck");
			Assert.Contains("Text_League_ArenaDeck_NotEnough", MessageShown());
			Handle("OnQuit");
			Party saved = manager.GetParty(PARTY_TYPE.ARENA_DEFENCE, 0);
			Assert.Equal(new long[] { first.id, joker.id, 0, 0, 0 }, new[] { saved.slot0, saved.slot1, saved.slot2, saved.slot3, saved.slot4 });
			Assert.Equal(1, saved.leader);
			Assert.False(party.gameObject.activeSelf);
			Party answered = null;
			manager.StartCoroutine(manager.GetArenaDefenceParty(p => answered = p));
			GameHost.RunUntilIdle();
			Assert.Same(saved, answered);
		});
	}

	[Fact]
	public void AnEmptyDeckIsRefusedAndACancelledSaveKeepsTheOldDeck()
	{
		Lobby.Play("OpenArena\nOnQuit\nOnDefenceDeck", output =>
		{
			UserDataManager manager = UserDataManager.Instance();
			PartyScript party = UnityEngine.Object.FindObjectOfType<PartyScript>();
			CharacterInformation first = manager.charInfo.Values.First();
			// With its only hero taken out the deck is empty: the save is refused and nothing is stored.
			ClickInventoryHero(party, first.id);
			Assert.All(Heroes(party.partyMembersForGuildArena), id => Assert.Equal(0, id));
			Handle("SaveArenaDefenceDeck");
			Assert.Contains("Text_League_ArenaDeck_NoOrganization", MessageShown());
			Handle("OnQuit");
			Assert.False(manager.partyInfo[PARTY_TYPE.ARENA_DEFENCE].ContainsKey(0));
			Assert.True(party.gameObject.activeSelf);

			// A deck of one asked about and cancelled is not stored either.
			ClickInventoryHero(party, first.id);
			Handle("SaveArenaDefenceDeck");
			Handle("OnRetry");
			Assert.False(manager.partyInfo[PARTY_TYPE.ARENA_DEFENCE].ContainsKey(0));
		});
	}

	// A click on the named button: its onClick as wired, then the frames until the game waits again.
	static void Click(string name)
	{
		GameObject go = GameHost.OnScreen().LastOrDefault(g => g.name == name);
		Assert.True(go != null, name + " is not on screen");
		EventDelegate.Execute(go.GetComponent<UIButton>().onClick);
		GameHost.RunUntilIdle();
	}

	[Fact]
	public void StagePartiesAreFiveAndTheOneChosenIsSavedOnEntering()
	{
		Lobby.Play("SwitchTownToWorldMap", output =>
		{
			UserDataManager manager = UserDataManager.Instance();
			Click("1_2");
			Handle("OnEnter");
			PartyScript party = UnityEngine.Object.FindObjectOfType<PartyScript>();
			CharacterInformation[] heroes = manager.charInfo.Values.ToArray();
			CharacterInformation cade = heroes.First(c => c.vnum == 701402);
			// The first party is the dungeon party GetPartyInfo made: the first two heroes.
			Assert.Equal(5, party.partyIndex.Length);
			Assert.Equal(new long[] { heroes[0].id, heroes[1].id, 0, 0 }, Heroes(party.partyMembers).Take(4).ToArray());

			// The second party is empty: choosing it keeps the first party that has heroes (LastActivePartyIndex's rule).
			party.partyIndex[1].value = true;
			GameHost.RunUntilIdle();
			Assert.Equal(heroes[0].id, Heroes(party.partyMembers)[0]);
			// A hero goes in; entering saves the party (SetParty) under its index before the battle.
			ClickInventoryHero(party, cade.id);
			Assert.Equal(new long[] { heroes[0].id, heroes[1].id, cade.id }, Heroes(party.partyMembers).Take(3).ToArray());
			party.OnEnterDungeon();
			for (int i = 0; i < 300 && manager.GetParty(PARTY_TYPE.DUNGEON, 0).slot2 == 0; i++) PlayerLoop.RunFrame();
			Party saved = manager.GetParty(PARTY_TYPE.DUNGEON, 0);
			Assert.Equal(new long[] { heroes[0].id, heroes[1].id, cade.id }, new[] { saved.slot0, saved.slot1, saved.slot2 });
			Assert.Equal(0, manager.GetParty(PARTY_TYPE.DUNGEON, 1).Count);
		});
	}

	[Fact]
	public void AFriendsLeaderIsPickedOnTheStagePartyScreenAndLeadsTheBattle()
	{
		Lobby.Play("SwitchTownToWorldMap\nclick 1_2\nOnEnter\nclick Friends\nshow", output =>
		{
			UserDataManager manager = UserDataManager.Instance();
			PartyScript party = UnityEngine.Object.FindObjectOfType<PartyScript>();
			// The friends' list is the local manager's friends, each shown with his leader.
			FriendInformation friend = manager.friendInfos[9998];
			FriendInformation other = manager.friendInfos[9997];
			Assert.Contains("friendName  [UILabel: \"DefaultFriend9998\"]", Lobby.LastScreen(output));
			Assert.Contains("displayName  [UILabel: \"" + Localization.Get(friend.leaderInfo.proto.NAME) + "\"]", Lobby.LastScreen(output));

			// The friend joins the party in its first free slot; a second friend is refused (one friend a party).
			ClickInventoryFriend(party, friend.nfguid);
			HeroSlot[] members = party.partyMembers;
			Assert.Same(friend, members[2].FRIEND_INFO);
			ClickInventoryFriend(party, other.nfguid);
			Assert.Contains("Text_UseFriendOnlyOneChoice", MessageShown());
			Answer("OnQuit");
			Assert.Equal(9998, members[2].FRIEND_GUID);
			Assert.Null(members[3].GetCharacterInformation());

			// With the leader button a tap on the friend's slot makes him lead; entering uses his leader (a day's rest).
			party.leaderButton.value = true;
			Click("Slot2");
			Assert.True(party.leaderMarker[2].enabled);
			Assert.True(friend.CAN_USE);
			party.OnEnterDungeon();
			PlayerController leader = null;
			for (int i = 0; i < 600 && leader == null; i++)
			{
				PlayerLoop.RunFrame();
				leader = UnityEngine.Object.FindObjectsOfType<PlayerController>().FirstOrDefault(pc => pc.Friend);
			}
			Assert.NotNull(leader);
			Assert.True(leader.Leader);
			Assert.Equal(friend.leaderInfo.STAT.NAME, leader.characterInfo.NAME);
			Assert.False(friend.CAN_USE);
			Assert.True(other.CAN_USE);
		});
	}

	[Fact]
	public void AStagesScenarioHeroesAreListedFirstAndOneJoinsTheBattle()
	{
		Lobby.Play("SwitchTownToWorldMap\nclick 1_2\nOnEnter\nshow", output =>
		{
			UserDataManager manager = UserDataManager.Instance();
			PartyScript party = UnityEngine.Object.FindObjectOfType<PartyScript>();
			CScenarioHeroData lent = GameDataTable.Instance().GetScenarioHeroData(WORLD_TYPE.DUNGEON, 1, 2, DUNGEON_DIFFICULTY.EASY);
			// The stage's scenario heroes (GetScenarioHeroInfo, from the table) head the player's own heroes.
			HeroSlot[] list = party.heroInv.GetComponentsInChildren<HeroSlot>();
			Assert.Equal(new[] { lent.ScenarioHero01Id, lent.ScenarioHero02Id, lent.ScenarioHero03Id },
				list.Take(3).Select(s => s.IS_SCENARIO ? s.GetCharacterInformation().vnum : 0).ToArray());
			Assert.Equal(manager.charInfo.Values.Count(c => c.proto.Job != CSDataLibrary.JOB_TYPE.Skill) + 3, list.Length);
			Assert.Contains("portrait  [UITexture: 'h092502_quykeml']", Lobby.LastScreen(output));

			// The lent Wicula is of the family of the party's own Wicula: refused, the party unchanged.
			HeroSlot[] members = party.partyMembers;
			long[] before = Heroes(members);
			party.OnHeroInventorySlotClick(list[0]);
			PlayerLoop.RunFrame();
			Assert.Contains("Text_CannotAddToParty_Duplicated_Vnum", MessageShown());
			Answer("OnQuit");
			Assert.Equal(before, Heroes(members));

			// The lent Quykeml joins; entering fields him (as a scenario hero) but saves only the own heroes.
			party.OnHeroInventorySlotClick(list[2]);
			PlayerLoop.RunFrame();
			Assert.IsType<CharacterInformationScenario>(members[2].GetCharacterInformation());
			party.OnEnterDungeon();
			PlayerController lentHero = null;
			for (int i = 0; i < 600 && lentHero == null; i++)
			{
				PlayerLoop.RunFrame();
				lentHero = UnityEngine.Object.FindObjectsOfType<PlayerController>().FirstOrDefault(pc => pc.characterInfo != null && pc.characterInfo.scenarioHero);
			}
			Assert.NotNull(lentHero);
			Assert.Equal(lent.ScenarioHero03Level, lentHero.characterInfo.LEVEL);
			Assert.Equal(GameDataTable.Instance().GetHeroInfo(lent.ScenarioHero03Id).NAME, lentHero.characterInfo.NAME);
			Party saved = manager.GetParty(PARTY_TYPE.DUNGEON, 0);
			Assert.Equal(new long[] { before[0], before[1], 0 }, new[] { saved.slot0, saved.slot1, saved.slot2 });
		});
	}

	// A click on a friend of the screen's friends' list.
	static void ClickInventoryFriend(PartyScript party, long nfguid)
	{
		HeroSlot slot = party.heroInv.GetComponentsInChildren<HeroSlot>().First(s => s.FRIEND_GUID == nfguid);
		party.OnHeroInventorySlotClick(slot);
		PlayerLoop.RunFrame();
	}

	// The player's answer to the message shown: its button, then the frames until the message is gone.
	static void Answer(string handler)
	{
		MessageBox box = UnityEngine.Object.FindObjectOfType<MessageBox>();
		new EventDelegate(box, handler).Execute();
		for (int i = 0; i < 300 && UnityEngine.Object.FindObjectOfType<MessageBox>() != null; i++) PlayerLoop.RunFrame();
		Assert.Null(UnityEngine.Object.FindObjectOfType<MessageBox>());
	}

	// Runs a local-manager request to its end, as the screens' coroutines do.
	static void Run(IEnumerator request)
	{
		Assert.True(GameStart.Run(request));
	}

	[Fact]
	public void LocalManagerAnswersScenarioHeroesWorldBossAndOtherPlayersDecks()
	{
		GameStart.Login();
		UserDataManager manager = UserDataManager.Instance();
		Run(manager.GetPartyInfo());
		CharacterInformation[] heroes = manager.charInfo.Values.ToArray();

		// Scenario heroes: their use is granted (the caller, EnterStageScript, waits for the answer).
		bool? used = null;
		Run(manager.UseScenarioHero(WORLD_TYPE.DUNGEON, 1, 1, DUNGEON_DIFFICULTY.EASY, new List<int> { 0 }, r => used = r));
		Assert.True(used);

		// World boss decks: the player's three saved world-boss parties, empty ones as new parties.
		Run(manager.SetParty(PARTY_TYPE.WORLDBOSS, 1, new Party(0, heroes[2].id, heroes[3].id, 0, 0, 0, 0, 0, 0)));
		Party[] bossParties = null;
		Dictionary<long, CharacterInformation> bossHeroes = null;
		Run(manager.GetWorldBossPartyInfo(1, manager.userinfo.nfguid, false, (p, c) => { bossParties = p; bossHeroes = c; }));
		Assert.Equal(3, bossParties.Length);
		Assert.Equal(0, bossParties[0].slot0);
		Assert.Equal(heroes[3].id, bossParties[1].slot1);
		Assert.Same(manager.charInfo, bossHeroes);

		// Another player's deck: his five heroes of the table, each of them in the heroes answered with it.
		Party[] other = null;
		Dictionary<long, CharacterInformation> otherHeroes = null;
		Run(manager.GetTargetPartyInfo(PARTY_TYPE.ARENA_DEFENCE, 777, 1, (p, c) => { other = p; otherHeroes = c; }));
		Assert.Single(other);
		long[] slots = { other[0].slot0, other[0].slot1, other[0].slot2, other[0].slot3, other[0].slot4 };
		Assert.All(slots, id => Assert.Equal(777, otherHeroes[id].owner));
		Assert.All(otherHeroes.Values, h => Assert.NotNull(GameDataTable.Instance().GetHeroInfo(h.vnum)));
		Assert.DoesNotContain(slots, id => manager.charInfo.ContainsKey(id));
	}
}
