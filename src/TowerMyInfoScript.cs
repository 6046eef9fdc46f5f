/*
 * Shows the player's own tower results and a paged history of past rounds, for either the EASY or
 * HARD tower. Initialize stores the difficulty and starts InitializeProcess, which fetches the
 * matching "my info" record, fills a player card from local user data, and sets the rank, stage
 * and time labels. OnShowHistory, OnPrevHistory and OnNextHistory each restart HistoryProcess with
 * a different anchor round. HistoryProcess fetches up to five earlier rounds, rebuilds the grid
 * from the HistoryBase template, and hides the history button until OnHideHistory shows it again.
 * Every fetch shows a loading indicator and sends it "SetDestroy" once the coroutine completes.
 */
using System;
using System.Collections;
using UnityEngine;

public class TowerMyInfoScript : MonoBehaviour
{
	/// <summary>
	/// Number of rounds that one prev or next history step moves by; it matches the five-round
	/// window that HistoryProcess requests.
	/// </summary>
	protected const int PAGE_LENGTH = 5;

	public FriendStageInfoSlot UserInfo;

	public UILabel RankLabel;
	public UILabel ClearStageLabel;
	public UILabel ClearTimespan;
	public UILabel ClearHardStageLabel;

	public UILabel HighestRankLabel;
	public UILabel HighestStageLabel;
	public UILabel HighestTimespan;
	public UILabel HighestHardStageLabel;

	public GameObject[] RankMarkObjs;
	public GameObject[] HighestRankMarkObjs;

	public GameObject HistoryButtonObj;

	public GameObject HistoryPrevObj;
	public GameObject HistoryNextObj;
	public UIGrid HistoryGrid;
	public GameObject HistoryBase;

	/// <summary>
	/// Chooses between the EASY and HARD server calls in both coroutines; only those two values
	/// lead to any request.
	/// </summary>
	protected DUNGEON_DIFFICULTY Difficulty;
	/// <summary>
	/// The round given to Initialize; it is the anchor of the first history window and the upper
	/// limit for showing the next button.
	/// </summary>
	protected int TowerNo;
	/// <summary>
	/// Anchor round of the history window on screen; the prev and next handlers step from it.
	/// </summary>
	protected int currentNo;

