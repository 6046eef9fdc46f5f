/*
 * Runs a tabbed shop panel. Initialize records where the panel was opened from and which page to
 * show, and SetShopProducts then switches on the matching tab toggle. Each tab handler starts a
 * coroutine that shows a loading object, refreshes server-side purchase data where needed, sorts
 * the product rows from the game data table and rebuilds the list by cloning a template slot. The
 * summon tab instead clears the list and hands over to a separate summon view. CurrentPageType is
 * set by each Process coroutine, so RefreshShopProducts reloads whichever page was shown last.
 * Closing plays a fade whose finish callback, chosen from MyOpenCondition, tears the panel down
 * and restores the world map or battle result screen and the top info bar.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using SimpleJSON;
using PaperioTab;

public class CrystalShopScript : MonoBehaviour
{
	/// <summary>
	/// Records where the panel was opened from; ToLobby maps each value to the callback that runs
	/// when the closing fade ends. The values are implicit after 0, so WorldmapEvent_TopBtnFrom is
	/// 5, and inserting a member before it changes its number.
	/// </summary>
	public enum OpendCondition
	{
		Worldmap_ShopFrom = 0,				// '상점'에서 Open
		Worldmap_TopBtnFrom,				// 상단 '+' 버튼에서 Open
		Result_TopBtnFrom,					// 승패 결과 시 상단 '+' 버튼에서 Open
		Result_DefeatPanelFrom,				// 승패 결과 시 '패배' 패널에서 Open
		ETC,
		WorldmapEvent_TopBtnFrom,			// '월드맵이벤트 상단 '+' 버튼에서 Open'
	};

	/// <summary>
	/// Requested page. SetShopProducts folds several values onto fewer tabs: KEY, GOLD, ARENA,
	/// ARENA_STAGE, ADVENT, ADVENT_STAGE and GOLDCAT open the item tab, and FRIENDSHIP opens the
	/// honor tab. SetTopButtonRecovery still uses the unfolded value to pick the top bar's
	/// expression. Default is an alias of SUMMON, value 0.
	/// </summary>
	public enum OpenPageType
	{
		SUMMON = 0,
		KEY,
		GOLD,
		SOUL,
		HONOR,
		CRYSTAL,
		FRIENDSHIP,
		ARENA,
		ARENA_STAGE,
		ADVENT,
		ADVENT_STAGE,
		GOLDCAT,
		ITEM,
		PACKAGE,
		Default = SUMMON,
	};

	/// <summary>
	/// Grid that holds the cloned product slots; DestroySlots resets it and RefreshProducts
	/// repositions it.
	/// </summary>
	public CSUIElementViewGrid elementViewScript	= null;

	public UIToggle summonToggle	= null;
	public UIToggle itemToggle		= null;
	public UIToggle soulToggle		= null;
	public UIToggle honorToggle		= null;
	public UIToggle packageToggle	= null;
	public UIToggle crystalToggle	= null;
	public GameObject packageFilterContainer = null;
	public GameObject policyObject;

	public UIToggle packageAllToggle	= null;

	/// <summary>
	/// Template for every product row. DestroySlots never destroys it, and RefreshProducts keeps it
	/// hidden outside the cloning loop.
	/// </summary>
	public CrystalShopSlot baseSlot			= null;
	public SummonScript summonScript		= null;
	public TweenAlpha Tween = null;
	public CrystalShopMoneyScript moneyInfoScript	= null;

	/// <summary>
	/// Set by Initialize and read when closing, to choose the close callback and the top bar
	/// expression.
	/// </summary>
	public OpendCondition MyOpenCondition = OpendCondition.ETC;
	/// <summary>
	/// Page requested at open time. CurrentPageType changes as tabs are used, but this value
	/// changes only in SetTopButtonRecovery, which forces ADVENT while the world map is in
	/// HeroAdvent.
	/// </summary>
	protected OpenPageType MyOpenPageType = OpenPageType.SUMMON;
	protected MyInfoScript TopMyInfoScript = null;

	public GameObject RequestCashGoodsBtn;
	public MileageScript mileageScript;

	/// <summary>
	/// Stays true until OnSummon first sees its toggle turned on, so that first selection plays no
	/// touch sound.
	/// </summary>
	private bool bFristShowPanel = true;

	protected OpenPageType CurrentPageType = OpenPageType.SUMMON;
	public GameObject[] LockIcons;

	/// <summary>
	/// Blocks overlapping ProcessPackage runs. A call made while one is still loading ends at once
	/// and loads nothing.
	/// </summary>
	private bool isDoingPackageProcess = false;

	/// <summary>
	/// The top info script is looked up once: from the world map when the UI root has a
	/// WorldMapScript, otherwise from any MyInfoScript under the root, such as on a result screen.
	/// CurrentPageType must be set before SetShopProducts, because that call switches on it.
	/// </summary>
	public void Initialize(OpendCondition opendinfo, OpenPageType OpenType = OpenPageType.SUMMON)
	{
		if (Tween == null)
			Tween = gameObject.transform.GetComponentInChildren<TweenAlpha>();

		Tween.enabled = false;

		MyOpenCondition = opendinfo;
		MyOpenPageType = OpenType;

		CurrentPageType = OpenType;

		if (TopMyInfoScript == null)
		{
			WorldMapScript worldmappanel = UtilFunctions.GetUIRoot().GetComponent<WorldMapScript>();
			if (worldmappanel != null)
				TopMyInfoScript = worldmappanel.GetMyInfo();
			else
			{
				TopMyInfoScript = UtilFunctions.GetUIRoot().GetComponentInChildren<MyInfoScript>();
			}
		}

		UILoadManager.Instance().Open(gameObject);

		// The package group filter is visible only when the panel opens on the package page; the
		// tab handlers toggle it afterwards.
		packageFilterContainer.SetActive( OpenType == OpenPageType.PACKAGE );
		SetShopProducts();
		TopMyInfoSetBasePortrait();
		CheckLockIconInit();
		// The restore-purchase button starts hidden. Only CompareRebuyBtn shows it again, after a
		// pending-payment check.
		RequestCashGoodsBtn.SetActive (false);
		mileageScript.Initialize ();
	}

	/// <summary>
	/// Plays an alpha fade from 1 to 0 whenever the panel is enabled. onFinished is cleared first,
	/// so a close callback set by an earlier ToLobby does not fire when this fade ends.
	/// </summary>
	void OnEnable()
	{
		if (Tween != null)
		{
			Tween.enabled = true;
			Tween.onFinished.Clear();
			Tween.ResetToBeginning();
			Tween.from = 1.0f;
			Tween.to = 0.0f;
			Tween.PlayForward();
		}
	}

	/// <summary>
	/// Every lock icon is hidden first and then shown only when the ETC tutorial lock applies, so
	/// the icons match the lock the tab handlers check.
	/// </summary>
	protected void CheckLockIconInit()
	{
		for (int i = 0; i < LockIcons.Length; i++)
			LockIcons[i].SetActive(false);

		string strmessage;
		if (TutorialScript.IsLock(TutorialScript.LOCK_CATEGORY.ETC, out strmessage))
		{
			for (int i = 0; i < LockIcons.Length; i++)
				LockIcons[i].SetActive(true);
		}
		return;
	}

	/// <summary>
	/// Resets the grid, then removes every CrystalShopSlot under it, including inactive ones,
	/// except the template. Unity's Destroy takes effect only at the end of the frame, so each slot
	/// is switched off and renamed first and drops out of view at once.
	/// </summary>
	void DestroySlots()
	{
		elementViewScript.Initialize();
		CrystalShopSlot[] arrSlots = elementViewScript.GetComponentsInChildren<CrystalShopSlot>(true);
		foreach (CrystalShopSlot slot in arrSlots)
		{
			if (slot == baseSlot)
				continue;
			slot.gameObject.SetActive(false);
			slot.name = "Deleted";
			GameObject.Destroy(slot.gameObject);
		}
	}

	/// <summary>
	/// Rebuilds the list from already sorted rows, in array order. The summon view is hidden first
	/// because summon and list pages share the same area.
	/// </summary>
	void RefreshProducts(CProductData[] datas)
	{
		if (summonScript.gameObject.activeSelf)
			summonScript.gameObject.SetActive(false);

		DestroySlots();

		UserInfo userinfo = UserDataManager.Instance().userinfo;
		
		var limitedGoodsInformation = UserDataManager.Instance().limitedGoodsInformation;

		baseSlot.gameObject.SetActive(true);
		foreach (CProductData data in datas)
		{
			// A product is skipped if it is not visible, if its time window or open-day check says
			// to hide it, or if the user's level is above its buy limit level. For example, with
			// buyLimitLevel 30, a level 31 user does not see it but a level 30 user does; a limit
			// of 0 means no level limit.
			if (!data.visibleType) continue;

			if (CheckTime(data))
				continue;

			if (CheckOpenDay(data))
				continue;

			if (data.buyLimitLevel > 0 && userinfo.level > data.buyLimitLevel)
				continue;

			// Rule for products the user has already bought: the product is hidden once the user
			// has bought it at least once and has reached buyExposedLimitLevel. With limit 10 and
			// buy_count 1, a level 12 user does not see it, a level 9 user does, and a product
			// with no entry or a null entry is always shown.
			if (data.buyExposedLimitLevel > 0)
			{
				BuyGoodsInfo goodsInfo = null;
				if (limitedGoodsInformation.TryGetValue(data.productType, out goodsInfo))
				{
					if(goodsInfo != null)
					{
						if (goodsInfo.buy_count > 0 && userinfo.level >= data.buyExposedLimitLevel)
							continue;
					}
				}
			}

			// Clones are made while the template is active; the template is switched off again
			// after the loop, so only the clones appear in the list.
			GameObject slotObj = UtilFunctions.MakeClone(baseSlot.gameObject, false);
			CrystalShopSlot slot = slotObj.GetComponent<CrystalShopSlot>();
			slot.Initialize(data);
		}
		baseSlot.gameObject.SetActive(false);
		elementViewScript.Reposition();
		elementViewScript.scrollView.ResetPosition();
	}

	/// <summary>
	/// Returns true when the product should be hidden by its time window.
	/// </summary>
	bool CheckTime(CProductData data)
	{
		return UtilFunctions.CheckProductTime(data);	
	}
 
	/// <summary>
	/// Returns true when the product should be hidden on the current day.
	/// </summary>
	bool CheckOpenDay(CProductData data)
	{
		return UtilFunctions.CheckProductOpenDay(data);
	}

	/// <summary>
	/// Sorts the given array in place by ascending sortType and returns that same array. Array.Sort
	/// is not stable, so products with equal sortType can appear in any order.
	/// </summary>
	CProductData[] SortProduct(CProductData[] datas)
	{
		System.Array.Sort(datas, delegate(CProductData x, CProductData y)
		{
			int s1 = x.sortType;
			int s2 = y.sortType;

			// 오름차순 정렬
			if (s1 == s2) return 0;
			else if (s1 > s2) return 1;
			else return -1;
		});

		return datas;
	}

	/// <summary>
	/// Refreshes summon resource and limited-goods data from the user data manager before clearing
	/// the list and starting the summon view. The loading object is destroyed one frame after the
	/// summon view initializes.
	/// </summary>
	protected IEnumerator ProcessSummon()
	{
		// 신규 유저의 경우 해보기 > 가챠 진행시 튜터리얼 메시지 UI 보여주기
		UtilFunctions.SendTutorialMessage(TutorialScript.EVENT.EVENT_SHOP_OPEN);
		GameObject loading = UtilFunctions.GetLoadingProgress();
		yield return StartCoroutine(UserDataManager.Instance().GetUserSummonResourceInformation());
		yield return StartCoroutine(UserDataManager.Instance().GetLimitedGoodsInfo());
		DestroySlots();
		CurrentPageType = OpenPageType.SUMMON;
		summonScript.gameObject.SetActive(true);
		summonScript.Initialize();
		yield return null;
		loading.SendMessage("SetDestroy");
	}

	/// <summary>
	/// The item page loads its rows from the data table only and does not refresh purchase data
	/// from the server first.
	/// </summary>
	protected IEnumerator ProcessItem()
	{
		GameObject loading = UtilFunctions.GetLoadingProgress();
		CProductData[] productDatas = GameDataTable.Instance().GetProductDatas(CProductData.SHOP_TYPE.ITEM);
		CProductData[] datas = SortProduct(productDatas);
		yield return null;
		CurrentPageType = OpenPageType.ITEM;
		RefreshProducts(datas);
		loading.SendMessage("SetDestroy");
	}

	/// <summary>
	/// Refreshes limited-goods data first, because RefreshProducts reads buy counts from it to hide
	/// already bought products.
	/// </summary>
	protected IEnumerator ProcessSoul()
	{
		GameObject loading = UtilFunctions.GetLoadingProgress();
		yield return StartCoroutine(UserDataManager.Instance().GetLimitedGoodsInfo());
		CProductData[] productDatas = GameDataTable.Instance().GetProductDatas(CProductData.SHOP_TYPE.SOUL);
		CProductData[] datas = SortProduct(productDatas);
		yield return null;
		CurrentPageType = OpenPageType.SOUL;
		RefreshProducts(datas);
		loading.SendMessage("SetDestroy");
	}

	/// <summary>
	/// The honor page, like the item page, uses only data-table rows and no server refresh.
	/// </summary>
	protected IEnumerator ProcessHonor()
	{
		GameObject loading = UtilFunctions.GetLoadingProgress();
		CProductData[] productDatas = GameDataTable.Instance().GetProductDatas(CProductData.SHOP_TYPE.HONOR);
		CProductData[] datas = SortProduct(productDatas);
		yield return null;
		CurrentPageType = OpenPageType.HONOR;
		RefreshProducts(datas);
		loading.SendMessage("SetDestroy");
	}

	/// <summary>
	/// Shows the restore-purchase button only when the network user data manager reports a pending
	/// payment. When the manager is another type, the as-cast gives null, and the button is hidden.
	/// </summary>
	protected IEnumerator CompareRebuyBtn()
	{
		bool bShowRebuyBtn = false;
		var network = UserDataManager.Instance() as UserDataManagerNetwork;
		if (network)
		{
			bool bFound = false;
			// The callback stores the result in a local variable, which is read only after the
			// coroutine has finished.
			yield return StartCoroutine(network.CheckPendingPayment(true, (b) => { bFound = b; }));

			bShowRebuyBtn = bFound;
		}

		if (bShowRebuyBtn == true)
			RequestCashGoodsBtn.SetActive (true);
		else
			RequestCashGoodsBtn.SetActive (false);

		yield return null;
	}


	/// <summary>
	/// Order matters: pending payments are processed first, then limited-goods counts are refetched
	/// so the bought/limit figures update, and only then is the button state decided. The current
	/// page is reloaded afterwards so its rows reflect the new counts.
	/// </summary>
	IEnumerator ProcessPurchaseRestore()
	{
		GameObject loading = UtilFunctions.GetLoadingProgress();

		var network = UserDataManager.Instance() as UserDataManagerNetwork;
		if (network)
		{
			// 결제하였던 에러가 발생한 건들을 다시 클라이언트 측으로 다시 요청하는 부분
			yield return StartCoroutine(network.CheckPendingPayment(false, (b) => { }));

			// 재결제 후 UI에 (x/x) 부분을 초기화 해줌.
			yield return StartCoroutine(network.GetLimitedGoodsInfo());

			// 최종적으로 재결제 버튼이 있는지 없는지 결정권! (두 번 서버에 날리는 문제점이 있어서 일단 이 방식으로 처리)
			yield return StartCoroutine(CompareRebuyBtn());
		}

		loading.SendMessage("SetDestroy");

		RefreshShopProducts();
	}

	/// <summary>
	/// Handler for the restore-purchase button.
	/// </summary>
	public void OnRequestCashGoods()
	{
		StartCoroutine(ProcessPurchaseRestore());
	}

	/// <summary>
	/// groupType 0 shows every package; 1 to 4 keep only packages whose groupType matches, building
	/// a new array before sorting.
	/// </summary>
	protected IEnumerator ProcessPackage(int groupType)
	{
		if (isDoingPackageProcess)
			yield break;

		// The flag is cleared only at the end of the run, so package requests made during the
		// awaited network calls are dropped.
		isDoingPackageProcess = true;

		GameObject loading = UtilFunctions.GetLoadingProgress();
		yield return StartCoroutine(CompareRebuyBtn());
		yield return StartCoroutine(UserDataManager.Instance().GetLimitedGoodsInfo());
		CProductData[] productDatas = GameDataTable.Instance().GetProductDatas(CProductData.SHOP_TYPE.PACKAGE);

		if (groupType != 0)
			productDatas = productDatas.Where(data => { return data.groupType == groupType; }).ToArray();

		CProductData[] datas = SortProduct(productDatas);
		yield return null;
		CurrentPageType = OpenPageType.PACKAGE;
		RefreshProducts(datas);
		loading.SendMessage("SetDestroy");

		isDoingPackageProcess = false;
	}

	/// <summary>
	/// Same flow as the package page without group filtering: check the rebuy button, refresh
	/// limited goods, then rebuild the list.
	/// </summary>
	protected IEnumerator ProcessCrystal()
	{
		GameObject loading = UtilFunctions.GetLoadingProgress();
		yield return StartCoroutine(CompareRebuyBtn());
		yield return StartCoroutine(UserDataManager.Instance().GetLimitedGoodsInfo());
		CProductData[] productDatas = GameDataTable.Instance().GetProductDatas(CProductData.SHOP_TYPE.CRYSTAL);
		CProductData[] datas = SortProduct(productDatas);
		yield return null;
		CurrentPageType = OpenPageType.CRYSTAL;
		RefreshProducts(datas);
		loading.SendMessage("SetDestroy");
	}

	/// <summary>
	/// Set only here, by the first OnSummon call; the lock handling in the other tab handlers uses
	/// it to switch the summon tab back on.
	/// </summary>
	protected UIToggle SummonToggle = null;

	/// <summary>
	/// Toggle handlers are also called when a toggle turns off, so work happens only when it turns
	/// on. Each tab passes its own value to moneyInfoScript.SetFlags.
	/// </summary>
	public void OnSummon(UIToggle toggle)
	{
		if (SummonToggle == null)
			SummonToggle = toggle;

		if (toggle.value)
		{
			if (bFristShowPanel)
				bFristShowPanel = false;
			else
				UISoundManager.Instance().PlaySound(UISoundManager.UISOUNDKEY.UI_BtTouch, Vector3.zero);

			StartCoroutine(ProcessSummon());
			moneyInfoScript.SetFlags(33);
			packageFilterContainer.SetActive( false );
			policyObject.SetActive( false );
			// Clears the scroll-get flag on the summon resource data each time the summon tab is
			// chosen.
			UserDataManager.Instance().userSummonResourceInformation.bScrollGet = false;
		}
	}

	public void OnItem(UIToggle toggle)
	{
		if (toggle.value)
		{
			string strmessage;
			// When the ETC lock applies, the tap is undone: a tooltip shows the lock message, this
			// tab's highlight sprite is hidden and the summon tab is switched back on. The touch
			// sound plays only after this check, so a locked tap plays none.
			if (TutorialScript.IsLock(TutorialScript.LOCK_CATEGORY.ETC, out strmessage))
			{
				// 인원 부족이라는 연출을 출력하기 위한 강제 뒤집기.
				UtilFunctions.CreateTooltipBox(toggle.transform.position, strmessage);
				toggle.activeSprite.enabled = false;
				SummonToggle.value = true;
				SummonToggle.activeSprite.enabled = true;
				return;
			}
			UISoundManager.Instance().PlaySound(UISoundManager.UISOUNDKEY.UI_BtTouch, Vector3.zero);

			StartCoroutine(ProcessItem());
			moneyInfoScript.SetFlags(112);
			packageFilterContainer.SetActive( false );
			policyObject.SetActive( false );
		}
		else
			return;
	}

	/// <summary>
	/// Soul tab: same lock handling as the item tab, then loads the soul page.
	/// </summary>
	public void OnSoul(UIToggle toggle)
	{
		if (toggle.value)
		{
			string strmessage;
			if (TutorialScript.IsLock(TutorialScript.LOCK_CATEGORY.ETC, out strmessage))
			{
				// 인원 부족이라는 연출을 출력하기 위한 강제 뒤집기.
				UtilFunctions.CreateTooltipBox(toggle.transform.position, strmessage);
				toggle.activeSprite.enabled = false;
				SummonToggle.value = true;
				SummonToggle.activeSprite.enabled = true;
				return;
			}
			moneyInfoScript.SetFlags(4);
			packageFilterContainer.SetActive( false );
			policyObject.SetActive( false );
			UISoundManager.Instance().PlaySound(UISoundManager.UISOUNDKEY.UI_BtTouch, Vector3.zero);

			StartCoroutine(ProcessSoul());
		}
	}

	/// <summary>
	/// Honor tab: same lock handling, then loads the honor page.
	/// </summary>
	public void OnHonor(UIToggle toggle)
	{
		if (toggle.value)
		{
			string strmessage;
			if (TutorialScript.IsLock(TutorialScript.LOCK_CATEGORY.ETC, out strmessage))
			{
				// 인원 부족이라는 연출을 출력하기 위한 강제 뒤집기.
				UtilFunctions.CreateTooltipBox(toggle.transform.position, strmessage);
				toggle.activeSprite.enabled = false;
				SummonToggle.value = true;
				SummonToggle.activeSprite.enabled = true;
				return;
			}
			moneyInfoScript.SetFlags(9);
			packageFilterContainer.SetActive( false );
			policyObject.SetActive( false );
			UISoundManager.Instance().PlaySound(UISoundManager.UISOUNDKEY.UI_BtTouch, Vector3.zero);

			StartCoroutine(ProcessHonor());
		}
		else
			return;
	}

	/// <summary>
	/// Opens the package page and resets the group filter to all. If switching packageAllToggle on
	/// also calls OnPackageAll, the isDoingPackageProcess guard drops whichever of the two runs
	/// starts second.
	/// </summary>
	public void OnPackage(UIToggle toggle)
	{
		if (toggle.value)
		{
			string strmessage;
			if (TutorialScript.IsLock(TutorialScript.LOCK_CATEGORY.ETC, out strmessage))
			{
				// 인원 부족이라는 연출을 출력하기 위한 강제 뒤집기.
				UtilFunctions.CreateTooltipBox(toggle.transform.position, strmessage);
				toggle.activeSprite.enabled = false;
				SummonToggle.value = true;
				SummonToggle.activeSprite.enabled = true;
				return;
			}

			moneyInfoScript.SetFlags(0);
			packageFilterContainer.SetActive( true );
			policyObject.SetActive( false );
			packageAllToggle.value = true;
			StartCoroutine(ProcessPackage(0));
		}
		else
			return;
	}

	/// <summary>
	/// The policy object is shown on the crystal page only when the asset bundle manager does not
	/// report IsIOSDev; every other tab hides it.
	/// </summary>
	public void OnCrystal(UIToggle toggle)
	{
		if (toggle.value)
		{
			string strmessage;
			if (TutorialScript.IsLock(TutorialScript.LOCK_CATEGORY.ETC, out strmessage))
			{
				// 인원 부족이라는 연출을 출력하기 위한 강제 뒤집기.
				UtilFunctions.CreateTooltipBox(toggle.transform.position, strmessage);
				toggle.activeSprite.enabled = false;
				SummonToggle.value = true;
				SummonToggle.activeSprite.enabled = true;
				return;
			}
			moneyInfoScript.SetFlags(0);
			packageFilterContainer.SetActive( false );

			if ( AssetBundleManager.Instance().IsIOSDev == false )
				policyObject.SetActive( true );

			UISoundManager.Instance().PlaySound(UISoundManager.UISOUNDKEY.UI_BtTouch, Vector3.zero);

			StartCoroutine(ProcessCrystal());
		}
	}

	/// <summary>
	/// Group filter toggles for the package page; each one passes its group number to
	/// ProcessPackage, and 0 means all groups.
	/// </summary>
	public void OnPackageAll(UIToggle toggle)
	{
		if( toggle.value )
		{
			UISoundManager.Instance().PlaySound(UISoundManager.UISOUNDKEY.UI_BtTouch, Vector3.zero);
			StartCoroutine(ProcessPackage(0));
		}
	}

	public void OnPackageGroup1(UIToggle toggle)
	{
		if( toggle.value )
		{
			UISoundManager.Instance().PlaySound(UISoundManager.UISOUNDKEY.UI_BtTouch, Vector3.zero);
			StartCoroutine(ProcessPackage(1));
		}
	}

	public void OnPackageGroup2(UIToggle toggle)
	{
		if( toggle.value )
		{
			UISoundManager.Instance().PlaySound(UISoundManager.UISOUNDKEY.UI_BtTouch, Vector3.zero);
			StartCoroutine(ProcessPackage(2));
		}
	}

	public void OnPackageGroup3(UIToggle toggle)
	{
		if( toggle.value )
		{
			UISoundManager.Instance().PlaySound(UISoundManager.UISOUNDKEY.UI_BtTouch, Vector3.zero);
			StartCoroutine(ProcessPackage(3));
		}
	}

	public void OnPackageGroup4(UIToggle toggle)
	{
		if( toggle.value )
		{
			UISoundManager.Instance().PlaySound(UISoundManager.UISOUNDKEY.UI_BtTouch, Vector3.zero);
			StartCoroutine(ProcessPackage(4));
		}
	}

	/// <summary>
	/// Clears the list at once, then plays a fade from 0 to 1. The actual close happens in the
	/// callback set for MyOpenCondition, which runs when the fade finishes.
	/// </summary>
	public void ToLobby()
	{
		CleanUp();
		if (Tween != null)
		{
			Tween.enabled = true;
			Tween.ResetToBeginning();
			Tween.from = 0.0f;
			Tween.to = 1.0f;
			Tween.PlayForward();

			switch (MyOpenCondition)
			{
				case OpendCondition.Worldmap_ShopFrom:
					Tween.SetOnFinished(new EventDelegate.Callback(CloseToShop));
					break;
				case OpendCondition.Worldmap_TopBtnFrom:
					Tween.SetOnFinished(new EventDelegate.Callback(CloseToPreviousCondition));
					break;
				case OpendCondition.Result_TopBtnFrom:
					Tween.SetOnFinished(new EventDelegate.Callback(CloseToBattleResult));
					break;
				case OpendCondition.Result_DefeatPanelFrom:
					Tween.SetOnFinished(new EventDelegate.Callback(CloseToDefeatPanel));
					break;
				case OpendCondition.ETC:
					Tween.SetOnFinished(new EventDelegate.Callback(CloseToPreviousCondition));
					break;
				case OpendCondition.WorldmapEvent_TopBtnFrom:
					Tween.SetOnFinished(new EventDelegate.Callback(CloseToPreviousNonPortrait));
					break;
			}
		}
	}

	/// <summary>
	/// Removes the product slots and clears everything held by the shared texture loader.
	/// </summary>
	protected void CleanUp()
	{
		DestroySlots();
		UtilFunctions.GetTextureLoader().ClearAll();
	}

	/// <summary>
	/// When true, CloseToShop does not reopen the world map shop menu; it is reset after each such
	/// close.
	/// </summary>
	public bool bGachaBackToInventory = false; // 추가하는 이유: 뽑기를 인벤토리에서 실행했을 때 이동 창이 똑같이 WorldMap만 닫으므로 메인으로 돌아옴.

	protected void CloseToShop()
	{
		CleanUp();
		UILoadManager.Instance().Close(gameObject);
		WorldMapScript worldmappanel = UtilFunctions.GetUIRoot().GetComponent<WorldMapScript>();
		if (worldmappanel != null)
		{
			if(false == bGachaBackToInventory)
			{
				worldmappanel.OpenShopSubMenu(null);
				worldmappanel.SetMiddleMenu(true);
				worldmappanel.UpdateNotifies();
			}
		}

		SetTopButtonRecovery();
		bGachaBackToInventory = false;
	}

	/// <summary>
	/// The portrait and middle menu are restored only when the world map's current menu is Town.
	/// </summary>
	protected void CloseToPreviousCondition()
	{
		CleanUp();
		UILoadManager.Instance().Close(gameObject);
		WorldMapScript worldmappanel = UtilFunctions.GetUIRoot().GetComponent<WorldMapScript>();
		if (worldmappanel != null && WorldMapScript.currentMenu == WorldMapScript.ECurrentMenu.Town)
		{
			worldmappanel.GetMyInfo().SendMessage("TogglePortrait", true);
			worldmappanel.SetMiddleMenu(true);
			worldmappanel.UpdateNotifies();
		}
		SetTopButtonRecovery();
	}

	/// <summary>
	/// Runs the general close and then turns the portrait and middle menu off, overriding what that
	/// close turned on in Town.
	/// </summary>
	protected void CloseToPreviousNonPortrait()
	{
		CloseToPreviousCondition();
		WorldMapScript worldmappanel = UtilFunctions.GetUIRoot().GetComponent<WorldMapScript>();
		if (worldmappanel != null)
		{
			worldmappanel.GetMyInfo().SendMessage("TogglePortrait", false);
			worldmappanel.SetMiddleMenu(false);
		}
	}

	/// <summary>
	/// Unity's Destroy is deferred to the end of the frame, so the code below can still walk up the
	/// hierarchy to find the parent ResultScript. Branches are tried in order: an open craft or
	/// inventory screen is left alone; arena, world boss and other results reopen their own widgets
	/// unless a list or widget is already showing; friend battles do nothing.
	/// </summary>
	protected void CloseToBattleResult()
	{
		UILoadManager.Instance().Close(gameObject);
		GameObject.Destroy(gameObject);
		ResultScript result = transform.GetComponentInParent<ResultScript>() as ResultScript;
		if (result) // 패배는 Init이 안됨.
		{
			EnterBattleInfo myInfo = UtilFunctions.GetBattleInfo();

			if (UtilFunctions.GetPrefabLoadManager().IsInstantiate("Craft"))
			{
				// 조합쪽 Result 또는 뭔가 열리려하면 건드리지않아요!!
			}
			else if (UtilFunctions.GetPrefabLoadManager().IsActive("NewInventory"))
			{
				// 인벤토리 Result 또는 뭔가 열리려하면 건드리지않아요!!
			}
			else if (myInfo.world == WORLD_TYPE.ARENA_OFFENSE ||
					 myInfo.world == WORLD_TYPE.ARENATWO ||
					 myInfo.world == WORLD_TYPE.GUILDARENA)
			{
				if (false == result.BattleList.activeSelf) // 리스트에서 결과창켜짐. 건드리지 않음.
				{
					result.arenaResultScript.gameObject.SetActive(true);
				}
			}
			else if (myInfo.world == WORLD_TYPE.WORLDBOSS)
			{
				if (false == result.worldBossResultScript.gameObject.activeSelf) // 리스트에서 결과창켜짐. 건드리지 않음.
				{
					result.worldBossResultScript.gameObject.SetActive(true);
				}
			}
			else if (myInfo.world == WORLD_TYPE.FRIEND_BATTLE)
			{

			}
			else
			{
				result.ResultWidgetObject.SetActive(true);
			}
		}
		SetTopButtonRecovery();
	}

	/// <summary>
	/// Returns to the defeat flow by closing the panel and the world map's summon hero view, when a
	/// world map exists.
	/// </summary>
	protected void CloseToDefeatPanel()
	{
		UILoadManager.Instance().Close(gameObject);
		WorldMapScript worldmappanel = UtilFunctions.GetUIRoot().GetComponent<WorldMapScript>();

		if (worldmappanel != null)
			worldmappanel.CloseSummonHero();

		SetTopButtonRecovery();
	}

	/// <summary>
	/// First restores the base portrait, or the golden cat result expression, then sends the
	/// message for the requested page type. For example, HONOR sends SetHonorExpression, while ITEM
	/// has no case and keeps the base portrait. In HeroAdvent the page type is overwritten with
	/// ADVENT, and this overwrite persists.
	/// </summary>
	protected void SetTopButtonRecovery()
	{
		TopMyInfoSetBasePortrait();

		if (WorldMapScript.currentMenu == WorldMapScript.ECurrentMenu.HeroAdvent)
		{
			MyOpenPageType = OpenPageType.ADVENT;
		}

		switch (MyOpenPageType)
		{
			case OpenPageType.SUMMON:
				TopMyInfoScript.SendMessage("SetBasePortrait");
				break;
			case OpenPageType.KEY:
				TopMyInfoScript.SendMessage("SetBasePortrait");
				break;
			case OpenPageType.GOLD:
				TopMyInfoScript.SendMessage("SetBasePortrait");
				break;
			case OpenPageType.SOUL:
				TopMyInfoScript.SendMessage("SetBasePortrait");
				break;
			case OpenPageType.HONOR:
				TopMyInfoScript.SendMessage("SetHonorExpression");
				break;
			case OpenPageType.CRYSTAL:
				TopMyInfoScript.SendMessage("SetBasePortrait");
				break;
			case OpenPageType.FRIENDSHIP:
				TopMyInfoScript.SendMessage("SetFriendshipExpression");
				break;
			case OpenPageType.ARENA:
				TopMyInfoScript.SendMessage("SetBasePortrait");
				break;
			case OpenPageType.ARENA_STAGE:
				TopMyInfoScript.SendMessage("ToggleArenaCost", true);
				break;
			case OpenPageType.ADVENT:
			    TopMyInfoScript.SendMessage("SetAdventExpression", true);
				break;
			case OpenPageType.ADVENT_STAGE:
				TopMyInfoScript.SendMessage("SetAdventExpression", true);
				break;
		case OpenPageType.GOLDCAT:
                if (MyOpenCondition == OpendCondition.Result_TopBtnFrom)
                    TopMyInfoScript.SetResultExpression(WORLD_TYPE.GOLDENCAT);
                else
					TopMyInfoScript.SendMessage("ToggleGoldenCatCost", true);
				break;
		case OpenPageType.PACKAGE:
				TopMyInfoScript.SendMessage("SetBasePortrait");
				break;
		}
	}

	/// <summary>
	/// The golden cat result expression is used only when the panel was opened from a result
	/// screen's top button for the GOLDCAT page; every other case gets the base portrait.
	/// </summary>
	private void TopMyInfoSetBasePortrait()
	{
		if(MyOpenCondition == OpendCondition.Result_TopBtnFrom && MyOpenPageType == OpenPageType.GOLDCAT)
			TopMyInfoScript.SetResultExpression(WORLD_TYPE.GOLDENCAT);
		else
			TopMyInfoScript.SendMessage("SetBasePortrait");
	}

	/// <summary>
	/// Public way to reload whichever page was shown last.
	/// </summary>
	public void RefreshShopProducts()
	{
		SetShopProducts();
	}

	/// <summary>
	/// Switching a toggle on relies on its change callback to run the tab handler. An NGUI toggle
	/// set to the value it already has does not fire that callback, so when the toggle is already
	/// on, the handler is called directly and the page still reloads.
	/// </summary>
	void SetShopProducts()
	{
		switch (CurrentPageType)
		{
			case OpenPageType.SUMMON:
				{
					if (!summonToggle.value)
						summonToggle.value = true;
					else
						OnSummon(summonToggle);
				}
				break;
			// These page types have no tab of their own and open the item tab.
			case OpenPageType.KEY:
			case OpenPageType.GOLD:
			case OpenPageType.ARENA:
			case OpenPageType.ARENA_STAGE:
			case OpenPageType.ADVENT:
			case OpenPageType.ADVENT_STAGE:
			case OpenPageType.GOLDCAT:
			case OpenPageType.ITEM:
				{
					if (!itemToggle.value)
						itemToggle.value = true;
					else
						OnItem(itemToggle);
				}
				break;
			case OpenPageType.SOUL:
				{
					if (!soulToggle.value)
						soulToggle.value = true;
					else
						OnSoul(soulToggle);
				}
				break;
			// FRIENDSHIP has no tab of its own and opens the honor tab.
			case OpenPageType.HONOR:
			case OpenPageType.FRIENDSHIP:
				{
					if (!honorToggle.value)
						honorToggle.value = true;
					else
						OnHonor(honorToggle);
				}
				break;
			case OpenPageType.CRYSTAL:
				{
					if (!crystalToggle.value)
						crystalToggle.value = true;
					else
						OnCrystal(crystalToggle);
				}
				break;
			case OpenPageType.PACKAGE:
				{
					if (!packageToggle.value)
						packageToggle.value = true;
					else
						OnPackage(packageToggle);
				}
				break;
		}
	}

	/// <summary>
	/// Opens the policy view through the world map, and only when the UI root has a WorldMapScript.
	/// </summary>
	public void OnLinkBtn()
	{
		WorldMapScript worldmappanel = UtilFunctions.GetUIRoot().GetComponent<WorldMapScript>();

		if( worldmappanel != null )
		{
			worldmappanel.OpenPolicy();
		}
	}
}
