/*
 * Shows a ranked list of guild members' offence results in a scroll grid, reusing row objects
 * between calls. Rows are cloned from BaseItem only when the list grows, and extra rows are hidden
 * rather than destroyed.
 */
using System.Collections.Generic;
using UnityEngine;
using Assets.script.Guild.GuildWar;

public class GuildWarMemberOffenceInfoList : MonoBehaviour
{
	public CSUIElementViewGrid Grid;
	public GameObject BaseItem;

	List<GameObject>	gridItemList	= new List<GameObject>();

	public void Initialize(List<MemberOffenceInfo> members)
	{
		// The template is active while rows are cloned and hidden afterwards, so only the rows
		// stay visible.
		BaseItem.SetActive(true);
		for (int i = 0; i < members.Count; i++)
		{
			MemberOffenceInfo	member	= members[i];

			if (i < gridItemList.Count)
			{
				GameObject	slotObject	= gridItemList[i];
				slotObject.SetActive(true);
				var			slot		= slotObject.GetComponent<GuildWarMemberOffenceInfoSlot>();
				// Rows are ranked from 1 in list order.
				slot.Initialize(member, i + 1);
			}
			else
			{
				GameObject	slotObject	= UtilFunctions.MakeClone(BaseItem);
				gridItemList.Add(slotObject);
				var			slot		= slotObject.GetComponent<GuildWarMemberOffenceInfoSlot>();
				slot.Initialize(member, i + 1);
			}
		}

		for (int i = members.Count; i < gridItemList.Count; ++i)
		{
			GameObject	slotObject	= gridItemList[i];
			slotObject.SetActive(false);
		}

		BaseItem.SetActive(false);

		// Rebuilds the grid layout and scrolls back to the top after rows change.
		Grid.Clear();
		Grid.Reposition();
		Grid.scrollView.ResetPosition();
	}
}
