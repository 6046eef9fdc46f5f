// Replacement for M2Mqtt (uPLibrary.Networking.M2Mqtt): the client hands on to the MQTTnet package.
using System;
using System.Buffers;
using System.Net;
using System.Security.Cryptography.X509Certificates;
using System.Threading;
using MQTTnet;
using MQTTnet.Protocol;
using uPLibrary.Networking.M2Mqtt.Messages;

namespace uPLibrary.Networking.M2Mqtt
{
	public class MqttClient
	{
		public delegate void MqttMsgPublishEventHandler(object sender, MqttMsgPublishEventArgs e);
		public delegate void MqttMsgDisconnectEventHandler(object sender, EventArgs e);

		public event MqttMsgPublishEventHandler MqttMsgPublishReceived;
		public event MqttMsgDisconnectEventHandler MqttMsgDisconnected;

		private readonly string brokerHostName;
		private readonly int brokerPort;
		private readonly IMqttClient client;
		private int messageId;
		private volatile bool disconnecting;

		public MqttClient(IPAddress brokerIpAddress, int brokerPort, bool secure, X509Certificate caCert)
			: this(brokerIpAddress.ToString(), brokerPort, secure, caCert)
		{
		}

		/// <summary>
		/// secure and caCert are never used: Connect always builds a plain TCP connection, unlike
		/// M2Mqtt, which opens an SSL/TLS stream when secure is true.
		/// </summary>
		public MqttClient(string brokerHostName, int brokerPort, bool secure, X509Certificate caCert)
		{
			this.brokerHostName = brokerHostName;
			this.brokerPort = brokerPort;
			client = new MqttClientFactory().CreateMqttClient();
			client.ApplicationMessageReceivedAsync += e =>
			{
				MqttMsgPublishEventHandler handler = MqttMsgPublishReceived;
				if (handler != null)
				{
					MqttApplicationMessage msg = e.ApplicationMessage;
					handler(this, new MqttMsgPublishEventArgs(msg.Topic, msg.Payload.ToArray(), msg.Dup, (byte)msg.QualityOfServiceLevel, msg.Retain));
				}
				return System.Threading.Tasks.Task.CompletedTask;
			};
			client.DisconnectedAsync += e =>
			{
				MqttMsgDisconnectEventHandler handler = MqttMsgDisconnected;
				if (e.ClientWasConnected && !disconnecting && handler != null)
					handler(this, EventArgs.Empty);
				return System.Threading.Tasks.Task.CompletedTask;
			};
		}

		public bool IsConnected
		{
			get { return client.IsConnected; }
		}

		/// <summary>Connects and waits for the broker's answer; returns the CONNACK code (0 = accepted).</summary>
		public byte Connect(string clientId, string username, string password, bool cleanSession, ushort keepAlivePeriod)
		{
			MqttClientOptionsBuilder builder = new MqttClientOptionsBuilder()
				.WithTcpServer(brokerHostName, brokerPort)
				.WithProtocolVersion(MQTTnet.Formatter.MqttProtocolVersion.V311)
				.WithClientId(clientId)
				.WithCleanSession(cleanSession)
				.WithKeepAlivePeriod(TimeSpan.FromSeconds(keepAlivePeriod))
				// M2Mqtt gives up on a broker's answer after 30 s.
				.WithTimeout(TimeSpan.FromSeconds(30));
			if (username != null)
				builder = builder.WithCredentials(username, password);
			disconnecting = false;
			MqttClientConnectResult result = client.ConnectAsync(builder.Build(), CancellationToken.None).GetAwaiter().GetResult();
			return (byte)result.ResultCode;
		}

		public void Disconnect()
		{
			disconnecting = true;
			if (client.IsConnected)
				client.DisconnectAsync().GetAwaiter().GetResult();
		}

		public ushort Subscribe(string[] topics, byte[] qosLevels)
		{
			MqttClientSubscribeOptionsBuilder builder = new MqttClientSubscribeOptionsBuilder();
			for (int i = 0; i < topics.Length; i++)
				builder = builder.WithTopicFilter(topics[i], (MqttQualityOfServiceLevel)qosLevels[i]);
			// Waits for the broker's answer, so a message published after Subscribe returns reaches this client.
			client.SubscribeAsync(builder.Build(), CancellationToken.None).GetAwaiter().GetResult();
			return (ushort)Interlocked.Increment(ref messageId);
		}

		public ushort Unsubscribe(string[] topics)
		{
			MqttClientUnsubscribeOptionsBuilder builder = new MqttClientUnsubscribeOptionsBuilder();
			foreach (string topic in topics)
				builder = builder.WithTopicFilter(topic);
			client.UnsubscribeAsync(builder.Build(), CancellationToken.None).GetAwaiter().GetResult();
			return (ushort)Interlocked.Increment(ref messageId);
		}
	}
}

namespace uPLibrary.Networking.M2Mqtt.Messages
{
	public class MqttMsgPublishEventArgs : EventArgs
	{
		public MqttMsgPublishEventArgs(string topic, byte[] message, bool dupFlag, byte qosLevel, bool retain)
		{
			Topic = topic;
			Message = message;
			DupFlag = dupFlag;
			QosLevel = qosLevel;
			Retain = retain;
		}

		public string Topic { get; private set; }
		public byte[] Message { get; private set; }
		public bool DupFlag { get; private set; }
		public byte QosLevel { get; private set; }
		public bool Retain { get; private set; }
	}
}

namespace uPLibrary.Networking.M2Mqtt.Exceptions
{
	/// <summary>Error codes carried by MqttClientException (declared in the game's sources); no code raises one here.</summary>
	public enum MqttClientErrorCode
	{
	}
}
