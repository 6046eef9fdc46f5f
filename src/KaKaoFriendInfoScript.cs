/*
 * Runs a two-tab friend panel for the Kakao platform. The registered tab is paged and joined with
 * the game's own friend records; the invitable tab also shows invite-reward progress. Initialize
 * picks the tab, removes earlier cloned slots and starts a coroutine that requests 30 friends,
 * starting at the current slot count. RefreshKaKao then clones a template slot for each friend and
 * adds a view-more button while the total is larger than what is shown. Invites are kept in player
 * prefs under "KakaoInvites" as uuid-to-date entries, and message sends are throttled per uuid in
 * MessageDate.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Text;

using UnityEngine;

using LitJson;

public class KaKaoFriendInfoScript : MonoBehaviour {

	/// <summary>
	/// Template row that is cloned once per friend; it is hidden except while a refresh is cloning
	/// from it.
	/// </summary>
	public KaKaoFriendInfoSlot registeredSlot;
	public GameObject registeredContainer;
	public UILabel regiseredCount;
	public GameObject registeredViewMoreBtn;
	public CSUIElementViewGrid registeredElementView;

	public KaKaoFriendInfoSlot invitableSlot;
	public GameObject invitableContainer;
	public UISlider invitableSlider;
	public UILabel sliderCount;
	public UILabel invitableCurrentCount;
	public GameObject invitableViewMoreBtn;
	public CSUIElementViewGrid invitableElementView;

    public GameObject[] RewardButtons;
	public UISlider InviteSlider;
	public UILabel InviteCount;

	public UIToggle KakaoMsgDisabled;

	/// <summary>
	/// Cloned rows now on screen; its Count doubles as the page offset for the next friends
	/// request.
	/// </summary>
	List<KaKaoFriendInfoSlot> kakaoList = new List<KaKaoFriendInfoSlot>();

	KakaoPlatform.FriendType kakaoType = KakaoPlatform.FriendType.registered;

	/// <summary>
	/// Time of the last successful message per friend uuid, kept in memory only, so it starts empty
	/// for each new instance.
	/// </summary>
	public Dictionary<string, DateTime> MessageDate = new Dictionary<string, DateTime>();

	/// <summary>
	/// Switches tab and reloads from the first page; the template slots are skipped so they survive
	/// while every clone is destroyed.
	/// </summary>
	public void Initialize(KakaoPlatform.FriendType kakaoFriendType) {
		kakaoType = kakaoFriendType;

		SetKaKaoMode(kakaoFriendType);

		foreach (KaKaoFriendInfoSlot slot in this.kakaoList) {
			if (slot == registeredSlot || slot == invitableSlot) {
				continue;
			}

			slot.gameObject.SetActive(false);
			GameObject.Destroy(slot.gameObject);

			if (kakaoType == KakaoPlatform.FriendType.registered) {
				registeredElementView.RemoveItem(slot.gameObject);
			} else if (kakaoType == KakaoPlatform.FriendType.invitable) {
				invitableElementView.RemoveItem(slot.gameObject);
			}
		}
		// Emptying the list makes the next Process coroutine read an offset of 0, so loading
		// restarts from the first friend.
		this.kakaoList.Clear();

		switch (kakaoFriendType) {
			case KakaoPlatform.FriendType.registered:
				registeredElementView.Initialize();
				this.OnRegisteredKaKao();
				registeredElementView.scrollView.ResetPosition();
				break;

			case KakaoPlatform.FriendType.invitable:
				invitableElementView.Initialize();
				this.OnInvitableKaKao();
				invitableElementView.scrollView.ResetPosition();
				break;
		}
	}

	/// <summary>
	/// Appends one page of rows; it does not clear existing ones, so repeated calls build up the
	/// list page by page.
	/// </summary>
	void RefreshKaKao(KakaoPlatform.FriendsInfo data, FriendInformation[] additionalDatas = null) {
		GameObject viewMore = UtilFunctions.GetChildObjectByName(this.gameObject, "ViewMoreBtn(Clone)");

		if (viewMore) {
			viewMore.SetActive(false);
			// Unity's Destroy only takes effect at the end of the frame, so the rename keeps a
			// second name lookup in the same frame from finding this button again.
			viewMore.name = "Deleted";
			GameObject.Destroy(viewMore);
		}

		if (kakaoType == KakaoPlatform.FriendType.registered) {
			registeredSlot.gameObject.SetActive(true);
			registeredElementView.RemoveItem(viewMore);
		} else if (kakaoType == KakaoPlatform.FriendType.invitable) {
			invitableSlot.gameObject.SetActive(true);
			invitableElementView.RemoveItem(viewMore);
		}

		Dictionary<string, DateTime> loadedInvites = null;

		if (kakaoType == KakaoPlatform.FriendType.invitable) {
			string json = PlayerPrefsScript.GetString("KakaoInvites", "{}");
			// Malformed stored JSON is logged and leaves loadedInvites null, so no row is marked
			// as invited and prefs are not rewritten.
			try {
				loadedInvites = JsonMapper.ToObject<Dictionary<string, DateTime>>(json);
			} catch (Exception ex) {
				Debug.LogException(ex);
			}

			if (loadedInvites != null) {
				// Entries 31 or more whole days old are pruned and the map saved back; ToArray
				// snapshots them before removal. An invite aged 30 days 23 hours has Days 30 and
				// stays, while one aged exactly 31 days is removed.
				var removed = loadedInvites.Where(v => 31 <= (UserDataManager.Instance().Now - v.Value).Days).ToArray();
				for (int i = 0; i < removed.Length; ++i) {
					loadedInvites.Remove(removed[i].Key);
				}

				json = JsonMapper.ToJson(loadedInvites);
				PlayerPrefsScript.SetString("KakaoInvites", json);
			}
		}
		
		for (int i = 0; i < data.elements.Length; i++) {
			KakaoPlatform.FriendInfo friend = data.elements[i];

			GameObject newSlot = null;

			if (kakaoType == KakaoPlatform.FriendType.registered) {
				newSlot = UtilFunctions.MakeClone(registeredSlot.gameObject, false);
			} else if (kakaoType == KakaoPlatform.FriendType.invitable) {
				newSlot = UtilFunctions.MakeClone(invitableSlot.gameObject, false);
			}

			KaKaoFriendInfoSlot slot = newSlot.GetComponent<KaKaoFriendInfoSlot>();

			FriendInformation info = null;

			// Extra game records are paired with friends by position; a shorter array leaves the
			// later rows with null info.
			if (additionalDatas != null && i < additionalDatas.Length) {
				info = additionalDatas[i];
			}

			slot.Initialize(friend, info);

			if (loadedInvites != null && loadedInvites.ContainsKey(friend.uuid)) {
				if (slot.inviteButton) {
					slot.inviteButton.SetActive(false);
				}

				if (slot.alreadyInviteButton) {
					slot.alreadyInviteButton.SetActive(true);
				}
			}

			kakaoList.Add(slot);
		}

		if (kakaoType == KakaoPlatform.FriendType.registered) {
			// Compares against all rows loaded so far, across pages: total 75 with 60 shown clones
			// a button, but 60 of 60 does not. The original is enabled only for cloning, so only
			// the clone stays visible.
			if (data.total_count > kakaoList.Count) {
				registeredViewMoreBtn.SetActive(true);
				UtilFunctions.MakeClone(registeredViewMoreBtn, false);
				registeredViewMoreBtn.SetActive(false);
			}
			
			registeredSlot.gameObject.SetActive(false);
			registeredElementView.Reposition();
		} else if (kakaoType == KakaoPlatform.FriendType.invitable) {
			if (data.total_count > kakaoList.Count) {
				invitableViewMoreBtn.SetActive(true);
				UtilFunctions.MakeClone(invitableViewMoreBtn, false);
				invitableViewMoreBtn.SetActive(false);
			}
			
			invitableSlot.gameObject.SetActive(false);
			invitableElementView.Reposition();
		}
	}

	/// <summary>
	/// Hides both tabs, both view-more buttons and both templates, then shows only the container
	/// for the chosen type.
	/// </summary>
	void SetKaKaoMode(KakaoPlatform.FriendType type) {
		registeredContainer.SetActive(false);
		invitableContainer.SetActive(false);
		registeredViewMoreBtn.SetActive(false);
		invitableViewMoreBtn.SetActive(false);
		registeredSlot.gameObject.SetActive(false);
		invitableSlot.gameObject.SetActive(false);

		switch (type) {
			case KakaoPlatform.FriendType.registered:
				registeredContainer.SetActive(true);
				break;

			case KakaoPlatform.FriendType.invitable:
				invitableContainer.SetActive(true);
				break;
		}
	}

	public void OnRegisteredKaKao() {
		StartCoroutine(ProcessRegisteredKaKao());
	}

	public void OnInvitableKaKao() {
		StartCoroutine(ProcessInvitableKaKao());
	}

	/// <summary>
	/// Order is: sync the message toggle, fetch a page, collect Kakao ids as strings, look up
	/// matching game records, then refresh. A failed friends request skips the refresh and only
	/// removes the loading indicator.
	/// </summary>
	IEnumerator ProcessRegisteredKaKao() {
		GameObject loading = UtilFunctions.GetLoadingProgress(0);

		int page_offset = kakaoList.Count;
		int page_limit = 30;

		yield return StartCoroutine(UpdateKakaoMessageDisabled());
		
		KakaoPlatform.FriendsInfo kakaoFriends = null;
		yield return StartCoroutine(KakaoPlatform.Instance().RequestFriends(KakaoPlatform.FriendType.registered, page_offset, page_limit, delegate(KakaoPlatform.FriendsInfo inFriends) {
			kakaoFriends = inFriends;
		}));

		if (kakaoFriends != null) {
			List<string> KIDs = new List<string>();

			for (int i = 0; i < kakaoFriends.elements.Length; ++i) {
				Debug.Log(string.Format("{0}: {1}, {2}, {3}", i, kakaoFriends.elements[i].profile_nickname, kakaoFriends.elements[i].service_user_id, kakaoFriends.elements[i].talk_os));
				KIDs.Add(kakaoFriends.elements[i].id.ToString());
			}

			List<FriendInformation> friendList = null;
			yield return StartCoroutine(UserDataManager.Instance().GetFriendByKIDs(KIDs.ToArray(), delegate(List<FriendInformation> inList) { 
				friendList = inList;
			}));
			
			RefreshKaKao(kakaoFriends, friendList != null ? friendList.ToArray() : null);

			// Shows the platform's total friend count, not how many rows are loaded.
			regiseredCount.text = kakaoFriends.total_count.ToString();
		}

		loading.SendMessage("SetDestroy");
	}

	/// <summary>
	/// Mirrors the account's message-disabled flag into the toggle; the toggle is left as it is
	/// when the request returns null or no toggle is assigned.
	/// </summary>
	IEnumerator UpdateKakaoMessageDisabled() {
		KakaoPlatform.MeInfo meinfo = null;
		yield return StartCoroutine(KakaoPlatform.Instance().RequestMe(delegate(KakaoPlatform.MeInfo info) {
			meinfo = info;
		}));

		if (meinfo != null && KakaoMsgDisabled) {
			KakaoMsgDisabled.value = meinfo.IsMsgDiabled;
		}
	}

	/// <summary>
	/// Recomputes the reward buttons, the count label and the slider from fresh server invite data.
	/// </summary>
	IEnumerator ProcessInvitableKakaoReward() {
		GameObject loading = UtilFunctions.GetLoadingProgress(0);

		yield return StartCoroutine(UpdateKakaoMessageDisabled());
		
		UserDataManager.InviteInfo inviteInfo = null;
		yield return StartCoroutine(UserDataManager.Instance().GetInviteInfo(delegate(UserDataManager.InviteInfo info) {
			inviteInfo = info;
		}));

		if (inviteInfo != null) {
			// Invite counts that unlock each reward, matched by index with RewardButtons;
			// rewardCount is how many have been claimed, in order.
			int[] rewardInviteCount = new int[]{
				1,
				10,
				20,
				30,
				40
			};

			for(int i = 0; i < this.RewardButtons.Length && i < rewardInviteCount.Length; ++i) {
				GameObject go = this.RewardButtons[i];
				if (go)  {
					GameObject receiveButton = UtilFunctions.FindChild(go, "ReceiveButton", true);
					GameObject disableButton = UtilFunctions.FindChild(go, "DisableButton", true);
					GameObject receivedButton = UtilFunctions.FindChild(go, "ReceivedButton", true);

					// Only the next unclaimed tier can be claimable. For example, totalCount 12
					// with rewardCount 1 marks button 0 received and button 1 (needing 10)
					// claimable, and buttons 2 to 4 disabled.
					bool bReceived = i < inviteInfo.rewardCount;
					bool bRewardable = rewardInviteCount[i] <= inviteInfo.totalCount && i == inviteInfo.rewardCount;

					receivedButton.SetActive(bReceived);
					receiveButton.SetActive(bRewardable);
					disableButton.SetActive(!bRewardable && !bReceived);
				}
			}
			
			invitableCurrentCount.text = string.Format(Localization.Get("Text_Friend_KaKao_CurrentInvite"), inviteInfo.totalCount);
			if(InviteSlider) {
				// Progress is measured against the last threshold, 40: 12 invites give 0.3, and 50
				// invites clamp to 1.
				InviteSlider.value = Mathf.Clamp01((float)inviteInfo.totalCount / rewardInviteCount.Last());
			}

			if(InviteCount) {
				InviteCount.text = inviteInfo.totalCount.ToString();
			}
		}

		loading.SendMessage("SetDestroy");
	}

	/// <summary>
	/// The reward panel is refreshed only when the friends request succeeded.
	/// </summary>
	IEnumerator ProcessInvitableKaKao() {
		GameObject loading = UtilFunctions.GetLoadingProgress(0);

		int page_offset = kakaoList.Count;
		int page_limit = 30;

		KakaoPlatform.FriendsInfo kakaoFriends = null;
		yield return StartCoroutine(KakaoPlatform.Instance().RequestFriends(KakaoPlatform.FriendType.invitable, page_offset, page_limit, delegate(KakaoPlatform.FriendsInfo inFriends) {
			kakaoFriends = inFriends;
		}));
		
		if (kakaoFriends != null) {
			for (int i = 0; i < kakaoFriends.elements.Length; ++i) {
				Debug.Log(string.Format("{0}: {1}, {2}, {3}", i, kakaoFriends.elements[i].profile_nickname, kakaoFriends.elements[i].service_user_id, kakaoFriends.elements[i].talk_os));
			}

			RefreshKaKao(kakaoFriends);

			yield return StartCoroutine(ProcessInvitableKakaoReward());
		}

		loading.SendMessage("SetDestroy");
	}

	/// <summary>
	/// Checks that messaging is allowed, asks for confirmation, sends the invite through the server
	/// and then refreshes the reward panel.
	/// </summary>
	IEnumerator ProcessInvite(KaKaoFriendInfoSlot slot) {
		if (!slot.Data.allowed_msg) {
			UtilFunctions.CreateTooltipBox(slot.transform.position, Localization.Get("Err_Kakao_MSG_DISABLED"));
			yield break;
		}

		KakaoPlatform.FriendInfo target = slot.Data;

		bool bInvite = false;
		yield return MessageBox.ShowYesNo(string.Format(Localization.Get("Text_AskInviteKakao"), target.profile_nickname), delegate(bool b) {
			bInvite = !b;	// reverse
		});

		if (!bInvite) {
			yield break;
		}

		GameObject loading = UtilFunctions.GetLoadingProgress(0);

		yield return StartCoroutine(UserDataManager.Instance().InviteKakaoFriend(target.uuid, delegate(UserDataManager.InviteInfo info) {
			// The invite is recorded locally only when the server returns info, which hides
			// the invite button on the next refresh for 31 days; the slot buttons change only on
			// success.
			string json = PlayerPrefsScript.GetString("KakaoInvites", "{}");
			Dictionary<string,DateTime> invites = JsonMapper.ToObject<Dictionary<string,DateTime>>(json);

			if (info != null && !invites.ContainsKey(target.uuid)) {
				invites.Add(target.uuid, UserDataManager.Instance().Now);
			}

			if (info != null) {
				if(slot.inviteButton != null) slot.inviteButton.SetActive(false);
				if(slot.alreadyInviteButton != null) slot.alreadyInviteButton.SetActive(true);
			}
		
			json = JsonMapper.ToJson(invites);
			PlayerPrefsScript.SetString("KakaoInvites", json);
		}));
		
		// Runs after every confirmed invite call, whatever its result, so the count reflects the
		// server.
		yield return StartCoroutine(ProcessInvitableKakaoReward());

		loading.SendMessage("SetDestroy");
	}

	/// <summary>
	/// A second message to the same friend within a minute is refused: one sent 30 seconds ago
	/// gives TotalMinutes 0.5, which is under 1.
	/// </summary>
	IEnumerator ProcessRequestMessage(KaKaoFriendInfoSlot slot) {
		if (MessageDate.ContainsKey(slot.Data.uuid)) {
			TimeSpan diffTime = UserDataManager.Instance().Now - MessageDate[slot.Data.uuid];
			if (1f > diffTime.TotalMinutes) {
				yield return MessageBox.ShowOk("Text_CantSendKakaoMessageNotYet", delegate(bool b) {});
				yield break;
			}
		}

		bool bRequest = false;
		yield return MessageBox.ShowYesNo(string.Format(Localization.Get("Text_AskRequestKakao"), slot.Data.profile_nickname), delegate(bool b) {
			bRequest = !b;	// reverse
		});

		if (!bRequest) {
			yield break;
		}

		GameObject loading = UtilFunctions.GetLoadingProgress(0);

		yield return StartCoroutine(KakaoPlatform.Instance().RequestMessage(slot.Data.uuid, KakaoPlatform.MessageReceiverType.uuid, "247", delegate(bool b) {
			Debug.Log( b ? "Success!" : "Failed!" );
			if (b) {
				// Only a successful send records the time, so a failed send does not start the
				// one-minute wait.
				if (MessageDate.ContainsKey(slot.Data.uuid)) {
					MessageDate[slot.Data.uuid] = UserDataManager.Instance().Now;
				} else {
					MessageDate.Add(slot.Data.uuid, UserDataManager.Instance().Now);
				}
			}
		}));

		// The add-friend request runs only for friends with a game record, and it runs whether or
		// not the message succeeded. The row then switches to the already-requested state.
		if (slot.FriendData != null) {
			bool bsuccess = false;
			yield return StartCoroutine(UserDataManager.Instance().RequestAddFriend(slot.FriendData.nfguid, delegate(bool isSuccess) {
				bsuccess = isSuccess;
			}));

			if (slot.AlreadyRequestButton) {
				slot.AlreadyRequestButton.SetActive(true);
			}

			if (slot.RequestButton) {
				slot.RequestButton.SetActive(false);
			}
		}

		loading.SendMessage("SetDestroy");
	}

	/// <summary>
	/// Visiting is not available; it only shows a "Text_NotYet" tooltip above the visit button.
	/// </summary>
	public void OnKaKaoFriendVisit(KaKaoFriendInfoSlot slot) {
		Debug.Log("OnKaKaoFriendVisit: " + slot.Data.profile_nickname);
		if (slot.visitButton != null) {
			UtilFunctions.CreateTooltipBox(slot.visitButton.transform.position, Localization.Get("Text_NotYet"));
		}
	}

	public void OnKaKaoFriendRequest(KaKaoFriendInfoSlot slot) {
		// Refuses when one more friend would exceed 100: at 99 friends, 100 is allowed; at 100 the
		// overflow box is shown.
		if (UserDataManager.Instance().friendInfos.Count + 1 > 100) {
			MessageBox.ShowOk(Localization.Get("MY_FRIEND_OVERFLOW"), delegate(bool _) {});
			return;
		}

		Debug.Log("OnKaKaoFriendRequest: " + slot.Data.profile_nickname);
		StartCoroutine(ProcessRequestMessage(slot));
	}

	public void OnKaKaoFriendInvitable(KaKaoFriendInfoSlot slot) {
		Debug.Log("OnKaKaoFriendInvitable: " + slot.Data.profile_nickname);
		StartCoroutine(ProcessInvite(slot));
	}

	/// <summary>
	/// Claims the next invite reward, refreshes mail and world-map notices, and hides the loading
	/// indicator before any dialog. The confirmation and button refresh happen only when the server
	/// returned info.
	/// </summary>
	IEnumerator ProcessReceiveReward(GameObject rewardObj){
		
		GameObject loading = UtilFunctions.GetLoadingProgress(0);
		
		UserDataManager.InviteInfo info = null;
		yield return StartCoroutine(UserDataManager.Instance().OpenInviteReward(delegate(UserDataManager.InviteInfo inInfo) {
			info = inInfo;
		}));

		yield return StartCoroutine(UserDataManager.Instance().UpdateMailInfo());
		WorldMapScript worldMapScript = UtilFunctions.GetUIRoot().GetComponent<WorldMapScript>();
		if(worldMapScript!=null)
		{
			worldMapScript.UpdateNotifies();
		}
		
		loading.SendMessage("SetDestroy");

		if (info != null) {
			yield return MessageBox.ShowOk("Text_Kakao_Received_Reward", delegate(bool b) {});
			
			yield return StartCoroutine(ProcessInvitableKakaoReward());
		}
	}

	public void OnKakaoReceiveReward(GameObject rewardObj) {
		Debug.Log("OnKakaoReceiveReward: " + rewardObj.name);
		StartCoroutine(ProcessReceiveReward(rewardObj));
	}

	/// <summary>
	/// Opens the platform's message-block dialog, then reads the setting back into the toggle so it
	/// matches the user's choice.
	/// </summary>
	IEnumerator ProcessMessageDisable() {
		GameObject loading = UtilFunctions.GetLoadingProgress(0);

		yield return StartCoroutine(KakaoPlatform.Instance().ShowMessageBlockDialog());

		yield return StartCoroutine(UpdateKakaoMessageDisabled());

		loading.SendMessage("SetDestroy");
	}

	public void OnKakaoMessageDisable() {
		StartCoroutine(ProcessMessageDisable());
	}
}