	/// <summary>
	/// Difficulty is stored before the coroutine starts because InitializeProcess reads it to
	/// choose the request.
	/// </summary>
	public void Initialize(int towerNo, DUNGEON_DIFFICULTY difficulty)
	{
		this.Difficulty = difficulty;
		base.StartCoroutine(InitializeProcess(towerNo));
	}
	private IEnumerator InitializeProcess(int towerNo)
	{
		GameObject loading = UtilFunctions.GetLoadingProgress();

		// Stays null when the difficulty is neither EASY nor HARD or the callback passes null;
		// then only the player card is filled.
		TowerMyInfo info = null;

		if(DUNGEON_DIFFICULTY.EASY == this.Difficulty)
		{
			yield return base.StartCoroutine(UserDataManager.Instance().GetTowerMyInfo(delegate(TowerMyInfo inInfo)
			{
				info = inInfo;
			}));
		}
		else if(DUNGEON_DIFFICULTY.HARD == this.Difficulty)
		{
			yield return base.StartCoroutine(UserDataManager.Instance().GetTowerHardMyInfo(delegate(TowerMyInfo inInfo)
			{
				info = inInfo;
			}));
		}

		this.TowerNo = towerNo;

		if(null == info)
		{
			Debug.Log("Info is null");
		}

		// The player card is built from locally cached user data, not from the fetched record; the
		// leader is looked up in charInfo by leaderHeroID.
		if (this.UserInfo && UserDataManager.Instance().userinfo != null)
		{
			UserInfo userinfo = UserDataManager.Instance().userinfo;
			CharacterInformation leaderinfo = UserDataManager.Instance().charInfo[userinfo.leaderHeroID];

			FriendStageInfo friendStageInfo = new FriendStageInfo();
			friendStageInfo.friendInfo = new FriendInformation();
			friendStageInfo.friendInfo.level = userinfo.level;
			friendStageInfo.friendInfo.name = userinfo.username;
			friendStageInfo.friendInfo.leaderInfo = new CharacterInformationFriend();
			friendStageInfo.friendInfo.leaderInfo.vnum = leaderinfo.vnum;
			friendStageInfo.friendInfo.leaderInfo.cnum = leaderinfo.cnum;
			friendStageInfo.friendInfo.leaderInfo.bHideCostume = leaderinfo.bHideCostume;
			friendStageInfo.friendInfo.guildId = (int)userinfo.guildId;
			friendStageInfo.friendInfo.guildInfo = new FriendGuidlInfo();
			friendStageInfo.friendInfo.guildInfo.name = userinfo.guildName;

			this.UserInfo.Initialize(friendStageInfo);
		}

		if(null != info)
		{
			if (DUNGEON_DIFFICULTY.EASY == this.Difficulty)
			{
				if (this.RankLabel)
				{
					this.RankLabel.text = info.clearRank.ToString();
					this.RankLabel.gameObject.SetActive(0 < info.clearRank);

					if (0 < info.clearRank && null != this.RankMarkObjs)
					{
						// One mark per rank: a clearRank of 2 activates only RankMarkObjs[1] and
						// deactivates the others; with rank 0 the marks are left unchanged.
						for (int i = 0; i < this.RankMarkObjs.Length; ++i)
						{
							GameObject markObj = this.RankMarkObjs[i];
							if (null == markObj)
							{
								continue;
							}

							markObj.SetActive((i + 1) == info.clearRank);
						}
					}
				}

				if (this.ClearStageLabel)
				{
					// The stage label is the fallback for an unranked result: it is shown only
					// when clearRank is 0, and shows "-" when clearStage is 0.
					this.ClearStageLabel.text = (0 != info.clearStage) ? info.clearStage.ToString() : "-";
					this.ClearStageLabel.gameObject.SetActive(0 == info.clearRank);
				}

				if (this.ClearTimespan)
				{
					this.ClearTimespan.text = FriendRankInfoSlot.MakeTimeSpanString(info.clearTimespan);
					// The time is shown only when the result is ranked and the time is positive.
					this.ClearTimespan.gameObject.SetActive(0 < info.clearTimespan && 0 < info.clearRank);
				}

				// The best-ever values follow the same rules as the current ones, using
				// highestRank, highestStage and highestTimespan.
				if (this.HighestRankLabel)
				{
					this.HighestRankLabel.text = info.highestRank.ToString();
					this.HighestRankLabel.gameObject.SetActive(0 < info.highestRank);

					if (0 < info.highestRank && null != this.HighestRankMarkObjs)
					{
						for (int i = 0; i < this.HighestRankMarkObjs.Length; ++i)
						{
							GameObject markObj = this.HighestRankMarkObjs[i];
							if (null == markObj)
							{
								continue;
							}

							markObj.SetActive((i + 1) == info.highestRank);
						}
					}
				}

				if (this.HighestStageLabel)
				{
					this.HighestStageLabel.text = (0 != info.highestStage) ? info.highestStage.ToString() : "-";
					this.HighestStageLabel.gameObject.SetActive(0 == info.highestRank);
				}

				if (this.HighestTimespan)
				{
					this.HighestTimespan.text = FriendRankInfoSlot.MakeTimeSpanString(info.highestTimespan);
					this.HighestTimespan.gameObject.SetActive(0 < info.highestTimespan && 0 < info.highestRank);
				}
			}
			else if (DUNGEON_DIFFICULTY.HARD == this.Difficulty)
			{
				// HARD results have no rank or time; only the two stage labels are filled, and
				// they are always shown.
				if(this.ClearHardStageLabel)
				{
					this.ClearHardStageLabel.text = (0 != info.clearStage) ? info.clearStage.ToString() : "-";
					this.ClearHardStageLabel.gameObject.SetActive(true);
				}
				if(this.HighestHardStageLabel)
				{
					this.HighestHardStageLabel.text = (0 != info.highestStage) ? info.highestStage.ToString() : "-";
					this.HighestHardStageLabel.gameObject.SetActive(true);
				}
			}
		}

		loading.SendMessage("SetDestroy");
		loading = null;
	}

	/// <summary>
	/// The first window ends just before TowerNo; for example, TowerNo 10 requests five rounds
	/// starting at round 5.
	/// </summary>
	public void OnShowHistory()
	{
		base.StartCoroutine(HistoryProcess(this.TowerNo));
	}

	/// <summary>
	/// Builds three two-digit fields from a count of seconds: seconds / 86400, then seconds / 3600
	/// mod 60, then seconds / 60 mod 60. For example, 3725 gives "00:01:02".
	/// </summary>
	public static string MakeTimeSpanString(long timespan)
	{
		return string.Format("{0:D2}:{1:D2}:{2:D2}",
			(timespan / (60 * 60 * 24)),
			(timespan / (60 * 60) % 60),
			(timespan / 60 % 60)
			);
	}

