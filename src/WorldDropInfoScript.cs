/*
 * Fills a drop-information panel for one world, act and difficulty. It first titles the panel with
 * localized act and difficulty names and removes the slots made by the previous call. It then
 * clones a rune-type, an item-set and a hero slot template once per entry of the drop data built
 * by GameDataTable. Rune and set clones are tracked in dropInfoSlots and hero clones in heroSlots,
 * so the next Initialize can remove them all. Closing is passed to the WorldMapScript on the UI
 * root.
 */
using UnityEngine;
using System.Collections.Generic;
using CSDataLibrary;

public class WorldDropInfoScript : MonoBehaviour 
{
	/// <summary>
	/// Rune-type and item-set clones live in this list together; both are cleared the same way.
	/// </summary>
	List<GameObject> dropInfoSlots = new List<GameObject>();
	List<GameObject> heroSlots = new List<GameObject>();
	
	public UILabel stageName;

	public UIScrollView setScroll;
	public UIGrid setGrid;
	public UIScrollView heroScroll;
	public UIGrid heroGrid;
	public ItemSetInfoSlot setSlot;
	public RuneTypeInfoSlot runeTypeSlot;
	public HeroSlot heroSlot;

	protected WORLD_TYPE world;
	protected int act;
	protected DUNGEON_DIFFICULTY difficult;

	public void Initialize(WORLD_TYPE world, int act, DUNGEON_DIFFICULTY difficult)
	{
		this.world = world;
		this.act = act;
		this.difficult = difficult;

		// Act 2 gives the key "Text_StageName_Act_2". The difficulty key uses the enum member's
		// name.
		string stage_name_prefix = "Text_StageName_Act_" + this.act.ToString();
		string difficulty_name_prefix = "Text_Difficulty_" + this.difficult.ToString();
		
		stageName.text = Localization.Get (stage_name_prefix) + " - " + Localization.Get (difficulty_name_prefix);
		
		//목록 정리
		foreach (GameObject go in dropInfoSlots) {
			// Destroy only takes effect at the end of the frame, so the clone is deactivated and
			// renamed first. This drops it from view and from the grid layout immediately.
			go.gameObject.SetActive(false);
			go.gameObject.name = "Deleted";
			Destroy(go.gameObject);
		}
		dropInfoSlots.Clear();
		
		foreach (GameObject go in heroSlots) {
			go.gameObject.SetActive(false);
			go.gameObject.name = "Deleted";
			Destroy(go.gameObject);
		}
		heroSlots.Clear();

		//룬 정보 만들기
		CWorldDropInfo dropInfo = GameDataTable.Instance ().BuildDropData (this.world, this.act, this.difficult);

		// The template is switched on only while cloning and off afterwards, so the template
		// itself stays hidden.
		runeTypeSlot.gameObject.SetActive (true);
		foreach (RUNE_TYPE type in dropInfo.rune_typeList) {
			GameObject cloneObj = UtilFunctions.MakeClone (runeTypeSlot.gameObject);
			RuneTypeInfoSlot cloneSetSlot = cloneObj.GetComponent<RuneTypeInfoSlot>();
			cloneSetSlot.Initialize(type);
			dropInfoSlots.Add(cloneObj);
		}
		runeTypeSlot.gameObject.SetActive (false);

		//셋 정보 만들기
		setSlot.gameObject.SetActive (true);
		foreach (ITEM_SET set in dropInfo.item_setList) {
			GameObject cloneObj = UtilFunctions.MakeClone (setSlot.gameObject);
			ItemSetInfoSlot cloneSetSlot = cloneObj.GetComponent<ItemSetInfoSlot>();
			cloneSetSlot.Initialize(set);
			dropInfoSlots.Add(cloneObj);
		}
		setSlot.gameObject.SetActive (false);

		//영웅 정보 만들기
		List<CHeroData> sortList = new List<CHeroData>();
		// sortList now refers to dropInfo.hero_List itself, so the Sort below reorders that list
		// in place.
		sortList = dropInfo.hero_List;

		// sort
		sortList.Sort((x, y) => {
			// Higher StartStarRate comes first: 5 against 3 returns -1. Ties return 0, and
			// List.Sort is unstable, so equal-rated heroes have no fixed order.
			int a = x.StartStarRate;
			int b = y.StartStarRate;

			if( a == b)
			{
				return 0;
			}
			else if( a > b )
			{
				return -1;
			}
			else
			{
				return 1;
			}
        });

		heroSlot.gameObject.SetActive (true);
		foreach (CHeroData hero in sortList) {
			GameObject cloneObj = UtilFunctions.MakeClone (heroSlot.gameObject);
			HeroSlot cloneHeroSlot = cloneObj.GetComponent<HeroSlot>();
			// Each hero is shown at level 1 with its starting star rate.
			cloneHeroSlot.Initialize(hero.vnum, 1, hero.StartStarRate, true, false, false, false);
			heroSlots.Add(cloneObj);
		}
		heroSlot.gameObject.SetActive (false);

		// Scroll positions are reset and the grids marked for relayout after all clones exist, so
		// the new slots get arranged from the start of each list.
		setScroll.ResetPosition ();
		setGrid.repositionNow = true;
		heroScroll.ResetPosition ();
		heroGrid.repositionNow = true;
	}

	public void OnClose()
	{
		WorldMapScript w = UtilFunctions.GetUIRoot().GetComponent<WorldMapScript>();
		if (w) {
			w.CloseWorldDropInfo();
		}
	}


}
