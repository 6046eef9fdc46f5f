/*
 * Drives the in-game friends screen: tab toggles start coroutines that fetch a friend list from
 * UserDataManager, and RefreshFriends sorts that list and binds it to a recycled pool of at most
 * SlotMax slot objects inside a repeating grid view. The grid calls back into SetDataSlot and
 * SetElementChange while scrolling, and both keep elementViewDic mapping each shown data index to
 * the slot object that displays it. Per-row actions (send heart, request, accept, reject, delete)
 * call the server, then remove the row from slotData and the grid so the two stay index-aligned.
 * Sort and order choices persist in PlayerPrefsScript and are reapplied on every refresh. Several
 * bool flags block a second bulk action from starting while one is still running.
 */
using UnityEngine;
using System;
using System.Linq;
using System.Collections;
using System.Collections.Generic;

public class FriendInfoScript : MonoBehaviour 
{
	/// <summary>
	/// Size of the reusable slot pool; lists longer than this scroll through the same SlotMax slot
	/// objects instead of creating one per entry.
	/// </summary>
	private const int SlotMax = 15;

	/// <summary>
	/// Member names double as saved preference values and as suffixes of "Text_Friend_Sort_"
	/// localization keys, so renaming one breaks both.
	/// </summary>
	public enum SortType
	{
		DEFAULT = 0,
		TIME, HONOR,
	}

	/// <summary>
	/// ASCENDING simply reverses the comparer's natural order, which already puts the "largest"
	/// entry first.
	/// </summary>
	public enum OrderType
	{
		ASCENDING = 0,
		DESCENDING,
	}
	
	public CSUIElementViewGrid_Repeat elementViewScript = null;

	public FriendInfoSlot baseSlot = null;
	
	public KaKaoFriendInfoScript kakaoFriendInfoScript = null;
	
	public GameObject GameFriendContainer = null;
	
	public UIToggle myFriendBtn = null;
	
	public UIToggle recommendFriendBtn = null;
	
	public UIToggle requestsReceivedBtn = null;
	
	public UIToggle requestSentBtn = null;
	
	public UIToggle kakaoFriendBtn = null;
	
	public UIToggle kakaoInviteBtn = null;
	
	public GameObject myFriendMode = null;
	
	public GameObject requestReceiveMode = null;
	
	public GameObject recommendFriendMode = null;
	
	public UILabel notFriendSlotLabel = null;

	public UILabel friendAmountName = null;
	
	public UILabel friendAmount = null;

	// \uD83D\uDC99 Friendship
	public UILabel friendshipAmountName = null;
	public UILabel friendshipAmount = null;

	public GameObject	NewObject = null;
	public GameObject   bottomContainer = null;

	public GameObject sortContainer = null;
	public GameObject sortMenu = null;
	public UILabel sortMenuLabel = null;
	public UILabel orderMenuLabel = null;

	/// <summary>
	/// Overwritten from the "FriendSortType" preference each time GetSortFriendInfo runs.
	/// </summary>
	protected SortType sortType = SortType.DEFAULT;
	protected OrderType orderType = OrderType.DESCENDING;
	protected FriendInfoSlot.FRIEND_MODE currentMode = FriendInfoSlot.FRIEND_MODE.MY_FRIEND;

	/// <summary>
	/// Keys are data indices into slotData currently shown by each slot, not child positions; the
	/// scroll delegates rekey entries as slots are recycled.
	/// </summary>
	protected Dictionary<int, FriendInfoSlot> elementViewDic = null;
	/// <summary>
	/// Sorted list currently bound to the grid; row deletions must remove from it at the same index
	/// passed to DeleteElement.
	/// </summary>
	protected List<FriendInformation> slotData = null;
	/// <summary>
	/// Holds a slot briefly during a two-step swap in SetElementChange, between the call that
	/// stashes it and the call that places it.
	/// </summary>
	public FriendInfoSlot swapSlot;
	/// <summary>
	/// Last tab toggle switched on; OnDelete and ProcessDelete use it to tell which list a row
	/// belongs to.
	/// </summary>
	protected UIToggle prevMenu = null;

	protected bool bFriendRefresh;
	// 하트 보내기 한번만
	protected bool bSendHeartAll;

	// 모두 수락하기 한번만
	protected bool bConfirmAll;

