using System;
using System.Linq;
using System.Text.RegularExpressions;
using Xunit;

// The host's input as a player types it: a handler that throws is logged and the game goes on; a tap reaches the N-th of
// several objects of one name.
[Collection("Game")]
public class HostInputTests
{
	[Fact]
	public void AHandlersExceptionIsLoggedAndTheNextLineIsPlayed()
	{
		// OnOpenItemInventory takes the menu's toggle: typed, it gets none and throws.
		Lobby.Play("OnOpenItemInventory\nOpenItemInventory\nshow", output =>
		{
			string thrown = output.Substring(output.IndexOf("> OnOpenItemInventory\n", StringComparison.Ordinal));
			thrown = thrown.Substring(0, thrown.IndexOf("> OpenItemInventory", StringComparison.Ordinal));
			Assert.Contains("[Exception] NullReferenceException", thrown);
			Assert.Contains("WorldMapScript.OnOpenItemInventory", thrown);
			Assert.Contains("    NewInventory\n", Lobby.LastScreen(output));
		});
	}

	[Fact]
	public void ClickWithANumberTapsThatOneOfTheObjectsOfTheName()
	{
		Lobby.Play("OpenFriends\nshow\nclick HeartButton #3\nclick HeartButton #99\nshow", output =>
		{
			string[] names = Regex.Matches(Lobby.Screen(output, 2), "nameLabel  \\[UILabel: \"(DefaultFriend\\d+)\"\\]").Cast<Match>().Select(m => m.Groups[1].Value).ToArray();
			UserDataManager data = UserDataManager.Instance();
			FriendInformation[] sent = data.friendInfos.Values.Where(f => f.nextFriendshipSendableDate > data.Now).ToArray();
			Assert.Single(sent);
			Assert.Equal(names[2], sent[0].name);
			Assert.Matches("Only [0-9]+ objects on screen are named HeartButton", output);
		});
	}
}
