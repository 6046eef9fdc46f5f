/*
 * Manages the grinding panel for one selected item. Initialize shows the item and sets the
 * max-grinding widgets and the reset and grind buttons. SetGrinder adds a chosen grinder stone,
 * previews the next grinding step and shows its gold price. OnGrinder runs GrinderProcess, which
 * validates, asks for confirmation, sends the grinding request, reloads the item and clears the
 * stone selection. OnReset opens the reset popup, and OnClose clears the selection and returns the
 * equipment screen to grinder mode.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class GrinderScript : MonoBehaviour {	

	/// <summary>
	/// UIDs of the item being ground and of the chosen grinder stone; 0 means none is chosen.
	/// </summary>
	public long SelectedItemUID = 0;
	public long SelectedGrinderUID = 0;	

	public ItemSlot SelectItemSlot;	
	
	public GrinderSlot SelectGrinderSlot;
	public GrinderSlot MaterialGrinderSlot;
	
	public UILabel GrinderPrice;
	public HeroEquipmentScript heroEquipmentScript;
	public GameObject GrinderWidget;
	public GameObject MaxGrinderWidget;
	
	/// <summary>
	/// Cached from the item by MaxChecking and exposed through IsMaxGrinding.
	/// </summary>
	protected bool bMaxGrinding = false;
	
	public GrinderResetScript ResetScript; 
	
	/// <summary>
	/// Each real button has a disabled twin, and the two setters below keep exactly one of each
	/// pair active.
	/// </summary>
	public GameObject GrinderBtn;		
	public GameObject ResetBtn;	
	public GameObject DisableGrinderBtn;		
	public GameObject DisableResetBtn;		
	
	
	
	/// <summary>
	/// Blocks a second grind while GrinderProcess runs; every exit of that coroutine sets it back
	/// to true.
	/// </summary>
	private bool BtnInit = true;
	
	public void Initialize(ItemSlot slot)
	{
		GrinderPrice.text = "0";
		
		MaterialGrinderSlot.gameObject.SetActive(false);
		ResetScript.gameObject.SetActive(false);
		
		// SelectItemSlot is filled first because the three checks below read its CurrentInfo.
		SelectItemSlot.Initialize(slot.CurrentInfo);
		SelectedItemUID  = slot.CurrentInfo.id;
		
		MaxChecking();
		IsResetable();
		IsGrindingable();
	}
	
	protected void MaxChecking()
	{
		if(SelectItemSlot.CurrentInfo.IsMaxGrinding)
		{
			bMaxGrinding = true;
			
			GrinderWidget.gameObject.SetActive(false);
			MaxGrinderWidget.gameObject.SetActive(true);
		}	
		else
		{
			bMaxGrinding = false;
			
			GrinderWidget.gameObject.SetActive(true);
			MaxGrinderWidget.gameObject.SetActive(false);
		}			
	}
	
	/// <summary>
	/// The grind button is enabled only when the item is below max grinding and a stone is chosen.
	/// </summary>
	protected void IsGrindingable()
	{
		// 최고 단계
		if(SelectItemSlot.CurrentInfo.IsMaxGrinding)
		{
			GrinderBtnAtctive(false);
			return ;
		}					
		
		// 연마석 지정 안됨
		if(SelectedGrinderUID == 0)
		{
			GrinderBtnAtctive(false);
			return;
		}									
				
		GrinderBtnAtctive(true);
	}
	
	protected void IsResetable()
	{
		// Reset is offered once the item has been ground at least once.
		if(SelectItemSlot.CurrentInfo.GrinderCount > 0)
		{
			ResetBtnActive(true);
		}
		else
		{
			ResetBtnActive(false);
		}
	}
	
	protected void GrinderBtnAtctive( bool actitve )
	{
		GrinderBtn.SetActive(actitve);
		DisableGrinderBtn.SetActive(!actitve);		
	}
	
	protected void ResetBtnActive( bool actitve )
	{
		ResetBtn.SetActive(actitve);
		DisableResetBtn.SetActive(!actitve);		
	}
	
	public bool IsMaxGrinding
	{
		get { return bMaxGrinding; }
	}
	
	public void SetGrinder(GrinderSlot slot)
	{
		// A null slot, or one without data, is ignored. The item preview is set to its current
		// grinding count plus one, so an item ground twice previews step 3.
		if (slot == null || slot.CurrentInfo == null)
			return;
		
		SelectGrinderSlot.Initialize(slot.CurrentInfo);		
		SelectedGrinderUID  = slot.CurrentInfo.id;	
		
		SelectItemSlot.SetGrindingViewOption( SelectItemSlot.CurrentInfo.GrinderCount + 1);
		
		MaterialGrinderSlot.gameObject.SetActive(true);		
		MaterialGrinderSlot.Initialize(slot.CurrentInfo);
		GrinderPrice.text = UtilFunctions.GetMoneyUnit( slot.CurrentInfo.GrinderGold );
		
		IsGrindingable();
	}
	
	public void OnClose()
	{
		gameObject.SetActive(false);
		// The stone is deselected in the inventory before SelectedGrinderUID is cleared, because
		// that call needs the UID.
		heroEquipmentScript.itemInventory.SelectGrinder(SelectedGrinderUID, false);
		heroEquipmentScript.CurrentMode = HeroEquipmentScript.MenuMode.GRINDER;
		SelectGrinderSlot.Initialize((GrinderSlot)null);
		SelectedGrinderUID = 0;		
		SelectedItemUID = 0;
		MaterialGrinderSlot.gameObject.SetActive(false);
	}
	
	public void OnGrinder()
	{
		if(!BtnInit)
			return;
		
		BtnInit = false;
		StartCoroutine( GrinderProcess() );	
	}
	
	protected IEnumerator GrinderProcess()
	{		
		#region Grinder Check
		
		// 연마석 지정 안됨
		if(SelectedGrinderUID == 0)
		{
			yield return MessageBox.ShowOk("Not Select", (bool _)=>{return;}, "Text_OK");
			BtnInit = true;
			yield break;		
		}				
		
		// 최고 단계
		if(SelectItemSlot.CurrentInfo.IsMaxGrinding)
		{
			yield return MessageBox.ShowOk("Text_Grinder_IsMax", (bool _)=>{return;}, "Text_OK");
			BtnInit = true;
			yield break;		
		}
		
		// 비용부족
		int price = SelectGrinderSlot.CurrentInfo.GrinderGold;
		if(price > UserDataManager.Instance().userinfo.gold)
		{
			yield return MessageBox.ShowOk("Text_Grinder_NotEnoughGold", (bool _)=>{return;}, "Text_OK");
			BtnInit = true;
			yield break;		
		}		
		
		bool bOK = false;
		// The callback's value is inverted, so a false result from the yes/no box counts as
		// consent.
		yield return MessageBox.ShowYesNo("Text_Grinding_warning", (bool b)=>{bOK = !b;}, null);
		
		if(bOK == false)
		{
			BtnInit = true;
			yield break;			
		}
		
		#endregion
		
		yield return StartCoroutine( UserDataManager.Instance().GrindingItem( SelectedItemUID, SelectedGrinderUID) );
	
		// The item is re-read from ITEMS by its UID after the request, so the slot shows the
		// updated data; the grinding preview set in SetGrinder is replaced with -1.
		NewItemInformation targetInfo = UserDataManager.Instance().ITEMS[SelectedItemUID];		
		SelectItemSlot.Initialize(targetInfo);
		SelectItemSlot.SetGrindingViewOption(-1);
		
		// The stone selection is cleared here, so IsGrindingable below disables the grind button.
		SelectGrinderSlot.Initialize((GrinderSlot)null);
		SelectedGrinderUID  = 0;	
		MaterialGrinderSlot.gameObject.SetActive(false);
		
		heroEquipmentScript.RefreshGrinder(targetInfo.set_type, false);
		heroEquipmentScript.RefreshEquipSlots();
				
		MaxChecking();
		IsGrindingable();
		IsResetable();
		BtnInit = true;
		yield return null;
	}
	
	public void OnReset()
	{	
		// Locked items are refused with a message before the reset popup opens.
		if(SelectItemSlot.CurrentInfo.is_lock == true)
		{
			MessageBox.ShowOk("Text_Grinder_Reset_ItemIsLock", (bool _)=>{return;}, "Text_OK");
			return;
		}
		
		ResetScript.gameObject.SetActive(true);
		ResetScript.Initialize(SelectItemSlot);
	}
	
	/// <summary>
	/// Clears the stone selection and the price, which leaves the grind button disabled.
	/// </summary>
	public void SelectGrinderSlotSelled()
	{
		MaterialGrinderSlot.Initialize((GrinderSlot)null);
		MaterialGrinderSlot.gameObject.SetActive(false);		
		SelectedGrinderUID  = 0;	
		SelectGrinderSlot.Initialize((GrinderSlot)null);		
		GrinderPrice.text = "0";
				
		IsGrindingable();
	}
}
