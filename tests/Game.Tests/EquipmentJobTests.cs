using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using CSDataLibrary;
using UnityEngine;
using Xunit;

// Equipment, gems and grinder jobs: the lobby session through the host, with steps that stand for a tap the host
// cannot name (a slot or a gem button among many) run between the typed lines, as the button's own onClick would.
[Collection("Game")]
public class EquipmentJobTests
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

	static void Play(Action<string> check, params object[] steps)
	{
		string device = Path.Combine(Path.GetTempPath(), "EquipmentJobTests-" + Guid.NewGuid().ToString("N"));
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

	static void Click(GameObject button)
	{
		EventDelegate.Execute(button.GetComponent<UIButton>().onClick);
	}

	static WorldMapScript WorldMap() { return UnityEngine.Object.FindObjectOfType<WorldMapScript>(); }

	static int[] Gems(GEM_TYPE type) { return (int[])UserDataManager.Instance().userGemInfo.GetGemInformation(type).count.Clone(); }

	static GameObject GemButton(string colour, int grade)
	{
		return UnityEngine.Object.FindObjectOfType<GemRefineryScript>().transform.Find("Slots/" + colour + "/Grade" + grade).gameObject;
	}

	// The shop sub-menu's craft button (SubmenuScript.OnCraft) calls OpenCraft(Lobby).
	static readonly Action OpenCraft = () => WorldMap().OpenCraft(CraftScript.BackTo.Lobby);

	[Fact]
	public void RefineGem_TurnsTenRedGemsIntoOneOfTheNextGrade()
	{
		int[] before = null;
		long gold = 0;
		Play(output =>
		{
			int[] after = Gems(GEM_TYPE.RED_GEM);
			Assert.Equal(before[0] - 10, after[0]);
			Assert.Equal(before[1] + 1, after[1]);
			Assert.Equal(gold - Constants.REFINE_GRADE_COSTS[0], UserDataManager.Instance().userinfo.gold);
			string screen = Lobby.LastScreen(output);
			Assert.Contains("Amount1  [UILabel: \"" + after[0] + "\"]", screen);
			Assert.Contains("Amount  [UILabel: \"" + after[1] + "(+1)\"]", screen);
			Assert.Contains("goldLabel  [UILabel: \"" + UserDataManager.Instance().userinfo.gold.ToString("N0") + "\"]", screen);
		},
		OpenCraft,
		(Action)(() => { before = Gems(GEM_TYPE.RED_GEM); gold = UserDataManager.Instance().userinfo.gold; Click(GemButton("Red", 1)); }),
		"OnRefineGem",
		"show");
	}

	// Rainbow gems take ten top-grade gems of each colour and 100,000 gold; the last grade cannot be refined and a
	// colour short of ten top-grade gems stops the rainbow recipe, both with a message and no change.
	[Fact]
	public void RefineRainbowGem_AndTheRefusals()
	{
		int[] red = null, rainbow = null;
		long gold = 0;
		Play(output =>
		{
			Assert.Equal(red[2] - 10, Gems(GEM_TYPE.RED_GEM)[2]);
			Assert.Equal(rainbow[0] + 1, Gems(GEM_TYPE.RAINBOW_GEM)[0]);
			Assert.Equal(gold - 100000, UserDataManager.Instance().userinfo.gold);
			Assert.Contains("Text_RefineLastGrade", output);
			Assert.Contains("Text_RefineNotEnoughGem", Lobby.LastScreen(output));
			Assert.Equal(5, Gems(GEM_TYPE.GRAY_GEM)[2]);
			Assert.Equal(rainbow[0] + 1, Gems(GEM_TYPE.RAINBOW_GEM)[0]);
			Assert.Equal(gold - 100000, UserDataManager.Instance().userinfo.gold);
		},
		OpenCraft,
		(Action)(() => { red = Gems(GEM_TYPE.RED_GEM); rainbow = Gems(GEM_TYPE.RAINBOW_GEM); gold = UserDataManager.Instance().userinfo.gold; Click(GemButton("Red", 3)); }),
		"OnRefineGem",
		(Action)(() => { Assert.Equal(red, Gems(GEM_TYPE.RED_GEM)); Assert.Equal(gold, UserDataManager.Instance().userinfo.gold); }),
		"OnQuit",
		(Action)(() => Click(GemButton("Rainbow", 1))),
		"OnRefineGem",
		(Action)(() => { UserDataManager.Instance().userGemInfo.GetGemInformation(GEM_TYPE.GRAY_GEM).count[2] = 5; }),
		"OnRefineGem",
		"show");
	}

	// The inventory's hero preview turns the world map's preview camera to the model's skinned meshes every frame; the
	// host's world scene gives that object no Camera and the shipped hero models have no skinned mesh yet, so the
	// session adds both (the preview is not part of these jobs).
	static readonly Action PreviewCamera = () =>
	{
		GameObject cam = WorldMap().GetPreviewCamForInv();
		if (cam.GetComponent<Camera>() == null) cam.AddComponent<Camera>();
	};

	static void PreviewModels()
	{
		foreach (PlayerController model in UnityEngine.Object.FindObjectsOfType<PlayerController>())
			if (model.GetComponentInChildren<SkinnedMeshRenderer>() == null) model.gameObject.AddComponent<SkinnedMeshRenderer>();
	}

	static HeroEquipmentScript Equipment() { return UnityEngine.Object.FindObjectOfType<HeroEquipmentScript>(); }

	static Dictionary<long, NewItemInformation> Items() { return UserDataManager.Instance().ITEMS; }

	// A tap on an item of the equipment screen's inventory list.
	static Action TapItem(Func<NewItemInformation> pick)
	{
		return () => { HeroEquipmentScript equipment = Equipment(); equipment.OnItem(equipment.itemInventory.GetSelectedItemSlot(pick().id)); };
	}

	static NewItemInformation FirstSword() { return Items().Values.First(i => i.itemType == ITEM_TYPE.SWORD && i.equip_char_id == 0); }

	// The hero shown on the equipment screen (the inventory's selected hero).
	static CharacterInformation Hero() { return UserDataManager.Instance().charInfo[UnityEngine.Object.FindObjectOfType<WorldInventoryScript>().SelectedCharacterID]; }

	[Fact]
	public void EquipItem_PutsTheSwordOnTheHeroAndShowsItInItsSlot()
	{
		NewItemInformation sword = null;
		Play(output =>
		{
			CharacterInformation hero = Hero();
			Assert.Equal(sword.id, hero.itemSlot0);
			Assert.Equal(hero.id, sword.equip_char_id);
			Assert.Null(Equipment().itemInventory.GetSelectedItemSlot(sword.id));
			Assert.Contains("Slot0", Lobby.LastScreen(output));
			Assert.Contains("displayName  [UILabel: \"" + Equipment().equipSlots[0].displayName.text + "\"]", Lobby.LastScreen(output));
			Assert.Contains("Amount  [UILabel: \"39 / ", Lobby.LastScreen(output));
		},
		PreviewCamera,
		"OpenItemInventory",
		(Action)(() => { PreviewModels(); sword = FirstSword(); TapItem(() => sword)(); }),
		"OnEquip",
		"show");
	}

	// Unequipping pays the level table's lift gold and returns the item to the list; a lock is kept by the item and
	// the lock mark shows on its slot.
	[Fact]
	public void UnequipAndLockItem()
	{
		NewItemInformation sword = null;
		long gold = 0;
		Play(output =>
		{
			Assert.Equal(0, Hero().itemSlot0);
			Assert.Equal(0, sword.equip_char_id);
			Assert.Equal(gold - sword.UNEQUIP_PRICE, UserDataManager.Instance().userinfo.gold);
			Assert.True(sword.is_lock);
			Assert.True(Equipment().itemInventory.GetSelectedItemSlot(sword.id).itemLock.activeSelf);
		},
		PreviewCamera,
		"OpenItemInventory",
		(Action)(() => { PreviewModels(); sword = FirstSword(); TapItem(() => sword)(); }),
		"OnEquip",
		(Action)(() => { gold = UserDataManager.Instance().userinfo.gold; Equipment().OnEquipSlot(Equipment().equipSlots[0]); }),
		TapItem(() => sword),
		"OnLock",
		"show");
	}

	[Fact]
	public void SellItems_PaysTheirPriceAfterTheWarning()
	{
		NewItemInformation[] sold = null;
		long gold = 0;
		Play(output =>
		{
			Assert.Equal(gold + sold.Sum(i => i.SELL_PRICE), UserDataManager.Instance().userinfo.gold);
			Assert.All(sold, i => Assert.False(Items().ContainsKey(i.id)));
			Assert.Contains("(PressOK on SaleWarning)", output);
			Assert.Contains("Amount  [UILabel: \"38 / ", Lobby.LastScreen(output));
		},
		PreviewCamera,
		"OpenItemInventory",
		"OnSellMode",
		(Action)(() =>
		{
			PreviewModels();
			gold = UserDataManager.Instance().userinfo.gold;
			sold = Items().Values.Where(i => i.equip_char_id == 0).Take(2).ToArray();
			foreach (NewItemInformation item in sold) TapItem(() => item)();
		}),
		"SellConfirm",
		"PressOK",
		"show");
	}

	// The batch sale takes the unlocked, unequipped items of the chosen stars and grades (six-star items of level 2 or
	// more excepted); a locked and an equipped item of that kind stay.
	[Fact]
	public void BatchSell_LeavesLockedAndEquippedItems()
	{
		NewItemInformation locked = null, equipped = null;
		List<NewItemInformation> kind = null;
		long gold = 0;
		Play(output =>
		{
			Assert.True(Items().ContainsKey(locked.id));
			Assert.True(Items().ContainsKey(equipped.id));
			List<NewItemInformation> sold = kind.Where(i => i != locked && i != equipped).ToList();
			Assert.NotEmpty(sold);
			Assert.All(sold, i => Assert.False(Items().ContainsKey(i.id)));
			Assert.Equal(gold + sold.Sum(i => i.SELL_PRICE), UserDataManager.Instance().userinfo.gold);
		},
		PreviewCamera,
		"OpenItemInventory",
		(Action)(() =>
		{
			PreviewModels();
			kind = Items().Values.Where(i => i.star_rate == 6 && i.level < 2 && i.grade == ITEM_GRADE.LEGEND).ToList();
			locked = kind[0];
			equipped = kind[1];
			TapItem(() => locked)();
		}),
		"OnLock",
		TapItem(() => equipped),
		"OnEquip",
		"OnBatchSell",
		(Action)(() =>
		{
			HeroEquipmentBatchSellScript batch = Equipment().batchSellScript;
			gold = UserDataManager.Instance().userinfo.gold;
			batch.starToggles[5].value = true;
			batch.gradeToggles[4].value = true;
		}),
		"OnSell",
		"PressOK",
		"show");
	}
}
