// Stand-in for the game's chat server: its three HTTP steps (auth.php, join.php, send_pub.php under the settings'
// ChatServerURL) on an HttpListener, and its MQTT broker (MQTTnet's server) on the settings' ChatBrokerPort, both on
// this machine (data/Resources/server.json); and the dev bug reporter's address (the settings' BugReporter), which logs
// the report's summary and description and answers "true", as the game expects of a report taken.
//   auth.php      (gameId, nid, nidToken, nickname)  -> { isSuccess, data: { serverIp: "localhost", serverPort, publicChannel: "PUB_1" } }
//   join.php      (channelId, nid, nidToken, gameId)  -> { isSuccess, data: { publicChannel: channelId } }
//   send_pub.php  (ch, msg, nidToken[, nick])        -> publishes "nick: msg" (or msg alone) to the topic ch; answers
//                 once every client subscribed to ch has taken the message (or after a few seconds)
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using MQTTnet;
using MQTTnet.Protocol;
using MQTTnet.Server;
using UnityEngine;

public static class ChatServer
{
	const string FirstChannel = "PUB_1";
	const int DeliverySeconds = 5;

	static bool s_Started;
	static MqttServer s_Broker;
	static HttpListener s_Listener;
	static int s_BrokerPort;
	// Exact topic -> the sessions subscribed to it (the game subscribes to plain topics, no wildcards). A session is
	// known by its items dictionary: a client connecting again under the same id gets a new one.
	static readonly Dictionary<string, HashSet<object>> s_Subscribers = new Dictionary<string, HashSet<object>>();
	static readonly object s_Lock = new object();
	static string s_PendingTopic;
	static HashSet<object> s_PendingSessions;
	static readonly SemaphoreSlim s_SendOne = new SemaphoreSlim(1, 1);

	sealed class Settings
	{
		public string ChatServerURL;
		public int ChatBrokerPort;
		public string BugReporter;
	}

	static string s_BugReportPath;

	/// <summary>Starts the broker and the HTTP steps at the addresses the settings give, once per process (a start
	/// that fails, e.g. on a port in use, is tried again on the next call).</summary>
	public static void Start()
	{
		if (s_Started) return;
		Settings settings;
		try
		{
			settings = LitJson.JsonMapper.ToObject<Settings>(File.ReadAllText(Path.Combine(Resources.DataRoot, "Resources", "server.json")));
		}
		catch (Exception e)
		{
			Debug.LogWarning("[ChatServer] no settings: " + e.Message);
			return;
		}
		if (string.IsNullOrEmpty(settings.ChatServerURL) || settings.ChatBrokerPort == 0) return;
		try
		{
			s_BrokerPort = settings.ChatBrokerPort;
			MqttServerOptions options = new MqttServerOptionsBuilder()
				.WithDefaultEndpoint()
				.WithDefaultEndpointBoundIPAddress(IPAddress.Loopback)
				.WithDefaultEndpointBoundIPV6Address(IPAddress.IPv6Loopback)
				.WithDefaultEndpointPort(s_BrokerPort)
				.Build();
			s_Broker = new MqttServerFactory().CreateMqttServer(options);
			s_Broker.ClientSubscribedTopicAsync += e => { Subscribed(e.SessionItems, e.TopicFilter.Topic, true); return Task.CompletedTask; };
			s_Broker.ClientUnsubscribedTopicAsync += e => { Subscribed(e.SessionItems, e.TopicFilter, false); return Task.CompletedTask; };
			s_Broker.ClientDisconnectedAsync += e => { Disconnected(e.SessionItems); return Task.CompletedTask; };
			s_Broker.ClientAcknowledgedPublishPacketAsync += e => { Acknowledged(e.SessionItems, e.PublishPacket.Topic); return Task.CompletedTask; };
			s_Broker.StartAsync().GetAwaiter().GetResult();

			s_Listener = new HttpListener();
			s_Listener.Prefixes.Add(settings.ChatServerURL);
			if (!string.IsNullOrEmpty(settings.BugReporter))
			{
				s_Listener.Prefixes.Add(settings.BugReporter);
				s_BugReportPath = new Uri(settings.BugReporter).AbsolutePath;
			}
			s_Listener.Start();
			Task.Run(Serve);
			s_Started = true;
		}
		catch (Exception e)
		{
			// Another host on this machine may already serve these ports; the game then talks to that one.
			Debug.LogWarning("[ChatServer] not started: " + e.Message);
			if (s_Listener != null) s_Listener.Close();
			if (s_Broker != null) s_Broker.Dispose();
			s_Listener = null;
			s_Broker = null;
		}
	}

	static void Subscribed(object session, string topic, bool on)
	{
		lock (s_Lock)
		{
			HashSet<object> sessions;
			if (!s_Subscribers.TryGetValue(topic, out sessions)) s_Subscribers[topic] = sessions = new HashSet<object>();
			if (on) sessions.Add(session);
			else sessions.Remove(session);
		}
	}

	static void Disconnected(object session)
	{
		lock (s_Lock)
		{
			foreach (HashSet<object> sessions in s_Subscribers.Values) sessions.Remove(session);
			if (s_PendingSessions != null && s_PendingSessions.Remove(session) && s_PendingSessions.Count == 0) Monitor.PulseAll(s_Lock);
		}
	}

