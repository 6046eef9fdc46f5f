/*
 * Fills one buff slot's labels and icon from a BUFF_INFO. The value text and the icon sprite and
 * size depend on whether the entry is EXP or GOLD.
 */
using UnityEngine;

public class BuffSlotScript : MonoBehaviour
{
	protected BuffPanelScript.BUFF_INFO info = null;

	public UILabel title;
	public UILabel value;
	public UILabel remain;
	
	public UISprite icon;
	
	public void Initialize(BuffPanelScript.BUFF_INFO _info)
	{
		info = _info;
		
		if(info.type == BuffPanelScript.VALUE_TYPE.EXP)
		{
			value.text = Localization.Format("Text_Buff_EXP", info.value);
			icon.spriteName = "EXPX01";
			icon.SetDimensions(96, 128);
		}
		else if(info.type == BuffPanelScript.VALUE_TYPE.GOLD)
		{
			value.text = Localization.Format("Text_Buff_GOLD", info.value);
			icon.spriteName = "GOLD00";
            icon.SetDimensions(162, 144);
		}
		
		// Only whole days and hours are shown, so 1 day 5 h 40 min displays as 1 and 5. A value
		// below one hour shows 0 and 0.
		remain.text = Localization.Format("Text_Buff_Remain", info.REMAIN_TIME.Days, info.REMAIN_TIME.Hours);
		
		// The title key is built from the category, for example "Text_Buff_EXP_BONUS" for the exp
		// bonus.
		title.text = Localization.Get("Text_Buff_" + info.category); 
	}
}
