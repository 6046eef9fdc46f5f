using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using UnityEngine;
using Xunit;
using static Printed;

// The title, account and lobby jobs as a player types them into the host. A step is a host line, or an action run
// between two lines where the player would tap something the host cannot name (a toggle, a slot, a typed test ID).
[Collection("Game")]
public class TitleLobbyJobTests
{
	// The steps from the title on; a blank line after an action lets the game run until it waits again.
	sealed class Steps : TextReader
	{
		readonly Queue<object> m_Steps;
		public Steps(IEnumerable<object> steps) { m_Steps = new Queue<object>(steps); }
		public override string ReadLine()
		{
			if (m_Steps.Count == 0) return null;
			object step = m_Steps.Dequeue();
			if (!(step is Action)) return (string)step;
			((Action)step)();
			return "";
		}
	}

	/// <summary>A fresh launch on a fresh device, the steps from the title on, then the check while the session is up.</summary>
	static void Play(IEnumerable<object> steps, Action<string> check)
	{
		string device = Path.Combine(Path.GetTempPath(), "TitleLobbyJobTests-" + Guid.NewGuid().ToString("N"));
		PlayerLoop.Clear();
		Resources.DataRoot = GameStart.DataFolder();
		Application.persistentDataPath = device;
		PlayerPrefs.Reload();
		Application.OpenedUrls.Clear();
		// A fresh process: the local manager numbers its heroes from 1 again (the start's leader is hero 1).
		typeof(UserDataManagerStandalone).GetField("heroIDGenerator", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, 0L);
		// Nor has it seen the web notice page yet.
		typeof(WorldMapScript).GetField("bOpendNotice", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, false);
		StringWriter output = new StringWriter();
		try
		{
			GameHost.Run(new Steps(steps.Concat(new object[] { "quit" })), output);
			check(output.ToString());
		}
		finally
		{
			PlayerLoop.Clear();
			// The engine keeps a quit request for the process; the next launch starts without one.
			typeof(Application).GetProperty("QuitRequested").GetSetMethod(true).Invoke(null, new object[] { false });
			if (Directory.Exists(device)) Directory.Delete(device, true);
		}
	}

	/// <summary>The start to the lobby, then the steps (Lobby.Play: a show follows each action).</summary>
	static void PlayInLobby(object[] steps, Action<string> check)
	{
		Lobby.Play(check, steps);
	}

	static T Find<T>() where T : Component
	{
		return UnityEngine.Object.FindObjectOfType<T>();
	}

	// The title: the terms and privacy links, then the two terms toggles (the terms close once both are on); the
	// nickname box refuses its own placeholder text (the box shows for a nameless first login; the local manager names
	// the user after the machine's account, so it is opened here as the title opens it).
	[Fact]
	public void TitleTermsLinksTogglesAndNicknamePlaceholder()
	{
		Play(new object[]
		{
			"OnQuit",               // the download notice's OK
			"show",
			"click TermLink",
			"click PrivacyLink",
			"click Term1",
			"show",
			"click Term2",
			"show",
			(Action)delegate { Find<TitleScript>().nicknameBox.SetActive(true); },
			"text Enter a nickname.",
			"OnNickname",
			"show",
		}, output =>
		{
			Assert.Equal(new[]
			{
				"https://cs.studio.example/policy/terms?companyCd=PUBLISHER&langCd=ko",
				"https://cs.studio.example/policy/privacy?companyCd=PUBLISHER&langCd=ko",
			}, Application.OpenedUrls);
			Assert.Contains("Term1  [UIToggle: off]", Between(output, "> show", "> click TermLink"));
			string afterOne = Between(output, "> click Term1", "> click Term2");
			Assert.Contains("Term1  [UIToggle: on]", afterOne);
			Assert.Contains("Term2  [UIToggle: off]", afterOne);
			Assert.False(Find<TitleScript>().TermObj.activeSelf);
			Assert.Equal(1, PlayerPrefsScript.GetInt("TERM_AGREE", 0));
			Assert.DoesNotContain("Terms", Between(output, "> click Term2", "> text"));

			string nickname = Lobby.LastScreen(output);
			Assert.Contains("Message  [UILabel: \"Nickname\"]", nickname);
			Assert.True(Find<TitleScript>().nicknameBox.activeSelf);
			Assert.Null(UserDataManager.Instance().userinfo);
		});
	}

