/*
 * Fills the post-battle result panel for arena, guild arena and friend battles, and offers
 * restarts from it. Initialize reads the pending result, the current user data and the live battle
 * script. It sets the result icon, both players' names and score changes, the reward labels chosen
 * by world type, the buttons, cloned hero slots for each side and the damage totals. For offensive
 * arena runs it also adds the gains to the auto-repeat tallies. In guild arena a coroutine lights
 * the bonus flags one by one, and the restart handlers open a cloned party screen whose callback
 * starts the next battle.
 */
using System.Collections;
using UnityEngine;
using CSCommonLib;
using CSDataLibrary;

public class ArenaResultScript : MonoBehaviour
{
	// 승, 패 표시
	public GameObject			winIcon;
	public GameObject			loseIcon;
	public GameObject			drawIcon;

	// 아레나 보상
	public UILabel honorRewardLabel;
    public GameObject   guildWarRewardContainer;
    /// <summary>
    /// ShowGuildWarBattleFlags turns on the first take_flags entries and turns off the rest, so the
    /// count shown equals the flags taken.
    /// </summary>
    public GameObject[] guildWarPointFlags;
    public UILabel      guildWarWinFlag;
    public UILabel      guildWarAllAliveFlag;
    public UILabel      guildWarOneMinuteFlag;
    public UILabel      guildWarPointLabel;
    public UILabel      guildScoreLabel;
    public GameObject   guildScoreContainer;
    /// <summary>
    /// Set up only in guild arena, showing the dungeon cost of the reward as a key reward.
    /// </summary>
    public RewardETCSlot    guildWarKeyReward;
	public GameObject	rewardBG;
	public UIScrollView	rewardScrollView;
    /// <summary>
    /// The reward scroll view is moved to this anchor's world position for both arena worlds, and
    /// to the guild-war anchor in guild arena.
    /// </summary>
    public Transform    rewardAnchorForArena;
    public Transform    rewardAnchorForGuildWarBattle;
    /// <summary>
    /// Active only when the battle world is GUILDARENA.
    /// </summary>
    public GameObject   rewardForGuildArena;

	// 양측 팀 정보
	[System.Serializable]
	public class TeamInformation
	{
		/// <summary>
		/// Template slot: Initialize clones it once per hero into the grid, then hides the template
		/// so only the clones show.
		/// </summary>
		public HeroSlot		heroSlot;
		public UILabel		userLevel;
		public UILabel		userNickName;
		public GameObject	scoreContainer;
		public GameObject	scoreUnderLine;
		public UILabel		prevScore;
		public UILabel		curScore;

		public UIScrollView scrollView;
		public UIGrid		grid;
	}
	[SerializeField]
	public TeamInformation			myTeamInfo = new TeamInformation();
	public TeamInformation			enemyTeamInfo = new TeamInformation();

	/// <summary>
	/// Applied to a current score that rose (upColor) or fell (downColor); an unchanged score keeps
	/// whatever color the label already has.
	/// </summary>
	public Color			upColor;
	public Color			downColor;

	public GameObject		nextButton;
	public GameObject		exitButton;
	public GameObject		repeatButton;
	public GameObject		townButton;
	/// <summary>
	/// Shown only in friend battles whose battle info is not flagged bHallOfAnena.
	/// </summary>
	public GameObject		friendbattleReplayButton;
	
	//! 결과 데미지(아레나 시 표시)
	public UILabel			damageDealOwner;
	public UILabel			damageDealEnemy;
	
    /// <summary>
    /// Shown only in the two arena worlds, and only when the reward carries a dungeon cost above
    /// zero.
    /// </summary>
    public UILabel          arenaRewardKey;

	public int myPrevScore
	{
		set; get;
	}
	public int enemyPrevScore
	{
		set; get;
	}

	/// <summary>
	/// Channels are written on a 0–255 scale and divided by 255 because Color takes components from
	/// 0 to 1; the on color marks a bonus earned, the off color one missed.
	/// </summary>
	private static Color	flagOnColor = new Color(255.0f / 255.0f, 220.0f / 255.0f, 25.0f / 255.0f);
	private static Color	flagOffColor = new Color(144.0f / 255.0f, 140.0f / 255.0f, 115.0f / 255.0f);