	/// <summary>
	/// Lets OnMyFriends skip the click sound on the automatic first selection; ToLobby sets it back
	/// to true.
	/// </summary>
	private bool bFristShow = true;
	public void Initialize()
	{
		// The dictionary is kept across reopenings and only created once.
		if(elementViewDic == null)
		{
			elementViewDic = new Dictionary<int, FriendInfoSlot>(SlotMax);
		}

		if(UserDataManager.Instance().hasNewFriendEvent)
		{
			NewObject.SetActive(true);
		}
		else
		{
			NewObject.SetActive(false);
		}

		if(UserDataManager.Instance ().userinfo.GuestMode)
		{
			if(kakaoFriendBtn)
			{
				kakaoFriendBtn.gameObject.SetActive(false);
			}

			if(kakaoInviteBtn)
			{
				kakaoInviteBtn.gameObject.SetActive(false);
			}
		}

		// With null data this only updates the friendship label and panel visibility, then returns
		// before touching the grid.
		RefreshFriends(null, FriendInfoSlot.FRIEND_MODE.MY_FRIEND);

		// Switching the toggle on is expected to fire OnMyFriends through its change event; when
		// it is already on, no change occurs, so the load is started directly.
		if(myFriendBtn.value == false)
		{
			myFriendBtn.value = true;
		}
		else
		{
			OnMyFriends(myFriendBtn);
		}

		string sort = PlayerPrefsScript.GetString("FriendSortType", null);
		if (!string.IsNullOrEmpty(sort))
		{
			// Enum.Parse throws if a stored name no longer matches a SortType member.
			this.sortType = (SortType)System.Enum.Parse(typeof(SortType), sort);
		}
		
		string order = PlayerPrefsScript.GetString("FriendOrderType", null);
		if (!string.IsNullOrEmpty(order))
		{
			this.orderType = (OrderType)System.Enum.Parse(typeof(OrderType), order);
		}

		this.sortMenuLabel.text = Localization.Get("Text_Friend_Sort_" + this.sortType.ToString());
		this.orderMenuLabel.text = Localization.Get("Text_Friend_Sort_" + this.orderType.ToString());

		if (this.sortMenu.activeSelf)
			this.sortMenu.SetActive(false);

		bool bCreate = false;

		// Slots are only cloned when the pool is not full, e.g. 0 entries on the first open builds
		// 15 clones.
		if(elementViewDic.Count < SlotMax)
		{
			bCreate = true;
		}

		if(bCreate)
        {
            // The template is switched on while cloning so each clone starts active, then each
            // clone and the template are hidden.
            baseSlot.gameObject.SetActive(true);           
            for (int i = 0; i < SlotMax; ++i)
            {
                GameObject obj = UtilFunctions.MakeClone(baseSlot.gameObject); 
                // Clone names are their pool positions; SetDataSlot and SetElementChange later
                // find slots by matching these names.
                obj.name = i.ToString();
                obj.gameObject.SetActive(false);                

                FriendInfoSlot slotScript = obj.GetComponent<FriendInfoSlot>();
                elementViewDic.Add(i, slotScript);
            }
            baseSlot.gameObject.SetActive(false);
        }
	}

	public void OnUpdateFriendship()
	{
		// \uD83D\uDC99 Friendship
		if (friendshipAmount != null)
		{
			friendshipAmount.text = string.Format("{0}/{1}", UserDataManager.Instance().userinfo.friendshipScore,
			                                               5000);
		}
	}

	/// <summary>
	/// Central redraw: updates labels for mode fm, sorts data, rebuilds elementViewDic from the
	/// grid's children and tells the grid how many rows exist. A null data array only refreshes
	/// panel visibility; an empty one shows the per-mode "no entries" label.
	/// </summary>
	public void RefreshFriends(FriendInformation[] data, FriendInfoSlot.FRIEND_MODE fm)
	{
		this.OnUpdateFriendship();

		OnGameFriendMode();

		if (data == null)
			return;

		currentMode = fm;

		if(data.Length == 0)
		{
			OnNotFriendSlotLabel(fm);			
		}
		else
		{
			notFriendSlotLabel.text = null;
			notFriendSlotLabel.gameObject.SetActive(false);
		}
		
		switch(fm)
		{
		case FriendInfoSlot.FRIEND_MODE.MY_FRIEND:
			{
				friendAmountName.text = Localization.Get("Text_Friend_MyFriend");
				// The friend tab shows the cached friend total from UserDataManager rather than
				// data.Length, against a cap of 100.
				friendAmount.text = string.Format("{0}/{1}", UserDataManager.Instance().friendInfos.Count, 100);
			}
			break;
		case FriendInfoSlot.FRIEND_MODE.REQUESTS_RECEIVED:
			{
				friendAmountName.text = Localization.Get("Text_Friend_Acceptance");
				friendAmount.text = string.Format("{0}/{1}", data.Length, 100);
			}
			break;
		// Covers REQUESTS_SENT and any other mode not listed; RECOMMEND still matches its own case
		// below, since C# switch order does not matter.
		default:
			{
				friendAmountName.text = Localization.Get("Text_Friend_Acceptance");
				friendAmount.text = string.Format("{0}/{1}", data.Length, 100);
			}
			break;
		case FriendInfoSlot.FRIEND_MODE.RECOMMEND:
			{
				friendAmountName.text = null;
				friendAmount.text = null;
			}
			break;
		}
		
		elementViewScript.Initialize();
		
		if(slotData != null) 
		{
			// The old list can be cleared safely because data.ToList() below builds a new list,
			// even when data was copied from this one by ConvertSlotToFriendInfo.
			slotData.Clear();
		}
		
		this.slotData = GetSortFriendInfo(data.ToList());

		elementViewScript.InitDelegate(new CSUIElementView_Repeat.SetDataSlot(SetDataSlot), new CSUIElementView_Repeat.SetSlotChange(SetElementChange), null);
		
		elementViewDic.Clear();
	
		// Every child of the scroll widget is either the hidden template or a pooled clone, and
		// all clones are re-registered here.
		int childCount = elementViewScript.widgetForScroll.transform.childCount;
		
		for(int childNum = 0; childNum < childCount; ++ childNum)
		{
			Transform childObj = elementViewScript.widgetForScroll.transform.GetChild(childNum); 
			
			if(childObj.gameObject.name.Equals(baseSlot.gameObject.name))
			{
				childObj.gameObject.SetActive(false);
			}
			else
			{
				childObj.gameObject.SetActive(true);
				FriendInfoSlot slot = childObj.GetComponent<FriendInfoSlot>();
				// Key is the child position minus one; with the template as the first child, the
				// clone at child 1 gets key 0.
				elementViewDic.Add(childNum - 1, slot);
			}
		}

		// For example 40 entries give 15 active slots and 40 rows; 3 entries give 3 active slots.
		int activeCount = Mathf.Min(SlotMax, this.slotData.Count);

		elementViewScript.InitChild(slotData.Count, activeCount);
						
		int loop = this.slotData.Count;
		// Pool positions past the data length are given type 0 and hidden; positions with data are
		// given type 3.
		for(int i = 0; i < SlotMax; ++i)
		{
			if(loop > i)
			{
                elementViewScript.SetElementType(i, 3);
            }
			else
			{
                elementViewScript.SetElementType(i, 0);
                elementViewScript.SetElement(i, false);
            }
		}

		elementViewScript.scrollView.ResetPosition();

		elementViewScript.UpdateViews();
	}

