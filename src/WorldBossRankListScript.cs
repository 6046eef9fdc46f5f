using UnityEngine;
using System.Collections;
using System.Collections.Generic;


/// <summary>
/// Drives a world boss ranking panel with five tabs: current, guild, friend, previous rank and
/// rewards. Initialize selects the current-rank tab, closes an open party view and starts
/// RefreshProcess. On first use RefreshProcess clones a pool of 100 slots, then requests the list
/// for the mode, renumbers the entries and fills the slots. Toggle handlers map a toggle's numeric
/// name to a mode, and the reward tab opens the reward list instead of refreshing. Onclose calls
/// Clear, which destroys the pool so the next refresh rebuilds it.
/// </summary>
public class WorldBossRankListScript : MonoBehaviour {

	public UIToggle[] TogglesMenu;
	public WorldBossRankSlotScript MySlot;

	public CSUIElementViewGrid ListGrid;
	public GameObject ListBase;

	public WorldBossRankRewardListScript RewardListScript;
	public WorldBossUserDeckScript PartyInfoScript;

	public GameObject EmptyLabel;



	/// <summary>
	/// The values 0 to 4 match the toggle indices and the order of TogglesMenu, and a mode's name
	/// is sent with the rank request.
	/// </summary>
	protected enum RankListMode
	{
		WORLD_BOSS_CURRENT_RANK = 0,
		WORLD_BOSS_MY_GUILD,
		WORLD_BOSS_MY_FRIEND,
		WORLD_BOSS_PREV_RANK,
		WORLD_BOSS_REWARD
	}

	protected List<WorldBossRankInfo> RankInfoList = new List<WorldBossRankInfo>();
	protected List<WorldBossRankSlotScript> RankSlotList = new List<WorldBossRankSlotScript>();

	protected RankListMode ListMode;
	protected WorldBossInfo BossInfo;
	/// <summary>
	/// Setting the mode shows MySlot for every ranking tab and hides it for the reward tab.
	/// </summary>
	protected RankListMode CurrnetMode
	{
		get
		{
			return ListMode;
		}
		set
		{
			ListMode = value;
			switch(ListMode)
			{
			case RankListMode.WORLD_BOSS_CURRENT_RANK:
			case RankListMode.WORLD_BOSS_MY_GUILD:		
			case RankListMode.WORLD_BOSS_MY_FRIEND:		
			case RankListMode.WORLD_BOSS_PREV_RANK:	
				if(!MySlot.gameObject.activeSelf)
					MySlot.gameObject.SetActive(true);
				break;
			case RankListMode.WORLD_BOSS_REWARD:
				if(MySlot.gameObject.activeSelf)
					MySlot.gameObject.SetActive(false);
				break;
			default:
				break;

			}
		}
	}

	public void Initialize(WorldBossInfo Info)
	{
		BossInfo = Info;
		CurrnetMode = RankListMode.WORLD_BOSS_CURRENT_RANK;
		// The mode was just set to current rank, so only the first branch runs here.
		switch(CurrnetMode)
		{
		case RankListMode.WORLD_BOSS_CURRENT_RANK:
			TogglesMenu[0].value = true;
			break;
		case RankListMode.WORLD_BOSS_MY_GUILD:		
			TogglesMenu[1].value = true;
			break;
		case RankListMode.WORLD_BOSS_MY_FRIEND:		
			TogglesMenu[2].value = true;
			break;
		case RankListMode.WORLD_BOSS_PREV_RANK:		
			TogglesMenu[3].value = true;
			break;
		case RankListMode.WORLD_BOSS_REWARD:		
			TogglesMenu[4].value = true;
			break;
		default:
			break;
			
		}
		if(PartyInfoScript.gameObject.activeSelf)
		{
			PartyInfoScript.OnClose();
		}

		if (CurrnetMode != RankListMode.WORLD_BOSS_REWARD)
			StartCoroutine(RefreshProcess());
	}

