/*
 * Builds the hero advent event screen. After refreshing user, world and open-dungeon data, it
 * turns the advent dungeon table into one tab per act, and a selected tab into a list of that
 * act's dungeon slots. openActs holds the dungeons kept by InitializeProcess, and FindDungeon
 * filters it for each tab. Tabs and slots are clones of hidden templates, tracked in lists so they
 * can be destroyed on rebuild. A closed event shows a message and returns to the lobby, and
 * entering a slot opens battle info on the world map.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class HeroAdventScript : MonoBehaviour {
	public GameObject actToggleTemplate;
	public UIScrollView menuScrollView;
	public UIScrollView ContentScrollView;
	public UIGrid listGrid;
	public GameObject SlotBase;
	public UIGrid actGrid;
	
	protected List<GameObject> actToggles = new List<GameObject>();
	protected List<DungeonListBaseSlot> dungeonListInfos = new List<DungeonListBaseSlot>();
	
	protected List<WorldDungeonRewardData> openActs = new List<WorldDungeonRewardData>();
	protected System.DateTime openTime = System.DateTime.MinValue;
	protected System.DateTime closeTime = System.DateTime.MaxValue;
	
	/// <summary>
	/// Set while InitializeProcess runs so a second call exits at once; cleared on completion or
	/// when the event is found closed.
	/// </summary>
	protected bool bInitializeing = false;
	
	public void Initialize()
	{
		StartCoroutine(InitializeProcess());
	}
	
	/// <summary>
	/// When the advent event is off, shows a closed message, goes back to the lobby and returns
	/// false.
	/// </summary>
	protected bool CheckHeroAdventDungeon()
	{
		if (UserDataManager.Instance().IS_HEROADVENT == false)
		{
			MessageBox.ShowOk("Text_HeroAdvent_Closed", delegate(bool ret) {}, null, 10000); 
			bInitializeing = false;
			ToLobby();
			return false;
		}
		return true;
	}
	
	protected void ClearMenus()
	{
		foreach(GameObject go in actToggles)
		{
			if(go != null)
			{
				go.gameObject.SetActive(false);
				Destroy(go.gameObject);
			}
		}
		actToggles.Clear();
		
		foreach(DungeonListBaseSlot go in dungeonListInfos)
		{
			if(go != null)
			{
				go.gameObject.SetActive(false);
				Destroy(go);
			}
		}
		dungeonListInfos.Clear();

		menuScrollView.ResetPosition();
	}
	
	protected IEnumerator InitializeProcess()
	{
		if (bInitializeing) yield break;
		bInitializeing = true;

		SlotBase.gameObject.SetActive(false);
		actToggleTemplate.SetActive(false);
		ClearMenus();
		
		GameObject loading = UtilFunctions.GetLoadingProgress(0);

		yield return StartCoroutine(UserDataManager.Instance().UpdateInfo());
		yield return StartCoroutine(UserDataManager.Instance().GetWorldInfo(WORLD_TYPE.ADVENT));
		yield return StartCoroutine(UserDataManager.Instance().GetDungeonOpenInfo(WORLD_TYPE.ADVENT));

		if (!CheckHeroAdventDungeon())
		{
			loading.SendMessage("SetDestroy");
			yield break;
		}
		
		WorldDungeonRewardData[] allDungeon = GameDataTable.Instance().GetDungeonInfos(WORLD_TYPE.ADVENT);
		openActs.Clear();
		List<int> OpenMenuList = new List<int>();
		HashSet<int> hasAct = new HashSet<int>();
		// A dungeon is kept if it has stage info or its act was already registered, and only
		// stage-1 entries register acts and make tabs. Example: if act 5 stage 1 has stage info,
		// act 5 stage 2 is kept without it; if stage 1 lacks it, a later act 5 stage with info is
		// kept but gets no tab. The result depends on table order.
		foreach (WorldDungeonRewardData dungeon in allDungeon)
		{		
			StageInfo stage = UserDataManager.Instance().GetStageInfo(dungeon.world, dungeon.act, dungeon.stage, dungeon.difficulty);
			if (!hasAct.Contains(dungeon.act) && stage == null)
				continue;
			
			openActs.Add(dungeon); 
			
			if (dungeon.stage == 1) 
			{
				if (!hasAct.Contains(dungeon.act))
				{
					OpenMenuList.Add(dungeon.act);
					hasAct.Add(dungeon.act);
				}
			}
		}

		// The template is active only while cloning so the clones start active.
		actToggleTemplate.SetActive(true);
		foreach (int v in OpenMenuList)
		{
			GameObject newActToggle = UtilFunctions.MakeClone(actToggleTemplate);
			newActToggle.name = v.ToString();
			UILabel[] labels = newActToggle.GetComponentsInChildren<UILabel>();
			foreach(UILabel label in labels) 
			{
				// Acts at or above 900000 show the raw act number instead of a localized name.
				if(v >= 900000)
				{
					label.text = v.ToString();
				}
				else
				{
					label.text = Localization.Get("Text_StageName_AdventHero_" + v.ToString());
				}
			}
			actToggles.Add(newActToggle);
		}
		actToggleTemplate.SetActive(false);
		actGrid.Reposition();

		// The tab saved under LastAdventTap is preferred, falling back to the first tab.
		GameObject firstToggle = actToggles.Find(delegate(GameObject obj) { return obj.name == PlayerPrefsScript.GetInt("LastAdventTap", 0).ToString(); });
		if (firstToggle == null)
		{
			firstToggle = actToggles.Count > 0 ? actToggles[0] : null;
		}

		if (firstToggle != null)
		{
			UIToggle toggle = firstToggle.GetComponent<UIToggle>();
			// An off toggle is switched on; one already on is loaded by calling OnToggleDungeon
			// directly, since its value does not change.
			if (toggle.value == false)
			{
				toggle.value = true;
			}
			else
			{
				OnToggleDungeon(toggle);
			}
		}
		else
		{
			// With no tabs the event state is checked again before finishing.
			if (!CheckHeroAdventDungeon())
			{
				loading.SendMessage("SetDestroy");
				yield break;
			}
		}

		loading.SendMessage("SetDestroy");
		bInitializeing = false;
		yield return null;
	}
	
	public void OnToggleDungeon(UIToggle toggle)
	{
		if (toggle.value)
		{
			UISoundManager.Instance().PlaySound(UISoundManager.UISOUNDKEY.UI_BtTouch);
			// Toggle names are the act numbers given when the tabs were cloned.
			WorldDungeonRewardData[] world = FindDungeon(int.Parse(toggle.name));
			InitLists(world);
		}
	}

	public void OnEnterHeroAdvent(GameObject button)
	{
		EnterDungeonProcess(button);
	}
	
	private void EnterDungeonProcess(GameObject button)
	{
		DungeonListBaseSlot listSlot = null;
		foreach(DungeonListBaseSlot gObj in dungeonListInfos)
		{
			// Only the slot whose object is the pressed button and whose act is non-zero is
			// entered.
			if(gObj.gameObject == button && gObj.dungeonData.act != 0)
			{
				listSlot = gObj;
				break;
			}
		}
		
		if(listSlot == null)
			return;	
		
		if(listSlot != null)
		{
			GameObject root_obj = UtilFunctions.GetUIRoot();
			if(root_obj != null)
			{
				WorldMapScript worldmap_script = root_obj.GetComponent<WorldMapScript>();
				if(worldmap_script)
				{
					worldmap_script.OpenBattleInfo(listSlot.dungeonData.world, listSlot.dungeonData.act, listSlot.dungeonData.stage, listSlot.dungeonData.difficulty, listSlot.difficulty.text);
				}
			}
		}	
	}
	
	protected void InitLists(WorldDungeonRewardData[] dungeons) 
	{
		// Old slots are renamed and deactivated as well as destroyed, because Destroy waits until
		// the frame ends.
		foreach (DungeonListBaseSlot obj in dungeonListInfos)
		{
			if(SlotBase == obj)
				continue;
			Destroy(obj.gameObject);
			obj.gameObject.name = "DELETED";
			obj.gameObject.SetActive(false);
		}
		dungeonListInfos.Clear();
		
		if (dungeons == null)
			return;
		
		SlotBase.SetActive(true);

		foreach (WorldDungeonRewardData data in dungeons)
		{
			GameObject newObj = UtilFunctions.MakeClone(SlotBase.gameObject);
			DungeonListBaseSlot listSlot = newObj.GetComponent<DungeonListBaseSlot>();
			listSlot.Initialize(data);
			dungeonListInfos.Add(listSlot);
		}
		SlotBase.SetActive(false);
		
		listGrid.repositionNow = true;
		ContentScrollView.ResetPosition();

		UpdateFaces();
	}
	
	/// <summary>
	/// Returns the kept dungeons of one act and stores the open and close times of the last of them
	/// that has stage info.
	/// </summary>
	protected WorldDungeonRewardData[] FindDungeon(int Act)
	{
		WorldDungeonRewardData[] result = openActs.Where(act => act.act == Act).ToArray();
		foreach (WorldDungeonRewardData dungeon in result)
		{
			StageInfo stage = UserDataManager.Instance().GetStageInfo(dungeon.world, dungeon.act, dungeon.stage, dungeon.difficulty);
			if (stage != null)
			{
				openTime = stage.openDate;
				closeTime = stage.closeDate;
			}
		}
		
		return result;
	}

	/// <summary>
	/// Assigns face textures only to slots that have none yet.
	/// </summary>
	protected void UpdateFaces()
	{
		LoadFaceIcons loader = UtilFunctions.GetTextureLoader();
		foreach (DungeonListBaseSlot listSlot in dungeonListInfos)
		{
			if (listSlot.face.mainTexture == null)
			{
				Texture tex = loader.GetFace(listSlot.face_path);
				listSlot.face.mainTexture = tex;
			}
		}
	}
	
	public void ToLobby()
	{
		WorldMapScript worldmap_script = UtilFunctions.GetUIRoot().GetComponent<WorldMapScript>();
		if (worldmap_script)
		{
			worldmap_script.CloseEventDungeon();
		}
	}
}