	// The test-ID start: an ID of four characters is refused, one of five logs in as a guest.
	[Fact]
	public void TestIdStartNeedsFiveCharacters()
	{
		bool loggedAfterShortId = true;
		Play(new object[]
		{
			"OnQuit",
			"OnTestIDButton",
			"text abcd",
			"click TestIDOkButton",
			"show",
			"OnQuit",               // the refusal's OK
			(Action)delegate { loggedAfterShortId = UserDataManager.Instance().userinfo != null; },
			"text abcde",
			"click TestIDOkButton",
			"OnQuit",               // the guest question's OK
			"show",
		}, output =>
		{
			Assert.Contains("[UILabel: \"Test id length is greater 4.(minumum 5.)\"]", Between(output, "> show", "> OnQuit"));
			Assert.False(loggedAfterShortId);
			Assert.Contains("bLogged True", output);
			Assert.True(UserDataManager.Instance().userinfo.GuestMode);
			Assert.Equal("WorldMap", Application.loadedLevelName);
		});
	}

	// Unregister at the title: the cancel keeps everything, the confirm deletes the account and the saved data and quits.
	[Fact]
	public void UnregisterAsksThenDeletesTheAccountAndQuits()
	{
		bool quitAfterCancel = true;
		Play(new object[]
		{
			"OnQuit",
			(Action)delegate { PlayerPrefsScript.SetInt("TERM_AGREE", 1); },
			"OnUnRegister",
			"OnQuit",               // Cancel
			(Action)delegate { quitAfterCancel = Application.QuitRequested || PlayerPrefsScript.GetInt("TERM_AGREE", 0) != 1; },
			"OnUnRegister",
			"OnRetry",              // Unregister
		}, output =>
		{
			Assert.False(quitAfterCancel);
			Assert.True(Application.QuitRequested);
			Assert.Equal(0, PlayerPrefsScript.GetInt("TERM_AGREE", 0));
			Assert.Empty(UserDataManager.Instance().charInfo);
			Assert.Equal(new UserInfo().username, UserDataManager.Instance().userinfo.username);
		});
	}

	// The local manager's answers the title and the lobby wait for: the version check answers both ways, the notice
	// request answers a list (no notices are shipped).
	[Fact]
	public void VersionCheckAndNoticeAnswers()
	{
		GameStart.EnsureTables();
		Assert.True(GameStart.Login());
		HashSet<bool> answers = new HashSet<bool>();
		for (int seed = 0; seed < 20 && answers.Count < 2; seed++)
		{
			UnityEngine.Random.seed = seed;
			Assert.True(GameStart.Run(UserDataManager.Instance().CheckVersion(b => answers.Add(b))));
		}
		Assert.Equal(2, answers.Count);

		List<NoticeInformation> notices = null;
		Assert.True(GameStart.Run(UserDataManager.Instance().RequestNotice(r => notices = r)));
		Assert.NotNull(notices);
		Assert.Empty(notices);
	}

	const string Boards = "OnClose\nOnClose\nOnClose\n";   // the beginner board, the daily board, the character package

	// The lobby's my-info panel shows the user's name, hero count and leader; its leader button lists the heroes, and the
	// hero tapped (the second, Joker) becomes the leader on the list's change button.
	[Fact]
	public void MyInfoPanelChangesTheLeaderHero()
	{
		Lobby.Play(Boards + "OpenMyInfoPopup\nshow\nclick ChangeLeaderButton\nclick HeroSlot(Clone) #2\nclick ChangeButton\nshow\nOnQuit\nshow", output =>
		{
			UserDataManager manager = UserDataManager.Instance();
			string first = Lobby.Screen(output, 3);
			Assert.Contains("nickName  [UILabel: \"" + manager.userinfo.username + "\"]", first);
			Assert.Contains("heroAmount  [UILabel: \"" + manager.charInfo.Count + "/" + manager.userinfo.HERO_SLOTS + "\"]", first);
			Assert.Contains("displayName  [UILabel: \"Wicula\"]", first);
			Assert.Contains("Message  [UILabel: \"" + Localization.Get("Text_MyInfo_ChangeLeader_Success") + "\"]", Lobby.Screen(output, 2));

			Assert.Equal(90102, manager.charInfo[manager.userinfo.leaderHeroID].vnum);
			string last = Lobby.LastScreen(output);
			Assert.Contains("displayName  [UILabel: \"Joker\"]", last);
			Assert.DoesNotContain("HeroInventory", last);
		});
	}

