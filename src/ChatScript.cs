/*
 * Runs the chat panel and the one-line chat summary. ChatManager pushes incoming lines into a
 * static queue, and Update moves up to five lines a frame into static all-chat and guild-chat
 * lists capped at MaxLine, then rebuilds the label while the panel is open. Because the lists are
 * static, history survives when this object is recreated. While the panel is closed the newest
 * line shows for three seconds after it arrives. Sending turns "/name text" into a private message
 * and "/cheat" into dev-only commands.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System.Text;

public class ChatScript : MonoBehaviour
{
	public GameObject chatContainer;
	public UILabel channelLabel;
	public UIInput inputObject;
	public UIInput channelInput;
	public UILabel chatObject;
	public GameObject summaryChatContainer;
	public UILabel summaryChatLabel;
	public UIToggle normalChatToggle;
	public UIToggle guildChatToggle;
	public bool summaryChatActive = true;
	public CommonItemPopup itemPopup;
	public CommonHeroPopup heroPopup;
	public UserInfoSlot userPopup;
	public GameObject OffButton;

	/// <summary>
	/// Upper bound for each history list, applied after every batch of new lines.
	/// </summary>
	public static int MaxLine = 50;
	/// <summary>
	/// Filled from ChatManager's callback and drained in Update, so a burst of messages spreads
	/// over frames at five lines each.
	/// </summary>
	protected static Queue<string> textQueue = new Queue<string>();
	protected static List<string> currentChatList = new List<string>();
	protected static List<string> currentGuildChatList = new List<string>();
	public static bool IsOpened = false;
	/// <summary>
	/// Time the last message arrived while the panel was closed; the summary shows for three
	/// seconds after it.
	/// </summary>
	private float lastSummaryChat = 0.0f;
	
	/// <summary>
	/// Registers for incoming messages; OnDestroy removes the same handler, so each registration is
	/// matched by one removal.
	/// </summary>
	public void StartUp()
	{
		ChatManager.Instance().RegisterReciver(OnRecvMessage);
	}

	void OnDestroy()
	{
		ChatManager.Instance().UnregisterReciver(OnRecvMessage);
	}

	void Start()
	{
		// Shrinks the panel on screens narrower than 16:9; a 4:3 screen gives 1.333 / 1.778 =
		// 0.75.
		float fScreenRatio = (float)Screen.width / (float)Screen.height;
		float fTargetRatio = 16.0f / 9.0f;
		
		if (fScreenRatio < fTargetRatio)
		{
			transform.localScale = transform.localScale * (fScreenRatio/fTargetRatio);
		}

		// 0 turns the summary on and 1 turns it off; any other stored value keeps the inspector
		// setting.
		int bActive = PlayerPrefsScript.GetInt("ChatToggleActive", 0);
		if (bActive == 0)
		{
			summaryChatActive = true;
		}
		else if (bActive == 1)
		{
			summaryChatActive = false;
		}
		IsOpened = false;
	}

	void ShowLockMsg(GameObject btn)
	{
		if (UICamera.mainCamera == null)
			return;

		Vector3 pos = btn.transform.position;
		UtilFunctions.CreateTooltipBox(pos, Localization.Get("Text_CantChatting_Tutorial"), true, true, 0, 1.0f, 5.0f);
	}

	/// <summary>
	/// A button press during a tutorial only shows a tooltip; a call without a button skips that
	/// check.
	/// </summary>
	public void Open(GameObject btn = null)
	{
		if(btn != null && TutorialScript.IsPlayingTutorial)
		{
			ShowLockMsg(btn);
			return;
		}

		UILoadManager.Instance().Open(gameObject, true);

		chatContainer.SetActive(true);

		chatContainer.GetComponent<UITweener>().PlayForward();
		
		UpdateChatText();

		ChatManager.Instance().OnOpenChat();
		IsOpened = true;
		RefreshMyGuild();
	}

	public void OnClose()
	{
		IsOpened = false;
		InvokeCloseEnd();
	}

	private void InvokeCloseEnd()
	{
		UILoadManager.Instance().Close(gameObject);
		chatContainer.SetActive(false);
	}

	public void SendChat()
	{
		if (!string.IsNullOrEmpty(inputObject.value))
		{
			// Lines starting with "/cheat" are never sent. Only in dev mode does "showdamage" turn
			// on the DPS display, and five or more arguments run CheatProcess.
			if (inputObject.value.StartsWith("/cheat"))
			{
				string[] chatArgs = inputObject.value.Split(' ');
				if (AssetBundleManager.Instance().devMode && chatArgs.Length > 1 && chatArgs[1].ToLower() == "showdamage")
				{
					Battle.bShowDPS = true;
					return;
				}
				else if( AssetBundleManager.Instance().devMode && chatArgs.Length >= 6 )
				{
					StartCoroutine(CheatProcess(chatArgs));
				}
				return;
			}
			if (inputObject.value.StartsWith("/dump_uiprefab"))
			{
				UtilFunctions.GetPrefabLoadManager().DumpLoadedPrefabs();
			}
			if (inputObject.value.StartsWith("/dump_uiab"))
			{
				UtilFunctions.GetPrefabLoadManager().DumpAssetBundles();
			}

			string chatText = inputObject.value;
			string nickName = null;
			ChatManager.MessageInfo.Type eType = ChatManager.MessageInfo.Type.ChannelChat;

			if(guildChatToggle && guildChatToggle.value)
			{
				eType = ChatManager.MessageInfo.Type.GuildChat;
			}

			// "/name hello" gives an index of 5, so the nickname is "name" and " hello" is sent as
			// a private message, leading space included.
			if (chatText.StartsWith("/"))
			{
				int index = chatText.IndexOf(' ', 1);
				if (0 < index)
				{
					string cmd = chatText.Substring(1, index - 1);
					
					nickName = cmd;
					chatText = chatText.Substring(index);
					eType = ChatManager.MessageInfo.Type.PrivateChat;
				}
			}
			ChatManager.Instance().SendChat(chatText, eType, nickName);
			inputObject.value = string.Empty;
		}
	}

	/// <summary>
	/// Applies the cheat values on the server, then reloads the user, hero, item, rune, gem, summon
	/// and dungeon data in order so local state matches, and asks the player to return to the
	/// lobby.
	/// </summary>
	IEnumerator CheatProcess(string[] args)
	{
		GameObject progress = UtilFunctions.GetLoadingProgress(0);
		yield return StartCoroutine(UserDataManager.Instance().TestSetup(args[1], args[2], args[3], args[4], args[5], delegate(bool r) { return; }));
		yield return StartCoroutine(UserDataManager.Instance().UpdateInfo());
		yield return StartCoroutine(UserDataManager.Instance().GetCharacterInfo(null));
		yield return StartCoroutine(UserDataManager.Instance().GetItems());
		yield return StartCoroutine(UserDataManager.Instance().GetGrinderInformation());
		yield return StartCoroutine(UserDataManager.Instance().GetRunes());
		yield return StartCoroutine(UserDataManager.Instance().GetUserGemInformation());
		yield return StartCoroutine(UserDataManager.Instance().GetUserSummonResourceInformation());
		yield return StartCoroutine(UserDataManager.Instance().GetWorldInfo(WORLD_TYPE.DUNGEON));
		progress.SendMessage("SetDestroy");

		yield return MessageBox.ShowOk("Cheatting! Go to lobby or retry login!!!", delegate(bool r) { return; }, null, 160000, true);
	}

	public void ChangeChannel()
	{
		if (!string.IsNullOrEmpty(channelInput.value))
		{
			ChatManager.Instance().MoveChannel(channelInput.value);
			channelInput.value = string.Empty;
		}
	}

	/// <summary>
	/// Selecting guild chat without a guild shows a message and switches back to normal chat;
	/// either way the label is rebuilt for the selected list.
	/// </summary>
	public void OnToggleChatType(UIToggle toggle)
	{
		if(toggle.value)
		{
			if(toggle == guildChatToggle)
			{
				if(UserDataManager.Instance().userinfo.guildId == 0)
				{
					MessageBox.ShowOk("Text_NoGuildMember", delegate(bool r) { return; });
					normalChatToggle.value = true;
				}
				else
				{
					RefreshMyGuild();
				}
			}
			UpdateChatText();
		}
	}

	public void RefreshMyGuild()
	{
		if(!gameObject.activeSelf || !guildChatToggle.value)
			return;

		StartCoroutine(RefreshMyGuild_co());
	}

	/// <summary>
	/// Refetches the guild. If the user has left (id 0) or moved to another guild, it refreshes the
	/// chat topics, falls back to normal chat after leaving, and redraws.
	/// </summary>
	IEnumerator RefreshMyGuild_co()
	{
		UserDataManager userDataMgr = UserDataManager.Instance();
		long prevGuildID = userDataMgr.userinfo.guildId;
		if (prevGuildID != 0)
		{
			yield return StartCoroutine(userDataMgr.GetGuildInfo(userDataMgr.userinfo.guildId, delegate (GuildInfo info)
			{
				long currentGuildID = userDataMgr.userinfo.guildId;
				bool bLeave = currentGuildID == 0;
				bool bChange = (!bLeave && prevGuildID != currentGuildID);

				if (bLeave || bChange)
				{
					ChatManager.Instance().UpdateTopics();
					if (bLeave) normalChatToggle.value = true;
					UpdateChatText();
				}
			}));
		}
	}

	void OnRecvMessage(string Text)
	{
		textQueue.Enqueue(Text);
		if (!chatContainer.gameObject.activeSelf)
			lastSummaryChat = Time.realtimeSinceStartup;
	}

	/// <summary>
	/// Joins the selected list into the label, each line after a newline. Text longer than the
	/// limit is trimmed from the oldest end of the static list itself, and the method then calls
	/// itself again.
	/// </summary>
	void UpdateChatText()
	{
		bool isGuildChat = (guildChatToggle && guildChatToggle.value) ? true : false;

		List<string> chatList = isGuildChat ? currentGuildChatList : currentChatList;
		System.Text.StringBuilder builder = new System.Text.StringBuilder();
		for (int i = 0; i < chatList.Count; ++i)
		{
			builder.AppendFormat("\n{0}", chatList[i]);
		}

		int effectCount = 4;
		switch(chatObject.effectStyle)
		{
		case UILabel.Effect.None: effectCount = 0; break;
		case UILabel.Effect.Outline: effectCount = 4; break;
		case UILabel.Effect.Outline8: effectCount = 8; break;
		case UILabel.Effect.Shadow: effectCount = 1; break;
		}
		// NGUI draws a copy of the text for each effect pass, so the limit is divided: 16000 with
		// no effect, 3200 with Outline, 1777 with Outline8, 8000 with Shadow.
		int maxTextLength = 16000 / (1 + effectCount);
		if (maxTextLength < builder.Length)
		{
			int exceed = builder.Length - maxTextLength;
			for (int i = 0; i < chatList.Count; ++i)
			{
				// Drops the oldest lines until their lengths cover the excess: limit 3200, length
				// 3300 and lines of 40 and 70 remove both lines. Newlines are not counted, which
				// the recursive call catches.
				exceed -= chatList[i].Length;
				if(0 >= exceed)
				{	// Clean up until exceed remains not enough.
					chatList.RemoveRange(0, i + 1);
					break;
				}
			}
			Debug.Log(string.Format("[ChatScript] Refine text length: {0} -> {1}", builder.Length, maxTextLength - exceed));
			UpdateChatText();
		}
		else
		{
			chatObject.text = builder.ToString();
		}
	}

	void Update()
	{
		if (summaryChatActive && TutorialScript.IsInTutorials)
		{
			OffButton.SetActive(false);
		}
		else
		{
			OffButton.SetActive(true);
		}

		// At most five queued lines are handled per frame.
		int size = Mathf.Min(textQueue.Count, 5);
		if (size > 0)
		{
			for (int i = 0; i < size; ++i)
			{
				string text = textQueue.Dequeue();
				currentChatList.Add(text);

				// A guild line starts with a fixed colour tag followed by the current guild name
				// in brackets; such lines go into both lists.
				string guildTagStr = string.Format("[60A060][{0}]", ChatManager.Instance().chatGuild);
				bool bGuildChat = (0 == text.IndexOf(guildTagStr)) ? true : false;

				if (bGuildChat)
				{
					currentGuildChatList.Add(text);
				}
			}

			if (currentChatList.Count > MaxLine)
			{
				currentChatList.RemoveRange(0, currentChatList.Count - MaxLine);
			}
			if (currentGuildChatList.Count > MaxLine)
			{
				currentGuildChatList.RemoveRange(0, currentGuildChatList.Count - MaxLine);
			}

			if (chatContainer != null && chatContainer.activeSelf)
			{
				UpdateChatText();
			}
		}

		// Shows the newest line only within three seconds of the last message that arrived while
		// the panel was closed.
		if (currentChatList.Count > 0 && !chatContainer.gameObject.activeSelf)
		{
			if (Time.realtimeSinceStartup - lastSummaryChat < 3.0f)
			{
				summaryChatContainer.SetActive(true);
				summaryChatLabel.text = currentChatList[currentChatList.Count - 1];
			}
			else
			{
				summaryChatContainer.SetActive(false);
				summaryChatLabel.text = string.Empty;
			}
		}

		if (!summaryChatActive)
		{
			summaryChatContainer.SetActive(false);
			summaryChatLabel.text = string.Empty;
		}
		
		if (chatContainer != null && chatContainer.activeSelf)
		{
			string channelName = ChatManager.Instance().Channel;
			if (channelName != null)
			{
				string text = string.Format(Localization.Get("Text_Chat_Channel"), channelName);
				channelLabel.text = text;
			}
			else
			{
				channelLabel.text = Localization.Get("Text_Chat_Connecting");
			}
		}

		// A tutorial that starts while the panel is open closes it.
		if (TutorialScript.IsPlayingTutorial && !IsInvoking("InvokeCloseEnd") && chatContainer.activeSelf)
		{
			OnClose();
		}
	}

	public void OnTextClick()
	{
		if (!chatContainer.gameObject.activeSelf)
		{
			return;
		}
		// The word clicked in the label carries a link id, and its prefix picks the popup:
		// "Item_", "Hero_" or "User_", each parsed by ChatManager.
		string Url = chatObject.GetUrlAtPosition(UICamera.lastWorldPosition);
		if (!string.IsNullOrEmpty(Url))
		{
			if (Url.StartsWith("Item_"))
			{
				NewItemInformation itemInfo = ChatManager.Instance().ParseItemInfo(Url);
				if (itemInfo != null)
				{
					itemPopup.gameObject.SetActive(true);
					itemPopup.Initialize(itemInfo);
				}
			}
			else if (Url.StartsWith("Hero_"))
			{
				int vnum, star_rate, level, cnum;
				if (ChatManager.Instance().ParseHeroInfo(Url, out vnum, out star_rate, out level, out cnum))
				{
					heroPopup.gameObject.SetActive(true);
					CharacterInformation info = new CharacterInformation()
					{
						vnum = vnum,
						star_rate = star_rate,
						level = level,
						cnum = cnum
					};
					heroPopup.Initialize(info, true, true, false);
				}
			}
			else if (Url.StartsWith("User_"))
			{
				string nickname, msg;
				int level, partySrl, clsseSrl;
				long leaderID;
				if (ChatManager.Instance().ParseUserInfo(Url, out nickname, out level, out partySrl, out clsseSrl, out leaderID, out msg))
				{
					userPopup.gameObject.SetActive(true);
					userPopup.Initialize(nickname, partySrl, clsseSrl, level, leaderID, msg);
				}
			}
		}
	}

	public void SummaryChatOff()
	{
		StartCoroutine(ProcessChatOff());
	}

	private IEnumerator ProcessChatOff()
	{
		bool bOk = false;
		// The callback value is inverted, so the summary is turned off when ShowYesNo reports
		// false.
		yield return MessageBox.ShowYesNo("Text_Chat_SummaryOnOff", delegate(bool ok) { bOk = !ok; }, "Text_OK", "Text_Cancel");

		if (bOk)
		{
			PlayerPrefsScript.SetInt("ChatToggleActive", 1);
			summaryChatActive = false;
		}

		yield return null;
	}
}
