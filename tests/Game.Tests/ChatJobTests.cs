using System;
using System.Text.RegularExpressions;
using Xunit;
using static Printed;

// Chat jobs: the lobby session through the host, whose chat server stand-in (HTTP steps and MQTT broker) listens at
// the addresses the settings give; the chat screen sends through ChatManager and shows what the broker hands back.
[Collection("Game")]
public class ChatJobTests
{
	static string Me { get { return UserDataManager.Instance().userinfo.username; } }

	[Fact]
	public void Chat_JoinsAChannelSendsAndReceivesTheMessage()
	{
		Lobby.Play("OpenChat\nclick ChannelInput\ntext 07\nclick ChannelButton\nclick ChatInput\ntext hello from the lobby\nclick SendButton\n" +
			"click OffButton\nshow\nOnQuit", output =>
		{
			string chatUrl = AssetBundleManager.Instance().chatUrl;
			Assert.StartsWith("http://127.0.0.1:", chatUrl);
			Assert.Contains(chatUrl + "auth.php", output);
			Assert.Contains(chatUrl + "join.php", output);
			Assert.Contains(chatUrl + "send_pub.php", output);
			// "07" joins PUB_7; the message comes back from the broker on the channel's topic.
			Assert.Equal("7", ChatManager.Instance().Channel);
			Assert.Contains("[Chat] OnMqttReceived: PUB_7/CHAT", output);
			string screen = Lobby.LastScreen(output);
			Assert.Contains("ChannelLabel  [UILabel: \"Channel 7\"]", screen);
			Assert.Contains("You joined chat channel 7.", screen);
			Assert.Contains("\\n" + Me + ": hello from the lobby", screen);
			Assert.Contains("ChatInput  [UIInput: \"\"]", screen);
			// The preview's off button asks, then keeps the choice in the player's prefs.
			Assert.Contains("Turn off the chat preview?", screen);
			Assert.Equal(1, PlayerPrefsScript.GetInt("ChatToggleActive", 0));
			Assert.False(UnityEngine.Object.FindObjectOfType<ChatScript>().summaryChatActive);
		});
	}

	[Fact]
	public void Chat_WhispersGoToTheNamedPlayer_CheatLinesAreNotSent()
	{
		Lobby.Play("OpenChat\nclick ChatInput\ntext /" + Environment.UserName + " psst\nSendChat\ntext /nobody hi there\nSendChat\n" +
			"text cheat gold 100\nSendChat\ntext CHEAT gold 100\nSendChat\nshow", output =>
		{
			string screen = Lobby.LastScreen(output);
			// A whisper to oneself comes back on the private topic and is echoed as sent.
			Assert.Contains("[Whisper:From] " + Me + ": psst", screen);
			Assert.Contains("[Whisper:To] " + Me + ": psst", screen);
			// A whisper to a player not connected is only echoed.
			Assert.Contains("[Whisper:To] " + Me + ": hi there", screen);
			Assert.DoesNotContain("hi there\\n[Whisper:From]", screen);
			Assert.Equal(1, Count(output, "OnMqttReceived: PRIV/"));
			// Lines starting "cheat " in any case are dropped before any request.
			Assert.DoesNotContain("[CHAT SEND] cheat", output, StringComparison.OrdinalIgnoreCase);
			Assert.Equal(2, Count(output, "send_pub.php"));
			Assert.DoesNotContain("gold 100", screen);
		});
	}

	[Fact]
	public void GuildChat_IsRefusedOutsideAGuild_AndReachesTheGuildsTopicInOne()
	{
		Lobby.Play("OpenChat\nclick GuildChat\nshow\nOnQuit\n" +
			"OpenGuild\nclick CreateGuildForm\ntext Knights\nclick CreateButton\nOnQuit\n" +
			"OpenChat\nclick GuildChat\nclick ChatInput\ntext guild hello\nSendChat\nshow", output =>
		{
			string refused = output.Substring(output.IndexOf("> show", StringComparison.Ordinal));
			refused = refused.Substring(0, refused.IndexOf("> OnQuit", StringComparison.Ordinal));
			Assert.Contains("You are not in a guild.", refused);
			Assert.Contains("NormalChat  [UIToggle: on]", refused);

			long guildId = UserDataManager.Instance().userinfo.guildId;
			Assert.NotEqual(0L, guildId);
			Assert.Contains("[Chat] OnMqttReceived: GUILD/" + guildId + " :", output);
			string screen = Lobby.LastScreen(output);
			Assert.Contains("GuildChat  [UIToggle: on]", screen);
			// The guild tab lists only the guild's lines.
			string label = Regex.Match(screen, "ChatLabel  \\[UILabel: .*").Value;
			Assert.Contains("[Guild] " + Me + ": guild hello", label);
			Assert.DoesNotContain("You joined chat channel", label);
		});
	}
}