	private IEnumerator HistoryProcess(int inCurrentNo)
	{
		GameObject loading = UtilFunctions.GetLoadingProgress();

		currentNo = inCurrentNo;

		// Local copy of the window length, which is shrunk near round 1; with inCurrentNo 1,
		// startNo is -4 and the length becomes 0.
		int HISTORT_LENGTH = 5;
		// Requests up to five rounds just before inCurrentNo. With inCurrentNo 3, startNo is -2,
		// so the length becomes 2 and startNo 1, covering rounds 1 to 2.
		int startNo = currentNo - HISTORT_LENGTH;
		if(0 >= startNo)
		{
			HISTORT_LENGTH = HISTORT_LENGTH + startNo - 1;
			startNo = 1;
		}

		// Prev is shown only while rounds before startNo exist; Next is shown only while the
		// anchor is below TowerNo.
		if(this.HistoryPrevObj)
		{
			this.HistoryPrevObj.SetActive(1 < startNo);
		}
		if(this.HistoryNextObj)
		{
			this.HistoryNextObj.SetActive(currentNo < this.TowerNo);
		}

		TowerHistoryInfo[] infos = null;

		if (DUNGEON_DIFFICULTY.EASY == this.Difficulty)
		{
			yield return base.StartCoroutine(UserDataManager.Instance().GetTowerHistory(startNo, HISTORT_LENGTH, delegate(TowerHistoryInfo[] inInfos)
			{
				infos = inInfos;
			}));
		}
		else if (DUNGEON_DIFFICULTY.HARD == this.Difficulty)
		{					
			yield return base.StartCoroutine(UserDataManager.Instance().GetTowerHardHistory(startNo, HISTORT_LENGTH, delegate(TowerHistoryInfo[] inInfos)
			{
				infos = inInfos;
			}));
		}

		if(null != infos && this.HistoryGrid && this.HistoryBase)
		{
			// Orders the entries so that the newest round comes first, by sorting descending on
			// no.
			Array.Sort(infos,
				delegate(TowerHistoryInfo x, TowerHistoryInfo y) { return x.no > y.no ? -1 : 1; }
				);

			// GetComponentsInChildren also returns the grid's own transform and any nested
			// transforms, so the grid itself is skipped. Objects are deactivated first because
			// Destroy only takes effect later in the frame.
			Transform[] Childrens = this.HistoryGrid.gameObject.GetComponentsInChildren<Transform>();
			for (int i = 0; i < Childrens.Length; ++i)
			{
				Transform child = Childrens[i];
				if(this.HistoryGrid.gameObject == child.gameObject)
					continue;

				child.gameObject.SetActive(false);
				Destroy(child.gameObject);
			}

			for (int i = 0; i < infos.Length; ++i)
			{
				// One clone of HistoryBase per entry, named by index, so the first entry is
				// "00_Info".
				GameObject slot = UtilFunctions.MakeClone(this.HistoryBase, false);
				slot.name = string.Format("{0:D2}_Info", i);
				slot.SetActive(true);
				slot.transform.SetParent(this.HistoryGrid.transform, false);

				UILabel roundLabel = null;
				UILabel rankLabel = null;
				UILabel timeLabel = null;

				if (UtilFunctions.GetChildComponentByName<UILabel>(slot, "RoundLabel", out roundLabel, false))
				{
					roundLabel.text = infos[i].no.ToString();
				}
				if (UtilFunctions.GetChildComponentByName<UILabel>(slot, "RankLabel", out rankLabel, false))
				{
					// Shows the rank if the round was ranked, otherwise the floor through the
					// localized format; if neither is set, the label keeps the template's text.
					if(0 < infos[i].rank)
					{
						rankLabel.text = infos[i].rank.ToString();
					}
					else if(0 < infos[i].stage)
					{
						rankLabel.text = string.Format(Localization.Get("Text_Tower_Floor"), infos[i].stage);
					}
				}
				if (UtilFunctions.GetChildComponentByName<UILabel>(slot, "TimeLabel", out timeLabel, false))
				{
					timeLabel.text = MakeTimeSpanString(infos[i].timespan);
				}
			}

			// Asks the grid to lay out the new slots on its next update.
			this.HistoryGrid.repositionNow = true;
		}

		// The history button stays hidden while the history is open; OnHideHistory shows it again.
		if (this.HistoryButtonObj)
		{
			this.HistoryButtonObj.SetActive(false);
		}

		loading.SendMessage("SetDestroy");
		loading = null;
	}

	public void OnHideHistory()
	{
		if(this.HistoryButtonObj)
		{
			this.HistoryButtonObj.SetActive(true);
		}
	}

	public void OnPrevHistory()
	{
		// Steps by PAGE_LENGTH and HistoryProcess then subtracts 5 more; passing inCurrentNo -
		// PAGE_LENGTH gives the window ending just before the current one.
		base.StartCoroutine(HistoryProcess(this.currentNo - PAGE_LENGTH));
	}
	/// <summary>
	/// Moves the window forward by PAGE_LENGTH; the Next button is only shown while currentNo is
	/// below TowerNo.
	/// </summary>
	public void OnNextHistory()
	{
		base.StartCoroutine(HistoryProcess(this.currentNo + PAGE_LENGTH));
	}
}
