/*
 * Drives a guild information popup that shows one list at a time: attendance rewards for a guild
 * level, contribution buffs, contribution rank rewards, contribution rewards, a guild contribution
 * ranking, or an emblem picker. Each entry point hides the other containers and destroys rows left
 * from the previous view through DestroySlot. It then switches on a template slot, clones it once
 * per data record, hides the template again, and repositions the grid and its scroll view.
 * currentType and currentGuildLevel persist between calls, so the page buttons can rebuild the
 * same list at an adjacent level. OnSelectEmblem records the picked emblem in prevSelected and
 * EMBLEM.
 */
using UnityEngine;


public class GuildPopupInfoScript : MonoBehaviour {

	/// <summary>
	/// Chooses which container and data table the level-based Initialize overload fills; the
	/// ranking list and emblem picker have their own entry points instead.
	/// </summary>
	public enum GUILD_POPUP_TYPE
	{
		AttendReward,
		Buff,
		ContributionRankReward,
		ContributionReward,
	}

	public UILabel titleLabel;
	public UILabel guildLevelLabel;
	public GameObject pageContainer;
	public GameObject nextPageButton;
	public GameObject prevPageButton;


	public GameObject attendRewardContainer;
	public GameObject buffContainer;
	public GameObject contributionRankRewardContainer;
	public GameObject contributionRewardContainer;
	public GameObject contributionRankContainer;
	public GameObject guildMarkContainer;
	
	public UITexture selectedEmblem;

	public CSUIElementViewGrid attendRewardViewGrid;
	public GuildPopupInfoSlot attendRewardSlot;

	public CSUIElementViewGrid buffViewGrid;
	public GuildPopupInfoSlot buffSlot;
	
	public CSUIElementViewGrid contributionRankRewardViewGrid;
	public GuildPopupInfoSlot contributionRankRewardSlot;
	
	public CSUIElementViewGrid contributionRewardViewGrid;
	public GuildPopupInfoSlot contributionRewardSlot;
	
	public CSUIElementViewGrid contributionRankViewGrid;
	public GuildPopupInfoSlot contributionRankSlot;

	public CSUIElementViewGrid guildMarkViewGrid;
	public GuildPopupInfoSlot guildMarkSlot;
	
	/// <summary>
	/// Id of the mark data of the emblem last picked in OnSelectEmblem; it keeps its value until
	/// another pick is made.
	/// </summary>
	public int EMBLEM
	{
		get;
		set;
	}

	/// <summary>
	/// Kept so OnNextPage and OnPrevPage can rebuild the same popup type at a neighbouring level.
	/// </summary>
	protected int currentGuildLevel;
	protected GUILD_POPUP_TYPE currentType;

	/// <summary>
	/// The emblem row now showing its selection marker, so the next pick can switch that marker
	/// off.
	/// </summary>
	protected GuildPopupInfoSlot prevSelected = null;




	/// <summary>
	/// Entry point for the four typed lists and also the target of the page buttons. pageContainer
	/// is not touched here because every branch of InitPopupType sets it.
	/// </summary>
	public void Initialize(GUILD_POPUP_TYPE type, int guildLevel)
	{
		currentGuildLevel = guildLevel;
		currentType = type;

		attendRewardContainer.SetActive(false);
		buffContainer.SetActive(false);
		contributionRankRewardContainer.SetActive(false);
		contributionRankContainer.SetActive (false);
		contributionRewardContainer.SetActive(false);
		guildMarkContainer.SetActive (false);

		// Old clones must be removed before new ones are made, or rows from the previous page
		// would stay in the grid.
		DestroySlot();
		InitPopupType(type);
	}

	/// <summary>
	/// Shows the guild contribution ranking with one row per GuildInfo, in array order. currentType
	/// and currentGuildLevel are left unchanged.
	/// </summary>
	public void Initialize(GuildInfo[] guildRankInfos)
	{		
		attendRewardContainer.SetActive(false);
		buffContainer.SetActive(false);
		contributionRankRewardContainer.SetActive(false);
		contributionRewardContainer.SetActive(false);
		contributionRankContainer.SetActive(true);
		guildMarkContainer.SetActive (false);
		pageContainer.SetActive(false);
		
		DestroySlot();

		if (titleLabel != null)
		{
			titleLabel.text = Localization.Get("Text_GuildPopup_ContributionRank_Title");
		}

		// The template is active only while it is being cloned and is hidden afterwards, so only
		// the copies stay visible.
		contributionRankSlot.gameObject.SetActive(true);
		contributionRankViewGrid.Initialize();

		foreach (GuildInfo info in guildRankInfos)
		{
			GameObject clone = UtilFunctions.MakeClone( contributionRankSlot.gameObject, false);
			GuildPopupInfoSlot slot = clone.GetComponent<GuildPopupInfoSlot>();
			slot.Initialize(info);
		}

		contributionRankSlot.gameObject.SetActive(false);
		// Reposition lays out the newly added rows, and ResetPosition scrolls the list back to its
		// start.
		contributionRankViewGrid.Reposition();
		contributionRankViewGrid.scrollView.ResetPosition();
	}

