/*
 * Runs the mail window. It plays an open tween, refreshes mail data from UserDataManager, splits
 * mails into a general list and a community list by their rewards, and fills a scroll grid with
 * clones of a template slot. Claiming runs as coroutines: they check currency caps and free hero
 * slots, call the server through UserDataManager, destroy the claimed slots, and then show summon,
 * selection or reward popups one at a time, waiting for each to close. The flags isRecieving,
 * isReceiveAll and bDeleting keep single claims, bulk claims and deletes from overlapping.
 * SetNewMails runs again after changes to refresh the two new-mail badges and the world map
 * notices.
 */
using UnityEngine;
using System;
using System.Linq;
using System.Collections;
using System.Collections.Generic;

using CodeStage.AntiCheat.ObscuredTypes;

public class MailScript : MonoBehaviour
{
	/// <summary>
	/// OnToggleMenu parses a toggle's upper-cased name into this enum, so the menu toggles must be
	/// named after these members.
	/// </summary>
	protected enum MAIL_CATEGORY
	{
		EMAIL_GENERAL,	    // 일반
		EMAIL_COMMUNITY,    // 공동체
	};

	/// <summary>
	/// Initialize maps these by position: index 0 is the general tab and index 1 is the community
	/// tab.
	/// </summary>
	public UIToggle[]				menuToggles;
	public CSUIElementViewGrid 		elementViewScript 			= null;
	/// <summary>
	/// Template slot that UpdateMailList clones once per mail. It is never destroyed and is skipped
	/// when the old list is cleared.
	/// </summary>
	public MailSlot 				listBase 					= null;
	public GameObject 				mailListContainer 			= null;
	public UITweener 				openCloseTween 				= null;
	public MailReaderScript 		mailReaderScript 			= null;
	public GameObject				heroPopup					= null;
	public GameObject               itemPopup                   = null;
	public GameObject               runePopup                   = null;
	public GameObject               etcPopup                   = null;
	
	public GameObject				SummonEffectPrefab			= null;
	public GameObject				SummonJobScrollPrefab		= null;
	public GameObject				SummonChoiceScrollPrefab	= null;
	public GameObject				SelectEquipmentScrollPrefab	= null;
	public GameObject				SelectGrinderScrollPrefab	= null;

	public GameObject 				GeneralNewObject			= null;
	public GameObject				CommunityNewObject			= null;

	/// <summary>
	/// Holds the cloned slots currently shown. Every claim or delete path removes its entries here
	/// as well as from the grid.
	/// </summary>
	protected List<MailSlot>		slotList 					= new List<MailSlot>();
	/// <summary>
	/// Set by UpdateMailList. OnMailReceiveAll reads it to choose between the general bulk claim
	/// and the friendship bulk claim.
	/// </summary>
	protected MAIL_CATEGORY			currentCategory    			= MAIL_CATEGORY.EMAIL_GENERAL;
	/// <summary>
	/// True while a bulk claim coroutine runs. Each exit path of those coroutines clears it, and
	/// OnToggleMenu ignores tab changes while it is set.
	/// </summary>
	protected bool 					isReceiveAll 				= false;
	/// <summary>
	/// True while MailReceiveProcess runs, so a second claim click is dropped instead of queued.
	/// </summary>
	protected bool 					isRecieving 				= false;

	/// <summary>
	/// Serializes DeleteProcess runs: a later delete waits frame by frame until the earlier one
	/// clears this.
	/// </summary>
	private bool 					bDeleting 					= false;

	public void OpenMailMenu()
	{
		if (!gameObject.activeSelf)
		{
			// The window is only registered with the load manager when it is hidden, so reopening
			// an active window just reloads its contents.
			UILoadManager.Instance().Open(gameObject, true);
		}

		StartCoroutine(Initialize());
	}

	private IEnumerator Initialize()
	{
		GameObject Loading = UtilFunctions.GetLoadingProgress(0);
		// The list stays hidden during the tween and the server refresh, and is shown again only
		// once fresh data is in.
		mailListContainer.SetActive(false);

		// Badges are set from cached data first so they show during the open tween, before the
		// server update.
		SetNewMails();

		openCloseTween.PlayForward();
		float playTime = 0.0f;
		// Waits at least the tween's duration in frames. For example, a 0.3 s tween at 60 fps
		// takes about 18 frames.
		while (true)
		{
			if (playTime >= openCloseTween.duration) break;
			playTime += Time.deltaTime;
			yield return null;
		}

		yield return StartCoroutine(UserDataManager.Instance().UpdateMailInfo());

		int index = 0;
		MAIL_CATEGORY category = MAIL_CATEGORY.EMAIL_GENERAL;
		// If both toggles are on, the later one wins. If none is on, the general tab is used.
		foreach (UIToggle toggle in menuToggles)
		{
			if (toggle.value)
			{
				switch (index)
				{
					case 0:	category = MAIL_CATEGORY.EMAIL_GENERAL;		break;
					case 1:	category = MAIL_CATEGORY.EMAIL_COMMUNITY;		break;
				}
			}
			index++;
		}

		mailListContainer.SetActive(true);
		// Started without waiting, so the loading indicator is dismissed while the list is still
		// being built.
		StartCoroutine(UpdateMailList(category));

		Loading.SendMessage("SetDestroy");

		yield return null;
	}

