/*
 * Runs the grinding reset for one item. Initialize shows the item, the fixed 200 soul-coin price
 * and the player's balance. OnReset starts ResetProcess, which checks the balance, asks for
 * confirmation, sends the reset, rebuilds the item from refreshed data, hands it to the parent
 * GrinderScript and then hides this popup.
 */
using UnityEngine;
using System.Collections;

public class GrinderResetScript : MonoBehaviour {
	
	public ItemSlot TargetSlot;	
	
	public UILabel price;		
	public UILabel mySoulCoin;
	
	/// <summary>
	/// Blocks a second press while ResetProcess is running.
	/// </summary>
	private bool BtnInit = true;
	
	public void Initialize(ItemSlot slot)
	{				
		TargetSlot.Initialize (slot.CurrentInfo);
		TargetSlot.SetGrindingViewOption(0);
		
		if(price)
		{
			price.text = UtilFunctions.GetMoneyUnit( 200 );	
		}
		
		if(mySoulCoin)
		{
			mySoulCoin.text = UtilFunctions.GetMoneyUnit( UserDataManager.Instance().userinfo.soulcoin );
		}
	}
	
	public void OnReset()
	{
		if(!BtnInit)
			return;
		
		BtnInit = false;
		StartCoroutine( ResetProcess() );
	}
	
	protected IEnumerator ResetProcess()
	{		
		if(200 > UserDataManager.Instance().userinfo.soulcoin)
		{
			yield return MessageBox.ShowOk ("Text_Grinder_Reset_NotEnoughCash", (bool _)=>{return;}, "Text_OK");
			BtnInit = true;
			yield break;
		}	

		
		bool bOK = false;
		// The callback's value is inverted, so a false result from the yes/no box counts as
		// consent.
		yield return MessageBox.ShowYesNo("Text_Grinder_Reset_warning2", (bool b)=>{bOK = !b;}, null);
		
		if(bOK == false)
		{
			BtnInit = true;
			yield break;
		}
				
		yield return StartCoroutine( UserDataManager.Instance().ItemGrinderReset( TargetSlot.CurrentInfo.id) );
		
		ItemSlot slot = new ItemSlot();
		NewItemInformation itemInfo = UserDataManager.Instance().newItemInfo[TargetSlot.UID];
		if(itemInfo == null)
		{
			Debug.LogError("ItemInfo Not Find");
			yield break;
		}
		slot.Initialize(itemInfo);
		
		// The parent grinder panel is reinitialized with the reset item and the equipment slots
		// are refreshed before this popup closes.
		GrinderScript GrinderScript =  GetComponentInParent<GrinderScript>();
		
		if(GrinderScript)
		{
			GrinderScript.Initialize(slot);			
			GrinderScript.heroEquipmentScript.RefreshEquipSlots();	
			
			OnCancel();
		}
		
		BtnInit = true;
		yield return null;
	}
	
	public void OnCancel()
	{
		gameObject.SetActive(false);
	}
}
