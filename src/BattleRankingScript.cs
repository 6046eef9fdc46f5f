/*
 * Builds the dungeon ranking list for one world type, act, stage and difficulty, in All, Guild or
 * Friend mode. Initialize stores the stage key, forces the All toggle on and starts
 * InitializeProcess. That coroutine clears old rows, requests ranks from UserDataManager and
 * clones RankBase once per entry, stacked downward by fixed offsets. bInitialized stays false
 * while a load runs, so the toggle handlers ignore clicks until it finishes. Each accepted click
 * stops the running load and restarts it in the chosen mode.
 */
using System;
using System.Collections;
using UnityEngine;

public class BattleRankingScript : MonoBehaviour
{
	public UIScrollView ScrollView;

	public GameObject GridObj;

	public BattleRankingSlot RankBase;

	public GameObject SplitLine;

	public UIToggle AllBtn_Toggle;

	protected bool bInitialized;

	protected WORLD_TYPE TYPE;

	protected DUNGEON_DIFFICULTY DIFFICULTY;

	protected int ACT;

	protected int STAGE;

	public int SlotOffsetY = -136;

	public int SplitOffsetY = -40;

	public void Initialize(WORLD_TYPE inType, int inAct, int inStage, DUNGEON_DIFFICULTY inDifficulty)
	{
		StopAllCoroutines();
		TYPE = inType;
		DIFFICULTY = inDifficulty;
		ACT = inAct;
		STAGE = inStage;
		if ((bool)AllBtn_Toggle && !AllBtn_Toggle.value)
		{
			AllBtn_Toggle.value = true;
		}
		StartCoroutine(InitializeProcess(UserDataManager.DUNGEON_RANK_MODE.All));
	}

	private IEnumerator InitializeProcess(UserDataManager.DUNGEON_RANK_MODE inMode)
	{
		bInitialized = false;
		// Removes rows and separator lines left by earlier loads while keeping the RankBase and
		// SplitLine templates; GetComponentsInChildren without includeInactive finds only active
		// objects.
		BattleRankingSlot[] slots = GridObj.GetComponentsInChildren<BattleRankingSlot>();
		for (int j = 0; j < slots.Length; j++)
		{
			BattleRankingSlot currentSlot = slots[j];
			if (!(currentSlot == RankBase))
			{
				currentSlot.gameObject.SetActive(false);
				UnityEngine.Object.Destroy(currentSlot.gameObject);
			}
		}
		UISprite[] lines = GridObj.GetComponentsInChildren<UISprite>();
		for (int i = 0; i < lines.Length; i++)
		{
			UISprite currentLine = lines[i];
			if (!(currentLine.gameObject == SplitLine))
			{
				currentLine.gameObject.SetActive(false);
				UnityEngine.Object.Destroy(currentLine.gameObject);
			}
		}
		DungeonRankInfo[] array = null;
		// The callback stores the result, and yielding on the nested coroutine waits for it to
		// finish; a null result leaves the list empty but still marks it initialized.
		yield return StartCoroutine(UserDataManager.Instance().GetDungeonRankInfo(inMode, TYPE, ACT, STAGE, DIFFICULTY, delegate(bool bSuccess, DungeonRankInfo[] inRankInfos)
		{
			array = inRankInfos;
		}));
		if (array != null)
		{
			// Orders entries by ascending rank.
			Array.Sort(array, (DungeonRankInfo x, DungeonRankInfo y) => (x.rank >= y.rank) ? 1 : (-1));
			int currentOffset = 0;
			int lastRank = 0;
			bool bInsertLine = false;
			foreach (DungeonRankInfo info in array)
			{
				// In Guild mode a single separator goes in before the first entry ranked above 10
				// whose rank is not one more than the previous entry's. For ranks 1 to 10 followed
				// by 25, the line sits at offset -1360 and pushes later rows down by SplitOffsetY.
				if (inMode == UserDataManager.DUNGEON_RANK_MODE.Guild && SplitLine != null && Mathf.Abs(lastRank - info.rank) > 1 && info.rank > 10 && !bInsertLine)
				{
					bInsertLine = true;
					GameObject splitLine = UtilFunctions.MakeClone(SplitLine);
					splitLine.transform.SetParent(SplitLine.transform.parent, false);
					Vector3 localPosition4 = splitLine.transform.localPosition;
					localPosition4.y += currentOffset;
					splitLine.transform.localPosition = localPosition4;
					splitLine.SetActive(true);
					currentOffset += SplitOffsetY;
				}
				lastRank = info.rank;
				BattleRankingSlot basis = RankBase;
				GameObject newObj = UtilFunctions.MakeClone(basis.gameObject);
				newObj.transform.SetParent(RankBase.transform.parent, false);
				Vector3 localPosition = newObj.transform.localPosition;
				localPosition.y += currentOffset;
				newObj.transform.localPosition = localPosition;
				// Rank is padded to at least two digits, so rank 7 gives the name 07_Slot.
				newObj.gameObject.name = $"{info.rank:D2}_Slot";
				newObj.gameObject.SetActive(true);
				BattleRankingSlot rankingSlot = newObj.GetComponent<BattleRankingSlot>();
				if ((bool)rankingSlot)
				{
					rankingSlot.Initialize(info);
				}
				currentOffset += SlotOffsetY;
			}
			if (ScrollView != null)
			{
				ScrollView.ResetPosition();
			}
		}
		bInitialized = true;
	}

	public void OnRankAll(UIToggle toggle)
	{
		if (bInitialized && toggle.value)
		{
			StopAllCoroutines();
			bInitialized = false;
			StartCoroutine(InitializeProcess(UserDataManager.DUNGEON_RANK_MODE.All));
		}
	}

	public void OnRankGuild(UIToggle toggle)
	{
		if (bInitialized && toggle.value)
		{
			StopAllCoroutines();
			bInitialized = false;
			StartCoroutine(InitializeProcess(UserDataManager.DUNGEON_RANK_MODE.Guild));
		}
	}

	public void OnRankFriend(UIToggle toggle)
	{
		if (bInitialized && toggle.value)
		{
			StopAllCoroutines();
			bInitialized = false;
			StartCoroutine(InitializeProcess(UserDataManager.DUNGEON_RANK_MODE.Friend));
		}
	}
}