	/// <summary>
	/// A mail counts as community mail only if it has exactly one reward, that reward is
	/// FRIENDSHIP, and leader_vnum is positive. Mails with no rewards, or with two or more, are
	/// always general.
	/// </summary>
	protected bool IsCommunityMail(MailInformation mail)
	{
		if (mail.rewards == null || mail.rewards.Count == 0) return false;
		if (mail.rewards.Count > 1) return false;

		if (mail.rewards[0].reward != CSDataLibrary.REWARD_TYPE.FRIENDSHIP || mail.leader_vnum <= 0) return false;

		return true;
	}

	/// <summary>
	/// A mail is new if it is unread, or if it still carries any reward, even when already read.
	/// </summary>
	protected bool IsNewMail(MailInformation mail)
	{
		if (!mail.isRead) 
			return true;

		if (mail.rewards != null && mail.rewards.Count > 0) 
			return true;
		else
			return false;
	}

	/// <summary>
	/// Recomputes both tab badges from UserDataManager.mailInfos, ignoring expired mails. It stores
	/// the combined result in hasNewMailEvent. Only when something is new does it ask the world
	/// map, if present, to refresh its notices.
	/// </summary>
	protected void SetNewMails()
	{
		bool normalmaillist = false;
		bool communitymaillist = false;

		GeneralNewObject.SetActive ( false );

		CommunityNewObject.SetActive ( false );

		// Both loops stop at the first match, since only the existence of a new mail matters here.
		foreach (KeyValuePair<long, MailInformation> info in UserDataManager.Instance().mailInfos)
		{
			if (!IsCommunityMail(info.Value) && IsNewMail(info.Value) && !info.Value.EXPIRED)
			{
				normalmaillist = true;
				break;
			}
		}

		foreach (KeyValuePair<long, MailInformation> info in UserDataManager.Instance().mailInfos )
		{
			if (IsCommunityMail (info.Value) && IsNewMail (info.Value) && !info.Value.EXPIRED) 
			{
				communitymaillist = true;
				break;
			}
		} 

		if (normalmaillist == true)
			GeneralNewObject.SetActive ( true );

		if (communitymaillist == true)
			CommunityNewObject.SetActive ( true );
 
		if(normalmaillist == false && communitymaillist == false)
			UserDataManager.Instance().hasNewMailEvent = false;
		else
		{
			UserDataManager.Instance().hasNewMailEvent = true;

			WorldMapScript WorldmapScript = UtilFunctions.GetUIRoot().GetComponent<WorldMapScript>();
			if ( WorldmapScript != null )
				WorldmapScript.UpdateNotifies();
		}
	}

	public void OnToggleMenu(UIToggle toggle)
	{
		if (isRecieving || isReceiveAll)
		{
			return;
		}

		// Enum.Parse throws if the upper-cased toggle name matches no member. For example, a
		// toggle named "email_community" becomes EMAIL_COMMUNITY.
		MAIL_CATEGORY category =(MAIL_CATEGORY)Enum.Parse(typeof(MAIL_CATEGORY), toggle.name.ToUpper());
		// Toggle groups also raise this callback for the toggle being switched off, so only the
		// newly selected one rebuilds the list.
		if (toggle.value)
		{
			StartCoroutine(UpdateMailList(category));
		}
	}

	/// <summary>
	/// Rebuilds the grid for one category: it destroys the old clones, collects the non-expired
	/// mails of that category, and clones the template once per mail.
	/// </summary>
	private IEnumerator UpdateMailList(MAIL_CATEGORY category)
	{
		currentCategory = category;

		foreach (MailSlot slot in slotList)
		{
			if (slot == listBase) continue;
			slot.gameObject.SetActive(false);
			Destroy(slot.gameObject);
		}
		// Clearing happens before filtering, so a category with no mails leaves an empty list. In
		// that case the early exit below skips SetNewMails.
		slotList.Clear();

		List<MailInformation> mails = new List<MailInformation>(100);
		switch (category)
		{
			case MAIL_CATEGORY.EMAIL_GENERAL:
				foreach (KeyValuePair<long, MailInformation> mail in UserDataManager.Instance().mailInfos)
				{
					if (!IsCommunityMail(mail.Value) && !mail.Value.EXPIRED) 
						mails.Add(mail.Value);
				}
				break;

			case MAIL_CATEGORY.EMAIL_COMMUNITY:
				foreach (KeyValuePair<long, MailInformation> mail in UserDataManager.Instance().mailInfos)
				{
					if (IsCommunityMail(mail.Value) && !mail.Value.EXPIRED) 
						mails.Add(mail.Value);
				}
				break;
		}

		if (mails.Count == 0)
			yield break;

		// The template is active only while clones are made. It is hidden again afterwards, so it
		// never shows as a row itself.
		listBase.gameObject.SetActive(true);
		// The grid is reset before cloning, and Reposition plus ResetPosition below lay out the
		// new rows and scroll back to the top.
		elementViewScript.Initialize();
		foreach (MailInformation mail in mails)
		{
			GameObject newMail = UtilFunctions.MakeClone(listBase.gameObject, false);
			MailSlot  mailslot = newMail.GetComponent<MailSlot>();
			mailslot.Initialize(mail);
			slotList.Add(mailslot);
		}
		listBase.gameObject.SetActive(false);

		elementViewScript.Reposition();
		elementViewScript.scrollView.ResetPosition();

		SetNewMails();

		yield return null;
	}

