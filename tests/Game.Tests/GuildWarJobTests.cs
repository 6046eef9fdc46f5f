using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Xunit;

// Guild war jobs: the war lobby opened from the world map, filled from the player's guild and the banned heroes, the
// owner's join-in popup and the defence deck, whose save follows the war window the clock is in.
[Collection("Game")]
public class GuildWarJobTests
{
	static UserDataManager User { get { return UserDataManager.Instance(); } }

	static T Find<T>() where T : Component { return UnityEngine.Object.FindObjectOfType<T>(); }

	static GuildWarBattleInfoScript BattleInfo() { return Find<GuildWarLobbyScript>().BattleInfo; }

	static string MessageShown()
	{
		MessageBox box = Find<MessageBox>();
		return box == null ? null : ScreenText.Render(box.gameObject);
	}

	// A handler as the host delivers it.
	static void Handle(string handler)
	{
		Assert.True(GameHost.Deliver(handler), "Nothing on screen handles " + handler);
	}

	// A tap on the top object of that name on screen, as the host's click does.
	static void Tap(string name)
	{
		GameObject go = GameHost.OnScreen().LastOrDefault(g => g.name == name);
		Assert.True(go != null, name + " is not on screen");
		UICamera.Click(go);
	}

	// The stored guild war defence decks: index and the five slots' hero ids.
	static string[] DefenceDecks()
	{
		Dictionary<int, Party> decks;
		if (!User.partyInfo.TryGetValue(PARTY_TYPE.GUILD_ARENA_DEFENCE, out decks))
			return new string[0];
		return decks.OrderBy(d => d.Key).Select(d => d.Key + ":" + string.Join(",", d.Value.slot0, d.Value.slot1, d.Value.slot2, d.Value.slot3, d.Value.slot4)).ToArray();
	}

