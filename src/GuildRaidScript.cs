/*
 * Drives a guild raid screen. ProcessRefresh fetches guild info and then raid info through
 * coroutines. If either fetch fails, or the raid is not open, it leaves for the guild lobby.
 * Otherwise it fills the zone bosses, a ranked member list, the reward, enter and ranking buttons,
 * and the high score text, then shows any pending entry error. The raidInfo and guildInfo fields
 * are written only by that refresh, and most click handlers read them, so those handlers assume a
 * refresh has finished. Zone bosses come from the static GetZoneBoss, which scales them by the
 * raid's rage count. Entering the raid and choosing a dungeon both talk to the server again.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class GuildRaidScript : MonoBehaviour {

	/// <summary>
	/// InitZone indexes zoneSlot, zoneProgress and zoneProgressLabel with the same zone index, so
	/// the last two need an entry for every slot that shows a boss.
	/// </summary>
	public HeroSlot[] zoneSlot;
	public UITexture bossTexture;
	public UILabel	raidNumber;
	public UISprite[] zoneProgress;
	public UILabel[] zoneProgressLabel;
	public UILabel stageLabel;
	public UILabel	RemainLabel;		// 남은 도전 횟수

	public GameObject refreshContainer;
	public GameObject receiveRewardON;
	public GameObject receiveRewardOFF;
	public GameObject enterButtonON;
	public GameObject enterButtonOFF;
	public UILabel[] enterButtonLabels;

	public GameObject possibleLabel;
	public GameObject impossibleLabel;

	/// <summary>
	/// Read by ProcessRefresh only while bGuildRaidEnterError is true. It may be a localization key
	/// or raw text, and raw text is shown in parentheses.
	/// </summary>
	public static string GuildRaidEnterError_msg = string.Empty;

	public GuildMemberSlot memberSlot;
	public CSUIElementViewGrid memberViewGrid;

	public RaidRewardListScript raidRewardScript;
	public GuildRaidPracticeScript guildRaidPracticeScript;

	public UILabel RemainTimeLabel;		// 남은 시간.

	public UILabel HighScoreTitle;
	public UILabel HighScoreText;

	public GameObject DungeonSelectButton;
	public GameObject DungeonSelectPopup;

	public UIButton BtnRaidRankAll;
	public GuildRaidTotalRankingScript guildRaidRankScript;

	/// <summary>
	/// Stays null until ProcessRefresh gets a result. LateUpdate checks for null, but
	/// OpenRewardList, OnHelp, OnGuildRaidPractice and OnDungeonSelectButton read it directly.
	/// </summary>
	protected GuildRaidInfo raidInfo = null;
	private GuildInfo guildInfo;

	/// <summary>
	/// When true, the next refresh shows the stored message once and then clears both statics.
	/// </summary>
	public static bool bGuildRaidEnterError = false;

	/// <summary>
	/// The rank button's handlers are cleared before one is added, so calling Initialize again does
	/// not stack duplicate handlers. The button stays hidden until the refresh decides whether to
	/// show it.
	/// </summary>
	public void Initialize()
	{
		if( guildRaidPracticeScript.gameObject.activeSelf)
			guildRaidPracticeScript.gameObject.SetActive(false);

		if(BtnRaidRankAll != null)
		{
			BtnRaidRankAll.onClick.Clear();
			BtnRaidRankAll.onClick.Add(new EventDelegate(OnClickOpenRaidRank));
			BtnRaidRankAll.gameObject.SetActive(false);
		}

		OnRefresh();
		PlayerPrefsScript.SetInt("AutoBattle",1);
	}

	public void OnRefresh()
	{
		StartCoroutine(ProcessRefresh());
	}

	/// <summary>
	/// Real-time stamp of the last remaining-time update, used by LateUpdate to run its update at
	/// most once per second.
	/// </summary>
	private float lastUpdateTime = 0f;

	/// <summary>
	/// The dungeon picked in the selection popup. It is seeded from next_raid_dungeon_id when the
	/// popup opens, changed by toggles, and sent on OK.
	/// </summary>
	protected int dungeon_select_id = 0;

	IEnumerator ProcessRefresh()
	{
		// The content stays hidden while loading and is shown again only after both fetches
		// succeed and the raid is open.
		refreshContainer.SetActive(false);

		// 再取得
		raidInfo = null;
		GameObject loading = UtilFunctions.GetLoadingProgress(0);

		guildInfo = null;
		yield return StartCoroutine(UserDataManager.Instance().GetGuildInfo(UserDataManager.Instance().userinfo.guildId,(gi)=>{
			guildInfo = gi;
		}));
		// Every early exit destroys the loading indicator created above before leaving for the
		// lobby, otherwise it would stay on screen.
		if(guildInfo == null)
		{
			loading.SendMessage("SetDestroy");
			OnGuildLobby();
			yield break;
		}

		// ギルドリーダかチェック
		if(DungeonSelectButton)
			DungeonSelectButton.SetActive(guildInfo.owner == UserDataManager.Instance().userinfo.nfguid);

		yield return StartCoroutine(UserDataManager.Instance().GetGuildRaidInfo(UserDataManager.Instance().userinfo.guildId,(gr)=>{raidInfo=gr;},true));
		if(raidInfo == null)
		{
			loading.SendMessage("SetDestroy");
			OnGuildLobby();
			yield break;
		}

		// ギルドレイドを開放する
		WorldDungeonRewardData currentRaid = GameDataTable.Instance().GetWorldDungeonInfo(raidInfo.raid_dungeon_id);
		if(currentRaid.act == 0)	// ギルドレイド未開放
		{
			loading.SendMessage("SetDestroy");
			yield return MessageBox.ShowOk("Text_GuildRaidIsNotOpen", (_bOK)=>{}, null, 10000);// メッセージボックス
			OnGuildLobby();
			yield break;
		}

		// The open time is stored before the world map refreshes its notifications.
		UtilFunctions.StoreNowDateTime("LastGuildRaidOpen");
		WorldMapScript worldMapScript = UtilFunctions.GetUIRoot().GetComponent<WorldMapScript>();
		if(worldMapScript != null)
			worldMapScript.UpdateNotifies();

		// データ設定
		if(raidInfo.member_damage_dict != null)
		{
			foreach(var v in raidInfo.member_damage_dict )
			{
				foreach(var member in guildInfo.guild_members)
				{
					if(member.nfguid == v.Key)
					{
						member.raid_damage = v.Value;
						break;
					}
				}
			}
		}
		if(raidInfo.prev_member_damage_dict != null)
		{
			foreach(var v in raidInfo.prev_member_damage_dict )
			{
				foreach(var member in guildInfo.guild_members)
				{
					if(member.nfguid == v.Key)
					{
						member.prev_raid_damge = v.Value;
						break;
					}
				}
			}
		}
		if(raidInfo.member_join_count_dict != null)
		{
			foreach(var v in raidInfo.member_join_count_dict )
			{
				foreach(var member in guildInfo.guild_members)
				{
					if(member.nfguid == v.Key)
					{
						member.join_count = v.Value;
						break;
					}
				}
			}
		}
		
		// 正式メンバーの情報も加える
		List<GuildMemberInformation> guildMembers = new List<GuildMemberInformation>(guildInfo.members);
		guildMembers.AddRange(guildInfo.guild_members);

		refreshContainer.SetActive(true);

		InitZone(currentRaid,guildInfo,raidInfo);

		// リストを初期化する
		GuildMemberSlot[] slots = gameObject.GetComponentsInChildren<GuildMemberSlot>(true);
		foreach (GuildMemberSlot slot in slots)
		{
			if (slot == memberSlot)
			{
				continue;
			}
			slot.gameObject.SetActive(false);
			Destroy(slot.gameObject);
		}

		// プレイヤーをソートする
		guildMembers.Sort(delegate(GuildMemberInformation x, GuildMemberInformation y) {
			if (x.raid_damage > y.raid_damage)
			{
				return -1;
			}
			else if (x.raid_damage < y.raid_damage)
			{
				return 1;
			}
			else
			{
				if (x.nfguid < y.nfguid)
				{
					return -1;
				}
				else if (x.nfguid > y.nfguid)
				{
					return 1;
				}
			}
			return 0;
		});


		// The template is active only while cloning, so clones start active. count gives 1-based
		// ranks in sorted order.
		memberSlot.gameObject.SetActive(true);
		memberViewGrid.Initialize();
		int count = 1;

		// Combined boss and elite HP of the whole raid, passed to each member slot.
		int allHP = GetAllZoneHP(currentRaid);

		foreach (GuildMemberInformation member in guildMembers)
		{
			GameObject newInst = UtilFunctions.MakeClone(memberSlot.gameObject);
			GuildMemberSlot script = newInst.GetComponent<GuildMemberSlot>();
			script.Initialize(null,member);	// null:Don't disp button
			script.SetRanking(count);
			script.SetRaidInfo(allHP);
			script.SetRaidJoinCount();
			++count;
		}
		memberSlot.gameObject.SetActive(false);

		memberViewGrid.Reposition();
		memberViewGrid.scrollView.ResetPosition();

		// 入場ボタンの状態
		possibleLabel.SetActive(false);
		impossibleLabel.SetActive(false);

		// 受け取りボタンは一回のみ
		if(receiveRewardOFF)
			receiveRewardOFF.SetActive(!raidInfo.hasRaidReward);
		if(receiveRewardON)
			receiveRewardON.SetActive(raidInfo.hasRaidReward==true);

		// レイドランキング
		if(BtnRaidRankAll != null)
		{
			BtnRaidRankAll.gameObject.SetActive(false);
			// The ranking button is shown only for HARD difficulty.
			bool isRankBtnShow = (raidInfo.raid_dungeon_difficulty== DUNGEON_DIFFICULTY.HARD )? true: false;
			BtnRaidRankAll.gameObject.SetActive(isRankBtnShow);
		}

		// 残り挑戦回数
		RemainLabel.gameObject.SetActive(true);
		// Remaining tries are 3 minus join_count, e.g. join_count 1 shows "2/3".
		RemainLabel.text = (3 - raidInfo.join_count).ToString() + "/" + 3;

		// ハイスコア情報
		if(HighScoreTitle)
		{
			if(raidInfo.highscore_info != null
				&& 0 < raidInfo.highscore_info.total_damage)
			{
				// Only calendar dates are compared. A score from two days before today gives 2 and
				// the past-record label, while a score from today gives 0 and the today label.
				System.DateTime today = UserDataManager.Instance().Now.Date;
				System.DateTime scoreTime = raidInfo.highscore_info.updateTS.Date;
				System.TimeSpan timeSpan = today - scoreTime;
				if(0 < (int)timeSpan.TotalDays)
				{ // 過去の記録（最短で昨日のデータが取得されてしまうため()
					HighScoreTitle.text = string.Format(Localization.Get("Text_GuildRaid_HighScoreLabel"),
					                                    (int)timeSpan.TotalDays,
					                                    raidInfo.highscore_info.rank,
					                                    raidInfo.highscore_info.rankPct );//過去ランキング%
				}
				else
				{ // 本日記録
					HighScoreTitle.text = string.Format(Localization.Get("Text_GuildRaid_HighScoreLabel_Today"),
					                                    raidInfo.highscore_info.rank,
					                                    raidInfo.highscore_info.rankPct );//ランキング%
				}
			}
			else
			{
				HighScoreTitle.text = Localization.Get("Text_GuildRaid_HighScoreLabel_NoRecord");
			}
		}
		if(HighScoreText)
		{
			if(raidInfo.highscore_info != null)
			{
				int clear_count = (raidInfo.highscore_info != null) ? raidInfo.highscore_info.clear_count : 0;
				int total_damage = (raidInfo.highscore_info != null) ? raidInfo.highscore_info.total_damage : 0;
				// The clear count is shown plus one, so a clear_count of 0 displays 1.
				HighScoreText.text = string.Format(Localization.Get("Text_GuildRaid_HighScore"),
				                                   clear_count + 1,
				                                   total_damage);
			}
			else
			{
				HighScoreText.text = string.Format(Localization.Get("Text_GuildRaid_HighScore_NoRecord"));
			}
		}
		// 入場ボタンとその状態
		bool bClear = raidInfo.allCleared;
		bool bJoin = (raidInfo.join_count >= 3);
		bool bJoining = (raidInfo.currentJoinUserNFGUID != 0);
		if(bClear)
		{
			enterButtonON.SetActive(false);
			enterButtonOFF.SetActive(true);
			impossibleLabel.SetActive(true);
		}
		else
		{
			if(bJoin)
			{
				enterButtonON.SetActive(false);
				enterButtonOFF.SetActive(true);
				impossibleLabel.SetActive(true);
			}
			else
			{
				if(bJoining)
				{
					enterButtonON.SetActive(true);
					enterButtonOFF.SetActive(false);
					impossibleLabel.SetActive(true);
				}
				else
				{
					enterButtonON.SetActive(true);
					enterButtonOFF.SetActive(false);
					possibleLabel.SetActive(true);
				}
			}	
		}

		//入場ボタンのテキスト
		if(enterButtonLabels != null)
		{
			foreach(UILabel label in enterButtonLabels)
			{
				if(label == null )
				{
					continue;
				}
				// The label text follows the same precedence as above: cleared, then tries used
				// up, then someone joining, otherwise enter.
				if(bClear){
					label.text = Localization.Get("Text_GuildRaid_ClearButton");
				}else{
					if(bJoin){
						label.text = Localization.Get("Text_GuildRaid_EnterStage");
					}else{
						if(bJoining){
							label.text = Localization.Get("Text_GuildRaid_Joining");
						}else{
							label.text = Localization.Get("Text_GuildRaid_EnterStage");
						}
					}
				}
			}
		}

		// The loading indicator is removed before any message box, because the boxes below wait
		// for the player.
		loading.SendMessage("SetDestroy");

		// 入場失敗時のエラーメッセージ
		if(bGuildRaidEnterError == true)
		{
			if(string.IsNullOrEmpty( GuildRaidEnterError_msg))
			{
				// A null message becomes empty here, and an empty message is then shown as "()".
				GuildRaidEnterError_msg = string.Empty;
			}
			// A known key is localized, anything else is wrapped in parentheses, and the result is
			// inserted into the retry template.
			string local_msg = Localization.Exists(GuildRaidEnterError_msg) ? Localization.Get(GuildRaidEnterError_msg): "("+GuildRaidEnterError_msg + ")" ;
			string msg = string.Format(Localization.Get("Text_GuildRaid_Retry"), local_msg );
			yield return MessageBox.ShowOk(msg,(_bOK)=>{}, null, 1000000, true );// メッセージボックス

			// リセット
			bGuildRaidEnterError = false;
			GuildRaidEnterError_msg = string.Empty;
		}

		// A pending reward is requested automatically after the screen is filled.
		if(raidInfo.hasRaidReward == true)	// レイド報酬受け取り
		{
			ReceiveReward();
		}
	}

	/// <summary>
	/// The last boss in the list names the stage and selects the texture by its Description. This
	/// needs a non-empty list, and GetZoneBoss returns null when the dungeon has no zones.
	/// </summary>
	void InitZone( WorldDungeonRewardData dungeonData,GuildInfo guildInfo, GuildRaidInfo raidInfo) {
		SMonsterInfo[] bossList = GetZoneBoss(dungeonData,raidInfo.current_number);

		CharacterStatInfo bossInfo = bossList[bossList.Length - 1].statInfo;

		stageLabel.text = string.Format(Localization.Get("Text_GuildRaid_Stage"),Localization.Get(bossInfo.NAME));
		Texture texture = AssetBundleManager.Instance().LoadCommonResource<Texture>(string.Format("Assets/data/GuildTextures/GuildRaid_{0}.png", bossInfo.Description), false);
		bossTexture.mainTexture = texture;

		if (null != raidNumber)
		{
			// Rage mode applies once current_number is above 0. For example, current_number 2
			// shows raid 3 with 0.1 × 2 = 0.2 as the scaling value.
			if(raidInfo.current_number>0){
				raidNumber.text	= string.Format(Localization.Get("Text_GuildRaid_RaidNumber_RageMode"),raidInfo.current_number+1,Localization.Get(bossInfo.NAME),(0.1f)*raidInfo.current_number);
			}else{
				raidNumber.text	= string.Format(Localization.Get("Text_GuildRaid_RaidNumber"),raidInfo.current_number+1);
			}
		}

		// Damage fraction of the current zone's boss. With HPMaximum 10000 and current_boss_hp
		// 2500 the result is 0.75, shown as 75. The clamp keeps the value in 0 to 1, and a zone
		// index past the list leaves 0.
		int progressValue = 0;
		if(raidInfo.current_zone < bossList.Length)
		{
			float progress = Mathf.Clamp01((float)(bossList[raidInfo.current_zone].statInfo.HPMaximum - raidInfo.current_boss_hp) / bossList[raidInfo.current_zone].statInfo.HPMaximum);
			progressValue = Mathf.RoundToInt(progress * 100.0f);
		}
	
		// Slots beyond the boss count are hidden. Cleared zones get fill 0, the current zone gets
		// progressValue/100, and later zones get full fill with a "100%" label.
		for (int i = 0; i < zoneSlot.Length; ++i) {
			if ((bossList.Length <= i) || (bossList[i] == null)) {
				zoneSlot[i].Initialize(null);
				zoneSlot[i].gameObject.SetActive(false);
			} else {
				zoneSlot[i].InitializeMob(bossList[i],true);
				zoneSlot[i].SetHeroPopupEvent(gameObject);
				if(i<raidInfo.current_zone){	// クリア
					zoneSlot[i].SetDisable(true);
					zoneProgressLabel[i].text = Localization.Get("Text_GuildRaid_ZoneClear");
					zoneProgress[i].fillAmount = (0);
					
				}else{
					if(i==raidInfo.current_zone){	// 現在地
						zoneSlot[i].SetDisable(false);
						zoneProgressLabel[i].text = string.Format(Localization.Get("Text_GuildRaid_In_Progress_Zone"),progressValue);
						zoneProgress[i].fillAmount = (progressValue/100.0f);
					}else{	// 未クリア
						zoneSlot[i].SetDisable(false);
						zoneProgressLabel[i].text = "100%";
						zoneProgress[i].fillAmount = (1);
					}
				}
			}
		}
	}


	/// <summary>
	/// Walks zones 1 to zoneCount and every wave in each zone. In each wave it adds the first
	/// Boss-type monster, rage-scaled, and the break leaves only the monster loop. So a zone whose
	/// waves hold several bosses adds several entries. Waves with no monster list are skipped, and
	/// ModifyStat runs on each monster checked before the boss.
	/// </summary>
	public static SMonsterInfo[] GetZoneBoss(WorldDungeonRewardData rewardData, int raidClearCount = 0) {
		List<SMonsterInfo> bossList = new List<SMonsterInfo>();
		int zoneCount = GameDataTable.Instance().GetZoneCount(rewardData.world,rewardData.act,rewardData.stage,rewardData.difficulty);
		if(zoneCount == 0)
		{
			return null;
		}

		for(int zone=1; zone < zoneCount+1; zone++){
			SWaveInfo[] waveInfos = GameDataTable.Instance().GetWaveData(rewardData.world, rewardData.act, rewardData.stage,zone,rewardData.difficulty);
			foreach (SWaveInfo wd in waveInfos)
			{
				List<SMonsterInfo> monsterInfos = GameDataTable.Instance().GetMonsterInfos(wd.waveNo);

				if (null == monsterInfos)
					continue;

				GameDataTable.Instance().LoadPrefabs(monsterInfos.ToArray());

				foreach (SMonsterInfo mInfo in monsterInfos)
				{
					mInfo.ModifyStat();
					if (mInfo.monsterType == SMonsterInfo.MonsterType.Boss)
					{
						SMonsterInfo modifyBossInfo = GetModifyBossInfo(mInfo,raidClearCount);
						bossList.Add(modifyBossInfo);
						break;
					}
				}
			}
		}
		return bossList.ToArray();
	}
	
	/// <summary>
	/// With raidClearCount 0 the original instance is returned unchanged. Otherwise a clone is
	/// scaled by integer division: HPMaximum 12345 with count 2 adds 12345*2/10 = 2469, giving
	/// 14814. HP is reset to that maximum, and the modified statInfo is assigned back onto the
	/// clone.
	/// </summary>
	public static SMonsterInfo GetModifyBossInfo(SMonsterInfo priInfo, int raidClearCount)
	{
		if(raidClearCount>0)
		{
			SMonsterInfo retBossInfo = priInfo.Clone();

			CharacterStatInfo statInfo = retBossInfo.statInfo;
			statInfo.ATK += statInfo.ATK * raidClearCount/(10);
			statInfo.HPMaximum += statInfo.HPMaximum * raidClearCount/(10);
			statInfo.HP = statInfo.HPMaximum;
			retBossInfo.statInfo = statInfo;

			// Each skill level becomes count+1 capped at the table maximum, e.g. count 2 gives
			// level 3 unless the maximum is lower. The table lookup takes usedSkills[s] minus one.
			for(int s=0;s<retBossInfo.usedSkillLevel.Length;s++)
			{
				int maxSkillLevel = GameDataTable.Instance().GetSkillLevelMax(retBossInfo.No,retBossInfo.usedSkills[s]-1);
				retBossInfo.usedSkillLevel[s] = Mathf.Min(maxSkillLevel, (raidClearCount+1));
			}

			return retBossInfo;
		}else{
			return priInfo;
		}
	}

	public void OpenRewardList()
	{
		// Needs raidInfo from a finished refresh.
		raidRewardScript.gameObject.SetActive(true);

		raidRewardScript.Initialize(raidInfo.raid_dungeon_difficulty);
	}


	public void ReceiveReward()
	{
		StartCoroutine(ProcessReceiveReward());
	}

	IEnumerator ProcessReceiveReward()
	{
		int reward=0;
		yield return StartCoroutine(UserDataManager.Instance().RequestGuildRaidReward((r)=>{reward=r;}));
		
		bool bSucess = false;
		// The buttons switch to the received state only when the box's callback passes false.
		yield return MessageBox.ShowOk(string.Format(Localization.Get("Text_GuildRaid_Reward"), reward),(_bOK)=>{bSucess = !_bOK;}, null, 10000, true );	// メッセージボックス	

		if(bSucess)
		{
			if(receiveRewardOFF)
				receiveRewardOFF.SetActive(true);	// 受け取りボタンは一回のみ
			if(receiveRewardON)
				receiveRewardON.SetActive(false);
		}
	}

	public void OnGuildLobby()
	{
		WorldMapScript worldMapScript = UtilFunctions.GetWorldMapScript();
		if(worldMapScript != null)
		{
			worldMapScript.CloseGuildRaid();
		}
	}

	public void OnStartRaid()
	{
		StartCoroutine(StartEnterRaid());
	}

	/// <summary>
	/// Fetches fresh guild and raid data into locals, which shadow the fields, so the fields keep
	/// the last refresh's data. If another member is inside, it reports that member's name (empty
	/// if not found in guild_members) and start time. A cleared raid is reported instead of
	/// entering.
	/// </summary>
	IEnumerator StartEnterRaid()
	{
		GameObject loading = UtilFunctions.GetLoadingProgress(0);
		// こっそり再取得
		GuildInfo guildInfo = null;
		yield return StartCoroutine(UserDataManager.Instance().GetGuildInfo(UserDataManager.Instance().userinfo.guildId,(gi)=>{guildInfo = gi;}));
		GuildRaidInfo raidInfo = null;
		yield return StartCoroutine(UserDataManager.Instance().GetGuildRaidInfo(UserDataManager.Instance().userinfo.guildId,(gr)=>{raidInfo=gr;},false));
		if(guildInfo == null || raidInfo == null){
			yield return MessageBox.ShowOk("Text_GuildInfo_Failed",(_bOK)=>{}, null, 10000);// メッセージボックス
			loading.SendMessage("SetDestroy");
			yield break;
		}
		loading.SendMessage("SetDestroy");

		if(raidInfo.currentJoinUserNFGUID != 0)
		{
			// 参戦中
			GuildMemberInformation currentMember = null;
			foreach(var member in guildInfo.guild_members)
			{
				if(member.nfguid == raidInfo.currentJoinUserNFGUID)
				{
					currentMember = member;
					break;
				}
			}
			System.DateTime enterTime = raidInfo.currentJoinUserStartDate;
			yield return MessageBox.ShowOk(string.Format(Localization.Get("Text_GuildRaid_MemberJoining"), currentMember != null ? currentMember.name : "", enterTime.Hour, enterTime.Minute),(r)=>{}, null, 10000 );	// メッセージボックス	
			yield break;
		}

		// 入場できない状態
		if(raidInfo.allCleared == true)
		{
			yield return MessageBox.ShowOk("Text_GuildRaid_Clear",(b)=>{}, null, 10000);// メッセージボックス
			yield break;
		}

		WorldMapScript worldMapScript = UtilFunctions.GetWorldMapScript();
		if(worldMapScript == null)
		{
			yield break;
		}

		WorldDungeonRewardData currentRaid = GameDataTable.Instance().GetWorldDungeonInfo(raidInfo.raid_dungeon_id);

		// The rage count is set before the battle party opens, so the battle gets the current raid
		// number.
		Battle.RaidRageCount = raidInfo.current_number;
		worldMapScript.OpenBattleParty(currentRaid.world, currentRaid.act, currentRaid.stage, currentRaid.difficulty, null, raidInfo.used_char_infos, null, null, true, false, false);
	}

	/// <summary>
	/// Boss HP is rage-scaled through GetZoneBoss, elite HP is not. Both read raidInfo, so a
	/// refresh must have set it.
	/// </summary>
	protected int GetAllZoneHP(WorldDungeonRewardData currentData )
	{
		return GetAllBossHP(currentData) + GetAllEliteHP(currentData);
	}

	protected int GetAllBossHP(WorldDungeonRewardData currentData )
	{
		SMonsterInfo[] bossList = GetZoneBoss(currentData,raidInfo.current_number);
		int allHP = 0;
		for(int i=0;i<bossList.Length;i++)
		{
			allHP += bossList[i].statInfo.HPMaximum;
		}
		return allHP;
	}

	/// <summary>
	/// Only the first wave of each zone is examined, and its Elite monsters' HPMaximum is summed.
	/// It returns 0 when there are no zones.
	/// </summary>
	protected int GetAllEliteHP(WorldDungeonRewardData currentData )
	{
		int allHP = 0;
		int zoneCount = GameDataTable.Instance().GetZoneCount(currentData.world,currentData.act,currentData.stage,currentData.difficulty);
		if(zoneCount == 0)
		{
			return 0;
		}
		
		for(int zone=1; zone < zoneCount+1; zone++){
			SWaveInfo[] waveInfos = GameDataTable.Instance().GetWaveData(currentData.world, currentData.act, currentData.stage,zone,currentData.difficulty);
			SWaveInfo wd = waveInfos[0];
				{
					List<SMonsterInfo> monsterInfos = GameDataTable.Instance().GetMonsterInfos(wd.waveNo);
					
					if (null == monsterInfos)
						continue;
					
					GameDataTable.Instance().LoadPrefabs(monsterInfos.ToArray());
					
					foreach (SMonsterInfo mInfo in monsterInfos)
					{
						mInfo.ModifyStat();
						if (mInfo.monsterType == SMonsterInfo.MonsterType.Elite)
						{
							allHP += mInfo.statInfo.HPMaximum;
						}
					}
				}
		}
		return allHP;
	}

	/// <summary>
	/// RaidPractice
	/// </summary>
	public void OnGuildRaidPractice(GameObject Obj)
	{
		// The level is the clicked object's name before the first underscore, e.g. "3_Practice"
		// gives 3. A non-numeric prefix makes int.Parse throw.
		string[] strings = Obj.name.Split('_');
		int lv = int.Parse(strings[0]);

		guildRaidPracticeScript.gameObject.SetActive(true);
		guildRaidPracticeScript.Initialize(raidInfo, lv);
	}

	public void OnHelp()
	{
		WorldMapScript worldMapScript = UtilFunctions.GetWorldMapScript();
		if(worldMapScript == null)
		{
			return;
		}
		HelpScript.HelpInfo info = new HelpScript.HelpInfo();
		info.HelpType = HelpScript.HELP_TYPE.GUILD_RAID;
		info.difficulty = raidInfo.raid_dungeon_difficulty;
		info.ToggleActiveNumber = 1;
		worldMapScript.OpenHelp(info);
	}

	public void LateUpdate()
	{
		// Throttled to once per real second, so the label keeps updating even when the game's time
		// scale is paused.
		if(raidInfo != null && Time.realtimeSinceStartup - this.lastUpdateTime >= 1.0f)
		{
			if((bool)RemainTimeLabel)
			{
				RemainTimeLabel.text = UtilFunctions.MakeRemainTimeStr(WORLD_TYPE.GUILDRAID, raidInfo.raid_close_datetime);
			}
			this.lastUpdateTime = Time.realtimeSinceStartup;
		}
	}

	/// <summary>
	/// 次回挑戦ダンジョン選択
	/// </summary>
	public void OnDungeonSelectButton()
	{
		// Toggles named DUNGEON_<id> start checked only when their id matches, e.g. "DUNGEON_12"
		// when the next dungeon id is 12.
		dungeon_select_id = raidInfo.next_raid_dungeon_id;
		if((bool)DungeonSelectPopup)
		{
			UIToggle[] toggleGroup = DungeonSelectPopup.GetComponentsInChildren<UIToggle>(true);
			foreach( UIToggle toggle in toggleGroup)
			{
				if(toggle.name.StartsWith("DUNGEON_"))
				{
					string[] strTok = toggle.name.Split('_');
					if( 1 < strTok.Length)
					{
						toggle.value = (int.Parse(strTok[1]) == dungeon_select_id);
					}
				}
			}
			DungeonSelectPopup.SetActive(true);
		}
	}

	public void OnDungeonSelectOk()
	{
		StartCoroutine( SetDungeonId(dungeon_select_id));
	}

	public void OnDungeonSelectCancel()
	{
		if((bool)DungeonSelectPopup)
		{
			DungeonSelectPopup.SetActive(false);
		}
	}

	public void OnDungeonToggle( UIToggle toggle)
	{
		// Only a toggle turning on changes the selection, so the off event from the previously
		// checked toggle in the group is ignored.
		if(toggle.value)
		{
			string[] strTok = toggle.name.Split('_');
			if( 1 < strTok.Length)
			{
				int dungeonId = int.Parse(strTok[1] );
				dungeon_select_id = dungeonId;
			}
		}
	}

	protected IEnumerator SetDungeonId( int dungeonId)
	{
		GameObject loading = UtilFunctions.GetLoadingProgress(0);

		bool isReserved = false;
		// The popup closes and the loading indicator goes away whatever the result. The reserved
		// message shows only when the server returns true, and the screen always refreshes
		// afterwards.
		yield return StartCoroutine( UserDataManager.Instance().SetGuildRaidDungeon( dungeonId,(b)=>{ isReserved = b;}));
		yield return null;

		if((bool)DungeonSelectPopup)
		{
			DungeonSelectPopup.SetActive(false);
		}

		loading.SendMessage("SetDestroy");
		loading= null;

		if(isReserved)
		{
			yield return MessageBox.ShowOk("Text_GuildRaid_DungeonSelect_Reserved", (b)=>{}, null, 10000);// メッセージボックス
		}
		OnRefresh();
	}

	// ギルドレイドランキング
	private void OnClickOpenRaidRank()
	{
		if(guildRaidRankScript == null)
		{
			return;
		}
		// Uses guildInfo from the last refresh, which stays null if that refresh failed.
		guildRaidRankScript.Initialize(guildInfo);
	}
}
