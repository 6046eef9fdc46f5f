using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using UnityEngine;
using Xunit;

// Summon and gacha jobs: the lobby session through the host; a step is a typed line or a tap (an Action run on the
// idle game, standing for a button the host cannot name or a change of the user's data before the tap).
[Collection("Game")]
public class SummonJobTests
{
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

	static void Play(Action<string> check, params object[] steps)
	{
		string device = Path.Combine(Path.GetTempPath(), "SummonJobTests-" + Guid.NewGuid().ToString("N"));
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

	static UserDataManager Data { get { return UserDataManager.Instance(); } }

	static string Screen(string output) { return Lobby.LastScreen(output); }

	[Fact]
	public void HeroSummon_RareScroll_PaysOneScrollAddsTheHeroAndShowsItsCard()
	{
		int scrolls = 0, heroes = 0;
		Play(output =>
		{
			Assert.Equal(scrolls - 1, Data.userSummonResourceInformation.rare_scroll);
			Assert.Equal(heroes + 1, Data.charInfo.Count);
			CharacterInformation hero = Data.charInfo.Values.OrderBy(h => h.id).Last();
			string screen = Screen(output);
			Assert.Contains("RareScroll  [UILabel: \"" + (scrolls - 1) + "\"]", screen);
			Assert.Contains("SummonCard(Clone)", screen);
			Assert.Contains("[UILabel: \"" + Localization.Get(hero.proto.NAME) + "\"]", screen);
		},
		"OpenSummonHero",
		(Action)(() => { scrolls = Data.userSummonResourceInformation.rare_scroll; heroes = Data.charInfo.Count; }),
		"SummonRare",
		"OnQuit",          // the confirmation's OK
		"show");
	}

	[Fact]
	public void ElevenSummon_Crystals_PaysSevenHundredAddsElevenHeroesAndShowsElevenCards()
	{
		int cash = 0, heroes = 0;
		Play(output =>
		{
			Assert.Equal(cash - 700, Data.userinfo.cash);
			Assert.Equal(heroes + 11, Data.charInfo.Count);
			ElevenSummonScript cards = UnityEngine.Object.FindObjectOfType<ElevenSummonScript>();
			Assert.NotNull(cards);
			Assert.Equal(11, cards.Cards.Count(c => c.gameObject.activeSelf));
			Assert.Contains("ElevenSummon(Clone)", Screen(output));
		},
		"OpenSummonHero",
		(Action)(() => { Data.userinfo.heroSlotBuyCount = 10; cash = Data.userinfo.cash; heroes = Data.charInfo.Count; }),
		"Summon10",
		"OnQuit",          // the full-mileage question's answer that goes on
		"OnQuit",          // the confirmation's OK
		"show");
	}

	[Fact]
	public void FriendshipItemSummon_PaysOneHundredAndAddsTheItemShownInItsPopup()
	{
		int friendship = 0, items = 0;
		Play(output =>
		{
			Assert.Equal(friendship - 100, Data.userinfo.friendshipScore);
			Assert.Equal(items + 1, Data.ITEMS.Count);
			Assert.Contains("SummonItem(Clone)", Screen(output));
		},
		"OpenSummonHero",
		(Action)(() => { friendship = Data.userinfo.friendshipScore; items = Data.ITEMS.Count; }),
		"SummonNormalItemFriend",
		"OnQuit",          // the confirmation's OK
		"show");
	}

	[Fact]
	public void Summon_RefusedWhenShortOrWhenTheInventoryIsFull_ChangesNothing()
	{
		int heroes = 0, items = 0, rareScrolls = 0;
		string shortOfFriendship = null, heroesFull = null, itemsFull = null;
		Play(output =>
		{
			Assert.Contains("Text_SummonHero_Error_Friendship", shortOfFriendship);
			Assert.Contains("Text_SlotInsufficiency_Hero", heroesFull);
			Assert.Contains("Text_SlotInsufficiency_Item", itemsFull);
			Assert.Equal(299, Data.userinfo.friendshipScore);
			Assert.Equal(rareScrolls, Data.userSummonResourceInformation.rare_scroll);
			Assert.Equal(heroes, Data.charInfo.Count);
			Assert.Equal(items, Data.ITEMS.Count);
		},
		"OpenSummonHero",
		(Action)(() => { Data.userinfo.friendshipScore = 299; rareScrolls = Data.userSummonResourceInformation.rare_scroll; }),
		"SummonNormalFriend",
		(Action)(() => { shortOfFriendship = Message(); }),
		"OnQuit",
		(Action)(() => { FillHeroes(); heroes = Data.charInfo.Count; }),
		"SummonRare",
		(Action)(() => { heroesFull = Message(); }),
		"OnRetry",         // Close
		(Action)(() => { FillItems(); items = Data.ITEMS.Count; }),
		"SummonNormalItemFriend",
		(Action)(() => { itemsFull = Message(); }),
		"OnRetry");
	}

	// The user's hero slots (40 with none bought) filled with heroes the local manager makes.
	static void FillHeroes()
	{
		UserDataManagerStandalone local = (UserDataManagerStandalone)Data;
		while (!Data.HasHeroFull) local.CreateHero();
	}

	// The user's item slots (150 with none bought) filled with further entries of an owned item.
	static void FillItems()
	{
		NewItemInformation owned = Data.ITEMS.Values.First();
		for (long id = 900000000; !Data.HasItemFull; id++) Data.ITEMS[id] = owned;
	}

	static string Message()
	{
		MessageBox box = UnityEngine.Object.FindObjectOfType<MessageBox>();
		return box == null ? "" : string.Join(" ", box.GetComponentsInChildren<UILabel>().Select(l => l.text));
	}
}