	protected IEnumerator RefreshProcess()
	{
		
		// The cast uses Unity's object bool check, so a destroyed label counts as absent.
		if((Object)EmptyLabel)
		{
			EmptyLabel.SetActive(false);
		}

		// The pool is built once and rebuilt only after Clear resets IsSlotMake, so at most 100
		// entries can ever show.
		if(!IsSlotMake)
		{
			ListBase.SetActive(true);
			for(int i =0;i<100;i++)
			{
				GameObject newBase = UtilFunctions.MakeClone(ListBase);
				newBase.gameObject.SetActive(false);
				WorldBossRankSlotScript slot = newBase.GetComponent<WorldBossRankSlotScript>();
				RankSlotList.Add(slot);

			}
			ListBase.SetActive(false);
			IsSlotMake = true;
		}

		WorldBossRankInfo myInfo = null;
		List<WorldBossRankInfo> ListInfo = new List<WorldBossRankInfo> ();

		// Waits for the request made with the boss id, the mode name and 0, and the callback
		// writes into the locals above.
		yield return StartCoroutine(UserDataManager.Instance().GetWorldBossRankList(BossInfo.boss_id,CurrnetMode.ToString(),0, (WorldBossRankInfo mydata, List<WorldBossRankInfo> Listdata) =>
		                                                                            {
			myInfo = mydata;
			ListInfo = Listdata;
		}));

		// Without the player's own entry a message is shown and the list and slots are left
		// unchanged.
		if (myInfo == null)
		{
			MessageBox.ShowOk("[WorldBoss]Request -> My Info Fail data", delegate(bool ok) {
			});
			yield break;
		}
		RankInfoList.Clear();
		if(ListInfo != null)
		{
			RankInfoList.AddRange(ListInfo);
			// Ranks are overwritten by list position, so the server's order decides each shown
			// rank.
			RankListInfoBuild();
		}
		if(MySlot != null && myInfo != null)
		{
			MySlot.Initialize(myInfo,WorldBossRankSlotScript.SLOTTYPE.MINE);
			// The own slot's rank label switches when the previous-rank tab is active.
			MySlot.RankLabelChange(CurrnetMode == RankListMode.WORLD_BOSS_PREV_RANK);
		}

		ListGrid.Initialize();
		int listInfoCount = 0;
		if(ListInfo != null)
		{
			listInfoCount = ListInfo.Count;
		}
		// Slots past the entry count are hidden, and entries past the pool size are not shown.
		for(int i =0; i<RankSlotList.Count;i++)
		{

			if(i < listInfoCount)
			{
				RankSlotList[i].Initialize(RankInfoList[i],WorldBossRankSlotScript.SLOTTYPE.OTHER);
				RankSlotList[i].gameObject.SetActive(true);
			}
			else
			{
				RankSlotList[i].gameObject.SetActive(false);
			}
		}
		// The empty notice shows when the request returned no entries or a null list.
		if (listInfoCount == 0)
		{
			EmptyLabel.SetActive(true);
		}
		ListGrid.Reposition();
		ListGrid.scrollView.ResetPosition();	
		yield return null;
	}
	public void Onclose()
	{
		RewardListScript.Clear();
		Clear();
		gameObject.SetActive(false);
	}

	public void OnToggle(UIToggle toggle)
	{
		if(toggle.value)
		{
			// The toggle's GameObject name must parse as an integer, or int.Parse throws.
			int index =int.Parse(toggle.name);
			CurrnetMode = RankListModeIndxParser(index);
			// Switching to a ranking tab closes the reward list if it is open.
			if(RewardListScript.gameObject.activeSelf)
			{
				RewardListScript.Onclose();
			}
			StartCoroutine(RefreshProcess());
		}
	}

	public void OnViewUserParty(WorldBossRankSlotScript slot)
	{
		if(slot == null || slot.RankInfo == null)
		{
			Debug.LogWarning("Slot and Slot Info is null");
			return;
		}

		// Tells the party view whether to load the previous ranking's deck.
		bool prev = false;
		if(CurrnetMode == RankListMode.WORLD_BOSS_PREV_RANK)
		{
			prev = true;
		}
		PartyInfoScript.gameObject.SetActive(true);
		PartyInfoScript.Initialize(slot.RankInfo.nfguid,prev,BossInfo);
	}

	protected void Clear()
	{
		//Destroy rank slot list
		foreach (WorldBossRankSlotScript slot in RankSlotList)
		{
			// toggle base slot 
			if (slot == ListBase)
				continue;

			// Each pooled slot is deactivated and then destroyed.
			slot.gameObject.SetActive(false);
			Destroy(slot.gameObject);
		}

		RankSlotList.Clear();

		// rank info
		RankInfoList.Clear();
		// Resetting the flag makes the next RefreshProcess clone a fresh pool.
		IsSlotMake = false;
		
	}
	private bool IsSlotMake = false;

	/// <summary>
	/// The reward tab sets the mode, which hides MySlot, and shows the reward list without a rank
	/// request.
	/// </summary>
	public void OnRankReward(UIToggle toggle)
	{
		if(toggle.value)
		{
			int index =int.Parse(toggle.name);
			CurrnetMode = RankListModeIndxParser(index);
			RewardListScript.gameObject.SetActive(true);
			RewardListScript.Initialize();
		}
	}

	/// <summary>
	/// Any index outside 0 to 4 falls back to the current-rank mode.
	/// </summary>
	protected RankListMode RankListModeIndxParser(int indx)
	{
		switch(indx)
		{
		case 0:
			return RankListMode.WORLD_BOSS_CURRENT_RANK;
		case 1:
			return RankListMode.WORLD_BOSS_MY_GUILD;
		case 2:
			return RankListMode.WORLD_BOSS_MY_FRIEND;
		case 3:
			return RankListMode.WORLD_BOSS_PREV_RANK;
		case 4:
			return RankListMode.WORLD_BOSS_REWARD;
		default:
			return RankListMode.WORLD_BOSS_CURRENT_RANK;
			
		}
	}
	
	/// <summary>
	/// Numbering starts at 1, so the first entry becomes rank 1.
	/// </summary>
	protected void RankListInfoBuild()
	{
		for(int i =0; i < RankInfoList.Count; i++)
		{
			RankInfoList[i].Rank = i+1;
		}
	}
}