	public void OnMailReceiveForMailSlot(MailSlot mail)
	{
		if (!isRecieving)
		{
			isRecieving = true;
			StartCoroutine(MailReceiveProcess(mail.mailInfo));
		}
	}

	public void OnMailReceive(MailInformation mailInfo)
	{
		if (!isRecieving)
		{
			isRecieving = true;
			StartCoroutine(MailReceiveProcess(mailInfo));
		}
	}

	/// <summary>
	/// Ignored when the list is empty or a bulk claim is already running. Which claim runs depends
	/// on the tab last shown.
	/// </summary>
	public void OnMailReceiveAll()
	{
		if (slotList.Count == 0)
		{
			return;
		}

		if ( !isReceiveAll )
		{
			isReceiveAll = true;

			if (currentCategory == MAIL_CATEGORY.EMAIL_GENERAL)
			{
				StartCoroutine(AllMailRecieveProcess());
			}
			else if (currentCategory == MAIL_CATEGORY.EMAIL_COMMUNITY)
			{
				StartCoroutine( AllMailRecieveHeartProcess() );
			}
		}
	}

	/// <summary>
	/// Claims every friendship mail in one server call. It removes the slots whose ids the server
	/// returns and shows the total friendship gained.
	/// </summary>
	private IEnumerator AllMailRecieveHeartProcess()
	{
		// 5000 is the same friendship cap that CheckUserDataExceed uses, so a full score stops
		// here without a server call.
		if (UserDataManager.Instance().userinfo.friendshipScore == 5000)
		{
			yield return MessageBox.ShowOk ("Text_GetFail_Friendship", ( b ) => { }, "Text_OK", 16000, false);
			
			isReceiveAll = false;
			yield break;
		}

		GameObject loading = UtilFunctions.GetLoadingProgress(0);
		long[] a_arrMailID = null;

		bool bSucceed = false;

		RewardInformation recievedRewards = null;

		// The callback fills the locals. They are read only after the coroutine finishes, because
		// of the yield return.
		yield return StartCoroutine( UserDataManager.Instance().GetFriendshipMailsToAll ( (bResult, GetMails, Reward) => {
			
			bSucceed = bResult;

			a_arrMailID = GetMails;
			recievedRewards = Reward;
		}) );

		if (bSucceed)
		{
			List<MailSlot> tempList = new List<MailSlot>();

			// Only slots whose mail id is in the returned array are removed. Mails the server did
			// not claim stay in the list.
			foreach (MailSlot slot in slotList)
			{
				bool bOk = false;

				for (int i = 0; i < a_arrMailID.Length; ++i)
				{
					if (slot.mailInfo.id == a_arrMailID[i])
					{
						bOk = true;
						break;
					}
				}

				if (!bOk) continue;

				slot.gameObject.SetActive(false);
				Destroy(slot.gameObject);
				slot.name = "Deleted";

				elementViewScript.RemoveItem(slot.gameObject);
				elementViewScript.Reposition ();

				// Slots are collected and removed from slotList after the loop, because removing
				// from a list while a foreach walks it throws.
				tempList.Add(slot);
			}
			
			foreach (MailSlot slot in tempList)
			{
				slotList.Remove(slot);
			}

			SetNewMails();

			loading.SendMessage("SetDestroy");

			UISoundManager.Instance().PlaySound(UISoundManager.UISOUNDKEY.UI_SendFriendship, Vector3.zero, 1f);

			yield return MessageBox.ShowOk(Localization.Format( "Text_FriendShipScore_AllGet", recievedRewards.FRIENDSHIP ), ( b ) => { }, "Text_OK", 16000, false);
		}
		else
		{
			loading.SendMessage("SetDestroy");
			yield return MessageBox.ShowOk(Localization.Get("Text_FriendShipScore_Fail"), ( b ) => { }, "Text_OK", 16000, false);
		}

		isReceiveAll = false;

		yield return null;
	}

