/*
 * Shows one item set's icon, name and localized description, choosing the icon by matching each
 * sprite object's name against the set type.
 */
using UnityEngine;
using CSFramework;
using CSFramework.Define;

public class ItemSetInfoSlot : MonoBehaviour {
	
	public UISprite[] 	setIcon;
	public UILabel		setLabel;
	public UILabel		setInfoLabel;
	
	public void Initialize(CSDataLibrary.ITEM_SET setType)
	{
		if(setType == CSDataLibrary.ITEM_SET.None)
			return;
		
		foreach(UISprite sprite in setIcon)
		{
			// The part after the first underscore is compared to the enum name, so an object named
			// Icon_SetATK shows only for SetATK; a name with no underscore throws.
			string spriteType = sprite.gameObject.name.Split(new char[]{'_'})[1];
			
			if(spriteType == setType.ToString())
				sprite.gameObject.SetActive(true);
			else
				sprite.gameObject.SetActive(false);
		}
		
		if(setLabel != null)
		{
			setLabel.text = Localization.Get("Text_Item_ITEMSET_" + setType.ToString());
		}
		
		if(setInfoLabel != null)
		{
			var mySetData = GameDataTable.Instance().GetItemSetInfo(setType);
			
			var setInfoStr = Localization.Get("Text_Item_ITEMSET_" + setType.ToString() + "_DESC");
			var setMessage = string.Format(setInfoStr, mySetData.SetForm, mySetData.Value1 * 100f, mySetData.Value2);
			
			setInfoLabel.text = setMessage;
		}
	}
};
