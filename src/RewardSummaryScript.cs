/*
 * Shows progress toward a chapter reward as a bar, four numbered markers and a locked or unlocked
 * box. Initialize finds the world info and the UI parts once. CalculatValue then runs
 * ExceptionCheck, and CheckData counts the finished quests for the current act and difficulty. The
 * quarter value that results decides which markers light up. Update reruns the calculation
 * whenever the world info's act, difficulty or chapter differs from the Pre fields that CheckData
 * last stored.
 */
using UnityEngine;
using System.Collections.Generic;

public class RewardSummaryScript : MonoBehaviour
{
	public UISlider ProgressBar;

	public GameObject[] NumbersOff = new GameObject[4];
	public GameObject[] NumbersOn = new GameObject[4];

	public GameObject BoxLock;
	public GameObject BoxUnLock;

	public UIButton ChapterButton;
	protected bool bInitialize = false;

	protected ChapterMissionInformation currentInfo;

	public GameObject Disable;


	/// <summary>
	/// Returns -1 when there is no slider, and ExceptionCheck treats that as a missing progress
	/// bar; setting the value without a slider does nothing.
	/// </summary>
	public float RewardProgressValue
	{
		get
		{
			if (ProgressBar == null)
				return -1;

			return ProgressBar.value;
		}
		set
		{
			if (ProgressBar)
				ProgressBar.value = value;
		}
	}

	protected QuestInformation[] quests = new QuestInformation[4];

	public WorldMapGrid worldMapGrid;

	// 이전정보 저장용.
	protected int PreAct = 0;
	protected DUNGEON_DIFFICULTY PreDifficult;
	protected int PreChapter;

	public TweenScale twwnScale;

	protected WorldInfoScript WorldInfo;
	protected bool bPlayTween;

	/// <summary>
	/// The body runs once, because later calls return at the flag check. Missing UI references are
	/// found by child name, and every marker starts off with the box locked.
	/// </summary>
	public void Initialize()
	{
		if (bInitialize)
			return;

		if (WorldInfo == null)
		{
			WorldMapScript worldMap = UtilFunctions.GetWorldMapScript();
			if(worldMap != null)
				WorldInfo = worldMap.GetWorldInfo();
		}

		PreDifficult = WorldInfo.DIFFICULT;
		PreAct = WorldInfo.ACT;
		PreChapter = WorldInfo.CHAPTER;

		// The flag is set before CalculatValue runs below because CalculatValue's ExceptionCheck
		// calls Initialize whenever the flag is false; setting it first keeps that call from
		// starting over.
		bInitialize = true;

		if (ProgressBar == null)
			ProgressBar = gameObject.GetComponent<UISlider>();
		ProgressBar.value = 0;

		if (BoxLock == null || BoxUnLock == null)
		{
			BoxLock = transform.FindChild("BoxLock").gameObject;
			BoxUnLock = transform.FindChild("BoxUnLock").gameObject;
		}
		BoxLock.SetActive(true);
		BoxUnLock.SetActive(false);

		// Child names count from one, so index 0 looks for Number1_Off and Number1_On under the
		// slider.
		for (int i = 0; i < NumbersOff.Length; ++i)
		{
			if (NumbersOff[i] == null || NumbersOn[i] == null)
			{
				NumbersOff[i] = ProgressBar.transform.FindChild(string.Format("Number{0}_Off", i + 1)).gameObject;
				NumbersOn[i] = ProgressBar.transform.FindChild(string.Format("Number{0}_On", i + 1)).gameObject;
			}
			NumbersOff[i].SetActive(true);
			NumbersOn[i].SetActive(false);
		}

		if (worldMapGrid == null)
		{
			WorldMapScript worldMap = UtilFunctions.GetWorldMapScript();
			if(worldMap != null)
				worldMapGrid = worldMap.GetWorldMap().GetComponentInChildren<WorldMapGrid>();
		}

		
		if (twwnScale != null)
			twwnScale.enabled = false;


		CalculatValue();
	}

	void Start()
	{
		CalculatValue();
	}


	void Update()
	{
		// This is polled every frame, but only a change in act, difficulty or chapter triggers a
		// recount, since CheckData copies the current values into the Pre fields.
		if (PreAct != WorldInfo.ACT ||
			PreDifficult != WorldInfo.DIFFICULT ||
			PreChapter != WorldInfo.CHAPTER)
		{
			CalculatValue();
		}
	}

	/// <summary>
	/// The Disable object is always set to the opposite of this object's active state.
	/// </summary>
	public void ActiveShow(bool bActive)
	{
		if (!bInitialize)
			Initialize();

		if (bActive)
		{
			Disable.gameObject.SetActive(false);
			gameObject.SetActive(true);
			
		}
		else
		{
			Disable.gameObject.SetActive(true);
			gameObject.SetActive(false);
			
		}

	}