	// 아레나/길드전 결과 정보 표시
	public void Initialize(ResultScript.eRESULT eWin, ResultPendingInfo resultInfo, UserPlayData playData)
	{
		// Stored before the null check so enterFriendBattle can later read the same result; a null
		// result returns at once and leaves the whole panel unchanged.
		this.resultInfo = resultInfo;

		if (resultInfo == null)
		{
			return;
		}

		// 승리/패배 표시 설정
		winIcon.SetActive(false);
		loseIcon.SetActive(false);
		drawIcon.SetActive(false);

		if (eWin == ResultScript.eRESULT.WIN)
		{
			winIcon.SetActive(true);
		}
		else if (eWin == ResultScript.eRESULT.LOSE)
		{
			loseIcon.SetActive(true);
		}
		else if (eWin == ResultScript.eRESULT.DRAW)
		{
			drawIcon.SetActive(true);
		}

		// 내 팀은 항상 세팅
		myTeamInfo.userLevel.text = "Lv." + UserDataManager.Instance().userinfo.level.ToString();
		myTeamInfo.userNickName.text = UserDataManager.Instance().userinfo.username;		
		if(resultInfo.arenaResult != null)
		{	
			myTeamInfo.scoreContainer.SetActive(true);
			myTeamInfo.scoreUnderLine.SetActive(true);
			
			int my_score_bonus = resultInfo.arenaResult.bonus_score;
			// my_score_next already includes the bonus, so the base part is shown with the bonus
			// in brackets; for example prev 1000, next 1030 and bonus 10 show "1020(+10)", colored
			// with upColor since 1000 < 1030.
			int my_score_cur = resultInfo.arenaResult.my_score_next - my_score_bonus;
							
			myTeamInfo.prevScore.text = resultInfo.arenaResult.my_score_prev.ToString();
			myTeamInfo.curScore.text = my_score_cur + "(+" + my_score_bonus + ")";
			
			// 증/감에 따라 색 변경
			if (resultInfo.arenaResult.my_score_prev < resultInfo.arenaResult.my_score_next)
				myTeamInfo.curScore.color = upColor;
			else if (resultInfo.arenaResult.my_score_prev > resultInfo.arenaResult.my_score_next)
				myTeamInfo.curScore.color = downColor;
		}
		else
		{
			myTeamInfo.scoreContainer.SetActive(false);
			myTeamInfo.scoreUnderLine.SetActive(false);
		}

		// The battle script and entry info are read once here and used throughout for world type,
		// play time, monsters, opponent heroes and damage.
		Battle battleScript = UtilFunctions.GetBattleScript();
		EnterBattleInfo battleInfo = UtilFunctions.GetBattleInfo();

        bool isGuildArena = (battleInfo.world == WORLD_TYPE.GUILDARENA);
        rewardForGuildArena.SetActive(isGuildArena);

		// 획득 보상 정보 설정
		if (resultInfo.reward != null)
		{
            // Both arena worlds show the reward honor and arenaResult.bonus_honor in one localized
            // line and hide the guild-war reward container.
            if (battleInfo.world == WORLD_TYPE.ARENA_OFFENSE || battleInfo.world == WORLD_TYPE.ARENATWO)
            {
                int costHonor = resultInfo.arenaResult.bonus_honor;
                int winHonor = resultInfo.reward.HONOR;

                honorRewardLabel.gameObject.SetActive(true);
                honorRewardLabel.text = string.Format(Localization.Get("Text_ArenaResult_Honor"), winHonor, costHonor);

                guildWarRewardContainer.SetActive(false);

                // With a key reward the honor label and guild score shift left to make room for
                // the key label; without one they take the same positions the guild-arena branch
                // uses.
                if (resultInfo.reward.DUNGEON_COST > 0)
                {
                    arenaRewardKey.gameObject.SetActive(true);
                    arenaRewardKey.text = string.Format(Localization.Get("Text_ArenaResult_Key"), resultInfo.reward.DUNGEON_COST);

                    honorRewardLabel.gameObject.transform.localPosition = new Vector3(-240.0f, 0.0f, 0.0f);
                    guildScoreContainer.transform.localPosition = new Vector3(22.0f, 0.0f, 0.0f);
                }
                else
                {
                    arenaRewardKey.gameObject.SetActive(false);
                    honorRewardLabel.gameObject.transform.localPosition = new Vector3(-167.0f, 0.0f, 0.0f);
                    guildScoreContainer.transform.localPosition = new Vector3(120.0f, 0.0f, 0.0f);
                }

				// The world position is copied rather than localPosition, so the scroll view lands
				// on the anchor whatever its parent is.
				rewardScrollView.transform.position = rewardAnchorForArena.position;
            }
            else if (battleInfo.world == WORLD_TYPE.GUILDARENA)
            {
                guildWarRewardContainer.SetActive(true);
                honorRewardLabel.gameObject.SetActive(false);

				rewardScrollView.transform.position = rewardAnchorForGuildWarBattle.position;

                guildWarKeyReward.gameObject.SetActive(true);
				// The key amount is passed as a string, with no extra text.
				guildWarKeyReward.Initialize(REWARD_TYPE.KEY, resultInfo.reward.DUNGEON_COST.ToString(), string.Empty);


                bool isWin = eWin == ResultScript.eRESULT.WIN;
                // Both bonuses need a win: all alive means the remaining hero count equals the
                // number of characters in playData, and the one-minute bonus needs PlayTime of at
                // most 60, so a win at exactly 60 still earns it.
                bool allAlive = isWin && (playData.remainMyHeroCount == playData.characters.Count);
                bool isWinInOneMinute = isWin && battleScript.PlayTime <= 60;

                // 획득 보상 처리
                arenaRewardKey.gameObject.SetActive(false);

                honorRewardLabel.gameObject.transform.localPosition = new Vector3(-167.0f, 0.0f, 0.0f);
                guildScoreContainer.transform.localPosition = new Vector3(120.0f, 0.0f, 0.0f);

                // Runs as a coroutine on this component, so it stops if this GameObject is
                // deactivated before the flag steps finish.
                StartCoroutine(ShowGuildWarBattleFlags(resultInfo, isWin, allAlive, isWinInOneMinute));
            }

            int guildPoint = resultInfo.reward.GuildContribution;
            // The guild score appears only when the user is in a guild (guildId not zero) and the
            // contribution is not zero, so a negative contribution still shows.
            bool showGuildScore = UserDataManager.Instance().userinfo.guildId != 0 && guildPoint != 0;
            guildScoreContainer.SetActive(showGuildScore);
            if (showGuildScore)
            {
                guildScoreLabel.text = string.Format(Localization.Get("Text_ArenaResult_GuildScore"), guildPoint);
            }
        }
		else
		{
			// Without a reward only these two labels are hidden; the other reward objects keep the
			// state they already had.
			honorRewardLabel.gameObject.SetActive(false);
            guildWarPointLabel.gameObject.SetActive(false);
        }

		// Called after the scroll view may have been moved to an anchor, so its content starts
		// from the top at the new place.
		rewardScrollView.ResetPosition();

        // 월드 타입에 따른 버튼 활성화
        if (battleInfo.world == WORLD_TYPE.ARENA_OFFENSE)
		{
			nextButton.SetActive(true);
			townButton.SetActive(true);
			
			Vector3 exitPos = exitButton.transform.localPosition;
			exitPos.x = -110.0f;
			exitButton.transform.localPosition = exitPos;
		}
		else if(battleInfo.world == WORLD_TYPE.FRIEND_BATTLE)
		{
			nextButton.SetActive(false);
			townButton.SetActive(true);
			
			Vector3 exitPos = exitButton.transform.localPosition;
            exitPos.x = 0.0f;
			exitButton.transform.localPosition = exitPos;
		}
		else
		{
			nextButton.SetActive(false);
			townButton.SetActive(false);
			
			Vector3 exitPos = exitButton.transform.localPosition;
            exitPos.x = 0.0f;
			exitButton.transform.localPosition = exitPos;
		}
		
		// 아레나 더 하기 버튼
		repeatButton.SetActive(battleInfo.world == WORLD_TYPE.ARENATWO);

		// 친선전 다시 하기 버튼
		if(battleInfo.world == WORLD_TYPE.FRIEND_BATTLE)
		{
			// Replay is offered only for friend battles not flagged bHallOfAnena; every other
			// world hides it.
			friendbattleReplayButton.SetActive(battleInfo.bHallOfAnena == false);
		}
		else
		{
			friendbattleReplayButton.SetActive(false);
		}
		
		// 대전 상대 정보는 [아레나,길드,친구]에서만 존재하므로, null check
		if (resultInfo.arenaResult != null)
		{
			// Arena results carry both opponent scores, so the enemy score area is shown and
			// colored the same way as the local player's.
			enemyTeamInfo.scoreContainer.SetActive(true);
			enemyTeamInfo.scoreUnderLine.SetActive(true);
			
			enemyTeamInfo.prevScore.text = resultInfo.arenaResult.opponent_score_prev.ToString() ;
			enemyTeamInfo.curScore.text  = resultInfo.arenaResult.opponent_score_next.ToString() ;
			
			// 적 레벨,닉네임,점수
			if(resultInfo.arenaResult.opponent_info != null)
			{
				// When opponent_info is missing the enemy level and name labels keep whatever text
				// they already had.
				enemyTeamInfo.userLevel.text = ("Lv." + resultInfo.arenaResult.opponent_info.level.ToString());
				enemyTeamInfo.userNickName.text = resultInfo.arenaResult.opponent_info.name ;
			}

			// 증/감에 따라 색 변경
			if (resultInfo.arenaResult.opponent_score_next > resultInfo.arenaResult.opponent_score_prev)
				enemyTeamInfo.curScore.color = upColor;
			else if (resultInfo.arenaResult.opponent_score_next < resultInfo.arenaResult.opponent_score_prev)
				enemyTeamInfo.curScore.color = downColor;
		}
        else if(resultInfo.guildWarBattleResult != null)
        {
			// Guild-war results carry no opponent score, so the score area is hidden; a missing
			// opponent is only logged.
			if(resultInfo.guildWarBattleResult.opponent_info != null)
			{
				enemyTeamInfo.userLevel.text = string.Format("Lv.{0}", resultInfo.guildWarBattleResult.opponent_info.level);
				enemyTeamInfo.userNickName.text = resultInfo.guildWarBattleResult.opponent_info.name;
			}
			else
			{
				Debug.LogError("[ArenaResultScript.Initialize] no found opponent info in guild war battle result.");
			}
			
            enemyTeamInfo.scoreContainer.SetActive(false);
            enemyTeamInfo.scoreUnderLine.SetActive(false);
        }
		else if(resultInfo.friendBattleResult != null)
        {
			// Friend results fall back to the opponent name and level stored in the battle info
			// when FriendInfo is null; the fallback runs only when that name is not an empty
			// string.
			if(resultInfo.friendBattleResult.FriendInfo != null)
			{
				enemyTeamInfo.userLevel.text = string.Format("Lv.{0}", resultInfo.friendBattleResult.FriendInfo.level);
				enemyTeamInfo.userNickName.text = resultInfo.friendBattleResult.FriendInfo.name;
			}
			else if(battleScript.BATTLE_INFO.arenaOpponentName != string.Empty)
			{
				enemyTeamInfo.userLevel.text = string.Format("Lv.{0}", battleScript.BATTLE_INFO.arenaOpponentLV);
				enemyTeamInfo.userNickName.text = battleScript.BATTLE_INFO.arenaOpponentName;
			}
			else
			{
				Debug.LogError("[ArenaResultScript.Initialize] no found opponent info in friend battle result.");
			}
            enemyTeamInfo.scoreContainer.SetActive(false);
            enemyTeamInfo.scoreUnderLine.SetActive(false);
			
			// Friend battles give no reward, so the whole reward area and its background are
			// hidden.
			rewardScrollView.gameObject.SetActive(false);
			rewardBG.SetActive(false);
        }

		// fill hero from top		
		myTeamInfo.heroSlot.gameObject.SetActive(true);
		enemyTeamInfo.heroSlot.gameObject.SetActive(true);
		
		int teamCount = 0;
		// Up to five rows are filled on each side.
		teamCount = 5;
		
		// Both grids are drawn at 80% scale.
		myTeamInfo.grid.transform.localScale = new Vector3(0.8f, 0.8f, 1);
		enemyTeamInfo.grid.transform.localScale = new Vector3(0.8f, 0.8f, 1);
		
		for (int i = 0; i < teamCount; i++)
		{
			// Each index fills the local side from resultInfo.players and the enemy side from
			// battleScript.Monsters independently, so teams of different sizes are each shown up
			// to five heroes.
			if (i < resultInfo.players.Count)
			{
				ResultPendingInfo.PLAYER_INFO playerInfo = resultInfo.players[i];
					
				GameObject cloneHero = UtilFunctions.MakeClone(myTeamInfo.heroSlot.gameObject);
				HeroSlot heroSlot = cloneHero.GetComponent<HeroSlot>();
				
				// Looked up by the player's id in the user's character table.
				CharacterInformation info = UserDataManager.Instance().charInfo[playerInfo.id];
				heroSlot.Initialize(info);
			}
			if (i < battleScript.Monsters.Length)
			{				
				PlayerController pc = battleScript.Monsters[i].GetComponent<PlayerController>();
				
				GameObject cloneHero = UtilFunctions.MakeClone(enemyTeamInfo.heroSlot.gameObject);
				HeroSlot heroSlot = cloneHero.GetComponent<HeroSlot>();
				
				// NOTE: 적군 정보는 캐릭터 번호를 이용하여 서버 정보를 찾는다.
				CharacterInformation info = null;
				// Enemy heroes are matched by character number against arenaOpponentHeroes; null
				// entries are skipped, the first match is used, and with no match the slot is
				// initialized with null.
				foreach(CharacterInformation charInfo in battleInfo.arenaOpponentHeroes)
				{
					if(charInfo == null)
						continue;
					
					if(charInfo.vnum == pc.characterInfo.No)
					{
						info = charInfo;
						break;
					}
				}
				heroSlot.Initialize(info);
			}
		}

		myTeamInfo.heroSlot.gameObject.SetActive(false);
		enemyTeamInfo.heroSlot.gameObject.SetActive(false);

        // Repositioned after all clones are added, so the grid lays out only the visible clones
        // and the scroll views start from the top.
        myTeamInfo.grid.Reposition();
        myTeamInfo.scrollView.ResetPosition();

        enemyTeamInfo.grid.Reposition();
        enemyTeamInfo.scrollView.ResetPosition();
        
				
		// 딜량 표시
		if (battleScript.ArenaResultByDeals)
		{
			if (damageDealOwner != null)
			{
				damageDealOwner.gameObject.SetActive(true);
				damageDealOwner.text = "DEALS. " + UtilFunctions.GetMoneyUnit(battleScript.ArenaOwnerDeals);
			}
			if (damageDealEnemy != null)
			{
                damageDealEnemy.gameObject.SetActive(true);
				damageDealEnemy.text = "DEALS. " + UtilFunctions.GetMoneyUnit(battleScript.ArenaEnemyDeals);
			}
		}
		else
		{
			if (damageDealOwner != null)
			{
				damageDealOwner.gameObject.SetActive(false);
			}
			if (damageDealEnemy != null)
			{
				damageDealEnemy.gameObject.SetActive(false);
			}
		}


        // Runs only when the event-complete UI is not being displayed.
        if (!EventUtility.CheckDisplayEventCompleteUI())
        {
            GameObject questescript = null;

            if (UserDataManager.Instance().completedQuestInfos != null && UserDataManager.Instance().completedQuestInfos.Count > 0)
            {
                // Only the most recently completed quest is examined; a non-mission quest is
                // removed from the list whether or not the popup below appears.
                QuestInformation boforequestInfo = UserDataManager.Instance().completedQuestInfos[UserDataManager.Instance().completedQuestInfos.Count - 1];
                
                if(boforequestInfo.proto.category != QUEST_CATEGORY.MISSION)
                {
                    UserDataManager.Instance().completedQuestInfos.Remove(boforequestInfo);
                    // The popup path needs ArenaBattleList at 0 and ArenaPopupIgnore at 1: it
                    // shows the mission-complete message, sets ArenaBattleList to 1, turns off the
                    // HUD auto-stop button and opens the quest popup.
                    if(PlayerPrefsScript.GetInt("ArenaBattleList",0) == 0)
                    if(PlayerPrefsScript.GetInt("ArenaPopupIgnore",0) == 1)
                    {
                        MessageBox.ShowOk(
                            "Popup_AutoArena_MissionComplete", 
                            delegate(bool _) 
                            {
                        
                            }
                        );

                        PlayerPrefsScript.SetInt("ArenaBattleList", 1);
                        UIBattleHUD sc = UtilFunctions.GetUIRoot().GetComponent<UIBattleHUD> ();
                        if(sc != null)
                        {
                            sc.SetAutoStopButton(false);
                        }
                        questescript = UtilFunctions.CreateQuestCompletePopup (boforequestInfo);  
                    }
                }
            }
        }

        // Gains are recorded only for offensive arena while ArenaBattleList is still 0 at this
        // point.
        if (battleInfo.world == WORLD_TYPE.ARENA_OFFENSE)
        {	
            if (PlayerPrefsScript.GetInt("ArenaBattleList",0) == 0)
            {
                if (eWin == ResultScript.eRESULT.WIN)
                {
                    // A win adds one to the repeat win count; a loss with ArenaBattleFail set to 1
                    // sets ArenaBattleList to 1, but the recording below still runs for this
                    // battle because the outer check has already passed.
                    AutoRepeatInfo.PlayRepeatWin = AutoRepeatInfo.PlayRepeatWin + 1;
                }
                else if (eWin == ResultScript.eRESULT.LOSE)
                {
                    if (PlayerPrefsScript.GetInt("ArenaBattleFail", 0) == 1)
                    {
                        PlayerPrefsScript.SetInt("ArenaBattleList", 1);
                        UIBattleHUD battleHUD = UtilFunctions.GetUIRoot().GetComponent<UIBattleHUD> ();
                        if(battleHUD != null)
                        {
                            battleHUD.SetAutoStopButton(false);
                        }
                        MessageBox.ShowOk(
                            "Popup_AutoArena_BattleFail", 
                            delegate(bool _) 
                            {
                            })                        
                        ;
                    }               
                }

                // 보너스 명예 + 획득 명예
                int improveHonor = resultInfo.arenaResult.bonus_honor + resultInfo.reward.HONOR;
                // 기고점
                int improveGuildPoint = resultInfo.reward.GuildContribution;
                // 점수 변동
                int improveScore = resultInfo.arenaResult.my_score_next - resultInfo.arenaResult.my_score_prev;
                // 데이터에 기록
                AutoRepeatInfo.AddGuildPoint(improveScore);
                // Honor recorded is bonus plus reward honor; for example bonus 5 and reward 20
                // record 25.
                AutoRepeatInfo.AddReward(REWARD_TYPE.HONOR, improveHonor);
                AutoRepeatInfo.AddReward(REWARD_TYPE.GUILD_POINT, improveGuildPoint);
                // The key reward is recorded only when it is above zero, so a zero cost adds
                // nothing to the tally.
                int improveKey = resultInfo.reward.DUNGEON_COST;
                if (improveKey > 0)
                {
                    AutoRepeatInfo.AddReward(REWARD_TYPE.KEY, improveKey);
                }
            }
        }		
    }

