/*
 * Runs the world gacha screen. A load coroutine fetches the gacha state into currentInfo and then
 * rebuilds the recharge or ongoing panel, product slots, free stamps and price, winner list and
 * draw animation from it. A timer coroutine, restarted after every load whether it succeeds or
 * fails, checks every half second to keep the money label, draw buttons, refresh countdown and
 * redraw tooltip in step with the clock. It starts a new load when the recharge period ends. A
 * draw checks the redraw wait, asks for confirmation and checks funds. It then gets the chosen
 * product from the server, plays the animation, shows the reward and reloads with the stamp
 * animation.
 */
using UnityEngine;
using System.Collections;
using System;
using CSProtocol;
using System.Linq;
using System.Collections.Generic;

public class WorldGachaScript : MonoBehaviour
{
	public GameObject WorldGachaOngoing;
	public GameObject WorldGachaRecharging;
	public UILabel RefreshTimeLabel;

	public GameObject HelpTooltip;

	public UILabel UserMoneyLabel;
	public UILabel PriceLabel;

	public GameObject WaitTooltip;
	public UILabel WaitTooltipLabel;

	public GameObject DrawButton;
	public GameObject DisabledDrawButton;
	public UILabel DisabledPriceLabel;

	public UIScrollView ProductScrollView;
	public UIGrid ProductGrid;
	public GameObject ProductSlotBase;

	public GameObject RewardPopup;
	public RewardSlot RewardSlot;

	public WorldGachaWinnersPopup WinnersPopup;

	public WorldGachaDrawScript DrawScript;
	/// <summary>
	/// The first freeCount stamps are shown on each load, and a freeCount of 3 makes the price 0.
	/// </summary>
	public GameObject[] FreeStamps;

	[Serializable]
	public class WinnerSlot
	{
		public GameObject Slot;
		public UITexture HeroFace;
		public UILabel Level;
		public UILabel Nickname;
	}

	public WinnerSlot[] WinnerSlots;
	public GameObject NoWinnerText;
	public GameObject MoreWinnersButton;

	/// <summary>
	/// Stays null until the first successful load; TimerProcess skips all of its work while it is
	/// null, and only InitializeProcess replaces it.
	/// </summary>
	WorldGachaInformation currentInfo = null;
	/// <summary>
	/// Pool of product slot objects kept across loads, so a reload reuses them by index instead of
	/// cloning again.
	/// </summary>
	List<GameObject> productSlots = null;

	public AudioClip DrawButtonAudioClip_CanDraw = null;
	public AudioClip DrawButtonAudioClip_CannotDraw = null;
	[Range(0f, 1f)]
	public float DrawButtonSoundVolume = 1f;
	[Range(0f, 2f)]
	public float DrawButtonSoundPitch = 1f;

	/// <summary>
	/// True only from the moment the server has picked a product until the reward popup closes,
	/// which is the window in which CanClose refuses.
	/// </summary>
	bool isDrawing = false;

	/// <summary>
	/// Handle of the running TimerProcess, so a new load can stop it before starting a fresh one.
	/// </summary>
	Coroutine timerCoroutine = null;

	public void Initialize()
	{
		StartCoroutine(InitializeProcess(false));
	}

	/// <summary>
	/// afterDraw is true only for the reload that follows a draw attempt; it enables the stamp
	/// animation and is passed on to DrawScript.
	/// </summary>
	IEnumerator InitializeProcess(bool afterDraw)
	{
		var loading = UtilFunctions.GetLoadingProgress();

		// Stops the running timer so two timer loops never update the labels and buttons at once;
		// it is restarted once the load finishes, whether or not it succeeds.
		if (null != timerCoroutine)
			StopCoroutine(timerCoroutine);

		WorldGachaInformation info = null;
		// The callback stores the response in a local; a null value after the wait is treated as a
		// failed fetch.
		yield return StartCoroutine(UserDataManager.Instance().GetWorldGachaInfo((WorldGachaInformation response) =>
		{
			info = response;
		}));

		// On a failed fetch the previous currentInfo and screen stay as they were, and the timer is
		// restarted.
		if (null == info)
		{
			Debug.LogError("Cannot get world gacha info from server.");
			loading.SendMessage("SetDestroy");
			timerCoroutine = StartCoroutine(TimerProcess());
			yield break;
		}

		currentInfo = info;

		// The loading indicator stays up until the user info refresh has also finished, before any
		// panel is rebuilt.
		yield return StartCoroutine(UserDataManager.Instance().UpdateInfo());

		loading.SendMessage("SetDestroy");

		InitializeWorldGachaState();
		InitializeProductSlots();
		InitializeStampsAndPrice(afterDraw);
		InitializeWinnerList();
		DrawScript.Initialize(info, afterDraw);


		timerCoroutine = StartCoroutine(TimerProcess());
	}