	/// <summary>
	/// Shows the localized empty-list message for MY_FRIEND, REQUESTS_RECEIVED or REQUESTS_SENT and
	/// hides the label for any other mode.
	/// </summary>
	protected void OnNotFriendSlotLabel(FriendInfoSlot.FRIEND_MODE fm)
	{
		if(fm == FriendInfoSlot.FRIEND_MODE.MY_FRIEND)
		{
			notFriendSlotLabel.gameObject.SetActive(true);
			notFriendSlotLabel.text = Localization.Get("Text_Friend_NotMyFriend");
		}
		else if(fm == FriendInfoSlot.FRIEND_MODE.REQUESTS_RECEIVED)
		{
			notFriendSlotLabel.gameObject.SetActive(true);
			notFriendSlotLabel.text = Localization.Get("Text_Friend_NotRequestReceive");
		}
		else if(fm == FriendInfoSlot.FRIEND_MODE.REQUESTS_SENT)
		{
			notFriendSlotLabel.gameObject.SetActive(true);
			notFriendSlotLabel.text = Localization.Get("Text_Friend_NotRequestSent");
		}
		else
		{
			notFriendSlotLabel.text = null;
			notFriendSlotLabel.gameObject.SetActive(false);
		}
	}
	
	/// <summary>
	/// Bound to the toggle's change event, so it ignores the call made when the toggle turns off.
	/// </summary>
	public void OnMyFriends(UIToggle toggle)
	{
		if(toggle.value)
		{
			if (bFristShow)
			{
				bFristShow = false;
			}
			else
			{
				UISoundManager.Instance().PlaySound(UISoundManager.UISOUNDKEY.UI_BtTouch, Vector3.zero, 1f);
			}
			prevMenu = toggle;
			StartCoroutine(ProcessFriends());
		}
	}

	public void OnRecommendFriends(UIToggle toggle)
	{
		if(toggle.value)
		{
			UISoundManager.Instance().PlaySound(UISoundManager.UISOUNDKEY.UI_BtTouch, Vector3.zero, 1f);
			prevMenu = toggle;
			StartCoroutine(ProcessRecommendFriends());
		}
	}

	public void OnRequestsReceived(UIToggle toggle)
	{
		if(toggle.value)
		{
			UISoundManager.Instance().PlaySound(UISoundManager.UISOUNDKEY.UI_BtTouch, Vector3.zero, 1f);
			prevMenu = toggle;
			StartCoroutine(ProcessRequestsReceived());
		}
	}

	public void OnRequestsSent(UIToggle toggle)
	{
		if(toggle.value)
		{
			UISoundManager.Instance().PlaySound(UISoundManager.UISOUNDKEY.UI_BtTouch, Vector3.zero, 1f);
			prevMenu = toggle;
			StartCoroutine(ProcessRequestSents());
		}
	}

	/// <summary>
	/// Hides the in-game list container and hands the screen to kakaoFriendInfoScript with the
	/// registered friend type; OnGameFriendMode later reverses this.
	/// </summary>
	public void OnKaKaoFriend(UIToggle toggle)
	{
		if(toggle.value)
		{
			UISoundManager.Instance().PlaySound(UISoundManager.UISOUNDKEY.UI_BtTouch, Vector3.zero, 1f);
			prevMenu = toggle;
			
			GameFriendContainer.SetActive(false);
			kakaoFriendInfoScript.gameObject.SetActive(true);

			kakaoFriendInfoScript.Initialize(KakaoPlatform.FriendType.registered);
		}
	}
	
	public void OnKaKaoInvite(UIToggle toggle)
	{
		if(toggle.value)
		{
			UISoundManager.Instance().PlaySound(UISoundManager.UISOUNDKEY.UI_BtTouch, Vector3.zero, 1f);
			prevMenu = toggle;
			
			GameFriendContainer.SetActive(false);
			kakaoFriendInfoScript.gameObject.SetActive(true);

			kakaoFriendInfoScript.Initialize(KakaoPlatform.FriendType.invitable);
		}
	}
	
	/// <summary>
	/// bFriendRefresh blocks repeated presses until ProcessRecommendFriends finishes and clears it.
	/// </summary>
	public void OnFriendRefresh()
	{
		UISoundManager.Instance().PlaySound(UISoundManager.UISOUNDKEY.UI_BtTouch, Vector3.zero, 1f);
		
		if(bFriendRefresh == false)
		{
			bFriendRefresh = true;
			StartCoroutine(ProcessRecommendFriends());
		}
	}
	
	/// <summary>
	/// Hides every mode panel, then re-enables the ones for the first toggle found on, checked in
	/// the order my friends, received, recommend, sent; the sort controls appear only on the
	/// my-friends tab.
	/// </summary>
	public void OnGameFriendMode()
	{
		myFriendMode.SetActive(false);
		requestReceiveMode.SetActive(false);
		recommendFriendMode.SetActive(false);
		bottomContainer.SetActive(true);
		kakaoFriendInfoScript.gameObject.SetActive(false);
		GameFriendContainer.SetActive(true);
		sortContainer.SetActive(false);

		if(myFriendBtn.value)
		{
			myFriendMode.SetActive(true);
			friendAmount.gameObject.SetActive(true);
			sortContainer.SetActive(true);
		}
		else if(requestsReceivedBtn.value)
		{
			requestReceiveMode.SetActive(true);
			friendAmount.gameObject.SetActive(true);
		}
		else if(recommendFriendBtn.value)
		{
			recommendFriendMode.SetActive(true);
			friendAmount.gameObject.SetActive(false);
		}
		else if(requestSentBtn.value)
		{
			friendAmount.gameObject.SetActive(true);
		}
	}
	
