/*
 * Builds the culvert tower's stage list and drives entering and resetting it. InitializeProcess
 * fetches culvert and world info, then walks StageObjects in order. For each stage it reads the
 * stage number from the object's name, looks up its reward data and clear state, and sets the
 * open, clear and level-lock visuals, the current-stage marker and a rebuilt reward panel. It then
 * scrolls to the last cleared stage. DungeonActIndx and lastClearStage hold the act shown and the
 * progress found so far; ChangeDungeonIndx and the reset flow change them and rerun
 * InitializeProcess. OnStageClick uses the open-animation state set here to choose between
 * entering a stage and showing a tooltip.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class TowerOfExamCulvertScript : MonoBehaviour
{
	/// <summary>
	/// Stage roots in display order. The text before the first '_' in each name must parse as an
	/// int stage number, or int.Parse throws; for example "03_Door" gives 3. Null entries are
	/// skipped.
	/// </summary>
	public GameObject[] StageObjects;
	public UILabel RemainDaysLabel;
	public GameObject CurrentMarkerObj;
	public GameObject ItemBase;
	public GameObject ResetTowerBtn;
	public GameObject ChangeDungeonIndxBtn;
	/// <summary>
	/// Act index passed to every stage lookup. It is set from openWeek + 1 unless the user picked
	/// an act, and ChangeDungeonIndx cycles it from 1 to 5.
	/// </summary>
	protected int DungeonActIndx = 0;

	public UISprite[] BuffIcons;
	public UILabel BuffIntroLabel;

	protected CulvertInfo culvertInfo;
	/// <summary>
	/// Array index of the last cleared stage seen, or -1 when none; the stage at lastClearStage + 1
	/// counts as current. InitializeProcess updates it while walking the stages. ChangeDungeonIndx
	/// and a successful reset set it back to -1 before reloading.
	/// </summary>
	protected int lastClearStage = -1;
	public DUNGEON_DIFFICULTY Difficulty;

	/// <summary>
	/// Set once the user changes act, so later reloads keep the chosen act instead of recomputing
	/// it from openWeek.
	/// </summary>
	protected bool IsChangeDungeonIndx;
	/// <summary>
	/// Re-entry guard for the reset flow: it is false while ProcessReset runs and is restored on
	/// each of its exit paths.
	/// </summary>
	protected bool bResetInit = true;

	public void Initialize()
	{
        // Both buttons stay hidden while data loads; afterwards InitializeProcess shows the reset
        // button only when culvertInfo.IsReset is true.
        ChangeDungeonIndxBtn.SetActive(false);
        ResetTowerBtn.SetActive(false);
		StartCoroutine(InitializeProcess());
	}

	public IEnumerator InitializeProcess()
	{
		GameObject loading = UtilFunctions.GetLoadingProgress(0);
		// Stays false if GetCulvertInfo never calls back, which is treated as failure: the loading
		// indicator is removed and the view returns to the lobby.
		bool bRecvedTowerInfo = false;
		yield return StartCoroutine(UserDataManager.Instance().GetCulvertInfo(delegate(CulvertInfo inTowerInfo) {
			culvertInfo = inTowerInfo;
			bRecvedTowerInfo = true;
		}));
		if (!bRecvedTowerInfo) {
			loading.SendMessage("SetDestroy");
			ToLobby();
			yield break;
		}
		yield return StartCoroutine(UserDataManager.Instance().GetWorldInfo(WORLD_TYPE.CULVERT));

		if(ChangeDungeonIndxBtn)
        {
            ChangeDungeonIndxBtn.SetActive(false);
        }
		if(RemainDaysLabel != null)
		{
			// Uses the TimeSpan components, not totals: 2 days 5 hours 40 minutes left shows 2 and
			// 5.
			System.TimeSpan diff = culvertInfo.resetDate - UserDataManager.Instance().Now;
			int remainDays = diff.Days;
			int remainHours = diff.Hours;
			RemainDaysLabel.text = string.Format(Localization.Get("Text_Culvert_RemainTime"),remainDays,remainHours);

            if(RemainDaysLabel)
            {
                RemainDaysLabel.gameObject.SetActive(true);
            }
		}
        if (ResetTowerBtn)
        {
            ResetTowerBtn.SetActive(culvertInfo.IsReset);
        }

        if (CurrentMarkerObj)
        {
            CurrentMarkerObj.SetActive(false);
        }

		// Falls back to level 1 when no user info is loaded.
		int userLevel = UserDataManager.Instance().userinfo != null ? UserDataManager.Instance().userinfo.level : 1;
		// Level limit of the previous processed stage, so a run of stages sharing one limit shows
		// the lock label only on its first stage.
		int lastLevelLimited = 0;

		if (!IsChangeDungeonIndx)
			DungeonActIndx = culvertInfo.openWeek + 1;

		if (BuffIntroLabel)
			BuffIntroLabel.text = Localization.Get(string.Format("Text_EnterProp_{0}", DungeonActIndx));

		// Local y of the first stage and of the last cleared stage; their difference becomes the
		// scroll offset applied after the loop.
		float yFirst = 0.0f;
		float yCurrent = 0.0f;
		for (int i = 0; i < StageObjects.Length; i++)
		{
			GameObject stageObj = StageObjects[i];
			if (stageObj == null)
			{
				continue;
			}

			if(i == 0)
			{
				yFirst = yCurrent = stageObj.transform.localPosition.y;
			}

			string[] parsed = stageObj.name.Split('_');
			int stageNum = int.Parse(parsed[0]);
			WorldDungeonRewardData stageRewardInfo = GameDataTable.Instance().GetStageRewardInfo(WORLD_TYPE.CULVERT, DungeonActIndx, stageNum, Difficulty);
			StageInfo stageInfo = UserDataManager.Instance().GetStageInfo(WORLD_TYPE.CULVERT,DungeonActIndx,stageNum,Difficulty);
			bool bCleared = stageInfo != null && stageInfo.clear;

			if(bCleared)
			{
				yCurrent = stageObj.transform.localPosition.y;
			}

			GameObject stageNumObj = UtilFunctions.FindChild(stageObj, "Number");
			if (stageNumObj != null)
			{
				UILabel StageNumLabel = stageNumObj.GetComponent<UILabel>();
				if (StageNumLabel)
				{
					StageNumLabel.text = string.Format("{0:D2}", stageNum);
				}
			}
			GameObject openAnimObj = UtilFunctions.FindChild(stageObj, "OpenAnimation");
			if (openAnimObj != null)
			{
				// A stage opens if it is cleared, or if it directly follows the last cleared one
				// and the user's level meets its limit. With stages 0 and 1 cleared, index 2 opens
				// when the level suffices.
				bool bLevelLock = userLevel < stageRewardInfo.limited_userlevel;
				bool currentStage = (lastClearStage + 1 == i);
				openAnimObj.SetActive(bCleared||(currentStage && !bLevelLock));

				// The marker was hidden above, so it stays hidden when no uncleared stage is
				// current.
				if (CurrentMarkerObj && currentStage && !bCleared)
				{
					CurrentMarkerObj.transform.SetParent(stageObj.transform, false);
					CurrentMarkerObj.SetActive(true);
				}
			}

			GameObject clearMarkObj = UtilFunctions.FindChild(stageObj, "ClearMark");
			if (clearMarkObj != null)
			{
				clearMarkObj.SetActive(bCleared);
			}

			GameObject levelLockObj = UtilFunctions.FindChild(stageObj, "LevelLock");
			if (levelLockObj != null)
			{
				// Unlike the open check, this only decides whether to display the limit: limits 0,
				// 10, 10, 20 show labels on the second and fourth stages.
				bool bLevelLock = 0 < stageRewardInfo.limited_userlevel && lastLevelLimited != stageRewardInfo.limited_userlevel;
				levelLockObj.SetActive(bLevelLock);

				if (bLevelLock)
				{
					UILabel levelLockLabel = levelLockObj.GetComponent<UILabel>();
					if (levelLockLabel)
					{
						string levelLockLoc = Localization.Get("Text_ExamTower_LevelLock");
						levelLockLoc = "Lv.{0}";
						levelLockLabel.text = string.Format(levelLockLoc,stageRewardInfo.limited_userlevel);
					}
				}
			}

			// Removes the panel left by a previous run. Destroy takes effect at the end of the
			// frame, so the panel is deactivated first to hide it at once.
			GameObject oldItemBase = UtilFunctions.FindChild(stageObj, "ItemBase",false);
			if(oldItemBase)
			{
				oldItemBase.gameObject.SetActive(false);
				Destroy(oldItemBase);
			}

			if (ItemBase != null)
			{
				GameObject itemObj = UtilFunctions.MakeClone(ItemBase);
				itemObj.transform.SetParent(stageObj.transform, false);
				itemObj.name = "ItemBase";

				GameObject slotBase = UtilFunctions.FindChild(itemObj, "SlotBase");
				GameObject grid = UtilFunctions.FindChild(itemObj, "Grid");

				int[] lootIds = {
					stageRewardInfo.drop_item01,
					stageRewardInfo.drop_item02,
					stageRewardInfo.drop_item03,
					stageRewardInfo.drop_item04,
					stageRewardInfo.drop_item05
				};

				// The template slot itself takes the first reward. Each later reward gets a clone,
				// because itemSlot is set to null after use.
				GameObject itemSlot = slotBase;
				foreach (int loot_id in lootIds)
				{
					// A zero id means there is no drop in that position.
					if (loot_id == 0)
						continue;

					List<CWorldDropData> dropList = GameDataTable.Instance().GetDropList(loot_id);
					// Per loot id, only the first drop entry with a usable slot is shown: the
					// break at the end leaves this inner loop once a slot is filled.
					foreach (CWorldDropData drop in dropList)
					{
						if (itemSlot == null)
						{
							itemSlot = UtilFunctions.MakeClone(slotBase);
						}

						// Resets all three animation children before one is chosen below; on
						// cleared stages the chosen one stays hidden too.
						for (int iAnim = 0; iAnim < 3; iAnim++ )
						{
							GameObject go = UtilFunctions.FindChild(itemObj, "ImageAnimation_" + (iAnim + 1), false);
							if ( go )
							{
								go.SetActive( false );
							}
						}
						// Picks ImageAnimation_1 or ImageAnimation_2, since the int overload of
						// Random.Range excludes its upper bound.
						GameObject imageAnimation = UtilFunctions.FindChild(itemObj, "ImageAnimation_" + UnityEngine.Random.Range(1, 3));
						if(imageAnimation)
							imageAnimation.SetActive(!bCleared);

						UILabel itemCountLabel = null;
						UISprite image = null;

						UtilFunctions.GetChildComponentByName<UILabel>(itemSlot, "CountLabel",out itemCountLabel);
						UtilFunctions.GetChildComponentByName<UISprite>( itemSlot, "Image", out image );

						// A slot missing its label or image is skipped without clearing itemSlot,
						// so the same slot is tried with the next drop entry.
						if (itemCountLabel == null || image == null)
						{
							continue;
						}

						itemCountLabel.gameObject.SetActive(true);

						// The count shows RewardMaxValue. Hero, item and grinder rewards hide the
						// count, normal scrolls keep the template's sprite, and unlisted types
						// keep both template values.
						switch (drop.RewardType01) {
						case CSDataLibrary.REWARD_TYPE.CASH:
							itemCountLabel.text = drop.RewardMaxValue.ToString();
							image.spriteName = "lobby_img3_crystal";
							break;
						case CSDataLibrary.REWARD_TYPE.KEY:
							itemCountLabel.text = drop.RewardMaxValue.ToString();
							image.spriteName = "lobby_img3_key";
							break;

						case CSDataLibrary.REWARD_TYPE.NORMAL_SCROLL:
							itemCountLabel.text = drop.RewardMaxValue.ToString();
							break;

						case CSDataLibrary.REWARD_TYPE.RARE_SCROLL:
							itemCountLabel.text = drop.RewardMaxValue.ToString();
							image.spriteName = "attendance_item07";
							break;

						case CSDataLibrary.REWARD_TYPE.HERO:
							itemCountLabel.gameObject.SetActive( false );
							image.spriteName = "UI_Common_SkillChickIcon";
							break;

						case CSDataLibrary.REWARD_TYPE.GOLD:
							itemCountLabel.text = drop.RewardMaxValue.ToString();
							image.spriteName = "lobby_img3_gold";
							break;

						case CSDataLibrary.REWARD_TYPE.SOUL_COIN:
							itemCountLabel.text = drop.RewardMaxValue.ToString();
							image.spriteName = "soul_coin";
							break;

						case CSDataLibrary.REWARD_TYPE.ITEM:
							itemCountLabel.gameObject.SetActive(false);
							image.spriteName = "UI_Common_WeaponIcon";
							break;

						case CSDataLibrary.REWARD_TYPE.GRINDER:
							itemCountLabel.gameObject.SetActive(false);
							image.spriteName = "CommonGrinder_00";
							break;
						}

						// Integer math truncates the aspect ratio to two decimals: a 90x64 sprite
						// gives 9000/64 = 140, so 1.40.
						float aspectRatio = 
							(image.GetAtlasSprite().width*100 / image.GetAtlasSprite().height)/100f;

						// Height follows the widget width. A result taller than wide and at least
						// 64 is capped at 64 and the width rescaled; for example, ratio 0.5 and
						// width 80 give height 160, then 64 by 32.
						image.height = (int)((float)image.width / aspectRatio);
						if(image.width < image.height && 64 <= image.height)
						{
							image.height = 64;
							image.width = (int)((float)image.height * aspectRatio);
						}

						itemSlot.SetActive(true);
						itemSlot = null;
						break;
					}
				}
				// Repositions once, after all reward slots are active, so the grid lays them out
				// together.
				if (grid != null)
				{
					UIGrid gridComp = grid.GetComponent<UIGrid>();
					if (gridComp != null)
					{
						gridComp.Reposition();
					}
				}

				UIWidget itemWidget = itemObj.GetComponent<UIWidget>();
				if (itemWidget != null)
				{
					// Cleared stages show their rewards faded.
					itemWidget.alpha = bCleared ? 0.35f : 1.0f;
				}

				itemObj.SetActive(true);
			}

			// Recorded after the checks above, so during them lastClearStage still refers to
			// earlier stages.
			if (bCleared)
			{
				lastClearStage = i;
			}

			// Updated for every processed stage, including stages with no limit.
			lastLevelLimited = stageRewardInfo.limited_userlevel;
		}

		UIDragScrollView dragScrollView = GetComponent<UIDragScrollView>();
		if(dragScrollView != null)
		{
			UIScrollView scrollView = dragScrollView.scrollView;
			if(scrollView != null)
			{
				// Shifts the content by the first stage's y minus the last cleared stage's y, then
				// clamps to the scroll bounds. For example, 0 and 600 give -600; with nothing
				// cleared the shift is 0.
				scrollView.MoveRelative(new Vector3(0.0f,yFirst - yCurrent,0.0f));
				scrollView.RestrictWithinBounds(true);
			}
		}

		// Removed here on normal completion; the early failure path removes it before returning.
		loading.SendMessage("SetDestroy");
	}

	public void ToLobby()
	{
		// Asks the world map root to close the culvert view; does nothing if the root has no
		// WorldMapScript.
		WorldMapScript root = UtilFunctions.GetUIRoot().GetComponent<WorldMapScript>();
		if (root)
		{
			root.CloseCulvert();
		}		
	}

	public void ChangeDungeonIndx()
	{
		// Cycles the act from 1 to 5: from 5 it becomes 6 and wraps to 1. Progress is reset to -1
		// because it belonged to the previous act.
		DungeonActIndx++;
		lastClearStage = -1;
        IsChangeDungeonIndx = true;
		if(DungeonActIndx == 6)
			DungeonActIndx = 1;

		if(ChangeDungeonIndxBtn != null)
		{
			UILabel labeltext =  ChangeDungeonIndxBtn.GetComponentInChildren<UILabel>(true);
			labeltext.text = DungeonActIndx.ToString();
		}
		StartCoroutine(InitializeProcess());
	}

	/// <summary>
	/// Raises the icon at index GetOpenWeek - 1 to depth 52 and sets the rest to 45, so week 2
	/// lifts BuffIcons[1]. A week outside the array raises none.
	/// </summary>
	protected void BuffIconCheck(int GetOpenWeek)
	{
		int Indx = GetOpenWeek - 1;
		for(int i = 0; i < BuffIcons.Length;i++)
		{
			if(i == Indx)
			{
				BuffIcons[i].depth = 52;

			}
			else
			{
				BuffIcons[i].depth = 45;
			}
		}

		if (BuffIntroLabel)
			BuffIntroLabel.text = Localization.Get(string.Format("Text_EnterProp_{0}", GetOpenWeek));
	}

	public void OnStageClick(GameObject stageObj)
	{
		// Parses the stage number from the name the same way InitializeProcess does.
		string[] parsed = stageObj.name.Split('_');
		int stageNum = int.Parse(parsed[0]);
		GameObject openAnimObj = UtilFunctions.FindChild(stageObj, "OpenAnimation");
		if (openAnimObj != null)
		{
			// The open-animation state set by InitializeProcess decides access. A closed stage
			// gets a tooltip naming its level limit when the user is below it, and a not-opened
			// message otherwise.
			if (openAnimObj.activeSelf)
			{
				StartCoroutine(ProcessEnterDungeon(stageNum));
			}
			else
			{
				WorldDungeonRewardData stageRewardInfo = GameDataTable.Instance().GetStageRewardInfo(WORLD_TYPE.CULVERT, DungeonActIndx, stageNum, Difficulty);

				int userLevel = UserDataManager.Instance().userinfo != null ? UserDataManager.Instance().userinfo.level : 1;
				if(userLevel < stageRewardInfo.limited_userlevel)
				{
					UtilFunctions.CreateTooltipBox(
						stageObj.transform.position,
						string.Format(Localization.Get("Text_Tower_LevelLock"),stageRewardInfo.limited_userlevel));
				}
				else
				{
					UtilFunctions.CreateTooltipBox(stageObj.transform.position,Localization.Get("Text_Tower_Not_Opened"));
				}
			}
		}
	}

	IEnumerator ProcessEnterDungeon(int stageNum)
	{
		StageInfo stageInfo = UserDataManager.Instance().GetStageInfo(
			WORLD_TYPE.CULVERT, DungeonActIndx, stageNum, Difficulty);
		// Replaying a cleared stage asks for confirmation first; as in ProcessReset, a true result
		// from ShowYesNo is treated as declining.
		if (stageInfo != null && stageInfo.clear)
		{
			bool bCancel = false;
			yield return MessageBox.ShowYesNo("Text_TowerOfExam_Clear", delegate(bool r) {
				bCancel = r;
			});
			if (bCancel)
			{
				yield break;
			}
		}

		WorldDungeonRewardData dungeonData = GameDataTable.Instance().GetStageRewardInfo(WORLD_TYPE.CULVERT, DungeonActIndx, stageNum, Difficulty);

		GameObject root = UtilFunctions.GetUIRoot();
		if (root != null)
		{
			WorldMapScript worldScript = root.GetComponent<WorldMapScript>();
			if (worldScript != null)
			{
				// Opens the battle view with the world, act, stage and difficulty stored in the
				// reward data, not the values passed in.
				worldScript.OpenBattleInfo( dungeonData.world, dungeonData.act, dungeonData.stage, dungeonData.difficulty );
				yield break;
			}
		}
		
		yield return MessageBox.ShowOk("Not found world!", delegate(bool r) {} );
	}

	public void DungeonReset()
	{
		// Ignores presses while a reset flow is already running.
		if (!bResetInit)
			return;

		StartCoroutine(ProcessReset());
	}

	protected IEnumerator ProcessReset()
	{
		bResetInit = false;

		bool bOk = false;

		int Stage = lastClearStage;
		// The prompt shows lastClearStage + 2, e.g. 4 when stages 0 to 2 are cleared; a value of
		// 11 uses a separate message key.
		Stage += 2;

		if(Stage == 11)
		{
			yield return MessageBox.ShowYesNo("Text_Culvert_ResetTry10", delegate(bool r) {
				bOk = !r;
			});
		}
		else
		{
			yield return MessageBox.ShowYesNo(Localization.Format("Text_Culvert_ResetTry", Stage), delegate(bool r) {
				bOk = !r;
			});
		}

		if (bOk)
		{
			// Below 300 cash the reset is not attempted and the crystal shop is offered instead;
			// every branch restores bResetInit before leaving.
			if (UserDataManager.Instance().userinfo.cash < 300)
			{
				bool _OK = false;

				yield return MessageBox.ShowYesNo("Text_Culvert_ResetTry_ToShop", delegate(bool b) {
					_OK = !b;
				}, null, null);

				if (!_OK)
				{
					bResetInit = true;
					yield break;
				}

				WorldMapScript WorldMapScript = UtilFunctions.GetWorldMapScript();
				if (WorldMapScript != null)
				{
					WorldMapScript.OpenCrystalShop(CrystalShopScript.OpendCondition.ETC, CrystalShopScript.OpenPageType.CRYSTAL);
					bResetInit = true;
					yield break;
				}

				bResetInit = true;
				yield break;
			}

			// The server result replaces bOk, so a failure shows an error and stops before any
			// local state changes.
			yield return StartCoroutine(UserDataManager.Instance().CulvertReset(delegate(bool b)
			{
				bOk = b;
			}));

			if (!bOk)
			{
				yield return MessageBox.ShowOk("Text_Culvert_ResetFail", delegate(bool ok) {}, "Text_OK", 10000);
				bResetInit = true;
				yield break;
			}

			// Clears progress and locks every stage visually before InitializeProcess rebuilds
			// them from the refreshed data.
			lastClearStage = -1;
			yield return StartCoroutine(DungeonResetLock());

			yield return StartCoroutine(InitializeProcess());

			yield return MessageBox.ShowOk("Text_Culvert_ResetSuccess", delegate(bool ok) {}, "Text_OK", 10000);

		}

		bResetInit = true;
		yield return null;
	}

	/// <summary>
	/// Gives every stage its locked look: hides the open animation and clear mark, moves the Lock
	/// texture's uvRect origin to 0,0 and shows it, then yields one frame.
	/// </summary>
	protected IEnumerator DungeonResetLock()
	{
		for (int i = 0; i < StageObjects.Length; i++)
		{
			GameObject stageObj = StageObjects[i];
			if (stageObj == null)
			{
				continue;
			}

			string[] parsed = stageObj.name.Split('_');

			GameObject openAnimObj = UtilFunctions.FindChild(stageObj, "OpenAnimation");
			if (openAnimObj != null)
			{
				openAnimObj.SetActive(false);
			}

			GameObject clearMarkObj = UtilFunctions.FindChild(stageObj, "ClearMark");
			if (clearMarkObj != null)
			{
				clearMarkObj.SetActive(false);
			}

			GameObject lockkObj = UtilFunctions.FindChild(stageObj, "Lock");
			if (lockkObj != null)
			{
				UITexture texture = lockkObj.GetComponent<UITexture>();

				Rect rect = texture.uvRect;
				rect.y = 0.0f;
				rect.x = 0.0f;
				texture.uvRect = rect;

				lockkObj.SetActive(true);
			}
		}

		yield return null;
	}
}