	static void Acknowledged(object session, string topic)
	{
		lock (s_Lock)
		{
			if (topic != s_PendingTopic || s_PendingSessions == null) return;
			if (s_PendingSessions.Remove(session) && s_PendingSessions.Count == 0) Monitor.PulseAll(s_Lock);
		}
	}

	static async Task Serve()
	{
		while (s_Listener.IsListening)
		{
			HttpListenerContext context;
			try { context = await s_Listener.GetContextAsync(); }
			catch (Exception) { return; }
			_ = Task.Run(() => Answer(context));
		}
	}

	static void Answer(HttpListenerContext context)
	{
		string answer;
		try
		{
			if (s_BugReportPath != null && context.Request.Url.AbsolutePath.StartsWith(s_BugReportPath, StringComparison.Ordinal))
			{
				byte[] report = Encoding.UTF8.GetBytes(BugReport(context.Request));
				context.Response.OutputStream.Write(report, 0, report.Length);
				context.Response.Close();
				return;
			}
			Dictionary<string, string> form = ReadForm(context.Request);
			string step = Path.GetFileName(context.Request.Url.AbsolutePath);
			if (step == "auth.php") answer = Auth();
			else if (step == "join.php") answer = Join(Field(form, "channelId"));
			else if (step == "send_pub.php") answer = SendPub(Field(form, "ch"), Field(form, "msg"), Field(form, "nick"));
			else
			{
				context.Response.StatusCode = 404;
				context.Response.Close();
				return;
			}
		}
		catch (Exception e)
		{
			answer = LitJson.JsonMapper.ToJson(new Dictionary<string, object> { { "isSuccess", false }, { "msg", e.Message } });
		}
		byte[] body = Encoding.UTF8.GetBytes(answer);
		context.Response.ContentType = "application/json";
		context.Response.ContentLength64 = body.Length;
		context.Response.OutputStream.Write(body, 0, body.Length);
		context.Response.Close();
	}

	static string Auth()
	{
		// "localhost" makes the game reach the broker at its chat URL's host.
		return "{\"isSuccess\":true,\"data\":{\"serverIp\":\"localhost\",\"serverPort\":" + s_BrokerPort + ",\"publicChannel\":\"" + FirstChannel + "\"}}";
	}

	static string Join(string channelId)
	{
		return "{\"isSuccess\":true,\"data\":{\"publicChannel\":" + System.Text.Json.JsonSerializer.Serialize(channelId) + "}}";
	}

	static string SendPub(string topic, string msg, string nick)
	{
		string text = string.IsNullOrEmpty(nick) ? msg : nick + ": " + msg;
		MqttApplicationMessage message = new MqttApplicationMessageBuilder()
			.WithTopic(topic)
			.WithPayload(Encoding.UTF8.GetBytes(text))
			.WithQualityOfServiceLevel(MqttQualityOfServiceLevel.ExactlyOnce)
			.Build();
		s_SendOne.Wait();
		try
		{
			lock (s_Lock)
			{
				HashSet<object> sessions;
				s_PendingTopic = topic;
				s_PendingSessions = s_Subscribers.TryGetValue(topic, out sessions) ? new HashSet<object>(sessions) : new HashSet<object>();
			}
			s_Broker.InjectApplicationMessage(new InjectedMqttApplicationMessage(message)).GetAwaiter().GetResult();
			lock (s_Lock)
			{
				DateTime until = DateTime.UtcNow.AddSeconds(DeliverySeconds);
				while (s_PendingSessions.Count > 0 && DateTime.UtcNow < until)
					Monitor.Wait(s_Lock, until - DateTime.UtcNow);
				s_PendingTopic = null;
				s_PendingSessions = null;
			}
		}
		finally
		{
			s_SendOne.Release();
		}
		return "{\"isSuccess\":true}";
	}

	// The report is posted as a multipart form (with the screenshot) or url-encoded.
	static string BugReport(HttpListenerRequest request)
	{
		string body;
		using (StreamReader reader = new StreamReader(request.InputStream, Encoding.UTF8)) body = reader.ReadToEnd();
		Func<string, string> field = name =>
		{
			Match m = Regex.Match(body, "name=\"?" + name + "\"?\r\n(?:[^\r\n]+\r\n)*\r\n(.*?)\r\n--", RegexOptions.Singleline);
			if (m.Success) return m.Groups[1].Value;
			m = Regex.Match(body, "(?:^|&)" + name + "=([^&]*)");
			return m.Success ? WebUtility.UrlDecode(m.Groups[1].Value) : "";
		};
		Debug.Log("[BugReport] received " + body.Length + " bytes: " + field("summary") + " / " + field("description"));
		return "true";
	}

	static string Field(Dictionary<string, string> form, string key)
	{
		string value;
		return form.TryGetValue(key, out value) ? value : null;
	}

	/// <summary>The posted fields (the game's form is sent url-encoded).</summary>
	static Dictionary<string, string> ReadForm(HttpListenerRequest request)
	{
		Dictionary<string, string> form = new Dictionary<string, string>();
		string body;
		using (StreamReader reader = new StreamReader(request.InputStream, Encoding.UTF8)) body = reader.ReadToEnd();
		foreach (string pair in body.Split('&'))
		{
			if (pair.Length == 0) continue;
			int eq = pair.IndexOf('=');
			string key = WebUtility.UrlDecode(eq < 0 ? pair : pair.Substring(0, eq));
			form[key] = eq < 0 ? string.Empty : WebUtility.UrlDecode(pair.Substring(eq + 1));
		}
		return form;
	}
}