	/// <summary>
	/// Each Process coroutine shows a loading object, waits for the server call, waits one extra
	/// frame, redraws, then destroys the loading object with the "SetDestroy" message.
	/// </summary>
	protected IEnumerator ProcessFriends()
	{
		GameObject loading = UtilFunctions.GetLoadingProgress();
		
		yield return StartCoroutine(UserDataManager.Instance().GetGameFriendList());		
		// The friend list comes from the friendInfos cache that GetGameFriendList has just
		// updated, not from a callback.
		FriendInformation[] data = UserDataManager.Instance().friendInfos.Values.ToArray();
		
		yield return null;
		
		RefreshFriends(data, FriendInfoSlot.FRIEND_MODE.MY_FRIEND);
		
		loading.SendMessage("SetDestroy");
	}
	
	protected IEnumerator ProcessRecommendFriends()
	{
		GameObject loading = UtilFunctions.GetLoadingProgress();
		
		FriendInformation[] recommendFriends = null;
		// If the callback never runs, recommendFriends stays null and RefreshFriends only
		// refreshes panels.
		yield return StartCoroutine(UserDataManager.Instance().GetRecommendFriendList(delegate(List<FriendInformation> fi_list) {
			recommendFriends = fi_list.ToArray();
		}));
		
		yield return null;
		
		RefreshFriends(recommendFriends, FriendInfoSlot.FRIEND_MODE.RECOMMEND);
		
		loading.SendMessage("SetDestroy");

		// Cleared only after the redraw so OnFriendRefresh cannot start a second request
		// meanwhile.
		bFriendRefresh = false;
	}
	
	protected IEnumerator ProcessRequestsReceived()
	{
		GameObject loading = UtilFunctions.GetLoadingProgress();
		
		FriendInformation[] receivedFriends = null;
		yield return StartCoroutine(UserDataManager.Instance().GetAddAwaitingList(delegate(List<FriendInformation> fi_list) {
			receivedFriends = fi_list.ToArray();
		}));
		
		yield return null;
		
		RefreshFriends(receivedFriends, FriendInfoSlot.FRIEND_MODE.REQUESTS_RECEIVED);
		
		loading.SendMessage("SetDestroy");
	}
	
	protected IEnumerator ProcessRequestSents()
	{
		GameObject loading = UtilFunctions.GetLoadingProgress();
		
		FriendInformation[] sentFriends = null;
		yield return StartCoroutine(UserDataManager.Instance().GetRequestAddFriendList(delegate(List<FriendInformation> fi_list) {
			sentFriends = fi_list.ToArray();
		}));
		
		yield return null;
		
		RefreshFriends(sentFriends, FriendInfoSlot.FRIEND_MODE.REQUESTS_SENT);
		
		loading.SendMessage("SetDestroy");
	}
	
	public void OnSendHeart(FriendInfoSlot slot)
	{
		// Blocks a send that would push the score past 5000: a score of 4996 gives 5001 and is
		// refused, while 4995 gives exactly 5000 and is allowed.
		if(UserDataManager.Instance ().userinfo.friendshipScore + 5 > 5000)
		{			
			MessageBox.ShowOk(Localization.Get("Text_SendFail_Friendship"), delegate(bool b){});
			return;
		}
		
		UISoundManager.Instance().PlaySound(UISoundManager.UISOUNDKEY.UI_SendFriendship, Vector3.zero, 1f);
		
		StartCoroutine(ProcessSendHeart(slot.friendInfo));
	}
	
	public void OnRequestFriend(FriendInfoSlot slot)
	{
		// Refuses when the cached friend count is already 100; at 99 the check sees 100 and lets
		// the request through.
		if(UserDataManager.Instance().friendInfos.Count + 1 > 100)
		{			
			MessageBox.ShowOk(Localization.Get("MY_FRIEND_OVERFLOW"), delegate(bool b){});
			return;
		}
		
		StartCoroutine(ProcessRequestFriend(slot.friendInfo));
	}
	
	public void OnConfirmRequests(FriendInfoSlot slot)
	{
		if(UserDataManager.Instance().friendInfos.Count + 1 > 100)
		{			
			MessageBox.ShowOk(Localization.Get("MY_FRIEND_OVERFLOW"), delegate(bool b){});
			return;
		}
		
		// true accepts the request; OnDelete reuses ProcessConfirmRequests with false to reject
		// it.
		StartCoroutine(ProcessConfirmRequests(slot.friendInfo, true));
	}
	
	public void OnAllSendHeart()
	{
		if(UserDataManager.Instance ().userinfo.friendshipScore + 5 > 5000)
		{			
			MessageBox.ShowOk(Localization.Get("Text_SendFail_Friendship"), delegate(bool b){});
			return;
		}

		// bSendHeartAll stays true until ProcessAllSendHeart finishes, so extra presses are
		// dropped.
		if(bSendHeartAll == false)
		{
			bSendHeartAll = true;
			StartCoroutine(ProcessAllSendHeart());
		}
	}
	
	public void OnAllConfirmRequests()
	{
		UISoundManager.Instance().PlaySound(UISoundManager.UISOUNDKEY.UI_BtTouch, Vector3.zero, 1f);
		
		if(bConfirmAll == false)
		{
			bConfirmAll = true;
			StartCoroutine(ProcessAllConfirmRequests());
		}
	}
	
