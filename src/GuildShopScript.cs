/*
 * Builds and tears down the guild shop's product list. Initialize fills the grid with one cloned
 * slot per visible guild product and turns on the guild point display in the top user info.
 * OnClose destroys those slots, closes the window through UILoadManager and turns the display off
 * again.
 */
using UnityEngine;
using System.Collections.Generic;

public class GuildShopScript : MonoBehaviour {

	/// <summary>
	/// Base slot
	/// </summary>
	public GameObject baseSlot;
	
	/// <summary>
	/// Grid
	/// </summary>
	public CSUIElementViewGrid grid;
	
	/// <summary>
	/// Slot list
	/// </summary>
	protected List<GuildShopSlotScript> slotList = new List<GuildShopSlotScript>();

    /// <summary>
    /// MyTopInfo
    /// </summary>
    public MyInfoScript myTopInfoScript;
	
	/// <summary>
	/// Initialize
	/// </summary>
	public void Initialize() {
		// Slots are built before the top info lookup, so the list appears even when no
		// MyInfoScript is found.
		Refresh ();

        if (!myTopInfoScript)
        {
            myTopInfoScript = UtilFunctions.GetUIRoot().GetComponentInChildren<MyInfoScript>();
        }

        if (myTopInfoScript)
        {
            myTopInfoScript.ToggleGuildPointCost(true);
        }
	}
	
	/// <summary>
	/// Refresh
	/// </summary>
	protected void Refresh() {
		CProductData[] datas = GameDataTable.Instance().GetProductDatas (CProductData.SHOP_TYPE.GUILD);
		// If the product table returns null, the grid and existing slots are left untouched.
		if (datas == null) {
			return;
		}
		grid.Initialize ();
		// The template is active only while cloning, so the clones start active and the template
		// itself stays hidden in the grid.
		baseSlot.SetActive (true);
        foreach (var data in datas) {
			
			if(!data.visibleType){
				continue;
			}
			
			GameObject obj = UtilFunctions.MakeClone (baseSlot);
			GuildShopSlotScript script = obj.GetComponent<GuildShopSlotScript>();
			script.Initialize(data);
			slotList.Add(script);
		}
		
		baseSlot.SetActive (false);
		grid.Reposition ();
		grid.scrollView.ResetPosition();
	}
	
	
	/// <summary>
	/// Clear
	/// </summary>
	protected void Clear(){
		foreach (var slot in slotList) {
			slot.gameObject.SetActive(false);
			grid.RemoveItem(slot.gameObject);
			Destroy(slot.gameObject);
		}
		slotList.Clear ();
	}

	
	
	/// <summary>
	/// Close Callback
	/// </summary>
	public void OnClose () {
		Clear ();
		UILoadManager.Instance ().Close (this.gameObject);

        if (myTopInfoScript)
        {
            myTopInfoScript.ToggleGuildPointCost(false);
        }
	}
}