	[Fact]
	public void GuildWarLobbyShowsTheGuildAndBannedHeroes_TheOwnerSetsJoinIn_AndTheDefenceDeckFollowsTheWarWindow()
	{
		GuildWarOpenState before = GuildWarOpenState.Closing;
		string[] decksBefore = null;
		long wicula = 0;
		Lobby.Play(output =>
		{
			GuildWarOpenState after = User.GuildWarOpenState;
			string[] decks = DefenceDecks();
			bool kept = decks.Any(d => d.EndsWith(":" + wicula + ",0,0,0,0")) && !decksBefore.SequenceEqual(decks);
			string screen = Lobby.LastScreen(output);
			if (before == after && before == GuildWarOpenState.DefenceSettingTime)
			{
				// In the defence-setting window the deck is stored under its index and the screen says so.
				Assert.True(kept);
				Assert.Contains("Text_GuildWarDefencePartySavedFormat", screen);
				Assert.DoesNotContain("Text_NotAvailableTimeToSetGuildWarDefenceParty", screen);
			}
			else if (before == after)
			{
				// Outside it the local manager refuses, and the decks stay as they were.
				Assert.Contains("Text_NotAvailableTimeToSetGuildWarDefenceParty", screen);
				Assert.Equal(decksBefore, decks);
				Assert.DoesNotContain("Text_GuildWarDefencePartySavedFormat", screen);
			}
			else
			{
				// The window changed during the save: either answer, each with its own result.
				Assert.Equal(kept, screen.Contains("Text_GuildWarDefencePartySavedFormat"));
			}
		},
			// The player owns a guild of one (the guild's own create request).
			(Action)(() => User.StartCoroutine(User.CreateGuild("Knights", true, ok => Assert.True(ok)))),
			"OpenGuildWar",
			(Action)(() =>
			{
				// With no opponent the lobby says first that the guild is not in today's war.
				Assert.Contains("Text_GuildWar_NotJoinInGuildWar", MessageShown());
				GuildWarBattleInfoScript info = BattleInfo();
				Assert.True(info.gameObject.activeSelf);
				Assert.Equal("Knights", info.MyGuildScoreInfo.GuildName.text);
				Assert.Equal(string.Empty, info.OpponentGuildScoreInfo.GuildName.text);
				// The three banned heroes, by their names in the hero table. (In the inspection hour the lobby reloads
				// every second, hiding its parts while it loads: the clones are counted hidden or not.)
				HeroSlot[] banned = info.BannedHero.GetComponentsInChildren<HeroSlot>(true).Where(s => s.name.EndsWith("(Clone)")).ToArray();
				Assert.Equal(new[] { 139300, 146301, 89200 }, banned.Select(s => s.GetCharacterInformation().vnum));
				Assert.Equal(new[] { "Fenn", "Sela", "Flak" }, banned.Select(s => s.displayName.text));
				// A row per guild member, the player's own among them; the owner sees the join-in button.
				GuildWarMemberOffenceInfoSlot[] rows = info.OffenceInfoListContainer.GetComponentsInChildren<GuildWarMemberOffenceInfoSlot>(true).Where(r => r.name.EndsWith("(Clone)")).ToArray();
				Assert.Equal(User.userinfo.lastUpdatedGuildInfo.guild_members.Count, rows.Length);
				Assert.Contains(rows, r => r.Name.text == User.userinfo.username);
				Assert.True(info.JoinInGuildWarButton.activeSelf);
				// Without an opponent no attack opens, whatever the window.
				Assert.False(info.EnterButtonOn.activeSelf);
				Assert.True(info.EnterButtonOff.activeSelf);
				GuildWarOpenState state = User.GuildWarOpenState;
				if (state == GuildWarOpenState.DefenceSettingTime)
					Assert.Equal("Text_GuildWar_RemainingTimeToBeginWar", info.EnterInfoLabel.text);
				else if (state == GuildWarOpenState.OffenceTime)
					Assert.Equal("Text_GuildWar_RemainingTimeToEndWar", info.EnterInfoLabel.text);
				Handle("OnQuit");
				Tap("JoinInButton");
			}),
			(Action)(() =>
			{
				// Join-in: the popup shows the guild's entry (on); switching it off asks first.
				Assert.True(BattleInfo().SelectJoinInPopUp.JoinIn.value);
				Tap("DoNotJoinIn");
				Tap("Select");
			}),
			(Action)(() =>
			{
				// A cancel changes nothing; the popup stays; the OK sets the entry off and closes it.
				Assert.Contains("Text_GuildWar_DoNotJoinInGuildWarConfirm", MessageShown());
				Handle("OnRetry");
				GameHost.RunUntilIdle();
				Assert.True(BattleInfo().SelectJoinInPopUp.gameObject.activeSelf);
				Tap("Select");
				GameHost.RunUntilIdle();
				Handle("OnQuit");
				GameHost.RunUntilIdle();
				Assert.False(BattleInfo().SelectJoinInPopUp.gameObject.activeSelf);
				// Opened again, the popup reads the new entry back: off.
				Tap("JoinInButton");
			}),
			(Action)(() =>
			{
				GuildWarSelectJoinInPopUp popUp = BattleInfo().SelectJoinInPopUp;
				Assert.False(popUp.JoinIn.value);
				Assert.True(popUp.DoNotJoinIn.value);
				Tap("Select");
				// The defence deck: the party screen on the guild war deck.
				Tap("DefenceDeck");
			}),
			(Action)(() =>
			{
				// (A reload in the inspection hour stops the deck's loading: then the button is tapped again.)
				for (int i = 0; i < 10 && Find<PartyScript>() == null; i++)
				{
					Tap("DefenceDeck");
					GameHost.RunUntilIdle();
				}
				// Wicula goes in, then the save, which asks first as the deck is not full.
				PartyScript party = Find<PartyScript>();
				decksBefore = DefenceDecks();
				wicula = User.charInfo.Values.First(c => c.vnum == 87403).id;
				party.OnHeroInventorySlotClick(party.heroInv.GetComponentsInChildren<HeroSlot>().First(s => s.UID == wicula));
				Handle("SaveArenaDefenceDeck");
			}),
			(Action)(() =>
			{
				Assert.Contains("Text_SomeGuildWarDefencePartyAreNotFullySetWarning", MessageShown());
				before = User.GuildWarOpenState;
				Handle("OnQuit");
			}), "show");
	}
}
