/*
 * Shows a paged ranking for one tower round, for EASY or HARD. Every navigation handler and
 * rank-mode toggle restarts InitializeProcess with a round and a zero-based page.
 * InitializeProcess updates the navigation buttons, destroys the old slots, fetches one page for
 * the chosen mode, and clones SlotBase for each entry. The bInitializing flag drops any new
 * request while one is still loading.
 */
using System.Collections;
using UnityEngine;

public class TowerRankingScript : MonoBehaviour
{
	/// <summary>
	/// Number of entries requested per page.
	/// </summary>
	protected const int PAGE_LENGTH = 100;

	public UIScrollView ScrollView;
	public UIGrid Grid;
	public FriendRankInfoSlot SlotBase;

	public UILabel TowerNoLabel;

	public GameObject PrevButtonObj;
	public GameObject NextButtonObj;

	public GameObject PrevPageObj;
	public GameObject NextPageObj;
	
	public UILabel PageLabel;

	protected int CurrentPage;
	/// <summary>
	/// Round passed to Initialize; it is the upper limit for moving to a later round.
	/// </summary>
	protected int TodayTowerNo;
	protected int CurrentTowerNo;
	protected UserDataManager.TOWER_RANK_MODE RankMode;
	protected DUNGEON_DIFFICULTY Difficulty;
	/// <summary>
	/// Set for the whole run of InitializeProcess; requests made meanwhile are dropped, not queued.
	/// </summary>
	private bool bInitializing = false;

	public void Initialize(int currentNo, DUNGEON_DIFFICULTY _difficulty)
	{
		TodayTowerNo = currentNo;
		Difficulty = _difficulty;
		base.StartCoroutine(InitializeProcess(currentNo, 0));
	}

	private IEnumerator InitializeProcess(int no, int page)
	{
		if(bInitializing) yield break;

		bInitializing = true;

		Debug.Log("InitializeProcess-");

		GameObject loadingProgress = UtilFunctions.GetLoadingProgress();

		// Stored before the fetch so the handlers step from the requested round and page.
		CurrentTowerNo = no;
		CurrentPage = page;

		if (TowerNoLabel)
		{
			TowerNoLabel.text = no.ToString();
		}
		if (PrevButtonObj)
		{
			// Prev round is shown only above round 1; Next round is shown only below TodayTowerNo.
			PrevButtonObj.SetActive(1 < no);
		}
		if (NextButtonObj)
		{
			NextButtonObj.SetActive(no < TodayTowerNo);
		}

		// Every old slot except the SlotBase template is destroyed before the new page is built.
		FriendRankInfoSlot[] oldSlots = Grid.gameObject.GetComponentsInChildren<FriendRankInfoSlot>();
		for (int i = 0; i < oldSlots.Length; ++i)
		{
			FriendRankInfoSlot oldSlot = oldSlots[i];
			if (null == oldSlot || this.SlotBase == oldSlot)
			{
				continue;
			}

			oldSlot.gameObject.SetActive(false);
			GameObject.Destroy(oldSlot.gameObject);
		}

		int totalPage = 0;
		TowerRankInfo[] rankInfos = null;

		if (DUNGEON_DIFFICULTY.EASY == this.Difficulty)
		{
			yield return base.StartCoroutine(UserDataManager.Instance().GetTowerRank(no, page, PAGE_LENGTH, RankMode, delegate(TowerRankInfo[] inInfos, int inTotalPage)
			{
				rankInfos = inInfos;
				totalPage = inTotalPage;
			}));
		}
		else if (DUNGEON_DIFFICULTY.HARD == this.Difficulty)
		{
			yield return base.StartCoroutine(UserDataManager.Instance().GetTowerHardRank(no, page, PAGE_LENGTH, RankMode, delegate(TowerRankInfo[] inInfos, int inTotalPage)
			{
				rankInfos = inInfos;
				totalPage = inTotalPage;
			}));
		}
		
		if (this.PrevPageObj)
		{
			// Pages are zero-based: page 0 of 3 hides Prev and shows "1/3"; Next is shown while
			// page + 1 is below totalPage.
			this.PrevPageObj.SetActive(0 < page);
		}
		if (this.NextPageObj)
		{
			this.NextPageObj.SetActive((page + 1) < totalPage);
		}

		if(this.PageLabel)
		{
			this.PageLabel.text = string.Format("{0}/{1}", (page + 1), totalPage);
		}

		if (null != rankInfos)
		{
			for (int i = 0; i < rankInfos.Length; ++i)
			{
				TowerRankInfo info = rankInfos[i];

				GameObject slot = UtilFunctions.MakeClone(this.SlotBase.gameObject, false);
				// Slots are named by eight-digit rank, so rank 42 gives "00000042_Info".
				slot.name = string.Format("{0:D8}_Info", info.rank);
				slot.SetActive(true);

				FriendRankInfoSlot infoSlot = slot.GetComponent<FriendRankInfoSlot>();
				if (infoSlot)
				{
					infoSlot.Initialize(info);
				}
			}
		}

		// Layout and scroll position are reset only after all slots exist.
		this.Grid.Reposition();
		this.ScrollView.ResetPosition();

		loadingProgress.SendMessage("SetDestroy");
		loadingProgress = null;

		CurrentPage = page;

		Debug.Log("InitializeProcess-Done");

		bInitializing = false;
	}

	/// <summary>
	/// Changing the round always returns to the first page.
	/// </summary>
	public void OnPrevRanking()
	{
		if (1 < this.CurrentTowerNo)
		{
			base.StartCoroutine(InitializeProcess(this.CurrentTowerNo - 1, 0));
		}
	}
	public void OnNextRanking()
	{
		if (this.CurrentTowerNo < this.TodayTowerNo)
		{
			base.StartCoroutine(InitializeProcess(CurrentTowerNo + 1, 0));
		}
	}
	public void OnPrevPage()
	{
		if (0 < this.CurrentPage)
		{
			base.StartCoroutine(InitializeProcess(this.CurrentTowerNo, this.CurrentPage - 1));
		}
	}
	/// <summary>
	/// No upper bound is checked here; the last page is reached only through NextPageObj, which
	/// InitializeProcess hides there.
	/// </summary>
	public void OnNextPage()
	{
		base.StartCoroutine(InitializeProcess(this.CurrentTowerNo, this.CurrentPage + 1));
	}


	/// <summary>
	/// Each toggle reacts only when it turns on, then reloads page 0 of the current round in the
	/// chosen mode.
	/// </summary>
	public void OnRankAll(UIToggle toggle)
	{
		if (toggle.value)
		{
			this.RankMode = UserDataManager.TOWER_RANK_MODE.All;
			base.StartCoroutine(InitializeProcess(this.CurrentTowerNo, 0));
		}
	}
	public void OnRankGuild(UIToggle toggle)
	{
		if (toggle.value)
		{
			this.RankMode = UserDataManager.TOWER_RANK_MODE.Guild;
			base.StartCoroutine(InitializeProcess(this.CurrentTowerNo, 0));
		}
	}
	public void OnRankFriend(UIToggle toggle)
	{
		if (toggle.value)
		{
			this.RankMode = UserDataManager.TOWER_RANK_MODE.Friend;
			base.StartCoroutine(InitializeProcess(this.CurrentTowerNo, 0));
		}
	}
}	
