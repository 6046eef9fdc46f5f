/*
 * Lists hell-difficulty dungeon entries for the selected act and keeps that list in step with the
 * world map's act. Initialize sets the act and title and activates the object. OnEnable then runs
 * InitializeProcess, which fetches world info, filters openActs and builds the list. After that it
 * polls for act changes. Clicking an entry finds its slot and asks WorldMapScript to open battle
 * info.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class HellDungeonScript : MonoBehaviour {
	protected int SelectAct = 0;
	/// <summary>
	/// Last act allowed by ChapterCulling. 0 means not yet loaded; Clear resets it so it is read
	/// from the table again.
	/// </summary>
	protected int EndAct = 0;

	protected List<DungeonListBaseSlot> dungeonListInfos = new List<DungeonListBaseSlot>();
	protected List<WorldDungeonRewardData> openActs = new List<WorldDungeonRewardData>();
	public UIScrollView contentScrollView;
	public UIGrid listGrid;
	public GameObject ListBase;
	public UILabel TitleLabel;

	public WorldInfoScript worldInfo;
	
	public void Initialize(int _selectAct)
	{
		SelectAct = _selectAct;
		TitleLabel.text = Localization.Get("Text_StageName_Act_" + SelectAct);
		gameObject.SetActive(true);
	}

	/// <summary>
	/// The load starts again on every enable. Unity stops a behaviour's coroutines when its
	/// GameObject is deactivated, which also ends the ActChecker loop.
	/// </summary>
	void OnEnable()
	{
		StartCoroutine(InitializeProcess());
	}

	protected IEnumerator ActChecker()
	{
		// Polls every 0.2 seconds without end, so InitializeProcess never gets past this step
		// while the object is active.
		while(true)
		{
			yield return new WaitForSeconds(0.2f);
			if(worldInfo.ACT != SelectAct)
			{
				SelectAct = worldInfo.ACT;
				TitleLabel.text = Localization.Get("Text_StageName_Act_" + SelectAct);
				yield return StartCoroutine(DungeonListRefresh());
			}
		}
	}

	protected IEnumerator InitializeProcess()
	{
		yield return StartCoroutine(UserDataManager.Instance().GetWorldInfo(WORLD_TYPE.DUNGEON));

		yield return StartCoroutine(DungeonDataRefresh());

		yield return StartCoroutine(DungeonListRefresh());

		yield return StartCoroutine(this.ActChecker());
		
		yield return null;
	}
	
	protected IEnumerator DungeonDataRefresh()
	{
		openActs.Clear();
		
		WorldDungeonRewardData[] allDungeon = GameDataTable.Instance().GetDungeonInfos(WORLD_TYPE.DUNGEON);		
		foreach(WorldDungeonRewardData dungeon in allDungeon)
		{
			// Keeps only HELL entries whose act lies in 1..EndAct.
			if(ChapterCulling(dungeon.act) && dungeon.difficulty == DUNGEON_DIFFICULTY.HELL)
			{
				openActs.Add(dungeon);
			}
		}
				
		yield return null;
	}

	protected IEnumerator DungeonListRefresh()
	{
		// Earlier slots are removed first, so a rebuild after an act change does not stack
		// entries.
		Clear();

		ListBase.SetActive(true);
		foreach(WorldDungeonRewardData info in openActs)
		{
			// The only entries skipped are those of type WORLD_TYPE.WORLD whose act differs; every
			// other entry in openActs is listed whatever its act.
			if(info.act != SelectAct && info.world == WORLD_TYPE.WORLD)
				continue;
			GameObject newDungeonBar = UtilFunctions.MakeClone(ListBase.gameObject);
			DungeonListBaseSlot DungeonInfo = newDungeonBar.GetComponent<DungeonListBaseSlot>();
			DungeonInfo.Initialize(info);
			dungeonListInfos.Add(DungeonInfo);
		}
		ListBase.SetActive(false);

		// The grid is repositioned and the scroll view reset after cloning, so the new rows are
		// laid out from the top.
		listGrid.repositionNow = true;
		contentScrollView.ResetPosition();
		
		yield return null;
	}

	public void OnEnterPropDungeon(GameObject button)
	{
		StartCoroutine(EnterDungeonProcess(button));
	}

	IEnumerator EnterDungeonProcess(GameObject button)
	{
		DungeonListBaseSlot info = null;
		foreach(DungeonListBaseSlot each in dungeonListInfos)
		{
			// Matches the clicked button to its slot; slots whose data has act 0 are never opened.
			if(each.gameObject == button && each.dungeonData.act != 0)
			{
				info = each;
				break;
			}
		}

		if(info == null)
		{
			yield break;
		}
		
		if(info != null)
		{
			GameObject uiroot = UtilFunctions.GetUIRoot();
			if(uiroot != null)
			{
				WorldMapScript script = uiroot.GetComponent<WorldMapScript>();
				if(script)
					script.OpenBattleInfo(info.dungeonData.world, info.dungeonData.act, info.dungeonData.stage, info.dungeonData.difficulty, info.difficulty.text);
				yield break;
			}
			else
				Debug.LogWarning("[HellDungeonScript] root Null");
		}
	}

	/// <summary>
	/// Example with EndAct 5: act 5 passes, while acts 0 and 6 fail.
	/// </summary>
	public bool ChapterCulling(int act)
	{
		if(EndAct == 0)
		{
			EndAct = GameDataTable.Instance().GetLastHellDifficultAct();
		}

		if(act > 0 && act <= EndAct)
		{
			return true;
		}
		
		return false;
	}

	protected void Clear()
	{
		// GetComponentsInChildren skips inactive objects by default, so only active slots are
		// found here.
		DungeonListBaseSlot[] objs = GetComponentsInChildren<DungeonListBaseSlot>();
		foreach(DungeonListBaseSlot obj in objs)
		{
			GameObject.Destroy(obj.gameObject);
			// Destroy takes effect at the end of the frame. Renaming and hiding the object takes
			// it out of view and out of later searches at once.
			obj.gameObject.name = "DELETED";
			obj.gameObject.SetActive(false);
		}
		dungeonListInfos.Clear();
		EndAct = 0;
	}
		
	public void OnClose()
	{
		Clear();
		gameObject.SetActive(false);
	}

}
