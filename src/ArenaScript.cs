/*
 * Drives the arena (league) screen in Unity with NGUI widgets. Initialize starts InitializeInfos,
 * which clears old opponent slots, reloads user and arena data through UserDataManager, fills the
 * top-rank slots and the player's own panel, then reselects the tab stored in the static
 * toggleIndex. Update runs every frame to load the face and guild mark, show the refresh countdown
 * and show the win-streak bonus; a passed refresh time triggers a full reload. A manual battle
 * goes OnBattle, OnBattleEnterDataCheck, the party widget, EnterDelegate, then BattleProcess; auto
 * battle goes InitializeInfos2, ArenaAutoBatleInit, then ArenaAutoBattleIE. The static tab and
 * scroll fields outlive the instance, so the selected tab and scroll position carry over between
 * openings.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using CSDataLibrary;
using UnityEngine;


public class ArenaScript : MonoBehaviour
{
	/// <summary>
	/// Inspector references for the player's own panel, which SetMyInfomation fills once per load
	/// and UpdateMyFace and UpdateVictoriesBuff keep up to date every frame.
	/// </summary>
	[Serializable]
	public class CMyInfoContainers
	{
		public GameObject MyInfoContainer;
		/// <summary>
		/// One sprite per league tier. SetMyInfomation activates only index (int)grade - 1, so
		/// grade 3 shows element 2 and hides the rest.
		/// </summary>
		public UISprite[] LeagueICONTex;
		public UILabel LeagueLabel;
		public UILabel ScoreLabel;
		public UILabel League_RankingLabel;
		public UILabel All_RankingLabel;
		public UILabel Prev_RankingLabel;
		public UILabel HornorScore;
		public UILabel LevelLavel;
		public UILabel NameLabel;
		public UIButton DefenceBtn;
		public UIButton RefreshBtn;
		public UITexture FaceTex;
		public UILabel GuildName;
		public UITexture GuildMark;
		public GameObject NoGuildObj;
		public UILabel victoriesLabel;
	}

	/// <summary>
	/// Clones of baseOpponentInfo in the order of arenaInfo.opponents. They are built only when the
	/// list is empty and destroyed by InitializeInfos. ArenaAutoBatleInit saves the first two
	/// entries.
	/// </summary>
	private List<ArenaOpponentUserSlot> OpponentList = new List<ArenaOpponentUserSlot>();
	/// <summary>
	/// Rebuilt by ArenaAutoBattleIE from the opponents whose status is NONE. Only its first entry
	/// is fought.
	/// </summary>
	private List<ArenaOpponentUserSlot> nfGuidList = new List<ArenaOpponentUserSlot>();
	public GameObject receiveRewardBtn;
	public UIToggle battleListToggle;
	public UIToggle RankingToggle;
	public UIToggle RewardToggle;
	public UIToggle DefenceToggle;
	public UILabel refreshTime;
	public UISprite slotBG;
	public UILabel helpLabel;
	public GameObject LeagueTopInfo;
	public ArenaOpponentUserSlot[] LeagueTopInfoSlots;
	public CSUIElementViewGrid elementViewScript;
	public ArenaOpponentUserSlot baseOpponentInfo;
	[SerializeField]
	public CMyInfoContainers MyInfoContainer = new CMyInfoContainers();
	protected ArenaInfomation arenaInfo;
	public ArenaRankScript arenaRankScript;
	public ArenaDefenceScript arenaDefenceScript;
	public ArenaRewardsInfoScript arenaRewardsInfoScript;
	public ArenaOpponentDefenceDeckInfo opponentDeckInfoScript;
	public BattleReportScript battleReportScript;
	public GameObject AutoEventObject;
	public GameObject mainContainer;

	public GameObject autoBattlePopup;
	public UIToggle[] autoBattleToggleMenu;

	/// <summary>
	/// When true, the party widget comes from ResultScript instead of the world map, the defence
	/// button stays untouched and no top-rank or reward data is shown.
	/// </summary>
	private bool bInGame;
	/// <summary>
	/// False until the first tab set-up after this instance starts. The scroll reset methods
	/// restore the saved scroll position only while it is false. OnRanking and OnRewardInfo also
	/// set it, so opening those tabs first skips the restore.
	/// </summary>
	private bool bInit;
	/// <summary>
	/// Asks for the next battle-list or defence scroll set-up to snap to the start. It is set by
	/// UpdateRefreshTime and by the checks in the reset methods, and cleared once used.
	/// </summary>
	private bool bScrollReset;
	/// <summary>
	/// Stays false until InitializeInfos2 runs to its end without showing the perfect-refresh or
	/// list-changed popup.
	/// </summary>
	[HideInInspector]
	public bool bAutoArenaInit;

	/// <summary>
	/// Cached reward row for the next win; it is looked up again only when the victory count
	/// changes.
	/// </summary>
	private CArenaVictoryReward _last_victory_data;
	/// <summary>
	/// Starts at -1, so the first UpdateVictoriesBuff call performs the lookup for any non-negative
	/// victory count.
	/// </summary>
	private int _last_victories = -1;

	/// <summary>
	/// Icon path set by SetMyInfomation. UpdateMyFace keeps requesting it until the mark texture
	/// arrives.
	/// </summary>
	protected string GuildMarkTextureName;

	/// <summary>
	/// Leader hero whose face is currently shown; a different leader id makes UpdateMyFace load the
	/// face again.
	/// </summary>
	protected long faceLeaderHeroID;
	/// <summary>
	/// True while an init coroutine is running, so UpdateRefreshTime does not start a second
	/// reload.
	/// </summary>
	protected bool bRefresh;

	/// <summary>
	/// If the saved battle-list scroll is below 6, the list snaps to the start; otherwise 6 is
	/// taken off the saved position before it is restored.
	/// </summary>
	const float battleBaseScrollY = 6f;
	/// <summary>
	/// Defence-tab counterpart of battleBaseScrollY. Subtracting -28 adds 28, so a saved 100 is
	/// restored as 128.
	/// </summary>
	const float defenceScrollY = -28f;
	/// <summary>
	/// Opponent id chosen for the current battle. BattleProcess and OpenOpponentBattleDeckInfo read
	/// it again after the slot has been handled.
	/// </summary>
	protected long targetBattleNFGUID;
	/// <summary>
	/// Static, so the tab choice survives closing and reopening: 1 battle list, 2 ranking, 3
	/// reward, 4 defence.
	/// </summary>
	static int toggleIndex = 1;
	/// <summary>
	/// Item count and scroll Y saved on battle entry; the reset methods compare them with the
	/// rebuilt list to decide between restoring and resetting.
	/// </summary>
	static int scrollChildCount;
	static float curScrollPosY;
	/// <summary>
	/// Copied from the chosen slot before the party widget opens, so BattleProcess can hand them to
	/// InitializeArena without the slot.
	/// </summary>
	protected long battleID;
	protected int targetLv;
	protected bool bRevenge;

	protected string targetName = string.Empty;
	/// <summary>
	/// Blocks a second replay request while one is loading. It is cleared on both the failure path
	/// and the success path.
	/// </summary>
	private bool bReplayReporting = false;

	/// <summary>
	/// Suppresses the click sound for the first battle-list selection. ToLobby sets it back.
	/// </summary>
	private bool bFristShow = true;


	/// <summary>
	/// Shows the screen and runs the full reload. RefreshProcess and UpdateRefreshTime call it too,
	/// so each call throws away and rebuilds the opponent slots.
	/// </summary>
	public void Initialize(bool _bIngame)
	{
		mainContainer.SetActive(true);

		bInGame = _bIngame;
		StartCoroutine(InitializeInfos());
	}

	protected IEnumerator InitializeInfos()
	{
		if (AutoEventObject)
			AutoEventObject.SetActive(false);

		bRefresh = true;
		baseOpponentInfo.gameObject.SetActive(false);
		// The loading indicator is removed on both exits, the lobby path and the normal finish.
		GameObject loading = UtilFunctions.GetLoadingProgress(0);

		foreach (var slot in OpponentList)
		{
			if (slot == baseOpponentInfo)
				continue;
			// Unity destroys objects only after the current frame, so the slot is also deactivated
			// so it hides at once.
			Destroy(slot.gameObject);
			slot.gameObject.SetActive(false);
		}
		elementViewScript.Clear();
		// An empty list makes the tab handler rebuild the slots from the newly fetched opponents.
		OpponentList.Clear();


		for (int i = 0; i < LeagueTopInfoSlots.Length; ++i)
		{
			ArenaOpponentUserSlot slot = LeagueTopInfoSlots[i];
			if (slot == null)
				continue;

			slot.gameObject.SetActive(false);
		}

		// Hidden until fresh data arrives, so stale values are not seen during the server calls.
		MyInfoContainer.MyInfoContainer.SetActive(false);

		yield return StartCoroutine(UserDataManager.Instance().UpdateInfo());


		//Perfect refresh popup
		bool bPerfectRefresh = false;
		// The callback only records the flag. The popup waits until the tabs are built, near the
		// end.
		yield return StartCoroutine(UserDataManager.Instance().GetArenaInfo((bool pr) => { bPerfectRefresh = pr; }, false));

		if (AutoEventObject)
			AutoEventObject.SetActive(false);

		arenaInfo = UserDataManager.Instance().arenaInfomation;

		// Without arena data the screen cannot be built: the loading indicator is closed, the
		// arena tutorial is stopped and the player goes back to the lobby.
		if (arenaInfo == null)
		{
			loading.SendMessage("SetDestroy");
			TutorialScript.ForceStopArenaTutorial();
			ToLobby();
			yield break;
		}

		// Called here and again after the tab set-up, so the label matches the new arenaInfo
		// before the next Update.
		UpdateVictoriesBuff();

		MyInfoContainer.MyInfoContainer.SetActive(true);

		// The top ranks, the full player panel and the reward button are filled only outside the
		// in-game view; in-game only the honor label is updated.
		if (bInGame == false)
		{
			if (arenaInfo.topRankInfos != null)
			{
				// Bounded by both lengths: with 3 slots and 5 top infos, 3 slots are filled and
				// the others stay hidden from the earlier reset.
				for (int i = 0; i < LeagueTopInfoSlots.Length && i < arenaInfo.topRankInfos.Count; ++i)
				{
					ArenaOpponentUserSlot slot = LeagueTopInfoSlots[i];
					if (slot == null)
						continue;

					ArenaOpponentInformation info = arenaInfo.topRankInfos[i];
					slot.Initialize(info);

					GameObject rankContainer = UtilFunctions.FindChild(slot.gameObject, "Rank", true);
					if (rankContainer)
					{
						// Turns on only the child named after the rank; rank 2 shows "Rank2".
						// GetComponentsInChildren also returns the container itself, hence the
						// skip.
						string rankObjName = string.Format("Rank{0}", info.rank);
						foreach (Transform rankObj in rankContainer.GetComponentsInChildren<Transform>(true))
						{
							if (rankObj == null || rankObj.gameObject == rankContainer)
								continue;

							rankObj.gameObject.SetActive(rankObj.name == rankObjName);
						}
					}

					slot.gameObject.SetActive(true);
				}
			}

			SetMyInfomation();

			if (arenaInfo.bHasReward)
			{
				receiveRewardBtn.SetActive(true);
			}
			else
			{
				receiveRewardBtn.SetActive(false);
			}
		}
		else
		{
			MyInfoContainer.HornorScore.text = UserDataManager.Instance().userinfo.honor.ToString();
		}

        // toggleIndex
        /*
         * 1 == BattleList
         * 2 == Ranking
         * 3 == Reward
         * 4 == Defence
         */
        if (toggleIndex == 1) {
            // Turning the toggle on is expected to raise its change event, which runs the tab
            // handler. A toggle that is already on would raise no change, so its handler is called
            // directly.
            if(battleListToggle.value == false) {
                battleListToggle.value = true;
            } else {
                OnBattleList(battleListToggle);
            }
        } else if(toggleIndex == 2) {
            if(RankingToggle.value == false) {
                RankingToggle.value = true;
            } else {
                OnRanking(RankingToggle);
            }
        } else if(toggleIndex == 3) {
            if(RewardToggle.value == false) {
                RewardToggle.value = true;
            } else {
                OnRewardInfo(RewardToggle);
            }
        } else if(toggleIndex == 4) {
            if(DefenceToggle.value == false) {
                DefenceToggle.value = true;
            } else {
                OnDefence(DefenceToggle);
            }
        }
        loading.SendMessage("SetDestroy");

		// Cleared only after the tab is built, which lets UpdateRefreshTime start the next timed
		// reload.
		bRefresh = false;

		UpdateVictoriesBuff();
		UtilFunctions.SendTutorialMessage(TutorialScript.EVENT.EVENT_ARENA);

		if (bPerfectRefresh)
		{
			MessageBox.ShowOk("Text_Arena_PerfectRefresh", (bool _) => { }, null, 10000);
		}

		yield return null;
	}

	/// <summary>
	/// Auto-arena version of InitializeInfos. It keeps the screen hidden and leaves existing slots
	/// in place. It builds slots only when the list is empty and checks them against the saved
	/// auto-battle list. Callers can poll bAutoArenaInit, which is set only when no popup is shown.
	/// </summary>
	public IEnumerator InitializeInfos2(bool _bIngame)
    {
		mainContainer.SetActive(false);
		bAutoArenaInit = false;

		bInGame = _bIngame;

		if (AutoEventObject)
			AutoEventObject.SetActive(false);

		bRefresh = true;
		baseOpponentInfo.gameObject.SetActive(false);
		GameObject loading = UtilFunctions.GetLoadingProgress(0);

		for (int i = 0; i < LeagueTopInfoSlots.Length; ++i)
		{
			ArenaOpponentUserSlot slot = LeagueTopInfoSlots[i];
			if (slot == null)
				continue;

			slot.gameObject.SetActive(false);
		}

		yield return StartCoroutine(UserDataManager.Instance().UpdateInfo());


		//Perfect refresh popup
		bool bPerfectRefresh = false;
		yield return StartCoroutine(UserDataManager.Instance().GetArenaInfo((bool pr) => { bPerfectRefresh = pr; }, false));

		arenaInfo = UserDataManager.Instance().arenaInfomation;

		if (arenaInfo == null)
		{
			loading.SendMessage("SetDestroy");
			TutorialScript.ForceStopArenaTutorial();
			ToLobby();
			yield break;
		}

		bool refreshArenaList = false;
		int checkNumber = 0;

		// When slots already exist, checkNumber stays 0 and refreshArenaList stays false, so no
		// comparison is made.
		if (OpponentList.Count == 0)
		{
			baseOpponentInfo.gameObject.SetActive(true);
			if (arenaInfo.opponents != null)
			{
				elementViewScript.Initialize();
				foreach (ArenaOpponentInformation opponent in arenaInfo.opponents)
				{
					GameObject newSlot = UtilFunctions.MakeClone(baseOpponentInfo.gameObject);
                    ArenaOpponentUserSlot comp = newSlot.GetComponent<ArenaOpponentUserSlot>();
					comp.Initialize(opponent);

					OpponentList.Add(comp);

					// Counts the built slots whose opponent id is in the saved auto list.
					if (UserDataManager.Instance().userinfo.arenaAutoNFGuidList.Contains(comp.TARGET))
					{ 
						++checkNumber;
					}
				}
			}

			// A saved list of A and B against opponents A, C and D counts 1, not 2, so the
			// list-changed popup is shown.
			if (UserDataManager.Instance().userinfo.arenaAutoNFGuidList.Count == checkNumber)
			{
				//기존 데이터로 진행
				refreshArenaList = false;
			}
			else
			{
				//리스트로 재구성
				refreshArenaList = true;
			}

			baseOpponentInfo.gameObject.SetActive(false);
		}

		loading.SendMessage("SetDestroy");

		bRefresh = false;
		UtilFunctions.SendTutorialMessage(TutorialScript.EVENT.EVENT_ARENA);

		// Either popup ends the coroutine here, which leaves bAutoArenaInit false.
		if (bPerfectRefresh)
		{
			MessageBox.ShowOk("Text_Arena_PerfectRefresh", (bool _) => { }, null, 10000);
			yield break;
		}
		else
		{
            if (refreshArenaList)
            {
                MessageBox.ShowOk("Popup_AutoArena_Refresh", (bool _) => { }, null, 10000);
                yield break;
            }
        }
									 
		bAutoArenaInit = true;

		yield return null;
	}



	/// <summary>
	/// Shows the win-streak bonus for the next win, which lasts 60 minutes after last_victory_date.
	/// The format gets the streak, the whole minutes left, the seconds left, and the reward's score
	/// and honor.
	/// </summary>
	private void UpdateVictoriesBuff()
	{
		if (MyInfoContainer == null)
			return;

		if (MyInfoContainer.victoriesLabel == null)
			return;

		if (arenaInfo == null)
		{
			MyInfoContainer.victoriesLabel.enabled = false;
			return;
		}

		// 혹시 몰라서
		if (_last_victories != arenaInfo.victories + 1)
		{
			// The result is cached even when null, so a missing reward row is not looked up every
			// frame; it is checked again only after the streak count changes.
			_last_victory_data = GameDataTable.Instance().GetArenaVictoryReward(arenaInfo.grade, arenaInfo.victories + 1);
			_last_victories = arenaInfo.victories + 1;
		}

		if (_last_victory_data == null)
		{
			MyInfoContainer.victoriesLabel.enabled = false;
			return;
		}

		DateTime now = UserDataManager.Instance().Now;
		DateTime end = arenaInfo.last_victory_date.AddMinutes(60);

		if (now >= end)
		{
			MyInfoContainer.victoriesLabel.enabled = false;
			return;
		}

		// A last win at 10:00 and now 10:45:30 give end 11:00 and a delta of 14:30. The label
		// shows 14 from the truncated TotalMinutes and 30 seconds.
		TimeSpan delta = new TimeSpan(end.Ticks - now.Ticks);

		MyInfoContainer.victoriesLabel.enabled = true;
		MyInfoContainer.victoriesLabel.text = string.Format(
			Localization.Get("Text_Arena_Victories")
			, arenaInfo.victories
			, (int)delta.TotalMinutes
			, delta.Seconds
			, _last_victory_data.score
			, _last_victory_data.honor
			);
	}

	/// <summary>
	/// Fills the player panel from arenaInfo and userinfo. The face and guild mark are only
	/// requested or named here; UpdateMyFace assigns their textures once they are loaded.
	/// </summary>
	private void SetMyInfomation()
	{
		LoadFaceIcons inst = UtilFunctions.GetTextureLoader();
		CharacterInformation proto = UserDataManager.Instance().charInfo[UserDataManager.Instance().userinfo.leaderHeroID];
		// Starts loading the leader's face early, so the GetFace call in UpdateMyFace can find it.
		inst.RequestHeroFace(proto.proto.FACE);

		MyInfoContainer.ScoreLabel.text = arenaInfo.score.ToString();

		// 리그 자체 랭킹/승률
		string strLeagueWinLose = string.Format(Localization.Get("Text_League_WinLose"), arenaInfo.win, arenaInfo.lose, arenaInfo.draw);
		// With no wins and no losses both rank labels say there is no ranking; draws alone do not
		// count as games here.
		if (arenaInfo.win == 0 && arenaInfo.lose == 0)
		{
			MyInfoContainer.League_RankingLabel.text = Localization.Get("Text_League_NothingRanking");
			MyInfoContainer.All_RankingLabel.text = Localization.Get("Text_League_NothingRanking");
		}
		else
		{
			// Rankers see only the rank number. Others also get a percentage rounded by
			// Math.Round, which rounds halves to even, so 12.5 shows as 12.
			if (arenaInfo.IsRanker)
			{
				MyInfoContainer.League_RankingLabel.text = string.Format(Localization.Get("Text_League_Ranking"), arenaInfo.league_rank)
							+ " "
							+ strLeagueWinLose;
			}
			else
			{
				MyInfoContainer.League_RankingLabel.text = string.Format(Localization.Get("Text_League_Ranking"), arenaInfo.league_rank)
							+ string.Format(Localization.Get("Text_League_RankingRate"), Math.Round(arenaInfo.rank_pct))
							+ " "
							+ strLeagueWinLose;
			}

			MyInfoContainer.All_RankingLabel.text = string.Format(Localization.Get("Text_League_Ranking"), arenaInfo.rank)
						+ string.Format(Localization.Get("Text_League_RankingRate"), Math.Round(arenaInfo.allrank_pct));
		}

		// 지난 주 순위
		if (arenaInfo != null && MyInfoContainer.Prev_RankingLabel != null)
		{
			// A prev_grade of UNRANK means there was no league last week.
			if (arenaInfo.prev_grade == CArenaDefine.ARENA_TIER.UNRANK)
			{
				MyInfoContainer.Prev_RankingLabel.text = Localization.Get("Text_League_NothingRanking");
			}
			else
			{
				// The tier enum name is appended to the key prefix to pick the localized tier
				// name, followed by last week's rank.
				MyInfoContainer.Prev_RankingLabel.text = string.Format("{0} {1}", Localization.Get("Text_League_Tier_" + (arenaInfo.prev_grade).ToString())
																				, string.Format(Localization.Get("Text_League_Ranking"), arenaInfo.prev_rank));
			}
		}





		MyInfoContainer.HornorScore.text = UserDataManager.Instance().userinfo.honor.ToString();
		MyInfoContainer.NameLabel.text = UserDataManager.Instance().userinfo.username;
		MyInfoContainer.LevelLavel.text = "LV." + UserDataManager.Instance().userinfo.level.ToString();
		MyInfoContainer.LeagueLabel.text = Localization.Get("Text_League_Tier_" + arenaInfo.grade.ToString());
		for (int i = 0; i < MyInfoContainer.LeagueICONTex.Length; ++i)
		{
			if (MyInfoContainer.LeagueICONTex[i] == null)
				continue;

			MyInfoContainer.LeagueICONTex[i].gameObject.SetActive(i == (int)arenaInfo.grade - 1);
		}

		UserInfo userinfo = UserDataManager.Instance().userinfo;

		// A guildId of 0 means no guild: the no-guild object is shown, the guild name is hidden
		// and no mark path is set.
		if (MyInfoContainer.NoGuildObj)
		{
			MyInfoContainer.NoGuildObj.SetActive(0 == userinfo.guildId);
		}

		if (MyInfoContainer.GuildName)
		{
			MyInfoContainer.GuildName.gameObject.SetActive(0 != userinfo.guildId);
			MyInfoContainer.GuildName.text = userinfo.guildName;
		}

		if (MyInfoContainer.GuildMark)
		{
			// The mark starts hidden with no path, so UpdateMyFace shows it only after a path is
			// set and its texture has loaded.
			MyInfoContainer.GuildMark.gameObject.SetActive(false);
			GuildMarkTextureName = null;

			if (0 != userinfo.guildId)
			{
				CGuildMarkData guildEmblem = GameDataTable.Instance().GetGuildMarkData(userinfo.guildEmblem);
				if (guildEmblem != null)
				{
					GuildMarkTextureName = guildEmblem.EMBLEM_PATH;
				}
			}
		}
	}

	/// <summary>
	/// Runs every frame. The face is reloaded only when the texture is empty or the leader changed.
	/// The guild icon is requested on each frame while the mark is inactive; once GetIcon returns a
	/// texture the mark is activated, which ends the requests.
	/// </summary>
	private void UpdateMyFace()
	{
		if (MyInfoContainer.FaceTex != null)
		{
			if (MyInfoContainer.FaceTex.mainTexture == null
				|| faceLeaderHeroID != UserDataManager.Instance().userinfo.leaderHeroID)
			{
				faceLeaderHeroID = UserDataManager.Instance().userinfo.leaderHeroID;
				LoadFaceIcons inst = UtilFunctions.GetTextureLoader();
				CharacterInformation proto = UserDataManager.Instance().charInfo[faceLeaderHeroID];
				MyInfoContainer.FaceTex.mainTexture = inst.GetFace(proto.FACE);
			}
		}

		if (!string.IsNullOrEmpty(GuildMarkTextureName)
			&& MyInfoContainer.GuildMark && !MyInfoContainer.GuildMark.gameObject.activeSelf)
		{
			LoadFaceIcons inst = UtilFunctions.GetTextureLoader();
			inst.RequestIcon(GuildMarkTextureName);
			MyInfoContainer.GuildMark.mainTexture = inst.GetIcon(GuildMarkTextureName);

			if (MyInfoContainer.GuildMark.mainTexture != null)
			{
				MyInfoContainer.GuildMark.gameObject.SetActive(true);
			}
		}
	}

	/// <summary>
	/// Shows the time left until the opponent refresh. Only the Hours and Minutes parts are used,
	/// so 1 day 2 hours 5 minutes shows "(02:05)". When the refresh time has passed and no init is
	/// running, the screen reloads, but only while the battle-list tab is on, with the scroll reset
	/// to the start.
	/// </summary>
	private void UpdateRefreshTime()
	{
		if (arenaInfo != null && refreshTime != null)
		{
			System.TimeSpan remainTime = arenaInfo.RemainTime;
			refreshTime.text = string.Format("({0:D2}:{1:D2})", remainTime.Hours, remainTime.Minutes);

			if (arenaInfo.nextRefreshTime < UserDataManager.Instance().Now && !bRefresh)
			{
				if (battleListToggle.value)
				{
					bScrollReset = true;
					Initialize(bInGame);
				}
			}
		}
	}

	/// <summary>
	/// The face and guild mark, the countdown and the streak label are all refreshed each frame.
	/// </summary>
	private void Update()
	{
		UpdateMyFace();
		UpdateRefreshTime();
		UpdateVictoriesBuff();
	}

	public void OnOpponentBattleDeckInfo(ArenaOpponentUserSlot slot)
	{
		opponentDeckInfoScript.Initialize(slot);
	}

	public void OnOpponentBattleDeckInfoRanker(ArenaRankerSlot slot)
	{
		opponentDeckInfoScript.Initialize(slot.TARGET, false);
	}

	/// <summary>
	/// Uses the id saved by the last battle entry, not a slot.
	/// </summary>
	public void OpenOpponentBattleDeckInfo()
	{
		opponentDeckInfoScript.Initialize(targetBattleNFGUID, false);
	}

	/// <summary>
	/// Sets the ArenaBattleList preference to 1 if it was 0, then checks the opponent before
	/// opening the party screen. ArenaAutoBatleInit sets it back to 0 when an auto battle starts.
	/// </summary>
	public void OnBattle(ArenaOpponentUserSlot slot)
	{
		if (PlayerPrefsScript.GetInt("ArenaBattleList", 0) == 0)
		{
			PlayerPrefsScript.SetInt("ArenaBattleList", 1);
		}

		StartCoroutine(OnBattleEnterDataCheck(slot));
	}

	public void OnArenaAutoBattle()
	{
		autoBattlePopup.SetActive(false);
		StartCoroutine(ArenaAutoBatleInit());
	}

	/// <summary>
	/// Replaces the saved auto-battle list with the first opponents, then starts the auto battle.
	/// The local bInGame hides the field, so false is always passed.
	/// </summary>
	private IEnumerator ArenaAutoBatleInit()
    {
		AutoRepeatInfo.Clear();

		autoBattlePopup.SetActive(false);

		bool bPlay = false;
		bool bInGame = false;

		if (UserDataManager.Instance().userinfo.arenaAutoNFGuidList == null)
		{
			UserDataManager.Instance().userinfo.arenaAutoNFGuidList = new List<long>();
		}
		else
		{
			UserDataManager.Instance().userinfo.arenaAutoNFGuidList.Clear();
		}

		int len = OpponentList.Count;
		for (var i = 0; i < len; ++i)
		{ 
			// With 5 opponents, entries 0 and 1 are saved; with 1 opponent only that one is saved.
			if (i < 2)//상위 2명만 전투
				UserDataManager.Instance().userinfo.arenaAutoNFGuidList.Add(OpponentList[i].TARGET);
		}


		yield return StartCoroutine(ArenaAutoBattleIE(bInGame, (bool r) => { bPlay = r; }));

		if (bPlay == true)
		{
			PlayerPrefsScript.SetInt("ArenaBattleList", 0);
		}

		yield return null;
	}

	/// <summary>
	/// Acts only when the deck info popup has a battle slot. The popup is closed first, then the
	/// normal battle entry runs.
	/// </summary>
	public void OnBattle_DefenceInfo(ArenaOpponentDefenceDeckInfo _info)
	{
		if (_info.battleSlot != null)
		{
			UILoadManager.Instance().Close(opponentDeckInfoScript.gameObject);
			OnBattle(_info.battleSlot);
		}
	}

	/// <summary>
	/// Saves the current tab's scroll state, fetches the opponent's party and stops with a popup if
	/// any member is null or has id 0. Otherwise it stores the target details and opens the party
	/// widget, passing EnterDelegate as the callback that receives the chosen party.
	/// </summary>
	private IEnumerator OnBattleEnterDataCheck(ArenaOpponentUserSlot slot)
	{
		// Only the battle-list and defence tabs save scroll state; on other tabs the earlier
		// static values stay.
		if (toggleIndex == 1)
		{
			curScrollPosY = elementViewScript.scrollView.transform.localPosition.y;
			scrollChildCount = OpponentList.Count;
		}
		else if (toggleIndex == 4)
		{
			curScrollPosY = arenaDefenceScript.elementViewScript.scrollView.transform.localPosition.y;
			scrollChildCount = arenaDefenceScript.getChildCount;
		}

		targetBattleNFGUID = slot.TARGET;
		Dictionary<long, CharacterInformation> enemyCharacters = null;
		yield return StartCoroutine(UserDataManager.Instance().GetArenaOpponentPartyInfo(targetBattleNFGUID, (Party party, Dictionary<long, CharacterInformation> characters) => { enemyCharacters = characters; }));

		bool bEnmeyEmpty = false;
		foreach (KeyValuePair<long, CharacterInformation> character in enemyCharacters)
		{
			if (character.Value == null || character.Value.id == 0)
			{
				bEnmeyEmpty = true;
				break;
			}
		}

		if (bEnmeyEmpty)
		{
			yield return MessageBox.ShowOk("Text_Arena_Revenge_EnemyEmpty", (bool ok) => { }, "Text_OK");
			yield break;
		}

		battleID = slot.BATTLE_TARGET;
		// A slot of the defence-slot type marks this battle as a revenge battle.
		bRevenge = slot is ArenaOpponentDefenceSlot;
		targetName = slot.NameLabel.text;
		targetLv = slot.ARENAINFO.level;

		PartyScript partyScript = null;
		if (bInGame)
		{
			if (partyScript == null)
				partyScript = ResultScript.Current.GetPartyWidget();
		}
		else
		{
			WorldMapScript worldMapScript = UtilFunctions.GetWorldMapScript();
			if (worldMapScript != null)
				partyScript = worldMapScript.GetPartyScript();
		}

		UILoadManager.Instance().Open(partyScript.gameObject, false);
		// Opened as an arena offense party with the player's grade as the third argument;
		// EnterDelegate continues the battle.
		partyScript.Initialize(WORLD_TYPE.ARENA_OFFENSE, 1, (int)arenaInfo.grade, DUNGEON_DIFFICULTY.EASY, EnterDelegate, null, null, null, true, false, false, false);

		// Sets the AutoBattle preference to 1 if it is still 0.
		if (PlayerPrefsScript.GetInt("AutoBattle", 0) == 0)
		{
			PlayerPrefsScript.SetInt("AutoBattle", 1);
		}

		yield return null;
	}

	/// <summary>
	/// A null party is ignored and no battle starts.
	/// </summary>
	private void EnterDelegate(Party party)
	{
		if (party == null)
			return;

		StartCoroutine(BattleProcess(party));
	}

	/// <summary>
	/// Fetches the opponent's party again and builds the stage entry. The world map builds it when
	/// the UI root has one. Otherwise the battle HUD's enterStageScript is cloned, and if neither
	/// is present only an error is logged.
	/// </summary>
	private IEnumerator BattleProcess(Party enterParty)
	{
		Party playerParty = UserDataManager.Instance().GetParty(PARTY_TYPE.ARENA_OFFENSE, 0);

		Party enemyParty = null;
		Dictionary<long, CharacterInformation> enemyCharacters = null;
		yield return StartCoroutine(UserDataManager.Instance().GetArenaOpponentPartyInfo(targetBattleNFGUID, (Party party, Dictionary<long, CharacterInformation> characters) => { enemyParty = party; enemyCharacters = characters; }));

		GameObject uiRoot = UtilFunctions.GetUIRoot();
		if (uiRoot != null)
		{
			WorldMapScript worldmapScript = uiRoot.GetComponent<WorldMapScript>();
			if (worldmapScript != null)
			{
				EnterStageScript newEnterStageScript = worldmapScript.BuildEnterStageScript();
				newEnterStageScript.InitializeArena(
						arenaInfo.grade,
						enterParty,
						UserDataManager.Instance().charInfo,
						enemyParty,
						enemyCharacters,
						bRevenge,
						battleID,
						targetBattleNFGUID,
						targetName,
						targetLv);
				worldmapScript.CloseBattleParty();
			}
			else
			{
				UIBattleHUD battleHud = UtilFunctions.GetUIRoot().GetComponent<UIBattleHUD>();
				if (battleHud != null)
				{
					GameObject newInst = UtilFunctions.MakeClone(battleHud.enterStageScript.gameObject);
					// Detaches the clone from the HUD hierarchy so it sits at the scene root.
					newInst.transform.parent = null;

					EnterStageScript newEnterStageScript = newInst.GetComponent<EnterStageScript>();
					newEnterStageScript.InitializeArena(
							arenaInfo.grade,
							enterParty,
							UserDataManager.Instance().charInfo,
							enemyParty,
							enemyCharacters,
							bRevenge,
							battleID,
							targetBattleNFGUID,
							targetName,
							targetLv);
				}
				else
				{
					Debug.LogError("[ArenaScript.BattleProcess]worldmapScript is null");
				}
			}
		}
		else
		{
			Debug.LogError("[ArenaScript.BattleProcess]uiRoot is null");
		}
	}

	public void OnRefresh()
	{
		StartCoroutine(RefreshProcess());
	}

	/// <summary>
	/// Asks for confirmation, showing the time left and the gem cost. The dialog's bool means
	/// cancelled, so it is inverted. Cash is checked against ResetCash before the server call. A
	/// successful refresh reloads the whole screen through Initialize.
	/// </summary>
	private IEnumerator RefreshProcess()
	{
		CArenaDefine arenaProto = GameDataTable.Instance().GetArenaInfo(arenaInfo.grade);
		string msg = string.Format(Localization.Get("Text_League_Refresh"), arenaInfo.RemainTime.Hours, arenaInfo.RemainTime.Minutes, arenaProto.ResetCash);

		bool bOK = false;
		yield return MessageBox.ShowYesNo(msg, (bool cancel) => { bOK = !cancel; }, null, null, true, string.Empty, string.Empty, false, 10000);

		if (!bOK)
			yield break;

		if (UserDataManager.Instance().userinfo.cash < arenaProto.ResetCash)
		{
			yield return MessageBox.ShowOk("Text_NotEnoughGem", (bool _) => { }, null, 10000);
			yield break;
		}

		GameObject loading = UtilFunctions.GetLoadingProgress(0);
		yield return StartCoroutine(UserDataManager.Instance().RefreshArenaOpponents());
		UISoundManager.Instance().PlaySound(UISoundManager.UISOUNDKEY.UI_Refresh, Vector3.zero);
		Initialize(bInGame);
		loading.SendMessage("SetDestroy");
	}

	/// <summary>
	/// Passing true shows the opponent slots and false hides them.
	/// </summary>
	public void BattleListHide(bool bHide)
	{
		foreach (ArenaOpponentUserSlot slot in OpponentList)
		{
			slot.gameObject.SetActive(bHide);
		}
	}

	/// <summary>
	/// The defence button follows the flag only outside the in-game view; the refresh button always
	/// follows it.
	/// </summary>
	public void OnMyInfoBtnHide(bool bShow)
	{
		if (!bInGame)
			MyInfoContainer.DefenceBtn.gameObject.SetActive(bShow);
		MyInfoContainer.RefreshBtn.gameObject.SetActive(bShow);
	}

	/// <summary>
	/// Acts only when the toggle turns on. It hides the other panels, builds the slots if the list
	/// is empty, lays out the grid, picks the help text by grade and restores or resets the scroll.
	/// </summary>
	public void OnBattleList(UIToggle toggle)
	{
		if (toggle.value)
		{
			toggleIndex = 1;

            if (bFristShow)
                bFristShow = false;
            else
                UISoundManager.Instance().PlaySound(UISoundManager.UISOUNDKEY.UI_BtTouch, Vector3.zero);

			this.arenaDefenceScript.gameObject.SetActive(false);
			this.arenaRewardsInfoScript.gameObject.SetActive(false);
			this.opponentDeckInfoScript.gameObject.SetActive(false);
			this.arenaRankScript.gameObject.SetActive(false);

			// The template is active only while it is cloned, so it never shows as a slot of its
			// own.
			if (OpponentList.Count == 0)
			{
				baseOpponentInfo.gameObject.SetActive(true);
				if (arenaInfo.opponents != null)
				{
					elementViewScript.Initialize();
					foreach (ArenaOpponentInformation opponent in arenaInfo.opponents)
					{
						GameObject newSlot = UtilFunctions.MakeClone(baseOpponentInfo.gameObject);
						ArenaOpponentUserSlot comp = newSlot.GetComponent<ArenaOpponentUserSlot>();
						comp.Initialize(opponent);

						OpponentList.Add(comp);
					}
				}

				baseOpponentInfo.gameObject.SetActive(false);
			}
			elementViewScript.Reposition();

			// Grades above LEATHER show the defence leader-skill hint instead of the battle list help.
			if (arenaInfo != null && arenaInfo.grade > CArenaDefine.ARENA_TIER.LEATHER)
			{
				helpLabel.text = Localization.Get("Text_League_DefenceLeaderSkill_Info");
			}
			else
			{
				helpLabel.text = Localization.Get("Text_League_BattleListInfo");
			}



			OnMyInfoBtnHide(true);

			// Battle list and defence use a 420-high background; ranking and reward use 360.
			slotBG.height = 420;
			ResetBattleListScroll();
		}
	}

	public void OnRanking(UIToggle toggle)
	{
		if (toggle.value)
		{
            toggleIndex = 2;
            UISoundManager.Instance().PlaySound(UISoundManager.UISOUNDKEY.UI_BtTouch, Vector3.zero);

			this.arenaDefenceScript.gameObject.SetActive(false);
			this.arenaRewardsInfoScript.gameObject.SetActive(false);
			this.opponentDeckInfoScript.gameObject.SetActive(false);

			BattleListHide(false);
			this.arenaRankScript.gameObject.SetActive(true);
			this.arenaRankScript.Initialize(arenaInfo.grade);
			OnMyInfoBtnHide(false);

			helpLabel.text = Localization.Get("Text_League_ResetInfo");
			slotBG.height = 360;
			// Marking init here means a later switch to the battle list will not apply the saved
			// scroll.
			if (!bInit)
			{
				bInit = true;
			}
		}
	}

	public void OnCloseRanking()
	{
		this.arenaRankScript.gameObject.SetActive(false);
	}

	public void OnRewardInfo(UIToggle toggle)
	{
		if (toggle.value)
		{
            toggleIndex = 3;
            UISoundManager.Instance().PlaySound(UISoundManager.UISOUNDKEY.UI_BtTouch, Vector3.zero);

			this.arenaDefenceScript.gameObject.SetActive(false);
			this.arenaRankScript.gameObject.SetActive(false);
			this.opponentDeckInfoScript.gameObject.SetActive(false);

			BattleListHide(false);
			this.arenaRewardsInfoScript.gameObject.SetActive(true);
			this.arenaRewardsInfoScript.Initialize(bInGame);
			OnMyInfoBtnHide(false);

			helpLabel.text = Localization.Get("Text_League_RewardInfo");
			slotBG.height = 360;
			if (!bInit)
			{
				bInit = true;
			}
		}

		// Runs on both toggle states: the top-rank block is hidden while the reward tab is on and
		// shown again when it turns off.
		if (LeagueTopInfo)
		{
			LeagueTopInfo.SetActive(toggle.value == false);
		}
	}

	public void OnCloseRewardInfo()
	{
		this.arenaRewardsInfoScript.gameObject.SetActive(false);
	}

	/// <summary>
	/// Shows the defence panel with the current arenaInfo, hides the other panels and the player
	/// buttons, and restores or resets the defence scroll.
	/// </summary>
	public void OnDefence(UIToggle toggle)
	{
		if (toggle.value)
		{
            toggleIndex = 4;
            UISoundManager.Instance().PlaySound(UISoundManager.UISOUNDKEY.UI_BtTouch, Vector3.zero);

			this.arenaRewardsInfoScript.gameObject.SetActive(false);
			this.arenaRankScript.gameObject.SetActive(false);
			this.opponentDeckInfoScript.gameObject.SetActive(false);

			BattleListHide(false);
			OnMyInfoBtnHide(false);

			this.arenaDefenceScript.gameObject.SetActive(true);
			this.arenaDefenceScript.Initialize(arenaInfo);
			OnMyInfoBtnHide(false);
			helpLabel.text = Localization.Get("Text_League_DefenceInfo");
			slotBG.height = 420;
			ResetDefenceScroll();
		}
	}

	/// <summary>
	/// On the first set-up it tries to restore the scroll saved before a battle. A saved Y below 6,
	/// or a changed item count, snaps to the start. With 6 opponents and item height 100, baseMax
	/// is 300: a saved 350 is clamped to 300, while a saved 150 becomes 144 before moving. With 4
	/// or fewer opponents nothing moves. Later calls reset only when the count changed.
	/// </summary>
	private void ResetBattleListScroll()
	{
		if (!bInit)
		{
			if (battleBaseScrollY > curScrollPosY)
			{
				bScrollReset = true;
			}
			else if (scrollChildCount != OpponentList.Count)
			{
				bScrollReset = true;
			}
			else
			{
				if (OpponentList.Count > 4)
				{
					float baseMax = (OpponentList.Count - 3) * elementViewScript.height;

					if (curScrollPosY > baseMax)
					{
						curScrollPosY = baseMax;
					}
					else
					{
						curScrollPosY -= battleBaseScrollY;
					}

					Vector3 moveVec = Vector3.up * curScrollPosY;
					elementViewScript.scrollView.MoveRelative(moveVec);
				}
			}
			bInit = true;
		}
		else
		{
			if (scrollChildCount != OpponentList.Count)
			{
				bScrollReset = true;
			}
		}

		if (bScrollReset)
		{
			elementViewScript.scrollView.ResetPosition();
			bScrollReset = false;
		}
	}

	/// <summary>
	/// Same steps as ResetBattleListScroll for the defence list. A saved -40 is below -28 and
	/// resets. With 5 entries and height 80, baseMax is 160, and a saved 100 becomes 128.
	/// </summary>
	private void ResetDefenceScroll()
	{
		if (!bInit)
		{
			if (defenceScrollY > curScrollPosY)
			{
				bScrollReset = true;
			}
			else if (scrollChildCount != arenaDefenceScript.getChildCount)
			{
				bScrollReset = true;
			}
			else
			{
				if (arenaDefenceScript.getChildCount > 4)
				{
					float baseMax = (arenaDefenceScript.getChildCount - 3) * arenaDefenceScript.elementViewScript.height;

					if (curScrollPosY > baseMax)
					{
						curScrollPosY = baseMax;
					}
					else
					{
						curScrollPosY -= defenceScrollY;
					}

					Vector3 moveVec = Vector3.up * curScrollPosY;
					arenaDefenceScript.elementViewScript.scrollView.MoveRelative(moveVec);
				}
			}
			bInit = true;
		}
		else
		{
			if (scrollChildCount != arenaDefenceScript.getChildCount)
			{
				bScrollReset = true;
			}
		}

		if (bScrollReset)
		{
			arenaDefenceScript.elementViewScript.scrollView.ResetPosition();
			bScrollReset = false;
		}
	}

	public void OnCloseDefence()
	{
		this.arenaDefenceScript.gameObject.SetActive(false);
	}

	/// <summary>
	/// The defence deck editor opens only from the world map; without it nothing happens.
	/// </summary>
	public void OnDefenceDeck()
	{
		WorldMapScript worldMapScript = UtilFunctions.GetWorldMapScript();
		if (worldMapScript != null)
		{
			worldMapScript.OpenBattleParty(WORLD_TYPE.ARENA_DEFENCE_DECK, 1, 1, DUNGEON_DIFFICULTY.EASY, null, null, null, null, true, false, false);
			UtilFunctions.SendTutorialMessage(TutorialScript.EVENT.EVENT_ARENA_DECK);
		}
	}

	public void OnReward()
	{
		StartCoroutine(RewardProcess());
	}

	/// <summary>
	/// Claims last week's reward. If none is returned, a "no reward" popup ends it. Otherwise it
	/// finds the reward row from last week's grade, rank and percentage, builds the rank text and
	/// compares the tiers to get the week result. It then shows the common reward popup and hides
	/// the claim button.
	/// </summary>
	private IEnumerator RewardProcess()
	{
		RewardInformation rewardInfo = null;
		ArenaInfomation lastWeekInfo = null;
		yield return StartCoroutine(UserDataManager.Instance().GetArenaReward((ArenaInfomation info, RewardInformation r) => { lastWeekInfo = info; rewardInfo = r; }));
		if (rewardInfo == null)
		{
			yield return MessageBox.ShowOk("Text_League_NoReward", (bool _) => { }, null, 10000);
			yield break;
		}

		CArenaReward rewardData = GameDataTable.Instance().GetCurrentArenaReward(lastWeekInfo.grade,
																				 lastWeekInfo.rank,
																				 (float)lastWeekInfo.rank_pct);
		string tier = Localization.Get("Text_League_Tier_" + lastWeekInfo.grade);
		string rank = string.Empty;
		if (rewardData.IS_IN_RANK)
		{
			if (rewardData.ArenaGradeRankMin == rewardData.ArenaGradeRankMax)
			{
				rank = string.Format(Localization.Get("Text_League_Rank_Solo"), rewardData.ArenaGradeRankMin);
			}
			else
			{
				rank = string.Format(Localization.Get("Text_League_Rank_Absoulte"), rewardData.ArenaGradeRankMin, rewardData.ArenaGradeRankMax);
			}
		}
		else
		{
			// Percent bounds are fractions, so 0.1 and 0.3 show as 10 and 30.
			rank = string.Format(Localization.Get("Text_League_Rank_Percent"), (rewardData.ArenaGradePercentMin * 100.0f), (rewardData.ArenaGradePercentMax * 100.0f));
		}
        string WeekResult = string.Empty;
        // Last week's grade compared with the current one: equal means the player stayed, lower
        // means promoted, higher means demoted.
        if (lastWeekInfo.grade == arenaInfo.grade)
        {
            WeekResult = "Text_League_WeekResult_Residual";
        }
        else if (lastWeekInfo.grade < arenaInfo.grade)
        {
            WeekResult = "Text_League_WeekResult_Upgradability";
        }
        else
        {
            WeekResult = "Text_League_WeekResult_Demoting";
        }
        WeekResult = Localization.Get(WeekResult);

		GameObject rewardPrefab = UtilFunctions.CreateCommonRewardPopup(gameObject);
		if (rewardPrefab != null)
		{
			CommonRewardPopup commonRewardScript = rewardPrefab.GetComponent<CommonRewardPopup>();
			if (commonRewardScript != null)
			{
				string titleText = Localization.Get("Text_League_ReceiveReward_Title");
				string topText = Localization.Get("Text_League_ReceiveReward_TopMsg");
				string bottomText = string.Format(Localization.Get("Text_League_ReceiveReward_BottomMsg"), rank, tier, lastWeekInfo.score, WeekResult);
				commonRewardScript.gameObject.SetActive(true);
				commonRewardScript.Initialize(rewardInfo, titleText, topText, bottomText);
			}
		}

		receiveRewardBtn.SetActive(false);
		yield return null;
	}

	/// <summary>
	/// Ignored while another replay is loading; the flag is cleared when the load ends.
	/// </summary>
	public void OnBattleStats(ArenaOpponentUserSlot slot)
	{
		if (bReplayReporting)
			return;
		bReplayReporting = true;

		StartCoroutine(GetBattleReplayData(false, false, slot.BATTLE_TARGET));
	}

	public void OnBattleDefenseStats(ArenaOpponentDefenceSlot slot)
	{
		if (bReplayReporting)
			return;
		bReplayReporting = true;

		StartCoroutine(GetBattleReplayData(true, slot.REVENGE_FINISHED, slot.BATTLE_TARGET));
	}

	/// <summary>
	/// Loads a replay string, parses it and shows both teams in the battle report. An empty string
	/// shows an error and clears the guard. For defence records the teams are swapped before
	/// display, so the two sides appear in reverse.
	/// </summary>
	protected IEnumerator GetBattleReplayData(bool bDefence, bool bRevengeFinished, long battle_id)
	{
		string replay_data = string.Empty;
		yield return StartCoroutine(UserDataManager.Instance().GetArenaReplayData(bDefence, battle_id, (string replay_str) => { replay_data = replay_str; }));

		if (string.IsNullOrEmpty(replay_data))
		{
			yield return MessageBox.ShowOk("Text_Err_ReplayData", (bool r) => { }, null, 10000);
			bReplayReporting = false;
			yield break;
		}

		BattleReportTableScript.Instance().ToObject(replay_data);

		BattleReportScript.BattleInfo[] _myTeam = null;
		BattleReportScript.BattleInfo[] _EnemyTeam = null;
		BattleReportTableScript.Instance().DataReporting(out _myTeam, out _EnemyTeam);

		if (bDefence)
		{
			BattleReportScript.BattleInfo[] temp = _myTeam;
			_myTeam = _EnemyTeam;
			_EnemyTeam = temp;
		}

		battleReportScript.gameObject.SetActive(true);
		battleReportScript.isInit = false;
		battleReportScript.initialize(_myTeam, _EnemyTeam);
		bReplayReporting = false;
	}

	/// <summary>
	/// Resets the first-show flag so the next battle-list selection is silent again, then closes
	/// the arena through the world map if one is present.
	/// </summary>
	public void ToLobby()
	{
		WorldMapScript worldmapScript = UtilFunctions.GetUIRoot().GetComponent<WorldMapScript>();

        bFristShow = true;

		if (worldmapScript)
		{
			worldmapScript.CloseArena();
		}
	}

	public void OnHallOfHonor(UIButton button)
	{
		StartCoroutine(MoveToHallOfHonor());
	}

	/// <summary>
	/// Activates the page door and sends it to the hall-of-honor stage.
	/// </summary>
	public IEnumerator MoveToHallOfHonor()
	{
		GameObject loading = UtilFunctions.GetLoadingProgress(0);

		GameObject Door_Inst = UtilFunctions.GetPageDoor();

		if (Door_Inst)
		{
			Door_Inst.SetActive(true);
			Door_Inst.GetComponent<PageDoorScript>().Initialize(WORLD_TYPE.ARENA_OFFENSE, 0, 0, DUNGEON_DIFFICULTY.EASY);
			Door_Inst.GetComponent<PageDoorScript>().MoveToStage("HallOfHonor/ArenaGlory");
		}

		yield return null;
	}

	/// <summary>
	/// Fights the first opponent with status NONE. An empty list or an empty enemy party closes the
	/// given loading object, shows a popup and reports false. Otherwise it stores the target, opens
	/// the party widget and waits for bAutoReady. In-game it enters the dungeon directly, then
	/// reports true.
	/// </summary>
	public IEnumerator ArenaAutoBattleIE(bool _bIngame, System.Action<bool> bPlay, GameObject lodingObj = null)
	{
		bInGame = _bIngame;

		nfGuidList.Clear();
		for (int i = 0; i < OpponentList.Count; ++i)
		{
			// Only opponents with status NONE can be auto-fought, and only the first of them is used.
			if (OpponentList[i].ARENAINFO.status == ARENA_BATTLE_STATUS.NONE)
			{
				nfGuidList.Add(OpponentList[i]);
			}
		}

		if (nfGuidList.Count == 0)
		{
			if (lodingObj != null)
				lodingObj.SendMessage("SetDestroy");

			yield return MessageBox.ShowOk("Popup_AutoArena_ListEmpty", (bool _) => { }, null, 10000);

			bPlay(false);
			yield break;
		}

		int curindex = 0;
		targetBattleNFGUID = nfGuidList[curindex].TARGET;
		Dictionary<long, CharacterInformation> enemyCharacters = null;
		yield return StartCoroutine(UserDataManager.Instance().GetArenaOpponentPartyInfo(targetBattleNFGUID, (Party party, Dictionary<long, CharacterInformation> characters) => { enemyCharacters = characters; }));

		bool bEnmeyEmpty = false;
		foreach (KeyValuePair<long, CharacterInformation> character in enemyCharacters)
		{
			if (character.Value == null || character.Value.id == 0)
			{
				bEnmeyEmpty = true;
				break;
			}
		}

		if (bEnmeyEmpty)
		{
			if (lodingObj != null)
				lodingObj.SendMessage("SetDestroy");

			yield return MessageBox.ShowOk("Text_Arena_Revenge_EnemyEmpty", (bool ok) => { }, "Text_OK");

			bPlay(false);
			yield break;
		}

		battleID = nfGuidList[curindex].BATTLE_TARGET;
		bRevenge = nfGuidList[curindex] is ArenaOpponentDefenceSlot;
		targetName = nfGuidList[curindex].NameLabel.text;
		targetLv = nfGuidList[curindex].ARENAINFO.level;



		PartyScript partyScript = null;
		if (bInGame)
		{
			if (partyScript == null)
				partyScript = ResultScript.Current.GetPartyWidget();
		}
		else
		{
			WorldMapScript worldMapScript = UtilFunctions.GetWorldMapScript();
			if (worldMapScript != null)
				partyScript = worldMapScript.GetPartyScript();
		}

		UILoadManager.Instance().Open(partyScript.gameObject, false);

		if (PlayerPrefsScript.GetInt("AutoBattle", 0) == 0)
		{ 
			PlayerPrefsScript.SetInt("AutoBattle", 1);
		}

		partyScript.Initialize(WORLD_TYPE.ARENA_OFFENSE, 1, (int)arenaInfo.grade, DUNGEON_DIFFICULTY.EASY, EnterDelegate, null, null, null, true, false, false, false);

		// Polls once per frame with no time limit until the widget reports it is ready.
		while (!partyScript.bAutoReady)
		{
			yield return null;
		}

		if (bInGame)
		{
			partyScript.OnEnterDungeon();
		}

		bPlay(true);
		yield return null;
	}

	/// <summary>
	/// Stores 1 when the toggle is on and 0 when it is off; Initialize_AutoToggle reads it back the
	/// same way.
	/// </summary>
	public void OnArenaBattleFail(UIToggle toggle)
	{
		if (toggle.value)
		{
			PlayerPrefsScript.SetInt("ArenaBattleFail", 1);
		}
		else
		{
			PlayerPrefsScript.SetInt("ArenaBattleFail", 0);
		}
	}

	/// <summary>
	/// A toggle that is on stores 0, and Initialize_AutoToggle turns a stored 0 back into on, so
	/// the UI state comes back the same.
	/// </summary>
	public void OnPopupIgnore(UIToggle toggle)
	{
		//리그전의 <가동UI 숨기기>와 팝업UI는 반대 작동
		if (toggle.value)
		{
			PlayerPrefsScript.SetInt("ArenaPopupIgnore", 0);
		}
		else
		{
			PlayerPrefsScript.SetInt("ArenaPopupIgnore", 1);
		}
	}

	public void CloseAutoBattlePanel()
	{
		autoBattlePopup.SetActive(false);
	}

	/// <summary>
	/// Opening the panel sets the ArenaBattleList preference to 1 and syncs the toggles with the
	/// stored preferences.
	/// </summary>
	public void OpenAutoBattlePanel()
	{ 
		autoBattlePopup.SetActive(true);
		PlayerPrefsScript.SetInt("ArenaBattleList", 1);
		Initialize_AutoToggle();
	}

	/// <summary>
	/// 토글 on off 및 문자 기본값 설정.
	/// </summary>
	public void Initialize_AutoToggle()
	{
		// Toggles are matched by GameObject name, which is also the preference key read. A missing
		// ArenaBattleFail key shows the toggle off and a missing ArenaPopupIgnore key shows it on.
		// Toggles with other names are left unchanged.
		foreach (var v in autoBattleToggleMenu)
		{
			if (v.gameObject.gameObject.name == "ArenaBattleFail")
			{
				if (PlayerPrefsScript.GetInt(v.name, 0) == 1)
				{
					v.value = true;
				}
				else
				{
					v.value = false;
				}
			}
			else if (v.gameObject.gameObject.name == "ArenaPopupIgnore")
			{
				if (PlayerPrefsScript.GetInt(v.name, 0) == 0)
				{
					v.value = true;
				}
				else
				{
					v.value = false;
				}
			}
		}
	}
}