	/// <summary>
	/// Fills the emblem picker with one selectable row per guild mark record from the game data
	/// table.
	/// </summary>
	public void Initialize_GuildMark()
	{		
		attendRewardContainer.SetActive(false);
		buffContainer.SetActive(false);
		contributionRankRewardContainer.SetActive(false);
		contributionRewardContainer.SetActive(false);
		contributionRankContainer.SetActive(false);
		guildMarkContainer.SetActive (true);
		pageContainer.SetActive(false);

		// Clears the preview image, but EMBLEM is not reset, so it still holds the id from any
		// earlier pick.
		selectedEmblem.mainTexture = null;

		DestroySlot();

		if (titleLabel != null)
		{
			titleLabel.text = Localization.Get("Text_GuildMark_Title");
		}

		CGuildMarkData[] markDatas = GameDataTable.Instance().GetGuildMarkDatas();

		guildMarkSlot.gameObject.SetActive(true);
		guildMarkViewGrid.Initialize();

		foreach(CGuildMarkData mark in markDatas)
		{
			GameObject clone = UtilFunctions.MakeClone( guildMarkSlot.gameObject, false);
			GuildPopupInfoSlot slot = clone.GetComponent<GuildPopupInfoSlot>();
			slot.Initialize(mark);
		}
		
		guildMarkSlot.gameObject.SetActive(false);
		guildMarkViewGrid.Reposition();
		guildMarkViewGrid.scrollView.ResetPosition();
	}

	/// <summary>
	/// Collects every GuildPopupInfoSlot under this popup, including inactive ones, and removes all
	/// except the six template slots, which must survive for later cloning. Each row is hidden
	/// first because Unity's Destroy only takes effect at the end of the frame, while the new rows
	/// are built and laid out in the same frame.
	/// </summary>
	private void DestroySlot()
	{
		GuildPopupInfoSlot[] ArrSlot = this.GetComponentsInChildren<GuildPopupInfoSlot>(true);
		foreach(GuildPopupInfoSlot slot in ArrSlot)
		{
			if(slot == attendRewardSlot || slot == buffSlot || slot == contributionRankRewardSlot || slot == contributionRewardSlot || slot == contributionRankSlot || slot == guildMarkSlot)
				continue;
			
			slot.gameObject.SetActive(false);
			Destroy(slot.gameObject);
		}
	}