    /// <summary>
    /// Precondition: take_flags must not exceed guildWarPointFlags.Length. The point label reads
    /// "0" only when no flags were taken. After that the win, all-alive and one-minute labels are
    /// colored in that order, half a second apart.
    /// </summary>
    private IEnumerator ShowGuildWarBattleFlags(ResultPendingInfo resultInfo, bool bWin, bool bAllAlive, bool bOneMinute)
    {
        for (int i = 0; i < resultInfo.guildWarBattleResult.take_flags; ++i)
            guildWarPointFlags[i].SetActive(true);

        for (int i = resultInfo.guildWarBattleResult.take_flags; i < guildWarPointFlags.Length; ++i)
            guildWarPointFlags[i].SetActive(false);

        if(resultInfo.guildWarBattleResult.take_flags == 0)
        {
            guildWarPointLabel.text = "0";
        }
        else
        {
            guildWarPointLabel.text = string.Empty;
        }

        yield return new WaitForSeconds(0.5f);

        if (bWin)
            guildWarWinFlag.color = flagOnColor;
        else
            guildWarWinFlag.color = flagOffColor;

        yield return new WaitForSeconds(0.5f);

        if (bAllAlive)
            guildWarAllAliveFlag.color = flagOnColor;
        else
            guildWarAllAliveFlag.color = flagOffColor;

        yield return new WaitForSeconds(0.5f);

        if (bOneMinute)
            guildWarOneMinuteFlag.color = flagOnColor;
        else
            guildWarOneMinuteFlag.color = flagOffColor;
    }

