using System;
using System.IO;
using System.Runtime.CompilerServices;
using UnityEngine;
using Xunit;

// The start as a player types it into the host: the title's guest start, the guest question, the lobby.
[Collection("Game")]
public class HostStartTests
{
	const string Input =
		"OnQuit\n" +            // the download notice's OK
		"OnPushGuestStart\n" +
		"OnQuit\n" +            // the guest question's OK
		"OnRetry\n" +           // the dev-mode tutorial question's cancel (no tutorial)
		"show\n" +
		"quit\n";

	static string DataFolder([CallerFilePath] string thisFile = "")
	{
		return Path.GetFullPath(Path.Combine(Path.GetDirectoryName(thisFile), "..", "..", "data"));
	}

	[Fact]
	public void GuestWithANicknameReachesTheLobby()
	{
		// A fresh launch on a fresh device: no objects left by other tests, empty storage and preferences.
		string device = Path.Combine(Path.GetTempPath(), "HostStartTests-" + Guid.NewGuid().ToString("N"));
		PlayerLoop.Clear();
		Resources.DataRoot = DataFolder();
		Application.persistentDataPath = device;
		PlayerPrefs.Reload();
		StringWriter output = new StringWriter();
		GameHost.Run(new StringReader(Input), output);
		try
		{
			AssertLobby(output.ToString());
		}
		finally
		{
			// The lobby's objects and coroutines end with the test.
			PlayerLoop.Clear();
			Directory.Delete(device, true);
		}
	}

	static void AssertLobby(string log)
	{
		Assert.Contains("GDT::InitializeAllAsync Done", log);
		Assert.Equal("WorldMap", Application.loadedLevelName);
		UserDataManager manager = UserDataManager.Instance();
		UserInfo user = manager.userinfo;
		// The local manager names the user after the machine's user, so no nickname is asked.
		Assert.Equal(Environment.UserName, user.username);
		Assert.True(user.GuestMode);
		Assert.Equal(11, user.level);
		Assert.Equal(10000000, user.gold);
		Assert.Equal(10000000, user.cash);
		// The lobby's InitializeUserData (GetDungeonOpenInfo, GetHotTimeEvents) and InitializeDungeons (GetWorldInfo) ran.
		Assert.True(manager.dungeonCloseTimes.ContainsKey(WORLD_TYPE.ADVENT));
		Assert.NotEmpty(manager.hotTimeInfos);
		Assert.Contains("DUNGEON_1_EASY", manager.worldInfos.Keys);

		string screen = log.Substring(log.LastIndexOf("> show", StringComparison.Ordinal));
		Assert.Contains("nameLabel  [UILabel: \"" + Environment.UserName + "\"]", screen);
		Assert.Contains("levelLabel  [UILabel: \"Lv.11\"]", screen);
		Assert.Contains("goldLabel  [UILabel: \"10,000,000\"]", screen);
		Assert.Contains("crystalLabel  [UILabel: \"10,000,000\"]", screen);
	}
}
