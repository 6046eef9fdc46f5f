/*
 * Fills one guild's info panel and a row for each of its members. GuildInfoSlot.Initialize writes
 * the guild's labels, starts texture requests and rebuilds the member grid by cloning a hidden
 * template row once per member. Update then polls the texture loader until the leader face and
 * emblem arrive. Each cloned row is a GuildMemberSlot, which shows attendance and contribution,
 * and shows role buttons that depend on both the viewing user and the listed member. Raid, ranking
 * and warehouse screens call its setters after Initialize, since those read the stored member.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

public class GuildInfoSlot : MonoBehaviour
{
	public UILabel			nameLabel;
	public UILabel			introduce;
	public UILabel			notice;
	public UITexture		face;
	public UILabel			joinFreeLabel;
	public UILabel			memberCount;
	public UITexture		emblem;
	public GameObject		joinableInfoObj;
	public GameObject		requestButton;
	public GameObject		awaitingInfoObj;
	public UILabel			requestDate;
	public GameObject		requestCancelButton;
	public UILabel          ownerName;
	public UILabel			subOwnerName;

	public CSUIElementViewGrid	memberViewGrid;
	public FriendInfoSlot		memberSlot;

	public UILabel			prevCheckCount;
	public UILabel			todayCheckCount;
	public UILabel			todayContributionTotalCount;
	public UILabel			weekContributionTotalCount;
	public UILabel			contributionRank;

	public GameObject		guildLevelUpButtonOn;
	public GameObject		guildLevelUpButtonOff;
	public UILabel			guildEXPLabel;
	public UISlider			guildEXPSlider;
	public UILabel			levelLabel;

	// 27.길드 인터페이스 - 각 기능 new 마크 
	public GameObject GuildRaidNewMark = null;
	public GameObject GuildWarNewMark = null;
    public GameObject GuildWareHouseNewMark = null;

	string heroFacePath			= null;
	string emblemPath			= null;

	List<FriendInfoSlot> memberList = new List<FriendInfoSlot> ();

	public GuildInfo Data { get; set; }

	/// <summary>
	/// Blanks the listed labels so no placeholder text shows before Initialize fills them.
	/// </summary>
	void Awake()
	{
		if( notice != null )
			notice.text = null;
		
		if( nameLabel != null )
			nameLabel.text = null;

		if( ownerName != null )
			ownerName.text = null;

		if( memberCount != null )
			memberCount.text = null;
		
		if( introduce != null )
			introduce.text = null;

		if( prevCheckCount != null )
			prevCheckCount.text = null;

		if( todayCheckCount != null )
			todayCheckCount.text = null;

		if( levelLabel != null )
			levelLabel.text = null;
	}

	/// <summary>
	/// Data is stored before anything else, because Update only loads textures while Data is set.
	/// awaitingInfo switches the panel between the join request controls and the pending request
	/// controls with its cancel button.
	/// </summary>
	public void Initialize( GuildInfo info, bool awaitingInfo = false )
	{
		Data = info;

		if (Data != null)
		{
			if( nameLabel != null )
				nameLabel.text = Data.name;

			if( introduce != null )
				introduce.text = Data.introduce;

			if( joinFreeLabel != null )
				joinFreeLabel.text = Data.join_free ? "ON" : "OFF";

			if( memberCount != null )
				memberCount.text = string.Format("{0} / {1}", Data.members, Data.max_members );

			if( requestDate != null )
				requestDate.text = string.Format("[{0}-{1}-{2}]", Data.join_request_date.Year, Data.join_request_date.Month, Data.join_request_date.Day );

			if( face != null )
			{
				// 길마 찾기
				foreach(GuildMemberInformation member in Data.guild_members)
				{
					if(Data.owner == member.nfguid || Data.sub_owner == member.nfguid)
					{
						heroFacePath = member.leaderInfo.FACE;
						UtilFunctions.GetTextureLoader().RequestHeroFace(heroFacePath);
						break;
					}
				}
			}
			if( emblem != null )
			{
				// The emblem id is looked up in the guild mark table. If there is no entry,
				// emblemPath stays unset and no icon is loaded.
				CGuildMarkData data = GameDataTable.Instance().GetGuildMarkData(info.emblem);
				if(data != null)
				{
					emblemPath = data.EMBLEM_PATH;
					UtilFunctions.GetTextureLoader().RequestIcon(emblemPath);
				}
			}

			if (levelLabel != null)
				levelLabel.text = string.Format("Lv.{0}", Data.level);

			if (prevCheckCount != null)
				prevCheckCount.text = string.Format(Localization.Get( "Text_Guild_PrevCheckCount"), info.prevCheckCount);

			if (todayCheckCount != null)
				todayCheckCount.text = string.Format(Localization.Get("Text_Guild_CheckCount"), info.checkCount);

			if (todayContributionTotalCount != null)
				todayContributionTotalCount.text = UtilFunctions.GetMoneyUnit(info.todayContributionTotal);

			if(weekContributionTotalCount != null)
				weekContributionTotalCount.text = UtilFunctions.GetMoneyUnit(info.weekContributionTotal);

			if(contributionRank != null)
				contributionRank.text = string.Format(Localization.Get("Text_GuildInfo_GuildRanking"), info.rank, info.pct);

			// 길드 경험치 처리
			CGuildEXPData data2 = GameDataTable.Instance().GetGuildEXPData(info.level);
			if(guildEXPLabel != null)
			{
				if(info.level != 10)
					guildEXPLabel.text = info.exp + "/" + data2.guildExp;
				else
					guildEXPLabel.text = "MAX";
			}
			if(guildEXPSlider != null)
			{
				// The fill is exp divided by the threshold, capped at 1. For example, exp 50 of
				// 100 gives 0.5, while exp 150 of 100 still gives 1.0. At level 10 the bar is
				// always full.
				guildEXPSlider.value = (info.level == 10) ? 1.0f : ((float)info.exp/ (float)data2.guildExp > 1.0f) ? 1.0f : (float)info.exp/ (float)data2.guildExp;
			}
			if(guildLevelUpButtonOn != null)
			{
				// The On button shows only when exp has reached the threshold below level 10, and
				// the Off button only when it has not. At level 10 both are hidden.
				guildLevelUpButtonOn.SetActive(info.exp < data2.guildExp || info.level == 10 ? false : true);
			}
			if(guildLevelUpButtonOff != null)
			{
				guildLevelUpButtonOff.SetActive(info.exp < data2.guildExp && info.level != 10);
			}
		}

		// The join and awaiting groups are toggled even when Data is null, so the mode always
		// follows awaitingInfo.
		if( requestButton != null )
			requestButton.SetActive( !awaitingInfo );

		if( joinableInfoObj != null )
			joinableInfoObj.SetActive( !awaitingInfo );

		if( requestCancelButton != null )
			requestCancelButton.SetActive( awaitingInfo );

		if( awaitingInfoObj != null )
			awaitingInfoObj.SetActive( awaitingInfo );
		
		if( notice != null )
			notice.text = info.notice;

		// 길드 멤버 처리

		if(info.guild_members != null && memberViewGrid != null)
		{
			// Old clones are removed from the grid before they are destroyed, so the grid holds no
			// destroyed objects when it is reinitialized.
			foreach(FriendInfoSlot obj in memberList)
			{
				obj.gameObject.SetActive(false);
				memberViewGrid.RemoveItem(obj.gameObject);
				GameObject.Destroy(obj.gameObject);
			}
			memberList.Clear();
			memberViewGrid.Initialize();
			// memberSlot is only a template. It stays hidden, and each clone is switched on by
			// hand.
			memberSlot.gameObject.SetActive (false);

			if(subOwnerName != null)
				subOwnerName.text = string.Empty;

			foreach(GuildMemberInformation info2 in info.guild_members)
			{
				if(info2 == null)
					continue;
				if(ownerName != null)
				{
					if(info.owner == info2.nfguid)
					{
						ownerName.text = info2.name;
					}
				}
				if(subOwnerName != null)
				{
					if(info.sub_owner == info2.nfguid)
					{
						subOwnerName.text = info2.name;
					}
				}
				// The template must carry a GuildMemberSlot component. The clone is stored in
				// memberList so the next Initialize can destroy it.
				GuildMemberSlot slot = UtilFunctions.MakeClone(memberSlot.gameObject).GetComponent<GuildMemberSlot>();
				slot.Initialize( Data, info2 );
				slot.gameObject.SetActive(true);
				memberList.Add(slot);


			}
			// Repositioning after all rows are added lays them out once, and the scroll view is
			// then reset to its start.
			memberViewGrid.Reposition();
			memberViewGrid.scrollView.ResetPosition();
		}
		// 27.길드 인터페이스 - 각 기능 new 마크
		if(GuildRaidNewMark != null)
		{
			GuildRaidNewMark.SetActive(UserDataManager.Instance().IS_NEW_GUILDRAID);
		}
		if(GuildWarNewMark != null)
		{
			GuildWarNewMark.SetActive(UserDataManager.Instance().IS_NEW_GUILDWAR);
		}	  
        if (GuildWareHouseNewMark != null)
        {
            GuildWareHouseNewMark.SetActive(UserDataManager.Instance().IS_GUILD_WAREHOUSE_STOCK_ITEM);
        }
	}

	/// <summary>
	/// Overwrites only the member count text and leaves the rest of the panel as Initialize set it.
	/// </summary>
	public void Initialize_ManagementTab(int _member, int _max )
	{
		if( (memberCount != null) )
			memberCount.text = string.Format("{0} / {1}", _member, _max );
	}

	void Update()
	{
		// Polls every frame until the loader returns the face. Clearing the path afterwards stops
		// the polling. Nothing loads until Initialize has set Data.
		if( string.IsNullOrEmpty( heroFacePath ) == false && face!= null && Data != null)
		{
			Texture texture = UtilFunctions.GetTextureLoader().GetFace( heroFacePath );
			if( null != texture )
			{
				face.mainTexture = texture;
				heroFacePath = null;
			}
		}
		if( string.IsNullOrEmpty( emblemPath ) == false && emblem!= null && Data != null)
		{
			Texture texture = UtilFunctions.GetTextureLoader().GetIcon( emblemPath );
			if( null != texture )
			{
				emblem.mainTexture = texture;
				emblemPath = null;
			}
		}

		// 27.길드 인터페이스 - 각 기능 new 마크
		if(GuildRaidNewMark != null)
		{
			GuildRaidNewMark.SetActive(UserDataManager.Instance().IS_NEW_GUILDRAID);
		}
		if(GuildWarNewMark != null)
		{
			GuildWarNewMark.SetActive(UserDataManager.Instance().IS_NEW_GUILDWAR);
		}
        if (GuildWareHouseNewMark != null)
        {
            GuildWareHouseNewMark.SetActive(UserDataManager.Instance().IS_GUILD_WAREHOUSE_STOCK_ITEM);
        }
	}

	public void OnInfo()
	{
		// Shows a fixed message whose callback does nothing.
		MessageBox.ShowOk("OnInfo", delegate( bool b ) 
		{
			return; 
		}, null, 10000, false);
	}

	public void OnRequest()
	{
		// 길드 가입 신청
		MessageBox.ShowOk("OnRequest", delegate( bool b ) 
		{
			return; 
		}, null, 10000, false);
	}
}

/// <summary>
/// One member row. It receives the guild and member in Initialize, and screen-specific setters then
/// add raid, ranking or reward data.
/// </summary>
public class GuildMemberSlot : FriendInfoSlot
{
	public GameObject		AttendanceButton;
	public GameObject		AttendanceButtonOff;
	public GameObject		VisitButton;
	public GameObject		LeaderIcon;
	public GameObject		SubLeaderIcon;
	public GameObject		DisBandButton;
	public GameObject		EntrustButton;
	public GameObject		DeportButton;
	public GameObject		SubSetButton;
	public GameObject		SubChangeButton;
	public GameObject		SubUnsetButton;
	public GameObject		SubUnsetSelfButton;

	public GameObject		OwnerRightBG;
	public GameObject		SubOwnerRightBG;

	public GameObject		AttendanceCheck;

	//이벤트 컨텐츠 때문에 임시로 쓰는 기여도.
	public GameObject	GuildContributionContainer_RankingEvent;
	public UILabel		todayContribution;
	public UILabel   	weekContribution;

	//기여도 총합.
	public GameObject	GuildContributionContainer_Normal;
	public UILabel   	weekContributionNormal;

	public UILabel   	rankingLabel;
	public GameObject rankerIcon;
	public UILabel		damageLabel;
	public UILabel		damagePrevLabel;
	public UILabel		damagePercentLabel;
	public UISprite		damageGauge;
	public UILabel		joinCountLabel;

	public GameObject	memberRewardBtn;
	public UILabel		memberRewardBtnLabel;

	public GameObject	requestRewardBtn;
	public GameObject	requestRewardIcon;

	public GuildInfo GuildData { get; set; }
	public GuildRaidInfo GuildRaidData { get; set; }
	public GuildMemberInformation GuildMember { get; set; }

	/// <summary>
	/// Set by BindRewardBtnAction and called with this row when the reward button is clicked.
	/// </summary>
	private System.Action<GuildMemberSlot> rewardCallBack = null;

	/// <summary>
	/// The leader icons use the listed member's id. The buttons use both the listed member and the
	/// logged-in user, so the same member shows different controls to different viewers.
	/// </summary>
	public void Initialize( GuildInfo guildInfo, GuildMemberInformation fi )
	{
		GuildData = guildInfo;
		GuildMember = fi;

		if(GuildData != null)
		{
			// 길드 마스터 확인
			if(LeaderIcon != null)
			{
				LeaderIcon.SetActive(guildInfo.owner == fi.nfguid);
			}

			// 서브 길드 마스터 확인
			if(SubLeaderIcon != null)
			{
				SubLeaderIcon.SetActive(guildInfo.sub_owner == fi.nfguid);
			}
		}

		if( memberRewardBtnLabel != null )
			memberRewardBtnLabel.gameObject.SetActive( false );

		// The member record goes to the base friend-row setup for the shared fields, and the
		// guild-specific controls are set after it.
		Initialize( fi, FRIEND_MODE.RECOMMEND, 0);
		
		bool isSelf			= ( fi.nfguid == UserDataManager.Instance().userinfo.nfguid );
		bool isAttendance	= ( fi.bTodayAttendanced );

		// Visit shows only on other members' rows. Attendance shows on your own row until you have
		// attended, then the Off variant replaces it. The check mark shows for anyone who has
		// attended.
		if( VisitButton != null )
			VisitButton.SetActive( ( isSelf == false ) ? true : false );

		if( AttendanceButton != null )
			AttendanceButton.SetActive( ( isSelf && isAttendance == false ) ? true : false );

		if( AttendanceCheck != null )
			AttendanceCheck.SetActive( isAttendance );

		if( AttendanceButtonOff != null )
			AttendanceButtonOff.SetActive( ( isSelf && isAttendance ) ? true : false);

		if (guildInfo != null)
		{
			bool isSubOwnerExist = false;
			// A sub_owner of 0 means the guild has no sub owner, so no member can count as the sub
			// master target.
			if(guildInfo.sub_owner != 0)
				isSubOwnerExist = true;
		
			bool isOwner	= (guildInfo.owner == UserDataManager.Instance().userinfo.nfguid);
			bool isSubOwner	= (guildInfo.sub_owner == UserDataManager.Instance().userinfo.nfguid);
			bool isMasterSelect = false;
			bool isSubMasterSelect = false;
			bool isNormalMemberSelect = false;
		
			// Each listed member falls into exactly one class: master, sub master or normal
			// member. A member whose id matches the owner is never the sub master.
			if(fi.nfguid == guildInfo.owner) // 대상자가 길마인지 확인
				isMasterSelect = true;
			else 
				isNormalMemberSelect = true;
	
			if(!isMasterSelect && isSubOwnerExist && fi.nfguid == guildInfo.sub_owner) // 대상자가 부길마인지 확인
			{
				isSubMasterSelect = true;
				isNormalMemberSelect = false;
			}

			// Because of the else, SubOwnerRightBG is only touched when OwnerRightBG is not
			// assigned.
			if(OwnerRightBG != null)
				OwnerRightBG.SetActive(isOwner);
			else
			if(SubOwnerRightBG != null)
				SubOwnerRightBG.SetActive(isSubOwner);

			//길마가 대상자 길마를 우클릭
			bool isMasteruseMaster = isOwner && isMasterSelect;
			//길마가 대상자 길마 이외를 우클릭
			bool isEntrustAuth = isOwner && !isMasterSelect;
			//길마가 대상자 길마 이외클릭, 부길마가 일반멤버 우클릭
			bool isFireAuth = ( isOwner && !isMasterSelect ) || ( isSubOwner && isNormalMemberSelect );
			//길마가 일반원 클릭, 우클릭
			bool isSetSubOwnerAuth = isOwner && isNormalMemberSelect;			
			//길마가 부길마 클릭
			bool isUnsetSubOwnerAuth = isOwner && isSubMasterSelect;
			//부길마가 일반원 클릭
			bool isSubOwnerChangAuth = isSubOwner && isNormalMemberSelect;
			//부길마가 자신 클릭
			bool isSubOwnerSelfUnset = isSubOwner && isSubMasterSelect;
			
			if( DisBandButton != null )
				DisBandButton.SetActive( isMasteruseMaster ); // 길드 해산
			if( EntrustButton != null )
				EntrustButton.SetActive( isEntrustAuth ); // 위임
			if( DeportButton != null )
				DeportButton.SetActive( isFireAuth ); // 추방
			if( SubSetButton != null )
				SubSetButton.SetActive( isSetSubOwnerAuth ); // 부길마 지정
			if( SubChangeButton != null )
				SubChangeButton.SetActive( isSubOwnerChangAuth ); // 부길마 위임
			if( SubUnsetButton != null )
				SubUnsetButton.SetActive( isUnsetSubOwnerAuth ); // 부길마 해제
			if( SubUnsetSelfButton != null )
				SubUnsetSelfButton.SetActive( isSubOwnerSelfUnset); //부길마 자기 해제
		}
		
		if (todayContribution != null)
			todayContribution.text = fi.todayContribution.ToString();

		if (weekContribution != null)
			weekContribution.text = fi.weekContribution.ToString();

		if(weekContributionNormal != null)
			weekContributionNormal.text = fi.weekContribution.ToString();

		//기여도 이벤트 컨텐츠 임시 컨텐츠
		if(GuildContributionContainer_RankingEvent != null)
		{
			GuildContributionContainer_RankingEvent.SetActive(UserDataManager.Instance().IS_GUILDRANKINGEVENT);
		}

		if(GuildContributionContainer_Normal != null)
		{
			GuildContributionContainer_Normal.SetActive(!UserDataManager.Instance().IS_GUILDRANKINGEVENT);
		}
	}


	/// <summary>
	/// Runs the full member setup, then hides the attendance and visit controls that this screen
	/// does not use.
	/// </summary>
	public void Initialize_GuildWareHouse( GuildInfo guildInfo, GuildMemberInformation fi ) 
	{
		Initialize(guildInfo, fi);

		if( AttendanceButton != null )
			AttendanceButton.gameObject.SetActive(false);
		
		if( AttendanceButtonOff != null )
			AttendanceButtonOff.gameObject.SetActive(false);

		if( VisitButton != null )
			VisitButton.gameObject.SetActive(false);

		if( AttendanceCheck != null )
			AttendanceCheck.gameObject.SetActive(false);

		if(memberRewardBtn != null)
		{
			// The reward button is shown with its click handlers and stored callback cleared, and
			// then disabled at the end. The caller must call BindRewardBtnAction and
			// EnableRewardBtn for the button to do anything.
			UIButton btn = memberRewardBtn.GetComponent<UIButton>();
			btn.onClick.Clear();
			memberRewardBtn.gameObject.SetActive(true);
			rewardCallBack = null;
		}
		
		if(memberRewardBtnLabel != null)
			memberRewardBtnLabel.gameObject.SetActive(true);

		if(damagePrevLabel != null)
		{
			damagePrevLabel.gameObject.SetActive(true);
			// Here the previous raid damage is shown as a plain number, while SetRaidInfo formats
			// it with money units.
			damagePrevLabel.text = fi.prev_raid_damge.ToString();
		}
		if(lastTimeLabel != null)
		{
			lastTimeLabel.gameObject.SetActive(false);
		}

		if(requestRewardBtn != null)
		{
			requestRewardBtn.gameObject.SetActive(false);
		}
		if(requestRewardIcon != null)
		{
			requestRewardIcon.gameObject.SetActive(false);
		}

		// Passing null hides the request button and icon, so a reused row starts with no warehouse
		// item shown.
		SetRequestRewardItemSlot(null, false);
		EnableRewardBtn(false);
	}
	

	// 유저 보상 수령 버튼 활성화
	public void EnableRewardBtn(bool isEnable)
	{
		if(memberRewardBtn == null)
			return;
		
		UIButton btn = memberRewardBtn.GetComponent<UIButton>();
		btn.isEnabled = isEnable;
	}
	
	// 유저 보상 수령 버튼 콜백 바인딩
	public void BindRewardBtnAction(System.Action<GuildMemberSlot> callBack)
	{
		if(memberRewardBtn == null)
			return;
		
		UIButton btn = memberRewardBtn.GetComponent<UIButton>();
		if(btn == null)
			return;
		
		rewardCallBack = callBack;
		
		// Clearing onClick before adding means that binding again replaces the handler instead of
		// stacking a second one.
		btn.onClick.Clear();
		btn.onClick.Add(new EventDelegate(OnClickRewardBtn));
	}
	

	public void SetRewardBtnName(string text)
	{
		if(memberRewardBtnLabel == null)
			return;
		
		memberRewardBtnLabel.text = text;
	}
	
	/// <summary>
	/// Reads GuildMember, so it must be called after Initialize. Shows remaining tries out of 3;
	/// for example, join_count 1 gives 2 of 3.
	/// </summary>
	public void SetRaidJoinCount()
	{
		if(joinCountLabel != null)
			joinCountLabel.text = Localization.Format("Text_GuildWar_RemainBattleCountInfoFormat", 3 - GuildMember.join_count, 3);
	}
	

	/// <summary>
	/// The share of the total raid HP is rounded to a whole percent and feeds both the label and
	/// the gauge. For example, 2500 damage against 10000 HP gives 25% and a fill of 0.25. Needs
	/// GuildMember set by Initialize.
	/// </summary>
	public void SetRaidInfo( int raidAllHP )
	{
		int dmgPercent = Mathf.RoundToInt( ( (float)GuildMember.raid_damage / (float)raidAllHP ) * 100f);
		if(damageLabel != null)
			damageLabel.text = UtilFunctions.GetMoneyUnit(GuildMember.raid_damage);
		if(damagePercentLabel != null)
			damagePercentLabel.text = dmgPercent.ToString() + "%";
		if(damageGauge != null)
			damageGauge.fillAmount = dmgPercent / 100f;
		if(damagePrevLabel != null)
			damagePrevLabel.text = UtilFunctions.GetMoneyUnit(GuildMember.prev_raid_damge);
	}
	
	public void SetRanking(int ranking)
	{
		// The icon shows for any rank below 4, so ranks 1 to 3 get it and rank 4 does not.
		if(rankerIcon != null)
			rankerIcon.gameObject.SetActive(ranking < 4);

		if(rankingLabel != null)
		{
			rankingLabel.gameObject.SetActive(true);
			rankingLabel.text = ranking.ToString();
		}
	}
	
	/// <summary>
	/// With no item, both request widgets are hidden. A manager gets the button and the icon.
	/// Anyone else gets only the icon, which is set up with a different mode argument and an extra
	/// flag.
	/// </summary>
	public void SetRequestRewardItemSlot(GuildWareHouseItem itemData, bool isGuildManager)
	{
		if(requestRewardBtn == null)
			return;

		if(itemData == null)
		{
			requestRewardBtn.gameObject.SetActive(false);
			requestRewardIcon.gameObject.SetActive(false);
			return;
		}

		// 길마가 아니면 아이템 받으면 되구요
		if(isGuildManager == true)
		{
			requestRewardBtn.gameObject.SetActive(true);
			requestRewardIcon.gameObject.SetActive(true);

			// 즉시 지급
			requestRewardIcon.GetComponent<LobbyRewardIcon>().Initialize(0, itemData.reward_type, itemData.reward_value0, itemData.reward_value1, itemData.reward_value2,itemData.id);
		}
		else
		{
			requestRewardBtn.gameObject.SetActive(false);
			requestRewardIcon.gameObject.SetActive(true);

			// 요청 지급
			requestRewardIcon.GetComponent<LobbyRewardIcon>().Initialize(1, itemData.reward_type, itemData.reward_value0, itemData.reward_value1, itemData.reward_value2, itemData.id, true);
		}
	}


	/// <summary>
	/// Does nothing when no callback has been bound, which is the state after
	/// Initialize_GuildWareHouse.
	/// </summary>
	void OnClickRewardBtn()
	{
		if(rewardCallBack == null)
			return;

		rewardCallBack(this);
	}

}