	/// <summary>
	/// Sends friendship to every friend in one server call, then marks the visible slots of the
	/// friends whose ids come back.
	/// </summary>
	protected IEnumerator ProcessAllSendHeart()
	{
		GameObject loading = UtilFunctions.GetLoadingProgress();
		
		long[] send_result = null;
		yield return StartCoroutine(UserDataManager.Instance().SendFriendshipMailsToAll(delegate(long[] r) {
			send_result = r;
		}));
		if (send_result != null && send_result.Length > 0)
		{
			int heartCount = 0;
			foreach (long guid in send_result)
			{
				// Only slots keyed 0..slotData.Count-1 are searched, and the first slot holding
				// the returned id wins.
				for (int num = 0; num < this.slotData.Count; ++num)
				{
					if (elementViewDic.ContainsKey(num) && elementViewDic[num].friendInfo != null && elementViewDic[num].friendInfo.nfguid == guid)					
					{
						if (elementViewDic[num].SetHeart() == false)
						{
							heartCount++;
						}
						break;
					}
				}
			}
			
			UISoundManager.Instance().PlaySound(UISoundManager.UISOUNDKEY.UI_SendFriendship, Vector3.zero, 1f);
			// The message reports how many ids the server returned, not how many slots were
			// updated.
			yield return MessageBox.ShowOk(Localization.Format("Text_Friend_AllSend", send_result.Length), delegate(bool b){}, "Text_OK", 16000);
		}
		OnUpdateFriendship();
		
		loading.SendMessage("SetDestroy");
		
		bSendHeartAll = false;
		
		yield return null;
	}
	
	/// <summary>
	/// Accepts the received requests one by one in list order, stopping when the running friend
	/// count would pass 100; a failed answer just skips that row.
	/// </summary>
	protected IEnumerator ProcessAllConfirmRequests()
	{
		GameObject loading = UtilFunctions.GetLoadingProgress();
		
		List<int> deleteIndex = new List<int>();

		// Local count so each success in this loop counts toward the 100 cap without re-reading
		// the cache.
		int FriendCount = UserDataManager.Instance().friendInfos.Count;
		
		bool bSucess;
		for(int index = 0; index < slotData.Count; ++index)
		{
			if(FriendCount + 1 > 100)
			{			
				MessageBox.ShowOk(Localization.Get("MY_FRIEND_OVERFLOW"), delegate(bool b){});
				bConfirmAll = false;
				loading.SendMessage("SetDestroy");
				// Leaving here skips the slotData cleanup below, so rows accepted before the cap
				// stay in slotData.
				yield break;
			}

			bSucess = false;
			yield return StartCoroutine(UserDataManager.Instance().AnswerToFriendAddRequest(true, slotData[index].nfguid, delegate(bool b, string str) {
				bSucess = b;
			}));
			if(bSucess == false)
			{
				continue;
			}

			elementViewScript.DeleteElement(index, true);
			deleteIndex.Add(index);
			FriendCount++;
		}
		// Removal runs from the last recorded index back to the first so earlier indices stay
		// valid; removing index 2 before index 5 would shift the later target.
		for (int index = deleteIndex.Count-1; index > -1; --index)
		{
			int dele = deleteIndex[index];
			slotData.Remove(slotData[dele]);
		}
		if(slotData.Count == 0)
		{
			NewObject.SetActive(false);
			OnNotFriendSlotLabel(FriendInfoSlot.FRIEND_MODE.REQUESTS_RECEIVED);
			// An empty received list also clears the new-friend marker both on screen and in
			// UserDataManager.
			UserDataManager.Instance().hasNewFriendEvent = false;
		}
		
		loading.SendMessage("SetDestroy");
		friendAmount.text = string.Format("{0}/{1}", slotData.Count, 100);
		
		bConfirmAll = false;
		
		yield return null;
	}
	
	/// <summary>
	/// On the received-requests tab a delete means rejecting the request; on other tabs
	/// ProcessDelete handles friends and sent requests.
	/// </summary>
	public void OnDelete(FriendInfoSlot slot)
	{			
		if(prevMenu == requestsReceivedBtn)
		{
			StartCoroutine(ProcessConfirmRequests(slot.friendInfo, false));
		}
		else
		{
			StartCoroutine(ProcessDelete(slot.friendInfo));
		}
	}
	
	protected IEnumerator ProcessSendHeart(FriendInformation fi)
	{
		GameObject loading = UtilFunctions.GetLoadingProgress();
		
		yield return StartCoroutine(UserDataManager.Instance().SendFriendshipMailTo(fi.nfguid, delegate(bool isSuccess) {
		}));
		// Matches by reference, so fi must be the same object that slotData holds.
		int find = this.slotData.FindIndex(f => f == fi);
		if(find > -1)
		{
			this.slotData[find] = fi;
			
			if (this.elementViewDic.ContainsKey(find))
			{
				// The slot is reinitialized so it shows the state fi now holds after the send.
				this.elementViewDic[find].Initialize(fi, FriendInfoSlot.FRIEND_MODE.MY_FRIEND, 0);
			}
		}

		// Friendship seems not to be sent after sending Heart, so manually refresh this value
		OnUpdateFriendship();
		
		loading.SendMessage("SetDestroy");
		
		yield return null;
	}
	
	/// <summary>
	/// Sends a friend request and, on success, removes the person from the current list; a failure
	/// only closes the loading object.
	/// </summary>
	protected IEnumerator ProcessRequestFriend(FriendInformation fi)
	{
		GameObject loading = UtilFunctions.GetLoadingProgress();
		
		bool bsuccess = false;
		yield return StartCoroutine(UserDataManager.Instance().RequestAddFriend(fi.nfguid, delegate(bool isSuccess) {
			bsuccess = isSuccess;
		}));
		
		if(bsuccess == false)
		{
			loading.SendMessage("SetDestroy");
			yield break;
		}
		
		for(int index = 0; index < slotData.Count; ++index)
		{			
			if(slotData[index] == fi)
			{				
				slotData.Remove(slotData[index]);
				
				elementViewScript.DeleteElement(index, true);
				
				break;
			}
		}
		
		if(slotData.Count == 0)
		{
			notFriendSlotLabel.text = null;
			notFriendSlotLabel.gameObject.SetActive(false);
		}
		
		loading.SendMessage("SetDestroy");
		
		yield return null;
	}
	