	/// <summary>
	/// Activates the container for the given type, sets its title and fills its grid from the
	/// matching data table.
	/// </summary>
	private void InitPopupType(GUILD_POPUP_TYPE type)
	{
		switch(type)
		{
		case GUILD_POPUP_TYPE.AttendReward:
		{
			attendRewardContainer.SetActive(true);
		
			if (titleLabel != null)
			{
				titleLabel.text = Localization.Get("Text_GuildPopup_AttendReward_Title");
			}
			
			// Only the attendance and buff views write the level label.
			if (guildLevelLabel != null)				
				guildLevelLabel.text = "Lv." + currentGuildLevel;
				
			//ADD SLOT
			attendRewardSlot.gameObject.SetActive(true);
			attendRewardViewGrid.Initialize();
			
			// Rewards are looked up for currentGuildLevel, so each page shows the table for a
			// single level.
			CGuildAttendReward[] AttendRewardDatas = GameDataTable.Instance().GetGuildAttendRewardData(currentGuildLevel);
			foreach(CGuildAttendReward reward in AttendRewardDatas)
			{
				GameObject clone = UtilFunctions.MakeClone( attendRewardSlot.gameObject, false);
				GuildPopupInfoSlot slot = clone.GetComponent<GuildPopupInfoSlot>();
				slot.Initialize(reward);
			}
			
			attendRewardSlot.gameObject.SetActive(false);
			pageContainer.SetActive(true);
			// The previous button is hidden at level 1 and the next button at level 10. For
			// example, at level 10 only the previous button shows, which keeps paging within 1 to
			// 10.
			prevPageButton.SetActive(!(currentGuildLevel == 1));
			nextPageButton.SetActive(!(currentGuildLevel == 10));
			attendRewardViewGrid.Reposition();
			attendRewardViewGrid.scrollView.ResetPosition();
		}	
			break;

		case GUILD_POPUP_TYPE.Buff:
		{
			buffContainer.SetActive(true);
		
			
			if (titleLabel != null)
			{
				titleLabel.text = Localization.Get("Text_GuildPopup_ContributionBuff_Title");
			}
			
			if (guildLevelLabel != null)				
				guildLevelLabel.text = "Lv." + currentGuildLevel;
				
				//ADD SLOT
			buffSlot.gameObject.SetActive(true);
			buffViewGrid.Initialize();
			
			// One row per guild EXP record. Each record's buffLevel selects the buff data, and its
			// guildLevel is shown as the row's level, so this list does not depend on
			// currentGuildLevel.
			CGuildEXPData[] expDatas = GameDataTable.Instance().GetGuildExpDatas();
			foreach(CGuildEXPData data in expDatas)
			{
				CGuildContributionBuff buffData = GameDataTable.Instance().GetGuildContributionBuffData(data.buffLevel);
				GameObject clone = UtilFunctions.MakeClone( buffSlot.gameObject, false);
				GuildPopupInfoSlot slot = clone.GetComponent<GuildPopupInfoSlot>();
				slot.Initialize(data.guildLevel, buffData);
			}
			
			buffSlot.gameObject.SetActive(false);
			// Paging applies only to the attendance view.
			pageContainer.SetActive(false);
			buffViewGrid.Reposition();
			buffViewGrid.scrollView.ResetPosition();
		}
			break;

		case GUILD_POPUP_TYPE.ContributionRankReward:
		{
			contributionRankRewardContainer.SetActive(true);

			
			if (titleLabel != null)
			{
				titleLabel.text = Localization.Get("Text_GuildPopup_ContributionRankReward_Title");
			}
			

			
			//ADD SLOT
			contributionRankRewardSlot.gameObject.SetActive(true);
			contributionRankRewardViewGrid.Initialize();
			
			// One row per contribution rank reward record, in table order.
			CGuildContributionRankReward[] contributionRankDatas = GameDataTable.Instance().GetGuildContributionRankRewardDatas();
			foreach(CGuildContributionRankReward rankReward in contributionRankDatas)
			{
				GameObject clone = UtilFunctions.MakeClone( contributionRankRewardSlot.gameObject, false);
				GuildPopupInfoSlot slot = clone.GetComponent<GuildPopupInfoSlot>();
				slot.Initialize(rankReward);
			}
			
			contributionRankRewardSlot.gameObject.SetActive(false);
			pageContainer.SetActive(false);
			contributionRankRewardViewGrid.Reposition();
			contributionRankRewardViewGrid.scrollView.ResetPosition();
		}
			break;

		case GUILD_POPUP_TYPE.ContributionReward:
		{
			contributionRewardContainer.SetActive(true);


			if (titleLabel != null)
			{
				titleLabel.text = Localization.Get("Text_GuildPopup_ContributionReward_Title");
			}
			

			
			//ADD SLOT
			contributionRewardSlot.gameObject.SetActive(true);
			contributionRewardViewGrid.Initialize();
			
			// One row per contribution reward record, in table order.
			CGuildContributionReward[] contributionDatas = GameDataTable.Instance().GetGuildContributionRewardDatas();
			foreach(CGuildContributionReward contributionReward in contributionDatas)
			{
				GameObject clone = UtilFunctions.MakeClone( contributionRewardSlot.gameObject, false);
				GuildPopupInfoSlot slot = clone.GetComponent<GuildPopupInfoSlot>();
				slot.Initialize(contributionReward);
			}
			
			contributionRewardSlot.gameObject.SetActive(false);
			pageContainer.SetActive(false);
			contributionRewardViewGrid.Reposition();
			contributionRewardViewGrid.scrollView.ResetPosition();
		}
			break;

		}
	}

	/// <summary>
	/// Rebuilds the same popup type one level higher; for example, level 3 becomes 4.
	/// </summary>
	public void OnNextPage()
	{
		int nextLevel = currentGuildLevel +1;
		Initialize(currentType, nextLevel);
	}
	
	/// <summary>
	/// Rebuilds the same popup type one level lower; for example, level 4 becomes 3.
	/// </summary>
	public void OnPrevPage()
	{
		int prevLevel = currentGuildLevel - 1;
		Initialize(currentType, prevLevel);
	}
	
	/// <summary>
	/// Passes the GuildID stored on a ranking row to the GuildScript found on this object or one of
	/// its parents. Nothing happens if no GuildScript is found.
	/// </summary>
	public void OnGuildInfo(GuildPopupInfoSlot slot)
	{
		GuildScript refScript = this.GetComponentInParent<GuildScript>();
		if (refScript != null)
		{
			refScript.OnGuildInfoFromID(slot.GuildID);
		}
	}

	/// <summary>
	/// Moves the selection marker from the previous row to this one and copies the row's texture
	/// into the preview. If that texture has not loaded yet, the preview stays empty. The id stored
	/// in EMBLEM comes from MARK_DATA, which only the CGuildMarkData overload of the slot sets.
	/// </summary>
	public void OnSelectEmblem(GuildPopupInfoSlot slot)
	{
		if(prevSelected != null)
			prevSelected.SetSelectedMarker(false);

		slot.SetSelectedMarker(true);

		selectedEmblem.mainTexture = slot.EMBLEM;
		EMBLEM = slot.MARK_DATA.id;
		prevSelected = slot;
	}

	/// <summary>
	/// Only hides the popup; its rows remain until the next Initialize call.
	/// </summary>
	public void OnClose()
	{
		gameObject.SetActive(false);
	}
}