	/// <summary>
	/// Claims in one batch every general mail that has exactly one reward, that is not yet claimed,
	/// and whose reward needs no selection screen. Mails that would break a currency cap or the
	/// free hero slots are skipped.
	/// </summary>
	private IEnumerator AllMailRecieveProcess()
	{
		List<long> mailIDs = new List<long>();
		List<MailSlot> tempList = new List<MailSlot>();
		foreach (MailSlot slot in slotList)
		{
			// Mails with several rewards are left for single claims, where each reward can be
			// handled in turn.
			if (!slot.mailInfo.gotReward && slot.mailInfo.rewards != null && slot.mailInfo.rewards.Count == 1)
			{
				bool bIgnoreMail = false;
				foreach (RewardInfo reward in slot.mailInfo.rewards)
				{
					// These reward types open a summon or selection screen when claimed alone, so
					// the batch claim skips them.
					if (reward.reward == CSDataLibrary.REWARD_TYPE.EVENT_SCROLL ||
						reward.reward == CSDataLibrary.REWARD_TYPE.JOB_SCROLL ||
						reward.reward == CSDataLibrary.REWARD_TYPE.SELECT_SCROLL ||
						reward.reward == CSDataLibrary.REWARD_TYPE.SELECT_ITEM_SWORD || reward.reward == CSDataLibrary.REWARD_TYPE.SELECT_ITEM_PLATE || reward.reward == CSDataLibrary.REWARD_TYPE.SELECT_ITEM_ROBE || reward.reward == CSDataLibrary.REWARD_TYPE.SELECT_ITEM_EARRING || reward.reward == CSDataLibrary.REWARD_TYPE.SELECT_ITEM_NECKLACE || reward.reward == CSDataLibrary.REWARD_TYPE.SELECT_ITEM_RING || reward.reward == CSDataLibrary.REWARD_TYPE.SELECT_GRINDER )
					{
						bIgnoreMail = true;
						break;
					}
				}

				if (bIgnoreMail)
					continue;

				// Each check shows its own message box when it fails, so several skipped mails can
				// show several boxes.
				if (CheckUserDataExceed(slot.mailInfo) || CheckUserHeroExceed(slot.mailInfo)) continue;

				mailIDs.Add(slot.mailInfo.id);
				tempList.Add(slot);
			}
		}

		// If nothing qualifies, the flag is cleared and no request is sent.
		if (mailIDs.Count == 0)
		{
			isReceiveAll = false;
			yield break;
		}

		GameObject loading = UtilFunctions.GetLoadingProgress(0);

		RewardInformation recievedRewards = null;
		yield return StartCoroutine(UserDataManager.Instance().GetMailRewards(mailIDs,
			(RewardInformation result) =>
			{
				recievedRewards = result;
			}));
		loading.SendMessage("SetDestroy");


		// Only the slots chosen before the request are removed. The result passed to the callback
		// is not used to decide which slots to remove.
		foreach (MailSlot slot in tempList)
		{
			slot.gameObject.SetActive(false);
			Destroy(slot.gameObject);
			slot.name = "Deleted";

			elementViewScript.RemoveItem(slot.gameObject);
			elementViewScript.Reposition();

			slotList.Remove(slot);
		}
		SetNewMails();

		// The popups run one after another. Each waits until every popup of its kind is closed,
		// and the flag is cleared only after the last one.
		if (recievedRewards != null && recievedRewards.ITEM != null)
		{
			yield return StartCoroutine(OpenRewardItemGachaPopup(recievedRewards.ITEM.ToArray()));
		}

		if (recievedRewards != null && recievedRewards.GRINDER != null && etcPopup != null)
		{
			yield return StartCoroutine(OpenRewardGrinderGachaPopup(recievedRewards.GRINDER.ToArray()));
		}

		if (recievedRewards != null && recievedRewards.RUNE != null && runePopup != null)
		{
			yield return StartCoroutine(OpenRewardRuneGachaPopup(recievedRewards.RUNE.ToArray()));
		}

		isReceiveAll = false;
	}