    /// <summary>
    /// Clones the party prefab held by ResultScript.Current under this panel's parent, copying its
    /// local transform, and opens it for ARENATWO with enterArenaTwoBattle as the callback. It then
    /// destroys every object tagged Monster. Nothing happens when the prefab is null or the clone
    /// has no PartyScript.
    /// </summary>
    public void OnArenaTwoRestart()
    {
        if (ResultScript.Current.partyPrefab != null)
        {
            Transform parentTransform = transform.parent;

            GameObject cloneParty = GameObject.Instantiate(ResultScript.Current.partyPrefab) as GameObject;
            cloneParty.transform.parent = parentTransform.transform;

            cloneParty.transform.localPosition = ResultScript.Current.partyPrefab.transform.localPosition;
            cloneParty.transform.localScale = ResultScript.Current.partyPrefab.transform.localScale;
            cloneParty.transform.localRotation = ResultScript.Current.partyPrefab.transform.localRotation;
            cloneParty.SetActive(true);

            PartyScript cloneInfo = cloneParty.GetComponent<PartyScript>();

            if (cloneInfo != null)
            {
                UILoadManager.Instance().Open(cloneInfo.gameObject);
                cloneInfo.Initialize(WORLD_TYPE.ARENATWO, 1, 1, DUNGEON_DIFFICULTY.EASY, enterArenaTwoBattle);
                cloneInfo.BringToFront();

                GameObject[] oldEnemies = GameObject.FindGameObjectsWithTag("Monster");
                foreach (GameObject oldEnemy in oldEnemies)
                {
                    if (oldEnemy == null || oldEnemy.GetComponent<PlayerController>() == null) Debug.Log("[OnArenaTwoRestart] Invalid oldEnemy");
                    else
                    {
                        // Each old enemy is taken out of don't-destroy-on-load, renamed, untagged
                        // and deactivated first, because Destroy finishes only at the end of the
                        // frame and lookups by tag before then would still find it.
                        oldEnemy.GetComponent<PlayerController>().SetDontDestroyOnLoad(false);
                        oldEnemy.name = "Deleted";
                        oldEnemy.tag = "Untagged";
                        oldEnemy.SetActive(false);
                        GameObject.Destroy(oldEnemy);
                    }
                }
            }
        }
    }

