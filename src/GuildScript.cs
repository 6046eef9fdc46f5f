/*
 * Drives the guild screen, switching between a non-guild view (recommended guilds, search, pending
 * join requests, guild creation) and a guild view with tabs for info, search, history, member
 * management, join requests and contribution rewards. A typical action is a coroutine that first
 * waits on the inspection check and shows a loading indicator. It then calls a UserDataManager
 * request whose result comes back through a callback into a local, removes the indicator with a
 * SetDestroy message, and rebuilds the affected panel. Lists are drawn by cloning a hidden
 * template slot once per entry into a view grid, after destroying the previous clones. The
 * player's guild record is read back from myGuildInfo.Data by the permission checks and management
 * requests, so those paths depend on the info tab having been filled first.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System.Text;

public class GuildScript : MonoBehaviour {
	/// <summary>
	/// Popup slot that shows one guild's details when a guild row is opened or a guild id is given;
	/// filled by DetailGuildInfoProcess.
	/// </summary>
	public GuildInfoSlot detailGuildInfo;

	/// <summary>
	/// Root of the non-guild view; InitializeProcess shows exactly one of this and GuildObj.
	/// </summary>
	public GameObject NonGuildObj;
	public GameObject GuildObj;
	/// <summary>
	/// Name entry form for guild creation, opened by OnCreateGuildForm and hidden again after a
	/// successful creation.
	/// </summary>
	public GameObject createFormObj;
	public UILabel guildCreationPriceLabel;

	/// <summary>
	/// First tab of each view; InitializeProcess switches it on so the opening page loads.
	/// </summary>
	public UIToggle NonGuildFirstToggle;
	public UIToggle GuildFirstToggle;

	public GuildShopScript guildShopScript;
	public CommonRewardPopup guildPointPopup;
	/// <summary>
	/// Marker shown while a contribution reward or buff is pending; recomputed from UserDataManager
	/// flags after the info tab loads and after each buff or reward claim.
	/// </summary>
	public GameObject GuildContributionNewMark;
	public GuildWarLobbyScript guildWarLobbyScript;

	#region Enum

	/// <summary>
	/// Which view to show: Non when the user's guildId is 0, Guild otherwise.
	/// </summary>
	public enum Mode {
		Non	= 0,
		Guild,
	}

	#endregion

	#region Refresh

	/// <summary>
	/// Shows a tooltip over the pressed button, with a text key built from the button object's
	/// name, so a button named Raid reads Text_Update_Raid.
	/// </summary>
	public void OnGuildButton(GameObject obj)
	{
		UtilFunctions.CreateTooltipBox (obj.transform.position, Localization.Get("Text_Update_"+obj.name), false, false, 0, 1f, 5);
	}

	/// <summary>
	/// Hands the guild war page to the world map script; does nothing when none is found.
	/// </summary>
	public void OnGuildWar()
	{
		WorldMapScript worldMapScript = UtilFunctions.GetWorldMapScript ();
		if (worldMapScript != null) {
			worldMapScript.OpenGuildWar(false);
		}
	}

	/// <summary>
	/// Opens the guild shop through UILoadManager and then initializes it; does nothing when no
	/// shop is assigned.
	/// </summary>
	public void OnGuildShop(GameObject obj)
	{
		if (guildShopScript == null)
			return;

		UILoadManager.Instance().Open (guildShopScript.gameObject);

		guildShopScript.Initialize ();
	}


    /// <summary>
    /// Closes the shop first if it is open, then asks the WorldMapScript on the UI root to close
    /// the guild screen. It is also the OK action of the inspection message, so an inspection
    /// closes the whole screen.
    /// </summary>
    public void OnClose()
    {
        if (guildShopScript.gameObject.activeSelf)
            guildShopScript.OnClose();

		WorldMapScript worldMapScript = UtilFunctions.GetUIRoot().GetComponent<WorldMapScript>();
		if(worldMapScript) {
			worldMapScript.CloseGuild();
		}
    }

	/// <summary>
	/// Entry point for opening the screen. It picks the view from the user's guildId, writes the
	/// 100000 creation price on the create button (the same amount OnCreateGuildForm requires) and
	/// starts the view setup.
	/// </summary>
	public void Initialize()
	{
        Mode eMode = UserDataManager.Instance().userinfo.guildId == 0 ? Mode.Non : Mode.Guild;
        guildCreationPriceLabel.text = UtilFunctions.GetMoneyUnit(100000); 
        StartCoroutine(InitializeProcess(eMode));
	}

	#endregion

	#region Initialize
	IEnumerator InitializeProcess(Mode mode)
	{
		switch(mode)
		{
		case Mode.Non:
			NonGuildObj.SetActive(true);
			GuildObj.SetActive(false);

			// Turning the tab on is expected to run its handler, which loads the page. When the
			// tab is already on, setting it again changes nothing, so the page is loaded directly
			// instead.
			if(NonGuildFirstToggle.value == false)
			{
				NonGuildFirstToggle.value = true;
			}
			else
			{
				// OnRefresh is the same load that OnNonGuildSearch runs when its toggle turns on.
				OnRefresh();
			}
				
			// Only the non-guild branch waits on the inspection check here; on the guild branch,
			// the OnMyGuildInfo path runs it at the end of MyGuildInfoProcess.
			yield return StartCoroutine(GuildInspectionProcess());

			break;

		case Mode.Guild:                
			NonGuildObj.SetActive(false);
			GuildObj.SetActive(true);
			
			if(GuildFirstToggle.value == false)
			{
				GuildFirstToggle.value = true;
			}
			else
			{
				OnMyGuildInfo();
			}

            // Started without a yield, so the point popup and auto attendance run alongside the
            // info tab load rather than after it.
            StartCoroutine(GuildPointProcess());            
			break;
		}
	    
		yield return null;
	}

    /// <summary>
    /// Fetches the guild points earned and shows them in a popup, then runs auto attendance. During
    /// a contribution inspection the point fetch and the attendance step are skipped, but user info
    /// is still refreshed.
    /// </summary>
    private IEnumerator GuildPointProcess()
    {
        bool bSucced = false;
        int GetPoint = 0;
		int YestdayGetGuildContribution = 0;        
        if (!UserDataManager.Instance().IS_GUILD_CONTRIB_INSPECTION)
        {
            yield return StartCoroutine(UserDataManager.Instance().GetGuildPointInfo(
                                                                        (success, point, contribution) => 
                                                                        {
                                                                            bSucced = success;
                                                                            GetPoint = point;
																			YestdayGetGuildContribution = contribution;
                                                                        }
                                                                        ));
            // A negative point count is shown as 0.
            if (GetPoint < 0)
                GetPoint = 0;            
        }
		// Runs whether or not the point fetch happened, so user info is current before the popup
		// and attendance steps.
		yield return StartCoroutine(UserDataManager.Instance().UpdateInfo()); 

        // The popup opens only when the point request reported success; bSucced stays false when
        // the fetch was skipped for inspection.
        if (bSucced && guildPointPopup)
        {
            guildPointPopup.gameObject.SetActive(true);
            guildPointPopup.Initialize(GetPoint, YestdayGetGuildContribution);
        }

        if (!UserDataManager.Instance().IS_GUILD_CONTRIB_INSPECTION)
        {
            yield return StartCoroutine(GuildAutoAttendance_co());
        }
    }
	/// <summary>
	/// Loads one guild by id and shows it in detailGuildInfo. If the fetch returns nothing, the
	/// popup stays closed but the loading indicator is still removed.
	/// </summary>
	IEnumerator DetailGuildInfoProcess(long guildId)
	{
        yield return StartCoroutine(GuildInspectionProcess());

        GameObject loading = UtilFunctions.GetLoadingProgress();
        GuildInfo detailInfo = null;

		yield return StartCoroutine(UserDataManager.Instance().GetGuildInfo(guildId,
		                                                             (GuildInfo info) =>
		                                                             {
																		detailInfo = info;
		                                                             }));

        if (detailGuildInfo != null && detailInfo != null)
        {
            detailGuildInfo.gameObject.SetActive(true);
            detailGuildInfo.Initialize(detailInfo, false);
        }

		loading.SendMessage("SetDestroy");
	}
	
	public void OnGuildInfoFromID( long guildId )
	{
		StartCoroutine(DetailGuildInfoProcess(guildId));
    }

	public void OnGuildInfo(GuildInfoSlot slot)
	{
		StartCoroutine(DetailGuildInfoProcess(slot.Data.id));
	}

    /// <summary>
    /// Waits until the inspection message is dismissed when one is shown, and finishes at once
    /// otherwise. The caller goes on with its own steps afterwards.
    /// </summary>
    IEnumerator GuildInspectionProcess()
    {
        UnityEngine.Coroutine Inspection = GuildInspectionCheck();
        if (Inspection != null)
            yield return Inspection;
    }

    /// <summary>
    /// Returns the coroutine of an OK box that describes the contribution inspection window, or
    /// null when no inspection is active. The text key is formatted with start hour, start minute,
    /// end hour and end minute as arguments 0 to 3, so a window from 2:30 to 4:00 passes 2, 30, 4,
    /// 0.
    /// </summary>
    public Coroutine GuildInspectionCheck()
    {
        if (UserDataManager.Instance().IS_GUILD_CONTRIB_INSPECTION)
        {
            System.DateTime start = UserDataManager.Instance().guildContribInspectionStartDate;
            System.DateTime end = UserDataManager.Instance().guildContribInspectionEndDate;

            string format = Localization.Get("Text_Guild_Contribution_InspectionTime");
            string text = string.Format(format, start.Hour, start.Minute, end.Hour, end.Minute);

            // Dismissing the box closes the whole guild screen through OnClose.
            return MessageBox.ShowOk(text, (b) =>
                        {
                            OnClose();
                        }, null, 10000, true);
        }

        return null;
    }
	#endregion

	#region MyGuild
	/// <summary>
	/// Info tab slot that holds the player's own guild; its Data backs MY_GUILD_INFO and the owner
	/// checks below.
	/// </summary>
	public GuildInfoSlot myGuildInfo;
	public GameObject group_info;
	public GameObject group_search;
	public GameObject group_histroy;
	public GameObject group_manage;
	public GameObject group_contribution;

	/// <summary>
	/// Set to whichever guild tab toggle a menu handler last saw switch on.
	/// </summary>
	protected UIToggle lastGuildMenuToggle;

	/// <summary>
	/// Read through the info slot, so it reflects the last MyGuildInfoProcess result plus any join
	/// type change applied in place.
	/// </summary>
	public GuildInfo MY_GUILD_INFO { get { return myGuildInfo.Data; } }
	#endregion

	#region Search
	public GuildInfoSlot searchSlotBase;
	public CSUIElementViewGrid searchViewGrid;
	public GameObject noGuildLabel;
	/// <summary>
	/// Clones currently shown in the guild-tab search grid; they are destroyed and the list is
	/// cleared on every refresh.
	/// </summary>
	List<GuildInfoSlot> guildSearchList = new List<GuildInfoSlot>();

	/// <summary>
	/// Rebuilds the guild-tab search grid. Old clones are removed from the grid and destroyed, the
	/// template is hidden and the grid reset, then one active clone is made per entry. A null list
	/// shows the no-guild label; an empty list hides the label and leaves the grid empty.
	/// </summary>
	IEnumerator RefreshGuildSearch(List<GuildInfo> infos)
	{
        yield return StartCoroutine(GuildInspectionProcess());

		foreach( GuildInfoSlot slot in guildSearchList )
		{
			slot.gameObject.SetActive(false);
			searchViewGrid.RemoveItem(slot.gameObject);
            Destroy(slot.gameObject);
        }
		guildSearchList.Clear();
        
		// The template stays hidden so that only clones appear in the grid.
		searchSlotBase.gameObject.SetActive(false);
		searchViewGrid.Initialize();

		if(infos != null)
		{
			for(int index = 0; index< infos.Count; ++index)
			{
				GuildInfoSlot newSlot = UtilFunctions.MakeClone(searchSlotBase.gameObject).GetComponent<GuildInfoSlot>();
				newSlot.gameObject.SetActive(true);
				newSlot.Initialize(infos[index], false);
				guildSearchList.Add( newSlot );
			}

			noGuildLabel.SetActive(false);
		}
		else
		{
			noGuildLabel.SetActive(true);
		}

		// Reposition lays out the new rows and ResetPosition scrolls back to the start.
		searchViewGrid.Reposition();
		searchViewGrid.scrollView.ResetPosition();

		yield return null;
	}
	#endregion

	#region Management
	public GuildMemberSlot manageSlotBase;
	public CSUIElementViewGrid manageViewGrid;
	public GameObject noRequestLabel;
	/// <summary>
	/// Clones currently shown in the management grid; they hold either members or join requests.
	/// </summary>
	List<GuildMemberSlot> guildManageList = new List<GuildMemberSlot>();

	public GameObject group_info_managerObj;
	public GameObject group_info_memberObj;
	public GameObject contribution_managerObj;
	/// <summary>
	/// Objects shown only to the owner or sub owner; MyGuildInfoProcess and
	/// GuildContributionProcess set all of them to the same flag.
	/// </summary>
	public GameObject[] managerMenu;
    public UILabel guildNameLabel;

	/// <summary>
	/// Rebuilds the management grid from a member list. bRequestMode picks which button group the
	/// template shows: request buttons for pending join requests, base buttons for current members.
	/// The group is switched on the template before cloning, so every clone carries the same
	/// choice.
	/// </summary>
	IEnumerator RefreshGuildManage(List<GuildMemberInformation> infos, bool bRequestMode = false)
	{
        yield return StartCoroutine(GuildInspectionProcess());

		foreach( GuildMemberSlot slot in guildManageList )
		{
			slot.gameObject.SetActive(false);
			manageViewGrid.RemoveItem(slot.gameObject);
			Destroy(slot.gameObject);
        }
        guildManageList.Clear();
		
		manageSlotBase.gameObject.SetActive(false);

		GameObject baseGroup = UtilFunctions.FindChild(manageSlotBase.gameObject, "ButtonsGroup_Base", true);
		GameObject requestGroup = UtilFunctions.FindChild (manageSlotBase.gameObject, "ButtonsGroup_Request", true);

		if(baseGroup != null) {
			baseGroup.SetActive(!bRequestMode);
		}

		if(requestGroup != null) {
			requestGroup.SetActive(bRequestMode);
		}

		// Syncs the join type toggle with the cached guild flag. The toggle handler compares its
		// value with this same flag, so the sync does not send a change request.
		if(guildJoinTypeToggle != null) {
			guildJoinTypeToggle.value = MY_GUILD_INFO.join_free;
		}
	    			
		manageViewGrid.Initialize();

		long myGuildId = UserDataManager.Instance().userinfo.guildId;
		GuildInfo detailInfo = null;
		// This fetch only updates the member count header. The header is left as is when no info
		// came back.
		yield return StartCoroutine(UserDataManager.Instance().GetGuildInfo(myGuildId,
		                                                             (GuildInfo info) =>
		                                                             {
																		detailInfo = info;
		                                                             }));

        // Both the info slot and a fetched result must exist before the header is written.
        if (group_manage != null)
        {
	        GuildInfoSlot infoSlot = group_manage.GetComponent<GuildInfoSlot>();
	        if (infoSlot != null && detailInfo != null)
		        infoSlot.Initialize_ManagementTab(detailInfo.members, detailInfo.max_members);            
        }

		if(infos != null)
		{
			for(int index = 0; index< infos.Count; ++index)
			{
				GuildMemberSlot newSlot = UtilFunctions.MakeClone(manageSlotBase.gameObject).GetComponent<GuildMemberSlot>();
				// Each clone gets the cached guild data from myGuildInfo together with its member
				// entry, not the guild info fetched just above.
				newSlot.Initialize(myGuildInfo.Data, infos[index]);
                newSlot.gameObject.SetActive(true);
				guildManageList.Add( newSlot );
			}
			noRequestLabel.SetActive(false);
		}
		else
		{
			noRequestLabel.SetActive(true);
		}

		manageViewGrid.Reposition();
		manageViewGrid.scrollView.ResetPosition();

		yield return null;
	}

	#endregion

	#region server request

	/// <summary>
	/// Loads the player's guild and fills the info tab: the board new mark and latest message, tab
	/// visibility, the info slots, the owner or sub owner controls, the attendance reward button
	/// and the guild name. If no guild comes back, the screen falls back to the non-guild view, and
	/// the method ends with the inspection check in either case.
	/// </summary>
	IEnumerator MyGuildInfoProcess()
	{		
		GameObject loading = UtilFunctions.GetLoadingProgress();

		long myGuildId = UserDataManager.Instance().userinfo.guildId;
		GuildInfo detailInfo = null;
		yield return StartCoroutine(UserDataManager.Instance().GetGuildInfo(myGuildId,
																 (GuildInfo info) =>
																 {
					detailInfo = info;
																 }));

		if (GuildBoardButton) {
			GameObject newMark = UtilFunctions.FindChild(GuildBoardButton, "NewMark", true); 
			if(newMark) {
				// The board new mark shows only when info came back and it says the board was
				// updated.
				newMark.SetActive(detailInfo != null && detailInfo.IsGuildBoardUpdated);
			}
		}

		if (GuildBoardRecentMessage) {
			// The latest board line shows only when there is a message and the board is marked as
			// updated.
			bool show = detailInfo != null && !string.IsNullOrEmpty(detailInfo.guildBoardRecentMessage) && detailInfo.IsGuildBoardUpdated;

			if(show) {
				// An empty span string makes the line read as the message followed by (Now);
				// otherwise the span is shown, as in "message (span)".
				string timespanStr = UtilFunctions.MakeTimeSpanString(detailInfo.guildBoardLastUpdate);
				
				if(string.IsNullOrEmpty(timespanStr)) {
					timespanStr = Localization.Get("Text_Now");
				}
				
				GuildBoardRecentMessage.text = string.Format("{0} ({1})", detailInfo.guildBoardRecentMessage, timespanStr);
			}

			GuildBoardRecentMessage.gameObject.SetActive(show);
		}

		// Only the info group is shown and the other tab groups are hidden; each tab process
		// repeats this pattern for its own group.
		if(group_info != null) {
			group_info.SetActive(true);
		}

		if(group_search != null) {
			group_search.SetActive(false);
		}

		if(group_histroy != null) {
			group_histroy.SetActive(false);
		}

		if(group_manage != null) {
			group_manage.SetActive(false);
		}

		if(group_contribution != null) {
			group_contribution.SetActive(false);
		}

		// When no info loaded, the manager objects keep their previous state, because they are
		// only set inside the block below.
		bool bManager = false;
		if(detailInfo != null && myGuildInfo != null)
		{
			myGuildInfo.Initialize(detailInfo, false);

            if (group_manage != null)
            {
	            GuildInfoSlot infoSlot = group_manage.GetComponent<GuildInfoSlot>();
	            if (infoSlot != null)
                    infoSlot.Initialize(detailInfo, false);                
            }

            // Manager rights mean the user's nfguid matches the owner or the sub owner.
            bManager = detailInfo.owner == UserDataManager.Instance().userinfo.nfguid;
            if (!bManager)
                bManager = detailInfo.sub_owner == UserDataManager.Instance().userinfo.nfguid;

            foreach (GameObject obj in managerMenu)
                obj.SetActive(bManager);
            
            if (group_info_managerObj != null)
                group_info_managerObj.SetActive(bManager);
            
            if (group_info_memberObj != null)
                group_info_memberObj.SetActive(!bManager);
            
            // hasReward switches the attendance reward button between its on and off versions.
            bool bReward = detailInfo.hasReward;

            if (getRewardOn != null)
                getRewardOn.SetActive(bReward);
            
            if (getRewardOff != null)
                getRewardOff.SetActive(!bReward);

            if (guildNameLabel != null)
                guildNameLabel.text = detailInfo.name;
                
        }

		if(GuildContributionNewMark) {
			GuildContributionNewMark.SetActive( (UserDataManager.Instance().HAS_GUILD_CONTRIBUTION_REWARD || UserDataManager.Instance().HAS_GUILD_CONTRIBUTION_BUFF));
		}

		loading.SendMessage("SetDestroy");

        // No guild data for the stored guild id switches the screen to the non-guild view.
        if(detailInfo == null){
            yield return StartCoroutine(InitializeProcess(Mode.Non));
        }
        
        // 디테일 보여줄때 조사 필드만 체크
        yield return StartCoroutine(GuildInspectionProcess());
	}

    /// <summary>
    /// Guild-tab search page. It fetches the recommended list with the false flag (the non-guild
    /// view passes true), shows only the search group and rebuilds its grid.
    /// </summary>
    IEnumerator GuildSearchProcess()
	{
        yield return StartCoroutine(GuildInspectionProcess());

        GameObject loading = UtilFunctions.GetLoadingProgress();
        
        List<GuildInfo> infos = null;
		yield return StartCoroutine(UserDataManager.Instance().GetGuildRecommentList(false,
																		(List<GuildInfo> inList) =>
																		{
                                                                           infos = inList;
																		}));
		if(group_info != null) {
			group_info.SetActive(false);
		}
		
		if(group_search != null) {
			group_search.SetActive(true);
		}
		
		if(group_histroy != null) {
			group_histroy.SetActive(false);
		}
		
		if(group_manage != null) {
			group_manage.SetActive(false);
		}
		
		if(group_contribution != null) {
			group_contribution.SetActive(false);
		}

		yield return StartCoroutine(RefreshGuildSearch(infos));

        loading.SendMessage("SetDestroy");
    }

	/// <summary>
	/// Pairs a history sub-tab toggle with the list it loads; the entries are set in the inspector
	/// and searched by OnGuildHistoryToggle.
	/// </summary>
	[System.Serializable]
	public class HistoryToggles
	{
		public UIToggle toggle;
		public E_Type type;

		public enum E_Type
		{
			GuildHistory = 0,
			RewardHistory = 1,
		}
	}

	public GuildHistorySlot historySlotBase;
	public CSUIElementViewGrid historyViewGrid;
	public HistoryToggles[] guildHistoryToggles;
	List<GuildHistorySlot> guildHistoryList = new List<GuildHistorySlot>();

    /// <summary>
    /// Loads either the guild history or the reward history into the history tab. The grid is
    /// rebuilt only when a list came back, so a failed fetch leaves the previous rows in place. A
    /// type outside the two cases fetches nothing.
    /// </summary>
    IEnumerator GuildHistroyProcess( HistoryToggles.E_Type type )
	{
        yield return StartCoroutine(GuildInspectionProcess());

        GameObject loading = UtilFunctions.GetLoadingProgress();
        
        List<GuildHistory> history = null;

		if(type == HistoryToggles.E_Type.GuildHistory) {
			yield return StartCoroutine(UserDataManager.Instance().GetGuildHistroy(
																		(List<GuildHistory> inHistory) => {
                                                                           history = inHistory;
			                                                            }));
		}
		else if(type == HistoryToggles.E_Type.RewardHistory) {
			yield return StartCoroutine(UserDataManager.Instance().GetGuildRewardHistroy(
																		(List<GuildHistory> inHistory) => {
                                                                           history = inHistory;
			                                                            }));
		}

		if(group_info != null) {
			group_info.SetActive(false);
		}
		
		if(group_search != null) {
			group_search.SetActive(false);
		}
		
		if(group_histroy != null) {
			group_histroy.SetActive(true);
		}
		
		if(group_manage != null) {
			group_manage.SetActive(false);
		}
		
		if(group_contribution != null) {
			group_contribution.SetActive(false);
		}

        if(history != null && historyViewGrid != null && historySlotBase != null)
        {
			foreach( GuildHistorySlot slot in guildHistoryList )
			{
				slot.gameObject.SetActive(false);
				historyViewGrid.RemoveItem(slot.gameObject);
				Destroy(slot.gameObject);
			}
			guildHistoryList.Clear();
            
            historySlotBase.gameObject.SetActive(false);
            historyViewGrid.Initialize();

            foreach (GuildHistory info in history)
            {
                GuildHistorySlot slot = UtilFunctions.MakeClone(historySlotBase.gameObject).GetComponent<GuildHistorySlot>();
                slot.Initialize(info);
                slot.gameObject.SetActive(true);
                guildHistoryList.Add(slot);
            }

            historyViewGrid.Reposition();
            historyViewGrid.scrollView.ResetPosition();
        }

        loading.SendMessage("SetDestroy");
    }

    /// <summary>
    /// Management tab for current members. The list is null when the guild fetch fails, and
    /// RefreshGuildManage turns that into the no-request label.
    /// </summary>
    IEnumerator GuildManagementProcess()
	{
        yield return StartCoroutine(GuildInspectionProcess());

        GameObject loading = UtilFunctions.GetLoadingProgress();
        
		long myGuildId = UserDataManager.Instance().userinfo.guildId;
		GuildInfo detailInfo = null;
		yield return StartCoroutine(UserDataManager.Instance().GetGuildInfo(myGuildId,
		                                                             (GuildInfo info) =>
		                                                             {
																		detailInfo = info;
		                                                             }));
		if(group_info != null) {
			group_info.SetActive(false);
		}
		
		if(group_search != null) {
			group_search.SetActive(false);
		}
		
		if(group_histroy != null) {
			group_histroy.SetActive(false);
		}
		
		if(group_manage != null) {
			group_manage.SetActive(true);
		}
		
		if(group_contribution != null) {
			group_contribution.SetActive(false);
		}

		yield return StartCoroutine(RefreshGuildManage(detailInfo != null ? detailInfo.guild_members : null));

        loading.SendMessage("SetDestroy");
    }
   
    /// <summary>
    /// Same page as member management, but fed the guild's awaiting_members with request buttons,
    /// so a manager can accept or reject join requests.
    /// </summary>
    IEnumerator GuildRequestManagementProcess()
    {
        yield return StartCoroutine(GuildInspectionProcess());

        GameObject loading = UtilFunctions.GetLoadingProgress();

        long myGuildId = UserDataManager.Instance().userinfo.guildId;
        GuildInfo detailInfo = null;
        yield return StartCoroutine(UserDataManager.Instance().GetGuildInfo(myGuildId,
                                                                     (GuildInfo info) =>
                                                                     {
                                                                         detailInfo = info;
                                                                     }));
        if (group_info != null)
        {
            group_info.SetActive(false);
        }

        if (group_search != null)
        {
            group_search.SetActive(false);
        }

        if (group_histroy != null)
        {
            group_histroy.SetActive(false);
        }

        if (group_manage != null)
        {
            group_manage.SetActive(true);
        }

        if (group_contribution != null)
        {
            group_contribution.SetActive(false);
        }

        yield return StartCoroutine(RefreshGuildManage(detailInfo != null ? detailInfo.awaiting_members : null, true));

        loading.SendMessage("SetDestroy");
    }
    #endregion
    
	#region Action - GuildSearch
	/// <summary>
	/// Searches for one guild by name from the guild view. A hit becomes a one-entry list; a miss
	/// becomes an empty list, which clears the grid without showing the no-guild label.
	/// </summary>
	IEnumerator GuildSearchProcess(string name)
	{
        yield return StartCoroutine(GuildInspectionProcess());

        GameObject loading = UtilFunctions.GetLoadingProgress();
        
        GuildInfo info = null;
		yield return StartCoroutine(UserDataManager.Instance().GetGuildSearch(name,
		                                                                      (GuildInfo inInfo) =>
		                                                                      {
																				info = inInfo;
		                                                                      }));
		List<GuildInfo> infos = new List<GuildInfo>();
		if(info != null) { infos.Add(info); }
	    
		yield return StartCoroutine(RefreshGuildSearch(infos));

        loading.SendMessage("SetDestroy");
    }
	#endregion

    #region Action - Notice & Introduce

    /// <summary>
    /// Sends a notice or introduction change; callers pass null for the text they are not editing.
    /// The info tab is reloaded afterwards so the new text appears.
    /// </summary>
    IEnumerator UpdateGuildInfoProcess(string notice, string introduce)
    {
        yield return StartCoroutine(GuildInspectionProcess());

        GameObject loading = UtilFunctions.GetLoadingProgress();

        yield return StartCoroutine(UserDataManager.Instance().UpdateGuildInfo(notice, introduce));
        // The indicator is removed before the reload because MyGuildInfoProcess creates its own.
        loading.SendMessage("SetDestroy");
        yield return StartCoroutine(MyGuildInfoProcess());
    }

    #endregion

    /// <summary>
    /// Guild contribution
    /// </summary>
	public GuildInfoSlot myGuildContributionInfo;

	/// <summary>
	/// On and off versions of each claim button. Each pair shows one side from a flag of the guild
	/// info; the contribution and buff pairs are also switched to off right after a claim.
	/// </summary>
	public GameObject getRewardOn;
	public GameObject getRewardOff;
	public GameObject getContributionOn;
	public GameObject getContributionOff;
	public GameObject getBuffOn;
	public GameObject getBuffOff;

    /// <summary>
    /// Contribution tab. It loads the guild, sorts members by weekly contribution and fills the
    /// contribution and management slots, then sets the manager controls and the contribution
    /// reward and buff buttons. It falls back to the non-guild view when no guild comes back.
    /// </summary>
    IEnumerator GuildContributionProcess()
    {
        yield return StartCoroutine(GuildInspectionProcess());

        GameObject loading = UtilFunctions.GetLoadingProgress();

        long myGuildId = UserDataManager.Instance().userinfo.guildId;
        GuildInfo detailInfo = null;
        yield return StartCoroutine(UserDataManager.Instance().GetGuildInfo(myGuildId, (GuildInfo info) => { detailInfo = info; } ));

        if(group_info != null) {
	        group_info.SetActive(false);
        }
        
        if(group_search != null) {
	        group_search.SetActive(false);
        }
        
        if(group_histroy != null) {
	        group_histroy.SetActive(false);
        }
        
        if(group_manage != null) {
	        group_manage.SetActive(false);
        }
        
        if(group_contribution != null) {
	        group_contribution.SetActive(true);
        }

        if(detailInfo != null && myGuildContributionInfo != null)
        {
            // Sorts the fetched member list in place, highest weekContribution first: with x at
            // 120 and y at 80 the comparer returns -1, so x comes first. List.Sort is not stable,
            // so members with equal totals may appear in any order.
            detailInfo.guild_members.Sort(delegate(GuildMemberInformation x, GuildMemberInformation y){
				int xContribution = x.weekContribution;
				int yContribution = y.weekContribution;
				
				if(xContribution > yContribution) {
					return -1;
				}
				else if(xContribution < yContribution) {
					return 1;
				}
					
				return 0;
			});


            myGuildContributionInfo.Initialize(detailInfo, false);
            
            if (group_manage != null)
            {
                GuildInfoSlot infoSlot = group_manage.GetComponent<GuildInfoSlot>();
                if (infoSlot != null)
                    infoSlot.Initialize(detailInfo, false);
            }

            // Same owner or sub owner rule as on the info tab.
            bool bManager = detailInfo.owner == UserDataManager.Instance().userinfo.nfguid;
            if (!bManager)
                bManager = detailInfo.sub_owner == UserDataManager.Instance().userinfo.nfguid;
                            
            foreach (GameObject obj in managerMenu)
                obj.SetActive(bManager);

            if (contribution_managerObj != null)
                contribution_managerObj.SetActive(bManager);
            
            bool bContribution = detailInfo.hasContributionReward;
            bool bBuff = detailInfo.hasBuff;

            if (getContributionOn != null)
                getContributionOn.SetActive(bContribution);
           
            if (getContributionOff != null)
                getContributionOff.SetActive(!bContribution);
           
            if (getBuffOn != null)
                getBuffOn.SetActive(bBuff);
           
            if (getBuffOff != null)
                getBuffOff.SetActive(!bBuff);

            if (guildNameLabel != null)
                guildNameLabel.text = detailInfo.name;

        }

        loading.SendMessage("SetDestroy");

        if(detailInfo == null){
            yield return StartCoroutine(InitializeProcess(Mode.Non));
        }        
    }

    /// <summary>
    /// Reloads the info tab; it serves as the common refresh after changes made elsewhere.
    /// </summary>
    public void OnMyGuildInfo()
    {
        StartCoroutine(MyGuildInfoProcess());
    }

	/// <summary>
	/// Tab toggle handler; it is called for both on and off changes, so only a toggle that is
	/// switching on does any work.
	/// </summary>
	public void OnMyGuildInfoMenu(UIToggle toggle)
	{
		if(toggle.value == true) {
			lastGuildMenuToggle = toggle;
		    OnMyGuildInfo();
		}
	}

	public void OnGuildSearchInfo(UIToggle toggle)
	{
		if(toggle.value == true) {
			lastGuildMenuToggle = toggle;
            StartCoroutine(GuildSearchProcess());
		}
	}

	/// <summary>
	/// Opening the history tab resets its sub-tabs so that only the first is on, then loads that
	/// first list directly.
	/// </summary>
	public void OnGuildHistroy( UIToggle toggle )
	{
		if(toggle.value == true) {
			lastGuildMenuToggle = toggle;
            
			for(int i=0; i<guildHistoryToggles.Length; ++i) {
				guildHistoryToggles[i].toggle.Set(false);
			}

			guildHistoryToggles[0].toggle.Set(true);
			OnGuildHistoryToggle (guildHistoryToggles[0].toggle);
		}
	}

	/// <summary>
	/// Only the owner or sub owner may open this tab, and anyone else gets a message. The check
	/// reads the cached myGuildInfo data, not a fresh fetch.
	/// </summary>
	public void OnGuildManagement(UIToggle toggle)
	{
		if(toggle.value == true)
		{
			lastGuildMenuToggle = toggle;
			long nfguid = UserDataManager.Instance().userinfo.nfguid;
			bool isOwner = ( myGuildInfo.Data.owner == nfguid );
			bool isSubOwner = ( myGuildInfo.Data.sub_owner == nfguid );
			bool show = isOwner || isSubOwner;
			
			if(show == false) {
				MessageBox.ShowOk("Text_NotGuildManager", (b) => {}, "Text_OK");
				return;
			}

            StartCoroutine(GuildManagementProcess());
		}
	}

    public void OnGuildRequestManagement(UIToggle toggle)
    {
        if (toggle.value == true)
        {
            lastGuildMenuToggle = toggle;
            long nfguid = UserDataManager.Instance().userinfo.nfguid;
            bool isOwner = (myGuildInfo.Data.owner == nfguid);
            bool isSubOwner = (myGuildInfo.Data.sub_owner == nfguid);
            bool show = isOwner || isSubOwner;

            if (show == false)
            {
                MessageBox.ShowOk("Text_NotGuildManager", (b) => { }, "Text_OK");
                return;
            }

            StartCoroutine(GuildRequestManagementProcess());
        }
    }

	/// <summary>
	/// Unlike the other tab handlers, this one does not record lastGuildMenuToggle.
	/// </summary>
	public void OnGuildContributionMenu(UIToggle toggle)
	{
		if(toggle.value == true) {
            StartCoroutine (GuildContributionProcess ());
		}
	}

    /// <summary>
    /// Reloads the contribution tab, the same work that OnGuildContributionMenu starts.
    /// </summary>
    void OnGuildContritubion()
    {
        StartCoroutine(GuildContributionProcess());
    }
    
	public void OnGuildSearchRefresh()
	{
        StartCoroutine(GuildSearchProcess());
	}
	#region Search
	/// <summary>
	/// Searches from the guild view with the typed name. An empty name still goes to the search
	/// request, unlike OnSearch in the non-guild view.
	/// </summary>
	public void OnGuildSearch( UIInput input )
	{
        StartCoroutine(GuildSearchProcess(input.value));
    }
	#endregion
    #region Notice & Introduce
	public GameObject noticeForm;
	public GameObject introduceForm;

	/// <summary>
	/// Opens the notice editor filled with the current notice, after the same owner or sub owner
	/// check used by the management tabs.
	/// </summary>
	public void OnGuildNoticePopup()
	{
	    long nfguid = UserDataManager.Instance().userinfo.nfguid;
	    bool isOwner = ( myGuildInfo.Data.owner == nfguid );
	    bool isSubOwner = ( myGuildInfo.Data.sub_owner == nfguid );
	    bool show = isOwner || isSubOwner;

	    if(show == false) {
	        MessageBox.ShowOk("Text_NotGuildManager", (b) => {}, "Text_OK");
	        return;
	    }
	    
	    if(noticeForm != null) {
	        noticeForm.SetActive(true);
	        UIInput input = noticeForm.GetComponentInChildren<UIInput>();
	        if(input != null) {
	            input.value = myGuildInfo.Data.notice;
	        }
	    }
	}

	/// <summary>
	/// Closes the editor and sends only the notice; introduce is passed as null.
	/// </summary>
	public void OnGuildNoticeChanged(UIInput input)
	{
	    if(noticeForm != null) {
	        noticeForm.SetActive(false);
	    }
	    
		StartCoroutine(UpdateGuildInfoProcess(input.value, null));
	}

    #endregion
    
	#region Leave Guild

	/// <summary>
	/// Asks for confirmation and withdraws from the guild. It then reloads the world map's user
	/// data and reopens the screen, which picks its view again from the user's guildId.
	/// </summary>
	IEnumerator GuildLeaveProcess()
	{
        yield return StartCoroutine(GuildInspectionProcess());
        
		bool agreed = false;
		// The dialog callback flag is treated as true for the refusing choice, hence the
		// inversion; every yes/no prompt in this class reads it the same way.
		yield return MessageBox.ShowYesNo("Text_Guild_AskWithdrawalGuild", (b) => { agreed = !b; } );
		if(!agreed) {
			yield break;
		}

        GameObject loading = UtilFunctions.GetLoadingProgress();
        yield return StartCoroutine(UserDataManager.Instance().WithdrawalGuild());
        loading.SendMessage("SetDestroy");

        WorldMapScript worldMapScript = UtilFunctions.GetWorldMapScript();
        if (worldMapScript)
        {
            worldMapScript.StartInitializeUserData();
        }

        Initialize();
	}

	public void OnGuildLeave() {
	  StartCoroutine(GuildLeaveProcess());
	}

	#endregion
	
    #region Introduce
	public void OnGuildIntroducePopup()
	{
	    long nfguid = UserDataManager.Instance().userinfo.nfguid;
	    bool isOwner = ( myGuildInfo.Data.owner == nfguid );
	    bool isSubOwner = ( myGuildInfo.Data.sub_owner == nfguid );
	    bool show = isOwner || isSubOwner;
	    
	    if(show == false) {
	        MessageBox.ShowOk("Text_NotGuildManager", (b) => {}, "Text_OK");
	        return;
	    }
	    
	    if(introduceForm != null) {
	        introduceForm.SetActive(true);
	        UIInput input = introduceForm.GetComponentInChildren<UIInput>();
	        if(input != null) {
	            input.value = myGuildInfo.Data.introduce;
	        }
	        
	    }
	}
	
	public void OnGuildIntroduceChanged(UIInput input)
	{
	    if(introduceForm != null) {
	        introduceForm.SetActive(false);
	    }
	    
	    StartCoroutine(UpdateGuildInfoProcess(null, input.value));
	}
    #endregion
    #region RequestGuildCheck

    /// <summary>
    /// Requests the daily guild check. On success the info tab and the world map user data are
    /// reloaded; on failure nothing else happens.
    /// </summary>
    IEnumerator RequestGuildCheckProcess()
	{
        yield return StartCoroutine(GuildInspectionProcess());
        GameObject loading = UtilFunctions.GetLoadingProgress();
        
        bool bSuccess = false;
        yield return StartCoroutine(UserDataManager.Instance().RequestGuildCheck(
															(bool b) => 
															{ 
																bSuccess = b; 
															}));
      
        loading.SendMessage("SetDestroy");

		if( bSuccess ) {
			OnMyGuildInfo ();
			WorldMapScript WorldmapScript =  UtilFunctions.GetUIRoot().GetComponentInChildren<WorldMapScript>();
			if(WorldmapScript)  {
				WorldmapScript.StartInitializeUserData();
			}
		}
	}
	/// <summary>
	/// Claims the attendance reward. A grade above 0 means something was granted, which is
	/// announced and followed by an info reload; the world map user data is reloaded in either
	/// case.
	/// </summary>
	IEnumerator RequestGuildCheckRewardProcess()
	{
        yield return StartCoroutine(GuildInspectionProcess());

        GameObject loading = UtilFunctions.GetLoadingProgress();

        int rewardGrade = 0;
        yield return StartCoroutine(UserDataManager.Instance().RequestGuildCheckReward(
                                                                            (int inGrade) => 
                                                                            {
                                                                                rewardGrade = inGrade;
                                                                            }));

        loading.SendMessage("SetDestroy");

        if (0 < rewardGrade)
        {
            yield return MessageBox.ShowOk("Text_GuildCheckReward", (b) => { });
            OnMyGuildInfo();
        }
        
		WorldMapScript WorldmapScript =  UtilFunctions.GetUIRoot().GetComponentInChildren<WorldMapScript>();
		if(WorldmapScript)  {
			WorldmapScript.StartInitializeUserData();
		}
    }


    public void OnRequestGuildCheck()
    {
        StartCoroutine(RequestGuildCheckProcess());
    }
    
    public void OnRequestGuildCheckReward()
    {
        StartCoroutine(RequestGuildCheckRewardProcess());
    }

    /// <summary>
    /// Tooltip for the disabled attendance reward button.
    /// </summary>
    public void OnRquestGuildCheckRewardOff(GameObject btnObject)
    {
        UtilFunctions.CreateTooltipBox(btnObject.transform.position, Localization.Get("Text_GuildCheckReward_NotYet"), false, false, 0, 1f, 5);
    }

    #endregion
    #region DeleteGuild

	/// <summary>
	/// Deletes the guild after two gates: more than one member blocks deletion with a message, and
	/// the user must confirm. A successful delete switches to the non-guild view, reloads user data
	/// and then announces it.
	/// </summary>
	IEnumerator DeleteGuildProcess()
	{
        yield return StartCoroutine(GuildInspectionProcess());

        // This local shares its name with the myGuildInfo field and hides that field inside this
        // method, so the info slot is not touched here.
        GuildInfo myGuildInfo = null;
        yield return StartCoroutine(UserDataManager.Instance().GetGuildInfo(UserDataManager.Instance().userinfo.guildId, (GuildInfo info) => { myGuildInfo = info; } ));

        // If the fetch returns null, the member count check is skipped and the confirmation still
        // appears.
        if (myGuildInfo != null && myGuildInfo.guild_members.Count > 1)
        {
            yield return MessageBox.ShowOk("Text_CantDeleteGuild", (b) => { });
            yield break;
        }

        bool bDelete = false;
        yield return MessageBox.ShowYesNo("Text_AskDeleteGuild", (b) => { bDelete = !b; }, "Text_OK", "Text_Cancel");

        if(!bDelete) {
            yield break;
        }

        GameObject loading = UtilFunctions.GetLoadingProgress();
        
        bool bDeleted = false;
        yield return StartCoroutine(UserDataManager.Instance().DeleteGuild((b) => { bDeleted = b; }));

        loading.SendMessage("SetDestroy");

        if(bDeleted)
        {
            yield return StartCoroutine(InitializeProcess(Mode.Non));

            WorldMapScript worldMapScript = UtilFunctions.GetWorldMapScript();
            if (worldMapScript)
            {
                worldMapScript.StartInitializeUserData();
            }

            yield return MessageBox.ShowOk("Text_Guild_DeleteGuild", (b) => { });
        }
	}

	#endregion
	
    #region Management

	/// <summary>
	/// Confirms with the member's name and exiles the member. On success it posts a leave line to
	/// guild chat; the management tab is reloaded whatever the result.
	/// </summary>
	IEnumerator ExileGuildMemeberProcess(long target, string name)
	{
        yield return StartCoroutine(GuildInspectionProcess());
        bool bYes = false;
        string message_str = string.Format( Localization.Get("Text_AskExileGuildMember"), name );
        yield return MessageBox.ShowYesNo(message_str,
		                                  (bNo) =>
		                                  {
                                            bYes = !bNo;
		                                  });
        if(!bYes) {
            yield break;
        }

        GameObject loading = UtilFunctions.GetLoadingProgress();
        
        yield return StartCoroutine(UserDataManager.Instance().ExileGuildMemeber(target,
		                                                         (bool result) =>
		                                                         { 
			                                                        if(result) {
			                                                            ChatManager.Instance().SendChat(Localization.Format("Text_GuildChat_LeaveGuild", name), 
			                                                                ChatManager.MessageInfo.Type.GuildChat);
			                                                        }
		                                                         }));

        loading.SendMessage("SetDestroy");

        yield return StartCoroutine( GuildManagementProcess() );
    }

	/// <summary>
	/// Starts the delete flow, whose own checks decide whether anything is sent.
	/// </summary>
	public void OnDeleteGuild()
	{
		StartCoroutine(DeleteGuildProcess());
	}

	public void OnExileGuildMember(GuildMemberSlot slot)
	{
		// friendInfo on the slot supplies both the id sent with the request and the name shown in
		// the prompt and in chat.
		StartCoroutine(ExileGuildMemeberProcess(slot.friendInfo.nfguid, slot.friendInfo.name));
	}

    public void OnChangeGuildOwner(GuildMemberSlot slot)
    {
        StartCoroutine(ChangeGuildOwnerProcess(slot.friendInfo.nfguid, slot.friendInfo.name));
    }

    /// <summary>
    /// Confirms and transfers ownership to the target, then refreshes the info tab with the same
    /// toggle-or-direct pattern as InitializeProcess.
    /// </summary>
    IEnumerator ChangeGuildOwnerProcess(long target, string name)
    {
        yield return StartCoroutine(GuildInspectionProcess());
        bool bYes = false;
        string message_str = string.Format(Localization.Get("Text_AskChangeGuildOwner"), name);
        yield return MessageBox.ShowYesNo(message_str,
                                          (bNo) =>
                                          {
                                              bYes = !bNo;
                                          });
        if (!bYes)
        {
            yield break;
        }

        GameObject loading = UtilFunctions.GetLoadingProgress();

        yield return StartCoroutine(UserDataManager.Instance().ChangeGuildOwner(target));

        loading.SendMessage("SetDestroy");

        if (GuildFirstToggle.value == false)
        {
            GuildFirstToggle.value = true;
        }
        else
        {
            OnMyGuildInfo();
        }
    }

    /// <summary>
    /// Reason for calling ChangeGuildSubOwnerProcess; it chooses the prompt text and the id that is
    /// sent.
    /// </summary>
    public enum ChangeSubOwnerPurpose
    {
        Set,
        Unset,
        Change
    }

    /// <summary>
    /// Sets, replaces or clears the sub owner. Set and Change both send the target's nfguid and
    /// differ only in their prompt, while Unset sends 0. It exits at once if the slot's guild data
    /// or member entry is null, and unlike the other actions it does not run the inspection check.
    /// </summary>
    IEnumerator ChangeGuildSubOwnerProcess(GuildInfo guildInfo, FriendInformation target, ChangeSubOwnerPurpose purpose)
    {
        if (guildInfo == null || target == null)
            yield break;

        string popupAsk = string.Empty;
        long nfguid = 0L;

        switch (purpose)
        {
            case ChangeSubOwnerPurpose.Set:
                popupAsk = string.Format(Localization.Get("Text_Ask_Set_Subowner"), target.name);
                nfguid = target.nfguid;
                break;

            case ChangeSubOwnerPurpose.Change:
                popupAsk = string.Format(Localization.Get("Text_Ask_Change_Subowner"), target.name);
                nfguid = target.nfguid;
                break;

            case ChangeSubOwnerPurpose.Unset:
                popupAsk = string.Format(Localization.Get("Text_Ask_Unset_Subowner"), target.name);
                nfguid = 0;
                break;
        }

        bool bYes = false;
        yield return MessageBox.ShowYesNo(popupAsk,
                                          (bNo) =>
                                          {
                                              bYes = !bNo;
                                          });
        if (!bYes)
        {
            yield break;
        }

        GameObject loading = UtilFunctions.GetLoadingProgress();

        yield return StartCoroutine(UserDataManager.Instance().ChangeGuildSubOwner(nfguid));

        loading.SendMessage("SetDestroy");

        if (GuildFirstToggle.value == false)
        {
            GuildFirstToggle.value = true;
        }
        else
        {
            OnMyGuildInfo();
        }
    }

    public void OnSetGuildSubOnwer(GuildMemberSlot slot)
    {
        StartCoroutine(ChangeGuildSubOwnerProcess(slot.GuildData, slot.friendInfo, ChangeSubOwnerPurpose.Set));
    } 

    public void OnChangeGuildSubOnwer(GuildMemberSlot slot)
    {
        StartCoroutine(ChangeGuildSubOwnerProcess(slot.GuildData, slot.friendInfo, ChangeSubOwnerPurpose.Change));
    }

    public void OnUnsetGuildSubOnwer(GuildMemberSlot slot)
    {
        StartCoroutine(ChangeGuildSubOwnerProcess(slot.GuildData, slot.friendInfo, ChangeSubOwnerPurpose.Unset));
    }

	/// <summary>
	/// Accepts a join request for the cached guild id, posts a join line to guild chat on success,
	/// then reloads the request list.
	/// </summary>
	IEnumerator AgreeRequestProcess(long target, string name)
	{
        yield return StartCoroutine(GuildInspectionProcess());

        bool bCancel = false;
        string message_str = string.Format(Localization.Get("Text_Guild_AgreeRequest"), name);
        yield return MessageBox.ShowYesNo(message_str,
		                                  (b) => 
		                                  {
			                                 bCancel = b;
		                                  });
        if(bCancel) {
            yield break;
        }

        GameObject loading = UtilFunctions.GetLoadingProgress();
        yield return StartCoroutine(UserDataManager.Instance().AgreeGuildRequest(MY_GUILD_INFO.id, target, 
		                                        (b) => 
                                                { 
			                                        if(b) {
			                                            ChatManager.Instance().SendChat(
                                                                            Localization.Format("Text_GuildChat_JoinGuild", name), 
                                                                            ChatManager.MessageInfo.Type.GuildChat);
			                                        }
                                                }));
        loading.SendMessage("SetDestroy");


        yield return StartCoroutine( GuildRequestManagementProcess() );
	}

	/// <summary>
	/// Rejects a join request after confirmation and reloads the request list.
	/// </summary>
	IEnumerator RejectRequestProcess(long target, string name)
	{
        yield return StartCoroutine(GuildInspectionProcess());
        bool bYes = false;
        string message_str = string.Format(Localization.Get("Text_AskRejectRequest"), name);
		yield return MessageBox.ShowYesNo(message_str,
		                                  (bNo) =>
		                                  {
                                            bYes = !bNo;
		                                  });
        if(!bYes) {
            yield break;
        }

        GameObject loading = UtilFunctions.GetLoadingProgress();
        yield return StartCoroutine(UserDataManager.Instance().RejectGuildRequest(MY_GUILD_INFO.id, target));
        loading.SendMessage("SetDestroy");

        yield return StartCoroutine( GuildRequestManagementProcess() );
	}

    /// <summary>
    /// Accept and reject both take the requester's id and name from the clicked slot.
    /// </summary>
    public void OnAgreeRequest(GuildMemberSlot slot)
    {
	   StartCoroutine(AgreeRequestProcess(slot.friendInfo.nfguid, slot.friendInfo.name));
    }

    public void OnRejectRequest(GuildMemberSlot slot)
    {
		StartCoroutine(RejectRequestProcess(slot.friendInfo.nfguid, slot.friendInfo.name));
    }

	/// <summary>
	/// Opens the member's own world view by nfguid.
	/// </summary>
	public void OnVisit(GuildMemberSlot slot)
	{
		WorldMapScript worldMapScript = UtilFunctions.GetWorldMapScript ();
		if (worldMapScript != null) {
			worldMapScript.OpenOtherUser(slot.friendInfo.nfguid);
		}
	}

    #endregion

    #region guild JoinType

	/// <summary>
	/// Toggle that shows and edits the guild's open-join flag; driven by OnGuildJoinTypeChange and
	/// GuildJoinTypeChangeProcess.
	/// </summary>
	public UIToggle guildJoinTypeToggle;
	
	bool bFirstOpenJoinType = true;
	
	// active 딜레게이트라 초기세팅시 활성화됨.
	public void OnGuildJoinTypeChange(UIToggle guildType)
	{
		if(bFirstOpenJoinType)
		{
			bFirstOpenJoinType = false;
			return;
		}

		// After the first call, a request is sent only when the toggle differs from the cached
		// join_free, so setting the toggle to the cached value is harmless.
		bool type = guildType.value;
		GuildInfo info = myGuildInfo.Data;

		if(info.join_free != type)
		{
            StartCoroutine( GuildJoinTypeChangeProcess(type) );
        }
    }

	/// <summary>
	/// Sends the new join type. On failure the toggle is put back to the opposite value; that
	/// change re-enters the handler, which now finds it equal to join_free and sends nothing.
	/// </summary>
	IEnumerator GuildJoinTypeChangeProcess(bool bFree) 
	{
        yield return StartCoroutine(GuildInspectionProcess());
        GameObject loading = UtilFunctions.GetLoadingProgress();

		GuildInfo guildInfo = myGuildInfo.Data;        

        bool bSuccess = false;
        yield return StartCoroutine(UserDataManager.Instance().SetGuildJoinType( guildInfo.id, bFree, ( bool r ) => { bSuccess = r; } ));

        if (!bSuccess)
        {
			guildJoinTypeToggle.value = !bFree;
            loading.SendMessage("SetDestroy");
            yield break;
        }
		// The cache is updated before the toggle, so the handler call that setting the toggle
		// triggers sees matching values and does not start another request.
		MY_GUILD_INFO.join_free = bFree;
		guildJoinTypeToggle.value = bFree;

		loading.SendMessage("SetDestroy");
	}
	#endregion
	
	#region LevelUp
	public void OnRequestGuildLevelUp()
	{
		StartCoroutine(RequestGuildLevelUpProcess());
	}
	
	/// <summary>
	/// Requests a guild level up and, on success, starts a reload of the contribution tab to show
	/// the new state; no message is shown here.
	/// </summary>
	IEnumerator RequestGuildLevelUpProcess()
	{
        yield return StartCoroutine(GuildInspectionProcess());
		bool bSucess = false;
		GameObject loading = UtilFunctions.GetLoadingProgress();
		yield return StartCoroutine(
			UserDataManager.Instance().RequestGuildLevelUp(
				(bool bLevelUp) =>
			{
				bSucess = bLevelUp;
			}
			));
		loading.SendMessage ("SetDestroy");
		if (bSucess == true) {
			StartCoroutine (GuildContributionProcess ());
		}
	}
	#endregion

	#region GuildPopupInform
	public GuildPopupInfoScript guildPopupInfoScript;
	
	/// <summary>
	/// Each of these opens the shared info popup with a popup type and the cached guild level.
	/// </summary>
	public void OpenAttendRewardInfo()
	{
        guildPopupInfoScript.gameObject.SetActive(true);
		guildPopupInfoScript.Initialize(GuildPopupInfoScript.GUILD_POPUP_TYPE.AttendReward, MY_GUILD_INFO.level);
	}
	
	public void OpenContributionRankRewardInfo()
	{
        guildPopupInfoScript.gameObject.SetActive(true);
		guildPopupInfoScript.Initialize(GuildPopupInfoScript.GUILD_POPUP_TYPE.ContributionRankReward, MY_GUILD_INFO.level);
	}
	
	public void OpenContributionRewardInfo()
	{
        guildPopupInfoScript.gameObject.SetActive(true);
		guildPopupInfoScript.Initialize(GuildPopupInfoScript.GUILD_POPUP_TYPE.ContributionReward, MY_GUILD_INFO.level);
	}
	
    public void OpenBuffListInfo()
	{
        guildPopupInfoScript.gameObject.SetActive(true);
		guildPopupInfoScript.Initialize(GuildPopupInfoScript.GUILD_POPUP_TYPE.Buff, MY_GUILD_INFO.level);
	}
	
	/// <summary>
	/// Double-click guard while the rank request runs; it is cleared on every exit of
	/// ContributionRankInfoProcess.
	/// </summary>
	bool bClickedContributionRankInfo = false;
	public void OpenContributionRankInfo(GameObject btn)
	{
        if (bClickedContributionRankInfo)
            return;

        bClickedContributionRankInfo = true;

        StartCoroutine(ContributionRankInfoProcess());
	}

    /// <summary>
    /// Fetches the guild rank list and shows it in the info popup. If the callback never sets the
    /// array, it stays null, the guard is cleared and nothing opens.
    /// </summary>
    IEnumerator ContributionRankInfoProcess()
    {
	    yield return StartCoroutine (GuildInspectionProcess ());
	    GuildInfo[] guildRankInfos = null;
	    GameObject loading = UtilFunctions.GetLoadingProgress ();
	    yield return StartCoroutine (
		    UserDataManager.Instance ().RequestGuildRankInfo (
                (List<GuildInfo> rankInfos) => 
                {
                    guildRankInfos = rankInfos.ToArray();
                }
		    ));
	    loading.SendMessage ("SetDestroy");        
      
        if(guildRankInfos == null)
        {
            bClickedContributionRankInfo = false;
            yield break;
        }

        guildPopupInfoScript.gameObject.SetActive (true);
        guildPopupInfoScript.Initialize (guildRankInfos);
        bClickedContributionRankInfo = false;
    }

	#endregion
	
	#region GuildAttendance

    public void ClickGuildAutoAttendance()
    {
        
    }

    /// <summary>
    /// Runs the pending guild claims in a fixed order, based on the cached lastUpdatedGuildInfo:
    /// attendance, attendance reward, buff and contribution reward. Each success sets one flag in
    /// successed. If any flag is set, a single message lists them, and its OK reloads the info tab.
    /// It exits early with no user, no guild, or when the user is not in the cached member list.
    /// </summary>
    IEnumerator GuildAutoAttendance_co()
    {
        UserDataManager manager = UserDataManager.Instance();
        UserInfo userInfo = manager.userinfo;

        if(userInfo == null || userInfo.guildId == 0) {
            yield break;
        }

        GuildInfo guildInfo = null;
		GameObject loading = UtilFunctions.GetLoadingProgress ();
		guildInfo = userInfo.lastUpdatedGuildInfo;

        // Finds this user in the cached member list by nfguid, to read whether today's attendance
        // is already recorded.
        GuildMemberInformation member = guildInfo.guild_members.Find((gi) => { return gi.nfguid == userInfo.nfguid; });

        if(member == null) {
			loading.SendMessage("SetDestroy");
            yield break;
        }

        // One flag per claim, in the same order as parseMsg below: 0 attendance, 1 attendance
        // reward, 2 buff, 3 contribution reward.
        bool[] successed = new bool[4];
        WorldMapScript worldMapScript = UtilFunctions.GetWorldMapScript();

        // 출석없을시에만 출석보상 처리
        if(!member.bTodayAttendanced) {
            yield return StartCoroutine(manager.RequestGuildCheck((b) => { successed[0] = b; }));
            if(successed[0]) {
                // The local guildInfo is refreshed here, but the later checks read
                // userInfo.lastUpdatedGuildInfo.
                yield return StartCoroutine(manager.GetGuildInfo(userInfo.guildId, 
                                                        (GuildInfo info) => 
                                                            { guildInfo = info; } ));
                if(worldMapScript) {
                    worldMapScript.StartInitializeUserData ();
                }
            }
        }

        // 출석보상 하지 않았을 경우
        if(userInfo.lastUpdatedGuildInfo.hasReward == true) {
            int rewardGrade = 0;
            yield return StartCoroutine(
                            manager.RequestGuildCheckReward((int inGrade) => { rewardGrade = inGrade; }));

            // A grade of 0 or less counts as nothing granted.
            successed[1] = 0 < rewardGrade;
            if(successed[1]) {
                yield return StartCoroutine(manager.GetGuildInfo(userInfo.guildId, 
                                                        (GuildInfo info) => 
                                                            { guildInfo = info; } ));
            }

            if(worldMapScript) {
                worldMapScript.StartInitializeUserData ();
            }
        }

        // 길드버프
        if(userInfo.lastUpdatedGuildInfo.hasBuff == true) {
            // The buff flag takes the callback's success value; the score is not used.
            yield return StartCoroutine(manager.RequestGuildBuff((bool b, int score) => { successed[2] = b; }));
            yield return StartCoroutine(manager.GetLobbyNewInfo());

            if(worldMapScript) {
                worldMapScript.UpdateGuildNofity();
            }
        }

        // 길드 기여도 보상
        if(userInfo.lastUpdatedGuildInfo.hasContributionReward == true) {
            int lastWeekContributionTotal = 0;
            yield return StartCoroutine(manager.RequestGuildContributionReward((int weekContributionTotal) => { lastWeekContributionTotal = weekContributionTotal; } ));

            // A total of -1 marks no reward; any other total, 0 included, counts as success.
            successed[3] = !(lastWeekContributionTotal == -1);
            yield return StartCoroutine(manager.GetLobbyNewInfo());

            if(successed[3] && worldMapScript) {
                worldMapScript.UpdateGuildNofity();
            }
    	}

		loading.SendMessage("SetDestroy");

        // If no flag was set, the coroutine ends without a message.
        bool nothing = true;
        for(int i=0; i<4; ++i) {
            if(successed[i]) {
                nothing = false;
                break;
            }
        }

        if(nothing) { // 처리할게 없서요..
            yield break;
        }
            
        string[] parseMsg = { "Text_Auto_Guild_Attendence",
                              "Text_Auto_Guild_AttendenceReward",
                              "Text_Auto_Guild_ContributionBuff",
                              "Text_Auto_Guild_ContributionReward" };

        StringBuilder builder = new StringBuilder();
        // Builds one line per successful claim from its localized key; for example, attendance and
        // buff both succeeding give the attendance text, a newline, then the buff text.
        for(int i=0; i<parseMsg.Length; ++i) {
            if(!successed[i]) {
                continue;
            }

            builder.AppendFormat("{0}", Localization.Get(parseMsg[i]));
            
            if(i + 1 < parseMsg.Length) {
                builder.Append("\n");
            }
        }

        yield return MessageBox.ShowOk(builder.ToString(), (b) => { OnMyGuildInfo(); }, "Text_OK", 10000, true );
    }

	/// <summary>
	/// True only on Thursday from 00:00 to 01:59 by UserDataManager's clock: Thursday 01:45 passes
	/// and 02:00 fails. Hour is never negative, so the first hour test always holds.
	/// </summary>
	bool IsGuildContributionRewardWorkTime()
	{		
		System.DateTime now = UserDataManager.Instance().Now;

		bool isThu = (now.DayOfWeek == System.DayOfWeek.Thursday);
		bool isWorkTime = (now.Hour >= 0) && (now.Hour <= 1);

		return isThu && isWorkTime;
	}
	
	#region Buff 
	/// <summary>
	/// Double-click guard for the buff claim; it is cleared when the process ends.
	/// </summary>
	bool bClickedGuildBuff = false;
    
	public void OnRequestGuildBuff()
	{
        if (bClickedGuildBuff)
            return;

        bClickedGuildBuff = true;

        StartCoroutine(RequestGuildBuffProcess());
	}
	
	public void OnRequestGuildBuffOff(GameObject btnObject)
	{
        UtilFunctions.CreateTooltipBox(btnObject.transform.position, Localization.Get("Text_GuildBuff_NotYet"), false, false, 0, 1f, 5);
	}

    /// <summary>
    /// Claims the buff, refreshes lobby info, shows the buff message and switches the buff button
    /// to off. It then refreshes the world map notify and the contribution new mark from the
    /// updated flags.
    /// </summary>
    IEnumerator RequestGuildBuffProcess()
    {
        yield return StartCoroutine(GuildInspectionProcess());
        GameObject loading = UtilFunctions.GetLoadingProgress();

        yield return StartCoroutine(UserDataManager.Instance().RequestGuildBuff((bool success, int score) => { }));
        yield return StartCoroutine(UserDataManager.Instance().GetLobbyNewInfo());

        loading.SendMessage("SetDestroy");
        yield return MessageBox.ShowOk(Localization.Get("Text_GuildContributionBuff"), (b) => { });

        getBuffOn.SetActive(false);
        getBuffOff.SetActive(true);

        WorldMapScript worldMapScript = UtilFunctions.GetWorldMapScript();
        if(worldMapScript) {
            worldMapScript.UpdateGuildNofity();
        }

        if (GuildContributionNewMark)
        {
            GuildContributionNewMark.SetActive((UserDataManager.Instance().HAS_GUILD_CONTRIBUTION_REWARD || UserDataManager.Instance().HAS_GUILD_CONTRIBUTION_BUFF));
        }

        bClickedGuildBuff = false;
    }
	#endregion
	#region Rank Reward
	/// <summary>
	/// Double-click guard for the rank reward claim; it is cleared on both exits of the process.
	/// </summary>
	bool bClickedGuildContributionRankReward = false;
	public void OnRequestGuildContributionRankReward()
	{
        if (bClickedGuildContributionRankReward)
            return;

        bClickedGuildContributionRankReward = true;

        StartCoroutine(RequestGuildContributionRankRewardProcess());
	}
	
	public void OnRequestGuildContributionRankRewardOff(GameObject btnObject)
	{
		UtilFunctions.CreateTooltipBox(btnObject.transform.position, Localization.Get("Text_GuildContributionReward_NotYet"), false, false, 0, 1f, 5);
	}
	
    /// <summary>
    /// Claims last week's rank reward, where a rank of 0 means nothing to claim and ends early.
    /// Otherwise the reward row for that rank and percentage is looked up and shown in a common
    /// reward popup, the contribution button is switched off and the notify marks are refreshed.
    /// </summary>
    IEnumerator RequestGuildContributionRankRewardProcess()
    {    
        yield return StartCoroutine(GuildInspectionProcess());
        int lastWeekRank = 0;
        int lastWeekPct = 0;
        int lastWeekContributionTotal = 0;

        GameObject loading = UtilFunctions.GetLoadingProgress();
        yield return StartCoroutine(UserDataManager.Instance().RequestGuildContributionRankReward((int inRank, int inPct, int weekContributionTotal) => 
                                                                                                {
                                                                                                    lastWeekRank = inRank;
                                                                                                    lastWeekPct = inPct;
                                                                                                    lastWeekContributionTotal = weekContributionTotal;
                                                                                                }));
        yield return StartCoroutine(UserDataManager.Instance().GetLobbyNewInfo());

        loading.SendMessage("SetDestroy");

        if(lastWeekRank == 0)
        {
            bClickedGuildContributionRankReward = false;
            yield break;
        }
        
		GameObject rewardPrefab = UtilFunctions.CreateCommonRewardPopup(this.gameObject);
		if(rewardPrefab != null)
		{
			CommonRewardPopup commonRewardScript = rewardPrefab.GetComponent<CommonRewardPopup>();
			if(commonRewardScript != null)
			{
                CGuildContributionRankReward rewardInfo = GameDataTable.Instance().GetCurrentContributionRankReward(lastWeekRank, lastWeekPct);
                string titleText = Localization.Get("Text_GuildContributionRankReward_Title");
                string topText = Localization.Get("Text_GuildContributionRankReward");
                string bottomText = Localization.Get("Text_GuildContributionReward_Ranking");
                // The format arguments are the weekly total, rank and percentage as 0, 1 and 2, so
                // a total of 3400, rank 5 and 12 percent fill them in that order.
                bottomText = string.Format(bottomText, lastWeekContributionTotal, lastWeekRank, lastWeekPct);

                commonRewardScript.gameObject.SetActive(true);
                commonRewardScript.Initialize(rewardInfo.REWARD_INFOS, titleText, topText, bottomText);
			}
		}

        getContributionOn.SetActive(false);
        getContributionOff.SetActive(true);

        WorldMapScript worldMapScript = UtilFunctions.GetWorldMapScript();
        if(worldMapScript) {
            worldMapScript.UpdateGuildNofity();
        }

		if(GuildContributionNewMark)
		{
			GuildContributionNewMark.SetActive( (UserDataManager.Instance().HAS_GUILD_CONTRIBUTION_REWARD || UserDataManager.Instance().HAS_GUILD_CONTRIBUTION_BUFF));
		}
 
        bClickedGuildContributionRankReward = false;
    }
	#endregion
	#region Friday Reward
	/// <summary>
	/// Double-click guard for the contribution reward claim, cleared on both exits.
	/// </summary>
	bool bClickedGuildContributionReward = false;
	public void OnRequestGuildContributionReward()
	{
        if (bClickedGuildContributionReward)
            return;

        bClickedGuildContributionReward = true;

		StartCoroutine(RequestGuildContributionRewardProcess());
	}

	public void OnRequestGuildContributionRewardOff(GameObject btnObject)
	{
		UtilFunctions.CreateTooltipBox(btnObject.transform.position, Localization.Get("Text_GuildContributionReward_NotYet"), false, false, 0, 1f, 5);
	}

	/// <summary>
	/// Claims the reward for last week's contribution total, where -1 means nothing to claim.
	/// Otherwise the reward row for that total is shown in a common reward popup and the
	/// contribution button is switched off.
	/// </summary>
	IEnumerator RequestGuildContributionRewardProcess()
	{
        yield return StartCoroutine(GuildInspectionProcess());

        int lastWeekContributionTotal = 0;

        GameObject loading = UtilFunctions.GetLoadingProgress();
        
        yield return StartCoroutine(UserDataManager.Instance().RequestGuildContributionReward(
                                                                        (int weekContributionTotal) => 
                                                                        {
                                                                            lastWeekContributionTotal = weekContributionTotal;
                                                                        }));

        yield return StartCoroutine(UserDataManager.Instance().GetLobbyNewInfo());

        loading.SendMessage("SetDestroy");

        if(lastWeekContributionTotal == -1)
        {
            bClickedGuildContributionReward = false;
            yield break;
        }
 
		GameObject rewardPrefab = UtilFunctions.CreateCommonRewardPopup(this.gameObject);
		if(rewardPrefab != null)
		{
			CommonRewardPopup commonRewardScript = rewardPrefab.GetComponent<CommonRewardPopup>();
			if(commonRewardScript != null)
			{
                CGuildContributionReward rewardInfo = GameDataTable.Instance().GetCurrentContributionReward(lastWeekContributionTotal);
                string titleText = Localization.Get("Text_GuildContributionReward_Title");
                string topText = Localization.Get("Text_GuildContributionReward");
                string bottomText = Localization.Get("Text_GuildContributionReward_Normal");
                bottomText = string.Format(bottomText, lastWeekContributionTotal);

                commonRewardScript.gameObject.SetActive(true);
                commonRewardScript.Initialize(rewardInfo.REWARD_INFOS, titleText, topText, bottomText);
			}
		}

		getContributionOn.SetActive(false);
		getContributionOff.SetActive(true);

        WorldMapScript worldMapScript = UtilFunctions.GetWorldMapScript();
        if(worldMapScript) {
            worldMapScript.UpdateGuildNofity();
        }

		if(GuildContributionNewMark)
		{
			GuildContributionNewMark.SetActive( (UserDataManager.Instance().HAS_GUILD_CONTRIBUTION_REWARD || UserDataManager.Instance().HAS_GUILD_CONTRIBUTION_BUFF));
		}

        bClickedGuildContributionReward = false;
	}
	#endregion
	#endregion
	
	#region GuildMark
	/// <summary>
	/// Opens the emblem picker in the shared info popup; OnChangeGuildMark then submits its EMBLEM.
	/// </summary>
	public void OpenChangeGuildMark()
	{
		guildPopupInfoScript.gameObject.SetActive(true);
		guildPopupInfoScript.Initialize_GuildMark();
	}
	
	bool bClickedChangeGuildMark = false;
	public void OnChangeGuildMark()
	{
        if (bClickedChangeGuildMark)
            return;

        bClickedChangeGuildMark = true;

		StartCoroutine(ChangeGuildMarkProcess());
	}
	
    /// <summary>
    /// Changing the emblem needs at least 50000 gold, checked locally before any request. On
    /// success a message is shown, the picker is closed and the info tab is reloaded. The guard is
    /// cleared on every exit.
    /// </summary>
    IEnumerator ChangeGuildMarkProcess()
    {
        yield return StartCoroutine(GuildInspectionProcess());
        if (UserDataManager.Instance().userinfo.gold < 50000)
        {
            yield return MessageBox.ShowOk("Text_NotEnoughGold", (b) => { });
            bClickedChangeGuildMark = false;
            yield break;
        }


        bool bSucess = false;
        GameObject loading = UtilFunctions.GetLoadingProgress();
        yield return StartCoroutine(
                UserDataManager.Instance().RequestGuildMark(guildPopupInfoScript.EMBLEM,
                                                            (bool b) => 
                                                            {
                                                                bSucess = b;
                                                            }));
        loading.SendMessage("SetDestroy");
        if (bSucess)
        {
            yield return MessageBox.ShowOk("Text_GuildMark_Success", (b) => { });
            guildPopupInfoScript.OnClose();
            OnMyGuildInfo();
        }

        bClickedChangeGuildMark = false;
    }
	#endregion
	
	#region Open Functions
	public GuildWareHouseScript GuildWareHouse;
	public GameObject GuildBoardButton;

	public UILabel GuildBoardRecentMessage;

	/// <summary>
	/// Opens the warehouse unless its inspection is active. The open time is stored under
	/// LastGuildWareHouseOpen before the world map refreshes its notifies, then the warehouse is
	/// initialized.
	/// </summary>
	IEnumerator OpenWareHouseProcess()
	{
        if(UserDataManager.Instance().IS_GUILD_WAREHOUSE_INSPECTION)
        {
            yield return MessageBox.ShowOk("Text_GuildWareHouse_Invalid_Open_WareHouse", (b) => { });
            yield break;
        }
        
		UtilFunctions.StoreNowDateTime("LastGuildWareHouseOpen");

		WorldMapScript worldMapScript = UtilFunctions.GetUIRoot().GetComponent<WorldMapScript> ();
		if(worldMapScript != null) {
			worldMapScript.UpdateNotifies();
		}

		GuildWareHouse.Initialize ();
	}

	public void OnGuildRaid()
	{
		WorldMapScript worldMapScript = UtilFunctions.GetWorldMapScript ();
		if (worldMapScript != null) {
			worldMapScript.OpenGuildRaid();
		}
	}

	/// <summary>
	/// Opens the forum and clears the board new mark and latest message locally; the next info load
	/// sets them again.
	/// </summary>
	public void OnGuildForum()
	{
		WorldMapScript worldMapScript = UtilFunctions.GetWorldMapScript ();
		if (worldMapScript != null) {
			worldMapScript.OpenGuildForum();
		}

		if (GuildBoardButton) {
			GameObject newMark = UtilFunctions.FindChild(GuildBoardButton, "NewMark", true); 
			if(newMark) {
				newMark.SetActive(false);
			}

			if(GuildBoardRecentMessage) {
				GuildBoardRecentMessage.gameObject.SetActive(false);
			}
		}
	}

	#region UserDetail
	public UserInfoPopup guildUserInfoPopup;

    /// <summary>
    /// Shows a member's profile popup, labelled with the player's own guild name from the cached
    /// data.
    /// </summary>
    public void OpenUserInfo(GuildMemberSlot slot)
	{
        guildUserInfoPopup.gameObject.SetActive(true);
		FriendInformation f = slot.friendInfo;
		guildUserInfoPopup.Initialize( f.name, f.leaderInfo.FACE, f.level, f.nfguid, myGuildInfo.Data.name );
	}
	
	/// <summary>
	/// Opens the warehouse only when a warehouse panel is assigned, cached guild data exists and
	/// the guildId is non-zero.
	/// </summary>
	public void OpenGuildWareHouse()
	{
		if( GuildWareHouse == null ) { return; }
		if( MY_GUILD_INFO == null ) { return; }
		if( UserDataManager.Instance().userinfo.guildId == 0 ) { return; }

		StartCoroutine(OpenWareHouseProcess());
	}
	#endregion
	#endregion
	
	#region Guild History
	/// <summary>
	/// History sub-tab handler. It ignores a null toggle, an empty toggle list and off changes;
	/// otherwise it finds the entry paired with the toggle and loads that list type.
	/// </summary>
	public void OnGuildHistoryToggle( UIToggle toggle )
	{
		if( toggle == null ) {
			return;
		}

		if(guildHistoryToggles == null || guildHistoryToggles.Length == 0) {
			return;
		}

		System.Func< UIToggle, HistoryToggles > friendFindTogle = 
			(UIToggle currentToggle)
			=>
		{
			for(int i=0; i<guildHistoryToggles.Length; ++i) {
				HistoryToggles item = guildHistoryToggles[i];
				if(item == null) {
					continue;
				}

				if(item.toggle == currentToggle) {
					return item;
				}
			}
			
			return null;
		};

		if(toggle.value == true) {
			HistoryToggles findItem = friendFindTogle(toggle);

			StartCoroutine(GuildHistroyProcess(findItem.type));
		}
	}
	#endregion

	#region GuildBattle
	/// <summary>
	/// Target of a member battle, kept in fields because enterGuildBattle only receives the party.
	/// </summary>
	private long battleNFguid;
	private string battleNickName;
	private int battleLevel;

    /// <summary>
    /// Starts a friend battle against the member shown in the profile popup. It stores the target,
    /// writes its id to the targetFriendNFGUID preference, opens party selection with
    /// enterGuildBattle as the callback and closes the popup. The level comes from the popup label
    /// and is 0 if the text does not parse.
    /// </summary>
    public void OnGuildBattle(UserInfoPopup GuildInfo)
	{
		WorldMapScript worldMapScript = UtilFunctions.GetWorldMapScript ();
		if (worldMapScript != null) {
			battleNFguid = GuildInfo.nfguid;
			battleNickName = GuildInfo.nickname.text;
			int.TryParse(GuildInfo.level.text, out battleLevel);
			
			PlayerPrefsScript.SetString ("targetFriendNFGUID", battleNFguid.ToString ());
			worldMapScript.OpenBattleParty(WORLD_TYPE.FRIEND_BATTLE, 1, 1, DUNGEON_DIFFICULTY.EASY, enterGuildBattle, null, null, null);
			guildUserInfoPopup.OnClose ();
		}
	}
	
	/// <summary>
	/// Called back with the chosen party; a null party ends here without a battle.
	/// </summary>
	protected void enterGuildBattle(Party enterParty) {
		if (enterParty == null) {
			return;
		}
		
		StartCoroutine(UtilFunctions.BattleProcessForGuildMemberBattle(this, enterParty, battleNFguid, battleNickName, battleLevel));
	}
	#endregion

    #region NonGuild Search	
    public GuildInfoSlot recommendSlotBase;
	public CSUIElementViewGrid recommendViewGrid;
    List<GuildInfoSlot> recommendList = new List<GuildInfoSlot>();
    public GameObject non_noGuildLabel;
    public GameObject non_noRecordLabel;
    public GameObject searchContainer;

	/// <summary>
	/// Non-guild recommended list, fetched with the true flag; the no-guild label tracks whether a
	/// list came back.
	/// </summary>
	IEnumerator RecommendProcess()
	{
        GameObject loading = UtilFunctions.GetLoadingProgress();

        List<GuildInfo> infos = null;
		yield return StartCoroutine(UserDataManager.Instance().GetGuildRecommentList(true,
																		(List<GuildInfo> inList) =>
																		{
                                                                           infos = inList;
																		}));
        if(infos != null) {
            non_noGuildLabel.SetActive(false);
        }
        else {
            non_noGuildLabel.SetActive(true);
        }

		yield return StartCoroutine(RefreshList(infos));
        loading.SendMessage("SetDestroy");
    }

	/// <summary>
	/// Non-guild search by name; it shows at most one guild, or the no-guild label when none is
	/// found.
	/// </summary>
	IEnumerator SearchProcess(string name)
	{
        GameObject loading = UtilFunctions.GetLoadingProgress();
        
        GuildInfo info = null;
		yield return StartCoroutine(UserDataManager.Instance().GetGuildSearch(name,
		                                                                      (GuildInfo inInfo) =>
		                                                                      {
																				info = inInfo;
		                                                                      }));
		List<GuildInfo> infos = new List<GuildInfo>();

		if(info != null) { 
            infos.Add(info);
            non_noGuildLabel.SetActive(false);
        }
        else {
            non_noGuildLabel.SetActive(true);
        }
        
        yield return StartCoroutine(RefreshList(infos));
        loading.SendMessage("SetDestroy");
    }

	/// <summary>
	/// Lists the guilds the player has asked to join, passing awaiting mode to each row's
	/// Initialize.
	/// </summary>
	IEnumerator AwaitingListProcess()
	{
        GameObject loading = UtilFunctions.GetLoadingProgress();
        
        List<GuildInfo> infos = null;
		yield return StartCoroutine(UserDataManager.Instance().GetGuildAwaitingList(
																		(List<GuildInfo> inList) =>
																		{
                                                                           infos = inList;
																		}));
        if(infos != null) {
            non_noRecordLabel.SetActive(false);
        }
        else {
            non_noRecordLabel.SetActive(true);
        }

		yield return StartCoroutine(RefreshList(infos, true));
        loading.SendMessage("SetDestroy");
    }

	/// <summary>
	/// Shared rebuild for the three non-guild lists. The template is active only while clones are
	/// made and is hidden again afterwards, so it never shows in the grid.
	/// </summary>
	IEnumerator RefreshList( List<GuildInfo> infos, bool awaitingListMode = false )
	{
		foreach( GuildInfoSlot slot in recommendList )
		{
			slot.gameObject.SetActive(false);
			recommendViewGrid.RemoveItem(slot.gameObject);
			Destroy(slot.gameObject);
		}
		recommendList.Clear();
		
		recommendViewGrid.Initialize();
		
		recommendSlotBase.gameObject.SetActive(true);
		if(infos != null)
		{
			for(int index = 0; index< infos.Count; ++index)
			{
				GuildInfoSlot newSlot = UtilFunctions.MakeClone(recommendSlotBase.gameObject).GetComponent<GuildInfoSlot>();
				newSlot.gameObject.SetActive(true);
				newSlot.Initialize(infos[index], awaitingListMode);
				recommendList.Add( newSlot );
			}
		}
		recommendSlotBase.gameObject.SetActive(false);
		
		recommendViewGrid.Reposition();
		recommendViewGrid.scrollView.ResetPosition();
		
		yield return null;
	}

	/// <summary>
	/// Asks to join a guild, and on success posts a join line to guild chat. If the user's guildId
	/// now equals the target, the join took effect at once and the screen switches to the guild
	/// view. User data is reloaded after any successful request.
	/// </summary>
	IEnumerator RequestJoinProcess(long guildId, string name)
	{
        yield return StartCoroutine(GuildInspectionProcess());
        bool bCancel = false;
        string message_str = string.Format(Localization.Get("Text_Non_Guild_RequestJoin"), name);
		yield return MessageBox.ShowYesNo(message_str,
		                                  (b) => 
		                                  {
			                                bCancel = b;
		                                  });
        if(bCancel)
        {
            yield break;
        }

        GameObject loading = UtilFunctions.GetLoadingProgress();
        bool bSuccess = false;
        yield return StartCoroutine(UserDataManager.Instance().RequestGuildJoin(guildId, (bool inSuccess) => 
                                                                                        { 
                                                                                            bSuccess = inSuccess;
                                                                                            if (inSuccess)
                                                                                            {
                                                                                                ChatManager.Instance().SendChat(
                                                                                                                        Localization.Format("Text_GuildChat_JoinGuild", 
                                                                                                                        UserDataManager.Instance().userinfo.username),
                                                                                                                        ChatManager.MessageInfo.Type.GuildChat);
                                                                                            }
                                                                                        }));

        loading.SendMessage("SetDestroy");

        if(!bSuccess)
        {
            yield break;
        }

        if(UserDataManager.Instance().userinfo.guildId == guildId)
        {
            yield return MessageBox.ShowOk("Text_SuccessRequestGuild02", (b) => { });
            yield return StartCoroutine(InitializeProcess(Mode.Guild));
        }

        WorldMapScript worldMapScript =  UtilFunctions.GetWorldMapScript();
        if(worldMapScript) {
            worldMapScript.StartInitializeUserData();
        }
	}
    
	/// <summary>
	/// Cancels a pending join request after confirmation, shows a confirmation message and reloads
	/// the awaiting list.
	/// </summary>
	IEnumerator CancelRequestJoinProcess(long guildId, string name)
	{
        yield return StartCoroutine(GuildInspectionProcess());
        bool bCancel = false;
        string message_str = string.Format(Localization.Get("Text_Non_Guild_CancenRequest"), name);
        yield return MessageBox.ShowYesNo(message_str,
		                                  (b) => 
		                                  {
			                                bCancel = b;
		                                  });
        if(bCancel)
        {
            yield break;
        }

        GameObject loading = UtilFunctions.GetLoadingProgress();
        yield return StartCoroutine(UserDataManager.Instance().CancelGuildJoin(guildId));
        loading.SendMessage("SetDestroy");

        yield return MessageBox.ShowOk(string.Format(Localization.Get("Text_SuccessCancelRequestGuild"), name), (b) => { });
        OnAwaitingList();
	}
	
	/// <summary>
	/// Creates a guild after checking the name and asking for confirmation. On success the form
	/// closes, a leader message is shown, the view switches to guild mode and user data is
	/// reloaded.
	/// </summary>
	IEnumerator CreateGuildProcess(string name)
    {
        yield return StartCoroutine(GuildInspectionProcess());

        // The trimmed name must be 4 to 8 characters with no spaces: " Wolves " becomes "Wolves"
        // (6) and passes, "Ab cd" fails on its space and "Abc" is too short.
        name = name.Trim();
        if(string.IsNullOrEmpty(name) == true || 
           4 > name.Length || 
           8 < name.Length || 
           name.Contains(" ") == true) 
        {
			yield return MessageBox.ShowOk("Text_NotAllowGuildName", (b) => { }, null, 15000);
			yield break;
		}

		bool bCancel = false;
		string message_str = string.Format(Localization.Get("Text_Non_Guild_CreateGuild"), name);
		yield return MessageBox.ShowYesNo(message_str,
		                                  (b) => 
		                                  {
			                                bCancel = b;
		                                  });
		if(bCancel) { yield break; }

        GameObject loading = UtilFunctions.GetLoadingProgress();
        
		bool created = false;
		yield return StartCoroutine(UserDataManager.Instance().CreateGuild(name, true,
                                                                           (bool b) => 
                                                                           {
                                                                               created = b;
                                                                           }));
        loading.SendMessage("SetDestroy");
	    
		if(created) {
			if(createFormObj) {
				createFormObj.SetActive(false);
			}
			yield return MessageBox.ShowOk("Text_Guild_LeaderWarring_00", (b) => { }, null, 15000);

			yield return StartCoroutine(InitializeProcess(Mode.Guild));
            
            WorldMapScript worldMapScript =  UtilFunctions.GetWorldMapScript();
            if(worldMapScript) {
                worldMapScript.StartInitializeUserData();
            }
		}
	}

	/// <summary>
	/// Non-guild search tab: shows the search box and loads the recommended list.
	/// </summary>
	public void OnNonGuildSearch(UIToggle toggle)
	{
		if(toggle.value == true) {
            searchContainer.SetActive(true);
			OnRefresh();
		}
	}

	/// <summary>
	/// The awaiting tab hides the search box and loads pending requests.
	/// </summary>
	public void OnGuildAwaitingList(UIToggle toggle)
	{
		if(toggle.value == true) {
            searchContainer.SetActive(false);
			OnAwaitingList();
		}
	}
	
	/// <summary>
	/// Both non-guild lists share one grid, so each loader hides the other list's empty label
	/// before loading.
	/// </summary>
	public void OnRefresh() {
        if (non_noRecordLabel.activeSelf)
            non_noRecordLabel.SetActive(false);
		
		StartCoroutine(RecommendProcess());
	}

	/// <summary>
	/// An empty name falls back to the recommended list.
	/// </summary>
	public void OnSearch( UIInput nameInput ) {
        if (string.IsNullOrEmpty(nameInput.value))
        {
            OnRefresh();
        }
        else
        {
            StartCoroutine(SearchProcess(nameInput.value));
        }
	}

    public void OnAwaitingList()
    {
        if (non_noGuildLabel.activeSelf)
            non_noGuildLabel.SetActive(false);

		StartCoroutine(AwaitingListProcess());
	}

	public void OnRequestJoin(GuildInfoSlot slot) 
	{
		StartCoroutine(RequestJoinProcess(slot.Data.id, slot.Data.name));
	}

	public void OnCancelRrequestJoin( GuildInfoSlot slot ) 
	{
		StartCoroutine(CancelRequestJoinProcess(slot.Data.id, slot.Data.name));
	}
	
	/// <summary>
	/// Opens the create form only at level 10 or above with at least 100000 gold; otherwise it
	/// shows a message formatted with those two numbers.
	/// </summary>
	public void OnCreateGuildForm() {
        if(UserDataManager.Instance().userinfo.gold < 100000 || 10 > UserDataManager.Instance().userinfo.level)
		{
            MessageBox.ShowOk(string.Format(Localization.Get("Text_CantCreateGuild"), 10, 100000), (b) => { });
            return;
        }

		if(createFormObj) {
			createFormObj.SetActive(true);
		}
	}
	
	public void OnCreateGuild(UIInput nameInput) {
		StartCoroutine(CreateGuildProcess(nameInput.value));
	 }

    public GuildRankInfoScript guildRankScript;

    /// <summary>
    /// Opens the guild ranking panel.
    /// </summary>
    public void OnGuildRank(GameObject btn)
    {      
        guildRankScript.Initialize();
    }

    #endregion
}