	/// <summary>
	/// The loading object is only created after a successful answer, so a failed or in-flight
	/// answer shows none and leaves the row in place.
	/// </summary>
	protected IEnumerator ProcessConfirmRequests(FriendInformation fi, bool bAnswer)
	{
		bool bSucess = false;
		yield return StartCoroutine(UserDataManager.Instance().AnswerToFriendAddRequest(bAnswer, fi.nfguid, delegate(bool b, string str) {
			bSucess = b;
		}));
		
		if(bSucess == false)
		{
			yield break;
		}
		
		GameObject loading = UtilFunctions.GetLoadingProgress();
		
		for(int index = 0; index < slotData.Count; ++index)
		{
			if(slotData[index] == fi)
			{				
				slotData.Remove(slotData[index]);				
				elementViewScript.DeleteElement (index, true);				
				break;
			}
		}
		
		if(bAnswer)
		{
			// Accepted requesters join the cached friend list, which the 100-friend checks count.
			UserDataManager.Instance().friendInfos.Add(fi.nfguid, fi);
		}
		
		if(slotData.Count == 0)
		{
			NewObject.SetActive(false);
			OnNotFriendSlotLabel(FriendInfoSlot.FRIEND_MODE.REQUESTS_RECEIVED);
			UserDataManager.Instance().hasNewFriendEvent = false;
		}
		
		loading.SendMessage("SetDestroy");
		friendAmount.text = string.Format("{0}/{1}", slotData.Count, 100);
		
		yield return null;
	}
	
	/// <summary>
	/// On the friends tab it asks for confirmation, deletes on the server and drops the cached
	/// entry; on the sent tab it cancels the request; then it removes the row from slotData and the
	/// grid.
	/// </summary>
	protected IEnumerator ProcessDelete(FriendInformation fi)
	{
		// Taken before any removal so the label can still count down if the cache does not shrink.
		int nFrindCnt = UserDataManager.Instance().friendInfos.Count;
		
		if(prevMenu == myFriendBtn)
		{
			bool bOk = false;
			string msg = string.Format(Localization.Get("Text_FriendSureDelete"), fi.name);
			// bOk is set to the inverse of the value the box passes back, and deletion goes ahead
			// only when bOk is true.
			yield return MessageBox.ShowYesNo (msg, delegate(bool ok){ bOk = !ok;} );
			
			if(bOk == false)
			{
				yield break;
			}
			
			bool bsuccess = true;
			GameObject loading = UtilFunctions.GetLoadingProgress();
			yield return StartCoroutine(UserDataManager.Instance().DeleteFriend(fi.nfguid, delegate(bool isSuccess) {
				bsuccess = isSuccess;
			}));	
			loading.SendMessage("SetDestroy");
			
			if(bsuccess == false)
			{
				yield break;
			}
			
			UserDataManager.Instance().friendInfos.Remove(fi.nfguid);
		}
		else if(prevMenu == requestSentBtn)
		{
			GameObject loading = UtilFunctions.GetLoadingProgress();
			yield return StartCoroutine(UserDataManager.Instance().CancelAddRequest(fi.nfguid));
			loading.SendMessage("SetDestroy");
		}
		
		for(int index = 0; index < slotData.Count; ++index)
		{
			if(slotData[index] == fi)
			{				
				slotData.Remove(slotData[index]);
				
				elementViewScript.DeleteElement(index, true);
				
				break;
			}
		}
		
		if(slotData.Count == 0)
		{			
			if(prevMenu == myFriendBtn)
			{
				OnNotFriendSlotLabel(FriendInfoSlot.FRIEND_MODE.MY_FRIEND);
			}
			else if(prevMenu == requestSentBtn)
			{
				OnNotFriendSlotLabel(FriendInfoSlot.FRIEND_MODE.REQUESTS_SENT);
			}
			else if(prevMenu == requestsReceivedBtn)
			{
				OnNotFriendSlotLabel(FriendInfoSlot.FRIEND_MODE.REQUESTS_RECEIVED);
			}
			else
			{			
				notFriendSlotLabel.text = null;
				notFriendSlotLabel.gameObject.SetActive(false);
			}
		}
		
		if(prevMenu == myFriendBtn)
		{
			// If the cache size did not change, the earlier count is shown minus one, e.g. 10
			// becomes 9; otherwise the new cache size is shown.
			if(nFrindCnt == UserDataManager.Instance().friendInfos.Count)
			{
				nFrindCnt--;
				friendAmount.text = string.Format("{0}/{1}", nFrindCnt, 100);
			}
			else
			{
				friendAmount.text = string.Format("{0}/{1}", UserDataManager.Instance().friendInfos.Count, 100);
			}
		}
		else
		{
			// Other tabs show how many rows are left in the current list.
			friendAmount.text = string.Format("{0}/{1}", slotData.Count, 100);
		}
		
		yield return null;
	}
	
	/// <summary>
	/// Rejects an empty name and the player's own username before starting the search.
	/// </summary>
	public void OnFriendResearch(UIInput input)
	{
		if(string.IsNullOrEmpty(input.value))
		{
			MessageBox.ShowOk(Localization.Get("Text_Friend_IsNullOrEmpty"), delegate(bool b){}, null);
			return;
		}
		
		if(input.value == UserDataManager.Instance().userinfo.username)
		{
			MessageBox.ShowOk(Localization.Get("Text_Friend_MyNameErr"), delegate(bool b){}, null);
			return;
		}
		
		StartCoroutine(FriendSearchProcess(input.value));
	}

