/*
 * Keeps hero or scenario hero data for a grid of HeroSlot children. Whenever new data arrives, it
 * removes every slot except the slotBase template. Initialize clears bInitialized, so the next
 * parameterless UpdateGrid passes the stored character list on once; later calls return until
 * Initialize runs again.
 */
using UnityEngine;
using System.Collections.Generic;

public class HeroGridScript : MonoBehaviour
{
	[System.Serializable]
	public struct CellWidthHeight
	{
		public int width;
		public int height;
	}

	public enum MainSortInfo
	{
		Sort_Prop,
	}

	public enum SubSortInfo
	{
		Sort_Latest,
		Sort_Faster,
	}
	
	public MainSortInfo currentMainSort;
	public SubSortInfo currentSubSort;
	public HeroSlot slotBase;
	public CellWidthHeight[] cellSizes;
	protected int selectedGridSize;

	protected bool bInitialized = false;
	
	protected List<CharacterInformation> heroInfos = new List<CharacterInformation>();
	protected List<ScenarioHeroInformation> scenarioHeroInfos = new List<ScenarioHeroInformation>();
	
	/// <summary>
	/// Index into cellSizes, clamped to the last entry and forced to 0 when there are no sizes;
	/// values below 0 are not raised.
	/// </summary>
	public int SELECTED_GRID
	{ 
		get { return selectedGridSize; }
		set
		{
			if (cellSizes == null || cellSizes.Length == 0) {
				selectedGridSize = 0;
				return;
			}

			selectedGridSize = Mathf.Min(cellSizes.Length - 1, value);
		}
	}
	
	public void Initialize(CharacterInformation[] heroes)
	{
		heroInfos.Clear();
		heroInfos.AddRange(heroes);
		
		slotBase.gameObject.SetActive(false);
		foreach (HeroSlot slot in GetComponentsInChildren<HeroSlot>()) {
			if (slot != slotBase) {
				// Destroy is deferred to the end of the frame, so the slot is renamed and hidden
				// at once.
				slot.gameObject.name = "Deleted";
				slot.gameObject.SetActive(false);
				Destroy(slot.gameObject);
			}
		}

		bInitialized = false;
	}
	
	public void Initialize(ScenarioHeroInformation[] scenarioHeroes)
	{
		scenarioHeroInfos.Clear();
		scenarioHeroInfos.AddRange(scenarioHeroes);
		
		slotBase.gameObject.SetActive(false);
		foreach (HeroSlot slot in GetComponentsInChildren<HeroSlot>()) {
			if (slot != slotBase) {
				slot.gameObject.name = "Deleted";
				slot.gameObject.SetActive(false);
				Destroy(slot.gameObject);
			}
		}

		bInitialized = false;
	}

	public void UpdateGrid()
	{
		if (bInitialized)
			return;
		UpdateGrid(heroInfos.ToArray());
		bInitialized = true;
	}

	/// <summary>
	/// Unlike Initialize, this leaves the stored data and bInitialized unchanged.
	/// </summary>
	public void Clear()
	{
		foreach (HeroSlot slot in GetComponentsInChildren<HeroSlot>()) {
			if (slot != slotBase) {
				slot.gameObject.name = "Deleted";
				slot.gameObject.SetActive(false);
				Destroy(slot.gameObject);
			}
		}
	}
	
	public void UpdateGrid(CharacterInformation[] heroes)
	{
	}
}
