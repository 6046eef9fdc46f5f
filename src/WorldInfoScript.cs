using UnityEngine;

/// <summary>
/// World map header: holds the selected world, act, chapter and difficulty that the map, its
/// rails and the reward summary read, and opens the hell dungeon list for the selected act.
/// </summary>
public class WorldInfoScript : MonoBehaviour
{
	public UILabel actLabel;
	public UILabel difficultyLabel;
	public RewardSummaryScript RewardSummary;
	public HellDungeonScript hellDungeon;

	protected WORLD_TYPE world = WORLD_TYPE.DUNGEON;
	protected int act = 1;
	protected int chapter = 1;
	protected DUNGEON_DIFFICULTY difficult;

	public WORLD_TYPE WORLD { get { return world; } }
	public int ACT { get { return act; } }
	public int CHAPTER { get { return chapter; } }
	public DUNGEON_DIFFICULTY DIFFICULT { get { return difficult; } }

	public void Initialize()
	{
		gameObject.SetActive(true);
		RefreshLabels();

		if (hellDungeon != null)
			hellDungeon.gameObject.SetActive(false);

		if (RewardSummary != null)
			RewardSummary.Initialize();
	}

	public void SetAct(int act)
	{
		this.act = act;
		RefreshLabels();
	}

	public void SetChapter(int chapter)
	{
		this.chapter = chapter;
	}

	/// <summary>
	/// On the first entry the map is being built by WorldMapGrid itself; any later change rebuilds
	/// the map for the new difficulty.
	/// </summary>
	public void SetDiffcult(DUNGEON_DIFFICULTY difficult, bool bFirstEnter)
	{
		this.difficult = difficult;
		RefreshLabels();

		if (bFirstEnter)
			return;

		WorldMapScript worldMap = UtilFunctions.GetWorldMapScript();
		if (worldMap != null)
		{
			WorldMapGrid grid = worldMap.GetWorldMap().GetComponentInChildren<WorldMapGrid>();
			if (grid != null)
				grid.Initialize(false);
		}
	}

	/// <summary>
	/// A difficulty button of the map, named after the difficulty it selects (EASY, HARD, HELL).
	/// </summary>
	public void OnDifficult(GameObject button)
	{
		SetDiffcult((DUNGEON_DIFFICULTY)System.Enum.Parse(typeof(DUNGEON_DIFFICULTY), button.name), false);
	}

	public void OpenHellDungeon()
	{
		if (hellDungeon != null)
			hellDungeon.Initialize(act);
	}

	/// <summary>
	/// The chapter reward box's button: opens the shown act's chapter missions.
	/// </summary>
	public void OpenChapterReward()
	{
		UtilFunctions.GetWorldMapScript().OpenChapterReward(world, act, difficult);
	}

	/// <summary>
	/// Shows the chapter reward summary when the user has chapter missions for the selected act
	/// and difficulty, hides it otherwise, and returns whether it is shown.
	/// </summary>
	public bool CheckAndShowChapterReward()
	{
		bool bHasReward = false;
		if (UserDataManager.Instance().chapterRewardInfos != null)
		{
			foreach (ChapterMissionInformation chapterInfo in UserDataManager.Instance().chapterRewardInfos)
			{
				if (chapterInfo.proto.Act == act && chapterInfo.proto.difficulty == difficult)
				{
					bHasReward = true;
					break;
				}
			}
		}

		if (RewardSummary != null)
			RewardSummary.ActiveShow(bHasReward);

		return bHasReward;
	}

	protected void RefreshLabels()
	{
		if (actLabel != null)
			actLabel.text = Localization.Get("Text_StageName_Act_" + act.ToString());

		if (difficultyLabel != null)
			difficultyLabel.text = Localization.Get("Text_Difficulty_" + difficult.ToString());
	}
}
