using UnityEngine;
using System.Collections;
using System.Collections.Generic;


/// <summary>
/// Lists world boss rewards with one slot per reward table entry, each cloned from BaseSlot.
/// Initialize shows the scroll view and starts InitProcess. InitProcess builds slots only while the
/// list is empty, so reopening reuses them until Clear destroys them. Onclose only hides the panel
/// and keeps the slots.
/// </summary>
public class WorldBossRankRewardListScript : MonoBehaviour {

	public CSUIElementViewGrid ListGrid;
	public GameObject BaseSlot;

	protected List<WorldBossRankRewardSlotScript> ListSlot = new List<WorldBossRankRewardSlotScript>();

	
	public void Initialize()
	{
		if(!ListGrid.scrollView.gameObject.activeSelf)
		{
			ListGrid.scrollView.gameObject.SetActive(true);
		}
		
		StartCoroutine(InitProcess());    
	}
	protected IEnumerator InitProcess()
	{
		CWorldBossReward[] InfoArr = GameDataTable.Instance().GetWorldBossRewardArr();
		// A missing reward table ends the process with no slots built.
		if(InfoArr == null)
		{
			yield break;
		}
		if(ListSlot.Count == 0)
		{
			ListGrid.Initialize();
			// The template is active while it is cloned and is hidden again afterwards.
			BaseSlot.gameObject.SetActive(true);
			for(int i =0;i<InfoArr.Length;i++)
			{
				GameObject newBase = UtilFunctions.MakeClone(BaseSlot);
				WorldBossRankRewardSlotScript slot = newBase.GetComponent<WorldBossRankRewardSlotScript>();
				slot.Initialize(InfoArr[i]);
				ListSlot.Add(slot);
			}
			BaseSlot.gameObject.SetActive(false);
			
			ListGrid.Reposition();
			ListGrid.scrollView.ResetPosition();	
		}
		yield return null;
	}
	public void Clear()
	{
		//Destroy rank slot list
		foreach (WorldBossRankRewardSlotScript slot in ListSlot)
		{
			// toggle base slot 
			if (slot == BaseSlot)
				continue;
			
			slot.gameObject.SetActive(false);
			Destroy(slot.gameObject);
		}

		ListSlot.Clear();
	}

	public void Onclose()
	{
		gameObject.SetActive(false);
	}
}