	/// <summary>
	/// While refreshTime is still ahead of the server clock, the recharging panel and the countdown
	/// label are shown instead of the ongoing panel.
	/// </summary>
	void InitializeWorldGachaState()
	{
		var now = UserDataManager.Instance().Now;

		if (currentInfo.refreshTime > now)
		{
			WorldGachaOngoing.SetActive(false);
			WorldGachaRecharging.SetActive(true);

			RefreshTimeLabel.alpha = 1f;
		}
		else
		{
			WorldGachaOngoing.SetActive(true);
			WorldGachaRecharging.SetActive(false);

			RefreshTimeLabel.alpha = 0f;
		}
	}

	void InitializeProductSlots()
	{
		// The template is made active while clones are taken from it and hidden again afterwards.
		ProductSlotBase.SetActive(true);

		if (null == productSlots)
		{
			productSlots = new List<GameObject>();
		}
			
		// Example: 5 products and 7 pooled slots reinitialise slots 0 to 4 and hide 5 and 6; 9
		// products clone two new slots.
		for(int i = 0; i < currentInfo.productInfos.Count; ++i)
		{
			if (productSlots.Count > i)
			{
				productSlots[i].SetActive(true);

				var slotScript = productSlots[i].GetComponent<WorldGachaSlot>();
				slotScript.Initialize(currentInfo.id, currentInfo.neneIndex, currentInfo.productInfos[i]);
			}
			else
			{
				var copiedSlotObj = UtilFunctions.MakeClone(ProductSlotBase);
				productSlots.Add(copiedSlotObj);

				var slotScript = copiedSlotObj.GetComponent<WorldGachaSlot>();
				slotScript.Initialize(currentInfo.id, currentInfo.neneIndex, currentInfo.productInfos[i]);
			}
		}

		ProductSlotBase.SetActive(false);

		for(int i = currentInfo.productInfos.Count; i < productSlots.Count; ++i)
		{
			productSlots[i].SetActive(false);
		}

		ProductScrollView.ResetPosition();
		ProductGrid.repositionNow = true;
		ProductScrollView.ResetPosition();
	}

	/// <summary>
	/// Money value last written to UserMoneyLabel; int.MinValue matches no real amount, so the
	/// first timer tick always writes the label.
	/// </summary>
	int lastUserMoneyCash = int.MinValue;
	void InitializeStampsAndPrice(bool afterDraw)
	{
		for (int i = 0; i < FreeStamps.Length; i++)
		{
			var freeStamp = FreeStamps[i];

			// The animation and sound are enabled only on stamps that were hidden before this load
			// and only after a draw, so a stamp newly shown by this draw plays them while stamps
			// already shown stay still.
			var selectAnimation = afterDraw && !freeStamp.activeSelf;

			var taCurve = freeStamp.GetComponent<TransformCurveAnimation>();
			if (taCurve)
				taCurve.enabled = selectAnimation;

			var playSound = freeStamp.GetComponent<UIPlaySound>();
			if (playSound)
				playSound.enabled = selectAnimation;

			freeStamp.SetActive(i < currentInfo.freeCount);
		}

		// The freeCount 3 rule giving price 0 is repeated in TimerProcess and DrawProcess and must
		// stay the same in all three.
		var priceText = currentInfo.freeCount == 3 ? "0" : currentInfo.price.ToString();
		DisabledPriceLabel.text = PriceLabel.text = priceText;
	}