	// The header's stamina refill opens the shop's item page; the key pack pays 60 crystals for 100 stamina.
	[Fact]
	public void StaminaRefillFromTheHeaderPaysCrystals()
	{
		Lobby.Play(Boards + "OnRechargeKey\nshow\nclick BuyButton #2\nclick OkButton\nshow\nOnQuit", output =>
		{
			UserInfo user = UserDataManager.Instance().userinfo;
			string page = Lobby.Screen(output, 2);
			Assert.Contains("Item  [UIToggle: on]", page);
			Assert.Contains("Name  [UILabel: \"100 Keys\"]", page);
			string bought = Lobby.LastScreen(output);
			Assert.Contains("Message  [UILabel: \"" + Localization.Get("Text_CrystalShop_BuySuccess") + "\"]", bought);
			Assert.Contains("crystalLabel  [UILabel: \"9,999,940\"]", bought);
			Assert.Equal(user.maxKey + 100, user.dungeonCost);
			Assert.Equal(10000000 - 60, user.cash);
		});
	}

	// The my-info panel's nickname button leads to the shop's nickname product: a name longer than eight letters is
	// refused and changes nothing; a good one, confirmed, becomes the user's name.
	[Fact]
	public void MyInfoPanelBuysANicknameChange()
	{
		Lobby.Play(Boards +
			"OpenMyInfoPopup\nclick NicknameButton\nclick BuyButton #5\nclick OkButton\ntext Bobbobbobbob\nclick NameOkButton\nshow\nOnQuit\n" +
			"click OkButton\ntext Bob\nclick NameOkButton\nshow\nOnQuit\nshow\nOnQuit\nshow", output =>
		{
			string refused = Lobby.Screen(output, 4);
			Assert.Contains("Title  [UILabel: \"" + Localization.Get("Text_ShopProduct_P9_Name") + "\"]", refused);
			Assert.Contains("Message  [UILabel: \"" + Localization.Get("Text_NickName_Error") + "\"]", refused);
			Assert.Contains("nameLabel  [UILabel: \"" + Environment.UserName + "\"]", refused);
			Assert.Contains("Message  [UILabel: \"" + Localization.Format("Text_NickName_Change", "Bob") + "\"]", Lobby.Screen(output, 3));
			Assert.Contains("Message  [UILabel: \"" + Localization.Get("Text_NickName_Success") + "\"]", Lobby.Screen(output, 2));
			Assert.Equal("Bob", UserDataManager.Instance().userinfo.username);
			Assert.Contains("nameLabel  [UILabel: \"Bob\"]", Lobby.LastScreen(output));
		});
	}

	// Visiting a member of a listed guild (the guild's detail, the member's visit button) shows that player in the header;
	// the return button brings the user's own back: the same heroes, party, items and runes, and my info opens on them.
	[Fact]
	public void VisitAGuildMembersTownAndBack()
	{
		Dictionary<long, string> heroes = null;
		long[] party = null, items = null, runes = null;
		PlayInLobby(new object[]
		{
			(Action)delegate
			{
				UserDataManager data = UserDataManager.Instance();
				heroes = data.charInfo.ToDictionary(h => h.Key, h => Localization.Get(h.Value.proto.NAME) + " " + h.Value.level);
				party = data.GetParty(PARTY_TYPE.DUNGEON).GetPartySlotArr();
				items = data.newItemInfo.Keys.ToArray();
				runes = data.runeInfo.Keys.ToArray();
			},
			"OpenGuild",
			"click Detail",
			"click Visit",
			"show",
			"click ReturnMyWorldBtn",
			"OpenMyInfoPopup",
			"show",
		}, output =>
		{
			UserDataManager data = UserDataManager.Instance();
			string visit = Lobby.Screen(output, 2);
			Assert.Contains(Label("nameLabel", "Friend"), visit);
			Assert.Contains(Label("levelLabel", "Lv.30"), visit);
			Assert.Contains("ReturnMyWorldBtn  [UIButton: enabled]", visit);

			Assert.False(WorldMapScript.bVisitOtherUserMode);
			Assert.Equal(heroes, data.charInfo.ToDictionary(h => h.Key, h => Localization.Get(h.Value.proto.NAME) + " " + h.Value.level));
			Assert.Equal(party, data.GetParty(PARTY_TYPE.DUNGEON).GetPartySlotArr());
			Assert.Equal(items, data.newItemInfo.Keys.ToArray());
			Assert.Equal(runes, data.runeInfo.Keys.ToArray());
			string back = Lobby.LastScreen(output);
			Assert.DoesNotContain("ReturnMyWorldBtn", back);
			Assert.Contains(Label("nameLabel", data.userinfo.username), back);
			Assert.Contains(Label("displayName", "Wicula"), Part(back, "MyInfoPanel"));
			Assert.Contains(Label("heroAmount", heroes.Count + "/" + data.userinfo.HERO_SLOTS), back);
		});
	}