	private IEnumerator FriendSearchProcess(string name)
	{
		GameObject loading = UtilFunctions.GetLoadingProgress();
		
		FriendInformation info = null;
		
		yield return StartCoroutine(UserDataManager.Instance().SearchFriend(name, delegate(FriendInformation inInfo) {
			info = inInfo;
		}));

		if(info == null)
		{
			MessageBox.ShowOk(Localization.Get("Text_Friend_NotFind"), delegate(bool b){}, null);
			loading.SendMessage("SetDestroy");
			yield break;
		}

		FriendInformation[] Friends = new FriendInformation[] { info };
		
		// A found player is shown as a single-row list in RECOMMEND mode, so the row offers a
		// friend request.
		RefreshFriends(Friends, FriendInfoSlot.FRIEND_MODE.RECOMMEND);	
		
		loading.SendMessage("SetDestroy");
		
		yield return null;
	}

	public void SetSortMenu(bool bActive)
	{
		if(this.sortMenu != null)
		{
			this.sortMenu.SetActive(bActive);
		}
	}

	public void ShowSortMenu()
	{
		if(this.sortMenu.activeSelf == false)
		{
			SetSortMenu(true);
		}
		else
		{
			SetSortMenu(false);
		}
	}

	/// <summary>
	/// Copies slotData without null entries so a re-sort can call RefreshFriends without fetching
	/// from the server.
	/// </summary>
	protected FriendInformation[] ConvertSlotToFriendInfo()
	{
		List<FriendInformation> list = new List<FriendInformation>();
		foreach(FriendInformation info in this.slotData)
		{
			if(info == null)
				continue;

			list.Add(info);
		}

		return list.ToArray();
	}

	public void SelectSortMenu(GameObject obj)
	{
		// The clicked object's name must contain an underscore with a SortType name after it, e.g.
		// "Sort_TIME" stores "TIME"; GetSortFriendInfo reads that preference back during the
		// refresh.
		string[] names = obj.name.Split('_');

		PlayerPrefsScript.SetString("FriendSortType", names[1]);
		this.sortMenu.SetActive(false);

		string text = "Text_Friend_Sort_" + names[1];
		RefreshFriends(ConvertSlotToFriendInfo(), this.currentMode);
		this.sortMenuLabel.text = Localization.Get(text);
	}

	/// <summary>
	/// Flips the order, saves it and redraws the current list locally.
	/// </summary>
	public void OnOrderSort()
	{
		if (this.orderType == OrderType.ASCENDING)
			this.orderType = OrderType.DESCENDING;
		else
			this.orderType = OrderType.ASCENDING;

		string orderName = this.orderType.ToString();
		PlayerPrefsScript.SetString("FriendOrderType", orderName);

		this.orderMenuLabel.text = Localization.Get("Text_Friend_Sort_" + orderName);
		RefreshFriends(ConvertSlotToFriendInfo(), this.currentMode);
	}

	/// <summary>
	/// Reversed compare so higher levels come first: (5, 3) gives -1 and puts 5 ahead of 3.
	/// </summary>
	protected int CompareForLevel(int a, int b)
	{
		if (a < b)
			return 1;
		else if (a > b)
			return -1;

		return 0;
	}

	/// <summary>
	/// Later play times come first, compared by Ticks.
	/// </summary>
	protected int CompareForTime(DateTime a, DateTime b)
	{
		long a_ticks = a.Ticks;
		long b_ticks = b.Ticks;
		
		if (a_ticks < b_ticks)
			return 1;
		else if (a_ticks > b_ticks)
			return -1;

		return 0;
	}

	/// <summary>
	/// Larger nfguid values come first.
	/// </summary>
	protected int CompareForLatestUser(long a, long b)
	{
		if (a < b)
			return 1;
		else if (a > b)
			return -1;

		return 0;
	}

	/// <summary>
	/// Puts friends whose next send date is now or past ahead of those still waiting; two sendable
	/// or two waiting friends compare as equal.
	/// </summary>
	protected int CompareForSendHeart(DateTime a, DateTime b)
	{
		// 보낼 수 있는 하트가 앞으로
		long a_ticks = a.Ticks - UserDataManager.Instance().Now.Ticks;
		long b_ticks = b.Ticks - UserDataManager.Instance().Now.Ticks;
		
		if (a_ticks <= 0 && 0 < b_ticks)
			return -1;
		else if (0 < a_ticks && b_ticks <= 0)
			return 1;

		return 0;
	}

	/// <summary>
	/// Sorts infos in place by the saved sort type with a chain of tie-breakers, each compare
	/// putting the larger value first, then reverses the whole list for ascending order.
	/// </summary>
	protected List<FriendInformation> GetSortFriendInfo(List<FriendInformation> infos)
	{
		string sort = PlayerPrefsScript.GetString("FriendSortType", null);
		if (!string.IsNullOrEmpty(sort))
		{
			this.sortType = (SortType)System.Enum.Parse(typeof(SortType), sort);
		}

		infos.Sort((FriendInformation x, FriendInformation y) =>
		{
			int diffLevel = CompareForLevel(x.level, y.level);
			int diffTime = CompareForTime(x.lastPlayTime, y.lastPlayTime);
			int diffLatestUser = CompareForLatestUser(x.nfguid, y.nfguid);
			// All four compares are computed for every pair, even when an earlier one already
			// decides the result.
			int diffSendHeart = CompareForSendHeart(x.nextFriendshipSendableDate, y.nextFriendshipSendableDate);
			
			switch(this.sortType)
	        {
	        // Level, then last play time, then nfguid.
	        case SortType.DEFAULT:
		        {
					if (diffLevel != 0)
						return diffLevel;

					if (diffTime != 0)
						return diffTime;
					
					return diffLatestUser;
		        }
			case SortType.TIME:
				{
					if (diffTime != 0)
						return diffTime;
					
					if (diffLevel != 0)
						return diffLevel;
					
					return diffLatestUser;
				}
			// Sendable first, then last play time, then level, then nfguid.
			case SortType.HONOR:
				{
					if (diffSendHeart != 0)
						return diffSendHeart;
					
					if (diffTime != 0)
						return diffTime;
					
					if (diffLevel != 0)
						return diffLevel;
					
					return diffLatestUser;
				}
	        }
	        // Reached only for a sortType outside the three cases, leaving every pair equal.
	        return 0;
		});

		if (this.orderType == OrderType.ASCENDING)
			infos.Reverse();

        return infos;
	}