	/// <summary>
	/// Claims one mail. It checks caps first, marks the mail read, then either claims the rewards
	/// directly or leaves the mail for a selection screen.
	/// </summary>
	private IEnumerator MailReceiveProcess(MailInformation mailInfo)
	{
		// When either check fails, the mail is not even marked read.
		if (CheckUserDataExceed(mailInfo) || CheckUserHeroExceed(mailInfo))
		{
			isRecieving = false;
			yield break;
		}

		GameObject loading = UtilFunctions.GetLoadingProgress(0);

		// 메일 확인
		yield return StartCoroutine(UserDataManager.Instance().ReadMail(mailInfo.id));

		RewardInformation recievedRewards = null;
		bool    bPendingReward = false;
		// Any reward that needs a choice keeps the whole mail unclaimed here. The opened screen
		// receives the mail and handles the claim itself.
		foreach (RewardInfo reward in mailInfo.rewards)
		{
			if (reward.reward == CSDataLibrary.REWARD_TYPE.JOB_SCROLL ||
				reward.reward == CSDataLibrary.REWARD_TYPE.SELECT_SCROLL ||
				reward.reward == CSDataLibrary.REWARD_TYPE.SELECT_ITEM_SWORD || reward.reward == CSDataLibrary.REWARD_TYPE.SELECT_ITEM_PLATE || reward.reward == CSDataLibrary.REWARD_TYPE.SELECT_ITEM_ROBE || reward.reward == CSDataLibrary.REWARD_TYPE.SELECT_ITEM_EARRING || reward.reward == CSDataLibrary.REWARD_TYPE.SELECT_ITEM_NECKLACE || reward.reward == CSDataLibrary.REWARD_TYPE.SELECT_ITEM_RING || reward.reward == CSDataLibrary.REWARD_TYPE.SELECT_GRINDER )
			{
				bPendingReward = true;
				break;
			}
		}

		if (!bPendingReward)
		{
			yield return StartCoroutine(UserDataManager.Instance().GetMailReward(mailInfo.id, 
				(RewardInformation result) =>
				{
					recievedRewards = result;
				},null));

			// The foreach can remove from slotList here only because the break right after ends
			// the loop.
			foreach (MailSlot slot in slotList)
			{
				if (slot.mailInfo.id == mailInfo.id)
				{
					slot.gameObject.SetActive(false);
					Destroy(slot.gameObject);
					slot.name = "Deleted";
					slotList.Remove(slot);

					elementViewScript.RemoveItem(slot.gameObject);
					
					break;
				}
			}
		}
		elementViewScript.Reposition();

		loading.SendMessage("SetDestroy");
		
		SetNewMails();
		

		// For event scrolls, one summon effect is shown per hero the server returned. Each must be
		// destroyed before the next one starts. Unity reports a destroyed object as null, which
		// ends the wait.
		if (SummonEffectPrefab)
		{
			foreach (RewardInfo info in mailInfo.rewards)
			{
				if (info.reward == CSDataLibrary.REWARD_TYPE.EVENT_SCROLL)
				{
					if (recievedRewards != null && recievedRewards.HERO != null)
					{
						foreach (CharacterInformation reward in recievedRewards.HERO)
						{
							GameObject go = UtilFunctions.MakeClone(SummonEffectPrefab, true);
							if (go)
							{
								CriticalSummonScript script = go.GetComponent<CriticalSummonScript>();
								if (script)
								{
									script.Initialize(reward, null, SUMMON_TYPE.EVENT_SCROLL, null);
								}

								go.SetActive(true);
							}
							while (go != null)
							{
								yield return null;
							}
						}
					}
					
				}
			}
		}

		// Each selection screen opens in turn, and the next reward waits until the previous screen
		// object is destroyed.
		foreach (RewardInfo info in mailInfo.rewards)
		{
			if (info.reward == CSDataLibrary.REWARD_TYPE.JOB_SCROLL && SummonJobScrollPrefab != null)
			{
				GameObject go = UtilFunctions.MakeClone(SummonJobScrollPrefab, true);

				if (go)
				{
					go.transform.parent = UtilFunctions.GetUIRoot().transform;
					go.transform.localPosition = SummonJobScrollPrefab.transform.localPosition;
					go.transform.localRotation = SummonJobScrollPrefab.transform.localRotation;
					go.transform.localScale = SummonJobScrollPrefab.transform.localScale;

					SummonJobScript script = go.GetComponent<SummonJobScript>();

					if (script)
					{
						script.Initialize(mailInfo);
					}

	                UILoadManager.Instance().Open(go, false);
				}

				// The wait also runs when the clone failed: go is null then and the loop ends at
				// once.
				while (go != null)
				{
					yield return null;
				}
			}
			else if (info.reward == CSDataLibrary.REWARD_TYPE.SELECT_SCROLL && SummonChoiceScrollPrefab != null)
			{
				GameObject go = UtilFunctions.MakeClone(SummonChoiceScrollPrefab, true);

				if (go)
				{
					go.transform.parent = UtilFunctions.GetUIRoot().transform;
					go.transform.localPosition = SummonJobScrollPrefab.transform.localPosition;
					go.transform.localRotation = SummonJobScrollPrefab.transform.localRotation;
					go.transform.localScale = SummonJobScrollPrefab.transform.localScale;

					SummonSelectScript script = go.GetComponent<SummonSelectScript>();
					if (script)
					{
						script.Initialize(mailInfo);
					}

					UILoadManager.Instance().Open(go, false);
				}

				while (go != null)
				{
					yield return null;
				}
			}
			else if (info.reward == CSDataLibrary.REWARD_TYPE.SELECT_ITEM_SWORD || info.reward == CSDataLibrary.REWARD_TYPE.SELECT_ITEM_PLATE || info.reward == CSDataLibrary.REWARD_TYPE.SELECT_ITEM_ROBE || 
					info.reward == CSDataLibrary.REWARD_TYPE.SELECT_ITEM_EARRING || info.reward == CSDataLibrary.REWARD_TYPE.SELECT_ITEM_NECKLACE || info.reward == CSDataLibrary.REWARD_TYPE.SELECT_ITEM_RING)
			{
				if (SelectEquipmentScrollPrefab != null)
				{
					GameObject go = UtilFunctions.MakeClone(SelectEquipmentScrollPrefab, true);

					if (go)
					{
						go.transform.parent = UtilFunctions.GetUIRoot().transform;
						go.transform.localPosition = SelectEquipmentScrollPrefab.transform.localPosition;
						go.transform.localRotation = SelectEquipmentScrollPrefab.transform.localRotation;
						go.transform.localScale = SelectEquipmentScrollPrefab.transform.localScale;

						SelectEquipmentScrollScript script = go.GetComponent<SelectEquipmentScrollScript>();
						if (script)
						{
							script.Initialize(mailInfo);
						}

						UILoadManager.Instance().Open(go, false);
					}

					while (go != null)
					{
						yield return null;
					}
				}
			}
			else if ( info.reward == CSDataLibrary.REWARD_TYPE.SELECT_GRINDER && SelectGrinderScrollPrefab != null)
			{
				GameObject go = UtilFunctions.MakeClone(SelectGrinderScrollPrefab, true);

				if (go)
				{
					go.transform.parent = UtilFunctions.GetUIRoot().transform;
					go.transform.localPosition = SelectGrinderScrollPrefab.transform.localPosition;
					go.transform.localRotation = SelectGrinderScrollPrefab.transform.localRotation;
					go.transform.localScale = SelectGrinderScrollPrefab.transform.localScale;

					SelectGrinderScrollScript script = go.GetComponent<SelectGrinderScrollScript>();
					if (script)
					{
						script.Initialize(mailInfo);
					}

					UILoadManager.Instance().Open(go, false);
				}

				while (go != null)
				{
					yield return null;
				}
			}
					
		}

		if (recievedRewards != null && recievedRewards.ITEM != null && itemPopup != null)
		{
			yield return StartCoroutine(OpenRewardItemGachaPopup(recievedRewards.ITEM.ToArray()));
		}

		if (recievedRewards != null && recievedRewards.GRINDER != null && etcPopup != null)
		{
			yield return StartCoroutine(OpenRewardGrinderGachaPopup(recievedRewards.GRINDER.ToArray()));
		}

		if (recievedRewards != null && recievedRewards.RUNE != null && runePopup != null)
		{
			yield return StartCoroutine(OpenRewardRuneGachaPopup(recievedRewards.RUNE.ToArray()));
		}

		// The flag is cleared before the refresh, so the reopened list accepts claims again.
		isRecieving = false;

		// A mail with a pending choice was not removed above, so the whole window reloads to
		// reflect what the selection screen claimed.
		if (bPendingReward)
		{
			StartCoroutine(Initialize());
		}

		yield return null;
	}