	// The lobby header recovers stamina over time: two charge periods past give two points back, and its keys show it.
	// The hot-time and buff buttons open their panels on what the local manager answers: its hot times (of a day in 2016)
	// and the user's buffs (none) are not on, so neither lists a bonus nor shows a count on its button.
	[Fact]
	public void LobbyRecoversStaminaOverTime_TheHotTimeAndBuffButtonsOpenTheirPanels()
	{
		int max = 0;
		PlayInLobby(new object[]
		{
			(Action)delegate
			{
				UserDataManager manager = UserDataManager.Instance();
				UserInfo user = manager.userinfo;
				max = user.maxKey;
				user.dungeonCost = max - 3;
				// A point comes back every six minutes (UserDataManager.DUNGEON_COST_CHARGE_MINUTES).
				user.dungeonUpdateTS = manager.Now.AddMinutes(-13);
			},
			"show",
			"click HotTime",
			"show",
			"click Close",
			"click BuffTime",
			"show",
		}, output =>
		{
			Assert.Equal(max - 1, UserDataManager.Instance().userinfo.dungeonCost);
			Assert.Contains(Label("dungeonCostLabel", (max - 1) + "/" + max), Lobby.Screen(output, 3));
			string hotTime = Part(Lobby.Screen(output, 2), "hottimeBuffApply");
			Assert.Contains("HottimeTitle", hotTime);
			Assert.DoesNotContain("HotTimeSlot", hotTime);
			string buffs = Part(Lobby.LastScreen(output), "hottimeBuffApply");
			Assert.Contains("BuffTitle", buffs);
			Assert.DoesNotContain("HottimeTitle", buffs);
			Assert.DoesNotContain("BuffSlot", buffs);
			Assert.DoesNotContain("InfoLabel", Lobby.LastScreen(output));
		});
	}

	// The header's honour refill opens the shop's honour page; the skill monster costs 2000 honour, so with the 999 the
	// user has it is refused and nothing changes.
	[Fact]
	public void HonourRefillFromTheHeaderIsRefusedForWantOfHonour()
	{
		Lobby.Play(Boards + "OnRechargeHornor\nshow\nclick BuyButton\nclick OkButton\nshow", output =>
		{
			string page = Lobby.Screen(output, 2);
			Assert.Contains("Honor  [UIToggle: on]", page);
			Assert.Contains("HonorPrice  [UILabel: \"2000\"]", page);
			string refused = Lobby.LastScreen(output);
			Assert.Contains("Message  [UILabel: \"" + Localization.Get("Text_CrystalShop_NotEnoughHonor") + "\"]", refused);
			Assert.Contains("honorLabel  [UILabel: \"999\"]", refused);
			Assert.Equal(999, UserDataManager.Instance().userinfo.honor);
			Assert.False(UserDataManager.Instance().limitedGoodsInformation.ContainsKey(CProductData.PRODUCT_TYPE.SKILLMON_HONOR_1));
		});
	}

	// The web notice page opens on the first lobby entry of a launch (the notice list is empty), before the attendance;
	// once closed it stays closed on its own, and the lobby's notice button opens it again.
	[Fact]
	public void LobbyOpensTheWebNoticeOnceAndOnRequest()
	{
		Play(new object[]
		{
			"OnQuit",               // the download notice's OK
			"OnPushGuestStart",
			"OnQuit",               // the guest question's OK
			"OnRetry",              // no tutorial (the question is asked once a launch)
			"show",
			"click CloseButton",
			"show",
			"OpenNotice",
			"show",
			"click CloseButton",
			"show",
		}, output =>
		{
			string url = "[OpenWebView] " + UserDataManager.Instance().NOTICE_URL + ",";
			Assert.Equal("[OpenWebView] http://127.0.0.1:18330/notice/,", url);
			string login = Between(output, "> show", "> click CloseButton");
			Assert.Contains(url, output.Substring(0, output.IndexOf("> show", StringComparison.Ordinal)));
			Assert.Contains("TitleLabel  [UILabel: \"" + Localization.Get("Text_Option_Notice") + "\"]", login);
			Assert.DoesNotContain("AttendancePanel", login);

			string closed = Between(output, "> click CloseButton", "> OpenNotice");
			Assert.DoesNotContain("WebViewCamera", closed);
			Assert.Contains("NewbieAttendancePanel", closed);

			string again = Between(output, "> OpenNotice", "> click CloseButton");
			Assert.Contains(url, again);
			Assert.Contains("WebViewCamera", again);
			Assert.DoesNotContain("WebViewCamera", Lobby.LastScreen(output));
		});
	}

