/*
 * Shows one tenderer's name in a label; does nothing without a label.
 */
using UnityEngine;

public class GuildAuctionTendererSlot : MonoBehaviour 
{
    public UILabel uiLabelName;

	public void SetName(string name)
    {
        if (uiLabelName == null)
        { 
            return;
        }
        uiLabelName.text = name;
    }
}