	public void OnRefresh()
	{
		StartCoroutine(InitializeProcess(false));
	}

	/// <summary>
	/// An unknown priceType leaves userMoney at 0, so any non-zero price disables the draw button.
	/// Example: price 100 and 80 cash show the disabled button.
	/// </summary>
	IEnumerator TimerProcess()
	{
		lastUserMoneyCash = int.MinValue;

		while (true)
		{
			if (null != currentInfo)
			{
				var now = UserDataManager.Instance().Now;

				bool waitForRenewal = currentInfo.refreshTime > now;

				int userMoney = 0;
				switch (currentInfo.priceType)
				{
				case "cash":
					userMoney = UserDataManager.Instance().userinfo.cash;
					break;
				case "gold":
					userMoney = UserDataManager.Instance().userinfo.gold;
					break;
				case "guildpoint":
				case "guild_point":
					userMoney = UserDataManager.Instance().userinfo.guildPoint;
					break;
				}

				var price = currentInfo.freeCount == 3 ? 0 : currentInfo.price;

				// The label text is rewritten only when the amount changes, while the button state
				// is recomputed on every tick in both branches.
				if (lastUserMoneyCash != userMoney)
				{
					lastUserMoneyCash = userMoney;

					if (UserMoneyLabel)
						UserMoneyLabel.text = userMoney.ToString();

					if (userMoney < price || waitForRenewal)
					{
						DisabledDrawButton.SetActive(true);
						DrawButton.SetActive(false);
					}
					else
					{
						DrawButton.SetActive(true);
						DisabledDrawButton.SetActive(false);
					}
				}
				else
				{
					var disabled = lastUserMoneyCash < price || waitForRenewal;
					DrawButton.SetActive(!disabled);
					DisabledDrawButton.SetActive(disabled);
				}


				if (waitForRenewal)
				{
					RefreshTimeLabel.text = MakeRemainTimeStr(currentInfo.refreshTime - UserDataManager.Instance().Now);
				}
				else if (WorldGachaRecharging.activeSelf)
				{
					OnRefresh();
					yield break;
				}

				bool waitForRedraw = currentInfo.redrawTime > now;

				if (waitForRedraw)
				{
					// The seconds are truncated, so 12.7 seconds left shows as 12.
					WaitTooltipLabel.text = Localization.Format("Text_NENEUI_07", (int)(currentInfo.redrawTime - now).TotalSeconds);
				}
				else if (WaitTooltip.activeSelf)
				{
					OnCloseRedrawCoolTooltip();
				}
			}

			yield return new WaitForSeconds(0.5f);
		}
	}

	/// <summary>
	/// Hours and minutes are joined with a space, and seconds appear only when both are zero. For
	/// example, 1 h 5 min 30 s gives the hours and minutes texts, 42 s gives the seconds text, and
	/// a zero or negative span gives 0 seconds. TimeSpan.Hours is the hour part without days.
	/// </summary>
	static string MakeRemainTimeStr(TimeSpan remainTimeSpan)
	{
		string str = string.Empty;
		if (remainTimeSpan.Hours > 0)
		{
			str = Localization.Format("Text_Hours", remainTimeSpan.Hours, Localization.Get("hours"));
		}

		if (remainTimeSpan.Minutes > 0)
		{
			str = string.Format("{0}{1}{2}", str, string.IsNullOrEmpty(str) ? string.Empty : " ", Localization.Format("Text_Minutes", remainTimeSpan.Minutes, Localization.Get("minutes")));
		}

		if (string.IsNullOrEmpty(str))
		{
			if (remainTimeSpan.Seconds > 0)
			{
				str = Localization.Format("Text_Seconds", remainTimeSpan.Seconds, Localization.Get("seconds"));
			}
			else
			{
				str = Localization.Format("Text_Seconds", 0, Localization.Get("seconds"));
			}
		}
		str = Localization.Format("Text_GuildRaid_RemainTime", str);
		return str;
	}

	public void OnDraw()
	{
		StartCoroutine(DrawProcess());
	}

