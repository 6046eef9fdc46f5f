/*
 * Builds and refreshes the exam tower screen for one difficulty. InitializeProcess loads world and
 * tower data through UserDataManager coroutines and fills the top-three ranking slots. It then
 * walks the stage objects to set numbers, open and clear state, friend avatars, level locks and
 * reward icons, and scrolls to the last cleared stage. towerInfo, Act, Difficulty and StageObjects
 * are assigned there and read by the click, friend, ranking, my-info and close handlers, so those
 * handlers rely on initialization having run. LateUpdate keeps the reset countdown current, and
 * the hard-mode reset flow reloads the view after a server reset.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
// CWorldDropData is the global table row type (CWorldDropData.cs).

public class TowerScript : MonoBehaviour
{
	public TowerRankingScript TowerRankingObj;
	public FriendRankInfoSlot[] RankInfoSlots;
	public GameObject		RankInfoEmpty;
	public GameObject		ItemBase;
	public GameObject		PlayerBase;
	public TowerStageFriendInfo	FriendInfo;
	public DUNGEON_DIFFICULTY Difficulty;
	public UILabel			ResetNoticeLabel;
	public GameObject		ResetNoticeObj;
	public int				Act				  = 1;
	public GameObject		CurrentMarkerObj;
	public UserInfoPopup	UserInfoPopupObj;
	public UILabel			TowerNoLabel;
	public TowerMyInfoScript MyInfo;
	public GameObject		TopRankObj;
	public UILabel			DifficultyLabel;


	/// <summary>
	/// Filled by InitializeProcess from the easy or hard tower request; supplies the tower number,
	/// act, reset date and friend clear entries used by every handler.
	/// </summary>
	protected TowerInfo towerInfo;
	/// <summary>
	/// Set only at the end of a successful InitializeProcess and cleared by DoClose or an expired
	/// countdown; gates LateUpdate and the first-hard-entry help check.
	/// </summary>
	protected bool		bInitialized;
	/// <summary>
	/// Unscaled time of the last countdown refresh, used by LateUpdate to throttle updates to about
	/// five per second.
	/// </summary>
	private float		lastTime;

	/// <summary>
	/// Points at either EASY_stageObjects or HARD_stageObjects once InitializeProcess has picked a
	/// difficulty; DoClose iterates whichever array was chosen last.
	/// </summary>
	public GameObject[] StageObjects;

	public GameObject EasyContaniner;
	public GameObject HardContaniner;

	public GameObject[] EASY_stageObjects;
	public GameObject[] HARD_stageObjects;

	public GameObject HardEtcContainer;


	/// <summary>
	/// Only records the difficulty and starts the coroutine. Calling it with no argument resets the
	/// difficulty to EASY.
	/// </summary>
	public void Initialize(DUNGEON_DIFFICULTY diff = DUNGEON_DIFFICULTY.EASY) 
	{
		Difficulty = diff;
		StartCoroutine(InitializeProcess());
	}

	/// <summary>
	/// Order matters here: world info is fetched before tower info, and tower info must arrive
	/// before ranks and stages because towerInfo.no and towerInfo.act feed both. The loading
	/// indicator is destroyed on both the failure path and the success path.
	/// </summary>
	public IEnumerator InitializeProcess() 
	{
		GameObject loading = UtilFunctions.GetLoadingProgress();

		if (DifficultyLabel)
		{
			if (Difficulty == DUNGEON_DIFFICULTY.EASY)
			{
				DifficultyLabel.text = Localization.Get("Text_TowerHard_Easy");
			}
			else if (Difficulty == DUNGEON_DIFFICULTY.HARD)
			{
				DifficultyLabel.text = Localization.Get("Text_TowerHard_Hard");
			}
		}

		// Shows the container for the chosen difficulty. The extra hard-only objects are shown
		// only in HARD.
		if (Difficulty == DUNGEON_DIFFICULTY.EASY)
		{
			EasyContaniner.SetActive(true);
			HardContaniner.SetActive(false);
			HardEtcContainer.SetActive(false);
		}
		else if (Difficulty == DUNGEON_DIFFICULTY.HARD)
		{
			EasyContaniner.SetActive(false);
			HardContaniner.SetActive(true);
			HardEtcContainer.SetActive(true);
		}

		yield return StartCoroutine(UserDataManager.Instance().GetWorldInfo(WORLD_TYPE.EXAM));

		// Set only inside the success callback. If the request coroutine finishes without calling
		// back, the flag stays false and the screen closes.
		bool bSuccessLoadingTowerInfo = false;

		if (Difficulty == DUNGEON_DIFFICULTY.EASY)
		{
			yield return StartCoroutine(UserDataManager.Instance().GetTowerInfo(
				(inTowerInfo) =>
				{
					towerInfo = inTowerInfo;
					bSuccessLoadingTowerInfo = true;
				}
				));
		}
		else if (Difficulty == DUNGEON_DIFFICULTY.HARD)
		{
			yield return StartCoroutine(UserDataManager.Instance().GetTowerHardInfo(
				(inTowerInfo) =>
				{
					towerInfo = inTowerInfo;
					bSuccessLoadingTowerInfo = true;
				}
				));
		}

		// On a failed load, the indicator is removed and OnClose tears the screen down before any
		// stage setup runs.
		if (bSuccessLoadingTowerInfo == false) 
		{
			loading.SendMessage("SetDestroy");
			OnClose();
			yield break;
		}

		if (towerInfo != null) 
		{
			Act = towerInfo.act;
		}

		if (TowerNoLabel)
		{
			TowerNoLabel.text = towerInfo.no.ToString();
		}

		if (ResetNoticeLabel) 
		{
			// Rounds partial days up when hours remain. For example, 2 days 5 hours gives 3, while
			// 2 days 0 hours 40 minutes stays 2.
			TimeSpan termReset = towerInfo.resetDate - UserDataManager.Instance().Now;
			int       remainDay = termReset.Days;
			if (0 < termReset.Hours) {
				++remainDay;
			}
			ResetNoticeLabel.text = string.Format(Localization.Get("Text_Tower_Tip"), remainDay);
			if (ResetNoticeObj) {
				ResetNoticeObj.SetActive(true);
			}
		}

		// Hidden here so it reappears only under the stage found to be current in the loop below.
		if (CurrentMarkerObj) {
			CurrentMarkerObj.SetActive(false);
		}


		TowerRankInfo[] ranks = null;

		if (Difficulty == DUNGEON_DIFFICULTY.EASY)
		{
			// Requests the first page of three rank entries, which matches the top-three slots
			// filled below.
			yield return StartCoroutine(UserDataManager.Instance().GetTowerRank(towerInfo.no, (int)0, 3, UserDataManager.TOWER_RANK_MODE.All, 
				(TowerRankInfo[] inRankInfos, int inTotalPage) =>
				{
					ranks = inRankInfos;
				}
				));
		}
		else if (Difficulty == DUNGEON_DIFFICULTY.HARD)
		{
			yield return StartCoroutine(UserDataManager.Instance().GetTowerHardRank(towerInfo.no, (int)0, 3, UserDataManager.TOWER_RANK_MODE.All, 
				(TowerRankInfo[] inRankInfos, int inTotalPage) =>
				{
					ranks = inRankInfos;
				}
				));
		}

		if (ranks != null) {
			// Orders the returned ranks by ascending rank value so slot 0 shows the best rank.
			System.Array.Sort<TowerRankInfo>(
					ranks, 
					(TowerRankInfo x, TowerRankInfo y) => {
						return x.rank < y.rank ? -1 : 1;
					}
				);
		}

		// Every slot is hidden first and re-enabled only if a rank exists for it. Extra slots
		// beyond the returned count stay hidden.
		for (int i = 0; i < RankInfoSlots.Length; i++)
		{
			FriendRankInfoSlot slot = RankInfoSlots[i];
			slot.gameObject.SetActive(false);

			if (ranks != null && i < ranks.Length) {
				slot.gameObject.SetActive(true);
				slot.Initialize(ranks[i]);
			}
		}

		if (RankInfoEmpty) {
			RankInfoEmpty.SetActive(ranks == null || 0 == ranks.Length);
		}

		// Falls back to level 1 when no user info is loaded, so a stage with any positive level
		// limit counts as locked.
		int   myLevel = UserDataManager.Instance().userinfo != null ? UserDataManager.Instance().userinfo.level : 1;
		// Index of the last cleared stage seen so far. Starting at -1 makes index 0 the active
		// stage when nothing is cleared.
		int   remainStageNumber = -1;
        // Level limit of the previous stage, used so a lock label appears only where the required
        // level changes.
        int   prevLevelLock = 0;

        // topY holds the first stage's local y and markY the y of the last cleared stage. Their
        // difference drives the scroll offset after the loop.
        float topY = 0;
        float markY = 0;
        
        
		if (Difficulty == DUNGEON_DIFFICULTY.EASY)
		{
			StageObjects = EASY_stageObjects;
		}
		else if (Difficulty == DUNGEON_DIFFICULTY.HARD)
		{
			StageObjects = HARD_stageObjects;
		}

		for (int i = 0; i < StageObjects.Length; i++)
		{
			GameObject stageObj = StageObjects[i];
			if (stageObj == null) {
                continue;
			}

            if (i == 0) {
                topY = markY = stageObj.transform.localPosition.y;
            }
			// Stage objects must be named with the stage number before the first underscore, such
			// as "3_..."; int.Parse throws otherwise.
			string[] split = stageObj.name.Split(new char[]{'_'});
			int stageNumber = int.Parse(split[0]);
            // Reward data supplies the level limit, dungeon id and drop ids; stageInfo supplies
            // the player's clear and reward flags, both treated as false when no record exists.
            WorldDungeonRewardData stageData = GameDataTable.Instance().GetStageRewardInfo(WORLD_TYPE.EXAM, Act, stageNumber, Difficulty);
			StageInfo stageInfo = UserDataManager.Instance().GetStageInfo(WORLD_TYPE.EXAM,Act, stageNumber, Difficulty);
			bool bCleared = stageInfo != null && stageInfo.clear;
			bool bReceivedReward = stageInfo != null && stageInfo.received_reward;
			if (bCleared) {
				markY = stageObj.transform.localPosition.y;
			}

			GameObject numberObj = UtilFunctions.FindChild(stageObj, "Number", true);
			if (numberObj != null)
			{
				UILabel label = numberObj.GetComponent<UILabel>();
				if (label)  {
					label.text = string.Format("{0:D2}", stageNumber);
				}
			}

			if (Difficulty == DUNGEON_DIFFICULTY.HARD)
			{
				// Stage 8 in hard mode is the boss stage; its prop sprite depends on the act, and
				// other acts keep the prefab sprite.
				if (stageNumber == 8)
				{
					GameObject Prop = UtilFunctions.FindChild(stageObj, "Prop", true);
					if (Prop != null)
					{
						UISprite uiSprite = Prop.GetComponent<UISprite>();
						if(uiSprite)
						{
							if (Act == 1)
							{
								uiSprite.spriteName = "craft_img_05";
							}
							else if (Act == 2)
							{
								uiSprite.spriteName = "craft_img_04";
							}
						}
					}
				}
			}

			GameObject openAnimationObj = UtilFunctions.FindChild(stageObj, "OpenAnimation", true);
			if (openAnimationObj != null) 
			{
				// Hard stages always show their open animation. In easy mode a stage opens only if
				// it is cleared or is the one right after the last cleared index and the player
				// meets its level limit.
				if (Difficulty == DUNGEON_DIFFICULTY.HARD)
				{
					openAnimationObj.SetActive(true);
				}
				else
				{
	                bool bLevelLock = myLevel < stageData.limited_userlevel;
	                // remainStageNumber is updated at the end of each iteration, so this compares
	                // against earlier indices only. For example, with indices 0 and 1 cleared,
	                // index 2 is active.
	                bool bActive = remainStageNumber + 1 == i;
	                openAnimationObj.SetActive(bCleared || (bActive && false == bLevelLock));
					if (CurrentMarkerObj && bActive && false == bCleared)  {
						// Moves the marker under the active, uncleared stage, keeping its local
						// position so it sits at the same offset on every stage.
						CurrentMarkerObj.transform.SetParent(stageObj.transform, false);
						CurrentMarkerObj.SetActive(true);
					}
				}
			}

			GameObject clearMarkObj = UtilFunctions.FindChild(stageObj, "ClearMark", true);
			if (clearMarkObj != null)
			{
				clearMarkObj.SetActive (bCleared);
			}

			if (towerInfo.friendStageInfos != null && PlayerBase != null)
			{
				GameObject friendBaseObj = UtilFunctions.FindChild(stageObj, "PlayerBase", false);
                // Sorts friend entries by dungeon id ascending, then by clear time newest first.
                // FindIndex then lands on the most recent friend for this stage, and all entries
                // for one dungeon sit next to each other, which the counting loop and
                // OnShowFriendInfo both depend on.
                Array.Sort<FriendStageInfo>(
                        towerInfo.friendStageInfos, 
                        ((FriendStageInfo x, FriendStageInfo y) => {
                            if (x.dungeon_id == y.dungeon_id) {
                                if (x.clearTS == y.clearTS) {
                                    return 0;
                                }
                                return x.clearTS > y.clearTS ? -1 : 1;
                            }
                            return x.dungeon_id < y.dungeon_id ? -1 : 1;
                        }
                     ));

                int friendStageInfo = Array.FindIndex<FriendStageInfo>(
                        towerInfo.friendStageInfos, 
                        ((FriendStageInfo x) => {
                            return x.dungeon_id == stageData.id;
                            })
                     );
				if (friendStageInfo != -1)
				{
					// Reuses an existing PlayerBase child when present so repeated initialization
					// does not stack clones.
					GameObject newFriendBase = friendBaseObj ? friendBaseObj : UtilFunctions.MakeClone(PlayerBase);
					newFriendBase.transform.SetParent(stageObj.transform, false);
					newFriendBase.name = "PlayerBase";
					newFriendBase.SetActive (true);
					
					FriendStageInfoSlot slot = newFriendBase.GetComponent<FriendStageInfoSlot>();
					if (slot != null) {
						slot.Initialize(towerInfo.friendStageInfos[friendStageInfo]);
					}

                    // Counts the contiguous run of entries for this dungeon starting at the first
                    // match. Three friends give 3, and the label then shows "+2" for the others
                    // beyond the one displayed.
                    int clearedCount = 0;
                    for (int j = friendStageInfo; j < towerInfo.friendStageInfos.Length; j++) {
                        if (towerInfo.friendStageInfos[j].dungeon_id != stageData.id) {
                            break; 
                        }
                        ++clearedCount;
                    }

					UILabel showLabel = null;
					if (UtilFunctions.GetChildComponentByName<UILabel>(newFriendBase, "MemberCount", out showLabel))
                    {
                        if (clearedCount == 1) {
                            showLabel.gameObject.SetActive(false);
                        } else {
                            showLabel.text = string.Format("+{0}", clearedCount-1);
                        }
                    }
				}
				else if (friendBaseObj)
				{
					friendBaseObj.SetActive(false);
					Destroy(friendBaseObj);
				}
			}

			GameObject levelLockObj = UtilFunctions.FindChild(stageObj, "LevelLock", true);
			if (levelLockObj != null)
			{
				// Shows the lock only when the stage has a positive limit that differs from the
				// previous stage's. For example, limits 0, 10, 10, 20 show labels on the second
				// and fourth stages only. Hard mode always hides the lock object but still fills
				// its text.
				bool bActivate = 0 < stageData.limited_userlevel && prevLevelLock != stageData.limited_userlevel;
				if (Difficulty == DUNGEON_DIFFICULTY.EASY)
				{
					levelLockObj.SetActive (bActivate);
				}
				else if (Difficulty == DUNGEON_DIFFICULTY.HARD)
				{
					levelLockObj.SetActive(false);
				}

				if (bActivate) 
				{
					UILabel levelText = levelLockObj.GetComponent<UILabel>();
					if (levelText)
					{
						string format = Localization.Get("Text_ExamTower_LevelLock");
						format = "Lv.{0}";
						levelText.text = string.Format(format, stageData.limited_userlevel);
					}
				}
			}

			// The reward display is built only once per stage object. Later initializations find
			// the existing ItemBase child and skip this whole block, so alpha, icons and
			// visibility are not refreshed.
			GameObject itemBase = UtilFunctions.FindChild(stageObj, "ItemBase", false);

			if (this.ItemBase != null && itemBase == null)
            {
				GameObject newItemBase = UtilFunctions.MakeClone(this.ItemBase, false);
				
				newItemBase.transform.SetParent(stageObj.transform, false);
				newItemBase.name = "ItemBase";

				GameObject slotBase = UtilFunctions.FindChild(newItemBase, "SlotBase", true);
				GameObject slotGrid = UtilFunctions.FindChild(newItemBase, "Grid", true);
				
				// The template slot itself is used for the first reward; later rewards get clones
				// once slot has been set back to null.
				GameObject slot = slotBase;
				
				// The hard boss stage shows a single package box instead of drop-table rewards.
				if (Difficulty == DUNGEON_DIFFICULTY.HARD && stageNumber == 8)
				{
					for(int j = 0 ; j < 3 ; ++j)
					{
						GameObject item = UtilFunctions.FindChild(newItemBase, "ImageAnimation_" + (j + 1) , false);
						if(item)
							item.SetActive(false);
					}
					
					// The int overload of Random.Range excludes the upper bound, so this picks
					// ImageAnimation_1 or ImageAnimation_2. The animation is shown only while the
					// stage is uncleared.
					GameObject itemGO = UtilFunctions.FindChild(newItemBase, "ImageAnimation_" + UnityEngine.Random.Range(1, 3), true);
					if(itemGO)
						itemGO.SetActive(!bCleared);
					
					UILabel 	numberLabel = null;
					UISprite 	boxSprite = null;
					
					UtilFunctions.GetChildComponentByName<UILabel>(slot, "CountLabel", out numberLabel, true);
					UtilFunctions.GetChildComponentByName<UISprite>(slot, "Image", out boxSprite, true);
					
					boxSprite.spriteName = "PACKAGE00";
					numberLabel.gameObject.SetActive(false);
					
					// Integer math keeps the ratio to two truncated decimals. For example, a
					// 100x60 atlas sprite gives 10000/60 = 166, which becomes 1.66. The height is
					// then derived from the current width.
					float aspectratio = boxSprite.GetAtlasSprite().width * 100 / boxSprite.GetAtlasSprite().height / 100.0f;
					boxSprite.height = (int)(boxSprite.width / aspectratio);
					
					// Portrait icons 64 or taller are capped at a height of 64, and the width is
					// recomputed from the ratio.
					if(boxSprite.width < boxSprite.height && 64 <= boxSprite.height)
					{
						boxSprite.height = 64;
						boxSprite.width = (int)(boxSprite.height * aspectratio);
					}
					
					slot.SetActive(true);
					slot = null;
				}
				else
				{
		            // Up to five drop ids per stage; an id of 0 means an empty entry and is
		            // skipped.
		            int[] dropArray = {
							stageData.drop_item01 , stageData.drop_item02, 
							stageData.drop_item03 , stageData.drop_item04,
						    stageData.drop_item05
					};

		            foreach (int dropId in dropArray)
		            {
						if (dropId == 0)
		                    continue;

						List<CWorldDropData> list = GameDataTable.Instance().GetDropList(dropId);

			            // Only the first row of each drop list is shown, because the loop breaks
			            // after filling one slot. Each nonzero drop id therefore produces at most
			            // one icon.
			            foreach (CWorldDropData worldDrop in list)
			            {
							if (slot == null) {
								slot = UtilFunctions.MakeClone(slotBase);
							}

							for(int j = 0 ; j < 3 ; ++j)
							{
								GameObject item = UtilFunctions.FindChild(newItemBase, "ImageAnimation_" + (j + 1) , false);
								if(item)
									item.SetActive(false);
							}
							
							GameObject itemGO = UtilFunctions.FindChild(newItemBase, "ImageAnimation_" + UnityEngine.Random.Range(1, 3), true);
							if(itemGO)
								itemGO.SetActive(!bCleared);

							UILabel 	numberLabel = null;
							UISprite 	itemSprite = null;
							
							UtilFunctions.GetChildComponentByName<UILabel>(slot, "CountLabel", out numberLabel, true);
							UtilFunctions.GetChildComponentByName<UISprite>(slot, "Image", out itemSprite, true);

							// A slot missing either child is left as it is and the next row is
							// tried. slot is not cleared, so that same slot is retried with the
							// next row.
							if (numberLabel == null || itemSprite == null)
								continue;

							numberLabel.gameObject.SetActive(true);

							switch (worldDrop.RewardType01) 
							{
							case CSDataLibrary.REWARD_TYPE.CASH:
								numberLabel.text = worldDrop.RewardMaxValue.ToString();
								itemSprite.spriteName = "CRYSTAL00";
								break;

							case CSDataLibrary.REWARD_TYPE.KEY:
								numberLabel.text = worldDrop.RewardMaxValue.ToString();
								itemSprite.spriteName = "KEY00";
								break;

							// No sprite is set for normal scrolls, so the slot keeps whatever
							// sprite the template or clone already has.
							case CSDataLibrary.REWARD_TYPE.NORMAL_SCROLL:
								numberLabel.text = worldDrop.RewardMaxValue.ToString();
								break;

							case CSDataLibrary.REWARD_TYPE.RARE_SCROLL:
								numberLabel.text = worldDrop.RewardMaxValue.ToString();
								itemSprite.spriteName = "RARESCROLL00";
								break;

							case CSDataLibrary.REWARD_TYPE.HERO:
								numberLabel.gameObject.SetActive(false);
								// RewardType02 must hold an integer string here or int.Parse
								// throws; unmatched values leave the sprite unchanged.
								int chic = int.Parse(worldDrop.RewardType02);
								if (chic == 801500)
								{
									itemSprite.spriteName = "SKILLCHIC";
								}
								else if (chic == 80500)
								{
									itemSprite.spriteName = "NARSEER01";
								}
								else if (chic == 815500)
								{
									itemSprite.spriteName = "TRANSCHIC";
								}
								break;

							case CSDataLibrary.REWARD_TYPE.GOLD:
								numberLabel.text = worldDrop.RewardMaxValue.ToString();
								itemSprite.spriteName = "GOLD00";
								break;

							case CSDataLibrary.REWARD_TYPE.SOUL_COIN:
								numberLabel.text = worldDrop.RewardMaxValue.ToString();
								itemSprite.spriteName = "SOULCOIN00";
								break;

							case CSDataLibrary.REWARD_TYPE.ITEM:
								numberLabel.gameObject.SetActive(false);
								itemSprite.spriteName = "ITEM00";
								break;

							case CSDataLibrary.REWARD_TYPE.GEM_RAINBOW:
								numberLabel.text = worldDrop.RewardMaxValue.ToString();
								itemSprite.spriteName = "GEM_RAINBOW";
								break;

							case CSDataLibrary.REWARD_TYPE.GRINDER:
								numberLabel.gameObject.SetActive(false);
								itemSprite.spriteName = "GRINDER00";
								break;
							default:
								break;

							}

							float aspectratio = itemSprite.GetAtlasSprite().width * 100 / itemSprite.GetAtlasSprite().height / 100.0f;
							itemSprite.height = (int)(itemSprite.width / aspectratio);

							if (itemSprite.width < itemSprite.height && 64 <= itemSprite.height) 
							{
								itemSprite.height = 64;
								itemSprite.width = (int)(itemSprite.height * aspectratio);
							}

							slot.SetActive(true);
							slot = null;
							
							break;
			            }
					}
				}

				// Repositions the grid after all slots are created so cloned slots are laid out.
				if (slotGrid) {
					UIGrid grid = slotGrid.GetComponent<UIGrid>();
					if (grid) {
						grid.Reposition();
					}
				}

				UIWidget widget = newItemBase.GetComponent<UIWidget>();
				if (widget) {
					// Cleared stages dim their rewards to 35% opacity.
					widget.alpha = bCleared ? 0.35f : 1;
				}
				
				newItemBase.SetActive(true);

                // In hard mode, rewards already received are hidden entirely.
                if (bReceivedReward && Difficulty == DUNGEON_DIFFICULTY.HARD)
					newItemBase.SetActive(false);
			}
			
			if (bCleared) {
				remainStageNumber = i;
			}

            prevLevelLock = stageData.limited_userlevel;
		}

        UIDragScrollView scrollComp = GetComponent<UIDragScrollView>();
        if (scrollComp)
        {
            UIScrollView scrollView = scrollComp.scrollView;
            if (scrollView)
            {
                // Scrolls far past the top and clamps, so the view starts at its top edge. The
                // view then moves by the distance from the first stage to the last cleared one and
                // is clamped again.
                scrollView.MoveRelative(new Vector3(0, 100000, 0));
                scrollView.RestrictWithinBounds(true);
                scrollView.MoveRelative(new Vector3(0, topY-markY, 0));
                scrollView.RestrictWithinBounds(true);
            }
        }

		loading.SendMessage("SetDestroy");

		// Only on a fresh hard-mode initialization: the help popup appears once per device,
		// tracked by a stored flag.
		if (false == bInitialized && Difficulty == DUNGEON_DIFFICULTY.HARD)
		{
			if (PlayerPrefsScript.GetInt ("THEFIRST_TOWER_HARD_ENTER", 0) == 0) {
				PlayerPrefsScript.SetInt ("THEFIRST_TOWER_HARD_ENTER", 1);
				OnHardTowerHelp();
			}
		}

		OnShowMyInfo();

		bInitialized = true;
	}
	
	/// <summary>
	/// The boss stage always goes to the entry flow, which checks its open date. Other stages enter
	/// only when their open animation is active; otherwise a tooltip explains whether the level
	/// limit or progress blocks them.
	/// </summary>
	public void OnStageClick(GameObject stageObj) 
	{
        string[] split = stageObj.name.Split(new char[]{'_'});
        int stageNum = int.Parse(split[0]);
        GameObject open = UtilFunctions.FindChild(stageObj, "OpenAnimation", true);
		if (open != null) 
		{
			if (IsHardTowerBossStage(stageNum, Difficulty))
			{
				StartCoroutine(ProcessEnterDungeon(stageNum));
			}
            else if (open.activeSelf) 
			{
				StartCoroutine(ProcessEnterDungeon(stageNum));
            } 
			else
			{
				WorldDungeonRewardData stageData = GameDataTable.Instance().GetStageRewardInfo(WORLD_TYPE.EXAM, Act, stageNum, Difficulty);
		        int   level = UserDataManager.Instance().userinfo != null ? UserDataManager.Instance().userinfo.level : 1;
                if (level < stageData.limited_userlevel) 
				{
					UtilFunctions.CreateTooltipBox(
								stageObj.transform.position, 
								string.Format(Localization.Get("Text_Tower_LevelLock"), stageData.limited_userlevel)
								);
                }
				else
				{
	                UtilFunctions.CreateTooltipBox(
								stageObj.transform.position, 
								Localization.Get("Text_Tower_Not_Opened")
								);
            	}
        	}
		}
	}

	/// <summary>
	/// Runs the checks before a battle. A boss stage must have a record whose open date has passed.
	/// A stage already cleared needs confirmation. The battle info then opens on the WorldMapScript
	/// found on the UI root, passing the tower's used characters.
	/// </summary>
	private IEnumerator ProcessEnterDungeon(int stageNum)
	{
		StageInfo stageInfo = UserDataManager.Instance().GetStageInfo(WORLD_TYPE.EXAM, Act,stageNum, Difficulty);
		
		// 히든 스테이지라면
		if (IsHardTowerBossStage(stageNum, Difficulty))
		{
			if (stageInfo == null || stageInfo.openDate > UserDataManager.Instance().Now)
			{
				yield return MessageBox.ShowOk("Text_NotYet", (res) => {}, "Text_OK", 10000 );

				yield break;
			}
		}
		else if (stageInfo != null && stageInfo.clear) {
			bool bCancel = false;
			// The callback argument is stored as a cancel flag, so a true result aborts entry.
			yield return MessageBox.ShowYesNo("Text_TowerOfExam_Clear", (res) => { bCancel = res; }, "Text_OK", "Text_Cancel", false);
			if (bCancel) {
				yield break;
			}
		}

        WorldDungeonRewardData dungeonData = GameDataTable.Instance().GetStageRewardInfo(WORLD_TYPE.EXAM, Act, stageNum, Difficulty);
		GameObject root = UtilFunctions.GetUIRoot ();
		if (root != null) {
			WorldMapScript worldScript = root.GetComponent<WorldMapScript>();
			if (worldScript != null) {
				worldScript.OpenBattleInfo(dungeonData.world, dungeonData.act, dungeonData.stage, dungeonData.difficulty, null, towerInfo.Used_Char_Infos);
				yield break;
			}
		}

		yield return MessageBox.ShowOk("Not found world!", (res) => {}, "Text_OK", 10000 );
		yield break;
	}
	
	/// <summary>
	/// True only for stage 8 in hard mode.
	/// </summary>
	protected bool IsHardTowerBossStage(int StageNum, DUNGEON_DIFFICULTY diff)
	{
		if (diff == DUNGEON_DIFFICULTY.HARD)
		{
			if (StageNum == 8)
			{
				return true;
			}
		}
		
		return false;
	}

    public void OnShowFriendInfo(FriendStageInfoSlot slot) 
    {
        // 이 스테이지 번호에 해당하는 정보를 모아 파라미터로 넘겨준다.

        if (FriendInfo)
        {
	        // Relies on the friend list still being in the order set during initialization. It
	        // collects this friend's entry and the rest of the run for the same dungeon, which are
	        // older clears.
	        int infoIndex = Array.FindIndex<FriendStageInfo>(
				towerInfo.friendStageInfos, 
				((FriendStageInfo x) => {
					return x.friendInfo.kId == slot.friendInfo.kId && x.dungeon_id == slot.Info.dungeon_id;
					}
				));
			FriendInfo.gameObject.SetActive(true);
			if (infoIndex != -1) {
				int lastIndex;
				for (lastIndex = infoIndex; lastIndex < towerInfo.friendStageInfos.Length; ++lastIndex) {
					if (towerInfo.friendStageInfos[lastIndex].dungeon_id != slot.Info.dungeon_id) {
						break;
					}
				}

				int len = lastIndex - infoIndex;
				FriendStageInfo[] infos = new FriendStageInfo[len];

				Array.Copy(towerInfo.friendStageInfos, infoIndex, infos, 0, len);
				FriendInfo.Initialize(infos);
			}
        }
    }



	/// <summary>
	/// Toggles the ranking panel, initializing it for the current tower number and difficulty each
	/// time it is shown.
	/// </summary>
	public void ShowTowerRanking() 
	{
		if (TowerRankingObj) 
		{
			if (TowerRankingObj.gameObject.activeSelf) {
				TowerRankingObj.gameObject.SetActive(false);
			} else {
				TowerRankingObj.gameObject.SetActive(true);
				TowerRankingObj.Initialize(towerInfo.no, Difficulty);
			}
		}
	}

	/// <summary>
	/// Resets local state first, then asks the world map on the UI root to close the tower view.
	/// </summary>
	public void OnClose() 
	{
		DoClose();

		GameObject root = UtilFunctions.GetUIRoot();
		if (root != null) 
		{
			WorldMapScript world = root.GetComponent<WorldMapScript>();
			if (world != null)
			{
				world.CloseTowerOfExam();
			}
		}
	}

    /// <summary>
    /// Hides friend avatars on each stage of the current array without destroying them, so the next
    /// initialization can reuse them.
    /// </summary>
    public void DoClose() 
    {
		bInitialized = false;
		
        for (int i=0; i<StageObjects.Length; i++) 
        {
            GameObject stageObj = StageObjects[i];
            if (stageObj) {
                GameObject playerObj = UtilFunctions.FindChild(stageObj, "PlayerBase", false);
                if (playerObj) {
                    playerObj.SetActive(false);
                }
            }
        }

	    if (FriendInfo)
	    {
		    FriendInfo.gameObject.SetActive(false);
	    }
	}

	/// <summary>
	/// The guild name comes from the rank record's friend info and falls back to null when there is
	/// no guild.
	/// </summary>
	public void OnRankUserInfo(FriendRankInfoSlot info)
	{
		if (UserInfoPopupObj) 
		{
			UserInfoPopupObj.Initialize(
					info.friendInfo.name, 
					info.friendInfo.leaderInfo.FACE, 
					info.friendInfo.level, 
					info.friendInfo.nfguid,
					info.towerRankInfo.friendInfo.guildInfo != null ? info.towerRankInfo.friendInfo.guildInfo.name : null
					);
		}
	}

	public void OnStageUserInfo(FriendStageInfoSlot info)
	{
		if (UserInfoPopupObj) 
		{
			UserInfoPopupObj.Initialize(
					info.friendInfo.name, 
					info.friendInfo.leaderInfo.FACE, 
					info.friendInfo.level, 
					info.friendInfo.nfguid,
					info.Info.friendInfo.guildInfo != null ? info.Info.friendInfo.guildInfo.name : null
					);
		}
	}
	
	public void OnShowMyInfo()
	{
		if (MyInfo) 
		{
			MyInfo.gameObject.SetActive(true);
			MyInfo.Initialize(towerInfo.no, Difficulty);
		}
	}
	
	public void OnShowTopRank()
	{
		if (TopRankObj) 
		{
			TopRankObj.SetActive(true);
		}
	}
	
	/// <summary>
	/// Shows the top rank panel if my info is currently visible; otherwise shows my info.
	/// </summary>
	public void ToggleMyInfo()
	{
		if (MyInfo && MyInfo.gameObject.activeSelf)
		{
			OnShowTopRank();
		}
		else
		{
			OnShowMyInfo();
		}
	}

	public void LateUpdate() 
	{
		// Does nothing until initialization has completed and a reset label exists.
		if (towerInfo == null || ResetNoticeLabel == null || !bInitialized) 
		{
			return;
		}

		if (0.2f < Time.unscaledTime - lastTime) {
			TimeSpan termReset = towerInfo.resetDate - UserDataManager.Instance().Now;
			int      remainDay = termReset.Days;
			// Only in the final day does the label switch to the largest nonzero unit: hours, then
			// minutes, then seconds. For example, 0 days 0 hours 12 minutes shows the minutes
			// text.
			if (remainDay == 0) {
				string text = null;
				if (0 < termReset.Hours) {
					text = string.Format(Localization.Get("Text_Tower_Tip_Hours"), termReset.Hours);
				} else if (0 < termReset.Minutes) {
					text = string.Format(Localization.Get("Text_Tower_Tip_Minutes"), termReset.Minutes);
				} else if (0 < termReset.Seconds) {
					text = string.Format(Localization.Get("Text_Tower_Tip_Seconds"), termReset.Seconds);
				}

				if (string.IsNullOrEmpty(text) == false) {
					ResetNoticeLabel.text = text;
				}

				// Once the reset time passes, the flag is cleared and Initialize runs with its
				// default, so the screen reloads in EASY even if it was showing HARD.
				if (termReset.TotalSeconds <= 0) {
					bInitialized = false;
					Initialize();
				}
			}
			lastTime = Time.unscaledTime;
		}
	}

	public void OnHardTowerReset()
	{
		if (Difficulty == DUNGEON_DIFFICULTY.HARD)
		{
			StartCoroutine(HardTowerResetProcess());
		}
	}

	/// <summary>
	/// Asks for confirmation and requires at least 100 cash. It then runs the server reset and
	/// reloads the screen with the current difficulty once the success message has been shown.
	/// </summary>
	protected IEnumerator HardTowerResetProcess()
	{
		bool bOk = false;
		// The callback argument is negated, matching the confirmation in ProcessEnterDungeon where
		// the same argument means cancel.
		yield return MessageBox.ShowYesNo("Text_TowerHard_Reset00", (bool ok) => { bOk = !ok; }, 
					"Text_OK", "Text_Cancel", false);
		if (!bOk)
		{
			yield break;
		}

		if (UserDataManager.Instance().userinfo.cash < 100)
		{
			yield return MessageBox.ShowOk("Text_TowerHard_Reset01", (bool ok) => { bOk = !ok; }, "Text_OK", 10000);
			yield break;
		}

		yield return StartCoroutine(
				UserDataManager.Instance().GetHardTowerReset((bool ok) => { bOk = ok; })
				);
		if (!bOk)
		{
			yield break;
		}

		yield return MessageBox.ShowOk("Text_TowerHard_Reset02", (bool ok) => { bOk = !ok; }, "Text_OK", 10000);

		// Started rather than awaited, so this coroutine ends while the reload continues;
		// bInitialized stays true, so the first-entry help check is skipped.
		StartCoroutine(InitializeProcess());

		yield return null;
	}

	public void OnHardTowerHelp()
	{
		HelpScript.HelpInfo helpInfo = new HelpScript.HelpInfo();
		helpInfo.HelpType = HelpScript.HELP_TYPE.EXAM_HARD;
		helpInfo.ToggleActiveNumber = 0x01;

		GameObject helpINClone = UtilFunctions.CreateHelp(helpInfo);
		if(null != helpINClone)
		{
			HelpScript helpScirpt = helpINClone.GetComponent<HelpScript>();	
			if( null != helpScirpt )
			{	
				UILoadManager.Instance().Open(helpScirpt.gameObject);
				helpScirpt.Initialize(helpInfo.ToggleActiveNumber);
			}
		}
	}

    /// <summary>
    /// Static helper for callers outside this screen. The level lock is reported only when user
    /// info exists, unlike InitializeProcess, which assumes level 1 when it is missing. bClear is
    /// false when no stage record exists.
    /// </summary>
    public static void IsCheck(int _stage, WORLD_TYPE world, int act, int stage, DUNGEON_DIFFICULTY difficult, int lockLv, out Boolean bLockLevel, out Boolean bClear) 
    {
		if (UserDataManager.Instance().userinfo != null && UserDataManager.Instance().userinfo.level < lockLv) 
		{
            bLockLevel = true;
        }
		else
		{
            bLockLevel = false;
        }

		StageInfo dungeonInfo = UserDataManager.Instance().GetStageInfo(world, act, stage, difficult);
        bClear = dungeonInfo != null && dungeonInfo.clear;
    }
}
