/*
 * Fills an item drop popup from one world drop record with the item slot and name, the star and
 * grade ranges, and a list of set bonuses. RewardType03 is parsed as a per-item data id.
 * GetNewItemInformation rebuilds its result from the stored record on every read, so Initialize
 * must store the record before reading it. Set slots are cloned from the itemSetSlot template.
 */
using UnityEngine;
using CSFramework;
using CSFramework.Define;

public class ItemDropInfoScript : MonoBehaviour {
	
	public UIScrollView			setScrollView;
	public UIGrid 				setGrid;
	public UISprite				minStar;
	public UISprite				maxStar;
	public UILabel 				itemGradeValue;
	public UILabel				itemName;
	public ItemSlot				itemSlot;
	public ItemSetInfoSlot		itemSetSlot;

	/// <summary>
	/// Pairs a set type with useType, which is true when that set's per-item value is zero; such
	/// entries are skipped when the slots are built.
	/// </summary>
	public class itemSetInfo
	{
		public CSDataLibrary.ITEM_SET setType;
		public bool useType;
	}

	protected CWorldDropData worldDropData;

	public void Initialize(CWorldDropData dropData)
	{
		// A null record leaves the popup as it was.
		if (dropData == null)
			return;

		worldDropData = dropData;

		// int.Parse throws if RewardType03 is not a number.
		CItemPerData PerData = GameDataTable.Instance().GetItemPerData(int.Parse(dropData.RewardType03));

		itemSlot.Initialize(this.GetNewItemInformation);
		itemName.text = Localization.Get("Text_Item_ITEMTYPE_" + this.GetNewItemInformation.itemType.ToString());

		if(minStar != null && maxStar != null)
		{
			minStar.GetComponent<UISprite>().enabled = true;
			maxStar.GetComponent<UISprite>().enabled = true;
		}

		if(minStar && maxStar) {
			int min_star_num = PerData.GetMinStar();
			// Width scales at 19 per star, so a minimum of 3 stars gives a width of 57.
			minStar.width = min_star_num * 19;
			minStar.GetComponent<UISprite>().enabled = true;
			
			int max_star_num = PerData.GetMaxStar();
			maxStar.width = max_star_num * 19;
			maxStar.GetComponent<UISprite>().enabled = true;
		}
		
		CSDataLibrary.ITEM_GRADE minGradeId = (CSDataLibrary.ITEM_GRADE)PerData.GetMinGrade();		
		CSDataLibrary.ITEM_GRADE maxGradeId = (CSDataLibrary.ITEM_GRADE)PerData.GetMaxGrade();
		// Shows the range as two localized grade names joined by a tilde.
		itemGradeValue.text 	= Localization.Get("Text_Item_ITEMGRADE_" + minGradeId.ToString()) + " ~ " + Localization.Get("Text_Item_ITEMGRADE_" + maxGradeId.ToString());

		itemSetInfo atkSet = new itemSetInfo {setType = CSDataLibrary.ITEM_SET.SetATK, useType = (PerData.ATKPerValue == 0) ? true:false };
		itemSetInfo defSet = new itemSetInfo {setType = CSDataLibrary.ITEM_SET.SetDEF, useType = (PerData.DEFPerValue == 0) ? true:false };
		itemSetInfo hpSet = new itemSetInfo {setType = CSDataLibrary.ITEM_SET.SetHP, useType = (PerData.HPPerValue == 0) ? true:false };
		itemSetInfo criRateSet = new itemSetInfo {setType = CSDataLibrary.ITEM_SET.SetCriRate, useType = (PerData.CriRatePerValue == 0) ? true:false };
		itemSetInfo criDmgSet = new itemSetInfo {setType = CSDataLibrary.ITEM_SET.SetCriDmg, useType = (PerData.CriDmgPerValue == 0) ? true:false };
		itemSetInfo recoverySet = new itemSetInfo {setType = CSDataLibrary.ITEM_SET.SetRecovery, useType = (PerData.RecoveryPerValue == 0) ? true:false };
		itemSetInfo ignoreDefSet = new itemSetInfo {setType = CSDataLibrary.ITEM_SET.SetIgnoreDef, useType = (PerData.IgnoreDefPerValue == 0) ? true:false };
		itemSetInfo stunSet = new itemSetInfo {setType = CSDataLibrary.ITEM_SET.SetSTUN, useType = (PerData.STUNPerValue == 0) ? true:false };
		itemSetInfo atkSpeedSet = new itemSetInfo {setType = CSDataLibrary.ITEM_SET.SetAtkSpeed, useType = (PerData.AtkSpeedPerValue == 0) ? true:false };
		itemSetInfo propertySet = new itemSetInfo {setType = CSDataLibrary.ITEM_SET.SetProperty, useType = (PerData.PropertyPerValue == 0) ? true:false };

		itemSetInfo[] setList = new itemSetInfo[]{atkSet,defSet,hpSet,criRateSet,criDmgSet,recoverySet,ignoreDefSet,stunSet,atkSpeedSet,propertySet};

		// The template is switched on only while the clones are made from it, then hidden again at
		// the end.
		itemSetSlot.gameObject.SetActive(true);
		
		foreach(itemSetInfo info in setList)
		{
			if(info.useType == true)
				continue;

			GameObject obj = UtilFunctions.MakeClone(itemSetSlot.gameObject, false);
			ItemSetInfoSlot setInfoSlot = obj.GetComponent<ItemSetInfoSlot>();
			setInfoSlot.Initialize(info.setType);
		}
		
		itemSetSlot.gameObject.SetActive(false);
		
		// The scroll view is reset and the grid is told to reposition on its next update, so the
		// new slots line up.
		setScrollView.ResetPosition();
		setGrid.repositionNow = true;
	}

	public NewItemInformation GetNewItemInformation
	{
		get
		{
			// Each read parses both reward fields again and returns a new object. The item type
			// comes from RewardType02 by enum name, and the star rate and grade use the maximum
			// values.
			CItemPerData PerData = GameDataTable.Instance().GetItemPerData(int.Parse(worldDropData.RewardType03));
			
			return new NewItemInformation() {
				itemType = (CSDataLibrary.ITEM_TYPE)System.Enum.Parse(typeof(CSDataLibrary.ITEM_TYPE), worldDropData.RewardType02), 
				id = worldDropData.id,
				star_rate = PerData.GetMaxStar(), 
				grade = (CSDataLibrary.ITEM_GRADE)(int)System.Enum.Parse(typeof(CSDataLibrary.ITEM_GRADE), PerData.GetMaxGrade().ToString()), 
			};
		}
	}

	public void OnClose()
	{
		Destroy(this.gameObject);
	}
};