	/// <summary>
	/// Called from outside to ask whether the screen may close; it returns false during the
	/// animation and reward popup.
	/// </summary>
	public bool CanClose()
	{
		return !isDrawing;
	}

	IEnumerator DrawProcess()
	{
		#region 리드로우 체크
		// While the redraw wait lasts, only the tooltip opens; TimerProcess updates its countdown
		// and closes it when the wait ends.
		bool waitForRedraw = currentInfo.redrawTime > UserDataManager.Instance().Now;

		if (waitForRedraw)
		{
			NGUITools.PlaySound(DrawButtonAudioClip_CannotDraw, DrawButtonSoundVolume, DrawButtonSoundPitch);
			WaitTooltip.SetActive(true);

			yield break;
		}
		#endregion

		NGUITools.PlaySound(DrawButtonAudioClip_CanDraw, DrawButtonSoundVolume, DrawButtonSoundPitch);

		#region 캐시 & 골드 & 길드포인트 체크
		var userMoneyType = CSDataLibrary.REWARD_TYPE.NONE;
		int userMoney = 0;
		string notEnoughMoneyMessge = string.Empty;
		switch (currentInfo.priceType)
		{
		case "cash":
			userMoneyType = CSDataLibrary.REWARD_TYPE.CASH;
			userMoney = UserDataManager.Instance().userinfo.cash;
			notEnoughMoneyMessge = "Text_NotEnoughCash";
			break;
		case "gold":
			userMoneyType = CSDataLibrary.REWARD_TYPE.GOLD;
			userMoney = UserDataManager.Instance().userinfo.gold;
			notEnoughMoneyMessge = "Text_NotEnoughGold";
			break;
		case "guildpoint":
		case "guild_point":
			userMoneyType = CSDataLibrary.REWARD_TYPE.GUILD_POINT;
			userMoney = UserDataManager.Instance().userinfo.guildPoint;
			notEnoughMoneyMessge = "Text_NotEnoughGuildPoint";
			break;
		}

		#endregion

		#region 재화 소모 확인 팝업
		var price = currentInfo.freeCount == 3 ? 0 : currentInfo.price;

		// The confirmation callback value is stored here, and a true value ends the draw before
		// any money check or server call.
		bool bCancel = true;

		// A zero price uses the free confirmation text; otherwise the currency text key is built
		// from the REWARD_TYPE name, such as the key for CASH.
		var confirmCheckMessage = (price == 0) ? Localization.Get("Text_NENEUI_FreeGachaConfirm") : Localization.Format("Text_NENEUI_POPUP_04", Localization.Format("Text_RewardInfo_" + userMoneyType, price));

		yield return MessageBox.ShowYesNo(confirmCheckMessage, delegate (bool b) { bCancel = b; });

		if (bCancel)
			yield break;
		#endregion

		#region 재화 소모
		// Funds are checked only after the user confirms; the server call is made only when the
		// balance covers the price.
		if (userMoney < price)
		{
			MessageBox.ShowOk(notEnoughMoneyMessge, delegate (bool b) { });
			yield break;
		}
		#endregion

		var loading = UtilFunctions.GetLoadingProgress();
		// Stays -1 unless the server callback supplies a product shop type.
		int selectedRewardShopType = -1;

		#region 서버에서 보상 선정
		yield return StartCoroutine(UserDataManager.Instance().DrawWorldGacha(currentInfo.neneIndex, delegate(int response)
		{
			selectedRewardShopType = response;
		}));
		#endregion

		loading.SendMessage("SetDestroy");

		if (-1 == selectedRewardShopType)
		{
			// On failure the screen reloads with afterDraw true, and isDrawing was never set.
			StartCoroutine(InitializeProcess(true));
			yield break;
		}

		isDrawing = true;

		#region 연출
		yield return StartCoroutine(DrawScript.Draw(selectedRewardShopType));
		#endregion

		#region 보상 획득
		// The reward shown comes from the local product table, looked up by gacha id and the shop
		// type the server picked.
		var rewardData = GameDataTable.Instance().GetWorldGachaProductData(currentInfo.id, selectedRewardShopType);

		RewardInfo reward = new RewardInfo() 
		{
			reward = rewardData.rewardType,
			value0 = rewardData.RewardValue0.ToString(),
			value1 = rewardData.rewardOption2.ToString(),
		};

		RewardPopup.SetActive(true);
		RewardSlot.Initialize(reward.reward,reward.value0, reward.value1,false);
		// Waits each frame until OnCloseRewardPopup hides the popup.
		while (RewardPopup.activeSelf)
		{
			yield return null;
		}
		#endregion

		isDrawing = false;

		#region 다시 초기화하고 스템프 연출
		// Reloads with afterDraw true so that the stamp for the draw just used plays its
		// animation.
		yield return StartCoroutine(InitializeProcess(true));
		#endregion
	}

