using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using UnityEngine;
using Xunit;

// Guild war jobs: the war lobby opened from the world map, filled from the player's guild and the banned heroes, the
// owner's join-in popup and the defence deck, whose save follows the war window the clock is in.
[Collection("Game")]
public class GuildWarJobTests
{
	static UserDataManager User { get { return UserDataManager.Instance(); } }

	// The stored guild war defence decks: index and the five slots' hero ids.
	static string[] DefenceDecks()
	{
		Dictionary<int, Party> decks;
		if (!User.partyInfo.TryGetValue(PARTY_TYPE.GUILD_ARENA_DEFENCE, out decks))
			return new string[0];
		return decks.OrderBy(d => d.Key).Select(d => d.Key + ":" + string.Join(",", d.Value.slot0, d.Value.slot1, d.Value.slot2, d.Value.slot3, d.Value.slot4)).ToArray();
	}

	// Screens of the session, by their `show`s: the lobby, the join-in popup, the popup after "do not join in", after the
	// question's cancel, after its OK, reopened, then the defence deck's save.
	[Fact]
	public void GuildWarLobbyShowsTheGuildAndBannedHeroes_TheOwnerSetsJoinIn_AndTheDefenceDeckFollowsTheWarWindow()
	{
		Lobby.Play(string.Join("\n",
			"OpenGuild", "click CreateGuildForm", "text Knights", "click CreateButton", "OnQuit", "OnQuit", "OnConfirm", "OnQuit",
			"OpenGuildWar", "show", "OnQuit",
			"click JoinInButton", "show",
			"click DoNotJoinIn", "click Select", "show",
			"OnRetry", "show",
			"click Select", "OnQuit", "show",
			"click JoinInButton", "show",
			"click Select", "click DefenceDeck",
			"click HeroSlot(Clone) #1",      // Wicula goes in
			"SaveArenaDefenceDeck", "show",  // the deck is not full: the save asks first
			"OnQuit", "show"), output =>
		{
			// With no opponent the lobby says first that the guild is not in today's war; the guild's name, no opponent.
			string lobby = Lobby.Screen(output, 8);
			Assert.Contains("Your guild is not in today's guild war.", lobby);
			string info = lobby.Substring(lobby.IndexOf("GuildWarLobby", StringComparison.Ordinal));
			Assert.Contains("MyGuild\n          GuildName  [UILabel: \"Knights\"]", info);
			Assert.Contains("OpponentGuild\n          GuildName  [UILabel: \"\"]", info);
			// The three banned heroes, by their names in the hero table; a row for the player among the members; the owner's
			// join-in button; without an opponent no attack opens.
			string banned = info.Substring(info.IndexOf("BannedHeroes", StringComparison.Ordinal));
			Assert.Equal(new[] { "Fenn", "Sela", "Flak" }, Regex.Matches(banned, "displayName  \\[UILabel: \"([^\"]*)\"\\]").Cast<Match>().Take(3).Select(m => m.Groups[1].Value));
			Assert.Contains("JoinInButton  [UIButton: enabled]", info);
			Assert.Contains("Name  [UILabel: \"" + User.userinfo.username + "\"]", info);
			// Join-in: the popup shows the guild's entry (on); switching it off asks first, a cancel keeps the popup, the OK
			// closes it; opened again, it reads the new entry back: off.
			Assert.Contains("JoinIn  [UIToggle: on]", Lobby.Screen(output, 7));
			Assert.Contains("Keep the guild out of the guild war?", Lobby.Screen(output, 6));
			Assert.Contains("JoinInPopUp", Lobby.Screen(output, 5));
			Assert.DoesNotContain("JoinInPopUp", Lobby.Screen(output, 4));
			Assert.Contains("JoinIn  [UIToggle: off]", Lobby.Screen(output, 3));
			Assert.Contains("DoNotJoinIn  [UIToggle: on]", Lobby.Screen(output, 3));
			Assert.Contains("The guild war defence party is not full. Save it anyway?", Lobby.Screen(output, 2));

			// The save follows the war window the clock is in: stored with the screen's word in the defence-setting window,
			// refused outside it (the windows change on the hour: a session well inside an hour ran in the window it ends in).
			long wicula = User.charInfo.Values.First(c => c.vnum == 87403).id;
			bool kept = DefenceDecks().Any(d => d.EndsWith(":" + wicula + ",0,0,0,0"));
			string screen = Lobby.LastScreen(output);
			bool saved = screen.Contains("Defence party 1 has been saved.");
			Assert.Equal(kept, saved);
			Assert.NotEqual(saved, screen.Contains("The defence party can only be set in the defence setting time."));
			if (User.Now.Minute >= 2)
				Assert.Equal(User.GuildWarOpenState == GuildWarOpenState.DefenceSettingTime, saved);
		});
	}
}