	public void ToLobby()
	{
		WorldMapScript world = UtilFunctions.GetUIRoot().GetComponent<WorldMapScript>();
		// Reset so that reopening the screen again skips the click sound on the first tab
		// selection.
		bFristShow = true;
		if(world)
		{
			world.CloseFriends();
		}
	}

	#region CSUIFriendInfoGrid_Repeat 델리게이트
	/// <summary>
	/// Grid callback that binds data row index to the recycled child in childs[0], moving that
	/// slot's key from beforeIndex to index. Returns true once a slot is bound and false when index
	/// is past the data or no matching entry is found.
	/// </summary>
	protected bool SetDataSlot(List<GameObject> childs, int index, int beforeIndex)
	{
		if(slotData.Count > index)
		{
			if(beforeIndex > -1 && index != beforeIndex)
			{
				// Rekeys only when index is still free; otherwise two slots would claim the same
				// row and an error is logged instead.
				if(elementViewDic.ContainsKey(beforeIndex) && elementViewDic.ContainsKey(index) == false)
				{
					elementViewDic.Remove(beforeIndex);
					FriendInfoSlot slot = childs[0].GetComponent<FriendInfoSlot>();
					slot.Initialize(slotData[index], currentMode, index);
					elementViewDic.Add(index, slot);
					return true;
				}
				else
				{
					string error = string.Format("Error beforeKey - {0}, index - {1}", index, beforeIndex);
					Debug.Log (error);
				}
			}
			else
			{
				// 만들어진 아이템인 경우
				if(elementViewDic.ContainsKey(index))
				{
					elementViewDic[index].Initialize(slotData[index], currentMode, index);
					return true;
				}
				// 새로 만들어준 아이템
				else
				{
					// With no usable beforeIndex, the slot's dictionary entry is found by
					// comparing GameObject names, which are unique pool positions.
					string objName = childs[0].gameObject.name;
					
					int clearIndex = -1;

					// 데이터 변환
					foreach(KeyValuePair<int, FriendInfoSlot> item in elementViewDic)
					{
						if(item.Value.gameObject.name.Equals(objName))
						{
							clearIndex = item.Key;
							break;
						}
					}
					
					if(clearIndex > -1)
					{						
						elementViewDic.Remove(clearIndex);
						FriendInfoSlot slot = childs[0].GetComponent<FriendInfoSlot>();
						slot.Initialize(slotData[index], currentMode, index);
						elementViewDic.Add(index, slot);
						return true;
					}
					else
					{
						string error = string.Format("Error notKey beforeKey - {0}, index - {1}", index, beforeIndex);
						Debug.Log (error); 
					}
				}
			}
		}
		return false;
	}

	/// <summary>
	/// Grid callback that moves dictionary entries when rows shift. When changeIndex equals
	/// swapIndex the slot at changeIndex is parked in swapSlot and overwritten; a later call with
	/// beforeIndex equal to swapIndex places the parked slot at changeIndex.
	/// </summary>
	protected void SetElementChange(int beforeIndex, int changeIndex, int swapIndex, string _name)
	{
		if(elementViewDic.ContainsKey(beforeIndex))
		{
			if(changeIndex == swapIndex)
			{
				swapSlot = elementViewDic[changeIndex];
				elementViewDic[changeIndex] = elementViewDic[beforeIndex];
			}
			else if(beforeIndex == swapIndex)
			{
				if(swapSlot != null)
				{
					elementViewDic[changeIndex] = swapSlot;
					swapSlot = null;
				}
			}	
			else
			{
				elementViewDic[changeIndex] = elementViewDic[beforeIndex];
			}
		}
		else
		{	
			// When beforeIndex has no entry, the slot is found by its object name and redrawn with
			// the data at beforeIndex.
			int key = -1;
			foreach(KeyValuePair<int, FriendInfoSlot> item in elementViewDic)
			{
				if(item.Value.gameObject.name.Equals(_name))
				{
					key = item.Key;
					break;
				}
			}
			
			if(key > -1)
			{
				if(slotData.Count > beforeIndex)
				{
					elementViewDic[key].Initialize(slotData[beforeIndex], currentMode, beforeIndex);
				}
			}
			else
			{
				string error = string.Format("Error SetElementChange - {0}, index - {1}", beforeIndex, changeIndex);
				Debug.Log (error);					
			}
		}
	}

	/// <summary>
	/// Destroys every pooled slot except the template and empties the dictionary.
	/// </summary>
	public void ClearElement()
	{	
		foreach(KeyValuePair<int, FriendInfoSlot> items in elementViewDic)
		{
			if(items.Value == baseSlot)
			{
				continue;
			}
			NGUITools.Destroy(items.Value.gameObject);
		}
		elementViewDic.Clear();

		int childCount = elementViewScript.widgetForScroll.transform.childCount;
		// More than one remaining child under the scroll widget is logged as an error.
		if(childCount > 1)
		{
			string error = string.Format("delete Error - count {0}", childCount);
			UnityEngine.Debug.LogError(error);
		}
	}

	#endregion
}