	// The options' web pages: the notice board, coupon, customer-support and cafe pages open the web view with the
	// addresses the settings give (this machine) and their titles; closing one brings the options back.
	[Fact]
	public void OptionsOpenTheirWebPages()
	{
		PlayInLobby(new object[]
		{
			"OpenOptionMenu",
			"OnNoticeUrl",
			"show",
			"click CloseButton",
			"OnCoupon",
			"show",
			"click CloseButton",
			"OnCSUrl",
			"show",
			"click CloseButton",
			"OnCafe",
			"show",
			"click CloseButton",
			"show",
		}, output =>
		{
			UserInfo user = UserDataManager.Instance().userinfo;
			string[] pages = { "> OnNoticeUrl", "> OnCoupon", "> OnCSUrl", "> OnCafe" };
			string[] urls =
			{
				"http://127.0.0.1:18330/notice/",
				"http://127.0.0.1:18330/coupon?platform=ANDROID&nfguid=" + user.nfguid,
				"http://127.0.0.1:18330/cs/inquiry?platform=ANDROID&version=" + GameVersion.MakeString() + "&kId=" + user.kId,
				"http://127.0.0.1:18330/cafe/",
			};
			string[] titles = { "Text_WebView_NoticeBoard", "Text_WebView_Coupon", "Text_WebView_CS", "Text_WebView_Cafe" };
			for (int i = 0; i < pages.Length; i++)
			{
				string page = Between(output, pages[i], "> click CloseButton");
				Assert.Contains("[OpenWebView] " + urls[i] + ",", page);
				Assert.Contains("[WebViewObject stand-in] LoadURL " + urls[i], page);
				Assert.Contains("TitleLabel  [UILabel: \"" + Localization.Get(titles[i]) + "\"]", page);
				Assert.Contains("OptionPanel", page);
			}
			string last = Lobby.LastScreen(output);
			Assert.Contains("OptionPanel", last);
			Assert.DoesNotContain("WebViewCamera", last);
		});
	}

	// A level gained shows the level-up popup with the table's keys and reward; from level 41 on, closing it shows the
	// level rewards list (levels 41 to 50 on its first page).
	[Fact]
	public void LevelUpShowsThePopupAndTheLevelRewards()
	{
		PlayInLobby(new object[]
		{
			(Action)delegate
			{
				UserDataManager.Instance().userinfo.level = 41;
				UserDataManager.Instance().ShowUserLevelUpResult();
			},
			"show",
			"OnClose",
			"show",
			"OnClose",
			"show",
		}, output =>
		{
			CUserExpData prev = GameDataTable.Instance().GetUserExpData(11);
			CUserExpData next = GameDataTable.Instance().GetUserExpData(41);
			string popup = Between(output, "> show", "> OnClose");
			Assert.Contains("prevLevel  [UILabel: \"Lv.40\"]", popup);
			Assert.Contains("newLevel  [UILabel: \"Lv.41\"]", popup);
			Assert.Contains("prevKey  [UILabel: \"" + prev.MaxKeyValue + "\"]", popup);
			Assert.Contains("newKey  [UILabel: \"" + next.MaxKeyValue + "\"]", popup);
			Assert.Contains("rewardAmount  [UILabel: \"+" + next.reward_0_value_0 + "\"]", popup);
			Assert.True(UserDataManager.Instance().bLevelUpState);

			string rewards = Between(output.Substring(output.IndexOf("> OnClose", StringComparison.Ordinal)), "> show", "> OnClose");
			Assert.DoesNotContain("LevelUpPanel", rewards);
			for (int level = 41; level <= 50; level++)
				Assert.Contains("Level  [UILabel: \"Lv. " + level + "\"]", rewards);
			Assert.Contains("Title  [UILabel: \"410 Crystals\"]", rewards);
			Assert.DoesNotContain("LevelUpRewardPanel", Lobby.LastScreen(output));
		});
	}
}