    /// <summary>
    /// Party-screen callback: a null party returns without starting a battle.
    /// </summary>
    protected void enterArenaTwoBattle(Party enterParty)
    {
        if (enterParty == null)
        {
            return;
        }

        StartCoroutine(UtilFunctions.BattleProcess(enterParty));
    }
	
    /// <summary>
    /// Same flow as OnArenaTwoRestart, but opens the party screen for FRIEND_BATTLE with
    /// enterFriendBattle as the callback.
    /// </summary>
    public void OnFriendBattleRestart()
    {
        if (ResultScript.Current.partyPrefab != null)
        {
            Transform parentTransform = transform.parent;

            GameObject cloneParty = GameObject.Instantiate(ResultScript.Current.partyPrefab) as GameObject;
            cloneParty.transform.parent = parentTransform.transform;

            cloneParty.transform.localPosition = ResultScript.Current.partyPrefab.transform.localPosition;
            cloneParty.transform.localScale = ResultScript.Current.partyPrefab.transform.localScale;
            cloneParty.transform.localRotation = ResultScript.Current.partyPrefab.transform.localRotation;
            cloneParty.SetActive(true);

            PartyScript cloneInfo = cloneParty.GetComponent<PartyScript>();

            if (cloneInfo != null)
            {
                UILoadManager.Instance().Open(cloneInfo.gameObject);
                cloneInfo.Initialize(WORLD_TYPE.FRIEND_BATTLE, 1, 1, DUNGEON_DIFFICULTY.EASY, enterFriendBattle);
                cloneInfo.BringToFront();

                GameObject[] oldEnemies = GameObject.FindGameObjectsWithTag("Monster");
                foreach (GameObject oldEnemy in oldEnemies)
                {
                    if (oldEnemy == null || oldEnemy.GetComponent<PlayerController>() == null) Debug.Log("[OnFriendBattleRestart] Invalid oldEnemy");
                    else
                    {
                        oldEnemy.GetComponent<PlayerController>().SetDontDestroyOnLoad(false);
                        oldEnemy.name = "Deleted";
                        oldEnemy.tag = "Untagged";
                        oldEnemy.SetActive(false);
                        GameObject.Destroy(oldEnemy);
                    }
                }
            }
        }
    }

    protected void enterFriendBattle(Party enterParty)
    {
        if (enterParty == null)
        {
            return;
        }

		// Reads the friend info from the result stored by Initialize, so Initialize must have run
		// with a friend-battle result first.
		StartCoroutine(UtilFunctions.BattleProcessForFriendBattle(this, enterParty, resultInfo.friendBattleResult.FriendInfo));
    }

	private ResultPendingInfo		resultInfo;
}