	public void OnCloseRewardPopup()
	{
		RewardPopup.SetActive(false);
	}

	public void OnCloseRedrawCoolTooltip()
	{
		WaitTooltip.SetActive(false);
	}

	public void OnHelpTooltip()
	{
		if (HelpTooltip.activeSelf)
		{
			OnCloseHelpTooltip();
		}
		else
		{
			HelpTooltip.SetActive(true);
		}
	}

	public void OnCloseHelpTooltip()
	{
		HelpTooltip.SetActive(false);
	}

	void InitializeWinnerList()
	{
		// Only products with shop_type 3 or lower count, in ascending shop_type. Example: 4 slots,
		// type 1 with 2 winners and type 2 with 3 fill the slots with both type 1 winners and then
		// the first two type 2 winners.
		List<WorldGachaProductInformation> sortedList = currentInfo.productInfos.Where((info) => { return info.shop_type <= 3; }).OrderBy((info) => { return info.shop_type; }).ToList();

		List<WorldGachaProductInformation.WinnerData> winners = new List<WorldGachaProductInformation.WinnerData>();

		foreach (var iter in sortedList)
		{
			if (null != iter.list)
			{
				winners.AddRange(iter.list);
			}
		}

		if (winners.Count == 0)
		{
			NoWinnerText.SetActive(true);
			MoreWinnersButton.SetActive(false);

			for (int i = 0;i < WinnerSlots.Length;i ++)
			{
				WinnerSlots[i].Slot.SetActive(false);
			}
		}
		else
		{
			var copyCount = Mathf.Min(winners.Count, WinnerSlots.Length);

			for (int i = 0; i < copyCount; ++i)
			{
				var slot = WinnerSlots[i];
				var info = winners[i];

				slot.Slot.SetActive(true);

				var characterInfo = new CharacterInformation
				{
					vnum = info.leader_vnum,
					cnum = info.leader_cnum,
					show_style = info.show_style,
				};

				var faceKey = characterInfo.FACE;

				var texture = UtilFunctions.GetTextureLoader().GetFace(faceKey);
				// When no face texture is found, the slot keeps whatever texture it already had.
				if (null != texture)
				{
					slot.HeroFace.mainTexture = texture;
				}

				slot.Level.text = string.Format("Lv.{0}", info.level);
				slot.Nickname.text = info.name;
			}

			for (int i = copyCount; i < WinnerSlots.Length; ++i)
			{
				WinnerSlots[i].Slot.SetActive(false);
			}

			NoWinnerText.SetActive(false);
			MoreWinnersButton.SetActive(true);
		}
	}

	public void OnShowMoreWinners()
	{
		WinnersPopup.Open(currentInfo.neneIndex);
	}

	/// <summary>
	/// Hiding every stamp when the screen is disabled means the next load shows them again from
	/// freeCount.
	/// </summary>
	public void OnDisable()
	{
		for (int i = 0;i < FreeStamps.Length;++i)
		{
			var freeStamp = FreeStamps[i];
			freeStamp.SetActive(false);
		}
	}

	public void ToLobby()
	{
		var worldMapScript = UtilFunctions.GetUIRoot().GetComponent<WorldMapScript>();
		if (worldMapScript)
			worldMapScript.CloseWorldGacha();
	}
}