	/// <summary>
	/// Progress only comes in quarters, so each branch lights the markers up to that count; at 0.5
	/// the first two are on. The box unlocks and the tween plays only at exactly 1, and the tween
	/// is stopped only at 0.
	/// </summary>
	public void CalculatValue()
	{
		if(ExceptionCheck())
		{
			return;
		}

		CheckData();

		// 0 
		if (RewardProgressValue == 0)
		{
			NumbersOn[0].SetActive(false);
			NumbersOn[1].SetActive(false);
			NumbersOn[2].SetActive(false);
			NumbersOn[3].SetActive(false);
			BoxLock.SetActive(true);
			BoxUnLock.SetActive(false);

			StopTween();
		}
		else if (RewardProgressValue <= 0.25f)
		{
			NumbersOn[0].SetActive(true);
			NumbersOn[1].SetActive(false);
			NumbersOn[2].SetActive(false);
			NumbersOn[3].SetActive(false);
			BoxLock.SetActive(true);
			BoxUnLock.SetActive(false);
		}
		else if (RewardProgressValue <= 0.5f)
		{
			NumbersOn[0].SetActive(true);
			NumbersOn[1].SetActive(true);
			NumbersOn[2].SetActive(false);
			NumbersOn[3].SetActive(false);
			BoxLock.SetActive(true);
			BoxUnLock.SetActive(false);
		}
		else if (RewardProgressValue <= 0.75f)
		{
			NumbersOn[0].SetActive(true);
			NumbersOn[1].SetActive(true);
			NumbersOn[2].SetActive(true);
			NumbersOn[3].SetActive(false);
			BoxLock.SetActive(true);
			BoxUnLock.SetActive(false);
		}
		else if (RewardProgressValue == 1)
		{
			NumbersOn[0].SetActive(true);
			NumbersOn[1].SetActive(true);
			NumbersOn[2].SetActive(true);
			NumbersOn[3].SetActive(true);
			BoxLock.SetActive(false);
			BoxUnLock.SetActive(true);

			PlayTween();
		}
	}

	protected void PlayTween()
	{
		// The flag keeps the tween from restarting each time the full-progress branch is reached;
		// StopTween clears it again.
		if (!bPlayTween)
		{
			twwnScale.enabled = true;
			twwnScale.PlayForward();
			bPlayTween = true;
		}
	}

	protected void StopTween()
	{
		if (bPlayTween)
		{
			twwnScale.enabled = false;
			bPlayTween = false;
		}
	}


	/// <summary>
	/// Takes the first reward entry whose act and difficulty match, and the chapter is only
	/// recorded. A quest counts as done when it is COMPLETED or FINISH, so three done quests set
	/// the bar to 3/4 = 0.75. With no reward list or no match, the count stays 0 and the bar goes
	/// to 0.
	/// </summary>
	protected void CheckData()
	{
		int act = WorldInfo.ACT;
		DUNGEON_DIFFICULTY difficult = WorldInfo.DIFFICULT;
		int stageNumber = WorldInfo.CHAPTER;


		int nComplete = 0;
		currentInfo = null;
		if (UserDataManager.Instance().chapterRewardInfos != null)
		{
			List<ChapterMissionInformation> chapterRewardInfos = UserDataManager.Instance().chapterRewardInfos;
			foreach (ChapterMissionInformation chapterInfo in chapterRewardInfos)
			{
				if (chapterInfo.proto.Act == act && chapterInfo.proto.difficulty == difficult)
				{
					currentInfo = chapterInfo;
					break;
				}
			}

			if (currentInfo != null)
			{

				quests[0] = currentInfo.QUEST_1;
				quests[1] = currentInfo.QUEST_2;
				quests[2] = currentInfo.QUEST_3;
				quests[3] = currentInfo.QUEST_4;

				foreach (QuestInformation quest in quests)
				{
					if (quest != null)
					{
						if (quest.status == QUEST_STATUS.COMPLETED ||
							quest.status == QUEST_STATUS.FINISH)
						{
							++nComplete;
						}
					}
				}
			}
		}

		switch (nComplete)
		{
			case 0: RewardProgressValue = 0 / 4f; break;
			case 1: RewardProgressValue = 1 / 4f; break;
			case 2: RewardProgressValue = 2 / 4f; break;
			case 3: RewardProgressValue = 3 / 4f; break;
			case 4: RewardProgressValue = 4 / 4f; break;
		}

		PreAct = act;
		PreDifficult = difficult;
		PreChapter = stageNumber;
	}

	/* 예외 체크 용 */
	protected bool ExceptionCheck()
	{
		// Returns true, which stops CalculatValue, when the bar, a box object, the world info or
		// any marker is missing, or when CheckAndShowChapterReward returns false. When no world
		// map script is found, none of these checks run and the result is false.
		WorldMapScript worldMap = UtilFunctions.GetWorldMapScript();
		if (worldMap != null)
		{
			WorldInfoScript worldInfo = worldMap.GetWorldInfo();

			if (!bInitialize)
				Initialize();

			if (RewardProgressValue == -1f)
			{
				Debug.LogWarning("ui ReawrdProgress null");
				return true;
			}

			if (BoxLock == null || BoxUnLock == null)
			{
				Debug.LogWarning("ui ReawrdProgress BoxImage null");
				return true;
			}

			if (worldInfo == null)
			{
				Debug.LogWarning("ui WorldInfoScript is null");
				return true;
			}

			for (int i = 0; i < NumbersOff.Length; ++i)
			{
				if (NumbersOff[i] == null || NumbersOn[i] == null)
				{
					Debug.LogWarning("ui ReawrdProgress NumberOn/Off Image null");
					return true;
				}
			}


			if (worldInfo)
			{
				if (!WorldInfo.CheckAndShowChapterReward())
				{
					return true;
				}
			}
		}


		return false;
	}
}