	/// <summary>
	/// Shows one item popup per received item, in order. The next one waits until the current popup
	/// deactivates itself.
	/// </summary>
	private IEnumerator OpenRewardItemGachaPopup(NewItemInformation[] items)
	{
		foreach ( NewItemInformation item in items )
		{
			GameObject newInst = UtilFunctions.MakeClone(itemPopup, true);

			newInst.transform.parent = UtilFunctions.GetUIRoot().transform;
			newInst.transform.localPosition = itemPopup.transform.localPosition;
			newInst.transform.localScale = itemPopup.transform.localScale;
			newInst.transform.localRotation = itemPopup.transform.localRotation;

			CommonItemPopup newComp = newInst.GetComponent<CommonItemPopup>();
			newComp.Initialize(item);

			while (newInst.activeSelf)
			{
				yield return null;
			}
		}
	}

	private IEnumerator OpenRewardGrinderGachaPopup(GrinderInformation[] grinders)
	{
		foreach (GrinderInformation grinder in grinders)
		{
			GameObject newInst = UtilFunctions.MakeClone(etcPopup, true);

			newInst.transform.parent = UtilFunctions.GetUIRoot().transform;
			newInst.transform.localPosition = etcPopup.transform.localPosition;
			newInst.transform.localScale = etcPopup.transform.localScale;
			newInst.transform.localRotation = etcPopup.transform.localRotation;

			CommonEtcPopup newComp = newInst.GetComponent<CommonEtcPopup>();
			// The grinder popup gets the reward type and the grinder id as a string, not the full
			// grinder record.
			newComp.Initialize(CSDataLibrary.REWARD_TYPE.GRINDER, grinder.grinder_id.ToString());

			while (newInst.activeSelf)
			{
				yield return null;
			}
		}

		yield return null;
	}

