/*
 * Runs the game's chat over MQTT as one persistent Unity object. ConnectToChatServer posts to an
 * HTTP auth endpoint to get a server address and public channel, connects an MqttClient on a
 * worker thread, and subscribes to channel, custom, private and guild topics. Outgoing chat does
 * not go over MQTT: it waits in SendMessages, and SendChannelChat posts it to an HTTP send
 * endpoint one message at a time. Incoming MQTT messages are mute-filtered and color-tagged, then
 * pass through a lock-guarded queue that Update moves into ChatMessageQueue and hands to
 * registered receivers one per frame. The connect, channel-move and topic-update paths share
 * currentServerInfo, client and lastTopics, and helper methods build and parse the
 * underscore-separated user, hero and item tags placed in messages.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using uPLibrary.Networking.M2Mqtt;
using uPLibrary.Networking.M2Mqtt.Messages;
using System.Net;
using System;


public class ChatManager : MonoBehaviour 
{
    /// <summary>
    /// Number of retries after the first failed auth request. With 2, ConnectToChatServer makes at
    /// most three auth requests before giving up.
    /// </summary>
    private const int maxConnectRetry = 2;

    protected MqttClient client;
    /// <summary>
    /// Topic names from the latest Subscribe call, replaced whenever connect, channel move or topic
    /// update subscribes.
    /// </summary>
    public string[] displayTopics;
    
    /// <summary>
    /// Reused scratch lists for EqualTopics. Awake creates them only for the surviving instance, so
    /// EqualTopics needs Awake to have run first.
    /// </summary>
    private List<string> prevTopicKeys;
    private List<string> nextTopicKeys;

    /// <summary>
    /// Outgoing messages waiting for SendChannelChat. The head stays queued while it is being sent,
    /// so a Count of 1 right after an enqueue means no sender coroutine is running.
    /// </summary>
    protected Queue<MessageInfo> SendMessages = new Queue<MessageInfo>();
    /// <summary>
    /// Set while MoveChannelProcess runs. MoveChannel ignores calls while it is true.
    /// </summary>
    private bool bMovingChannel = false;

    /// <summary>
    /// The surviving instance. Awake sets it and destroys later copies, and Instance() fills it
    /// lazily by a scene lookup.
    /// </summary>
    private static ChatManager instance = null;

    public bool IsTryConnecting
    {
        get
        {
            return bTryConnecting;
        }
    }
    /// <summary>
    /// Channel name without its prefix, taken as the text after the first '_' of publicChannel:
    /// "PUB_7" gives "7". A name with no '_', or one starting with '_', is returned unchanged.
    /// Returns null while connecting or before auth has succeeded.
    /// </summary>
    public string Channel
    {
        get
        {
            if (!IsTryConnecting && currentServerInfo != null)
            {
                string channel = currentServerInfo.data.publicChannel;
                int separatorIndex = channel.IndexOf('_');
                if (0 < separatorIndex)
                {
                    channel = channel.Substring(separatorIndex + 1);
                }

                return channel;
            }
            return null;
        }
    }

    /// <summary>
    /// One queued outgoing message. TargetNickname holds the recipient name for PrivateChat and the
    /// target guild id as text for OtherGuildChat; the other types ignore it.
    /// </summary>
    public struct MessageInfo
    {
        public enum Type
        {
            ChannelChat,
            GuildChat,
            CustomMessage,
            PrivateChat,
            OtherGuildChat,
        };

        public Type MessageType;
        public string Message;
        public string TargetNickname;
    };

    public delegate void OnRecvMessage(string chatMessage);
    /// <summary>
    /// Multicast receiver list. Update calls it with one message at a time, and RegisterReciver
    /// removes before adding, so registering the same delegate twice leaves one copy.
    /// </summary>
    protected OnRecvMessage recvMessages;

    /// <summary>
    /// Localized strings read once in Awake. The guild and whisper labels prefix incoming guild and
    /// private messages, and the failure text is queued when the MQTT connection drops.
    /// </summary>
    [System.NonSerialized] public string chatGuild;
    [System.NonSerialized] public string chatWishper;
    [System.NonSerialized] public string chatFailedToConnectChatServer;

    /// <summary>
    /// Filled by sends, channel moves and, through Update, by MQTT callbacks. Update hands the items to receivers.
    /// </summary>
    private Queue<string> ChatMessageQueue = new Queue<string>();
    /// <summary>
    /// MQTT callbacks add to this under its lock. Update moves the items into ChatMessageQueue.
    /// </summary>
    private Queue<string> receivedMessageQueue = new Queue<string>();
    /// <summary>
    /// Mute flags keyed by nfguid, checked against the user tag of each incoming message. Every
    /// MoveChannel that is not ignored clears them.
    /// </summary>
    protected Dictionary<long, bool> muteUsers = new Dictionary<long, bool>();

    /// <summary>
    /// True when the lower-cased message starts with "cheat " (trailing space included). SendChat
    /// drops such messages without sending or echoing them.
    /// </summary>
    protected bool CheckCheat(string msg)
    {
        if (msg.ToLower().StartsWith("cheat " ))
        {
            return true;
        }
        return false;
    }

    /// <summary>
    /// Entry point for all outgoing chat, including the event messages below. When no connect is
    /// running and the client is absent or disconnected, the message is not queued: a failure
    /// notice is shown and a connect starts. Otherwise the message is queued only if auth has
    /// produced currentServerInfo; while a connect is still waiting for auth, the message is not
    /// queued.
    /// </summary>
    public void SendChat(string message, MessageInfo.Type type, string targetNickname = null)
    {
        if (CheckCheat(message))
        {
            return;
        }

        if ((!IsTryConnecting) && ((client == null) || (!client.IsConnected)))
        {
            string msg = Localization.Get("Text_FailedToConnectChatServer");
            ChatMessageQueue.Enqueue(msg);

            StartCoroutine(ConnectToChatServer());
        }
        else if (currentServerInfo != null)
        {
            // The trimmed text is queued. The sender coroutine starts only when the queue goes
            // from empty to one item, because a running sender drains everything queued after it.
            SendMessages.Enqueue(new ChatManager.MessageInfo { MessageType = type, Message = message.Trim(), TargetNickname = targetNickname });
            if (1 == SendMessages.Count)
            {
                StartCoroutine(SendChannelChat());
            }
        }
    }

    public bool IsMute(long nfguid)
    {
        if (muteUsers.ContainsKey(nfguid))
        {
            return muteUsers[nfguid];
        }
        return false;
    }

    public void SetMute(long nfguid, bool bMute)
    {
        if (muteUsers.ContainsKey(nfguid))
        {
            muteUsers[nfguid] = bMute;
        }
        else
        {
            muteUsers.Add(nfguid, bMute);
        }
    }

    /// <summary>
    /// Drains SendMessages in order with one HTTP post per message, waiting for each response
    /// before sending the next. If no connect is running and the client is down, it first waits on
    /// a connect. Each message is removed after its request whether or not the request succeeded,
    /// so failures are not retried.
    /// </summary>
    IEnumerator SendChannelChat()
    {
        if (!IsTryConnecting)
        {
            if((client == null) || (!client.IsConnected))
            {
                Debug.Log("[ChatManager] TryConnect!");
                yield return StartCoroutine(ConnectToChatServer());
            }
        }
                
        // The token and URL are read once, so one drain keeps using them even if user data changes
        // partway through.
        string nidToken = (UserDataManager.Instance().userinfo != null) ? UserDataManager.Instance().userinfo.nidToken : String.Empty;
        string chatUrl = AssetBundleManager.Instance().chatUrl + "send_pub.php";
        while (0 < SendMessages.Count)
        {
            ChatManager.MessageInfo info = SendMessages.Peek();

            // Channel and custom messages need publicChannel, so they are dropped once auth info
            // has been cleared, for example by a disconnect.
            if ((currentServerInfo == null) && ((info.MessageType == MessageInfo.Type.ChannelChat) || (info.MessageType == MessageInfo.Type.CustomMessage)))
            {
                SendMessages.Dequeue();
                continue;
            }

            NetworkForm form = new NetworkForm();

            // Routing key posted as "ch", matching the MQTT topics from MakeTopics. Channel chat
            // on "PUB_7" posts "PUB_7/CHAT", and guild 42 posts "GUILD/42".
            string ch = string.Empty;
            switch (info.MessageType)
            {
                case MessageInfo.Type.ChannelChat:
                    ch = string.Format("{0}/CHAT", currentServerInfo.data.publicChannel);
                    break;

                case MessageInfo.Type.GuildChat:
                    ch = string.Format("GUILD/{0}", UserDataManager.Instance().userinfo.guildId);
                    break;

                case MessageInfo.Type.CustomMessage:
                    ch = string.Format("{0}/CUSTOM", currentServerInfo.data.publicChannel);
                    break;

                case MessageInfo.Type.PrivateChat:
                    // The target name is trimmed and URL-escaped the same way MakeTopics escapes
                    // the user's own name, so sender and receiver build the same PRIV topic.
                    ch = string.Format("PRIV/{0}", WWW.EscapeURL(info.TargetNickname.Trim()));
                    break;

                case MessageInfo.Type.OtherGuildChat:
                    // The target guild id arrives as text in TargetNickname. A value that is not a
                    // long, such as "abc", drops the message without any request.
                    long targetGuildId;
                    if (!long.TryParse(info.TargetNickname, out targetGuildId))
                    {
                        SendMessages.Dequeue();
                        continue;
                    }
                    ch = string.Format("GUILD/{0}", targetGuildId);
                    break;
                
            }
            form.AddField("ch", ch);
            form.AddField("msg", info.Message);
            form.AddField("nidToken", nidToken);
            Debug.Log("[CHAT SEND] " + info.Message);

            // Custom event messages already embed the sender tag from BuildUserInfo in their text,
            // so only the other types add a separate "nick" field.
            if (info.MessageType != MessageInfo.Type.CustomMessage)
            {
                form.AddField("nick", BuildUserInfo());
            }

            NetworkResponse response = new NetworkResponse();
            yield return StartCoroutine(NetworkUtilFunctions.ServerRequest(form, response, chatUrl, true, true));

            // The private echo below reads the nick field back from the form, so it shows the same
            // user tag that was sent.
            if (response.isDone)
            {
                //귓속말의 경우에는 accept 처리를 할 필요가 없으므로 send 를 성공할 경우 큐에도 넣어 준다.
                if (info.MessageType == MessageInfo.Type.PrivateChat)
                    {
                    string msg = string.Format("[A0A060][{0}:To] {1}: {2}[FFFFFF]", Localization.Get("Text_Chat_Wishper"), form.GetField("nick"), info.Message);
                    ChatMessageQueue.Enqueue(msg);
                }
            }

            // Dequeue comes last so that SendChat still sees a non-empty queue during the request
            // and does not start a second sender.
            SendMessages.Dequeue();
        }
    }

    /// <summary>
    /// Joins a public channel through the HTTP join endpoint. On success it unsubscribes
    /// lastTopics, stores the returned publicChannel, subscribes to MakeTopics and queues the enter
    /// message with the stripped channel name. Nothing changes unless the reply reports success,
    /// has a data map containing publicChannel, and auth info is present.
    /// </summary>
    IEnumerator MoveChannelProcess(string channel)
    {
        bMovingChannel = true;
        if (bMovingChannel)
        {
            long nfguid = (UserDataManager.Instance().userinfo != null) ? UserDataManager.Instance().userinfo.nfguid : 0;
            string nidToken = (UserDataManager.Instance().userinfo != null) ? UserDataManager.Instance().userinfo.nidToken : String.Empty;
            string chatUrl = AssetBundleManager.Instance().chatUrl + "join.php";

            NetworkForm form = new NetworkForm();

            // Channel ids are sent with the "PUB_" prefix that the Channel property strips off
            // again, so "7" becomes "PUB_7".
            channel = "PUB_" + channel;

            form.AddField("channelId", channel);
            form.AddField("nid", nfguid.ToString());
            form.AddField("nidToken", nidToken);
            form.AddField("gameId", "CH");

            NetworkResponse response = new NetworkResponse();
            yield return StartCoroutine(NetworkUtilFunctions.ServerRequest(form, response, chatUrl, true, true));

            ChannelInfo info = LitJson.JsonMapper.ToObject<ChannelInfo>(response.jsonString);
            if (info.isSuccess)
            {
                if ((info.data != null) && info.data.ContainsKey("publicChannel") && (currentServerInfo != null))
                {
                    Debug.Log("[NewChannel] " + info.data["publicChannel"].ToString());

                    //채널 변경 타이밍 오류에 따른 에러 수정
                    if (!string.IsNullOrEmpty(currentServerInfo.data.publicChannel) && lastTopics != null)
                    {
                        // Old topics are dropped before publicChannel changes, because lastTopics
                        // holds names built from the old channel. lastTopics then stays null until
                        // the new subscribe runs.
                        List<string> topics = new List<string>(lastTopics.Keys);
                        client.Unsubscribe(topics.ToArray());
                        lastTopics = null;
                    }

                    // From here on, MakeTopics, SendChannelChat and Channel all use the new
                    // channel.
                    currentServerInfo.data.publicChannel = info.data["publicChannel"].ToString();

                    // An empty publicChannel from the server leaves no subscriptions and
                    // lastTopics null, but the enter message is still queued.
                    if (!String.IsNullOrEmpty(currentServerInfo.data.publicChannel))
                    {
                        Dictionary<string, byte> topics = MakeTopics();
                        List<string> topicArray = new List<string>(topics.Keys);
                        List<byte> topicLevelArray = new List<byte>(topics.Values);

                        displayTopics = topicArray.ToArray();
                        client.Subscribe(displayTopics, topicLevelArray.ToArray());

                        lastTopics = topics;
                    }

                    string msg = Localization.Format("Text_EnterChatChannel", Channel);
                    ChatMessageQueue.Enqueue(msg);
                }
            }
            else
            {
                Debug.LogWarning(info.msg);
            }
        }
        bMovingChannel = false;
        yield return null;
    }

    /// <summary>
    /// Unless a join is already running, clears all mutes, normalizes the channel through int.Parse
    /// and starts the join. "007" becomes "7". Text that is not an int throws FormatException here,
    /// after the mutes are cleared but before anything starts.
    /// </summary>
    public void MoveChannel(string channel)
    {
        if(!bMovingChannel)
        {
            muteUsers.Clear();

            int newChannel = int.Parse(channel);
            StartCoroutine(MoveChannelProcess(newChannel.ToString()));
        }
    }

    /// <summary>
    /// True only when both maps are non-null, have the same count, and match key by key and value
    /// by value in their enumeration order.
    /// </summary>
    private bool EqualTopics(Dictionary<string, byte> prevTopics, Dictionary<string, byte> nextTopics)
    {

        if ((prevTopics == null) || (nextTopics == null))
        {
            return false;
        }

        if (prevTopics.Count != nextTopics.Count)
        {
            return false;
        }


        // Keys are copied into the shared lists so the two maps can be indexed side by side
        // without allocating new lists on each call.
        prevTopicKeys.Clear();
        prevTopicKeys.AddRange(prevTopics.Keys);

        nextTopicKeys.Clear();
        nextTopicKeys.AddRange(nextTopics.Keys);
        for (int i = 0; i < prevTopicKeys.Count; ++i)
        {
            string prevTopicName = prevTopicKeys[i];
            string nextTopicName = nextTopicKeys[i];

            if (prevTopicName.CompareTo(nextTopicName) != 0)
            {
                return false;
            }
            if (prevTopics[prevTopicName] != nextTopics[nextTopicName])
            {
                return false;
            }
        }

        return true;
    }

    /// <summary>
    /// Resubscribes when the topic set built from current user data differs from lastTopics, for
    /// example when guildId becomes non-zero and a GUILD topic is added. Does nothing while
    /// connecting, when disconnected, or before a first subscribe has set lastTopics.
    /// </summary>
    public void UpdateTopics()
    {
        if(!bTryConnecting && (client != null) && client.IsConnected)
        {
            if (lastTopics != null)
            {
                Dictionary<string, byte> topics = MakeTopics();
    
                if(!EqualTopics(lastTopics, topics))
                {
                    List<string> oldTopicArray = new List<string>(lastTopics.Keys);
                    client.Unsubscribe(oldTopicArray.ToArray());
        
                    List<string> topicArray = new List<string>(topics.Keys);
                    List<byte> topicLevelArray = new List<byte>(topics.Values);
                    displayTopics = topicArray.ToArray();

                    client.Subscribe(displayTopics, topicLevelArray.ToArray());
    
                    lastTopics = topics;
                }
            }
        }
    }

    public void RegisterReciver(OnRecvMessage onRecvMessage)
    {
        recvMessages -= onRecvMessage;
        recvMessages += onRecvMessage;
    }

    public void UnregisterReciver(OnRecvMessage onRecvMessage)
    {
        recvMessages -= onRecvMessage;
    }

    /// <summary>
    /// Lazily resolves the instance by finding the GameObject named "chatManagerObject". Returns
    /// null when the instance is unset and that object is not found.
    /// </summary>
    public static ChatManager Instance()
    {
        if (instance == null)
        {
            GameObject go = GameObject.Find("chatManagerObject");
            if (go)
            {
                instance = go.GetComponent<ChatManager>();
            }
        }
        return instance;
    }

    /// <summary>
    /// Keeps the first instance across scene loads and destroys the GameObject of any later copy,
    /// so one manager owns the client and the queues.
    /// </summary>
    void Awake()
    {
        if (instance == null)
        {
            chatGuild = Localization.Get("Text_Chat_Guild");
            chatWishper = Localization.Get("Text_Chat_Wishper");
            chatFailedToConnectChatServer = Localization.Get("Text_FailedToConnectChatServer");

            instance = this;
            DontDestroyOnLoad(gameObject);
            
            prevTopicKeys = new List<string>();
            nextTopicKeys = new List<string>();
        }
        else
        {
            Destroy(gameObject);
        }
    }

    // Use this for initialization
    void Start()
    {

    }

    private bool bTryConnecting = false;
    private int curConnectRetry = 0;
    /// <summary>
    /// Starts a new connect only when none is running and the auth info, client or connection is
    /// missing, disconnecting any old client first. Returns the coroutine so callers can yield on
    /// it, or null when nothing started.
    /// </summary>
    public Coroutine TryConnect()
    {
        if ((!IsTryConnecting) && ((currentServerInfo == null) || (client == null) || (!client.IsConnected)))
        {
            Debug.Log("[ChatManager] TryConnect!");
            Disconnect();
            return StartCoroutine(ConnectToChatServer());
        }
        return null;
    }

    /// <summary>
    /// Drops the current client first so TryConnect treats it as disconnected. Still does nothing
    /// while a connect is running.
    /// </summary>
    public Coroutine TryReconnect()
    {
        Disconnect();
        return TryConnect();
    }

    /// <summary>
    /// Called when the chat view opens. It refreshes topics in case the guild changed, then
    /// connects if needed; UpdateTopics does nothing unless already connected.
    /// </summary>
    public void OnOpenChat()
    {
        UpdateTopics();
        TryConnect();
    }

    /// <summary>
    /// Same refresh on each scene load; the object survives loads through DontDestroyOnLoad in
    /// Awake.
    /// </summary>
    private void OnLevelWasLoaded()
    {
        UpdateTopics();
        TryConnect();
    }

    private void OnApplicationQuit()
    {

    }

    /// <summary>
    /// Stops pending sends, connects and channel moves before closing the MQTT client.
    /// </summary>
    private void OnDestroy()
    {
        StopAllCoroutines();
        Disconnect();
    }

    /// <summary>
    /// Topics and QoS levels of the current subscription, kept so exactly these can be
    /// unsubscribed. Null before the first subscribe and from the start of a channel move until its
    /// subscribe.
    /// </summary>
    private Dictionary<string, byte> lastTopics = null;
    
    /// <summary>
    /// Builds the topic-to-QoS map: channel chat, channel custom, the escaped private topic for the
    /// user's own name, and the guild topic when guildId is non-zero. All use QoS 2, the MQTT
    /// exactly-once level. Needs currentServerInfo and user info to be set.
    /// </summary>
    private Dictionary<string, byte> MakeTopics()
    {
        Dictionary<string, byte> topics = new Dictionary<string, byte>()
        {
            { string.Format("{0}/CHAT", currentServerInfo.data.publicChannel), (byte)2 },
            { string.Format("{0}/CUSTOM", currentServerInfo.data.publicChannel), (byte)2 },
            { string.Format("PRIV/{0}", WWW.EscapeURL(UserDataManager.Instance().userinfo.username)), (byte)2 },
        };

        if (0 != UserDataManager.Instance().userinfo.guildId)
        {
            topics.Add(string.Format("GUILD/{0}", UserDataManager.Instance().userinfo.guildId), (byte)2);
        }
        return topics;
    }

    /// <summary>
    /// Auth result, non-null only after a successful auth reply. A failed connect or an MQTT
    /// disconnect clears it, which makes the next connect run auth again.
    /// </summary>
    public ServerInfo currentServerInfo;

    /// <summary>
    /// Shape for LitJson mapping of the auth reply; field names must match the JSON keys.
    /// </summary>
    public class ServerInfo
    {
        public bool isSuccess;
        public ServerInfoData data;
    };
    
    /// <summary>
    /// A struct held in the class field data, so assignments such as data.publicChannel change
    /// currentServerInfo in place.
    /// </summary>
    public struct ServerInfoData
    {
        public string serverIp;
        public int serverPort;
        public string publicChannel;
    };

    /// <summary>
    /// Join reply. data must contain publicChannel for a channel move to take effect.
    /// </summary>
    protected struct ChannelInfo
    {
        public bool isSuccess;
        public string msg;
        public Dictionary<string, string> data;
    };
    
    /// <summary>
    /// Authenticates, then opens the MQTT connection. The auth loop repeats until a reply succeeds,
    /// waiting five seconds between tries; from a zero retry count it makes at most three requests,
    /// then clears the connecting flag and ends. The blocking Connect runs on a worker thread. On
    /// success the coroutine subscribes and announces the channel; otherwise it queues the failure
    /// text, drops the client and clears auth info.
    /// </summary>
    IEnumerator ConnectToChatServer()
    {
        bTryConnecting = true;
        // Without user info, the id is 0, the token is empty and the nickname is "TEST".
        long nfguid = (UserDataManager.Instance().userinfo != null) ? UserDataManager.Instance().userinfo.nfguid : 0;
        string nidToken = (UserDataManager.Instance().userinfo != null) ? UserDataManager.Instance().userinfo.nidToken : string.Empty;
        string nickname = (UserDataManager.Instance().userinfo != null) ? UserDataManager.Instance().userinfo.username : "TEST";
        while (currentServerInfo == null)
        {
            string chatUrl = AssetBundleManager.Instance().chatUrl + "auth.php";
            NetworkForm form = new NetworkForm();
            
            form.AddField("gameId", "CH");
            form.AddField("nid", nfguid.ToString());
            form.AddField("nidToken", nidToken);
            form.AddField("nickname", nickname);
            
            NetworkResponse response = new NetworkResponse();
            yield return StartCoroutine(NetworkUtilFunctions.ServerRequest(form, response, chatUrl, true, true));

            // A reply that does not parse is logged and leaves currentServerInfo null, which
            // counts as a failed try.
            try
            {
                currentServerInfo = LitJson.JsonMapper.ToObject<ServerInfo>(response.jsonString);
            }
            catch (Exception e)
            {
                Debug.LogException(e);
            }

            if ((currentServerInfo != null) && !currentServerInfo.isSuccess)
            {
                currentServerInfo = null;
            }

            if (currentServerInfo == null)
            {
                // Trace with maxConnectRetry 2: failures at counts 0 and 1 increment the count and
                // wait 5 seconds; the third failure sees 2, resets the count to 0 and stops.
                if (maxConnectRetry <= curConnectRetry)
                {
                    curConnectRetry = 0;
                    bTryConnecting = false;
                    yield break;
                }
                curConnectRetry++;

                yield return new WaitForSeconds(5.0f);
            }
        }

        if (currentServerInfo == null)
        {
            yield break;
        }

        // A server address of "localhost" or one starting with "192.168." is replaced by the host
        // of chatUrl, the same host that served the auth request.
        if ((currentServerInfo.data.serverIp == "localhost")
            || (currentServerInfo.data.serverIp.StartsWith("192.168."))
            )
        {
            Debug.LogWarning("[Chat] localhost to serverIp: " + currentServerInfo.data.serverIp);
            Uri uri = new Uri(AssetBundleManager.Instance().chatUrl);
            currentServerInfo.data.serverIp = uri.Host;
        }

        Debug.Log(string.Format("[Chat] Channel {0}, IP {1}:{2}", currentServerInfo.data.publicChannel, currentServerInfo.data.serverIp, currentServerInfo.data.serverPort));

        float startTime = Time.realtimeSinceStartup;
        {
            // An IP literal goes to the IPAddress constructor and anything else to the host-name
            // constructor. A creation error is logged and leaves client null.
            if (client == null)
            {
                try
                {
                    IPAddress ipAddress = null;
                    if (IPAddress.TryParse(currentServerInfo.data.serverIp, out ipAddress))
                    {
                        client = new MqttClient(ipAddress, currentServerInfo.data.serverPort, false, null);
                    }
                    else
                    {
                        client = new MqttClient(currentServerInfo.data.serverIp, currentServerInfo.data.serverPort, false, null);
                    }
                }
                catch (Exception e)
                {
                    Debug.LogException(e);
                }
            }
            else
            {
                // When a client already exists, Disconnect sets it to null, so the check below
                // ends the coroutine without connecting.
                Disconnect();
            }
        }

        // The flag is cleared before leaving here; otherwise SendChat, TryConnect and UpdateTopics
        // would treat a connect as still running.
        if (client == null)
        {
            bTryConnecting = false;
            yield break;
        }

        // Handlers are attached before Connect so they are in place as soon as the connection
        // opens.
        client.MqttMsgPublishReceived += OnMqttReceived;
        client.MqttMsgDisconnected += OnMqttDisconnected;

        // Connect blocks until the broker answers or fails, so it runs off the frame loop. A
        // thrown error is logged and shows up below as IsConnected being false. The client id is
        // the nfguid text, with a clean session and a 10-second keep-alive.
        System.Threading.Thread connectingThread = new System.Threading.Thread(() =>
        {
            try
            {
                client.Connect(nfguid.ToString(), null, null, true, 10);
            }
            catch (Exception e)
            {
                Debug.LogException(e);
            }
        });
        connectingThread.Start();
        // The thread is checked once per frame without blocking. The coroutine moves on only
        // after the thread has ended.
        while (connectingThread.IsAlive)
        {
            yield return null;
        }
        Debug.Log(string.Format("[Chat] Time: {0}s IP: {1}:{2}", Time.realtimeSinceStartup - startTime, currentServerInfo.data.serverIp, currentServerInfo.data.serverPort));

        connectingThread = null;
        bTryConnecting = false;

        // Subscribes to the full topic set and records it in lastTopics so later moves and updates
        // can unsubscribe it.
        if (client.IsConnected)
        {
            Dictionary<string, byte> topics = MakeTopics();

            List<string> topicsArray = new List<string>(topics.Keys);
            List<byte> topicsLevelArray = new List<byte>(topics.Values);

            displayTopics = topicsArray.ToArray();
            client.Subscribe(displayTopics, topicsLevelArray.ToArray());
            lastTopics = topics;

            string msg = Localization.Format("Text_EnterChatChannel", Channel);
            ChatMessageQueue.Enqueue(msg);
        }
        else
        {
            // Clearing currentServerInfo forces auth to run again on the next connect.
            string msg = Localization.Get("Text_FailedToConnectChatServer");
            ChatMessageQueue.Enqueue(msg);
            Disconnect();
            currentServerInfo = null;
        }
    }

    /// <summary>
    /// Runs when the MQTT client delivers a publish. The payload is decoded as UTF-8 and dropped if
    /// its user tag names a muted nfguid; otherwise guild and private messages get a colored label,
    /// and the text is queued under the lock for Update.
    /// </summary>
    private void OnMqttReceived(object sender, MqttMsgPublishEventArgs e)
    {
        string topic = e.Topic;
        string message = System.Text.Encoding.UTF8.GetString(e.Message);

        Debug.Log(string.Format("[Chat] OnMqttReceived: {0} : {1}", topic, message));

        // The tag text from "User_" up to the next ']' is passed on, with +5 skipping "[url=".
        // "[url=User_abc_30_101_2_12345]" passes "User_abc_30_101_2_12345". A message whose tag
        // does not parse is kept.
        int userUrlStartIndex = message.IndexOf("[url=User_");
        if (-1 != userUrlStartIndex)
        {
            int userUrlEndIndex = message.IndexOf("]", userUrlStartIndex);
            if (-1 != userUrlEndIndex)
            {
                string name;
                int level;
                int vnum;
                int cnum;
                long nfguid;
                string guildName;
                if (ParseUserInfo(message.Substring(userUrlStartIndex + 5, (userUrlEndIndex - (userUrlStartIndex + 5))), out name, out level, out vnum, out cnum, out nfguid, out guildName))
                {
                    if (IsMute(nfguid))
                    {
                        Debug.Log("Muted!");
                        return;
                    }
                }
            }
        }

        if (topic.StartsWith("GUILD/"))
        {
            message = string.Format("[60A060][{0}] {1}[FFFFFF]", chatGuild, message);
        }

        if (topic.StartsWith("PRIV/"))
        {
            message = string.Format("[A0A060][{0}:From] {1}[FFFFFF]", chatWishper, message);
        }

        // Update and OnMqttDisconnected take the same lock, so no two of them touch
        // receivedMessageQueue at the same time.
        lock (receivedMessageQueue)
        {
            receivedMessageQueue.Enqueue(message);
        }
    }

    /// <summary>
    /// Queues the connection-failed text for display and clears auth info, so the next TryConnect
    /// runs auth and a new connect.
    /// </summary>
    private void OnMqttDisconnected(object sender, EventArgs e)
    {

        Debug.Log("[Chat] Disconnected");
        lock (receivedMessageQueue)
        {
            receivedMessageQueue.Enqueue(chatFailedToConnectChatServer);
        }
        currentServerInfo = null;
    }

    /// <summary>
    /// Moves all received messages into ChatMessageQueue, trims it to ChatScript.MaxLine by
    /// dropping the oldest, then hands one message to the receivers per frame. With no receiver
    /// registered, messages stay queued, subject to the trim.
    /// </summary>
    private void Update()
    {
        // Development shortcut: with devMode on, Q drops the client.
        if(Input.GetKeyDown(KeyCode.Q) && AssetBundleManager.Instance().devMode)
        {
            Disconnect();
        }


        lock (receivedMessageQueue)
        {
            while (0 < receivedMessageQueue.Count)
            {
                ChatMessageQueue.Enqueue(receivedMessageQueue.Dequeue());
            }
        }

        if (0 < ChatMessageQueue.Count)
        {
            // Example with MaxLine 20 and 25 queued: the 5 oldest are dropped, one is delivered,
            // and 19 remain.
            if (ChatMessageQueue.Count > ChatScript.MaxLine)
            {
                int excessMessageCount = ChatMessageQueue.Count - ChatScript.MaxLine;
                for (int loop = 0; loop < excessMessageCount; ++loop)
                {
                    ChatMessageQueue.Dequeue();
                }
            }
            if (null != recvMessages)
            {
                recvMessages(ChatMessageQueue.Dequeue());
            }
        }
    }

    #region 채팅 메시지에 들어가는 히어로, 아이템, 유저의 커스텀 태그 처리 함수들
    /// <summary>
    /// Hero tag body "vnum_star_level_cnum", for example "101_3_40_2", with no prefix part.
    /// </summary>
    protected string BuildHeroInfo(CharacterInformation ci)
    {
        string heroInfo = string.Empty;
        heroInfo += ci.vnum + "_";
        heroInfo += ci.star_rate + "_";
        heroInfo += ci.level + "_";
        heroInfo += ci.cnum;

        return heroInfo;
    }

    /// <summary>
    /// Reads a hero tag of exactly five '_' parts and ignores the first: "X_101_3_40_2" gives vnum
    /// 101, star 3, level 40, cnum 2. Returns false only on a wrong part count. A part that fails
    /// int.Parse is logged, the outs keep the values parsed before it, and the method still returns
    /// true.
    /// </summary>
    public bool ParseHeroInfo(string url, out int vnum, out int star_rate, out int level, out int cnum)
    {
        url = url.Replace("**", "18");

        string[] splited = url.Split('_');

        vnum = 0;
        star_rate = 0;
        level = 0;
        cnum = 0;

        if (splited.Length != 5)
        {
            Debug.LogWarning("[ParseHeroInfo] Error! URL=" + url);
            return false;
        }

        try
        {
            vnum = int.Parse(splited[1]);
            star_rate = int.Parse(splited[2]);
            level = int.Parse(splited[3]);
            cnum = int.Parse(splited[4]);
        }
        catch (Exception e)
        {
            Debug.LogWarning("[ParseHeroInfo] Error! URL=" + url + ":" + e.ToString());
        }

        return true;
    }

    /// <summary>
    /// Item tag body of 19 fields joined by '_': grade, type, main stat, level and value, four
    /// option triples, set type and star rate. Enums are written with ToString.
    /// </summary>
    protected string BuildItemInfo(NewItemInformation item)
    {
        string buliditemInfo = string.Empty;
        buliditemInfo += item.grade.ToString() + "_";
        buliditemInfo += item.itemType.ToString() + "_";
        buliditemInfo += item.main_stat.ToString() + "_";
        buliditemInfo += item.main_level.ToString() + "_";
        buliditemInfo += item.main_value.ToString() + "_";
        buliditemInfo += item.opt1_stat.ToString() + "_";
        buliditemInfo += item.opt1_level.ToString() + "_";
        buliditemInfo += item.opt1_value.ToString() + "_";
        buliditemInfo += item.opt2_stat.ToString() + "_";
        buliditemInfo += item.opt2_level.ToString() + "_";
        buliditemInfo += item.opt2_value.ToString() + "_";
        buliditemInfo += item.opt3_stat.ToString() + "_";
        buliditemInfo += item.opt3_level.ToString() + "_";
        buliditemInfo += item.opt3_value.ToString() + "_";
        buliditemInfo += item.opt4_stat.ToString() + "_";
        buliditemInfo += item.opt4_level.ToString() + "_";
        buliditemInfo += item.opt4_value.ToString() + "_";
        buliditemInfo += item.set_type.ToString() + "_";
        buliditemInfo += item.star_rate.ToString();

        return buliditemInfo;
    }

    /// <summary>
    /// Reads an item tag of at least 19 parts and ignores the first. Parts 1 to 18 fill the fields,
    /// and part 19 gives the star rate when present, otherwise 1, so a BuildItemInfo body needs one
    /// prefix part in front to line up. Enum.Parse accepts names or numeric text; any parse error
    /// is logged and gives null.
    /// </summary>
    public NewItemInformation ParseItemInfo(string url)
    {
        url = url.Replace("**", "18");

        string[] splited = url.Split('_');
        if (splited.Length < 19)
        {
            Debug.LogWarning("[ParseItemInfo] Error! URL=" + url);
            return null;
        }

        string grade = splited[1];
        string itemType = splited[2];
        string main_stat = splited[3];
        string main_level = splited[4];
        string main_value = splited[5];
        string opt1_stat = splited[6];
        string opt1_level = splited[7];
        string opt1_value = splited[8];
        string opt2_stat = splited[9];
        string opt2_level = splited[10];
        string opt2_value = splited[11];
        string opt3_stat = splited[12];
        string opt3_level = splited[13];
        string opt3_value = splited[14];
        string opt4_stat = splited[15];
        string opt4_level = splited[16];
        string opt4_value = splited[17];
        string set_type = splited[18];
        string starrate = "1";
        if (19 < splited.Length)
        {
            starrate = splited[19];
        }


        NewItemInformation item = new NewItemInformation();

        try
        {
            item.grade = (CSDataLibrary.ITEM_GRADE)(int)Enum.Parse(typeof(CSDataLibrary.ITEM_GRADE), grade);
            item.itemType = (CSDataLibrary.ITEM_TYPE)(int)Enum.Parse(typeof(CSDataLibrary.ITEM_TYPE), itemType);
            item.main_stat = (CSDataLibrary.ITEM_STAT)(int)Enum.Parse(typeof(CSDataLibrary.ITEM_STAT), main_stat);
            item.main_level = int.Parse(main_level);
            item.main_value = int.Parse(main_value);
            item.opt1_stat = (CSDataLibrary.ITEM_STAT)(int)Enum.Parse(typeof(CSDataLibrary.ITEM_STAT), opt1_stat);
            item.opt1_level = int.Parse(opt1_level);
            item.opt1_value = int.Parse(opt1_value);
            item.opt2_stat = (CSDataLibrary.ITEM_STAT)(int)Enum.Parse(typeof(CSDataLibrary.ITEM_STAT), opt2_stat);
            item.opt2_level = int.Parse(opt2_level);
            item.opt2_value = int.Parse(opt2_value);
            item.opt3_stat = (CSDataLibrary.ITEM_STAT)(int)Enum.Parse(typeof(CSDataLibrary.ITEM_STAT), opt3_stat);
            item.opt3_level = int.Parse(opt3_level);
            item.opt3_value = int.Parse(opt3_value);
            item.opt4_stat = (CSDataLibrary.ITEM_STAT)(int)Enum.Parse(typeof(CSDataLibrary.ITEM_STAT), opt4_stat);
            item.opt4_level = int.Parse(opt4_level);
            item.opt4_value = int.Parse(opt4_value);
            item.set_type = (CSDataLibrary.ITEM_SET)(int)Enum.Parse(typeof(CSDataLibrary.ITEM_SET), set_type);
            item.star_rate = int.Parse(starrate);

            return item;
        }
        catch (Exception e)
        {
            Debug.LogWarning("[ParseItemInfo] Error! URL=" + url + ":" + e.ToString());
        }
        return null;
    }

    /// <summary>
    /// Build User Url-scheme
    /// 포맷: User_유저명_레벨_대표히어로번호_대표히어로_NFGUID_길드명(선택)
    /// </summary>
    /// <returns></returns>
    public string BuildUserInfo()
    {
        // Needs user info and an entry in charInfo for leaderHeroID.
        UserInfo userInfo = UserDataManager.Instance().userinfo;
        var leaderHero = UserDataManager.Instance().charInfo[userInfo.leaderHeroID];

        // Name "abc", level 30, leader vnum 101 and cnum 2, and nfguid 12345 give
        // "User_abc_30_101_2_12345". A name containing '_' adds parts and shifts every later field
        // that ParseUserInfo reads.
        string userInfoResult = "User_" + userInfo.username + "_" + userInfo.level.ToString() + "_"
            + leaderHero.vnum + "_"
            + leaderHero.cnum + "_"
            + userInfo.nfguid;

        if ((0L != userInfo.guildId) && (!string.IsNullOrEmpty(userInfo.guildName)))
        {
            userInfoResult += string.Format("_{0}", userInfo.guildName);
        }

        // Wrapped as "[u][url=...]abc[/url][/u]". OnMqttReceived finds the "[url=User_" start and
        // the next ']' to read the tag back.
        userInfoResult = "[u][url=" + userInfoResult + "]" + userInfo.username + "[/url][/u]";

        return userInfoResult;
    }

    /// <summary>
    /// Reads the user tag built above: at least six parts, the first ignored.
    /// "User_abc_30_101_2_12345_Guild" gives name abc, level 30, vnum 101, cnum 2, nfguid 12345 and
    /// guild "Guild". Returns false on too few parts or a bad number, with the outs left as set so
    /// far.
    /// </summary>
    public bool ParseUserInfo(string url, out string name, out int level, out int vnum, out int cnum, out long nfguid, out string guildName)
    {
        url = url.Replace("**", "18");

        name = string.Empty;
        level = 0;
        vnum = 0;
        cnum = 0;
        nfguid = 0;
        guildName = null;

        string[] splited = url.Split('_');

        if (splited.Length < 6)
        {
            Debug.LogWarning("[ParseUserInfo] Error! URL=" + url);
            return false;
        }

        try
        {
            name = splited[1];
            level = int.Parse(splited[2]);
            vnum = int.Parse(splited[3]);
            cnum = int.Parse(splited[4]);
            nfguid = long.Parse(splited[5]);

            // Only the seventh part is taken, so a guild name containing '_' comes back cut at its
            // first '_'.
            if (6 < splited.Length)
            {
                guildName = splited[6];
            }

            return true;
        }
        catch (Exception e)
        {
            Debug.LogWarning("[ParseUserInfo] Error! URL=" + url + ":" + e.ToString());
        }

        return false;
    }
    #endregion


    #region 이벤트 메시지 전송 함수들
    /// <summary>
    /// 히어로 승급 시 메시지 전송
    /// 포맷: Text_Chat_HeroPromote
    /// 사용자가 ★1맨드라드를 ★2로 승급했습니다!
    /// </summary>
    public void SendHeroPromote(CharacterInformation ci)
    {
        // Each event sender fills a localized template with the sender tag, hero or item values
        // and a tag body. It sends the result as CustomMessage, so it goes to the channel's CUSTOM
        // topic without a nick field.
        string msgText = Localization.Format("Text_Chat_HeroPromote", BuildUserInfo(), ci.star_rate, Localization.Get(ci.proto.NAME), BuildHeroInfo(ci));
        SendChat(msgText, MessageInfo.Type.CustomMessage);
    }

    /// <summary>
    /// 히어로 한계돌파 시 메시지 전송
    /// 포맷: Text_Chat_HeroLimitBreak
    /// 사용자가 ★1맨드라드를 한계돌파5!
    /// </summary>
    public void SendHeroLimitBreak(CharacterInformation ci)
    {
        string msgText = Localization.Format("Text_Chat_HeroLimitBreak", BuildUserInfo(), ci.trans_fusion_level, Localization.Get(ci.proto.NAME), BuildHeroInfo(ci));
        SendChat(msgText, MessageInfo.Type.CustomMessage);
    }

    /// <summary>
    /// 히어로 획득 시 메시지 전송
    /// 포맷: Text_Chat_GotHero
    /// 사용자가 ★2맨드라드를 Text_Chat_GotHere_TROPHY로 획득!
    /// </summary>
    public void SendGotHero(CharacterInformation ci, SUMMON_TYPE way)
    {
        string msgText = Localization.Format("Text_Chat_GotHero", BuildUserInfo(), ci.star_rate, Localization.Get(ci.proto.NAME), Localization.Get("Text_Chat_GotHero_" + way.ToString()), BuildHeroInfo(ci));
        SendChat(msgText, MessageInfo.Type.CustomMessage);
    }

    /// <summary>
    /// 히어로 각성 시 메시지 전송
    /// 포맷: Text_Chat_HeroAwaken
    /// 사용자가 ★1맨드라드를 각성시켰습니다!
    /// </summary>
    public void SendHeroAwaken(CharacterInformation ci)
    {
        string msgText = Localization.Format("Text_Chat_HeroAwaken", BuildUserInfo(), ci.star_rate, Localization.Get(ci.proto.NAME), BuildHeroInfo(ci));
        SendChat(msgText, MessageInfo.Type.CustomMessage);
    }

    /// <summary>
    /// 아이템 강화 시 메시지 전송
    /// 포맷: Text_Chat_ItemMaxLevel
    /// 사용자가 저주받은 왕의 갑옷을 레벨 20으로 만들었습니다!
    /// </summary>
    public void SendItemMaxLevel(NewItemInformation item)
    {
        string msgText = Localization.Format("Text_Chat_ItemMaxLevel", BuildUserInfo(), item.ITEM_NAME, BuildItemInfo(item));
        SendChat(msgText, MessageInfo.Type.CustomMessage);
    }

    /// <summary>
    /// 히어로 초월 시 메시지 전송
    /// 포맷: Text_Chat_HeroTranscendence
    /// 사용자가 초월을 달성하여 맨드라드가 초월10 레벨이 되었습니다!
    /// </summary>
    public void SendHeroTranscendence(CharacterInformation ci)
    {
        string msgText = Localization.Format("Text_Chat_HeroTranscendence", BuildUserInfo(), ci.trans_level, Localization.Get(ci.proto.NAME), BuildHeroInfo(ci));
        SendChat(msgText, MessageInfo.Type.CustomMessage);
    }
    #endregion

    /// <summary>
    /// On resume from pause, reconnects if the connection or the auth info was lost in the
    /// meantime.
    /// </summary>
    private void OnApplicationPause(bool bPaused)
    {
        if (!bPaused)
        {
            TryConnect();
        }
    }

    /// <summary>
    /// Closes the MQTT client if one exists. A close error is logged, and client is set to null
    /// either way, so the next connect builds a new one.
    /// </summary>
    public void Disconnect()
    {
        if (client != null)
        {
            try
            {
                client.Disconnect();
                Debug.Log("MqttClient::Disconnect()");
            }
            catch (Exception e)
            {
                Debug.LogException(e);
            }
            client = null;
        }
    }
}