	private IEnumerator OpenRewardRuneGachaPopup(RuneInformation[] runes)
	{
		foreach (RuneInformation rune in runes)
		{
			GameObject newInst = UtilFunctions.MakeClone(runePopup, true);

			// Depth 1000 puts the rune popup's panel above the mail window's panels.
			UIPanel panel = newInst.GetComponent<UIPanel>();
			if (panel)
				panel.depth = 1000;

			newInst.transform.parent = UtilFunctions.GetUIRoot().transform;
			newInst.transform.localPosition = etcPopup.transform.localPosition;
			newInst.transform.localScale = etcPopup.transform.localScale;
			newInst.transform.localRotation = etcPopup.transform.localRotation;

			CommonRunePopup newComp = newInst.GetComponent<CommonRunePopup>();
			newComp.Initialize(rune);

			while (newInst.activeSelf)
			{
				yield return null;
			}
		}

		yield return null;
	}

	/// <summary>
	/// Counts rewards that add a hero: HERO, EVENT_SCROLL, JOB_SCROLL and SELECT_SCROLL each count
	/// as one. It blocks the claim when there are fewer empty hero slots than that. For example, 1
	/// empty slot and a mail with HERO plus JOB_SCROLL gives 2, so the claim is blocked. Null
	/// reward entries are skipped.
	/// </summary>
	protected bool CheckUserHeroExceed(MailInformation mailInfo)
	{
		int EmptyHeroCount = UserDataManager.Instance().HeroSlotEmptyCount; 

		int nGainHeroCount = 0;
		foreach ( RewardInfo reward in mailInfo.rewards )
		{
			if (reward == null) continue;

			if (reward.reward == CSDataLibrary.REWARD_TYPE.HERO ||
				reward.reward == CSDataLibrary.REWARD_TYPE.EVENT_SCROLL ||
				reward.reward == CSDataLibrary.REWARD_TYPE.JOB_SCROLL ||
				reward.reward == CSDataLibrary.REWARD_TYPE.SELECT_SCROLL)
			{
				nGainHeroCount++;
			}
		}

		if (nGainHeroCount != 0)
		{
			if (EmptyHeroCount < nGainHeroCount)
			{
				// Shows the hero-full message without waiting. The caller gets true at once and
				// stops the claim.
				StartCoroutine(CheckInventory( SLOT_TYPE.HERO ));
				return true;
			}
		}

		return false;
	}

	/// <summary>
	/// Tests each currency against its cap in a fixed order. The first one exceeded shows its
	/// message and returns true, so at most one message shows per call.
	/// </summary>
	protected bool CheckUserDataExceed(MailInformation mailInfo)
	{
		// For example, 199,999,000 gold plus a 1,000 gold reward gives 200,000,000, which is above
		// 199,999,999, so the claim is refused.
		if (UserValueExceed(mailInfo, CSDataLibrary.REWARD_TYPE.GOLD, UserDataManager.Instance().userinfo.gold, 199999999))
		{
			MessageBox.ShowOk(Localization.Get("Text_Exceed_UserGold"), (bool _) => { }, "Text_OK", 10000, false);
			return true;
		}
		else if (UserValueExceed(mailInfo, CSDataLibrary.REWARD_TYPE.KEY, UserDataManager.Instance().userinfo.dungeonCost, 1999))
		{
			MessageBox.ShowOk(Localization.Get("Text_Exceed_UserDGCost"), (bool _) => { }, "Text_OK", 10000, false);
			return true;
		}
		else if (UserValueExceed(mailInfo, CSDataLibrary.REWARD_TYPE.FRIENDSHIP, UserDataManager.Instance().userinfo.friendshipScore, 5000))
		{
			MessageBox.ShowOk(Localization.Get("Text_Exceed_UserFriendship"), (bool _) => { }, "Text_OK", 10000, false);
			return true;
		}
		else if (UserValueExceed(mailInfo, CSDataLibrary.REWARD_TYPE.ARENA_KEY, UserDataManager.Instance().userinfo.arenaCost, 99))
		{
			MessageBox.ShowOk(Localization.Get("Text_Exceed_UserArenaCost"), (bool _) => { }, "Text_OK", 10000, false);
			return true;
		}
		else if (UserValueExceed(mailInfo, CSDataLibrary.REWARD_TYPE.GOLDEN_TICKET, UserDataManager.Instance().userinfo.goldenticket, 999))
		{
			MessageBox.ShowOk(Localization.Get("Text_Exceed_UserGoldenTicket"), (bool _) => { }, "Text_OK", 10000, false);
			return true;
		}
		else if (UserValueExceed(mailInfo, CSDataLibrary.REWARD_TYPE.SOUL_COIN, UserDataManager.Instance().userinfo.soulcoin, 999999))
		{
			MessageBox.ShowOk(Localization.Get("Text_Exceed_UserSoulCoin"), (bool _) => { }, "Text_OK", 10000, false);
			return true;
		}
		else if (UserValueExceed(mailInfo, CSDataLibrary.REWARD_TYPE.GUILD_POINT, UserDataManager.Instance().userinfo.guildPoint, 4999))
		{
			MessageBox.ShowOk(Localization.Get("Text_Exceed_UserGuildPoint"), (bool _) => { }, "Text_OK", 10000, false);
			return true;
		}

		return false;
	}

	/// <summary>
	/// Each reward of the given type is added on its own to the user's current value and compared
	/// with MaxValue. Rewards of the same type are not added together. For example, with 4,000
	/// friendship and two 600 rewards, each sum is 4,600, so a 5,000 cap reports no excess. value0
	/// is parsed as an int, and int.Parse throws on non-numeric text.
	/// </summary>
	protected bool UserValueExceed(MailInformation mailInfo, CSDataLibrary.REWARD_TYPE type, int UserValue, int MaxValue)
	{
		foreach (RewardInfo reward in mailInfo.rewards)
		{
			int nTotalValue = UserValue;

			if (reward.reward == type)
			{
				nTotalValue += int.Parse(reward.value0);
				if (nTotalValue > MaxValue)
				{
					return true;
				}
			}
		}

		return false;
	}

	/// <summary>
	/// Opens the reader panel for the slot's mail. Claiming from there goes through OnMailReceive.
	/// </summary>
	public void OnReadMail(MailSlot mailSlot)
	{
		mailReaderScript.gameObject.SetActive(true);
		mailReaderScript.Initialize(mailSlot.mailInfo);
	}

	public void OnDeleteForMailSlot(MailSlot mailSlot)
	{
		OnDelete(mailSlot.mailInfo.id);
	}
	
	public void OnDelete(long mailID)
	{
		StartCoroutine(DeleteProcess(mailID));
	}

	/// <summary>
	/// Deletes on the server first, then removes the matching slot locally. Queued deletes wait on
	/// bDeleting, so they run one after another.
	/// </summary>
	private IEnumerator DeleteProcess(long mailID)
	{
		while (bDeleting) { yield return null; }
		bDeleting = true;

		GameObject loading = UtilFunctions.GetLoadingProgress(0);
		yield return StartCoroutine(UserDataManager.Instance().DeleteMail(mailID));

		foreach (MailSlot slot in slotList)
		{
			if (slot.mailInfo.id == mailID)
			{
				slot.gameObject.SetActive(false);
				Destroy(slot.gameObject);
				slot.name = "Deleted";

				slotList.Remove(slot);
				elementViewScript.RemoveItem(slot.gameObject);
				break;
			}
		}

		bDeleting = false;

		elementViewScript.Reposition();
		loading.SendMessage("SetDestroy");

		// Badges are refreshed only once the list is empty, not after each delete.
		if (slotList.Count == 0)
		{
			SetNewMails();
		}
	}

	public void OnClose()
	{
		StartCoroutine(CloseProcess());
	}

	/// <summary>
	/// Plays the tween in reverse, waiting the same duration as opening. It then dismisses any
	/// loading indicators still under the UI root, tells the world map (or else the battle HUD)
	/// that the menu closed, closes the window and releases the mail prefab asset.
	/// </summary>
	private IEnumerator CloseProcess()
	{
		openCloseTween.PlayReverse();
		float playTime = 0.0f;
		while (true)
		{
			if (playTime >= openCloseTween.duration) break;
			playTime += Time.deltaTime;
			yield return null;
		}

		var Loadings = UtilFunctions.GetUIRoot().GetComponentsInChildren<LoadingProgressScript>();
		for ( int i = 0; i < Loadings.Length; ++i )
			Loadings[i].gameObject.SendMessage("SetDestroy");

		WorldMapScript WorldmapScript = UtilFunctions.GetUIRoot().GetComponent<WorldMapScript>();
		if (WorldmapScript)
		{
			WorldmapScript.CloseMailMenu();
		}
		else
		{
			UIBattleHUD UIBattlehud = UtilFunctions.GetUIRoot().GetComponent<UIBattleHUD>();
			if ( UIBattlehud ) UIBattlehud.CloseMailMenu();
		}
		
		UILoadManager.Instance().Close(gameObject);

		// Release runs last, after the window has been closed through the load manager.
		UtilFunctions.GetPrefabLoadManager().Release(WorldMapScript.mailAssetName);
	}

	/// <summary>
	/// Closes the reader if it is showing this mail, then hides the slot and relayouts the grid.
	/// The slot is not destroyed and stays in slotList.
	/// </summary>
	private void MailExpired(MailSlot slot)
	{
		if (mailReaderScript.gameObject.activeSelf && mailReaderScript.currentMailInfo == slot.mailInfo)
			mailReaderScript.OnCloseButton();

		slot.gameObject.SetActive(false);
		elementViewScript.Reposition();
	}

	private IEnumerator CheckInventory( SLOT_TYPE type )
	{
		if (type == SLOT_TYPE.HERO)
		{
			// Passes no button label, unlike the other message boxes here, and nothing is done
			// when the box closes.
			yield return MessageBox.ShowOk("Text_HeroFull_Message", (bool b) => { }, null, 100000, false);
		}
	}
}
